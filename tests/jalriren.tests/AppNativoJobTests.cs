/*
 * Every test starts with OpenStore, which writes one store, two sellers and one terminal straight
 * into the base tables, rebuilds the manager's config and signs in seller 001002 on
 * HttpContext.Current. Each test then adds its own rows with SqlExecute and named parameters and
 * calls biz classes or controllers. The Json helper turns their answers into JToken, whether they
 * come back as ContentResult or JsonResult. The GUIDs of the store, sellers and terminal are
 * static, so every test of the run uses the same values, and other classes of the assembly can
 * reach them.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.biz;
using jalriren.data;
using jalriren.data.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs in Nativo=true mode on a new nativedata database: what one job writes into the base
    /// tables (Object, Contact, Customer, Seller, CashRegister, CashRegisterEntry, RetailTicket) is what
    /// the next reads through the C* views. Sign-in, Caixa, Cliente, Ticket, vendedor and Usuario.
    /// </summary>
    public class AppNativoJobTests
    {
        const string Loja = "000001";
        internal static readonly Guid LojaID = Guid.NewGuid(), Ana = Guid.NewGuid(), Bia = Guid.NewGuid(), Caixa = Guid.NewGuid();

        /// <summary>The store 000001 with its terminal 001 and two sellers (001002 a manager and cashier, key 1234).</summary>
        internal static jalriren.nativedata.Manager OpenStore()
        {
            // The cast to jalriren.nativedata.Manager throws InvalidCastException if the factory
            // returns another manager type.
            var manager = (jalriren.nativedata.Manager)Interface.CreateManager(StoreContext.Open(true));
            // Only 001002 has AllowsConfiguration and IsCashier set and has Contact and user rows,
            // while 001003 is active with neither flag and a different password. The single
            // CashRegister has code 001, which matches POS.TerminalCorrente, and
            // IsCustomerTerminal 1.
            manager.SqlExecute(@"update parameter set value = @loja where name = 'POS.Filial.Codigo';
                update parameter set value = 'true' where name = 'POS.TerminalUnico';
                update parameter set value = '001' where name = 'POS.TerminalCorrente';
                insert into [Object] (ID, Code, Name, Active) values (@lojaID, @loja, 'LOJA TESTE', 1), (@ana, '001002', 'ANA', 1), (@bia, '001003', 'BIA', 1);
                insert into BusinessUnit (ID) values (@lojaID);
                insert into BusinessPartner (ID, FederalIdentity, FullName) values (@lojaID, '12345678000199', 'LOJA TESTE LTDA');
                insert into Seller (ID, BusinessUnitID, Active, Password, AllowsConfiguration, IsCashier) values
                    (@ana, @lojaID, 1, pwdencrypt('1234'), 1, 1), (@bia, @lojaID, 1, pwdencrypt('4321'), 0, 0);
                insert into Contact (ID, FullName) values (@ana, 'ANA LIMA');
                insert into [user] (ID, EMAIL) values (@ana, 'ana@loja.com');
                insert into CashRegister (ID, Code, IP, BusinessUnitID, IsCustomerTerminal) values (@caixa, '001', '127.0.0.1', @lojaID, 1)",
                new PairColumnValue("@loja", Loja), new PairColumnValue("@lojaID", LojaID), new PairColumnValue("@ana", Ana),
                new PairColumnValue("@bia", Bia), new PairColumnValue("@caixa", Caixa));
            // RecreateConfig comes after the writes, and SignIn then reads manager.Config built
            // from these rows.
            manager.RecreateConfig();
            // The request's user becomes 001002 with no roles, the same code the tests pass as the
            // seller.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("001002"), new string[0]);
            return manager;
        }

        static JToken Json(ActionResult result)
        {
            // Some actions return a ContentResult holding JSON text, which is parsed. Any other
            // result is cast to JsonResult, so a different result type fails with
            // InvalidCastException.
            if (result is ContentResult content)
                return JToken.Parse(content.Content);
            return JToken.FromObject(((JsonResult)result).Data);
        }

        [Fact]
        public void SignIn_ReadsTheSellerAndTheStoreFromTheViews()
        {
            var manager = OpenStore();
            // The one terminal written with IsCustomerTerminal 1 is read back as the single
            // terminal type CadCliente.
            Assert.Equal("CadCliente", manager.Config.TiposTerminal.Single().Cod);

            var filial = new jalriren.biz.support.AutentificarBiz().GetFilial("001002", "1234");
            Assert.Equal("001002", filial.vendedor.codigo);
            Assert.Equal("LOJA TESTE", filial.nome);
            // The code is right but 4321 is the other seller's password, so GetFilial must throw
            // UnauthorizedAccessException instead of returning a store.
            Assert.Throws<UnauthorizedAccessException>(() => new jalriren.biz.support.AutentificarBiz().GetFilial("001002", "4321"));

            var info = new jalriren.biz.support.SecurityBiz().GetInfo("001002");
            Assert.Equal("ANA", info.vendedor.nome);
            Assert.Equal(1, info.caixa.numero);

            var vendedor = Json(new vendedorController().Get("001002"));
            Assert.Equal("001002", (string)vendedor["Codigo"]);
            // Both flags are true for 001002, the only seller written with AllowsConfiguration and
            // IsCashier set to 1.
            Assert.True((bool)vendedor["IndicaGerente"]);
            Assert.True((bool)vendedor["IndicaOperador"]);
            Assert.Equal(LojaID, (Guid)vendedor["Filial"]["ID"]);
            Assert.Equal("LOJA TESTE", (string)vendedor["Filial"]["Nome"]);

            // The address is passed with its local part in upper case, so the lookup has to ignore
            // case to return 001002.
            Assert.Equal("001002", (string)Json(new UsuarioController().ValidateMail("ANA@loja.com"))["codigo"]);
        }

        [Fact]
        public void Caixa_ListsTodaysEntriesTotalsThemAndCancelsOne()
        {
            var manager = OpenStore();
            Guid abertura = Guid.NewGuid(), suprimento = Guid.NewGuid(), sangria = Guid.NewGuid();
            // Opening and supply are types with TipoMovimentacao 0, and withdrawal has 1, with its
            // amount stored as -30. All three entries are on terminal 001, period 01 and today's
            // Date, which are the values GetAllHoje is asked for. The cancellation reason row is
            // there for the Cancel call at the end.
            manager.SqlExecute(@"insert into CTipoLancamentoCaixa (ID, Codigo, Nome, TipoMovimentacao, Ativo) values
                    (@abertura, '00', 'ABERTURA', 0, 1), (@suprimento, '01', 'SUPRIMENTO', 0, 1), (@sangria, '02', 'SANGRIA', 1, 1);
                insert into LOJA_MOTIVOS_CANCELAMENTOS (MOTIVO_CANCELAMENTO, DESC_MOTIVO) values ('01', 'DESISTENCIA');
                insert into CashRegisterEntry (ID, BusinessUnitID, CashRegisterID, Code, Period, CashRegisterEntryTypeID, SellerID, Date, EntryOn, Amount, History) values
                    (newid(), @lojaID, @caixa, '000001', '01', @abertura, @ana, @hoje, getdate(), 0, 'ABERTURA'),
                    (newid(), @lojaID, @caixa, '000002', '01', @suprimento, @ana, @hoje, getdate(), 100, 'TROCO'),
                    (newid(), @lojaID, @caixa, '000003', '01', @sangria, @ana, @hoje, getdate(), -30, 'RETIRADA')",
                new PairColumnValue("@abertura", abertura), new PairColumnValue("@suprimento", suprimento), new PairColumnValue("@sangria", sangria),
                new PairColumnValue("@lojaID", LojaID), new PairColumnValue("@caixa", Caixa), new PairColumnValue("@ana", Ana), new PairColumnValue("@hoje", DateTime.Today));
            var controller = new CaixaController();

            var hoje = Json(controller.GetAllHoje("001", "01", null, null));
            Assert.True((bool)hoje["success"], (string)hoje["message"]);
            var lancamentos = hoje["data"]["lancamentos"];
            Assert.Equal(3, lancamentos.Count());
            var sangriaLida = lancamentos.Single(l => (string)l["Codigo"] == "000003");
            // The stored -30 is read back as an outflow of 30, with the seller and the store
            // filled in from the views.
            Assert.Equal(30m, (decimal)sangriaLida["Saida"]);
            Assert.Equal("RETIRADA", (string)sangriaLida["Historico"]);
            Assert.Equal("001002", (string)sangriaLida["CaixaVendedor"]["Codigo"]);
            Assert.Equal("LOJA TESTE", (string)sangriaLida["Filial"]["Nome"]);

            var totais = Json(controller.GetHojeTotais("001", "01", null));
            // Inflows total 0 + 100 = 100 from the two type-0 entries, and outflows total 30 from
            // the withdrawal.
            Assert.Equal(100m, (decimal)totais["totalEntradas"]);
            Assert.Equal(30m, (decimal)totais["totalSaidas"]);

            var cancelado = Json(controller.Cancel("000002", "001", "01"));
            Assert.True((bool)cancelado["success"], (string)cancelado["message"]);
            // After Cancel the entry is still in CashRegisterEntry, now with CancelledOn filled
            // in.
            Assert.NotNull(manager.SqlQueryUniq("select CancelledOn from CashRegisterEntry where Code = '000002'"));
        }

        [Fact]
        public void Cliente_RegisteredIsFoundByCpfAndByName()
        {
            OpenStore();
            var controller = new ClienteController();
            // This controller is given a ControllerContext over the current request, while the
            // other controllers in this file are used without one.
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);
            var novo = new jalriren.entities.Cliente { Nome = "MARIA", NomeCompleto = "MARIA SILVA", CPF = "52998224725", PessoaFisica = true, Aniversario = new DateTime(1990, 1, 1) };

            var salvo = Json(controller.Save(novo));
            Assert.True((bool)salvo["Success"], salvo.ToString());

            // GetAll takes the name as its first argument, the CPF as its third, and page 0 of
            // size 10 as its last two. Exactly one client must match, with the non-empty code that
            // Save gave it.
            var porCpf = Json(controller.GetAll(null, null, "52998224725", null, null, null, null, null, null, null, null, 0, 10));
            Assert.True((bool)porCpf["Success"], porCpf.ToString());
            var codigo = (string)porCpf["Itens"].Single()["Codigo"];
            Assert.False(string.IsNullOrEmpty(codigo));

            var porNome = Json(controller.GetAll("MARIA SILVA", null, null, null, null, null, null, null, null, null, null, 0, 10));
            Assert.Equal(codigo, (string)porNome["Itens"].Single()["Codigo"]);
            var cliente = Json(controller.Get(codigo))["Itens"][0];
            Assert.Equal("MARIA SILVA", ((string)cliente["NomeCompleto"]).Trim());
            Assert.True((bool)cliente["PessoaFisica"]);
        }

        [Fact]
        public void Ticket_ListsTheStoresTicketsWithTheirTotals()
        {
            var manager = OpenStore();
            var ticket = Guid.NewGuid();
            // The ticket's code 000123 sits in the Object row with the same ID, and the totals sit
            // in RetailTicket: a subtotal of 100, minus a discount of 10, plus an increase of 5,
            // gives the 95 stored as TotalAmount.
            manager.SqlExecute(@"insert into [Object] (ID, Code) values (@ticket, '000123');
                insert into RetailTicket (ID, BusinessUnitID, CashRegisterID, SellerID, DateOfIssue, StartedOn, FinishedOn, StatusCode, Period,
                    TotalQtty, Subtotal, DiscountAmount, IncreaseAmount, TotalAmount)
                    values (@ticket, @lojaID, @caixa, @ana, @hoje, getdate(), getdate(), '1', '01', 2, 100, 10, 5, 95)",
                new PairColumnValue("@ticket", ticket), new PairColumnValue("@lojaID", LojaID), new PairColumnValue("@caixa", Caixa),
                new PairColumnValue("@ana", Ana), new PairColumnValue("@hoje", DateTime.Today));

            // Passing today as both ends of the date range, with page 0 of size 10, picks up the
            // single ticket issued today.
            var lista = Json(new TicketController().GetAll(null, null, null, DateTime.Today, DateTime.Today, null, null, null, null, null, null, null, 0, 10, null));
            var venda = lista.Single();
            Assert.Equal("000123", (string)venda["Ticket"]);
            Assert.Equal(95m, (decimal)venda["Total"]);
            Assert.Equal(5m, (decimal)venda["Acrescimo"]);
            Assert.Equal("001002", (string)venda["Vendedor"]["Codigo"]);
        }
    }
}
