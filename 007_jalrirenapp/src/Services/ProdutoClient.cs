/*
 * Clients of the goods-in (Entrada) screen for products, their colours and sizes, over the existing
 * calls of biz.Entrada, biz.Produto and biz.Pedido. The token the screen passes is carried, not needed.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.comm
{
    /// <summary>Adds products to a receipt and works out its totals.</summary>
    public class ProdutoClient
    {
        public Entrada PrepareNewItem(Entrada entrada, string codigoProduto, string token)
        {
            return jalriren.biz.Entrada.PrepareNewItem(entrada, codigoProduto, null);
        }

        public Entrada PrepareNewItemByCodigoBarra(Entrada entrada, string codigoBarra, string token)
        {
            return jalriren.biz.Entrada.PrepareNewItemByCodigoBarra(entrada, codigoBarra);
        }

        public Entrada Calculate(Entrada entrada, string token)
        {
            return jalriren.biz.Entrada.Calculate(entrada);
        }

        public ItemPedido CalculateItemPedido(ItemPedido item, string token)
        {
            return jalriren.biz.Pedido.Calculate(item);
        }
    }

    /// <summary>A product (by code or bar code) with a line for each of its colours (Produto.Cores).</summary>
    public class BuscarProdutoClient
    {
        public Produto Get(string codigo, string token)
        {
            Produto produto = jalriren.biz.Produto.GetByCodigoProdutoOrCodigoBarra(codigo);
            if (produto == null)
                throw new BusinessException("Produto não encontrado!");
            produto.GetGradeMatrix();
            return produto;
        }

        public List<ItemCompra> GetProdutosByCores(string codigo, string token)
        {
            return Get(codigo, token).Cores;
        }
    }

    /// <summary>The sizes of a product's grid.</summary>
    public class TamanhoClient
    {
        public List<Tamanho> GetTamanhoGradeProduto(string codigo, string token)
        {
            return new BuscarProdutoClient().Get(codigo, token).Grade?.Tamanhos ?? new List<Tamanho>();
        }
    }

    /// <summary>A purchase line for a product, with its colours, to count goods in against.</summary>
    public class ProdutoCompraClient
    {
        public ItemCompra GetProdutoCategoria(string codigo, string token)
        {
            Produto produto = new BuscarProdutoClient().Get(codigo, token);
            ItemCompra item = produto.New(nameof(Produto.Cores));
            item.Produto = produto;
            return item;
        }
    }
}
