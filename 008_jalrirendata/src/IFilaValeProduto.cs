/*
 * Saves product-voucher queue entries and lists order prints pending for one terminal.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
	public interface IFilaValeProduto
	{
        void Save(FilaValeProduto Item);
        List<FilaValeProduto> GetAllImpressaoPedido(string terminal);
	}
}
