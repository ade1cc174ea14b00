/*
 * Loads, seeds and saves point-of-sale settings that live as name/value rows in a SQL Server
 * Parameter table, and exposes them as typed properties. The constructor that takes a Manager
 * fixes the call order. It records the user and the client IP, then runs ValidaParam so the names
 * listed in GetParametrosBase get rows. Then SetConfig reads the table once into a
 * case-insensitive dictionary and fills the properties, the terminal, the price tables, the
 * licensed modules and the store and sale-operation details. Save compares an edited
 * entities.Config with the persisted one and writes only changed values through SaveParametro,
 * which updates existing rows and never inserts; CheckConfig then reports the first mandatory
 * default that is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Xml;

namespace jalriren.nativedata {

    public partial class Config : jalriren.data.IConfig {
        /// <summary>
        /// Connection and request wrapper used by every query in this class; both constructors set
        /// it, and the Context setter forwards to it, so all reads and writes go through the same
        /// connection object.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// UsaSAD, UsaPOS and UsaCalvoZaPay start false in each SetConfig call and turn true only
        /// when the licence lists a matching app token for a filial whose cnpj equals this store's
        /// CNPJ with punctuation removed.
        /// </summary>
        public bool UsaSAD { get; set; }
        public bool UsaPOS { get; set; }
        public bool UsaCalvoZaPay { get; set; }
        /// <summary>
        /// Write-only: assigning it replaces the manager's request context, and nothing is stored
        /// on this object, so there is no getter to read it back.
        /// </summary>
        public HttpContext Context { set { this._manager.Context = value; } }
        /// <summary>
        /// Code of the terminal in use: TerminalCorrente when TerminalUnico is on, otherwise the
        /// result of the CTerminal lookup by store code and client IP, which is null when that
        /// lookup yields null.
        /// </summary>
        public string Terminal { get; set; }
        public string TerminalOMNI { get; set; }
        /// <summary>
        /// Client address taken from the request in the Manager constructor; the IPv6 loopback
        /// "::1" is swapped for an IPv4 address through GetIpAddress, and this text is what the
        /// CTerminal lookup compares with the IP column.
        /// </summary>
        public string IP { get; set; }
        public bool UsaCmc7 { get; set; }
        /// <summary>
        /// Preset name from the sale-operation query, right-trimmed; reset to an empty string at
        /// the start of SetConfig so it stays empty when CodOperacao matches no preset.
        /// </summary>
        public string NomeOperacao { get; set; }
        public bool AbreEstoque { get; set; }
        /// <summary>
        /// Default seller's name, looked up by CodVendedor in SetConfig or by the freshly read
        /// value in GetSqlParam; trailing blanks are trimmed and a failed lookup gives an empty
        /// string.
        /// </summary>
        public string NomeVendedor { get; set; }
        /// <summary>
        /// Reset to empty in SetConfig, then set from the store query's NomeLoja column, trimmed at
        /// both ends, only when the store code finds a row.
        /// </summary>
        public string NomeLoja { get; set; }
        /// <summary>
        /// Kept exactly as the store query returns it, punctuation included; the licence check
        /// compares a separately queried copy with '.', '/' and '-' removed.
        /// </summary>
        public string CNPJLoja { get; set; }
        /// <summary>
        /// Raw text of POS.SequenciaCliente; the seeded default is "C", and the parameter
        /// description names C, R and S as the codes.
        /// </summary>
        public string SequenciaCliente { get; set; }
        public int TipoArredondamentoNFE { get; set; }
        /// <summary>
        /// Reset to an empty string at the start of SetConfig.
        /// </summary>
        public string Erro { get; set; }
        /// <summary>
        /// NomeMatriz and CodMatriz come from the store query like NomeLoja, but unlike it they are
        /// not reset first, so an instance keeps earlier values when a later query finds no row.
        /// </summary>
        public string NomeMatriz { get; set; }
        public string CodMatriz { get; set; }
        /// <summary>
        /// Set to false at the start of SetConfig and not read from any parameter there.
        /// </summary>
        public bool IsBackOffice { get; set; }
        public bool AbreClientes { get; set; }
        public bool AbreReports { get; set; }
        public bool AbreConfiguracoes { get; set; }
        public bool AbrePedidos { get; set; }
        public bool AbreConsulta { get; set; }
        public bool AbreConfere { get; set; }
        public bool AbrePrecos { get; set; }
        public bool AbreCaixa { get; set; }
        public bool PreVenda { get; set; }
        public bool BuscaClienteMarca { get; set; }
        public bool NFETrocaPorItem { get; set; }
        public string ModeloSAT { get; set; }
        public bool ChaveEntradaObrigatoria { get; set; }
        public bool TransferenciaPorRedeLoja { get; set; }
        public bool CancelaTEFIndividual { get; set; }
        public bool UtilizaPrecoPorFilial { get; set; }
        public bool BloqueiaEstoque { get; set; }
        public bool BloqueiaTipoCliente { get; set; }
        public bool AbateTransito { get; set; }
        /// <summary>
        /// Comes from the preset's canregistercustomer column; unlike the other preset fields it is
        /// not reset before the query, so a failed lookup leaves its previous value in place.
        /// </summary>
        public bool PegaCliente { get; set; }
        public bool AltPrecoBruto { get; set; }
        public bool PegaBoleta { get; set; }
        public bool Desconto100 { get; set; }
        /// <summary>
        /// Store code from POS.Filial.Codigo; it filters the terminal, terminal-type, licence-CNPJ
        /// and store queries, and CheckConfig rejects a blank one.
        /// </summary>
        public string CodLoja { get; set; }
        /// <summary>
        /// Price table linked to the sale preset CodOperacao; an empty TabelaPreco when the preset
        /// has none or does not exist, which CheckConfig then rejects through its Codigo.
        /// </summary>
        public jalriren.entities.TabelaPreco TabPreco { get; set; }
        /// <summary>
        /// Price table whose object ID is stored in the Value of one parameter row chosen by a
        /// fixed id; left as constructed when that row or table is absent.
        /// </summary>
        public jalriren.entities.TabelaPreco TabCusto { get; set; }
        /// <summary>
        /// Raw text of POS.OrdenaBancos; the seeded default is "C" and the parameter description
        /// offers C or D.
        /// </summary>
        public string OrdenaBancos { get; set; }
        public bool UtilizaMinimoParcelasCartao { get; set; }
        /// <summary>
        /// Copied from the manager's DataConnection by the Manager constructor; CheckConfig fails
        /// first when it is blank or null.
        /// </summary>
        public string UserId { get; set; }
        public string CodVendedor { get; set; }
        /// <summary>
        /// AltDesc, AltTabela and AltPreco are copied from the sale preset; SetConfig resets them
        /// to false first, so they stay false when CodOperacao matches no preset.
        /// </summary>
        public bool AltDesc { get; set; }
        public bool AltTabela { get; set; }
        public bool AltPreco { get; set; }
        /// <summary>
        /// Code of the default sale preset from POS.OperacaoVenda.Codigo; it keys the preset query
        /// and GetTabPreco, so SetConfig assigns it before calling GetTabPreco.
        /// </summary>
        public string CodOperacao { get; set; }
        /// <summary>
        /// Initializers like this one only hold until SetConfig overwrites the value from the
        /// parameter table.
        /// </summary>
        public bool BloqueiaReabertura { get; set; } = false;
        public bool UsaCrediario { get; set; } = false;
        public bool BloqueiaPedidoRetroativo { get; set; } = false;
        public bool SubtraiBaseIBSCBS { get; set; } = false;
        public bool DescontoNoItem { get; set; } = false;
        public bool UtilizaPrecoLiquido { get; set; } = false;
        public double DescLimite { get; set; }
        public double DescLimiteItem { get; set; }
        public double DescontoMaximo { get; set; }
        public double DescLimiteGerente { get; set; }
        public double DescLimiteItemGerente { get; set; }
        /// <summary>
        /// Set to 0 at the start of SetConfig and not loaded from any parameter there.
        /// </summary>
        public double DescCalvoZa { get; set; }
        /// <summary>
        /// From the preset's discountrate column, reset to 0 before the query.
        /// </summary>
        public double DescOperacao { get; set; }
        public double AcresOperacao { get; set; }
        /// <summary>
        /// POS.Licenca text, or empty when that row is absent; SetConfig passes a non-empty value
        /// to the licence validator and reads the modules from the XML it returns, and
        /// SetExtendedProperty replaces it on the manager's Config.
        /// </summary>
        public string License { get; set; }
        /// <summary>
        /// Raw text of POS.TipoDescontoOperacao; its seeded default is "M".
        /// </summary>
        public string TipoDescontoOperacao { get; set; }
        /// <summary>
        /// Fidelidade and the nested settings objects below are rebuilt as new instances on each
        /// SetConfig call, so references taken before a reload keep the old values.
        /// </summary>
        public virtual jalriren.entities.FidelidadeConfig Fidelidade { get; set; }
        public virtual jalriren.entities.ShipayConfig Shipay { get; set; }
        public virtual jalriren.entities.ValeProdutoConfig ValeProduto { get; set; }
        public virtual jalriren.entities.MotorPromocao MotorPromocao { get; set; }
        /// <summary>
        /// Loaded from the row spelled POS.LimitaDiasConsignacao, the same name Save writes back
        /// to; kept as text, with a seeded default of "30".
        /// </summary>
        public string LimiteDiasConsignacao { get; set; }
        public string IPServidorAplicacao { get; set; }
        public bool UtilizaServidorImpressao { get; set; }
        public bool AlteraFormaFaturamento { get; set; } = false;
        public string IPServidorImpressao { get; set; }
        /// <summary>
        /// Socket settings: Ativo from POS.NFCeSocket.Ativo and the port parsed with ToInt32 from
        /// POS.NFCeSocket.PortaServidor.
        /// </summary>
        public virtual jalriren.entities.ConfigSocket NFCeSocket { get; set; }
        public virtual jalriren.entities.MigrateConfig Migrate { get; set; }
        /// <summary>
        /// Theme name; SetConfig passes "site", the seeded default, to ToDefault when reading it.
        /// </summary>
        public string Tema { get; set; }
        public string SerieNfNfce { get; set; }
        public string SerieNFSAT { get; set; }
        public string NaturezaTrocaNFe { get; set; }
        public string NaturezaVendaNFe { get; set; }
        public string SeriePj { get; set; }
        /// <summary>
        /// Loaded from POS.RequerSenhaTroca: the RequerAutorizacao* properties map to parameter
        /// names spelled RequerSenha*, and Save writes back to those names.
        /// </summary>
        public bool RequerAutorizacaoTroca { get; set; }
        public bool ExibeEstoqueVenda { get; set; }
        public bool UsaCredev { get; set; } = false;


        public bool ExibeQtdeEstoqueVenda { get; set; }
        public bool ExibeEstoqueCor { get; set; } = false;

        public bool RequerAutorizacaoSuspenderVenda { get; set; }
        public bool RequerAutorizacaoCancelarVenda { get; set; }
        public bool SolicitaMotivoPreDefinido { get; set; }
        public bool MotivoPadraoObrigatorio { get; set; }
        public bool RequerAutorizacaoFecharCaixa { get; set; }
        public bool NaoConverterPreVenda { get; set; }
        /// <summary>
        /// Loaded from POS.PrioridadeSAT; Save takes the edited value from a property named
        /// PrioridadeSAT on the entity.
        /// </summary>
        public bool PriorizaSAT { get; set; }
        public bool NovoClienteCEPObrigatorio { get; set; }
        public bool CadastroCPFObrigatorio { get; set; }
        public bool MiniaturaProduto { get; set; }
        public bool RelatorioLinha { get; set; }
        public bool ControleCego { get; set; }
        public bool ImportarPreVenda { get; set; }
        public bool VendedorModal { get; set; }
        public bool CancelamentoRetroativo { get; set; }
        public bool UtilizaVendedorUsuario { get; set; }
        public bool AlteraPrecoTroca { get; set; }
        public bool GerenteAcrescimo { get; set; }
        public bool LimitaParc { get; set; }
        public bool AplicaAcrescimoItem { get; set; }
        public bool GerenteAcrescimoItem { get; set; }
        public bool TrocaAniversarioCliente { get; set; }
        public bool ClientePadrao { get; set; }
        public bool ProdutoTransf { get; set; }
        public bool TabelaSat { get; set; }
        public bool AlterarVencimento { get; set; }
        public bool ObrigaCelularFidelidade { get; set; }
        public bool DataResumoDeCaixa { get; set; }
        public bool AgrupaTipoPagamento { get; set; }

        public bool CheckOutPedidos { get; set; }

        /// <summary>
        /// When true the terminal is TerminalCorrente and no IP lookup runs; when false each client
        /// is matched to a CTerminal row by its address.
        /// </summary>
        public bool TerminalUnico { get; set; }
        /// <summary>
        /// Terminal code configured in POS.TerminalCorrente; it becomes Terminal only when
        /// TerminalUnico is true.
        /// </summary>
        public string TerminalCorrente { get; set; }
        public bool AniversarioObrigatorio { get; set; }
        public bool RestricoesPerfilUsuario { get; set; }
        public bool DocAutoObrigatorio { get; set; }
        public bool TrazerCpfCliente { get; set; }
        public bool BuscarNotaLocal { get; set; }

        /// <summary>
        /// Kept as text although seeded as "0"; SetConfig does not parse it.
        /// </summary>
        public string TentativasFechamento { get; set; }
        public string TermosFechamento { get; set; }
        public string SlipTrocaMsg { get; set; }
        public string TipoDebitoTef { get; set; }
        public string TipoCreditoTef { get; set; }
        /// <summary>
        /// Code and name of the customer suggested when a sale opens, both raw text, used together
        /// with the ClientePadrao flag.
        /// </summary>
        public string ClientePadraoCodigo { get; set; }
        public string ClientePadraoNome { get; set; }
        public string InformarDivergencia { get; set; }
        public bool ClienteOutrasFiliais { get; set; }
        public bool EmiteNfeNfce { get; set; }
        public bool OperacaoPorFilial { get; set; }
        public bool AplicaAcrescimo { get; set; }
        public bool UtilizaGTIN { get; set; }
        public bool ServicoUpdatePrice { get; set; }
        public bool NotaObrigatoriaSaida { get; set; }
        public bool EstoqueFiliais { get; set; }
        public bool VendaUsuarioLogado { get; set; }
        public bool VisualizaVendasDia { get; set; }
        public bool TicketPersonalizado { get; set; }
        public bool BoletaObrigatoria { get; set; }
        public bool MultiplosVendedores { get; set; }

        public bool MostraConsultaEstoqueHome { get; set; }
        public bool AlteraVendedor { get; set; }

        /// <summary>
        /// Stored under POS.VendedorVendaRetroativa, a name that does not follow the property's
        /// name; SetConfig and Save both use that key.
        /// </summary>
        public bool AlteraVendedorVendaRetroativa { get; set; }
        public bool LancamentoFidelidade { get; set; }
        /// <summary>
        /// Kept as raw text; the seeded default is "[]".
        /// </summary>
        public string AutorizaMovimentacao { get; set; }
        public bool GradeEntradaSaida { get; set; }
        public bool EditaItemSaida { get; set; }
        public bool SlipTrocaCustom { get; set; }
        public bool TerminalVenda { get; set; }
        public bool VendedorVenda { get; set; }
        public bool GerenteVendaTerminal { get; set; }
        /// <summary>
        /// Only Ativo is filled, from POS.TEF.Ativo, each time SetConfig runs.
        /// </summary>
        public jalriren.entities.TEFConfig TEF { get; set; }
        public bool TrocaEmiteNFCe { get; set; }
        public bool SlipTrocaPrevenda { get; set; }
        public bool UtilizaMotorPromocao { get; set; }

        public bool SaidaMaiorTotalCaixa { get; set; }
        public bool ObrigaAdministradoraTEF { get; set; }

        public bool ProdSemPreco { get; set; }
        public string SefazDadosCartaoUF { get; set; }
        public string SefazCNPJContabil { get; set; }
        public bool DescontoItemTroca { get; set; }
        public bool NotificarCadIncompleto { get; set; }

        public bool PermiteImpressaoNFEVenda { get; set; }

        public bool PermiteVendaSemCliente { get; set; }
        public bool MostraRelVendedor { get; set; }

        /// <summary>
        /// Capabilities of the current terminal from GetTiposTerminal: zero to three entries, in
        /// the order customer register, query, pre-sale.
        /// </summary>
        public System.Collections.Generic.List<entities.TipoTerminal> TiposTerminal { get; set; }
        /// <summary>
        /// ImprimeTroca and ItemReserva are parsed with ToInt32, so they hold numbers even though
        /// the catalogue labels them Boolean.
        /// </summary>
        public int ImprimeTroca { get; set; }
        public int ItemReserva { get; set; }

        public bool StatusImagemCover { get; set; }
        public bool HabilitaLogo { get; set; }

        public bool BancoAtualizadoReforma { get; set; }
        public bool HabilitaPosicaoLogo { get; set; }
        public string PosicaoLogo { get; set; }
        /// <summary>
        /// Integer from POS.TipoIntegracaoOMNI; the parameter description lists 0, 1 and 2, with 0
        /// meaning disabled.
        /// </summary>
        public int UsaOMNI { get; set; }
        /// <summary>
        /// Kept as text; the parameter description says an empty value means no limit.
        /// </summary>
        public string TempoLimiteImpressaoNFCE { get; set; }
        public string InicioReformaTributaria { get; set; }
        public string SerieNFETroca { get; set; }

        public int TipoProcessoTroca { get; set; }

        public bool LancamentoCaixaSimples { get; set; }

        /// <summary>
        /// Raw text; the parameter description shows the expected shape, comma-separated pairs of
        /// an administrator name and a code joined by a colon.
        /// </summary>
        public string AdministradorasDePara { get; set; }
        /// <summary>
        /// Read from a row named NumeroParcelasLoja without the POS. prefix, as are URLPOS,
        /// EnvioDiretoNFCE, TerminaisAssistidos and HabilitaImpressaoNota.
        /// </summary>
        public int NumeroParcelasLoja { get; set; } = 0;
        public string URLPOS { get; set; }
        public bool HabilitaImpressaoNota { get; set; }
        public bool PermiteProdSemCodBarraES { get; set; }
        public bool EnvioDiretoNFCE { get; set; }

        public string VendedorOMNI { get; set; }

        public string TerminaisAssistidos { get; set; }

        public string ApiCalvoZa { get; set; }

        public string UsuarioApiCalvoZa { get; set; }

        public string SenhaApiCalvoZa { get; set; }

        /// <summary>
        /// Parsed with ToInt32 from POS.PrazoDiasCartaCorrecao; the seeded default is "0".
        /// </summary>
        public int PrazoDiasCartaCorrecao { get; set; }
        public bool UsaPincode { get; set; }
        /// <summary>
        /// Parsed with ToDecimal from POS.ValorTrocaOperacaoVenda and saved back under the same
        /// name; it is read alongside TipoValorTrocaOP and OperacaoVendaSubstituta.
        /// </summary>
        public decimal ValorTrocaOperacaoVenda { get; set; }
        public int TipoValorTrocaOP { get; set; }
        public int TipoConfigTerminal { get; set; }
        public string OperacaoVendaSubstituta { get; set; }
        public string AdmCartaoPIX { get; set; } 
        
        public bool ApresentarNotasPendentes {get; set;}

        public bool UsaRefFabricante { get; set; }

        public bool ValidaRegraLimiteParcela { get; set; }

        /// <summary>
        /// The private setter means only this class assigns it, which SetConfig does from
        /// POS.IndicaMulParaDePara.
        /// </summary>
        public bool IndicaMulParaDePara { get; private set; }

        /// <summary>
        /// Builds the manager from HttpContext.Current and nothing else: no parameter is read, so
        /// every property keeps its default until SetConfig is called, and UserId stays null, which
        /// makes CheckConfig throw on its first test.
        /// </summary>
        public Config() {
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Order matters here. UserId and IP must be set before SetConfig, which uses IP for the
        /// terminal lookup. ValidaParam runs before SetConfig so that the rows SetConfig reads by
        /// name have been inserted; a name absent from the table makes the dictionary indexer throw
        /// KeyNotFoundException and the constructor fails.
        /// </summary>
        public Config(Manager pManager) {
            _manager = pManager;
            UserId = _manager.DataConnection.UserId;
            // Reads the client address from the manager's context, so pManager.Context must
            // already hold a request.
            IP = _manager.Context.Request.UserHostAddress;
            // "::1" is the IPv6 loopback address; it is replaced by an IPv4 address from
            // GetIpAddress before the terminal lookup in SetConfig compares IP with the CTerminal
            // rows.
            if(IP == "::1") IP = GetIpAddress();
            // Has an empty body.
            ValidProcedures();
            ValidaParam();
            SetConfig();
        }

        /// <summary>
        /// Returns the request's address as text, turning an IPv6 address into the first IPv4
        /// address in the DNS host entry for that address. It reads HttpContext.Current rather than
        /// the manager's context, so it answers for the current request even when the manager was
        /// built with another context.
        /// </summary>
        public string GetIpAddress() {
            var strIpAddress = HttpContext.Current.Request.UserHostAddress;
            // A request with no address gives null.
            if(strIpAddress == null)
                return null;
            IPAddress address;
            IPAddress.TryParse(strIpAddress, out address);
            // Looks up the host entry for the IPv6 address and keeps its first IPv4 entry; First
            // throws InvalidOperationException when the entry lists no IPv4 address.
            if(address.AddressFamily == AddressFamily.InterNetworkV6) {
                address = Dns.GetHostEntry(address).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
            }
            return address.ToString();
        }

        /// <summary>
        /// Reloads the settings from the database in a fixed order: it resets the preset and name
        /// fields, reads the parameter table once into dicp, and then runs lookups that depend on
        /// values set earlier, namely the terminal before TiposTerminal, CodOperacao before
        /// GetTabPreco, and CodLoja before the licence and store queries. It is public and can run
        /// again on a live instance; each call repeats every query and replaces the nested settings
        /// objects.
        /// </summary>
        public void SetConfig() {

            // Values reset here remain as the fallback when the seller, store or preset queries
            // further down find no row.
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
            // Overwritten from POS.BloqueiaTipoCliente further down; this true holds only until
            // then.
            BloqueiaTipoCliente = true;
            IsBackOffice = false;
            // The whole table is read once; every later dicp lookup happens in memory without
            // another round trip.
            var dtb = _manager.SqlQuery("select name, value from parameter");
            // Names match ignoring case, so a stored "pos.abrecaixa" answers
            // dicp["POS.AbreCaixa"]; two rows whose names differ only in case make ToDictionary
            // throw ArgumentException. "Value" finds the query's value column because DataRow
            // column lookup ignores case, and a NULL value becomes "" through DBNull.ToString.
            var dicp = dtb.DataTable.Select().ToDictionary(k => k["name"].ToString(), v => v["Value"].ToString(), StringComparer.OrdinalIgnoreCase);
            // Set first because CodLoja filters the terminal, terminal-type, licence-CNPJ and
            // store queries below.
            CodLoja = dicp["POS.Filial.Codigo"];
            DescontoItemTroca = dicp["POS.DescontoItemTroca"].ToBoolean();
            NotificarCadIncompleto = dicp["POS.NotificarCadIncompleto"].ToBoolean();
            RestricoesPerfilUsuario = dicp["POS.RestricoesPerfilUsuario"].ToBoolean();
            TerminalCorrente = dicp["POS.TerminalCorrente"];
            TerminalUnico = dicp["POS.TerminalUnico"].ToBoolean();
            TerminalVenda = dicp["POS.TerminalVenda"].ToBoolean();

            // Tratamento para a identificação do terminal pelo IP.
            this.Terminal = TerminalCorrente;
            if (!TerminalUnico)
                this.Terminal = _manager.SqlQueryUniq(@"select Codigo 
                            from CTerminal 
                            where [Filial.CodigoLoja] = '" + SqlText(CodLoja) + @"' 
                                and IP = '" + SqlText(IP) + "'")?.ToString();

            // Must follow the terminal step, since GetTiposTerminal filters CTerminal by CodLoja
            // and Terminal.
            TiposTerminal = GetTiposTerminal();

            // The suggested-customer flag, code and name are read together; the code and name are
            // raw text with empty seeded defaults.
            ClientePadrao = dicp["POS.ClientePadrao"].ToBoolean();
            ClientePadraoCodigo = dicp["POS.ClientePadraoCodigo"];
            ClientePadraoNome = dicp["POS.ClientePadraoNome"];
            DocAutoObrigatorio = dicp["POS.DocAutoObrigatorio"].ToBoolean();
            TrazerCpfCliente = dicp["POS.TrazerCpfCliente"].ToBoolean();

            // Always set to true here, without reading any parameter.
            BancoAtualizadoReforma = true;
            // CodOperacao and CodVendedor are the codes the preset and seller queries at the end
            // use, and CheckConfig rejects either when blank.
            CodOperacao = dicp["POS.OperacaoVenda.Codigo"];
            CodVendedor = dicp["POS.Vendedor.Codigo"];
            PegaBoleta = dicp["POS.PegaBoleta"].ToBoolean();
            AbreEstoque = dicp["POS.AbreEstoque"].ToBoolean();
            SequenciaCliente = dicp["POS.SequenciaCliente"];
            TipoArredondamentoNFE = dicp["POS.TipoArredondamentoNFE"].ToInt32(0);
            AbreClientes = dicp["POS.AbreClientes"].ToBoolean();
            AbreReports = dicp["POS.AbreReports"].ToBoolean();
            AbrePedidos = dicp["POS.AbrePedidos"].ToBoolean();
            AbreConsulta = dicp["POS.AbreConsulta"].ToBoolean();
            AbreConfere = dicp["POS.AbreConfere"].ToBoolean();
            AbrePrecos = dicp["POS.AbrePrecos"].ToBoolean();
            AbreCaixa = dicp["POS.AbreCaixa"].ToBoolean();
            BloqueiaEstoque = dicp["POS.BloqueiaEstoque"].ToBoolean();
            AbateTransito = dicp["POS.AbateTransito"].ToBoolean();
            PreVenda = dicp["POS.PreVenda"].ToBoolean();
            UsaCmc7 = dicp["POS.UsaCmc7"].ToBoolean();
            Desconto100 = dicp["POS.Desconto100"].ToBoolean();
            BloqueiaTipoCliente = dicp["POS.BloqueiaTipoCliente"].ToBoolean();
            OrdenaBancos = dicp["POS.OrdenaBancos"];
            UtilizaMinimoParcelasCartao = dicp["POS.UtilizaMinimoParcelasCartao"].ToBoolean();
            BloqueiaReabertura = dicp["POS.BloqueiaReabertura"].ToBoolean();
            UsaCrediario = dicp["POS.UsaCrediario"].ToBoolean();
            BloqueiaPedidoRetroativo = dicp["POS.BloqueiaPedidoRetroativo"].ToBoolean();
            SubtraiBaseIBSCBS = dicp["POS.SubtraiBaseIBSCBS"].ToBoolean();
            UtilizaPrecoPorFilial = dicp["POS.UtilizaPrecoPorFilial"].ToBoolean();
            BuscaClienteMarca = dicp["POS.BuscaClienteMarca"].ToBoolean();
            NFETrocaPorItem = dicp["POS.NFETrocaPorItem"].ToBoolean();
            ModeloSAT = dicp["POS.ModeloSAT"].ToString();
            ChaveEntradaObrigatoria = dicp["POS.ChaveEntradaObrigatoria"].ToBoolean();
            TransferenciaPorRedeLoja = dicp["POS.TransferenciaPorRedeLoja"].ToBoolean();
            CancelaTEFIndividual = dicp["POS.CancelaTEFIndividual"].ToBoolean();
            DescontoNoItem = dicp["POS.DescontoNoItem"].ToBoolean();
            UtilizaPrecoLiquido = dicp["POS.UtilizaPrecoLiquido"].ToBoolean();
            // The only read here guarded by ContainsKey: a missing POS.Licenca row gives an empty
            // License instead of a KeyNotFoundException.
            License = dicp.ContainsKey("POS.Licenca") ? dicp["POS.Licenca"] : string.Empty;
            TipoDescontoOperacao = dicp["POS.TipoDescontoOperacao"];
            // Property LimiteDiasConsignacao comes from the row spelled POS.LimitaDiasConsignacao.
            LimiteDiasConsignacao = dicp["POS.LimitaDiasConsignacao"];
            TempoLimiteImpressaoNFCE = dicp["POS.TempoLimiteImpressaoNFCE"];
            InicioReformaTributaria = dicp["POS.InicioReformaTributaria"];
            SerieNFETroca = dicp["POS.SerieNFETroca"];
            // A new object each call; ChaveCliente and EndPointAPI are raw text and only Ativo is
            // parsed.
            Fidelidade = new jalriren.entities.FidelidadeConfig {
                Ativo = dicp["POS.Fidelidade.Ativo"].ToBoolean(),
                ChaveCliente = dicp["POS.Fidelidade.ChaveCliente"],
                EndPointAPI = dicp["POS.Fidelidade.EndPointAPI"]
            };
            // Built the same way as Fidelidade, with IndicaProducao parsed as a second flag.
            this.Shipay = new jalriren.entities.ShipayConfig {
                Ativo = dicp["POS.Shipay.Ativo"].ToBoolean(),
                ChaveCliente = dicp["POS.Shipay.ChaveCliente"],
                EndPointAPI = dicp["POS.Shipay.EndPointAPI"],
                IndicaProducao = dicp["POS.Shipay.IndicaProducao"].ToBoolean()
            };
            // Ativo shares POS.UtilizaMotorPromocao with the top-level UtilizaMotorPromocao, so
            // both always load the same value, and OffLine comes from POS.MotorDescontoOffLine.
            this.MotorPromocao = new entities.MotorPromocao() {
                Ativo = dicp["POS.UtilizaMotorPromocao"].ToBoolean(),
                EndPointApi = dicp["POS.MotorPromocao.EndPointAPI"],
                OffLine = dicp["POS.MotorDescontoOffLine"].ToBoolean()
            };
            this.ValeProduto = new entities.ValeProdutoConfig {
                Ativo = dicp["POS.ValeProduto.Ativo"].ToBoolean(),
                ChaveCliente = dicp["POS.ValeProduto.ChaveCliente"],
                EndPointAPI = dicp["POS.ValeProduto.EndPointAPI"]
            };
            IPServidorAplicacao = dicp["POS.IPServidorAplicacao"];
            UtilizaServidorImpressao = dicp["POS.UtilizaServidorImpressao"].ToBoolean();
            AlteraFormaFaturamento = dicp["POS.AlteraFormaFaturamento"].ToBoolean();
            IPServidorImpressao = dicp["POS.IPServidorImpressao"];
            // The port is parsed with ToInt32 from POS.NFCeSocket.PortaServidor, whose seeded
            // default is "9060".
            NFCeSocket = new jalriren.entities.ConfigSocket {
                Ativo = dicp["POS.NFCeSocket.Ativo"].ToBoolean(),
                PortaServidor = dicp["POS.NFCeSocket.PortaServidor"].ToInt32(0)
            };
            // Series numbers and natures are kept as raw text; the seeded series defaults are "65"
            // and "59".
            SerieNfNfce = dicp["POS.SerieNFNFCe"];
            SerieNFSAT = dicp["POS.SerieNFSAT"];
            NaturezaTrocaNFe = dicp["POS.NaturezaTrocaNFe"];
            NaturezaVendaNFe = dicp["POS.NaturezaVendaNFe"];
            SeriePj = dicp["POS.SeriePj"];
            // Address keys are not uniform: Bairro and CEP read POS.Migrate.Bairro and
            // POS.Migrate.CEP without the Endereco segment, and EncontrarImpressora reads
            // POS.Migrate.EncontrarImpresso. Each ToEnum call is passed a member of its target
            // enum, either a named one such as RegimeNormal or the enum's default.
            Migrate = new jalriren.entities.MigrateConfig() {
                Ativo = dicp["POS.Migrate.Ativo"].ToBoolean(),
                ChaveCliente = dicp["POS.Migrate.ChaveCliente"],
                CRT = dicp["POS.Migrate.CRT"].ToEnum<jalriren.entities.MigrateCRT>(jalriren.entities.MigrateCRT.RegimeNormal),
                ImpressaoCompleta = dicp["POS.Migrate.ImpressaoCompleta"].ToEnum<jalriren.entities.MigrateImpressaoCompleta>(jalriren.entities.MigrateImpressaoCompleta.Completa),
                TipoAmbiente = dicp["POS.Migrate.TipoAmbiente"].ToEnum<jalriren.entities.MigrateTipoAmbiente>(jalriren.entities.MigrateTipoAmbiente.Homologacao),
                Filial = new jalriren.entities.Filial() {
                    CNPJ = dicp["POS.Migrate.CNPJ"],
                    InscricaoEstadual = dicp["POS.Migrate.InscricaoEstadual"],
                    NomeCompleto = dicp["POS.Migrate.NomeCompleto"],
                    Endereco = new jalriren.entities.Endereco {
                        Linha1 = dicp["POS.Migrate.Endereco.Linha1"],
                        Linha2 = dicp["POS.Migrate.Endereco.Linha2"],
                        Linha3 = dicp["POS.Migrate.Endereco.Linha3"],
                        Bairro = dicp["POS.Migrate.Bairro"],
                        Estado = new jalriren.entities.Estado {
                            CodigoIBGE = dicp["POS.Migrate.Estado.CodigoIBGE"],
                            Nome = dicp["POS.Migrate.Estado.Nome"],
                            Sigla = dicp["POS.Migrate.Estado.Sigla"]
                        },
                        Cidade = new jalriren.entities.Cidade {
                            CodigoIBGE = dicp["POS.Migrate.Cidade.CodigoIBGE"],
                            Nome = dicp["POS.Migrate.Cidade.Nome"]
                        },
                        CEP = dicp["POS.Migrate.CEP"]
                    }
                },
                HabilitarAuditoria = dicp["POS.Migrate.HabilitarAuditoria"].ToBoolean(),
                NomeFantasia = dicp["POS.Migrate.NomeFantasia"].ToString(),
                SAT = new jalriren.entities.SATConfig {
                    Ativo = dicp["POS.Migrate.SAT.Ativo"].ToBoolean(),
                    CodigoAtivacao = dicp["POS.Migrate.SAT.CodigoAtivacao"],
                    SignAC = dicp["POS.Migrate.SAT.SignAC"],
                    cRegTribISSQN = dicp["POS.Migrate.SAT.cRegTribISSQN"].ToEnum<jalriren.entities.MigratecRegTribISSQN>(default(jalriren.entities.MigratecRegTribISSQN)),
                    indRatISSQN = dicp["POS.Migrate.SAT.indRatISSQN"].ToBoolean()
                },
                MarcaImpressora = dicp["POS.Migrate.MarcaImpressora"].ToEnum<jalriren.entities.MigrateMarcaImpressora>(default(jalriren.entities.MigrateMarcaImpressora)),
                VersaoNT = dicp["POS.Migrate.VersaoNT"],
                EncontrarImpressora = dicp["POS.Migrate.EncontrarImpresso"].ToEnum<jalriren.entities.MigrateEncontrarImpressora>(default(jalriren.entities.MigrateEncontrarImpressora)),
                IDTokenSefaz = dicp["POS.Migrate.IDTokenSefaz"],
                TokenSefaz = dicp["POS.Migrate.TokenSefaz"],
                UrlConsultaChave = dicp["POS.Migrate.UrlConsultaChave"],
                ForcaOpInterEstadual = dicp["POS.Migrate.ForcaOpInterEstadual"].ToBoolean(),
                InfoAdicional = dicp["POS.Migrate.InfoAdicional"].ToString(),
                UrlConsultaQRcode = dicp["POS.Migrate.UrlConsultaQRcode"]
            };
            // The ?. only covers a null value; "site", the seeded default, is passed to ToDefault.
            Tema = dicp["POS.Tema"]?.ToDefault("site");
            // Both price-table lookups run after CodOperacao is set; GetTabPreco depends on it,
            // GetTabCusto does not.
            TabPreco = GetTabPreco();
            TabCusto = GetTabCusto();
            // These four flags read the RequerSenha* rows; Save writes them back to the same
            // names.
            RequerAutorizacaoTroca = dicp["POS.RequerSenhaTroca"].ToBoolean();
            RequerAutorizacaoSuspenderVenda = dicp["POS.RequerSenhaSuspenderVenda"].ToBoolean();
            RequerAutorizacaoCancelarVenda = dicp["POS.RequerSenhaCancelarVenda"].ToBoolean();
            SolicitaMotivoPreDefinido = dicp["POS.SolicitaMotivoPreDefinido"].ToBoolean();
            MotivoPadraoObrigatorio = dicp["POS.MotivoPadraoObrigatorio"].ToBoolean();
            RequerAutorizacaoFecharCaixa = dicp["POS.RequerSenhaFecharCaixa"].ToBoolean();
            NaoConverterPreVenda = dicp["POS.NaoConverterPreVenda"].ToBoolean();
            // Only Ativo is filled; the other TEF settings of the catalogue, such as
            // POS.TEF.ConfigParametrosTEF, are not read here.
            this.TEF = new entities.TEFConfig {
                Ativo = dicp["POS.TEF.Ativo"].ToBoolean()
            };
            SlipTrocaPrevenda = dicp["POS.SlipTrocaPrevenda"].ToBoolean();
            UtilizaMotorPromocao = dicp["POS.UtilizaMotorPromocao"].ToBoolean();
            SaidaMaiorTotalCaixa = dicp["POS.SaidaMaiorTotalCaixa"].ToBoolean();
            ObrigaAdministradoraTEF = dicp["POS.ObrigaAdministradoraTEF"].ToBoolean();
            AdministradorasDePara = dicp["POS.AdministradoraDePara"];
            // The only assignment of this property, whose setter is private.
            IndicaMulParaDePara = dicp["POS.IndicaMulParaDePara"].ToBoolean();
            PrazoDiasCartaCorrecao = dicp["POS.PrazoDiasCartaCorrecao"].ToInt32(0);
            UsaPincode = dicp["POS.UsaPincode"].ToBoolean();
            // ValorTrocaOperacaoVenda is parsed with ToDecimal, while the type and the substitute
            // operation code next to it are an integer and raw text.
            ValorTrocaOperacaoVenda = dicp["POS.ValorTrocaOperacaoVenda"].ToDecimal(0);
            TipoValorTrocaOP = dicp["POS.TipoValorTrocaOP"].ToInt32(0);
            TipoConfigTerminal = dicp["POS.TipoConfigTerminal"].ToInt32(0);
            // The ?. guards only a null value; a name missing from dicp still throws from the
            // indexer before it is reached.
            OperacaoVendaSubstituta = dicp["POS.OperacaoVendaSubstituta"]?.ToString();
            PKT_LOJA_OPERACAO_OMNI = dicp["POS.OperacaoVendaOmni"];
            AdmCartaoPIX = dicp["POS.AdmCartaoPIX"]?.ToString();
            TrocaAniversarioCliente = dicp["POS.TrocaAniversarioCliente"].ToBoolean();
            ValidaRegraLimiteParcela = dicp["POS.ValidaRegraLimiteParcela"].ToBoolean();
            AlteraPrecoTroca = dicp["POS.AlteraPrecoTroca"].ToBoolean();
            AlteraVendedor = dicp["POS.AlteraVendedor"].ToBoolean();
            AniversarioObrigatorio = dicp["POS.AniversarioObrigatorio"].ToBoolean();
            AplicaAcrescimo = dicp["POS.AplicaAcrescimo"].ToBoolean();
            UtilizaGTIN = dicp["POS.UtilizaGTIN"].ToBoolean();
            ServicoUpdatePrice = dicp["POS.ServicoUpdatePrice"].ToBoolean();
            NotaObrigatoriaSaida = dicp["POS.NotaObrigatoriaSaida"].ToBoolean();
            AplicaAcrescimoItem = dicp["POS.AplicaAcrescimoItem"].ToBoolean();
            AutorizaMovimentacao = dicp["POS.AutorizaMovimentacao"];
            BoletaObrigatoria = dicp["POS.BoletaObrigatoria"].ToBoolean();
            BuscarNotaLocal = dicp["POS.BuscarNotaLocal"].ToBoolean();
            CadastroCPFObrigatorio = dicp["POS.CadastroCPFObrigatorio"].ToBoolean();
            MiniaturaProduto = dicp["POS.MiniaturaProduto"].ToBoolean();
            RelatorioLinha = dicp["POS.RelatorioLinha"].ToBoolean();
            CancelamentoRetroativo = dicp["POS.CancelamentoRetroativo"].ToBoolean();
            UtilizaVendedorUsuario = dicp["POS.UtilizaVendedorUsuario"].ToBoolean();
            ClienteOutrasFiliais = dicp["POS.ClienteOutrasFiliais"].ToBoolean();
            ControleCego = dicp["POS.ControleCego"].ToBoolean();
            EmiteNfeNfce = dicp["POS.EmiteNfeNfce"].ToBoolean();
            EstoqueFiliais = dicp["POS.EstoqueFiliais"].ToBoolean();
            GerenteAcrescimoItem = dicp["POS.GerenteAcrescimoItem"].ToBoolean();
            LimitaParc = dicp["POS.LimitaParc"].ToBoolean();
            GerenteVendaTerminal = dicp["POS.GerenteVendaTerminal"].ToBoolean();
            GradeEntradaSaida = dicp["POS.GradeEntradaSaida"].ToBoolean();
            EditaItemSaida = dicp["POS.EditaItemSaida"].ToBoolean();
            ImportarPreVenda = dicp["POS.ImportarPreVenda"].ToBoolean();
            InformarDivergencia = dicp["POS.InformarDivergencia"];
            LancamentoCaixaSimples = dicp["POS.LancamentoCaixaSimples"].ToBoolean();
            LancamentoFidelidade = dicp["POS.LancamentoFidelidade"].ToBoolean();
            MostraConsultaEstoqueHome = dicp["POS.MostraConsultaEstoqueHome"].ToBoolean();
            MultiplosVendedores = dicp["POS.MultiplosVendedores"].ToBoolean();
            NovoClienteCEPObrigatorio = dicp["POS.NovoClienteCEPObrigatorio"].ToBoolean();
            OperacaoPorFilial = dicp["POS.OperacaoPorFilial"].ToBoolean();
            ImprimeTroca = dicp["POS.ImprimeTroca"].ToInt32(0);
            ItemReserva = dicp["POS.ItemReserva"].ToInt32(0);

            // PriorizaSAT reads POS.PrioridadeSAT, the name Save also writes.
            PriorizaSAT = dicp["POS.PrioridadeSAT"].ToBoolean();
            PermiteImpressaoNFEVenda = dicp["POS.PermiteImpressaoNFEVenda"].ToBoolean();
            PermiteVendaSemCliente = dicp["POS.PermiteVendaSemCliente"].ToBoolean();
            MostraRelVendedor = dicp["POS.MostraRelVendedor"].ToBoolean();
            StatusImagemCover = dicp["POS.StatusImagemCover"].ToBoolean();
            HabilitaLogo = dicp["POS.HabilitaLogo"].ToBoolean();
            HabilitaPosicaoLogo = dicp["POS.HabilitaPosicaoLogo"].ToBoolean();
            PosicaoLogo = dicp["POS.PosicaoLogo"].ToString();

            ProdutoTransf = dicp["POS.ProdutoTransf"].ToBoolean();

            SefazDadosCartaoUF = dicp["POS.SefazDadosCartaoUF"];
            SefazCNPJContabil = dicp["POS.SefazCNPJContabil"];

            SlipTrocaCustom = dicp["POS.SlipTrocaCustom"].ToBoolean();
            SlipTrocaMsg = dicp["POS.SlipTrocaMsg"];
            TabelaSat = dicp["POS.TabelaSat"].ToBoolean();
       
            AlterarVencimento = dicp["POS.AlterarVencimento"].ToBoolean();
            ObrigaCelularFidelidade = dicp["POS.ObrigaCelularFidelidade"].ToBoolean();
            DataResumoDeCaixa = dicp["POS.DataResumoDeCaixa"].ToBoolean();
            AgrupaTipoPagamento = dicp["POS.AgrupaTipoPagamento"].ToBoolean();
            TentativasFechamento = dicp["POS.TentativasFechamento"];
            TermosFechamento = dicp["POS.TermosFechamento"];
            TicketPersonalizado = dicp["POS.TicketPersonalizado"].ToBoolean();
            // The OMNI integration type is an integer, stored under POS.TipoIntegracaoOMNI rather
            // than a name matching UsaOMNI.
            UsaOMNI = dicp["POS.TipoIntegracaoOMNI"].ToInt32(0);
            TipoProcessoTroca = dicp["POS.TipoProcessoTroca"].ToInt32(0);

            TrocaEmiteNFCe = dicp["POS.TrocaEmiteNFCe"].ToBoolean();
            VendaUsuarioLogado = dicp["POS.VendaUsuarioLogado"].ToBoolean();
            VendedorModal = dicp["POS.VendedorModal"].ToBoolean();
            VendedorVenda = dicp["POS.VendedorVenda"].ToBoolean();

            // Reads the VendedorVendaRetroativa row, matching what Save writes for this property.
            AlteraVendedorVendaRetroativa = dicp["POS.VendedorVendaRetroativa"].ToBoolean();

            VisualizaVendasDia = dicp["POS.VisualizaVendasDia"].ToBoolean();
            ExibeEstoqueVenda = dicp["POS.ExibeEstoqueVenda"].ToBoolean();

            UsaCredev = dicp["POS.UsaCredev"].ToBoolean();

            ExibeQtdeEstoqueVenda = dicp["POS.ExibeQtdeEstoqueVenda"].ToBoolean();
            ExibeEstoqueCor = dicp["POS.ExibeEstoqueCor"].ToBoolean();

            // The TEF debit and credit types stay text; Save fills them with "4" and "3" when the
            // edited values are null.
            TipoDebitoTef = dicp["POS.TipoDebitoTef"];
            TipoCreditoTef = dicp["POS.TipoCreditoTef"];

            // These five rows carry no POS. prefix; GetParametrosBase and Save use the same
            // unprefixed names.
            NumeroParcelasLoja = dicp["NumeroParcelasLoja"].ToInt32(0);
            URLPOS = dicp["URLPOS"];

            EnvioDiretoNFCE = dicp["EnvioDiretoNFCE"].ToBoolean();
            TerminaisAssistidos = dicp["TerminaisAssistidos"];

            HabilitaImpressaoNota = dicp["HabilitaImpressaoNota"].ToBoolean();
            // Only the exact text "F" gives false; anything else, the seeded default "false", an
            // empty value and a lowercase "f" included, gives true. UsaRefFabricante on the next
            // line follows the same rule.
            ApresentarNotasPendentes = (dicp["POS.ApresentarNotasPendentes"] == "F" ? false : true);
            UsaRefFabricante = (dicp["POS.UsaRefFabricante"] == "F" ? false : true);

            // Identifica os módulos liberados na licença para o CNPJ desta loja.
            var licenca = new XmlDocument { XmlResolver = null };
            // An empty licence leaves licenca as an empty document, so the filial list below is
            // empty and the three module flags stay false.
            if (!string.IsNullOrEmpty(License)) {
                // The text returned by the validator is loaded as XML; XmlResolver was set to null
                // on the document so loading does not fetch external resources such as DTDs.
                var xmlLicenca = DSKLicense.Validator.Decriptar(License);
                // A parse failure is caught and not rethrown, so a malformed licence never stops
                // SetConfig; the module flags then depend on whatever licenca holds.
                try {
                    licenca.LoadXml(xmlLicenca);
                } catch {
                }
            }
            // GetElementsByTagName searches the whole document, so filial elements count at any
            // depth.
            var filiais = licenca.GetElementsByTagName("filial");
            // Reset before the loop so that reloading with a licence that no longer lists a module
            // clears its flag.
            UsaSAD = false;
            UsaPOS = false;
            UsaCalvoZaPay = false;
            // The store's CNPJ is stripped of '.', '/' and '-' in SQL so it can equal the cnpj
            // text in the licence; e.g. "12.345.678/0001-90" becomes "12345678000190".
            var cnpjLoja = _manager.SqlQueryUniq($@"select 
	                                        replace(replace(replace(a.federalidentity, '.', ''), '/', ''), '-', '') as cnpj_loja
                                        from businesspartner a
                                        join object a1 on a1.id = a.id
                                        join businessunit b on b.id = a.id
                                        where a1.code = '{SqlText(CodLoja)}'");
            // Every filial whose cnpj text equals the store's value turns flags on, so several
            // matching entries add their apps together. The comparison is exact and ordinal, so
            // spaces or punctuation in the licence text prevent a match, and a filial without an
            // app child is skipped by the null checks.
            foreach (XmlNode filial in filiais) {
                if (cnpjLoja == filial["cnpj"].InnerText) {
                    var app = filial["app"]?.InnerText;
                    // Each fixed token sets one flag when it appears anywhere in the app text as a
                    // substring, so a single app value can enable all three modules.
                    if (app != null && app.Contains("949a9296")) UsaSAD = true;
                    if (app != null && app.Contains("dc4404ff")) UsaPOS = true;
                    if (app != null && app.Contains("e576d20c")) UsaCalvoZaPay = true;
                }
            }

            // Looks up the seller by the default seller code; no matching row gives an empty
            // NomeVendedor through the ?? fallback, and trailing blanks are trimmed.
            var sqlVendedor = $@"
                    select a1.name 
                        from Seller a
						    join Object a1 on a1.ID = a.ID
						where a1.Code = '{SqlText(CodVendedor)}'";
            NomeVendedor = _manager.SqlQueryUniq(sqlVendedor)?.TrimEnd() ?? string.Empty;

            // Store name, CNPJ and head-office name and code in one row; the code is quoted
            // through SqlText before it is embedded.
            var sqlLoja = $@"select 
					NomeLoja = a1.name,
					CNPJLoja = b.FederalIdentity,
					NomeMatriz = c1.name,
					CodMatriz = c1.code
					from BusinessUnit a
					    join object a1 on a1.id = a.id
					    join BusinessPartner b on b.ID = a.id
					    join object b1 on b1.id = b.id
					    left join BusinessPartner c on b.ID = b.BackofficeID
					    left join object c1 on c1.id = c.id
					where a1.Code = '{SqlText(CodLoja)}'
								";
            var tabelaLoja = _manager.SqlQuery(sqlLoja);
            // Fields change only when a row comes back; otherwise NomeLoja keeps the empty string
            // set at the start and the other three keep earlier values.
            if (tabelaLoja.HasRows) {
                NomeLoja = tabelaLoja.GetColumn("NomeLoja")?.Trim();
                CNPJLoja = tabelaLoja.GetColumn("CNPJLoja")?.Trim();
                NomeMatriz = tabelaLoja.GetColumn("NomeMatriz")?.Trim();
                CodMatriz = tabelaLoja.GetColumn("CodMatriz")?.Trim();
            }

            // Both altera_preco and altera_preco_bruto read canchangeprice, so AltPreco and
            // AltPrecoBruto always end up equal when a preset is found.
            var sqlOperacao = $@"
			    select 
				    a1.name as desc_operacao_venda,
				    a.canchangediscount as altera_desconto,
				    a.canchangeprice as altera_preco,
				    a.canchangepricetable as altera_tabela,
				    a.canchangeprice as altera_preco_bruto,
				    a.canregistercustomer as cadastra_cliente,
				    a.discountrate as desconto_operacao,
				    a.limitdiscount as limite_desconto,
				    a.itemlimitdiscount as limite_desconto_item,
				    a.managerlimitdiscount as limite_desconto_gerente,
				    a.manageritemlimitdiscount as limite_desconto_item_gerente
			    from salepreset a
			    join object a1 on a1.id = a.id
			    where a1.code = '{SqlText(CodOperacao)}'";
            var tabelaOperacao = _manager.SqlQuery(sqlOperacao);
            // With no preset matching CodOperacao, the resets at the top stand: all four Alt flags
            // false and every limit 0, while PegaCliente keeps its previous value because it is
            // not reset.
            if (tabelaOperacao.HasRows) {
                NomeOperacao = tabelaOperacao.GetColumn("Desc_operacao_venda")?.TrimEnd();
                AltDesc = tabelaOperacao.GetColumn("Altera_desconto").ToBoolean();
                AltPreco = tabelaOperacao.GetColumn("Altera_Preco").ToBoolean();
                AltTabela = tabelaOperacao.GetColumn("Altera_Tabela").ToBoolean();
                AltPrecoBruto = tabelaOperacao.GetColumn("Altera_Preco_bruto").ToBoolean();
                PegaCliente = tabelaOperacao.GetColumn("Cadastra_cliente").ToBoolean();
                DescOperacao = tabelaOperacao.GetColumn("Desconto_operacao").ToDouble(0);
                DescLimite = tabelaOperacao.GetColumn("Limite_desconto").ToDouble(0);
                DescLimiteItem = tabelaOperacao.GetColumn("Limite_Desconto_Item").ToDouble(0);
                DescLimiteGerente = tabelaOperacao.GetColumn("Limite_Desconto_Gerente").ToDouble(0);
                DescLimiteItemGerente = tabelaOperacao.GetColumn("Limite_Desconto_Item_Gerente").ToDouble(0);
            }
        }

        /// <summary>
        /// Catalogue of the parameters ValidaParam guarantees. Each key maps to three strings: the
        /// value given to a newly inserted row, the type label that is stored after a "System."
        /// prefix, and the description. Keys match ignoring case like the dictionary SetConfig
        /// builds, a repeated key in the initializer throws ArgumentException when the method runs,
        /// and a fresh dictionary is built on every call.
        /// </summary>
        private Dictionary<string, string[]> GetParametrosBase() {
            // Changing a default here affects only rows inserted afterwards; existing rows keep
            // their stored value because ValidaParam adds missing names and never updates.
            return new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase) {
                {"PDV.Licenca", new string[] {"", "String", "Parametro utilizado armazenar Licença."}},
                {"POS.UsaCrediario", new string[]{"false", "Boolean", "Parametro utilizado para uso de crediario." }},
                {"POS.BloqueiaTipoCliente", new string[] {"false", "Boolean", "Parametro que bloqueia vendas para clientes cujo o tipo não esteja determinado na operação de venda" }},
                {"POS.Filial.Codigo", new string[]{"", "String", "Parametro que mantem o valor default de loja para vendas"}},
                {"POS.OperacaoVenda.Codigo", new string[]{"", "String", "Parametro que mantem o valor default de operação de venda para vendas"}},
                {"POS.AbreCaixa", new string[] {"false", "Boolean", "Parametro utilizado para controlar a abertura e o fechamento de caixas nas vendas." }},
                {"POS.BloqueiaEstoque", new string[] {"false", "Boolean", "Parametro utilizado para bloquear as vendas que não tenham estoque - vendas em aberto." }},
                {"POS.AbreEstoque", new string[] {"true", "Boolean", "Parametro utilizado para bloquear a consulta de estoque no sistema. Quando Falso não permite o acesso." }},
                {"POS.AbateTransito", new string[] {"false", "Boolean", "Parametro utilizado utilizar quantidade de estoque sem o transito." }},
                {"POS.AbreClientes", new string[] {"true", "Boolean", "Parametro utilizado para bloquear a consulta de clientes no sistema. Quando Falso não permite o acesso." }},
                {"POS.AbreReports", new string[] {"true", "Boolean", "Parametro utilizado para bloquear o acesso as relatórios do sistema. Quando Falso não permite o acesso." }},
                {"POS.AbrePedidos", new string[] {"true", "Boolean", "Parametro utilizado para bloquear acesso módulo de pedidos. Quando Falso não permite o acesso." }},
                {"POS.AbreConsulta", new string[] {"true", "Boolean", "Parametro utilizado para bloquear as consultas de pedido no sistema. Quando Falso não permite o acesso." }},
                {"POS.AbreConfere", new string[] {"true", "Boolean", "Parametro utilizado para bloquear a conferência no sistema. Quando Falso não permite o acesso." }},
                {"POS.AbrePrecos", new string[] {"true", "Boolean", "Parametro utilizado para bloquear a consulta preços no sistema. Quando Falso não permite o acesso." }},
                {"POS.UsaCmc7", new string[] {"false", "Boolean", "Parametro utilizado para Ler dados do CMC7 com leitor de cheques." }},
                {"POS.BloqueiaReabertura", new string[] {"false", "Boolean", "Parametro utilizado para bloquear a reabertura do pedido caso o mesmo já tenha sido fechado. Será solicitado a senha de gerente para a reabertura."}},
                {"POS.Desconto100", new string[] {"false", "Boolean", "Permite desconto de 100% no pedido deixando a venda zerada." }},
                {"POS.Vendedor.Codigo", new string[] {"", "String", "Parametro que mantem o valor default de vendedor para vendas"}},                
                {"POS.PegaBoleta", new string[] {"true", "Boolean", "Parametro que informa se a numeração de pedidos será pedida ou sugerida sequencialmente."}},
                {"POS.OrdenaBancos", new string[] {"C", "String", "Parametro utilizado para respeitar o sequencial de listagem dos bancos: C para listar os cheques pelo código ou D para listar os cheques pela descrição dos bancos."}},
                {"POS.UtilizaMinimoParcelasCartao", new string[] {"false", "Boolean", "Parametro utilizado para definir se será utilizado o minimo de valor por parcela de cartão."}},
                {"POS.SequenciaCliente", new string[] {"C", "String", "Parâmetro Vinculado ao Módulo de Clientes. Determine no Campo (Valor Atual) um dos Valores para a Codificação de Seus Clientes do Varejo : C = Para Código Por CPF, R = Para Código Por RG, S = Para Código SEQUÊNCIAL "}},
                {"POS.TipoArredondamentoNFE", new string[] {"C", "String", "Parametro que define o tipo de arredondamento efetuado ao emitir notas do tipo NFE "}},
                {"POS.Fidelidade.Ativo", new string[]{"false", "Boolean", "Indica se o cliente utiliza a fidelidade." }},
                {"POS.Fidelidade.EndPointAPI", new string[]{"http://api.loyalty.example", "String", "Endereço web da API para integração com a fidelidade. Utilizado para resgate de créditos." }},
                {"POS.Fidelidade.ChaveCliente", new string[]{"", "String", "Chave de acesso ao API do Calvoza Fidelidade."}},
                {"POS.Shipay.Ativo", new string[]{"false", "Boolean", "Indica se o cliente utiliza carteira digital." }},
                {"POS.Shipay.IndicaProducao", new string[]{"false", "Boolean", "Indica se o  shipay está ativo em ambiente de produção."}},
                {"POS.Shipay.EndPointAPI", new string[]{"", "String", "Endereço web da API para integração com a Shipay.  " }},
                {"POS.Shipay.ChaveCliente", new string[]{"", "String", "Chave de acesso ao API do   Shipay."}},
                {"POS.ValeProduto.Ativo", new string[]{"false", "Boolean", "Indica se o cliente utiliza a vale produto." }},
                {"POS.ValeProduto.EndPointAPI", new string[]{"http://api-voucher.services.example/", "String", "Endereço web para API de controle de vales produtos." }},
                {"POS.ValeProduto.ChaveCliente", new string[]{"", "Boolean", "ValeProduto.ChaveCliente"}},
                {"POS.IPServidorAplicacao", new string[]{"127.0.0.1", "String", "Endereço IP do servidor onde está instalada a aplicação." }},
                {"POS.UtilizaServidorImpressao", new string[]{"true", "Boolean", "Indica se a loja utiliza um servidor centralizado para impressão de DANFEs." }},
                {"POS.AlteraFormaFaturamento", new string[]{"true", "Boolean", "Indica se permite alterar configurções de faturamento para formas de pagamento configuradas como tipo pedido." }},
                {"POS.IPServidorImpressao", new string[]{"127.0.0.1", "String", "Endereço IP do servidor de impressão quando centralizado."}},
                {"POS.NFCeSocket.Ativo", new string[]{"true", "Boolean", "Indica se o serviço de impressão é acionado via socket ou se fica requisitando notas de pendentes por temporizador." }},
                {"POS.NFCeSocket.PortaServidor", new string[]{"9060", "Single", "Porta do servidor quando utiliza socket."}},
                {"POS.Migrate.Ativo", new string[]{"true", "Boolean", "Indica se utiliza o serviço de mensageria e impressão de DANFE NFC-e da Migrate." }},
                {"POS.Migrate.ChaveCliente", new string[]{"", "String", "Chave licenciamento da loja na migrate. Somente atende a este serviço com o CNPJ contratado." }},
                {"POS.Migrate.CRT", new string[]{"3", "Single", "Indica o código do regime tributário da loja." }},
                {"POS.Migrate.ImpressaoCompleta", new string[]{"2", "Single", "Indica o tipo de impressão da DANFE entre não imprimir, impressao simplificado ou completa." }},
                {"POS.Migrate.TipoAmbiente", new string[]{"2", "Single", "Indica o tipo de ambiente da Migrate entre desenvolvimento, homologacao e produção." }},
                {"POS.Migrate.CNPJ", new string[]{"00000000000000", "String", "CNPJ da loja contratado para a Migrate."}},
                {"POS.Migrate.InscricaoEstadual", new string[]{"000000000", "String", "Inscrição estadual da loja contratada."}},
                {"POS.Migrate.NomeCompleto", new string[]{"RAZAO SOCIAL", "String", "Razão social da loja."}},
                {"POS.Migrate.NomeFantasia", new string[]{"NOME FANTASIA", "String", "Nome fantasia da loja."}},
                {"POS.Migrate.Endereco.Linha1", new string[]{"RUA", "String", "Endereço da loja."}},
                {"POS.Migrate.Endereco.Linha2", new string[]{"NUMERO", "String", "Número do endereço da loja."}},
                {"POS.Migrate.Endereco.Linha3", new string[]{"COMPLEMENTO", "String", "Complemento do endereço da loja."}},
                {"POS.Migrate.Bairro", new string[]{"BAIRRO", "String", "Bairro do endereço da loja."}},
                {"POS.Migrate.Estado.CodigoIBGE", new string[]{"00", "String", "Código do IBGE do estado da loja."}},
                {"POS.Migrate.Estado.Nome", new string[]{"SAO PAULO", "String", "Nome do estado/UF do endereço da loja."}},
                {"POS.Migrate.Estado.Sigla", new string[]{"SP", "String", "Sigla do estado/UF do endereço da loja."}},
                {"POS.Migrate.Cidade.CodigoIBGE", new string[]{"0000000", "String", "Código do IBGE do município do endereço da loja."}},
                {"POS.Migrate.Cidade.Nome", new string[]{"", "String", "Nome do município do endereço da loja."}},
                {"POS.Migrate.CEP", new string[]{"00000000", "String", "CEP do endereço da loja."}},
                {"POS.Migrate.HabilitarAuditoria", new string[]{"true", "Boolean", "Indica se ativa logs de comunicação com a Migrate."}},
                {"POS.Migrate.SAT.Ativo", new string[]{"false", "Boolean", "Indica se esta loja deve manter a contingência com SAT."}},
                {"POS.Migrate.SAT.CodigoAtivacao", new string[]{"", "String", "Código de Ativação do SAT."}},
                {"POS.Migrate.SAT.SignAC", new string[]{"", "String", "Chave de Assinatura de Aplicativo Comercial do SAT."}},
                {"POS.Migrate.SAT.cRegTribISSQN", new string[]{"", "String", "Código de Regime Especial de Tributação do ISSQN, pode ter os valores: 1 - Microempresa Municipal; 2 - Estimativa; 3 - Sociedade de Profissionais; 4 - Cooperativa; 5 - Microempresário Individual(MEI);"}},
                {"POS.Migrate.SAT.indRatISSQN", new string[]{"", "String", "S - Desconto sobre subtotal será rateado entre os itens sujeitos ao ISSQN. N - Desconto sobre subtotal não será rateado entre os itens sujeitos ao ISSQN."}},
                {"POS.Migrate.MarcaImpressora", new string[]{"0", "Single", "Indica a marca da impressora térmica automática de DANFE."}},
                {"POS.Migrate.VersaoNT", new string[]{"15002", "String", "Indica a versão da plataforma de comunicação da Migrate."}},
                {"POS.Migrate.EncontrarImpresso", new string[]{"0", "Single", "Indica como o sistema deve ser comportar para encontrar a impressora instalada na porta serial/usb."}},
                {"POS.Migrate.IDTokenSefaz", new string[]{"000001", "String", "Código da Chave de comunicação com SEFAZ."}},
                {"POS.Migrate.TokenSefaz", new string[]{"", "String", "Chave de comunicação com SEFAZ."}},
                {"POS.Migrate.UrlConsultaChave", new string[]{"", "String", "Url de consulta de chave para contingência offline."}},
                {"POS.Migrate.UrlConsultaQRcode", new string[]{"", "String", "Url de consulta de QRCode para contingência offline."}},
                {"POS.SerieNFNFCe", new string[]{"65", "String", "Serie Nf Nfce."}},
                {"POS.Migrate.ForcaOpInterEstadual", new string[]{"false", "Boolean", "Chave de comunicação com SEFAZ."}},
                {"POS.Migrate.InfoAdicional", new string[]{"", "string", "Info Adicional" }},
                {"POS.SerieNFSAT", new string[]{"59", "String", "Serie Nf SAT."}},
                {"POS.Tema", new string[]{"site", "String", "Indica o tema utilizado pelo cliente."}},
                {"POS.RequerSenhaTroca", new string[]{"true", "Boolean", "Requer autorizacao do gerente da loja para efetuar troca."}},
                {"POS.RequerSenhaSuspenderVenda", new string[]{"true", "Boolean", "Requer autorizacao do gerente da loja para suspender uma venda."}},
                {"POS.RequerSenhaCancelarVenda", new string[]{"true", "Boolean", "Requer autorizacao do gerente da loja para cancelar uma venda."}},
                {"POS.SolicitaMotivoPreDefinido", new string[]{"true", "Boolean", "Requer motivo pré definido para cancelar uma venda."}},
                {"POS.MotivoPadraoObrigatorio", new string[]{"true", "Boolean", "Motivo padrão obrigatorio quando motivo pré definido esta habilitado."}},
                {"POS.RequerSenhaFecharCaixa", new string[]{"true", "Boolean", "Requer autorizacao do gerente da loja para fechar o caixa."}},
                {"POS.NaoConverterPreVenda", new string[]{"false", "Boolean", "Não converter pré-vendas em vendas."}},
                {"POS.TrocaEmiteNFCe", new string[]{"true", "Boolean", "Define se a troca emite NFCe."}},
                {"POS.SaidaMaiorTotalCaixa", new string[]{"false", "Boolean", "Permite uma saída de caixa maior que seu total atual"}},
                {"POS.AlteraPrecoTroca", new string[]{"false", "Boolean", "Permitir alterar preço do produto de troca"}},
                {"POS.ValidaRegraLimiteParcela", new string[]{"false", "Boolean", "Define se permite utilizar regras para limite de parcelas de cartao"}},
                {"POS.AlteraVendedor", new string[]{"false", "Boolean", "Permitir alterar vendedor"}},
                {"POS.AniversarioObrigatorio", new string[]{"false", "Boolean", "Cadastro da data de aniversário obrigatório"}},
                {"POS.AplicaAcrescimo", new string[]{"false", "Boolean", "Permite aplicação de desconto"}},
                {"POS.UtilizaGTIN", new string[]{"false", "Boolean", "Obrigatorio gerar nota para encerrar saida"}},
                {"POS.ServicoUpdatePrice", new string[]{"false", "Boolean", "Serviço update preco"}},
                {"POS.NotaObrigatoriaSaida", new string[]{"false", "Boolean", "Permite utilizar GTIN"}},
                {"POS.AplicaAcrescimoItem", new string[]{"false", "Boolean", "Solicitar senha de gerente para acréscimo"}},
                {"POS.AutorizaMovimentacao", new string[]{"[]", "Boolean", "Autorização para efetuar movimentações"}},
                {"POS.BoletaObrigatoria", new string[]{"false", "Boolean", "Obrigar utilização de boleta"}},
                {"POS.BuscarNotaLocal", new string[]{"false", "Boolean", "Verificar de qual base buscará nota de troca"}},
                {"POS.CadastroCPFObrigatorio", new string[]{"true", "Boolean", "Define se cadastro de cpf do cliente é obrigatorio no POS"}},
                {"POS.MiniaturaProduto", new string[]{"true", "Boolean", "Define se miniaturas do produto aparecerão no POS"}},
                {"POS.RelatorioLinha", new string[]{"false", "Boolean", "Define se o relatorio de linhas do produto aparecerão no POS"}},
                {"POS.CancelamentoRetroativo", new string[]{"false", "Boolean", "Permitir cancelar vendas/pedidos retroativas"}},
                {"POS.UtilizaVendedorUsuario", new string[]{"false", "Boolean", "Define se o vendedor da venda deve ser obrigatoriamente o usuario logado"}},
                {"POS.ClienteOutrasFiliais", new string[]{"false", "Boolean", "Visualizar clientes de outras filiais"}},
                {"POS.ControleCego", new string[]{"false", "Boolean", "O tipo de visão controle cego"}},
                {"POS.EmiteNfeNfce", new string[]{"false", "Boolean", "Emitir NFe para pessoa jurídica"}},
                {"POS.EstoqueFiliais", new string[]{"false", "Boolean", "Permite visualizar estoques de outras filiais"}},
                {"POS.GerenteAcrescimoItem", new string[]{"false", "Boolean", "Solicitar senha de gerente para acréscimo"}},
                {"POS.LimitaParc", new string[]{"true", "Boolean", "Limitar parcelas"}},
                {"POS.GerenteVendaTerminal", new string[]{"false", "Boolean", "Gerente visualiza apenas vendas de terminal logado"}},
                {"POS.GradeEntradaSaida", new string[]{"false", "Boolean", "Não exibir grade em entradas, ou saídas"}},
                {"POS.EditaItemSaida", new string[]{"false", "Boolean", "Permite editar as quantidades de itens na saida"}},
                {"POS.ImportarPreVenda", new string[]{"false", "Boolean", "Importação de Pré-Venda"}},
                {"POS.InformarDivergencia", new string[]{"0", "Boolean", "Verificar qual mensagem exibir sobre divergencia"}},
                {"POS.LancamentoCaixaSimples", new string[]{"true", "Boolean", "Utiliza lancamento de caixa simples"}},
                {"POS.LancamentoFidelidade", new string[]{"false", "Boolean", "Criação de lançamento para créditos"}},
                {"POS.MostraConsultaEstoqueHome", new string[]{"false", "Boolean", "PERMITE ACESSO A CONSULTA DE ESTOQUE NA HOME PAGE"}},
                {"POS.MultiplosVendedores", new string[]{"false", "Boolean", "Permitir utilizar mais de um vendedor"}},
                {"POS.NaturezaTrocaNFe", new string[]{"", "Boolean", "Indique a natureza padrão para venda de PJ"}},
                {"POS.NaturezaVendaNFe", new string[]{"", "Boolean", "Indique a natureza padrão para troca de PJ"}},
                {"POS.NovoClienteCEPObrigatorio", new string[]{"false", "Boolean", "Busca de CEP no cadastro rápido de cliente no POS"}},
                {"POS.OperacaoPorFilial", new string[]{"false", "Boolean", "Emitir NFe para pessoa jurídica"}},
                {"POS.BloqueiaPedidoRetroativo", new string[]{"false", "Boolean", "Bloqueia Pedidos Retroativos"}},
                {"POS.SubtraiBaseIBSCBS", new string[]{"false", "Boolean", "Subtrai ICMS, PIS e COFINS da base de cálculo do IBS/CBS"}},
                {"POS.DescontoNoItem", new string[]{"true", "Boolean", "Permite desconto máximo do item em sua respectiva tabela de preços"}},
                {"POS.TipoDescontoOperacao", new string[]{"M", "String", "Define qual desconto utilizar na operação de venda."}},
                {"POS.ImprimeTroca", new string[]{"0", "Boolean", "Define se imprime ou nao slip para uso em caso de troca."}},
                {"POS.ItemReserva", new string[]{"2", "Boolean", "DEFINE SE OPÇÃO DE GUARDAR ITENS PARA RESERVA FICARA HABILITADA"}},
                {"POS.LimitaDiasConsignacao", new string[]{"30", "String", "Define quantos dias esperar após o vencimento de uma consignação."}},
                {"POS.PreVenda", new string[]{"false", "Boolean", "USA PRE_VENDA"}},
                {"POS.PrioridadeSAT", new string[]{"false", "Boolean", "Define se notas serao enviadas diretamente para o sat"}},
                {"POS.StatusImagemCover", new string[]{"false", "Boolean", "POS.StatusImagemCover"}},
                {"POS.HabilitaLogo", new string[]{"false", "Boolean", "POS.HabilitaLogo"}},
                {"POS.HabilitaPosicaoLogo", new string[]{"false", "Boolean", "POS.HabilitaPosicaoLogo"}},
                {"POS.PosicaoLogo", new string[]{"b2", "String", "POS.PosicaoLogo"}},
                {"POS.Licenca", new string[]{"", "String", "POS.Licenca"}},
                {"POS.BuscaClienteMarca", new string[]{"false", "Boolean", "Define se deve ser realizada busca e cadastro de cliente diretamente na marca"}},
                {"POS.NFETrocaPorItem", new string[]{"false", "Boolean", "Define se deve se emite ou não nota fiscal de troca por item!"}},
                {"POS.ModeloSAT", new string[]{"false", "Boolean", "Define modelo de sat"}},
                {"POS.ChaveEntradaObrigatoria", new string[]{"false", "Boolean", "Define obrigatoriedade de digitação da chave da nota para entradas!"}},
                {"POS.TransferenciaPorRedeLoja", new string[]{"false", "Boolean", "Define se filtra rede de loja ao buscar transito ou destino de transferencia!"}},
                {"POS.CancelaTEFIndividual", new string[]{"false", "Boolean", "Define se permite cancelar tef individualmente sem iniciar cancelamento da venda"}},
                {"POS.UtilizaPrecoPorFilial", new string[]{"false", "Boolean", "Define se utiliza preço por filial"}},
                {"POS.UtilizaPrecoLiquido", new string[]{"false", "Boolean", "DEFINE DE QUAL COLUNA O DSK PEGARA O PREÇO"}},
                {"POS.ProdutoTransf", new string[]{"false", "Boolean", "Não trazer produtos nas transferências"}},
                {"POS.SefazDadosCartaoUF", new string[]{"", "Boolean", "Informa as UFs cujo os dados do cartão serão enviados a SEFAZ"}},
                {"POS.SefazCNPJContabil", new string[]{"", "String", "Informa o CNPJ do escritório de contabilidade a ser enviado no XML da Migrate" }},
                {"POS.SefazCPFContabil", new string[]{"", "String", "Informa o CPF do responsável de contabilidade a ser enviado no XML da Migrate"}},
                {"POS.DescontoItemTroca", new string[]{"false", "Boolean", "Permite atribuir desconto a um item de troca"}},
                {"POS.NotificarCadIncompleto", new string[]{"false", "Boolean", "Informar o usuário quando o cadastro do cliente estiver imcompleto"}},
                {"POS.SerieNFETroca", new string[]{"55", "String", "Serie Nf usada em notas de troca"}},
                {"POS.SeriePj", new string[]{"", "Boolean", "Indique a série padrão para venda de PJ"}},
                {"POS.SlipTrocaCustom", new string[]{"false", "Boolean", "Habilita impressão do slip de troca"}},
                {"POS.SlipTrocaMsg", new string[]{"0", "Boolean", "Mensagem regra impressa no slip de troca"}},
                {"POS.SlipTrocaPrevenda", new string[]{"false", "Boolean", "Indique se imprime o Slip na pré-venda "}},
                {"POS.TabelaSat", new string[]{"false", "Boolean", "Utilizar tabelas específicas SAT"}},
                {"POS.AlterarVencimento", new string[]{"true", "Boolean", "Permitir alterar data de vencimento das parcelas na venda."}},
                {"POS.ObrigaCelularFidelidade", new string[]{"", "String", "Quando o cliente participar do programa fidelidade, obrigatório informar o celular e data de aniversário."}},
                {"POS.DataResumoDeCaixa", new string[]{"False", "Boolean", "Permitir filtrar data retroativa para relatório Resumo de Caixa."}},
                {"POS.AgrupaTipoPagamento", new string[]{"False", "Boolean", "Agrupar por tipo de pagamento na impressão das notas fiscais."}},
                {"POS.TEF.Ativo", new string[]{"false", "Boolean", "Habilita TEF no processo de pagamento"}},
                {"POS.TempoLimiteImpressaoNFCE", new string[]{"", "Boolean", "Define Tempo limite de impressão de Notas em minutos, deixar vazio para tempo ilimitado"}},
                {"POS.InicioReformaTributaria", new string[]{"2026-01-05T03:00:00.000Z", "String", "Define data inicio reforma tributaria"}},
                {"POS.TentativasFechamento", new string[]{"0", "Boolean", "Verificar o número de tentativas de fechamento"}},
                {"POS.TerminalCorrente", new string[]{"", "Boolean", "Terminal configurado"}},
                {"POS.TerminalUnico", new string[]{"false", "Boolean", "Utilizar apenas um terminal"}},
                {"POS.TerminalVenda", new string[]{"false", "Boolean", "Usuário visualiza apenas as vendas do terminal"}},
                {"POS.TermosFechamento", new string[]{"0", "Boolean", "Registra termos para fechamento"}},
                {"POS.TicketPersonalizado", new string[]{"false", "Boolean", "Não utilizar sequencial do ticket"}},
                {"POS.TipoIntegracaoOMNI", new string[]{"0", "Boolean", "PERMITE ACESSO AO MODULO DE OMNI, 0 - Desabilitado, 1 - Compasso, 2 - VTEX" }},
                {"POS.TipoProcessoTroca", new string[]{"0", "String", ""}},
                {"POS.ExibeEstoqueVenda", new string[]{"F", "Boolean", "Exibe estoque na validação do produto"}},
                {"POS.UsaCredev", new string[]{"F", "Boolean", "Habilita credev"}},
                {"POS.ExibeQtdeEstoqueVenda", new string[]{"true", "Boolean", "Exibe a quantidade estoque disponível"}},
                {"POS.ExibeEstoqueCor", new string[]{"false", "Boolean", "Exibe apenas se está disponível"}},
                {"POS.TEF.ConfigParametrosTEF", new string[]{"F", "Boolean", "Configurar parâmetros do TEF"}},
                {"POS.TrocaAniversarioCliente", new string[]{"false", "Boolean", "Permitir alteração da data de aniversário"}},
                {"POS.UtilizaMotorPromocao", new string[]{"false", "Boolean", "Permite a utilização do Motor de Promocao no POS"}},
                {"POS.MotorDescontoOffLine", new string[]{"false", "Boolean", "Permite a utilização do Motor de Promocao no POS modo offline"}},
                {"POS.MotorPromocao.EndPointAPI", new string[]{"http://api-promotions.services.example/","String", "Endereço web para API do motor de desconto. Os descontos são aplicados por esta API."}},
                {"POS.VendaUsuarioLogado", new string[]{"false", "Boolean", "Pré-venda só ocorre com usuario logado"}},
                {"POS.VendedorModal", new string[]{"false", "Boolean", "Escolher vendedor com modal"}},
                {"POS.VendedorVenda", new string[]{"false", "Boolean", "Vendedor visualiza apenas suas vendas"}},
                {"POS.VendedorVendaRetroativa", new string[]{"false", "Boolean", "Permitir alterar vendedor de vendas retroativas"}},
                {"POS.VisualizaVendasDia", new string[]{"false", "Boolean", "Visualização de vendas do dia "}},
                {"POS.RestricoesPerfilUsuario", new string[]{"false", "Boolean", "Habilita restriçao de perfil por usuário"}},
                {"POS.DocAutoObrigatorio", new string[]{"true", "Boolean", "Campos DOC e Autorização do cartão obrigatórios"}},
                {"POS.TrazerCpfCliente", new string[]{"false", "Boolean", "Trazer o CPF do cliente por padrão."}},
                {"POS.PermiteImpressaoNFEVenda", new string[]{"false", "Boolean", "Permite imprimir nfe e nfe referenciada"}},
                {"POS.PermiteVendaSemCliente", new string[]{"false", "Boolean", "Permitir realizar venda sem cliente."}},
                {"POS.MostraRelVendedor", new string[]{"false", "Boolean", "Mostrar relatorios de vendedor em terminal de pre venda."}},
                {"POS.AdministradoraDePara", new string[]{"", "String", "VISA ELECTRON:05, VISA CREDITO:03, MASTERCARD:04, MAESTROCP:06, VISA:03"}},
                {"POS.OperacaoVendaOmni", new string[]{"", "String", "Operação de venda dos pedidos OMNI"}},
                {"POS.IndicaMulParaDePara", new string[]{"false", "Boolean", "Complexa Verificação de administradora"}},
                {"POS.ObrigaAdministradoraTEF", new string[]{"true", "Boolean", "Define se obriga associar uma administradora de cartão no processo de pagamento por TEF caso o retorno seja desconhecido."}},
                {"POS.PrazoDiasCartaCorrecao", new string[]{"0", "Single", "Especifica o prazo de dias para emissão da carta de correção em relação a data de emissão da NF-e."}},
                {"POS.TipoDebitoTef", new string[]{"4", "Int", "Tipo de pagamento padrão de débito no TEF."}},
                {"POS.TipoCreditoTef", new string[]{"3", "Int", "Tipo de pagamento padrão de crédito no TEF."}},
                {"POS.ClientePadrao", new string[]{"false", "Boolean", "Indica se sugere um cliente ao abrir a venda."}},
                {"POS.ClientePadraoCodigo", new string[]{"", "String", "Código do cliente de sugestão ao abrir a venda."}},
                {"POS.ClientePadraoNome", new string[]{"", "String", "Nome do cliente de sugestão ao abrir a venda."}},
                {"POS.UsaPincode", new string[]{"false", "Boolean", "Define se usa pin code"}},
                {"POS.ValorTrocaOperacaoVenda", new string[]{"0", "Decimal", "Define valor para realizar troca de operacao de venda"}},
                {"POS.TipoValorTrocaOP", new string[]{"0", "Int", "define se ira trocar operacao de venda por valor e quantidade"}},
                {"POS.TipoConfigTerminal", new string[]{"0", "Int", "define tipo de configuracao de terminal"}},
                {"POS.OperacaoVendaSubstituta", new string[]{"", "String", "Codigo de operacao de venda substituta caso valor estipulado seja atingido"}},
                {"POS.AdmCartaoPIX", new string[] {"", "String", "Adm Cartão para pagamentos pix"}},
                {"POS.ApresentarNotasPendentes", new string[]{"false","Boolean","Apresentar ao usuário as notas pendentes de envio"}},
                {"POS.UsaRefFabricante", new string[]{"false","Boolean","Pesquisa produtos por referencia do fabricante"}},
                {"NumeroParcelasLoja", new string[]{"false","Boolean","Apresentar ao usuário as notas pendentes de envio"}},
                {"URLPOS", new string[]{"false","Boolean","Apresentar ao usuário as notas pendentes de envio"}},
                {"EnvioDiretoNFCE", new string[]{"false","Boolean","Realiza envio de nfce diretamente pelo sistema sem uso do tray service"}},
                {"TerminaisAssistidos", new string[]{"false","Boolean","Apresentar ao usuário as notas pendentes de envio"}},
                {"HabilitaImpressaoNota", new string[]{"false","Boolean","Apresentar ao usuário as notas pendentes de envio"}}
            };
        }

        /// <summary>
        /// Empty; the Manager constructor still calls it before ValidaParam.
        /// </summary>
        private void ValidProcedures() {
        }
        /// <summary>
        /// Valida e inclui novos parâmetros ao banco de dados.
        /// </summary> 
        public void ValidaParam() {
            // Everything runs inside one try whose empty catch discards any failure, the exception
            // thrown for a missing parameter table included, so the constructor always goes on to
            // SetConfig.
            try {
                // Sets the language of the session the statement runs in, which controls how SQL
                // Server parses date strings and names months.
                _manager.SqlExecute("set language us_english");

                // No table named parameter in sys.tables means the database is not of the expected
                // kind, so the method stops before creating anything.
                if (_manager.SqlQueryUniq("select count(0) from sys.tables where name = 'parameter'").ToInt32(0) == 0)
                    throw new DataAccessLayerException(@"Parece que a base de dados selecionada não é uma base nativa do JalriRen. Verifique se a conexão está apontando para o banco de dados correto e tente novamente.");

                // Creates the database-level (class 0) extended property POS.Licenca with an empty
                // value when it does not exist yet, so GetExtendedProperty and the update branch
                // of SetExtendedProperty find it.
                var sqlPropertRefresh = @"if(not exists(select null from sys.extended_properties where name = 'POS.Licenca' and class = 0)) 
                        exec sp_addextendedproperty @name = 'POS.Licenca', @value = ''
                    ";
                _manager.SqlExecute(sqlPropertRefresh);

                // The catalogue is built once here and indexed by name inside the loop.
                Dictionary<string, string[]> passPts = GetParametrosBase();

                var tableControl = _manager.SqlQuery("select [Name] from [Parameter]");

                if (tableControl == null && tableControl.DataTable == null)
                    throw new DataAccessLayerException("Não foi possível verificar os parâmetros na base da dados.");

                // Stored names lowercased for comparison; a null name stays null in the list.
                var persistido = tableControl.DataTable.Select().ToList().Select(item => item["Name"]?.ToString()?.ToLower()).ToList();


                // Catalogue names whose lowercase form is not stored yet; e.g. a stored
                // "pos.abrecaixa" counts as present for "POS.AbreCaixa", so that name is not
                // inserted again.
                var params1 = passPts.Keys.Where(a => !persistido.Contains(a.ToLower())).ToList();
                // One batch per missing name; the type column receives "System." plus the
                // catalogue label, e.g. "System.Boolean", and the value column receives the
                // catalogue default.
                foreach (var param in params1) {
                    var _param = param;
                    var tipoRela = passPts[param][0];
                    var tipo = "System." + passPts[param][1];
                    var desc = passPts[param][2];

                    // The SQL repeats the existence check so a row added since the names were read
                    // is not inserted twice. The new code is the highest code plus one,
                    // left-padded to six characters: with a highest code of 000041 the new one is
                    // 000042. On an empty table max gives NULL, so @code is NULL. Created and
                    // modified stamps use GETDATE() and a fixed user id.
                    var cmdSql = $@"
						if(not exists(select null from parameter where name = '{_param}'))
						begin
							declare @code varchar(6)
							select @code = right('000000' + convert(varchar, max(code) + 1), 6) from parameter

							insert into parameter
								(id, code, name, description, systemtype, value, createdbyid, createdon, modifiedbyid, modifiedon)
						    select
							    newid(), @code, '{_param}', '{desc}', '{tipo}', '{tipoRela}', '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A', GETDATE(), '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A', GETDATE()
						end";
                    _manager.SqlExecute(cmdSql);
                }
            } catch {
            }
        }

        /// <summary>
        /// Returns the raw Value of one parameter. For the default seller, store and sale-operation
        /// names it also refreshes the fields SetConfig derives from them, using the value just
        /// read rather than the one loaded earlier. Other names have no side effect. The SQL name
        /// match follows the column's collation, while the three special cases are chosen by C#
        /// string equality.
        /// </summary>
        public string GetSqlParam(string strParam) {
            var cmdSql = $"select Value from Parameter a where Name = '{SqlText(strParam)}'";
            var strValue = _manager.SqlQueryUniq(cmdSql);

            // C# == is case-sensitive, so asking for "pos.vendedor.codigo" still returns the value
            // but refreshes nothing.
            if (strParam == "POS.Vendedor.Codigo") {
                string sql = $@"select a1.name from Seller a
											join Object a1 on a1.ID = a.ID
											where a1.Code = '{SqlText(strValue)}'";
                NomeVendedor = _manager.SqlQueryUniq(sql)?.TrimEnd() ?? string.Empty;
            }

            // Same store query as SetConfig; the four fields change only when a row comes back.
            if (strParam == "POS.Filial.Codigo") {
                var sqlLoja = $@"select 
								NomeLoja = a1.name,
								CNPJLoja = b.FederalIdentity,
								NomeMatriz = c1.name,
								CodMatriz = c1.code
								from BusinessUnit a
								join object a1 on a1.id = a.id
								join BusinessPartner b on b.ID = a.id
								join object b1 on b1.id = b.id
								left
								join BusinessPartner c on b.ID = b.BackofficeID
								left
								join object c1 on c1.id = c.id
								where a1.Code = '{SqlText(strValue)}'
								";
                var tabelaLoja = _manager.SqlQuery(sqlLoja);
                if (tabelaLoja.HasRows) {
                    NomeLoja = tabelaLoja.GetColumn("NomeLoja")?.Trim();
                    CNPJLoja = tabelaLoja.GetColumn("CNPJLoja")?.Trim();
                    NomeMatriz = tabelaLoja.GetColumn("NomeMatriz")?.Trim();
                    CodMatriz = tabelaLoja.GetColumn("CodMatriz")?.Trim();
                }
            }

            // Same preset query as SetConfig but without the resets, so a code with no preset
            // leaves the previous permissions and limits in place.
            if (strParam == "POS.OperacaoVenda.Codigo") {
                var sqlOperacao = $@"
					select 
						a1.name as desc_operacao_venda,
						a.canchangediscount as altera_desconto,
						a.canchangeprice as altera_preco,
						a.canchangepricetable as altera_tabela,
						a.canchangeprice as altera_preco_bruto,
						a.canregistercustomer as cadastra_cliente,
						a.discountrate as desconto_operacao,
						a.limitdiscount as limite_desconto,
						a.itemlimitdiscount as limite_desconto_item,
						a.managerlimitdiscount as limite_desconto_gerente,
						a.manageritemlimitdiscount as limite_desconto_item_gerente
					from salepreset a
					join object a1 on a1.id = a.id
					where a1.code = '{SqlText(strValue)}'";
                var tabelaOperacao = _manager.SqlQuery(sqlOperacao);
                if (tabelaOperacao.HasRows) {
                    NomeOperacao = tabelaOperacao.GetColumn("Desc_operacao_venda")?.TrimEnd();
                    AltDesc = tabelaOperacao.GetColumn("Altera_desconto").ToBoolean();
                    AltPreco = tabelaOperacao.GetColumn("Altera_Preco").ToBoolean();
                    AltTabela = tabelaOperacao.GetColumn("Altera_Tabela").ToBoolean();
                    AltPrecoBruto = tabelaOperacao.GetColumn("Altera_Preco_bruto").ToBoolean();
                    PegaCliente = tabelaOperacao.GetColumn("Cadastra_cliente").ToBoolean();
                    DescOperacao = tabelaOperacao.GetColumn("Desconto_operacao").ToDouble(0);
                    DescLimite = tabelaOperacao.GetColumn("Limite_desconto").ToDouble(0);
                    DescLimiteItem = tabelaOperacao.GetColumn("Limite_Desconto_Item").ToDouble(0);
                    DescLimiteGerente = tabelaOperacao.GetColumn("Limite_Desconto_Gerente").ToDouble(0);
                    DescLimiteItemGerente = tabelaOperacao.GetColumn("Limite_Desconto_Item_Gerente").ToDouble(0);
                }
            }
            return strValue;
        }

        /// <summary>
        /// Reads a database-level (class 0) extended property and converts its value to
        /// varchar(4096); the name is quoted through SqlText.
        /// </summary>
        public string GetExtendedProperty(string nome) {
            string strExtendedProperty = $"select convert(varchar(4096), value) from sys.extended_properties where name = '{SqlText(nome)}' and class = 0";
            return _manager.SqlQueryUniq(strExtendedProperty);
        }

        /// <summary>
        /// Updates the database-level extended property when it exists and adds it otherwise, then
        /// copies valor into the License of the manager's Config, so that object sees the new text
        /// without a reload. A null valor is written to the property as an empty string, because
        /// SqlText returns null and interpolation prints null as nothing, while License becomes
        /// null.
        /// </summary>
        public void SetExtendedProperty(string nome, object valor) {
            var sqlProper = $@"  IF(EXISTS(SELECT null FROM sys.extended_properties WHERE name = '{SqlText(nome)}' and class = 0)) 
                        EXEC sp_updateextendedproperty @name = '{SqlText(nome)}', @value = '{SqlText(valor)}' 
                    ELSE 
                        EXEC sp_addextendedproperty @name = '{SqlText(nome)}', @value = '{SqlText(valor)}'";

            _manager.SqlQueryUniq(sqlProper);

            _manager.Config.License = valor?.ToString();
        }

        public void ChangeParam(string strParam, string strValue) {
            // An empty name returns at once; a null name is not equal to string.Empty and passes
            // this check.
            if (strParam == string.Empty) return;

            try
            {
                var cmdSql = $@"
					update a set Value = '{strValue}', modifiedon = getdate() from Parameter a where a.Name = '{strParam}'
					if(@@rowcount = 0)
					begin
						declare @code varchar(6)
						select @code = right('000000' + convert(varchar, max(code) + 1), 6) from parameter

						insert into parameter
							(id, code, name, description, systemtype, value, createdbyid, createdon, modifiedbyid, modifiedon)
						values
							(newid(), @code, '{strParam}', '{strParam}', '', '{strValue}', '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A', GETDATE(), '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A', GETDATE())
					end";
            }
            catch
            {
            }
        }

        #region Tabela de Preco
        /// <summary>
        /// Finds the price table that the sale preset CodOperacao points to through pricetableid.
        /// With no match the returned TabelaPreco keeps its Codigo and Nome as constructed, which
        /// CheckConfig reports. Both fields are right-trimmed.
        /// </summary>
        private entities.TabelaPreco GetTabPreco() {
            var result = new entities.TabelaPreco();
            var cmdSql = $@"select 
						b1.code as codigo_tab_preco,
						b1.name as tabela
					from salepreset a
					join object a1 on a1.id = a.id
					join pricetable b on b.id = a.pricetableid
					join object b1 on b1.id = b.id
					where a1.code = '{SqlText(CodOperacao)}'";
            var tabela = _manager.SqlQuery(cmdSql);
            if (tabela.HasRows) {
                result.Codigo = tabela.GetColumn("CODIGO_TAB_PRECO")?.ToString()?.TrimEnd();
                result.Nome = tabela.GetColumn("TABELA")?.ToString()?.TrimEnd();
            }
            return result;
        }

        /// <summary>
        /// Finds the price table whose object ID equals the Value of the parameter row with a fixed
        /// id; a missing row or table leaves the result as constructed. Unlike GetTabPreco it does
        /// not depend on CodOperacao.
        /// </summary>
        private entities.TabelaPreco GetTabCusto() {
            var result = new entities.TabelaPreco();
            var cmdSql = $@"
                    select 
						b1.code as codigo_tab_preco,
						b1.name as tabela
					from
					 pricetable b 
					join object b1 on b1.id = b.id
					where b1.ID = (select [Value] from Parameter where id = '8C48B7F1-F6A2-4FDF-9D12-CE54B20EBE35')";
            var tabela = _manager.SqlQuery(cmdSql);
            if (tabela.HasRows) {
                result.Codigo = tabela.GetColumn("CODIGO_TAB_PRECO")?.ToString()?.TrimEnd();
                result.Nome = tabela.GetColumn("TABELA")?.ToString()?.TrimEnd();
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Checks the mandatory defaults in order and throws DataAccessLayerException for the first
        /// one missing: user, sale operation, that operation's price table, seller, store. It
        /// dereferences TabPreco, so SetConfig must have run first; on an instance from the
        /// parameterless constructor the null UserId throws before TabPreco is touched.
        /// </summary>
        public void CheckConfig() {
            if (string.IsNullOrWhiteSpace(UserId))
                throw new DataAccessLayerException("Não foi possível encontrar o usuário.");
            if (string.IsNullOrWhiteSpace(CodOperacao))
                throw new DataAccessLayerException("A operação de vendas padrão não ainda não foi configurada.");
            if (string.IsNullOrWhiteSpace(TabPreco.Codigo))
                throw new DataAccessLayerException($"A tabela de preços padrão da operação de vendas '{CodOperacao}' ainda não foi configurada.");
            if (string.IsNullOrWhiteSpace(CodVendedor))
                throw new DataAccessLayerException($"O vendedor padrão para vendas desta loja ainda não foi configurado.");
            if (string.IsNullOrWhiteSpace(CodLoja))
                throw new DataAccessLayerException($"O código da loja ainda não foi definido para esta loja.");
        }

        /// <summary>
        /// Writes only the settings whose value in item differs from persisted, one UPDATE per
        /// change through SaveParametro, so unchanged settings issue no SQL. Most string
        /// comparisons fold null into an empty string, so changing null to "" writes nothing.
        /// Several properties map to differently named rows, e.g. UsaOMNI to POS.TipoIntegracaoOMNI
        /// and RequerAutorizacaoTroca to POS.RequerSenhaTroca. Nested objects such as Filial and
        /// OperacaoVenda are dereferenced on both arguments, so both must carry them.
        /// </summary>
        public void Save(entities.Config item, entities.Config persisted) {
            // Fills null TEF payment types on item itself with "3" and "4", the seeded defaults,
            // before comparing; an empty string is left as it is.
            item.TipoCreditoTef ??= 3.ToString();
            item.TipoDebitoTef ??= 4.ToString();
            // Saving a new store, operation or seller code only changes the parameter row; this
            // instance's derived names, price table and limits change on the next SetConfig or
            // GetSqlParam call.
            if ((item.Filial.Codigo ?? string.Empty) != (persisted.Filial.Codigo ?? string.Empty)) SaveParametro("POS.Filial.Codigo", item.Filial.Codigo);
            if ((item.OperacaoVenda.Codigo ?? string.Empty) != (persisted.OperacaoVenda.Codigo ?? string.Empty)) SaveParametro("POS.OperacaoVenda.Codigo", item.OperacaoVenda.Codigo);
            if ((item.Vendedor.Codigo ?? string.Empty) != (persisted.Vendedor.Codigo ?? string.Empty)) SaveParametro("POS.Vendedor.Codigo", item.Vendedor.Codigo);
            // Booleans reach SaveParametro boxed and are written through ToString, so true is
            // stored as "True".
            if (item.PegaBoleta != persisted.PegaBoleta) SaveParametro("POS.PegaBoleta", item.PegaBoleta);
            if (item.AbreEstoque != persisted.AbreEstoque) SaveParametro("POS.AbreEstoque", item.AbreEstoque);
            if (item.AbreClientes != persisted.AbreClientes) SaveParametro("POS.AbreClientes", item.AbreClientes);
            if (item.AbreReports != persisted.AbreReports) SaveParametro("POS.AbreReports", item.AbreReports);
            if (item.AbrePedidos != persisted.AbrePedidos) SaveParametro("POS.AbrePedidos", item.AbrePedidos);
            if (item.AbreConsulta != persisted.AbreConsulta) SaveParametro("POS.AbreConsulta", item.AbreConsulta);
            if (item.AbreConfere != persisted.AbreConfere) SaveParametro("POS.AbreConfere", item.AbreConfere);
            if (item.AbrePrecos != persisted.AbrePrecos) SaveParametro("POS.AbrePrecos", item.AbrePrecos);
            if (item.StatusImagemCover != persisted.StatusImagemCover) SaveParametro("POS.StatusImagemCover", item.StatusImagemCover);
            if (item.HabilitaLogo != persisted.HabilitaLogo) SaveParametro("POS.HabilitaLogo", item.HabilitaLogo);
            if (item.HabilitaPosicaoLogo != persisted.HabilitaPosicaoLogo) SaveParametro("POS.HabilitaPosicaoLogo", item.HabilitaPosicaoLogo);
            // Compared without folding null into empty, so null against "" counts as a change and
            // writes an empty string.
            if (item.PosicaoLogo != persisted.PosicaoLogo) SaveParametro("POS.PosicaoLogo", item.PosicaoLogo);
            if (item.AbreCaixa != persisted.AbreCaixa) SaveParametro("POS.AbreCaixa", item.AbreCaixa);
            if (item.BloqueiaEstoque != persisted.BloqueiaEstoque) SaveParametro("POS.BloqueiaEstoque", item.BloqueiaEstoque);
            if (item.AbateTransito != persisted.AbateTransito) SaveParametro("POS.AbateTransito", item.AbateTransito);
            if (item.PreVenda != persisted.PreVenda) SaveParametro("POS.PreVenda", item.PreVenda);
            if (item.UsaCmc7 != persisted.UsaCmc7) SaveParametro("POS.UsaCmc7", item.UsaCmc7);
            if (item.Desconto100 != persisted.Desconto100) SaveParametro("POS.Desconto100", item.Desconto100);
            if ((item.SequenciaCliente ?? string.Empty) != (persisted.SequenciaCliente ?? string.Empty)) SaveParametro("POS.SequenciaCliente", item.SequenciaCliente);
            // The integer is written through ToString, e.g. 2 is stored as "2".
            if (item.TipoArredondamentoNFE != persisted.TipoArredondamentoNFE) SaveParametro("POS.TipoArredondamentoNFE", item.TipoArredondamentoNFE);
            if (item.BloqueiaTipoCliente != persisted.BloqueiaTipoCliente) SaveParametro("POS.BloqueiaTipoCliente", item.BloqueiaTipoCliente);
            if ((item.OrdenaBancos ?? string.Empty) != (persisted.OrdenaBancos ?? string.Empty)) SaveParametro("POS.OrdenaBancos", item.OrdenaBancos);
            if (item.UtilizaMinimoParcelasCartao != persisted.UtilizaMinimoParcelasCartao) SaveParametro("POS.UtilizaMinimoParcelasCartao", item.UtilizaMinimoParcelasCartao);
            if (item.BloqueiaReabertura != persisted.BloqueiaReabertura) SaveParametro("POS.BloqueiaReabertura", item.BloqueiaReabertura);
            if (item.UsaCrediario != persisted.UsaCrediario) SaveParametro("POS.UsaCrediario", item.UsaCrediario);
            if (item.BloqueiaPedidoRetroativo != persisted.BloqueiaPedidoRetroativo) SaveParametro("POS.BloqueiaPedidoRetroativo", item.BloqueiaPedidoRetroativo);
            if (item.SubtraiBaseIBSCBS != persisted.SubtraiBaseIBSCBS) SaveParametro("POS.SubtraiBaseIBSCBS", item.SubtraiBaseIBSCBS);
            if (item.BuscaClienteMarca != persisted.BuscaClienteMarca) SaveParametro("POS.BuscaClienteMarca", item.BuscaClienteMarca);
            if (item.NFETrocaPorItem != persisted.NFETrocaPorItem) SaveParametro("POS.NFETrocaPorItem", item.NFETrocaPorItem);
            if (item.ModeloSAT != persisted.ModeloSAT) SaveParametro("POS.ModeloSAT", item.ModeloSAT);
            if (item.ChaveEntradaObrigatoria != persisted.ChaveEntradaObrigatoria) SaveParametro("POS.ChaveEntradaObrigatoria", item.ChaveEntradaObrigatoria);
            if (item.TransferenciaPorRedeLoja != persisted.TransferenciaPorRedeLoja) SaveParametro("POS.TransferenciaPorRedeLoja", item.TransferenciaPorRedeLoja);
            if (item.CancelaTEFIndividual != persisted.CancelaTEFIndividual) SaveParametro("POS.CancelaTEFIndividual", item.CancelaTEFIndividual);
            if (item.UtilizaPrecoPorFilial != persisted.UtilizaPrecoPorFilial) SaveParametro("POS.UtilizaPrecoPorFilial", item.UtilizaPrecoPorFilial);
            if (item.DescontoNoItem != persisted.DescontoNoItem) SaveParametro("POS.DescontoNoItem", item.DescontoNoItem);
            if (item.UtilizaPrecoLiquido != persisted.UtilizaPrecoLiquido) SaveParametro("POS.UtilizaPrecoLiquido", item.UtilizaPrecoLiquido);
            if ((item.TipoDescontoOperacao ?? string.Empty) != (persisted.TipoDescontoOperacao ?? string.Empty)) SaveParametro("POS.TipoDescontoOperacao", item.TipoDescontoOperacao);
            // Writes to POS.LimitaDiasConsignacao, the same spelling SetConfig reads.
            if ((item.LimiteDiasConsignacao ?? string.Empty) != (persisted.LimiteDiasConsignacao ?? string.Empty)) SaveParametro("POS.LimitaDiasConsignacao", item.LimiteDiasConsignacao);
            if (item.Fidelidade.Ativo != persisted.Fidelidade.Ativo) SaveParametro("POS.Fidelidade.Ativo", item.Fidelidade.Ativo);
            if ((item.Fidelidade.ChaveCliente ?? string.Empty) != (persisted.Fidelidade.ChaveCliente ?? string.Empty)) SaveParametro("POS.Fidelidade.ChaveCliente", item.Fidelidade.ChaveCliente);
            if (item.Shipay.Ativo != persisted.Shipay.Ativo) SaveParametro("POS.Shipay.Ativo", item.Shipay.Ativo);
            if (item.Shipay.IndicaProducao != persisted.Shipay.IndicaProducao) SaveParametro("POS.Shipay.IndicaProducao", item.Shipay.IndicaProducao);
            if (item.Shipay.ChaveCliente != persisted.Shipay.ChaveCliente) SaveParametro("POS.Shipay.ChaveCliente", item.Shipay.ChaveCliente);
            if ((item.Shipay.EndPointAPI ?? string.Empty) != (persisted.Shipay.EndPointAPI ?? string.Empty)) SaveParametro("POS.Shipay.EndPointAPI", item.Shipay.EndPointAPI);
            if (item.ValeProduto.Ativo != persisted.ValeProduto.Ativo) SaveParametro("POS.ValeProduto.Ativo", item.ValeProduto.Ativo);
            if ((item.ValeProduto.ChaveCliente ?? string.Empty) != (persisted.ValeProduto.ChaveCliente ?? string.Empty)) SaveParametro("POS.ValeProduto.ChaveCliente", item.ValeProduto.ChaveCliente);
            if ((item.IPServidorAplicacao ?? string.Empty) != (persisted.IPServidorAplicacao ?? string.Empty)) SaveParametro("POS.IPServidorAplicacao", item.IPServidorAplicacao);
            if ((item.IPServidorImpressao ?? string.Empty) != (persisted.IPServidorImpressao ?? string.Empty)) SaveParametro("POS.IPServidorImpressao", item.IPServidorImpressao);
            if (item.NFCeSocket.Ativo != persisted.NFCeSocket.Ativo) SaveParametro("POS.NFCeSocket.Ativo", item.NFCeSocket.Ativo);
            // The port goes in as an integer and is written in its ToString form.
            if (item.NFCeSocket.PortaServidor != persisted.NFCeSocket.PortaServidor) SaveParametro("POS.NFCeSocket.PortaServidor", item.NFCeSocket.PortaServidor);

            if ((item.Migrate.ChaveCliente ?? string.Empty) != (persisted.Migrate.ChaveCliente ?? string.Empty)) SaveParametro("POS.Migrate.ChaveCliente", item.Migrate.ChaveCliente);
            // Enum values are written through ToString, which gives the member name, e.g.
            // RegimeNormal, and only falls back to the number when the value has no named member.
            if (item.Migrate.CRT != persisted.Migrate.CRT) SaveParametro("POS.Migrate.CRT", item.Migrate.CRT);
            if (item.Migrate.ImpressaoCompleta != persisted.Migrate.ImpressaoCompleta) SaveParametro("POS.Migrate.ImpressaoCompleta", item.Migrate.ImpressaoCompleta);
            if (item.Migrate.TipoAmbiente != persisted.Migrate.TipoAmbiente) SaveParametro("POS.Migrate.TipoAmbiente", item.Migrate.TipoAmbiente);
            // Only the new CNPJ is stripped of '.', '/' and '-' before saving, e.g.
            // "12.345.678/0001-90" is stored as "12345678000190"; the comparison itself uses the
            // unstripped texts.
            if ((item.Migrate.Filial.CNPJ ?? string.Empty) != (persisted.Migrate.Filial.CNPJ ?? string.Empty)) SaveParametro("POS.Migrate.CNPJ", item.Migrate.Filial.CNPJ.Replace(".", "").Replace("/", "").Replace("-", ""));
            if ((item.Migrate.Filial.InscricaoEstadual ?? string.Empty) != (persisted.Migrate.Filial.InscricaoEstadual ?? string.Empty)) SaveParametro("POS.Migrate.InscricaoEstadual", item.Migrate.Filial.InscricaoEstadual);
            // UtilizaMotorPromocao also drives MotorPromocao.Ativo on the next reload, since both
            // read POS.UtilizaMotorPromocao; the promotion end point is not saved here.
            if (item.UtilizaMotorPromocao != persisted.UtilizaMotorPromocao) SaveParametro("POS.UtilizaMotorPromocao", item.UtilizaMotorPromocao);
            if (item.MotorPromocao.OffLine != persisted.MotorPromocao.OffLine) SaveParametro("POS.MotorDescontoOffLine", item.MotorPromocao.OffLine);


            if ((item.Migrate.Filial.NomeCompleto ?? string.Empty) != (persisted.Migrate.Filial.NomeCompleto ?? string.Empty)) SaveParametro("POS.Migrate.NomeCompleto", item.Migrate.Filial.NomeCompleto);
            if ((item.Migrate.Filial.Endereco.Linha1 ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Linha1 ?? string.Empty)) SaveParametro("POS.Migrate.Endereco.Linha1", item.Migrate.Filial.Endereco.Linha1);
            if ((item.Migrate.Filial.Endereco.Linha2 ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Linha2 ?? string.Empty)) SaveParametro("POS.Migrate.Endereco.Linha2", item.Migrate.Filial.Endereco.Linha2);
            if ((item.Migrate.Filial.Endereco.Linha3 ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Linha3 ?? string.Empty)) SaveParametro("POS.Migrate.Endereco.Linha3", item.Migrate.Filial.Endereco.Linha3);
            if ((item.Migrate.Filial.Endereco.Bairro ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Bairro ?? string.Empty)) SaveParametro("POS.Migrate.Bairro", item.Migrate.Filial.Endereco.Bairro);
            if ((item.Migrate.Filial.Endereco.Estado.CodigoIBGE ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Estado.CodigoIBGE ?? string.Empty)) SaveParametro("POS.Migrate.Estado.CodigoIBGE", item.Migrate.Filial.Endereco.Estado.CodigoIBGE);
            if ((item.Migrate.Filial.Endereco.Estado.Nome ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Estado.Nome ?? string.Empty)) SaveParametro("POS.Migrate.Estado.Nome", item.Migrate.Filial.Endereco.Estado.Nome);
            if ((item.Migrate.Filial.Endereco.Estado.Sigla ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Estado.Sigla ?? string.Empty)) SaveParametro("POS.Migrate.Estado.Sigla", item.Migrate.Filial.Endereco.Estado.Sigla);
            if ((item.Migrate.Filial.Endereco.Cidade.CodigoIBGE ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Cidade.CodigoIBGE ?? string.Empty)) SaveParametro("POS.Migrate.Cidade.CodigoIBGE", item.Migrate.Filial.Endereco.Cidade.CodigoIBGE);
            if ((item.Migrate.Filial.Endereco.Cidade.Nome ?? string.Empty) != (persisted.Migrate.Filial.Endereco.Cidade.Nome ?? string.Empty)) SaveParametro("POS.Migrate.Cidade.Nome", item.Migrate.Filial.Endereco.Cidade.Nome);
            if ((item.Migrate.Filial.Endereco.CEP ?? string.Empty) != (persisted.Migrate.Filial.Endereco.CEP ?? string.Empty)) SaveParametro("POS.Migrate.CEP", item.Migrate.Filial.Endereco.CEP);
            if (item.Migrate.HabilitarAuditoria != persisted.Migrate.HabilitarAuditoria) SaveParametro("POS.Migrate.HabilitarAuditoria", item.Migrate.HabilitarAuditoria);
            if ((item.Migrate.NomeFantasia ?? string.Empty) != (persisted.Migrate.NomeFantasia ?? string.Empty)) SaveParametro("POS.Migrate.NomeFantasia", item.Migrate.NomeFantasia);
            if (item.Migrate.SAT.Ativo != persisted.Migrate.SAT.Ativo) SaveParametro("POS.Migrate.SAT.Ativo", item.Migrate.SAT.Ativo);
            if ((item.Migrate.SAT.CodigoAtivacao ?? string.Empty) != (persisted.Migrate.SAT.CodigoAtivacao ?? string.Empty)) SaveParametro("POS.Migrate.SAT.CodigoAtivacao", item.Migrate.SAT.CodigoAtivacao);
            if ((item.Migrate.SAT.SignAC ?? string.Empty) != (persisted.Migrate.SAT.SignAC ?? string.Empty)) SaveParametro("POS.Migrate.SAT.SignAC", item.Migrate.SAT.SignAC);
            if (item.Migrate.SAT.cRegTribISSQN != persisted.Migrate.SAT.cRegTribISSQN) SaveParametro("POS.Migrate.SAT.cRegTribISSQN", item.Migrate.SAT.cRegTribISSQN);
            if (item.Migrate.SAT.indRatISSQN != persisted.Migrate.SAT.indRatISSQN) SaveParametro("POS.Migrate.SAT.indRatISSQN", item.Migrate.SAT.indRatISSQN);
            if (item.Migrate.MarcaImpressora != persisted.Migrate.MarcaImpressora) SaveParametro("POS.Migrate.MarcaImpressora", item.Migrate.MarcaImpressora);
            if ((item.Migrate.VersaoNT ?? string.Empty) != (persisted.Migrate.VersaoNT ?? string.Empty)) SaveParametro("POS.Migrate.VersaoNT", item.Migrate.VersaoNT);
            // Writes to POS.Migrate.EncontrarImpresso, the row SetConfig reads for this enum.
            if (item.Migrate.EncontrarImpressora != persisted.Migrate.EncontrarImpressora) SaveParametro("POS.Migrate.EncontrarImpresso", item.Migrate.EncontrarImpressora);
            if ((item.Migrate.IDTokenSefaz ?? string.Empty) != (persisted.Migrate.IDTokenSefaz ?? string.Empty)) SaveParametro("POS.Migrate.IDTokenSefaz", item.Migrate.IDTokenSefaz);
            if (item.Migrate.ForcaOpInterEstadual != persisted.Migrate.ForcaOpInterEstadual) SaveParametro("POS.Migrate.ForcaOpInterEstadual", item.Migrate.ForcaOpInterEstadual);
            if (item.Migrate.InfoAdicional != persisted.Migrate.InfoAdicional) SaveParametro("POS.Migrate.InfoAdicional", item.Migrate.InfoAdicional);
            if ((item.Migrate.TokenSefaz ?? string.Empty) != (persisted.Migrate.TokenSefaz ?? string.Empty)) SaveParametro("POS.Migrate.TokenSefaz", item.Migrate.TokenSefaz);


            if ((item.SerieNfNfce ?? string.Empty) != (persisted.SerieNfNfce ?? string.Empty)) SaveParametro("POS.SerieNFNFCe", item.SerieNfNfce);
            if ((item.SerieNFSAT ?? string.Empty) != (persisted.SerieNFSAT ?? string.Empty)) SaveParametro("POS.SerieNFSAT", item.SerieNFSAT);
            if ((item.NaturezaVendaNFe ?? string.Empty) != (persisted.NaturezaVendaNFe ?? string.Empty)) SaveParametro("POS.NaturezaVendaNFe", item.NaturezaVendaNFe);
            if ((item.NaturezaTrocaNFe ?? string.Empty) != (persisted.NaturezaTrocaNFe ?? string.Empty)) SaveParametro("POS.NaturezaTrocaNFe", item.NaturezaTrocaNFe);
            if ((item.SeriePj ?? string.Empty) != (persisted.SeriePj ?? string.Empty)) SaveParametro("POS.SeriePj", item.SeriePj);
            if ((item.Tema ?? string.Empty) != (persisted.Tema ?? string.Empty)) SaveParametro("POS.Tema", item.Tema);
            // The entity's PrioridadeSAT is the value SetConfig later loads into PriorizaSAT.
            if (item.PrioridadeSAT != persisted.PrioridadeSAT) SaveParametro("POS.PrioridadeSAT", item.PrioridadeSAT);
            // These RequerAutorizacao* properties are stored under RequerSenha* names, matching
            // what SetConfig reads.
            if (item.RequerAutorizacaoTroca != persisted.RequerAutorizacaoTroca) 
                SaveParametro("POS.RequerSenhaTroca", item.RequerAutorizacaoTroca);

            if (item.RequerAutorizacaoSuspenderVenda != persisted.RequerAutorizacaoSuspenderVenda)
                SaveParametro("POS.RequerSenhaSuspenderVenda", item.RequerAutorizacaoSuspenderVenda);

            if (item.RequerAutorizacaoCancelarVenda != persisted.RequerAutorizacaoCancelarVenda)
                SaveParametro("POS.RequerSenhaCancelarVenda", item.RequerAutorizacaoCancelarVenda);

            if (item.SolicitaMotivoPreDefinido != persisted.SolicitaMotivoPreDefinido)
                SaveParametro("POS.SolicitaMotivoPreDefinido", item.SolicitaMotivoPreDefinido);

            if (item.MotivoPadraoObrigatorio != persisted.MotivoPadraoObrigatorio)
                SaveParametro("POS.MotivoPadraoObrigatorio", item.MotivoPadraoObrigatorio);

            if (item.RequerAutorizacaoFecharCaixa != persisted.RequerAutorizacaoFecharCaixa) 
                SaveParametro("POS.RequerSenhaFecharCaixa", item.RequerAutorizacaoFecharCaixa);
            if (item.NaoConverterPreVenda != persisted.NaoConverterPreVenda) SaveParametro("POS.NaoConverterPreVenda", item.NaoConverterPreVenda);
            if (item.CadastroCPFObrigatorio != persisted.CadastroCPFObrigatorio) SaveParametro("POS.CadastroCPFObrigatorio", item.CadastroCPFObrigatorio);
            if (item.MiniaturaProduto != persisted.MiniaturaProduto) SaveParametro("POS.MiniaturaProduto", item.MiniaturaProduto);
            if (item.RelatorioLinha != persisted.RelatorioLinha) SaveParametro("POS.RelatorioLinha", item.RelatorioLinha);
            if (item.ControleCego != persisted.ControleCego) SaveParametro("POS.ControleCego", item.ControleCego);
            if (item.ImportarPreVenda != persisted.ImportarPreVenda) SaveParametro("POS.ImportarPreVenda", item.ImportarPreVenda);
            if (item.VendedorModal != persisted.VendedorModal) SaveParametro("POS.VendedorModal", item.VendedorModal);
            if (item.UtilizaVendedorUsuario != persisted.UtilizaVendedorUsuario) SaveParametro("POS.UtilizaVendedorUsuario", item.UtilizaVendedorUsuario);
            if (item.AlteraPrecoTroca != persisted.AlteraPrecoTroca) SaveParametro("POS.AlteraPrecoTroca", item.AlteraPrecoTroca);
            if (item.ValidaRegraLimiteParcela != persisted.ValidaRegraLimiteParcela) SaveParametro("POS.ValidaRegraLimiteParcela", item.ValidaRegraLimiteParcela);
            // SaveParametro only updates, and POS.GerenteAcrescimo is not among the names
            // ValidaParam seeds, so this write takes effect only where that row already exists.
            if (item.GerenteAcrescimo != persisted.GerenteAcrescimo) SaveParametro("POS.GerenteAcrescimo", item.GerenteAcrescimo);
            if (item.LimitaParc != persisted.LimitaParc) SaveParametro("POS.LimitaParc", item.LimitaParc);
            if (item.AplicaAcrescimoItem != persisted.AplicaAcrescimoItem) SaveParametro("POS.AplicaAcrescimoItem", item.AplicaAcrescimoItem);
            if (item.GerenteAcrescimoItem != persisted.GerenteAcrescimoItem) SaveParametro("POS.GerenteAcrescimoItem", item.GerenteAcrescimoItem);
            if (item.TrocaAniversarioCliente != persisted.TrocaAniversarioCliente) SaveParametro("POS.TrocaAniversarioCliente", item.TrocaAniversarioCliente);
            if (item.ClientePadrao != persisted.ClientePadrao) SaveParametro("POS.ClientePadrao", item.ClientePadrao);
            if (item.ProdutoTransf != persisted.ProdutoTransf) SaveParametro("POS.ProdutoTransf", item.ProdutoTransf);
            if (item.TabelaSat != persisted.TabelaSat) SaveParametro("POS.TabelaSat", item.TabelaSat);
            if (item.AlterarVencimento != persisted.AlterarVencimento) SaveParametro("POS.AlterarVencimento", item.AlterarVencimento);
            if (item.ObrigaCelularFidelidade != persisted.ObrigaCelularFidelidade) SaveParametro("POS.ObrigaCelularFidelidade", item.ObrigaCelularFidelidade);
            if (item.DataResumoDeCaixa != persisted.DataResumoDeCaixa) SaveParametro("POS.DataResumoDeCaixa", item.DataResumoDeCaixa);
            if (item.AgrupaTipoPagamento != persisted.AgrupaTipoPagamento) SaveParametro("POS.AgrupaTipoPagamento", item.AgrupaTipoPagamento);
            if (item.LancamentoCaixaSimples != persisted.LancamentoCaixaSimples) SaveParametro("POS.LancamentoCaixaSimples", item.LancamentoCaixaSimples);


            // Changing TerminalUnico or TerminalCorrente affects how the terminal is resolved on
            // the next SetConfig, not on this instance.
            if (item.TerminalUnico != persisted.TerminalUnico) SaveParametro("POS.TerminalUnico", item.TerminalUnico);
            if ((item.TerminalCorrente ?? string.Empty) != (persisted.TerminalCorrente ?? string.Empty)) SaveParametro("POS.TerminalCorrente", item.TerminalCorrente);
            if (item.AniversarioObrigatorio != persisted.AniversarioObrigatorio) SaveParametro("POS.AniversarioObrigatorio", item.AniversarioObrigatorio);
            if (item.RestricoesPerfilUsuario != persisted.RestricoesPerfilUsuario) SaveParametro("POS.RestricoesPerfilUsuario", item.RestricoesPerfilUsuario);
            if (item.DocAutoObrigatorio != persisted.DocAutoObrigatorio) SaveParametro("POS.DocAutoObrigatorio", item.DocAutoObrigatorio);
            if (item.TrazerCpfCliente != persisted.TrazerCpfCliente) SaveParametro("POS.TrazerCpfCliente", item.TrazerCpfCliente);
            if (item.BuscarNotaLocal != persisted.BuscarNotaLocal) SaveParametro("POS.BuscarNotaLocal", item.BuscarNotaLocal);

            if ((item.TentativasFechamento ?? string.Empty) != (persisted.TentativasFechamento ?? string.Empty)) SaveParametro("POS.TentativasFechamento", item.TentativasFechamento);
            if ((item.TermosFechamento ?? string.Empty) != (persisted.TermosFechamento ?? string.Empty)) SaveParametro("POS.TermosFechamento", item.TermosFechamento);
            if ((item.SlipTrocaMsg ?? string.Empty) != (persisted.SlipTrocaMsg ?? string.Empty)) SaveParametro("POS.SlipTrocaMsg", item.SlipTrocaMsg);
            if ((item.TipoDebitoTef ?? string.Empty) != (persisted.TipoDebitoTef ?? string.Empty)) SaveParametro("POS.TipoDebitoTef", item.TipoDebitoTef);
            if ((item.TipoCreditoTef ?? string.Empty) != (persisted.TipoCreditoTef ?? string.Empty)) SaveParametro("POS.TipoCreditoTef", item.TipoCreditoTef);
            if (item.PermiteImpressaoNFEVenda != persisted.PermiteImpressaoNFEVenda) SaveParametro("POS.PermiteImpressaoNFEVenda", item.PermiteImpressaoNFEVenda);
            if (item.PermiteVendaSemCliente != persisted.PermiteVendaSemCliente) SaveParametro("POS.PermiteVendaSemCliente", item.PermiteVendaSemCliente);
            if (item.MostraRelVendedor != persisted.MostraRelVendedor) SaveParametro("POS.MostraRelVendedor", item.MostraRelVendedor);
            if ((item.ClientePadraoCodigo ?? string.Empty) != (persisted.ClientePadraoCodigo ?? string.Empty)) SaveParametro("POS.ClientePadraoCodigo", item.ClientePadraoCodigo);
            if ((item.ClientePadraoNome ?? string.Empty) != (persisted.ClientePadraoNome ?? string.Empty)) SaveParametro("POS.ClientePadraoNome", item.ClientePadraoNome);
            // Compared with plain !=, so null against an empty string counts as a change here.
            if (item.InformarDivergencia != persisted.InformarDivergencia) SaveParametro("POS.InformarDivergencia", item.InformarDivergencia);
            if (item.ClienteOutrasFiliais != persisted.ClienteOutrasFiliais) SaveParametro("POS.ClienteOutrasFiliais", item.ClienteOutrasFiliais);
            if (item.EmiteNfeNfce != persisted.EmiteNfeNfce) SaveParametro("POS.EmiteNfeNfce", item.EmiteNfeNfce);
            if (item.OperacaoPorFilial != persisted.OperacaoPorFilial) SaveParametro("POS.OperacaoPorFilial", item.OperacaoPorFilial);
            if (item.AplicaAcrescimo != persisted.AplicaAcrescimo) SaveParametro("POS.AplicaAcrescimo", item.AplicaAcrescimo);
            if (item.UtilizaGTIN != persisted.UtilizaGTIN) SaveParametro("POS.UtilizaGTIN", item.UtilizaGTIN);
            if (item.ServicoUpdatePrice != persisted.ServicoUpdatePrice) SaveParametro("POS.ServicoUpdatePrice", item.ServicoUpdatePrice);
            if (item.NotaObrigatoriaSaida != persisted.NotaObrigatoriaSaida) SaveParametro("POS.NotaObrigatoriaSaida", item.NotaObrigatoriaSaida);
            if (item.EstoqueFiliais != persisted.EstoqueFiliais) SaveParametro("POS.EstoqueFiliais", item.EstoqueFiliais);
            if (item.VendaUsuarioLogado != persisted.VendaUsuarioLogado) SaveParametro("POS.VendaUsuarioLogado", item.VendaUsuarioLogado);
            if (item.VisualizaVendasDia != persisted.VisualizaVendasDia) SaveParametro("POS.VisualizaVendasDia", item.VisualizaVendasDia);
            if (item.TicketPersonalizado != persisted.TicketPersonalizado) SaveParametro("POS.TicketPersonalizado", item.TicketPersonalizado);
            if (item.BoletaObrigatoria != persisted.BoletaObrigatoria) SaveParametro("POS.BoletaObrigatoria", item.BoletaObrigatoria);
            if (item.MultiplosVendedores != persisted.MultiplosVendedores) SaveParametro("POS.MultiplosVendedores", item.MultiplosVendedores);
            if (item.MostraConsultaEstoqueHome != persisted.MostraConsultaEstoqueHome) SaveParametro("POS.MostraConsultaEstoqueHome", item.MostraConsultaEstoqueHome);
            if (item.AlteraVendedor != persisted.AlteraVendedor) SaveParametro("POS.AlteraVendedor", item.AlteraVendedor);
            if (item.AlteraVendedorVendaRetroativa != persisted.AlteraVendedorVendaRetroativa) SaveParametro("POS.VendedorVendaRetroativa", item.AlteraVendedorVendaRetroativa);
            if (item.LancamentoFidelidade != persisted.LancamentoFidelidade) SaveParametro("POS.LancamentoFidelidade", item.LancamentoFidelidade);
            if ((item.AutorizaMovimentacao ?? string.Empty) != (persisted.AutorizaMovimentacao ?? string.Empty)) SaveParametro("POS.AutorizaMovimentacao", item.AutorizaMovimentacao);
            if (item.GradeEntradaSaida != persisted.GradeEntradaSaida) SaveParametro("POS.GradeEntradaSaida", item.GradeEntradaSaida);
            if (item.EditaItemSaida != persisted.EditaItemSaida) SaveParametro("POS.EditaItemSaida", item.EditaItemSaida);
            if (item.SlipTrocaCustom != persisted.SlipTrocaCustom) SaveParametro("POS.SlipTrocaCustom", item.SlipTrocaCustom);
            if (item.TerminalVenda != persisted.TerminalVenda) SaveParametro("POS.TerminalVenda", item.TerminalVenda);
            if (item.VendedorVenda != persisted.VendedorVenda) SaveParametro("POS.VendedorVenda", item.VendedorVenda);
            if (item.GerenteVendaTerminal != persisted.GerenteVendaTerminal) SaveParametro("POS.GerenteVendaTerminal", item.GerenteVendaTerminal);
            if (item.NovoClienteCEPObrigatorio != persisted.NovoClienteCEPObrigatorio) SaveParametro("POS.NovoClienteCEPObrigatorio", item.NovoClienteCEPObrigatorio);
            if (item.TEF.Ativo != persisted.TEF.Ativo) SaveParametro("POS.TEF.Ativo", item.TEF.Ativo);
            if (item.TrocaEmiteNFCe != persisted.TrocaEmiteNFCe) SaveParametro("POS.TrocaEmiteNFCe", item.TrocaEmiteNFCe);
            if (item.SlipTrocaPrevenda != persisted.SlipTrocaPrevenda) SaveParametro("POS.SlipTrocaPrevenda", item.SlipTrocaPrevenda);
            if (item.ImprimeTroca != persisted.ImprimeTroca) SaveParametro("POS.ImprimeTroca", item.ImprimeTroca);
            if (item.ItemReserva != persisted.ItemReserva) SaveParametro("POS.ItemReserva", item.ItemReserva);
            // The entity's UsaOMNI is written under POS.TipoIntegracaoOMNI.
            if (item.UsaOMNI != persisted.UsaOMNI) SaveParametro("POS.TipoIntegracaoOMNI", item.UsaOMNI);
            if ((item.TempoLimiteImpressaoNFCE ?? string.Empty) != (persisted.TempoLimiteImpressaoNFCE ?? string.Empty)) SaveParametro("POS.TempoLimiteImpressaoNFCE", item.TempoLimiteImpressaoNFCE);
            if (item.InicioReformaTributaria != persisted.InicioReformaTributaria) SaveParametro("POS.InicioReformaTributaria", item.InicioReformaTributaria);

            if (item.TipoProcessoTroca != persisted.TipoProcessoTroca) SaveParametro("POS.TipoProcessoTroca", item.TipoProcessoTroca);
            if (item.ExibeEstoqueVenda != persisted.ExibeEstoqueVenda) SaveParametro("POS.ExibeEstoqueVenda", item.ExibeEstoqueVenda);

            if (item.UsaCredev != persisted.UsaCredev) SaveParametro("POS.UsaCredev", item.UsaCredev);


            if (item.ExibeQtdeEstoqueVenda != persisted.ExibeQtdeEstoqueVenda) SaveParametro("POS.ExibeQtdeEstoqueVenda", item.ExibeQtdeEstoqueVenda);
            if (item.ExibeEstoqueCor != persisted.ExibeEstoqueCor) SaveParametro("POS.ExibeEstoqueCor", item.ExibeEstoqueCor);


            if (item.SaidaMaiorTotalCaixa != persisted.SaidaMaiorTotalCaixa) SaveParametro("POS.SaidaMaiorTotalCaixa", item.SaidaMaiorTotalCaixa);
            if ((item.SerieNFETroca ?? string.Empty) != (persisted.SerieNFETroca ?? string.Empty)) SaveParametro("POS.SerieNFETroca", item.SerieNFETroca);
            if ((item.SefazDadosCartaoUF ?? string.Empty) != (persisted.SefazDadosCartaoUF ?? string.Empty)) SaveParametro("POS.SefazDadosCartaoUF", item.SefazDadosCartaoUF);
            if ((item.SefazCNPJContabil ?? string.Empty) != (persisted.SefazCNPJContabil ?? string.Empty)) SaveParametro("POS.SefazCNPJContabil", item.SefazCNPJContabil);
            if (item.DescontoItemTroca != persisted.DescontoItemTroca) SaveParametro("POS.DescontoItemTroca", item.DescontoItemTroca);
            if (item.NotificarCadIncompleto != persisted.NotificarCadIncompleto) SaveParametro("POS.NotificarCadIncompleto", item.NotificarCadIncompleto);
            if (item.ObrigaAdministradoraTEF != persisted.ObrigaAdministradoraTEF) SaveParametro("POS.ObrigaAdministradoraTEF", item.ObrigaAdministradoraTEF);
            if (item.PrazoDiasCartaCorrecao != persisted.PrazoDiasCartaCorrecao) SaveParametro("POS.PrazoDiasCartaCorrecao", item.PrazoDiasCartaCorrecao);
            if (item.UsaPincode != persisted.UsaPincode) SaveParametro("POS.UsaPincode", item.UsaPincode);

            // The decimal is written through ToString before it reaches SQL.
            if (item.ValorTrocaOperacaoVenda != persisted.ValorTrocaOperacaoVenda) SaveParametro("POS.ValorTrocaOperacaoVenda", item.ValorTrocaOperacaoVenda);
            if (item.TipoValorTrocaOP != persisted.TipoValorTrocaOP) SaveParametro("POS.TipoValorTrocaOP", item.TipoValorTrocaOP);
            if (item.TipoConfigTerminal != persisted.TipoConfigTerminal) SaveParametro("POS.TipoConfigTerminal", item.TipoConfigTerminal);
            if (item.OperacaoVendaSubstituta != persisted.OperacaoVendaSubstituta) SaveParametro("POS.OperacaoVendaSubstituta", item.OperacaoVendaSubstituta);
            if (item.AdmCartaoPIX != persisted.AdmCartaoPIX) SaveParametro("POS.AdmCartaoPIX", item.AdmCartaoPIX);

            if (item.ApresentarNotasPendentes != persisted.ApresentarNotasPendentes) SaveParametro("POS.ApresentarNotasPendentes", item.ApresentarNotasPendentes);

            if (item.UsaRefFabricante != persisted.UsaRefFabricante) SaveParametro("POS.UsaRefFabricante", item.UsaRefFabricante);
            // These five rows have no POS. prefix, matching the names SetConfig and
            // GetParametrosBase use.
            if (item.NumeroParcelasLoja != persisted.NumeroParcelasLoja) SaveParametro("NumeroParcelasLoja", item.NumeroParcelasLoja);
            if (item.URLPOS != persisted.URLPOS) SaveParametro("URLPOS", item.URLPOS);
            if (item.EnvioDiretoNFCE != persisted.EnvioDiretoNFCE) SaveParametro("EnvioDiretoNFCE", item.EnvioDiretoNFCE);
            if (item.TerminaisAssistidos != persisted.TerminaisAssistidos) SaveParametro("TerminaisAssistidos", item.TerminaisAssistidos);
            if (item.HabilitaImpressaoNota != persisted.HabilitaImpressaoNota) SaveParametro("HabilitaImpressaoNota", item.HabilitaImpressaoNota);
        }

        /// <summary>
        /// Overwrites the existing row of that name and refreshes modifiedon; it never inserts, so
        /// a name with no row updates zero rows and the value is not stored. Null becomes an empty
        /// string, DateTime values go through ToSqlString, and any other value is turned into
        /// quoted text by SqlText. The name match follows the SQL column's collation.
        /// </summary>
        public void SaveParametro(string parametro, object valor) {
            // Null is stored as an empty string rather than SQL NULL.
            if (valor == null)
                valor = "";
            else if (valor.GetType() == typeof(DateTime?))
                valor = ((DateTime?)valor)?.ToSqlString();
            else if (valor.GetType() == typeof(DateTime))
                valor = ((DateTime)valor).ToSqlString();

            // Both value and name pass through SqlText, so a value such as caixa d'agua is sent as
            // 'caixa d''agua'.
            var cmdSql =
                $"update a set Value = '{SqlText(valor)}', modifiedon = getdate() from Parameter a where a.Name = '{SqlText(parametro)}'";

            _manager.SqlExecute(cmdSql);
        }

        /// <summary>
        /// Stores ValorAtual under the name in Parametro through SaveParametro, so the same
        /// update-only rule applies.
        /// </summary>
        public void SaveParametroLoja(jalriren.entities.ParametroLoja parametro) {
            SaveParametro(parametro.Parametro, parametro.ValorAtual);
        }

        /// <summary>
        /// Builds the entity from GetSqlParam, so asking for the seller, store or sale-operation
        /// code also refreshes this instance's derived fields.
        /// </summary>
        public jalriren.entities.ParametroLoja GetParametroLoja(string nome) {
            return new jalriren.entities.ParametroLoja {
                Parametro = nome,
                ValorAtual = GetSqlParam(nome)
            };
        }

        /// <summary>
        /// Turns three flag columns of the current terminal's CTerminal row into TipoTerminal
        /// entries with fixed ids, names and codes, and returns an empty list when the query yields
        /// no table or no row. It filters by CodLoja and Terminal, so SetConfig calls it only after
        /// both are set.
        /// </summary>
        private System.Collections.Generic.List<entities.TipoTerminal> GetTiposTerminal() {
            var result = new System.Collections.Generic.List<entities.TipoTerminal>();
           // (nolock) reads without taking shared locks, so the row may show uncommitted changes.
           // A null Terminal becomes an empty string in the concatenation and matches only a row
           // whose Codigo is ''.
           var sql = @"select * from [CTerminal] (nolock)
                        where [Filial.CodigoLoja] = '" + SqlText(CodLoja) + @"'
                            and [Codigo] = '" + SqlText(Terminal) + "'";
            var tabela = _manager.SqlQuery(sql);
            if (tabela == null) return result;
            // Only the first row is used if several share the store and terminal code.
            var row = tabela.DataTable.Select().ToList().FirstOrDefault();
            if (row == null) return result;
            // Each flag adds its entry independently: a row with the customer and pre-sale flags
            // set gives two entries, customer first.
            if (row["IndicaTerminalConsultaCliente"].ToBoolean())
                result.Add(new entities.TipoTerminal {
                    Codigo = new Guid("42b58f7e-51f8-4496-b31e-6d670021d1db"),
                    Nome = "Terminal de Cadastro/Consulta de Clientes",
                    Cod = "CadCliente"
                });

            if (row["IndicaTerminalConsultaProduto"].ToBoolean())
                result.Add(new entities.TipoTerminal {
                    Codigo = new Guid("9e1a4f4e-4bb1-4793-9e64-eb00b7e3edd8"),
                    Nome = "Terminal de Consulta",
                    Cod = "Consulta"
                });

            if (row["IndicaTerminalPreVenda"].ToBoolean())
                result.Add(new entities.TipoTerminal {
                    Codigo = new Guid("4d19d6f4-e8d1-44e3-8a74-4abc75eb69ee"),
                    Nome = "Terminal de Pré-Venda",
                    Cod = "PreVenda"
                });

            return result;
        }

        /// <summary>
        /// Reads one row by name straight from SQL, without the field refresh GetSqlParam does.
        /// Valor_Atual and NOTA_PROGRAMADOR both come from the value column, so Campo always equals
        /// ValorAtual. It returns null when no row matches and trims trailing spaces from each
        /// field.
        /// </summary>
        public jalriren.entities.ParametroLoja GetParametro(string nome) {
            var sql = $"SELECT name Parametro, value Valor_Atual, value NOTA_PROGRAMADOR FROM Parameter WHERE name = '{SqlText(nome)}'";
            var tabela = _manager.SqlQuery(sql);
            var param = tabela.DataTable.Select().ToList().Select(item => {
                var valor = new jalriren.entities.ParametroLoja();
                valor.Parametro = item["Parametro"].ToString().TrimEnd();
                valor.ValorAtual = item["Valor_Atual"].ToString().TrimEnd();
                valor.Campo = item["NOTA_PROGRAMADOR"].ToString().TrimEnd();

                return valor;
            }).FirstOrDefault();
            return param;
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null stays null, which string interpolation then prints as nothing.
        /// </summary>
        private static string SqlText(object valor) {
            return valor?.ToString().Replace("'", "''");
        }
    }
}
