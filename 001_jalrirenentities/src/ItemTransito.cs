/*
 * Plain data record for one Transito line: product, colour, quantity, four prices, value and
 * per-size entries. Cor only aliases CorProduto.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class ItemTransito
    {
        public virtual Transito Transito { get; set; }
        public virtual Produto Produto { get; set; }
        public virtual CorProduto CorProduto { get; set; }
        public int Quantidade { get; set; }
        public decimal Preco1 { get; set; }
        public decimal Preco2 { get; set; }
        public decimal Preco3 { get; set; }
        public decimal Preco4 { get; set; }
        public decimal Valor { get; set; }
        public virtual List<TamanhoTransito> Tamanhos { get; set; }
        /// <summary>
        /// Links the line to a purchase order by number text only, with no object reference.
        /// </summary>
        public string NumeroPedidoCompra { get; set; }
        /// <summary>
        /// Nullable, so a line can carry no order delivery date.
        /// </summary>
        public DateTime? EntregaPedido { get; set; }
        /// <summary>The colour of the line (CorProduto) under the name the goods-in screens use.</summary>
        public CorProduto Cor { get { return CorProduto; } set { CorProduto = value; } }
    }
}
