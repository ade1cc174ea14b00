using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Xml;

namespace jalriren.libvloja
{
    public class Manager : IManager
    {
        HttpContext _mContext;
        public Manager()
            : this(HttpContext.Current)
        {
        }

        public Manager(HttpContext pContext)
        {
            _mContext = pContext;
            if (pContext == null || pContext.Session == null)
                return;
            if (pContext != null && pContext.Session["Connection"] == null)
            {
                pContext.Session.Add("Connection", new DataConnection());
            }
            if (pContext != null && pContext.Session["Terminal"] != null)
            {
                ((Config)pContext.Session["Terminal"]).Context = pContext;
            }
            if (pContext != null && pContext.Session["Pedido"] != null)
            {
                ((Pedido)pContext.Session["Pedido"]).Context = pContext;
            }

            if (pContext != null && pContext.Session["Payment"] != null)
            {
                ((Pagamento)pContext.Session["Payment"]).Context = pContext;
            }
        }

        public void CreateConfig()
        {
            if (_mContext.Session["Terminal"] == null)
                _mContext.Session["Terminal"] = new Config(this);
            if (_mContext.Session["Pedido"] == null)
                _mContext.Session["Pedido"] = new Pedido(this);
            if (_mContext.Session["Payment"] == null)
                _mContext.Session["Payment"] = new Pagamento(this);
        }

        public void RecreateConfig()
        {
            _mContext.Session["Terminal"] = new Config(this);
            _mContext.Session["Pedido"] = new Pedido(this);
            _mContext.Session["Payment"] = new Pagamento(this);
        }

        public void ClearClient()
        {
            Cliente = null;
        }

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

        #endregion query methods

        #region digito verificador

        public bool ValidaDigitoVerificador(string numDado, int numDig, int limMult)
        {
            try
            {
                string lnDado = "";
                string lcMult = "";
                lnDado = numDado.Substring(0, 12);
                int joker;
                int i, j;
                for (j = 0; j < numDig; j++)
                {
                    i = 0;
                    joker = 2 - j;
                    for (int k = lnDado.Length - 1; k >= 1; k--)
                    {
                        i = i + joker * Convert.ToInt32(lnDado.Substring(k, 1));
                        joker++;
                        if (joker > limMult)
                            joker = 2;
                    }
                    lcMult = ((i * 10) % 11 % 10).ToString();
                    lnDado = lnDado + (lcMult == "0" ? "1" : lcMult);
                }

                return lnDado == numDado;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region AcessoGerencial

        public Vendedor ValidaGerente(string gerente, string codLoja, string senha)
        {
            string qry = string.Format(@"SELECT * From loja_vendedores where codigo_filial = '{0}' and acesso_gerencial = 1 and (vendedor = '{1}' or VENDEDOR_APELIDO = '{1}') and PWDCOMPARE('{2}', Senha, 0) = 1", codLoja?.Replace("'", "''"), gerente?.Replace("'", "''"), senha?.Replace("'", "''"));
            TableControl tbGerente = SqlQuery(qry);
            Vendedor resultado = tbGerente.DataTable.Select().ToList().Select(_item => new Vendedor
            {
                Codigo = _item["VENDEDOR"]?.ToString()?.TrimEnd(),
                Nome = _item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
            }).ToList().FirstOrDefault();
            return resultado;
        }

        public Vendedor ValidaGerenteComParamPerfil(string gerente, string codLoja, string senha)
        {
            string qry = string.Format(@"SELECT * From loja_vendedores where codigo_filial = '{0}' and (GERENTE = 1 OR acesso_gerencial = 1) and (vendedor = '{1}' or VENDEDOR_APELIDO = '{1}') and PWDCOMPARE('{2}', Senha, 0) = 1", codLoja?.Replace("'", "''"), gerente?.Replace("'", "''"), senha?.Replace("'", "''"));
            TableControl tbGerente = SqlQuery(qry);
            Vendedor resultado = tbGerente.DataTable.Select().ToList().Select(_item => new Vendedor
            {
                Codigo = _item["VENDEDOR"]?.ToString()?.TrimEnd(),
                Nome = _item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
            }).ToList().FirstOrDefault();
            return resultado;
        }

        public void SaveLogAutorizacao(string codigoFilial, string codigoVendedor, string codigoGerente,
                                        string autorizacao, string motivo, string motivoPreDefinido)
        {
            DataQuery dq = new DataQuery("LOJA_AUTORIZACAO_LOG");
            dq.AddColumnItem(new PairColumnValue("ID                    ", Guid.NewGuid().ToString(), true));
            dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL         ", codigoFilial));
            dq.AddColumnItem(new PairColumnValue("VENDEDOR              ", codigoVendedor));
            dq.AddColumnItem(new PairColumnValue("GERENTE               ", codigoGerente));
            dq.AddColumnItem(new PairColumnValue("AUTORIZACAO           ", autorizacao));
            dq.AddColumnItem(new PairColumnValue("MOTIVO                ", motivo));
            dq.AddColumnItem(new PairColumnValue("MOTIVOPREDEFINIDO     ", motivoPreDefinido));
            dq.AddColumnItem(new PairColumnValue("DATA_HORA             ", DateTime.Now.ToSqlString()));
            if (autorizacao.Contains('#'))
            {
                if (autorizacao.Contains("ticket"))
                {
                    dq.AddColumnItem(new PairColumnValue("ticket", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "")));
                    //Não insere os acrescimos e os descontos para o pedido, pois o mesmo ficará em aberto e no update despertará comportamentos inesperados.
                    if (!autorizacao.ToLower().Contains("desconto") && !autorizacao.ToLower().Contains("acrescimo"))
                        dq.AddWhereItem(new PairColumnValue("ticket", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "")));
                }
                else
                {
                    dq.AddColumnItem(new PairColumnValue("pedido", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "").ToInt32() * -1));
                    //Não insere os acrescimos e os descontos para o pedido, pois o mesmo ficará em aberto e no update despertará comportamentos inesperados.
                    if (!autorizacao.ToLower().Contains("desconto") && !autorizacao.ToLower().Contains("acrescimo"))
                        dq.AddWhereItem(new PairColumnValue("pedido", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "").ToInt32() * -1));
                }
                //Devemos tentar atualizar primeiro, se não afetar linhas insere.
                if (!autorizacao.ToLower().Contains("desconto") && !autorizacao.ToLower().Contains("acrescimo"))
                {
                    int linhasAfetadas = SqlExecute(dq.UpdateString());
                    if (linhasAfetadas == 0)
                    {
                        //Primeira insert para a loja atual.
                        SqlExecute(dq.InsertString());
                    }
                }
                else
                    SqlExecute(dq.InsertString());
            }
            else
                SqlExecute(dq.InsertString());
        }
        #endregion AcessoGerencial


        #region Parametros

        public string UsuarioLogadoId
        {
            get
            {
                if (Context.Session["UsuarioLogadoId"].ToString() != "" && Context.Session["UsuarioLogadoId"].ToString() != null)
                {
                    Vendedor vendedor = GetUsuario(Context.User.Identity.Name);
                    IsGerente = vendedor.IndicaGerente;
                    UsuarioLogadoId = vendedor.Codigo;
                }
                return Context.Session["UsuarioLogadoId"].ToString();
            }
            set
            {
                Context.Session["UsuarioLogadoId"] = value;
            }
        }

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

        public bool Nativo
        {
            get
            {
                return ConfigurationManager.AppSettings["Nativo"].ToBoolean();
            }
        }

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

        public void CheckLicencaTrayServiceSAT()
        {
            string licenca = Config.GetSqlParam("B2uLicenca");
            try
            {
                Context.Session["Licenciado"] = false;
                Manager manager = new Manager(HttpContext.Current);
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                {
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");
                }
                string cgc_cpf = SqlQueryUniq(string.Format("SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{0}'", Config.CodLoja.Replace("'", "''")))?.ToString().Trim();

                if (string.IsNullOrWhiteSpace(cgc_cpf))
                {
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");
                }
                string dias = manager.Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA")?.ToString();

                string licencaDecript = DSKLicense.Validator.Decriptar(licenca);

                DSKLicense.Validator validador = new DSKLicense.Validator();
                XmlDocument xmlLicenca = new XmlDocument();
                try
                {
                    xmlLicenca.LoadXml(licencaDecript);
                }
                catch { };
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                XmlNodeList filiais = xmlLicenca.GetElementsByTagName("filial");
                bool appValido = false;
                for (int i = 0; i < filiais.Count; i++)
                {
                    XmlNode Filial = filiais.Item(i);
                    if (cgc_cpf == Filial["cnpj"].InnerText)
                    {
                        if (Filial["app"] != null)
                            if (Filial["app"].InnerText.Contains("b864c1c4")) appValido = true;
                    }
                }
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");
                validador.Content = licenca;
                validador.ValidarLicenca(cgc_cpf);
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                e.HelpLink = "0";  //Licenca proxima da expiração
                throw new LicenseWarningException(e.Message, e);
            }
            catch (DSKLicense.Validator.eExpiredDate e)
            {
                e.HelpLink = "1";  //Licenca expirada
                throw new LicenseException("A licença de utilização do sistema expirou.", e);
            }
            catch (DSKLicense.Validator.eInvalidLicense e)
            {
                throw new LicenseException("Esta loja precisa ativar o seu licenciamento", e);
            }
            catch (DSKLicense.Validator.eNotAllowedCNPJ e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (FormatException ex)
            {
                throw new LicenseException("O formato da licença não está correto", ex);
            }
            catch (System.Security.Cryptography.CryptographicException ec)
            {
                throw new LicenseException("O formato da licença não está correto", ec);
            }
            catch (Exception eg)
            {
                throw new LicenseException("Ocorreu uma exceção ao validar a licença", eg);
            }

        }

        public void CheckLicencaTrayService()
        {
            string licenca = Config.GetSqlParam("PDV.Licenca");
            try
            {
                Context.Session["Licenciado"] = false;
                Manager manager = new Manager(HttpContext.Current);
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                {
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");
                }
                string cgc_cpf = SqlQueryUniq(string.Format("SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{0}'", Config.CodLoja.Replace("'", "''")))?.ToString().Trim();

                if (string.IsNullOrWhiteSpace(cgc_cpf))
                {
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");
                }
                string dias = manager.Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA")?.ToString();

                string licencaDecript = DSKLicense.Validator.Decriptar(licenca);

                DSKLicense.Validator validador = new DSKLicense.Validator();
                XmlDocument xmlLicenca = new XmlDocument();
                try
                {
                    xmlLicenca.LoadXml(licencaDecript);
                }
                catch { };
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                XmlNodeList filiais = xmlLicenca.GetElementsByTagName("filial");
                bool appValido = false;
                for (int i = 0; i < filiais.Count; i++)
                {
                    XmlNode Filial = filiais.Item(i);
                    if (cgc_cpf == Filial["cnpj"].InnerText)
                    {
                        if (Filial["app"] != null)
                            if (Filial["app"].InnerText.Contains("b864c1c4")) appValido = true;
                    }
                }
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");
                validador.Content = licenca;
                validador.ValidarLicenca(cgc_cpf);
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                e.HelpLink = "0";  //Licenca proxima da expiração
                throw new LicenseWarningException(e.Message, e);
            }
            catch (DSKLicense.Validator.eExpiredDate e)
            {
                e.HelpLink = "1";  //Licenca expirada
                throw new LicenseException("A licença de utilização do sistema expirou.", e);
            }
            catch (DSKLicense.Validator.eInvalidLicense e)
            {
                throw new LicenseException("Esta loja precisa ativar o seu licenciamento", e);
            }
            catch (DSKLicense.Validator.eNotAllowedCNPJ e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (FormatException ex)
            {
                throw new LicenseException("O formato da licença não está correto", ex);
            }
            catch (System.Security.Cryptography.CryptographicException ec)
            {
                throw new LicenseException("O formato da licença não está correto", ec);
            }
            catch (Exception eg)
            {
                throw new LicenseException("Ocorreu uma exceção ao validar a licença", eg);
            }

        }

        public void CheckLicenca()
        {
            if (Context.Session["Licenciado"].ToBoolean())
                return;

            string licenca = Config.GetSqlParam("PDV.Licenca");
            try
            {
                Context.Session["Licenciado"] = false;
                Manager manager = new Manager(HttpContext.Current);
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                {
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");
                }

                string cgc_cpf = SqlQueryUniq(string.Format("SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{0}'", Config.CodLoja.Replace("'", "''")))?.ToString().Trim();

                if (string.IsNullOrWhiteSpace(cgc_cpf))
                {
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");
                }

                string dias = manager.Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA")?.ToString();

                DSKLicense.Validator validador = new DSKLicense.Validator();
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                string licencaDecript = DSKLicense.Validator.Decriptar(licenca);
                XmlDocument xmlLicenca = new XmlDocument();
                try
                {
                    xmlLicenca.LoadXml(licencaDecript);
                }
                catch { };
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                XmlNodeList filiais = xmlLicenca.GetElementsByTagName("filial");
                bool appValido = false;
                for (int i = 0; i < filiais.Count; i++)
                {
                    XmlNode Filial = filiais.Item(i);
                    if (cgc_cpf == Filial["cnpj"].InnerText)
                    {
                        if (Filial["app"] != null)
                            if (Filial["app"].InnerText.Contains("949a9296") || Filial["app"].InnerText.Contains("dc4404ff")) appValido = true;
                    }
                }
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");
                validador.Content = licenca;
                validador.ValidarLicenca(cgc_cpf);
                Context.Session["Licenciado"] = true;
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                e.HelpLink = "0";  //Licenca proxima da expiração
                throw new LicenseWarningException(e.Message, e);
            }
            catch (DSKLicense.Validator.eExpiredDate e)
            {
                e.HelpLink = "1";  //Licenca expirada
                throw new LicenseException("A licença de utilização do sistema expirou.", e);
            }
            catch (DSKLicense.Validator.eInvalidLicense e)
            {
                throw new LicenseException("Esta loja precisa ativar o seu licenciamento", e);
            }
            catch (DSKLicense.Validator.eNotAllowedCNPJ e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (FormatException ex)
            {
                throw new LicenseException("O formato da licença não está correto", ex);
            }
            catch (System.Security.Cryptography.CryptographicException ec)
            {
                throw new LicenseException("O formato da licença não está correto", ec);
            }
            catch (Exception eg)
            {
                throw new LicenseException("Ocorreu uma exceção ao validar a licença", eg);
            }

        }
        #endregion

        private string GetQueryAll(string chaves)
        {
            string sql = string.Format(@"SELECT A.*, B.FILIAL
                        from LOJA_VENDEDORES A
                            join LOJAS_VAREJO B on A.CODIGO_FILIAL = B.CODIGO_FILIAL
                        where A.CODIGO_FILIAL = '{0}' and (DATA_DESATIVACAO is null or DATA_DESATIVACAO >= getdate())", Config.CodLoja?.Replace("'", "''"));

            string keys = string.Empty;
            if (!string.IsNullOrWhiteSpace(chaves))
                keys += string.Format(@" and vendedor + coalesce(nome_vendedor, '') + coalesce(vendedor_apelido, '') like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(keys))
                sql = string.Format(@"select * from ({0}) as a where {1}", sql, keys.Substring(5));
            return sql;
        }
        private Vendedor GetUsuario(string chaves)
        {
            TableControl tabela = SqlQuery(GetQueryAll(chaves));
            return tabela.DataTable.Select().ToList().Select(_item => new Vendedor
            {
                Codigo = _item["VENDEDOR"]?.ToString()?.TrimEnd(),
                Nome = _item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NOME_VENDEDOR"]?.ToString()?.TrimEnd(),
                IndicaGerente = _item["ACESSO_GERENCIAL"].ToBoolean()
            }).ToList().FirstOrDefault();
        }


        #region WEBPDV

        /// <summary>
        /// Salva na tabela de parâmetros
        /// </summary>
        public void SaveLicenca(string licenca)
        {
            Config.SaveParametro("PDV.Licenca", licenca);
            RecreateConfig();
        }
        /// <summary>
        /// Salva na tabela de parâmetros
        /// </summary>
        public void SaveLicencaProcesso(string licenca)
        {
            Config.SaveParametro("B2uLicenca", licenca);
            RecreateConfig();
        }

        #endregion WEBPDV

    }
}
