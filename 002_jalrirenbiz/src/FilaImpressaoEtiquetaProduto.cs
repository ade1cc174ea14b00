/*
 * Product-label queue calls go to an implementation created by Interface on each call, while
 * GenerateBatch builds printer text locally. It sorts labels by product name and repeats each one
 * Quantidade times. It then consumes that list three entries at a time, and each pass emits one
 * ZPL format with up to three labels side by side, at x positions near 242, 517 and 793. The
 * result is a run of such formats followed by a closing ^PQ3 and ^XZ.
 */
using jalriren.entities;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalriren.biz
{
    public class FilaImpressaoEtiquetaProduto
    {
        public static void Imprimir(List<entities.FilaImpressaoEtiquetaProduto> lista)
        {
            data.IFilaImpressaoEtiquetaProduto dt = Interface.CreateFilaImpressaoEtiquetaProduto();
            dt.Imprimir(lista);
        }

        public static void ImprimirPadrao(List<EtiquetaProduto> lista)
        {
            data.IFilaImpressaoEtiquetaProduto dt = Interface.CreateFilaImpressaoEtiquetaProduto();
            dt.ImprimirPadrao(lista);
        }

        public static List<EtiquetaProduto> GetAllEtiquetas(string terminal)
        {
            data.IFilaImpressaoEtiquetaProduto dt = Interface.CreateFilaImpressaoEtiquetaProduto();
            return dt.GetAllEtiquetas(terminal);
        }

        public static void UpdateEtiqueta(entities.EtiquetaProduto item)
        {
            data.IFilaImpressaoEtiquetaProduto dt = Interface.CreateFilaImpressaoEtiquetaProduto();
            dt.UpdateEtiqueta(item);
        }

        /// <summary>
        /// Example: A with Quantidade 2 and B with Quantidade 1 expand to [A, A, B], giving one
        /// pass with three labels; four entries would give passes of 3 and 1. An empty list, or all
        /// quantities zero, makes the first pass throw because the loop builds before it checks the
        /// count.
        /// </summary>
        public static string GenerateBatch(List<entities.EtiquetaProduto> lista)
        {
            StringBuilder stringBuilder = new StringBuilder();
            SlipPosicao coordenadasAltura = new SlipPosicao();

            var listSlip = new List<entities.EtiquetaProduto>();
            // Sorting by name places copies of the same product next to each other on a strip. A
            // zero or negative Quantidade adds no entries.
            foreach (var listItem in lista.OrderBy(obj => obj.NomeProduto))
            {
                for (int i = 0; i < listItem.Quantidade; i++)
                {
                    listSlip.Add(listItem);
                }
            }

            do
            {
                BuildDefaultString(1, listSlip, ref stringBuilder, coordenadasAltura);

                // Removes exactly as many entries as BuildDefaultString printed, min(count, 3), so
                // the next pass starts at the next unprinted label.
                if (listSlip.Count >= 3)
                    listSlip.RemoveRange(0, 3);
                else if (listSlip.Count >= 2)
                    listSlip.RemoveRange(0, 2);
                else
                    listSlip.RemoveRange(0, 1);

            } while (listSlip.Count > 0);

            // Appended once after all formats, with ^PQ3 as its print quantity.
            stringBuilder.Append("^PQ3,0,1,Y" + "^XZ");

            return stringBuilder.ToString(); ;
        }

        /// <summary>
        /// Truncates to size - 3 characters plus "...", so the result is exactly size long: a
        /// 30-character name with size 25 becomes 22 characters + "...". Null and short strings are
        /// returned unchanged.
        /// </summary>
        private static string FixSizeString(string texto, int size)
        {
            if (texto == null || texto.Length <= size)
                return texto;

            return texto.Substring(0, size - 3) + "...";
        }

        /// <summary>
        /// Appends one format for the first one to three entries of listslip without removing them;
        /// the caller advances the list. The first block also carries the printer setup commands
        /// and opens the format with ^XA.
        /// </summary>
        private static void BuildDefaultString(int qtPorPagina, List<entities.EtiquetaProduto> listslip, ref StringBuilder stringBuilder, SlipPosicao coordenadasAltura)
        {
            var etiqueta1 = listslip[0];
            // Preco.ToString("C") follows the current thread culture, so the currency symbol and
            // separators printed depend on that culture. Names are capped at 25 characters by
            // FixSizeString.
            stringBuilder.AppendLine("\u0010" + @"CT~~CD,~CC^~CT~
                                    XA~TA000~JSN^LT0^MNW^MTT^PON^PMN^LH0,0^JMA^PR2,2~SD15^JUS^LRN^CI0^XZ
                                    ^XA
                                    ^MMT
                                    ^PW800
                                    ^LL0168
                                    ^LS0
                                    ^BY1,3,56^FT242,51^BCI,,N,N
                                    ^FD>:" + etiqueta1.CodigoBarra + @"^FS
                                    ^FT242,11^A0I,14,14^FH\^FD" + string.Empty + @"^FS
                                    ^FT124,17^A0I,24,26^FH\^FD" + (etiqueta1.Preco.ToString("C")) + @"^FS 
                                    ^FT241,150^A0I,14,14^FH\^FD" + (FixSizeString(etiqueta1.NomeProduto, 25)) + @"^FS
                                    ^FT242,112^A0I,14,14^FH\^FDCOR: " + etiqueta1.Cor + @"^FS
                                    ^FT241,130^A0I,14,14^FH\^FDREF: " + etiqueta1.CodigoProduto + @"^FS
                                    ^FT243,39^A0I,12,12^FH\^FD" + etiqueta1.CodigoBarra + @"^FS
                                    ^FT243,19^A0I,14,14^FH\^FDTAM: " + etiqueta1.Grade + "^FS");

            // The second label is drawn only when a second entry exists, so an odd last pass
            // leaves the remaining positions blank.
            if (listslip.Count >= 2)
            {
                var etiqueta2 = listslip[1];

                stringBuilder.Append(@"^BY1,3,56^FT517,51^BCI,,N,N
                                        ^FD>:" + etiqueta2.CodigoBarra + @"^FS
                                    ^FT517,11^A0I,14,14^FH\^FD" + string.Empty + @"^FS
                                    ^FT419,17^A0I,24,26^FH\^FD" + (etiqueta2.Preco.ToString("C")) + @"^FS
                                    ^FT516,150^A0I,14,14^FH\^FD" + (FixSizeString(etiqueta2.NomeProduto, 25)) + @"^FS
                                    ^FT516,112^A0I,14,14^FH\^FDCOR: " + etiqueta2.Cor + @"^FS
                                    ^FT516,130^A0I,14,14^FH\^FDREF: " + etiqueta2.CodigoProduto + @"^FS
                                    ^FT518,39^A0I,12,12^FH\^FD" + etiqueta2.CodigoBarra + @"^FS
                                    ^FT518,19^A0I,14,14^FH\^FDTAM: " + etiqueta2.Grade + @"^FS
                                    ");
            }

            // The third label uses the right-hand column, around x = 793.
            if (listslip.Count >= 3)
            {
                var etiqueta3 = listslip[2];

                stringBuilder.Append(@"
                                    ^BY1,3,56^FT788,51^BCI,,N,N
                                    ^FD>:" + etiqueta3.CodigoBarra + @"^FS
                                    ^FT793,11^A0I,14,14^FH\^" + string.Empty + @"^FS
                                    ^FT695,17^A0I,24,26^FH\^FD" + (etiqueta3.Preco.ToString("C")) + @"^FS
                                    ^FT792,150^A0I,14,14^FH\^FD" + (FixSizeString(etiqueta3.NomeProduto, 25)) + @"^FS
                                    ^FT793,112^A0I,14,14^FH\^FDCOR: " + etiqueta3.Cor + @"^FS
                                    ^FT792,130^A0I,14,14^FH\^FDREF: " + etiqueta3.CodigoProduto + @"^FS
                                    ^FT794,39^A0I,12,12^FH\^FD" + etiqueta3.CodigoBarra + @"^FS
                                    ^FT794,19^A0I,14,14^FH\^FDTAM: " + etiqueta3.Grade + @"^FS
                                    ");
            }

            // Each format prints once (^PQ1) and closes with ^XZ, so every pass yields one
            // physical strip.
            stringBuilder.Append("^PQ1,0,1,Y" + "^XZ");
        }
    }
}
