using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using jalriren.app;
using jalriren.app.Controllers;
using jalriren.biz;
using jalriren.data;
using jalriren.entities;
using jalriren.stubs.webapis;
using jalriren.stubs.webapis.Fidelidade;
using jalriren.stubs.webapis.Shipay;
using jalriren.stubs.webapis.ValeProduto;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The jobs of the outside web APIs through the web app's controllers: loyalty (FidelidadeController),
    /// gift vouchers (ValeProdutoController) and Shipay (ShipayController), each against its stand-in
    /// (stubs/WebApis) on a free port that the store's setting (database extended property) points at.
    /// </summary>
    public class AppParceirosJobTests : IDisposable
    {
        const string Loja = "000001";
        const string Cpf = "52998224725";
        readonly string pasta = Path.Combine(Path.GetTempPath(), "jalriren-tests", Guid.NewGuid().ToString("N"));
        ApiServer servidor;

        public void Dispose()
        {
            servidor?.Stop();
        }

        static int PortaLivre()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A libvloja store with its seller and client, the service switched on with a key and its endpoint at the stand-in.</summary>
        IManager Loja_(string servico, ApiServer stand_in, params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            int porta = PortaLivre();
            servidor = stand_in;
            servidor.Start(porta);
            foreach (var sql in new[]
            {
                Param("PKT_LOJA_VENDA", Loja), Param("TerminalUnico", ".T."), Param("TerminalCorrente", "001"),
                Param(servico + ".Ativo", ".T."), Param(servico + ".ChaveCliente", "CHAVE-LOJA"),
                $"EXEC sp_addextendedproperty @name = '{servico}.EndPointAPI', @value = 'http://127.0.0.1:{porta}'",
                $"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')",
                "insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12.345.678/0001-99')",
                "insert into CADASTRO_CLI_FOR (NOME_CLIFOR, RAZAO_SOCIAL, CIDADE, UF, INATIVO) values ('LOJA TESTE', 'LOJA TESTE LTDA', 'SAO PAULO', 'SP', 0)",
                $"insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC, FILIAL, PF_PJ) values ('C0001', 'MARIA SILVA', '{Cpf}', 'LOJA TESTE', '1')",
            }.Concat(extraSql))
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        static string Param(string parametro, string valor) =>
            $"delete from PARAMETROS where PARAMETRO = '{parametro}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{parametro}', '{valor}')";

        static T Controller<T>() where T : Controller, new()
        {
            var controller = new T();
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            return controller;
        }

        static JToken Json(ActionResult result) => JToken.FromObject(((JsonResult)result).Data);

        [Fact]
        public void Fidelidade_CreditRaisesTheBalanceAndARedemptionAboveItIsRefused()
        {
            Loja_("Fidelidade", new FidelidadeServer(Path.Combine(pasta, "saldos.json")));
            var controller = Controller<FidelidadeController>();

            string token = (string)Json(controller.GetToken());
            Assert.Contains("\"sucesso\":true", (string)Json(controller.SetCredito(token, Cpf, "-41", 50m, "Troco vendas"))["credito"]);
            Assert.Equal(50m, (decimal)JToken.Parse((string)Json(controller.GetInfo(token, "529.982.247-25")))["saldo"]);

            var recusado = JToken.Parse((string)Json(controller.SetResgate(token, Cpf, "-42", 80m, 100m))["resgate"]);
            Assert.False((bool)recusado["sucesso"]);
            Assert.True((bool)JToken.Parse((string)Json(controller.SetResgate(token, Cpf, "-42", 30m, 100m))["resgate"])["sucesso"]);
            Assert.Equal(20m, (decimal)JToken.Parse((string)Json(controller.GetInfo(token, Cpf)))["saldo"]);
        }

        [Fact]
        public void ValeProduto_TheCardIsLookedUpWithItsStoreAndOnlyOpenCardsAreListedAsOpen()
        {
            Directory.CreateDirectory(pasta);
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ValeProdutoServer).Assembly.Location), "ValeProduto", "cartoes.json"), Path.Combine(pasta, "cartoes.json"));
            Loja_("ValeProduto", new ValeProdutoServer(Path.Combine(pasta, "cartoes.json"), 365));
            var controller = Controller<ValeProdutoController>();

            var cartao = Json(controller.ConsultarCartao("900000000000001"));
            Assert.True((bool)cartao["Success"], (string)cartao["Message"]);
            Assert.Equal(100.0, (double)cartao["Itens"][0]["Cartao"]["ValorEmAberto"]);
            Assert.Equal("LOJA TESTE", ((string)cartao["Itens"][0]["FilialCartao"]["Nome"]).Trim());

            var abertos = Json(controller.ConsultarCartoes(null, null, null, null, null, null, Loja, true));
            Assert.Equal(new[] { "900000000000001" }, abertos["Itens"][0]["itens"].Select(c => (string)c["NumeroCartao"]));
        }

        /// <summary>
        /// Runs an async action of the web app as its host does: the awaits of the action continue on other
        /// threads, which see the request's context only through what the app's action filter sets.
        /// </summary>
        static JToken Executar(Func<System.Threading.Tasks.Task<ActionResult>> acao)
        {
            var contexto = SynchronizationContext.Current;
            var pedido = HttpContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                var filtro = new RequestContextFilter();
                filtro.OnActionExecuting(new ActionExecutingContext { ActionDescriptor = new System.Web.Mvc.Async.TaskAsyncActionDescriptor(
                    typeof(ShipayController).GetMethod("ExecuteOrder"), "ExecuteOrder", new System.Web.Mvc.Async.ReflectedAsyncControllerDescriptor(typeof(ShipayController))) });
                var resultado = acao().GetAwaiter().GetResult();
                filtro.OnActionExecuted(null);
                return Json(resultado);
            }
            finally
            {
                HttpContext.Current = pedido;
                SynchronizationContext.SetSynchronizationContext(contexto);
            }
        }

        [Fact]
        public void Shipay_OrderIsMadePendingThenPaidThroughTheWalletAndAnotherIsCancelled()
        {
            var manager = Loja_("Shipay", new ShipayServer(Path.Combine(pasta, "pedidos.json"), new[] { "pix" }),
                Param("PKT_LOJA_VENDEDOR", "V1"), Param("PKT_LOJA_OPERACAO", "01"), Param("PermiteVendaSemCliente", ".T."),
                $"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V1', 'ANA', 'ANA LIMA', '{Loja}')",
                "insert into LOJA_OPERACOES_VENDA (OPERACAO_VENDA, CODIGO_TAB_PRECO) values ('01', 'VJ')",
                "insert into TABELAS_PRECO (CODIGO_TAB_PRECO, TABELA, MOEDA) values ('VJ', 'VAREJO', 'R$')",
                "insert into SEQUENCIAIS (TABELA_COLUNA, SEQUENCIA, TAMANHO) values ('LOJA_PEDIDO.PEDIDOPOCKET', '000041', 6)");
            var vendedor = new entities.Vendedor { Codigo = "V1", Nome = "ANA" };
            string pedido = biz.Pedido.Save(new entities.Pedido { Vendedor = vendedor, Operador = vendedor }).Numero;
            var controller = Controller<ShipayController>();

            var ordem = Executar(() => controller.ExecuteOrder(pedido, 35m, "pix", Cpf));
            Assert.True((bool)ordem["Success"], (string)ordem["Message"]);
            var resposta = ordem["Itens"][0]["response"];
            Assert.Equal(ShipayStatusResult.pending, ordem["Itens"][0]["statusPay"].ToObject<ShipayStatusResult>());
            string orderId = (string)resposta["order_id"], shipayId = (string)resposta["shipay_id"];
            Assert.Equal(ShipayStatusResult.pending, Executar(() => controller.GetStatusShiPay(orderId, pedido, 35m, "pix", shipayId)).ToObject<ShipayStatusResult>());

            // The buyer pays in the wallet: the stand-in's own route.
            using (var http = new HttpClient())
                http.PostAsync(manager.Config.Shipay.EndPointAPI + "/pagar/" + orderId, new StringContent("")).Result.EnsureSuccessStatusCode();
            Assert.Equal(ShipayStatusResult.approved, Executar(() => controller.GetStatusShiPay(orderId, pedido, 35m, "pix", shipayId)).ToObject<ShipayStatusResult>());

            // Another charge of the order, dropped: the pending one is cancelled at Shipay.
            string outra = (string)Executar(() => controller.ExecuteOrder(pedido, 10m, "pix", Cpf))["Itens"][0]["response"]["order_id"];
            Assert.Empty(Executar(() => controller.CancelIgnoredOrder(outra, pedido))["Messages"]);   // the action tells no success, only errors
            Assert.Equal("cancelled", (string)JObject.Parse(File.ReadAllText(Path.Combine(pasta, "pedidos.json")))[outra]["status"]);
        }
    }
}
