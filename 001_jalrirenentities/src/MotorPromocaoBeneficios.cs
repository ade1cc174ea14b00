using System;

namespace jalriren.entities
{
    /// <summary>
    /// Benefício de uma regra de promoção: tipo e até cinco pares (tipo de desconto, valor), ou um brinde.
    /// </summary>
    public class MotorPromocaoBeneficios
    {
        public Guid ID { get; set; }
        public Guid MotorPromocaoRegraID { get; set; }
        public int BeneficioTipo { get; set; }
        public int TipoDesconto1 { get; set; }
        public decimal BeneficioValor1 { get; set; }
        public int TipoDesconto2 { get; set; }
        public decimal BeneficioValor2 { get; set; }
        public int TipoDesconto3 { get; set; }
        public decimal BeneficioValor3 { get; set; }
        public int TipoDesconto4 { get; set; }
        public decimal BeneficioValor4 { get; set; }
        public int TipoDesconto5 { get; set; }
        public decimal BeneficioValor5 { get; set; }
        public string Brinde { get; set; }
    }
}
