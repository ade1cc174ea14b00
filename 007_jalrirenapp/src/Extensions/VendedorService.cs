/*
 * Sellers (biz.Vendedor): the signed-in seller, one by code or e-mail, saving a seller, the
 * floating (volante) sellers of the other stores and their saving, and the account token (made,
 * mailed and checked).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using jalriren.entities;

namespace jalriren.app.Extensions
{
    public class VendedorService
    {
        public static VendedorService Default { get; } = new VendedorService();

        public Vendedor Get()
        {
            return jalriren.biz.Vendedor.Get();
        }

        public Vendedor GetByCodigo(string codigo)
        {
            return jalriren.biz.Vendedor.Get(codigo);
        }

        public Vendedor GetVendedorByMail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;
            return jalriren.biz.Vendedor.GetAll(null, null)
                .FirstOrDefault(v => string.Equals(v.Email?.Trim(), email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Saves the seller and, when one is given, his access key.</summary>
        public ServiceResult Save(Vendedor vendedor)
        {
            try
            {
                jalriren.biz.Vendedor.SaveVendedor(vendedor);
                if (!string.IsNullOrEmpty(vendedor.Acesso?.Senha) && !jalriren.biz.Vendedor.SaveCredentialsVendedor(vendedor))
                    return new ServiceResult { IsSuccess = false, Message = "Não foi possível salvar o acesso." };
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }

        /// <summary>
        /// Makes the account token that biz.Vendedor.ValidateToken checks (moment, check number and
        /// store CNPJ, base64 without its padding) and mails it to the seller.
        /// </summary>
        public string GenerateToken(Vendedor vendedor)
        {
            var cnpj = jalriren.biz.Config.Get(false).Filial.CNPJ;
            var when = DateTime.Now;
            string num;
            // The check number must have three digits (three bytes of the token).
            while ((num = NumeroVerificacao(when, cnpj)).Length != 3)
                when = when.AddSeconds(-1);

            var dados = BitConverter.GetBytes(when.ToBinary())
                .Concat(Encoding.ASCII.GetBytes(num))
                .Concat(Encoding.ASCII.GetBytes(cnpj))
                .ToArray();
            var token = Convert.ToBase64String(dados).TrimEnd('=');

            if (!string.IsNullOrWhiteSpace(vendedor?.Email))
                jalriren.app.Helper.Email.NotifyResetPassword(vendedor.Email, "Acesso ao sistema",
                    "Olá " + vendedor.Nome + ",<br/><br/>use o código abaixo para ativar seu acesso (válido por uma hora):<br/><br/><b>" + token + "</b>");
            return token;
        }

        private static string NumeroVerificacao(DateTime when, string cnpj)
        {
            return new Random(when.Day + when.Hour + when.Minute + when.Second + 4 + int.Parse(cnpj.Substring(12, 2)) + int.Parse(cnpj.Substring(0, 2))).Next(10, 999).ToString();
        }

        public List<Vendedor> GetVendedoresVolante()
        {
            return jalriren.biz.Vendedor.GetDemaisFiliais();
        }

        public ServiceResult SaveVendedoresVolante(List<Vendedor> vendedores)
        {
            try
            {
                jalriren.biz.Vendedor.SaveVendedoresVolante(vendedores ?? new List<Vendedor>());
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }

        /// <summary>
        /// Checks the account token (biz.Vendedor.ValidateToken) and then saves the seller's
        /// access key.
        /// </summary>
        public ServiceResult ValidateAccountToken(string token, Vendedor vendedor)
        {
            try
            {
                jalriren.biz.Vendedor.ValidateToken(token);
                if (vendedor != null && !jalriren.biz.Vendedor.SaveCredentialsVendedor(vendedor))
                    return new ServiceResult { IsSuccess = false, Message = "Não foi possível salvar o acesso." };
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }
    }
}
