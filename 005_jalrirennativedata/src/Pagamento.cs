/*
 * Reads and writes the payment installments of retail orders and sales through the Manager's SQL
 * methods, and keeps in memory the state of the installment plan being built for the manager's
 * current order. Three query properties build base SELECTs over sale or order payment tables. The
 * GetAll methods wrap those in an outer select with optional filters, and ConvertData maps each
 * resulting row into an entities.Pagamento. To build a plan, SetParcels runs first to choose the
 * payment condition and load its limits; NextParcel then computes each installment into
 * CurrentParcel, and InsertParcela stores it and advances ParcTot and ParcCount. The CleanPayments
 * methods delete stored installments and reset that state, and ReOpenPayment rebuilds it from
 * installments already stored.
 */
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using System.Collections.Generic;
using jalriren.entities;
using System.Linq;
using System;

namespace jalriren.nativedata
{
    /// <summary>
    /// Every order-bound statement filters on _manager.Pedido.PedNumber and
    /// _manager.Config.CodLoja, so an instance always works on whatever order and store the manager
    /// points to at the moment of the call.
    /// </summary>
    public class Pagamento : IPagamento
    {
        #region [ Atributos ]
        /// <summary>
        /// Supplies configuration, the current order and its totals, the logged user, and the
        /// SqlQuery, SqlQueryUniq and SqlExecute calls that every data method goes through.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// Installment being prepared. It is null after construction and after each CleanPayments,
        /// so NextParcel, InsertParcela and the IsType properties need SetParcels or ReOpenPayment
        /// to have created it first.
        /// </summary>
        private IParcela _mCurrentParcel;
        /// <summary>
        /// Payment condition code chosen in SetParcels; the value "##" sends SetParcels and
        /// NextParcel down their free-value path instead of reading predefined installment rows.
        /// </summary>
        private String _mCodPgto;
        /// <summary>
        /// Number of installments the condition defines, taken as the count of its
        /// CParcelaPagamento rows, or 1 on the "##" path.
        /// </summary>
        private Int32 _mParcels;
        /// <summary>
        /// One-based number of the next installment to compute and insert; InsertParcela writes it
        /// as Sequence and then increments it.
        /// </summary>
        private Int32 _mParcCount;
        /// <summary>
        /// Sum of the installment values already inserted; it is stored unrounded and read back
        /// rounded to two places by ParcTot.
        /// </summary>
        private Double _mParcTot;
        /// <summary>
        /// Percentage discount of the payment condition for the configured sale operation, applied
        /// to ValorTotLiq in NextParcel.
        /// </summary>
        private Double _mDiscountPgto;
        private Double _mValorMinimo;
        private Double _mValorMaximo;
        /// <summary>
        /// Devolucao, Credito, TipoCartao and UtilizaTEF are plain holders; only the "##" path of
        /// SetParcels assigns Devolucao and Credito here.
        /// </summary>
        private Int32 _mDevolucao;
        private Boolean _mCredito;
        private Int32 _mTipoCartao;
        private Boolean _mUtilizaTEF;
        #endregion

        #region [ Construtores ] 
        /// <summary>
        /// Builds a private Manager, so the instance sees only that manager's order and
        /// configuration.
        /// </summary>
        public Pagamento() : this(new Manager())
        {
        }

        /// <summary>
        /// Shares the caller's manager, so order, totals and config changes made elsewhere are
        /// visible here; CurrentParcel starts null.
        /// </summary>
        public Pagamento(Manager pManager)
        {
            _manager = pManager;
            this.CurrentParcel = null;
        }

        #endregion

        #region [ Metodos Auxiliares ]

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal in the concatenated SQL,
        /// e.g. O'Neil becomes O''Neil. Null stays null, and both string.Format and concatenation
        /// then render it as an empty string.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Lets non-string values be escaped; Convert.ToString turns a null object into an empty
        /// string before the quotes are doubled.
        /// </summary>
        private static String EscapeSql(Object value)
        {
            return EscapeSql(Convert.ToString(value));
        }

        /// <summary>
        /// Maps each row of the result into one entities.Pagamento. Columns are read by name, and
        /// DataRow's name lookup ignores case, so the lowercase aliases of the queries match names
        /// such as "PARCELA" or "Wallet". Every base query must therefore supply every alias read
        /// here, or the indexer throws. NUMERO_TITULO fills the title, cheque and card numbers
        /// alike. Confirmado and DisableParcel are always true, and DateTime.Today is passed as the
        /// fallback for the two date columns.
        /// </summary>
        List<entities.Pagamento> ConvertData(TableControl source)
        {
            var ListParcel =
                    (from item in source.DataTable.Select().ToList()
                     select new jalriren.entities.Pagamento
                     {
                         Parcela = item["PARCELA"].ToString(),
                         Tipo = new TipoPagamento()
                         {
                             Codigo = item["TIPO_PGTO"].ToString(),
                             Nome = item["DESC_TIPO_PGTO"].ToString()
                         },
                         Valor = item["VALOR"].ToDecimal(),
                         Vencimento = item["VENCIMENTO"].ToDateTime(DateTime.Today),
                         Titulo = new TituloPagamento()
                         {
                             Numero = item["NUMERO_TITULO"].ToString()
                         },
                         Cheque = new ChequePagamento()
                         {
                             Banco = item["BANCO"].ToString(),
                             Agencia = item["AGENCIA"].ToString(),
                             ContaCorrente = item["CONTA_CORRENTE"].ToString(),
                             CMC7 = item["CMC7"].ToString(),
                             Numero = item["NUMERO_TITULO"].ToString()
                         },
                         Cartao = new CartaoPagamento()
                         {
                             Administradora = new Administradora()
                             {
                                 Codigo = item["CODIGO_ADMINISTRADORA"].ToString(),
                                 Nome = item["ADMINISTRADORA"].ToString()
                             },
                             Codigo = item["NUMERO_TITULO"].ToString(),
                             Autorizacao = item["NUMERO_APROVACAO_CARTAO"].ToString(),
                             NumeroParcelas = item["PARCELAS_CARTAO"].ToInt32()
                         },
                         CarteiraDigital = new CarteiraDigital
                         {
                             IDORDER = item["IDORDER"].ToString(),
                            IDSHIPAY = item["IDSHIPAY"].ToString(),
                             Wallet = item["Wallet"].ToString()
                         },

                         ValorCancelado = item["VALOR_CANCELADO"].ToDecimal(),
                         Confirmado = true,
                         Venda = new entities.Venda
                         {
                             Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd() },
                             Ticket = item["TICKET"]?.ToString()?.TrimEnd(),
                             Emissao = item["DATA_VENDA"].ToDateTime(DateTime.Today),
                             Terminal = new entities.Terminal { Codigo = item["TERMINAL"]?.ToString()?.TrimEnd() }
                         },
                         Pedido = new entities.Pedido
                         {
                             Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL_ORIGEM"]?.ToString()?.TrimEnd() },
                             Numero = item["PEDIDO"]?.ToString()?.TrimEnd()
                         },
                         TEFID = item["TefID"].ToGuidNullable(),
                         DisableParcel = true


                     }).ToList();

            return ListParcel;
        }


        /// <summary>
        /// Base select of payments of sales in the configured store; the status is formatted in as
        /// the literal 1. The wallet columns are empty strings, and a.[VendaVarejo.ID] is kept so
        /// the exists filter in GetAllByVendaGerente can correlate on sub.[VendaVarejo.ID].
        /// </summary>
        string QueryVenda
        {
            get
            {
                // Only the store code comes from outside and is escaped; the outer filters of the
                // GetAll methods refer to the aliases defined here, such as data_venda, terminal
                // and vendedor.
                return string.Format(@"
                    select 
						codigo_filial = b.[Filial.CodigoLoja],
						ticket = b.[Codigo],
						parcela = a.[Parcela],
                          vendedorcontato = b.[vendedor.Contato.Codigo],
						tipo_pgto = a.[Tipo],
						desc_tipo_pgto = c.[Nome],
						valor = a.[Valor],
						vencimento = a.[Vencimento],
						numero_titulo = a.[Titulo.Numero],
						banco = a.[Cheque.Banco],
						agencia = a.[Cheque.Agencia],
						conta_corrente = a.[Cheque.ContaCorrente],
						moeda = '',
						valor_moeda = a.[Valor],
						codigo_administradora = a.[Cartao.BandeiraCartao.Codigo],
						administradora = a.[Cartao.BandeiraCartao.Nome],
						numero_aprovacao_cartao = a.[Cartao.Autorizacao],
						parcelas_cartao = a.[Cartao.NumeroParcelas],
						valor_cancelado = 0,
						cotacao = null,
						troco = null,
						cheque_digito = null,
						cheque_cartao = a.[Cheque.Numero],
						id_plano_financiamento = 0,
						valor_parcela_financ = 0,
						valor_tac = 0,
						cmc7 = a.[Cheque.CMC7],
						terminal = b.[Terminal.Codigo],
						periodo_fechamento = b.PeriodoFechamento,
						vendedor = b.[OperadorCaixa.Contato.Codigo],
						data_venda = b.[Emissao],
						codigo_filial_origem = b.[Filial.CodigoLoja],
						pedido = b.[PedidoVarejo.Codigo],
						data = b.[Emissao],
                        a.[VendaVarejo.ID],
						IDSHIPAY = 	'',
						IDORDER ='',
						WALLET ='',
                        
                        a.[TEF.ID] as TefID
					from [CPagamentoVendaVarejo] a (nolock)
                        join [CVendaVarejo] b (nolock) on a.[VendaVarejo.ID] = b.[ID]
						left join [CEnumTipoPagamento] c (nolock) on a.[Tipo] = c.[Codigo]
                    where a.[VendaVarejo.Filial.CodigoLoja] = '{0}'
                        and b.Status = '{1}'
                    ", EscapeSql(_manager.Config.CodLoja), 1);
            }
        }

        /// <summary>
        /// Base select of order payments in the store, taking the real wallet columns and TEF id
        /// from the order payment rows.
        /// </summary>
        string QueryPedido
        {
            get
            {
                string CodLoja = "";
                // Without an HTTP session, the store is read from the POS.Filial.Codigo parameter
                // through a new Config. When that parameter is missing, ?.ValorAtual gives null
                // and the store filter compares against an empty string.
                if (_manager.Context.Session == null)
                {
                    Config config = new Config();
                    CodLoja = config.GetParametro("POS.Filial.Codigo")?.ValorAtual;
                }
                else
                    CodLoja = _manager.Config.CodLoja;

                // A payment row is kept when its value is non-zero, or when it is zero and has no
                // TEF id. Orders are limited to the three PedidoStatus values, which are formatted
                // in as their integer codes.
                return string.Format(@"
                    select 
						codigo_filial = b.[Filial.CodigoLoja],
						ticket = b.[VendaVarejo.Codigo],
                        vendedorcontato = b.[vendedor.Contato.Codigo],
						parcela = a.[Parcela],
						IDSHIPAY = 	a.[Carteira.Pay.Id],
						IDORDER =a.[Carteira.Pay.PayOrder],
						WALLET =a.[Carteira.Pay.CarteiraDigital],
						tipo_pgto = a.[Tipo],
						desc_tipo_pgto = c.[Nome],
						valor = a.[Valor],
						vencimento = a.[Vencimento],
						numero_titulo = a.[Titulo.Numero],
						banco = a.[Cheque.Banco],
						agencia = a.[Cheque.Agencia],
						conta_corrente = a.[Cheque.ContaCorrente],
						moeda = '',
						valor_moeda = a.[Valor],
						codigo_administradora = a.[Cartao.BandeiraCartao.Codigo],
						administradora = a.[Cartao.BandeiraCartao.Nome],
						numero_aprovacao_cartao = a.[Cartao.Autorizacao],
						parcelas_cartao = a.[Cartao.NumeroParcelas],
						valor_cancelado = 0,
						cotacao = null,
						troco = null,
						cheque_digito = null,
						cheque_cartao = a.[Cheque.Numero],
						id_plano_financiamento = 0,
						valor_parcela_financ = 0,
						valor_tac = 0,
						cmc7 = a.[Cheque.CMC7],
						terminal = b.[Terminal.Codigo],
						periodo_fechamento = b.PeriodoFechamento,
						vendedor = b.[OperadorCaixa.Contato.Codigo],
						data_venda = b.[Emissao],
						codigo_filial_origem = b.[Filial.CodigoLoja],
						pedido = b.[Codigo],
						data = b.[Emissao],
                       TefID = a.[tef.id]
					from [CPagamentoPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                        left join [CEnumTipoPagamento] c (nolock) on a.[Tipo] = c.[Codigo]
                    where b.[Filial.CodigoLoja] = '{0}' and ((a.valor = 0 and [TEF.ID] is null ) or a.valor != 0)
                        and b.Status in ('{1}', '{2}', '{3}')
                    ", EscapeSql(CodLoja)
                     , (int)PedidoStatus.VPAberto
                     , (int)PedidoStatus.VPPago
                     , (int)PedidoStatus.VEFinalizada);
            }
        }

        /// <summary>
        /// Order payment select for orders not yet tied to a sale, meaning VendaVarejo.ID is null.
        /// Unlike QueryPedido, zero-value payments are not removed and TefID is always null. Its
        /// columns appear in the same order as QueryVenda's, which the union all in
        /// GetAllByVendaGerente needs because union matches columns by position.
        /// </summary>
        string QueryPedidoGerente
        {
            get
            {
                return string.Format(@"
                    select 
						codigo_filial = b.[Filial.CodigoLoja],
						ticket = b.[VendaVarejo.Codigo],
						parcela = a.[Parcela],
                        vendedorcontato = b.[vendedor.Contato.Codigo],
						tipo_pgto = a.[Tipo],
						desc_tipo_pgto = c.[Nome],
						valor = a.[Valor],
						vencimento = a.[Vencimento],
						numero_titulo = a.[Titulo.Numero],
						banco = a.[Cheque.Banco],
						agencia = a.[Cheque.Agencia],
						conta_corrente = a.[Cheque.ContaCorrente],
						moeda = '',
						valor_moeda = a.[Valor],
						codigo_administradora = a.[Cartao.BandeiraCartao.Codigo],
						administradora = a.[Cartao.BandeiraCartao.Nome],
						numero_aprovacao_cartao = a.[Cartao.Autorizacao],
						parcelas_cartao = a.[Cartao.NumeroParcelas],
						valor_cancelado = 0,
						cotacao = null,
						troco = null,
						cheque_digito = null,
						cheque_cartao = a.[Cheque.Numero],
						id_plano_financiamento = 0,
						valor_parcela_financ = 0,
						valor_tac = 0,
						cmc7 = a.[Cheque.CMC7],
						terminal = b.[Terminal.Codigo],
						periodo_fechamento = b.PeriodoFechamento,
						vendedor = b.[OperadorCaixa.Contato.Codigo],
						data_venda = b.[Emissao],
						codigo_filial_origem = b.[Filial.CodigoLoja],
						pedido = b.[Codigo],
						data = b.[Emissao],
                        b.[VendaVarejo.ID],
                        IDSHIPAY = 	'',
						IDORDER ='',
						WALLET ='',
                        null as TefID
					    from [CPagamentoPedidoVarejo] a (nolock)
                            join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                            left join [CEnumTipoPagamento] c (nolock) on a.[Tipo] = c.[Codigo]
                        where b.[Filial.CodigoLoja] = '{0}'
                            and b.[VendaVarejo.ID] is null
                            and b.Status in ('{1}', '{2}', '{3}')
                    ", EscapeSql(_manager.Config.CodLoja)
                     , (int)PedidoStatus.VPAberto
                     , (int)PedidoStatus.VPPago
                     , (int)PedidoStatus.VEFinalizada);
            }
        }

        #endregion

        /// <summary>
        /// Filters QueryPedido on the pedido alias, which is the order code b.[Codigo], within the
        /// store QueryPedido resolves.
        /// </summary>
        public List<entities.Pagamento> GetAllByPedido(String pedido)
        {
            var query = "select * from (" + this.QueryPedido + ") as sub where pedido = '" + EscapeSql(pedido) + "'";

            var list = ConvertData(_manager.SqlQuery(query));

            return list;
        }

        /// <summary>
        /// Each filter is appended with a leading " and ", and Substring(5) strips that prefix from
        /// the first one. For example, only codigoVendedor "12" gives " and vendedor = '12'", which
        /// becomes "vendedor = '12'". With no filters the base query runs unwrapped. Dates compare
        /// against data, the order emission, and vendedor here is the cashier operator column.
        /// </summary>
        public List<entities.Pagamento> GetAllByPedido(DateTime? emissaoDe, DateTime? emissaoAte, String codigoVendedor)
        {
            var query = this.QueryPedido;

            var where = string.Empty;
            if (emissaoDe.HasValue)
                where += " and data >= '" + emissaoDe.Value.ToSqlString() + "'";

            if (emissaoAte.HasValue)
                where += " and data <= '" + emissaoAte.Value.ToSqlString() + "'";

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += " and vendedor = '" + EscapeSql(codigoVendedor) + "'";

            if (!string.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5);

            var list = ConvertData(_manager.SqlQuery(query));

            return list;
        }

        /// <summary>
        /// Same filter building over QueryPedidoGerente; the seller filter uses vendedorcontato,
        /// the order's seller contact, rather than the cashier column.
        /// </summary>
        public List<entities.Pagamento> GetAllByPedido(DateTime? emissaoDe, DateTime? emissaoAte, String codigoTerminal, String codigoVendedor, String periodo)
        {
            var query = this.QueryPedidoGerente;

            var where = string.Empty;
            if (emissaoDe.HasValue)
                where += " and data >= '" + emissaoDe.Value.ToSqlString() + "'";

            if (emissaoAte.HasValue)
                where += " and data <= '" + emissaoAte.Value.ToSqlString() + "'";

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                where += " and terminal = '" + EscapeSql(codigoTerminal) + "'";

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += " and vendedorcontato = '" + EscapeSql(codigoVendedor) + "'";

            if (!string.IsNullOrWhiteSpace(periodo))
                where += " and periodo_fechamento = '" + EscapeSql(periodo) + "'";

            if (!string.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + where.Substring(5);

            var list = ConvertData(_manager.SqlQuery(query));

            return list;
        }

        /// <summary>
        /// Matches one sale by ticket and exact emission value; data_venda is compared for equality
        /// with the ToSqlString text of emissao.
        /// </summary>
        public List<entities.Pagamento> GetAllByVenda(String ticket, DateTime emissao)
        {
            var query = "select * from (" + this.QueryVenda + ") as sub where ticket = '" + EscapeSql(ticket) + "' and data_venda = '" + emissao.ToSqlString() + "'";

            var list = ConvertData(_manager.SqlQuery(query));

            return list;
        }

        /// <summary>
        /// Date bounds apply to data_venda and are inclusive at both ends; when no filter is given,
        /// the unfiltered QueryVenda for the store runs.
        /// </summary>
        public List<entities.Pagamento> GetAllByVenda(DateTime? emissaoDe, DateTime? emissaoAte, String codigoTerminal, String periodo, String codigoVendedor)
        {
            var query = this.QueryVenda;

            var where = string.Empty;
            if (emissaoDe.HasValue)
                where += " and data_venda >= '" + emissaoDe.Value.ToSqlString() + "'";

            if (emissaoAte.HasValue)
                where += " and data_venda <= '" + emissaoAte.Value.ToSqlString() + "'";

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                where += " and terminal = '" + EscapeSql(codigoTerminal) + "'";

            if (!string.IsNullOrWhiteSpace(periodo))
                where += " and periodo_fechamento = '" + EscapeSql(periodo) + "'";

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += " and vendedor = '" + EscapeSql(codigoVendedor) + "'";

            if (!string.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") as sub where " + (where = where.Substring(5));

            var list = ConvertData(_manager.SqlQuery(query));

            return list;
        }

        /// <summary>
        /// Returns sale payments and not-yet-sold order payments in one result through union all,
        /// so the rows are not de-duplicated and one SqlQuery call covers both.
        /// </summary>
        public List<entities.Pagamento> GetAllByVendaGerente(DateTime? emissaoDe, DateTime? emissaoAte, String codigoTerminal, String periodo, String codigoVendedor)
        {
            var queryVenda = this.QueryVenda;
            
            // whereVenda starts with a base condition, so it is never empty and its appended " and
            // " clauses need no trimming, unlike wherePed. The base condition drops only rows
            // whose tipo_pgto is 99 with a value that is not positive.
            var whereVenda = "(tipo_pgto != 99 or valor > 0)";
            // When sales are bound to sellers and the user is not a manager, only sales whose
            // cashier is the logged user, or that hold at least one item sold by that user, are
            // returned.
            if (_manager.Config.VendedorVenda && !_manager.IsGerente)
                whereVenda += $" and ((vendedor = '{EscapeSql(_manager.UsuarioLogadoId)}') or exists(select null from [CItemVendaVarejo] s0 (nolock) where s0.[VendaVarejo.ID] = sub.[VendaVarejo.ID] and s0.[Vendedor.Contato.Codigo] = '{EscapeSql(_manager.UsuarioLogadoId)}'))";

            if (emissaoDe.HasValue)
                whereVenda += " and data_venda >= '" + emissaoDe.Value.ToSqlString() + "'";

            if (emissaoAte.HasValue)
                whereVenda += " and data_venda <= '" + emissaoAte.Value.ToSqlString() + "'";

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                whereVenda += " and terminal = '" + EscapeSql(codigoTerminal) + "'";

            if (!string.IsNullOrWhiteSpace(periodo))
                whereVenda += " and periodo_fechamento = '" + EscapeSql(periodo) + "'";

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                whereVenda += " and vendedor = '" + EscapeSql(codigoVendedor) + "'";

            // The sale part is always wrapped, so its filters apply before the union.
            queryVenda = "select * from (" + queryVenda + ") as sub where " + whereVenda;

            queryVenda += "union all ";

            // The order part applies the same filters, but its seller filter uses vendedorcontato,
            // and with no filters it is appended as the bare QueryPedidoGerente.
            var queryPed = this.QueryPedidoGerente;

            var wherePed = string.Empty;
            if (emissaoDe.HasValue)
                wherePed += " and data >= '" + emissaoDe.Value.ToSqlString() + "'";

            if (emissaoAte.HasValue)
                wherePed += " and data <= '" + emissaoAte.Value.ToSqlString() + "'";

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                wherePed += " and terminal = '" + EscapeSql(codigoTerminal) + "'";

            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                wherePed += " and vendedorcontato = '" + EscapeSql(codigoVendedor) + "'";

            if (!string.IsNullOrWhiteSpace(periodo))
                wherePed += " and periodo_fechamento = '" + EscapeSql(periodo) + "'";

            if (!string.IsNullOrWhiteSpace(wherePed))
                queryPed = "select * from (" + queryPed + ") as sub where " + wherePed.Substring(5);

            queryVenda += queryPed;

            var list = ConvertData(_manager.SqlQuery(queryVenda));

            return list;
        }

        /// <summary>
        /// Lists every payment method with its type code and name; Active is always 1, and InCash
        /// is 1 exactly when TermInDays is 0. The SQL has no placeholders, so string.Format returns
        /// it unchanged.
        /// </summary>
        public TableControl GetAllTipoPagamento()
        {
            var table = new TableControl();

            string sql =
                         string.Format(@"select 
											TypeCode, a1.Name, Active = 1, case when TermInDays = 0 then 1 else 0 end as InCash
											from PaymentMethod a
											join object a1 on a1.id = a.id");

           table = _manager.SqlQuery(sql);
           return table;
        }

        /// <summary>
        /// Same projection as GetAllTipoPagamento, limited to the method whose object code equals
        /// the escaped argument.
        /// </summary>
        public TableControl GetTipoPagamento(string code)
        {
            var table = new TableControl();

            string sql =
                         string.Format(@"select 
											TypeCode, a1.Name, Active = 1, case when TermInDays = 0 then 1 else 0 end as InCash
											from PaymentMethod a
											join object a1 on a1.id = a.id
                                            where a1.code = '{0}'
                                        ",EscapeSql(code));
            table = _manager.SqlQuery(sql);
            return table;
        }

        public void SetParcels(String pCodPgto)
        {
            // Free-value path: one installment numbered 1, no discount, and limits from the
            // condition's installment rows; NextParcel later sizes the value from the order total.
            if (pCodPgto == "##")
            {
                this.CurrentParcel = new Parcela();
                this.CodPgto = pCodPgto;
                this.Parcels = 1;
                this.ParcCount = 1;
                this.DiscountPgto = 0;

                String query =
                    $@"
                    declare @id uniqueidentifier

                    select top 1 @id = a.[ID]
                        from [CCondicaoPagamento] a (nolock)
					    where a.[Codigo] = '{EscapeSql(this.CodPgto)}'

					update a set 
                        paymenttermid = @id 
                        from retailorder a 
					        join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID] 
                        where b.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                            and b.[Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
                        ";

                _manager.SqlExecute(query);


                query =
                    $@"
                    select ValorMinimo = min(a.ValorMinimo), ValorMaximo = max(a.ValorMaximo)
						from [CParcelaPagamento] a (nolock)
						where a.[CondicaoPagamento.Codigo] = '{EscapeSql(pCodPgto)}' ";

                var table = _manager.SqlQuery(query);
                if (table.RecCount > 0)
                {
                    this.ValorMaximo = table.GetColumn("ValorMaximo").ToDouble();
                    this.ValorMinimo = table.GetColumn("ValorMinimo").ToDouble();
                    this.Credito = false;
                    this.Devolucao = 0;
                }
            }
            else
            {
                // Counts the condition's installment rows and takes their value limits in one
                // aggregate query; the plan state is set only when a row comes back.
                String sql =
                    $@"
                    select 
	                    [NumeroParcelas] = count(0), 
                        [PermiteAlterar] = 0,
	                    [ValorMinimo] = min([ValorMinimo]), 
                        [ValorMaximo] = max([ValorMaximo])
	                    from [CParcelaPagamento] (nolock)
	                    where [CondicaoPagamento.Codigo] = '{EscapeSql(pCodPgto)}'
                    ";

                try
                {
                    var table = _manager.SqlQuery(sql);
                    if (table.RecCount > 0)
                    {
                        sql =
                            $@"
                            declare @id uniqueidentifier

                            select top 1 @id = a.[ID] 
                                from [CCondicaoPagamento] a (nolock)
							    where a.[Codigo] = '{EscapeSql(pCodPgto)}'
							
                            update a set 
                                paymenttermid = @id 
                                from [RetailOrder] a 
							        join [CPedidoVarejo] b on a.[ID] = b.[ID]
                                where b.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                                    and b.[Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
                                ";

                        _manager.SqlExecute(sql);

                        this.CurrentParcel = new Parcela();
                        this.CodPgto = pCodPgto;
                        this.Parcels = Convert.ToInt16(table.GetColumn("NumeroParcelas"));
                        this.ParcCount = 1;
                        this.ValorMaximo = table.GetColumn("ValorMaximo").ToDouble();
                        this.ValorMinimo = table.GetColumn("ValorMinimo").ToDouble();
                    }

                    // Reads the discount percentage allowed for this condition under the
                    // configured sale operation; it is read on every call of this path, even when
                    // the aggregate returned no row.
                    sql =
                        $@"
                        select b.PercentualDesconto
                            from [CCondicaoPagamento] a (nolock)
                            join [COperacaoVendaCondicaoPagamentoPermitida] b (nolock) on a.[ID] = b.[CondicaoPagamento.ID]
                            where a.[Codigo] = '{EscapeSql(pCodPgto)}'
	                            and b.[OperacaoVenda.Codigo] = '{EscapeSql(_manager.Config.CodOperacao)}'
                            ";                 

                    this.DiscountPgto = Convert.ToDouble(_manager.SqlQueryUniq(sql));
                }
                catch (Exception ex)
                {
                    throw new DataAccessLayerException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Computes CurrentParcel for installment ParcCount and returns false when nothing can be
        /// computed. The order totals are recomputed first, so ValorTotLiq and ValorDescForma
        /// reflect the latest order state. The path is chosen through _manager.Payment.CodPgto, not
        /// this instance's field.
        /// </summary>
        public Boolean NextParcel()
        {
            try
            {
                _manager.Pedido.TotPed.SetTotPed();

                if (_manager.Payment.CodPgto == "##")
                {
                    // On the free-value path the caller must have set the installment type;
                    // without one, no value is computed.
                    if (string.IsNullOrWhiteSpace(this.CurrentParcel.Type))
                        return false;

                    // The installment number becomes the count of payments already stored for the
                    // order plus one, e.g. two stored rows give 3.
                    String sql =
							$@"select coalesce(count(0), 0) + 1 
								from [CPagamentoPedidoVarejo] a (nolock)
								where a.[PedidoVarejo.Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}' 
								    and a.[PedidoVarejo.Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
								";

						this.ParcCount = _manager.SqlQueryUniq(sql).ToInt32(1);
						this.CurrentParcel.Period = 0;
						this.CurrentParcel.ChangeDate = true;

                    // Forces the installment to cover the whole remainder whenever the rounded sum
                    // differs. For example, net 100, form discount 0, ParcTot 30 and a typed value
                    // of 50 give 100 against 80, so the value becomes 70.
                    if (Math.Round((_manager.Pedido.TotPed.ValorTotLiq - _manager.Pedido.TotPed.ValorDescForma), 2) != Math.Round((this.ParcTot + this.CurrentParcel.Value), 2))
                        this.CurrentParcel.Value = Math.Round((_manager.Pedido.TotPed.ValorTotLiq - _manager.Pedido.TotPed.ValorDescForma - this.ParcTot), 2);
                }
                else
                {
                    // Predefined path: reads the condition row whose Codigo equals the current
                    // installment number; when no row exists, for example past the last
                    // installment, the method returns false.
                    var sql =
						$@"
                        select
							[CondicaoPagamento.Codigo], 
                            [Codigo], 
							[TipoPagamento], 
							[PrazoEmDias], 
							[PermiteAlterar] = 0, 
							[Percentual]
							from [CParcelaPagamento] a (nolock)
							where a.[CondicaoPagamento.Codigo] = '{EscapeSql(this.CodPgto)}'
                                and a.[Codigo] = '{this.ParcCount}'
                            ";

                    var table = _manager.SqlQuery(sql);

                    if (table.RecCount > 0)
                    {
                        this.CurrentParcel.ParcelNum = this.ParcCount.ToString();
                        this.CurrentParcel.Type = table.GetColumn("TipoPagamento").ToString();
                        this.CurrentParcel.Period = table.GetColumn("PrazoEmDias").ToInt32();
                        Double perceClean = table.GetColumn("Percentual").ToDouble();
                        if (perceClean == 0)
                        {
                            // The remaining installment count is Parcels minus those already
                            // taken, with 1 used when that reaches zero to avoid dividing by zero.
                            var par = this.Parcels - (this.ParcCount - 1) == 0 ? 1 : this.Parcels - (this.ParcCount - 1);
                            Double clean = (_manager.Pedido.TotPed.ValorTotLiq - this.ParcTot - (_manager.Pedido.TotPed.ValorTotLiq * this.DiscountPgto) / 100) / par;
                            this.CurrentParcel.Value = Math.Round(clean, 2);
                        }
                        else
                        {
                            // A percentage row takes its share of the discounted net total. For
                            // example, net 200, discount 10 and percentage 50 give (200 - 20) * 50
                            // / 100 = 90.
                            this.CurrentParcel.Value = Math.Round((((_manager.Pedido.TotPed.ValorTotLiq - (_manager.Pedido.TotPed.ValorTotLiq * this.DiscountPgto) / 100) * perceClean) / 100), 2);
                        }

                            if ((perceClean == 0) && (_manager.Pedido.TotPed.ValorTotLiq - (this.CurrentParcel.Value + Math.Round((((_manager.Pedido.TotPed.ValorTotLiq * this.DiscountPgto) / 100) * perceClean) / 100, 2)) != 0))
                        {
                            this.CurrentParcel.Value = this.CurrentParcel.Value + (_manager.Pedido.TotPed.ValorTotLiq - (this.CurrentParcel.Value + Math.Round((((_manager.Pedido.TotPed.ValorTotLiq * this.DiscountPgto) / 100) * perceClean) / 100, 2)));
                        }

                        // Only on the last installment of a percentage plan is the value adjusted
                        // by the remaining difference. That adjustment reads the running total
                        // through _manager.Payment.ParcTot.
                        if (perceClean != 0)
                        {
                            sql =
                                $@"
                                select count(0) 
                                    from [CParcelaPagamento] a (nolock) 
                                    where [CondicaoPagamento.Codigo] = '{EscapeSql(this.CodPgto)}'";

                            var numeroParcelas = _manager.SqlQueryUniq(sql).ToInt32();

                            if (numeroParcelas == this.ParcCount)
                            {
                                Double parcelas = _manager.Payment.ParcTot;

                                if (((_manager.Pedido.TotPed.ValorTotLiq - (this.CurrentParcel.Value + parcelas + Math.Round((((_manager.Pedido.TotPed.ValorTotLiq * this.DiscountPgto) / 100) * perceClean) / 100, 2))) != 0))
                                {
                                    this.CurrentParcel.Value = this.CurrentParcel.Value + (_manager.Pedido.TotPed.ValorTotLiq - (this.CurrentParcel.Value + parcelas + Math.Round((((_manager.Pedido.TotPed.ValorTotLiq * this.DiscountPgto) / 100) * perceClean) / 100, 2)));
                                }
                            }
                        }
                    }
                    else
                        return false;
                }

                // A numeric title such as 1005 becomes 1006, so consecutive installments carry
                // successive numbers; 0 is passed as the fallback for text that does not convert.
                if (!string.IsNullOrWhiteSpace(this.CurrentParcel.Title))
                    this.CurrentParcel.Title = (this.CurrentParcel.Title.ToInt32(0) + 1).ToString();

                return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Stores CurrentParcel as a RetailOrderPayment row for the current order with a fresh ID,
        /// after looking up the order GUID and the card brand ID by their codes. ParcTot and
        /// ParcCount advance only after SqlExecute reports a positive result, so a failed insert
        /// leaves the plan state as it was. The exception thrown for a non-positive result is
        /// caught and wrapped again with the same message.
        /// </summary>
        public Boolean InsertParcela()
        {
            Double valorParcel = Convert.ToDouble(this.CurrentParcel.Value);

            try
            {
                var pedGuid = _manager.SqlQueryUniq(
                                $@"select top 1 [ID] 
                                    from [CPedidoVarejo] (nolock) 
                                    where [Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}' 
                                        and [Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'").ToGuid();

                var cardId = _manager.SqlQueryUniq(
                        $@"select top 1 [ID] 
                            from [CBandeiraCartao] (nolock) 
                            where [Codigo] = '{EscapeSql(this.CurrentParcel.AdminCard)}'");

                DataQuery data = new DataQuery("RetailOrderPayment");
                data.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid(), true));
                data.AddColumnItem(new PairColumnValue("RetailOrderID", pedGuid));
                data.AddColumnItem(new PairColumnValue("TypeCode", CurrentParcel.Type.ToInt32(0)));
                data.AddColumnItem(new PairColumnValue("Amount", this.CurrentParcel?.Value.ToSqlString()));
                data.AddColumnItem(new PairColumnValue("Installment", CurrentParcel.ParcelNum.ToInt32(0)));
                data.AddColumnItem(new PairColumnValue("DueDate", this.CurrentParcel.Date.ToSqlString()));
                data.AddColumnItem(new PairColumnValue("Number", this.CurrentParcel.Title ?? string.Empty));
                data.AddColumnItem(new PairColumnValue("AgencyCode", this.CurrentParcel.Agency ?? string.Empty));
                data.AddColumnItem(new PairColumnValue("BankCode", this.CurrentParcel.Bank ?? string.Empty));
                data.AddColumnItem(new PairColumnValue("BankAccountCode", this.CurrentParcel.Account ?? string.Empty));
                data.AddColumnItem(new PairColumnValue("AuthorizationNumber", this.CurrentParcel.Approve ?? string.Empty));
                data.AddColumnItem(new PairColumnValue("CardBrandID", cardId));
                // Sequence receives ParcCount before it is incremented, so the first inserted
                // installment gets the number SetParcels or NextParcel assigned.
                data.AddColumnItem(new PairColumnValue("Sequence", this.ParcCount));
                data.AddWhereItem(new PairColumnValue("ID", Guid.NewGuid()), Conditional.AND);

                if (_manager.SqlExecute(data.InsertString()) > 0)
                {
                    _manager.Pedido.UpdateTotOrder(true);
                    this.ParcTot += this.CurrentParcel.Value;                    
                    this.ParcCount++;
                    return true;
                }
                else
                    throw new DataAccessLayerException("Parcela não foi inserida corretamente, refaça a operação ");

            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when an order payment of either cheque type already has the same number,
        /// agency, bank and account. The check spans all orders and stores, because no store or
        /// order filter is applied.
        /// </summary>
        public Boolean ValidTittle()
        {
            try
            {
                String query = "select count(0) " +
                                 "from [CPagamentoPedidoVarejo] a (nolock) " +
                                 "where [Cheque.Numero] = '" + EscapeSql(this.CurrentParcel.Title) + "' " +
                                 "    and [Cheque.Agencia] = '" + EscapeSql(this.CurrentParcel.Agency) + "' " +
                                 "    and [Cheque.Banco] = '" + EscapeSql(this.CurrentParcel.Bank) + "' " +
                                 "    and [Cheque.ContaCorrente] = '" + EscapeSql(this.CurrentParcel.Account) + "'" +
                                 "    and [Tipo] in  ('1', '2') /*Cheque à vista,Cheque pré-datado*/" +
                                 "";

                return _manager.SqlQueryUniq(query).ToInt32() > 0;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Removes every payment of the given order in the configured store and resets the plan
        /// state. In a T-SQL UPDATE, every SET expression reads the old row values, so Total gets
        /// back the old PaymentTermDiscount even though the same statement sets that column to 0.
        /// With the default argument, the filters compare against an empty order code.
        /// </summary>
        public void CleanPayments(String pagamento = "")
        {
            String query =
                $@"
                delete a 
                    from [RetailOrderPayment] a
                        join [CPagamentoPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                    where b.[PedidoVarejo.Codigo] = '{EscapeSql(pagamento)}'
                        and b.[PedidoVarejo.Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'

                update a set
                    PaymentTermDiscount = 0,
                    PaidAmount = 0,
                    Total = Total + PaymentTermDiscount
                    from  [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                    where b.[Codigo] = '{EscapeSql(pagamento)}'
                        and b.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                    ";

            _manager.SqlExecute(query);

            this.CodPgto = "";
            this.CurrentParcel = null;
            this.Parcels = 0;
            this.ParcCount = 0;
            this.ParcTot = 0;
        }

        /// <summary>
        /// Deletes one installment of the current order, shifts Installment down by one on the
        /// installments after it, and lowers PaidAmount by valor. Unlike the other cleanups it
        /// lowers ParcTot by valor instead of zeroing it. CurrentParcel still becomes null, so
        /// SetParcels or ReOpenPayment must run before NextParcel.
        /// </summary>
        public void CleanPayments(String parcela, decimal valor)
        {
            try
            {
                String query =
                   $@"
                    delete a 
                        from [RetailOrderPayment] a
                            join [CPagamentoPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                        where b.[PedidoVarejo.Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
                            and b.[PedidoVarejo.Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                            and b.[Parcela] = '{EscapeSql(parcela)}'

                    update a set
                        Installment = Installment - 1
                        from  [RetailOrderPayment] a
                            join [CPagamentoPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                        where b.[PedidoVarejo.Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
                            and b.[PedidoVarejo.Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                            and b.[Parcela] > '{EscapeSql(parcela)}'

                    update a
                        set a.PaidAmount = (a.PaidAmount - {valor.ToSqlString()})
                    from [RetailOrder] a
	                    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                    where b.Codigo = '{EscapeSql(_manager.Pedido.PedNumber)}' 
                        and b.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'";

                _manager.SqlExecute(query);

                this.CodPgto = "";
                this.CurrentParcel = null;
                this.Parcels = 0;
                this.ParcCount = 0;
                this.ParcTot -= (double)valor;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Deletes only the current order's payments of type 6 and zeroes PaymentTermDiscount. It
        /// then resets all plan state, ParcTot included, whether or not other payments remain
        /// stored.
        /// </summary>
        public void CleanPaymentsOMNI()
        {
            try
            {
                String tipoPag = "6";

                String query =
                    $@"
                    delete a 
                        from [RetailOrderPayment] a
                            join [CPagamentoPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                        where b.[PedidoVarejo.Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
                            and b.[PedidoVarejo.Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                            and b.[Tipo] = '{tipoPag}'

                    update a set
                        PaymentTermDiscount = 0
                        from  [RetailOrder] a
                            join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                        where b.[Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}'
                            and b.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                        ";

                _manager.SqlExecute(query);

                this.CodPgto = "";
                this.CurrentParcel = null;
                this.Parcels = 0;
                this.ParcCount = 0;
                this.ParcTot = 0;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }


        /// <summary>
        /// Rebuilds the plan state from the current order's stored payments, grouped by its payment
        /// term code; the inner joins return rows only when the order has a term and at least one
        /// payment. SetParcels must run before the two overrides, because it sets ParcCount to 1.
        /// For example, two stored installments totaling 150 give ParcTot 150 and ParcCount 3.
        /// SetParcels also writes the same term back to the order and reloads the limits.
        /// </summary>
        public void ReOpenPayment()
        {
            try
            {
                String query = $@"select b1.code as cod_forma_pgto, count(0) as Parcelas, sum(c.amount) as TotParcela 
												from retailorder a 
												join object a1 on a1.id = a.id
												join PaymentTerm b on b.id = a.PaymentTermID
												join object b1 on b1.id = b.id
												join retailorderpayment c on c.RetailOrderID = a.id
												join BusinessUnit d on d.id = a.businessunitid
												join object d1 on d1.id = d.id
												where d1.code = '{EscapeSql(_manager.Config.CodLoja)}' and a1.code = '{EscapeSql(_manager.Pedido.PedNumber)}'
												group by b1.code
												";

                var table = _manager.SqlQuery(query);

                if (table.RecCount > 0)
                {
                    var totParcel = Convert.ToDouble(table.GetColumn("TotParcela"));

                    if (totParcel > 0)
                    {
                        this.SetParcels(table.GetColumn("Cod_forma_pgto"));
                        this.ParcTot = totParcel;
                        this.ParcCount = Convert.ToInt16(table.GetColumn("Parcelas")) + 1;

                    }
                }
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }


        #region [ Properties ]
        public int ParcCount
        {
            get { return this._mParcCount; }
            set { this._mParcCount = value; }
        }

        public double ValorMinimo
        {
            get { return this._mValorMinimo; }
            set { this._mValorMinimo = value; }
        }

        public double ValorMaximo
        {
            get { return this._mValorMaximo; }
            set { this._mValorMaximo = value; }
        }

        /// <summary>
        /// The discount is stored as given and read rounded to two places.
        /// </summary>
        public double DiscountPgto
        {
            get { return Math.Round(this._mDiscountPgto, 2); }
            set { this._mDiscountPgto = value; }
        }

        public string CodPgto
        {
            get { return this._mCodPgto; }
            set { this._mCodPgto = value; }
        }

        /// <summary>
        /// Because the getter rounds, ParcTot += x reads the rounded total, adds x and stores the
        /// unrounded sum.
        /// </summary>
        public double ParcTot
        {
            get { return Math.Round(this._mParcTot, 2); }
            set { this._mParcTot = value; }
        }

        public int Parcels
        {
            get { return this._mParcels; }
            set { this._mParcels = value; }
        }

        public IParcela CurrentParcel
        {
            get { return this._mCurrentParcel; }
            set { this._mCurrentParcel = value; }
        }

        /// <summary>
        /// Write-only; it forwards the context to the manager, whose Session QueryPedido checks to
        /// choose where the store code comes from.
        /// </summary>
        public HttpContext Context
        {
            set { this._manager.Context = value; }
        }

        /// <summary>
        /// These type checks read CurrentParcel.Type directly, so they throw NullReferenceException
        /// while CurrentParcel is null.
        /// </summary>
        public Boolean IsTypeCheque
        {
            get
            {
                if (this.CurrentParcel.Type == "C" || this.CurrentParcel.Type == "P")
                    return true;
                else
                    return false;
            }
        }

        public Boolean IsTypeCard
        {
            get
            {
                if (this.CurrentParcel.Type == "A" || this.CurrentParcel.Type == "B" || this.CurrentParcel.Type == "E")
                    return true;
                else
                    return false;
            }
        }

        public Boolean IsTypeVale
        {
            get
            {
                if (this.CurrentParcel.Type == "V" || this.CurrentParcel.Type == "X" || this.CurrentParcel.Type == "J" || this.CurrentParcel.Type == "R" || this.CurrentParcel.Type == "F")
                    return true;
                else
                    return false;
            }
        }
        public int Devolucao
        {
            get { return this._mDevolucao; }
            set { this._mDevolucao = value; }
        }

        public Boolean UtilizaTEF
        {
            get { return this._mUtilizaTEF; }
            set { this._mUtilizaTEF = value; }
        }

        public int TipoCartao
        {
            get { return this._mTipoCartao; }
            set { this._mTipoCartao = value; }
        }

        public Boolean Credito
        {
            get { return this._mCredito; }
            set { this._mCredito = value; }
        }

        /// <summary>
        /// True when the TEF queue of the configured store holds at least one unprocessed entry
        /// (Processado = 0) for the current order.
        /// </summary>
        public Boolean VerifyTefPayment() =>
            _manager.SqlQueryUniq( $@"select count(0) 
						from [CFilaTef] a (nolock)
						where a.[Filial.CodigoLoja] = '{EscapeSql(_manager.Config.CodLoja)}'
                            and a.[PedidoVarejo.Codigo] = '{EscapeSql(_manager.Pedido.PedNumber)}' and Processado = 0").ToInt32() > 0;

        #endregion
    }
}
