/*
 * Seeds a retail sale or order straight into the nativedata tables, makes one biz or Interface
 * call on it, and reads the resulting rows and XML back with SQL to check them. The first test
 * takes a sale that already has an NFC-e to a referenced NF-e: the biz call creates the note, the
 * Interface facade renders it as XML, and a status change followed by re-emission exercises the
 * resend path. The second turns a paid order into a finished sale with its NFC-e, checks that a
 * second attempt fails, and then writes the SAT's CF-e onto that note. Each step reads the rows
 * the step before it wrote, so the order inside a test matters.
 */
using System;
using jalriren.biz;
using jalriren.data.Data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The notes of a retail sale on the nativedata schema's procedures (005/sql/schema.sql), through the biz and
    /// nativedata facades as the program calls them, on a new nativedata database.
    /// </summary>
    public class NativedataNotaVendaTests
    {
        /// <summary>
        /// Stored as the eDocKey of the sale's own NFC-e and expected back, unchanged, inside the
        /// refNFe element of the new NF-e's XML.
        /// </summary>
        const string ChaveNFCe = "35261212345678000199650010000000551000000550";

        /// <summary>
        /// Walks a referenced note through creation, XML rendering and re-emission in one test,
        /// because each stage works on the row the previous one left.
        /// </summary>
        [Fact]
        public void NotaReferenciada_TheSalesNFeTakesTheSeriesNextNumberItsItemsAndIsSentAsXml()
        {
            // The returned manager is used only to seed rows and read them back; the notes
            // themselves are produced through the biz and Interface facades.
            var manager = AppNativoJobTests.OpenStore();
            // Fresh identifiers on every run, so the seeded rows cannot collide with what the
            // opened store already holds.
            Guid venda = Guid.NewGuid(), nfce = Guid.NewGuid(), cliente = Guid.NewGuid(), produto = Guid.NewGuid(), sku = Guid.NewGuid(),
                serie = Guid.NewGuid(), especie = Guid.NewGuid();
            // Sale 10 of MARIA: 2 x CAMISA for 100 (a third one cancelled), with its NFC-e; the store's NF-e series for companies is 2 (model 55), last number 7.
            manager.SqlExecute(@"update parameter set value = '2' where name = 'POS.SeriePj';
                insert into [Object] (ID, Code, Name) values (@venda, '10', '10'), (@nfce, '55', '55'), (@cliente, 'C1', 'MARIA'), (@produto, 'P001', 'CAMISA'), (@serie, '2', 'NF-E');
                insert into customer (ID) values (@cliente);
                insert into Contact (ID, FederalIdentity, FullName) values (@cliente, '12345678909', 'MARIA SILVA');
                insert into SKU (ID, ProductID) values (@sku, @produto);
                insert into KindSerie (ID, ModelNumber) values (@especie, '55');
                insert into invoiceserie (ID, kindserieid) values (@serie, @especie);
                insert into SequenciaNotaFiscal (ID, [Filial.Empresa.ID], [SerieNF.ID], Ultima, Ativa) values (newid(), @loja, @serie, 7, 1);
                insert into Invoice (ID, InvoiceSerieCode, BusinessPartnerOriginID, eDocKey, eDocStatusCode, IsConsumer) values (@nfce, '1', @loja, @chave, 5, 1);
                insert into RetailTicket (ID, BusinessUnitID, CashRegisterID, CustomerID, SellerID, DateOfIssue, StatusCode, TotalAmount, DiscountAmount, InvoiceID)
                    values (@venda, @loja, @caixa, @cliente, @ana, getdate(), '1', 100, 0, @nfce);
                insert into RetailTicketItem (ID, RetailTicketID, Sequence, SKUID, Qtty, UnitPrice, Amount, IsCancelled) values
                    (newid(), @venda, '1', @sku, 2, 50, 100, 0), (newid(), @venda, '2', @sku, 1, 50, 50, 1)",
                new PairColumnValue("@venda", venda), new PairColumnValue("@nfce", nfce), new PairColumnValue("@cliente", cliente),
                new PairColumnValue("@produto", produto), new PairColumnValue("@sku", sku), new PairColumnValue("@serie", serie),
                new PairColumnValue("@especie", especie), new PairColumnValue("@chave", ChaveNFCe), new PairColumnValue("@loja", AppNativoJobTests.LojaID),
                new PairColumnValue("@caixa", AppNativoJobTests.Caixa), new PairColumnValue("@ana", AppNativoJobTests.Ana));

            // Sale code "10" and store "000001" point at the seeded rows; the carrier name and the
            // additional text passed here are checked later in the XML. The test requires an empty
            // string back before it looks at the note.
            Assert.Equal("", biz.NotaFiscal.EmitirNotaReferencia("10", null, "000001", "TRANSPORTES X", 2, 3m, 0, "ENTREGA EM CASA", null));

            // The new note is found through the sale's NotaReferenciada.ID, so this also checks
            // that the sale was linked to it.
            var nota = manager.SqlQuery(@"select o.Code, a.InvoiceSerieCode, a.ModelNumber, a.Amount, a.eDocStatusCode, a.ID
                from CVendaVarejo v join Invoice a on a.ID = v.[NotaReferenciada.ID] join [Object] o on o.ID = a.ID where v.Codigo = '10'").DataTable.Rows[0];
            // Number 8 comes from the series sequence seeded with Ultima = 7: the next free number
            // is 7 + 1.
            Assert.Equal("8", nota["Code"]);
            // The series comes from the POS.SeriePj parameter set to '2' above, not from the
            // NFC-e's own series '1'.
            Assert.Equal("2", nota["InvoiceSerieCode"]);
            Assert.Equal("55", nota["ModelNumber"]);
            // Only the item that is not cancelled counts: 2 x 50 = 100, and the cancelled 1 x 50
            // line is left out.
            Assert.Equal(100m, Convert.ToDecimal(nota["Amount"]));
            Assert.Equal(2, Convert.ToInt32(nota["eDocStatusCode"]));   // waiting to be sent
            // One invoice item for the same reason: the cancelled ticket line does not become a
            // note item.
            Assert.Equal(1, manager.SqlQueryUniq("select count(0) from InvoiceItem where InvoiceID = @id", new PairColumnValue("@id", nota["ID"])).ToInt32());

            // Arguments are the note number, series and store code just checked; Item2 is the
            // success flag and Item1 carries the XML, or the failure text that the next assert
            // shows.
            var xml = Interface.CreateNotaFiscal().EmitirNota("8", "2", "000001");
            Assert.True(xml.Item2, xml.Item1);
            // Each fragment ties one seeded value to the XML: series and number, the NFC-e key,
            // the client's CPF from Contact, the product code and name from Object, the total, and
            // the carrier and text given to EmitirNotaReferencia.
            foreach (var parte in new[] { "<mod>55</mod><serie>2</serie><nNF>8</nNF>", "<refNFe>" + ChaveNFCe + "</refNFe>", "<CNPJ>12345678000199</CNPJ>",
                "<CPF>12345678909</CPF>", "<cProd>P001</cProd><xProd>CAMISA</xProd>", "<vNF>100", "<xNome>TRANSPORTES X</xNome>", "<infCpl>ENTREGA EM CASA</infCpl>" })
                Assert.Contains(parte, xml.Item1);

            // Rejected by SEFAZ, then sent again.
            manager.SqlExecute("update Invoice set eDocStatusCode = 4 where ID = @id", new PairColumnValue("@id", nota["ID"]));
            // Re-emission of the rejected note must succeed and put it back in status 2, the same
            // state a new note is created in.
            Assert.True(Interface.CreateNotaFiscal().ReemitirNota("8", "2", "000001").Item2);
            Assert.Equal(2, manager.SqlQueryUniq("select eDocStatusCode from Invoice where ID = @id", new PairColumnValue("@id", nota["ID"])).ToInt32());
        }
        /// <summary>
        /// Bills an order through GenerateTicket, checks that billing twice fails, and then
        /// attaches the SAT's CF-e to the same note.
        /// </summary>
        [Fact]
        public void PedidoFaturado_BecomesAFinishedSaleWithItsNFCeOnceWhichTheSATIssuesAsCFe()
        {
            var manager = AppNativoJobTests.OpenStore();
            // Only the rows that GenerateTicket and the SAT update read are seeded; the store,
            // register and seller come from AppNativoJobTests.
            Guid pedido = Guid.NewGuid(), serie = Guid.NewGuid(), sat = Guid.NewGuid(), sku = Guid.NewGuid();
            // Order 21 of ANA: 2 x 50 and 1 x 50, paid 150; the store's NFC-e series is 65 and its SAT series 59 (the parameters' defaults).
            // The order is found by the caller in CPedidoVarejo, which this schema still keeps as a table.
            manager.SqlExecute(@"insert into [Object] (ID, Code, Name) values (@pedido, '21', '21'), (@serie, '65', 'NFC-E'), (@sat, '59', 'SAT');
                insert into invoiceserie (ID) values (@serie), (@sat);
                insert into RetailOrder (ID, BusinessUnitID, CashRegisterID, SellerID, OperatorID, TotalQtty, Subtotal, ValorTotal) values (@pedido, @loja, @caixa, @ana, @ana, 3, 150, 150);
                insert into RetailOrderItem (ID, RetailOrderID, Sequence, SKUID, SellerID, Qtty, UnitPrice, Amount, IsCancelled) values
                    (newid(), @pedido, '1', @sku, @ana, 2, 50, 100, 0), (newid(), @pedido, '2', @sku, @ana, 1, 50, 50, 0);
                insert into RetailOrderPayment (ID, RetailOrderID, Sequence, Amount) values (newid(), @pedido, '1', 150);
                insert into CPedidoVarejo (ID, Codigo, [Filial.CodigoLoja]) values (@pedido, 21, '000001')",
                new PairColumnValue("@pedido", pedido), new PairColumnValue("@serie", serie), new PairColumnValue("@sat", sat), new PairColumnValue("@sku", sku),
                new PairColumnValue("@loja", AppNativoJobTests.LojaID), new PairColumnValue("@caixa", AppNativoJobTests.Caixa), new PairColumnValue("@ana", AppNativoJobTests.Ana));
            var pedidos = Interface.CreatePedido();

            // Order "21" on register "001"; the test reads back nothing but the sale, its note and
            // the note's items.
            pedidos.GenerateTicket("21", "001", "", 0, null, 0, 0m, 9, null, true, 0m);

            // The sale keeps the order's code '21', so it can be found by the same code.
            var venda = manager.SqlQuery("select Status, ValorTotal, [Vendedor.Contato.Codigo], [NotaFiscal.ID] from CVendaVarejo where Codigo = '21'").DataTable.Rows[0];
            Assert.Equal("1", venda["Status"].ToString());
            Assert.Equal(150m, Convert.ToDecimal(venda["ValorTotal"]));
            // The seller code is the contact code of the AppNativoJobTests.Ana row that was set on
            // the order.
            Assert.Equal("001002", venda["Vendedor.Contato.Codigo"]);
            var nota = manager.SqlQuery("select o.Code, a.InvoiceSerieCode, a.ModelNumber, a.IsConsumer, a.Amount, a.eDocStatusCode from Invoice a join [Object] o on o.ID = a.ID where a.ID = @id",
                new PairColumnValue("@id", venda["NotaFiscal.ID"])).DataTable.Rows[0];
            // The NFC-e starts at number "1" and uses series and model 65, is marked as a consumer
            // note, carries the full 150 and sits in status 1.
            Assert.Equal(new object[] { "1", "65", "65", true, 150m, 1 }, new object[] { nota["Code"], nota["InvoiceSerieCode"], nota["ModelNumber"],
                Convert.ToBoolean(nota["IsConsumer"]), Convert.ToDecimal(nota["Amount"]), Convert.ToInt32(nota["eDocStatusCode"]) });
            // Both order items become note items, since neither is cancelled: 2 x 50 + 1 x 50 =
            // 150.
            Assert.Equal(2, manager.SqlQueryUniq("select count(0) from InvoiceItem where InvoiceID = @id", new PairColumnValue("@id", venda["NotaFiscal.ID"])).ToInt32());

            // The same call on an order that is already billed must throw, and the message must
            // contain the "já foi faturado" text.
            Assert.Contains("já foi faturado", Assert.ThrowsAny<Exception>(() => pedidos.GenerateTicket("21", "001", "", 0, null, 0, 0m, 9, null, true, 0m)).Message);

            // The SAT device issues the note as CF-e 000123: the note takes the CF-e's number, the SAT series and the device's number.
            biz.NotaFiscal.UpdateNFESAT("000001", "1", "65", "000123", "<CFe/>", "900001");
            // The note is now found by the CF-e number under series 59, so the SAT update replaced
            // both the number and the series.
            var cfe = Interface.CreateNotaFiscal().Get("000123", "59");
            // The terminal is register "001", passed to GenerateTicket, and the value is still the
            // order's 150.
            Assert.Equal(new object[] { "59", "900001", 150m, "001" }, new object[] { cfe.NumeroModeloFiscal, cfe.IDCFSAT, cfe.Valor, cfe.Terminal.Codigo });
        }
    }
}
