/*
 * Exposes store and terminal settings, tax exceptions, payment methods, price tables and session
 * choices as MVC actions. Index renders its view; every other action returns null, so callers
 * receive an empty response body. The class-level Authorize demands a signed-in user except on
 * Get, GetAllExcecao and UpdateExcecao, which AllowAnonymous opens to anyone.
 */
using System;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Helpers;
using jalriren.biz;
using jalriren.biz.Interfaces;
using jalriren.comm;
using jalriren.entities;
using jalriren.entities.Content;
using jalriren.services.core.Cache;
using jalriren.services.core.Security;
using jalriren.services.core.Serialization;
using jalriren.services.core.Types;
using Newtonsoft.Json;


namespace jalriren.app.Controllers
{
    /// <summary>
    /// Class-wide requirement; AllowAnonymous on individual actions overrides it, and the order of
    /// attributes on those actions does not matter.
    /// </summary>
    [Authorize]
    public class configController : Controller
    {
        

        // GET: /config/
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// rebuild is a non-nullable bool, so a POST that omits it makes MVC throw instead of
        /// calling the action.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public ActionResult Get(bool rebuild)
        {
            return null;
        }

        [AllowAnonymous]
        [HttpPost]
        public ActionResult GetAllExcecao()
        {
            return null;
        }

        /// <summary>
        /// Marked AllowAnonymous, so this POST that takes a tax-exception item accepts calls from
        /// users who are not signed in.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public ActionResult UpdateExcecao(jalriren.entities.ExcecaoImposto item)
        {
            return null;
        }

        [HttpPost]
        public ActionResult Save(jalriren.entities.Config item)
        {
            return null;
        }

        [HttpPost]
        public ActionResult GetValorCookie()
        {
            return null;
        }

        [HttpPost]
        public ActionResult SetarDescricao(jalriren.entities.Terminal item)
        {
            return null;
        }

        [HttpPost]
        public ActionResult SetarTerminal(jalriren.entities.Terminal item, bool forceSave)
        {
            return null; 
        }

        [HttpPost]
        public ActionResult RemoverTerminal(jalriren.entities.Terminal item, bool forceSave)
        {
            return null;
        }

        [HttpPost]
        public ActionResult SaveOperacaoVendaOnSession(jalriren.entities.OperacaoVenda operacaoVenda)
        {
            return null;
        }

        [HttpPost]
        public ActionResult SaveVendedorOnSession(jalriren.entities.Vendedor vendedor)
        {
            return null;
        }

        
        [HttpPost]
        public ActionResult SaveParametroLoja(ParametroLoja parametro)
        {
            return null;
        }

        [HttpPost]
        public ActionResult GetParametroLoja(string parametro)
        {
            return null;
        }

        [HttpPost]
        public  ActionResult SaveParametro(string nome, object valor)
        {
            return null;
        }

        [HttpPost]
        public ActionResult SaveTerminal(jalriren.entities.Terminal terminal)
        {
            return null;
        }
        
        [HttpPost]
        public ActionResult Upload()
        {
            return null;
        }

        /// <summary>
        /// Without HttpPost, these actions, from here to the end apart from
        /// SaveConfigurationTerminal, answer any HTTP verb, including GET.
        /// </summary>
        public ActionResult GetAllFormasPGto()
        {
            return null;
        }

        public ActionResult GetAllTabelasPreco()
        {
            return null;
        }

        /// <summary>
        /// statusnfe is non-nullable, so omitting it makes MVC throw before the action runs.
        /// </summary>
        public ActionResult UpdateStatusFormaPGTO(string codigo , bool statusnfe)
        {
            return null;
        }


        public ActionResult Abort(string key)
        {
            return null;
        }

        public ActionResult GetAllTiposTerminal()
        {
            return null;
        }

        [HttpPost]
        public ActionResult SaveConfigurationTerminal()
        {
            return null;
        }
    }
}
