/*
 * Holds one card payment record with no behavior. The order, payment type, installment counts,
 * amount, operator and terminal describe the request, and the status, result text, receipts, NSU
 * numbers, authorization code and transaction time describe the reply. Every member is a public
 * auto-property and the constructor sets nothing, so numbers start at zero and strings at null.
 */
namespace jalriren.entities
{
    public class FilaTEFApp
    {
        public string ID { get; set; }

        public string CodigoFilialOrigem { get; set; }

        public int Pedido { get; set; }

        public string TipoPagamento { get; set; }

        public int Parcelas { get; set; }

        public int ParcelasLoja { get; set; }

        /// <summary>
        /// The amount is a double here, while ValorEnvio holds an amount as text; nothing in the
        /// class keeps the two in step.
        /// </summary>
        public double Valor { get; set; }

        public string CupomFiscal { get; set; }

        public string Operador { get; set; }

        public string Terminal { get; set; }

        public string CodFilial { get; set; }

        /// <summary>
        /// Processado is an int rather than a bool, and no range is enforced on it.
        /// </summary>
        public int Processado { get; set; }

        public string Resultado { get; set; }

        public string CupomCliente { get; set; }

        public string CupomLoja { get; set; }

        public string NSU_SiTef { get; set; }

        public string NSU_Autorizador { get; set; }

        public string CodigoAutorizacao { get; set; }

        /// <summary>
        /// The transaction date and time is kept as a string, so no format is checked here.
        /// </summary>
        public string DataHoraTransacao { get; set; }

        public string Administradora { get; set; }

        public string ValorEnvio { get; set; }

        public int TipoProcessoRede { get; set; }

        public FilaTEFApp()
        {
        }
    }
}
