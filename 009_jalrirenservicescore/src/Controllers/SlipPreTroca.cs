/*
 * Polls print queues and prints exchange slips ("cupom de troca") and promotion slips, first for
 * orders (Pedido) and then for the current day's sales (Venda), on the terminals configured for
 * printing. Run first passes a license gate whose results are cached in the two static dates. It
 * then takes each queue entry, reloads its order or sale, drops entries past the print time limit,
 * prints the slips and marks the entry printed. Each Imprimir method picks the output: a named
 * printer gets raw strings through RawPrinterHelper, and a blank printer name sends bytes over a
 * serial port configured from PrinterSettings. The Print methods build the slip body, for the
 * whole document or for one item, and the Imprimir caller then sends a closing trailer. The Print
 * methods read the static Config, so Start or Run must have loaded it first.
 */
namespace jalriren.services.core.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using jalriren.entities;
    using Settings = jalriren.biz.Settings;

    /// <summary>
    /// Serviço para imprimir slip na troca para PDVs
    /// </summary>
    public class SlipPreTroca
    {
        /// <summary>
        /// Time until which a successful license check is trusted. ValidateLicense sets it one day
        /// ahead after a clean check and clears it after a failed one. It is static, so every call
        /// in the process shares it, and Run also reads and advances it.
        /// </summary>
        public static DateTime? dateValidate;
        /// <summary>
        /// Time until which the license is treated as expired without asking the license service
        /// again. ValidateLicense sets it ten minutes ahead after a failed check. Any non-null
        /// value in the future makes ValidateLicense return false at once.
        /// </summary>
        public static DateTime? dateReValidate;
        #region Methods

        /// <summary>
        /// Configurações para o serviço de envio de slip para PDVs
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// Inicia o serviço
        /// </summary>
        public static void Start()
        {
            // The context is started before the configuration is loaded. Run reloads Config only
            // when Config or its Migrate part is null, so after Start the object loaded here is
            // the one the print methods keep using.
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
        }

        /// <summary>
        /// Returns true when printing may go on. The result comes from the two cached dates, and
        /// the license service is asked only when neither date settles the answer. A failed check
        /// blocks new checks for ten minutes. A clean check is trusted for one day. A warning lets
        /// printing go on but caches nothing, so the next call asks the service again.
        /// </summary>
        public static Boolean ValidateLicense()
        {
            if (dateReValidate != null)
            {
                // Worked case: a failed check at 10:00 sets dateReValidate to 10:10. Every call
                // before 10:10 prints the expiry message and returns false without contacting the
                // license service.
                if (dateReValidate > DateTime.Now)
                {
                    Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return false;
                }
            }

            // Once the block window has passed, it is cleared so the check below can run again
            // instead of staying blocked.
            dateReValidate = null;
            // A cached success skips the service. For example, a clean check at 09:00 sets
            // dateValidate to 09:00 the next day, and calls before then go straight to return
            // true.
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                try
                {
                    // On a clean return, the block is cleared and the one-day trust window starts
                    // from now.
                    jalriren.biz.Security.CheckLicencaTrayService();
                    dateReValidate = null;
                    dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException)
                {
                    // Only the message is printed here. Execution falls through to return true,
                    // but dateValidate is not advanced, so every later call repeats the service
                    // check until it passes cleanly or fails.
                    Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception)
                {
                    // Any other exception drops the daily trust and opens the ten-minute block. As
                    // a result, the next calls fail fast through the check at the top of this
                    // method.
                    dateValidate = null;
                    dateReValidate = DateTime.Now.AddMinutes(10);
                    Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return false;
                }
            }

            // Reached after a clean check, after a warning, or when a cached success is still
            // valid.
            return true;
        }

        /// <summary>
        /// Metodo que invocado pelo timer e executa a tarefa de imprimir slip
        /// </summary>
        public static void Run()
        {
            // The print methods read Config.Migrate.NomeFantasia, so Config is reloaded here when
            // Start was not called or the load left Migrate null.
            if (Config == null || Config.Migrate == null)
                Config = jalriren.biz.Config.Get(true);

            //Verifica validade da licença
            if (!ValidateLicense())
                return;

            // After ValidateLicense returns true, dateValidate lies in the future unless the tray
            // check ended with a warning, which leaves it untouched. In practice, then, this
            // second check runs after a warning or on a first run with no cached date.
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                //Verifica validade da licença
                dateValidate = DateTime.Now.AddDays(1);                
                // dateValidate is moved one day ahead before calling the service. Even when this
                // check fails and ends the run, it will not be repeated for a day, although
                // ValidateLicense keeps its own gate.
                try
                {
                    jalriren.biz.Security.CheckLicenca();
                }
                catch (LicenseWarningException)
                {
                    Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception)
                {
                    Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return;
                }
            }

            // The terminal list filters both queues below, so only entries for the terminals set
            // up for printing on this machine are read.
            var terminais = Settings.Terminal.Impressao.GetInList();

            // First pass: queue entries that refer to orders (Pedido).
            List<FilaImpressaoTroca> listFilaImpPedido = jalriren.biz.FilaImpressaoTroca.GetAllImpressaoPedido(terminais);

            // For each entry, the slips are printed before the entry is marked. If printing
            // throws, Run ends before SetImpresso, so that entry stays queued and the entries
            // after it wait for the next run.
            foreach (FilaImpressaoTroca itemfila in listFilaImpPedido)
            {
                // The order is read again by its ticket. An entry whose order is not found is
                // skipped without being marked, so it is read again on every run.
                var pedido = jalriren.biz.Pedido.Get(itemfila.Ticket);

                if (pedido == null)
                    continue;

                //Valida se não ultrapassou o tempo limite para imprimir o cupom
                if (ImpressaoNFCe.VerificaTempoParaImpressao(pedido.CriadoEm))
                {
                    // A true result from the time-limit check means the limit has passed. The
                    // entry is then marked printed without printing anything, which removes it
                    // from the queue for good.
                    Console.WriteLine("Atenção: Passados " + Config.TempoLimiteImpressaoNFCE.ToString() + " minutos da emissão. A cupom de presente/cupom de transparência  da pré-venda " + pedido.Numero + " não serão impressos.");
                    //SlipPreTroca limpa a fila
                    jalriren.biz.FilaImpressaoTroca.SetImpresso(itemfila.Ticket, itemfila.CodigoFilial, itemfila.Terminal);
                    continue;
                }

                //Imprime o SlipPreTroca do pedido
                ImprimirSlipTrocaPedido(pedido, itemfila);

                //Imprime o SlipDesconto do pedido
                ImprimirSlipDescontoPedido(pedido);

                //SlipPreTroca limpa a fila
                jalriren.biz.FilaImpressaoTroca.SetImpresso(itemfila.Ticket, itemfila.CodigoFilial, itemfila.Terminal);
            }


            // Second pass: queue entries for sales. Both the queue read and the Venda lookup below
            // pass DateTime.Today, so this pass works only on the current day's sales.
            List<FilaImpressaoTroca> listFilaImpVenda = jalriren.biz.FilaImpressaoTroca.GetAllImpressaoVenda(terminais, DateTime.Today);

            foreach (FilaImpressaoTroca itemfila in listFilaImpVenda)
            {
                // A sale that is not found is skipped without marking, as in the order pass, so
                // its entry stays queued.
                var venda = jalriren.biz.Venda.Get(itemfila.Ticket, DateTime.Today);

                if (venda == null)
                    continue;

                //Valida se não ultrapassou o tempo limite para imprimir o cupom
                if (ImpressaoNFCe.VerificaTempoParaImpressao(venda.CriadoEm))
                {
                    // Past the time limit, the sale's entry is marked printed without printing, so
                    // it leaves the queue.
                    Console.WriteLine("Atenção: Passados " + Config.TempoLimiteImpressaoNFCE.ToString() + " minutos da emissão. A cupom de presente/cupom de transparência da venda " + venda.Ticket + " não serão impressos.");
                    //SlipPreTroca limpa a fila
                    jalriren.biz.FilaImpressaoTroca.SetImpresso(itemfila.Ticket, itemfila.CodigoFilial, itemfila.Terminal);
                    continue;
                }

                //Imprime o SlipPreTroca da venda
                ImprimirSlipTrocaVenda(venda, itemfila);

                //Imprime o SlipDesconto da venda
                ImprimirSlipDescontoVenda(venda);

                //SlipPreTroca limpa a fila
                jalriren.biz.FilaImpressaoTroca.SetImpresso(itemfila.Ticket, itemfila.CodigoFilial, itemfila.Terminal);
            }
        }

        /// <summary>
        /// Prints the exchange slip for an order. The printer is resolved from the order's
        /// terminal. A named printer gets spooler jobs, and a blank name means the serial port from
        /// PrinterSettings. ImpressaoMultiplosItens chooses one slip for the whole order or one
        /// slip per item. The body comes from PrintSlipTrocaPedido or PrintSlipTrocaItemPedido, and
        /// this method then sends a trailer of blank lines, a fixed literal line and a closing
        /// two-character sequence. Failures are rethrown as a plain Exception that carries only the
        /// inner message.
        /// </summary>
        public static void ImprimirSlipTrocaPedido(Pedido pedido, FilaImpressaoTroca itemfila)
        {
            // With no terminal/printer link for this application, nothing is printed. The method
            // only logs and returns, and Run still marks the entry printed.
            TerminalImpressora terminalImpressora = jalriren.biz.Terminal.GetTerminalImpressora(pedido.TerminalPedido.Codigo, Settings.Aplicacao.AplicationName);

            if (terminalImpressora == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
                return;
            }

            // The looked-up printer is copied onto the order's terminal, so the branch test below
            // reads the configured name rather than what the order was loaded with.
            pedido.TerminalPedido.Impressora = terminalImpressora.Impressora;
            pedido.TerminalPedido.CodigoImpressora = terminalImpressora.CodigoImpressora;

            // A non-blank name selects the spooler path. A blank name falls to the serial branch,
            // where the body methods repeat this test and write to the port.
            if (!string.IsNullOrWhiteSpace(pedido.TerminalPedido.Impressora))
            {
                // This three-byte sequence is written just before the fixed literal line in each
                // trailer of this method.
                byte[] printExtraLine = new byte[] { 27, 33, 1 };

                // The body methods read pedido.Itens, so the items must be loaded before either of
                // them is called.
                pedido.Itens = jalriren.biz.Pedido.GetItens(pedido.Numero);

                // ImpressaoMultiplosItens on the queue entry selects per-item slips. When it is
                // false, a single slip lists every non-cancelled item.
                if (!itemfila.ImpressaoMultiplosItens)
                {
                    try
                    {
                        // The body is sent by PrintSlipTrocaPedido as its own spooler job. The
                        // trailer built below follows as a second job to the same printer.
                        var ret = PrintSlipTrocaPedido(pedido, null);

                        StringBuilder printRecibo = new StringBuilder();

                        printRecibo.AppendLine("");
                        printRecibo.AppendLine("");

                        // The bytes are turned into text with UTF-8, so they reach
                        // RawPrinterHelper as characters inside the string.
                        printRecibo.Append(Encoding.UTF8.GetString(printExtraLine)); // tag de impressão
                        printRecibo.Append("CalvoZa" + "\n");

                        printRecibo.AppendLine("");
                        printRecibo.AppendLine("");
                        printRecibo.AppendLine("");

                        // Every trailer in this class ends with the characters 27 and 109, on both
                        // the spooler and serial paths.
                        printRecibo.Append((char)27);
                        printRecibo.Append((char)109);

                        //Imprime Buffer
                        RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, printRecibo.ToString());
                    }
                    catch (Exception ex)
                    {
                        // The inner message is appended directly after the period with no space.
                        // This exception is not caught in Run, so it ends the current run.
                        throw new Exception("Erro ao imprimir SlipPreTroca na impressora." + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        // One body and one trailer are sent for each item. Unlike the whole-order
                        // body, this loop has no Cancelado filter, so every item in the list gets
                        // its own slip.
                        foreach (ItemPedido item in pedido.Itens)
                        {
                            string ret = PrintSlipTrocaItemPedido(pedido, null, item);

                            StringBuilder printRecibo = new StringBuilder();

                            printRecibo.AppendLine("");
                            printRecibo.AppendLine("");

                            printRecibo.Append(Encoding.UTF8.GetString(printExtraLine)); // tag de impressão
                            printRecibo.Append("CalvoZa" + "\n");

                            printRecibo.AppendLine("");
                            printRecibo.AppendLine("");
                            printRecibo.AppendLine("");

                            printRecibo.Append((char)27);
                            printRecibo.Append((char)109);

                            //Imprime Buffer
                            RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, printRecibo.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Erro ao imprimir SlipPreTroca por itens na impressora." + ex.Message);
                    }

                }
            }
            else
            {

                // The port is created here and configured inside each try below. The finally
                // blocks close it even when a write throws.
                SerialPort port = new SerialPort();

                byte[] printExtraLine = new byte[] { 27, 33, 1 };

                //Recupera pedido completo
                pedido = jalriren.biz.Pedido.Get(itemfila.Ticket);
                // The order and its items are read again by ticket. If Pedido.Get returns null
                // here, GetItens throws a NullReferenceException outside the try, so that error is
                // not wrapped in the message used below.
                pedido.Itens = jalriren.biz.Pedido.GetItens(pedido.Numero);

                // The same whole-order or per-item choice as the spooler path, but everything goes
                // through one open port.
                if (!itemfila.ImpressaoMultiplosItens)
                {
                    try
                    {
                        // All port settings come from PrinterSettings and are applied before Open,
                        // as SerialPort requires for PortName.
                        port.PortName = PrinterSettings.PortName;
                        port.BaudRate = PrinterSettings.BaudRate;
                        port.Parity = PrinterSettings.Parity;
                        port.DataBits = PrinterSettings.DataBits;
                        port.StopBits = PrinterSettings.StopBits;
                        port.Handshake = PrinterSettings.Handshake;

                        // The body method writes into this same port without opening it, so the
                        // port must be open before PrintSlipTrocaPedido is called.
                        if (!port.IsOpen) port.Open();

                        // The body writes straight to the port, and the trailer lines below follow
                        // on the same connection.
                        var ret = PrintSlipTrocaPedido(pedido, port);

                        port.WriteLine("");
                        port.WriteLine("");

                        // Only the first three bytes of printExtraLine are written, which is its
                        // whole length.
                        port.Write(printExtraLine, 0, 3); // tag de impressão
                        port.Write("CalvoZa" + "\n");

                        port.WriteLine("");
                        port.WriteLine("");
                        port.WriteLine("");

                        port.Write((char)27 + "");
                        port.Write((char)109 + "");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Erro ao imprimir SlipPreTroca na porta." + ex.Message);
                    }
                    finally
                    {
                        // The port is closed whether writing succeeded or failed, so the next
                        // print can open it again.
                        if (port.IsOpen) port.Close();
                    }
                }
                else
                {
                    try
                    {
                        port.PortName = PrinterSettings.PortName;
                        port.BaudRate = PrinterSettings.BaudRate;
                        port.Parity = PrinterSettings.Parity;
                        port.DataBits = PrinterSettings.DataBits;
                        port.StopBits = PrinterSettings.StopBits;
                        port.Handshake = PrinterSettings.Handshake;

                        if (!port.IsOpen) port.Open();

                        // All item slips share one open port, and it is closed once after the last
                        // item.
                        foreach (ItemPedido item in pedido.Itens)
                        {

                            string ret = PrintSlipTrocaItemPedido(pedido, port, item);

                            port.WriteLine("");
                            port.WriteLine("");

                            port.Write(printExtraLine, 0, 3); // tag de impressão
                            port.Write("CalvoZa" + "\n");

                            port.WriteLine("");
                            port.WriteLine("");
                            port.WriteLine("");

                            port.Write((char)27 + "");
                            port.Write((char)109 + "");
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Erro ao imprimir SlipPreTroca por item na porta." + ex.Message);
                    }
                    finally
                    {
                        if (port.IsOpen) port.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds and sends the whole-order exchange slip body. The slip has a header with the
        /// trade name, branch name, CNPJ/IE and address, then ticket, branch code and creation
        /// time, a table of the non-cancelled items, a fixed footer and the configured
        /// SlipTrocaMsg. With a printer name the slip is built as one string and sent once.
        /// Otherwise each section is written to the given port, which must be open and non-null.
        /// Every path returns an empty string.
        /// </summary>
        public static string PrintSlipTrocaPedido(Pedido pedido, SerialPort port)
        {
            // This fresh configuration supplies only SlipTrocaMsg. The trade name comes from the
            // static Config, so the two values can come from different loads.
            var config = jalriren.biz.Config.Get();

            // The printer lookup is repeated here. When it finds nothing, the method returns
            // without printing, and the caller still sends its trailer.
            TerminalImpressora terminalImpressora = jalriren.biz.Terminal.GetTerminalImpressora(pedido.TerminalPedido.Codigo, Settings.Aplicacao.AplicationName);

            if (terminalImpressora == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
                return "";
            }

            pedido.TerminalPedido.Impressora = terminalImpressora.Impressora;
            pedido.TerminalPedido.CodigoImpressora = terminalImpressora.CodigoImpressora;

            // This test must agree with the caller's test. The caller passes a null port when the
            // name was set, and the else branch writes to the port without checking it.
            if (!string.IsNullOrWhiteSpace(pedido.TerminalPedido.Impressora))
            {
                // Tamanho do cupom ESC - SMALL
                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                // Around each separator the text switches to the On bytes and then back to Off. In
                // this branch the Start and End sequences hold the same bytes.
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };

                // Informação para cupom ESC - SMALL
                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 0 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };

                // The branch is loaded by code, and its name, CNPJ, IE and address parts are used
                // without null checks, so a missing branch or address part throws.
                var filial = jalriren.biz.Filial.Get(pedido.Filial.Codigo);

                var printRecibo = new StringBuilder();

                // The slip opens with the Off sequences, so each slip starts from the same printer
                // state whatever the previous job left.
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                // The trade-name line is printed only when the static Config has a non-blank
                // value.
                if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
                {
                    printRecibo.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
                }
                printRecibo.AppendLine(filial.NomeCompleto.RemoveDiacritical().Trim());
                printRecibo.AppendLine("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim());
                // The address line is street line, neighbourhood and city joined by commas, then a
                // hyphen and the state code, passed through AdjustString.
                printRecibo.AppendLine((filial.Endereco.Linha1.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco.Bairro.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco.Estado.Sigla.Trim()).AdjustString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                // The 42-dash separator matches the item line width below: 12 + 24 + 3 + 3 = 42.
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Ticket: " + pedido.Numero);
                printRecibo.AppendLine("Codigo Filial: " + filial.Codigo);
                printRecibo.AppendLine("Data/Hora: " + pedido.CriadoEm.ToString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Codigo        Produto                  Qtd");
                // Cancelled items are left off the whole-order slip.
                foreach (ItemPedido aux in pedido.Itens.Where(a => !a.Cancelado))
                {
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                    printRecibo.Append($"".PadRight(42, '-') + "\n");
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                    // Worked example: code "12345" is padded to 12 characters, a 33-character
                    // product name is cut to its first 24, three spaces follow, and quantity 2
                    // becomes "2  ", giving 42 characters. A quantity whose text is longer than 3
                    // characters is not cut and widens the line.
                    printRecibo.AppendLine(aux.Produto.Codigo.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12) +
                                           aux.Produto.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   " +
                                           aux.Quantidade.ToString().PadRight(3));
                }

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                // The footer text is fixed. Only SlipTrocaMsg below is configurable.
                printRecibo.Append("Cupom sem validade fiscal que deve ser utilizado apenas para troca.\n");
                printRecibo.Append("Obrigado por comprar com a gente!\n");

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                // SlipTrocaMsg is appended without a line break of its own, and the End sequence
                // after it closes the body.
                printRecibo.Append(config.SlipTrocaMsg.RemoveDiacritical());
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));

                //Imprime Buffer
                RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, printRecibo.ToString());
            }
            else
            {
                // In the serial branch the Start sequence holds different bytes from the spooler
                // branch above, so the two paths do not send the same control bytes.
                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };

                // The serial header has no trade-name line and does not trim the branch name. It
                // does carry the ticket, branch code and creation time lines.
                port.Write(smallSizeTextOn, 0, 3);

                var filial = jalriren.biz.Filial.Get(pedido.Filial.Codigo);

                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 1 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };

                port.Write(smallSizePrintInfoStart, 0, 3);
                // Text and line breaks are written one piece at a time straight to the port.
                // Nothing is buffered, so a write failure leaves a partly printed slip.
                port.Write(filial.NomeCompleto.RemoveDiacritical() + "\n");

                port.Write("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
                port.Write((filial.Endereco.Linha1.RemoveDiacritical().Trim() + ","
                            + filial.Endereco.Bairro.RemoveDiacritical().Trim() + ","
                            + filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco.Estado.Sigla.Trim()).AdjustString() + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Ticket: " + pedido.Numero + "\n");
                port.Write("Codigo Filial: " + filial.Codigo + "\n");
                port.Write("Data/Hora: " + pedido.CriadoEm.ToString() + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Codigo        Produto                  Qtd\n");

                // The same Cancelado filter as the spooler path, so both outputs list the same
                // items.
                foreach (ItemPedido aux in pedido.Itens.Where(a => !a.Cancelado))
                {
                    port.Write(smallSizePrintInfoEnd, 0, 3);
                    port.Write($"".PadRight(42, '-') + "\n");

                    port.Write(smallSizePrintInfoStart, 0, 3);

                    // The Off bytes are sent before each item line. In the spooler path they come
                    // only after the separator switching.
                    port.Write(smallSizeTextOff, 0, 3);
                    port.Write(aux.Produto.Codigo.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12) +
                               aux.Produto.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   " +
                               aux.Quantidade.ToString().PadRight(3) + "\n");
                }

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);

                port.Write("Cupom sem validade fiscal que deve ser utilizado apenas para troca.\n");
                port.Write("Obrigado por comprar com a gente!\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                // On this serial path SlipTrocaMsg is written as stored, without the diacritic
                // removal used on the spooler path.
                port.Write(config.SlipTrocaMsg);

                port.Write(smallSizePrintInfoStart, 0, 3);
            }

            // The caller ignores the content of this value. The slip has already been sent or
            // written by the time it returns.
            return "";
        }

        /// <summary>
        /// Builds and sends the body of a slip for one item of the order. The layout is the same as
        /// the whole-order slip, but the table holds only the given item, with no Cancelado check.
        /// The caller decides which items get a slip. The serial path reads the branch from
        /// pedido.Filial instead of loading it, and prints only the ticket line in the middle
        /// block.
        /// </summary>
        public static string PrintSlipTrocaItemPedido(Pedido pedido, SerialPort port, ItemPedido itempedido)
        {

            var config = jalriren.biz.Config.Get();

            TerminalImpressora terminalImpressora = jalriren.biz.Terminal.GetTerminalImpressora(pedido.TerminalPedido.Codigo, Settings.Aplicacao.AplicationName);

            if (terminalImpressora == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
                return "";
            }

            pedido.TerminalPedido.Impressora = terminalImpressora.Impressora;
            pedido.TerminalPedido.CodigoImpressora = terminalImpressora.CodigoImpressora;
            // The same spooler-or-port test as the whole-order body. The port is used only when
            // the looked-up printer name is blank.
            if (!string.IsNullOrWhiteSpace(pedido.TerminalPedido.Impressora))
            {
                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };

                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 0 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };

                var filial = jalriren.biz.Filial.Get(pedido.Filial.Codigo);

                var printRecibo = new StringBuilder();

                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
                {
                    printRecibo.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
                }
                printRecibo.AppendLine(filial.NomeCompleto.RemoveDiacritical().Trim());
                printRecibo.AppendLine("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim());
                printRecibo.AppendLine((filial.Endereco.Linha1.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco.Bairro.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco.Estado.Sigla.Trim()).AdjustString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Ticket: " + pedido.Numero);
                printRecibo.AppendLine("Codigo Filial: " + filial.Codigo);
                printRecibo.AppendLine("Data/Hora: " + pedido.CriadoEm.ToString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Codigo        Produto                  Qtd");

                // One separator and one item row replace the loop of the whole-order slip.
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                // The row uses the same 12 + 24 + 3 + 3 layout as the whole-order table, so it
                // lines up under the header.
                printRecibo.AppendLine(itempedido.Produto.Codigo.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12) +
                        itempedido.Produto.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   " +
                        itempedido.Quantidade.ToString().PadRight(3));

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.Append("Cupom sem validade fiscal que deve ser utilizado apenas para troca.\n");
                printRecibo.Append("Obrigado por comprar com a gente!\n");

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.Append(config.SlipTrocaMsg.RemoveDiacritical());
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));


                //Imprime Buffer
                RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, printRecibo.ToString());
            }
            else
            {
                // Tamanho do cupom ESC - SMALL
                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };
                port.Write(smallSizeTextOn, 0, 3);

                // Informação para cupom ESC - SMALL
                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 1 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };
                port.Write(smallSizePrintInfoStart, 0, 3);

                // The branch data comes from the order as loaded by Pedido.Get, not from
                // Filial.Get, so it holds whatever that load filled in.
                port.Write(pedido.Filial.NomeCompleto.RemoveDiacritical() + "\n");
                port.Write("CNPJ-" + pedido.Filial.CNPJ.Trim() + " I.E-" + pedido.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
                port.Write((pedido.Filial.Endereco.Linha1.RemoveDiacritical().Trim() + ","
                            + pedido.Filial.Endereco.Bairro.RemoveDiacritical().Trim() + ","
                            + pedido.Filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + pedido.Filial.Endereco.Estado.Sigla.Trim()).AdjustString() + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                // Unlike the spooler path, this serial slip has no branch code or date line after
                // the ticket.
                port.Write("Ticket: " + pedido.Numero + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Codigo        Produto                  Qtd\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write(smallSizeTextOff, 0, 3);
                port.Write(itempedido.Produto.Codigo.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12) +
                           itempedido.Produto.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   " +
                           itempedido.Quantidade.ToString().PadRight(3) + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);

                port.Write("Cupom sem validade fiscal que deve ser utilizado apenas para troca.\n");
                port.Write("Obrigado por comprar com a gente!\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write(config.SlipTrocaMsg);

                port.Write(smallSizePrintInfoStart, 0, 3);
            }

            return "";
        }

        /// <summary>
        /// Prints the promotions slip of an order when it has SlipDesconto text. The text is a
        /// branch header, a PROMOCOES title between separators, and then the SlipDesconto content.
        /// The printer is resolved like the exchange slip: a named printer gets one spooler job, a
        /// blank name goes to the serial port. Errors are rethrown with only the inner message.
        /// </summary>
        public static void ImprimirSlipDescontoPedido(Pedido pedido)
        {
            // The branch is read through pedido.Filial before the null check on the next line
            // runs.
            var filial = jalriren.biz.Filial.Get(pedido.Filial.Codigo);

            // With no promotions text the method returns without printing, and Run still marks the
            // entry printed.
            if (pedido == null || string.IsNullOrWhiteSpace(pedido.SlipDesconto))
                return;

            // Here the names pair with different bytes than in the exchange-slip methods. For
            // example, smallSizeTextOff holds 27, 33, 0, which is what smallSizePrintInfoEnd holds
            // there. When editing, go by the bytes, not the names.
            byte[] smallSizeTextOff = new byte[] { 27, 33, 0 };
            byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 1 };
            byte[] smallSizeTextOn = new byte[] { 27, 97, 48 };
            byte[] smallSizePrintInfoStart = new byte[] { 27, 97, 49 };
            // Null-conditional access turns a missing branch value into empty text, so a line may
            // print only its label, such as "CNPJ: ".
            string htmlContent = filial?.NomeCompleto + Environment.NewLine;
            htmlContent = htmlContent + "CNPJ: " + filial?.CNPJ + Environment.NewLine;
            htmlContent = htmlContent + "IE: " + filial?.InscricaoEstadual + Environment.NewLine;
            htmlContent = htmlContent + filial.Endereco?.Linha1 + Environment.NewLine;
            // The state code is read through Cidade.Estado here, while the exchange slips read it
            // through Endereco.Estado.
            htmlContent = htmlContent + filial.Endereco?.Cidade?.Nome + "/" + filial?.Endereco?.Cidade?.Estado?.Sigla + Environment.NewLine;
            htmlContent = htmlContent + "".PadRight(42, '-') + Environment.NewLine;
            htmlContent = htmlContent + "PROMOCOES" + Environment.NewLine;
            htmlContent = htmlContent + "".PadRight(42, '-') + Environment.NewLine + Environment.NewLine;
            htmlContent += pedido.SlipDesconto;

            // The printer is looked up only after the text is built, so a missing link still logs
            // and returns without printing.
            TerminalImpressora terminalImpressora = jalriren.biz.Terminal.GetTerminalImpressora(pedido.TerminalPedido.Codigo, Settings.Aplicacao.AplicationName);

            if (terminalImpressora == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
                return;
            }

            pedido.TerminalPedido.Impressora = terminalImpressora.Impressora;
            pedido.TerminalPedido.CodigoImpressora = terminalImpressora.CodigoImpressora;
            // The exchange-slip method has already set the same terminal's printer on this order,
            // but the lookup is repeated so this method also works on its own.
            if (!string.IsNullOrWhiteSpace(pedido.TerminalPedido.Impressora))
            {
                try
                {
                    var printRecibo = new StringBuilder();
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                    // AppendLine adds its own break after the text, which already ends with
                    // SlipDesconto.
                    printRecibo.AppendLine(htmlContent);
                    printRecibo.AppendLine("");
                    printRecibo.AppendLine("");
                    printRecibo.AppendLine("");
                    printRecibo.AppendLine("");

                    // In the trailer the byte names run in a different order than in the header.
                    // The bytes sent are 27, 33, 1 and then 27, 97, 49.
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd)); // tag de impressão
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                    printRecibo.Append("CalvoZa" + "\n");

                    printRecibo.Append((char)27);
                    printRecibo.Append((char)109);

                    //Imprime Buffer
                    RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, printRecibo.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir SlipDesconto." + ex.Message);
                }
            }
            else
            {
                // The port is configured from PrinterSettings, opened, written and closed in
                // finally, as in the exchange slip.
                SerialPort port = new SerialPort();

                try
                {
                    port.PortName = PrinterSettings.PortName;
                    port.BaudRate = PrinterSettings.BaudRate;
                    port.Parity = PrinterSettings.Parity;
                    port.DataBits = PrinterSettings.DataBits;
                    port.StopBits = PrinterSettings.StopBits;
                    port.Handshake = PrinterSettings.Handshake;

                    if (!port.IsOpen) port.Open();

                    // The serial path sends only one three-byte sequence before the text, where
                    // the spooler path sends two.
                    port.Write(smallSizeTextOn, 0, 3);

                    // WriteLine ends each write with the port's NewLine value, while the header
                    // inside uses Environment.NewLine.
                    port.WriteLine(htmlContent);
                    port.WriteLine("");
                    port.WriteLine("");
                    port.Write(smallSizePrintInfoStart, 0, 3); // tag de impressão
                    port.Write("CalvoZa" + "\n");

                    port.WriteLine("");
                    port.WriteLine("");
                    port.WriteLine("");

                    port.Write((char)27 + "");
                    port.Write((char)109 + "");

                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir SlipDesconto." + ex.Message);
                }
                finally
                {
                    if (port.IsOpen) port.Close();
                }
            }

        }

        /// <summary>
        /// Prints the exchange slip for a sale from its fiscal note. The method returns without
        /// printing when the sale has no note or the note is not found. The printer name comes from
        /// the note's terminal, with no terminal/printer lookup. On failure a notification with
        /// code 5 and the message is saved for the note before an ApplicationException is thrown.
        /// </summary>
        public static void ImprimirSlipTrocaVenda(Venda venda, FilaImpressaoTroca itemfila)
        {
            // A sale without a fiscal note returns silently, and Run still marks its entry
            // printed.
            if (venda.NotaFiscal == null)
                return;

            // The note is looked up by number, series code (null when the sale's note has no
            // series), terminal code and NFE key.
            NotaFiscal nota = jalriren.biz.NotaFiscal.Get(venda.NotaFiscal.Numero, venda.NotaFiscal.Serie?.Codigo, venda.Terminal.Codigo, venda.NotaFiscal.NFE.Chave);

            if (nota == null)
                return;

            byte[] printExtraLine = new byte[] { 27, 33, 1 };

            // The spooler-or-serial choice uses the note's terminal printer name. The body methods
            // test the same name, so the two choices agree.
            if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
            {
                if (!itemfila.ImpressaoMultiplosItens)
                {
                    try
                    {
                        // The body goes as one spooler job, and the trailer below follows as a
                        // second job.
                        string ret = PrintSlipTrocaVenda(nota, itemfila.Ticket, null);

                        StringBuilder printRecibo = new StringBuilder();

                        // Tamanho do cupom ESC - LARGE
                        byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                        // Unlike the order trailer, this trailer first sends the 27, 97, 49
                        // sequence.
                        printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));

                        printRecibo.AppendLine("");
                        printRecibo.AppendLine("");

                        printRecibo.Append(Encoding.UTF8.GetString(printExtraLine)); // tag de impressão
                        // AppendLine after a text already ending in "\n" gives two line breaks
                        // here. The per-item trailer uses Append and gives one.
                        printRecibo.AppendLine("CalvoZa" + "\n");

                        printRecibo.AppendLine("");
                        printRecibo.AppendLine("");
                        printRecibo.AppendLine("");

                        printRecibo.Append((char)27);
                        printRecibo.Append((char)109);

                        //Imprime Buffer
                        RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, printRecibo.ToString());
                    }
                    catch (Exception ex)
                    {
                        //Notificar Central
                        jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, 5, "Não foi possível imprimir o cupom de troca. " + ex.Message);

                        // The notification is saved before the throw, so it is recorded even
                        // though Run does not catch the exception.
                        throw new ApplicationException("Exceção: Não foi possível imprimir o cupom de troca. " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        // Every item of the note gets its own slip. There is no filter on these
                        // items.
                        foreach (ItemNotaFiscal itemnota in nota.Itens)
                        {
                            string ret = PrintSlipTrocaItemVenda(nota, itemfila.Ticket, null, itemnota);

                            StringBuilder printRecibo = new StringBuilder();

                            // Tamanho do cupom ESC - LARGE
                            byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                            printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));

                            printRecibo.AppendLine("");
                            printRecibo.AppendLine("");

                            printRecibo.Append(Encoding.UTF8.GetString(printExtraLine)); // tag de impressão
                            printRecibo.Append("CalvoZa" + "\n");

                            printRecibo.AppendLine("");
                            printRecibo.AppendLine("");
                            printRecibo.AppendLine("");

                            printRecibo.Append((char)27);
                            printRecibo.Append((char)109);

                            //Imprime Buffer
                            RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, printRecibo.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        //Notificar Central
                        jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, 5, "Não foi possível imprimir cupom de troca. " + ex.Message);

                        throw new ApplicationException("Exceção: Não foi possível imprimir cupom de troca. " + ex.Message);
                    }
                }

            }
            else
            {
                // The port is configured the same way in both branches below and closed in each
                // finally.
                SerialPort port = new SerialPort();

                if (!itemfila.ImpressaoMultiplosItens)
                {
                    try
                    {
                        port.PortName = PrinterSettings.PortName;
                        port.BaudRate = PrinterSettings.BaudRate;
                        port.Parity = PrinterSettings.Parity;
                        port.DataBits = PrinterSettings.DataBits;
                        port.StopBits = PrinterSettings.StopBits;
                        port.Handshake = PrinterSettings.Handshake;

                        if (!port.IsOpen) port.Open();

                        // After the serial body, the trailer writes no blank lines, only the
                        // three-byte sequence, the literal line and the closing characters.
                        var ret = PrintSlipTrocaVenda(nota, itemfila.Ticket, port);

                        // The same trailer is repeated after each item on the per-item serial
                        // path.
                        port.Write(printExtraLine, 0, 3); // tag de impressão
                        port.Write("CalvoZa" + "\n");

                        port.Write((char)27 + "");
                        port.Write((char)109 + "");
                    }
                    catch (Exception ex)
                    {
                        //Notificar Central
                        jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, 5, "Não foi possível imprimir cupom de troca por itens. " + ex.Message);

                        throw new ApplicationException("Exceção: Não foi possível imprimir cupom de troca por itens. " + ex.Message);
                    }
                    finally
                    {
                        if (port.IsOpen) port.Close();
                    }
                }
                else
                {
                    try
                    {
                        port.PortName = PrinterSettings.PortName;
                        port.BaudRate = PrinterSettings.BaudRate;
                        port.Parity = PrinterSettings.Parity;
                        port.DataBits = PrinterSettings.DataBits;
                        port.StopBits = PrinterSettings.StopBits;
                        port.Handshake = PrinterSettings.Handshake;

                        if (!port.IsOpen) port.Open();

                        // All item slips share the open port, and it closes once after the last
                        // item.
                        foreach (ItemNotaFiscal itemnota in nota.Itens)
                        {
                            string ret = PrintSlipTrocaItemVenda(nota, itemfila.Ticket, port, itemnota);
                            port.Write(printExtraLine, 0, 3); // tag de impressão
                            port.Write("CalvoZa" + "\n");

                            port.Write((char)27 + "");
                            port.Write((char)109 + "");
                        }
                    }
                    catch (Exception ex)
                    {
                        //Notificar Central
                        jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, 5, "Não foi possível imprimir cupom de troca por itens. " + ex.Message);

                        throw new ApplicationException("Exceção: Não foi possível imprimir cupom de troca por itens. " + ex.Message);
                    }
                    finally
                    {
                        if (port.IsOpen) port.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds and sends the exchange slip body for a whole fiscal note. The ticket is passed in
        /// from the queue entry, and the date comes from the note's issue time. The items are
        /// listed by Referencia, Nome and Quantidade, all of them. A printer name on the note's
        /// terminal gives one spooler string. Otherwise the sections are written to the given port,
        /// which must be open and non-null. Every path returns an empty string.
        /// </summary>
        public static string PrintSlipTrocaVenda(NotaFiscal nota, string ticket, SerialPort port)
        {
            var config = jalriren.biz.Config.Get();

            // No printer lookup is done here. The note's terminal name decides, which matches the
            // test in ImprimirSlipTrocaVenda.
            if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
            {
                var printRecibo = new StringBuilder();

                // Tamanho do cupom ESC - SMALL
                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));

                // Informação para cupom ESC - SMALL
                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 0 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                // The branch is loaded for CNPJ, IE, code and address, but the name line below
                // reads nota.Filial as loaded with the note.
                var filial = jalriren.biz.Filial.Get(nota.Filial.Codigo);
                if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
                {
                    printRecibo.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
                }
                printRecibo.AppendLine(nota.Filial.NomeCompleto.RemoveDiacritical());
                printRecibo.AppendLine("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim());
                // Only a null Endereco is tolerated. Each part then becomes empty and the line is
                // ",,-" before AdjustString. A present Endereco with a null Cidade or Estado
                // throws.
                printRecibo.AppendLine((filial.Endereco?.Linha1.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco?.Bairro.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco?.Estado.Sigla.Trim()).AdjustString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                // The printed ticket is the queue entry's ticket, not a field of the note.
                printRecibo.AppendLine("Ticket: " + ticket);
                printRecibo.AppendLine("Codigo Filial: " + filial.Codigo);
                printRecibo.AppendLine("Data/Hora: " + nota.Emissao.ToString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Codigo        Produto                  Qtd");
                // Every note item is listed. Fiscal note items carry no Cancelado check here,
                // unlike the order slip.
                foreach (ItemNotaFiscal aux in nota.Itens)
                {
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                    printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                    printRecibo.AppendLine(aux.Referencia.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12)
                                           + aux.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   "
                                           + aux.Quantidade.ToString().PadRight(3));
                }

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.Append("Cupom sem validade fiscal que deve ser utilizado apenas para troca.\n");
                printRecibo.Append("Obrigado por comprar com a gente!\n");

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.Append(config.SlipTrocaMsg.RemoveDiacritical());
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));

                //Imprime Buffer
                RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, printRecibo.ToString());
            }
            else
            {
                // The serial branch writes to the port passed in and never checks it, so it relies
                // on the caller having opened it.
                var filial = jalriren.biz.Filial.Get(nota.Filial.Codigo);

                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };
                port.Write(smallSizeTextOn, 0, 3);

                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 0 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };
                port.Write(smallSizePrintInfoStart, 0, 3);

                // The serial header has no trade-name line, and the middle block has only the
                // ticket, with no branch code or issue time.
                port.Write(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
                port.Write("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
                port.Write((filial.Endereco?.Linha1.RemoveDiacritical().Trim() + ","
                            + filial.Endereco?.Bairro.RemoveDiacritical().Trim() + ","
                            + filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco?.Estado.Sigla.Trim()).AdjustString() + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Ticket: " + ticket + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Codigo        Produto                  Qtd\n");

                // Each item row goes to the port with the same 12 + 24 + 3 + 3 layout as the
                // spooler path.
                foreach (ItemNotaFiscal aux in nota.Itens)
                {
                    port.Write(smallSizePrintInfoEnd, 0, 3);
                    port.Write($"".PadRight(42, '-') + "\n");

                    port.Write(smallSizePrintInfoStart, 0, 3);
                    port.Write(smallSizeTextOff, 0, 3);
                    port.Write(aux.Referencia.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12)
                               + aux.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   "
                               + aux.Quantidade.ToString().PadRight(3) + "\n");
                }

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);

                port.Write("Cupom sem validade fiscal e que deve ser utilizado apenas para troca.\n");
                port.Write("Obrigado por comprar com a gente!\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write(config.SlipTrocaMsg.RemoveDiacritical());

                port.Write(smallSizePrintInfoStart, 0, 3);
            }

            return "";
        }

        /// <summary>
        /// Builds and sends the slip body for one fiscal note item. The header and footer are the
        /// same as the whole-note slip, and the table holds only the given item. The caller loops
        /// over nota.Itens and sends a trailer after each call.
        /// </summary>
        public static string PrintSlipTrocaItemVenda(NotaFiscal nota, string ticket, SerialPort port, ItemNotaFiscal itemnota)
        {
            var config = jalriren.biz.Config.Get();

            // The same printer test as PrintSlipTrocaVenda. A blank name means the given port is
            // written.
            if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
            {
                var printRecibo = new StringBuilder();

                // Tamanho do cupom ESC - SMALL
                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));

                // Informação para cupom ESC - SMALL
                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 0 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                var filial = jalriren.biz.Filial.Get(nota.Filial.Codigo);

                if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
                {
                    printRecibo.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
                }
                printRecibo.AppendLine(nota.Filial.NomeCompleto.RemoveDiacritical());
                printRecibo.AppendLine("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim());
                printRecibo.AppendLine((filial.Endereco?.Linha1.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco?.Bairro.RemoveDiacritical().Trim() + ","
                                        + filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco?.Estado.Sigla.Trim()).AdjustString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Ticket: " + ticket);
                printRecibo.AppendLine("Codigo Filial: " + filial.Codigo);
                printRecibo.AppendLine("Data/Hora: " + nota.Emissao.ToString());

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.AppendLine("Codigo        Produto                  Qtd");
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                // Worked example: reference "ABC" is padded to 12 characters and a 10-character
                // name to 24. Three spaces and a quantity text of up to 3 characters complete the
                // 42-character row.
                printRecibo.AppendLine(itemnota.Referencia.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12)
                                       + itemnota.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   "
                                       + itemnota.Quantidade.ToString().PadRight(3));

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.AppendLine($"".PadRight(42, '-'));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.Append("Cupom sem validade fiscal que deve ser utilizado apenas para troca.\n");
                printRecibo.Append("Obrigado por comprar com a gente!\n");

                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOn));
                printRecibo.Append(($"".PadRight(42, '-') + "\n"));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));
                printRecibo.Append(config.SlipTrocaMsg.RemoveDiacritical());
                printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd));

                //Imprime Buffer
                RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, printRecibo.ToString());
            }
            else
            {
                // The serial per-item path writes straight to the shared port, so the caller's
                // single open port carries every item slip one after another.
                var filial = jalriren.biz.Filial.Get(nota.Filial.Codigo);

                byte[] smallSizeTextOn = new byte[] { 27, 97, 49 };
                byte[] smallSizeTextOff = new byte[] { 27, 97, 48 };
                port.Write(smallSizeTextOn, 0, 3);

                byte[] smallSizePrintInfoStart = new byte[] { 27, 33, 0 };
                byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 0 };
                port.Write(smallSizePrintInfoStart, 0, 3);

                port.Write(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
                port.Write("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
                port.Write((filial.Endereco?.Linha1.RemoveDiacritical().Trim() + ","
                            + filial.Endereco?.Bairro.RemoveDiacritical().Trim() + ","
                            + filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco?.Estado.Sigla.Trim()).AdjustString() + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Ticket: " + ticket + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write("Codigo        Produto                  Qtd\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write(smallSizeTextOff, 0, 3);
                port.Write(itemnota.Referencia.RemoveDiacritical().PadRight(12).SafeSubstring(0, 12)
                           + itemnota.Nome.RemoveDiacritical().PadRight(24).SafeSubstring(0, 24) + "   "
                           + itemnota.Quantidade.ToString().PadRight(3) + "\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);

                port.Write("Cupom sem validade fiscal e que deve ser utilizado apenas para troca.\n");
                port.Write("Obrigado por comprar com a gente!\n");

                port.Write(smallSizePrintInfoEnd, 0, 3);
                port.Write($"".PadRight(42, '-') + "\n");

                port.Write(smallSizePrintInfoStart, 0, 3);
                port.Write(config.SlipTrocaMsg.RemoveDiacritical());

                port.Write(smallSizePrintInfoStart, 0, 3);
            }

            return "";
        }

        /// <summary>
        /// Prints the promotions slip of a sale when it has SlipDesconto text. The branch header
        /// and PROMOCOES title come first, then the stored text. The printer name comes from the
        /// sale's terminal, with no lookup. A blank name sends the slip to the serial port. Errors
        /// are rethrown with only the inner message.
        /// </summary>
        public static void ImprimirSlipDescontoVenda(Venda venda)
        {
            // No sale or no promotions text means nothing is printed, and Run still marks the
            // entry printed.
            if (venda == null || string.IsNullOrWhiteSpace(venda.SlipDesconto))
                return;

            // Unlike the order version, a missing branch also returns silently here, before any
            // text is built.
            Filial filial = jalriren.biz.Filial.Get(venda.Filial.Codigo);

            if (filial == null)
                return;

            // The names pair with the same bytes as in ImprimirSlipDescontoPedido, which differs
            // from the exchange-slip methods. Go by the bytes.
            byte[] smallSizeTextOff = new byte[] { 27, 33, 0 };
            byte[] smallSizePrintInfoEnd = new byte[] { 27, 33, 1 };
            byte[] smallSizeTextOn = new byte[] { 27, 97, 48 };
            byte[] smallSizePrintInfoStart = new byte[] { 27, 97, 49 };
            // The branch is known to be non-null here, so the null-conditional operators only
            // guard the address parts.
            string htmlContent = filial?.NomeCompleto + Environment.NewLine;
            htmlContent = htmlContent + "CNPJ: " + filial?.CNPJ + Environment.NewLine;
            htmlContent = htmlContent + "IE: " + filial?.InscricaoEstadual + Environment.NewLine;
            htmlContent = htmlContent + filial?.Endereco?.Linha1 + Environment.NewLine;
            htmlContent = htmlContent + filial?.Endereco?.Cidade?.Nome + "/" + filial?.Endereco?.Cidade?.Estado?.Sigla + Environment.NewLine;
            htmlContent = htmlContent + "".PadRight(42, '-') + Environment.NewLine;
            htmlContent = htmlContent + "PROMOCOES" + Environment.NewLine;
            htmlContent = htmlContent + "".PadRight(42, '-') + Environment.NewLine + Environment.NewLine;
            htmlContent += venda.SlipDesconto;

            // This test reads the sale's terminal printer directly, so a terminal with a blank
            // name sends the slip to the serial port.
            if (!string.IsNullOrWhiteSpace(venda.Terminal.Impressora))
            {
                try
                {
                    StringBuilder printRecibo = new StringBuilder();
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizeTextOff));
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                    printRecibo.AppendLine(htmlContent);
                    printRecibo.AppendLine("");
                    printRecibo.AppendLine("");
                    printRecibo.AppendLine("");
                    printRecibo.AppendLine("");

                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoEnd)); // tag de impressão
                    printRecibo.Append(Encoding.UTF8.GetString(smallSizePrintInfoStart));
                    printRecibo.Append("CalvoZa" + "\n");

                    printRecibo.Append((char)27);
                    printRecibo.Append((char)109);

                    //Imprime Buffer
                    RawPrinterHelper.SendStringToPrinter(venda.Terminal.Impressora, printRecibo.ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir SlipDesconto." + ex.Message);
                }
            }
            else
            {
                // The port settings come from PrinterSettings, as on every serial path in this
                // class. The port closes in finally.
                SerialPort port = new SerialPort();

                try
                {
                    port.PortName = PrinterSettings.PortName;
                    port.BaudRate = PrinterSettings.BaudRate;
                    port.Parity = PrinterSettings.Parity;
                    port.DataBits = PrinterSettings.DataBits;
                    port.StopBits = PrinterSettings.StopBits;
                    port.Handshake = PrinterSettings.Handshake;

                    if (!port.IsOpen) port.Open();

                    port.Write(smallSizeTextOn, 0, 3);
                    // WriteLine ends the text with the port's NewLine value, and blank lines and
                    // the trailer follow on the same open port.
                    port.WriteLine(htmlContent);
                    port.WriteLine("");
                    port.WriteLine("");
                    port.Write(smallSizePrintInfoStart, 0, 3); // tag de impressão
                    port.Write("CalvoZa" + "\n");

                    port.WriteLine("");
                    port.WriteLine("");
                    port.WriteLine("");

                    port.Write((char)27 + "");
                    port.Write((char)109 + "");
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro ao imprimir SlipDesconto." + ex.Message);
                }
                finally
                {
                    if (port.IsOpen) port.Close();
                }
            }
        }
        #endregion
    }
}
