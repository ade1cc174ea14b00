/*
 * Logs SAT transmissions and reads back logs of notes left waiting for sale authorisation. Save
 * always tries to insert a row into LogsEnvioSAT. When the app setting SAT.LogSATDetalhado parses
 * to 1, it also appends a text entry to a daily file under c:\temp\LogsSAT. GetAutorizacaoEmAberto
 * pulls status-2 rows from the last 40 days that match a row in LOJA_NOTA_FISCAL, then fetches
 * each note's "Retorno" error text. Both methods use the one Manager built from the current
 * HttpContext in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Text;
using System.Web;
using jalriren.data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class LogEnvioSAT : ILogEnvioSAT
    {
        private readonly Manager _manager;
        public LogEnvioSAT()
        {
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Grava log das transmissões com o SAT
        /// </summary>
        /// <param name="obs"></param>
        /// <param name="erro"></param>
        /// <param name="nfnumero"></param>
        /// <param name="serienf"></param>
        /// <param name="status"></param>
        public void Save(string obs, string erro, string nfnumero, string serienf, int status)
        {
            // Any database failure is swallowed here, so file logging below still runs.
            try
            {
                // Text values go through EscapeSql, which doubles single quotes, while erro has
                // its quotes removed; status is written inside quotes like the other values.
                var query = string.Format(@"insert into LogsEnvioSAT(id, Obs,Erro, status, NF_NUMERO, SeriaNF) values
                                (newid(),'{0}','{1}', '{2}','{3}', '{4}')", EscapeSql(obs), erro.Replace("'",""), status, EscapeSql(nfnumero), EscapeSql(serienf));
                _manager.SqlExecute(query);
            }
            catch (Exception e) { }

            try
            {
                // A missing or non-numeric setting makes int.Parse throw, and the outer catch then
                // skips file logging without any notice.
                if (int.Parse((ConfigurationManager.AppSettings["SAT.LogSATDetalhado"]) as string) == 1)
               
                {
                    ////Grava arquivo de log no diretório c:\temp\LogsSAT

                    if (!Directory.Exists(@"c:\temp\"))
                    {
                        try { Directory.CreateDirectory(@"c:\temp\"); }
                        catch (Exception e) { }
                    }
                    if (!Directory.Exists(@"c:\temp\LogsSAT"))
                    {
                        try { Directory.CreateDirectory(@"c:\temp\LogsSAT"); }
                        catch (Exception e) { }
                    }
                    var sb = new StringBuilder();
                    // If the directory could not be created, nothing is written and no error is
                    // raised.
                    if (Directory.Exists(@"c:\temp\LogsSAT"))
                    {
                        var passouProArquivo = File.Exists(@"c:\temp\LogsSAT\LogSAT" + DateTime.Now.ToString("ddMMyyyy") + ".txt");
                        if (passouProArquivo)
                        {
                            // The day's file is read in full and rewritten with the new entry
                            // appended, so each call costs more as the day's log grows.
                            var txtArquivo = File.ReadAllText(@"c:\temp\LogsSAT\LogSAT" + DateTime.Now.ToString("ddMMyyyy") + ".txt");
                            sb.AppendLine(txtArquivo);
                        }
                        sb.AppendLine("Data:  " + DateTime.Now.ToString("dd/MM/yyyy"));
                        sb.AppendLine("Obs: " + obs);
                        sb.AppendLine("Erro: " + erro.Replace("'", ""));
                        sb.AppendLine("Nota/Serie: " + nfnumero + " - " + serienf);
                        sb.AppendLine("--------------------------------------------------------------------------------------------------\n");
                        File.WriteAllText(@"c:\temp\LogsSAT\LogSAT" + DateTime.Now.ToString("ddMMyyyy") + ".txt", sb.ToString());
                    }
                }

            }
            catch
            {
            }

        }
        /// <summary>
        /// Busca as notas que morreram na hora de solicitar a autorização de venda ao SAT
        /// </summary>
        /// <returns></returns>
        public List<LogSAT> GetAutorizacaoEmAberto()
        {
            // The cutoff is the date 40 days back, formatted as yyyyMMdd and compared as a string
            // against DATA.
            var sql = @"select * from logsenviosat(nolock) a 
                             join LOJA_NOTA_FISCAL b on a.NF_NUMERO = b.NF_NUMERO and a.SeriaNF = b.SERIE_NF
                            where a.status = 2
                            and a.DATA > '" + DateTime.Now.AddDays(-40).ToString("yyyyMMdd") + "'";
            var queryExec = _manager.SqlQuery(sql);

            // The join yields one LogSAT per matching log row, so a note with several status-2
            // rows appears more than once.
            var res = queryExec.DataTable.Select().ToList()
                .Select(item => new LogSAT() { NFNumero = item["nf_numero"].ToString(), SerieNF = item["serianf"].ToString() }).ToList();

            foreach (var logSat in res)
            {
                var sql2 = @"select erro from logsenviosat where NF_NUMERO = '" + EscapeSql(logSat.NFNumero) +
                           "' and SeriaNF = '" + EscapeSql(logSat.SerieNF) + @"'
                            and ERRO like '%Retorno%'";

                // Each note costs one extra query, and MSG holds whatever SqlQueryUniq returns for
                // its error rows.
                logSat.MSG = _manager.SqlQueryUniq(sql2);
            }

            return res;
        }

        private static string EscapeSql(string value)
        {
            // Null passes through unchanged; for example, d'água becomes d''água.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
