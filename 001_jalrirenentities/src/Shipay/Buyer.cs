namespace jalriren.entities
{
    /// <summary>
    /// Comprador de um pedido de pagamento Shipay.
    /// </summary>
    public class Buyer
    {
        public string cpf { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
    }
}
