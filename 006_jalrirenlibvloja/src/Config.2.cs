/*
 * Loads the store's point-of-sale configuration into the Config object from database parameters,
 * plus a license check and a query that lists cancellation reasons. SetConfig first resets several
 * fields to defaults and reads the store code. Most flags, numbers and strings then come from
 * GetSqlParam, a few from direct queries through _manager, and the service endpoints from
 * GetExtendedProperty. It then resolves which terminal is in use, from a cookie or from the client
 * IP, and finally reads the decrypted license XML to switch on optional modules for the store's
 * tax id. All results are kept in the object's properties.
 */
namespace jalriren.libvloja
{
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Xml;
    using jalriren.data;

    public partial class Config : IConfig
    {
        /// <summary>
        /// Fills every configuration property in one pass. The order matters: CodLoja,
        /// TerminalUnico and License must be read before the terminal lookup and the license check,
        /// which use them. Any exception outside the final try block, such as int.Parse on a
        /// non-numeric parameter, stops the method and leaves the properties after that point
        /// unset.
        /// </summary>
        public void SetConfig()
        {
            // Resets the error text, names, discount limits and alteration permissions. This
            // method does not load these from parameters, so after the call they keep these
            // defaults.
            Erro = string.Empty;
            NomeVendedor = string.Empty;
            NomeLoja = string.Empty;
            NomeOperacao = string.Empty;
            DescOperacao = 0;
            DescLimite = 0;
            DescLimiteItem = 0;
            DescLimiteGerente = 0;
            DescLimiteItemGerente = 0;
            DescCalvoZa = 0;
            AltDesc = false;
            AltPreco = false;
            AltTabela = false;
            AltPrecoBruto = false;
            BloqueiaTipoCliente = true;

            // The store code comes first because the terminal queries and the license tax-id query
            // below embed it in their SQL.
            CodLoja = this.GetSqlParam("PKT_LOJA_VENDA");
            TerminalUnico = GetSqlParam("TerminalUnico").ToBoolean();
            TerminalCorrente = GetSqlParam("TerminalCorrente");
            // Starts from the current terminal parameter. When TerminalUnico is false, the block
            // further down may replace this value.
            Terminal = TerminalCorrente;

            // The query returns the literal 'BackOffice' only when a database object named
            // Sequenciais exists, so the flag is true only on a database that has that object.
            IsBackOffice = _manager.SqlQueryUniq(@"Select 'BackOffice' From Sysobjects where name = 'Sequenciais'") == "BackOffice";

            var TipoIntegracaoOMNI = GetSqlParam("TipoIntegracaoOMNI").ToUpper();

            // A boolean-style value of ".T." or ".F." is read as 0, so both give UsaOMNI = 0. A
            // numeric text such as "2" gives 2. Any other text makes int.Parse throw.
            if (TipoIntegracaoOMNI == ".T." || TipoIntegracaoOMNI == ".F.")
                TipoIntegracaoOMNI = "0";
            UsaOMNI = int.Parse(TipoIntegracaoOMNI);
            TiposTerminal = GetTiposTerminal();
            
            CodOperacao = this.GetSqlParam("PKT_LOJA_OPERACAO");
            PKT_LOJA_OPERACAO_OMNI = this.GetSqlParam("PKT_LOJA_OPERACAO_OMNI");
            SerieNFETroca = GetSqlParam("SerieNFETroca");
            AdministradorasDePara = GetSqlParam("AdministradorasDePara");
            // Flags stored as text are true only for an exact ".T.". Null, empty text, ".F." or
            // any other value gives false, and this rule holds for every == ".T." comparison in
            // this method.
            IndicaMulParaDePara = GetSqlParam("IndicaMulParaDePara") == ".T.";
            TempoLimiteImpressaoNFCE = GetSqlParam("TempoLimiteImpressaoNFCE");
            InicioReformaTributaria = GetSqlParam("InicioReformaTributaria");
            TipoProcessoTroca = int.Parse(GetSqlParam("TipoProcessoTroca"));
            VendedorOMNI = GetSqlParam("VendedorOMNI");
            TerminalOMNI = GetSqlParam("TerminalOMNI");
            // A null parameter becomes "0", so NumeroParcelasLoja is 0 when the setting is
            // missing. Empty or non-numeric text still makes int.Parse throw.
            var numeroParcelasLoja = GetSqlParam("NumeroParcelasLoja") ?? "0";
            NumeroParcelasLoja = int.Parse(numeroParcelasLoja);
            URLPOS = GetSqlParam("URLPOS");
            PermiteProdSemCodBarraES = GetSqlParam("PermiteProdSemCodBarraES") == ".T.";
            EnvioDiretoNFCE = GetSqlParam("EnvioDiretoNFCE") == ".T.";
            // Unlike the ".T." flags, this setting is true only when the stored value is exactly
            // "1".
            HabilitaImpressaoNota = GetSqlParam("HabilitaImpressaoNota") == "1";
            TerminaisAssistidos = GetSqlParam("TerminaisAssistidos");
            ApiCalvoZa = GetSqlParam("ApiCalvoZa");
            UsuarioApiCalvoZa = GetSqlParam("UsuarioApiCalvoZa");
            SenhaApiCalvoZa = GetSqlParam("SenhaApiCalvoZa");
            UsaCredev = GetSqlParam("UsaCredev") == ".T.";
            
            ExibeEstoqueVenda = GetSqlParam("ExibeEstoqueVenda") == ".T.";
            ExibeQtdeEstoqueVenda = GetSqlParam("ExibeQtdeEstoqueVenda") == ".T.";
            ExibeEstoqueCor = GetSqlParam("ExibeEstoqueCor") == ".T.";
            
            StatusImagemCover = GetSqlParam("PKT_STATUSIMAGEMCOVER").ToBoolean();
            HabilitaLogo = GetSqlParam("PKT_HabilitaLogo").ToBoolean();
            BancoAtualizadoReforma = getBancoAtualiadoReforma();
            HabilitaPosicaoLogo = GetSqlParam("PKT_HabilitaPosicaoLogo").ToBoolean();
            PosicaoLogo = GetSqlParam("PKT_PosicaoLogo").ToString();
            PriorizaSAT = GetSqlParam("PKT_PRIORIZA_SAT") == ".T.";
            PermiteImpressaoNFEVenda = GetSqlParam("PermiteImpressaoNFEVenda") == ".T.";
            PermiteVendaSemCliente = GetSqlParam("PermiteVendaSemCliente") == ".T.";
            MostraRelVendedor = GetSqlParam("MostraRelVendedor") == ".T.";
            
            // Parsed with int.Parse and no fallback, so a missing or non-numeric value throws and
            // ends SetConfig here. The same holds for TipoProcessoTroca and PKT_ITENS_RESERVA.
            ImprimeTroca = int.Parse(GetSqlParam("PKT_IMPRIME_TROCA"));
            CodVendedor = GetSqlParam("PKT_LOJA_VENDEDOR");
            // Inverted flag: PegaBoleta is false only when PKT_SEQUENCIAL is ".T.". For every
            // other value, including a missing one, it is true.
            PegaBoleta = GetSqlParam("PKT_SEQUENCIAL") != ".T.";
            AbreEstoque = GetSqlParam("PKT_ABRE_ESTOQUE") == ".T.";
            DescontoMaximo = GetSqlParam("DESCONTO MAXIMO").ToDouble(0);
            // Reads the VALOR_ATUAL column of the parameter row directly with its own query rather
            // than through GetSqlParam.
            SequenciaCliente = _manager.SqlQueryUniq("SELECT VALOR_ATUAL FROM PARAMETROS WHERE PARAMETRO = 'PKT_TIPO_COD_CLIENTE'");
            TipoArredondamentoNFE = GetSqlParam("TipoArredondamentoNFE").ToInt32(0);
           
            AbreClientes = GetSqlParam("PKT_ABRE_CLIENTE") == ".T.";
            AbreReports = GetSqlParam("PKT_ABRE_REPORT") == ".T.";
            AbrePedidos = GetSqlParam("PKT_ABRE_PEDIDO") == ".T.";
            AbreConsulta = GetSqlParam("PKT_ABRE_CONSULTA") == ".T.";
            AbreConfere = GetSqlParam("PKT_ABRE_CONFERE") == ".T.";
            AbrePrecos = GetSqlParam("PKT_ABRE_PRECO") == ".T.";
            
            AbreCaixa = GetSqlParam("ABRE_CAIXA") == ".T.";
            EnvioDiretoNFCE = GetSqlParam("EnvioDiretoNFCE") == ".T.";
            BloqueiaEstoque = GetSqlParam("PKT_BLOQ_ESTOQUE") == ".T.";
            AbateTransito = GetSqlParam("PKT_ABATE_TRANSITO") == ".T.";
            PreVenda = GetSqlParam("PKT_PRE_VENDA") == ".T.";
            CadastroCPFObrigatorio = GetSqlParam("CadastroCPFObrigatorio") == ".T.";
            MiniaturaProduto = GetSqlParam("MiniaturaProduto") == ".T.";
            RelatorioLinha = GetSqlParam("RelatorioLinha") == ".T.";
            ControleCego = GetSqlParam("ControleCego") == ".T.";
            ItemReserva = Int32.Parse(GetSqlParam("PKT_ITENS_RESERVA"));
            ImportarPreVenda = GetSqlParam("ImportarPreVenda") == ".T.";
            VendedorModal = GetSqlParam("VendedorModal") == ".T.";
            CancelamentoRetroativo = GetSqlParam("CancelamentoRetroativo") == ".T.";
            UtilizaVendedorUsuario = GetSqlParam("UtilizaVendedorUsuario") == ".T.";
            AlteraPrecoTroca = GetSqlParam("AlteraPrecoTroca") == ".T.";
            ValidaRegraLimiteParcela = GetSqlParam("ValidaRegraLimiteParcela") == ".T.";
            GerenteAcrescimo = GetSqlParam("GerenteAcrescimo") == ".T.";
            LimitaParc = GetSqlParam("LimitaParc") == ".T.";
            AplicaAcrescimoItem = GetSqlParam("AplicaAcrescimoItem") == ".T.";
            GerenteAcrescimoItem = GetSqlParam("GerenteAcrescimoItem") == ".T.";
            TrocaAniversarioCliente = GetSqlParam("TrocaAniversarioCliente") == ".T.";
            ClientePadrao = GetSqlParam("ClientePadrao") == ".T.";
            ProdutoTransf = GetSqlParam("ProdutoTransf") == ".T.";
            TabelaSat = GetSqlParam("TabelaSat") == ".T.";
            AlterarVencimento = GetSqlParam("AlterarVencimento") == ".T.";
            ObrigaCelularFidelidade = GetSqlParam("ObrigaCelularFidelidade") == ".T.";
            DataResumoDeCaixa = GetSqlParam("DataResumoDeCaixa") == ".T.";
            AgrupaTipoPagamento = GetSqlParam("AgrupaTipoPagamento") == ".T.";
            LancamentoCaixaSimples = GetSqlParam("LancamentoCaixaSimples") == ".T.";
            AniversarioObrigatorio = GetSqlParam("AniversarioObrigatorio") == ".T.";
            RestricoesPerfilUsuario = GetSqlParam("RestricoesPerfilUsuario") == ".T.";
            DocAutoObrigatorio = GetSqlParam("DocAutoObrigatorio") == ".T.";
            TrazerCpfCliente = GetSqlParam("TrazerCpfCliente") == ".T.";
            BuscarNotaLocal = GetSqlParam("BuscarNotaLocal") == ".T.";
            TentativasFechamento = GetSqlParam("TentativasFechamento");
            // These two texts come from the NOTA_PROGRAMADOR column of their parameter rows and
            // are trimmed. The null-conditional operators leave the property null when the query
            // yields null.
            TermosFechamento = _manager.SqlQueryUniq("SELECT NOTA_PROGRAMADOR FROM PARAMETROS WHERE PARAMETRO = 'TermosFechamento'")?.ToString()?.Trim();
            SlipTrocaMsg = _manager.SqlQueryUniq("SELECT NOTA_PROGRAMADOR FROM PARAMETROS WHERE PARAMETRO = 'SlipTrocaMsg'")?.ToString()?.Trim();
            TipoDebitoTef = GetSqlParam("TipoDebitoTef");
            TipoCreditoTef = GetSqlParam("TipoCreditoTef");
            ClientePadraoCodigo = GetSqlParam("ClientePadraoCodigo");
            ClientePadraoNome = GetSqlParam("ClientePadraoNome");
            InformarDivergencia = GetSqlParam("InformarDivergencia");
            ClienteOutrasFiliais = GetSqlParam("ClienteOutrasFiliais") == ".T.";
            EmiteNfeNfce = GetSqlParam("EmiteNfeNfce") == ".T.";
            OperacaoPorFilial = GetSqlParam("OperacaoPorFilial") == ".T.";
            AplicaAcrescimo = GetSqlParam("AplicaAcrescimo") == ".T.";
            UtilizaGTIN = GetSqlParam("UtilizaGTIN") == ".T.";
            ServicoUpdatePrice = GetSqlParam("ServicoUpdatePrice") == ".T.";
            NotaObrigatoriaSaida = GetSqlParam("NotaObrigatoriaSaida") == ".T.";
            EstoqueFiliais = GetSqlParam("EstoqueFiliais") == ".T.";
            LancamentoFidelidade = GetSqlParam("LancamentoFidelidade") == ".T.";
            AutorizaMovimentacao = GetSqlParam("AutorizaMovimentacao");
            GradeEntradaSaida = GetSqlParam("GradeEntradaSaida") == ".T.";
            EditaItemSaida = GetSqlParam("EditaItemSaida") == ".T.";
            
            SlipTrocaCustom = GetSqlParam("SlipTrocaCustom") == ".T.";
            
            TerminalVenda = GetSqlParam("TerminalVenda") == ".T.";
            VendedorVenda = GetSqlParam("VendedorVenda") == ".T.";
            
            GerenteVendaTerminal = GetSqlParam("GerenteVendaTerminal") == ".T.";
            NovoClienteCEPObrigatorio = GetSqlParam("NovoClienteCEPObrigatorio") == ".T.";
            
            UsaCmc7 = GetSqlParam("PKT_LEITOR_CMC7") == ".T.";
            Desconto100 = GetSqlParam("PKT_USA_DESC_100%") == ".T.";
            MostraConsultaEstoqueHome = GetSqlParam("MostraConsultaEstoqueHome") == ".T.";
            
            // Replaces the true set at the start of the method, so the final value is true only
            // when PKT_BLOQTIPOCLI is ".T.".
            BloqueiaTipoCliente = GetSqlParam("PKT_BLOQTIPOCLI") == ".T.";
            OrdenaBancos = GetSqlParam("PKT_ORDENA_BANCOS");
            UtilizaMinimoParcelasCartao = GetSqlParam("PKT_MINIMO_PARCELA") == ".T.";
            BloqueiaReabertura = GetSqlParam("PKT_REABRE_VendaSuspensa") == ".T.";

            UsaCrediario = GetSqlParam("PKT_USA_CREDIARIO") == ".T.";
            BloqueiaPedidoRetroativo = GetSqlParam("PKT_BLOQ_PED_RETROATIVO") == ".T.";
            SubtraiBaseIBSCBS = GetSqlParam("SubtraiBaseIBSCBS") == ".T.";

            UtilizaPrecoPorFilial = GetSqlParam("PKT_UTILIZA_PRECO_FILIAL") == ".T.";
            BuscaClienteMarca = GetSqlParam("BuscaClienteMarca") == ".T.";

            NFETrocaPorItem = GetSqlParam("NFETrocaPorItem") == ".T.";
            ChaveEntradaObrigatoria = GetSqlParam("ChaveEntradaObrigatoria") == ".T.";
            TransferenciaPorRedeLoja = GetSqlParam("TransferenciaPorRedeLoja") == ".T.";
            CancelaTEFIndividual = GetSqlParam("CancelaTEFIndividual") == ".T.";

            ModeloSAT = GetSqlParam("ModeloSAT");
            DescontoNoItem = GetSqlParam("PKT_DESCONTO_NO_ITEM") == ".T.";

            UtilizaPrecoLiquido = GetSqlParam("PKT_UTILIZA_PRECO_LIQUIDO") == ".T.";

            License = GetSqlParam("PDV.Licenca");

            TipoDescontoOperacao = GetSqlParam("PKT_DESCONTO_OPERACAO");
            LimiteDiasConsignacao = GetSqlParam("PKT_LIMITE_DIAS_CONSIG");
            VisualizaVendasDia = GetSqlParam("VisualizaVendasDia") == ".T.";
            TicketPersonalizado = GetSqlParam("TicketPersonalizado") == ".T.";
            BoletaObrigatoria = GetSqlParam("BoletaObrigatoria") == ".T.";
            MultiplosVendedores = GetSqlParam("MultiplosVendedores") == ".T.";
            AlteraVendedor = GetSqlParam("AlteraVendedor") == ".T.";
            AlteraVendedorVendaRetroativa = GetSqlParam("VendedorVendaRetroativa") == ".T.";
            VendaUsuarioLogado = GetSqlParam("VendaUsuarioLogado") == ".T.";
            // Each integration block takes its on/off flag and client key from GetSqlParam. Its
            // endpoint URL comes from GetExtendedProperty, a separate source.
            Fidelidade = new FidelidadeConfig()
            {
                Ativo = GetSqlParam("Fidelidade.Ativo") == ".T.",
                ChaveCliente = GetSqlParam("Fidelidade.ChaveCliente"),
                EndPointAPI = GetExtendedProperty("Fidelidade.EndPointAPI")
            };
            this.Shipay = new ShipayConfig()
            {
                Ativo = GetSqlParam("Shipay.Ativo") == ".T.",
                ChaveCliente = GetSqlParam("Shipay.ChaveCliente"),
                EndPointAPI = GetExtendedProperty("Shipay.EndPointAPI"),
                IndicaProducao = GetSqlParam("Shipay.IndicaProducao") == ".T."
            };
            ValeProduto = new ValeProdutoConfig()
            {
                Ativo = GetSqlParam("ValeProduto.Ativo") == ".T.",
                ChaveCliente = GetSqlParam("ValeProduto.ChaveCliente"),
                EndPointAPI = GetExtendedProperty("ValeProduto.EndPointAPI")
            };
            IPServidorAplicacao = GetSqlParam("IPServidorAplicacao");
            UtilizaServidorImpressao = GetSqlParam("UtilizaServidorImpressao").ToBoolean();
            AlteraFormaFaturamento = GetSqlParam("AlteraFormaFaturamento").ToBoolean();
            IPServidorImpressao = GetSqlParam("IPServidorImpressao");
            // Socket settings for NFC-e: the active flag goes through ToBoolean, and the port is
            // parsed with ToInt32 with 0 as its argument.
            NFCeSocket = new ConfigSocket()
            {
                Ativo = GetSqlParam("NFCeSocket.Ativo").ToBoolean(),
                PortaServidor = GetSqlParam("NFCeSocket.PortaServidor").ToInt32(0)
            };
            SerieNfNfce = GetSqlParam("SERIENF_NFCE");
            SerieNFSAT = GetSqlParam("SERIENF_SAT");
            NaturezaTrocaNFe = GetSqlParam("NaturezaTrocaNFe");
            NaturezaVendaNFe = GetSqlParam("NaturezaVendaNFe");
            SeriePj = GetSqlParam("SeriePj");

            // Builds the nested fiscal configuration: branch data, address, state, city and SAT
            // settings. The CNPJ has '.', '-' and '/' removed, so "12.345.678/0001-90" becomes
            // "12345678000190". Each enum setting passes its own default member to ToEnum, for
            // example Homologacao for the environment type.
            this.Migrate = new MigrateConfig()
            {
                Ativo = GetSqlParam("Migrate.Ativo").ToBoolean(),
                ChaveCliente = GetSqlParam("Migrate.ChaveCliente"),
                CRT = GetSqlParam("Migrate.CRT").ToEnum<MigrateCRT>(MigrateCRT.RegimeNormal),
                ImpressaoCompleta = GetSqlParam("Migrate.ImpressaoCompleta").ToEnum<MigrateImpressaoCompleta>(MigrateImpressaoCompleta.ApenasOrdemVenda),
                TipoAmbiente = GetSqlParam("Migrate.TipoAmbiente").ToEnum<MigrateTipoAmbiente>(MigrateTipoAmbiente.Homologacao),
                Filial = new entities.Filial()
                {
                    CNPJ = GetSqlParam("Migrate.CNPJ").Replace(".", "").Replace("-", "").Replace("/", ""),
                    InscricaoEstadual = GetSqlParam("Migrate.InscricaoEstadual"),
                    NomeCompleto = GetSqlParam("Migrate.NomeCompleto"),
                    Endereco = new Endereco()
                    {
                        Linha1 = GetSqlParam("Migrate.Endereco.Linha1"),
                        Linha2 = GetSqlParam("Migrate.Endereco.Linha2"),
                        Linha3 = GetSqlParam("Migrate.Endereco.Linha3"),
                        Bairro = GetSqlParam("Migrate.Bairro"),
                        Estado = new Estado()
                        {
                            CodigoIBGE = GetSqlParam("Migrate.Estado.CodigoIBGE"),
                            Nome = GetSqlParam("Migrate.Estado.Nome"),
                            Sigla = GetSqlParam("Migrate.Estado.Sigla")
                        },
                        Cidade = new Cidade()
                        {
                            CodigoIBGE = GetSqlParam("Migrate.Cidade.CodigoIBGE"),
                            Nome = GetSqlParam("Migrate.Cidade.Nome"),
                        },
                        CEP = GetSqlParam("Migrate.CEP"),
                    }
                },
                HabilitarAuditoria = GetSqlParam("Migrate.HabilitarAuditori").ToBoolean(),
                NomeFantasia = GetSqlParam("Migrate.NomeFantasia").ToString(),
                SAT = new SATConfig()
                {
                    Ativo = GetSqlParam("Migrate.SAT.Ativo").ToBoolean(),
                    CodigoAtivacao = GetSqlParam("Migrate.SAT.CodigoAtivaca"),
                    SignAC = GetSqlParam("Migrate.SAT.SignAC"),
                    cRegTribISSQN = GetSqlParam("Migrate.SAT.cRegTribISSQN").ToEnum<MigratecRegTribISSQN>(MigratecRegTribISSQN.Tributavel),
                    indRatISSQN = GetSqlParam("Migrate.SAT.indRatISSQN").ToBoolean()
                },
                MarcaImpressora = GetSqlParam("Migrate.MarcaImpressora").ToEnum<MigrateMarcaImpressora>(MigrateMarcaImpressora.Nenhuma),
                VersaoNT= GetSqlParam("Migrate.VersaoNT"),
                EncontrarImpressora = GetSqlParam("Migrate.EncontrarImpresso").ToEnum<MigrateEncontrarImpressora>(MigrateEncontrarImpressora.Desativado),
                IDTokenSefaz = GetSqlParam("Migrate.IDTokenSefaz"),
                TokenSefaz = GetSqlParam("Migrate.TokenSefaz"),
                ForcaOpInterEstadual = GetSqlParam("ForcaOpInterEstadual").ToBoolean(),
                InfoAdicional = GetSqlParam("InfoAdicional").ToString(),
                UrlConsultaQRcode = GetSqlParam("Migrate.UrlConsultaQRcode"),
                UrlConsultaChave = GetSqlParam("Migrate.UrlConsultaChave"),
            };
            // The null-conditional operator keeps Tema null when the parameter is null. Otherwise
            // the value passes through ToDefault with "site" as its argument.
            Tema = GetSqlParam("Tema")?.ToDefault("site");
            TabPreco = GetTabPreco();
            RequerAutorizacaoTroca = GetSqlParam("RequerSenhaTroca").ToBoolean();
            RequerAutorizacaoSuspenderVenda = GetSqlParam("RequerSenhaSuspenderVenda").ToBoolean();
            RequerAutorizacaoCancelarVenda = GetSqlParam("RequerSenhaCancelarVenda").ToBoolean();
            SolicitaMotivoPreDefinido = GetSqlParam("SolicitaMotivoPreDefinido").ToBoolean();
            MotivoPadraoObrigatorio = GetSqlParam("MotivoPadraoObrigatorio").ToBoolean();
            RequerAutorizacaoFecharCaixa = GetSqlParam("RequerSenhaFecharCaixa").ToBoolean();
            NaoConverterPreVenda = GetSqlParam("NaoConverterPreVenda").ToBoolean();

            // TEF settings hold only the active flag, which is true for an exact ".T.".
            TEF = new TEFConfig()
            {
                Ativo = GetSqlParam("TEF.Ativo") == ".T."
            };

            TrocaEmiteNFCe = GetSqlParam("TrocaEmiteNFCe").ToBoolean();
            SlipTrocaPrevenda = GetSqlParam("SlipTrocaPrevenda").ToBoolean();
            this.MotorPromocao = new entities.MotorPromocao()
            {
                Ativo = GetSqlParam("MotorPromocao.Ativo") == ".T.",
                EndPointApi = GetExtendedProperty("MotorPromocao.EndPointAPI"),
                OffLine = GetSqlParam("MotorDescontoOffLine") == ".T."
            };
            UtilizaMotorPromocao = GetSqlParam("UtilizaMotorPromocao").ToBoolean();
            SaidaMaiorTotalCaixa = GetSqlParam("SaidaMaiorTotalCaixa").ToBoolean();
            ObrigaAdministradoraTEF = GetSqlParam("ObrigaAdministradoraTEF").ToBoolean();
            PrazoDiasCartaCorrecao = GetSqlParam("PrazoDiasCartaCorrecao").ToInt32(0);
            UsaPincode = GetSqlParam("UsaPincode") == ".T.";

            // ToDecimal and ToInt32 with 0 as their argument. TipoConfigTerminal decides, below,
            // how the terminal is resolved.
            ValorTrocaOperacaoVenda = GetSqlParam("ValorTrocaOperacaoVenda").ToDecimal(0);
            TipoValorTrocaOP = GetSqlParam("TipoValorTrocaOP").ToInt32(0);
            TipoConfigTerminal = GetSqlParam("TipoConfigTerminal").ToInt32(0);
            // With a single-terminal setup the Terminal value taken from TerminalCorrente is kept.
            // Otherwise mode 2 resolves the terminal from a cookie, and any other mode looks it up
            // by the client IP with the quotes in IP doubled. That IP lookup assigns the query
            // result directly, so Terminal may end up null when no row matches.
            if (!TerminalUnico)
            {
                if (TipoConfigTerminal == 2)
                {
                    // Reading the cookie needs a current HTTP request, because HttpContext.Current
                    // is null outside one.
                    var cookieTerminal = HttpContext.Current.Request.Cookies["Terminal"];  

                    if (cookieTerminal != null)
                    {
                        // The cookie is expected to hold "terminal|identifier". For example,
                        // "CX01|ABC" splits into two parts, while "CX01" with no pipe gives one
                        // part and is ignored, leaving Terminal unchanged.
                        string[] splitValores = cookieTerminal.Value.Split('|');
                        if (splitValores.Length == 2)
                        {
                            // Looks up the identifier configured for the cookie's terminal in this
                            // store. Single quotes in the terminal name are doubled so the value
                            // stays inside the SQL string literal. The left join gives a null
                            // identifier when the terminal has no ConfigTerminal row.
                            string tipoConf = _manager.SqlQueryUniq($@"select b.Identificador
                                                                                    FROM LOJA_TERMINAIS a(nolock)
                                                                                        left join ConfigTerminal b(nolock) on a.TERMINAL = b.Terminal
                                                                                    where a.terminal = '{splitValores[0].Replace("'", "''")}' and  CODIGO_FILIAL = '{CodLoja}'")?.ToString();
                            // The cookie terminal is adopted only when its identifier matches.
                            // With "CX01|ABC", Terminal becomes "CX01" only if the stored
                            // identifier is exactly "ABC". A mismatch or a null result keeps the
                            // value taken from TerminalCorrente.
                            if (tipoConf == splitValores[1])
                                this.Terminal = splitValores[0];
                        }
                    }
                }
                else
                    Terminal = _manager.SqlQueryUniq($"select terminal from loja_terminais where ip = '{IP?.Replace("'", "''")}' and CODIGO_FILIAL = '{CodLoja}'")?.ToString();
            }

            OperacaoVendaSubstituta = GetSqlParam("OperacaoVendaSubstituta").ToString();
            AdmCartaoPIX = GetSqlParam("AdmCartaoPIX")?.ToString();
            SefazDadosCartaoUF = GetSqlParam("SefazDadosCartaoUF")?.ToDefault("");
            SefazCNPJContabil = GetSqlParam("SefazCNPJContabil")?.ToDefault("");
            DescontoItemTroca = GetSqlParam("DescontoItemTroca").ToBoolean();
            NotificarCadIncompleto = GetSqlParam("NotificarCadIncompleto").ToBoolean();
            UtilizaServidorImpressao = GetSqlParam("UtilizaServidorImpressao").ToBoolean();
            AlteraFormaFaturamento = GetSqlParam("AlteraFormaFaturamento").ToBoolean();
            // These two flags default to true: only an exact ".F." turns them off, so a missing
            // parameter leaves them enabled.
            ApresentarNotasPendentes = GetSqlParam("ApresentarNotasPendentes") == ".F." ? false : true;
            UsaRefFabricante = GetSqlParam("UsaRefFabricante") == ".F." ? false : true;
            // The three license-driven modules start as false, so they stay off whenever the
            // license check below fails or finds no match.
            UsaSAD = false;
            UsaPOS = false;
            UsaCalvoZaPay = false;
            // Every exception in the license check is swallowed, so a bad or missing license never
            // stops configuration loading. The module flags keep whatever was set before the
            // failure.
            try
            {
                // The license text read earlier from PDV.Licenca is decrypted into an XML string.
                var dec = DSKLicense.Validator.Decriptar(License);
                XmlDocument xml = new XmlDocument();
                try
                {
                    // A parse failure leaves the XmlDocument empty. The "filial" search then finds
                    // nothing and no module is enabled.
                    xml.LoadXml(dec);
                }
                catch
                { }

                // Compares each branch element of the license with the store's tax id, which is
                // read by joining FILIAIS and LOJAS_VAREJO on CodLoja and then trimmed.
                var filiais = xml.GetElementsByTagName("filial");
                var cnpj = _manager.SqlQueryUniq($"SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{CodLoja}'")?.ToString().Trim();
                for (var i = 0; i < filiais.Count; i++)
                {
                    var filial = filiais.Item(i);
                    // The comparison is an exact string match, so the license must hold the tax id
                    // in the same form as the database. A branch element without a "cnpj" child
                    // throws, and the outer catch then ends the loop.
                    if (cnpj == filial["cnpj"].InnerText)
                    {
                        // Each module is enabled when the branch's "app" text contains its fixed
                        // identifier. The checks are independent, so one branch can enable several
                        // modules. Flags are only ever set to true here, so a later matching
                        // branch cannot turn off one set by an earlier branch.
                        if (filial["app"] != null && filial["app"].InnerText.Contains("949a9296")) UsaSAD = true;
                        if (filial["app"] != null && filial["app"].InnerText.Contains("dc4404ff")) UsaPOS = true;
                        if (filial["app"] != null && filial["app"].InnerText.Contains("e576d20c")) UsaCalvoZaPay = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the Desc_Motivo text of every row in loja_motivos_cancelamentos, in the order
        /// the query returns them. An empty table gives an empty list, and duplicate descriptions
        /// are kept.
        /// </summary>
        public List<string> GetAllMotivos()
        {
            var sql = "select * from loja_motivos_cancelamentos";
            var rs = _manager.SqlQuery(sql);
            // DataTable.Select() with no filter returns every row. A database null in Desc_Motivo
            // becomes an empty string, because DBNull.ToString() returns one.
            return rs.DataTable.Select().ToList().Select(item => item["Desc_Motivo"].ToString()).ToList();
        }

    }
}
