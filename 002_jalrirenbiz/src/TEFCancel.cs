/*
 * Forwards TEF cancellation queue operations to an ITEFCancel obtained from
 * Interface.CreateTEFCancel on each call, and keeps no state. Pending cancellations are read per
 * terminal, separately for SiTef and PayGo. Each one can then be marked with a status, an error or
 * a conclusion holding the receipts and the cancellation NSU, and can be confirmed by id.
 */
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
    /// <summary>
    /// Fila de cancelamentos TEF, sobre a camada de dados escolhida (ITEFCancel).
    /// </summary>
    public class TEFCancel
    {
        /// <summary>
        /// The data-layer method names put "Cancel" before "Pendente", the reverse of these wrapper
        /// names.
        /// </summary>
        public static List<FilaTEFCancel> GetTEFPendenteCancelSitef(string terminal)
        {
            data.ITEFCancel manager = Interface.CreateTEFCancel();
            return manager.GetTEFCancelPendenteSitef(terminal);
        }

        /// <summary>
        /// PayGo cancellations come from a separate data-layer query, not the SiTef one for the
        /// same terminal.
        /// </summary>
        public static List<FilaTEFCancel> GetTEFPendenteCancelPayGo(string terminal)
        {
            data.ITEFCancel manager = Interface.CreateTEFCancel();
            return manager.GetTEFCancelPendentePaygo(terminal);
        }

        public static void GravaStatusCancel(string id, string mensagem)
        {
            data.ITEFCancel manager = Interface.CreateTEFCancel();
            manager.GravaStatusCancel(id, mensagem);
        }

        /// <summary>
        /// Unlike TEF.GravaResultadoErro, this call has no zerarDados option.
        /// </summary>
        public static void GravaResultadoErroCancel(string id, string mensagem)
        {
            data.ITEFCancel manager = Interface.CreateTEFCancel();
            manager.GravaResultadoErroCancel(id, mensagem);
        }

        public static void GravaConclusaoCancel(string id, string strCupom_Cliente, string strCupom_Loja,
                                                string strNSU_Cancel, string strData_Hora_Transacao)
        {
            data.ITEFCancel manager = Interface.CreateTEFCancel();
            manager.GravaConclusaoCancel(id, strCupom_Cliente, strCupom_Loja, strNSU_Cancel, strData_Hora_Transacao);
        }

        public static void ConfirmaCancelamentoTEF(string idCancel)
        {
            data.ITEFCancel manager = Interface.CreateTEFCancel();
            manager.ConfirmaCancelamentoTEF(idCancel);
        }
    }
}
