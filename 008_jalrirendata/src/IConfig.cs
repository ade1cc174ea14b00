/*
 * Declares one settings object with a large set of properties: flags, strings, numbers and nested
 * config objects such as FidelidadeConfig, TEFConfig and MigrateConfig. It also declares methods
 * to read, change, validate and persist parameters. Every property has both a getter and a setter,
 * except Context, which is write-only, and IndicaMulParaDePara, which is read-only. CheckConfig,
 * SetConfig and ValidaParam take no arguments and return nothing, so their effects show only
 * through state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using jalriren.entities;

namespace jalriren.data
{
    public interface IConfig
    {
        bool AbateTransito { get; set; }
        
        bool AbreCaixa { get; set; }
        
        bool UsaSAD { get; set; }
        
        bool UsaPOS { get; set; }

        bool UsaCalvoZaPay { get; set; }
        
        /// <summary>
        /// Typed int, unlike the bool flags UsaSAD and UsaPOS next to it. A test such as if
        /// (UsaOMNI) does not compile, so callers compare it with a number.
        /// </summary>
        int UsaOMNI { get; set; }
        
        bool UsaPincode { get; set; }
        
        /// <summary>
        /// Typed decimal, whereas discount values further down, such as DescLimite, are double. C#
        /// has no implicit conversion between decimal and double, so arithmetic that mixes them
        /// needs an explicit cast.
        /// </summary>
        decimal ValorTrocaOperacaoVenda { get; set; }
        
        int TipoValorTrocaOP { get; set; }
        
        int TipoConfigTerminal { get; set; }
        
        string AdmCartaoPIX { get; set; }
        
        string OperacaoVendaSubstituta { get; set; }
        
        int TipoProcessoTroca { get; set; }
        
        bool PriorizaSAT { get; set; }
        
        bool PermiteImpressaoNFEVenda { get; set; }
        
        bool PermiteVendaSemCliente { get; set; }
        
        bool MostraRelVendedor { get; set; }
        
        /// <summary>
        /// Typed int, while the flags around it, such as AbreClientes and SlipTrocaPrevenda, are
        /// bool.
        /// </summary>
        int ImprimeTroca { get; set; }
        
        bool AbreClientes { get; set; }
        
        bool SlipTrocaPrevenda { get; set; }
        
        bool AbreConfere { get; set; }
        
        bool AbreConfiguracoes { get; set; }
        
        bool AbreConsulta { get; set; }
        
        bool AbreEstoque { get; set; }
        
        bool AbrePedidos { get; set; }
        
        string VendedorOMNI { get; set; }
        
        int NumeroParcelasLoja { get; set; }
        
        string URLPOS { get; set; }

        bool HabilitaImpressaoNota { get; set; }

        bool PermiteProdSemCodBarraES { get; set; }
        
        bool EnvioDiretoNFCE { get; set; }
        
        /// <summary>
        /// Holds its terminals as a single string. TiposTerminal, by contrast, is a
        /// List&lt;TipoTerminal&gt;.
        /// </summary>
        string TerminaisAssistidos { get; set; }
        
        string TerminalOMNI { get; set; }
        
        string PKT_LOJA_OPERACAO_OMNI { get; set; }
        
        string ApiCalvoZa { get; set; }
        
        string UsuarioApiCalvoZa { get; set; }
        
        string SenhaApiCalvoZa { get; set; }
        
        bool AbrePrecos { get; set; }
        
        bool AbreReports { get; set; }
        
        bool AltDesc { get; set; }
        
        bool AltPreco { get; set; }
        
        bool AltPrecoBruto { get; set; }
        
        bool AltTabela { get; set; }
        
        bool BloqueiaEstoque { get; set; }
        
        bool CadastroCPFObrigatorio { get; set; }
        
        bool MiniaturaProduto { get; set; }
        
        bool RelatorioLinha { get; set; }
        
        bool StatusImagemCover { get; set; }
        
        bool HabilitaLogo { get; set; }
        
        bool BancoAtualizadoReforma { get; set; }
        
        bool HabilitaPosicaoLogo { get; set; }
        
        string PosicaoLogo { get; set; }
        
        bool ControleCego { get; set; }
        
        bool ImportarPreVenda { get; set; }
        
        bool VendedorModal { get; set; }
        
        bool CancelamentoRetroativo { get; set; }
        
        bool UtilizaVendedorUsuario { get; set; }
        
        bool AlteraPrecoTroca { get; set; }
        
        bool ValidaRegraLimiteParcela { get; set; }
        
        bool GerenteAcrescimo { get; set; }
        
        bool LimitaParc { get; set; }
        
        bool AplicaAcrescimoItem { get; set; }
        
        bool GerenteAcrescimoItem { get; set; }
        
        bool TrocaAniversarioCliente { get; set; }
        
        bool ClientePadrao { get; set; }
        
        bool ExibeEstoqueVenda { get; set; }
        
        bool UsaCredev { get; set; }
        
        bool ExibeQtdeEstoqueVenda { get; set; }
        
        bool ExibeEstoqueCor { get; set; }
        
        bool ProdutoTransf { get; set; }
        
        bool TabelaSat { get; set; }
        
        bool AlterarVencimento { get; set; }
        
        bool ObrigaCelularFidelidade { get; set; }
        
        bool DataResumoDeCaixa { get; set; }
        
        bool AgrupaTipoPagamento { get; set; }
        
        bool CheckOutPedidos { get; set; }
        
        bool LancamentoCaixaSimples { get; set; }
        
        bool TerminalUnico { get; set; }
        
        string TerminalCorrente { get; set; }
        
        bool AniversarioObrigatorio { get; set; }
        
        bool RestricoesPerfilUsuario { get; set; }
        
        bool DocAutoObrigatorio { get; set; }
        
        bool TrazerCpfCliente { get; set; }
        
        bool BuscarNotaLocal { get; set; }
        
        /// <summary>
        /// Kept as a string, whereas ICaixa.GetTentativas returns an int, so comparing the two
        /// needs a conversion.
        /// </summary>
        string TentativasFechamento { get; set; }
        
        string TermosFechamento { get; set; }
        
        string SlipTrocaMsg { get; set; }
        
        string TipoDebitoTef { get; set; }
        
        string TipoCreditoTef { get; set; }
        
        string ClientePadraoCodigo { get; set; }
        
        string ClientePadraoNome { get; set; }
        
        string InformarDivergencia { get; set; }
        
        bool ClienteOutrasFiliais { get; set; }
        
        bool EmiteNfeNfce { get; set; }
        
        bool OperacaoPorFilial { get; set; }
        
        bool AplicaAcrescimo { get; set; }
        
        bool UtilizaGTIN { get; set; }
        
        bool ServicoUpdatePrice { get; set; }
        
        bool NotaObrigatoriaSaida { get; set; }
        
        bool EstoqueFiliais { get; set; }
        
        bool VendaUsuarioLogado { get; set; }
        
        bool VisualizaVendasDia { get; set; }
        
        bool TicketPersonalizado { get; set; }
        
        bool BoletaObrigatoria { get; set; }
        
        bool MultiplosVendedores { get; set; }
        
        bool MostraConsultaEstoqueHome { get; set; }
        
        bool AlteraVendedor { get; set; }
        
        bool AlteraVendedorVendaRetroativa { get; set; }
        
        bool LancamentoFidelidade { get; set; }

        /// <summary>
        /// A string among the bool settings here, so it can carry more than two values.
        /// </summary>
        string AutorizaMovimentacao { get; set; }
        
        bool GradeEntradaSaida { get; set; }
        
        bool EditaItemSaida { get; set; }
        
        bool SlipTrocaCustom { get; set; }
        
        bool TerminalVenda { get; set; }

        bool VendedorVenda { get; set; }

        bool GerenteVendaTerminal { get; set; }
        
        bool NovoClienteCEPObrigatorio { get; set; }
        
        bool BloqueiaPedidoRetroativo { get; set; }
        
        bool SubtraiBaseIBSCBS { get; set; }

        bool BloqueiaReabertura { get; set; }
        
        bool BloqueiaTipoCliente { get; set; }
        
        string CNPJLoja { get; set; }
        
        string CodLoja { get; set; }
        
        /// <summary>
        /// The setter replaces the whole list at once. The type does not exclude null, so readers
        /// should allow for it.
        /// </summary>
        List<TipoTerminal> TiposTerminal { get; set; }
        
        string CodMatriz { get; set; }
        
        string CodOperacao { get; set; }
        
        string CodVendedor { get; set; }
        
        /// <summary>
        /// Write-only, so an implementation can be handed the current System.Web HttpContext. No
        /// member of this interface returns it, so code holding only an IConfig cannot get the
        /// context back.
        /// </summary>
        HttpContext Context { set; }
        
        /// <summary>
        /// Every discount and surcharge value from here through AcresOperacao is double, so it
        /// carries binary rounding. For example, 0.1 + 0.2 evaluates to 0.30000000000000004, so
        /// checks against a limit are sensitive at the exact boundary. Desconto100 and
        /// DescontoNoItem in this block are bool.
        /// </summary>
        double DescCalvoZa { get; set; }
        
        double DescLimite { get; set; }
        
        double DescLimiteGerente { get; set; }
        
        double DescLimiteItem { get; set; }
        
        double DescontoMaximo { get; set; }
        
        double DescLimiteItemGerente { get; set; }
        
        bool Desconto100 { get; set; }
        
        bool DescontoNoItem { get; set; }
        
        double DescOperacao { get; set; }
        
        double AcresOperacao { get; set; }
        
        /// <summary>
        /// A settable string on the shared settings object, so any holder of this IConfig can read
        /// or overwrite it.
        /// </summary>
        string Erro { get; set; }
        
        /// <summary>
        /// Each of these nested objects is set as a whole, so one assignment replaces its entire
        /// group of settings.
        /// </summary>
        FidelidadeConfig Fidelidade { get; set; }
        
        ShipayConfig Shipay { get; set; }
        
        ValeProdutoConfig ValeProduto { get; set; }
        
        MotorPromocao MotorPromocao { get; set; }
        
        string IP { get; set; }
        
        string IPServidorAplicacao { get; set; }
        
        string IPServidorImpressao { get; set; }
        
        bool IsBackOffice { get; set; }
        
        string License { get; set; }
        
        /// <summary>
        /// Kept as a string, while PrazoDiasCartaCorrecao further down is an int, so any day
        /// arithmetic here needs parsing first.
        /// </summary>
        string LimiteDiasConsignacao { get; set; }
        
        MigrateConfig Migrate { get; set; }

        bool UsaRefFabricante { get; set; }

        bool NaoConverterPreVenda { get; set; }

        int ItemReserva { get; set; }
        
        ConfigSocket NFCeSocket { get; set; }
        
        string NomeLoja { get; set; }
        
        string NomeMatriz { get; set; }
        
        string NomeOperacao { get; set; }
        
        string NomeVendedor { get; set; }
        
        string OrdenaBancos { get; set; }
        
        bool PegaBoleta { get; set; }
        
        bool PegaCliente { get; set; }
        
        bool PreVenda { get; set; }
        
        bool RequerAutorizacaoCancelarVenda { get; set; }
        
        bool SolicitaMotivoPreDefinido { get; set; }
        
        bool MotivoPadraoObrigatorio { get; set; }
        
        bool RequerAutorizacaoFecharCaixa { get; set; }
        
        bool RequerAutorizacaoSuspenderVenda { get; set; }
        
        bool RequerAutorizacaoTroca { get; set; }
        
        string SequenciaCliente { get; set; }
        
        int TipoArredondamentoNFE { get; set; }
        
        string SerieNfNfce { get; set; }
        
        string SerieNFSAT { get; set; }
        
        string NaturezaTrocaNFe { get; set; }
        
        string NaturezaVendaNFe { get; set; }
        
        string SeriePj { get; set; }
        
        /// <summary>
        /// TabPreco and TabCusto share the TabelaPreco type, so the compiler allows assigning one
        /// to the other.
        /// </summary>
        TabelaPreco TabPreco { get; set; }
        
        TabelaPreco TabCusto { get; set; }
        
        string Tema { get; set; }
        
        string Terminal { get; set; }
        
        string TipoDescontoOperacao { get; set; }
        
        bool UsaCmc7 { get; set; }
        
        bool UsaCrediario { get; set; }
        
        string UserId { get; set; }
        
        bool UtilizaMinimoParcelasCartao { get; set; }
        
        bool UtilizaPrecoLiquido { get; set; }
        
        bool UtilizaPrecoPorFilial { get; set; }
        
        bool BuscaClienteMarca { get; set; }

        bool NFETrocaPorItem { get; set; }

        string ModeloSAT { get; set; }

        bool ChaveEntradaObrigatoria { get; set; }

        /// <summary>
        /// A method placed among the properties. It returns plain strings rather than entity
        /// objects such as the MotivoCancelamento list that IEntidadeAuxiliar returns.
        /// </summary>
        List<string> GetAllMotivos();

        bool TransferenciaPorRedeLoja { get; set; }

        bool CancelaTEFIndividual { get; set; }

        bool UtilizaServidorImpressao { get; set; }

        bool AlteraFormaFaturamento { get; set; }

        // TEF
        TEFConfig TEF { get; set; }
        /// <summary>
        /// Takes the value as a string, unlike SaveParametro, which accepts object. A number or
        /// bool must be formatted by the caller before this call.
        /// </summary>
        void ChangeParam(string strParam, string strValue);
        
        void CheckConfig();
        
        /// <summary>
        /// SetExtendedProperty accepts any object, but this getter can only return a string. A
        /// value stored as the int 5 therefore comes back as text and must be parsed again.
        /// </summary>
        string GetExtendedProperty(string nome);
        
        /// <summary>
        /// Looks up by the same kind of string name that ChangeParam uses, and returns the value as
        /// a string.
        /// </summary>
        string GetSqlParam(string strParam);
        
        /// <summary>
        /// The caller supplies two Config instances, item and persisted. Neither is returned, so
        /// results appear only through those objects or stored state.
        /// </summary>
        void Save(Config item, Config persisted);
        
        /// <summary>
        /// Accepts any object as the value. The matching read paths, GetSqlParam and
        /// GetExtendedProperty, return strings.
        /// </summary>
        void SaveParametro(string parametro, object valor);
        
        void SetConfig();
        
        void SetExtendedProperty(string nome, object valor);
        
        void ValidaParam();

        /// <summary>
        /// Persists a whole ParametroLoja record rather than a name and value pair as SaveParametro
        /// does.
        /// </summary>
        void SaveParametroLoja(ParametroLoja parametro);
        
        /// <summary>
        /// GetParametroLoja and GetParametro both take a name and return a ParametroLoja, so only
        /// the implementation tells their lookups apart.
        /// </summary>
        ParametroLoja GetParametroLoja(string nome);
        
        ParametroLoja GetParametro(string nome);
        
        bool UtilizaMotorPromocao { get; set; }
        
        /// <summary>
        /// Like InicioReformaTributaria below, this is a string rather than a number or date, so
        /// callers parse it before use.
        /// </summary>
        string TempoLimiteImpressaoNFCE { get; set; }
        
        string InicioReformaTributaria { get; set; }
        
        string SerieNFETroca { get; set; }

        bool TrocaEmiteNFCe { get; set; }

        string AdministradorasDePara { get; set; }

        /// <summary>
        /// Read-only, unlike the settable AdministradorasDePara just above, so it cannot be
        /// assigned through this interface.
        /// </summary>
        bool IndicaMulParaDePara { get; }

        bool SaidaMaiorTotalCaixa { get; set; }
        
        bool ObrigaAdministradoraTEF { get; set; }
        
        /// <summary>
        /// Typed int, so day counts here need no parsing, unlike string-typed settings such as
        /// LimiteDiasConsignacao.
        /// </summary>
        int PrazoDiasCartaCorrecao { get; set; }
        
        string SefazDadosCartaoUF { get; set; }

        string SefazCNPJContabil { get; set; }

        bool DescontoItemTroca { get; set; }

        bool NotificarCadIncompleto { get; set; }

        bool ApresentarNotasPendentes { get; set; }
    }
}
