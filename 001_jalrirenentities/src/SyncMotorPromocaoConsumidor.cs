using System;

namespace jalriren.entities
{
    /// <summary>
    /// Cliente de promoção recebido na sincronização do motor de promoção.
    /// </summary>
    public class SyncMotorPromocaoConsumidor
    {
        public Guid ID { get; set; }
        public Guid MotorPromocaoID { get; set; }
        public string CodigoCliente { get; set; }
    }
}
