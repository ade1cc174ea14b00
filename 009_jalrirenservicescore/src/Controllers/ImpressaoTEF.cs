/*
 * Runs one TEF receipt-printing pass: Start prepares the context and calls Run, which loads the
 * configuration once, passes a license gate, then prints queued receipts for the configured
 * terminals. The static fields dateValidate and dateReValidate persist across calls and decide
 * when the license is next checked and how long a failed check blocks runs.
 */
using System;

using jalriren.entities;
using jalriren.biz;

namespace jalriren.services.core.Controllers
{
    public static class ImpressaoTEF
    {
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// When the license must next be checked; null or a past time forces a check.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// Set ten minutes ahead after a failed check; while it lies in the future, ValidateLicense
        /// returns false without checking again.
        /// </summary>
        public static DateTime? dateReValidate;
        public static void Start()
        {
            jalriren.services.core.Controllers.Config.StartContext();
            Run();
        }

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
                        // A success caches validity for one day, e.g. a check at 10:00 is skipped
                        // until 10:00 the next day.
                        dateValidate = DateTime.Now.AddDays(1);
                    }
                    catch (LicenseWarningException ex)
                    {
                        // A warning still returns true but leaves dateValidate unchanged, so the
                        // next call checks again.
                        Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                    }
                    catch (Exception ex)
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
            if (Config == null)
                Config = jalriren.biz.Config.Get(true);

            if (!ValidateLicense())
                return;

            // Once ValidateLicense has returned true, this block runs only after its warning path,
            // because the other two paths leave dateValidate a day ahead.
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                // This is set before the check, so even a failure here postpones the next check by
                // a day.
                dateValidate = DateTime.Now.AddDays(1);
                try
                {
                    Security.CheckLicenca();
                }
                catch (LicenseWarningException ex)
                {
                    Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return;
                }
            }

            Impressao();
        }

        public static void Impressao()
        {
            //CUPONS
            string terminais = Settings.Terminal.Impressao.GetInList();
            // With no printing terminal configured, nothing is printed.
            if (string.IsNullOrEmpty(terminais))
            {
                Console.WriteLine("Necessário configurar o terminal de impressão de TEF.");
            }
            else
            {
                var cupons = jalriren.biz.TEF.GetTEFByTerminais(terminais);
                foreach (FilaTEF x in cupons)
                {
                    // Each queued entry may hold a customer copy and a store copy. Blank copies
                    // are skipped, and the customer copy prints first.
                    if (!String.IsNullOrWhiteSpace(x.CupomCliente))
                    {
                        TEF.Print(x.CupomCliente, x);
                    }
                    if (!String.IsNullOrWhiteSpace(x.CupomLoja))
                    {
                        TEF.Print(x.CupomLoja, x);
                    }
                }
            }
        }
    }
}
