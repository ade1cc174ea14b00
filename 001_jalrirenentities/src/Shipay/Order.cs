using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Pedido de pagamento Shipay: referência, carteira digital, total, comprador e itens.
    /// </summary>
    public class Order
    {
        public string order_ref { get; set; }
        public string wallet { get; set; }
        public decimal total { get; set; }
        public Buyer buyer { get; set; }
        public List<Item> items { get; set; }
    }
}
