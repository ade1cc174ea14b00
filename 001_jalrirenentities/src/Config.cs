/*
 * Holds a flat set of settings as public auto-properties, with no constructor and no validation,
 * so each value is whatever a caller last assigned. Until then the language defaults apply: bools
 * are false, ints, doubles and the decimal are zero, and strings and object references are null.
 * ReformaTributariaAtiva is the only member that computes its value; every other member simply
 * stores and returns what it was given. Nested settings objects are reached through reference
 * properties, some of them virtual, and these stay null unless populated, so readers must
 * null-check them before reading their members.
 */
namespace jalriren.entities
{
	public class Config
	{
		public bool IsNativo { get; set; }

		public bool UsaSAD { get; set; }

		public bool UsaPOS { get; set; }

		public bool UsaCalvoZaPay { get; set; }

		public bool StatusImagemCover { get; set; }

		public bool HabilitaLogo { get; set; }

		public bool BancoAtualizadoReforma { get; set; }

		public bool UsaCredev { get; set; }

		/// <summary>
		/// HabilitaLogo, HabilitaPosicaoLogo and PosicaoLogo are set independently, and nothing in
		/// this class keeps them consistent. A flag can be true while PosicaoLogo is still null.
		/// </summary>
		public bool HabilitaPosicaoLogo { get; set; }

		public string PosicaoLogo { get; set; }

		/// <summary>
		/// This value is held as a string, so any numeric use needs the caller to parse it and to
		/// handle null, empty or non-numeric text.
		/// </summary>
		public string TempoLimiteImpressaoNFCE { get; set; }

		public string InicioReformaTributaria { get; set; }

		/// <summary>
		/// This property has no setter and returns true on every read. It does not consult
		/// InicioReformaTributaria, so code that branches on it takes the true path whatever text
		/// is stored in that property.
		/// </summary>
		public bool ReformaTributariaAtiva
		{
			get
			{
				return true;
			}
		}

		public string SerieNFETroca { get; set; }

		public bool PermiteImpressaoNFEVenda { get; set; }

		public bool PermiteVendaSemCliente { get; set; }

		public bool MostraRelVendedor { get; set; }

		public string AdministradorasDePara { get; set; }

		public bool IndicaMulParaDePara { get; set; }

		/// <summary>
		/// This is a plain int rather than an enum, so nothing here limits its values, and an unset
		/// instance reads 0.
		/// </summary>
		public int TipoProcessoTroca { get; set; }

		public bool CadastroCPFObrigatorio { get; set; }

		public bool MiniaturaProduto { get; set; }

		public bool RelatorioLinha { get; set; }

		public int ItemReserva { get; set; }

		public bool ControleCego { get; set; }

		/// <summary>
		/// Unlike the bool Usa flags, this one is an int. Checks must compare numbers, and an unset
		/// instance reads 0.
		/// </summary>
		public int UsaOMNI { get; set; }

		public bool ImportarPreVenda { get; set; }

		public bool VendedorModal { get; set; }

		public bool CancelamentoRetroativo { get; set; }

		public bool UtilizaVendedorUsuario { get; set; }

		public bool AlteraPrecoTroca { get; set; }

		public bool ValidaRegraLimiteParcela { get; set; }

		public bool GerenteAcrescimo { get; set; }

		public bool LimitaParc { get; set; }

		public bool AplicaAcrescimoItem { get; set; }

		public bool GerenteAcrescimoItem { get; set; }

		public bool TrocaAniversarioCliente { get; set; }

		/// <summary>
		/// ClientePadrao is a separate flag from ClientePadraoCodigo and ClientePadraoNome. It can
		/// be true while both strings are still null, so code that uses the code or name must check
		/// them itself.
		/// </summary>
		public bool ClientePadrao { get; set; }

		public bool ProdutoTransf { get; set; }

		public bool TabelaSat { get; set; }

		public bool AlterarVencimento { get; set; }

		public bool ObrigaCelularFidelidade { get; set; }

		public bool DataResumoDeCaixa { get; set; }

		public bool AgrupaTipoPagamento { get; set; }

		public bool CheckOutPedidos { get; set; }

		public bool LancamentoCaixaSimples { get; set; }

		public bool TerminalUnico { get; set; }

		public bool ExibeEstoqueVenda { get; set; }

		public bool ExibeQtdeEstoqueVenda { get; set; }

		public bool ExibeEstoqueCor { get; set; }

		public string TerminalCorrente { get; set; }

		public bool AniversarioObrigatorio { get; set; }

		public bool RestricoesPerfilUsuario { get; set; }

		public bool DocAutoObrigatorio { get; set; }

		public bool TrazerCpfCliente { get; set; }

		public bool BuscarNotaLocal { get; set; }

		/// <summary>
		/// Like TempoLimiteImpressaoNFCE, this is stored as text, and any count it holds must be
		/// parsed by the reader.
		/// </summary>
		public string TentativasFechamento { get; set; }

		public string TermosFechamento { get; set; }

		public string SlipTrocaMsg { get; set; }

		public string TipoDebitoTef { get; set; }

		public string TipoCreditoTef { get; set; }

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

		public bool AlteraVendedorVendaRetroativa { get; set; }

		public bool LancamentoFidelidade { get; set; }

		public string AutorizaMovimentacao { get; set; }

		public bool GradeEntradaSaida { get; set; }

		public bool EditaItemSaida { get; set; }

		public bool SlipTrocaCustom { get; set; }

		public bool TerminalVenda { get; set; }

		public bool VendedorVenda { get; set; }

		public bool GerenteVendaTerminal { get; set; }

		public bool NovoClienteCEPObrigatorio { get; set; }

		/// <summary>
		/// The property has the same name as its type. C# resolves the name by context, so
		/// OperacaoVenda.Member inside this class can mean either the property or a static member
		/// of the type.
		/// </summary>
		public OperacaoVenda OperacaoVenda { get; set; }

		public Vendedor Vendedor { get; set; }

		public Filial Filial { get; set; }

		public bool PrioridadeSAT { get; set; }

		public int ImprimeTroca { get; set; }

		public bool IndicaMatriz { get; set; }

		/// <summary>
		/// Matriz uses the same type as Filial and is independent of IndicaMatriz. The flag can be
		/// true with Matriz null, and both Filial and Matriz can refer to the same object.
		/// </summary>
		public Filial Matriz { get; set; }

		public Terminal Terminal { get; set; }

		public string SequenciaCliente { get; set; }

		public int TipoArredondamentoNFE { get; set; }

		public bool UsaCmc7 { get; set; }

		public bool UtilizaPrecoPorFilial { get; set; }

		public bool BuscaClienteMarca { get; set; }

		public bool NFETrocaPorItem { get; set; }

		public string ModeloSAT { get; set; }

		public bool ChaveEntradaObrigatoria { get; set; }

		public bool TransferenciaPorRedeLoja { get; set; }

		public bool CancelaTEFIndividual { get; set; }

		public bool AbreEstoque { get; set; }

		public bool AbreClientes { get; set; }

		public bool SlipTrocaPrevenda { get; set; }

		public bool AbreReports { get; set; }

		public bool AbreConfiguracoes { get; set; }

		public bool AbrePedidos { get; set; }

		public bool AbreConsulta { get; set; }

		public bool AbreConfere { get; set; }

		public bool AbrePrecos { get; set; }

		public bool AbreCaixa { get; set; }

		public bool PreVenda { get; set; }

		public bool PegaBoleta { get; set; }

		public bool PegaCliente { get; set; }

		public string UserId { get; set; }

		/// <summary>
		/// DescCalvoZa and DescontoMaximo are double, while ValorTrocaOperacaoVenda is decimal.
		/// Code that compares these values or adds them together crosses the two numeric types and
		/// needs an explicit conversion.
		/// </summary>
		public double DescCalvoZa { get; set; }

		public bool Desconto100 { get; set; }

		public bool BloqueiaEstoque { get; set; }

		public bool BloqueiaTipoCliente { get; set; }

		public bool AbateTransito { get; set; }

		public bool AltPrecoBruto { get; set; }

		public string OrdenaBancos { get; set; }

		public bool UtilizaMinimoParcelasCartao { get; set; }

		public bool BloqueiaReabertura { get; set; }

		public bool UsaCrediario { get; set; }

		public bool BloqueiaPedidoRetroativo { get; set; }

		public bool SubtraiBaseIBSCBS { get; set; }

		public bool DescontoNoItem { get; set; }

		public bool UtilizaPrecoLiquido { get; set; }

		public string License { get; set; }

		public string TipoDescontoOperacao { get; set; }

		public string EndPointFidelidade { get; set; }

		public string LimiteDiasConsignacao { get; set; }

		/// <summary>
		/// Proxy, Fidelidade, Shipay, ValeProduto, Migrate and NFCeSocket are virtual, so a derived
		/// type can override how they are read or stored. The other reference properties, such as
		/// TEF and MotorPromocao, are not virtual and cannot be overridden this way.
		/// </summary>
		public virtual ProxyConfig Proxy { get; set; }

		public virtual FidelidadeConfig Fidelidade { get; set; }

		public virtual ShipayConfig Shipay { get; set; }

		public virtual ValeProdutoConfig ValeProduto { get; set; }

		public string IPServidorAplicacao { get; set; }

		public bool UtilizaServidorImpressao { get; set; }

		public bool AlteraFormaFaturamento { get; set; }

		public string IPServidorImpressao { get; set; }

		public virtual MigrateConfig Migrate { get; set; }

		public string SerieNfNfce { get; set; }

		public string SerieNFSAT { get; set; }

		public string NaturezaTrocaNFe { get; set; }

		public string NaturezaVendaNFe { get; set; }

		public string SeriePj { get; set; }

		public virtual ConfigSocket NFCeSocket { get; set; }

		public string Tema { get; set; }

		public bool RequerAutorizacaoTroca { get; set; }

		public bool RequerAutorizacaoSuspenderVenda { get; set; }

		public bool RequerAutorizacaoCancelarVenda { get; set; }

		public bool SolicitaMotivoPreDefinido { get; set; }

		public bool MotivoPadraoObrigatorio { get; set; }

		public bool RequerAutorizacaoFecharCaixa { get; set; }

		public bool NaoConverterPreVenda { get; set; }

		public bool GerenteConfigura { get; set; }

		public double DescontoMaximo { get; set; }

		public TEFConfig TEF { get; set; }

		public bool TrocaEmiteNFCe { get; set; }

		public MotorPromocao MotorPromocao { get; set; }

		public bool UtilizaMotorPromocao { get; set; }

		public bool UtilizaMotorPromocaoOffLine { get; set; }

		public bool ObrigaAdministradoraTEF { get; set; }

		public int PrazoDiasCartaCorrecao { get; set; }

		public bool UsaPincode { get; set; }

		public decimal ValorTrocaOperacaoVenda { get; set; }

		/// <summary>
		/// This int sits next to the decimal ValorTrocaOperacaoVenda, but this class does not fix
		/// how one affects the other. An unset instance has both at zero.
		/// </summary>
		public int TipoValorTrocaOP { get; set; }

		public int TipoConfigTerminal { get; set; }

		/// <summary>
		/// This property has the same type as OperacaoVenda and is assigned separately. It may be
		/// null, may equal OperacaoVenda, or may be a different object, because nothing here
		/// enforces a relation.
		/// </summary>
		public OperacaoVenda OperacaoVendaSubstituta { get; set; }

		public string AdmCartaoPIX { get; set; }

		public bool SaidaMaiorTotalCaixa { get; set; }

		public string SefazDadosCartaoUF { get; set; }

		public string SefazCNPJContabil { get; set; }

		public bool DescontoItemTroca { get; set; }

		public bool NotificarCadIncompleto { get; set; }

		public string VendedorOMNI { get; set; }

		public string TerminalOMNI { get; set; }

		public string PKT_LOJA_OPERACAO_OMNI { get; set; }

		/// <summary>
		/// This is an int that defaults to 0 when not set, so code that divides by it or loops up
		/// to it must handle the zero case.
		/// </summary>
		public int NumeroParcelasLoja { get; set; }

		public string URLPOS { get; set; }

		public bool HabilitaImpressaoNota { get; set; }

		public bool PermiteProdSemCodBarraES { get; set; }

		public bool EnvioDiretoNFCE { get; set; }

		/// <summary>
		/// This is held as one string with no parsing in this class, so any structure inside it
		/// depends on the code that writes and reads it.
		/// </summary>
		public string TerminaisAssistidos { get; set; }

		/// <summary>
		/// ApiCalvoZa, UsuarioApiCalvoZa and SenhaApiCalvoZa are three independent strings, each
		/// null until assigned, and no member here checks that they are set together.
		/// </summary>
		public string ApiCalvoZa { get; set; }

		public string UsuarioApiCalvoZa { get; set; }

		public string SenhaApiCalvoZa { get; set; }

		public bool ApresentarNotasPendentes { get; set; }

		public bool UsaRefFabricante { get; set; }
	}
}
