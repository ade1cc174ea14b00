namespace jalriren.entities
{
    /// <summary>
    /// Produto vendido no período com quantidade, preço líquido e total.
    /// </summary>
    public class ProdutoVendido
    {
        public Produto Produto { get; set; }
        public int Quantidade { get; set; }
        public double PrecoLiquido { get; set; }
        public double Total { get; set; }
        public System.DateTime Data { get; set; }
        public bool VendaDevolucao { get; set; }
    }
}
