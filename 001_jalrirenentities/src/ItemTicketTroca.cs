/*
 * Data for one item, with size, color, reference, order and price, and a method that derives its
 * line total.
 */
using System;

namespace jalriren.entities
{
    public class ItemTicketTroca
    {
        public string Tamanho { get; set; }
        public int Quantidade { get; set; }
        public decimal Valor { get; set; }
        public string Ref { get; set; }
        public DateTime Datapedido { get; set; }
        public string Pedido { get; set; }
        public string Cor { get; set; }
        public virtual Produto Produto { get; set; }
        public virtual Filial Filial { get; set; }
        public decimal Total { get; set; }

        /// <summary>
        /// Total becomes Quantidade times Valor, so 2 × 10.50 gives 21.00. On a decimal overflow,
        /// Total keeps its earlier value.
        /// </summary>
        public void Totalizar()
        {
            try
            {
                Total = Quantidade * Valor;
            }
            catch { }
        }
    }
}
