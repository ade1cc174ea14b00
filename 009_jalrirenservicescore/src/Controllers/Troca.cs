/*
 * Prints exchange slips for queued exchange tickets. Run checks the license, loads Config if
 * needed, fetches the tickets for the terminal's print list and passes each to Imprimir. Imprimir
 * builds the text with PrintNFe and sends it to the terminal's printer or to the serial port from
 * PrinterSettings. The license state lives in static fields shared across Run calls, and any print
 * failure aborts the batch as an ApplicationException wrapping the original.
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
    public class Troca
    {
        public static jalriren.entities.Config Config { get; set; }
        /// <summary>
        /// When the next license check is due; null forces one.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// End of the 10-minute lockout after a failed check; while this lies in the future,
        /// ValidateLicense fails without checking.
        /// </summary>
        public static DateTime? dateReValidate;

        public static void Start()
        {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
        }

        public static void Imprimir(TicketTroca ticket)
        {
            // The route is chosen by the ticket number, not by the printer name. A non-blank
            // Ticket is sent to Terminal.Impressora through RawPrinterHelper, and a blank or null
            // one goes to the serial port.
            if (!string.IsNullOrWhiteSpace(ticket.Ticket))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(PrintNFe(ticket));
                    sb.AppendLine("");
                    sb.AppendLine("");
                    sb.Append('\x1B'.ToString());
                    sb.Append('m'.ToString());
                    RawPrinterHelper.SendStringToPrinter(ticket.Terminal.Impressora, sb.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir TicketTroca na impressora." + ex.Message);
                }
            }
            else
            {
                SerialPort serial = new SerialPort();
                try
                {
                    #region Settings Porta

                    serial.PortName = PrinterSettings.PortName;
                    serial.BaudRate = PrinterSettings.BaudRate;
                    serial.Parity = PrinterSettings.Parity;
                    serial.DataBits = PrinterSettings.DataBits;
                    serial.StopBits = PrinterSettings.StopBits;
                    serial.Handshake = PrinterSettings.Handshake;

                    #endregion

                    // Unlike the pre-sale slip, the serial text is not fitted to a line width, and
                    // only one copy is written.
                    serial.Open();
                    var texto = PrintNFe(ticket);
                    serial.Write(texto.ToString());
                    serial.WriteLine("");
                    serial.WriteLine("");
                    serial.Write('\x1B'.ToString());
                    serial.Write('m'.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir TicketTroca na porta." + ex.Message);
                }
                finally
                {
                    if (serial.IsOpen)
                        serial.Close();
                }
            }
        }

        /// <summary>
        /// Builds the slip from a header, the order or ticket number, the branch, the entry date,
        /// the sum of the items' Valor, one line per item and the item count.
        /// </summary>
        public static string PrintNFe(TicketTroca sliptroca)
        {
            decimal valor = sliptroca.ItensTicket.ToList().Aggregate(decimal.Zero,
                (current, item) => item.Valor + current);
            string texto = " \n" +
                           "***********************************************\n" +
                           "SLIP TROCA".Trim().PadLeft(25) + "\n" +
                           "***********************************************\n";
            // Only an exactly empty Ticket shows PEDIDO. A null Ticket takes the TICKET branch,
            // and through ?. the label prints with no number.
            if (sliptroca.Ticket == string.Empty)
                texto +=
                    $" PEDIDO : " + sliptroca.Pedido?.Trim().PadLeft(5, ' ') + "\n";
            else
                texto +=
                   $" TICKET : " + sliptroca.Ticket?.Trim().PadLeft(5, ' ') + "\n";
            // The branch code is read from the first item, so ItensTicket must not be empty.
            texto +=  $" FILIAL: " + sliptroca.ItensTicket[0].Filial.Codigo.Trim().PadLeft(5, ' ') + "\n" +
                   $" DATA/HORA: " + Convert.ToDateTime(sliptroca?.DataDigitacao).ToString("dd/MM/yyyy HH:mm") + " \n" +
                   $" VALOR TOTAL: " + valor.ToString() + "\n" +
                   " **********************************************\n" +
                   "                PRODUTOS                 \n" +
                   " ----------------------------------------\n" +
                   "COD PRODUTO  -  TAM  -  COR  -  VALOR  \n";

            foreach (var itemTicketTroca in sliptroca.ItensTicket)
            {
                // Columns are right-aligned with PadLeft: size to 7 characters, colour to 10 and
                // value to 10, so a size of 'M' becomes six spaces followed by M.
                texto += $"{itemTicketTroca?.Produto?.Codigo.Trim()}" +
                         $"{itemTicketTroca?.Tamanho?.Trim().PadLeft(7)}" +
                         $"{itemTicketTroca?.Cor?.Trim().PadLeft(10)}" +
                         $"{itemTicketTroca.Valor.ToString().PadLeft(10)}" +
                         $"\n";
            }

            texto += " ----------------------------------------\n";

            // Counts item lines, not the sum of their quantities.
            texto += "QTD PRODUTOS :" + sliptroca.ItensTicket.Count + "\n";

            return texto;
        }

        private static string GetProducts(List<ItemTicketTroca> itens)
        {
            string texto = string.Empty;
            foreach (var item in itens)
            {
                item.Totalizar();
                texto += item.Quantidade + "    X    " + item.Valor + "     " + item.Total + "\n";
                texto += item.Produto.Codigo + "\n";
                texto += item.Produto.CoresProdutos[0].Nome + "\n";
                texto += item.Produto.Nome + "\n";
                texto += "----------------------------------------------- \n";
                texto += "Soma:" + item.Total + "\n";
                texto += "----------------------------------------------- \n";
            }

            return texto;
        }

        /// <summary>
        /// Follows the same scheme as the pre-sale slip but without the automatic update. A failed
        /// check locks out further calls for 10 minutes, and a warning passes without advancing
        /// dateValidate.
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
                    catch (Exception)
                    {
                        dateValidate = null;
                        dateReValidate = DateTime.Now.AddMinutes(10);
                        System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                        return false;
                    }
                }
                return true; 
            }
        }

        public static void Run()
        {
            if (!ValidateLicense())
                return;
            
            try
            {
                // Config is reloaded when it is missing or its Migrate is null, and only after the
                // license check has passed.
                if (Config == null || Config.Migrate == null)
                    Config = jalriren.biz.Config.Get(true);

                var impressao = Settings.Terminal.Impressao.GetInList();
                var ticketsTroca = jalriren.biz.FilaTicketsTroca.TicketsTroca(impressao);

                foreach (var ticket in ticketsTroca)
                {
                    // The first ticket that throws stops the remaining ones.
                    Imprimir(ticket);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Erro ao tentar imprimir lista de troca. "+ex.Message,ex);
            }
        }
    }
}
