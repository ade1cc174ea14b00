/*
 * Checks two jobs that end at nativedata procedures: the cash-register flow of open, entry and
 * close, and a consignment's sending note. Each test seeds lookup rows with SQL, calls the biz or
 * Interface facade as the program does, and then checks the codes and sums the procedures
 * produced. Both also check the refusal path: closing a register twice, and asking for a note on a
 * series that was never seeded.
 */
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
            // Launch types by code: '00' opening and '01' supply with movement 0, and '99' closing
            // with movement 1. Open, Save and Close look them up by these codes.
            manager.SqlExecute(@"insert into CTipoLancamentoCaixa (ID, Codigo, Nome, TipoMovimentacao, Ativo) values
                (newid(), '00', 'ABERTURA', 0, 1), (newid(), '99', 'FECHAMENTO', 1, 1), (newid(), '01', 'SUPRIMENTO', 0, 1)");
            // The seller with contact code 001002 is the register operator for every launch below.
            var ana = biz.Vendedor.Get("001002");

            // Opening terminal "001" writes its first launch, so the code sequence starts at
            // 000001.
            Assert.Equal("000001", biz.LancamentoCaixa.Open("001", null, ana).Codigo);
            var suprimento = biz.LancamentoCaixa.Save(new entities.LancamentoCaixa
            {
                Tipo = biz.TipoLancamentoCaixa.Get("01"), Entrada = 50, Emissao = DateTime.Today, CaixaVendedor = ana, Historico = "TROCO"
            });
            // The supply takes the terminal's next code, 000002, between the opening and the
            // closing.
            Assert.Equal("000002", suprimento.Codigo);
            Assert.Equal(50m, suprimento.Entrada);
            // The period "01" comes from the save path itself; the entity passed in does not set
            // it.
            Assert.Equal("01", suprimento.Periodo);

            // Closing takes the next code, 000003; a second close on the closed register must
            // raise BusinessException.
            Assert.Equal("000003", biz.LancamentoCaixa.Close("001", null, ana).Codigo);
            Assert.Throws<BusinessException>(() => biz.LancamentoCaixa.Close("001", null, ana));
        }
    

        [Fact]
        public void Consignacao_SendingNoteTakesTheSeriesNextNumberAndTheItems()
        {
            var manager = AppNativoJobTests.OpenStore();
            Guid consignacao = Guid.NewGuid(), cliente = Guid.NewGuid(), tipo = Guid.NewGuid(), serie = Guid.NewGuid(), sku = Guid.NewGuid();
            // Series 1 sits at number 41, so the note is expected as 42; the two items, 100 + 50,
            // add up to the consignment's 150.
            manager.SqlExecute(@"insert into [Object] (ID, Code, Name) values (@consignacao, 'CSG1', null), (@cliente, 'C1', 'MARIA'), (@serie, '1', 'SERIE 1');
                insert into customer (ID) values (@cliente);
                insert into Contact (ID, FederalIdentity) values (@cliente, '12345678909');
                insert into invoiceserie (ID) values (@serie);
                insert into SequenciaNotaFiscal (ID, [Filial.Empresa.ID], [SerieNF.ID], Ultima, Ativa) values (newid(), @loja, @serie, 41, 1);
                insert into consignmenttype (ID, Description, TypeCode) values (@tipo, 'CONSIGNACAO', 2);
                insert into Consignment (ID, BusinessUnitID, CustomerID, consignmenttypeid, StartOn, TotalQtty, Totalamount) values (@consignacao, @loja, @cliente, @tipo, '2026-03-01', 3, 150);
                insert into consignmentitem (ID, consignmentid, SKUID, UnitPrice, Quantity, Amount) values (newid(), @consignacao, @sku, 50, 2, 100), (newid(), @consignacao, @sku, 50, 1, 50)",
                new PairColumnValue("@consignacao", consignacao), new PairColumnValue("@cliente", cliente), new PairColumnValue("@tipo", tipo),
                new PairColumnValue("@serie", serie), new PairColumnValue("@sku", sku), new PairColumnValue("@loja", AppNativoJobTests.LojaID));
            var dal = Interface.CreateConsignacao();

            // Only the consignment code, an empty operation nature and series "1" are given; the
            // call returns the new note's ID, which is used to query Invoice.
            var nota = dal.GerarNotaFiscalSaida(new entities.Consignacao { Codigo = "CSG1" }, new entities.NaturezaOperacao(), new entities.SerieNF { Codigo = "1" }, 1, null, null, null);

            // Reading the consignment back shows the note number and series were written onto it.
            var lida = dal.Get("CSG1");
            Assert.Equal("42", lida.NumeroNotaFiscal);
            Assert.Equal("1", lida.SerieNotaFiscal);
            Assert.Equal(150m, manager.SqlQueryUniq("select Amount from Invoice where ID = @id", new PairColumnValue("@id", nota)).ToDecimal());
            // Each consignment item becomes one note item, two in all.
            Assert.Equal(2, manager.SqlQueryUniq("select count(0) from InvoiceItem where InvoiceID = @id", new PairColumnValue("@id", nota)).ToInt32());
            // Series "9" is not seeded, so the call must fail with a message that names the
            // series.
            Assert.Contains("Série", Assert.ThrowsAny<Exception>(() => dal.GerarNotaFiscalSaida(new entities.Consignacao { Codigo = "CSG1" }, null, new entities.SerieNF { Codigo = "9" }, 1, null, null, null)).Message);
        }
    }
}
