/*
 * Tests the DashboardController and OMNIDashboardController actions. Each Theory runs twice: once
 * on a libvloja store (nativo false) and once on a nativedata store (nativo true). OpenStore
 * writes the same four orders into whichever schema is open and signs in user V01.
 * AssertTotaisDeHoje holds the expected totals of today's three orders, and the year-to-date,
 * last-30-days and one-day period tests all check against it. Json reads both result shapes the
 * actions return: JSON text in a ContentResult, or an object in a JsonResult.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.biz;
using jalriren.data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs of the Dashboard (year to date, last 30 days, chosen period) and the
    /// OMNIDashboard (omnichannel order totals), called through the controller actions on the
    /// store's orders: served (finished or open), cancelled, and one a year old.
    /// </summary>
    public class AppDashboardJobTests
    {
        /// <summary>
        /// The controller gets empty route data and the current context, so it sees the user that
        /// OpenStore set.
        /// </summary>
        static T Controller<T>() where T : Controller, new()
        {
            var controller = new T();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        /// <summary>
        /// A ContentResult is parsed as JSON text and any other result is cast to JsonResult, so
        /// both shapes end up as a JToken; any other result type throws.
        /// </summary>
        static JToken Json(ActionResult result)
        {
            if (result is ContentResult content)
                return JToken.Parse(content.Content);
            return JToken.FromObject(((JsonResult)result).Data);
        }

        /// <summary>Today at 10:30: finished 100, open 40, cancelled 30 (seller ANA); a year ago: finished 500.</summary>
        static void OpenStore(bool nativo)
        {
            // nativo picks the nativedata schema (true) or the libvloja schema (false); the two
            // branches below write the same orders in each.
            var manager = Interface.CreateManager(StoreContext.Open(nativo));
            // Today's orders are dated 10:30 rather than midnight, so a one-day range has to cover
            // whole days to find them. The old order is one year back, which keeps it out of this
            // year and out of the last 30 days. The text format is the one the SQL literals below
            // use.
            string hoje = DateTime.Today.AddHours(10.5).ToString("yyyy-MM-dd HH:mm:ss.fff"), antigo = DateTime.Today.AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (nativo)
            {
                // On nativedata the store code is read from the config and not seeded, and no
                // RecreateConfig follows in this branch.
                var loja = manager.Config.CodLoja;
                // Fixed IDs link the rows: the store's Object row to its BusinessUnit, and the
                // seller's Object row (code V01) to its Contact name and its Seller record in that
                // unit.
                manager.SqlExecute($@"insert into [Object] (ID, Code, Name) values ('00000000-0000-0000-0000-0000000000b1', '{loja}', 'LOJA TESTE'), ('00000000-0000-0000-0000-0000000000a1', 'V01', 'ANA');
                    insert into BusinessUnit (ID) values ('00000000-0000-0000-0000-0000000000b1');
                    insert into Contact (ID, FullName) values ('00000000-0000-0000-0000-0000000000a1', 'ANA LIMA');
                    insert into Seller (ID, BusinessUnitID, Active, AllowsConfiguration) values ('00000000-0000-0000-0000-0000000000a1', '00000000-0000-0000-0000-0000000000b1', 1, 0)");
                // Going by the summary above, Status 1 marks the finished orders (100 and the old
                // 500), 0 the open one (40) and 2 the cancelled one (30).
                manager.SqlExecute($@"insert into CPedidoVarejo (ID, Codigo, [Filial.CodigoLoja], Emissao, Status, ValorTotal) values
                    (newid(), 1, '{loja}', '{hoje}', 1, 100), (newid(), 2, '{loja}', '{hoje}', 0, 40), (newid(), 3, '{loja}', '{hoje}', 2, 30), (newid(), 4, '{loja}', '{antigo}', 1, 500)");
            }
            else
            {
                manager.SqlExecute("delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '000001')");
                manager.SqlExecute("insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA TESTE')");
                manager.SqlExecute("insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V01', 'ANA', 'ANA LIMA', '000001')");
                // Here the same states come from flags: order 2 is still being keyed
                // (DIGITACAO_ENCERRADA 0), and order 3 is cancelled (CANCELADO 1).
                manager.SqlExecute($@"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, VENDEDOR, DATA, VALOR_TOTAL, CANCELADO, SUSPENSO, DIGITACAO_ENCERRADA) values
                    (1, '000001', 'V01', '{hoje}', 100, 0, 0, 1), (2, '000001', 'V01', '{hoje}', 40, 0, 0, 0), (3, '000001', 'V01', '{hoje}', 30, 1, 0, 1), (4, '000001', 'V01', '{antigo}', 500, 0, 0, 1)");
                // The config is rebuilt after the store parameter is written, so it points at
                // store 000001.
                manager.RecreateConfig();
            }
            // The signed-in identity is V01, the seller's code in both schemas.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("V01"), new string[0]);
        }

        /// <summary>
        /// The open order of 40 counts as served but adds nothing to the served value, and the
        /// cancelled order of 30 is kept apart; so the ticket is 100 divided by 2 served orders.
        /// </summary>
        static void AssertTotaisDeHoje(JToken totais)
        {
            Assert.Equal(2, (int)totais["NumeroAtendimentos"]);          // finished + open
            Assert.Equal(100m, (decimal)totais["ValorTotalAtendimentos"]); // finished only
            Assert.Equal(1, (int)totais["NumeroCancelamentos"]);
            Assert.Equal(30m, (decimal)totais["ValorTotalCancelamentos"]);
            Assert.Equal(50m, (decimal)totais["TicketMedioAtendimentos"]); // 100 over the 2 served
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Dashboard_YearToDate_TotalsChartsAndSellersOfThisYearsOrders(bool nativo)
        {
            OpenStore(nativo);
            var dashboard = Controller<DashboardController>();

            AssertTotaisDeHoje(Json(dashboard.GetTotaisYTD()));
            var chart = Json(dashboard.GetDataChartAtendimentosXCancelamentosYTD());
            // The year-to-date chart has one bucket per month, labelled with today's MMMyyyy text
            // under the current culture; only today's orders fall in it, so there is one bucket.
            Assert.Equal(DateTime.Today.ToString("MMMyyyy"), (string)chart["Dias"].Single());
            Assert.Equal(1, (int)chart["Cancelados"].Single());
            // The sellers chart is checked on libvloja only; there, seller V01 appears by nickname
            // with two served orders, the finished one and the open one.
            if (!nativo)
            {
                var vendedores = Json(dashboard.GetDataChartAtendimentosXVendedoresYTD());
                Assert.Equal("ANA", (string)vendedores["Vendedores"].Single());
                Assert.Equal(2, (int)vendedores["Atendimentos"].Single());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Dashboard_Last30Days_TotalsOfAllTerminals(bool nativo)
        {
            OpenStore(nativo);
            // The same totals as today's are expected for the last 30 days, because the only other
            // order is a year old; the filter string is the same one the period tests use.
            AssertTotaisDeHoje(Json(Controller<DashboardController>().GetTotais30Dias("-1%23-1")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Dashboard_ChosenPeriod_TakesWholeDaysFromFirstToLast(bool nativo)
        {
            OpenStore(nativo);
            var dashboard = Controller<DashboardController>();

            // One day, today: the day's orders whatever their hour.
            AssertTotaisDeHoje(Json(dashboard.GetTotaisPersonalizado("-1%23-1", "Personalizado", DateTime.Today, DateTime.Today)));
            // A week: one bar per month.
            var chart = Json(dashboard.GetDataChartAtendimentosXCancelamentosPersonalizado("-1%23-1", "Personalizado", DateTime.Today.AddDays(-7), DateTime.Today));
            Assert.Equal(DateTime.Today.ToString("MMMyyyy"), (string)chart["Dias"].Single());

            // From a year ago to yesterday: only the old order.
            var antigo = Json(dashboard.GetTotaisPersonalizado("-1%23-1", "Personalizado", DateTime.Today.AddYears(-1), DateTime.Today.AddDays(-1)));
            Assert.Equal(1, (int)antigo["NumeroAtendimentos"]);
            Assert.Equal(500m, (decimal)antigo["ValorTotalAtendimentos"]);
            Assert.Equal(0, (int)antigo["NumeroCancelamentos"]);
        }

        [Fact]
        public void OMNIDashboard_TotalsTheOmnichannelOrdersByKindAndStatus()
        {
            // The omnichannel dashboard is tested on libvloja only.
            OpenStore(false);
            // A second manager, built from the current HTTP context, adds two more orders after
            // OpenStore.
            var manager = Interface.CreateManager(HttpContext.Current);
            // Two orders dated now: ECOM-10 is imported (IMPORTADOOMNI 1), finished, worth 80;
            // LOJA-11 is not imported, cancelled, worth 20.
            manager.SqlExecute(@"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, PEDIDO_OMNI, IMPORTADOOMNI, DATA, VALOR_TOTAL, CANCELADO, SUSPENSO, DIGITACAO_ENCERRADA) values
                (10, '000001', 'ECOM-10', 1, getdate(), 80, 0, 0, 1), (11, '000001', 'LOJA-11', 0, getdate(), 20, 1, 0, 1)");
            var controller = Controller<OMNIDashboardController>();

            var totais = Json(controller.GetTotais())["data"];
            // Both totals count only these two orders, which carry a PEDIDO_OMNI value: 2 orders
            // worth 80 + 20 = 100, including the cancelled one. One of them is e-commerce, and
            // that one is finished.
            Assert.Equal(2, (int)totais["totalPedido"]);
            Assert.Equal(1, (int)totais["totalPedidoEcommerce"]);
            Assert.Equal(100m, (decimal)totais["totalValorPedido"]);
            Assert.Equal(1, (int)totais["totalPedidoCanceladoPrevenda"]);
            Assert.Equal(1, (int)totais["totalPedidoFinalizadoEcommerce"]);

            var percentual = Json(controller.GetDataChartPercentualVendasOMNI())["data"];
            // The two shares are 50 and 50, which matches one order of each kind rather than the
            // 80 and 20 values.
            Assert.Equal(new[] { 50m, 50m }, percentual["dataVendas"].Select(v => (decimal)v["Valor"]));
            Assert.True((bool)Json(controller.GetChartRetiradosLocalXOutrasLojas())["data"]["isValid"]);
        }
    }
}
