namespace jalriren.entities
{
    /// <summary>
    /// Resposta retornada pela API em cancelamentos.
    /// </summary>
    public class RetornoCancelamentoAPI
    {
        public string Message { get; set; }

        public StatusRetornoCancelamento Status { get; set; }

        public NotaFiscal NotaFiscal { get; set; }

        public Pedido Pedido { get; set; }

        /// <summary>
        /// Somente leitura: só pode receber valor em um construtor ou inicializador da própria
        /// classe.
        /// </summary>
        public string DescricaoStatus { get; }
    }
}
