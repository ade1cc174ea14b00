/*
 * Checks that a store session opened by StoreContext connects the data layer that the nativo flag
 * selects, and that a seller's sign-in carries over to later controllers sharing the same
 * HttpContext. The sign-in test seeds parameters, store, branch and seller rows in a fresh
 * database and calls RecreateConfig before any controller reads them. Controllers are built by
 * hand around that HttpContext, so its session and Items reach every action.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.biz;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    public class SessionJobTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Start_ConnectsTheDataLayerThatNativoPicks(bool nativo)
        {
            var context = StoreContext.Open(nativo);
            var manager = Interface.CreateManager(context);
            Assert.True(manager.DataConnection.IsValid());
            // The concrete manager type shows which layer Session.Start wired: true gives the
            // nativedata manager, false the libvloja one.
            Assert.Equal(nativo ? "jalriren.nativedata.Manager" : "jalriren.libvloja.Manager", manager.GetType().FullName);
            Assert.NotNull(context.Session["Terminal"]);
        }

        /// <summary>
        /// Built with empty route data and only the given HttpContext, so actions see the session
        /// and Items that StoreContext.Open and the test put there.
        /// </summary>
        static T Controller<T>(HttpContext context) where T : Controller, new()
        {
            var controller = new T();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(context), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        // The web app's own order: the session starts, the seller signs in, then uses the screens in that session.
        [Fact]
        public void SignIn_KeepsTheStoreSessionAndTheSellerForTheScreensThatFollow()
        {
            var context = StoreContext.Open(false);
            var manager = Interface.CreateManager(context);
            manager.SqlExecute("delete from PARAMETROS where PARAMETRO in ('PKT_LOJA_VENDA', 'TerminalUnico', 'TerminalCorrente');" +
                " insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '000001'), ('TerminalUnico', '.T.'), ('TerminalCorrente', '001')");
            manager.SqlExecute("insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute("insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL, SENHA, DATA_ATIVACAO) values ('001001', 'ANA', 'ANA LIMA', '000001', PWDENCRYPT('1234'), '2020-01-01')");
            // RecreateConfig comes after every insert, so the config it builds sees the parameters
            // and store rows above.
            manager.RecreateConfig();
            context.Items["owin.Environment"] = new Dictionary<string, object>();

            // The JsonResult's Data is turned into JSON so its success flag can be read whatever
            // type the action built it from.
            Assert.True((bool)JToken.FromObject(((JsonResult)Controller<SecurityController>(context).SignIn("001", "1234", false)).Data)["success"]);

            var vendedor = JToken.FromObject(((JsonResult)Controller<vendedorController>(context).Get("001001")).Data);
            Assert.Contains("ANA LIMA", vendedor.ToString());
            // The till of the seller signed in: none is open yet.
            var caixa = JToken.Parse(((ContentResult)Controller<FechamentoCaixaController>(context).Get()).Content);
            Assert.Equal("Caixa ainda não foi aberto!", (string)caixa["message"]);
        }
    }
}
