namespace jalriren.entities
{
    /// <summary>
    /// Resposta da API de pin code: o pin code e o desconto que ele dá. tipoDesconto 0 é percentual, outro valor é em reais.
    /// </summary>
    public class RetornoPinCode
    {
        public string PinCode { get; set; }
        public decimal Desconto { get; set; }
        public int tipoDesconto { get; set; }
    }
}
