namespace jalriren.entities
{
    /// <summary>
    /// Dados da venda de origem devolvidos para a troca: preço do produto, ticket e chave da nota de referência.
    /// </summary>
    public class RetornoPedido
    {
        public string precoProduto { get; set; }
        public string ticketOrigem { get; set; }
        public string chaveReferencia { get; set; }
    }
}
