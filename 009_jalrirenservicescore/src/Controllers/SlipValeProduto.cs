/*
 * Prints the queued gift-voucher slips for this terminal and records on each queue entry whether
 * it printed. Run checks the license, makes sure Config is loaded, fetches the queue entries for
 * the terminal's print setting and hands them to PrintSlipValeProduto. That method looks up each
 * entry's printer and calls PrintItem. PrintItem builds the slip from text and escape sequences,
 * then sends it either to the named printer through RawPrinterHelper or over a serial port set up
 * from PrinterSettings. Config and the two license dates are static fields, so every call in the
 * process shares them.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO.Ports;
using System.Linq;
using System.Text;
using jalriren.biz;
using jalriren.entities;

namespace jalriren.services.core.Controllers
{
    public class SlipValeProduto
    {
        /// <summary>
        /// Line width in characters, shared by all calls because it is static. PrintSlipValeProduto
        /// sets it for each item, while PrintItem pads its separators to 40 directly.
        /// </summary>
        protected static int tamanhoLinha = 40;
        /// <summary>
        /// When the next full license check is due. After a successful check it is set one day
        /// ahead, so calls before then return true without contacting the license check.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// Lockout deadline, set 30 minutes ahead when a check fails. Example: a failure at 10:00
        /// sets 10:30, and a call at 10:10 returns false at once.
        /// </summary>
        public static DateTime? dateReValidate;

        public static entities.Config Config { get; set; }

        /// <summary>
        /// Starts the context before reading Config, because PrintItem later dereferences
        /// Config.Migrate. Run reloads Config itself if it or its Migrate is still null.
        /// </summary>
        public static void Start(string impressora = "")
        {
            jalriren.services.core.Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
        }

        public static bool ValidateLicense()
        {
            // While the lockout deadline is still in the future, this returns false without
            // retrying. Once the deadline has passed, the field is cleared below, and the next
            // branch runs a full check because the failure path nulled dateValidate.
            if (dateReValidate.HasValue && dateReValidate.Value > DateTime.Now)
            {
                Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }
            
            dateReValidate = null;
            // A full check runs only when no check has succeeded yet or when the one-day window
            // has passed. Otherwise the cached result stands and the method returns true.
            if (!dateValidate.HasValue || dateValidate < DateTime.Now)
            {
                try
                {
                    jalriren.biz.Security.CheckLicencaTrayService();
                    dateReValidate = null;
                    dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException le1)
                {
                    Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception ex)
                {
                    bool updated = false;
                    // Only license-type errors get an automatic update attempt. Any other
                    // exception goes straight to the 30-minute lockout.
                    if (ex is LicenseWarningException || ex is LicenseException)
                    {
                        if (jalriren.biz.Security.AutomaticLicenseUpdate(false))
                        {
                            updated = true;
                        }
                    }

                    // A successful automatic update returns true but leaves dateValidate unset, so
                    // the next call checks again.
                    if (!updated)
                    {
                        dateValidate = null;
                        dateReValidate = DateTime.Now.AddMinutes(30);
                        Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");

                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Returns early without touching the queue when the license is refused.
        /// </summary>
        public static void Run()
        {
            if (!ValidateLicense())
                return;

            // PrintItem reads Config.Migrate.TipoAmbiente, so both must be non-null before any
            // item is printed.
            if (Config == null || Config.Migrate == null)
                Config = jalriren.biz.Config.Get(true);
            var impressao = Settings.Terminal.Impressao.GetInList();
            List<entities.FilaValeProduto> itensVale = biz.FilaValeProduto.GetAllImpressaoPedido(impressao);
            PrintSlipValeProduto(itensVale);
        }

        /// <summary>
        /// Returns an empty string on every path. Each item is handled in its own try block, so one
        /// failing item does not stop the loop.
        /// </summary>
        public static string PrintSlipValeProduto(List<entities.FilaValeProduto> itens, SerialPort port = null)
        {
            foreach (var item in itens)
            {
                try
                {
                    var impressora = biz.Terminal.GetTerminalImpressora
                    (item.TerminalValeProduto.Codigo, Settings.Aplicacao.AplicationName);
                    // A missing printer for any item ends the whole batch. That item and all later
                    // ones keep their current Impresso value and are not saved.
                    if (impressora == null)
                    {
                        Console.WriteLine("Impressora não configura, verifique!");
                        return "";
                    }
                    // These copied values decide the output path in PrintItem. A non-blank printer
                    // name means raw printing, and a blank one means the serial port.
                    item.TerminalValeProduto.Impressora = impressora.Impressora;
                    item.TerminalValeProduto.CodigoImpressora = impressora.CodigoImpressora;

                    Helper.Console.WriteLine($"Imprimindo Vale Presente {item.ValeProduto.NumeroCartao?.Trim()}...");

                    tamanhoLinha = item.TerminalValeProduto.CodigoImpressora == "0" ? 40 : 40;
                    PrintItem(item);

                    Helper.Console.WriteLine($"Vale Presente {item.ValeProduto.NumeroCartao?.Trim()} impresso com sucesso!");
                }
                catch (Exception ex)
                {
                    Helper.Console.WriteLine($"###########################");
                    Helper.Console.WriteLine($"ERRO1: Vale Presente {item.ValeProduto.NumeroCartao}");
                    Helper.Console.WriteLine($"{ex.Message}");
                    Helper.Console.WriteLine($"###########################");

                    item.Impresso = (int?) Imprimir.Falha;
                    biz.FilaValeProduto.Save(item);
                }
            }

            return "";
        }

        /// <summary>
        /// Builds and sends one slip, then saves the item as Sim. Any exception, including a null
        /// Id, Matriz or Cliente.Nome reaching a non-null-safe call, ends in the catch, which saves
        /// the item as Falha.
        /// </summary>
        private static void PrintItem(entities.FilaValeProduto item)
        {
            try
            {
                // If Id is null this is null too, and the later id.TrimEnd() throws, so the item
                // is recorded as Falha.
                var id = item.ValeProduto.Id?.TrimEnd();
                if (!string.IsNullOrWhiteSpace(item.TerminalValeProduto.Impressora))
                {
                    StringBuilder builder = new StringBuilder();

                    // This read throws when Config or Config.Migrate is null, so the item is
                    // recorded as Falha.
                    MigrateTipoAmbiente tipoAmbiente = Config.Migrate.TipoAmbiente;

                    //Centralizar
                    byte[] alignCenter = new byte[] { 27, 97, 49 };
                    byte[] alignLeft = new byte[] { 27, 97, 48 };

                    byte[] fonte02 = new byte[] { 27, 33, 1 };                //Fonte grande
                    byte[] fonte01 = new byte[] { 27, 33, 0 };                //fonte normal

                    // Each escape array is turned into a string so it can sit inside the
                    // StringBuilder. All values are below 128, so UTF-8 decodes each byte to
                    // exactly one char.
                    builder.Append(System.Text.Encoding.UTF8.GetString(alignCenter));
                    builder.Append(System.Text.Encoding.UTF8.GetString(fonte01));
                    // Separator of 40 dashes, a full line at the 40-character width.
                    builder.Append("".PadRight(40, '-') + Environment.NewLine);

                    builder.Append(ConversionExtensionMethods.RemoveDiacritical(item.Filial.Matriz.ToUpper()));
                    builder.Append(Environment.NewLine);
                    builder.Append(System.Text.Encoding.UTF8.GetString(fonte01));
                    builder.Append("CNPJ: ");
                    builder.Append(item.Filial.CNPJ?.TrimEnd());
                    builder.Append(Environment.NewLine);
                    builder.Append("".PadRight(40, '-') + Environment.NewLine);

                    builder.Append(System.Text.Encoding.UTF8.GetString(alignCenter));
                    builder.Append(System.Text.Encoding.UTF8.GetString(fonte01));
                    builder.Append("VALE PRESENTE");
                    builder.Append(Environment.NewLine);
                    builder.Append("".PadRight(40, '-') + Environment.NewLine);

                    builder.Append(System.Text.Encoding.UTF8.GetString(alignLeft));
                    builder.Append("FILIAL: ");
                    builder.Append(item.Filial.Nome?.ToUpper()?.TrimEnd()?.RemoveDiacritical());
                    builder.Append(Environment.NewLine);
                    builder.Append("DATA: ");
                    // A fixed day/month/year format. The serial path instead uses the culture's
                    // default DateTime format, which also includes the time.
                    builder.Append(item.DataVenda.ToString("dd/MM/yyyy"));
                    builder.Append(Environment.NewLine);
                    builder.Append("CLIENTE: ");
                    builder.Append(ConversionExtensionMethods.RemoveDiacritical(item.Cliente.Nome.ToUpper()));
                    builder.Append(Environment.NewLine);
                    builder.Append("".PadRight(40, '-') + Environment.NewLine);
                    
                    builder.Append("VALOR DO VALE PRESENTE: R$ ");
                    // Two decimals using the current culture's separator. For example, a value of
                    // 50 prints as 50.00, or as 50,00 under a comma-decimal culture.
                    builder.Append(string.Format("{0:0.00}", item.ValeProduto.ValorOriginal));
                    builder.Append(Environment.NewLine);
                    builder.Append("".PadRight(40, '-') + Environment.NewLine);

                    builder.Append(Environment.NewLine);
                    
                    builder.Append(System.Text.Encoding.UTF8.GetString(alignCenter));
                    builder.Append("CODIGO");
                    builder.Append(Environment.NewLine);

                    builder.Append(item.ValeProduto.NumeroCartao?.TrimEnd());
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);

                    builder.Append(System.Text.Encoding.UTF8.GetString(alignCenter));
                    builder.Append("IDENTIFICAO");
                    builder.Append(Environment.NewLine);

                    builder.Append(System.Text.Encoding.UTF8.GetString(alignCenter));
                    builder.Append(id.TrimEnd());
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                    builder.Append(System.Text.Encoding.UTF8.GetString(alignCenter));
                    builder.Append(Environment.NewLine);
                    builder.Append("CALVOZA");
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                    // The slip ends with blank feed lines followed by an ESC-prefixed
                    // two-character sequence.
                    builder.Append(((char)27).ToString());
                    builder.Append(((char)109).ToString());

                    // The whole slip goes to the named printer in a single call.
                    RawPrinterHelper.SendStringToPrinter(item.TerminalValeProduto.Impressora, builder.ToString());

                    item.Impresso = (int?) Imprimir.Sim;
                    biz.FilaValeProduto.Save(item);
                }
                else
                {
                    // Serial path: the port is configured entirely from PrinterSettings and opened
                    // anew for each item, then each piece is written as soon as it is produced.
                    SerialPort port = new SerialPort();
                    port.PortName = PrinterSettings.PortName;
                    port.BaudRate = PrinterSettings.BaudRate;
                    port.Parity = PrinterSettings.Parity;
                    port.DataBits = PrinterSettings.DataBits;
                    port.StopBits = PrinterSettings.StopBits;
                    port.Handshake = PrinterSettings.Handshake;
                    port.Open();

                    MigrateTipoAmbiente tipoAmbiente = Config.Migrate.TipoAmbiente;

                    //Centralizar
                    byte[] alignCenter = new byte[] { 27, 97, 49 };
                    byte[] alignLeft = new byte[] { 27, 97, 48 };

                    byte[] fonte02 = new byte[] { 27, 33, 1 };                //Fonte grande
                    byte[] fonte01 = new byte[] { 27, 33, 0 };                //fonte normal

                    // The first alignment goes out as raw bytes, and the rest go as strings. The
                    // port encodes the strings, and since every value here is below 128 it passes
                    // through unchanged.
                    port.Write(alignCenter, 0, 3);
                    port.Write(System.Text.Encoding.UTF8.GetString(fonte01));
                    port.Write(System.Text.Encoding.UTF8.GetString(alignCenter));
                    port.Write(System.Text.Encoding.UTF8.GetString(fonte01));

                    port.Write(ConversionExtensionMethods.RemoveDiacritical(item.Filial.Matriz.ToUpper()));
                    port.Write("\n");
                    port.Write(System.Text.Encoding.UTF8.GetString(fonte01));
                    port.Write("CNPJ: ");
                    port.Write(item.Filial.CNPJ?.TrimEnd());
                    port.Write("\n");
                    port.Write("\n");
                    port.Write("\n");

                    port.Write(System.Text.Encoding.UTF8.GetString(alignCenter));
                    port.Write(System.Text.Encoding.UTF8.GetString(fonte01));
                    port.Write("VALE PRESENTE");
                    port.Write("\n");
                    port.Write("\n");
                    port.Write("\n");

                    // On this path the detail lines stay centered, unlike the raw-printer slip,
                    // which switches to left alignment here.
                    port.Write(System.Text.Encoding.UTF8.GetString(alignCenter));
                    port.Write("FILIAL: ");
                    port.Write(item.Filial.Nome?.ToUpper()?.TrimEnd()?.RemoveDiacritical());
                    port.Write("\n");
                    port.Write("DATA: ");
                    port.Write(item.DataVenda.ToString());
                    port.Write("\n");
                    port.Write("CLIENTE: ");
                    port.Write(ConversionExtensionMethods.RemoveDiacritical(item.Cliente.Nome.ToUpper()));
                    port.Write("\n");
                    port.Write("\n");
                    port.Write("VALOR DO VALE PRESENTE: R$ ");
                    port.Write(string.Format("{0:0.00}", item.ValeProduto.ValorOriginal));
                    port.Write("\n");
                    port.Write("\n");

                    //Vale Presente Numero

                    port.Write("CODIGO: ");
                    port.Write("\n");
                    port.Write(item.ValeProduto.NumeroCartao?.TrimEnd());
                    port.Write("\n");
                    port.Write("\n");

                    //Identificacao

                    port.Write(System.Text.Encoding.UTF8.GetString(alignCenter));
                    port.Write("IDENTIFICAO:");
                    port.Write("\n");
                    port.Write(System.Text.Encoding.UTF8.GetString(alignCenter));
                    port.Write(id.TrimEnd());
                    port.Write("\n");
                    port.Write("\n");

                    port.Write(System.Text.Encoding.UTF8.GetString(alignCenter));

                    port.Write("\n");
                    port.Write("CALVOZA");

                    port.Write("\n");

                    // The same closing escape sequence as the raw-printer slip. Here it follows a
                    // single line feed.
                    port.Write(((char) 27).ToString());
                    port.Write(((char) 109).ToString());

                    port.Close();
                }

                // Reached by both paths, so on the raw-printer path the item is marked Sim and
                // saved a second time.
                item.Impresso = (int?) Imprimir.Sim;
                biz.FilaValeProduto.Save(item);
            }
            catch (Exception ex)
            {
                Helper.Console.WriteLine($"###########################");
                Helper.Console.WriteLine($"ERRO2: Vale Presente {item.ValeProduto.NumeroCartao}");
                Helper.Console.WriteLine($"{ex.Message}");
                Helper.Console.WriteLine($"###########################");

                item.Impresso = (int?) Imprimir.Falha;
                biz.FilaValeProduto.Save(item);
            }
        }
    }
}
