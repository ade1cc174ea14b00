/*
 * Reads and changes rows of the TEF_QUEUE table, plus linked TEF_CANCEL and loja_pedido_pgto rows,
 * by building SQL text and running it through one shared Manager. InsertTEF adds a row with
 * PROCESSADO 0, and GetQuery (used by GetTEFPendente) picks up such rows for given terminals.
 * GravaConclusao, GravaResultadoErro, AbortarTEF and CancelarRequisicaoTEF then move rows to 1 or
 * -1, and ConfirmaPagamentoTEF turns a concluded row into a loja_pedido_pgto installment.
 * GetTEFByPedido, GetTEFByNota and GetTEFByTerminais each run a select and then an update over the
 * same filter, so a returned row is flagged and later calls skip it. Text values go through
 * EscapeSql, SqlLiteral or SqlList before being spliced in, and ConvertData maps result tables to
 * FilaTEF lists.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace jalriren.libvloja
{
    public class TEF : ITEF
    {

        /// <summary>
        /// Single gateway for SQL execution, configuration (Config) and payment lookups (Payment);
        /// it is set only by the constructors and shared by every method.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Builds its own Manager, so this instance uses whatever configuration a fresh Manager
        /// loads.
        /// </summary>
        public TEF() : this(new Manager()) { }

        public TEF(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit between quotes in SQL, e.g. d'agua
        /// becomes d''agua. A null input returns null, and concatenating null gives an empty
        /// string, so the SQL ends up comparing with ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns one value into a SQL literal. The text is trimmed first. If it parses as a long,
        /// it is emitted bare, e.g. " 0042 " gives 42. If it is already wrapped in quotes, the
        /// wrapper is removed and doubled quotes are undone before escaping again, so 'ab''c' stays
        /// 'ab''c' rather than being double-escaped. Anything else is quoted, e.g. A1 gives 'A1'.
        /// Null or empty gives '', and a number too large for long fails the parse and is quoted.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            long number;
            string text = (value ?? string.Empty).Trim();
            if (long.TryParse(text, out number))
                return number.ToString();
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
                text = text.Substring(1, text.Length - 2).Replace("''", "'");
            return "'" + EscapeSql(text) + "'";
        }

        /// <summary>
        /// Builds the body of an SQL IN list from comma-separated text, passing each piece through
        /// SqlLiteral. For example "01, 02,A" gives 1,2,'A'; the leading zeros go because each
        /// numeric piece is re-emitted as a long. Null or empty input gives a single '' item.
        /// </summary>
        private static string SqlList(string values)
        {
            return string.Join(",", (values ?? string.Empty).Split(',').Select(SqlLiteral));
        }

        /// <summary>
        /// Maps every row of a result table to a FilaTEF. The table must carry all the columns
        /// named here, including CODIGO_IMPRESSORA and IMPRESSORA, which is why every query fed to
        /// this method selects them (as '' where no printer is joined). Get uses select * instead
        /// and maps its row itself.
        /// </summary>
        public List<FilaTEF> ConvertData(DataTable dt)
        {
            // A database NULL arrives as DBNull.Value, not null, so the ?. guards do not fire.
            // DBNull.ToString() is empty, and such fields become "". The numeric, date and Guid
            // fields go through the ToInt32/ToDecimal/ToDateTime/ToGuid extensions on that text.
            List<FilaTEF> result = (from DataRow item in dt.Select().ToList()
                                    select new FilaTEF
                                    {
                                        // TerminalTef reads column "Terminal". DataRow name lookup
                                        // falls back to a case-insensitive match, so this is the
                                        // TERMINAL column, taken here without the TrimEnd applied
                                        // to Terminal above.
                                        CodigoAutorizacao = item["COD_AUTORIZACAO"]?.ToString().TrimEnd(),
                                        CodigoFilialOrigem = item["CODIGO_FILIAL_ORIGEM"]?.ToString().TrimEnd(),
                                        CupomCliente = item["CUPOM_CLIENTE"]?.ToString().TrimEnd(),
                                        CupomFiscal = item["CUPOMFISCAL"]?.ToString().TrimEnd(),
                                        CupomLoja = item["CUPOM_LOJA"]?.ToString().TrimEnd(),
                                        Data = item["DATA"].ToString().TrimEnd().ToDateTime(),
                                        DataHoraTransacao = item["DATA_HORA_TRANSACAO"]?.ToString().TrimEnd(),
                                        ID = item["ID"].ToString().TrimEnd().ToGuid(),
                                        NSU_Autorizador = item["NSU_AUTORIZADOR"]?.ToString().TrimEnd(),
                                        NSU_SiTef = item["NSU_SITEF"]?.ToString().TrimEnd(),
                                        Operador = item["OPERADOR"]?.ToString().TrimEnd(),
                                        Parcelas = item["PARCELAS"].ToString().TrimEnd().ToInt32(),
                                        Pedido = item["PEDIDO"].ToString().TrimEnd().ToInt32(),
                                        Processado = item["PROCESSADO"].ToString().TrimEnd().ToInt32(),
                                        Resultado = item["RESULTADO"]?.ToString().TrimEnd(),
                                        Terminal = item["TERMINAL"]?.ToString().TrimEnd(),
                                        TipoPagamento = item["TIPO_PAGAMENTO"]?.ToString().TrimEnd(),
                                        Valor = item["VALOR"].ToString().TrimEnd().ToDecimal(),
                                        Reimprimir = item["REIMPRIMIR"].ToInt32(0),
                                        TerminalTef = new entities.Terminal() { Codigo = item["Terminal"]?.ToString(), Impressora = item["IMPRESSORA"]?.ToString().TrimEnd(),CodigoImpressora = item["CODIGO_IMPRESSORA"]?.ToString().TrimEnd() }
                                    }).ToList();
            return result;
        }

        /// <summary>
        /// Sets or clears the AbortarTEF flag for one queue row. Aborting also sets processado = 1,
        /// so GetQuery (PROCESSADO = 0) stops returning the row. Clearing the flag leaves
        /// processado as it is. For abortar = true the text is "update tef_queue set AbortarTEF = 1
        /// , processado = 1  where id = '...'".
        /// </summary>
        public void AbortarTEF(string TEFID, bool abortar)
        {
            string query = "update tef_queue set AbortarTEF = " + (abortar ? "1" : "0") + " " + (abortar ? ", processado = 1 " : "") +
                " where id = '" + EscapeSql(TEFID) + "'";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// True when a row with this id has AbortarTEF = 1. An unknown id counts zero and gives
        /// false.
        /// </summary>
        public bool TEFAbortado(string TEFID)
        {
            string query = "select count(*) from tef_queue where  AbortarTEF = 1 and id = '" + EscapeSql(TEFID) + "'";
            return _manager.SqlQueryUniq(query).ToInt32(0) > 0;
        }

        /// <summary>
        /// Fetches the rows GetQuery selects for the terminal list and maps them with ConvertData.
        /// </summary>
        public List<FilaTEF> GetTEFPendente(string terminal)
        {
            TableControl data = _manager.SqlQuery(GetQuery(terminal));
            return ConvertData(data.DataTable);
        }

        /// <summary>
        /// Runs the same query and mapping as GetTEFPendente.
        /// </summary>
        public List<FilaTEF> GetTEFPendenteByAPI(string terminal)
        {
            TableControl data = _manager.SqlQuery(GetQuery(terminal));
            return ConvertData(data.DataTable);
        }

        /// <summary>
        /// Returns the queue rows of one pedido that have processado 1, payment type D or C, and no
        /// cancel coupon in TEF_CANCEL; the left join keeps rows with no cancel record at all. The
        /// printer columns are selected as '' so ConvertData finds them.
        /// </summary>
        public List<FilaTEF> GetTEFByPedido(string pedido)
        {
            string query = @"SELECT 
                            tq.ID, tq.CODIGO_FILIAL_ORIGEM, tq.PEDIDO, tq.TIPO_PAGAMENTO, tq.PARCELAS, tq.VALOR, 
                            tq.CUPOMFISCAL, tq.OPERADOR, tq.TERMINAL, tq.DATA, tq.PROCESSADO, 
                            tq.RESULTADO, tq.CUPOM_CLIENTE, tq.CUPOM_LOJA, tq.NSU_SITEF, tq.NSU_AUTORIZADOR, 
                            tq.COD_AUTORIZACAO, tq.DATA_HORA_TRANSACAO, ISNULL(tq.REIMPRIMIR, 1) AS REIMPRIMIR,
                            '' CODIGO_IMPRESSORA, '' IMPRESSORA
                        FROM TEF_QUEUE  tq left join TEF_CANCEL tc on tq.ID = tc.TEF_RELATED
                        WHERE    tc.CUPOM_CANCEL_CLIENTE is null   and tq.Pedido  = '" + EscapeSql(pedido) + @"' and 
                        tq.processado = '1' and (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')  ";
            // The rows are read before the update below, so the caller still gets them with
            // PROCESSADO 1.
            TableControl data = _manager.SqlQuery(query);

            // Uses the same filter as the select to move the matched rows to processado 5. A
            // second call for the same pedido then finds nothing, because the filter requires
            // processado 1.
            string updateQuery = @"update  TEF_QUEUE set processado = '5' where  ID in (SELECT   tq.ID 
                        FROM TEF_QUEUE  tq left join TEF_CANCEL tc on tq.ID = tc.TEF_RELATED
                        WHERE    tc.CUPOM_CANCEL_CLIENTE is null   and tq.Pedido  = '" + EscapeSql(pedido) + @"' and 
                        tq.processado = '1' and (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C'))  ";

            // The update is sent through SqlQueryUniq, and its return value is not used.
            _manager.SqlQueryUniq(updateQuery);

            // Maps the table read before the update, so the returned objects show the state before
            // the update.
            return ConvertData(data.DataTable);
        }

        /// <summary>
        /// Finds reprint candidates (REIMPRIMIR = 1, processado 1, type D or C, not cancelled, not
        /// closed by CancelarRequisicaoTEF, with a customer coupon) for a fiscal document number
        /// and series. The rows are reached through loja_venda_pgto, loja_venda and loja_pedido to
        /// the pedido's queue rows. It then flags them so they are returned only once.
        /// </summary>
        public List<FilaTEF> GetTEFByNota(string nota, string serie)
        {
            string query = string.Empty;

            // The TabelaSat setting picks the query set. When true, the LOJA_NOTA_FISCAL path is
            // combined with a LOJA_CF_SAT path; when false, only LOJA_NOTA_FISCAL is searched.
            bool tabelaSat = _manager.Config.TabelaSat;

            if (tabelaSat)
            {
                // In the SAT half, nota is compared through SqlLiteral, so "123" is sent as the
                // bare number 123 against CF_NUMERO. The nota-fiscal half always quotes it as
                // '123'. UNION drops rows found by both halves.
                query = @"					select tq.ID, tq.CODIGO_FILIAL_ORIGEM, tq.PEDIDO, tq.TIPO_PAGAMENTO, tq.PARCELAS, tq.VALOR, 
                            tq.CUPOMFISCAL, tq.OPERADOR, tq.TERMINAL, tq.DATA, tq.PROCESSADO, 
                            tq.RESULTADO, tq.CUPOM_CLIENTE, tq.CUPOM_LOJA, tq.NSU_SITEF, tq.NSU_AUTORIZADOR, 
                            tq.COD_AUTORIZACAO, tq.DATA_HORA_TRANSACAO, ISNULL(tq.REIMPRIMIR, 1) AS REIMPRIMIR,
                            '' CODIGO_IMPRESSORA, '' IMPRESSORA
	                        from LOJA_NOTA_FISCAL lnf
	                        join  LOJA_VENDA_PGTO lvg on lvg.NUMERO_FISCAL_VENDA = lnf.NF_NUMERO and lvg.SERIE_NF_SAIDA = lnf.SERIE_NF
	                        join LOJA_VENDA  lv on lv.TERMINAL = lvg.TERMINAL and lv.CODIGO_FILIAL = lvg.CODIGO_FILIAL  and lv.LANCAMENTO_CAIXA = lvg.LANCAMENTO_CAIXA 
	                        join LOJA_PEDIDO lp on lp.TICKET_VENDA = LV.TICKET  
	                        JOIN TEF_QUEUE  tq ON lp.PEDIDO = tq.PEDIDO and lnf.NF_NUMERO = '" + EscapeSql(nota) + @"'
							and lnf.SERIE_NF = '" + EscapeSql(serie) + @"'
							left JOIN TEF_CANCEL TC on TC.TEF_RELATED = tq.ID
	                        WHERE tq.REIMPRIMIR = 1  and   tq.processado = 1 and TC.CUPOM_CANCEL_CLIENTE IS NULL
	                        AND (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')
							  and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') 
                            and  REIMPRIMIR = 1
							  and tq.Cupom_cliente is not null 
	                        UNION
	                        select tq.ID, tq.CODIGO_FILIAL_ORIGEM, tq.PEDIDO, tq.TIPO_PAGAMENTO, tq.PARCELAS, tq.VALOR, 
                            tq.CUPOMFISCAL, tq.OPERADOR, tq.TERMINAL, tq.DATA, tq.PROCESSADO, 
                            tq.RESULTADO, tq.CUPOM_CLIENTE, tq.CUPOM_LOJA, tq.NSU_SITEF, tq.NSU_AUTORIZADOR, 
                            tq.COD_AUTORIZACAO, tq.DATA_HORA_TRANSACAO, ISNULL(tq.REIMPRIMIR, 1) AS REIMPRIMIR,
                            '' CODIGO_IMPRESSORA, '' IMPRESSORA
	                        from LOJA_CF_SAT lnf
	                        join  LOJA_VENDA_PGTO lvg on LVG.GUID_VENDA_SAT = lnf.GUID_VENDA_SAT
	                        join LOJA_VENDA  lv on lv.TERMINAL = lvg.TERMINAL and 
	                        lv.CODIGO_FILIAL = lvg.CODIGO_FILIAL  and lv.LANCAMENTO_CAIXA = lvg.LANCAMENTO_CAIXA 
	                        join LOJA_PEDIDO lp on lp.TICKET_VENDA = LV.TICKET  
	                        JOIN TEF_QUEUE  tq ON lp.PEDIDO = tq.PEDIDO
							left JOIN TEF_CANCEL TC on TC.TEF_RELATED = tq.ID
	                        WHERE    tq.processado = 1 and lnf.CF_NUMERO =  " + SqlLiteral(nota) + " and lnf.SERIE_NF = '" + EscapeSql(serie) + @"' 
							  and TC.CUPOM_CANCEL_CLIENTE IS NULL  AND (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')
							  and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') 
                              and  REIMPRIMIR = 1  
							  and tq.Cupom_cliente is not null ";

                // The select runs before the update so the rows are captured while REIMPRIMIR is
                // still 1.
                TableControl data = _manager.SqlQuery(query);

                // Repeats the select's two filters to pick the same IDs and sets REIMPRIMIR to
                // NULL. A NULL never satisfies REIMPRIMIR = 1, so these rows drop out of later
                // calls here and in GetTEFByTerminais.
                string updateQuery = @"
                            update  TEF_QUEUE set  REIMPRIMIR = null where  ID in (  
                            select tq.ID 
	                        from LOJA_NOTA_FISCAL lnf
	                        join  LOJA_VENDA_PGTO lvg on lvg.NUMERO_FISCAL_VENDA = lnf.NF_NUMERO and lvg.SERIE_NF_SAIDA = lnf.SERIE_NF
	                        join LOJA_VENDA  lv on lv.TERMINAL = lvg.TERMINAL and lv.CODIGO_FILIAL = lvg.CODIGO_FILIAL  and lv.LANCAMENTO_CAIXA = lvg.LANCAMENTO_CAIXA 
	                        join LOJA_PEDIDO lp on lp.TICKET_VENDA = LV.TICKET  
	                        JOIN TEF_QUEUE  tq ON lp.PEDIDO = tq.PEDIDO and lnf.NF_NUMERO = '" + EscapeSql(nota) + @"'
							and lnf.SERIE_NF = '" + EscapeSql(serie) + @"'
							left JOIN TEF_CANCEL TC on TC.TEF_RELATED = tq.ID
	                        WHERE tq.REIMPRIMIR = 1  and   tq.processado = '1' and TC.CUPOM_CANCEL_CLIENTE IS NULL
	                        AND (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')
							  and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') 
							  and tq.Cupom_cliente is not null 
	                        UNION
	                        select tq.ID 
	                        from LOJA_CF_SAT lnf
	                        join  LOJA_VENDA_PGTO lvg on LVG.GUID_VENDA_SAT = lnf.GUID_VENDA_SAT
	                        join LOJA_VENDA  lv on lv.TERMINAL = lvg.TERMINAL and 
	                        lv.CODIGO_FILIAL = lvg.CODIGO_FILIAL  and lv.LANCAMENTO_CAIXA = lvg.LANCAMENTO_CAIXA 
	                        join LOJA_PEDIDO lp on lp.TICKET_VENDA = LV.TICKET  
	                        JOIN TEF_QUEUE  tq ON lp.PEDIDO = tq.PEDIDO
							left JOIN TEF_CANCEL TC on TC.TEF_RELATED = tq.ID
	                        WHERE    tq.processado = 1 and lnf.CF_NUMERO =  " + SqlLiteral(nota) + " and lnf.SERIE_NF = '" + EscapeSql(serie) + @"' 
							  and TC.CUPOM_CANCEL_CLIENTE IS NULL  AND (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')
							  and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') 
                              and  REIMPRIMIR = 1 
							  and tq.Cupom_cliente is not null )";

                // The update is sent through SqlQueryUniq, and its result is not used.
                _manager.SqlQueryUniq(updateQuery);

                // Returns the rows captured before the update.
                return ConvertData(data.DataTable);
            }
            else
            {
                // Same nota-fiscal lookup as the first half of the SAT query, without the
                // LOJA_CF_SAT part.
                query = @"
						 	select tq.ID, tq.CODIGO_FILIAL_ORIGEM, tq.PEDIDO, tq.TIPO_PAGAMENTO, tq.PARCELAS, tq.VALOR, 
                            tq.CUPOMFISCAL, tq.OPERADOR, tq.TERMINAL, tq.DATA, tq.PROCESSADO, 
                            tq.RESULTADO, tq.CUPOM_CLIENTE, tq.CUPOM_LOJA, tq.NSU_SITEF, tq.NSU_AUTORIZADOR, 
                            tq.COD_AUTORIZACAO, tq.DATA_HORA_TRANSACAO, ISNULL(tq.REIMPRIMIR, 1) AS REIMPRIMIR,
                            '' CODIGO_IMPRESSORA, '' IMPRESSORA
	                        from LOJA_NOTA_FISCAL lnf
	                        join  LOJA_VENDA_PGTO lvg on lvg.NUMERO_FISCAL_VENDA = lnf.NF_NUMERO and lvg.SERIE_NF_SAIDA = lnf.SERIE_NF
	                        join LOJA_VENDA  lv on lv.TERMINAL = lvg.TERMINAL and lv.CODIGO_FILIAL = lvg.CODIGO_FILIAL  and lv.LANCAMENTO_CAIXA = lvg.LANCAMENTO_CAIXA 
	                        join LOJA_PEDIDO lp on lp.TICKET_VENDA = LV.TICKET  
	                        JOIN TEF_QUEUE  tq ON lp.PEDIDO = tq.PEDIDO and lnf.NF_NUMERO = '" + EscapeSql(nota) + @"'
							and lnf.SERIE_NF = '" + EscapeSql(serie) + @"'
							left JOIN TEF_CANCEL TC on TC.TEF_RELATED = tq.ID
	                        WHERE tq.REIMPRIMIR = 1  and   tq.processado = 1 and TC.CUPOM_CANCEL_CLIENTE IS NULL
	                        AND (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')
							  and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') 
                            and  REIMPRIMIR = 1 and tq.Cupom_cliente is not null ";

                // Read before the update, as in the SAT branch.
                TableControl data = _manager.SqlQuery(query);

                // In this branch the matched rows get REIMPRIMIR = 0 instead of NULL. Either way
                // they no longer match REIMPRIMIR = 1.
                string updateQuery = @"
                            update  TEF_QUEUE set  REIMPRIMIR = 0 where  ID in (  
                            select tq.ID 
	                        from LOJA_NOTA_FISCAL lnf
	                        join  LOJA_VENDA_PGTO lvg on lvg.NUMERO_FISCAL_VENDA = lnf.NF_NUMERO and lvg.SERIE_NF_SAIDA = lnf.SERIE_NF
	                        join LOJA_VENDA  lv on lv.TERMINAL = lvg.TERMINAL and lv.CODIGO_FILIAL = lvg.CODIGO_FILIAL  and lv.LANCAMENTO_CAIXA = lvg.LANCAMENTO_CAIXA 
	                        join LOJA_PEDIDO lp on lp.TICKET_VENDA = LV.TICKET  
	                        JOIN TEF_QUEUE  tq ON lp.PEDIDO = tq.PEDIDO and lnf.NF_NUMERO = '" + EscapeSql(nota) + @"'
							and lnf.SERIE_NF = '" + EscapeSql(serie) + @"'
							left JOIN TEF_CANCEL TC on TC.TEF_RELATED = tq.ID
	                        WHERE tq.REIMPRIMIR = 1  and   tq.processado = '1' and TC.CUPOM_CANCEL_CLIENTE IS NULL
	                        AND (Tipo_pagamento = 'D' OR Tipo_pagamento = 'C')
							  and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') 
							  and tq.Cupom_cliente is not null  )";
                // The update is sent through SqlQueryUniq, and its result is not used.
                _manager.SqlQueryUniq(updateQuery);

                // Returns the rows captured before REIMPRIMIR was changed.
                return ConvertData(data.DataTable);
            }
        }

        /// <summary>
        /// Loads one queue row by id with select *, mapping it here instead of through ConvertData.
        /// CodigoAutorizacao, the NSU fields, CodigoFilialOrigem and TerminalTef are therefore left
        /// at their defaults. FirstOrDefault returns null when no row has this id.
        /// </summary>
        public FilaTEF Get(string id)
        {
            string query = "select top 1 * from tef_queue where id = '" + EscapeSql(id) + "'";
            TableControl data = _manager.SqlQuery(query);
            return (from DataRow item in data.DataTable.Select().ToList()
                    select new FilaTEF
                    {
                        CupomCliente = item["CUPOM_CLIENTE"]?.ToString().TrimEnd(),
                        CupomFiscal = item["CUPOMFISCAL"]?.ToString().TrimEnd(),
                        CupomLoja = item["CUPOM_LOJA"]?.ToString().TrimEnd(),
                        Data = item["DATA"].ToString().TrimEnd().ToDateTime(),
                        DataHoraTransacao = item["DATA_HORA_TRANSACAO"]?.ToString().TrimEnd(),
                        ID = item["ID"].ToString().TrimEnd().ToGuid(),
                        Operador = item["OPERADOR"]?.ToString().TrimEnd(),
                        Parcelas = item["PARCELAS"].ToString().TrimEnd().ToInt32(),
                        Pedido = item["PEDIDO"].ToString().TrimEnd().ToInt32(),
                        Processado = item["PROCESSADO"].ToString().TrimEnd().ToInt32(),
                        Resultado = item["RESULTADO"]?.ToString().TrimEnd(),
                        Terminal = item["TERMINAL"]?.ToString().TrimEnd(),
                        TipoPagamento = item["TIPO_PAGAMENTO"]?.ToString().TrimEnd(),
                        Valor = item["VALOR"].ToString().TrimEnd().ToDecimal(),
                        Reimprimir = item["REIMPRIMIR"].ToInt32(0)
                    }).FirstOrDefault();
        }

        /// <summary>
        /// Builds the pending-work query: rows with PROCESSADO 0 whose TERMINAL is in the
        /// comma-separated list, e.g. "3,5" gives IN (3,5). The inner join to Loja_Terminais on
        /// terminal and filial supplies the printer columns. It also drops queue rows whose
        /// terminal has no Loja_Terminais entry for that filial.
        /// </summary>
        public string GetQuery(string Terminal)
        {
            string query = @"SELECT 
                            tq.ID, tq.CODIGO_FILIAL_ORIGEM, tq.PEDIDO, tq.TIPO_PAGAMENTO, tq.PARCELAS, tq.VALOR, 
                            tq.CUPOMFISCAL, tq.OPERADOR, tq.TERMINAL, tq.DATA, tq.PROCESSADO, 
                            tq.RESULTADO, tq.CUPOM_CLIENTE, tq.CUPOM_LOJA, tq.NSU_SITEF, tq.NSU_AUTORIZADOR, 
                            tq.COD_AUTORIZACAO, tq.DATA_HORA_TRANSACAO, ISNULL(tq.REIMPRIMIR, 1) AS REIMPRIMIR,
							lt.CODIGO_IMPRESSORA, lt.IMPRESSORA
                        FROM TEF_QUEUE tq
                            INNER JOIN Loja_Terminais lt ON lt.Terminal = tq.Terminal and lt.CODIGO_FILIAL = tq.CODIGO_FILIAL_ORIGEM
                        WHERE PROCESSADO = 0 AND tq.TERMINAL in (" + SqlList(Terminal) + ")";

            return query;
        }

        /// <summary>
        /// Overwrites only the resultado text. processado is left unchanged, so a pending row stays
        /// pending.
        /// </summary>
        public void GravaStatus(string id, string mensagem)
        {
            _manager.SqlExecute("update TEF_QUEUE set resultado = '" + EscapeSql(mensagem) + "' where id = '" + EscapeSql(id) + "'");
        }

        /// <summary>
        /// Marks a row as failed with processado -1 and the given message. With zerarDados (the
        /// default), the coupon, NSU, authorisation, date/time and administradora columns are also
        /// set to NULL. With false, they keep whatever GravaConclusao or SaveTEFAdministradora
        /// wrote.
        /// </summary>
        public void GravaResultadoErro(string id, string mensagem, bool zerarDados = true)
        {
            if (zerarDados)
                _manager.SqlExecute(@"update TEF_QUEUE set 
                                        resultado = '" + EscapeSql(mensagem) + @"', 
                                        cupom_cliente = null,
                                        cupom_loja = null,
                                        nsu_sitef = null,
                                        nsu_autorizador = null,
                                        cod_autorizacao = null,
                                        data_hora_transacao = null,
                                        administradora = null,
                                        processado = -1    
                                    where id = '" + EscapeSql(id) + "'");
            else
                _manager.SqlExecute(@"update TEF_QUEUE set 
                                        resultado = '" + EscapeSql(mensagem) + @"', 
                                        processado = -1    
                                    where id = '" + EscapeSql(id) + "'");
        }

        /// <summary>
        /// Sets reimprimir to 2, one of the two values GetTEFByTerminais selects.
        /// InsertTEFReimprimir writes the same value.
        /// </summary>
        public void GravaReimpresso(string id)
        {
            _manager.SqlExecute(@"update TEF_QUEUE set   reimprimir = 2  where id = '" + EscapeSql(id) + "'");

        }

        /// <summary>
        /// Records a completed transaction: processado 1 and the fixed text 'Processado com
        /// sucesso.', which GetStatusTEF compares against. The coupon texts have their quotes
        /// removed rather than doubled. The other values are escaped, and a null value is written
        /// as ''. strNomeBandeira is stored in codigo_instituicao. With Rede, REIMPRIMIR is also
        /// set to 0, which keeps the row out of GetTEFByNota and GetTEFByTerminais.
        /// </summary>
        public void GravaConclusao(string id, string strResultado, string strCupom_Cliente, string strCupom_Loja, string strNSU_SITEF, string strNSU_Autorizador, string strCod_Autorizacao, string strData_Hora_Transacao, string strAdministradora, string strNomeInstituicao, string strNomeBandeira, bool Rede= false)
        {
            string query = $@"update TEF_QUEUE set 
                                    resultado = 'Processado com sucesso.', 
                                    cupom_cliente = '{strCupom_Cliente?.Replace("'", "")}',
                                    cupom_loja = '{strCupom_Loja?.Replace("'", "")}',
                                    nsu_sitef = '{EscapeSql(strNSU_SITEF)}',
                                    nsu_autorizador = '{EscapeSql(strNSU_Autorizador)}',
                                    cod_autorizacao = '{EscapeSql(strCod_Autorizacao)}',
                                    data_hora_transacao = '{EscapeSql(strData_Hora_Transacao)}',
                                    administradora = '{EscapeSql(strAdministradora)}',
                                    nome_instituicao = '{EscapeSql(strNomeInstituicao)}',
                                    codigo_instituicao = '{EscapeSql(strNomeBandeira)}',
                                    processado = 1
                                    {(Rede ? ",REIMPRIMIR = 0" : "")}
                                    where id = '{EscapeSql(id)}'";

            _manager.SqlExecute(query);
        }

        public void InsertTEF(string id, string Pedido, string TipoPagamento, int NumeroParcelas, decimal ValorAPagar)
        {
            // The pedido is loaded on every call, even when ValorAPagar is positive and its totals
            // are not needed.
            jalriren.entities.Pedido pedido = new jalriren.libvloja.Pedido().Get(Pedido);

            decimal valor = ValorAPagar;
            // A zero or negative amount means "charge what is still open", e.g. Total 150 and Pago
            // 40 give 110.
            if (valor <= 0)
                valor = pedido.Total - pedido.Pago;

            // Creates the row as PROCESSADO 0 with reimprimir 1 and DATA from the server clock, so
            // GetQuery picks it up. The pedido number is written to both PEDIDO and CUPOMFISCAL.
            // Filial, operator and terminal come from Manager.Config. The amount text is made
            // dot-decimal: with a comma-decimal culture, 1234,56 becomes 1234.56.
            string sql = string.Format(@"INSERT INTO [TEF_QUEUE]
                                    (
                                    ID, CODIGO_FILIAL_ORIGEM, 
                                    PEDIDO, TIPO_PAGAMENTO, 
                                    PARCELAS, VALOR, 
                                    CUPOMFISCAL, OPERADOR, TERMINAL, DATA, PROCESSADO, 
                                    RESULTADO, CUPOM_CLIENTE, CUPOM_LOJA, NSU_SITEF, NSU_AUTORIZADOR, 
                                    COD_AUTORIZACAO, DATA_HORA_TRANSACAO,reimprimir
                                    )
                                    SELECT 
	                                    ID = '{0}', CODIGO_FILIAL_ORIGEM = '{1}', 
                                        PEDIDO = '{2}', TIPO_PAGAMENTO = '{3}', 
                                        PARCELAS = '{4}', VALOR = '{5}', 
	                                    CUPOMFISCAL = '{6}', OPERADOR = '{7}', TERMINAL = '{8}', DATA = GETDATE(), PROCESSADO = 0, 
	                                    RESULTADO = NULL, CUPOM_CLIENTE = NULL, CUPOM_LOJA = NULL, NSU_SITEF = NULL, NSU_AUTORIZADOR = NULL, 
	                                    COD_AUTORIZACAO = NULL, DATA_HORA_TRANSACAO = NULL,1
                                    ", EscapeSql(id), _manager.Config.CodLoja, EscapeSql(Pedido), EscapeSql(TipoPagamento), NumeroParcelas, valor.ToString().Replace(".", "").Replace(",", "."), EscapeSql(Pedido), _manager.Config.CodVendedor, _manager.Config.Terminal);

            _manager.SqlExecute(sql);
        }

        public string GetStatusTEF(string id)
        {
            // Returns processado and resultado joined as one string, e.g. processado -1 and
            // resultado "x" give "-1 - x". A NULL resultado contributes ''.
            string sql = @"select retorno = convert(varchar(2), processado) + ' - ' + isnull(resultado, '') from TEF_QUEUE where id = '" + EscapeSql(id) + "'";
            var result = _manager.SqlQueryUniq(sql);
            // Only the exact success text written by GravaConclusao, prefixed by processado 1,
            // triggers the total below.
            if (result == "1 - Processado com sucesso.")
            {
                // Sums every loja_pedido_pgto amount of the pedido this queue row belongs to and
                // stores it in the shared Payment.ParcTot. Checking the status therefore also
                // refreshes that total.
                string query = $"select sum(a.valor) from loja_pedido_pgto a join tef_queue b on a.pedido = b.pedido where b.id = '{EscapeSql(id)}'";
                var totalpago = _manager.SqlQueryUniq(query);
                _manager.Payment.ParcTot = totalpago.ToDouble(0);
            }
            return result;
        }

        public void UpdateFormaPgto(entities.Pedido pedido)
        {
            // Writes the pedido's payment-condition code to loja_pedido, matched by filial and
            // pedido number.
            string query = "update loja_pedido set cod_forma_pgto = '" + pedido.CondicaoPagamento.Codigo + "' where codigo_filial_origem = '" + pedido.Filial.Codigo + "' and pedido = '" + pedido.Numero + "'";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Turns a concluded queue row into a loja_pedido_pgto installment. The installment takes
        /// the row's payment type, amount, installment count, authorisation code and NSU. Calling
        /// it again for the same row does nothing, because the early return below finds the
        /// existing payment.
        /// </summary>
        public void ConfirmaPagamentoTEF(string idSiTef, string pedido)
        {
            string tipoCreditoTEF = _manager.Config.TipoCreditoTef;
            string tipoDebitoTEF = _manager.Config.TipoDebitoTef;

            // The configured credit and debit payment types fall back to "A" and "E" when empty.
            tipoCreditoTEF = string.IsNullOrEmpty(tipoCreditoTEF) ? "A" : tipoCreditoTEF;
            tipoDebitoTEF = string.IsNullOrEmpty(tipoDebitoTEF) ? "E" : tipoDebitoTEF;

            TableControl teftable = _manager.SqlQuery("select * from TEF_QUEUE where id = '" + EscapeSql(idSiTef) + "'");
            // An unknown queue id is an error rather than a silent no-op.
            if (!teftable.HasRows)
                throw new DataAccessLayerException("Informações do TEF não encontradas para o id " + idSiTef);

            // TIPO_PAGAMENTO "D" maps to the debit type, and any other value maps to the credit
            // type.
            string tipoPgto = teftable.GetColumn("TIPO_PAGAMENTO") == "D" ? tipoDebitoTEF : tipoCreditoTEF;
            string codAutorizacao = teftable.GetColumn("COD_AUTORIZACAO");
            string settlement = teftable.GetColumn("PARCELAS");
            string valor = teftable.GetColumn("VALOR");
            string nsu_autorizador = teftable.GetColumn("NSU_AUTORIZADOR");

            var ad = teftable.GetColumn("ADMINISTRADORA");

            var listaPayment = _manager.Payment.GetAllByPedido(pedido);

            // Stops when the pedido already has a payment linked to this TEF id, or one whose
            // title number equals the authoriser NSU.
            if (listaPayment.Count > 0 && listaPayment.FirstOrDefault(a => a.TEFID == idSiTef.ToGuidNullable() || a.Titulo.Numero == nsu_autorizador) != null)
                return;

            // The next installment number is the highest existing Parcela plus one, padded to two
            // digits. For example, existing 01 and 02 give "03", and no payments give "01".
            int maxPayment = 0;
            if (listaPayment != null && listaPayment.Count > 0)
                maxPayment = listaPayment.Select(a => Convert.ToInt32(a.Parcela)).Max();

            string strParcela = (maxPayment + 1).ToString().PadLeft(2, '0');
            // "00" can only come from a maximum of -1; it is replaced by "01".
            if (strParcela == "00")
                strParcela = "01";

            // busca o dia de caixa
            int dias_venc = 0;
            // The due date is today plus DIAS_VENCIMENTO for this payment type. A missing row or
            // blank value gives today.
            string dias_sql = _manager.SqlQueryUniq("select DIAS_VENCIMENTO from LOJA_FORMAS_PARCELAS where TIPO_PGTO = '" + tipoPgto + "'");
            if (!string.IsNullOrWhiteSpace(dias_sql))
                dias_venc = dias_sql.ToInt32(0);

            try
            {
                // PARCELAS is spliced unquoted as Parcelas_cartao, and the amount is converted to
                // dot-decimal for both Valor and valor_moeda. The filial comes from
                // Config.CodLoja, and a null ADMINISTRADORA is written as SQL null.
                string sql = @"Insert into loja_pedido_pgto (Pedido, Codigo_filial_origem, Parcela, tipo_pgto, Valor, Vencimento, Banco, Agencia, conta_corrente, Numero_titulo, CMC7, Codigo_administradora, Numero_aprovacao_cartao, Parcelas_cartao, Moeda, Cotacao, valor_moeda) " +
                    " Values (" + SqlLiteral(pedido) + @", '" + _manager.Config.CodLoja + @"','" + strParcela + @"','" + EscapeSql(tipoPgto) + @"','" +
                    valor.Replace(",", ".") + @"','" + DateTime.Now.AddDays(dias_venc).ToString("yyyyMMdd") + @"','','','','" + EscapeSql(nsu_autorizador) + @"','', " + (ad == null ? "null" : "'" + EscapeSql(ad) + "'") + @" ,'" + EscapeSql(codAutorizacao) + @"', " + settlement +
                    @",'R$' ,'0','" + valor.Replace(",", ".") + @"')";
                var resultado = _manager.SqlExecute(sql);
                // Zero affected rows is turned into an error as well.
                if (resultado > 0) return;
                else throw new DataAccessLayerException("Parcela não foi inserida corretamente, refaça a operação ");
            }
            catch (Exception ex)
            {
                // Every failure, including the zero-rows case above, is rethrown as
                // DataAccessLayerException carrying only the message text.
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public void ConfirmaPagamentoTEF(string idSiTef, string pedido, string nsu_autorizador, string administradora, string codigoAutorizacao)
        {
            Config config = new Config();
            config.GetParametro("TipoCreditoTef");


            // This overload reads the credit type, the debit type and the PKT_LOJA_VENDA parameter
            // through new Config instances instead of _manager.Config. PKT_LOJA_VENDA then becomes
            // the installment's filial.
            string tipoCreditoTEF = new Config().GetParametro("TipoCreditoTef").ValorAtual;
            string tipoDebitoTEF = new Config().GetParametro("TipoDebitoTef").ValorAtual;
            ParametroLoja pktLojaParam = new Config().GetParametro("PKT_LOJA_VENDA");

            tipoCreditoTEF = string.IsNullOrEmpty(tipoCreditoTEF) ? "A" : tipoCreditoTEF;
            tipoDebitoTEF = string.IsNullOrEmpty(tipoDebitoTEF) ? "E" : tipoDebitoTEF;

            TableControl teftable = _manager.SqlQuery("select * from TEF_QUEUE where id = '" + EscapeSql(idSiTef) + "'");
            if (!teftable.HasRows)
                throw new DataAccessLayerException("Informações do TEF não encontradas para o id " + idSiTef);

            string tipoPgto = teftable.GetColumn("TIPO_PAGAMENTO") == "D" ? tipoDebitoTEF : tipoCreditoTEF;

            // A "+" payment type is kept as "+" instead of being mapped to the credit type.
            if (teftable.GetColumn("TIPO_PAGAMENTO") == "+")
            {
                tipoPgto = "+";
            }

            string codAutorizacao = teftable.GetColumn("COD_AUTORIZACAO");
            string settlement = teftable.GetColumn("PARCELAS");
            string valor = teftable.GetColumn("VALOR");

            var listaPayment = new Pagamento().GetAllByPedido(pedido);

            // An existing payment for this TEF id or NSU is not duplicated. Its authorisation
            // number is filled in instead.
            if (listaPayment.Count > 0 && listaPayment.FirstOrDefault(a => a.TEFID == idSiTef.ToGuidNullable() || a.Titulo.Numero == nsu_autorizador) != null)
            {
                // Adiciona o codigo de autorizacao no parcelamento

                string sqlz = $"update top(1) loja_pedido_pgto set Numero_aprovacao_cartao =  '{EscapeSql(codigoAutorizacao)}' where pedido = '{EscapeSql(pedido)}' and tipo_pgto  = '{tipoPgto}' and  (parcela = '{settlement}' or parcela = '0{settlement}')";
                _manager.SqlExecute(sqlz);
            }
            else
            {
                // Numbering and due date follow the same rules as the first overload.
                int maxPayment = 0;
                if (listaPayment != null && listaPayment.Count > 0)
                    maxPayment = listaPayment.Select(a => Convert.ToInt32(a.Parcela)).Max();

                string strParcela = (maxPayment + 1).ToString().PadLeft(2, '0');
                if (strParcela == "00")
                    strParcela = "01";

                // busca o dia de caixa
                int dias_venc = 0;
                string dias_sql = _manager.SqlQueryUniq("select DIAS_VENCIMENTO from LOJA_FORMAS_PARCELAS where TIPO_PGTO = '" + tipoPgto + "'");
                if (!string.IsNullOrWhiteSpace(dias_sql))
                    dias_venc = dias_sql.ToInt32(0);

                try
                {
                    // Unlike the first overload, Numero_titulo takes the NSU passed in, and both
                    // CMC7 and Numero_aprovacao_cartao take codigoAutorizacao.
                    // Codigo_administradora comes from the argument rather than from the queue
                    // row, and DATA_HORA_TEF is stamped with the server time.
                    string query = @"Insert into loja_pedido_pgto (Pedido, Codigo_filial_origem, Parcela, tipo_pgto, Valor, Vencimento, Banco, Agencia, conta_corrente, Numero_titulo, CMC7, Codigo_administradora, Numero_aprovacao_cartao, Parcelas_cartao, Moeda, Cotacao, valor_moeda,DATA_HORA_TEF) " +
                        " Values (" + SqlLiteral(pedido) + @", '" + pktLojaParam.ValorAtual + @"','" + strParcela + @"','" + tipoPgto + @"','" +
                        valor.Replace(",", ".") + @"','" + DateTime.Now.AddDays(dias_venc).ToString("yyyyMMdd") + @"','','','','" + EscapeSql(nsu_autorizador) + @"','" + EscapeSql(codigoAutorizacao) + @"', " + (administradora == null ? "null" : "'" + EscapeSql(administradora) + "'") + @" ,'" + EscapeSql(codigoAutorizacao) + @"', " + settlement +
                        @",'" + "R$" + @"' ,'0','" + valor.Replace(",", ".") + "', getdate() )";
                    var resultado = _manager.SqlExecute(query);
                    // Zero affected rows is treated as a failure and rethrown below.
                    if (resultado > 0) return;
                    else throw new DataAccessLayerException("Parcela não foi inserida corretamente, refaça a operação ");
                }
                catch (Exception ex)
                {
                    // As in the first overload, only the message text survives the rethrow.
                    throw new DataAccessLayerException(ex.Message);
                }
            }
        }

        public void SetRespostaTEF(string id, string resposta)
        {
            // Stores the response text and sets resultado to the fixed in-progress text;
            // processado is not changed.
            _manager.SqlQueryUniq("update TEF_QUEUE set resposta = '" + EscapeSql(resposta) + "', resultado = 'aguarde... em processamento.' where id = '" + EscapeSql(id) + "'");
        }

        public string GetRespostaTEF(string id)
        {
            // Returns the stored resposta of one queue row.
            return _manager.SqlQueryUniq("select resposta from TEF_QUEUE where id = '" + EscapeSql(id) + "'");
        }

        public void InsertTEFReimprimir(string id)
        {
            // Sets reimprimir to 2, the same value GravaReimpresso writes.
            _manager.SqlExecute(@"update TEF_QUEUE set  
                                        reimprimir = 2    
                                    where id = '" + EscapeSql(id) + "'");
        }

        public void CancelarRequisicaoTEF(string terminal)
        {
            // Closes every pending (processado 0) row of the terminal with processado 1 and a
            // fixed result text. GetTEFByNota and GetTEFByTerminais exclude rows carrying that
            // text.
            _manager.SqlExecute(@"update TEF_QUEUE set 
                                        processado = 1, 
                                        resultado = 'Cancelado por fechamento de tela de venda.'    
                                    where processado = 0 and terminal = '" + EscapeSql(terminal) + "'");
        }

        public void CancelarRequisicaoTEFCancel(string terminal)
        {
            // Same closing step for pending TEF_Cancel rows of the terminal.
            _manager.SqlExecute(@"update TEF_Cancel set 
                                        processado = 1, 
                                        resultado = 'Cancelado por fechamento de tela de venda.'    
                                    where processado = 0 and terminal = '" + EscapeSql(terminal) + "'");
        }

        public bool CheckTransacoesPendentes(string terminal)
        {
            // Counts the terminal's rows still at processado 0; a blank result counts as none.
            string result = _manager.SqlQueryUniq("select count(0) from TEF_QUEUE where processado = 0 and terminal = '" + EscapeSql(terminal) + "'");
            if (string.IsNullOrWhiteSpace(result))
                return false;

            return int.Parse(result) > 0;
        }

        public bool CheckTransacoesPendentesCancel(string idTefRelacionado)
        {
            // Counts pending TEF_CANCEL rows whose terminal column equals the argument. A numeric
            // argument is sent unquoted through SqlLiteral.
            string result = _manager.SqlQueryUniq("select count(0) from TEF_CANCEL where processado = 0 and terminal = " + SqlLiteral(idTefRelacionado));
            if (string.IsNullOrWhiteSpace(result))
                return false;

            return int.Parse(result) > 0;
        }

        public void SaveTEFAdministradora(string tefid, string strAdministradora)
        {
            // Both statements join the queue row to loja_pedido_pgto on filial, pedido and
            // NSU_AUTORIZADOR = NUMERO_TITULO. If no payment row matches yet, for example before
            // ConfirmaPagamentoTEF has inserted it, neither table is changed.
            string command = @"UPDATE A
                                    SET A.ADMINISTRADORA = '" + EscapeSql(strAdministradora) + @"'
                             from TEF_QUEUE A
                                inner join LOJA_PEDIDO_PGTO B on A.CODIGO_FILIAL_ORIGEM = B.CODIGO_FILIAL_ORIGEM 
                                    and A.PEDIDO = B.PEDIDO and A.NSU_AUTORIZADOR = B.NUMERO_TITULO
                             where A.ID = '" + EscapeSql(tefid) + @"'
                             
                             
                             UPDATE B
                                    SET B.CODIGO_ADMINISTRADORA = '" + EscapeSql(strAdministradora) + @"'
                             from TEF_QUEUE A
                                inner join LOJA_PEDIDO_PGTO B on A.CODIGO_FILIAL_ORIGEM = B.CODIGO_FILIAL_ORIGEM 
                                    and A.PEDIDO = B.PEDIDO and A.NSU_AUTORIZADOR = B.NUMERO_TITULO
                             where A.ID = '" + EscapeSql(tefid) + @"'";
            _manager.SqlExecute(command);
        }

        /// <summary>
        /// False when the row is missing or its ADMINISTRADORA is NULL or empty.
        /// </summary>
        public bool TEFHasAdministradora(string tefid)
        {
            string command = @"select ADMINISTRADORA from TEF_QUEUE where id = '" + EscapeSql(tefid) + @"'";
            string result = _manager.SqlQueryUniq(command);
            return !string.IsNullOrEmpty(result);
        }

        public void SaveTEFVencimento(string tefid, string vencimento)
        {
            // Sets the due date of the payment rows that match the queue row through the same join
            // as SaveTEFAdministradora.
            string command = @"UPDATE B
                                    SET B.VENCIMENTO = '" + EscapeSql(vencimento) + @"'
                             from TEF_QUEUE A
                                inner join LOJA_PEDIDO_PGTO B on A.CODIGO_FILIAL_ORIGEM = B.CODIGO_FILIAL_ORIGEM 
                                    and A.PEDIDO = B.PEDIDO and A.NSU_AUTORIZADOR = B.NUMERO_TITULO
                             where A.ID = '" + EscapeSql(tefid) + @"'";
            _manager.SqlExecute(command);
        }

        /// <summary>
        /// Returns processed, uncancelled queue rows with REIMPRIMIR 1 or 2 whose pedido is
        /// finalised (DIGITACAO_ENCERRADA 1, not suspended, not cancelled). The terminal list is
        /// matched against the pedido's terminal, not the queue row's. Reads use nolock.
        /// </summary>
        public List<FilaTEF> GetTEFByTerminais(string terminais)
        {
            string query = @"(select 
                                tq.ID, tq.CODIGO_FILIAL_ORIGEM, tq.PEDIDO, tq.TIPO_PAGAMENTO, tq.PARCELAS, tq.VALOR, 
                                tq.CUPOMFISCAL, tq.OPERADOR, tq.TERMINAL, tq.DATA, tq.PROCESSADO, 
                                tq.RESULTADO, tq.CUPOM_CLIENTE, tq.CUPOM_LOJA, tq.NSU_SITEF, tq.NSU_AUTORIZADOR, 
                                tq.COD_AUTORIZACAO, tq.DATA_HORA_TRANSACAO, ISNULL(tq.REIMPRIMIR, 1) AS REIMPRIMIR,
                                '' CODIGO_IMPRESSORA, '' IMPRESSORA
                                from LOJA_PEDIDO lp  (nolock)
                                join TEF_QUEUE tq (nolock) on tq.PEDIDO = lp.PEDIDO
                                left join TEF_CANCEL tc (nolock) on tq.ID = tc.TEF_RELATED 
                                WHERE  
                                 tc.CUPOM_CANCEL_CLIENTE IS NULL and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') and                                 
                                  tq.processado = 1
                                and (( tq.REIMPRIMIR = 1 ) or (tq.REIMPRIMIR =2 ))  and
                                lp.Suspenso = 0 and lp.cancelado = 0 and DIGITACAO_ENCERRADA = 1 and  tq.processado = 1
                                and lp.TERMINAL in (" + SqlList(terminais) + "))";

            // Captured before the reset below, so the returned rows still show REIMPRIMIR 1 or 2.
            TableControl data = _manager.SqlQuery(query);

            // The same filter sets REIMPRIMIR to 0, so each matched row is returned by only one
            // call. It becomes eligible again if GravaReimpresso or InsertTEFReimprimir set it
            // back to 2.
            string updateQuery = @" update  TEF_QUEUE set REIMPRIMIR = 0 where  ID in ( select 
                            tq.ID 
                            from LOJA_PEDIDO lp  (nolock)
                            join TEF_QUEUE tq (nolock) on tq.PEDIDO = lp.PEDIDO
                            left join TEF_CANCEL tc (nolock) on tq.ID = tc.TEF_RELATED 
                            WHERE  
                             tc.CUPOM_CANCEL_CLIENTE IS NULL and (tq.Resultado <> 'Cancelado por fechamento de tela de venda.') and                                 
                              tq.processado = 1
                            and ((tq.REIMPRIMIR = 1 ) or (tq.REIMPRIMIR = 2 ))  and
                            lp.Suspenso = 0 and lp.cancelado = 0 and DIGITACAO_ENCERRADA = 1
                            and lp.TERMINAL in (" + SqlList(terminais) + ")) ";

            // The update is sent through SqlQueryUniq, and its result is not used.
            _manager.SqlQueryUniq(updateQuery);

            return ConvertData(data.DataTable);
        }


    }
}
