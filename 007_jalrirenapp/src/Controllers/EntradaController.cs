/*
 * ASP.NET MVC controller for stock entries: it lists and counts them, prepares new entries and
 * items, recalculates and saves them, changes their status, and reads NF-e invoice XML. Nearly
 * every action forwards to a jalriren.comm client with the session user's token and returns the
 * result as JSON under a fixed property name. Two actions call the remote API over HTTPS directly
 * with a WebClient. The product-line actions keep their working lists in session keys such as
 * "produtos", "pedidoCompra", "produtosEntrada" and "currentProductTrans", so the order of calls
 * matters. For example, SetLinhaProduto writes "pedidoCompra", which PrepareNewItem and
 * SetItensCompra then read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using System.Xml;
using jalriren.app.Helpers;
using jalriren.comm;
using jalriren.entities;

using jalriren.services.core.Helpers;
using Newtonsoft.Json;
using jalriren.comm.Base;
using System.Net;
using System.Web.Configuration;

namespace jalriren.app.Controllers
{
    /// <summary>
    /// Requires an authenticated user, because every data action reads Sessao.Usuario.Token to call
    /// the services.
    /// </summary>
    [Authorize]
    public class EntradaController : Controller
    {
        /// <summary>
        /// Index, Add, Detail and Edit only render the view of the same name, with no model.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Add()
        {
            return View();
        }

        public ActionResult Detail()
        {
            return View();
        }

        public ActionResult Edit()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Get(string codigo)
        {
            // The WebClient is disposed when the using block ends, including when DownloadData
            // throws on an HTTP error status.
            using (var client = new WebClient())
            {
                client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                // The remote API takes the user's session token in a "token" header and the fixed
                // value "sao" in an "Atipo" header; CheckXmlFile sends the same headers.
                client.Headers.Add("token", Sessao.Usuario.Token);
                client.Headers.Add("Atipo", "sao");


                // The host setting is joined to "api/entradas/" with no separator, so the
                // setting's own value decides whether a slash sits between them; codigo is
                // appended as the last path segment.
                var response = client.DownloadData("https://" + WebConfigurationManager.AppSettings["ArpApi.ServicesHost"] + "api/entradas/" + codigo);

                var res = Encoding.UTF8.GetString(response);

                // The body is decoded as UTF-8 and deserialized straight into Entrada; if the API
                // returns an empty body, the value may be null and is returned as such.
                Entrada entrada = JsonConvert.DeserializeObject<Entrada>(res);

                // The entry is returned under the property name PedidoCompra, so callers read it
                // from there.
                return Json(new { PedidoCompra = entrada }, JsonRequestBehavior.AllowGet);
            }

        }

        [HttpPost]
        public ActionResult GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {

            var paginaEntradaClient = new jalriren.comm.BuscarEntrada();

            // Paging (skip, take), the filters and sortExpression are all passed to the search
            // client, which does the filtering.
            var result = paginaEntradaClient.GetAll(
                                                    skip: skip,
                                                    take: take,
                                                    codigo: codigo,
                                                    romaneioSaida: romaneioSaida,
                                                    filialOrigem: filialOrigem,
                                                    terceiro: terceiro,
                                                    emissaoDe: emissaoDe, emissaoAte: emissaoAte,
                                                    valorTotalDe: valorTotalDe, valorTotalAte: valorTotalAte,
                                                    sortExpression: sortExpression, token: Sessao.Usuario.Token);

            // The returned page is re-sorted descending by Codigo on this side, so within one page
            // that order is what the caller sees.
            return Json(new { Pedidos = result.OrderByDescending(p => p.Codigo).ToList() }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult Count(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var buscarClient = new jalriren.comm.BuscarEntrada();
            // Takes the same filters as GetAll, without paging or sorting, so the count describes
            // the whole result set that GetAll pages through.
            var count = buscarClient.Count(codigo: codigo,
                                             romaneioSaida: romaneioSaida,
                                             filialOrigem: filialOrigem,
                                             terceiro: terceiro,
                                             emissaoDe: emissaoDe, emissaoAte: emissaoAte,
                                             valorTotalDe: valorTotalDe, valorTotalAte: valorTotalAte, token: Sessao.Usuario.Token);

            return Json(new { Count = count }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, int skip, int take)
        {
            return Json(new { Itens = ""}, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult CountItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada)
        {
            return Json(new { Itens = ""}, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult PrepareNew()
        {
            // Asks the service for a blank entry preset for the session's branch (CodigoFilial).
            var client = new jalriren.comm.BuscarEntrada();

            var err = new Exception2();

            var entrada = client.PrepareNew(Sessao.Usuario.Token, Sessao.DadosEmpresa.CodigoFilial);
          
            return Json(new { Entrada = entrada, Excpt = err ?? null }, JsonRequestBehavior.AllowGet);

        }

        [HttpPost]
        public ActionResult PrepareNewItem(jalriren.entities.Entrada entrada, string codigoProduto)
        {
            var transpClient = new jalriren.comm.TransportadorCliente();
            // Builds the book address text as "code - name" of the carrier, e.g. code 12 and name
            // Norte give "12 - Norte"; entrada.Transportadora must not be null here.
            entrada.EnderecoLivro = new jalriren.entities.EnderecoLivro(string.Format("{0} - {1}", entrada.Transportadora.Codigo, entrada.Transportadora.Nome));

            // Clears the product list that CompareItens cached, before the item is prepared.
            this.Session["produtosEntrada"] = null;
            List<ItemEntrada> lstItens = null;
            jalriren.comm.ProdutoClient pc = new jalriren.comm.ProdutoClient();


            ItemEntrada item = new ItemEntrada();
            // The branch depends on whether SetLinhaProduto has stored a purchase list in
            // Session["pedidoCompra"]; RemoveSession does not clear that key.
            if (this.Session["pedidoCompra"] != null)
            {
                var entradaClient = new jalriren.comm.EntradaClient();
                var itensClient = new jalriren.comm.BuscarItensClient();
                lstItens = (List<ItemEntrada>)this.Session["pedidoCompra"];
                List<ItemEntrada> copyItens = new List<ItemEntrada>();
                // In this branch the posted entrada, including the EnderecoLivro set above, is
                // replaced by the entry the service prepares for the product and branch.
                entrada = entradaClient.PrepareNewItem(codigoProduto, Sessao.DadosEmpresa.CodigoFilial, Sessao.Usuario.Token);
                // With an empty purchase list, the fresh entry is returned before size data is
                // loaded.
                if (lstItens.Count == 0)
                    return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);
                // Loads size data into the prepared items before quantities are matched against
                // the purchase list.
                entrada.Itens = itensClient.getTamanhos(entrada.Itens, codigoProduto, Sessao.Usuario.Token);
                foreach (var it in entrada.Itens)
                {
                    // Matches each prepared item to the first purchase line with the same product
                    // code that has quantities; lines with null Quantidades never match.
                    var current = lstItens.FirstOrDefault(e => e.Produto.Codigo == it.Produto.Codigo && e.Quantidades != null);
                    if (current != null)
                    {
                        item.Quantidades = current.Quantidades;
                        foreach (var q in current.Quantidades)
                        {
                            // Rewrites each quantity's TamanhoNCodigo through getTamanhoValue
                            // against the prepared items; these objects belong to the session
                            // list, so the change stays in Session["pedidoCompra"].
                            q.TamanhoNCodigo = transpClient.getTamanhoValue(entrada.Itens, q.TamanhoNCodigo);
                        }
                    }
                    if (it.Produto.Cores != null && current != null)
                    {
                        // Takes quantities from the first color of the purchase line that has any.
                        var corCompra = current.Produto.Cores.FirstOrDefault(f => f.Quantidades != null);
                        if (corCompra != null)
                        {
                            foreach (var cor in it.Produto.Cores)
                            {
                                // Every color of the prepared item is given the same Quantidades
                                // list reference, so a later change through one color is seen
                                // through all of them.
                                cor.Quantidades = corCompra.Quantidades;
                                foreach (var q in cor.Quantidades)
                                {
                                    q.TamanhoNCodigo = transpClient.getTamanhoValue(entrada.Itens, q.TamanhoNCodigo);
                                }
                            }
                        }
                        else
                        {
                            var color = current.Produto.New("Cores");
                            color.DAD = current.Produto.DAD;
                            it.Produto.Cores = new List<ItemCompra> { color };
                            it.Produto.Cores = null;
                        }
                    }
                    // Every prepared item is kept, whether or not a purchase line matched it;
                    // copyItens then replaces the item list.
                    copyItens.Add(it);

                }
                entrada.Itens = copyItens;
            }
            else
            {
                // Without a purchase list, the product is added to the posted entry, and
                // GetControlaTamanho then fills size control using the entry's code and branch;
                // entrada.Filial must be set.
                entrada = pc.PrepareNewItem(entrada, codigoProduto, Sessao.Usuario.Token);
                var user = Sessao.Usuario.Token;
                entrada.Itens = transpClient.GetControlaTamanho(entrada.Itens, codigoProduto, user, entrada.Codigo, entrada.Filial.Codigo);
            }

            return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);

        }

        [HttpPost]
        public ActionResult PrepareNewItemByCodigoBarra(jalriren.entities.Entrada entrada, string codigoBarra)
        {
            jalriren.comm.ProdutoClient pc = new jalriren.comm.ProdutoClient();
            // Looks up the product by barcode instead of product code and adds it to the posted
            // entry.
            entrada = pc.PrepareNewItemByCodigoBarra(entrada, codigoBarra, Sessao.Usuario.Token);
            return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult Calculate(jalriren.entities.Entrada entrada)
        {
            jalriren.comm.ProdutoClient pc = new jalriren.comm.ProdutoClient();
            // Totals are recalculated by the service, and the returned entry replaces the posted
            // one.
            entrada = pc.Calculate(entrada, Sessao.Usuario.Token);
            return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult RemoveItem(jalriren.entities.ItemEntrada item)
        {
            // Only echoes the posted item; nothing is removed on the server here.
            return Json(new { ItemEntrada = item }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult CalculateItemPedido(jalriren.entities.ItemPedido item)
        {

            ProdutoClient pc = new ProdutoClient();
            item = pc.CalculateItemPedido(item, Sessao.Usuario.Token);
            return Json(new { ItemPedido = item }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult Save(jalriren.entities.Entrada item)
        {
            jalriren.comm.EntradaClient entradaClient = new comm.EntradaClient();
            // The saved entry returned by the service, not the posted one, is sent back.
            item = entradaClient.Save(item, Sessao.Usuario.Token);
            return Json(new { Entrada = item }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SaveItens(jalriren.entities.Entrada item, List<ItemEntrada> itens)
        {
            jalriren.comm.EntradaClient entradaClient = new comm.EntradaClient();

            // The separately posted item list replaces whatever items came with the entry.
            item.Itens = itens;
            // These two flags are sent as 'S' or 'N' characters; they become 'S' only when no
            // TipoMovimentacao was posted.
            char decrementarEstoque = 'N';
            char baixarOrigem = 'N';
            if (item.TipoMovimentacao != null)
            {
                decrementarEstoque = 'N';
                baixarOrigem = 'N';
                Caixa caixa = CaixaHelper.GetCaixa();

                // Products with sizes but no size control get a single size bucket, TamanhoNCodigo
                // 1, carrying the whole quantity dated at the event time; item.Evento must not be
                // null.
                foreach (var i in item.Itens.Where(i => i.Produto.PossuiTamanho && !i.Produto.ControlaTamanho))
                {
                    i.Itens = new List<TamanhoEntrada>
                    {
                        new TamanhoEntrada{
                            TamanhoNCodigo = 1,
                            Quantidade = i.Quantidade,
                            DataEntregaPlanejada = item.Evento.DataHora,
                            Ativo = true,
                        }
                    };
                }
                // Products without sizes get the same single bucket, so among these items only
                // those with both sizes and size control keep their posted size rows. Example:
                // Quantidade 5 becomes one TamanhoEntrada with TamanhoNCodigo 1 and Quantidade 5.
                foreach (var i in item.Itens.Where(i => !i.Produto.PossuiTamanho))
                {
                    i.Itens = new List<TamanhoEntrada>
                    {
                        new TamanhoEntrada{
                            TamanhoNCodigo = 1,
                            Quantidade = i.Quantidade,
                            DataEntregaPlanejada = item.Evento.DataHora,
                            Ativo = true,
                        }
                    };
                }
            }
            else
            {
                decrementarEstoque = 'S';
                baixarOrigem = 'S';
            }

            ProdutoClient pc = new ProdutoClient();
            // Recalculation runs after the size buckets are built, so the totals take them into
            // account.
            item = pc.Calculate(item, Sessao.Usuario.Token);
            // Saved through the multi-size save with the two flags, the token and the session CRT.
            var entradaRetorno = entradaClient.SaveItensMultitalla(item, decrementarEstoque, baixarOrigem, Sessao.Usuario.Token, Sessao.CRT);
            return Json(new
            {
                Entrada = entradaRetorno
            }, JsonRequestBehavior.AllowGet);
        }


        [HttpPost]
        public ActionResult SaveNewTransferencia(string codigoTransito, List<ItemTransito> itensTransito)
        {
            jalriren.comm.EntradaClient entradaClient = new comm.EntradaClient();
            // Starts from a blank entry for the session's branch and converts each transit item
            // into an entry item.
            Entrada entrada = entradaClient.PrepareNew(Sessao.Usuario.Token, Sessao.DadosEmpresa.CodigoFilial);
            entrada.Itens = itensTransito.Select(it => new ItemEntrada(it)).ToList();
            // The transit is saved before the entry itself; nothing in this method reverts it if a
            // later call throws.
            entrada.Transito = entradaClient.SaveNewTransferencia(codigoTransito, itensTransito, Sessao.CRT, Sessao.DadosEmpresa.CodigoFilial, Sessao.Usuario.Token);

            var notaFiscalClient = new jalriren.comm.NotaFiscalClient();
            entrada.NotaFiscal = notaFiscalClient.PrepareNewTransferencia(Sessao.Usuario.Token);


            // Uses the Normal write-off type; the save below passes 'S' for both flags regardless.
            entrada.TipoMovimentacao = new TipoMovimentacao
            {
                TipoBaixaOperacao = TipoBaixaOperacao.Normal,
            };

            ProdutoClient pc = new ProdutoClient();
            entrada = pc.Calculate(entrada, Sessao.Usuario.Token);
            // Recalculation happens before the save, so the saved entry carries the service's
            // totals.
            var entradaRetorno = entradaClient.SaveItens(entrada, 'S', 'S', Sessao.Usuario.Token, Sessao.CRT);


            return Json(new { Entrada = entradaRetorno }, JsonRequestBehavior.AllowGet);
        }



        [HttpPost]
        public ActionResult CheckXmlFile(string chave)
        {
            // Throws NullReferenceException if the ArpApi.ServicesHost setting is missing.
            var url_api = ConfigurationManager.AppSettings["ArpApi.ServicesHost"].ToString();

            // Unlike Get, this URL adds a slash after the host, and the key is placed as the final
            // path segment.
            var urlTemp = String.Format("https://{0}/StoreFull/api/stf/inbound/consult/key/{1}", url_api, chave);

            string str;

            using (var webClient = new System.Net.WebClient())
            {
                webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                webClient.Headers.Add("token", Sessao.Usuario.Token);
                webClient.Headers.Add("Atipo", "sao");
                str = Encoding.UTF8.GetString(webClient.DownloadData(urlTemp));
            }

            // The API answer is returned as a raw string under DadosConsultaChave, not parsed
            // here.
            return Json(new { DadosConsultaChave = str }, JsonRequestBehavior.AllowGet);

        }



        [HttpPost]
        public ActionResult SaveNewCompras(jalriren.entities.NotaFiscal notaFiscal, List<jalriren.entities.ItemCompra> itensCompras)
        {
            jalriren.comm.EntradaClient entradaClient = new comm.EntradaClient();
            jalriren.comm.NotaFiscalClient notaFiscalClient = new comm.NotaFiscalClient();

            Entrada entrada = new Entrada();
            entrada.NotaFiscal = notaFiscal;
            // Each purchase item is converted to an entry item; itensCompras must not be null.
            entrada.Itens = itensCompras.Select(it => new ItemEntrada(it)).ToList();

            ProdutoClient pc = new ProdutoClient();
            entrada = pc.Calculate(entrada, Sessao.Usuario.Token);
            // Series and entry/exit date are copied again from the posted invoice after Calculate,
            // so those values win over the recalculated ones; the entry/exit date takes the
            // emission date.
            entrada.NotaFiscal.NroSerieNF = notaFiscal.NroSerieNF;
            entrada.NotaFiscal.DataEntradaSaida = notaFiscal.DataEmissao;
            // CFOP and TipoVenda are fixed values for every entry saved here.
            entrada.NotaFiscal.CFOP = new jalriren.entities.CFOP { Codigo = "1102" };
            entrada.NotaFiscal.TipoVenda = 20;

            // Saved with 'S' for both flags, the same values SaveNewTransferencia uses.
            var entradaRetorno = entradaClient.SaveItens(entrada, 'S', 'S', Sessao.Usuario.Token, Sessao.CRT);

            return Json(new { Entrada = entradaRetorno }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SetItensCompra(List<jalriren.entities.ItemCompra> lst)
        {
            // Returns the list that SetLinhaProduto last stored in Session["pedidoCompra"], or
            // null when there is none.
            return Json(new { Itens = this.Session["pedidoCompra"] }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Parses an XML string into a DataSet with an inferred schema and returns its first table,
        /// or null when inference yields no tables.
        /// </summary>
        public static DataTable BuildDataTableFromXml(string Name, string XMLString)
        {
            DataSet dataSet = new DataSet(Name);

            // Encoding.ASCII turns every non-ASCII character into '?' before parsing, so accented
            // text does not survive.
            var byteArray = Encoding.ASCII.GetBytes(XMLString);
            var ms = new MemoryStream(byteArray);

            // DTDs are ignored and no resolver is set, so no external entity or DTD is fetched
            // while reading.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            dataSet.ReadXml(XmlReader.Create(ms, settings), XmlReadMode.InferSchema);

            if (dataSet.Tables.Count > 0)
            {

                return dataSet.Tables[0];
            }

            return null;
        }
        [HttpPost]
       public ActionResult CompareItens()
        {
            // The raw request body is read as the NF-e XML document.
            var sr = new StreamReader(this.Request.InputStream);
            var stream = sr.ReadToEnd();
            string CNPJEmit = "";

            XmlDocument doc = new XmlDocument();
            // No resolver is set, so LoadXml fetches no external resources.
            doc.XmlResolver = null;
            doc.LoadXml(stream);

            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("a", "http://www.portalfiscal.inf.br/nfe");

            XmlNode root = doc.DocumentElement;
            // The root element must have an NFe child in the portalfiscal namespace; if any node
            // on the path down to emit/CNPJ is missing, SelectSingleNode returns null and the next
            // call throws NullReferenceException.
            XmlNode infNFe = root.SelectSingleNode("a:NFe/a:infNFe", nsmgr);
            XmlNode emit = infNFe.SelectSingleNode("a:emit", nsmgr);
            XmlNode cnpj = emit.SelectSingleNode("a:CNPJ", nsmgr);
            CNPJEmit = cnpj.InnerText;



            // Both lists are read from the form fields "produtos" and "produtosAlterados" as JSON.
            var produtos = JsonConvert.DeserializeObject<List<jalriren.entities.ItemCompra>>(this.Request.Params["produtos"]);

            var produtosAlterados = JsonConvert.DeserializeObject<List<jalriren.entities.ItemCompra>>(this.Request.Params["produtosAlterados"]);



            // Caches the raw "produtos" JSON string, which PrepareNewItem and the product-line
            // actions later clear.
            this.Session["produtosEntrada"] = this.Request.Params["produtos"];

            jalriren.comm.EntradaClient entradaClient = new comm.EntradaClient();

            // Builds entry items from the altered products and the full XML text.
            var itensEntrada = entradaClient.BuildItemEntradaNotaXML(produtosAlterados, stream);

            var transportadorCliente = new jalriren.comm.TransportadorCliente();

            // The carrier is looked up by the issuer's CNPJ taken from the XML.
            var codigoTransportador = transportadorCliente.GetCodigoTransportador(CNPJEmit);

            jalriren.comm.DepositoClient depositoCliente = new jalriren.comm.DepositoClient();
            var classificacoesDeposito = depositoCliente.GetAllClassificacoesDeposito( Sessao.Usuario.Token);

            // The response always has ProdutoTransportador 0 and the server's current time as
            // DataEntrada.
            return Json(new { ProdutoTransportador = 0, DataEntrada = DateTime.Now, TransportadorSelecionado = codigoTransportador, ClassificacoesDeposito = classificacoesDeposito }, JsonRequestBehavior.AllowGet);



        }



        [HttpPost]
        public ActionResult SetCancelada(string codigo)
        {
            var entradaClient = new jalriren.comm.EntradaClient();
            // SetCancelada, SetConferida and SetEncerrada differ only in the Status value passed
            // to SaveStatus; each returns the entry the service sends back.
            var entrada = entradaClient.SaveStatus(codigo, Status.Cancelada, Sessao.Usuario.Token, Sessao.CRT);
            return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SetConferida(string codigo)
        {
            var entradaClient = new jalriren.comm.EntradaClient();
            var entrada = entradaClient.SaveStatus(codigo, Status.Conferida, Sessao.Usuario.Token, Sessao.CRT);
            return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SetEncerrada(string codigo)
        {
            var entradaClient = new jalriren.comm.EntradaClient();
            var entrada = entradaClient.SaveStatus(codigo, Status.Encerrada, Sessao.Usuario.Token, Sessao.CRT);
            return Json(new { Entrada = entrada }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetAllSerieEntrada()
        {
            var c = new jalriren.comm.EntradaClient();
            var lst = c.GetSeriesPorFilial(token: Sessao.Usuario.Token);
            // Json without AllowGet refuses GET requests, and the action accepts only POST anyway.
            return Json(new { Series = lst });
        }


        #region IONIC - 31 de Maio de 2022
        [HttpPost]
        public ActionResult GetLinhaProduto(string produto, string cor, List<ItemCompra> produtos)
        {
            ItemCompra p = null;
            // cPro is the first line with the product code; unlike the searches below, it does not
            // check Produto for null.
            var cPro = produtos.Where(c => c.Produto.Codigo == produto).FirstOrDefault();
            // With a color, the line for that product and color is preferred; otherwise, or if
            // none matches, the first line for the product is used.
            if (cor != null)
                p = produtos.Where(c => c.Produto != null && c.Produto.Codigo == produto && c.Cor != null && c.Cor.Codigo == cor).FirstOrDefault();
            if (p == null)
                p = produtos.Where(c => c.Produto != null && c.Produto.Codigo == produto).FirstOrDefault();
            jalriren.comm.EntradaClient ec = new jalriren.comm.EntradaClient();
            this.Session["produtosEntrada"] = null; //remove session 
            #region prepara produtos
            if (cor != null)
            {
                var corsClient = new jalriren.comm.BuscarProdutoClient();
                // Colors are loaded again from the service, with one call each for p and for cPro,
                // both by cPro's product code.
                p.Produto.Cores = corsClient.GetProdutosByCores(cPro.Produto.Codigo, Sessao.Usuario.Token);
                cPro.Produto.Cores = corsClient.GetProdutosByCores(cPro.Produto.Codigo, Sessao.Usuario.Token);
            }
            #endregion
            ec.Entrada.Itens = new List<ItemEntrada>();
            var tamanhoClient = new jalriren.comm.TamanhoClient();

            // The size grade comes from p's product, and each size yields one TamanhoCompra.
            List<jalriren.entities.Tamanho> t = tamanhoClient.GetTamanhoGradeProduto(p.Produto.Codigo, Sessao.Usuario.Token);
            if (cor != null)
            {
                // The selected color's sizes are reset to zero quantities from the grade, on both
                // p and cPro; FirstOrDefault followed by .Tamanhos throws when that color is
                // absent.
                p.Produto.Cores.Where(c => c.Cor.Codigo == cor).FirstOrDefault().Tamanhos = (from d in t
                                                                                             select new jalriren.entities.TamanhoCompra
                                                                                             {
                                                                                                 Quantidade = 0,
                                                                                                 TamanhoNCodigo = d.TamanhoNCodigo,
                                                                                                 Codigo = d.Codigo,
                                                                                                 Descricao = d.Descricao
                                                                                             }).ToList();
                cPro.Produto.Cores.Where(c => c.Cor.Codigo == cor).FirstOrDefault().Tamanhos = (from d in t
                                                                                                select new jalriren.entities.TamanhoCompra
                                                                                                {
                                                                                                    Quantidade = 0,
                                                                                                    TamanhoNCodigo = d.TamanhoNCodigo,
                                                                                                    Codigo = d.Codigo,
                                                                                                    Descricao = d.Descricao
                                                                                                }).ToList();
            }

            // With cor null, this selects colors whose Cor.Codigo is null. For each selected
            // color, the sizes are rebuilt, and each size's quantity is copied from cPro's first
            // color by trimmed TamanhoNCodigo; First throws if that color lacks a grade size.
            foreach (var prod in p.Produto.Cores.Where(c => c.Cor.Codigo == cor))
            {
                prod.Tamanhos = new List<TamanhoCompra>();
                foreach (var catalogo in t)
                {
                    prod.Tamanhos.Add(new jalriren.entities.TamanhoCompra
                    {
                        Quantidade = cPro.Produto.Cores.First().Tamanhos.Where(c => c.TamanhoNCodigo.Trim() == catalogo.TamanhoNCodigo.Trim()).First().Quantidade,
                        TamanhoNCodigo = catalogo.TamanhoNCodigo,
                        Descricao = catalogo.Descricao,
                    });

                }

            }
            // The full posted list is kept for SetLinhaProduto, while only the chosen line is
            // returned.
            this.Session["produtos"] = produtos; // grava os na session
            return Json(new { Produtos = new List<ItemCompra> { p } }, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public ActionResult SetLinhaProduto(List<ItemCompra> produtosAlterados, List<ItemCompra> produtos)
        {
            // A list stored in session takes precedence over the posted produtos.
            if (this.Session["produtos"] != null)
                produtos = (List<ItemCompra>)this.Session["produtos"];
            var produtosJahExistentes = produtos;
            decimal totalItens = 0;
            foreach (var p in produtosAlterados)
            {
                if (p.Produto.Cores != null)
                {

                    foreach (var c in p.Produto.Cores)
                    {
                        // Colors with a negative Quantidade are skipped entirely.
                        if (c.Quantidade >= 0)
                        {
                            var pro = produtos.Where(d => d.Produto.Codigo == p.Produto.Codigo && d.Cor.Codigo == c.Cor.Codigo).FirstOrDefault();
                            if (pro != null)
                            {
                                foreach (var tama in c.Tamanhos)
                                {
                                    // Negative size quantities are clamped to 0 before being
                                    // copied and summed.
                                    tama.Quantidade = tama.Quantidade < 0 ? 0 : tama.Quantidade;
                                    var prod = pro.Produto.Cores.Where(d => d.Cor.Codigo == c.Cor.Codigo).FirstOrDefault().Tamanhos.Where(d => d.TamanhoNCodigo == tama.TamanhoNCodigo).FirstOrDefault();
                                    if (prod != null)
                                        prod.Quantidade = tama.Quantidade;
                                    else
                                    {
                                        // When the size is not found, an entry made by
                                        // Produto.New("Cores") is appended to the line's colors,
                                        // and the quantity is still counted in the total.
                                        var pr = pro.Produto.New("Cores");
                                        pro.Produto.Cores.Add(pr);
                                    }
                                    // Example: sizes of -2, 3 and 4 add 0 + 3 + 4 = 7 to
                                    // totalItens.
                                    totalItens += tama.Quantidade;
                                }
                            }
                        }

                    }
                }
            }
            // produtosJahExistentes is the same list as produtos. The last element is overwritten
            // by the first altered item only when it sits at index 1000 and has no Produto.
            if (produtosJahExistentes.Count > 0 && produtos.IndexOf(produtos.Last()) == 1000 && produtos.Last().Produto == null)
            {
                produtos[produtos.IndexOf(produtos.Last())] = produtosAlterados[0];
            }


            this.Session["produtos"] = produtos;
            // Storing the list under "pedidoCompra" makes PrepareNewItem take its purchase-order
            // branch on its next call.
            this.Session["pedidoCompra"] = produtos;
            
            return Json(new
            {
                ProdutosCompra = produtos,
                TotalItens = totalItens,
                TotalParaItensBonificados = produtos,
                TotalParaPedidosCliente = produtos
            }, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public ActionResult AddProdutoCegoCompra(string codigo, List<ItemCompra> produtos)
        {
            // A posted list of exactly 1000 entries is replaced by an empty one before the new
            // product is added; a null list throws on Count.
            if (produtos.Count == 1000)
                produtos = new List<ItemCompra>();
            jalriren.comm.EntradaClient ec = new jalriren.comm.EntradaClient();
            ec.Entrada.Itens = new List<ItemEntrada>();
            var tamanhoClient = new jalriren.comm.TamanhoClient();
            var produtoClient = new jalriren.comm.ProdutoCompraClient();
            List<jalriren.entities.Tamanho> t = tamanhoClient.GetTamanhoGradeProduto(codigo, Sessao.Usuario.Token);
            var ItemCompra = produtoClient.GetProdutoCategoria(codigo, Sessao.Usuario.Token);
            // Colors with code "0" are dropped from the fetched product before it is appended.
            ItemCompra.Produto.Cores = ItemCompra.Produto.Cores.Where(c => c.Cor.Codigo != "0").ToList();
            produtos.Add(ItemCompra);
            this.Session["produtosEntrada"] = null; //remove session 
            this.Session["produtos"] = produtos;
            // Returns the whole list together with the item just added, and the list is also saved
            // in Session["produtos"].
            return Json(new { Produtos = produtos, ItemCompraProduto = ItemCompra }, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public ActionResult AlteratipoMoovimentacao(jalriren.entities.TipoMovimentacao tipoMovimentacao)
        {
            var prodCompra = new jalriren.comm.ItemCompraClient();
            // Whatever setTipoMovimentacao returns is passed back as Obj.success.
            var produtos = prodCompra.setTipoMovimentacao(tipoMovimentacao);

            return Json(new { Obj = new { success = produtos } }, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public ActionResult AddProdutoCegaEntrada(string codigo, string cor, string codigoTabelaPreco, List<ItemTransito> produtos, string codigoTransito)
        {
            // Uses the same 1000-entry reset as AddProdutoCegoCompra.
            if (produtos.Count == 1000)
                produtos = new List<ItemTransito>();
            jalriren.comm.EntradaClient ec = new jalriren.comm.EntradaClient();
            ec.Entrada.Itens = new List<ItemEntrada>();
            var produtoClient = new jalriren.comm.BuscarProdutoClient();
            jalriren.entities.Produto t = produtoClient.Get(codigo, Sessao.Usuario.Token);
            // Only the call's effect on the product is used; its return value is discarded.
            t.GetGradeMatrix();
            // The new transit item has an empty color and points to the transit given by
            // codigoTransito.
            produtos.Add(new ItemTransito
            {
                Produto = t,
                Cor = new jalriren.entities.Cor
                {
                },
                Transito = new jalriren.entities.Transito
                {
                    Codigo = codigoTransito
                }
            });
            // In the first color of the product, quantities with no TamanhoNCodigo get 1. This
            // needs at least one color with a non-null Quantidades list.
            produtos.Last().Produto.Cores[0].Quantidades.Where(c => c.TamanhoNCodigo == null).ToList().ForEach(c => c.TamanhoNCodigo = 1);
            if (Session["currentProductTrans"] != null)
            {
                Session.Remove("currentProductTrans");
            }
            // The product just added becomes the only value under "currentProductTrans".
            Session["currentProductTrans"] = produtos.Last();
            this.Session["produtosEntrada"] = null; //remove session 
            this.Session["produtos"] = produtos;
            return Json(new { Produtos = produtos }, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public ActionResult AddProdutoCega(string codigo, string cor, string codigoTabelaPreco, List<ItemTransito> produtos, List<ItemTransito> itensOriginais)
        {
            // The original items are appended after the posted ones, and a list is created when
            // produtos is null; with no originals and no produtos, null is stored in session.
            if (itensOriginais != null)
                if (itensOriginais.Count > 0)
                {
                    foreach (var itr in itensOriginais)
                    {
                        if (produtos == null)
                            produtos = new List<ItemTransito>();
                        produtos.Add(itr);
                    }
                }

            jalriren.comm.EntradaClient ec = new jalriren.comm.EntradaClient();
            ec.Entrada.Itens = new List<ItemEntrada>();
            var tamanhoClient = new jalriren.comm.TamanhoClient();
            List<jalriren.entities.Tamanho> t = tamanhoClient.GetTamanhoGradeProduto(codigo, Sessao.Usuario.Token);
            var produtoClient = new jalriren.comm.BuscarProdutoClient();
            jalriren.entities.Produto prod = produtoClient.Get(codigo, Sessao.Usuario.Token);
            // Throws NullReferenceException when the product has no color whose Codigo equals cor.
            var q = prod.Cores.Where(c => c.Codigo == cor).FirstOrDefault().Tamanhos;
            foreach (var p in q)
            {
                // Adds one zero-quantity entry line per size, dated now, using the given price
                // table and the user's UF.
                p.Quantidades.Add(new Quantidade
                {
                    Codigo = p.Codigo,
                    Data = DateTime.Now,
                    EntradaSaida = jalriren.entities.EntradaSaida.Entrada,
                    Quantidade = 0,
                    TabelaPreco = new jalriren.entities.TabelaPreco { Codigo = codigoTabelaPreco },
                    TamanhoNCodigo = p.TamanhoNCodigo,
                    Ativo = true,
                    UF = new jalriren.entities.UF { Codigo = Sessao.Usuario.UFCodigo },
                });
            }

            // After this the product keeps only the requested color.
            prod.Cores = prod.Cores.Where(c => c.Codigo == cor).ToList();
            if (Session["currentProductTrans"] != null)
            {
                Session.Remove("currentProductTrans");
            }
            // A product is stored under "currentProductTrans" only when IdControleLote is above 0;
            // otherwise the key stays removed.
            if (prod.IdControleLote > 0)
            {
                Session.Add("currentProductTrans", prod);
            }
            this.Session["produtosEntrada"] = null; //remove session 
            this.Session["produtos"] = produtos;
            return Json(new { Produtos = produtos }, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Clears six session keys used by the entry screens; "pedidoCompra" is not among them.
        /// </summary>
        public ActionResult RemoveSession()
        {
            Session.Remove("produtosEntrada");
            Session.Remove("CodFornec");
            Session.Remove("currentProductTrans");
            Session.Remove("ListFornec");
            Session.Remove("produtosTransferencia");
            Session.Remove("produtos");
            return Json(new
            {
                Ok = true
            }, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
