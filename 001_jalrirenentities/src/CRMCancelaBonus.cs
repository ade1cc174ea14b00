/*
 * Maps a bonus cancellation exchange to JSON through Newtonsoft.Json property names. It holds
 * store, customer and bonus identifiers, a status flag, and two nested objects that each carry one
 * msg string.
 */
using Newtonsoft.Json;
using jalriren.entities;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace jalriren.entities
{
    public class CRMCancelaBonus
    {



        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }
        [JsonProperty("customer_id")]
        public string Customer_id { get; set; }
        [JsonProperty("bonus_id")]
        public string Bonus_id { get; set; }
        [JsonProperty("status")]
        public bool Status { get; set; }
        /// <summary>
        /// "message" is bound to the same nested type as "data", so Newtonsoft reads it as an
        /// object and a msg field inside it ends up in Message.Message.
        /// </summary>
        [JsonProperty("message")]
        public CRMCancelaBonusData Message { get; set; }

        [JsonProperty("data")]
        public CRMCancelaBonusData CRMCancelaBonusData { get; set; }
    }

    public class CRMCancelaBonusData
    {
        [JsonProperty("msg")]
        public string Message { get; set; }
    }
}
