/*
 * Cancels one invoice for the API and reports the outcome in a RetornoCancelamentoAPI instead of
 * throwing. CancelamentoAPI picks the route from the fiscal model: model 59 goes to the SAT
 * device, any other model to the Migrate cancellation event. On success, both routes mark the
 * invoice cancelled, conclude its cancellation queue entry, and fill Status and Message. The
 * static Config is loaded on the first call and shared by all later calls.
 */
using jalriren.comm;
using jalriren.entities;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Cancelamento de uma nota fiscal pedido pela API (Omni/CancelOrder): NFC-e/NF-e pelo evento de
    /// cancelamento do Migrate (InvoiCy), CF-e pelo equipamento SAT (CancelarUltimaVenda). O
    /// resultado é gravado na nota e na fila de cancelamentos.
    /// </summary>
    public static class CancelNFCe
    {
        /// <summary>
        /// Shared by every call. It is read from biz.Config.Get only while it is null, so a value
        /// assigned here beforehand is used as it is.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// The result always carries the invoice. Any exception from either route becomes Status
        /// Falha with the exception's message, so callers check Status rather than catch.
        /// </summary>
        public static RetornoCancelamentoAPI CancelamentoAPI(FilaNotasCancelamento cancel, NotaFiscal nota)
        {
            var retorno = new RetornoCancelamentoAPI();
            retorno.NotaFiscal = nota;

            if (Config == null)
                Config = biz.Config.Get();

            try
            {
                // The model comes from the series' species and falls back to the invoice's own
                // NumeroModeloFiscal when the series or the species is null.
                if ((nota.Serie?.Especie?.NumeroModeloFiscal ?? nota.NumeroModeloFiscal) == "59")
                    CancelarSAT(cancel, nota, retorno);
                else
                    CancelarMigrate(cancel, nota, retorno);
            }
            catch (Exception ex)
            {
                retorno.Status = StatusRetornoCancelamento.Falha;
                retorno.Message = ex.Message;
            }

            return retorno;
        }

        private static void CancelarMigrate(FilaNotasCancelamento cancel, NotaFiscal nota, RetornoCancelamentoAPI retorno)
        {
            // Copied onto the queue entry before the XML is built, because
            // GerarXMLCancelamentoNFCe receives the whole entry.
            cancel.CodSerieSintegra = nota.Serie.CodigoSerieSintegra;

            // The last argument is false only for model 65 and true for any other model that
            // reaches this route.
            string cancelamentoXML = biz.Saida.GerarXMLCancelamentoNFCe(cancel, nota.Filial.CNPJ, (nota.Serie.Especie.NumeroModeloFiscal == "65" ? false : true));

            // A null terminal is sent as "000".
            var cancelamentoMigrate = biz.NFeMigrate.SendCancelamentoNFCe(cancelamentoXML, Config.Migrate.ChaveCliente, (cancel.Terminal ?? "000"), Config.Migrate.TipoAmbiente);

            // Only CodigoEnvio 100 together with CodigoSituacao 101 counts as cancelled. The
            // returned protocol is stored on the invoice, and the queue entry is concluded with
            // "1".
            if (cancelamentoMigrate.CodigoEnvio == "100" && cancelamentoMigrate.CodigoSituacao == "101")
            {
                biz.NotaFiscal.Cancel(cancel.NFNumero, cancel.SerieNF, "", "", "", cancelamentoMigrate.Protocolo);
                biz.FilaNotasCancelamento.ConcluirCancelamento(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo, "1");

                retorno.Status = StatusRetornoCancelamento.Sucesso;
                retorno.Message = "Nota cancelada";
            }
            else if (cancelamentoMigrate.CodigoSituacao == "105") //Lote em processamento
            {
                // The invoice is left in StatusNFE.Cancelamento so a later query can settle it.
                // The queue entry is not concluded on this path.
                biz.NotaFiscal.SetStatusNFe(cancel.NFNumero, cancel.SerieNF, StatusNFE.Cancelamento, "", "");

                retorno.Status = StatusRetornoCancelamento.NotaEncontradaCancelamentoSolicitado;
                retorno.Message = "Evento de cancelamento pendente na sefaz, consulte novamente para verificar o resultado.";
            }
            else
            {
                // The message carries the invoice number, the series, the sending message and the
                // situation code.
                retorno.Status = StatusRetornoCancelamento.Falha;
                retorno.Message = string.Format("Ocorreu um problema ao cancelar a nota. {0}-{1}. {2}-{3}", nota.Numero, nota.Serie.Codigo, cancelamentoMigrate.MensagemEnvio, cancelamentoMigrate.CodigoSituacao);
            }
        }

        private static void CancelarSAT(FilaNotasCancelamento cancel, NotaFiscal nota, RetornoCancelamentoAPI retorno)
        {
            // o CNPJ da software house, a assinatura e o caixa são os do CF-e de venda
            var cnpjSoftwareHouse = "";
            // The signature and register number start from the configuration and the queue entry.
            // They are replaced below by the sale's own XML values when that XML has them.
            var signAC = Config.Migrate.SAT.SignAC?.Trim();
            // For example, terminal " 7" becomes "007" and a null terminal becomes "000".
            var numeroCaixa = (cancel.Terminal ?? "000").Trim().PadLeft(3, '0');

            if (!string.IsNullOrWhiteSpace(nota.Xml))
            {
                var xmlVenda = new XmlDocument();
                // Malformed XML throws here, and CancelamentoAPI turns that into Falha.
                xmlVenda.LoadXml(nota.Xml);

                var ide = xmlVenda.SelectSingleNode("//infCFe/ide");
                if (ide != null)
                {
                    // Each value is replaced only when its element exists under ide.
                    cnpjSoftwareHouse = ide.SelectSingleNode("CNPJ")?.InnerText ?? cnpjSoftwareHouse;
                    signAC = ide.SelectSingleNode("signAC")?.InnerText ?? signAC;
                    numeroCaixa = ide.SelectSingleNode("numeroCaixa")?.InnerText ?? numeroCaixa;
                }
            }

            // Every "CFe" in the stored key is removed and one prefix is added back, so "CFe123"
            // and "123" both become "CFe123".
            var chave = "CFe" + cancel.ChaveNFE.Replace("CFe", "").Trim();

            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><CFeCanc><infCFe chCanc=\"" + chave + "\"><ide><CNPJ>" + cnpjSoftwareHouse +
                      "</CNPJ><signAC>" + signAC + "</signAC><numeroCaixa>" + numeroCaixa + "</numeroCaixa></ide><emit /><dest /><total /></infCFe></CFeCanc>";

            // The session number falls in 0 to 999998.
            var sessao = new Random().Next(999999);

            // The device answers with a pipe-separated string. A null pointer becomes an empty
            // string, which splits into one field and so reaches the failure branch.
            var response = Marshal.PtrToStringAnsi(SAT.CancelarUltimaVenda(sessao, SAT.ConverterToUTF8(Config.Migrate.SAT.CodigoAtivacao), chave, xml)) ?? "";

            var campos = response.Split('|');

            // Success needs at least nine fields and code 07000 in field 1. Field 6 holds the
            // cancellation XML in Base64, and field 8 holds its key.
            if (campos.Length > 8 && campos[1] == "07000") //CF-e cancelado
            {
                // The XML is decoded with the system ANSI code page.
                var xmlCancelamento = Encoding.Default.GetString(Convert.FromBase64String(campos[6]));
                var chaveCancelamento = campos[8].Replace("CFe", "");

                // The key without its prefix is stored whole and also as the six characters
                // starting at index 31.
                biz.NotaFiscal.Cancel(nota.Numero, nota.Serie.Codigo, xmlCancelamento, chaveCancelamento, chaveCancelamento.Substring(31, 6), "");
                biz.FilaNotasCancelamento.ConcluirCancelamento(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo, "1", nota.IDEquipamentoSAT);

                retorno.Status = StatusRetornoCancelamento.Sucesso;
                retorno.Message = "CF-e cancelado";
            }
            else
            {
                retorno.Status = StatusRetornoCancelamento.Falha;
                // With four or more fields the message shows fields 1 and 3; otherwise it shows
                // the raw answer.
                retorno.Message = "Ocorreu um problema ao cancelar o CF-e no SAT. " + (campos.Length > 3 ? campos[1] + "-" + campos[3] : response);
            }
        }
    }
}
