/*
 * Keeps a queue of invoice cancellation requests in the database, building every statement as SQL
 * text with quote-doubled literals. Reads go through the CFilaNotaFiscalCancelamento view, whose
 * dotted column names are filtered and then mapped by ConvertData. Writes go to
 * InvoiceCancellationQueue, which is joined to CNotaFiscal so that an invoice can be found by
 * store code, number and series, and optionally by equipment number. InserirCancelamento enqueues
 * or re-arms a request, the pending readers return rows whose ProcessadaEm is null,
 * ConcluirCancelamento and SetErro stamp Result and ProcessedOn, and DeleteCancelamento removes
 * the request. The store code comes from the shared Manager's Config in every method except
 * ConcluirCancelamento and SetErro, which take it from their arguments.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace jalriren.nativedata
{
    /// <summary>
    /// Implements IFilaNotasCancelamento on top of a Manager, which runs the SQL and supplies the
    /// current store code.
    /// </summary>
    public class FilaNotasCancelamento : IFilaNotasCancelamento
    {
        /// <summary>
        /// Shared by every method for both the queries and Config.CodLoja, so all reads and writes
        /// use the same connection settings and the same store.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Without an argument, builds its own Manager, so it uses whatever Config a new Manager
        /// loads.
        /// </summary>
        public FilaNotasCancelamento()
            : this(new Manager())
        {

        }
        public FilaNotasCancelamento(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal, so O'Neil becomes
        /// O''Neil. Convert.ToString of null gives an empty string, so a null argument becomes ''.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated text into a quoted SQL IN list. Each piece is trimmed, one outer
        /// pair of quotes is removed along with its doubled inner quotes, and the piece is then
        /// escaped and re-quoted. For example, A, 'B', C''D gives 'A','B','C''''D'. Only quoted
        /// pieces have their '' undone, and a comma inside quotes still splits the piece.
        /// </summary>
        private static string ListaSql(string valores)
        {
            return string.Join(",", valores.Split(',')
                .Select(v => v.Trim())
                .Select(v => v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'") ? v.Substring(1, v.Length - 2).Replace("''", "'") : v)
                .Select(v => "'" + EscapeSql(v) + "'"));
        }

        /// <summary>
        /// Base projection used by every reader as a derived table named sub. The nolock hint reads
        /// uncommitted rows, so a request that is being written can already appear.
        /// </summary>
        public string GetQuery()
        {
            return @"
                select a.*
                    from CFilaNotaFiscalCancelamento a (nolock)
                ";
        }

        /// <summary>
        /// Maps each row by column name. The DataRow indexer throws when a column is missing from
        /// the result, and a database NULL arrives as DBNull, whose ToString is an empty string, so
        /// the ?. guards never see a null there.
        /// </summary>
        public List<entities.FilaNotasCancelamento> ConvertData(DataTable dt)
        {
            List<entities.FilaNotasCancelamento> retorno = dt.Select()
                .ToList()
                .Select(item => new entities.FilaNotasCancelamento
                {
                    ChaveNFE = item["NotaFiscal.Sefaz.Chave"].ToString(),
                    DataInclusao = item["CriadaEm"].ToDateTime(),
                    DataProcessamento = item["ProcessadaEm"].ToDateTimeNullable(),
                    Filial = item["NotaFiscal.Emitente.Filial.CodigoLoja"].ToString(),
                    Justificativa = item["Motivo"].ToString(),
                    NFNumero = item["NotaFiscal.Codigo"].ToString(),
                    ProtocoloAutorizacao = item["NotaFiscal.Sefaz.ProtocoloAutorizacao"]?.ToString().TrimEnd(),
                    SerieNF = item["NotaFiscal.Serie.Codigo"].ToString(),
                    CodSerieSintegra = item["NotaFiscal.Sintegra.Codigo"].ToString(),
                    Terminal = item["NotaFiscal.VendaVarejo.Terminal.Codigo"]?.ToString().TrimEnd(),
                    Resultado = item["Resultado"]?.ToString().TrimEnd()
                }).ToList();

            return retorno;
        }

        /// <summary>
        /// Pending means not yet processed (ProcessadaEm is null) and belonging to the configured
        /// store. Rows come in the order the server returns them.
        /// </summary>
        public List<entities.FilaNotasCancelamento> GetCancelamentoPendente()
        {
            string query = "select * from (" + this.GetQuery() + ") as sub where ProcessadaEm is null and [NotaFiscal.Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + "'";
            List<entities.FilaNotasCancelamento> retorno = this.ConvertData(this._manager.SqlQuery(query).DataTable);

            return retorno;
        }

        /// <summary>
        /// Same filter as the parameterless overload, plus an exact match on the retail terminal
        /// code.
        /// </summary>
        public List<entities.FilaNotasCancelamento> GetCancelamentoPendente(string terminal)
        {
            string query = "select * from (" + this.GetQuery() + ") as sub where ProcessadaEm is null and [NotaFiscal.Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + "' and [NotaFiscal.VendaVarejo.Terminal.Codigo] = '" + EscapeSql(terminal) + "'";
            List<entities.FilaNotasCancelamento> retorno = this.ConvertData(this._manager.SqlQuery(query).DataTable);

            return retorno;
        }

        /// <summary>
        /// Matches by access key OR by number plus series, with no store filter. FirstOrDefault
        /// returns null when nothing matches. When several rows match, for example an older request
        /// with the same number and series, the first row the server returns wins because there is
        /// no ORDER BY.
        /// </summary>
        public entities.FilaNotasCancelamento GetCancelamento(string NFNumero, string SerieNF, string chave)
        {
            string query = "select * from (" + this.GetQuery() + ") as sub where [NotaFiscal.Sefaz.Chave] = '" + EscapeSql(chave) + "' or ([NotaFiscal.Codigo] = '" + EscapeSql(NFNumero) + "' and [NotaFiscal.Serie.Codigo] = '" + EscapeSql(SerieNF) + "')";
            List<entities.FilaNotasCancelamento> retorno = this.ConvertData(this._manager.SqlQuery(query).DataTable);

            return retorno.FirstOrDefault();
        }

        /// <summary>
        /// Acts as an upsert in one batch. If a queue row already exists for the store, number and
        /// series, it is re-armed: Result and ProcessedOn are cleared, StartOn is reset and the new
        /// justification and terminal are stored. Otherwise one row is inserted for each matching
        /// CNotaFiscal invoice, with a new id and Result ''. If no invoice matches, nothing is
        /// inserted. The optional equipment filter is added to all three statements only when it is
        /// not blank, so the check, the update and the insert always see the same rows.
        /// </summary>
        public void InserirCancelamento(string NFNumero, string SerieNF, string justificativa, string terminal, string equipamento = null)
        {
            string query = @"
				if exists(select null
                            from InvoiceCancellationQueue a (nolock)
                            join [CNotaFiscal] b (nolock) on b.ID = a.InvoiceID
                        where b.[Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + @"'
                            and b.Codigo = '" + EscapeSql(NFNumero) + @"' 
                            and b.[Serie.Codigo] = '" + EscapeSql(SerieNF) + @"'
                            " + (string.IsNullOrWhiteSpace(equipamento) ? "" : " and [SAT.NumeroEquipamento] = '" + EscapeSql(equipamento) + "' ") + @")
                             

                begin
	                update a set 
                        Result = null, 
                        Justification = '" + EscapeSql(justificativa) + @"', 
                        StartOn = GETDATE(),
                        ProcessedOn = null,
                        CashRegisterCode = '" + EscapeSql(terminal) + @"'
	                    from InvoiceCancellationQueue a
                            join [CNotaFiscal] b (nolock) on b.ID = a.InvoiceID
	                    where b.[Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + @"'
                            and b.Codigo = '" + EscapeSql(NFNumero) + @"' 
                            and b.[Serie.Codigo] = '" + EscapeSql(SerieNF) + @"'
                            " + (string.IsNullOrWhiteSpace(equipamento) ? "" : " and [SAT.NumeroEquipamento] = '" + EscapeSql(equipamento) + "' ") + @"
                end
                else
                begin
	                insert into InvoiceCancellationQueue (ID, InvoiceID, Justification, Result, ProcessedOn, StartOn, CashRegisterCode)
		                select newid(), b.ID, '" + EscapeSql(justificativa) + @"', '', null, GETDATE(), '" + EscapeSql(terminal) + @"'
		                    from [CNotaFiscal] b (nolock) 
	                        where b.[Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + @"'
                                and b.Codigo = '" + EscapeSql(NFNumero) + @"' 
                                and b.[Serie.Codigo] = '" + EscapeSql(SerieNF) + @"'
                                " + (string.IsNullOrWhiteSpace(equipamento) ? "" : " and [SAT.NumeroEquipamento] = '" + EscapeSql(equipamento) + "' ") + @"
                end";

            // Executed as a single batch, so the existence check and the branch it chooses go to
            // the server together.
            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Marks the request as finished with the given result and the current time. Because
        /// ProcessedOn is no longer null, the request drops out of the pending queries. The store
        /// comes from filial instead of Config. Returns true only when SqlExecute reports a count
        /// above zero.
        /// </summary>
        public bool ConcluirCancelamento(string nf, string serie, string filial, string resultado, string idEquipamento = null)
        {
            string query = @"
                update a set 
                    Result = '" + EscapeSql(resultado) + @"', 
                    ProcessedOn = GETDATE()
	                from InvoiceCancellationQueue a
                        join [CNotaFiscal] b (nolock) on b.ID = a.InvoiceID
	                where b.[Emitente.Filial.CodigoLoja] = '" + EscapeSql(filial) + @"'
                        and b.Codigo = '" + EscapeSql(nf) + @"' 
                        and b.[Serie.Codigo] = '" + EscapeSql(serie) + @"'
                        " + (string.IsNullOrWhiteSpace(idEquipamento) ? "" : " and [SAT.NumeroEquipamento] = '" + EscapeSql(idEquipamento) + "' ") + @"
                ";
            return this._manager.SqlExecute(query) > 0;
        }

        /// <summary>
        /// Removes every queue row of that number and series in the configured store, with no
        /// equipment filter, so requests for different equipment numbers go as well.
        /// </summary>
        public void DeleteCancelamento(string NFNumero, string SerieNF)
        {
            string query = @"
                delete a 
	                from InvoiceCancellationQueue a
                        join [CNotaFiscal] b (nolock) on b.ID = a.InvoiceID
	                where b.[Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + @"'
                        and b.Codigo = '" + EscapeSql(NFNumero) + @"' 
                        and b.[Serie.Codigo] = '" + EscapeSql(SerieNF) + @"'
                ";
            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// Records nota.Motivo as the result and stamps ProcessedOn, taking store, number, series
        /// and equipment from the note. Unlike ConcluirCancelamento, the equipment condition is
        /// always present, so a null IDEquipamentoSAT compares against ''. Returns the same note
        /// instance without changes.
        /// </summary>
        public entities.NotaFiscal SetErro(entities.NotaFiscal nota)
        {
            string query = @"
                update a set 
                    Result = '" + EscapeSql(nota.Motivo) + @"', 
                    ProcessedOn = GETDATE()
	                from InvoiceCancellationQueue a
                        join [CNotaFiscal] b (nolock) on b.ID = a.InvoiceID
	                where b.[Emitente.Filial.CodigoLoja] = '" + EscapeSql(nota.Filial.Codigo) + @"'
                        and b.Codigo = '" + EscapeSql(nota.Numero) + @"' 
                        and b.[Serie.Codigo] = '" + EscapeSql(nota.Serie.Codigo) + @"'
                         and b.[SAT.NumeroEquipamento] = '" + EscapeSql(nota.IDEquipamentoSAT) + @"'
                ";
            this._manager.SqlExecute(query);

            return nota;
        }

        public List<jalriren.entities.FilaNotasCancelamento> GetCancelamentoPendente(string terminais, bool todos)
        {
            string query = "select * from (" + this.GetQuery() + ") as sub where ProcessadaEm is null and [NotaFiscal.Emitente.Filial.CodigoLoja] = '" + EscapeSql(this._manager.Config.CodLoja) + "'";

            if (!string.IsNullOrEmpty(terminais))
                query += " and  [Terminal.Codigo] in (" + ListaSql(terminais) + ")";

            List<entities.FilaNotasCancelamento> retorno = this.ConvertData(this._manager.SqlQuery(query).DataTable);

            return retorno;
        }
    }
}
