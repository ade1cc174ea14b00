/*
 * Lists card operators and saves them in bulk through OperadoraCartaoBe. The list action answers
 * GET, and the save sends the business layer's result straight back as the response.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.comm;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    public class OperadoraCartaoController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public ActionResult GetAllOperadoraCartao()
        {
            var be = new OperadoraCartaoBe();

            var query = be.GetAll();

            // A null list is reported with the success flag true and a not-found message, not as a
            // failure.
            if (query == null)
                return this.Direct(DirectResponseHelper.Response(null, true, "Operadoras não encontradas!"));

            return this.Direct(DirectResponseHelper.Response(new { operadoracartao = query, isValid = true }));
        }

        [HttpPost]
        public ActionResult SavePagamentos(List<OperadoraCartao> operadoraCartaos)
        {

            var be = new OperadoraCartaoBe();

            return this.Direct(be.Save(operadoraCartaos));
        }

    }

}
