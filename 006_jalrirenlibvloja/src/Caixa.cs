/*
 * Reads and writes cash-register closing data for a store through SQL text built with
 * string.Format or interpolation and run by a Manager created from the current HttpContext. Each
 * read pairs a private Get...Query method, which returns a SQL template, with a public method that
 * fills its placeholders from arguments and _manager.Config, runs it, and maps the rows with one
 * of four Convert... methods that look columns up by name, so a query and its mapper must agree on
 * column names. Many queries first find the latest '00'-type row in loja_caixa_lancamentos for a
 * terminal and branch, and use its digitacao as the start of the current period. Writes work the
 * same way: GerarFechamentoCaixa creates or updates the fechamento_caixa row,
 * InserirPagamentoConferido adds per-payment-type values under its Id, and SetImpresso takes it
 * off the GetFechamentoImpressao list. Text values pass through Escape, which doubles single
 * quotes before they are placed between quotes in SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    /// <summary>
    /// Implements ICaixa and holds only the Manager, so every call goes back to the database with
    /// the terminal, branch and user read from _manager at the time of that call.
    /// </summary>
    public class Caixa : ICaixa
    {
        /// <summary>
        /// Runs all SQL and supplies Config.Terminal, Config.CodLoja and UsuarioLogadoId, which
        /// fill the query templates.
        /// </summary>
        private readonly Manager _manager;

        public Caixa()
        {
            // HttpContext.Current is the context of the request on the current thread and is null
            // outside a request; Manager is built from whatever value it has when this object is
            // constructed.
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Brien
        /// becomes O''Brien. A null stays null, and string.Format or interpolation then writes it
        /// as empty text, giving ''.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into the body of an IN (...) clause. Example: " 001, 'A2'
        /// ,X'Y" gives "001,'A2','X''Y'". A null or empty input splits into one empty item, so the
        /// result is ''.
        /// </summary>
        private static string ListaTerminais(string terminais)
        {
            var itens = (terminais ?? string.Empty).Split(',').Select(t => t.Trim()).Select(t =>
            {
                // An item already wrapped in quotes is unwrapped, its doubled quotes are
                // collapsed, and it is then escaped and wrapped again. This way 'O''B' stays
                // 'O''B' instead of being doubled twice. The length check keeps a lone ' from
                // counting as wrapped.
                if (t.Length > 1 && t.StartsWith("'") && t.EndsWith("'"))
                    return "'" + Escape(t.Substring(1, t.Length - 2).Replace("''", "'")) + "'";
                // Items made only of the digits 0 to 9 stay unquoted, so 001 goes into the list as
                // 001, not '001'.
                if (t.Length > 0 && t.All(c => c >= '0' && c <= '9'))
                    return t;
                // Everything else is escaped and quoted, including the empty items from stray
                // commas such as "1,,2", which become ''.
                return "'" + Escape(t) + "'";
            });
            return string.Join(",", itens);
        }

        /// <summary>
        /// Template with {0} terminal, {1} branch code and {2} seller. The only rows read are the
        /// seller's, with the period start returned as data_abertura, which is NULL when the
        /// terminal has no '00' row. The null columns are there so ConvertData finds every column
        /// it reads.
        /// </summary>
        private string GetQuery()
        {
            string query = @"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @vendedor char(4);

                        set @terminal = '{0}';
                        set @codigo_filial_origem = '{1}';
                        set @vendedor = '{2}';

                        SELECT top(1)@data_abertura = digitacao FROM loja_caixa_lancamentos 
	                        WHERE   codigo_filial = @codigo_filial_origem AND
		                        terminal = @terminal AND
		                        tipo_lancamento_caixa = '00'
                        ORDER BY digitacao DESC

                        SELECT TOP(1)
                                null as Id,
                                null as fim,
		                        lv.vendedor, 
		                        lv.nome_vendedor,
		                        lv.acesso_gerencial,
		                        f.filial,
		                        f.cod_filial,
		                        @data_abertura as data_abertura,
                                @terminal as terminal,
                                null as rg_ie,
                                null as cgc_cpf,
                                null as impressora,
                                null as codigo_impressora
                        FROM loja_vendedores lv
	                        INNER JOIN filiais f ON f.cod_filial = lv.codigo_filial
                        WHERE lv.vendedor = @vendedor AND f.cod_filial = @codigo_filial_origem";
            return query;
        }

        /// <summary>
        /// Lists fechamento_caixa rows with impresso NULL or 0 for the terminals in {0}, which must
        /// already be the IN-list text built by ListaTerminais. Because the joins are inner, a row
        /// whose operator, branch or terminal has no match in those tables is left out. The columns
        /// match what ConvertDataImpressao reads.
        /// </summary>
        private string GetQueryImpressao()
        {
            string query = @"SELECT	fc.id,
		                    fc.lancamento_caixa_abertura,
		                    fc.codigo_filial,
		                    fc.terminal,
		                    fc.operador,
		                    fc.fim,
		                    fc.tentativas,
		                    fc.observacoes,
		                    fc.aceite,
		                    fc.lancamento_caixa_fechamento,
		                    lv.nome_vendedor,
		                    ccf.nome_clifor, 
                            ccf.clifor,
		                    ccf.cgc_cpf,
		                    ccf.rg_ie,
                            lt.codigo_impressora,
                            lt.impressora,
                            fc.inicio as data_abertura,
		                    fc.impresso
                    FROM fechamento_caixa fc
		                    INNER JOIN LOJA_VENDEDORES lv ON lv.vendedor = fc.operador
		                    INNER JOIN CADASTRO_CLI_FOR ccf on ccf.clifor = fc.codigo_filial
                            INNER JOIN LOJA_TERMINAIS lt ON lt.terminal = fc.terminal and lt.CODIGO_FILIAL = fc.CODIGO_FILIAL
	                    WHERE	fc.terminal in ({0}) and
			                    (impresso IS NULL OR impresso = 0)";
            return query;
        }

        /// <summary>
        /// Stored values of one closing, selected by id_fechamento_caixa = {0}. valor comes from
        /// valor_contabilizado and valorInformado from valor_em_caixa, the two amounts
        /// ConvertDataConferencia reads.
        /// </summary>
        private string GetQueryImpressaoItem()
        {
            string query = @"SELECT	lcv.tipo_pgto,
		                    tp.desc_tipo_pgto,
		                    lcv.valor_contabilizado as valor,
		                    lcv.valor_em_caixa as valorInformado,
		                    lcv.divergencia
	                    FROM fechamento_caixa_valores lcv
		                    INNER JOIN tipos_pgto tp on tp.tipo_pgto = lcv.tipo_pgto
	                    WHERE id_fechamento_caixa = '{0}'";
            return query;
        }

        /// <summary>
        /// Totals per payment type since the period start for terminal {0} and branch {1}. They
        /// combine sale installments dated after the start with cash launches other than types '00'
        /// and '99'. Entries count as positive and exits as negative, and all launches are reported
        /// under payment type 'D'. Example: a 'D' installment of 100, an entry of 30 and an exit of
        /// 20 give 'D' = 110. A launch with neither value above zero yields NULL, which SUM skips.
        /// valorInformado is always 0 here.
        /// </summary>
        private string GetQueryConferencia()
        {
            string query = @"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6);

                            set @terminal = '{0}';
                            set @codigo_filial_origem = '{1}';

                            SELECT top(1)@data_abertura = digitacao FROM loja_caixa_lancamentos 
	                                                WHERE   codigo_filial = @codigo_filial_origem AND
		                                                terminal = @terminal AND
		                                                tipo_lancamento_caixa = '00'
                                                ORDER BY digitacao DESC


                            select desc_tipo_pgto, tipo_pgto, sum(valor) as valor, sum(valorInformado) as valorInformado from (
                            SELECT tp.desc_tipo_pgto, tp.tipo_pgto, lvp.valor, 0 as valorInformado FROM loja_venda lv
		                            INNER JOIN loja_venda_parcelas lvp ON lvp.lancamento_caixa = lv.lancamento_caixa and lvp.CODIGO_FILIAL = lv.CODIGO_FILIAL and lvp.TERMINAL = lv.TERMINAL
		                            INNER JOIN tipos_pgto tp ON tp.tipo_pgto = lvp.tipo_pgto
	                            WHERE	lvp.data_para_transferencia > @data_abertura and
			                            lv.TERMINAL = @terminal and
			                            lv.CODIGO_FILIAL = @codigo_filial_origem
                            union all
                            select 
		                            tp.DESC_TIPO_PGTO, 
		                            tp.TIPO_PGTO,
		                            VALOR = CASE
			                            WHEN(ENTRADA_CAIXA > 0) THEN ENTRADA_CAIXA
			                            WHEN(SAIDA_CAIXA > 0) THEN SAIDA_CAIXA * -1 END,
		                            0 as valorInformado
                            from LOJA_CAIXA_LANCAMENTOS lcp
	                            INNER JOIN tipos_pgto tp ON tp.tipo_pgto = 'D'
                            where	lcp.tipo_lancamento_caixa <> '00' and 
		                            lcp.tipo_lancamento_caixa <> '99' and 
		                            lcp.terminal = @terminal and 
		                            lcp.DIGITACAO > @data_abertura) as sub
                            GROUP BY desc_tipo_pgto, tipo_pgto";
            return query;
        }

        /// <summary>
        /// Same totals as GetQueryConferencia, with terminal added to the output and to the
        /// grouping. Both parts of the union filter on a single terminal, so the rows match that
        /// query's rows plus the terminal column.
        /// </summary>
        private string GetQueryConferenciaTerminal()
        {
            string query = @"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6);

                            set @terminal = '{0}';
                            set @codigo_filial_origem = '{1}';

                            SELECT top(1)@data_abertura = digitacao FROM loja_caixa_lancamentos 
	                                                WHERE   codigo_filial = @codigo_filial_origem AND
		                                                terminal = @terminal AND
		                                                tipo_lancamento_caixa = '00'
                                                ORDER BY digitacao DESC


                            select desc_tipo_pgto, tipo_pgto, sum(valor) as valor, sum(valorInformado) as valorInformado, terminal from (
                            SELECT tp.desc_tipo_pgto, tp.tipo_pgto, lvp.valor, 0 as valorInformado, lv.terminal FROM loja_venda lv
		                            INNER JOIN loja_venda_parcelas lvp ON lvp.lancamento_caixa = lv.lancamento_caixa and lvp.CODIGO_FILIAL = lv.CODIGO_FILIAL and lvp.TERMINAL = lv.TERMINAL
		                            INNER JOIN tipos_pgto tp ON tp.tipo_pgto = lvp.tipo_pgto
	                            WHERE	lvp.data_para_transferencia > @data_abertura and
			                            lv.TERMINAL = @terminal and
			                            lv.CODIGO_FILIAL = @codigo_filial_origem
                            union all
                            select 
		                            tp.DESC_TIPO_PGTO, 
		                            tp.TIPO_PGTO,
		                            VALOR = CASE
			                            WHEN(ENTRADA_CAIXA > 0) THEN ENTRADA_CAIXA
			                            WHEN(SAIDA_CAIXA > 0) THEN SAIDA_CAIXA * -1 END,
		                            0 as valorInformado,
									terminal
                            from LOJA_CAIXA_LANCAMENTOS lcp
	                            INNER JOIN tipos_pgto tp ON tp.tipo_pgto = 'D'
                            where	lcp.tipo_lancamento_caixa <> '00' and 
		                            lcp.tipo_lancamento_caixa <> '99' and 
		                            lcp.terminal = @terminal and 
		                            lcp.DIGITACAO > @data_abertura) as sub
                            GROUP BY desc_tipo_pgto, tipo_pgto, terminal";
            return query;
        }

        private string GetQueryTipoPgto()
        {
            string query = @"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @tipo_pgto char(1);

                    set @terminal = '{0}';
                    set @codigo_filial_origem = '{1}';
		            set @tipo_pgto = '{2}'

                    SELECT top(1)@data_abertura = digitacao FROM loja_caixa_lancamentos 
	                    WHERE   codigo_filial = @codigo_filial_origem AND
			                    terminal = @terminal AND
			                    tipo_lancamento_caixa = '00'
                    ORDER BY digitacao DESC

                    SELECT '' as pedido, lv.ticket,tp.desc_tipo_pgto, tp.TIPO_PGTO, lvp.valor as valor, lvp.numero_titulo, lvp.banco, lvp.agencia, lvp.conta_corrente FROM loja_venda lv
		                    INNER JOIN LOJA_VENDA_PARCELAS lvp ON lvp.lancamento_caixa = lv.lancamento_caixa and lvp.TERMINAL =  lv.TERMINAL and lvp.codigo_filial = lv.codigo_filial
		                    INNER JOIN tipos_pgto tp ON tp.tipo_pgto = lvp.tipo_pgto
	                    WHERE	lvp.data_para_transferencia > @data_abertura and
			                    lv.TERMINAL = @terminal and
			                    lv.CODIGO_FILIAL = @codigo_filial_origem and
					            lvp.TIPO_PGTO = @tipo_pgto";
            return query;
        }

        /// <summary>
        /// Same listing over a given period. {3} and {4} are the start and end date texts, and both
        /// bounds are inclusive, unlike the open-ended &gt; start used in GetQueryTipoPgto.
        /// </summary>
        private string GetQueryTipoPgtoPeriodo()
        {
            string query = @"DECLARE @data_abertura datetime, @data_fechamento datetime, @terminal char(3), @codigo_filial_origem char(6), @tipo_pgto char(1);

                    set @terminal = '{0}';
                    set @codigo_filial_origem = '{1}';
		            set @tipo_pgto = '{2}'
                    set @data_abertura = '{3}'
                    set @data_fechamento = '{4}'

                    SELECT '' as pedido, lv.ticket,tp.desc_tipo_pgto, tp.TIPO_PGTO, lvp.valor as valor, lvp.numero_titulo, lvp.banco, lvp.agencia, lvp.conta_corrente FROM loja_venda lv
		                    INNER JOIN LOJA_VENDA_PARCELAS lvp ON lvp.lancamento_caixa = lv.lancamento_caixa and lvp.TERMINAL =  lv.TERMINAL and lvp.codigo_filial = lv.codigo_filial
		                    INNER JOIN tipos_pgto tp ON tp.tipo_pgto = lvp.tipo_pgto
	                    WHERE	lvp.data_para_transferencia >= @data_abertura and
                                lvp.data_para_transferencia <= @data_fechamento and
			                    lv.TERMINAL = @terminal and
			                    lv.CODIGO_FILIAL = @codigo_filial_origem and
					            lvp.TIPO_PGTO = @tipo_pgto";
            return query;
        }


        /// <summary>
        /// Closings whose inicio falls after midnight of today, as the database server's getdate()
        /// reports it, ordered by terminal and start. Aliases such as cod_filial, vendedor and
        /// filial match the names ConvertData reads.
        /// </summary>
        private string GetQueryCaixas()
        {
            string query = @"SELECT	fc.id,
		                    fc.lancamento_caixa_abertura,
		                    fc.codigo_filial as cod_filial,
		                    fc.terminal,
		                    fc.operador as vendedor,
		                    fc.fim,
		                    fc.tentativas,
		                    fc.observacoes,
		                    fc.aceite,
		                    fc.lancamento_caixa_fechamento,
		                    lv.nome_vendedor,
		                    ccf.nome_clifor as filial, 
                            ccf.clifor,
		                    ccf.cgc_cpf,
		                    ccf.rg_ie,
                            lt.codigo_impressora,
                            lt.impressora,
                            fc.inicio as data_abertura,
		                    fc.impresso,
                            null as rg_ie,
                            null as cgc_cpf,
                            null as impressora,
                            null as codigo_impressora
                    FROM fechamento_caixa fc
		                    INNER JOIN LOJA_VENDEDORES lv ON lv.vendedor = fc.operador
		                    INNER JOIN CADASTRO_CLI_FOR ccf on ccf.clifor = fc.codigo_filial
                            INNER JOIN LOJA_TERMINAIS lt ON lt.terminal = fc.terminal and lt.CODIGO_FILIAL = fc.CODIGO_FILIAL
	                    WHERE	fc.inicio > cast(getdate() as date)
                    order by terminal, inicio";
            return query;
        }

        /// <summary>
        /// Sums the stored values of all of today's closings of terminal {0} in branch {1} per
        /// payment type. For example, two closings with 'D' values of 100 and 50 give one 'D' row
        /// of 150.
        /// </summary>
        private string GetQueryValoresCaixa()
        {
            string query = @"SELECT						
			                    lcv.tipo_pgto,
			                    tp.desc_tipo_pgto,
			                    sum(lcv.valor_contabilizado) as valor,
			                    sum(lcv.valor_em_caixa) as valorInformado,
			                    sum(lcv.divergencia) as divergencia
	                    FROM fechamento_caixa_valores lcv
		                    INNER JOIN tipos_pgto tp on tp.tipo_pgto = lcv.tipo_pgto
		                    INNER JOIN fechamento_caixa fc on fc.id = lcv.id_fechamento_caixa
	                    WHERE fc.inicio > cast(getdate() as date) AND
		                       terminal = '{0}' AND
		                       codigo_filial = '{1}'
	                    GROUP BY lcv.tipo_pgto,tp.desc_tipo_pgto";
            return query;
        }

        /// <summary>
        /// Today's store-level closing rows (data_emissao from midnight on), shaped for ConvertData
        /// with null id and dates. It has no placeholders and is run unchanged.
        /// </summary>
        private string GetQueryLoja()
        {
            string query = @"SELECT	null as id,
		                    null as data_abertura,
		                    null as fim,
		                    lcj.TERMINAL,
		                    lv.vendedor, 
                            lv.nome_vendedor, 
                            ccf.nome_clifor as filial, 
                            ccf.cod_clifor as cod_filial,
		                    ccf.rg_ie,
		                    ccf.CGC_CPF,
                            lt.impressora,
							lt.codigo_impressora
	                    FROM fechamento_caixa_loja lcj
		                    INNER JOIN loja_vendedores lv ON lcj.responsavel = lv.vendedor AND lcj.CODIGO_FILIAL = lv.CODIGO_FILIAL
		                    INNER JOIN cadastro_cli_for ccf ON ccf.cod_clifor = lcj.codigo_filial
                            INNER JOIN loja_terminais lt ON lt.terminal = lcj.terminal and lt.codigo_filial = lcj.codigo_filial
	                    WHERE lcj.data_emissao >= cast(getdate() as date)";
            return query;
        }

        /// <summary>
        /// Same sums as GetQueryValoresCaixa, but over every terminal of branch {0}.
        /// </summary>
        private string GetQueryValoresCaixaLoja()
        {
            string query = @"SELECT						
			                    lcv.tipo_pgto,
			                    tp.desc_tipo_pgto,
			                    sum(lcv.valor_contabilizado) as valor,
			                    sum(lcv.valor_em_caixa) as valorInformado,
			                    sum(lcv.divergencia) as divergencia
	                    FROM fechamento_caixa_valores lcv
		                    INNER JOIN tipos_pgto tp on tp.tipo_pgto = lcv.tipo_pgto
		                    INNER JOIN fechamento_caixa fc on fc.id = lcv.id_fechamento_caixa
	                    WHERE fc.inicio > cast(getdate() as date) AND
		                       codigo_filial = '{0}'
	                    GROUP BY lcv.tipo_pgto,tp.desc_tipo_pgto";
            return query;
        }

        /// <summary>
        /// Returns the first mapped row, or null when the store has no closing today. The query has
        /// no ORDER BY, so when there are several rows, the row returned is whichever the server
        /// sends first.
        /// </summary>
        public entities.Caixa GetCaixaLoja()
        {
            var query = GetQueryLoja();
            var dt = _manager.SqlQuery(query);
            return ConvertData(dt).FirstOrDefault();
        }

        /// <summary>
        /// Uses the terminal configured in _manager.
        /// </summary>
        public entities.Caixa GetCaixa()
        {
            return GetCaixa(_manager.Config.Terminal);
        }

        /// <summary>
        /// Fills {0} with the escaped terminal, and {1} and {2} with the configured branch and the
        /// logged-in user. The result is null when no loja_vendedores row matches that user and
        /// branch, because the query then returns nothing.
        /// </summary>
        public entities.Caixa GetCaixa(string terminal)
        {
            var query = GetQuery();
            query = string.Format(query, Escape(terminal), _manager.Config.CodLoja, _manager.UsuarioLogadoId);
            var dt = _manager.SqlQuery(query);
            return ConvertData(dt).FirstOrDefault();
        }

        /// <summary>
        /// Reads the live totals for the given terminal in the configured branch. Compare
        /// GetValoresCaixa, which sums values already stored at closing.
        /// </summary>
        public List<ConferenciaCaixa> GetConferencia(string terminal)
        {
            var query = GetQueryConferencia();
            query = string.Format(query, Escape(terminal), _manager.Config.CodLoja);
            var dt = _manager.SqlQuery(query);
            return ConvertDataConferencia(dt);
        }

        /// <summary>
        /// Today's closings for any terminal, mapped with ConvertData.
        /// </summary>
        public List<entities.Caixa> GetCaixas()
        {
            var query = GetQueryCaixas();
            var dt = _manager.SqlQuery(query);
            return ConvertData(dt);
        }

        /// <summary>
        /// Only caixa.Terminal.Codigo is read from caixa, so caixa.Terminal must not be null; the
        /// branch comes from configuration, not from caixa.Filial.
        /// </summary>
        public List<ConferenciaCaixa> GetValoresCaixa(entities.Caixa caixa)
        {
            var query = GetQueryValoresCaixa();
            query = string.Format(query, Escape(caixa.Terminal.Codigo), _manager.Config.CodLoja);
            var dt = _manager.SqlQuery(query);
            return ConvertDataConferencia(dt);
        }

        /// <summary>
        /// Uses the terminal configured in _manager.
        /// </summary>
        public List<ConferenciaCaixa> GetReferenciaPagamento(string codigTipoPgto)
        {
            return GetReferenciaPagamento(_manager.Config.Terminal, codigTipoPgto);
        }

        /// <summary>
        /// Installments of one payment type in the current open period of the given terminal.
        /// </summary>
        public List<ConferenciaCaixa> GetReferenciaPagamento(string terminal, string codigTipoPgto)
        {
            var query = GetQueryTipoPgto();
            query = string.Format(query, Escape(terminal), _manager.Config.CodLoja, Escape(codigTipoPgto));
            var dt = _manager.SqlQuery(query);
            return ConvertDataReferenciaPagamento(dt);
        }

        public List<ConferenciaCaixa> GetReferenciaPagamento(entities.Caixa caixa, string tipoPgto)
        {
            var query = GetQueryTipoPgtoPeriodo();
            // The period runs from caixa.Inicio to caixa.Fim, both written as yyyyMMdd HH:mm:ss
            // text into the {3} and {4} literals.
            query = string.Format(query, Escape(caixa.Terminal.Codigo), _manager.Config.CodLoja, Escape(tipoPgto), caixa.Inicio.ToString("yyyyMMdd HH:mm:ss"), caixa.Fim.ToString("yyyyMMdd HH:mm:ss"));
            var dt = _manager.SqlQuery(query);
            return ConvertDataReferenciaPagamento(dt);
        }

        /// <summary>
        /// Maps rows from GetQuery, GetQueryCaixas and GetQueryLoja. Each of those queries must
        /// supply every column read here, or the DataRow indexer throws. Text fields read NULL as
        /// an empty string, because DBNull.ToString() returns "".
        /// </summary>
        private List<entities.Caixa> ConvertData(TableControl data)
        {
            return data.DataTable.Select().ToList().Select(item => new entities.Caixa()
            {
                Id = item["id"].ToGuid(),
                Inicio = item["data_abertura"].ToString().ToDateTime(),
                Fim = item["fim"].ToString().ToDateTime(),
                Terminal = new entities.Terminal()
                {
                    Codigo = item["terminal"].ToString(),
                    Impressora = item["impressora"].ToString(),
                    CodigoImpressora = item["codigo_impressora"].ToString(),
                },
                Filial = new entities.Filial()
                {
                    Codigo = item["cod_filial"].ToString(),
                    Nome = item["filial"].ToString(),
                    CNPJ = item["CGC_CPF"].ToString(),
                    IE = item["rg_ie"].ToString()
                },
                Responsavel = new entities.Vendedor()
                {
                    Codigo = item["vendedor"].ToString(),
                    Nome = item["nome_vendedor"].ToString()
                }
            }).ToList();
        }

        /// <summary>
        /// Maps GetQueryImpressao rows. Unlike ConvertData, it takes the branch code from clifor
        /// and the seller from operador, and it also fills the launch numbers, the attempt count,
        /// the remarks and the aceite and impresso flags.
        /// </summary>
        private List<entities.Caixa> ConvertDataImpressao(TableControl data)
        {
            return data.DataTable.Select().ToList().Select(item => new entities.Caixa()
            {
                Id = item["id"].ToGuid(),
                LancamentoAbertura = item["lancamento_caixa_abertura"].ToString(),
                LancamentoFechamento = item["lancamento_caixa_fechamento"].ToString(),
                Inicio = item["data_abertura"].ToDateTime(),
                Fim = item["fim"].ToString().ToDateTime(),
                Tentativas = item["tentativas"].ToInt32(0),
                Observacoes = item["observacoes"].ToString(),
                Aceite = item["aceite"].ToBoolean(),
                Impresso = item["impresso"].ToBoolean(),
                Terminal = new entities.Terminal()
                {
                    Codigo = item["terminal"].ToString(),
                    Impressora = item["impressora"].ToString(),
                    CodigoImpressora = item["codigo_impressora"].ToString(),
                },
                Filial = new entities.Filial()
                {
                    Codigo = item["clifor"].ToString(),
                    Nome = item["nome_clifor"].ToString(),
                    IE = item["rg_ie"].ToString(),
                    CNPJ = item["cgc_cpf"].ToString()
                },
                Responsavel = new entities.Vendedor()
                {
                    Codigo = item["operador"].ToString(),
                    Nome = item["nome_vendedor"].ToString()
                }
            }).ToList();
        }

        /// <summary>
        /// Maps any row that has desc_tipo_pgto, tipo_pgto, valor and valorInformado. It serves
        /// both the live totals and the stored closing values.
        /// </summary>
        private List<ConferenciaCaixa> ConvertDataConferencia(TableControl data)
        {
            return data.DataTable.Select().ToList().Select(item => new ConferenciaCaixa()
            {
                TipoPagamento = new TipoPagamento()
                {
                    Nome = item["desc_tipo_pgto"].ToString(),
                    Codigo = item["tipo_pgto"].ToString(),
                },
                ValorContabilizado = item["valor"].ToDecimal(decimal.Zero),
                ValorEmCaixa = item["valorInformado"].ToDecimal(decimal.Zero)
            }).ToList();
        }

        /// <summary>
        /// Ticket falls back to pedido when ticket is empty. Both queries that feed this method
        /// return pedido as '', so the fallback gives an empty ticket.
        /// </summary>
        private List<ConferenciaCaixa> ConvertDataReferenciaPagamento(TableControl data)
        {
            return data.DataTable.Select().ToList().Select(item => new ConferenciaCaixa()
            {
                Venda = new entities.Venda() { Ticket = !string.IsNullOrEmpty(item["ticket"].ToString()) ? item["ticket"].ToString() : item["pedido"].ToString() },
                TipoPagamento = new TipoPagamento()
                {
                    Nome = item["desc_tipo_pgto"].ToString(),
                    Codigo = item["tipo_pgto"].ToString(),
                },
                ValorContabilizado = item["valor"].ToDecimal(decimal.Zero),
                Titulo = item["numero_titulo"].ToString(),
                Banco = item["banco"].ToString(),
                Agencia = item["agencia"].ToString(),
                Conta = item["conta_corrente"].ToString()
            }).ToList();
        }

        /// <summary>
        /// Finds the latest '00' launch of the configured terminal and branch, then reads
        /// tentativas from the fechamento_caixa row tied to that launch.
        /// </summary>
        public int GetTentativas(entities.Caixa caixa)
        {
            var query = $@"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @lancamento_caixa_abertura char(7), @possui int;

                                                set @terminal = '{_manager.Config.Terminal}';
                                                set @codigo_filial_origem = '{_manager.Config.CodLoja}';

                                                SELECT top(1)@data_abertura = digitacao, @lancamento_caixa_abertura = lancamento_caixa FROM loja_caixa_lancamentos
                                                    WHERE   codigo_filial = @codigo_filial_origem AND
                                                            terminal = @terminal AND
                                                            tipo_lancamento_caixa = '00'
                                                ORDER BY digitacao DESC

                                                select tentativas from FECHAMENTO_CAIXA
							                        WHERE lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigo_filial_origem and terminal = @terminal";
            var resultado = _manager.SqlQueryUniq(query);
            return resultado.ToInt32(0);
        }

        /// <summary>
        /// Passes the configured CodLoja as the terminal list.
        /// </summary>
        public List<entities.Caixa> GetFechamentoImpressao()
        {
            return GetFechamentoImpressao(_manager.Config.CodLoja);
        }

        /// <summary>
        /// terminais is a comma-separated list that ListaTerminais turns into the IN clause body,
        /// e.g. "1,2" gives "1,2" and "A,B" gives "'A','B'".
        /// </summary>
        public List<entities.Caixa> GetFechamentoImpressao(string terminais)
        {
            var query = string.Format(GetQueryImpressao(), ListaTerminais(terminais));
            var dt = _manager.SqlQuery(query);
            return ConvertDataImpressao(dt);
        }

        public List<ConferenciaCaixa> GetFechamentoItemImpressao(entities.Caixa caixa)
        {
            // caixa.Id goes into the literal in Guid's default 32-hex-digit hyphenated form.
            var query = string.Format(GetQueryImpressaoItem(), caixa.Id);
            var dt = _manager.SqlQuery(query);
            return ConvertDataConferencia(dt);
        }

        /// <summary>
        /// Store-wide stored totals for today for the configured branch.
        /// </summary>
        public List<ConferenciaCaixa> GetValoresCaixaLoja()
        {
            var query = GetQueryValoresCaixaLoja();
            query = string.Format(query, _manager.Config.CodLoja);
            var dt = _manager.SqlQuery(query);
            return ConvertDataConferencia(dt);
        }

        /// <summary>
        /// Writes the closing for the current opening of caixa's terminal. The SQL finds the latest
        /// '00' launch and counts the fechamento_caixa rows tied to it. It then updates the
        /// existing row, adding 1 to tentativas and setting aceite to '1', or inserts a new row
        /// with caixa.Id and the launch's digitacao as inicio. Repeated calls for the same opening
        /// therefore keep a single row and count the attempts.
        /// </summary>
        public void GerarFechamentoCaixa(ref entities.Caixa caixa)
        {
            // Runs before the SQL is built. It reuses the Id of an existing closing for the
            // current opening or creates a new Guid. Because caixa is passed by ref, the caller
            // keeps that Id for InserirPagamentoConferido.
            caixa.Id = GetGuidFechamento(caixa);

            // A Fim equal to DateTime.MinValue is written as SQL NULL; otherwise both branches
            // write it as 'yyyyMMdd HH:mm:ss'. On insert, tentativas takes caixa.Tentativas as
            // given, while the update adds 1 to the stored value.
            var query = $@"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @lancamento_caixa_abertura char(7), @possui int;

                                        set @terminal = '{Escape(caixa.Terminal.Codigo)}';
                                        set @codigo_filial_origem = '{_manager.Config.CodLoja}';


                                        SELECT top(1)@data_abertura = digitacao, @lancamento_caixa_abertura = lancamento_caixa FROM loja_caixa_lancamentos 
	                                        WHERE   codigo_filial = @codigo_filial_origem AND
			                                        terminal = @terminal AND
			                                        tipo_lancamento_caixa = '00'
                                        ORDER BY digitacao DESC
        
                                        select @possui = count(0) from FECHAMENTO_CAIXA
							                        WHERE lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigo_filial_origem and terminal = @terminal
        
                                        if(@possui > 0)
							                        begin
                            UPDATE fechamento_caixa SET 
	                            fim = {(caixa.Fim == DateTime.MinValue ? "null" : "'" + caixa.Fim.ToString("yyyyMMdd HH:mm:ss") + "'")},
	                            tentativas = tentativas + 1,
	                            observacoes = '{Escape(caixa.Observacoes)}',
	                            aceite = '1',
	                            lancamento_caixa_fechamento = '{Escape(caixa.LancamentoFechamento)}'
                                            WHERE lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigo_filial_origem and terminal = @terminal
                                        end
                                        else
                                        begin
                                            INSERT INTO fechamento_caixa 
		                                            (ID,	LANCAMENTO_CAIXA_ABERTURA,	CODIGO_FILIAL,			TERMINAL,	OPERADOR,	INICIO,				FIM,		TENTATIVAS,		OBSERVACOES,	ACEITE, LANCAMENTO_CAIXA_FECHAMENTO) VALUES
		                                            ('{caixa.Id}',	@lancamento_caixa_abertura,	@codigo_filial_origem,	@terminal,	'{Escape(caixa.Responsavel.Codigo)}',		@data_abertura,		{(caixa.Fim == DateTime.MinValue ? "null" : "'" + caixa.Fim.ToString("yyyyMMdd HH:mm:ss") + "'")},		'{caixa.Tentativas}',			'{Escape(caixa.Observacoes)}',			'1',	'{Escape(caixa.LancamentoFechamento)}')
                                        end";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Adds a store-level closing with a new newid(), impressa '0', getdate() as issue date,
        /// the configured branch and terminal, and the logged-in user. GetCaixaLoja,
        /// TerminaisAbertos and SetImpressoLoja all read rows dated today.
        /// </summary>
        public void SaveFechamentoCaixaLoja()
        {
            var query = "INSERT INTO fechamento_caixa_loja (id, codigo_filial, responsavel, impressa, data_emissao, terminal) VALUES (newid(), '{0}', '{1}', '0', getdate(), '{2}')";
            query = string.Format(query, _manager.Config.CodLoja, _manager.UsuarioLogadoId, _manager.Config.Terminal);
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Looks up the Id of the fechamento_caixa row tied to the latest '00' launch of the
        /// configured terminal and branch.
        /// </summary>
        private Guid GetGuidFechamento(entities.Caixa caixa)
        {
            var query = $@"DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @lancamento_caixa_abertura char(7), @possui int;

                                        set @terminal = '{_manager.Config.Terminal}';
                                        set @codigo_filial_origem = '{_manager.Config.CodLoja}';


                                        SELECT top(1)@data_abertura = digitacao, @lancamento_caixa_abertura = lancamento_caixa FROM loja_caixa_lancamentos 
	                                        WHERE   codigo_filial = @codigo_filial_origem AND
			                                        terminal = @terminal AND
			                                        tipo_lancamento_caixa = '00'
                                        ORDER BY digitacao DESC
        
                                        select Id from FECHAMENTO_CAIXA
							                        WHERE lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigo_filial_origem and terminal = @terminal";
            var resultado = _manager.SqlQueryUniq(query);
            var id = ((object)resultado).ToGuid();
            // An empty Guid means the lookup found no Id, so a new Guid is created. Otherwise the
            // stored Id is returned, so an existing closing keeps the same Id on later attempts.
            return id == Guid.Empty ? Guid.NewGuid() : id;
        }

        /// <summary>
        /// Inserts one payment-type line under caixa.Id, with conferencia.Id as the row key. For
        /// this line to join to its closing in GetFechamentoItemImpressao and in the value sums,
        /// caixa.Id must be the fechamento_caixa id that GerarFechamentoCaixa sets.
        /// </summary>
        public void InserirPagamentoConferido(entities.Caixa caixa, ConferenciaCaixa conferencia)
        {
            var query = @"INSERT INTO fechamento_caixa_valores (id,     id_fechamento_caixa,    tipo_pgto,  valor_contabilizado,    valor_em_caixa, divergencia) 
                                                            VALUES ('{0}',  '{1}',                  '{2}',      '{3}',                  '{4}',          '{5}')";
            // Amounts are written with two decimals and a dot in any thread culture, e.g. 1234.5
            // becomes 1234.50, so a culture that uses comma decimals cannot produce 1234,50 in the
            // SQL text.
            query = string.Format(query, conferencia.Id, caixa.Id, Escape(conferencia.TipoPagamento.Codigo), conferencia.ValorContabilizado.ToString("F2", CultureInfo.InvariantCulture), conferencia.ValorEmCaixa.ToString("F2", CultureInfo.InvariantCulture), conferencia.Divergencia.ToString("F2", CultureInfo.InvariantCulture));
            _manager.SqlExecute(query);
        }

        public void SetImpresso(entities.Caixa caixa)
        {
            // Setting impresso to 1 takes this closing off the list returned by
            // GetFechamentoImpressao, which only reads rows with impresso NULL or 0.
            var query = string.Format("UPDATE fechamento_caixa SET IMPRESSO = '1' WHERE id= '{0}'", caixa.Id);
            _manager.SqlExecute(query);
        }

        public void SetImpressoLoja()
        {
            // The filter uses only the date and the flag, so it marks today's unprinted store
            // closings of any branch as printed.
            var query = string.Format("UPDATE fechamento_caixa_loja SET impressa = '1' WHERE data_emissao >= cast(getdate() as date) and impressa = 0");
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Returns true when no store closing has been recorded today (count 0), and false once
        /// SaveFechamentoCaixaLoja has added one. The count covers rows of any branch.
        /// </summary>
        public bool TerminaisAbertos()
        {
            var query = string.Format(@"select count(0) from FECHAMENTO_CAIXA_LOJA
	                                            where data_emissao >= cast(getdate() as date)");
            var result = _manager.SqlQueryUniq(query);
            return result.ToInt32(0) == 0;
        }
    }
}
