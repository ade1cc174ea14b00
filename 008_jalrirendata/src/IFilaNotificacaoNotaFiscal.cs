/*
 * Fiscal note notification queue with a SAT-specific get and save, a Save that returns the stored
 * notification, a parameterless Save and a full listing.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{	

    public interface IFilaNotificacaoNotaFiscal
	{
        FilaNotificacaoNotaFiscal GetNotificacaoSat();
        void SaveNotificacaoSat(FilaNotificacaoNotaFiscal notificacao);
        FilaNotificacaoNotaFiscal Save(FilaNotificacaoNotaFiscal notificacao);
        void Save();
        List<FilaNotificacaoNotaFiscal> GetAll();
	}
}
