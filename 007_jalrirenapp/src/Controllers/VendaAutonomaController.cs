/*
 * Serves two partial views and one JSON endpoint. Add builds cover and logo URLs from the
 * configured client key and hands them to the view through ViewBag. It clears both when the cover
 * status flag is set or the cover URL cannot be opened. ValidaVendaSuspensa wraps Pedido's result
 * or exception in a JsonResponse.
 */
using System.Net;
using System.Web;
using System.Web.Mvc;

using jalriren.app.Helper;

using jalriren.biz;
using Newtonsoft.Json;

namespace jalriren.app.Controllers
{
    public class VendaAutonomaController : Controller
    {

        public ActionResult Index()
        {
            return PartialView();
        }

        /// <summary>
        /// Any exception, including a malformed URL, yields false; true only means the stream
        /// opened, and it is disposed at once.
        /// </summary>
        public static bool CheckForInternetConnection(string url)
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(url))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        public ActionResult Add()
        {
            var chaveCliente = jalriren.biz.Config.Get().Fidelidade.ChaveCliente;

            bool statusImagemCover = jalriren.biz.Config.Get().StatusImagemCover;
            string urlCover = "https://assets.example/brand-cache/" + chaveCliente?.ToLower() + "ImagemCapaMarca.png";

            string urlLogo = "https://assets.example/brand-cache/" + chaveCliente?.ToLower() + "ImagemLogoMarca.png";

            // Only the cover URL is probed, but both URLs are cleared together, so the view
            // receives both or neither.
            if (statusImagemCover || !CheckForInternetConnection(urlCover))
            {
                urlLogo = null;
                urlCover = null;
            }

            ViewBag.UrlLogo = urlLogo;
            ViewBag.UrlCover = urlCover;

            return PartialView();
        }


        [HttpPost]
        public ActionResult ValidaVendaSuspensa()
        {
            JsonResponse rsp = new JsonResponse();
            try
            {
                rsp.Data = Pedido.ValidaVendaSuspensa();
                rsp.Status = JsonResponseStatus.Êxito;
            }
            catch (System.Exception e)
            {
                rsp.Status = JsonResponseStatus.Falha;
                rsp.Message = e.Message;
                rsp.Exception = e;
            }
            // Serializing outside the try means failures still return JSON carrying status Falha
            // and the exception message.
            var json = JsonConvert.SerializeObject(rsp, Helper.Json.SerializerSettings);
            return new ContentResult { Content = json, ContentType = "application/json" };
        }

    }
}
