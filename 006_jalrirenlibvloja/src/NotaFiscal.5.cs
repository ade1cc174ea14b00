/*
 * Reads store fiscal notes and their items from SQL Server: each public method builds SQL text,
 * runs it through _manager.SqlQuery and turns the DataTable into entities with ConvertData,
 * ConvertDataList or ConvertDataXml. Most queries branch on _manager.Config.TabelaSat, which
 * decides whether the LOJA_CF_SAT table is unioned in beside LOJA_NOTA_FISCAL, and most restrict
 * rows to the store code in _manager.Config.CodLoja. Filter values are placed straight into the
 * SQL text, with single quotes doubled for some of the string inputs. Paged listings pass a sort
 * expression, skip and take to a separate SqlQuery overload, and OrderNfQuery turns a numeric
 * order code into that sort text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using jalriren.data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Maps an order code to ORDER BY text for the paged queries. The code is parsed with -1 as
        /// the ToInt32 fallback, so any value outside 0 to 3 takes the default branch. For example
        /// "1" gives "emissao DESC ", while "abc" gives the three-column default that sorts by
        /// issue date, then series, then number.
        /// </summary>
        public string OrderNfQuery(string order)
        {

            var orderNumber = order.ToInt32(-1);
            string orderQuery = "";
            switch (orderNumber)
            {
                case 0:
                    orderQuery = "emissao ASC ";
                    break;
                case 1:
                    orderQuery = "emissao DESC ";
                    break;
                case 2:
                    orderQuery = "nf_numero ASC ";
                    break;
                case 3:
                    orderQuery = "nf_numero DESC ";
                    break;
                default:
                    orderQuery = "emissao desc, serie_nf, nf_numero desc";
                    break;
            }

            return orderQuery;

        }


        /// <summary>
        /// Returns the first row matched by GetQueryItem, or null when the query finds no note.
        /// </summary>
        public entities.NotaFiscal Get(string nf_numero, string serie_nf)
        {
            var query = GetQueryItem(nf_numero, serie_nf);
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Same lookup as the two-key overload, with terminal and chave also passed to
        /// GetQueryItem.
        /// </summary>
        public entities.NotaFiscal Get(string nf_numero, string serie_nf, string terminal, string chave)
        {
            var query = GetQueryItem(nf_numero, serie_nf, terminal, chave);
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Paged listing: the filters shape the query text, and sorting is applied separately by
        /// the paged SqlQuery overload.
        /// </summary>
        public List<entities.NotaFiscal> GetAll(
            string chaves,
            string cpf,
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            decimal? totalDe,
            decimal? totalAte,
            string sortexpression,
            int skip,
            int take,
            string order,
            string tipoNota,
            string statusNota
            )
        {
            var query = GetQueryAllList(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota);
            // The caller's order code is replaced by its SQL text, which ToDefault receives as the
            // fallback for sortexpression.
            order = OrderNfQuery(order);
            var list_nf = ConvertDataList(_manager.SqlQuery(query, sortexpression.ToDefault(order), skip, take));
            return list_nf;
        }

        /// <summary>
        /// Variant that takes several status values and makes paging optional.
        /// </summary>
        public List<entities.NotaFiscal> GetAll(
            string chaves,
            string cpf,
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            decimal? totalDe,
            decimal? totalAte,
            string sortexpression,
            int? skip,
            int? take,
            string order,
            string tipoNota,
            List<string> statusNota
            )
        {
            var query = GetQueryAllList(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota,statusNota);
            order = OrderNfQuery(order);
            var list_nf = new List<entities.NotaFiscal>();
            // Paging needs both skip and take. If either is null, the whole filtered set is read
            // with the plain SqlQuery overload, which receives no sort expression, so the mapped
            // order has no effect.
            if (skip.HasValue && take.HasValue)
                list_nf = ConvertDataList(_manager.SqlQuery(query, sortexpression.ToDefault(order), skip.Value, take.Value));
            else
                list_nf = ConvertDataList(_manager.SqlQuery(query));
            return list_nf;
        }

        /// <summary>
        /// Lists notes that carry XML, for export. The base rows come from the issued-note tables
        /// plus the voided number ranges, and all filters are then applied to the combined rows
        /// through an outer select. The cpf argument is not used in this query.
        /// </summary>
        public List<entities.NotaFiscal> GetAllXml(
            string chaves,
            string cpf,
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            decimal? totalDe,
            decimal? totalAte,
            string sortexpression,
            string order,
            string tipoNota,
            string statusNota)
        {
            // Base query when the SAT table is off. EMISSAO is returned with its time part here,
            // while the other branches cast it to DATE.
            var queryCaixa = $@"select  
	                                    NF_NUMERO,
                                        a.SERIE_NF,
	                                    EMISSAO, 
	                                    CPF_CGC_ECF,
	                                    VALOR_TOTAL,
	                                    STATUS_nFE,
	                                    m.NUMERO_MODELO_FISCAL,
                                        XML_NOTA,
                                        XML_NOTA_CANCELAMENTO
                                    from LOJA_NOTA_FISCAL a
	                                    inner join SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                                    left join CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                                    where a.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";

            // Base query when the SAT table is on. The second arm renames the SAT columns to the
            // note column names (CF_NUMERO cast to varchar(32), STATUS_cFE as STATUS_nFE), because
            // UNION ALL matches columns by position and the outer filters refer to them by these
            // names.
            var querySAT =
                $@"select  
	                            NF_NUMERO,
                                a.SERIE_NF,
	                            EMISSAO = CAST(EMISSAO as DATE),
	                            CPF_CGC_ECF,
	                            VALOR_TOTAL,
	                            STATUS_nFE,
	                            m.NUMERO_MODELO_FISCAL,
                                XML_NOTA,
                                XML_NOTA_CANCELAMENTO
                            from LOJA_NOTA_FISCAL a
	                            inner join SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                            left join CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                            where a.CODIGO_FILIAL = '{_manager.Config.CodLoja}' 

                            union all

                            select 
	                            NF_NUMERO = CAST(CF_NUMERO as VARCHAR(32)), 
                                a.SERIE_NF,
	                            EMISSAO = CAST(EMISSAO as DATE),
	                            CPF_CGC_ECF,
	                            VALOR_TOTAL,
	                            STATUS_nFE = STATUS_cFE,
	                            m.NUMERO_MODELO_FISCAL,
                                XML_NOTA,
                                XML_NOTA_CANCELAMENTO
                            from LOJA_CF_SAT A
	                            inner join SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                            left join CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                            where a.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";


            // Voided number ranges, added as one more UNION ALL arm. It starts with "union all",
            // so it is only valid when appended after a base query. The number is left-padded with
            // zeros to nine characters, so '123' becomes '000000123'. Columns that have no
            // counterpart are filled with NULL or constants to keep the arm aligned with the base
            // queries.
            var queryInutilizadasLoja = $@"
                            union all

                            select 
	                            NF_NUMERO = REPLICATE('0', 9 - LEN(NF_NUMERO)) + RTRIM(NF_NUMERO),
                                a.SERIE_NF, 
                                EMISSAO = CAST(A.EMISSAO_INUTILIZACAO AS DATE),
                                CPF_CGC_ECF = NULL,
                                VALOR_TOTAL = 0,
                                STATUS_nFE = 59,
                                m.NUMERO_MODELO_FISCAL,
                                XML_NOTA = A.XML_INUTILIZACAO,
                                XML_NOTA_CANCELAMENTO = NULL
                            from [NOTA_FISCAL_INUTILIZACAO] A
	                            INNER JOIN LOJAS_VAREJO B ON A.CODIGO_FILIAL = B.CODIGO_FILIAL
	                            INNER JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                            LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                            where A.CODIGO_FILIAL = '{_manager.Config.CodLoja}'
		                        --and NOT EXISTS (select top (1) 0 from LOJA_NOTA_FISCAL where CAST(nf_numero as INT) = CAST(a.nf_numero as INT) and SERIE_NF = A.SERIE_NF and NUMERO_MODELO_FISCAL = m.NUMERO_MODELO_FISCAL)
		                        --and NOT EXISTS (select top (1) 0 from LOJA_CF_SAT where CAST(CF_NUMERO as INT) = CAST(a.nf_numero as INT) and SERIE_NF = A.SERIE_NF and NUMERO_MODELO_FISCAL = m.NUMERO_MODELO_FISCAL)
";
            var query = _manager.Config.TabelaSat ? querySAT : queryCaixa;

            // Appended to whichever base query was chosen, so voided ranges are listed in both
            // modes.
            query += queryInutilizadasLoja;

            var filterResult = String.Empty;
            // Added first and unconditionally, so rows without either XML column are always
            // excluded, including voided ranges whose XML_INUTILIZACAO is null.
            filterResult += " and (XML_NOTA is not null or XML_NOTA_CANCELAMENTO is not null)";
            // The search text is matched against the number, the CPF/CNPJ and the date formatted
            // with style 103, joined into one string. ISNULL keeps a null CPF or date from turning
            // the whole concatenation into NULL.
            if (!string.IsNullOrWhiteSpace(chaves))
                filterResult += $" and (convert(varchar(128), nf_numero) + ISNULL(CPF_CGC_ECF, '') + ISNULL(convert(varchar(128), emissao, 103), '')) like '{chaves.ToSqlSearchKey()}'";

            // Only the date part of the bounds is used. Because SAT mode compares against dates
            // already cast to DATE, both inclusive bounds cover whole days there.
            if (emissaoDe.HasValue)
                filterResult += $" and emissao >= '{emissaoDe.Value.Date.ToSqlString()}'";

            if (emissaoAte.HasValue)
                filterResult += $" and emissao <= '{emissaoAte.Value.Date.ToSqlString()}'";

            if (totalDe.HasValue)
                filterResult += $" and valor_total >= '{totalDe.Value.ToSqlString()}'";

            if (totalAte.HasValue)
                filterResult += $" and valor_total <= '{totalAte.Value.ToSqlString()}'";

            // Single quotes in the status are doubled so the value stays inside the SQL string
            // literal.
            if (!string.IsNullOrWhiteSpace(statusNota))
                filterResult += $" and status_nfe = '{statusNota.Replace("'", "''")}'";

            // GetTipoNota receives the clauses built so far and returns the string that will be
            // used from here on.
            if (!string.IsNullOrWhiteSpace(tipoNota))
                filterResult = GetTipoNota(tipoNota, filterResult);
            
            if (!string.IsNullOrWhiteSpace(filterResult))
            {
                // Every clause above begins with " and ", so the first five characters are dropped
                // to let the condition follow "where" directly. The combined query is wrapped as a
                // derived table so the filters apply to the unioned column names.
                filterResult = filterResult.Substring(5);
                query = $@"select * from ({query}) as sub where {filterResult}";
            }

            var dataTable = _manager.SqlQuery(query);
            var notas = ConvertDataXml(dataTable);

            return notas;
        }

        /// <summary>
        /// Lists notes still pending transmission, optionally bounded by issue date. In SAT mode
        /// the query unions notes with SAT coupons; otherwise it selects notes only.
        /// </summary>
        public List<entities.NotaFiscal> GetAllPendentes(DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var SAT = _manager.Config.TabelaSat;
            var queryCaixa = string.Empty;
            // In SAT mode the note arm excludes series that start with 'E', and the coupon arm
            // fills columns it lacks (Erros_Envio_SAT, ConsumivelID) with constants so that both
            // arms have the same column count.
            if (SAT)
            {
                queryCaixa = $@"
                                select distinct
	                                a.NF_NUMERO,
	                                m.DESC_ESPECIE_SERIE,
	                                l.ESPECIE_SERIE,
	                                m.NUMERO_MODELO_FISCAL,
	                                i.NATUREZA_DESCRICAO,
                                    a.CODIGO_FILIAL,	                                            
                                    c.FILIAL,
	                                a.INDICA_CONSUMIDOR_FINAL,
	                                a.EMISSAO,
	                                a.DATA_HORA_SAIDA,
	                                a.QTDE_TOTAL,
	                                a.VALOR_TOTAL,
	                                a.STATUS_NFE,
	                                a.CPF_CGC_ECF,
	                                a.SERIE_NF,
                                    SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                                DESC_SERIE_NF = l.DESCRICAO,
	                                a.DATA_SAIDA,
                                    CAST(a.OBS as VARCHAR(MAX)) as OBS,
                                    lvp.TERMINAL as terminal,
                                    a.chave_nfe,
                                    a.Erros_Envio_SAT,
	                                n.ID as ConsumivelID
                                from loja_nota_fiscal a (nolock)
	                                join lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
	                                LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
	                                JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                                LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                                    left join CONSUMIVEL n (nolock) on n.NF_NUMERO = a.NF_NUMERO and n.SERIE_NF = a.SERIE_NF
	                                LEFT JOIN LOJA_VENDA_PGTO LVP ON LVP.NUMERO_FISCAL_VENDA = A.NF_NUMERO AND LVP.SERIE_NF_SAIDA = A.SERIE_NF
                                where a.CODIGO_FILIAL = '{_manager.Config.CodLoja}' and  substring(a.serie_nf,1,1) != 'E'

                                union all

                                select 
	                                CAST(a.CF_NUMERO as VARCHAR(32)) as nf_numero,
	                                m.DESC_ESPECIE_SERIE,
	                                l.ESPECIE_SERIE,
	                                m.NUMERO_MODELO_FISCAL,
	                                i.NATUREZA_DESCRICAO,
                                    a.CODIGO_FILIAL,
	                                c.FILIAL,
	                                a.INDICA_CONSUMIDOR_FINAL,
	                                a.EMISSAO,
	                                a.DATA_HORA_SAIDA,
	                                a.QTDE_TOTAL,
	                                a.VALOR_TOTAL,
	                                a.STATUS_cFE as STATUS_nFE,
	                                a.CPF_CGC_ECF,
	                                a.SERIE_NF, 
                                    SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                                DESC_SERIE_NF = l.DESCRICAO,
	                                a.DATA_SAIDA,
                                    a.OBS,
                                    a.terminal,
                                    a.chave_cfe as chave_nfe,
                                    '' as Erros_Envio_SAT,
	                                null as ConsumivelID
	                            from LOJA_CF_SAT a (nolock)
					                join lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
					                LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
					                JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
					                LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                                where a.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";

            }
            else
            {
                // Without SAT, the query adds the contingency columns and keeps only notes whose
                // series code is numeric. The code used is COD_SERIE_SINTEGRA, falling back to
                // SERIE_NF when it is '00' or empty.
                queryCaixa = $@"
                                select distinct
	                                a.NF_NUMERO,
	                                m.DESC_ESPECIE_SERIE,
	                                l.ESPECIE_SERIE,
	                                m.NUMERO_MODELO_FISCAL,
	                                i.NATUREZA_DESCRICAO,
                                    a.CODIGO_FILIAL,	                                            
                                    c.FILIAL,
	                                a.INDICA_CONSUMIDOR_FINAL,
	                                a.EMISSAO,
	                                a.DATA_HORA_SAIDA,
	                                a.QTDE_TOTAL,
	                                a.VALOR_TOTAL,
	                                a.STATUS_NFE,
	                                a.CPF_CGC_ECF,
	                                a.SERIE_NF,
                                    a.Tipo_Emissao_NFE,
                                    a.DATA_CONTINGENCIA,
                                    a.JUSTIFICATIVA_CONTINGENCIA,
                                    SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                                DESC_SERIE_NF = l.DESCRICAO,
	                                a.DATA_SAIDA,
                                    CAST(a.OBS as VARCHAR(MAX)) as OBS,
                                    lvp.TERMINAL as terminal,
                                    a.chave_nfe,
                                    a.Erros_Envio_SAT,
	                                n.ID as ConsumivelID
                                from loja_nota_fiscal a (nolock)
	                                join lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
	                                LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
	                                JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                                LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                                    left join CONSUMIVEL n (nolock) on n.NF_NUMERO = a.NF_NUMERO and n.SERIE_NF = a.SERIE_NF
	                                LEFT JOIN LOJA_VENDA_PGTO LVP ON LVP.NUMERO_FISCAL_VENDA = A.NF_NUMERO AND LVP.SERIE_NF_SAIDA = A.SERIE_NF
                                where a.CODIGO_FILIAL = '{_manager.Config.CodLoja}' and ISNUMERIC(ISNULL(nullif(nullif(L.COD_SERIE_SINTEGRA, '00'), ''), L.SERIE_NF)) = 1";

            }
            // Unlike GetAllXml, these bounds keep the full date and time of the values passed in.
            var filtroAdicional = String.Empty;
            if (emissaoDe.HasValue)
                filtroAdicional += $" and emissao >= '{emissaoDe.Value.ToSqlString()}'";

            if (emissaoAte.HasValue)
                filtroAdicional += $" and emissao <= '{emissaoAte.Value.ToSqlString()}'";

            // The outer select keeps only the listed status codes and drops any note that has a
            // LogsEnvioSAT row with status 2 for the same number and series. The date clauses
            // start with " and", so they can be appended directly after the NOT EXISTS condition.
            queryCaixa = $@"select 
                                        * 
                                    from ({queryCaixa}) sub 
                                    where sub.STATUS_NFE in ('1', '2', '3','4') 
                                    and not exists(select null from LogsEnvioSAT where LogsEnvioSAT.NF_NUMERO = sub.NF_NUMERO and SeriaNF = sub.SERIE_NF and status = 2) 
                                    {filtroAdicional}
                                    order by DATA_SAIDA desc";

            var list_nf = ConvertDataList(_manager.SqlQuery(queryCaixa));
            return list_nf;
        }

        /// <summary>
        /// Delegates query building to GetQueryInutilizaveis and converts every returned row.
        /// </summary>
        public List<entities.NotaFiscal> GetAllInutilizaveis(string serie, string modelo, string numeroDe, string numeroAte)
        {
            var query = GetQueryInutilizaveis(serie, modelo, numeroDe, numeroAte);
            var list_nf = ConvertDataList(_manager.SqlQuery(query));
            return list_nf;
        }


        /// <summary>
        /// Counts the same rows that GetAll lists, by wrapping GetQueryAllList in a count. The
        /// result falls back to 0 when the scalar cannot be read as an integer.
        /// </summary>
        public int Count(
            string chaves,
            string cpf,
            DateTime? emissaoDe,
            DateTime? emissaoAte,
            decimal? totalDe,
            decimal? totalAte,
            string tipoNota,
            string statusNota)
        {
            var query = $"select count(0) from ({GetQueryAllList(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota)}) as subcount";
            // SqlQueryUniq returns a single value, and ToInt32(0) turns it into the count, with 0
            // as the fallback.
            var result = _manager.SqlQueryUniq(query).ToInt32(0);
            return result;
        }

        /// <summary>
        /// Loads the items of one note. When idLojaCfSat is given and SAT mode is on, the items are
        /// read from the SAT coupon tables instead.
        /// </summary>
        public List<entities.ItemNotaFiscal> GetItens(string nf_numero, string serie_nf, string idLojaCfSat = null)
        {
            String codloja = "";
            bool isSat = true;

            // Without a web session, the store code and SAT flag are read from the Config
            // parameters instead of _manager.Config. The flag counts as on only when the value,
            // trimmed and upper-cased, equals ".T.".
            if (System.Web.HttpContext.Current?.Session == null)
            {
                codloja = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
                var tabelaSAT = new Config().GetParametro("TabelaSat").ValorAtual;
                isSat = tabelaSAT.ToUpper().Trim() == ".T." ? true : false;
            }
            else
            {
                codloja = _manager.Config.CodLoja;
                isSat = _manager.Config.TabelaSat;
            }

            // The CEST code comes from the product's own CEST link when present. Otherwise the
            // query takes the first CEST mapped to the product's NCM classification. Photos are
            // returned as a base64 PNG data URI when stored content exists, and as the stored path
            // otherwise.
            var query = $@"
                 SELECT ISNULL( y.CODIGO_CEST, 
                               (select top 1 codigo_cest from
							                             TABELA_LX_NCM ncm 
							                            left join cest_ncm on CEST_NCM.ID_NCM = ncm.ID
							                            left join TABELA_LX_CEST on TABELA_LX_CEST.ID = CEST_NCM.ID_CEST
							                            where ncm.CODIGO_NCM = c.CLASSIF_FISCAL)
                                 ) as CODIGO_CEST, A.*, --(LCP.DESCONTO * QTDE_ITEM) AS DESCONTO_ITEM,
                                c.desc_produto, path_foto = CASE
		                WHEN d.CONTEUDO_FOTO IS NULL THEN
			                d.path_foto
		                ELSE
			                'data:image/png;base64,' + Cast(d.CONTEUDO_FOTO as nvarchar(MAX))
		                 END ,
                       isnull( a.codigo_barra, ''),
					   z.SUB_ITEM_SPED,
                       cast(a.CST_IBS_CBS as varchar(3)) CST_IBS_CBS,
                       cast(a.CCLASSTRIB as varchar(6)) CCLASSTRIB,
                       isnull(cei.RED_ALIQUOTA_CBS_IBS,0) RED_ALIQUOTA_CBS_IBS,
                        a.VALOR_DESCONTOS
                    FROM loja_nota_fiscal_item A (nolock)
                        left join produtos c  (nolock) on a.codigo_item = c.produto
                        left join produtos_foto d  on a.codigo_item = d.produto and d.numero_foto = 1
                        left join CADASTRO_ITEM_FISCAL cif (nolock) on cif.CODIGO_ITEM = A.CODIGO_ITEM
                        left join cest_ncm x (nolock) on c.ID_CEST_NCM = x.id
						left join TABELA_LX_CEST y  (nolock) on y.id = x.id_cest
		            	left join CTB_EXCECAO_IMPOSTO_ITEM z on z.id_excecao_imposto = a.id_excecao_imposto and z.id_imposto = 1
                        left join CTB_EXCECAO_IMPOSTO cei on cei.id_excecao_imposto = a.id_excecao_imposto
                       --JOIN CONSUMIVEL CONS (nolock) ON  CONS.NF_NUMERO = A.NF_NUMERO AND CONS.SERIE_NF = A.SERIE_NF
					   --JOIN LOJA_CONSUMIVEL_PRODUTO LCP (nolock) ON  LCP.ID_CONSUMIVEL = CONS.ID AND LCP.PRODUTO = c.PRODUTO		

                    WHERE A.Nf_NUMERO = '{nf_numero?.Replace("'", "''")}' 
                        AND A.CODIGO_FILIAL = '{codloja}'
						AND A.SERIE_NF = '{serie_nf?.Replace("'", "''")}'";

            // Replaces the item query entirely. Columns the mapping below reads but the SAT item
            // table lacks are supplied as empty strings or zeros, so the same mapping works for
            // both queries.
            if (!String.IsNullOrWhiteSpace(idLojaCfSat) && isSat)
            {
                query = $@"SELECT 
                    A.*,
                     0 AS VALOR_RATEIO_FRETE ,
                    '' as TRIBUT_ICMS,
                    '' as codigo_cest,
                    c.desc_produto,
                    path_foto = CASE
		                            WHEN d.CONTEUDO_FOTO IS NULL THEN d.path_foto
		                            ELSE 'data:image/png;base64,' + Cast(d.CONTEUDO_FOTO as nvarchar(MAX))
		                        END ,
                '' as codigo_barra,
                '' CST_IBS_CBS,
                '' CCLASSTRIB,
                0 as RED_ALIQUOTA_CBS_IBS
                FROM LOJA_CF_SAT_item A (nolock)
                join LOJA_CF_SAT b (nolock) on a.ID_LOJA_CF_SAT = b.ID_LOJA_CF_SAT and a.CODIGO_FILIAL = b.CODIGO_FILIAL
                left join produtos c (nolock) on a.codigo_item = c.produto
                left join produtos_foto d  on a.codigo_item = d.produto and d.numero_foto = 1
                left join CADASTRO_ITEM_FISCAL cif (nolock) on cif.CODIGO_ITEM = A.CODIGO_ITEM
                WHERE A.CODIGO_FILIAL = '{codloja}' and B.ID_LOJA_CF_SAT = '{idLojaCfSat.Replace("'", "''")}'";
            }

            var dados = _manager.SqlQuery(query);

            // Each row becomes an ItemNotaFiscal, with text fields right-trimmed. SUB_ITEM_SPED
            // and VALOR_DESCONTOS are read only if the column exists, because the SAT query does
            // not name them. ClassificacaoFiscal has its dots and dashes removed, so "6109.10.00"
            // becomes "61091000".
            var itens = (from item in dados.DataTable.Select().ToList()
                         select new entities.ItemNotaFiscal
                         {
                             Item = item["ITEM_IMPRESSAO"]?.ToString()?.TrimEnd(),
                             CCLASSTRIB = item["CCLASSTRIB"]?.ToString()?.TrimEnd(),
                             CST_IBS_CBS = item["CST_IBS_CBS"]?.ToString()?.TrimEnd(),
                             Subitem = item["SUB_ITEM_TAMANHO"].ToInt32(0),
                             ReducaoAliquota = item["RED_ALIQUOTA_CBS_IBS"].ToSingle(0f),
                             GTIN = item["codigo_barra"].ToString().TrimEnd(),
                             Codigo = item["CODIGO_ITEM"]?.ToString()?.TrimEnd(),
                             Nome = item["DESCRICAO_ITEM"]?.ToString()?.TrimEnd(),
                             CFOP = item["CODIGO_FISCAL_OPERACAO"]?.ToString()?.TrimEnd(),
                             ExcecaoImposto = item["ID_EXCECAO_IMPOSTO"]?.ToString()?.TrimEnd(),
                             Referencia = item["REFERENCIA"]?.ToString()?.TrimEnd(),
                             Unidade = item["UNIDADE"]?.ToString()?.TrimEnd(),
                             Quantidade = item["QTDE_ITEM"].ToInt32(0),
                             PrecoUnitario = item["PRECO_UNITARIO"].ToDecimal(decimal.Zero),
                             CodigoBeneficio = item.Table.Columns.Contains("SUB_ITEM_SPED") ? item["SUB_ITEM_SPED"].ToString() : "",
                             Desconto = item.Table.Columns.Contains("VALOR_DESCONTOS") ? item["VALOR_DESCONTOS"].ToDecimal(decimal.Zero) : 0,
                             Montante = item["VALOR_ITEM"].ToDecimal(decimal.Zero),
                             ClassificacaoFiscal = item["CLASSIF_FISCAL"]?.ToString()?.Replace(".", "").Replace("-", "").Trim(),
                             CST = item["TRIBUT_ICMS"].ToString(),
                             CodigoCest = item["CODIGO_CEST"].ToString(),
                             ValorFrete = item["VALOR_RATEIO_FRETE"].ToDecimal(decimal.Zero)
                         }).ToList();
            return itens;
        }

        /// <summary>
        /// Finds a note by its access key. It first searches the note query and falls back to the
        /// SAT coupon query only when nothing was found.
        /// </summary>
        public entities.NotaFiscal GetByChaveNFE(string chaveNFE)
        {
            var querycaixa = $@"select * from ({GetQuery()}) as sub where CHAVE_NFE = '{chaveNFE?.Replace("'", "''")}'";

            var nota = ConvertData(_manager.SqlQuery(querycaixa)).FirstOrDefault();

            if (nota == null)
            {
                // The IF EXISTS guard on sys.tables means the batch returns no result set on
                // databases without LOJA_CF_SAT, and RecCount is checked before converting. When
                // the key matches nothing, null is returned.
                querycaixa =
                    $@"
                    if (exists(select 1 from sys.tables where name = 'LOJA_CF_SAT'))
                        select * from ({GetQueryCFE()}) as sub where CHAVE_NFE = '{chaveNFE?.Replace("'", "''")}'";

                var result = _manager.SqlQuery(querycaixa);
                if (result.RecCount > 0)
                    nota = ConvertData(result).FirstOrDefault();
            }

            return nota;
        }
    }

}
