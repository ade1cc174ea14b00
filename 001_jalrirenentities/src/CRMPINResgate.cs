/*
 * Shape for a PIN redemption exchange: request fields plus status, message and a nested data
 * object read into CRMPINResgateData, all bound to JSON keys by Newtonsoft attributes.
 */
using Newtonsoft.Json;
using System;

namespace jalriren.entities
{
    public class CRMPINResgate
    {
        [JsonProperty("loja_id")]
        public String Loja_id { get; set; }

        /// <summary>
        /// Held as a string here, whereas CRMFinalizaCompra keeps the same "bonus_resgatado" key as
        /// a decimal.
        /// </summary>
        [JsonProperty("bonus_resgatado")]
        public String Bonus_Resgatado { get; set; }

        [JsonProperty("customer_id")]
        public String Customer_id { get; set; }

        [JsonProperty("status")]
        public Boolean Status { get; set; }

        [JsonProperty("message")]
        public String Message { get; set; }

        [JsonProperty("data")]
        public CRMPINResgateData CRMPINResgateData { get; set; }


    }
}

namespace jalriren.entities
{
    public class CRMPINResgateData
    {
        [JsonProperty("loja_id")]
        public String Loja_id { get; set; }

        [JsonProperty("pin_resgate")]
        public Boolean Pin_Resgate { get; set; }

        [JsonProperty("pin")]
        public String PIN { get; set; }

        [JsonProperty("sms")]
        public String SMS { get; set; }

    }
}
