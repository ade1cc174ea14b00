/*
 * Product consultation (biz.Produto.GetAllItemsConsulta): every size of a product's colour with its
 * barcode, available stock and price in a price table, for one product or for all products of a
 * reference, and a set of barcodes compared by price.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.services.service
{
    public class ConsultaService
    {
        public List<ItemConsulta> GetConsulta(string produto, string cor)
        {
            return GetConsultaByTabelaPreco(produto, cor, null);
        }

        public List<ItemConsulta> GetConsultaByTabelaPreco(string produto, string cor, string tabelaPreco)
        {
            var itens = jalriren.biz.Produto.GetCodigosBarras(produto)
                .Where(b => b.CorProduto.Codigo == cor)
                .Select(b => new ItemConsulta { Barra = b, Tamanho = b.Tamanho }).ToList();
            return jalriren.biz.Produto.GetAllItemsConsulta(TabelaPrecoService.Get(tabelaPreco)?.Codigo, itens);
        }

        /// <summary>The consultation of the colour in this product and in every product of the reference.</summary>
        public List<ItemConsulta> GetConsultaByTabelaPrecoWithReferencia(string produto, string cor, string tabelaPreco, string referencia)
        {
            var produtos = new List<string> { produto };
            if (!string.IsNullOrWhiteSpace(referencia))
                produtos.AddRange(jalriren.biz.Produto.GetByReferencia(referencia).Select(p => p.Codigo));
            return produtos.Distinct().SelectMany(p => GetConsultaByTabelaPreco(p, cor, tabelaPreco)).ToList();
        }

        /// <summary>The barcodes' consultation on the store's price table, cheapest first.</summary>
        public List<ItemConsulta> CompareResults(List<CodigoBarra> barras)
        {
            var itens = barras.Select(b => new ItemConsulta { Barra = b, Tamanho = b.Tamanho }).ToList();
            return jalriren.biz.Produto.GetAllItemsConsulta(TabelaPrecoService.Padrao()?.Codigo, itens).OrderBy(i => i.Preco).ToList();
        }
    }
}
