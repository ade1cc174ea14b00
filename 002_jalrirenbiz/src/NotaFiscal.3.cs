/*
 * Sends stored invoices (model 55) and consumer receipts (model 65) through NFeMigrate and turns
 * each reply into saved files and a status. Every send method first gets the XML from the
 * Interface implementation (EmitirNota, ReemitirNota or EmitirNotaComplementar), or builds it
 * locally with GerarXMLEnvio or GerarXMLEnvioNFCeLayout4 when Config.IsNativo holds or the model
 * requires it. A reply with a PDF counts as success: files, the PDF and an Autorizado status are
 * stored. An empty PDF means rejection: it is stored as Rejeitado, queued as notification 4 and
 * rethrown. A duplicity reply without an access key leads to a query by number and series,
 * repeated while the gateway answers 801. ConsultarEnviarSefazVenda queries first and then
 * branches to voiding, cancellation, re-sending or contingency numbering.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Linq;

namespace jalriren.biz
{
    public partial class NotaFiscal
    {
        /// <summary>
        /// Emite em modo online a nota fiscal com os dados do banco de dados e envia para a SEFAZ
        /// </summary>
        /// <param name="nfnumero">O número da nota fiscal</param>
        /// <param name="serie">A serie da nota fiscal</param>
        public static void EnviarNfeSefaz(string nfnumero, string serie, string filial, string romaneio)
        {
            var propNota = Interface.CreateNotaFiscal();
            // Both branches below fill this tuple with the XML in Item1 and a success flag in
            // Item2; if nothing replaces it, the empty XML and false flag lead straight to the
            // error branch.
            var retorno = new Tuple<string,bool>("",false);
            
            //Verifica se a nota sera emitida pelo protheus ou niativo           
            if (!Config.IsNativo)
            {
                // External emission returns its XML or error text in Item1, and Item1 is appended
                // to the exception thrown in the error branch.
                retorno = propNota.EmitirNota(nfnumero, serie, filial);
            }
            else
            {
                
                var notaTMP = Get(nfnumero, serie);

                // The native path builds the XML from the stored document; a blank result leaves
                // retorno at its false default, so the method ends in the error branch.
                var xmlNF = GerarXMLEnvio(notaTMP, false);

                if (!string.IsNullOrWhiteSpace(xmlNF))
                    retorno = new Tuple<string, bool>(xmlNF, true);
                
            }

            string xml = retorno.Item1;
            bool sucesso = retorno.Item2;
            
            // A fresh entity holding only number and series is what the notification queue and
            // file updates receive; key, protocol, XML and PDF are added from the gateway reply.
            var nota = new entities.NotaFiscal();
            nota.Numero = nfnumero;
            nota.Serie = new SerieNF();
            nota.Serie.Codigo = serie;

            if (sucesso && !string.IsNullOrWhiteSpace(xml))
            {
                var conf = Config.Get(true);
                string chave = conf.Migrate.ChaveCliente;
                // The SendNFe tuple is read as Item1 message, Item2 PDF, Item3 access key, Item4
                // protocol and Item5 returned XML.
                var retCall = NFeMigrate.SendNFe(xml, chave,"",Config.Get(true).Migrate.TipoAmbiente);
                string message = retCall.Item1;
                string pdf = retCall.Item2;
                string strXMLRetorno = retCall.Item5;

                nota.Xml = strXMLRetorno;
                nota.PDFFile = pdf;

                string nchave = retCall.Item3;
                string nprotocolo = retCall.Item4;
                nota.NFE = new entities.NotaFiscal.NFENotaFiscal();
                nota.NFE.Chave = nchave;
                nota.NFE.ProtocoloAutorizacao = nprotocolo;

                // An empty PDF is the only rejection test: the gateway message is stored with
                // status Rejeitado, notification 4 is queued, and the exception carries the same
                // message.
                if (string.IsNullOrWhiteSpace(pdf))
                {
                    UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Rejeitado, nchave, nprotocolo,
                            string.Format("{0}", message), "", default(DateTime?), 1);
                    // A failure while queueing the notification is swallowed, so the exception
                    // raised is still the one carrying the gateway message.
                    try
                    {
                        FilaNotificacaoNotaFiscal.Save(nota, 4, message);
                    }
                    catch (Exception) { }

                    throw new Exception("Não foi possivel enviar a nota fiscal. " + message);
                }
                else
                {
                    //Ira gerar o PDF da Saida 
                    Saida.UpdatePdfSaida(pdf, romaneio, filial);
                    nota.NFE = new entities.NotaFiscal.NFENotaFiscal();
                    nota.NFE.ProtocoloAutorizacao = nprotocolo;
                    nota.NFE.Chave = nchave;
                    // On success the order is: the Saida PDF for the romaneio, then the note
                    // files, then the Autorizado status; this overload never calls
                    // UpdatePdfNotaFiscal.
                    UpdateArquivosNota(nota, filial);
                    UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Autorizado, nchave, nprotocolo, "Autorizado o uso da NF-e", "",nota.Xml,1);
                }
            }
            else
            {
                // Notification 1 marks a failure before any gateway call. The thrown message
                // appends whatever text Item1 held.
                FilaNotificacaoNotaFiscal.Save(nota, 1, "Ocorreu um erro ao emitir a nota fiscal. ");
                throw new Exception("Ocorreu um erro ao emitir a nota fiscal. " + xml);
            }

        }
        /// <summary>
        /// Same flow as the romaneio overload, plus complementary notes, renumbering of PN numbers,
        /// and recovery from a duplicity reply by querying the stored number.
        /// </summary>
        public static void EnviarNfeSefaz(string nfnumero, string serie, string filial)
        {
            var propNota = Interface.CreateNotaFiscal();
            var finalNota = GetFinalidadeNota(nfnumero, serie, filial);
            Tuple<string, bool> retorno = null;
            
            // Finalidade 2 is sent through EmitirNotaComplementar whether or not emission is
            // native.
            if (finalNota == "2")// Complementar
                retorno = propNota.EmitirNotaComplementar(nfnumero, serie, filial);
            else
            {
                //Verifica se a nota sera emitida pelo protheus ou niativo           
                if (!Config.IsNativo)
                {
                    retorno = propNota.EmitirNota(nfnumero, serie, filial);
                }
                else
                {

                    var notaFiscalEmissaoTmp = Get(nfnumero, serie);

                    //METODO REFAZ O NUMERO DE NFE DEPOIS DO CANCELAMENTO PARCIAL SALVAVA ERRADO O NUMERO DA NOTA REFERENCIA NOTA PN//APENAS SE TIVESSE PARCIAL
                    if (notaFiscalEmissaoTmp.Numero.Contains("PN"))
                    {
                        ConvertNotaFiscalEmissaoNFCe(notaFiscalEmissaoTmp.Filial.Codigo, notaFiscalEmissaoTmp.Numero, notaFiscalEmissaoTmp.Serie.Codigo, null);
                        var notaTmpEmissao = Get(notaFiscalEmissaoTmp.ID);
                        notaFiscalEmissaoTmp.Numero = notaTmpEmissao.Numero;
                        notaFiscalEmissaoTmp.Serie = notaTmpEmissao.Serie;
                        nfnumero = notaTmpEmissao.Numero;
                    }


                    var xmlNF = GerarXMLEnvio(notaFiscalEmissaoTmp, true);

                    // The flag is set to true even for a blank XML. The IsNullOrWhiteSpace test
                    // below still sends that case to the error branch.
                    retorno = new Tuple<string, bool>(xmlNF, true);

                }
            }
            string xml = retorno.Item1;
            bool sucesso = retorno.Item2;

            var nota = new entities.NotaFiscal();
            nota.Numero = nfnumero;
            nota.Serie = new SerieNF();
            nota.Serie.Codigo = serie;

            if (sucesso && !string.IsNullOrWhiteSpace(xml))
            {
                var conf = Config.Get(true);
                string chave = conf.Migrate.ChaveCliente;
                var retCall = NFeMigrate.SendNFe(xml, chave,"", conf.Migrate.TipoAmbiente);
                string message = retCall.Item1;
                // Only this exact rejection text gets the tax configuration hint appended; any
                // other wording passes through unchanged.
                if (message == "Rejeição: Total do FCP difere do somatório dos itens")
                    message += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";
                string pdf = retCall.Item2;
                string strXMLRetorno = retCall.Item5;

                nota.NFE = new entities.NotaFiscal.NFENotaFiscal();
                // A duplicity message with no access key in it leads to a lookup: after a
                // one-second pause the stored document is reloaded and a Consulta is built for
                // that single number, with NumeroInicial equal to NumeroFinal.
                if (retCall.Item1.Contains("Duplicidade ") && !retCall.Item1.Contains("Chave de Acesso"))
                {
                    System.Threading.Thread.Sleep(1000);
                    var notaNova = Get(nfnumero, serie);
                    // Model 55 maps to NFe and anything else to NFCe. tpAmb is the integer value
                    // of TipoAmbiente, and the series sent is CodigoSerieSintegra.
                    var stringconsulta = string.Format("<Consulta><ModeloDocumento>{0}</ModeloDocumento>" +
                                                        "<Versao>3.10</Versao><tpAmb>{1}</tpAmb>" +
                                                        "<CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial><NumeroFinal>{4}</NumeroFinal>" +
                                                        "<Serie>{5}</Serie><ChaveAcesso></ChaveAcesso>" +
                                                        "<DataEmissaoInicial></DataEmissaoInicial>" +
                                                        "<DataEmissaoFinal></DataEmissaoFinal></Consulta>", notaNova.NumeroModeloFiscal == "55" ? "NFe" : "NFCe", (int)conf.Migrate.TipoAmbiente,
                                                        notaNova.Filial.CNPJ.Trim(),notaNova.Numero, notaNova.Numero, notaNova.Serie.CodigoSerieSintegra);

                    // Terminal?.Codigo falls back to "000" when the entity has no terminal.
                    var resultado = NFeMigrate.SendConsultaNota(stringconsulta, conf.Migrate.ChaveCliente, nota.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, nota, conf);

                    // While the situation is 801 the query is repeated up to three more times,
                    // waiting 1, 2 and then 3 seconds. That adds at most six seconds, and after
                    // the third retry the last result is used whatever its code.
                    if (resultado.CodigoSituacao == "801")
                    {
                        for (int i = 1; i <= 3; i++)
                        {
                            System.Threading.Thread.Sleep(i * 1000);
                            resultado = NFeMigrate.SendConsultaNota(stringconsulta, conf.Migrate.ChaveCliente, nota.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, nota, conf);
                            if (resultado.CodigoSituacao != "801")
                            {
                                break;
                            }
                        }
                    }

                    nota.PDFFile = resultado.PDFBase64;
                    nota.URLNota = resultado.PDFDownload;
                    pdf = resultado.PDFBase64;
                    nota.NFE.ProtocoloAutorizacao = resultado.Protocolo;
                    // XMLAssinado arrives base64-encoded and is decoded with the system default
                    // encoding; an empty value leaves the XML empty.
                    strXMLRetorno = string.IsNullOrWhiteSpace(resultado.XMLAssinado) ? "" : System.Text.Encoding.Default.GetString(Convert.FromBase64String(resultado.XMLAssinado));

                }
                nota.Xml = strXMLRetorno;
                nota.PDFFile = pdf;

                // The key always comes from SendNFe's Item3, and the protocol taken from the query
                // above is replaced by Item4 at the next assignment to ProtocoloAutorizacao.
                string nchave = retCall.Item3;
                string nprotocolo = retCall.Item4;

                // If the duplicity lookup also returned no PDF, the note is still treated as
                // rejected.
                if (string.IsNullOrWhiteSpace(pdf))
                {
                    UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Rejeitado, nchave, nprotocolo,
                            string.Format("{0}",message), "", default(DateTime?), 1);
                    // Here the queue call is not wrapped, so an exception from it propagates in
                    // place of the gateway message.
                    FilaNotificacaoNotaFiscal.Save(nota, 4, message);
                    throw new Exception("Não foi possivel enviar a nota fiscal. " + message);
                }
                nota.NFE.Chave = nchave;
                nota.NFE.ProtocoloAutorizacao = nprotocolo;


                // Success order: files, then the PDF on the note record, then the Autorizado
                // status with no authorization date.
                UpdateArquivosNota(nota, filial);
                UpdatePdfNotaFiscal(nfnumero, serie, filial, pdf);
                UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Autorizado, nchave, nprotocolo, "Autorizado o uso da NF-e", "", default(DateTime?), 1);
            }
            else
            {
                FilaNotificacaoNotaFiscal.Save(nota, 1, "Ocorreu um erro ao emitir a nota fiscal. ");
                throw new Exception("Ocorreu um erro ao emitir a nota fiscal. " + xml);
            }

        }

        /// <summary>
        /// Next-number allocation for the series is delegated to the Interface implementation, and
        /// its result is returned unchanged.
        /// </summary>
        public static string GetNextNumeroNota(string serie)
        {
            var propNota = Interface.CreateNotaFiscal();
            var nextnota = propNota.GetNextNumeroNota(serie);
            return nextnota;
        }

        /// <summary>
        /// Re-issues a stored document. The Interface call supplies the success flag, but for model
        /// 65 or in native mode the XML actually sent is rebuilt locally. With reenviarNotas false
        /// nothing is sent.
        /// </summary>
        public static void ReenviarNfeSefaz(string nfnumero, string serie, string filial, bool reenviarNotas = true)
        {
            var propNota = Interface.CreateNotaFiscal();
            var finalNota = GetFinalidadeNota(nfnumero, serie, filial);
            Tuple<string, bool> retorno = null;

            if (finalNota == "2")// Complementar
                retorno = propNota.EmitirNotaComplementar(nfnumero, serie, filial);
            else
                retorno = propNota.ReemitirNota(nfnumero, serie, filial);

            string xml = retorno.Item1;
            bool sucesso = retorno.Item2;

            var nf = Get(nfnumero, serie);

            // Model 65 always uses the layout 4 builder, even outside native mode. Other models
            // use GerarXMLEnvio only in native mode and otherwise keep the Interface XML.
            if (nf.NumeroModeloFiscal == "65")
                xml = GerarXMLEnvioNFCeLayout4(nf);
            else
                if (Config.IsNativo)
                xml = GerarXMLEnvio(nf, true);

            // nota is the loaded entity itself, so its number is overwritten and its series
            // replaced by a new SerieNF holding only Codigo. The lookup below therefore uses ?? to
            // fall back to Codigo when CodigoSerieSintegra is null.
            var nota = nf;
            nota.Numero = nfnumero;
            nota.Serie = new SerieNF();
            nota.Serie.Codigo = serie;

            if (sucesso && !string.IsNullOrWhiteSpace(xml) && reenviarNotas)
            {
                var conf = Config.Get(true);
                string chave = conf.Migrate.ChaveCliente;
                var retCall = NFeMigrate.SendNFe(xml, chave,"",conf.Migrate.TipoAmbiente);

                // Item1 holds the gateway message, which feeds the rejection status and the
                // exception text.
                var strCodigoEnvio = retCall.Item1;
                var pdf = retCall.Item2;
                var strXMLRetorno = retCall.Item5;

                if (strCodigoEnvio == "Rejeição: Total do FCP difere do somatório dos itens")
                    strCodigoEnvio += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";




                nota.NFE = new entities.NotaFiscal.NFENotaFiscal();
                // Unlike EnviarNfeSefaz, the duplicity lookup here reuses the entity in memory
                // instead of reloading it, maps 65 to NFCe and anything else to NFe, and also
                // takes the access key from the query.
                if (retCall.Item1.Contains("Duplicidade ") && !retCall.Item1.Contains("Chave de Acesso"))
                {
                    System.Threading.Thread.Sleep(1000);
                    var notaNova = nota;
                    var stringconsulta = string.Format("<Consulta><ModeloDocumento>{0}</ModeloDocumento>" +
                                                        "<Versao>3.10</Versao><tpAmb>{1}</tpAmb>" +
                                                        "<CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial><NumeroFinal>{4}</NumeroFinal>" +
                                                        "<Serie>{5}</Serie><ChaveAcesso></ChaveAcesso>" +
                                                        "<DataEmissaoInicial></DataEmissaoInicial>" +
                                                        "<DataEmissaoFinal></DataEmissaoFinal></Consulta>", notaNova.NumeroModeloFiscal == "65" ? "NFCe" : "NFe", (int)conf.Migrate.TipoAmbiente,
                                                        notaNova.Filial.CNPJ.Trim(),notaNova.Numero, notaNova.Numero, notaNova.Serie.CodigoSerieSintegra ?? notaNova.Serie.Codigo);

                    var resultado = NFeMigrate.SendConsultaNota(stringconsulta, conf.Migrate.ChaveCliente, nota.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, nota, conf);

                    if (resultado.CodigoSituacao == "801")
                    {
                        for (int i = 1; i <= 3; i++)
                        {
                            System.Threading.Thread.Sleep(i * 1000);
                            resultado = NFeMigrate.SendConsultaNota(stringconsulta, conf.Migrate.ChaveCliente, nota.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, nota, conf);
                            if (resultado.CodigoSituacao != "801")
                            {
                                break;
                            }
                        }
                    }

                    // All values come from the query result. Setting NFE.Chave from ChaveAcesso
                    // means nchave below reflects the query, not SendNFe's Item3.
                    nota.PDFFile = resultado.PDFBase64;
                    nota.URLNota = resultado.PDFDownload;
                    nota.NFE.Chave = resultado.ChaveAcesso;
                    pdf = resultado.PDFBase64;
                    nota.NFE.ProtocoloAutorizacao = resultado.Protocolo;
                    nota.Xml = string.IsNullOrWhiteSpace(resultado.XMLAssinado) ? "" : System.Text.Encoding.Default.GetString(Convert.FromBase64String(resultado.XMLAssinado));

                }
                else
                {
                    // Without duplicity, XML, PDF, key and protocol are copied straight from the
                    // SendNFe tuple.
                    nota.Xml = strXMLRetorno;
                    nota.PDFFile = pdf;
                    nota.NFE.Chave = retCall.Item3;
                    nota.NFE.ProtocoloAutorizacao = retCall.Item4;
                }

                
                // Key and protocol are read back from nota.NFE, so both branches feed the same
                // status update.
                var nchave = nota.NFE.Chave;
                var nprotocolo = nota.NFE.ProtocoloAutorizacao;
                if (string.IsNullOrWhiteSpace(pdf))
                {
                    UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Rejeitado, nchave, nprotocolo,
                            string.Format("{0}", strCodigoEnvio), "", default(DateTime?), 1);
                    FilaNotificacaoNotaFiscal.Save(nota, 4, strCodigoEnvio);
                    throw new Exception("Não foi possivel enviar a nota fiscal. " + string.Format("{0}", strCodigoEnvio));
                }
                nota.NFE.Chave = nchave;
                nota.NFE.ProtocoloAutorizacao = nprotocolo;

                UpdateArquivosNota(nota, filial);
                UpdatePdfNotaFiscal(nfnumero, serie, filial, pdf);
                UpdateStatusSEFAZ(nfnumero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Autorizado, nchave, nprotocolo, "Autorizado o uso da NF-e", "", default(DateTime?), 1);
            }
            else if (!sucesso || string.IsNullOrWhiteSpace(xml))
            {
                FilaNotificacaoNotaFiscal.Save(nota, 1, "Ocorreu um erro ao emitir a nota fiscal. ");
                throw new Exception("Ocorreu um erro ao emitir a nota fiscal. " + xml);
            }


        }

        /// <summary>
        /// Queries the gateway for the stored number, then acts on the situation code: 102 records
        /// the number as voided, 101 registers a cancellation, and any other code may lead to a new
        /// send, a contingency renumbering on 108, and saving the outcome.
        /// </summary>
        public static void ConsultarEnviarSefazVenda(string nfnumero, string serie, string filial, bool reenviarNotas = true, int notaimpressa = 1)
        {
            Tuple<string, bool> retorno = null;

            var propNota = Interface.CreateNotaFiscal();
            var conf = Config.Get(true);
            var notafiscal = Get(nfnumero, serie);
            // The filial argument is replaced by the branch Nome from the loaded note, and that
            // name is what the Interface calls and file updates receive.
            filial = notafiscal.Filial.Nome;
            var codigoenvio = string.Empty;
            var msgenvio = string.Empty;
            var codigosit = string.Empty;
            var msgsit = string.Empty;
            var pdfstr = string.Empty;
            var strXMLRetorno = string.Empty;
            var nchave = string.Empty;
            var nprotocolo = string.Empty;
            // res starts empty, so when no query runs its null codes become empty strings below.
            RetornoMigrate res = new RetornoMigrate();

            // Situation codes in this list block a new send unless the send code is 117. An empty
            // code, as when no query ran, is not in the list and so leads to a send.
            string[] NotasNaoTransmitidas = { "100", "101", "102", "108", "109", "135" };
            var statusNotasQueReenvia = new string[] { "101", "102" };

            string message = "";


            // The query runs only when sending is allowed and the number has no PN marker in
            // either case. The series sent is CodigoSerieSintegra when it is set, otherwise
            // Codigo.
            if (reenviarNotas && !notafiscal.Numero.ToLower().Contains("pn"))
            {
                var nota = notafiscal;
                // Every non-digit is removed from the CNPJ on the loaded entity itself, so later
                // uses of nota.Filial.CNPJ see digits only.
                nota.Filial.CNPJ = System.Text.RegularExpressions.Regex.Replace(nota.Filial.CNPJ, "[^\\d]", "");
                var stringconsulta = string.Format("<Consulta><ModeloDocumento>{0}</ModeloDocumento>" +
                                                    "<Versao>4.00</Versao><tpAmb>{1}</tpAmb>" +
                                                    "<CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial><NumeroFinal>{4}</NumeroFinal>" +
                                                    "<Serie>{5}</Serie><ChaveAcesso></ChaveAcesso>" +
                                                    "<DataEmissaoInicial></DataEmissaoInicial>" +
                                                    "<DataEmissaoFinal></DataEmissaoFinal></Consulta>", nota.NumeroModeloFiscal == "65" ? "NFCe" : "NFe", (int)conf.Migrate.TipoAmbiente,
                                                    nota.Filial.CNPJ.Trim(), nota.Numero, nota.Numero,
                                                    (string.IsNullOrEmpty(nota.Serie.CodigoSerieSintegra) ? nota.Serie.Codigo : nota.Serie.CodigoSerieSintegra));


                res = NFeMigrate.SendConsultaNota(stringconsulta, conf.Migrate.ChaveCliente, notafiscal.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, notafiscal, conf);
            }


            codigoenvio = res.CodigoEnvio ?? string.Empty;
            codigosit = res.CodigoSituacao ?? string.Empty;
            // Situation 102 records the number as voided with the XML the query sent and sets
            // status Inutilizado; nchave and nprotocolo are still empty strings at this point.
            if (codigosit == "102")
            {
                SaveInutilizacao(notafiscal, "Nota inutilizada por conta de ter sido substituida por nota em contingencia", res.XMLEnviado, "");
                UpdateStatusSEFAZ(notafiscal.Numero, serie, TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Inutilizado, nchave, nprotocolo, "Nota Inutilizada", "", notafiscal.DataAutorizacao, 1);
            }
            else if (codigosit == "101")
            {
                // Situation 101 registers a cancellation using the signed XML with single quotes
                // doubled, plus the query's key and protocol.
                Cancel(notafiscal.Numero, serie, res.XMLAssinado.Replace("'", "''"), res.ChaveAcesso, "", res.Protocolo);
            }
            else
            {
                var xml = string.Empty;
                // When neither condition holds, res keeps the query result and goes unchanged into
                // the save logic below.
                if (codigoenvio.Equals("117") || !NotasNaoTransmitidas.Contains(codigosit))
                {
                    var emitir = false;
                    // Model 65 with sending enabled and SAT not prioritized takes the NFC-e layout
                    // 4 path. In native mode the document is first converted and reloaded by ID,
                    // because its number and series may change.
                    if (notafiscal.NumeroModeloFiscal == "65" & reenviarNotas == true && !conf.PrioridadeSAT)
                    {
                        try
                        {
                            if (conf.IsNativo)
                            {
                                ConvertNotaFiscalEmissaoNFCe(notafiscal.Filial.Codigo, notafiscal.Numero, notafiscal.Serie.Codigo, null);
                                var notaTmpEmissao = Get(notafiscal.ID);
                                notafiscal.Numero = notaTmpEmissao.Numero;
                                notafiscal.Serie = notaTmpEmissao.Serie;
                            }
                            // The return value of ReemitirNota is not read on this path. The
                            // document is reloaded by its possibly new number, and the XML is
                            // built locally.
                            propNota.ReemitirNota(notafiscal.Numero, notafiscal.Serie.Codigo, filial);
                            notafiscal = Get(notafiscal.Numero, notafiscal.Serie.Codigo);
                            xml = GerarXMLEnvioNFCeLayout4(notafiscal);
                            emitir = true;
                        }
                        catch (Exception e)
                        {
                            // Any failure puts the exception text in xml and clears emitir, so
                            // nothing is sent and the save logic works on the query result.
                            xml = e.Message;
                            emitir = false;
                        }

                    }
                    else
                    {
                        // Other models, SAT priority, or sending disabled follow the Interface
                        // path, using the original nfnumero and serie and the branch name as
                        // filial.
                        var finalNota = GetFinalidadeNota(nfnumero, serie, filial);

                        if (finalNota == "2")
                            retorno = propNota.EmitirNotaComplementar(nfnumero, serie, filial);
                        else
                            retorno = propNota.ReemitirNota(nfnumero, serie, filial);

                        // In native mode the XML is rebuilt from a reload. Otherwise a model 65
                        // document keeps xml empty, so nothing is sent on this path.
                        if (conf.IsNativo)
                        {
                            notafiscal = Get(nfnumero, serie);
                            xml = GerarXMLEnvio(notafiscal, true);
                        }
                        else
                        {
                            if (notafiscal.NumeroModeloFiscal != "65")
                                xml = retorno.Item1;
                        }

                        // The send decision uses the Interface flag even when the XML was built
                        // locally.
                        emitir = retorno.Item2;
                    }

                    // SendNFCe is used for both models. res is replaced only when a send actually
                    // happens.
                    if ((emitir && !string.IsNullOrWhiteSpace(xml)) & reenviarNotas == true)
                        res = NFeMigrate.SendNFCe(xml, conf.Migrate.ChaveCliente, notafiscal.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente);
                }

                // When no send took place, these locals come from the query result.
                codigoenvio = res.CodigoEnvio;
                msgenvio = res.MensagemEnvio;
                codigosit = res.CodigoSituacao;
                msgsit = res.MensagemSituacao;
                pdfstr = res.PDFBase64;
                strXMLRetorno = res.XMLAssinado;
                nchave = res.ChaveAcesso;
                nprotocolo = res.Protocolo;

                //Ira consultar a nota no caso de a transmissao ocorrer com erro no momento da transmissao
                if (res.CodigoSituacao == "204" || res.CodigoSituacao == "105")
                {
                    // Situation 204 or 105 triggers a new query for the same number. Here the CNPJ
                    // is stripped only of dots, slashes and dashes, and 55 maps to NFe while
                    // anything else maps to NFCe.
                    var stringconsulta = string.Format("<Consulta><ModeloDocumento>{0}</ModeloDocumento>" +
                                                        "<Versao>3.10</Versao><tpAmb>{1}</tpAmb>" +
                                                        "<CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial><NumeroFinal>{4}</NumeroFinal>" +
                                                        "<Serie>{5}</Serie><ChaveAcesso></ChaveAcesso>" +
                                                        "<DataEmissaoInicial></DataEmissaoInicial>" +
                                                        "<DataEmissaoFinal></DataEmissaoFinal></Consulta>", notafiscal.NumeroModeloFiscal == "55" ? "NFe" : "NFCe", (int)conf.Migrate.TipoAmbiente,
                                                        notafiscal.Filial.CNPJ.Trim().Replace(".", "").Replace("/", "").Replace("-", ""), notafiscal.Numero, notafiscal.Numero, 
                                                        (string.IsNullOrEmpty(notafiscal.Serie.CodigoSerieSintegra) ? notafiscal.Serie.Codigo : notafiscal.Serie.CodigoSerieSintegra));

                    res = NFeMigrate.SendConsultaNota(stringconsulta, conf.Migrate.ChaveCliente, notafiscal.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, notafiscal, conf);

                    // Key and protocol fall back to empty strings when the query returns null.
                    nchave = res.ChaveAcesso ?? string.Empty;
                    nprotocolo = res.Protocolo ?? string.Empty;
                    strXMLRetorno = res.XMLAssinado;
                    pdfstr = res.PDFBase64;
                    codigoenvio = res.CodigoEnvio;
                    msgenvio = res.MensagemEnvio;
                    codigosit = res.CodigoSituacao;
                    msgenvio = res.MensagemSituacao;


                }

                // The message shows the send code and text, unless the send code is 100; then it
                // shows the situation code and text instead.
                if (codigoenvio != "100")
                    message = string.Format("{0} - {1}", codigoenvio, msgenvio);
                else
                    message = string.Format("{0} - {1}", codigosit, msgsit);

                if (message.Contains("Rejeição: Total do FCP difere do somatório dos itens"))
                    message += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";

                //Cria a nota em contingencia caso receba 108 do web service
                if ((codigosit == "108" || res.CodigoEnvio == "108") && conf.Migrate.SAT.Ativo == false)
                {
                    var novoNumeroNota = CreateNotaFiscalContingencia(notafiscal.Filial.Codigo, notafiscal.Numero, notafiscal.Serie.Codigo, "", "");
                    var xmlContingencia = GerarXMLEnvioNFCeLayout4(notafiscal);

                    // The old number is matched as an integer, so a stored "00012" matches
                    // <nNF>12</nNF>. Numero must parse as an int, and the new number is trimmed
                    // before insertion.
                    xmlContingencia = xmlContingencia.Replace(string.Format("<nNF>{0}</nNF>", int.Parse(notafiscal.Numero)), "<nNF>" + novoNumeroNota.Trim() + "</nNF>");

                    // The replaced number is kept in NumeroDescarte and sent with the note. From
                    // here on all updates target the new number.
                    notafiscal.NumeroDescarte = notafiscal.Numero;
                    notafiscal.Numero = novoNumeroNota;

                    res = NFeMigrate.SendNFCeComDescarte(xmlContingencia, conf.Migrate.ChaveCliente, notafiscal.Terminal?.Codigo ?? "000", conf.Migrate.TipoAmbiente, notafiscal);

                    nchave = res.ChaveAcesso ?? string.Empty;
                    nprotocolo = res.Protocolo ?? string.Empty;
                    // The signed XML is decoded from base64 as UTF-8; an empty value gives an
                    // empty string.
                    strXMLRetorno = string.IsNullOrWhiteSpace(res.XMLAssinado) ? "" : System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(res.XMLAssinado));
                    codigoenvio = res.CodigoEnvio;

                    msgenvio = res.MensagemEnvio;
                    codigosit = res.CodigoSituacao;
                    msgenvio = res.MensagemSituacao;

                }
                // With reenviarNotas false nothing is saved, whatever the result.
                if (reenviarNotas == true)
                {
                    // Situation 100, or 109 in either code, counts as success. A 109 clears the
                    // contingency justification and date and is saved as ContingenciaOffline with
                    // status Contingencia; a 100 is saved as Normal and Autorizado.
                    if (res.CodigoSituacao == "100" ||
                        res.CodigoEnvio == "109"
                        || res.CodigoSituacao == "109")
                    {

                        if (res.CodigoSituacao == "109" || res.CodigoEnvio == "109")
                        {
                            notafiscal.NFE.JustificativaContingencia = null;
                            notafiscal.NFE.DataContingencia = null;

                        }
                        // A non-empty returned XML is base64-decoded with the system default
                        // encoding. The PDF is overwritten only when one came back.
                        if (!string.IsNullOrWhiteSpace(strXMLRetorno))
                            notafiscal.Xml = string.IsNullOrWhiteSpace(strXMLRetorno) ? "" : System.Text.Encoding.Default.GetString(Convert.FromBase64String(strXMLRetorno));
                        if (!string.IsNullOrWhiteSpace(pdfstr))
                            notafiscal.PDFFile = pdfstr;
                        notafiscal.NFE.Chave = res.ChaveAcesso;

                        // The authorization date is read from ide/dhEmi after removing the default
                        // NF-e namespace, because unprefixed XPath steps match nothing inside a
                        // default namespace. With no XML, the current time is used.
                        var xmlDoc = new System.Xml.XmlDocument();
                        if (!string.IsNullOrWhiteSpace(notafiscal.Xml))
                        {
                            xmlDoc.LoadXml(notafiscal.Xml.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                            notafiscal.DataAutorizacao = xmlDoc.SelectNodes("//NFe//infNFe//ide//dhEmi").Item(0).InnerText.ToDateTime();
                        }
                        else
                            notafiscal.DataAutorizacao = DateTime.Now;


                        notafiscal.NFE.Chave = nchave;
                        notafiscal.NFE.ProtocoloAutorizacao = nprotocolo;
                        notafiscal.URLNota = res.QRCode;
                        // The protocol is assigned twice, and res.Protocolo is the value that
                        // remains on the entity. The QR code becomes URLNota.
                        notafiscal.NFE.ProtocoloAutorizacao = res.Protocolo;

                        UpdateArquivosNota(notafiscal, filial);
                        UpdatePdfNotaFiscal(notafiscal.Numero, serie, filial, pdfstr);
                        // The status text starts with the current time, and for an authorized
                        // model 65 note it ends with "100: Autorizado o uso 65".
                        UpdateStatusSEFAZ(notafiscal.Numero, notafiscal.Serie?.Codigo, (res.CodigoSituacao == "109" || res.CodigoEnvio == "109") ? TipoEmissaoNFENotaFiscal.ContingenciaOffline : TipoEmissaoNFENotaFiscal.Normal, (res.CodigoSituacao == "109" || res.CodigoEnvio == "109") ? StatusNFE.Contingencia : StatusNFE.Autorizado, nchave, nprotocolo,
                            string.Format("{0}| {1} ", DateTime.Now, (res.CodigoSituacao == "109" || res.CodigoEnvio == "109") ? "Nota emitida em contingencia, necessario reenviar posteriormente" : "100: Autorizado o uso " + notafiscal.NumeroModeloFiscal), res.QRCode, notafiscal.Xml,1);
                        // After a success or contingency save, the reprint status for this number,
                        // series and branch is set with an empty value.
                        SetStatusReimpressao(notafiscal.Numero, notafiscal.Serie?.Codigo, notafiscal.Filial?.Codigo,"");
                    }
                    else
                    {
                        // For any other outcome, a returned PDF still counts as authorization and
                        // an empty one as rejection.
                        if (!string.IsNullOrWhiteSpace(strXMLRetorno))
                            notafiscal.Xml = string.IsNullOrWhiteSpace(strXMLRetorno) ? "" : System.Text.Encoding.Default.GetString(Convert.FromBase64String(strXMLRetorno));
                        notafiscal.PDFFile = pdfstr;
                        notafiscal.NFE.Chave = res.ChaveAcesso;
                        notafiscal.NFE.ProtocoloAutorizacao = res.Protocolo;

                        if (string.IsNullOrWhiteSpace(pdfstr))
                        {
                            // A rejection with situation 105 or 108 is tagged ContingenciaFS,
                            // otherwise Normal. Notification 4 is queued and the composed message
                            // is thrown.
                            UpdateStatusSEFAZ(notafiscal.Numero, serie, (res.CodigoSituacao == "105" || res.CodigoSituacao == "108") ? TipoEmissaoNFENotaFiscal.ContingenciaFS :
                                TipoEmissaoNFENotaFiscal.Normal, StatusNFE.Rejeitado, nchave, nprotocolo,
                                string.Format("{0}", message), "", default(DateTime?), 1);
                            FilaNotificacaoNotaFiscal.Save(notafiscal, 4, message);
                            throw new Exception("Não foi possivel enviar a nota fiscal. " + string.Format("{0}", message));
                        }
                        else
                        {
                            var xmlDoc = new System.Xml.XmlDocument();
                            // notafiscal.Xml must be set here, because LoadXml runs without the
                            // emptiness check used in the success branch.
                            xmlDoc.LoadXml(notafiscal.Xml.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                            notafiscal.NFE.Chave = nchave;
                            notafiscal.NFE.ProtocoloAutorizacao = nprotocolo;
                            notafiscal.DataAutorizacao = xmlDoc.SelectNodes("//NFe//infNFe//ide//dhEmi").Item(0).InnerText.ToDateTime();
                            notafiscal.URLNota = res.QRCode;
                            UpdateArquivosNota(notafiscal, filial);
                            UpdatePdfNotaFiscal(notafiscal.Numero, serie, filial, pdfstr);
                            // This status uses the note's own TipoEmissao and passes notaimpressa;
                            // every other call in these methods passes 1 there.
                            UpdateStatusSEFAZ(notafiscal.Numero, serie, notafiscal.NFE.TipoEmissao, StatusNFE.Autorizado, nchave, nprotocolo, "Autorizado o uso da NF-e", notafiscal.URLNota, notafiscal.DataAutorizacao, notaimpressa);

                        }
                    }

                }

            }

        }
    }
}
