/*
 * Reads and writes cash-register entries for the store code in the manager's config, and records
 * blind cash counts. Entry reads start from Query, which selects the CLancamentoCaixa view for
 * that store. GetQueryAll adds optional filters to it, and Get, GetAll, Count and the period
 * lookups wrap that result again and map rows through ConvertData. Save fills in missing related
 * IDs by code, updates or inserts the cashregisterentry row, and reloads it through Get. The
 * blind-count methods total payments and entries since the last saved count, build matching zeroed
 * lists, and insert the results one row at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.entities;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public class LancamentoCaixa : ILancamentoCaixa
    {

        /// <summary>
        /// Every query and command in this class runs through this manager, and its Config provides
        /// the store code, plus the terminal code used for the automatic closing.
        /// </summary>
        Manager _manager;
        /// <summary>
        /// Builds a manager from HttpContext.Current, so this constructor is only usable inside a
        /// web request; code outside a request should pass a manager to the other constructor.
        /// </summary>
        public LancamentoCaixa()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public LancamentoCaixa(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// A new dictionary is built on every read, mapping the single-letter codes "E" and "S" to
        /// the two movement directions.
        /// </summary>
        private Dictionary<string, IndicaTipoMovimentacao> TipoMovimentacaoConverter
        {
            get
            {
                var dicionario = new Dictionary<string, IndicaTipoMovimentacao>();
                dicionario.Add("E", IndicaTipoMovimentacao.Entrada);
                dicionario.Add("S", IndicaTipoMovimentacao.Saida);

                return dicionario;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. A null input gives
        /// null, and the interpolation then writes an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Overload for non-string values: it formats the value with Convert.ToString and then
        /// escapes the result the same way.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return EscapeSql(Convert.ToString(value));
        }


        /// <summary>
        /// Maps each row of the CLancamentoCaixa view to an entity, reading the dotted column names
        /// as nested objects. Text fields are right-trimmed. Columns read with ?. become null when
        /// the column is null. The row's single Valor goes to exactly one side: with a movement
        /// type that converts to Saida and Valor 30, the result is Entrada 0 and Saida 30. Any
        /// other type puts the 30 in Entrada. ToEnum falls back to Entrada, Emissao falls back to
        /// DateTime.Today, and QuantidadeClientes is always 0.
        /// </summary>
        private List<entities.LancamentoCaixa> ConvertData(TableControl data)
        {
            var itens = data.DataTable.Select()
                .ToList()
                .Select(item => new entities.LancamentoCaixa()
                {
                    ID = item["ID"].ToGuid(),
                    Filial = new entities.Filial()
                    {
                        ID = item["Filial.Empresa.ID"].ToGuid(),
                        Codigo = item["Filial.CodigoLoja"].ToString().TrimEnd(),
                        Nome = item["Filial.Empresa.Nome"]?.ToString().TrimEnd()
                    },
                    Terminal = new entities.Terminal()
                    {
                        ID = item["Terminal.ID"].ToGuid(),
                        Codigo = item["Terminal.Codigo"].ToString().TrimEnd(),
                        IP = item["Terminal.IP"]?.ToString().TrimEnd()
                    },
                    Codigo = item["Codigo"].ToString().TrimEnd(),
                    CaixaVendedor = new entities.Vendedor()
                    {
                        ID = item["OperadorCaixa.Contato.ID"].ToGuid(),
                        Codigo = item["OperadorCaixa.Contato.Codigo"]?.ToString().TrimEnd(),
                        Nome = item["OperadorCaixa.Contato.Nome"]?.ToString().TrimEnd(),
                        NomeCompleto = item["OperadorCaixa.Contato.Nome"]?.ToString().TrimEnd(),
                        Filial = new entities.Filial()
                        {
                            ID = item["OperadorCaixa.Filial.Empresa.ID"].ToGuid(),
                            Codigo = item["OperadorCaixa.Filial.CodigoLoja"]?.ToString().TrimEnd(),
                            Nome = item["OperadorCaixa.Filial.Empresa.Nome"]?.ToString().TrimEnd()
                        }
                    },
                    CanceladoEm = item["Cancelamento.Em"].ToDateTimeNullable(),
                    Emissao = item["Emissao"].ToDateTime(DateTime.Today),
                    Digitacao = item["LancadoEm"].ToDateTime(),
                    Entrada = item["TipoLancamentoCaixa.TipoMovimentacao"].ToEnum(IndicaTipoMovimentacao.Entrada) == IndicaTipoMovimentacao.Entrada ? item["Valor"].ToDecimal() : 0,
                    Saida = item["TipoLancamentoCaixa.TipoMovimentacao"].ToEnum(IndicaTipoMovimentacao.Entrada) == IndicaTipoMovimentacao.Saida ? item["Valor"].ToDecimal() : 0,
                    Historico = item["Historico"]?.ToString().TrimEnd(),
                    MotivoCancelamento = new entities.MotivoCancelamento()
                    {
                        Nome = item["Cancelamento.Motivo"]?.ToString().TrimEnd()
                    },
                    Periodo = item["PeriodoFechamento"]?.ToString().TrimEnd(),
                    QuantidadeClientes =  0,
                    Tipo = new entities.TipoLancamentoCaixa()
                    {
                        ID = item["TipoLancamentoCaixa.ID"].ToGuid(),
                        Codigo = item["TipoLancamentoCaixa.Codigo"].ToString().TrimEnd(),
                        Nome = item["TipoLancamentoCaixa.Nome"].ToString().TrimEnd(),
                        TipoMovimentacao = item["TipoLancamentoCaixa.TipoMovimentacao"].ToEnum(IndicaTipoMovimentacao.Entrada),
                        Ativo = !item["TipoLancamentoCaixa.Ativo"].ToBoolean()
                    },
                    ValorCancelado = item["Cancelamento.Valor"].ToDecimal()
                }
            ).ToList();
            return itens;
        }



        /// <summary>
        /// Base entry query, limited to the configured store code. The nolock hint reads without
        /// taking shared locks, so it can see uncommitted rows. The other entry reads wrap this
        /// text as a subquery instead of editing it.
        /// </summary>
        public string Query
        {
            get
            {
                return $@"
                    select a.*
                        from [CLancamentoCaixa] a (nolock)
                        where a.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                    ";
            }
        }

        /// <summary>
        /// Each supplied argument adds one " and …" clause. Null dates and blank strings add
        /// nothing. For permitidos, true keeps only type codes outside '00', '99', 'RT' and 'F%',
        /// false keeps only those, and null skips the test. With no clauses the bare Query is
        /// returned.
        /// </summary>
        public string GetQueryAll(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos)
        {
            string query = Query;
            string filter = string.Empty;
            if (emissaoDe.HasValue) filter += $" and [Emissao] >= '{emissaoDe.Value.ToSqlString()}'";
            if (emissaoAte.HasValue) filter += $" and [Emissao] <= '{emissaoAte.Value.ToSqlString()}'";
            if (!string.IsNullOrWhiteSpace(periodo)) filter += $" and [PeriodoFechamento] = '{EscapeSql(periodo)}'";
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filter += $" and [Terminal.Codigo] = '{EscapeSql(codigoTerminal)}'";
            if (!string.IsNullOrWhiteSpace(codigoCaixaVendedor)) filter += $" and [OperadorCaixa.Contato.Codigo] = '{EscapeSql(codigoCaixaVendedor)}'";
            if (!string.IsNullOrWhiteSpace(codigoTipoLancamento)) filter += $" and [TipoLancamentoCaixa.Codigo] = '{EscapeSql(codigoTipoLancamento)}'";
            if (permitidos != null)
            {
                if (permitidos.Value)
                    filter += " and ([TipoLancamentoCaixa.Codigo] not in ('00', '99', 'RT') and [TipoLancamentoCaixa.Codigo] not like 'F%')";
                else
                    filter += " and ([TipoLancamentoCaixa.Codigo] in ('00', '99', 'RT') or [TipoLancamentoCaixa.Codigo] like 'F%')";
            }
            if (!string.IsNullOrWhiteSpace(filter))
            {
                // The string " and " is exactly five characters. For example, " and
                // [PeriodoFechamento] = '02'" becomes "[PeriodoFechamento] = '02'", so the WHERE
                // clause starts with a condition.
                filter = filter.Substring(5); // remove first and

                query = $@"select * from ({Query}) as a where {filter}";
            }
            return query;
        }

        /// <summary>
        /// Looks up one entry by terminal code and entry code within the configured store. If
        /// nothing matches, it returns null through FirstOrDefault.
        /// </summary>
        public entities.LancamentoCaixa Get(string codigoTerminal, string lancamentoCaixa)
        {
            string query = $@"select * from ({Query}) as sub where [Terminal.Codigo] = '{EscapeSql(codigoTerminal)}' and [Codigo] = '{EscapeSql(lancamentoCaixa)}'";
            var items = ConvertData(_manager.SqlQuery(query));
            return items.FirstOrDefault();
        }

        public List<entities.LancamentoCaixa> GetAll(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos)
        {
            string query = GetQueryAll(emissaoDe, emissaoAte, codigoTerminal, periodo, codigoCaixaVendedor, codigoTipoLancamento, permitidos);
            var items = ConvertData(_manager.SqlQuery(query));
            return items;
        }

        /// <summary>
        /// Paged variant: SqlQuery receives the sort expression, skip and take. A sort value passed
        /// through ToDefault falls back to "Emissao, PeriodoFechamento, Terminal".
        /// </summary>
        public List<entities.LancamentoCaixa> GetAll(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos, string sortExpression, int skip, int take)
        {
            string query = GetQueryAll(emissaoDe, emissaoAte, codigoTerminal, periodo, codigoCaixaVendedor, codigoTipoLancamento, permitidos);
            var items = ConvertData(_manager.SqlQuery(query, sortExpression.ToDefault("Emissao, PeriodoFechamento, Terminal"), skip, take));
            return items;
        }

        /// <summary>
        /// Counts the same rows GetAll would return for these filters, by wrapping the filtered
        /// query in a count(0).
        /// </summary>
        public int Count(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos)
        {
            string query = GetQueryAll(emissaoDe, emissaoAte, codigoTerminal, periodo, codigoCaixaVendedor, codigoTipoLancamento, permitidos);
            int count = _manager.SqlQueryUniq($@"select count(0) from ({query}) subcount").ToInt32();
            return count;
        }



        /// <summary>
        /// Returns the distinct closing periods for the date range and terminal, with no other
        /// filters. The DISTINCT has no ORDER BY, so the list order is whatever the database
        /// returns.
        /// </summary>
        public List<string> GetPeriodosFechamento(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal)
        {
            string query = GetQueryAll(emissaoDe, emissaoAte, codigoTerminal, null, null, null, null);
            query = $@"select distinct PeriodoFechamento from ({query}) as sub";
            var itens = _manager.SqlQuery(query);

            return itens.DataTable.Select()
                .ToList()
                .Select(item => item["PeriodoFechamento"]?.ToString().TrimEnd()
                ).ToList();
        }

        /// <summary>
        /// The same date is passed as both bounds, so only entries whose Emissao equals that value
        /// exactly are considered. When none exist, max() yields NULL and ToDefault supplies "01".
        /// </summary>
        public string GetPeriodoAtual(string codigoTerminal, DateTime emissao)
        {
            string query = $@"select max(PeriodoFechamento) from ({GetQueryAll(emissao, emissao, codigoTerminal, null, null, null, null)}) as sp";
            string periodo = _manager.SqlQueryUniq(query).ToDefault("01");
            return periodo;
        }



        /// <summary>
        /// Returns which of the type codes '00' and '99' exist for the terminal, date and period:
        /// an empty list, one code, or both.
        /// </summary>
        public List<string> GetAberturaFechamento(string codigoTerminal, DateTime emissao, string periodoFechamento)
        {
            string query = GetQueryAll(emissao, emissao, codigoTerminal, periodoFechamento, null, null, null);
            query = $@"select distinct [TipoLancamentoCaixa.Codigo] from ({query}) as sub where [TipoLancamentoCaixa.Codigo] in ('00', '99')";
            var itens = _manager.SqlQuery(query);

            return itens.DataTable.Select()
                .ToList()
                .Select(item => item["TipoLancamentoCaixa.Codigo"]?.ToString().TrimEnd()
                ).ToList();
        }



        /// <summary>
        /// Needs Terminal.Codigo and Codigo set, because the saved entry is reloaded by them at the
        /// end. An empty ID gets a new Guid, so the update below matches nothing and the insert
        /// runs.
        /// </summary>
        public entities.LancamentoCaixa Save(entities.LancamentoCaixa item)
        {
            if (item.ID == Guid.Empty)
                item.ID = Guid.NewGuid();

            string sql;

            // Each related ID that is empty is looked up by its code. A null related object skips
            // the lookup, because null == Guid.Empty is false. The terminal lookup also reads
            // Filial.Codigo, so Filial must be set whenever the terminal ID is empty.
            if (item.Terminal?.ID == Guid.Empty)
                item.Terminal.ID = _manager.SqlQueryUniq($@"select [ID] from [CTerminal] where [Codigo] = '{EscapeSql(item.Terminal.Codigo)}' and [Filial.CodigoLoja] = '{EscapeSql(item.Filial.Codigo)}'").ToGuid();
            if (item.Filial?.ID == Guid.Empty)
                item.Filial.ID = _manager.SqlQueryUniq($@"select [Empresa.ID] from [CFilial] where [CodigoLoja] = '{EscapeSql(item.Filial.Codigo)}'").ToGuid();
            if (item.Tipo?.ID == Guid.Empty)
                item.Tipo.ID = _manager.SqlQueryUniq($@"select [ID] from [CTipoLancamentoCaixa] where [Codigo] = '{EscapeSql(item.Tipo.Codigo)}'").ToGuid();
            if (item.CaixaVendedor?.ID == Guid.Empty)
                item.CaixaVendedor.ID = _manager.SqlQueryUniq($@"select [Contato.ID] from [CVendedor] where [Contato.Codigo] = '{EscapeSql(item.CaixaVendedor.Codigo)}'").ToGuid();

            // A null object or an ID that is still empty counts as not found. Terminal, store and
            // entry type are required, while an unresolved seller is not checked here.
            if ((item.Terminal?.ID ?? Guid.Empty) == Guid.Empty)
                throw new BusinessException($"O terminal '{item.Terminal?.Codigo}' não pôde ser encontrado.");
            if ((item.Filial?.ID ?? Guid.Empty) == Guid.Empty)
                throw new BusinessException($"A loja '{item.Filial?.Codigo}' não pôde ser encontrada.");
            if ((item.Tipo?.ID ?? Guid.Empty) == Guid.Empty)
                throw new BusinessException($"O tipo de lançamento de caixa '{item.Tipo?.Codigo}' não pôde ser encontrado.");

            // Update first, and insert only when @@rowcount shows no row was updated. One batch
            // therefore serves both new and existing IDs. Amount stores Entrada minus Saida with
            // any comma changed to a dot: Entrada 0 and Saida 50 formatted as "-50,00" becomes
            // "-50.00". A null Digitacao is written as the current time.
            sql = $@"update a set 
		                Period = '{EscapeSql(item.Periodo)}',
                        CashRegisterID = '{item.Terminal?.ID}',
                        Date = '{item.Emissao.ToSqlString()}',
                        BusinessUnitID = '{item.Filial?.ID}',
                        History = '{EscapeSql(item.Historico)}',
                        CashRegisterEntryTypeID = '{item.Tipo?.ID}',
                        Code = '{EscapeSql(item.Codigo)}',
                        EntryOn = '{item.Digitacao?.ToSqlString() ?? DateTime.Now.ToSqlString()}',
                        Amount = '{(item.Entrada - item.Saida).ToString().Replace(",", ".")}',
                        SellerID = '{item.CaixaVendedor?.ID}',
                        CancelledOn = '{item.CanceladoEm}',
                        CancelledAmount = '{item.ValorCancelado}',
                        CancelledReason = '{EscapeSql(item.MotivoCancelamento)}'
                        from cashregisterentry a
                        where ID = '{item.ID}'

                    if(@@rowcount = 0)
                    begin
	                    insert into cashregisterentry 
		                    (id,Period,CashRegisterID,Date,BusinessUnitID,History,CashRegisterEntryTypeID,
                            Code,EntryOn,Amount,SellerID,CancelledOn,CancelledAmount,CancelledReason)
	                    values 
		                    (
                            '{item.ID}', 
		                    '{EscapeSql(item.Periodo)}',
		                    '{item.Terminal?.ID}',
		                    '{item.Emissao.ToSqlString()}',
		                    '{item.Filial?.ID}',
		                    '{EscapeSql(item.Historico)}',
		                    '{item.Tipo?.ID}',
                            '{EscapeSql(item.Codigo)}',
                            '{item.Digitacao?.ToSqlString() ?? DateTime.Now.ToSqlString()}',
                            '{(item.Entrada - item.Saida).ToString().Replace(",", ".")}',
                            '{item.CaixaVendedor?.ID}',
                            '{item.CanceladoEm}',
                            '{item.ValorCancelado}',
                            '{EscapeSql(item.MotivoCancelamento)}'
		                    )
                    end";
            _manager.SqlExecute(sql);
            // Reloads the entry through the view, so the returned object holds the stored values
            // rather than the caller's instance.
            return Get(item.Terminal.Codigo, item.Codigo);
        }



        /// <summary>
        /// The next entry code comes from the database function GetNewCodigoLancamentoCaixa for the
        /// store, terminal and date. It returns null when the query gives no value.
        /// </summary>
        public string GetNewCodigo(string codigoFilial, string codigoTerminal, DateTime emissao)
        {
            string sql = $"select dbo.GetNewCodigoLancamentoCaixa('{EscapeSql(codigoFilial)}', '{EscapeSql(codigoTerminal)}', '{emissao.ToSqlString()}')";
            var value = _manager.SqlQueryUniq(sql);
            return value?.ToString();
        }

        public void FecharCaixaAutomaticamente(string vendedor)
        {
            string sql = $@"
                declare 
	                @codigoTerminal varchar(8), @codigoFilial varchar(8), @codigoOperadorCaixa varchar(8), 
	                @codigoLancamentoCaixa varchar(8), @codigoTipoLancamentoCaixa varchar(8), @periodoFechamento varchar(8),
	                @data datetime, @today datetime, @filialID uniqueidentifier, @tipoLancamentoCaixaID uniqueidentifier, 
	                @ultimoHorarioDia datetime, @operadorCaixaID uniqueidentifier, @terminalID uniqueidentifier

                set @codigoTerminal = '{EscapeSql(_manager.Config.Terminal)}' 
                set @codigoFilial = '{EscapeSql(_manager.Config.CodLoja)}';
                set @codigoOperadorCaixa = '{EscapeSql(vendedor)}';
                set @today = datediff(d, 0, getdate())

                /* pega o último lançamento anterior a hoje */
                select top(1)
	                @filialID = a.[Filial.Empresa.ID],
	                @terminalID = a.[Terminal.ID],
	                @codigoTipoLancamentoCaixa = a.[TipoLancamentoCaixa.Codigo], 
	                @data = a.[Emissao], 
	                @periodoFechamento = a.[PeriodoFechamento] 
	                from [CLancamentoCaixa] a (nolock)
	                where a.[Terminal.Codigo] = @codigoTerminal
		                and a.[Filial.CodigoLoja] = @codigoFilial
		                and a.[Emissao] < @today /* se for menor que hoje as 0 horas */
	                order by a.[LancadoEm] desc

                /* se o último lancamento existe e não foi fechamento de caixa */
                if @data is not null and @codigoTipoLancamentoCaixa != '99'
                begin
	                set @codigoLancamentoCaixa = (select [dbo].[GetNewCodigoLancamentoCaixa](@codigoFilial, @codigoTerminal, @data))
	                set @tipoLancamentoCaixaID = (select [ID] from [CTipoLancamentoCaixa] where [Codigo] = '99')
	                set @operadorCaixaID = (select [Contato.ID] from [CVendedor] where [Contato.Codigo] = @codigoOperadorCaixa)
	                set @ultimoHorarioDia = dateadd(s, -1, dateadd(day, 1, @data))

	                /* insere o fechamento de caixa */
	                insert into [CashRegisterEntry] 
		                ([ID],[BusinessUnitID],[CashRegisterID],[Code],[Period],[CashRegisterEntryTypeID],
		                [SellerID],[Date],[EntryOn],[Amount],[History])
		                select 
			                newid(), @filialID, @terminalID, @codigoLancamentoCaixa, @periodoFechamento, @tipoLancamentoCaixaID, 
			                @operadorCaixaID, @data, @ultimoHorarioDia, 0, 'Fechamento Caixa - Automático' 
                end
                ";

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Totals the payments for the terminal and store and returns them with a matching zeroed
        /// list. The object built on the first line is not the one returned.
        /// </summary>
        public ConferenciaCega GetAllPayments(string codigoFilial, string codigoTerminal)
        {
            ConferenciaCega conferenciaCega = new ConferenciaCega();
            string query = GetQueryAllPayments(codigoFilial, codigoTerminal);
            return ConvertDataAllPayments(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Fills the given object's entry lists and returns that same instance.
        /// </summary>
        public ConferenciaCega GetAllLancamentos(string codigoFilial, string codigoTerminal, ConferenciaCega conferenciaCega)
        {
            string query = GetQueryAllLancamentos(codigoFilial, codigoTerminal);
            return ConvertDataAllLancamentos(_manager.SqlQuery(query), conferenciaCega);
        }

        /// <summary>
        /// Both lists come from the same rows in the same order. Pagamentos holds the summed amount
        /// per payment type, and EmCaixa holds the same types with Valor 0, so an item at index i
        /// in one list matches index i in the other.
        /// </summary>
        private ConferenciaCega ConvertDataAllPayments(TableControl data)
        {
            ConferenciaCega conferenciaCega = new ConferenciaCega();
            conferenciaCega.Pagamentos = new List<entities.Pagamento>();
            conferenciaCega.Pagamentos = data.DataTable.Select().ToList().Select(item => new entities.Pagamento()
            {
                Valor = item["VALOR"].ToDecimal(),
                Tipo = new TipoPagamento
                {
                    Codigo = item["TIPO_PGTO"].ToString().TrimEnd(),
                    Nome = item["DESC_TIPO_PGTO"].ToString().TrimEnd()
                }
            }).ToList();

            conferenciaCega.EmCaixa = data.DataTable.Select().ToList().Select(item => new entities.Pagamento()
            {
                Valor = 0.0M,
                Tipo = new TipoPagamento
                {
                    Codigo = item["TIPO_PGTO"].ToString().TrimEnd(),
                    Nome = item["DESC_TIPO_PGTO"].ToString().TrimEnd()
                }
            }).ToList();

            return conferenciaCega;
        }

        /// <summary>
        /// Overwrites both entry lists on the passed object. Lancamentos splits Valor into Entrada
        /// or Saida by movement type, in the same way as ConvertData. LancamentosEmCaixa repeats
        /// the same codes and types with both sides set to 0.
        /// </summary>
        private ConferenciaCega ConvertDataAllLancamentos(TableControl data, ConferenciaCega conferenciaCega)
        {

            conferenciaCega.Lancamentos = new List<entities.LancamentoCaixa>();
            conferenciaCega.LancamentosEmCaixa = new List<entities.LancamentoCaixa>();
            conferenciaCega.Lancamentos = data.DataTable.Select().ToList().Select(item => new entities.LancamentoCaixa()
            {
                Codigo = item["Codigo"].ToString().TrimEnd(),
                Entrada = item["TipoLancamentoCaixa.TipoMovimentacao"].ToEnum(IndicaTipoMovimentacao.Entrada) == IndicaTipoMovimentacao.Entrada ? item["Valor"].ToDecimal() : 0,
                Saida = item["TipoLancamentoCaixa.TipoMovimentacao"].ToEnum(IndicaTipoMovimentacao.Entrada) == IndicaTipoMovimentacao.Saida ? item["Valor"].ToDecimal() : 0,
                Tipo = new entities.TipoLancamentoCaixa
                {
                    Codigo = item["TipoLancamentoCaixa.Codigo"].ToString().TrimEnd(),
                    Nome = item["TipoLancamentoCaixa.Nome"].ToString().TrimEnd()
                }
            }).ToList();

            conferenciaCega.LancamentosEmCaixa = data.DataTable.Select().ToList().Select(item => new entities.LancamentoCaixa()
            {
                Codigo = item["Codigo"].ToString().TrimEnd(),
                Entrada = 0,
                Saida = 0,
                Tipo = new entities.TipoLancamentoCaixa
                {
                    Codigo = item["TipoLancamentoCaixa.Codigo"].ToString().TrimEnd(),
                    Nome = item["TipoLancamentoCaixa.Nome"].ToString().TrimEnd()
                }
            }).ToList();

            return conferenciaCega;
        }

        /// <summary>
        /// Runs one insert per item in LancamentosEmCaixa, each as its own SqlExecute call, and
        /// returns the same object unchanged.
        /// </summary>
        public ConferenciaCega SetAllLancamentos(ConferenciaCega conferenciaCega)
        {
            foreach (entities.LancamentoCaixa lancamento in conferenciaCega.LancamentosEmCaixa)
            {
                string sql = GetQuerySetAllLancamentos(conferenciaCega, lancamento);
                _manager.SqlExecute(sql);
            }

            return conferenciaCega;
        }

        /// <summary>
        /// Each insert gets a fresh Guid. Terminal, store code and LancamentoCaixa come from the
        /// parent object, while amounts, type, code and the divergence flag come from the entry.
        /// </summary>
        private string GetQuerySetAllLancamentos(ConferenciaCega conferenciaCega, entities.LancamentoCaixa lancamento)
        {
            return $@"insert into CONFERENCIA_CEGA_LANCAMENTOS 
                                        (ID, ENTRADA_CAIXA, SAIDA_CAIXA, TIPO_LANCAMENTO, CODIGO_LANCAMENTO, TERMINAL, CODIGO_FILIAL, DIVERGENCIA, LANCAMENTO) 
                                        values 
                                        ('{Guid.NewGuid()}', '{lancamento.Entrada}', '{lancamento.Saida}', '{EscapeSql(lancamento.Tipo.Codigo)}', '{EscapeSql(lancamento.Codigo)}', '{EscapeSql(conferenciaCega.Terminal)}', '{EscapeSql(conferenciaCega.Filial.Codigo)}', '{lancamento.Divergente}', '{EscapeSql(conferenciaCega.LancamentoCaixa)}');";
        }

        /// <summary>
        /// Sums VALOR per payment type for the terminal's orders in the store. It covers orders
        /// typed between the latest DATA saved in CONFERENCIA_CEGA_PAGAMENTOS for the terminal and
        /// now. With no saved row, MAX gives NULL, BETWEEN is then never true, and no payments come
        /// back.
        /// </summary>
        public string GetQueryAllPayments(string codigoFilial, string codigoTerminal)
        {
            return $@"SELECT sum(a.VALOR) as VALOR, b.TIPO_PGTO, b.DESC_TIPO_PGTO FROM LOJA_PEDIDO_PGTO a 
	                                    INNER JOIN TIPOS_PGTO b ON
		                                    a.TIPO_PGTO = b.TIPO_PGTO
		                                    INNER JOIN LOJA_PEDIDO c ON
		                                    c.PEDIDO = a.PEDIDO
	                                    WHERE (c.DATA_DIGITACAO BETWEEN (SELECT MAX(DATA) from CONFERENCIA_CEGA_PAGAMENTOS where TERMINAL = '{EscapeSql(codigoTerminal)}') AND getdate()) AND
			                                    c.TERMINAL = '{EscapeSql(codigoTerminal)}' AND a.CODIGO_FILIAL_ORIGEM = '{EscapeSql(codigoFilial)}'
                                    group by b.TIPO_PGTO, b.DESC_TIPO_PGTO";
        }

        /// <summary>
        /// Sums cash-in and cash-out per entry type and entry code for the store and terminal. It
        /// uses the same window since the last saved payment count, and excludes the type codes
        /// that GetQueryAll drops when permitidos is true.
        /// </summary>
        public string GetQueryAllLancamentos(string codigoFilial, string codigoTerminal)
        {
            return $@"select SUM(ENTRADA_CAIXA) as ENTRADA_CAIXA, SUM(SAIDA_CAIXA) as SAIDA_CAIXA, TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, LANCAMENTO_CAIXA from (SELECT 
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
                                            LEFT JOIN LOJA_MOTIVOS_CANCELAMENTOS G ON A.MOTIVO_CANCELAMENTO = G.MOTIVO_CANCELAMENTO) as a where A.CODIGO_FILIAL = '{EscapeSql(codigoFilial)}' and (digitacao BETWEEN (SELECT MAX(DATA) from CONFERENCIA_CEGA_PAGAMENTOS where TERMINAL = '{EscapeSql(codigoTerminal)} ') AND getdate()) and terminal = '{EscapeSql(codigoTerminal)}' and (tipo_lancamento_caixa not in ('00', '99', 'RT') and tipo_lancamento_caixa not like 'F%')
                                        GROUP BY TIPO_LANCAMENTO_CAIXA, DESC_LANC_CAIXA, LANCAMENTO_CAIXA";
        }

        /// <summary>
        /// Runs one insert per payment, each as its own SqlExecute call. Because every row gets
        /// DATA = GETDATE(), saving moves forward the window start that both totalling queries read
        /// through MAX(DATA).
        /// </summary>
        public ConferenciaCega SetAllPayments(ConferenciaCega conferenciaCega)
        {
            foreach (entities.Pagamento pagamento in conferenciaCega.Pagamentos)
            {
                string sql = GetQuerySetAllPayments(conferenciaCega, pagamento);
                _manager.SqlExecute(sql);
            }

            return conferenciaCega;
        }

        /// <summary>
        /// The amount is formatted with any comma changed to a dot, and the payment's Confirmado
        /// value is written to the DIVERGENTE column.
        /// </summary>
        private string GetQuerySetAllPayments(ConferenciaCega conferenciaCega, entities.Pagamento pagamento)
        {
            return $@"insert into CONFERENCIA_CEGA_PAGAMENTOS 
                                        (ID, TIPO_PGTO, TERMINAL, VENDEDOR, LANCAMENTO_CAIXA, VALOR, DIVERGENTE, CODIGO_FILIAL, DATA) 
                                        values 
                                        ('{Guid.NewGuid()}', '{EscapeSql(pagamento.Tipo.Codigo)}', '{EscapeSql(conferenciaCega.Terminal)}', '{EscapeSql(conferenciaCega.Vendedor)}', '{EscapeSql(conferenciaCega.LancamentoCaixa)}', '{pagamento.Valor.ToString().Replace(',','.')}', '{pagamento.Confirmado}', '{EscapeSql(conferenciaCega.Filial.Codigo)}', GETDATE());";
        }
    }
}
