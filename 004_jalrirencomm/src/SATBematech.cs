/*
 * Binds the four SAT commands to exports of the Bematech SATDLL.dll through platform invoke, with
 * ANSI strings and the stdcall convention. The library is loaded on first use, and a missing file
 * or export raises DllNotFoundException or EntryPointNotFoundException at that call. The
 * signatures are the same as those of the SAT dispatcher class.
 */
using System;
using System.Runtime.InteropServices;

namespace jalriren.comm
{
    /// <summary>
    /// The path begins with a backslash, so Windows resolves it from the root of the current drive
    /// rather than from a folder beside the program. The replies stay IntPtr so that the marshaller
    /// never frees the library's buffer.
    /// </summary>
    public class SATBematech
    {

        /// <summary>
        /// Envia dados para o SAT gravar, conferir e enviar para os servidores da receita.
        /// Este é o SAT dos modelos da Bematech.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="dados">Dados no formato XML do cupom fiscal.</param>
        /// <returns>Retorna uma string com o código e mensagem devolvidos pelo SAT.</returns>
        [DllImport("\\Bematech\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(Int32 sessao, string cod, string dados);

        /// <summary>
        /// Consulta o status operacional do SAT.
        /// Este é o SAT dos modelos da Bematech.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada comando.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("\\Bematech\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(Int32 sessao, string cod);

        /// <summary>
        /// Cancels a sale identified by the CFe access key in chave, sending dadoscancel with it.
        /// Like the other imports, it marshals all three strings as ANSI and returns a pointer to
        /// the device's reply.
        /// </summary>
        [DllImport("\\Bematech\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(Int32 sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Consulta o número de sessão atual.
        /// Este é o SAT dos modelos da Bematech.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="csessao">Número da sessão.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("\\Bematech\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(Int32 sessao, string cod, Int32 csessao);
    }
}
