/*
 * Serializes a Coleta entity to JSON and POSTs it synchronously to a fixed HTTPS endpoint, then
 * returns the raw response body as a string without parsing it. The request authenticates with the
 * process's default network credentials plus an x-access-token header, and the HTTP status
 * description is written to the console.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace jalriren.biz
{
    public static class Auditoria
    {
        public static string SendInfo(entities.Coleta coleta)
        {
            WebRequest request = WebRequest.Create("https://api.monitor.example/api/coleta");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Headers.Add("x-access-token", "<ACCESS_TOKEN>");
            request.ContentType = "application/json; charset=utf-8";

            string json = JsonConvert.SerializeObject(coleta);
            byte[] byteArray = Encoding.UTF8.GetBytes(json);

            // ContentLength must be the UTF-8 byte count rather than the character count: "ção" is
            // 3 characters but 5 bytes.
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse response = request.GetResponse();

            Console.WriteLine(((HttpWebResponse)response).StatusDescription);
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();

            reader.Close();
            dataStream.Close();
            response.Close();

            return responseFromServer;
        }
    }
}
