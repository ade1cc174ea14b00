/*
 * Serves the product screens as JSON endpoints behind authentication: product lookup by code or
 * reference, paged and counted searches with branch stock, price and stock by scanned barcode,
 * monthly sales for a chart, sales by brand and day, and preparing and printing labels. Most
 * actions build a service, make one call and return its result through Json. Scanned values go
 * through GetBarra or GetBarraConsulta, which strip fixed characters before looking up the
 * CodigoBarra. The price, stock and consultation actions then read that barcode's Produto, Cor and
 * TabelaPreco. The label actions build EtiquetaProduto lists and hand them to WordService, which
 * is rooted at the site's physical folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.services.service;
using jalriren.entities.extended;
using Cor = jalriren.entities.extended.Cor;
using Newtonsoft.Json;
using System.Xml;
using System.IO;

namespace jalriren.app.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, so anonymous requests are refused before any
    /// service is built.
    /// </summary>
    [Authorize]
    public class ProdutoController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Loads the product by its code and renders the Index view with it as the model, so one
        /// view serves both the empty page and a detail page.
        /// </summary>
        public ActionResult Detail(string id)
        {
            ProdutoService service = new ProdutoService();

            Produto res = service.GetById(id);

            return View("Index", res);
        }


        /// <summary>
        /// The code is tried first as a product code and then as a reference, so the client gets a
        /// null JSON body only when both lookups miss.
        /// </summary>
        [HttpPost]
        public ActionResult Get(string codigo)
        {
            ProdutoService service = new ProdutoService();

            Produto res = service.GetById(codigo);
            
            if (res == null)
            {
               res = service.GetByReferencia(codigo);
            }
            return Json(res);
        }

        [HttpPost]
        public ActionResult GetByReferencia(string codigo)
        {
            ProdutoService service = new ProdutoService();

            Produto res = service.GetByReferencia(codigo);

            return Json(res);
        }

        /// <summary>
        /// Only active types are listed. AllowGet is required because MVC refuses to return JSON to
        /// a GET request without it, and GetVariacao below follows the same rule for variations.
        /// </summary>
        [HttpGet]
        public ActionResult GetTipoProduto() {
            var service = new TipoProdutoService();
            var list = service.GetAllAtivos();
            return Json(list, JsonRequestBehavior.AllowGet);
        }


        [HttpGet]
        public ActionResult GetVariacao() {
            var service = new VariacaoService();
            var list = service.GetAllAtivos();
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetEstoqueGerente(string codigo, string filial, int transito)
        {

            // Both codigo and filial must be non-blank. If either is missing the action returns
            // null, which MVC sends as an empty response rather than JSON.
            if (!(string.IsNullOrWhiteSpace(codigo) || string.IsNullOrWhiteSpace(filial)))
            {
                EstoqueService service = new EstoqueService();
                Produto res = service.GetByCodigoByFilial(codigo, filial, transito);
            
            return Json(res);
            }
            return null;
        }

        /// <summary>
        /// Returns one page of the search, with skip and take choosing the page; Count, given the
        /// same filters, gives the total for paging.
        /// </summary>
        [HttpPost]
        public ActionResult GetAll(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, string sortexpression, int skip, int take)
        {
            
            var produtoService = new ProdutoService();
            // Arguments follow the service's own order, which puts sortexpression before filial,
            // unlike this action's parameter list.
            var listProd = produtoService.GetAll(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, sortexpression, filial, skip, take);

            
            return Json(listProd);
        }

        /// <summary>
        /// Stock variant of the search, with transito handed to the service along with the filters.
        /// CountEstoque and CountQtdPecasEstoque take the same filter set and give the row total
        /// and the piece total.
        /// </summary>
        [HttpPost]
        public ActionResult GetAllEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito, string sortexpression, 
            int skip, int take)
        {
            var est = new EstoqueService();
            var list = est.GetProdutoByFilterGerente(chaves,codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito, sortexpression, skip, take);
            
            return Json(list);
        }

        [HttpPost]
        public ActionResult Count(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial)
        {
            var service = new ProdutoService();
            var res = service.Count(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial);
            
            return Json(res);
        }
        [HttpPost]
        public ActionResult CountEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            var service = new EstoqueService();
            var res = service.CountProdutoByFilterGerente(chaves,codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito);
            
            return Json(res);
        }

        /// <summary>
        /// This action has no verb attribute, and Json is called without AllowGet, so MVC answers
        /// only POST callers with the total.
        /// </summary>
        public ActionResult CountQtdPecasEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            var service = new EstoqueService();
            var res = service.CountQtdPecasByFilterGerente(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito);
           
            return Json(res);
        }

         
        
        /// <summary>
        /// Builds chart points for January to December of the current year from the product's sales
        /// returned by GetVendasAno.
        /// </summary>
        [HttpPost]
        public ActionResult GetDataChartVendasAno(string codigo)
        {
            ProdutoVendidoService serv = new ProdutoVendidoService();

            var lista = serv.GetVendasAno(codigo);

            var datesOfYear = new List<DateTime>();
            // The start comes from the server clock, so the month labels always cover the server's
            // current calendar year.
            var start = new DateTime(DateTime.Now.Year, 1, 1);

            for (var i = 0; i < 12; ++i)
                datesOfYear.Add(start.AddMonths(i));

            List<DataChart> result = new List<DataChart>();
            
            foreach (var d in datesOfYear)
            {
                // Records are matched by month number alone. A month with sales yields one point
                // per matching record, so two March records give two March points. A month with no
                // sales yields a single point with Valor and Qtd set to 0, so every month is
                // present. StrMes is the abbreviated month name in the server's current culture.
                if (lista.Count(x => x.Mes == d.Month) > 0)
                    lista.Where(x => x.Mes == d.Month).ToList().ForEach(x => result.Add(new DataChart
                    {
                        Mes = d.Month,
                        StrMes = d.ToString("MMM"),
                        Valor = x.Valor,
                        Qtd = x.Qtd,
                    }));
                else
                    result.Add(new DataChart
                    {
                        Mes = d.Month,
                        StrMes = d.ToString("MMM"),
                        Valor = 0,
                        Qtd = 0,
                    });
            }

            // The points are wrapped with code "0" and the message that MessageDictionary holds
            // for that code.
            return Json(new { data = result, message = MessageDictionary.get("0"), code = "0" });
        }

        [HttpPost]
        public ActionResult GetCodigoBarra(string codigoBarra)
        {
            var res = GetBarra(codigoBarra);
           
            return Json(res);
        }

        /// <summary>
        /// Resolves the scanned value, then reads the price row for the barcode's own price table,
        /// product, size and colour. BuscarReferencia runs before serialisation, so whatever it
        /// fills in reaches the client along with the price. An unknown barcode returns JSON null.
        /// </summary>
        [HttpPost]
        public ActionResult GetPreco(string codigoBarra)
        {
            var service = new PrecoService();
            CodigoBarra barra = GetBarra(codigoBarra);
                                    
            if (barra != null)
            {
                Preco res = service.GetByTabelaPrecoCodigo(barra.TabelaPreco.Codigo, barra.Produto.Codigo, barra.Tamanho.Posicao, barra.CorProduto.Codigo);
#pragma warning disable 618
                barra.BuscarReferencia();
#pragma warning restore 618
                return Json(new { codigoBarra = barra, preco = res });
            }
            return Json(null);
        }

        /// <summary>
        /// Resolves the scanned value as GetPreco does and returns the colours with their prices
        /// from the barcode's own price table. An unknown barcode returns JSON null.
        /// </summary>
        public ActionResult GetPrecoCores(string produto)
        {
            var service = new PrecoService();
            CodigoBarra barra = GetBarra(produto);

            if (barra != null)
            {
                List<Cor> res = service.GetCorePrecoByTabelaPrecoProduto(barra.TabelaPreco.Codigo, barra.Produto.Codigo);

                return Json(new { codigoBarra = barra, preco = res });
            }
            return Json(null);
        }


        public ActionResult GetPrecoCoresByTabelaPreco(string produto, string tabelaPreco)
        {
            var service = new PrecoService();
            CodigoBarra barra = GetBarra(produto);

            if (barra != null)
            {                
                // The price table comes from the request, not from the barcode. The barcode only
                // identifies the product, so that product can be priced against any table.
                List<Cor> resCores = service.GetCorePrecoByTabelaPrecoProduto(tabelaPreco, barra.Produto.Codigo);

                return Json(new { codigoBarra = barra, preco = resCores });
            }
            return Json(null);
        }



        /// <summary>
        /// Returns the product's stock per size for the scanned value.
        /// </summary>
        [HttpPost]
        public ActionResult GetEstoque(string codigoBarra)
        {
            var service = new EstoqueService();
            CodigoBarra barra = GetBarra(codigoBarra);

            if (barra != null)
            {

                List<EstoqueTamanho> res = service.GetEstoqueProduto(barra.Produto.Codigo);

                // Sizes holding less than one piece are dropped, and every remaining row has its
                // CodigoBarra blanked before serialisation.
                res = res.Where(a => a.Quantidade >= 1).ToList();
                res.ForEach(x => x.CodigoBarra = "");
                // The total adds the Qtd of every EstoqueProduto under every kept size. For
                // example, one size with branch rows of 2 and 1 plus another size with 4 gives 7.
                int totalEstoque = res.Sum(a => a.EstoqueProduto.Sum(b => b.Quantidade));

                return Json(new { codigoBarra = barra, estoque = res, quantidade = totalEstoque });
            }

            // For an unknown barcode the response keeps the same shape: an empty stock list, with
            // quantidade as the string "0" rather than a number.
            return Json(new { codigoBarra = barra, estoque = new List<EstoqueTamanho>(), quantidade = "0" });
            
        }

        /// <summary>
        /// Does the same lookup as GetEstoque, but an unknown barcode returns JSON null.
        /// </summary>
        public ActionResult GetEstoqueProduto(string produto)
        {
            var service = new EstoqueService();
            CodigoBarra barra = GetBarra(produto);

            if (barra != null)
            {
                List<EstoqueTamanho> res = service.GetEstoqueProduto(barra.Produto.Codigo);

                // Sizes are filtered and barcodes blanked only when the barcode's price table is
                // the default one. Otherwise every size, empty ones included, is returned with its
                // barcode.
                if (barra.TabelaPreco.Default)
                {
                    res = res.Where(a => a.Quantidade >= 1).ToList();
                    res.ForEach(x => x.CodigoBarra = "");
                }
                int totalEstoque = res.Sum(a => a.EstoqueProduto.Sum(b => b.Quantidade));

                return Json(new { codigoBarra = barra, estoque = res, quantidade = totalEstoque });
            }

            return Json(null);
        }

        /// <summary>
        /// Resolves the value through GetBarraConsulta, which may swap in the highest price table,
        /// then asks ConsultaService about the product and colour.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsulta(string codigoBarra)
        {
            var service = new ConsultaService();
            var barra = GetBarraConsulta(codigoBarra);

            if (barra != null)
            {
                var res = service.GetConsulta(barra.Produto.Codigo, barra.CorProduto.Codigo);
                // Json.NET serialises the result first, ignoring reference loops between entities,
                // and Json then wraps that text. The client therefore receives a JSON string that
                // must be parsed again. An unknown barcode yields null, which is an empty
                // response.
                return Json(JsonConvert.SerializeObject(new { codigoBarra = barra, consulta = res }, Newtonsoft.Json.Formatting.Indented,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }

            return null;
        }

        [HttpPost]
        public ActionResult GetConsultaByTabelaPreco(string codigoBarra, string tabelaPreco)
        {
            var service = new ConsultaService();
            var barra = GetBarraConsulta(codigoBarra);
            if (barra != null)
            {
                var res = service.GetConsultaByTabelaPreco(barra.Produto.Codigo, barra.CorProduto.Codigo, tabelaPreco);
                // The objects go straight to Json, so the client gets a plain JSON object, unlike
                // GetConsulta and GetConsultaByTabelaPrecoWithReferencia.
                return Json(new { codigoBarra = barra, consulta = res });
            }


            return null;
        }

        [HttpPost]
        public ActionResult GetConsultaByTabelaPrecoWithReferencia(string codigoBarra, string tabelaPreco)
        {
            var service = new ConsultaService();
            var barra = GetBarraConsulta(codigoBarra);
            if (barra != null)
            {
                // BuscarReferencia must run before the service call, because barra.Referencia is
                // passed to that call.
                barra.BuscarReferencia();
                var res = service.GetConsultaByTabelaPrecoWithReferencia(barra.Produto.Codigo, barra.CorProduto.Codigo, tabelaPreco, barra.Referencia);
                return Json(JsonConvert.SerializeObject(new { codigoBarra = barra, consulta = res }, Newtonsoft.Json.Formatting.Indented,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore}));
            }

            return null;
        }

        /// <summary>
        /// Answers which price label applies to a product, colour and size; if no barcodes are
        /// found, the action returns null, which is an empty response.
        /// </summary>
        [HttpPost]
        public ActionResult GetCodigosBarras(string tamanho, string cor,string produto)
        {
            var service = new CodigoBarraService();
            var res = service.GetCodigosBarrasByProdutoByTamanho(produto, cor, tamanho);
            if (res == null)
                return null;
            
            var trocaSerivce = new TrocaProdutoService();
            ParametroTrocaProduto par = trocaSerivce.Get();

            // When price-table switching is off in the exchange parameters, the answer is the
            // Default flag of the first barcode found.
            if (!par.TrocaTabelaPreco)
            {
                return Json(res.FirstOrDefault().TabelaPreco.Default);
            }

            // Barcodes are grouped by price table. If there is only one group, that table is
            // returned. Two or more groups, for example the default table plus one other, return
            // the text "Promoção".
            var listprecos = res.GroupBy(x => x.TabelaPreco).ToArray();

            var strpreco = "";

            if (listprecos.Length < 2)
            {
                return Json(res.FirstOrDefault().TabelaPreco);
            }

            strpreco = "Promoção";
            return Json(strpreco);
        }

        [HttpPost]
        public ActionResult GetCodigosBarrasByTabelaPreco(string tamanho, string cor, string produto, string tabelaPreco)
        {
            var service = new CodigoBarraService();
            var res = service.GetCodigosBarrasByProdutoByTamanhoByTabelaPreco(tamanho, cor, produto, tabelaPreco);

            return Json(res);
        }

        /// <summary>
        /// For each requested product, colour and size, this finds the barcode, fills its reference
        /// and collects it; items with no barcode are skipped. CompareResults then works over the
        /// whole collection, and the answer is a Json.NET string, as in GetConsulta.
        /// </summary>
        [HttpPost]
        public ActionResult GetAllItemsConsulta(List<ItemConsulta> itensConsulta)
        {
            var service = new CodigoBarraService();
            var list = new List<CodigoBarra>();
            foreach (var it in itensConsulta)
            {
                var barra = service.GetByCodigoProdutoTamanho(it.Produto, it.CorProduto, it.Tamanho);
                if (barra != null)
                {
                    barra.BuscarReferencia();
                    list.Add(barra);
                }
            }

            return Json(JsonConvert.SerializeObject(new { consulta = new ConsultaService().CompareResults(list) }, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
        }

        /// <summary>
        /// Reports sales by brand and by day over the given period and filters.
        /// </summary>
        [HttpPost]
        public ActionResult GetProdutoVendido(DateTime? inicio, DateTime? fim, string filial,string grife, string colecao, string grupo, string produto,string terminal)
        {
            var service = new ProdutoVendidoService();
            // Both inicio and fim must be sent, because .Value throws on null. Each is widened to
            // the first or last second of its day, so a one-day range covers the whole day.
            var list = service.GetProdutoByFilter(AbsoluteInicio(inicio.Value),AbsoluteFim(fim.Value),filial, grife, colecao, grupo, produto,terminal);

            // Records are grouped by brand name and the VendaDevolucao flag, then each group is
            // split by calendar day, and finally the groups are regrouped by brand name. A brand
            // with both sales and returns therefore gets one entry with two vendas items.
            var retorno =
                (from s in
                    (from t in list
                        group t by new {Nome = t.Produto.Grife, t.VendaDevolucao} into g
                        select new
                        {
                            nomeGrife = g.Key.Nome,
                            venda = g.Key.VendaDevolucao,
                            data = (from r in g
                                group r by new {r.Data.Date} into c
                                select new
                                {
                                    // Each day entry carries the date, the quantity sum and the
                                    // value sum. The value sum is formatted as currency text in
                                    // the server's culture, so it is a string, not a number.
                                    dtsomvenda = c.Key.Date,
                                    valor = c.Sum(v => v.Total).ToString("C2"),
                                    qtd = c.Sum(v => v.Quantidade)
                                })
                        })
                    group s by s.nomeGrife into f
                    select new
                    {
                        grife = f.Key,
                        vendas = from x in f select x
                    }).ToList();

            return Json(retorno);
        }

        /// <summary>
        /// Turns a scanned value into the lookup key: it removes the first three characters (the
        /// literal's length), strips asterisks, then drops the last two characters. For example,
        /// 284123456*78 becomes 123456*78, then 12345678, then 123456. The value needs at least two
        /// characters left after the first three and the asterisks are removed; otherwise it
        /// throws.
        /// </summary>
        private static jalriren.entities.CodigoBarra GetBarra(string codigoBarra)
        {
            var service = new CodigoBarraService();
            codigoBarra = codigoBarra.Remove(0, "284".Length).Replace("*", "");
            codigoBarra = codigoBarra.Substring(0, codigoBarra.Length - 2);

            var barra = service.GetByCodigoProdutoCor(codigoBarra);
            return barra;
        }

        /// <summary>
        /// Only a 13-character value has its first three characters removed and its asterisks
        /// stripped, turning a 13-character scan into a 10-character key. Any other value is looked
        /// up as sent. Unlike GetBarra, no trailing characters are dropped.
        /// </summary>
        private static jalriren.entities.CodigoBarra GetBarraConsulta(string codigoBarra)
        {
            var service = new CodigoBarraService();
            if (codigoBarra.Length == 13)
                codigoBarra = codigoBarra.Remove(0, "284".Length).Replace("*", "");
            

            var barra = service.GetByCodigoProdutoCor(codigoBarra);
            var srcParam = new ParametroService().Get();

            // With the PrecoMaxTablet parameter on, the found barcode's price table is replaced by
            // the one TabelaPrecoService reports as the maximum. Every consultation through this
            // helper then prices against that table.
            if (srcParam.PrecoMaxTablet && barra != null)
            {
                barra.TabelaPreco = new TabelaPrecoService().GetMaxValue();
            }

            return barra;
        }

        /// <summary>
        /// Returns a product's price and its stock by shop, branch and size, found by reference.
        /// </summary>
        [HttpPost]
        public ActionResult GetProdutoEPreco(string referencia, string tabelaPreco)
        {
            var barraService = new CodigoBarraService();
            var barras = barraService.GetByReferencia(referencia);
            // An empty tabelaPreco selects the default barcode; otherwise the barcode on the named
            // table is taken. If nothing matches, the action returns JSON null.
            var barra = barras.FirstOrDefault(a => (a.TabelaPreco.Default && tabelaPreco == "") || (a.TabelaPreco.Codigo == tabelaPreco));

            if (barra == null)
            {
                return Json(null);
            }

            // All barcodes of the same product and colour are collected so the stock covers every
            // size. Each barcode's EstoqueFilial rows are then flattened into one list.
            var production = barraService.GetAllByProdutoCor(barra.Produto, barra.CorProduto);

            var estoque = barraService.GetEstoqueAll(production);

            var listEstoques = new List<EstoqueFilial>();

            foreach (var codigoBarra in estoque)
            {
                listEstoques.AddRange(codigoBarra.EstoqueFilial);
            }


            // Stock is nested three levels deep: by shop description with its total, then by
            // branch ID with its total, then one row per size. For example, branch A holding 2 of
            // size M and branch B holding 1 of size G give the shop a valor of 3, with branch
            // totals of 2 and 1.
            var prods = from es in listEstoques
                group es by es.Filial.Nome
                into y
                select new
                {
                    loja = y.Key,
                    valor = y.Sum(h => h.Qtd),
                    detalhes = (from h in y
                        group h by h.Filial.ID
                        into z
                        select new
                        {
                            filial = z.Key,
                            valor = z.Sum(a => a.Qtd),
                            detalhes = from d in z
                                select new
                                {
                                    tamanho = d.CodigoBarra.Tamanho.Nome,
                                    qtd = d.Qtd
                                }
                        })
                };

            // The price shown is the promotional price unless it is zero, in which case the normal
            // price is used.
            return Json(new { detalhes = prods, barra, estoque, valor = barra.PrecoPromocional == 0 ? barra.Preco : barra.PrecoPromocional });
        }

        /// <summary>
        /// Returns midnight of the given day by writing the date as text and parsing it back with
        /// the time appended. For example, a value at 14:35 becomes 00:00:00 of the same day. Both
        /// steps use the current culture.
        /// </summary>
        public DateTime AbsoluteInicio(DateTime dateTime)
        {
            return DateTime.Parse(dateTime.ToString("yyyy/MM/dd") + " 00:00:00");
        }

        /// <summary>
        /// Returns 23:59:59 of the given day, so any time within that final second falls outside a
        /// range ending here.
        /// </summary>
        public DateTime AbsoluteFim(DateTime dateTime)
        {
            return DateTime.Parse(dateTime.ToString("yyyy/MM/dd") + " 23:59:59");
        }
        
        
        
        /// <summary>
        /// Prepares price labels along one of three paths. A numeric codigobarra is treated as a
        /// reference barcode: its referenced barcodes are priced and the labels are built, printed
        /// through WordService and returned at once. Any other value is searched through
        /// CodigoBarraPadraoService and yields unprinted labels. A romaneio number, when given,
        /// replaces that list with one label per romaneio.
        /// </summary>
        [HttpPost]
        public ActionResult GetProdutoImpressaoEtiqueta(string romaneio, bool estoque, TabelaPreco tabelapreco,
            string nomeproduto,
            string codigobarra, string quantidade,
            DateTime? periodoiniciotroca, DateTime? periodofimtroca,
            string referencia, TipoProduto tipoproduto, Variacao variacao)
        {
            var listaretorno = new List<EtiquetaProduto>();

            var codigoBarraService = new CodigoBarraService();
            var codigoBarraFilaService = new CodigoBarraFilaImpressaoService();
            var codigoBarraPadraoService = new CodigoBarraPadraoService();
            var parametroPrecoLoteService = new ParametroPrecoLoteService();

            Int64 codigoBarraLong = 0;

            // TryParse chooses the path: only a code that parses as a 64-bit integer takes the
            // reference-barcode branch.
            if (Int64.TryParse(codigobarra, out codigoBarraLong))
            {
                var codbarra = codigoBarraService.GetByCodigoProdutoCor(codigobarra);


                // A price table sent by the client takes precedence; the barcode's own table
                // applies only when none is sent.
                if (codbarra != null && tabelapreco == null)
                {
                    tabelapreco = codbarra.TabelaPreco;
                }

                var itepreco = ProdutoService.GetPreco(
                    new Preco { TabelaPreco = tabelapreco, Produto = codbarra.Produto.Codigo },
                    false);

                // Quantity is 0 for an empty string and the parsed number otherwise; non-numeric
                // text throws. Descricao is a JSON list of every colour and size pair, so two
                // colours and three sizes give six pairs.
                listaretorno.Add(new EtiquetaProduto
                {
                    CodigoBarraReferencia = codigobarra,
                    Quantidade = Convert.ToInt32(quantidade == "" ? 0 : Convert.ToInt32(quantidade)),
                    TabelaPreco = tabelapreco,
                    Estoque = estoque,
                    Descricao = JsonConvert.SerializeObject((from c in codbarra.Cores from t in codbarra.Tamanhos select new KeyValuePair<string, string>(c.Nome, t.Nome)).ToList())


                });

                if (listaretorno != null)
                {
                    // ------------  Buscar os Códigos de Barras para um código de barra referência
                    
                    var returnlistaetiqueta = new List<EtiquetaProduto>();

                    foreach (var p in listaretorno.ToList())
                    {
                        var listacodigobarraestoque = new List<CodigoBarra>();
                        var listacodigobarranovo = new List<CodigoBarra>();

                        // Each label is expanded into the barcodes that reference its barcode.
                        var listacodigobarra = codigoBarraService.GetAllByCodigoReferenciado(p.CodigoBarraReferencia);

                        if (listacodigobarra != null)
                        {
                            foreach (var cb in listacodigobarra)
                            {

                                var produto = cb.Produto;
                                var cor = cb.CorProduto;
                                var preco = ProdutoService.GetPreco(
                                    new Preco { TabelaPreco = p.TabelaPreco, Produto = produto.Codigo }, false);
                                //a partir do preco, temos que pegar a cor do produto e trazer o valor dos tamanhos da cor;
                                if (preco != null)
                                {
                                    // The price for the label's table is narrowed to this
                                    // barcode's colour and then to its size, so tamanhos.Valor is
                                    // that size's price in the table.
                                    var coreImprimir = preco.Cores.Where(c => c.ID == cb.CorProduto.Codigo).FirstOrDefault();
                                    var tamanhos = coreImprimir.Precos.FirstOrDefault(e => e.Tamanho.Posicao == cb.Tamanho.Posicao);

                                    p.Periodoiniciotroca = periodoiniciotroca;
                                    p.Periodofimtroca = periodofimtroca;

                                    // if promotion is active, then will set promo price into barcode's PrecoPromocional
                                    decimal precoPromocionalFinal =  tamanhos.Valor;

                                    // A non-zero PromocaoPreco on the label replaces the size
                                    // price; a null or zero value keeps the size price.
                                    if (p.PromocaoPreco != null)
                                    {
                                        var precoPromocional = p.PromocaoPreco ?? 0m;
                                        precoPromocionalFinal = precoPromocional == 0m ? tamanhos.Valor : precoPromocional;
                                    }                                                                            

                                    cb.PrecoPromocional =  precoPromocionalFinal;
                                    
                                    var precoAtacado = (decimal)0;

#pragma warning disable 612
                                    var pvenda = (decimal)0;
#pragma warning restore 612

                                    // Without an exchange period, the promotional price is used
                                    // when it is positive, and the barcode's price otherwise. With
                                    // a period, a non-default table on the looked-up barcode uses
                                    // the barcode price when positive, and the size price
                                    // otherwise. With a period on the default table, the value
                                    // stays zero.
                                    if ((p.Periodoiniciotroca == null) && (p.Periodofimtroca == null))
                                    {

#pragma warning disable 612
                                            precoAtacado = cb.PrecoPromocional > 0 ? cb.PrecoPromocional : cb.Preco;
#pragma warning restore 612
                                    }
                                    else
                                    {
                                        if (!codbarra.TabelaPreco.Default)
                                            precoAtacado = cb.Preco > 0 ? cb.Preco : tamanhos.Valor;
                                    }

#pragma warning disable 612
                                    // The chosen value ends up in PrecoPromocional, while Preco
                                    // and PrecoVenda are set to zero, so the serialised barcode
                                    // carries a single price.
                                    cb.PrecoPromocional = precoAtacado;
#pragma warning restore 612

                                    cb.Preco = 0;

#pragma warning disable 612
                                    cb.PrecoVenda =
#pragma warning restore 612
 pvenda;

                                    //exibir nas etiquetas qual o preço ATACADO 
                                    if (periodoiniciotroca != null && periodofimtroca != null)
                                    {
                                        if (cb.TabelaPreco.Default)
                                        {
                                            precoAtacado = precoAtacado == 0
                                                ? 0
                                                : parametroPrecoLoteService.AplicarPromoPrecoLote(precoAtacado);
                                        }
                                    }

                                    listacodigobarranovo.Add(cb);
                                }
                                
                                // The print description is "#P#" followed by the colour code cut
                                // to twelve characters. This and CodigoBarra are overwritten for
                                // each barcode, so the label keeps the last barcode's values.
                                p.Print_Description = "#P#" +
                                                      (cb.CorProduto.Codigo.Length > 12 ? cb.CorProduto.Codigo
                                                          .Substring(0, 12) : cb.CorProduto.Codigo);

                                p.CodigoBarra = cb.Codigo;

                                //Se estiver marcado para ser impresso a partir do estoque irá criar a etiqueta
                                if (p.Estoque)
                                {
                                    // In stock mode, labels are generated per piece in stock
                                    // instead of from the requested quantity.
                                    if (produto != null)
                                    {
                                        // The barcode's stock row sets the count. With a Qtd of 3
                                        // the copy is added three times; with a Qtd of 0 nothing
                                        // is added.
                                        var ret = cb.Estoques.FirstOrDefault(e => e.CodigoBarra == cb.Codigo);

                                        if (ret != null)
                                        {
                                            if (ret.Quantidade > 0)
                                            {
                                                var novaEtiqueta = (EtiquetaProduto)p.Clone();

                                                for (var i = 0; i < ret.Quantidade; i++)
                                                {
                                                    novaEtiqueta.ContadorEtiqueta = 0;
#pragma warning disable 612
                                                    novaEtiqueta.PrecoReferencia = cb.PrecoVenda;
#pragma warning restore 612
                                                    novaEtiqueta.Sequencia = cb.Sequencia;
                                                    returnlistaetiqueta.Add(novaEtiqueta);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With no stock row, the barcode gets one stock entry
                                            // of a single piece on an empty branch, and exactly
                                            // one label is made. Its "de" price is the table price
                                            // and its "por" price is zero.
                                            var c = new EstoqueTamanho() {Quantidade = 1};
                                            c.Filiais.Add(new EstoqueFilial() {Filial = new Filial()});
                                            cb.Estoques = new List<EstoqueTamanho> {c};

                                            var novaEtiqueta = (EtiquetaProduto)p.Clone();
                                            novaEtiqueta.CodigoBarra = cb.Codigo;
#pragma warning disable 612
                                            novaEtiqueta.PrecoReferencia = cb.PrecoVenda;
#pragma warning restore 612
                                            novaEtiqueta.ContadorEtiqueta = 0;
                                            novaEtiqueta.Sequencia = cb.Sequencia;
                                            novaEtiqueta.PrecoPromocionalDe = preco.Preco1;
                                            novaEtiqueta.PrecoPromocionalPor = 0;

                                            returnlistaetiqueta.Add(novaEtiqueta);
                                        }
                                    }
                                }

                            }
                        }

                        // The label's barcode list holds only barcodes that had a price row.
                        p.CodigobarraList = listacodigobarranovo;

                    }
                    // In stock mode the reference labels are discarded and the per-piece labels
                    // take their place. Removing index i and then stepping i back keeps removing
                    // the first item until the list is empty.
                    if (estoque)
                    {
                        for (var i = 0; i < listaretorno.Count; i++)
                        {
                            listaretorno.RemoveAt(i);
                            i--;
                        }

                        listaretorno.AddRange(returnlistaetiqueta);

                    }




                    // This path prints here, before returning, with no separate call to
                    // ImprimirListaProdutoPadrao.
                    var word = new WordService(Server.MapPath("~"));
                    word.Print(listaretorno);

                    return Json(listaretorno);
                }
            }
            
            // Handles a non-numeric code. tipoproduto and variacao must be bound, because their
            // IDs are read here.
            var listProd = codigoBarraPadraoService.GetProdutoByReduceFilter(nomeproduto,
                codigobarra, tipoproduto.Codigo, variacao.Codigo, referencia);


            if (listProd != null && listProd.Count > 0)
            {
                // Without a price table the answer is an empty string, even when products were
                // found.
                if (tabelapreco == null)
                {
                    return Json("");
                }

                foreach (CodigoBarra p in listProd)
                {
                    // When a label for this barcode already exists, its quantity grows by the
                    // requested amount. break then leaves the loop, so no later barcode in
                    // listProd is added.
                    if (listaretorno.Exists(a => a.CodigoBarraReferencia == p.Codigo))
                    {
                        listaretorno.Single(a => a.CodigoBarraReferencia == p.Codigo).Quantidade +=
                            Convert.ToInt32(quantidade == "" ? 0 : Convert.ToInt32(quantidade));
                        break;
                    }

                    listaretorno.Add(new EtiquetaProduto
                    {
                        CodigoBarraReferencia = p.Codigo,
                        Quantidade = Convert.ToInt32(quantidade == "" ? 0 : Convert.ToInt32(quantidade)),
                        TabelaPreco = tabelapreco,
                        Estoque = estoque,
                        Descricao = JsonConvert.SerializeObject((from c in p.Cores from t in p.Tamanhos select new KeyValuePair<string, string>(c.Nome,t.Nome)).ToList())
                    });
                }
            }


            // A romaneio number discards every label built above and builds one label per
            // romaneio. The number must parse as Int64, or Parse throws.
            if (!string.IsNullOrWhiteSpace(romaneio))
            {
                var romaneioService = new RomaneioService();
                var romaneios = romaneioService.GetByNumero(Int64.Parse(romaneio));

                listaretorno = new List<EtiquetaProduto>();

                foreach (var rom in romaneios)
                {
                    // Each item overwrites codigobarra, tabelapreco and quantidade, so the label
                    // added after the loop carries the last item's values. In stock mode the
                    // quantity is the sum of queued quantities over all barcodes referencing the
                    // item; otherwise it is the item's own Qtd.
                    codigobarra = null;
                    foreach (var item in rom.Itens)
                    {
                        codigobarra = item.Produto.CodigosBarras.First().Codigo;
                        var codigosRomaneio = codigoBarraService
                            .GetAllByCodigoReferenciado(item.Produto.CodigosBarras.First().Codigo);
                        tabelapreco = codigosRomaneio.First().TabelaPreco;

                        if (estoque)
                            quantidade = codigosRomaneio
                                .Sum(x => codigoBarraFilaService.GetByCodigoProdutoCor(x.Codigo).Qtd)
                                .ToString();
                        else
                            quantidade = item.Quantidade.ToString();
                    }

                    // These labels are never in stock mode, and they are returned without being
                    // printed.
                    listaretorno.Add(new EtiquetaProduto
                    {
                        CodigoBarraReferencia = codigobarra,
                        Quantidade = Convert.ToInt32(quantidade == "" ? 0 : Convert.ToInt32(quantidade)),
                        TabelaPreco = tabelapreco,
                        Estoque = false,
                        Descricao = JsonConvert.SerializeObject((from c in codigoBarraFilaService.GetByCodigoProdutoCor(codigobarra).Cores
                            from t in codigoBarraFilaService.GetByCodigoProdutoCor(codigobarra).Tamanhos
                            select new KeyValuePair<string, string>(c.Nome, t.Nome)).ToList())

                    });
                }
            }

            return Json(listaretorno);
        }

        /// <summary>
        /// Prints labels the client already holds through WordService and replies true.
        /// </summary>
        [HttpPost]
        public ActionResult ImprimirListaProdutoPadrao(List<EtiquetaProduto> listaprod)
        {
            // Printing CodigoBarraPadrao
            var word = new WordService(Server.MapPath("~"));
            word.Print(listaprod);

            return Json(true);
        }
        
        /// <summary>
        /// Renders the print queue and returns it as Base64 pieces.
        /// </summary>
        [HttpPost]
        public ActionResult ImprimirListaProduto(List<FilaImpressaoEtiquetaProduto> listaprod)
        {
            //// Printing CodigoBarraFilaImpressao
            var word = new WordService(Server.MapPath("~"));
            var results = word.PrintQueue(listaprod);
           // The rendered data of all results is joined and then split on '|', so a piece may span
           // two results. For example, results "a|b" and "c" give the pieces "a" and "bc".
           var str = results.Aggregate("", (current, s) =>
                current + (s.Data));

            var result = new List<PrintResult>();

            // Each piece is UTF-8 encoded and then Base64 encoded. Json.NET serialises the list,
            // so the client receives a JSON string that must be parsed again.
            var parts = str.Split('|');
            if (parts.Length > 0)
            foreach (var t in parts)
                    result.Add(new PrintResult {Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(t))});
            
            return Json(JsonConvert.SerializeObject(result));
        }


        /// <summary>
        /// Returns the file at the fixed path, using its file name as the download name and the
        /// content type given here.
        /// </summary>
        public FileResult DownloadEtiquetas()
        {
            var FilePath = Server.MapPath("~/Certificado.pdf");
            var contentType1 = "image/jpeg";
            string fileName1 = Path.GetFileName(FilePath);
            return File(FilePath, contentType1, fileName1);
        }


        /// <summary>
        /// Unlike ImprimirListaProduto, each print result is Base64 encoded whole, without
        /// splitting on '|'. The list goes straight to Json as objects with a Base64Data field.
        /// </summary>
        [HttpPost]
        public ActionResult DownloadBatchEtiquetas(List<EtiquetaProduto> listaprod)
        {
            var word = new WordService(Server.MapPath("~"));
            var results = word.PrintQueue(listaprod);
            
            var result = results.Select(s => new { Base64Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(s.Data)) }).ToList();

            var jsonResult = result;

            return Json(jsonResult);
        }
    }
}
