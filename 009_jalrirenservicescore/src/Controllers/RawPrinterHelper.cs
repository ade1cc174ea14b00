using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Envia texto cru (ESC/POS, ZPL, PPLA) direto ao spooler do Windows para a impressora pelo nome,
    /// sem passar pelo driver gráfico (winspool.drv: OpenPrinter / StartDocPrinter / WritePrinter).
    /// </summary>
    public static class RawPrinterHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)] public string pDataType;
        }

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);

        /// <summary>
        /// Envia os bytes à impressora como um documento "RAW". Lança exceção quando a impressora
        /// não abre ou não recebe os bytes, para que o chamador registre a falha.
        /// </summary>
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            IntPtr hPrinter;
            Int32 dwWritten = 0;
            bool bSuccess = false;
            var di = new DOCINFOA { pDocName = "Calvoza POS", pDataType = "RAW" };

            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }

            if (!bSuccess)
                throw new Exception(string.Format("Não foi possível enviar o documento para a impressora {0} (erro {1}).", szPrinterName, Marshal.GetLastWin32Error()));

            return bSuccess;
        }

        /// <summary>Envia o texto (ANSI) à impressora.</summary>
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            Int32 dwCount = szString.Length;
            IntPtr pBytes = Marshal.StringToCoTaskMemAnsi(szString);
            try
            {
                return SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pBytes);
            }
        }
    }

    /// <summary>
    /// Impressoras de etiqueta Argox (PPLA): cada comando tem de começar na coluna 0 da linha, então
    /// o texto montado com recuo (strings verbatim) é enviado sem o espaço à esquerda de cada linha
    /// e sem as linhas vazias, com as linhas terminadas em CR LF.
    /// </summary>
    public static class RawPrinterHelperArgox
    {
        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            var linhas = (szString ?? string.Empty)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Select(linha => linha.TrimStart(' ', '\t'))
                .Where(linha => linha.Length > 0);

            return RawPrinterHelper.SendStringToPrinter(szPrinterName, string.Join("\r\n", linhas) + "\r\n");
        }
    }
}
