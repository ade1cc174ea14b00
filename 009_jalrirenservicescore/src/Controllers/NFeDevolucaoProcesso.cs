/*
 * Emits return fiscal notes in batches. Start loads configuration, checks the license at most once
 * a day and requires the PDF_Folder setting to name an existing directory. Run then fetches the
 * pending exchanges and hands each one to ProcessaTroca. ProcessaTroca gets the XML from
 * biz.NFeDevolucao.EmitirNota and sends it through NFeMigrate.SendNFCe, falling back to a status
 * query when the answer reports duplication or rejection; it then either records the error and
 * throws, or stores the PDF, XML, key and protocol. The static Config and the two license
 * timestamps are shared by all methods, and GerarXMLConsultaNFCE and ProcessaTroca read
 * Config.Migrate, so Start or Run must load it first.
 */
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core.Utils;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using NFeDevolucaoBiz = jalriren.biz.NFeDevolucao;
using NotaFiscalBiz = jalriren.biz.NotaFiscal;

namespace jalriren.services.core.Controllers
{
    public class WebClientWithTimeout : System.Net.WebClient
    {
        public int Timeout { get; set; } = 1000; // In ms
        /// <summary>
        /// Every WebRequest this client builds gets Timeout copied onto it, so callers set Timeout
        /// before starting a request; the default of 1000 gives one second.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            System.Net.WebRequest result = base.GetWebRequest(uri);
            result.Timeout = Timeout;
            return result;
        }
    }
    public class NFeDevolucao
    {

        /// <summary>
        /// Time after which the daily license check is due again; null makes the next Start or
        /// ValidateLicense call check at once.
        /// </summary>
        public static DateTime? dateValidate = null;
        /// <summary>
        /// While this holds a future time, ValidateLicense returns false without checking, so a
        /// failed check is retried only after the back-off ends.
        /// </summary>
        public static DateTime? dateReValidate = null;

        public static jalriren.entities.Config Config { get; set; }

        public static void Start( bool forcarInicio )
        {
            jalriren.services.core.Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();

            // The deadline is moved a day ahead before checking, so a warning keeps that day,
            // while a hard failure resets it to null and the next Start checks again.
            if ( dateValidate == null || dateValidate < DateTime.Now)
            {
                dateValidate = DateTime.Now.AddDays(1);
                try
                {
                    jalriren.biz.Security.CheckLicenca();
                }
                catch (LicenseWarningException)
                {
                    System.Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception )
                {
                    dateValidate = null;
                    System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    // Returning here skips the folder checks and the validation service; an
                    // expired license is only logged and does not throw.
                    return;
                }
            }
            
            // PDF_Folder must be set and must exist when Start runs, otherwise Start throws;
            // ProcessaTroca later creates the folder itself if it is missing.
            var folderPDF = System.Configuration.ConfigurationManager.AppSettings["PDF_Folder"];
            if (String.IsNullOrWhiteSpace(folderPDF))
            {
                Helper.Console.WriteLine("Pasta de localização dos PDF não informada na configuração [PDF_Folder]");
                throw new Exception("Pasta de localização dos PDF não informada na configuração [PDF_Folder]");
            }
            if (!Directory.Exists(folderPDF))
            {
                Helper.Console.WriteLine("Pasta de localização dos PDF não existe ou sem permissão de acesso.");
                throw new Exception("Pasta de localização dos PDF não existe ou sem permissão de acesso.");
            }

            if( !Settings.Aplicacao.Nativo) 
                    ValidationService.Validate( Servicos.Devolucao , forcarInicio );
        }

        /// <summary>
        /// Returns false at once while the back-off is active; otherwise, once the daily deadline
        /// has passed, it calls CheckLicencaTrayService. Example: a failure at 10:00 sets
        /// dateReValidate to 10:10, so a call at 10:05 returns false and a call at 10:11 checks
        /// again. A warning returns true but leaves dateValidate unchanged, so the next call checks
        /// again.
        /// </summary>
        public static bool ValidateLicense()
        {
            if (NFeDevolucao.dateReValidate != null && NFeDevolucao.dateReValidate > DateTime.Now)
            {
                System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }
            NFeDevolucao.dateReValidate = null;

            if ( NFeDevolucao.dateValidate == null || NFeDevolucao.dateValidate < DateTime.Now)
            {
                try
                {
                    jalriren.biz.Security.CheckLicencaTrayService();
                    NFeDevolucao.dateReValidate = null;
                    NFeDevolucao.dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException)
                {
                    System.Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception )
                {
                    NFeDevolucao.dateValidate = null;
                    NFeDevolucao.dateReValidate = DateTime.Now.AddMinutes(10);
                    System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Config is reloaded with Get(true) when Start has not filled it or it has no Migrate
        /// section, because the query builder and ProcessaTroca read Config.Migrate.
        /// </summary>
        public static void Run( bool ForcarInicio )
        {
            if (Config == null || Config.Migrate == null) Config = jalriren.biz.Config.Get(true);

            if (!ValidateLicense())
                return;

            if (!Settings.Aplicacao.Nativo) 
                ValidationService.Validate(Servicos.Devolucao, ForcarInicio);

            // Each exchange is processed on its own: an exception is stored through
            // UpdateErroEnvio under that ticket, branch, sale date and item, and the loop goes on
            // with the next exchange.
            var trocas = jalriren.biz.NFeDevolucao.GetNFeDevolucao();
            foreach (var NFeDevolucao in trocas){
                try {
                    ProcessaTroca(NFeDevolucao);
                }
                catch (Exception e){
                    jalriren.biz.NFeDevolucao.UpdateErroEnvio(NFeDevolucao.Ticket, NFeDevolucao.CodigoFilial, NFeDevolucao.DataVenda, NFeDevolucao.Item, e.Message);
                     System.Console.WriteLine(e.Message);
                }
            }
            Helper.Console.WriteLine(Helper.Console.GetLine());
            // The count covers every exchange fetched, whether it succeeded or failed.
            Helper.Console.WriteLine($"{trocas.Count} trocas foram processadas");
        }

        /// <summary>
        /// Builds a query for one note by using nota.Numero as both the first and the last number,
        /// and leaves the access key and date fields empty. The CNPJ loses '-', '.' and '/', so
        /// 12.345.678/0001-90 becomes 12345678000190.
        /// </summary>
        public static string GerarXMLConsultaNFCE( jalriren.entities.NotaFiscal nota )
        {
            var xml = String.Format(
                    "<Consulta>" +
                    "<ModeloDocumento>NFe</ModeloDocumento>" +
                    "<Versao>3.10</Versao>" +
                    "<tpAmb>{0}</tpAmb>" +
                    "<CnpjEmissor>{1}</CnpjEmissor>" +
                    "<NumeroInicial>{2}</NumeroInicial>" +
                    "<NumeroFinal>{3}</NumeroFinal>" +
                    "<Serie>{4}</Serie>" +
                    "<ChaveAcesso></ChaveAcesso>" +
                    "<DataEmissaoInicial></DataEmissaoInicial>" +
                    "<DataEmissaoFinal></DataEmissaoFinal>" +
                    "</Consulta>", 
                    (int)Config.Migrate.TipoAmbiente, nota.Filial.CNPJ.Replace("-", "").Replace(".", "").Replace("/", "" ), nota.Numero, nota.Numero, nota.Serie.Codigo);

            return xml;
        }

        /// <summary>
        /// The success path needs both the flag from EmitirNota and non-empty XML. A failure after
        /// sending is written to the note and exchange records and then thrown for Run to record.
        /// </summary>
        public static void ProcessaTroca(jalriren.entities.NFeDevolucao troca)
        {
            Helper.Console.WriteLine($"Efetuando emissão de nota devolução para ticket {troca.Ticket}, filial {troca.CodigoFilial} e data {troca.DataVenda.ToShortDateString()}...");

            // An Item of "0" is replaced, before emission, by the item of the first exchanged
            // entry for this ticket and sale date.
            if (troca.Item == "0") 
            {
                var cupomDevTemp = jalriren.biz.Venda.GetItensTroca(troca.Ticket, troca.DataVenda);
                troca.Item = cupomDevTemp.FirstOrDefault().Item;
            }

            // When ItemID has a value it is sent in place of the ticket. Item2 must be true for
            // the send path; in the else branch the text in Item1 is appended to the stored error.
            var xmlCfe = biz.NFeDevolucao.EmitirNota( !troca.ItemID.HasValue ? troca.Ticket : troca.ItemID.ToString() , troca.CodigoFilial, troca.DataVenda, troca.Item );
            var xmlCfeDevolucao = xmlCfe.Item1;

            if (xmlCfe.Item2 && !string.IsNullOrWhiteSpace(xmlCfeDevolucao))
            {
                Console.WriteLine("Xml Gerado!");
                var chaveCliente = Config.Migrate.ChaveCliente;
                RetornoMigrate retorno = NFeMigrate.SendNFCe(0, xmlCfeDevolucao, chaveCliente, "", Config.Migrate.TipoAmbiente);

                // These five locals start from the send response and may be overwritten by the
                // status query below, so the later steps read them rather than retorno.
                var msgMigrate = retorno.MensagemSituacao;
                var pdfBase64Migrate = retorno.PDFBase64;
                var ChaveNFE = retorno.ChaveAcesso;
                var protocoloNota = retorno.Protocolo;
                var xmlAssinado = retorno.XMLAssinado;

                // The exchanged item that matches troca.Item supplies NFNumeroTroca and
                // NFSerieTroca, which select the note record to update.
                var trocados = jalriren.biz.Venda.GetItensTroca(troca.Ticket, troca.DataVenda);
                if (troca.Item == "0") troca.Item = trocados.FirstOrDefault().Item;
                var itemTroca = trocados.FirstOrDefault(p => p.Item == troca.Item);

                jalriren.entities.NotaFiscal NotaFiscal = new jalriren.entities.NotaFiscal();
                NotaFiscal = NotaFiscalBiz.Get(itemTroca.NFNumeroTroca, itemTroca.NFSerieTroca);

                #region Ações de ajuste caso duplicidade, já enviada ou rejeição

                // With no situation message the send is treated as failed, and MensagemEnvio
                // becomes the exception text that Run records.
                if ( retorno.MensagemSituacao == null )
                {
                    throw new Exception(retorno.MensagemEnvio);
                }

                // On duplication or rejection the note is looked up through GerarXMLConsultaNFCE
                // and all five values come from that answer; if the answer carries a PDF, the
                // success path below still runs.
                if ( retorno.MensagemSituacao.Contains("Duplicidade de NF-e") || retorno.MensagemSituacao.Contains("Rejeição") )
                {
                    var retorno2 = NFeMigrate.SendConsultaNota(GerarXMLConsultaNFCE(NotaFiscal), Config.Migrate.ChaveCliente, NotaFiscal.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente, NotaFiscal, Config);
                    msgMigrate = retorno2.MensagemSituacao;
                    pdfBase64Migrate = retorno2.PDFBase64;
                    protocoloNota = retorno2.Protocolo;
                    ChaveNFE = retorno2.ChaveAcesso;
                    xmlAssinado = retorno2.XMLAssinado;
                }

                // This test reads the original send message and overrides msgMigrate with a fixed
                // text, even after a status query.
                if (retorno.MensagemSituacao.Contains("Nota Fiscal referenciada com a mesma Chave de Acesso"))
                {
                    msgMigrate = "Nota de referencia não encontrada!";
                }

                #endregion

                var devol = NotaFiscal;

                // No PDF means failure. The message falls back to the send response, the key is
                // saved if the send returned one, the XML is stored, and the exchange and note
                // status get the error before the throw.
                if (String.IsNullOrWhiteSpace(pdfBase64Migrate))
                {
                    if (String.IsNullOrWhiteSpace(msgMigrate)) msgMigrate = retorno.MensagemSituacao;

                    if (!String.IsNullOrEmpty(retorno.ChaveAcesso) && devol != null)
                    {
                        devol.NFE.Chave = retorno.ChaveAcesso;
                        NotaFiscalBiz.UpdateChaveNota(devol, troca.CodigoFilial);
                    }

                    // The signed XML arrives as Base64 and is decoded with Encoding.Default; when
                    // it is absent, the unsigned XML from EmitirNota is stored instead.
                    devol.Xml = string.IsNullOrWhiteSpace(xmlAssinado) ? xmlCfeDevolucao : Encoding.Default.GetString(Convert.FromBase64String(xmlAssinado));
                    NotaFiscalBiz.UpdateArquivosNota(devol, troca.CodigoFilial);
                    // Slashes are doubled in the stored message, so "a/b" is saved as "a//b".
                    NFeDevolucaoBiz.UpdateErroEnvio(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item, msgMigrate.Replace("/", "//"));

                    NotaFiscalBiz.UpdateStatusSEFAZ(devol.Numero,
                                                devol.Serie.Codigo,
                                                TipoEmissaoNFENotaFiscal.SAT,
                                                StatusNFE.ERRO,
                                                ChaveNFE,
                                                protocoloNota,
                                                msgMigrate.Replace("/", "//"),
                                                "errotroca");

                    // Run catches this and calls UpdateErroEnvio again, this time with the message
                    // whose slashes are not doubled.
                    throw new Exception(msgMigrate);
                }

                // On success the note takes the PDF, the XML (signed if present), the key and the
                // protocol, and is marked Enviado in memory; the Update calls below persist it.
                devol.PDFFile = pdfBase64Migrate;
                devol.Xml = string.IsNullOrWhiteSpace(xmlAssinado) ? xmlCfeDevolucao : Encoding.Default.GetString(Convert.FromBase64String(xmlAssinado));
                devol.NFE.Chave = ChaveNFE;
                devol.NFE.Status = StatusNFE.Enviado.ToString();
                devol.NFE.ProtocoloAutorizacao = protocoloNota;

                // A missing folder is created here, and a failure to create it or to write the PDF
                // is only logged, so the database updates still run.
                var folderPDF = ConfigurationManager.AppSettings["PDF_Folder"];
                if (!string.IsNullOrEmpty(folderPDF))
                {
                    try
                    {
                        bool exists = Directory.Exists(folderPDF);
                        if (!exists)
                        {
                            Directory.CreateDirectory(folderPDF);
                        }

                        // The file name joins the branch, the ticket, the sale date as ddMMyyyy
                        // and the item; branch 1, ticket 55 and item 2 give
                        // NF_DEVOL_1-55-<ddMMyyyy>-2.pdf.
                        File.WriteAllBytes(Path.Combine(folderPDF, "NF_DEVOL_" + troca.CodigoFilial + "-" + troca.Ticket + "-" + troca.DataVenda.ToString("ddMMyyyy") + "-" + troca.Item + ".pdf"), Convert.FromBase64String(pdfBase64Migrate));
                    }
                    catch (Exception ex)
                    {
                        jalriren.services.core.Helper.Console.WriteLine("Não foi possível criar o diretório para armaznagem dos PDFs de notas de devolução: " + ex.Message);
                    }
                }

                NotaFiscalBiz.UpdateChaveNota(devol, troca.CodigoFilial);
                NotaFiscalBiz.UpdateArquivosNota(devol, troca.CodigoFilial);
                NFeDevolucaoBiz.UpdatePDF(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item, pdfBase64Migrate);

                Helper.Console.WriteLine("Nota emitida com sucesso!");
            }
            else
            {
                // When emission fails before anything is sent, the returned text is appended to
                // the stored error and nothing is thrown, so Run does not record it a second time.
                NFeDevolucaoBiz.UpdateErroEnvio(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item, "Ocorreu um erro ao emitir a nota fiscal. " + xmlCfeDevolucao );
                Helper.Console.WriteLine("Ocorreu um erro ao emitir a nota fiscal. " + xmlCfeDevolucao);
            }
            Helper.Console.WriteLine(Helper.Console.GetLine());
        }
    }
}
