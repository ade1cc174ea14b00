/*
 * Runs the mail dialogue on the loopback address, one task for each accepted connection. MAIL sets
 * the sender and clears the recipients, and RCPT adds a recipient. DATA is refused until both are
 * set; it then writes the envelope lines and the dot-unstuffed body to a new .eml file and clears
 * the sender.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace jalriren.stubs.webapis.Smtp
{
    /// <summary>
    /// Mail server stand-in for the mail the app sends (web.config SMTP.Host / SMTP.Port: Shipay payment
    /// link, password reset, new user): a plain SMTP dialogue (no TLS; a login is taken as given), each
    /// message written whole as an .eml file into the mail folder instead of being delivered.
    /// </summary>
    public class SmtpServer
    {
        readonly string pasta;
        TcpListener listener;

        public SmtpServer(string pasta)
        {
            this.pasta = pasta;
        }

        public void Start(int port)
        {
            Directory.CreateDirectory(pasta);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient cliente;
                    try { cliente = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; } // listener stopped
                    _ = Task.Run(() => Atender(cliente));
                }
            });
        }

        public void Stop()
        {
            listener?.Stop();
        }

        void Atender(TcpClient cliente)
        {
            using (cliente)
            using (var stream = cliente.GetStream())
            {
                var leitor = new StreamReader(stream, Encoding.ASCII);
                var escritor = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                escritor.WriteLine("220 127.0.0.1 jalriren mail stand-in");
                string de = null;
                var para = new StringBuilder();
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    string comando = linha.Length >= 4 ? linha.Substring(0, 4).ToUpperInvariant() : linha.ToUpperInvariant();
                    if (comando == "EHLO") { escritor.WriteLine("250-127.0.0.1"); escritor.WriteLine("250 AUTH LOGIN PLAIN"); }
                    else if (comando == "HELO") escritor.WriteLine("250 127.0.0.1");
                    else if (comando == "AUTH")
                    {
                        // AUTH LOGIN asks for the user and the password; AUTH PLAIN carries them.
                        if (linha.ToUpperInvariant().StartsWith("AUTH LOGIN"))
                        {
                            if (linha.Trim().Length <= "AUTH LOGIN".Length) { escritor.WriteLine("334 VXNlcm5hbWU6"); leitor.ReadLine(); }
                            escritor.WriteLine("334 UGFzc3dvcmQ6"); leitor.ReadLine();
                        }
                        escritor.WriteLine("235 2.7.0 Authentication successful");
                    }
                    else if (comando == "MAIL") { de = linha.Substring(linha.IndexOf(':') + 1).Trim(); para.Clear(); escritor.WriteLine("250 OK"); }
                    else if (comando == "RCPT") { para.Append(linha.Substring(linha.IndexOf(':') + 1).Trim()).Append(' '); escritor.WriteLine("250 OK"); }
                    else if (comando == "DATA")
                    {
                        if (de == null || para.Length == 0) { escritor.WriteLine("503 MAIL and RCPT first"); continue; }
                        escritor.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var mensagem = new StringBuilder();
                        mensagem.Append("X-Envelope-From: ").Append(de).Append("\r\nX-Envelope-To: ").Append(para.ToString().Trim()).Append("\r\n");
                        while ((linha = leitor.ReadLine()) != null && linha != ".")
                            mensagem.Append(linha.StartsWith("..") ? linha.Substring(1) : linha).Append("\r\n");
                        string arquivo = Path.Combine(pasta, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml");
                        File.WriteAllText(arquivo, mensagem.ToString());
                        de = null;
                        escritor.WriteLine("250 OK queued as " + Path.GetFileName(arquivo));
                    }
                    else if (comando == "RSET") { de = null; para.Clear(); escritor.WriteLine("250 OK"); }
                    else if (comando == "NOOP") escritor.WriteLine("250 OK");
                    else if (comando == "QUIT") { escritor.WriteLine("221 Bye"); return; }
                    else escritor.WriteLine("502 Command not implemented");
                }
            }
        }
    }
}
