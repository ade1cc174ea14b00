using System;
using jalriren.data;

namespace jalriren.biz
{
    /// <summary>
    /// Verificação da licença de uso, pela camada de dados escolhida (IManager.CheckLicenca*).
    /// Lança LicenseException / LicenseWarningException como o Manager.
    /// </summary>
    public static class Security
    {
        /// <summary>Licença da aplicação (PDV).</summary>
        public static void CheckLicenca()
        {
            IManager manager = Interface.CreateManager();
            manager.CheckLicenca();
        }

        /// <summary>Licença dos serviços de bandeja (impressão, TEF, preços).</summary>
        public static void CheckLicencaTrayService()
        {
            IManager manager = Interface.CreateManager();
            manager.CheckLicencaTrayService();
        }

        /// <summary>Licença do serviço de emissão SAT/NFC-e.</summary>
        public static void CheckLicencaTrayServiceSAT()
        {
            IManager manager = Interface.CreateManager();
            manager.CheckLicencaTrayServiceSAT();
        }

        /// <summary>
        /// Relê a configuração (e com ela a licença gravada nos parâmetros, que pode ter sido
        /// renovada) e valida de novo. Retorna verdadeiro quando a licença passou a ser válida.
        /// </summary>
        /// <param name="sat">Valida a licença do serviço SAT em vez da dos serviços de bandeja.</param>
        public static bool AutomaticLicenseUpdate(bool sat)
        {
            try
            {
                IManager manager = Interface.CreateManager();
                manager.RecreateConfig();

                if (sat)
                    manager.CheckLicencaTrayServiceSAT();
                else
                    manager.CheckLicencaTrayService();

                return true;
            }
            catch (LicenseWarningException)
            {
                // Licença válida, perto de expirar.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
