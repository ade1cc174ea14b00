/*
 * Exposes per-terminal ticket lists for three queue classes. FilaSlipTroca and FilaSlipPreVenda
 * have the same two methods, and each of those four methods reads suspended tickets through
 * IFilaSlipPreVenda.GetTicketsSuspenso for the given terminal. FilaTicketsTroca instead reads
 * exchange tickets through IFilaTicketsTroca. Every call creates a new data object.
 */
using System.Collections.Generic;
using jalriren.entities;
using jalriren.data;

namespace jalriren.biz
{
    public class FilaSlipTroca
    {

        public static System.Collections.Generic.List<jalriren.entities.TicketSuspenso> TicketsTroca(string terminal)
        {
            IFilaSlipPreVenda _interface = Interface.CreateFilaSlipPreVenda();
            return _interface.GetTicketsSuspenso(terminal);
        }



        /// <summary>
        /// Performs the same suspended-ticket read as TicketsTroca for the terminal.
        /// </summary>
        public static System.Collections.Generic.List<jalriren.entities.TicketSuspenso> UpdateTroca(string pedido, string terminal)
        {
            IFilaSlipPreVenda _interface = Interface.CreateFilaSlipPreVenda();
            return _interface.GetTicketsSuspenso(terminal);
        }
    }

    public class FilaTicketsTroca
    {
        public static System.Collections.Generic.List<jalriren.entities.TicketTroca> TicketsTroca(string terminal)
        {
            IFilaTicketsTroca _interface = Interface.CreateFilaTicketTroca();
            return _interface.GetTicketsTroca(terminal);
        }
    }

    public class FilaSlipPreVenda
    {
        public static System.Collections.Generic.List<jalriren.entities.TicketSuspenso> TicketsTroca(string terminal)
        {
            IFilaSlipPreVenda _interface = Interface.CreateFilaSlipPreVenda();
            return _interface.GetTicketsSuspenso(terminal);
        }



        /// <summary>
        /// Performs the same suspended-ticket read as TicketsTroca for the terminal.
        /// </summary>
        public static System.Collections.Generic.List<jalriren.entities.TicketSuspenso> UpdateTroca(string pedido, string terminal)
        {
            IFilaSlipPreVenda _interface = Interface.CreateFilaSlipPreVenda();
            return _interface.GetTicketsSuspenso(terminal);
        }
    }
}
