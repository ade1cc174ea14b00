/*
 * Exception log of the payment screens: WriteException appends the exception to a text file
 * (e.g. message.txt) in the web app's App_Data folder.
 */
using System;
using System.IO;

namespace jalriren.app.Helper
{
    public static class Log
    {
        private static readonly object Trava = new object();

        public static void WriteException(Exception ex, string arquivo)
        {
            try
            {
                var pasta = Path.Combine(jalriren.app.App_Start.ConfigurationManager.P, "App_Data");
                lock (Trava)
                {
                    Directory.CreateDirectory(pasta);
                    File.AppendAllText(Path.Combine(pasta, arquivo), string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, ex, Environment.NewLine));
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
