using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Cluster (grupo de produtos) usado como atributo das regras do motor de promoção.
    /// </summary>
    public class Cluster
    {
        public Guid ID { get; set; }
        public string Nome { get; set; }
        public DateTime CriadoEm { get; set; }
        public List<ItemCluster> ItensCluster { get; set; }
    }
}
