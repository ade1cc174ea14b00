/*
 * Prints consignment reservation slips for pending print jobs. Start must run first: it loads the
 * shared Config and the default printer name that the other methods read from static state. Run
 * fetches the pending jobs for the terminal's ports and passes each one to Imprimir. Imprimir
 * marks the job as printed and lays out a 48-column text slip. It then sends the slip raw to the
 * printer tied to the terminal, or, when no printer name is set, writes to a serial port built
 * from PrinterSettings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Device.Location;
using jalriren.entities;
using jalriren.biz;

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Responsável pelas operações de integrações do arquivos de consignações
    /// </summary>
    public class Consignacao
    {
        #region Propriedades
        /// <summary>
        /// Default printer name. Configurar fills it from app settings, and Start can then replace
        /// it with its own argument.
        /// </summary>
        private static String _NomeImpressora = "";
        /// <summary>
        /// Shared configuration loaded by Start. Imprimir reads Config.Migrate from it, so Imprimir
        /// is only usable after Start has run.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }
        /// <summary>
        /// Width of the separator rows in characters. The item columns also add up to it: 19 + 1 +
        /// 18 + 1 + 4 + 1 + 4 = 48.
        /// </summary>
        private static int _LengthLine = 48;
        #endregion

        #region Métodos

        /// <summary>
        /// An empty or whitespace argument keeps whatever printer name the configuration provided.
        /// </summary>
        public static void Start(String impressora = "")
        {
            // The context is started before Config is read, and Configurar runs before the
            // argument is checked. The order lets a non-blank argument win over the configured
            // name.
            jalriren.services.core.Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
            Configurar();

            if (!String.IsNullOrWhiteSpace(impressora))
            {
                _NomeImpressora = impressora;
            }
        }

        public static void Configurar()
        {
            // Reads the app settings of the running executable, not a per-user configuration.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

            System.Configuration.KeyValueConfigurationCollection Settings = config.AppSettings.Settings;

            // The indexer returns null for a missing key. In that case the earlier value of
            // _NomeImpressora is kept.
            if (Settings["ImpressoraPadrao.Nome"] != null)
                _NomeImpressora = Settings["ImpressoraPadrao.Nome"].Value;
        }

        public static void Run()
        {
            // The terminal's printing ports, as a list string, limit which pending consignment
            // prints are fetched.
            string ListPorts = Settings.Terminal.Impressao.GetInList();
            List<ImpressaoConsignacao> ImpressaoPendente = jalriren.biz.Consignacao.GetImpressaoPendente(ListPorts);

            // The first failing slip stops the loop, so later items in the list are not printed in
            // this run. The summary count is written only when every item succeeds.
            try
            {
                foreach (var ImpressaoPendencia in ImpressaoPendente)
                {
                    Imprimir(ImpressaoPendencia);
                }

                Helper.Console.WriteLine(Helper.Console.GetLine());
                Helper.Console.WriteLine("{0} Slip Consignação foram impressas", ImpressaoPendente.Count());
            }
            catch (Exception ex)
            {
                // The original exception is dropped. Only its message is appended, with no
                // separator, to the new message.
                throw new ApplicationException("Erro ao tentar imprimir slips de consignação." + ex.Message);
            }

        }

        public static void Imprimir(ImpressaoConsignacao item)
        {
            // Looks up the printer registered for the consignment's terminal under this
            // application's name. Its Impressora field picks the output path below.
            var impressora = jalriren.biz.Terminal.GetTerminalImpressora(item.Consignacao.Terminal, Settings.Aplicacao.AplicationName);

            

            // The job is marked printed before the empty-items check and before any output. It
            // stays marked when there are no items or when sending throws.
            jalriren.biz.Consignacao.UpdateImpresso(item.ID);

            if (item.Itens.Count == 0)
                return;

            // A blank printer name sends control to the serial-port branch instead of the raw
            // printer.
            if (!string.IsNullOrWhiteSpace(impressora.Impressora))
            {
                try
                {
                    byte[] BoldFont = { 27, 33, 0 };
                    byte[] NormalFont = { 27, 33, 0 };
                    StringBuilder Slip = new StringBuilder();
                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));

                    if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
                    {
                        Slip.AppendLine(Config.Migrate.NomeFantasia);
                    }

                    Slip.AppendLine(item.Consignacao.Filial.NomeCompleto);
                    Slip.AppendLine("CNPJ-" + item.Consignacao.Filial.CNPJ.Trim() + " IE-" + item.Consignacao.Filial.InscricaoEstadual.Trim());

                    // The address is one comma-separated line: street, district, city, then a
                    // hyphen and the state abbreviation.
                    var Endereco = item.Consignacao.Filial.Endereco?.Linha1.Trim() + "," + item.Consignacao.Filial.Endereco?.Bairro.Trim() +
                        "," + item.Consignacao.Filial.Endereco?.Cidade.Nome.Trim() + "-" + item.Consignacao.Filial.Endereco?.Estado.Sigla.Trim();

                    Slip.AppendLine(Endereco.AdjustString());
                    Slip.Append(System.Text.Encoding.UTF8.GetString(NormalFont));
                    Slip.AppendLine("".PadRight(_LengthLine, '-'));
                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));
                    Slip.AppendLine("             COMPROVANTE DE RESERVA");
                    Slip.Append(System.Text.Encoding.UTF8.GetString(NormalFont));
                    Slip.AppendLine("".PadRight(_LengthLine, '-'));
                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));
                    Slip.AppendLine("Reserva: " + item.Consignacao.Codigo);
                    Slip.AppendLine("Filial: " + item.Consignacao.Filial.Codigo);
                        
                    Slip.AppendLine("Cliente: " + item.Consignacao.Cliente.Codigo + "-" + item.Consignacao.Cliente.Nome );
                    Slip.AppendLine("Vendedor: " + item.Consignacao.Vendedor.Codigo + "-" + item.Consignacao.Vendedor.Nome);
                    Slip.AppendLine("Responsável: " + item.Consignacao.Responsavel);
                    Slip.AppendLine("Emissão: " + item.Consignacao.Emissao.ToString("dd/MM/yyyy"));
                    // With no return date, a blank date template is printed so the date can be
                    // filled in by hand.
                    if(item.Consignacao.Retorno.HasValue)
                        Slip.AppendLine("Retorno: " + item.Consignacao.Retorno.Value.ToString("dd/MM/yyyy"));
                    else
                        Slip.AppendLine("Retorno:    /  /     ");
                    Slip.Append(System.Text.Encoding.UTF8.GetString(NormalFont));
                    Slip.AppendLine("".PadRight(_LengthLine, '-'));
                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));
                    Slip.AppendLine("Produto             Cor                Tam. Qtd.");
                    Slip.Append(System.Text.Encoding.UTF8.GetString(NormalFont));
                    Slip.AppendLine("".PadRight(_LengthLine, '-'));

                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));
                    foreach (var itemConsignado in item.Itens)
                    {
                        
                        // Each length counts code plus name plus one for the hyphen that joins
                        // them on one line. For example, code "1234" and name "CAMISA POLO" give 4
                        // + 11 + 1 = 16, which is within 19. With a 16-character name the total is
                        // 21, which picks the two-line layout.
                        var lencnprod = itemConsignado.Produto.Codigo.Trim().Length + itemConsignado.Produto.Nome.Trim().Length + 1;
                        var lengthcnco = itemConsignado.CorProduto.Codigo.Trim().Length + itemConsignado.CorProduto.Nome.Trim().Length + 1;

                        // If either the product text exceeds its 19-char column or the colour text
                        // exceeds 18, codes go on the first line and names on a second line.
                        if (lencnprod > 19 || lengthcnco > 18)
                        {
                            // Each field is padded and then cut to its column width, so the
                            // columns line up under the header even for short or long values.
                            Slip.AppendLine(itemConsignado.Produto.Codigo.PadRight(19).SafeSubstring(0, 19) + " " +
                                itemConsignado.CorProduto.Codigo.PadRight(18).SafeSubstring(0, 18) + " " +
                                itemConsignado.Tamanho.Tamanho.Nome.PadRight(4).SafeSubstring(0, 4) + " " +
                                itemConsignado.Tamanho.Quantidade.ToString().PadRight(4).SafeSubstring(0, 4));

                            // The second line carries only the product and colour names under
                            // their code columns. Size and quantity are left blank there.
                            Slip.AppendLine(itemConsignado.Produto.Nome.PadLeft(0).PadRight(19).SafeSubstring(0, 19) + " " +
                            itemConsignado.CorProduto.Nome.PadRight(18).SafeSubstring(0, 18));
                        }
                        else
                        {
                            Slip.AppendLine((itemConsignado.Produto.Codigo.Trim() + "-" + itemConsignado.Produto.Nome.Trim()).PadRight(19).SafeSubstring(19) + " " +
                                (itemConsignado.CorProduto.Codigo.Trim() + "-" + itemConsignado.CorProduto.Nome.Trim()).PadRight(18).SafeSubstring(18) + " " +
                                itemConsignado.Tamanho.Tamanho.Nome.PadRight(4).SafeSubstring(0, 4) + " " +
                                itemConsignado.Tamanho.Quantidade.ToString().PadRight(4).SafeSubstring(0, 4));
                        }
                    }

                    Slip.Append(System.Text.Encoding.UTF8.GetString(NormalFont));
                    Slip.AppendLine("".PadRight(_LengthLine, '-'));
                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("________________________________________");
                    // Retirada selects the withdrawal and release signature captions. Every other
                    // print type gets the return and receipt captions.
                    if (item.TipoImpressao == TipoImpressaoConsignacao.Retirada)
                        Slip.AppendLine("Assinatura Responsável pela Retirada");
                    else
                        Slip.AppendLine("Assinatura Responsável pela Devolução");

                    Slip.AppendLine("Nome:");
                    Slip.Append(System.Text.Encoding.UTF8.GetString(NormalFont));
                    Slip.AppendLine("".PadRight(_LengthLine, '-'));
                    Slip.Append(System.Text.Encoding.UTF8.GetString(BoldFont));
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("");
                    Slip.AppendLine("________________________________________");
                    if (item.TipoImpressao == TipoImpressaoConsignacao.Retirada)
                        Slip.AppendLine("Assinatura Responsável pela Liberação");
                    else
                        Slip.AppendLine("Assinatura Responsável pelo Recebimento");

                    Slip.AppendLine("Nome:");
                    // Blank lines feed paper past the last signature block before the closing
                    // control characters.
                    Slip.AppendLine();
                    Slip.AppendLine();
                    Slip.AppendLine();
                    Slip.AppendLine();
                    Slip.Append(((char)27).ToString());
                    Slip.Append(((char)109).ToString());

                    // The whole assembled text, control bytes included, passes through
                    // RemoveDiacritical before it is sent.
                    string Imprimir = Slip.ToString().RemoveDiacritical();

                    RawPrinterHelper.SendStringToPrinter(impressora.Impressora, Imprimir);
                }
                catch (Exception er)
                {
                    throw new Exception("Erro ao imprimir SlipPreVenda na impressora." + er.Message);
                }
            }
            else
            {
                // The serial-port settings come from PrinterSettings, not from the terminal's
                // registered printer.
                System.IO.Ports.SerialPort printPort = new System.IO.Ports.SerialPort();
                try
                {
                    // Configure the Port
                    printPort.PortName = PrinterSettings.PortName;
                    printPort.BaudRate = PrinterSettings.BaudRate;
                    printPort.Parity = PrinterSettings.Parity;
                    printPort.DataBits = PrinterSettings.DataBits;
                    printPort.StopBits = PrinterSettings.StopBits;
                    printPort.Handshake = PrinterSettings.Handshake;

                    // Open throws if the port is missing or busy. The catch then wraps that error
                    // with the port message.
                    printPort.Open();
                    printPort.WriteLine("");
                    printPort.WriteLine("");
                    printPort.Write(((char)27).ToString());
                    printPort.Write(((char)109).ToString());
                }
                catch (Exception er)
                {
                    throw new Exception("Erro ao imprimir Slip Consignação na porta." + er.Message);
                }
                finally
                {
                    // Runs whether or not writing failed. It closes the port only when Open
                    // succeeded, so a failed Open does not lead to a second error here.
                    if (printPort.IsOpen)
                        printPort.Close();
                }
            }
        }
        #endregion
    }
}
