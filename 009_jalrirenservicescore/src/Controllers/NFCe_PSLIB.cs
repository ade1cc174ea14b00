/*
 * Declares one public emission method and two private helpers whose bodies return constants:
 * Emitir gives null, ConvertXmlBase64 null and IsValidEmail true, whatever the input, and none
 * calls another.
 */
using System;

using jalriren.biz;
using jalriren.entities;


using System.Xml.Serialization;

namespace jalriren.services.core.Controllers
{
    public class NFCe_PSLIB
    {
        public RetornoMigrate Emitir(String CNPJ, String chaveAcesso, String chaveParceiro, MigrateTipoAmbiente ambiente, int uf, String token, String cscToken, bool autopreenchimento, String xmlEnvio, String email)
        {
            return null;
        }

        private String ConvertXmlBase64(String xml)

        {

            return null;

        }

        private static Boolean IsValidEmail(String email)
        {
            return true;
        }
    }
}
