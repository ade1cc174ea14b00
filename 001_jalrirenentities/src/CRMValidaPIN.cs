/*
 * Payload carrying a pin, loja_id and customer_id together with status, message and a CustomerData
 * object under "data"; Json.NET binds each property by its attribute key, not by the property
 * name.
 */
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMValidaPIN
    {
        [JsonProperty("pin")]
        public string PIN { get; set; }
        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }
        [JsonProperty("customer_id")]
        public string Customer_id { get; set; }
        [JsonProperty("status")]
        public bool Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("data")]
        public CustomerData CustomerData { get; set; }
        
    }
}
