/*
 * Plain data holder with two strings, referenced by MvProduto.RedeLoja.
 */
namespace jalriren.entities
{
    public class MvRedeLojas
    {
        public string Rede { get; set; }

        public string Descricao { get; set; }
    }
}
