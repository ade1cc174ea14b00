/*
 * Forwards pending CFe XML documents, both sales and cancellations, through NFeMigrate.SendXMLCFE,
 * and marks each part as sent when its reply starts with "100". Start loads Config and may set a
 * printer name; Run reloads Config if needed, skips the notes that
 * ControladorNotas.ImpedirEnvioNota holds back, and sends each unsent part separately. If either
 * part failed, it prints the message returned by ControladorNotas.ControlarEnvioNotas.
 */
using jalriren.biz;
using jalriren.entities;
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace jalriren.services.core.Controllers
{
    public class SendXmlSat
    {
        public static DateTime? dateValidate = null;

        private static string _NomeImpressora = "";

        public static jalriren.entities.Config Config { get; set; }

        public static void Start(string impressora = "")
        {
            jalriren.services.core.Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
            if (!string.IsNullOrWhiteSpace(impressora))
                _NomeImpressora = impressora;
        }

        public static void Run()
        {
            if (Config == null || Config.Migrate == null) Config = jalriren.biz.Config.Get(true);
            var notas = jalriren.biz.NotaFiscal.GetNotaPendenteEnvioCFE();
            foreach (var nota in notas)
            {
                // Notes for which ImpedirEnvioNota(nota, 3, 5) returns true are skipped in this
                // pass.
                if (ControladorNotas.ImpedirEnvioNota(nota, 3, 5))
                {
                    continue;
                }

                try
                {
                    bool enviadoVenda = false;
                    bool enviadoCancelamento = false;
                    bool erroVenda = false;
                    bool erroCancelamento = false;

                    // The CNPJ is reduced to digits before sending, so 12.345.678/0001-90 becomes
                    // 12345678000190.
                    nota.Filial.CNPJ = System.Text.RegularExpressions.Regex.Replace(nota.Filial.CNPJ, "[^\\d]", "");

                    if (!nota.XmlSatEnviadoMigrate)
                    {
                        try
                        {
                            // Only this exact UTF-8 declaration followed by "\n" is removed; any
                            // other prolog is sent as it is. Any exception counts as a failed
                            // send.
                            var retornoMigrate = NFeMigrate.SendXMLCFE(nota.Xml.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n", ""), Config.Migrate.ChaveCliente, "", Config.Migrate.TipoAmbiente, nota.Filial.CNPJ);
                            Console.WriteLine("CFe " + nota.Numero + " / " + nota.Serie.Codigo + " Mod: " + nota.NumeroModeloFiscal + " | Retorno: " + retornoMigrate);
                            // A reply shorter than three characters makes Substring throw, and the
                            // catch then marks the sale as an error.
                            enviadoVenda = retornoMigrate.Substring(0, 3) == "100";
                            erroVenda = !enviadoVenda;
                        }
                        catch
                        {
                            erroVenda = true;
                        }
                    }

                    // The cancellation is sent only when its XML exists and it has not been sent
                    // yet, whatever the outcome of the sale.
                    if (!nota.CancelamentoXmlSatEnviadoMigrate && !string.IsNullOrEmpty(nota.XmlCancelamento))
                    {
                        try
                        {
                            var retornoMigrateCancel = NFeMigrate.SendXMLCFE(nota.XmlCancelamento.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n", ""), Config.Migrate.ChaveCliente, "", Config.Migrate.TipoAmbiente, nota.Filial.CNPJ);
                            Console.WriteLine("CFe " + nota.Numero + " / " + nota.Serie.Codigo + " Mod: " + nota.NumeroModeloFiscal + " | Retorno: " + retornoMigrateCancel);
                            enviadoCancelamento = retornoMigrateCancel.Substring(0, 3) == "100";
                            erroCancelamento = !enviadoCancelamento;
                        }
                        catch
                        {
                            erroCancelamento = true;
                        }
                    }

                    // Each part is marked as sent on its own, so a sale that succeeds is not
                    // resent when its cancellation fails.
                    if (enviadoVenda) jalriren.biz.NotaFiscal.UpdateEnviadoCfe(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo);
                    if (enviadoCancelamento) jalriren.biz.NotaFiscal.UpdateCancelamentoEnviadoCfe(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo);

                    if (erroVenda || erroCancelamento) 
                    {
                        var msgErro = ControladorNotas.ControlarEnvioNotas(nota, 3);
                        Console.WriteLine(msgErro);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("CFe " + nota.Numero + " / " + nota.Serie.Codigo + " Mod: " + nota.NumeroModeloFiscal + " | Retorno: " + e.Message);
                }
            }
        }
    }
}
