/*
 * Prints pre-sale (quote) slips for queued tickets. Run validates the license, makes sure Config
 * is loaded, fetches the tickets for the terminal's print list and passes each to Imprimir.
 * Imprimir looks up the terminal's printer, builds the slip with PrintNFeCustom and sends it
 * either to the named printer or to the serial port described by PrinterSettings. selectPrinter
 * sets the shared _LengthLine width that AjustLine uses to fit serial output. The license state
 * sits in static fields, so the daily check and the lockout span all Run calls.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core;
using jalriren.services.core.Controllers;
namespace jalriren.services.core.Controllers
{
    public class SlipPreVenda
    {
        /// <summary>
        /// Column width for serial output, set by selectPrinter. Its start value 0 makes AjustLine
        /// leave lines unchanged, and a printer name that matches nothing keeps whatever width an
        /// earlier match set.
        /// </summary>
        private static int _LengthLine;

        public static jalriren.entities.Config Config { get;  set; }
        /// <summary>
        /// When the next full license check is due; null means check on the next call.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// While this lies in the future, ValidateLicense fails at once without contacting the
        /// license check.
        /// </summary>
        public static DateTime? dateReValidate;

        public static void Start(string impressora = "")
        {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
            Configurar();
        }

        public static void Configurar()
        {
            Helper.Console.WriteLine("Aguarde, configurando a comunicação... ");

            Helper.Console.WriteLine();
            Helper.Console.Write(Helper.Console.GetLine());
        }

        public static void Imprimir(TicketSuspenso ticket)
        {
            // Tickets without items print nothing and skip the printer lookup.
            if (ticket.ItensTicket.Count == 0)
                return;
            var impressora = jalriren.biz.Terminal.GetTerminalImpressora(ticket.Terminal.Codigo,
                Settings.Aplicacao.AplicationName);
            
            // The looked-up printer is copied onto the ticket's terminal, and the branch below
            // tests that copied name.
            ticket.Terminal.Impressora = impressora.Impressora;
            ticket.Terminal.CodigoImpressora = impressora.CodigoImpressora;
            // Must run before the serial branch, because AjustLine reads the width this sets.
            selectPrinter(ticket.Terminal.Impressora);

            // Number of copies; a setting of zero or below still prints one.
            var quantidade = Settings.SlipPreVenda.QuantidadeImpressao <= 0 ? 1 : Settings.SlipPreVenda.QuantidadeImpressao;
            // A non-blank printer name sends the text through RawPrinterHelper; a blank one falls
            // back to the serial port.
            if (!string.IsNullOrWhiteSpace(ticket.Terminal.Impressora))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(PrintNFeCustom(ticket));
                    sb.AppendLine("");
                    sb.AppendLine("");
                    // The ESC and 'm' pair goes after two blank lines at the end of each copy.
                    sb.Append('\x1B'.ToString());
                    sb.Append('m'.ToString());
                    // The same built string is sent once per copy, one SendStringToPrinter call
                    // each.
                    for (int i = 0; i < quantidade; i++)
                        RawPrinterHelper.SendStringToPrinter(ticket.Terminal.Impressora, sb.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir SlipPreVenda na impressora." + ex.Message);
                }
            }
            else
            {
                SerialPort serial = new SerialPort();
                try
                {
                    // Each copy rebuilds the text and opens, writes and closes the port; if a
                    // write throws partway through a copy, the finally block closes the port.
                    for (int i = 0; i < quantidade; i++)
                    {
                        Helper.Console.WriteLine("Iniciou Impressão");
                        #region Settings Porta

                        serial.PortName = PrinterSettings.PortName;
                        serial.BaudRate = PrinterSettings.BaudRate;
                        serial.Parity = PrinterSettings.Parity;
                        serial.DataBits = PrinterSettings.DataBits;
                        serial.StopBits = PrinterSettings.StopBits;
                        serial.Handshake = PrinterSettings.Handshake;

                        #endregion

                        serial.Open();
                        var texto = PrintNFeCustom(ticket);
                        // Only the serial path fits lines to _LengthLine; the named-printer path
                        // sends the text as built.
                        texto = AjustLine(texto);
                        serial.Write(texto.ToString());
                        serial.WriteLine("");
                        serial.WriteLine("");
                        serial.Write('\x1B'.ToString());
                        serial.Write('m'.ToString());
                        Helper.Console.WriteLine("Encerrou Impressão");
                        serial.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir SlipPreVenda na porta." + ex.Message);
                }
                finally
                {
                    if (serial.IsOpen)
                        serial.Close();
                }
            }
            
        }

        /// <summary>
        /// Builds the slip as one string: a fixed header, the issuer and customer blocks, the
        /// document number, the sold products, any exchanged products, then a SOMA line and the
        /// amount to pay.
        /// </summary>
        public static string PrintNFeCustom(TicketSuspenso sliptroca)
        {
            decimal valor = sliptroca.ItensTicket.ToList().Aggregate(decimal.Zero,
                (current, item) => item.Valor + current);
            
            // The document number uses SequencialPreVenda only when the configuration's
            // ImportarPreVenda is set and the sequence is not blank; otherwise it uses
            // FormatPedido. The CPF line stays empty when Cliente.CPF is null or empty. Operands
            // are evaluated left to right, so GetProducts(false) runs Totalizar and fills each
            // item's Total before HasProductChange and GetSomatoria read Total.
            string texto = " \n" +
                           "------------------------------------------\n" +
                           "DOCUMENTO AUXILIAR DE VENDA - ORÇAMENTO \n" +
                           "    NÃO É DOCUMENTO FISCAL \n" +
                           "    NÃO É VÁLIDO COMO REBIBO \n" +
                           "    E COMO GARANTIA DE MERCADORIA \n" +
                           "    NÃO COMPROVA PAGAMENTO \n" +
                           "------------------------------------------\n" +
                           " Identificação do Estabelecimento Emitente\n"+
                           "------------------------------------------\n" +
                            $"Denominação: {sliptroca.NomeEmpresa}\n" +
                            $"CNPJ: {sliptroca.FormatCNPJ()}\n" +
                            $"------------------------------------------\n"+
                           "     Identificação do Destinatário \n" +
                           "------------------------------------------\n" +
                            $"Nome: {sliptroca.Cliente.Nome}\n" +
                            $"CNPJ/CPF: {(string.IsNullOrEmpty(sliptroca.Cliente.CPF) ? "" : sliptroca.FormatCPF())}\n" +
                           "------------------------------------------\n" +
                            $"No. do Vendedor{sliptroca.Vendedor}\n" +
                            $"No. do Documento: {(biz.Config.Get(false).ImportarPreVenda ? (string.IsNullOrWhiteSpace(sliptroca.SequencialPreVenda) ? sliptroca.FormatPedido() : sliptroca.SequencialPreVenda) : sliptroca.FormatPedido())}\n" +
                            $"No. do Documento Fiscal:_______\n" +
                            $"------------------------------------------\n" +
                            "                PRODUTOS \n" +
                            $"------------------------------------------\n" +
                            GetProducts(sliptroca.ItensTicket, false) +
                            HasProductChange(sliptroca.ItensTicket) +
                            GetSomatoria(sliptroca.ItensTicket, true) +
                            "\n------------------------------------------\n" +
                            GetSomatoria(sliptroca.ItensTicket, false) +
                            "\n";

            // Applied to the whole text, so the headings are covered as well as the product lines
            // that GetProducts already passed through it.
            texto = texto.RemoveDiacritical();
            return texto;
        }

        private static void selectPrinter(string impressora)
        {
            // Matching is by substring of the upper-cased name. Because the loop keeps
            // overwriting, a name containing several of these keeps the last one in array order:
            // 'SWEDA/DARUMA' gives DARUMA and a width of 30.
            string[] impressoras = new[] { "DIEBOLD", "SWEDA", "DARUMA" };
            string impreSelecionada = string.Empty;
            foreach (string impre in impressoras)
                impreSelecionada = impressora.ToUpper().Contains(impre) ? impre : impreSelecionada;

            switch (impreSelecionada)
            {
                case "DIEBOLD":
                    _LengthLine = 42;
                    break;
                case "SWEDA":
                    _LengthLine = 40;
                    break;
                case "DARUMA":
                    _LengthLine = 30;
                    break;
                default:
                    break;
            }
        }

        private static String AjustLine(string text)
        {
            // Splitting on \n and adding \n after every piece leaves one extra trailing \n when
            // the text already ends with one; for example "a\n" becomes "a\n\n".
            var lines = text.Split(new string[] { "\n" }, StringSplitOptions.None);
            string output = string.Empty;
            foreach (string s in lines)
            {
                output += AjustLine(s, _LengthLine) + "\n";
            }
            return output;
        }

        /// <summary>
        /// Shortens a line by deleting one pair of characters per loop step: first a double space,
        /// else '--', else '**'. For example, 45 characters with a limit of 40 give dif 5, which is
        /// rounded up to 6, so three steps remove up to six characters and leave 39. A line with
        /// none of these pairs stays over the limit, and a limit of 0 returns the line as it is.
        /// </summary>
        private static String AjustLine(string line, int limit)
        {
            int dif = line.Length > limit ? line.Length - limit : 0;
            int resto = dif % 2;
            if (limit == 0)
                return line;
            dif += resto > 0 ? 1 : 0;
            for (int i = 0; i < dif; i += 2)
            {
                if (line.Contains("  "))
                    line = ReplaceFirst(line, "  ", "");
                else if (line.Contains("--"))
                    line = ReplaceFirst(line, "--", "");
                else if (line.Contains("**"))
                    line = ReplaceFirst(line, "**", "");
                
            }
            return line;
        }

        /// <summary>
        /// Replaces only the first occurrence, so ('a  b  c', '  ', '') gives 'ab  c'; when there
        /// is no match, the text comes back unchanged.
        /// </summary>
        private static String ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// With troca false, each item is recalculated through Totalizar and listed only if its
        /// Total is positive. With troca true, negative Totals are listed as they stand, without
        /// recalculating. Items whose Total is zero appear in neither list, and every listed
        /// product needs at least one entry in CoresProdutos.
        /// </summary>
        private static string GetProducts(List<ItemTicketSuspenso> itens, bool troca)
        {
            string texto = string.Empty;
            foreach (ItemTicketSuspenso item in itens) 
            {
                if(!troca)
                    item.Totalizar();
                if ((item.Total > decimal.Zero && !troca) || (item.Total < decimal.Zero && troca))
                {
                    texto += item.Quantidade.ToString() + "        X          " + item.Valor.ToString() + "        " + item.Total.ToString() + "\n";
                    texto += item.Produto.Codigo +"\n";
                    texto += "Cor: "+ item.Produto.CoresProdutos[0].Nome.TrimEnd() +"          Tam.: " + item.Tamanho +"\n";
                    texto += item.Produto.Nome +"\n";
                    texto += "------------------------------------------\n";
                }

                
			}
            return texto.RemoveDiacritical();
        }

        /// <summary>
        /// Quantities count only when positive, but each Total is added with its sign, so exchanged
        /// items lower the amount. For example, totals 100 and -30 with quantities 2 and -1 give
        /// 'SOMA: 2' and 70. With sum true this returns the SOMA line; with sum false, the VALOR A
        /// PAGAR line followed by two line breaks.
        /// </summary>
        private static string GetSomatoria(List<ItemTicketSuspenso> itens, bool sum)
        {
                    int qtd = 0;
                    decimal total;
                    total = 0;

                    foreach (ItemTicketSuspenso item in itens)
                    {
                        qtd += item.Quantidade > 0 ? item.Quantidade : 0;
                        total += item.Total;
                    }
            return sum ? "SOMA: " + qtd +"                          "+ total.ToString() : "VALOR A PAGAR                     "+ total.ToString() +"\n \n";
        }

        private static string HasProductChange(List<ItemTicketSuspenso> itens)
        {
            string texto = string.Empty;
            // The exchange heading and its products appear only when some item has a negative
            // Total, which needs Totalizar to have run first.
            int count = itens.Where(a => a.Total < 0).Count();

            if (count > 0)
                texto = "                PRODUTOS TROCA\n"+
                        "------------------------------------------\n"+
                        GetProducts(itens, true);
                       
            return texto;
        }

        /// <summary>
        /// Returns false while the 30-minute lockout in dateReValidate is running. Otherwise it
        /// calls CheckLicencaTrayService at most once a day. A warning or a successful automatic
        /// update returns true without setting dateValidate, so the check repeats on the next call.
        /// </summary>
        public static bool ValidateLicense()
        {
            if (dateReValidate.HasValue && dateReValidate.Value > DateTime.Now)
            {
                System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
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
                        dateValidate = DateTime.Now.AddDays(1);
                    }
                    catch (LicenseWarningException)
                    {
                        System.Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                    }
                    catch (Exception ex)
                    {

                        var bResponse = false;
                        // A LicenseException triggers AutomaticLicenseUpdate(false), and if that
                        // returns true this call passes.
                        if (ex is LicenseWarningException || ex is LicenseException)
                        {
                            if (Security.AutomaticLicenseUpdate(false))
                            {
                                bResponse = true;
                            }
                        }

                        if (bResponse == false)
                        {
                            dateValidate = null;
                            // Other failures block further calls for 30 minutes and force a fresh
                            // check afterwards.
                            dateReValidate = DateTime.Now.AddMinutes(30);
                            System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public static void Run()
        {
            if (!ValidateLicense())
                return;
            
            // Config is reloaded through Get(true) when it is missing or its Migrate is null.
            if (Config == null || Config.Migrate == null)
                Config = jalriren.biz.Config.Get(true);

            var impressao = Settings.Terminal.Impressao.GetInList();
            
            // The first ticket that fails to print stops the rest of the batch, and the failure is
            // rethrown with the original message in its text.
            var ticketsTroca =  jalriren.biz.FilaSlipPreVenda.TicketsTroca(impressao);
            try
            {
                foreach (var ticket in ticketsTroca)
                {
                    Imprimir(ticket);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Erro ao tentar imprimir lista de pre-venda."+ex.Message);
            }

        }
    }
}
