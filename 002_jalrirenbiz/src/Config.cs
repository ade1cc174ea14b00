/*
 * Builds the application's Config entity from the values held by the manager that
 * Interface.CreateManager returns. It also writes session values back onto that manager and reads
 * and saves store parameters. Get copies each manager setting into a fresh entity, and the Save*
 * methods call Get afterwards, so callers receive an entity built from the manager's current
 * values. Two app-settings flags steer the rest. IsNativo chooses between the native and
 * non-native parameter stores and how the NaturezaPadrao parameter is named. IsGerenteConfigura is
 * copied into GerenteConfigura.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using jalriren.libvloja;
using jalriren.nativedata;

namespace jalriren.biz
{
    public static class Config
    {
        /// <summary>
        /// Returns a config built from the manager's current values without asking the manager to
        /// recreate its config first.
        /// </summary>
        public static entities.Config Get()
        {
            return Get(false);
        }

        /// <summary>
        /// Builds a new entity on every call from manager.Config; nothing is cached here, so each
        /// call reflects whatever the manager holds at that moment.
        /// </summary>
        public static entities.Config Get(bool rebuild)
        {
            IManager manager = Interface.CreateManager();
            // With rebuild set, RecreateConfig runs before any value is read, so the entity is
            // filled from the recreated config rather than the previous one.
            if(rebuild)
                manager.RecreateConfig();

            // Most properties are copied one to one, but a few are reshaped along the way.
            // Terminal, Filial, Matriz, Vendedor and OperacaoVenda are grouped into nested
            // entities, and Filial and Vendedor fill both Nome and NomeCompleto from the same
            // setting. PrioridadeSAT comes from PriorizaSAT and IndicaMatriz from IsBackOffice.
            // The series, natures and SequenciaCliente are trimmed only when not null, so null
            // stays null and " 1 " becomes "1". OperacaoVendaSubstituta gets only its Codigo, and
            // IsNativo and GerenteConfigura come from app settings rather than the manager.
            entities.Config config = new entities.Config
            {
                IsNativo = IsNativo,
                Terminal = new entities.Terminal
                {
                    Codigo = manager.Config.Terminal,
                    IP = manager.Config.IP,
                    TiposTerminal = manager.Config.TiposTerminal
                },
                Filial = new entities.Filial
                {
                    Codigo = manager.Config.CodLoja,
                    Nome = manager.Config.NomeLoja,
                    NomeCompleto = manager.Config.NomeLoja,
                    CNPJ = manager.Config.CNPJLoja
                },
                Matriz = new entities.Filial
                {
                    Codigo = manager.Config.CodMatriz,
                    Nome = manager.Config.NomeMatriz,
                    NomeCompleto = manager.Config.NomeMatriz
                },
                Vendedor = new entities.Vendedor
                {
                    Codigo = manager.Config.CodVendedor,
                    NomeCompleto = manager.Config.NomeVendedor,
                    Nome = manager.Config.NomeVendedor
                },
                CadastroCPFObrigatorio = manager.Config.CadastroCPFObrigatorio,
                MiniaturaProduto = manager.Config.MiniaturaProduto,
                RelatorioLinha = manager.Config.RelatorioLinha,
                StatusImagemCover = manager.Config.StatusImagemCover,
                UsaSAD = manager.Config.UsaSAD,
                UsaPOS = manager.Config.UsaPOS,
                UsaCalvoZaPay = manager.Config.UsaCalvoZaPay,
                HabilitaLogo = manager.Config.HabilitaLogo,
                BancoAtualizadoReforma = manager.Config.BancoAtualizadoReforma,
                HabilitaPosicaoLogo = manager.Config.HabilitaPosicaoLogo,
                PosicaoLogo = manager.Config.PosicaoLogo,
                ControleCego = manager.Config.ControleCego,
                MostraRelVendedor = manager.Config.MostraRelVendedor,
                ImportarPreVenda = manager.Config.ImportarPreVenda,
                VendedorModal = manager.Config.VendedorModal,
                CancelamentoRetroativo = manager.Config.CancelamentoRetroativo,
                UtilizaVendedorUsuario = manager.Config.UtilizaVendedorUsuario,
                AlteraPrecoTroca = manager.Config.AlteraPrecoTroca,
                ValidaRegraLimiteParcela = manager.Config.ValidaRegraLimiteParcela,
                GerenteAcrescimo = manager.Config.GerenteAcrescimo,
                AplicaAcrescimoItem = manager.Config.AplicaAcrescimoItem,
                GerenteAcrescimoItem = manager.Config.GerenteAcrescimoItem,
                LimitaParc = manager.Config.LimitaParc,
                TrocaAniversarioCliente = manager.Config.TrocaAniversarioCliente,
                ClientePadrao = manager.Config.ClientePadrao,
                ProdutoTransf = manager.Config.ProdutoTransf,
                TabelaSat = manager.Config.TabelaSat,
                AlterarVencimento = manager.Config.AlterarVencimento,
                ObrigaCelularFidelidade = manager.Config.ObrigaCelularFidelidade,
                DataResumoDeCaixa = manager.Config.DataResumoDeCaixa,
                AgrupaTipoPagamento = manager.Config.AgrupaTipoPagamento,
                CheckOutPedidos = manager.Config.CheckOutPedidos,
                LancamentoCaixaSimples = manager.Config.LancamentoCaixaSimples,
                TerminalUnico = manager.Config.TerminalUnico,
                TerminalCorrente = manager.Config.TerminalCorrente,
                AniversarioObrigatorio = manager.Config.AniversarioObrigatorio,
                RestricoesPerfilUsuario = manager.Config.RestricoesPerfilUsuario,
                DocAutoObrigatorio = manager.Config.DocAutoObrigatorio,
                TrazerCpfCliente = manager.Config.TrazerCpfCliente,
                BuscarNotaLocal = manager.Config.BuscarNotaLocal,
                BuscaClienteMarca = manager.Config.BuscaClienteMarca,
                NFETrocaPorItem = manager.Config.NFETrocaPorItem,
                ModeloSAT = manager.Config.ModeloSAT,
                ChaveEntradaObrigatoria = manager.Config.ChaveEntradaObrigatoria,
                TransferenciaPorRedeLoja = manager.Config.TransferenciaPorRedeLoja,
                CancelaTEFIndividual = manager.Config.CancelaTEFIndividual,
                TentativasFechamento = manager.Config.TentativasFechamento,
                TermosFechamento = manager.Config.TermosFechamento,
                SlipTrocaMsg = manager.Config.SlipTrocaMsg,
                TipoDebitoTef = manager.Config.TipoDebitoTef,
                TipoCreditoTef = manager.Config.TipoCreditoTef,
                ClientePadraoCodigo = manager.Config.ClientePadraoCodigo,
                ClientePadraoNome = manager.Config.ClientePadraoNome,
                InformarDivergencia = manager.Config.InformarDivergencia,
                ClienteOutrasFiliais = manager.Config.ClienteOutrasFiliais,
                EmiteNfeNfce = manager.Config.EmiteNfeNfce,
                OperacaoPorFilial = manager.Config.OperacaoPorFilial,
                AplicaAcrescimo = manager.Config.AplicaAcrescimo,
                UtilizaGTIN = manager.Config.UtilizaGTIN,
                ServicoUpdatePrice = manager.Config.ServicoUpdatePrice,
                NotaObrigatoriaSaida = manager.Config.NotaObrigatoriaSaida,
                EstoqueFiliais = manager.Config.EstoqueFiliais,
                VendaUsuarioLogado = manager.Config.VendaUsuarioLogado,
                VisualizaVendasDia = manager.Config.VisualizaVendasDia,
                TicketPersonalizado = manager.Config.TicketPersonalizado,
                BoletaObrigatoria = manager.Config.BoletaObrigatoria,
                MultiplosVendedores = manager.Config.MultiplosVendedores,
                MostraConsultaEstoqueHome = manager.Config.MostraConsultaEstoqueHome,
                AlteraVendedor = manager.Config.AlteraVendedor,
                AlteraVendedorVendaRetroativa = manager.Config.AlteraVendedorVendaRetroativa,
                LancamentoFidelidade = manager.Config.LancamentoFidelidade,
                AutorizaMovimentacao = manager.Config.AutorizaMovimentacao,
                GradeEntradaSaida = manager.Config.GradeEntradaSaida,
                EditaItemSaida = manager.Config.EditaItemSaida,
                SlipTrocaCustom = manager.Config.SlipTrocaCustom,
                TerminalVenda = manager.Config.TerminalVenda,
                VendedorVenda = manager.Config.VendedorVenda,
                GerenteVendaTerminal = manager.Config.GerenteVendaTerminal,
                NovoClienteCEPObrigatorio = manager.Config.NovoClienteCEPObrigatorio,
                PrioridadeSAT = manager.Config.PriorizaSAT,
                PermiteImpressaoNFEVenda = manager.Config.PermiteImpressaoNFEVenda,
                PermiteVendaSemCliente = manager.Config.PermiteVendaSemCliente,
                ImprimeTroca = manager.Config.ImprimeTroca,
                UsaOMNI = manager.Config.UsaOMNI,
                TempoLimiteImpressaoNFCE = manager.Config.TempoLimiteImpressaoNFCE,
                InicioReformaTributaria = manager.Config.InicioReformaTributaria,
                TipoProcessoTroca = manager.Config.TipoProcessoTroca,
                VendedorOMNI = manager.Config.VendedorOMNI,
                TerminalOMNI = manager.Config.TerminalOMNI,
                NumeroParcelasLoja = manager.Config.NumeroParcelasLoja,
                URLPOS = manager.Config.URLPOS,
                HabilitaImpressaoNota = manager.Config.HabilitaImpressaoNota,
                PermiteProdSemCodBarraES = manager.Config.PermiteProdSemCodBarraES,
                EnvioDiretoNFCE = manager.Config.EnvioDiretoNFCE,
                TerminaisAssistidos = manager.Config.TerminaisAssistidos,
                ApiCalvoZa = manager.Config.ApiCalvoZa,
                UsuarioApiCalvoZa = manager.Config.UsuarioApiCalvoZa,
                SenhaApiCalvoZa = manager.Config.SenhaApiCalvoZa,
                ExibeEstoqueVenda = manager.Config.ExibeEstoqueVenda,
                UsaCredev = manager.Config.UsaCredev,
                ExibeQtdeEstoqueVenda = manager.Config.ExibeQtdeEstoqueVenda,
                ExibeEstoqueCor = manager.Config.ExibeEstoqueCor,
                SerieNFETroca = manager.Config.SerieNFETroca,
                AdministradorasDePara = manager.Config.AdministradorasDePara,
                IndicaMulParaDePara = manager.Config.IndicaMulParaDePara,

                OperacaoVenda =
                    new entities.OperacaoVenda
                    {
                        Codigo = manager.Config.CodOperacao,
                        Nome = manager.Config.NomeOperacao,
                        Desconto = manager.Config.DescOperacao,
                        LimiteDesconto = manager.Config.DescLimite,
                        LimiteDescontoGerente = manager.Config.DescLimiteGerente,
                        LimiteDescontoItem = manager.Config.DescLimiteItem,
                        LimiteDescontoItemGerente = manager.Config.DescLimiteItemGerente,
                        PermiteAlterarDesconto = manager.Config.AltDesc,
                        PermiteAlterarPreco = manager.Config.AltPreco,
                        PermiteAlterarPrecoBruto = manager.Config.AltPrecoBruto,
                        PermiteAlterarTabelaPreco = manager.Config.AltTabela,
                        PermiteCadastrarCliente = manager.Config.PegaCliente,
                        TabelaPadrao = manager.Config.TabPreco
                    },
                AbateTransito = manager.Config.AbateTransito,
                AbreCaixa = manager.Config.AbreCaixa,
                AbreClientes = manager.Config.AbreClientes,
                AbreConfere = manager.Config.AbreConfere,
                AbreConfiguracoes = manager.Config.AbreConfiguracoes,
                AbreConsulta = manager.Config.AbreConsulta,
                AbreEstoque = manager.Config.AbreEstoque,
                AbrePedidos = manager.Config.AbrePedidos,
                AbrePrecos = manager.Config.AbrePrecos,
                AbreReports = manager.Config.AbreReports,
                BloqueiaEstoque = manager.Config.BloqueiaEstoque,
                BloqueiaPedidoRetroativo = manager.Config.BloqueiaPedidoRetroativo,
                SubtraiBaseIBSCBS = manager.Config.SubtraiBaseIBSCBS,
                BloqueiaReabertura = manager.Config.BloqueiaReabertura,
                BloqueiaTipoCliente = manager.Config.BloqueiaTipoCliente,
                ItemReserva = manager.Config.ItemReserva,
                DescCalvoZa = manager.Config.DescCalvoZa,
                Desconto100 = manager.Config.Desconto100,
                DescontoMaximo = manager.Config.DescontoMaximo,
                DescontoNoItem = manager.Config.DescontoNoItem,
                IndicaMatriz = manager.Config.IsBackOffice,
                LimiteDiasConsignacao = manager.Config.LimiteDiasConsignacao,
                License = manager.Config.License,
                OrdenaBancos = manager.Config.OrdenaBancos,
                PegaBoleta = manager.Config.PegaBoleta,
                PegaCliente = manager.Config.PegaCliente,
                PreVenda = manager.Config.PreVenda,
                SequenciaCliente = manager.Config.SequenciaCliente?.Trim(),
                TipoArredondamentoNFE = manager.Config.TipoArredondamentoNFE,
                SerieNfNfce = manager.Config.SerieNfNfce == null ? null : manager.Config.SerieNfNfce.Trim(),
                SerieNFSAT = manager.Config.SerieNFSAT == null ? null : manager.Config.SerieNFSAT.Trim(),
                NaturezaTrocaNFe = manager.Config.NaturezaTrocaNFe == null ? null : manager.Config.NaturezaTrocaNFe.Trim(),
                NaturezaVendaNFe = manager.Config.NaturezaVendaNFe == null ? null : manager.Config.NaturezaVendaNFe.Trim(),
                SeriePj = manager.Config.SeriePj == null ? null : manager.Config.SeriePj.Trim(),
                TipoDescontoOperacao = manager.Config.TipoDescontoOperacao,
                UsaCmc7 = manager.Config.UsaCmc7,
                UsaCrediario = manager.Config.UsaCrediario,
                UserId = manager.Config.UserId,
                Fidelidade = manager.Config.Fidelidade,
                Shipay = manager.Config.Shipay,
                ValeProduto = manager.Config.ValeProduto,
                MotorPromocao = manager.Config.MotorPromocao,
                UtilizaMinimoParcelasCartao = manager.Config.UtilizaMinimoParcelasCartao,
                UtilizaPrecoLiquido = manager.Config.UtilizaPrecoLiquido,
                UtilizaPrecoPorFilial = manager.Config.UtilizaPrecoPorFilial,
                IPServidorAplicacao = manager.Config.IPServidorAplicacao,
                UtilizaServidorImpressao = manager.Config.UtilizaServidorImpressao,
                AlteraFormaFaturamento = manager.Config.AlteraFormaFaturamento,
                IPServidorImpressao = manager.Config.IPServidorImpressao,
                NFCeSocket = manager.Config.NFCeSocket,
                Migrate = manager.Config.Migrate,
                Tema = manager.Config.Tema,
                RequerAutorizacaoTroca = manager.Config.RequerAutorizacaoTroca,
                RequerAutorizacaoSuspenderVenda = manager.Config.RequerAutorizacaoSuspenderVenda,
                RequerAutorizacaoCancelarVenda = manager.Config.RequerAutorizacaoCancelarVenda,
                SolicitaMotivoPreDefinido = manager.Config.SolicitaMotivoPreDefinido,
                MotivoPadraoObrigatorio = manager.Config.MotivoPadraoObrigatorio,
                NaoConverterPreVenda = manager.Config.NaoConverterPreVenda,
                RequerAutorizacaoFecharCaixa = manager.Config.RequerAutorizacaoFecharCaixa,
                GerenteConfigura = IsGerenteConfigura,
                TEF = manager.Config.TEF,
                TrocaEmiteNFCe = manager.Config.TrocaEmiteNFCe,
                SlipTrocaPrevenda = manager.Config.SlipTrocaPrevenda,

                UtilizaMotorPromocao = manager.Config.UtilizaMotorPromocao,

                ObrigaAdministradoraTEF = manager.Config.ObrigaAdministradoraTEF,

                PrazoDiasCartaCorrecao = manager.Config.PrazoDiasCartaCorrecao,

                UsaPincode = manager.Config.UsaPincode,
                ValorTrocaOperacaoVenda = manager.Config.ValorTrocaOperacaoVenda,
                TipoValorTrocaOP = manager.Config.TipoValorTrocaOP,
                TipoConfigTerminal = manager.Config.TipoConfigTerminal,
                AdmCartaoPIX = manager.Config.AdmCartaoPIX,

                OperacaoVendaSubstituta = new entities.OperacaoVenda { Codigo = manager.Config.OperacaoVendaSubstituta },

                SaidaMaiorTotalCaixa = manager.Config.SaidaMaiorTotalCaixa,

                SefazDadosCartaoUF = manager.Config.SefazDadosCartaoUF,

                SefazCNPJContabil = manager.Config.SefazCNPJContabil,

                DescontoItemTroca = manager.Config.DescontoItemTroca,

                NotificarCadIncompleto = manager.Config.NotificarCadIncompleto,
                ApresentarNotasPendentes = manager.Config.ApresentarNotasPendentes,

                UsaRefFabricante = manager.Config.UsaRefFabricante
            };

            return config;
        }

        /// <summary>
        /// Returns the motive texts straight from the IConfig implementation chosen by
        /// Interface.CreateConfig.
        /// </summary>
        public static List<string> GetAllMotivos()
        {
            IConfig config = Interface.CreateConfig();
            return config.GetAllMotivos();
        }

        /// <summary>
        /// Saves the given entity and returns a freshly rebuilt config, so the caller sees the
        /// values as reloaded after the save rather than the object it passed in.
        /// </summary>
        public static entities.Config Save(entities.Config item)
        {
            IConfig config = Interface.CreateConfig();
            // The current config is read before saving, so config.Save receives the new item and
            // the values from before the change.
            var existingConfig = Get();
            config.Save(item, existingConfig);
            // Get(true) forces RecreateConfig, so the returned entity is built from the manager's
            // config after the save.
            var configAntiga = Get(true);
            return configAntiga;
        }

        /// <summary>
        /// Copies an operation's fields onto manager.Config under the manager's own names (AltDesc,
        /// TabPreco and so on) without calling Save, then returns a config built by Get.
        /// </summary>
        public static entities.Config SaveOperacaoVendaOnSession(entities.OperacaoVenda operacaoVenda)
        {
            IManager manager = Interface.CreateManager();

            // These assignments mirror the OperacaoVenda block that Get builds, field for field,
            // so a later Get maps each value back to the same OperacaoVenda property.
            manager.Config.CodOperacao = operacaoVenda.Codigo;
            manager.Config.NomeOperacao = operacaoVenda.Nome;
            manager.Config.DescOperacao = operacaoVenda.Desconto;
            manager.Config.DescLimite = operacaoVenda.LimiteDesconto;
            manager.Config.DescLimiteGerente = operacaoVenda.LimiteDescontoGerente;
            manager.Config.DescLimiteItem = operacaoVenda.LimiteDescontoItem;
            manager.Config.DescLimiteItemGerente = operacaoVenda.LimiteDescontoItemGerente;
            manager.Config.AltDesc = operacaoVenda.PermiteAlterarDesconto;
            manager.Config.AltPreco = operacaoVenda.PermiteAlterarPreco;
            manager.Config.AltPrecoBruto = operacaoVenda.PermiteAlterarPrecoBruto;
            manager.Config.AltTabela = operacaoVenda.PermiteAlterarTabelaPreco;
            // PegaCliente is shared: Get copies it both into OperacaoVenda.PermiteCadastrarCliente
            // and into the top-level PegaCliente, so this single assignment changes both.
            manager.Config.PegaCliente = operacaoVenda.PermiteCadastrarCliente;
            manager.Config.TabPreco = operacaoVenda.TabelaPadrao;

            // Get goes through a new CreateManager call and reads manager.Config to build the
            // entity it returns.
            entities.Config config = Get();

            return config;
        }

        /// <summary>
        /// Puts the seller's code and name onto manager.Config without calling Save, then returns a
        /// config built by Get.
        /// </summary>
        public static entities.Config SaveVendedorOnSession(entities.Vendedor vendedor)
        {
            IManager manager = Interface.CreateManager();

            // NomeVendedor is assigned twice below, so the value that remains is vendedor.Nome.
            // Get then copies it into both Vendedor.Nome and Vendedor.NomeCompleto.
            manager.Config.CodVendedor = vendedor.Codigo;
            manager.Config.NomeVendedor = vendedor.NomeCompleto;
            manager.Config.NomeVendedor = vendedor.Nome;

            entities.Config config = Get();

            return config;
        }

        /// <summary>
        /// Saves a store parameter through the manager. In native mode the name NaturezaPadrao is
        /// stored under a different key first.
        /// </summary>
        public static void SaveParametroLoja(ParametroLoja parametro)
        {
            IManager manager = Interface.CreateManager();

            if (IsNativo)
            {
                // The rename changes the caller's ParametroLoja object itself. After the call its
                // Parametro reads "POS.NaturezaVendaNFe" instead of "NaturezaPadrao".
                if (parametro.Parametro == "NaturezaPadrao")
                {
                    parametro.Parametro = "POS.NaturezaVendaNFe";
                }
            }

            manager.Config.SaveParametroLoja(parametro);
        }

        /// <summary>
        /// Reads a store parameter through the manager. It never returns null: a missing parameter
        /// yields a new ParametroLoja carrying only the requested name.
        /// </summary>
        public static ParametroLoja GetParametroLoja(string parametro)
        {
            IManager manager = Interface.CreateManager();
            var iparam = manager.Config.GetParametroLoja(parametro);
            // The placeholder lets callers read .Parametro without a null check. Its other members
            // keep their defaults.
            if (iparam == null)
            {
                iparam = new ParametroLoja();
                iparam.Parametro = parametro;
            }
            return iparam;
        }

        /// <summary>
        /// Unlike GetParametroLoja, this bypasses the manager and creates the parameter store
        /// directly, choosing the implementation by IsNativo.
        /// </summary>
        public static ParametroLoja GetParametro(string parametro)
        {
            IConfig manager = null;
            // The non-native mode uses libvloja.Config and the native mode uses nativedata.Config.
            // A new instance is made on each call.
            if (!IsNativo)
                manager = new libvloja.Config();
            else
                manager = new nativedata.Config();

            ParametroLoja param = manager.GetParametro(parametro);
            // As in GetParametroLoja, a missing parameter becomes a placeholder holding only its
            // name, so the method never returns null.
            if (param == null)
            {
                param = new ParametroLoja();
                param.Parametro = parametro;
            }

            return param;
        }

        /// <summary>
        /// Passes the name and untyped value to the manager's SaveParametro unchanged.
        /// </summary>
        public static void SaveParametro(string nome, Object valor)
        {
            IManager manager = Interface.CreateManager();
            manager.Config.SaveParametro(nome, valor);
        }

        /// <summary>
        /// Passes the command text unchanged to the manager's SqlExecute and returns no result.
        /// </summary>
        public static void ExecuteCommand(string cmd)
        {
            IManager manager = Interface.CreateManager();
            manager.SqlExecute(cmd);
        }

        /// <summary>
        /// Reads the "Nativo" app setting on every access.
        /// </summary>
        public static bool IsNativo
        {
            get
            {
                var value = ConfigurationManager.AppSettings["Nativo"];
                // A missing, empty or whitespace value means false, so native mode has to be
                // switched on explicitly. Any other text goes through ToBoolean.
                if (string.IsNullOrWhiteSpace(value))
                    return false;
                else
                    return value.ToBoolean();
            }
        }

        /// <summary>
        /// Reads the "GerenteConfigura" app setting on every access, and Get copies the result into
        /// GerenteConfigura.
        /// </summary>
        public static bool IsGerenteConfigura
        {
            get
            {
                var value = ConfigurationManager.AppSettings["GerenteConfigura"];
                // The default here is the opposite of IsNativo's: a missing, empty or whitespace
                // value gives true, so only an explicit setting turns it off.
                if (string.IsNullOrWhiteSpace(value))
                    return true;
                else
                    return value.ToBoolean();
            }
        }
    }
}
