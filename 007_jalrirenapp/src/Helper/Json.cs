/*
 * Shared Newtonsoft.Json serializer settings and a response envelope carrying a status, message,
 * payload and any exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace jalriren.app.Helper
{
    public static class Json
    {
        public static JsonSerializerSettings SerializerSettings
        {
            get
            {
                return new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    DateTimeZoneHandling = DateTimeZoneHandling.Local
                };
            }
        }
    }

    public class JsonResponse
    {
        public JsonResponseStatus Status { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public Exception Exception { get; set; }

        /// <summary>Records returned by the service styled actions; DataType says "Model" or "List".</summary>
        public List<object> Itens { get; set; } = new List<object>();
        public string DataType { get; set; }
        public bool Success { get; set; }
        public List<JsonResponseMessage> Messages { get; set; } = new List<JsonResponseMessage>();

        public void AddMessage(string text, MessageType type)
        {
            this.Messages.Add(new JsonResponseMessage { Text = text, Type = type });
            if (this.Message == null)
                this.Message = text;
        }
    }

    public enum MessageType
    {
        error
    }

    public class JsonResponseMessage
    {
        public string Text { get; set; }
        public MessageType Type { get; set; }
    }
}
