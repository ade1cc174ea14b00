/*
 * Runs the price-table update job behind a cached license check. Start must run first: it starts
 * the configuration context and loads Config. run calls ValidateLicense and then executes a stored
 * procedure only when the store parameter ServicoUpdatePrice equals ".T.". It prints errors
 * instead of throwing them. All state is static, so every caller in the process shares the license
 * cache.
 */
using System;
using jalriren.biz;

using jalriren.entities;

namespace jalriren.services.core.Controllers
{
    public class UpdatePrice
    {
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// Time after which the license must be checked again; a successful check sets it one day
        /// ahead.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// While this time is in the future, ValidateLicense refuses without checking; a failed
        /// check sets it ten minutes ahead.
        /// </summary>
        public static DateTime? dateReValidate;

        public static void Start()
        {                                  
            jalriren.services.core.Controllers.Config.StartContext();                                 
            Config = jalriren.biz.Config.Get();
        }
        
        /// <summary>
        /// Example: a check that fails at 10:00 sets dateReValidate to 10:10, and every call before
        /// 10:10 returns false with no new check. A warning returns true but leaves dateValidate
        /// unset, so the next call checks again. Success skips checks for one day.
        /// </summary>
        public static bool ValidateLicense()
        {
            if (dateReValidate != null && dateReValidate.Value > DateTime.Now)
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
                        jalriren.biz.Security.CheckLicencaTrayService();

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
            }

            return true;
        }
        
        /*SERVICO PARA ATUALIZAR TABELA DE TROCA DA TABELA DE PRECO*/
        public static void run()
        {          
            if (!ValidateLicense()) return;

            try 
            {
                ParametroLoja param = jalriren.biz.Config.GetParametro("ServicoUpdatePrice");
                // Exact, case-sensitive comparison: ".t." or "T" does not run the procedure,
                // although the success message still prints.
                if (param.ValorAtual == ".T.")
                {
                    jalriren.biz.Config.ExecuteCommand("exec LX_LJ_ATUALIZA_PRECO_LOG_CalvoZa");
                }
                Console.WriteLine("Serviço de atualização de preço  executado!"); 
            }
            catch (Exception err)
            {
                Console.WriteLine("Erro ao executar serviço de atualização de preço " + err.Message);
            }
        }      
    }
}
