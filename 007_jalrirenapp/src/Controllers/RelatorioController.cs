/*
 * Serves the reporting area of the sales web app. Parameterless GET actions render report pages,
 * POST actions return the JSON figures, and two GET routes stream contingency notes as CSV or XLSX
 * files. Most data actions follow one path: they normalise the filter arguments, query a
 * PagamentoBC, VendaBC, RelatorioBC or NotaContingenciaBC inside a using block, optionally keep
 * only rows the logged-in user may see, and then group and sum in memory with LINQ. Business
 * objects that take a user get AutenticacaoUtil.UsuarioOperante, and the restriction filters read
 * both UsuarioOperante and OperadorLogado. Shares are computed as fractions of a grand total and
 * are mostly scaled by 100 and rounded to two places before leaving the action. Nothing is kept
 * between requests; each data action builds and disposes its own business object.
 */
namespace jalriren.app.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;
    using jalriren.biz;
    using jalriren.biz.Cacheable;
    using jalriren.comm;
    using jalriren.comm.Util;
    using jalriren.entities;
    using System.IO;
    using System.Text;
    using ClosedXML.Excel;
    using Venda = jalriren.biz.Cacheable.VendaRelatorio;
    using Pagamento = jalriren.biz.Cacheable.PagamentoRelatorio;
    using ItemVenda = jalriren.biz.Cacheable.ItemVendaRelatorio;
    using TipoPagamento = jalriren.biz.Cacheable.TipoPagamentoRelatorio;
    using NotaContingencia = jalriren.biz.Cacheable.NotaContingencia;

    /// <summary>
    /// Authorize applies to every action of the class, so unauthenticated requests are turned away
    /// before any report query or export runs.
    /// </summary>
    [Authorize]
    public class RelatorioController : Controller
    {
        /// <summary>
        /// Renders the page with no model, so any figures it shows must come from a separate
        /// request; the view actions below follow the same pattern.
        /// </summary>
        public ActionResult PagamentoPorTipo()
        {
            return View();
        }

        public ActionResult VendaPorVendedor()
        {
            return View();
        }

        public ActionResult VendaPorLinha()
        {
            return View();
        }

        public ActionResult PagamentoPorAdmDeCartao()
        {
            return View();
        }

        public ActionResult EvolucaoDeVenda()
        {
            return View();
        }

        public ActionResult EvolucaoDeVendaPorVendedor()
        {
            return View();
        }

        public ActionResult RankingDeVendedor()
        {
            return View();
        }

        public ActionResult Top10DeProduto()
        {
            return View();
        }

        public ActionResult ConsolidadoPorVendedor()
        {
            return View();
        }

        /// <summary>
        /// Companies whose license is Shopping are redirected to Principal/Index instead of getting
        /// this page. The same guard protects ValePresente and VendasDia. The license is read from
        /// CadastroUtil.Empresa at request time.
        /// </summary>
        public ActionResult NotaContingencia()
        {
            if (CadastroUtil.Empresa.TipoLicenca == TipoLicenca.Shopping)
                return RedirectToAction("Index", "Principal");

            return View();
        }

        public ActionResult ValePresente()
        {
            if (CadastroUtil.Empresa.TipoLicenca == TipoLicenca.Shopping)
                return RedirectToAction("Index", "Principal");

            return View();
        }

        public ActionResult VendasDia()
        {
            if (CadastroUtil.Empresa.TipoLicenca == TipoLicenca.Shopping)
                return RedirectToAction("Index", "Principal");

            return View();
        }

        public ActionResult ResumoDoCaixa()
        {
            return View();
        }

        public ActionResult EtiquetaProduto()
        {
            return View();
        }

        public ActionResult EtiquetaProdutoPadrao()
        {
            return View();
        }

        /// <summary>
        /// Thin wrapper over the AbsoluteStart extension; ChartEvolucaoVendas uses it for the lower
        /// bound of the day span of the requested period.
        /// </summary>
        public DateTime AbsoluteInicio(DateTime dateTime)
        {
            return dateTime.AbsoluteStart();
        }

        /// <summary>
        /// Counterpart of AbsoluteInicio built on AbsoluteEnd, used for the upper bound of that
        /// same day span.
        /// </summary>
        public DateTime AbsoluteFim(DateTime dateTime)
        {
            return dateTime.AbsoluteEnd();
        }

        /// <summary>
        /// Returns the matching payment rows and their count. When restricoes is true, a payment is
        /// kept only if the operating user may see its Terminal and the logged operator may see the
        /// seller identified by CpfVendedor.
        /// </summary>
        [HttpPost]
        public ActionResult GetPagamentos(
            string chaves=null, string cpf=null, StatusVenda? status=null, 
            DateTime? emissaoDe=null, DateTime? emissaoAte=null, 
            decimal? totalDe=null, decimal? totalAte=null, 
            string ticket = null, string codigoTerminal=null, 
            string periodoFechamento = null, string codigoVendedor = null, bool restricoes = false)
        {
            using (PagamentoBC pagamentoBC = new PagamentoBC(AutenticacaoUtil.UsuarioOperante))
            {
                // Turns free text into a pattern with wildcards at both ends and between words,
                // e.g. "joao silva" becomes "%joao%silva%".
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                // The CPF filter is passed through SomenteNumeros before it reaches the query.
                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                // Spaces in the ticket become %, but unlike chaves no wildcard is added at either
                // end: "12 34" becomes "12%34".
                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                // The key search is dropped unless at least one total bound is given, so chaves
                // sent without totalDe or totalAte filters nothing.
                if (totalDe == null && totalAte == null)
                    chaves = null;

                // ConsultarPagamentos takes ticket before cpf, while ConsultarVendas takes cpf
                // before ticket; keep the order straight when editing either call.
                var pagamentos = pagamentoBC.ConsultarPagamentos(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, cpf, codigoTerminal, periodoFechamento, codigoVendedor);

                var results = new List<Pagamento>();

                // The access checks run in memory after the query, so Count reports the rows left
                // after both checks, not the number the query returned.
                if(restricoes == true)
                {
                    results = pagamentos.Where(a => AutenticacaoUtil.UsuarioOperante.possuiAcessoAoTerminalporRestricao(a.Terminal)).Where(a => AutenticacaoUtil.OperadorLogado.possuiAcessoAoVendedorporRestricao(a.CpfVendedor)).ToList();

                }
                else
                {
                    results = pagamentos.ToList();
                }


                // HasErrors is always false here; with no try/catch, a query failure propagates as
                // an exception instead of setting this flag.
                return Json(new
                {
                    HasErrors = false,
                    Results = results,
                    Count = results.Count
                });
            }
        }

        /// <summary>
        /// Answers with three sums of Total over the queried payments, split by TipoPagamento into
        /// cash, single card and multiple cards. Payments of any other type count in none of them.
        /// No access restriction is offered here.
        /// </summary>
        [HttpPost]
        public ActionResult GetPagamentosCartao(
            string chaves = null, string cpf = null, StatusVenda? status = null,
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null)
        {
            using (PagamentoBC pagamentoBC = new PagamentoBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                // Uses ConsultarPagamentosPorType, with the same argument order as
                // ConsultarPagamentos.
                var pagamentos = pagamentoBC.ConsultarPagamentosPorType(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, cpf, codigoTerminal, periodoFechamento, codigoVendedor);

                // Sum over an empty selection yields 0, so a payment type with no rows reports 0
                // rather than being absent from the JSON.
                var results = new
                {
                    dinheiro = pagamentos.Where(a => a.TipoPagamento == TipoPagamento.Dinheiro).Sum(a=>a.Total),
                    cartao = pagamentos.Where(a => a.TipoPagamento == TipoPagamento.Cartao).Sum(a => a.Total),
                    multiplo = pagamentos.Where(a => a.TipoPagamento == TipoPagamento.MultiplosCartoes).Sum(a => a.Total)
                };

                return Json(results);
            }
        }

        /// <summary>
        /// Lists matching sales; troca goes to ConsultarVendas as its last argument. When
        /// restricoes is true, each sale must pass the terminal check for the operating user and
        /// the seller check on its Vendedor for the logged operator.
        /// </summary>
        [HttpPost]
        public ActionResult GetVendas(
            string chaves = null, string cpf = null, StatusVenda? status = null, 
            DateTime? emissaoDe=null, DateTime? emissaoAte=null, 
            decimal? totalDe=null, decimal? totalAte=null, 
            string ticket = null, string codigoTerminal = null, 
            string periodoFechamento = null, string codigoVendedor = null, bool troca = false, bool restricoes = false)
        {
            using (VendaBC vendaBC = new VendaBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var vendas = vendaBC.ConsultarVendas(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, cpf, ticket, codigoTerminal, periodoFechamento, codigoVendedor, troca);

                var results = new List<Venda>();
                // Filtering happens after the query has run, so the database returns every match
                // and the access checks discard rows afterwards.
                if(restricoes == true)
                {
                    results = vendas.Where(a => AutenticacaoUtil.UsuarioOperante.possuiAcessoAoTerminalporRestricao(a.Terminal)).Where(a => AutenticacaoUtil.OperadorLogado.possuiAcessoAoVendedorporRestricao(a.Vendedor)).ToList();

                }
                else
                {
                    results = vendas.ToList();
                }

                // Only six fields go out per sale: the company Id nested under Empresa, the sale
                // Id, the terminal and ticket codes, and Operador.Cpf and Vendedor.Imagem, which
                // serialise as Cpf and Imagem. The projection is lazy and runs while the JSON is
                // written, so a sale with a null Operador or Vendedor throws at that point.
                return Json(new
                {
                    HasErrors = false,
                    Results = results.Select(s => new { Empresa = new { Id = s.Empresa.Id }, s.Id, s.CodigoTerminal, s.CodigoTicket, s.Operador.Cpf, s.Vendedor.Imagem }),
                    Count = results.Count
                });
            }
        }

        /// <summary>
        /// Ranks products by sold value across the matching sales and returns the first top
        /// entries, keyed by "code - description".
        /// </summary>
        [HttpPost]
        public ActionResult GetTopNProdutos(int top ,
            string chaves = null, string cpf = null, StatusVenda? status = null,
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null)
        {
            using (VendaBC vendaBC = new VendaBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                // Third-party sales are excluded before the items are collected, and no access
                // restriction applies in this action.
                var vendas = vendaBC.ConsultarVendas(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, cpf, ticket, codigoTerminal, periodoFechamento, codigoVendedor).Where(p => p.EhDeTerceiros == false);

                var itensVenda = new List<ItemVenda>();

                // Items of every remaining sale go into one list, so a product is ranked across
                // all sales rather than within each sale.
                foreach (var venda in vendas)
                {
                    itensVenda.AddRange(venda.Itens);
                }

                var results = new Dictionary<string, dynamic>();

                // Groups by the joined code and description, so one code sold under two
                // descriptions counts as two products. Worked: items (10, "Camisa", 2 x 50) and
                // (10, "Camisa", 1 x 50) give key "10 - Camisa" with total 150. Take(top) keeps
                // the best N after sorting, and top 0 returns an empty object. Each dictionary
                // value keeps both chave and total.
                results = itensVenda.GroupBy(p => p.CodigoProduto + " - " + p.Descricao)
                .Select(s => new
                {
                    chave = s.Key,
                    total = s.Sum(t => t.quantidade * t.Valor),
                })
                .OrderByDescending(s => s.total)
                .Take(top).ToDictionary(s => s.chave, s => (dynamic)s);

                return Json(new
                {
                    HasErrors = false,
                    Results = results,
                });
            }
        }

        /// <summary>
        /// Breaks the net sold value down by product line. ConsultarLinha yields rows pairing a
        /// product p with its net quantity quantidadeLiquida, and a row's value is p.Valor times
        /// that quantity. This RelatorioBC is built without the operating user.
        /// </summary>
        [HttpPost]
        public ActionResult GetLinhaProdutos(
            DateTime? emissaoDe = null, DateTime? emissaoAte = null, string linha = null, string vendedor = null, bool troca = false)
        {
            using (RelatorioBC relatorioBC = new RelatorioBC())
            {
                var results = relatorioBC.ConsultarLinha(emissaoDe, emissaoAte, linha, vendedor).ToList();

                // Grand total for the shares below. A zero total with rows present makes the
                // decimal division throw DivideByZeroException.
                var total = results.Sum(p => p.p.Valor * p.quantidadeLiquida);

                // The intermediate field named vendedor carries the line description and is
                // renamed linha in the second projection. Worked: lines A at 300 and B at 100 give
                // a total of 400 and shares 0.75 and 0.25, sent as 75.00 and 25.00 with A first.
                var produtos = results.GroupBy(p => p.p.Linha.Descricao)
                    .Select(s => new
                    {
                        totalLiquido = s.Sum(t => t.p.Valor * t.quantidadeLiquida),
                        quantidadeLiquida = s.Sum(t => t.quantidadeLiquida),
                        percentual = s.Sum(t => t.p.Valor * t.quantidadeLiquida) / total,
                        vendedor = s.Key
                    })
                    .OrderByDescending(s => s.totalLiquido)
                    .Select(s => new
                    {
                        totalLiquido = s.totalLiquido,
                        quantidadeLiquida = s.quantidadeLiquida,
                        percentual = Math.Round(s.percentual * 100, 2),
                        linha = s.vendedor
                    }).ToList();

                // Same sum as total, recomputed for the response.
                var totalLiquido = results.Sum(p => p.p.Valor * p.quantidadeLiquida);

                // Net quantity over all rows, regardless of line.
                var quantidadeLiquida = results.Sum(p => p.quantidadeLiquida);    

                return Json(new
                {
                    HasErrors = false,
                    Results = produtos,
                    TotalLiquido = totalLiquido,
                    QuantidadeLiquida = quantidadeLiquida,
                });
            }
        }

        /// <summary>
        /// Ranks sellers by the summed Total of their sales, with third-party sales excluded and no
        /// access restriction, mirroring GetTopNProdutos.
        /// </summary>
        [HttpPost]
        public ActionResult GetTopNVendedores(int top,
            string chaves = null, string cpf = null, StatusVenda? status = null,
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null)
        {
            using (VendaBC vendaBC = new VendaBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var vendas = vendaBC.ConsultarVendas(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, cpf, ticket, codigoTerminal, periodoFechamento, codigoVendedor).Where(p => p.EhDeTerceiros == false);

                var results = new Dictionary<string, dynamic>();

                // Worked: seller A with sales of 100 and 50 and seller B with 120 rank as A 150
                // then B 120, and top 1 returns only A. Keys are CodigoVendedor values, which
                // become the property names of the JSON object.
                results = vendas.GroupBy(p => p.CodigoVendedor)
                .Select(s => new
                {
                    chave = s.Key,
                    total = s.Sum(t => t.Total),
                })
                .OrderByDescending(s => s.total)
                .Take(top).ToDictionary(s => s.chave, s => (dynamic)s);

                return Json(new
                {
                    HasErrors = false,
                    Results = results,
                });
            }
        }

        /// <summary>
        /// Per-seller share of net totals from RelatorioBC.Consolidar, filtered by period, terminal
        /// and seller.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsolidado(
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,  string codigoTerminal = null,    string codigoVendedor = null)
        {
            using (RelatorioBC relatorioBC = new RelatorioBC())
            {
                // Both bounds are marked as UTC with SetKindUtc before the query; the VendaBC and
                // PagamentoBC actions of this controller pass their dates unchanged.
                if (emissaoDe != null)
                    emissaoDe = emissaoDe.Value.SetKindUtc();

                if (emissaoAte != null)
                    emissaoAte = emissaoAte.Value.SetKindUtc();

                var consolidados = relatorioBC.Consolidar(emissaoDe, emissaoAte, codigoTerminal, codigoVendedor);

                var results = new Dictionary<string, dynamic>();

                // Grand total of TotalLiquido over every consolidated row; several rows for one
                // seller are merged by the GroupBy below.
                var total = consolidados.Sum(c => c.TotalLiquido);

                // Percentual stays a raw, unrounded fraction per seller in Results. Worked:
                // sellers with 600 and 400 get 0.6 and 0.4.
                results = consolidados.GroupBy(p => p.Vendedor)
                .Select(s => new
                {
                    vendedor = s.Key,
                    total = s.Sum(t => t.TotalLiquido),
                    percentual = (s.Sum(t => t.TotalLiquido) / total),
                })
                .ToDictionary(s => s.vendedor, s => (dynamic)s);

                // The casts are needed because the dictionary values are dynamic. NewTotal re-adds
                // the grouped totals, which cover the same rows as Total.
                var newTotal = results.Sum(s => (decimal)s.Value.total);
                // The fractions are summed before scaling, so 0.6 plus 0.4 becomes 100 after the
                // scaling and rounding in the response.
                var newPercentual = results.Sum(s => (decimal)s.Value.percentual);

                return Json(new
                {
                    HasErrors = false,
                    Results = results,
                    Total = total,
                    NewTotal = newTotal,
                    NewPercentual = Math.Round(newPercentual * 100, 2),
                });
            }
        }

        /// <summary>
        /// Returns cash-register closing summaries for the period and terminal, with dates marked
        /// UTC as in GetConsolidado. Count is read from the returned collection.
        /// </summary>
        [HttpPost]
        public ActionResult GetResumoCaixa(DateTime? resumoDe = null, DateTime? resumoAte = null,string codigoTerminal = null)
        {
            using (RelatorioBC relatorioBC = new RelatorioBC())
            {

                if (resumoDe != null)
                    resumoDe = resumoDe.Value.SetKindUtc();

                if (resumoAte != null)
                    resumoAte = resumoAte.Value.SetKindUtc();

                var results = relatorioBC.ConsultarFechamentoCaixa(resumoDe, resumoAte, codigoTerminal);

                return Json(new
                {
                    HasErrors = false,
                    Results = results,
                    Count = results.Count
                });
            }
        }


        /// <summary>
        /// Shares of processed, non-third-party sale totals per seller code, with the same optional
        /// access restriction as GetVendas.
        /// </summary>
        [HttpPost]
        public ActionResult ChartTicketByVendedor(
            string chaves = null, string cpf = null, StatusVenda? status = null, 
            DateTime? emissaoDe = null, DateTime? emissaoAte = null, 
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null, bool troca = false, bool restricoes = false)
        {
            using (VendaBC vendaBC = new VendaBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var vendas = vendaBC.ConsultarVendas(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, cpf, ticket, codigoTerminal, periodoFechamento, codigoVendedor, troca);

                var results = new List<Venda>();
                if (restricoes == true)
                {
                    results = vendas.Where(a => AutenticacaoUtil.UsuarioOperante.possuiAcessoAoTerminalporRestricao(a.Terminal)).Where(a => AutenticacaoUtil.OperadorLogado.possuiAcessoAoVendedorporRestricao(a.Vendedor)).ToList();

                }
                else
                {
                    results = vendas.ToList();
                }
                

                // The status and third-party filters apply after the restriction filter, so a
                // ticket must pass all of them to count.
                var tickets = results.Where(p => p.Status == StatusVenda.Processada).Where(p => p.EhDeTerceiros == false);

                var total = tickets.Sum(s => s.Total);

                // Each percentual is rounded to two places before the totals below add them. Three
                // sellers with 100 each report 33.33 apiece and a TotalFinalPercentual of 99.99.
                var vendedores = tickets.GroupBy(p => p.CodigoVendedor)
                   .Select(s => new
                   {
                       total = s.Sum(t => t.Total),
                       percentual = s.Sum(t => t.Total) / total,
                       vendedor = s.Key

                   })
                   .OrderByDescending(s => s.total)
                   .Select(s => new
                    {
                        total = s.total,
                        percentual = Math.Round(s.percentual * 100, 2),
                        vendedor = s.vendedor
                    }).ToList();

                // TotalFinalTotal is rebuilt from the list and covers the same tickets as total.
                var totalFinal = vendedores.Sum(s => s.total);
                var totalFinalPercentual = vendedores.Sum(s => s.percentual);

                return Json(new
                {
                    HasErrors = false,
                    Results = vendedores,
                    TotalFinalTotal = totalFinal,
                    TotalFinalPercentual = totalFinalPercentual

                });
            }
        }

        /// <summary>
        /// Splits payment totals into cash and everything else by comparing Type with
        /// PagamentoDinheiro.TypeName. The optional restriction checks Terminal and CpfVendedor as
        /// in GetPagamentos.
        /// </summary>
        [HttpPost]
        public ActionResult ChartTicketByTipoPagamento(
            string chaves = null, string cpf = null, StatusVenda? status = null,
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null, bool restricoes = false)
        {
            using (PagamentoBC pagamentoBC = new PagamentoBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var pagamentos = pagamentoBC.ConsultarPagamentos(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, cpf, codigoTerminal, periodoFechamento, codigoVendedor);

                var results = new List<Pagamento>();
                if (restricoes == true)
                {
                    results = pagamentos.Where(a => AutenticacaoUtil.UsuarioOperante.possuiAcessoAoTerminalporRestricao(a.Terminal)).Where(a => AutenticacaoUtil.OperadorLogado.possuiAcessoAoVendedorporRestricao(a.CpfVendedor)).ToList();

                }
                else
                {
                    results = pagamentos.ToList();
                }

                var tickets = results;

                // Grouping by TipoPagamento inside each side does not change the sums taken below,
                // because the groups are only added back together.
                var dinheiros = tickets.Where(p => p.Type == PagamentoDinheiro.TypeName).GroupBy(p => p.TipoPagamento.ToString())
                    .Select(s => new
                    {
                        total = s.Sum(t => t.Total),
                    });


                var cartoes = tickets.Where(p => p.Type != PagamentoDinheiro.TypeName).GroupBy(p => p.TipoPagamento.ToString())
                   .Select(s => new
                   {
                       total = s.Sum(t => t.Total),
                   });


                // total and totalDinheiro below hold the same cash sum, and totalCT and
                // totalCartao hold the same non-cash sum.
                var total = dinheiros.Sum(s => s.total);
                var totalCT = cartoes.Sum(s => s.total);


                var totalDinheiro = dinheiros.Sum(s => s.total);
                // The zero guard makes an empty result report 0 for both shares instead of
                // dividing by zero. Worked: 300 in cash and 700 otherwise give 0.3 and 0.7, sent
                // as 30.00 and 70.00.
                var porcentagemDinheiro = total + totalCT == 0 ? 0 : totalDinheiro / (total + totalCT);


                var totalCartao = cartoes.Sum(s => s.total);
                var porcentagemCartao = total + totalCT == 0 ? 0 : totalCartao / (total + totalCT);


                // TotalFinal is cash plus non-cash, 1000 in that example. TotalFinalPorcentagem
                // adds the unscaled fractions, giving 1 there and 0 when no payment matched.
                return Json(new
                {
                    HasErrors = false,
                    TotalDinheiros = totalDinheiro,
                    TotalPorcentagemDinheiro = Math.Round(porcentagemDinheiro * 100, 2),

                    TotalCartoes = totalCartao,
                    TotalPorcentagemCartao = Math.Round(porcentagemCartao * 100, 2),

                    TotalFinal = total + totalCartao,
                    TotalFinalPorcentagem = porcentagemDinheiro + porcentagemCartao
                });
            }
        }

        /// <summary>
        /// Shares of processed card payments, Cartao or MultiplosCartoes, per AdministradoraCartao;
        /// no access restriction is offered.
        /// </summary>
        [HttpPost]
        public ActionResult ChartTicketByAdministradoraCartao(
            string chaves = null, string cpf = null, StatusVenda? status = null,
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null)
        {
            using (PagamentoBC pagamentoBC = new PagamentoBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var pagamentos = pagamentoBC.ConsultarPagamentos(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, cpf, codigoTerminal, periodoFechamento, codigoVendedor);
                // Cash and any other payment types are dropped here, after the query, so the
                // status argument still narrows the query first.
                var results = pagamentos.Where(p => p.TipoPagamento == TipoPagamento.Cartao || p.TipoPagamento == TipoPagamento.MultiplosCartoes);

                // Only Processada payments count toward both the total and the groups.
                var tickets = results.Where(p => p.Status == StatusVenda.Processada);

                var total = tickets.Sum(s => s.Total);

                // Same shape as ChartTicketByVendedor: a total and a rounded percentage per card
                // administrator, largest first. Payments with no administrator would form one
                // group under a null key.
                var AdmDeCartao = tickets.GroupBy(p => p.AdministradoraCartao)
                   .Select(s => new
                   {
                       total = s.Sum(t => t.Total),
                       percentual = s.Sum(t => t.Total) / total,
                       admCartao = s.Key

                   })
                   .OrderByDescending(s => s.total)
                   .Select(s => new
                   {
                       total = s.total,
                       percentual = Math.Round(s.percentual * 100, 2),
                       admCartao = s.admCartao
                   }).ToList();


                // Summing the rounded percentages can land slightly off 100, as in the seller
                // chart.
                var totalAdmDeCartao = AdmDeCartao.Sum(s => s.total);
                var totalPercentual = AdmDeCartao.Sum(s => s.percentual);


                return Json(new
                {
                    HasErrors = false,
                    Results = AdmDeCartao,
                    TotalAdmDeCartao = totalAdmDeCartao,
                    TotalPercentual = totalPercentual
                });
            }
        }

        /// <summary>
        /// Builds a sales evolution series: day by day when the requested period spans 31 days or
        /// less, month by month otherwise. Both emissaoDe and emissaoAte must be supplied, since
        /// .Value is read on each. At least one sale must match, since Max and Min over an empty
        /// sequence of int throw InvalidOperationException.
        /// </summary>
        [HttpPost]
        public ActionResult ChartEvolucaoVendas(
           string chaves = null, string cpf = null, StatusVenda? status = null,
            DateTime? emissaoDe = null, DateTime? emissaoAte = null,
            decimal? totalDe = null, decimal? totalAte = null,
            string ticket = null, string codigoTerminal = null,
            string periodoFechamento = null, string codigoVendedor = null)
        {
            using (VendaBC vendaBC = new VendaBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var vendas = vendaBC.ConsultarVendas(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, cpf, ticket, codigoTerminal, periodoFechamento, codigoVendedor);

                var results = vendas;

                // Pega ultimo ano mais antigo
                var mesAnoAntigo = vendas.Max(s => s.Emissao.Month);
                // The earliest year comes from Min, while mesAnoAntigo holds the latest month of
                // any matched sale; anoAntigo below anoAtual means the sales span more than one
                // calendar year.
                var anoAntigo = vendas.Min(s => s.Emissao.Year);

                // Pega ano atual
                var anoAtual = vendas.Max(s => s.Emissao.Year);


                // Colocando mes ano antigo = ano antigo
                if (mesAnoAntigo == 11 && anoAntigo < anoAtual)
                {
                    // With 11 as the latest month and sales in more than one year, the daily
                    // labels show 0 as the month.
                    mesAnoAntigo = 0;
                }
                else if (mesAnoAntigo == 0 && anoAntigo < anoAtual)
                {
                    mesAnoAntigo = 11;
                }
                else
                {
                    // Recomputes the same maximum, so the label month stays the latest month
                    // found.
                    mesAnoAntigo = vendas.Max(s => s.Emissao.Month);
                }

                // Day span between the bounds, using only the date part. Worked: 1 March to 31
                // March gives 30, so the daily branch runs; 1 January to 30 April in a non-leap
                // year gives 119, so the monthly branch runs.
                long dias = (this.AbsoluteFim(emissaoAte.Value).JustDate().Date - this.AbsoluteInicio(emissaoDe.Value).JustDate().Date).Days;


                if (dias <= 31)
                {
#pragma warning disable
                    // Groups by day of month only, so the 5th of two different months share one
                    // bucket. porcento is the average ticket, total divided by count. Each row
                    // becomes [label, total, count, average] with label "day/month"; day 5 with
                    // label month 3 gives "5/3".
                    var results2 = results.GroupBy(p => p.Emissao.Day)
                     .Select(s => new
                     {
                         total = s.Sum(t => t.Total),
                         quantidadeVendas = s.Count(),
                         porcento = s.Sum(t => t.Total) / s.Count(),
                         dia = s.Key
                     }).OrderBy(s => s.dia).Select(s => new object[] { s.dia + "/" + mesAnoAntigo, s.total, s.quantidadeVendas, s.porcento }).ToList();


                    // The object[] cells are unboxed with the types they were stored as: total and
                    // average as decimal, count as int.
                    var TotalVendas = results2.Sum(s => (decimal)s[1]);
                    var QuantVendas = results2.Sum(s => (int)s[2]);
                    // resultPorcento is the sum of the daily averages, not one average over the
                    // whole period.
                    var TotalPorcento = results2.Sum(s => (decimal)s[3]);


#pragma warning restore
                    // Re-sorts by label text, so ordering is by string: "10/3" comes before "2/3".
                    results2.Sort(delegate (object[] c1, object[] c2) { return c1[0].ToString().CompareTo(c2[0].ToString()); });



                    return Json(new
                    {
                        HasErrors = false,
                        Results = results2,
                        ResultTotal = TotalVendas,
                        ResultQuantidade = QuantVendas,
                        resultPorcento = TotalPorcento,
                    });
                }

                // Groups by month number alone, so the same month of different years merges.
                // Labels use anoAtual, the latest year. Unlike the daily branch, the average
                // ticket is multiplied by 100 and rounded.
                var results3 = results.GroupBy(p => p.Emissao.Month)
                     .Select(s => new
                     {
                         total = s.Sum(t => t.Total),
                         quantidadeVendas = s.Count(),
                         porcento = s.Sum(t => t.Total) / s.Count(),
                         mes = s.Key
                     }).OrderBy(s => s.mes).Select(s => new object[] { s.mes + "/" + anoAtual, s.total, s.quantidadeVendas, Math.Round((s.porcento * 100), 2) }).ToList();

                // porcento2 sums the monthly totals for ResultTotal, and porcento sums the scaled
                // averages for resultPorcento. This branch sends no ResultQuantidade.
                decimal porcento2 = results3.Sum(s => (decimal)s[1]);
                decimal porcento = results3.Sum(s => (decimal)s[3]);
                return Json(new
                {
                    HasErrors = false,
                    Results = results3,
                    ResultTotal = porcento2,
                    resultPorcento = Math.Round(porcento, 2),
                });


            }
        }

        /// <summary>
        /// Picks one seller from the non-third-party sales and reports the single month in which
        /// that seller's total was highest, next to that month's figures over all matched sales.
        /// </summary>
        [HttpPost]
        public ActionResult ChartEvolucaoVendasByVendedor(
          string chaves = null, string cpf = null, StatusVenda? status = null,
           DateTime? emissaoDe = null, DateTime? emissaoAte = null,
           decimal? totalDe = null, decimal? totalAte = null,
           string ticket = null, string codigoTerminal = null,
           string periodoFechamento = null, string codigoVendedor = null)
        {
            using (VendaBC vendaBC = new VendaBC(AutenticacaoUtil.UsuarioOperante))
            {
                if (chaves != null)
                    chaves = "%" + chaves.Replace(" ", "%") + "%";

                if (cpf != null)
                    cpf = cpf.SomenteNumeros();

                if (ticket != null)
                    ticket = ticket.Replace(" ", "%");

                if (totalDe == null && totalAte == null)
                    chaves = null;

                var vendas = vendaBC.ConsultarVendas(chaves, status, emissaoDe, emissaoAte, totalDe, totalAte, cpf, ticket, codigoTerminal, periodoFechamento, codigoVendedor);

                var ticket2 = vendas.Where(p => p.EhDeTerceiros == false);

                // Max uses the default string comparison, so this is the last seller code in sort
                // order, not the best seller. With no such sales it is null.
                var newResults = ticket2.Max(s => s.CodigoVendedor);


                // For each month it computes the non-third-party total and count, buyer counts by
                // Sexo 1 and 0 (skipping sales with no Comprador), and the chosen seller's total.
                // Months without that seller are dropped, the rest are ordered by the seller's
                // total, and only the first is kept. Worked: the seller selling 200 in March and
                // 500 in May leaves only May.
                var results = ticket2.GroupBy(p => p.Emissao.Month)
                     .Select(s => new
                     {
                         total = s.Sum(t => t.Total),
                         quantidadeVendas = s.Count(),
                         masculino = s.Select(t => t.Comprador).Where(t => t != null).Count(t => t.Sexo == 1),
                         feminino = s.Select(t => t.Comprador).Where(t => t != null).Count(t => t.Sexo == 0),
                         dia = s.Key,
                         Vendedor = s.GroupBy(p => p.CodigoVendedor).Where(t => t.Key == newResults).Select(p => new { Descricao = p.Key, total = p.Sum(t => t.Total) }).FirstOrDefault()

                     }).Where(s => s.Vendedor != null).OrderByDescending(s => s.Vendedor.total).Take(1).OrderBy(s => s.dia).ToList();


                // Pega o vendedor Especifico
                var vendedorEspecifico = results.FirstOrDefault();

                // Pega os meses
                var monthTotais = vendas.GroupBy(p => p.Emissao.Month)
                    .Select(s => new
                    {
                        Dia = s.Key,
                        Total = s.Sum(t => t.Total),
                        Quantidade = s.Count(),
                        Masculino = s.Count(t => t.CodigoComprador != null && t.Comprador.Sexo == 0),
                        feminino = s.Count(t => t.CodigoComprador != null && t.Comprador.Sexo == 1),

                        Vendedor = s.GroupBy(p => p.CodigoVendedor).Where(p => p.Key == vendedorEspecifico.Vendedor.Descricao).Select(p => new { descricao = p.Key, total = p.Sum(t => t.Total) }).FirstOrDefault()

                    }).ToList();

                // Results holds at most one row: [month/latest year, total, count, seller code,
                // masculino, feminino]. Month is the monthTotais entry for that same month, or
                // null when none matches.
                return Json(new
                {
                    HasErrors = false,
                    Results = results.Select(s => new object[] { s.dia + "/" + vendas.Max(p => p.Emissao.Year), s.total, s.quantidadeVendas, s.Vendedor.Descricao, s.masculino, s.feminino }),
                    Month = monthTotais.Where(s => s.Dia == vendedorEspecifico.dia).Select(s => new { s.Dia, s.Total, s.Quantidade, vendedor = s.Vendedor.descricao, s.Masculino, s.feminino }).FirstOrDefault()
                });


            }
        }

        /// <summary>
        /// Pages contingency notes in memory. Count is the full size and Results is the slice, so
        /// skip 30 with take 30 returns notes 31 to 60 of the list.
        /// </summary>
        [HttpPost]
        public ActionResult GetAllNotaContingencia( DateTime? emissaoDe = null, DateTime? emissaoAte = null, int skip =0, int take =30)
        {
            using (NotaContingenciaBC nota = new NotaContingenciaBC(AutenticacaoUtil.UsuarioOperante))
            {

                   var results = nota.Consultar(emissaoDe, emissaoAte);

                return Json(new
                {
                    HasErrors = false,
                    Results = results.Skip(skip).Take(take),
                    Count = results.Count()
                });
              
            }
        }

        /// <summary>
        /// Streams the period's contingency notes as semicolon-separated text at
        /// download/ExportarCSV, with optional start and end segments. The notes are loaded and the
        /// business object is disposed before any text is built.
        /// </summary>
        [HttpGet]
        [Route("download/ExportarCSV/{inicio?}/{fim?}")]
        public FileResult ExportarCSV (DateTime? inicio = null, DateTime? fim = null)
        {

            var result = new List<NotaContingencia>();

            using (NotaContingenciaBC notaContingencia = new NotaContingenciaBC(AutenticacaoUtil.UsuarioOperante))
            {
                result = notaContingencia.Consultar(inicio, fim);
            }

            StringBuilder stringBuilder = new StringBuilder();

            // A mobile browser whose manufacturer string is not empty takes the second branch, and
            // every other request takes the first. Both branches write identical rows and differ
            // only in content type and file name.
            var type = string.Empty;
            if (Request.Browser.IsMobileDevice)
                type = Request.Browser.MobileDeviceManufacturer;

            if(type == string.Empty)
            {
                // One header line, then one line per note. Values are appended with no quoting, so
                // a value containing ; or a line break shifts the columns that follow.
                stringBuilder.Append("ID;Terminal;Terminal NFCE;Ticket;Venda;Documento;Visualizacao;HomologacaoProducao;Tipo;AmbienteEmissao;SerieNotaFiscalEletronica;SerieNotaFiscalEletronicaContingencia;NumeroNotaFiscalRelacionada;NumeroNotaFiscalEletronica;NumeroNotaFiscalEletronicaContingencia;Total;Situacao;Vendedor;RazaoSocial;CpfCnpjRazao;InscricaoEstadual;Emissao;Bairro;Endereco;CEP;Cidade;Pais;Estado;Numero;justificativa\n");

                foreach (var item in result)
                {
                    stringBuilder.AppendFormat("{0};", item.Id);
                    stringBuilder.AppendFormat("{0};", item.CodigoTerminal);
                    stringBuilder.AppendFormat("{0};", item.CodigoTerminalContingencia);
                    stringBuilder.AppendFormat("{0};", item.CodigoTicket);
                    stringBuilder.AppendFormat("{0};", item.VendaId);
                    stringBuilder.AppendFormat("{0};", item.Documento);
                    stringBuilder.AppendFormat("{0};", item.Visualizacao);
                    stringBuilder.AppendFormat("{0};", item.TipoEmissao);
                    stringBuilder.AppendFormat("{0};", item.Tipo);
                    stringBuilder.AppendFormat("{0};", item.AmbienteEmissao);
                    stringBuilder.AppendFormat("{0};", item.SerieNotaFiscalEletronica);
                    stringBuilder.AppendFormat("{0};", item.SerieNotaFiscalEletronicaContingencia);
                    stringBuilder.AppendFormat("{0};", item.NumeroNotaFiscalEletronicaRelacionada);
                    stringBuilder.AppendFormat("{0};", item.NumeroNotaFiscalEletronica);
                    stringBuilder.AppendFormat("{0};", item.NumeroNotaFiscalEletronicaContingencia);
                    stringBuilder.AppendFormat("{0};", item.Total);
                    stringBuilder.AppendFormat("{0};", item.Situacao);
                    stringBuilder.AppendFormat("{0};", item.CodigoVendedor);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.RazaoSocial);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.CnpjCpf);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.InscricaoEstadual);
                    // Emissao and Total are formatted with the server's current culture, since
                    // AppendFormat gets no format provider.
                    stringBuilder.AppendFormat("{0};", item.Emissao);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Bairro);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Endereco);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.CEP);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Bairro);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Pais);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Estado);
                    // Numero closes the row with a newline, and the following Append adds another,
                    // so rows are separated by an empty line.
                    stringBuilder.AppendFormat("{0}\n", item.Destinatario.Numero);

                    stringBuilder.Append("\n");
                }


                var contentTypeCsv = "text/csv";
                // hh is the 12-hour clock, so an export at 14:05 and one at 02:05 get the same
                // -0205 stamp.
                var filenameTypeCsv = $"Nota_Contigencia_{DateTime.Now.ToString("yyyyMMdd-hhmm")}.csv";

                // UTF8.GetBytes writes no byte-order mark; the charset=utf-8 in the content type
                // string is the only encoding hint.
                return File(System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString()), $"{contentTypeCsv};charset=utf-8;application/octet-stream", filenameTypeCsv);
            }
            else
            {
                stringBuilder.Append("ID;Terminal;Terminal NFCE;Ticket;Venda;Documento;Visualizacao;HomologacaoProducao;Tipo;AmbienteEmissao;SerieNotaFiscalEletronica;SerieNotaFiscalEletronicaContingencia;NumeroNotaFiscalRelacionada;NumeroNotaFiscalEletronica;NumeroNotaFiscalEletronicaContingencia;Total;Situacao;Vendedor;RazaoSocial;CpfCnpjRazao;InscricaoEstadual;Emissao;Bairro;Endereco;CEP;Cidade;Pais;Estado;Numero;justificativa\n");


                foreach (var item in result)
                {
                    stringBuilder.AppendFormat("{0};", item.Id);
                    stringBuilder.AppendFormat("{0};", item.CodigoTerminal);
                    stringBuilder.AppendFormat("{0};", item.CodigoTerminalContingencia);
                    stringBuilder.AppendFormat("{0};", item.CodigoTicket);
                    stringBuilder.AppendFormat("{0};", item.VendaId);
                    stringBuilder.AppendFormat("{0};", item.Documento);
                    stringBuilder.AppendFormat("{0};", item.Visualizacao);
                    stringBuilder.AppendFormat("{0};", item.TipoEmissao);
                    stringBuilder.AppendFormat("{0};", item.Tipo);
                    stringBuilder.AppendFormat("{0};", item.AmbienteEmissao);
                    stringBuilder.AppendFormat("{0};", item.SerieNotaFiscalEletronica);
                    stringBuilder.AppendFormat("{0};", item.SerieNotaFiscalEletronicaContingencia);
                    stringBuilder.AppendFormat("{0};", item.NumeroNotaFiscalEletronicaRelacionada);
                    stringBuilder.AppendFormat("{0};", item.NumeroNotaFiscalEletronica);
                    stringBuilder.AppendFormat("{0};", item.NumeroNotaFiscalEletronicaContingencia);
                    stringBuilder.AppendFormat("{0};", item.Total);
                    stringBuilder.AppendFormat("{0};", item.Situacao);
                    stringBuilder.AppendFormat("{0};", item.CodigoVendedor);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.RazaoSocial);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.CnpjCpf);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.InscricaoEstadual);
                    stringBuilder.AppendFormat("{0};", item.Emissao);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Bairro);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Endereco);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.CEP);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Bairro);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Pais);
                    stringBuilder.AppendFormat("{0};", item.Destinatario.Estado);
                    stringBuilder.AppendFormat("{0}\n", item.Destinatario.Numero);

                    stringBuilder.Append("\n");


                }

                // Same rows, served as application/octet-stream under the file name spelt
                // Nota_Contingencia.
                return File(System.Text.Encoding.UTF8.GetBytes(stringBuilder.ToString()), "application/octet-stream", $"Nota_Contingencia_{DateTime.Now.ToString("yyyyMMdd-hhmm")}.csv");

            }


        }

        /// <summary>
        /// Builds an XLSX workbook with ClosedXML holding one styled sheet of the same notes,
        /// served at download/ExportarExcel; with no notes it returns an empty body instead.
        /// </summary>
        [HttpGet]
        [Route("download/ExportarExcel/{inicio?}/{fim?}")]
        public FileResult ExportarExcel(DateTime? inicio = null, DateTime? fim = null)
        {
            var result = new List<NotaContingencia>();

            using (NotaContingenciaBC notaContingencia = new NotaContingenciaBC(AutenticacaoUtil.UsuarioOperante))
            {
                result = notaContingencia.Consultar(inicio, fim);
            }

            // A null or empty result skips building the workbook and falls through to the empty
            // response at the end.
            if(result != null && result.Count != 0)
            {
                // Estilo Head
                XLFont Fonte = new XLFont()
                {
                    Bold = true,
                    FontColor = XLColor.FromHtml("#FFFFFF"),
                    FontName = "Arial",
                    FontSize = 12
                };

                // Header style: bold white 12pt Arial on a blue fill, with thin grey top and
                // bottom borders. Its values are copied onto each header cell in the loop below.
                XLBorder XlBorder = new XLBorder()
                {
                    BottomBorder = XLBorderStyleValues.Thin,
                    BottomBorderColor = XLColor.FromHtml("#BFBFBF"),
                    TopBorder = XLBorderStyleValues.Thin,
                    TopBorderColor = XLColor.FromHtml("#BFBFBF")
                };

                XLStylesheet styles = new XLStylesheet()
                {
                    Font = Fonte,
                    Fill = XLColor.FromHtml("#238ddf"),
                    Border = XlBorder
                };

                // Estilo Body
                XLFont FonteBody = new XLFont()
                {
                    Bold = false,
                    FontColor = XLColor.Black,
                    FontName = "Arial"
                };

                XLBorder BordaBody = new XLBorder()
                {
                    BottomBorder = XLBorderStyleValues.Thin,
                    BottomBorderColor = XLColor.FromHtml("#BFBFBF"),
                    TopBorder = XLBorderStyleValues.Thin,
                    TopBorderColor = XLColor.FromHtml("#BFBFBF")
                };

                // Body style: plain black Arial with the same grey borders. The body loop copies
                // font and borders but sets no fill, so the White fill here is never applied.
                XLStylesheet stylesBody = new XLStylesheet()
                {
                    Border = BordaBody,
                    Font = FonteBody,
                    Fill = XLColor.White
                };

                // ms.ToArray copies the bytes before the stream and the workbook are disposed, so
                // disposal does not affect the returned file.
                using (XLWorkbook workbook = new XLWorkbook())
                {
                    // indicando os Headers -> Nomes das colunas.
                    var headers = new string[30];
                    // headersCount reaches 29 after the assignments below and bounds every column
                    // loop, so the last array slot stays null and is never read.
                    int headersCount = 0;

                    headers[headersCount++] = "ID";
                    headers[headersCount++] = "Terminal";
                    headers[headersCount++] = "Terminal - NCFE";
                    headers[headersCount++] = "Ticket";
                    headers[headersCount++] = "Venda ID";
                    headers[headersCount++] = "Documento";
                    headers[headersCount++] = "Descricao";
                    headers[headersCount++] = "Tipo Emissao";
                    headers[headersCount++] = "Homologação";
                    headers[headersCount++] = "Ambiente";
                    headers[headersCount++] = "NFe";
                    headers[headersCount++] = "NFCE";
                    headers[headersCount++] = "NFE Ref";
                    headers[headersCount++] = "NFE";
                    headers[headersCount++] = "NFCe";
                    headers[headersCount++] = "Total";
                    headers[headersCount++] = "Situação";
                    headers[headersCount++] = "Vendedor";
                    headers[headersCount++] = "Razão Social";
                    headers[headersCount++] = "CPF/CNPJ";
                    headers[headersCount++] = "Insc. Estadual";
                    headers[headersCount++] = "Emissao";
                    headers[headersCount++] = "Bairro";
                    headers[headersCount++] = "Endereco";
                    headers[headersCount++] = "CEP";
                    headers[headersCount++] = "Cidade";
                    headers[headersCount++] = "Pais";
                    headers[headersCount++] = "Estado";
                    headers[headersCount++] = "Numero";

                    // Criando Aba
                    var worksheet = workbook.Worksheets.Add("Nota Contingencia");
                    // Row 1 holds the headers; data rows start at 2 because linha is incremented
                    // before each note is written.
                    var linha = 1;

                    // Setar largura do conteúdo das colunas.
                    for (var i = 1; i <= headersCount; i++)
                    {
                        // Every column up to headersCount gets width 23.
                        worksheet.Column(i).Width = 23;
                    }

                    // Estilo nos Headers.
                    for (var i = 1; i <= headersCount; i++)
                    {
                        // headers is 0-based while worksheet columns are 1-based, hence i - 1.
                        worksheet.Cell(linha, i).Value = headers[i - 1];
                        worksheet.Cell(linha, i).Style.Font.Bold = styles.Font.Bold;
                        worksheet.Cell(linha, i).Style.Font.FontColor = styles.Font.FontColor;
                        worksheet.Cell(linha, i).Style.Font.FontName = styles.Font.FontName;
                        worksheet.Cell(linha, i).Style.Font.FontSize = styles.Font.FontSize;
                        worksheet.Cell(linha, i).Style.Border.BottomBorder = styles.Border.BottomBorder;
                        worksheet.Cell(linha, i).Style.Border.BottomBorderColor = styles.Border.BottomBorderColor;
                        worksheet.Cell(linha, i).Style.Border.TopBorder = styles.Border.TopBorder;
                        worksheet.Cell(linha, i).Style.Border.TopBorderColor = styles.Border.TopBorderColor;
                        worksheet.Cell(linha, i).Style.Fill.BackgroundColor = styles.Fill.Color;
                    }

                    var x = 0;

                    // Impressão dos dados.
                    foreach (var j in result)
                    {
                        linha++;
                        x++;

                        // Columns 1 to 29 follow the header order. The cell values keep their .NET
                        // types, so Total and Emissao are stored as number and date cells rather
                        // than text.
                        worksheet.Cell(linha, 1).Value = j.Id;
                        worksheet.Cell(linha, 2).Value = j.CodigoTerminal;
                        worksheet.Cell(linha, 3).Value = j.CodigoTerminalContingencia;
                        worksheet.Cell(linha, 4).Value = j.CodigoTicket;
                        worksheet.Cell(linha, 5).Value = j.VendaId;
                        worksheet.Cell(linha, 6).Value = j.Documento;
                        worksheet.Cell(linha, 7).Value = j.Visualizacao;
                        worksheet.Cell(linha, 8).Value = j.TipoEmissao;
                        worksheet.Cell(linha, 9).Value = j.Tipo;
                        worksheet.Cell(linha, 10).Value = j.AmbienteEmissao;
                        worksheet.Cell(linha, 11).Value = j.SerieNotaFiscalEletronica;
                        worksheet.Cell(linha, 12).Value = j.SerieNotaFiscalEletronicaContingencia;
                        worksheet.Cell(linha, 13).Value = j.NumeroNotaFiscalEletronicaRelacionada;
                        worksheet.Cell(linha, 14).Value = j.NumeroNotaFiscalEletronica;
                        worksheet.Cell(linha, 15).Value = j.NumeroNotaFiscalEletronicaContingencia;
                        worksheet.Cell(linha, 16).Value = j.Total;
                        worksheet.Cell(linha, 17).Value = j.Situacao;
                        worksheet.Cell(linha, 18).Value = j.CodigoVendedor;
                        worksheet.Cell(linha, 19).Value = j.Destinatario.RazaoSocial;
                        worksheet.Cell(linha, 20).Value = j.Destinatario.CnpjCpf;
                        worksheet.Cell(linha, 21).Value = j.Destinatario.InscricaoEstadual;
                        worksheet.Cell(linha, 22).Value = j.Emissao;
                        worksheet.Cell(linha, 23).Value = j.Destinatario.Bairro;
                        worksheet.Cell(linha, 24).Value = j.Destinatario.Endereco;
                        worksheet.Cell(linha, 25).Value = j.Destinatario.CEP;
                        worksheet.Cell(linha, 26).Value = j.Destinatario.Bairro;
                        worksheet.Cell(linha, 27).Value = j.Destinatario.Pais;
                        worksheet.Cell(linha, 28).Value = j.Destinatario.Estado;
                        worksheet.Cell(linha, 29).Value = j.Destinatario.Numero;

                        // Body styling is applied row by row over the same 29 columns, right after
                        // each row's values are written.
                        for (var i = 1; i <= headersCount; i++)
                        {
                            // cor do Excel.
                            worksheet.Cell(linha, i).Style.Font.Bold = stylesBody.Font.Bold;
                            worksheet.Cell(linha, i).Style.Font.FontColor = stylesBody.Font.FontColor;
                            worksheet.Cell(linha, i).Style.Font.FontName = stylesBody.Font.FontName;
                            worksheet.Cell(linha, i).Style.Font.FontSize = stylesBody.Font.FontSize;
                            worksheet.Cell(linha, i).Style.Border.BottomBorder = stylesBody.Border.BottomBorder;
                            worksheet.Cell(linha, i).Style.Border.BottomBorderColor = stylesBody.Border.BottomBorderColor;
                            worksheet.Cell(linha, i).Style.Border.TopBorder = stylesBody.Border.TopBorder;
                            worksheet.Cell(linha, i).Style.Border.TopBorderColor = stylesBody.Border.TopBorderColor;
                        }
                    }

                    // Prepara a resposta.
                    // Salvar o arquivo na memória, com auxílio do "MemoryStream"
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Flush has no effect on a MemoryStream's bytes, and ToArray returns the
                        // whole buffer regardless of Position.
                        workbook.SaveAs(ms);
                        ms.Flush();

                        var excelContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                        // The file name contains a space and an accented character, and its stamp
                        // uses the same 12-hour hh format as the CSV export.
                        return File(ms.ToArray(), excelContentType, $"Relatório_Nota_Contingencia {DateTime.Now.ToString("yyyyMMdd-hhmm")}.xlsx");
                    }
                }
            }
            else
            {
                // The empty branch sends zero bytes with "nenhum arquivo" as the content type and
                // no download file name.
                return File(new byte[0], "nenhum arquivo");
            }
        }
    }
}
