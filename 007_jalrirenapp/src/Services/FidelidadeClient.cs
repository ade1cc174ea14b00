/*
 * Client of the loyalty API (endpoint in the DB config, Config.Fidelidade) used by the app's
 * Fidelidade screen, over the existing calls of biz.Fidelidade.
 */
namespace jalriren.comm
{
    public class FidelidadeClient
    {
        public string GetToken()
        {
            return jalriren.biz.Fidelidade.GetToken();
        }

        public string GetInformacoesCliente(string token, string cpf)
        {
            return jalriren.biz.Fidelidade.GetInfo(token, cpf);
        }

        public string SetCredito(string token, string cpf, string pedido, decimal valor, string mensagem)
        {
            return jalriren.biz.Fidelidade.SetCredito(token, cpf, pedido, valor, mensagem);
        }

        public string SetResgate(string token, string cpf, string pedido, decimal valorResgate, decimal valorVenda)
        {
            return jalriren.biz.Fidelidade.SetResgate(token, cpf, pedido, valorResgate, valorVenda);
        }
    }
}
