/*
 * Mutable data holder for a product's identifier, code, name, photo URL and base price.
 */
using System;

namespace jalriren.entities
{
    public class ProdutoMercado
    {
        public ProdutoMercado() { }

        /// <summary>
        /// Defaults to Guid.Empty until a caller assigns it.
        /// </summary>
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string UrlFoto { get; set; }
        public decimal PrecoBase { get; set; }
    }
}
