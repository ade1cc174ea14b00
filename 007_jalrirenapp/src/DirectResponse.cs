/*
 * Response envelope of the "Direct" style controllers: DirectResponseHelper.Response builds it
 * (data, success, message, result type) and the Controller.Direct extension writes any object as
 * a JSON answer.
 */
using System.Web.Mvc;
using Newtonsoft.Json;

namespace jalriren.app
{
    public enum TypeResult
    {
        Success,
        Error
    }

    public class DirectResponse
    {
        public object data { get; set; }
        public bool success { get; set; }
        public string message { get; set; }
        public TypeResult type { get; set; }
    }

    public static class DirectResponseHelper
    {
        public static DirectResponse Response(object data, bool success = true, string message = null, TypeResult type = TypeResult.Success)
        {
            return new DirectResponse
            {
                data = data,
                success = success,
                message = message,
                type = type
            };
        }
    }

    public static class DirectControllerExtensions
    {
        /// <summary>
        /// Writes the object as JSON (settings of Helper.Json), for GET and POST alike.
        /// </summary>
        public static ActionResult Direct(this Controller controller, object response)
        {
            return new ContentResult
            {
                Content = JsonConvert.SerializeObject(response, Helper.Json.SerializerSettings),
                ContentType = "application/json"
            };
        }
    }
}
