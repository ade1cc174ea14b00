/*
 * Runs the program's business calls end to end through the default libvloja data layer on a
 * freshly opened store database. Each test first seeds rows with OpenStore and the SQL helpers
 * Param and Produto, then calls the jalriren.biz methods the screens and web API use and checks
 * the entities or rows that come back. The covered areas are sign-in, session start, licence
 * checks, the card payment queue and its cancellations, label printing, clients, sale orders and
 * outgoing transfers. Parameters set after OpenStore only take effect once RecreateConfig rereads
 * the session config, which several tests do by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using jalriren.entities;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The jobs that run through the libvloja data layer (Nativo=false, the default), as the program
    /// calls them through jalriren.biz, on a new stand-in database of the store ERP schema.
    /// </summary>
    public class LibvlojaJobTests
    {
        const string Loja = "000001";
        const string Terminal = "001";

        /// <summary>
        /// Opens a libvloja session on a store: the store code and its single terminal in PARAMETROS, the store in
        /// LOJAS_VAREJO and FILIAIS; the session config is then read again as after a new login.
        /// </summary>
        static IManager OpenStore(params string[] extraSql)
        {
            // The context is opened before any row is seeded, so the config read here lacks the
            // store and is reread at the end.
            var context = StoreContext.Open(false);
            var manager = Interface.CreateManager(context);
            SetParam(manager, "PKT_LOJA_VENDA", Loja);
            SetParam(manager, "TerminalUnico", ".T.");
            SetParam(manager, "TerminalCorrente", Terminal);
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute($"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL, CODIGO_IMPRESSORA, IMPRESSORA) values ('{Loja}', '{Terminal}', 'IMP1', 'Balcao')");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            // Rereading here makes parameters passed in extraSql, such as the client code type or
            // the seller of the store, visible to the jobs.
            manager.RecreateConfig();
            return manager;
        }

        static void SetParam(IManager manager, string parametro, string valor)
        {
            manager.SqlExecute(Param(parametro, valor));
        }

        /// <summary>
        /// Delete then insert, so a parameter already present is replaced and the last call for a
        /// name wins.
        /// </summary>
        static string Param(string parametro, string valor) =>
            $"delete from PARAMETROS where PARAMETRO = '{parametro}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{parametro}', '{valor}')";

        // ---- sign-in of the web app: SecurityController.SignIn -> AutentificarBiz -> biz.Vendedor.Authenticate ----

        [Fact]
        public void SignIn_TakesTheSellersAccessKeyOnly()
        {
            // PWDENCRYPT stores a password hash, so the sign-in must check the key against that
            // hash.
            OpenStore($"insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL, SENHA, DATA_ATIVACAO) values ('001001', 'ANA', 'ANA LIMA', '{Loja}', PWDENCRYPT('1234'), '2020-01-01')");
            var autentificar = new jalriren.biz.support.AutentificarBiz();

            // The seller code and key yield the store the seller belongs to, found through the
            // seller's CODIGO_FILIAL.
            var filial = autentificar.GetFilial("001001", "1234");
            Assert.Equal("001001", filial.vendedor.codigo);
            Assert.Equal("LOJA TESTE", filial.nome);
            // A wrong key throws instead of returning an empty store.
            Assert.Throws<UnauthorizedAccessException>(() => autentificar.GetFilial("001001", "4321"));
        }

        // ---- session start: Config.ValidProcedures / SetConfig ----

        [Fact]
        public void SessionStart_ReadsTheStoreFromTheParameters()
        {
            var manager = OpenStore();
            // Store code and terminal come from the PKT_LOJA_VENDA and TerminalCorrente
            // parameters, and the name from LOJAS_VAREJO.
            Assert.Equal(Loja, manager.Config.CodLoja);
            Assert.Equal("LOJA TESTE", manager.Config.NomeLoja);
            Assert.Equal(Terminal, manager.Config.Terminal);
        }

        [Fact]
        public void SessionStart_RefusesADatabaseWithoutTheStoredProcedures()
        {
            var manager = OpenStore();
            // With one required procedure gone, rereading the config must fail.
            manager.SqlExecute("drop procedure LX_GERAR_NFE_VENDA");
            var ex = Assert.Throws<DataAccessLayerException>(() => manager.RecreateConfig());
            // The message names the missing procedure and none of those still present.
            Assert.Contains("LX_GERAR_NFE_VENDA", ex.Message);
            Assert.DoesNotContain("GERAR_NFE_SEFAZ", ex.Message);
        }

        // ---- licence: biz.Security (Manager.CheckLicenca*) ----

        [Fact]
        public void Licence_IsRefused()
        {
            var manager = OpenStore();
            // a licence text stored where Config.GetSqlParam reads PDV.Licenca: no key is known, so it is refused
            manager.SqlExecute("update PARAMETROS set NOTA_PROGRAMADOR = 'TGljZW5jYQ==' where PARAMETRO = 'PDV.Licenca'");
            // All three licence checks throw, and an automatic update does not succeed.
            Assert.Throws<LicenseException>(() => Security.CheckLicenca());
            Assert.Throws<LicenseException>(() => Security.CheckLicencaTrayService());
            Assert.Throws<LicenseException>(() => Security.CheckLicencaTrayServiceSAT());
            Assert.False(Security.AutomaticLicenseUpdate(false));
        }

        // ---- TEF bridge (web API Tef/GetTransacao) and the card-cancel worker: biz.TEF / biz.TEFCancel ----

        [Fact]
        public void TefQueue_HandsOutThePendingCardJobsOfTheTerminal_ThenItsCancellations()
        {
            var pendente = Guid.NewGuid();
            var feito = Guid.NewGuid();
            // Three queue rows: one pending for this terminal, one already processed with its
            // NSUs, and one pending for terminal '002'.
            OpenStore(
                $"insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, PARCELAS, VALOR, TERMINAL, DATA, PROCESSADO) values ('{pendente}', '{Loja}', -7, 'C', '2', 150.50, '{Terminal}', getdate(), '0')",
                $"insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, PARCELAS, VALOR, TERMINAL, DATA, PROCESSADO, NSU_SITEF, NSU_AUTORIZADOR) values ('{feito}', '{Loja}', -6, 'D', '1', 80, '{Terminal}', getdate(), '1', '111', '999')",
                $"insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, PARCELAS, VALOR, TERMINAL, DATA, PROCESSADO) values ('{Guid.NewGuid()}', '{Loja}', -5, 'C', '1', 10, '002', getdate(), '0')");

            // as TefController.GetTransacao asks: the terminal quoted
            var fila = TEF.GetTEFPendente("'" + Terminal + "'");
            // Only the pending row of the quoted terminal is handed out; processed rows and other
            // terminals are left out.
            var tef = Assert.Single(fila);
            Assert.Equal(pendente, tef.ID);
            Assert.Equal(-7, tef.Pedido);
            Assert.Equal(150.50m, tef.Valor);
            Assert.Equal(2, tef.Parcelas);
            // The printer name comes from the terminal's LOJA_TERMINAIS row.
            Assert.Equal("Balcao", tef.TerminalTef.Impressora);

            // Until a cancellation is inserted the cancel queue is empty, even though a processed
            // payment exists.
            Assert.Empty(TEFCancel.GetTEFPendenteCancelSitef(Terminal));
            var idCancel = Guid.NewGuid().ToString();
            // The new cancel ID points at the processed payment, whose order, amount and NSUs the
            // cancellation then carries.
            Interface.CreateTEFCancel().InsertTEFCancel(idCancel, feito.ToString());

            var cancel = Assert.Single(TEFCancel.GetTEFPendenteCancelSitef(Terminal));
            Assert.Equal(idCancel, cancel.ID.ToString());
            Assert.Equal(-6, cancel.Pedido);
            Assert.Equal(80m, cancel.Valor);
            Assert.Equal("999", cancel.NSU_TEF);   // the acquirer's NSU when the card company does not ask for SiTef's
            Assert.Equal("IMP1", cancel.Terminal.CodigoImpressora);

            // Recording the conclusion takes the cancellation out of the pending queue.
            TEFCancel.GravaConclusaoCancel(idCancel, "cupom cliente", "cupom loja", "222", "20260301120000");
            Assert.Empty(TEFCancel.GetTEFPendenteCancelSitef(Terminal));
        }

        [Fact]
        public void TefCancel_UsesTheSitefNsuWhenTheCardCompanyAsksForIt()
        {
            var tef = Guid.NewGuid();
            // The card company '05' is mapped to NSU type 1 in ADMINISTRADORA_TIPONSU.
            OpenStore(
                $"insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, VALOR, TERMINAL, DATA, PROCESSADO, NSU_SITEF, NSU_AUTORIZADOR, ADMINISTRADORA) values ('{tef}', '{Loja}', -6, 'D', 80, '{Terminal}', getdate(), '1', '111', '999', '05')",
                "insert into ADMINISTRADORA_TIPONSU (CODIGO_ADMINISTRADORA, TIPO_NSU) values ('05', 1)");
            Interface.CreateTEFCancel().InsertTEFCancel(Guid.NewGuid().ToString(), tef.ToString());
            // With that mapping the cancellation carries NSU_SITEF '111' instead of the
            // NSU_AUTORIZADOR '999' of the first test.
            Assert.Equal("111", Assert.Single(TEFCancel.GetTEFPendenteCancelSitef(Terminal)).NSU_TEF);
        }

        // ---- label printing: biz.FilaImpressaoEtiquetaProduto / biz.Produto.GetProdutoImpressaoEtiqueta ----

        [Fact]
        public void LabelQueue_KeepsTheLabelsOfATerminalUntilPrinted()
        {
            OpenStore();
            // One label for this terminal with every field set, and one for terminal '002'.
            biz.FilaImpressaoEtiquetaProduto.ImprimirPadrao(new List<EtiquetaProduto>
            {
                new EtiquetaProduto { CodigoBarra = "7890001", CodigoProduto = "P1", Cor = "AZUL", Grade = "M", Preco = 59.90m, Quantidade = 3,
                    NomeProduto = "CAMISA MANGA LONGA LISTRADA AZUL", DataEmissao = DateTime.Today, Terminal = Terminal, TipoTecido = "ALGODAO", Dimensao = 2 },
                new EtiquetaProduto { CodigoBarra = "7890002", CodigoProduto = "P2", NomeProduto = "OUTRO", Quantidade = 1, DataEmissao = DateTime.Today, Terminal = "002" },
            });

            // A single quoted terminal returns only its own label.
            var etiqueta = Assert.Single(biz.FilaImpressaoEtiquetaProduto.GetAllEtiquetas("'" + Terminal + "'"));
            Assert.Equal("7890001", etiqueta.CodigoBarra);
            // The product name is cut to its first 25 characters.
            Assert.Equal("CAMISA MANGA LONGA LISTRA", etiqueta.NomeProduto);
            Assert.Equal(59.90m, etiqueta.Preco);
            Assert.Equal(3, etiqueta.Quantidade);
            Assert.Equal(2, etiqueta.Dimensao);
            // An unquoted comma list of terminals also works and returns both labels.
            Assert.Equal(2, biz.FilaImpressaoEtiquetaProduto.GetAllEtiquetas(Terminal + ",002").Count);

            // Passing the label back marks it as printed, so the terminal's queue is then empty.
            biz.FilaImpressaoEtiquetaProduto.UpdateEtiqueta(etiqueta);
            Assert.Empty(biz.FilaImpressaoEtiquetaProduto.GetAllEtiquetas(Terminal));
        }

        /// <summary>
        /// Seeds one sellable product: color, one barcode on size 2 of grade M, and a price on
        /// table 'VJ'. The color is written unquoted into COR_PRODUTO and quoted into COR, and the
        /// price uses the invariant culture so its decimal point survives any culture.
        /// </summary>
        static string[] Produto(string produto, string cor, string barra, decimal preco) => new[]
        {
            $"insert into PRODUTOS (PRODUTO, DESC_PRODUTO, TECIDO, REFER_FABRICANTE, TIPO_PRODUTO, GRADE, INATIVO, VARIA_PRECO_COR, VARIA_PRECO_TAM, VARIA_CUSTO_COR, VARIA_CUSTO_TAM) values ('{produto}', 'PRODUTO {produto}', 'MALHA', 'REF{produto}', 'VESTUARIO', 'PMG', 0, 0, 0, 0, 0)",
            $"insert into PRODUTO_CORES (PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO, COR) values ('{produto}', {cor}, 'COR {cor}', '{cor}')",
            $"insert into PRODUTOS_BARRA (PRODUTO, COR_PRODUTO, TAMANHO, GRADE, CODIGO_BARRA) values ('{produto}', {cor}, 2, 'M', '{barra}')",
            $"insert into PRODUTOS_PRECOS (PRODUTO, CODIGO_TAB_PRECO, PRECO1) values ('{produto}', 'VJ', {preco.ToString(System.Globalization.CultureInfo.InvariantCulture)})",
        };

        [Fact]
        public void LabelProducts_AreFoundByBarcodeAndByTheExchangePeriod()
        {
            var ontem = DateTime.Today.AddDays(-1);
            OpenStore(Produto("P1", "10", "7890001", 59.90m).Concat(Produto("P2", "20", "7890002", 10m)).Concat(new[]
            {
                $"insert into LOJA_VENDA_TROCA (CODIGO_FILIAL, TICKET, DATA_VENDA, CODIGO_BARRA, PRODUTO, COR_PRODUTO, QTDE) values ('{Loja}', 'T1', '{ontem:yyyy-MM-dd}', '7890002', 'P2', 20, 1)",
            }).ToArray());

            // A barcode lookup returns the product with its color description, its 'VJ' price and
            // the manufacturer reference.
            var etiqueta = Assert.Single(biz.Produto.GetProdutoImpressaoEtiqueta(null, false, "VJ", null, "7890001", null, null, null, null, null, null, null));
            Assert.Equal("P1", etiqueta.CodigoProduto);
            Assert.Equal("COR 10", etiqueta.Cor);
            Assert.Equal(59.90m, etiqueta.Preco);
            Assert.Equal("REFP1", etiqueta.CodigoReferenciaFabricante);

            // the controller passes the start of the exchange period, then its end
            var trocados = biz.Produto.GetProdutoImpressaoEtiqueta(null, false, "VJ", null, null, null, ontem.AddDays(-1), DateTime.Today, null, null, null, null);
            Assert.Equal("P2", Assert.Single(trocados).CodigoProduto);
            // A period starting today with no end misses yesterday's exchange, so nothing is
            // returned.
            Assert.Empty(biz.Produto.GetProdutoImpressaoEtiqueta(null, false, "VJ", null, null, null, DateTime.Today, null, null, null, null, null));
        }

        // ---- clients: biz.Cliente (ClienteController / clienteAtacadoController, Omni/SaveCliente) ----

        static entities.Vendedor VendedorDaLoja => new entities.Vendedor { Codigo = "V1", Filial = new entities.Filial { Nome = "LOJA TESTE" } };

        /// <summary>
        /// Nome is the first word of the full name, and the state is given in lower case so the
        /// save has to normalise it.
        /// </summary>
        static entities.Cliente NovoCliente(string nome, string cpf, string telefone = "33334444") => new entities.Cliente
        {
            NomeCompleto = nome, Nome = nome.Split(' ')[0], CPF = cpf, PessoaFisica = true, Email = "maria@example.com",
            Telefone = new Telefone { DDD = "11", Numero = telefone, Tipo = TipoTelefone.Residencial },
            Endereco = new Endereco { Linha1 = "RUA A", Linha2 = "10", Bairro = "CENTRO", CEP = "01000000", Cidade = new entities.Cidade { Nome = "São Paulo" }, Estado = new entities.Estado { Sigla = "sp" } },
        };

        [Fact]
        public void Cliente_IsRegisteredWithTheNextStoreCode_AndFound()
        {
            // Client code type 'S' gives sequential codes, and the store's seller is set to 'V1'.
            OpenStore(Param("PKT_LOJA_VENDEDOR", "V1"), Param("PKT_TIPO_COD_CLIENTE", "S"));

            var maria = biz.Cliente.Save(NovoCliente("Maria da Silva", "529.982.247-25"));
            // The code is the next sequence number followed by "/" and the store code:
            // 000001/000001, then 000002/000001 for the second client.
            Assert.Equal("000001/" + Loja, maria.Codigo);
            Assert.Equal("MARIA DA SILVA", maria.NomeCompleto);
            // Names are saved in upper case with accents removed, so the city becomes SAO PAULO
            // and the state SP.
            Assert.Equal("SAO PAULO", maria.Endereco.Cidade.Nome);
            Assert.Equal("SP", maria.Endereco.Estado.Sigla);
            Assert.Equal(TipoTelefone.Residencial, maria.Telefone.Tipo);
            Assert.Equal("LOJA TESTE", maria.Filial.Nome);
            Assert.Equal("000002/" + Loja, biz.Cliente.Save(NovoCliente("Joao Souza", "111.444.777-35", "55556666")).Codigo);

            // The search is case-insensitive on part of the name and only sees the seller's store.
            Assert.Equal(maria.Codigo, Assert.Single(biz.Cliente.GetAll("silva", null, null, null, null, null, null, null, null, null, VendedorDaLoja, null, 0, 10)).Codigo);
            // CPF is matched on its digits without the dots and dash it was saved with, and the
            // phone on a partial "3333".
            Assert.Equal(1, biz.Cliente.Count(null, null, "52998224725", null, null, null, null, null, null, null, VendedorDaLoja));
            Assert.Equal(1, biz.Cliente.Count(null, null, null, "3333", null, null, null, null, null, null, VendedorDaLoja));
            Assert.Equal(maria.Codigo, biz.Cliente.GetByCPF("52998224725").Codigo);
            Assert.Equal(maria.Codigo, Assert.Single(biz.Cliente.GetByCliente("MARIA")).Codigo);

            maria.Email = "nova@example.com";
            var alterada = biz.Cliente.Update(maria);
            Assert.Equal(maria.Codigo, alterada.Codigo);
            Assert.Equal("nova@example.com", alterada.Email);
            // The update kept the same code and added no row, so the store still counts two
            // clients.
            Assert.Equal(2, biz.Cliente.Count(null, null, null, null, null, null, null, null, null, null, VendedorDaLoja));
        }

        [Fact]
        public void Cliente_RulesOfTheStore()
        {
            // CPF is required, code type 'C' makes the CPF the code, and one client already
            // belongs to another store.
            OpenStore(Param("CadastroCPFObrigatorio", ".T."), Param("PKT_TIPO_COD_CLIENTE", "C"),
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, FILIAL, INATIVO, CADASTRAMENTO) values ('X1', 'MARIA DE OUTRA LOJA', 'OUTRA LOJA', 0, getdate())");

            // the CPF is checked and becomes the code
            Assert.Throws<BusinessException>(() => biz.Cliente.Save(NovoCliente("Maria da Silva", "529.982.247-24")));
            Assert.Equal("52998224725", biz.Cliente.Save(NovoCliente("Maria da Silva", "529.982.247-25")).Codigo);
            // A second client with a CPF already registered is refused.
            Assert.Throws<BusinessException>(() => biz.Cliente.Save(NovoCliente("Outra Maria", "529.982.247-25")));

            // a seller sees only the clients of the store, unless ClienteOutrasFiliais
            Assert.Single(biz.Cliente.GetAll("maria", null, null, null, null, null, null, null, null, null, VendedorDaLoja, null, 0, 10));
            SetParam(Interface.CreateManager(), "ClienteOutrasFiliais", ".T.");
            // The new parameter counts only after the config is reread; then both clients named
            // maria are found.
            Interface.CreateManager().RecreateConfig();
            Assert.Equal(2, biz.Cliente.GetAll("maria", null, null, null, null, null, null, null, null, null, VendedorDaLoja, null, 0, 10).Count);
        }

        // ---- sale order: biz.Pedido (Venda, VendaAutonoma, web API Pedido/*) ----

        static string[] LojaDeVendas => new[]
        {
            Param("PKT_LOJA_VENDEDOR", "V1"), Param("PKT_LOJA_OPERACAO", "01"), Param("PermiteVendaSemCliente", ".T."),
            "insert into LOJA_VENDEDORES (VENDEDOR, VENDEDOR_APELIDO, NOME_VENDEDOR, CODIGO_FILIAL) values ('V1', 'ANA', 'ANA LIMA', '000001')",
            "insert into LOJA_OPERACOES_VENDA (OPERACAO_VENDA, CODIGO_TAB_PRECO) values ('01', 'VJ')",
            "insert into TABELAS_PRECO (CODIGO_TAB_PRECO, TABELA, MOEDA) values ('VJ', 'VAREJO', 'R$')",
            "insert into SEQUENCIAIS (TABELA_COLUNA, SEQUENCIA, TAMANHO) values ('LOJA_PEDIDO.PEDIDOPOCKET', '000041', 6)",
        };

        static entities.Pedido NovoPedido() => new entities.Pedido
        {
            Vendedor = new entities.Vendedor { Codigo = "V1", Nome = "ANA" },
            Operador = new entities.Vendedor { Codigo = "V1", Nome = "ANA" },
        };

        [Fact]
        public void Pedido_IsOpenedFilledAndSuspendedAsAPreSale()
        {
            OpenStore(LojaDeVendas.Concat(Produto("P1", "10", "7890001", 59.90m)).ToArray());

            // The order is saved without a client, which PermiteVendaSemCliente allows.
            var pedido = biz.Pedido.Save(NovoPedido());
            Assert.Equal("-42", pedido.Numero);
            Assert.Equal(StatusPedido.Aberto, pedido.Status);
            // While an open order exists, it is returned by number; after suspension below the
            // same call returns null.
            Assert.Equal("-42", biz.Pedido.ValidaVendaSuspensa());

            pedido = biz.Pedido.AddItemPedido(pedido, "7890001", false);
            pedido = biz.Pedido.AddItemPedido(pedido, "7890001", false);
            var item = Assert.Single(pedido.Itens);   // the same barcode again adds to the quantity
            Assert.Equal(2, item.Quantidade);
            Assert.Equal("P1", item.Produto.Codigo);
            Assert.Equal("ANA", item.Vendedor.Nome);
            Assert.Equal(2, pedido.Qtde);
            // 2 × 59.90 = 119.80, with no discount, so subtotal and total match.
            Assert.Equal(119.80m, pedido.Subtotal);
            Assert.Equal(119.80m, pedido.Total);

            // Suspending the order as a pre-sale returns the first pre-sale sequence, 0000000001,
            // which the suspended order then carries.
            Assert.Equal("0000000001", biz.Pedido.TransformaPedidoEmPreVenda(0));
            var suspensa = Assert.Single(biz.Pedido.GetVendasSuspensas());
            Assert.Equal("-42", suspensa.Numero);
            Assert.Equal(StatusPedido.Suspenso, suspensa.Status);
            Assert.Equal("0000000001", suspensa.SequencialPreVenda);
            Assert.Null(biz.Pedido.ValidaVendaSuspensa());

            // the next order takes the next number
            Assert.Equal("-43", biz.Pedido.Save(NovoPedido()).Numero);
        }

        [Fact]
        public void Pedido_RefusesWhatCannotBeSold()
        {
            // The product's price is 0, and PermiteVendaSemCliente .F. comes after the .T. of
            // LojaDeVendas, so the later Param wins.
            OpenStore(LojaDeVendas.Concat(Produto("P1", "10", "7890001", 0m)).Concat(new[] { Param("PermiteVendaSemCliente", ".F.") }).ToArray());
            Assert.Throws<BusinessException>(() => biz.Pedido.Save(NovoPedido()));   // no client

            SetParam(Interface.CreateManager(), "PermiteVendaSemCliente", ".T.");
            Interface.CreateManager().RecreateConfig();
            var pedido = biz.Pedido.Save(NovoPedido());
            // An unknown barcode is refused.
            Assert.Throws<BusinessException>(() => biz.Pedido.AddItemPedido(pedido, "0000000", false));
            Assert.Throws<BusinessException>(() => biz.Pedido.AddItemPedido(pedido, "7890001", false));   // no price
            // Neither refused item reached the saved order.
            Assert.Empty(biz.Pedido.Get(pedido.Numero).Itens);
        }

        // ---- goods out / outgoing transfer: biz.Saida (SaidaController) ----

        /// <summary>A transfer to another store of the network, as the Saida screen starts it.</summary>
        static entities.Saida NovaSaida()
        {
            // Grade PMG names size 2 "M", which is the size the seeded barcode carries.
            OpenStore(Produto("P1", "10", "7890001", 59.90m).Concat(new[]
            {
                "insert into PRODUTOS_TAMANHOS (GRADE, TAMANHO_1, TAMANHO_2, TAMANHO_3) values ('PMG', 'P', 'M', 'G')",
                "insert into LOJA_TIPOS_ENTRADA_SAIDA (TIPO_ENTRADA_SAIDA, DESC_TIPO_ENTRADA_SAIDA) values ('TR', 'TRANSFERENCIA')",
                "insert into TABELAS_PRECO (CODIGO_TAB_PRECO, TABELA, MOEDA) values ('VJ', 'VAREJO', 'R$')",
                "insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000002', 'LOJA DOIS')",
            }).ToArray());
            var saida = biz.Saida.PrepareNew();
            saida.TabelaPreco = new entities.TabelaPreco { Codigo = "VJ" };
            saida.TipoMovimentacao = new TipoMovimentacao { Codigo = "TR" };
            saida.FilialDestino = new entities.Filial { Codigo = "000002", Nome = "LOJA DOIS" };
            saida.Responsavel = "ANA";
            return saida;
        }

        [Fact]
        public void Saida_IsKeyedInByBarcode_SavedAndClosed()
        {
            var saida = NovaSaida();
            // Keying in the same barcode twice gives one line with 2 in size M, priced from table
            // 'VJ'.
            saida = biz.Saida.PrepareNewItemByCodigoBarra(saida, "7890001");
            saida = biz.Saida.PrepareNewItemByCodigoBarra(saida, "7890001");
            var linha = Assert.Single(saida.Itens);
            Assert.Equal(2, linha.Tamanhos.Single(t => t.Tamanho.Nome == "M").Quantidade);
            Assert.Equal(59.90m, linha.Preco1);

            // Save gets a transfer whose quantity and value Calculate has already filled in.
            saida = biz.Saida.Save(biz.Saida.Calculate(saida));   // the screen calculates before it saves
            // Saving assigns the code, fills the destination and movement type names, and leaves
            // the transfer pending.
            Assert.False(string.IsNullOrWhiteSpace(saida.Codigo));
            Assert.Equal(2, saida.Quantidade);
            Assert.Equal(119.80m, saida.Valor);
            Assert.Equal("LOJA DOIS", saida.FilialDestino.Nome);
            Assert.Equal("TRANSFERENCIA", saida.TipoMovimentacao.Nome);
            Assert.Equal(StatusMovimentacao.Pendente, saida.Status);
            var gravado = Assert.Single(saida.Itens);
            Assert.Equal(2, gravado.Tamanhos.Single(t => t.Tamanho.Nome == "M").Quantidade);

            // The text search matches the destination store's name.
            Assert.Equal(saida.Codigo, Assert.Single(biz.Saida.GetAll("dois", null, null, null, null, null, null, null, null, 0, 10)).Codigo);
            // The filters are the destination code, a date range of today and a value.
            Assert.Equal(1, biz.Saida.Count(null, null, "000002", null, DateTime.Today, DateTime.Today, 100m, null));
            Assert.Single(biz.Saida.GetAllPendente());

            // Closing the transfer sets its status, and it leaves the pending list.
            Assert.Equal(StatusMovimentacao.Encerrada, biz.Saida.SetEncerrada(saida.Codigo).Status);
            Assert.Empty(biz.Saida.GetAllPendente());
        }

        [Fact]
        public void Saida_Cancelled_LosesItsTotals()
        {
            var saida = NovaSaida();
            saida = biz.Saida.Save(biz.Saida.Calculate(biz.Saida.PrepareNewItemByCodigoBarra(saida, "7890001")));
            Assert.Equal(59.90m, saida.Valor);

            // Cancelling sets the status, zeroes the value and removes the transfer from the
            // pending list.
            saida = biz.Saida.SetCancelada(saida.Codigo);
            Assert.Equal(StatusMovimentacao.Cancelada, saida.Status);
            Assert.Equal(0m, saida.Valor);
            Assert.Empty(biz.Saida.GetAllPendente());
        }
    }
}
