/*
 * Prints queued product labels by turning queue entries into ZPL text and sending it raw to the
 * printer named in Settings.Impressora.Etiquetas. Start sets up the data context and loads the
 * shared Config. Run reloads Config when needed, fetches the queue for the configured terminal,
 * then takes one of two paths based on the first entry's Dimensao. With Dimensao 0, entries are
 * expanded by quantity, packed three to a row by BuildDefaultString, sent as one job and then
 * marked. Otherwise each entry gets its own 320-dot label from GetEtiquetasImpressao and is marked
 * right after its send.
 */
using jalriren.entities;
using System;
using System.Data;
using System.Linq;
using System.Text;
using jalriren.biz;
using System.Collections.Generic;

namespace jalriren.services.core.Controllers {

    public class ImpressaoEtiqueta {

        /// <summary>
        /// Shared across all calls: Start fills it, and Run reloads it when it or its Migrate value
        /// is null.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// Call before Run in a process without an HTTP session, since StartContext builds the
        /// context the business calls rely on.
        /// </summary>
        public static void Start(string impressora = "") {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
        }

        /// <summary>
        /// Appends one ZPL format holding up to three labels side by side, taken from the first
        /// three entries of listslip. The ^FT x positions near 242, 517 and 788 spread them across
        /// the ^PW800 width. It removes nothing, so the caller must drop the entries it consumed,
        /// and listslip must not be empty because index 0 is read unconditionally.
        /// </summary>
        private static void BuildDefaultString(int qtPorPagina, List<EtiquetaProduto> listslip, ref StringBuilder stringBuilder, SlipPosicao coordenadasAltura) {

            var registro = listslip[0];

            #region registrogeralmodelo1
            stringBuilder.AppendLine(@"" + (char)16 + @"CT~~CD,~CC^~CT~
                                    XA~TA000~JSN^LT0^MNW^MTT^PON^PMN^LH0,0^JMA^PR2,2~SD15^JUS^LRN^CI0^XZ
                                    ^XA
                                    ^MMT
                                    ^PW800
                                    ^LL0168
                                    ^LS0
                                    ^BY1,3,56^FT242,51^BCI,,N,N
                                    ^FD>:" + registro.CodigoBarra + @"^FS
                                    ^FT242,11^A0I,14,14^FH\^FD" + string.Empty + @"^FS
                                    ^FT124,14^A0I,24,26^FH\^FD" + registro.Preco.ToString("C") + @"^FS 
                                    ^FT241,150^A0I,14,14^FH\^FD" + FixSizeString(registro.NomeProduto, 25) + @"^FS
                                    ^FT242,112^A0I,14,14^FH\^FDCOR: " + registro.Cor + @"^FS
                                    ^FT241,130^A0I,14,14^FH\^FDREF: " + registro.CodigoProduto + @"^FS
                                    ^FT243,35^A0I,16,16^FH\^FD" + registro.CodigoBarra + @"^FS
                                    ^FT243,19^A0I,14,14^FH\^FDTAM: " + registro.Grade + @"^FS");
            #endregion

            #region registrogeralmodelo2
            // The second and third labels are emitted only when enough entries remain, so a short
            // final row leaves those columns blank.
            if (listslip.Count >= 2) {
                var registro2 = listslip[1];

                stringBuilder.Append(@"^BY1,3,56^FT517,51^BCI,,N,N
                                        ^FD>:" + registro2.CodigoBarra + @"^FS
                                    ^FT517,11^A0I,14,14^FH\^FD" + string.Empty + @"^FS
                                    ^FT406,14^A0I,24,26^FH\^FD" + registro2.Preco.ToString("C") + @"^FS
                                    ^FT516,150^A0I,14,14^FH\^FD" + FixSizeString(registro2.NomeProduto, 25) + @"^FS
                                    ^FT516,112^A0I,14,14^FH\^FDCOR: " + registro2.Cor + @"^FS
                                    ^FT516,130^A0I,14,14^FH\^FDREF: " + registro2.CodigoProduto + @"^FS
                                    ^FT518,35^A0I,16,16^FH\^FD" + registro2.CodigoBarra + @"^FS
                                    ^FT518,19^A0I,14,14^FH\^FDTAM: " + registro2.Grade + @"^FS
                                    ");
            }
            #endregion

            #region registrogeralmodelo3
            if (listslip.Count >= 3) {
                var registro3 = listslip[2];

                stringBuilder.Append(@"
                                    ^BY1,3,56^FT788,51^BCI,,N,N
                                    ^FD>:" + registro3.CodigoBarra + @"^FS
                                    ^FT793,11^A0I,14,14^FH\^" + string.Empty + @"^FS
                                    ^FT682,14^A0I,24,26^FH\^FD" + registro3.Preco.ToString("C") + @"^FS
                                    ^FT792,150^A0I,14,14^FH\^FD" + FixSizeString(registro3.NomeProduto, 25) + @"^FS
                                    ^FT793,112^A0I,14,14^FH\^FDCOR: " + registro3.Cor + @"^FS
                                    ^FT792,130^A0I,14,14^FH\^FDREF: " + registro3.CodigoProduto + @"^FS
                                    ^FT794,35^A0I,16,16^FH\^FD" + registro3.CodigoBarra + @"^FS
                                    ^FT794,19^A0I,14,14^FH\^FDTAM: " + registro3.Grade + @"^FS
                                    ");

            }
            // The closing ^PQ1 and ^XZ are appended once per call, so the up to three labels print
            // together as a single row.
            stringBuilder.Append(@"^PQ1,0,1,Y^XZ");

            #endregion


        }

        public static void Run() {
            // Reloads with Get(true) when Start was not called or the loaded Config lacks Migrate.
            if (null == Config || null == Config.Migrate) Config = jalriren.biz.Config.Get(true);
            // Single quotes are stripped from the configured terminal list before it is used as
            // the queue filter; an empty result stops the run with a console message.
            var impressora = Settings.Terminal.Impressao.GetInList()?.Replace("'", string.Empty);
            if (string.IsNullOrEmpty(impressora)) {
                Console.WriteLine("Não foi encontrado nenhum terminal configurado para impressão de etiquetas.");
                return;
            }

            var listaBase = jalriren.biz.FilaImpressaoEtiquetaProduto.GetAllEtiquetas(impressora);
            if (listaBase.Count == 0) {
                Console.WriteLine("Não foi registros para impressão.");
                return;
            }

            var stringBuilder = new StringBuilder();

            // The whole batch follows the first entry's Dimensao; the other entries are not
            // checked.
            if (listaBase.FirstOrDefault()?.Dimensao == 0) {
                var sBld = new StringBuilder();
                var slipPosicoes = new SlipPosicao();
                var listaAgrupada = new List<EtiquetaProduto>();
                // Each entry is repeated Quantidade times, in name order, so copies of one product
                // sit next to each other; a Quantidade of 0 adds nothing.
                foreach (var item in listaBase.OrderBy(obj => obj.NomeProduto)) {
                    for (int i = 0; i < item.Quantidade; i++) {
                        listaAgrupada.Add(item);
                    }
                }

                // Consumes the expanded list three at a time, matching what BuildDefaultString
                // reads. For example, 7 copies give rows of 3, 3 and 1, and the last row prints
                // only its first column.
                do {
                    BuildDefaultString(1, listaAgrupada, ref sBld, slipPosicoes);
                    if (listaAgrupada.Count >= 3)
                        listaAgrupada.RemoveRange(0, 3);
                    else if (listaAgrupada.Count >= 2)
                        listaAgrupada.RemoveRange(0, 2);
                    else
                        listaAgrupada.RemoveRange(0, 1);
                } while (listaAgrupada.Count > 0);

                // Envia strings para impressora
                RawPrinterHelper.SendStringToPrinter(Settings.Impressora.Etiquetas, sBld.ToString());

                // Marking happens only after the single send returns, so a failed send leaves
                // every entry queued. Each original entry is marked once, not once per copy.
                listaBase.ForEach(obj => jalriren.biz.FilaImpressaoEtiquetaProduto.UpdateEtiqueta(obj));
            }
            else {
                // For a non-zero Dimensao there is one send per entry, and each entry is marked
                // right after its own send. A failure partway through leaves earlier entries
                // marked and the rest queued.
                foreach (var item in listaBase) {
                    var printString = GetEtiquetasImpressao(item);
                    try {
                        RawPrinterHelper.SendStringToPrinter(Settings.Impressora.Etiquetas, printString);
                    }
                    catch (Exception ep) {
                        // The printer error is rethrown as a new exception carrying the fixed text
                        // followed by the original message.
                        throw new Exception("Erro ao imprimir etiqueta na impressora." + ep.Message);
                    }
                    jalriren.biz.FilaImpressaoEtiquetaProduto.UpdateEtiqueta(item);
                }
            }

        }

        /// <summary>
        /// Returns null, or text no longer than size, unchanged. Longer text is cut to size - 3
        /// characters plus an ellipsis, so the result is exactly size long: with size 8, ABCDEFGHIJ
        /// becomes ABCDE...
        /// </summary>
        static string FixSizeString(string texto, int size) {
            if (texto == null || texto.Length <= size) {
                return texto;
            }
            return texto.Substring(0, size - 3) + "...";
        }

        /// <summary>
        /// Builds one complete ZPL format per copy for a 320 by 320 dot label, with name, fabric,
        /// price, size, colour, code and a Code 39 (^B3) barcode. A Quantidade that converts to 0
        /// still yields one copy. Each copy repeats the full setup and ends with its own ^XZ, and
        /// the price uses the current culture's F format.
        /// </summary>
        public static string GetEtiquetasImpressao(EtiquetaProduto item) {
            var inst = new StringBuilder();
            int countQtde = item.Quantidade.ToInt32(0);
            if (countQtde == 0) countQtde = 1;
            for (int i = 0; i < countQtde; i++) {

                inst.AppendLine(@"" + (char)16 + (char)16 + @"CT~~CD,~CC^~CT~
                ^XA~TA000~JSN^LT0^MNW^MTT^PON^PMN^LH0,0^JMA^PR2,2~SD15^JUS^LRN^CI0^XZ
                ^XA
                ^MMT
                ^PW320
                ^LL0320
                ^LS0
                ^FT289,164^A0I,19,22^FH\^FD" + FixSizeString(item.NomeProduto, 22) + @"^FS
                ^FT289,42^A0I,18,22^FH\^FD" + FixSizeString(item.CodigoBarra, 24) + @"^FS
                ^FT290,193^A0I,15,19^FH\^FDTecido : " + FixSizeString(item.TipoTecido, 22) + @"^FS
                ^FT289,217^A0I,15,19^FH\^FDPre\87o :  " + item.Preco.ToString("F") + @"^FS
                ^FT291,241^A0I,16,19^FH\^FDTamanho : " + FixSizeString(item.Grade, 22) + @"^FS
                ^FT290,266^A0I,16,19^FH\^FDCor : " + FixSizeString(item.Cor, 22) + @"^FS
                ^FT240,293^A0I,25,24^FH\^FDCodigo " + FixSizeString(item.CodigoProduto, 22) + @"^FS
                ^BY1,2,68^FT295,71^B3I,N,,N,N
                ^FD" + FixSizeString(item.CodigoBarra, 20) + @"^FS
                ^PQ1,0,1,Y^XZ");
            }
            return inst.ToString();
        }
    }
}
