/*
 * Products of the product screen (biz.Produto): one by code or by reference, the filtered and paged
 * search and its count, and a product's price in a price table by colour and size (biz.Preco).
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.services.service
{
    public class ProdutoService
    {
        public Produto GetById(string codigo)
        {
            return jalriren.biz.Produto.Get(codigo);
        }

        /// <summary>
        /// The first product whose manufacturer's reference matches, read whole; null when none does.
        /// </summary>
        public Produto GetByReferencia(string codigo)
        {
            var produto = jalriren.biz.Produto.GetByReferencia(codigo).FirstOrDefault();
            return produto == null ? null : jalriren.biz.Produto.Get(produto.Codigo);
        }

        public List<Produto> GetAll(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string sortexpression, string filial, int skip, int take)
        {
            return jalriren.biz.Produto.GetAll(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, sortexpression, skip, take);
        }

        public int Count(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial)
        {
            return jalriren.biz.Produto.Count(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial);
        }

        /// <summary>
        /// The price row of preco.Produto in preco.TabelaPreco (the store's table when none is given),
        /// with Cores holding each colour's price per size; comDesconto takes off the row's promotion
        /// discount. Null when the table has no price for the product.
        /// </summary>
        public static Preco GetPreco(Preco preco, bool comDesconto)
        {
            var tabela = preco.TabelaPreco?.Codigo ?? TabelaPrecoService.Padrao()?.Codigo;
            var entity = jalriren.biz.Preco.Get(tabela, preco.Produto);
            var produto = jalriren.biz.Produto.Get(preco.Produto);
            if (entity == null || produto == null)
                return null;

            entity.TabelaPreco = TabelaPrecoService.Get(tabela);
            entity.Cores = produto.CoresProdutos.Select(c => PrecoService.GetCor(tabela, produto, c, comDesconto)).ToList();
            return entity;
        }
    }
}
