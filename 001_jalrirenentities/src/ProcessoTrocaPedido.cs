namespace jalriren.entities
{
    /// <summary>
    /// Dados da venda de origem usados no processo de troca de um pedido.
    /// </summary>
    public class ProcessoTrocaPedido
    {
        public string Ticket { get; set; }
        public string CodigoFilial { get; set; }
        public string codigoBarra { get; set; }
        public string cpf { get; set; }
        public string marca { get; set; }
    }
}
