/*
 * Stand-in for the outside label print API that the web app (WordService through
 * biz.CoreEtiqueta, AppSettings Impressora.URLAPI) and the label printers' service (009
 * ImpressaoEtiquetaAPI) call. It listens on 127.0.0.1 and answers:
 *   POST Etiqueta/Imprimir     a print plan {ID, Nome, Etiquetas: [...]}: keeps it as pending, writes
 *                              the labels it would print to a text file, and answers the plan with
 *                              its Codigo (sequence) and Qtty (labels to print).
 *   POST Etiqueta/GetPendente  {ImpressoraID}: the oldest plan not yet printed, or null.
 *   POST Etiqueta/SetImpresso  {PlanoImpressaoEtiquetaID, Impresso}: marks the plan printed (or
 *                              leaves it pending) and answers it.
 * Plans are kept as JSON files in its plans folder; printed labels go to its printed folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalriren.stubs.etiquetaapi
{
    public class EtiquetaApiServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly string planos, impressas;

        public EtiquetaApiServer(int porta, string planos, string impressas)
        {
            this.planos = planos;
            this.impressas = impressas;
            Directory.CreateDirectory(planos);
            Directory.CreateDirectory(impressas);
            listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Atender, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        void Atender(IAsyncResult resultado)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = listener.EndGetContext(resultado);
                listener.BeginGetContext(Atender, null);
            }
            catch (Exception)
            {
                return;   // closed
            }

            int status = 200;
            string resposta;
            try
            {
                string corpo;
                using (var leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                    corpo = leitor.ReadToEnd();
                var pedido = string.IsNullOrWhiteSpace(corpo) ? new JObject() : JObject.Parse(corpo);
                var rota = contexto.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                JToken plano;
                lock (this)
                {
                    if (rota == "etiqueta/imprimir")
                        plano = Imprimir(pedido);
                    else if (rota == "etiqueta/getpendente")
                        plano = Pendente();
                    else if (rota == "etiqueta/setimpresso")
                        plano = MarcarImpresso((Guid)pedido["PlanoImpressaoEtiquetaID"], (bool)pedido["Impresso"]);
                    else
                    {
                        status = 404;
                        plano = new JObject { ["Message"] = "rota desconhecida: " + rota };
                    }
                }
                resposta = plano == null ? "null" : plano.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                status = 400;
                resposta = new JObject { ["Message"] = ex.Message }.ToString(Formatting.None);
            }

            var bytes = Encoding.UTF8.GetBytes(resposta);
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = "application/json; charset=utf-8";
            contexto.Response.ContentLength64 = bytes.Length;
            contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
            contexto.Response.Close();
        }

        JObject Imprimir(JObject plano)
        {
            var etiquetas = plano["Etiquetas"] as JArray;
            if (etiquetas == null || etiquetas.Count == 0)
                throw new ArgumentException("plano sem etiquetas");

            var id = plano["ID"]?.Type == JTokenType.String ? (Guid)plano["ID"] : Guid.Empty;
            if (id == Guid.Empty)
                id = Guid.NewGuid();
            var codigo = Directory.GetFiles(planos, "*.json").Length + 1;
            plano["ID"] = id;
            plano["Codigo"] = codigo.ToString("000000");
            plano["Qtty"] = etiquetas.Sum(e => Copias(e));
            plano["Impresso"] = false;
            File.WriteAllText(Path.Combine(planos, id + ".json"), plano.ToString());

            var texto = new StringBuilder();
            texto.AppendLine($"PLANO {plano["Codigo"]} {plano["Nome"]} ({plano["Qtty"]} etiquetas)");
            foreach (var e in etiquetas)
                for (var i = 0; i < Copias(e); i++)
                {
                    texto.AppendLine("----");
                    texto.AppendLine($"{e["NomeProduto"]}");
                    texto.AppendLine($"REF: {e["CodigoProduto"]}  COR: {e["Cor"]}  TAM: {e["Grade"]}");
                    texto.AppendLine($"COD: {e["CodigoBarra"]}");
                    texto.AppendLine($"PRECO: {(decimal?)e["Preco"] ?? 0:0.00}");
                }
            File.WriteAllText(Path.Combine(impressas, $"{plano["Codigo"]}-{id}.txt"), texto.ToString());
            return plano;
        }

        /// <summary>A label with no quantity is printed once, as the printers' service does.</summary>
        static int Copias(JToken etiqueta)
        {
            var quantidade = (int?)etiqueta["Quantidade"] ?? 0;
            return quantidade > 0 ? quantidade : 1;
        }

        JObject Pendente()
        {
            return Directory.GetFiles(planos, "*.json").Select(f => JObject.Parse(File.ReadAllText(f)))
                .Where(p => !(bool)p["Impresso"]).OrderBy(p => (string)p["Codigo"]).FirstOrDefault();
        }

        JObject MarcarImpresso(Guid id, bool impresso)
        {
            var arquivo = Path.Combine(planos, id + ".json");
            if (!File.Exists(arquivo))
                throw new ArgumentException("plano desconhecido: " + id);
            var plano = JObject.Parse(File.ReadAllText(arquivo));
            plano["Impresso"] = impresso;
            File.WriteAllText(arquivo, plano.ToString());
            return plano;
        }
    }
}
