/*
 * Handles data access for a card payment (TEF) queue, using a shared Manager that runs SQL and
 * supplies the store code, terminal and current order. A request is inserted into TEFQueue with
 * Processed 0 and read back through CFilaTef, which shares TEFQueue's ID as the joins show,
 * filtered by store and terminal. It is finished by writing a result: 1 with slips and NSUs on
 * success, or -1 with those fields cleared on error. ConfirmaPagamentoTEF then turns a finished
 * row into a RetailOrderPayment entry for the order. Most statements are built by concatenation
 * with values passed through EscapeSql; a few use named parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.data;
using System.Data;

namespace jalriren.nativedata
{
    public class TEF : ITEF
    {
        /// <summary>
        /// Runs every query and provides Config, Pedido and Payment; it is set once by a
        /// constructor.
        /// </summary>
        private Manager _manager;
        public TEF() : this(new Manager()) { }
        public TEF(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: "d'agua"
        /// becomes "d''agua". Null stays null, and concatenating null into the SQL text leaves an
        /// empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Trims the value. Only when the text both starts and ends with a quote does it strip them
        /// and turn doubled quotes back into single ones, so " 'a''b' " becomes "a'b". Unquoted
        /// text comes back trimmed only. The input must not be null, because Trim is called on it.
        /// </summary>
        private static string UnquoteSql(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                value = value.Substring(1, value.Length - 2).Replace("''", "'");
            return value;
        }

        public List<FilaTEF> ConvertData(System.Data.DataTable dt)
        {
            // Maps each CFilaTef row to a FilaTEF. A DataRow indexer returns DBNull rather than
            // null for an empty column, and DBNull.ToString() is an empty string. The ?. operators
            // therefore never catch database nulls, and those text fields arrive as "".
            // CupomFiscal and Pedido both come from PedidoVarejo.Codigo, one as text and one as a
            // number.
            var lista = (from item in dt.Select().ToList()
                         select new FilaTEF() {
                             ID = item["ID"].ToString().TrimEnd().ToGuid(),
                             CodigoAutorizacao = item["CodigoAutorizacao"]?.ToString().TrimEnd(),
                             CodigoFilialOrigem = item["Filial.CodigoLoja"]?.ToString()?.TrimEnd(),
                             CupomCliente = item["CupomCliente"]?.ToString().TrimEnd(),
                             CupomFiscal = item["PedidoVarejo.Codigo"]?.ToString().TrimEnd(),
                             CupomLoja = item["CupomLoja"]?.ToString().TrimEnd(),
                             Data = item["InicioEm"].ToString().TrimEnd().ToDateTime(),
                             DataHoraTransacao = item["TransacaoEm"]?.ToString().TrimEnd(),
                             NSU_Autorizador = item["NSU.Autorizador"]?.ToString().TrimEnd(),
                             NSU_SiTef= item["NSU.Sitef"]?.ToString().TrimEnd(),
                             Operador = item["OperadorCaixa.Contato.Codigo"]?.ToString().TrimEnd(),
                             Parcelas = item["Parcelas"].ToString().TrimEnd().ToInt32(),
                             Pedido = item["PedidoVarejo.Codigo"].ToString().TrimEnd().ToInt32(),
                             Processado = item["Processado"].ToString().TrimEnd().ToInt32(),
                             Resultado = item["Resultado"]?.ToString().TrimEnd(),
                             Reimprimir = item["IndicaImpresso"].ToInt32(1),
                             Terminal = item["Terminal.Codigo"]?.ToString().TrimEnd(),
                             TerminalTef = new entities.Terminal()
                             {
                                 Impressora = item["Terminal.Impressora.Nome"]?.ToString()?.TrimEnd(),
                                 CodigoImpressora = item["Terminal.Impressora.Codigo"]?.ToString().TrimEnd()
                             },
                             TipoPagamento = item["Tipo"]?.ToString().TrimEnd(),
                             Valor = item["Valor"].ToString().TrimEnd().ToDecimal()
                         }).ToList();

            return lista;
        }

        public List<FilaTEF> GetTEFPendente(string terminal)
        {
            var dt = this._manager.SqlQuery(this.GetQuery(terminal));
            return ConvertData(dt.DataTable);
        }

        public FilaTEF Get(string id)
        {
            // Looks up one queue row by ID. If nothing matches, FirstOrDefault on the empty list
            // returns null.
            var sql = @"
                select *
                    from [CFilaTef] a (nolock)
                    where id = '" + EscapeSql(id) + @"'
                    ";
            var dt = this._manager.SqlQuery(sql);
            return ConvertData(dt.DataTable).FirstOrDefault();

        }
        public string GetQuery(string listaTerminais)
        {
            // Input that contains a quote is read as a comma-separated list of quoted codes.
            // Otherwise the whole string is one code, commas included. "'01','02'" yields in
            // ('01','02'), while 01,02 yields in ('01,02').
            string[] terminais = listaTerminais.Contains("'")
                ? listaTerminais.Split(',').Select(UnquoteSql).ToArray()
                : new[] { listaTerminais };
            listaTerminais = string.Join(",", terminais.Select(t => "'" + EscapeSql(t) + "'"));

            string codLoja = "";
            // Without a session, the store code is read from the POS.Filial.Codigo parameter; with
            // a session it comes from the manager's Config. The second ConfirmaPagamentoTEF uses
            // the same fallback.
            if (this._manager.Context.Session == null)
            {
                codLoja = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
                codLoja = this._manager.Config.CodLoja;

            // Selects only unprocessed rows (Processado = 0) of that store and those terminals.
            // This method only builds the text; GetTEFPendente runs it.
            var sql = @"
                select *
                    from [CFilaTef] a (nolock)
                    where a.Processado = 0 
                        and a.[Filial.CodigoLoja] = '"+codLoja+ @"'
                        and a.[Terminal.Codigo] in ("+listaTerminais + @")
                    ";
            return sql;
        }
        public void GravaStatus(string id, string mensagem)
        {
            // Changes only Result; the Processed state and the other fields keep their values.
            var sql = @"
                update [TEFQueue] set 
                    Result = '" + EscapeSql(mensagem) + @"' 
                    where ID = '" + EscapeSql(id) + "'";

            this._manager.SqlExecute(sql);
        }

        public void GravaResultadoErro(string id, string mensagem, bool zerarDados = true)
        {
            // Marks the request as failed with Processed = -1 and nulls every slip, NSU,
            // authorization, time and card brand field. This ensures no data from an earlier
            // attempt stays on the row.
            var sql = @"
                update tefqueue set 
                    Result = '" + EscapeSql(mensagem) + @"', 
                    CustomerSlip = null,
                    StoreSlip = null,
                    NSUSITEF = null,
                    NSUAuthorizer = null,
                    AuthorizationCode = null,
                    TransactionOn = null,
                    CardBrandID = null,
                    Processed = -1    
                    where ID = '" + EscapeSql(id) + @"'
                ";

            this._manager.SqlExecute(sql);
        }

        /// <summary>
        /// Processed 1 with Printed 0 keeps the transaction concluded while clearing its printed
        /// flag.
        /// </summary>
        public void GravaReimpresso(string id)
        {
            var sql = @"
                update [TEFQueue] set 
                    Processed = 1,
                    Printed = 0    
                    where ID = '" + EscapeSql(id) + @"'
                    ";

            this._manager.SqlExecute(sql);
        }

        public void GravaConclusao(string id, string strResultado, string strCupom_Cliente, string strCupom_Loja, string strNSU_SITEF, string strNSU_Autorizador, string strCod_Autorizacao, string strData_Hora_Transacao, string strAdministradora, string strNomeInstituicao, string strNomeBandeira, bool rede = false)
        {
            // Resolves the card brand by its code. When the result converts to Guid.Empty, the
            // CardBrandID assignment is left out of the update below, so a brand already on the
            // row is kept.
            var idAdministradora = this._manager.SqlQueryUniq("select ID from CBandeiraCartao where Codigo = '" + EscapeSql(strAdministradora) + "'").ToGuid();

            // Single quotes are removed from the slip texts rather than doubled, so a quote
            // printed on a slip is lost. TransactionOn takes the application's current time.
            var sql = @"
                update [TEFQueue] set 
                    Result = 'Processado com sucesso.', 
                    CustomerSlip = '" + strCupom_Cliente.Replace("'", "") + @"',
                    StoreSlip = '" + strCupom_Loja.Replace("'", "") + @"',
                    NSUSitef = '" + EscapeSql(strNSU_SITEF) + @"',
                    NSUAuthorizer = '" + EscapeSql(strNSU_Autorizador) + @"',
                    AuthorizationCode = '" + EscapeSql(strCod_Autorizacao) + @"',
                    TransactionOn = '" + DateTime.Now.ToSqlString() + @"',
                    " + (idAdministradora != Guid.Empty ? string.Format(@"CardBrandID = '{0}',", idAdministradora) : string.Empty) + @"
                    InstitutionName = '" + EscapeSql(strNomeInstituicao) + @"',
                    InstitutionCode = '" + EscapeSql(strNomeBandeira) + @"',
                    Processed = 1
                    where ID = '" + EscapeSql(id) + "'";

            this._manager.SqlExecute(sql);
        }

        /// <summary>
        /// Insere as informações de TEF para ser processado pela PinPad
        /// </summary>
        /// <param name="Pedido">Código do pedido</param>
        /// <param name="TipoPagamento">D = Debito, C = Crédito</param>
        /// <param name="NumeroParcelas">Número de parcelas da venda</param>
        /// <param name="ValorAPagar">Valor a pagar, se o valor enviado for default(0), será efetuado a venda sendo o saldo depois total - pago </param>
        public void InsertTEF(string id, string Pedido, string TipoPagamento, int NumeroParcelas, Decimal ValorAPagar)
        {
            // The order is loaded before the amount check because its totals supply the default
            // amount.
            entities.Pedido ped = new Pedido().Get(Pedido);
            Decimal Valor = ValorAPagar;

            // "D" maps to type code 0, and any other value, null included, maps to 1.
            // ConfirmaPagamentoTEF reads Tipo 0 as debit.
            int iTipoPgto = TipoPagamento == "D" ? 0 : 1;

            // Negative amounts also fall back. With Total 100 and Pago 30, the request is for 70.
            if (Valor <= 0)
                Valor = ped.Total - ped.Pago;

            // The subselects turn codes into IDs on the server, and a code with no match leaves
            // that column NULL instead of failing. Store and terminal come from the manager's
            // Config. The row starts unprocessed with an empty Result, which is the state the
            // pending queries select.
            var sql = String.Format(@"
                insert into [TEFQueue]
                    (ID, BusinessUnitID, RetailOrderID, TypeCode, Installment, Amount, OperatorUserID, CashRegisterID, StartOn, Processed, Result)
                    select
                        ID = '{0}',
                        BusinessUnitID = (select [Empresa.ID] from CFilial (nolock) where [Empresa.Codigo] = '{1}'),
                        RetailOrderID = (select ID from CPedidoVarejo (nolock) where Codigo = '{2}'), 
                        TypeCode = '{3}', 
                        Installment = '{4}', 
                        Amount = '{5}', 
                        OperatorUserID = (select [Contato.ID] from CVendedor (nolock) where [Contato.Codigo] = '{6}'), 
                        CashRegisterID = (select ID from CTerminal (nolock) where Codigo = '{7}' and [Filial.CodigoLoja] = '{8}'), 
                        StartOn = '{9}', 
                        Processed = 0,
	                    Result = ''
                    ",
                    EscapeSql(id),
                    this._manager.Config.CodLoja,
                    EscapeSql(Pedido),
                    iTipoPgto,
                    NumeroParcelas,
                    Valor.ToSqlString(),
                    ped.Vendedor.Codigo,
                    this._manager.Config.Terminal,
                    this._manager.Config.CodLoja,
                    DateTime.Now.ToSqlString());

            this._manager.SqlExecute(sql);
        }

        public string GetStatusTEF(string id)
        {
            // Combines both values into one string, such as "1 - Processado com sucesso.". A null
            // Result gives just "0 - " or similar, ending after the dash.
            var sql = @"
                select 
                    convert(varchar(128), Processed) + ' - ' + coalesce(Result, '')
                    from TEFQueue (nolock)
                    where id = '"+EscapeSql(id)+"'";

            return (this._manager.SqlQueryUniq(sql));
        }

        public void ConfirmaPagamentoTEF(string idSiTef, string pedido)
        {
            // Payment method codes come from Config, falling back to "3" for credit and "4" for
            // debit when unset. Below, queue Tipo 0 selects the debit code and any other value the
            // credit code.
            String meioCreditoTef = this._manager.Config.TipoCreditoTef;
            String meioDebitoTef = this._manager.Config.TipoDebitoTef;

            meioCreditoTef = string.IsNullOrEmpty(meioCreditoTef) ? "3" : meioCreditoTef;
            meioDebitoTef = string.IsNullOrEmpty(meioDebitoTef) ? "4" : meioDebitoTef;

            var sql = "select * from CFilaTef (nolock) where ID = '" + EscapeSql(idSiTef) + "'";
            var dt = this._manager.SqlQuery(sql);
            // A missing queue row stops the method with an exception before any payment is
            // written.
            if (!dt.HasRows)
                throw new DataAccessLayerException("Informações do TEF não encontradas para o id " + idSiTef);
            String meioPgTef = dt.GetColumn("Tipo").ToInt32(0) == 0 ? meioDebitoTef : meioCreditoTef;

            String codAutorizacao = dt.GetColumn("CodigoAutorizacao");
            Decimal valor = dt.GetColumn("Valor").ToDecimal(0);
            Int32 parcelas = dt.GetColumn("Parcelas").ToInt32(0);
            String nsu_autorizador = dt.GetColumn("NSU.Autorizador");
            Guid _administradora = dt.GetColumn("BandeiraCartao.ID").ToGuid();

            // Payments of the manager's current order are checked first. If one already carries
            // this TEF id, or its title number equals the authorizer NSU, the method returns
            // without inserting, so a repeated confirmation does not add a second payment.
            var lstPgtos = this._manager.Payment.GetAllByPedido(this._manager.Pedido.PedNumber);
            if (lstPgtos.Count > 0 && lstPgtos.FirstOrDefault(a => a.TEFID == idSiTef.ToGuidNullable() || a.Titulo.Numero == nsu_autorizador) != null)
                return;

            // The new Sequence is the highest existing Parcela plus one, padded to two digits.
            // Existing 01 and 02 give "03", and no payments give "01".
            Int32 countParc = 0;
            if (lstPgtos != null && lstPgtos.Count > 0)
                countParc = lstPgtos.Max(a => a.Parcela.ToInt32(0));
            String parcela = (countParc + 1).ToString().PadLeft(2, '0');
            if (parcela == "00")
                parcela = "01";

            Int32 prazo = 0;
            // The due date is today plus PrazoEmDias for the chosen method. With no row or a blank
            // value, the offset is zero days and the payment is due today.
            String strDias = this._manager.SqlQueryUniq("select PrazoEmDias from CParcelaPagamento where TipoPagamento = '" + EscapeSql(meioPgTef) + "'");
            if (!string.IsNullOrWhiteSpace(strDias))
                prazo = strDias.ToInt32(0);

            try
            {
                // Placeholder {7} is left unquoted so it can carry either a quoted GUID or the SQL
                // literal null when the queue row has no card brand.
                var strInsert = String.Format(@"
                    insert into RetailOrderPayment 
	                    (ID,RetailOrderID,TypeCode,Amount,Installment,DueDate,Number,AgencyCode,BankCode,BankAccountCode, AuthorizationNumber,CardBrandID,Sequence, TEFID)
                        select
	                        newid(),
	                        (select ID from CPedidoVarejo (nolock) where Codigo = '{0}'), 
	                        '{1}',
	                        '{2}',
	                        '{3}',
	                        '{4}',
	                        '{5}',
                            '','','',
	                        '{6}',
	                        {7},
	                        '{8}',
                            '{9}'
                        ",
                    this._manager.Pedido.PedNumber,
                    EscapeSql(meioPgTef),
                    valor.ToSqlString(),
                    parcelas,
                    System.DateTime.Today.AddDays(prazo).ToSqlString(),
                    EscapeSql(nsu_autorizador),
                    EscapeSql(codAutorizacao),
                    _administradora != Guid.Empty ? "'" + _administradora + "'" : "null",
                    parcela, 
                    EscapeSql(idSiTef));
                var qtdLinhasInseridas = this._manager.SqlExecute(strInsert);

                // After a successful insert, the order totals are recalculated through
                // UpdateTotOrder(true). Zero inserted rows is reported as an error.
                if (qtdLinhasInseridas > 0)
                {
                    this._manager.Pedido.UpdateTotOrder(true);
                    return;
                }
                else
                {
                    throw new DataAccessLayerException("Parcela não foi inserida corretamente, por favor refaça a operação ");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the one thrown just above, is rethrown as
                // DataAccessLayerException with only the original message. The inner exception and
                // its stack trace are not kept.
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public void SetRespostaTEF(string id, string resposta)
        {
            // Stores the answer and sets Result to a waiting message. GetStatusTEF then shows the
            // request as in progress, while GetRespostaTEF reads the answer.
            var sql = @"
                update TEFQueue set 
                    Answer = '" + EscapeSql(resposta) + @"', 
                    Result = 'em processamento, aguarde...' 
                    where id = '" + EscapeSql(id) + @"'";

            this._manager.SqlQueryUniq(sql);
        }

        public string GetRespostaTEF(string id)
        {
            var sql = "select answer from TEFQueue (nolock) where id = '" + EscapeSql(id) + "'";
            
            return (this._manager.SqlQueryUniq(sql));
        }

        public void InsertTEFReimprimir(string id)
        {
            // Resets Processed to 0, the value InsertTEF gives a new request, and clears Printed.
            var sql = @"
                update TEFQueue set 
                    Processed = 0,
                    Printed = 0    
                    where id = '" + EscapeSql(id) + @"'";

            this._manager.SqlExecute(sql);
        }

        public void CancelarRequisicaoTEF(string terminal)
        {
            // Closes all pending requests of this store and terminal in one statement. Each
            // TEFQueue row is updated through its matching CFilaTef row and marked processed with
            // a cancellation message.
            var sql = @"
                update a set 
                    Processed = 1, 
                    Result = 'Cancelado por fechamento de tela de venda.'
                    from TEFQueue a
                        join CFilaTef b (nolock) on a.ID = b.ID
                    where b.Processado = 0 
                        and b.[Filial.CodigoLoja] = '" + this._manager.Config.CodLoja + @"'
                        and b.[Terminal.Codigo] = '" + EscapeSql(terminal) + @"'
                ";
            this._manager.SqlExecute(sql);
        }

        public void CancelarRequisicaoTEFCancel(string terminal)
        {
            // Performs the same closing step for the cancellation queue, using TEFCancel joined to
            // CFilaTefCancelamento.
            var sql = @"
                update a set 
                    Processed = 1, 
                    Result = 'Cancelado por fechamento de tela de venda.'
                    from TEFCancel a
                        join CFilaTefCancelamento b (nolock) on a.ID = b.ID
                    where b.Processado = 0 
                        and b.[Filial.CodigoLoja] = '" + this._manager.Config.CodLoja + @"'
                        and b.[Terminal.Codigo] = '" + EscapeSql(terminal) + @"'
                ";
            this._manager.SqlExecute(sql);
        }

        public bool CheckTransacoesPendentes(string terminal)
        {
            // Returns true when at least one unprocessed request exists for this store and
            // terminal.
            var sql = @"
                select count(0) 
                    from CFilaTef a (nolock) 
                    where a.Processado = 0 
                        and a.[Filial.CodigoLoja] = '" + this._manager.Config.CodLoja + @"'
                        and a.[Terminal.Codigo] = '" + EscapeSql(terminal) + @"'
                    ";
            return (this._manager.SqlQueryUniq(sql).ToInt32(0) > 0);
        }

        public void SaveTEFAdministradora(string tefid, string strAdministradora)
        {
            // Runs as one batch. The brand ID is looked up once, and if the code matches nothing
            // the variable stays NULL and neither table changes. Otherwise the queue row and every
            // payment already created from it get the same brand.
            var sql = @"
                declare @cardBrandID uniqueidentifier
                select @cardBrandID = ID
                    from CBandeiraCartao (nolock) 
                    where Codigo = '" + EscapeSql(strAdministradora) + @"'

                if @cardBrandID is not null
                begin
                    update [TEFQueue] set 
                        CardBrandID = @cardBrandID
                        where ID = '"+EscapeSql(tefid)+@"'

                    update [RetailOrderPayment] SET 
                        CardBrandID = @cardBrandID
                        where TefID = '" + EscapeSql(tefid) + @"'
                end
                ";
            this._manager.SqlExecute(sql);
        }

        public void SaveTEFVencimento(string tefid, string vencimento)
        {
            // The date is sent as text and converted by SQL Server. Every payment row linked to
            // this TEF id gets the new due date.
            var sql = @"begin
				   update [RetailOrderPayment] SET 
                        DueDate = '"+EscapeSql(vencimento)+@"'
                        where TefID = '" + EscapeSql(tefid) + @"'
                end";
            this._manager.SqlExecute(sql);
        }

        public bool TEFHasAdministradora(string tefid)
        {
            var sql = @"
                select count(0) 
                    from CFilaTef a (nolock)
                    where [BandeiraCartao.ID] is not null
                        and a.ID = '"+EscapeSql(tefid)+@"'";
            return (this._manager.SqlQueryUniq(sql).ToInt32(0) > 0);
        }

        public bool CheckTransacoesPendentesCancel(string idTefRelacionado)
        {
            // Counts cancellation requests not yet at processado = 1 whose related TEF belongs to
            // the terminal code given in idTefRelacionado.
            var sql = @"
            
        select count( *)
                    from cfilatefcancelamento a join 
                    cfilatef  b on a.[tefrelacionado.id] = b.id
                    where b.[terminal.codigo] = '" + EscapeSql(idTefRelacionado) + @"' and a.processado != 1
                    ";
            return (this._manager.SqlQueryUniq(sql).ToInt32(0) > 0);
        }

        public void AbortarTEF(string TEFID, bool abortar)
        {
            // Nothing is written when abortar is false.
            if (abortar)
            {
                var sql = @"update tef_queue set " + (abortar ? " processado = 1 " : "") + " where id = '" + EscapeSql(TEFID) + "'";
                this._manager.SqlExecute(sql);
            }
        }

        /// <summary>Verdadeiro quando a transação foi encerrada por AbortarTEF (processado = 1 em tef_queue).</summary>
        public bool TEFAbortado(string TEFID)
        {
            return this._manager.SqlQueryUniq("select count(0) from tef_queue where processado = 1 and id = @id",
                new data.Data.PairColumnValue("@id", TEFID)).ToInt32(0) > 0;
        }

        /// <summary>Grava no pedido a condição de pagamento informada.</summary>
        public void UpdateFormaPgto(entities.Pedido pedido)
        {
            // Resolves the condition code to the first PaymentTerm whose Object.Code matches. If
            // none matches, the subquery yields NULL and the order's PaymentTermID is cleared. The
            // store comes from the order's Filial, or from Config when the order has none.
            this._manager.SqlExecute(@"update a set
                    [PaymentTermID] = (select top 1 p.[ID] from [PaymentTerm] p (nolock) join [Object] p1 (nolock) on p1.[ID] = p.[ID] where p1.[Code] = @condicaoPagamento)
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido",
                new data.Data.PairColumnValue("@condicaoPagamento", pedido.CondicaoPagamento?.Codigo),
                new data.Data.PairColumnValue("@codigoFilial", pedido.Filial?.Codigo ?? this._manager.Config.CodLoja),
                new data.Data.PairColumnValue("@pedido", pedido.Numero));
        }

        public void ConfirmaPagamentoTEF(string idSiTef, string pedido, string nsu_autorizador, string administradora, string codigoAutorizacao)
        {
            // Unlike the overload above, this one reads the payment codes directly from
            // configuration parameters. It checks duplicates against the order named by the caller
            // and compares title numbers with the nsu_autorizador argument.
            String meioCreditoTef = new Config().GetParametro("POS.TipoCreditoTef").ValorAtual;
            String meioDebitoTef = new Config().GetParametro("POS.TipoDebitoTef").ValorAtual;

            meioCreditoTef = string.IsNullOrEmpty(meioCreditoTef) ? "3" : meioCreditoTef;
            meioDebitoTef = string.IsNullOrEmpty(meioDebitoTef) ? "4" : meioDebitoTef;

            var sql = "select * from CFilaTef (nolock) where ID = '" + EscapeSql(idSiTef) + "'";
            var dt = this._manager.SqlQuery(sql);
            if (!dt.HasRows)
                throw new DataAccessLayerException("Informações do TEF não encontradas para o id " + idSiTef);
            String meioPgTef = dt.GetColumn("Tipo").ToInt32(0) == 0 ? meioDebitoTef : meioCreditoTef;

            String codAutorizacao = dt.GetColumn("CodigoAutorizacao");
            Decimal valor = dt.GetColumn("Valor").ToDecimal(0);
            Int32 parcelas = dt.GetColumn("Parcelas").ToInt32(0);
            Guid _administradora = dt.GetColumn("BandeiraCartao.ID").ToGuid();

            var lstPgtos = new Pagamento().GetAllByPedido(pedido);
            if (lstPgtos.Count > 0 && lstPgtos.FirstOrDefault(a => a.TEFID == idSiTef.ToGuidNullable() || a.Titulo.Numero == nsu_autorizador) != null)
                return;

            Int32 countParc = 0;
            if (lstPgtos != null && lstPgtos.Count > 0)
                countParc = lstPgtos.Max(a => a.Parcela.ToInt32(0));
            String parcela = (countParc + 1).ToString().PadLeft(2, '0');
            if (parcela == "00")
                parcela = "01";

            Int32 prazo = 0;
            String strDias = this._manager.SqlQueryUniq("select PrazoEmDias from CParcelaPagamento where TipoPagamento = '" + EscapeSql(meioPgTef) + "'");
            if (!string.IsNullOrWhiteSpace(strDias))
                prazo = strDias.ToInt32(0);

            try
            {
                string codLoja = "";
                if (this._manager.Context.Session == null)
                {
                    codLoja = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
                }
                else
                    codLoja = this._manager.Config.CodLoja;
                // The order code is left-padded with zeros to eight digits, so "123" becomes
                // "00000123". The same batch recomputes the order's PaidAmount as the sum of its
                // payments in this store, or 0 when there are none, instead of calling
                // UpdateTotOrder.
                var strInsert = String.Format(@"
                    insert into RetailOrderPayment 
	                    (ID,RetailOrderID,TypeCode,Amount,Installment,DueDate,Number,AgencyCode,BankCode,BankAccountCode, AuthorizationNumber,CardBrandID,Sequence, TEFID)
                        select
	                        newid(),
	                        (select ID from CPedidoVarejo (nolock) where Codigo = '{0}'), 
	                        '{1}',
	                        '{2}',
	                        '{3}',
	                        '{4}',
	                        '{5}',
                            '','','',
	                        '{6}',
	                        {7},
	                        '{8}',
                            '{9}'

                    update retailorder set PaidAmount = coalesce((select sum(Valor) from [CPagamentoPedidoVarejo] (nolock) where [PedidoVarejo.Filial.CodigoLoja] = '{10}' and [PedidoVarejo.Codigo] = '{11}'), 0) where id = (select ID from CPedidoVarejo (nolock) where Codigo = '{12}')
                        ",
                    EscapeSql(pedido.PadLeft(8, '0')),
                    EscapeSql(meioPgTef),
                    valor.ToSqlString(),
                    parcelas,
                    System.DateTime.Today.AddDays(prazo).ToSqlString(),
                    EscapeSql(nsu_autorizador),
                    EscapeSql(codAutorizacao),
                    _administradora != Guid.Empty ? "'" + _administradora + "'" : "null",
                    parcela, EscapeSql(idSiTef), EscapeSql(codLoja), EscapeSql(pedido.PadLeft(8, '0')), EscapeSql(pedido.PadLeft(8, '0')));
                var qtdLinhasInseridas = this._manager.SqlExecute(strInsert);

                if (qtdLinhasInseridas > 0)
                {
                    return;
                }
                else
                {
                    throw new DataAccessLayerException("Parcela não foi inserida corretamente, por favor refaça a operação ");
                }
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public List<FilaTEF> GetTEFByPedido(string pedido)
        {
            // Returns concluded transactions of the order in the current store, leaving out any
            // that has a cancellation with a customer cancellation slip.
            var sql = @"select a.*
                    from [CFilaTef] a (nolock)
                    where a.[PedidoVarejo.Codigo] = @pedido
                        and a.[Filial.CodigoLoja] = @codigoFilial
                        and a.Processado = 1
                        and not exists (select 1 from [TEFCANCEL] c (nolock) where c.[RelatedTEFID] = a.[ID] and c.[CustomerSlipCancel] is not null)";

            return ConvertData(this._manager.SqlQuery(sql,
                new data.Data.PairColumnValue("@pedido", pedido),
                new data.Data.PairColumnValue("@codigoFilial", this._manager.Config.CodLoja)).DataTable);
        }

        public List<FilaTEF> GetTEFByNota(string nota)
        {
            return new List<entities.FilaTEF>();
        }

        /// <summary>
        /// Transações TEF concluídas e ainda não impressas dos terminais; ficam marcadas como impressas.
        /// </summary>
        public List<FilaTEF> GetTEFByTerminais(string terminais)
        {
            // Codes are split on commas, unquoted, and dropped when empty, so "'01', '02'," gives
            // 01 and 02. When no code is left, it returns an empty list without querying.
            var lista = (terminais ?? string.Empty).Split(',').Select(UnquoteSql).Where(t => t.Length > 0).ToList();
            if (lista.Count == 0)
                return new List<entities.FilaTEF>();

            // Creates one named parameter per code (@terminal0, @terminal1 and so on), which keeps
            // the in list parameterized at any length.
            var parametros = lista.Select((t, i) => new data.Data.PairColumnValue("@terminal" + i, t)).ToList();
            var sql = @"select a.*
                    from [CFilaTef] a (nolock)
                    where a.Processado = 1
                        and a.IndicaImpresso = 0
                        and a.[Filial.CodigoLoja] = @codigoFilial
                        and a.[Terminal.Codigo] in (" + string.Join(",", parametros.Select(p => p.ParameterName)) + @")
                        and not exists (select 1 from [TEFCANCEL] c (nolock) where c.[RelatedTEFID] = a.[ID] and c.[CustomerSlipCancel] is not null)";
            parametros.Add(new data.Data.PairColumnValue("@codigoFilial", this._manager.Config.CodLoja));

            var retorno = ConvertData(this._manager.SqlQuery(sql, parametros.ToArray()).DataTable);
            // Marks each returned row with its own update statement, matched by ID.
            foreach (var tef in retorno)
                this._manager.SqlExecute("update [TEFQueue] set Printed = 1 where ID = @id", new data.Data.PairColumnValue("@id", tef.ID));

            return retorno;
        }

        public List<FilaTEF> GetTEFByNota(string nota, string serie)
        {
            return new List<entities.FilaTEF>();
        }
    }
}
