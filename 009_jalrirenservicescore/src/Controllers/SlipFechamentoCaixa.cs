/*
 * Prints cash-register closing slips for the store and for each pending register, either as one
 * string sent to a named printer or written piece by piece to a serial port. Run is the entry
 * point and expects Start to have loaded Config first. Run checks the license and reloads Config
 * if it lacks Migrate. It prints the store closing, then loops over the pending closings, picking
 * the line width and printer for each and marking each as printed after it succeeds. The print
 * methods share the static tamanhoLinha, epson and epsonMargem values, so the width set for one
 * register carries over to the next call.
 */
using jalriren.entities;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using jalriren.biz;
using jalriren.services.core;
using jalriren.services.core;

namespace jalriren.services.core.Controllers
{
    public class SlipFechamentoCaixa
    {

        /// <summary>
        /// The widths for the two printer kinds, both 42 here. The tamanhoLinha == epson tests in
        /// the print methods therefore add the epsonMargem indent whichever kind is selected.
        /// </summary>
        private static int epson = 42;
        private static int sweda = 42;
        /// <summary>
        /// PadLeft width for labels when tamanhoLinha equals epson. A label already 3 or more
        /// characters long, such as "TERMINAL: ", is left unchanged by it.
        /// </summary>
        private static int epsonMargem = 3;
        /// <summary>
        /// The current slip width, reassigned per register in Run. It is static, so the store
        /// closing printed at the start of Run uses whatever value the previous register left, or
        /// 42 on the first pass.
        /// </summary>
        private static int tamanhoLinha = 42;

        /// <summary>
        /// Until this moment, passed license checks are reused without calling the license service
        /// again. A successful check pushes it one day ahead.
        /// </summary>
        public static Nullable<DateTime> dateValidate = null;
        /// <summary>
        /// Lockout deadline set after a failed license check. The first test in ValidateLicense
        /// returns false while this value is later than the current time.
        /// </summary>
        public static Nullable<DateTime> dateReValidate = null;

        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// The impressora argument is not read. Start must run before Run, because the print
        /// methods dereference Config.Migrate.
        /// </summary>
        public static void Start(string impressora = "")
        {
            jalriren.services.core.Controllers.Config.StartContext();

            Config = jalriren.biz.Config.Get();       
        }


        /// <summary>
        /// Returns false while a lockout is in force or when the license check throws anything
        /// other than LicenseWarningException. Example: a failure at 10:00 sets dateReValidate to
        /// 10:30, so a call at 10:10 returns false at once, and a call at 10:31 clears the lockout
        /// and checks again.
        /// </summary>
        public static bool ValidateLicense()
        {
            //------------------------------ Licenciamento ----------------------------
            if (dateReValidate.HasValue && dateReValidate.Value > DateTime.Now)
            {
                System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }
            else
            {
                dateReValidate = null;
            }
            // Checks again only when no valid-until time is cached or it has passed, which limits
            // service calls to about one per day after a success.
            if (!dateValidate.HasValue || dateValidate < DateTime.Now)
            {
                try
                {
                    // Success is signalled by not throwing. Any exception is sorted by type in the
                    // catch blocks below.
                    Security.CheckLicencaTrayService();

                    dateReValidate = null;
                    dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException lw)
                {
                    // A warning leaves dateValidate unchanged, so the check repeats on the next
                    // call, but the method still returns true.
                    System.Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception lex)
                {
                    // Clearing dateValidate forces a fresh check once the 30-minute lockout has
                    // ended.
                    dateValidate = null;
                    dateReValidate = DateTime.Now.AddMinutes(30);

                    System.Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");

                    return false;
                }
            }
            //--------------------------------------------------------------------------	
            return true;
        }


        /// <summary>
        /// One printing cycle. It does nothing if the license check fails and throws when the
        /// application runs on the Nativo base.
        /// </summary>
        public static void Run()
        {
            //Controle de licensa
            if (!ValidateLicense())
                return;

            // Every print method reads Config.Migrate.TipoAmbiente, so Config is loaded again with
            // the true flag when it or its Migrate is missing.
            if (Config == null || Config.Migrate == null)
            {
                Config = jalriren.biz.Config.Get(true);
            }

            Helper.Console.WriteLine("Iniciando ciclo de Fechamento de Caixa");

            var f = jalriren.biz.Config.Get();

            // The configured printers filter which pending closings GetFechamentosImpressao
            // returns.
            var lstImpressoras = Settings.Terminal.Impressao.GetInList();

            if (Settings.Aplicacao.Nativo)
            {
                throw new Exception("Não implementado para a base Nativo");
            }
            else
            {
                var caixasPendentes = jalriren.biz.Caixa.GetFechamentosImpressao(lstImpressoras);
                var caixaLoja = jalriren.biz.Caixa.GetCaixaLoja();

                // The store closing uses the terminal printer name if one is set and otherwise
                // falls back to the serial port. Run does not mark it as printed.
                if (caixaLoja != null)
                {

                    if (!string.IsNullOrWhiteSpace(caixaLoja.Terminal.Impressora))
                        ImprimirFechamentoLoja(caixaLoja);
                    else
                    {
                        Helper.Console.WriteLine(string.Format("Atenção: A impressora padrão não está configurada."));
                        ImprimirFechamentoLojaPort(caixaLoja);
                    }

                }

                // Each register is handled in its own try block, so an exception is logged and the
                // loop moves on to the next one. SetImpresso is skipped for the one that failed.
                foreach (var caixa in caixasPendentes)
                {
                    try
                    {
                        var terminalImpressora = jalriren.biz.Terminal.GetTerminalImpressora(caixa.Terminal.Codigo, jalriren.biz.Settings.Aplicacao.AplicationName);
                        if (terminalImpressora == null)
                        {
                            System.Console.WriteLine("Atenção: Nenhuma impressora selecionada, por favor verifique.");
                            // Leaves Run entirely, not just this iteration, so later pending
                            // closings in the list are neither printed nor marked in this pass.
                            return;
                        }

                        caixa.Terminal.Impressora = terminalImpressora.Impressora;
                        caixa.Terminal.CodigoImpressora = terminalImpressora.CodigoImpressora;

                        // A CodigoImpressora of "0" selects the sweda width and any other code
                        // selects epson. Both are 42, so the result is the same width either way.
                        tamanhoLinha = (caixa.Terminal.CodigoImpressora == "0") ? sweda : epson;

                        if (!string.IsNullOrWhiteSpace(caixa.Terminal.Impressora))
                            Imprimir(caixa);
                        else
                            ImprimirPort(caixa);


                        // Runs only after Imprimir or ImprimirPort returns without throwing.
                        jalriren.biz.Caixa.SetImpresso(caixa);
                    }
                    catch (Exception e)
                    {
                        Helper.Console.WriteLine(string.Format("Falha ao imprimir o fechamento {0} - Erro: {1}", caixa.Id, e.Message));
                    }

                }
            }


        }

        /// <summary>
        ///     Cria uma porta para envio de pedido para impressão
        /// </summary>
        /// <returns></returns>
        private static SerialPort CreatePort()
        {
            // Builds a serial port from PrinterSettings and opens it before returning. The caller
            // owns the open port and must Close it.
            var p = new SerialPort();
            p.PortName = PrinterSettings.PortName;
            p.BaudRate = PrinterSettings.BaudRate;
            p.Parity = PrinterSettings.Parity;
            p.DataBits = PrinterSettings.DataBits;
            p.StopBits = PrinterSettings.StopBits;
            p.Handshake = PrinterSettings.Handshake;
            p.Open();
            return p;
        }



        /// <summary>
        ///     Imprime em uma porta
        /// </summary>
        /// <param name="caixa"></param>
        /// <returns></returns>
        private static string ImprimirPort(jalriren.entities.Caixa caixa)
        {
            // Writes the register slip straight to the serial port. Divider lines are fixed at 42
            // dashes instead of tamanhoLinha, and the method always returns an empty string.
            var port = CreatePort();
            var qtdeLinha = "\n";

            var ambiente = Config.Migrate.TipoAmbiente;

            var tagIniPedido = new byte[] { 27, 97, 49 };
            var tagFimPedido = new byte[] { 27, 97, 48 };

            //Alinha centralizado
            port.Write(tagIniPedido, 0, 3);
            //Negrito


            var tagNegrito = new byte[] { 27, 33, 1 };
            var tagMenosNegrito = new byte[] { 27, 33, 0 };
            port.Write(Encoding.UTF8.GetString(tagMenosNegrito));

            port.Write(caixa.Filial.Nome.ToUpper().RemoveDiacritical());
            port.Write(qtdeLinha);

            port.Write("CNPJ : ");
            port.Write(caixa.Filial.CNPJ);
            port.Write(qtdeLinha);

            port.Write("IE : ");
            port.Write(caixa.Filial.CNPJ);
            port.Write(qtdeLinha);

            port.Write(tagIniPedido, 0, 3);
            port.Write("".PadRight(42, '-') + qtdeLinha);

            port.Write("FECHAMENTO DE CAIXA");
            port.Write("".PadRight(42, '-') + qtdeLinha);

            port.Write(tagFimPedido, 0, 3);

            port.Write("TERMINAL: ");
            port.Write(caixa.Terminal.Codigo);

            port.Write(qtdeLinha);

            port.Write("PERIODO: ");
            // The lowercase hh format gives a 12-hour clock with no AM/PM marker, so 14:30 prints
            // as 02:30.
            port.Write(caixa.Inicio.ToString("dd/MM/yyyy hh:mm -") + caixa.Fim.ToString("hh:mm"));

            port.Write(qtdeLinha);

            port.Write("USUARIO: ");
            port.Write(caixa.Responsavel.Nome.ToUpper().RemoveDiacritical());

            port.Write(qtdeLinha);

            port.Write(tagIniPedido, 0, 3);
            port.Write("".PadRight(42, '-') + qtdeLinha);

            // With a non-null port, ImprimirItens writes each row itself and returns an empty
            // string, so the return value is discarded here.
            ImprimirItens(caixa, port);

            port.Write("".PadRight(42, '-') + qtdeLinha);


            port.Write(tagFimPedido, 0, 3);

            port.Write("OBSERVACOES: ");
            port.Write(qtdeLinha);
            port.Write(qtdeLinha);
            port.Write(caixa.Observacoes);

            port.Write(tagIniPedido, 0, 3);
            port.Write("".PadRight(42, '-') + qtdeLinha);

            port.Write(tagFimPedido, 0, 3);

            port.Write("CONFIRMACAO: ");
            port.Write(qtdeLinha);
            port.Write(qtdeLinha);

            port.Write(tagIniPedido, 0, 3);
            port.Write("".PadRight(42, '-') + qtdeLinha);

            port.Write(caixa.Responsavel.Nome);
            port.Write(qtdeLinha);

            port.Write(qtdeLinha);
            port.Write(qtdeLinha);

            port.Write("SALDO EM DINHEIRO TRANSFERIDO PARA O PRÓXIMO OPERADOR R$ _________");

            port.Write(qtdeLinha);
            port.Write(qtdeLinha);

            port.Write("".PadRight(42, '-') + qtdeLinha);

            // The port is closed only when every write above has succeeded.
            port.Close();

            return "";
        }


        /// <summary>
        ///     Imprime em uma printer
        /// </summary>
        /// <param name="caixa"></param>
        /// <returns></returns>
        private static void Imprimir(jalriren.entities.Caixa caixa)
        {
            // Builds the whole register slip in one StringBuilder and sends it to the printer in a
            // single call at the end.
            var qtdeLinha = "\n";

            var ambiente = Config.Migrate.TipoAmbiente;

            var tagIniPedido = new byte[] { 27, 97, 49 };
            var tagFimPedido = new byte[] { 27, 97, 48 };
            var tagNegrito = new byte[] { 27, 33, 1 };
            var tagMenosNegrito = new byte[] { 27, 33, 0 };


            // Sum of ValorContabilizado minus ValorEmCaixa per payment type, and 0 when
            // Conferencia is empty. Example: 100 and 90 give 10.
            decimal divergencia = caixa.Conferencia.Sum(s => s.ValorContabilizado - s.ValorEmCaixa);
            var build = new StringBuilder();

            // The control byte arrays are all below 128, so UTF8.GetString turns each byte into
            // the character with the same code and they can be mixed into the text.
            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append(Encoding.UTF8.GetString(tagMenosNegrito));
            build.Append(Encoding.UTF8.GetString(tagIniPedido));

            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(caixa.Filial.Nome.TrimEnd().ToUpper().RemoveDiacritical());
            build.Append(Encoding.UTF8.GetString(tagFimPedido));
            build.Append(Encoding.UTF8.GetString(tagNegrito));


            build.Append(qtdeLinha);

            build.Append("CNPJ : ");
            build.Append(caixa.Filial.CNPJ.TrimEnd());
            build.Append(qtdeLinha);

            build.Append("IE : ");
            build.Append(caixa.Filial.CNPJ.TrimEnd());
            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagMenosNegrito));
            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append("FECHAMENTO DE CAIXA");
            build.Append(qtdeLinha);

            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);
            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            // The "C" currency formats in this method and in ImprimirItem follow the thread's
            // current culture.
            build.Append("TERMINAL: ".PadLeft(tamanhoLinha== epson ? epsonMargem : 0));
            build.Append(caixa.Terminal.Codigo.TrimEnd());

            build.Append(qtdeLinha);

            build.Append("PERIODO: ".PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            build.Append(caixa.Inicio.ToString("dd/MM/yyyy HH:mm -") + caixa.Fim.ToString(" HH:mm"));

            build.Append(qtdeLinha);

            build.Append("USUARIO: ".PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            build.Append(caixa.Responsavel.Nome.TrimEnd().ToUpper().RemoveDiacritical());

            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido)); 
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            // "FORMA" is already 5 characters, so PadLeft(3) and PadRight(3) leave it unchanged.
            build.Append("FORMA".PadLeft(tamanhoLinha == epson ? epsonMargem : 0).PadRight(3));

            // At width 42 the padding is 25 - 3 = 22, so the 9-character "EM CAIXA " gets 13
            // leading spaces. Likewise "CONFERIDO" is padded to 15 with 6 spaces.
            build.Append("EM CAIXA ".PadLeft(25 - (tamanhoLinha == 44 ? 0 : 3)));

            build.Append("CONFERIDO".PadLeft(18 - (tamanhoLinha == 44 ? 0 : 3)));
            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            // A null port makes ImprimirItens return all rows joined as one string.
            build.Append(ImprimirItens(caixa, null));

            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            // The observations block is left out when Observacoes is null or empty.
            if (!String.IsNullOrEmpty(caixa.Observacoes))
            {
                build.Append(qtdeLinha);
                build.Append("OBSERVACOES: ");
                build.Append(qtdeLinha);

                build.Append(qtdeLinha);

                build.Append(caixa.Observacoes);

                build.Append(qtdeLinha);
            }

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            build.Append("DIVERGENCIA: ".PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            // Formatted with the "C" currency format of the current culture, so a negative
            // divergence shows that culture's negative currency pattern.
            build.Append(divergencia.ToString("C"));

            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagFimPedido));


            build.Append("CONFIRMACAO: ".PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("_______________________________" + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append(Encoding.UTF8.GetString(tagNegrito));


            build.Append(caixa.Responsavel.Nome.TrimEnd()); ;
            build.Append(qtdeLinha);
            build.Append(Encoding.UTF8.GetString(tagMenosNegrito));
            build.Append(Encoding.UTF8.GetString(tagMenosNegrito));

            build.Append(qtdeLinha);

            // The literal contains its own line break, so the phrase is printed on two lines.
            build.Append("SALDO EM DINHEIRO TRANSFERIDO PARA \n O PRÓXIMO  OPERADOR R$ ______________".RemoveDiacritical());
            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("_______________________________" + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append(Encoding.UTF8.GetString(tagNegrito));

            build.Append("NOME:");
            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append(qtdeLinha);
            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append("\x1B" + "m");

            // The printer name comes from the GetTerminalImpressora lookup in Run, which overwrote
            // caixa.Terminal.Impressora.
            RawPrinterHelper.SendStringToPrinter(caixa.Terminal.Impressora, build.ToString());
        }


        /// <summary>
        /// Builds the store-level closing. It uses the same layout as Imprimir but prints today's
        /// date in place of terminal and period and has no observation or signature blocks.
        /// </summary>
        private static void ImprimirFechamentoLoja(jalriren.entities.Caixa caixa)
        {
            var qtdeLinha = "\n";

            var ambiente = Config.Migrate.TipoAmbiente;

            var tagIniPedido = new byte[] { 27, 97, 49 };
            var tagFimPedido = new byte[] { 27, 97, 48 };
            var tagNegrito = new byte[] { 27, 33, 1 };
            var tagMenosNegrito = new byte[] { 27, 33, 0 };

            // The subtraction is the reverse of Imprimir's. ValorEmCaixa 90 and ValorContabilizado
            // 100 give -10 here but 10 on a register slip.
            decimal divergencia = caixa.Conferencia.Sum(s => s.ValorEmCaixa - s.ValorContabilizado);
            var build = new StringBuilder();

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append(Encoding.UTF8.GetString(tagMenosNegrito));
            build.Append(Encoding.UTF8.GetString(tagIniPedido));

            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(caixa.Filial.Nome.TrimEnd().ToUpper().RemoveDiacritical());
            build.Append(Encoding.UTF8.GetString(tagFimPedido));
            build.Append(Encoding.UTF8.GetString(tagNegrito));

            build.Append(qtdeLinha);

            build.Append("CNPJ : ");
            build.Append(caixa.Filial.CNPJ.TrimEnd());
            build.Append(qtdeLinha);

            build.Append("IE : ");
            build.Append(caixa.Filial.CNPJ.TrimEnd());
            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagMenosNegrito));
            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append("FECHAMENTO DE CAIXA DA LOJA");
            build.Append(qtdeLinha);

            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);
            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            build.Append("DATA: ");
            // The date comes from DateTime.Today and not from the closing's own dates.
            build.Append(DateTime.Today.ToString("dd/MM/yyyy"));

            build.Append(qtdeLinha);


            build.Append("USUARIO: ".PadLeft(tamanhoLinha == epson? epsonMargem : 0));
            build.Append(caixa.Responsavel.Nome.TrimEnd().ToUpper().RemoveDiacritical());

            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            build.Append("FORMA".PadLeft(tamanhoLinha == epson ? epsonMargem : 0).PadRight(3));

            build.Append("EM CAIXA ".PadLeft(25 - (tamanhoLinha == 44 ? 0 : 3)));

            build.Append("CONFERIDO".PadLeft(18 - (tamanhoLinha == 44 ? 0 : 3)));
            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagFimPedido));

            build.Append(ImprimirItens(caixa, null));

	        build.Append(Encoding.UTF8.GetString(tagFimPedido)); 
            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);
		
	        build.Append(Encoding.UTF8.GetString(tagFimPedido));

            build.Append("DIVERGENCIA: ".PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            build.Append(divergencia.ToString("C"));

            build.Append(qtdeLinha);

            build.Append(Encoding.UTF8.GetString(tagIniPedido));
            build.Append("".PadRight(tamanhoLinha, '-') + qtdeLinha);

	        build.Append(Encoding.UTF8.GetString(tagFimPedido));


            build.Append(Encoding.UTF8.GetString(tagIniPedido));

            build.Append(qtdeLinha);
            build.Append(qtdeLinha);

            build.Append(qtdeLinha);

            build.Append("\x1B" + "m");
            RawPrinterHelper.SendStringToPrinter(caixa.Terminal.Impressora, build.ToString());
        }


        /// <summary>
        /// Serial version of the store closing. Plain text goes through SerialPort.Write(string),
        /// which encodes with the port's Encoding, while the first alignment tag is sent as raw
        /// bytes.
        /// </summary>
        private static void ImprimirFechamentoLojaPort(jalriren.entities.Caixa caixa)
        {
            var port = CreatePort();
            var qtdeLinha = "\n";

            var ambiente = Config.Migrate.TipoAmbiente;

            var tagIniPedido = new byte[] { 27, 97, 49 };
            var tagFimPedido = new byte[] { 27, 97, 48 };

            //Alinha centralizado
            port.Write(tagIniPedido, 0, 3);
            //Negrito


            var tagNegrito = new byte[] { 27, 33, 1 };
            var tagMenosNegrito = new byte[] { 27, 33, 0 };

            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write(Encoding.UTF8.GetString(tagMenosNegrito));
            port.Write(Encoding.UTF8.GetString(tagIniPedido));

            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write(caixa.Filial.Nome.TrimEnd().ToUpper().RemoveDiacritical());
            port.Write(Encoding.UTF8.GetString(tagFimPedido));
            port.Write(Encoding.UTF8.GetString(tagNegrito));

            port.Write(qtdeLinha);

            port.Write("CNPJ : ");
            port.Write(caixa.Filial.CNPJ.TrimEnd());
            port.Write(qtdeLinha);

            port.Write("IE : ");
            port.Write(caixa.Filial.CNPJ.TrimEnd());
            port.Write(qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagMenosNegrito));
            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write("FECHAMENTO DE CAIXA DA LOJA");
            port.Write(qtdeLinha);

            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write("DATA: ");
            port.Write(DateTime.Today.ToString("dd/MM/yyyy"));

            port.Write(qtdeLinha);


            port.Write("USUARIO: ".PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            port.Write(caixa.Responsavel.Nome.TrimEnd().ToUpper().RemoveDiacritical());

            port.Write(qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagFimPedido));

            port.Write("FORMA".PadLeft(tamanhoLinha == epson ? epsonMargem : 0).PadRight(3));

            port.Write("EM CAIXA ".PadLeft(25 - (tamanhoLinha == 44 ? 0 : 3)));

            port.Write("CONFERIDO".PadLeft(18 - (tamanhoLinha == 44 ? 0 : 3)));
            port.Write(qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagFimPedido));

            // Item rows are built as one string with the null-port overload and written in a
            // single call.
            port.Write(ImprimirItens(caixa, null));
            port.Write(Encoding.UTF8.GetString(tagFimPedido));

            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagFimPedido));

            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write("".PadRight(tamanhoLinha, '-') + qtdeLinha);

            port.Write(Encoding.UTF8.GetString(tagFimPedido));

            port.Write(Encoding.UTF8.GetString(tagIniPedido));
            port.Write("\x1B" + "m");

            // Closed only if every write succeeded. An exception before this line leaves the port
            // open.
            port.Close();
        }


        /// <summary>
        ///     Imprime os itens de uma nota
        /// </summary>
        /// <param name="caixa"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private static string ImprimirItens(jalriren.entities.Caixa caixa, SerialPort port)
        {
            // Collects rows only in string mode. In port mode each row is written directly and the
            // method returns an empty string.
            var itens = string.Empty;

            foreach (var conferencia in caixa.Conferencia)
            {
                // Choosing the overload by port lets the serial methods stream rows while the
                // printer methods append them to their buffer.
                if (port != null)
                {
                    ImprimirItem(conferencia, port);
                    continue;
                }

                itens += ImprimirItem(conferencia);
            }

            return itens;
        }


        /// <summary>
        ///     Efetua a impressão de um pode em uma printer
        /// </summary>
        /// <param name="conferencia"></param>
        /// <returns></returns>
        private static string ImprimirItem(ConferenciaCaixa conferencia)
        {
            var build = new StringBuilder();
            var qtdeLinha = "\n";

            var ambiente = Config.Migrate.TipoAmbiente;

            byte[] tagIniPedido = new byte[] { 27, 97, 49 };
            byte[] tagFimPedido = new byte[] { 27, 97, 48 };

            byte[] tagNegrito = new byte[] { 27, 33, 1 };
            byte[] tagMenosNegrito = new byte[] { 27, 33, 0 };

            // Despite the names, sizeEmCaixa sets the padding of ValorContabilizado and sizeCnpj
            // sets the padding of ValorEmCaixa.
            var sizeCnpj = 26 - conferencia.ValorContabilizado.ToString("C").Length;
            var sizeEmCaixa = 22 - conferencia.ValorEmCaixa.ToString("C").Length;

            // The payment name is cut or padded to exactly 14 characters, so the epsonMargem
            // PadLeft has no effect on it. A null name throws here.
            build.Append(conferencia.TipoPagamento.Nome.PadRight(14).Substring(0, 14).ToUpper().RemoveDiacritical().PadLeft(tamanhoLinha == epson ? epsonMargem : 0));
            // Example: at width 42 with both amounts formatted to 9 characters, this pads to 22 -
            // 9 - 3 = 10 (1 space) and the next column to 26 - 9 - 3 = 14 (5 spaces), making a
            // 38-character row. An amount whose text is longer than 19 characters gives a negative
            // width, and PadLeft throws ArgumentOutOfRangeException.
            build.Append(conferencia.ValorContabilizado.ToString("C").PadLeft(sizeEmCaixa- (tamanhoLinha == 44 ? 0 : 3)));
            build.Append(conferencia.ValorEmCaixa.ToString("C").PadLeft(sizeCnpj - (tamanhoLinha == 44 ? 0 : 3)));

            build.Append(qtdeLinha);


            return build.ToString();
        }


        /// <summary>
        ///     Imprime em uma porta
        /// </summary>
        /// <param name="conferencia"></param>
        /// <param name="port"></param>
        private static void ImprimirItem(ConferenciaCaixa conferencia, SerialPort port)
        {
            // Serial-port row writer. It uses fixed 15-character amount columns instead of
            // tamanhoLinha and sends tagIniPedido before every row.
            var qtdeLinha = "\n";

            var ambiente = Config.Migrate.TipoAmbiente;

            byte[] tagIniPedido = new byte[] { 27, 97, 49 };
            byte[] tagFimPedido = new byte[] { 27, 97, 48 };
            //Alinha centralizado
            port.Write(tagIniPedido, 0, 3);
            //Negrito

            byte[] tagNegrito = new byte[] { 27, 33, 1 };
            byte[] tagMenosNegrito = new byte[] { 27, 33, 0 };



            // Same 14-character name column as the string overload, without the epsonMargem
            // indent.
            port.Write(conferencia.TipoPagamento.Nome.PadRight(14).Substring(0, 14).ToUpper().RemoveDiacritical());
            port.Write(conferencia.ValorContabilizado.ToString("C").PadLeft(15));
            port.Write(conferencia.ValorEmCaixa.ToString("C").PadLeft(15));

            port.Write(qtdeLinha);
        }
    }
}
