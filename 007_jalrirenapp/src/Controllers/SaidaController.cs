/*
 * Serves the sales (saída) screens and their JSON endpoints, passing filters and entities to
 * SaidaBiz, ProdutoBiz, NaturezaBiz and OpcoesBiz and returning their results as JSON. A per-user
 * cart of ItemSaida is kept in Session["__CartItem"] across requests. PrepareNewItem,
 * PrepareNewItemByCodigoBarra and AddItemDevolucao add to it, and RemoveItem shrinks it. Save and
 * SaveNewSugestao set it to null once the business call returns. In GerarNotaSaida and
 * EnviaNotaSefaz the invoice work runs only when the romaneio code contains no "v"; otherwise they
 * just return their JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.biz;
using jalriren.biz.support;
using jalriren.entities.support;
using jalriren.app.Misc;
using jalriren.biz.Library;
using System.Data.SqlClient;
using Newtonsoft.Json;
using jalriren.comm.o2.Enums;
using jalriren.comm.o2.Types;
using jalriren.services.core;
using Newtonsoft.Json.Serialization;
using jalriren.comm.o2;
using jalriren.app.Models;
using Saida = jalriren.entities.Saida;
using Produto = jalriren.entities.Produto;
using Natureza = jalriren.entities.NaturezaOperacao;

namespace jalriren.app.Controllers
{
    /// <summary>
    /// Authorize at class level means every action here needs an authenticated user.
    /// </summary>
    [Authorize]
    public class SaidaController : Controller
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Index()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Add()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Detail()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Edit()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Get(string codigo)
        {
            var biz = new SaidaBiz();
            return Json(biz.Get(codigo));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var biz = new SaidaBiz();
            // Turns the grid's offset paging into the 1-based page SaidaBiz expects: skip 40, take
            // 20 gives page 3, and skip 30, take 20 gives page 2 by integer division. When take is
            // 0 or negative, page stays 0.
            var page = 0;
            if (take > 0)
            {
                page = (skip / take) + 1;
            }

            // The third filter is always passed as null; Count passes the same null so both
            // queries use the same filter set.
            var result = biz.GetAll(chaves, codigo, null, filialDestino, terceiro, emissaoDe, emissaoAte,
                valorTotalDe, valorTotalAte, sortExpression, page, take);

            Paging paging = new Paging(result.Page, result.PageSize, result.Total);

            // Only the total is taken from Paging; the client reads it as iFilteredRecords and the
            // rows as itens.
            return Json(new { iFilteredRecords = paging.Total, itens = result.Items });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Count(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var biz = new SaidaBiz();
            // Same filters as GetAll without sort or paging, so the grid's record count matches
            // the listed rows.
            int count = biz.Count(chaves, codigo, null, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
            return Json(new { iFilteredRecords = count });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult PrepareNew()
        {
            var biz = new SaidaBiz();
            return Json(biz.PrepareNew());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult PrepareNewItem(Saida saida, string codigoProduto)
        {
            var biz = new SaidaBiz();
            var lista = new ProdutoBiz();
            Produto produto = lista.GetByCMD(codigoProduto).FirstOrDefault();

            //valida se é liberado vender sem identificar estoque
            if (produto.Grade == null)
            {
                // A product without a Grade (stock identification) cannot be sold, and the
                // exception is raised before anything is added to the cart.
                throw new Exception("Necessário identificar o estoque do produto para realizar uma venda.");
            }

            // Passes the resolved product's Codigo, not the code the user typed, and no grade.
            var result = biz.PrepareNewItem(saida, produto.Codigo, null);

            // With no cart or an empty one, the prepared items become the cart and are returned as
            // they are.
            if (this.Session["__CartItem"] == null || ((List<ItemSaida>)this.Session["__CartItem"]).Count == 0)
            {
                this.Session["__CartItem"] = result.Itens;
                return Json(result.Itens);
            }

            var cartItem = (((List<ItemSaida>)this.Session["__CartItem"]));

            // Otherwise every prepared item is appended, and the whole cart is written back and
            // returned, so the client always receives the full cart rather than only the new
            // lines.
            foreach (var item in result.Itens)
            {
                cartItem.Add(item);
            }

            this.Session["__CartItem"] = cartItem;

            return Json(cartItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult PrepareNewItemByCodigoBarra(Saida saida, string codigoBarra)
        {
            var biz = new SaidaBiz();
            var lista = new ProdutoBiz();
            // Same cart handling as PrepareNewItem, but the product is found by barcode and there
            // is no Grade check before the item is prepared.
            Produto produto = lista.GetByCodigoBarra(codigoBarra);

            var result = biz.PrepareNewItem(saida, produto.Codigo, null);

            if (this.Session["__CartItem"] == null || ((List<ItemSaida>)this.Session["__CartItem"]).Count == 0)
            {
                this.Session["__CartItem"] = result.Itens;
                return Json(result.Itens);
            }

            var cartItem = (((List<ItemSaida>)this.Session["__CartItem"]));

            foreach (var item in result.Itens)
            {
                cartItem.Add(item);
            }

            this.Session["__CartItem"] = cartItem;

            return Json(cartItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult AddItemDevolucao(Saida saida, List<ItemEntrada> itensDevolucao)
        {
            var biz = new SaidaBiz();

            // A null list clears the cart and returns null; an empty list writes an empty cart and
            // returns an empty array.
            if (itensDevolucao != null)
            {
                var result = new Saida();
                List<ItemSaida> cartItem = new List<ItemSaida>();

                foreach (var itemDev in itensDevolucao)
                {
                    // Each returned entry item is prepared with its own product code and grade.
                    // Only the first prepared line is used, and it takes the entry's quantity and
                    // its Entrada link.
                    result = biz.PrepareNewItem(saida, itemDev.Produto.Codigo, itemDev.Grade);

                    var item = result.Itens.FirstOrDefault();
                    item.Quantidade = itemDev.Quantidade;
                    item.Entrada = itemDev.Entrada;

                    // The session is not written until after the loop. If the cart was empty at
                    // the start, lines gather in the local list; otherwise they are appended to
                    // the session list, and cartItem is pointed at it.
                    if (this.Session["__CartItem"] == null || ((List<ItemSaida>)this.Session["__CartItem"]).Count == 0)
                    {
                        cartItem.Add(item);
                    }
                    else
                    {
                        var itens = (((List<ItemSaida>)this.Session["__CartItem"]));

                        itens.Add(item);

                        cartItem = itens;
                    }

                }

                this.Session["__CartItem"] = cartItem;
                return Json(cartItem);
            }
            else
            {
                this.Session["__CartItem"] = null;
                return Json(null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult RemoveItem(ItemSaida item)
        {
            var biz = new SaidaBiz();


            // The session value is tested as a single ItemSaida; when it holds a list, the as-cast
            // yields null and this branch is skipped.
            ItemSaida itemMarcado = this.Session["__CartItem"] as ItemSaida;

            if (itemMarcado != null)
            {
                var dr = (ItemSaida)this.Session["__CartItem"];

                // A line matches when grade, color code and product code are all equal; a match
                // clears the cart and returns an empty object.
                if (dr.Grade == item.Grade && dr.CorProduto.Codigo == item.CorProduto.Codigo && dr.Produto.Codigo == item.Produto.Codigo)
                {
                    this.Session["__CartItem"] = null;
                    return Json(new { });
                }
            }

            var listaItens = (((List<ItemSaida>)this.Session["__CartItem"]));
            // Removal from the list is left to SaidaBiz.RemoveItemSaida, and its result replaces
            // the cart.
            listaItens = biz.RemoveItemSaida(listaItens, item);

            this.Session["__CartItem"] = listaItens;

            // The empty list stays in the session, but the client receives null for an empty cart.
            if (listaItens.Count() == 0)
            {
                listaItens = null;
            }

            return Json(listaItens);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Calculate(Saida saida)
        {

            var biz = new SaidaBiz();
            var result = biz.Calculate(saida);
            return Json(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult RecalculaPrecos(string codigo, List<ItemSaida> lista)
        {
            SaidaBiz biz = new SaidaBiz();
            var saida = biz.RecalculaPrecos(codigo, lista);
            return Json(saida);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Save(SaidaBe item)
        {
            var biz = new SaidaBiz();

            // Any token other than "" (null included) goes down the manual pre-authorization path,
            // first called with the flag set to true.
            if (item.LINKED_TOKEN_DEV != "")
            {
                biz.ProcessacaoManualPreAut(item, true);

                // validação de venda
                if (item.LINKED_TOKEN_STONE != "" && item.LINKED_TOKEN_STONE != null && item.LINKED_TOKEN_STONE != "null")
                {
                    var countChecked = item.recebimentos.Where(_ => _.idPreAutorizacao != null).Count();

                    if (countChecked > 0)
                    {
                        biz.ProcessacaoManualPreAut(item);
                    }
                }
            }
            else
            {
                if (item.LINKED_TOKEN_STONE != "" && item.LINKED_TOKEN_STONE != null && item.LINKED_TOKEN_STONE != "null")
                {
                    // Without the first token, pre-authorized receipts are checked by Validadores
                    // under the code "E10002" when the second token is present.
                    Validadores.ValidarTransacoesPreAutorizacao(item.recebimentos, "E10002");
                }
            }

            // Reached only after the steps above return without throwing; if one throws, nothing
            // is saved and the cart stays.
            var result = biz.Save(item);

            // The cart is cleared only after Save returns.
            this.Session["__CartItem"] = null;

            return Json(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SaveNewSugestao(SaidaBe saida, List<ItemSugestaoTransferencia> itensSugestaoTransferencia)
        {
            var biz = new SaidaBiz();

            // The suggestion items travel on the saida object because SaveNewSugestao takes only
            // that entity.
            saida.itensSugestaoTransferencia = itensSugestaoTransferencia;
            var result = biz.SaveNewSugestao(saida);

            this.Session["__CartItem"] = null;

            return Json(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SetCancelada(string codigo)
        {
            var biz = new SaidaBiz();
            return Json(biz.SetCancelada(codigo));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SetEncerrada(string codigo)
        {
            var biz = new SaidaBiz();
            return Json(biz.SetEncerrada(codigo));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetXmlSefaz(string nfnumero, string serie, string filial)
        {
            return Json(new
            {
                signers = ""
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetXmlSefazDownload(string nfnumero, string serie, string filial)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetNaturezasSaidas()
        {
            var biz = new NaturezaBiz();
            return Json(biz.GetNaturezasSaidas());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetNaturezasByRomaneioSaida(String romaneioProduto)
        {
            var biz = new NaturezaBiz();

            List<Natureza> natureza = biz.GetNaturezaByRomaneioSaida(romaneioProduto);
            // When the romaneio has no natures of its own, the client gets the full list of exit
            // natures instead.
            if (natureza.Count == 0)
            {
                return Json(biz.GetNaturezasSaidas());
            }

            return Json(natureza);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult EnviaNotaSefaz(string nfnumero, string serie, string filial, string romaneio)
        {

            var biz = new SaidaBiz();

            // Romaneio codes containing "v" skip the SEFAZ tag update, but an empty object is
            // returned either way.
            if (!romaneio.Contains("v"))
            {
                biz.AtualizaTagEnvioSefaz(nfnumero, serie, filial);
            }

            return Json(new { });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GerarNotaSaida(string filial, string romaneio, string serie, string natureza, DateTime data, string volume, string informacaoAdicional, Transportadora transportadora, decimal? peso, string tipoFrete, decimal? Frete)
        {

            var biz = new SaidaBiz();
            var opcoesBiz = new OpcoesBiz();
            bool parcelamento = false;

            if (!romaneio.Contains("v"))
            {
                // Valides

                if (peso == 0 || peso == null)
                {
                    throw new Exception("O valor peso para Nota Fiscal é obrigatória");
                }

                if (transportadora == null)
                {
                    throw new Exception("Transportadora não selecionada");
                }

                if (tipoFrete == null)
                {
                    throw new Exception("Tipo de frete não selecionado");
                }

                biz.GerarNotaSaida(filial, romaneio, serie, natureza, data, volume, informacaoAdicional, transportadora.Codigo, peso, tipoFrete, Frete, "0");

                // EntradaParcelasNota receives the romaneio code under the key "Codigo".
                ContextItem context = new ContextItem();
                context.Values.Add("Codigo", romaneio);

                // When the option "parcelamentoEntradaSaida" is absent, parcelamento stays false,
                // so installments are entered after the invoice.
                var opcaoEntrada = opcoesBiz.Get("parcelamentoEntradaSaida");
                if (opcaoEntrada != null)
                {
                    parcelamento = Convert.ToBoolean(opcaoEntrada.valor);
                }

                if (!parcelamento)
                {
                    ///FAZ A ENTRADA DAS PARCELAS CASO NÃO FOI REALIZADO O PARCELAMENTO//
                    var biz_ = new SaidaBiz();
                    biz_.EntradaParcelasNota(context);
                }
            }

            // The same success message is returned when the romaneio contains "v" and nothing was
            // generated.
            return Json(new { success = ("Nota Gerada com Sucesso.") });
        }
    }
}
