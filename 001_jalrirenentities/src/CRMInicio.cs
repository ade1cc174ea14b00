/*
 * Plain Newtonsoft.Json data classes for a CRM reply: CRMInicio carries a status flag, a message
 * and a CustomerData object read from the "data" key, which holds store, customer and PIN fields.
 */
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMInicio
    {
        [JsonProperty("status")]
        public bool Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public CustomerData CustomerData { get; set; }
    }

    public class CustomerData
    {
        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }

        [JsonProperty("customer_id")]
        public string Customer_id { get; set; }

        [JsonProperty("pin")]
        public string PIN { get; set; }

        [JsonProperty("solicita_pin")]
        public bool Solicita_pin { get; set; }

        [JsonProperty("sms")]
        public string SMS { get; set; }

        /// <summary>
        /// The JSON key is "valid_pin", not the property name, so both parsing and serialized
        /// output use that key.
        /// </summary>
        [JsonProperty("valid_pin")]
        public bool Valida_Pin { get; set; }

        [JsonProperty("pin_master")]
        public bool Pin_Master { get; set; }
    }
}
