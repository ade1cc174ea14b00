/*
 * Client for a PinCode HTTP API whose base address is manager.Config.MotorPromocao.EndPointApi.
 * Each of the four operations (consult, consult for sale, finalize, cancel) creates a new manager
 * and POSTs its payload as UTF-8 JSON to base + "/PinCode/<operation>". Each writes the HTTP
 * status description to the console and deserializes the reply into RetornoPinCode. The calls are
 * synchronous and share nothing except the configuration read on each call.
 */
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace jalriren.biz
{
    public class PinCode
    {
        /// <summary>
        /// The configured base is used verbatim, so a trailing slash in it yields a double slash
        /// before PinCode.
        /// </summary>
        public static RetornoPinCode ConsultaPinCode(ConsultaPinCode data)
        {
            var manager = Interface.CreateManager();

            var request = WebRequest.Create($"{GetUrlBaseAPI(manager)}/PinCode/ConsultaPinCode");
            request.Method = "POST";

            string json = JsonConvert.SerializeObject(data);
            byte[] byteArray = Encoding.UTF8.GetBytes(json);

            // ContentLength is the UTF-8 byte count, and it must be set before GetRequestStream is
            // called.
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            // For HTTP, GetResponse throws WebException on error status codes, so deserialization
            // is reached only for successful replies. The cast assumes an http or https base
            // address.
            WebResponse response = request.GetResponse();
            Console.WriteLine(((HttpWebResponse)response).StatusDescription);
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();

            // An empty body deserializes to null, so callers must handle a null RetornoPinCode.
            return JsonConvert.DeserializeObject<RetornoPinCode>(responseFromServer);
        }

        /// <summary>
        /// Same flow as ConsultaPinCode, targeting the ConsultaPinCodeVenda route.
        /// </summary>
        public static RetornoPinCode ConsultaPinCodeVenda(entities.ConsultaPinCode data)
        {
            var manager = Interface.CreateManager();
            var request = WebRequest.Create($"{GetUrlBaseAPI(manager)}/PinCode/ConsultaPinCodeVenda");
            request.Method = "POST";

            string json = JsonConvert.SerializeObject(data);
            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/json; charset=utf-8";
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

            return JsonConvert.DeserializeObject<RetornoPinCode>(responseFromServer);
        }

        /// <summary>
        /// Same request shape, sent to the FinalizaPinCode route.
        /// </summary>
        public static RetornoPinCode FinalizaPinCode(entities.ConsultaPinCode data)
        {
            var manager = Interface.CreateManager();
            var request = WebRequest.Create($"{GetUrlBaseAPI(manager)}/PinCode/FinalizaPinCode");
            request.Method = "POST";

            string json = JsonConvert.SerializeObject(data);
            byte[] byteArray = Encoding.UTF8.GetBytes(json);

            request.ContentLength = byteArray.Length;

            request.ContentType = "application/json; charset=utf-8";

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

            return JsonConvert.DeserializeObject<RetornoPinCode>(responseFromServer);
        }

        /// <summary>
        /// Throws NullReferenceException if Config or MotorPromocao is null; otherwise it returns
        /// the endpoint text unchanged.
        /// </summary>
        public static string GetUrlBaseAPI(data.IManager manager)
        {
            return manager.Config.MotorPromocao.EndPointApi;
        }

        /// <summary>
        /// Same request shape, sent to the CancelarPinCode route.
        /// </summary>
        public static RetornoPinCode CancelarPinCode(ConsultaPinCode data)
        {
            var manager = Interface.CreateManager();
            var request = WebRequest.Create($"{GetUrlBaseAPI(manager)}/PinCode/CancelarPinCode");
            request.Method = "POST";

            string json = JsonConvert.SerializeObject(data);
            byte[] byteArray = Encoding.UTF8.GetBytes(json);

            request.ContentLength = byteArray.Length;

            request.ContentType = "application/json; charset=utf-8";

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

            return JsonConvert.DeserializeObject<RetornoPinCode>(responseFromServer);
        }
    }
}
