/*
 * Stock of the product screen (biz.Produto, biz.Estoque): a product at a branch, the manager's
 * filtered and paged stock search with its counts, and a product's stock per size.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.services.service
{
    public class EstoqueService
    {
        public Produto GetByCodigoByFilial(string codigo, string filial, int transito)
        {
            return jalriren.biz.Produto.GetEstoque(codigo, filial, transito);
        }

        /// <summary>
        /// Passes the filters, sort expression and page window (skip, take) straight to
        /// biz.Produto.GetAllEstoque; transito is passed on as given.
        /// </summary>
        public List<Produto> GetProdutoByFilterGerente(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito, string sortexpression, int skip, int take)
        {
            return jalriren.biz.Produto.GetAllEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito, sortexpression, skip, take);
        }

        /// <summary>
        /// Takes the same filters as GetProdutoByFilterGerente but no sort or paging, so a count
        /// made with the same values covers every page of that search.
        /// </summary>
        public int CountProdutoByFilterGerente(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            return jalriren.biz.Produto.CountEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito);
        }

        /// <summary>
        /// Uses the same filters as the count above; the keys and values of the dictionary are
        /// whatever biz.Produto.CountQtdPecasEstoque returns.
        /// </summary>
        public Dictionary<object, object> CountQtdPecasByFilterGerente(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            return jalriren.biz.Produto.CountQtdPecasEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito);
        }

        /// <summary>
        /// The product's stock per size: each size's total, its barcode, and one row per colour stock
        /// line holding that size's quantity.
        /// </summary>
        public List<EstoqueTamanho> GetEstoqueProduto(string produto)
        {
            // The barcodes are read once, before grouping, and each size group then takes the
            // first barcode whose size position matches, whatever its colour; a size with no
            // barcode gets a null CodigoBarra.
            var barras = jalriren.biz.Produto.GetCodigosBarras(produto);
            // Stock lines with no size list add nothing, and sizes are grouped by Posicao across
            // colours; for example, colour lines holding 3 and 5 of size position 2 give one row
            // with Quantidade 8 and two EstoqueProduto rows of 3 and 5.
            return jalriren.biz.Estoque.GetAll(produto)
                .SelectMany(e => (e.EstoqueTamanhos ?? new List<EstoqueTamanho>()).Select(t => new { e, t }))
                .GroupBy(x => x.t.Tamanho.Posicao)
                .Select(g => new EstoqueTamanho
                {
                    Tamanho = g.First().t.Tamanho,
                    Quantidade = g.Sum(x => x.t.Quantidade),
                    CodigoBarra = barras.FirstOrDefault(b => b.Tamanho.Posicao == g.Key)?.Codigo,
                    EstoqueProduto = g.Select(x => new EstoqueProduto { Produto = x.e.Produto, CorProduto = x.e.CorProduto, Cor = x.e.Cor, Quantidade = x.t.Quantidade }).ToList()
                }).ToList();
        }
    }
}
