namespace jalriren.entities
{
    /// <summary>
    /// The fiscal operation code of a note (NaturezaOperacao.CFOP).
    /// </summary>
    public class CFOP
    {
        public string Codigo { get; set; }
    }
}
