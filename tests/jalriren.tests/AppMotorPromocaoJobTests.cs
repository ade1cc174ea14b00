/*
 * Each test gets a new instance of the class, as xUnit does, so the constructor writes the
 * promotion JSON to its own temporary file, starts a MotorPromocaoServer on a loopback port picked
 * just before, and Dispose stops that server after the test. The controller tests point the
 * Galgo.Url and Galgo.TokenKey settings at the server and read the action's JSON back through
 * JToken. The last test instead writes the endpoint as a database extended property and checks the
 * rows that biz.MotorPromocao.Sync leaves in the store tables.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using Interface = jalriren.biz.Interface;
using Pedido = jalriren.entities.Pedido;
using ItemPedido = jalriren.entities.ItemPedido;
using Produto = jalriren.entities.Produto;
using jalriren.stubs.motorpromocao;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Promotions: the MotorPromocao screen's jobs (apply the promotions to an order, synchronise the
    /// promotions) through the Galgo SDK, and biz.MotorPromocao.Sync storing the engine's promotions in
    /// the store database, against the promotion engine stand-in holding "10% on 2 pieces of grife
    /// JALRIREN".
    /// </summary>
    public class AppMotorPromocaoJobTests : IDisposable
    {
        /// <summary>
        /// The promotion, its rule and its benefit are linked by IDs: the rule's MotorPromocaoID is
        /// the promotion's ID, and the benefit's MotorPromocaoRegraID is the rule's ID. The rule
        /// asks for a quantity of 2 of attribute GRIFE with value JALRIREN, and the benefit holds
        /// the value 10 that the tests expect as a 10% discount.
        /// </summary>
        const string Promocoes = @"{
  ""SyncMotorParametro"": { ""Id"": ""5d0c3b59-3a3c-4d8e-9a51-6f0d6f1f7a01"", ""Nome"": ""MaiorValor"", ""Valor"": false, ""CriadoEm"": ""2026-01-01T00:00:00"" },
  ""ListMotorPromocao"": [ { ""ID"": ""0b6c1b2e-6f1e-4c8a-9d7e-1a2b3c4d5e01"", ""Ativo"": true, ""Codigo"": ""P10"", ""Titulo"": ""10% na grife JALRIREN"", ""Descricao"": ""2 peças"",
      ""LojasPermitidasTipo"": 0, ""FormasPgtoPermitidasTipo"": 0, ""ValidadeDe"": ""2020-01-01T00:00:00"", ""ValidadeAte"": ""2099-12-31T23:59:59"" } ],
  ""ListMotorPromocaoRegras"": [ { ""ID"": ""0b6c1b2e-6f1e-4c8a-9d7e-1a2b3c4d5e02"", ""MotorPromocaoID"": ""0b6c1b2e-6f1e-4c8a-9d7e-1a2b3c4d5e01"", ""Descricao"": ""2 peças da grife"",
      ""NomeAtributo1"": ""GRIFE"", ""ValorAtributo1"": ""JALRIREN"", ""QuantidadeAtributo1"": 2, ""TipoRegra"": 0 } ],
  ""ListMotorPromocaoBeneficios"": [ { ""ID"": ""0b6c1b2e-6f1e-4c8a-9d7e-1a2b3c4d5e03"", ""MotorPromocaoRegraID"": ""0b6c1b2e-6f1e-4c8a-9d7e-1a2b3c4d5e02"", ""BeneficioTipo"": 1, ""TipoDesconto1"": 0, ""BeneficioValor1"": 10 } ]
}";

        readonly MotorPromocaoServer _motor;
        readonly string _url;

        public AppMotorPromocaoJobTests()
        {
            // A new GUID in the name keeps the files of tests running side by side apart, and
            // CreateDirectory does nothing when the folder already exists.
            var arquivo = Path.Combine(Path.GetTempPath(), "jalriren-tests", Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, Promocoes);
            // Binding to port 0 lets the system pick an unused loopback port, and the listener is
            // stopped at once so the server can take that same port.
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            var porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            _motor = new MotorPromocaoServer(porta, arquivo);
            _motor.Start();
            _url = $"http://127.0.0.1:{porta}";
        }

        public void Dispose() => _motor.Dispose();

        static MotorPromocaoController Controller()
        {
            // The store context is opened before the controller is built, and the
            // ControllerContext wraps HttpContext.Current so the action sees the test's request.
            StoreContext.Open(false);
            var controller = new MotorPromocaoController();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        static ItemPedido Item(int item, string grife, decimal preco) =>
            new ItemPedido { ID = Guid.NewGuid(), Item = item, Quantidade = 1, PrecoLiquido = preco, Produto = new Produto { Codigo = "P" + item, Grife = grife } };

        [Fact]
        public void ConsultarMotorPedido_GivesTheDiscountsOfTheEnginesPromotionsOnceTheRuleIsMet()
        {
            var controller = Controller();
            StoreContext.SetAppSetting("Galgo.Url", _url);
            StoreContext.SetAppSetting("Galgo.TokenKey", "loja-teste");

            // Two JALRIREN items meet the 2-piece rule, so 10% of 100 gives 10 and 10% of 50 gives
            // 5. The OUTRA item at 80 gets 0 and no eligible promotion, which gives the expected
            // 10, 5, 0.
            var pedido = new Pedido { Itens = new[] { Item(1, "JALRIREN", 100), Item(2, "JALRIREN", 50), Item(3, "OUTRA", 80) }.ToList() };
            var itens = JToken.FromObject(((JsonResult)controller.ConsultarMotorPedido(pedido)).Data)["retornoMotor"]["Pedido"]["Itens"];
            Assert.Equal(new[] { 10m, 5m, 0m }, itens.Select(i => (decimal)i["DescontoPromocional"]));
            Assert.Equal("10% na grife JALRIREN", (string)itens[0]["PromocoesConsiderada"]);
            Assert.Empty(itens[2]["PromocoesElegiveis"]);

            // One piece of the grife: eligible, no discount, an alert.
            var umaPeca = JToken.FromObject(((JsonResult)controller.ConsultarMotorPedido(new Pedido { Itens = new[] { Item(1, "JALRIREN", 100) }.ToList() })).Data)["retornoMotor"]["Pedido"]["Itens"].Single();
            Assert.Equal(0m, (decimal)umaPeca["DescontoPromocional"]);
            Assert.Equal("10% na grife JALRIREN", (string)umaPeca["PromocoesElegiveis"].Single());
            Assert.Single(umaPeca["PromocoesAlertas"]);
        }

        [Fact]
        public void Sync_AnswersSuccessFromTheEngine()
        {
            var controller = Controller();
            StoreContext.SetAppSetting("Galgo.Url", _url);
            StoreContext.SetAppSetting("Galgo.TokenKey", "loja-teste");
            Assert.True((bool)JToken.FromObject(((JsonResult)controller.Sync()).Data)["Success"]);

            // Without the store's token the engine refuses.
            StoreContext.SetAppSetting("Galgo.TokenKey", "");
            // Only the token changes on the same controller before this call, yet the answer turns
            // to false, so the setting is read again after the first call.
            Assert.False((bool)JToken.FromObject(((JsonResult)controller.Sync()).Data)["Success"]);
        }

        [Fact]
        public void BizSync_StoresTheEnginesPromotionsInTheStoreDatabase()
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // The engine's address goes in as a database extended property rather than an app
            // setting. The parameter row is deleted before the insert so the test can run on a
            // database that already holds it, and RecreateConfig comes after both writes.
            manager.SqlExecute($"EXEC sp_addextendedproperty @name = 'MotorPromocao.EndPointAPI', @value = '{_url}'");
            manager.SqlExecute("delete from PARAMETROS where PARAMETRO = 'Fidelidade.ChaveCliente'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('Fidelidade.ChaveCliente', 'JALRIREN')");
            manager.RecreateConfig();

            jalriren.biz.MotorPromocao.Sync();
            // Trim and ToUpperInvariant make these checks ignore padding and letter case in the
            // stored text, and the invariant culture parses the decimal the same way whatever
            // culture the machine uses.
            Assert.Equal("P10", manager.SqlQueryUniq("select Codigo from MotorPromocao").Trim());
            Assert.Equal("GRIFE", manager.SqlQueryUniq("select NomeAtributo1 from MotorPromocaoRegras").Trim().ToUpperInvariant());
            Assert.Equal(10m, decimal.Parse(manager.SqlQueryUniq("select BeneficioValor1 from MotorPromocaoBeneficios"), System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
