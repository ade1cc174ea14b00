/*
 * Holds one ticket's order number and date, typing date, seller, store, company name and CNPJ,
 * customer, terminal and its ItemTicketTroca lines.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class TicketTroca
    {
        public string Pedido;
        public DateTime Datapedido;

        public TicketTroca()
        {
            // Starts the list empty so items can be added at once; the public setter can still
            // replace it.
            ItensTicket = new List<ItemTicketTroca>();
        }

        public List<ItemTicketTroca> ItensTicket { get; set; }
        public string Vendedor { get; set; }
        public string Filial { get; set; }
        public string Ticket { get; set; }
        public DateTime DataDigitacao { get; set; }
        public string NomeEmpresa { get; set; }
        public string CNPJEmpresa { get; set; }
        public virtual Cliente Cliente { get; set; }
        public virtual Terminal Terminal { get; set; }
    }
}
