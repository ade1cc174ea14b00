/*
 * Reads, filters, counts, pages and saves cash-register entries (LOJA_CAIXA_LANCAMENTOS) for the
 * store code held in the Manager's Config, and supports the blind count (ConferenciaCega) of
 * payments and entries. Every entry read goes through the Query text, wrapped by GetQueryAll or by
 * ad-hoc outer selects, and is then mapped by ConvertData, so the column aliases in Query are what
 * the mapper reads. The blind count has a set order of calls. GetAllPayments creates the
 * ConferenciaCega, GetAllLancamentos fills the same object's entry lists, and SetAllPayments and
 * SetAllLancamentos insert one row per EmCaixa or LancamentosEmCaixa item. All SQL is built as
 * text with values embedded between single quotes.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace jalriren.libvloja
{
    /// <summary>
    /// Implements data.ILancamentoCaixa over a single Manager, which runs every query and command
    /// this class builds and supplies the store code, terminal and default vendor from its Config.
    /// </summary>
    public class LancamentoCaixa : data.ILancamentoCaixa
    {
        /// <summary>
        /// Shared by every method. Query reads Config.CodLoja from it on each access, so the store
        /// filter follows whatever Config holds at call time.
        /// </summary>
        Manager _manager;

        /// <summary>
        /// HttpContext.Current is null outside an ASP.NET request, and in that case null is what
        /// Manager receives here.
        /// </summary>
        public LancamentoCaixa()
        {
            this._manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Lets callers outside a web request, or callers sharing one Manager, supply it directly.
        /// </summary>
        public LancamentoCaixa(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null returns null, which string.Format renders as nothing, giving ''.
        /// </summary>
        private static string SqlValue(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Returns sortExpression when every comma-separated term is a column name (letters,
        /// digits, underscore, dots) optionally followed by ASC or DESC. Otherwise it returns
        /// padrao. For example "data desc, terminal" is kept, while "data; x" or "1" falls back to
        /// the default.
        /// </summary>
        private static string OrderByValue(string sortExpression, string padrao)
        {
            var value = sortExpression.ToDefault(padrao);
            if (value == null) return padrao;
            // Splitting on commas means an empty term such as "data," fails the pattern, and then
            // the whole expression falls back to padrao.
            var valido = value.Split(',').All(termo => Regex.IsMatch(termo, @"^\s*[A-Za-z_][A-Za-z0-9_\.]*(\s+(ASC|DESC))?\s*$", RegexOptions.IgnoreCase));
            return valido ? value : padrao;
        }

        /// <summary>
        /// Builds a new dictionary on each access. It maps "E" and "S" only. Any other indicator,
        /// or a blank one, finds no key, and SingleOrDefault then gives the enum's default value.
        /// </summary>
        private Dictionary<string, IndicaTipoMovimentacao> TipoMovimentacaoConverter
        {
            get
            {
                return new Dictionary<string, IndicaTipoMovimentacao>()
                {
                    {"E", IndicaTipoMovimentacao.Entrada },
                    {"S", IndicaTipoMovimentacao.Saida }
                };
            }
        }

        private List<entities.LancamentoCaixa> ConvertData(TableControl data)
        {
            // Maps each DataRow to an entity with nested Filial, Terminal, vendor, manager, cancel
            // reason and type objects. A DBNull cell's ToString is an empty string, so missing
            // text becomes "" rather than null. A column absent from the result makes the DataRow
            // indexer throw, so any SELECT fed here must expose every alias from Query. Ativo is
            // the negation of the type's INATIVO flag.
            var result = data.DataTable
                .Select()
                .ToList()
                .Select(item => new entities.LancamentoCaixa()
                {
                    Filial = new entities.Filial()
                    {
                        Codigo = item["CODIGO_FILIAL"].ToString()?.TrimEnd(),
                        Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                    },
                    Terminal = new entities.Terminal()
                    {
                        Codigo = item["TERMINAL"].ToString()?.TrimEnd(),
                        IP = item["IP"]?.ToString()?.TrimEnd()
                    },
                    Codigo = item["LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                    CaixaVendedor = new entities.Vendedor()
                    {
                        Codigo = item["CAIXA_VENDEDOR"]?.ToString()?.TrimEnd(),
                        Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                        NomeCompleto = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial()
                        {
                            Codigo = item["CODIGO_FILIAL_VENDEDOR"]?.ToString()?.TrimEnd(),
                            Nome = item["FILIAL_VENDEDOR"]?.ToString()?.TrimEnd()
                        }
                    },
                    CanceladoEm = item["DATA_HORA_CANCELAMENTO"].ToDateTimeNullable(),
                    Emissao = item["DATA"].ToDateTime(DateTime.Today),
                    Entrada = item["ENTRADA_CAIXA"].ToDecimal(0),
                    Saida = item["SAIDA_CAIXA"].ToDecimal(0),
                    Historico = item["HISTORICO"]?.ToString()?.TrimEnd(),
                    MotivoCancelamento = new MotivoCancelamento()
                    {
                        Codigo = item["MOTIVO_CANCELAMENTO"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_MOTIVO"]?.ToString()?.TrimEnd()
                    },
                    Periodo = item["PERIODO_FECHAMENTO"]?.ToString()?.TrimEnd(),
                    QuantidadeClientes = item["QTDE_CLIENTES_ATENDIDOS"].ToInt32(0),
                    Tipo = new entities.TipoLancamentoCaixa()
                    {
                        Codigo = item["TIPO_LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                        Nome = item["DESC_LANC_CAIXA"].ToString()?.TrimEnd(),
                        TipoMovimentacao = TipoMovimentacaoConverter.Where(a => a.Key == item["INDICADOR_MOV_CAIXA"]?.ToString()?.TrimEnd()).Select(a => a.Value).SingleOrDefault(),
                        Ativo = !item["TIPO_LANCAMENTO_CAIXA_INATIVO"].ToBoolean(),
                    },
                    Gerente = new entities.Vendedor()
                    {
                        Codigo = item["GERENTE"]?.ToString()?.TrimEnd(),
                        Nome = item["GERENTE_APELIDO"]?.ToString()?.TrimEnd(),
                        NomeCompleto = item["NOME_GERENTE"]?.ToString()?.TrimEnd()
                    },
                    ValorCancelado = item["VALOR_CANCELADO"].ToDecimal(0),
                })
                .ToList();

            return result;
        }

        public string Query
        {
            get
            {
                // The inner joins drop entries whose type or store has no match, while the left
                // joins keep entries that lack a vendor, terminal row, cancel reason or manager.
                // The closing WHERE limits results to Config.CodLoja, and every method that wraps
                // this text inherits that limit.
                return string.Format(@"SELECT 
	                    A.TERMINAL, A.CODIGO_FILIAL, A.LANCAMENTO_CAIXA, A.DATA, A.DIGITACAO, A.CAIXA_VENDEDOR, A.ENTRADA_CAIXA, A.SAIDA_CAIXA, A.HISTORICO, A.TIPO_LANCAMENTO_CAIXA, A.VALOR_CANCELADO, A.PERIODO_FECHAMENTO, A.MOTIVO_CANCELAMENTO, A.DATA_HORA_CANCELAMENTO, A.QTDE_CLIENTES_ATENDIDOS,
	                    B.DESC_LANC_CAIXA, B.INDICADOR_MOV_CAIXA, TIPO_LANCAMENTO_CAIXA_INATIVO = B.INATIVO,
	                    C.FILIAL,
	                    D.NOME_VENDEDOR, D.VENDEDOR_APELIDO, CODIGO_FILIAL_VENDEDOR = D.CODIGO_FILIAL, FILIAL_VENDEDOR = E.FILIAL,
	                    F.IP,
                        G.DESC_MOTIVO,
                        A.GERENTE, H.NOME_VENDEDOR AS NOME_GERENTE, H.VENDEDOR_APELIDO AS GERENTE_APELIDO
	                    FROM LOJA_CAIXA_LANCAMENTOS A
		                    JOIN LOJA_CAIXA_TIPOS B ON A.TIPO_LANCAMENTO_CAIXA = B.TIPO_LANCAMENTO_CAIXA
		                    JOIN LOJAS_VAREJO C ON A.CODIGO_FILIAL = C.CODIGO_FILIAL
		                    LEFT JOIN LOJA_VENDEDORES D ON A.CAIXA_VENDEDOR = D.VENDEDOR
		                    LEFT JOIN LOJAS_VAREJO E ON D.CODIGO_FILIAL = E.CODIGO_FILIAL
		                    LEFT JOIN LOJA_TERMINAIS F ON A.CODIGO_FILIAL = F.CODIGO_FILIAL AND A.TERMINAL = F.TERMINAL
                            LEFT JOIN LOJA_MOTIVOS_CANCELAMENTOS G ON A.MOTIVO_CANCELAMENTO = G.MOTIVO_CANCELAMENTO
                            LEFT JOIN LOJA_VENDEDORES H ON A.GERENTE = H.VENDEDOR
                        WHERE A.CODIGO_FILIAL = '{0}'", this._manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Returns Query alone when no filter applies. Otherwise it wraps Query as a derived table
        /// and ANDs the filters against its output columns. Null or whitespace strings and null
        /// dates add nothing. Both date bounds are inclusive on DATA.
        /// </summary>
        public string GetQueryAll(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string periodo,
            string codigoCaixaVendedor,
            string codigoTipoLancamento,
            bool? permitidos
        )
        {
            var sql = this.Query;

            var filters = string.Empty;

            // Each filter starts with " and " (five characters), so all of them can be
            // concatenated in any combination and only the first prefix needs removing.
            if (emissaoDe.HasValue) filters += string.Format(" and data >= '{0}'", emissaoDe.Value.ToSqlString());
            if (emissaoAte.HasValue) filters += string.Format(" and data <= '{0}'", emissaoAte.Value.ToSqlString());
            if (!string.IsNullOrWhiteSpace(periodo)) filters += string.Format(" and periodo_fechamento = '{0}'", SqlValue(periodo));
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filters += string.Format(" and terminal = '{0}'", SqlValue(codigoTerminal));
            if (!string.IsNullOrWhiteSpace(codigoCaixaVendedor)) filters += string.Format(" and caixa_vendedor = '{0}'", SqlValue(codigoCaixaVendedor));
            if (!string.IsNullOrWhiteSpace(codigoTipoLancamento)) filters += string.Format(" and tipo_lancamento_caixa = '{0}'", SqlValue(codigoTipoLancamento));
            // permitidos true excludes types 00, 99, RT and any type beginning with F; false keeps
            // only those; null applies neither.
            if (permitidos == true) filters += " and (tipo_lancamento_caixa not in ('00', '99', 'RT') and tipo_lancamento_caixa not like 'F%')";
            if (permitidos == false) filters += " and (tipo_lancamento_caixa in ('00', '99', 'RT') or tipo_lancamento_caixa like 'F%')";
         
            if (!string.IsNullOrWhiteSpace(filters))
            {
                // Removes the leading " and ". For example, a periodo of 02 alone gives "select *
                // from (...) as a where periodo_fechamento = '02'".
                filters = filters.Substring(5);
                sql = string.Format("select * from ({0}) as a where {1}", sql, filters);
            }

            return sql;
        }

        /// <summary>
        /// Looks up one entry by terminal and entry code within the configured store. It returns
        /// null when no row matches.
        /// </summary>
        public entities.LancamentoCaixa Get(string codigoTerminal, string lancamentoCaixa)
        {
            var sql = string.Format("select * from ({0}) as sub where terminal = '{1}' and lancamento_caixa = '{2}'", this.Query, SqlValue(codigoTerminal), SqlValue(lancamentoCaixa));
            var dados = this.ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return dados;
        }

        /// <summary>
        /// Runs the filtered query with no ordering or paging and maps every row.
        /// </summary>
        public List<entities.LancamentoCaixa> GetAll(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string periodo,
            string codigoCaixaVendedor,
            string codigoTipoLancamento,
            bool? permitidos
        )
        {
            var sql = GetQueryAll(emissaoDe,
                                  emissaoAte,
                                  codigoTerminal,
                                  periodo,
                                  codigoCaixaVendedor,
                                  codigoTipoLancamento,
                                  permitidos);

            var result = this.ConvertData(_manager.SqlQuery(sql));
            return result;
        }

        public List<entities.LancamentoCaixa> GetAll(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string periodo,
            string codigoCaixaVendedor,
            string codigoTipoLancamento,
            bool? permitidos,
            string sortExpression, int skip, int take
        )
        {
            var sql = GetQueryAll(emissaoDe,
                                  emissaoAte,
                                  codigoTerminal,
                                  periodo,
                                  codigoCaixaVendedor,
                                  codigoTipoLancamento,
                                  permitidos);

            // An invalid or absent sort falls back to "data, periodo_fechamento, terminal". The
            // ordering, skip and take are passed to Manager, which applies them to the filtered
            // SQL.
            var dados = this._manager.SqlQuery(sql, OrderByValue(sortExpression, "data, periodo_fechamento, terminal"), skip, take);
            var result = this.ConvertData(dados);

            return result;
        }

        /// <summary>
        /// Counts over exactly the SQL that GetAll uses, so the total matches the paged overload
        /// for the same filters.
        /// </summary>
        public int Count(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string periodo,
            string codigoCaixaVendedor,
            string codigoTipoLancamento,
            bool? permitidos
        )
        {
            var sql = GetQueryAll(emissaoDe,
                                  emissaoAte,
                                  codigoTerminal,
                                  periodo,
                                  codigoCaixaVendedor,
                                  codigoTipoLancamento,
                                  permitidos);
            // Wraps the filtered query in count(0). The result goes through ToInt32 with 0 as the
            // argument.
            var count = _manager.SqlQueryUniq(string.Format("select count(0) from ({0}) subcount", sql)).ToInt32(0);

            return count;
        }

        public List<string> GetPeriodosFechamento(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal)
        {
            var sql = this.GetQueryAll(emissaoDe, emissaoAte, codigoTerminal, null, null, null, null);
            // The outer DISTINCT returns each closing period once for the date range and terminal,
            // in no guaranteed order.
            sql = $"select distinct PERIODO_FECHAMENTO from ({sql}) as sub";

            var data = this._manager.SqlQuery(sql);
            // DataRow lookup by name ignores case, so "periodo_fechamento" finds the
            // PERIODO_FECHAMENTO column. A DBNull period comes back as "".
            var periodos = data.DataTable
                .Select()
                .ToList()
                .Select(item => item["periodo_fechamento"]?.ToString()?.TrimEnd())
                .ToList();

            return periodos;
        }

        /// <summary>
        /// Passes emissao as both bounds, so only entries whose DATA equals it are considered. MAX
        /// over the two-character period text picks the highest, e.g. "01" and "02" give "02".
        /// </summary>
        public string GetPeriodoAtual(string codigoTerminal, DateTime emissao)
        {
            var sql = string.Format("select max(PERIODO_FECHAMENTO) from ({0}) as sp", this.GetQueryAll(emissao, emissao, codigoTerminal, null, null, null, null));
            // "01" is used when SqlQueryUniq yields null.
            var periodo = _manager.SqlQueryUniq(sql)?.ToString() ?? "01";

            return periodo;
        }

        /// <summary>
        /// Reports which of types 00 and 99 exist for the terminal, day and period. 99 is the type
        /// FecharCaixaAutomaticamente inserts. An empty list means neither exists.
        /// </summary>
        public List<string> GetAberturaFechamento(string codigoTerminal, DateTime emissao, string periodoFechamento)
        {
            var sql = this.GetQueryAll(emissao, emissao, codigoTerminal, periodoFechamento, null, null, null);
            // The period is filtered by GetQueryAll, and the type list is restricted afterwards in
            // this outer select.
            sql = $"select distinct TIPO_LANCAMENTO_CAIXA from ({sql}) as sub where TIPO_LANCAMENTO_CAIXA in ('00', '99')";

            var data = this._manager.SqlQuery(sql);
            var tipos = data.DataTable
                .Select()
                .ToList()
                .Select(item => item["TIPO_LANCAMENTO_CAIXA"]?.ToString()?.TrimEnd())
                .ToList();

            return tipos;
        }

        /// <summary>
        /// Writes the entry as an upsert keyed by store, terminal and entry code. It first runs an
        /// UPDATE, inserts when no row was affected, and then re-reads the stored row.
        /// </summary>
        public entities.LancamentoCaixa Save(entities.LancamentoCaixa item)
        {
            var pairs = new DataQuery("LOJA_CAIXA_LANCAMENTOS");

            // The three key columns are passed with the true flag and are also repeated as the
            // WHERE items below, which identify the row the UPDATE targets.
            pairs.AddColumnItem(new PairColumnValue("CODIGO_FILIAL", item.Filial?.Codigo, true));
            pairs.AddColumnItem(new PairColumnValue("TERMINAL", item.Terminal?.Codigo, true));
            pairs.AddColumnItem(new PairColumnValue("LANCAMENTO_CAIXA", item.Codigo, true));

            pairs.AddColumnItem(new PairColumnValue("DATA", item.Emissao));
            // DIGITACAO is set to the current time on every save, so an update overwrites the
            // original typing time.
            pairs.AddColumnItem(new PairColumnValue("DIGITACAO", DateTime.Now));
            if (item.Gerente != null) pairs.AddColumnItem(new PairColumnValue("GERENTE", item.Gerente?.Codigo));
            // Without a vendor object, the configured default vendor code is written. GERENTE, by
            // contrast, is only written when a manager object is present.
            if (item.CaixaVendedor != null)
                pairs.AddColumnItem(new PairColumnValue("CAIXA_VENDEDOR", item.CaixaVendedor?.Codigo));
            else
                pairs.AddColumnItem(new PairColumnValue("CAIXA_VENDEDOR", this._manager.Config?.CodVendedor));
            pairs.AddColumnItem(new PairColumnValue("ENTRADA_CAIXA", item.Entrada));
            pairs.AddColumnItem(new PairColumnValue("SAIDA_CAIXA", item.Saida));
            pairs.AddColumnItem(new PairColumnValue("HISTORICO", item.Historico));
            pairs.AddColumnItem(new PairColumnValue("TIPO_LANCAMENTO_CAIXA", item.Tipo?.Codigo));
            pairs.AddColumnItem(new PairColumnValue("VALOR_CANCELADO", item.ValorCancelado));
            pairs.AddColumnItem(new PairColumnValue("PERIODO_FECHAMENTO", item.Periodo));
            pairs.AddColumnItem(new PairColumnValue("MOTIVO_CANCELAMENTO", item.MotivoCancelamento?.Codigo));
            pairs.AddColumnItem(new PairColumnValue("DATA_HORA_CANCELAMENTO", item.CanceladoEm));
            pairs.AddColumnItem(new PairColumnValue("QTDE_CLIENTES_ATENDIDOS", item.QuantidadeClientes));

            pairs.AddWhereItem(new PairColumnValue("CODIGO_FILIAL", item.Filial?.Codigo), Conditional.Equal, Logical.And);
            pairs.AddWhereItem(new PairColumnValue("TERMINAL", item.Terminal?.Codigo), Conditional.Equal, Logical.And);
            pairs.AddWhereItem(new PairColumnValue("LANCAMENTO_CAIXA", item.Codigo), Conditional.Equal);

            // The INSERT runs only when SqlExecute reports zero or fewer affected rows, so an
            // existing key is updated and never duplicated by this path.
            var result = this._manager.SqlExecute(pairs.UpdateString());
            if (result <= 0) this._manager.SqlExecute(pairs.InsertString());

            // item.Terminal must be non-null here. The re-read goes through Query, so it returns
            // null unless item.Filial matches the configured store code.
            return this.Get(item.Terminal.Codigo, item.Codigo);
        }

        /// <summary>
        /// Asks the database function fn_GetNextPaymentSequence for the next entry code for the
        /// store, terminal and date. It returns null if the scalar comes back null.
        /// </summary>
        public string GetNewCodigo(string codigoFilial, string codigoTerminal, DateTime emissao)
        {
            var sql = $"select dbo.fn_GetNextPaymentSequence('{SqlValue(codigoFilial)}', '{SqlValue(codigoTerminal)}', '{emissao.ToSqlString()}')";
            var newCode = this._manager.SqlQueryUniq(sql)?.ToString();
            return newCode;
        }

        /// <summary>
        /// Starts a blind count: it sums payments per payment type and returns a new
        /// ConferenciaCega holding them.
        /// </summary>
        public ConferenciaCega GetAllPayments(string codigoFilial, string codigoTerminal)
        {
            var sql = GetQueryAllPayments(codigoFilial, codigoTerminal);
            return ConvertDataAllPayments(this._manager.SqlQuery(sql));
        }

        /// <summary>
        /// Fills the entry lists of the ConferenciaCega the caller passes in and returns that same
        /// instance.
        /// </summary>
        public ConferenciaCega GetAllLancamentos(string codigoFilial, string codigoTerminal, ConferenciaCega conferenciaCega)
        {
            var sql = GetQueryAllLancamentos(codigoFilial, codigoTerminal);
            return ConvertDataAllLancamentos(this._manager.SqlQuery(sql), conferenciaCega);
        }

        /// <summary>
        /// Replaces both entry lists. Lancamentos carries the summed entry and exit values per
        /// entry, and LancamentosEmCaixa repeats the same entries and types with both amounts set
        /// to zero.
        /// </summary>
        private ConferenciaCega ConvertDataAllLancamentos(TableControl data, ConferenciaCega conferenciaCega)
        {
            conferenciaCega.Lancamentos = new List<entities.LancamentoCaixa>();
            conferenciaCega.LancamentosEmCaixa = new List<entities.LancamentoCaixa>();
            conferenciaCega.Lancamentos = data.DataTable
                .Select()
                .ToList()
                .Select(item => new entities.LancamentoCaixa()
                {
                    Codigo = item["LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                    Entrada = item["ENTRADA_CAIXA"].ToDecimal(0),
                    Saida = item["SAIDA_CAIXA"].ToDecimal(0),
                    Tipo = new entities.TipoLancamentoCaixa()
                    {
                        Codigo = item["TIPO_LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                        Nome = item["DESC_LANC_CAIXA"].ToString()?.TrimEnd(),
                    }
                })
                .ToList();

            // Built from the same rows as Lancamentos, so both lists have the same length and
            // order.
            conferenciaCega.LancamentosEmCaixa = data.DataTable
               .Select()
               .ToList()
               .Select(item => new entities.LancamentoCaixa()
               {
                   Codigo = item["LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                   Entrada = 0,
                   Saida = 0,
                   Tipo = new entities.TipoLancamentoCaixa()
                   {
                       Codigo = item["TIPO_LANCAMENTO_CAIXA"].ToString()?.TrimEnd(),
                       Nome = item["DESC_LANC_CAIXA"].ToString()?.TrimEnd(),
                   }
               })
               .ToList();

            return conferenciaCega;
        }

        /// <summary>
        /// Returns a new ConferenciaCega whose Pagamentos hold the summed value per payment type
        /// and whose EmCaixa repeats those types with Valor set to 0, in the same order.
        /// </summary>
        private ConferenciaCega ConvertDataAllPayments(TableControl data)
        {
            var cega = new ConferenciaCega();
            cega.Pagamentos = new List<entities.Pagamento>();
            cega.Pagamentos = data.DataTable
                .Select()
                .ToList()
                .Select(item => new entities.Pagamento()
                {
                    Valor = item["VALOR"].ToDecimal(0),
                    Tipo = new TipoPagamento()
                    {
                        Codigo = item["TIPO_PGTO"].ToString()?.TrimEnd(),
                        Nome = item["DESC_TIPO_PGTO"].ToString()?.TrimEnd()
                    }
                })
                .ToList();

            cega.EmCaixa = data.DataTable
               .Select()
               .ToList()
               .Select(item => new entities.Pagamento()
               {
                   Valor = 0,
                   Tipo = new TipoPagamento()
                   {
                       Codigo = item["TIPO_PGTO"].ToString()?.TrimEnd(),
                       Nome = item["DESC_TIPO_PGTO"].ToString()?.TrimEnd()
                   }
               })
               .ToList();

            return cega;
        }

        public string GetQueryAllPayments(string codigoFilial, string codigoTerminal)
        {
            // Sums order payments per type for the terminal and origin store, from the latest DATA
            // already recorded in CONFERENCIA_CEGA_PAGAMENTOS for that terminal up to now. When
            // the terminal has no such rows, MAX is NULL, BETWEEN matches nothing and the result
            // is empty.
            return string.Format(@"SELECT sum(a.VALOR) as VALOR, b.TIPO_PGTO, b.DESC_TIPO_PGTO FROM LOJA_PEDIDO_PGTO a 
	                                    INNER JOIN TIPOS_PGTO b ON
		                                    a.TIPO_PGTO = b.TIPO_PGTO
		                                    INNER JOIN LOJA_PEDIDO c ON
		                                    c.PEDIDO = a.PEDIDO
	                                    WHERE (c.DATA_DIGITACAO BETWEEN (SELECT MAX(DATA) from CONFERENCIA_CEGA_PAGAMENTOS where TERMINAL = '{0}') AND getdate()) AND
			                                    c.TERMINAL = '{0}' AND a.CODIGO_FILIAL_ORIGEM = '{1}'
                                    group by b.TIPO_PGTO, b.DESC_TIPO_PGTO", SqlValue(codigoTerminal), SqlValue(codigoFilial));

        }

        public string GetQueryAllLancamentos(string codigoFilial, string codigoTerminal)
        {
            // Uses the same window as the payments query but applies it to DIGITACAO, and excludes
            // types 00, 99, RT and F-prefixed ones, as GetQueryAll does with permitidos true.
            // Store and terminal come from the parameters, not Config. Grouping includes
            // LANCAMENTO_CAIXA, so each entry keeps its own row and the sums cover only that
            // entry.
            return string.Format(@"select SUM(ENTRADA_CAIXA) as ENTRADA_CAIXA, SUM(SAIDA_CAIXA) as SAIDA_CAIXA, TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, LANCAMENTO_CAIXA from (SELECT 
	                                    A.TERMINAL, A.CODIGO_FILIAL, A.LANCAMENTO_CAIXA, A.DATA, A.DIGITACAO, A.CAIXA_VENDEDOR, A.ENTRADA_CAIXA, A.SAIDA_CAIXA, A.HISTORICO, A.TIPO_LANCAMENTO_CAIXA, A.VALOR_CANCELADO, A.PERIODO_FECHAMENTO, A.MOTIVO_CANCELAMENTO, A.DATA_HORA_CANCELAMENTO, A.QTDE_CLIENTES_ATENDIDOS,
	                                    B.DESC_LANC_CAIXA, B.INDICADOR_MOV_CAIXA, TIPO_LANCAMENTO_CAIXA_INATIVO = B.INATIVO,
	                                    C.FILIAL,
	                                    D.NOME_VENDEDOR, D.VENDEDOR_APELIDO, CODIGO_FILIAL_VENDEDOR = D.CODIGO_FILIAL, FILIAL_VENDEDOR = E.FILIAL,
	                                    F.IP,
                                        G.DESC_MOTIVO
	                                    FROM LOJA_CAIXA_LANCAMENTOS A
		                                    JOIN LOJA_CAIXA_TIPOS B ON A.TIPO_LANCAMENTO_CAIXA = B.TIPO_LANCAMENTO_CAIXA
		                                    JOIN LOJAS_VAREJO C ON A.CODIGO_FILIAL = C.CODIGO_FILIAL
		                                    LEFT JOIN LOJA_VENDEDORES D ON A.CAIXA_VENDEDOR = D.VENDEDOR
		                                    LEFT JOIN LOJAS_VAREJO E ON D.CODIGO_FILIAL = E.CODIGO_FILIAL
		                                    LEFT JOIN LOJA_TERMINAIS F ON A.CODIGO_FILIAL = F.CODIGO_FILIAL AND A.TERMINAL = F.TERMINAL
                                            LEFT JOIN LOJA_MOTIVOS_CANCELAMENTOS G ON A.MOTIVO_CANCELAMENTO = G.MOTIVO_CANCELAMENTO) as a where A.CODIGO_FILIAL = '{0}' and (digitacao BETWEEN (SELECT MAX(DATA) from CONFERENCIA_CEGA_PAGAMENTOS where TERMINAL = '{1} ') AND getdate()) and terminal = '{1}' and (tipo_lancamento_caixa not in ('00', '99', 'RT') and tipo_lancamento_caixa not like 'F%')
                                        GROUP BY TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, LANCAMENTO_CAIXA", SqlValue(codigoFilial), SqlValue(codigoTerminal)
               );
        }

        /// <summary>
        /// Runs one INSERT per EmCaixa item as a separate statement and returns the same object
        /// unchanged.
        /// </summary>
        public ConferenciaCega SetAllPayments(ConferenciaCega conferenciaCega)
        {
            foreach (var item in conferenciaCega.EmCaixa)
            {
                var sql = GetQuerySetAllPayments(conferenciaCega, item);
                this._manager.SqlExecute(sql);
            }

            return conferenciaCega;
        }

        /// <summary>
        /// Runs one INSERT per LancamentosEmCaixa item as a separate statement and returns the same
        /// object unchanged.
        /// </summary>
        public ConferenciaCega SetAllLancamentos(ConferenciaCega conferenciaCega)
        {
            foreach (var item in conferenciaCega.LancamentosEmCaixa)
            {
                var sql = GetQuerySetAllLancamentos(conferenciaCega, item);
                this._manager.SqlExecute(sql);
            }

            return conferenciaCega;
        }

        private string GetQuerySetAllPayments(ConferenciaCega conferenciaCega, entities.Pagamento pagamento)
        {
            // Each row gets a fresh Guid and the server time. The decimal's culture-formatted text
            // has its comma replaced by a dot, so 12,50 becomes 12.50. Confirmado is embedded as
            // the bool text True or False, which SQL Server converts to a bit. Tipo and Filial
            // must be non-null.
            return string.Format(
             @"insert into CONFERENCIA_CEGA_PAGAMENTOS 
                                        (ID, TIPO_PGTO, TERMINAL, VENDEDOR, LANCAMENTO_CAIXA, VALOR, DIVERGENTE, CODIGO_FILIAL, DATA) 
                                        values 
                                        ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', GETDATE());",
             Guid.NewGuid(),
             SqlValue(pagamento.Tipo.Codigo),
             SqlValue(conferenciaCega.Terminal),
             SqlValue(conferenciaCega.Vendedor),
             SqlValue(conferenciaCega.LancamentoCaixa),
             pagamento.Valor.ToString().Replace(',', '.'),
             pagamento.Confirmado,
             SqlValue(conferenciaCega.Filial.Codigo)
           );
        }

        private string GetQuerySetAllLancamentos(ConferenciaCega conferenciaCega, entities.LancamentoCaixa lancamento)
        {
            // Amounts are formatted as in the payments insert, and Divergente is embedded as True
            // or False. The ConferenciaCega's LancamentoCaixa goes into the LANCAMENTO column, and
            // the entry's own code goes into CODIGO_LANCAMENTO.
            return string.Format(
             @"insert into CONFERENCIA_CEGA_LANCAMENTOS 
                                        (ID, ENTRADA_CAIXA, SAIDA_CAIXA, TIPO_LANCAMENTO, CODIGO_LANCAMENTO, TERMINAL, CODIGO_FILIAL, DIVERGENCIA, LANCAMENTO) 
                                        values 
                                        ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}');",
             Guid.NewGuid(),
             lancamento.Entrada.ToString().Replace(',', '.'),
             lancamento.Saida.ToString().Replace(',', '.'),
             SqlValue(lancamento.Tipo.Codigo),
             SqlValue(lancamento.Codigo),
             SqlValue(conferenciaCega.Terminal),
             SqlValue(conferenciaCega.Filial.Codigo),
             lancamento.Divergente,
             SqlValue(conferenciaCega.LancamentoCaixa)
           );
        }

        /// <summary>
        /// Closes the register for the configured terminal and store when its last entry typed
        /// before today is not a closing entry (type 99). The vendor is the only value escaped with
        /// SqlValue.
        /// </summary>
        public void FecharCaixaAutomaticamente(string vendedor)
        {
            // The closing row is stamped at the end of the last entry's day, so an entry typed at
            // 14:05 leads to 23:59:59.99 that day. It reuses that entry's period and gets its code
            // from fn_GetNextPaymentSequence. With no earlier entry, @tipo stays NULL, NULL <>
            // '99' is not true, and nothing is inserted. A vendor code longer than char(4) is cut
            // to four characters.
            var sql = string.Format(@" 
	                                    declare @tipo char(2), @digitacao datetime, @bod datetime2,
			                                    @terminal char(3), @codigo_filial char(6), @lancamento_caixa char(7), @caixa_vendedor char(4), @periodo_fechamento char(2)
			
	                                    set @terminal = '{0}' 
	                                    set @codigo_filial = '{1}';
                                        set @caixa_vendedor = '{2}';

	                                    select top(1) 
                                            @lancamento_caixa = LANCAMENTO_CAIXA, 
                                            @tipo = TIPO_LANCAMENTO_CAIXA, 
                                            @digitacao = cast(convert(char(8), digitacao, 112) + ' 23:59:59.99' as datetime), 
                                            @periodo_fechamento = PERIODO_FECHAMENTO 
                                        from LOJA_CAIXA_LANCAMENTOS 
		                                where terminal = @terminal
                                            and CODIGO_FILIAL = @codigo_filial
				                            and cast (DIGITACAO as date) < CAST(GETDATE() as date)
                                        order by DIGITACAO desc
		
	                                    if(@tipo <> '99')
	                                    begin
		                                    INSERT INTO LOJA_CAIXA_LANCAMENTOS (TERMINAL , CODIGO_FILIAL  , LANCAMENTO_CAIXA                                                    , DATA                    , DIGITACAO , CAIXA_VENDEDOR , HISTORICO                         , TIPO_LANCAMENTO_CAIXA, PERIODO_FECHAMENTO) 
									                                    VALUES (@terminal, @codigo_filial , dbo.fn_GetNextPaymentSequence(@codigo_filial, @terminal, @digitacao), CAST(@digitacao as DATE), @digitacao, @caixa_vendedor, 'Fechamento de Caixa - Automático', '99'                 , @periodo_fechamento);
	                                    end",
          this._manager.Config.Terminal,
          this._manager.Config.CodLoja,
          SqlValue(vendedor)
        );
            // The whole declare/select/insert batch is sent as one command.
            _manager.SqlExecute(sql);
        }
    }
}
