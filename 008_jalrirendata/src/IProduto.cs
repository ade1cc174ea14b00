/*
 * Declares product lookups by code, reference, barcode and Guid, plus filtered counts and
 * listings. Count, CountEstoque, CountQtdPecasEstoque, GetAll and GetAllEstoque share the filter
 * run chaves through filial. The Estoque variants add transito, and the list variants add
 * sortexpression, skip and take, so a count can be paired with a listing over the same filter.
 * revenda is bool?, so a caller can pass no value for it.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IProduto
    {
        int Count(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial);        
        int CountEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito);
        Produto Get(string codigo);
        List<Produto> GetByReferencia(string codigo);
        List<Produto> GetByReferenciaFabricante(string codigo);
        Produto GetByLike(string codigo);
        /// <summary>
        /// Returns a Guid, the same type GetUrlImagem takes as its argument.
        /// </summary>
        Guid GetSku(string produto, string variante, string posicao);
        Produto GetEstoque(string codigo, string filial, int transito);
        List<Produto> GetAll(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, string sortexpression, int skip, int take);
        string GetUrlImagem(Guid idProduto);
        CodigoBarra GetCodigoBarra(string codigoBarra);
        List<CodigoBarra> GetCodigosBarras(string produto);
        List<CorProduto> GetCores(string produto);
        /// <summary>
        /// Both dictionary-returning members use object for key and value, so nothing is
        /// type-checked at compile time and callers must cast both.
        /// </summary>
        Dictionary<object, object> GetVendasChart(string produto, int year);
        Dictionary<object, object> CountQtdPecasEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito);
        /// <summary>
        /// Unlike the list-returning overload, this one returns a single CodigoBarra and takes
        /// produto last, after tamanho and cor.
        /// </summary>
        CodigoBarra GetCodigosBarras(string tamanho, string cor, string produto);
        CodigoBarra GetCodigoBarraConsulta(string codigoBarra);
        /// <summary>
        /// Returns a CodigoBarra, not a Produto.
        /// </summary>
        CodigoBarra GetProduto(string produto);
        /// <summary>
        /// The date range here is required, as plain DateTime values.
        /// </summary>
        List<ProdutoVendido> GetProdutosVendido(DateTime inicio, DateTime fim, string filial, string grife, string colecao, string grupo, string produto, string codigoTerminal);
        List<Produto> GetAllEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito, string sortexpression, int skip, int take);
        ConsumivelSefaz GetQueryConsumivelDados(string produto);
        /// <summary>
        /// quantidade is passed as a string, and the two troca period bounds are nullable.
        /// </summary>
        List<EtiquetaProduto> GetProdutoImpressaoEtiqueta(string romaneio, bool estoque, string tabelapreco, string nomeproduto, string codigobarra, string quantidade, DateTime? periodoiniciotroca, DateTime? periodofimtroca, string filial, string referencia, string tipoproduto, string variacao);
        List<TipoProduto> GetAllTipoProduto();
        List<Variacao> GetAllVariacao();
    }
}
