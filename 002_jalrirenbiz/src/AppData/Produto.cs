/*
 * Looks up a product by its code through nativedata.DataApp.Produto.
 */
namespace jalriren.biz.AppData
{
    public class Produto
    {
        public jalriren.entities.Produto GetProduto(string codigo)
        {
            return new nativedata.DataApp.Produto().GetProduto(codigo);
        }
    }
}
