/*
 * Plain data holder that pairs an Administradora with two strings and an integer NumeroParcelas,
 * with no logic.
 */
namespace jalriren.entities
{
    public class CartaoPagamento
    {
        public Administradora Administradora { get; set; }
        public string Codigo { get; set; }
        public string Autorizacao { get; set; }
        public int NumeroParcelas { get; set; }
    }
}
