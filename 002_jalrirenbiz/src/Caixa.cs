/*
 * Builds cash-register summaries and runs the register closing steps, getting a fresh ICaixa data
 * object from Interface.CreateCaixa in each method. The two summary builders read payments,
 * orders, sales and cash entries over a date range and fill a ResumoCaixa with totals, averages
 * and dictionaries keyed by seller, sale operation, payment type and card administrator. For
 * closing, GetCaixa loads the conference lines and may zero their expected amounts under blind
 * control. ValidateFechamentoCaixa restores those amounts, computes divergences and may record a
 * closing and throw. SaveFechamentoCaixa closes the cash entry, records the closing and inserts
 * every checked payment line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.entities;

namespace jalriren.biz
{
    public class Caixa
    {
        /// <summary>
        /// Summarises one terminal's period, counting only sales whose status is Devolucao (with
        /// their non-cancelled items) and orders that carry trades. Payments, orders, sales and
        /// cash entries are all filtered by codigoTerminal, and cash balance is the cash-type
        /// payments plus net cash movements.
        /// </summary>
        public static ResumoCaixa GetResumoGerente(entities.Vendedor vendedor, DateTime? resumoDe, DateTime? resumoAte, string codigoTerminal)
        {
            var resumo = new ResumoCaixa();

            resumo.Filial = vendedor.Filial.Codigo + " - " + vendedor.Filial.Nome;
            resumo.DataInicio = resumoDe.ToDateTime();
            resumo.DataFim = resumoAte.ToDateTime();

            resumo.Itens = 0;
            resumo.Pecas = 0;
 
            var pagamentos = Venda.GetPagamentosGerente(resumoDe, resumoAte, codigoTerminal, "", "");
            // Payments whose sale has an empty ticket are left out, so every later payment total
            // uses only payments tied to a ticketed sale.
            var pgtos = pagamentos.Where(a => a.Venda.Ticket != "").ToList();
            var pedidos = Pedido.GetAll(null, null, null, resumoDe, resumoAte, null, null, null, codigoTerminal);
            var vendas = Venda.GetAllRelatorioCaixa(null, null, null, resumoDe, resumoAte, null, null, null, codigoTerminal, "", "");
            var vendasDevolvidas = vendas.Where(a => a.Status == StatusVenda.Devolucao);
            var pedidosTroca = pedidos.Where(a => a.QtdeTroca > 0);

            var itensVenda = new List<ItemVenda>();

            // Each sale's Itens is replaced by its non-cancelled items plus its non-cancelled
            // trade items, so Itens counts lines and Pecas sums quantities over both kinds.
            foreach (entities.Venda venda in vendasDevolvidas)
            {
                venda.Itens = Venda.GetItens(venda.Ticket, venda.Emissao).Where(a => !a.Cancelado).ToList();
                var itensTroca = Venda.GetItensTroca(venda.Ticket, venda.Emissao).Where(a => !a.Cancelado).ToList();
                venda.Itens.AddRange(itensTroca);
                resumo.Itens += venda.Itens.Count();
                resumo.Pecas += venda.Itens.Sum(a => a.Quantidade);
                // The flattened item list feeds the per-seller totals when Config.IsNativo is set.
                itensVenda.AddRange(venda.Itens);
            }

            // Sales left with no items after loading are dropped and the result is materialised,
            // so the totals, ticket count and groupings below all see the same fixed list.
            vendasDevolvidas = vendasDevolvidas.Where(a => a.Itens.Any()).ToList();
            var vendasNormais = vendasDevolvidas.Where(a => a.Subtotal > 0).Distinct().ToList();

            var pedidosNaoProcessados = pedidos.Where(a => (a.Status == StatusPedido.Concluido || a.Status == StatusPedido.EmEstoque) && a.Venda.Ticket == "").ToList();
            resumo.VendaBruta = vendasDevolvidas.Sum(a => a.Subtotal);
            resumo.DescontoVenda = vendasDevolvidas.Sum(a => a.Desconto);
            resumo.AcrescimoVenda = vendasDevolvidas.Sum(a => a.Acrescimo);
            resumo.DescontoPagamento = vendasDevolvidas.Sum(a => a.DescontoCondicaoPagamento);
            // Example: gross 1000, sale discount 50, surcharge 10, payment-condition discount 20
            // gives 1000 - 50 + 10 - 20 = 940.
            resumo.VendaLiquida = resumo.VendaBruta - resumo.DescontoVenda + resumo.AcrescimoVenda - resumo.DescontoPagamento;
            // Trade value comes from orders, not from the sales above; with 940 net and 100 in
            // trades, TotalLiquido is 840.
            resumo.Troca = pedidosTroca.Sum(a => a.ValorTroca);
            resumo.TotalLiquido = resumo.VendaLiquida - resumo.Troca;

            resumo.Tickets = vendasDevolvidas.Count();
            resumo.Trocas = pedidosTroca.Sum(a => a.QtdeTroca);
            // With no tickets both averages are set to 0 instead of dividing by zero.
            if (resumo.Tickets == 0)
            {
                resumo.ItensPorTicket = 0;
                resumo.TicketMedio = 0;
            }
            else
            {
                // The cast keeps the fraction: 7 items over 2 tickets gives 3.5, not 3.
                resumo.ItensPorTicket = (decimal)resumo.Itens / resumo.Tickets;
                // Continuing the example, 840 over 4 tickets gives a TicketMedio of 210.
                resumo.TicketMedio = resumo.TotalLiquido / resumo.Tickets;
            }

            Dictionary<string, decimal> vend;

            if (Config.IsNativo)
            {
                // Groups item lines by each item's own seller and weights each line by its
                // discount coefficient, e.g. a line with Total 100 and CoeficienteDesconto 0.9
                // adds 90.
                vend = itensVenda.GroupBy(a => a.Vendedor.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Total * s.CoeficienteDesconto)}).ToDictionary(k => k.Key, v => v.Value);
                // Keys in vend are already unique, so regrouping copies the same pairs into
                // Vendedores.
                resumo.Vendedores = vend.GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);
            }
            else
            {
                // Outside the native mode the split uses the whole sale Total credited to the
                // sale's seller instead of per-item values.
                vend = vendasDevolvidas.GroupBy(a => a.Vendedor.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Total) }).ToDictionary(k => k.Key, v => v.Value);
                resumo.Vendedores = vend.GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);
            }


            // Operation totals use each sale's ValorPago, not its net value.
            Dictionary<string, decimal> oper = vendasDevolvidas.GroupBy(a => a.OperacaoVenda.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.ValorPago) }).ToDictionary(k => k.Key, v => v.Value);
            resumo.OperacoesDeVenda = oper.GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);

            Dictionary<string, decimal> tipo = pgtos.GroupBy(a => a.Tipo.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Valor) }).ToDictionary(k => k.Key, v => v.Value);
            resumo.TiposPagamento = tipo.GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);


            // Only payments whose card administrator has a non-empty name are grouped, so non-card
            // payments drop out here.
            Dictionary<string, decimal> cartao = pgtos.Where(a => a.Cartao.Administradora.Nome != "")
                .GroupBy(a => a.Cartao.Administradora.Nome)
                .Select(a => new { Key = a.Key, Value = a.Sum(s => s.Valor) })
                .ToDictionary(k => k.Key, v => v.Value);

            resumo.AdministradorasCartao = cartao.GroupBy(e => e.Key)
            .Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) })
            .ToDictionary(item => item.Key, item => item.Value);

            // Cash entries for the same period and terminal, as the payment and sale queries above
            // use.
            List<entities.LancamentoCaixa> lancamentos = LancamentoCaixa.GetAll(resumoDe, resumoAte, codigoTerminal, "", "", "", true);

            Dictionary<string, decimal> ents = lancamentos.Where(a => a.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Entrada)
                .GroupBy(a => a.Tipo.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Entrada) })
                .ToDictionary(k => k.Key, v => v.Value);

            // Exits are negated so that summing the merged dictionary yields net movement, e.g.
            // entries 200 and exits 50 give +200 and -50.
            Dictionary<string, decimal> sais = lancamentos.Where(a => a.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Saida)
                .GroupBy(a => a.Tipo.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Saida) * (-1) })
                .ToDictionary(k => k.Key, v => v.Value);

            // Union compares key-value pairs, so this expects entry and exit type names not to
            // overlap; one name with different sums on both sides gives two pairs with the same
            // key and ToDictionary throws ArgumentException.
            resumo.Movimentacoes = ents.Union(sais).ToDictionary(k => k.Key, v => v.Value);

            // Continuing, 200 - 50 gives a MovimentacaoCaixa of 150.
            resumo.MovimentacaoCaixa = resumo.Movimentacoes.Sum(a => a.Value);

            // Only the payment type whose trimmed name equals "DINHEIRO" exactly, case included,
            // counts as cash; with 300 in that type and 150 net movement the balance is 450.
            resumo.SaldoCaixa = resumo.TiposPagamento.Where(tp => tp.Key.Trim().Equals("DINHEIRO")).Sum(s => s.Value) + resumo.MovimentacaoCaixa;
 
            return resumo;
        }
 
        /// <summary>
        /// Summarises sales of all statuses together with orders that are Concluido or EmEstoque
        /// and have no ticket. Payment, order and sale queries get an empty or null terminal, while
        /// cash entries still get codigoTerminal, and the cash balance is net total plus movements.
        /// </summary>
        public static ResumoCaixa GetResumoGerenteComPedido(entities.Vendedor vendedor, DateTime? resumoDe, DateTime? resumoAte, string codigoTerminal)
        {
            var resumo = new ResumoCaixa();

            resumo.Filial = vendedor.Filial.Codigo + " - " + vendedor.Filial.Nome;
            resumo.DataInicio = resumoDe.ToDateTime();
            resumo.DataFim = resumoAte.ToDateTime();

            resumo.Itens = 0;
            resumo.Trocas = 0;

             var pagamentos = Venda.GetPagamentosGerente(resumoDe, resumoAte, "", "", "");
            var pedidos = Pedido.GetAll(null, null, null, resumoDe, resumoAte, null, null, null, null);

            var vendas = Venda.GetAllRelatorioCaixa(null, null, null, resumoDe, resumoAte, null, null, null, "", "", "");

            // Each sale gets its non-cancelled items plus trade items, and only the trade items
            // are also counted in Trocas.
            foreach (entities.Venda venda in vendas)
            {
                venda.Itens = Venda.GetItens(venda.Ticket, venda.Emissao).Where(a => !a.Cancelado).ToList();
                var itensTroca = Venda.GetItensTroca(venda.Ticket, venda.Emissao).Where(a => !a.Cancelado).ToList();
                venda.Itens.AddRange(itensTroca);
                resumo.Itens += venda.Itens.Count();
                resumo.Trocas += itensTroca.Count();
            }

            var vendasNormais = vendas.Distinct().Where(a => a.Subtotal > 0).ToList();

            // Orders done or in stock that have not yet become a ticketed sale are added as sales
            // of their own.
            var pedidosOriginais = pedidos.Where(a => (a.Status == StatusPedido.Concluido || a.Status == StatusPedido.EmEstoque) && a.Venda.Ticket == "").ToList();
            // Math.Abs makes the order's gross non-negative, e.g. Subtotal 100 with ValorTroca 20
            // adds 120, and Subtotal -30 with ValorTroca 10 adds 20.
            resumo.VendaBruta = pedidosOriginais.Sum(a => Math.Abs(a.Subtotal + a.ValorTroca));
            resumo.VendaBruta += vendas.Sum(a => a.Total + a.Troca - a.Acrescimo);
            resumo.DescontoVenda = pedidosOriginais.Sum(a => a.Desconto);
            resumo.DescontoVenda += vendas.Sum(a => a.Desconto);
            resumo.AcrescimoVenda = pedidosOriginais.Sum(a => a.Acrescimo);
            resumo.AcrescimoVenda += vendas.Sum(a => a.Acrescimo);
            resumo.DescontoPagamento = pedidosOriginais.Sum(a => a.DescontoCondicaoPagamento);
            resumo.DescontoPagamento += vendas.Sum(a => a.DescontoCondicaoPagamento);
            resumo.VendaLiquida = resumo.VendaBruta - resumo.DescontoVenda + resumo.AcrescimoVenda - resumo.DescontoPagamento;
            // This trade sum takes every done or in-stock order, whether or not it already has a
            // ticket, unlike the untickted subset used for gross.
            resumo.Troca += pedidos.Where(a => a.Status == StatusPedido.Concluido || a.Status == StatusPedido.EmEstoque).ToList().Sum(a => a.ValorTroca);

            resumo.TotalLiquido = resumo.VendaLiquida - resumo.Troca;

            // Order quantities and their trade quantities count as items here, before the
            // per-ticket average below uses Itens.
            resumo.Itens += pedidosOriginais.Sum(a => a.Qtde + a.QtdeTroca);
            // Each sale and each unticketed order counts as one ticket.
            resumo.Tickets = vendas.Count() + pedidosOriginais.Count();
            if (resumo.Tickets == 0)
            {
                resumo.ItensPorTicket = 0;
                resumo.TicketMedio = 0;
            }
            else
            {
                resumo.ItensPorTicket = (decimal)resumo.Itens / resumo.Tickets;
                resumo.TicketMedio = resumo.TotalLiquido / resumo.Tickets;
            }

            resumo.Trocas += pedidosOriginais.Sum(a => a.QtdeTroca);
            // Example: 10 sale lines of which 2 are trades, plus an order with Qtde 3 and
            // QtdeTroca 1, give Itens 14, Trocas 3 and Pecas 11.
            resumo.Pecas = resumo.Itens - resumo.Trocas;

            Dictionary<string, decimal> vendPedido = pedidosOriginais.GroupBy(a => a.Vendedor.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Total) }).ToDictionary(k => k.Key, v => v.Value);
            // Sales are credited to the seller net of both discounts, orders at their Total.
            Dictionary<string, decimal> vend = vendasNormais.GroupBy(a => a.Vendedor.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Total - s.Desconto - s.DescontoCondicaoPagamento) }).ToDictionary(k => k.Key, v => v.Value);
            // Concat followed by GroupBy merges a seller present in both sales and orders, e.g.
            // 500 from sales and 80 from orders gives 580.
            resumo.Vendedores = vend.Concat(vendPedido).GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);

            Dictionary<string, decimal> operVendPedido = pedidosOriginais.GroupBy(a => a.OperacaoVenda.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Total) }).ToDictionary(k => k.Key, v => v.Value);
            Dictionary<string, decimal> oper = vendasNormais.GroupBy(a => a.OperacaoVenda.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Subtotal - s.Desconto - s.DescontoCondicaoPagamento) }).ToDictionary(k => k.Key, v => v.Value);
            resumo.OperacoesDeVenda = oper.Concat(operVendPedido).GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);

            Dictionary<string, decimal> tipo = pagamentos.GroupBy(a => a.Tipo.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Valor) }).ToDictionary(k => k.Key, v => v.Value);
            resumo.TiposPagamento = tipo.GroupBy(e => e.Key).Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) }).ToDictionary(item => item.Key, item => item.Value);


            Dictionary<string, decimal> cartao = pagamentos.Where(a => a.Cartao.Administradora.Nome != "")
                .GroupBy(a => a.Cartao.Administradora.Nome)
                .Select(a => new { Key = a.Key, Value = a.Sum(s => s.Valor) })
                .ToDictionary(k => k.Key, v => v.Value);

            resumo.AdministradorasCartao = cartao.GroupBy(e => e.Key)
            .Select(g => new { Key = g.Key, Value = g.Sum(kvp => kvp.Value) })
            .ToDictionary(item => item.Key, item => item.Value);

            // Unlike the other queries in this method, cash entries are filtered by
            // codigoTerminal.
            List<entities.LancamentoCaixa> lancamentos = LancamentoCaixa.GetAll(resumoDe, resumoAte, codigoTerminal, "", "", "", true);

            Dictionary<string, decimal> ents = lancamentos.Where(a => a.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Entrada)
                .GroupBy(a => a.Tipo.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Entrada) })
                .ToDictionary(k => k.Key, v => v.Value);

            Dictionary<string, decimal> sais = lancamentos.Where(a => a.Tipo.TipoMovimentacao == IndicaTipoMovimentacao.Saida)
                .GroupBy(a => a.Tipo.Nome).Select(a => new { Key = a.Key, Value = a.Sum(s => s.Saida) * (-1) })
                .ToDictionary(k => k.Key, v => v.Value);

            resumo.Movimentacoes = ents.Union(sais).ToDictionary(k => k.Key, v => v.Value);

            resumo.MovimentacaoCaixa = resumo.Movimentacoes.Sum(a => a.Value);

            // The balance starts from the whole net total plus net cash movement, not only the
            // cash payment type.
            resumo.SaldoCaixa = resumo.TotalLiquido + resumo.MovimentacaoCaixa;
   
            return resumo;
        }

        /// <summary>
        /// Loads the current register and attaches its conference lines; when Config.Get has
        /// ControleCego on and Vendedor.Get is not a manager, the lines come back with
        /// ValorContabilizado zeroed.
        /// </summary>
        public static entities.Caixa GetCaixa()
        {
            ICaixa objCaixa = Interface.CreateCaixa();

            entities.Config config = Config.Get();
            entities.Caixa caixa = objCaixa.GetCaixa();
            entities.Vendedor objVendedor = Vendedor.Get();

            if (config.ControleCego && !objVendedor.IndicaGerente)
                caixa.Conferencia = GetConferenciaCega(caixa.Terminal.Codigo);
            else
                caixa.Conferencia = GetConferencia(caixa.Terminal.Codigo);

            return caixa;
        }

        /// <summary>
        /// This overload always attaches the full conference lines with expected amounts, whoever
        /// the current user is.
        /// </summary>
        public static entities.Caixa GetCaixa(string terminal)
        {
            ICaixa objCaixa = Interface.CreateCaixa();

            entities.Caixa caixa = objCaixa.GetCaixa(terminal);
            caixa.Conferencia = GetConferencia(caixa.Terminal.Codigo);
            return caixa;
        }

        private static List<ConferenciaCaixa> GetConferencia(string terminal)
        {
            ICaixa objCaixa = Interface.CreateCaixa();

            return objCaixa.GetConferencia(terminal);
        }

        /// <summary>
        /// Returns conference lines whose expected amount ValorContabilizado is set to 0, so only
        /// the other fields keep their stored values.
        /// </summary>
        public static List<ConferenciaCaixa> GetConferenciaCega(string terminal)
        {
            ICaixa objCaixa = Interface.CreateCaixa();

            var conferencias = objCaixa.GetConferencia(terminal);
            OmitirValoresControleCego(ref conferencias);
            return conferencias;

        }

        private static void OmitirValoresControleCego(ref List<ConferenciaCaixa> conferencias)
        {
            foreach (var conferencia in conferencias)
                conferencia.ValorContabilizado = 0;
        }

        public static List<ConferenciaCaixa> GetReferenciaPagamento(string codigoTipoPgto)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            return objCaixa.GetReferenciaPagamento(codigoTipoPgto);
        }

        public static List<ConferenciaCaixa> GetReferenciaPagamento(string terminal, string codigoTipoPgto)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            return GetReferenciaPagamento(terminal, codigoTipoPgto);
        }

        public static List<ConferenciaCaixa> GetReferenciaPagamento(entities.Caixa caixa, string tipoPgto)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            return objCaixa.GetReferenciaPagamento(caixa, tipoPgto);
        }

        /// <summary>
        /// Order matters: blind-control amounts are restored first, so divergence is computed
        /// against stored values rather than the zeros the user saw. Example with
        /// TentativasFechamento 3: a nonzero total on the first or second attempt records a closing
        /// and throws, while the third attempt passes. A limit of 0 never blocks, and +10 and -10
        /// on two lines sum to 0 and pass.
        /// </summary>
        public static void ValidateFechamentoCaixa(entities.Caixa caixa)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            entities.Config config = Config.Get();

            ProcessarControleCego(ref caixa);
            CompararCaixa(ref caixa);
            // The check uses the net sum across all lines, so offsetting divergences cancel out.
            Decimal divergencia = caixa.Conferencia.Sum(a => a.Divergencia);
            if (!caixa.Aceite)
                throw new Exception("É necessário aceitar os termos e condições");
            // Attempt number is the stored count plus one, reckoned only after the acceptance
            // check passes.
            caixa.Tentativas = objCaixa.GetTentativas(caixa) + 1;
            if (divergencia != 0 && config.TentativasFechamento.ToInt32() > caixa.Tentativas && config.TentativasFechamento.ToInt32() > 0)
            {
                GerarDivergencia(caixa);
                throw new Exception("Há divergência entre os valores informados e o recebidos");
            }
        }

        /// <summary>
        /// Divergencia is counted amount minus expected, e.g. 95 in the register against 100
        /// expected gives -5; on matching lines it is not written and keeps whatever it held.
        /// </summary>
        private static void CompararCaixa(ref entities.Caixa caixa)
        {
            foreach (ConferenciaCaixa conferencia in caixa.Conferencia)
            {
                if (conferencia.ValorContabilizado != conferencia.ValorEmCaixa)
                {
                    conferencia.Divergencia = conferencia.ValorEmCaixa - conferencia.ValorContabilizado;
                }
            }
        }

        /// <summary>
        /// Records the closing through GerarFechamentoCaixa and then throws with the formatted
        /// text, so this exception's message is what callers see.
        /// </summary>
        private static void GerarDivergencia(entities.Caixa caixa)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            objCaixa.GerarFechamentoCaixa(ref caixa);
            string message = FormatMessageDivergencia(caixa);
            throw new Exception(message);
        }

        /// <summary>
        /// InformarDivergencia picks the detail: "0" gives a generic text, "1" the net total with
        /// two decimals, "2" an HTML line per divergent payment type, and any other value leaves
        /// only the default prefix.
        /// </summary>
        private static string FormatMessageDivergencia(entities.Caixa caixa)
        {
            entities.Config config = Config.Get();
            string message = "Divergência no fechamento: ";

            IEnumerable<ConferenciaCaixa> divergentes = caixa.Conferencia.Where(a => a.Divergencia != 0);
            decimal divergenciaTotal = caixa.Conferencia.Sum(a => a.Divergencia);

            switch (config.InformarDivergencia)
            {
                case "0":
                    message = "Os valores apresentados diferem do esperado";
                    break;
                case "1":
                    message = string.Format("Os valores apresentados diferem {0} reais do esperado", divergenciaTotal.ToString("F2"));
                    break;
                case "2":
                    message = MensagemPorFormaPagamento(message, divergentes);
                    break;
            }

            return message;

        }

        /// <summary>
        /// Appends one HTML fragment per divergent line, with the 'error' class for negative
        /// amounts and 'text-success' otherwise, e.g. a line at -5 shows in red with its trimmed
        /// payment type name in bold.
        /// </summary>
        private static string MensagemPorFormaPagamento(string message, IEnumerable<ConferenciaCaixa> divergentes)
        {
            foreach (ConferenciaCaixa conferencia in divergentes)
            {
                message += "<br><b>" +
                    conferencia.TipoPagamento.Nome.Trim()
                    + "</b> : "
                    + (conferencia.Divergencia < 0 ? "<span class='error'>" : "<span class='text-success'>")
                    + conferencia.Divergencia.ToString("F2") + "</span>";
            }

            return message;
        }

        /// <summary>
        /// Sets the end time, closes the terminal's cash entry and keeps its code, or null when
        /// Close returns null.
        /// </summary>
        public static entities.Caixa SaveFechamentoCaixa(entities.Caixa caixa)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            caixa.Fim = DateTime.Now;

            entities.LancamentoCaixa lanc = LancamentoCaixa.Close(caixa.Terminal.Codigo, DateTime.Now, caixa.Responsavel);

            caixa.LancamentoFechamento = lanc?.Codigo;

            // GerarFechamentoCaixa takes caixa by ref, and the inserts that follow stamp each line
            // with the Id caixa holds after this call.
            objCaixa.GerarFechamentoCaixa(ref caixa);
            InserirPagamentosConferidos(ref caixa);
            return caixa;
        }

        /// <summary>
        /// Each conference line gets a new Guid and the closing's Id before being inserted one by
        /// one.
        /// </summary>
        private static void InserirPagamentosConferidos(ref entities.Caixa caixa)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            foreach (ConferenciaCaixa conf in caixa.Conferencia)
            {
                conf.Id = Guid.NewGuid();
                conf.IdFechamentoCaixa = caixa.Id;
                objCaixa.InserirPagamentoConferido(caixa, conf);
            }
        }

        /// <summary>
        /// Under blind control for non-managers the submitted lines carry zeroed expected amounts,
        /// so each one is refilled from freshly loaded values matched by payment type code. Every
        /// submitted type code has to be found in that list, because FirstOrDefault yields null for
        /// a missing one and the next line reads from it.
        /// </summary>
        private static void ProcessarControleCego(ref entities.Caixa caixa)
        {
            entities.Config config = Config.Get();
            entities.Vendedor vendedor = Vendedor.Get();
            
            if (!config.ControleCego || vendedor.IndicaGerente)
                return;

            ICaixa objCaixa = Interface.CreateCaixa();
            List<ConferenciaCaixa> valoresCaixa = GetConferencia(caixa.Terminal.Codigo);

            foreach (var item in caixa.Conferencia)
            {
                var valorCaixa = valoresCaixa.Where(w => w.TipoPagamento.Codigo == item.TipoPagamento.Codigo).FirstOrDefault();

                item.ValorContabilizado = valorCaixa.ValorContabilizado;
            }
        }

        /// <summary>
        /// Loads the closings to print for the given terminals and attaches each one's printed
        /// lines with one further query per closing.
        /// </summary>
        public static List<entities.Caixa> GetFechamentosImpressao(string terminais)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            List<entities.Caixa> caixas = objCaixa.GetFechamentoImpressao(terminais);
            foreach (entities.Caixa caixa in caixas)
                caixa.Conferencia = objCaixa.GetFechamentoItemImpressao(caixa);
            return caixas;
        }

        /// <summary>
        /// Replaces the given closing's conference with its printed lines, through the ref
        /// parameter.
        /// </summary>
        public static void GetConferencia(ref entities.Caixa caixa)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            caixa.Conferencia = objCaixa.GetFechamentoItemImpressao(caixa);
        }

        public static void SetImpresso(entities.Caixa caixa)
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            objCaixa.SetImpresso(caixa);
        }

        /// <summary>
        /// Loads every register and attaches each one's values with one query per register.
        /// </summary>
        public static List<entities.Caixa> GetCaixas()
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            List<entities.Caixa> caixas = objCaixa.GetCaixas();
            foreach (entities.Caixa caixa in caixas)
                caixa.Conferencia = objCaixa.GetValoresCaixa(caixa);
            return caixas;
        }

        public static void SaveFechamentoCaixaLoja()
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            objCaixa.SaveFechamentoCaixaLoja();
        }

        public static Boolean TerminaisAbertos()
        {
            ICaixa caixa = Interface.CreateCaixa();
            return caixa.TerminaisAbertos();
        }

        public static List<ConferenciaCaixa> GetValoresCaixaLoja()
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            return objCaixa.GetValoresCaixaLoja();
        }

        /// <summary>
        /// Returns null when there is no store-level register; otherwise it attaches the store
        /// values and marks the store closing as printed, so a read also changes stored state.
        /// </summary>
        public static entities.Caixa GetCaixaLoja()
        {
            ICaixa objCaixa = Interface.CreateCaixa();
            entities.Caixa caixa = objCaixa.GetCaixaLoja();
            if (caixa == null)
                return null;
            else
            {
                caixa.Conferencia = GetValoresCaixaLoja();
                objCaixa.SetImpressoLoja();
                return caixa;
            }
        }
    }
}
