/*
 * Writes process error logs, reporting success as a bool, and checks or forces the start of a
 * service described by LogInicioServico.
 */
using jalriren.entities;

namespace jalriren.data
{	
	public interface ILOG
	{
		#region  Functions 
        bool GenerateProcessLog(string MSGErro, string Trace, string Processo);
        LogResponse ValidaServicoLiberado(LogInicioServico log);
        void IniciarForcado(LogInicioServico log);
		#endregion
	}
}
