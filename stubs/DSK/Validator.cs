// Stand-in for the outside licence library DSKLicense (the licence server/validator can't be had).
// Only the members the code calls. The validator always refuses: Decriptar yields no licence
// and ValidarLicenca throws eInvalidLicense, so the licence checks (Manager.CheckLicenca*) stay in force.
using System;

namespace DSKLicense
{
    public class Validator
    {
        /// <summary>Days before expiry from which a warning is given.</summary>
        public int NumDias { get; set; } = 7;

        /// <summary>The licence text as stored in the parameters.</summary>
        public string Content { get; set; }

        /// <summary>No key is known here: nothing is decrypted.</summary>
        public static string Decriptar(string licenca)
        {
            return string.Empty;
        }

        /// <summary>Always refuses the licence.</summary>
        public void ValidarLicenca(string cnpj)
        {
            throw new eInvalidLicense("Licença inválida.");
        }

        public class eNearExpiredDate : Exception
        {
            public eNearExpiredDate(string message) : base(message) { }
        }

        public class eExpiredDate : Exception
        {
            public eExpiredDate(string message) : base(message) { }
        }

        public class eInvalidLicense : Exception
        {
            public eInvalidLicense(string message) : base(message) { }
        }

        public class eNotAllowedCNPJ : Exception
        {
            public eNotAllowedCNPJ(string message) : base(message) { }
        }
    }
}
