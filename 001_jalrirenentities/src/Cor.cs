namespace jalriren.entities
{
    /// <summary>
    /// A product's colour as the goods-in screens name it: the CorProduto under another name.
    /// </summary>
    public class Cor : CorProduto
    {
    }
}
