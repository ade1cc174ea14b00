/*
 * Exercises the nativedata layer through the biz facades and the concrete classes of
 * jalriren.nativedata. Each test opens a fresh store context with StoreContext.Open(true). Most
 * tests seed tables with raw SQL through the manager, binding Guids and the store code as
 * PairColumnValue parameters, then call a facade and check either the entities it returns or the
 * rows it wrote. Where a test changes a parameter row after opening, it reloads the config with
 * RecreateConfig or Config.Get(true) before the next facade call, so the call sees the new value.
 * Many lookups join the [Object] table, which supplies the Code and Name of the rows seeded in
 * other tables under the same ID.
 */
using System;
using System.Linq;
using jalriren.biz;
using jalriren.data.Data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The jobs that run through the nativedata layer (AppSettings Nativo=true): the joined Manager,
    /// the classes written for it and the members of it that were left hollow.
    /// </summary>
    public class NativedataJobTests
    {
        /// <summary>
        /// The cast to the concrete Manager throws if Interface.CreateManager returns any other
        /// implementation, so every test first checks that the nativo context selects this layer.
        /// </summary>
        private static jalriren.nativedata.Manager Open()
        {
            var context = StoreContext.Open(true);
            return (jalriren.nativedata.Manager)Interface.CreateManager(context);
        }

        [Fact]
        public void Manager_KeepsThisLayersConfigPedidoAndPagamentoInTheSession()
        {
            var manager = Open();
            // IsType demands the exact type, so a subclass or another layer's Config, Pedido or
            // Pagamento fails here.
            Assert.IsType<jalriren.nativedata.Config>(manager.Config);
            Assert.IsType<jalriren.nativedata.Pedido>(manager.Pedido);
            Assert.IsType<jalriren.nativedata.Pagamento>(manager.Payment);

            var config = manager.Config;
            // RecreateConfig replaces the Config object, as NotSame shows. A second manager
            // created on the same Context then returns that same new instance, which shows the
            // config is held in the context rather than in each manager.
            manager.RecreateConfig();
            Assert.NotSame(config, manager.Config);
            Assert.Same(manager.Config, Interface.CreateManager(manager.Context).Config);
        }

        [Fact]
        public void Config_ReadsIndicaMulParaDeParaFromTheParameter()
        {
            var manager = Open();
            // The parameter starts out false. After the update, Get(true) is used so the changed
            // row is read rather than the value already loaded.
            Assert.False(biz.Config.Get().IndicaMulParaDePara);
            manager.SqlExecute("update parameter set value = 'true' where name = @name", new PairColumnValue("@name", "POS.IndicaMulParaDePara"));
            Assert.True(biz.Config.Get(true).IndicaMulParaDePara);
        }

        [Fact]
        public void TipoLancamentoCaixa_GetReadsTheViewThroughTheEightArgumentQuery()
        {
            var manager = Open();
            // The cash entry type is inserted with the number 5 as Codigo, and Get looks it up by
            // that code as a string.
            manager.SqlExecute("insert into CTipoLancamentoCaixa (ID, Codigo, Nome, TipoMovimentacao, Ativo) values (newid(), 5, 'SANGRIA', 1, 1)");
            var tipo = biz.TipoLancamentoCaixa.Get("5");
            Assert.Equal("SANGRIA", tipo.Nome);
            Assert.True(tipo.Ativo);
            // An unknown code gives null rather than an exception.
            Assert.Null(biz.TipoLancamentoCaixa.Get("6"));
        }

        [Fact]
        public void Terminal_ReadsThePagedViewAndSavesTheCashRegisterOnce()
        {
            var manager = Open();
            // The store code from the config is bound as the Code of loja1 below, so loja1 is the
            // current store's business unit and outra is another unit.
            var loja = manager.Config.CodLoja;
            Guid loja1 = Guid.NewGuid(), outra = Guid.NewGuid();
            manager.SqlExecute("insert into [Object] (ID, Code) values (@loja1, @loja), (@outra, 'OUTRA'); insert into BusinessUnit (ID) values (@loja1), (@outra)",
                new PairColumnValue("@loja1", loja1), new PairColumnValue("@outra", outra), new PairColumnValue("@loja", loja));
            manager.SqlExecute("insert into CashRegister (ID, Code, IP, BusinessUnitID, PrinterCode, PrinterName) values (newid(), '3', '10.0.0.3', @loja1, '1', 'EPSON')", new PairColumnValue("@loja1", loja1));
            var terminal = biz.Terminal.Get("3");
            Assert.Equal("10.0.0.3", terminal.IP);
            Assert.Equal("EPSON", terminal.Impressora);
            // Terminal 1 belongs to the current store and terminal 2 to the other unit, which lets
            // the next asserts check the filter by store.
            manager.SqlExecute("insert into CashRegister (ID, Code, IP, BusinessUnitID) values (newid(), '1', '10.0.0.1', @loja1), (newid(), '2', '10.0.0.2', @outra)", new PairColumnValue("@loja1", loja1), new PairColumnValue("@outra", outra));
            // Only the current store's terminals come back, ordered by code, "1" before "3";
            // terminal 2 of the other unit is left out.
            Assert.Equal(new[] { "1", "3" }, biz.Terminal.GetAll().Select(t => t.Codigo));
            // With the last two arguments set to 1 and 1, a single terminal comes back, code 3,
            // the second entry of the ordered list.
            Assert.Equal("3", biz.Terminal.GetAll(null, null, 1, 1).Single().Codigo);

            // A terminal type with Cod "PreVenda" is expected to set IsPresaleTerminal and leave
            // IsCustomerTerminal false.
            terminal.TiposTerminal = new System.Collections.Generic.List<jalriren.entities.TipoTerminal> { new jalriren.entities.TipoTerminal { Cod = "PreVenda" } };
            biz.Terminal.Save(terminal);
            // Saving the same terminal twice must still leave one row with Code 3, so the second
            // save updates the existing row instead of inserting a new one.
            biz.Terminal.Save(terminal);
            var rows = manager.SqlQuery("select IP, IsPresaleTerminal, IsCustomerTerminal from CashRegister where Code = '3'").DataTable;
            Assert.Equal(1, rows.Rows.Count);
            Assert.True(rows.Rows[0]["IsPresaleTerminal"].ToBoolean());
            Assert.False(rows.Rows[0]["IsCustomerTerminal"].ToBoolean());
        }

        [Fact]
        public void EntidadeAuxiliar_ReadsTheAuxiliaryTablesThroughTheBizFacades()
        {
            var manager = Open();
            // The code '01 ' has a trailing space, yet Get("01") finds it, because SQL Server
            // ignores trailing spaces when it compares strings with =.
            manager.SqlExecute("insert into LOJA_MOTIVOS_CANCELAMENTOS (MOTIVO_CANCELAMENTO, DESC_MOTIVO) values ('01 ', 'DESISTENCIA'), ('02', 'ERRO')");
            manager.SqlExecute("insert into CEstado (Sigla, Nome) values ('SP', 'SAO PAULO'), ('MG', 'MINAS GERAIS')");
            manager.SqlExecute(@"insert into COperacaoVendaCondicaoPagamentoPermitida ([CondicaoPagamento.Codigo], [OperacaoVenda.Codigo], PercentualDesconto)
                values ('001', '10', 5), ('001', '20', 7.5)");

            Assert.Equal("DESISTENCIA", biz.MotivoCancelamento.Get("01").Nome);
            // The states come back sorted by Sigla, MG before SP, although SP was inserted first.
            Assert.Equal(new[] { "MG", "SP" }, biz.Estado.GetAll().Select(e => e.Sigla));
            // Condition 001 with operation 20 has a 7.5 percent discount row; condition 002 has
            // none, which reads as 0.0 rather than an error.
            Assert.Equal(7.5, biz.TipoPagamento.GetPaymentOperationDiscount("001", "C", "20"));
            Assert.Equal(0.0, biz.TipoPagamento.GetPaymentOperationDiscount("002", "C", "20"));

            // The payment terms are those allowed for the store's sale operation, and the term '##'.
            Guid avista = Guid.NewGuid(), prazo = Guid.NewGuid(), livre = Guid.NewGuid();
            // The store's sale operation becomes 10, and every allowed-condition row is pointed at
            // the A VISTA term. A PRAZO therefore has no allowed row and is left out, while LIVRE,
            // code '##', is listed without one.
            manager.SqlExecute(@"update parameter set value = '10' where name = 'POS.OperacaoVenda.Codigo';
                insert into [Object] (ID, Code, Name) values (@avista, '001', 'A VISTA'), (@prazo, '002', 'A PRAZO'), (@livre, '##', 'LIVRE');
                insert into PaymentTerm (ID, isPreSale) values (@avista, 1), (@prazo, 0), (@livre, null);
                update COperacaoVendaCondicaoPagamentoPermitida set [CondicaoPagamento.ID] = @avista",
                new PairColumnValue("@avista", avista), new PairColumnValue("@prazo", prazo), new PairColumnValue("@livre", livre));
            // The config is rebuilt so the sale operation just set to '10' is used by
            // CondicaoPagamento.GetAll.
            manager.RecreateConfig();
            var condicoes = biz.CondicaoPagamento.GetAll();
            Assert.Equal(new[] { "A VISTA", "LIVRE" }, condicoes.Select(c => c.Nome));
            // NFe comes out true for A VISTA, seeded with isPreSale 1, and false for LIVRE, seeded
            // with isPreSale null.
            Assert.True(condicoes[0].NFe);
            Assert.False(condicoes[1].NFe);
        }

        [Fact]
        public void EntidadeAuxiliar_AdministradorasFilterByRedeParcelasAndTipo()
        {
            var manager = Open();
            // Three card brands on the same network: code 3 is active credit with up to 10
            // instalments, code 5 is active debit with one, and code 4 is inactive.
            manager.SqlExecute(@"insert into CBandeiraCartao (ID, Codigo, Nome, IndicaDebito, QuantidadeMaximaParcelas, AceitaParcelamento, [Rede.Codigo], Ativo) values
                (newid(), 3, 'VISA CREDITO', 0, 10, 1, 'REDE01', 1),
                (newid(), 5, 'VISA ELECTRON', 1, 1, 0, 'REDE01', 1),
                (newid(), 4, 'MASTERCARD', 0, 6, 1, 'REDE01', 0)");

            // The inactive MASTERCARD row is left out of GetAll.
            Assert.Equal(new[] { "VISA CREDITO", "VISA ELECTRON" }, biz.Administradora.GetAll().Select(a => a.Nome));
            // Only the brand with IndicaDebito = 1 counts as debit.
            Assert.Equal(new[] { "VISA ELECTRON" }, biz.Administradora.GetAllDebito().Select(a => a.Nome));
            // Three instalments on brand 3 as credit are within its limit of 10 and return that
            // brand. One instalment on brand 3 as credit returns nothing, while brand 5 as debit
            // with one instalment returns a single brand.
            var credito = biz.Administradora.GetAllBy("REDE", 3, "3", "C").Single();
            Assert.Equal(10, credito.Limite_Parcelas);
            Assert.Empty(biz.Administradora.GetAllBy("REDE", 1, "3", "C"));
            Assert.Single(biz.Administradora.GetAllBy("REDE", 1, "5", "D"));
        }

        [Fact]
        public void OperacaoVenda_ReadsTheSalePresetWithItsPriceTableAndPaymentTerms()
        {
            var manager = Open();
            Guid op = Guid.NewGuid(), inativa = Guid.NewGuid(), tabela = Guid.NewGuid(), condicao = Guid.NewGuid();
            // Operation 10 is active, has price table TB1 and discount settings canchangediscount
            // 1, discountrate 5 and limitdiscount 10. Operation 20 is inactive and has no price
            // table.
            manager.SqlExecute(@"insert into [Object] (ID, Code, Name) values (@op, '10', 'VAREJO'), (@inativa, '20', 'ATACADO'), (@tabela, 'TB1', 'TABELA 1'), (@condicao, '001', 'A VISTA');
                insert into pricetable (ID) values (@tabela);
                insert into salepreset (ID, PriceTableID, canchangediscount, discountrate, limitdiscount) values (@op, @tabela, 1, 5, 10), (@inativa, null, 0, 0, 0);
                insert into COperacaoVenda (ID, Ativo) values (@op, 1), (@inativa, 0);
                insert into COperacaoVendaCondicaoPagamentoPermitida ([OperacaoVenda.ID], [OperacaoVenda.Codigo], [CondicaoPagamento.ID], [CondicaoPagamento.Codigo], PercentualDesconto)
                    values (@op, '10', @condicao, '001', 2.5), (@inativa, '20', @condicao, '001', 0)",
                new PairColumnValue("@op", op), new PairColumnValue("@inativa", inativa), new PairColumnValue("@tabela", tabela), new PairColumnValue("@condicao", condicao));

            var operacao = biz.OperacaoVenda.Get("10");
            Assert.Equal("VAREJO", operacao.Nome);
            // UsaTabelaPadrao is true for 10, which has a PriceTableID, and false for 20, whose
            // PriceTableID is null.
            Assert.True(operacao.UsaTabelaPadrao);
            Assert.Equal("TB1", operacao.TabelaPadrao.Codigo);
            Assert.True(operacao.PermiteAlterarDesconto);
            // LimiteDesconto takes limitdiscount (10), not discountrate (5).
            Assert.Equal(10.0, operacao.LimiteDesconto);
            Assert.False(biz.OperacaoVenda.Get("20").UsaTabelaPadrao);

            // GetAll includes the inactive operation, so it returns 2, while
            // GetOperacoesVendaValida returns only the active one.
            Assert.Equal(2, biz.OperacaoVenda.GetAll().Count);
            Assert.Equal(new[] { "10" }, biz.OperacaoVenda.GetOperacoesVendaValida().Select(o => o.Codigo));
            // Conditions are filtered by operation code here. At the end of the test they are
            // filtered by condition code with no operation, which matches the rows of both
            // operations.
            var condicao10 = biz.OperacaoVenda.GetCondicoesPagamento("10", null).Single();
            Assert.Equal("A VISTA", condicao10.CondicaoPagamento.Nome);
            Assert.Equal(2.5, condicao10.Desconto);
            Assert.Equal(2, biz.OperacaoVenda.GetCondicoesPagamento(null, "001").Count);
        }

        [Fact]
        public void AppDataPedido_BuildsTheHandheldOrder()
        {
            var manager = Open();
            Guid bu = Guid.NewGuid(), sp = Guid.NewGuid(), pt = Guid.NewGuid(), produto = Guid.NewGuid(), sku = Guid.NewGuid();
            // The class row for RetailOrder carries Sequence 41 and the mask '{0:00000000}'. The
            // next order code is expected to be 42 formatted to eight digits, "00000042". The
            // business unit's sale preset points at the price table holding P001 at 59.9.
            manager.SqlExecute(@"insert into class (ID, Name, Sequence, codemask) values ('836653d2-eb85-4731-a1cd-d2f6f1869b3f', 'RetailOrder', 41, '{0:00000000}');
                insert into BusinessUnit (ID, StoreCode, salepresetID) values (@bu, '000001', @sp);
                insert into [Object] (ID, Code, Name) values (@bu, '000001', 'LOJA'), (@produto, 'P001', 'CAMISA');
                insert into salepreset (ID, PriceTableID) values (@sp, @pt);
                insert into PriceTable (ID) values (@pt);
                insert into CPrecoProduto ([tabelapreco.id], [Produto.ID], PRECO1) values (@pt, @produto, 59.9);
                insert into Product (ID) values (@produto);
                insert into SKU (ID, ProductID) values (@sku, @produto);
                insert into CSKU (ID, [Produto.ID]) values (@sku, @produto);
                insert into BarCode (SKUID, Code) values (@sku, '7890001')",
                new PairColumnValue("@bu", bu), new PairColumnValue("@sp", sp), new PairColumnValue("@pt", pt),
                new PairColumnValue("@produto", produto), new PairColumnValue("@sku", sku));
            var app = new biz.AppData.Pedido();

            // OpenOrder returns the new order's ID, and the order is then read back empty with a
            // quantity of 0.
            var id = app.OpenOrder("000001", "1");
            Assert.Equal("00000042", manager.SqlQueryUniq("select Code from [Object] where ID = @id", new PairColumnValue("@id", id)));
            var aberto = app.Get(id);
            Assert.Empty(aberto.Itens);
            Assert.Equal(0, aberto.Qtde);

            // The item price is expected to come from the price table of the business unit's sale
            // preset (59.9), and the barcode from the product's SKU (7890001).
            var item = app.AddItem(id, produto, "000001", "1", true);
            var pedido = app.Get(id);
            var linha = pedido.Itens.Single();
            Assert.Equal(59.9m, linha.PrecoOriginal);
            Assert.Equal("7890001", linha.CodigoBarras);
            Assert.Equal("P001", linha.Produto.Codigo);
            Assert.Equal(1, pedido.Qtde);
            Assert.Equal(59.9m, pedido.Subtotal);

            // With quantity 3 the line total is 3 × 59.9 = 179.7, and the order quantity and
            // subtotal follow the same value.
            app.SetQtty(item, id, 3);
            pedido = app.Get(id);
            Assert.Equal(179.7m, pedido.Itens.Single().Total);
            Assert.Equal(3, pedido.Qtde);
            Assert.Equal(179.7m, pedido.Subtotal);

            // Once the only item is deleted, the subtotal falls back to 0.
            app.DeleteItem(id, item);
            pedido = app.Get(id);
            Assert.Empty(pedido.Itens);
            Assert.Equal(0m, pedido.Subtotal);

            // Asking for an order ID that does not exist throws BusinessException rather than
            // returning null.
            Assert.Throws<BusinessException>(() => app.Get(Guid.NewGuid()));
        }

        [Fact]
        public void Consignacao_ListsThePendingPrintsOfConsignmentsAndMarksThemPrinted()
        {
            var manager = Open();
            var loja = manager.Config.CodLoja;
            Guid consignacao = Guid.NewGuid(), reserva = Guid.NewGuid(), bu = Guid.NewGuid(), cliente = Guid.NewGuid(), tipo = Guid.NewGuid(), tipoReserva = Guid.NewGuid(),
                produto = Guid.NewGuid(), cor = Guid.NewGuid(), sku = Guid.NewGuid(), tamanho = Guid.NewGuid();
            // CSG1 is a consignment and RES1 a reservation, according to their type rows. The
            // print queue holds CSG1 for terminals 1 and 2 and RES1 for terminal 1, all still
            // unprinted.
            manager.SqlExecute(@"insert into [Object] (ID, Code, Name) values (@consignacao, 'CSG1', 'CSG1'), (@reserva, 'RES1', 'RES1'), (@bu, @loja, 'LOJA'), (@cliente, 'C1', 'MARIA'), (@produto, 'P001', 'CAMISA');
                insert into BusinessUnit (ID, StoreCode) values (@bu, @loja);
                insert into customer (ID) values (@cliente);
                insert into Contact (ID, FederalIdentity) values (@cliente, '12345678909');
                insert into consignmenttype (ID, Description, TypeCode) values (@tipo, 'CONSIGNACAO', 2), (@tipoReserva, 'RESERVA', 1);
                insert into Consignment (ID, BusinessUnitID, CustomerID, consignmenttypeid, StartOn, TotalQtty, Totalamount)
                    values (@consignacao, @bu, @cliente, @tipo, '2026-03-01', 2, 100), (@reserva, @bu, @cliente, @tipoReserva, '2026-03-01', 1, 50);
                insert into ProductVariant (ID, Code, Name, ProductID) values (@cor, '01', 'AZUL', @produto);
                insert into GridOfProductItem (ID, Code, Name) values (@tamanho, '2', 'M');
                insert into SKU (ID, ProductID, GridOfProductItemID) values (@sku, @produto, @tamanho);
                insert into consignmentitem (ID, consignmentid, ProductVariantID, SKUID, UnitPrice, Quantity, Amount) values (newid(), @consignacao, @cor, @sku, 50, 2, 100);
                insert into FILA_IMPRESSAO_RESERVA (ID, FILIAL, NUMERO_RESERVA, TERMINAL, DATA, TIPO, IMPRESSO) values
                    ('6f1d7a52-0000-4000-8000-000000000001', @loja, 'CSG1', '1', '2026-03-01 10:00', '0', 0),
                    ('6f1d7a52-0000-4000-8000-000000000002', @loja, 'CSG1', '2', '2026-03-01 11:00', '1', 0),
                    ('6f1d7a52-0000-4000-8000-000000000003', @loja, 'RES1', '1', '2026-03-01 12:00', '0', 0)",
                new PairColumnValue("@consignacao", consignacao), new PairColumnValue("@reserva", reserva), new PairColumnValue("@bu", bu),
                new PairColumnValue("@cliente", cliente), new PairColumnValue("@tipo", tipo), new PairColumnValue("@tipoReserva", tipoReserva),
                new PairColumnValue("@produto", produto), new PairColumnValue("@cor", cor), new PairColumnValue("@sku", sku),
                new PairColumnValue("@tamanho", tamanho), new PairColumnValue("@loja", loja));

            // The terminal list is passed already quoted. On terminal 1 only the CSG1 entry ending
            // in 001 comes back; the RES1 entry on the same terminal is left out.
            var pendente = biz.Consignacao.GetImpressaoPendente("'1'").Single();
            Assert.Equal(new Guid("6f1d7a52-0000-4000-8000-000000000001"), pendente.ID);
            Assert.Equal("CSG1", pendente.Consignacao.Codigo);
            Assert.Equal("1", pendente.Consignacao.Terminal);
            Assert.Equal(100m, pendente.Consignacao.ValorTotal);
            var item = pendente.Itens.Single();
            Assert.Equal("01", item.CorProduto.Codigo);
            // The size name comes from GridOfProductItem through the item's SKU, and the quantity
            // is the consignment item's 2.
            Assert.Equal("M", item.Tamanho.Tamanho.Nome);
            Assert.Equal(2, item.Tamanho.Quantidade);
            // An unquoted list "1,2" is accepted too and matches both CSG1 entries.
            Assert.Equal(2, biz.Consignacao.GetImpressaoPendente("1,2").Count);

            // Once the entry is marked printed, terminal 1 has nothing pending. With a null
            // terminal list there is no terminal filter, and only the terminal 2 entry is left.
            biz.Consignacao.UpdateImpresso(pendente.ID);
            Assert.Empty(biz.Consignacao.GetImpressaoPendente("1"));
            Assert.Single(biz.Consignacao.GetImpressaoPendente(null));
        }

        [Fact]
        public void NFeDevolucao_UpdatesTheReturnInvoicesOfTheTicket()
        {
            var manager = Open();
            var loja = manager.Config.CodLoja;
            Guid ticket = Guid.NewGuid(), outro = Guid.NewGuid(), bu = Guid.NewGuid(), notaA = Guid.NewGuid(), notaB = Guid.NewGuid(), notaOutro = Guid.NewGuid();
            // Ticket T1 has changed items pointing at return invoices notaA and notaB, and ticket
            // T2 has one pointing at notaOutro. All three invoices start at status 0.
            manager.SqlExecute(@"insert into [Object] (ID, Code) values (@ticket, 'T1'), (@outro, 'T2'), (@bu, @loja);
                insert into RetailTicket (ID, BusinessUnitID, StartedOn) values (@ticket, @bu, '2026-03-01'), (@outro, @bu, '2026-03-01');
                insert into RetailTicketItem (ID, RetailTicketID, Sequence, IsChanged, IsCancelled, ChangedInvoiceID) values
                    (newid(), @ticket, 1, 1, 0, @notaA), (newid(), @ticket, 2, 1, 0, @notaB), (newid(), @outro, 1, 1, 0, @notaOutro);
                insert into Invoice (ID, eDocStatusCode) values (@notaA, 0), (@notaB, 0), (@notaOutro, 0)",
                new PairColumnValue("@ticket", ticket), new PairColumnValue("@outro", outro), new PairColumnValue("@bu", bu), new PairColumnValue("@loja", loja),
                new PairColumnValue("@notaA", notaA), new PairColumnValue("@notaB", notaB), new PairColumnValue("@notaOutro", notaOutro));
            Func<Guid, string, string> nota = (id, coluna) => manager.SqlQueryUniq("select " + coluna + " from Invoice where ID = @id", new PairColumnValue("@id", id));

            // Without NFe per item every return invoice of the ticket is pending.
            biz.NFeDevolucao.UpdatePendenteEnvio("T1", "", DateTime.Today, "1");
            // Without the per-item parameter, both of T1's invoices move to status 1, while T2's
            // invoice stays at 0.
            Assert.Equal("1", nota(notaA, "eDocStatusCode"));
            Assert.Equal("1", nota(notaB, "eDocStatusCode"));
            Assert.Equal("0", nota(notaOutro, "eDocStatusCode"));

            // The per-item parameter is turned on and the config rebuilt before the next call, so
            // UpdateStatusEnviada reads it.
            manager.SqlExecute("update parameter set value = 'true' where name = 'POS.NFETrocaPorItem'");
            manager.RecreateConfig();
            biz.NFeDevolucao.UpdateStatusEnviada("T1", loja, DateTime.Today, "2", 5, "<nfe/>", "JVBERi0x");
            // With the per-item parameter on, the call with "2" changes only notaB, the invoice of
            // the item with Sequence 2. notaA keeps status 1 and gets no PDF.
            Assert.Equal("1", nota(notaA, "eDocStatusCode"));
            Assert.Equal("5", nota(notaB, "eDocStatusCode"));
            Assert.Equal("NFE Enviada com sucesso", nota(notaB, "Notes"));
            // The XML is stored as Base64 of its UTF-8 bytes, so decoding it gives back the text
            // that was passed in.
            Assert.Equal("<nfe/>", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(nota(notaB, "eDocXmlContentBase64"))));
            // The PDF text is stored in a [File] row linked from the invoice's eDocPdfID.
            Assert.Equal("JVBERi0x", manager.SqlQueryUniq("select f.ContentBase64 from [File] f join Invoice i on i.eDocPdfID = f.ID where i.ID = @id", new PairColumnValue("@id", notaB)));
            Assert.True(string.IsNullOrEmpty(nota(notaA, "eDocPdfID")));
        }

        [Fact]
        public void TEF_HandsThePrintableTransactionsOfTheTerminalsAndRecordsAbortsAndPaymentTerm()
        {
            var manager = Open();
            var loja = manager.Config.CodLoja;
            Guid ok = Guid.NewGuid(), outroTerminal = Guid.NewGuid(), pendente = Guid.NewGuid(), cancelada = Guid.NewGuid();
            // The queue holds four entries. ok is processed on terminal 1, outroTerminal is
            // processed on terminal 3, pendente is unprocessed on terminal 2, and cancelada is
            // processed on terminal 2 but has a TEFCancel row.
            manager.SqlExecute(@"insert into CFilaTef (ID, [Filial.CodigoLoja], [Terminal.Codigo], PROCESSADO, IndicaImpresso, [PedidoVarejo.Codigo], Valor, Parcelas, InicioEm) values
                    (@ok, @loja, '1', 1, 0, '15', 80.5, 2, '2026-03-01'), (@outroTerminal, @loja, '3', 1, 0, '16', 10, 1, '2026-03-01'),
                    (@pendente, @loja, '2', 0, 0, '17', 10, 1, '2026-03-01'), (@cancelada, @loja, '2', 1, 0, '18', 10, 1, '2026-03-01');
                insert into TEFCancel (ID, RELATEDTEFID, CustomerSlipCancel) values (newid(), @cancelada, 'CANCELADO');
                insert into TEFQueue (ID, Printed) values (@ok, 0), (@outroTerminal, 0), (@pendente, 0), (@cancelada, 0)",
                new PairColumnValue("@ok", ok), new PairColumnValue("@outroTerminal", outroTerminal), new PairColumnValue("@pendente", pendente),
                new PairColumnValue("@cancelada", cancelada), new PairColumnValue("@loja", loja));

            // Only ok qualifies: terminal 3 is outside the list, pendente is unprocessed and
            // cancelada was cancelled. Handing it out also sets its TEFQueue row to Printed, and
            // only that row, as the next two counts show.
            var tef = biz.TEF.GetTEFByTerminais("'1','2'").Single();
            Assert.Equal(ok, tef.ID);
            Assert.Equal(80.5m, tef.Valor);
            // The order code '15' is read as the number 15.
            Assert.Equal(15, tef.Pedido);
            Assert.Equal("1", manager.SqlQueryUniq("select count(0) from TEFQueue where Printed = 1"));
            Assert.Equal("1", manager.SqlQueryUniq("select count(0) from TEFQueue where Printed = 1 and ID = @id", new PairColumnValue("@id", ok)));
            // An empty terminal list returns nothing here, unlike GetPedidosImpressaoOMNI, where
            // "" lifts the terminal filter.
            Assert.Empty(biz.TEF.GetTEFByTerminais(""));

            // TEF_QUEUE rows for ok and pendente exist before the abort, and only the aborted one
            // reads as aborted afterwards.
            manager.SqlExecute("insert into TEF_QUEUE (ID, PROCESSADO) values (@a, 0), (@b, 0)", new PairColumnValue("@a", ok), new PairColumnValue("@b", pendente));
            biz.TEF.AbortarTEF(ok.ToString(), true);
            Assert.True(biz.TEF.TEFAbortado(ok.ToString()));
            Assert.False(biz.TEF.TEFAbortado(pendente.ToString()));

            Guid pedido = Guid.NewGuid(), condicao = Guid.NewGuid();
            manager.SqlExecute(@"insert into [Object] (ID, Code) values (@condicao, '002');
                insert into PaymentTerm (ID) values (@condicao);
                insert into RetailOrder (ID) values (@pedido);
                insert into CPedidoVarejo (ID, Codigo, [Filial.CodigoLoja]) values (@pedido, '15', @loja)",
                new PairColumnValue("@condicao", condicao), new PairColumnValue("@pedido", pedido), new PairColumnValue("@loja", loja));
            // The order is found through its CPedidoVarejo code 15 and the store. Its
            // PaymentTermID is set to the payment term whose Object code is 002.
            biz.TEF.UpdateFormaPgto(new entities.Pedido { Numero = "15", CondicaoPagamento = new entities.CondicaoPagamento { Codigo = "002" } });
            // Both sides are upper-cased because the Guid text read from the table may differ in
            // case from Guid.ToString.
            Assert.Equal(condicao.ToString().ToUpperInvariant(), manager.SqlQueryUniq("select PaymentTermID from RetailOrder where ID = @id", new PairColumnValue("@id", pedido)).ToUpperInvariant());
        }

        [Fact]
        public void MotorPromocao_FindsThePromotionOfTheCancelledSaleByItsInvoice()
        {
            var manager = Open();
            Guid venda = Guid.NewGuid(), nota = Guid.NewGuid(), contato = Guid.NewGuid(), promocao = Guid.NewGuid(), loja = Guid.NewGuid();
            // Order 15 has promotion rows for stores 000001 and 000002. Its CPedidoVarejo row is
            // status 2 and links to the sale, whose invoice is number 1234 in series 1.
            manager.SqlExecute(@"insert into PromocaoPedido (ID, PEDIDO, CODIGO_FILIAL_ORIGEM, Desconto, IdPromocao) values (newid(), 15, '000001', 12.5, @promocao), (newid(), 15, '000002', 1, @promocao);
                insert into CPedidoVarejo (ID, Codigo, [Filial.CodigoLoja], STATUS, [VendaVarejo.ID], [Cliente.Contato.ID]) values (newid(), 15, '000001', 2, @venda, @contato);
                insert into [Object] (ID, Code) values (@venda, '15'), (@contato, 'C1'), (@nota, '1234'), (@loja, '000001');
                insert into RetailTicket (ID, InvoiceID) values (@venda, @nota);
                insert into Invoice (ID, InvoiceSerieCode, BusinessPartnerOriginID, DateOfIssue) values (@nota, '1', @loja, '2026-03-01');
                insert into Contact (ID, FederalIdentity) values (@contato, '12345678909')",
                new PairColumnValue("@venda", venda), new PairColumnValue("@nota", nota), new PairColumnValue("@contato", contato), new PairColumnValue("@promocao", promocao),
                new PairColumnValue("@loja", loja));

            // The lookup by store, invoice number and series returns only the store 000001 row. It
            // marks the order as cancelled, takes the CPF from the client's contact and the date
            // from the invoice's DateOfIssue.
            var promocaoNota = biz.MotorPromocao.GetMotorPromocaoNotaFiscal("000001", "1234", "1").Single();
            Assert.Equal(promocao, promocaoNota.IdPromocao);
            Assert.Equal(15, promocaoNota.Pedido);
            Assert.Equal(12.5m, promocaoNota.Desconto);
            Assert.True(promocaoNota.Cancelado);
            Assert.Equal("12345678909", promocaoNota.CPF);
            Assert.Equal(new DateTime(2026, 3, 1), promocaoNota.Data);
            // The same number in series "2" matches no invoice, so the result is empty.
            Assert.Empty(biz.MotorPromocao.GetMotorPromocaoNotaFiscal("000001", "1234", "2"));
            Assert.Equal("000001", biz.MotorPromocao.GetMotorPromocaoPedido("000001", "15").Single().Filial);
        }

        [Fact]
        public void MotorPromocao_ActivePromotionsFollowStorePaymentAndConsumerRules()
        {
            var manager = Open();
            Guid loja = Guid.NewGuid(), forma = Guid.NewGuid();
            Guid todas = Guid.NewGuid(), somenteOutraLoja = Guid.NewGuid(), excetoLoja = Guid.NewGuid(), consumidor = Guid.NewGuid(), somenteOutraForma = Guid.NewGuid(), vencida = Guid.NewGuid();
            // Six active promotions. todas has no limits. somenteOutraLoja (type 1) lists only
            // store 000002, and excetoLoja (type 2) lists store 000001. consumidor is tied to
            // client C9. somenteOutraForma (type 1) lists only payment 003. vencida ended long
            // ago.
            manager.SqlExecute(@"insert into [Object] (ID, Code) values (@loja, '000001'), (@forma, '001');
                insert into BusinessUnit (ID) values (@loja);
                insert into PaymentTerm (ID) values (@forma);
                insert into MotorPromocao (ID, Ativo, ValidadeDe, ValidadeAte, LojasPermitidasTipo, FormasPgtoPermitidasTipo) values
                    (@todas, 1, '2000-01-01', '2900-01-01', 0, 0), (@somenteOutraLoja, 1, '2000-01-01', '2900-01-01', 1, 0),
                    (@excetoLoja, 1, '2000-01-01', '2900-01-01', 2, 0), (@consumidor, 1, '2000-01-01', '2900-01-01', 0, 0),
                    (@somenteOutraForma, 1, '2000-01-01', '2900-01-01', 0, 1), (@vencida, 1, '2000-01-01', '2001-01-01', 0, 0);
                insert into MotorPromocaoLojas (ID, MotorPromocaoID, Filial) values (newid(), @somenteOutraLoja, '000002'), (newid(), @excetoLoja, '000001');
                insert into MotorPromocaoConsumidor (ID, MotorPromocaoID, CodigoCliente) values (newid(), @consumidor, 'C9');
                insert into MotorPromocaoFormaPgto (ID, MotorPromocaoID, CodFormaPgto) values (newid(), @somenteOutraForma, '003')",
                new PairColumnValue("@loja", loja), new PairColumnValue("@forma", forma), new PairColumnValue("@todas", todas),
                new PairColumnValue("@somenteOutraLoja", somenteOutraLoja), new PairColumnValue("@excetoLoja", excetoLoja), new PairColumnValue("@consumidor", consumidor),
                new PairColumnValue("@somenteOutraForma", somenteOutraForma), new PairColumnValue("@vencida", vencida));
            var motor = (jalriren.nativedata.MotorPromocao)Interface.CreateMotoPromocao();

            // For store 000001, client C1 and payment 001, only todas survives every rule. For
            // client C9, consumidor joins it. Both lists are sorted on the upper-cased text, so
            // their order in the result is not checked.
            Assert.Equal(new[] { todas }, motor.GetPromocoesAtivas("000001", "C1", "001").Select(id => new Guid(id)));
            Assert.Equal(new[] { todas, consumidor }.OrderBy(g => g.ToString().ToUpperInvariant()),
                motor.GetPromocoesAtivas("000001", "C9", "001").Select(id => new Guid(id)).OrderBy(g => g.ToString().ToUpperInvariant()));
        }

        [Fact]
        public void Pedido_OmniOrdersToPrintComeWithTheirItemsAndAreMarkedPrinted()
        {
            var manager = Open();
            var loja = manager.Config.CodLoja;
            Guid omni = Guid.NewGuid(), outroTerminal = Guid.NewGuid(), balcao = Guid.NewGuid();
            // Orders 21 and 23 are on terminal 1 and order 22 on terminal 3. Only 21 and 22 carry
            // an omni order number, and only 21 has an item.
            manager.SqlExecute(@"insert into RetailOrder (ID, PedidoOMNI, ImpressoOMNI) values (@omni, 'V-100', 0), (@outroTerminal, 'V-101', 0), (@balcao, null, 0);
                insert into CPedidoVarejo (ID, Codigo, [Filial.CodigoLoja], [Terminal.Codigo]) values (@omni, 21, @loja, '1'), (@outroTerminal, 22, @loja, '3'), (@balcao, 23, @loja, '1');
                insert into CItemPedidoVarejo (ID, [PedidoVarejo.Codigo], [PedidoVarejo.Filial.CodigoLoja], Sequencia, Quantidade, [SKU.Produto.Codigo]) values (newid(), '21', @loja, 1, 2, 'P001')",
                new PairColumnValue("@omni", omni), new PairColumnValue("@outroTerminal", outroTerminal), new PairColumnValue("@balcao", balcao), new PairColumnValue("@loja", loja));

            // On terminals 1 and 2, only order 21 comes back, with its item; order 23 has no omni
            // number and is left out.
            var pedido = biz.Pedido.GetPedidosImpressaoOMNI("'1','2'").Single();
            Assert.Equal("21", pedido.Numero);
            Assert.Equal(2, pedido.Itens.Single().Quantidade);
            // An empty terminal list lifts the terminal filter, so both omni orders 21 and 22 come
            // back.
            Assert.Equal(2, biz.Pedido.GetPedidosImpressaoOMNI("").Count);

            // Marked printed by order number and store, order 21 no longer appears for terminal 1,
            // while order 22 on terminal 3 is still pending.
            biz.Pedido.SetImpressoOMNI(pedido.Numero, pedido.Filial.Codigo);
            Assert.Empty(biz.Pedido.GetPedidosImpressaoOMNI("1"));
            Assert.Single(biz.Pedido.GetPedidosImpressaoOMNI("3"));
        }

        [Fact]
        public void CheckLicenca_RefusesAndDoesNotRecordTheSessionAsLicensed()
        {
            var manager = Open();
            // With no store code set, the licence check fails, and the inner exception's message
            // says the store code was not found.
            var ex = Assert.Throws<LicenseException>(() => biz.Security.CheckLicenca());
            Assert.StartsWith("Código da Loja não encontrado", ex.InnerException.Message);

            Guid loja = Guid.NewGuid();
            // Once a store code, its business unit and a CNPJ are present, the check gets further
            // but still refuses the licence with its own message.
            manager.SqlExecute(@"update parameter set value = '000001' where name = 'POS.Filial.Codigo';
                insert into [Object] (ID, Code) values (@loja, '000001');
                insert into BusinessUnit (ID) values (@loja);
                insert into BusinessPartner (ID, FederalIdentity) values (@loja, '12.345.678/0001-95')", new PairColumnValue("@loja", loja));
            manager.RecreateConfig();
            ex = Assert.Throws<LicenseException>(() => biz.Security.CheckLicenca());
            Assert.Equal("Licenca nao valida para este aplicativo", ex.Message);
            // The refusal leaves the session's Licenciado flag false.
            Assert.False(manager.Context.Session["Licenciado"].ToBoolean());
            // The tray-service variant refuses the licence too.
            Assert.Throws<LicenseException>(() => biz.Security.CheckLicencaTrayService());
        }

        [Fact]
        public void Saida_UpdatePdfStoresTheFileOnTheInvoiceOfTheMovement()
        {
            var manager = Open();
            var loja = manager.Config.CodLoja;
            Guid nota = Guid.NewGuid(), lojaID = Guid.NewGuid(), s1 = Guid.NewGuid(), s2 = Guid.NewGuid();
            // Movement S1 is linked to invoice 555, and movement S2 has no invoice.
            manager.SqlExecute(@"insert into [Object] (ID, Code) values (@nota, '555'), (@lojaID, @loja), (@s1, 'S1'), (@s2, 'S2');
                insert into SaleInvoice (ID, BusinessUnitOriginID, IndicaDevolucao, StatusMovimentacao, InvoiceID, [Date]) values
                    (@s1, @lojaID, 0, '0', @nota, '2026-03-01'), (@s2, @lojaID, 0, '0', null, '2026-03-01');
                insert into Invoice (ID, InvoiceSerieCode, BusinessPartnerOriginID) values (@nota, '1', @lojaID)",
                new PairColumnValue("@loja", loja), new PairColumnValue("@nota", nota), new PairColumnValue("@lojaID", lojaID),
                new PairColumnValue("@s1", s1), new PairColumnValue("@s2", s2));

            // The PDF is stored as a [File] row linked from the invoice of movement S1, found by
            // movement code and store.
            biz.Saida.UpdatePdfSaida("JVBERi0x", "S1", loja);
            Assert.Equal("JVBERi0x", manager.SqlQueryUniq("select f.ContentBase64 from [File] f join Invoice i on i.eDocPdfID = f.ID where i.ID = @id", new PairColumnValue("@id", nota)));

            biz.Saida.UpdatePdfSaida("JVBERi0y", "S2", loja);
            // S2 has no invoice, so its call adds no file and the count stays at 1.
            Assert.Equal("1", manager.SqlQueryUniq("select count(0) from [File]"));
        }

        [Fact]
        public void Parcela_NamesItsPaymentTypeFromTheRegister()
        {
            var manager = Open();
            // The name for code 4 carries trailing spaces, and TypeDesc is expected to return it
            // trimmed.
            manager.SqlExecute("insert into CEnumTipoPagamento (Codigo, Nome) values (4, 'DINHEIRO  '), (3, 'CARTAO')");
            var parcela = Interface.CreateParcela();
            Assert.IsType<jalriren.nativedata.Parcela>(parcela);
            parcela.Type = "4";
            Assert.Equal("DINHEIRO", parcela.TypeDesc);
            parcela.Type = "9";
            // A type with no register row gives an empty description, not null or an exception.
            Assert.Equal("", parcela.TypeDesc);
        }
    }
}
