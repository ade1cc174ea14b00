/*
 * Newtonsoft.Json data classes that bundle one customer's CRM state: PadraoCRMBonus wraps a branch
 * code, a status flag, a message and a CustomerCRM object. CustomerCRM holds the customer's
 * contact and identity fields, store and customer ids, a PIN and request settings. It also has one
 * nested slot per CRM call result, from CRMInicio through CRMReenviaPIN, each stored under a JSON
 * key equal to its type name.
 */
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class PadraoCRMBonus
    {
        [JsonProperty("filial")]
        public string Filial { get; set; }

        [JsonProperty("status")]
        public bool Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("customerCRM")]
        public CustomerCRM CustomerCRM { get; set; }
    }

    public class CustomerCRM
    {
        [JsonProperty("cod_loja")]
        public string Cod_Loja { get; set; }

        [JsonProperty("customer_name")]
        public string Name { get; set; }

        [JsonProperty("customer_cel")]
        public string Cel { get; set; }

        [JsonProperty("customer_email")]
        public string Email { get; set; }

        [JsonProperty("customer_birth")]
        public string Birth { get; set; }

        [JsonProperty("customer_cpf")]
        public string CPF { get; set; }

        /// <summary>
        /// Properties with no JsonProperty attribute, from here through IsIdenticationCRM,
        /// serialize under their C# names, because Newtonsoft.Json falls back to the member name.
        /// </summary>
        public string Authotization { get; set; }

        public string Codempresa { get; set; }

        public string Celular { get; set; }

        public string Content_Type { get; set; }

        public bool IsIdenticationCRM { get; set; }

        [JsonProperty("pin")]
        public string PIN { get; set; }

        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }

        /// <summary>
        /// Reads and writes the "customer_id" key, the same key CustomerData uses for its customer
        /// id.
        /// </summary>
        [JsonProperty("customer_id")]
        public string Cutomer_ID { get; set; }

        /// <summary>
        /// This property also has no JsonProperty attribute, so it uses the key "Operacao".
        /// </summary>
        public Operacao Operacao { get; set; }

        /// <summary>
        /// Holds the CRMInicio reply, whose CustomerData repeats the pin, loja_id and customer_id
        /// keys that also appear directly on this class.
        /// </summary>
        [JsonProperty("CRMInicio")]
        public CRMInicio CRMInicio { get; set; }

        [JsonProperty("CRMValidaPIN")]
        public CRMValidaPIN CRMValidaPIN { get; set; }

        [JsonProperty("CRMBonus")]
        public CRMBonus CRMBonus { get; set; }

        [JsonProperty("CRMCampanhaDisponivel")]
        public CRMCampanhaDisponivel CRMCampanhaDisponivel { get; set; }

        [JsonProperty("CRMPINResgate")]
        public CRMPINResgate CRMPINResgate { get; set; }

        [JsonProperty("CRMFinalizaCompra")]
        public CRMFinalizaCompra CRMFinalizaCompra { get; set; }

        [JsonProperty("CRMCancelaBonus")]
        public CRMCancelaBonus CRMCancelaBonus { get; set; }

        [JsonProperty("CRMVendasTotais")]
        public CRMVendasTotais CRMVendasTotais { get; set; }

        [JsonProperty("CRMReenviaPIN")]
        public CRMReenviaPIN CRMReenviaPIN { get; set; }
    }
}
