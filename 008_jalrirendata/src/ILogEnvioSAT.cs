/*
 * Logs SAT sends per note number and series with an int status, and lists open authorizations.
 */
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.data
{
    public interface ILogEnvioSAT
    {
        void Save(string obs, string erro, string nfnumero, string serienf, int status);
        List<LogSAT> GetAutorizacaoEmAberto();
    }
}
