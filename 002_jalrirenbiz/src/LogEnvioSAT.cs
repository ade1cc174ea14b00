/*
 * Delegates to the ILogEnvioSAT implementation from Interface, created per call. Save records a
 * send attempt with notes, error text, invoice number, series and a status code, and
 * GetAutorizacaoEmAberto returns the LogSAT entries that implementation reports.
 */
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
    public class LogEnvioSAT
    {
        public static void Save(string obs, string erro, string nfnumero, string serienf, int status)
        {
            data.ILogEnvioSAT manager = Interface.CreateLogEnvioSAT();
            manager.Save(obs, erro, nfnumero, serienf, status);
        }

        public static List<LogSAT> GetAutorizacaoEmAberto()
        {
            data.ILogEnvioSAT manager = Interface.CreateLogEnvioSAT();
            List<LogSAT> retorno = manager.GetAutorizacaoEmAberto();
            return retorno;
        }
    }
}
