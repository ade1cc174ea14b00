using System;

namespace jalriren.entities
{
    /// <summary>
    /// Valor contabilizado e valor informado em caixa de um tipo de pagamento no fechamento.
    /// </summary>
    public class ConferenciaCaixa
    {
        public Guid Id { get; set; }
        public Guid IdFechamentoCaixa { get; set; }
        public TipoPagamento TipoPagamento { get; set; }
        public decimal ValorContabilizado { get; set; }
        public decimal ValorEmCaixa { get; set; }
        public decimal Divergencia { get; set; }
        public Venda Venda { get; set; }
        public string Titulo { get; set; }
        public string Banco { get; set; }
        public string Agencia { get; set; }
        public string Conta { get; set; }
    }
}
