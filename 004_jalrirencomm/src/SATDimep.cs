/*
 * Binds four SAT commands to exports of Dimep\SATDLL.dll through platform invoke: sending a sale,
 * querying operating status, cancelling the last sale and querying the session number. The runtime
 * loads the library on the first call of any of these methods. If the file or an export is
 * missing, DllNotFoundException or EntryPointNotFoundException is raised at that call. Strings
 * cross as ANSI text in the system code page, so characters outside that code page cannot reach
 * the device unchanged. The stdcall convention must match the native exports.
 */
using System;
using System.Runtime.InteropServices;

namespace jalriren.comm
{
    /// <summary>
    /// Each reply is an IntPtr so that the marshaller leaves the native buffer alone. Declaring
    /// string instead would make it release the pointer with CoTaskMemFree, memory the library did
    /// not hand over. Callers convert the pointer with Marshal.PtrToStringAnsi. The parameter lists
    /// are the same as those of the SAT dispatcher and the other vendor classes, so any of them can
    /// sit behind one call site.
    /// </summary>
    public class SATDimep
    {

        /// <summary>
        /// Envia dados para o SAT gravar, conferir e enviar para os servidores da receita.
        /// Este é o SAT dos modelos da Dimep.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="dados">Dados no formato XML do cupom fiscal.</param>
        /// <returns>Retorna uma string com o código e mensagem devolvidos pelo SAT.</returns>
        [DllImport("Dimep\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(Int32 sessao, string cod, string dados);

        /// <summary>
        /// Consulta o status operacional do SAT.
        /// Este é o SAT dos modelos da Dimep.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada comando.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Dimep\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(Int32 sessao, string cod);

        /// <summary>
        /// Cancela as últimas vendas realizadas. A validação da assinatura do QRCode será executada no aplicativo SAT.
        /// Este é o SAT dos modelos da Dimep.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT</param>
        /// <param name="chave">Chave de acesso da CFe a ser cancelada</param>
        /// <param name="dadoscancel">Dados de aquisição para o cancelamento</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Dimep\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(Int32 sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Consulta o número de sessão atual.
        /// Este é o SAT dos modelos da Dimep.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="csessao">Número da sessão.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Dimep\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(Int32 sessao, string cod, Int32 csessao);
    }
}
