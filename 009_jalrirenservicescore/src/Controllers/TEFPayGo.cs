/*
 * Processes the terminal's pending TEF sales through the PayGo library. Start requires a
 * configured terminal code. Run reloads Config if needed and passes the license check. For each
 * pending entry it then starts a sale, collects the result parameters and hands them to
 * confirmUndoTransaction. A failure on one entry is recorded with GravarResultadoErro and the loop
 * moves on to the next.
 */
using System;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core.PayGo.Enums;
using jalriren.services.core.Controllers;

namespace jalriren.services.core.Controllers
{
    public static class TEFPayGo
    {
        public static jalriren.entities.Config Config { get; set; }
        /// <summary>
        /// When the next license check is due; null forces one.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// End of the 10-minute lockout that follows a failed check.
        /// </summary>
        public static DateTime? dateReValidate;

        public static void Start()
        {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
            if (String.IsNullOrWhiteSpace(Settings.Terminal.Codigo))
                throw new ApplicationException("O terminal de TEF não foi informado nas configurações.");
        }

        /// <summary>
        /// A warning still returns true but leaves dateValidate unchanged, so the check runs again
        /// on the next call.
        /// </summary>
        public static bool ValidateLicense()
        {
            if (dateReValidate.HasValue && dateReValidate.Value > DateTime.Now)
            {
                Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }
            else
            {
                dateReValidate = null;
                if (dateValidate == null || dateValidate < DateTime.Now)
                {
                    try
                    {
                        Security.CheckLicencaTrayService();
                        dateReValidate = null;
                        dateValidate = DateTime.Now.AddDays(1);
                    }
                    catch (LicenseWarningException)
                    {
                        Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                    }
                    catch (Exception)
                    {
                        dateValidate = null;
                        dateReValidate = DateTime.Now.AddMinutes(10);
                        Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                        return false;
                    }
                }

                return true;
            }
        }

        public static void Run()
        {
            if (Config == null || Config.Migrate == null)
                Config = jalriren.biz.Config.Get(true);

            if (!ValidateLicense())
                return;

            // The code is wrapped in single quotes before it is passed to GetTEFPendente.
            var terminal = "'" + Settings.Terminal.Codigo + "'";
            var filaTefPendente = jalriren.biz.TEF.GetTEFPendente(terminal);
            
            foreach (var tef in filaTefPendente)
            {
                try
                {
                    E_PWOPER pwOper = (E_PWOPER)Enum.Parse(typeof(E_PWOPER), PayGo.Operations.Vender);
                    // Tests whether TipoPagamento is a substring of "C1": 'C', '1', 'C1' and an
                    // empty string give 1, and anything else gives 2.
                    var iTipoTransacao = "C1".Contains(tef.TipoPagamento) ? 1 : 2;
                    var mandatory = PayGo.PayGoUtils.GetParametrosObrigatorios();

                    PayGo.PGWLib pgwlib = new PayGo.PGWLib(true);
                    // The amount is formatted as currency in the current culture, lowercased, and
                    // stripped of r, $, dots and commas, leaving its digits. Under a culture that
                    // shows 1.234,50, this yields 123450.
                    pgwlib.setValores(Config, tef.Parcelas, tef.Valor.ToString("c").ToLower().Trim().Replace("r", "").Replace("R", "").Replace("$", "").Replace(".", "").Replace(",", ""), tef.ID.ToString(),iTipoTransacao);
                    int resultado = pgwlib.startTransaction(pwOper, mandatory);
                    var retorno = new System.Collections.Generic.List<PayGo.CustomObjects.PW_Parameter>();
                    retorno = pgwlib.getTransactionResult();
                    // A -2599 result appends a 'Pendente' parameter to the list that
                    // confirmUndoTransaction receives.
                    if (resultado == -2599)
                        retorno.Add(new PayGo.CustomObjects.PW_Parameter("Pendente", 0, ""));

                    pgwlib.confirmUndoTransaction(retorno);
                }
                catch (Exception ex)
                {
                    PayGo.PGWLib.GravarResultadoErro(tef.ID.ToString(), ex.Message);
                }
            }
        }
    }
}
