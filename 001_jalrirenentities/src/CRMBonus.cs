/*
 * Top-level bonus payload with two string identifiers, a decimal amount, status and message, plus
 * a nested CRMBonuData under "data" that stays null if the key is missing.
 */
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMBonus
    {
        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }
        [JsonProperty("customer_id")]
        public string Customer_id { get; set; }
        [JsonProperty("valor_bruto")]
        public decimal Valor_Bruto { get; set; }
        [JsonProperty("status")]
        public bool Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("data")]
        public CRMBonuData CRM_Bonu_Data { get; set; }

    }
}
