/*
 * Declares purchase queries. Count, GetQuery and the filtered GetAll overloads share one filter
 * list: chaves, numero, filial, terceiro, an emission-date range and a total-value range. The
 * widest GetAll adds sort, skip and take for paging. Query and QueryItem are read-only strings.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ICompra
    {
        string Query { get; }
        string QueryItem { get; }
        int Count(string chaves, string numero, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        Compra Get(string pedido);
        List<Compra> GetAll();
        List<Compra> GetAll(string chaves, string numero, string filial, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        List<Compra> GetAll(string chaves, string numero, string filial, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take);
        List<Terceiro> GetAllFornecedorPendente();
        List<ItemCompra> GetAllPendente(string codigoTerceiro, string numero);
        List<ItemCompra> GetItens(string numero);
        string GetQuery(string chaves, string numero, string filial, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        /// <summary>
        /// Returns nothing, so whatever it computes can be seen only through the ItemCompra passed
        /// in.
        /// </summary>
        void Calculate(ItemCompra item);
    }
}
