/*
 * Requires an authenticated user for every action and serves only the checkout page view.
 */
using System;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.app.Extensions;

namespace jalriren.app.Controllers
{
    [Authorize()]
    public class CheckoutController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
