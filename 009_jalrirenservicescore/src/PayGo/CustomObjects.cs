/*
 * Carries PayGo transaction data between managed code and the PGWebLib. PW_Parameter is a plain
 * name, code and value triple. PW_GetData mirrors the native structure field by field so it can be
 * marshalled by value, and ValorMenu reads one menu option's value out of its fixed byte buffer.
 */
using System.Runtime.InteropServices;

namespace jalriren.services.core.PayGo.CustomObjects
{
    /// <summary>Um dado da transação PayGo: nome (PWINFO_xxx), código e valor.</summary>
    public class PW_Parameter
    {
        public string parameterName { get; set; }

        public int parameterCode { get; set; }

        public string parameterValue { get; set; }

        /// <summary>
        /// Stores the three values as given, with no checks.
        /// </summary>
        public PW_Parameter(string parameterName, int parameterCode, string parameterValue)
        {
            this.parameterName = parameterName;
            this.parameterCode = parameterCode;
            this.parameterValue = parameterValue;
        }
    }

    /// <summary>
    /// Descrição de um dado que a PGWebLib pede para continuar a transação (estrutura PW_GetData
    /// preenchida por PW_iExecTransac quando o retorno é PWRET_MOREDATA).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PW_GetData
    {
        /// <summary>
        /// Sizes both menu buffers: 40 items of 41 text bytes (1640 bytes) and 40 items of 256
        /// value bytes (10240 bytes).
        /// </summary>
        public const int MaxItensMenu = 40;

        /// <summary>
        /// With sequential layout, the field order and every SizeConst must match the native
        /// structure exactly; ByValTStr sizes include the terminating NUL, so szPrompt holds at
        /// most 83 characters.
        /// </summary>
        public ushort wIdentificador;
        public byte bTipoDeDado;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)] public string szPrompt;
        public byte bNumOpcoesMenu;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxItensMenu * 41)] public byte[] vszTextoMenu;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxItensMenu * 256)] public byte[] vszValorMenu;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] public string szMascaraDeCaptura;
        public byte bTiposEntradaPermitidos;
        public byte bTamanhoMinimo;
        public byte bTamanhoMaximo;
        public uint ulValorMinimo;
        public uint ulValorMaximo;
        public byte bOcultarDadosDigitados;
        public byte bValidacaoDado;
        public byte bAceitaNulo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] public string szValorInicial;
        public byte bTeclasDeAtalho;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)] public string szMsgValidacao;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)] public string szMsgConfirmacao;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)] public string szMsgDadoMaior;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)] public string szMsgDadoMenor;
        public byte bCapturarDataVencCartao;
        public uint ulTipoEntradaCartao;
        public byte bItemInicial;
        public byte bNumeroCapturas;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 84)] public string szMsgPrevia;
        public byte bTipoEntradaCodigoBarras;
        public byte bOmiteMsgAlerta;
        public byte bIniciaPelaEsquerda;
        public byte bNotificarCancelamento;
        public byte bAlinhaPelaDireita;

        /// <summary>Valor da opção <paramref name="indice"/> do menu (vszValorMenu[indice]).</summary>
        public string ValorMenu(int indice)
        {
            // Item 2, for example, is read from offset 512 for up to 256 bytes; an index of 40 or
            // more, or a negative one, runs outside the 10240-byte buffer and throws.
            return Texto(vszValorMenu, indice * 256, 256);
        }

        /// <summary>
        /// Stops at the first NUL or after tamanho bytes, whichever comes first, and decodes with
        /// Encoding.Default; a buffer that was never filled (null) gives "".
        /// </summary>
        private static string Texto(byte[] buffer, int inicio, int tamanho)
        {
            if (buffer == null) return string.Empty;
            int fim = inicio;
            while (fim < inicio + tamanho && buffer[fim] != 0) fim++;
            return System.Text.Encoding.Default.GetString(buffer, inicio, fim - inicio);
        }
    }
}
