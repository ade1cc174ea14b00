/*
 * Seeds a fresh store database through OpenStore and then runs one ERP-side job per test: turning
 * stored order 7 into a sale, closing order 8 through the web API's CloseOrder so it is invoiced,
 * and applying logged price changes through UpdatePrice. OpenStore writes the store parameters and
 * the base store rows first, then the caller's extra SQL in order, and only then calls
 * RecreateConfig, so the config is read after every seeded row exists. Each test checks the
 * outcome either through biz facades such as Pedido.Get and NotaFiscal.Get or by querying the
 * tables directly through the returned manager.
 */
using System;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Servico = jalriren.services.core.Controllers;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the libvloja layer on the ERP procedures LX_GERAR_VENDA_PEDIDO (an order turned into a sale) and
    /// LX_LJ_ATUALIZA_PRECO_LOG_CalvoZa (the services' UpdatePrice), each on a fresh store database.
    /// </summary>
    public class LibvlojaVendaPedidoPrecoJobTests
    {
        /// <summary>
        /// The store code goes into the PKT_LOJA_VENDA parameter and into every CODIGO_FILIAL and
        /// CODIGO_FILIAL_ORIGEM column, so the seeded rows belong to the store the config points
        /// at.
        /// </summary>
        const string Loja = "000001";

        /// <summary>
        /// Runs each extraSql statement in the order given, after the base parameters and rows. It
        /// returns the manager so a test can check tables with raw SQL afterwards.
        /// </summary>
        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Each parameter is deleted before it is inserted, so a row that already exists in the
            // fresh database is replaced rather than duplicated.
            foreach (var p in new[] { new[] { "PKT_LOJA_VENDA", Loja }, new[] { "TerminalUnico", ".T." }, new[] { "TerminalCorrente", "001" }, new[] { "ServicoUpdatePrice", ".T." }, new[] { "NFCeSocket.Ativo", ".F." } })
                manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = '{p[0]}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{p[0]}', '{p[1]}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF, CLIFOR) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199', '000001')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            // The config is rebuilt only after the extra SQL has run, so parameters that a test
            // adds itself, such as SeriePj and NaturezaVendaNFe in the CloseOrder test, are part
            // of it.
            manager.RecreateConfig();
            return manager;
        }

        [Fact]
        public void Pedido_GenerateTicket_TurnsTheOrderIntoASaleWithItsItemsAndPayment()
        {
            // The order is dated today; the same 'yyyy-MM-dd' text is written into the order's
            // DATA column.
            var hoje = DateTime.Today.ToString("yyyy-MM-dd");
            // The order total matches its items: 2 × 59.90 for P1 plus −1 × 39.90 for P2 gives
            // 119.80 − 39.90 = 79.90, which is also VALOR_TOTAL and the single cash payment.
            OpenStore(
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                $"insert into LOJA_VENDEDORES (VENDEDOR, NOME_VENDEDOR, VENDEDOR_APELIDO, CODIGO_FILIAL) values ('V01', 'ANA SOUZA', 'ANA', '{Loja}')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO) values ('P1', 'CAMISA'), ('P2', 'CALCA')",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO) values ('P1', '01', 'AZUL'), ('P2', '02', 'PRETA')",
                "insert into TIPOS_PGTO (TIPO_PGTO, DESC_TIPO_PGTO) values ('D', 'DINHEIRO')",
                "insert into LOJA_CAIXA_TIPOS (TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, INDICADOR_MOV_CAIXA, INATIVO) values ('00', 'ABERTURA', 'E', 0)",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, DATA, VENDEDOR, OPERADOR, TIPO_PEDIDO, VALOR_TOTAL, DESCONTO, CANCELADO, SUSPENSO, DIGITACAO_ENCERRADA) values (7, '{Loja}', '001', '{hoje}', 'V01', 'V01', 0, 79.90, 0, 0, 0, 1)",
                $"insert into LOJA_PEDIDO_VENDEDOR (PEDIDO, CODIGO_FILIAL_ORIGEM, ID_VENDEDOR, VENDEDOR) values (7, '{Loja}', '1', 'V01')",
                $"insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, ID_VENDEDOR, CANCELADO) values " +
                $"(7, '{Loja}', '001', 'P1', '01', 1, 2, 59.90, '1', 0), (7, '{Loja}', '002', 'P2', '02', 1, -1, 39.90, '1', 0)",
                $"insert into LOJA_PEDIDO_PGTO (PEDIDO, CODIGO_FILIAL_ORIGEM, PARCELA, TIPO_PGTO, VALOR) values (7, '{Loja}', '01', 'D', 79.90)");

            var pedido = Pedido.GenerateTicket(Pedido.Get("7"), null, 0, true);

            Assert.Equal(entities.StatusPedido.Faturado, pedido.Status);
            // No earlier sale exists in this store, so the generated ticket is number "1".
            Assert.Equal("1", pedido.Venda.Ticket);
            // The items are sorted before the comparison so their order in the sale does not
            // matter; the negative quantity of P2 is carried into the sale unchanged.
            Assert.Equal(new[] { "P1:2", "P2:-1" }, pedido.Venda.Itens.Select(i => i.Produto.Codigo + ":" + i.Quantidade).OrderBy(s => s));
            Assert.Equal(79.90m, pedido.Venda.Pagamentos.Single().Valor);
            // Order 7 is already invoiced by this point, and a second GenerateTicket through the
            // Interface facade is expected to throw.
            Assert.ThrowsAny<Exception>(() => Interface.CreatePedido().GenerateTicket("7", "001", 0, null, 0, 0, 0, null, true, 0));
        }

        /// <summary>The web API's CloseOrder (biz Pedido.FaturarPedido): the order's sale gets its own NF-e, the next number of
        /// the series, which is then sent to InvoiCy (the stand-in).</summary>
        [Fact]
        public void CloseOrder_InvoicesTheOrder_WithItsOwnNFeSentToSefaz()
        {
            // Started before the controller call, because CloseOrder sends the new NF-e to
            // InvoiCy.
            InvoiCyStandIn.Start();
            // Note 41 already exists in series 3, and SeriePj selects series 3, so the order's
            // NF-e is expected to take the next number, 42. The order total is 2 × 59.90 = 119.80.
            var manager = OpenStore(
                "insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('SeriePj', '3'), ('NaturezaVendaNFe', '5102')",
                "insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, RAZAO_SOCIAL, CGC_CPF, UF, COD_MUNICIPIO_IBGE, INATIVO) values ('000001', 'LOJA TESTE', 'LOJA TESTE LTDA', '12345678000199', 'SP', '3550308', 0)",
                "insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('NFE', '55')",
                "insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE) values ('3', 'NFE')",
                $"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, STATUS_NFE) values ('{Loja}', '41', '3', '5')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                $"insert into LOJA_VENDEDORES (VENDEDOR, NOME_VENDEDOR, VENDEDOR_APELIDO, CODIGO_FILIAL) values ('V01', 'ANA SOUZA', 'ANA', '{Loja}')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P1', 'CAMISA', 'UN', '61091000')",
                "insert into TIPOS_PGTO (TIPO_PGTO, DESC_TIPO_PGTO) values ('D', 'DINHEIRO')",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, DATA, VENDEDOR, OPERADOR, TIPO_PEDIDO, VALOR_TOTAL, DESCONTO, CANCELADO, SUSPENSO, DIGITACAO_ENCERRADA) values (8, '{Loja}', '001', '{DateTime.Today:yyyy-MM-dd}', 'V01', 'V01', 0, 119.80, 0, 0, 0, 1)",
                $"insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, CANCELADO) values (8, '{Loja}', '001', 'P1', '01', 1, 2, 59.90, 0)",
                $"insert into LOJA_PEDIDO_PGTO (PEDIDO, CODIGO_FILIAL_ORIGEM, PARCELA, TIPO_PGTO, VALOR) values (8, '{Loja}', '01', 'D', 119.80)");

            // CloseOrder returns a ContentResult whose Content is JSON; it is parsed only to read
            // the Message field.
            var resposta = Newtonsoft.Json.Linq.JObject.Parse(((System.Web.Mvc.ContentResult)new jalriren.webapi.Controllers.OmniController()
                .CloseOrder(new jalriren.webapi.Controllers.OmniController.requestCloseOrder { pedido = "8" })).Content);

            Assert.Equal("OK", (string)resposta["Message"]);
            var nota = Pedido.Get("8").Venda.NotaFiscal;
            Assert.Equal(new[] { "42", "3" }, new[] { nota.Numero, nota.Serie.Codigo });
            // The new note is read back by number 42 and series 3, and its NFE status is checked
            // after the send.
            Assert.Equal("5", NotaFiscal.Get("42", "3").NFE.Status);
            // SqlQueryUniq returns text, so the total is converted with the invariant culture to
            // keep the decimal point independent of the machine's locale.
            Assert.Equal(119.80m, Convert.ToDecimal(manager.SqlQueryUniq("select VALOR_TOTAL from LOJA_NOTA_FISCAL where NF_NUMERO = '42' and SERIE_NF = '3'"), System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>UpdatePrice, past the licence check: the logged price changes reach the store's price tables.</summary>
        [Fact]
        public void UpdatePrice_AppliesTheLoggedPriceChanges()
        {
            // Only P1 starts with a price row. The log holds P1 without a colour at 49.90, P2
            // without a colour at 99.90 and P1 in colour 01 at 45.
            var manager = OpenStore(
                "insert into PRODUTOS_PRECOS (PRODUTO, CODIGO_TAB_PRECO, PRECO1, PRECO2) values ('P1', 'VJ', 59.90, 55)",
                "insert into LJ_PRECO_LOG (CODIGO_TAB_PRECO, PRODUTO, COR_PRODUTO, PRECO1, DATA_ALTERACAO) values ('VJ', 'P1', null, 49.90, getdate()), ('VJ', 'P2', null, 99.90, getdate()), ('VJ', 'P1', '01', 45, getdate())");
            // dateValidate is set a day ahead so the job gets past its licence check.
            Servico.UpdatePrice.dateValidate = DateTime.Now.AddDays(1);

            // Start is called before run, as the service expects.
            Servico.UpdatePrice.Start();
            Servico.UpdatePrice.run();

            var precos = manager.SqlQuery("select PRODUTO, PRECO1, PRECO2 from PRODUTOS_PRECOS where CODIGO_TAB_PRECO = 'VJ' order by PRODUTO").DataTable.Rows;
            // P1's PRECO1 becomes 49.90 while its PRECO2 of 55 is kept, and P2, which had no row,
            // gets one at 99.90.
            Assert.Equal(new object[] { "P1", 49.90m, 55m, "P2", 99.90m }, new[] { precos[0][0], precos[0][1], precos[0][2], precos[1][0], precos[1][1] });
            // The log row that names a colour lands in PRODUTOS_PRECO_COR rather than
            // PRODUTOS_PRECOS.
            Assert.Equal(45m, manager.SqlQuery("select PRECO1 from PRODUTOS_PRECO_COR where PRODUTO = 'P1' and COR_PRODUTO = '01'").DataTable.Rows[0][0]);
            // A count of "0" shows that every log row was stamped with DATA_ATUALIZACAO once it
            // was applied.
            Assert.Equal("0", manager.SqlQueryUniq("select count(0) from LJ_PRECO_LOG where DATA_ATUALIZACAO is null"));
        }
    }
}
