using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalriren.stubs.webapis
{
    /// <summary>A reply of a route: status code and JSON text.</summary>
    public class Resposta
    {
        public int Status = 200;
        public string Json;
        public static Resposta De(object valor, int status = 200) => new Resposta { Status = status, Json = JsonConvert.SerializeObject(valor, Formatting.None) };
    }

    /// <summary>
    /// The listener the three stand-ins share: POST /token (password grant; the reply is compact JSON
    /// beginning {"access_token":" as the callers cut the token out of the text), then routes that need a
    /// token it gave (Bearer), looked up with repeated slashes taken as one. State is a JSON file.
    /// </summary>
    public abstract class ApiServer
    {
        readonly HashSet<string> tokens = new HashSet<string>();
        protected readonly string arquivo;
        protected readonly object trava = new object();
        HttpListener listener;

        protected ApiServer(string arquivo)
        {
            this.arquivo = arquivo;
        }

        /// <summary>The reply to a route other than /token; null when the route is not one of this API.</summary>
        protected abstract Resposta Atender(string rota, JToken corpo, string bearer);

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            listener.BeginGetContext(Receber, null);
        }

        public void Stop()
        {
            listener?.Close();
        }

        protected string NovoToken()
        {
            lock (tokens)
            {
                var token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return token;
            }
        }

        protected bool TokenValido(string token)
        {
            lock (tokens) return token != null && tokens.Contains(token);
        }

        protected JToken Ler(string vazio)
        {
            return JToken.Parse(File.Exists(arquivo) ? File.ReadAllText(arquivo) : vazio);
        }

        protected void Gravar(JToken estado)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            File.WriteAllText(arquivo, estado.ToString(Formatting.Indented));
        }

        void Receber(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = listener.EndGetContext(ar);
                listener.BeginGetContext(Receber, null);
            }
            catch (Exception) { return; } // listener closed
            Resposta resposta;
            try
            {
                string texto = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string rota = Regex.Replace(ctx.Request.Url.AbsolutePath, "/+", "/").TrimEnd('/').ToLowerInvariant();
                string autorizacao = ctx.Request.Headers["Authorization"] ?? "";
                string bearer = autorizacao.StartsWith("Bearer ") ? autorizacao.Substring(7).Trim() : null;
                if (ctx.Request.HttpMethod != "POST")
                    resposta = Resposta.De(new { mensagem = "Only POST is served." }, 405);
                else if (rota == "/token")
                    resposta = Token(HttpUtility.ParseQueryString(texto));
                else
                {
                    lock (trava)
                        resposta = Atender(rota, texto.Trim().Length == 0 ? new JObject() : JToken.Parse(texto), bearer)
                            ?? Resposta.De(new { mensagem = "Route not served: " + rota }, 404);
                }
            }
            catch (Exception e)
            {
                resposta = Resposta.De(new { mensagem = e.Message }, 400);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(resposta.Json);
            ctx.Response.StatusCode = resposta.Status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>A bearer token for a password grant that names a user and a key; any other request is refused.</summary>
        Resposta Token(System.Collections.Specialized.NameValueCollection form)
        {
            if (form["grant_type"] != "password" || string.IsNullOrWhiteSpace(form["username"]) || string.IsNullOrWhiteSpace(form["password"]))
                return Resposta.De(new { error = "invalid_grant", error_description = "grant_type=password, username and password are required." }, 400);
            return Resposta.De(new { access_token = NovoToken(), token_type = "bearer", expires_in = 86399 });
        }

        protected static Resposta NaoAutorizado() => Resposta.De(new { mensagem = "Authorization has been denied for this request." }, 401);
    }
}
