namespace jalriren.entities
{
    /// <summary>
    /// Senha de acesso de um vendedor, com a senha antiga na troca.
    /// </summary>
    public class Acesso
    {
        public string Senha { get; set; }
        public string SenhaAntiga { get; set; }
    }
}
