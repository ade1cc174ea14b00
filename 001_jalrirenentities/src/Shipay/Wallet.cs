namespace jalriren.entities
{
    /// <summary>
    /// Carteira digital disponível na Shipay, com a administradora a que corresponde, se está ativa e o logotipo.
    /// </summary>
    public class Wallet
    {
        public string wallet { get; set; }
        public string administradora { get; set; }
        public bool active { get; set; }
        public string logo { get; set; }
    }
}
