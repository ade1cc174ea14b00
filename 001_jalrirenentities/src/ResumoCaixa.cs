/*
 * Carries a till summary as stored numbers, and none of its totals, averages or dictionaries are
 * computed here, so they hold only what the caller puts in.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Resumo do caixa no período: vendas, trocas, tickets e os totais por vendedor, operação,
    /// tipo de pagamento, administradora de cartão e movimentação.
    /// </summary>
    public class ResumoCaixa
    {
        public string Filial { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataFim { get; set; }
        public int Itens { get; set; }
        public int Pecas { get; set; }
        public decimal VendaBruta { get; set; }
        public decimal DescontoVenda { get; set; }
        public decimal AcrescimoVenda { get; set; }
        public decimal DescontoPagamento { get; set; }
        public decimal VendaLiquida { get; set; }
        public decimal Troca { get; set; }
        public decimal TotalLiquido { get; set; }
        public int Tickets { get; set; }
        public int Trocas { get; set; }
        /// <summary>
        /// ItensPorTicket and TicketMedio are not derived here from Tickets, and a caller that
        /// divides by Tickets when it is 0 gets a DivideByZeroException from decimal division.
        /// </summary>
        public decimal ItensPorTicket { get; set; }
        public decimal TicketMedio { get; set; }
        /// <summary>
        /// Each dictionary maps a key to a decimal total. They start null, and adding a key that is
        /// already present with Add throws.
        /// </summary>
        public Dictionary<string, decimal> Vendedores { get; set; }
        public Dictionary<string, decimal> OperacoesDeVenda { get; set; }
        public Dictionary<string, decimal> TiposPagamento { get; set; }
        public Dictionary<string, decimal> AdministradorasCartao { get; set; }
        public Dictionary<string, decimal> Movimentacoes { get; set; }
        /// <summary>
        /// MovimentacaoCaixa is a single value kept apart from the Movimentacoes breakdown, and
        /// nothing checks that it equals their sum.
        /// </summary>
        public decimal MovimentacaoCaixa { get; set; }
        public decimal SaldoCaixa { get; set; }
    }
}
