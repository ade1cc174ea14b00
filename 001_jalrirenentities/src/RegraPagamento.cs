/*
 * Plain data holder that pairs a decimal ValorMinimo with an integer MaximoParcelas; nothing here
 * enforces either value.
 */
namespace jalriren.entities
{
    public class RegraPagamento
    {
        public decimal ValorMinimo { get; set; }
        public int MaximoParcelas { get; set; }
    }
}
