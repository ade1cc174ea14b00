/*
 * Reads and writes configuration parameters in the database and exposes the loaded settings as
 * properties of Config. SaveParametro turns a value into text, doubles its quotes and updates one
 * row chosen by parameter name, storing some named parameters in nota_programador instead of
 * valor_atual, then calls SetConfig. SaveParametroLoja upserts a store-level row keyed by
 * parameter name and the manager's store code. GetParametroLoja and GetParametro each read one row
 * back by name. The remaining members are plain settable properties with no logic of their own,
 * plus a write-only Context that forwards to the shared manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using System.Data;
using jalriren.entities;
using System.Web;

namespace jalriren.libvloja
{
    public partial class Config : IConfig
    {
        #region IConfig Members

        /// <summary>
        /// Persists one parameter as text in three steps: the value is normalised, single quotes in
        /// both name and value are doubled, and an UPDATE statement is picked by parameter name.
        /// The statement never inserts, so a name with no existing row changes nothing, yet
        /// SetConfig still runs afterwards.
        /// </summary>
        public void SaveParametro(string parametro, object valor)
        {
            
            // Null becomes an empty string so the type checks and ToString below never see null,
            // and the stored value is then ''.
            if (valor == null)
                valor = string.Empty;
            // Booleans are stored as the literals .T. and .F. (true gives valor_atual = '.T.'),
            // and DateTime goes through the ToSqlString extension. Any other type falls through to
            // its own ToString when the SQL text is built.
            if (valor.GetType() == typeof(bool))
                valor = (bool)valor ? ".T." : ".F.";
            else if (valor.GetType() == typeof(DateTime?))
                valor = ((DateTime?)valor)?.ToSqlString();
            else if (valor.GetType() == typeof(DateTime))
                valor = ((DateTime)valor).ToSqlString();

            // Doubling quotes keeps a value such as O'Neil inside the SQL literal as 'O''Neil'.
            var parametroSql = parametro?.Replace("'", "''");
            var valorSql = valor?.ToString().Replace("'", "''");

            // Default statement, where {0} is the name and {1} the value: it writes the new value,
            // moves the previous ult_atualizacao into penult_atualizacao and stamps
            // ult_atualizacao with the server clock via getdate().
            string sql = string.Format("update parametros set valor_atual = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            // From here each matching name replaces sql, so the last matching test decides the
            // statement. These variants clear valor_atual and keep the value in nota_programador,
            // which GetParametro returns as Campo.
            if (parametro == "PDV.Licenca") sql = string.Format("update parametros set valor_atual = '', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            if (parametro == "Migrate.SAT.SignAC") sql = string.Format("update parametros set valor_atual = '', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            if (parametro == "TermosFechamento") sql = string.Format("update parametros set valor_atual = '', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            if (parametro == "AdministradorasDePara") sql = string.Format("update parametros set valor_atual = '', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            // Unlike its neighbours, IndicaMulParaDePara writes the same text into both
            // valor_atual and nota_programador.
            if (parametro == "IndicaMulParaDePara") sql = string.Format("update parametros set valor_atual ='{1}', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            // These three names are compared case-insensitively, so a name such as sliptrocamsg
            // also routes its value to nota_programador. A null parametro throws
            // NullReferenceException at the first ToLower, before any SQL runs.
            if (parametro.ToLower() == "SlipTrocaMsg".ToLower() || parametro.ToLower() == "InfoAdicional".ToLower() || parametro.ToLower() == "PDV.Licenca".ToLower()) sql = string.Format("update parametros set valor_atual = '', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);
            // B2uLicenca is the one name routed to the ParametrosCalvoZa table rather than
            // parametros, again with the value in nota_programador.
            if (parametro == "B2uLicenca") sql = string.Format("update ParametrosCalvoZa set valor_atual = '', nota_programador = '{1}', penult_atualizacao = ult_atualizacao, ult_atualizacao = getdate() where parametro = '{0}'", parametroSql, valorSql);

            // The affected-row count is not checked here, unlike in SaveParametroLoja. If
            // SqlExecute throws, SetConfig is not reached.
            _manager.SqlExecute(sql);
            this.SetConfig();
        }

        /// <summary>
        /// Writes a store-scoped parameter as update-then-insert. The same DataQuery yields an
        /// UPDATE filtered by parameter name and the manager's CodLoja, and an INSERT of the same
        /// columns is issued only when that update touches no rows. The store code comes from
        /// _manager.Config, not from this instance's CodLoja property.
        /// </summary>
        public void SaveParametroLoja(ParametroLoja parametro)
        {
            DataQuery query = new DataQuery("PARAMETROS_LOJA");
            query.AddColumnItem(new PairColumnValue("PARAMETRO", parametro.Parametro, true));
            query.AddColumnItem(new PairColumnValue("CODIGO_FILIAL", _manager.Config.CodLoja, true));
            query.AddColumnItem(new PairColumnValue("VALOR_ATUAL", parametro.ValorAtual));
            // Each save also sets PERMITE_ALTERAR_NA_LOJA to true and LX_STATUS_PARAMETRO to 1,
            // overwriting whatever the row held.
            query.AddColumnItem(new PairColumnValue("PERMITE_ALTERAR_NA_LOJA", true));
            query.AddColumnItem(new PairColumnValue("LX_STATUS_PARAMETRO", 1));
            query.AddWhereItem(new PairColumnValue("PARAMETRO", parametro.Parametro));
            query.AddWhereItem(new PairColumnValue("CODIGO_FILIAL", _manager.Config.CodLoja));
            // A count of zero or below, for example when this store has no row for the name yet,
            // triggers the insert. A positive count ends the method.
            var numAfectados = _manager.SqlExecute(query.UpdateString());
            if (numAfectados <= 0)
                _manager.SqlExecute(query.InsertString());
        }

        /// <summary>
        /// Looks up a store parameter by name and returns the first row as a ParametroLoja, or null
        /// when none matches. The filter uses only Parametro, not CODIGO_FILIAL, so the result is
        /// whichever row the query returns first.
        /// </summary>
        public ParametroLoja GetParametroLoja(string nome)
        {
            var sql = string.Format("SELECT Parametro, Valor_Atual FROM Parametros_Loja WHERE Parametro = '{0}'", nome?.Replace("'", "''"));
            var retorno = _manager.SqlQuery(sql);
            // Each DataRow is mapped with trailing spaces trimmed so padded column text compares
            // cleanly, and a DBNull cell becomes an empty string through ToString.
            var data = retorno.DataTable.Select().ToList()
                .Select(item => new ParametroLoja()
                {
                    Parametro = item["Parametro"].ToString().TrimEnd(),
                    ValorAtual = item["Valor_Atual"].ToString().TrimEnd()
                }
                ).FirstOrDefault();
            return data;
        }

        /// <summary>
        /// Reads one row of the global Parametros table by name into a ParametroLoja, carrying
        /// NOTA_PROGRAMADOR in Campo. Values that SaveParametro routes to nota_programador are read
        /// back through Campo, since their valor_atual is saved as an empty string. Returns null
        /// when no row matches.
        /// </summary>
        public ParametroLoja GetParametro(string nome)
        {
            var sql = string.Format("SELECT Parametro, Valor_Atual, NOTA_PROGRAMADOR FROM Parametros WHERE Parametro = '{0}'", nome?.Replace("'", "''"));
            var retorno = _manager.SqlQuery(sql);
            var data = retorno.DataTable.Select().ToList()
                .Select(item => new ParametroLoja()
                {
                    Parametro = item["Parametro"].ToString().TrimEnd(),
                    ValorAtual = item["Valor_Atual"].ToString().TrimEnd(),
                    Campo = item["NOTA_PROGRAMADOR"].ToString().TrimEnd()
                }
                ).FirstOrDefault();
            return data;
        }

        /// <summary>
        /// Write-only: an assigned context goes straight to the shared manager and is not stored on
        /// Config, so there is no getter.
        /// </summary>
        public HttpContext Context
        {
            set 
            {
                _manager.Context = value;
            }
        }

        /// <summary>
        /// The properties below are plain auto-properties with no validation or defaults. They read
        /// as false, zero or null until something assigns them.
        /// </summary>
        public string Terminal { get; set; }
        public List<entities.TipoTerminal> TiposTerminal { get; set; }
        public string IP { get; set; }
        public bool UsaCmc7 { get; set; }
        public string NomeOperacao { get; set; }
        public bool AbreEstoque { get; set; }
        public string SequenciaCliente { get; set; }
        public int TipoArredondamentoNFE { get; set; }
        public bool BuscaClienteMarca { get; set; }
        public bool NFETrocaPorItem { get; set; }
        public string ModeloSAT { get; set; }
        public bool ChaveEntradaObrigatoria { get; set; }
        public bool TransferenciaPorRedeLoja { get; set; }
        public bool CancelaTEFIndividual { get; set; }
        public bool UtilizaPrecoPorFilial { get; set; }
        public bool AbreClientes { get; set; }
        public bool AbreReports { get; set; }
        public bool AbreConfiguracoes { get; set; }
        public bool StatusImagemCover { get; set; }
        public bool HabilitaLogo { get; set; }
        public bool BancoAtualizadoReforma { get; set; }
        public bool HabilitaPosicaoLogo { get; set; }
        public string PosicaoLogo { get; set; }
        public bool AbrePedidos { get; set; }
        public bool AbreConsulta { get; set; }
        public bool AbreConfere { get; set; }
        public bool AbrePrecos { get; set; }
        public bool AbreCaixa { get; set; }
        public bool PreVenda { get; set; }
        public bool PegaBoleta { get; set; }
        /// <summary>
        /// This CodLoja is separate from _manager.Config.CodLoja, which SaveParametroLoja uses for
        /// its key.
        /// </summary>
        public string CodLoja { get; set; }
        public entities.TabelaPreco TabPreco { get; set; }
        public entities.TabelaPreco TabCusto { get; set; }
        public bool PegaCliente { get; set; }
        public string UserId { get; set; }
        public string CodVendedor { get; set; }
        public bool AltDesc { get; set; }
        public int UsaOMNI { get; set; }
        public bool AltTabela { get; set; }
        public bool AltPreco { get; set; }
        public string CodOperacao { get; set; }
        public string PKT_LOJA_OPERACAO_OMNI { get; set; }
        public string TempoLimiteImpressaoNFCE { get; set; }
        public string InicioReformaTributaria { get; set; }
        public int TipoProcessoTroca { get; set; }
        public bool ExibeEstoqueVenda { get; set; }
        public bool UsaCredev { get; set; }
        public bool ExibeQtdeEstoqueVenda { get; set; }
        public bool ExibeEstoqueCor { get; set; }
        public string SerieNFETroca { get; set; }
        /// <summary>
        /// AdministradorasDePara and IndicaMulParaDePara share their names with parameters that
        /// SaveParametro stores through nota_programador.
        /// </summary>
        public string AdministradorasDePara { get; set; }
        public bool IndicaMulParaDePara { get; set; }
        public double DescLimite { get; set; }
        public double DescLimiteItem { get; set; }
        public double DescontoMaximo { get; set; }
        public double DescLimiteGerente { get; set; }
        public double DescLimiteItemGerente { get; set; }
        public double DescCalvoZa { get; set; }
        public double DescOperacao { get; set; }
        public double AcresOperacao { get; set; }
        public string NomeVendedor { get; set; }
        public bool PriorizaSAT { get; set; }
        public bool PermiteImpressaoNFEVenda { get; set; }
        public bool PermiteVendaSemCliente { get; set; }
        public bool MostraRelVendedor { get; set; }
        public int ImprimeTroca { get; set; }
        public string NomeLoja { get; set; }
        public string CNPJLoja { get; set; }
        public string Erro { get; set; }
        public int ItemReserva { get; set; }
        public string NomeMatriz { get; set; }
        public string CodMatriz { get; set; }
        public bool IsBackOffice { get; set; }
        public bool BloqueiaEstoque { get; set; }
        public bool BloqueiaTipoCliente { get; set; }
        public bool MostraConsultaEstoqueHome { get; set; }
        public bool AbateTransito { get; set; }
        public bool AltPrecoBruto { get; set; }
        public bool Desconto100 { get; set; }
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
        /// <summary>
        /// The nested config objects from here are virtual, so a subclass may override them, unlike
        /// TEF further down. Each starts as null until set.
        /// </summary>
        public virtual FidelidadeConfig Fidelidade { get; set; }
        public virtual ShipayConfig Shipay { get; set; }
        public virtual ValeProdutoConfig ValeProduto { get; set; }
        public virtual entities.MotorPromocao MotorPromocao { get; set; }
        public string LimiteDiasConsignacao { get; set; }
        public string IPServidorAplicacao { get; set; }
        public bool UtilizaServidorImpressao { get; set; }
        public bool AlteraFormaFaturamento { get; set; }
        public string IPServidorImpressao { get; set; }
        public virtual ConfigSocket NFCeSocket { get; set; }
        public virtual MigrateConfig Migrate { get; set; }
        public string Tema { get; set; }
        public bool RequerAutorizacaoTroca { get; set; }
        public bool RequerAutorizacaoSuspenderVenda { get; set; }
        public bool RequerAutorizacaoCancelarVenda { get; set; }
        public bool SolicitaMotivoPreDefinido { get; set; }
        public bool MotivoPadraoObrigatorio { get; set; }
        public bool RequerAutorizacaoFecharCaixa { get; set; }
        public bool NaoConverterPreVenda { get; set; }
        public bool CadastroCPFObrigatorio { get; set; }
        public bool MiniaturaProduto { get; set; }
        public bool RelatorioLinha { get; set; }
        public bool ControleCego { get; set; }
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
        public string TerminalCorrente { get; set; }
        public bool AniversarioObrigatorio { get; set; }
        public bool RestricoesPerfilUsuario { get; set; }
        public bool DocAutoObrigatorio { get; set; }
        public bool TrazerCpfCliente { get; set; }
        public bool BuscarNotaLocal { get; set; }
        public string TentativasFechamento { get; set; }
        /// <summary>
        /// TermosFechamento and SlipTrocaMsg match names that SaveParametro writes to
        /// nota_programador while clearing valor_atual.
        /// </summary>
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
        public TEFConfig TEF { get; set; }
        public bool TrocaEmiteNFCe { get; set; }
        public bool SlipTrocaPrevenda { get; set; }
        public bool UsaSAD { get; set; }
        public bool UsaPOS { get; set; }
        public bool UsaCalvoZaPay { get; set; }
        public string SerieNfNfce { get; set; }
        public string SerieNFSAT { get; set; }
        public string NaturezaTrocaNFe { get; set; }
        public string NaturezaVendaNFe { get; set; }
        public string SeriePj { get; set; }
        public bool UtilizaMotorPromocao { get; set; }
        public bool SaidaMaiorTotalCaixa { get; set; }
        public bool ObrigaAdministradoraTEF { get; set; }
        public int PrazoDiasCartaCorrecao { get; set; }
        public bool UsaPincode { get; set; }
        /// <summary>
        /// ValorTrocaOperacaoVenda is the one decimal property, while the discount and surcharge
        /// values above use double.
        /// </summary>
        public decimal ValorTrocaOperacaoVenda { get; set; }
        public int TipoValorTrocaOP { get; set; }
        public int TipoConfigTerminal { get; set; }
        public string OperacaoVendaSubstituta { get; set; }
        public string AdmCartaoPIX { get; set; }
        public string SefazDadosCartaoUF { get; set; }
        public string SefazCNPJContabil { get; set; }
        public bool DescontoItemTroca { get; set; }
        public bool NotificarCadIncompleto { get; set; }
        public bool ApresentarNotasPendentes { get; set; }
        public bool UsaRefFabricante { get; set; }
        public string VendedorOMNI { get; set; }
        public string TerminalOMNI { get; set; }
        public int NumeroParcelasLoja { get; set; }
        public string URLPOS { get; set; }
        public bool HabilitaImpressaoNota { get; set; }
        public bool PermiteProdSemCodBarraES { get; set; }
        public bool EnvioDiretoNFCE { get; set; }
        public string TerminaisAssistidos { get; set; }
        /// <summary>
        /// These three strings are held exactly as assigned, with no format check, like every other
        /// property in this class.
        /// </summary>
        public string ApiCalvoZa { get; set; }
        public string UsuarioApiCalvoZa { get; set; }
        public string SenhaApiCalvoZa { get; set; }
        #endregion
    }

}
