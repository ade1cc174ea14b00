using System;

namespace jalriren.entities
{
    /// <summary>
    /// Loja (filial) em que uma promoção vale.
    /// </summary>
    public class MotorPromocaoLojas
    {
        public Guid ID { get; set; }
        public Guid MotorPromocaoID { get; set; }
        public string Filial { get; set; }
    }
}
