/*
 * Drives the Cliente, clienteAtacado and Caixa controller actions against a store database opened
 * through StoreContext and reads their replies as JSON. OpenLibvloja seeds the store code
 * parameter, the store, its branch and a seller, signs that seller in on HttpContext.Current, runs
 * each test's extra SQL and then calls RecreateConfig. The clienteAtacado test changes a parameter
 * afterwards and calls RecreateConfig again. Json accepts either a ContentResult or a JsonResult,
 * whichever an action returns.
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
    /// Web app jobs of the Cliente (find, view, CPF check, loyalty), clienteAtacado (CPF/CNPJ check,
    /// save refused by the rules) and Caixa (open/close the register, cash entries by type) screens,
    /// called through the controller actions.
    /// </summary>
    public class AppClienteCaixaJobTests
    {
        /// <summary>
        /// Store code written to PKT_LOJA_VENDA and LOJAS_VAREJO; the FILIAIS row repeats it as the
        /// literal '000001'.
        /// </summary>
        const string Loja = "000001";
        /// <summary>
        /// CPF with valid check digits; the clienteAtacado test changes its last digit to get one
        /// that fails.
        /// </summary>
        const string CpfValido = "52998224725";
        /// <summary>
        /// Compared with the "type" field of the clienteAtacado replies.
        /// </summary>
        const int Success = 0, Error = 1;   // TypeResult

        static IManager OpenLibvloja(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            // The seller signed in: the client search is narrowed to his store.
            manager.SqlExecute($"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V01', 'ANA', 'ANA LIMA', '{Loja}')");
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("V01"), new string[0]);
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>
        /// Any result other than a ContentResult is cast to JsonResult, so another result type
        /// throws InvalidCastException here.
        /// </summary>
        static JToken Json(ActionResult result)
        {
            if (result is ContentResult content)
                return JToken.Parse(content.Content);
            return JToken.FromObject(((JsonResult)result).Data);
        }

        /// <summary>
        /// One retail client with code C0001 and the valid CPF, in the seeded store and not
        /// enrolled in loyalty (PARTICIPA_FIDELIDADE 0), so the enrol test can see the flag change.
        /// </summary>
        const string ClienteSql = "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC, FILIAL, PF_PJ, PARTICIPA_FIDELIDADE) values ('C0001', 'MARIA SILVA', '" + CpfValido + "', 'LOJA TESTE', '1', 0)";

        // ---- Cliente: find, view, CPF already registered ----

        [Fact]
        public void Cliente_FindsCountsAndShowsTheClientAndRefusesItsCpfAgain()
        {
            OpenLibvloja(ClienteSql);
            var controller = new ClienteController();
            // The context wraps HttpContext.Current, the one whose User OpenLibvloja set to seller
            // V01.
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new System.Web.Routing.RouteData(), controller);

            // Name filter "MARIA", every other filter null, page 0 of 10 rows; Single requires
            // that only the seeded client matches.
            var lista = Json(controller.GetAll("MARIA", null, null, null, null, null, null, null, null, null, null, 0, 10));
            Assert.True((bool)lista["Success"]);
            Assert.Equal("C0001", (string)lista["Itens"].Single()["Codigo"]);
            // The count with the same filter has to agree with the one item listed above.
            Assert.Equal(1, (int)Json(controller.Count("MARIA", null, null, null, null, null, null, null, null, null))["Itens"][0]["Total"]);

            var cliente = Json(controller.Get("C0001"));
            // Trimmed before comparing, so padding of the stored name does not fail the test.
            Assert.Equal("MARIA SILVA", ((string)cliente["Itens"][0]["Nome"]).Trim());

            // A CPF already registered is refused; a free one is accepted.
            Assert.False((bool)Json(controller.ValidaCpf(CpfValido))["Success"]);
            // This CPF is in no CLIENTES_VAREJO row, so it counts as free.
            Assert.True((bool)Json(controller.ValidaCpf("11144477735"))["Success"]);
        }

        // ---- Cliente: enrol in loyalty ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Cliente_EnrolsInLoyaltyOnlyWhereTheDataLayerKeepsIt(bool nativo)
        {
            // With nativo the store is opened with true and nothing is seeded; otherwise the
            // seeded store with client C0001 is used.
            IManager manager;
            if (nativo)
                manager = Interface.CreateManager(StoreContext.Open(true));
            else
                manager = OpenLibvloja(ClienteSql);

            // A new controller with no ControllerContext is enough for this action.
            var resposta = Json(new ClienteController().SetParticipaFidelidade("C0001", true));

            if (nativo)
                Assert.False((bool)resposta["Success"]);   // the native layer has no loyalty flag
            else
            {
                Assert.True((bool)resposta["Success"]);
                // Reading the client back checks that the flag was stored, not only reported as
                // saved.
                Assert.True(Cliente.Get("C0001").Fidelidade);
            }
        }

        // ---- clienteAtacado: CPF/CNPJ check, save refused by the rules ----

        [Fact]
        public void ClienteAtacado_ChecksCpfCnpjDigitsAndReturnsTheRuleThatRefusesASave()
        {
            // The manager is kept because the test changes PARAMETROS later.
            var manager = OpenLibvloja(ClienteSql);
            var controller = new clienteAtacadoController();

            // Masked values are accepted for both a CPF and a CNPJ; changing the CPF's last digit
            // from 5 to 6 gives Error, and so does a blank CPF.
            Assert.Equal(Success, (int)Json(controller.ValidarCpfECnpj("529.982.247-25"))["type"]);
            Assert.Equal(Success, (int)Json(controller.ValidarCpfECnpj("11.222.333/0001-81"))["type"]);
            Assert.Equal(Error, (int)Json(controller.ValidarCpfECnpj("529.982.247-26"))["type"]);
            Assert.Equal(Error, (int)Json(controller.ValidaCpf(" "))["type"]);

            // With CPF required, a new client with the CPF of another is refused with the rule's message.
            manager.SqlExecute("delete from PARAMETROS where PARAMETRO = 'CadastroCPFObrigatorio'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('CadastroCPFObrigatorio', '.T.')");
            manager.RecreateConfig();
            // A new client code with the CPF already seeded for MARIA SILVA; the other required
            // fields are filled, so only the duplicate CPF can refuse the save.
            var novo = new jalriren.entities.Cliente { Codigo = "Novo", Nome = "OUTRA", NomeCompleto = "OUTRA", CPF = CpfValido, PessoaFisica = true, Aniversario = new DateTime(1990, 1, 1) };
            var salvo = Json(controller.Save(novo));
            Assert.Equal(Error, (int)salvo["type"]);
            // The rule's message has to name the CPF in conflict.
            Assert.Contains(CpfValido, (string)salvo["message"]);
        }

        // ---- Caixa: cash entries of a range by entry type, and their totals ----

        [Fact]
        public void Caixa_ChartsTheEntriesOfTheRangeByTypeAndTotalsThem()
        {
            // Type SU moves cash in (E) and SA moves it out (S). Three entries on terminal 001
            // fall in December 2026 (SU 100, SU 50, SA out 30), and one SU of 999 falls on 1
            // November, outside the range.
            OpenLibvloja(
                "insert into LOJA_CAIXA_TIPOS (TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, INDICADOR_MOV_CAIXA, INATIVO) values ('SU', 'SUPRIMENTO', 'E', 0), ('SA', 'SANGRIA', 'S', 0)",
                "insert into LOJA_CAIXA_LANCAMENTOS (TERMINAL, CODIGO_FILIAL, LANCAMENTO_CAIXA, DATA, TIPO_LANCAMENTO_CAIXA, ENTRADA_CAIXA, SAIDA_CAIXA, PERIODO_FECHAMENTO, VALOR_CANCELADO) values " +
                $"('001', '{Loja}', 'L1', '2026-12-10', 'SU', 100, 0, '01', 0), ('001', '{Loja}', 'L2', '2026-12-10', 'SU', 50, 0, '01', 0), ('001', '{Loja}', 'L3', '2026-12-10', 'SA', 0, 30, '01', 0), " +
                $"('001', '{Loja}', 'L4', '2026-11-01', 'SU', 999, 0, '01', 0)");
            var controller = new CaixaController();
            DateTime de = new DateTime(2026, 12, 1), ate = new DateTime(2026, 12, 31);

            // The assertions expect the labels in the order SANGRIA, SUPRIMENTO, with SANGRIA at
            // -30 (money out counted as negative) and SUPRIMENTO at 100 + 50 = 150; the November
            // 999 is left out.
            var chart = Json(controller.ChartAllByTipoLancamento(de, ate, "001", null, null));
            Assert.True((bool)chart["success"], (string)chart["message"]);
            Assert.Equal(new[] { "SANGRIA", "SUPRIMENTO" }, chart["data"]["labels"].Select(l => ((string)l).Trim()));
            Assert.Equal(new[] { -30m, 150m }, chart["data"]["valores"].Select(v => (decimal)v));

            var lista = Json(controller.GetAll(de, ate, "001", null, null, null, null, 0, 10));
            Assert.True((bool)lista["success"], (string)lista["message"]);
            // Three rows: the December entries only.
            Assert.Equal(3, (int)lista["data"]["total"]);
        }
    }
}
