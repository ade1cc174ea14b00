/*
 * Emits pending fiscal sale notes for the configured terminals and records each outcome on the
 * note. Run checks the license, loads pending model 65 notes and hands each one that is not model
 * 55 to Vender. Vender builds an XML payload, sends it through NFeMigrate and classifies the
 * returned situation code into a stored status. When there is no usable reply and the SAT option
 * is on, it falls back to VenderSATNativo, which builds a CF-e XML, calls the SAT library and
 * parses its pipe-separated reply. ValidarSATAutorizado later finishes notes whose SAT reply was
 * logged, and CheckAtividadeSAT raises a notification once a day when the SAT has been silent for
 * over five days. All methods share the static Config, which Start or Run must load first, and the
 * static license timestamps.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using jalriren.comm;
using jalriren.entities;
using jalriren.services.core;
using jalriren.services.core.Controllers;
using jalriren.services.core.Utils;
using Newtonsoft.Json;
using Biz = jalriren.biz;
using Console = jalriren.services.core.Helper.Console;
using Settings = jalriren.biz.Settings;
using NFeMigrate = jalriren.biz.NFeMigrate;
using File = System.IO.File;

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Everything here is static, so every caller in the process shares one Config, one daily SAT
    /// check marker and one pair of license timestamps; nothing is kept per note or per thread.
    /// </summary>
    public static class EmissaoSAT
    {
        //controle de validação 24hrs para client
        public static DateTime? dateValidate;
        /// <summary>
        /// When set to a future time, ValidateLicense returns false at once without running the
        /// license check. It is set 30 minutes ahead after a failed check and cleared on success.
        /// dateValidate, declared above it, holds the time after which a successful check must be
        /// repeated.
        /// </summary>
        public static DateTime? dateReValidate;
        /// <summary>
        /// Declared with the other timestamps but neither read nor written by the methods of this
        /// class.
        /// </summary>
        public static DateTime? DateValidateDocPendentes;
        /// <summary>
        /// Loaded by Start, or by Run when missing. Vender, VenderSATNativo, both XML builders and
        /// ValidarSATAutorizado read Config.Migrate and other sections without null checks, so one
        /// of those two loaders must run first.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// Only its Data property is used here. CheckAtividadeSAT stores today's date in it, so the
        /// SAT status query runs at most once per calendar day for each process.
        /// </summary>
        public static FilaNotificacaoNotaFiscal ValidaSatFilaNotificacao { get; set; } = new FilaNotificacaoNotaFiscal();

        public static int execucao = 0;

        /// <summary>
        /// Passed to GetNotaPendenteSAT as the model filter. It holds only "65", so Run asks only
        /// for NFC-e notes, and a new array is built on every read.
        /// </summary>
        public static string[] AllNumeroModeloFiscal
        {
            get
            {
                return new string[] { "65" };
            }
        }

        /// <summary>
        /// Maps model numbers to display names for log and notification texts. A new dictionary is
        /// built on every access. Indexing it with a model other than 65, 55 or 59 throws
        /// KeyNotFoundException, and several message lines below index it with
        /// nota.NumeroModeloFiscal.
        /// </summary>
        public static Dictionary<string, string> AllModeloFiscal
        {
            get
            {
                return new Dictionary<string, string>
                    {
                        {"65","NFC-e"},
                        {"55","NF-e"},
                        {"59","CF-e/SAT"},
                    };
            }
        }

        /// <summary>
        /// Verifica uma vez por dia se o SAT está há mais de 5 dias sem comunicação com a SEFAZ e gera uma notificação.
        /// </summary>
        public static void CheckAtividadeSAT()
        {
            // Only the first emission terminal is used, and only as the terminal recorded on the
            // notification. With no terminal configured the whole check is skipped.
            string terminal = Settings.Terminal.Emissao.GetAll().FirstOrDefault();
            // All three conditions must hold: the SAT option is on, today has not been checked
            // yet, and a terminal exists.
            if (Config.Migrate.SAT.Ativo && ValidaSatFilaNotificacao.Data != DateTime.Today && !string.IsNullOrWhiteSpace(terminal))
            {
                // The date is stamped before the SAT is called. A failed or unreadable status
                // query therefore still counts as today's check and is not retried until the next
                // day.
                ValidaSatFilaNotificacao.Data = DateTime.Today;
                Random random = new Random();
                // The session number is random in 0..888887, because the upper bound of
                // Random.Next is exclusive. The activation code is converted before the native
                // call, and the returned pointer is read as an ANSI string.
                string response = Marshal.PtrToStringAnsi(SAT.ConsultarStatusOperacional(random.Next(888888), SAT.ConverterToUTF8(Config.Migrate.SAT.CodigoAtivacao)));
                if (response != null && response.Split('|').Length > 16)
                {
                    // Field 17 of the pipe-separated status reply is read as the time the SAT last
                    // communicated with SEFAZ. Its parsing, and the comparison below, sit inside
                    // the try, so an unparsable value only prints a message.
                    string dateSAT = response.Split('|')[17];
                    try
                    {
                        DateTime dSAT = dateSAT.ToDateTime();
                        // Example: a last contact six days ago makes Now later than that time plus
                        // five days, so a general notification is queued. A last contact four days
                        // ago passes silently.
                        if (DateTime.Now > dSAT.AddDays(5))
                        {
                            // SaveSat receives only the terminal code, the reason text and the
                            // general notification type. A failure while saving falls into the
                            // catch below, which only writes to the console.
                            Biz.FilaNotificacaoNotaFiscal.SaveSat(new FilaNotificacaoNotaFiscal
                            {
                                Terminal = new Terminal { Codigo = terminal },
                                Motivo = "SAT está há mais de 5 dias se comunicação com a SEFAZ.",
                                Tipo = NotificacaoNotaFiscalTipo.Geral,
                            });
                        }
                    }
                    catch
                    {
                        System.Console.WriteLine(
                             "Erro no processo de salvar notificação informando que o serviço está parado há mais de 5 dias. As notas podem não estar indo para o SEFAZ pelo SAT, entre em contato com o depto. de TI.");
                    }
                }
            }
        }

        /// <summary>
        /// Prepares the shared state. It starts the data context, replaces Config with a fresh
        /// load, and outside native mode hands Servicos.EmitirNotaFiscalMigrate and the
        /// forcarInicio flag to ValidationService.
        /// </summary>
        public static void Start(bool forcarInicio, string impressora = "")
        {
            System.Console.WriteLine("Start");
            Controllers.Config.StartContext();
            System.Console.WriteLine("context");
            // Start always reloads Config, even when Run already loaded one. Run reloads only when
            // Config or Config.Migrate is missing.
            Config = Biz.Config.Get();
            System.Console.WriteLine("config");
            if (!Settings.Aplicacao.Nativo)
            {
                ValidationService.Validate(Servicos.EmitirNotaFiscalMigrate, forcarInicio);
            }
            System.Console.WriteLine("Fim");
        }
        /// <summary>
        /// Returns whether emission may go ahead, throttling the license check with two static
        /// timestamps. Inside a 30-minute lockout it refuses at once. Otherwise a successful
        /// CheckLicencaTrayServiceSAT is trusted for one day. A warning exception only prints and
        /// still allows emission. Any other failure starts the lockout. For a LicenseException it
        /// may first try an automatic license update, at most once every 12 hours, as governed by
        /// the DataProximaValidacao app setting.
        /// </summary>
        public static bool ValidateLicense()
        {
            // Example: a failure at 10:00 sets dateReValidate to 10:30. Every call before 10:30
            // returns false here without contacting the license check.
            if (dateReValidate != null && dateReValidate.Value > DateTime.Now)
            {
                System.Console.WriteLine($"Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }
            // Reaching this line means any lockout has passed, so it is cleared before a check may
            // run.
            dateReValidate = null;
            // A null dateValidate, which happens on the first call or after a failure, or one
            // already in the past, forces a real check. Otherwise the success cached within the
            // last day falls through to return true.
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                try
                {
                    Biz.Security.CheckLicencaTrayServiceSAT();
                    dateReValidate = null;
                    // The next real check is due 24 hours after this success.
                    dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException licX)
                {
                    // For a warning-level license, emission continues and the method ends by
                    // returning true. dateValidate keeps its null or past value, so every later
                    // call runs the check again.
                    System.Console.WriteLine($"Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception ex)
                {
                    // Clearing dateValidate and setting a 30-minute lockout make later calls in
                    // the next half hour fail fast at the top of the method.
                    dateValidate = null;
                    dateReValidate = DateTime.Now.AddMinutes(30);
                    if (ex is LicenseException)
                    {
                        // The setting must have the shape dd/MM/yyyy-HH:mm, the same format
                        // written below. A missing setting or another shape throws inside this
                        // catch block, so that exception reaches the caller instead of producing
                        // false.
                        var dataString = ConfigurationManager.AppSettings["DataProximaValidacao"];
                        var dateAndTime = dataString.Split('-');
                        var date = dateAndTime[0].Split('/');
                        var time = dateAndTime[1].Split(':');
                        // The date part splits on '/' into day, month and year, and the time part
                        // splits on ':' into hour and minute. They are then passed to DateTime in
                        // year, month, day, hour, minute order, with seconds set to zero.
                        var DataProximaValidacao = new DateTime(date[2].ToInt32(), date[1].ToInt32(), date[0].ToInt32(), time[0].ToInt32(), time[1].ToInt32(), 0);

                        // Opens the executable's own configuration for writing, because
                        // ConfigurationManager.AppSettings alone cannot save a changed value.
                        var conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

                        // An automatic update is tried only once the stored next-attempt time has
                        // passed. Otherwise the license is reported as expired and false is
                        // returned, with the 30-minute lockout still in place.
                        if (DataProximaValidacao < DateTime.Now)
                        {
                            // The next automatic attempt is moved 12 hours ahead and saved before
                            // the update runs. A failing update is therefore not repeated on every
                            // call within that window.
                            conf.AppSettings.Settings["DataProximaValidacao"].Value =
                                DateTime.Now.AddHours(12).ToString("dd/MM/yyyy-HH:mm");
                            conf.Save(ConfigurationSaveMode.Modified);
                            // After the refresh, the next ConfigurationManager.AppSettings read
                            // returns the value just saved instead of the cached one.
                            ConfigurationManager.RefreshSection("appSettings");
                            System.Console.WriteLine("update automatico");
                            Biz.Security.AutomaticLicenseUpdate(true);
                            try
                            {
                                // The license is checked again after the update. A failure here
                                // returns false and leaves the lockout set.
                                Biz.Security.CheckLicencaTrayServiceSAT();
                            }
                            catch (Exception e)
                            {
                                System.Console.WriteLine(
                                    $"Sua licença de utilização expirou. Para continuar solicite nova licença");
                                return false;
                            }

                            // Success after the update clears the lockout but leaves dateValidate
                            // null, so the next call runs the license check once more.
                            dateReValidate = null;
                            return true;
                        }
                        else
                        {
                            System.Console.WriteLine(
                                $"Sua licença de utilização expirou. Para continuar solicite nova licença");
                            return false;
                        }
                    }

                    // Exceptions that are not LicenseException skip the update attempt and fail
                    // with the same message.
                    System.Console.WriteLine(
                        $"Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return false;
                }
            }

            // Reached on a cached success, a fresh success or a warning.
            return (true);
        }
        /// <summary>
        /// Processes one batch. It makes sure Config exists, stops silently when the license is
        /// refused, then emits every pending note of the configured terminals. Each note has its
        /// own try, so a failure is printed and queued as an emission-error notification while the
        /// loop goes on. Only a missing terminal setup aborts the batch, with an exception to the
        /// caller.
        /// </summary>
        public static void Run(bool forcarInicio)
        {
            System.Console.WriteLine("Inicio Processo");
            // Loads Config with the forced flag only when it or its Migrate section is missing, so
            // Run also works without a prior Start.
            if (Config == null || Config.Migrate == null)
                Config = Biz.Config.Get(true);
            if (ValidateLicense() == false)
                return;
            LogResponse res = new LogResponse();

            System.Console.WriteLine("Terminais");
            //emitir notas de todos os terminais configurados para emissão neste PDV
            var allTerminal = Settings.Terminal.Emissao.GetInList();
            if (string.IsNullOrWhiteSpace(allTerminal))
            {
                throw new Exception("Terminal nao configurado para emissao, verifique!");
            }
            System.Console.WriteLine("Verifica pendente");
            Stopwatch t = new Stopwatch();
            t.Start();
            // The query for pending notes is timed, but the time is printed only when more than
            // one note came back.
            List<NotaFiscal> notasPendentes = Biz.NotaFiscal.GetNotaPendenteSAT(AllNumeroModeloFiscal, allTerminal);
            t.Stop();
            if (notasPendentes.Count > 1)
                System.Console.WriteLine("Tempo médio do processo de obter notas para impressão." + t.ElapsedMilliseconds.ToString());
            try
            {
                // Builds a pipe-terminated list of note numbers and logs it; notes 10 and 11 give
                // "10|11|". Any failure while building or saving the log is swallowed, so emission
                // still proceeds.
                string itensParaLog = "";
                notasPendentes.ForEach(a =>
                {
                    itensParaLog += a.Numero + "|";
                });
                Biz.LogEnvioSAT.Save("Itens listados para emissao ", itensParaLog, "1", "", 1);
            }
            catch (Exception e) { }
            foreach (var nota in notasPendentes)
            {
                // Before the note is sent, the printer mapped to its terminal for this application
                // is copied onto the note. A terminal without a mapping keeps whatever printer the
                // note already had.
                if (!string.IsNullOrWhiteSpace(nota.Terminal.Codigo))
                {
                    var ip = Biz.Terminal.GetTerminalImpressora(nota.Terminal.Codigo, Settings.Aplicacao.AplicationName);
                    if (ip != null)
                    {
                        nota.Terminal.Impressora = ip.Impressora;
                        nota.Terminal.CodigoImpressora = ip.CodigoImpressora;
                    }
                }
                try
                {
                    // Model 55 notes are skipped without any status change; every other note
                    // returned goes through Vender.
                    if (nota.Serie.Especie.NumeroModeloFiscal != "55")
                    {
                        Vender(nota);
                    }
                    else { continue; }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Erro " + nota.Numero + " - " + ex.Message + " - " + ex.StackTrace);
                    // The exception message becomes the notification text under the emission-error
                    // motive. The note itself keeps its current status.
                    Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.erroemissao, ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends a note whose XML comes from Biz.NotaFiscal.EmitirNotaFiscal instead of the
        /// builders in this class. It then copies the key, protocol, QR code, PDF data and signed
        /// XML from the NFeMigrate reply onto the note and stores a status chosen from the
        /// situation code.
        /// </summary>
        public static void VenderPj(NotaFiscal nota)
        {
            string xml = string.Empty;
            // In native mode the note is first converted for NFC-e emission and reloaded by ID.
            // Its number and series are then taken from the reloaded record, so every later call
            // addresses the converted note.
            if (Settings.Aplicacao.Nativo)
            {
                Biz.NotaFiscal.ConvertNotaFiscalEmissaoNFCe(nota.Filial.Codigo, nota.Numero, nota.Serie.Codigo, null);
                var notaConvertida = Biz.NotaFiscal.Get(nota.ID);
                nota.Numero = notaConvertida.Numero;
                nota.Serie = notaConvertida.Serie;
            }
            var t = new Stopwatch();

            // A reference, when present, is passed as an extra argument to the emission call.
            if (string.IsNullOrWhiteSpace(nota.Referencia))
                xml = Biz.NotaFiscal.EmitirNotaFiscal(nota.Numero, nota.Serie.Codigo, nota.Filial.Nome);
            else
                xml = Biz.NotaFiscal.EmitirNotaFiscal(nota.Numero, nota.Serie.Codigo, nota.Filial.Nome, nota.Referencia);
            // Newlines and tabs are removed, then whitespace between tags collapses, so
            // "<a>\n\t<b>" becomes "<a><b>". Spaces inside element text remain, and accents are
            // then stripped.
            xml = Regex.Replace(xml, @"\r\n?|\n|\t", "");
            xml = new Regex(@">\s*<").Replace(xml, "><");
            xml = xml.RemoveDiacritical();
            t.Stop();
            System.Console.WriteLine("Tempo médio da proc emitir nota." + t.ElapsedMilliseconds);
            try
            {
                // Writing the last XML is best effort. A failure to create the folder is printed
                // and any write error is swallowed, so logging never stops the send.
                if (!Directory.Exists(@"c:\temp\"))
                {
                    try { Directory.CreateDirectory(@"c:\temp\"); } catch (Exception ex) {
                        Console.WriteLine("Não foi possível criar o diretório de log do SAT 'c:\temp'. " + ex.Message);
                    }
                }

                if (Directory.Exists(@"c:\temp\")) File.WriteAllText(@"c:\temp\UltimoXMLNFE.txt", xml);
            }
            catch (Exception e)
            {
            }
            // The branch's state IBGE code is sent as an integer, and a null terminal code is sent
            // as "000".
            var retornoMigrate = NFeMigrate.SendNFCe(nota.Filial.Endereco.Estado.CodigoIBGE.ToInt32(), xml, Config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente);
            // For this exact rejection text a hint about the tax configuration is appended, and
            // the longer text then reaches the stored status and the notifications.
            if (retornoMigrate.MensagemSituacao == "Rejeição: Total do FCP difere do somatório dos itens")
                retornoMigrate.MensagemSituacao += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";
            string chave = retornoMigrate.ChaveAcesso ?? "";
            string protocolo = retornoMigrate.Protocolo ?? "";
            string qr = retornoMigrate.QRCode ?? "";
            string motivoNota = retornoMigrate.MensagemSituacao;
            var codStatusNota = retornoMigrate.CodigoSituacao;
            nota.PDFFile = retornoMigrate.PDFBase64;
            nota.URLNota = retornoMigrate.PDFDownload;
            nota.NFE.ProtocoloAutorizacao = protocolo;
            // The signed XML comes back as Base64 of UTF-8 text. When it is absent, the XML that
            // was sent is stored instead.
            nota.Xml = string.IsNullOrWhiteSpace(retornoMigrate.XMLAssinado) ? xml : Encoding.UTF8.GetString(Convert.FromBase64String(retornoMigrate.XMLAssinado));

            // The reply is processed only for an accepted send code. Otherwise only the send
            // message is printed and the note is left unchanged, so it stays pending.
            if (retornoMigrate.CodigoEnvio == "100" || retornoMigrate.CodigoEnvio == "109w2`x")
            {
                // Situation 204 triggers a status query for the same number and series. The
                // query's key, protocol, PDF data, QR code and XML replace those of the first
                // reply, but the branch chosen below still uses the first reply's code, so a 204
                // lands in the with-protocol group.
                if (retornoMigrate.CodigoSituacao == "204")
                {
                    var retConsulta = NFeMigrate.SendConsultaNota(GerarXMLConsultaNFCE(nota), Config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente, nota, Config);
                    chave = retConsulta.ChaveAcesso ?? "";
                    protocolo = retConsulta.Protocolo ?? "";
                    nota.PDFFile = retConsulta.PDFBase64;
                    nota.URLNota = retConsulta.PDFDownload;
                    nota.NFE.ProtocoloAutorizacao = protocolo;
                    qr = retConsulta.QRCode ?? "";
                    nota.Xml = string.IsNullOrWhiteSpace(retConsulta.XMLAssinado) ? xml : Encoding.UTF8.GetString(Convert.FromBase64String(retConsulta.XMLAssinado));
                }
                if (!string.IsNullOrEmpty(nota.Xml))
                {
                    // The XML declaration is removed before storage. Only this exact spelling is
                    // matched; a declaration with other spacing or quotes stays in.
                    nota.Xml = nota.Xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                }
                if (retornoMigrate.CodigoSituacao != "100")
                {

                    // Every situation other than 100 is sorted by these lists. The with-protocol
                    // group is stored as CanceladaComValor together with the XML and the note's
                    // archives. The without-protocol group becomes Reimpressao, the denied group
                    // becomes Denegado, the last list cancels the note, and any other code is
                    // handled as a rejection.
                    string[] prot = { "539", "204", "201", "324", "326", "635", "661" }; //possui protocolo
                    string[] semProt = { "205", "301", "302", "303", "654", "110" };//não possui protocolo
                    string[] denegada = { "206", "256", "563" };//possui protocolo
                    string[] cancelada = { "218", "420" };//não localizado na base de dados
                    if (prot.Contains(codStatusNota))//possui protocolo
                    {
                        Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.CanceladaComValor, chave, protocolo, $"{DateTime.Now}|{motivoNota}", qr.ToString(), nota.Xml);
                        Biz.NotaFiscal.UpdateArquivosNota(nota, nota.Filial.Codigo);
                    }
                    else if (semProt.Contains(codStatusNota))//não possui protocolo
                    {
                        Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Reimpressao, chave, protocolo, $"{DateTime.Now}|{motivoNota}", qr.ToString());
                    }
                    else if (denegada.Contains(codStatusNota))//possui protocolo
                    {
                        Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Denegado, chave, protocolo, $"{DateTime.Now}|{motivoNota}", qr.ToString());

                    }
                    else if (cancelada.Contains(codStatusNota))
                    {
                        Biz.NotaFiscal.Cancel(nota.Numero, nota.Serie?.Codigo, "", "", "", "");
                    }
                    else
                    {
                        // For an unlisted code the note is printed at once with the current key,
                        // protocol and QR code (the QR text goes into URLNota), or flagged for
                        // later reprint. Either way its status is then saved as Rejeitada and a
                        // reprint notification is queued.
                        if (Settings.Impressora.IndicaEmissaoComImpressao)
                        {
                            nota.NFE.Chave = chave;
                            nota.NFE.ProtocoloAutorizacao = protocolo;
                            nota.URLNota = qr;
                            ImprimirNota(nota);
                        }
                        else
                        {
                            Biz.NotaFiscal.SetStatusReimpressao(nota.Numero, nota.Serie?.Codigo,
                                nota.Filial?.Codigo, "");
                        }

                        // When this reply has no key, the key already on the note is kept.
                        Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Rejeitada, string.IsNullOrEmpty(chave) ? nota.NFE.Chave : chave, nota.NFE.ProtocoloAutorizacao, $"{DateTime.Now}|{motivoNota}", qr.ToString());
                        Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.reimpressao, motivoNota);
                    }
                }
                else
                {
                    // Situation 100: the note's archives are updated first, then the status is
                    // stored with the success text, the QR code and the stripped XML.
                    Biz.NotaFiscal.UpdateArquivosNota(nota, nota.Filial.Codigo);
                    Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.CanceladaComValor, chave, protocolo, $"{DateTime.Now}|100-Autorizado o uso da NFC-e", qr.ToString(), nota.Xml);
                }
            }
            else
            {
                System.Console.WriteLine($"Erro ao enviar nota {nota.Numero}: {retornoMigrate.MensagemEnvio}");

            }
        }
        /// <summary>
        /// Finishes notes whose SAT reply was logged but whose authorization is still open. For
        /// each open log entry it recovers the raw SAT reply from the message text. When the reply
        /// code is "06000" it repeats VenderSATNativo's follow-up steps: key, URL data, authorized
        /// status, SAT tables and archives. Entries with other codes are left untouched, and a
        /// failure inside the update block is printed while the loop continues.
        /// </summary>
        public static void ValidarSATAutorizado()
        {
            var en = Biz.LogEnvioSAT.GetAutorizacaoEmAberto();
            // The configured SAT series replaces each adjusted note's series, so its archives are
            // stored under that series.
            SerieNF SerieSAT = Biz.Serie.Get(Config.SerieNFSAT);
            System.Console.WriteLine($"Itens a serem ajustados {en.Count}");
            foreach (var item in en)
            {
                // Entries without a message have no reply to parse and are skipped.
                if (string.IsNullOrWhiteSpace(item.MSG))
                { continue; }
                // VenderSATNativo logs the message as " Retorno: " followed by the SAT reply.
                // IndexOf finds the "R", and skipping nine characters (the length of "Retorno: ")
                // leaves the raw pipe-separated reply.
                var msgRetorno = item.MSG.Substring(item.MSG.IndexOf("Retorno") + 9);
                var nota = Biz.NotaFiscal.Get(item.NFNumero, item.SerieNF);
                // Field 1 of the reply is the SAT return code.
                var Retorno = msgRetorno.Split('|')[1];
                if (Retorno == "06000")
                {
                    //CFE Autorizado - Ajustar
                    try
                    {
                        string numNotaNFCe = string.Empty;
                        if (nota.NFE == null) nota.NFE = new NotaFiscal.NFENotaFiscal();
                        nota.NFE.ProtocoloAutorizacao = "Emissão SAT";
                        // Field 8 holds the key with a "CFe" prefix, which is removed before the
                        // key is stored on the note.
                        nota.NFE.Chave = msgRetorno.Split('|')[8].Replace("CFe", "");

                        string numAutorSat = msgRetorno.Split('|')[7], dChaveSat = msgRetorno.Split('|')[9], hChaveSat = msgRetorno.Split('|')[10];
                        var chaveSatCFe = msgRetorno.Split('|')[8].Replace("CFe", "");
                        string hashNota = msgRetorno.Split('|')[11];
                        // URLNota is rebuilt as key|field7|field9|field10|field11, with every part
                        // but the last trimmed. ImprimirNota later passes this composite as the
                        // URL argument when printing a model 59 note.
                        string urlNota = chaveSatCFe.Trim() + "|" + numAutorSat.Trim() + "|" + dChaveSat.Trim() + "|" + hChaveSat.Trim() + "|" + hashNota;
                        nota.URLNota = urlNota;

                        // Six characters from index 31 of the key become the note's new number,
                        // and nine characters from index 22 become the equipment id. A key shorter
                        // than 37 characters throws into the catch below.
                        numNotaNFCe = nota.NFE.Chave.Substring(31, 6);
                        string equipamento = nota.NFE.Chave.Substring(22, 9);

                        // Field 6 is Base64 XML, decoded with the system default encoding.
                        // Removing the default namespace declaration lets the plain "//dEmi" XPath
                        // match without a namespace manager.
                        var XMLAutorizadoSAT = Encoding.Default.GetString(Convert.FromBase64String(msgRetorno.Split('|')[6]));
                        XmlDocument XmlNota = new XmlDocument();
                        XmlNota.LoadXml(XMLAutorizadoSAT.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                        nota.Xml = XmlNota.InnerXml;
                        var dEmi = XmlNota.SelectNodes("//dEmi").Item(0).InnerText;
                        // dEmi is read as yyyyMMdd: four digits of year, then two of month and two
                        // of day. Only the date is kept as DataAutorizacao.
                        nota.DataAutorizacao = new DateTime(dEmi.Substring(0, 4).ToInt32(), dEmi.Substring(4, 2).ToInt32(), dEmi.Substring(6, 2).ToInt32());

                        // This overload also stores the authorization date. The status written is
                        // the same one this class stores for every authorized note.
                        Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.CanceladaComValor, nota.NFE.Chave, nota.NFE.ProtocoloAutorizacao, $"{DateTime.Now}|100-Autorizado o uso SAT", nota.URLNota, nota.DataAutorizacao);

                        System.Console.WriteLine("Envio");
                        // The SAT data goes to the dedicated SAT table when Config.TabelaSat is
                        // set or in native mode, and to the store's note table otherwise. Single
                        // quotes in the XML are doubled before it is passed.
                        if (Config.TabelaSat || Settings.Aplicacao.Nativo)
                            Biz.NotaFiscal.UpdateNFESAT(nota.Filial.Codigo, nota.Numero, nota.Serie?.Codigo, numNotaNFCe, XmlNota.InnerXml.Replace("'", "''"), equipamento, true);
                        else
                            Biz.NotaFiscal.UpdateLojaNotaFiscalSat(nota.Filial.Codigo, nota.Numero, nota.Serie?.Codigo, numNotaNFCe, XmlNota.InnerXml.Replace("'", "''"), equipamento);
                        // Number, series and equipment switch to the SAT values only after the
                        // updates above, which still needed the original number and series to find
                        // the note. The archive update then runs under the new identity.
                        nota.Numero = numNotaNFCe;
                        nota.Serie = SerieSAT;
                        nota.IDEquipamentoSAT = equipamento;
                        System.Console.WriteLine("Arquivos");
                        if (Config.TabelaSat || Settings.Aplicacao.Nativo)
                            Biz.NotaFiscal.UpdateArquivosNotaSAT(nota, nota.Filial.Codigo);
                        else
                            Biz.NotaFiscal.UpdateArquivosNota(nota, nota.Filial.Codigo);
                        System.Console.WriteLine("Item " + nota.Numero + " ajustado!");
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Erro ao gerar tabelas sat para nota: " + nota.Numero + " - " + ex.Message + " ");
                    }
                }
            }
        }

        /// <summary>
        /// Sends one NFC-e through NFeMigrate and records the outcome. Notes with no items are
        /// ignored, and notes left in EPEC contingency are queried first. The XML comes from the
        /// layout 4 builder when LayoutXmlNFCe is "1", otherwise from GerarXMLEnvioNFCe. A send
        /// exception marks the note Rejeitada. No reply, or situation 109, with SAT on diverts to
        /// VenderSATNativo. Code 108 without SAT renumbers the note and resends it. Any other reply
        /// is classified into a stored status.
        /// </summary>
        public static void Vender(NotaFiscal nota)
        {
            //nota sem itens não é enviada
            if (!nota.Itens.Any()) return;
            if (nota.NFE.TipoEmissao == TipoEmissaoNFENotaFiscal.EPEC)
            //foi emitido em contingencia, verificar se nota foi autorizada
            {
                // The note is queried by number and series. With 105 or 108 the method returns
                // without changes, so the next Run queries again. With 100 the query reply is
                // stored as the authorization. Any other situation falls through, and the note is
                // sent as a fresh emission.
                var retConsulta = NFeMigrate.SendConsultaNota(GerarXMLConsultaNFCE(nota), Config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente, nota, Config);
                if (retConsulta.CodigoSituacao == "105" || retConsulta.CodigoSituacao == "108")
                {
                    //ainda pendente de resposta
                    System.Console.WriteLine($"Documento {nota.Numero} ainda se encontra pendente de resposta.");
                    return;
                }
                if (retConsulta.CodigoSituacao == "100")//situação autorizada
                {
                    // The same reply is passed twice; it supplies both the key and protocol and
                    // the QR code and situation.
                    AutorizarNotaPendente(nota, retConsulta, retConsulta);
                    return;
                }
            }
            // In native mode the note is converted and reloaded by ID, and its new number and
            // series are used for everything that follows.
            if (Settings.Aplicacao.Nativo)
            {
                Biz.NotaFiscal.ConvertNotaFiscalEmissaoNFCe(nota.Filial.Codigo, nota.Numero, nota.Serie.Codigo, null);
                var notaConvertida = Biz.NotaFiscal.Get(nota.ID);
                nota.Numero = notaConvertida.Numero;
                nota.Serie = notaConvertida.Serie;
            }
            string xml = string.Empty;
            try
            {
                // The setting's value is trimmed and compared with "1"; any other value selects
                // the builder in this class.
                string layout = Settings.GetAppSetting("LayoutXmlNFCe");
                if (layout.Trim() == "1")
                    xml = Biz.NotaFiscal.GerarXMLEnvioNFCeLayout4(nota);
                else
                    xml = GerarXMLEnvioNFCe(nota);
                Console.WriteLine("Comunicando-se com a SEFAZ...");
                // With LogSAT set to 1, the XML is also written to the temp folder as the last
                // NFC-e. If the folder cannot be created, only a message is printed.
                if (Settings.SAT.LogSAT == 1)
                {
                    if (!Directory.Exists(@"c:\temp\"))
                    {
                        try
                        {
                            Directory.CreateDirectory(@"c:\temp\");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Não foi possível criar o diretório de log da NFCE 'c:\temp'. " + ex.Message);
                        }
                    }

                    if (Directory.Exists(@"c:\temp\")) File.WriteAllText(@"c:\temp\UltimoXMLNFCE.txt", xml);
                }
            }
            catch (Exception ex)
            {
                // A build failure queues a notification and prints a message. Execution then
                // continues to the send with xml still empty.
                Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.erroemissao, $"Não foi possível gerar o XML para envio da {AllModeloFiscal[nota.NumeroModeloFiscal]} para Migrate.");
                Console.WriteLine("Exceção: Não foi possível gerar o XML para envio para Migrate." + ex.Message);
            }


            // Stays null only if SendNFCe returns null, because the catch below returns early when
            // the send throws.
            RetornoMigrate retornoMigrate = null;
            try
            {
                System.Console.WriteLine("Inicio envio migrate" + DateTime.Now.ToString());
                retornoMigrate = NFeMigrate.SendNFCe(nota.Filial.Endereco.Estado.CodigoIBGE.ToInt32(), xml, Config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente);

            }
            catch (Exception ex)
            {
                Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.erroemissao, "Não foi possível enviar o xml para Migrate.");
                Console.WriteLine("Exceção: Não foi possível enviar o xml para Migrate." + ex.Message);
                // The note is stored as Rejeitada with the exception text. Slashes are doubled,
                // the same escaping this method applies later to the status text.
                Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Rejeitada, "", "", $"{DateTime.Now}|{ex.Message.Replace("/", "//")}", "", "");
                return;
            }

            // Filled from the reply's CodigoSituacao, not from its CodigoEnvio. It stays -1 when
            // there is no reply, and -1 is also the fallback passed to ToInt32.
            int CodigoEnvio = -1;
            if (retornoMigrate != null) CodigoEnvio = retornoMigrate.CodigoSituacao.ToInt32(-1);
            Console.WriteLine("Envio: " + retornoMigrate?.CodigoEnvio + " - " + retornoMigrate?.MensagemEnvio + "...");
            Console.WriteLine("Retorno: " + retornoMigrate?.CodigoSituacao + " - " + retornoMigrate?.MensagemSituacao + "...");
            // Situation 109, or no parsable situation, with the SAT enabled switches to SAT
            // emission. The attempt is logged with the model name, number, series and current NFe
            // status before VenderSATNativo runs.
            if ((CodigoEnvio == 109 || CodigoEnvio == -1) && Config.Migrate.SAT.Ativo)
            {
                Console.WriteLine($"Retorno: Sem comunicação com a SEFAZ, emitindo nota em contingência {AllModeloFiscal[nota.NumeroModeloFiscal]}.");
                Biz.LogEnvioSAT.Save($"Enviando {AllModeloFiscal[nota.NumeroModeloFiscal]} nº {nota.Numero}/{nota.Serie.Codigo} para o SAT em contingência.", string.Empty, nota.Numero, nota.Serie.Codigo, nota.NFE.Status.ToInt32());
                VenderSATNativo(nota);
            }
            else
            {
                // With situation or send code 108 and no SAT, a contingency number is created, the
                // <nNF> element is rewritten and the XML is resent with discard data. The old
                // number is kept in NumeroDescarte. int.Parse drops leading zeros, so number
                // "000123" is searched for as "<nNF>123</nNF>".
                if ((CodigoEnvio == 108 || retornoMigrate.CodigoEnvio == "108") && !Config.Migrate.SAT.Ativo)
                {
                    string numeroNovaNota = Biz.NotaFiscal.CreateNotaFiscalContingencia(nota.Filial.Codigo, nota.Numero, nota.Serie.Codigo, "", "");
                    xml = xml.Replace(string.Format("<nNF>{0}</nNF>", int.Parse(nota.Numero)), "<nNF>" + numeroNovaNota.Trim() + "</nNF>");
                    nota.NumeroDescarte = nota.Numero;
                    nota.Numero = numeroNovaNota;
                    retornoMigrate = NFeMigrate.SendNFCeComDescarte(xml, Config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente, nota);
                }

                // A reply with a send code other than 100, 108 or 109, or no reply at all, only
                // queues a reprint notification carrying the situation or send message; the note's
                // status is not changed.
                if (!RetornoValido(retornoMigrate))
                {
                    Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.reimpressao, retornoMigrate?.MensagemSituacao ?? retornoMigrate?.MensagemEnvio);
                    Console.WriteLine($"Exceção: Não foi possível a comunicação com a SEFAZ para {AllModeloFiscal[nota.NumeroModeloFiscal]}.");
                }
                else
                {
                    string chave = retornoMigrate.ChaveAcesso ?? string.Empty;
                    string protocolo = retornoMigrate.Protocolo ?? string.Empty;
                    string qr = retornoMigrate.QRCode ?? string.Empty;
                    // cod joins the situation code and message, as in "539 - message", with
                    // slashes doubled, and is stored as the status text below.
                    string cod = retornoMigrate.CodigoSituacao + " - " + retornoMigrate.MensagemSituacao;
                    cod = cod.Replace("/", "//");
                    string XMLRetornoo = string.Empty;
                    // The signed XML is Base64 of UTF-8 text and is decoded only when present.
                    if (retornoMigrate.XMLAssinado != null)
                        XMLRetornoo = Encoding.UTF8.GetString(Convert.FromBase64String(retornoMigrate.XMLAssinado));

                    nota.NFE.Chave = chave;
                    if (RetornoValido(retornoMigrate))
                    {
                        // Authorized replies (situation 100) and contingency replies (109 as send
                        // or situation code) are stored directly. Everything else goes to the
                        // query and classification branch.
                        if (retornoMigrate.CodigoSituacao == "100" || retornoMigrate.CodigoEnvio == "109" || retornoMigrate.CodigoSituacao == "109")
                        {
                            // In contingency, the note's justification and contingency date are
                            // cleared on the object.
                            if (retornoMigrate.CodigoSituacao == "109" || retornoMigrate.CodigoEnvio == "109")
                            {
                                nota.NFE.JustificativaContingencia = null;
                                nota.NFE.DataContingencia = null;
                            }
                            // Code 109 stores emission type CON with status Pendente and a text
                            // saying the note must be resent. Code 100 stores the authorized
                            // status, a text naming the model, the QR code and the signed XML.
                            Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, retornoMigrate.CodigoSituacao == "109" || retornoMigrate.CodigoEnvio == "109" ? TipoEmissaoNFENotaFiscal.CON : TipoEmissaoNFENotaFiscal.Indefinido, retornoMigrate.CodigoSituacao == "109" || retornoMigrate.CodigoEnvio == "109" ? StatusNFE.Pendente : StatusNFE.CanceladaComValor,
                                        chave, protocolo, $"{DateTime.Now}| {(retornoMigrate.CodigoSituacao == "109" || retornoMigrate.CodigoEnvio == "109" ? "Nota emitida em contingencia, necessario reenviar posteriormente" : "100: Autorizado o uso " + AllModeloFiscal[nota.NumeroModeloFiscal])} ", qr, XMLRetornoo);
                            // IndicaEmissaoComImpressao decides between printing now and flagging
                            // the note for reprint. When printing, the QR code is placed in
                            // URLNota.
                            if (Settings.Impressora.IndicaEmissaoComImpressao)
                            {
                                nota.NFE.Chave = chave;
                                nota.NFE.ProtocoloAutorizacao = protocolo;
                                nota.URLNota = qr;
                                ImprimirNota(nota);
                            }
                            else
                            {
                                Biz.NotaFiscal.SetStatusReimpressao(nota.Numero, nota.Serie?.Codigo,
                                    nota.Filial?.Codigo, "");
                            }
                        }
                        else
                        {
                            //situação indefinida: consulta a nota na SEFAZ
                            if (retornoMigrate.CodigoSituacao == "204" || retornoMigrate.CodigoSituacao == "105")
                            {
                                // For 204 and 105 the note is queried. The query reply replaces
                                // retornoMigrate, so the lists below test the query's situation
                                // code, while cod still carries the first reply's text.
                                var retornoMigrateConsulta = NFeMigrate.SendConsultaNota(GerarXMLConsultaNFCE(nota), Config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", Config.Migrate.TipoAmbiente, nota, Config);
                                chave = retornoMigrateConsulta.ChaveAcesso ?? string.Empty;
                                protocolo = retornoMigrateConsulta.Protocolo ?? string.Empty;
                                qr = retornoMigrateConsulta.QRCode ?? string.Empty;
                                XMLRetornoo = string.IsNullOrWhiteSpace(retornoMigrateConsulta.XMLAssinado) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(retornoMigrateConsulta.XMLAssinado));
                                retornoMigrate = retornoMigrateConsulta;
                            }

                            // This list also includes 100, so a query that finds the note
                            // authorized is stored with this group's status, key, protocol and
                            // XML.
                            string[] prot = { "539", "204", "201", "324", "326", "635", "661", "100" }; //possui protocolo
                            string[] semProt = { "205", "301", "302", "303", "654", "110" };//não possui protocolo
                            string[] denegada = { "206", "256", "563" };//possui protocolo
                            string[] cancelada = { "218", "420" };//não localizado na base de dados
                            // The XML declaration is removed before the XML is stored by any
                            // branch below.
                            XMLRetornoo = XMLRetornoo.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                            if (prot.Contains(retornoMigrate.CodigoSituacao))//possui protocolo
                            {
                                Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.CanceladaComValor, chave, protocolo, $"{DateTime.Now}|{cod}", qr, XMLRetornoo);
                            }
                            else if (semProt.Contains(retornoMigrate.CodigoSituacao))//não possui protocolo
                            {
                                Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Reimpressao, chave, protocolo, $"{DateTime.Now}|{cod}", qr, XMLRetornoo);
                            }
                            else if (denegada.Contains(retornoMigrate.CodigoSituacao))//possui protocolo
                            {
                                Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Denegado, chave, protocolo, $"{DateTime.Now}|{cod}", qr, XMLRetornoo);

                            }
                            else if (cancelada.Contains(retornoMigrate.CodigoSituacao))
                            {
                                Biz.NotaFiscal.Cancel(nota.Numero, nota.Serie?.Codigo, string.Empty, string.Empty, string.Empty, string.Empty);
                            }
                            else
                            {
                                // Unlisted situations are saved as Rejeitada. With 105 or 108 the
                                // emission type is also set to EPEC, which makes the next Vender
                                // call query the note first instead of sending it again. When the
                                // query brought no key, the note's existing key is kept.
                                Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo,
                                    retornoMigrate.CodigoSituacao == "105" || retornoMigrate.CodigoSituacao == "108" ? TipoEmissaoNFENotaFiscal.EPEC : TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Rejeitada,
                                    string.IsNullOrWhiteSpace(chave) ? nota.NFE.Chave : chave, nota.NFE.ProtocoloAutorizacao,
                                    $"{DateTime.Now}|{cod}", qr, XMLRetornoo);
                                Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.reimpressao, cod);
                            }


                            // Printing or the reprint flag follows every outcome of this branch,
                            // including rejections and cancellations.
                            if (Settings.Impressora.IndicaEmissaoComImpressao)
                            {
                                nota.NFE.Chave = chave;
                                nota.NFE.ProtocoloAutorizacao = protocolo;
                                nota.URLNota = qr;
                                ImprimirNota(nota);
                            }
                            else
                            {
                                Biz.NotaFiscal.SetStatusReimpressao(nota.Numero, nota.Serie?.Codigo, nota.Filial?.Codigo, "");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prints a note on its terminal's printer. It refreshes the printer mapping and reloads
        /// ImpressaoNFCe's configuration. It then prints a CF-e for model 59, passing no protocol,
        /// or a DANFE for other models, and marks the note as printed with its CF-SAT id. The
        /// stopwatch measures only the print call.
        /// </summary>
        public static void ImprimirNota(NotaFiscal nota)
        {
            Stopwatch notaEmitida = new Stopwatch();

            if (!string.IsNullOrWhiteSpace(nota.Terminal.Codigo))
            {
                var ip = Biz.Terminal.GetTerminalImpressora(nota.Terminal.Codigo, Settings.Aplicacao.AplicationName);
                if (ip != null)
                {
                    nota.Terminal.Impressora = ip.Impressora;
                    nota.Terminal.CodigoImpressora = ip.CodigoImpressora;
                }
            }

            notaEmitida.Start();
            // The configuration is reloaded with the unforced flag on every print, right before
            // the print call.
            ImpressaoNFCe.Config = Biz.Config.Get(false);
            // The model is read from the note's current series. After SAT emission that is the SAT
            // series, so the CF-e layout is chosen.
            if (nota.Serie.Especie.NumeroModeloFiscal == "59")
                ImpressaoNFCe.ImprimirCFE(nota, nota.NFE.Chave, string.Empty, nota.URLNota);
            else
                ImpressaoNFCe.ImprimirDANFE(nota, nota.NFE.Chave, nota.NFE.ProtocoloAutorizacao, nota.URLNota);
            notaEmitida.Stop();
            System.Console.WriteLine("Envio para impressoa imprimir CFE " + notaEmitida.ElapsedMilliseconds.ToString());
            // The status uses nota.Numero and Serie as they are now. After SAT emission these are
            // the CF-e number and the SAT series.
            Biz.NotaFiscal.SetStatusImpressao(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo, nota.IDCFSAT);
        }
        /// <summary>
        /// Stores a note as authorized from a query reply. The key, protocol and signed XML come
        /// from ret, the QR code and situation come from retornoMigrate, and the key is also set on
        /// the note. The status text names the model, so the model must be one of AllModeloFiscal's
        /// keys.
        /// </summary>
        private static void AutorizarNotaPendente(NotaFiscal nota, RetornoMigrate ret, RetornoMigrate retornoMigrate)
        {
            string chave = ret.ChaveAcesso ?? string.Empty;
            string protocolo = ret.Protocolo ?? string.Empty;
            string qr = retornoMigrate.QRCode ?? string.Empty;
            string cstatus = retornoMigrate.CodigoSituacao + " - " + ret.MensagemSituacao;
            string XmlRetornoo = string.IsNullOrWhiteSpace(ret.XMLAssinado) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(ret.XMLAssinado));

            nota.NFE.Chave = chave;
            Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.CanceladaComValor, chave, protocolo, $"{DateTime.Now}| 100: Autorizado o uso {AllModeloFiscal[nota.NumeroModeloFiscal]}", qr, XmlRetornoo);
        }
        /// <summary>
        /// A reply counts as valid when its send code is 100, 108 or 109. A null reply gives false
        /// through the null-conditional comparisons.
        /// </summary>
        private static bool RetornoValido(RetornoMigrate retornoMigrate)
        {
            return retornoMigrate?.CodigoEnvio == "100" || retornoMigrate?.CodigoEnvio == "108" || retornoMigrate?.CodigoEnvio == "109";
        }
        /// <summary>
        /// Builds the &lt;dest&gt; element for the CF-e. Outside native mode it uses the client's
        /// CPF field, and in native mode it uses the CPF on the note. An empty document gives an
        /// empty &lt;dest&gt;&lt;/dest&gt;.
        /// </summary>
        private static string GetDestSat(NotaFiscal nota)
        {
            string dest = "";
            if (!Biz.Config.IsNativo)
            {
                if (string.IsNullOrEmpty(nota.Cliente.CPF))
                    return "<dest></dest>";

                dest = "<dest><CPF>" + nota.Cliente.CPF + "</CPF>" +
                       ((nota.Cliente.Nome == string.Empty) ? "" : "<xNome>" + nota.Cliente.Nome + "</xNome>") +
                       "</dest>";
                // Example: a 14-digit value switches to a CNPJ element and drops the name, while
                // an 11-digit CPF keeps the CPF element and the name. A null Nome is not
                // string.Empty, so it yields an empty xNome element.
                if (nota.Cliente.CPF.Length > 12)
                    dest = "<dest><CNPJ>" + nota.Cliente.CPF + "</CNPJ></dest>";

            }
            else
            {
                if (string.IsNullOrEmpty(nota.Cpf))
                    return "<dest></dest>";

                dest = "<dest><CPF>" + nota.Cpf + "</CPF>" +
                           ((nota.Cliente.Nome == string.Empty) ? "" : "<xNome>" + nota.Cliente.Nome + "</xNome>") +
                           "</dest>";
                // In native mode a CNPJ element is used only for a client that is not a natural
                // person and either has a code or has more than 11 characters in its CPF field;
                // the name is then dropped.
                if (nota.Cliente.PessoaFisica == false && (nota.Cliente.Codigo != "" || nota.Cliente.CPF.Length > 11))
                    dest = "<dest><CNPJ>" + nota.Cpf + "</CNPJ></dest>";
            }
            return dest;
        }
        /// <summary>
        /// Emits a note as a CF-e through the SAT library. It checks the SAT series and normalizes
        /// the client, then builds the header, items with prorated discount and charge, taxes,
        /// payments and additional info. The XML is sent with a random session number, and the
        /// session is queried when the reply is empty or an unusable code. On "06000" the key, XML,
        /// SAT tables and archives are stored and the note is printed; a failure there notifies
        /// administrators. Other codes queue notifications.
        /// </summary>
        public static void VenderSATNativo(NotaFiscal nota)
        {
            Console.WriteLine("Inicio envio SAT");

            //CONFIGURACOES DE SAT
            string xml = string.Empty;
            // SatHomolog selects the header below. Value 0 uses the configured signature, the
            // branch CNPJ and the IE, while values 1 to 4 write fixed test headers.
            int satHomolog = Settings.SAT.SatHomolog;

            SerieNF serieEscolhida = null;

            // A note that is not already model 59 must be emitted under Config.SerieNFSAT, and
            // that series must itself be model 59; otherwise an ApplicationException stops the
            // emission. The chosen series is applied to the note only after authorization.
            if (nota?.Serie?.Especie?.NumeroModeloFiscal?.Trim() != "59")
            {
                serieEscolhida = Biz.Serie.Get(Config.SerieNFSAT);
                if (serieEscolhida?.Especie?.NumeroModeloFiscal?.Trim() != "59")
                    throw new ApplicationException(
                        $"Não foi possível emitir o CFe/SAT, porque a série '{Config.SerieNFSAT}' configurada para o SAT " +
                        "não possui um número de modelo fiscal 59 exigido pelo SAT/SEFAZ.");
            }

            // The CPF is reduced to digits, so "111.222.333-44" becomes "11122233344", before
            // ClienteConsumidor compares it with the registered client and GetDestSat writes it.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.CPF))
                nota.Cliente.CPF = Regex.Replace(nota.Cliente.CPF, "[^\\d]", "");

            // Clears the note client's name and address when its CPF no longer matches the
            // registered client.
            ClienteConsumidor(nota);

            //dados do emitente
            if (satHomolog == 0)
                xml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><CFe><infCFe versaoDadosEnt=\"0.07\"><ide><CNPJ>" + ((satHomolog == 0) ? "12345678000195" : "10615281000140") +
                      "</CNPJ><signAC>" + Config.Migrate.SAT.SignAC.Trim() +
                      "</signAC><numeroCaixa>" + (nota.Terminal.Codigo.Trim().PadLeft(3, '0') ?? "000").Trim() + "</numeroCaixa></ide>" +
                      "<emit><CNPJ>"
                      + Config.Migrate.Filial.CNPJ.Trim().Replace(".", "").Replace("/", "").Replace("-", "") +
                      "</CNPJ><IE>" + Config.Migrate.Filial.InscricaoEstadual + "</IE><indRatISSQN>" + (Config.Migrate.SAT.indRatISSQN ? "S" : "N") + "</indRatISSQN></emit>";
            else if (satHomolog == 1)
                xml = "<?xml version = \"1.0\" encoding = \"utf-8\" ?><CFe><infCFe versaoDadosEnt=\"0.07\"><ide><CNPJ>10615281000140</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>123</numeroCaixa></ide>" +
                      "<emit><CNPJ>53485215000106</CNPJ><IE>111072115110</IE><IM>123123</IM><indRatISSQN>N</indRatISSQN></emit>";
            else if (satHomolog == 2)
                xml = "<?xml version = \"1.0\" encoding = \"utf-8\" ?><CFe><infCFe versaoDadosEnt=\"0.07\"><ide><CNPJ>16716114000172</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>123</numeroCaixa></ide>" +
                      "<emit><CNPJ>82373077000171</CNPJ><IE>111111111111</IE><IM>123123</IM><indRatISSQN>N</indRatISSQN></emit>";
            if (satHomolog == 3)
                xml = "<?xml version = \"1.0\" encoding = \"utf-8\" ?><CFe><infCFe versaoDadosEnt=\"0.07\"><ide><CNPJ>12345678000195</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>123</numeroCaixa></ide>" +
                      "<emit><CNPJ>11111111111111</CNPJ><IE>111111111111</IE><IM>123123</IM><indRatISSQN>N</indRatISSQN></emit>";
            if (satHomolog == 4)
                xml = "<?xml version = \"1.0\" encoding = \"utf-8\" ?><CFe><infCFe versaoDadosEnt=\"0.07\"><ide><CNPJ>16716114000172</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>123</numeroCaixa></ide>" +
                      "<emit><CNPJ>30832338000170</CNPJ><IE>111111111111</IE><IM>123123</IM><indRatISSQN>N</indRatISSQN></emit>";
            Console.WriteLine("XML");
            // <dest> follows the header: empty, with a CPF and optional name, or with a CNPJ.
            xml += GetDestSat(nota);
            int nItem = 1;

            // vDesconto accumulates the discount already handed out, so the last item can absorb
            // the rounding rest.
            decimal vDesconto = 0;
            decimal porcDesc = 0;
            // porcDesc is the discount as a percentage of the total before discount. Valor 90 and
            // Desconto 10 give 10 / (90 + 10) * 100 = 10.
            if (nota.Desconto > 0)
                porcDesc = nota.Desconto / (nota.Valor + nota.Desconto) * 100;

            decimal vEncargo = 0;
            decimal porcEnc = 0;
            if (nota.Encargo > 0)
            {
                // porcEnc relates the charge to the total without it. Valor 105 and Encargo 5 give
                // 5 / (105 - 5) * 100 = 5, so an item worth 40 gets vOutro 2.00.
                vEncargo = nota.Encargo / nota.Itens.Count;
                porcEnc = nota.Encargo / (nota.Valor - nota.Encargo) * 100;
            }
            var count = 0;
            var countTotal = nota.Itens.Count;
            decimal VTotalTributoItens = 0;

            foreach (ItemNotaFiscal it in nota.Itens)
            {
                count++;
                // Each item's discount is its gross value times porcDesc, rounded half away from
                // zero to cents.
                var valorDesc = it.PrecoUnitario * it.Quantidade / 100 * porcDesc;
                valorDesc = Math.Round(valorDesc, 2, MidpointRounding.AwayFromZero);
                // Once the running total reaches the note discount, later items get zero. On the
                // last item the rounding rest is absorbed: items of 33.33, 33.33 and 33.34 with a
                // discount of 10 each round to 3.33, and the last becomes 3.34, so the sum is
                // exactly 10.00.
                if (vDesconto < nota.Desconto)
                {
                    if (count == countTotal)
                    {
                        if (vDesconto + valorDesc > nota.Desconto)
                        {
                            valorDesc -= (vDesconto + valorDesc) - nota.Desconto;
                        }

                        if (vDesconto + valorDesc < nota.Desconto)
                        {
                            valorDesc += nota.Desconto - (vDesconto + valorDesc);
                        }
                    }
                }
                else
                    valorDesc = 0;

                vDesconto += valorDesc;

                var valorEncargo = it.PrecoUnitario * it.Quantidade / 100 * porcEnc;
                valorEncargo = Math.Round(valorEncargo, 2, MidpointRounding.AwayFromZero);
                if (count == countTotal)
                {
                    if (vEncargo * nota.Itens.Count != nota.Encargo)
                    {
                        vEncargo += nota.Encargo - vEncargo * nota.Itens.Count;
                    }
                }

                // ICMS is the first tax whose name starts with "ICMS", matched case-sensitively
                // and without trimming. PIS and COFINS must match exactly after trimming and
                // upper-casing.
                ImpostoItemNotaFiscal icms = it.Impostos
                .FirstOrDefault(a => a.Imposto.Nome.StartsWith("ICMS"));
                ImpostoItemNotaFiscal pis = it.Impostos.FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("PIS"));
                ImpostoItemNotaFiscal cofins = it.Impostos.FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("COFINS"));

                // Estimated tax per item is price times quantity times the sum of the three rates.
                // Price 10, quantity 2 and rates 0, 18 and 13.45 give 20 * 31.45 / 100 = 6.29.
                var valorTributoItem = (it.PrecoUnitario * it.ImpostoMunicipal / 100 * it.Quantidade) + (it.PrecoUnitario * it.ImpostoEstadual / 100 * it.Quantidade) + (it.PrecoUnitario * it.ImpostoFederal / 100 * it.Quantidade);
                // Math.Round without a mode rounds halves to even, so 6.285 becomes 6.28. This
                // differs from the away-from-zero rounding used for discounts.
                valorTributoItem = Math.Round(valorTributoItem, 2);

                VTotalTributoItens += valorTributoItem;
                // The ICMS rate is written as invariant text with two decimals, and it is "0.00"
                // when the item has no ICMS tax.
                string aliquotaDesc = icms?.Aliquota.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) ?? "0.00";
                // For CST 20 with a reduced base, the effective rate is the ICMS amount over the
                // item total. Base 60, rate 18 and Montante 100 give 60 / 100 * 18 = 10.8, written
                // as "10.80".
                if (it?.CST.Trim() == "20" && icms.BaseCalculo < it.Montante)
                {
                    var valorBaseCalculoReducao = icms.BaseCalculo / 100 * (decimal)icms.Aliquota;

                    aliquotaDesc = (valorBaseCalculoReducao / it.Montante * 100).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                }

                // The PIS and COFINS rates are stored as percentages and written as fractions with
                // four decimals, so 1.65 becomes "0.0165". An item without the tax gets "0.0000".
                var aliquotaPis = "";
                if (pis == null)
                    aliquotaPis = "0.0000";
                else
                    aliquotaPis = (pis.Aliquota / 100f).ToString("F4", System.Globalization.CultureInfo.InvariantCulture) ?? "0.0000";
                var aliquotaCofins = "";
                if (cofins == null)
                    aliquotaCofins = "0.0000";
                else
                    aliquotaCofins = (cofins.Aliquota / 100f).ToString("F4", System.Globalization.CultureInfo.InvariantCulture) ?? "0.0000";

                // CSTs from this set of three-digit codes are written in a CSOSN element inside
                // the ICMSSN102 group; every other value goes in a CST element.
                var csosnOuCSTIcms = it.CST.Trim() == "100" || it.CST.Trim() == "103" || it.CST.Trim() == "102" || it.CST.Trim() == "101"
                    || it.CST.Trim() == "300" || it.CST.Trim() == "400" || it.CST.Trim() == "500" || it.CST.Trim() == "900" ? "CSOSN" : "CST";

                //O IBPT NÃO PRECISA MAIS SOMAR DESCONTO OU ENCARGO

                xml += "<det nItem=\"" + nItem + "\"><prod><cProd>" + it.Referencia +
                       "</cProd><xProd>" + it.Nome + "</xProd><NCM>" + it.ClassificacaoFiscal +
                       "</NCM><CFOP>" + it.CFOP + "</CFOP><uCom>UN</uCom><qCom>" +
                       it.Quantidade.ToString("F4", System.Globalization.CultureInfo.InvariantCulture)
                       + "</qCom><vUnCom>" + it.PrecoUnitario.ToString("F2",
                           System.Globalization.CultureInfo.InvariantCulture) +
                       "</vUnCom><indRegra>A</indRegra>" +
                       "<vDesc>" + valorDesc.ToString("F2",
                           System.Globalization.CultureInfo.InvariantCulture) +
                       "</vDesc>" +
                       "<vOutro>" + valorEncargo.ToString("F2",
                           System.Globalization.CultureInfo.InvariantCulture) +
                       "</vOutro>" +
                       (string.IsNullOrWhiteSpace(it.CodigoCest) ? "" : "<obsFiscoDet xCampoDet=\"Cod. CEST\"><xTextoDet>" + it.CodigoCest + "</xTextoDet></obsFiscoDet>") +
                    "</prod><imposto><vItem12741>" + valorTributoItem.ToString("F2",
                           System.Globalization.CultureInfo.InvariantCulture) +
                    "</vItem12741>";
                // Among CST codes, 60, 40 and 41 use the ICMS40 group without a rate, and the rest
                // use ICMS00 with pICMS. A blank CST falls back to "101" or "00" depending on
                // Config.Migrate.CRT.
                if (csosnOuCSTIcms == "CST")
                {
                    if (it.CST.Trim() == "60" || it.CST.Trim() == "40" || it.CST.Trim() == "41")
                    {
                        xml +=
                                    "<ICMS><ICMS40><Orig>0</Orig><" + csosnOuCSTIcms + ">" +
                                                        (string.IsNullOrWhiteSpace(it.CST) ? Config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim()) + "</" + csosnOuCSTIcms + ">" +
                                    " </ICMS40></ICMS>";
                    }
                    else
                    xml +=
                                    "<ICMS><ICMS00><Orig>0</Orig><" + csosnOuCSTIcms + ">" +
                                                        (string.IsNullOrWhiteSpace(it.CST) ? Config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim()) + "</" + csosnOuCSTIcms + ">" +
                                    "<pICMS>" + aliquotaDesc + "</pICMS></ICMS00></ICMS>";
                }
                else
                    xml += "<ICMS><ICMSSN102><Orig>0</Orig><" + csosnOuCSTIcms + ">" +
                                            (string.IsNullOrWhiteSpace(it.CST) ? Config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim()) + "</" + csosnOuCSTIcms + ">" +
                                            "</ICMSSN102></ICMS>";
                // nItem starts at 1 and advances after the ICMS group, so each <det> carries its
                // 1-based position.
                nItem++;
                // Without a PIS or COFINS tax, the group is still written with CST "01", base 0.00
                // and the zero rate text.
                xml += "<PIS><PISAliq><CST>" + (pis?.CST ?? "01") + "</CST><vBC>" + (pis == null ? "0.00" : pis.BaseCalculo.ToString("F2", System.Globalization.CultureInfo.InvariantCulture))
                            + "</vBC><pPIS>" + aliquotaPis + "</pPIS></PISAliq></PIS>";

                xml += "<COFINS><COFINSAliq><CST>" + (cofins?.CST ?? "01") + "</CST><vBC>" + (cofins == null ? "0.00" : cofins.BaseCalculo.ToString("F2", System.Globalization.CultureInfo.InvariantCulture))
                            + "</vBC><pCOFINS>" + aliquotaCofins
                            + "</pCOFINS></COFINSAliq></COFINS></imposto></det>";
            }

            // The total is the sum of the rounded per-item estimates written in each vItem12741.
            xml += "<total><vCFeLei12741>" + VTotalTributoItens.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "</vCFeLei12741></total>";

            xml += "<pgto>";
            // Payments are merged by type code, so two "D" payments of 20 and 30 become one "D" of
            // 50. Merged totals of zero or less are left out, and the groups are written in
            // descending code order.
            List<Pagamento> parcelasProcessa = new List<Pagamento>();
            var tip = nota.Pagamentos.Select(a => a.Tipo);
            foreach (var tipo in tip.Select(a => a.Codigo).Distinct())
            {
                parcelasProcessa.Add(new Pagamento { Tipo = new TipoPagamento { Codigo = tipo }, Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor) });
            }
            foreach (var pagamento in parcelasProcessa.Where(a => a.Valor > decimal.Zero).OrderByDescending(a => a.Tipo.Codigo))
            {
                // For a code containing "T", any excess of all positive payments over Valor plus
                // Desconto is taken off this payment. Payments of 50 "D" and 60 "T" on a note of
                // 100 exceed it by 10, so "T" becomes 50. A negative result is turned positive.
                if (pagamento.Tipo.Codigo.ToUpper().Contains("T"))
                {
                    pagamento.Valor = pagamento.Valor - (nota.Pagamentos.Where(a => a.Valor > decimal.Zero).Sum(a => a.Valor) - (nota.Valor + nota.Desconto));
                    if (pagamento.Valor < decimal.Zero)
                        pagamento.Valor = pagamento.Valor * -1;
                }
                string tPag;
                // Codes map to payment types by substring: the code must occur inside the listed
                // string. "B" and "3" both give "03", "1" and "2" give "02", and any code found in
                // none of the strings gives "99".
                if ("AIB3".Contains(pagamento.Tipo.Codigo)) tPag = "03";
                else if ("EK4".Contains(pagamento.Tipo.Codigo)) tPag = "04";
                else if ("CP12".Contains(pagamento.Tipo.Codigo)) tPag = "02";
                else if ("D0".Contains(pagamento.Tipo.Codigo)) tPag = "01";
                else if ("T99".Contains(pagamento.Tipo.Codigo)) tPag = "05";
                else tPag = "99";
                xml += "<MP><cMP>" + tPag + "</cMP><vMP>" + pagamento.Valor.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "</vMP></MP>";
            }

            var tributosTotal = nota.Itens.Sum(a => a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoMunicipal / 100))
                + nota.Itens.Sum(a => a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoEstadual / 100))
                + nota.Itens.Sum(a => a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoFederal / 100));
            string impostoSat = "";
            // The additional text repeats the federal, state and municipal estimates. Here they
            // are computed on price plus the item's discount and formatted with the current
            // culture's N2, unlike the invariant vItem12741 values.
            impostoSat = "Trib. Aprox R$ " + nota.Itens.Sum(a => a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoFederal / 100)).ToString("N2") + " Federal, R$ " + nota.Itens.Sum(a => a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoEstadual / 100)).ToString("N2") + " Estadual " + Environment.NewLine + "e R$ " + nota.Itens.Sum(a => a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoMunicipal / 100)).ToString("N2") + " Municipal Fonte: IBPT/Empresometro.com.br";

            xml += "</pgto>";
            // This block keeps its newlines and indentation inside <infCpl>, because the CF-e XML
            // gets no whitespace stripping, only RemoveDiacritical.
            xml += @"<infAdic> 
                            <infCpl>
                                " + impostoSat + @"
                            </infCpl>
                          </infAdic>";

            xml += "</infCFe></CFe>";
            xml = xml.RemoveDiacritical();
            Random random = new Random();
            // Session numbers lie in 0..999998. The same number is used for the session query
            // below when the reply is unusable.
            int nSessao = random.Next(999999);//serie numerica de 6 posições 

            // With LogSAT set to 1, the final CF-e XML is written to the temp folder before the
            // send. A failure to create the folder is only printed.
            if (Settings.SAT.LogSAT == 1)
            {
                if (!Directory.Exists(@"c:\temp\"))
                {
                    try { Directory.CreateDirectory(@"c:\temp\"); } catch (Exception ex) {
                        Console.WriteLine("Não foi possível criar o diretório de log do SAT 'c:\temp'. " + ex.Message);
                    }
                }
                if (Directory.Exists(@"c:\temp\")) File.WriteAllText(@"c:\temp\UltimoXMLSAT1.txt", xml);
            }

            var response = string.Empty;
            try
            {
                Console.WriteLine("Inicio envio");
                // An exception from the native call is logged and swallowed, which leaves response
                // empty. The finally block treats an empty response as an unusable reply.
                var getValue = SAT.EnviarDadosVenda(nSessao, SAT.ConverterToUTF8(Config.Migrate.SAT.CodigoAtivacao), xml);
                Console.WriteLine("Fim envio");
                response = Marshal.PtrToStringAnsi(getValue);
                try
                {
                    Biz.LogEnvioSAT.Save("Nota emitida com sucesso", " Numero nota (nfce): " + nota.Numero + " Retorno: " + response, nota.Numero, nota.Serie.Codigo, 1);
                }
                catch { }
            }
            catch (Exception e)
            {
                try
                {
                    Biz.LogEnvioSAT.Save("Erro no envio da nota para o sat", " Numero nota (nfce): " + nota.Numero, nota.Numero, nota.Serie.Codigo, 1);
                }
                catch { }
            }
            finally
            {
                // An empty reply (no '|') or code 06098/6098 triggers a query of the same session
                // number under a new random session. If that query's reply also has no '|', the
                // note is marked NaoAutorizada, the case is logged, and an exception goes to the
                // caller.
                if ((!response.Contains('|') || response.Split('|')[1] == "06098") ||
                    response.Split('|')[1] == "6098")
                {
                    var getValueConsulta = SAT.ConsultarNumeroSessao(random.Next(999999), SAT.ConverterToUTF8(Config.Migrate.SAT.CodigoAtivacao), nSessao);
                    var responseConsula = Marshal.PtrToStringAnsi(getValueConsulta);
                    if (!responseConsula.Contains("|") || response.Split('|')[1] == "11.098")
                    {
                        Biz.NotaFiscal.SetStatusNFe(nota.Numero, nota.Serie.Codigo, StatusNFE.NaoAutorizada);
                        try
                        {
                            Biz.LogEnvioSAT.Save(
                                "Nota foi enviada para o SAT, porém, seu retorno foi uma mensagem não tratada. Necessário verificar com o fabricante do SAT, pois este caso pode causar duplicidades na SEFAZ.",
                                "",
                                nota.Numero, nota.Serie.Codigo, 2);
                        }
                        catch { }
                        throw new Exception(
                            "Erro desconhecido ao consultar SAT! Verifique se configurações e instalação do sat estão corretas");
                    }
                }
            }
            // Field 1 of the reply is the return code, and 06000 leads to the authorized path.
            var retorno = response.Split('|')[1];
            if (retorno == "06000")
            {
                //CFE Autorizado - Ajustar
                string numNotaNFCe = string.Empty;
                try
                {
                    if (nota.NFE == null) nota.NFE = new NotaFiscal.NFENotaFiscal();
                    nota.NFE.ProtocoloAutorizacao = "Emissão SAT";
                    // The field layout matches ValidarSATAutorizado: field 6 holds Base64 XML,
                    // fields 7 to 11 make up URLNota, and field 8 holds the key with a "CFe"
                    // prefix.
                    nota.NFE.Chave = response.Split('|')[8].Replace("CFe", "");

                    string numAutorSat = response.Split('|')[7], dChaveSat = response.Split('|')[9], hChaveSat = response.Split('|')[10];
                    var chaveSatCFe = response.Split('|')[8].Replace("CFe", "");
                    string hashNota = response.Split('|')[11];
                    string urlNota = chaveSatCFe.Trim() + "|" + numAutorSat.Trim() + "|" + dChaveSat.Trim() + "|" + hChaveSat.Trim() + "|" + hashNota;
                    nota.URLNota = urlNota;

                    // Six characters from index 31 of the key become the CF-e number and nine from
                    // index 22 the equipment id. A shorter key throws into the catch below.
                    numNotaNFCe = nota.NFE.Chave.Substring(31, 6);
                    string equipamento = nota.NFE.Chave.Substring(22, 9);
                    try
                    {
                        Biz.LogEnvioSAT.Save("Nota emitida com sucesso", " Numero nota (nfce): " + nota.Numero + " Numero SAT: " + numNotaNFCe + " Equipamento: " + equipamento, nota.Numero, nota.Serie.Codigo, 1);
                    }
                    catch { }
                    var XMLAutorizadoSAT = Encoding.Default.GetString(Convert.FromBase64String(response.Split('|')[6]));
                    XmlDocument XmlNota = new XmlDocument();
                    XmlNota.LoadXml(XMLAutorizadoSAT.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));

                    nota.Xml = XmlNota.InnerXml;

                    // The status is written under the original number and series first. Only after
                    // the SAT tables are updated does the note switch to the CF-e number, the SAT
                    // series and the equipment id for the archive update and printing.
                    Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.CanceladaComValor, nota.NFE.Chave, nota.NFE.ProtocoloAutorizacao, $"{DateTime.Now}|100-Autorizado o uso SAT", nota.URLNota);

                    // In SAT table mode the returned id is kept in IDCFSAT, and ImprimirNota later
                    // passes it to SetStatusImpressao.
                    if (Config.TabelaSat || Settings.Aplicacao.Nativo)
                        nota.IDCFSAT = Biz.NotaFiscal.UpdateNFESAT(nota.Filial.Codigo, nota.Numero, nota.Serie?.Codigo, numNotaNFCe, XmlNota.InnerXml.Replace("'", "''"), equipamento);
                    else
                        Biz.NotaFiscal.UpdateLojaNotaFiscalSat(nota.Filial.Codigo, nota.Numero, nota.Serie?.Codigo, numNotaNFCe, XmlNota.InnerXml.Replace("'", "''"), equipamento);

                    nota.Numero = numNotaNFCe;
                    nota.Serie = serieEscolhida;
                    nota.IDEquipamentoSAT = equipamento;

                    if (Config.TabelaSat || Settings.Aplicacao.Nativo)
                        Biz.NotaFiscal.UpdateArquivosNotaSAT(nota, nota.Filial.Codigo);
                    else
                        Biz.NotaFiscal.UpdateArquivosNota(nota, nota.Filial.Codigo);

                    if (Settings.Impressora.IndicaEmissaoComImpressao)
                    {
                        ImprimirNota(nota);
                    }
                    else
                    {
                        Biz.NotaFiscal.SetStatusReimpressao(nota.Numero, nota.Serie?.Codigo,
                            nota.Filial?.Codigo, "");
                    }
                }
                catch (Exception ex)
                {
                    // A failure after SAT authorization is logged with at most 200 characters of
                    // its message. A failure of that log is ignored, so the notification below
                    // still goes out.
                    try
                    {
                        Biz.LogEnvioSAT.Save(
                            $"Ocorreu um erro critico ao tirar nota da fila. Nota enviada para o SAT. Pré-nota: {nota.Numero}, CFe: {numNotaNFCe}",
                            ex.Message.Length > 200 ? ex.Message.Substring(0, 200) : ex.Message,
                            nota.Numero, nota.Serie.Codigo, 2);
                    }
                    catch (Exception eee)
                    {

                    }

                    // The stored XML, when present, is attached from memory. It is named after the
                    // pre-note number, the series and the CF-e number, with an .xml file name.
                    var attachments = new List<Attachment>();
                    if (!string.IsNullOrEmpty(nota.Xml))
                    {
                        var pStrXML = nota.Xml;
                        var stream = new MemoryStream();
                        var streamWriter = new StreamWriter(stream);
                        streamWriter.Write(pStrXML);
                        streamWriter.Flush();
                        stream.Position = 0;

                        var xmlName = $"(Pré-Nota {nota.Numero.Trim()} - {nota.Serie.Codigo.Trim()}) (CFe {numNotaNFCe})";
                        Attachment att = new Attachment(stream, xmlName);
                        att.ContentDisposition.FileName = $"{xmlName}.xml";
                        attachments.Add(att);
                    }

                    // Administrators receive the note number, CF-e number, branch CNPJ, terminal
                    // code and the full exception text.
                    Helper.NotifyAdministrators($"[jalriren] :( ", $@"Uma nota foi gerada no SAT, aprovada e não foi atualizada corretamente na base de dados. Verificar com urgência. <br /><br />
                            Nota Fiscal:{nota.Numero}, CFe: {numNotaNFCe}, CNPJ: {Config.Filial.CNPJ}, Terminal: {Config.Terminal.Codigo}<br /><br />
                            <hr />{ex.ToString()}<hr />", attachments);

                    // The note still receives the status used for authorized notes, under whatever
                    // number and series it holds at this point.
                    Biz.NotaFiscal.SetStatusNFe(nota.Numero, nota.Serie.Codigo, StatusNFE.CanceladaComValor);
                }

                try
                {
                    // This success log is written after either outcome of the 06000 block.
                    Biz.LogEnvioSAT.Save("Nota Fiscal enviada para o SAT com êxito", "", nota.Numero, nota.Serie.Codigo, 1);
                }
                catch { }
            }
            else
            {
                // Picks the error text from the reply. A reply such as "123|06010|x|Rejeicao:
                // motive" gives field 3, a two-field reply gives field 1, and a reply without '|'
                // keeps the default text.
                var erroRetorno = "Erro ao acessar SAT";
                if (response.Split('|').Count() > 2)
                    erroRetorno = response.Split('|')[3];
                else if (!response.Split('|').Count().Equals(1))
                    erroRetorno = response.Split('|')[1];

                Console.WriteLine("Erro ao enviar nota para o SAT " + erroRetorno + " CodRetorno - " + retorno);
                // Every failed reply queues a reprint notification. When the note records five or
                // more send errors, an extra emission-error notification says that the sale will
                // not be resent.
                Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.reimpressao, erroRetorno);
                if (nota.ErrosEnvioSAT >= 5)
                {
                    Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.erroemissao, " O envio sera abortado devido a ter ocorrido mais de 4 erros no envio da venda para o sat, entre em contato com a Matriz pois esta venda não sera reenviada! " + erroRetorno);
                    try
                    {
                        Biz.LogEnvioSAT.Save("Envio para o sat estourou o limite de erros permitido!", "", nota.Numero, nota.Serie.Codigo, 0);
                    }
                    catch { }
                }
                // Replies whose text contains "Rejeicao", written without an accent, also mark the
                // note Rejeitada with that text, log the rejection and queue an emission-error
                // notification.
                if (erroRetorno.Contains("Rejeicao"))
                {
                    Biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.Indefinido, StatusNFE.Rejeitada, nota.NFE.Chave, nota.NFE.ProtocoloAutorizacao, $"{DateTime.Now}|{erroRetorno}", "".ToString());
                    try
                    {
                        Biz.LogEnvioSAT.Save("Nota foi rejeitada!", "", nota.Numero, nota.Serie.Codigo, 0);
                    }
                    catch { }
                    Biz.FilaNotificacaoNotaFiscal.Save(nota, (int)Motivo.erroemissao, erroRetorno);
                }
            }
        }
        /// <summary>
        /// Builds a query for one note: the start and end numbers are both nota.Numero, and the
        /// model is NFe for 55 and NFCe otherwise. The environment comes from Config, the CNPJ is
        /// stripped of punctuation, and the series is the Sintegra code when set, otherwise the
        /// series code.
        /// </summary>
        public static string GerarXMLConsultaNFCE(NotaFiscal nota)
        {
            string xml = string.Format("<Consulta>" +
                              "<ModeloDocumento>{0}</ModeloDocumento>" +
                              "<Versao>3.10</Versao>" +
                              "<tpAmb>{1}</tpAmb>" +
                              "<CnpjEmissor>{2}</CnpjEmissor>" +
                              "<NumeroInicial>{3}</NumeroInicial>" +
                              "<NumeroFinal>{4}</NumeroFinal>" +
                              "<Serie>{5}</Serie>" +
                              "<ChaveAcesso></ChaveAcesso>" +
                              "<DataEmissaoInicial></DataEmissaoInicial>" +
                              "<DataEmissaoFinal></DataEmissaoFinal>" +
                              "</Consulta>", nota.NumeroModeloFiscal == "55" ? "NFe" : "NFCe", (int)Config.Migrate.TipoAmbiente, nota.Filial.CNPJ.Trim().Replace(".", "").Replace("/", "").Replace("-", ""),
                              nota.Numero, nota.Numero, string.IsNullOrEmpty(nota.Serie.CodigoSerieSintegra) ? nota.Serie.Codigo : nota.Serie.CodigoSerieSintegra);
            return xml;
        }

        /// <summary>
        /// Builds the same query for a random number from 1 to 99 in series "65", using the
        /// configured branch CNPJ. The generator is seeded from the current millisecond, so calls
        /// within the same millisecond get the same number.
        /// </summary>
        public static string GerarXMLConsultaNFCEOffLine()
        {
            Random r = new Random(DateTime.Now.Millisecond);
            int numNota = r.Next(1, 100);
            string xml = string.Format("<Consulta>" +
                              "<ModeloDocumento>{0}</ModeloDocumento>" +
                              "<Versao>3.10</Versao>" +
                              "<tpAmb>{1}</tpAmb>" +
                              "<CnpjEmissor>{2}</CnpjEmissor>" +
                              "<NumeroInicial>{3}</NumeroInicial>" +
                              "<NumeroFinal>{4}</NumeroFinal>" +
                              "<Serie>{5}</Serie>" +
                              "<ChaveAcesso></ChaveAcesso>" +
                              "<DataEmissaoInicial></DataEmissaoInicial>" +
                              "<DataEmissaoFinal></DataEmissaoFinal>" +
                              "</Consulta>", "NFCe", (int)Config.Migrate.TipoAmbiente, Config.Migrate.Filial.CNPJ.Trim().Replace(".", "").Replace("/", "").Replace("-", ""),
                              numNota, numNota, "65");
            return xml;
        }
        /// <summary>
        /// Builds the NFC-e or NF-e send XML. It validates the branch address, cleans the client's
        /// document and address, and writes ide and emit, an optional dest, and one detItem per
        /// item with prorated discount and charge plus ICMS, PIS, COFINS and IPI groups. Payments
        /// with optional card data, totals, transport and additional info follow, then formatting
        /// whitespace and accents are removed. It changes the note itself: client fields may be
        /// cleared, ICMS values zeroed and payment values adjusted.
        /// </summary>
        public static string GerarXMLEnvioNFCe(NotaFiscal nota)
        {
            // The model name is used in error messages. A model other than 65, 55 or 59 throws
            // KeyNotFoundException before any validation runs.
            string modelo = AllModeloFiscal[nota.NumeroModeloFiscal];
            #region 'Validação dos dados do Emitente '
            // Each missing part of the branch address aborts with an ApplicationException naming
            // that part. The CEP must be exactly eight characters once hyphens are removed, so
            // "01234-567" passes.
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha1))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha2))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem número do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Bairro))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem bairro do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.CodigoIBGE))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem código IBGE do município do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.Nome))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem cidade do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Estado?.Sigla))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem sigla UF do endereço.");
            if (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Estado?.CodigoIBGE))
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial sem código IBGE da UF do endereço.");
            if (nota.Filial?.Endereco?.CEP?.Replace("-", "")?.Length != 8)
                throw new ApplicationException($"Erro ao gerar XML para {modelo}. Filial com CEP invalido.");

            #endregion

            #region 'Dados do Destinatario'


            // Holds the branch CNPJ, stripped of separators and padded to 14 digits, and it is
            // written as CNPJ_emit.
            string cpfCnpjDestinatario = Regex.Replace(nota.Filial?.CNPJ, @"[-,./ ]", string.Empty).PadLeft(14, '0');
            // The client document is cleaned the same way and padded to 11 digits, and all zeros
            // is read as no document.
            string cpfDestinatario = Regex.Replace(nota.Cliente?.CPF, @"[-,./ ]", string.Empty).PadLeft(11, '0');
            if (cpfDestinatario == "00000000000") cpfDestinatario = "";
            // Only in native mode with nota.Cpf set is a destination document kept. In every other
            // case cpfDestinatario ends empty, and no <dest> is written.
            if (Biz.Config.IsNativo && !string.IsNullOrEmpty(nota.Cpf))
            {
                cpfDestinatario = nota.Cpf;
            }
            else
                cpfDestinatario = "";
            // For model 65 with a destination document, a client address in another state than the
            // branch, compared case-insensitively, is dropped. An address whose UF is exactly
            // string.Empty is kept here.
            if (nota.NumeroModeloFiscal == "65" && !string.IsNullOrWhiteSpace(cpfDestinatario) && (nota.Cliente?.Endereco?.Estado?.Sigla != string.Empty && nota.Filial?.Endereco?.Estado?.Sigla?.ToLower() != nota.Cliente?.Endereco?.Estado?.Sigla?.ToLower()))
            {
                nota.Cliente.Endereco = null;
            }
            // When the client's CPF field is neither a valid CPF nor a valid CNPJ, it is blanked
            // on the note.
            if (!Biz.Cliente.CheckCPF(nota.Cliente?.CPF?.ToDefault(String.Empty)) && !Biz.Cliente.CheckCNPJ(nota.Cliente?.CPF?.ToDefault(String.Empty)) && (nota.Cliente != null))
                nota.Cliente.CPF = String.Empty;


            // The client CEP loses its hyphen, and any result that is not eight characters long is
            // blanked.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.CEP))
            {
                nota.Cliente.Endereco.CEP = nota.Cliente.Endereco.CEP.Replace("-", "");
                if (!(nota.Cliente.Endereco.CEP.Length == 8))
                    nota.Cliente.Endereco.CEP = string.Empty;
            }

            // A client address that has street, number, district, city code, city name and UF is
            // removed when its UF equals the branch's, or when the note is model 55.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1) &&
                !(string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome)
                    || string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla))
                    && (nota.Cliente.Endereco.Estado?.Sigla == nota.Filial.Endereco.Estado?.Sigla
                        || nota.NumeroModeloFiscal == "55"))
            {
                nota.Cliente.Endereco = null;
            }

            // A client address that has a street but lacks any required part, including an
            // eight-character CEP, is removed as well.
            if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1) &&
                    (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla) ||
                    string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.CodigoIBGE) ||
                    (nota.Cliente?.Endereco?.CEP.Trim().Replace("-", "").Length != 8)))
            {
                // Each check reads through null-conditional chains, so once one of them clears the
                // address, the rest see null and do nothing.
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla)) nota.Cliente.Endereco = null;
                if (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.CodigoIBGE)) nota.Cliente.Endereco = null;
                if (nota.Cliente?.Endereco?.CEP.Trim().Replace("-", "").Length != 8) nota.Cliente.Endereco = null;
            }
            #endregion

            //inicio dados emitente
            string chavePublica = "1";

            // The series uses the Sintegra code when present, otherwise the series code.
            string numSerie = nota.Serie?.CodigoSerieSintegra?.Trim()?.RemoveDiacritical();
            if (string.IsNullOrEmpty(numSerie))
            {
                numSerie = nota.Serie?.Codigo?.Trim()?.RemoveDiacritical();
            }

            // Leading zeros are removed, so "001" becomes "1".
            numSerie = numSerie.TrimStart("0".ToCharArray());

            // idDest is always "1" and tpNf is the numeric value of the operation's
            // TipoMovimentacao. fusoHorario takes the first six characters of the local UTC
            // offset, so an offset of -03:00:00 gives "-03:00". The environment code comes from
            // Config.
            string xmlEnvio = @"
				<Envio>
					<ModeloDocumento>"
                + (nota.NumeroModeloFiscal == "55" ? "NFe" : "NFCe")
                + @"</ModeloDocumento>
					<Versao>3.10</Versao>
					<ide>
						<cUF>"
                + nota.Filial?.Endereco?.Estado?.CodigoIBGE?.Trim()?.RemoveDiacritical() +
                    @"</cUF>
						<natOp>"
                + nota.NaturezaOperacao?.Nome?.Trim()?.RemoveDiacritical() +
                    @"</natOp>
						<indPag>0</indPag>
						<mod>"
                + nota.NumeroModeloFiscal?.RemoveDiacritical() +
                    @"</mod>
						<serie>"
                + numSerie +
                    @"</serie>
						<nNF>"
                + nota.Numero?.Trim()?.RemoveDiacritical() +
                    @"</nNF>
						<dhEmi>"
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") +
                    @"</dhEmi>
						<fusoHorario>"
                + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString().Substring(0, 6) +
                    @"</fusoHorario>
						<tpNf>"
                + ((int?)nota.NaturezaOperacao?.TipoMovimentacao).ToString() +
                    @"</tpNf>
						<idDest>"
                +
                    chavePublica +
                    @"</idDest>
						<indFinal>"
                + (nota.IndicaConsumidor ? "1" : "0") +
                    @"</indFinal>
						<indPres>1</indPres>
						<cMunFg>"
                + nota.Filial?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical() +
                    @"</cMunFg>
						<tpImp>4</tpImp>
						<tpEmis>1</tpEmis>
						<tpAmb>" + (int)Config.Migrate.TipoAmbiente +
                    @"</tpAmb>
						<finNFe>1</finNFe>
					</ide>
					<emit>
						<CNPJ_emit>"
                + cpfCnpjDestinatario +
                    @"</CNPJ_emit>
						<xNome>"
                + (nota.Filial?.NomeCompleto?.Trim()?.RemoveDiacritical() ?? nota.Filial?.Nome?.Trim()?.RemoveDiacritical()) +
                    @"</xNome>
						<xFant>"
                + nota.Filial?.Nome?.Trim()?.RemoveDiacritical() +
                    @"</xFant>
						<IE>"
                + nota.Filial.InscricaoEstadual?.Trim()?.RemoveDiacritical().Replace(".", "") +
                    @"</IE>
						<CRT>"
                + ((int)Config.Migrate.CRT) +
                    @"</CRT>";
            // enderEmit is written only when the branch has a street. Each part is optional and is
            // left out when blank.
            if (!string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha1))
            {
                xmlEnvio += "<enderEmit>";
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha1?.Trim()?.RemoveDiacritical()) ? "" : "<xLgr>" + nota.Filial?.Endereco?.Linha1?.Trim()?.RemoveDiacritical() + "</xLgr>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha2?.Trim()?.RemoveDiacritical()) ? "" : "<nro>" + nota.Filial?.Endereco?.Linha2?.Trim()?.RemoveDiacritical() + "</nro>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Linha3?.Trim()?.RemoveDiacritical()) ? "" : "<xCpl>" + nota.Filial?.Endereco?.Linha3?.Trim()?.RemoveDiacritical() + "</xCpl>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Bairro?.Trim()?.RemoveDiacritical()) ? "" : "<xBairro>" + nota.Filial?.Endereco?.Bairro?.Trim()?.RemoveDiacritical() + "</xBairro>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical()) ? "" : "<cMun>" + nota.Filial?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical() + "</cMun>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Cidade?.Nome?.Trim()?.RemoveDiacritical()) ? "" : "<xMun>" + nota.Filial.Endereco.Cidade.Nome?.Trim()?.RemoveDiacritical() + "</xMun>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical()) ? "" : "<UF>" + nota.Filial?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical() + "</UF>");
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "")) ? "" : "<CEP>" + nota.Filial?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "") + "</CEP>");
                xmlEnvio += "<cPais>1058</cPais>";
                xmlEnvio += "<xPais>BRASIL</xPais>";
                // The phone number is the DDD followed directly by the number, and it is written
                // only when a number exists.
                xmlEnvio += (string.IsNullOrWhiteSpace(nota.Filial?.Telefone?.Numero?.Trim()?.RemoveDiacritical()) ? "" : "<fone>" + nota.Filial?.Telefone?.DDD?.Trim()?.RemoveDiacritical() + nota.Filial?.Telefone?.Numero?.Trim()?.RemoveDiacritical() + "</fone>");
                xmlEnvio += "</enderEmit>";
            }
            xmlEnvio += "</emit>";

            //destinatario: CPF para PF, CNPJ para PJ
            string nomeDestinarario;
            if (!string.IsNullOrWhiteSpace(cpfDestinatario))
            {
                // Client name and address are cleared when the note's CPF no longer matches the
                // registered client.
                ClienteConsumidor(nota);
                // A name of three characters or fewer, such as "AB", is replaced by the client's
                // NomeCompleto.
                nomeDestinarario = nota.Cliente?.Nome?.Trim()?.RemoveDiacritical().Length <= 3 ? (nota.Cliente.NomeCompleto?.Trim()?.RemoveDiacritical()) : (nota.Cliente.Nome?.Trim()?.RemoveDiacritical());

                // A client that is not a natural person gets CNPJ_dest, and any other client,
                // including a null one, gets CPF_dest. Outside production the name is replaced by
                // a fixed homologation text.
                xmlEnvio += @"<dest>
						" + (nota.Cliente?.PessoaFisica ?? true ? "<CPF_dest>" + cpfDestinatario + "</CPF_dest>" : "<CNPJ_dest>" + cpfDestinatario + "</CNPJ_dest>") +
                        @"
						<xNome_dest>
							" + (Config.Migrate.TipoAmbiente == MigrateTipoAmbiente.Producao ? nomeDestinarario : "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL") +
                        @"
						</xNome_dest>
						<indIEDest>9</indIEDest>";
                // enderDest is written only when the client still has a street after the cleanup
                // above. Parentheses are removed from the phone parts.
                if (!string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1))
                {
                    xmlEnvio += "<enderDest>";
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha2?.Trim()?.RemoveDiacritical()) ? "" : "<nro_dest>" + nota.Cliente?.Endereco?.Linha2?.Trim()?.RemoveDiacritical() + "</nro_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha3?.Trim()?.RemoveDiacritical()) ? "" : "<xCpl_dest>" + nota.Cliente?.Endereco?.Linha3?.Trim()?.RemoveDiacritical() + "</xCpl_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Bairro?.Trim()?.RemoveDiacritical()) ? "" : "<xBairro_dest>" + nota.Cliente?.Endereco?.Bairro?.Trim()?.RemoveDiacritical() + "</xBairro_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Email?.Trim()?.RemoveDiacritical()) ? "" : "<xEmail_dest>" + nota.Cliente?.Email?.Trim()?.RemoveDiacritical() + "</xEmail_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Linha1?.Trim()?.RemoveDiacritical()) ? "" : "<xLgr_dest>" + nota.Cliente?.Endereco?.Linha1?.Trim()?.RemoveDiacritical() + "</xLgr_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical()) ? "" : "<cMun_dest>" + nota.Cliente?.Endereco?.Cidade?.CodigoIBGE?.Trim()?.RemoveDiacritical() + "</cMun_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Cidade?.Nome?.Trim()?.RemoveDiacritical()) ? "" : "<xMun_dest>" + nota.Cliente?.Endereco?.Cidade?.Nome?.Trim()?.RemoveDiacritical() + "</xMun_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "")) ? "" : "<CEP_dest>" + nota.Cliente?.Endereco?.CEP?.Trim()?.RemoveDiacritical().Replace("-", "") + "</CEP_dest>");
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical()) ? "" : "<UF_dest>" + nota.Cliente?.Endereco?.Estado?.Sigla?.Trim()?.RemoveDiacritical() + "</UF_dest>");
                    xmlEnvio += "<cPais_dest>1058</cPais_dest>";
                    xmlEnvio += "<xPais_dest>BRASIL</xPais_dest>";
                    xmlEnvio += (string.IsNullOrWhiteSpace(nota.Cliente?.Telefone?.Numero?.Trim()?.RemoveDiacritical().Replace("(", "").Replace(")", "")) ? "" : "<fone_dest>" + nota.Cliente?.Telefone?.DDD?.Trim()?.RemoveDiacritical().Replace("(", "").Replace(")", "") + nota.Cliente?.Telefone?.Numero?.Trim()?.RemoveDiacritical().Replace("(", "").Replace(")", "") + "</fone_dest>");
                    xmlEnvio += "</enderDest>";
                }
                xmlEnvio += "</dest>";
            }

            #region 'Detalhamento dos Impostos'

            string dets = "";
            decimal VBCF = 0;
            decimal VICMS = 0;
            decimal VIPI = 0;
            decimal VPIS = 0;
            decimal VCOF = 0;
            decimal VFCP = 0;
            decimal VTotTrib = 0;
            // In homologation every product name is replaced by a fixed text.
            bool isHomologacao = !(Config.Migrate.TipoAmbiente == MigrateTipoAmbiente.Producao);

            decimal valorDesconto = 0;
            // The discount is a percentage of the total before discount, with the same formula and
            // last-item adjustment as the SAT builder.
            decimal porcDesc = nota.Desconto / (nota.Valor + nota.Desconto) * 100;

            int item = 0;
            var cntItem = nota.Itens.Count;
            // qtdTotal spreads the note's charge by quantity. Encargo 6 over items with quantities
            // 1 and 2 gives 2.00 and 4.00.
            var qtdTotal = nota.Itens.Sum(a => a.Quantidade);
            foreach (ItemNotaFiscal it in nota.Itens)
            {
                item++;

                var valorDescUnitario = it.PrecoUnitario * (decimal)it.Quantidade / 100 * porcDesc;
                valorDescUnitario = Math.Round(valorDescUnitario, 2, MidpointRounding.AwayFromZero);

                if (item == cntItem)
                {//ultimo item: ajusta a diferença de arredondamento do desconto
                    if (valorDesconto + valorDescUnitario > nota.Desconto)
                    {
                        valorDescUnitario -= (valorDesconto + valorDescUnitario) - nota.Desconto;
                    }

                    if (valorDesconto + valorDescUnitario < nota.Desconto)
                    {
                        valorDescUnitario += nota.Desconto - (valorDesconto + valorDescUnitario);
                    }
                }

                // cProd falls back to "0" when the item has no code. CEST is written only when
                // present, and vProd is quantity times unit price.
                dets += @"
					<detItem>
						<prod>
							<cProd>"
                    + (string.IsNullOrWhiteSpace(it.Codigo?.Trim()?.RemoveDiacritical()) ? "0" : it.Codigo.Trim()?.RemoveDiacritical()) +
                    @"</cProd>
							<xProd>"
                        + (isHomologacao ? "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : it.Nome?.Trim()?.RemoveDiacritical()) +
                    @"</xProd>
							<NCM>"
                        + it.ClassificacaoFiscal +
                    @"</NCM>
                            "
                        + (string.IsNullOrWhiteSpace(it.CodigoCest) ? "" : "<CEST>" + it.CodigoCest + "</CEST>") +
                    @"
							<CFOP>"
                        + it.CFOP?.Trim()?.RemoveDiacritical() +
                    @"</CFOP>
							<uCOM>"
                        + it.Unidade?.Trim()?.RemoveDiacritical() +
                    @"</uCOM>
							<qCOM>"
                        + it.Quantidade.ToString("F4", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</qCOM>
							<vUnCom>"
                        + it.PrecoUnitario.ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</vUnCom>
							<vProd>"
                        + ((decimal)it.Quantidade * it.PrecoUnitario).ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</vProd>
							<uTrib>"
                        + it.Unidade?.Trim()?.RemoveDiacritical() +
                    @"</uTrib>
							<qTrib>"
                        + it.Quantidade.ToString("F4", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</qTrib>
							<vUnTrib>"
                        + it.PrecoUnitario.ToString("F2", CultureInfo.InvariantCulture).Trim() +
                    @"</vUnTrib>
							<vSeg>0.00</vSeg>
							<vDesc>" + valorDescUnitario.ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() + "</vDesc>" +
                    @"<vOutro_item>" + (nota.Encargo / (decimal)qtdTotal * (decimal)it.Quantidade).ToString("F2", CultureInfo.InvariantCulture)?.Trim()?.RemoveDiacritical() +
                    @"</vOutro_item>
							<indTot>1</indTot>
							<nTipoItem>0</nTipoItem>
                            
						</prod>";

                // Added after the last-item adjustment, so after the final item it equals
                // nota.Desconto and is written as vDesc_ttlnfe.
                valorDesconto += valorDescUnitario;

                // Here ICMS must match exactly after trimming and upper-casing, unlike the prefix
                // match in the SAT builder. The tax whose Imposto.Codigo is 42 is read as fcp.
                ImpostoItemNotaFiscal icms = it.Impostos
                    .FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("ICMS"));
                ImpostoItemNotaFiscal pis = it.Impostos.FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("PIS"));
                ImpostoItemNotaFiscal cofins = it.Impostos.FirstOrDefault(a => a.Imposto.Nome.Trim().ToUpper().Equals("COFINS"));
                ImpostoItemNotaFiscal fcp = it.Impostos.FirstOrDefault(a => a.Imposto.Codigo == 42);

                // A blank CST falls back to "101" or "00" depending on Config.Migrate.CRT.
                string CST = string.IsNullOrWhiteSpace(it.CST) ? Config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim();
                // The zeroing changes the item's own tax object and runs before the totals below
                // add it. VBCF and VICMS therefore include only items with the listed CSTs.
                if (CST != "00"
                    && CST != "10"
                    && CST != "20"
                    && CST != "30"
                    && CST != "70"
                    && CST != "90")
                {
                    //situação tributária sem destaque de ICMS: zera base, alíquota e valor
                    if (icms != null)
                    {
                        icms.BaseCalculo = 0.00M;
                        icms.Aliquota = 0.00F;
                        icms.Valor = 0.00M;
                    }
                }

                VBCF += icms?.BaseCalculo ?? 0;
                VICMS += icms?.Valor ?? 0;
                VPIS += pis?.Valor ?? 0;
                VCOF += cofins?.Valor ?? 0;
                VFCP += fcp?.Valor ?? 0;

                // Same estimate as in the SAT builder: unit price times quantity times the sum of
                // the three rates, rounded half to even.
                var valorTributoItem = (it.PrecoUnitario * it.ImpostoMunicipal / 100 * (decimal)it.Quantidade) + (it.PrecoUnitario * it.ImpostoEstadual / 100 * (decimal)it.Quantidade) + (it.PrecoUnitario * it.ImpostoFederal / 100 * (decimal)it.Quantidade);
                valorTributoItem = Math.Round(valorTributoItem, 2);
                VTotTrib += valorTributoItem;
                dets += @"
						<imposto>
							<vTotTrib>"
                        + valorTributoItem.ToString("F2", CultureInfo.InvariantCulture) +
                    @"</vTotTrib>";

                // The ICMS group is written only when the item has ICMS. pICMS and vICMS_icms
                // include FCP, so a rate of 18 plus an FCP rate of 2 gives "20.0000".
                if (icms != null)
                {
                    dets += @"
							<ICMS>
								<orig>0</orig>
								<CST>"
                            + (string.IsNullOrWhiteSpace(it.CST) ? Config.Migrate.CRT == MigrateCRT.NormalComEmissorDeNotaEletronica ? "101" : "00" : it.CST.Trim()) +
                            @"</CST>
								<modBC>3</modBC>
								<vBC>"
                            + (icms == null ? "0.00" : icms.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vBC>
								<pICMS>"
                            + (icms == null ? "0.0000" : (icms.Aliquota + (fcp?.Aliquota ?? 0)).ToString("F4", CultureInfo.InvariantCulture)) +
                            @"</pICMS>
								<vICMS_icms>"
                            + (icms == null ? "0.00" : (icms.Valor + (fcp?.Valor ?? 0)).ToString("F2", CultureInfo.InvariantCulture).Trim()) +
                            @"</vICMS_icms>
							</ICMS>";
                }

                // A missing PIS or COFINS tax writes only CST "07", while a present one writes CST
                // "01" with base, rate and value.
                if (pis == null)
                {
                    dets += @"
							<PIS>
								<CST_pis>07</CST_pis>
							</PIS>";
                }
                if (pis != null)
                {
                    dets += @"
							<PIS>
								<CST_pis>01</CST_pis>
								<vBC_pis>"
                            + (pis == null ? "0.00" : pis.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vBC_pis>
								<pPIS>"
                            + (pis == null ? "0.0000" : pis.Aliquota.ToString("F4", CultureInfo.InvariantCulture)) +
                            @"</pPIS>
								<vPIS>"
                            + (pis == null ? "0.00" : pis.Valor.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vPIS>
							</PIS>";
                }

                if (cofins == null)
                {
                    dets += @"
							<COFINS>
								<CST_cofins>07</CST_cofins>
							</COFINS>";
                }
                if (cofins != null)
                {
                    dets += @"
							<COFINS>
								<CST_cofins>01</CST_cofins>
								<vBC_cofins>"
                            + (cofins == null ? "0.00" : cofins.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vBC_cofins>
								<pCOFINS>"
                            + (cofins == null ? "0.0000" : cofins.Aliquota.ToString("F4", CultureInfo.InvariantCulture)) +
                            @"</pCOFINS>
								<vCOFINS>"
                            + (cofins == null ? "0.00" : cofins.Valor.ToString("F2", CultureInfo.InvariantCulture)) +
                            @"</vCOFINS>
							</COFINS>";
                }

                // Every item gets the same IPI group with CST "53".
                dets += @"
							<CSTIPI>
								<CST_IPI>53</CST_IPI>
							</CSTIPI>";

                dets += @"
						</imposto>
					</detItem>";
            }
            xmlEnvio += "<det>" + dets + "</det>";

            #endregion
            #region 'Pagamentos'

            // The pag block is written only when the note has payments.
            if (nota.Pagamentos != null && nota.Pagamentos.Count > 0)
            {
                xmlEnvio += "<pag>";
                // Negative payments are spread over the positive ones in proportion to their size.
                // Payments of 60, 40 and -10 give 60 - 6 = 54 and 40 - 4 = 36, so the total is 90.
                var ajuste = nota.Pagamentos.Where(a => a.Valor < 0).Sum(a => a.Valor);
                var sumRateio = nota.Pagamentos.Where(a => a.Valor > 0).Sum(a => a.Valor);
                var pagamentosValido = nota.Pagamentos.Where(a => a.Valor > 0).ToList();
                try
                {
                    if (ajuste < 0)
                    {
                        foreach (var pay in pagamentosValido)
                        {
                            if ((sumRateio) > 0)
                                pay.Valor = pay.Valor + ((pay.Valor / (sumRateio)) * ajuste);
                            else
                                pay.Valor = pay.Valor;
                        }
                    }
                    else
                    {
                        pagamentosValido = nota.Pagamentos.Where(a => a.Valor > 0).ToList();
                    }
                }
                catch (Exception ex)
                {
                    // A failing redistribution is only printed, and the payments are written with
                    // whatever values they hold.
                    Console.WriteLine("##########################################");
                    Console.WriteLine("Erro ao realizar o rateio do vale desconto");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine("##########################################");
                }
                foreach (var pay in pagamentosValido)
                {
                    // pagamentosValido holds the same Pagamento objects as nota.Pagamentos, so
                    // this sum already includes the redistribution. The excess over Valor plus
                    // Desconto is taken off a "T" or "9" payment, and a negative result is turned
                    // positive.
                    if ("T99".Contains(pay.Tipo.Codigo.ToUpper()))
                    {
                        if (nota.Pagamentos.Where(a => a.Valor > 0).Sum(a => a.Valor) > nota.Valor + nota.Desconto)
                        {
                            pay.Valor = pay.Valor - (nota.Pagamentos.Where(a => a.Valor > 0).Sum(a => a.Valor) - (nota.Valor + nota.Desconto));
                            if (pay.Valor < 0)
                                pay.Valor = pay.Valor * -1;
                        }
                    }

                    string tPag;
                    // Uses the same substring mapping of payment codes as the SAT builder.
                    if ("AIB3".Contains(pay.Tipo.Codigo)) tPag = "03";
                    else if ("EK4".Contains(pay.Tipo.Codigo)) tPag = "04";
                    else if ("CP12".Contains(pay.Tipo.Codigo)) tPag = "02";
                    else if ("D0".Contains(pay.Tipo.Codigo)) tPag = "01";
                    else if ("T99".Contains(pay.Tipo.Codigo)) tPag = "05";
                    else tPag = "99";

                    #region Dados do cartão de crédito/débito no atributo 'card'

                    var card = string.Empty;
                    // Card data is considered only for payment types 03 and 04.
                    var tipoCartaoOuVale = tPag.Equals("03") || tPag.Equals("04");
                    if (tipoCartaoOuVale)
                    {
                        // Deve definir o atributo 'tipoIntegracao' caso SEFAZ do Estado em questao use essa informacao
                        var tipoIntegracao = pay.TEFID.HasValue ? 1 : 2; // 1- Pagamento integrado (TEF) 2- Pagamento não integrado (POS)
                        var ufEstado = nota.Filial.Endereco.Estado.Sigla?.Trim();
                        // SefazDadosCartaoUF is a semicolon list such as "SP; RJ", trimmed into
                        // "SP" and "RJ". The card block is written only when the branch's UF is in
                        // it.
                        var ufDadosCartoes = Config.SefazDadosCartaoUF.Split(';').Select(x => x?.Trim()).ToList();
                        if (ufDadosCartoes.Contains(ufEstado))
                        {
                            var tBand = string.Empty;
                            // The card brand code comes from a substring match on the lower-cased
                            // name of the card administrator, and unknown names give "99". A
                            // missing accreditor CNPJ or authorization is written as empty.
                            var adm = pay.Cartao.Administradora.Nome.Trim().ToLower();
                            if (adm.Contains("visa")) tBand = "01";
                            else if (adm.Contains("mastercard")) tBand = "02";
                            else if (adm.Contains("american express")) tBand = "03";
                            else if (adm.Contains("sorocred")) tBand = "04";
                            else tBand = "99";
                            card = $@"
                                <card>
                                    <tipoIntegracao>{tipoIntegracao}</tipoIntegracao>
                                    <CNPJ>{pay.Cartao.Administradora.Credenciadora?.CNPJ ?? ""}</CNPJ>
                                    <tBand>{tBand}</tBand>
                                    <cAut>{pay.Cartao.Autorizacao ?? ""}</cAut>
                                </card>";
                        }
                    }

                    #endregion

                    // The tabs, newlines and spaces around pagItem and the card block are removed
                    // by the final whitespace pass.
                    xmlEnvio += "	\r\n\t\t\t\t\t\t\t<pagItem>" +
                                "<tPag>" + tPag + "</tPag>" +
                                "<vPag>" + pay.Valor.ToString("F2", CultureInfo.InvariantCulture) + "</vPag>" +
                                $"                                {card}" +
                                "\r\n\t\t\t\t\t\t\t</pagItem>";
                }

                xmlEnvio += "</pag>";
            }

            #endregion
            #region 'Totalizadores/ICMSTot'

            // vICMS_ttlnfe adds FCP, matching the per-item values. vProd_ttlnfe is the sum of unit
            // price times quantity, vDesc_ttlnfe the accumulated discount, and vNF the note's
            // Valor.
            xmlEnvio += @"
				<total>
					<ICMStot>
						<vBC_ttlnfe>"
                + VBCF.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vBC_ttlnfe>
						<vICMS_ttlnfe>"
                + (VICMS + VFCP).ToString("F2", CultureInfo.InvariantCulture) +
                @"</vICMS_ttlnfe>
						<vICMSDeson_ttlnfe>0.00</vICMSDeson_ttlnfe>
						<vBCST_ttlnfe>0.00</vBCST_ttlnfe>
						<vST_ttlnfe>0.00</vST_ttlnfe>
						<vProd_ttlnfe>"
                + nota.Itens.Sum(a => a.PrecoUnitario * a.Quantidade).ToString("F2", CultureInfo.InvariantCulture) +
                @"</vProd_ttlnfe>
						<vFrete_ttlnfe>0</vFrete_ttlnfe>
						<vSeg_ttlnfe>"
                + nota.ValorSeguro.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vSeg_ttlnfe>
						<vDesc_ttlnfe>"
                + valorDesconto.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vDesc_ttlnfe>
						<vII_ttlnfe>0</vII_ttlnfe>
						<vIPI_ttlnfe>"
                + VIPI.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vIPI_ttlnfe>
						<vPIS_ttlnfe>"
                + VPIS.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vPIS_ttlnfe>
						<vCOFINS_ttlnfe>"
                + VCOF.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vCOFINS_ttlnfe>
						<vOutro>"
                + nota.Encargo.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vOutro>
						<vNF>"
                + nota.Valor.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vNF>
						<vTotTrib_ttlnfe>"
                + VTotTrib.ToString("F2", CultureInfo.InvariantCulture) +
                @"</vTotTrib_ttlnfe>
					</ICMStot>
				</total>";
            #endregion
            #region 'Transporte'

            xmlEnvio += @"
				<transp>
					<modFrete>9</modFrete>
				</transp>";

            #endregion
            #region 'Informações adicionais'

            xmlEnvio += "<infAdic>" +
                        "<infCpl>" +
                        "Obrigado por comprar com a gente!" +
                        "</infCpl>" +
                        "</infAdic>" +
                        "</Envio>";

            #endregion
            // Removing newlines and tabs, then whitespace between tags, also cleans element text
            // laid out on its own lines. "<xNome_dest>\n\t\tNAME\n\t</xNome_dest>" becomes
            // "<xNome_dest>NAME</xNome_dest>".
            xmlEnvio = Regex.Replace(xmlEnvio, @"\r\n?|\n|\t", "");
            xmlEnvio = new Regex(@">\s*<").Replace(xmlEnvio, "><");
            xmlEnvio = xmlEnvio.RemoveDiacritical();
            return xmlEnvio;
        }

        /// <summary>
        /// Reloads the registered client by code and compares its CPF with the note's CPF, counting
        /// digits only. When the client is missing or the documents differ, the note's client name
        /// and full name are emptied and the address is replaced by an empty one, so the registered
        /// client's details are not sent under another document.
        /// </summary>
        static void ClienteConsumidor(NotaFiscal nota)
        {
            var cliente = Biz.Cliente.Get(nota.Cliente.Codigo);
            if (cliente == null || (Regex.Replace(nota.Cliente.CPF, @"[^\d]", "") != Regex.Replace(cliente.CPF, @"[^\d]", "")))
            {
                nota.Cliente.Nome = string.Empty;
                nota.Cliente.NomeCompleto = string.Empty;
                nota.Cliente.Endereco = new Endereco();
            }
        }
    }
}
