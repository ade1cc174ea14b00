/*
 * Serves the back-office dashboard's JSON data by loading orders (Pedido) through a new
 * PedidosController and terminal sales (Venda) through a stored procedure, then folding them into
 * totals, per-month or per-day series, and per-seller counts. Each public action follows the same
 * path. It first resolves the terminal code with IsTerminalVenda, which must run before any fetch.
 * It then picks a date window (fixed YTD, 30 days, or GetDateByPeriodo for chosen periods),
 * fetches, filters by status, groups, and serializes through comm.CrossCutting.Json.Result.
 * No state is shared between requests: every action builds fresh lists and fresh helper objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Newtonsoft.Json;
using jalriren.comm;
using jalriren.entities;
using System.Data.SqlClient;


namespace jalriren.app.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user; IsTerminalVenda then reads CurrentUser to decide
    /// which terminal the queries cover.
    /// </summary>
    [Authorize]
    public class DashboardController : Controller
    {
        /// <summary>
        /// Returns the default view only; every figure the dashboard shows is produced by the JSON
        /// actions below.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        #region YTD

        /// <summary>
        /// Takes no terminal code, so the YTD figures built from this list are never narrowed by
        /// IsTerminalVenda, unlike the 30-day and custom-period actions.
        /// </summary>
        private List<Pedido> GetYTD()
        {
            var pedidosController = new PedidosController();
            return pedidosController.GetPedidosYTD();
        }

        /// <summary>
        /// Builds the year-to-date summary card. Orders in FINALIZADO, ABERTO or ORCAMENTO count as
        /// served, ABORTADO or CANCELADO count as cancellations, and any other status is ignored by
        /// both. All six figures start at zero, so a null or empty order list still yields a
        /// complete JSON object with zeros.
        /// </summary>
        public ActionResult GetTotaisYTD()
        {
            var totais = new TotalResponse();

            var numeroAtendimentos = 0;
            var valorTotalAtendimentos = 0m;
            var numeroCancelamentos = 0;
            var valorTotalCancelamentos = 0m;
            var valorTicketMedioAtendimentos = 0m;
            var produtosPorAtendimento = 0;

            var pedidos = GetYTD();
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // Todos os pedidos realizados com sucesso...
                    var pedidosSucesso = pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO).ToList();
                    if (pedidosSucesso != null)
                    {
                        if (pedidosSucesso.Count > 0)
                        {
                            // The served count includes open orders and quotes, while the money
                            // total computed next includes only the remaining FINALIZADO orders.
                            numeroAtendimentos = pedidosSucesso.Count();

                            // Excluding ABERTO and ORCAMENTO from the served set leaves only
                            // FINALIZADO, so open orders and quotes raise the count but add no
                            // value. Sum over nullable decimals skips orders whose ValorTotal is
                            // null.
                            var valorTotalVendas = pedidosSucesso.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO).Sum(p => p.ValorTotal);
                            if (valorTotalVendas.HasValue)
                            {
                                valorTotalAtendimentos = valorTotalVendas.Value;
                            }

                            // Quantidade de produtos por atendimento...
                            var qtdeProdutos = pedidosSucesso.Select(p => p.ItensPedido.Where(i => i.ProdutoTipoId != (int)ProdutoTipoEnum.MetaTroca)).Select(p => p.Sum(b => b.Qtde))
                                .Sum();
                            // Item quantities of every served order are added up, leaving out
                            // items whose ProdutoTipoId is ProdutoTipoEnum.MetaTroca; the guard
                            // skips the division when that total is zero.
                            if (qtdeProdutos > 0)
                            {
                                // Integer division truncates: 7 items over 3 served orders gives
                                // 2, and 2 items over 3 orders gives 0.
                                produtosPorAtendimento = (qtdeProdutos / numeroAtendimentos);
                            }
                        }
                    }

                    // Todos os pedidos abortados/cancelados...
                    var pedidosAbortados = pedidos.Where(p => p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO).ToList();
                    if (pedidosAbortados != null)
                    {
                        if (pedidosAbortados.Count > 0)
                        {
                            // Aborted and cancelled orders are counted together, and their value
                            // is the sum of every such order's ValorTotal with nulls skipped.
                            numeroCancelamentos = pedidosAbortados.Count();

                            var valorTotalCancelamentosLista = pedidosAbortados.Sum(p => p.ValorTotal);
                            if (valorTotalCancelamentosLista.HasValue)
                            {
                                valorTotalCancelamentos = valorTotalCancelamentosLista.Value;
                            }
                        }
                    }

                    // Ticket médio...
                    if (numeroAtendimentos > 0)
                    {
                        // The average ticket divides the FINALIZADO value by the count of all
                        // served orders, open orders and quotes included. For example, 300.00 over
                        // 3 finalized orders plus 1 open order gives 75.00, not 100.00.
                        var valorTotalComTroca = pedidosSucesso.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO).Sum(p => p.ValorTotal);
                        var tempTM = (decimal)((valorTotalComTroca.HasValue ? valorTotalComTroca.Value : 0) / numeroAtendimentos);
                        // decimal.Round with two places uses banker's rounding by default, so
                        // 12.345 becomes 12.34 and 12.355 becomes 12.36.
                        valorTicketMedioAtendimentos = decimal.Round(tempTM, 2);
                    }
                }
            }

            // Values pass through a TotalResponse and then into an anonymous object, so the JSON
            // property names are the ones written in the anonymous type below.
            totais.NumeroAtendimentos = numeroAtendimentos;
            totais.ValorTotalAtendimentos = valorTotalAtendimentos;
            totais.NumeroCancelamentos = numeroCancelamentos;
            totais.ValorTotalCancelamentos = valorTotalCancelamentos;
            totais.TicketMedioAtendimentos = valorTicketMedioAtendimentos;
            totais.ProdutosPorAtendimento = produtosPorAtendimento;

            return comm.CrossCutting.Json.Result(new
            {
                NumeroAtendimentos = totais.NumeroAtendimentos,
                ValorTotalAtendimentos = totais.ValorTotalAtendimentos,
                NumeroCancelamentos = totais.NumeroCancelamentos,
                ValorTotalCancelamentos = totais.ValorTotalCancelamentos,
                TicketMedioAtendimentos = totais.TicketMedioAtendimentos,
                ProdutosPorAtendimento = totais.ProdutosPorAtendimento
            });
        }

        /// <summary>
        /// Builds parallel arrays for the YTD served-versus-cancelled chart, one label per calendar
        /// month that has orders. Labels use the MMMyyyy format in the server's current culture,
        /// and the cancelled series finds its month by comparing against those exact label strings.
        /// </summary>
        public ActionResult GetDataChartAtendimentosXCancelamentosYTD()
        {
            var listaDias = new List<string>();
            var listaAtendimentos = new List<int>();
            var listaCancelados = new List<int>();

            var totalPedidos = 0;
            var totalPedidosCancelados = 0;

            var pedidos = GetYTD();
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // GetPedidos...
                    var pedidosPorDatas =
                      from p in pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO)
                      group p by
                        new
                        {
                            // DataCriacao.Value throws when an order has no creation date, so this
                            // grouping depends on every order in the list carrying one.
                            p.DataCriacao.Value.Year,
                            p.DataCriacao.Value.Month
                        }
                      into g
                      orderby g.Key.Year, g.Key.Month
                      select new
                      {
                          // Groups are sorted by year and then month, so the served labels come
                          // out in chronological order whatever order the source list had.
                          Key = new { year = g.Key.Year, month = g.Key.Month },
                          Quantidade = g.Count()
                      };

                    // GetPedidosCancelados...
                    var pedidosCanceladosPorDatas =
                      from p in pedidos.Where(p => p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO)
                      group p by
                        new
                        {
                            p.DataCriacao.Value.Year,
                            p.DataCriacao.Value.Month
                        }
                      into g
                      orderby g.Key.Year, g.Key.Month
                      select new
                      {
                          Key = new { year = g.Key.Year, month = g.Key.Month },
                          Quantidade = g.Count()
                      };

                    // Tabela -> Meses x N° Atendimentos (Vendas Finalizadas)...
                    if (pedidosPorDatas != null)
                    {
                        var registros = pedidosPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            // Day is fixed at 1, so each label stands for a whole month.
                            var datetime = new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), 1);
                            listaDias.Add(datetime.ToString("MMMyyyy"));
                            listaAtendimentos.Add(r.Quantidade.ToInt32());
                        });
                    }

                    // Tabela -> Meses x N° Cancelamentos (Vendas Canceladas/Abortadas)...
                    if (pedidosCanceladosPorDatas != null)
                    {
                        var registros = pedidosCanceladosPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            var datetime = new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), 1);

                            // Verificando se existe venda finalizada neste mês...
                            var posicao = listaDias.FindIndex(p => p == datetime.ToString("MMMyyyy"));
                            // A month that has cancellations but no served orders gets its label
                            // appended after all the served months, so the label list is then no
                            // longer strictly chronological.
                            if (posicao == -1)
                            {
                                // Se não existir, adicionando dia, total e divisão 0 para atendimentos...
                                posicao = listaDias.Count();
                                listaDias.Add(datetime.ToString("MMMyyyy"));
                                listaAtendimentos.Add(0);
                            }

                            // Adicionando pedido cancelado...
                            listaCancelados.Add(r.Quantidade.ToInt32());

                            // Acertando a divisão 0 de atendimentos, caso não tenha o mês de venda registrado...
                            listaAtendimentos[posicao] = 0;
                        });
                    }

                    // This counts month groups, not orders: 40 served orders spread over 3 months
                    // give 3. Count() also runs the deferred query over pedidos again.
                    totalPedidos = pedidosPorDatas.Count();

                    totalPedidosCancelados = pedidosCanceladosPorDatas.Count();
                }
            }

            return comm.CrossCutting.Json.Result(new
            {
                Dias = listaDias,
                Atendimentos = listaAtendimentos,
                Cancelados = listaCancelados,
                TotalPedidos = totalPedidos,
                TotalPedidosCancelados = totalPedidosCancelados
            });
        }

        /// <summary>
        /// Counts served orders per NomeUsuario, most orders first; labels and data are parallel
        /// arrays with one entry per seller.
        /// </summary>
        public ActionResult GetDataChartAtendimentosXVendedoresYTD()
        {
            var labels = new List<string>();
            var data = new List<int>();

            var totalPedidos = 0;

            var pedidos = GetYTD();
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // GetPedidos...
                    var pedidosPorVendedores =
                      from p in pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO)
                      group p by p.NomeUsuario into g
                      orderby g.Count() descending
                      select new
                      {
                          // LINQ to Objects groups null keys together, so orders with no
                          // NomeUsuario form one group whose label is null.
                          Key = g.Key,
                          Quantidade = g.Count()
                      };

                    // Tabela -> Vendedores x N° Atendimentos (Vendas Finalizadas)...
                    if (pedidosPorVendedores != null)
                    {
                        var registros = pedidosPorVendedores.ToList();
                        registros.ForEach(r =>
                        {
                            labels.Add(r.Key);
                            data.Add(r.Quantidade.ToInt32());
                        });
                    }

                    // totalPedidos is the number of distinct sellers, not the number of orders.
                    totalPedidos = pedidosPorVendedores.Count();
                }
            }

            return comm.CrossCutting.Json.Result(new
            {
                Vendedores = labels,
                Atendimentos = data,
                TotalPedidos = totalPedidos
            });
        }

        #endregion

        #region 30 Dias

        /// <summary>
        /// Unlike GetYTD, this forwards a terminal code, so callers pass it through IsTerminalVenda
        /// first.
        /// </summary>
        private List<Pedido> Get30Dias(string codigoTerminal)
        {
            var pedidosController = new PedidosController();
            return pedidosController.GetPedidos30Dias(codigoTerminal);
        }

        /// <summary>
        /// Uses the same arithmetic and status rules as GetTotaisYTD, applied to the 30-day order
        /// list of the resolved terminal.
        /// </summary>
        public ActionResult GetTotais30Dias(string codigoTerminal)
        {
            var totais = new TotalResponse();

            var numeroAtendimentos = 0;
            var valorTotalAtendimentos = 0m;
            var numeroCancelamentos = 0;
            var valorTotalCancelamentos = 0m;
            var valorTicketMedioAtendimentos = 0m;
            var produtosPorAtendimento = 0;

            // Must run before the fetch. Terminal and Operador users get their own code in place
            // of the requested one, and other users get the requested code or an empty string for
            // the sentinel value.
            codigoTerminal = IsTerminalVenda(codigoTerminal);

            var pedidos = Get30Dias(codigoTerminal);
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // Todos os pedidos realizados com sucesso...
                    var pedidosSucesso = pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO).ToList();
                    if (pedidosSucesso != null)
                    {
                        if (pedidosSucesso.Count > 0)
                        {
                            numeroAtendimentos = pedidosSucesso.Count();

                            // As in the YTD totals, only FINALIZADO orders contribute value, while
                            // all three served statuses contribute to the count.
                            var valorTotalVendas = pedidosSucesso.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO).Sum(p => p.ValorTotal);
                            if (valorTotalVendas.HasValue)
                            {
                                valorTotalAtendimentos = valorTotalVendas.Value;
                            }

                            // Quantidade de produtos por atendimento...
                            var qtdeProdutos = pedidosSucesso.Select(p => p.ItensPedido.Where(i => i.ProdutoTipoId != (int)ProdutoTipoEnum.MetaTroca)).Select(p => p.Sum(b => b.Qtde)).Sum();
                            if (qtdeProdutos > 0)
                            {
                                // This is the same truncating integer division as in the YTD
                                // totals, for example 10 items over 4 orders gives 2.
                                produtosPorAtendimento = (qtdeProdutos / numeroAtendimentos);
                            }
                        }
                    }

                    // Todos os pedidos abortados/cancelados...
                    var pedidosAbortados = pedidos.Where(p => p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO).ToList();
                    if (pedidosAbortados != null)
                    {
                        if (pedidosAbortados.Count > 0)
                        {
                            numeroCancelamentos = pedidosAbortados.Count();

                            var valorTotalCancelamentosLista = pedidosAbortados.Sum(p => p.ValorTotal);
                            if (valorTotalCancelamentosLista.HasValue)
                            {
                                // Stays zero when there are no aborted or cancelled orders, so the
                                // JSON always carries a number.
                                valorTotalCancelamentos = valorTotalCancelamentosLista.Value;
                            }
                        }
                    }

                    // Ticket médio...
                    if (numeroAtendimentos > 0)
                    {
                        var valorTotalComTroca = pedidosSucesso.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO).Sum(p => p.ValorTotal);
                        var tempTM = (decimal)((valorTotalComTroca.HasValue ? valorTotalComTroca.Value : 0) / numeroAtendimentos);
                        // Banker's rounding to two places, as in the YTD totals.
                        valorTicketMedioAtendimentos = decimal.Round(tempTM, 2);
                    }
                }
            }

            totais.NumeroAtendimentos = numeroAtendimentos;
            totais.ValorTotalAtendimentos = valorTotalAtendimentos;
            totais.NumeroCancelamentos = numeroCancelamentos;
            totais.ValorTotalCancelamentos = valorTotalCancelamentos;
            totais.TicketMedioAtendimentos = valorTicketMedioAtendimentos;
            totais.ProdutosPorAtendimento = produtosPorAtendimento;

            return comm.CrossCutting.Json.Result(new
            {
                NumeroAtendimentos = totais.NumeroAtendimentos,
                ValorTotalAtendimentos = totais.ValorTotalAtendimentos,
                NumeroCancelamentos = totais.NumeroCancelamentos,
                ValorTotalCancelamentos = totais.ValorTotalCancelamentos,
                TicketMedioAtendimentos = totais.TicketMedioAtendimentos,
                ProdutosPorAtendimento = totais.ProdutosPorAtendimento
            });
        }

        /// <summary>
        /// Passing two default DateTime values makes dias 0 + 1 = 1 inside GetDateByPeriodo. That
        /// is above 0 and below 30, so the window is today minus 30 days through tomorrow, both at
        /// midnight.
        /// </summary>
        private List<Venda> Get30DiasPersonalizado(string codigoTerminal)
        {
            var find = GetDateByPeriodo("Últimos 30 dias", new DateTime(), new DateTime());
            return GetVendasPersonalizado(codigoTerminal, find.Item1, find.Item2);
        }

        /// <summary>
        /// Builds the 30-day served-versus-cancelled series from both orders and terminal sales.
        /// Afterwards it pads the front of the label list with one entry per past day.
        /// </summary>
        public ActionResult GetDataChartAtendimentosXCancelamentos30Dias(string codigoTerminal)
        {
            var listaDias = new List<string>();
            var listaAtendimentos = new List<int>();
            var listaCancelados = new List<int>();

            var totalPedidos = 0;
            var totalPedidosCancelados = 0;

            var find = GetDateByPeriodo("Últimos 30 dias", new DateTime(), new DateTime());
            // The window from GetDateByPeriodo runs from today minus 30 to tomorrow, so diasDif is
            // 31. That number drives the padding loop at the end.
            var diasDif = (find.Item2 - find.Item1).Days;

            codigoTerminal = IsTerminalVenda(codigoTerminal);

            var pedidos = Get30Dias(codigoTerminal);
            // Sales are fetched for the same window. GetVendasPersonalizado counts this span as 31
            // + 1 = 32 days, so it keeps the period name Personalizado unless its YTD test
            // matches.
            var vendas = GetVendasPersonalizado(codigoTerminal, find.Item1, find.Item2);
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // GetPedidos...
                    var pedidosPorDatas =
                      from p in pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO)
                      group p by new { p.DataCriacao.Value.Year, p.DataCriacao.Value.Month }
                      into g
                      orderby g.Key.Year, g.Key.Month
                      select new
                      {
                          Key = new { year = g.Key.Year, month = g.Key.Month },
                          Quantidade = g.Count()
                      };

                    // Sales are grouped by the full DtCriacao value, time of day included, so two
                    // sales at different times on the same date form separate groups. Ordering and
                    // the key fields both come from the group's first sale.
                    var vendasPorDatas =
                      from v in vendas
                      group v by v.DtCriacao into s
                      let o = s.First()
                      orderby o.DtCriacao
                      select new
                      {
                          // Day is carried in the key, but the loop below builds each label from
                          // year and month only, with the day set to 1.
                          Key = new { o.DtCriacao.Year, o.DtCriacao.Month, o.DtCriacao.Day },
                          Quantidade = s.Count()
                      };

                    // GetPedidosCancelados...
                    var pedidosCanceladosPorDatas =
                      from p in pedidos.Where(p => p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO)
                      group p by new { p.DataCriacao.Value.Year, p.DataCriacao.Value.Month }
                      into g
                      orderby g.Key.Year, g.Key.Month
                      select new
                      {
                          Key = new { year = g.Key.Year, month = g.Key.Month },
                          Quantidade = g.Count()
                      };

                    // Tabela -> Dias x N° Atendimentos (Vendas Finalizadas)...
                    if (pedidosPorDatas != null)
                    {
                        var registros = pedidosPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            // Labels here use dd/MM/yyyy but always day 01, so each order entry
                            // stands for a whole month.
                            var datetime = new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), 1);
                            listaDias.Add(datetime.ToString("dd/MM/yyyy"));
                            listaAtendimentos.Add(r.Quantidade.ToInt32());
                        });
                    }

                    // Tabela -> Dias x N° Atendimentos (Vendas Finalizadas)...
                    if (vendasPorDatas != null)
                    {
                        var registros = vendasPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            // Each sales group adds its own label and count, so the same
                            // first-of-month label can appear several times next to the order
                            // entries.
                            var datetime = new DateTime(r.Key.Year, r.Key.Month, 1);
                            listaDias.Add(datetime.ToString("dd/MM/yyyy"));
                            listaAtendimentos.Add(r.Quantidade);
                        });
                    }

                    // Tabela -> Dias x N° Cancelamentos (Vendas Canceladas/Abortadas)...
                    if (pedidosCanceladosPorDatas != null)
                    {
                        var registros = pedidosCanceladosPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            var datetime = new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), 1);

                            // Verificando se existe venda finalizada neste dia...
                            var posicao = listaDias.FindIndex(p => p == datetime.ToString("dd/MM/yyyy"));
                            if (posicao == -1)
                            {
                                // Se não existir, adicionando dia, total e divisão 0 para atendimentos...
                                posicao = listaDias.Count();
                                listaDias.Add(datetime.ToString("dd/MM/yyyy"));
                                listaAtendimentos.Add(0);
                            }

                            // Adicionando pedido cancelado...
                            listaCancelados.Add(r.Quantidade.ToInt32());

                            // Acertando a divisão 0 de atendimentos, caso não tenha o dia de venda registrado...
                            listaAtendimentos[posicao] = 0;
                        });
                    }

                    // As in the YTD chart, these are counts of month groups, not of orders.
                    totalPedidos = pedidosPorDatas.Count();

                    totalPedidosCancelados = pedidosCanceladosPorDatas.Count();
                }
            }

            // Inserting at index 0 each time leaves the oldest day first. With diasDif 31, i = 1
            // puts yesterday in front, and the last pass, i = 31, puts today minus 31 at the very
            // front. Each padded day gets a zero in Atendimentos; Cancelados gets no padding.
            for (var i = 1; i <= diasDif; i++)
            {
                listaDias.Insert(0, DateTime.Today.AddDays(-i).ToString("dd/MM/yyyy"));
                listaAtendimentos.Insert(0, 0);
            }

            return comm.CrossCutting.Json.Result(new
            {
                Dias = listaDias,
                Atendimentos = listaAtendimentos,
                Cancelados = listaCancelados,
                TotalPedidos = totalPedidos,
                TotalPedidosCancelados = totalPedidosCancelados
            });
        }

        /// <summary>
        /// Combines per-seller counts from orders with per-seller counts from terminal sales into
        /// the same label and count arrays, orders first.
        /// </summary>
        public ActionResult GetDataChartAtendimentosXVendedores30Dias(string codigoTerminal)
        {
            var labels = new List<string>();
            var data = new List<int>();

            var totalPedidos = 0;

            codigoTerminal = IsTerminalVenda(codigoTerminal);

            var pedidos = Get30Dias(codigoTerminal);
            // The range is DateTime.Now minus 30 days through now, time of day kept.
            // GetVendasPersonalizado counts it as 30 + 1 = 31 days.
            var vendas = GetVendasPersonalizado(codigoTerminal,
                DateTime.Now.AddDays(-30), DateTime.Now);
            if (pedidos != null || vendas.Any())
            {
                if (pedidos.Count > 0 || vendas.Any())
                {
                    // GetPedidos...
                    var pedidosPorVendedores =
                      from p in pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO)
                      group p by p.NomeUsuario into g
                      orderby g.Count() descending
                      select new
                      {
                          Key = g.Key,
                          Quantidade = g.Count()
                      };

                    // One terminal/operator pair per sale. Anonymous types with the same property
                    // names and types compare by value, so Contains below matches on the two
                    // codes.
                    var vendedores =
                  vendas.Select(v => new { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador }).ToList();

                    // Every sale's own pair is in vendedores, so the Contains test passes for each
                    // sale. Groups are keyed by terminal and operator code, ordered by both codes
                    // descending, and labelled with the first sale's VendedorNome, which is null
                    // when no operator record matched.
                    var vendasPorVendedores = from v in (from v in vendas where vendedores.Contains(new { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador }) select v)
                                              group v by new { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador } into s
                                              let vendedor = s.Key
                                              orderby vendedor.codTer descending, vendedor.codUsu descending
                                              select new
                                              {
                                                  Key = s.First().VendedorNome,
                                                  Quantidade = s.Count()
                                              };

                    // Tabela -> Vendedores x N° Atendimentos (Vendas Finalizadas)...
                    if (pedidosPorVendedores != null)
                    {
                        // Order-based sellers are added first, so they always sit before any
                        // sales-based entries in the two arrays.
                        var registros = pedidosPorVendedores.ToList();
                        registros.ForEach(r =>
                        {
                            labels.Add(r.Key);
                            data.Add(r.Quantidade.ToInt32());
                        });
                    }

                    // Tabela -> Vendedores x N° Atendimentos (Vendas Finalizadas)...
                    if (vendasPorVendedores != null)
                    {
                        // Sales groups are appended without checking existing labels, so a seller
                        // found in both sources appears twice.
                        var registros = vendasPorVendedores.ToList();
                        registros.ForEach(r =>
                        {
                            labels.Add(r.Key);
                            data.Add(r.Quantidade);
                        });
                    }

                    // The total is distinct order sellers plus distinct terminal/operator sales
                    // groups, so a seller present in both sources is counted twice.
                    totalPedidos = pedidosPorVendedores.Count();

                    totalPedidos += vendasPorVendedores.Count();
                }
            }

            return comm.CrossCutting.Json.Result(new
            {
                Vendedores = labels,
                Atendimentos = data,
                TotalPedidos = totalPedidos
            });
        }

        #endregion

        #region Funções de apoio

        /// <summary>
        /// Decides which terminal code the queries use. Terminal users always get their own
        /// CodigoTerminal. Operador users get the code mapped by IsVendedorVenda, or their own
        /// terminal when there is no mapping. Any other user gets the requested code, or an empty
        /// string when the request carries the sentinel string compared below.
        /// </summary>
        private string IsTerminalVenda(string codigoTerminal)
        {
            if (CurrentUser.UserType == "Terminal")
            {
                return CurrentUser.CodigoTerminal;
            }
            if (CurrentUser.UserType == "Operador")
            {
                // IsVendedorVenda filters on CurrentUser.UserId itself and does not read this
                // argument.
                var r = IsVendedorVenda(CurrentUser.UserId);
                if (!string.IsNullOrEmpty(r))
                {
                    return r;
                }
                // An operator without a mapping falls back to the terminal stored on their own
                // user record.
                return CurrentUser.CodigoTerminal;
            }

            if (codigoTerminal != "-1%23-1")
            {
                return codigoTerminal;
            }

            return "";
        }

        /// <summary>
        /// Looks up the current user's id among the pairs returned by
        /// comm.CrossCutting.List.VendedorOp and returns the Item2 of the first match. When the
        /// list is null or has no match it returns an empty string, which IsTerminalVenda reads as
        /// no mapping.
        /// </summary>
        private string IsVendedorVenda(string codigoOperador)
        {
            var lista = comm.CrossCutting.List.VendedorOp();
            if (lista != null)
            {
                var find = lista.Where(p => p.Item1 == CurrentUser.UserId).ToList();
                if (find.Count > 0)
                {
                    return find.FirstOrDefault().Item2;
                }
            }
            return "";
        }

        /// <summary>
        /// Turns a period name and optional dates into a start and end pair. Named periods are
        /// anchored on DateTime.Today at midnight. An unknown name, including Personalizado or
        /// null, returns de and ate unchanged.
        /// </summary>
        private Tuple<DateTime, DateTime> GetDateByPeriodo(string periodo, DateTime de, DateTime ate)
        {
            // This is an inclusive day count: equal dates give 0 + 1 = 1, and two default dates
            // also give 1.
            var dias = ((ate - de).TotalDays + 1).ToInt32();

            // Dia anterior gives yesterday as both start and end, and both of its branches return
            // the same pair.
            if (periodo == "Dia anterior")
            {
                if (dias > 0)
                {
                    return new Tuple<DateTime, DateTime>(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1));
                }
                return new Tuple<DateTime, DateTime>(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1));
            }

            // Hoje runs from today's midnight to tomorrow's midnight, whatever dates were
            // supplied.
            if (periodo == "Hoje")
            {
                if (dias > 0)
                {
                    return new Tuple<DateTime, DateTime>(DateTime.Today, DateTime.Today.AddDays(1));
                }
                return new Tuple<DateTime, DateTime>(DateTime.Today, DateTime.Today.AddDays(1));
            }

            // A caller's start date is kept only when the span reaches 7 days. Otherwise,
            // including when both dates are defaults, the window is today minus 7 through
            // tomorrow. The end is always tomorrow, never ate.
            if (periodo == "Últimos 7 dias")
            {
                if (dias > 0)
                {
                    if (dias < 7)
                    {
                        return new Tuple<DateTime, DateTime>(DateTime.Today.AddDays(-7), DateTime.Today.AddDays(1));
                    }
                    return new Tuple<DateTime, DateTime>(de, DateTime.Today.AddDays(1));
                }
                return new Tuple<DateTime, DateTime>(DateTime.Today.AddDays(-7), DateTime.Today.AddDays(1));
            }

            // Same rule with 30 days. For example, de 10 days before ate gives dias 11, which is
            // below 30, so the window becomes today minus 30 through tomorrow and de is ignored.
            if (periodo == "Últimos 30 dias")
            {
                if (dias > 0)
                {
                    if (dias < 30)
                    {
                        return new Tuple<DateTime, DateTime>(DateTime.Today.AddDays(-30), DateTime.Today.AddDays(1));
                    }
                    return new Tuple<DateTime, DateTime>(de, DateTime.Today.AddDays(1));
                }
                return new Tuple<DateTime, DateTime>(DateTime.Today.AddDays(-30), DateTime.Today.AddDays(1));
            }

            // YTD keeps the caller's range only when dias reaches de's day of the year. For
            // example, de on day 40 and ate 9 days later give dias 10, which is below 40, so the
            // window becomes January 1 of the current year through today.
            if (periodo == "YTD")
            {
                if (dias > 0)
                {
                    if (dias < de.DayOfYear)
                    {
                        return new Tuple<DateTime, DateTime>(new DateTime(DateTime.Now.Year, 1, 1), DateTime.Today);
                    }
                    return new Tuple<DateTime, DateTime>(de, ate);
                }
                return new Tuple<DateTime, DateTime>(new DateTime(DateTime.Now.Year, 1, 1), DateTime.Today);
            }

            return new Tuple<DateTime, DateTime>(de, ate);
        }

        /// <summary>
        /// Loads terminal sale totals through the PainelTerminal stored procedure and trims them to
        /// de through ate. The procedure receives only a terminal code and a period id, so the date
        /// span is first turned into a period name. One day or less becomes Dia Anterior, up to 7
        /// days Últimos 7 dias, up to 30 days Últimos 30 dias, and under 365 days possibly YTD;
        /// anything else stays Personalizado.
        /// </summary>
        private List<Venda> GetVendasPersonalizado(string codigoTerminal, DateTime de, DateTime ate)
        {
            var periodo = "Personalizado";

            // Equal dates give 1, so Dia Anterior. The 30-day window from GetDateByPeriodo gives
            // 31 + 1 = 32, so it stays Personalizado unless the YTD test below matches.
            var diasDif = ((ate - de).TotalDays + 1).ToInt32();
            if (diasDif > 0)
            {
                if (diasDif <= 1)
                {
                    // This capitalization is what ConvertStringPeriodoToDatetime.GetPeriodo
                    // receives. It is a different string from the Dia anterior tested in
                    // GetDateByPeriodo.
                    periodo = "Dia Anterior";
                }
                else if (diasDif <= 7)
                {
                    periodo = "Últimos 7 dias";
                }
                else if (diasDif <= 30)
                {
                    periodo = "Últimos 30 dias";
                }
                else if (diasDif < 365)
                {
                    // The && operator binds tighter than ||, so an end date on day 366 selects YTD
                    // on its own, whatever de is.
                    if (de.DayOfYear == 1 && ate.DayOfYear == 365 || ate.DayOfYear == 366)
                    {
                        periodo = "YTD";
                    }
                }
            }

            // The period name is mapped to the enum value that GetPeriodo returns, and that value
            // is cast to the integer id the procedure expects.
            var periodicidadeId = (int)ConvertStringPeriodoToDatetime.GetPeriodo(periodo);

            var totaisTerminal = new List<Venda>();

            // All work needing the connection stays inside the using block. The mapped list is
            // materialized with ToList before the connection is disposed.
            using (var conn = new SqlConnection(comm.CrossCutting.ConnectionString.GetStringFileWithAscii()))
            {
                // The operator list is loaded once per call and then searched for every returned
                // row to attach a seller name.
                var listaOperadorVenda = comm.CrossCutting.List.OperadorVenda();

                // The parameter names codTer and periodicidadeId must match the stored procedure's
                // own parameters.
                var helper = new StoredProcedureHelper(conn)
                    .AddParameter("codTer", codigoTerminal.ToInt32())
                    .AddParameter("periodicidadeId", periodicidadeId);

                // Rows whose TipoOperacao is Lavanderia are dropped. VendedorNome is the first
                // operator whose user code and terminal code both match the row, or null when none
                // does.
                totaisTerminal = helper.ExecuteDataTable(StoredProceduresConstants.PainelTerminal).
                    MyToList<jalriren.entities.TotaisTerminalModel>().
                    Where(p => p.TipoOperacao != "Lavanderia").Select(p => new Venda
                    {
                        CodigoTerminal = p.CodTer,
                        CodigoOperador = p.CodOpe,
                        DtCriacao = p.DataCriacao,
                        ValorTotal = p.Valor,
                        TipoOperacao = p.TipoOperacao,
                        VendedorNome = listaOperadorVenda.Where(o => o.CodigoUsuario == p.CodOpe && o.CodigoTerminal == p.CodTer).
                            Select(o => o.NomeUsuario).FirstOrDefault()
                    }).ToList();
            }

            IEnumerable<Venda> temp;
            // Both bounds are inclusive. Since DtCriacao carries a time of day, an ate at midnight
            // keeps only sales stamped exactly at that instant on its date.
            temp = from t in totaisTerminal where t.DtCriacao >= de && t.DtCriacao <= ate select t;
            return temp.ToList();
        }

        /// <summary>
        /// Forwards the already resolved terminal code and dates unchanged to PedidosController.
        /// </summary>
        private List<Pedido> GetPersonalizado(string codigoTerminal, DateTime de, DateTime ate)
        {
            var pedidosController = new PedidosController();
            return pedidosController.GetPedidosPersonalizado(codigoTerminal, de, ate);
        }

        /// <summary>
        /// The window is resolved through GetDateByPeriodo before anything else, so a named period
        /// overrides dtInicio and dtFim. Missing dates become DateTime.MinValue through
        /// GetValueOrDefault. Named periods then fall back to their defaults, while an unknown name
        /// keeps MinValue for both ends.
        /// </summary>
        public ActionResult GetTotaisPersonalizado(string codigoTerminal, string periodo, DateTime? dtInicio, DateTime? dtFim)
        {
            var temp = GetDateByPeriodo(periodo, dtInicio.GetValueOrDefault(), dtFim.GetValueOrDefault());
            dtInicio = temp.Item1;
            dtFim = temp.Item2;

            var totais = new TotalResponse();

            var numeroAtendimentos = 0;
            var valorTotalAtendimentos = 0m;
            var numeroCancelamentos = 0;
            var valorTotalCancelamentos = 0m;
            var valorTicketMedioAtendimentos = 0m;
            var produtosPorAtendimento = 0;

            // This runs after the window is resolved but before the fetch, so the period logic
            // never depends on the user's type.
            codigoTerminal = IsTerminalVenda(codigoTerminal);

            var pedidos = GetPersonalizado(codigoTerminal, dtInicio.GetValueOrDefault(), dtFim.GetValueOrDefault());
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // Todos os pedidos realizados com sucesso...
                    var pedidosSucesso = pedidos.Where(p => p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO).ToList();
                    if (pedidosSucesso != null)
                    {
                        if (pedidosSucesso.Count > 0)
                        {
                            numeroAtendimentos = pedidosSucesso.Count();

                            // Same status rules as the other totals: the three served statuses are
                            // counted, but only FINALIZADO adds value.
                            var valorTotalVendas = pedidosSucesso.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO).Sum(p => p.ValorTotal);
                            if (valorTotalVendas.HasValue)
                            {
                                valorTotalAtendimentos = valorTotalVendas.Value;
                            }

                            // Quantidade de produtos por atendimento...
                            var qtdeProdutos = pedidosSucesso.Select(p => p.ItensPedido.Where(i => i.ProdutoTipoId != (int)ProdutoTipoEnum.MetaTroca)).Select(p => p.Sum(b => b.Qtde))
                                .Sum();
                            if (qtdeProdutos > 0)
                            {
                                // Truncating integer division, as in the other totals.
                                produtosPorAtendimento = (qtdeProdutos / numeroAtendimentos);
                            }
                        }
                    }

                    // Todos os pedidos abortados/cancelados...
                    var pedidosAbortados = pedidos.Where(p => p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO).ToList();
                    if (pedidosAbortados != null)
                    {
                        if (pedidosAbortados.Count > 0)
                        {
                            numeroCancelamentos = pedidosAbortados.Count();

                            var valorTotalCancelamentosLista = pedidosAbortados.Sum(p => p.ValorTotal);
                            if (valorTotalCancelamentosLista.HasValue)
                            {
                                valorTotalCancelamentos = valorTotalCancelamentosLista.Value;
                            }
                        }
                    }

                    // Ticket médio...
                    if (numeroAtendimentos > 0)
                    {
                        // The average ticket again divides finalized value by all served orders
                        // and is rounded with banker's rounding to two places.
                        var valorTotalComTroca = pedidosSucesso.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO).Sum(p => p.ValorTotal);
                        var tempTM = (decimal)((valorTotalComTroca.HasValue ? valorTotalComTroca.Value : 0) / numeroAtendimentos);
                        valorTicketMedioAtendimentos = decimal.Round(tempTM, 2);
                    }
                }
            }

            totais.NumeroAtendimentos = numeroAtendimentos;
            totais.ValorTotalAtendimentos = valorTotalAtendimentos;
            totais.NumeroCancelamentos = numeroCancelamentos;
            totais.ValorTotalCancelamentos = valorTotalCancelamentos;
            totais.TicketMedioAtendimentos = valorTicketMedioAtendimentos;
            totais.ProdutosPorAtendimento = produtosPorAtendimento;

            return comm.CrossCutting.Json.Result(new
            {
                NumeroAtendimentos = totais.NumeroAtendimentos,
                ValorTotalAtendimentos = totais.ValorTotalAtendimentos,
                NumeroCancelamentos = totais.NumeroCancelamentos,
                ValorTotalCancelamentos = totais.ValorTotalCancelamentos,
                TicketMedioAtendimentos = totais.TicketMedioAtendimentos,
                ProdutosPorAtendimento = totais.ProdutosPorAtendimento
            });
        }

        /// <summary>
        /// Uses daily buckets when the span is a single day and monthly buckets otherwise, with
        /// labels in dd/MM/yyyy or MMMyyyy to match. Missing dates default to DateTime.Now, so when
        /// both are absent the span counts as one day. The dates are not passed through
        /// GetDateByPeriodo here.
        /// </summary>
        public ActionResult GetDataChartAtendimentosXCancelamentosPersonalizado(string codigoTerminal, string periodo, DateTime? dtInicio, DateTime? dtFim)
        {
            var listaDias = new List<string>();
            var listaAtendimentos = new List<int>();
            var listaCancelados = new List<int>();

            var totalPedidos = 0;
            var totalPedidosCancelados = 0;

            if (dtInicio == null) dtInicio = DateTime.Now;
            if (dtFim == null) dtFim = DateTime.Now;

            // Must be computed before the queries, because it selects both the grouping shape and
            // the label format used in the rest of the method.
            var periodoIsDiaUnico = PeriodoDiaUnico(periodo, dtInicio.GetValueOrDefault(), dtFim.GetValueOrDefault());

            codigoTerminal = IsTerminalVenda(codigoTerminal);

            var pedidos = GetPersonalizado(codigoTerminal, dtInicio.GetValueOrDefault(), dtFim.GetValueOrDefault());
            if (pedidos != null)
            {
                if (pedidos.Count > 0)
                {
                    // GetPedidos...
                    var pedidosPorDatas = periodoIsDiaUnico ?
                        from p in pedidos.Where(p => (p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO)
                        && p.DataCriacao.Value >= dtInicio && p.DataCriacao.Value <= dtFim)
                                              group p by new { p.DataCriacao.Value.Year, p.DataCriacao.Value.Month, p.DataCriacao.Value.Day }
                          into g
                                              orderby g.Key.Year, g.Key.Month, g.Key.Day
                                              select new
                                              {
                                                  // Daily keys carry the real day. The monthly branch
                                                  // below fixes day at 1 so that both branches project
                                                  // the same anonymous shape and the conditional
                                                  // expression has a single type. Only the daily
                                                  // branch also limits orders to dtInicio through
                                                  // dtFim; the monthly branch keeps every order the
                                                  // fetch returned.
                                                  Key = new { year = g.Key.Year, month = g.Key.Month, day = g.Key.Day },
                                                  Quantidade = g.Count()
                                              }
                        : from p in pedidos.Where(p =>
                        (p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO))
                                              group p by new { p.DataCriacao.Value.Year, p.DataCriacao.Value.Month } into g
                                              orderby g.Key.Year, g.Key.Month
                                              select new
                                              {
                                                  // day = 1 keeps the key shape identical to the daily
                                                  // branch's key.
                                                  Key = new { year = g.Key.Year, month = g.Key.Month, day = 1 },
                                                  Quantidade = g.Count()
                                              };

                    // GetPedidosCancelados...
                    var pedidosCanceladosPorDatas = periodoIsDiaUnico ?
                        from p in pedidos.Where(p => (p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO) && p.DataCriacao.Value >= dtInicio && p.DataCriacao.Value <= dtFim)
                                                    group p by new { p.DataCriacao.Value.Year, p.DataCriacao.Value.Month, p.DataCriacao.Value.Day }
                          into g
                                                    orderby g.Key.Year, g.Key.Month, g.Key.Day
                                                    select new
                                                    {
                                                        // The cancelled series uses the same daily and
                                                        // monthly split, with the same extra date filter
                                                        // only in the daily branch.
                                                        Key = new { year = g.Key.Year, month = g.Key.Month, day = g.Key.Day },
                                                        Quantidade = g.Count()
                                                    }
                        : from p in pedidos.Where(p => p.Status == StatusPedido.ABORTADO || p.Status == StatusPedido.CANCELADO)
                                                    group p by new { p.DataCriacao.Value.Year, p.DataCriacao.Value.Month } into g
                                                    orderby g.Key.Year, g.Key.Month
                                                    select new
                                                    {
                                                        Key = new { year = g.Key.Year, month = g.Key.Month, day = 1 },
                                                        Quantidade = g.Count()
                                                    };

                    // Tabela -> Dias x N° Atendimentos (Vendas Finalizadas)...
                    if (pedidosPorDatas != null)
                    {
                        var registros = pedidosPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            // In monthly mode every date is pinned to the first of its month, so
                            // the label identifies the month alone.
                            var datetime = periodoIsDiaUnico
                                ? new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), r.Key.day)
                                : new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), 1);
                            // The format follows the bucket size, so the cancelled series below
                            // must use the same choice to find a matching label.
                            listaDias.Add(datetime.ToString(periodoIsDiaUnico ? "dd/MM/yyyy" : "MMMyyyy"));
                            listaAtendimentos.Add(r.Quantidade.ToInt32());
                        });
                    }

                    // Tabela -> Dias x N° Cancelamentos (Vendas Canceladas/Abortadas)...
                    if (pedidosCanceladosPorDatas != null)
                    {
                        var registros = pedidosCanceladosPorDatas.ToList();
                        registros.ForEach(r =>
                        {
                            var datetime = periodoIsDiaUnico
                                ? new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), r.Key.day)
                                : new DateTime(r.Key.year.ToInt32(), r.Key.month.ToInt32(), 1);

                            // Verificando se existe venda finalizada neste dia...
                            var posicao = listaDias.FindIndex(p => p == datetime.ToString(periodoIsDiaUnico ? "dd/MM/yyyy" : "MMMyyyy"));
                            // When a cancelled bucket has no served entry with the same label, its
                            // label is appended after the existing ones.
                            if (posicao == -1)
                            {
                                // Se não existir, adicionando dia, total e divisão 0 para atendimentos...
                                posicao = listaDias.Count();
                                listaDias.Add(datetime.ToString(periodoIsDiaUnico ? "dd/MM/yyyy" : "MMMyyyy"));
                                listaAtendimentos.Add(0);
                            }

                            // Adicionando pedido cancelado...
                            listaCancelados.Add(r.Quantidade.ToInt32());

                            // Acertando a divisão 0 de atendimentos, caso não tenha o dia de venda registrado...
                            listaAtendimentos[posicao] = 0;
                        });
                    }

                    // As elsewhere, these totals count buckets, days or months, not orders.
                    totalPedidos = pedidosPorDatas.Count();

                    totalPedidosCancelados = pedidosCanceladosPorDatas.Count();
                }
            }

            return comm.CrossCutting.Json.Result(new
            {
                Dias = listaDias,
                Atendimentos = listaAtendimentos,
                Cancelados = listaCancelados,
                TotalPedidos = totalPedidos,
                TotalPedidosCancelados = totalPedidosCancelados
            });
        }

        /// <summary>
        /// True when the inclusive day count is at most 1. Equal dates give 1, so true; dates two
        /// days apart give 3, so false. The periodo argument is never read.
        /// </summary>
        private static bool PeriodoDiaUnico(string periodo, DateTime de, DateTime ate)
        {
            var dias = ((ate - de).TotalDays + 1).ToInt32();
            return dias <= 1;
        }

        /// <summary>
        /// Counts served work per seller for a chosen period, merging order sellers with terminal
        /// sales groups. Missing dates default to the 30 days up to now.
        /// </summary>
        public ActionResult GetDataChartAtendimentosXVendedoresPersonalizado(string codigoTerminal, string periodo, DateTime? dtInicio, DateTime? dtFim)
        {
            var labels = new List<string>();
            var data = new List<int>();

            var totalPedidos = 0;

            if (dtInicio == null) dtInicio = DateTime.Now.AddDays(-30);
            if (dtFim == null) dtFim = DateTime.Now;

            // Resolved before both fetches so that orders and sales cover the same terminal.
            codigoTerminal = IsTerminalVenda(codigoTerminal);

            var pedidos = GetPersonalizado(codigoTerminal, dtInicio.GetValueOrDefault(), dtFim.GetValueOrDefault());
            var vendas = GetVendasPersonalizado(codigoTerminal, dtInicio.GetValueOrDefault(), dtFim.GetValueOrDefault());
            if (pedidos != null || vendas.Any())
            {
                if (pedidos.Count > 0 || vendas.Any())
                {
                    IEnumerable<Pedido> pedidosFiltrados;
                    var dtini = dtInicio.GetValueOrDefault();
                    // dtini and dtfim feed the calendar-year test below. Because of operator
                    // precedence, dtfim on day 366 is enough on its own to pass it, and periodo
                    // embalagem also takes that branch.
                    var dtfim = dtFim.GetValueOrDefault();

                    // GetPedidos...
                    if ((dtini.DayOfYear == 1 && dtfim.DayOfYear == 365 || dtfim.DayOfYear == 366) || periodo == "embalagem")
                    {
                        // This branch ignores the dates and keeps every status except ABERTO and
                        // ORCAMENTO, aborted and cancelled orders included.
                        pedidosFiltrados = pedidos.Where(p => p.Status != StatusPedido.ABERTO && p.Status != StatusPedido.ORCAMENTO);
                    }
                    else
                    {
                        // Comparing a nullable DataCriacao with the dates is false when it is
                        // null, so orders without a creation date are left out here.
                        pedidosFiltrados = pedidos.Where(p => (p.Status == StatusPedido.FINALIZADO || p.Status == StatusPedido.ABERTO || p.Status == StatusPedido.ORCAMENTO) && p.DataCriacao >= dtInicio && p.DataCriacao <= dtFim);
                    }

                    // Sorting comes before grouping, and LINQ to Objects GroupBy keeps the order
                    // in which keys first appear, so seller groups come out by NomeUsuario
                    // descending.
                    var pedidosPorVendedores =
                      from p in pedidosFiltrados
                      orderby p.NomeUsuario descending
                      group p by p.NomeUsuario into g
                      select new
                      {
                          Key = g.Key,
                          Quantidade = g.Count()
                      };

                    // One terminal/operator pair per sale, compared by value through the anonymous
                    // type. Each sale matches its own pair.
                    var vendedores = vendas.Select(v => new { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador }).ToList();

                    IEnumerable<Venda> qtb;
                    // The same test as for orders: a calendar-year span or embalagem skips the
                    // date filter on sales, while any other period keeps sales within dtInicio
                    // through dtFim.
                    if ((dtini.DayOfYear == 1 && dtfim.DayOfYear == 365 || dtfim.DayOfYear == 366) || periodo == "embalagem")
                        qtb = from v in (from v in vendas where vendedores.Contains(new
                        { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador }) select v)
                              orderby v.VendedorNome descending
                              select v;
                    else
                        qtb = from v in (from v in vendas where vendedores.Contains(new
                        { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador }) select v)
                              where v.DtCriacao >= dtInicio && v.DtCriacao <= dtFim
                              orderby v.VendedorNome descending
                              select v;

                    // Groups keep qtb's order, so they appear by VendedorNome descending. Each
                    // group is labelled with its first sale's name, which may be null.
                    var vendasPorVendedores = from v in qtb
                                              group v by new { codTer = v.CodigoTerminal, codUsu = v.CodigoOperador } into s
                                              select new
                                              {
                                                  Key = s.First().VendedorNome,
                                                  Quantidade = s.Count()
                                              };

                    // Tabela -> Vendedores x N° Atendimentos (Vendas Finalizadas)...
                    if (pedidosPorVendedores != null)
                    {
                        var registros = pedidosPorVendedores.ToList();
                        registros.ForEach(r =>
                        {
                            labels.Add(r.Key);
                            data.Add(r.Quantidade.ToInt32());
                        });
                    }

                    // Tabela -> Vendedores x N° Atendimentos (Vendas Finalizadas)...
                    if (vendasPorVendedores != null)
                    {
                        var registros = vendasPorVendedores.ToList();
                        registros.ForEach(r =>
                        {
                            // A sales group is skipped when its name already appears as a label,
                            // whether from orders or from an earlier sales group. That seller
                            // keeps only the first count, and names are compared as exact strings.
                            if (labels.FindIndex(p => p == r.Key) == -1)
                            {
                                labels.Add(r.Key);
                                data.Add(r.Quantidade);
                            }
                        });
                    }

                    // The total adds every sales group, including the ones skipped above, so it
                    // can exceed the number of labels returned.
                    totalPedidos = pedidosPorVendedores.Count();

                    totalPedidos += vendasPorVendedores.Count();
                }
            }

            return comm.CrossCutting.Json.Result(new
            {
                Vendedores = labels,
                Atendimentos = data,
                TotalPedidos = totalPedidos
            });
        }

        #endregion
    }
}
