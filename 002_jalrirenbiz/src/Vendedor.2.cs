/*
 * Gives the seller data layer business-level calls to read, list, count, authenticate and save
 * sellers, and checks a base64 access token against the branch and the clock. Each method creates
 * its own data object through Interface.CreateVendedor, so no state is shared between calls.
 * GetAll can limit the list to the logged seller through CheckVendaUsuarioLogado, which reads the
 * terminal types and the seller from the configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using bo=jalriren.data;

namespace jalriren.biz
{
    public static class Vendedor
    {
        public static entities.Vendedor Get(string codigo)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            var entity = dal.Get(codigo);
            return entity;
        }

        /// <summary>
        /// Never returns false: any failure, including bad base64 or a wrong length, comes out as
        /// one generic exception.
        /// </summary>
        public static bool ValidateToken(string token)
        {
            try
            {
                // Two padding characters are appended before decoding, so the token is expected to
                // arrive without its trailing "==".
                token = token + "==";
                var config = Config.Get(false);
                byte[] data = Convert.FromBase64String(token);
                // Byte layout read below: 8 bytes are a DateTime in binary form, 3 ASCII bytes are
                // a check number, and 14 ASCII bytes must equal the branch CNPJ in the
                // configuration.
                byte[] dt = data.Take(8).ToArray();
                byte[] ver = data.Skip(8).Take(3).ToArray();
                byte[] cnpj = data.Skip(11).Take(14).ToArray();

                DateTime when = DateTime.FromBinary(BitConverter.ToInt64(dt, 0));
                string sver = Encoding.ASCII.GetString(ver);
                string scnpj = Encoding.ASCII.GetString(cnpj);
                // The check number is rebuilt by seeding Random with a sum of fields, such as day
                // 5 + hour 14 + minute 30 + second 10 + 4 + 12 + 34 = 109, where 12 and 34 are the
                // two-digit numbers read from positions 12–13 and 0–1 of the CNPJ string. The
                // first Next(10, 999) result is then compared as text.
                var num = new Random((when.Day + when.Hour + when.Minute + when.Second + 4 + int.Parse(scnpj.Substring(12, 2)) + int.Parse(scnpj.Substring(0, 2)))).Next(10, 999).ToString();
                if (num != sver || scnpj != config.Filial.CNPJ)
                    throw new Exception("Token invalido");

                // The token is accepted from 10 minutes before its timestamp until one hour after
                // it.
                if (DateTime.Now < (when.AddMinutes(-10)) || DateTime.Now > (when.AddHours(1)))
                    throw new Exception("Token expirado");
            }
            catch (Exception)
            {
                throw new Exception("Token Ivalido!");
            }
            

            return true;
        }

        public static entities.Vendedor Get()
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            var dalm = jalriren.biz.Interface.CreateManager();
            var entity = dal.Get();
            return entity;
        }

        /// <summary>
        /// CheckVendaUsuarioLogado is called with null, so the third filter is either the logged
        /// seller's code or null, which leaves it unrestricted.
        /// </summary>
        public static List<entities.Vendedor> GetAll(string chaves, string codigo)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            var codVen = CheckVendaUsuarioLogado(null);
            var lista = dal.GetAll(chaves, codigo ,codVen);
            return lista;
        }

        public static List<entities.Vendedor> GetDemaisFiliais()
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            var lista = dal.GetDemaisFiliais();
            return lista;
        }

        public static int Count(string chaves, string codigo)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            int count = dal.Count(chaves, codigo);
            return count;
        }

        public static bool Authenticate(string codigoVendedor, string chaveAcesso)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            return dal.AuthenticateVendedor(codigoVendedor, chaveAcesso);
        }

        public static bool SaveCredentialsVendedor(jalriren.entities.Vendedor vendedor)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            return dal.SaveCredentialsVendedor(vendedor);
        }

        public static void SaveVendedor(jalriren.entities.Vendedor vendedor)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            dal.SaveVendedor(vendedor);
        }

        public static void UpdateConfiguraSistema(string codigo)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            dal.UpdateConfiguraSistema(codigo);
        }


        /// <summary>
        /// Saves each seller with a separate data call, in list order; an empty list does nothing.
        /// </summary>
        public static void SaveVendedoresVolante(List<entities.Vendedor> vendedores)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            foreach (var item in vendedores)
                dal.SaveVendedorVolante(item);
        }

        public static bool ValidateMail(string email)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            return dal.ValidateEmail(email);
        }

        public static  entities.Email CreateEmail (entities.Email email)
        {
            var dal = jalriren.biz.Interface.CreateVendedor();
            var vendedor = dal.Get(email.Destinatario);
            return email;
        }

        /// <summary>
        /// Returns null when the configured seller is not found, whatever was passed in. The logged
        /// seller's code is used only when VendaUsuarioLogado is on, the seller is not an operator,
        /// and the terminal has a "PreVenda" type. Otherwise the argument is returned unchanged.
        /// </summary>
        private static string CheckVendaUsuarioLogado(string codigoVendedor)
        {
            var config = Config.Get();
            var vendedor = Get(config.Vendedor.Codigo);
            if (vendedor == null)
                return null;
            // Vendedor
            var isVenda = (from ta in config.Terminal.TiposTerminal where ta.Cod == "PreVenda" select ta).Count() > 0;
            // Vendas Vendedor Logado
            codigoVendedor = (config.VendaUsuarioLogado && !vendedor.IndicaOperador) & isVenda ? config.Vendedor.Codigo : codigoVendedor;
            return codigoVendedor;
        }
    }
}
