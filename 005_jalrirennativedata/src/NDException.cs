using System;

namespace jalriren.nativedata
{
    /// <summary>
    /// Erro de regra lançado com uma ou mais mensagens para o operador.
    /// </summary>
    public class NDException : ApplicationException
    {
        public string[] Mensagens { get; private set; }

        public NDException(string[] mensagens)
            : base(string.Join(Environment.NewLine, mensagens ?? new string[0]))
        {
            Mensagens = mensagens ?? new string[0];
        }
    }
}
