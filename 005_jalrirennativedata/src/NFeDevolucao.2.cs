/*
 * Adds two native-table reads to NFeDevolucao: exchanges whose return invoice is still pending,
 * and the keys of the invoices a given invoice references.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public partial class NFeDevolucao
    {
        /// <summary>
        /// Trocas com nota de devolução pendente, pelo primeiro item de cada troca (processo de emissão SAT).
        /// </summary>
        public List<entities.NFeDevolucao> GetNFeDevolucaoProcessoEmissaoSAT()
        {
            // Returns at most ten rows, in no set order. An item qualifies when it is marked as
            // changed, is not cancelled, and has either no return invoice yet or one whose
            // edocstatuscode is 1. Sequence = 1 keeps a single row per ticket.
            var query = @"select top 10
                        d1.Code as codigo_filial,
                        c.StartedOn as data_venda,
                        a.Sequence as item,
                        c1.code as ticket,
                        a.ID ItemID,
                        a.ChangedInvoiceID
                    from retailticketitem a
                        left join invoice b on a.changedinvoiceid = b.id
                        join RetailTicket c on c.ID = a.RetailTicketID
                        join Object c1 on c1.ID = c.id
                        join BusinessUnit d on d.ID = c.BusinessUnitID
                        join Object d1 on d1.ID = d.id
                    where (a.changedinvoiceid is null or edocstatuscode = 1) and ischanged = 1 and a.iscancelled = 0
                        and a.Sequence = 1";

            return ConvertData(_manager.SqlQuery(query).DataTable);
        }

        /// <summary>Chaves das notas referenciadas pela nota informada, separadas por vírgula.</summary>
        public string GetReferecias(string nfNumero, string serie, string codfilial)
        {
            var query = @"select r.[InvoiceKey]
                    from [InvoiceReference] r (nolock)
                        join [CNotaFiscal] n (nolock) on n.[ID] = r.[InvoiceID]
                    where n.[Codigo] = @numero
                        and n.[Serie.Codigo] = @serie
                        and n.[Emitente.Filial.CodigoLoja] = @codigoFilial";

            var dados = _manager.SqlQuery(query,
                new PairColumnValue("@numero", nfNumero),
                new PairColumnValue("@serie", serie),
                new PairColumnValue("@codigoFilial", codfilial));

            // Returns an empty string when there are no references; two keys come back as
            // 'key1,key2'.
            return string.Join(",", dados.DataTable.Rows.Cast<DataRow>().Select(row => row[0].ToString()));
        }
    }
}
