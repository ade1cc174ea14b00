/*
 * Handles user pages and actions for Vendedor records, and the class carries no Authorize
 * attribute of its own. Save and SaveUserWithMail both store a Vendedor through
 * VendedorService.Default, and ValidateMail looks up a user by e-mail.
 */
using System;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.app.Extensions;

namespace jalriren.app.Controllers
{
    public class UsuarioController : Controller
    {
        public ActionResult Index()
        {
            
            new FilialService().GetFiliaisByZoom(Store.Default.Get());

            var user = Store.Default.Get();

            return View();
        }

        public ActionResult Detail()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Save(Vendedor vendedor)
        {
            var res = VendedorService.Default.Save(vendedor);
            return Json(res);
        }

        [HttpPost]
        public ActionResult SaveUserWithMail(Vendedor vendedor)
        {
            var res = VendedorService.Default.Save(vendedor);
            // GenerateToken runs only after a successful save. On failure the save result is
            // returned and no token is made.
            if (res.IsSuccess)
                VendedorService.Default.GenerateToken(vendedor);

            return Json(res);
        }



        [HttpPost]
        public ActionResult ValidateMail(string email)
        {
            var vendedor = VendedorService.Default.GetVendedorByMail(email);

            // An unknown e-mail yields an object with a data field instead of the user fields, so
            // callers must check which shape came back.
            if (vendedor == null)
                return Json(new { data = string.Empty });

            // A match is flattened: the filial's Codigo is sent as empresaid and Celular as
            // telefone.
            return Json(
                new
                {
                    id = ""
                    , codigo = vendedor.Codigo
                    , nome = vendedor.Nome
                    , empresaid = vendedor.Filial.Codigo
                    , telefone = vendedor.Celular
                });
        }
    }
}
