/*
 * Security jobs of the app: identity of the signed-in store, access-key reset by e-mail
 * (CONTROLE_LEMBRAR_SENHA through IControleLembrarSenha), revoking a reset and the manager's
 * authorization by PIN.
 */
using System;
using System.Web;

namespace jalriren.biz.support
{
    public class SecurityBiz
    {
        public appFilial GetInfo(string login)
        {
            return AutentificarBiz.Montar(login);
        }

        /// <summary>
        /// Sets the new access key of the seller who asked for the reset "hash" and marks the
        /// request done.
        /// </summary>
        public void ChangeInfoPassword(string hash, string password)
        {
            var dal = jalriren.biz.Interface.CreateControleLembrarSenha();
            var controle = dal.Get(new jalriren.entities.ControleLembrarSenha { Hash = hash.ToGuid() });
            if (controle == null)
                throw new Exception("Solicitação de redefinição inválida ou já utilizada.");

            var vendedor = jalriren.biz.Vendedor.Get(controle.Vendedor);
            if (vendedor == null)
                throw new Exception("Vendedor da solicitação não encontrado.");

            vendedor.Acesso = new jalriren.entities.Acesso { Senha = password };
            if (!jalriren.biz.Vendedor.SaveCredentialsVendedor(vendedor))
                throw new Exception("Não foi possível redefinir o acesso.");

            dal.ChangeStatus(hash, password);
        }

        /// <summary>
        /// Records a reset request for the seller with this e-mail and mails the link of the
        /// Security/Redefinir screen with its hash.
        /// </summary>
        public void ResetPassword(string email, string fromAddress)
        {
            var controle = new jalriren.entities.ControleLembrarSenha
            {
                Codigo = Guid.NewGuid(),
                Hash = Guid.NewGuid(),
                Email = email,
                Efetivado = "P",
                DataEnvio = DateTime.Now
            };
            jalriren.biz.Interface.CreateControleLembrarSenha().PrepareNew(controle);

            var request = HttpContext.Current?.Request;
            var raiz = request == null ? "" : request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath.TrimEnd('/');
            var url = raiz + "/Security/Redefinir?hash=" + controle.Hash;

            jalriren.app.Helper.Email.NotifyResetPassword(email, "Redefinição de acesso",
                "Para redefinir seu acesso, abra o endereço abaixo:<br/><br/><a href=\"" + url + "\">" + url + "</a>" +
                "<br/><br/>Mensagem enviada por " + fromAddress + ".");
        }

        public void RevokeResetPassword(string login, string hash)
        {
            jalriren.biz.Interface.CreateControleLembrarSenha().revokeResetPassword(hash);
        }

        /// <summary>
        /// A manager (IndicaGerente) authorizes "request" with his code and PIN; the reason is the
        /// one typed or the predefined one.
        /// </summary>
        public static object GetAutorizacao(string chave, string pin, string request, string reason, string motivoPreDefinido)
        {
            var gerente = string.IsNullOrWhiteSpace(chave) ? null : jalriren.biz.Vendedor.Get(chave);
            var autorizado = gerente != null && gerente.IndicaGerente && jalriren.biz.Vendedor.Authenticate(chave, pin);

            return new
            {
                success = autorizado,
                message = autorizado ? null : "Autorização negada.",
                request,
                reason = string.IsNullOrWhiteSpace(reason) ? motivoPreDefinido : reason,
                codigo = autorizado ? gerente.Codigo : null,
                nome = autorizado ? gerente.Nome : null
            };
        }
    }
}
