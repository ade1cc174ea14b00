/*
 * Declares operations on FilaTEF entries keyed by a string id. Entries are created by InsertTEF
 * with Pedido, TipoPagamento, NumeroParcelas and ValorAPagar, and most other members address an
 * entry by its id. Members write status, errors, completion data, responses and confirmations,
 * read status and response back as strings, and list entries by terminal, pedido, nota with serie,
 * or a terminais string.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITEF
    {
        bool TEFAbortado(string TEFID);
        bool CheckTransacoesPendentesCancel(string idTefRelacionado);
        void UpdateFormaPgto(Pedido pedido);
        List<FilaTEF> GetTEFPendente(string terminal);
        List<FilaTEF> GetTEFByPedido(string pedido);
        List<FilaTEF> GetTEFByTerminais(string terminais);
        List<FilaTEF> GetTEFByNota(string nota, string serie);
        FilaTEF Get(string id);
        void AbortarTEF(string TEFID, bool abortar);
        void CancelarRequisicaoTEFCancel(string terminal);
        void GravaStatus(string id, string mensagem);
        /// <summary>
        /// zerarDados defaults to true, so a two-argument call passes true.
        /// </summary>
        void GravaResultadoErro(string id, string mensagembool, bool zerarDados = true);
        void GravaReimpresso(string id);
        /// <summary>
        /// Eleven consecutive strings precede the rede bool, with the transaction timestamp among
        /// them as text, so a value in the wrong slot still compiles.
        /// </summary>
        void GravaConclusao(string id, string strResultado, string strCupom_Cliente,
                                            string strCupom_Loja, string strNSU_SITEF,
                                            string strNSU_Autorizador,
                                            string strCod_Autorizacao,
                                            string strData_Hora_Transacao,
                                            string strAdministradora,
                                            string strNomeInstituicao,
                                            string strNomeBandeira,
                                            bool rede);
        void InsertTEF(string id, string Pedido, string TipoPagamento, int NumeroParcelas, decimal ValorAPagar);
        string GetStatusTEF(string id);        
        void ConfirmaPagamentoTEF(string idSiTef, string pedido);
        /// <summary>
        /// Adds nsu_autorizador, administradora and codigoAutorizacao after the same two arguments
        /// as the shorter overload.
        /// </summary>
        void ConfirmaPagamentoTEF(string idSiTef, string pedido, string nsu_autorizador, string administradora, string codigoAutorizacao);
        void SetRespostaTEF(string id, string resposta);
        string GetRespostaTEF(string id);                
        void InsertTEFReimprimir(string id);        
        void CancelarRequisicaoTEF(string terminal);
        bool TEFHasAdministradora(string tefid);
        void SaveTEFAdministradora(string tefid, string strAdministradora);
        void SaveTEFVencimento(string tefid, string vencimento);        
        bool CheckTransacoesPendentes(string terminal);
    }
}
