/*
 * Plain data shapes for a CRM purchase-finalize exchange, bound to snake_case JSON keys by
 * Newtonsoft.Json attributes. CRMFinalizaCompra holds both the outgoing purchase fields and the
 * reply fields status, message and data, so one type can be serialized as the request and
 * deserialized from the response. The nested data object is read into CRMFinalizaCompraData.
 */
using Newtonsoft.Json;
using System;

namespace jalriren.entities
{
    public class CRMFinalizaCompra
    {

        /// <summary>
        /// The C# name and the JSON key differ, and serialization uses only the key
        /// "restricao_horario", so renaming the property leaves the wire format unchanged.
        /// </summary>
        [JsonProperty("restricao_horario")]
        public Boolean Restica_Horario { get; set; }


        [JsonProperty("vai_utilizar_bonus")]
        public Boolean Vai_Utilizar_Bonus { get; set; }

        [JsonProperty("ids_bonus")]
        public String IDs_Bonus { get; set; }

        [JsonProperty("loja_id")]
        public String Loja_id { get; set; }

        [JsonProperty("customer_id")]
        public String Customer_id { get; set; }

        [JsonProperty("valor_bruto")]
        public float Valor_Bruto { get; set; }

        [JsonProperty("bonus_resgatado")]
        public Decimal Bonus_Resgatado { get; set; }

        [JsonProperty("campanha_id")]
        public String Campanha_id { get; set; }

        [JsonProperty("sms")]
        public String SMS { get; set; }

        /// <summary>
        /// Verifica o PIN Master para identificar se os bonus resgatados serão utilizados
        /// </summary>
        [JsonProperty("pin_master")]
        public Boolean PIN_Master { get; set; }

        [JsonProperty("nome_vendedor")]
        public String Nome_vendedor { get; set; }

        [JsonProperty("nf")]
        public String Nota_Fiscal { get; set; }

        [JsonProperty("terminal")]
        public String Terminal { get; set; }

        [JsonProperty("ticket")]
        public String Ticket { get; set; }

        /// <summary>
        /// Status, Message and Data are reply fields. Serializing a request still writes them as
        /// false and null unless they are set.
        /// </summary>
        [JsonProperty("status")]
        public Boolean Status { get; set; }

        [JsonProperty("message")]
        public String Message { get; set; }

        [JsonProperty("data")]
        public CRMFinalizaCompraData CRMFinalizaCompraData { get; set; }


    }
}

namespace jalriren.entities
{
    /// <summary>
    /// Target of the reply's nested "data" object, with both ids kept as strings.
    /// </summary>
    public class CRMFinalizaCompraData
    {
        [JsonProperty("bonus_id")]
        public String Bonus_id { get; set; }

        [JsonProperty("order_id")]
        public String Order_id { get; set; }

    }
}
