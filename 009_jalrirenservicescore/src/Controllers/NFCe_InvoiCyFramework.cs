/*
 * Emits a document XML through EmiteDocumento in contingency mode and turns the library's reply
 * into a RetornoMigrate. Emitir configures the library in a fixed order: directory, credentials,
 * environment, endpoint URL, emission parameters, auto-fill and auto-increment. It throws when a
 * checked setting returns 0. A query document is then sent unchanged, while any other document is
 * rewritten and emitted. The reply is an outer XML message whose Documento node holds a second XML
 * document. From that inner document it reads status, model, series and number, then decodes the
 * Base64 signed XML to get the access key and QR code.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;            
using System.Reflection;
using System.Net.Mail;

namespace jalriren.services.core.Controllers
{
    public class NFCe_InvoiCyFramework
    {
        /// <summary>
        /// The Homologacao environment maps to 2 and any other value to 1. A non-blank email
        /// replaces the recipient e-mail in the document before sending.
        /// </summary>
        public RetornoMigrate Emitir(string CNPJ, string chaveAcesso, string chaveParceiro, jalriren.entities.MigrateTipoAmbiente ambiente,  int uf, string token, string cscToken, bool autopreenchimento, string xmlEnvio, string email)
        {
            try
            {
                var filefw = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\\\" + "poslib.cfg";                 
                var dirfw = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";

                var retMigrate = new RetornoMigrate();
                var nfce = new XmlDocument();
                var serv = new EmiteDocumento();
                var xmlEnvioDev = new XmlDocument();
                var xmlEnvioDevAux = new XmlDocument();
                                                 
                int r = 0;
                                           
                // File.Exists returns false for a directory path, so when dirfw names an existing
                // folder this call runs and points the library at the assembly's folder.
                if (!File.Exists(dirfw))
                {
                    r = serv.ConfiguraDiretorio(dirfw);
                }

                r = serv.ConfiguraInvoicy(CNPJ, chaveAcesso, chaveParceiro);
                // A 0 from this and the settings below means failure. It can come from the library
                // or from an exception swallowed inside EmiteDocumento.
                if (r == 0) throw new Exception("Erro ao tentar configurar a dll InvoiCyFramework com cnpj , chave de acesso e chave do parceiro.");

                r = serv.configuraAmbiente(ambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao ? 2 : 1);
                if (r == 0) throw new Exception("Erro ao tentar configurar ambiente de homologação.");
                                                           
                // A document containing "<Consulta><ModeloDocumento>" is a query and goes to the
                // query endpoint; anything else goes to the reception endpoint. Each endpoint has
                // a homologation address and a production address.
                if (xmlEnvio.Contains("<Consulta><ModeloDocumento>"))
                { r = serv.Configura("URLExecute", ambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao ? "https://consultahomolog.invoicy.com.br/aconsultadocumentos.aspx" : "https://consulta.invoicy.com.br/aconsultadocumentos.aspx"); }
                else { r = serv.Configura("URLExecute", ambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao ? "https://homolog.invoicy.com.br/arecepcao.aspx" : "https://app.invoicy.com.br/arecepcao.aspx"); }
                if (r == 0) throw new Exception("Erro ao tentar configurar endereco da url de produção ou homologação.");

                // The fourth argument, 1, is passed as contingencia.
                r = serv.InsereParametrosEmissao(uf, token.ToInt32(0), cscToken, 1, NFCe.Config.Migrate.UrlConsultaQRcode, NFCe.Config.Migrate.UrlConsultaChave);
                if (r == 0) throw new Exception("Erro ao tentar inserir os parametros de  emissão .");

                r = serv.Configura("AUTO_PREENCHE", autopreenchimento ? "1" : "0"); //Para migrate auto-preença campos faltand                
                if (r == 0) throw new Exception("Erro ao tentar configurar o auto-preenchimento.");

                // Unlike the settings above, a 0 here does not stop the emission.
                r = serv.Configura("AUTO_INCREMENTA", "0");

                // A query is sent as is and its reply is not parsed; the caller gets an empty
                // RetornoMigrate.
                if (xmlEnvio.Contains("<Consulta><ModeloDocumento>"))
                {
                    serv.Emite(xmlEnvio, String.Empty);
                    return new RetornoMigrate();
                }

                xmlEnvioDev.LoadXml(xmlEnvio);

                // The recipient e-mail changes only when the argument is non-blank and the node
                // exists; documents without that path keep their content.
                if (!String.IsNullOrWhiteSpace( email ) &&
                     xmlEnvioDev.SelectSingleNode("//Envio/dest/enderDest/xEmail_dest") != null )
                     {
                      xmlEnvioDev.SelectSingleNode("//Envio/dest/enderDest/xEmail_dest").InnerText = email;
                     }

                // Overwrites whatever tpEmis value the caller sent, so every non-query emission
                // goes out with 9.
                xmlEnvioDev.SelectSingleNode("//Envio/ide/tpEmis").InnerText = "9"; //modo contingência
                
                var retorno = serv.Emite(xmlEnvioDev.OuterXml, String.Empty);

                xmlEnvioDevAux.LoadXml(retorno);

                // Code 103 stops the emission as a certificate failure. Any other code continues
                // and is stored later in CodigoEnvio.
                var codRetEnvio = xmlEnvioDevAux.DocumentElement.SelectSingleNode("/MensagemItem/Codigo")?.InnerText;
                                              
                if (codRetEnvio == "103")
                { throw new Exception("Falha na validação do certificado digital."); }


                // The Documento text is itself an XML document. When it is absent, the outer
                // Descricao text becomes the exception message.
                var respEnvio = xmlEnvioDevAux.DocumentElement.SelectSingleNode("/MensagemItem/Documentos/DocumentosItem/Documento")?.InnerText;

                if (respEnvio == null)
                {
                    throw new Exception(xmlEnvioDevAux.DocumentElement.SelectSingleNode("/MensagemItem/Descricao")?.InnerText);
                }

                // Reloads the same XmlDocument with the inner document, so every XPath query below
                // runs against it rather than the outer message.
                xmlEnvioDevAux.LoadXml(respEnvio);

                var codRetorno = xmlEnvioDevAux?.DocumentElement?.SelectSingleNode("//SitDescricao")?.InnerText;
                var sitCodigo = xmlEnvioDevAux?.DocumentElement?.SelectSingleNode("//SitCodigo")?.InnerText;
                var xmlAssinadoBase64 = xmlEnvioDevAux?.DocumentElement?.SelectSingleNode("//DocXMLBase64")?.FirstChild?.Value?.ToString();

                var xmlAssinado =  ConvertXmlBase64(xmlAssinadoBase64);

                var modelo = xmlEnvioDevAux?.DocumentElement?.SelectSingleNode("//DocModelo")?.FirstChild?.InnerText;
                var numero = xmlEnvioDevAux?.DocumentElement?.SelectSingleNode("//DocNumero")?.FirstChild?.InnerText;
                var serie = xmlEnvioDevAux?.DocumentElement?.SelectSingleNode("//DocSerie")?.FirstChild?.InnerText;

                // "<chNFe>" is 7 characters long, so this takes the 44 characters right after the
                // opening tag. For example, with the tag at index 100, the key is characters 107
                // through 150.
                var chave = xmlAssinado.Substring(xmlAssinado.IndexOf("<chNFe>")+7, 44);

                // Every value stored below must be non-blank; any blank one ends the emission with
                // a generic error.
                if (String.IsNullOrWhiteSpace(sitCodigo) ||
                    String.IsNullOrWhiteSpace(xmlAssinadoBase64) || 
                    String.IsNullOrWhiteSpace(xmlAssinado) ||
                    String.IsNullOrWhiteSpace(modelo) ||                                                            
                    String.IsNullOrWhiteSpace(xmlAssinadoBase64) ||
                    String.IsNullOrWhiteSpace(serie) ||
                    String.IsNullOrWhiteSpace(numero) ||
                    String.IsNullOrWhiteSpace(codRetorno))
                        {
                            throw new Exception("Erro   ao tentar  gerar xml.");
                        }

                retMigrate.CodigoEnvio = codRetEnvio;
                retMigrate.MensagemEnvio = "Documento pendente em contingência Dll";
                retMigrate.XMLEnviado = xmlEnvio;
                // SitCodigo "108" is stored as "109", and every other code becomes "". The
                // library's description goes into MensagemSituacao unchanged.
                retMigrate.CodigoSituacao = sitCodigo == "108" ? "109" : "";
                retMigrate.MensagemSituacao = codRetorno;
                retMigrate.XMLAssinado = xmlAssinadoBase64;
                retMigrate.Modelo = modelo;
                retMigrate.Serie = serie;
                retMigrate.Numero = numero;
                retMigrate.ChaveAcesso = chave;
                    
                /*Obtendo QrCode*/
                nfce.LoadXml(xmlAssinado.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                retMigrate.QRCode = nfce.SelectNodes("//qrCode")?.Item(0)?.InnerText;

                //Relatorio p envio de doc pendente
                var relatorio = serv.RelatorioPendentes();

                return retMigrate;
            }
            catch (Exception err)
            {
                // Any failure above, including the explicit checks, reaches the caller as an
                // exception.
                throw err;
            }
        }
        
        /// <summary>
        /// Decodes the Base64 text to bytes and reads them as UTF-8. For example, "PE5GZT4=" gives
        /// "&lt;NFe&gt;".
        /// </summary>
        private string ConvertXmlBase64(string xml)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            string RespBase64 = Encoding.UTF8.GetString(Convert.FromBase64String(xml));
            return RespBase64;
        }

        private static bool IsValidEmail(string email)
            {
                 try
                    {
                        var addr = new System.Net.Mail.MailAddress(email);
                        return addr.Address == email;
                    }
                catch
                    {
                        return false;
                    }
        }
    }
}
