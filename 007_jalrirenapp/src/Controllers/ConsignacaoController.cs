/*
 * Serves the consignment screens. Four actions only return views. The POST actions each create a
 * fresh ConsignacaoBe, or NaturezaOperacaoBe or SerieNFBe for lookups, pass the posted data to one
 * business call, and wrap the outcome with DirectResponseHelper.Response through this.Direct. No
 * state is kept between requests, so the consignment travels with each call. Save, close, convert
 * and invoice actions return the updated consignment and its items for the page to replace its
 * copy. In the actions wrapped in try/catch, a business rejection usually comes back with the
 * second argument true and TypeResult.Error, while a thrown exception comes back with false and
 * the exception text appended.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using jalriren.entities;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.comm;
using jalriren.services.core;

using System.Net.Mail;
using System.Xml.Serialization;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Security;
using Consignacao = jalriren.entities.Consignacao;

namespace jalriren.app.Controllers {
    /// <summary>
    /// Class-level attribute: every action in the class, the view actions included, requires an
    /// authenticated user.
    /// </summary>
    [Authorize]
    public class ConsignacaoController : Controller {

        #region Navegation

        /// <summary>
        /// Index, Add, Detail and Edit return their views with no model; consignment data reaches
        /// the page through the POST actions below.
        /// </summary>
        public ActionResult Index() {
            return View();
        }
        public ActionResult Add() {
            return View();
        }


        public ActionResult Detail() {
            return View();
        }

        public ActionResult Edit() {
            return View();
        }

        #endregion

        #region Client Server Methods

        /// <summary>
        /// Forwards every filter unchanged. A null tuple from the business layer means failure;
        /// otherwise Item1 is the list and Item2 the totals (totalizadores), sent with isValid
        /// true. status is a non-nullable int, so a request that omits it fails model binding
        /// before this method runs.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsignacoes(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte
            , decimal? valorTotalDe, decimal? valorTotalAte, int status) {

            var be = new ConsignacaoBe();

            var cons = be.GetConsignacoes(chaves, codigo, cliente, emissaoDe, emissaoAte
               , valorTotalDe, valorTotalAte, status);

            if (cons != null)
                return this.Direct(DirectResponseHelper.Response(new { consignacoes = cons.Item1, totalizadores = cons.Item2, isValid = true }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer a Lista de Consignações!"));
        }

        /// <summary>
        /// The tuple carries the consignment header (Item1), its items (Item2) and its logs
        /// (Item3); a null header is treated as not found.
        /// </summary>
        [HttpPost]
        public ActionResult GetConsignacao(string codigo) {
            var be = new ConsignacaoBe();

            var con = be.GetConsignacao(codigo);

            if (con.Item1 != null)
                return this.Direct(DirectResponseHelper.Response(new { 
                    consignacao = con.Item1, 
                    consignacaoitens = con.Item2,
                    consignacoeslogs = con.Item3,
                    isValid = true }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer os dados da Consignação!"));
        }

        /// <summary>
        /// Returns only a success flag; nothing is built or stored on the server for a new
        /// consignment.
        /// </summary>
        [HttpPost]
        public ActionResult PrepareNew() {
          
            return this.Direct(DirectResponseHelper.Response(true));
        }

        /// <summary>
        /// Adds the product code to the posted consignment in the business layer and returns the
        /// recalculated consignment, its item list and the code of the item to mark active. A
        /// rejected item still returns success true with TypeResult.Error and the business message,
        /// so callers must check the type, not the flag.
        /// </summary>
        [HttpPost]
        public ActionResult AddItem(Consignacao consignacao, string codigoProduto) {
            var be = new ConsignacaoBe();

            try {
                var isValid = be.AddItem(consignacao, codigoProduto);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao,
                        consignacoesitens = isValid.ConsignacoesItens,
                        activeitemcodigo = isValid.ActiveItemCodigo
                    }, true, null, TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }


        /// <summary>
        /// Returns only the new price for the product under the consignment's price table. The
        /// posted consignment is not sent back, so updating the page's copy is up to the caller.
        /// </summary>
        [HttpPost]
        public ActionResult TrocarTabelaPreco(Consignacao consignacao, string codigoProduto) {
            var be = new ConsignacaoBe();

            try {
                var novoPreco = be.TrocarTabelaPreco(consignacao, codigoProduto);

                return this.Direct(DirectResponseHelper.Response(new { novoPreco = novoPreco }, true));

            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }

        /// <summary>
        /// Lookup for consignment types; a null from the business layer becomes a failure response.
        /// </summary>
        [HttpPost]
        public ActionResult GetAllTiposConsignacao() {
            var be = new ConsignacaoBe();

            var query = be.GetAllTiposConsignacao();

            if (query != null)
                return this.Direct(DirectResponseHelper.Response(new { tiposConsignacao = query }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer tipos de consignação!"));
        }


        /// <summary>
        /// On success returns the saved consignment, its items and its code as codigoconsignacao.
        /// On rejection the posted consignment itself is returned with the error message.
        /// </summary>
        [HttpPost]
        public ActionResult SaveConsignacao(Consignacao consignacao) {
            var be = new ConsignacaoBe();

            try {
                var isValid = be.Save(consignacao);
                

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new   {
                        consignacao =isValid.Consignacao, 
                        consignacoesitens = isValid.ConsignacoesItens,
                        codigoconsignacao = isValid.Codigo,
                    }, true, "Consignação Salva com Sucesso!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(new { consignacao= consignacao }, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }

        /// <summary>
        /// Reloads the consignment by code and records textoEvento on it as a MOVIMENTACAO event,
        /// returning the refreshed log list. It has no try/catch, so an exception surfaces as a
        /// server error rather than a failure response.
        /// </summary>
        [HttpPost]
        public ActionResult SaveEvent(string codigo, string textoEvento) {

            var be = new ConsignacaoBe();

            var consignacao = be.GetConsignacao(codigo);

            var isValid = be.SaveEvent(consignacao.Item1, TipoEvento.MOVIMENTACAO, textoEvento);

            if (isValid.IsValid)
                return this.Direct(DirectResponseHelper.Response(new {
                    consignacaologs = isValid.Logs
                }, true, "Registro salvo!", TypeResult.Success));

            return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
        }


        /// <summary>
        /// Closes the consignment and returns its final state with its items.
        /// </summary>
        [HttpPost]
        public ActionResult EncerrarConsignacao(Consignacao consignacao) {

            var be = new ConsignacaoBe();

            try {
                var isValid = be.EncerrarConsignacao(consignacao);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new { consignacao = isValid.Consignacao
                        , consignacoesitens = isValid.ConsignacoesItens}, true, "Consignação Encerrada!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }


        /// <summary>
        /// Closes the consignment and generates a sale from the items posted in listaprevenda;
        /// success carries an empty message.
        /// </summary>
        [HttpPost]
        public ActionResult ConverterConsignacao(Consignacao consignacao, List<ConsignacaoItem> listaprevenda) {

            var be = new ConsignacaoBe();

            try {
                var isValid = be.EncerrarConsignacaoGerarVenda(consignacao, listaprevenda);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao,
                        consignacoesitens = isValid.ConsignacoesItens
                    }, true, "", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }

        /// <summary>
        /// Closes the consignment and issues an entry invoice for the posted items. Nature of
        /// operation, series, volumes, carrier, weight and freight are passed through unchanged. On
        /// rejection the whole result object is returned as data alongside the error.
        /// </summary>
        [HttpPost]
        public ActionResult ConverterConsignacaoGerarRetorno(Consignacao consignacao, List<ConsignacaoItem> listaprevenda, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete) {

            var be = new ConsignacaoBe();
            
            try {
                var isValid = be.EncerrarConsignacaoGerarNotaEntrada(consignacao, listaprevenda, naturezaoperacao, serie, volumes, transportadora, peso, frete);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao,
                        consignacoesitens = isValid.ConsignacoesItens
                    }, true, "Nota Fiscal de Retorno gerada com sucesso!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(isValid, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }






        /// <summary>
        /// Issues the outbound (remessa) invoice for the whole consignment. Unlike the retorno
        /// actions it takes no item list, and its freight argument is named tipofrete.
        /// </summary>
        [HttpPost]
        public ActionResult GerarNotaFiscalSaida(Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string tipofrete) {

                var be = new ConsignacaoBe();
            

            try {
                var isValid = be.GerarNotaFiscalSaida(consignacao, naturezaoperacao, serie, volumes, transportadora, peso, tipofrete);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao,
                        consignacoesitens = isValid.ConsignacoesItens
                    }, true, "Nota Fiscal de Remessa gerada com sucesso!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }



        /// <summary>
        /// Lists natures of operation with finalidade NORMAL or FUTURA, reduced to their basic form
        /// by ToNaturezaOperacaoBasic. Where and Select are deferred, so they run when the sequence
        /// is enumerated, not at this line.
        /// </summary>
        [HttpPost]
        public ActionResult GetNaturezasOperacao() {
            var be = new NaturezaOperacaoBe();

            var query = be.GetAll(false).Where(a=> (@a.finalidade == FinalidadeNF.NORMAL || @a.finalidade == FinalidadeNF.FUTURA));

            if (query != null)
                return this.Direct(DirectResponseHelper.Response(new { naturezasoperacao = query.Select(x=>x.ToNaturezaOperacaoBasic()) }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer Naturezas de Operação!"));
        }


        /// <summary>
        /// Same lookup, filtered to finalidade DEVOLUCAO or COMPLEMENTOIPI instead.
        /// </summary>
        [HttpPost]
        public ActionResult GetNaturezasOperacaoRetorno() {
            var be = new NaturezaOperacaoBe();

            var query = be.GetAll(false).Where(a => (@a.finalidade == FinalidadeNF.DEVOLUCAO || @a.finalidade == FinalidadeNF.COMPLEMENTOIPI));

            if (query != null)
                return this.Direct(DirectResponseHelper.Response(new { naturezasoperacao = query.Select(x => x.ToNaturezaOperacaoBasic()) }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer Naturezas de Operação!"));
        }

        /// <summary>
        /// Returns every series from GetAll(false) without filtering.
        /// </summary>
        [HttpPost]
        public ActionResult GetSeriesNF() {
            var be = new SerieNFBe();

            var query = be.GetAll(false);

            if (query != null)
                return this.Direct(DirectResponseHelper.Response(new { seriesnf = query }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer Naturezas de Operação!"));
        }


        /// <summary>
        /// Issues the return invoice for the consignment. Unlike ConverterConsignacaoGerarRetorno
        /// it takes no item list and returns null data on rejection.
        /// </summary>
        [HttpPost]
        public ActionResult GerarNotaFiscalRetorno(Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete) {
            var be = new ConsignacaoBe();

            try {
                var isValid = be.GerarNotaFiscalRetorno(consignacao, naturezaoperacao, serie, volumes, transportadora, peso, frete);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao,
                        consignacoesitens = isValid.ConsignacoesItens
                    }, true, "Nota Fiscal de Retorno gerada com sucesso!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }


        /// <summary>
        /// Builds the printable receipt through the business layer and returns the consignment. A
        /// rejection here is sent with the success flag false and the result object as data, unlike
        /// the save and invoice actions.
        /// </summary>
        [HttpPost]
        public ActionResult ImprimirComprovanteRemessa(Consignacao consignacao) {
            var be = new ConsignacaoBe();

            try {
                var isValid = be.ImprimirComprovanteRemessa(consignacao);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao
                    }, true, "Etiqueta para impressão gerada com sucesso!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(isValid, false, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }


        /// <summary>
        /// Same flow as the remessa receipt, for the return receipt.
        /// </summary>
        [HttpPost]
        public ActionResult ImprimirComprovanteRetorno(Consignacao consignacao) {
            var be = new ConsignacaoBe();

            try {
                var isValid = be.ImprimirComprovanteRetorno(consignacao);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new {
                        consignacao = isValid.Consignacao
                    }, true, "Etiqueta para impressão gerada com sucesso!", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(isValid, false, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação! / " + exc.Message));
            }
        }

        #endregion


    }
}
