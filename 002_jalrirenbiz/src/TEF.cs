/*
 * Forwards TEF card-transaction queue operations to the data layer. Each method gets an ITEF from
 * Interface.CreateTEF, passes its arguments on unchanged and returns the data layer's result as
 * is. No state is held between calls. The order of the queue steps (status, conclusion,
 * confirmation, abort) is therefore kept by callers and the data layer, not by this class.
 */
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
    /// <summary>
    /// Fila de transações TEF (cartão), sobre a camada de dados escolhida (ITEF).
    /// </summary>
    public class TEF
    {
        /// <summary>
        /// Returns the pending transactions for a single terminal code.
        /// </summary>
        public static List<FilaTEF> GetTEFPendente(string terminal)
        {
            data.ITEF manager = Interface.CreateTEF();
            return manager.GetTEFPendente(terminal);
        }

        /// <summary>
        /// Takes all the terminal codes in one string, not a list, and forwards that string as it
        /// is.
        /// </summary>
        public static List<FilaTEF> GetTEFByTerminais(string terminais)
        {
            data.ITEF manager = Interface.CreateTEF();
            return manager.GetTEFByTerminais(terminais);
        }

        public static FilaTEF Get(string itemID)
        {
            data.ITEF manager = Interface.CreateTEF();
            return manager.Get(itemID);
        }

        public static bool TEFAbortado(string TEFID)
        {
            data.ITEF manager = Interface.CreateTEF();
            return manager.TEFAbortado(TEFID);
        }

        public static void AbortarTEF(string TEFID, bool abortar)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.AbortarTEF(TEFID, abortar);
        }

        /// <summary>
        /// Takes the whole order rather than a queue id, so the data layer decides which queue rows
        /// the order's payment affects.
        /// </summary>
        public static void UpdateFormaPgto(entities.Pedido pedido)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.UpdateFormaPgto(pedido);
        }

        public static void GravaStatus(string id, string mensagem)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.GravaStatus(id, mensagem);
        }

        /// <summary>
        /// zerarDados defaults to true, so callers that leave it out forward true.
        /// </summary>
        public static void GravaResultadoErro(string id, string mensagem, bool zerarDados = true)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.GravaResultadoErro(id, mensagem, zerarDados);
        }

        public static void GravaReimpresso(string id)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.GravaReimpresso(id);
        }

        /// <summary>
        /// Every result value, including the transaction date and time, travels as a string.
        /// Nothing is parsed or checked here, so malformed values reach the data layer exactly as
        /// given.
        /// </summary>
        public static void GravaConclusao(string id, string strResultado, string strCupom_Cliente,
                                            string strCupom_Loja, string strNSU_SITEF,
                                            string strNSU_Autorizador,
                                            string strCod_Autorizacao,
                                            string strData_Hora_Transacao,
                                            string strAdministradora,
                                            string strNomeInstituicao,
                                            string strNomeBandeira,
                                            bool rede)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.GravaConclusao(id, strResultado, strCupom_Cliente, strCupom_Loja, strNSU_SITEF, strNSU_Autorizador,
                strCod_Autorizacao, strData_Hora_Transacao, strAdministradora, strNomeInstituicao, strNomeBandeira, rede);
        }

        /// <summary>
        /// Confirmation takes the authorizer NSU, the card administrator and the authorization code
        /// together with the SiTef id and the order.
        /// </summary>
        public static void ConfirmaPagamentoTEF(string idSiTef, string pedido, string nsu_autorizador, string administradora, string codigoAutorizacao)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.ConfirmaPagamentoTEF(idSiTef, pedido, nsu_autorizador, administradora, codigoAutorizacao);
        }

        public static string GetRespostaTEF(string id)
        {
            data.ITEF manager = Interface.CreateTEF();
            return manager.GetRespostaTEF(id);
        }

        public static void SaveTEFAdministradora(string tefid, string strAdministradora)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.SaveTEFAdministradora(tefid, strAdministradora);
        }

        /// <summary>
        /// The due date is a string and is not checked here.
        /// </summary>
        public static void SaveTEFVencimento(string tefid, string vencimento)
        {
            data.ITEF manager = Interface.CreateTEF();
            manager.SaveTEFVencimento(tefid, vencimento);
        }
    }
}
