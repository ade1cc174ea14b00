/*
 * Declares storage and invoice operations for Consumivel records. Some members identify a record
 * by Guid, while GetImpostoValores, GetNotaFiscalReferenciada and DeleteNotaFiscalReferenciada
 * take string ids, so callers convert between the two forms. GerarNotaConsumivel reports its
 * outcome through a Tuple rather than an exception.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IConsumivel
    {
        List<Terceiro> GetTopFornecedor(string chave, string tipo);
        Consumivel Save(Consumivel item);
        ItemConsumivel SaveItemConsumivel(Consumivel consumivel, ItemConsumivel item);
        /// <summary>
        /// Takes the whole Consumivel rather than a single ItemConsumivel.
        /// </summary>
        void DeleteItemConsumivel(Consumivel consumivel);
        Consumivel Get(Guid id);
        List<ItemConsumivel> GetItens(Guid codigo);

        /// <summary>
        /// Gerar de consumivel
        /// </summary>
        /// <returns>Item1 - Mensagem.
        /// Item2 - Autorizado</returns>
        Tuple<string, bool> GerarNotaConsumivel(Consumivel consumivel);

        List<ImpostoItemValores> GetImpostoValores(string consumivelID);
        void AddNotaFiscalReferenciada(Guid consumivelID, NotaFiscal notafiscal);
        /// <summary>
        /// Returns string triples rather than NotaFiscal objects, although
        /// AddNotaFiscalReferenciada accepts a NotaFiscal.
        /// </summary>
        List<Tuple<string, string, string>> GetNotaFiscalReferenciada(string consumivelID);

        void DeleteNotaFiscalReferenciada(string id);

        /// <summary>
        /// Every argument is a string, including data. The return type is int?, so callers must
        /// handle a null result.
        /// </summary>
        int? GetExcecaoImposto(string tipo_operacao, string codigo_cliente,
            string indicador_cfop, string filial_nome, string data, string tributo_origem,
            string natureza_operacao, string produto, string nome_cliente,
            string operacao_fiscal, string codigo_filial);

    }
}
