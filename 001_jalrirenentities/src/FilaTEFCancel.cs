/*
 * Holds one card cancellation record: NSU numbers and order data that identify the transaction,
 * plus the cancel receipts, cancel NSU and result. Compared with FilaTEFApp, its ID is a Guid,
 * Valor a decimal and Terminal a virtual object reference rather than a string.
 */
using System;

namespace jalriren.entities
{
    public class FilaTEFCancel
    {
        public string NSUSITEF { get; set; }

        public string NSUAutorizador { get; set; }

        public Guid ID { get; set; }

        /// <summary>
        /// Data and DataTef start at DateTime.MinValue, because the constructor assigns nothing.
        /// </summary>
        public DateTime Data { get; set; }

        public int Processado { get; set; }

        public string Resultado { get; set; }

        public string CupomCancelCliente { get; set; }

        public string CupomCancelLoja { get; set; }

        public string NSU_Cancel { get; set; }

        /// <summary>
        /// The transaction time stays a string, even though Data and DataTef are DateTime.
        /// </summary>
        public string DataHoraTransacao { get; set; }

        public string CodigoAutorizacao { get; set; }

        public string CodigoFilialOrigem { get; set; }

        public int Pedido { get; set; }

        public string TipoPagamento { get; set; }

        public decimal Valor { get; set; }

        public DateTime DataTef { get; set; }

        public string NSU_TEF { get; set; }

        public virtual Terminal Terminal { get; set; }

        public FilaTEFCancel()
        {
        }
    }
}
