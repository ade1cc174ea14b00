/*
 * Payload with loja_id, status and message, and a nested CRMCampanhaDisponivelData bound from the
 * "data" key.
 */
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMCampanhaDisponivel
    {
        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }    
        /// <summary>
        /// This is a binary float rather than decimal, so amounts such as 0.1 are not stored
        /// exactly.
        /// </summary>
        [JsonProperty("total_liquido")]
        public float Total_Liquido { get; set; }  
        [JsonProperty("status")]
        public bool Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("data")]
        public CRMCampanhaDisponivelData CRMCampanhaDisponivelData { get; set; }
    }
}
