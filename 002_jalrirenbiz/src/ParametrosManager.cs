using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace jalriren.biz
{
    /// <summary>
    /// Parâmetros do programa de fidelidade, lidos da mesma API de Fidelidade
    /// (Config.Fidelidade.EndPointAPI), com o token dela.
    /// </summary>
    public static class ParametrosManager
    {
        public static string GetToken()
        {
            return Fidelidade.GetToken();
        }

        /// <summary>
        /// Parâmetros do cadastro completo de cliente: se o cadastro completo gera crédito e quais
        /// campos ele exige (separados por ';').
        /// </summary>
        public static entities.ParametroCadastroCompleto GetObjParametrosCadastroCompleto(string token)
        {
            if (string.IsNullOrEmpty(token)) token = GetToken();

            data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/Parametros/GetParametrosCadastroCompleto");
            request.Method = "POST";
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";

            byte[] byteArray = Encoding.UTF8.GetBytes("{}");
            request.ContentLength = byteArray.Length;
            using (Stream dataStream = request.GetRequestStream())
                dataStream.Write(byteArray, 0, byteArray.Length);

            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string responseFromServer = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<entities.ParametroCadastroCompleto>(responseFromServer);
            }
        }
    }
}
