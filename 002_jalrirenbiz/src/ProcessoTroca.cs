using System.IO;
using System.Net;
using System.Text;
using jalriren.data;
using jalriren.entities;

namespace jalriren.biz
{
    /// <summary>
    /// Troca de mercadoria vendida em outra filial: o preço e a chave da nota de origem vêm da API
    /// central (a mesma do motor de promoção, Config.MotorPromocao.EndPointApi).
    /// </summary>
    public static class ProcessoTroca
    {
        public static RetornoPedido ConsultarPromocao(ProcessoTrocaPedido trocaPedido)
        {
            IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.MotorPromocao.EndPointApi + "/ProcessoTroca/ConsultarPromocao");
            request.Method = "POST";

            string requestString = Newtonsoft.Json.JsonConvert.SerializeObject(trocaPedido);
            byte[] byteArray = Encoding.UTF8.GetBytes(requestString);
            request.Timeout = 45000;
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";

            using (Stream dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);

            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string responseFromServer = reader.ReadToEnd();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<RetornoPedido>(responseFromServer);
            }
        }
    }
}
