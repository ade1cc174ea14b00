using System;

namespace jalriren.entities
{
    /// <summary>
    /// Forma de pagamento aceita por uma promoção.
    /// </summary>
    public class MotorPromocaoFormaPgto
    {
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
