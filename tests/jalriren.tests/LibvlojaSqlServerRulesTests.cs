using System;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the libvloja layer whose given SQL rests on how SQL Server computes: a decimal quotient
    /// (the client's average ticket), ORDER BY a select-list name (the till list) and a date written
    /// as 'yyyy-MM-dd' into a datetime column, found again by a datetime filter.
    /// </summary>
    public class LibvlojaSqlServerRulesTests
    {
        const string Loja = "000001";

        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        [Fact]
        public void VendasCliente_AverageTicketIsADecimalQuotient_AndTheSalesOfTheDayAreFoundByDate()
        {
            OpenStore("insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CADASTRAMENTO) values ('C0001', 'MARIA SILVA', '2026-12-01')",
                "insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA, CODIGO_CLIENTE, VALOR_PAGO, QTDE_TOTAL) values " +
                $"('{Loja}', 'T1', '2026-12-18', 'C0001', 100.00, 1), ('{Loja}', 'T2', '2026-12-18', 'C0001', 50.00, 1), ('{Loja}', 'T3', '2026-12-18', 'C0001', 50.00, 2)");

            var cliente = Cliente.GetVendasClientes(null, null, null, null, null, null, null, null, null, null, null, null).Single();
            Assert.Equal(200m, cliente.ValorCompras);
            Assert.Equal(66.666666m, cliente.TicketMedido);   // 200.00 / 3 on SQL Server, not 66
            Assert.Equal(1m, cliente.PA);                     // 4 / 3: whole numbers divide as integers

            // the sales written as '2026-12-18' are datetimes: a filter from 2026-12-18 00:00:00 finds them
            var doDia = Cliente.GetDetalhesVendaCliente(new DateTime(2026, 12, 18), new DateTime(2026, 12, 18), null, null, null, null, null, null, "C0001");
            Assert.Equal(3, doDia.Count);
        }

        [Fact]
        public void Caixas_OfTodayAreListedByTerminal()
        {
            var hoje = DateTime.Today.ToString("yyyy-MM-dd");
            OpenStore("insert into LOJA_VENDEDORES (VENDEDOR, NOME_VENDEDOR, CODIGO_FILIAL) values ('V01', 'ANA LIMA', '000001')",
                "insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, CGC_CPF) values ('000001', 'LOJA TESTE', '12345678000199')",
                "insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, CODIGO_IMPRESSORA, IMPRESSORA) values ('000001', '002', 'IMP2', 'Caixa 2'), ('000001', '001', 'IMP1', 'Caixa 1')",
                "insert into FECHAMENTO_CAIXA (CODIGO_FILIAL, TERMINAL, OPERADOR, INICIO, LANCAMENTO_CAIXA_ABERTURA) values " +
                $"('000001', '002', 'V01', '{hoje} 08:00', 'A2'), ('000001', '001', 'V01', '{hoje} 09:00', 'A1')");

            var caixas = Caixa.GetCaixas();

            Assert.Equal(new[] { "001", "002" }, caixas.Select(c => c.Terminal.Codigo));
            Assert.Equal("ANA LIMA", caixas[0].Responsavel.Nome);
        }
    }
}
