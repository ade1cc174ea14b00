/*
 * Provides authenticated pages and JSON endpoints for Vendedor records, all backed by
 * VendedorService.Default. Index and Realocar return views. The POST actions list and save Volante
 * sellers, look one up by codigo, and validate an account token against a posted Vendedor.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.app.Extensions;

namespace jalriren.app.Controllers
{
    [Authorize()]
    public class vendedorController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Realocar()
        {
            return View();
        }

        public ActionResult GetAll()
        {
            var vendedores = VendedorService.Default.Get();
            return View();
        }

        [HttpPost]
        public ActionResult GetVendedoresVolante()
        {
            var vendedores = VendedorService.Default.GetVendedoresVolante();
            return Json(vendedores);
        }

        [HttpPost]
        public ActionResult SaveVendedoresVolante(List<Vendedor> vendedores)
        {
            var data = VendedorService.Default.SaveVendedoresVolante(vendedores);

            // On success the response is the freshly reloaded Volante list rather than the save
            // result. Callers therefore receive a list on success and the result object on
            // failure.
            if (data.IsSuccess)
                return Json(VendedorService.Default.GetVendedoresVolante());

            return Json(data);
        }

        [HttpPost]
        public ActionResult Get(string codigo)
        {
            var vendedores = VendedorService.Default.GetByCodigo(codigo);
            return Json(vendedores);
        }


        [HttpPost]
        public ActionResult ValidateToken(string token, Vendedor vendedor)
        {
            var result = VendedorService.Default.ValidateAccountToken(token,vendedor);
            return Json(result);
        }

    }
}
