/*
 * Exposes store and terminal settings, tax exceptions, payment methods, price tables and session
 * choices as MVC actions. Index renders its view; the other actions answer JSON from jalriren.biz
 * (Upload returns null: nothing shows what it receives). The class-level Authorize demands a signed-in user except on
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
            return Json(jalriren.biz.Config.Get(rebuild));
        }

        [AllowAnonymous]
        [HttpPost]
        public ActionResult GetAllExcecao()
        {
            return Json(jalriren.biz.ExcecaoImposto.GetAll());
        }

        /// <summary>
        /// Marked AllowAnonymous, so this POST that takes a tax-exception item accepts calls from
        /// users who are not signed in.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public ActionResult UpdateExcecao(jalriren.entities.ExcecaoImposto item)
        {
            jalriren.biz.ExcecaoImposto.Update(item);
            return Json(new { success = true });
        }

        [HttpPost]
        public ActionResult Save(jalriren.entities.Config item)
        {
            return Json(jalriren.biz.Config.Save(item));
        }

        [HttpPost]
        public ActionResult GetValorCookie()
        {
            return Json(TerminalDoCookie());
        }

        [HttpPost]
        public ActionResult SetarDescricao(jalriren.entities.Terminal item)
        {
            var atual = jalriren.biz.Terminal.GetCurrent(item.Codigo);
            jalriren.biz.Terminal.SaveConfigTerminal(item.Codigo, item.Descricao, atual?.Identificador);
            return Json(new { success = true });
        }

        [HttpPost]
        public ActionResult SetarTerminal(jalriren.entities.Terminal item, bool forceSave)
        {
            // A terminal already registered on another device is taken over only when the user confirms (forceSave).
            var atual = jalriren.biz.Terminal.GetCurrent(item.Codigo);
            if (!string.IsNullOrWhiteSpace(atual?.Identificador) && !forceSave)
                return Json(new { success = false, registrado = true, message = "Terminal já configurado em outro dispositivo." });

            var identificador = Guid.NewGuid().ToString("N");
            jalriren.biz.Terminal.SaveConfigTerminal(item.Codigo, item.Descricao ?? atual?.Descricao, identificador);
            Response.Cookies.Add(new HttpCookie("Terminal", item.Codigo + "|" + identificador) { Expires = DateTime.Now.AddYears(10) });
            return Json(new { success = true, terminal = new TerminalCookie { Codigo = item.Codigo, Identificador = identificador } });
        }

        [HttpPost]
        public ActionResult RemoverTerminal(jalriren.entities.Terminal item, bool forceSave)
        {
            // Only this device's registration is removed, unless the user confirms (forceSave).
            var atual = jalriren.biz.Terminal.GetCurrent(item.Codigo);
            var cookie = TerminalDoCookie();
            if (!string.IsNullOrWhiteSpace(atual?.Identificador) && atual.Identificador != cookie?.Identificador && !forceSave)
                return Json(new { success = false, registrado = true, message = "Terminal configurado em outro dispositivo." });

            jalriren.biz.Terminal.SaveConfigTerminal(item.Codigo, atual?.Descricao ?? item.Descricao, null);
            if (cookie?.Codigo == item.Codigo)
                Response.Cookies.Add(new HttpCookie("Terminal", "") { Expires = DateTime.Now.AddDays(-1) });
            return Json(new { success = true });
        }

        [HttpPost]
        public ActionResult SaveOperacaoVendaOnSession(jalriren.entities.OperacaoVenda operacaoVenda)
        {
            return Json(jalriren.biz.Config.SaveOperacaoVendaOnSession(operacaoVenda));
        }

        [HttpPost]
        public ActionResult SaveVendedorOnSession(jalriren.entities.Vendedor vendedor)
        {
            return Json(jalriren.biz.Config.SaveVendedorOnSession(vendedor));
        }

        
        [HttpPost]
        public ActionResult SaveParametroLoja(ParametroLoja parametro)
        {
            jalriren.biz.Config.SaveParametroLoja(parametro);
            return Json(jalriren.biz.Config.GetParametroLoja(parametro.Parametro));
        }

        [HttpPost]
        public ActionResult GetParametroLoja(string parametro)
        {
            return Json(jalriren.biz.Config.GetParametroLoja(parametro));
        }

        [HttpPost]
        public  ActionResult SaveParametro(string nome, object valor)
        {
            jalriren.biz.Config.SaveParametro(nome, valor);
            return Json(new { success = true });
        }

        [HttpPost]
        public ActionResult SaveTerminal(jalriren.entities.Terminal terminal)
        {
            return Json(jalriren.biz.Terminal.Save(terminal));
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
            return Json(jalriren.biz.FormasPGTO.GetAll(), JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetAllTabelasPreco()
        {
            return Json(jalriren.biz.TabelaPreco.GetAll(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// statusnfe is non-nullable, so omitting it makes MVC throw before the action runs.
        /// </summary>
        public ActionResult UpdateStatusFormaPGTO(string codigo , bool statusnfe)
        {
            jalriren.biz.FormasPGTO.UpdateStatusNFE(statusnfe, codigo);
            return Json(new { success = true }, JsonRequestBehavior.AllowGet);
        }


        public ActionResult Abort(string key)
        {
            // key: the TEF transaction of the queue that the terminal gives up.
            jalriren.biz.TEF.AbortarTEF(key, true);
            return Json(new { success = true }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetAllTiposTerminal()
        {
            return Json(jalriren.biz.Interface.CreateTipoTerminal().GetAll(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>The terminal of this device: cookie "Terminal" = code|identifier, as the store config reads it.</summary>
        private TerminalCookie TerminalDoCookie()
        {
            var valores = Request.Cookies["Terminal"]?.Value?.Split('|');
            return valores?.Length == 2 ? new TerminalCookie { Codigo = valores[0], Identificador = valores[1] } : null;
        }

        [HttpPost]
        public ActionResult SaveConfigurationTerminal()
        {
            // The terminal this device is registered as (its cookie), with its description.
            var cookie = TerminalDoCookie();
            if (cookie == null)
                return Json(new { success = false, message = "Este dispositivo não está configurado como terminal." });
            jalriren.biz.Terminal.SaveConfigTerminal(cookie.Codigo, jalriren.biz.Terminal.GetCurrent(cookie.Codigo)?.Descricao, cookie.Identificador);
            return Json(new { success = true });
        }
    }
}
