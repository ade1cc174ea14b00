namespace jalriren.entities
{
    /// <summary>
    /// Item de um pedido de pagamento Shipay.
    /// </summary>
    public class Item
    {
        public int quantity { get; set; }
        public decimal unit_price { get; set; }
        public string item_title { get; set; }
    }
}
