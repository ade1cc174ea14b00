/*
 * Prices of a product in a price table by colour and size (biz.Preco).
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.entities.extended;
using Cor = jalriren.entities.extended.Cor;

namespace jalriren.services.service
{
    public class PrecoService
    {
        /// <summary>
        /// The product's price row in the table, with Cores narrowed to the colour and its one size.
        /// </summary>
        public Preco GetByTabelaPrecoCodigo(string tabelaPreco, string produto, int tamanho, string cor)
        {
            var preco = ProdutoService.GetPreco(new Preco { TabelaPreco = TabelaPrecoService.Get(tabelaPreco), Produto = produto }, false);
            if (preco != null)
            {
                preco.Cores = preco.Cores.Where(c => c.ID == cor).ToList();
                preco.Cores.ForEach(c => c.Precos = c.Precos.Where(p => p.Tamanho.Posicao == tamanho).ToList());
            }
            return preco;
        }

        public List<Cor> GetCorePrecoByTabelaPrecoProduto(string tabelaPreco, string produto)
        {
            var preco = ProdutoService.GetPreco(new Preco { TabelaPreco = TabelaPrecoService.Get(tabelaPreco), Produto = produto }, true);
            return preco == null ? new List<Cor>() : preco.Cores;
        }

        /// <summary>
        /// One colour of the product with its price per size of the product's grade in the table
        /// (biz.Preco.GetPreco by size); Valor is the first size's price.
        /// </summary>
        internal static Cor GetCor(string tabelaPreco, Produto produto, CorProduto cor, bool comDesconto)
        {
            var desconto = comDesconto ? (decimal)jalriren.biz.Preco.GetDescontos(tabelaPreco, produto.Codigo, cor.Codigo)[0] : 0m;
            var precos = (produto.Grade?.Tamanhos ?? new List<Tamanho>()).Select(t => new PrecoTamanho
            {
                Tamanho = t,
                Valor = jalriren.biz.Preco.GetPreco(tabelaPreco, produto.Codigo, cor.Codigo, t.Posicao) * (1 - desconto / 100)
            }).ToList();

            return new Cor { ID = cor.Codigo, Nome = cor.Nome, Valor = precos.Select(p => p.Valor).FirstOrDefault(), Precos = precos };
        }
    }
}
