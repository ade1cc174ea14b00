/*
 * Tests two libvloja jobs that rest on the ERP database's functions and procedures: a product's
 * stock showing its ICMS rate, and a complementary note opened from an approved note and turned
 * into a new NF-e. OpenStore writes the parameters, store, company and client that every test
 * needs, runs each test's extra SQL and then calls RecreateConfig, so each test starts from a
 * fresh store.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the libvloja layer that rest on the ERP database's functions and procedures shipped in its schema
    /// (tax rate, texts of the NF-e, notes made from orders, complementary notes, consumables, returns, price updates).
    /// </summary>
    public class LibvlojaProcedimentosJobTests
    {
        const string Loja = "000001";

        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Deleting before inserting keeps one row per parameter.
            foreach (var p in new[] { new[] { "PKT_LOJA_VENDA", Loja }, new[] { "TerminalUnico", ".T." }, new[] { "TerminalCorrente", "001" } })
                manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = '{p[0]}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{p[0]}', '{p[1]}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF, CLIFOR) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199', '000001')");
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, CGC_CPF, INATIVO) values ('000001', 'LOJA TESTE', '12345678000199', 0)");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        [Fact]
        public void Produto_StockAtTheStore_ShowsTheIcmsRateOfItsClassification()
        {
            // Two colours of P1 in stock and two tax types, so the test can tell which rate is
            // reported.
            OpenStore("insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P1', 'CAMISA', 'UN', '61091000')",
                "insert into ESTOQUE_PRODUTOS (PRODUTO, COR_PRODUTO, FILIAL, ESTOQUE) values ('P1', '01', 'LOJA TESTE', 4), ('P1', '02', 'LOJA TESTE', 3)",
                "insert into CTB_LX_IMPOSTO_TIPO (ID_IMPOSTO, IMPOSTO, ALIQUOTA) values (1, 'ICMS', 18), (2, 'IPI', 5)");

            var produto = Produto.GetEstoque("P1", Loja, 1);

            // 18 is the ICMS rate; the IPI rate of 5 must not be the one taken.
            Assert.Equal(18d, produto.Aliquota);
        }

        [Fact]
        public void NotaFiscalComplementar_IsOpenedFromAnApprovedNote_AndMakesItsNoteWithTheNextNumber()
        {
            // Note 41 is approved (status 5), has two items and has ICMS only on item 0001.
            var manager = OpenStore(
                $"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, CHAVE_NFE, STATUS_NFE, QTDE_TOTAL, VALOR_TOTAL, EMISSAO) values ('{Loja}', '41', '1', '35261212345678000199550010000000411000000410', '5', 2, 119.80, '2026-12-18')",
                $"insert into LOJA_NOTA_FISCAL_ITEM (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, CODIGO_ITEM, DESCRICAO_ITEM, UNIDADE, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM) values ('{Loja}', '41', '1', '0001', 0, 'P1', 'CAMISA', 'UN', 2, 59.90, 119.80), ('{Loja}', '41', '1', '0002', 0, 'P2', 'CALCA', 'UN', 1, 99.90, 99.90)",
                $"insert into LOJA_NOTA_FISCAL_IMPOSTO (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, ID_IMPOSTO, TAXA_IMPOSTO, BASE_IMPOSTO, VALOR_IMPOSTO) values ('{Loja}', '41', '1', '0001', 0, 1, 18, 119.80, 21.56)",
                "insert into CTB_LX_IMPOSTO_TIPO (ID_IMPOSTO, IMPOSTO, ALIQUOTA) values (1, 'ICMS', 18)");

            // The note is passed as an entity built in memory with only number, series, store, key
            // and status, not read from the database.
            var complementar = NotaFiscalComplementar.Create(new entities.NotaFiscal
            {
                Numero = "41", Serie = new entities.SerieNF { Codigo = "1" }, Filial = new entities.Filial { Codigo = Loja },
                NFE = new entities.NotaFiscal.NFENotaFiscal { Chave = "35261212345678000199550010000000411000000410", Status = "5" },
            });
            var item = complementar.Itens.Single(i => i.Codigo == "P1");
            // Quantity 1 at 10 makes the item worth 10, which is the VALOR_TOTAL the new note must
            // have.
            item.Quantidade = 1;
            item.PrecoUnitario = 10m;
            // Items and taxes are saved by separate calls, the items first.
            NotaFiscalComplementar.SaveItens(new List<entities.ItemNotaFiscalComplementar> { item });
            var imposto = item.Impostos.Single();
            // 10 × 18% = 1.8, which must end up in VALOR_IMPOSTO_AGREGAR.
            imposto.BaseCalculo = 10m;
            NotaFiscalComplementar.SaveImposto(imposto, item.Id);
            // The note made takes the next number after 41.
            NotaFiscalComplementar.GenerateNFe(complementar);

            Assert.Equal("42", NotaFiscalComplementar.Get(complementar.Id).NotaFiscalGerada.Numero);
            var nota = manager.SqlQuery($"select VALOR_TOTAL, FIN_EMISSAO_NFE, NF_NUMERO_REFERENCIADA, STATUS_NFE, VALOR_IMPOSTO_AGREGAR from LOJA_NOTA_FISCAL where CODIGO_FILIAL = '{Loja}' and NF_NUMERO = '42'").DataTable.Rows[0];
            // FIN_EMISSAO_NFE 2 and the reference to 41 mark the note as complementary; STATUS_NFE
            // is turned into text so the comparison holds whatever type the column returns.
            Assert.Equal(new object[] { 10m, "2", "41", "1", 1.8m }, new[] { nota[0], nota[1], nota[2], nota[3].ToString(), nota[4] });
            // Only the item saved through SaveItens is on the note.
            Assert.Equal(1, manager.SqlQuery("select CODIGO_ITEM from LOJA_NOTA_FISCAL_ITEM where NF_NUMERO = '42'").DataTable.Rows.Count);
        }
    }
}
