namespace jalriren.entities
{
    /// <summary>
    /// Credenciadora (adquirente) de uma administradora de cartão. Ativo fica null quando não informado.
    /// </summary>
    public class Credenciadora
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string CNPJ { get; set; }
        public bool? Ativo { get; set; }
    }
}
