/*
 * Reads and records a terminal's cash-register cycle for the configured branch: the current
 * opening, the amounts per payment type to check, and the closing with its checked values and
 * print flags. Reads map DataTable rows into entities.Caixa and ConferenciaCaixa through the
 * Convert helpers, and writes go through _manager with named parameters or DataQuery inserts. A
 * closing is tied to the terminal's latest opening entry by QueryAbertura, which is prepended to
 * each statement that looks the closing up. As a result, GetGuidFechamento, GerarFechamentoCaixa
 * and GetTentativas address the same fechamento_caixa row. The closing id that
 * GerarFechamentoCaixa sets is the key that InserirPagamentoConferido, SetImpresso and
 * GetFechamentoItemImpressao use afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    /// <summary>
    /// Caixa: abertura corrente (CLancamentoCaixa), conferência e fechamento (fechamento_caixa*).
    /// </summary>
    public partial class Caixa
    {
        private static PairColumnValue[] ListaTerminais(string terminais)
        {
            return (terminais ?? string.Empty).Split(',').Select(t => t.Trim().Trim('\'')).Where(t => t.Length > 0)
                .Select((t, i) => new PairColumnValue("@terminal" + i, t)).ToArray();
        }

        /// <summary>Abertura corrente do terminal: data e lançamento de abertura ('00').</summary>
        private const string QueryAbertura = @"
                declare @data_abertura datetime, @lancamento_caixa_abertura varchar(36)

                select top(1) @data_abertura = [LancadoEm], @lancamento_caixa_abertura = convert(varchar(36), [ID])
                    from [CLancamentoCaixa] (nolock)
                    where [Filial.CodigoLoja] = @codigoFilial
                        and [Terminal.Codigo] = @terminal
                        and [TipoLancamentoCaixa.Codigo] = '00'
                    order by [LancadoEm] desc
                ";

        /// <summary>
        /// Returns the first row of the store-wide query, or null when the query returns no rows.
        /// </summary>
        public entities.Caixa GetCaixaLoja()
        {
            return ConvertData(_manager.SqlQuery(GetQueryLoja())).FirstOrDefault();
        }

        public entities.Caixa GetCaixa()
        {
            return GetCaixa(_manager.Config.Terminal);
        }

        public entities.Caixa GetCaixa(string terminal)
        {
            // The query is built from the configured branch, the given terminal and the logged
            // user. Only the first row is mapped, and FirstOrDefault yields null when there are no
            // rows.
            var dt = _manager.SqlQuery(GetQuery(_manager.Config.CodLoja, terminal, _manager.UsuarioLogadoId));
            return dt.DataTable.Select().ToList().Select(item => new entities.Caixa()
            {
                Inicio = item["AberturaEm"].ToDateTime(),
                Fim = item["TerminoEm"].ToDateTime(),
                Terminal = new entities.Terminal()
                {
                    Codigo = item["Terminal.Codigo"].ToString(),
                    Impressora = item["Impressora.Nome"].ToString(),
                    CodigoImpressora = item["Impressora.Codigo"].ToString()
                },
                Filial = new entities.Filial()
                {
                    Codigo = item["Filial.CodigoLoja"].ToString(),
                    Nome = item["Filial.Empresa.Nome"].ToString()
                },
                Responsavel = new entities.Vendedor()
                {
                    ID = item["Contato.ID"].ToGuid(),
                    Codigo = item["Contato.Codigo"].ToString(),
                    Nome = item["Contato.Nome"].ToString(),
                    IndicaGerente = item["PossuiAcessoGerencial"].ToBoolean()
                }
            }).FirstOrDefault();
        }

        /// <summary>
        /// Each row pairs a payment type with the amount the system counted (Valor) and the amount
        /// entered for the drawer (ValorInformado), both read with decimal.Zero as the default.
        /// </summary>
        public List<ConferenciaCaixa> GetConferencia(string terminal)
        {
            var dt = _manager.SqlQuery(GetQueryConferencia(_manager.Config.CodLoja, terminal));
            return dt.DataTable.Select().ToList().Select(item => new ConferenciaCaixa()
            {
                TipoPagamento = new TipoPagamento()
                {
                    Codigo = item["TipoPagamento.Codigo"].ToString(),
                    Nome = item["TipoPagamento.Nome"].ToString()
                },
                ValorContabilizado = item["Valor"].ToDecimal(decimal.Zero),
                ValorEmCaixa = item["ValorInformado"].ToDecimal(decimal.Zero)
            }).ToList();
        }

        public List<entities.Caixa> GetCaixas()
        {
            return ConvertData(_manager.SqlQuery(GetQueryCaixas()));
        }

        public List<ConferenciaCaixa> GetValoresCaixa(entities.Caixa caixa)
        {
            // The terminal and branch enter the query text through Escape and string.Format as {0}
            // and {1}, not as parameters.
            var query = string.Format(GetQueryValoresCaixa(), Escape(caixa.Terminal.Codigo), Escape(_manager.Config.CodLoja));
            return ConvertDataConferencia(_manager.SqlQuery(query));
        }

        public List<ConferenciaCaixa> GetReferenciaPagamento(string codigTipoPgto)
        {
            return GetReferenciaPagamento(_manager.Config.Terminal, codigTipoPgto);
        }

        public List<ConferenciaCaixa> GetReferenciaPagamento(string terminal, string codigTipoPgto)
        {
            // The period starts at the terminal's current opening, or at midnight today when
            // GetCaixa finds none, and ends now. Both bounds are written into the query as
            // yyyyMMdd HH:mm:ss.
            var caixa = GetCaixa(terminal);
            var query = string.Format(GetQueryTipoPgtoPeriodo(), Escape(terminal), Escape(_manager.Config.CodLoja), Escape(codigTipoPgto),
                (caixa?.Inicio ?? DateTime.Today).ToString("yyyyMMdd HH:mm:ss"), DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
            return ConvertDataReferenciaPagamento(_manager.SqlQuery(query));
        }

        public List<ConferenciaCaixa> GetReferenciaPagamento(entities.Caixa caixa, string tipoPgto)
        {
            // Runs the same query over a closed period, from caixa.Inicio to caixa.Fim, with the
            // terminal taken from the given cash register.
            var query = string.Format(GetQueryTipoPgtoPeriodo(), Escape(caixa.Terminal.Codigo), Escape(_manager.Config.CodLoja), Escape(tipoPgto),
                caixa.Inicio.ToString("yyyyMMdd HH:mm:ss"), caixa.Fim.ToString("yyyyMMdd HH:mm:ss"));
            return ConvertDataReferenciaPagamento(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Maps rows of the store and list queries. Unlike GetCaixa, dates are read through their
        /// string form, and the responsible person carries only a code and a name.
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
                    CodigoImpressora = item["codigo_impressora"].ToString()
                },
                Filial = new entities.Filial()
                {
                    Codigo = item["cod_filial"].ToString(),
                    Nome = item["filial"].ToString(),
                    CNPJ = item["cgc_cpf"].ToString(),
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
        /// Maps closing records for printing, including both entry ids, the attempt count and the
        /// accept and printed flags. The branch comes from the clifor columns, and the responsible
        /// person comes from operador.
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
                    CodigoImpressora = item["codigo_impressora"].ToString()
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
        /// Shared by the terminal values, the store values and the printed-closing items. valor is
        /// the counted amount and valorInformado is the amount entered for the drawer.
        /// </summary>
        private List<ConferenciaCaixa> ConvertDataConferencia(TableControl data)
        {
            return data.DataTable.Select().ToList().Select(item => new ConferenciaCaixa()
            {
                TipoPagamento = new TipoPagamento()
                {
                    Nome = item["desc_tipo_pgto"].ToString(),
                    Codigo = item["tipo_pgto"].ToString()
                },
                ValorContabilizado = item["valor"].ToDecimal(decimal.Zero),
                ValorEmCaixa = item["valorInformado"].ToDecimal(decimal.Zero)
            }).ToList();
        }

        private List<ConferenciaCaixa> ConvertDataReferenciaPagamento(TableControl data)
        {
            // The sale reference is the ticket, or the order number when the ticket is empty.
            return data.DataTable.Select().ToList().Select(item => new ConferenciaCaixa()
            {
                Venda = new entities.Venda() { Ticket = !string.IsNullOrEmpty(item["ticket"].ToString()) ? item["ticket"].ToString() : item["pedido"].ToString() },
                TipoPagamento = new TipoPagamento()
                {
                    Nome = item["desc_tipo_pgto"].ToString(),
                    Codigo = item["tipo_pgto"].ToString()
                },
                ValorContabilizado = item["valor"].ToDecimal(decimal.Zero),
                Titulo = item["numero_titulo"].ToString(),
                Banco = item["banco"].ToString(),
                Agencia = item["agencia"].ToString(),
                Conta = item["conta_corrente"].ToString()
            }).ToList();
        }

        public int GetTentativas(entities.Caixa caixa)
        {
            // QueryAbertura runs first and sets @lancamento_caixa_abertura to the latest opening
            // ('00') entry of the branch and terminal. This query then reads the attempt count of
            // the closing tied to that opening.
            var query = QueryAbertura + @"
                select tentativas from fechamento_caixa
                    where lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigoFilial and terminal = @terminal";
            // Both the branch and the terminal come from the configuration, not from the caixa
            // argument.
            return _manager.SqlQueryUniq(query,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@terminal", _manager.Config.Terminal)).ToInt32(0);
        }

        public List<entities.Caixa> GetFechamentoImpressao()
        {
            return GetFechamentoImpressao(_manager.Config.Terminal);
        }

        public List<entities.Caixa> GetFechamentoImpressao(string terminais)
        {
            // An empty list returns without querying. Otherwise the placeholder names, such as
            // "@terminal0,@terminal1", are formatted into the query, and their values are passed
            // as parameters.
            var lista = ListaTerminais(terminais);
            if (lista.Length == 0)
                return new List<entities.Caixa>();
            return ConvertDataImpressao(_manager.SqlQuery(string.Format(GetQueryImpressao(), string.Join(",", lista.Select(p => p.ParameterName))), lista));
        }

        public List<ConferenciaCaixa> GetFechamentoItemImpressao(entities.Caixa caixa)
        {
            // caixa.Id must be the fechamento_caixa id, and it is formatted directly into the
            // query text.
            return ConvertDataConferencia(_manager.SqlQuery(string.Format(GetQueryImpressaoItem(), caixa.Id)));
        }

        public List<ConferenciaCaixa> GetValoresCaixaLoja()
        {
            return ConvertDataConferencia(_manager.SqlQuery(string.Format(GetQueryValoresCaixaLoja(), Escape(_manager.Config.CodLoja))));
        }

        public void GerarFechamentoCaixa(ref entities.Caixa caixa)
        {
            // Resolves the id first: the existing closing of the current opening keeps its id, and
            // otherwise a new one is made. Because caixa is passed by ref, the caller sees this id
            // and later links checked values to it.
            caixa.Id = GetGuidFechamento(caixa);

            // An upsert keyed by the opening entry, branch and terminal. A repeat closing of the
            // same opening updates the row and adds one to tentativas. A first closing inserts
            // caixa.Tentativas and uses the opening date as inicio. Both paths set aceite to 1.
            var query = QueryAbertura + @"
                if exists (select 1 from fechamento_caixa
                            where lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigoFilial and terminal = @terminal)
                begin
                    update fechamento_caixa set
                        fim = @fim,
                        tentativas = tentativas + 1,
                        observacoes = @observacoes,
                        aceite = 1,
                        lancamento_caixa_fechamento = @lancamento_caixa_fechamento
                        where lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigoFilial and terminal = @terminal
                end
                else
                begin
                    insert into fechamento_caixa
                        (id, lancamento_caixa_abertura, codigo_filial, terminal, operador, inicio, fim, tentativas, observacoes, aceite, lancamento_caixa_fechamento)
                        values
                        (@id, @lancamento_caixa_abertura, @codigoFilial, @terminal, @operador, @data_abertura, @fim, @tentativas, @observacoes, 1, @lancamento_caixa_fechamento)
                end";

            // @fim is sent as null when Fim was never set (DateTime.MinValue). @operador is null
            // when there is no responsible person.
            _manager.SqlExecute(query,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@terminal", caixa.Terminal.Codigo),
                new PairColumnValue("@id", caixa.Id),
                new PairColumnValue("@operador", caixa.Responsavel?.Codigo),
                new PairColumnValue("@fim", caixa.Fim == DateTime.MinValue ? (object)null : caixa.Fim),
                new PairColumnValue("@tentativas", caixa.Tentativas),
                new PairColumnValue("@observacoes", caixa.Observacoes),
                new PairColumnValue("@lancamento_caixa_fechamento", caixa.LancamentoFechamento));
        }

        public void SaveFechamentoCaixaLoja()
        {
            // Inserts one unprinted store closing for the configured branch and terminal, stamped
            // now, with the logged user as responsible. SetImpressoLoja later marks it printed.
            var dq = new DataQuery("fechamento_caixa_loja");
            dq.AddColumnItem(new PairColumnValue("id", Guid.NewGuid(), true));
            dq.AddColumnItem(new PairColumnValue("codigo_filial", _manager.Config.CodLoja));
            dq.AddColumnItem(new PairColumnValue("responsavel", _manager.UsuarioLogadoId));
            dq.AddColumnItem(new PairColumnValue("impressa", false));
            dq.AddColumnItem(new PairColumnValue("data_emissao", DateTime.Now));
            dq.AddColumnItem(new PairColumnValue("terminal", _manager.Config.Terminal));
            _manager.SqlExecute(dq.InsertString());
        }

        private Guid GetGuidFechamento(entities.Caixa caixa)
        {
            // Uses the same lookup as GetTentativas, except that the terminal falls back to the
            // configured one when caixa.Terminal is null.
            var query = QueryAbertura + @"
                select id from fechamento_caixa
                    where lancamento_caixa_abertura = @lancamento_caixa_abertura and codigo_filial = @codigoFilial and terminal = @terminal";
            var id = ((object)_manager.SqlQueryUniq(query,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@terminal", caixa.Terminal?.Codigo ?? _manager.Config.Terminal))).ToGuid();
            // An empty Guid is taken as no closing yet for the current opening, so a fresh id is
            // returned. Repeat calls for the same opening return the stored id.
            return id == Guid.Empty ? Guid.NewGuid() : id;
        }

        public void InserirPagamentoConferido(entities.Caixa caixa, ConferenciaCaixa conferencia)
        {
            var dq = new DataQuery("fechamento_caixa_valores");
            // A checked value without its own id gets a new one. The row is linked to its closing
            // through caixa.Id, which GerarFechamentoCaixa or GetFechamentoImpressao fills.
            dq.AddColumnItem(new PairColumnValue("id", conferencia.Id == Guid.Empty ? Guid.NewGuid() : conferencia.Id, true));
            dq.AddColumnItem(new PairColumnValue("id_fechamento_caixa", caixa.Id));
            dq.AddColumnItem(new PairColumnValue("tipo_pgto", conferencia.TipoPagamento?.Codigo));
            dq.AddColumnItem(new PairColumnValue("valor_contabilizado", conferencia.ValorContabilizado));
            dq.AddColumnItem(new PairColumnValue("valor_em_caixa", conferencia.ValorEmCaixa));
            dq.AddColumnItem(new PairColumnValue("divergencia", conferencia.Divergencia));
            _manager.SqlExecute(dq.InsertString());
        }

        public void SetImpresso(entities.Caixa caixa)
        {
            // Marks a single closing as printed by its id.
            _manager.SqlExecute("update fechamento_caixa set impresso = 1 where id = @id", new PairColumnValue("@id", caixa.Id));
        }

        public void SetImpressoLoja()
        {
            // Marks every unprinted store closing of the branch issued since midnight today, by
            // the database server's clock.
            _manager.SqlExecute(@"update fechamento_caixa_loja set impressa = 1
                where codigo_filial = @codigoFilial and data_emissao >= cast(getdate() as date) and impressa = 0",
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja));
        }
    }
}
