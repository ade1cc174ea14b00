/*
 * Reads return (devolução) invoices waiting to be issued from the store sale and exchange tables,
 * asks the database to build the invoice XML, and writes the outcome back on the same rows. The
 * read methods return the ticket, branch, sale date and item keys that EmitirNota and the update
 * methods take as parameters. Every statement is SQL text run through the shared Manager. The
 * Config flag NFETrocaPorItem decides whether rows are keyed per exchange item or per whole
 * ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using jalriren.data;
using jalriren.data.Data;
using System.Data.SqlClient;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class NFeDevolucao : INFeDevolucao
    {
        private Manager _manager;

        public NFeDevolucao() : this(new Manager()){}

        public NFeDevolucao(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. d'agua
        /// becomes d''agua; null stays null and interpolates as an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// ITEM comes from whichever query ran, so in per-ticket mode it is the constant 0 column
        /// and maps to "0".
        /// </summary>
        public List<entities.NFeDevolucao> ConvertData(System.Data.DataTable dt)
        {
            List<entities.NFeDevolucao> lista = dt.Select().ToList().Select(item => new entities.NFeDevolucao()
            {
                CodigoFilial = item["CODIGO_FILIAL"]?.ToString().TrimEnd(),
                DataVenda = item["DATA_VENDA"].ToDateTime(),
                Item = item["ITEM"]?.ToString().TrimEnd(),
                Ticket= item["TICKET"]?.ToString().TrimEnd(),
            }).ToList();

            return lista;
        }

        

        /// <summary>
        /// Returns at most 10 rows per call. A row keeps coming back until UpdatePDF or
        /// UpdateErroEnvio clears pendente_emissao_nf_dev on its exchange lines.
        /// </summary>
        public List<entities.NFeDevolucao> GetNFeDevolucao()
        {
            var sql = GetQuery();
            var dados = ConvertData(_manager.SqlQuery(sql).DataTable);

            return dados;
        }

        /// <summary>
        /// Always per-item, whatever NFETrocaPorItem holds, and limited to exchange lines whose
        /// ITEM is '0001'.
        /// </summary>
        public List<entities.NFeDevolucao> GetNFeDevolucaoProcessoEmissaoSAT()
        {
            var sql = GetQueryProcessoEmissaoSAT();
            var dados = ConvertData(_manager.SqlQuery(sql).DataTable);

            return dados;
        }

        public string GetQuery()
        {
            string query = "";
            // Per-item mode returns the exchange lines themselves. Otherwise it returns one
            // loja_venda row per ticket, with a constant 0 as item, when any of its exchange lines
            // is pending, uncancelled and has positive quantity.
            if(_manager.Config.NFETrocaPorItem)
                query = $@"select top 10 * from loja_venda_troca where isnull(pendente_emissao_nf_dev, 0) = 1 and (QTDE_CANCELADA is null or QTDE_CANCELADA = 0) and qtde > 0";
            else
                query = $@"select top 10 *, 0 as item from loja_venda a
                            where 
	                             exists(
	                            select 1 from LOJA_VENDA_TROCA x 
                                         where x.ticket = a.ticket and x.DATA_VENDA = a.DATA_VENDA and x.CODIGO_FILIAL = a.CODIGO_FILIAL
	                                     and (QTDE_CANCELADA is null or QTDE_CANCELADA = 0) 
	                                     and qtde > 0 and isnull(pendente_emissao_nf_dev, 0) = 1 
	                            )";

            return query;
        }

        public string GetQueryProcessoEmissaoSAT()
        {
            string query = $@"select top 10 * from loja_venda_troca where isnull(pendente_emissao_nf_dev, 0) = 1 and (QTDE_CANCELADA is null or QTDE_CANCELADA = 0) and qtde > 0 and ITEM = '0001' ";

            return query;
        }

        public string GetReferecias(string nfNumero, string serie, string codfilial)
        {
            string sql = $"select CHAVE_NFE_REF from LOJA_NOTA_FISCAL_REFERENCIADA_ITEM\r\n                where NF_NUMERO = '{EscapeSql(nfNumero)}' and SERIE_NF = '{EscapeSql(serie)}' and CODIGO_FILIAL = '{EscapeSql(codfilial)}'";
            var dados = _manager.SqlQuery(sql);
            string retorno = string.Empty;
            var total = dados.RecCount;
            var i = 1;
            // i is compared with RecCount so no separator follows the last row: keys A, B, C give
            // "A,B,C", one key gives "A", and no rows give an empty string.
            foreach (DataRow row in dados.DataTable.Rows)
            {
                retorno += row[0] + (i == total ? "" : ",");
                i++;
            }

            return retorno;
        }
        public entities.NotaFiscal GetNota(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            // An empty or null branch falls back to the configured store code.
            if (codigofilial == "" || codigofilial == null)
                codigofilial = _manager.Config.CodLoja;

            string sql = $@"SELECT top 1 lnf.NF_NUMERO,lnf.SERIE_NF, lv.CODIGO_FILIAL FROM LOJA_VENDA_TROCA lvt 
		                                                INNER JOIN LOJA_VENDA lv ON
			                                                lv.TICKET = lv.TICKET and lv.CODIGO_FILIAL = lvt.CODIGO_FILIAL and lv.DATA_VENDA = lvt.DATA_VENDA
		                                                INNER JOIN LOJA_NOTA_FISCAL lnf ON
			                                                lnf.NF_NUMERO = lvt.NF_NUMERO_TROCA and lnf.SERIE_NF = lvt.SERIE_NF_TROCA
	                                                WHERE 
			                                                lvt.codigo_filial = '{EscapeSql(codigofilial)}'
			                                                and lvt.ticket = '{EscapeSql(ticket)}'
			                                                and lvt.data_venda = '{datavenda.ToString("yyyyMMdd")}'
			                                                and lvt.item = '{EscapeSql(item)}'";
            var dados = _manager.SqlQuery(sql).DataTable;

            // First() throws InvalidOperationException when no row matches, so an unknown exchange
            // line surfaces as an exception, not null. NFE is left as an empty object.
            var notaFiscal =
                       dados.Select().ToList().Select(itemNota => new entities.NotaFiscal
                       {
                           Numero = itemNota["NF_NUMERO"]?.ToString().TrimEnd(),
                           Serie = new SerieNF
                           {
                               Codigo = itemNota["SERIE_NF"]?.ToString().TrimEnd()
                           },
                           Filial = new entities.Filial()
                           {
                               Codigo = itemNota["CODIGO_FILIAL"]?.ToString().TrimEnd(),
                           },
                           NFE = new entities.NotaFiscal.NFENotaFiscal(),
                       }).First();

            return notaFiscal;
        }

        public Tuple<string, bool> EmitirNota(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            try
            {
                // The procedure's XML is read as a single value by SqlQueryUniq. The sale date
                // goes as yyyyMMdd, eight digits with no separators.
                string sql = $"exec gerar_nfe_devolucao @ticket = '{EscapeSql(ticket)}', @codigo_filial = '{EscapeSql(codigofilial)}', @data_venda = '{datavenda.ToString("yyyyMMdd")}', @item = '{EscapeSql(item)}'";

                string strXml = _manager.SqlQueryUniq(sql);

                // A null, empty or whitespace-only result counts as failure. The bool tells
                // success, and the string holds either the XML or a message.
                if (!string.IsNullOrWhiteSpace(strXml))
                {
                    return new Tuple<string, bool>(strXml, true);
                }
                return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
            }
            catch (Exception ex)
            {
                // Exceptions become a failed tuple carrying the exception message, so this method
                // does not throw to its caller.
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message, false);
            }
        }

        /// <summary>
        /// The sale header's flag is cleared for the whole ticket. The exchange lines get the flag
        /// cleared and the PDF stored, narrowed to the item only in per-item mode; in per-ticket
        /// mode every line of the ticket receives the same PDF.
        /// </summary>
        public void UpdatePDF(string ticket, string codigofilial, DateTime datavenda, string item, string pdfbase64)
        {
            string sql =
                $@"
                update loja_venda set pendente_emissao_nf_dev = 0 
                    where ticket = '{EscapeSql(ticket)}' and codigo_filial = '{EscapeSql(codigofilial)}' and data_venda = '{datavenda.ToString("yyyyMMdd")}'

                update loja_venda_troca
                set pendente_emissao_nf_dev = 0, pdf_base64 = '{EscapeSql(pdfbase64)}'
                where ticket = '{EscapeSql(ticket)}' and codigo_filial = '{EscapeSql(codigofilial)}' and data_venda = '{datavenda.ToString("yyyyMMdd")}'     {(_manager.Config.NFETrocaPorItem ? " and item = '" + EscapeSql(item) + "'" : "")}  ";
            _manager.SqlQuery(sql);
        }

        /// <summary>
        /// Only the exchange lines are touched, and loja_venda keeps its flag, so in per-item mode
        /// the ticket's other lines stay pending.
        /// </summary>
        public void UpdateErroEnvio(string ticket, string codigofilial, DateTime datavenda, string item, string motivo)
        {
            string sql = $@"update loja_venda_troca
                                set pendente_emissao_nf_dev = 0,
                                    motivo = '{EscapeSql(motivo)}'
                                where ticket = '{EscapeSql(ticket)}' and codigo_filial = '{EscapeSql(codigofilial)}' and data_venda = '{datavenda.ToString("yyyyMMdd")}'  {(_manager.Config.NFETrocaPorItem ? " and item = '" + EscapeSql(item) + "'" : "")} 
                    
";
            _manager.SqlQuery(sql);
        }

        public void UpdateStatusEnviada(string ticket, string codigofilial, DateTime datavenda, string item, int status, string xml, string pdf)
        {
            // Walks exchange line to sale, sale to payment by cash entry and terminal, and payment
            // to its fiscal invoice, which is then updated. status_nfe is written as 5 whatever
            // status holds; status only picks the success text or an empty obs.
            string sql =
                $@"
                update d 
                    set status_nfe = 5,
                    xml_nota = '{EscapeSql(xml)}', 
                    pdf_file = '{EscapeSql(pdf)}',
                    obs = '{(status == 5 ? "NFE Enviada com sucesso" : "")}'
                from 
	                loja_venda_troca a
	                join loja_venda b on b.ticket = a.ticket and b.codigo_filial = a.codigo_filial and b.data_venda = a.data_venda
	                join loja_venda_pgto c on c.lancamento_caixa = b.lancamento_caixa and c.terminal = b.terminal
	                join loja_nota_fiscal d on d.nf_numero = c.numero_fiscal_venda and d.serie_nf = c.serie_nf_saida and d.codigo_filial = c.codigo_filial
                where a.ticket = '{EscapeSql(ticket)}' and a.codigo_filial = '{EscapeSql(codigofilial)}' and a.data_venda = '{datavenda.ToString("yyyyMMdd")}' {(_manager.Config.NFETrocaPorItem ? " and a.item = '" + EscapeSql(item) + "'" : "")}";
            _manager.SqlQuery(sql);
        }

        public void UpdatePendenteEnvio(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            // Raises the flag again on the sale and on its positive-quantity exchange lines so
            // they return in the next batch. The item filter applies only in per-item mode.
            string sql = $@"update loja_venda
                                set pendente_emissao_nf_dev = 1
                                where ticket = '{EscapeSql(ticket)}' and codigo_filial = '{EscapeSql(codigofilial)}' and data_venda = '{datavenda.ToString("yyyyMMdd")}' 
                            update loja_venda_troca
                                set pendente_emissao_nf_dev = 1
                                where ticket = '{EscapeSql(ticket)}' and codigo_filial = '{EscapeSql(codigofilial)}' and data_venda = '{datavenda.ToString("yyyyMMdd")}' {(_manager.Config.NFETrocaPorItem ? " and item = '" + EscapeSql(item) + "'" : "")} and qtde > 0";
            _manager.SqlQuery(sql);
        }
    }
}
