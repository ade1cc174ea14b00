/*
 * Builds the SQL text that reads one branch's store fiscal notes. Each note is joined with its
 * customer, the branch's registry and municipality, the operation nature, the series, the payment
 * and sale records, the terminal, and the cancellation and exchange queues. Both methods resolve
 * the branch code the same way: from the session manager's config, or from a configuration
 * parameter when there is no session. They then double its single quotes and place it in the
 * closing where clause. The two queries share most of their select list and joins, so a change
 * there usually has to be made in both. Neither method runs the query; each only returns text.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        #region Protected
        /// <summary>
        /// Returns the variant without the CONSUMIVEL and LOJA_NF_COMPLEMENTAR joins, so it has no
        /// ConsumivelID or IDNotaComplementar column; it reads IndicaPresencial and
        /// GERADO_PROCEDURE unqualified. The customer's city is matched to its municipality after
        /// TRANSLATE folds accented letters and cedilla to plain letters on both sides. For
        /// example, São Paulo and Sao Paulo both become Sao Paulo, so the IBGE columns fill even
        /// when accents differ.
        /// </summary>
        string GetQueryCustom()
        {
            string filial = "";
            // Without a session the per-user manager cannot supply the branch, so the current
            // value of the PKT_LOJA_VENDA parameter is read instead; with a session, the manager's
            // CodLoja is used.
            if (HttpContext.Current.Session == null)
            {
                // A null here or from CodLoja becomes an empty string below, and the where clause
                // then matches only notes whose branch code is empty.
                filial = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
            }
            else
                filial = _manager.Config.CodLoja;

            // Doubling single quotes keeps the value inside the quoted SQL literal it is formatted
            // into, so a code such as A'B is written as 'A''B'.
            filial = (filial ?? "").Replace("'", "''");

            // The inner joins to lojas_varejo, CADASTRO_CLI_FOR (matched on the branch name, not
            // its code) and SERIES_NF drop any note lacking those rows. Every other join is LEFT,
            // so missing customer, payment or queue data leaves NULL columns. Joins that can match
            // several rows per note, such as LOJA_VENDA_PGTO, Fila_Notas_Cancelamento,
            // LOJA_VENDA_TROCA and Loja_Saidas, repeat the note once per match. NOLOCK makes the
            // reads skip shared locks, so rows still being written may be returned.
            string query = string.Format(@"select 
	            a.CODIGO_FILIAL,
                a.CPF_CGC_ECF,
                c.FILIAL,
	            a.NF_NUMERO,
	            a.SERIE_NF,
                SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	            a.CODIGO_CLIENTE,
                a.DATA_PARA_TRANSFERENCIA,
	            a.COD_CLIFOR,
	            a.NATUREZA_OPERACAO_CODIGO,
	            a.EMISSAO,
	            a.DATA_SAIDA,
	            a.RECEBIMENTO,
	            a.QTDE_TOTAL,
	            a.PESO_LIQUIDO,
	            a.PESO_BRUTO,
	            a.VOLUMES,
	            a.TIPO_VOLUME,
	            a.MARCA_VOLUME,
	            a.FRETE,
	            a.SEGURO,
	            a.FRETE_A_PAGAR,
	            a.VALOR_TOTAL_ITENS,
	            a.DESCONTO,
	            a.ENCARGO,
	            a.VALOR_TOTAL,
                N.VALOR_TROCA,
	            a.OBS,
	            a.NOTA_IMPRESSA,
	            a.TRANSP_RAZAO_SOCIAL,
	            a.TRANSP_UF,
	            a.TRANSP_CIDADE,
	            a.TRANSP_CGC,
	            a.TRANSP_INSCRICAO,
	            a.TRANSP_ENDERECO,
	            a.DATA_CANCELAMENTO,
	            a.QTDE_CANCELADA,
	            a.VALOR_CANCELADO,
	            a.NOTA_CANCELADA,
	            a.INDICA_CONSUMIDOR_FINAL,
	            a.TIPO_ORIGEM,
	            a.VALOR_IMPOSTO_AGREGAR,
	            a.EMPRESA,
	            a.SEQUENCIAL_UNICO,
	            a.CHAVE_NFE,
	            a.PROTOCOLO_AUTORIZACAO_NFE,
	            a.DATA_AUTORIZACAO_NFE,
	            a.GERAR_AUTOMATICO,
	            a.STATUS_NFE,
	            a.LOG_STATUS_NFE,
	            a.MOTIVO_CANCELAMENTO_NFE,
	            a.PRIORIZACAO,
	            a.TIPO_EMISSAO_NFE,
	            a.FIN_EMISSAO_NFE,
	            a.REGISTRO_DPEC,
	            a.PIN,
	            a.DATA_REGISTRO_DPEC,
	            a.PROTOCOLO_CANCELAMENTO_NFE,
	            a.TRANSP_PF_PJ,
	            a.OBS_INTERESSE_FISCO,
	            a.JUSTIFICATIVA_CONTINGENCIA,
	            a.DATA_CONTINGENCIA,
	            a.NF_NUMERO_REFERENCIADA,
	            a.SERIE_NF_REFERENCIADA,
	            a.LX_STATUS_NOTA_FISCAL,
                a.urlnota,
	            a.INFORMACAO_COMPLEMENTAR,
	            a.VALOR_APROX_IMPOSTOS,
	            a.INDICA_PRESENCA_COMPRADOR,
	            a.UTC_EMISSAO,
	            a.UTC_DATA_SAIDA,
	            a.DATA_HORA_EMISSAO,
	            a.DATA_HORA_SAIDA,
	            a.UTC_DATA_AUTORIZACAO_NFE,
	            a.TRANSPORTADORA,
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
                a.PDF_FILE,
                IndicaPresencial = isnull(IndicaPresencial,a.INDICA_PRESENCA_COMPRADOR),
                a.XML_NOTA,
                a.XML_NOTA_CANCELAMENTO,
                a.CFEEnviado,
                a.CFECancelamentoEnviado,
                MOTIVACAO = case when (fnc.RESULTADO <> '1') then fnc.RESULTADO 
							     when (lvt.MOTIVO  is not null) then lvt.MOTIVO 
							else NULL end,
                '' as NATUREZA_DESCRICAO,
                O.CODIGO_IMPRESSORA,
                N.ticket,
                a.Erros_Envio_SAT,
				O.impressora,
                --comp.ID as IDNotaComplementar,
                x.romaneio_produto, 
                GERADO_PROCEDURE
	            from loja_nota_fiscal a (nolock)
		            LEFT JOIN clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente 
					JOIN lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
					JOIN CADASTRO_CLI_FOR D (nolock) ON C.FILIAL = D.NOME_CLIFOR
					LEFT JOIN LCF_LX_UF E (nolock) ON rtrim(D.UF) = E.UF
					LEFT JOIN LCF_LX_MUNICIPIO F (nolock) 
ON E.ID_UF = F.ID_UF 
AND REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
    D.CIDADE COLLATE Latin1_General_CI_AI, 'á', 'a'), 
    'é', 'e'), 'í', 'i'), 'ó', 'o'), 'ú', 'u') 
COLLATE Latin1_General_CI_AI 
= replace(F.DESC_MUNICIPIO,'í' ,'i') 
COLLATE Latin1_General_CI_AI
					LEFT JOIN ( select MAX(ID_UF) as id_uf, uf from LCF_LX_UF G (nolock)   group by g.uf ) as g on rtrim(B.UF) = G.UF
					LEFT JOIN LCF_LX_MUNICIPIO H (nolock) ON G.ID_UF = H.ID_UF AND TRANSLATE(B.CIDADE, 'ÁÀÂÃÉÈÊÍÌÎÓÒÔÕÚÙÛÇáàâãéèêíìîóòôõúùûç', 'AAAAEEEIIIOOOOUUUCaaaaeeeiiioooouuuc') COLLATE sql_latin1_general_cp1250_ci_as = TRANSLATE(H.DESC_MUNICIPIO, 'ÁÀÂÃÉÈÊÍÌÎÓÒÔÕÚÙÛÇáàâãéèêíìîóòôõúùûç', 'AAAAEEEIIIOOOOUUUCaaaaeeeiiioooouuuc') COLLATE sql_latin1_general_cp1250_ci_as
					LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
					LEFT JOIN CTB_LX_TIPO_OPERACAO J (nolock) ON I.CTB_TIPO_OPERACAO = J.CTB_TIPO_OPERACAO		
		            LEFT JOIN LOJA_VENDA_PGTO K (nolock) ON A.CODIGO_FILIAL = K.CODIGO_FILIAL AND A.NF_NUMERO = K.NUMERO_FISCAL_VENDA AND A.SERIE_NF = K.SERIE_NF_SAIDA
					JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
					LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                    LEFT JOIN LOJA_VENDA N  (nolock) ON K.CODIGO_FILIAL = N.CODIGO_FILIAL AND K.TERMINAL = N.TERMINAL AND K.LANCAMENTO_CAIXA = N.LANCAMENTO_CAIXA
                    LEFT JOIN LOJA_TERMINAIS O (nolock) ON K.TERMINAL = O.TERMINAL AND A.CODIGO_FILIAL = O.CODIGO_FILIAL
                    LEFT JOIN Fila_Notas_Cancelamento fnc (nolock) ON fnc.NF_NUMERO  = a.NF_NUMERO and fnc.CODIGO_FILIAL = a.CODIGO_FILIAL and fnc.SERIE_NF = a.SERIE_NF
                    LEFT JOIN LOJA_VENDA_TROCA lvt (nolock) ON lvt.NF_NUMERO_TROCA  = a.NF_NUMERO and lvt.CODIGO_FILIAL = a.CODIGO_FILIAL and lvt.SERIE_NF_TROCA = a.SERIE_NF
                    --left join CONSUMIVEL cons  (nolock) on cons.NF_NUMERO = a.NF_NUMERO and cons.SERIE_NF = a.SERIE_NF
                    --left join LOJA_NF_COMPLEMENTAR comp  (nolock) on comp.NF_NUMERO_GERADO = a.NF_NUMERO and comp.SERIE_NF_ORIGEM = a.SERIE_NF and  a.CODIGO_FILIAL = comp.FILIAL_NF_ORIGEM
                    left join Loja_Saidas x  (nolock) on x.numero_nf_transferencia = a.NF_NUMERO and x.serie_nf = a.SERIE_NF and  c.filial = x.filial
                where a.CODIGO_FILIAL= '{0}'", filial);

            // string.Format builds the text with the branch code as its only placeholder, so any
            // literal brace added to the SQL must be written doubled.
            return query;
        }
        /// <summary>
        /// Returns the variant that also joins CONSUMIVEL by note number and series, and
        /// LOJA_NF_COMPLEMENTAR by generated note, origin series and origin branch, which exposes
        /// ConsumivelID and IDNotaComplementar. It compares the customer's city with the
        /// municipality name directly under an accent-sensitive, case-insensitive collation, so a
        /// name that differs only in accents leaves the customer IBGE columns NULL. In both
        /// variants the G subquery keeps the highest ID_UF per state, so a state listed twice
        /// yields one match.
        /// </summary>
        private string GetQuery()
        {
            string filial = "";
            // Same branch resolution as in GetQueryCustom: the session manager first, otherwise
            // the PKT_LOJA_VENDA parameter.
            if (HttpContext.Current.Session == null)
            {
                filial = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
            }
            else
                filial = _manager.Config.CodLoja;

            // An empty or null code still yields a valid literal, and embedded quotes are doubled
            // as in GetQueryCustom.
            filial = (filial ?? "").Replace("'", "''");

            // COD_UF_IBGE and FILIAL_COD_UF_IBGE take the first two characters of the municipality
            // code, so a code beginning 35 yields 35. NATUREZA_OPERACAO_ATIVA inverts INATIVO: 1
            // gives ABS(0)=0 and 0 gives ABS(-1)=1. MOTIVACAO takes the cancellation queue's
            // RESULTADO when it is not '1', then the exchange MOTIVO, otherwise NULL; a NULL
            // RESULTADO fails the <> test and falls through. IndicaPresencial uses CONSUMIVEL's
            // flag when a consumable row matched, else the note's INDICA_PRESENCA_COMPRADOR.
            string query = string.Format(@"select 
	            a.CODIGO_FILIAL,
                a.CPF_CGC_ECF,
                c.FILIAL,
	            a.NF_NUMERO,
	            a.SERIE_NF,
                SERIE_SINTEGRA = L.COD_SERIE_SINTEGRA,
	            a.CODIGO_CLIENTE,
                a.DATA_PARA_TRANSFERENCIA,
	            a.COD_CLIFOR,
	            a.NATUREZA_OPERACAO_CODIGO,
	            a.EMISSAO,
	            a.DATA_SAIDA,
	            a.RECEBIMENTO,
	            a.QTDE_TOTAL,
	            a.PESO_LIQUIDO,
	            a.PESO_BRUTO,
	            a.VOLUMES,
	            a.TIPO_VOLUME,
	            a.MARCA_VOLUME,
	            a.FRETE,
	            a.SEGURO,
	            a.FRETE_A_PAGAR,
	            a.VALOR_TOTAL_ITENS,
	            a.DESCONTO,
	            a.ENCARGO,
	            a.VALOR_TOTAL,
                N.VALOR_TROCA,
	            a.OBS,
	            a.NOTA_IMPRESSA,
	            a.TRANSP_RAZAO_SOCIAL,
	            a.TRANSP_UF,
	            a.TRANSP_CIDADE,
	            a.TRANSP_CGC,
	            a.TRANSP_INSCRICAO,
	            a.TRANSP_ENDERECO,
	            a.DATA_CANCELAMENTO,
	            a.QTDE_CANCELADA,
	            a.VALOR_CANCELADO,
	            a.NOTA_CANCELADA,
	            a.INDICA_CONSUMIDOR_FINAL,
	            a.TIPO_ORIGEM,
	            a.VALOR_IMPOSTO_AGREGAR,
	            a.EMPRESA,
	            a.SEQUENCIAL_UNICO,
	            a.CHAVE_NFE,
	            a.PROTOCOLO_AUTORIZACAO_NFE,
	            a.DATA_AUTORIZACAO_NFE,
	            a.GERAR_AUTOMATICO,
	            a.STATUS_NFE,
	            a.LOG_STATUS_NFE,
	            a.MOTIVO_CANCELAMENTO_NFE,
	            a.PRIORIZACAO,
	            a.TIPO_EMISSAO_NFE,
	            a.FIN_EMISSAO_NFE,
	            a.REGISTRO_DPEC,
	            a.PIN,
	            a.DATA_REGISTRO_DPEC,
	            a.PROTOCOLO_CANCELAMENTO_NFE,
	            a.TRANSP_PF_PJ,
	            a.OBS_INTERESSE_FISCO,
	            a.JUSTIFICATIVA_CONTINGENCIA,
	            a.DATA_CONTINGENCIA,
	            a.NF_NUMERO_REFERENCIADA,
	            a.SERIE_NF_REFERENCIADA,
	            a.LX_STATUS_NOTA_FISCAL,
                a.urlnota,
	            a.INFORMACAO_COMPLEMENTAR,
	            a.VALOR_APROX_IMPOSTOS,
	            a.INDICA_PRESENCA_COMPRADOR,
	            a.UTC_EMISSAO,
	            a.UTC_DATA_SAIDA,
	            a.DATA_HORA_EMISSAO,
	            a.DATA_HORA_SAIDA,
	            a.UTC_DATA_AUTORIZACAO_NFE,
	            a.TRANSPORTADORA,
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
                cons.ID as ConsumivelID,
                a.PDF_FILE,
                IndicaPresencial = isnull(cons.IndicaPresencial,a.INDICA_PRESENCA_COMPRADOR),
                a.XML_NOTA,
                a.XML_NOTA_CANCELAMENTO,
                a.CFEEnviado,
                a.CFECancelamentoEnviado,
                MOTIVACAO = case when (fnc.RESULTADO <> '1') then fnc.RESULTADO 
							     when (lvt.MOTIVO  is not null) then lvt.MOTIVO 
							else NULL end,
                '' as NATUREZA_DESCRICAO,
                O.CODIGO_IMPRESSORA,
                N.ticket,
                a.Erros_Envio_SAT,
				O.impressora,
                comp.ID as IDNotaComplementar,
                x.romaneio_produto
	            from loja_nota_fiscal a (nolock)
		            LEFT JOIN clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente 
					JOIN lojas_varejo c (nolock) on a.codigo_filial = c.codigo_filial
					JOIN CADASTRO_CLI_FOR D (nolock) ON C.FILIAL = D.NOME_CLIFOR
					LEFT JOIN LCF_LX_UF E (nolock) ON rtrim(D.UF) = E.UF
					LEFT JOIN LCF_LX_MUNICIPIO F (nolock) 
                    ON E.ID_UF = F.ID_UF 
                    AND REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(
                        D.CIDADE COLLATE Latin1_General_CI_AI, 'á', 'a'), 
                        'é', 'e'), 'í', 'i'), 'ó', 'o'), 'ú', 'u') 
                    COLLATE Latin1_General_CI_AI 
                    = replace(F.DESC_MUNICIPIO,'í' ,'i') 
                    COLLATE Latin1_General_CI_AI
					LEFT JOIN ( select MAX(ID_UF) as id_uf, uf from LCF_LX_UF G (nolock)   group by g.uf ) as g on rtrim(B.UF) = G.UF
					LEFT JOIN LCF_LX_MUNICIPIO H (nolock) ON G.ID_UF = H.ID_UF AND B.CIDADE COLLATE sql_latin1_general_cp1250_ci_as = H.DESC_MUNICIPIO COLLATE sql_latin1_general_cp1250_ci_as
					LEFT JOIN LOJAS_NATUREZA_OPERACAO I (nolock) ON A.NATUREZA_OPERACAO_CODIGO = I.NATUREZA_OPERACAO_CODIGO
					LEFT JOIN CTB_LX_TIPO_OPERACAO J (nolock) ON I.CTB_TIPO_OPERACAO = J.CTB_TIPO_OPERACAO		
		            LEFT JOIN LOJA_VENDA_PGTO K (nolock) ON A.CODIGO_FILIAL = K.CODIGO_FILIAL AND A.NF_NUMERO = K.NUMERO_FISCAL_VENDA AND A.SERIE_NF = K.SERIE_NF_SAIDA
					JOIN SERIES_NF L (nolock) ON A.SERIE_NF = L.SERIE_NF
					LEFT JOIN CTB_ESPECIE_SERIE M (nolock) ON L.ESPECIE_SERIE = M.ESPECIE_SERIE
                    LEFT JOIN LOJA_VENDA N  (nolock) ON K.CODIGO_FILIAL = N.CODIGO_FILIAL AND K.TERMINAL = N.TERMINAL AND K.LANCAMENTO_CAIXA = N.LANCAMENTO_CAIXA
                    LEFT JOIN LOJA_TERMINAIS O (nolock) ON K.TERMINAL = O.TERMINAL AND A.CODIGO_FILIAL = O.CODIGO_FILIAL
                    LEFT JOIN Fila_Notas_Cancelamento fnc (nolock) ON fnc.NF_NUMERO  = a.NF_NUMERO and fnc.CODIGO_FILIAL = a.CODIGO_FILIAL and fnc.SERIE_NF = a.SERIE_NF
                    LEFT JOIN LOJA_VENDA_TROCA lvt (nolock) ON lvt.NF_NUMERO_TROCA  = a.NF_NUMERO and lvt.CODIGO_FILIAL = a.CODIGO_FILIAL and lvt.SERIE_NF_TROCA = a.SERIE_NF
                    left join CONSUMIVEL cons  (nolock) on cons.NF_NUMERO = a.NF_NUMERO and cons.SERIE_NF = a.SERIE_NF
                    left join LOJA_NF_COMPLEMENTAR comp  (nolock) on comp.NF_NUMERO_GERADO = a.NF_NUMERO and comp.SERIE_NF_ORIGEM = a.SERIE_NF and  a.CODIGO_FILIAL = comp.FILIAL_NF_ORIGEM
                    left join Loja_Saidas x  (nolock) on x.numero_nf_transferencia = a.NF_NUMERO and x.serie_nf = a.SERIE_NF and  c.filial = x.filial
                where a.CODIGO_FILIAL= '{0}'", filial);

            // The query is returned as text for the caller to execute.
            return query;
        }
        #endregion
    }
}
