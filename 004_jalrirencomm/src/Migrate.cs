/*
 * Declares a static entry point that takes an ACBr host address, its configuration port and the
 * XML of a consumer invoice.
 */
using System.Net.Sockets;
using System.Text;

namespace jalriren.comm
{
    public static class Migrate
    {

        /// <param name="ip">Ip onde fica o executavel do ACBr</param>
        /// <param name="porta">Porta de configuração no ACBr</param>
        /// <param name="data">Xml da nota fiscal de consumidor</param>
        public static void SendNFCeBySocket(string ip, int porta, string data)
        {
            // O ACBr Monitor recebe cada comando em texto terminado por "\r\n.\r\n" e responde
            // na mesma conexão.
            using (var client = new TcpClient(ip, porta))
            using (var stream = client.GetStream())
            {
                byte[] envio = Encoding.Default.GetBytes(data + "\r\n.\r\n");
                stream.Write(envio, 0, envio.Length);
                stream.Flush();

                client.ReceiveTimeout = 30000;
                var buffer = new byte[4096];
                stream.Read(buffer, 0, buffer.Length);
            }
        }
    }
}
