/*
 * Binds the four SAT commands to exports of satcare.dll through platform invoke, with ANSI string
 * marshalling and the stdcall convention. The library is loaded on the first call, and a missing
 * file or export surfaces then as DllNotFoundException or EntryPointNotFoundException. The
 * signatures are the same as those of the SAT dispatcher class.
 */
using System;
using System.Runtime.InteropServices;

namespace jalriren.comm
{
    /// <summary>
    /// Because of the leading backslash, the SATCare folder is looked up from the root of the
    /// current drive. Each reply is an IntPtr, so the marshaller does not free the library's
    /// buffer.
    /// </summary>
    public class SATCare
    {

        /// <summary>
        /// Envia dados para o SAT gravar, conferir e enviar para os servidores da receita.
        /// Este é o SAT dos modelos SATCare.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="dados">Dados no formato XML do cupom fiscal.</param>
        /// <returns>Retorna uma string com o código e mensagem devolvidos pelo SAT.</returns>
        [DllImport("\\SATCare\\satcare.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(Int32 sessao, string cod, string dados);

        /// <summary>
        /// Consulta o status operacional do SAT.
        /// Este é o SAT dos modelos SATCare.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada comando.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("\\SATCare\\satcare.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(Int32 sessao, string cod);

        /// <summary>
        /// Cancels the sale whose CFe access key is passed in chave, along with the cancellation
        /// data in dadoscancel. It returns a pointer to the reply text, which callers read after
        /// checking it against IntPtr.Zero.
        /// </summary>
        [DllImport("\\SATCare\\satcare.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(Int32 sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Consulta o número de sessão atual.
        /// Este é o SAT dos modelos SATCare.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="csessao">Número da sessão.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("\\SATCare\\satcare.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(Int32 sessao, string cod, Int32 csessao);
    }
}
