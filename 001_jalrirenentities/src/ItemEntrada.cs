using System;
using System.Collections.Generic;

namespace jalriren.entities
{
   /// <summary>
   /// Line of a stock receipt: one product colour with its quantity, four price levels, per-size
   /// quantities and the order references it came from.
   /// </summary>
   public class ItemEntrada
    {
       public virtual Entrada Entrada { get; set; }
       public virtual Produto Produto { get; set; }
       public virtual CorProduto CorProduto { get; set; }
       /// <summary>Quantidade.</summary>
       public int Quantidade { get; set; }
       /// <summary>Preco1.</summary>
       public decimal Preco1 { get; set; }
       /// <summary>Preco2.</summary>
       public decimal Preco2 { get; set; }
       /// <summary>Preco3.</summary>
       public decimal Preco3 { get; set; }
       /// <summary>Preco4.</summary>
       public decimal Preco4 { get; set; }
       /// <summary>Valor.</summary>
       public decimal Valor { get; set; }
       /// <summary>
       /// Per-size quantities; nothing here keeps their sum equal to Quantidade.
       /// </summary>
       public virtual System.Collections.Generic.List<TamanhoEntrada> Tamanhos { get; set; }
       public string CorSortidaTrocada { get; set; }
       public string NumeroPedidoCompra { get; set; }
       public string NumeroPedido { get; set; }
       public string NumeroPedidoCompraLoja { get; set; }
       /// <summary>Selecionado.</summary>
       public bool Selecionado { get; set; }
       public int ItemPedidoCompraLoja { get; set; }
       public string Grade { get; set; }
       /// <summary>
       /// Null when the line has no linked order delivery date.
       /// </summary>
       public System.Nullable<System.DateTime> EntregaPedido { get; set; }
       /// <summary>
       /// New lines start selected, so they are included unless a user clears Selecionado.
       /// </summary>
       public ItemEntrada()
        {
             this.Selecionado = true;
        } 

   }
}
