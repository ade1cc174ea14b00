/*
 * Tests that run the settings (configController) and purchase-order (CompraController) actions
 * directly against a libvloja store database, opened with StoreContext.Open(false). Each test
 * calls OpenStore first. It seeds the store parameters, the store, its branch and terminal 001,
 * adds any extra rows the test needs, and then rebuilds the manager's config from them.
 * Controller<T> binds a new controller to HttpContext.Current, so its actions use the test's
 * request, session and user. Json turns the action's JsonResult.Data into a JToken, so the
 * assertions read the property names as they would be serialized. The tests share state only
 * through the database and the current HTTP context.
 */
using System;
using System.IO;
using System.Linq;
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
    /// Web app jobs of the settings (config) and purchases (Compra) screens, through the controller
    /// actions on a libvloja store.
    /// </summary>
    public class AppConfigCompraJobTests
    {
        /// <summary>
        /// Store code used for the PKT_LOJA_VENDA value and for the LOJAS_VAREJO, FILIAIS and
        /// LOJA_TERMINAIS rows; CompraSql writes the same code literally as CODIGO_FILIAL_ENTREGA,
        /// so the two must change together.
        /// </summary>
        const string Loja = "000001";

        /// <summary>
        /// Runs the base seed, then each extraSql statement in order, and only then RecreateConfig,
        /// so the rebuilt config also sees the test's own rows.
        /// </summary>
        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // The three parameters are deleted before they are inserted, so each exists once even
            // when the database already holds them; TerminalCorrente '001' names the
            // LOJA_TERMINAIS row inserted below.
            manager.SqlExecute("delete from PARAMETROS where PARAMETRO in ('PKT_LOJA_VENDA', 'TerminalUnico', 'TerminalCorrente');" +
                $" insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}'), ('TerminalUnico', '.T.'), ('TerminalCorrente', '001')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute($"insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '{Loja}', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute($"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, IP) values ('{Loja}', '001', '127.0.0.1')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            // The config is built from the rows, so any insert placed after this call would not
            // show up in manager.Config.
            manager.RecreateConfig();
            // biz.Terminal.SaveConfigTerminal notes the device's cookie under c:\temp.
            Directory.CreateDirectory("c:/temp");
            return manager;
        }

        /// <summary>
        /// Builds the controller with empty route data around the current context, so Session and
        /// User come from whatever the test has set on HttpContext.Current.
        /// </summary>
        static T Controller<T>() where T : Controller, new()
        {
            var context = HttpContext.Current;
            var controller = new T();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(context), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        /// <summary>
        /// Casts without a check, so an action that returns anything other than a JsonResult fails
        /// the test with an InvalidCastException.
        /// </summary>
        static JToken Json(ActionResult result) => JToken.FromObject(((JsonResult)result).Data);

        [Fact]
        public void Config_RebuildsTheStoreAndTerminalConfig()
        {
            OpenStore();
            // The config returned by Get(true) must carry the seeded store code and terminal 001,
            // which both come from the rows OpenStore wrote.
            var config = Json(Controller<configController>().Get(true));
            Assert.Equal(Loja, (string)config["Filial"]["Codigo"]);
            Assert.Equal("001", (string)config["Terminal"]["Codigo"]);
        }

        [Fact]
        public void Config_SavesAStoreParameterAndTheSellerOfTheSession()
        {
            // The parameter starts at '1', so the save below has a real change to make, from 1 to
            // 2.
            OpenStore("insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_QTDE_VIAS', '1')");
            var controller = Controller<configController>();

            var salvo = Json(controller.SaveParametroLoja(new jalriren.entities.ParametroLoja { Parametro = "PKT_QTDE_VIAS", ValorAtual = "2" }));
            Assert.Equal("2", (string)salvo["ValorAtual"]);
            // Reading the parameter back through GetParametroLoja shows that the value was stored,
            // and not only echoed in the save's reply.
            Assert.Equal("2", (string)Json(controller.GetParametroLoja("PKT_QTDE_VIAS"))["ValorAtual"]);

            // The seller is kept in the session, and the action answers with the whole config,
            // which now carries that seller.
            var config = Json(controller.SaveVendedorOnSession(new jalriren.entities.Vendedor { Codigo = "V01", Nome = "ANA" }));
            Assert.Equal("V01", (string)config["Vendedor"]["Codigo"]);
        }

        [Fact]
        public void Config_ChangesATaxException()
        {
            OpenStore("insert into CTB_EXCECAO_IMPOSTO (ID_EXCECAO_IMPOSTO, DESC_EXCECAO) values ('E1', 'CESTA BASICA')");
            var controller = Controller<configController>();

            // The value returned by UpdateExcecao is ignored; the change is checked by reading
            // every exception back, and Single also proves that E1 is still the only row.
            controller.UpdateExcecao(new jalriren.entities.ExcecaoImposto { ID = "E1", CstIbsCbs = "200", CClassTrib = "200003", ReducaoAliquota = 60 });
            var excecao = ((JArray)Json(controller.GetAllExcecao())).Single();
            Assert.Equal("200003", (string)excecao["CClassTrib"]);
            Assert.Equal(60m, (decimal)excecao["ReducaoAliquota"]);
        }

        // A terminal registered on another device is taken over only when the user confirms (forceSave).
        [Fact]
        public void Config_RefusesATerminalRegisteredOnAnotherDeviceUnlessForced()
        {
            OpenStore();
            // Registers terminal 001 under another device identifier, written directly through biz
            // and not through the controller.
            biz.Terminal.SaveConfigTerminal("001", "CAIXA 1", "outro-dispositivo");
            var terminal = new jalriren.entities.Terminal { Codigo = "001", Descricao = "CAIXA 1" };
            var controller = Controller<configController>();

            // With forceSave false, both setting and removing the terminal are refused, and the
            // stored identifier below stays the other device's.
            Assert.False((bool)Json(controller.SetarTerminal(terminal, false))["success"]);
            Assert.False((bool)Json(controller.RemoverTerminal(terminal, false))["success"]);
            Assert.Equal("outro-dispositivo", biz.Terminal.GetCurrent("001").Identificador);
            // No device cookie was written during the test, so the cookie value read back is null.
            Assert.Null(((JsonResult)controller.GetValorCookie()).Data);
        }

        [Fact]
        public void Config_ListsPaymentMethodsAndTurnsTheirNoteFlag()
        {
            // Both payment methods start with the NFE flag off.
            OpenStore("insert into LOJA_FORMAS_PGTO (FORMA_PGTO, COD_FORMA_PGTO, NFE) values ('DINHEIRO', '01', 0), ('CARTAO', '02', 0)");
            var controller = Controller<configController>();

            controller.UpdateStatusFormaPGTO("02", true);
            var formas = (JArray)Json(controller.GetAllFormasPGto());
            // The list holds both methods whatever their flag, while GetByStatusNFE(true) returns
            // only method 02, the one turned on above.
            Assert.Equal(2, formas.Count);
            Assert.Equal("02", (string)biz.FormasPGTO.GetByStatusNFE(true).Single().Codigo);
        }

        /// <summary>
        /// Supplier F1 with two orders: P100 is partly delivered (10 ordered, 6 delivered, 4 still
        /// to deliver; 500 = 300 delivered + 200 to deliver), and P200 is fully delivered (0 to
        /// deliver).
        /// </summary>
        const string CompraSql = "insert into CADASTRO_CLI_FOR (COD_CLIFOR, NOME_CLIFOR, CGC_CPF) values ('F1', 'FORNECEDOR UM', '11222333000181');" +
            " insert into LOJA_COMPRA (PEDIDO, CODIGO_FILIAL_ENTREGA, COD_CLIFOR, EMISSAO, QTDE_ORIGINAL, QTDE_ENTREGAR, QTDE_ENTREGUE, VALOR_ORIGINAL, VALOR_ENTREGAR, VALOR_ENTREGUE)" +
            " values ('P100', '000001', 'F1', '2026-12-01', 10, 4, 6, 500.00, 200.00, 300.00), ('P200', '000001', 'F1', '2026-12-10', 5, 0, 5, 100.00, 0, 100.00)";

        [Fact]
        public void Compra_ListsCountsAndShowsThePurchaseOrders()
        {
            OpenStore(CompraSql);
            var controller = Controller<CompraController>();

            // Filtering by supplier F1 alone matches both orders.
            Assert.Equal(2, (int)Json(controller.Count(null, null, null, "F1", null, null, null, null)));
            // Sorted by PEDIDO descending, and the last two arguments give a first page of one
            // row, so only P200 comes back.
            var pagina = (JArray)Json(controller.GetAll(null, null, null, null, null, null, null, null, "PEDIDO desc", 0, 1));
            Assert.Equal("P200", (string)pagina.Single()["Numero"]);
            // The order is read together with its supplier's name from CADASTRO_CLI_FOR, and
            // QuantidadeEntregar reflects QTDE_ENTREGAR, which is 4.
            var compra = Json(controller.Get("P100"));
            Assert.Equal("FORNECEDOR UM", (string)compra["Terceiro"]["Nome"]);
            Assert.Equal(4, (int)compra["QuantidadeEntregar"]);
        }

        [Fact]
        public void Compra_ListsThePendingItemsAndTheirSuppliers()
        {
            // Product PR1 uses grid G1 (sizes P and M) in colour 01. P100's line still has CE1 = 1
            // and CE2 = 3 to deliver, which add up to its QTDE_ENTREGAR of 4; P200's line has
            // nothing left.
            OpenStore(CompraSql,
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE) values ('PR1', 'CAMISA', 'G1')",
                "insert into PRODUTOS_TAMANHOS (GRADE, TAMANHO_1, TAMANHO_2) values ('G1', 'P', 'M')",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO) values ('PR1', '01', 'AZUL')",
                "insert into LOJA_COMPRA_PRODUTO (PEDIDO, ITEM_PEDIDO, PRODUTO, COR_PRODUTO, QTDE_ORIGINAL, QTDE_ENTREGAR, QTDE_ENTREGUE, VALOR_ORIGINAL, VALOR_ENTREGAR, VALOR_ENTREGUE, CO1, CO2, CE1, CE2)" +
                " values ('P100', 1, 'PR1', '01', 10, 4, 6, 500.00, 200.00, 300.00, 5, 5, 1, 3), ('P200', 1, 'PR1', '01', 5, 0, 5, 100.00, 0, 100.00, 5, 0, 0, 0)");
            var controller = Controller<CompraController>();

            // Only P100's line is pending, and its sizes carry the CE values in grid order: 1 for
            // P and 3 for M.
            var item = ((JArray)Json(controller.GetAllPendente("F1", null))).Single();
            Assert.Equal("P100", (string)item["Compra"]["Numero"]);
            Assert.Equal(new[] { 1, 3 }, item["Tamanhos"].Select(t => (int)t["QuantidadeEntregar"]));
            // F1 is listed once as a supplier with pending items.
            Assert.Equal("F1", (string)((JArray)Json(controller.GetAllFornecedorPendente())).Single()["Codigo"]);
        }
    }
}
