namespace jalriren.entities
{
    /// <summary>
    /// Consulta (ou cancelamento) de um pin code de fidelidade da marca para um CPF.
    /// </summary>
    public class ConsultaPinCode
    {
        public string PinCode { get; set; }
        public string Marca { get; set; }
        public string CPF { get; set; }
        public bool Cancelado { get; set; }
    }
}
