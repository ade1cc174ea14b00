/*
 * Cancellation queue for fiscal notes, addressed by note number and series. Entries are inserted
 * with a justification and terminal, read back, completed with a result, deleted, or listed as
 * pending.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
	public interface IFilaNotasCancelamento
    {
        List<FilaNotasCancelamento> GetCancelamentoPendente(string terminais, bool todos);
        List<FilaNotasCancelamento> GetCancelamentoPendente(string Terminal);
        /// <summary>
        /// Returns a bool; idEquipamento is optional and defaults to null, as do the equipment and
        /// key arguments of InserirCancelamento and GetCancelamento.
        /// </summary>
        bool ConcluirCancelamento(string NF, string Serie, string Filial, string Resultado, string idEquipamento = null);
        void InserirCancelamento(string NFNumero, string SerieNF, string Justificativa, string terminal, string equipamento = null);
        FilaNotasCancelamento GetCancelamento(string NFNumero, string SerieNF, string chave = null);
        void DeleteCancelamento(string NFNumero, string SerieNF);
        NotaFiscal SetErro(NotaFiscal nota);
	}
}
