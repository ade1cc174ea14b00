/*
 * Records SAT submission outcomes by inserting one row per Save call into LogsEnvioSAT, using a
 * Manager built from the current HTTP request.
 */
using System;
using System.Collections.Generic;
using jalriren.data;
using jalriren.entities;
using System.Web;

namespace jalriren.nativedata
{
    public class LogEnvioSAT : ILogEnvioSAT
    {
        private readonly Manager _manager;

        public LogEnvioSAT()
        {
            // A Manager is created here from HttpContext.Current, so this class is built inside a
            // web request.
            _manager = new Manager(HttpContext.Current);
        }

        public List<LogSAT> GetAutorizacaoEmAberto()
        {
            throw new NotSupportedException();
        }

        public void Save(string obs, string erro, string nfnumero, string serienf, int status)
        {
            // Any exception, including one from the insert, is discarded, so callers get no signal
            // that logging failed.
            try
            {
                // This summary goes into the Erro column, with single quotes removed rather than
                // doubled.
                var exception = $"{{Origem:SAT,CodigoLoja:{_manager.Config.CodLoja},NF:{nfnumero},Serie:{serienf},Status:{status},Obs:{obs},Erro:{erro}}}";

                var sql = $@"insert into LogsEnvioSAT(id, Obs,Erro, status, NFNUMERO, SerieNF) values
                                (newid(),'{EscapeSql(obs)}','{exception.Replace("'", "")}', '{status}','{EscapeSql(nfnumero)}', '{EscapeSql(serienf)}')";

                _manager.SqlExecute(sql);
            }
            catch (Exception) { }
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil; null returns null, which
            // interpolates as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
