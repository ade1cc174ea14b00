/*
 * Exercises the Ticket, SugestaoTransferencia, Consignacao and Usuario controllers through their
 * actions on a seeded store database. OpenLibvloja prepares the non-native layout. It sets the
 * store parameter, inserts the store and branch rows, runs any extra SQL, calls RecreateConfig and
 * returns the manager. Json turns both ContentResult (by parsing its text) and JsonResult (by
 * serialising Data) into a JToken, so every assertion indexes fields the same way. The
 * card-cancellation test runs on both layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.biz;
using jalriren.data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs of the Ticket (card cancellation queue), SugestaoTransferencia (list, count and
    /// pending items), Consignacao (types, one consignment) and Usuario (seller by e-mail) screens,
    /// called through the controller actions.
    /// </summary>
    public class AppTicketConsignacaoJobTests
    {
        /// <summary>
        /// The FILIAIS insert and several test inserts write '000001' literally, so they must stay
        /// equal to this constant.
        /// </summary>
        const string Loja = "000001";

        /// <summary>
        /// The extra statements run in the order given, after the base store rows and before
        /// RecreateConfig.
        /// </summary>
        static IManager OpenLibvloja(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Deleting before inserting keeps a single PKT_LOJA_VENDA row.
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>
        /// Some actions return raw JSON text and others a JsonResult. Any other result type throws
        /// InvalidCastException.
        /// </summary>
        static JToken Json(ActionResult result)
        {
            if (result is ContentResult content)
                return JToken.Parse(content.Content);
            return JToken.FromObject(((JsonResult)result).Data);
        }

        // ---- Ticket: cancel the card (TEF) payment ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Ticket_QueuesTheCardCancellationAndReadsItsStatus(bool nativo)
        {
            var manager = Interface.CreateManager(StoreContext.Open(nativo));
            var controller = new TicketController();
            var id = Guid.NewGuid().ToString();
            var idTef = Guid.NewGuid().ToString();
            // Only the non-native layout gets a TEF_QUEUE row carrying idTef before the
            // cancellation is queued.
            if (!nativo)
                manager.SqlExecute($"insert into TEF_QUEUE (ID) values ('{idTef}')");

            Assert.True((bool)Json(controller.InsertTEFCancel(id, idTef))["IsSuccess"]);
            // Right after queuing, the status read by the same id starts with the initial step
            // text.
            Assert.StartsWith("0 - Iniciando", (string)Json(controller.GetStatusTEFCancel(id)));

            // Confirming a cancellation nobody queued fails with the data layer's message.
            var confirma = Json(controller.ConfirmaCancelamentoTEF(Guid.NewGuid().ToString(), "1", null));
            // A random id matches no queued cancellation, so the response reports failure with the
            // data layer's message.
            Assert.False((bool)confirma["IsSuccess"]);
            Assert.Contains("não encontradas", (string)confirma["Message"]);
        }

        // ---- Ticket: cancel a ticket ----

        [Fact]
        public void Ticket_CancelZeroesTheTicketAndKeepsWhatWasCancelled()
        {
            // Ticket T1 is worth 100, with 2 pieces and 100 paid, in store '000001'.
            var manager = OpenLibvloja("insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA, VALOR_TIKET, QTDE_TOTAL, VALOR_PAGO) values ('000001', 'T1', '2026-12-01', 100, 2, 100)");
            var controller = new TicketController();

            Assert.True((bool)Json(controller.CancelarTicket("T1", new DateTime(2026, 12, 1), "DESISTENCIA"))["IsSuccess"]);
            var venda = manager.SqlQuery("select VALOR_TIKET, VALOR_CANCELADO, TOTAL_QTDE_CANCELADA from LOJA_VENDA where TICKET = 'T1'").DataTable.Rows[0];
            // After the cancel, the ticket value is zeroed while VALOR_CANCELADO and
            // TOTAL_QTDE_CANCELADA keep the former 100 and 2.
            Assert.Equal(0m, venda["VALOR_TIKET"].ToDecimal());
            Assert.Equal(100m, venda["VALOR_CANCELADO"].ToDecimal());
            Assert.Equal(2, venda["TOTAL_QTDE_CANCELADA"].ToInt32());

            // An empty ticket code is refused.
            Assert.False((bool)Json(controller.CancelarTicket("", new DateTime(2026, 12, 1), null))["IsSuccess"]);
        }

        // ---- SugestaoTransferencia: list / count, pending items by suggestion ----

        [Fact]
        public void SugestaoTransferencia_ListsWithItemsCountsAndGroupsThePendingOnes()
        {
            // Suggestion S1 has three items for P1. Two go to LOJA DOIS with quantities 2 and 3,
            // and one goes to LOJA TRES with quantity 0.
            OpenLibvloja(
                "insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000002', 'LOJA DOIS'), ('000003', 'LOJA TRES')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE) values ('P1', 'CAMISA', 'G1')",
                "insert into PRODUTOS_TAMANHOS (GRADE, TAMANHO_1, TAMANHO_2) values ('G1', 'P', 'M')",
                "insert into ESTOQUE_SUGESTAO_TRANSFERENCIA (SUGESTAO_TRANSFERENCIA, DESC_SUGESTAO, EMISSAO) values ('S1', 'REPOSICAO', '2026-12-01')",
                "insert into ESTOQUE_SUGESTAO_PRODUTO (SUGESTAO_TRANSFERENCIA, FILIAL, FILIAL_DESTINO, PRODUTO, COR_PRODUTO, QTDE, SA_1, LANCADO_LOJA) values " +
                "('S1', 'LOJA TESTE', 'LOJA DOIS', 'P1', 1, 2, '2', 0), ('S1', 'LOJA TESTE', 'LOJA DOIS', 'P1', 2, 3, '3', 0), ('S1', 'LOJA TESTE', 'LOJA TRES', 'P1', 1, 0, '0', 0)");
            var controller = new SugestaoTransferenciaController();

            // GetAll, with filters null and paging 0 and 10, lists S1 with all three items,
            // including the one of quantity zero.
            var lista = Json(controller.GetAll(null, null, null, null, null, 0, 10));
            Assert.Equal("S1", (string)lista.Single()["Codigo"]);
            Assert.Equal(3, lista.Single()["Itens"].Count());
            Assert.Equal(1, (int)Json(controller.Count(null, null, null, null, null))["iFilteredRecords"]);
            // Passing "S2" as the second Count argument matches no suggestion, so the count is 0.
            Assert.Equal(0, (int)Json(controller.Count(null, "S2", null, null, null))["iFilteredRecords"]);

            // Only items with a quantity, one group per suggestion and destination store.
            var pendentes = Json(controller.GetAllPendente());
            // Dropping the zero-quantity LOJA TRES item leaves a single group. Its "vendedor"
            // carries the destination store code 000002, and its ids hold the quantities 2 and 3.
            var grupo = pendentes.Single();
            Assert.Equal("S1", (string)grupo["sugestao"]["Codigo"]);
            Assert.Equal("000002", (string)grupo["vendedor"]["Codigo"]);
            Assert.Equal(new[] { 2, 3 }, grupo["ids"].Select(i => (int)i["Quantidade"]).OrderBy(q => q));
        }

        // ---- Consignacao: types offered, one consignment ----

        [Fact]
        public void Consignacao_OffersTheConsignmentTypesAndRefusesAnUnknownCode()
        {
            // Two reservation types are seeded. Only the one with INDICA_TIPO_RESERVA 2,
            // CONSIGNACAO, is offered.
            OpenLibvloja("insert into LOJA_RESERVA_TIPO (CODIGO_RESERVA, TIPO_RESERVA, INDICA_TIPO_RESERVA) values ('01', 'RESERVA', 1), ('02', 'CONSIGNACAO', 2)");
            var controller = new ConsignacaoController();

            var tipos = Json(controller.GetAllTiposConsignacao())["data"]["tiposConsignacao"];
            Assert.Equal("CONSIGNACAO", (string)tipos.Single()["Nome"]);

            // Code "X" matches nothing, and the response is still a success with an empty list and
            // a total quantity of 0.
            var resposta = Json(controller.GetConsignacoes(null, "X", null, null, null, null, null, 0));
            Assert.True((bool)resposta["success"]);
            Assert.Empty(resposta["data"]["consignacoes"]);
            Assert.Equal(0, (int)resposta["data"]["totalizadores"]["quantidade"]);
        }

        // ---- Consignacao: print the shipment receipt ----

        [Fact]
        public void Consignacao_QueuesTheShipmentReceiptForThePrinter()
        {
            var manager = OpenLibvloja();
            var controller = new ConsignacaoController();
            var consignacao = new jalriren.entities.Consignacao { Codigo = "C1", Filial = new jalriren.entities.Filial { Nome = "LOJA TESTE" } };

            Assert.True((bool)Json(controller.ImprimirComprovanteRemessa(consignacao))["success"]);
            // The receipt is queued under the consignment code, with Tipo 1.
            var fila = manager.SqlQuery("select NUMERO_RESERVA, Tipo, Impresso from FILA_IMPRESSAO_RESERVA").DataTable;
            Assert.Equal("C1", fila.Rows[0]["NUMERO_RESERVA"].ToString());
            Assert.Equal("1", fila.Rows[0]["Tipo"].ToString());

            // Without a Codigo the action refuses with a message, and the queue keeps its single
            // row.
            var semCodigo = Json(controller.ImprimirComprovanteRemessa(new jalriren.entities.Consignacao()));
            Assert.False((bool)semCodigo["success"]);
            Assert.Equal("Consignação não informada", (string)semCodigo["message"]);
            Assert.Equal(1, manager.SqlQueryUniq("select count(0) from FILA_IMPRESSAO_RESERVA").ToInt32());
        }

        // ---- Usuario: is this e-mail a seller's ----

        [Fact]
        public void Usuario_FindsTheSellerByHisEmail()
        {
            OpenLibvloja("insert into LOJA_VENDEDORES (CODIGO_FILIAL, VENDEDOR, NOME_VENDEDOR, EMAIL) values ('000001', '0007', 'ANA', 'ana@loja.com')");
            var controller = new UsuarioController();

            // Upper-case letters and a trailing space in the e-mail still find seller 0007.
            var vendedor = Json(controller.ValidateMail("ANA@loja.com "));
            Assert.Equal("0007", (string)vendedor["codigo"]);
            // An unknown e-mail returns an empty string in "data".
            Assert.Equal("", (string)Json(controller.ValidateMail("outro@loja.com"))["data"]);
        }
    }
}
