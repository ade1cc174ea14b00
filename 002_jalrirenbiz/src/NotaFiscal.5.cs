/*
 * Loads invoices for printing and fills each one with its items, per-item tax amounts, tax lists
 * and payments. It also passes status, cancellation, device and file updates straight to the
 * data-layer object from Interface.CreateNotaFiscal, and each method creates its own instance. The
 * print loaders always fill in the same order: items first, then each item's three-level taxes and
 * tax list, then payments. When an invoice carries an IDCFSAT, they use SAT-specific queries.
 * Access keys are checked against a modulo-11 digit and then split into named fields; exports
 * build CSV or Excel from contingency-export rows, and the XML export writes files into a working
 * folder, zips it and deletes it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using jalriren.data;
using jalriren.entities;
using jalriren.libvloja;
using Ionic.Zip;

namespace jalriren.biz
{
    public partial class NotaFiscal
    {
        #region Methods
        #region GetNotaPendente
        /// <summary>
        /// Returns pending invoices for one fiscal model number and terminal. Every invoice must
        /// have a Filial, because its Codigo is read without a null check. A missing Serie passes
        /// null as the series code.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaPendente(string numeroModeloFiscal, string terminal)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            List<jalriren.entities.NotaFiscal> notaFiscal = data.GetNotaPendente(numeroModeloFiscal, terminal);

            foreach (jalriren.entities.NotaFiscal nota in notaFiscal)
            {
                // Items must be loaded before the inner loop, which walks this list to attach
                // taxes.
                nota.Itens = GetItens(nota.Numero, nota.Serie?.Codigo, nota.IDCFSAT);

                foreach (jalriren.entities.ItemNotaFiscal item in nota.Itens)
                {
                    // The item is passed along with its number, and only the municipal, state and
                    // federal amounts from the returned object are copied onto it.
                    var imp = data.GetImpostosTresNiveis(nota.Numero, nota.Serie?.Codigo, nota.Filial.Codigo, item.Item, item);

                    item.ImpostoMunicipal = imp.ImpostoMunicipal;
                    item.ImpostoEstadual = imp.ImpostoEstadual;
                    item.ImpostoFederal = imp.ImpostoFederal;

                    // Null is passed as the last argument, so the tax list is looked up by invoice
                    // number, series, item and subitem alone.
                    item.Impostos = 
                        GetImpostos(nota.Numero, nota.Serie?.Codigo, item.Item, item.Subitem, null);
                }

                // Payments are loaded after all items, again with null as the last argument.
                nota.Pagamentos = GetPagamentos(nota.Numero, nota.Serie?.Codigo, null);
            }

            return notaFiscal;
        }
        #endregion

        #region GetNotaAutorizadaImprimir
        /// <summary>
        /// Runs the single-model overload for each fiscal model number and concatenates the results
        /// in array order. An empty array gives an empty list, and a null array throws when the
        /// foreach starts.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaAutorizadaImprimir(string[] numerosModeloFiscal, string terminal)
        {
            var notas = new List<jalriren.entities.NotaFiscal>();
        
            foreach (var num in numerosModeloFiscal)
                notas.AddRange(GetNotaAutorizadaImprimir(num, terminal));

            return notas;
        }


        /// <summary>
        /// Loads authorized invoices for one fiscal model and terminal. Invoices with an IDCFSAT
        /// take SAT-keyed tax and payment queries, and Config.IsNativo then picks how the tax list
        /// and payments are looked up.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaAutorizadaImprimir(string numeroModeloFiscal, string terminal)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            List<jalriren.entities.NotaFiscal> notaFiscal = data.GetNotaAutorizadaImprimir(numeroModeloFiscal, terminal);

            foreach (jalriren.entities.NotaFiscal nota in notaFiscal)
            {
                nota.Itens = GetItens(nota.Numero, nota.Serie?.Codigo, nota.IDCFSAT);

                foreach (jalriren.entities.ItemNotaFiscal item in nota.Itens)
                {
                    // An invoice without an IDCFSAT is filled exactly like a pending invoice.
                    if (string.IsNullOrWhiteSpace(nota.IDCFSAT))
                    {
                        var imp = data.GetImpostosTresNiveis(nota.Numero, nota.Serie?.Codigo, nota.Filial.Codigo, item.Item, item);
                        item.ImpostoMunicipal = imp.ImpostoMunicipal;
                        item.ImpostoEstadual = imp.ImpostoEstadual;
                        item.ImpostoFederal = imp.ImpostoFederal;
                        item.Impostos = GetImpostos(nota.Numero, nota.Serie?.Codigo, item.Item, item.Subitem, null);
                    }
                    else
                    {
                        // The invoice number is copied onto the item before the SAT tax query,
                        // because that query receives the IDCFSAT rather than the invoice number.
                        item.Numero = nota.Numero;
                        var imp = data.GetImpostosTresNiveisSAT(nota.IDCFSAT, nota.Serie?.Codigo, nota.Filial.Codigo, item.Item, item);
                        item.ImpostoMunicipal = imp.ImpostoMunicipal;
                        item.ImpostoEstadual = imp.ImpostoEstadual;
                        item.ImpostoFederal = imp.ImpostoFederal;
                    
                        // Outside native mode the tax list is keyed by the first argument and the
                        // series' fiscal model number; in this branch IDCFSAT is non-blank, so
                        // that first argument is the IDCFSAT. In native mode the list is keyed by
                        // invoice number and series code, and IDCFSAT is passed as the last
                        // argument.
                        if(!Config.IsNativo)
                            item.Impostos = GetImpostos(string.IsNullOrWhiteSpace(nota.IDCFSAT) ? nota.Numero : nota.IDCFSAT, nota.Serie?.Especie.NumeroModeloFiscal, item.Item, item.Subitem, null);
                        else
                            item.Impostos = GetImpostos(nota.Numero, nota.Serie?.Codigo, item.Item, item.Subitem, nota.IDCFSAT);
                    }
                }

                // Non-SAT invoices and all invoices in native mode use the regular payment query,
                // which receives IDCFSAT even when it is blank. Only SAT invoices outside native
                // mode use the SAT payment query keyed by IDCFSAT alone.
                if (string.IsNullOrWhiteSpace(nota.IDCFSAT) || Config.IsNativo)
                    nota.Pagamentos = GetPagamentos(nota.Numero, nota.Serie?.Codigo, nota.IDCFSAT);
                else
                    nota.Pagamentos = GetPagamentosSAT(nota.IDCFSAT);
            }

            return notaFiscal;
        }
        
        #endregion

        #region GetNotaCanceladaImprimir
        /// <summary>
        /// Same fan-out as the authorized overload: each model number is queried in turn and the
        /// results are concatenated.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaCanceladaImprimir(string[] numerosModeloFiscal, string terminal)
        {
            var notas = new List<jalriren.entities.NotaFiscal>();

            foreach (var num in numerosModeloFiscal)
                notas.AddRange(GetNotaCanceladaImprimir(num, terminal));

            return notas;
        }

        /// <summary>
        /// Cancelled invoices are filled like pending ones. Every invoice, SAT or not, gets the
        /// non-SAT tax and payment queries keyed by number and series, with null as the last
        /// argument.
        /// </summary>
        public static List<jalriren.entities.NotaFiscal> GetNotaCanceladaImprimir(string numeroModeloFiscal, string terminal)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            List<jalriren.entities.NotaFiscal> notaFiscal = data.GetNotaCanceladaImprimir(numeroModeloFiscal, terminal);

            foreach (jalriren.entities.NotaFiscal nota in notaFiscal)
            {
                nota.Itens = GetItens(nota.Numero, nota.Serie?.Codigo,nota.IDCFSAT);

                foreach (jalriren.entities.ItemNotaFiscal item in nota.Itens)
                {
                    var imp = data.GetImpostosTresNiveis(nota.Numero, nota.Serie?.Codigo, nota.Filial.Codigo,
                        item.Item, item);
                    item.ImpostoMunicipal = imp.ImpostoMunicipal;
                    item.ImpostoEstadual = imp.ImpostoEstadual;
                    item.ImpostoFederal = imp.ImpostoFederal;
                    item.Impostos = GetImpostos(nota.Numero, nota.Serie?.Codigo, item.Item, item.Subitem, null);
                }

                nota.Pagamentos = GetPagamentos(nota.Numero, nota.Serie?.Codigo, null);
            }

            return notaFiscal;
        }
        #endregion

        #region GetChaveCancelamento
        /// <summary>
        /// Returns the data layer's cancellation key for the given IDCFSAT unchanged.
        /// </summary>
        public static string GetChaveCancelamento(string IDCFSAT)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            return data.GetChaveCancelamento(IDCFSAT);
        }
        #endregion

        #region SetStatusNFe
        /// <summary>
        /// Forwards the status together with the XML and reason text for the invoice identified by
        /// number and series.
        /// </summary>
        public static void SetStatusNFe(string nf_numero, string serie_nf, jalriren.entities.StatusNFE status, string xml, string motivo)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusNFe(nf_numero, serie_nf, status, xml, motivo);
        }

        /// <summary>
        /// Also carries the protocol, and calls the data layer's separate inutilization update
        /// rather than SetStatusNFe.
        /// </summary>
        public static void SetStatusNFeInutilizador(string nf_numero, string serie_nf, jalriren.entities.StatusNFE status, string xml, string motivo, string protocolo)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusNFeSaidaInutilizacao(nf_numero, serie_nf, status, xml, motivo, protocolo);
        }
        
        #endregion

        #region SetStatusCFE
        /// <summary>
        /// Only the invoice number is passed; no status value is supplied by this overload.
        /// </summary>
        public static void SetStatusCFE(string nf_numero)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusCFE(nf_numero);
        }
        #endregion

        #region UpdateStatusSEFAZ
        /// <summary>
        /// This overload stores the signed XML string. The next one takes an optional authorization
        /// date in that position, and both default notaimpressa to 1.
        /// </summary>
        public static void UpdateStatusSEFAZ(string numero, string serie, jalriren.entities.TipoEmissaoNFENotaFiscal tipoEmissao, jalriren.entities.StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, string xmlAssinado, int notaimpressa = 1)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusNFe(numero, serie, tipoEmissao, status, chaveNFE, protocoloAutorizacaoNFE, notas, urlnota, xmlAssinado, notaimpressa);
        }

        /// <summary>
        /// An omitted authorization date is passed to the data layer as null.
        /// </summary>
        public static void UpdateStatusSEFAZ(string numero, string serie, jalriren.entities.TipoEmissaoNFENotaFiscal tipoEmissao, jalriren.entities.StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, DateTime? dataAutorizacao = null, int notaimpressa = 1)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusNFe(numero, serie, tipoEmissao, status, chaveNFE, protocoloAutorizacaoNFE, notas, urlnota, dataAutorizacao, notaimpressa);
        }
        #endregion

        #region SetStatusNFe
        /// <summary>
        /// Status-only overload: no XML or reason text is sent.
        /// </summary>
        public static void SetStatusNFe(string nf_numero, string serie_nf, jalriren.entities.StatusNFE status)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusNFe(nf_numero, serie_nf, status);
        }
        #endregion

        #region SetStatusNFe
        /// <summary>
        /// Identifies the CF-e by its IDCFSAT, unlike the number-only SetStatusCFE overload above.
        /// </summary>
        public static void SetStatusCFE(string idcfSAT, jalriren.entities.StatusNFE status)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.SetStatusCFe(idcfSAT, status);
        }
        #endregion

        #region UpdateEnviadoCfe
        /// <summary>
        /// Marks the CF-e for this number, series and branch as sent; the cancellation variant
        /// below does the same for the cancellation.
        /// </summary>
        public static void UpdateEnviadoCfe(string numero, string serie, string codigofilial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateEnviadoCfe(numero, serie, codigofilial);
        }

        public static void UpdateCancelamentoEnviadoCfe(string numero, string serie, string codigofilial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateCancelamentoEnviadoCfe(numero, serie, codigofilial);
        }
        #endregion

        #region Cancel
        /// <summary>
        /// The console line is written before the data call, so it appears even when the
        /// cancellation fails.
        /// </summary>
        public static void Cancel(string numero, string serie, string xml, string chave, string cfnumero, string protocoloCancelamento)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            Console.WriteLine("Biz Cancelando ticket");
            data.Cancel(numero, serie, xml, chave, cfnumero, protocoloCancelamento);
        }

        public static jalriren.entities.NotaFiscal SetErro(jalriren.entities.NotaFiscal nota)
        {
            return null;
        }
        #endregion

        #region ForceCancel
        /// <summary>
        /// Uses the same data call as Cancel but with empty strings for XML, key, CF number and
        /// protocol, so only number and series identify the invoice.
        /// </summary>
        public static void ForceCancel(string numero, string serie)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.Cancel(numero, serie, "", "", "", "");
        }
        #endregion

        #region GetInfoChaveNFe
        /// <summary>
        /// Validates a 44-character access key and splits it into its fields. The wrong length or a
        /// mismatched check digit throws BusinessException, and a null key throws at the length
        /// check.
        /// </summary>
        public static Dictionary<string, string> GetInfoChaveNFe(string chave)
        {
            if (chave.Length != 44)
                throw new BusinessException("Tamanho da chave não contém 44 caracteres.");

            // The 44th character is the supplied check digit, and the first 43 are the digits it
            // is recomputed from.
            var digitoVerificadorOriginal = chave.Substring(43, 1);
            chave = chave.Substring(0, 43);

            var algarismoMultiplicado = 0;
            var validador = -1;
            var digitoVerificador = "";

            var multiplicador = 2;
            // Weights run 2, 3, ..., 9 from the rightmost of the 43 digits and then restart at 2.
            // For a key whose first 43 digits end in 135, those three contribute 5×2 + 3×3 + 1×4 =
            // 23. A non-digit makes Convert.ToInt32 throw FormatException rather than
            // BusinessException.
            for (int i = chave.Length - 1; i != -1; i--)
            {
                var atual = Convert.ToInt32(chave[i].ToString());
                algarismoMultiplicado += (atual*multiplicador);

                if (multiplicador < 9)
                    multiplicador++;
                else
                    multiplicador = 2;
            }

            // Example: a weighted sum of 25 gives 25 % 11 = 3.
            validador = algarismoMultiplicado%11;
            
            // A remainder of 0 or 1 gives check digit 0, and any other remainder r gives 11 − r. A
            // remainder of 3 gives 8, and a sum of 23 (remainder 1) gives 0.
            if (validador == 0 || validador == 1)
                digitoVerificador = "0";
            else
                digitoVerificador = (11 - validador).ToString();

            if (digitoVerificadorOriginal != digitoVerificador)
                throw new BusinessException("Chave NFE inválida.");

            // Re-appending the verified digit makes the returned key equal the input. The offsets
            // below then cover all 44 characters: 2 + 4 + 14 + 2 + 3 + 9 + 9 + 1 = 44.
            chave += digitoVerificador;
            var result = new Dictionary<string, string>()
            {
                {"Chave",  chave},
                {"CodigoIBGE", chave.Substring(0, 2)},
                {"AnoMes", chave.Substring(2, 4)},
                {"CNPJ", chave.Substring(6, 14)},
                {"ModeloFiscal", chave.Substring(20, 2)},
                {"Serie", chave.Substring(22, 3)},
                {"Numero", chave.Substring(25, 9)},
                {"ReservadoFisco", chave.Substring(34, 9)},
                {"DigitoVerificador", chave.Substring(43, 1)}
            };

            return result;
        }
        #endregion
        #region UpdateArquivosNotaSAT
        /// <summary>
        /// Passes the whole invoice entity and branch code to the data layer's SAT file update;
        /// UpdateArquivosNota and UpdateChaveNota below do the same for their data calls.
        /// </summary>
        public static void UpdateArquivosNotaSAT(jalriren.entities.NotaFiscal notaFiscal, string filial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateArquivosNotaSAT(notaFiscal, filial);
        }
        #endregion

        #region UpdateArquivosNota
        public static void UpdateArquivosNota(jalriren.entities.NotaFiscal notaFiscal, string filial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateArquivosNota(notaFiscal, filial);
        }
        #endregion

        public static void UpdateChaveNota(jalriren.entities.NotaFiscal notaFiscal, string filial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateChaveNota(notaFiscal, filial);
        }
        #region UpdateNFESAT
        /// <summary>
        /// Returns the data layer's string unchanged. notaImpressa defaults to false here, while
        /// UpdateStatusSEFAZ defaults its printed flag to 1.
        /// </summary>
        public static string UpdateNFESAT(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroeEquipSAT, bool notaImpressa = false)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            return data.UpdateNFESAT(codigofilial, nf_numero, serie_nf, nfnumeroSAT, xmlcfe, numeroeEquipSAT, notaImpressa);
        }
        #endregion
        #region UpdateCFESAT
        /// <summary>
        /// Writes the CF-e result fields, status, XML and URL for the given id and device in a
        /// single data call.
        /// </summary>
        public static void UpdateCFESAT(string id, string idequipamento, string cfnumero, string obs, string chave, string protocolo, jalriren.entities.StatusNFE status, string xml, string url)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateCFESAT(id, idequipamento, cfnumero, obs, chave, protocolo, status, xml, url);
        }
        #endregion

        #region CreateNotaFiscalContingencia
        /// <summary>
        /// Returns the data layer's string for the contingency invoice it creates from the CF-e
        /// XML.
        /// </summary>
        public static string CreateNotaFiscalContingencia(string codigofilial, string nf_numero, string serie_nf, string xmlcfe, string numeroEquipSAT)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            return data.CreateNotaFiscalContingencia(codigofilial, nf_numero, serie_nf, xmlcfe, numeroEquipSAT);
        }
        #endregion

        #region UpdateLojaNotaFiscalSat
        public static void UpdateLojaNotaFiscalSat(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            data.UpdateLojaNotaFiscalSat(codigofilial, nf_numero, serie_nf, nfnumeroSAT, xmlcfe, numeroEquipSAT);
        }
        #endregion

        #region ConvertNotaFiscalEmissaoNFCe

        /// <summary>
        /// Both overloads return the Guid produced by the data layer. This one identifies the
        /// invoice by branch, number and series, and the next by its Guid.
        /// </summary>
        public static Guid ConvertNotaFiscalEmissaoNFCe(string codigofilial, string nf_numero, string serie_nf, string serieNova)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            var response = data.ConvertNotaFiscalEmissaoNFCe(codigofilial, nf_numero, serie_nf, serieNova);

            return response;

        }

        public static Guid ConvertNotaFiscalEmissaoNFCe(Guid notaFiscalID, string serieNova)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            var response = data.ConvertNotaFiscalEmissaoNFCe(notaFiscalID, serieNova);

            return response;

        }
        #endregion
        /// <summary>
        /// Unlike the print loaders, this lookup reads Serie without a null check and does not load
        /// the three-level tax amounts. A null lookup result is returned as is.
        /// </summary>
        public static jalriren.entities.NotaFiscal GetByChafeNFE(string chaveNFE)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            var nota = data.GetByChaveNFE(chaveNFE);
            
            if (nota != null)
            {
                nota.Itens = GetItens(nota.Numero, nota.Serie.Codigo, nota.IDCFSAT);

                foreach (jalriren.entities.ItemNotaFiscal item in nota.Itens)
                    item.Impostos =
                        GetImpostos(nota.Numero, nota.Serie.Codigo, item.Item, item.Subitem, null);

                nota.Pagamentos = GetPagamentos(nota.Numero, nota.Serie.Codigo, null);
            }

            return nota;
        }

        #region CreateCsvFile
        /// <summary>
        /// Text is appended rather than overwritten, so an exportacao.csv already in the folder
        /// keeps its rows ahead of the new header, and the returned bytes are the whole file. This
        /// method leaves the folder in place.
        /// </summary>
        public static byte[] CreateCsvFile(string path, DateTime? inicio, DateTime? fim)
        {
            Directory.CreateDirectory(path);

            var lista = GetAllNotaExportacaoContingencia(inicio, fim, 0, 0);

            var content = ToCsv(";", lista);
            File.AppendAllText(path + "/exportacao.csv", content);

            return File.ReadAllBytes(path + "/exportacao.csv");
        }

        /// <summary>
        /// The header is the NotaFiscalExportacao property names except Impostos, joined with the
        /// separator. The eight tax column names are then added with a literal semicolon, whatever
        /// separator is passed.
        /// </summary>
        public static string ToCsv(string separator, List<jalriren.entities.NotaFiscalExportacao> objectlist)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            Type t = typeof(jalriren.entities.NotaFiscalExportacao);
            var fields = t.GetProperties();


            string header = string.Join(separator, fields.Where(f => f.Name != "Impostos").Select(f=> f.Name).ToArray());
            header += ";IcmsAliquota;Icms;IpiAliquota;Ipi;PisAliquota;Pis;CofinsAliquota;Cofins";

            var stringbuilder = new StringBuilder();


            stringbuilder.AppendLine(header);

            // Each row queries the data layer for its taxes by number and series, so one query
            // runs per exported invoice, and the result replaces the row's Impostos.
            foreach (var o in objectlist)
            {
                var line = ToCsvFields(separator, fields, o);
                o.Impostos = data.GetImpostos(o.Numero, o.Serie);
                line += ToCsvImpostoFields(separator, o.Impostos);
                stringbuilder.AppendLine(line);
            }

            string value = stringbuilder.ToString();
            return value;
        }

        /// <summary>
        /// Writes property values in declared order and skips Impostos. A null value adds nothing,
        /// so only the separator marks that column.
        /// </summary>
        public static string ToCsvFields(string separator, System.Reflection.PropertyInfo[] fields, object o)
        {
            StringBuilder linestringbuilder = new StringBuilder();

            foreach (var f in fields)
            {
                if (linestringbuilder.Length > 0 && f.Name != "Impostos")
                    linestringbuilder.Append(separator);
                var x = f.GetValue(o);

                if (x != null && f.Name != "Impostos")
                    linestringbuilder.Append(x.ToString());
            }

            return linestringbuilder.ToString();
        }
        /// <summary>
        /// For each tax, appends the rate and then the value, each preceded by the separator; the
        /// value is cast to float before ToString. Values follow list order, while the header
        /// always names ICMS, IPI, PIS and COFINS in that order.
        /// </summary>
        public static string ToCsvImpostoFields(string separator, List<jalriren.entities.ImpostoItemNotaFiscal> list)
        {
            StringBuilder linestringbuilder = new StringBuilder();

            foreach (var o in list)
            {
                linestringbuilder.Append(separator);
                var valor = o.Imposto.Aliquota;
                linestringbuilder.Append(valor.ToString());
                linestringbuilder.Append(separator);
                valor = (float) o.Valor;
                linestringbuilder.Append(valor.ToString());
            }

            return linestringbuilder.ToString();
        }


        #endregion

        #region CreateExcel
        /// <summary>
        /// Writes exportacao.xls into the folder and closes the stream so the file can be read
        /// back. It then deletes the whole folder, including any other files in it, and returns the
        /// bytes it read.
        /// </summary>
        public static byte[] CreateExcel(string path, DateTime? inicio, DateTime? fim)
        {
            Directory.CreateDirectory(path);

            var stream = new FileStream(path + "/exportacao.xls", FileMode.Create);
            stream = CreateExcel(stream, inicio, fim);
            stream.Close();

            var lista = GetAllNotaExportacaoContingencia(inicio, fim, 0, 0);
            var bytes = File.ReadAllBytes(path + "/exportacao.xls");

            DeleteFolder(path);
            return bytes;
        }

        /// <summary>
        /// Loads every export row for the date range, passing 0 for skip and take, and hands the
        /// rows to the list overload.
        /// </summary>
        public static FileStream CreateExcel(FileStream stream, DateTime? inicio, DateTime? fim)
        {
            var lista = GetAllNotaExportacaoContingencia(inicio, fim, 0, 0);

            var writer = new ExcelWriter(stream);

            return CreateExcel(stream, lista);
        }

        /// <summary>
        /// BeginWrite runs before the empty check, so an empty list returns null without a header
        /// or EndWrite. Otherwise it writes a header row and one data row per invoice, ends the
        /// write and returns the same stream for the caller to close.
        /// </summary>
        public static FileStream CreateExcel(FileStream stream, List<jalriren.entities.NotaFiscalExportacao> notas)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            NotaFiscal b = new NotaFiscal();

            var writer = new ExcelWriter(stream);
            writer.BeginWrite();

            if (notas.Count == 0)
                return null;

            CreateHeader(notas, writer);

            CreateExcelContent(notas, data, writer);

            writer.EndWrite();

            return stream;
        }

        /// <summary>
        /// Data rows start at row 1, below the header. At most 11 non-Impostos property values fill
        /// columns 0–10, then each tax adds its rate and value, so with four taxes a row spans
        /// columns 0–18.
        /// </summary>
        private static void CreateExcelContent(List<jalriren.entities.NotaFiscalExportacao> notas, INotaFiscal data,
            ExcelWriter writer)
        {
            var c = 0;
            int l = 1;

            foreach (var nota in notas)
            {
                c = 0;

                var properties = nota.GetType().GetProperties();

                foreach (var row in properties)
                {
                    if (row.Name != "Impostos" && c < 11)
                        writer.WriteCell(l, c++, row.GetValue(nota) != null ? row.GetValue(nota).ToString() : "");
                }

                // As in the CSV export, one tax query runs per invoice, and its result replaces
                // the row's Impostos.
                nota.Impostos = data.GetImpostos(nota.Numero, nota.Serie);

                foreach (var imposto in nota.Impostos)
                {
                    writer.WriteCell(l, c++, imposto.Imposto.Aliquota);
                    writer.WriteCell(l, c++, imposto.Valor.ToString());
                }

                l++;
            }
        }

        /// <summary>
        /// Column names come from the first invoice's properties in the same order the content
        /// uses, followed by the eight fixed tax names. The caller has already returned for an
        /// empty list, so First() has an element.
        /// </summary>
        private static void CreateHeader(List<jalriren.entities.NotaFiscalExportacao> notas, ExcelWriter writer)
        {
            var headerCount = 0;
            string[] extraheaders = new[]
            {"IcmsAliquota", "Icms", "IpiAliquota", "Ipi", "PisAliquota", "Pis", "CofinsAliquota", "Cofins"};
            foreach (var row in notas.First().GetType().GetProperties())
            {
                if (row.Name != "Impostos")
                    writer.WriteCell(0, headerCount++, row.Name);
            }

            foreach (string extraheader in extraheaders)
                writer.WriteCell(0, headerCount++, extraheader);
        }
        #endregion

        #region CreateZipXML
        /// <summary>
        /// Filters invoices down to those with stored XML, writes them into the folder and zips the
        /// folder into Notas.zip. The method returns the zip bytes, or null when nothing qualifies
        /// or any step throws.
        /// </summary>
        public static byte[] CreateZipXML(string chaves, string cpf,
            DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression,
            string order, string tipoNota, string statusNota, string path)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();

            List<jalriren.entities.NotaFiscal> notasFiscais = GetAllXml(chaves, cpf, emissaoDe, emissaoAte, totalDe,
                totalAte, sortexpression, order, tipoNota, statusNota);

            // && binds tighter than ||, so an invoice is kept when either its authorization XML or
            // its cancellation XML is non-empty.
            notasFiscais = notasFiscais.Where(a => (a.Xml != null && a.Xml != "" ||
                                                   (a.XmlCancelamento != null && a.XmlCancelamento != "")))
                .ToList();

            if (notasFiscais.Count > 0)
                try
                {
                    var arquivos = new List<byte[]>();

                    // The zip is built from everything in the folder and saved into that same
                    // folder, so any leftover files there end up in the archive.
                    Directory.CreateDirectory(path);
                    CreateXmlContent(path, data, arquivos, notasFiscais);

                    // INICIO - Bloco que efetua a compactação das notas
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddDirectory(path);
                        zip.Save(path + "/Notas.zip");
                    }

                    byte[] bytes = File.ReadAllBytes(path + "/Notas.zip");

                    // FIM - Bloco que efetua a compactação das notas

                    return bytes;
                }
                catch (Exception ex)
                {
                    // Any failure while writing, zipping or reading is returned as null rather
                    // than rethrown.
                    return null;
                }
                finally
                {
                    // Runs after the bytes are read, so deleting the folder, zip included, never
                    // affects the returned array.
                    DeleteFolder(path);
                }
            else
                return null;
        }

        /// <summary>
        /// Files are written in list order. Two invoices with the same number and series share a
        /// file name, and FileMode.Create makes the later one replace the earlier.
        /// </summary>
        private static void CreateXmlContent(string path, INotaFiscal data, List<byte[]> arquivos,
            List<jalriren.entities.NotaFiscal> notas)
        {
            foreach (var nota in notas)
            {
                CreateXmlFile(path, nota);
            }
        }

        /// <summary>
        /// Writes nothing when the authorization XML is blank. For number 123 and series 1 it
        /// writes 123-1.xml, or 123-1 (Cancelada).xml plus 123-1 (Protocolo Cancelamento).xml when
        /// a cancellation XML exists.
        /// </summary>
        private static void CreateXmlFile(string path, jalriren.entities.NotaFiscal nota)
        {
            FileStream fs;
            var xml = nota.Xml;
            var xmlCancelamento = nota.XmlCancelamento;

            if (!string.IsNullOrWhiteSpace(xml))
            {
                var cancelada = !string.IsNullOrWhiteSpace(xmlCancelamento);

                // The inutilization name takes precedence over the cancelled name. NFE must be
                // non-null, because its Status is read directly.
                if (nota.NFE.Status.ToEnum<StatusNFE>().Equals(StatusNFE.SobEspecieInutilizada))
                    fs = new FileStream(path + "/" + nota.Numero + "-" + nota.Serie.Codigo + " (Protocolo Inutilização)" + ".xml", FileMode.Create);
                else
                    fs = new FileStream(path + "/" + nota.Numero + "-" + nota.Serie.Codigo + (cancelada ? " (Cancelada)" : "") + ".xml", FileMode.Create);


                System.Xml.XmlTextWriter x = new System.Xml.XmlTextWriter(fs, System.Text.Encoding.UTF8);
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // With no resolver, LoadXml does not fetch external references found in the stored
                // XML.
                xmlDocument.XmlResolver = null;
                // The file is already created before parsing, so malformed XML leaves an empty
                // file and throws, and CreateZipXML then returns null.
                xmlDocument.LoadXml(xml);

                // With Formatting.None, no indentation is added; WriteContentTo writes the
                // document's child nodes, including a declaration if the stored text has one.
                x.Formatting = System.Xml.Formatting.None;
                xmlDocument.WriteContentTo(x);

                x.Flush();
                fs.Flush();
                fs.Close();

                // Caso a nota seja cancelada, deve gerar o XML do protocolo de cancelamento também
                if (cancelada)
                {
                    FileStream fsC = new FileStream(path + "/" + nota.Numero + "-" + nota.Serie.Codigo +" (Protocolo Cancelamento)" + ".xml", FileMode.Create);

                    // The protocol file is written as UTF-16 through Encoding.Unicode, while the
                    // invoice file above is UTF-8. The same XmlDocument is reused, and LoadXml
                    // replaces its earlier content.
                    System.Xml.XmlTextWriter xC = new System.Xml.XmlTextWriter(fsC, System.Text.Encoding.Unicode);
                    xC.Formatting = System.Xml.Formatting.None;

                    xmlDocument.LoadXml(xmlCancelamento);
                    xmlDocument.WriteContentTo(xC);

                    xC.Flush();
                    fsC.Flush();
                    fsC.Close();
                }
            }
        }

        /// <summary>
        /// Deletes top-level files, then subdirectories recursively, then the now-empty folder; a
        /// missing folder throws DirectoryNotFoundException from GetFiles.
        /// </summary>
        private static void DeleteFolder(string path)
        {
            var directory = new DirectoryInfo(path);

            foreach (var file in directory.GetFiles())
            {
                file.Delete();
            }

            foreach (var subDirectory in directory.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            Directory.Delete(path);

        }
        #endregion

        #region XmlPorEmail
        /// <summary>
        /// When VisualizaVendasDia is set, the start date becomes today at midnight; otherwise the
        /// given date passes through.
        /// </summary>
        private static DateTime? CheckParamentroVendasDiaInicio(DateTime? date)
        {
            var config = Config.Get();
            return config.VisualizaVendasDia ? DateTime.Now.Date : date;

        }

        /// <summary>
        /// When VisualizaVendasDia is set, the end date becomes null, leaving the range open after
        /// today's start.
        /// </summary>
        private static DateTime? CheckParamentroVendasDiaFim(DateTime? date)
        {
            var config = Config.Get();
            return config.VisualizaVendasDia ? null : date;
        }


        /// <summary>
        /// Has no await, so it runs synchronously and returns an already completed task. It zips
        /// the folder's current contents into Notas.zip, deletes the folder and returns the bytes.
        /// An exception returns null, and one raised before the delete leaves the folder in place.
        /// </summary>
        public static async Task<byte[]> XmlPorEmail(DateTime? inicio, DateTime? fim, int skip, int take, string path)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            var arquivos = new List<byte[]>();

            Directory.CreateDirectory(path);

            var notas = GetAllNotaExportacaoContingencia(inicio, fim, skip, take);


            // INICIO - Bloco que efetua a compactação das notas
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddDirectory(path);
                    zip.Save(path + "/Notas.zip");
                }

                var arquivo = File.ReadAllBytes(path + "/notas.zip");

                // FIM - Bloco que efetua a compactação das notas
                DeleteFolder(path);

                return arquivo;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Returns the data layer's string and flag pair without interpreting either.
        /// </summary>
        public static Tuple<string, bool> EmitirNotaDevolucao(string nfnumero, string serie, string filial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            return data.EmitirNotaDevolucao(nfnumero, serie, filial);
        }
        #endregion

        #region Metodos a serem removidos
        public static void GetAllXml(DateTime inicio, DateTime fim)
        {
            var config = Config.Get();
            var result = NFeMigrate.GetAllNFe(config.Migrate.ChaveCliente, "",
                inicio, fim);
        }
        #endregion

        /// <summary>
        /// Fills a missing start with 30 days before today and a missing end with today, both at
        /// midnight. Supplied values are kept as given, even when the start is after the end.
        /// </summary>
        public static void GetValidDate(ref DateTime? inicio, ref DateTime? fim)
        {
            if (!inicio.HasValue)
                inicio = DateTime.Today.AddDays(-30);

            if (!fim.HasValue)
                fim = DateTime.Today;
        }

        public static void ReenviarNotaNotificacao(jalriren.entities.NotaFiscal notaFiscal)
        {

        }

        /// <summary>
        /// Returns the data layer's finalidade text for the invoice identified by number, series
        /// and branch.
        /// </summary>
        public static string GetFinalidadeNota(string numero, string serie, string filial)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            return data.GetFinalidadeNota(numero, serie, filial);
        }

        /// <summary>
        /// Passes the rejected invoice's number and series code for resending;
        /// ResendAllNotaRejeitada below takes no filter.
        /// </summary>
        public static void ResendNotaRejeitada(string numero, string serieCodigo)
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            data.ResendNotaRejeitada(numero, serieCodigo);
        }
        public static void ResendAllNotaRejeitada()
        {
            INotaFiscal data = Interface.CreateNotaFiscal();
            data.ResendAllNotaRejeitada();
        }
    }
}
