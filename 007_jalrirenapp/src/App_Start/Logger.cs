/*
 * Log of the app: one line per event in App_Data/log/yyyyMMdd.log of the web app, tagged with
 * the id given (store code, exception id). Page() logs for the page (request) being served.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;

namespace jalriren.app.App_Start
{
    /// <summary>
    /// Writes each logged event as one timestamped line to the trace listeners and appends the same
    /// line to a daily file under App_Data/log in the app root. An instance carries an optional id
    /// and, once Page() has run, the raw URL of the current request, and both go in front of the
    /// message. A static lock serializes file writes across all instances, and IO or permission
    /// errors on the file are dropped so the caller goes on.
    /// </summary>
    public class Logger
    {
        private static readonly object Trava = new object();
        private readonly string id;
        private string pagina;

        public Logger()
        {
        }

        public Logger(string id)
        {
            this.id = id;
        }

        public Logger Page()
        {
            // Null when there is no current HttpContext or request, and then no URL is written;
            // returning this lets calls chain, as new Logger(id).Page().LogError(ex).
            this.pagina = HttpContext.Current?.Request?.RawUrl;
            return this;
        }

        public void Log(string mensagem, TraceLevel nivel)
        {
            Escrever(nivel, mensagem);
        }

        public void Log(Exception ex, TraceLevel nivel)
        {
            Escrever(nivel, ex?.ToString());
        }

        public void LogError(Exception ex)
        {
            Escrever(TraceLevel.Error, ex?.ToString());
        }

        private void Escrever(TraceLevel nivel, string mensagem)
        {
            // Each missing part is dropped with its trailing space: id "AB12", no page and message
            // "x" at Error give "<time> [Error] AB12 x".
            var linha = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}{4}", DateTime.Now, nivel,
                id == null ? "" : id + " ", pagina == null ? "" : pagina + " ", mensagem);
            Trace.WriteLine(linha);
            try
            {
                var pasta = Path.Combine(ConfigurationManager.P, "App_Data", "log");
                // The lock is static, so writes from concurrent requests through any Logger are
                // serialized.
                lock (Trava)
                {
                    Directory.CreateDirectory(pasta);
                    File.AppendAllText(Path.Combine(pasta, DateTime.Now.ToString("yyyyMMdd") + ".log"), linha + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
