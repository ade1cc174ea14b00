/*
 * Posts an object as JSON to a path under the API base URL read from the setting
 * Impressora.URLAPI. It waits up to 45 seconds and deserializes the JSON reply into the Retorno
 * type. CoreEtiqueta holds no state, and the WebRequest class in the Controllers namespace has no
 * members.
 */
using System.IO;
using System.Net;
using System.Text;
using System;
using Newtonsoft.Json;
using Settings = jalriren.biz.Settings;

namespace jalriren.services.core.Controllers
{
    internal class WebRequest
    {
    }
}

namespace jalriren.services.core.Api
{
    public class CoreEtiqueta<requestBody, Retorno>
    {

        /// <summary>
        /// url is appended directly to the base URL, so any separator between them must already be
        /// in one of the two strings.
        /// </summary>
        public Retorno Post(requestBody data, string url)
        {
            var baseUrl = Settings.GetAppSetting("Impressora.URLAPI");
                        
            var requestUrl = System.Net.WebRequest.Create(baseUrl + url);
            requestUrl.Method = "POST";


            string jsonRequest = JsonConvert.SerializeObject(data);

            var jsonReqBytes = Encoding.UTF8.GetBytes(jsonRequest);
            // The timeout is in milliseconds: 45000 is 45 seconds for the connection and response.
            requestUrl.Timeout = 45000;
            // ContentLength must count bytes, not characters. For example, "é" is one character
            // but two UTF-8 bytes, so the length is taken from the encoded array.
            requestUrl.ContentLength = jsonReqBytes.Length;
            requestUrl.ContentType = "application/json; charset=utf-8";

            Stream stream = requestUrl.GetRequestStream();
            stream.Write(jsonReqBytes, 0, jsonReqBytes.Length);
            stream.Close();

            // For HTTP error statuses GetResponse throws WebException, so deserialization below
            // only sees successful replies.
            WebResponse webResponse = requestUrl.GetResponse();
            System.Console.WriteLine(((HttpWebResponse)webResponse).StatusDescription);

            stream = webResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            webResponse.Close();

            var response  = JsonConvert.DeserializeObject<Retorno>(responseFromServer);
            return (response);
        }
    }



}
