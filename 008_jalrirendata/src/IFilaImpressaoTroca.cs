/*
 * Exchange-print queue where entries are identified by ticket plus branch code. SetImpresso also
 * takes a terminal, and pending prints are listed per terminal, for sales also by an emission
 * date.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
	public interface IFilaImpressaoTroca
	{
        void Save(FilaImpressaoTroca Item);
        List<FilaImpressaoTroca> GetByTicket(string ticket, string codigofilial);
        void SetImpresso(string ticket, string codigofilial, string terminal);
        List<FilaImpressaoTroca> GetAllImpressaoVenda(string terminal, System.DateTime emissao);
        List<FilaImpressaoTroca> GetAllImpressaoPedido(string terminal);
	}
}
