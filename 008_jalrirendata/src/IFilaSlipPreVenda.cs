/*
 * Lists suspended tickets for one terminal and updates a suspended order by order code with an int
 * value.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
	public interface IFilaSlipPreVenda
	{
        System.Collections.Generic.List<jalriren.entities.TicketSuspenso> GetTicketsSuspenso(string terminal);
        void AtualizarSuspenso(string pedido, int valor);
	}
}
