/*
 * Prints product labels taken from a REST print plan. Run reads the API URL and printer id
 * settings, posts the printer id to /Etiqueta/GetPendente to get a pending plan and prints its
 * labels. It then reports the outcome for the whole plan to /Etiqueta/SetImpresso: true on
 * success, false if anything in the try block throws. When the first label's Dimensao is 0, labels
 * are expanded by quantity, packed three to a row by BuildEtiquetas and sent as one job through
 * RawPrinterHelperArgox. Otherwise each label is rendered as ZPL by GetEtiquetasImpressao and sent
 * on its own. FixString and fixStringLines fit text into fixed field widths.
 */
using jalriren.biz;
using jalriren.comm;
using jalriren.comm.Rest;
using jalriren.entities;
using jalriren.services.core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalriren.services.core.Controllers {
    public class ImpressaoEtiquetaAPI {

        /// <summary>
        /// Set by Start from the business Config once the context has been started.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// Call before Run when no HTTP session exists, so the business layer has a context and a
        /// connection to work with.
        /// </summary>
        public static void Start(string impressora = "") {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
        }

        /// <summary>
        /// Appends one ZPL row of up to three labels from the first three entries of listslip,
        /// placed across the 800-dot width at ^FT x near 242, 517 and 788. Entries are read, not
        /// removed, and index 0 must exist.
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
            // Missing second or third entries simply leave those columns out of the row.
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
            // Ends the row format once per call, and ^PQ1 prints it a single time.
            stringBuilder.Append(@"^PQ1,0,1,Y^XZ");

            #endregion


        }

        /// <summary>
        /// Makes a hard cut to tamanhoMaximo characters with no ellipsis. Null or empty text comes
        /// back as given, and a non-positive limit gives an empty string. For example, a grade XGG
        /// with limit 2 becomes XG.
        /// </summary>
        public static string FixString(string texto, int tamanhoMaximo) {
            if (string.IsNullOrEmpty(texto)) {
                return texto;
            } else if (tamanhoMaximo <= 0) {
                return string.Empty;
            } else if (texto.Length <= tamanhoMaximo) {
                return texto;
            } else {
                return texto.Substring(0, tamanhoMaximo);
            }
        }

        public static string[] fixStringLines(string texto, int tamanhoMaximoLinha1, int tamanhoMaximoLinha2) {

            if (string.IsNullOrWhiteSpace(texto)) {
                return new string[] { string.Empty, string.Empty };
            }

            texto = texto.Trim();

            if (texto.Length <= tamanhoMaximoLinha1) {
                return new string[] { texto, string.Empty };
            }

            // LastIndexOf searches backward starting at index tamanhoMaximoLinha1, which exists
            // because the text is longer than that, so a space just after the first
            // tamanhoMaximoLinha1 characters still counts. With 24, CAMISA POLO MANGA CURTA
            // MASCULINA has a space at 23, giving CAMISA POLO MANGA CURTA and MASCULINA.
            var posicao_espaco_linha1 = texto.LastIndexOf(' ', tamanhoMaximoLinha1);
            // When no space is found, the text is cut exactly at the limit, even mid-word.
            if (posicao_espaco_linha1 <= 0) {
                posicao_espaco_linha1 = tamanhoMaximoLinha1;
            }

            var linha1 = texto.Substring(0, posicao_espaco_linha1).Trim();
            // The second part starts at the break, so the space falls into it and is removed by
            // Trim.
            var linha2 = texto.Substring(posicao_espaco_linha1).Trim();

            if (linha2.Length <= tamanhoMaximoLinha2) {
                return new string[] { linha1, linha2 };
            }

            var posicao_espaco_linha2 = linha2.LastIndexOf(' ', tamanhoMaximoLinha2);
            if (posicao_espaco_linha2 <= 0) {
                posicao_espaco_linha2 = tamanhoMaximoLinha2;
            }

            linha2 = linha2.Substring(0, posicao_espaco_linha2).Trim();

            return new string[] { linha1, linha2 };


        }

        /// <summary>
        /// Appends one job for a row of up to three labels in the command format sent through
        /// RawPrinterHelperArgox, reading the first three entries of listslip without removing
        /// them. Each label carries the barcode value in two records, a 2-character grade, the name
        /// split over two 24-character lines, and the colour. listslip must not be empty, since
        /// index 0 is read unconditionally.
        /// </summary>
        private static void BuildEtiquetas(int qtPorPagina, List<EtiquetaProduto> listslip, ref StringBuilder stringBuilder, SlipPosicao coordenadasAltura) {

            var registro = listslip[0];

            string linha1 = "", linha2 = "", grade = "";
            // The two name lines go into separate records, and cutting the grade to 2 characters
            // drops the rest, so XGG prints as XG.
            var lines = fixStringLines(registro.NomeProduto, 24, 24);
            linha1 = lines[0];
            linha2 = lines[1];
            grade = FixString(registro.Grade, 2);

            #region registrogeralmodelo1

            // The setup block with its control characters is written only once, before the first
            // label; the second and third labels are appended into the same format.
            stringBuilder.AppendLine(@"
                                        " + (char)2 + @"Q
                                        " + (char)27 + @"Arg" + (char)27 + (char)27 + @"label 231 30
                                        " + (char)27 + (char)27 + @"exit
                                        " + (char)2 + @"m
                                        " + (char)2 + @"KI503
                                        " + (char)2 + @"O0000
                                        " + (char)2 + @"f559
                                        " + (char)2 + @"e
                                        " + (char)2 + @"c0000
                                        " + (char)2 + @"KW1049
                                        " + (char)2 + @"KI71
                                        " + (char)27 + @"KcMTT
                                        " + (char)2 + @"V0
                                        " + (char)2 + @"L
                                        H10
                                        PC
                                        A2
                                        D11
                                        1e1105100460010A" + registro.CodigoBarra + @"
                                        191100301850010" + registro.CodigoBarra + @"
                                        191100401780290" + grade + @"
                                        191100101140010" + linha2 + @"
                                        191100101470010" + linha1 + @" 
                                        191100100130010Cor: " + registro.Cor
                                        );

            #endregion

            #region registrogeralmodelo2
            // Later labels reuse the same record layout with different fixed numeric prefixes.
            // Their name lines and grade are recomputed from the next entry before being appended.
            if (listslip.Count >= 2) {

                var registro2 = listslip[1];
                linha1 = "";
                linha2 = "";
                grade = "";
                lines = fixStringLines(registro2.NomeProduto, 24, 24);
                linha1 = lines[0];
                linha2 = lines[1];
                grade = FixString(registro2.Grade, 2);

                stringBuilder.Append(@"1e1105100460353A" + registro2.CodigoBarra + @"
                                        191100301850353" + registro2.CodigoBarra + @"
                                        191100401780627" + grade + @"
                                        191100101140353" + linha2 + @"
                                        191100101470353" + linha1 + @" 
                                        191100100130353Cor: " + registro2.Cor + @"
                                    ");
            }
            #endregion

            #region registrogeralmodelo3
            if (listslip.Count >= 3) {
                var registro3 = listslip[2];
                linha1 = "";
                linha2 = "";
                grade = "";
                lines = fixStringLines(registro3.NomeProduto, 24, 24);
                linha1 = lines[0];
                linha2 = lines[1];
                grade = FixString(registro3.Grade, 2);


                stringBuilder.Append(@"
                                        1e1105100410688A" + registro3.CodigoBarra + @"
                                        191100301800688" + registro3.CodigoBarra + @"
                                        191100401730970" + grade + @"
                                        191100101090688" + linha2 + @"
                                        191100101420688" + linha1 + @" 
                                        191100100080688Cor: " + registro3.Cor + @"
                                    ");

            }
            // Closes the format once per call, so each call produces one printable row whatever
            // the number of labels in it.
            stringBuilder.Append(@"^01
                                    Q0001
                                    E");

            #endregion


        }
        /// <summary>
        /// Same row-of-three structure and setup block as BuildEtiquetas, with a different set of
        /// fields per label. Each label has colour, barcode, a one-line name cut to 26 characters,
        /// a 3-character grade, and the price as R$ followed by the current culture's N2 format.
        /// </summary>
        private static void BuildEtiquetaPreco(int qtPorPagina, List<EtiquetaProduto> listslip, ref StringBuilder stringBuilder, SlipPosicao coordenadasAltura) {

            var registro = listslip[0];

            string linha1 = "", grade = "";
            linha1 = FixString(registro.NomeProduto, 26);
            grade = FixString(registro.Grade, 3);


            #region registrogeralmodelo1

            stringBuilder.AppendLine(@"
                                        " + (char)2 + @"Q
                                        " + (char)27 + @"Arg" + (char)27 + (char)27 + @"label 231 30
                                        " + (char)27 + (char)27 + @"exit
                                        " + (char)2 + @"m
                                        " + (char)2 + @"KI503
                                        " + (char)2 + @"O0000
                                        " + (char)2 + @"f559
                                        " + (char)2 + @"e
                                        " + (char)2 + @"c0000
                                        " + (char)2 + @"KW1049
                                        " + (char)2 + @"KI71
                                        " + (char)27 + @"KcMTT
                                        " + (char)2 + @"V0
                                        " + (char)2 + @"L
                                        H10
                                        PC
                                        A2
                                        D11
                                        111100001780013Cor:
                                        111100001780064" + registro.Cor + @"
                                        1E1106100080018A" + registro.CodigoBarra + @"
                                        191100001980010" + linha1 + @"
                                        111100001780218Tam:
                                        111100001780272" + grade + @"
                                        191100401140015R$ " + registro.Preco.ToString("N2")
                                        );

            #endregion

            #region registrogeralmodelo2
            // Fields are recomputed for each later entry, and a missing second or third entry
            // leaves that column empty.
            if (listslip.Count >= 2) {

                var registro2 = listslip[1];
                linha1 = "";
                grade = "";
                linha1 = FixString(registro2.NomeProduto, 26);
                grade = FixString(registro2.Grade, 3);

                stringBuilder.Append(@"111100001750399" + registro2.Cor + @"
                                        1E1106100050356A" + registro2.CodigoBarra + @"
                                        191100001960353" + linha1 + @"
                                        111100001750577Tam:
                                        111100001730617" + grade + @"
                                        191100401120356R$ " + registro2.Preco.ToString("N2") + @"
                                        111100001730358Cor:
                                    ");
            }
            #endregion

            #region registrogeralmodelo3
            if (listslip.Count >= 3) {
                var registro3 = listslip[2];
                linha1 = "";
                grade = "";

                linha1 = FixString(registro3.NomeProduto, 26);
                grade = FixString(registro3.Grade, 3);

                stringBuilder.Append(@"
                                      111100001780737" + registro3.Cor + @"
                                      1E1106100030696A" + registro3.CodigoBarra + @"
                                      191100001960699" + linha1 + @"
                                      111100001750907Tam:
                                      111100001750953" + grade + @"
                                      191100401120693R$ " + registro3.Preco.ToString("N2") + @"
                                      111100001780701Cor:
                                    ");

            }
            // Appended once per call, closing the row whatever the number of labels in it.
            stringBuilder.Append(@"^01
                                    Q0001
                                    E");

            #endregion


        }

        public static void Run() {
            var codigoImpressora = Settings.GetAppSetting("Impressora.URLAPI");
            var chaveimpressora = Settings.GetAppSetting("Impressora.impressoraID");
            // Both settings must be non-blank; only the printer id goes into the request,
            // converted with ToGuid.
            if (string.IsNullOrWhiteSpace(codigoImpressora) || string.IsNullOrWhiteSpace(chaveimpressora)) {
                Console.WriteLine("E necessario definir um apelido para a impressora e uma url de api para usar este serviço!");
                return;
            }

            var rest = new CoreEtiqueta<PrintRequest, jalriren.entities.PlanoImpressaoEtiqueta>();
            var requestItem = new PrintRequest() { ImpressoraID = chaveimpressora.ToGuid() };
            // A null plan returns quietly, without a message or a SetImpresso report.
            var plano = rest.Post(requestItem, "/Etiqueta/GetPendente");
            if (null == plano) return;
            var listaBase = plano.Etiquetas;
            // An empty plan also returns before the try block, so no SetImpresso report is sent
            // for it.
            if (listaBase.Count == 0) {
                Console.WriteLine("Não foi registros para impressão.");
                return;
            }

            var stringBuilder = new StringBuilder();
            try {
                // The first label's Dimensao picks the path for the whole plan.
                if (listaBase.FirstOrDefault()?.Dimensao == 0) {
                    var sBld = new StringBuilder();
                    var slipPosicoes = new SlipPosicao();
                    var listaAgrupada = new List<EtiquetaProduto>();
                    // Labels are repeated Quantidade times in name order, then consumed three per
                    // row. For example, 5 copies give one row of 3 and one of 2.
                    foreach (var item in listaBase.OrderBy(obj => obj.NomeProduto)) {
                        for (int i = 0; i < item.Quantidade; i++) {
                            listaAgrupada.Add(item);
                        }
                    }

                    do {
                        BuildEtiquetas(1, listaAgrupada, ref sBld, slipPosicoes);
                        if (listaAgrupada.Count >= 3)
                            listaAgrupada.RemoveRange(0, 3);
                        else if (listaAgrupada.Count >= 2)
                            listaAgrupada.RemoveRange(0, 2);
                        else
                            listaAgrupada.RemoveRange(0, 1);
                    } while (listaAgrupada.Count > 0);

                    // The whole expanded plan goes to the printer in one send.
                    RawPrinterHelperArgox.SendStringToPrinter(Settings.Impressora.Etiquetas, sBld.ToString());
                }
                else {
                    // Each label is sent separately, as ZPL from GetEtiquetasImpressao, through
                    // RawPrinterHelper. A failure stops the loop with a wrapped exception, and
                    // labels sent before it stay printed.
                    foreach (var item in listaBase) {
                        var printString = GetEtiquetasImpressao(item);
                        try {
                            RawPrinterHelper.SendStringToPrinter(Settings.Impressora.Etiquetas, printString);
                        }
                        catch (Exception ep) {
                            throw new Exception("Erro ao imprimir etiqueta na impressora." + ep.Message);
                        }
                    }
                }

                // Reported only after every send succeeded. The report is inside the try block, so
                // if it throws, the catch posts Impresso false instead.
                rest.Post(new PrintRequest() { PlanoImpressaoEtiquetaID = plano.ID, Impresso = true }, "/Etiqueta/SetImpresso");

            }
            catch (Exception ex) {
                // Any failure reports the plan as not printed before rethrowing. plano is non-null
                // here because the null case returned earlier.
                rest.Post(new PrintRequest() { PlanoImpressaoEtiquetaID = plano.ID, Impresso = false }, "/Etiqueta/SetImpresso");
                throw ex;
            }

        }

        /// <summary>
        /// Keeps null or text up to size unchanged, and otherwise cuts to size - 3 characters plus
        /// an ellipsis. With size 22, a longer name keeps its first 19 characters followed by three
        /// dots.
        /// </summary>
        static string FixSizeString(string texto, int size) {
            if (texto == null || texto.Length <= size) {
                return texto;
            }
            return texto.Substring(0, size - 3) + "...";
        }

        /// <summary>
        /// Produces one full ZPL format per copy for a 320 by 320 dot label, with a Code 39 (^B3)
        /// barcode and text fields shortened by FixSizeString. A Quantidade converting to 0 still
        /// yields one copy, so one call can print several identical labels.
        /// </summary>
        public static string GetEtiquetasImpressao(EtiquetaProduto item) {
            var inst = new StringBuilder();
            int countQtde = item.Quantidade.ToInt32(0);
            if (countQtde == 0) countQtde = 1;
            for (int i = 0; i < countQtde; i++) {

                // Each copy carries its own setup commands and ^XZ terminator, so the copies can
                // be sent together in one string.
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
