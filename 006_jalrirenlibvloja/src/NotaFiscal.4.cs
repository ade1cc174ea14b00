/*
 * Builds the SQL text that reads fiscal notes for the configured store (`_manager.Config.CodLoja`)
 * as data tables. `GetQueryCFE` reads `LOJA_CF_SAT` and renames its columns to the note-table
 * names. The list builders stack `loja_nota_fiscal`, `LOJA_CF_SAT` and `NOTA_FISCAL_INUTILIZACAO`
 * rows with `union all`. The item and search builders take a base query, wrap it as the subselect
 * `sub` and add a WHERE clause. Search filters are collected as fragments that each start with "
 * and "; the first five characters are cut off before wrapping. `_manager.Config.TabelaSat`
 * chooses which base query is used, and every inserted text value first goes through `SqlEscape`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Returns one row per `LOJA_CF_SAT` record joined to customer, store, payment, series and
        /// terminal data, with columns shaped so callers can filter on `nf_numero`, `serie_nf`,
        /// `CHAVE_NFE` and `TERMINAL`.
        /// </summary>
        private string GetQueryCFE()
        {
            // The literal columns (`''`, `0`, `null`) stand in for note fields that `LOJA_CF_SAT`
            // does not supply. The `_CFE` columns are aliased to `_NFE` names. Inner joins
            // (`lojas_varejo`, `CADASTRO_CLI_FOR`, `LOJA_VENDA_PGTO`, `SERIES_NF`,
            // `CTB_ESPECIE_SERIE`) drop records without a match, and each matching payment row
            // yields its own output row. `NATUREZA_OPERACAO_ATIVA = ABS(INATIVO - 1)` turns
            // `INATIVO` 1 into 0 and 0 into 1. The customer UF subquery keeps only `MAX(ID_UF)`
            // per UF, so a repeated UF does not duplicate rows. The store city drops the acute
            // accents on a, e, i, o and u, then is compared case-insensitively with the
            // municipality name.
            var query = string.Format(@"select
                '' as MOTIVACAO, 
                '' as FRETE,
                '' as FRETE_A_PAGAR,
                0 as  IndicaPresencial ,
                '' as seguro,
                '' as Erros_Envio_SAT,
                0 as valor_cancelado,
                0 as qtde_cancelada,
               -- a.Gerado_Procedure,
                a.ID_LOJA_CF_SAT,
	            a.CODIGO_FILIAL,
                a.CPF_CGC_ECF,
                c.FILIAL,
	            CAST(a.CF_NUMERO as VARCHAR(32)) as nf_numero,
	            a.SERIE_NF,
                SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	            a.CODIGO_CLIENTE,
                a.DATA_PARA_TRANSFERENCIA,
	            a.NATUREZA_OPERACAO_CODIGO,
	            a.EMISSAO,
	            a.DATA_SAIDA,
	            a.QTDE_TOTAL,
	            a.VALOR_TOTAL_ITENS,
	            a.DESCONTO,
	            a.ENCARGO,
	            a.VALOR_TOTAL,
                N.VALOR_TROCA,
	            a.OBS,
	            a.NOTA_IMPRESSA,
	            a.DATA_CANCELAMENTO,
	            a.NOTA_CANCELADA,
	            a.INDICA_CONSUMIDOR_FINAL,
	            a.TIPO_ORIGEM,
	            a.VALOR_IMPOSTO_AGREGAR,
	            a.CHAVE_CFE as CHAVE_NFE,
	            a.PROTOCOLO_AUTORIZACAO_CFE as PROTOCOLO_AUTORIZACAO_NFE,
	            a.DATA_AUTORIZACAO_CFE as DATA_AUTORIZACAO_NFE ,
	            a.STATUS_CFE as STATUS_NFE ,
	            a.LOG_STATUS_CFE,
	            a.MOTIVO_CANCELAMENTO_CFE,
	            a.TIPO_EMISSAO_CFE  as TIPO_EMISSAO_NFE,
	            a.FIN_EMISSAO_CFE as FIN_EMISSAO_NFE ,
	            a.PROTOCOLO_CANCELAMENTO_CFE as PROTOCOLO_CANCELAMENTO_NFE ,
	            a.OBS_INTERESSE_FISCO,
	            a.JUSTIFICATIVA_CONTINGENCIA,
	            a.DATA_CONTINGENCIA,
                a.urlnota,
	            a.INFORMACAO_COMPLEMENTAR,
	            a.VALOR_APROX_IMPOSTOS,
	            a.INDICA_PRESENCA_COMPRADOR,
	            a.UTC_EMISSAO,
                '' as MARCA_VOLUME,
                '' as Volumes,
                '' as peso_liquido,
                '1' as TIPO_VOLUME,
	            a.UTC_DATA_SAIDA,
	            a.DATA_HORA_EMISSAO,
	            a.DATA_HORA_SAIDA,
	            a.MOTIVO_CANCELAMENTO_CFE as MOTIVO_CANCELAMENTO_NFE,
	            b.CLIENTE_VAREJO,
                b.APELIDO,
                b.EMAIL,
                b.DDD,
                b.TELEFONE,
                b.ENDERECO,
                b.NUMERO,
                b.COMPLEMENTO,
                b.BAIRRO,
                b.CIDADE,
                b.UF,
                b.PAIS,
                b.CEP,
	            b.CPF_CGC,
				B.RG_IE,
				B.PF_PJ as CLIENTE_PF_PJ,
				H.COD_MUNICIPIO_IBGE,
				COD_UF_IBGE = SUBSTRING(H.COD_MUNICIPIO_IBGE, 1, 2),
                Razao_Social_Loja = d.razao_social ,
                FILIAL_ENDERECO = D.ENDERECO,
                FILIAL_NUMERO = D.NUMERO,
                FILIAL_COMPLEMENTO = D.COMPLEMENTO,
                FILIAL_BAIRRO = D.BAIRRO,
                FILIAL_CIDADE = D.CIDADE,
                FILIAL_UF = D.UF,
                FILIAL_PAIS = D.PAIS,
                FILIAL_CEP = D.CEP,
				FILIAL_COD_MUNICIPIO_IBGE = F.COD_MUNICIPIO_IBGE,
				FILIAL_COD_UF_IBGE = SUBSTRING(F.COD_MUNICIPIO_IBGE, 1, 2),
				CFOP = A.NATUREZA_OPERACAO_CODIGO,
                d.CGC_CPF,
                rgloja = d.rg_ie,
				I.NATUREZA_OPERACAO,
				J.INDICA_ENTRADA_SAIDA,
                NATUREZA_OPERACAO_ATIVA = ABS(I.INATIVO - 1),
                DESC_SERIE_NF = L.DESCRICAO,
				L.ESPECIE_SERIE,
                M.DESC_ESPECIE_SERIE,
				M.NUMERO_MODELO_FISCAL,
                K.TERMINAL,
                K.LANCAMENTO_CAIXA,
                O.IP,
                '' as peso_bruto,
                a.PDF_FILE,
                a.XML_NOTA,
                a.XML_NOTA_CANCELAMENTO,
                a.CFEEnviado,
                a.CFECancelamentoEnviado,
                '' as NATUREZA_DESCRICAO,
                O.CODIGO_IMPRESSORA,
				O.impressora,
                null as ConsumivelID,
                null as IDNotaComplementar
                ,N.ticket
	            from LOJA_CF_SAT a (nolock)
		            LEFT JOIN clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente 
					INNER JOIN lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
					INNER JOIN CADASTRO_CLI_FOR D (nolock) ON C.FILIAL = D.NOME_CLIFOR
					LEFT JOIN LCF_LX_UF E (nolock) ON rtrim(D.UF) = E.UF
					LEFT JOIN LCF_LX_MUNICIPIO F (nolock) ON E.ID_UF = F.ID_UF AND  REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
                    D.CIDADE , 'á', 'a'), 'é', 'e'), 'í', 'i'), 'ó', 'o'), 'ú', 'u')  COLLATE sql_latin1_general_cp1250_ci_as = replace(F.DESC_MUNICIPIO,'í' ,'i')  COLLATE sql_latin1_general_cp1250_ci_as
						LEFT JOIN ( select MAX(ID_UF) as id_uf, uf from LCF_LX_UF G (nolock)   group by g.uf ) as g on rtrim(B.UF) = G.UF
					LEFT JOIN LCF_LX_MUNICIPIO H (nolock) ON G.ID_UF = H.ID_UF AND B.CIDADE COLLATE sql_latin1_general_cp1250_ci_as = H.DESC_MUNICIPIO COLLATE sql_latin1_general_cp1250_ci_as
					LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
					LEFT JOIN CTB_LX_TIPO_OPERACAO J (nolock) ON I.CTB_TIPO_OPERACAO = J.CTB_TIPO_OPERACAO		
		            JOIN LOJA_VENDA_PGTO K (nolock) ON A.CODIGO_FILIAL = K.CODIGO_FILIAL AND A.GUID_VENDA_SAT = K.GUID_VENDA_SAT
					JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
				    JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                    LEFT JOIN LOJA_VENDA N (nolock) ON K.CODIGO_FILIAL = N.CODIGO_FILIAL AND K.TERMINAL = N.TERMINAL AND K.LANCAMENTO_CAIXA = N.LANCAMENTO_CAIXA
                    LEFT JOIN LOJA_TERMINAIS O (nolock) ON K.TERMINAL = O.TERMINAL AND A.CODIGO_FILIAL = O.CODIGO_FILIAL
                    
                    {0}
                ",  (System.Web.HttpContext.Current.Session != null && !string.IsNullOrWhiteSpace(_manager.Config.CodLoja)) ? " where a.CODIGO_FILIAL = '" + SqlEscape(_manager.Config.CodLoja) + "'" : " where 1 = 1 ");

            // The `{0}` slot holds either a store filter or "where 1 = 1". `HttpContext.Current`
            // is dereferenced, so this must run inside an ASP.NET request. With no session or a
            // blank `CodLoja`, every store's records are returned.
            return query;
        }

        /// <summary>
        /// Returns the `loja_nota_fiscal` rows and the `LOJA_CF_SAT` rows of the configured store
        /// in one `union all`, with the same columns in the same order.
        /// </summary>
        private string GetQueryList()
        {
            // Both branches, and the inutilização branch appended in `GetQueryAllList`, must keep
            // the same column count and order, because `union all` matches columns by position.
            // `EMISSAO` falls back to `Emissao` when the authorization date is null for notes, but
            // uses only `DATA_AUTORIZACAO_CFE` for SAT records. `EMISSAOFiltro` always carries the
            // raw emission date. A note with several `CONSUMIVEL` rows of the same number and
            // series appears once per row.
            var query = string.Format(@"select 
	                                            a.NF_NUMERO,
	                                            m.DESC_ESPECIE_SERIE,
	                                            l.ESPECIE_SERIE,
	                                            m.NUMERO_MODELO_FISCAL,
	                                            i.NATUREZA_DESCRICAO,
                                                a.CODIGO_FILIAL,	                                            
                                                c.FILIAL,
	                                            a.INDICA_CONSUMIDOR_FINAL,
	                                            EMISSAO = isnull(a.Data_Autorizacao_NFE, a.Emissao),
                                                EMISSAOFiltro = a.EMISSAO,
	                                            a.DATA_HORA_SAIDA,
	                                            a.QTDE_TOTAL,
	                                            a.VALOR_TOTAL,
	                                            a.STATUS_NFE,
	                                            a.CPF_CGC_ECF,
	                                            a.SERIE_NF,
                                                SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                                            DESC_SERIE_NF = l.DESCRICAO,
	                                            a.DATA_SAIDA,
                                                a.OBS,
                                                '' as terminal,
                                                a.chave_nfe,
                                                a.Erros_Envio_SAT,
	                                            n.ID as ConsumivelID
	                                            from loja_nota_fiscal a (nolock)
					                                join lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
					                                LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
					                                JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
					                                LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                                                    left join CONSUMIVEL n (nolock) on n.NF_NUMERO = a.NF_NUMERO and n.SERIE_NF = a.SERIE_NF
                                                where a.CODIGO_FILIAL = '{0}' 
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
	                                            EMISSAO = a.DATA_AUTORIZACAO_CFE,
                                                EMISSAOFiltro = a.EMISSAO,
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
                                                where a.CODIGO_FILIAL = '{0}' 
                                                ", SqlEscape(_manager.Config.CodLoja));
            // A null `CodLoja` makes `SqlEscape` return null, which `string.Format` writes as
            // empty text, so the filter becomes `CODIGO_FILIAL = ''`.
            return query;
        }

        /// <summary>
        /// Same column list as the first branch of `GetQueryList`, but it reads only
        /// `loja_nota_fiscal`. `GetQueryAllList` uses it when `TabelaSat` is off.
        /// </summary>
        private string GetQueryListLojaNotaFiscal()
        {
            // `terminal` and `Erros_Envio_SAT` are fixed empty strings, so this result lines up by
            // position with the other union branches.
            var query = string.Format(@"select 
	                                            a.NF_NUMERO,
	                                            m.DESC_ESPECIE_SERIE,
	                                            l.ESPECIE_SERIE,
	                                            m.NUMERO_MODELO_FISCAL,
	                                            i.NATUREZA_DESCRICAO,
                                                c.codigo_filial,
	                                            c.FILIAL,
	                                            a.INDICA_CONSUMIDOR_FINAL,
	                                            EMISSAO = isnull(a.Data_Autorizacao_NFE, a.EMISSAO),
                                                EMISSAOFiltro = a.EMISSAO,
	                                            a.DATA_HORA_SAIDA,
	                                            a.QTDE_TOTAL,
	                                            a.VALOR_TOTAL,
	                                            a.STATUS_NFE,
	                                            a.CPF_CGC_ECF,
	                                            a.SERIE_NF,
                                                SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                                            DESC_SERIE_NF = l.DESCRICAO,
	                                            a.DATA_SAIDA,
                                                a.OBS,
	                                            '' terminal,
	                                             a.chave_nfe,
	                                            Erros_Envio_SAT = '',
	                                            n.ID as ConsumivelID
	                                            from loja_nota_fiscal a (nolock)
					                                join lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
					                                LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
					                                JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
					                                LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                                                    left join CONSUMIVEL n (nolock) on n.NF_NUMERO = a.NF_NUMERO and n.SERIE_NF = a.SERIE_NF
                                                where a.CODIGO_FILIAL = '{0}'", SqlEscape(_manager.Config.CodLoja));
            return query;
        }

        /// <summary>
        /// Picks the SAT query when `serie_nf` is "59" or, after trimming and upper-casing, "CFE",
        /// and `TabelaSat` is on; otherwise it uses `GetQuery`. It then filters on number and
        /// series.
        /// </summary>
        private string GetQueryItem(string nf_numero, string serie_nf)
        {
            // `serie_nf` must not be null: any value other than "59" reaches `ToUpper`. For
            // example, serie " cfe " with `TabelaSat` true selects `GetQueryCFE`, and the filter
            // then compares `serie_nf` with " cfe " as given.
            var query = string.Format(@"select * from ({0}) as sub where nf_numero = '{1}' and serie_nf = '{2}'", (serie_nf == "59" || serie_nf.ToUpper().Trim() == "CFE") && _manager.Config.TabelaSat ? GetQueryCFE() : GetQuery(), SqlEscape(nf_numero), SqlEscape(serie_nf));
            return query;
        }

        /// <summary>
        /// Looks up a single note. SAT records are matched by key and terminal; other notes are
        /// matched by number and series.
        /// </summary>
        private string GetQueryItem(string nf_numero, string serie_nf, string terminal, string chave)
        {

            // The same SAT test is evaluated for all four slots, so they always agree. For the SAT
            // case the result is "where 1=1 and 1=1 and CHAVE_NFE = 'k' and TERMINAL = 't'", which
            // ignores `nf_numero` and `serie_nf`. Otherwise slot 3 is empty and the result is
            // "where nf_numero = 'n' and serie_nf = 's'".
            var query = string.Format(@"select * from ({0}) as sub where  {1} and {2}  {3} ",
                (serie_nf == "59" || serie_nf.ToUpper().Trim() == "CFE") && _manager.Config.TabelaSat ? GetQueryCFE() : GetQuery(),
                (serie_nf == "59" || serie_nf.ToUpper().Trim() == "CFE") && _manager.Config.TabelaSat ? " 1=1 " : " nf_numero =  '" + SqlEscape(nf_numero) + "' ",
                (serie_nf == "59" || serie_nf.ToUpper().Trim() == "CFE") && _manager.Config.TabelaSat ? " 1=1 " : " serie_nf = '" + SqlEscape(serie_nf) + "'",
                (serie_nf == "59" || serie_nf.ToUpper().Trim() == "CFE") && _manager.Config.TabelaSat ? " and CHAVE_NFE = '" + SqlEscape(chave) + "' and TERMINAL = '" + SqlEscape(terminal) + "' " : "");
            return query;
        }

        /// <summary>
        /// Search over the `GetQuery` result. Each non-empty or non-null argument adds one " and "
        /// condition; with no arguments the base query is returned unwrapped.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, string statusNota)
        {
            var query = GetQuery();
            string where = String.Empty;

            // The LIKE pattern comes from `ToSqlSearchKey` and is matched against number, customer
            // code, customer name, CPF/CNPJ and the emission date in style 103 (dd/mm/yyyy) joined
            // into one string.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and (convert(varchar(128), nf_numero) + codigo_cliente + cliente_varejo + cpf_cgc + convert(varchar(128), emissao, 103)) like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(cpf))
                where += string.Format(" and cpf_cgc = '{0}'", SqlEscape(cpf));

            // Date and total bounds are both inclusive. Their text comes from `ToSqlString` and is
            // placed inside quotes.
            if (emissaoDe.HasValue)
                where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            if (totalDe.HasValue)
                where += string.Format(" and valor_total >= '{0}'", totalDe.Value.ToSqlString());

            if (totalAte.HasValue)
                where += string.Format(" and valor_total <= '{0}'", totalAte.Value.ToSqlString());

            // `tipoNota` must be JSON array text; `GetTipoNota` appends an OR group of model
            // numbers.
            if (!string.IsNullOrWhiteSpace(tipoNota))
            {
                where = GetTipoNota(tipoNota, where);
            }
            if (!string.IsNullOrWhiteSpace(statusNota))
                where += string.Format(" and status_nfe = '{0}'", SqlEscape(statusNota));

            // Every fragment begins with " and " (five characters), so `Substring(5)` leaves a
            // valid condition list. For example, " and cpf_cgc = '1'" becomes "cpf_cgc = '1'".
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                query = string.Format(@"select * from ({0}) as sub where {1}", query, where);
            }

            return query;
        }

        /// <summary>
        /// Returns notes whose `STATUS_NFE` is '4', optionally narrowed by number range, series and
        /// fiscal model.
        /// </summary>
        private string GetQueryInutilizaveis(string serie, string modelo, string numeroDe, string numeroAte)
        {
            var query = GetQuery();
            string where = string.Empty;

            where += " and STATUS_NFE = '4' ";
            // `nf_numero` is cast to int, so the range is numeric: "9" falls below a lower bound
            // of "10" instead of sorting after it as text would.
            if (!string.IsNullOrWhiteSpace(numeroDe))
                where += string.Format(" and cast(nf_numero as int) >= '{0}' ", SqlEscape(numeroDe));

            if (!string.IsNullOrWhiteSpace(numeroAte))
                where += string.Format(" and cast(nf_numero as int) <= '{0}' ", SqlEscape(numeroAte));

            if (!string.IsNullOrWhiteSpace(serie))
                where += string.Format(" and SERIE_NF = '{0}' ", SqlEscape(serie));

            if (!string.IsNullOrWhiteSpace(modelo))
                where += string.Format(" and NUMERO_MODELO_FISCAL = '{0}'", SqlEscape(modelo));

            // The status condition is always added first, so `where` is never empty here and the
            // query is always wrapped.
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                query = string.Format(@"select * from ({0}) as sub where {1}", query, where);
            }

            return query;

        }

        /// <summary>
        /// Listing search. The base list (SAT union or notes only, chosen by `TabelaSat`) gets an
        /// extra `union all` branch with inutilização records, and the filters are applied over the
        /// combined rows.
        /// </summary>
        private string GetQueryAllList(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, string statusNota)
        {
            var query = _manager.Config.TabelaSat ? GetQueryList() : GetQueryListLojaNotaFiscal();
            // The inutilização branch fills the note columns with constants: status 59, zero
            // quantity and total, and `OBS` taken from `MOTIVO`. The NOT EXISTS checks hide a
            // record when `LOJA_NOTA_FISCAL` or `LOJA_CF_SAT` has the same number (compared as
            // int, so "007" equals "7"), series and model. Those subqueries match on number,
            // series and model only.
            query = query + @"
                        union all
                        select 
	                        NF_NUMERO,
	                        M.DESC_ESPECIE_SERIE,
	                        l.ESPECIE_SERIE,
	                        m.NUMERO_MODELO_FISCAL,
	                        NATUREZA_DESCRICAO = 'PROTOCOLO DE INUTILIZAÇÃO',
	                        A.CODIGO_FILIAL,
	                        B.FILIAL,
	                        INDICA_CONSUMIDOR_FINAL = 1,
	                        EMISSAO = A.EMISSAO_INUTILIZACAO,
EMISSAOFiltro = a.EMISSAO_INUTILIZACAO,
	                        DATA_HORA_SAIDA = A.EMISSAO_INUTILIZACAO,
	                        QTDE_TOTAL = 0,
	                        VALOR_TOTAL = 0,
	                        STATUS_nFE = 59,
	                        CPF_CGC_ECF = NULL,
	                        a.SERIE_NF, 
                            SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                        DESC_SERIE_NF = l.DESCRICAO,
	                        DATA_SAIDA = A.EMISSAO_INUTILIZACAO,
                            OBS = A.MOTIVO,
                            terminal = NULL,
                            CHAVE_NFE = NULL,
                            Erros_Envio_SAT = '',
	                        ConsumivelID = null
                        from [NOTA_FISCAL_INUTILIZACAO] A
	                        INNER JOIN LOJAS_VAREJO B ON A.CODIGO_FILIAL = B.CODIGO_FILIAL
	                        INNER JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                        LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                        where A.CODIGO_FILIAL = '" + SqlEscape(_manager.Config.CodLoja) + @"'
	                        and NOT EXISTS (select top (1) 0 from LOJA_NOTA_FISCAL where CAST(nf_numero as INT) = CAST(a.nf_numero as INT) and SERIE_NF = A.SERIE_NF and NUMERO_MODELO_FISCAL = m.NUMERO_MODELO_FISCAL)
	                        and NOT EXISTS (select top (1) 0 from LOJA_CF_SAT where CAST(CF_NUMERO as INT) = CAST(a.nf_numero as INT) and SERIE_NF = A.SERIE_NF and NUMERO_MODELO_FISCAL = m.NUMERO_MODELO_FISCAL)";

            var where = string.Empty;

            // `ISNULL` stops a null CPF or date from turning the whole concatenation null, which
            // would keep LIKE from matching the row.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and (convert(varchar(128), nf_numero) + ISNULL(CPF_CGC_ECF, '') + ISNULL(convert(varchar(128), emissao, 103), '')) like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(cpf))
                where += string.Format(" and CPF_CGC_ECF = '{0}'", SqlEscape(cpf));

            // This overload filters dates on `EMISSAOFiltro`, the raw emission date. The `EMISSAO`
            // column may instead hold the authorization date.
            if (emissaoDe.HasValue)
                where += string.Format(" and EMISSAOFiltro >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and EMISSAOFiltro <= '{0}'", emissaoAte.Value.ToSqlString());

            if (totalDe.HasValue)
                where += string.Format(" and valor_total >= '{0}'", totalDe.Value.ToSqlString());

            if (totalAte.HasValue)
                where += string.Format(" and valor_total <= '{0}'", totalAte.Value.ToSqlString());

            if (!string.IsNullOrWhiteSpace(tipoNota))
            {
                where = GetTipoNota(tipoNota, where);
            }

            // Inutilização rows carry status 59, so any other status value leaves them out.
            if (!string.IsNullOrWhiteSpace(statusNota))
                where += string.Format(" and status_nfe = '{0}'", SqlEscape(statusNota));

            // Strips the leading " and " exactly as in `GetQueryAll`; with no filters the union is
            // returned without a WHERE.
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                query = string.Format(@"select * from ({0}) as sub where {1}", query, where);
            }

            return query;
        }

        /// <summary>
        /// Same as the overload above, but it accepts several statuses, filters dates on `emissao`
        /// rather than `EMISSAOFiltro`, and leaves `OBS` empty on inutilização rows.
        /// </summary>
        private string GetQueryAllList(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, List<string> statusNota)
        {
            var query = _manager.Config.TabelaSat ? GetQueryList() : GetQueryListLojaNotaFiscal();
            // This branch must keep the same column order as the base list branches, or `union
            // all` will misalign or reject it.
            query = query + @"
                        union all
                        select 
	                        NF_NUMERO,
	                        M.DESC_ESPECIE_SERIE,
	                        l.ESPECIE_SERIE,
	                        m.NUMERO_MODELO_FISCAL,
	                        NATUREZA_DESCRICAO = 'PROTOCOLO DE INUTILIZAÇÃO',
	                        A.CODIGO_FILIAL,
	                        B.FILIAL,
	                        INDICA_CONSUMIDOR_FINAL = 1,
	                        EMISSAO = A.EMISSAO_INUTILIZACAO,
	                        EMISSAOFiltro = a.EMISSAO_INUTILIZACAO,
	                        DATA_HORA_SAIDA = A.EMISSAO_INUTILIZACAO,
	                        QTDE_TOTAL = 0,
	                        VALOR_TOTAL = 0,
	                        STATUS_nFE = 59,
	                        CPF_CGC_ECF = NULL,
	                        a.SERIE_NF, 
                            SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	                        DESC_SERIE_NF = l.DESCRICAO,
	                        DATA_SAIDA = A.EMISSAO_INUTILIZACAO,
                            OBS = '',
                            terminal = NULL,
                            CHAVE_NFE = NULL,
                            Erros_Envio_SAT = '',
	                        ConsumivelID = null
                        from [NOTA_FISCAL_INUTILIZACAO] A
	                        INNER JOIN LOJAS_VAREJO B ON A.CODIGO_FILIAL = B.CODIGO_FILIAL
	                        INNER JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
	                        LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                        where A.CODIGO_FILIAL = '" + SqlEscape(_manager.Config.CodLoja) + @"'
	                        and NOT EXISTS (select top (1) 0 from LOJA_NOTA_FISCAL where CAST(nf_numero as INT) = CAST(a.nf_numero as INT) and SERIE_NF = A.SERIE_NF and NUMERO_MODELO_FISCAL = m.NUMERO_MODELO_FISCAL)
	                        and NOT EXISTS (select top (1) 0 from LOJA_CF_SAT where CAST(CF_NUMERO as INT) = CAST(a.nf_numero as INT) and SERIE_NF = A.SERIE_NF and NUMERO_MODELO_FISCAL = m.NUMERO_MODELO_FISCAL)";
            var where = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and (convert(varchar(128), nf_numero) + ISNULL(CPF_CGC_ECF, '') + ISNULL(convert(varchar(128), emissao, 103), '')) like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(cpf))
                where += string.Format(" and CPF_CGC_ECF = '{0}'", SqlEscape(cpf));

            // `emissao` is the authorization date when one exists (falling back to emission for
            // notes), so results can differ from the `EMISSAOFiltro` overload.
            if (emissaoDe.HasValue)
                where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            if (totalDe.HasValue)
                where += string.Format(" and valor_total >= '{0}'", totalDe.Value.ToSqlString());

            if (totalAte.HasValue)
                where += string.Format(" and valor_total <= '{0}'", totalAte.Value.ToSqlString());

            if (!string.IsNullOrWhiteSpace(tipoNota))
            {
                where = GetTipoNota(tipoNota, where);
            }

            // A null or empty list adds no status filter.
            if (statusNota != null && statusNota.Count > 0)
            {
                // Each status is escaped and quoted. For example, ["1","2"] gives " and status_nfe
                // in ('1','2')".
                var temp = string.Join(",", statusNota.Select(s => "'" + SqlEscape(s) + "'"));
                where += string.Format(" and status_nfe in ({0})", temp);
            }

            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                query = string.Format(@"select * from ({0}) as sub where {1}", query, where);
            }

            return query;
        }

        /// <summary>
        /// Appends an OR group of `numero_modelo_fiscal` comparisons, one per array element, to
        /// `where` and returns the new string.
        /// </summary>
        private static string GetTipoNota(string tipoNota, string where)
        {
            // Wraps the text as `{Data:...}`, which Json.NET accepts with an unquoted property
            // name. If `tipoNota` is not valid JSON, `Parse` throws.
            var parsedTipoNota = Newtonsoft.Json.Linq.JObject.Parse("{Data:" + tipoNota + "}");
            // The cast throws `InvalidCastException` when `tipoNota` is an object or a scalar
            // instead of an array.
            var c = (Newtonsoft.Json.Linq.JArray)parsedTipoNota["Data"];

            string tipoDocStr = "";

            foreach (var numeroModelo in c)
            {
                // The first element opens " and (" and later elements join with " OR ". For
                // example, ["1","2"] gives " and ( numero_modelo_fiscal = '1' OR
                // numero_modelo_fiscal = '2')".
                tipoDocStr += tipoDocStr == "" ? " and (" : " OR ";
                // For a string token, `ToString` yields the raw value without JSON quotes, so the
                // SQL literal gets single quotes only.
                tipoDocStr += string.Format(" numero_modelo_fiscal = '{0}'", SqlEscape(numeroModelo.ToString()));
            }

            // An empty array leaves `where` unchanged, so no unmatched parenthesis is produced.
            if (tipoDocStr != "")
                where = where + tipoDocStr + ")";
            return where;
        }

        /// <summary>
        /// Doubles each apostrophe so the value fits inside a single-quoted SQL literal; null stays
        /// null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            // For example, O'Neil becomes O''Neil, which SQL reads back as O'Neil.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
