using System.Text;

namespace jalriren.comm
{
    /// <summary>
    /// Prepara o texto para as DLLs do SAT, que recebem as strings marshalled como ANSI mas
    /// esperam os bytes em UTF-8 (código de ativação e XML do CF-e).
    /// </summary>
    public static class Utf8TO
    {
        public static string ToUtf8(string dados)
        {
            if (dados == null) return null;

            // Os bytes UTF-8 são relidos na página de código ANSI, para que o marshaller os
            // devolva iguais à DLL.
            byte[] bytes = Encoding.UTF8.GetBytes(dados);
            return Encoding.Default.GetString(bytes);
        }
    }
}
