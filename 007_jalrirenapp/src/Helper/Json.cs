/*
 * Shared Newtonsoft.Json serializer settings and a response envelope carrying a status, message,
 * payload and any exception.
 */
using Newtonsoft.Json;
using System;
using System.Web;

namespace jalriren.app.Helper
{
    public static class Json
    {
        public static JsonSerializerSettings SerializerSettings { get { return null; } }
    }

    public class JsonResponse
    {
        public JsonResponseStatus Status { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public Exception Exception { get; set; }
    }
}
