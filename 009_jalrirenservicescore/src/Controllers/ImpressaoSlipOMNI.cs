/*
 * Prints a receipt slip for each pending online order and marks the order as printed. Start or Run
 * loads the configuration into the static Config, which PrintSlip reads through Config.Migrate.
 * Run fetches the pending orders, sets each order's printer from its terminal, prints it, then
 * marks it. Printing takes two raw sends: PrintSlip builds and sends the slip body with ESC/POS
 * escape sequences, then ImprimirSlipOMNI sends line feeds, a footer line and a cut command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using jalriren.entities;
using Settings = jalriren.biz.Settings;

namespace jalriren.services.core.Controllers
{
    public class ImpressaoSlipOMNI
    {
        /// <summary>
        /// Shared by every method here; PrintSlip reads Config.Migrate directly, so Start or Run
        /// must have loaded it first.
        /// </summary>
        public static entities.Config Config { get; set; }
        public static void Start(string impressora = "")
        {
            // The context is started before the configuration is read into Config.
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
            return;
        }
        public static void Run()
        {
            // Reloads with the true flag when the configuration or its Migrate part is absent,
            // since PrintSlip needs Migrate.
            if (Config == null || Config.Migrate == null)
                Config = jalriren.biz.Config.Get(true);

            // The string built from the terminal print settings is passed to the order query as
            // its filter.
            string terminaisNaoImprimir = Settings.Terminal.Impressao.GetInList();
            List<Pedido> pedidos = jalriren.biz.Pedido.GetPedidosImpressaoOMNI(terminaisNaoImprimir);

            foreach (Pedido pedido in pedidos)
            {
                // The printer is looked up by the order's terminal code and the application name;
                // when no record comes back, the null-conditional leaves Impressora null.
                pedido.TerminalPedido.Impressora = jalriren.biz.Terminal.GetTerminalImpressora(pedido.TerminalPedido.Codigo, Settings.Aplicacao.AplicationName)?.Impressora;
                ImprimirSlipOMNI(pedido);
                // Marking happens only after printing returns, so an exception ends the loop and
                // leaves that order and the rest unmarked.
                jalriren.biz.Pedido.SetImpressoOMNI(pedido.Numero, pedido.Filial.Codigo);
            }
        }
        public static string PrintSlip(Pedido pedido)
        {
            // ESC a n sets alignment (1 centre, 0 left) and ESC ! n sets the print-mode bits; both
            // are sent as text through UTF-8.
            byte[] centered = { 0x1B, (byte)'a', (byte)'1' };
            byte[] left = { 0x1B, (byte)'a', (byte)'0' };
            byte[] normalOn = { 0x1B, (byte)'!', 0 };
            byte[] normalOff = { 0x1B, (byte)'!', 1 };

            // Define nomFantasia e cnpj, e ie.
            Filial filial = biz.Filial.Get(pedido.Filial.Codigo);

            StringBuilder b = new StringBuilder();

            b.Append(Encoding.UTF8.GetString(centered));
            b.Append(Encoding.UTF8.GetString(normalOff));
            if (!String.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
            {
                b.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
            }
            b.Append(filial.NomeCompleto.RemoveDiacritical() + "\n");
            // Padding to 26 and then trimming leaves the trimmed registration value, e.g. "123"
            // stays "123".
            b.Append("CNPJ-" + filial.CNPJ.Trim() + " I.E-" + (filial.InscricaoEstadual.PadLeft(26).Trim()) + "\n");
            b.Append((filial.Endereco.Linha1.RemoveDiacritical().Trim() + "," + filial.Endereco.Bairro.RemoveDiacritical().Trim() + "," + filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + filial.Endereco.Estado.Sigla.Trim()).AdjustString() + "\n");
            b.Append("".PadRight(42, '-') + "\n");

            b.Append("Ticket: " + pedido.Numero + "\n");
            b.Append("Pedido Site: " + pedido.PedidoOMNI + "\n");
            b.Append("".PadRight(42, '-') + "\n");
            b.Append(" Cod.   Descricao " + "".PadLeft(38) + "\n");
            b.Append("Qtde      Un        VlrUnit        VlrTot\n");

            // Only items flagged ItemOMNI are listed.
            foreach (var item in pedido.Itens.Where(a => a.ItemOMNI))
            {

                b.Append("".PadRight(42, '-') + "\n");
                
                b.Append(Encoding.UTF8.GetString(left));
                b.Append(item.Produto.Codigo.RemoveDiacritical()+" "+item.Produto.Nome.RemoveDiacritical()+"\n");
                b.Append(Encoding.UTF8.GetString(centered));

                // Each column width is reduced by the text already on the line. For quantity "2"
                // and unit "UN", the unit is padded to 12 characters and the unit price to 15. The
                // last width subtracts the length of PrecoLiquido as "N2", not the length of the
                // printed total.
                b.Append(
                    item.Quantidade.ToString() +
                    item.Produto.Unidade.PadLeft(13 - (item.Quantidade.ToString().Length)) +
                    (item.PrecoOriginal + item.DescontoUnitario).ToString().PadLeft(
                        18 - (item.Quantidade.ToString().Length) - item.Produto.Unidade.Length) +
                    (((item.PrecoOriginal + item.DescontoUnitario) * item.Quantidade)).ToString().PadLeft
                    (26 - item.Quantidade.ToString().Length - item.Produto.Unidade.Length - item.PrecoLiquido.ToString("N2").Length) +
                    "\n"
                    );
            }
            b.Append("".PadRight(42, '-') + "\n");
            b.Append("Cupom sem validade fiscal.\n");
            b.Append("Obrigado por comprar com a gente!\n");

            b.Append(Encoding.UTF8.GetString(normalOff));
            
            b.Append("CONSUMIDOR\n");
            b.Append("CNPJ/CPF/ID Estrangeiro " + pedido.Cliente.CPF + "\n");
            b.Append(pedido.Cliente.Endereco.Linha1.RemoveDiacritical().Trim() + "," + pedido.Cliente.Endereco.Bairro.RemoveDiacritical().Trim() + "," + pedido.Cliente.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + pedido.Cliente.Endereco.Estado.Sigla.Trim() + "\n");
            
            // The body is sent here as one job and the same text is returned.
            RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, b.ToString());
            string retorno = b.ToString();
            return retorno;
        }
        public static void ImprimirSlipOMNI(Pedido pedido)
        {
            byte[] normalOff = { 0x1B, (byte)'!', 1 };

            try
            {
                // The footer and the ESC m cut command (27, 109) go out as a second job to the
                // same printer after the body.
                string texto = PrintSlip(pedido);

                StringBuilder b = new StringBuilder();
                b.AppendLine("");
                b.AppendLine("");
                b.Append(Encoding.UTF8.GetString(normalOff));
                b.Append("CalvoZa\n");
                b.AppendLine("");
                b.AppendLine("");
                b.AppendLine("");

                b.Append(((char)27).ToString());
                b.Append(((char)109).ToString());

                RawPrinterHelper.SendStringToPrinter(pedido.TerminalPedido.Impressora, b.ToString());
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new exception that keeps only the inner message
                // text.
                throw new Exception("Erro ao imprimir SlipPreTroca na impressora." + ex.Message);
            }
        }
    }
}
