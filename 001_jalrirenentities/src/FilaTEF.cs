/*
 * Describes one queued payment entry: the order, payment type, installment count and amount that
 * go in, and the result text, receipts, NSU values, authorization code and transaction time that
 * come back.
 */
using System;

namespace jalriren.entities
{
    public class FilaTEF
    {
        public Guid ID { get; set; }
        public string CodigoFilialOrigem { get; set; }
        public int Pedido { get; set; }
        public string TipoPagamento { get; set; }
        public int Parcelas { get; set; }
        public decimal Valor { get; set; }
        public string CupomFiscal { get; set; }
        public string Operador { get; set; }
        public string Terminal { get; set; }
        public DateTime Data { get; set; }
        public int Processado { get; set; }
        public string Resultado { get; set; }
        public string CupomCliente { get; set; }
        public string CupomLoja { get; set; }
        public string NSU_SiTef { get; set; }
        public string NSU_Autorizador { get; set; }
        public string CodigoAutorizacao { get; set; }
        /// <summary>
        /// Kept as text, unlike Data, and nothing here parses it.
        /// </summary>
        public string DataHoraTransacao { get; set; }
        public int Reimprimir { get; set; }
        public virtual Terminal TerminalTef { get; set; }

        /// <summary>
        /// Leaves ID as Guid.Empty, Data as DateTime.MinValue, strings null and numbers zero.
        /// </summary>
        public FilaTEF()
        {
        }
    }
}
