/*
 * Serves the cash-register screens as JSON: each action forwards request values to the business
 * classes (CaixaBiz, VendaBiz, PaymentBiz, PeriodoFechamentoBiz, TerminalBiz) and wraps what comes
 * back. Most actions build a JsonObjectResult inside try/catch, so a failure becomes a payload
 * built from the exception rather than an HTTP error. The "Hoje" actions pin the range to today,
 * fill in the active closing period when none is sent, and pass terminal and seller codes through
 * two helpers that turn the codes "V" and "1" into null. The chart actions each return three
 * parallel arrays, labels, valores and porcentagens, in the same order, so the client can zip them
 * by index.
 */
using jalriren.biz;
using jalriren.entities;
using jalriren.services;
using LancamentoCaixa = jalriren.entities.LancamentoCaixa;
using Caixa = jalriren.entities.Caixa;
using Venda = jalriren.services.VendaCaixa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    /// <summary>
    /// Authorize on the class makes every action below require an authenticated user. All but
    /// CheckPayments accept only POST, so the AllowGet flag they pass to Json only matters for
    /// CheckPayments.
    /// </summary>
    [Authorize]
    public class CaixaController : Controller
    {
        // GET: Caixa
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Lists the closing periods that PeriodoFechamentoBiz reports as active for the given
        /// terminal. The initial empty result is always replaced, either by the data with an empty
        /// message or by the caught exception.
        /// </summary>
        [HttpPost]
        public ActionResult GetPeriodosFechamento(string codigoTerminal)
        {
            var result = new JsonObjectResult(null);
            try
            {
                var periodosFechamento = new PeriodoFechamentoBiz().GetAllByActive(codigoTerminal);
                result = new JsonObjectResult(periodosFechamento, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns today's cash entries plus the card-group and payment-method breakdowns for one
        /// terminal, period, seller and entry type, as one object with three named lists.
        /// </summary>
        [HttpPost]
        public ActionResult GetAllHoje(string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento)
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                // When no period is sent, the active period of the terminal is used. This runs
                // before IsTerminalVenda, so the lookup sees the raw terminal code even when it is
                // "V" or "1". Null and empty strings both trigger the lookup here.
                periodoFechamento = string.IsNullOrEmpty(periodoFechamento) ? new PeriodoFechamentoBiz().GetByActive(codigoTerminal).codigo : periodoFechamento;
                // "V" or "1" become null here; any other value, including null, passes through
                // unchanged.
                codigoCaixaVendedor = IsVendedorVenda(codigoCaixaVendedor);
                codigoTerminal = IsTerminalVenda(codigoTerminal);
                // The range runs from 00:00:00 to 23:59:59 of the server's current date, so a
                // request just after midnight already sees the new day.
                DateTime? emissaoDe = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
                DateTime? emissaoAte = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);
                var caixaBiz = new CaixaBiz();
                // All three queries get the same range, terminal, period and seller, so the three
                // lists describe the same set of cash activity; only the entry list is also
                // narrowed by codigoTipoLancamento.
                var lancamentos = caixaBiz.getCashTransations(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento);
                var gruposCartoes = caixaBiz.getCashPaymentCards(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor);
                var formasPgto = caixaBiz.getCashPayments(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor);

                // The anonymous object keeps the variable names as JSON property names, so
                // renaming lancamentos, gruposCartoes or formasPgto changes what the client
                // receives.
                result = new JsonObjectResult(new
                {
                    lancamentos,
                    gruposCartoes,
                    formasPgto
                });
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Pages cash entries for an arbitrary range with sorting by sortExpression, using skip and
        /// take. Because skip and take are non-nullable ints, a request that omits them is rejected
        /// by MVC model binding before this body runs.
        /// </summary>
        [HttpPost]
        public ActionResult GetAll(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor, string codigoTipoLancamento, string sortExpression, int skip, int take)
        {
            var result = new JsonObjectResult(null);
            try
            {
                var lancamentos = new CaixaBiz().GetAll(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor, codigoTipoLancamento, sortExpression, skip, take);
                result = new JsonObjectResult(lancamentos, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Asks CaixaBiz for a new, unsaved cash entry to use as the starting form data. No input
        /// is read.
        /// </summary>
        [HttpPost]
        public ActionResult PrepareNew()
        {
            var result = new JsonObjectResult(null);
            try
            {
                var lancamento = new CaixaBiz().PrepareNew();
                result = new JsonObjectResult(lancamento);
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a posted cash entry and sends the same posted object back as the payload with a
        /// success message.
        /// </summary>
        [HttpPost]
        public ActionResult Save(LancamentoCaixa item)
        {
            var result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().Save(item);
                result = new JsonObjectResult(item, "Registro salvo com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Cancels an entry through CaixaBiz.Delete with its code, terminal and cancellation
        /// reason. Only a message comes back, never data.
        /// </summary>
        [HttpPost]
        public ActionResult Cancel(string codigo, string codigoTerminal, string codigoMotivoCancelamento)
        {
            var result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().Delete(codigo, codigoTerminal, codigoMotivoCancelamento);
                result = new JsonObjectResult(null, "Registro cancelado com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Opens the till of a terminal for the given emission date. Any rule about a till already
        /// being open is left to CaixaBiz; its exception reaches the client through the catch.
        /// </summary>
        [HttpPost]
        public ActionResult Open(string codigoTerminal, DateTime? emissao)
        {
            var result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().OpenCashRegister(codigoTerminal, emissao);
                result = new JsonObjectResult(null, "Abertura realizada com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Closes a till by calling CloseCashRegister with the literal "A" and no fourth argument;
        /// FecharCaixaRetroativo makes the same call with true added.
        /// </summary>
        [HttpPost]
        public ActionResult Close(string codigoTerminal, DateTime? emissao)
        {
            var result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().CloseCashRegister("A", codigoTerminal, emissao);
                result = new JsonObjectResult(null, "Fechamento realizado com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reports how many tills CaixaBiz counts as open for the terminal and date, under the name
        /// qtdCaixaAbertoOutroPeriodo. The count arrives as a decimal and is sent as is.
        /// </summary>
        [HttpPost]
        public ActionResult CheckCaixaAberto(string codigoTerminal, DateTime? emissao)
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                decimal openCashRegisters = new CaixaBiz().GetOpenCashRegisters(codigoTerminal, emissao);
                result = new JsonObjectResult(new
                {
                    qtdCaixaAbertoOutroPeriodo = openCashRegisters
                }, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same call as Close except for the trailing true, which selects CaixaBiz's retroactive
        /// closing path for the given date.
        /// </summary>
        [HttpPost]
        public ActionResult FecharCaixaRetroativo(string codigoTerminal, DateTime? emissao)
        {
            var result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().CloseCashRegister("A", codigoTerminal, emissao, true);
                result = new JsonObjectResult(null, "Fechamento realizado com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns every till from the parameterless CaixaBiz.GetAll, which is a different overload
        /// from the paged entry query used by GetAll above.
        /// </summary>
        [HttpPost]
        public ActionResult GetCaixas()
        {
            var result = new JsonObjectResult(null);
            try
            {
                result = new JsonObjectResult(new CaixaBiz().GetAll());
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Today's totals for one terminal, period and seller. Unlike most actions this one has no
        /// try/catch and no JsonObjectResult envelope: the eight totals are sent as a bare object,
        /// and any exception is left to MVC's error handling.
        /// </summary>
        [HttpPost]
        public ActionResult GetHojeTotais(string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            // Gets the hoje totais
            var periodo = (periodoFechamento == null) ? new PeriodoFechamentoBiz().GetByActive(codigoTerminal).codigo : periodoFechamento;
            // Only a null period triggers the active-period lookup in this action; an empty string
            // is passed on unchanged, unlike in GetAllHoje.
            var vendedor = IsVendedorVenda(codigoCaixaVendedor);
            var terminal = IsTerminalVenda(codigoTerminal);
            var today = DateTime.Today;
            // The same today range as GetAllHoje is built inline, and the normalized terminal and
            // seller are passed on.
            var totais = new CaixaBiz().GetTotais(new DateTime(today.Year, today.Month, today.Day, 0, 0, 0), new DateTime(today.Year, today.Month, today.Day, 23, 59, 59), terminal, periodo, vendedor);
            // Each property is copied out by name so the JSON keys stay fixed no matter what else
            // the totals object holds.
            return Json(new
            {
                totalVendas = totais.totalVendas,
                totalPedidos = totais.totalPedidos,
                totalLancamentos = totais.totalLancamentos,
                totalEntradas = totais.totalEntradas,
                totalSaidas = totais.totalSaidas,
                totalSaldoCaixa = totais.totalSaldoCaixa,
                totalCartoes = totais.totalCartoes,
                totalPagamentos = totais.totalPagamentos
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Chart of today's cash entries summed by entry type, with each type's share of the grand
        /// total. No try/catch, so errors are not wrapped.
        /// </summary>
        [HttpPost]
        public ActionResult ChartHojeByTipoLancamento(string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            var periodo = (periodoFechamento == null) ? new PeriodoFechamentoBiz().GetByActive(codigoTerminal).codigo : periodoFechamento;
            var vendedor = IsVendedorVenda(codigoCaixaVendedor);
            var terminal = IsTerminalVenda(codigoTerminal);
            var today = DateTime.Today;
            // The null last argument leaves the entry type unfiltered, so every type takes part in
            // the grouping.
            List<LancamentoCaixa> cashTransations = new CaixaBiz().getCashTransations(new DateTime(today.Year, today.Month, today.Day, 0, 0, 0), new DateTime(today.Year, today.Month, today.Day, 23, 59, 59), terminal, periodo, vendedor, null);
            // The grouping is materialized once with ToList and ordered by ascending sum, so all
            // three arrays below read the same order.
            IEnumerable<KeyValuePair<string, decimal>> keyValuePairs = cashTransations.GroupBy<LancamentoCaixa, string>((cx) => cx.Tipo.Nome).Select((cx) => new KeyValuePair<string, decimal>(cx.Key, cx.Sum((cxa) => cxa.Entrada - cxa.Saida))).OrderBy((cx) => cx.Value).ToList();
            // Example: two types summing 30 and 70 give total 100, valores [30, 70] and
            // porcentagens [30, 70]. When the total is 0 every percentage is 0 rather than a
            // division by zero.
            var total = keyValuePairs.Sum((kvp) => kvp.Value);
            return Json(new
            {
                labels = keyValuePairs.Select<KeyValuePair<string, decimal>, object>((kvp) => kvp.Key).ToArray(),
                valores = keyValuePairs.Select<KeyValuePair<string, decimal>, object>((kvp) => kvp.Value).ToArray(),
                porcentagens = keyValuePairs.Select<KeyValuePair<string, decimal>, object>((kvp) => total == 0 ? 0m : kvp.Value / total * 100).ToArray()
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Chart of today's sales by seller, built from VendaBiz sales rather than cash entries.
        /// The client must post the seller as codigoVendedor, since MVC binds parameters by name.
        /// </summary>
        [HttpPost]
        public ActionResult ChartHojeByVendedor(string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var periodo = (periodoFechamento == null) ? new PeriodoFechamentoBiz().GetByActive(codigoTerminal).codigo : periodoFechamento;
            var vendedor = IsVendedorVenda(codigoVendedor);
            var terminal = IsTerminalVenda(codigoTerminal);
            var today = DateTime.Today;
            // Sales are read once for today and materialized by the queries below, so every later
            // step works on in-memory lists.
            var vendas = new VendaBiz().GetAllBy(new DateTime(today.Year, today.Month, today.Day, 0, 0, 0), new DateTime(today.Year, today.Month, today.Day, 23, 59, 59), terminal, periodo, vendedor, null);
            // Sales with an empty seller name or with the exact name "SKLD" are left out; the rest
            // are summed per (code, name) pair, labelled by name, ascending by total.
            var totaisPorVendedor = (from cx in vendas
                                     where !string.IsNullOrEmpty(cx.vendedor) && cx.vendedor != "SKLD"
                                     group cx by new { codigoVendedor = cx.codigoVendedor, vendedor = cx.vendedor } into cx
                                     select new KeyValuePair<string, decimal>(cx.Key.vendedor, cx.Sum(cxa => cxa.total))).OrderBy(cx => cx.Value).ToList();
            // Sales without a seller name are then kept only when status is "E"; these feed the
            // per-payment-means totals.
            var vendasSemVendedor = (from cx in vendas
                                     where string.IsNullOrEmpty(cx.vendedor)
                                     select cx).ToList<Venda>();
            vendasSemVendedor = (from cx in vendasSemVendedor
                                 where cx.status == "E"
                                 select cx).ToList<Venda>();
            // A seller-less sale counts here when isTef is "S" or when its payment-means name has
            // at most two characters.
            var vendasTef = (from cx in vendasSemVendedor
                             where cx.isTef == "S" || (cx.meioPgtoNome != null && cx.meioPgtoNome.Length <= 2)
                             orderby cx.total
                             select cx).ToList<Venda>();
            // These counted sales are summed per nomeRedeAdministradora.
            var totaisPorMeio = (from cx in vendasTef
                                 group cx by cx.nomeRedeAdministradora into cx
                                 select new KeyValuePair<string, decimal>(cx.Key, cx.Sum(a => a.total))).ToList() as IEnumerable<KeyValuePair<string, decimal>>;
            // If some seller-less sales were not counted above, the totals are rebuilt from the
            // sales with isTef "N" and a means name longer than two characters, grouped by that
            // name. Example: 5 seller-less sales of which 3 were counted means these groups
            // replace the acquirer groups entirely.
            if (vendasSemVendedor.Count<Venda>() > vendasTef.Count<Venda>())
            {
                totaisPorMeio = (from cx in vendasSemVendedor
                                 where cx.isTef == "N" && cx.meioPgtoNome != null && cx.meioPgtoNome.Length > 2
                                 group cx by cx.meioPgtoNome into cx
                                 select new KeyValuePair<string, decimal>(cx.Key, cx.Sum(a => a.total))).ToList();
            }
            // Each element is dynamic so the output queries can read vendedor and valor from the
            // anonymous objects.
            var valores = new List<dynamic>();
            // With more than one seller, every seller is paired with every means total, giving
            // sellers × means entries.
            if (totaisPorVendedor.Count<KeyValuePair<string, decimal>>() > 1)
            {
                foreach (KeyValuePair<string, decimal> valor in totaisPorVendedor)
                {
                    foreach (var keyValuePair in totaisPorMeio)
                    {
                        // Example: a seller with 200 against a means total of 400 gives percentual
                        // 50 and valor 200 × 0.5 = 100. A means total of 0 makes this decimal
                        // division throw, and no catch surrounds it.
                        var percentual = valor.Value / keyValuePair.Value * 100;
                        valores.Add(new
                        {
                            vendedor = valor.Key,
                            meio = keyValuePair.Key,
                            valor = valor.Value * (percentual / 100m),
                            total = keyValuePair.Value
                        });
                    }
                }
            }
            else
            {
                // With one or no seller, FirstOrDefault yields that seller or a default pair with
                // a null name and value 0.
                KeyValuePair<string, decimal> vendedorUnico = totaisPorVendedor.FirstOrDefault();
                foreach (KeyValuePair<string, decimal> keyValuePair in totaisPorMeio)
                {
                    // With no seller the percent falls back to the sum of an empty list, which is
                    // 0, so every valor is 0. Example with one seller: 300 against a means total
                    // of 600 gives 50 and valor 150.
                    var percentual = (vendedorUnico.Key != null) ? vendedorUnico.Value / keyValuePair.Value * 100 : totaisPorVendedor.Select(cx => cx.Value).Sum();
                    valores.Add(new
                    {
                        vendedor = vendedorUnico.Key,
                        meio = keyValuePair.Key,
                        valor = vendedorUnico.Value * (percentual / 100m),
                        total = keyValuePair.Value
                    });
                }
            }
            // The three arrays are sorted by valor the same way, so they stay index-aligned;
            // labels carry the seller name once per paired means.
            return Json(new
            {
                labels = from cx in valores
                         orderby cx.valor
                         select cx.vendedor,
                valores = from cx in valores
                          orderby cx.valor
                          select cx.valor,
                porcentagens = from cx in valores
                               orderby cx.valor
                               select cx.valor
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Chart of today's payments summed by payment-type code, with each code's percentage of
        /// the total. No try/catch here either.
        /// </summary>
        [HttpPost]
        public ActionResult ChartHojeByTipoPagamento(string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            // Only null triggers the active-period lookup, because ?? does not treat an empty
            // string as missing.
            var periodo = periodoFechamento ?? (new PeriodoFechamentoBiz().GetByActive(codigoTerminal).codigo);
            var vendedor = IsVendedorVenda(codigoVendedor);
            var terminal = IsTerminalVenda(codigoTerminal);
            var today = DateTime.Today;
            // The payment query takes both date bounds, two nulls, then seller, terminal and
            // period in that order.
            var pagamentos = new VendaBiz().GetAllPagamentosBy(new DateTime(today.Year, today.Month, today.Day, 0, 0, 0), new DateTime(today.Year, today.Month, today.Day, 23, 59, 59), null, null, vendedor, terminal, periodo);
            // Left unmaterialized, so each Select below regroups and re-sorts the payments; the
            // ordering is stable, so all three arrays still line up.
            var keyValuePairs = pagamentos.GroupBy(cx => cx.codigoTipoPgto).Select(cx => new KeyValuePair<string, decimal>(cx.Key, cx.Sum(cxa => cxa.valor))).OrderBy(cx => cx.Value);
            // Example: codes summing 20 and 80 give porcentagens [20, 80]; a zero total gives
            // zeros.
            var total = keyValuePairs.Sum(kvp => kvp.Value);
            return Json(new
            {
                labels = keyValuePairs.Select(kvp => kvp.Key).ToArray(),
                valores = keyValuePairs.Select(kvp => kvp.Value).ToArray(),
                porcentagens = keyValuePairs.Select(kvp => total == 0 ? 0m : kvp.Value / total * 100).ToArray()
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Chart of today's sales totals per hour of emission for the chosen terminal, period and
        /// seller.
        /// </summary>
        [HttpPost]
        public ActionResult ChartHojeByDataHora(string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var periodo = periodoFechamento ?? (new PeriodoFechamentoBiz().GetByActive(codigoTerminal).codigo);
            var vendedor = IsVendedorVenda(codigoVendedor);
            var terminal = IsTerminalVenda(codigoTerminal);
            var today = DateTime.Today;
            var vendas = new VendaBiz().GetAllBy(new DateTime(today.Year, today.Month, today.Day, 0, 0, 0), new DateTime(today.Year, today.Month, today.Day, 23, 59, 59), terminal, periodo, vendedor, null);
            // Truncating each emission to the start of its hour puts sales at 14:05 and 14:55 in
            // the same 14:00 bucket. Hours with no sales get no bucket at all.
            var keyValuePairs = from cx in vendas
                                group cx by cx.emissao.Date.AddHours(cx.emissao.Hour) into cx
                                select new KeyValuePair<DateTime, decimal>(cx.Key, cx.Sum<Venda>(a => a.total));
            // Each array re-enumerates the grouping and sorts by the bucket time, so labels and
            // values line up by hour.
            return Json(new
            {
                labels = from kvp in keyValuePairs
                         orderby kvp.Key
                         select kvp.Key.ToString("HH:ss"),
                valores = from kvp in keyValuePairs
                          orderby kvp.Key
                          select kvp.Value,
                porcentagens = from kvp in keyValuePairs
                               orderby kvp.Key
                               select kvp.Value
            }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Totals for an arbitrary range. Unlike GetHojeTotais it sends the totals object whole,
        /// inside the JsonObjectResult envelope, and passes terminal, period and seller through as
        /// received.
        /// </summary>
        [HttpPost]
        public ActionResult GetTotais(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            var result = new JsonObjectResult(null);
            try
            {
                result = new JsonObjectResult(new CaixaBiz().GetTotais(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor));
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Range version of ChartHojeByTipoLancamento. Codes are used as received, with no "V"/"1"
        /// normalization and no default period.
        /// </summary>
        [HttpPost]
        public ActionResult ChartAllByTipoLancamento(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoCaixaVendedor)
        {
            var result = new JsonObjectResult(null);
            try
            {
                // The type filter is not passed, so entries of every type are grouped.
                var lancamentos = new CaixaBiz().getCashTransations(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoCaixaVendedor);
                // This query stays deferred: the sum and each of the three arrays regroup the
                // entries, all with the same ascending order by sum.
                IEnumerable<KeyValuePair<string, decimal>> valores = from cx in lancamentos
                                                                     group cx by cx.Tipo.Nome into cx
                                                                     select new KeyValuePair<string, decimal>(cx.Key, cx.Sum(cxa => cxa.Entrada - cxa.Saida)) into cx
                                                                     orderby cx.Value
                                                                     select cx;
                // A zero total makes every percentage 0 below instead of dividing by zero.
                var total = valores.Sum(kvp => kvp.Value);

                result = new JsonObjectResult(new
                {
                    labels = valores.Select(kvp => kvp.Key).ToArray(),
                    valores = valores.Select(kvp => kvp.Value).ToArray(),
                    porcentagens = valores.Select(kvp => total == 0 ? 0m : kvp.Value / total * 100).ToArray()
                });
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Range version of the seller chart. It follows the same rules as ChartHojeByVendedor, but
        /// every step is a deferred query that reruns each time it is counted or enumerated, and
        /// errors are caught into the envelope.
        /// </summary>
        [HttpPost]
        public ActionResult ChartAllByVendedor(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var result = new JsonObjectResult(null);
            try
            {
                // Called with five arguments, whereas the other sales queries here pass a trailing
                // null.
                var vendas = new VendaBiz().GetAllBy(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor);
                
                // Same exclusions as the today version: empty seller names and the exact name
                // "SKLD" are dropped before grouping by code and name.
                var gruposVendedor =
                    from cx in vendas
                    where !string.IsNullOrEmpty(cx.vendedor) && cx.vendedor != "SKLD"
                    group cx by new
                    {
                        codigoVendedor = cx.codigoVendedor,
                        vendedor = cx.vendedor
                    };
                // One pair per seller group, labelled with the seller name; not ordered until the
                // output step.
                var totaisPorVendedor = gruposVendedor.Select(cx => new KeyValuePair<string, decimal>(cx.Key.vendedor, cx.Sum(cxa => cxa.total)));
                var vendasSemVendedor = from cx in vendas
                                        where string.IsNullOrEmpty(cx.vendedor)
                                        select cx;
                
                vendasSemVendedor = from cx in vendasSemVendedor
                                    where cx.status == "E"
                                    select cx;
                
                // Seller-less sales with status "E" count here when isTef is "S" or the means name
                // has at most two characters.
                var vendasTef = from cx in vendasSemVendedor
                                where cx.isTef == "S" || ((cx.meioPgtoNome != null) && (cx.meioPgtoNome.Length <= 2))
                                orderby cx.total
                                select cx;
                
                var totaisPorMeio = from cx in vendasTef
                                    group cx by cx.nomeRedeAdministradora into cx
                                    select new KeyValuePair<string, decimal>(cx.Key, cx.Sum(a => a.total));

                // When some seller-less sales were not counted above, the means totals switch to
                // the isTef "N" sales with names longer than two characters, grouped by that name.
                if ((vendasSemVendedor.Count() > vendasTef.Count()))
                {
                    totaisPorMeio = from cx in vendasSemVendedor
                                    where cx.isTef == "N" && (cx.meioPgtoNome != null) && (cx.meioPgtoNome.Length > 2)
                                    group cx by cx.meioPgtoNome into cx
                                    select new KeyValuePair<string, decimal>(cx.Key, cx.Sum(a => a.total));
                }
                IEnumerable<KeyValuePair<string, decimal>> valores;
                // More than one seller pairs every seller with every means total. Example: seller
                // 200 and means 400 give percent 50 and value 100.
                if ((totaisPorVendedor.Count() > 1))
                {
                    // Only the seller name and the computed value are kept, so one seller appears
                    // once per means.
                    valores = from kvpVendedor in totaisPorVendedor
                              from kvpPagamento in totaisPorMeio
                              let percent = ((kvpVendedor.Value / kvpPagamento.Value) * 100)
                              select new KeyValuePair<string, decimal>(kvpVendedor.Key, (kvpVendedor.Value * (percent / 100)));

                }
                else
                {
                    // With one or no seller, DefaultIfEmpty supplies a default pair with a null
                    // name and value 0 when none exist; the percent then falls back to an empty
                    // sum, 0, so each value is 0.
                    valores = from kvpPagamento in totaisPorMeio
                              from kvpVendedor in totaisPorVendedor.DefaultIfEmpty()
                              let percent = (kvpVendedor.Key != null)
                        ? ((kvpVendedor.Value / kvpPagamento.Value) * 100)
                        : (totaisPorVendedor.Select(cx => cx.Value).Sum())
                              select new KeyValuePair<string, decimal>(kvpVendedor.Key, (kvpVendedor.Value * (percent / 100)));
                }

                // Each array reorders the same values ascending, so labels and values stay
                // aligned; porcentagens carries the same values as valores.
                result = new JsonObjectResult(new
                {
                    labels = valores.OrderBy(cx => cx.Value).Select(kvp => kvp.Key).ToArray(),
                    valores = valores.OrderBy(cx => cx.Value).Select(kvp => kvp.Value).ToArray(),
                    porcentagens = valores.OrderBy(cx => cx.Value).Select(kvp => kvp.Value).ToArray()
                });
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Range version of the payment-type chart, with codes passed through unchanged and in the
        /// same argument order as the today version.
        /// </summary>
        [HttpPost]
        public ActionResult ChartAllByTipoPagamento(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var result = new JsonObjectResult(null);
            try
            {
                var pagamentos = new VendaBiz().GetAllPagamentosBy(emissaoDe, emissaoAte, null, null, codigoVendedor, codigoTerminal, periodoFechamento);
                // Deferred ordered query: the sum and each array below regroup and re-sort the
                // payments, always ascending by sum.
                var valores = pagamentos.GroupBy(cx => cx.codigoTipoPgto).Select(cx => new KeyValuePair<string, decimal>(cx.Key, cx.Sum(cxa => cxa.valor))).OrderBy(cx => cx.Value);
                var total = valores.Sum(kvp => kvp.Value);

                result = new JsonObjectResult(new
                {
                    labels = valores.Select(kvp => kvp.Key).ToArray(),
                    valores = valores.Select(kvp => kvp.Value).ToArray(),
                    porcentagens = valores.Select(kvp => total == 0 ? 0m : kvp.Value / total * 100).ToArray()
                });
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Range version of the hourly chart, with sales grouped into hour buckets over every day
        /// in the range.
        /// </summary>
        [HttpPost]
        public ActionResult ChartAllByDataHora(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var result = new JsonObjectResult(null);
            try
            {
                var vendas = new VendaBiz().GetAllBy(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor, null);
                // Buckets keep the date, so 10:00 on two different days are separate points,
                // ordered by full date and hour.
                var valores = from cx in vendas
                              group cx by cx.emissao.Date.AddHours(cx.emissao.Hour) into cx
                              select new KeyValuePair<DateTime, decimal>(cx.Key, cx.Sum(a => a.total));

                result = new JsonObjectResult(new
                {
                    labels = from kvp in valores
                             orderby kvp.Key
                             select kvp.Key.ToString("HH:ss"),
                    valores = from kvp in valores
                              orderby kvp.Key
                              select kvp.Value,
                    porcentagens = from kvp in valores
                                   orderby kvp.Key
                                   select kvp.Value
                });

            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists the payment types PaymentBiz offers for conference at the given terminal and
        /// branch.
        /// </summary>
        [HttpPost]
        public ActionResult GetAllPayments(string codigoTerminal, string codigoFilial)
        {
            var result = new JsonObjectResult(null);
            try
            {
                var paymentTypes = new PaymentBiz().GetAllPagByConference(codigoTerminal, codigoFilial);
                result = new JsonObjectResult(paymentTypes, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);

            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Stores the amounts entered in a blind cash count and returns whatever UpdatePayments
        /// hands back.
        /// </summary>
        [HttpPost]
        public ActionResult SetAllPayments(ConferenciaCega conferenciaCega)
        {
            var result = new JsonObjectResult(null);
            try
            {
                var paymentTypes = new CaixaBiz().UpdatePayments(conferenciaCega);
                result = new JsonObjectResult(paymentTypes, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);

            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Has no verb attribute, so MVC routes both GET and POST here, and AllowGet lets the JSON
        /// go out on a GET. The count is checked through CaixaBiz.CheckPayments and its result sent
        /// as data.
        /// </summary>
        public ActionResult CheckPayments(ConferenciaCega conferenciaCega)
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                var paymentTypes = new CaixaBiz().CheckPayments(conferenciaCega);
                result = new JsonObjectResult(paymentTypes, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists the tills that CaixaBiz offers for conference.
        /// </summary>
        [HttpPost]
        public ActionResult GetCaixaConferencia()
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                List<Caixa> caixas = new CaixaBiz().GetCaixaConferenciasList();
                result = new JsonObjectResult(caixas);
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);

            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Finds which references fit a payment type: the conference tills are grouped by their
        /// Referencia value and each group becomes a Referencia holding its tills.
        /// </summary>
        [HttpPost]
        public ActionResult GetReferenciaPagamento(string codigoTipoPgto)
        {
            JsonObjectResult result;
            try
            {
                List<Caixa> caixas = new CaixaBiz().GetCaixaConferenciasList();
                // Tills sharing a Referencia end up in one group, so each candidate reference
                // appears once with all its tills.
                List<Referencia> possiveisReferencias = caixas.GroupBy((cx) => cx.Terminal.Codigo).Select((cx) => new Referencia(cx.Key, cx.ToList<Caixa>())).ToList();
                // PaymentBiz receives the payment type together with every candidate and returns
                // the ones it accepts.
                var referenciasValidas = new PaymentBiz().GetReferenciaPagamento(codigoTipoPgto, possiveisReferencias);
                result = new JsonObjectResult(referenciasValidas);
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sends the payment modalities of the posted till and the payments of the given type
        /// together, from two different GetConferenciaCaixaPgto overloads.
        /// </summary>
        [HttpPost]
        public ActionResult GetConferenciaCaixaPgto(Caixa caixa, string tipoPgto)
        {
            JsonObjectResult result;
            try
            {
                var modalidadesPagamentos = new PaymentBiz().GetConferenciaCaixaPgto(caixa);
                var pagamentos = new PaymentBiz().GetConferenciaCaixaPgto(tipoPgto);
                result = new JsonObjectResult(new
                {
                    ModPagamentos = modalidadesPagamentos,
                    Pagamentos = pagamentos
                }, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves the conference of a single till; only a message comes back.
        /// </summary>
        [HttpPost]
        public ActionResult SaveConferenciaCaixa(Caixa caixa)
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().SaveConferenciaCaixa(caixa);
                result = new JsonObjectResult(null, "Registro salvo com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Store closing: the whole posted list of tills goes to the list overload of
        /// SaveConferenciaCaixa in one call.
        /// </summary>
        [HttpPost]
        public ActionResult SaveFechamentoCaixaLoja(List<Caixa> caixas)
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                new CaixaBiz().SaveConferenciaCaixa(caixas);
                result = new JsonObjectResult(null, "Registro salvo com sucesso.");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the posted till unchanged next to the payment modalities PaymentBiz finds for
        /// it, so the client gets both in one reply.
        /// </summary>
        [HttpPost]
        public ActionResult GetConferenciaCaixa(Caixa caixa)
        {

            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                var modalidadesPagamentos = new PaymentBiz().GetConferenciaCaixa(caixa);
                result = new JsonObjectResult(new { caixa = caixa, modalidadesPagamentos = modalidadesPagamentos }, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists the codes of terminals whose till TerminalBiz reports as open.
        /// </summary>
        [HttpPost]
        public ActionResult TerminaisAbertos()
        {
            JsonObjectResult result = new JsonObjectResult(null);
            try
            {
                List<string> terminais = new TerminalBiz().GetTerminaisCaixaAberto();
                result = new JsonObjectResult(terminais, "");
            }
            catch (Exception ex)
            {
                result = new JsonObjectResult(null, ex);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Maps the seller code "V" or "1" to null and returns any other value unchanged, null
        /// included. Example: "V" gives null, "12" gives "12".
        /// </summary>
        private string IsVendedorVenda(string codigoCaixaVendedor)
        {
            if (!(codigoCaixaVendedor != "V" && codigoCaixaVendedor != "1"))
            {
                return null;
            }
            return codigoCaixaVendedor;
        }

        /// <summary>
        /// Same rule for terminal codes: "V" and "1" become null, everything else passes through.
        /// </summary>
        private string IsTerminalVenda(string codigoTerminal)
        {
            if (!(codigoTerminal != "V" && codigoTerminal != "1"))
            {
                return null;
            }
            return codigoTerminal;
        }
    }
}
