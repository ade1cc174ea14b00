/*
 * Declares reads and state changes for Transito records and their ItemTransito rows. Count, GetAll
 * and GetQuery share filters on chaves, codigo, filialOrigem, terceiro, an emission date range and
 * a total value range, with one GetAll overload adding sort and paging. A Transito is found by its
 * code, by two NF strings, or by an entrada code, and Close and Reopen take only the code.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITransito
    {
        string Query { get; }
        void Close(string codigo);
        int Count(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        Transito Get(string codigo);
        /// <summary>
        /// Takes nfSaida and nfTransfer, unlike ISaida.GetByNF, which takes numero and serie.
        /// </summary>
        Transito GetByNF(string nfSaida, string nfTransfer);
        Transito GetByCodigoEntrada(string codigoEntrada);
        List<Transito> GetAll();
        List<Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        List<Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take);
        List<Transito> GetAllPendente();
        List<ItemTransito> GetItens(string codigo);
        string GetQuery(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte);
        void Reopen(string codigo);
        void Save(Transito item);
        void SaveItemTransito(ItemTransito item);
        List<ItemTransito> GetItensProduto(string codigo);
        /// <summary>
        /// Adds filial to the single code argument of GetItensProduto.
        /// </summary>
        List<ItemTransito> GetItensProdutoByFilial(string codigo, string filial);
    }
}
