namespace jalriren.entities
{
    /// <summary>
    /// Nota do log do SAT com a resposta recebida.
    /// </summary>
    public class ItemLogSat
    {
        public string Numero { get; set; }
        public string Serie { get; set; }
        public string Retorno { get; set; }
    }
}
