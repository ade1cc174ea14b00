using System;
using jalriren.biz;
using jalriren.data.Data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs that end at a function or procedure of the nativedata schema (005/sql/schema.sql), through
    /// the biz facades as the program calls them, on a new nativedata database.
    /// </summary>
    public class NativedataProcedureTests
    {
        [Fact]
        public void Caixa_OpensRecordsAndClosesWithTheTerminalsNextCodes()
        {
            var manager = AppNativoJobTests.OpenStore();
            manager.SqlExecute(@"insert into CTipoLancamentoCaixa (ID, Codigo, Nome, TipoMovimentacao, Ativo) values
                (newid(), '00', 'ABERTURA', 0, 1), (newid(), '99', 'FECHAMENTO', 1, 1), (newid(), '01', 'SUPRIMENTO', 0, 1)");
            var ana = biz.Vendedor.Get("001002");

            Assert.Equal("000001", biz.LancamentoCaixa.Open("001", null, ana).Codigo);
            var suprimento = biz.LancamentoCaixa.Save(new entities.LancamentoCaixa
            {
                Tipo = biz.TipoLancamentoCaixa.Get("01"), Entrada = 50, Emissao = DateTime.Today, CaixaVendedor = ana, Historico = "TROCO"
            });
            Assert.Equal("000002", suprimento.Codigo);
            Assert.Equal(50m, suprimento.Entrada);
            Assert.Equal("01", suprimento.Periodo);

            Assert.Equal("000003", biz.LancamentoCaixa.Close("001", null, ana).Codigo);
            Assert.Throws<BusinessException>(() => biz.LancamentoCaixa.Close("001", null, ana));
        }
    }
}
