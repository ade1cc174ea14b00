/*
 * Checks one invoice's status with the tax service, then acts on the answer: it voids, cancels,
 * resends or stores the authorized result. ConsultarEnviarNfeSefaz and ReenvioForcado both send a
 * Consulta XML through NFeMigrate and branch on the returned CodigoEnvio and CodigoSituacao. Only
 * the first can re-emit the invoice and send it again. ReenviarNotasPendentes runs
 * ConsultarEnviarNfeSefaz over a batch, and the GetNotaPendente family builds that batch with
 * items, taxes and payments filled in. Correction letters go through SendCorrecaoNFE, which checks
 * a day limit and a count limit, builds the cumulative text, and calls SendCorrecaoNFESefaz, which
 * calls GetXmlCorrecaoSefaz.
 */
// using jalriren.biz.Nota_Fiscal;  (namespace absent from the tree; nothing in this file uses it)
using jalriren.data;
using jalriren.entities;
// using jalriren.entities.Migration;  (namespace absent from the tree; nothing in this file uses it)
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
// using vwPos;  (namespace absent from the tree; nothing in this file uses it)

namespace jalriren.biz
{
    public partial class NotaFiscal
    {
        /// <summary>
        /// The filial argument is replaced by the stored invoice's branch name, so the caller's
        /// value never reaches the data layer. With reenviarNotas false the query is skipped and
        /// nothing is saved at the end. The only effects left are the void or cancel branches and
        /// the pending exception.
        /// </summary>
        public static void ConsultarEnviarNfeSefaz(string nfnumero, string serie, string filial, bool reenviarNotas = true, int notaimpressa = 1)
        {
            string text2;
            Tuple<string, bool> tuple = null;
            INotaFiscal nota = Interface.CreateNotaFiscal();
            jalriren.entities.Config config = Config.Get(true);
            jalriren.entities.NotaFiscal notaFiscal = Get(nfnumero, serie);
            filial = notaFiscal.Filial.Nome;
            RetornoMigrate retornoPingMigrate = new RetornoMigrate();
            // Situation codes that count as "already known" to the service. Any other code, or
            // CodigoEnvio 117, sends the invoice down the re-emission branch.
            string[] source = new string[6] { "100", "101", "102", "108", "109", "135" };
            string[] array = new string[2] { "101", "102" };
            string text = string.Empty;
            string text3 = string.Empty;
            string text4 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            string s = string.Empty;
            string s2 = string.Empty;
            text2 = null;
            // Numbers containing "pn" (checked after ToLower, so "PN" matches too) are never
            // queried. The empty RetornoMigrate is kept, so its codes become empty strings and the
            // resend branch below is taken.
            if (reenviarNotas && !notaFiscal.Numero.ToLower().Contains("pn"))
            {
                // notaFiscal2 is the same object as notaFiscal, so stripping the CNPJ also changes
                // notaFiscal.Filial. For example, "1.2/3-4" becomes "1234" because every non-digit
                // is removed.
                jalriren.entities.NotaFiscal notaFiscal2 = notaFiscal;
                notaFiscal2.Filial.CNPJ = Regex.Replace(notaFiscal2.Filial.CNPJ, "[^\\d]", "");
                // The series sent is CodigoSerieSintegra when present. Otherwise it is Codigo with
                // leading zeros trimmed, so "001" is sent as "1".
                string requestXMLAutorizadas = $"<Consulta><ModeloDocumento>{((notaFiscal.NumeroModeloFiscal == "65") ? "NFCe" : "NFe")}</ModeloDocumento><Versao>4.00</Versao><tpAmb>{(int)config.Migrate.TipoAmbiente}</tpAmb><CnpjEmissor>{notaFiscal2.Filial.CNPJ.Trim()}</CnpjEmissor><NumeroInicial>{notaFiscal2.Numero}</NumeroInicial><NumeroFinal>{notaFiscal2.Numero}</NumeroFinal><Serie>{(string.IsNullOrEmpty(notaFiscal2.Serie.CodigoSerieSintegra) ? notaFiscal2.Serie.Codigo.TrimStart("0".ToCharArray()) : notaFiscal2.Serie.CodigoSerieSintegra)}</Serie><ChaveAcesso></ChaveAcesso><DataEmissaoInicial></DataEmissaoInicial><DataEmissaoFinal></DataEmissaoFinal></Consulta>";
                retornoPingMigrate = NFeMigrate.SendConsultaNota(requestXMLAutorizadas, config.Migrate.ChaveCliente, notaFiscal.Terminal?.Codigo ?? "000", config.Migrate.TipoAmbiente, notaFiscal, config);
            }
            text3 = retornoPingMigrate.CodigoEnvio ?? string.Empty;
            text4 = retornoPingMigrate.CodigoSituacao ?? string.Empty;
            text2 = text2 + "Resultado consulta " + text3 + " - " + text4 + " ";
            // A situation of 102 records a void with the query XML, then sets status Denegada with
            // empty key and protocol. It returns before any resend.
            if (text4 == "102")
            {
                SaveInutilizacao(notaFiscal, "Nota inutilizada por conta de ter sido substituida por nota em contingencia", retornoPingMigrate.XMLEnviado, "");
                UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Denegada, s, s2, "Nota Inutilizada", "", notaFiscal.DataAutorizacao);
                return;
            }
            if (text4 == "101")
            {
                // Single quotes in the signed XML are doubled before the text is handed to Cancel.
                Cancel(nfnumero, serie, retornoPingMigrate.XMLAssinado.Replace("'", "''"), retornoPingMigrate.ChaveAcesso, "", retornoPingMigrate.Protocolo);
                return;
            }
            // Because 101 and 102 have already returned, this throws when either code is 108 or
            // 109 or the situation is 105. It also throws when the stored NFE status is "3" and
            // the invoice has no payments. The caller sees the invoice as still waiting.
            if (!(!(text4 == "108") && !(retornoPingMigrate.CodigoEnvio == "108") && !(text4 == "109") && !(retornoPingMigrate.CodigoEnvio == "109") && !(text4 == "105")) || (!Enumerable.Contains(array, text4) && notaFiscal.NFE.Status == "3" && notaFiscal.Pagamentos.Count == 0))
            {
                throw new Exception("Nota em contingencia ainda sem retorno");
            }
            // Example: a skipped query leaves the situation code empty, which is not in source, so
            // the invoice is re-emitted.
            if (text3.Equals("117") || !Enumerable.Contains(source, text4))
            {
                text2 += "\n Doc inexistente, reenvio ";
                string text6 = string.Empty;
                bool flag = false;
                // This branch covers model 65 with resending enabled and SAT inactive. Any failure
                // is caught into text6 with flag false, so nothing is sent and the code below
                // works on the query response.
                if (notaFiscal.NumeroModeloFiscal == "65" & reenviarNotas && !config.Migrate.SAT.Ativo)
                {
                    try
                    {
                        if (config.IsNativo)
                        {
                            // In native mode the conversion can change the number and series. The
                            // invoice is reloaded by ID so the re-emission targets the new
                            // identifiers.
                            ConvertNotaFiscalEmissaoNFCe(notaFiscal.Filial.Codigo, notaFiscal.Numero, notaFiscal.Serie.Codigo, null);
                            jalriren.entities.NotaFiscal notaFiscal3 = Get(notaFiscal.ID);
                            notaFiscal.Numero = notaFiscal3.Numero;
                            notaFiscal.Serie = notaFiscal3.Serie;
                        }
                        nota.ReemitirNota(notaFiscal.Numero, notaFiscal.Serie.Codigo, filial);
                        // The invoice is reloaded after re-emission so the layout-4 XML is built
                        // from the stored state, not the in-memory copy.
                        notaFiscal = Get(notaFiscal.Numero, notaFiscal.Serie.Codigo);
                        text6 = GerarXMLEnvioNFCeLayout4(notaFiscal);
                        flag = true;
                    }
                    catch (Exception ex2)
                    {
                        text6 = ex2.Message;
                        flag = false;
                    }
                }
                else
                {
                    // A finalidade of "2" takes the complementary-invoice path; anything else
                    // re-emits. Item2 of the tuple decides whether a send happens.
                    string finalidadeNota = GetFinalidadeNota(nfnumero, serie, filial);
                    tuple = ((!(finalidadeNota == "2")) ? nota.ReemitirNota(nfnumero, serie, filial) : nota.EmitirNotaComplementar(nfnumero, serie, filial));
                    // The XML comes from GerarXMLEnvio in native mode, and the assignment inside
                    // reloads notaFiscal. Outside native mode it is tuple.Item1 for models other
                    // than 65. For model 65 outside native mode text6 stays empty, so the send
                    // below is skipped.
                    text6 = ((!config.IsNativo) ? ((notaFiscal.NumeroModeloFiscal != "65") ? tuple.Item1 : text6) : GerarXMLEnvio((notaFiscal = Get(nfnumero, serie)), true));
                    flag = tuple.Item2;
                }
                if (flag && !string.IsNullOrWhiteSpace(text6) && reenviarNotas)
                {
                    // The send replaces the query response, so everything read below describes the
                    // new submission. If no send happens, the query answer is used.
                    retornoPingMigrate = NFeMigrate.SendNFCe(text6, config.Migrate.ChaveCliente, notaFiscal.Terminal?.Codigo ?? "000", config.Migrate.TipoAmbiente);
                }
            }
            text3 = retornoPingMigrate.CodigoEnvio;
            string s3 = retornoPingMigrate.MensagemEnvio;
            text4 = retornoPingMigrate.CodigoSituacao;
            string text7 = retornoPingMigrate.MensagemSituacao;
            string s4 = retornoPingMigrate.PDFBase64;
            string s5 = retornoPingMigrate.XMLAssinado;
            str3 = retornoPingMigrate.ChaveAcesso;
            str4 = retornoPingMigrate.Protocolo;
            // The message joins both code/message pairs. For example, E, m1, S, m2 gives "E - m1 -
            // S - m2".
            text = string.Format("{0} - {1}", text3, s3) + " - " + string.Format("{0} - {1}", text4, text7);
            if (text.Contains("Rejeição: Total do FCP difere do somatório dos itens"))
            {
                text += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";
            }
            // Nothing is persisted when resending is off or either code is 108 or 109. Those cases
            // leave the invoice pending for a later pass.
            if (!reenviarNotas || text4 == "109" || retornoPingMigrate.CodigoEnvio == "109" || text4 == "108" || retornoPingMigrate.CodigoEnvio == "108")
            {
                return;
            }
            // XMLAssinado arrives as base64 and is decoded with Encoding.Default, the system ANSI
            // code page on .NET Framework. A blank value leaves Xml empty.
            notaFiscal.Xml = (string.IsNullOrWhiteSpace(s5) ? "" : Encoding.Default.GetString(Convert.FromBase64String(s5)));
            notaFiscal.PDFFile = s4;
            notaFiscal.NFE.Chave = retornoPingMigrate.ChaveAcesso;
            notaFiscal.NFE.ProtocoloAutorizacao = retornoPingMigrate.Protocolo;
            // A missing PDF is treated as a rejection. The status and notification queue (type 4)
            // get the message with slashes doubled, and the exception carries the original
            // message.
            if (string.IsNullOrWhiteSpace(s4))
            {
                UpdateStatusSEFAZ(nfnumero, serie, notaFiscal.NFE.TipoEmissao, StatusNFE.Rejeitada, str3, str4, $"{text.Replace("/", "//")}", string.Empty);
                FilaNotificacaoNotaFiscal.Save(notaFiscal, 4, text.Replace("/", "//"));
                throw new Exception("Não foi possivel enviar a nota fiscal. " + $"{text}");
            }
            XmlDocument xmlDocument = new XmlDocument();
            // The default NFe namespace is stripped so the namespace-free XPath below can match.
            // The XML must contain an NFe/infNFe/ide/dhEmi node, or Item(0) is null and the read
            // throws.
            xmlDocument.LoadXml(notaFiscal.Xml.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
            notaFiscal.NFE.Chave = str3;
            notaFiscal.NFE.ProtocoloAutorizacao = str4;
            notaFiscal.DataAutorizacao = xmlDocument.SelectNodes("//NFe//infNFe//ide//dhEmi").Item(0).InnerText.ToDateTime();
            notaFiscal.URLNota = retornoPingMigrate.QRCode;
            // Files and PDF are stored before the status becomes Autorizada. notaimpressa is
            // passed only on this final update.
            UpdateArquivosNota(notaFiscal, filial);
            UpdatePdfNotaFiscal(nfnumero, serie, filial, s4);
            UpdateStatusSEFAZ(nfnumero, serie, notaFiscal.NFE.TipoEmissao, StatusNFE.Autorizada, str3, str4, "Autorizado o uso da NF-e", "", notaFiscal.DataAutorizacao, notaimpressa);
        }
        /// <summary>
        /// This is a query-only variant: it always queries, even for "pn" numbers, and never
        /// re-emits or resends. It stores whatever the service already holds. The series is sent
        /// without trimming leading zeros, unlike ConsultarEnviarNfeSefaz. The filial argument is
        /// overwritten with the stored branch name.
        /// </summary>
        public static void ReenvioForcado(string nfnumero, string serie, string filial, bool reenviarNotas = true)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            jalriren.entities.Config config = Config.Get(true);
            jalriren.entities.NotaFiscal notaFiscal = Get(nfnumero, serie);
            filial = notaFiscal.Filial.Nome;
            RetornoMigrate retornoPingMigrate = new RetornoMigrate();
            string text = string.Empty;
            string text3 = string.Empty;
            string text4 = string.Empty;
            string str2 = string.Empty;
            string str3 = string.Empty;
            string str4 = string.Empty;
            string s = string.Empty;
            jalriren.entities.NotaFiscal notaFiscal2 = notaFiscal;
            notaFiscal2.Filial.CNPJ = Regex.Replace(notaFiscal2.Filial.CNPJ, "[^\\d]", "");
            string requestXMLAutorizadas = $"<Consulta><ModeloDocumento>{((notaFiscal.NumeroModeloFiscal == "65") ? "NFCe" : "NFe")}</ModeloDocumento><Versao>4.00</Versao><tpAmb>{(int)config.Migrate.TipoAmbiente}</tpAmb><CnpjEmissor>{notaFiscal2.Filial.CNPJ.Trim()}</CnpjEmissor><NumeroInicial>{notaFiscal2.Numero}</NumeroInicial><NumeroFinal>{notaFiscal2.Numero}</NumeroFinal><Serie>{(string.IsNullOrEmpty(notaFiscal2.Serie.CodigoSerieSintegra) ? notaFiscal2.Serie.Codigo : notaFiscal2.Serie.CodigoSerieSintegra)}</Serie><ChaveAcesso></ChaveAcesso><DataEmissaoInicial></DataEmissaoInicial><DataEmissaoFinal></DataEmissaoFinal></Consulta>";
            retornoPingMigrate = NFeMigrate.SendConsultaNota(requestXMLAutorizadas, config.Migrate.ChaveCliente, notaFiscal.Terminal?.Codigo ?? "000", config.Migrate.TipoAmbiente, notaFiscal, config);
            text3 = retornoPingMigrate.CodigoEnvio ?? string.Empty;
            text4 = retornoPingMigrate.CodigoSituacao ?? string.Empty;
            // Same void and cancel handling as ConsultarEnviarNfeSefaz. On the void path str4 is
            // still empty here, so key and protocol are blank.
            if (text4 == "102")
            {
                SaveInutilizacao(notaFiscal, "Nota inutilizada por conta de ter sido substituida por nota em contingencia", retornoPingMigrate.XMLEnviado, "");
                UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Denegada, s, str4, "Nota Inutilizada", "", notaFiscal.DataAutorizacao);
                return;
            }
            if (text4 == "101")
            {
                Cancel(nfnumero, serie, retornoPingMigrate.XMLAssinado.Replace("'", "''"), retornoPingMigrate.ChaveAcesso, "", retornoPingMigrate.Protocolo);
                return;
            }
            // There is no payment or NFE-status check here; only the codes decide whether the
            // invoice is still waiting.
            if (text4 == "108" || retornoPingMigrate.CodigoEnvio == "108" || text4 == "109" || retornoPingMigrate.CodigoEnvio == "109" || text4 == "105")
            {
                throw new Exception("Nota em contingencia ainda sem retorno");
            }
            text3 = retornoPingMigrate.CodigoEnvio;
            string s2 = retornoPingMigrate.MensagemEnvio;
            text4 = retornoPingMigrate.CodigoSituacao;
            string text6 = retornoPingMigrate.MensagemSituacao;
            string s3 = retornoPingMigrate.PDFBase64;
            string s4 = retornoPingMigrate.XMLAssinado;
            str2 = retornoPingMigrate.ChaveAcesso;
            str3 = retornoPingMigrate.Protocolo;
            // The two pairs are joined with no separator, so the text reads "E - m1S - m2".
            text = string.Format("{0} - {1}", text3, s2) + string.Format("{0} - {1}", text4, text6);
            if (text.Contains("Rejeição: Total do FCP difere do somatório dos itens"))
            {
                text += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";
            }
            if (text4 == "109" || retornoPingMigrate.CodigoEnvio == "109" || text4 == "108" || retornoPingMigrate.CodigoEnvio == "108")
            {
                return;
            }
            notaFiscal.Xml = (string.IsNullOrWhiteSpace(s4) ? "" : Encoding.Default.GetString(Convert.FromBase64String(s4)));
            notaFiscal.PDFFile = s3;
            notaFiscal.NFE.Chave = retornoPingMigrate.ChaveAcesso;
            notaFiscal.NFE.ProtocoloAutorizacao = retornoPingMigrate.Protocolo;
            // URLNota is set before the PDF check, so it is already on the object when the
            // rejection is recorded.
            notaFiscal.URLNota = retornoPingMigrate.QRCode;
            // Without a PDF, the invoice is marked Rejeitada, queued for notification with the raw
            // message, and an exception is thrown.
            if (string.IsNullOrWhiteSpace(s3))
            {
                UpdateStatusSEFAZ(nfnumero, serie, notaFiscal.NFE.TipoEmissao, StatusNFE.Rejeitada, str2, str3, $"{text}", string.Empty);
                FilaNotificacaoNotaFiscal.Save(notaFiscal, 4, text);
                throw new Exception("Não foi possivel enviar a nota fiscal. " + $"{text}");
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(notaFiscal.Xml.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
            notaFiscal.NFE.Chave = str2;
            notaFiscal.NFE.ProtocoloAutorizacao = str3;
            notaFiscal.DataAutorizacao = xmlDocument.SelectNodes("//NFe//infNFe//ide//dhEmi").Item(0).InnerText.ToDateTime();
            UpdateArquivosNota(notaFiscal, filial);
            UpdatePdfNotaFiscal(nfnumero, serie, filial, s3);
            UpdateStatusSEFAZ(nfnumero, serie, notaFiscal.NFE.TipoEmissao, StatusNFE.Autorizada, str2, str3, "Autorizado o uso da NF-e", "", notaFiscal.DataAutorizacao);
        }
        /// <summary>
        /// Processes each invoice on its own and catches every exception, so one failure never
        /// stops the batch. Each result holds the invoice, a success flag and a message ending in
        /// two line breaks, in input order.
        /// </summary>
        public static List<Tuple<jalriren.entities.NotaFiscal, bool, string>> ReenviarNotasPendentes(List<jalriren.entities.NotaFiscal> notasPendentes)
        {
            jalriren.entities.Config config = Config.Get();
            List<Tuple<jalriren.entities.NotaFiscal, bool, string>> list = new List<Tuple<jalriren.entities.NotaFiscal, bool, string>>();
            foreach (jalriren.entities.NotaFiscal item in notasPendentes)
            {
                bool item2 = false;
                string item3 = string.Empty;
                string codigo = item.Numero;
                string codigo2 = item.Serie.Codigo;
                // The model comes from the invoice, falling back to its series' Especie, and is
                // trimmed. Null at both levels leaves it null and the message shows an empty
                // model.
                string text = (item.NumeroModeloFiscal ?? item.Serie?.Especie?.NumeroModeloFiscal)?.Trim();
                string codigo3 = item.Filial.Codigo;
                try
                {
                    List<Pagamento> pagamentos = GetPagamentos(codigo, codigo2);
                    // For model 65 with SAT active and SAT priority set, resending is turned off.
                    // The call then only handles void, cancel or the pending exception, and saves
                    // no authorization.
                    if (text == "65" && config.Migrate.SAT.Ativo && config.PrioridadeSAT)
                    {
                        ConsultarEnviarNfeSefaz(codigo, codigo2, codigo3, reenviarNotas: false);
                    }
                    else
                    {
                        ConsultarEnviarNfeSefaz(codigo, codigo2, codigo3);
                    }
                    item2 = true;
                    item3 = "Nota " + codigo.Trim() + " - " + codigo2.Trim() + " do modelo " + text?.Trim() + " processada.";
                }
                catch (Exception ex)
                {
                    item2 = false;
                    item3 = "Nota " + codigo.Trim() + " - " + codigo2.Trim() + " do modelo " + text?.Trim() + " não foi processada: " + ex.Message;
                }
                Tuple<jalriren.entities.NotaFiscal, bool, string> item4 = new Tuple<jalriren.entities.NotaFiscal, bool, string>(item, item2, $"{item3}{Environment.NewLine + Environment.NewLine}");
                list.Add(item4);
            }
            return list;
        }
        /// <summary>
        /// Argument order changes here: the data layer takes filial first.
        /// </summary>
        public static void UpdatePdfNotaFiscal(string nfnumero, string serie, string filial, string pdf)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            nota.UpdatePDF(filial, nfnumero, serie, pdf);
        }
        /// <summary>
        /// Fills the correction-letter event template. EvenSeq comes from
        /// GetUltimoNotaFiscalCorrecaoSequencial. The series uses CodigoSerieSintegra when present,
        /// otherwise Codigo untrimmed of zeros.
        /// </summary>
        public static string GetXmlCorrecaoSefaz(jalriren.entities.NotaFiscal nota, string correcao)
        {
            INotaFiscal iNota = Interface.CreateNotaFiscal();
            string ultimoNotaFiscalCorrecaoSequencial = iNota.GetUltimoNotaFiscalCorrecaoSequencial(nota, true);
            string cNPJ = nota.Filial.CNPJ;
            string requestXmlCCE = "<EnvioEvento><ModeloDocumento>NFe</ModeloDocumento><Versao>4.0</Versao><Evento><NtfCnpjEmissor>{0}</NtfCnpjEmissor><NtfNumero>{1}</NtfNumero><NtfSerie>{2}</NtfSerie><tpAmb>{3}</tpAmb><EveInf><EveDh>{4}</EveDh><EveFusoHorario>{5}</EveFusoHorario><EveTp>110110</EveTp><EvenSeq>{6}</EvenSeq><Evedet><EveDesc>Carta de Correcao</EveDesc><EveCorrecao>{7}</EveCorrecao><EveCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.</EveCondUso></Evedet></EveInf></Evento></EnvioEvento>";
            // The time-zone slot takes the first six characters of the offset's TimeSpan text. For
            // example, an offset of minus three hours prints "-03:00:00" and becomes "-03:00".
            object[] args = new object[8]
            {
                cNPJ,
                nota.Numero?.Trim()?.RemoveDiacritical(),
                (string.IsNullOrEmpty(nota.Serie.CodigoSerieSintegra) ? nota.Serie.Codigo : nota.Serie.CodigoSerieSintegra)?.Trim()?.RemoveDiacritical(),
                (int)Config.Get().Migrate.TipoAmbiente,
                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString().Substring(0, 6),
                ultimoNotaFiscalCorrecaoSequencial,
                correcao?.RemoveDiacritical()
            };
            string text = string.Format(requestXmlCCE, args);
            // Line breaks and tabs are removed first, then whitespace between tags, so the request
            // is a single line. The final text goes through RemoveDiacritical as a whole.
            text = Regex.Replace(text, "\\r\\n?|\\n|\\t", "");
            text = new Regex(">\\s*<").Replace(text, "><");
            return text.RemoveDiacritical();
        }
        /// <summary>
        /// Returns true with the sent XML and PDF only when CodigoEnvio is "100" and CodigoSituacao
        /// is "135". Any other pair returns false with MensagemEnvio followed by CodigoEnvio and no
        /// PDF. The exception fires only when the built XML is blank.
        /// </summary>
        public static Tuple<bool, string, string> SendCorrecaoNFESefaz(jalriren.entities.NotaFiscal notaFiscal, string correcao)
        {
            INotaFiscal iNota = Interface.CreateNotaFiscal();
            string xmlCorrecaoSefaz = GetXmlCorrecaoSefaz(notaFiscal, correcao);
            if (!string.IsNullOrWhiteSpace(xmlCorrecaoSefaz))
            {
                string cLIENTEID = Config.Get(true).Migrate.ChaveCliente;
                RetornoMigrate retornoMigrate = NFeMigrate.SendXmlCorrecaoMigrate(xmlCorrecaoSefaz, cLIENTEID, "", Config.Get(true).Migrate.TipoAmbiente);
                string codigoEnvio = retornoMigrate.CodigoEnvio;
                string mensagemEnvio = retornoMigrate.MensagemEnvio;
                string codigoSituacao = retornoMigrate.CodigoSituacao;
                if (codigoEnvio.Equals("100") && codigoSituacao.Equals("135"))
                {
                    return new Tuple<bool, string, string>(item1: true, retornoMigrate.XMLEnviado, retornoMigrate.PDFBase64);
                }
                return new Tuple<bool, string, string>(item1: false, mensagemEnvio + codigoEnvio, null);
            }
            throw new Exception("Ocorreu um erro ao emitir a correção da nota fiscal. " + xmlCorrecaoSefaz);
        }
        /// <summary>
        /// Enforces the day limit and the count limit, then sends a text listing every earlier
        /// correction plus the new one. Only the new correction text is stored locally.
        /// </summary>
        public static void SendCorrecaoNFE(jalriren.entities.NotaFiscal notaFiscal, string correcao)
        {
            string newCorrecaoAndamento = string.Empty;
            INotaFiscal iNota = Interface.CreateNotaFiscal();
            jalriren.entities.Config config = Config.Get();
            int num = config.PrazoDiasCartaCorrecao;
            // A PrazoDiasCartaCorrecao of zero or less turns the age check off. Otherwise
            // DataMovimentacao must have a value, or .Value throws.
            if (num > 0)
            {
                double totalDays = (DateTime.Now - notaFiscal.DataMovimentacao.Value).TotalDays;
                // The comparison is strict and counts fractional days. With a 30-day limit,
                // exactly 30 days passes and 30.5 days is refused.
                if (totalDays > (double)num)
                {
                    throw new Exception(string.Format("Não é permitido enviar uma CC-e (Nota de correção) após {0} dia(s) desde a emissão da nota original.", num));
                }
            }
            Dictionary<string, string> listaCorrecoesGeradas = iNota.GetListaCorrecoesGeradas(notaFiscal);
            // The send is refused when exactly 20 earlier corrections are listed.
            if (listaCorrecoesGeradas.Count == 20)
            {
                throw new Exception("Só é permitido enviar até 20 cartas de correção para uma nota.");
            }
            // The new entry is numbered one past the key of the last entry enumerated, so keys
            // must be integer text. For example, {"1":"a","2":"b"} plus "c" gives "1 - a / 2 - b /
            // 3 - c".
            if (listaCorrecoesGeradas.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                string text = string.Empty;
                foreach (KeyValuePair<string, string> item in listaCorrecoesGeradas)
                {
                    text = item.Key;
                    stringBuilder.AppendFormat("{0} - {1} / ", item.Key, item.Value);
                }
                stringBuilder.AppendFormat("{0} - {1}", Convert.ToInt32(text) + 1, correcao);
                newCorrecaoAndamento = stringBuilder.ToString();
            }
            Tuple<bool, string, string> tuple = SendCorrecaoNFESefaz(notaFiscal, string.IsNullOrWhiteSpace(newCorrecaoAndamento) ? correcao : newCorrecaoAndamento);
            if (tuple.Item1)
            {
                string xmlCorrecaoEnviado = tuple.Item2;
                string pdfCorrecao = tuple.Item3;
                // This records the single new correction with the returned XML and PDF, not the
                // cumulative text that was sent.
                iNota.InsertNotaFiscalCorrecao(notaFiscal, correcao, xmlCorrecaoEnviado, pdfCorrecao);
                return;
            }
            throw new Exception("Não foi possível realizar o envio da nota de correção: " + tuple.Item2);
        }
        public static string GetUltimoPdfCorrecaoNfe(jalriren.entities.NotaFiscal notaFiscal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            string ultimoPdfCorrecaoNfe = nota.GetUltimoPdfCorrecaoNfe(notaFiscal);
            return ultimoPdfCorrecaoNfe;
        }
        /// <summary>
        /// Returns the data layer's insert result. ConsultarEnviarNfeSefaz and ReenvioForcado
        /// ignore it when voiding.
        /// </summary>
        public static bool SaveInutilizacao(jalriren.entities.NotaFiscal notaFiscal, string motivoInutilizacao, string xmlInutilizacao, string pdfBase64)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            bool result = nota.InsertNotaFiscalInutilizacao(notaFiscal, motivoInutilizacao, xmlInutilizacao, pdfBase64);
            return result;
        }
        /// <summary>
        /// idEquipamento defaults to null and is passed through unchanged.
        /// </summary>
        public static List<Pagamento> GetPagamentos(string numero, string serie, string idEquipamento = null)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            List<Pagamento> pagamentos = nota.GetPagamentos(numero, serie, idEquipamento);
            return pagamentos;
        }
        public static List<Pagamento> GetPagamentosSAT(string idCfSAT)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            List<Pagamento> pagamentos = nota.GetPagamentosSAT(idCfSAT);
            return pagamentos;
        }
        /// <summary>
        /// Stops at the first model with a pending invoice. An empty array returns false without
        /// querying.
        /// </summary>
        public static bool IsThereNotaPendente(string[] numerosModeloFiscal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            foreach (string modelo in numerosModeloFiscal)
            {
                if (nota.IsThereNotaPendente(modelo))
                {
                    return true;
                }
            }
            return false;
        }
        public static bool IsThereNotaPendenteSAT(string[] numerosModeloFiscal, string terminal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            bool result = false;
            string[] array = numerosModeloFiscal;
            foreach (string numeroModeloFiscal in array)
            {
                // The || short-circuits, so once one model reports a pending invoice the rest are
                // not queried.
                result = result || nota.IsThereNotaPendenteSAT(numeroModeloFiscal, terminal);
            }
            return result;
        }
        public static bool IsThereNotaPendente(string numeroModeloFiscal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            return nota.IsThereNotaPendente(numeroModeloFiscal);
        }
        public static bool IsThereNotaPendente(string[] numerosModeloFiscal, string terminal)
        {
            bool flag = false;
            foreach (string numeroModeloFiscal in numerosModeloFiscal)
            {
                // The || short-circuits here too, so later models are skipped after the first
                // true.
                flag = flag || IsThereNotaPendente(numeroModeloFiscal, terminal);
            }
            return flag;
        }
        public static bool IsThereNotaPendente(string numeroModeloFiscal, string terminal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            return nota.IsThereNotaPendente(numeroModeloFiscal, terminal);
        }
        /// <summary>
        /// Passes the identifiers straight to the data layer. idCfSat identifies SAT coupons
        /// alongside number and series.
        /// </summary>
        public static void SetStatusReimpressao(string nfnumero, string serienf, string codigofilial, string idCfSat)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            nota.SetStatusReimpressao(nfnumero, serienf, codigofilial, idCfSat);
        }
        public static void SetStatusImpressao(string nfnumero, string serienf, string codigofilial, string idCfSat)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            nota.SetStatusImpressao(nfnumero, serienf, codigofilial, idCfSat);
        }
        /// <summary>
        /// Concatenates per-model results in array order, each already enriched and filtered by
        /// GetNotaPendente.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaPendente(string[] numerosModeloFiscal)
        {
            List<jalriren.entities.NotaFiscal> list = new List<jalriren.entities.NotaFiscal>();
            foreach (string numeroModeloFiscal in numerosModeloFiscal)
            {
                list.AddRange(GetNotaPendente(numeroModeloFiscal));
            }
            return list;
        }
        public static List<jalriren.entities.NotaFiscal> GetNotaPendenteSAT(string[] numerosModeloFiscal, string terminal)
        {
            List<jalriren.entities.NotaFiscal> list = new List<jalriren.entities.NotaFiscal>();
            foreach (string numeroModeloFiscal in numerosModeloFiscal)
            {
                list.AddRange(GetNotaPendenteSat(numeroModeloFiscal, terminal));
            }
            return list;
        }
        /// <summary>
        /// Loads pending SAT invoices for a terminal. It fills each item's three tax levels and tax
        /// list, then the payments, and writes IDCFSAT, Especie code and count to the console.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaPendenteSat(string numeroModeloFiscal, string terminal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            List<jalriren.entities.NotaFiscal> notaPendenteSAT = nota.GetNotaPendenteSAT(numeroModeloFiscal, terminal);
            foreach (jalriren.entities.NotaFiscal item4 in notaPendenteSAT)
            {
                Console.WriteLine(item4.IDCFSAT);
                Console.WriteLine(item4.Serie?.Especie.Codigo);
                item4.Itens = GetItens(item4.Numero, item4.Serie?.Codigo, item4.IDCFSAT);
                foreach (ItemNotaFiscal item5 in item4.Itens)
                {
                    ItemNotaFiscal impostosTresNiveisSAT = nota.GetImpostosTresNiveisSAT(item4.IDCFSAT, item4.Serie?.Codigo, item4.Filial.Codigo, item5.Item, item5);
                    item5.ImpostoMunicipal = impostosTresNiveisSAT.ImpostoMunicipal;
                    item5.ImpostoEstadual = impostosTresNiveisSAT.ImpostoEstadual;
                    item5.ImpostoFederal = impostosTresNiveisSAT.ImpostoFederal;
                    // The tax list is keyed by IDCFSAT when present, otherwise by invoice number,
                    // matching how the payments below are chosen.
                    item5.Impostos = GetImpostos(string.IsNullOrWhiteSpace(item4.IDCFSAT) ? item4.Numero : item4.IDCFSAT, item4.Serie?.Codigo, item5.Item, item5.Subitem);
                }
                item4.Pagamentos = (string.IsNullOrWhiteSpace(item4.IDCFSAT) ? GetPagamentos(item4.Numero, item4.Serie?.Codigo) : GetPagamentosSAT(item4.IDCFSAT));
            }
            Console.WriteLine("Itens: " + notaPendenteSAT.Count);
            // Invoices with no items are dropped unless they already have an access key, so keyed
            // invoices with no items still get processed.
            List<jalriren.entities.NotaFiscal> result = notaPendenteSAT.Where((jalriren.entities.NotaFiscal a) => a.Itens.Count > 0 || !string.IsNullOrEmpty(a.NFE.Chave)).ToList();
            return result;
        }
        /// <summary>
        /// Same enrichment as the SAT variant. The three-level and per-item tax lookups always use
        /// the invoice number, while payments still prefer IDCFSAT when it is set.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaPendente(string numeroModeloFiscal)
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            List<jalriren.entities.NotaFiscal> notaPendente = nota.GetNotaPendente(numeroModeloFiscal);
            foreach (jalriren.entities.NotaFiscal item4 in notaPendente)
            {
                item4.Itens = GetItens(item4.Numero, item4.Serie?.Codigo, item4.IDCFSAT);
                foreach (ItemNotaFiscal item5 in item4.Itens)
                {
                    ItemNotaFiscal impostosTresNiveis = nota.GetImpostosTresNiveis(item4.Numero, item4.Serie?.Codigo, item4.Filial.Codigo, item5.Item, item5);
                    item5.ImpostoMunicipal = impostosTresNiveis.ImpostoMunicipal;
                    item5.ImpostoEstadual = impostosTresNiveis.ImpostoEstadual;
                    item5.ImpostoFederal = impostosTresNiveis.ImpostoFederal;
                    item5.Impostos = GetImpostos(item4.Numero, item4.Serie?.Codigo, item5.Item, item5.Subitem);
                }
                item4.Pagamentos = (string.IsNullOrWhiteSpace(item4.IDCFSAT) ? GetPagamentos(item4.Numero, item4.Serie?.Codigo) : GetPagamentosSAT(item4.IDCFSAT));
            }
            List<jalriren.entities.NotaFiscal> result = notaPendente.Where((jalriren.entities.NotaFiscal a) => a.Itens.Count > 0 || !string.IsNullOrEmpty(a.NFE.Chave)).ToList();
            return result;
        }
        public static List<jalriren.entities.NotaFiscal> GetNotaPendenteEnvioCFE()
        {
            INotaFiscal nota = Interface.CreateNotaFiscal();
            List<jalriren.entities.NotaFiscal> notaPendenteEnvioCFE = nota.GetNotaPendenteEnvioCFE();
            // Invoices with blank Xml are dropped before enrichment, so no item, tax or payment
            // queries run for them.
            notaPendenteEnvioCFE = notaPendenteEnvioCFE.Where((jalriren.entities.NotaFiscal a) => !string.IsNullOrWhiteSpace(a.Xml)).ToList();
            foreach (jalriren.entities.NotaFiscal item4 in notaPendenteEnvioCFE)
            {
                // Only the per-item tax list is loaded here, without the three-level totals.
                // Payments always come from number and series.
                item4.Itens = GetItens(item4.Numero, item4.Serie?.Codigo, item4.IDCFSAT);
                foreach (ItemNotaFiscal item5 in item4.Itens)
                {
                    item5.Impostos = GetImpostos(item4.Numero, item4.Serie?.Codigo, item5.Item, item5.Subitem);
                }
                item4.Pagamentos = GetPagamentos(item4.Numero, item4.Serie?.Codigo);
            }
            return notaPendenteEnvioCFE;
        }
        /// <summary>
        /// Concatenates the terminal-filtered results for each model in array order, keeping
        /// duplicates.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaPendente(string[] numerosModeloFiscal, string terminal)
        {
            List<jalriren.entities.NotaFiscal> list = new List<jalriren.entities.NotaFiscal>();
            foreach (string numeroModeloFiscal in numerosModeloFiscal)
            {
                list.AddRange(GetNotaPendente(numeroModeloFiscal, terminal));
            }
            return list;
        }
    }
}
