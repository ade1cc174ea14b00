/*
 * Plain data holder of five string properties, kept as given with no parsing or checks.
 */
namespace jalriren.entities
{
    public class ChequePagamento
    {
        public string Banco { get; set; }
        public string Agencia { get; set; }
        public string ContaCorrente { get; set; }
        public string Numero { get; set; }
        public string CMC7 { get; set; }
    }
}
