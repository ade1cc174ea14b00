/*
 * Keeps per-user web session state behind one abstract base class. The constructor makes sure a
 * DataConnection sits in the session and points any stored terminal config, order and payment
 * objects at the current request; the properties then read and write named session entries. The
 * SQL helpers pass DataConnection results through, wrapping tables in TableControl, and every
 * SqlExecute overload turns a failure into a DataAccessLayerException carrying only the message.
 * Derived classes supply config creation, manager validation, logging, user lookup and licence
 * checks. SaveLicenca and SaveLicencaProcesso write a parameter through Config and then call
 * RecreateConfig.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Web;

namespace jalriren.data.Data
{
    /// <summary>
    /// What both data layers share as IManager: the session-held DataConnection (Session["Connection"]),
    /// Config, Pedido and Payment read from the session, the query methods and the session parameters.
    /// Each layer derives from it and creates its own Config, Pedido and Pagamento, and does its own
    /// manager validation, authorization log and licence check on its own tables.
    /// </summary>
    public abstract class Manager : IManager
    {
        /// <summary>
        /// Request context whose Session holds every value these properties read and write. The
        /// getters reach through it without checking it for null, so a manager whose context is
        /// null throws on their first use. Only the constructor tolerates a null context or a null
        /// session.
        /// </summary>
        protected HttpContext _mContext;
        /// <summary>
        /// Binds to the request running on the current thread. Outside a request
        /// HttpContext.Current is null, so the chained constructor only stores null and returns.
        /// </summary>
        protected Manager()
            : this(HttpContext.Current)
        {
        }

        protected Manager(HttpContext pContext)
        {
            // Stored before the early return, so Context is set even when there is no session to
            // prepare.
            _mContext = pContext;
            // Without a session nothing is prepared. From then on DataConnection hands out a new
            // DataConnection on every read and Config returns null.
            if (pContext == null || pContext.Session == null)
                return;
            // Creates the connection once per session. Each later manager built in the same
            // session reuses the stored one, so all managers of one user share it.
            if (pContext != null && pContext.Session["Connection"] == null)
            {
                pContext.Session.Add("Connection", new DataConnection());
            }
            // Terminal config, order and payment objects live in the session across requests. Each
            // construction points their Context at the request now running before any code can use
            // them. Entries that were never stored are left absent.
            if (pContext != null && pContext.Session["Terminal"] != null)
            {
                ((IConfig)pContext.Session["Terminal"]).Context = pContext;
            }
            if (pContext != null && pContext.Session["Pedido"] != null)
            {
                ((IPedido)pContext.Session["Pedido"]).Context = pContext;
            }

            if (pContext != null && pContext.Session["Payment"] != null)
            {
                ((IPagamento)pContext.Session["Payment"]).Context = pContext;
            }
        }

        public abstract void CreateConfig();

        /// <summary>
        /// Both config methods are left to each derived layer. SaveLicenca and SaveLicencaProcesso
        /// call RecreateConfig after writing a parameter.
        /// </summary>
        public abstract void RecreateConfig();

        /// <summary>
        /// Removes the session's client by storing null through the Cliente setter, so the Cliente
        /// getter then returns null.
        /// </summary>
        public void ClearClient()
        {
            Cliente = null;
        }

        /// <summary>
        /// With a session, returns the instance the constructor stored under "Connection", which
        /// every query method here shares. Without a session, each read builds a separate
        /// DataConnection, so nothing is shared between two calls.
        /// </summary>
        public DataConnection DataConnection
        {
            get
            {
                if (_mContext.Session == null)
                    return new DataConnection();
                else
                    return (DataConnection)_mContext.Session["Connection"];
            }
        }

        /// <summary>
        /// Reads the session entry named "Terminal", not "Config". Returns null both when there is
        /// no session and when that entry is absent, so callers such as SaveLicenca need a stored
        /// config first.
        /// </summary>
        public IConfig Config
        {
            get
            {
                if (_mContext.Session == null)
                    return null;
                else
                    return (IConfig)_mContext.Session["Terminal"];
            }
        }

        /// <summary>
        /// Unlike Config, Pedido and Payment read the session without checking for a missing
        /// session. An absent entry casts to null.
        /// </summary>
        public IPedido Pedido
        {
            get
            {
                return (IPedido)_mContext.Session["Pedido"];
            }
        }


        public IPagamento Payment
        {
            get
            {
                return (IPagamento)_mContext.Session["Payment"];
            }
        }

        /// <summary>
        /// Client of the current session. It is null until set or after ClearClient, and the cast
        /// throws InvalidCastException if the entry holds another type.
        /// </summary>
        public Cliente Cliente
        {
            get
            {
                return (Cliente)_mContext.Session["Cliente"];
            }
            set
            {
                _mContext.Session["Cliente"] = value;
            }
        }

        /// <summary>
        /// Replacing the context redirects every session property to the new context's session. It
        /// does not rerun the constructor steps, so no connection is created and stored objects are
        /// not rebound.
        /// </summary>
        public HttpContext Context
        {
            get
            {
                return _mContext;
            }
            set
            {
                _mContext = value;
            }
        }

        #region query methods

        /// <summary>
        /// The SqlQuery overloads wrap whatever DataConnection returns in a TableControl. Unlike
        /// SqlExecute, they let its exceptions pass through unchanged.
        /// </summary>
        public TableControl SqlQuery(string pQuery)
        {
            return new TableControl(DataConnection.SqlQuery(pQuery));
        }

        public TableControl SqlQuery(string commandtext, string sortexpression, int skip, int take)
        {
            return new TableControl(DataConnection.SqlQuery(commandtext, sortexpression, skip, take));
        }

        public TableControl SqlQuery(string commandtext, int take)
        {
            return new TableControl(DataConnection.SqlQuery(commandtext, take));
        }

        public string SqlQueryUniq(string pQuery)
        {
            return DataConnection.SqlQueryUniq(pQuery);
        }

        /// <summary>
        /// Any failure is rethrown as DataAccessLayerException built from the message alone. The
        /// original exception type and stack trace are not attached.
        /// </summary>
        public int SqlExecute(string pQuery)
        {
            try
            {
                return DataConnection.SqlExecute(pQuery);
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Query, single value and command with parameters: each PairColumnValue becomes @Column.
        /// </summary>
        public TableControl SqlQuery(string commandtext, params PairColumnValue[] parameters)
        {
            return new TableControl(DataConnection.SqlQuery(commandtext, parameters));
        }

        public string SqlQueryUniq(string commandtext, params PairColumnValue[] parameters)
        {
            return DataConnection.SqlQueryUniq(commandtext, parameters);
        }

        public int SqlExecute(string commandtext, params PairColumnValue[] parameters)
        {
            // Delegates to the full overload with timeout 0, no transaction, command type 0 and no
            // retries, so it gets the same exception wrapping.
            return SqlExecute(commandtext, parameters, 0, null, 0, 0);
        }

        /// <summary>
        /// Query with parameters (each PairColumnValue becomes @Column), command timeout (0: the
        /// provider's), command type (0: text) and transaction (null: a connection of its own).
        /// </summary>
        public TableControl SqlQuery(string commandtext, string sortexpression, int skip, int take,
            IEnumerable<PairColumnValue> parameters, int commandTimeout, CommandType commandType, DbTransaction transaction)
        {
            return new TableControl(DataConnection.SqlQuery(commandtext, sortexpression, skip, take, parameters, commandTimeout, commandType, transaction));
        }

        /// <summary>
        /// Runs a command with parameters (each PairColumnValue becomes @Column), command timeout,
        /// transaction, command type, and how many times to run it again when the database refuses it.
        /// </summary>
        public int SqlExecute(string commandtext, IEnumerable<PairColumnValue> parameters, int commandTimeout,
            DbTransaction transaction, CommandType commandType, int retries)
        {
            try
            {
                return DataConnection.SqlExecute(commandtext, parameters, commandTimeout, transaction, commandType, retries);
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        #endregion query methods

        #region digito verificador

        /// <summary>
        /// Checks numDado as twelve base characters followed by numDig check digits, each computed
        /// from everything before it. Each pass weights the digits from the rightmost leftward,
        /// starting at 2 − j, raising the weight by one and wrapping it back to 2 once it passes
        /// limMult. The first character is never weighted. The digit is (sum × 10) mod 11 mod 10,
        /// with 0 written as 1. Example with numDig 1 and limMult 9: base 000000000001 gives sum
        /// 1×2 = 2, then 20 mod 11 = 9, so only 0000000000019 passes.
        /// </summary>
        public bool ValidaDigitoVerificador(string numDado, int numDig, int limMult)
        {
            try
            {
                string lnDado = "";
                string lcMult = "";
                // Only the first twelve characters are kept, and the check digits are rebuilt from
                // them. A shorter, null or non-numeric input throws and ends in false.
                lnDado = numDado.Substring(0, 12);
                int joker;
                int i, j;
                for (j = 0; j < numDig; j++)
                {
                    i = 0;
                    // Each further digit starts its weight one lower: 2 for the first, 1 for the
                    // second, 0 for the third, before wrapping.
                    joker = 2 - j;
                    // Stops at k = 1, so index 0 adds nothing. As lnDado grows by one digit per
                    // pass, later passes also weight the digits already appended.
                    for (int k = lnDado.Length - 1; k >= 1; k--)
                    {
                        i = i + joker * Convert.ToInt32(lnDado.Substring(k, 1));
                        joker++;
                        if (joker > limMult)
                            joker = 2;
                    }
                    // Remainders 0 and 10 both give "0" here, which becomes "1" below. Second
                    // digit of the example: 0000000000019 weighs 9×1 + 1×2 = 11, and 110 mod 11 =
                    // 0, so the digit is 1. With numDig 2, 00000000000191 passes.
                    lcMult = ((i * 10) % 11 % 10).ToString();
                    lnDado = lnDado + (lcMult == "0" ? "1" : lcMult);
                }

                // The whole string must match, so extra trailing characters fail. With numDig 0,
                // only an exactly twelve-character input passes.
                return lnDado == numDado;
            }
            catch
            {
                // Any exception counts as an invalid number rather than reaching the caller.
                return false;
            }
        }

        #endregion

        #region AcessoGerencial

        public abstract Vendedor ValidaGerente(string gerente, string codLoja, string senha);

        public abstract Vendedor ValidaGerenteComParamPerfil(string gerente, string codLoja, string senha);

        public abstract void SaveLogAutorizacao(string codigoFilial, string codigoVendedor, string codigoGerente,
                                        string autorizacao, string motivo, string motivoPreDefinido);

        /// <summary>
        /// The seller whose login is chaves (UsuarioLogadoId and IsGerente read it).
        /// </summary>
        protected abstract Vendedor GetUsuario(string chaves);

        #endregion AcessoGerencial


        #region Parametros

        /// <summary>
        /// Filled lazily. When the session has no id, the seller is looked up by the login name and
        /// both UsuarioLogadoId and IsGerente are stored. If no seller is found, null and false are
        /// stored, and the next read looks up again.
        /// </summary>
        public string UsuarioLogadoId
        {
            get
            {
                if (string.IsNullOrEmpty(Context.Session["UsuarioLogadoId"] as string))
                {
                    Vendedor vendedor = GetUsuario(Context.User.Identity.Name);
                    // Uses the IsGerente setter, not its getter, so the two lazy getters never
                    // call each other.
                    IsGerente = vendedor?.IndicaGerente ?? false;
                    UsuarioLogadoId = vendedor?.Codigo;
                }
                return Context.Session["UsuarioLogadoId"] as string;
            }
            set
            {
                Context.Session["UsuarioLogadoId"] = value;
            }
        }

        /// <summary>
        /// The lookup repeats whenever the stored flag reads false. For a user who is not a
        /// manager, every read therefore queries GetUsuario again. It also overwrites
        /// UsuarioLogadoId with the seller's code.
        /// </summary>
        public bool IsGerente
        {
            get
            {
                if (!Context.Session["IsGerente"].ToBoolean())
                {
                    Vendedor vendedor = GetUsuario(Context.User.Identity.Name);
                    IsGerente = vendedor.IndicaGerente;
                    UsuarioLogadoId = vendedor.Codigo;
                }
                return Context.Session["IsGerente"].ToBoolean();
            }
            set
            {
                Context.Session["IsGerente"] = value;
            }
        }



        /// <summary>
        /// This flag and Nativo go through ToBoolean. The flags further down cast the session value
        /// with (bool).
        /// </summary>
        public bool AcessoGerencialAtivo
        {
            get
            {
                return Context.Session["AcessoGerencialAtivo"].ToBoolean();
            }
            set
            {
                Context.Session["AcessoGerencialAtivo"] = value;
            }
        }

        /// <summary>
        /// Read from the application's appSettings, not the session. It is the same for every user
        /// and cannot be changed through this class.
        /// </summary>
        public bool Nativo
        {
            get
            {
                return ConfigurationManager.AppSettings["Nativo"].ToBoolean();
            }
        }

        /// <summary>
        /// From here on, each bool flag unboxes its session entry with a cast. Reading one before
        /// it was set (null) throws NullReferenceException, and a value of another type throws
        /// InvalidCastException. Each entry must therefore be set first; the setters store the
        /// boxed value as given.
        /// </summary>
        public bool CadastroCPFObrigatorio
        {
            get
            {
                return (bool)_mContext.Session["CadastroCPFObrigatorio"];
            }
            set
            {
                _mContext.Session["CadastroCPFObrigatorio"] = value;
            }
        }

        public bool MiniaturaProduto
        {
            get
            {
                return (bool)_mContext.Session["MiniaturaProduto"];
            }
            set
            {
                _mContext.Session["MiniaturaProduto"] = value;
            }
        }

        public bool RelatorioLinha
        {
            get
            {
                return (bool)_mContext.Session["RelatorioLinha"];
            }
            set
            {
                _mContext.Session["RelatorioLinha"] = value;
            }
        }


        public bool ControleCego
        {
            get
            {
                return (bool)_mContext.Session["ControleCego"];
            }
            set
            {
                _mContext.Session["ControleCego"] = value;
            }
        }

        public bool UsaSAD
        {
            get
            {
                return (bool)_mContext.Session["UsaSAD"];
            }
            set
            {
                _mContext.Session["UsaSAD"] = value;
            }
        }

        public bool UsaPOS
        {
            get
            {
                return (bool)_mContext.Session["UsaPOS"];
            }
            set
            {
                _mContext.Session["UsaPOS"] = value;
            }
        }

        public bool UsaCalvoZaPay
        {
            get
            {
                return (bool)_mContext.Session["UsaCalvoZaPay"];
            }
            set
            {
                _mContext.Session["UsaCalvoZaPay"] = value;
            }
        }

        public bool ImportarPreVenda
        {
            get
            {
                return (bool)_mContext.Session["ImportarPreVenda"];
            }
            set
            {
                _mContext.Session["ImportarPreVenda"] = value;
            }
        }

        public bool VendedorModal
        {
            get
            {
                return (bool)_mContext.Session["VendedorModal"];
            }
            set
            {
                _mContext.Session["VendedorModal"] = value;
            }
        }

        public bool CancelamentoRetroativo
        {
            get
            {
                return (bool)_mContext.Session["CancelamentoRetroativo"];
            }
            set
            {
                _mContext.Session["CancelamentoRetroativo"] = value;
            }
        }

        public bool UtilizaVendedorUsuario
        {
            get
            {
                return (bool)_mContext.Session["UtilizaVendedorUsuario"];
            }
            set
            {
                _mContext.Session["UtilizaVendedorUsuario"] = value;
            }
        }

        public bool AlteraPrecoTroca
        {
            get
            {
                return (bool)_mContext.Session["AlteraPrecoTroca"];
            }
            set
            {
                _mContext.Session["AlteraPrecoTroca"] = value;
            }
        }

        public bool ValidaRegraLimiteParcela
        {
            get
            {
                return (bool)_mContext.Session["ValidaRegraLimiteParcela"];
            }
            set
            {
                _mContext.Session["ValidaRegraLimiteParcela"] = value;
            }
        }

        public bool GerenteAcrescimo
        {
            get
            {
                return (bool)_mContext.Session["GerenteAcrescimo"];
            }
            set
            {
                _mContext.Session["GerenteAcrescimo"] = value;
            }
        }

        public bool LimitaParc
        {
            get
            {
                return (bool)_mContext.Session["LimitaParc"];
            }
            set
            {
                _mContext.Session["LimitaParc"] = value;
            }
        }

        public bool AplicaAcrescimoItem
        {
            get
            {
                return (bool)_mContext.Session["AplicaAcrescimoItem"];
            }
            set
            {
                _mContext.Session["AplicaAcrescimoItem"] = value;
            }
        }

        public bool GerenteAcrescimoItem
        {
            get
            {
                return (bool)_mContext.Session["GerenteAcrescimoItem"];
            }
            set
            {
                _mContext.Session["GerenteAcrescimoItem"] = value;
            }
        }

        public bool TrocaAniversarioCliente
        {
            get
            {
                return (bool)_mContext.Session["TrocaAniversarioCliente"];
            }
            set
            {
                _mContext.Session["TrocaAniversarioCliente"] = value;
            }
        }

        public bool ClientePadrao
        {
            get
            {
                return (bool)_mContext.Session["ClientePadrao"];
            }
            set
            {
                _mContext.Session["ClientePadrao"] = value;
            }
        }

        public bool ProdutoTransf
        {
            get
            {
                return (bool)_mContext.Session["ProdutoTransf"];
            }
            set
            {
                _mContext.Session["ProdutoTransf"] = value;
            }
        }

        public bool TabelaSat
        {
            get
            {
                return (bool)_mContext.Session["TabelaSat"];
            }
            set
            {
                _mContext.Session["TabelaSat"] = value;
            }
        }

        public bool LancamentoCaixaSimples
        {
            get
            {
                return (bool)_mContext.Session["LancamentoCaixaSimples"];
            }
            set
            {
                _mContext.Session["LancamentoCaixaSimples"] = value;
            }
        }

        public bool TerminalUnico
        {
            get
            {
                return (bool)_mContext.Session["TerminalUnico"];
            }
            set
            {
                _mContext.Session["TerminalUnico"] = value;
            }
        }

        /// <summary>
        /// String settings such as this one call ToString on the session value. An unset entry
        /// throws NullReferenceException, and any stored object comes back as its text.
        /// </summary>
        public string TerminalCorrente
        {
            get
            {
                return _mContext.Session["TerminalCorrente"].ToString();
            }
            set
            {
                _mContext.Session["TerminalCorrente"] = value;
            }
        }

        public bool AniversarioObrigatorio
        {
            get
            {
                return (bool)_mContext.Session["AniversarioObrigatorio"];
            }
            set
            {
                _mContext.Session["AniversarioObrigatorio"] = value;
            }
        }

        public bool RestricoesPerfilUsuario
        {
            get
            {
                return (bool)_mContext.Session["RestricoesPerfilUsuario"];
            }
            set
            {
                _mContext.Session["RestricoesPerfilUsuario"] = value;
            }
        }

        public bool DocAutoObrigatorio
        {
            get
            {
                return (bool)_mContext.Session["DocAutoObrigatorio"];
            }
            set
            {
                _mContext.Session["DocAutoObrigatorio"] = value;
            }
        }

        public bool TrazerCpfCliente
        {
            get
            {
                return (bool)_mContext.Session["TrazerCpfCliente"];
            }
            set
            {
                _mContext.Session["TrazerCpfCliente"] = value;
            }
        }

        public bool BuscarNotaLocal
        {
            get
            {
                return (bool)_mContext.Session["BuscarNotaLocal"];
            }
            set
            {
                _mContext.Session["BuscarNotaLocal"] = value;
            }
        }

        public string TentativasFechamento
        {
            get
            {
                return _mContext.Session["TentativasFechamento"].ToString();
            }
            set
            {
                _mContext.Session["TentativasFechamento"] = value;
            }
        }

        public string TermosFechamento
        {
            get
            {
                return _mContext.Session["TermosFechamento"].ToString();
            }
            set
            {
                _mContext.Session["TermosFechamento"] = value;
            }
        }

        public string SlipTrocaMsg
        {
            get
            {
                return _mContext.Session["SlipTrocaMsg"].ToString();
            }
            set
            {
                _mContext.Session["SlipTrocaMsg"] = value;
            }
        }

        public string TipoDebitoTef
        {
            get
            {
                return _mContext.Session["TipoDebitoTef"].ToString();
            }
            set
            {
                _mContext.Session["TipoDebitoTef"] = value;
            }
        }

        public string TipoCreditoTef
        {
            get
            {
                return _mContext.Session["TipoCreditoTef"].ToString();
            }
            set
            {
                _mContext.Session["TipoCreditoTef"] = value;
            }
        }

        public string ClientePadraoCodigo
        {
            get
            {
                return _mContext.Session["ClientePadraoCodigo"].ToString();
            }
            set
            {
                _mContext.Session["ClientePadraoCodigo"] = value;
            }
        }

        public string ClientePadraoNome
        {
            get
            {
                return _mContext.Session["ClientePadraoNome"].ToString();
            }
            set
            {
                _mContext.Session["ClientePadraoNome"] = value;
            }
        }

        public string InformarDivergencia
        {
            get
            {
                return _mContext.Session["InformarDivergencia"].ToString();
            }
            set
            {
                _mContext.Session["InformarDivergencia"] = value;
            }
        }

        public bool ClienteOutrasFiliais
        {
            get
            {
                return (bool)_mContext.Session["ClienteOutrasFiliais"];
            }
            set
            {
                _mContext.Session["ClienteOutrasFiliais"] = value;
            }
        }

        public bool EmiteNfeNfce
        {
            get
            {
                return (bool)_mContext.Session["EmiteNfeNfce"];
            }
            set
            {
                _mContext.Session["EmiteNfeNfce"] = value;
            }
        }

        public bool OperacaoPorFilial
        {
            get
            {
                return (bool)_mContext.Session["OperacaoPorFilial"];
            }
            set
            {
                _mContext.Session["OperacaoPorFilial"] = value;
            }
        }

        public bool AplicaAcrescimo
        {
            get
            {
                return (bool)_mContext.Session["AplicaAcrescimo"];
            }
            set
            {
                _mContext.Session["AplicaAcrescimo"] = value;
            }
        }

        public bool UtilizaGTIN
        {
            get
            {
                return (bool)_mContext.Session["UtilizaGTIN"];
            }
            set
            {
                _mContext.Session["UtilizaGTIN"] = value;
            }
        }

        public bool ServicoUpdatePrice
        {
            get
            {
                return (bool)_mContext.Session["ServicoUpdatePrice"];
            }
            set
            {
                _mContext.Session["ServicoUpdatePrice"] = value;
            }
        }

        public bool NotaObrigatoriaSaida
        {
            get
            {
                return (bool)_mContext.Session["NotaObrigatoriaSaida"];
            }
            set
            {
                _mContext.Session["NotaObrigatoriaSaida"] = value;
            }
        }

        public bool EstoqueFiliais
        {
            get
            {
                return (bool)_mContext.Session["EstoqueFiliais"];
            }
            set
            {
                _mContext.Session["EstoqueFiliais"] = value;
            }
        }

        public bool VendaUsuarioLogado
        {
            get
            {
                return (bool)_mContext.Session["VendaUsuarioLogado"];
            }
            set
            {
                _mContext.Session["VendaUsuarioLogado"] = value;
            }
        }

        public bool VisualizaVendasDia
        {
            get
            {
                return (bool)_mContext.Session["VisualizaVendasDia"];
            }
            set
            {
                _mContext.Session["VisualizaVendasDia"] = value;
            }
        }

        public bool TicketPersonalizado
        {
            get
            {
                return (bool)_mContext.Session["TicketPersonalizado"];
            }
            set
            {
                _mContext.Session["TicketPersonalizado"] = value;
            }
        }

        public bool PermiteImpressaoNFEVenda
        {
            get
            {
                return (bool)_mContext.Session["PermiteImpressaoNFEVenda"];
            }
            set
            {
                _mContext.Session["PermiteImpressaoNFEVenda"] = value;
            }
        }

        public bool PermiteVendaSemCliente
        {
            get
            {
                return (bool)_mContext.Session["PermiteVendaSemCliente"];
            }
            set
            {
                _mContext.Session["PermiteVendaSemCliente"] = value;
            }
        }

        public bool MostraRelVendedor
        {
            get
            {
                return (bool)_mContext.Session["MostraRelVendedor"];
            }
            set
            {
                _mContext.Session["MostraRelVendedor"] = value;
            }
        }

        public bool BoletaObrigatoria
        {
            get
            {
                return (bool)_mContext.Session["BoletaObrigatoria"];
            }
            set
            {
                _mContext.Session["BoletaObrigatoria"] = value;
            }
        }

        public bool MultiplosVendedores
        {
            get
            {
                return (bool)_mContext.Session["MultiplosVendedores"];
            }
            set
            {
                _mContext.Session["MultiplosVendedores"] = value;
            }
        }

        public bool MostraConsultaEstoqueHome
        {
            get
            {
                return (bool)_mContext.Session["MostraConsultaEstoqueHome"];
            }
            set
            {
                _mContext.Session["MostraConsultaEstoqueHome"] = value;
            }
        }

        public bool AlteraVendedor
        {
            get
            {
                return (bool)_mContext.Session["AlteraVendedor"];
            }
            set
            {
                _mContext.Session["AlteraVendedor"] = value;
            }
        }

        public bool LancamentoFidelidade
        {
            get
            {
                return (bool)_mContext.Session["LancamentoFidelidade"];
            }
            set
            {
                _mContext.Session["LancamentoFidelidade"] = value;
            }
        }

        /// <summary>
        /// Unlike the ToString-based string settings, this cast returns null for an unset entry. It
        /// throws InvalidCastException for a non-string value.
        /// </summary>
        public string AutorizaMovimentacao
        {
            get
            {
                return (string)_mContext.Session["AutorizaMovimentacao"];
            }
            set
            {
                _mContext.Session["AutorizaMovimentacao"] = value;
            }
        }

        public bool GradeEntradaSaida
        {
            get
            {
                return (bool)_mContext.Session["GradeEntradaSaida"];
            }
            set
            {
                _mContext.Session["GradeEntradaSaida"] = value;
            }
        }

        public bool EditaItemSaida
        {
            get
            {
                return (bool)_mContext.Session["EditaItemSaida"];
            }
            set
            {
                _mContext.Session["EditaItemSaida"] = value;
            }
        }

        public bool SlipTrocaCustom
        {
            get
            {
                return (bool)_mContext.Session["SlipTrocaCustom"];
            }
            set
            {
                _mContext.Session["SlipTrocaCustom"] = value;
            }
        }

        public bool TerminalVenda
        {
            get
            {
                return (bool)_mContext.Session["TerminalVenda"];
            }
            set
            {
                _mContext.Session["TerminalVenda"] = value;
            }
        }

        public bool VendedorVenda
        {
            get
            {
                return (bool)_mContext.Session["VendedorVenda"];
            }
            set
            {
                _mContext.Session["VendedorVenda"] = value;
            }
        }

        public bool GerenteVendaTerminal
        {
            get
            {
                return (bool)_mContext.Session["GerenteVendaTerminal"];
            }
            set
            {
                _mContext.Session["GerenteVendaTerminal"] = value;
            }
        }

        public bool NovoClienteCEPObrigatorio
        {
            get
            {
                return (bool)_mContext.Session["NovoClienteCEPObrigatorio"];
            }
            set
            {
                _mContext.Session["NovoClienteCEPObrigatorio"] = value;
            }
        }
        #endregion Parametros


        #region LicencaIntegrador

        public abstract void CheckLicencaTrayServiceSAT();

        public abstract void CheckLicencaTrayService();

        public abstract void CheckLicenca();

        #endregion


        #region WEBPDV

        /// <summary>
        /// Salva na tabela de parâmetros
        /// </summary>
        public void SaveLicenca(string licenca)
        {
            // Goes through Config, which is null without a session or before the terminal config
            // is stored, so the call needs both. The parameter key is the only difference from
            // SaveLicencaProcesso.
            Config.SaveParametro("PDV.Licenca", licenca);
            // Runs only after the parameter is saved, so the config the derived layer rebuilds can
            // read the new licence.
            RecreateConfig();
        }
        /// <summary>
        /// Salva na tabela de parâmetros
        /// </summary>
        public void SaveLicencaProcesso(string licenca)
        {
            // Same two steps as SaveLicenca under another parameter key.
            Config.SaveParametro("B2uLicenca", licenca);
            RecreateConfig();
        }

        #endregion WEBPDV

    }
}
