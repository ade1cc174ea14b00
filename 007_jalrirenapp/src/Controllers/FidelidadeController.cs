/*
 * ASP.NET MVC controller that forwards loyalty-program requests to FidelidadeClient and returns
 * each result as JSON; each action creates its own client. Apart from GetToken, every action takes
 * its token and CPF from the request, not from the session.
 */
using jalriren.app.Helpers;
using System.Web;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class FidelidadeController : Controller
    {
        

        [HttpPost]
        public ActionResult GetToken()
        {
            var fidelidadeClient = new jalriren.comm.FidelidadeClient();

            var token = fidelidadeClient.GetToken();

            // The token is returned as the bare JSON value, not wrapped in an object.
            return Json(token, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetInfo(string token, string cpf)
        {
            var fidelidadeClient = new jalriren.comm.FidelidadeClient();
            var retorno = fidelidadeClient.GetInformacoesCliente(token, cpf);
           

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SetCreditoTroco(string token, string cpf, string pedido, decimal valorTroco)
        {
            var fidelidadeClient = new jalriren.comm.FidelidadeClient();
   
            // Same credit call as SetCredito, but with the fixed message "Troco vendas" and the
            // result returned unwrapped.
            var retorno = fidelidadeClient.SetCredito(token, cpf, pedido, valorTroco, "Troco vendas");

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SetCredito(string token, string cpf, string pedido, decimal valorTroco, string mensagem)
        {
            
            var fidelidadeClient = new jalriren.comm.FidelidadeClient();
            
            var retorno = fidelidadeClient.SetCredito(token, cpf, pedido, valorTroco, mensagem);

            // The result is wrapped under "credito", unlike SetCreditoTroco.
            return Json(new { credito = retorno }, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SetResgate(string token, string cpf, string pedido, decimal valorResgate, decimal valorVenda)
        {
            var fidelidadeClient = new jalriren.comm.FidelidadeClient();

            // Passes both the redemption amount and the sale amount; the result is wrapped under
            // "resgate".
            var retorno = fidelidadeClient.SetResgate(token, cpf, pedido, valorResgate, valorVenda);

            return Json(new { resgate = retorno }, JsonRequestBehavior.AllowGet);
        }

    }
}
