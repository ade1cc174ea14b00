/*
 * Stores and reads fiscal-note notifications for a point-of-sale terminal, scoped by the store
 * code and terminal in the shared Manager's Config. Reads go through the CNotificacaoNotaFiscal
 * view and return only notifications not yet viewed (VisualizadaEm null), newest first, mapped by
 * ConvertData. Writes go to the NotificacaoNotaFiscal table. A notification with an empty Id is
 * inserted unless an identical one exists, and one that already has an Id is marked viewed. The
 * parameterless Save marks every pending one for this terminal as viewed. Each write swallows
 * exceptions, so callers get no signal when a statement fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace jalriren.nativedata
{
    public class FilaNotificacaoNotaFiscal : jalriren.data.IFilaNotificacaoNotaFiscal
    {
        private Manager _manager;

        public FilaNotificacaoNotaFiscal() : this(new Manager())
        {

        }

        public FilaNotificacaoNotaFiscal(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Returns the newest unviewed notification for this store and terminal whose note has
        /// fiscal model code 59, or null when none match. top 1 keeps the result to at most one
        /// row.
        /// </summary>
        public jalriren.entities.FilaNotificacaoNotaFiscal GetNotificacaoSat()
        {
            var query = @"
                select top 1 
                    a.*
				    from [CNotificacaoNotaFiscal] a (nolock)
				    where a.[VisualizadaEm] is null 
                        and a.[Terminal.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and a.[Terminal.Codigo] = '" + _manager.Config.Terminal + @"'
                        and a.[NotaFiscal.NumeroModeloFiscal] = '59'
				    order by a.[CriadaEm] desc
                ";

            var dt = _manager.SqlQuery(query).DataTable;
            var lista = ConvertData(dt);

            return lista.FirstOrDefault();
        }

        public void SaveNotificacaoSat(jalriren.entities.FilaNotificacaoNotaFiscal notificacao)
        {
            var query = string.Empty;

            // A missing terminal or a blank terminal code falls back to the configured terminal,
            // so the duplicate check and the terminal lookup below match on that code.
            notificacao.Terminal = notificacao.Terminal ?? new jalriren.entities.Terminal();
            notificacao.Terminal.Codigo = string.IsNullOrWhiteSpace(notificacao.Terminal.Codigo) ? _manager.Config.Terminal : notificacao.Terminal.Codigo;

            // An empty Id means a new notification. The Id is assigned before the statement runs.
            // Even when the insert is skipped as a duplicate or fails, the object leaves with a
            // non-empty Id, and a second call on it takes the update branch.
            if (notificacao.Id == Guid.Empty)
            {
                notificacao.Id = Guid.NewGuid();

                var motivo = notificacao.Motivo?.Replace("'", "''");

                // Skips the insert when a notification with the same terminal code, Status and
                // text exists. The terminal row is looked up by the configured store and the
                // terminal code, and Tipo is written as 1. Placeholders {2} and {6} both take the
                // escaped text.
                query = string.Format(@"
                    if not exists (
						select null 
						    from [CNotificacaoNotaFiscal] a (nolock)
						    where a.[Terminal.Codigo] = '{0}'
						        and a.[Status] = '{1}' 
                                and a.[Texto] = '{2}'
					)
					begin
						insert into [NotificacaoNotaFiscal] ([ID], [Terminal.ID], [Texto], [CriadaEm], [Tipo]) 
						    select 
							    [ID] = '{3}', 
                                [Terminal.ID] = (select ID from CTerminal (nolock) where [Filial.CodigoLoja] = '{4}' and Codigo ='{5}'),
                                [Texto] = '{6}', 
                                [CriadaEm] = getdate(), 
                                [Tipo] = '{7}'
					end", notificacao.Terminal.Codigo?.Replace("'", "''"), notificacao.Status, motivo, notificacao.Id, _manager.Config.CodLoja, notificacao.Terminal.Codigo?.Replace("'", "''"), motivo, 1);
            }
            else
                query = string.Format("update [NotificacaoNotaFiscal] set [VisualizadaEm] = getdate() where [ID] = '{0}'", notificacao.Id);

            try
            {
                _manager.SqlExecute(query);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Works like SaveNotificacaoSat but is tied to a fiscal note. It matches and inserts by
        /// note number, series and emitting store, plus terminal, status and text, and returns the
        /// same object with its Id set.
        /// </summary>
        public jalriren.entities.FilaNotificacaoNotaFiscal Save(jalriren.entities.FilaNotificacaoNotaFiscal notificacao)
        {
            var query = string.Empty;

            notificacao.Terminal = notificacao.Terminal ?? new jalriren.entities.Terminal();
            notificacao.Terminal.Codigo = string.IsNullOrWhiteSpace(notificacao.Terminal.Codigo) ? _manager.Config.Terminal : notificacao.Terminal.Codigo;

            if (notificacao.Id == Guid.Empty)
            {
                notificacao.Id = Guid.NewGuid();

                var motivo = notificacao.Motivo?.Replace("'", "''");

                // If no identical notification exists, the insert selects the note from
                // CNotaFiscal by store, number and series. It takes the terminal from the sale
                // linked to that note through a left join, so Terminal.ID is null when no sale
                // references the note, and nothing is inserted when no note matches. If an
                // identical one exists, its VisualizadaEm is cleared so it shows as unviewed
                // again. Tipo is the enum's int value, or 0 when unset.
                query = string.Format(@"
                    if not exists (
						select null 
						    from [CNotificacaoNotaFiscal] a (nolock)
						    where a.[NotaFiscal.Codigo] = '{0}' 
                                and a.[NotaFiscal.Serie.Codigo] = '{1}'   
                                and a.[NotaFiscal.Emitente.Filial.CodigoLoja] = '{2}'
                                and a.[Terminal.Codigo] = '{3}'
						        and a.[Status] = '{4}' 
                                and a.[Texto] = '{5}'
					)
					begin
						insert into [NotificacaoNotaFiscal] ([ID], [NotaFiscal.ID], [Terminal.ID], [Texto], [Status], [CriadaEm], [Tipo]) 
						    select 
							    [ID] = '{6}', 
                                [NotaFiscal.ID] = a.ID, 
                                [Terminal.ID] = b.[Terminal.ID],
                                [Texto] = '{7}', 
                                [Status] = '{8}', 
                                [CriadaEm] = getdate(), 
                                [Tipo] = '{9}'
						        from CNotaFiscal a (nolock)
                                    left join CVendaVarejo b (nolock) on a.ID = b.[NotaFiscal.ID]
						        where a.[Emitente.Filial.CodigoLoja] = '{10}'
                                    and a.[Codigo] = '{11}' 
                                    and a.[Serie.Codigo] = '{12}' 
					end
                    else
                    begin
                        update a set 
                            VisualizadaEm = null 
                            from [NotificacaoNotaFiscal] a
						        join [CNotificacaoNotaFiscal] b (nolock) on a.ID = b.ID
						    where b.[NotaFiscal.Codigo] = '{13}' 
                                and b.[NotaFiscal.Serie.Codigo] = '{14}'   
                                and b.[NotaFiscal.Emitente.Filial.CodigoLoja] = '{15}'
                                and b.[Terminal.Codigo] = '{16}'
						        and b.[Status] = '{17}' 
                                and b.[Texto] = '{18}'
                    end
                    ", notificacao.NotaFiscal?.Numero?.Replace("'", "''"), notificacao.NotaFiscal?.Serie?.Codigo?.Replace("'", "''"), notificacao.Filial?.Codigo?.Replace("'", "''"), notificacao.Terminal?.Codigo?.Replace("'", "''"), notificacao.Status, motivo
                      , notificacao.Id, motivo, notificacao.Status, (int)notificacao.Tipo.GetValueOrDefault(), notificacao.Filial?.Codigo?.Replace("'", "''"), notificacao.NotaFiscal?.Numero?.Replace("'", "''"), notificacao.NotaFiscal?.Serie?.Codigo?.Replace("'", "''")
                      , notificacao.NotaFiscal?.Numero?.Replace("'", "''"), notificacao.NotaFiscal?.Serie?.Codigo?.Replace("'", "''"), notificacao.Filial?.Codigo?.Replace("'", "''"), notificacao.Terminal?.Codigo?.Replace("'", "''"), notificacao.Status, motivo);
            }
            else
                query = string.Format("update [NotificacaoNotaFiscal] set [VisualizadaEm] = getdate() where [ID] = '{0}'", notificacao.Id);

            try
            {
                _manager.SqlExecute(query);
            }
            catch
            {

            }

            // The argument itself is returned, now carrying the Id assigned above for a new
            // notification.
            return notificacao;
        }

        /// <summary>
        /// Marks every unviewed notification of the configured store and terminal as viewed in one
        /// update, matching through the view and stamping the table.
        /// </summary>
        public void Save()
        {
            var query = @"
				update a set 
                    [VisualizadaEm] = getdate() 
				    from [NotificacaoNotaFiscal] a
				        join [CNotificacaoNotaFiscal] b (nolock) on a.ID = b.ID
				    where b.[Terminal.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and b.[Terminal.Codigo] = '" + _manager.Config.Terminal + @"' 
                        and b.[VisualizadaEm] is null";
            try
            {
                _manager.SqlExecute(query);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same filter as GetNotificacaoSat but without the fiscal-model condition and without top
        /// 1, so every pending notification for this store and terminal comes back, newest first.
        /// </summary>
        public List<jalriren.entities.FilaNotificacaoNotaFiscal> GetAll()
        {
            var query = @"
                select a.*
				    from [CNotificacaoNotaFiscal] a (nolock)
				    where a.[VisualizadaEm] is null 
                        and a.[Terminal.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and a.[Terminal.Codigo] = '" + _manager.Config.Terminal + @"'
				    order by a.[CriadaEm] desc
                ";

            var dt = _manager.SqlQuery(query).DataTable;
            var lista = ConvertData(dt);
            return lista;
        }

        /// <summary>
        /// Builds one entity per row. The top-level Filial comes from the terminal's store and
        /// company, while NotaFiscal.Filial comes from the note's emitter. NumeroModeloFiscal is
        /// copied to both the note and the notification, and Id parses the ID text as a Guid.
        /// </summary>
        private List<jalriren.entities.FilaNotificacaoNotaFiscal> ConvertData(System.Data.DataTable dt)
        {
            var ret = dt.Select().ToList().Select(item => new jalriren.entities.FilaNotificacaoNotaFiscal()
            {
                Id = item["ID"].ToString().ToGuid(),
                Filial = new jalriren.entities.Filial()
                {
                    ID = item["Terminal.Filial.Empresa.ID"].ToGuid(),
                    Codigo = item["Terminal.Filial.CodigoLoja"].ToString(),
                    Nome = item["Terminal.Filial.Empresa.Nome"].ToString()
                },
                Motivo = item["Texto"].ToString(),
                NotaFiscal = new jalriren.entities.NotaFiscal()
                {
                    Numero = item["NotaFiscal.Codigo"].ToString(),
                    Serie = new jalriren.entities.SerieNF()
                    {
                        Codigo = item["NotaFiscal.Serie.Codigo"].ToString()
                    },
                    NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal()
                    {
                        Status = item["NotaFiscal.Sefaz.Status"].ToString()
                    },
                    Filial = new jalriren.entities.Filial()
                    {
                        ID = item["NotaFiscal.Emitente.ID"].ToGuid(),
                        Codigo = item["NotaFiscal.Emitente.Filial.CodigoLoja"].ToString(),
                        Nome = item["NotaFiscal.Emitente.Nome"].ToString()
                    },
                    NumeroModeloFiscal = item["NotaFiscal.NumeroModeloFiscal"].ToString()
                },
                Status = item["Status"].ToInt32(),
                Terminal = new jalriren.entities.Terminal()
                {
                    ID = item["Terminal.ID"].ToGuid(),
                    Codigo = item["Terminal.Codigo"].ToString(),
                    IP = item["Terminal.IP"].ToString()
                },
                NumeroModeloFiscal = item["NotaFiscal.NumeroModeloFiscal"].ToString(),
                Data = item["CriadaEm"].ToDateTime()
            }).ToList();
            return ret;
        }

    }

}
