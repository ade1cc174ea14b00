namespace jalriren.entities
{
    /// <summary>
    /// Imposto de um item da nota fiscal complementar.
    /// </summary>
    public class ImpostoItemNotaFiscalComplementar
    {
        public Imposto Imposto { get; set; }
        public float Aliquota { get; set; }
        public decimal BaseCalculo { get; set; }
        public decimal Valor { get; set; }
    }
}
