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
            OpenStore("insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P1', 'CAMISA', 'UN', '61091000')",
                "insert into ESTOQUE_PRODUTOS (PRODUTO, COR_PRODUTO, FILIAL, ESTOQUE) values ('P1', '01', 'LOJA TESTE', 4), ('P1', '02', 'LOJA TESTE', 3)",
                "insert into CTB_LX_IMPOSTO_TIPO (ID_IMPOSTO, IMPOSTO, ALIQUOTA) values (1, 'ICMS', 18), (2, 'IPI', 5)");

            var produto = Produto.GetEstoque("P1", Loja, 1);

            Assert.Equal(18d, produto.Aliquota);
        }
    }
}
