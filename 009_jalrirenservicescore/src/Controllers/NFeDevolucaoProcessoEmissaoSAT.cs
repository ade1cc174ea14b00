/*
 * Emits return notes for the exchanges returned by GetNFeDevolucaoProcessoSAT. Run checks the
 * license, fetches the pending exchanges and passes each to ProcessaTroca, recording any exception
 * against that exchange. ProcessaTroca loads the ticket's note and its references, builds the XML
 * with NotaFiscal.EmitirNotaFiscal, strips line breaks and whitespace between tags, and sends it
 * with NFeMigrate.SendNFCe; on duplication or rejection a status query replaces the response.
 * Without a PDF it records the error, queues a notification, sets the note status to error and
 * throws; with a PDF it writes the file to PDF_Folder and stores it. Run does not load the static
 * Config, so Start must run first.
 */
using jalriren.biz;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using NFeDevolucaoBiz = jalriren.biz.NFeDevolucao;
using NotaFiscalBiz = jalriren.biz.NotaFiscal;
using FilaNotificacaoNotaFiscalBiz = jalriren.biz.FilaNotificacaoNotaFiscal;

namespace jalriren.services.core.Controllers
{
    public class NFeDevolucaoProcessoEmissaoSAT
    {
        /// <summary>
        /// Time after which the daily license check is due again; null forces a check.
        /// </summary>
        public static DateTime? dateValidate = null;
        /// <summary>
        /// While this holds a future time, ValidateLicense returns false without checking; a
        /// failure sets it 30 minutes ahead.
        /// </summary>
        public static DateTime? dateReValidate = null;

        public static jalriren.entities.Config Config { get; set; }

        public static void Start()
        {
            jalriren.services.core.Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();

            // The deadline is moved a day ahead before checking, so a warning keeps it; a hard
            // failure resets it to null and returns before the folder checks.
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                dateValidate = DateTime.Now.AddDays(1);
                try
                {
                    Security.CheckLicenca();
                }
                catch (LicenseWarningException)
                {
                    System.Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception )
                {
                    dateValidate = null;
                    System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return;
                }
            }

            // Start throws if PDF_Folder is unset or missing; ProcessaTroca writes into it without
            // checking or creating it and relies on this start-up check.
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
        }

        /// <summary>
        /// Returns false while the 30-minute back-off is active; otherwise, once the daily deadline
        /// has passed, it calls CheckLicencaTrayService and moves the deadline a day ahead on
        /// success. A warning returns true without moving the deadline, so the next call checks
        /// again.
        /// </summary>
        public static bool ValidateLicense()
        {
            if (dateReValidate != null && dateReValidate > DateTime.Now)
            {
                System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }
            dateReValidate = null;
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                try
                {
                    jalriren.biz.Security.CheckLicencaTrayService();
                    dateReValidate = null;
                    dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException)
                {
                    System.Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception ex)
                {
                    // For a LicenseException, AutomaticLicenseUpdate(false) is tried; if it
                    // returns true the method returns true, but dateValidate stays null so the
                    // next call checks again. Any other exception, or a failed update, clears the
                    // deadline and starts the 30-minute back-off.
                    var ok = false;
                    if (ex is LicenseWarningException || ex is LicenseException)
                    {
                        if(jalriren.biz.Security.AutomaticLicenseUpdate(false))
                        {
                            ok = true;
                        }
                    }
                    if(!ok){
                        dateValidate = null;
                        dateReValidate = DateTime.Now.AddMinutes(30);
                        System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                        return false;
                    }
                }
            }
            return true;
        }

        public static void Run()
        {
            if (!ValidateLicense())
                return;

            Helper.Console.WriteLine("Buscando trocas pendentes");
            // Each exchange is handled on its own: an exception is stored through UpdateErroEnvio
            // for that exchange and the loop continues.
            List<jalriren.entities.NFeDevolucao> trocas = NFeDevolucaoBiz.GetNFeDevolucaoProcessoSAT();

            foreach (var NFeDevolucao in trocas)
            {
                try
                {
                    ProcessaTroca(NFeDevolucao);
                }
                catch (Exception e)
                {
                    NFeDevolucaoBiz.UpdateErroEnvio(NFeDevolucao.Ticket, NFeDevolucao.CodigoFilial, NFeDevolucao.DataVenda, NFeDevolucao.Item, e.Message);
                    System.Console.WriteLine(e.Message);
                }
            }
            Helper.Console.WriteLine(Helper.Console.GetLine());
            Helper.Console.WriteLine($"{trocas.Count} trocas foram processadas");
        }

        /// <summary>
        /// Queries one note by using nota.Numero as both the first and the last number; the CNPJ is
        /// inserted exactly as stored, punctuation included.
        /// </summary>
        public static string GerarXMLConsultaNFCE(jalriren.entities.NotaFiscal nota)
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
                    (int)Config.Migrate.TipoAmbiente, nota.Filial.CNPJ, nota.Numero, nota.Numero, nota.Serie.Codigo);

            return xml;
        }

        public static void ProcessaTroca(jalriren.entities.NFeDevolucao troca)
        {
            Helper.Console.WriteLine($"Efetuando emissão de nota devolução para ticket {troca.Ticket}, filial {troca.CodigoFilial} e data {troca.DataVenda.ToShortDateString()}...");

            // The note for item "0001" of the ticket gives the number, series and branch used to
            // fetch the references and the branch name that EmitirNotaFiscal needs.
            var nota = NFeDevolucaoBiz.GetNota(troca.Ticket, troca.CodigoFilial, troca.DataVenda, "0001");
            var refNota = NFeDevolucaoBiz.GetReferecias(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo);
            var filial = jalriren.biz.Filial.Get(nota.Filial.Codigo);

            var xmlCfeDevolucao = NotaFiscalBiz.EmitirNotaFiscal(nota.Numero, nota.Serie.Codigo, filial.Nome, refNota);

            // An empty XML result skips sending and goes to the else branch, which records the
            // error without throwing.
            if (!string.IsNullOrWhiteSpace(xmlCfeDevolucao))
            {
                // Line breaks and tabs are removed first, then whitespace between tags, so "</a>\n
                // <b>" becomes "</a><b>"; spaces inside text nodes stay.
                xmlCfeDevolucao = Regex.Replace(xmlCfeDevolucao, @"\r\n?|\n|\t", "");
                xmlCfeDevolucao = new Regex(@">\s*<").Replace(xmlCfeDevolucao, "><");

                Console.WriteLine("Xml Gerado!");
                var chaveCliente = Config.Migrate.ChaveCliente;
                RetornoMigrate retorno = NFeMigrate.SendNFCe(0, xmlCfeDevolucao, chaveCliente, "", Config.Migrate.TipoAmbiente);

                var msgMigrate = retorno.MensagemSituacao;
                var pdfBase64Migrate = retorno.PDFBase64;
                var ChaveNFE = retorno.ChaveAcesso;
                var protocoloNota = retorno.Protocolo;
                var xmlAssinado = retorno.XMLAssinado;

                #region Ações de ajuste caso duplicidade ou rejeição

                // On duplication or rejection, the exchanged item that matches troca.Item gives
                // the note number and series for a status query, and its answer replaces all five
                // values.
                if 
                    (
                        retorno.MensagemSituacao.Contains("Duplicidade de NF-e") ||
                        retorno.MensagemSituacao.Contains("Rejeição")
                    )
                {
                    var trocados = jalriren.biz.Venda.GetItensTroca(troca.Ticket, troca.DataVenda);
                    var itemTroca = trocados.FirstOrDefault(p => p.Item == troca.Item);

                    var NotaFiscal = NotaFiscalBiz.Get( itemTroca.NFNumeroTroca, itemTroca.NFSerieTroca );

                    var retorno2 = NFeMigrate.SendConsultaNota(GerarXMLConsultaNFCE( NotaFiscal ), Config.Migrate.ChaveCliente, NotaFiscal.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente, NotaFiscal, Config);

                    msgMigrate = retorno2.MensagemSituacao;
                    pdfBase64Migrate = retorno2.PDFBase64;
                    protocoloNota = retorno2.Protocolo;
                    ChaveNFE = retorno2.ChaveAcesso;
                    xmlAssinado = retorno2.XMLAssinado;
                }

                // This test reads the original send message and overrides msgMigrate with a fixed
                // text, even after a query.
                if (retorno.MensagemSituacao.Contains("Nota Fiscal referenciada com a mesma Chave de Acesso"))
                {
                    msgMigrate  = "Nota de referencia não encontrada!";
                }

                #endregion

                // The note to update is fetched for troca.Item, which can differ from the "0001"
                // note used to build the XML.
                var devol = NFeDevolucaoBiz.GetNota(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item);

                // No PDF means failure: the message falls back to the send response, and the key
                // is saved if the send returned one.
                if (String.IsNullOrWhiteSpace(pdfBase64Migrate))
                {
                    if (String.IsNullOrWhiteSpace(msgMigrate)) msgMigrate = retorno.MensagemSituacao;

                    if (!String.IsNullOrEmpty(retorno.ChaveAcesso) && devol != null)
                    {
                        devol.NFE.Chave = retorno.ChaveAcesso;
                        NotaFiscalBiz.UpdateChaveNota(devol, troca.CodigoFilial);
                    }

                    NFeDevolucaoBiz.UpdateErroEnvio(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item, msgMigrate);

                    // Save returns a notification entry whose NotaFiscal supplies the number and
                    // series given to UpdateStatusSEFAZ, so the error status goes to that note.
                    var filaNotificacao = FilaNotificacaoNotaFiscalBiz.Save(troca, (int)StatusNFE.ERRO, msgMigrate);

                    NotaFiscalBiz.UpdateStatusSEFAZ(filaNotificacao.NotaFiscal.Numero, 
                                                filaNotificacao.NotaFiscal.Serie.Codigo, 
                                                TipoEmissaoNFENotaFiscal.SAT, 
                                                StatusNFE.ERRO,
                                                ChaveNFE,
                                                protocoloNota,
                                                msgMigrate,
                                                "errotroca");

                    // Run catches this and records the same message against the exchange once
                    // more.
                    throw new Exception(msgMigrate);
                }

                devol.PDFFile = pdfBase64Migrate;
                // The stored XML is the cleaned XML that was sent; the signed XML in xmlAssinado
                // is not used on this path.
                devol.Xml = xmlCfeDevolucao;
                devol.NFE.Chave = ChaveNFE;
                devol.NFE.Status = StatusNFE.Enviado.ToString();
                devol.NFE.ProtocoloAutorizacao = protocoloNota ;

                var folderPDF = System.Configuration.ConfigurationManager.AppSettings["PDF_Folder"];
                // The PDF is written straight into PDF_Folder. An I/O error here reaches Run, so
                // UpdatePDF and UpdateArquivosNota are skipped and the error is recorded against
                // the exchange.
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(folderPDF, "NF_DEVOL_" + troca.CodigoFilial + "-" + troca.Ticket + "-" + troca.DataVenda.ToString("ddMMyyyy") + "-" + troca.Item + ".pdf"), Convert.FromBase64String(pdfBase64Migrate));
                NFeDevolucaoBiz.UpdatePDF(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item, pdfBase64Migrate);

                NotaFiscalBiz.UpdateArquivosNota(devol, troca.CodigoFilial);
                
                Helper.Console.WriteLine("Nota emitida com sucesso!");
            }
            else
            {
                NFeDevolucaoBiz.UpdateErroEnvio(troca.Ticket, troca.CodigoFilial, troca.DataVenda, troca.Item, "Ocorreu um erro ao emitir a nota fiscal. " + xmlCfeDevolucao);
                Helper.Console.WriteLine("Ocorreu um erro ao emitir a nota fiscal. " + xmlCfeDevolucao);
            }
            Helper.Console.WriteLine(Helper.Console.GetLine());
        }
    }
}
