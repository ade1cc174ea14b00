/*
 * Tests the goods-in (EntradaController) actions: keying in a receipt by bar code or product code,
 * viewing one through the back-office host, blind-counting a transfer, receiving a purchase from a
 * supplier's NF-e, counting size by size in the workspace, changing a receipt's status, and
 * listing receipts on nativedata. OpenLibvloja seeds a libvloja store with a single product, P1,
 * and returns a controller bound to HttpContext.Current and signed in as V1. Data<T> reads one
 * named property of an action's JSON payload by reflection. Tests that view receipts start an
 * ArpApiServer on a free loopback port, point ArpApi.ServicesHost at it, and stop it in a finally
 * block. Some actions keep workspace lines in the session for later calls, so the order of calls
 * within a test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using Interface = jalriren.biz.Interface;
using biz = jalriren.biz;
using jalriren.data;
using jalriren.entities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs of the Entrada (goods in) screen, called through the controller actions with the
    /// signed-in session, on the store database (libvloja, and nativedata where its data layer holds them).
    /// </summary>
    public class AppEntradaJobTests
    {
        /// <summary>
        /// Store code used for PKT_LOJA_VENDA, the LOJAS_VAREJO row and the seller's store; other
        /// rows write it literally as '000001' or by the branch name 'LOJA TESTE'.
        /// </summary>
        const string Loja = "000001";

        /// <summary>
        /// Deletes before inserting, so each parameter has one row; the value is placed into the
        /// SQL text as a quoted literal.
        /// </summary>
        static string Param(string parametro, string valor) =>
            $"delete from PARAMETROS where PARAMETRO = '{parametro}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{parametro}', '{valor}')";

        /// <summary>A libvloja store with product P1 (colour 10, sizes P M G, bar code of M), price table VJ and the entry types.</summary>
        static EntradaController OpenLibvloja(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // The bar code row points at size position 2 of grid PMG, whose TAMANHO_2 is 'M'; so
            // scanning 7890001 counts one M. With price table VJ, the unit price is 50.
            foreach (var sql in new[]
            {
                Param("PKT_LOJA_VENDA", Loja), Param("PKT_LOJA_VENDEDOR", "V1"),
                $"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')",
                "insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')",
                $"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V1', 'ANA', 'ANA LIMA', '{Loja}')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE, INATIVO, VARIA_PRECO_COR, VARIA_PRECO_TAM) values ('P1', 'CAMISA', 'PMG', 0, 0, 0)",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO, COR) values ('P1', '10', 'AZUL', '10')",
                "insert into PRODUTOS_BARRA (PRODUTO, COR_PRODUTO, TAMANHO, GRADE, CODIGO_BARRA) values ('P1', '10', 2, 'M', '7890001')",
                "insert into PRODUTOS_TAMANHOS (GRADE, TAMANHO_1, TAMANHO_2, TAMANHO_3) values ('PMG', 'P', 'M', 'G')",
                "insert into PRODUTOS_PRECOS (PRODUTO, CODIGO_TAB_PRECO, PRECO1) values ('P1', 'VJ', 50)",
                "insert into TABELAS_PRECO (CODIGO_TAB_PRECO, TABELA, MOEDA) values ('VJ', 'VAREJO', 'R$')",
                "insert into LOJA_TIPOS_ENTRADA_SAIDA (TIPO_ENTRADA_SAIDA, DESC_TIPO_ENTRADA_SAIDA, INDICADOR_ENTRADA_SAIDA) values ('TR', 'TRANSFERENCIA', 'E'), ('CO', 'COMPRAS', 'E')",
            }.Concat(extraSql))
                manager.SqlExecute(sql);
            // The config is rebuilt only after the test's extra rows, so it also reflects them.
            manager.RecreateConfig();
            // V1 is the same code set in PKT_LOJA_VENDEDOR and LOJA_VENDEDORES.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("V1"), new string[0]);
            var controller = new EntradaController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        /// <summary>
        /// Reads a property of the JsonResult's Data object by name; a missing name makes
        /// GetProperty return null and the call throw, and the cast needs the exact type stored.
        /// </summary>
        static T Data<T>(ActionResult result, string name) => Data<T>(((JsonResult)result).Data, name);
        /// <summary>
        /// Also used on nested payloads, for example to read "success" inside "Obj".
        /// </summary>
        static T Data<T>(object data, string name) => (T)data.GetType().GetProperty(name).GetValue(data);

        // ---- 2. key in a receipt, 1. list and view it ----

        [Fact]
        public void KeysInAReceiptByBarCodeSavesItAndListsIt()
        {
            var controller = OpenLibvloja();

            // PrepareNew fills in the store, but not the price table, which is set next so the
            // scanned line can be priced.
            var entrada = Data<Entrada>(controller.PrepareNew(), "Entrada");
            Assert.Equal(Loja, entrada.Filial.Codigo);
            entrada.TabelaPreco = new TabelaPreco { Codigo = "VJ" };
            // The scan adds one line with sizes P, M and G at 0, 1 and 0.
            entrada = Data<Entrada>(controller.PrepareNewItemByCodigoBarra(entrada, "7890001"), "Entrada");
            var linha = Assert.Single(entrada.Itens);
            Assert.Equal(new[] { 0, 1, 0 }, linha.Tamanhos.Select(t => t.Quantidade));
            linha.Tamanhos[2].Quantidade = 2;   // two G counted by hand
            // After the two G are counted by hand, Calculate gives 3 items, and at 50 each a value
            // of 3 × 50 = 150.
            entrada = Data<Entrada>(controller.Calculate(entrada), "Entrada");
            Assert.Equal(3, entrada.Quantidade);
            Assert.Equal(150m, entrada.Valor);

            // The same product keyed in by code, its carrier named: the line's quantities to count, size by size.
            entrada.Transportadora = new Transportadora { Codigo = "T01", Nome = "TRANSPORTES" };
            // Keying P1 in again builds the line's per-size quantities (0, 1, 2) from the sizes
            // already counted; EnderecoLivro shows the carrier as "code - name".
            var porCodigo = Data<Entrada>(controller.PrepareNewItem(entrada, "P1"), "Entrada");
            Assert.Equal("T01 - TRANSPORTES", porCodigo.EnderecoLivro.Descricao);
            Assert.Equal(new[] { 0, 1, 2 }, porCodigo.Itens.Single().Quantidades.Select(q => q.Quantidade));

            // The reply to the movement-type change is nested: its Obj payload carries success.
            Assert.True(Data<bool>(Data<object>(controller.AlteratipoMoovimentacao(new TipoMovimentacao { Codigo = "CO", Nome = "COMPRAS" }), "Obj"), "success"));
            entrada.TipoMovimentacao = new TipoMovimentacao { Codigo = "CO" };
            // Saving assigns the receipt a code, which the listing below looks up.
            var salva = Data<Entrada>(controller.Save(entrada), "Entrada");
            Assert.False(string.IsNullOrEmpty(salva.Codigo));

            // With no filters, the first page of 10 holds only this receipt, and Count agrees with
            // 1.
            var lista = Data<List<Entrada>>(controller.GetAll(null, null, null, null, null, null, null, null, null, null, 0, 10), "Pedidos");
            Assert.Equal(salva.Codigo, Assert.Single(lista).Codigo);
            Assert.Equal(1, Data<int>(controller.Count(null, null, null, null, null, null, null, null, null), "Count"));
        }
    
        // ---- 1. view a receipt and 4. the supplier's NF-e by key, through the back-office host (ArpApi stand-in) ----

        static int PortaLivre()
        {
            // Binding to port 0 lets the operating system pick a free port; the listener is
            // stopped at once so the server can take that port.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int porta = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        /// <summary>The ArpApi stand-in on a free port over the test's store database and NF-e folder, named in ArpApi.ServicesHost.</summary>
        static stubs.arpapi.ArpApiServer StartArpApi(string pastaNFe)
        {
            int porta = PortaLivre();
            // |DataDirectory| is replaced with the AppDomain's DataDirectory and a separator, so
            // the server opens the same database file the test writes to.
            var server = new stubs.arpapi.ArpApiServer($"http://127.0.0.1:{porta}/",
                System.Configuration.ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString.Replace("|DataDirectory|", (string)AppDomain.CurrentDomain.GetData("DataDirectory") + System.IO.Path.DirectorySeparatorChar),
                pastaNFe);
            server.Start();
            // The controller reaches the server through this setting, written as host:port/ with
            // no scheme.
            StoreContext.SetAppSetting("ArpApi.ServicesHost", $"127.0.0.1:{porta}/");
            return server;
        }

        [Fact]
        public void Get_ReadsTheReceiptFromTheBackOfficeHost()
        {
            // Receipt E0001 with one line of P1: 3 items at 50, worth 150.
            var controller = OpenLibvloja(
                "insert into LOJA_ENTRADAS (ROMANEIO_PRODUTO, FILIAL, EMISSAO, QTDE_TOTAL, VALOR_TOTAL, RESPONSAVEL, ENTRADA_CANCELADA) values ('E0001', 'LOJA TESTE', '2026-12-01', 3, 150, 'ANA', 0)",
                "insert into LOJA_ENTRADAS_PRODUTO (ROMANEIO_PRODUTO, FILIAL, PRODUTO, COR_PRODUTO, QTDE_ENTRADA, PRECO1, VALOR) values ('E0001', 'LOJA TESTE', 'P1', 10, 3, 50, 150)");
            // The temporary folder serves as the NF-e folder here, since viewing a receipt needs
            // no NF-e file.
            var server = StartArpApi(System.IO.Path.GetTempPath());
            try
            {
                // The receipt comes back under PedidoCompra, with its items and their products
                // nested inside.
                var entrada = JObject.FromObject(((JsonResult)controller.Get("E0001")).Data)["PedidoCompra"];
                Assert.Equal("E0001", (string)entrada["Codigo"]);
                Assert.Equal(150m, (decimal)entrada["Valor"]);
                Assert.Equal("P1", (string)entrada["Itens"].Single()["Produto"]["Codigo"]);
            }
            finally { server.Stop(); }
        }
    
        // ---- 3. receive a transfer by blind count; 5. a cancelled receipt gives the transit back ----

        const string TransitoT1 =
            "insert into LOJA_TRANSITO (ROMANEIO_PRODUTO, FILIAL, FILIAL_ORIGEM, CODIGO_TAB_PRECO, TIPO_ENTRADA_SAIDA, NUMERO_NF_TRANSFERENCIA, ROMANEIO_NF_SAIDA, EMISSAO, QTDE_TOTAL, VALOR_TOTAL, LANCADO_LOJA) " +
            "values ('T1', 'LOJA TESTE', 'LOJA DOIS', 'VJ', 'TR', '55', 'S1', '2026-12-10', 2, 100, 0)";
        /// <summary>
        /// EN2 '2' records the two items of size position 2 (M) that were sent.
        /// </summary>
        const string ItemTransitoT1 = "insert into LOJA_TRANSITO_PRODUTO (ROMANEIO_PRODUTO, FILIAL, PRODUTO, COR_PRODUTO, QTDE_SAIDA, PRECO1, VALOR, EN2) values ('T1', 'LOJA TESTE', 'P1', 10, 2, 50, 100, '2')";

        [Fact]
        public void BlindCountOfATransferNotesTheDifferencesClosesTheTransitAndACancelGivesItBack()
        {
            // LOJA DOIS is added as a store, so the transfer's origin has a row of its own.
            var controller = OpenLibvloja(TransitoT1, ItemTransitoT1, "insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000002', 'LOJA DOIS')");

            // The product is scanned: a line of it with its colours' sizes to count.
            var bipado = Assert.Single(Data<List<ItemTransito>>(controller.AddProdutoCegaEntrada("7890001", null, "VJ", new List<ItemTransito>(), "T1"), "Produtos"));
            Assert.Equal("P1", bipado.Produto.Codigo);
            Assert.Equal(new[] { "P", "M", "G" }, bipado.Produto.Cores.Single().Quantidades.Select(q => q.Tamanho.Nome));

            // Counted: one M (two were sent) and one G (none was sent).
            bipado.CorProduto = new CorProduto { Codigo = "10" };
            bipado.Preco1 = 50;
            bipado.Quantidade = 2;
            // One size line is built for each size of the grid: P is 0, M is 1 and G is 1, which
            // matches the Quantidade of 2 set above.
            bipado.Tamanhos = bipado.Produto.Grade.Tamanhos.Select(t => new TamanhoTransito { Tamanho = t, Quantidade = t.Nome == "P" ? 0 : 1 }).ToList();
            // Saving compares the count with what was sent. For M, 2 were sent and 1 counted, so
            // one is missing; for G, 0 were sent and 1 counted, so there is one extra. Each
            // difference is written into Notas.
            var entrada = Data<Entrada>(controller.SaveNewTransferencia("T1", new List<ItemTransito> { bipado }), "Entrada");

            Assert.Equal(2, entrada.Quantidade);
            Assert.Contains("Tamanho: M \t Faltam 1 itens", entrada.Notas);
            Assert.Contains("Tamanho: G \t Existem 1 a mais", entrada.Notas);
            // The transfer is now marked as booked, so a second save of the same transfer throws a
            // BusinessException.
            Assert.True(biz.Transito.Get("T1").IndicaLancamentoLoja);
            Assert.Throws<BusinessException>(() => controller.SaveNewTransferencia("T1", new List<ItemTransito> { bipado }));

            // Cancelling the receipt zeroes its lines and clears the transfer's booked mark, so
            // the transfer can be received again.
            var cancelada = Data<Entrada>(controller.SetCancelada(entrada.Codigo), "Entrada");
            Assert.True(cancelada.IndicaCancelada);
            Assert.All(cancelada.Itens, i => Assert.Equal(0, i.Quantidade));
            Assert.False(biz.Transito.Get("T1").IndicaLancamentoLoja);
        }
    
        // ---- 4. receive a purchase from the supplier's NF-e ----

        /// <summary>The request the screen sends to CompareItens: the NF-e as the body, the lines (none changed) as parameters.</summary>
        class NFePostada : HttpContextWrapper
        {
            /// <summary>
            /// The replacement request, returned in place of the wrapped context's request; Session
            /// and the other members still come from the wrapped HttpContext.
            /// </summary>
            readonly HttpRequestBase request;
            public NFePostada(HttpContext context, string xml) : base(context) { request = new Pedido(xml); }
            public override HttpRequestBase Request => request;

            /// <summary>
            /// Only InputStream and Params are overridden; any other HttpRequestBase member throws
            /// NotImplementedException, as the base class does by default.
            /// </summary>
            class Pedido : HttpRequestBase
            {
                readonly System.IO.Stream body;
                /// <summary>
                /// The XML is encoded as UTF-8 into a memory stream, which CompareItens reads as
                /// the request body.
                /// </summary>
                public Pedido(string xml) { body = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)); }
                public override System.IO.Stream InputStream => body;
                /// <summary>
                /// A new collection is built on each read, and both line lists are empty JSON
                /// arrays.
                /// </summary>
                public override System.Collections.Specialized.NameValueCollection Params => new System.Collections.Specialized.NameValueCollection { { "produtos", "[]" }, { "produtosAlterados", "[]" } };
            }
        }

        /// <summary>
        /// NF-e key, used both to query through the host and to name the sample file
        /// &lt;key&gt;-nfe.xml.
        /// </summary>
        const string Chave = "35261299888777000166550010000012341000012345";

        [Fact]
        public void Purchase_ReadsTheSuppliersNFeByKeyAndReceivesPartOfTheOrder()
        {
            // Supplier F1 and purchase order 7: one line of P1 colour 10 with 3 M to deliver (CO2
            // 3, CE2 0) at a cost of 30, so the value is 3 × 30 = 90.
            var controller = OpenLibvloja(
                "insert into CADASTRO_CLI_FOR (COD_CLIFOR, NOME_CLIFOR, CGC_CPF, INDICA_FORNECEDOR) values ('F1', 'CONFECCOES FORNECEDOR', '99888777000166', 1)",
                $"insert into LOJA_COMPRA (PEDIDO, CODIGO_FILIAL_ENTREGA, COD_CLIFOR, EMISSAO, QTDE_ORIGINAL, QTDE_ENTREGAR, QTDE_ENTREGUE) values (7, '{Loja}', 'F1', '2026-12-01', 3, 3, 0)",
                "insert into LOJA_COMPRA_PRODUTO (PEDIDO, ITEM_PEDIDO, PRODUTO, COR_PRODUTO, QTDE_ORIGINAL, QTDE_ENTREGAR, QTDE_ENTREGUE, CUSTO1, VALOR_ORIGINAL, VALOR_ENTREGAR, CO2, CE2) values (7, 1, 'P1', 10, 3, 3, 0, 30, 90, 90, 3, 0)");
            var pasta = System.IO.Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "nfe");
            System.IO.Directory.CreateDirectory(pasta);
            // The sample XML is copied from the build output into DataDirectory\nfe, the folder
            // the server is given; the copy does not overwrite, so the target file must not
            // already exist.
            System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nfe", Chave + "-nfe.xml"), System.IO.Path.Combine(pasta, Chave + "-nfe.xml"));
            var server = StartArpApi(pasta);
            string xml;
            try
            {
                // The server is only needed to read the XML by key, so it is stopped right after
                // this call.
                xml = Data<string>(controller.CheckXmlFile(Chave), "DadosConsultaChave");
            }
            finally { server.Stop(); }
            Assert.Contains("<cProd>P1</cProd>", xml);

            // The note's lines and the carrier of the supplier, and where the goods can be booked.
            var itens = biz.Compra.GetItens("7");
            // The new context posts the XML as the body but wraps the same HttpContext, so the
            // session stays the same.
            controller.ControllerContext = new ControllerContext(new NFePostada(HttpContext.Current, xml), new System.Web.Routing.RouteData(), controller);
            // The booking options that come back include the COMPRAS movement type seeded for the
            // store.
            var conferencia = Data<List<TipoMovimentacao>>(controller.CompareItens(), "ClassificacoesDeposito");
            Assert.Contains(conferencia, t => t.Nome == "COMPRAS");

            // The product scanned (with its colours to count), two of the three M ordered come in.
            var bipado = Data<ItemCompra>(controller.AddProdutoCegoCompra("P1", new List<ItemCompra>()), "ItemCompraProduto");
            Assert.Equal("10", bipado.Produto.Cores.Single().Cor.Codigo);
            var item = Assert.Single(itens);
            item.Produto = bipado.Produto;
            // Two of the three M ordered are received.
            item.QuantidadeEntregar = 2;
            item.Tamanhos.Single(t => t.Tamanho.Nome == "M").QuantidadeEntregar = 2;
            var nota = new NotaFiscal { Numero = "1234", Serie = new SerieNF { Codigo = "1", Especie = new EspecieSerie { Codigo = "NFE" } }, NFE = new NotaFiscal.NFENotaFiscal { Chave = Chave }, DataEmissao = new DateTime(2026, 12, 15) };
            var entrada = Data<Entrada>(controller.SaveNewCompras(nota, new List<ItemCompra> { item }), "Entrada");

            // The receipt is valued at the order's cost, not the price table: 2 × 30 = 60. It is
            // booked under type CO.
            Assert.Equal(2, entrada.Quantidade);
            Assert.Equal(60m, entrada.Valor);
            Assert.Equal("CO", entrada.TipoMovimentacao.Codigo);
            // Reading the order again shows 2 delivered and 1 still to deliver of the 3.
            var pedido = Assert.Single(biz.Compra.GetItens("7"));
            Assert.Equal(2, pedido.QuantidadeEntregue);
            Assert.Equal(1, pedido.QuantidadeEntregar);
        }
    
        [Fact]
        public void Purchase_CountsALineSizeBySizeInTheWorkspace()
        {
            // A second colour, 20, lets the test pick one colour's line out of two.
            var controller = OpenLibvloja("insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO, COR) values ('P1', '20', 'VERDE', '20')");
            // A line for each colour of the product scanned.
            var produtos = new[] { "10", "20" }.Select(codigo =>
            {
                var linha = Data<ItemCompra>(controller.AddProdutoCegoCompra("P1", new List<ItemCompra>()), "ItemCompraProduto");
                linha.Cor = new Cor { Codigo = codigo };
                return linha;
            }).ToList();

            // The line of colour 20 with a size of the grid for each to count (all nought yet).
            var aberta = Assert.Single(Data<List<ItemCompra>>(controller.GetLinhaProduto("P1", "20", produtos), "Produtos"));
            var cor = aberta.Produto.Cores.Single(c => c.Cor.Codigo == "20");
            Assert.Equal(new[] { "P", "M", "G" }, cor.Tamanhos.Select(t => t.Descricao));
            Assert.All(cor.Tamanhos, t => Assert.Equal(0, t.Quantidade));

            // The screen sends the line back with two M of colour 20 counted.
            var alterada = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemCompra>(Newtonsoft.Json.JsonConvert.SerializeObject(aberta));
            alterada.Produto.Cores.Single(c => c.Cor.Codigo == "20").Tamanhos.Single(t => t.Descricao == "M").Quantidade = 2;
            // The total counted over the lines sent is the two M.
            Assert.Equal(2, Data<decimal>(controller.SetLinhaProduto(new List<ItemCompra> { alterada }, null), "TotalItens"));

            // SetItensCompra(null) returns the workspace lines, and the colour 20 line keeps the
            // two M set through SetLinhaProduto.
            var compra = Data<List<ItemCompra>>(controller.SetItensCompra(null), "Itens").Single(l => l.Cor.Codigo == "20");
            Assert.Equal(2, compra.Produto.Cores.Single(c => c.Cor.Codigo == "20").Tamanhos.Single(t => t.Descricao == "M").Quantidade);
        }

        // ---- 5. checked and closed receipts; 6. series and returnable items; 7. the workspace ----

        [Fact]
        public void ACheckedReceiptIsNotCancelledAndTheWorkspaceIsReset()
        {
            // E0001 starts unchecked, open and not cancelled. Series 1 is marked for use on
            // entries; series 2 is not.
            var controller = OpenLibvloja(
                "insert into LOJA_ENTRADAS (ROMANEIO_PRODUTO, FILIAL, CODIGO_TAB_PRECO, EMISSAO, QTDE_TOTAL, VALOR_TOTAL, SERIE_NF_ENTRADA, ENTRADA_CONFERIDA, ENTRADA_ENCERRADA, ENTRADA_CANCELADA) values ('E0001', 'LOJA TESTE', 'VJ', '2026-12-01', 3, 150, '1', 0, 0, 0)",
                "insert into LOJA_ENTRADAS_PRODUTO (ROMANEIO_PRODUTO, FILIAL, PRODUTO, COR_PRODUTO, QTDE_ENTRADA, PRECO1, VALOR, EN2) values ('E0001', 'LOJA TESTE', 'P1', 10, 3, 50, 150, '3')",
                "insert into SERIES_NF (SERIE_NF, DESCRICAO, UTILIZA_NA_ENTRADA) values ('1', 'SERIE 1', '1'), ('2', 'SAIDAS', '0')");

            Assert.True(Data<Entrada>(controller.SetConferida("E0001"), "Entrada").IndicaConferida);
            // Once the receipt is checked, cancelling leaves it uncancelled with its 3 items,
            // while closing it still works.
            var depois = Data<Entrada>(controller.SetCancelada("E0001"), "Entrada");
            Assert.False(depois.IndicaCancelada);
            Assert.Equal(3, depois.Itens.Single().Quantidade);
            Assert.True(Data<Entrada>(controller.SetEncerrada("E0001"), "Entrada").IndicaEncerrada);

            // Only the series marked UTILIZA_NA_ENTRADA '1' is offered for entries.
            Assert.Equal("1", Assert.Single(Data<List<SerieNF>>(controller.GetAllSerieEntrada(), "Series")).Codigo);
            Assert.Equal("", Data<string>(controller.GetItensParaDevolucao(null, null, "E0001", 0, 10), "Itens"));   // as written

            // Two workspace keys are filled so that RemoveSession can be seen to clear both.
            controller.Session["produtos"] = new List<ItemCompra>();
            controller.Session["currentProductTrans"] = new ItemTransito();
            controller.RemoveSession();
            Assert.Null(controller.Session["produtos"]);
            Assert.Null(controller.Session["currentProductTrans"]);
        }
    
        // ---- 1. list and view receipts in the system's own database (nativedata) ----

        [Fact]
        public void Nativedata_ListsTheStoresReceiptsAndViewsOneThroughTheBackOfficeHost()
        {
            // Nativedata store; its code comes from the config, since this test does not write the
            // store parameter.
            var manager = Interface.CreateManager(StoreContext.Open(true));
            var loja = manager.Config.CodLoja;
            // New IDs on each run, so rows left by earlier runs do not collide with these.
            Guid lojaID = Guid.NewGuid(), outra = Guid.NewGuid(), tabela = Guid.NewGuid(), e1 = Guid.NewGuid(), e2 = Guid.NewGuid(), e3 = Guid.NewGuid();
            // Each receipt's code comes from its Object row. Receipts 1 and 2 belong to this
            // store's business unit, and receipt 3 belongs to OTHER, so it is not listed.
            manager.SqlExecute($@"insert into [Object] (ID, Code, Name, ModifiedOn) values ('{lojaID}', '{loja}', 'LOJA', null), ('{outra}', 'OUTRA', 'OUTRA', null), ('{tabela}', 'VJ', 'VAREJO', null),
                    ('{e1}', '1', 'Entradas 1', '2026-12-01'), ('{e2}', '2', 'Entradas 2', '2026-12-02'), ('{e3}', '3', 'Entradas 3', '2026-12-03');
                insert into BusinessUnit (ID, StoreCode) values ('{lojaID}', '{loja}'), ('{outra}', 'OUTRA');
                insert into PurchaseInvoice (ID, BusinessUnitDestinationID, [Date], TotalQtty, Total, StatusMovimentacao, PriceTableID, IndicaTransferencia)
                values ('{e1}', '{lojaID}', '2026-12-01', 2, 100, 0, '{tabela}', 0),
                       ('{e2}', '{lojaID}', '2026-12-02', 5, 250, 0, '{tabela}', 0),
                       ('{e3}', '{outra}', '2026-12-03', 1, 10, 0, '{tabela}', 0)");
            var controller = new EntradaController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);

            var lista = Data<List<Entrada>>(controller.GetAll(null, null, null, null, null, null, null, null, null, null, 0, 10), "Pedidos");
            // Only this store's two receipts are listed, the later one first, and Count agrees
            // with 2.
            Assert.Equal(new[] { "2", "1" }, lista.Select(e => e.Codigo));
            Assert.Equal(2, Data<int>(controller.Count(null, null, null, null, null, null, null, null, null), "Count"));

            var server = StartArpApi(System.IO.Path.GetTempPath());
            try
            {
                // Viewing receipt 2 through the host returns its Total of 250 and TotalQtty of 5.
                var entrada = JObject.FromObject(((JsonResult)controller.Get("2")).Data)["PedidoCompra"];
                Assert.Equal(250m, (decimal)entrada["Valor"]);
                Assert.Equal(5, (int)entrada["Quantidade"]);
            }
            finally { server.Stop(); }
        }
    }
}
