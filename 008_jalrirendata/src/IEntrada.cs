/*
 * Declares queries and state changes for Entrada records and their items. Count, GetQuery and the
 * filtered GetAll overloads share one filter list, and the widest GetAll adds sort, skip and take.
 * The return-item lookups come as a counting, listing and query-text set. The barcode variants add
 * a CodigoBarra. The status setters take only a codigo.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IEntrada
    {
        string Query { get; }
        string QueryItem { get; }
        /// <summary>
        /// Has the same filter list as the filtered GetAll overloads, with romaeioSaida in the
        /// place GetAll calls romaneioSaida, so its result sizes the pages that GetAll returns.
        /// </summary>
        int Count(string chaves, string codigo, string romaeioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        /// <summary>
        /// Pairs with the paged GetItensParaDevolucao. For example, a count of 45 with take 20
        /// gives three pages: skip 0, 20 and 40.
        /// </summary>
        int CountItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada);
        Entrada Get(string codigo);
        List<Entrada> GetAll();
        List<Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        List<Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take);
        List<Entrada> GetAllPendente();
        List<ItemEntrada> GetItens(string codigo);
        List<ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada);
        List<ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada,
            string sortExpression, int skip, int take);
        string GetQuery(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        /// <summary>
        /// status is nullable, so callers can omit it.
        /// </summary>
        string GetQueryItem(string chaves, string codigoTerceiro, string codigoEntrada, StatusMovimentacao? status);
        void Save(Entrada item);
        void SaveItemEntrada(ItemEntrada item);
        /// <summary>
        /// Takes both the item and entradaOriginal, and unlike SaveItemEntrada it returns a string.
        /// </summary>
        string SaveItemEntradaCompras(ItemEntrada item, ItemEntrada entradaOriginal);
        void SetCancelada(string codigo);
        void SetConferida(string codigo);
        void SetEncerrada(string codigo);
        /// <summary>
        /// Takes both the Entrada and the specific ItemEntrada.
        /// </summary>
        void DeleteItens(Entrada item, ItemEntrada itemEntrada);
        List<SerieNF> GetAllSeriesEntrada();
        TipoMovimentacao GetTransferencia(string nome);
        /// <summary>
        /// Mirrors GetQueryItem with an added CodigoBarra. GetItensBarraParaDevolucao below is the
        /// paged form with sort, skip and take.
        /// </summary>
        string GetQueryItemBarra(string chaves, string codigoTerceiro, string codigoEntrada,
            StatusMovimentacao? status, CodigoBarra codigoBarra);
        List<ItemEntrada> GetItensBarraParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada,
            string sortExpression, int skip, int take, CodigoBarra codigoBarra);
    }
}
