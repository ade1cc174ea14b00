/*
 * Static e-mail entry points: an invoice link, an XML export stream for an optional date range,
 * and password-reset notices.
 */
using System;
using System.Net.Mail;
using System.IO;


namespace jalriren.app.Helper
{
    public static class Email
    {
        public static void SendNFE(string subject, string mailto, string urlnota)
        {
        }

        public static void XmlPorEmail(string email, DateTime? inicio, DateTime? fim, Stream arquivo)
        {
        }

        public static void NotifyResetPassword(string to, string subject, string body)
        {
            using (var mensagem = new MailMessage(Settings.SMTP.User, to, subject, body) { IsBodyHtml = true })
            using (var smtp = new SmtpClient(Settings.SMTP.Host, Settings.SMTP.Port))
            {
                smtp.EnableSsl = Settings.SMTP.EnableSsl;
                if (!string.IsNullOrEmpty(Settings.SMTP.Pass))
                    smtp.Credentials = new System.Net.NetworkCredential(Settings.SMTP.User, Settings.SMTP.Pass);
                smtp.Send(mensagem);
            }
        }
    }
}
