/*
 * Forwards calls for the exchange-print queue straight to the data object returned by
 * Interface.CreateFilaImpressaoTroca, creating a fresh one on each call and passing arguments
 * through unchanged. Entries are saved, listed by ticket and branch, listed for sales (a terminal
 * list string plus an issue date) or for orders (one terminal), and marked printed by ticket,
 * branch and terminal.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;
using jalriren.data;
namespace jalriren.biz
{
    public class FilaImpressaoTroca
    {
        public static void Save(jalriren.entities.FilaImpressaoTroca Item)
        {
            IFilaImpressaoTroca _interface = Interface.CreateFilaImpressaoTroca();
            _interface.Save(Item);
        }

        public static System.Collections.Generic.List<jalriren.entities.FilaImpressaoTroca> GetByTicket(string ticket, string codigofilial)
        {
            IFilaImpressaoTroca _interface = Interface.CreateFilaImpressaoTroca();
            return _interface.GetByTicket(ticket, codigofilial);
        }

        /// <summary>
        /// listaTerminais is passed as one string, so its format is whatever the data layer parses.
        /// </summary>
        public static System.Collections.Generic.List<jalriren.entities.FilaImpressaoTroca> GetAllImpressaoVenda(string listaTerminais, DateTime emissao)
        {
            IFilaImpressaoTroca _interface = Interface.CreateFilaImpressaoTroca();
            return _interface.GetAllImpressaoVenda(listaTerminais, emissao);
        }

        public static System.Collections.Generic.List<jalriren.entities.FilaImpressaoTroca> GetAllImpressaoPedido(string terminal)
        {
            IFilaImpressaoTroca _interface = Interface.CreateFilaImpressaoTroca();
            return _interface.GetAllImpressaoPedido(terminal);
        }

        public static void SetImpresso(string ticket, string codigofilial, string terminal)
        {
            IFilaImpressaoTroca _interface = Interface.CreateFilaImpressaoTroca();
            _interface.SetImpresso(ticket, codigofilial, terminal);
        }


    }
}
