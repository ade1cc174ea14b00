/*
 * Links a sale operation to a payment condition and keeps the discount for that pairing; both
 * references are virtual, so a subclass can override them.
 */
namespace jalriren.entities
{
    public class CondicaoPagamentoOperacaoVenda
    {
        public virtual OperacaoVenda OperacaoVenda { get; set; }

        public virtual CondicaoPagamento CondicaoPagamento { get; set; }

        public double Desconto { get; set; }

        public CondicaoPagamentoOperacaoVenda()
        {
        }
    }
}
