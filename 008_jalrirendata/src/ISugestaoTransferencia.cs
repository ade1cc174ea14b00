/*
 * Declares reads and writes for SugestaoTransferencia records and their ItemSugestaoTransferencia
 * rows. Count, GetAll and GetQuery share the filters chaves, codigo, filialDestino and an emission
 * date range, and one GetAll overload adds sort and paging. Close and Reopen each take a code
 * together with a destination filial code.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ISugestaoTransferencia
    {
        string Query { get; }
        string QueryItem { get; }
        void Close(string codigo, string codigoFilialDestino);
        int Count(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte);
        SugestaoTransferencia Get(string codigo);
        List<SugestaoTransferencia> GetAll();
        List<SugestaoTransferencia> GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte);
        List<SugestaoTransferencia> GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte, string sortExpression, int skip, int take);
        /// <summary>
        /// Returns item rows, whereas ISaida and ITransito return header records from their
        /// GetAllPendente.
        /// </summary>
        List<ItemSugestaoTransferencia> GetAllPendente();
        List<ItemSugestaoTransferencia> GetItens(string codigo);
        string GetQuery(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte);
        void Reopen(string codigo, string codigoFilialDestino);
        void Save(SugestaoTransferencia item);
        void SaveItemSugestaoTransferencia(ItemSugestaoTransferencia item);
    }
}
