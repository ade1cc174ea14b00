/*
 * Declares a static entry point that takes an ACBr host address, its configuration port and the
 * XML of a consumer invoice.
 */
namespace jalriren.comm
{
    public static class Migrate
    {

        /// <param name="ip">Ip onde fica o executavel do ACBr</param>
        /// <param name="porta">Porta de configuração no ACBr</param>
        /// <param name="data">Xml da nota fiscal de consumidor</param>
        public static void SendNFCeBySocket(string ip, int porta, string data)
        {
        }
    }
}
