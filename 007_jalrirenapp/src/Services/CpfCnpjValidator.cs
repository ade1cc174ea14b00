/*
 * Check digits of a CPF (11 digits) or CNPJ (14 digits), through biz.Cliente.CheckCPF/CheckCNPJ;
 * search keys as the screens send them, trimmed to single spaces; and the page of a paged search.
 */
using System.Text.RegularExpressions;

namespace jalriren.services.core
{
    public static class CpfCnpjValidator
    {
        public static bool IsValidCpfCnpj(string cpfCnpj)
        {
            var numero = (cpfCnpj ?? "").Trim().Replace(".", "").Replace("-", "").Replace("/", "");
            if (numero.Length == 11)
                return jalriren.biz.Cliente.CheckCPF(numero);
            if (numero.Length == 14)
                return jalriren.biz.Cliente.CheckCNPJ(numero);
            return false;
        }
    }

    public static class StringHelper
    {
        /// <summary>The keys trimmed, with runs of blanks made one space; "" for none.</summary>
        public static string NormalizeSearch(string chaves)
        {
            return chaves == null ? "" : Regex.Replace(chaves.Trim(), @"\s+", " ");
        }
    }

    /// <summary>Paging of a search: the page asked (Skip/Take) and the total found.</summary>
    public class PagingExtended
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public int Total { get; set; }
    }
}
