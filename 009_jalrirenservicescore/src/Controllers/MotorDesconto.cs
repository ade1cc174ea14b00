/*
 * Runs the discount and promotion sync. Start prepares the context and loads Config. Each Run then
 * checks the license at most once a day before calling MotorPromocao.Sync. When the license check
 * fails, the sync is skipped; any other failure is rethrown as an ApplicationException that
 * carries the original.
 */
using System;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core.Controllers;

namespace jalriren.services.core.Controllers
{
    public class MotorDesconto
    {
        public static jalriren.entities.Config Config { get; set; }
        /// <summary>
        /// Time after which the next Run checks the license again; null forces a check.
        /// </summary>
        public static DateTime? dateValidate;

        public static void Start()
        {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
        }

        public static void Run()
        {
            try
            {
                Console.WriteLine("Iniciando Processo Sincronização.");

                if (dateValidate == null || dateValidate < DateTime.Now)
                {
                    // This is advanced before the check, so a warning still postpones the next
                    // check by a day, while a hard failure sets it back to null so the next Run
                    // checks again.
                    dateValidate = DateTime.Now.AddDays(1);
                    try
                    {
                        Security.CheckLicenca();
                    }
                    catch (LicenseWarningException)
                    {
                        Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                    }
                    catch (Exception)
                    {
                        dateValidate = null;
                        Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                        return;
                    }

                }

                jalriren.biz.MotorPromocao.Sync();

                Console.WriteLine("Fim Processo Sincronização.");
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Erro sincronização do motor desconto. " + ex.Message, ex);
            }
        }

    }
}
