/*
 * Reads, computes and stores payment installments for store orders (pedidos) and sales (vendas)
 * through a shared Manager that runs the SQL and holds the store configuration and the current
 * order. On the read side, three SQL texts (sale payments, order payments, and pending order
 * payments for the manager view) are wrapped by the GetAll methods in an outer "select * from
 * (...) as sub where ..." filter, and ConvertData maps every resulting row to an entity Pagamento.
 * The write side keeps state across calls in CodPgto, Parcels, ParcCount, ParcTot and
 * CurrentParcel. SetParcels or ReOpenPayment must run first, then NextParcel fills CurrentParcel,
 * then InsertParcela stores it and advances the counters. The CleanPayments methods delete stored
 * rows and reset that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Data;
using jalriren.data;
using jalriren.data.Data;
using E = jalriren.entities;
using System.Globalization;





namespace jalriren.libvloja
{
    public class Pagamento : IPagamento
    {
        /// <summary>
        /// Supplied by the constructor; every query and update runs through it, and it provides the
        /// store code (Config.CodLoja), the sale operation (Config.CodOperacao), the current order
        /// and the logged user.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// Installment being built. It is null after construction and after any CleanPayments call,
        /// and NextParcel, InsertParcela and the IsType properties dereference it, so SetParcels
        /// must have created it first.
        /// </summary>
        private IParcela _mCurrentParcel;
        /// <summary>
        /// Payment form code chosen by SetParcels; the value "##" switches SetParcels and
        /// NextParcel to their single free-form path.
        /// </summary>
        private string _mCodPgto;

        /// <summary>
        /// Installment count of the chosen form, taken from the Count(*) of its
        /// loja_formas_parcelas rows, or 1 for the "##" path.
        /// </summary>
        private int _mParcels;
        /// <summary>
        /// One-based number of the next installment. NextParcel looks up the definition row for it,
        /// and InsertParcela stores it padded to two digits and then increments it.
        /// </summary>
        private int _mParcCount;
        /// <summary>
        /// Running sum of stored installment values, raised by InsertParcela, lowered by the
        /// single-installment CleanPayments and overwritten by ReOpenPayment; kept unrounded,
        /// rounded on read.
        /// </summary>
        private double _mParcTot;
        /// <summary>
        /// Discount percentage for the form under the configured sale operation; NextParcel divides
        /// it by 100 before applying it to the order total.
        /// </summary>
        private double _mDiscountPgto;
        /// <summary>
        /// Minimum value for the form as loaded by SetParcels; this class only stores it and the
        /// maximum below.
        /// </summary>
        private double _mValorMinimo;
        private double _mValorMaximo;
        /// <summary>
        /// Devolucao and Credito flags of the chosen form, loaded by SetParcels from
        /// Loja_formas_pgto.
        /// </summary>
        private int _mDevolucao;
        private bool _mCredito;

        /// <summary>
        /// Creates a Manager of its own for callers that do not share one.
        /// </summary>
        public Pagamento()
            : this(new Manager())
        {
        }

        /// <summary>
        /// Keeps the given Manager and starts with no current installment, so SetParcels or
        /// ReOpenPayment has to run before NextParcel.
        /// </summary>
        public Pagamento(Manager pManager)
        {
            _manager = pManager;
            CurrentParcel = null;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted T-SQL literal, e.g.
        /// O'Hara becomes O''Hara; a null input gives null, which string concatenation and
        /// string.Format then write as nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns every row of the result into one Pagamento. All three query texts must therefore
        /// project the same column names, which is why each one selects placeholder columns such as
        /// CMC7 = '', pedido = null or ticket = null. DataRow name lookup ignores case, so "Troco"
        /// and "Wallet" match TROCO and WALLET. NUMERO_TITULO feeds the title, duplicata, cheque
        /// and card numbers alike. Confirmado and DisableParcel are always true. Ativo is the
        /// inverse of CredenciadoraInativa, and a null there stays null. Tipo_Pedido is read with
        /// int.Parse, so it must hold integer text; QueryVenda turns null into 0 with isnull.
        /// </summary>
        private List<E.Pagamento> ConvertData(TableControl source)
        {
            return source
                .DataTable
                .Select()
                .ToList()
                .Select(item => new E.Pagamento
                {
                    Parcela = item["PARCELA"].ToString(),
                    Tipo = new E.TipoPagamento{
                        Codigo = item["TIPO_PGTO"].ToString(),
                        Nome = item["DESC_TIPO_PGTO"].ToString(),
                        AVista = item["TIPO_A_VISTA"].ToBoolean(),
                        Devolucao = item["DEVOLUCAO"].ToInt32(0),
                        Credito = item["CREDITO"].ToBoolean(),
                    },
                    Valor = item["VALOR"].ToDecimal(0),
                    Troco = item["Troco"].ToDecimal(0),
                    Vencimento = item["VENCIMENTO"].ToDateTime(DateTime.Today),
                    Titulo = new E.TituloPagamento
                    {
                        Numero = item["NUMERO_TITULO"].ToString(),
                        Identificador = item["CHEQUE_CARTAO"]?.ToString()
                    },
                    Duplicata = new E.DuplicataPagamento
                    {
                        Numero = item["NUMERO_TITULO"].ToString()
                    },
                    Cheque = new E.ChequePagamento
                    {
                        Banco = item["BANCO"].ToString(),
                        Agencia = item["AGENCIA"].ToString(),
                        ContaCorrente = item["CONTA_CORRENTE"].ToString(),
                        CMC7 = item["CMC7"].ToString(),
                        Numero = item["NUMERO_TITULO"].ToString()
                    },
                    CarteiraDigital = new E.CarteiraDigital
                    {
                        IDORDER = item["IDORDER"].ToString(),
                        IDSHIPAY = item["IDSHIPAY"].ToString(),
                        Wallet = item["Wallet"].ToString()

                    },
                    Cartao = new E.CartaoPagamento
                    {
                        Codigo = item["NUMERO_TITULO"].ToString(),
                        Administradora = new E.Administradora
                        {
                            Codigo = item["CODIGO_ADMINISTRADORA"].ToString(),
                            Nome = item["ADMINISTRADORA"].ToString(),
                            Credenciadora = new E.Credenciadora
                            {
                                Codigo = item["CodigoCredenciadora"].ToString(),
                                Nome = item["NomeCredenciadora"].ToString(),
                                CNPJ = item["CNPJCredenciadora"].ToString(),
                                Ativo = item["CredenciadoraInativa"].ToBooleanNullable() == null ? (bool?)null : !(item["CredenciadoraInativa"].ToBooleanNullable().Value),
                            }
                        },
                        Autorizacao = item["NUMERO_APROVACAO_CARTAO"].ToString(),
                        NumeroParcelas = item["PARCELAS_CARTAO"].ToInt32(0)
                    },
                    ValorCancelado = item["VALOR_CANCELADO"].ToDecimal(0),
                    Confirmado = true,
                    Venda = new E.Venda
                    {
                        Filial = new E.Filial
                        {
                            Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd()
                        },
                        Ticket = item["TICKET"]?.ToString()?.TrimEnd(),
                        Emissao = item["DATA_VENDA"].ToDateTime(DateTime.Today),
                        Terminal = new E.Terminal
                        {
                            Codigo = item["TERMINAL"]?.ToString()?.TrimEnd()
                        }
                    },
                    Pedido = new E.Pedido
                    {
                        Filial = new E.Filial { Codigo = item["CODIGO_FILIAL_ORIGEM"]?.ToString()?.TrimEnd() },
                        Numero = item["PEDIDO"]?.ToString()?.TrimEnd(),
                        TipoPedido = (E.TipoPedido)int.Parse(item["Tipo_Pedido"].ToString())
                    },
                    TEFID = item["TEFID"]?.ToGuidNullable(),
                    DisableParcel = true
                })
                .ToList();
        }

        /// <summary>
        /// Sale installments from LOJA_VENDA_PARCELAS joined to the sale header, the payment type
        /// and the card administrator, for the configured store only. The order-side columns are
        /// projected as null so that ConvertData sees the same shape as the order queries. The text
        /// ends inside its WHERE clause, so QueryPorVendedor can append an " and ..." condition
        /// that refers to alias D.
        /// </summary>
        private string QueryVenda
        {
            get
            {
                // The lpv subquery links a ticket to the order it came from, which supplies
                // tipo_pedido and lets the TEF queue row be matched by NSU against numero_titulo.
                // TEFID is filled only for a positive, uncancelled installment.
                return string.Format(@"SELECT
	                a.codigo_filial,
	                d.ticket,
	                a.PARCELA,
	                a.TIPO_PGTO,
                    c.desc_tipo_pgto,
                    c.Tipo_a_vista,
	                a.VALOR,
	                a.VENCIMENTO,
	                NUMERO_TITULO = ISNULL(a.NUMERO_TITULO, ''),
	                BANCO = ISNULL(a.BANCO, ''),
	                AGENCIA = ISNULL(a.AGENCIA, ''),
	                CONTA_CORRENTE = ISNULL(a.CONTA_CORRENTE, ''),
	                MOEDA = ISNULL(a.MOEDA, ''),
	                VALOR_MOEDA = ISNULL(a.VALOR_MOEDA, 0),
	                CODIGO_ADMINISTRADORA = ISNULL(a.CODIGO_ADMINISTRADORA, ''),
                    ADMINISTRADORA = coalesce(b.ADMINISTRADORA, ''),
	                NUMERO_APROVACAO_CARTAO = ISNULL(a.NUMERO_APROVACAO_CARTAO, ''),
	                PARCELAS_CARTAO = ISNULL(a.PARCELAS_CARTAO, 0),
	                VALOR_CANCELADO = ISNULL(a.VALOR_CANCELADO, 0),
	                COTACAO = ISNULL(a.COTACAO , 0),
	                TROCO  = ISNULL(a.TROCO , 0),
	                CHEQUE_DIGITO = ISNULL(a.CHEQUE_DIGITO , ''),
	                CHEQUE_CARTAO = ISNULL(a.CHEQUE_CARTAO , ''),
	                ID_PLANO_FINANCIAMENTO = ISNULL(a.ID_PLANO_FINANCIAMENTO , 0),
	                VALOR_PARCELA_FINANC = ISNULL(a.VALOR_PARCELA_FINANC , 0),
	                VALOR_TAC = ISNULL(a.VALOR_TAC , 0),
	                CMC7 = '',
					IDSHIPAY ='',
					IDORDER ='',
					WALLET ='',
                    A.TERMINAL,
                    D.PERIODO_FECHAMENTO,
                    D.VENDEDOR,
                    D.OPERADOR,
                    D.DATA_VENDA,
                    D.DATA_DIGITACAO,
                    codigo_filial_origem = null,
                    pedido = null,
                    data = null,
                    c.devolucao,
                    c.CREDITO, 
                    tipo_pedido = isnull( lpv.tipo_pedido , 0),
                    TEFID = CASE 
                                WHEN A.VALOR > 0 AND A.VALOR_CANCELADO = 0 THEN T.ID 
                                ELSE NULL
                            END,
                    CodigoCredenciadora = CC.COD_CREDENCIADORA,
	                NomeCredenciadora = CC.NOME_CREDENCIADORA,
	                CNPJCredenciadora = CC.CNPJ_CREDENCIADORA,
	                CredenciadoraInativa = CC.INATIVO
                FROM LOJA_VENDA_PARCELAS a
	            join loja_venda d on a.codigo_filial = d.codigo_filial and a.terminal = d.terminal and a.lancamento_caixa = d.lancamento_caixa
                left join administradoras_cartao b on a.codigo_administradora = b.codigo_administradora
                join tipos_pgto c on a.tipo_pgto = c.tipo_pgto
                left join (select distinct a.pedido, ticket, codigo_filial, b.TIPO_PEDIDO from loja_pedido_venda a join LOJA_PEDIDO b on a.CODIGO_FILIAL = b.CODIGO_FILIAL_ORIGEM and a.PEDIDO = b.PEDIDO) lpv on lpv.ticket = d.ticket and lpv.codigo_filial = d.codigo_filial
                left join tef_queue t on t.pedido = lpv.pedido and t.codigo_filial_origem = lpv.codigo_filial and t.nsu_autorizador = a.numero_titulo
                LEFT JOIN CREDENCIADORA_CARTAO CC ON b.COD_CREDENCIADORA = CC.COD_CREDENCIADORA
                    WHERE d.codigo_filial = '{0}'", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Installments of every order that is not cancelled. The store filter is added only when a
        /// store code is configured.
        /// </summary>
        private string QueryPedido
        {
            get
            {
                var query = string.Format(@"SELECT
	                    a.CODIGO_FILIAL_ORIGEM,
	                    a.PEDIDO,
	                    a.PARCELA,
	                    a.TIPO_PGTO,
                        c.desc_tipo_pgto,
                        c.TIPO_A_VISTA,
                        c.devolucao,
                        c.CREDITO,
	                    a.VALOR,
	                    a.VENCIMENTO,
	                    NUMERO_TITULO = ISNULL(a.NUMERO_TITULO, ''),
	                    BANCO = ISNULL(a.BANCO, ''),
						IDSHIPAY = 	 a.IDSHIPAY,
						IDORDER = 	 a.IDORDER,
						WALLET = 	 a.WALLET,
	                    AGENCIA = ISNULL(a.AGENCIA, ''),
	                    CONTA_CORRENTE = ISNULL(a.CONTA_CORRENTE, ''),
	                    MOEDA = ISNULL(a.MOEDA, ''),
	                    VALOR_MOEDA = ISNULL(a.VALOR_MOEDA, 0),
	                    CODIGO_ADMINISTRADORA = ISNULL(a.CODIGO_ADMINISTRADORA, ''),
                        ADMINISTRADORA = coalesce(b.ADMINISTRADORA, ''),
	                    NUMERO_APROVACAO_CARTAO = ISNULL(a.NUMERO_APROVACAO_CARTAO, ''),
	                    PARCELAS_CARTAO = ISNULL(a.PARCELAS_CARTAO, 0),
	                    VALOR_CANCELADO = ISNULL(a.VALOR_CANCELADO, 0),
	                    COTACAO = ISNULL(a.COTACAO , 0),
	                    TROCO = ISNULL(a.TROCO , 0),
	                    CHEQUE_DIGITO = ISNULL(a.CHEQUE_DIGITO , ''),
	                    CHEQUE_CARTAO = ISNULL(a.CHEQUE_CARTAO , ''),
	                    ID_PLANO_FINANCIAMENTO = ISNULL(a.ID_PLANO_FINANCIAMENTO , 0),
	                    VALOR_PARCELA_FINANC = ISNULL(a.VALOR_PARCELA_FINANC , 0),
	                    VALOR_TAC = ISNULL(a.VALOR_TAC , 0),
	                    CMC7 = ISNULL(a.CMC7 , ''),
                        d.DATA,
                        d.VENDEDOR,
                        codigo_filial = null,
                        ticket = null,
                        data_venda = null,
                        d.terminal,
                        Tipo_Pedido,
                        TEFID = CASE 
                                    WHEN A.VALOR > 0 AND A.VALOR_CANCELADO = 0 THEN T.ID
                                    ELSE NULL
                        END,
                        CodigoCredenciadora = CC.COD_CREDENCIADORA,
	                    NomeCredenciadora = CC.NOME_CREDENCIADORA,
	                    CNPJCredenciadora = CC.CNPJ_CREDENCIADORA,
	                    CredenciadoraInativa = CC.INATIVO
                    FROM LOJA_PEDIDO_PGTO a
                    left join administradoras_cartao b on a.codigo_administradora = b.codigo_administradora
                    join tipos_pgto c on a.tipo_pgto = c.tipo_pgto
                    join loja_pedido d on a.codigo_filial_origem = d.codigo_filial_origem and a.pedido = d.pedido
                    left join tef_queue t on t.pedido = a.pedido and t.codigo_filial_origem = a.codigo_filial_origem and t.nsu_autorizador = a.numero_titulo
                    left join CREDENCIADORA_CARTAO cc on b.COD_CREDENCIADORA = cc.COD_CREDENCIADORA
                    WHERE  d.cancelado = 0
                    ");

                // Without a configuration or a store code, no store filter is added and the query
                // spans the orders of every store.
                if (_manager.Config != null && !string.IsNullOrWhiteSpace(_manager.Config.CodLoja))
                {
                    query += @" and a.codigo_filial_origem =  '" + _manager.Config.CodLoja + "'";
                }

                return query;
            }
        }

        /// <summary>
        /// Installments of orders that are finished (DIGITACAO_ENCERRADA = 1), not suspended and
        /// not cancelled, and that have no row in LOJA_PEDIDO_VENDA or in LOJA_VALE_VENDA. It also
        /// projects PERIODO_FECHAMENTO so the manager filter can use it.
        /// </summary>
        private string QueryPedidoGerente
        {
            get
            {
                // Unlike QueryPedido, this reads _manager.Config.CodLoja directly, so Config must
                // be set before the property is read.
                return string.Format(@"SELECT
	                    a.CODIGO_FILIAL_ORIGEM,
	                    a.PEDIDO,
	                    a.PARCELA,
	                    a.TIPO_PGTO,
                        c.desc_tipo_pgto,
                        c.TIPO_A_VISTA,
	                    a.VALOR, 
	                    a.VENCIMENTO,
                        d.PERIODO_FECHAMENTO,
	                    NUMERO_TITULO = ISNULL(a.NUMERO_TITULO, ''),
	                    BANCO = ISNULL(a.BANCO, ''),
	                    AGENCIA = ISNULL(a.AGENCIA, ''),
	                    CONTA_CORRENTE = ISNULL(a.CONTA_CORRENTE, ''),
	                    MOEDA = ISNULL(a.MOEDA, ''),
	                    VALOR_MOEDA = ISNULL(a.VALOR_MOEDA, 0),
	                    CODIGO_ADMINISTRADORA = ISNULL(a.CODIGO_ADMINISTRADORA, ''),
                        ADMINISTRADORA = coalesce(b.ADMINISTRADORA, ''),
	                    NUMERO_APROVACAO_CARTAO = ISNULL(a.NUMERO_APROVACAO_CARTAO, ''),
	                    PARCELAS_CARTAO = ISNULL(a.PARCELAS_CARTAO, 0),
	                    VALOR_CANCELADO = ISNULL(a.VALOR_CANCELADO, 0),
	                    COTACAO = ISNULL(a.COTACAO , 0),
	                    TROCO = ISNULL(a.TROCO , 0),
	                    CHEQUE_DIGITO = ISNULL(a.CHEQUE_DIGITO , ''),
	                    CHEQUE_CARTAO = ISNULL(a.CHEQUE_CARTAO , ''),
	                    ID_PLANO_FINANCIAMENTO = ISNULL(a.ID_PLANO_FINANCIAMENTO , 0),
	                    VALOR_PARCELA_FINANC = ISNULL(a.VALOR_PARCELA_FINANC , 0),
	                    VALOR_TAC = ISNULL(a.VALOR_TAC , 0),
	                    CMC7 = ISNULL(a.CMC7 , ''),
                        d.DATA,
                        d.VENDEDOR,
                        codigo_filial = null,
                        ticket = null,
                        data_venda = null,
                        d.terminal,
                        c.devolucao,
                        c.credito,
                        tefid = CASE WHEN A.VALOR > 0 AND A.VALOR_CANCELADO = 0 THEN T.ID ELSE NULL END,
                        tipo_pedido,
                        CodigoCredenciadora = CC.COD_CREDENCIADORA,
                        NomeCredenciadora = CC.NOME_CREDENCIADORA,
                        CNPJCredenciadora = CC.CNPJ_CREDENCIADORA,
                        CredenciadoraInativa = CC.INATIVO,
						IDSHIPAY = 	 a.IDSHIPAY,
						IDORDER = 	 a.IDORDER,
						WALLET = 	 a.WALLET
                    FROM LOJA_PEDIDO_PGTO a
                        left join administradoras_cartao b on a.codigo_administradora = b.codigo_administradora
                        join tipos_pgto c on a.tipo_pgto = c.tipo_pgto
                        join loja_pedido d on a.codigo_filial_origem = d.codigo_filial_origem and a.pedido = d.pedido
                        left join tef_queue t on t.pedido = a.pedido and t.codigo_filial_origem = a.codigo_filial_origem and t.nsu_autorizador = a.numero_titulo
                        left join CREDENCIADORA_CARTAO cc on b.COD_CREDENCIADORA = cc.COD_CREDENCIADORA
                    WHERE a.CODIGO_FILIAL_ORIGEM = '{0}'  and   d.suspenso = 0  and  
                        d.CANCELADO = 0 AND d.DIGITACAO_ENCERRADA = 1 and
                        not exists(
                        select 0 from LOJA_PEDIDO_VENDA x where d.PEDIDO = x.PEDIDO and d.CODIGO_FILIAL_ORIGEM = x.CODIGO_FILIAL_ORIGEM
                        ) 
                            and
                        not exists(
                        select 0 from LOJA_VALE_VENDA x where d.PEDIDO = x.PEDIDO and d.CODIGO_FILIAL_ORIGEM = x.CODIGO_FILIAL_ORIGEM
                        )
                        and d.cancelado = 0
                    ", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Wraps QueryPedido and keeps the rows of one order number, comparing against the
        /// derived-table column pedido.
        /// </summary>
        public List<E.Pagamento> GetAllByPedido(string pedido)
        {
            string query = string.Format("select * from ({0}) as sub where pedido = '{1}'", QueryPedido, EscapeSql(pedido));
            var ret = ConvertData(_manager.SqlQuery(query));
            return ret;
        }

        /// <summary>
        /// Order installments filtered by the order DATA column and by seller. Each active filter
        /// adds a fragment starting with " and ", which is five characters. Only the first one is
        /// stripped: with only a seller, " and vendedor = 'X'" becomes "vendedor = 'X'". When no
        /// filter is given, QueryPedido runs unwrapped.
        /// </summary>
        public List<E.Pagamento> GetAllByPedido(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoVendedor)
        {
            string query = QueryPedido;
            string where = string.Empty;
            if (emissaoDe.HasValue)
                where += string.Format(" and data >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and data <= '{0}'", emissaoAte.Value.ToSqlString());

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));

            // Substring(5) removes exactly the leading " and " of the first fragment, so every
            // fragment must keep that prefix.
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                query = string.Format("select * from ({0}) as sub where {1}", query, where);
            }

            var ret = ConvertData(_manager.SqlQuery(query));
            return ret;
        }

        /// <summary>
        /// Manager variant: it uses QueryPedidoGerente and also filters by terminal and closing
        /// period. The fragments are joined the same way as in the two-filter overload.
        /// GetAllByVendaGerente calls it with the same filter values.
        /// </summary>
        public List<E.Pagamento> GetAllByPedido(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string codigoVendedor,
            string periodo)
        {
            string query = QueryPedidoGerente;
            string where = string.Empty;
            if (emissaoDe.HasValue)
                where += string.Format(" and data >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and data <= '{0}'", emissaoAte.Value.ToSqlString());

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                where += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));

            if (!string.IsNullOrWhiteSpace(periodo))
                where += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));

            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                query = string.Format("select * from ({0}) as sub where {1}", query, where);
            }

            var ret = ConvertData(_manager.SqlQuery(query));
            return ret;
        }

        /// <summary>
        /// Installments of one sale, identified by ticket and by the data_venda value matching the
        /// given date string.
        /// </summary>
        public List<E.Pagamento> GetAllByVenda(string ticket, DateTime emissao)
        {
            string query = string.Format("select * from ({0}) as sub where ticket = '{1}' and data_venda = '{2}'", QueryVenda, EscapeSql(ticket), emissao.ToSqlString());
            var ret = ConvertData(_manager.SqlQuery(query));
            return ret;
        }

        /// <summary>
        /// Sale installments for the seller view, filtered by typing date (data_digitacao),
        /// terminal, closing period and seller. A seller matches as the sale's operator or through
        /// a LOJA_VENDA_VENDEDORES row for the ticket.
        /// </summary>
        public List<E.Pagamento> GetAllByVenda(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string periodo,
            string codigoVendedor)
        {
            string query = QueryVenda;
            string where = string.Empty;
            // Applied to the inner query before the wrapping, because the appended condition uses
            // alias D, which exists only inside the inner SELECT.
            query = QueryPorVendedor(query);

            if (emissaoDe.HasValue)
                where += string.Format(" and data_digitacao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and data_digitacao <= '{0}'", emissaoAte.Value.ToSqlString());

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                where += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));

            if (!string.IsNullOrWhiteSpace(periodo))
                where += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += string.Format(@" and (sub.OPERADOR = '{0}' or (0 < 
                            (select COUNT(*) from LOJA_VENDA_VENDEDORES
                                where VENDEDOR = '{0}' and TICKET = sub.TICKET)))", EscapeSql(codigoVendedor));

            where += " and (TIPO_PGTO <> '&' or VALOR > 0)";

            if (!string.IsNullOrWhiteSpace(where))
            {
                where = " 1 = 1 " + where;
                query = string.Format("select * from ({0}) as sub where {1}", query, where);
            }

            var ret = ConvertData(_manager.SqlQuery(query));
            return ret;
        }

        /// <summary>
        /// Manager view of sales, filtered by sale date (data_venda) and by the vendedor column
        /// instead of the operator-or-seller test. The pending order installments matching the same
        /// filters are appended after the sale rows.
        /// </summary>
        public List<E.Pagamento> GetAllByVendaGerente(
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            string codigoTerminal,
            string periodo,
            string codigoVendedor)
        {
            string query = QueryVenda;
            query = QueryPorVendedor(query);
            string where = string.Empty;
            if (emissaoDe.HasValue)
                where += string.Format(" and data_venda >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and data_venda <= '{0}'", emissaoAte.Value.ToSqlString());

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                where += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));

            if (!string.IsNullOrWhiteSpace(periodo))
                where += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));

            // With at least one filter, this joins the last filter to the type condition, e.g. "
            // and terminal = '2' and  (TIPO_PGTO <> '&' or VALOR > 0)" after "where 1 = 1".
            if (where != string.Empty)
                where += " and ";

            where += " (TIPO_PGTO <> '&' or VALOR > 0)";

            if (!string.IsNullOrWhiteSpace(where))
            {
                query = string.Format("select * from ({0}) as sub where 1 = 1 {1}", query, where);
            }

            var ret = ConvertData(_manager.SqlQuery(query));
            // The target overload takes terminal, seller and period in that order, while this
            // method receives period before seller, so the arguments are reordered here on
            // purpose.
            ret.AddRange(GetAllByPedido(emissaoDe, emissaoAte, codigoTerminal, codigoVendedor, periodo));
            return ret;
        }

        /// <summary>
        /// Restricts sale rows to the logged user when the configuration ties sales to sellers and
        /// the user is not a manager; otherwise the query is returned unchanged.
        /// </summary>
        private string QueryPorVendedor(string query)
        {
            if (_manager.Config.VendedorVenda && !_manager.IsGerente)
            {
                query += @" and (D.OPERADOR = '{0}' or (0 < 
                            (select COUNT(*) from LOJA_VENDA_VENDEDORES
                                where VENDEDOR = '{0}' and TICKET = D.TICKET)))";
                // string.Format runs over the whole query text, so the base text must contain no
                // other braces; the user id replaces both {0} placeholders.
                query = string.Format(query, _manager.UsuarioLogadoId);
            }

            return query;
        }

        /// <summary>
        /// Busca todos os tipos de pagamento.
        /// </summary>
        public TableControl GetAllTipoPagamento()
        {
            // Every payment type, including the inactive ones, because INATIVO is returned rather
            // than filtered; rows are sorted by type code.
            var ret = new TableControl();
            string sql = string.Format(@"
                                            SELECT 
	                                            TIPO_PGTO, DESC_TIPO_PGTO, TIPO_A_VISTA, INATIVO
                                            FROM TIPOS_PGTO TP
                                            ORDER BY TP.TIPO_PGTO
                                        ");
            ret = _manager.SqlQuery(sql);
            return ret;
        }

        /// <summary>
        /// Busca o toda a tabela de pagamentos e retorna os dados da informacoes
        /// que foram passadas
        /// </summary>
        public TableControl GetTipoPagamento(string code)
        {
            // Same columns as GetAllTipoPagamento, restricted to the one type code given.
            var ret = new TableControl();
            string sql = string.Format(@"
                                            SELECT 
	                                            TIPO_PGTO, DESC_TIPO_PGTO, TIPO_A_VISTA, INATIVO
                                            FROM TIPOS_PGTO TP
                                            WHERE TP.TIPO_PGTO = '{0}'
                                        ", EscapeSql(code));

            ret = _manager.SqlQuery(sql);

            return ret;
        }

        /// <summary>
        /// Metodo Publico para definir a forma de pagamento do pedido
        /// e carregar os dados das suas parcelas
        /// </summary>
        public void SetParcels(string pCodPgto)
        {
            if (pCodPgto == "##")
            {
                CodPgto = pCodPgto;
                Parcels = 1;
                ParcCount = 1;
                DiscountPgto = 0;
                CurrentParcel = new Parcela();

                // The order row is updated before the limits are read, so the order records "##"
                // even when Loja_formas_pgto has no matching row.
                string sql = "Update loja_pedido Set Cod_forma_pgto = '" + EscapeSql(pCodPgto) + "'  Where Pedido = '" + _manager.Pedido.PedNumber + "' And Codigo_filial_origem = '" + _manager.Config.CodLoja + "'";
                _manager.SqlExecute(sql);

                sql = "Select Valor_Minimo, Valor_Maximo, Credito, Devolucao From Loja_formas_pgto LF where Lf.cod_forma_pgto = '" + EscapeSql(pCodPgto) + "' ";
                var tbl = _manager.SqlQuery(sql);

                // When the form has no row, the limits, Credito and Devolucao keep whatever values
                // an earlier call left.
                if (tbl.RecCount > 0)
                {
                    ValorMaximo = Convert.ToDouble(tbl.GetColumn("Valor_maximo"));
                    ValorMinimo = Convert.ToDouble(tbl.GetColumn("Valor_Minimo"));
                    Credito = Convert.ToBoolean(tbl.GetColumn("Credito"));
                    Devolucao = Convert.ToInt16(tbl.GetColumn("Devolucao"));
                }
            }
            else
            {
                // Grouping by form code gives at most one row, whose Count(*) is the number of
                // installment definitions and becomes Parcels.
                string sql = "Select Lp.Cod_forma_pgto, Count(*) Parcelas, Convert(int, lf.permite_alterar ) Permite_Alterar, isnull(Min(Valor_minimo),0) Valor_Minimo, isnull(Max(Valor_Maximo),0) Valor_Maximo, LF.Devolucao, LF.Credito from loja_formas_parcelas LP  Join Loja_formas_pgto LF on Lp.Cod_forma_pgto = LF.cod_forma_pgto where Lp.cod_forma_pgto = '" + EscapeSql(pCodPgto) + "' Group by Lp.Cod_forma_pgto, Convert(int, lf.permite_alterar ),LF.Devolucao, LF.Credito ";

                try
                {
                    var tbl = _manager.SqlQuery(sql);

                    if (tbl.RecCount > 0)
                    {
                        // Writes the form code as read back from the database, and only when the
                        // form has installment rows; otherwise the order and in-memory state are
                        // left as they were.
                        sql = "Update loja_pedido Set Cod_forma_pgto = '" + tbl.GetColumn("Cod_forma_pgto") + "'  Where Pedido = '" + _manager.Pedido.PedNumber + "' And Codigo_filial_origem = '" + _manager.Config.CodLoja + "'";
                        _manager.SqlExecute(sql);

                        CurrentParcel = new Parcela();
                        CodPgto = tbl.GetColumn("Cod_forma_pgto");
                        Parcels = Convert.ToInt16(tbl.GetColumn("Parcelas"));
                        ParcCount = 1;
                        ValorMaximo = Convert.ToDouble(tbl.GetColumn("Valor_maximo"));
                        ValorMinimo = Convert.ToDouble(tbl.GetColumn("Valor_Minimo"));
                        Credito = Convert.ToBoolean(tbl.GetColumn("Credito"));
                        Devolucao = Convert.ToInt16(tbl.GetColumn("Devolucao"));
                    }

                    // Runs even when the form had no installment rows, so DiscountPgto is
                    // refreshed in every case.
                    sql = "Select Desconto_pgto From Loja_operacoes_pgtos Where cod_forma_pgto = '" + EscapeSql(pCodPgto) + "' and Operacao_venda = '" + _manager.Config.CodOperacao + "'";
                    DiscountPgto = Convert.ToDouble(_manager.SqlQueryUniq(sql));

                }
                catch (Exception ex)
                {
                    throw new DataAccessLayerException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Metodo Utilizado para pegar os dados da parcela atual.
        /// Metodo retornara falso caso a parcela nao seja encontrada.
        /// </summary>
        public bool NextParcel()
        {
            try
            {
                _manager.Pedido.TotPed.SetTotPed();

                // The branch follows _manager.Payment.CodPgto, while the form path queries with
                // this instance's CodPgto.
                if (_manager.Payment.CodPgto == "##")
                {
                    if (string.IsNullOrWhiteSpace(CurrentParcel.Type))
                        return false;

                    // The next number is the count of stored installments of the order plus one,
                    // so it follows the database rather than the local counter.
                    string sql = $@"select coalesce(count(0), 0) + 1 
                            from loja_pedido_pgto 
                            where pedido = '{_manager.Pedido.PedNumber}' 
                                and codigo_filial_origem = '{_manager.Config.CodLoja}'";

                    ParcCount = _manager.SqlQueryUniq(sql).ToInt32(1);

                    CurrentParcel.Period = 0;
                    CurrentParcel.ChangeDate = true;

                    // Sets the value to the remaining amount when stored plus current installments
                    // do not reach the net total minus the form discount. Example: net 100, form
                    // discount 0, ParcTot 40, current 0 gives 100 against 40, so the value becomes
                    // 60 plus any ValorAcresOper.
                    if (Math.Round((_manager.Pedido.TotPed.ValorTotLiq - _manager.Pedido.TotPed.ValorDescForma), 2) != Math.Round((ParcTot + CurrentParcel.Value), 2))
                        CurrentParcel.Value = Math.Round(_manager.Pedido.TotPed.ValorTotLiq - _manager.Pedido.TotPed.ValorDescForma - ParcTot + _manager.Pedido.TotPed.ValorAcresOper, 2);
                }
                else
                {
                    // Loads the definition of installment ParcCount for the form. PARCELA is
                    // compared with the unpadded number, e.g. '2', and QTD_PARCELAS counts all
                    // definitions of the form.
                    string sql = "\r\n                        SELECT\tLP.PARCELA, \r\n                                QTD_PARCELAS = (SELECT count(*) from LOJA_FORMAS_PARCELAS where COD_FORMA_PGTO = '" + CodPgto + "'),LP.TIPO_PGTO, LP.DIAS_VENCIMENTO, TP.TIPO_A_VISTA, LF.PERMITE_ALTERAR, LP.PORCENTAGEM, LF.CREDITO, LF.DEVOLUCAO FROM  LOJA_FORMAS_PARCELAS LP JOIN LOJA_FORMAS_PGTO LF ON LP.COD_FORMA_PGTO = LF.COD_FORMA_PGTO JOIN TIPOS_PGTO TP ON TP.TIPO_PGTO = LP.TIPO_PGTO WHERE LP.COD_FORMA_PGTO = '" + CodPgto + "' AND LP.PARCELA = '" + ParcCount.ToString() + "'";

                    var tbl = _manager.SqlQuery(sql);

                    if (tbl.RecCount > 0)
                    {
                        // CurrentParcel is the same object on every call, so fields not set here,
                        // such as bank, account and title, carry over from the previous
                        // installment.
                        CurrentParcel.ParcelNum = tbl.GetColumn("Parcela");
                        CurrentParcel.Type = tbl.GetColumn("Tipo_pgto");
                        CurrentParcel.Period = Convert.ToInt16(tbl.GetColumn("Dias_vencimento"));
                        CurrentParcel.ChangeDate = Convert.ToBoolean(tbl.GetColumn("Permite_alterar"));
                        CurrentParcel.Credito = Convert.ToBoolean(tbl.GetColumn("CREDITO"));
                        CurrentParcel.Devolucao = tbl.GetColumn("DEVOLUCAO").ToInt32(0);
                        CurrentParcel.AVista = tbl.GetColumn("TIPO_A_VISTA").ToBoolean();
                        CurrentParcel.QtdParcels = tbl.GetColumn("QTD_PARCELAS").ToInt32(1);

                        // A percentage of 0 means the remainder is split evenly across the
                        // installments left; any other value takes that share of the discounted
                        // total.
                        double porcent = Convert.ToDouble(tbl.GetColumn("Porcentagem"));


                        double totPed = _manager.Pedido.TotPed.ValorTotLiq;
                        double totPedForms = ParcTot;
                        double disc = totPed * DiscountPgto / 100;

                        if (porcent == 0)
                        {
                            // Installments left, counting this one: Parcels 3 and ParcCount 2 give
                            // 2. A result of zero is replaced by 1 to avoid dividing by zero.
                            int divisor = (Parcels - (ParcCount - 1)) == 0 ? 1 : (Parcels - (ParcCount - 1));
                            // First installment, with net 300, discount 10% (disc 30), ParcTot 0
                            // and Parcels 3, gives (300 - 30) / 3 = 90.00.
                            double cal = (totPed - (disc - totPedForms)) / divisor;
                            CurrentParcel.Value = Math.Round(cal, 2, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            // Net 200, discount 10% (disc 20) and a 40% share give 180 * 40 / 100
                            // = 72.00.
                            double cal = ((totPed - disc) * porcent / 100);
                            CurrentParcel.Value = Math.Round(cal, 2, MidpointRounding.AwayFromZero);
                        }

                        // The trailing "* 100 / 100" cancels, so total is the installment value
                        // plus the discount amount, rounded to two places.
                        var total = CurrentParcel.Value + (_manager.Pedido.TotPed.ValorTotLiq * DiscountPgto / 100 * 100 / 100);

                        total = Math.Round(total, 2);

                        // For even splits and single 100% installments, this shifts the value by
                        // the difference so that value plus rounded discount equals the net total;
                        // e.g. net 100, discount 10%, share 100 gives 90 + 10 = 100 and no change.
                        if ((porcent == 0 || porcent == 100) && (_manager.Pedido.TotPed.ValorTotLiq - total != 0))
                        {
                            CurrentParcel.Value += Math.Round((_manager.Pedido.TotPed.ValorTotLiq - (CurrentParcel.Value + Math.Round(_manager.Pedido.TotPed.ValorTotLiq * DiscountPgto / 100 * 100 / 100, 2))), 2);
                        }

                        // On the last installment of a percentage form, the value is recomputed so
                        // that all installments add up to the discounted total.
                        if ((porcent != 0 && porcent != 100))
                        {
                            var sql1 = "select COUNT(*) from LOJA_FORMAS_PARCELAS where COD_FORMA_PGTO = '" + CodPgto + "'";
                            var qtd = _manager.SqlQueryUniq(sql1).ToInt32(0);

                            // Example: net 100, no discount, three 33% shares. The stored 66 plus
                            // the computed 33 make 99, so the last installment becomes 100 - 66 =
                            // 34.
                            if (qtd == ParcCount)
                            {
                                var sob = _manager.Payment.ParcTot;
                                var val = CurrentParcel.Value;

                                var parcTotal = val + sob;

                                var parcValue = _manager.Pedido.TotPed.ValorTotLiq - _manager.Pedido.TotPed.ValorTotLiq * DiscountPgto / 100 * 100 / 100;
                                parcValue = Math.Round(parcValue, 2);
                                if (parcTotal != parcValue)
                                {
                                    var sb = parcValue - sob;
                                    CurrentParcel.Value = Math.Round(sb, 2);
                                }
                            }
                        }
                    }
                    else
                        return false;
                }

                // The document number is treated as an integer and raised by one for the next
                // installment, e.g. "000123" is written back as "124" without the leading zeros.
                if (!string.IsNullOrWhiteSpace(CurrentParcel.Title))
                    CurrentParcel.Title = (CurrentParcel.Title.ToInt32(0) + 1).ToString();

                return true;
            }
            catch (Exception e)
            {
                // Every failure, including a query error, is rethrown as DataAccessLayerException
                // built from the message alone, so the original exception type is not passed on.
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Metodo que insere o pagamento do pedido da loja.
        /// </summary>
        public bool InsertParcela()
        {
            double totVenDoisVal;
            double totVenDoisDol;
            double totVenDoisValCalc;

            // The result has decimal commas replaced by dots before conversion; the same function
            // is queried again inside the INSERT to fill Cotacao.
            var verificaString = _manager.SqlQueryUniq("Select dbo.fx_cambio( 1, '" + EscapeSql(CurrentParcel.Cambio) + "', '" + DateTime.Today.ToString("yyyyMMdd") + "', null)").Replace(",", ".");
            totVenDoisValCalc = Convert.ToDouble(verificaString) / 100;


            totVenDoisVal = Convert.ToDouble(CurrentParcel.Value);

            // Double division does not throw: a rate of zero yields infinity rather than an
            // exception.
            totVenDoisDol = Convert.ToDouble(totVenDoisVal / totVenDoisValCalc);

            try
            {
                // Parcela is ParcCount padded to two digits, e.g. 3 becomes "03". Amounts use the
                // "f" format with a dot, and the due date is yyyyMMdd. The administrator code and
                // the card installment count (ParcelNum) are written only for card types,
                // otherwise null and 0. CHEQUE_CARTAO takes the parcel Key.
                string sql = "Insert into loja_pedido_pgto (Pedido, Codigo_filial_origem, Parcela, tipo_pgto, Valor,Troco, Vencimento, Banco, Agencia, conta_corrente, Numero_titulo, CMC7 , Codigo_administradora, Numero_aprovacao_cartao, Parcelas_cartao, Moeda, Cotacao, valor_moeda, CHEQUE_CARTAO)  Values (" +
                _manager.Pedido.PedNumber + ", '" + _manager.Config.CodLoja + "','" + ParcCount.ToString().PadLeft(2, '0') + "','" +
                EscapeSql(CurrentParcel.Type) + "','" + CurrentParcel.Value.ToString("f").Replace(",", ".") + "','" +
                CurrentParcel.ReturnMoney.ToString("f").Replace(",", ".") + "','" + CurrentParcel.Date.ToString("yyyyMMdd") +
                "','" + EscapeSql(CurrentParcel.Bank) + "','" + EscapeSql(CurrentParcel.Agency) + "','" + EscapeSql(CurrentParcel.Account) + "','" +
                EscapeSql(CurrentParcel.Title) + "','" + EscapeSql(CurrentParcel.CodCmc7) + "', " + (IsTypeCard ? "'" + EscapeSql(CurrentParcel.AdminCard) + "'" : "null") + " ,'" + EscapeSql(CurrentParcel.Approve) +
                "', " + (IsTypeCard ? CurrentParcel.ParcelNum.ToString() : "0") + ",'" +
                EscapeSql(CurrentParcel.Cambio) + "' ,'" + _manager.SqlQueryUniq("Select dbo.fx_cambio( 1, '" + EscapeSql(CurrentParcel.Cambio) + "', '" + DateTime.Today.ToString("yyyyMMdd") + "', null)").Replace(",", ".") + "','" +
                totVenDoisDol.ToString().Replace(",", ".") + "' ,'" + EscapeSql(CurrentParcel.Key) +
                "')";


                // Only after a row was really written: order totals are refreshed, ParcTot grows
                // by the value, the transfer date of all of the order's installments is set five
                // days back, and ParcCount moves on. Zero affected rows raise the exception below.
                if (_manager.SqlExecute(sql) > 0)
                {
                    _manager.Pedido.UpdateTotOrder(true);
                    ParcTot += CurrentParcel.Value;

                    _manager.SqlExecute("UPDATE LOJA_PEDIDO_PGTO SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " + _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + _manager.Config.CodLoja + "'");
                    ParcCount++;
                    return true;
                }
                else
                    throw new DataAccessLayerException("Parcela não foi inserida corretamente, refaça a operação ");
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }

        /// <summary>
        /// Metodo que valida se um cheque ja foi utilizado.
        /// Retorna Verdadeiro caso não exista e Falso caso já exista.
        /// </summary>
        public bool ValidTittle()
        {
            try
            {
                string sql = "Select * from loja_pedido_pgto where Numero_titulo = '" + EscapeSql(CurrentParcel.Title) + "' and Agencia = '" + EscapeSql(CurrentParcel.Agency) + "' and banco = '" + EscapeSql(CurrentParcel.Bank) + "' and conta_corrente = '" + EscapeSql(CurrentParcel.Account) + "' and Tipo_pgto in ('P','C')";
                var tbl = _manager.SqlQuery(sql);

                if (tbl.HasRows)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Metodo utilizado para limpar as parcelas do pedido.
        /// </summary>
        public void CleanPayments(string pedido = "")
        {
            try
            {
                string ped = "";
                if (string.IsNullOrWhiteSpace(pedido)) ped = _manager.Pedido.PedNumber; else ped = pedido;

                if (!string.IsNullOrEmpty(ped))
                {
                    string sql = "Delete from loja_pedido_pgto Where Pedido = " + ped + " and Codigo_filial_origem = '" + _manager.Config.CodLoja + "';" +
                        "Update loja_pedido set desconto_pgto = 0 Where Pedido = " + ped + " and Codigo_filial_origem = '" + _manager.Config.CodLoja + "'";

                    _manager.SqlExecute(sql);
                }
                CodPgto = "";
                CurrentParcel = null;
                Parcels = 0;
                ParcCount = 0;
                ParcTot = 0;
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);

            }
        }

        /// <summary>
        /// True when the current order has a processed TEF queue entry with an nsu_sitef value and
        /// no related cancellation. Because the filter keeps only rows whose NSU_CANCEL is null,
        /// any matching row yields '-1'. False is returned when there is no such row or the order
        /// has no number.
        /// </summary>
        public bool VerifyTefPayment()
        {
            if (_manager.Pedido.PedNumber != null)
            {
                string sql = string.Format(@"SELECT TOP 1 ISNULL(TC.NSU_CANCEL,'-1')
                                    FROM TEF_QUEUE TQ	
                                    LEFT JOIN TEF_CANCEL TC
	                                    ON TQ.ID = TC.TEF_RELATED
                                    WHERE TQ.PEDIDO = {0}
                                    AND TQ.PROCESSADO <> -1 
                                    and tc.NSU_CANCEL IS NULL  and nsu_sitef is not null                              
                                    ORDER BY TC.DATA DESC
                                   ", _manager.Pedido.PedNumber);

                string retorno = _manager.SqlQueryUniq(sql);

                if (retorno == "-1")
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Same reset as CleanPayments, but installments of type 'R' stay stored and only the
        /// current order is affected.
        /// </summary>
        public void CleanPaymentsOMNI()
        {
            try
            {
                var removeParcelasAVista = string.Empty;
                removeParcelasAVista = "Delete from loja_pedido_pgto Where Pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '" + _manager.Config.CodLoja + "' and TIPO_PGTO != 'R';" +
                        "Update loja_pedido set desconto_pgto = 0 Where Pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '" + _manager.Config.CodLoja + "' ";

                _manager.SqlExecute(removeParcelasAVista);

                CodPgto = "";
                CurrentParcel = null;
                Parcels = 0;
                ParcCount = 0;
                ParcTot = 0;
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);

            }
        }

        /// <summary>
        /// Metodo utilizado para limpar a parcela selecionada 
        /// </summary>
        public void CleanPayments(string parcela, decimal valor)
        {
            try
            {
                //DELETE PARCELA ESPECÍFICA E CORRIGE NUMERO DAS PARCELAS
                string sql = "Delete from loja_pedido_pgto Where Pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '" + _manager.Config.CodLoja + "' and parcela = '" + EscapeSql(parcela) + "'; " +
                    "UPDATE loja_pedido_pgto SET PARCELA = PARCELA -1 Where Pedido = '" + _manager.Pedido.PedNumber + "' and Codigo_filial_origem = '" + _manager.Config.CodLoja + "' and parcela > '" + EscapeSql(parcela) + "'; " +
                    "UPDATE loja_pedido_pgto SET PARCELA = CASE WHEN LEN(PARCELA) < 2 THEN RIGHT('00' + CONVERT(VARCHAR, PARCELA), 3) ELSE PARCELA END Where Pedido =  '" + _manager.Pedido.PedNumber + "'  and Codigo_filial_origem = '" + _manager.Config.CodLoja + "' and LEN(PARCELA) < 2;";

                _manager.SqlExecute(sql);

                sql = string.Format(@"Select case when (max(desconto) is null) 
				                                    then 0 else max(desconto) end as desconto
                                            From Loja_operacoes_tipos_pgtos 
                                         Where cod_forma_pgto = (select COD_FORMA_PGTO from LOJA_PEDIDO where PEDIDO = '{0}') and 
                                            cod_tipo_pgto in (select TIPO_PGTO from LOJA_PEDIDO_PGTO where PEDIDO = '{0}') and Operacao_venda = '{1}'"
                    , _manager.Pedido.PedNumber, _manager.Config.CodOperacao);

                double discount = Convert.ToDouble(_manager.SqlQueryUniq(sql));

                // Reloads the remaining installments from the database, after the delete above, so
                // the discount is based only on what is still stored.
                var pagamentos = _manager.Payment.GetAllByPedido(_manager.Pedido.PedNumber);

                discount = (double)GetDiscountWithParcels(pagamentos);

                // The discount is formatted with en-US culture so that its decimal separator is a
                // dot inside the SQL text.
                sql = string.Format(@"UPDATE loja_pedido SET 
                                                desconto_pgto = convert(numeric(8,2),(({0:n} * (SELECT VALOR_TOTAL FROM LOJA_PEDIDO where PEDIDO='{1}'))/ 100))
                                            WHERE pedido = {1}", discount.ToString("N", new CultureInfo("en-US")), _manager.Pedido.PedNumber);
                _manager.SqlExecute(sql);

                CodPgto = "";
                CurrentParcel = null;
                Parcels = 0;
                ParcCount = 0;
                // Example: ParcTot 150 and a removed value of 50 leave 100. A result below zero,
                // e.g. from an out-of-step total, is clamped to 0.
                ParcTot -= (double)valor;

                if (ParcTot < 0) ParcTot = 0;
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);

            }
        }

        /// <summary>
        /// Adds up, per installment, the largest positive discount percentage of its type under the
        /// configured sale operation, applied to its value and rounded per item. Example: 10% of 80
        /// is 8.00 and 5% of 20 is 1.00, so the sum is 9.00. An empty list returns 0.
        /// </summary>
        private decimal GetDiscountWithParcels(List<E.Pagamento> pagamentos)
        {
            decimal ret = default(decimal);
            string sql = string.Empty;
            foreach (var item in pagamentos)
            {
                sql = string.Format(@"select case when (max(desconto) is null) then
                                                0 else max(desconto) end as desconto
                                            from LOJA_OPERACOES_TIPOS_PGTOS 
                                                where DESCONTO > 0  and 
                                                    OPERACAO_VENDA = '{0}' and 
                                                    COD_TIPO_PGTO = '{1}'", _manager.Config.CodOperacao, item.Tipo.Codigo);
                ret += Math.Round(Convert.ToDecimal(_manager.SqlQueryUniq(sql)) / 100 * item.Valor, 2);
            }

            return ret;
        }

        /// <summary>
        /// Metodo utilizado para restaurar a forma de pagamento ja utilizada, banco de dados
        /// </summary>
        public void ReOpenPayment()
        {
            try
            {
                string sql = "Select Cod_forma_pgto, Count(*) as Parcelas, Sum(Valor) as TotParcela from Loja_pedido Join loja_pedido_pgto on Loja_pedido.pedido = Loja_pedido_pgto.pedido  and Loja_pedido_pgto.codigo_filial_origem = '" + _manager.Config.CodLoja + "' where Loja_pedido.pedido = " + _manager.Pedido.PedNumber + " and Loja_pedido.codigo_filial_origem = '" + _manager.Config.CodLoja + "' Group by Cod_forma_pgto ";
                var tbl = _manager.SqlQuery(sql);

                if (tbl.RecCount > 0)
                {
                    double totValor = Convert.ToDouble(tbl.GetColumn("TotParcela"));

                    if (totValor > 0)
                    {
                        SetParcels(tbl.GetColumn("Cod_forma_pgto"));
                        ParcTot = totValor;
                        ParcCount = Convert.ToInt16(tbl.GetColumn("Parcelas")) + 1;
                    }
                }
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException(e.Message);
            }
        }
        #region Properties
        public int ParcCount
        {
            get
            {
                return _mParcCount;
            }
            set
            {
                _mParcCount = value;
            }
        }

        public double ValorMinimo
        {
            get
            {
                return _mValorMinimo;
            }
            set
            {
                _mValorMinimo = value;
            }
        }

        public double ValorMaximo
        {
            get
            {
                return _mValorMaximo;
            }
            set
            {
                _mValorMaximo = value;
            }
        }

        /// <summary>
        /// Returned rounded to two places but stored as assigned, e.g. 1.236 reads as 1.24.
        /// </summary>
        public double DiscountPgto
        {
            get
            {
                return Math.Round(_mDiscountPgto, 2);
            }
            set
            {
                _mDiscountPgto = value;
            }
        }

        public string CodPgto
        {
            get
            {
                return _mCodPgto;
            }
            set
            {
                _mCodPgto = value;
            }
        }

        /// <summary>
        /// The sum is kept unrounded and rounded only on read, e.g. 33.333 + 33.333 is stored as
        /// 66.666 and read as 66.67.
        /// </summary>
        public double ParcTot
        {
            get
            {
                return Math.Round(_mParcTot, 2);
            }
            set
            {
                _mParcTot = value;
            }
        }

        public int Parcels
        {
            get
            {
                return _mParcels;
            }
            set
            {
                _mParcels = value;
            }
        }

        public IParcela CurrentParcel
        {
            get
            {
                return _mCurrentParcel;
            }

            set
            {
                _mCurrentParcel = value;
            }
        }

        /// <summary>
        /// Write-only; it forwards the request context to the Manager.
        /// </summary>
        public HttpContext Context
        {
            set
            {
                _manager.Context = value;
            }
        }

        /// <summary>
        /// True for types C and P, the same two codes ValidTittle searches for. Like the other type
        /// tests, it requires a non-null CurrentParcel.
        /// </summary>
        public bool IsTypeCheque
        {
            get
            {
                if (CurrentParcel.Type == "C" || CurrentParcel.Type == "P")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A substring test of the type code against the listed characters; InsertParcela uses it
        /// to decide whether the administrator code and the card installment count are written.
        /// </summary>
        public bool IsTypeCard
        {
            get
            {
                return "ABIEK¨+".Contains(CurrentParcel.Type);
            }
        }

        /// <summary>
        /// True for five type codes, among them 'R', which CleanPaymentsOMNI leaves in the
        /// database.
        /// </summary>
        public bool IsTypeVale
        {
            get
            {
                if ((CurrentParcel.Type == "V") || (CurrentParcel.Type == "X") ||
                    (CurrentParcel.Type == "J") || (CurrentParcel.Type == "R") ||
                    (CurrentParcel.Type == "F"))
                    return true;
                else
                    return false;
            }
        }

        public int Devolucao
        {
            get
            {
                return _mDevolucao;
            }
            set
            {
                _mDevolucao = value;
            }
        }

        public bool Credito
        {
            get
            {
                return _mCredito;
            }

            set
            {
                _mCredito = value;
            }
        }
        #endregion
    }
}
