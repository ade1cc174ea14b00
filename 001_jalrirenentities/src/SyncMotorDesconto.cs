/*
 * Bundles the result of one discount-engine sync: parameters, campaigns, promotion lists, a status
 * and an error message; nothing here fills or checks the lists, so each is null until assigned.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
    public class SyncMotorDesconto
    {
        /// <summary>
        /// These two are public fields, unlike the properties below, so code that reflects only
        /// over properties will not see them.
        /// </summary>
        public List<SyncMotorPromocaoPedido> ListMotorPromocaoPedido;
        public List<SyncMotorCluster> ListMotorPromocaoCluster;
        /// <summary>
        /// Ok is 0, the enum default, so a new instance reports Ok until StatusSync is set.
        /// </summary>
        public enum StatusSyncMotor {
            Ok,
            Erro
        }

        public SyncMotorParametro SyncMotorParametro { get; set; }
        public List<Campanha> ListCampanhas { get; set; }
        public List<SyncMotorPromocao> ListMotorPromocao { get; set; }
        public List<SyncMotorPromocaoRegras> ListMotorPromocaoRegras { get; set; }
        public List<SyncMotorPromocaoBeneficios> ListMotorPromocaoBeneficios { get; set; }
        public List<SyncMotorPromocaoConsumidor> ListMotorPromocaoConsumidor { get; set;}
        public List<SyncMotorPromocaoFormaPgto> ListMotorPromocaoFormaPgto { get; set; }
        public List<SyncMotorPromocaoLojas> ListMotorPromocaoLojas { get; set; }
        /// <summary>
        /// This class does not tie this text to StatusSync, so either can be set without the other.
        /// </summary>
        public string ErrorMessage { get; set; }
        public StatusSyncMotor StatusSync { get; set; }
    }
}
