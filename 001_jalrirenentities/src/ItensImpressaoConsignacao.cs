namespace jalriren.entities
{
    /// <summary>
    /// Linha impressa de uma consignação: produto, cor e tamanho com a quantidade.
    /// </summary>
    public class ItensImpressaoConsignacao
    {
        public Produto Produto { get; set; }
        public CorProduto CorProduto { get; set; }
        public TamanhoConsignacao Tamanho { get; set; }
    }
}
