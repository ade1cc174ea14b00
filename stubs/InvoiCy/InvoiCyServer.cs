/*
 * Stands in for the InvoiCy web services (https://homolog.invoicy.com.br/arecepcao.aspx and
 * https://consultahomolog.invoicy.com.br/aconsultadocumentos.aspx) that jalriren.biz.NFeMigrate calls
 * through its SOAP proxies (InvoicyRecepcao.recepcao, InvoicyConsulta.consultadocumentos).
 * Reception: an NFC-e / NF-e (Envio) is authorised with the access key made from its own ide/emit
 * fields, a protocol number counted up and the XML back in DocXMLBase64; a number already authorised
 * is refused as a duplicate (204); a Cancelamento cancels a stored note (101); a CF-e is kept (100).
 * Query (Consulta): the stored note of the key, or of the CNPJ, series and number asked for.
 * Each note is kept as a file in the data folder, the last protocol number in "protocolo.txt".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace jalriren.stubs.invoicy
{
    public class InvoiCyServer
    {
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener listener = new HttpListener();
        private readonly string pasta;
        private readonly string urlQRCode;
        private readonly object trava = new object();

        public InvoiCyServer(int porta, string pasta, string urlQRCode)
        {
            this.pasta = pasta;
            this.urlQRCode = urlQRCode;
            Directory.CreateDirectory(pasta);
            listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Atender(contexto));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Atender(HttpListenerContext contexto)
        {
            string resposta;
            try
            {
                var pedido = new XmlDocument();
                using (var leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                    pedido.LoadXml(leitor.ReadToEnd());
                var execute = pedido.GetElementsByTagName("Body", SoapNs)[0].FirstChild;
                var servico = execute.LocalName.Split('.')[0];
                var documento = execute.SelectSingleNode("//*[local-name()='DadosItem']/*[local-name()='Documento']")?.InnerText ?? "";
                lock (trava)
                    resposta = Envelope(servico, servico == "consultadocumentos" ? Consultar(documento) : Receber(documento));
                contexto.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                resposta = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{SoapNs}\"><soap:Body><soap:Fault><faultcode>soap:Client</faultcode><faultstring>{Escape(ex.Message)}</faultstring></soap:Fault></soap:Body></soap:Envelope>";
                contexto.Response.StatusCode = 500;
            }
            var bytes = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            // Connection: close. A connection kept alive is closed by HttpListener.Stop/Close with an
            // empty "200 OK" written into it, which the Mono client reads as more of the reply.
            contexto.Response.KeepAlive = false;
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        /// <summary>recepcao.Execute: one message with its code, description and the documents returned.</summary>
        private (int, string, string) Receber(string texto)
        {
            var doc = new XmlDocument();
            doc.LoadXml(texto);
            var raiz = doc.DocumentElement;
            switch (raiz.LocalName)
            {
                case "Envio":
                    return Autorizar(raiz);
                case "Cancelamento":
                    return Cancelar(raiz);
                case "CFe":
                case "CFeCanc":
                    var id = raiz.SelectSingleNode("*[local-name()='infCFe']/@Id")?.Value ?? raiz.LocalName + Directory.GetFiles(pasta, "CFe*.xml").Length;
                    File.WriteAllText(Path.Combine(pasta, id + ".xml"), texto);
                    return (100, "Documento recebido", null);
                default:
                    return (999, "Documento não reconhecido: " + raiz.LocalName, null);
            }
        }

        private (int, string, string) Autorizar(XmlElement envio)
        {
            string Campo(string caminho) => envio.SelectSingleNode(caminho)?.InnerText.Trim() ?? "";
            var modelo = Campo("ModeloDocumento") == "NFe" ? "55" : "65";
            var cnpj = Campo("emit/CNPJ_emit");
            var serie = Campo("ide/serie");
            var numero = Campo("ide/nNF");
            if (numero.Length == 0 || cnpj.Length == 0)
                return (100, "Documento processado", Situacao(modelo, numero, serie, null, null, null, "225", "Rejeição: Falha no Schema XML do lote de NFe"));
            var existente = Nota(cnpj, modelo, serie, numero);
            if (existente != null)
                return (100, "Documento processado", Situacao(modelo, numero, serie, existente.GetAttribute("chave"), null, null, "204", "Rejeição: Duplicidade de NF-e"));

            var emissao = DateTime.TryParse(Campo("ide/dhEmi"), out var data) ? data : DateTime.Now;
            var cUF = Campo("ide/cUF").PadLeft(2, '0');
            var cNF = Campo("ide/cNF");
            var chave = cUF + emissao.ToString("yyMM") + cnpj.PadLeft(14, '0') + modelo + serie.PadLeft(3, '0') + numero.PadLeft(9, '0')
                        + (Campo("ide/tpEmis") is var tp && tp.Length > 0 ? tp : "1") + (cNF.Length > 0 ? cNF : numero).PadLeft(8, '0');
            chave += DigitoVerificador(chave);
            var protocolo = "1" + cUF + emissao.ToString("yy") + Protocolo().ToString("D10");

            var infNFe = string.Concat(envio.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "ModeloDocumento" && e.Name != "Versao").Select(e => e.OuterXml));
            var assinado = $"<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><NFe><infNFe Id=\"NFe{chave}\" versao=\"4.00\">{infNFe}</infNFe>" +
                           $"<infNFeSupl><qrCode>{urlQRCode}?p={chave}</qrCode></infNFeSupl></NFe>" +
                           $"<protNFe versao=\"4.00\"><infProt><tpAmb>{Campo("ide/tpAmb")}</tpAmb><chNFe>{chave}</chNFe><dhRecbto>{DateTime.Now:yyyy-MM-ddTHH:mm:ss}</dhRecbto><nProt>{protocolo}</nProt><cStat>100</cStat><xMotivo>Autorizado o uso da NF-e</xMotivo></infProt></protNFe></nfeProc>";
            var nota = new XmlDocument();
            nota.LoadXml($"<Nota chave=\"{chave}\" cnpj=\"{cnpj}\" modelo=\"{modelo}\" serie=\"{serie}\" numero=\"{numero}\" protocolo=\"{protocolo}\" situacao=\"100\"/>");
            nota.DocumentElement.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(assinado));
            nota.Save(Path.Combine(pasta, chave + ".xml"));
            return (100, "Documento processado", Situacao(modelo, numero, serie, chave, protocolo, nota.DocumentElement.InnerText, "100", "Autorizado o uso da NF-e"));
        }

        private (int, string, string) Cancelar(XmlElement cancelamento)
        {
            var chave = cancelamento.SelectSingleNode("//ChaveAcesso")?.InnerText.Trim();
            var arquivo = Path.Combine(pasta, (chave ?? "") + ".xml");
            XmlElement nota = File.Exists(arquivo) ? Carregar(arquivo) : Directory.GetFiles(pasta, "*.xml").Select(Carregar)
                .FirstOrDefault(n => n != null && n.GetAttribute("numero") == cancelamento.SelectSingleNode("//NtfNumero")?.InnerText.Trim()
                                                 && n.GetAttribute("serie") == cancelamento.SelectSingleNode("//NtfSerie")?.InnerText.Trim());
            if (nota == null)
                return (100, "Documento processado", Situacao(null, null, null, chave, null, null, "217", "Rejeição: NF-e não consta na base de dados da SEFAZ"));
            var protocolo = "1" + nota.GetAttribute("chave").Substring(0, 2) + DateTime.Now.ToString("yy") + Protocolo().ToString("D10");
            nota.SetAttribute("situacao", "101");
            nota.OwnerDocument.Save(Path.Combine(pasta, nota.GetAttribute("chave") + ".xml"));
            return (100, "Documento processado", Situacao(nota.GetAttribute("modelo"), nota.GetAttribute("numero"), nota.GetAttribute("serie"), nota.GetAttribute("chave"), protocolo, null, "101", "Cancelamento de NF-e homologado"));
        }

        /// <summary>consultadocumentos.Execute: the stored note asked for, by key or CNPJ, series and number.</summary>
        private (int, string, string) Consultar(string texto)
        {
            var consulta = new XmlDocument();
            consulta.LoadXml(texto);
            string Campo(string nome) => consulta.DocumentElement.SelectSingleNode(nome)?.InnerText.Trim() ?? "";
            var arquivo = Path.Combine(pasta, Campo("ChaveAcesso") + ".xml");
            var nota = Campo("ChaveAcesso").Length > 0 && File.Exists(arquivo) ? Carregar(arquivo)
                : Nota(Campo("CnpjEmissor"), Campo("ModeloDocumento") == "NFe" ? "55" : "65", Campo("Serie"), Campo("NumeroInicial"));
            if (nota == null)
                return (100, "Consulta realizada", "<Documento><DocSitCodigo>217</DocSitCodigo><DocSitDescricao>Rejeição: NF-e não consta na base de dados da SEFAZ</DocSitDescricao></Documento>");
            var situacao = nota.GetAttribute("situacao");
            return (100, "Consulta realizada", $"<Documento><DocModelo>{nota.GetAttribute("modelo")}</DocModelo><DocNumero>{nota.GetAttribute("numero")}</DocNumero><DocSerie>{nota.GetAttribute("serie")}</DocSerie>" +
                $"<DocChaAcesso>{nota.GetAttribute("chave")}</DocChaAcesso><DocProtocolo>{nota.GetAttribute("protocolo")}</DocProtocolo><DocSitCodigo>{situacao}</DocSitCodigo>" +
                $"<DocSitDescricao>{(situacao == "101" ? "Cancelamento de NF-e homologado" : "Autorizado o uso da NF-e")}</DocSitDescricao><DocXML>{nota.InnerText}</DocXML>" +
                (situacao == "101" ? $"<Eventos><EventosItem><DocEveXML>{nota.InnerText}</DocEveXML></EventosItem></Eventos>" : "") + "</Documento>");
        }

        private static string Situacao(string modelo, string numero, string serie, string chave, string protocolo, string xmlBase64, string codigo, string descricao)
        {
            return $"<Documento><DocModelo>{modelo}</DocModelo><DocNumero>{numero}</DocNumero><DocSerie>{serie}</DocSerie><DocChaAcesso>{chave}</DocChaAcesso>" +
                   $"<DocProtocolo>{protocolo}</DocProtocolo><DocXMLBase64>{xmlBase64}</DocXMLBase64><Situacao><SitCodigo>{codigo}</SitCodigo><SitDescricao>{Escape(descricao)}</SitDescricao></Situacao></Documento>";
        }

        private XmlElement Nota(string cnpj, string modelo, string serie, string numero)
        {
            return Directory.GetFiles(pasta, "*.xml").Select(Carregar).FirstOrDefault(n => n != null && n.GetAttribute("cnpj") == cnpj
                && n.GetAttribute("modelo") == modelo && n.GetAttribute("serie").TrimStart('0') == serie.TrimStart('0') && n.GetAttribute("numero").TrimStart('0') == numero.TrimStart('0'));
        }

        private static XmlElement Carregar(string arquivo)
        {
            var doc = new XmlDocument();
            doc.Load(arquivo);
            return doc.DocumentElement.Name == "Nota" ? doc.DocumentElement : null;
        }

        private int Protocolo()
        {
            var arquivo = Path.Combine(pasta, "protocolo.txt");
            var numero = (File.Exists(arquivo) ? int.Parse(File.ReadAllText(arquivo).Trim()) : 0) + 1;
            File.WriteAllText(arquivo, numero.ToString());
            return numero;
        }

        /// <summary>Check digit of the access key: modulo 11 with weights 2..9 from the right.</summary>
        private static int DigitoVerificador(string chave)
        {
            int soma = 0, peso = 2;
            for (int i = chave.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (chave[i] - '0') * peso;
            var resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        private static string Envelope(string servico, (int codigo, string descricao, string documento) mensagem)
        {
            return $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{SoapNs}\"><soap:Body><{servico}.ExecuteResponse xmlns=\"InvoiCy\"><Invoicyretorno><Mensagem><MensagemItem>" +
                   $"<Codigo>{mensagem.codigo}</Codigo><Descricao>{Escape(mensagem.descricao)}</Descricao>" +
                   (mensagem.documento == null ? "" : $"<Documentos><DocumentosItem><Documento>{Escape(mensagem.documento)}</Documento></DocumentosItem></Documentos>") +
                   $"</MensagemItem></Mensagem></Invoicyretorno></{servico}.ExecuteResponse></soap:Body></soap:Envelope>";
        }

        private static string Escape(string texto)
        {
            return System.Security.SecurityElement.Escape(texto);
        }
    }
}
