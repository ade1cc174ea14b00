/*
 * Calls web API and Omni MVC actions directly against a fresh store database per test, arranging
 * rows by raw SQL and then checking both the answer and the rows the action left. Controller
 * builds each ApiController with a request carrying its own HttpConfiguration, Body unwraps the
 * object in an ObjectContent response, and Json parses an MVC ContentResult. Parametro writes a
 * parameter into whichever table the chosen data layer keeps them in. Each fixture opens its own
 * session, so the tests share no database rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using jalriren.biz;
using jalriren.data;
using jalriren.entities;
using jalriren.webapi.Controllers;
using jalriren.webapi.Helper;
using jalriren.webapi.Models.Requests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the web API (003): the TEF bridge and receipt feed of the smart-POS app, the handheld
    /// order building and the Omni (e-commerce) endpoints. The actions are called as Web API / MVC
    /// call them, on a store session.
    /// </summary>
    public class WebApiJobTests
    {
        /// <summary>
        /// The request gets a configuration because Web API's CreateResponse on a request reads it
        /// for content negotiation and throws when none is attached.
        /// </summary>
        static T Controller<T>() where T : ApiController, new()
        {
            var request = new HttpRequestMessage();
            request.SetConfiguration(new HttpConfiguration());
            return new T { Request = request };
        }

        /// <summary>
        /// Casts straight to ObjectContent; a string payload comes back as the string itself, which
        /// is how the URL and error-message assertions compare.
        /// </summary>
        static object Body(HttpResponseMessage response)
        {
            return ((ObjectContent)response.Content).Value;
        }

        /// <summary>The JSON envelope (JsonResponse) an Omni MVC action answers with.</summary>
        static JObject Json(System.Web.Mvc.ActionResult result)
        {
            // The Omni actions answer with a ContentResult holding serialized JSON, so the text is
            // parsed and the tests read its Status, Message and Data members.
            return JObject.Parse(((System.Web.Mvc.ContentResult)result).Content);
        }

        /// <summary>
        /// nativedata keeps parameters in [Parameter] as Name/Value, libvloja in PARAMETROS as
        /// VALOR_ATUAL. Deleting first keeps one row per name, so a second call, as the
        /// GetImpressao tests make, replaces the value.
        /// </summary>
        static void Parametro(IManager manager, bool nativo, string nome, string valor)
        {
            if (nativo)
            {
                manager.SqlExecute("delete from [Parameter] where [Name] = '" + nome + "'");
                manager.SqlExecute("insert into [Parameter] ([Name], [Value]) values ('" + nome + "', '" + valor + "')");
            }
            else
            {
                manager.SqlExecute("delete from PARAMETROS where PARAMETRO = '" + nome + "'");
                manager.SqlExecute("insert into PARAMETROS (PARAMETRO, VALOR_ATUAL, NOTA_PROGRAMADOR) values ('" + nome + "', '" + valor + "', '" + valor + "')");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetUrl_GivesThePosAppTheUrlParameter(bool nativo)
        {
            var manager = Interface.CreateManager(StoreContext.Open(nativo));
            Parametro(manager, nativo, "URLPOS", "http://loja:8080/pos");

            // GetURL answers 200 with the bare URLPOS value as its body, from whichever layer the
            // theory picked.
            var response = Controller<TefController>().GetURL();

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("http://loja:8080/pos", Body(response));
        }

        // ---- Tef/GetTransacao: the next card job of the POS terminal ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetTransacao_HandsOutThePendingCardPaymentOfTheTerminal(bool nativo)
        {
            var manager = Interface.CreateManager(StoreContext.Open(nativo));
            // The store-wide limit of 3 instalments must come back as ParcelasLoja, apart from the
            // 2 instalments on the queued payment.
            Parametro(manager, nativo, "NumeroParcelasLoja", "3");
            var id = Guid.NewGuid();
            // nativedata queues in CFilaTef with a numeric type and zero-padded order code;
            // libvloja uses TEF_QUEUE with a lower-case 'c' and needs POS1 registered in
            // LOJA_TERMINAIS.
            if (nativo)
                manager.SqlExecute("insert into [CFilaTef] ([ID], [Filial.CodigoLoja], [PedidoVarejo.Codigo], [Terminal.Codigo], [Tipo], [Parcelas], [Valor], [PROCESSADO]) values ('"
                    + id + "', '" + manager.Config.CodLoja + "', '00000042', 'POS1', 1, 2, 12.34, 0)");
            else
            {
                manager.SqlExecute("insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('000001', 'POS1')");
                manager.SqlExecute("insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, PARCELAS, VALOR, TERMINAL, PROCESSADO) values ('"
                    + id + "', '000001', 42, 'c', 2, 12.34, 'POS1', 0)");
            }

            // The terminal is sent as "POS1 " with a trailing space, yet the row queued for POS1
            // is found.
            var response = Controller<TefController>().GetTransacao(new ObjTransacao { terminal = "POS1 " });

            var item = Assert.IsType<FilaTEFApp>(Body(response));
            Assert.Equal(id.ToString(), item.ID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal((int)ProcessoRedeTipo.Venda, item.TipoProcessoRede);
            Assert.Equal(42, item.Pedido);
            // Valor 12.34 is handed out as 1234, i.e. in cents, and the type reads back as "1"
            // under nativedata and upper-case "C" under libvloja though "c" was stored.
            Assert.Equal(1234d, item.Valor);
            Assert.Equal(nativo ? "1" : "C", item.TipoPagamento);
            Assert.Equal(2, item.Parcelas);
            Assert.Equal(3, item.ParcelasLoja);
        }

        // ---- Tef/GravarConclusao: the result the POS app sends back (libvloja: TEF_QUEUE, LOJA_PEDIDO_PGTO, TEF_CANCEL) ----

        static IManager LojaComPagamentoTEF(Guid id, string tipoPagamento = "C")
        {
            // Seeds a libvloja store with order 42 on POS1 and one pending 50.00 card payment of
            // the given type.
            var manager = Interface.CreateManager(StoreContext.Open(false));
            Parametro(manager, false, "PKT_LOJA_VENDA", "000001");
            // AdministradorasDePara holds '|'-separated pairs of a key and, after a comma, an
            // administradora code; the tests below expect credit to map to 07 and debit to 08,
            // while AdmCartaoPIX gives PX for '+' payments.
            Parametro(manager, false, "AdministradorasDePara", "visa tipocredito,07|visa,08");
            Parametro(manager, false, "AdmCartaoPIX", "PX");
            manager.SqlExecute("insert into ADMINISTRADORAS_CARTAO (CODIGO_ADMINISTRADORA, ADMINISTRADORA, TIPO_CARTAO, INATIVO) values ('07', 'VISA CREDITO', 0, 0)");
            manager.SqlExecute("insert into ADMINISTRADORAS_CARTAO (CODIGO_ADMINISTRADORA, ADMINISTRADORA, TIPO_CARTAO, INATIVO) values ('08', 'VISA DEBITO', 1, 0)");
            manager.SqlExecute("insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('000001', 'POS1')");
            manager.SqlExecute("insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, SUSPENSO, CANCELADO, DIGITACAO_ENCERRADA) values (42, '000001', 'POS1', 0, 0, 1)");
            manager.SqlExecute("insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, PARCELAS, VALOR, TERMINAL, PROCESSADO) values ('"
                + id + "', '000001', 42, '" + tipoPagamento + "', 1, 50.00, 'POS1', 0)");
            return manager;
        }

        /// <summary>
        /// The conclusion the POS app sends for an approved sale of the queued id; callers change
        /// Processado and Resultado for other outcomes. Its NSU_Autorizador and CodigoAutorizacao
        /// are the values the assertions look for in the tables.
        /// </summary>
        static FilaTEFApp Aprovado(Guid id, string tipoPagamento = "C")
        {
            return new FilaTEFApp
            {
                ID = id.ToString(), Pedido = 42, TipoPagamento = tipoPagamento, Processado = 1, Resultado = "APROVADA",
                TipoProcessoRede = (int)ProcessoRedeTipo.Venda, Administradora = "VISA",
                CupomCliente = "VIA CLIENTE", CupomLoja = "VIA LOJA\nAUT 654321", NSU_SiTef = "111", NSU_Autorizador = "999123456", CodigoAutorizacao = "654321",
                DataHoraTransacao = "20260102103000"
            };
        }

        [Fact]
        public void GravarConclusao_RecordsTheApprovedPaymentWithNsuAndAuthorisationCodeInTheirColumns()
        {
            var id = Guid.NewGuid();
            var manager = LojaComPagamentoTEF(id);

            // Approval marks the queue row processed and copies onto it the acquirer NSU, the
            // authorisation code and the mapped administradora.
            var response = Controller<TefController>().GravarConclusao(Aprovado(id));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var fila = manager.SqlQuery("select * from TEF_QUEUE where ID = '" + id + "'");
            Assert.Equal("1", fila.GetColumn("PROCESSADO"));
            Assert.Equal("999123456", fila.GetColumn("NSU_AUTORIZADOR"));
            Assert.Equal("654321", fila.GetColumn("COD_AUTORIZACAO"));
            Assert.Equal("07", fila.GetColumn("ADMINISTRADORA"));
            var pgto = manager.SqlQuery("select * from LOJA_PEDIDO_PGTO where PEDIDO = 42");
            Assert.Equal(1, pgto.DataTable.Rows.Count);
            // Exactly one payment row is written for order 42, numbered with the acquirer NSU
            // 999123456 rather than the SiTef NSU 111.
            Assert.Equal("999123456", pgto.GetColumn("NUMERO_TITULO"));
            Assert.Equal("654321", pgto.GetColumn("NUMERO_APROVACAO_CARTAO"));
            Assert.Equal("07", pgto.GetColumn("CODIGO_ADMINISTRADORA"));
            // The 50.00 queued becomes the payment VALOR; ToDecimal gets 0 as its fallback.
            Assert.Equal(50m, pgto.GetColumn("VALOR").ToDecimal(0));
        }

        /// <summary>
        /// "D" picks debit code 08 from AdministradorasDePara and "+" the PIX code PX from
        /// AdmCartaoPIX, and the queue row and payment row must both hold the same code.
        /// </summary>
        [Theory]
        [InlineData("D", "08")]
        [InlineData("+", "PX")]
        public void GravarConclusao_MapsTheAcquirerToTheStoreAdministradora(string tipoPagamento, string administradora)
        {
            var id = Guid.NewGuid();
            var manager = LojaComPagamentoTEF(id, tipoPagamento);

            Controller<TefController>().GravarConclusao(Aprovado(id, tipoPagamento));

            Assert.Equal(administradora, manager.SqlQueryUniq("select ADMINISTRADORA from TEF_QUEUE where ID = '" + id + "'"));
            Assert.Equal(administradora, manager.SqlQueryUniq("select CODIGO_ADMINISTRADORA from LOJA_PEDIDO_PGTO where PEDIDO = 42"));
        }

        [Fact]
        public void GravarConclusao_RecordsADeclinedPaymentWithoutPayingTheOrder()
        {
            var id = Guid.NewGuid();
            var manager = LojaComPagamentoTEF(id);
            var negado = Aprovado(id);
            // Processado 0 with a declining result: the text is kept on the queue row, but no NSU
            // is stored and no payment row exists at all.
            negado.Processado = 0;
            negado.Resultado = "TRANSACAO NEGADA";

            var response = Controller<TefController>().GravarConclusao(negado);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("TRANSACAO NEGADA", manager.SqlQueryUniq("select RESULTADO from TEF_QUEUE where ID = '" + id + "'"));
            // A null or empty NSU both count as not recorded.
            Assert.Equal("", manager.SqlQueryUniq("select NSU_AUTORIZADOR from TEF_QUEUE where ID = '" + id + "'") ?? "");
            Assert.Equal("0", manager.SqlQueryUniq("select count(*) from LOJA_PEDIDO_PGTO"));
        }

        [Fact]
        public void CancelamentoPeloPos_IsHandedOutAndItsConclusionZeroesThePayment()
        {
            var id = Guid.NewGuid();
            var manager = LojaComPagamentoTEF(id);
            // The approval runs first so the payment row exists; the TEF_CANCEL row then points
            // back at the queue id through TEF_RELATED on the same terminal.
            Controller<TefController>().GravarConclusao(Aprovado(id));
            var cancelId = Guid.NewGuid();
            manager.SqlExecute("insert into TEF_CANCEL (ID, TEF_RELATED, TERMINAL, PROCESSADO) values ('" + cancelId + "', '" + id + "', 'POS1', 0)");

            // With the payment processed, the next job for POS1 is the cancellation: its own id,
            // type Cancel, and the original 50.00 as 5000 cents.
            var job = Assert.IsType<FilaTEFApp>(Body(Controller<TefController>().GetTransacao(new ObjTransacao { terminal = "POS1" })));
            Assert.Equal((int)ProcessoRedeTipo.Cancel, job.TipoProcessoRede);
            Assert.Equal(cancelId.ToString(), job.ID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(5000d, job.Valor);

            // The handed-out job is sent back as the conclusion with only Processado set; the
            // payment row stays, with VALOR 0 and the 50 moved to VALOR_CANCELADO.
            job.Processado = 1;
            Controller<TefController>().GravarConclusao(job);

            var cancel = manager.SqlQuery("select * from TEF_CANCEL where ID = '" + cancelId + "'");
            Assert.Equal("1", cancel.GetColumn("PROCESSADO"));
            Assert.Equal("Cancelado com sucesso.", cancel.GetColumn("RESULTADO"));
            var pgto = manager.SqlQuery("select * from LOJA_PEDIDO_PGTO where PEDIDO = 42");
            Assert.Equal(0m, pgto.GetColumn("VALOR").ToDecimal(0));
            Assert.Equal(50m, pgto.GetColumn("VALOR_CANCELADO").ToDecimal(0));
        }

        [Fact]
        public void GetTransacao_HandsOutAFinishedPaymentOnceForSyncThenNothing()
        {
            var id = Guid.NewGuid();
            var manager = LojaComPagamentoTEF(id);
            // A processed payment flagged REIMPRIMIR is offered once as a Sync job carrying its
            // NSU and authorisation code.
            manager.SqlExecute("update TEF_QUEUE set PROCESSADO = 1, REIMPRIMIR = 1, RESULTADO = 'APROVADA', NSU_AUTORIZADOR = '999123456', COD_AUTORIZACAO = '654321'");

            var sync = Assert.IsType<FilaTEFApp>(Body(Controller<TefController>().GetTransacao(new ObjTransacao { terminal = "POS1" })));
            // The second call still returns a FilaTEFApp, but an empty one (type 0, no ID), so the
            // first hand-out stops the row being offered again.
            var nada = Assert.IsType<FilaTEFApp>(Body(Controller<TefController>().GetTransacao(new ObjTransacao { terminal = "POS1" })));

            Assert.Equal((int)ProcessoRedeTipo.Sync, sync.TipoProcessoRede);
            Assert.Equal(id.ToString(), sync.ID, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("999123456", sync.NSU_Autorizador);
            Assert.Equal("654321", sync.CodigoAutorizacao);
            Assert.Equal(0, nada.TipoProcessoRede);
            Assert.Null(nada.ID);
        }

        // ---- Tef/GetImpressaoTeste: the printer self-test ----

        [Fact]
        public void GetImpressaoTeste_GivesTheFixedPageEndingInAQrCode()
        {
            // No store rows are arranged: the page is fixed, four entries whose last is printed as
            // a QR code.
            var response = Controller<TefController>().GetImpressaoTeste(new ObjTransacao { terminal = "POS1" });

            var pagina = Assert.IsType<List<ObjPrint>>(Body(response));
            Assert.Equal(4, pagina.Count);
            Assert.True(pagina[3].ImpressaoBarcode);
            Assert.Equal(BarCodes.QR_CODE, pagina[3].Barcode.Tipo);
            Assert.Equal("www.google.com.br", pagina[3].Conteudo);
        }

        // ---- Pedido/AddItem, SetQtty, DeleteItem: the handheld builds an order (biz.AppData, nativedata) ----

        static readonly Guid Produto = Guid.NewGuid();

        /// <summary>A store 000001 whose price table sells product 4711 (bar code 7890000000017) at 25.</summary>
        static IManager LojaComProduto()
        {
            // Builds the nativedata chain used to price a scan: the business unit with store code
            // 000001 points at a sale preset, the preset at a price table, and CPrecoProduto sets
            // PRECO1 25 for the product in that table.
            var manager = Interface.CreateManager(StoreContext.Open(true));
            Guid unidade = Guid.NewGuid(), preset = Guid.NewGuid(), tabela = Guid.NewGuid(), sku = Guid.NewGuid();
            manager.SqlExecute("insert into [class] ([ID], [Name], [Sequence], [codemask]) values ('836653D2-EB85-4731-A1CD-D2F6F1869B3F', 'Pedido', 41, '{0:00000000}')");
            // Business unit and product each reuse the id of their Object row.
            manager.SqlExecute("insert into [Object] ([ID], [Code], [Name]) values ('" + unidade + "', '000001', 'LOJA')");
            manager.SqlExecute("insert into [BusinessUnit] ([ID], [StoreCode], [salepresetID]) values ('" + unidade + "', '000001', '" + preset + "')");
            manager.SqlExecute("insert into [salepreset] ([ID], [PriceTableID]) values ('" + preset + "', '" + tabela + "')");
            manager.SqlExecute("insert into [Object] ([ID], [Code], [Name]) values ('" + Produto + "', '4711', 'CAMISA')");
            manager.SqlExecute("insert into [Product] ([ID], [Code]) values ('" + Produto + "', '4711')");
            manager.SqlExecute("insert into [SKU] ([ID], [ProductID]) values ('" + sku + "', '" + Produto + "')");
            manager.SqlExecute("insert into [CSKU] ([ID], [Produto.ID]) values ('" + sku + "', '" + Produto + "')");
            // The bar code is kept both in BarCode and in CCodigoBarra, tied to the same SKU and
            // product, just as the SKU sits in both SKU and CSKU.
            manager.SqlExecute("insert into [BarCode] ([SKUID], [Code]) values ('" + sku + "', '7890000000017')");
            manager.SqlExecute("insert into [CCodigoBarra] ([Codigo], [SKU.ID], [SKU.Produto.ID]) values ('7890000000017', '" + sku + "', '" + Produto + "')");
            manager.SqlExecute("insert into [CPrecoProduto] ([tabelapreco.id], [Produto.ID], [PRECO1]) values ('" + tabela + "', '" + Produto + "', 25)");
            return manager;
        }

        static jalriren.entities.Pedido Pedido(HttpResponseMessage response)
        {
            // On a non-OK status the body, a string for errors, becomes the failure message;
            // otherwise JsonResponse.Data is the order.
            Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response) as string);
            return (jalriren.entities.Pedido)((JsonResponse)Body(response)).Data;
        }

        [Fact]
        public void AddItem_OpensAnOrderAndPricesTheScannedItem()
        {
            LojaComProduto();

            // The bar code is scanned with Inclusao true and no idPedido; one unit at 25 gives a
            // subtotal of 25.
            var pedido = Pedido(Controller<PedidoController>().AddItem(new AddItemRequest { Codigo = "7890000000017", Filial = "000001", Terminal = "001", Inclusao = true }));

            var item = Assert.Single(pedido.Itens);
            Assert.Equal("4711", item.Produto.Codigo);
            Assert.Equal(1, item.Quantidade);
            Assert.Equal(25m, pedido.Subtotal);
        }

        [Fact]
        public void AddItem_RefusesACodeThatIsNoProduct()
        {
            LojaComProduto();

            var response = Controller<PedidoController>().AddItem(new AddItemRequest { Codigo = "123", Filial = "000001", Terminal = "001", Inclusao = true });

            // An unknown code answers 409 Conflict with a plain message instead of an order.
            Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
            Assert.Equal("Codigo bipado nao foi encontrado!", Body(response));
        }

        [Fact]
        public void SetQtty_ChangesTheItemQuantityAndTheOrderTotal()
        {
            LojaComProduto();
            // The product code 4711 is accepted as well as its bar code.
            var aberto = Pedido(Controller<PedidoController>().AddItem(new AddItemRequest { Codigo = "4711", Filial = "000001", Terminal = "001", Inclusao = true }));

            // SetQtty addresses the order and item by the ids from the first answer; 3 units at 25
            // give 75, and Qtde follows the item quantity.
            var pedido = Pedido(Controller<PedidoController>().SetQtty(new AddItemRequest { idPedido = aberto.ID, itemID = aberto.Itens[0].ID, Qtty = 3 }));

            Assert.Equal(3, Assert.Single(pedido.Itens).Quantidade);
            Assert.Equal(75m, pedido.Subtotal);
            Assert.Equal(3, pedido.Qtde);
        }

        [Fact]
        public void DeleteItem_RemovesTheItemAndClearsTheTotal()
        {
            LojaComProduto();
            var aberto = Pedido(Controller<PedidoController>().AddItem(new AddItemRequest { Codigo = "7890000000017", Filial = "000001", Terminal = "001", Inclusao = true }));

            // Removing the only item leaves no items and a subtotal of 0.
            var pedido = Pedido(Controller<PedidoController>().DeleteItem(new AddItemRequest { idPedido = aberto.ID, itemID = aberto.Itens[0].ID }));

            Assert.Empty(pedido.Itens);
            Assert.Equal(0m, pedido.Subtotal);
        }

        // ---- Tef/GetImpressao: the receipt feed of the POS printer (libvloja LOJA_NOTA_FISCAL) ----

        const string Chave = "35260112345678000199650010000001231000001234";

        /// <summary>
        /// Store 000001 with an authorised NFC-e (model 65) 123/1 sold on terminal POS1, not yet printed. The action
        /// writes its debug files to c:\temp, which (MONO_IOMAP) is a folder of the working directory.
        /// </summary>
        static IManager LojaComNFCeAutorizada(string modelo = "65", string serie = "1")
        {
            Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "c:", "temp"));
            var manager = Interface.CreateManager(StoreContext.Open(false));
            Parametro(manager, false, "PKT_LOJA_VENDA", "000001");
            Parametro(manager, false, "HabilitaImpressaoNota", "1");
            // Printing enabled and TerminaisAssistidos empty are the defaults that
            // GetImpressao_PrintsNothingWhereNotEnabledForTheTerminal overrides.
            Parametro(manager, false, "TerminaisAssistidos", "");
            Parametro(manager, false, "Migrate.TipoAmbiente", "1");
            manager.SqlExecute("insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA TESTE')");
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (NOME_CLIFOR, RAZAO_SOCIAL, CGC_CPF, RG_IE, ENDERECO, NUMERO, BAIRRO, CIDADE, UF, CEP) values "
                + "('LOJA TESTE', 'LOJA TESTE LTDA', '12345678000199', '111222333', 'RUA A', '10', 'CENTRO', 'SAO PAULO', 'SP', '01001000')");
            // The note reaches the store through several rows: LOJA_VENDA_PGTO puts number 123 of
            // the series on POS1, SERIES_NF gives the series species NFCE, and CTB_ESPECIE_SERIE
            // gives that species the fiscal model, which the theory varies.
            manager.SqlExecute("insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE, DESCRICAO) values ('" + serie + "', 'NFCE', 'NFC-e')");
            manager.SqlExecute("insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL, DESC_ESPECIE_SERIE) values ('NFCE', '" + modelo + "', 'NFC-e')");
            manager.SqlExecute("insert into LOJA_VENDA_PGTO (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, NUMERO_FISCAL_VENDA, SERIE_NF_SAIDA) values ('000001', 'POS1', '0001', '123', '" + serie + "')");
            // Authorised status with NOTA_IMPRESSA 0 makes the note pending; urlnota is what the
            // last entry of the page carries.
            manager.SqlExecute("insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, STATUS_NFE, NOTA_IMPRESSA, NOTA_CANCELADA, CHAVE_NFE, PROTOCOLO_AUTORIZACAO_NFE, DATA_AUTORIZACAO_NFE, QTDE_TOTAL, VALOR_TOTAL, urlnota) values "
                + "('000001', '123', '" + serie + "', getdate(), " + (int)StatusNFE.Autorizada + ", 0, 0, '" + Chave + "', '135260000000001', getdate(), 2, 50, 'https://sefaz/qr?p=" + Chave + "')");
            manager.SqlExecute("insert into LOJA_NOTA_FISCAL_ITEM (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, DESCRICAO_ITEM, REFERENCIA, UNIDADE, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM) values "
                + "('000001', '123', '" + serie + "', '0001', '4711', 'CAMISA', '4711', 'UN', 2, 25, 50)");
            // RecreateConfig runs after all the rows, so the config sees the parameters and store
            // set above.
            manager.RecreateConfig();
            return manager;
        }

        [Theory]
        [InlineData("65", "1", "DA NOTA FISCAL DE CONSUMIDOR ELETRONICA")]
        [InlineData("59", "59", "Cupom Fiscal Eletronico SAT")]
        public void GetImpressao_PrintsTheAuthorisedNoteOnceAndMarksItPrinted(string modelo, string serie, string titulo)
        {
            // The same note prints under the NFC-e heading for model 65 and the SAT heading for
            // model 59 with series 59.
            var manager = LojaComNFCeAutorizada(modelo, serie);

            var response = Controller<TefController>().GetImpressao(new ObjTransacao { terminal = "POS1" });

            Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response) as string);
            var pagina = Assert.IsType<List<ObjPrint>>(Body(response));
            var texto = string.Join("\n", pagina.Select(p => p.Conteudo));
            Assert.Contains(titulo, texto);
            Assert.Contains("4711 - CAMISA", texto);
            Assert.Contains(Chave, texto);
            // The page ends with urlnota printed as a barcode.
            Assert.Equal("https://sefaz/qr?p=" + Chave, pagina.Last().Conteudo);
            Assert.True(pagina.Last().ImpressaoBarcode);
            Assert.Equal("True", manager.SqlQueryUniq("select NOTA_IMPRESSA from LOJA_NOTA_FISCAL where NF_NUMERO = '123'"));
            // A second call returns an empty list, because the note marked printed is no longer
            // pending.
            Assert.Empty(Assert.IsType<List<ObjPrint>>(Body(Controller<TefController>().GetImpressao(new ObjTransacao { terminal = "POS1" }))));
        }

        /// <summary>
        /// Printing disabled, or enabled but limited to other terminals, gives POS1 an empty page
        /// and leaves the note unprinted.
        /// </summary>
        [Theory]
        [InlineData("0", "")]
        [InlineData("1", "POS2,POS3")]
        public void GetImpressao_PrintsNothingWhereNotEnabledForTheTerminal(string habilita, string terminaisAssistidos)
        {
            var manager = LojaComNFCeAutorizada();
            // Parametro replaces the enabled defaults the fixture wrote, since it deletes before
            // inserting.
            Parametro(manager, false, "HabilitaImpressaoNota", habilita);
            Parametro(manager, false, "TerminaisAssistidos", terminaisAssistidos);

            var response = Controller<TefController>().GetImpressao(new ObjTransacao { terminal = "POS1" });

            Assert.Empty(Assert.IsType<List<ObjPrint>>(Body(response)));
            Assert.Equal("False", manager.SqlQueryUniq("select NOTA_IMPRESSA from LOJA_NOTA_FISCAL where NF_NUMERO = '123'"));
        }

        [Fact]
        public void GetImpressao_PrintsTheCancellationOfACancelledNfce()
        {
            var manager = LojaComNFCeAutorizada();
            // Cancelled flag, status and cancellation protocol make the note print as a
            // cancellation receipt that still shows the access key.
            manager.SqlExecute("update LOJA_NOTA_FISCAL set NOTA_CANCELADA = 1, STATUS_NFE = " + (int)StatusNFE.Nota_cancelada + ", PROTOCOLO_CANCELAMENTO_NFE = '135260000000099', DATA_CANCELAMENTO = getdate()");

            var response = Controller<TefController>().GetImpressao(new ObjTransacao { terminal = "POS1" });

            Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response) as string);
            var texto = string.Join("\n", Assert.IsType<List<ObjPrint>>(Body(response)).Select(p => p.Conteudo));
            Assert.Contains("CANCELAMENTO NFC-e", texto);
            Assert.Contains(Chave, texto);
            // The cancellation receipt marks the note printed too.
            Assert.Equal("True", manager.SqlQueryUniq("select NOTA_IMPRESSA from LOJA_NOTA_FISCAL where NF_NUMERO = '123'"));
        }

        [Fact]
        public void GetImpressaoPositivo_PrintsTheAuthorisedNfceInThePositivoLayoutAndMarksItPrinted()
        {
            var manager = LojaComNFCeAutorizada();

            // The alternate-layout action follows the same pending-note rule and also marks the
            // note printed.
            var response = Controller<TefController>().GetImpressaoPositivo(new ObjTransacao { terminal = "POS1" });

            Assert.True(response.StatusCode == HttpStatusCode.OK, Body(response) as string);
            var texto = string.Join("\n", Assert.IsType<List<ObjPrint>>(Body(response)).Select(p => p.Conteudo));
            Assert.Contains("4711 - CAMISA", texto);
            Assert.Contains(Chave, texto);
            Assert.Equal("True", manager.SqlQueryUniq("select NOTA_IMPRESSA from LOJA_NOTA_FISCAL where NF_NUMERO = '123'"));
        }

        // ---- Omni (MVC): e-commerce stock, item status, customer upsert, order search ----

        [Fact]
        public void OmniGetEstoque_GivesTheStoreStockLessTheOpenOrders()
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            Parametro(manager, false, "PKT_LOJA_VENDA", "000001");
            manager.SqlExecute("insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA TESTE')");
            manager.SqlExecute("insert into PRODUTOS (PRODUTO, GRADE) values ('4711', 'G1')");
            manager.SqlExecute("insert into PRODUTOS_TAMANHOS (GRADE, TAMANHO_1, TAMANHO_2) values ('G1', 'P', 'M')");
            // Stock 10 for product 4711 colour 01 is split 6 in size 1 and 4 in size 2.
            manager.SqlExecute("insert into ESTOQUE_PRODUTOS (FILIAL, PRODUTO, COR_PRODUTO, ESTOQUE, ES1, ES2, DATA_PARA_TRANSFERENCIA) values ('LOJA TESTE', '4711', '01', 10, 6, 4, getdate())");
            manager.SqlExecute("insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, CANCELADO, TIPO_PEDIDO, DATA_PARA_TRANSFERENCIA) values (42, '000001', 0, 3, getdate())");
            // The open order of type 3 holds 3 units of size 1, so 10 - 3 leaves the 7 asserted.
            manager.SqlExecute("insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, CANCELADO) values (42, '000001', '4711', '01', 1, 3, 0)");
            manager.RecreateConfig();

            // Both rows are dated now, inside the window starting 30 days back.
            var json = Json(new OmniController().GetEstoque(new OmniController.FiltroEstoque { Produto = "4711", DataMovimentacao = DateTime.Today.AddDays(-30) }));

            Assert.True((int)json["Status"] == (int)JsonResponseStatus.Êxito, (string)json["Message"]);
            var estoque = Assert.Single((JArray)json["Data"]);
            // A single entry comes back for the product and colour.
            Assert.Equal(7, (int)estoque["Quantidade"]);
        }

        [Fact]
        public void OmniUpdateStatusPedido_CancelsOnlyTheOmniItemsSent()
        {
            // Items are told apart by ITEM '1' and '2', matched by the Item numbers 1 and 2 sent.
            var manager = Interface.CreateManager(StoreContext.Open(false));
            Parametro(manager, false, "PKT_LOJA_VENDA", "000001");
            manager.SqlExecute("insert into LOJA_PEDIDO_PRODUTO_OMNI (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, PRODUTO, STATUSOMNI, CANCELADO) values (42, '000001', '1', '4711', 0, 0)");
            manager.SqlExecute("insert into LOJA_PEDIDO_PRODUTO_OMNI (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, PRODUTO, STATUSOMNI, CANCELADO) values (42, '000001', '2', '4712', 0, 0)");
            manager.RecreateConfig();
            var pedido = new jalriren.entities.Pedido
            {
                Numero = "42",
                Filial = new jalriren.entities.Filial { Codigo = "000001" },
                Itens = new List<ItemPedido>
                {
                    new ItemPedido { Item = 1, ItemOMNI = true, status = StatusOMNI.Cancelado, motivoCancelamento = "SEM ESTOQUE" },
                    new ItemPedido { Item = 2, ItemOMNI = false, status = StatusOMNI.Cancelado }
                }
            };

            // Only item 1 is flagged ItemOMNI, so only it should be written.
            var json = Json(new OmniController().UpdateStatusPedido(pedido));

            Assert.True((int)json["Status"] == (int)JsonResponseStatus.Êxito, (string)json["Message"]);
            var item1 = manager.SqlQuery("select * from LOJA_PEDIDO_PRODUTO_OMNI where ITEM = '1'");
            // Item 1 gets status Cancelado, CANCELADO true and the reason sent.
            Assert.Equal((int)StatusOMNI.Cancelado, item1.GetColumn("STATUSOMNI").ToInt32(-1));
            Assert.Equal("True", item1.GetColumn("CANCELADO"));
            Assert.Equal("SEM ESTOQUE", item1.GetColumn("MOTIVO_CANCELAMENTO"));
            // Item 2 was sent as Cancelado too, but as a non-Omni item its STATUSOMNI stays 0.
            Assert.Equal("0", manager.SqlQueryUniq("select STATUSOMNI from LOJA_PEDIDO_PRODUTO_OMNI where ITEM = '2'"));
        }

        [Fact]
        public void OmniSaveCliente_UpsertsTheCustomerByCpf()
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            Parametro(manager, false, "PKT_LOJA_VENDA", "000001");
            manager.RecreateConfig();

            // The customer is saved twice with the same CPF and a different full name.
            foreach (var nome in new[] { "MARIA SILVA", "MARIA SOUZA" })
            {
                var cliente = new jalriren.entities.Cliente { NomeCompleto = nome, Nome = "MARIA", CPF = "52998224725", PessoaFisica = true, Email = "maria@exemplo.com" };
                var json = Json(new OmniController().SaveCliente(cliente));
                Assert.True((int)json["Status"] == (int)JsonResponseStatus.Êxito, (string)json["Message"]);
            }

            var clientes = manager.SqlQuery("select * from CLIENTES_VAREJO where CPF_CGC = '52998224725'");
            // One row remains, holding the later name, so the save updates the existing customer
            // found by CPF instead of adding a second.
            Assert.Equal(1, clientes.DataTable.Rows.Count);
            Assert.Equal("MARIA SOUZA", clientes.GetColumn("CLIENTE_VAREJO"));
        }

        [Fact]
        public void OmniSearchOrder_FindsAnOpenOrderByItsChannelNumber()
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            Parametro(manager, false, "PKT_LOJA_VENDA", "000001");
            manager.SqlExecute("insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA TESTE')");
            // The order is open (not cancelled or suspended, typing closed) and carries channel
            // number ECOM-1 beside its store number 42.
            manager.SqlExecute("insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, PEDIDO_OMNI, CANCELADO, SUSPENSO, DIGITACAO_ENCERRADA, TIPO_PEDIDO, DATA, VALOR_TOTAL) values (42, '000001', 'ECOM-1', 0, 0, 1, 3, getdate(), 50)");
            manager.RecreateConfig();

            // The search is by channel number, and the answer's Data holds the order under its
            // store number.
            var encontrado = Json(new OmniController().SearchOrder(new OmniController.requestCloseOrder { Filial = "000001", pedido = "ECOM-1" }));
            var ausente = Json(new OmniController().SearchOrder(new OmniController.requestCloseOrder { Filial = "000001", pedido = "ECOM-2" }));

            Assert.True((int)encontrado["Status"] == (int)JsonResponseStatus.Êxito, (string)encontrado["Message"]);
            Assert.Equal((int)StatusRetornoCancelamento.PedidoEncontadoAcaoRealizada, (int)encontrado["Data"]["Status"]);
            Assert.Equal("42", (string)encontrado["Data"]["Pedido"]["Numero"]);
            // An unknown channel number gives a Falha envelope with the not-found message.
            Assert.Equal((int)JsonResponseStatus.Falha, (int)ausente["Status"]);
            Assert.Equal("Pedido não encontrado!", (string)ausente["Message"]);
        }
    }
}
