/*
 * Sends an NFC-e sale invoice to the fiscal service through NFeMigrate and saves the outcome on
 * the invoice record. Get reads an invoice from the data layer, and ConsultarEnviarSefazVenda uses
 * it to reload the invoice after renumbering, build the layout-4 XML, send it, then choose a
 * follow-up from the returned codes. For 204 or 105 it queries the service for that number, and
 * for 108 it takes a new number and resends. The final codes decide whether the XML, PDF, access
 * key, protocol and status are stored as authorized or contingency, or as rejected with a
 * notification and an exception.
 */
using System;
using System.Linq;
using System.Text;
using jalriren.comm;

namespace jalriren.biz.AppData
{
    public class NotaFiscal
    {
        /// <summary>
        /// Reads the invoice by ID and store code straight from the data layer;
        /// ConsultarEnviarSefazVenda calls it to get fresh copies after the number may have
        /// changed.
        /// </summary>
        public jalriren.entities.NotaFiscal Get(System.Guid ID, string codLoja)
        {
            jalriren.entities.NotaFiscal entNota = new nativedata.DataApp.NotaFiscal().Get(ID, codLoja);
            return entNota;
        }

        /// <summary>
        /// Drives a single send attempt for the invoice: generate, send, optional status query or
        /// renumbered resend, then persist. It throws when the final result is not a success and no
        /// PDF came back, after recording the rejection.
        /// </summary>
        public void ConsultarEnviarSefazVenda(jalriren.entities.NotaFiscal nota, string codLoja)
        {
            Tuple<string, bool> tpXML = null;
            // Configuration is loaded once and supplies the Migrate client key and environment
            // type for every call to the service below.
            jalriren.entities.Config entCfg = new Config().Get(codLoja);
            // Captured before the invoice object is replaced by the reload, and later passed as
            // the store identifier when files and success status are saved.
            string NomeFantasiaFilialNota = nota.Filial.Nome;

            var retorno = new RetornoMigrate();
            string[] StatusOperadores = new string[] { "100", "101", "102", "108", "109", "135" };
            string[] sOperadoresSucesso = new string[] { "101", "102" };

            string erroDescricao = string.Empty;
            string sSituacao = string.Empty;

            string mensagemRetorno = string.Empty;
            string mensagemEnvio = string.Empty;
            string codigoRetorno = string.Empty;
            string codigoEnvio = string.Empty;
            string sPDF = string.Empty;
            string sXML = string.Empty;
            string sChaveAcesso = string.Empty;
            string sProtocolo = string.Empty;

            string strXMLEnvioNFe = string.Empty;
            bool bGerouXML = false;

            try
            {
                // Runs the NFC-e emission conversion first; the invoice is then read back so the
                // number and series stored after that call are the ones used in the XML.
                jalriren.biz.NotaFiscal.ConvertNotaFiscalEmissaoNFCe(nota.Filial.Codigo, nota.Numero, nota.Serie.Codigo, null);
                jalriren.entities.NotaFiscal entNotaConferir = Get(nota.ID, codLoja);
                nota.Numero = entNotaConferir.Numero;
                nota.Serie = entNotaConferir.Serie;
                // Replaces the caller's object completely, reloaded by the branch code, so XML
                // generation works on the persisted state.
                nota = Get(nota.ID, nota.Filial.Codigo);
                strXMLEnvioNFe = jalriren.biz.NotaFiscal.GerarXMLEnvioNFCeLayout4(nota, entCfg);
                bGerouXML = true;

            }
            catch (Exception exArquivo)
            {
                // A generation failure does not throw here; the message is kept and the flag
                // blocks the send, so the code checks below run against an unsent result.
                strXMLEnvioNFe = exArquivo.Message;
                bGerouXML = false;
            }

            // Without XML, retorno keeps the values of the newly constructed RetornoMigrate. The
            // terminal code falls back to "000" when there is no terminal.
            if (bGerouXML && !string.IsNullOrWhiteSpace(strXMLEnvioNFe))
                retorno = NFeMigrate.SendNFCe(strXMLEnvioNFe,
                    entCfg.Migrate.ChaveCliente,
                    nota.Terminal?.Codigo ?? "000",
                    entCfg.Migrate.TipoAmbiente);

            codigoEnvio = retorno.CodigoEnvio;
            mensagemEnvio = retorno.MensagemEnvio;
            codigoRetorno = retorno.CodigoSituacao;
            mensagemRetorno = retorno.MensagemSituacao;
            sPDF = retorno.PDFBase64;
            sXML = retorno.XMLAssinado;
            sChaveAcesso = retorno.ChaveAcesso;
            sProtocolo = retorno.Protocolo;

            // For these two situation codes, the send result is replaced by a status query for
            // this invoice number, and every value taken from the send is overwritten with the
            // query's values.
            if (retorno.CodigoSituacao == "204" || retorno.CodigoSituacao == "105")
            {
                // Initial and final number are both this invoice's number, so the query covers
                // exactly one document. The model is NFe only for model "55", and the CNPJ is sent
                // with its dots, slash and hyphen removed. The series prefers the Sintegra series
                // code when it is present.
                string xml = string.Format(@"<Consulta><ModeloDocumento>{0}</ModeloDocumento><Versao>3.10</Versao><tpAmb>{1}</tpAmb><CnpjEmissor>{2}</CnpjEmissor><NumeroInicial>{3}</NumeroInicial><NumeroFinal>{4}</NumeroFinal><Serie>{5}</Serie><ChaveAcesso></ChaveAcesso><DataEmissaoInicial></DataEmissaoInicial><DataEmissaoFinal></DataEmissaoFinal></Consulta>",
                    nota.NumeroModeloFiscal == "55" ? "NFe" : "NFCe",
                    ((int)entCfg.Migrate.TipoAmbiente),
                    nota.Filial.CNPJ.Trim().Replace(".", "").Replace("/", "").Replace("-", ""),
                    nota.Numero,
                    nota.Numero,
                    string.IsNullOrEmpty(nota.Serie.CodigoSerieSintegra) ? nota.Serie.Codigo : nota.Serie.CodigoSerieSintegra);

                RetornoMigrate retornoConsulta = NFeMigrate.SendConsultaNota(xml,
                    entCfg.Migrate.ChaveCliente,
                    nota.Terminal.Codigo ?? "000",
                    entCfg.Migrate.TipoAmbiente,
                    nota, entCfg);

                sChaveAcesso = retornoConsulta.ChaveAcesso ?? string.Empty; ;
                sProtocolo = retornoConsulta.Protocolo ?? string.Empty; ;
                sXML = retornoConsulta.XMLAssinado;
                sPDF = retornoConsulta.PDFBase64;
                codigoEnvio = retornoConsulta.CodigoEnvio;
                mensagemEnvio = retornoConsulta.MensagemEnvio;
                codigoRetorno = retornoConsulta.CodigoSituacao;
                mensagemEnvio = retornoConsulta.MensagemSituacao;
                retorno = retornoConsulta;
            }

            // Unless the send code is "100", the error text comes from the send stage; otherwise
            // it comes from the situation stage. For example, send "100" with situation "204"
            // gives "204 - " plus the situation message.
            if (codigoEnvio != "100")
                erroDescricao = string.Format("{0} - {1}", codigoEnvio, mensagemEnvio);
            else
                erroDescricao = string.Format("{0} - {1}", codigoRetorno, mensagemRetorno);

            // Adds a hint about tax configuration when the rejection text reports a mismatch in
            // the FCP total.
            if (erroDescricao.Contains("Rejeição: Total do FCP difere do somatório dos itens"))
                erroDescricao += " - Verifique sua configuração de imposto, pois ela pode estar gerando valores de imposto inválidos ";

            if (codigoRetorno == "108" || retorno.CodigoEnvio == "108")
            {
                //Retornos que deverão ser feito o descarte e gerar o numero da nota novamente | O numero da nota já foi transimitado em outro ponto de venda.
                string numeroNotaNovo = jalriren.biz.NotaFiscal.CreateNotaFiscalContingencia(nota.Filial.Codigo, nota.Numero, nota.Serie.Codigo, "", "");
                // The XML is generated while nota.Numero still holds the old number, which the
                // Replace on the next line relies on.
                string strXMLEnvioNFeAux = jalriren.biz.NotaFiscal.GerarXMLEnvioNFCeLayout4(nota, entCfg);

                //Substituir impressao do xml para imprimir o numero da nota contigencia
                strXMLEnvioNFeAux = strXMLEnvioNFeAux.Replace(string.Format("<nNF>{0}</nNF>", int.Parse(nota.Numero)), "<nNF>" + numeroNotaNovo.Trim() + "</nNF>");
                // The old number is kept as the discard number before the switch, so
                // SendNFCeComDescarte receives both numbers on the invoice.
                nota.NumeroDescarte = nota.Numero;
                nota.Numero = numeroNotaNovo;
                retorno = NFeMigrate.SendNFCeComDescarte(strXMLEnvioNFeAux,
                           entCfg.Migrate.ChaveCliente,
                           nota.Terminal.Codigo ?? "000",
                           entCfg.Migrate.TipoAmbiente,
                           nota);

                sChaveAcesso = retorno.ChaveAcesso ?? string.Empty;
                sProtocolo = retorno.Protocolo ?? string.Empty;
                sXML = retorno.XMLAssinado;
                codigoEnvio = retorno.CodigoEnvio;
                mensagemEnvio = retorno.MensagemEnvio;
                codigoRetorno = retorno.CodigoSituacao;
                mensagemEnvio = retorno.MensagemSituacao;
            }


            //Tratando retorno sucesso para as operações validas -> 
            // 100: Autorizado o Uso, 
            // 109: Nota emitida em contigencia 
            if (retorno.CodigoSituacao == "100" || retorno.CodigoEnvio == "109" || retorno.CodigoSituacao == "109")
            {
                // A 109 in either the send or the situation code marks contingency, and the
                // contingency justification and date on the invoice are cleared.
                if (retorno.CodigoSituacao == "109" || retorno.CodigoEnvio == "109")
                {
                    nota.NFE.JustificativaContingencia = null;
                    nota.NFE.DataContingencia = null;
                }

                if (!string.IsNullOrWhiteSpace(sXML))
                    nota.Xml = string.IsNullOrWhiteSpace(sXML) ? "" : Encoding.Default.GetString(Convert.FromBase64String(sXML));

                if (!string.IsNullOrWhiteSpace(sPDF))
                    nota.PDFFile = sPDF;


                // The access key is set from the service result here and overwritten below with
                // sChaveAcesso. That copy holds the same value, or empty in place of null after a
                // query or a resend.
                nota.NFE.Chave = retorno.ChaveAcesso;

                System.Xml.XmlDocument docXML = new System.Xml.XmlDocument();

                if (!string.IsNullOrWhiteSpace(nota.Xml))
                {
                    // The NFe namespace declaration is removed so the unqualified XPath matches.
                    // The emission timestamp dhEmi becomes the authorization date, and the current
                    // time is used when there is no XML.
                    docXML.LoadXml(nota.Xml.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                    nota.DataAutorizacao = docXML.SelectNodes("//NFe//infNFe//ide//dhEmi").Item(0).InnerText.ToDateTime();
                }
                else
                    nota.DataAutorizacao = DateTime.Now;

                nota.NFE.Chave = sChaveAcesso;
                nota.NFE.ProtocoloAutorizacao = sProtocolo;
                nota.URLNota = retorno.QRCode;
                // The protocol stored on the invoice object is the service result's value, while
                // sProtocolo is the one written by SetStatusNFe.
                nota.NFE.ProtocoloAutorizacao = retorno.Protocolo;

                jalriren.biz.NotaFiscal.UpdateArquivosNota(nota, NomeFantasiaFilialNota);
                jalriren.biz.NotaFiscal.UpdatePdfNotaFiscal(nota.Numero, (string)nota.Serie.Codigo, NomeFantasiaFilialNota, sPDF);
                // A 109 code gives Offline emission with Contingencia status and a note to resend
                // later; otherwise it gives Online emission with Autorizado status. The message is
                // prefixed with the current time.
                new nativedata.DataApp.NotaFiscal().SetStatusNFe(nota.Numero, nota.Serie?.Codigo,
                    retorno.CodigoSituacao == "109" || retorno.CodigoEnvio == "109" ? entities.TipoEmissaoNFENotaFiscal.Offline : entities.TipoEmissaoNFENotaFiscal.Online,
                    retorno.CodigoSituacao == "109" || retorno.CodigoEnvio == "109" ? entities.StatusNFE.Contingencia : entities.StatusNFE.Autorizado,
                    sChaveAcesso, sProtocolo,
                    string.Format("{0}| {1} ", DateTime.Now, retorno.CodigoSituacao == "109" || retorno.CodigoEnvio == "109" ? "Nota emitida em contingencia, necessario reenviar posteriormente" : "100: Autorizado o uso " + nota.NumeroModeloFiscal), retorno.QRCode, nota.Xml, 1, NomeFantasiaFilialNota);

                jalriren.biz.NotaFiscal.SetStatusReimpressao(nota.Numero, nota.Serie?.Codigo, nota.Filial?.Codigo, "");
            }

            //Rejeicoes, cancelamentos, inutilizações, retornar com o erro para o cliente
            else
            {
                if (!string.IsNullOrWhiteSpace(sXML))
                    nota.Xml = string.IsNullOrWhiteSpace(sXML) ? "" : Encoding.Default.GetString(Convert.FromBase64String(sXML));

                // In this branch the PDF is assigned even when it is empty, and its presence alone
                // decides between recording a rejection and recording an authorization.
                nota.PDFFile = sPDF;
                nota.NFE.Chave = retorno.ChaveAcesso;
                nota.NFE.ProtocoloAutorizacao = retorno.Protocolo;

                if (string.IsNullOrWhiteSpace(sPDF))
                {
                    // The emission type is Normal when the situation is 105 or 108, otherwise
                    // Online. A notification with code 4 is queued before the exception, so the
                    // rejection is saved even though the caller only sees the throw.
                    new nativedata.DataApp.NotaFiscal().SetStatusNFe(nota.Numero, nota.Serie.Codigo,
                        retorno.CodigoSituacao == "105" || retorno.CodigoSituacao == "108" ? entities.TipoEmissaoNFENotaFiscal.Normal : entities.TipoEmissaoNFENotaFiscal.Online,
                        entities.StatusNFE.Rejeitado,
                        sChaveAcesso, sProtocolo, string.Format("{0}", erroDescricao), "", "", 1, codLoja);

                    FilaNotificacaoNotaFiscal.Save(nota, 4, erroDescricao);
                    throw new Exception("Não foi possivel enviar a nota fiscal. " + string.Format("{0}", erroDescricao));
                }

                // Reaching here means a PDF came back despite a non-success code. The invoice is
                // then saved as authorized, with its current emission type and with codLoja as the
                // store identifier.
                System.Xml.XmlDocument docXML = new System.Xml.XmlDocument();

                docXML.LoadXml(nota.Xml.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                nota.NFE.Chave = sChaveAcesso;
                nota.NFE.ProtocoloAutorizacao = sProtocolo;
                nota.DataAutorizacao = docXML.SelectNodes("//NFe//infNFe//ide//dhEmi").Item(0).InnerText.ToDateTime();
                nota.URLNota = retorno.QRCode;

                jalriren.biz.NotaFiscal.UpdateArquivosNota(nota, codLoja);
                jalriren.biz.NotaFiscal.UpdatePdfNotaFiscal(nota.Numero, (string)nota.Serie.Codigo, codLoja, sPDF);

                new nativedata.DataApp.NotaFiscal().SetStatusNFe(nota.Numero, nota.Serie.Codigo, nota.NFE.TipoEmissao, entities.StatusNFE.Autorizado, sChaveAcesso, sProtocolo, "Autorizado o uso da NF-e", nota.URLNota, "", 1, codLoja);
            }
        }
    }
}
