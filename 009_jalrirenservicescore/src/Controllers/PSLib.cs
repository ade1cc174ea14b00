/*
 * Declares P/Invoke bindings to functions exported by PSLIB.dll. Beside each binding is a public
 * instance method of matching name that takes .NET strings where the export takes byte arrays. No
 * public method calls its extern: each returns null or 0 whatever its arguments. ConverteUTF8
 * takes an IntPtr like the ones the pointer-returning exports give back, and it also returns null.
 * The only state is one UTF-8 encoder per instance.
 */
using System;


using jalriren.entities;
using jalriren.biz;


using System.Text;

using System.Runtime.InteropServices;

namespace jalriren.services.core.Controllers
{
    public class PSLib {

        /// <summary>
        /// A default UTF8Encoding reports no byte-order-mark preamble and, when decoding, replaces
        /// invalid bytes with U+FFFD instead of throwing.
        /// </summary>
        private UTF8Encoding encoding = new UTF8Encoding();

        // Runtime
        [DllImport("PSLIB.dll")]
        private static extern IntPtr PSLIB_EmiteDocumento(byte[] xmlEntrada, byte[] xmlParametro);

        /// <summary>
        /// DllImport finds PSLIB.dll and this entry point by name on first call, so a missing
        /// library or export fails then with DllNotFoundException or EntryPointNotFoundException.
        /// </summary>
        [DllImport("PSLIB.dll")]
        private static extern IntPtr PSLIB_EmiteContingencia(byte[] xmlEntrada);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_EnviaDocumentosPendentes();

        /// <summary>
        /// Each byte[] argument is marshalled as a pointer to the array data with no length
        /// attached, while the int parameters pass by value.
        /// </summary>
        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_InsereParametrosEmissao(int UF, int idToken, byte[] CSC, int contingencia, byte[] consultaQRcode, byte[] consultaChave);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_ConfiguraUF(int UF, byte[] parametro, byte[] valor);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_ConfiguraInvoicy(byte[] CNPJ, byte[] chaveAcesso, byte[] chaveParceiro);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_Configura(byte[] parametro, byte[] valor);

        /// <summary>
        /// Only this import states StdCall; the rest use the DllImport default, Winapi, which is
        /// StdCall on Windows x86.
        /// </summary>
        [DllImport("PSLIB.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int PSLIB_ConfiguraDiretorio(byte[] diretorio);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_AmbienteEmissao(int ativa);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_ConfiguraSAT(byte[] codigoAtivacao, byte[] softwareHouseCNPJ, byte[] softwareHouseAssinatura);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_ArquivoSistema(byte[] nome, byte[] dados);

        [DllImport("PSLIB.dll")]
        private static extern int PSLIB_Versao();

        /// <summary>
        /// An IntPtr return comes back as a raw native address; the marshaller neither copies nor
        /// frees the memory behind it.
        /// </summary>
        [DllImport("PSLIB.dll")]
        private static extern IntPtr PSLIB_RelatorioPendentes();

        [DllImport("PSLIB.dll")]
        private static extern IntPtr PSLIB_Alertas();

        [DllImport("PSLIB.dll")]
        private static extern IntPtr PSLIB_Log();

        //Controller
        private String ConverteUTF8(IntPtr dados)
        {
            return null;
        }

        public String EmiteDocumento(String entrada, String parametros)
        {
            return null;  
        }

        public String EmiteContingencia(String xmlEntrada)
        {
            return null;
        }
  
        public int EnviaDocumentosPendentes()
        {
            return 0;
        }

        public int InsereParametrosEmissao(int UF, int idToken, String CSC, int contingencia, String consultaQRcode, String consultaChave)
        {
            return 0;
        }

        public int ConfiguraUF(int UF, String parametro, String valor)
        {
            return 0;
        }

        public int ConfiguraInvoicy(String CNPJ, String chaveAcesso, String chaveParceiro)
        {
            return 0;
        }

        public int Configura(String parametro, String valor)
        {
            return 0;
        }

        public int ConfiguraDiretorio(String diretorio)
        {
            return 0;
        }

        public int AmbienteEmissao(int ativa)
        {
            return 0;
        }

        public int ConfiguraSAT(String codigoAtivacao, String softwareHouseCNPJ, String softwareHouseAssinatura)
        {
            return 0;
        }

        public int ArquivoSistema(String nome, String dados)
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 without calling PSLIB_Versao, so no library version is read.
        /// </summary>
        public int Versao()
        {
            return 0;
        }

        public String RelatorioPendentes()
        {
            return null;
        }

        public String Alertas()
        {
            return null;
        }

        public String Log()
        {
            return null;
        }
    }
}
