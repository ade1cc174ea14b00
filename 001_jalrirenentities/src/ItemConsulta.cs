/*
 * Plain data holder for one item, with a barcode, two integer counts, a price and links to
 * product, color and size entities.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
    public class ItemConsulta
    {
        public virtual CodigoBarra Barra { get; set; }
        public int Quantidade { get; set; }
        public int Disponivel { get; set; }
        public decimal Preco { get; set; }
        public virtual Produto Produto { get; set; }
        public virtual CorProduto CorProduto { get; set; }
        /// <summary>
        /// Tamanhos keeps a list of sizes next to the single Tamanho below, and nothing here keeps
        /// the two in sync.
        /// </summary>
        public virtual List<Tamanho> Tamanhos { get; set; }
        public Tamanho Tamanho { get; set; }
    }
}
