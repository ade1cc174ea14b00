/*
 * Covers the notes and stock moves that come out of goods-out, consignment and exchange jobs. A
 * shared OpenStore seeds one SKU with 10 in stock, a second store, a client and series 1 at number
 * 41, so every note checked here is expected as number 42. SaveSaida builds goods-out 501 the way
 * the screen does, and the Saida tests then close or cancel it through the facade and check the
 * stock with Estoque. Some tests also call the procedure a second time, straight through
 * SqlExecute, to check that it does not apply the same move or note twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.biz;
using jalriren.data.Data;
using jalriren.entities;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the nativedata layer that end at the schema's romaneio and note procedures (005/sql/schema.sql):
    /// a goods-out closed (romaneio, stock) and its transfer note, a consignment turned into a pre-sale, a
    /// returned item's note; through the layer's facades as biz hands them out, on a new nativedata database.
    /// </summary>
    public class NativedataNotasJobTests
    {
        /// <summary>
        /// Static, so OpenStore, SaveSaida and every test refer to the same row IDs; each test
        /// seeds these rows again through OpenStore.
        /// </summary>
        static readonly Guid Destino = Guid.NewGuid(), Produto = Guid.NewGuid(), Cor = Guid.NewGuid(), Tamanho = Guid.NewGuid(),
            Sku = Guid.NewGuid(), Serie = Guid.NewGuid(), Cliente = Guid.NewGuid();

        /// <summary>The store with product 1001 colour 01 size P (10 in stock), store 000002, client C1 and series 1 at its 41st note.</summary>
        static nativedata.Manager OpenStore()
        {
            // Builds on the shared store, then adds everything the goods-out, consignment and
            // exchange jobs look up by code.
            var manager = AppNativoJobTests.OpenStore();
            // Stock is seeded twice with the same 10: per size in CPosicaoEstoque (position 1,
            // 'P') and per colour in CEstoque. This lets the tests check both levels.
            manager.SqlExecute(@"insert into [Object] (ID, Code, Name) values (@destino, '000002', 'LOJA DOIS'), (@produto, '1001', 'CAMISA'), (@serie, '1', 'SERIE 1'), (@cliente, 'C1', 'MARIA');
                insert into BusinessUnit (ID) values (@destino);
                insert into BusinessPartner (ID) values (@destino);
                insert into Product (ID, Code) values (@produto, '1001');
                insert into ProductVariant (ID, ProductID, Code, Name) values (@cor, @produto, '01', 'AZUL');
                insert into GridOfProductItem (ID, Code, Name) values (@tamanho, '1', 'P');
                insert into SKU (ID, ProductID, ProductVariantID, GridOfProductItemID) values (@sku, @produto, @cor, @tamanho);
                insert into customer (ID) values (@cliente);
                insert into invoiceserie (ID) values (@serie);
                insert into SequenciaNotaFiscal (ID, [Filial.Empresa.ID], [SerieNF.ID], Ultima, Ativa) values (newid(), @loja, @serie, 41, 1);
                insert into CPosicaoEstoque ([Estoque.Filial.CodigoLoja], [Estoque.Produto.Codigo], [Estoque.Variante.Codigo], [SKU.ID], [SKU.Produto.Codigo], [SKU.Variante.Codigo], [SKU.Posicao.Codigo], [SKU.Posicao.Nome], Quantidade)
                    values ('000001', '1001', '01', @sku, '1001', '01', 1, 'P', 10);
                insert into CEstoque ([Filial.CodigoLoja], [Produto.Codigo], [Variante.Codigo], [Variante.Nome], Quantidade) values ('000001', '1001', '01', 'AZUL', 10)",
                new PairColumnValue("@destino", Destino), new PairColumnValue("@produto", Produto), new PairColumnValue("@cor", Cor),
                new PairColumnValue("@tamanho", Tamanho), new PairColumnValue("@sku", Sku), new PairColumnValue("@serie", Serie),
                new PairColumnValue("@cliente", Cliente), new PairColumnValue("@loja", AppNativoJobTests.LojaID));
            return manager;
        }

        static int Estoque(nativedata.Manager manager)
        {
            // Reads the size-level stock for product 1001 colour 01. Single fails the test if the
            // SKU does not resolve to exactly one size.
            return new nativedata.Estoque(manager).GetTamanhos("1001", "01").Single().Quantidade;
        }

        /// <summary>Goods-out 501 of 3 of the SKU at 50 to store 000002, saved as the Saida screen saves it.</summary>
        static void SaveSaida(nativedata.Manager manager)
        {
            // The header is saved before its item, because the item refers to the saved Saida.
            var saidas = Interface.CreateSaida();
            // Empty movement-type, price-table and note entities stand in for the screen's unset
            // choices; quantity 3 and value 150 match the single item, 3 x 50.
            var saida = new entities.Saida
            {
                Codigo = "501", TipoMovimentacao = new TipoMovimentacao(), Filial = new entities.Filial { Codigo = "000001" },
                FilialDestino = new entities.Filial { Codigo = "000002" }, TabelaPreco = new entities.TabelaPreco(), NotaFiscal = new entities.NotaFiscal(),
                Emissao = DateTime.Today, Quantidade = 3, Valor = 150
            };
            saidas.Save(saida);
            // The size is given by position 1 and name 'P', the position seeded in
            // CPosicaoEstoque, so the romaneio can find the SKU.
            saidas.SaveItemSaida(new ItemSaida
            {
                Saida = saida, Produto = new entities.Produto { Codigo = "1001" }, CorProduto = new CorProduto { Codigo = "01" }, Quantidade = 3, Preco1 = 50,
                Tamanhos = new List<TamanhoSaida> { new TamanhoSaida { Tamanho = new entities.Tamanho { Posicao = 1, Nome = "P" }, Quantidade = 3 } }
            });
        }

        [Fact]
        public void Saida_ClosedMovesItsRomaneioOutOfStockAndGetsTheSeriesNextNote()
        {
            var manager = OpenStore();
            SaveSaida(manager);
            var saidas = Interface.CreateSaida();

            // Closing builds the romaneio: size stock drops from 10 to 7 and a StockIO of 3 is
            // linked through SaleInvoice.
            saidas.SetEncerrada("501");
            Assert.Equal(7, Estoque(manager));
            Assert.Equal(3, manager.SqlQueryUniq("select s.TotalQtty from StockIO s join SaleInvoice a on a.StockIOID = s.ID").ToInt32());

            // Store, goods-out code, series "1" and operation code "5152"; the empty
            // Transportadora stands for a note with no carrier.
            saidas.GerarNotaSaida("000001", "501", "1", "5152", "TRANSFERENCIA", new Transportadora(), null, "9", "2", 0);
            var nota = manager.SqlQuery(@"select o.Code, n.Amount, n.eDocStatusCode, (select count(0) from InvoiceItem i where i.InvoiceID = n.ID) as Itens, s.InvoiceID as NotaRomaneio, n.ID
                from SaleInvoice a join Invoice n on n.ID = a.InvoiceID join [Object] o on o.ID = n.ID join StockIO s on s.ID = a.StockIOID");
            // 42 is the next number after the seeded Ultima of 41 for series 1.
            Assert.Equal("42", nota.GetColumn("Code"));
            // 150 = 3 x 50, the single item's quantity times Preco1.
            Assert.Equal(150m, nota.GetColumn("Amount").ToDecimal());
            Assert.Equal("2", nota.GetColumn("eDocStatusCode"));
            Assert.Equal("1", nota.GetColumn("Itens"));
            // The romaneio's StockIO points at the same note the SaleInvoice does, so both paths
            // lead to one invoice.
            Assert.Equal(nota.GetColumn("ID"), nota.GetColumn("NotaRomaneio"));
            // Calling the procedure again for the same goods-out must fail with the "já tem nota
            // fiscal" message instead of making a second note.
            Assert.Contains("já tem nota fiscal", Assert.ThrowsAny<Exception>(() => manager.SqlExecute(
                "exec GenerateNotaFiscalTransferencia @id, '1', '5152'", new PairColumnValue("@id", manager.SqlQueryUniq("select ID from CSaida")))).Message);
        }

        [Fact]
        public void Saida_CancelledGivesItsRomaneioBackToStockOnce()
        {
            var manager = OpenStore();
            SaveSaida(manager);
            var saidas = Interface.CreateSaida();
            saidas.SetEncerrada("501");
            // The romaneio ID is kept to call the stock adjustment again after the cancel.
            var romaneio = manager.SqlQueryUniq("select StockIOID from SaleInvoice");

            // Cancelling returns the 3 units: 7 + 3 = 10 at size level and in the colour-level
            // CEstoque.
            saidas.SetCancelada("501");
            Assert.Equal(10, Estoque(manager));
            Assert.Equal(10, manager.SqlQueryUniq("select Quantidade from CEstoque").ToInt32());

            // Running the romaneio adjustment again must leave stock at 10; the return is applied
            // only once.
            manager.SqlExecute("exec AdjustEstoqueRomaneio @id", new PairColumnValue("@id", romaneio));
            Assert.Equal(10, Estoque(manager));
        }

        [Fact]
        public void Consignacao_ConvertedTurnsWhatStayedIntoAPreSaleOrder()
        {
            var manager = OpenStore();
            var consignacao = Guid.NewGuid();
            // The class row for RetailOrder holds sequence 122 and the mask {0:00000000}, so the
            // next order code is 123 padded to eight digits.
            manager.SqlExecute(@"insert into [Object] (ID, Code, Name) values (@id, 'CSG7', 'Consignação CSG7');
                insert into Consignment (ID, BusinessUnitID, CustomerID, StartOn, TotalQtty, Totalamount) values (@id, @loja, @cliente, '2026-12-01', 4, 200);
                insert into class (ID, Name, Sequence, codemask) values ('836653D2-EB85-4731-A1CD-D2F6F1869B3F', 'RetailOrder', 122, '{0:00000000}')",
                new PairColumnValue("@id", consignacao), new PairColumnValue("@loja", AppNativoJobTests.LojaID), new PairColumnValue("@cliente", Cliente));
            // Only the sold part is passed: 2 of size P at 50, out of the 4 units consigned.
            var vendidos = new List<ConsignacaoItem> { new ConsignacaoItem {
                Produto = new entities.Produto { Codigo = "1001" }, CorProduto = new CorProduto { Codigo = "01" }, Preco = 50,
                Tamanhos = new List<TamanhoConsignacao> { new TamanhoConsignacao { Tamanho = new entities.Tamanho { Nome = "P" }, Quantidade = 2 } } } };

            // The vendor code "001002" has to resolve to AppNativoJobTests.Ana, which the order's
            // SellerID is compared with below.
            var pedido = Interface.CreateConsignacao().ConverterConsignacao(new entities.Consignacao
            {
                Codigo = "CSG7", Cliente = new entities.Cliente { Codigo = "C1" }, Vendedor = new entities.Vendedor { Codigo = "001002" }
            }, vendidos);

            // 122 + 1 = 123, formatted with the class's eight-digit mask.
            Assert.Equal("00000123", pedido);
            var order = manager.SqlQuery(@"select r.TypeCode, r.StatusCode, r.TotalQtty, r.Total, r.CustomerID, r.SellerID, i.SKUID, i.Qtty, i.Amount
                from RetailOrder r join [Object] o on o.ID = r.ID join RetailOrderItem i on i.RetailOrderID = r.ID where o.Code = '00000123'");
            Assert.Equal("7", order.GetColumn("TypeCode"));
            // Totals follow the sold list and not the consignment: quantity 2 and 2 x 50 = 100.
            Assert.Equal(2, order.GetColumn("TotalQtty").ToInt32());
            Assert.Equal(100m, order.GetColumn("Total").ToDecimal());
            Assert.Equal(Cliente, order.GetColumn("CustomerID").ToGuid());
            Assert.Equal(AppNativoJobTests.Ana, order.GetColumn("SellerID").ToGuid());
            // Product 1001, colour 01 and size P map back to the single seeded SKU.
            Assert.Equal(Sku, order.GetColumn("SKUID").ToGuid());
            // A finish date on the consignment shows the conversion closed it.
            Assert.NotNull(manager.SqlQueryUniq("select FinishOn from Consignment"));
        }

        [Fact]
        public void Troca_ReturnedItemGetsItsReturnNoteOnce()
        {
            var manager = OpenStore();
            Guid ticket = Guid.NewGuid(), item = Guid.NewGuid();
            // The exchange series parameter points at series 1, seeded at 41, so the return note
            // is expected as 42. Only the first ticket line is marked as changed and carries a
            // referenced key.
            manager.SqlExecute(@"update Parameter set Value = '1' where Name = 'POS.SerieNFETroca';
                insert into [Object] (ID, Code) values (@ticket, '000777');
                insert into RetailTicket (ID, BusinessUnitID, CustomerID, StartedOn, DateOfIssue) values (@ticket, @loja, @cliente, getdate(), getdate());
                insert into RetailTicketItem (ID, RetailTicketID, Sequence, SKUID, Qtty, UnitPrice, Amount, IsChanged, IsCancelled, changedkeyreferenced) values
                    (@item, @ticket, '1', @sku, 1, 50, 50, 1, 0, '35261212345678000199650010000000421000000420'),
                    (newid(), @ticket, '2', @sku, 2, 50, 100, 0, 0, null)",
                new PairColumnValue("@ticket", ticket), new PairColumnValue("@item", item), new PairColumnValue("@loja", AppNativoJobTests.LojaID),
                new PairColumnValue("@cliente", Cliente), new PairColumnValue("@sku", Sku));
            var devolucoes = Interface.CreateNFeDevolucao();

            // The call takes the changed item's ID as a string, plus the store and today's date;
            // Item2 is success and Item1 the new note's ID.
            var emitida = devolucoes.EmitirNota(item.ToString(), "000001", DateTime.Today, "1");

            Assert.True(emitida.Item2, emitida.Item1);
            // The join on InvoiceReference requires the note to carry a reference row holding the
            // referenced key.
            var nota = manager.SqlQuery(@"select o.Code, n.IOTypeCode, n.Amount, r.InvoiceKey from Invoice n join [Object] o on o.ID = n.ID
                join InvoiceReference r on r.InvoiceID = n.ID where n.ID = @id", new PairColumnValue("@id", emitida.Item1));
            Assert.Equal("42", nota.GetColumn("Code"));
            // The return note is an inbound note, IOTypeCode "E".
            Assert.Equal("E", nota.GetColumn("IOTypeCode"));
            // Only the changed item counts: 1 x 50. The unchanged 2 x 50 line is left out.
            Assert.Equal(50m, nota.GetColumn("Amount").ToDecimal());
            // The ticket item records the note it produced, and this record is what a second call
            // finds.
            Assert.Equal(emitida.Item1.ToGuid(), manager.SqlQueryUniq("select ChangedInvoiceID from RetailTicketItem where ID = @id", new PairColumnValue("@id", item)).ToGuid());
            // A second call for the same item returns the same note ID instead of issuing another.
            Assert.Equal(emitida.Item1, devolucoes.EmitirNota(item.ToString(), "000001", DateTime.Today, "1").Item1);
        }
    }
}
