namespace jalriren.entities
{
    /// <summary>
    /// Pedido à API proxy da Shipay sobre uma ordem (cancelar, consultar) e a resposta dela: ordem, id gravado e situação.
    /// </summary>
    public class ShipayResult
    {
        public string access_token { get; set; }
        public string access_token_proxy { get; set; }
        public string filial { get; set; }
        public string order_id { get; set; }
        public string shipay_id { get; set; }
        public ShipayStatusResult status { get; set; }
    }
}
