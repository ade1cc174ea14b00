using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Cluster (grupo de produtos) recebido na sincronização do motor de promoção.
    /// </summary>
    public class SyncMotorCluster
    {
        public Guid ID { get; set; }
        public string Nome { get; set; }
        public DateTime CriadoEm { get; set; }
        public List<SyncMotorClusterItem> ItensClusters { get; set; }
    }
}
