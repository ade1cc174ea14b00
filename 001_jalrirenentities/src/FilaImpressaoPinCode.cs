using System;

namespace jalriren.entities
{
    /// <summary>
    /// Pin code de desconto na fila de impressão do terminal. TipoDesconto 0 é percentual, outro valor é em reais.
    /// </summary>
    public class FilaImpressaoPinCode
    {
        public int ID { get; set; }
        public string PinCode { get; set; }
        public DateTime? Vencimento { get; set; }
        public DateTime? DataInicial { get; set; }
        public decimal Desconto { get; set; }
        public int TipoDesconto { get; set; }
        public string terminal { get; set; }
    }
}
