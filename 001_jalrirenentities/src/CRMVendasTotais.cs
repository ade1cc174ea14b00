/*
 * Maps a sale-totals exchange to JSON. It carries the net sale total, the item count, seller and
 * consumer names, the consumer's mobile number, and the bonus and order ids. The response side has
 * a status flag, a message string and a data object holding one msg string.
 */
using jalriren.entities;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;
using System.Windows.Forms;

namespace jalriren.entities
{
    public class CRMVendasTotais
    {

        /// <summary>
        /// Being a float, this keeps about seven significant digits. For example, a JSON value of
        /// 123456.78 is stored as 123456.78125.
        /// </summary>
        [JsonProperty("total_venda_liquida")]
        public float Total_Venda_Liquida { get; set; }
        /// <summary>
        /// A JSON item count that is not a whole number, or is larger than int can hold, cannot be
        /// read into this property.
        /// </summary>
        [JsonProperty("qtd_total_itens")]
        public int QTDE_Total_Itens { get; set; }
        [JsonProperty("nome_vendedor")]
        public string Nome_Vendedor { get; set; }
        [JsonProperty("nome_consumidor")]
        public string Nome_Consumidor { get; set; }
        [JsonProperty("celular_consumidor")]
        public string Cel_Consumidor { get; set; }
        [JsonProperty("bonus_id")]
        public string Bonus_id { get; set; }
        [JsonProperty("order_id")]
        public string Order_id { get; set; }
        [JsonProperty("status")]
        public bool Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// The msg text sits under "data", separate from the top-level message string.
        /// </summary>
        [JsonProperty("data")]
        public CRMVendasTotaisdata CRMVendasTotaisdata { get; set; }


    }
    public class CRMVendasTotaisdata
    {
        [JsonProperty("msg")]
        public string Message { get; set; }

    }

}
