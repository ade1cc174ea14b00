namespace jalriren.entities
{
    /// <summary>
    /// Exceção de imposto com a CST e a classificação tributária do IBS/CBS e a redução de alíquota (null quando não há).
    /// </summary>
    public class ExcecaoImposto
    {
        public string ID { get; set; }
        public string Descricao { get; set; }
        public decimal? ReducaoAliquota { get; set; }
        public string CstIbsCbs { get; set; }
        public string CClassTrib { get; set; }
    }
}
