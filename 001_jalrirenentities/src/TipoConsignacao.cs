namespace jalriren.entities
{
    /// <summary>
    /// Tipo de reserva usado na consignação.
    /// </summary>
    public class TipoConsignacao
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
