using Newtonsoft.Json;
using System;

namespace jalriren.webapi.Helper
{
    /// <summary>
    /// Configuração do Newtonsoft.Json usada pelos controllers MVC ao montar o JSON da resposta.
    /// </summary>
    public static class Json
    {
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            // pedido, venda e nota fiscal referenciam uns aos outros
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static JsonSerializerSettings SerializerSettings { get { return serializerSettings; } }
    }

    /// <summary>
    /// Envelope das respostas: situação, mensagem, dados e a exceção, se houver.
    /// </summary>
    public class JsonResponse
    {
        public JsonResponseStatus Status { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public Exception Exception { get; set; }
    }
}
