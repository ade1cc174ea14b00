using System;
using System.Collections.Generic;
using System.Linq;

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
            ItensTicket = new List<ItemTicketSuspenso>();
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

        /// <summary>
        /// CNPJ da empresa no formato 00.000.000/0000-00; sem os 14 dígitos devolve o texto como está.
        /// </summary>
        public string FormatCNPJ()
        {
            return FormatDocumento(CNPJEmpresa);
        }

        /// <summary>
        /// CPF do cliente no formato 000.000.000-00 (ou CNPJ, quando tem 14 dígitos).
        /// </summary>
        public string FormatCPF()
        {
            return FormatDocumento(Cliente?.CPF);
        }

        /// <summary>
        /// Número do pedido com 8 dígitos, completado com zeros à esquerda.
        /// </summary>
        public string FormatPedido()
        {
            return (Pedido ?? string.Empty).Trim().PadLeft(8, '0');
        }

        private static string FormatDocumento(string documento)
        {
            string numeros = new string((documento ?? string.Empty).Where(char.IsDigit).ToArray());
            if (numeros.Length == 11)
                return Convert.ToUInt64(numeros).ToString(@"000\.000\.000\-00");
            if (numeros.Length == 14)
                return Convert.ToUInt64(numeros).ToString(@"00\.000\.000\/0000\-00");
            return documento;
        }
    }
}
