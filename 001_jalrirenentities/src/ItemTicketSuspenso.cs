/*
 * Plain data for one item, with size, color, reference, order and price, and a method that derives
 * its line total.
 */
using System;

namespace jalriren.entities
{
    public class ItemTicketSuspenso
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
        public string SequencialPreVenda { get; set; }

        /// <summary>
        /// Total becomes Quantidade times Valor, so 3 × 19.90 gives 59.70. A decimal overflow is
        /// caught, leaving Total unchanged.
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
