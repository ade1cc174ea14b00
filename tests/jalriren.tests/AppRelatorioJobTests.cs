/*
 * Drives the report screen's controller actions over a seeded fixed one-month range and checks
 * totals, rankings, filters and file exports. OpenLibvloja seeds one store with two sellers, V01 a
 * manager and V02, signs in as V01, runs any extra SQL and rebuilds the config. The Vendas set
 * adds two tickets, their payments, card acquirers and products, and most tests assert on sums
 * traced from those rows. OpenNativo seeds the system's own database, replacing "@loja" in each
 * statement with the store code read from its config. The licence test sets the licence type in
 * the session before calling each screen action.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.biz;
using jalriren.biz.Cacheable;
using jalriren.data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs of the Relatorio screens (reports): payments by type and card acquirer, sales and
    /// seller ranking, top products, product lines, sales evolution, consolidated by seller, till
    /// summary and contingency invoices with their CSV/Excel downloads, called through the
    /// controller actions; and the licence-type gate of three of its screens.
    /// </summary>
    public class AppRelatorioJobTests
    {
        const string Loja = "000001";
        /// <summary>
        /// One month that holds every seeded sale, order and note. Rows outside it would not be
        /// counted.
        /// </summary>
        static readonly DateTime De = new DateTime(2026, 12, 1), Ate = new DateTime(2026, 12, 31);

        static RelatorioController OpenLibvloja(params string[] extraSql)
        {
            // The store, branch and both sellers are inserted before the user is set and before
            // extraSql runs, so extraSql can refer to them.
            var manager = Interface.CreateManager(StoreContext.Open(false));
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute($"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL, GERENTE) values ('V01', 'ANA', 'ANA LIMA', '{Loja}', 1), ('V02', 'BIA', 'BIA REIS', '{Loja}', 0)");
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("V01"), new string[0]);
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            // The config is rebuilt after extraSql, so parameters passed in, such as
            // VendedorVenda, take effect.
            manager.RecreateConfig();
            var controller = new RelatorioController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        static JToken Json(ActionResult result)
        {
            // Unlike the product tests, these actions return objects rather than JSON text, so
            // FromObject is always used.
            return JToken.FromObject(((JsonResult)result).Data);
        }

        // Two sales of December: T1 by ANA (2 x 50, paid 60 cash + 40 card), T2 by BIA (1 x 50, card).
        static readonly string[] Vendas =
        {
            "insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('" + Loja + "', '001')",
            "insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA, DATA_DIGITACAO, OPERADOR, TERMINAL, VALOR_TIKET, VALOR_PAGO, QTDE_TOTAL, LANCAMENTO_CAIXA) values " +
            $"('{Loja}', 'T1', '2026-12-10 00:00:00.000', '2026-12-10 00:00:00.000', 'V01', '001', 100, 100, 2, 'L1'), ('{Loja}', 'T2', '2026-12-11 00:00:00.000', '2026-12-11 00:00:00.000', 'V02', '001', 50, 50, 1, 'L2')",
            "insert into LOJA_VENDA_PRODUTO (CODIGO_FILIAL, TICKET, DATA_VENDA, ID_VENDEDOR, ITEM, PRODUTO, QTDE, PRECO_LIQUIDO, CANCELADO, COR_PRODUTO) values " +
            $"('{Loja}', 'T1', '2026-12-10 00:00:00.000', '1', '1', 'P1', 2, 50, 0, 1), ('{Loja}', 'T2', '2026-12-11 00:00:00.000', '1', '1', 'P2', 1, 50, 0, 1)",
            "insert into LOJA_VENDA_VENDEDORES (CODIGO_FILIAL, TICKET, DATA_VENDA, ID_VENDEDOR, VENDEDOR) values " +
            $"('{Loja}', 'T1', '2026-12-10 00:00:00.000', '1', 'V01'), ('{Loja}', 'T2', '2026-12-11 00:00:00.000', '1', 'V02')",
            "insert into LOJA_VENDA_PGTO (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, TOTAL_VENDA) values " +
            $"('{Loja}', '001', 'L1', 100), ('{Loja}', '001', 'L2', 50)",
            "insert into LOJA_VENDA_PARCELAS (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, PARCELA, TIPO_PGTO, VALOR, VALOR_CANCELADO, CODIGO_ADMINISTRADORA) values " +
            $"('{Loja}', '001', 'L1', '01', 'D', 60, 0, null), ('{Loja}', '001', 'L1', '02', 'A', 40, 0, '01'), ('{Loja}', '001', 'L2', '01', 'A', 50, 0, '02')",
            "insert into TIPOS_PGTO (TIPO_PGTO, DESC_TIPO_PGTO, TIPO_A_VISTA) values ('D', 'DINHEIRO', 1), ('A', 'CARTAO DE CREDITO', 0)",
            "insert into ADMINISTRADORAS_CARTAO (CODIGO_ADMINISTRADORA, ADMINISTRADORA) values ('01', 'VISA'), ('02', 'MASTER')",
            "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, LINHA) values ('P1', 'CAMISA', 'VERAO'), ('P2', 'CALCA', 'INVERNO')",
            "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO) values ('P1', 1, 'AZUL'), ('P2', 1, 'AZUL')",
        };

        [Fact]
        public void Pagamentos_TotalsByTypeAndByCardAcquirer()
        {
            // Vendas holds three payment rows: 60 cash and 40 card on L1, and 50 card on L2.
            var controller = OpenLibvloja(Vendas);

            var lista = Json(controller.GetPagamentos(emissaoDe: De, emissaoAte: Ate));
            // One row per payment line, so the count is 3, not the 2 tickets.
            Assert.Equal(3, (int)lista["Count"]);

            var porTipo = Json(controller.ChartTicketByTipoPagamento(emissaoDe: De, emissaoAte: Ate));
            // Cash is 60, cards are 40 + 50 = 90, and the cash share is 60 / 150 = 40 percent.
            Assert.Equal(60m, (decimal)porTipo["TotalDinheiros"]);
            Assert.Equal(90m, (decimal)porTipo["TotalCartoes"]);
            Assert.Equal(40m, (decimal)porTipo["TotalPorcentagemDinheiro"]);

            var porAdm = Json(controller.ChartTicketByAdministradoraCartao(emissaoDe: De, emissaoAte: Ate));
            // Only the two card rows carry an acquirer, so the cash row adds no name.
            Assert.Equal(new[] { "MASTER", "VISA" }, porAdm["Results"].Select(r => ((string)r["admCartao"]).Trim()));

            var cartao = Json(controller.GetPagamentosCartao(emissaoDe: De, emissaoAte: Ate));
            Assert.Equal(60m, (decimal)cartao["dinheiro"]);
            Assert.Equal(90m, (decimal)cartao["cartao"]);
            // No ticket here counts as multiple, so that total is 0.
            Assert.Equal(0m, (decimal)cartao["multiplo"]);
        }

        [Fact]
        public void Vendas_ListsTheSalesAndRanksTheSellers()
        {
            var controller = OpenLibvloja(Vendas);

            var vendas = Json(controller.GetVendas(emissaoDe: De, emissaoAte: Ate));
            // Two tickets, T1 and T2.
            Assert.Equal(2, (int)vendas["Count"]);

            var ranking = Json(controller.GetTopNVendedores(1, emissaoDe: De, emissaoAte: Ate));
            // With N = 1 only the top seller comes back. V01 leads with T1's 100 against V02's 50.
            Assert.Equal(100m, (decimal)ranking["Results"]["V01"]["total"]);

            var porVendedor = Json(controller.ChartTicketByVendedor(emissaoDe: De, emissaoAte: Ate));
            // 100 + 50 across both sellers.
            Assert.Equal(150m, (decimal)porVendedor["TotalFinalTotal"]);
        }
        [Fact]
        public void Restricoes_ASellerSeesOnlyHisOwnSalesAndPaymentsWhenTheStoreSaysSo()
        {
            // VendedorVenda is switched on through extraSql, so the config rebuilt inside
            // OpenLibvloja already holds it.
            var controller = OpenLibvloja(Vendas.Concat(new[] { "delete from PARAMETROS where PARAMETRO = 'VendedorVenda'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('VendedorVenda', '.T.')" }).ToArray());
            // Replaces the V01 user set by OpenLibvloja, so the calls below run as V02.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("V02"), new string[0]);

            // With restricoes on, V02 sees only T2, the ticket sold by V02.
            var vendas = Json(controller.GetVendas(emissaoDe: De, emissaoAte: Ate, restricoes: true));
            Assert.Equal("T2", (string)vendas["Results"].Single()["CodigoTicket"]);

            var pagamentos = Json(controller.GetPagamentos(emissaoDe: De, emissaoAte: Ate, restricoes: true));
            // Distinct is applied because one ticket can have several payment rows.
            Assert.Equal(new[] { "T2" }, pagamentos["Results"].Select(p => (string)p["Ticket"]).Distinct());
        }

        [Fact]
        public void Produtos_RanksTheTopProductsOfTheSales()
        {
            var controller = OpenLibvloja(Vendas);

            // N = 1: P1 sold 2 × 50 = 100 and P2 sold 50, so only P1 is kept.
            var top = Json(controller.GetTopNProdutos(1, emissaoDe: De, emissaoAte: Ate));
            var produto = ((JObject)top["Results"]).Properties().Single();
            // Each result is keyed by the product code and description joined with " - ".
            Assert.Equal("P1 - CAMISA", produto.Name);
            Assert.Equal(100m, (decimal)produto.Value["total"]);
        }

        [Fact]
        public void Evolucao_GroupsTheSalesByDayAndBySeller()
        {
            var controller = OpenLibvloja(Vendas);

            var porDia = Json(controller.ChartEvolucaoVendas(emissaoDe: De, emissaoAte: Ate));
            // The total is 100 + 50, and the quantity counts the 2 tickets.
            Assert.Equal(150m, (decimal)porDia["ResultTotal"]);
            Assert.Equal(2, (int)porDia["ResultQuantidade"]);

            var porVendedor = Json(controller.ChartEvolucaoVendasByVendedor(emissaoDe: De, emissaoAte: Ate));
            // Both sellers' sales fall in the same month, so its total is 150.
            Assert.Equal(150m, (decimal)porVendedor["Month"]["Total"]);
        }

        [Fact]
        public void Linhas_TotalsTheOrderedItemsByProductLine()
        {
            // This test does not use Vendas, so the products and their lines are seeded here. The
            // order holds 2 × 50 of P1 (VERAO) and 1 × 50 of P2 (INVERNO).
            var controller = OpenLibvloja(
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, LINHA) values ('P1', 'CAMISA', 'VERAO'), ('P2', 'CALCA', 'INVERNO')",
                $"insert into LOJA_PEDIDO (CODIGO_FILIAL_ORIGEM, PEDIDO, DATA, VENDEDOR, VALOR_TOTAL, DESCONTO, CANCELADO, DIGITACAO_ENCERRADA) values ('{Loja}', 1, '2026-12-10 00:00:00.000', 'V01', 150, 0, 0, 1)",
                $"insert into LOJA_PEDIDO_PRODUTO (CODIGO_FILIAL_ORIGEM, PEDIDO, PRODUTO, QTDE, PRECO_LIQUIDO, CANCELADO) values ('{Loja}', 1, 'P1', 2, 50, 0), ('{Loja}', 1, 'P2', 1, 50, 0)");

            var linhas = Json(controller.GetLinhaProdutos(De, Ate));
            Assert.Equal(new[] { "VERAO", "INVERNO" }, linhas["Results"].Select(l => ((string)l["linha"]).Trim()));
            // 2 × 50 + 1 × 50 = 150.
            Assert.Equal(150m, (decimal)linhas["TotalLiquido"]);
            // 2 + 1 units.
            Assert.Equal(3, (int)linhas["QuantidadeLiquida"]);
        }

        [Fact]
        public void Consolidado_TotalsTheSalesBySeller()
        {
            var controller = OpenLibvloja(Vendas);

            var consolidado = Json(controller.GetConsolidado(De, Ate));
            Assert.Equal(150m, (decimal)consolidado["Total"]);
            // Total is the sum of both tickets.
            Assert.Equal(100m, (decimal)consolidado["NewPercentual"]);
        }

        [Fact]
        public void ResumoCaixa_SummarisesTheTillOfTheRange()
        {
            var controller = OpenLibvloja(Vendas);

            // Both sales are on terminal 001, giving one summary row that carries the store code
            // in its branch field.
            var resumo = Json(controller.GetResumoCaixa(De, Ate, "001"));
            Assert.Equal(1, (int)resumo["Count"]);
            Assert.Contains(Loja, (string)resumo["Results"][0]["Filial"]);
        }

        // A printed NFC-e without its authorisation protocol: in contingency.
        const string NotaContingenciaSql = "insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, NOTA_IMPRESSA, NOTA_CANCELADA, STATUS_NFE, CHAVE_NFE, VALOR_TOTAL) values " +
            "('" + Loja + "', '000123', '1', '2026-12-10 00:00:00.000', 1, 0, 1, '35261212345678000199650010000001231000001234', 100)";

        [Fact]
        public void NotaContingencia_ListsTheNotesAndDownloadsThemAsCsvAndExcel()
        {
            // The note plus the name and series rows that go with it.
            var controller = OpenLibvloja(NotaContingenciaSql,
                "insert into CADASTRO_CLI_FOR (NOME_CLIFOR) values ('LOJA TESTE')",
                "insert into SERIES_NF (SERIE_NF, DESCRICAO) values ('1', 'NFC-E')");

            var lista = Json(controller.GetAllNotaContingencia(De, Ate));
            Assert.Equal(1, (int)lista["Count"]);
            // The number is stored as 000123, so only its ending is compared.
            Assert.EndsWith("123", ((string)lista["Results"][0]["NumeroNotaFiscalEletronica"]).Trim());

            var csv = (FileContentResult)controller.ExportarCSV(De, Ate);
            Assert.EndsWith(".csv", csv.FileDownloadName);
            // The CSV must carry the note's full access key as seeded.
            Assert.Contains("35261212345678000199650010000001231000001234", System.Text.Encoding.UTF8.GetString(csv.FileContents));

            var excel = (FileContentResult)controller.ExportarExcel(De, Ate);
            Assert.EndsWith(".xlsx", excel.FileDownloadName);
            // Row 2 is the first data row under the header, and column 14 holds the note number.
            using (var workbook = new ClosedXML.Excel.XLWorkbook(new System.IO.MemoryStream(excel.FileContents)))
                Assert.EndsWith("123", workbook.Worksheet(1).Cell(2, 14).GetString().Trim());
        }

        [Fact]
        public void LicenceType_ClosesThreeScreensUntilReadAndToShoppingStores()
        {
            // No license type is in the session yet.
            var controller = OpenLibvloja();

            // The licence stand-in refuses: the licence type cannot be read and the screen does not open.
            Assert.Throws<LicenseException>(() => controller.NotaContingencia());
            // This screen opens without reading the licence type.
            Assert.IsType<ViewResult>(controller.PagamentoPorTipo());

            // The type a passed licence check leaves in the session: a shopping store is sent to the start page.
            HttpContext.Current.Session["TipoLicenca"] = TipoLicenca.Shopping;
            // With a Shopping licence this screen sends the user to Principal/Index instead of
            // rendering.
            var redirect = (RedirectToRouteResult)controller.VendasDia();
            Assert.Equal("Principal", redirect.RouteValues["controller"]);
            Assert.Equal("Index", redirect.RouteValues["action"]);

            HttpContext.Current.Session["TipoLicenca"] = TipoLicenca.Loja;
            // A Loja licence lets the screen render.
            Assert.IsType<ViewResult>(controller.ValePresente());
        }

        // ---- The same reports on the system's own database (Nativo) ----

        static RelatorioController OpenNativo(params string[] sql)
        {
            // The store code comes from this database's config rather than the Loja constant, and
            // is used for both the store row and the "@loja" placeholders.
            var manager = Interface.CreateManager(StoreContext.Open(true));
            var loja = manager.Config.CodLoja;
            // The store and seller ANA use the class-wide ids that VendasNativo also refers to, so
            // the ticket links to them.
            manager.SqlExecute($@"insert into [Object] (ID, Code, Name) values ('{LojaNativo}', '{loja}', 'LOJA TESTE'), ('{AnaNativo}', '1', 'ANA');
                insert into BusinessUnit (ID) values ('{LojaNativo}');
                insert into Seller (ID, BusinessUnitID, Active, AllowsConfiguration) values ('{AnaNativo}', '{LojaNativo}', 1, 1)");
            // The user name is ANA's object code "1".
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("1"), new string[0]);
            foreach (var comando in sql)
                manager.SqlExecute(comando.Replace("@loja", loja));
            manager.RecreateConfig();
            var controller = new RelatorioController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        /// <summary>
        /// Static initializers run in textual order, so these ids must stay above VendasNativo,
        /// which embeds them. They are new each run but fixed for the class.
        /// </summary>
        static readonly Guid LojaNativo = Guid.NewGuid(), AnaNativo = Guid.NewGuid();

        // Sale 10 of ANA at terminal 1: 2 x CAMISA (line VERAO) for 100, paid in cash.
        static readonly string[] VendasNativo =
        {
            $"insert into CashRegister (ID, Code, BusinessUnitID) values ('33333333-3333-3333-3333-333333333333', '1', '{LojaNativo}')",
            "insert into [Object] (ID, Code) values ('11111111-1111-1111-1111-111111111111', '10')",
            "insert into RetailTicket (ID, DateOfIssue, BusinessUnitID, CashRegisterID, StatusCode, TotalAmount, Subtotal, DiscountAmount, PaymentTermDiscountAmount, DiscountRate, SellerID, OperatorID) " +
            $"values ('11111111-1111-1111-1111-111111111111', '2026-12-10 10:00:00.000', '{LojaNativo}', '33333333-3333-3333-3333-333333333333', '1', 100, 100, 0, 0, 1, '{AnaNativo}', '{AnaNativo}')",
            "insert into CProduto (ID, Codigo, Nome, [Linha.Nome]) values ('22222222-2222-2222-2222-222222222222', 1, 'CAMISA', 'VERAO')",
            "insert into CItemVendaVarejo (ID, [VendaVarejo.ID], [VendaVarejo.Codigo], [VendaVarejo.Emissao], [VendaVarejo.Filial.CodigoLoja], [SKU.Produto.ID], [SKU.Produto.Codigo], [SKU.Produto.Nome], Quantidade, PrecoLiquido, ValorTotal, IndicaCancelado, IndicaTroca, [Vendedor.Contato.Codigo], [Vendedor.Contato.Nome]) " +
            "values (newid(), '11111111-1111-1111-1111-111111111111', '10', '2026-12-10 10:00:00.000', '@loja', '22222222-2222-2222-2222-222222222222', '1', 'CAMISA', 2, 50, 100, 0, 0, '1', 'ANA')",
            "insert into CPagamentoVendaVarejo (ID, [VendaVarejo.ID], [VendaVarejo.Codigo], [VendaVarejo.Filial.CodigoLoja], Parcela, Tipo, Valor) values (newid(), '11111111-1111-1111-1111-111111111111', '10', '@loja', '1', 0, 100)",
            "insert into CEnumTipoPagamento (Codigo, Nome) values (0, 'Dinheiro')",
        };

        [Fact]
        public void Nativo_ReportsTheSalesPaymentsLinesAndSellerTotals()
        {
            var controller = OpenNativo(VendasNativo);

            // One ticket, sale 10.
            Assert.Equal(1, (int)Json(controller.GetVendas(emissaoDe: De, emissaoAte: Ate))["Count"]);
            // The payment has type 0, named "Dinheiro" in CEnumTipoPagamento, and counts as 100 in
            // cash.
            Assert.Equal(100m, (decimal)Json(controller.ChartTicketByTipoPagamento(emissaoDe: De, emissaoAte: Ate))["TotalDinheiros"]);

            var linhas = Json(controller.GetLinhaProdutos(De, Ate));
            Assert.Equal("VERAO", (string)linhas["Results"].Single()["linha"]);
            // 2 × 50 = 100 on the single VERAO line.
            Assert.Equal(100m, (decimal)linhas["TotalLiquido"]);

            var consolidado = Json(controller.GetConsolidado(De, Ate));
            Assert.Equal(100m, (decimal)consolidado["Total"]);
            // The seller totals are keyed by seller name, and ANA holds the whole 100.
            Assert.Equal(100m, (decimal)consolidado["Results"]["ANA"]["total"]);
        }
    }
}
