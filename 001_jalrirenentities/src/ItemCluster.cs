using System;

namespace jalriren.entities
{
    /// <summary>
    /// Produto (código) de um cluster.
    /// </summary>
    public class ItemCluster
    {
        public Guid ID { get; set; }
        public string Produto { get; set; }
    }
}
