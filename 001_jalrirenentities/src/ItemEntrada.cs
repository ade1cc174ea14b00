using System;
using System.Collections.Generic;
using System.Linq;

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


       /// <summary>
       /// Sets the size quantities (Tamanhos) under the other name the goods-in screens use; write-only, so
       /// that a line goes to the screen and comes back with one list of sizes.
       /// </summary>
       public System.Collections.Generic.List<TamanhoEntrada> Itens { set { Tamanhos = value; } }

       /// <summary>The quantities counted for this line on the goods-in screen.</summary>
       public System.Collections.Generic.List<Quantidade> Quantidades { get; set; }

       /// <summary>A line received from a line in transit (transfer), size by size.</summary>
       public ItemEntrada(ItemTransito item) : this()
       {
           Produto = item.Produto;
           CorProduto = item.CorProduto;
           EntregaPedido = item.EntregaPedido;
           NumeroPedidoCompra = item.NumeroPedidoCompra;
           Quantidade = item.Quantidade;
           Preco1 = item.Preco1;
           Preco2 = item.Preco2;
           Preco3 = item.Preco3;
           Preco4 = item.Preco4;
           Valor = item.Valor;
           CorSortidaTrocada = string.Empty;
           Tamanhos = (item.Tamanhos ?? new List<TamanhoTransito>()).Select(t => new TamanhoEntrada { Tamanho = t.Tamanho, Quantidade = t.Quantidade }).ToList();
       }

       /// <summary>A line received from a purchase line (its quantities to deliver, at cost), size by size.</summary>
       public ItemEntrada(ItemCompra item) : this()
       {
           Produto = item.Produto;
           CorProduto = item.CorProduto;
           EntregaPedido = item.Entrega;
           NumeroPedido = item.Compra?.Numero;
           NumeroPedidoCompra = item.Compra?.Numero;
           ItemPedidoCompraLoja = item.Item;
           Quantidade = item.QuantidadeEntregar;
           Preco1 = item.Custo1;
           Preco2 = item.Custo2;
           Preco3 = item.Custo3;
           Preco4 = item.Custo4;
           Valor = item.Valor;
           CorSortidaTrocada = string.Empty;
           Tamanhos = (item.Tamanhos ?? new List<TamanhoCompra>()).Select(t => new TamanhoEntrada { Tamanho = t.Tamanho, Quantidade = t.QuantidadeEntregar }).ToList();
       }
   }
}
