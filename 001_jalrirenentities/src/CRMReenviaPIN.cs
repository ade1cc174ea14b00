/*
 * Maps the JSON for resending a PIN. The top-level object has store and customer ids, a status
 * flag, a plain message string and a data object that repeats both ids beside an sms text.
 * Operacao numbers the steps of the CRM flow from 0 to 8.
 */
using Newtonsoft.Json;
using System.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace jalriren.entities
{
    public class CRMReenviaPIN
    {
      

        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }
        [JsonProperty("customer_id")]
        public string Customer_id { get; set; }
        [JsonProperty("status")]
        public bool Status { get; set; }
        /// <summary>
        /// Unlike the bonus cancellation type, message here is read as a plain string and not as a
        /// nested object.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public CRMReenviaPINData CRMReenviaPINData { get; set; }
    }
    public class CRMReenviaPINData
    {
        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }
        [JsonProperty("customer_id")]
        public string Customer_id { get; set; }
        [JsonProperty("sms")]
        public string SMS { get; set; }
    }
    /// <summary>
    /// Each member has an explicit value, so its number stays the same if members are reordered or
    /// new ones are added.
    /// </summary>
    public enum Operacao
    {
        inicio = 0,
        validaPin = 1,
        reenviarPin = 2,
        bonusDisponivel = 3,
        campanhaDisponivel = 4,
        pinResgate = 5,
        finalizaCompra = 6,
        cancelarBonus = 7,
        vendasTotais = 8,
    }
}
