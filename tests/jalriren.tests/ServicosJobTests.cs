/*
 * Runs each background job of the services host on a fresh store database and checks what it
 * leaves: documents in a per-printer folder, a file at the local fiscal-note service, or a flag
 * changed in its queue table. Each test builds the store with AbrirLoja plus its own rows, then
 * calls the job's static Start and then Run. NovaImpressora gives each test its own printer
 * folder, which Impressos reads back. The licence state dateValidate is static, so a test of
 * licensed work sets it to a later time before Start; app settings written through StoreContext
 * also stay set for later tests.
 */
using System;
using System.IO;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Servico = jalriren.services.core.Controllers;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the background services (009), each run as the services host runs it (Start, then Run) on a
    /// fresh store database with a queued item of its own; printers are the spooler stand-in stubs/Printer
    /// (a folder per printer name), InvoiCy the stand-in stubs/InvoiCy. The licence stand-ins refuse, so a
    /// test of work behind a licence check sets the state a passed check leaves (dateValidate).
    /// </summary>
    public class ServicosJobTests
    {
        /// <summary>
        /// Store code written to PKT_LOJA_VENDA and used as CODIGO_FILIAL in every row the tests
        /// insert, so the jobs pick up the queued items as this store's own.
        /// </summary>
        const string Loja = "000001";

        /// <summary>
        /// Builds the store every test starts from and returns its manager: it opens a new store
        /// context, sets the terminal and application name that printer lookups go by, inserts the
        /// store, branch and supplier rows, runs the caller's statements in the order given, and
        /// rebuilds the configuration last.
        /// </summary>
        static IManager AbrirLoja(params string[] sql)
        {
            // A new context per test, so queue rows of one test are not seen by the next one's
            // job.
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Terminal 001 is the terminal the queued rows below name, and ImpressoraDoTerminal
            // maps that terminal to its printer.
            StoreContext.SetAppSetting("Terminal.Impressao", "001");
            // The application name must equal the APLICACAO value that ImpressoraDoTerminal
            // writes, or the printer row for terminal 001 would not belong to this host.
            StoreContext.SetAppSetting("Aplicacao.Nome", "jalriren.services.host");
            // Delete before insert, so a PKT_LOJA_VENDA row already in the database does not leave
            // two values for the store code.
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            // The supplier row carries the branch's tax and address details under the store code;
            // jobs that print or send documents for the store can read them from here.
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (CLIFOR, COD_CLIFOR, NOME_CLIFOR, INATIVO, RAZAO_SOCIAL, RG_IE, ENDERECO, NUMERO, BAIRRO, CIDADE, UF, COD_MUNICIPIO_IBGE, CEP) " +
                               "values ('000001', '000001', 'LOJA TESTE', 0, 'LOJA TESTE LTDA', '111222333444', 'RUA A', '10', 'CENTRO', 'SAO PAULO', 'SP', '3550308', '01000000')");
            // Extra statements run one by one in array order, so a row can rely on rows inserted
            // before it; with no arguments only the base store is built.
            foreach (var comando in sql)
                manager.SqlExecute(comando);
            // Called after every row is in place, so whatever it builds from the tables includes
            // this test's parameters and extra rows.
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>The Windows printer of the terminal 001 for the services host (Loja_Terminais_Impressoras).</summary>
        static string ImpressoraDoTerminal(string nome)
        {
            // The printer gets a unique name first, so the mapping row and the folder that
            // Impressos reads agree.
            var impressora = NovaImpressora(nome);
            // One printer row for terminal 001 under the host's application name and printer code
            // 1, matching the two settings written in AbrirLoja.
            Interface.CreateManager().SqlExecute("insert into Loja_Terminais_Impressoras (APLICACAO, CODIGO_FILIAL, CODIGO_IMPRESSORA, Impressora, TERMINAL) " +
                                                 $"values ('jalriren.services.host', '{Loja}', '1', '{impressora}', '001')");
            return impressora;
        }

        /// <summary>A printer name of this test alone, and the documents the spooler stand-in got for it.</summary>
        static string NovaImpressora(string nome) => nome + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Reads back what the printer stub got for one printer: the .prn files in
        /// impressoras/&lt;name&gt; next to the assembly holding RawPrinterHelper, sorted by file
        /// path and read as text. A missing folder gives an empty array, so Assert.Single reports
        /// zero documents instead of throwing on the folder.
        /// </summary>
        static string[] Impressos(string impressora)
        {
            // The folder is found from RawPrinterHelper's assembly location, not the working
            // directory, so the test looks in the same place whatever directory it is run from.
            var pasta = Path.Combine(Path.GetDirectoryName(typeof(Servico.RawPrinterHelper).Assembly.Location), "impressoras", impressora);
            // Sorting by path gives a fixed order when a job prints more than one document;
            // ImpressaoTEF relies on it to tell the customer copy from the store copy.
            return Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.prn").OrderBy(a => a).Select(File.ReadAllText).ToArray() : new string[0];
        }

        /// <summary>A refused licence stays refused on every cycle: the work behind it never runs.</summary>
        [Fact]
        public void LicencaRecusada_ContinuaRecusadaACadaCiclo()
        {
            // No extra rows: the licence check needs no queued work to show its outcome.
            AbrirLoja();
            // Null is the state before any passed check; the test expects Run to leave it that
            // way.
            Servico.MotorDesconto.dateValidate = null;
            Servico.MotorDesconto.Start();
            // Two cycles, so a second Run after a refusal is also seen to leave the state null.
            for (var ciclo = 0; ciclo < 2; ciclo++)
            {
                Servico.MotorDesconto.Run();
                Assert.Null(Servico.MotorDesconto.dateValidate);
            }

            // Chained assignment clears both dates of each job, so neither an earlier pass nor a
            // pending recheck date from another test is carried in.
            Servico.NFeDevolucao.dateValidate = Servico.NFeDevolucao.dateReValidate = null;
            Servico.NFeDevolucaoProcessoEmissaoSAT.dateValidate = Servico.NFeDevolucaoProcessoEmissaoSAT.dateReValidate = null;
            Servico.NFeDevolucao.Start(false);
            Servico.NFeDevolucaoProcessoEmissaoSAT.Start();
            // Start alone, with the licence refused, must not set dateValidate.
            Assert.Null(Servico.NFeDevolucao.dateValidate);
            Assert.Null(Servico.NFeDevolucaoProcessoEmissaoSAT.dateValidate);
            // ValidateLicense returning false is the refused answer the jobs act on.
            Assert.False(Servico.NFeDevolucao.ValidateLicense());
            Assert.False(Servico.NFeDevolucaoProcessoEmissaoSAT.ValidateLicense());
        }

        /// <summary>ImpressaoEtiqueta: the labels queued for the terminal reach the label printer, marked printed.</summary>
        [Fact]
        public void ImpressaoEtiqueta_ImprimeAsEtiquetasDaFila()
        {
            // The label printer is named by the Impressora.Etiquetas setting rather than by a
            // terminal row, so no ImpressoraDoTerminal call is made here.
            var impressora = NovaImpressora("Etiquetas");
            // One label row for terminal 001 with Quantidade 2 and StatusImpressao 0, the
            // not-yet-printed state the job picks up.
            var manager = AbrirLoja("insert into PrintTag (ID, CodigoBarra, CodigoProduto, Cor, CriadoEm, Grade, DescontoProduto, Preco, Quantidade, Dimensao, Tecido, NomeProduto, Terminal, StatusImpressao) " +
                                    "values (newid(), '7890000000017', 'P100', 'AZUL', getdate(), 'M', 0, 59.9, 2, 0, '', 'CAMISETA BASICA', '001', 0)");
            // Written after AbrirLoja and before Start, so the job reads this test's printer name.
            StoreContext.SetAppSetting("Impressora.Etiquetas", impressora);

            Servico.ImpressaoEtiqueta.Start();
            Servico.ImpressaoEtiqueta.Run();

            // The two copies are expected inside one document, not as two files.
            var etiqueta = Assert.Single(Impressos(impressora));
            Assert.Contains("REF: P100", etiqueta);
            // Counts the barcode fields by splitting: n matches give n + 1 pieces, so Quantidade 2
            // must give 3 pieces and 2 here.
            Assert.Equal(2, etiqueta.Split(new[] { "^FD>:7890000000017" }, StringSplitOptions.None).Length - 1);
            // StatusImpressao moves from 0 to 1 once the label is printed.
            Assert.Equal(1, manager.SqlQuery("select StatusImpressao from PrintTag").DataTable.Rows[0][0].ToInt32());
        }
    
        /// <summary>Consignacao: a reservation queued for printing reaches the terminal's printer with its items.</summary>
        [Fact]
        public void Consignacao_ImprimeAReservaNaImpressoraDoTerminal()
        {
            // The reservation is tied by client, salesperson, product, colour and grade rows, each
            // inserted before the row that refers to it; FILA_IMPRESSAO_RESERVA with Impresso 0 is
            // the queue item the job prints.
            var manager = AbrirLoja(
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO) values ('C1', 'MARIA SILVA')",
                "insert into LOJA_VENDEDORES (VENDEDOR, NOME_VENDEDOR, CODIGO_FILIAL) values ('V1', 'JOAO', '000001')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE) values ('P100', 'CAMISETA BASICA', 'PMG')",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO) values ('P100', 1, 'AZUL')",
                "insert into PRODUTOS_TAMANHOS (GRADE, NUMERO_TAMANHOS, TAMANHO_1, TAMANHO_2, TAMANHO_3) values ('PMG', '3', 'P', 'M', 'G')",
                "insert into LOJA_RESERVA (NUMERO_RESERVA, FILIAL, CODIGO_CLIENTE, VENDEDOR, RESPONSAVEL, TERMINAL, EMISSAO, PREVISAO_RETORNO) " +
                "values ('R1', 'LOJA TESTE', 'C1', 'V1', 'MARIA', '001', '2026-12-18', '2026-12-25')",
                "insert into LOJA_RESERVA_PRODUTO (NUMERO_RESERVA, FILIAL, PRODUTO, COR_PRODUTO, EN2) values ('R1', 'LOJA TESTE', 'P100', 1, '2')",
                "insert into FILA_IMPRESSAO_RESERVA (ID, NUMERO_RESERVA, FILIAL, Impresso, Tipo, DATA) values (newid(), 'R1', 'LOJA TESTE', 0, '1', getdate())");
            // Mapped after AbrirLoja, since the printer row needs the store already open.
            var impressora = ImpressoraDoTerminal("Reservas");

            Servico.Consignacao.Start();
            Servico.Consignacao.Run();

            var slip = Assert.Single(Impressos(impressora));
            Assert.Contains("Reserva: R1", slip);
            Assert.Contains("Cliente: C1-MARIA SILVA", slip);
            // The item line pairs the EN2 quantity '2' with TAMANHO_2 'M' of grade PMG, after
            // product P100 and colour 1; the description and colour name follow on the next line,
            // with an optional carriage return.
            Assert.Matches(@"P100 +1 +M +2 *\r?\nCAMISETA BASICA +AZUL", slip);
            // The queue item is marked printed, so a later cycle does not print the reservation
            // again.
            Assert.True(manager.SqlQuery("select Impresso from FILA_IMPRESSAO_RESERVA").DataTable.Rows[0][0].ToBoolean());
        }
    
        /// <summary>SendXmlSat: an authorised CF-e not yet sent goes to InvoiCy (the stand-in) and is marked sent.</summary>
        [Fact]
        public void SendXmlSat_EnviaOCFeAutorizadoAInvoiCy()
        {
            // Start returns the folder where the local fiscal-note service writes what it
            // receives.
            var pasta = InvoiCyStandIn.Start();
            var id = "CFe35261212345678000199590009000010001234567890";
            // A CF-e series (model 59) and one note in Autorizada state with CFEEnviado 0, the
            // combination the job sends.
            var manager = AbrirLoja(
                "insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('CFE', '59')",
                "insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE) values ('900', 'CFE')",
                "insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, STATUS_NFE, CFEEnviado, XML_NOTA) " +
                $"values ('{Loja}', '000123', '900', getdate(), {(int)jalriren.entities.StatusNFE.Autorizada}, 0, '<CFe><infCFe Id=\"{id}\"><ide><nCFe>000123</nCFe></ide></infCFe></CFe>')");

            Servico.SendXmlSat.Start();
            Servico.SendXmlSat.Run();

            // The file content is checked for the note number from the stored XML, showing the job
            // sent XML_NOTA itself.
            Assert.Contains("<nCFe>000123</nCFe>", File.ReadAllText(Path.Combine(pasta, id + ".xml")));
            // CFEEnviado goes from 0 to 1 after sending.
            Assert.Equal(1, manager.SqlQuery("select CFEEnviado from LOJA_NOTA_FISCAL").DataTable.Rows[0][0].ToInt32());
        }
    
        /// <summary>ImpressaoTEF: the card receipts of a closed order reach the terminal's printer, once.</summary>
        [Fact]
        public void ImpressaoTEF_ImprimeOsCuponsDoCartao()
        {
            // A closed, not suspended and not cancelled order 77, and a processed, approved
            // TEF_QUEUE row for it holding both receipt texts.
            var manager = AbrirLoja(
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, SUSPENSO, CANCELADO, DIGITACAO_ENCERRADA) values (77, '{Loja}', '001', 0, 0, 1)",
                $"insert into TEF_QUEUE (ID, PEDIDO, TERMINAL, CODIGO_FILIAL_ORIGEM, PROCESSADO, RESULTADO, REIMPRIMIR, TIPO_PAGAMENTO, PARCELAS, VALOR, DATA, CUPOM_CLIENTE, CUPOM_LOJA) " +
                $"values ('{Guid.NewGuid()}', 77, '001', '{Loja}', 1, 'APROVADA', 1, 'C', 1, 10, getdate(), 'VIA CLIENTE NSU 123', 'VIA LOJA NSU 123')");
            // The receipts go to the terminal's printer row, not a setting.
            var impressora = ImpressoraDoTerminal("Recibos");
            // A date after now stands for a licence check already passed, so Run does the
            // printing.
            Servico.ImpressaoTEF.dateValidate = DateTime.Now.AddDays(1);

            Servico.ImpressaoTEF.Start();
            Servico.ImpressaoTEF.Run();

            var cupons = Impressos(impressora);
            // Exactly two documents: one per receipt copy.
            Assert.Equal(2, cupons.Length);
            // Relies on the path order of Impressos: the customer copy sorts before the store
            // copy.
            Assert.Contains("VIA CLIENTE NSU 123", cupons[0]);
            Assert.Contains("VIA LOJA NSU 123", cupons[1]);
        }
    
        /// <summary>SlipValeProduto: the gift voucher sold in an order is printed with its value and code, and marked printed.</summary>
        [Fact]
        public void SlipValeProduto_ImprimeOValePresenteDoPedido()
        {
            // Order 88 sells a gift voucher (ValeProduto 1, ValeImpresso 0) numbered VP0001, which
            // LJ_VALE_PRODUTO links to its back-office key.
            var manager = AbrirLoja(
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, APELIDO) values ('C1', 'MARIA SILVA', 'MARIA')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, CODIGO_CLIENTE, DATA, CANCELADO, DIGITACAO_ENCERRADA) values (88, '{Loja}', '001', 'C1', '2026-12-18', 0, 1)",
                $"insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, ValeProduto, ValeImpresso, NUMERO_VALE_PRODUTO, PRECO_LIQUIDO) values (88, '{Loja}', 1, 0, 'VP0001', 50)",
                "insert into LJ_VALE_PRODUTO (NUMERO_TITULO, CHAVE_RETAGUARDA) values ('VP0001', 'K-0001')");
            var impressora = ImpressoraDoTerminal("Vales");
            Servico.SlipValeProduto.dateValidate = DateTime.Now.AddDays(1);

            Servico.SlipValeProduto.Start();
            Servico.SlipValeProduto.Run();

            var vale = Assert.Single(Impressos(impressora));
            // The value comes from PRECO_LIQUIDO 50 of the voucher line.
            Assert.Contains("VALOR DO VALE PRESENTE: R$ 50", vale);
            Assert.Contains("VP0001", vale);
            // The customer line shows APELIDO, not CLIENTE_VAREJO.
            Assert.Contains("CLIENTE: MARIA", vale);
            // Any non-zero value counts as printed here, not just 1.
            Assert.NotEqual(0, manager.SqlQuery("select ValeImpresso from LOJA_PEDIDO_PRODUTO").DataTable.Rows[0][0].ToInt32());
        }
    
        /// <summary>SlipPreVenda: a suspended order (pre-sale) is printed with its products and marked printed.</summary>
        [Fact]
        public void SlipPreVenda_ImprimeAPreVendaSuspensa()
        {
            // Order 99 is suspended with a pre-sale sequence and one line of quantity -2 at 59.9,
            // IMPRESSO 0; the barcode row ties P100 colour 1 size 2 to a barcode.
            var manager = AbrirLoja(
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC) values ('C1', 'MARIA SILVA', '')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE) values ('P100', 'CAMISETA BASICA', 'PMG')",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO) values ('P100', 1, 'AZUL')",
                "insert into PRODUTOS_TAMANHOS (GRADE, NUMERO_TAMANHOS, TAMANHO_1, TAMANHO_2, TAMANHO_3) values ('PMG', '3', 'P', 'M', 'G')",
                "insert into PRODUTOS_BARRA (PRODUTO, COR_PRODUTO, TAMANHO, GRADE, CODIGO_BARRA) values ('P100', 1, 2, 'M', '7890000000017')",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, CODIGO_CLIENTE, SUSPENSO, SEQUENCIAL_PRE_VENDA, VENDEDOR) values (99, '{Loja}', '001', 'C1', '1', '555', 'V1')",
                $"insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, DATA_INCLUSAO, IMPRESSO) values (99, '{Loja}', 'P100', 1, 2, -2, 59.9, getdate(), 0)");
            var impressora = ImpressoraDoTerminal("PreVenda");
            Servico.SlipPreVenda.dateValidate = DateTime.Now.AddDays(1);

            Servico.SlipPreVenda.Start();
            Servico.SlipPreVenda.Run();

            var slip = Assert.Single(Impressos(impressora));
            Assert.Contains("ORCAMENTO", slip);
            Assert.Contains("Nome: MARIA SILVA", slip);
            Assert.Contains("CAMISETA BASICA", slip);
            // The stored quantity is -2, yet the slip must show 119.80 to pay, 2 × 59.90; [.,]
            // accepts either decimal separator.
            Assert.Matches(@"VALOR A PAGAR +119[.,]80", slip);
            Assert.Equal(1, manager.SqlQuery("select IMPRESSO from LOJA_PEDIDO_PRODUTO").DataTable.Rows[0][0].ToInt32());
        }
    
        /// <summary>Troca: the exchange slip of a sale's returned items reaches the terminal's printer (LOJA_TERMINAIS).</summary>
        [Fact]
        public void Troca_ImprimeOSlipDaTrocaNaImpressoraDoTerminal()
        {
            // The exchange job finds its printer in LOJA_TERMINAIS.IMPRESSORA, so the name is made
            // first and put into that row.
            var impressora = NovaImpressora("Trocas");
            // Sale T9 with one returned item, IMPRESSO 0, of product P100 colour 1 size 2,
            // quantity 1 at 59.9.
            var manager = AbrirLoja(
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC) values ('C1', 'MARIA SILVA', '')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, IMPRESSORA, CODIGO_IMPRESSORA) values ('{Loja}', '001', '{impressora}', '1')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE) values ('P100', 'CAMISETA BASICA', 'PMG')",
                "insert into PRODUTO_CORES (PRODUTO, COR, COR_PRODUTO, DESC_COR_PRODUTO) values ('P100', '1', 1, 'AZUL')",
                $"insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA, TERMINAL, CODIGO_CLIENTE, DATA_DIGITACAO) values ('{Loja}', 'T9', '20261218', '001', 'C1', getdate())",
                $"insert into LOJA_VENDA_TROCA (CODIGO_FILIAL, TICKET, DATA_VENDA, ITEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, IMPRESSO) values ('{Loja}', 'T9', '20261218', '001', 'P100', '1', 2, 1, 59.9, 0)");
            Servico.Troca.dateValidate = DateTime.Now.AddDays(1);

            Servico.Troca.Start();
            Servico.Troca.Run();

            var slip = Assert.Single(Impressos(impressora));
            // The spacing after TICKET is part of the expected slip layout.
            Assert.Contains("TICKET :    T9", slip);
            // P100 followed by the TAMANHO 2, QTDE 1 and PRECO_LIQUIDO 59.90 values inserted.
            Assert.Matches(@"P100 +2 +1 +59[.,]90", slip);
            Assert.Equal(1, manager.SqlQuery("select IMPRESSO from LOJA_VENDA_TROCA").DataTable.Rows[0][0].ToInt32());
        }
    
        /// <summary>SlipFechamentoCaixa: a cash register closing is printed with its amounts per payment type, and marked printed.</summary>
        [Fact]
        public void SlipFechamentoCaixa_ImprimeOFechamentoDoCaixa()
        {
            // The closing's ID links the FECHAMENTO_CAIXA row to its amounts row.
            var fechamento = Guid.NewGuid();
            // One closing of terminal 001 by operator V1, Impresso 0, with one cash line of 150
            // counted against 140 in the drawer.
            var manager = AbrirLoja(
                "insert into LOJA_VENDEDORES (VENDEDOR, NOME_VENDEDOR, CODIGO_FILIAL) values ('V1', 'JOAO', '000001')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                "insert into TIPOS_PGTO (TIPO_PGTO, DESC_TIPO_PGTO) values ('D', 'DINHEIRO')",
                $"insert into FECHAMENTO_CAIXA (ID, CODIGO_FILIAL, TERMINAL, OPERADOR, inicio, Fim, Impresso, tentativas, aceite) values ('{fechamento}', '{Loja}', '001', 'V1', '20261218 08:00', '20261218 18:00', 0, 1, 1)",
                $"insert into fechamento_caixa_valores (ID, id_fechamento_caixa, TIPO_PGTO, valor_contabilizado, valor_em_caixa, divergencia) values (newid(), '{fechamento}', 'D', 150, 140, '-10')");
            var impressora = ImpressoraDoTerminal("Caixa");
            Servico.SlipFechamentoCaixa.dateValidate = DateTime.Now.AddDays(1);

            Servico.SlipFechamentoCaixa.Start();
            Servico.SlipFechamentoCaixa.Run();

            var slip = Assert.Single(Impressos(impressora));
            // Both amounts on the DINHEIRO line, each allowing a prefix such as a currency sign;
            // 150 is valor_contabilizado, 140 valor_em_caixa.
            Assert.Matches(@"DINHEIRO +\S*150[.,]00 +\S*140[.,]00", slip);
            // The user line shows the salesperson's name looked up from OPERADOR V1.
            Assert.Contains("USUARIO: JOAO", slip);
            Assert.True(manager.SqlQuery("select Impresso from FECHAMENTO_CAIXA").DataTable.Rows[0][0].ToBoolean());
        }
    
        /// <summary>SlipPreTroca: the gift (exchange) slip of an order queued for printing lists the order's products.</summary>
        [Fact]
        public void SlipPreTroca_ImprimeOCupomDeTrocaDoPedido()
        {
            // Order 66 with one item, and a FilaImpressaoTroca row for ticket '66' with
            // ImpressaoPedido 1 and Impresso 0.
            var manager = AbrirLoja(
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE) values ('P100', 'CAMISETA BASICA', 'PMG')",
                "insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO) values ('P100', 1, 'AZUL')",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, DATA, DATA_DIGITACAO, CANCELADO, DIGITACAO_ENCERRADA) values (66, '{Loja}', '001', getdate(), getdate(), 0, 1)",
                $"insert into LOJA_PEDIDO_PRODUTO (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, CANCELADO) values (66, '{Loja}', '001', 'P100', 1, 2, 1, 59.9, 0)",
                $"insert into FilaImpressaoTroca (codigoFilial, TICKET, TERMINAL, ImpressaoPedido, ImpressaoMultiplosItens, Impresso) values ('{Loja}', '66', '001', 1, 0, 0)");
            var impressora = ImpressoraDoTerminal("Presentes");
            Servico.SlipPreTroca.dateValidate = DateTime.Now.AddDays(1);

            Servico.SlipPreTroca.Start();
            Servico.SlipPreTroca.Run();

            // First rather than Single: only the first document is checked, so more documents do
            // not fail the test.
            var slip = Impressos(impressora).First();
            Assert.Contains("Ticket: 66", slip);
            Assert.Matches(@"P100 +CAMISETA BASICA +1", slip);
            // The queue row is marked printed.
            Assert.True(manager.SqlQuery("select Impresso from FilaImpressaoTroca").DataTable.Rows[0][0].ToBoolean());
        }
        /// <summary>ImpressaoEtiquetaAPI: a label plan queued at the label print API (the stand-in) reaches the label printer, and the API marks it printed.</summary>
        [Fact]
        public void ImpressaoEtiquetaAPI_ImprimeOPlanoPendenteDaApi()
        {
            // Binding port 0 lets the system pick a free port; the listener is stopped so the API
            // server can bind the same port.
            var livre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            livre.Start();
            var porta = ((System.Net.IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            var pasta = Path.Combine(Path.GetTempPath(), "jalriren-tests", Guid.NewGuid().ToString("N"));
            // The API server keeps queued plans in one folder and printed ones in the other, both
            // under a per-test temporary folder.
            var api = new jalriren.stubs.etiquetaapi.EtiquetaApiServer(porta, Path.Combine(pasta, "planos"), Path.Combine(pasta, "impressas"));
            api.Start();
            // The finally block stops the API server even when an assertion fails.
            try
            {
                var impressora = NovaImpressora("EtiquetasAPI");
                // The store is opened after the server is up, and the three settings are written
                // after AbrirLoja so the job reads this test's URL, printer ID and printer.
                AbrirLoja();
                StoreContext.SetAppSetting("Impressora.URLAPI", $"http://127.0.0.1:{porta}/");
                StoreContext.SetAppSetting("Impressora.impressoraID", Guid.NewGuid().ToString());
                StoreContext.SetAppSetting("Impressora.Etiquetas", impressora);
                // Queues a plan through the API with one label of Quantidade 2; the returned plan
                // carries the ID that names its JSON file.
                var plano = new CoreEtiqueta<jalriren.entities.PlanoImpressaoEtiqueta, jalriren.entities.PlanoImpressaoEtiqueta>().Post(new jalriren.entities.PlanoImpressaoEtiqueta
                {
                    Nome = "VITRINE",
                    Etiquetas = new System.Collections.Generic.List<jalriren.entities.EtiquetaProduto>
                    {
                        new jalriren.entities.EtiquetaProduto { CodigoBarra = "7890000000017", CodigoProduto = "P100", NomeProduto = "CAMISETA BASICA", Cor = "AZUL", Grade = "M", Preco = 59.9m, Quantidade = 2 }
                    }
                }, "/Etiqueta/Imprimir");

                Servico.ImpressaoEtiquetaAPI.Start();
                Servico.ImpressaoEtiquetaAPI.Run();

                var etiquetas = Assert.Single(Impressos(impressora));
                // Split counting as in the other label test: two copies give two barcode matches.
                Assert.Equal(2, etiquetas.Split(new[] { "A7890000000017" }, StringSplitOptions.None).Length - 1);
                Assert.Contains("CAMISETA BASICA", etiquetas);
                // The API records the plan as printed in its JSON file, which is how the job's
                // answer to the API is checked.
                Assert.Contains("\"Impresso\": true", File.ReadAllText(Path.Combine(pasta, "planos", plano.ID + ".json")));
            }
            finally
            {
                api.Stop();
            }
        }
        /// <summary>ImpressaoSlipOMNI: an online order of the terminal is printed with its site items and the customer's address, and marked printed; another terminal's order waits.</summary>
        [Fact]
        public void ImpressaoSlipOMNI_ImprimeOPedidoOnlineDoTerminal()
        {
            // Two online orders for the same store, 31 on terminal 001 and 32 on terminal 002,
            // both IMPRESSO_OMNI 0; only 31 has a site item.
            var manager = AbrirLoja(
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC, ENDERECO, BAIRRO, CIDADE, UF) values ('C1', 'MARIA SILVA', '12345678909', 'RUA DAS FLORES', 'CENTRO', 'CAMPINAS', 'SP')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, GRADE, UNIDADE) values ('P100', 'CAMISETA BASICA', 'PMG', 'UN')",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, CODIGO_CLIENTE, PEDIDO_OMNI, IMPRESSO_OMNI, DATA, DATA_DIGITACAO) values (31, '{Loja}', '001', 'C1', 'V-100', 0, getdate(), getdate())",
                $"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, CODIGO_CLIENTE, PEDIDO_OMNI, IMPRESSO_OMNI, DATA, DATA_DIGITACAO) values (32, '{Loja}', '002', 'C1', 'V-101', 0, getdate(), getdate())",
                $"insert into LOJA_PEDIDO_PRODUTO_OMNI (PEDIDO, CODIGO_FILIAL_ORIGEM, ITEM, PRODUTO, COR_PRODUTO, TAMANHO, QTDE, PRECO_LIQUIDO, DESCONTO_ITEM, CANCELADO) values (31, '{Loja}', '001', 'P100', '1', 2, 2, 59.9, 0, 0)");
            var impressora = ImpressoraDoTerminal("Omni");

            Servico.ImpressaoSlipOMNI.Start();
            Servico.ImpressaoSlipOMNI.Run();

            // All documents are joined, so the checks hold however the job splits the slip into
            // files.
            var slip = string.Concat(Impressos(impressora));
            Assert.Contains("Pedido Site: V-100", slip);
            Assert.Contains("P100 CAMISETA BASICA", slip);
            // Quantity 2, unit UN, price 59.9 and total 119.8 (2 × 59.9); the last zero is
            // optional.
            Assert.Matches(@"2 +UN +59[.,]90? +119[.,]80?", slip);
            Assert.Contains("RUA DAS FLORES,CENTRO,CAMPINAS-SP", slip);
            // Only order 31 is marked; order 32 of the other terminal still has IMPRESSO_OMNI 0.
            Assert.Equal("31", manager.SqlQueryUniq("select PEDIDO from LOJA_PEDIDO where IMPRESSO_OMNI = 1"));
        }
        /// <summary>ImpressaoNFCe: the receipt (DANFE) of an authorised NFC-e of the terminal reaches its printer with the note's lines, and the note is marked printed.</summary>
        [Fact]
        public void ImpressaoNFCe_ImprimeODanfeDaNotaAutorizada()
        {
            Directory.CreateDirectory("c:/temp");   // Run notes its steps under c:\temp
            // The NFC-e printer is taken from LOJA_TERMINAIS.IMPRESSORA.
            var impressora = NovaImpressora("NFCe");
            var chave = "35261212345678000199650010000004561000004561";
            // An NFC-e series (model 65), the sale payment row that ties fiscal number 000456 to
            // series 65, and one authorised, unprinted, uncancelled note with one item line of 2 ×
            // 59.9 = 119.8.
            var manager = AbrirLoja(
                "insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('NFCE', '65')",
                "insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE, DESCRICAO) values ('65', 'NFCE', 'NFCE 65')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, IMPRESSORA, CODIGO_IMPRESSORA) values ('{Loja}', '001', '{impressora}', '1')",
                $"insert into LOJA_VENDA_PGTO (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, NUMERO_FISCAL_VENDA, SERIE_NF_SAIDA) values ('{Loja}', '001', '000456', '000456', '65')",
                "insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, STATUS_NFE, CHAVE_NFE, DATA_AUTORIZACAO_NFE, PROTOCOLO_AUTORIZACAO_NFE, NOTA_IMPRESSA, NOTA_CANCELADA, QTDE_TOTAL, VALOR_TOTAL) " +
                $"values ('{Loja}', '000456', '65', getdate(), {(int)jalriren.entities.StatusNFE.Autorizada}, '{chave}', getdate(), '135260000000001', 0, 0, 2, 119.8)",
                "insert into LOJA_NOTA_FISCAL_ITEM (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, Referencia, DESCRICAO_ITEM, UNIDADE, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM) " +
                $"values ('{Loja}', '000456', '65', '001', '7890000000017', 'P100', 'CAMISETA BASICA', 'UN', 2, 59.9, 119.8, 0)");
            Servico.ImpressaoNFCe.dateValidate = DateTime.Now.AddDays(1);

            Servico.ImpressaoNFCe.Start();
            Servico.ImpressaoNFCe.Run();

            var danfe = string.Concat(Impressos(impressora));
            Assert.Contains("DA NOTA FISCAL DE CONSUMIDOR ELETRONICA", danfe);
            Assert.Contains("CAMISETA BASICA", danfe);
            // The access key inserted on the note must appear on the receipt.
            Assert.Contains(chave, danfe);
            // NOTA_IMPRESSA moves from 0 to 1.
            Assert.Equal(1, manager.SqlQuery("select NOTA_IMPRESSA from LOJA_NOTA_FISCAL").DataTable.Rows[0][0].ToInt32());
        }
        /// <summary>EmissaoSAT: a sale's pending NFC-e is sent to InvoiCy (the stand-in) and marked authorised with the key and protocol it answers.</summary>
        [Fact]
        public void EmissaoSAT_EmiteANotaPendenteEAMarcaAutorizada()
        {
            // Started before the store so the job can reach it when Run sends the note.
            InvoiCyStandIn.Start();
            // Sale T7 with its payment and cash instalment of 119.8, and a note in STATUS_NFE 1
            // with its item and one tax line (base 119.8 at 18 gives 21.56), plus the state and
            // city rows matching the supplier address in AbrirLoja.
            var manager = AbrirLoja(
                "insert into LCF_LX_UF (ID_UF, UF) values (35, 'SP')",
                "insert into LCF_LX_MUNICIPIO (ID_UF, DESC_MUNICIPIO, COD_MUNICIPIO_IBGE) values (35, 'SAO PAULO', '3550308')",
                "insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('NFCE', '65')",
                "insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE, DESCRICAO) values ('65', 'NFCE', 'NFCE 65')",
                "insert into TIPOS_PGTO (TIPO_PGTO, DESC_TIPO_PGTO) values ('D', 'DINHEIRO')",
                $"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')",
                $"insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, TERMINAL, LANCAMENTO_CAIXA, DATA_VENDA, DATA_DIGITACAO) values ('{Loja}', 'T7', '001', '000789', '20261218', getdate())",
                $"insert into LOJA_VENDA_PGTO (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, NUMERO_FISCAL_VENDA, SERIE_NF_SAIDA) values ('{Loja}', '001', '000789', '000789', '65')",
                $"insert into LOJA_VENDA_PARCELAS (CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, PARCELA, TIPO_PGTO, VALOR, Vencimento) values ('{Loja}', '001', '000789', '01', 'D', 119.8, '20261218')",
                "insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, EMISSAO, STATUS_NFE, NOTA_IMPRESSA, NOTA_CANCELADA, QTDE_TOTAL, VALOR_TOTAL, VALOR_TOTAL_ITENS, NATUREZA_OPERACAO_CODIGO, INDICA_CONSUMIDOR_FINAL) " +
                $"values ('{Loja}', '000789', '65', getdate(), 1, 0, 0, 2, 119.8, 119.8, '5102', 1)",
                "insert into LOJA_NOTA_FISCAL_ITEM (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, Referencia, DESCRICAO_ITEM, UNIDADE, QTDE_ITEM, PRECO_UNITARIO, VALOR_ITEM, DESCONTO_ITEM, CLASSIF_FISCAL, CODIGO_FISCAL_OPERACAO, TRIBUT_ICMS, TRIBUT_ORIGEM) " +
                $"values ('{Loja}', '000789', '65', '001', '7890000000017', 'P100', 'CAMISETA BASICA', 'UN', 2, 59.9, 119.8, 0, '61091000', '5102', '00', '0')",
                "insert into LOJA_NOTA_FISCAL_IMPOSTO (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, ID_IMPOSTO, BASE_IMPOSTO, TAXA_IMPOSTO, VALOR_IMPOSTO) " +
                $"values ('{Loja}', '000789', '65', '001', 1, 1, 119.8, 18, 21.56)");
            // The emitting terminal must match terminal 001 of the sale's rows.
            StoreContext.SetAppSetting("Terminal.Emissao", "001");
            StoreContext.SetAppSetting("LayoutXmlNFCe", "1");
            Servico.EmissaoSAT.dateValidate = DateTime.Now.AddDays(1);

            Servico.EmissaoSAT.Start(false);
            Servico.EmissaoSAT.Run(false);

            // After Run the note must be authorised and carry the key and protocol taken from the
            // service's answer.
            var nota = manager.SqlQuery("select STATUS_NFE, CHAVE_NFE, PROTOCOLO_AUTORIZACAO_NFE from LOJA_NOTA_FISCAL").DataTable.Rows[0];
            Assert.Equal((int)jalriren.entities.StatusNFE.Autorizada, nota[0].ToInt32());
            // Fixed digits in the key pattern around the note's series and number; the rest only
            // needs to be digits of the right count.
            Assert.Matches(@"^352612\d{14}65065000000789\d{10}$", nota[1].ToString());
            // The protocol is only checked for its fixed opening digits and length, not for a
            // specific value.
            Assert.Matches("^13526[0-9]{10}$", nota[2].ToString());
        }
    }
}
