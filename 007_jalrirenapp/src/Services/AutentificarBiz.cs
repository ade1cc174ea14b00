/*
 * Sign-in of the app: checks the seller's code and access key (biz.Vendedor.Authenticate) and
 * gives the store the seller works for (biz.Config, biz.Filial, biz.Vendedor).
 */
using System;

namespace jalriren.biz.support
{
    public class AutentificarBiz
    {
        public appFilial GetFilial(string login, string chaveAcesso)
        {
            if (!jalriren.biz.Vendedor.Authenticate(login, chaveAcesso))
                throw new UnauthorizedAccessException("Login ou chave de acesso inválidos.");

            return Montar(login);
        }

        /// <summary>
        /// The store of the seller "login" (the sign-in code): store and head office of the current
        /// config, the terminal's till number and the seller.
        /// </summary>
        internal static appFilial Montar(string login)
        {
            var vendedor = jalriren.biz.Vendedor.Get(login);
            if (vendedor == null)
                return null;

            var config = jalriren.biz.Config.Get();
            var filial = config?.Filial ?? jalriren.biz.Filial.Get();
            var matriz = config?.Matriz;

            return new appFilial
            {
                codigo = login,
                nome = filial?.Nome,
                cliente = new appCliente
                {
                    codigo = matriz?.Codigo ?? filial?.Codigo,
                    nome = matriz?.Nome ?? filial?.Nome
                },
                vendedor = new appVendedor
                {
                    codigo = vendedor.Codigo,
                    nome = vendedor.Nome
                },
                caixa = new appCaixa
                {
                    numero = (config?.Terminal?.Codigo).ToInt32()
                },
                matriz = new appMatriz
                {
                    nome = matriz?.Nome ?? filial?.Nome
                },
                config = new appConfig()
            };
        }
    }
}
