/*
 * Generic helper that POSTs a requestBody as UTF-8 JSON and deserializes the JSON reply into
 * Retorno. The base address comes from the Impressora.URLAPI app setting, and the caller supplies
 * the path appended to it.
 */
using Newtonsoft.Json;
using System.Configuration;
using System.Text;

namespace jalriren.biz
{
    public class CoreEtiqueta<requestBody, Retorno>
    {
        public Retorno Post(requestBody data, string url)
        {
            string enderecoAPI = System.Configuration.ConfigurationManager.AppSettings["Impressora.URLAPI"];

            // The setting and url are joined as plain text, so exactly one of them should carry
            // the separating slash.
            var request = System.Net.WebRequest.Create(enderecoAPI + url);
            request.Method = "POST";

            string json = JsonConvert.SerializeObject(data);
            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            // The 45000 ms timeout bounds both opening the request stream and waiting for the
            // response.
            request.Timeout = 45000;
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";
            System.IO.Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            System.Net.WebResponse response = request.GetResponse();
            dataStream = response.GetResponseStream();
            System.IO.StreamReader reader = new System.IO.StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();

            return JsonConvert.DeserializeObject<Retorno>(responseFromServer);
        }       
    }
}
