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

        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            foreach (var p in new[] { new[] { "PKT_LOJA_VENDA", Loja }, new[] { "TerminalUnico", ".T." }, new[] { "TerminalCorrente", Terminal } })
                manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = '{p[0]}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{p[0]}', '{p[1]}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, CGC_CPF, INATIVO) values ('000001', 'LOJA TESTE', '12345678000199', 0)");
            manager.SqlExecute($"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, CODIGO_IMPRESSORA, IMPRESSORA) values ('{Loja}', '{Terminal}', 'IMP1', 'Balcao')");
            manager.SqlExecute($"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V01', 'ANA', 'ANA LIMA', '{Loja}')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        [Fact]
        public void Caixa_IsOpened_TakesACashEntry_AndIsClosed_WithTheNextCodesOfTheTerminal()
        {
            OpenStore("insert into LOJA_CAIXA_TIPOS (TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, INDICADOR_MOV_CAIXA, INATIVO) values " +
                "('00', 'ABERTURA', 'E', 0), ('99', 'FECHAMENTO', 'S', 0), ('SU', 'SUPRIMENTO', 'E', 0)");
            var vendedor = new entities.Vendedor { Codigo = "V01" };

            var abertura = LancamentoCaixa.Open(Terminal, null, vendedor);
            var suprimento = LancamentoCaixa.Save(new entities.LancamentoCaixa
            {
                Tipo = TipoLancamentoCaixa.Get("SU"), Entrada = 50m, Historico = "Troco", CaixaVendedor = vendedor, Emissao = DateTime.Today,
            });
            var fechamento = LancamentoCaixa.Close(Terminal, null, vendedor);

            Assert.Equal(new[] { "0000001", "0000002", "0000003" }, new[] { abertura.Codigo, suprimento.Codigo, fechamento.Codigo });
            Assert.Equal(50m, LancamentoCaixa.Get("0000002", Terminal).Entrada);
            Assert.False(LancamentoCaixa.CheckCaixaAberto(Terminal, DateTime.Today));
        }
    }
}
