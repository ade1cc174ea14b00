/*
 * Reads the program's local settings from its configuration file. This class stores no values, so
 * each getter goes back to ConfigurationManager. The nested static classes group appSettings keys
 * by subject. GetBool and GetInt convert the raw strings, so a missing or malformed key gives
 * false or a default number instead of an exception. ListaTerminais turns one delimited key into a
 * list of terminal codes, or into a quoted SQL IN list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace jalriren.biz
{
    /// <summary>
    /// Configurações locais do programa (serviços e aplicação), lidas do arquivo de configuração:
    /// a conexão "DefaultConnection" em connectionStrings e as demais chaves em appSettings.
    /// </summary>
    public static class Settings
    {
        public static string ConnectionString
        {
            // The null-conditional gives null when there is no "DefaultConnection" entry, instead
            // of throwing.
            get { return ConfigurationManager.ConnectionStrings["DefaultConnection"]?.ConnectionString; }
        }

        public static string GetAppSetting(string key)
        {
            // Gives null for a key that is not in appSettings; the helpers below handle that null.
            return ConfigurationManager.AppSettings[key];
        }

        private static bool GetBool(string key)
        {
            var valor = GetAppSetting(key)?.Trim();
            if (string.IsNullOrEmpty(valor)) return false;
            // Only "1", "true" or "s" count as true, ignoring case and surrounding spaces. For
            // example, " S " becomes "S" and is true, while "yes" or "0" is false.
            return valor == "1" || valor.Equals("true", StringComparison.OrdinalIgnoreCase) || valor.Equals("s", StringComparison.OrdinalIgnoreCase);
        }

        private static int GetInt(string key, int padrao = 0)
        {
            int valor;
            // A missing key sends null to TryParse, which fails and returns padrao. "abc" also
            // gives padrao, while " 8080 " is trimmed and gives 8080.
            return int.TryParse(GetAppSetting(key)?.Trim(), out valor) ? valor : padrao;
        }

        /// <summary>
        /// Lista de códigos de terminal de uma chave (separados por vírgula ou ponto e vírgula).
        /// </summary>
        public class ListaTerminais
        {
            /// <summary>
            /// Only the key is kept; the setting is read again on every GetAll call.
            /// </summary>
            private readonly string _key;

            public ListaTerminais(string key)
            {
                _key = key;
            }

            public List<string> GetAll()
            {
                // Example: "001; '002',,003" splits into "001", " '002'" and "003", with the empty
                // entry dropped. Trimming spaces and then quotes gives ["001","002","003"]. An
                // entry such as "''" is empty after trimming, so the Where drops it.
                return (GetAppSetting(_key) ?? string.Empty)
                    .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => a.Trim().Trim('\''))
                    .Where(a => a.Length > 0)
                    .ToList();
            }

            /// <summary>
            /// Os códigos no formato de uma lista IN do SQL ('001','002'); vazio quando nenhum.
            /// </summary>
            public string GetInList()
            {
                // Each inner single quote is doubled so that it is escaped, so O'B becomes 'O''B'.
                // With no codes the result is an empty string.
                return string.Join(",", GetAll().Select(a => "'" + a.Replace("'", "''") + "'"));
            }
        }

        public static class Terminal
        {
            public static string Codigo { get { return GetAppSetting("Terminal.Codigo"); } }

            /// <summary>Terminais cujos documentos este posto imprime.</summary>
            public static ListaTerminais Impressao { get; } = new ListaTerminais("Terminal.Impressao");

            /// <summary>Terminais cujas notas este posto emite.</summary>
            public static ListaTerminais Emissao { get; } = new ListaTerminais("Terminal.Emissao");
        }

        public static class Aplicacao
        {
            public static string AplicationName
            {
                get
                {
                    var nome = GetAppSetting("Aplicacao.Nome");
                    // When "Aplicacao.Nome" is blank, the name falls back to the entry assembly's
                    // name. If GetEntryAssembly returns null, it falls back to the AppDomain's
                    // friendly name.
                    if (string.IsNullOrWhiteSpace(nome))
                        nome = Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;
                    return nome;
                }
            }

            public static bool Nativo { get { return GetBool("Nativo"); } }
        }

        public static class Impressora
        {
            public static string Etiquetas { get { return GetAppSetting("Impressora.Etiquetas"); } }

            public static bool IndicaEmissaoComImpressao { get { return GetBool("Impressora.IndicaEmissaoComImpressao"); } }
        }

        public static class SAT
        {
            public static int LogSAT { get { return GetInt("SAT.LogSAT"); } }

            public static int SatHomolog { get { return GetInt("SAT.SatHomolog"); } }
        }

        public static class SlipPreVenda
        {
            /// <summary>
            /// Defaults to one copy when the key is missing or not a number; an explicit "0" still
            /// gives 0.
            /// </summary>
            public static int QuantidadeImpressao { get { return GetInt("SlipPreVenda.QuantidadeImpressao", 1); } }
        }

        public static class TEFConfig
        {
            public static bool IndicaGerarLog { get { return GetBool("TEF.IndicaGerarLog"); } }

            public static bool IndicaMultiplasTentativasCancelamento { get { return GetBool("TEF.IndicaMultiplasTentativasCancelamento"); } }
        }

        public static class SMTP
        {
            public static string Host { get { return GetAppSetting("SMTP.Host"); } }

            /// <summary>
            /// Port 25 is used when the key is missing or not a number.
            /// </summary>
            public static int Port { get { return GetInt("SMTP.Port", 25); } }

            public static string User { get { return GetAppSetting("SMTP.User"); } }

            public static string Pass { get { return GetAppSetting("SMTP.Pass"); } }

            public static bool EnableSsl { get { return GetBool("SMTP.EnableSsl"); } }
        }

        public static class Support
        {
            public static string Email { get { return GetAppSetting("Support.Email"); } }
        }
    }
}
