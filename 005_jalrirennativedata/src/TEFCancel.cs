/*
 * Handles queued card-payment (TEF) cancellations kept in the TEFCANCEL table. InsertTEFCancel
 * adds a row with processed 0, and the pending queries return only processed 0 rows for one cash
 * register. Those rows are mapped into FilaTEFCancel objects through ConvertData.
 * GravaStatusCancel changes only the message, GravaConclusaoCancel sets processed to 1 and
 * GravaResultadoErroCancel sets it to -1, so either of the last two takes a row out of the pending
 * queries. ConfirmaCancelamentoTEF zeroes the payments linked to the original TEF and recomputes
 * the order's paid amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.data;
using System.Data;

namespace jalriren.nativedata
{
    public partial class TEFCancel : ITEFCancel
    {

        private Manager _manager;
        public TEFCancel() : this(new Manager())
        { }

        public TEFCancel(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles apostrophes for use inside single-quoted T-SQL literals and keeps null as null.
        /// </summary>
        private static string Escape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public List<FilaTEFCancel> ConvertData(DataTable dt)
        {
            // dt.Select() with no filter yields every row in table order, so the list has one
            // entry per row, and an empty table gives an empty list.
            List<FilaTEFCancel> listRet = dt.Select().ToList().Select(RowToTEFCancel).ToList();
            return listRet;
        }

        /// <summary>
        /// The queries alias columns in lower case while this method reads them in upper case. This
        /// works because DataRow lookup by column name falls back to a case-insensitive match. Any
        /// alias renamed in GetQuery or GetQueryPaygo must be renamed here too, or the indexer
        /// throws.
        /// </summary>
        private static FilaTEFCancel RowToTEFCancel(DataRow item)
        {
            FilaTEFCancel tefCancel = new FilaTEFCancel();
            tefCancel.CodigoAutorizacao = item["cod_autorizacao"].ToString();
            tefCancel.CodigoFilialOrigem = item["CODIGO_FILIAL_ORIGEM"]?.ToString()?.TrimEnd();
            tefCancel.CupomCancelCliente = item["CUPOM_CANCEL_CLIENTE"]?.ToString()?.TrimEnd();
            tefCancel.CupomCancelLoja = item["CUPOM_CANCEL_LOJA"]?.ToString()?.TrimEnd();
            tefCancel.Data = item["DATA"].ToString().TrimEnd().ToDateTime();
            tefCancel.DataHoraTransacao = item["DATA_HORA_TRANSACAO"]?.ToString()?.TrimEnd();
            tefCancel.DataTef = item["DATA_TEF"].ToString().TrimEnd().ToDateTime();
            tefCancel.ID = item["ID"].ToString().TrimEnd().ToGuid();
            tefCancel.NSU_TEF = item["NSU_TEF"]?.ToString()?.TrimEnd();
            tefCancel.NSU_Cancel = item["NSU_CANCEL"]?.ToString()?.TrimEnd();
            tefCancel.Pedido = item["PEDIDO"].ToString().TrimEnd().ToInt32(0);
            tefCancel.Processado = item["PROCESSADO"].ToString().TrimEnd().ToInt32(0);
            tefCancel.Resultado = item["RESULTADO"]?.ToString()?.TrimEnd();
            tefCancel.TipoPagamento = item["TIPO_PAGAMENTO"]?.ToString()?.TrimEnd();
            tefCancel.Valor = item["VALOR"].ToString().TrimEnd().ToDecimal(decimal.Zero);
            return tefCancel;
        }

        public string GetQuery(string Terminal)
        {
            // Inner joins mean a cancellation is listed only if its related TEF queue entry has an
            // order, business unit and cash register. The cardbrand left join adds no selected
            // column. The terminal filter matches the cash register code.
            string sql = @"select
	                        a.id as id,
	                        a.customerslipcancel as cupom_cancel_cliente,
	                        a.storeslipcancel as cupom_cancel_loja,
	                        a.starton as data,
	                        a.finishon as data_hora_transacao,
	                        a.nsucancel as nsu_cancel,
	                        a.processed as processado,
	                        a.result as resultado,
	                        d1.code as codigo_filial_origem,
	                        c1.code as pedido,
	                        b.typecode as tipo_pagamento,
	                        b.amount as valor,
	                        b.starton as data_tef,
                             '' as cod_autorizacao,
                            b.nsusitef as nsu_tef
                        from tefcancel a
                        join tefqueue b on b.id = a.relatedtefid
                        join retailorder c on c.id = b.retailorderid
                        join object c1 on c1.id = c.id
                        join businessunit d on d.id = b.businessunitid
                        join object d1 on d1.id = d.id
                        join cashregister e on e.id = b.cashregisterid
                        left join cardbrand f on f.id = b.cardbrandid
                        where a.processed = 0 and e.code = '" + Escape(Terminal) + "'";

            return sql;
        }

        public string GetQueryPaygo(string Terminal)
        {
            // This query matches GetQuery except for its last two columns. nsu_tef comes from
            // nsuauthorizer instead of nsusitef, and cod_autorizacao is read from
            // AuthorizationCode instead of a constant.
            string sql = @"select
	                        a.id as id,
	                        a.customerslipcancel as cupom_cancel_cliente,
	                        a.storeslipcancel as cupom_cancel_loja,
	                        a.starton as data,
	                        a.finishon as data_hora_transacao,
	                        a.nsucancel as nsu_cancel,
	                        a.processed as processado,
	                        a.result as resultado,
	                        d1.code as codigo_filial_origem,
	                        c1.code as pedido,
	                        b.typecode as tipo_pagamento,
	                        b.amount as valor,
	                        b.starton as data_tef, 
                            b.nsuauthorizer  as nsu_tef,
                            b.AuthorizationCode as cod_autorizacao
                        from tefcancel a
                        join tefqueue b on b.id = a.relatedtefid
                        join retailorder c on c.id = b.retailorderid
                        join object c1 on c1.id = c.id
                        join businessunit d on d.id = b.businessunitid
                        join object d1 on d1.id = d.id
                        join cashregister e on e.id = b.cashregisterid
                        left join cardbrand f on f.id = b.cardbrandid
                        where a.processed = 0 and e.code = '" + Escape(Terminal) + "'";


            return sql;
        }

        public void ConfirmaCancelamentoTEF(string idCancel)
        {
            // This lookup sits outside the try blocks, so a missing or blank RELATEDTEFID raises
            // its own message and is not rewrapped.
            string sqlIdTEFOriginal = this._manager.SqlQueryUniq("select RELATEDTEFID from TEFCANCEL where id = '" + Escape(idCancel) + "'");


            if (string.IsNullOrWhiteSpace(sqlIdTEFOriginal))
                throw new DataAccessLayerException("Informações do ID do TEF a ser cancelado não encontradas para o id de cancelamento " + idCancel);

            try
            {
                // One batch in three steps. It zeroes the order payment tied to the original TEF,
                // then recomputes retailorder.PaidAmount as the sum of the order's payments, with
                // 0 when there are none. Last, it zeroes the ticket payment matched to that order
                // payment by order link and sequence. The sum is taken after the zeroing update in
                // the same batch.
                string sql = @"
                        -- pagamento do pedido
                        update a set amount = 0 
                        from retailorderpayment a
                        where a.tefid = '" + Escape(sqlIdTEFOriginal) + @"'
                        declare @retailorderid uniqueidentifier
						set @retailorderid = (
												select top 1 RetailOrderID
												from retailorderpayment a
												where a.tefid = '" + Escape(sqlIdTEFOriginal) + @"'
											)
						update retailorder set PaidAmount = coalesce
						(
							(
							select sum(Valor) from [CPagamentoPedidoVarejo] (nolock) 
							where [pedidovarejo.id]  =  @retailorderid
							)
						,0)						
						where ID = @retailorderid
                        -- pagamento da venda
                        update a set amount = 0 
                        from retailticketpayment a
                        join retailticket b on b.id = a.retailticketid
                        join retailorder c on c.retailticketid = b.id
                        join retailorderpayment d on d.retailorderid = c.id and d.sequence = a.sequence
                        where d.tefid = '" + Escape(sqlIdTEFOriginal) + @"'
                        ";

                // The inner catch adds context to the SQL error. The outer catch rewraps anything
                // thrown here into a new DataAccessLayerException that keeps only the message, so
                // the original exception object and stack trace are not carried along.
                try
                {
                    this._manager.SqlExecute(sql);
                }
                catch (Exception ex)
                {
                    throw new DataAccessLayerException("Não foi possível excluir o Pagamento do TEF corretamente, refaça a operação." + ex.Message);
                }
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }




        }

        public string GetStatusTEFCancel(string id)
        {
            // Returns a single string made of processed, a separator and result. A null result
            // becomes an empty text through isnull.
            string sql = this._manager.SqlQueryUniq("select retorno = convert(varchar(1), processed) + ' - ' + isnull(result, '') from TEFCANCEL where id = '" + Escape(id) + "'");

            return sql;
        }

        public void GravaConclusaoCancel(string id, string strCupom_Cliente, string strCupom_Loja, string strNSU_Cancel, string strData_Hora_Transacao)
        {
            // The slip texts have apostrophes removed rather than doubled, so they are stored
            // without them. A null slip argument throws NullReferenceException before any SQL
            // runs. Setting processed to 1 removes the row from the pending queries.
            this._manager.SqlExecute(@"update TEFCANCEL set 
                                    result = 'Cancelado com sucesso.', 
                                    CustomerSlipCancel = '" + strCupom_Cliente.Replace("'", "") + @"',
                                    StoreSlipCancel = '" + strCupom_Loja.Replace("'", "") + @"',
                                    NSUCancel = '" + Escape(strNSU_Cancel) + @"',
                                    FinishOn = '" + Escape(strData_Hora_Transacao) + @"',
                                    processed = 1
                                    where id = '" + Escape(id) + "'");
        }

        public void GravaResultadoErroCancel(string id, string mensagem)
        {
            // Processed -1 marks failure. The slip, NSU and finish fields are cleared so no
            // partial result from an earlier attempt remains.
            this._manager.SqlExecute(@"update TEFCANCEL set 
                                    result = '" + Escape(mensagem) + @"', 
                                    CustomerSlipCancel = null,
                                    StoreSlipCancel = null,
                                    NSUCancel = null,
                                    FinishOn = null,
                                    processed = -1
                                    where id = '" + Escape(id) + "'");
        }

        public void GravaStatusCancel(string id, string mensagem)
        {
            // Only result changes, so a row still pending stays visible to the pending queries.
            this._manager.SqlExecute("update TEFCANCEL set result = '" + Escape(mensagem) + "' where id = '" + Escape(id) + "'");
        }

        public void InsertTEFCancel(string id, string IDTEFRelacionado)
        {
            // StartOn uses the database server's clock, and processed 0 puts the new row into the
            // pending queries for the terminal of its related TEF.
            var sql = @"
                insert into TEFCancel 
                    (ID, RelatedTEFID, StartOn, Processed, Result)
                values
                    ('" + Escape(id) + @"', '" + Escape(IDTEFRelacionado) + @"', GETDATE(), 0, 'Iniciando processamento de Cancelamento. Aguardando serviço.')";

            this._manager.SqlExecute(sql);
        }

        public List<FilaTEFCancel> GetTEFCancelPendenteSitef(string terminal)
        {
            // Uses the query whose nsu_tef comes from nsusitef, then maps each returned row.
            var table = this._manager.SqlQuery(GetQuery(terminal));

            return ConvertData(table.DataTable);
        }

        public List<FilaTEFCancel> GetTEFCancelPendentePaygo(string terminal)
        {
            // Same flow as the Sitef version but with GetQueryPaygo, so the authorizer NSU and
            // authorization code are filled.
            var table = this._manager.SqlQuery(GetQueryPaygo(terminal));

            return ConvertData(table.DataTable);
        }
    }
}
