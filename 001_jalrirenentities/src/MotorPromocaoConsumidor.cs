using System;

namespace jalriren.entities
{
    /// <summary>
    /// Cliente a quem uma promoção se destina.
    /// </summary>
    public class MotorPromocaoConsumidor
    {
        public Guid ID { get; set; }
        public Guid ClienteID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string CPF { get; set; }
        public string Email { get; set; }
    }
}
