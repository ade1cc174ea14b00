/*
 * Manages note-fiscal notifications per terminal in FILA_NOTIFICACAO_NOTA_FISCAL, using
 * VISUALIZADA 0 for unseen and 1 for seen. Save(notificacao) inserts a new notice, re-shows a
 * matching one, or marks a known one as seen. Save() marks every notice of the configured terminal
 * as seen. GetAll lists the unseen ones with their fiscal model number. GetNotificacaoSat and
 * SaveNotificacaoSat handle a separate SAT alert row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.entities;
using jalriren.data;
using System;

namespace jalriren.libvloja
{
    public class FilaNotificacaoNotaFiscal : IFilaNotificacaoNotaFiscal
    {
        private Manager _manager;

        public FilaNotificacaoNotaFiscal()
            : this(new Manager())
        {
        }

        public FilaNotificacaoNotaFiscal(Manager pManager)
        {
            _manager = pManager;
        }

        public entities.FilaNotificacaoNotaFiscal Save(entities.FilaNotificacaoNotaFiscal notificacao)
        {
            string sql = string.Empty;


            // A missing terminal, or one with an empty or null code, falls back to
            // _manager.Config.Terminal.
            if (notificacao.Terminal == null)
                notificacao.Terminal = new entities.Terminal();

            notificacao.Terminal.Codigo = notificacao.Terminal.Codigo == string.Empty || notificacao.Terminal.Codigo is null ? _manager.Config.Terminal : notificacao.Terminal.Codigo;

            // Guid.Empty marks a new notice, which gets a fresh Id that is returned on the object.
            // The IF NOT EXISTS check matches store, number, series, status and motive. Example:
            // the same note with the same motive arriving twice keeps one row, and the second call
            // only resets VISUALIZADA to 0 so it shows again.
            if (notificacao.Id == Guid.Empty)
            {
                notificacao.Id = Guid.NewGuid();
                sql = string.Format(@"
                    IF NOT EXISTS (SELECT 1 FROM FILA_NOTIFICACAO_NOTA_FISCAL WHERE CODIGO_FILIAL = '{1}' AND NF_NUMERO = '{2}' AND SERIE_NF = '{3}' AND STATUS = '{5}' AND MOTIVO = '{6}')
                    BEGIN
	                    INSERT INTO FILA_NOTIFICACAO_NOTA_FISCAL (ID, CODIGO_FILIAL, NF_NUMERO, SERIE_NF, TERMINAL, STATUS, MOTIVO, VISUALIZADA, DATA_CRIACAO) 
                        VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', {7}, GETDATE())
                    END
                    else
                    begin 
                        UPDATE FILA_NOTIFICACAO_NOTA_FISCAL SET VISUALIZADA = 0 WHERE CODIGO_FILIAL = '{1}' AND NF_NUMERO = '{2}' AND SERIE_NF = '{3}' AND STATUS = '{5}' AND MOTIVO = '{6}'
                    end
                    ", notificacao.Id, Escape(notificacao.Filial.Codigo), Escape(notificacao.NotaFiscal.Numero), Escape(notificacao.NotaFiscal.Serie.Codigo), Escape(notificacao.Terminal.Codigo), notificacao.Status, Escape(notificacao.Motivo), 0);
            }
            else
                sql = string.Format(@"UPDATE FILA_NOTIFICACAO_NOTA_FISCAL SET VISUALIZADA = {0} WHERE ID = '{1}'", 1, notificacao.Id);

            try
            {
                _manager.SqlExecute(sql);
            }
            catch
            {

            }

            // Returns the same instance with Id and Terminal.Codigo filled in.
            return notificacao;
        }

        public void Save()
        {
            // Marks all notices of the configured terminal as seen in one statement.
            var sql = string.Format(@"UPDATE FILA_NOTIFICACAO_NOTA_FISCAL SET VISUALIZADA = {0} WHERE TERMINAL = '{1}'", 1, _manager.Config.Terminal);

            try
            {
                _manager.SqlExecute(sql);
            }
            catch
            {

            }
        }

        public List<entities.FilaNotificacaoNotaFiscal> GetAll()
        {
            // The inner joins require SERIE_NF to match a series and its species. A row with a
            // null SERIE_NF, such as the SAT alert insert, never appears here. Results come newest
            // first.
            var sql = string.Format(@"SELECT ctb.NUMERO_MODELO_FISCAL,* from FILA_NOTIFICACAO_NOTA_FISCAL fn
	                                            inner join SERIES_NF sn on sn.SERIE_NF = fn.SERIE_NF
	                                            inner join CTB_ESPECIE_SERIE ctb on ctb.ESPECIE_SERIE = sn.ESPECIE_SERIE
                                            WHERE VISUALIZADA = '0' AND TERMINAL = '{0}' order by DATA_CRIACAO desc", _manager.Config.Terminal);

            return ConvertData(_manager.SqlQuery(sql).DataTable);
        }

        public entities.FilaNotificacaoNotaFiscal GetNotificacaoSat()
        {
            // With PriorizaSAT off, the method returns null without querying.
            if (!_manager.Config.PriorizaSAT)
                return null;

            var sql = string.Format(@"SELECT top(1) DATA_CRIACAO from FILA_NOTIFICACAO_NOTA_FISCAL (NOLOCK)
                                            WHERE VISUALIZADA = '0' and STATUS = 1", _manager.Config.Terminal);

            // Only DATA_CRIACAO is read, so the returned item carries just the date of one unseen
            // status 1 row.
            var row = _manager.SqlQuery(sql).DataTable.Select().FirstOrDefault();
            if (row == null)
                return null;

            var item = new entities.FilaNotificacaoNotaFiscal
            {
                Data = row["DATA_CRIACAO"].ToDateTime()
            };

            return item;
        }

        public void SaveNotificacaoSat(entities.FilaNotificacaoNotaFiscal notificacao)
        {
            try
            {

                if (notificacao.Terminal == null)
                    notificacao.Terminal = new entities.Terminal();

                notificacao.Terminal.Codigo = string.IsNullOrEmpty(notificacao.Terminal.Codigo) ? _manager.Config.Terminal : notificacao.Terminal.Codigo;

                string sql = string.Empty;

                // A new alert appends DateTime.Now.Ticks to MOTIVO, so each inserted message text
                // differs.
                if (notificacao.Id == Guid.Empty)
                {
                    sql = string.Format(@"  
	                    INSERT INTO FILA_NOTIFICACAO_NOTA_FISCAL
                        (ID, VISUALIZADA,DATA_CRIACAO,TIPO,TERMINAL,MOTIVO) 
                        VALUES ('{0}',0,GETDATE(),1,'{1}','Notificação Sat parado  - {2}') ", Guid.NewGuid(), Escape(notificacao.Terminal.Codigo), DateTime.Now.Ticks);
                }
                else
                {
                    // With an Id set, every unseen status 1 row is marked as seen, regardless of
                    // which Id was passed.
                    sql = $@"  
	                    UPDATE  FILA_NOTIFICACAO_NOTA_FISCAL
                        SET VISUALIZADA = 1 
                        WHERE  VISUALIZADA  = 0 and status = 1";
                }

                _manager.SqlExecute(sql);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// ID is read as text and converted with ToGuid. Filial, NotaFiscal, its series and
        /// Terminal are built from their single code columns.
        /// </summary>
        private List<entities.FilaNotificacaoNotaFiscal> ConvertData(DataTable dt)
        {
            var itens = dt.Select().ToList().Select(item => new entities.FilaNotificacaoNotaFiscal
            {
                Id = item["ID"].ToString().ToGuid(),
                Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL"].ToString() },
                Motivo = item["MOTIVO"].ToString(),
                NotaFiscal = new entities.NotaFiscal
                {
                    Numero = item["NF_NUMERO"].ToString(),
                    Serie = new entities.SerieNF
                    {
                        Codigo = item["SERIE_NF"].ToString()
                    }
                },
                Status = item["Status"].ToInt32(),
                Terminal = new entities.Terminal
                {
                    Codigo = item["TERMINAL"].ToString()
                },
                NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"].ToString(),
                Data = item["Data_Criacao"].ToDateTime()
            }).ToList();

            return itens;
        }

        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
