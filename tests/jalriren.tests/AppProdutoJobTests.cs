/*
 * Drives the product screen's controller actions against seeded store data and checks the JSON,
 * views and files they return. OpenLibvloja and OpenNativo each seed one of two databases with the
 * same store, product, three sizes, prices and stock. They then rebuild the store config and
 * return a controller whose HttpContext maps ~ to the web app's folder. Each test takes a fresh
 * controller from one of them, calls actions in turn and reads every JsonResult back as a JToken
 * through Json before asserting on it. The label tests also start a local label print API on a
 * free port and read back the files it writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.biz;
using jalriren.data;
using jalriren.entities;
using Produto = jalriren.entities.Produto;
using FilaImpressaoEtiquetaProduto = jalriren.entities.FilaImpressaoEtiquetaProduto;
using jalriren.stubs.etiquetaapi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs of the Produto screen (find products and stock, view a product, price and stock
    /// by scanned barcode, consultation, sales chart, price labels), called through the controller
    /// actions on a store with one product P1 in sizes P/M/G of colour 10, priced in the store's table
    /// VJ and in PR, with stock at the store.
    /// </summary>
    public class AppProdutoJobTests
    {
        /// <summary>
        /// Store code used by the sale parameter, the store rows, the stock filter and the label
        /// checks, so all of them name the same store.
        /// </summary>
        const string Loja = "000001";
        /// <summary>
        /// Climbs five folders from the test binaries to the web app folder, which
        /// SiteServer.MapPath resolves ~ paths against.
        /// </summary>
        static readonly string Site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../007_jalrirenapp"));

        /// <summary>
        /// Deletes before inserting so each parameter ends with exactly one row, even when a test
        /// passes the same parameter again in extraSql.
        /// </summary>
        static string Param(string parametro, string valor) =>
            $"delete from PARAMETROS where PARAMETRO = '{parametro}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{parametro}', '{valor}')";

        /// <summary>
        /// Runs the base seed first and then extraSql, so extra rows or a repeated Param call can
        /// add to or replace a base parameter before the config is rebuilt.
        /// </summary>
        static ProdutoController OpenLibvloja(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // The price table of operation 01 is VJ, so VJ is the store's table, and PR is a
            // second active table. The three barcodes map sizes 1/2/3 to P/M/G of colour 10.
            foreach (var sql in new[]
            {
                Param("PKT_LOJA_VENDA", Loja), Param("PKT_LOJA_VENDEDOR", "V01"), Param("PKT_LOJA_OPERACAO", "01"),
                Param("TerminalUnico", ".T."), Param("TerminalCorrente", "001"),
                $"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')",
                "insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')",
                "insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, RAZAO_SOCIAL, INATIVO, UF) values ('000001', 'LOJA TESTE', 'LOJA TESTE LTDA', 0, 'SP')",
                "insert into PRODUTOS_TIPOS (TIPO_PRODUTO) values ('VESTUARIO')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, CODIGO_IMPRESSORA, IMPRESSORA) values ('{Loja}', '001', 'IMP1', 'Balcao')",
                $"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V01', 'ANA', 'ANA LIMA', '{Loja}')",
                "insert into LOJA_OPERACOES_VENDA (OPERACAO_VENDA, CODIGO_TAB_PRECO) values ('01', 'VJ')",
                "insert into TABELAS_PRECO (CODIGO_TAB_PRECO, TABELA, MOEDA, ENVIA_LOJA_VAREJO, INATIVO) values ('VJ', 'VAREJO', 'R$', 1, 0), ('PR', 'PROMOCAO', 'R$', 1, 0)",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, TECIDO, REFER_FABRICANTE, TIPO_PRODUTO, GRIFFE, GRADE, INATIVO, VARIA_PRECO_COR, VARIA_PRECO_TAM, VARIA_CUSTO_COR, VARIA_CUSTO_TAM) values ('P1', 'CAMISA', 'MALHA', 'REFP1', 'VESTUARIO', 'MARCA', 'PMG', 0, 0, 0, 0, 0)",
                "insert into PRODUTOS_TAMANHOS (GRADE, TAMANHO_1, TAMANHO_2, TAMANHO_3) values ('PMG', 'P', 'M', 'G')",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO, COR) values ('P1', '10', 'AZUL', '10')",
                "insert into PRODUTOS_BARRA (PRODUTO, COR_PRODUTO, TAMANHO, GRADE, CODIGO_BARRA) values ('P1', '10', 1, 'P', '7890001'), ('P1', '10', 2, 'M', '7890002'), ('P1', '10', 3, 'G', '7890003')",
                "insert into PRODUTOS_PRECOS (PRODUTO, CODIGO_TAB_PRECO, PRECO1) values ('P1', 'VJ', 59.90), ('P1', 'PR', 49.90)",
                // Sizes P (2) and M (3) hold stock; every size column is filled, as the ERP keeps them.
                "insert into ESTOQUE_PRODUTOS (FILIAL, PRODUTO, COR_PRODUTO, ESTOQUE, DATA_PARA_TRANSFERENCIA, " + string.Join(", ", Enumerable.Range(1, 48).Select(i => "ES" + i)) +
                    ") values ('LOJA TESTE', 'P1', '10', 5, getdate(), 2, 3" + string.Concat(Enumerable.Repeat(", 0", 46)) + ")",
            }.Concat(extraSql))
                manager.SqlExecute(sql);
            // The signed-in user is seller V01, matching the PKT_LOJA_VENDEDOR parameter seeded
            // above.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("V01"), new string[0]);
            // Runs after every insert, including extraSql, so the rebuilt config is built from the
            // full seed.
            manager.RecreateConfig();

            var controller = new ProdutoController();
            // SiteContext is wrapped in here so that actions calling Server.MapPath (the label
            // templates) find files under Site.
            controller.ControllerContext = new ControllerContext(new SiteContext(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        /// <summary>The same store in the system's own database (product codes are numbers there): 4711 in sizes P/M/G of colour 10, price 59.90.</summary>
        static ProdutoController OpenNativo()
        {
            var manager = Interface.CreateManager(StoreContext.Open(true));
            // Four fresh ids tie the rows together: the store's business unit points to sale
            // preset 01, the preset points to price table VJ, and VJ prices product 4711 at 59.90.
            Guid unidade = Guid.NewGuid(), preset = Guid.NewGuid(), tabela = Guid.NewGuid(), produto = Guid.NewGuid();
            manager.SqlExecute($@"delete from [Parameter] where [Name] in ('POS.Filial.Codigo', 'POS.OperacaoVenda.Codigo');
                insert into [Parameter] ([Name], [Value]) values ('POS.Filial.Codigo', '{Loja}'), ('POS.OperacaoVenda.Codigo', '01');
                insert into [Object] (ID, Code, Name) values ('{unidade}', '{Loja}', 'LOJA TESTE'), ('{preset}', '01', 'VAREJO'), ('{tabela}', 'VJ', 'VAREJO'), ('{produto}', '4711', 'CAMISA');
                insert into Product (ID, Code) values ('{produto}', '4711');
                insert into ProductPrice (ProductID, PriceTableID, price1, discount, limitdiscount) values ('{produto}', '{tabela}', 59.90, 0, 0);
                insert into BusinessUnit (ID, StoreCode, salepresetID) values ('{unidade}', '{Loja}', '{preset}');
                insert into salepreset (ID, PriceTableID) values ('{preset}', '{tabela}');
                insert into PriceTable (ID) values ('{tabela}');
                insert into CTabelaPreco (ID, Codigo, Nome, Ativo) values ('{tabela}', 'VJ', 'VAREJO', 1);
                insert into CProduto (ID, Codigo, Nome, [Fabricacao.ReferenciaFabricante], [Grade.Codigo], [Tipo.Nome], VariacaoPreco, Ativo) values ('{produto}', '4711', 'CAMISA', 'REFP1', 'PMG', 'VESTUARIO', 0, 1);
                insert into CVariante (ID, Codigo, Nome, [Produto.Codigo], [Produto.ID], Ativa) values (newid(), '10', 'AZUL', '4711', '{produto}', 1);
                insert into CPosicao (ID, Codigo, Nome, [Grade.Codigo]) values (newid(), '1', 'P', 'PMG'), (newid(), '2', 'M', 'PMG'), (newid(), '3', 'G', 'PMG');
                insert into CCodigoBarra (Codigo, [SKU.ID], [SKU.Produto.ID], [SKU.Produto.Codigo], [SKU.Produto.Nome], [SKU.Variante.Codigo], [SKU.Variante.Nome], [SKU.Posicao.Codigo], [SKU.Posicao.Nome], Ativo, [SKU.Produto.Ativo]) values
                    ('7890001', newid(), '{produto}', '4711', 'CAMISA', '10', 'AZUL', 1, 'P', 1, 1), ('7890002', newid(), '{produto}', '4711', 'CAMISA', '10', 'AZUL', 2, 'M', 1, 1), ('7890003', newid(), '{produto}', '4711', 'CAMISA', '10', 'AZUL', 3, 'G', 1, 1);
                insert into CEstoque ([Filial.CodigoLoja], [Produto.Codigo], [Variante.Codigo], [Variante.Nome], Quantidade) values ('{Loja}', '4711', '10', 'AZUL', 5)");
            // Rebuilds the config only after the seed, as OpenLibvloja does.
            manager.RecreateConfig();

            var controller = new ProdutoController();
            controller.ControllerContext = new ControllerContext(new SiteContext(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        [Fact]
        public void Nativo_FindsViewsAndScansTheProduct()
        {
            var controller = OpenNativo();

            // Of the seventeen arguments only the code filter and paging (page 0, 10 rows) are
            // set. The single row returned must be 4711.
            Assert.Equal("4711", (string)Json(controller.GetAll(null, "4711", null, null, null, null, null, null, null, null, null, null, null, null, null, 0, 10)).Single()["Codigo"]);
            Assert.Equal(1, (int)Json(controller.Count(null, "4711", null, null, null, null, null, null, null, null, null, null, null, null)));
            // Get takes the manufacturer reference REFP1 and still resolves to product code 4711.
            Assert.Equal("4711", (string)Json(controller.Get("REFP1"))["Codigo"]);

            // The scanned form of 7890002 is resolved to position 2, whose name is M.
            var barra = Json(controller.GetCodigoBarra(Scan("7890002")));
            Assert.Equal("M", (string)barra["Tamanho"]["Nome"]);
            Assert.Equal(59.90m, (decimal)barra["Preco"]);
        }

        [Fact]
        public void Nativo_PricesAndConsultsTheScannedProductAndChartsItsSales()
        {
            var controller = OpenNativo();

            var preco = Json(controller.GetPreco(Scan("7890002")));
            // The barcode's table counts as the default because VJ is the table of the store's
            // sale preset.
            Assert.True((bool)preco["codigoBarra"]["TabelaPreco"]["Default"]);
            Assert.Equal(59.90m, (decimal)preco["preco"]["Cores"].Single()["Precos"].Single()["Valor"]);

            var consulta = Json(controller.GetConsulta("7890002"));
            // The consultation lists every barcode of colour 10, in the order of the position
            // codes 1, 2, 3.
            Assert.Equal(new[] { "P", "M", "G" }, consulta["consulta"].Select(i => (string)i["Barra"]["Tamanho"]["Nome"]));
            Assert.All(consulta["consulta"], i => Assert.Equal(59.90m, (decimal)i["Preco"]));

            // Twelve points come back, one per month, even though no sale is seeded in this
            // database.
            Assert.Equal(12, Json(controller.GetDataChartVendasAno("4711"))["data"].Count());
        }

        /// <summary>The request as the site serves it: ~ is the web app's folder.</summary>
        class SiteContext : HttpContextWrapper
        {
            readonly HttpServerUtilityBase server = new SiteServer();
            public SiteContext(HttpContext context) : base(context) { }
            public override HttpServerUtilityBase Server => server;
        }

        class SiteServer : HttpServerUtilityBase
        {
            /// <summary>
            /// TrimStart removes every leading ~ and /, so "~/Content/x" becomes Site joined with
            /// "Content/x".
            /// </summary>
            public override string MapPath(string path) => Path.Combine(Site, path.TrimStart('~', '/'));
        }

        static JToken Json(ActionResult result)
        {
            var data = ((JsonResult)result).Data;
            // Some actions put JSON text into Data, and those strings are parsed. Any other
            // string, such as "Promoção", and any object or bool are converted with FromObject, so
            // a plain string stays a string value.
            return data is string texto && (texto.StartsWith("{") || texto.StartsWith("[")) ? JToken.Parse(texto) : JToken.FromObject(data);
        }

        // The barcode as the scanner reads it: a fixed prefix, the code and two check characters.
        static string Scan(string barra) => "284" + barra + "*00";

        // ---- 1. find products and branch stock ----

        [Fact]
        public void Find_ListsCountsAndShowsTheStockOfTheProduct()
        {
            // No extra SQL, so stock is 2 in P, 3 in M and 0 in every other size column.
            var controller = OpenLibvloja();

            var lista = Json(controller.GetAll(null, "P1", null, null, null, null, null, null, null, null, null, null, null, null, null, 0, 10));
            Assert.Equal("P1", (string)lista.Single()["Codigo"]);
            Assert.Equal(1, (int)Json(controller.Count(null, "P1", null, null, null, null, null, null, null, null, null, null, null, null)));

            var estoque = Json(controller.GetAllEstoque(null, "P1", null, null, null, null, null, null, null, null, null, null, null, Loja, 1, null, 0, 10));
            // 2 + 3 = 5 across the size entries of the single stock row.
            Assert.Equal(5, estoque.Single()["Estoques"].Sum(e => (int)e["Quantidade"]));
            // The two arguments after the store code are the same in the list and count calls, so
            // both report the same single product.
            Assert.Equal(1, (int)Json(controller.CountEstoque(null, "P1", null, null, null, null, null, null, null, null, null, null, null, Loja, 1)));
            // Either field may hold the type, padded or not, so both are trimmed and either match
            // passes.
            Assert.Contains(Json(controller.GetTipoProduto()), t => ((string)t["Codigo"])?.Trim() == "VESTUARIO" || ((string)t["Nome"])?.Trim() == "VESTUARIO");
        }

        // ---- 2. view a product ----

        [Fact]
        public void View_FindsTheProductByCodeOrReference()
        {
            var controller = OpenLibvloja();

            Assert.Equal("CAMISA", ((string)Json(controller.Get("P1"))["Nome"]).Trim());
            Assert.Equal("P1", (string)Json(controller.Get("REFP1"))["Codigo"]);
            // Detail renders the Index view with the Produto as its model rather than a view of
            // its own.
            var detalhe = (ViewResult)controller.Detail("P1");
            Assert.Equal("Index", detalhe.ViewName);
            Assert.Equal("P1", ((Produto)detalhe.Model).Codigo);
        }

        // ---- 3. price and stock by scanned barcode ----

        [Fact]
        public void Scan_GivesThePriceOfTheSizeAndTheStockPerSize()
        {
            var controller = OpenLibvloja();

            // The returned code is the bare barcode, without the scan's prefix and suffix.
            Assert.Equal("7890002", (string)Json(controller.GetCodigoBarra(Scan("7890002")))["Codigo"]);

            var preco = Json(controller.GetPreco(Scan("7890002")));
            // With no table given, the price comes from VJ, the table of operation 01.
            Assert.Equal("VJ", (string)preco["codigoBarra"]["TabelaPreco"]["Codigo"]);
            Assert.Equal(59.90m, (decimal)preco["preco"]["Cores"].Single()["Precos"].Single()["Valor"]);
            Assert.Equal("REFP1", (string)preco["codigoBarra"]["Referencia"]);

            // Sizes P (2) and M (3) hold stock, G none.
            var estoque = Json(controller.GetEstoque(Scan("7890002")));
            // The total is 5 = 2 (P) + 3 (M).
            Assert.Equal(5, (int)estoque["quantidade"]);
            // Sizes with zero stock are left out, so G does not appear even though its barcode
            // exists.
            Assert.Equal(new[] { "P", "M" }, estoque["estoque"].Select(e => ((string)e["Tamanho"]["Nome"]).Trim()));

            // The same scan priced on table PR gives PR's 49.90 instead of VJ's 59.90.
            Assert.Equal(49.90m, (decimal)Json(controller.GetPrecoCoresByTabelaPreco(Scan("7890002"), "PR"))["preco"].Single()["Valor"]);
        }

        [Fact]
        public void Scan_PricesOnTwoTablesShowAsPromotionOnlyWhenExchangesSwitchTables()
        {
            // The arguments match the seeded barcode of position 2, colour 10 of P1.
            var controller = OpenLibvloja();
            Assert.False((bool)Json(controller.GetCodigosBarras("2", "10", "P1")));   // the first table found is not the store's

            // Param deletes before inserting, so turning on TrocaTabelaPreco needs only this extra
            // statement.
            controller = OpenLibvloja(Param("TrocaTabelaPreco", ".T."));
            Assert.Equal("Promoção", (string)Json(controller.GetCodigosBarras("2", "10", "P1")));
        }

        [Fact]
        public void Scan_ByReferenceGivesThePriceAndTheStockPerStoreAndSize()
        {
            var controller = OpenLibvloja();

            // The empty second argument leaves the lookup to the reference alone.
            var resposta = Json(controller.GetProdutoEPreco("REFP1", ""));
            // The product's VJ price is at the top level. Below it is one entry per store with its
            // total stock (5) and, nested inside that, the sizes that hold stock.
            Assert.Equal(59.90m, (decimal)resposta["valor"]);
            var loja = resposta["detalhes"].Single();
            Assert.Equal(5, (int)loja["valor"]);
            Assert.Equal(new[] { "P", "M" }, loja["detalhes"].Single()["detalhes"].Select(d => ((string)d["tamanho"]).Trim()));
        }

        // ---- 4. consultation across sizes and price tables ----

        [Fact]
        public void Consult_ListsEverySizeWithItsPriceInTheTable()
        {
            var controller = OpenLibvloja();

            var consulta = Json(controller.GetConsulta("7890002"));
            // Three items, one per barcode of colour 10, all priced from VJ.
            Assert.Equal(3, consulta["consulta"].Count());
            Assert.All(consulta["consulta"], i => Assert.Equal(59.90m, (decimal)i["Preco"]));

            // The same consultation with table PR reprices every size at 49.90.
            var promocao = Json(controller.GetConsultaByTabelaPreco("7890002", "PR"));
            Assert.All(promocao["consulta"], i => Assert.Equal(49.90m, (decimal)i["Preco"]));
        }

        // ---- 5. sales chart ----

        [Fact]
        public void Sales_AreChartedPerMonthAndListedPerBrandAndDay()
        {
            // Today at midnight, formatted as a SQL datetime literal, so the order falls inside
            // the Today..Today range used below.
            var hoje = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss.fff");
            // One closed, uncancelled order of 2 units of size 2 at 59.90.
            var controller = OpenLibvloja(
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, DATA, CANCELADO, DIGITACAO_ENCERRADA) values (1, '{Loja}', '{hoje}', 0, 1)",
                $"insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, CANCELADO) values (1, '{Loja}', 'P1', '10', 2, 2, 59.90, 0)");

            var chart = Json(controller.GetDataChartVendasAno("P1"));
            Assert.Equal("0", (string)chart["code"]);
            // The chart always carries months 1 to 12 in order, even when only one month has
            // sales.
            Assert.Equal(Enumerable.Range(1, 12), chart["data"].Select(p => (int)p["Mes"]));
            var mes = chart["data"].Single(p => (int)p["Mes"] == DateTime.Today.Month);
            Assert.Equal(2, (int)mes["Qtd"]);
            // 2 × 59.90 = 119.80.
            Assert.Equal(119.80m, (decimal)mes["Valor"]);

            // Filters by the day and product P1 only, and groups the result by the product's
            // GRIFFE value MARCA.
            var vendidos = Json(controller.GetProdutoVendido(DateTime.Today, DateTime.Today, null, null, null, null, "P1", null));
            var grife = vendidos.Single();
            Assert.Equal("MARCA", (string)grife["grife"]);
            var dia = grife["vendas"].Single()["data"].Single();
            // The day entry holds the order's date, which is today at midnight.
            Assert.Equal(DateTime.Today, (DateTime)dia["dtsomvenda"]);
            Assert.Equal(2, (int)dia["qtd"]);
        }

        // ---- 6. price labels: prepared, printed through the label print API, rendered ----

        [Fact]
        public void Labels_ArePreparedForAReferenceBarcodeAndPrintedThroughTheLabelApi()
        {
            // A free loopback port, so the label API does not collide with anything already
            // listening.
            var porta = PortaLivre();
            // A new folder per run, so the files counted below come only from this test.
            var pasta = Path.Combine(Path.GetTempPath(), "jalriren-tests", Guid.NewGuid().ToString("N"));
            // The server takes one folder for plans and one for printed output, and the test reads
            // back only the latter.
            var api = new EtiquetaApiServer(porta, Path.Combine(pasta, "planos"), Path.Combine(pasta, "impressas"));
            api.Start();
            try
            {
                var controller = OpenLibvloja();
                // Set after OpenLibvloja so it points the controller at the local server for the
                // calls below.
                StoreContext.SetAppSetting("Impressora.URLAPI", $"http://127.0.0.1:{porta}/");

                // A numeric code is a reference barcode: one label per barcode of its colour, printed at once.
                var etiquetas = Json(controller.GetProdutoImpressaoEtiqueta("", false, null, null, "7890002", "2", null, null, null, null, null));
                var etiqueta = etiquetas.Single();
                Assert.Equal(3, etiqueta["CodigobarraList"].Count());
                Assert.Equal(2, (int)etiqueta["Quantidade"]);

                // A second print request: one barcode with quantity 3.
                Assert.True((bool)Json(controller.ImprimirListaProdutoPadrao(new List<EtiquetaProduto>
                {
                    new EtiquetaProduto { CodigoBarra = "7890002", NomeProduto = "CAMISA", Cor = "AZUL", Grade = "M", Preco = 59.90m, Quantidade = 3 }
                })));

                // Two files exist, one per print call. Sorting by name puts the second call's
                // output at index 1.
                var impressas = Directory.GetFiles(Path.Combine(pasta, "impressas")).OrderBy(f => f).Select(File.ReadAllText).ToList();
                Assert.Equal(2, impressas.Count);
                Assert.Contains("PLANO 000002", impressas[1]);
                // Quantity 3 produces three COD lines for the barcode in that output.
                Assert.Equal(3, impressas[1].Split('\n').Count(l => l.StartsWith("COD: 7890002")));
            }
            finally
            {
                // Stopped in finally so the listener is released even when an assertion fails.
                api.Stop();
            }
        }

        [Fact]
        public void Labels_FromTheQueueAreQueuedAndRenderedWithTheSiteTemplate()
        {
            var controller = OpenLibvloja();

            // A queue item with quantity 2 becomes two rendered pieces.
            var resposta = controller.ImprimirListaProduto(new List<FilaImpressaoEtiquetaProduto>
            {
                new FilaImpressaoEtiquetaProduto { Referencia = "P1", Descricao = "CAMISA", CodigoBarras = "7890002", Preco = 49.90m, PrecoDe = 59.90m, Quantidade = 2 }
            });
            // Data is JSON text here, so it is parsed directly. Each piece's Data is base64 of the
            // rendered label text.
            var pecas = JArray.Parse((string)((JsonResult)resposta).Data)
                .Select(p => System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)p["Data"]))).ToList();
            Assert.Equal(2, pecas.Count);
            // The rendered label carries the barcode between the field-data markers of the
            // template.
            Assert.Contains("^FD7890002^FS", pecas[0]);

            // The batch download returns the rendered labels base64-encoded, one entry per product
            // given.
            var lote = Json(controller.DownloadBatchEtiquetas(new List<EtiquetaProduto> { new EtiquetaProduto { CodigoBarra = "7890002", NomeProduto = "CAMISA", Quantidade = 1 } }));
            Assert.Contains("7890002", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)lote.Single()["Base64Data"])));

            // DownloadEtiquetas returns a file path resolved through SiteServer.MapPath, so the
            // file exists only if Site points at the web app.
            Assert.True(File.Exists(((FilePathResult)controller.DownloadEtiquetas()).FileName));
        }

        static int PortaLivre()
        {
            // Port 0 lets the system pick an unused port. Stopping the listener frees it for the
            // label API to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var porta = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return porta;
        }
    }
}
