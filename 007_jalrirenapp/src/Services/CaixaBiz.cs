/*
 * Cash-register screen (CaixaController) over biz.LancamentoCaixa, biz.Caixa and biz.Venda: the
 * closing periods of a terminal, cash entries (list, totals, save, cancel), opening and closing
 * the register, the sales and payments the charts group, the blind count of payments, and the
 * closing conference of the tills. JsonObjectResult is the envelope each action answers with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.services
{
    /// <summary>Answer of an action: the data, a message, and whether it failed (the exception's message).</summary>
    public class JsonObjectResult
    {
        public JsonObjectResult(object data) : this(data, (string)null)
        {
        }

        public JsonObjectResult(object data, string message)
        {
            this.data = data;
            this.message = message;
            this.success = true;
        }

        public JsonObjectResult(object data, Exception ex)
        {
            this.data = data;
            this.message = ex.Message;
            this.success = false;
        }

        public object data { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
    }

    /// <summary>A closing period of a terminal's register.</summary>
    public class PeriodoFechamento
    {
        public string codigo { get; set; }
    }

    public class PeriodoFechamentoBiz
    {
        /// <summary>The period the terminal's register is in today.</summary>
        public PeriodoFechamento GetByActive(string codigoTerminal)
        {
            return new PeriodoFechamento { codigo = jalriren.biz.LancamentoCaixa.GetPeriodoAtual(codigoTerminal, DateTime.Today) };
        }

        /// <summary>The closing periods of the terminal's register today.</summary>
        public List<PeriodoFechamento> GetAllByActive(string codigoTerminal)
        {
            return jalriren.biz.LancamentoCaixa.GetPeriodosFechamento(DateTime.Today, DateTime.Today.AddDays(1).AddSeconds(-1), codigoTerminal)
                .Select(p => new PeriodoFechamento { codigo = p }).ToList();
        }
    }

    /// <summary>A sale as the charts group it: its seller, total, status and how it was paid.</summary>
    public class VendaCaixa
    {
        public string ticket { get; set; }
        public DateTime emissao { get; set; }
        public decimal total { get; set; }
        /// <summary>"E" for a concluded sale, "C" cancelled.</summary>
        public string status { get; set; }
        public string codigoVendedor { get; set; }
        public string vendedor { get; set; }
        /// <summary>"S" when paid by card through TEF, else "N".</summary>
        public string isTef { get; set; }
        public string meioPgtoNome { get; set; }
        public string nomeRedeAdministradora { get; set; }
    }

    /// <summary>A payment of a sale: its payment type and value.</summary>
    public class PagamentoVenda
    {
        public string ticket { get; set; }
        public string codigoTipoPgto { get; set; }
        public string nomeTipoPgto { get; set; }
        public decimal valor { get; set; }
    }

    /// <summary>The cash totals of a range.</summary>
    public class TotaisCaixa
    {
        public decimal totalVendas { get; set; }
        public int totalPedidos { get; set; }
        public int totalLancamentos { get; set; }
        public decimal totalEntradas { get; set; }
        public decimal totalSaidas { get; set; }
        public decimal totalSaldoCaixa { get; set; }
        public decimal totalCartoes { get; set; }
        public decimal totalPagamentos { get; set; }
    }

    /// <summary>A reference (the terminal) of the tills in conference, with its tills and the payment lines found for it.</summary>
    public class Referencia
    {
        public Referencia(string codigo, List<jalriren.entities.Caixa> caixas)
        {
            this.codigo = codigo;
            this.caixas = caixas;
        }

        public string codigo { get; set; }
        public List<jalriren.entities.Caixa> caixas { get; set; }
        public List<ConferenciaCaixa> pagamentos { get; set; } = new List<ConferenciaCaixa>();
    }

    public class CaixaBiz
    {
        public List<jalriren.entities.LancamentoCaixa> getCashTransations(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento = null)
        {
            return jalriren.biz.LancamentoCaixa.GetAll(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, null);
        }

        /// <summary>Card payments of the range by card network (administradora): nome and valor.</summary>
        public List<object> getCashPaymentCards(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            return jalriren.biz.Venda.GetPagamentos(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor)
                .Where(p => p.Cartao != null)
                .GroupBy(p => p.Cartao.Administradora?.Nome ?? "")
                .Select(g => (object)new { nome = g.Key, valor = g.Sum(p => p.Valor - p.ValorCancelado) })
                .ToList();
        }

        /// <summary>Payments of the range by payment type: codigo, nome and valor.</summary>
        public List<object> getCashPayments(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            return jalriren.biz.Venda.GetPagamentos(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor)
                .GroupBy(p => new { codigo = p.Tipo?.Codigo, nome = p.Tipo?.Nome })
                .Select(g => (object)new { g.Key.codigo, g.Key.nome, valor = g.Sum(p => p.Valor - p.ValorCancelado) })
                .ToList();
        }

        /// <summary>One page of the cash entries of the range and how many there are.</summary>
        public object GetAll(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento, string sortExpression, int skip, int take)
        {
            return new
            {
                lancamentos = jalriren.biz.LancamentoCaixa.GetAll(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, null, sortExpression, skip, take),
                total = jalriren.biz.LancamentoCaixa.Count(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, null)
            };
        }

        /// <summary>The tills of the store with their counted values.</summary>
        public List<jalriren.entities.Caixa> GetAll()
        {
            return jalriren.biz.Caixa.GetCaixas();
        }

        /// <summary>A new cash entry of now, by the signed-in seller.</summary>
        public jalriren.entities.LancamentoCaixa PrepareNew()
        {
            var vendedor = jalriren.biz.Vendedor.Get();
            return new jalriren.entities.LancamentoCaixa { Emissao = DateTime.Now, CaixaVendedor = vendedor, Filial = vendedor?.Filial };
        }

        public jalriren.entities.LancamentoCaixa Save(jalriren.entities.LancamentoCaixa item)
        {
            return jalriren.biz.LancamentoCaixa.Save(item);
        }

        public jalriren.entities.LancamentoCaixa Delete(string codigo, string codigoTerminal, string codigoMotivoCancelamento)
        {
            return jalriren.biz.LancamentoCaixa.Cancel(codigo, codigoTerminal, codigoMotivoCancelamento);
        }

        public jalriren.entities.LancamentoCaixa OpenCashRegister(string codigoTerminal, DateTime? emissao)
        {
            return jalriren.biz.LancamentoCaixa.Open(codigoTerminal, emissao, jalriren.biz.Vendedor.Get());
        }

        /// <summary>Closes the register of the terminal on the date (a past date closes it retroactively).</summary>
        public jalriren.entities.LancamentoCaixa CloseCashRegister(string origem, string codigoTerminal, DateTime? emissao, bool retroativo = false)
        {
            return jalriren.biz.LancamentoCaixa.Close(codigoTerminal, emissao, jalriren.biz.Vendedor.Get());
        }

        /// <summary>1 when the terminal's register is open on the date, else 0.</summary>
        public decimal GetOpenCashRegisters(string codigoTerminal, DateTime? emissao)
        {
            return jalriren.biz.LancamentoCaixa.CheckCaixaAberto(codigoTerminal, emissao) ? 1 : 0;
        }

        public TotaisCaixa GetTotais(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            var lancamentos = jalriren.biz.LancamentoCaixa.GetAll(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor, null, null);
            var vendas = jalriren.biz.Venda.GetAll(null, null, null, emissaoDe, emissaoAte, null, null, null, codigoTerminal, periodoFechamento, codigoCaixaVendedor);
            var pagamentos = jalriren.biz.Venda.GetPagamentos(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor);

            var totais = new TotaisCaixa
            {
                totalVendas = vendas.Sum(v => v.Total),
                totalPedidos = vendas.Count,
                totalLancamentos = lancamentos.Count,
                totalEntradas = lancamentos.Sum(l => l.Entrada),
                totalSaidas = lancamentos.Sum(l => l.Saida),
                totalCartoes = pagamentos.Where(p => p.Cartao != null).Sum(p => p.Valor - p.ValorCancelado),
                totalPagamentos = pagamentos.Sum(p => p.Valor - p.ValorCancelado),
            };
            totais.totalSaldoCaixa = totais.totalEntradas - totais.totalSaidas;
            return totais;
        }

        /// <summary>Records the blind count and closes the register.</summary>
        public ConferenciaCega UpdatePayments(ConferenciaCega conferenciaCega)
        {
            return jalriren.biz.LancamentoCaixa.SetAllPayments(conferenciaCega);
        }

        /// <summary>By payment type: the value the system has, the value counted in the till and the difference.</summary>
        public List<object> CheckPayments(ConferenciaCega conferenciaCega)
        {
            var sistema = conferenciaCega.Pagamentos ?? new List<Pagamento>();
            var emCaixa = conferenciaCega.EmCaixa ?? new List<Pagamento>();
            return sistema.Concat(emCaixa).Select(p => p.Tipo?.Codigo).Distinct()
                .Select(codigo =>
                {
                    var valorSistema = sistema.Where(p => p.Tipo?.Codigo == codigo).Sum(p => p.Valor);
                    var valorEmCaixa = emCaixa.Where(p => p.Tipo?.Codigo == codigo).Sum(p => p.Valor);
                    return (object)new { codigoTipoPgto = codigo, valorSistema, valorEmCaixa, divergencia = valorEmCaixa - valorSistema };
                })
                .ToList();
        }

        public List<jalriren.entities.Caixa> GetCaixaConferenciasList()
        {
            return jalriren.biz.Caixa.GetCaixas();
        }

        public jalriren.entities.Caixa SaveConferenciaCaixa(jalriren.entities.Caixa caixa)
        {
            jalriren.biz.Caixa.ValidateFechamentoCaixa(caixa);
            return jalriren.biz.Caixa.SaveFechamentoCaixa(caixa);
        }

        /// <summary>Saves the conference of each till, then closes the store.</summary>
        public void SaveConferenciaCaixa(List<jalriren.entities.Caixa> caixas)
        {
            foreach (var caixa in caixas ?? new List<jalriren.entities.Caixa>())
                SaveConferenciaCaixa(caixa);
            jalriren.biz.Caixa.SaveFechamentoCaixaLoja();
        }
    }

    public class VendaBiz
    {
        /// <summary>The sales of the range, each with its seller and its (first) payment.</summary>
        public List<VendaCaixa> GetAllBy(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoVendedor, string ticket = null)
        {
            var vendas = jalriren.biz.Venda.GetAll(null, null, null, emissaoDe, emissaoAte, null, null, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
            var pagamentos = jalriren.biz.Venda.GetPagamentos(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor)
                .Where(p => p.Venda != null).ToLookup(p => p.Venda.Ticket);

            return vendas.Select(v =>
            {
                var pagamento = pagamentos[v.Ticket].FirstOrDefault() ?? v.Pagamentos?.FirstOrDefault();
                return new VendaCaixa
                {
                    ticket = v.Ticket,
                    emissao = v.Emissao,
                    total = v.Total,
                    status = v.Status == StatusVenda.Cancelado ? "C" : "E",
                    codigoVendedor = v.Vendedor?.Codigo,
                    vendedor = v.Vendedor?.Nome ?? v.VendedorNome,
                    isTef = pagamento?.TEFID != null ? "S" : "N",
                    meioPgtoNome = pagamento?.Tipo?.Nome,
                    nomeRedeAdministradora = pagamento?.Cartao?.Administradora?.Nome,
                };
            }).ToList();
        }

        /// <summary>The payments of the range, optionally of one ticket and one payment type.</summary>
        public List<PagamentoVenda> GetAllPagamentosBy(DateTime? emissaoDe, DateTime? emissaoAte, string ticket, string codigoTipoPgto, string codigoVendedor, string codigoTerminal, string periodoFechamento)
        {
            return jalriren.biz.Venda.GetPagamentos(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor)
                .Where(p => ticket == null || p.Venda?.Ticket == ticket)
                .Where(p => codigoTipoPgto == null || p.Tipo?.Codigo == codigoTipoPgto)
                .Select(p => new PagamentoVenda { ticket = p.Venda?.Ticket, codigoTipoPgto = p.Tipo?.Codigo, nomeTipoPgto = p.Tipo?.Nome, valor = p.Valor - p.ValorCancelado })
                .ToList();
        }
    }

    public class PaymentBiz
    {
        /// <summary>What the system holds for the terminal's register: payments and cash entries, for the blind count.</summary>
        public ConferenciaCega GetAllPagByConference(string codigoTerminal, string codigoFilial)
        {
            return jalriren.biz.LancamentoCaixa.GetAllPayments(codigoFilial, codigoTerminal);
        }

        /// <summary>The references whose tills hold lines of this payment type, with those lines.</summary>
        public List<Referencia> GetReferenciaPagamento(string codigoTipoPgto, List<Referencia> referencias)
        {
            foreach (var referencia in referencias)
                foreach (var caixa in referencia.caixas)
                    referencia.pagamentos.AddRange(jalriren.biz.Caixa.GetReferenciaPagamento(caixa, codigoTipoPgto));
            return referencias.Where(r => r.pagamentos.Count > 0).ToList();
        }

        /// <summary>The counted lines of the till, by payment type.</summary>
        public List<ConferenciaCaixa> GetConferenciaCaixaPgto(jalriren.entities.Caixa caixa)
        {
            jalriren.biz.Caixa.GetConferencia(ref caixa);
            return caixa.Conferencia;
        }

        /// <summary>The payment lines of this payment type in the tills.</summary>
        public List<ConferenciaCaixa> GetConferenciaCaixaPgto(string tipoPgto)
        {
            return jalriren.biz.Caixa.GetReferenciaPagamento(tipoPgto);
        }

        public List<ConferenciaCaixa> GetConferenciaCaixa(jalriren.entities.Caixa caixa)
        {
            jalriren.biz.Caixa.GetConferencia(ref caixa);
            return caixa.Conferencia;
        }
    }

    public class TerminalBiz
    {
        /// <summary>Codes of the terminals whose register is open.</summary>
        public List<string> GetTerminaisCaixaAberto()
        {
            if (!jalriren.biz.Caixa.TerminaisAbertos())
                return new List<string>();
            return jalriren.biz.Caixa.GetCaixas().Select(c => c.Terminal?.Codigo).Where(c => c != null).Distinct().ToList();
        }
    }
}
