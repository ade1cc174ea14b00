using System;

namespace jalriren.entities
{
    /// <summary>
    /// Forma de pagamento de promoção recebida na sincronização do motor de promoção.
    /// </summary>
    public class SyncMotorPromocaoFormaPgto
    {
        public Guid ID { get; set; }
        public Guid MotorPromocaoID { get; set; }
        public string CodFormaPgto { get; set; }
    }
}
