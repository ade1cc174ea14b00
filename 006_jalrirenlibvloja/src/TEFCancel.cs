/*
 * Manages the TEF cancellation queue in TEF_CANCEL; each row points through TEF_RELATED to the
 * original transaction in TEF_QUEUE. InsertTEFCancel creates a request with PROCESSADO 0, and
 * GetTEFCancelPendenteSitef and GetTEFCancelPendentePaygo return the PROCESSADO 0 rows for one
 * terminal. The outcome is recorded by GravaConclusaoCancel (1), GravaResultadoErroCancel (-1) or
 * GravaStatusCancel (message only), and GetStatusTEFCancel and GetCupomclienteTEFCancel read it
 * back. ConfirmaCancelamentoTEF separately reverses the payment amounts in the order and sale
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using jalriren.data;
using jalriren.data.Data;
using System.Data.SqlClient;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class TEFCancel : ITEFCancel
    {
        private Manager _manager;

        public TEFCancel() : this(new Manager()) { }

        public TEFCancel(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes for use inside SQL literals; null passes through and interpolates
        /// as ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        public List<FilaTEFCancel> ConvertData(DataTable dt)
        {
            // Both pending queries emit the same aliases, so one mapper serves both. Data is the
            // TEF_CANCEL date, while DataTef is the original TEF_QUEUE date.
            List<FilaTEFCancel> lista = dt.Select().ToList().Select(item => new FilaTEFCancel()
            {
                NSUSITEF = item["NSU_SITEF"].ToString(),
                NSUAutorizador = item["NSU_AUTORIZADOR"].ToString(),
                CodigoAutorizacao = item["cod_autorizacao"].ToString(),
                CodigoFilialOrigem = item["CODIGO_FILIAL_ORIGEM"]?.ToString().TrimEnd(),
                CupomCancelCliente= item["CUPOM_CANCEL_CLIENTE"]?.ToString().TrimEnd(),
                CupomCancelLoja = item["CUPOM_CANCEL_LOJA"]?.ToString().TrimEnd(),
                Data = item["DATA"].ToString().TrimEnd().ToDateTime(),
                DataHoraTransacao = item["DATA_HORA_TRANSACAO"]?.ToString().TrimEnd(),
                DataTef= item["DATA_TEF"].ToString().TrimEnd().ToDateTime(),
                ID= item["ID"].ToString().TrimEnd().ToGuid(),
                NSU_TEF= item["NSU_TEF"]?.ToString().TrimEnd(),
                NSU_Cancel= item["NSU_CANCEL"]?.ToString().TrimEnd(),
                Pedido= item["PEDIDO"].ToString().TrimEnd().ToInt32(0),
                Processado= item["PROCESSADO"].ToString().TrimEnd().ToInt32(0),
                Resultado= item["RESULTADO"]?.ToString().TrimEnd(),
                TipoPagamento= item["TIPO_PAGAMENTO"]?.ToString().TrimEnd(),
                Valor= item["VALOR"].ToString().TrimEnd().ToDecimal(0),
                Terminal= new entities.Terminal() { Codigo= item["TERMINAL"].ToString(), Impressora = item["IMPRESSORA"].ToString(), CodigoImpressora = item["CODIGO_IMPRESSORA"].ToString() }
            }).ToList();

            return lista;
        }
        public string GetQuery(string Terminal)
        {
            // NSU_TEF takes the authorizer NSU when the administrator's TIPO_NSU is not 1 and that
            // NSU is non-empty; otherwise it takes NSU_SITEF. An administrator missing from
            // ADMINISTRADORA_TIPONSU counts as type 2, so NSU_AUTORIZADOR '123' with no type row
            // gives '123', while TIPO_NSU 1 gives NSU_SITEF. The inner join to LOJA_TERMINAIS
            // drops transactions whose terminal is not registered for the origin branch.
            string query =
                    $@"SELECT
							A.*,
                            B.NSU_SITEF NSU_SITEF,
                            B.NSU_AUTORIZADOR  NSU_AUTORIZADOR,
							B.CODIGO_FILIAL_ORIGEM,
							B.PEDIDO,
							B.TIPO_PAGAMENTO,
                            B.NSU_AUTORIZADOR AS cod_autorizacao ,
							B.VALOR,
							B.DATA as DATA_TEF,
                            CASE WHEN (ISNULL(N.TIPO_NSU, 2) != 1 and (B.NSU_AUTORIZADOR ! = '' and B.NSU_AUTORIZADOR is not null ))
                                THEN B.NSU_AUTORIZADOR 
                                ELSE B.NSU_SITEF 
                            END AS NSU_TEF,
							C.CODIGO_IMPRESSORA, 
                            C.IMPRESSORA,
                            B.TERMINAL
                        FROM TEF_CANCEL A
						JOIN TEF_QUEUE B ON B.ID = A.TEF_RELATED
                        JOIN LOJA_TERMINAIS C ON C.TERMINAL = B.TERMINAL AND C.CODIGO_FILIAL = B.CODIGO_FILIAL_ORIGEM
                        LEFT JOIN ADMINISTRADORA_TIPONSU N ON N.CODIGO_ADMINISTRADORA = B.ADMINISTRADORA
						WHERE A.PROCESSADO = 0 AND B.TERMINAL = '{EscapeSql(Terminal)}'";

            return query;
        }
        

        public string GetQueryPaygo(string Terminal)
        {
            // Unlike GetQuery, NSU_SITEF is an empty string and NSU_TEF is always the authorizer
            // NSU. cod_autorizacao comes from its own TEF_QUEUE column, and the
            // ADMINISTRADORA_TIPONSU join feeds no selected column.
            string query =
                    $@"SELECT
							A.*, 
                            ''  NSU_SITEF,
                            B.NSU_AUTORIZADOR  NSU_AUTORIZADOR,
							B.CODIGO_FILIAL_ORIGEM,
                            B.cod_autorizacao,
							B.PEDIDO,
							B.TIPO_PAGAMENTO,
							B.VALOR,
							B.DATA as DATA_TEF,
                            B.NSU_AUTORIZADOR AS NSU_TEF,
							C.CODIGO_IMPRESSORA, 
                            C.IMPRESSORA,
                            B.TERMINAL
                        FROM TEF_CANCEL A
						JOIN TEF_QUEUE B ON B.ID = A.TEF_RELATED
                        JOIN LOJA_TERMINAIS C ON C.TERMINAL = B.TERMINAL AND C.CODIGO_FILIAL = B.CODIGO_FILIAL_ORIGEM
                        LEFT JOIN ADMINISTRADORA_TIPONSU N ON N.CODIGO_ADMINISTRADORA = B.ADMINISTRADORA
						WHERE A.PROCESSADO = 0 AND B.TERMINAL = '{EscapeSql(Terminal)}'";

            return query;
        }


        /// <summary>
        /// Reverses the payment of one cancelled transaction across order payments, sale payments
        /// and sale installments. It matches rows whose NUMERO_TITULO equals the transaction's
        /// authorizer NSU.
        /// </summary>
        public void ConfirmaCancelamentoTEF(string idCancel)
        {
            TableControl tab = _manager.SqlQuery($@"select TEF_RELATED from TEF_CANCEL where id = '{EscapeSql(idCancel)}'");
            // Both lookups run outside the try, so a missing cancel row or an empty TEF_RELATED
            // throws its own message unwrapped.
            if (!tab.HasRows)
                throw new DataAccessLayerException($"Informações do Cancelamento do TEF não encontradas para o id {idCancel}");

            string tefRelated = tab.GetColumn("TEF_RELATED");
            if (string.IsNullOrWhiteSpace(tefRelated))
                throw new DataAccessLayerException($"Informações do ID do TEF a ser cancelado não encontradas para o id de cancelamento {idCancel}");

            try
            {
                // The LOJA_VENDA_PGTO update reads E.VALOR and needs E.VALOR > 0, so it must run
                // before the installments are zeroed. Example: a 50 installment on a payment
                // totalling 200 leaves the payment with VALOR_CANCELADO raised by 50 and
                // TOTAL_VENDA 150. The installment then ends with VALOR 0 and VALOR_CANCELADO 50.
                // The VALOR > 0 conditions also stop a repeated call from matching rows already
                // zeroed.
                string query = $@"
                        -- LOJA_PEDIDO_PGTO
                        UPDATE B
                        SET VALOR_CANCELADO = B.VALOR, VALOR = 0
                        FROM LOJA_PEDIDO A
                        JOIN LOJA_PEDIDO_PGTO B ON B.PEDIDO = A.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = A.CODIGO_FILIAL_ORIGEM
                        JOIN TEF_QUEUE C ON C.PEDIDO = B.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = B.CODIGO_FILIAL_ORIGEM AND C.NSU_AUTORIZADOR = B.NUMERO_TITULO
                        WHERE C.ID = '{EscapeSql(tefRelated)}' AND B.VALOR > 0

                        -- LOJA_VENDA_PGTO
                        UPDATE B
                        SET VALOR_CANCELADO = B.VALOR_CANCELADO + E.VALOR, TOTAL_VENDA = B.TOTAL_VENDA - E.VALOR
                        FROM LOJA_VENDA A
                        JOIN LOJA_VENDA_PGTO B ON B.LANCAMENTO_CAIXA = A.LANCAMENTO_CAIXA AND B.CODIGO_FILIAL = A.CODIGO_FILIAL AND B.TERMINAL = A.TERMINAL
                        JOIN LOJA_VENDA_PARCELAS E ON E.LANCAMENTO_CAIXA = A.LANCAMENTO_CAIXA AND E.CODIGO_FILIAL = A.CODIGO_FILIAL AND E.TERMINAL = A.TERMINAL
                        JOIN (SELECT DISTINCT TICKET, CODIGO_FILIAL, CODIGO_FILIAL_ORIGEM, PEDIDO FROM LOJA_PEDIDO_VENDA) C ON C.TICKET = A.TICKET AND C.CODIGO_FILIAL_ORIGEM = A.CODIGO_FILIAL
                        JOIN TEF_QUEUE D ON D.PEDIDO = C.PEDIDO AND D.CODIGO_FILIAL_ORIGEM = C.CODIGO_FILIAL_ORIGEM AND D.NSU_AUTORIZADOR = E.NUMERO_TITULO
                        WHERE D.ID = '{EscapeSql(tefRelated)}' AND E.VALOR > 0

                        -- LOJA_VENDA_PARCELAS
                        UPDATE E
                        SET VALOR_CANCELADO = E.VALOR, VALOR = 0
                        FROM LOJA_VENDA A
                        JOIN LOJA_VENDA_PGTO B ON B.LANCAMENTO_CAIXA = A.LANCAMENTO_CAIXA AND B.CODIGO_FILIAL = A.CODIGO_FILIAL AND B.TERMINAL = A.TERMINAL
                        JOIN LOJA_VENDA_PARCELAS E ON E.LANCAMENTO_CAIXA = A.LANCAMENTO_CAIXA AND E.CODIGO_FILIAL = A.CODIGO_FILIAL AND E.TERMINAL = A.TERMINAL
                        JOIN (SELECT DISTINCT TICKET, CODIGO_FILIAL, CODIGO_FILIAL_ORIGEM, PEDIDO FROM LOJA_PEDIDO_VENDA) C ON C.TICKET = A.TICKET AND C.CODIGO_FILIAL_ORIGEM = A.CODIGO_FILIAL
                        JOIN TEF_QUEUE D ON D.PEDIDO = C.PEDIDO AND D.CODIGO_FILIAL_ORIGEM = C.CODIGO_FILIAL_ORIGEM AND D.NSU_AUTORIZADOR = E.NUMERO_TITULO
                        WHERE D.ID = '{EscapeSql(tefRelated)}' AND E.VALOR > 0
                         ";


                try
                {
                    _manager.SqlExecute(query);
                }
                catch (Exception ex)
                {
                    // The inner handler prefixes a retry message to the database error. The outer
                    // catch rewraps any exception into a new DataAccessLayerException with the
                    // same message text.
                    throw new DataAccessLayerException("Não foi possível excluir o Pagamento do TEF corretamente, refaça a operação." + ex.Message);
                }
            }
            catch (Exception ee)
            {
                throw new DataAccessLayerException(ee.Message);
            }
        }
        public string GetStatusTEFCancel(string id)
        {
            // Joins PROCESSADO and RESULTADO with ' - ', giving e.g. '0 - Iniciando
            // processamento...' for a new request or '-1 - ' plus the error after a failure. A
            // null RESULTADO becomes empty text.
            string query =
                $@"select retorno = convert(varchar(2), processado) + ' - ' + isnull(resultado, '') from TEF_CANCEL where id = '{EscapeSql(id)}'";

            string returnValue = _manager.SqlQueryUniq(query);

            return returnValue;
        }
        public string GetCupomclienteTEFCancel(string id)
        {
            string query =
                $@"select CUPOM_CANCEL_CLIENTE from TEF_CANCEL where id = '{EscapeSql(id)}'";

            string returnValue = _manager.SqlQueryUniq(query);

            return returnValue;
        }
        public List<FilaTEFCancel> GetTEFCancelPendenteSitef(string terminal)
        {
            TableControl tab = _manager.SqlQuery(GetQuery(terminal));

            return ConvertData(tab.DataTable);
        }
        public List<FilaTEFCancel> GetTEFCancelPendentePaygo(string terminal)
        {
            TableControl tab = _manager.SqlQuery(GetQueryPaygo(terminal));

            return ConvertData(tab.DataTable);
        }
        public void GravaConclusaoCancel(string id, string strCupom_Cliente, string strCupom_Loja, string strNSU_Cancel, string strData_Hora_Transacao)
        {
            // Receipt texts have single quotes removed rather than doubled, so stored receipts
            // lose apostrophes; the other values are escaped. PROCESSADO 1 takes the row out of
            // both pending queries.
            _manager.SqlExecute($@"update TEF_CANCEL set 
                                    resultado = 'Cancelado com sucesso.', 
                                    cupom_cancel_cliente = '{strCupom_Cliente.Replace("'", "")}',
                                    cupom_cancel_loja = '{strCupom_Loja.Replace("'", "")}',
                                    nsu_cancel = '{EscapeSql(strNSU_Cancel)}',
                                    data_hora_transacao = '{EscapeSql(strData_Hora_Transacao)}',
                                    processado = 1
                                    where id = '{EscapeSql(id)}'");
        }
        public void GravaResultadoErroCancel(string id, string mensagem)
        {
            // PROCESSADO -1 marks failure and, since the pending queries read only PROCESSADO 0,
            // the row is not offered again. Receipt, NSU and timestamp fields go back to null.
            _manager.SqlExecute($@"update TEF_CANCEL set 
                                        resultado = '{EscapeSql(mensagem)}', 
                                        cupom_cancel_cliente = null,
                                        cupom_cancel_loja = null,
                                        nsu_cancel = null,
                                        data_hora_transacao = null,
                                        processado = -1    
                                    where id = '{EscapeSql(id)}'");

        }
        public void GravaStatusCancel(string id, string mensagem)
        {
            // Only RESULTADO changes, so the row stays pending and GetStatusTEFCancel shows the
            // new text with the unchanged PROCESSADO.
            _manager.SqlExecute($@"update TEF_CANCEL set resultado = '{EscapeSql(mensagem)}' where id = '{EscapeSql(id)}'");
        }
        public void InsertTEFCancel(string id, string IDTEFRelacionado)
        {
            // INSERT...SELECT copies TEF_RELATED and terminal from the TEF_QUEUE row. If no queue
            // row has that ID, nothing is inserted and no error arises here. The caller supplies
            // the cancel id that the status and confirmation methods later look up.
            string query =
                    $@"INSERT INTO [TEF_CANCEL]
                                    (
								        ID, 
								        TEF_RELATED,                                 
								        DATA,
								        PROCESSADO,
								        RESULTADO , 
								        CUPOM_CANCEL_CLIENTE , 
								        CUPOM_CANCEL_LOJA , 
								        NSU_CANCEL,
								        DATA_HORA_TRANSACAO,
								        terminal
									)
                                    SELECT 
	                                    ID = '{EscapeSql(id)}',
								        TEF_RELATED = A.ID,
							            DATA = GETDATE(),
								        PROCESSADO = 0,
								        RESULTADO = 'Iniciando processamento de Cancelamento. Aguardando serviço.', 
								        CUPOM_CANCEL_CLIENTE = NULL, 
								        CUPOM_CANCEL_LOJA = NULL, 
								        NSU_CANCEL = NULL, 
								        DATA_HORA_TRANSACAO = NULL,
								        terminal
								    FROM TEF_QUEUE A
								        WHERE A.ID = '{EscapeSql(IDTEFRelacionado)}'
                                    ";

            _manager.SqlExecute(query);
        }
    }
}
