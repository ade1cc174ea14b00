/*
 * Sends fiscal document XML to a remote reception or query web service and turns the replies into
 * return objects, tuples or strings. The XML is either passed in by the caller (issue,
 * cancellation, correction, CF-e storage) or built here from a NotaFiscal and the configuration
 * (number voiding, status query, substitution parameters). Each request gets the same envelope: a
 * header with EmpPK, the point-of-sale code in EmpCO and a signature in EmpCK from GeraHashMD5,
 * one data item holding the trimmed document, and an empty information text. The environment
 * argument picks the production or homologation endpoint. Reply handling appends the trimmed
 * Documento of every returned message into one XML string and reads the first match of tags such
 * as SitCodigo or DocProtocolo by XPath. The cancellation path can call SendConsultaNota to look
 * up a note's status.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using jalriren.biz.InvoicyRecepcao;
using jalriren.entities;
using Config = jalriren.entities.Config;

namespace jalriren.biz
{
    /// <summary>
    /// Stateless static gateway; the methods do not call each other except through GeraHashMD5, the
    /// SendNFCe overload, and the cancellation path's call to SendConsultaNota.
    /// </summary>
    public class NFeMigrate
    {


        /// <summary>
        /// Sends a cancellation XML and returns its result; if the reply's situation code is 105,
        /// it looks the note up in the database and asks the query service for its current status,
        /// using that answer when the query reports 101.
        /// </summary>
        public static RetornoCancelamentoMigrate SendCancelamentoNFCe(string xmlCancelamento, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente)
        {

            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            // GeraHashMD5 trims the document itself, so the signature matches the trimmed
            // Documento set below; the key is passed untrimmed here, so surrounding whitespace in
            // it changes the hash.
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlCancelamento, chaveComunicacao);




            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlCancelamento.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            // The envelope always carries exactly one data item, so the service processes one
            // document per call.
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";

            envio.Informacoes = informacoes;


            var pdo = new recepcao();

            // Only MigrateTipoAmbiente.Producao selects the production endpoint; any other enum
            // value goes to homologation.
            pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx";

            var retorno = pdo.Execute(envio);

            string respostaTotalXML = "";
            RetornoCancelamentoMigrate saida = new RetornoCancelamentoMigrate();

            saida.XMLEnviado = xmlCancelamento;

            // CodigoEnvio and MensagemEnvio are overwritten on each pass, so with several messages
            // the last one wins, while the documents of all messages are appended into one string.
            foreach (var mensagem in retorno.Mensagem)
            {
                saida.CodigoEnvio = Convert.ToString(mensagem.Codigo);
                saida.MensagemEnvio = mensagem.Descricao.Trim();
                // Documentos?.Count() is null when Documentos is null, and null > 0 is false, so
                // messages without documents add nothing.
                if (mensagem != null && mensagem.Documentos?.Count() > 0)
                {
                    foreach (var itemXML in mensagem.Documentos)
                    {
                        respostaTotalXML += itemXML.Documento.Trim();
                    }
                }
            }

            // On an empty reply only XMLEnviado and the envio code and message are filled; the
            // situation and document fields stay null.
            if (!string.IsNullOrWhiteSpace(respostaTotalXML))
            {
                XmlDocument xmlResposta = new XmlDocument();
                // LoadXml needs a single root element, so the appended documents must form one
                // well-formed XML document or this throws.
                xmlResposta.LoadXml(respostaTotalXML);
                // SelectNodes with "//" searches the whole tree and Item(0) returns null when
                // nothing matches, so a missing tag leaves the field null instead of throwing.
                saida.CodigoSituacao = xmlResposta.SelectNodes("//SitCodigo")?.Item(0)?.InnerText;
                saida.MensagemSituacao = xmlResposta.SelectNodes("//SitDescricao")?.Item(0)?.InnerText;
                // Protocol, model, number and series are copied only for code 101; other codes
                // return just the situation code and text.
                if (saida.CodigoSituacao == "101")
                {
                    saida.Protocolo = xmlResposta.SelectNodes("//DocProtocolo")?.Item(0)?.InnerText;
                    saida.Modelo = xmlResposta.SelectNodes("//DocModelo")?.Item(0)?.InnerText;
                    saida.Numero = xmlResposta.SelectNodes("//DocNumero")?.Item(0)?.InnerText;
                    saida.Serie = xmlResposta.SelectNodes("//DocSerie")?.Item(0)?.InnerText;

                }
                if (saida.CodigoSituacao == "105")
                {
                    XmlDocument xmlEnvio = new XmlDocument();
                    xmlEnvio.LoadXml(xmlCancelamento);
                    // Number and series are read from the cancellation XML that was sent, not from
                    // the reply, and are used to find the local note.
                    string numeroNota = xmlEnvio.SelectNodes("//NtfNumero")?.Item(0)?.InnerText;
                    string serieNota = xmlEnvio.SelectNodes("//NtfSerie")?.Item(0)?.InnerText;
                    
                    var Configuracao = Config.Get(true);
                    entities.NotaFiscal notaFiscal = NotaFiscal.Get(numeroNota, serieNota);
                    // With no matching note, the reception result with code 105 is returned
                    // unchanged.
                    if (notaFiscal == null)
                        return saida;
                    // The query asks for a one-note range: for note number 123 both NumeroInicial
                    // and NumeroFinal are 123. The model is NFCe when NumeroModeloFiscal is "65"
                    // and NFe otherwise. tpAmb is the numeric value of the configured environment,
                    // and the series is CodigoSerieSintegra unless that is empty, in which case
                    // Serie.Codigo is used.
                    string xmlConfig = string.Format("<Consulta><ModeloDocumento>{0}</ModeloDocumento><Versao>4.00</Versao><tpAmb>{1}</tpAmb><CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial>" +
               "<NumeroFinal>{4}</NumeroFinal><Serie>{5}</Serie><ChaveAcesso></ChaveAcesso><DataEmissaoInicial></DataEmissaoInicial><DataEmissaoFinal></DataEmissaoFinal></Consulta>",
                notaFiscal.NumeroModeloFiscal == "65" ? "NFCe" : "NFe"
                , (int)Configuracao.Migrate.TipoAmbiente
                , notaFiscal.Filial.CNPJ.Trim()
                , notaFiscal.Numero,
                notaFiscal.Numero
                , string.IsNullOrEmpty(notaFiscal.Serie.CodigoSerieSintegra)  ? notaFiscal.Serie.Codigo : notaFiscal.Serie.CodigoSerieSintegra );
                    // The query uses the configured client key and environment, not this method's
                    // arguments, and falls back to point-of-sale "000" when the note has no
                    // terminal.
                    RetornoMigrate retornoM = SendConsultaNota(xmlConfig, Configuracao.Migrate.ChaveCliente, notaFiscal.Terminal?.Codigo ?? "000", Configuracao.Migrate.TipoAmbiente, notaFiscal, Configuracao);
                    // Only a 101 answer from the query replaces situation and protocol. Model,
                    // number and series still come from the reception reply and may be null there.
                    if (retornoM.CodigoSituacao == "101")
                    {
                        saida.CodigoSituacao = retornoM.CodigoSituacao;
                        saida.MensagemSituacao = retornoM.MensagemSituacao;
                        saida.Protocolo = retornoM.Protocolo;
                        saida.Modelo = xmlResposta.SelectNodes("//DocModelo")?.Item(0)?.InnerText;
                        saida.Numero = xmlResposta.SelectNodes("//DocNumero")?.Item(0)?.InnerText;
                        saida.Serie = xmlResposta.SelectNodes("//DocSerie")?.Item(0)?.InnerText;
                    }
                }
            }
            return saida;
        }
        /// <summary>
        /// Envio da NFC-e com o código IBGE da UF do emitente; a InvoiCy lê a UF do próprio XML
        /// (cUF), então o envio é o mesmo de SendNFCe.
        /// </summary>
        public static RetornoMigrate SendNFCe(int uf, string xmlVenda, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente)
        {
            return SendNFCe(xmlVenda, chaveComunicacao, pdv, TipoAmbiente);
        }

        /// <summary>
        /// Envia à InvoiCy o XML de um CF-e (venda ou cancelamento) já autorizado pelo SAT, para
        /// guarda. Retorna "código - descrição" da primeira mensagem ("100 - ..." quando aceito).
        /// </summary>
        /// <param name="cnpj">CNPJ do emitente (o XML do CF-e já o traz).</param>
        public static string SendXMLCFE(string xmlCFe, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente, string cnpj)
        {
            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            // The key is trimmed before hashing here; the cnpj argument is not used because the
            // CF-e XML already carries it.
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlCFe, chaveComunicacao.Trim());

            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlCFe.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";
            envio.Informacoes = informacoes;

            var pdo = new recepcao();
            pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx";

            var retorno = pdo.Execute(envio);

            // A null or empty message list yields an empty string; for Codigo 100 and Descricao "
            // Ok " the result is "100 - Ok".
            var mensagem = retorno.Mensagem?.FirstOrDefault();
            if (mensagem == null) return string.Empty;
            return mensagem.Codigo.ToString() + " - " + mensagem.Descricao?.Trim();
        }

        /// <summary>
        /// Sends an NFC-e sale XML. When the reply's situation code is 100, it fills the document
        /// data and extracts the QR code from the decoded signed XML.
        /// </summary>
        public static RetornoMigrate SendNFCe(string xmlVenda, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente)
        {

            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            // Both the key and the document are trimmed before hashing, matching the trimmed
            // Documento sent.
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlVenda, chaveComunicacao.Trim());

            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlVenda.Trim();
            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";
            envio.Informacoes = informacoes;

            var pdo = new recepcao();

            pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx";

            var retorno = pdo.Execute(envio);

            string respostaTotalXML = string.Empty;
            RetornoMigrate saida = new RetornoMigrate();
            saida.XMLEnviado = xmlVenda;
            // The last message sets CodigoEnvio and MensagemEnvio; documents from all messages are
            // appended for parsing below.
            foreach (var mensagem in retorno.Mensagem)
            {
                saida.CodigoEnvio = Convert.ToString(mensagem.Codigo);
                saida.MensagemEnvio = mensagem.Descricao.Trim();
                if (mensagem != null && mensagem.Documentos?.Count() > 0)
                {
                    foreach (var itemXML in mensagem.Documentos)
                    {
                        respostaTotalXML += itemXML.Documento.Trim();
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(respostaTotalXML))
            {
                XmlDocument xmlResposta = new XmlDocument();
                xmlResposta.LoadXml(respostaTotalXML);
                saida.CodigoSituacao = xmlResposta.SelectNodes("//SitCodigo")?.Item(0)?.InnerText;
                saida.MensagemSituacao = xmlResposta.SelectNodes("//SitDescricao")?.Item(0)?.InnerText;
                // Document fields are read only for code 100; any other code returns just the
                // situation code and text.
                if (saida.CodigoSituacao == "100")
                {
                    saida.PDFBase64 = xmlResposta.SelectNodes("//DocPDFBase64")?.Item(0)?.InnerText;
                    saida.PDFDownload = xmlResposta.SelectNodes("//DocPDFDownload")?.Item(0)?.InnerText;
                    saida.ChaveAcesso = xmlResposta.SelectNodes("//DocChaAcesso")?.Item(0)?.InnerText;
                    saida.Protocolo = xmlResposta.SelectNodes("//DocProtocolo")?.Item(0)?.InnerText;
                    saida.Modelo = xmlResposta.SelectNodes("//DocModelo")?.Item(0)?.InnerText;
                    saida.Numero = xmlResposta.SelectNodes("//DocNumero")?.Item(0)?.InnerText;
                    saida.Serie = xmlResposta.SelectNodes("//DocSerie")?.Item(0)?.InnerText;
                    string xmlBase64 = xmlResposta.SelectNodes("//DocXMLBase64")?.Item(0)?.InnerText;
                    if (!string.IsNullOrWhiteSpace(xmlBase64))
                    {
                        // XMLAssinado keeps the Base64 text as received; only the local copy below
                        // is decoded.
                        saida.XMLAssinado = xmlBase64;
                        // Encoding.Default is the platform's default encoding (the system ANSI
                        // code page on .NET Framework, UTF-8 on .NET Core), so the decoded text
                        // depends on where the code runs.
                        string xmlContas = Encoding.Default.GetString(Convert.FromBase64String(xmlBase64));
                        XmlDocument xmlRespostaConsulta = new XmlDocument();
                        // The default namespace declaration is removed as plain text so that
                        // "//qrCode" matches without an XmlNamespaceManager; the text must match
                        // the attribute exactly, with double quotes.
                        xmlRespostaConsulta.LoadXml(xmlContas.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                        saida.QRCode = xmlRespostaConsulta.SelectNodes("//qrCode")?.Item(0)?.InnerText;
                    }
                }
            }


            return saida;
        }

        /// <summary>
        /// Sends an NF-e sale XML and returns a tuple of (status text, PDF Base64, access key,
        /// protocol, decoded signed XML), throwing when the reply carries no document.
        /// </summary>
        public static Tuple<string, string, string, string, string> SendNFe(string xmlVenda, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente)
        {

            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlVenda, chaveComunicacao);

           

            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlVenda.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";
            envio.Informacoes = informacoes;

            var pdo = new recepcao();

            pdo.Url = pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx"; ;

            var retorno = pdo.Execute(envio);

            string respostaTotalXML = string.Empty;
            string respostaTotalStr = "";
             foreach (var mensagem in retorno.Mensagem)
            {
                // Status text is built from every message with no separator, so messages (100,
                // "Ok") and (200, "X") give "100 - Ok200 - X".
                respostaTotalStr += mensagem.Codigo.ToString() + " - " + mensagem.Descricao;
                if (mensagem.Documentos != null)
                {
                    foreach (var itemXML in mensagem.Documentos)
                    {
                        respostaTotalXML += itemXML.Documento.Trim();
                    }
                }
            }

            // The exception message includes the collected status text, so the caller sees the
            // service's codes when no document came back.
            if (string.IsNullOrWhiteSpace(respostaTotalXML)) throw new Exception("Erro ao enviar sefaz! " + respostaTotalStr);

            XmlDocument xmlResposta = new System.Xml.XmlDocument();
            xmlResposta.LoadXml(respostaTotalXML);
            // These reads have no null-conditional, so each of these tags must be present in the
            // reply.
            string pdf = xmlResposta.SelectNodes("//DocPDFBase64").Item(0).InnerText;
            string chave = xmlResposta.SelectNodes("//DocChaAcesso").Item(0).InnerText;
            string protocolo = xmlResposta.SelectNodes("//DocProtocolo").Item(0).InnerText;
            string xmlDocBase64 = xmlResposta.SelectNodes("//DocXMLBase64").Item(0).InnerText;
            string xmlBase64 = xmlResposta.SelectNodes("//DocXMLBase64")?.Item(0)?.InnerText;
            string xmlConteudo = "";

            if (!string.IsNullOrWhiteSpace(xmlBase64))
            {
                // Decoded with Encoding.Default, so the result depends on the platform's default
                // encoding; with no DocXMLBase64 the last tuple item stays empty.
                xmlConteudo = Encoding.Default.GetString(Convert.FromBase64String(xmlBase64));
            }

            // An empty PDF replaces the status text with SitDescricao, which then carries the
            // service's explanation.
            if (string.IsNullOrWhiteSpace(pdf))
            {
                respostaTotalStr = xmlResposta.SelectNodes("//SitDescricao").Item(0).InnerText;
            }

            return Tuple.Create<string, string, string, string, string>(respostaTotalStr, pdf, chave, protocolo, xmlConteudo);
        }

        /// <summary>
        /// Builds and sends a number-voiding request for a single note number and returns (message,
        /// decoded voiding XML, protocol), or an error text with empty second and third items.
        /// </summary>
        public static Tuple<string, string, string> InutilizarNota(string chaveComunicacao, entities.NotaFiscal Nota, string motivo, string pdv)
        {

            // The environment comes from the configuration, not from an argument, and is sent both
            // as tpAmb and used for the endpoint choice.
            var tipoAmbiente = (int)Config.Get().Migrate.TipoAmbiente;

            // Numbers containing "PN" are answered locally with a fixed text in all three items,
            // and nothing is sent.
            if (Nota.Numero.Contains("PN")) return new Tuple<string, string, string>("Inutlizacao de pre nota", "Inutlizacao de pre nota", "Inutlizacao de pre nota");

            // The CNPJ is the configured branch's, not the note's own branch; the series is
            // CodigoSerieSintegra unless it is blank, in which case Serie.Codigo is used.
            var TXTCNPJ = Config.Get().Migrate.Filial.CNPJ;
            var TXTSERIE = string.IsNullOrWhiteSpace(Nota.Serie.CodigoSerieSintegra) ? Nota.Serie.Codigo : Nota.Serie.CodigoSerieSintegra;

            // For note 45, series 1 and model 65 this gives NFCe, NumeroInicial 45 and NumeroFinal
            // 45, so exactly one number is voided. The justification is inserted without XML
            // escaping.
            var xmlVenda = "<Inutilizacao><ModeloDocumento>" + (Nota.Serie.Especie.NumeroModeloFiscal == "65" ? "NFCe" : "NFe") + "</ModeloDocumento><Versao>4.00</Versao>" +
         "<CnpjEmissor>" + TXTCNPJ + "</CnpjEmissor><tpAmb>" + tipoAmbiente.ToString() + "</tpAmb><NumeroInicial>" + Nota.Numero.Trim() + "</NumeroInicial><NumeroFinal>" + Nota.Numero.Trim() + "</NumeroFinal><Serie>" + TXTSERIE.Trim() + "</Serie><Justificativa>"
         + motivo.Trim() + "</Justificativa></Inutilizacao>";

            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlVenda, chaveComunicacao);

            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlVenda.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";

            envio.Informacoes = informacoes;

            var pdo = new recepcao();
            // Here the environment is compared as an integer, so 1 selects production and any
            // other value selects homologation.
            pdo.Url = tipoAmbiente == 1 ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx";
            var retorno = pdo.Execute(envio);

            string respostaTotalXML = string.Empty;

            foreach (var mensagem in retorno.Mensagem)
            {

                // The first message whose code is not 100 ends the method, returning its
                // description.
                if (mensagem.Codigo != 100) return new Tuple<string, string, string>(mensagem.Descricao, "", "");

                // The loop body returns on its first pass, so only the first document of the first
                // accepted message is parsed.
                foreach (var itemXML in mensagem.Documentos)
                {

                    try
                    {
                        respostaTotalXML += itemXML.Documento.Trim();

                        XmlDocument xmlResposta = new System.Xml.XmlDocument();
                        xmlResposta.LoadXml(respostaTotalXML);
                        string protocolo = xmlResposta.SelectNodes("//DocProtocolo")?.Item(0)?.InnerText;
                        string xmlBase64 = xmlResposta.SelectNodes("//DocXMLBase64")?.Item(0)?.InnerText;

                        // A reply without DocXMLBase64 is reported as an error together with its
                        // SitDescricao.
                        if (string.IsNullOrWhiteSpace(xmlBase64))
                        {
                            string retornoErro = xmlResposta.SelectNodes("//SitDescricao")?.Item(0)?.InnerText;
                            return new Tuple<string, string, string>("Erro no xml de retorno: " + retornoErro, "", "");
                        }

                        string xmlInutlizacao = string.Empty;

                        if (!string.IsNullOrWhiteSpace(xmlBase64))
                        {
                            xmlInutlizacao = Encoding.Default.GetString(Convert.FromBase64String(xmlBase64));
                        }
                        // Returns the message description, the decoded voiding XML and the
                        // protocol, which may be null if the tag is absent.
                        return new Tuple<string, string, string>(mensagem.Descricao, xmlInutlizacao.ToString(), protocolo);
                    }
                    catch (Exception ex)
                    {
                        // Parse and Base64 errors are turned into an error tuple instead of being
                        // thrown to the caller.
                        return new Tuple<string, string, string>("Erro no xml de retorno: " + ex.Message, "", "");
                    }

                }
            }

            // Reached when there are no messages or every accepted message has no documents.
            return new Tuple<string, string, string>("Nenhum Documento Encontrado!", "", "");
        }

        public static Tuple<string, string> GetAllNFe(string chaveComunicacao, string pdv, DateTime inicio, DateTime fim)
        {
            string TXTCNPJ = "00000000000000";
            string TXTSERIE = "55";
            string DTInicial = inicio.ToString("yyyy-MM-ddT00:00:01");
            string DTFinal =fim.ToString("yyyy-MM-ddT00:00:01");
            var xmlVenda = string.Format("<Consulta><ModeloDocumento>NFe</ModeloDocumento><Versao>3.10</Versao><tpAmb>2</tpAmb><CnpjEmpresa>{0}</CnpjEmpresa><CnpjEmissor>{0}</CnpjEmissor>" +
              "<Serie>{1}</Serie><DataEmissaoInicial>{2}</DataEmissaoInicial><DataEmissaoFinal>{3}</DataEmissaoFinal><EmitidoRecebido/><StatusDocumento>2</StatusDocumento></Consulta>",
              TXTCNPJ, TXTSERIE, DTInicial, DTFinal);


            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlVenda, chaveComunicacao);



            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlVenda.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";

            envio.Informacoes = informacoes;

            var WS = new recepcao();
            WS.Url = WS.Url.Replace("http://", "https://");

            var retorno = WS.Execute(envio);

            return null;
        }

        /// <summary>
        /// Asks the query service for a note's situation, access key, protocol, PDF and signed XML.
        /// For a note in situation 101 it takes the XML from the first event instead.
        /// </summary>
        public static RetornoMigrate SendConsultaNota(string xmlconsulta, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente, entities.NotaFiscal nota, entities.Config config)
        {

            // The request uses the InvoicyConsulta proxy types, separate from the reception types
            // used elsewhere, though it has the same envelope shape.
            var cabecalho = new InvoicyConsulta.InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            cabecalho.EmpCK = GeraHashMD5(xmlconsulta, chaveComunicacao.Trim());

            // Each S flag asks the service to include that part in the reply: situation, complete
            // XML, XML link, PDF Base64, PDF link and events. The event XML read below depends on
            // Eventos being requested.
            string parametrosconsulta = "<ParametrosConsulta><Situacao>S</Situacao><XMLCompleto>S</XMLCompleto><XMLLink>S</XMLLink><PDFBase64>S</PDFBase64><PDFLink>S</PDFLink><Eventos>S</Eventos></ParametrosConsulta>";

            var dados = new InvoicyConsulta.InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlconsulta.Trim();
            // Unlike reception calls, the data item also carries Parametros; the signature covers
            // only the query document.
            dados.Parametros = parametrosconsulta.Trim();

            var envio = new InvoicyConsulta.InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoicyConsulta.InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoicyConsulta.InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";
            envio.Informacoes = informacoes;

            // ServicePointManager.SecurityProtocol is process-wide, so this also restricts every
            // later connection in the process to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            var pdo = new InvoicyConsulta.consultadocumentos();
            pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://consulta.invoicy.com.br/aconsultadocumentos.aspx" : "https://consultahomolog.invoicy.com.br/aconsultadocumentos.aspx";

            var retorno = pdo.Execute(envio);

            string respostaTotalXML = string.Empty;
            RetornoMigrate saida = new RetornoMigrate();
            saida.XMLEnviado = xmlconsulta;
            // As elsewhere, the last message sets the envio fields and the documents of all
            // messages are appended.
            foreach (var mensagem in retorno.Mensagem)
            {
                saida.CodigoEnvio = Convert.ToString(mensagem.Codigo);
                saida.MensagemEnvio = mensagem.Descricao.Trim();
                if (mensagem != null && mensagem.Documentos?.Count() > 0)
                {
                    foreach (var itemXML in mensagem.Documentos)
                    {
                        respostaTotalXML += itemXML.Documento.Trim();
                    }
                }
            }

            string xmlContas = "";
            if (!string.IsNullOrWhiteSpace(respostaTotalXML))
            {
                XmlDocument xmlResposta = new XmlDocument();
                xmlResposta.LoadXml(respostaTotalXML);
                // The query reply uses Doc-prefixed situation tags (DocSitCodigo,
                // DocSitDescricao), unlike the SitCodigo and SitDescricao of reception replies.
                saida.CodigoSituacao = xmlResposta.SelectNodes("//DocSitCodigo")?.Item(0)?.InnerText;
                saida.MensagemSituacao = xmlResposta.SelectNodes("//DocSitDescricao")?.Item(0)?.InnerText;
                saida.ChaveAcesso = xmlResposta.SelectNodes("//DocChaAcesso")?.Item(0)?.InnerText;
                saida.Protocolo = xmlResposta.SelectNodes("//DocProtocolo")?.Item(0)?.InnerText;
                saida.PDFBase64 = xmlResposta.SelectNodes("//DocPDF")?.Item(0)?.InnerText;
                // DocXML holds the signed document as Base64; it is decoded below for the QR code
                // and XMLEnviado.
                xmlContas = xmlResposta.SelectNodes("//DocXML")?.Item(0)?.InnerText;

                if (!string.IsNullOrWhiteSpace(xmlContas))
                {
                    saida.XMLAssinado = xmlContas;
                    if (saida.CodigoSituacao == "101") //CANCELADA PEGAR ORIGINAL
                    {
                        var originals = xmlResposta.SelectNodes("//Eventos//EventosItem//DocEveXML").Item(0).InnerText;
                        // In this case XMLAssinado holds decoded event XML, whereas in every other
                        // case it holds the Base64 text from DocXML.
                        if (!string.IsNullOrWhiteSpace(originals)) saida.XMLAssinado = Encoding.Default.GetString(Convert.FromBase64String(originals));
                    }
                    string xmlXSD = Encoding.Default.GetString(Convert.FromBase64String(xmlContas));
                    XmlDocument xmlRespostaConsulta = new XmlDocument();
                    // The namespace declaration is stripped as text so that the unqualified
                    // "//qrCode" XPath matches.
                    xmlRespostaConsulta.LoadXml(xmlXSD.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                    saida.QRCode = xmlRespostaConsulta.SelectNodes("//qrCode")?.Item(0)?.InnerText;
                    // XMLEnviado, first set to the query sent, is replaced with the decoded
                    // document without its namespace, so callers receive the note's XML there.
                    saida.XMLEnviado = xmlXSD.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""); ;
                }
            }
            return saida;
        }

        /// <summary>
        /// Sends a correction-letter XML. PDF data is always read from the reply; protocol and
        /// document identifiers are read only for situation code 135.
        /// </summary>
        public static RetornoMigrate SendXmlCorrecaoMigrate(string xmlCorrecao, string chaveComunicacao, string pdv, jalriren.entities.MigrateTipoAmbiente TipoAmbiente)
        {

            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK"; 
            cabecalho.EmpCO = pdv;
            // The key is passed untrimmed, so whitespace in it changes the signature.
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlCorrecao, chaveComunicacao);

            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlCorrecao.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";

            envio.Informacoes = informacoes;


            var pdo = new recepcao();

            pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx";

            var retorno = pdo.Execute(envio);

            string respostaTotalXML = string.Empty;

            RetornoMigrate saida = new RetornoMigrate();
            saida.XMLEnviado = xmlCorrecao;
            foreach (var mensagem in retorno.Mensagem)
            {
                saida.CodigoEnvio = Convert.ToString(mensagem.Codigo);
                saida.MensagemEnvio = mensagem.Descricao.Trim();
                if (mensagem != null && mensagem.Documentos?.Count() > 0)
                {
                    foreach (var itemXML in mensagem.Documentos)
                    {
                        respostaTotalXML += itemXML.Documento.Trim();
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(respostaTotalXML))
            {
                XmlDocument xmlResposta = new XmlDocument();
                xmlResposta.LoadXml(respostaTotalXML);
                saida.CodigoSituacao = xmlResposta.SelectNodes("//SitCodigo")?.Item(0)?.InnerText;
                saida.MensagemSituacao = xmlResposta.SelectNodes("//SitDescricao")?.Item(0)?.InnerText;
                // The PDF fields are read before the code check, so they are filled whenever the
                // reply carries them, whatever the situation code.
                saida.PDFBase64 = xmlResposta.SelectNodes("//DocPDFBase64")?.Item(0)?.InnerText;
                saida.PDFDownload = xmlResposta.SelectNodes("//DocPDFDownload")?.Item(0)?.InnerText;
                if (saida.CodigoSituacao == "135")
                {
                    saida.Protocolo = xmlResposta.SelectNodes("//DocProtocolo")?.Item(0)?.InnerText;
                    saida.Modelo = xmlResposta.SelectNodes("//DocModelo")?.Item(0)?.InnerText;
                    saida.Numero = xmlResposta.SelectNodes("//DocNumero")?.Item(0)?.InnerText;
                    saida.Serie = xmlResposta.SelectNodes("//DocSerie")?.Item(0)?.InnerText;
                }
            }

            return saida;
        }

        /// <summary>
        /// Sends an NFC-e sale that replaces an earlier number. The substitution data goes in
        /// Parametros, and replies with code 100 or 109 are treated as successful.
        /// </summary>
        public static RetornoMigrate SendNFCeComDescarte(string xmlVenda, string chaveComunicacao, string pdv, MigrateTipoAmbiente TipoAmbiente, entities.NotaFiscal nota)
        {

            var cabecalho = new InvoiCyRecepcaoCabecalho();
            cabecalho.EmpPK = "YOUR_EMP_PK";
            cabecalho.EmpCO = pdv;
            // The signature covers only the trimmed sale XML; the substitution parameters are not
            // part of the hash.
            cabecalho.EmpCK = jalriren.biz.NFeMigrate.GeraHashMD5(xmlVenda.Trim(), chaveComunicacao.Trim());

            // nNF is the discarded number (NumeroDescarte) and nNFSubstituta is the new one
            // (Numero); both series use the same value, CodigoSerieSintegra unless it is blank, in
            // which case Serie.Codigo is used. For NumeroDescarte 10 and Numero 11 in series 1,
            // number 10 is replaced by 11 in series 1.
            string xmlDescarte = "<SubstituirDocumento><nNF>" + nota.NumeroDescarte + "</nNF><serie>" + (string.IsNullOrWhiteSpace(nota.Serie.CodigoSerieSintegra) ? nota.Serie.Codigo : nota.Serie.CodigoSerieSintegra) + "</serie><CNPJ_emit>" + nota.Filial.CNPJ.Trim() + "</CNPJ_emit><modelo>" + (nota.Serie.Especie.NumeroModeloFiscal == "65" ? "NFCe" : "NFe") + "</modelo><nNFSubstituta>" + nota.Numero + "</nNFSubstituta><serieSubstituta>" + (string.IsNullOrWhiteSpace(nota.Serie.CodigoSerieSintegra) ? nota.Serie.Codigo : nota.Serie.CodigoSerieSintegra) + "</serieSubstituta></SubstituirDocumento>";

            var dados = new InvoiCyRecepcaoDadosItem();
            dados.Documento = xmlVenda.Trim();
            dados.Parametros = xmlDescarte.Trim();

            var envio = new InvoiCy();
            envio.Cabecalho = cabecalho;
            envio.Dados = new InvoiCyRecepcaoDadosItem[1];
            envio.Dados[0] = dados;

            var informacoes = new InvoiCyRecepcaoInformacoes();
            informacoes.Texto = "";

            envio.Informacoes = informacoes;

            var pdo = new recepcao();

            pdo.Url = TipoAmbiente == MigrateTipoAmbiente.Producao ? "https://app.invoicy.com.br/arecepcao.aspx" : "https://homolog.invoicy.com.br/arecepcao.aspx";

            var retorno = pdo.Execute(envio);

            string respostaTotalXML = string.Empty;

            RetornoMigrate saida = new RetornoMigrate();
            saida.XMLEnviado = xmlVenda;
            foreach (var mensagem in retorno.Mensagem)
            {
                saida.CodigoEnvio = Convert.ToString(mensagem.Codigo);
                saida.MensagemEnvio = mensagem.Descricao.Trim();
                if (mensagem != null && mensagem.Documentos?.Count() > 0)
                {
                    foreach (var itemXML in mensagem.Documentos)
                    {
                        respostaTotalXML += itemXML.Documento.Trim();
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(respostaTotalXML))
            {
                XmlDocument xmlResposta = new XmlDocument();
                xmlResposta.LoadXml(respostaTotalXML);
                saida.CodigoSituacao = xmlResposta.SelectNodes("//SitCodigo")?.Item(0)?.InnerText;
                saida.MensagemSituacao = xmlResposta.SelectNodes("//SitDescricao")?.Item(0)?.InnerText;
                // Codes 100 and 109 both fill the document data and QR code; any other code
                // returns only the situation code and text.
                if ((saida.CodigoSituacao == "100" || saida.CodigoSituacao == "109"))
                {
                    saida.PDFBase64 = xmlResposta.SelectNodes("//DocPDFBase64")?.Item(0)?.InnerText;
                    saida.PDFDownload = xmlResposta.SelectNodes("//DocPDFDownload")?.Item(0)?.InnerText;
                    saida.ChaveAcesso = xmlResposta.SelectNodes("//DocChaAcesso")?.Item(0)?.InnerText;
                    saida.Protocolo = xmlResposta.SelectNodes("//DocProtocolo")?.Item(0)?.InnerText;
                    saida.Modelo = xmlResposta.SelectNodes("//DocModelo")?.Item(0)?.InnerText;
                    saida.Numero = xmlResposta.SelectNodes("//DocNumero")?.Item(0)?.InnerText;
                    saida.Serie = xmlResposta.SelectNodes("//DocSerie")?.Item(0)?.InnerText;

                    string xmlBase64 = xmlResposta.SelectNodes("//DocXMLBase64")?.Item(0)?.InnerText;

                    if (!string.IsNullOrWhiteSpace(xmlBase64))
                    {
                        // As in SendNFCe, XMLAssinado keeps the Base64 text, and the decoded copy
                        // is used only to read qrCode after the namespace is stripped.
                        saida.XMLAssinado = xmlBase64;
                        string xmlContas = Encoding.Default.GetString(Convert.FromBase64String(xmlBase64));
                        XmlDocument xmlRespostaConsulta = new XmlDocument();
                        xmlRespostaConsulta.LoadXml(xmlContas.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                        saida.QRCode = xmlRespostaConsulta.SelectNodes("//qrCode")?.Item(0)?.InnerText;
                    }


                }
            }


            return saida;
        }
        /// <summary>
        /// Builds the EmpCK signature as the lowercase hex MD5 of the key followed by the trimmed
        /// text.
        /// </summary>
        public static string GeraHashMD5(string texto, string txtChaveComunicacao)
        {
            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {
                // The key is prepended without trimming and the text is trimmed, so "k" with "
                // <a/> " hashes "k<a/>". The text must not be null, or Trim throws.
                var valorcriptografarbyte = txtChaveComunicacao + texto.Trim();
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(valorcriptografarbyte));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    // "x2" writes two lowercase hex digits per byte (0x0A becomes "0a"), so the
                    // 16-byte MD5 always gives 32 characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }
                return sBuilder.ToString();
            }
        }
    }

}
