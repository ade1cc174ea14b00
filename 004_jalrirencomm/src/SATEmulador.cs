/*
 * Binds the same four SAT commands to the emulator's native libraries through platform invoke,
 * using ANSI string marshalling and the stdcall convention. Sending, status and cancelling load
 * Emulador\SATDLL.dll, but the session-number query loads Emulador\SAT.dll, so both files must be
 * present for all four calls to work. Each library is loaded on the first call that needs it. A
 * missing file raises DllNotFoundException only at that point, and a missing export raises
 * EntryPointNotFoundException. The signatures are the same as those of the SAT dispatcher class
 * and the other vendor classes.
 */
using System;
using System.Runtime.InteropServices;

namespace jalriren.comm
{
    /// <summary>
    /// The replies are declared as IntPtr so the marshaller does not try to free a buffer the
    /// library owns. A string return would make it call CoTaskMemFree on that pointer. The text is
    /// read with Marshal.PtrToStringAnsi after checking the pointer against IntPtr.Zero. All
    /// members are static externs, so the class needs no instance.
    /// </summary>
    public class SATEmulador
    {

        /// <summary>
        /// Envia dados para o SAT gravar, conferir e enviar para os servidores da receita.
        /// Este é o SAT Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="dados">Dados no formato XML do cupom fiscal.</param>
        /// <returns>Retorna uma string com o código e mensagem devolvidos pelo SAT.</returns>
        [DllImport("Emulador\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr EnviarDadosVenda(Int32 sessao, string cod, string dados);

        /// <summary>
        /// Consulta o status operacional do SAT.
        /// Este é o SAT Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada comando.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Emulador\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarStatusOperacional(Int32 sessao, string cod);

        /// <summary>
        /// Cancela as últimas vendas realizadas. A validação da assinatura do QRCode será executada no aplicativo SAT.
        /// Este é o SAT Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT</param>
        /// <param name="chave">Chave de acesso da CFe a ser cancelada</param>
        /// <param name="dadoscancel">Dados de aquisição para o cancelamento</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Emulador\\SATDLL.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CancelarUltimaVenda(Int32 sessao, string cod, string chave, string dadoscancel);

        /// <summary>
        /// Consulta o número de sessão atual.
        /// Este é o SAT Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, deve mudar a cada cupom.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="csessao">Número da sessão.</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        [DllImport("Emulador\\SAT.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ConsultarNumeroSessao(Int32 sessao, string cod, Int32 csessao);
    }
}
