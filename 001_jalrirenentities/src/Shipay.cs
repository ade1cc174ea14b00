/*
 * A plain record of one payment, linked to its order only through the Pedido and OrderID strings.
 */
using System;

namespace jalriren.entities
{
    /// <summary>
    /// Transação de pagamento Shipay (carteira digital) de um pedido.
    /// </summary>
    public class Shipay
    {
        public Guid ID { get; set; }
        public string OrderID { get; set; }
        public string CodigoFilialOrigem { get; set; }
        public string Pedido { get; set; }
        public decimal Valor { get; set; }
        public string Operador { get; set; }
        public string Terminal { get; set; }
        /// <summary>
        /// DataHoraTransacao is a string, not a DateTime, so its format is whatever the writer
        /// used.
        /// </summary>
        public string DataHoraTransacao { get; set; }
        public string Wallet { get; set; }
        public StatusShipay Status { get; set; }
    }
}
