/*
 * Barcodes of the product screen (biz.Produto): one read by its code, the product's barcodes of a
 * colour or size, on each price table that prices the product (biz.Preco), and their stock per branch
 * (biz.Estoque). Each barcode comes with its price table, the product's colours and sizes and its
 * price in that table.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.entities.extended;

namespace jalriren.services.service
{
    public class CodigoBarraService
    {
        /// <summary>The barcode on the store's price table; null when the code is no barcode.</summary>
        public CodigoBarra GetByCodigoProdutoCor(string codigo)
        {
            return Completar(jalriren.biz.Produto.GetCodigoBarra(codigo), null);
        }

        /// <summary>
        /// The barcode of the product's colour and size once per price table that prices the product;
        /// null when the product has no barcode there.
        /// </summary>
        public List<CodigoBarra> GetCodigosBarrasByProdutoByTamanho(string produto, string cor, string tamanho)
        {
            var barra = jalriren.biz.Produto.GetCodigosBarras(tamanho, cor, produto);
            return barra == null ? null : NasTabelas(barra.Codigo.Trim());
        }

        public List<CodigoBarra> GetCodigosBarrasByProdutoByTamanhoByTabelaPreco(string tamanho, string cor, string produto, string tabelaPreco)
        {
            var barra = jalriren.biz.Produto.GetCodigosBarras(tamanho, cor, produto);
            return barra == null ? new List<CodigoBarra>() : new List<CodigoBarra> { Completar(jalriren.biz.Produto.GetCodigoBarra(barra.Codigo.Trim()), tabelaPreco) };
        }

        public CodigoBarra GetByCodigoProdutoTamanho(Produto produto, CorProduto cor, Tamanho tamanho)
        {
            var barra = jalriren.biz.Produto.GetCodigosBarras(tamanho.Posicao.ToString(), cor.Codigo, produto.Codigo);
            return barra == null ? null : GetByCodigoProdutoCor(barra.Codigo.Trim());
        }

        /// <summary>The barcodes of the products with this manufacturer's reference, on each price table.</summary>
        public List<CodigoBarra> GetByReferencia(string referencia)
        {
            return jalriren.biz.Produto.GetByReferencia(referencia)
                .SelectMany(p => jalriren.biz.Produto.GetCodigosBarras(p.Codigo))
                .SelectMany(b => NasTabelas(b.Codigo)).ToList();
        }

        public List<CodigoBarra> GetAllByProdutoCor(Produto produto, CorProduto cor)
        {
            return jalriren.biz.Produto.GetCodigosBarras(produto.Codigo)
                .Where(b => b.CorProduto.Codigo == cor.Codigo)
                .Select(b => Completar(b, null)).ToList();
        }

        /// <summary>
        /// Fills each barcode's EstoqueFilial with the stock of its colour and size at every branch
        /// that holds some (each row names the barcode by a copy without the rows, so that the answer
        /// has no loop).
        /// </summary>
        public List<CodigoBarra> GetEstoqueAll(List<CodigoBarra> barras)
        {
            var filiais = jalriren.biz.Filial.GetAll();
            foreach (var barra in barras)
                barra.EstoqueFilial = filiais.Select(f => new EstoqueFilial
                {
                    Filial = f,
                    CodigoBarra = new CodigoBarra { Codigo = barra.Codigo, Produto = barra.Produto, CorProduto = barra.CorProduto, Tamanho = barra.Tamanho },
                    Qtd = jalriren.biz.Estoque.GetAllByFilial(barra.Produto.Codigo, f.Codigo)
                        .Where(e => e.CorProduto?.Trim() == barra.CorProduto.Codigo)
                        .SelectMany(e => e.EstoqueTamanhos ?? new List<EstoqueTamanho>())
                        .Where(t => t.Tamanho?.Posicao == barra.Tamanho.Posicao).Sum(t => t.Quantidade)
                }).Where(e => e.Qtd != 0).ToList();
            return barras;
        }

        /// <summary>
        /// The barcodes that a reference barcode stands for: every size of its product and colour,
        /// each with the product's stock per size.
        /// </summary>
        public List<CodigoBarra> GetAllByCodigoReferenciado(string codigo)
        {
            var referencia = jalriren.biz.Produto.GetCodigoBarra(codigo);
            if (referencia == null)
                return null;

            var estoques = new EstoqueService().GetEstoqueProduto(referencia.Produto.Codigo);
            var barras = GetAllByProdutoCor(referencia.Produto, referencia.CorProduto);
            barras.ForEach(b => b.Estoques = estoques);
            return barras;
        }

        /// <summary>The barcode once per price table that has a price for its product.</summary>
        List<CodigoBarra> NasTabelas(string codigo)
        {
            var barra = jalriren.biz.Produto.GetCodigoBarra(codigo);
            if (barra == null)
                return new List<CodigoBarra>();
            return jalriren.biz.Preco.GetAllByProduto(barra.Produto.Codigo)
                .Select(p => p.TabelaPreco?.Codigo).Where(t => t != null).Distinct()
                .Select(t => Completar(jalriren.biz.Produto.GetCodigoBarra(codigo), t)).ToList();
        }

        /// <summary>
        /// Adds to the barcode its product read whole, its price table (the store's when none is
        /// named), the product's colours and sizes, and its price in the table: Preco the size's
        /// price, PrecoPromocional that price less the table's promotion discount when there is one.
        /// </summary>
        internal static CodigoBarra Completar(CodigoBarra barra, string tabelaPreco)
        {
            if (barra == null)
                return null;

            barra.Codigo = barra.Codigo.Trim();
            barra.Produto = jalriren.biz.Produto.Get(barra.Produto.Codigo) ?? barra.Produto;
            barra.TabelaPreco = TabelaPrecoService.Get(tabelaPreco);
            barra.Cores = barra.Produto.CoresProdutos ?? new List<CorProduto>();
            barra.Tamanhos = barra.Produto.Grade?.Tamanhos ?? new List<Tamanho>();
            if (barra.TabelaPreco != null)
            {
                var tabela = barra.TabelaPreco.Codigo;
                barra.Preco = jalriren.biz.Preco.GetPreco(tabela, barra.Produto.Codigo, barra.CorProduto.Codigo, barra.Tamanho.Posicao);
                var desconto = (decimal)jalriren.biz.Preco.GetDescontos(tabela, barra.Produto.Codigo, barra.CorProduto.Codigo)[0];
                barra.PrecoPromocional = desconto == 0 ? 0 : barra.Preco * (1 - desconto / 100);
                barra.PrecoVenda = barra.PrecoPromocional > 0 ? barra.PrecoPromocional : barra.Preco;
            }
            return barra;
        }
    }
}
