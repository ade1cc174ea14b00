using System;

namespace jalriren.entities
{
    /// <summary>
    /// Price list record; every property is a plain string or Guid with no validation, so values
    /// may be null.
    /// </summary>
    public class TabelaPreco
    {
        public Guid ID { get; set; }

        public string Codigo { get; set; }

        public string Nome { get; set; }

        public string Moeda { get; set; }

        /// <summary>
        /// True for the store's own price table (the one its settings name).
        /// </summary>
        public bool Default { get; set; }
    }
}
