using System.Collections.Generic;
using System.Reflection;
using jalriren.services.core.PayGo.CustomObjects;
using jalriren.services.core.PayGo.Enums;
using Settings = jalriren.biz.Settings;

namespace jalriren.services.core.PayGo
{
    public static class PayGoUtils
    {
        /// <summary>
        /// Dados da automação que toda transação PayGo Web exige: nome, versão e empresa da automação e
        /// as capacidades dela (PWINFO_AUTCAP: 4 = valor fixo, sempre presente; 8 = vias do cliente e
        /// do estabelecimento impressas separadamente, como nos comprovantes RCPTCHOLDER/RCPTMERCH).
        /// </summary>
        public static List<PW_Parameter> GetParametrosObrigatorios()
        {
            return new List<PW_Parameter>
            {
                Parametro(E_PWINFO.PWINFO_AUTNAME, Settings.Aplicacao.AplicationName),
                Parametro(E_PWINFO.PWINFO_AUTVER, Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                Parametro(E_PWINFO.PWINFO_AUTDEV, "SELROZO SISTEMAS"),
                Parametro(E_PWINFO.PWINFO_AUTCAP, "12")
            };
        }

        internal static PW_Parameter Parametro(E_PWINFO info, string valor)
        {
            return new PW_Parameter(info.ToString(), (int)info, valor);
        }
    }
}
