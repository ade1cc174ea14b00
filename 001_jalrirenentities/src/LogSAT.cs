namespace jalriren.entities
{
    /// <summary>
    /// Registro de envio ao SAT de uma nota, com a mensagem de retorno.
    /// </summary>
    public class LogSAT
    {
        public string NFNumero { get; set; }
        public string SerieNF { get; set; }
        public string MSG { get; set; }
    }
}
