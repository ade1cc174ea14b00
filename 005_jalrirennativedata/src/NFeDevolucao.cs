/*
 * Handles return invoices (NF-e) created for exchanged items of retail tickets. GetNFeDevolucao
 * lists exchanged, not-cancelled items whose return invoice is missing or has status code 1.
 * Config.NFETrocaPorItem decides whether this works per item or per ticket. EmitirNota asks a
 * stored procedure to generate the invoice, and the Update methods then write status, XML, notes
 * and PDF. UpdatePDF, UpdatePendenteEnvio and UpdateStatusEnviada share QueryNotasTroca and
 * ParametrosNotasTroca, which pick the invoices of a ticket through SQL parameters, while GetNota
 * and UpdateErroEnvio build literal SQL with quote escaping.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace jalriren.nativedata
{
    public partial class NFeDevolucao : INFeDevolucao
    {
        /// <summary>
        /// Shared Manager for the SQL calls and for Config, which holds CodLoja and
        /// NFETrocaPorItem.
        /// </summary>
        private Manager _manager;

        public NFeDevolucao()
            : this(new Manager())
        {

        }
        public NFeDevolucao(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes for the methods that put values straight into the SQL text.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Both variants select exchanged items that are not cancelled and whose return invoice is
        /// either absent or has status code 1, the code that UpdatePendenteEnvio sets. Per-item
        /// mode returns one row per item, with its sequence and item ID.
        /// </summary>
        public List<entities.NFeDevolucao> GetNFeDevolucao()
        {
            string query = "";

            if (this._manager.Config.NFETrocaPorItem)
            {
                query = @"select 
		                        d1.Code as codigo_filial, 
		                        c.StartedOn as data_venda, 
		                        a.Sequence as item, 
		                        c1.code as ticket,
                                a.ID ItemID,
                                a.ChangedInvoiceID
                         from retailticketitem a  
	                        left join invoice b  on a.changedinvoiceid = b.id 
	                        join RetailTicket c on c.ID = a.RetailTicketID
	                        join Object c1 on c1.ID = c.id
	                        join BusinessUnit d on d.ID = c.BusinessUnitID
	                        join Object d1 on d1.ID = d.id
                        where (a.changedinvoiceid is null or edocstatuscode = 1) and ischanged = 1 and a.iscancelled = 0";
            }
            else
            {
                // Per-ticket mode fixes item to 0 and uses the ticket ID as ItemID. DISTINCT then
                // collapses the items of a ticket into one row for each distinct ChangedInvoiceID.
                query = @"select distinct
		                        d1.Code as codigo_filial, 
		                        c.StartedOn as data_venda, 
		                        0 as item, 
		                        c1.code as ticket,
                                a.retailticketID ItemID,
                                a.ChangedInvoiceID
                         from retailticketitem a  
	                        left join invoice b  on a.changedinvoiceid = b.id 
	                        join RetailTicket c on c.ID = a.RetailTicketID
	                        join Object c1 on c1.ID = c.id
	                        join BusinessUnit d on d.ID = c.BusinessUnitID
	                        join Object d1 on d1.ID = d.id
                        where (a.changedinvoiceid is null or edocstatuscode = 1) and ischanged = 1 and a.iscancelled = 0";
            }

            List<entities.NFeDevolucao> retorno = this.ConvertData(this._manager.SqlQuery(query).DataTable);

            return retorno;
        }

        /// <summary>
        /// Maps each row by column name, with case-insensitive lookup. NotaFiscalID stays nullable
        /// because items with no return invoice yet come through the left join.
        /// </summary>
        public List<entities.NFeDevolucao> ConvertData(DataTable dt)
        {
            List<entities.NFeDevolucao> retorno = dt.Select()
                .ToList()
                .Select(item => new entities.NFeDevolucao
                {
                    CodigoFilial = item["CODIGO_FILIAL"]?.ToString().TrimEnd()
                    ,
                    DataVenda = item["DATA_VENDA"].ToDateTime()
                    ,
                    Item = item["ITEM"]?.ToString().TrimEnd()
                    ,
                    Ticket = item["TICKET"]?.ToString().TrimEnd()
                    ,
                    ItemID = item["ItemID"].ToGuid()
                    ,
                    NotaFiscalID = item["ChangedInvoiceID"].ToGuidNullable()
                }).ToList();

            return retorno;
        }

        public Tuple<string, bool> EmitirNota(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            try
            {
                string comando = "exec GenerateNotaFiscalVendaTroca @ItemTrocaID = '" + EscapeSql(ticket) + "'";

                var retor = this._manager.SqlQueryUniq(comando);

                if (!string.IsNullOrWhiteSpace(retor))
                {
                    return new Tuple<string, bool>(retor, true);
                }
                return new Tuple<string, bool>("Nota não foi gerado corretamente.", false);
            }
            catch (Exception e)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + e.Message, false);
            }
        }

        public void UpdatePDF(string ticket, string codigofilial, DateTime datavenda, string item, string pdfbase64)
        {
            // Runs in one batch: creates an Object row with fixed class and creator IDs, then a
            // File row holding the base64 PDF, and then points eDocPdfID of every return invoice
            // of the ticket at it. Length is len(@pdf), the number of base64 characters. The
            // Object and File rows are inserted even when QueryNotasTroca finds no invoice.
            this._manager.SqlExecute(@"
                declare @fileID uniqueidentifier = newid()
                insert into [Object] (ID, ClassID, Code, Name, Description, CreatedByID, ModifiedByID, CreatedOn, ModifiedOn)
                    select @fileID, '92B6C205-A445-4FFD-B77D-1C4133E9B94A', @ticket, @ticket + '.PDF', '', '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A', '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A', getdate(), getdate()
                insert into [File] (ID, Length, ContentType, ContentBase64, ThumbBase64, ThumbLength, IconBase64, IconLength, LastWriteTime, IsSystemObject)
                    select @fileID, len(@pdf), 'application/pdf', @pdf, '', 0, '', 0, getdate(), 0
                update [Invoice] set eDocPdfID = @fileID where ID in (" + QueryNotasTroca + ")",
                ParametrosNotasTroca(ticket, codigofilial, item, new data.Data.PairColumnValue("@pdf", pdfbase64 ?? string.Empty)));
        }

        /// <summary>
        /// Status code 1 is the value GetNFeDevolucao accepts, so these invoices show up again in
        /// the next listing.
        /// </summary>
        public void UpdatePendenteEnvio(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            this._manager.SqlExecute(@"
                update [Invoice] set eDocStatusCode = 1 where ID in (" + QueryNotasTroca + ")",
                ParametrosNotasTroca(ticket, codigofilial, item));
        }

        /// <summary>Notas de devolução (ChangedInvoiceID) dos itens trocados do ticket.</summary>
        private const string QueryNotasTroca = @"
                    select distinct a.ChangedInvoiceID
                    from retailticketitem a
                        join RetailTicket c on c.ID = a.RetailTicketID
                        join Object c1 on c1.ID = c.id
                        join Object d1 on d1.ID = c.BusinessUnitID
                    where c1.code = @ticket and d1.code = @codigoFilial
                        and a.ischanged = 1 and a.ChangedInvoiceID is not null
                        and (@item is null or a.Sequence = @item)
                ";

        private data.Data.PairColumnValue[] ParametrosNotasTroca(string ticket, string codigofilial, string item, params data.Data.PairColumnValue[] outros)
        {
            var parametros = new List<data.Data.PairColumnValue>
            {
                new data.Data.PairColumnValue("@ticket", ticket),
                new data.Data.PairColumnValue("@codigoFilial", string.IsNullOrEmpty(codigofilial) ? this._manager.Config.CodLoja : codigofilial),
                new data.Data.PairColumnValue("@item", this._manager.Config.NFETrocaPorItem && !string.IsNullOrWhiteSpace(item) ? (object)item.ToInt32(0) : null)
            };
            parametros.AddRange(outros);
            return parametros.ToArray();
        }

        /// <summary>
        /// Finds the sale invoice linked to the ticket (RetailTicket.InvoiceID) for the given
        /// store, ticket, item sequence and sale date. The date is compared as yyyyMMdd, which
        /// means midnight of that day. top 1 has no ORDER BY, and First throws
        /// InvalidOperationException when no row matches. Only number, series and store are filled
        /// in, and NFE is left empty.
        /// </summary>
        public entities.NotaFiscal GetNota(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            if (codigofilial == "" || codigofilial == null) codigofilial = _manager.Config.CodLoja;

            string sqlSelect = @"SELECT top 1 
														a1.Code as NF_NUMERO,
														e1.code as SERIE_NF, 
														c1.Code as CODIGO_FILIAL 
														FROM Invoice a 
														join Object a1 on a1.ID = a.id
														join RetailTicket b on b.InvoiceID = a.id
														join Object b1 on b1.ID = b.id
														join BusinessUnit c on c.ID = b.BusinessUnitID
														join Object c1 on c1.ID = c.id
														join RetailTicketItem d on d.RetailTicketID = b.id
														join InvoiceSerie e on e.id = a.InvoiceSerieID
														join Object e1 on e1.ID = e.id
														
														WHERE 
														c1.Code = '" + EscapeSql(codigofilial) + @"'
														and b1.Code = '" + EscapeSql(ticket) + @"'
														and b.StartedOn = '" + datavenda.ToString("yyyyMMdd") + @"'
														and d.Sequence = '" + EscapeSql(item) + "'";


            DataTable dt = this._manager.SqlQuery(sqlSelect).DataTable;

            return dt.Select()
                .ToList()
                .Select(itemNota => new entities.NotaFiscal
                {
                    Numero = itemNota["NF_NUMERO"]?.ToString().TrimEnd(),
                    Serie = new entities.SerieNF { Codigo = itemNota["SERIE_NF"]?.ToString().TrimEnd() },
                    Filial = new entities.Filial { Codigo = itemNota["CODIGO_FILIAL"]?.ToString().TrimEnd() },
                    NFE = new entities.NotaFiscal.NFENotaFiscal { }
                }).First();
        }

        /// <summary>
        /// nullif/coalesce keeps the stored XML when no XML is given, and otherwise stores the
        /// UTF-8 text as base64. Notes are set to the success text only for status 5 and are
        /// cleared for any other status. For example, status 5 with an empty XML keeps the old XML
        /// and sets the notes.
        /// </summary>
        public void UpdateStatusEnviada(string ticket, string codigofilial, DateTime datavenda, string item, int status, string xml, string pdf)
        {
            this._manager.SqlExecute(@"
                update [Invoice] set
                    eDocStatusCode = @status,
                    eDocXmlContentBase64 = coalesce(nullif(@xml, ''), eDocXmlContentBase64),
                    Notes = @obs
                    where ID in (" + QueryNotasTroca + ")",
                ParametrosNotasTroca(ticket, codigofilial, item,
                    new data.Data.PairColumnValue("@status", status),
                    new data.Data.PairColumnValue("@xml", string.IsNullOrEmpty(xml) ? string.Empty : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml))),
                    new data.Data.PairColumnValue("@obs", status == 5 ? "NFE Enviada com sucesso" : string.Empty)));

            // The PDF is stored by a separate UpdatePDF batch after the status update, and only
            // when one is supplied.
            if (!string.IsNullOrEmpty(pdf))
                UpdatePDF(ticket, codigofilial, datavenda, item, pdf);
        }

        /// <summary>
        /// Sets status code 4 and stores the reason in notes for the return invoice of the matching
        /// ticket, item sequence and store. Unlike the parameterized updates, the sequence
        /// condition is always applied, and an empty store code is not replaced by Config.CodLoja.
        /// </summary>
        public void UpdateErroEnvio(string ticket, string codigofilial, DateTime datavenda, string item, string motivo)
        {
            string query = string.Format(@"update b set b.eDocStatusCode ='{0}', b.notes = '{1}'
                         from retailticketitem a  
	                        join invoice b  on a.changedinvoiceid = b.id 
	                        join RetailTicket c on c.ID = a.RetailTicketID
	                        join Object c1 on c1.ID = c.id
	                        join BusinessUnit d on d.ID = c.BusinessUnitID
	                        join Object d1 on d1.ID = d.id
                        where c1.code = '{2}' and a.sequence = '{3}' and d1.code = '{4}'", 4, motivo.Replace("'", "''"), EscapeSql(ticket), EscapeSql(item), EscapeSql(codigofilial));

            this._manager.SqlExecute(query);
        }
    }
}
