namespace jalriren.entities
{
    public class ImpostoItemNotaFiscal
    {
        public virtual Imposto Imposto { get; set; }

        public float Aliquota { get; set; }

        public decimal BaseCalculo { get; set; }

        public decimal Valor { get; set; }

        public string CST { get; set; }
    }
}
