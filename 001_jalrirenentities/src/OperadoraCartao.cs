using System;

namespace jalriren.entities
{
    /// <summary>
    /// Operadora/bandeira de cartão com a rede que a atende.
    /// </summary>
    public class OperadoraCartao
    {
        public Guid Id { get; set; }
        public string CodigoOperadora { get; set; }
        public string CodigoRede { get; set; }
        public string CodigoBandeira { get; set; }
        public int TipoCartao { get; set; }
        public bool AceitaParcelamento { get; set; }
        public DateTime CriadoEm { get; set; }
    }
}
