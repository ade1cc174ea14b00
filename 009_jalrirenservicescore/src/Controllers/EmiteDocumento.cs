/*
 * Wraps the exports of the native InvoiCyFramework.dll in instance methods that encode .NET
 * strings as UTF-8 byte arrays, call the export, and hand back either a managed string or the
 * export's Int32 unchanged. Each public method catches any exception, prints it to the console and
 * returns its default: an empty string for text results or 0 for integer results. A caller
 * therefore cannot tell a thrown exception from a native 0, and NFCe_InvoiCyFramework.Emitir
 * treats both as failure. Emitir calls the configuration methods on one instance before Emite, and
 * text replies are copied out of native memory by ConverteUTF8.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;         

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Holds only a UTF-8 encoder. Every method forwards to a static native import, so separate
    /// instances reach the same library functions.
    /// </summary>
    public class EmiteDocumento
    {
        /// <summary>
        /// Encoder for every outgoing string argument. GetBytes throws ArgumentNullException on a
        /// null string, and the calling method's catch turns that into "" or 0.
        /// </summary>
        private UTF8Encoding encoding;

        /// <summary>
        /// Imports that return IntPtr point at zero-terminated UTF-8 text, which ConverteUTF8
        /// copies into a managed string. Imports that return Int32 are passed back to callers
        /// unchanged.
        /// </summary>
        [DllImport("InvoiCyFramework.dll")]
        private static extern System.IntPtr InvoiCyFramework_EmiteDocumento(byte[] xmlEntrada, byte[] xmlParametro);

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.IntPtr InvoiCyFramework_EmiteContingencia(byte[] xmlEntrada);

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.Int32 InvoiCyFramework_EnviaDocumentosPendentes();

        /// <summary>
        /// The three integers travel as is and the three strings as UTF-8 byte arrays, in the same
        /// order as the public wrapper's parameters.
        /// </summary>
        [DllImport("InvoiCyFramework.dll")]
        private static extern System.Int32 InvoiCyFramework_InsereParametrosEmissao(System.Int32 UF, System.Int32 idToken, byte[] CSC, System.Int32 contingencia, byte[] consultaQRcode, byte[] consultaChave);                

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.Int32 InvoiCyFramework_ConfiguraUF(System.Int32 UF, byte[] parametro, byte[] valor);

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.Int32 InvoiCyFramework_ConfiguraInvoicy(byte[] CNPJ, byte[] chaveAcesso, byte[] chaveParceiro);
                                                                                          
        [DllImport("InvoiCyFramework.dll")]
        private static extern Int32 InvoiCyFramework_Configura(byte[] parametro, byte[] valor);
                                                                                                                                                  
        [DllImport("InvoiCyFramework.dll")]
        private static extern int InvoiCyFramework_ConfiguraDiretorio(byte[] diretorio);
                                      
        [DllImport("InvoiCyFramework.dll")]
        private static extern Int32 InvoiCyFramework_AmbienteEmissao(Int32 ativa);

        [DllImport("InvoiCyFramework.dll")]
        private static extern Int32 InvoiCyFramework_ConfiguraSAT(byte[] codigoAtivacao, byte[] softwareHouseCNPJ, byte[] softwareHouseAssinatura);

        [DllImport("InvoiCyFramework.dll")]
        private static extern Int32 InvoiCyFramework_ArquivoSistema(byte[] nome, byte[] dados);

        [DllImport("InvoiCyFramework.dll")]
        private static extern Int32 InvoiCyFramework_Versao();

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.IntPtr InvoiCyFramework_RelatorioPendentes();

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.IntPtr InvoiCyFramework_Alertas();

        [DllImport("InvoiCyFramework.dll")]
        private static extern System.IntPtr InvoiCyFramework_Log();

        public EmiteDocumento()
        {
            encoding = new UTF8Encoding();
        }

        /// <summary>
        /// Reads the native buffer one byte at a time until the first zero byte, which is not kept,
        /// then decodes the collected bytes as UTF-8. For example, bytes 4F 4B 00 give "OK", and a
        /// buffer whose first byte is 0 gives "". Decoding waits until the whole run is collected,
        /// so a two-byte character such as é (C3 A9) is never split.
        /// </summary>
        private string ConverteUTF8(System.IntPtr dados)
        {
            List<byte> bytes = new List<byte>();
            Int32 offset = 0;

            while (true)
            {
                byte v = Marshal.ReadByte(dados, offset++);

                if (v == 0)
                    break;
                bytes.Add(v);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// Sends the input XML and parameter XML to the native emitter and returns its text reply.
        /// If anything throws, including a null argument, the result is "". Emitir passes
        /// String.Empty for parametros and parses the reply as XML.
        /// </summary>
        public String Emite(String entrada, String parametros)
        {
            String resposta = "";

            try
            {
                System.IntPtr dados = InvoiCyFramework_EmiteDocumento(encoding.GetBytes(entrada), encoding.GetBytes(parametros));
                resposta = ConverteUTF8(dados);
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return resposta;
        }



        /// <summary>
        /// Same pattern as Emite but with a single XML argument; the result is "" when the call
        /// throws.
        /// </summary>
        public String EmiteContingencia(String xmlEntrada)
        {
            String resposta = "";

            try
            {
                System.IntPtr dados = InvoiCyFramework_EmiteContingencia(encoding.GetBytes(xmlEntrada));
                resposta = ConverteUTF8(dados); 
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return resposta;
        }



        /// <summary>
        /// Returns the export's Int32 as is, or 0 if the call throws.
        /// </summary>
        public Int32 EnviaDocumentosPendentes()
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_EnviaDocumentosPendentes();
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Emitir passes 1 as contingencia and treats a 0 result as failure.
        /// </summary>
        public Int32 InsereParametrosEmissao(Int32 UF, Int32 idToken, String CSC, Int32 contingencia, String consultaQRcode, String consultaChave)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_InsereParametrosEmissao(UF, idToken, encoding.GetBytes(CSC), contingencia, encoding.GetBytes(consultaQRcode), encoding.GetBytes(consultaChave));
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Passes a per-UF setting as a UF number plus a key/value pair, with both strings UTF-8
        /// encoded.
        /// </summary>
        public Int32 ConfiguraUF(Int32 UF, String parametro, String valor)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_ConfiguraUF(UF, encoding.GetBytes(parametro), encoding.GetBytes(valor));
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Emitir calls this first among its checked settings, and a 0 stops the emission with an
        /// exception.
        /// </summary>
        public Int32 ConfiguraInvoicy(String CNPJ, String chaveAcesso, String chaveParceiro)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_ConfiguraInvoicy(encoding.GetBytes(CNPJ), encoding.GetBytes(chaveAcesso), encoding.GetBytes(chaveParceiro));
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Generic key/value setter. Emitir uses it for the keys URLExecute, AUTO_PREENCHE and
        /// AUTO_INCREMENTA.
        /// </summary>
        public Int32 Configura(String parametro, String valor)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_Configura(encoding.GetBytes(parametro), encoding.GetBytes(valor)); 
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Passes a folder path to the library. Emitir uses the folder of the executing assembly.
        /// </summary>
        public Int32 ConfiguraDiretorio(String diretorio)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_ConfiguraDiretorio(encoding.GetBytes(diretorio));
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Despite the lowercase name, this forwards to the AmbienteEmissao export. Emitir passes 2
        /// for homologation and 1 for any other environment.
        /// </summary>
        public Int32 configuraAmbiente(Int32 ativa)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_AmbienteEmissao(ativa);
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// All three strings are UTF-8 encoded, and the result is 0 if encoding or the call throws.
        /// </summary>
        public Int32 ConfiguraSAT(String codigoAtivacao, String softwareHouseCNPJ, String softwareHouseAssinatura)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_ConfiguraSAT(encoding.GetBytes(codigoAtivacao), encoding.GetBytes(softwareHouseCNPJ), encoding.GetBytes(softwareHouseAssinatura));
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Forwards a name and its content as UTF-8 byte arrays.
        /// </summary>
        public Int32 ArquivoSistema(String nome, String dados)
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_ArquivoSistema(encoding.GetBytes(nome), encoding.GetBytes(dados));
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// Takes no input, so the only source of a 0 result besides the library itself is a thrown
        /// exception.
        /// </summary>
        public Int32 Versao()
        {
            Int32 r = 0;

            try
            {
                r = InvoiCyFramework_Versao();
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return r;
        }

        /// <summary>
        /// RelatorioPendentes, Alertas and Log take no input and return the library's text through
        /// ConverteUTF8, or "" on failure. Emitir calls RelatorioPendentes after a successful
        /// emission.
        /// </summary>
        public String RelatorioPendentes()
        {
            String resposta = "";

            try
            {
                System.IntPtr dados = InvoiCyFramework_RelatorioPendentes();
                resposta = ConverteUTF8(dados);
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return resposta;
        }

        public String Alertas()
        {
            String resposta = "";

            try
            {
                System.IntPtr dados = InvoiCyFramework_Alertas();
                resposta = ConverteUTF8(dados);
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return resposta;
        }

        public String Log()
        {
            String resposta = "";

            try
            {
                System.IntPtr dados = InvoiCyFramework_Log();
                resposta = ConverteUTF8(dados);
            }
            catch (System.Exception erro)
            {
                Console.WriteLine(erro.ToString());
            }

            return resposta;
        }
    }
}
