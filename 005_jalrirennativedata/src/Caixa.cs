/*
 * Builds the T-SQL text for cash-register work: finding the latest opening entry for a terminal,
 * totalling payments by type since then, listing closings to print or shown for today, and listing
 * payment installments by type. Most methods only return query strings. Some embed their arguments
 * through Escape, and the rest keep string.Format placeholders that the caller fills in. The one
 * shared state is the Manager created in the constructor, which TerminaisAbertos uses to run a
 * parameterised count for the configured branch.
 */
using System.Linq;
using jalriren.data;
using jalriren.entities;
using System;

namespace jalriren.nativedata
{
    public partial class Caixa : ICaixa
    {

        /// <summary>
        /// Created once per instance. In this class only TerminaisAbertos reads it, both to run its
        /// query and to get the branch code from Config.CodLoja.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// HttpContext.Current is null outside an ASP.NET request, and that value is passed to
        /// Manager as it is.
        /// </summary>
        public Caixa()
        {
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a T-SQL '...' literal; for
        /// example, D'Avila becomes D''Avila. Null stays null, and because C# concatenation treats
        /// null as empty, a null argument ends up as the empty literal ''.
        /// </summary>
        private static string Escape(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        private string GetQuery(string codigoFilial, string codigoTerminal, string codigoVendedor)
        {

            return @"
                declare 
	                @aberturaEm datetime, @codigoTerminal varchar(8), @codigoFilial char(6), @codigoVendedor varchar(8);

                set @codigoTerminal = '" + Escape(codigoTerminal) + @"';
                set @codigoFilial = '" + Escape(codigoFilial) + @"';
                set @codigoVendedor = '" + Escape(codigoVendedor) + @"';

                set @aberturaEm = 
	                (select top(1) [LancadoEm]
		                from [CLancamentoCaixa] 
		                where [Filial.CodigoLoja] = @codigoFilial
			                and [Terminal.Codigo] = @codigoTerminal
			                and [TipoLancamentoCaixa.Codigo] = '00'
		                order by [LancadoEm] desc)

                select top(1)
                    [Contato.ID],
	                [AberturaEm] = @aberturaEm,
                    [TerminoEm] = null,
                    [Terminal.Codigo] = @codigoTerminal,
	                [Contato.Codigo], 
	                [Contato.Nome],
	                [PossuiAcessoGerencial],
	                [Filial.Empresa.Nome],
	                [Filial.CodigoLoja],
                    [Contato.RG],
                    [Contato.CPF],
                    [Impressora.Nome] = null,
                    [Impressora.Codigo] = null
	                from [CVendedor] a (nolock)
	                where [Contato.Codigo] = @codigoVendedor 
		                and [Filial.CodigoLoja] = @codigoFilial
                ";

        }


        /// <summary>
        /// Totals payments by payment type for one terminal since its newest '00' entry. The first
        /// branch of the union takes payments of sales whose TerminoEm is after that time, named
        /// through CEnumTipoPagamento. The second branch takes cash-register entries of any type
        /// other than '00' and '99', all under code '0' "Dinheiro". UNION ALL keeps equal rows, so
        /// payments of 30 and 20 of the same type give one row with Valor 50. ValorInformado is
        /// always 0.
        /// </summary>
        private string GetQueryConferencia(string codigoFilial, string codigoTerminal)
        {

            return @"
                declare 
	                @aberturaEm datetime, @codigoTerminal varchar(8), @codigoFilial varchar(8);

                set @codigoFilial = '" + Escape(codigoFilial) + @"';
                set @codigoTerminal = '" + Escape(codigoTerminal) + @"';
                set @aberturaEm = 
	                (select top(1) [LancadoEm] 
		                from [CLancamentoCaixa] (nolock) 
	                    where [Filial.CodigoLoja] = @codigoFilial 
		                and [Terminal.Codigo] = @codigoTerminal
		                and [TipoLancamentoCaixa.Codigo] = '00'
                        order by [LancadoEm] desc)

                select 
	                [TipoPagamento.Codigo], 
	                [TipoPagamento.Nome], 
	                [Valor] = sum(valor), 
	                [ValorInformado] = 0 
	                from (
		                select 
			                [TipoPagamento.Codigo] = c.[Codigo], 
			                [TipoPagamento.Nome] = c.[Nome], 
			                b.[Valor]
			                from [CVendaVarejo] a (nolock)
				                join [CPagamentoVendaVarejo] b (nolock) on a.[ID] = b.[VendaVarejo.ID]
				                join [CEnumTipoPagamento] c (nolock) on c.[Codigo] = b.[Tipo]
			                where a.[TerminoEm] > @aberturaEm 
				                and a.[Terminal.Codigo] = @codigoTerminal 
				                and a.[Filial.CodigoLoja] = @codigoFilial
		                union all
		                select 
			                [TipoPagamento.Codigo] = '0', 
			                [TipoPagamento.Nome] = 'Dinheiro',
			                a.[Valor]
			                from [CLancamentoCaixa] a (nolock)
			                where a.[TipoLancamentoCaixa.Codigo] != '00' 
				                and a.[TipoLancamentoCaixa.Codigo] != '99' 
				                and a.[Terminal.Codigo] = @codigoTerminal 
				                and a.[LancadoEm] > @aberturaEm
		                ) as sub
	                group by [TipoPagamento.Codigo], [TipoPagamento.Nome]
     ";

        }


        /// <summary>
        /// Gives the same totals as GetQueryConferencia but for every terminal of the branch,
        /// grouped by terminal as well. Each terminal's opening time is looked up by a correlated
        /// subquery that matches the row's own Terminal.Codigo, so every terminal is measured from
        /// its own newest '00' entry. A terminal with no such entry yields NULL there, and its rows
        /// drop out.
        /// </summary>
        private string GetQueryConferenciaTerminal(string codigoFilial)
        {

            return @"
                declare 
	                @aberturaEm datetime, @codigoFilial varchar(8);

                set @codigoFilial = '" + Escape(codigoFilial) + @"';

                select 
	                [TipoPagamento.Codigo], 
	                [TipoPagamento.Nome], 
					[Terminal.Codigo],
	                [Valor] = sum(valor), 
	                [ValorInformado] = 0 
	                from (
		                select 
			                [TipoPagamento.Codigo] = c.[Codigo], 
			                [TipoPagamento.Nome] = c.[Nome], 
							[Terminal.Codigo],
			                b.[Valor]
			                from [CVendaVarejo] a (nolock)
				                join [CPagamentoVendaVarejo] b (nolock) on a.[ID] = b.[VendaVarejo.ID]
				                join [CEnumTipoPagamento] c (nolock) on c.[Codigo] = b.[Tipo]
			                where a.[TerminoEm] > (select top(1) [LancadoEm] from [CLancamentoCaixa] (nolock) where [Filial.CodigoLoja] = @codigoFilial and [TipoLancamentoCaixa.Codigo] = '00' and [Terminal.Codigo] = a.[Terminal.Codigo] order by [LancadoEm] desc) 
				                and a.[Filial.CodigoLoja] = @codigoFilial
		                union all
		                select 
			                [TipoPagamento.Codigo] = '0', 
			                [TipoPagamento.Nome] = 'Dinheiro',
							[Terminal.Codigo],
			                a.[Valor]
			                from [CLancamentoCaixa] a (nolock)
			                where a.[TipoLancamentoCaixa.Codigo] != '00' 
				                and a.[TipoLancamentoCaixa.Codigo] != '99' 
				                and a.[LancadoEm] > (select top(1) [LancadoEm] from [CLancamentoCaixa] (nolock) where [Filial.CodigoLoja] = @codigoFilial and [TipoLancamentoCaixa.Codigo] = '00' and [Terminal.Codigo] = a.[Terminal.Codigo] order by [LancadoEm] desc) 
		                ) as sub
	                group by [TipoPagamento.Codigo], [TipoPagamento.Nome], [Terminal.Codigo]
     ";

        }


        /// <summary>
        /// The {0} inside IN (...) must be replaced by the caller with a comma-separated list of
        /// terminal values, already quoted as the column needs. The query returns closings whose
        /// impresso is NULL or 0, together with the seller name, the branch registry data and the
        /// terminal's printer. Because the joins are inner, a closing with no matching seller,
        /// branch or terminal row is left out.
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
        /// {0} takes a closing id and sits inside quotes. The query returns one row per payment
        /// type stored for that closing, with the counted value, the amount in the drawer and the
        /// divergence.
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


        private string GetQueryTipoPgto()
        {

            string query = @"
                DECLARE @data_abertura datetime, @terminal char(3), @codigo_filial_origem char(6), @tipo_pgto char(1);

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
					        lvp.TIPO_PGTO = @tipo_pgto
                ";

            return string.Format(query, 0, 1, 2);
        }


        /// <summary>
        /// Gives the same installment listing as GetQueryTipoPgto but over an explicit range that
        /// includes both ends, not one starting at the last opening. The template is returned
        /// unformatted, and its placeholders in order are {0} terminal, {1} branch, {2} payment
        /// type, {3} start and {4} end. The two dates must be text that SQL Server can convert to
        /// datetime.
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
        /// Lists closings whose inicio is later than midnight of the server's current date, ordered
        /// by terminal and then by start time. A closing starting at exactly 00:00:00.000 fails the
        /// strict comparison. The inner joins work the same way as in GetQueryImpressao.
        /// </summary>
        private string GetQueryCaixas()
        {

            return  @"SELECT	fc.id,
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

        }

        /// <summary>
        /// {0} is the terminal and {1} the branch. For each payment type, the query sums the
        /// counted value, the drawer amount and the divergence over all of today's closings of that
        /// terminal. For example, two closings with drawer amounts 100 and 40 give valorInformado
        /// 140.
        /// </summary>
        private string GetQueryValoresCaixa()
        {

            return @"SELECT						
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
        }



        /// <summary>
        /// Lists store-level closing records with data_emissao from midnight today onward; the test
        /// here is &gt;=, unlike the &gt; used elsewhere. The responsible seller is matched within
        /// the same branch, the branch registry is matched by cod_clifor, and the printer comes
        /// from the terminal row. The id, data_abertura and fim columns are returned as NULL.
        /// </summary>
        private string GetQueryLoja()
        {

            return @"SELECT	null as id,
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
        }

        /// <summary>
        /// Gives the same per-type sums as GetQueryValoresCaixa, over today's closings of every
        /// terminal in branch {0}.
        /// </summary>
        private string GetQueryValoresCaixaLoja()
        {

            return @"SELECT						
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
        }


        #region [ Impressao]

        public bool TerminaisAbertos()
        {
            var query = @"select count(0) from fechamento_caixa_loja
                            where codigo_filial = @codigoFilial and data_emissao >= cast(getdate() as date)";
            var result = _manager.SqlQueryUniq(query, new data.Data.PairColumnValue("@codigoFilial", _manager.Config.CodLoja));
            return result.ToInt32(0) == 0;
        }

        #endregion
    }
}
