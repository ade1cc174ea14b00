/*
 * Binds four SAT commands to exports of Sweda\SATDLL.dll through platform invoke: sending a sale,
 * querying status, cancelling the last sale and querying the session number. Each extern is
 * resolved on its first call. A missing DLL raises DllNotFoundException and a missing export
 * raises EntryPointNotFoundException at that call, not at startup. Strings are marshalled as ANSI
 * text in the system code page, and the calls use the stdcall convention; both must match the
 * native library. The parameter lists are the same as those of the SAT dispatcher class.
 */
using System;
using System.Runtime.InteropServices;

namespace jalriren.comm
{
    /// <summary>
    /// Every import returns IntPtr rather than string because a string return makes the marshaller
    /// free the native buffer with CoTaskMemFree. As an IntPtr, the reply buffer stays owned by the
    /// library and can be read with Marshal.PtrToStringAnsi. The class is never instantiated; all
    /// of its members are static externs.
    /// </summary>
    public class SATSweda
    {

        /// <summary>
        /// Envia dados para o SAT gravar, conferir e enviar para os servidores da receita.
        /// Este é o SAT dos modelos da Sweda.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="dados">Dados no formato XML do cupom fiscal.</param>
        /// <returns>Retorna uma string com o código e mensagem devolvidos pelo SAT.</returns>
        [DllImport("Sweda\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(Int32 sessao, string cod, string dados);

        /// <summary>
        /// Consulta o status operacional do SAT.
        /// Este é o SAT dos modelos da Sweda.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada comando.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Sweda\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(Int32 sessao, string cod);

        /// <summary>
        /// Cancela as últimas vendas realizadas. A validação da assinatura do QRCode será executada no aplicativo SAT.
        /// Este é o SAT dos modelos da Sweda.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT</param>
        /// <param name="chave">Chave de acesso da CFe a ser cancelada</param>
        /// <param name="dadoscancel">Dados de aquisição para o cancelamento</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Sweda\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(Int32 sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Consulta o número de sessão atual.
        /// Este é o SAT dos modelos da Sweda.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="csessao">Número da sessão.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Sweda\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(Int32 sessao, string cod, Int32 csessao);
    }
}
