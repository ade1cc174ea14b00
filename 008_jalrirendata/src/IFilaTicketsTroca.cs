/*
 * Lists exchange tickets for a terminais string, reloads one ticket from a TicketTroca, and
 * updates an exchange order with an int value.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
	public interface IFilaTicketsTroca
	{
        System.Collections.Generic.List<jalriren.entities.TicketTroca> GetTicketsTroca(string terminais);
        jalriren.entities.TicketTroca Get(TicketTroca ticket);
        void AtualizarTroca(string pedido, int valor);
	}
}
