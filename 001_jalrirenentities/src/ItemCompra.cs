using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// One purchase order line; virtual navigation members let an ORM proxy load them lazily.
    /// </summary>
    public class ItemCompra
    {
        public virtual Compra Compra { get; set; }
        public int Item { get; set; }
        public virtual Produto Produto { get; set; }
        public virtual CorProduto CorProduto { get; set; }
        public int Quantidade { get; set; }
        /// <summary>
        /// The class keeps no rule tying Quantidade, QuantidadeEntregar and QuantidadeEntregue
        /// together; callers must keep them consistent.
        /// </summary>
        public int QuantidadeEntregar { get; set; }
        public int QuantidadeEntregue { get; set; }
        public decimal Custo1 { get; set; }
        public decimal Custo2 { get; set; }
        public decimal Custo3 { get; set; }
        public decimal Custo4 { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorEntregar { get; set; }
        public decimal ValorEntregue { get; set; }
        public virtual List<TamanhoCompra> Tamanhos { get; set; }
        /// <summary>
        /// Null when no delivery date is set.
        /// </summary>
        public DateTime? Entrega { get; set; }
        /// <summary>The colour of the line (CorProduto) under the names the goods-in screens use, and its counted quantities.</summary>
        public CorProduto Cor { get { return CorProduto; } set { CorProduto = value; } }
        public string Codigo { get { return CorProduto?.Codigo; } set { (CorProduto = CorProduto ?? new CorProduto()).Codigo = value; } }
        public List<Quantidade> Quantidades { get; set; }
        /// <summary>Data of the product the goods-in screen keeps on the colour line (Produto.DAD).</summary>
        public string DAD { get; set; }
    }
}
