using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.data
{
    /// <summary>
    /// Queue of card-terminal cancellation requests, each tied to an original transaction.
    /// </summary>
    public interface ITEFCancel
    {        
        /// <summary>
        /// Pending requests are fetched per terminal, separately for each processor.
        /// </summary>
        List<FilaTEFCancel> GetTEFCancelPendenteSitef(string terminal);
        List<FilaTEFCancel> GetTEFCancelPendentePaygo(string terminal);
        void GravaStatusCancel(string id, string mensagem);
        void GravaResultadoErroCancel(string id, string mensagem);

        /// <summary>
        /// Gravar conclusão da finalização do cancelamento de venda.
        /// </summary>
        /// <param name="id">ID da venda.</param>
        /// <param name="strCupom_Cliente">Cupom para o cliente.</param>
        /// <param name="strCupom_Loja">Cupom para a loja.</param>
        /// <param name="strNSU_Cancel">Numero do NSU do Cancelamento.</param>
        /// <param name="strData_Hora_Transacao">Data e Hora da Transação.</param>
        void GravaConclusaoCancel(string id, string strCupom_Cliente,
                                            string strCupom_Loja, 
                                            string strNSU_Cancel,
                                            string strData_Hora_Transacao);
        /// <summary>
        /// Links the new cancellation id to the id of the payment it reverses.
        /// </summary>
        void InsertTEFCancel(string id, string IDTEFRelacionado);
        string GetStatusTEFCancel(string id);
        /// <summary>
        /// Confirmation takes only the cancellation id.
        /// </summary>
        void ConfirmaCancelamentoTEF(string idCancel);
        string GetCupomclienteTEFCancel(string id);
    }
}
