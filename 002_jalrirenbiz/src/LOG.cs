/*
 * Forwards process-error logging and service-start checks to a fresh ILOG data object per call.
 * ValidaServicoLiberado returns the data layer's LogResponse for a start request, and
 * IniciarForcado records a forced start.
 */
using jalriren.entities;
using jalriren.data;
namespace jalriren.biz
{
    public static class LOG
    {
        public static bool GenerateProcessLog(string MSGErro, string Trace, string Processo)
        {
            ILOG _ilog = Interface.CreateLOG();
            return _ilog.GenerateProcessLog(MSGErro, Trace, Processo);
        }

        public static LogResponse ValidaServicoLiberado(LogInicioServico log)
        {
            ILOG _ilog = Interface.CreateLOG();
            return _ilog.ValidaServicoLiberado(log);
        }

        public static void IniciarForcado(LogInicioServico log)
        {
            ILOG _ilog = Interface.CreateLOG();
            _ilog.IniciarForcado(log);
        }
    }
}
