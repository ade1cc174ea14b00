using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Suspended sales ticket. Pedido and Datapedido are public fields, not properties, so binders
    /// or mappers that only read properties will not see them.
    /// </summary>
    public class TicketSuspenso
    {
        public string Pedido;
        public DateTime Datapedido;

        public TicketSuspenso()
        {
        }

        public List<ItemTicketSuspenso> ItensTicket { get; set; }
        public string SequencialPreVenda { get; set; }
        public string Vendedor { get; set; }
        public string Filial { get; set; }
        public string Ticket { get; set; }
        public string NomeEmpresa { get; set; }
        public string CNPJEmpresa { get; set; }
        /// <summary>
        /// Virtual so a lazy-loading framework can override it; the related customer may only load
        /// on first access.
        /// </summary>
        public virtual Cliente Cliente { get; set; }
        public virtual Terminal Terminal { get; set; }
    }
}
