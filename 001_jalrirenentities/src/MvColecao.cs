/*
 * Plain data holder with two string properties, referenced by MvProduto.Colecao.
 */
namespace jalriren.entities
{
    public class MvColecao
    {
        public string Colecao { get; set; }

        public string DescColecao { get; set; }
    }
}
