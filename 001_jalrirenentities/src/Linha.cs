namespace jalriren.entities
{
    /// <summary>
    /// Linha de produto.
    /// </summary>
    public class Linha
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
