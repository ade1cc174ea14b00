/*
 * Carries one row of a per-client sales report: the client, its summed and averaged sales figures,
 * the date of its last purchase, and a ticket number, branch code and sale date as text. Every
 * property is a plain field holder, and no figure is computed from another here. The code that
 * builds the row must set each value itself.
 */
using System;

namespace jalriren.entities
{
    public class ReportVendasCliente
    {
        private Cliente _Cliente;
        public Cliente Cliente
        {
            get{ return _Cliente; }
            set{ _Cliente = value; }
        }

        private decimal _ValorCompras;
        public decimal ValorCompras
        {
            get { return _ValorCompras; }
            set { _ValorCompras = value; }
        }

        /// <summary>
        /// Counts are stored as decimal, like the money figures, so an unset count reads 0 and
        /// fractional values are accepted.
        /// </summary>
        private decimal _QtdeTickets;
        public decimal QtdeTickets
        {
            get { return _QtdeTickets; }
            set { _QtdeTickets = value; }
        }

        private decimal _QtdeItens;
        public decimal QtdeItens
        {
            get { return _QtdeItens; }
            set { _QtdeItens = value; }
        }

        private decimal _PA;
        public decimal PA
        {
            get { return _PA; }
            set { _PA = value; }
        }

        private decimal _PrecoMedio;
        public decimal PrecoMedio
        {
            get { return _PrecoMedio; }
            set { _PrecoMedio = value; }
        }

        private decimal _TicketMedido;
        public decimal TicketMedido
        {
            get { return _TicketMedido; }
            set { _TicketMedido = value; }
        }

        /// <summary>
        /// Not nullable, so a row whose date is never set reads DateTime.MinValue instead of null.
        /// </summary>
        private DateTime _UltimaCompra;
        public DateTime UltimaCompra
        {
            get { return _UltimaCompra; }
            set { _UltimaCompra = value; }
        }

        private decimal _MaiorCompra;
        public decimal MaiorCompra
        {
            get { return _MaiorCompra; }
            set { _MaiorCompra = value; }
        }

        private string _NumeroTicket;
        public string NumeroTicket
        {
            get { return _NumeroTicket; }
            set { _NumeroTicket = value; }
        }

        private string _CodigoFilial;
        public string CodigoFilial
        {
            get { return _CodigoFilial; }
            set { _CodigoFilial = value; }
        }

        /// <summary>
        /// Kept as a string, unlike UltimaCompra, so its format is whatever the caller writes and
        /// it is never parsed here.
        /// </summary>
        private string _DataVenda;
        public string DataVenda
        {
            get { return _DataVenda; }
            set { _DataVenda = value; }
        }
    }
}
