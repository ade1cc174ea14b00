/*
 * Tests two notes the ERP database builds through the program: a sale's NF-e made by
 * NotaFiscal.EmitirNotaReferencia and a consumable's note made by Consumivel.GerarNotaConsumivel.
 * OpenStore sets up one store with series 1 of model 55 and two products, and already holds note
 * 41 approved in series 1, so each new note must be number 42. Each test adds its own rows through
 * extraSql, calls the layer once and then reads the tables back to check the note, its items and
 * its taxes.
 */
using System;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The notes the libvloja layer has the ERP database make (LX_GERAR_NFE_VENDA, LX_GERAR_NFE_CONSUMIVEL with
    /// LX_CONSUMIVEL_IMPOSTOS), through the program's own code, on a fresh database of the ERP schema.
    /// </summary>
    public class LibvlojaNotasVendaConsumivelJobTests
    {
        const string Loja = "000001";

        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            foreach (var p in new[] { new[] { "PKT_LOJA_VENDA", Loja }, new[] { "TerminalUnico", ".T." }, new[] { "TerminalCorrente", "001" } })
                manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = '{p[0]}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{p[0]}', '{p[1]}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF, CLIFOR) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199', '000001')");
            manager.SqlExecute("insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('NFE', '55')");
            manager.SqlExecute("insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE) values ('1', 'NFE')");
            manager.SqlExecute("insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P1', 'CAMISA', 'UN', '61091000'), ('P2', 'CALCA', 'UN', '62034200')");
            // This existing note 41 is what makes 42 the next number in both tests.
            manager.SqlExecute($"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, STATUS_NFE) values ('{Loja}', '41', '1', '5')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            // Called last, after each test's own rows, including its parameters, are written.
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>A sale's NF-e (NotaFiscal.EmitirNotaReferencia): the sale's items, the next number of the series, referring to the sale's NFC-e.</summary>
        [Fact]
        public void NotaDaVenda_TemOsItensDaVendaEONumeroSeguinte_EReferenciaANFCe()
        {
            // Key of the sale's NFC-e, note 000321 of series 65, which the new NF-e must refer to.
            const string chave = "35261212345678000199650010000003211000003210";
            // P2's single unit is cancelled, so only P1 reaches the note; SeriePj and
            // NaturezaVendaNFe supply the series and nature asserted below.
            var manager = OpenStore(
                "insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('SeriePj', '1'), ('NaturezaVendaNFe', '5102')",
                $"insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA, TERMINAL, LANCAMENTO_CAIXA, CODIGO_CLIENTE, DESCONTO) values ('{Loja}', 'T1', '2026-12-18', '001', '0000007', 'C1', 10)",
                $"insert into LOJA_VENDA_PRODUTO (CODIGO_FILIAL, TICKET, DATA_VENDA, Item, PRODUTO, COR_PRODUTO, QTDE, QTDE_CANCELADA, PRECO_LIQUIDO) values " +
                $"('{Loja}', 'T1', '2026-12-18', '0001', 'P1', '01', 2, 0, 59.90), ('{Loja}', 'T1', '2026-12-18', '0002', 'P2', '02', 1, 1, 99.90)",
                $"insert into LOJA_VENDA_PGTO (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, NUMERO_FISCAL_VENDA, SERIE_NF_SAIDA) values ('{Loja}', '001', '0000007', '000321', '65')",
                $"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, CHAVE_NFE, STATUS_NFE) values ('{Loja}', '000321', '65', '{chave}', '5')");

            // An empty string means the note was made; an error comes back as text, as the second
            // call shows.
            Assert.Equal("", NotaFiscal.EmitirNotaReferencia("T1", "20261218", Loja, "TRANSP", 1, 2.5m, 0, "Pedido 7", null));

            var nota = manager.SqlQuery($"select STATUS_NFE, NATUREZA_OPERACAO_CODIGO, NF_NUMERO_REFERENCIADA, CHAVE_NFE_REF, CODIGO_CLIENTE, QTDE_TOTAL, VALOR_TOTAL, INFORMACAO_COMPLEMENTAR " +
                                        $"from LOJA_NOTA_FISCAL where CODIGO_FILIAL = '{Loja}' and SERIE_NF = '1' and NF_NUMERO = '42'").DataTable.Rows[0];
            // Only P1 counts: 2 × 59.90 = 119.80, less the sale's DESCONTO of 10, gives 109.80;
            // the remark passed in becomes INFORMACAO_COMPLEMENTAR.
            Assert.Equal(new object[] { "1", "5102", "000321", chave, "C1", 2, 109.80m, "Pedido 7" }, nota.ItemArray);
            // P2 is left out because all of its quantity was cancelled.
            Assert.Equal("P1", Assert.Single(manager.SqlQuery("select CODIGO_ITEM from LOJA_NOTA_FISCAL_ITEM where NF_NUMERO = '42'").DataTable.Rows.Cast<System.Data.DataRow>())[0]);
            // The sale's payment row is stamped with the new note's number.
            Assert.Equal("42", manager.SqlQueryUniq("select NF_Numero_Referencia from LOJA_VENDA_PGTO"));
            // a sale has one NF-e
            Assert.Contains("já tem NF-e", NotaFiscal.EmitirNotaReferencia("T1", "20261218", Loja, "TRANSP", 1, 2.5m, 0, "", null));
        }

        /// <summary>A consumable's note (Consumivel.GerarNotaConsumivel) with the next number, its items and the taxes GetImpostoValores shows.</summary>
        [Fact]
        public void NotaDoConsumivel_TemOsItensEImpostos_EONumeroSeguinte()
        {
            // This id ties the CONSUMIVEL row to its product rows.
            var id = Guid.NewGuid();
            // IPI at rate 0 sits next to ICMS at 18; nature 5949 has operation type 10, an output.
            var manager = OpenStore(
                "insert into CTB_LX_IMPOSTO_TIPO (ID_IMPOSTO, IMPOSTO, ALIQUOTA) values (1, 'ICMS', 18), (5, 'IPI', 0)",
                "insert into CTB_LX_TIPO_OPERACAO (CTB_TIPO_OPERACAO, desc_tipo_operacao, TIPO_OPERACAO) values ('10', 'SAIDA', 'S')",
                "insert into LOJAS_NATUREZA_OPERACAO (NATUREZA_OPERACAO_CODIGO, NATUREZA_DESCRICAO, CTB_TIPO_OPERACAO) values ('5949', 'OUTRAS SAIDAS', '10')",
                "insert into CONSUMIVEL (ID, FILIAL, ENTRADA_SAIDA, FOR_CLI_ATACADO_DESTINATARIO, EMISSAO, SERIE_NF, NATUREZA, QTDE_TOTAL, VALOR_TOTAL, FRETE, OBS) " +
                $"values ('{id}', 'LOJA TESTE', 'S', '000900', '2026-12-18', '1', '5949', 3, 150, 5, 'Material de escritorio')",
                "insert into LOJA_CONSUMIVEL_PRODUTO (ID, ID_CONSUMIVEL, FILIAL, PRODUTO, COR_PRODUTO, QTDE_SAIDA, PRECO1, VALOR) values " +
                $"(newid(), '{id}', 'LOJA TESTE', 'P1', '01', 1, 50, 50), (newid(), '{id}', 'LOJA TESTE', 'P2', '02', 2, 50, 100)");
            var consumivel = Interface.CreateConsumivel();

            // The consumable is read with Get before its note is made.
            var gerada = consumivel.GerarNotaConsumivel(consumivel.Get(id));

            // The result pairs the note number with a flag that is true here.
            Assert.Equal(Tuple.Create("42", true), gerada);
            Assert.Equal("42", consumivel.Get(id).NotaFiscal.Numero);
            var nota = manager.SqlQuery("select STATUS_NFE, COD_CLIFOR, QTDE_TOTAL, VALOR_TOTAL from LOJA_NOTA_FISCAL where NF_NUMERO = '42'").DataTable.Rows[0];
            // QTDE 3 is the sum of the items; VALOR_TOTAL is 150 plus freight 5 = 155; the client
            // comes from FOR_CLI_ATACADO_DESTINATARIO.
            Assert.Equal(new object[] { "1", "000900", 3, 155m }, nota.ItemArray);
            // 18 percent of 50 is 9 and of 100 is 18; only the two ICMS rows are expected, none
            // for IPI at 0.
            Assert.Equal(new[] { 9m, 18m }, manager.SqlQuery("select VALOR_IMPOSTO from LOJA_NOTA_FISCAL_IMPOSTO where NF_NUMERO = '42' order by ITEM_IMPRESSAO").DataTable.Rows.Cast<System.Data.DataRow>().Select(r => (decimal)r[0]).ToArray());
            var impostos = consumivel.GetImpostoValores(id.ToString());
            // Each line is item, product, tax, rate, base and value, printed without decimals.
            Assert.Equal(new[] { "0001 P1 ICMS 18 50 9", "0002 P2 ICMS 18 100 18" },
                impostos.Select(i => $"{i.ItemImpressao} {i.Codigo} {i.NomeImposto} {i.TaxaImposto:0} {i.BaseImposto:0} {i.ValorImposto:0}").ToArray());
        }
    }
}
