/*
 * Runs register and invoice jobs that end in the database's own functions and procedures.
 * OpenStore seeds one store, its single terminal, a seller and the store's branch and client
 * records, then rereads the session config. One test opens a register, adds a cash entry and
 * closes it; the other makes an outgoing note from a closed transfer. The assertions then read the
 * resulting codes and rows back with plain SQL.
 */
using System;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the libvloja layer that end in the ERP database's own functions and procedures (the bodies
    /// shipped in its schema): the cash entries of the register, and the notes made from a sale.
    /// </summary>
    public class LibvlojaCaixaNotaJobTests
    {
        const string Loja = "000001";
        const string Terminal = "001";

        /// <summary>
        /// extraSql runs after the fixed rows and before RecreateConfig, so any parameter or row it
        /// adds is part of the config the jobs read.
        /// </summary>
        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Each parameter is deleted before it is inserted, so it ends up with one row holding
            // this value.
            foreach (var p in new[] { new[] { "PKT_LOJA_VENDA", Loja }, new[] { "TerminalUnico", ".T." }, new[] { "TerminalCorrente", Terminal } })
                manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = '{p[0]}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{p[0]}', '{p[1]}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            // The store is also written as a branch and as a client/supplier with the same CNPJ.
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, CGC_CPF, INATIVO) values ('000001', 'LOJA TESTE', '12345678000199', 0)");
            manager.SqlExecute($"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, CODIGO_IMPRESSORA, IMPRESSORA) values ('{Loja}', '{Terminal}', 'IMP1', 'Balcao')");
            manager.SqlExecute($"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V01', 'ANA', 'ANA LIMA', '{Loja}')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            // The session config is reread only after every row above exists; the jobs run on that
            // reread config.
            manager.RecreateConfig();
            return manager;
        }

        [Fact]
        public void Caixa_IsOpened_TakesACashEntry_AndIsClosed_WithTheNextCodesOfTheTerminal()
        {
            // The cash entry types the jobs below use: an opening type, a closing type and the
            // supply type 'SU' saved by hand.
            OpenStore("insert into LOJA_CAIXA_TIPOS (TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, INDICADOR_MOV_CAIXA, INATIVO) values " +
                "('00', 'ABERTURA', 'E', 0), ('99', 'FECHAMENTO', 'S', 0), ('SU', 'SUPRIMENTO', 'E', 0)");
            var vendedor = new entities.Vendedor { Codigo = "V01" };

            var abertura = LancamentoCaixa.Open(Terminal, null, vendedor);
            var suprimento = LancamentoCaixa.Save(new entities.LancamentoCaixa
            {
                Tipo = TipoLancamentoCaixa.Get("SU"), Entrada = 50m, Historico = "Troco", CaixaVendedor = vendedor, Emissao = DateTime.Today,
            });
            var fechamento = LancamentoCaixa.Close(Terminal, null, vendedor);

            // Open, Save and Close each take the next code of the terminal, in call order:
            // 0000001, 0000002, 0000003.
            Assert.Equal(new[] { "0000001", "0000002", "0000003" }, new[] { abertura.Codigo, suprimento.Codigo, fechamento.Codigo });
            // The supply entry is read back by its code and terminal with the amount saved.
            Assert.Equal(50m, LancamentoCaixa.Get("0000002", Terminal).Entrada);
            // After Close, the register of this terminal counts as not open for today.
            Assert.False(LancamentoCaixa.CheckCaixaAberto(Terminal, DateTime.Today));
        }

        [Fact]
        public void Saida_NoteIsMadeWithTheNextNumberOfTheSeries_ItsItemsAndTotals_WaitingToBeSent()
        {
            // The store already has note 41 of series 1, and the destination store '000002' has
            // note 90 of the same series.
            var manager = OpenStore(
                "insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, INATIVO) values ('000002', 'LOJA DOIS', 0)",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P1', 'CAMISA', 'UN', '61091000'), ('P2', 'CALCA', 'UN', '62034200')",
                "insert into LOJA_SAIDAS (ROMANEIO_PRODUTO, FILIAL, FILIAL_DESTINO, EMISSAO, QTDE_TOTAL, VALOR_TOTAL, SAIDA_ENCERRADA, SAIDA_CANCELADA) values ('R1', 'LOJA TESTE', 'LOJA DOIS', '2026-12-18', 3, 219.70, 1, 0)",
                "insert into LOJA_SAIDAS_PRODUTO (ROMANEIO_PRODUTO, FILIAL, PRODUTO, COR_PRODUTO, QTDE_SAIDA, PRECO1, VALOR) values ('R1', 'LOJA TESTE', 'P1', '01', 2, 59.90, 119.80), ('R1', 'LOJA TESTE', 'P2', '02', 1, 99.90, 99.90)",
                $"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, STATUS_NFE) values ('{Loja}', '41', '1', 5), ('000002', '90', '1', 5)");

            var saida = Saida.GerarNotaSaida("LOJA TESTE", "R1", "1", "5152", DateTime.Today, "2", "", new entities.Transportadora { Codigo = "T1" }, 1.5m, "1", 0m);

            // 42 follows the store's own 41 rather than 90, so the next number is taken per store
            // and series.
            Assert.Equal("42", saida.NotaFiscal.Numero);
            var nota = manager.SqlQuery($"select QTDE_TOTAL, VALOR_TOTAL, STATUS_NFE, COD_CLIFOR from LOJA_NOTA_FISCAL where CODIGO_FILIAL = '{Loja}' and NF_NUMERO = '42' and SERIE_NF = '1'").DataTable.Rows[0];
            // Quantity 3 and total 219.70 come from the transfer header, the status is 1, and the
            // note's client is '000002', the client record of the destination store.
            Assert.Equal(new object[] { 3, 219.70m, "1", "000002" }, new[] { nota[0], nota[1], nota[2].ToString(), nota[3] });
            var itens = manager.SqlQuery("select ITEM_IMPRESSAO, CODIGO_ITEM, QTDE_ITEM, PRECO_UNITARIO from LOJA_NOTA_FISCAL_ITEM where NF_NUMERO = '42' order by ITEM_IMPRESSAO").DataTable.Rows;
            // Items are numbered 0001 and 0002 in transfer order, and the price is formatted
            // invariantly so the comparison does not depend on the culture.
            Assert.Equal(new[] { "0001 P1 2 59.90", "0002 P2 1 99.90" }, itens.Cast<System.Data.DataRow>().Select(r => $"{r[0]} {r[1]} {r[2]} {Convert.ToDecimal(r[3]).ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
        }
    }
}
