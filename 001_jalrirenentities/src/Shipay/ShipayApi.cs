namespace jalriren.entities
{
    /// <summary>
    /// Autenticação na API proxy da Shipay (tokens do proxy e da Shipay, por filial) e o pedido de pagamento enviado com ela.
    /// Os nomes seguem o JSON da API.
    /// </summary>
    public class ShipayApi
    {
        public string access_token { get; set; }
        public string access_token_proxy { get; set; }
        public string filial { get; set; }
        public Order order { get; set; }
    }
}
