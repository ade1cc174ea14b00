/*
 * Records the state of a store's fiscal notes in SQL Server by building T-SQL batches as strings
 * and running them through _manager, using SqlExecute for commands and SqlQueryUniq for the one
 * batch that returns a value. CreateNotaFiscalContingencia copies a nota, with its items and
 * taxes, under a new number. UpdateNFESAT moves a nota into the LOJA_CF_SAT tables and returns the
 * new ID_LOJA_CF_SAT, which is the key UpdateCFESAT filters on. The SetStatus methods write
 * authorization, printing, cancellation and inutilização state. Text values are quoted by doubling
 * apostrophes before they are placed inside SQL literals.
 */
using System;
using jalriren.data;

namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Doubles each apostrophe so the value can sit between single quotes in a SQL literal, for
        /// example O'Brien becomes O''Brien. A null input returns null, and String.Format or
        /// concatenation then writes it as an empty string, so the literal becomes ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Copies one nota under a new number, then returns that number. The nota is identified by
        /// store, number and series. The new number comes from GetNextNumeroNota for the same
        /// series. The series is kept, so only the number changes between the original and the
        /// copy.
        /// </summary>
        public string CreateNotaFiscalContingencia(string codigofilial, string nf_numero, string serie_nf, string xmlcfe, string numeroEquipSAT)
        {

            xmlcfe = "";
            xmlcfe = xmlcfe.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                
            var numeroNotaContingencia = GetNextNumeroNota(serie_nf);

            // The batch runs in this order. It copies the header, then the items, then the tax
            // rows, always reading the original key {0}/{1}/{2} and writing the new number {3}. It
            // then flags the original with STATUS_NFE 3 and NOTA_IMPRESSA 1. Last, it points the
            // payment rows at the new number. The copies must run before the payment update,
            // because that update rewrites NUMERO_FISCAL_VENDA. The copied header gets
            // NOTA_IMPRESSA 0, CFEEnviado 0 and xml_nota from {4}. NUMERO_CUPOM_FISCAL takes the
            // last 8 characters of the new number through right().
            var sql = @"
                                     insert into loja_nota_fiscal         
                                       (codigo_filial, nf_numero, serie_nf, codigo_cliente, cod_clifor, natureza_operacao_codigo, emissao, data_saida,         
                                       qtde_total, peso_liquido, peso_bruto, frete, seguro, frete_a_pagar, valor_total_itens, desconto, encargo, valor_total, obs,         
                                       transp_razao_social, transp_uf, transp_cidade, transp_cgc, transp_inscricao, transp_endereco, transp_pf_pj, indica_consumidor_final, tipo_origem,         
                                       INDICA_PRESENCA_COMPRADOR, UTC_EMISSAO, UTC_DATA_SAIDA, valor_imposto_agregar, empresa, status_nfe, log_status_nfe, tipo_emissao_nfe, fin_emissao_nfe, obs_interesse_fisco, PRIORIZACAO, RECEBIMENTO, urlnota, NOTA_IMPRESSA, chave_nfe, data_autorizacao_nfe , xml_nota, CFEEnviado, CPF_CGC_ECF, protocolo_autorizacao_nfe )        
                                      select         
                                       codigo_filial, '{3}', serie_nf, codigo_cliente, cod_clifor, natureza_operacao_codigo, emissao, data_saida,         
                                       qtde_total, peso_liquido, peso_bruto, frete, seguro, frete_a_pagar, valor_total_itens, desconto, encargo, valor_total, obs,         
                                       transp_razao_social, transp_uf, transp_cidade, transp_cgc, transp_inscricao, transp_endereco, transp_pf_pj, indica_consumidor_final, tipo_origem,         
                                       INDICA_PRESENCA_COMPRADOR, UTC_EMISSAO, UTC_DATA_SAIDA, valor_imposto_agregar, empresa, status_nfe, log_status_nfe, tipo_emissao_nfe, fin_emissao_nfe, obs_interesse_fisco, PRIORIZACAO, RECEBIMENTO, urlnota, 0, chave_nfe , data_autorizacao_nfe,'{4}',0, CPF_CGC_ECF     , lv.protocolo_autorizacao_nfe
                                      from loja_nota_fiscal lv (nolock)       
                                      where codigo_filial = '{0}'
                                                            and nf_numero = '{1}'
                                                            and serie_nf = '{2}'
                                     insert into loja_nota_fiscal_item (CODIGO_FILIAL, NF_NUMERO, SERIE_NF,ITEM_IMPRESSAO,SUB_ITEM_TAMANHO, QTDE_ITEM,CODIGO_ITEM,unidade,valor_item, 
                                                                        preco_unitario,porcentagem_item_rateio,desconto_item,peso,obs_item,tribut_origem,tribut_icms,codigo_fiscal_operacao,
                                                                        classif_fiscal,indicador_cfop,id_excecao_imposto,referencia, conta_contabil,nao_soma_valor,valor_encargos,valor_descontos,
                                                                        ITEM_NFE,VALOR_RATEIO_FRETE,VALOR_RATEIO_SEGURO,VALOR_APROX_IMPOSTOS,ORIGEM_ITEM,ID_CEST_NCM,CODIGO_BARRA) 
                                    select CODIGO_FILIAL, '{3}', SERIE_NF,ITEM_IMPRESSAO,SUB_ITEM_TAMANHO, QTDE_ITEM,CODIGO_ITEM,unidade,valor_item, 
                                    preco_unitario,porcentagem_item_rateio,desconto_item,peso,obs_item,tribut_origem,tribut_icms,codigo_fiscal_operacao,classif_fiscal,indicador_cfop,id_excecao_imposto,referencia,
                                    conta_contabil,nao_soma_valor,valor_encargos,valor_descontos,ITEM_NFE,VALOR_RATEIO_FRETE,VALOR_RATEIO_SEGURO,VALOR_APROX_IMPOSTOS,ORIGEM_ITEM,ID_CEST_NCM,CODIGO_BARRA
                                    from LOJA_NOTA_FISCAL_ITEM
                                    where codigo_filial = '{0}'
                                            and nf_numero = '{1}'
                                            and serie_nf = '{2}'

                                    insert into loja_nota_fiscal_imposto (CODIGO_FILIAL, NF_NUMERO, serie_nf,item_impressao,sub_item_tamanho,id_imposto,taxa_imposto,
									 incidencia,VALOR_IMPOSTO,BASE_IMPOSTO,AGREGA_APOS_ENCARGO,AGREGA_APOS_DESCONTO)
                                    select CODIGO_FILIAL, '{3}', serie_nf,item_impressao,sub_item_tamanho,id_imposto,taxa_imposto,
	                                    incidencia,VALOR_IMPOSTO,BASE_IMPOSTO,AGREGA_APOS_ENCARGO,AGREGA_APOS_DESCONTO 
	                                    from LOJA_NOTA_FISCAL_IMPOSTO
                                        where codigo_filial = '{0}'
                                                and nf_numero = '{1}'
                                                and serie_nf = '{2}'

                                    UPDATE LOJA_NOTA_FISCAL SET OBS = 'Time out Sefaz, nota foi substituida pela {2}', STATUS_NFE = 3, NOTA_IMPRESSA = 1
                                                where codigo_filial = '{0}'
                                                and nf_numero = '{1}'
                                                and serie_nf = '{2}'

                                        update LOJA_VENDA_PGTO set NUMERO_FISCAL_VENDA = '{3}', NUMERO_CUPOM_FISCAL = right('{3}',8), SERIE_NF_SAIDA = '{2}'
                                                            where NUMERO_FISCAL_VENDA = '{1}' and SERIE_NF_SAIDA = '{2}'
                                                            
                                                           
                                    ";
            // Store, number and series are escaped here. The new number and the XML are placed as
            // they are.
            var dml = String.Format(sql, EscapeSqlValue(codigofilial), EscapeSqlValue(nf_numero), EscapeSqlValue(serie_nf), numeroNotaContingencia, xmlcfe);
            // All the statements go to the server as one batch in a single SqlExecute call.
            _manager.SqlExecute(dml);
            return numeroNotaContingencia;
        }

        /// <summary>
        /// Moves a nota into the LOJA_CF_SAT tables in one batch and returns the new ID_LOJA_CF_SAT
        /// produced by the batch's final select. The source header, items and taxes are read from
        /// loja_nota_fiscal and its child tables for the given store, number and series.
        /// notaImpressa controls both NOTA_IMPRESSA and which date is written as
        /// DATA_AUTORIZACAO_CFE.
        /// </summary>
        public string UpdateNFESAT(string codigofilial, string nf_numero, string serie_nf, string nfnumeroSAT, string xmlcfe, string numeroEquipSAT, bool notaImpressa = false)
        {
            
            // Removes the utf-8 XML declaration and doubles apostrophes, so the XML can sit inside
            // the quoted XML_NOTA literal.
            xmlcfe = xmlcfe.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'","''");
            // Every argument that is placed into the batch is escaped once here. Each one is then
            // used several times in the string below.
            codigofilial = EscapeSqlValue(codigofilial);
            nf_numero = EscapeSqlValue(nf_numero);
            serie_nf = EscapeSqlValue(serie_nf);
            nfnumeroSAT = EscapeSqlValue(nfnumeroSAT);
            numeroEquipSAT = EscapeSqlValue(numeroEquipSAT);
            // The id comes from the sequenciais row 'LOJA_CF_SAT.ID_LOJA_CF_SAT'. If that row is
            // missing, the id is MAX+1 within this store, and the row is created with that value.
            // If the row exists, the id is the larger of two values: MAX+1 over the whole table,
            // or sequencia+1. For example, with MAX 41 and sequencia 45, the candidates are 42 and
            // 46, so the id is 46, and sequencia is updated to 46. Terminal and LANCAMENTO_CAIXA
            // are read from LOJA_VENDA_PGTO before that row's NUMERO_FISCAL_VENDA is set to null
            // further down. If the select ran after the update, it would find no row and both
            // variables would be null.
            var sql = @"
                        
                        declare @idLojaCFSAT int, @terminal char(3), @lancCaixa char(7), @guidvendaSAT uniqueidentifier, @impostoAprox numeric
                        select @guidvendaSAT = newid()
                       -- select @idLojaCFSAT = ISNULL( MAX(ID_LOJA_CF_SAT), 0) + 1 from LOJA_CF_SAT (nolock)  where CODIGO_FILIAL = '" + codigofilial + @"'
                        if (not exists(select 1 from sequenciais where TABELA_COLUNA = 'LOJA_CF_SAT.ID_LOJA_CF_SAT' ))
                        begin
                            select @idLojaCFSAT = ISNULL(MAX(ID_LOJA_CF_SAT), 0) + 1 from LOJA_CF_SAT (nolock)
                                                                                     where CODIGO_FILIAL = '" + codigofilial + @"'
                            insert into sequenciais(tabela_coluna, descricao, sequencia, tamanho)
                            values
                            ('LOJA_CF_SAT.ID_LOJA_CF_SAT', 'Loja Cf Sat', @idLojaCFSAT, 8)
                        end
                        else
                        begin
                            select @idLojaCFSAT = CASE WHEN a.sequenciaCfSAt > b.sequenciais then a.sequenciaCfSAt else b.sequenciais end  from
                                (
                                select  ISNULL( MAX(ID_LOJA_CF_SAT), 0) + 1 sequenciaCfSAt from LOJA_CF_SAT (nolock)
                                ) as a  CROSS join (
                                select  cast(sequencia as int) + 1 as sequenciais
	                                from sequenciais a (nolock)
	                                where TABELA_COLUNA = 'LOJA_CF_SAT.ID_LOJA_CF_SAT'
	                                ) as b
                            update sequenciais set sequencia = cast(@idLojaCFSAT as varchar) where TABELA_COLUNA = 'LOJA_CF_SAT.ID_LOJA_CF_SAT'
                        end
                        select @terminal = terminal, @lancCaixa = LANCAMENTO_CAIXA  from LOJA_VENDA_PGTO where NUMERO_FISCAL_VENDA = '" + nf_numero
                        + @"' and SERIE_NF_SAIDA = '" + serie_nf + @"'
							select @impostoAprox = SUM(TAXA_IMPOSTO) from  LOJA_NOTA_FISCAL_Imposto 
                                                            where codigo_filial = '" + codigofilial + @"'
                                                                                    and nf_numero = '" + nf_numero + @"'
                                                                                    and serie_nf = '" + serie_nf + @"'
                        insert into LOJA_CF_SAT(ID_LOJA_CF_SAT, GUID_VENDA_SAT, CODIGO_FILIAL, TERMINAL, LANCAMENTO_CAIXA, ID_EQUIPAMENTO, CF_NUMERO, SERIE_NF, CODIGO_CLIENTE,
						                        NATUREZA_OPERACAO_CODIGO, EMISSAO, DATA_SAIDA, QTDE_TOTAL, VALOR_TOTAL_ITENS, DESCONTO, ENCARGO, VALOR_TOTAL, OBS, NOTA_IMPRESSA, NOTA_CANCELADA, INDICA_CONSUMIDOR_FINAL,
						                        TIPO_ORIGEM, VALOR_IMPOSTO_AGREGAR, CHAVE_CFE, PROTOCOLO_AUTORIZACAO_CFE, DATA_AUTORIZACAO_CFE, STATUS_CFE, TIPO_EMISSAO_CFE,
						                        VALOR_APROX_IMPOSTOS, INDICA_PRESENCA_COMPRADOR, UTC_EMISSAO, UTC_DATA_SAIDA,DATA_HORA_EMISSAO, DATA_HORA_SAIDA, cfeenviado,XML_NOTA, PDF_FILE, URLNOTA, CPF_CGC_ECF, FIN_EMISSAO_CFE )
		                        select         
                                   @idLojaCFSAT,@guidvendaSAT , codigo_filial, @terminal, @lancCaixa, '" + numeroEquipSAT + @"', '" + nfnumeroSAT + @"', '59', CODIGO_CLIENTE, 
                                   NATUREZA_OPERACAO_CODIGO,emissao, DATA_SAIDA, QTDE_TOTAL, VALOR_TOTAL_ITENS, DESCONTO, ENCARGO, VALOR_TOTAL, cast(OBS as varchar), NOTA_IMPRESSAO = " + (notaImpressa ? "1" : "0") + @", NOTA_CANCELADA, INDICA_CONSUMIDOR_FINAL,         
                                   TIPO_ORIGEM, VALOR_IMPOSTO_AGREGAR, CHAVE_NFE, @guidvendaSAT, " + (!notaImpressa?"GETDATE()":"emissao") + @", STATUS_NFE, TIPO_EMISSAO_NFE,
                                   @impostoAprox, INDICA_PRESENCA_COMPRADOR, UTC_EMISSAO, UTC_DATA_SAIDA, data_hora_emissao, DATA_HORA_SAIDA, CFEEnviado, '" + xmlcfe + @"', PDF_FILE, URLNOTA , CPF_CGC_ECF, '1'
                                  from loja_nota_fiscal lv             
                                  where codigo_filial = '" + codigofilial + @"'
                                                        and nf_numero = '" + nf_numero + @"'
                                                        and serie_nf = '" + serie_nf + @"'

                                update LOJA_VENDA_PGTO set GUID_VENDA_SAT = @guidvendaSAT, NUMERO_FISCAL_VENDA = null , SERIE_NF_SAIDA = null, NUMERO_CUPOM_FISCAL = '" + nfnumeroSAT + @"'
                                    where NUMERO_FISCAL_VENDA = '" + nf_numero + "' and SERIE_NF_SAIDA = '" + serie_nf + @"'
                                
                                insert into LOJA_CF_SAT_ITEM (
                                ID_LOJA_CF_SAT, CODIGO_FILIAL, ITEM_IMPRESSAO,SUB_ITEM_TAMANHO,DESCRICAO_ITEM, QTDE_ITEM, CODIGO_ITEM, UNIDADE,
                                VALOR_ITEM, PRECO_UNITARIO, PORCENTAGEM_ITEM_RATEIO, DESCONTO_ITEM, OBS_ITEM, TRIBUT_ORIGEM, TRIBUT_ICMS, CODIGO_FISCAL_OPERACAO,
                                CLASSIF_FISCAL, INDICADOR_CFOP, ID_EXCECAO_IMPOSTO, NAO_SOMA_VALOR, VALOR_ENCARGOS, VALOR_DESCONTOS, ITEM_CFE,VALOR_APROX_IMPOSTOS,
                                ORIGEM_ITEM,REFERENCIA, conta_contabil
                                )
                               select @idLojaCFSAT, CODIGO_FILIAL, ITEM_IMPRESSAO,SUB_ITEM_TAMANHO, DESCRICAO_ITEM, QTDE_ITEM, CODIGO_ITEM, UNIDADE,
                               VALOR_ITEM, PRECO_UNITARIO, PORCENTAGEM_ITEM_RATEIO, DESCONTO_ITEM, OBS_ITEM, TRIBUT_ORIGEM, TRIBUT_ICMS, CODIGO_FISCAL_OPERACAO,
                               CLASSIF_FISCAL, INDICADOR_CFOP, ID_EXCECAO_IMPOSTO, NAO_SOMA_VALOR, VALOR_ENCARGOS, VALOR_DESCONTOS, ITEM_NFE, 
                                (select  SUM(isnull(TAXA_IMPOSTO,0)) from  LOJA_NOTA_FISCAL_Imposto 
                                                            where codigo_filial = '" + codigofilial + @"'
                                                                                    and nf_numero = '" + nf_numero + @"'
                                                                                    and serie_nf = '" + serie_nf + @"' and ITEM_IMPRESSAO = x.ITEM_IMPRESSAO),
                               ORIGEM_ITEM, CODIGO_ITEM, conta_contabil
                                from  LOJA_NOTA_FISCAL_ITEM x
                                                            where codigo_filial = '" + codigofilial + @"'
                                                                                    and nf_numero = '" + nf_numero + @"'
                                                                                    and serie_nf = '" + serie_nf + @"'
                               insert into LOJA_CF_SAT_IMPOSTO (
	                           ID_LOJA_CF_SAT, CODIGO_FILIAL, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, ID_IMPOSTO, TAXA_IMPOSTO, TAXA_IMPOSTO_LF,
                               INCIDENCIA, VALOR_IMPOSTO, VALOR_IMPOSTO_LF, BASE_IMPOSTO, BASE_IMPOSTO_LF, AGREGA_APOS_ENCARGO, AGREGA_APOS_DESCONTO,VALOR_CONTABIL, VALOR_IMPOSTO_ISENTO,
                               VALOR_IMPOSTO_NAO_TRIBUTAVEL, VALOR_IMPOSTO_OUTROS)                                                          
	                           select 	
	                           @idLojaCFSAT, CODIGO_FILIAL, ITEM_IMPRESSAO,SUB_ITEM_TAMANHO, ID_IMPOSTO, TAXA_IMPOSTO,TAXA_IMPOSTO,
	                           INCIDENCIA, VALOR_IMPOSTO,VALOR_IMPOSTO, BASE_IMPOSTO,BASE_IMPOSTO,AGREGA_APOS_ENCARGO,AGREGA_APOS_DESCONTO,BASE_IMPOSTO, 0 ,
	                           0,0
	    	                        from  LOJA_NOTA_FISCAL_Imposto 
                                                            where codigo_filial = '" + codigofilial + @"'
                                                                                    and nf_numero = '" + nf_numero + @"'
                                                                                    and serie_nf = '" + serie_nf + @"'

                            
                            update LOJA_NOTA_FISCAL set STATUS_NFE = 0  where
		                        codigo_filial = '" + codigofilial + @"'
		                        and nf_numero = '" + nf_numero + @"'
		                        and serie_nf = '" + serie_nf + @"'
                            delete LOJA_NOTA_FISCAL where 
		                        codigo_filial = '" + codigofilial + @"'
		                        and nf_numero = '" + nf_numero + @"'
		                        and serie_nf = '" + serie_nf + @"'
		                        select @idLojaCFSAT";
            // SqlQueryUniq returns the value of the batch's last select, the new ID_LOJA_CF_SAT,
            // as a string.
            var id = _manager.SqlQueryUniq(sql);
            return id;
        }
        

        /// <summary>
        /// Writes the SAT result onto one LOJA_CF_SAT row, chosen by ID_LOJA_CF_SAT. A blank obs
        /// means only Status_cfe is changed.
        /// </summary>
        public void UpdateCFESAT(string id, string idequipamento, string cfnumero, string obs, string chave, string protocolo, entities.StatusNFE status, string xml, string url)
        {
            // Strips the XML declaration and doubles apostrophes here, which is why xml is passed
            // below without EscapeSqlValue.
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");
            string sql = string.Empty;
            if (string.IsNullOrWhiteSpace(obs))
            {
                // Status-only path. The enum's integer value is written as a quoted literal.
                sql = string.Format(@"update loja_cf_sat set 
                            Status_cfe = '{0}'
                         where  ID_LOJA_CF_SAT = '{1}'
		                ", (int)status, EscapeSqlValue(id));
            }
            else
            {
                // Full update. It resets CFEEnviado and NOTA_IMPRESSA to 0, gives
                // PROTOCOLO_AUTORIZACAO_CFE a fresh GUID and stamps data_autorizacao_cfe with the
                // server time. A blank idequipamento is stored as '0'.
                sql = string.Format(@"update loja_cf_sat set ID_EQUIPAMENTO = '{0}', 
                            CF_NUMERO = '{1}', 
                            CFEEnviado = 0, 
                            OBS = '{2}', 
                            NOTA_IMPRESSA = 0, 
                            CHAVE_CFE = '{3}', 
                            PROTOCOLO_AUTORIZACAO_CFE = newid(),
                            Status_cfe = '{4}',
                            XML_NOTA = '{5}',
                            data_autorizacao_cfe = GETDATE(),
                            urlnota = '{6}'
                         where  ID_LOJA_CF_SAT = '{7}'
		                ", string.IsNullOrWhiteSpace(idequipamento)?"0":EscapeSqlValue(idequipamento), EscapeSqlValue(cfnumero), EscapeSqlValue(obs), EscapeSqlValue(chave), (int)status, xml, EscapeSqlValue(url), EscapeSqlValue(id));
            }


            _manager.SqlExecute(sql);
            
        }

        /// <summary>
        /// Marks a SAT note as printed for the current store. It updates LOJA_CF_SAT by CF_NUMERO,
        /// or, when the TabelaSat setting is off, updates loja_nota_fiscal with series 59.
        /// </summary>
        public void SetStatusCFE(string nf_numero)
        {
            var codLoja = "";
            // Defaults to the LOJA_CF_SAT table when neither settings source changes it.
            var TabelaSat = true;
	    
            // When there is no session, the store code and the flag are read through Config
            // parameters instead of _manager.Config.
            if (System.Web.HttpContext.Current.Session == null)
            {
                codLoja = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
                var tabelasat = new Config().GetParametro("TabelaSat").ValorAtual;
                // The flag is on only when the parameter, uppercased and trimmed, equals ".T.".
                // Any other text turns it off.
                TabelaSat = tabelasat.ToUpper().Trim() == ".T." ? true : false;
            }
            else
            {
                codLoja = _manager.Config.CodLoja;
                TabelaSat = _manager.Config.TabelaSat;
            }

            // Only nf_numero is escaped. codLoja is placed into the literal as it stands.
            var sql = "update LOJA_CF_SAT set NOTA_IMPRESSA = 1 where CF_NUMERO = '" + EscapeSqlValue(nf_numero) + "' and CODIGO_FILIAL ='"+ codLoja +"'";
            if (!TabelaSat)
                sql = "update loja_nota_fiscal set NOTA_IMPRESSA = 1 where NF_NUMERO = '" + EscapeSqlValue(nf_numero) + "' and SERIE_NF = '59' and CODIGO_FILIAL = '" + codLoja + "'";

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Records the result of sending a nota, using dataAutorizacao, or the local time when it
        /// is null, for data_autorizacao_nfe and data_saida. Both are written in yyyyMMdd HH:mm:ss
        /// format. It then sets statusintegracao to 0 on the loja_venda rows tied to the nota
        /// through its payments.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, entities.TipoEmissaoNFENotaFiscal tipoEmissao, entities.StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, DateTime? dataAutorizacao, int notaimpressa = 1)
        {
            nf_numero = EscapeSqlValue(nf_numero);
            serie_nf = EscapeSqlValue(serie_nf);
            var valorUrl = string.Empty;
            var addErroEnvioNFe = string.Empty;
            // The URL is written only when it is non-empty and not the text "errotroca". Otherwise
            // urlnota keeps its stored value.
            if (!string.IsNullOrEmpty(urlnota) && urlnota != "errotroca")
                valorUrl = string.Format(", urlnota = '{0}' ", EscapeSqlValue(urlnota));

            // Every status other than Contingencia adds 1 to Erros_Envio_SAT, and a null count is
            // treated as 0.
            if (status != entities.StatusNFE.Contingencia)
                addErroEnvioNFe = ", Erros_Envio_SAT = isnull(Erros_Envio_SAT, 0) + 1 ";
            // A non-blank key becomes a whole SET clause, cut to 44 characters by left() and
            // ending with a comma. A blank key becomes an empty string, so chave_nfe is left
            // unchanged.
            if (!string.IsNullOrWhiteSpace(chaveNFE))
                chaveNFE = " chave_nfe = left('" + EscapeSqlValue(chaveNFE) + "', 44), ";
            else
                chaveNFE = "";
            // Placeholders {5}, {8} and {10} may be empty. Each non-empty fragment carries its own
            // comma: a trailing comma for {5}, a leading comma for {8} and {10}. So the SET list
            // stays valid in every combination. obs is not replaced: the new notes are appended
            // after a CR LF, and a null obs starts from ''.
            var sql = @"
                update loja_nota_fiscal set 
                    nota_impressa = {9},
                    tipo_emissao_nfe = '{3}',
                    status_nfe = '{4}',
                    {5}
                    protocolo_autorizacao_nfe = '{6}',
                    data_autorizacao_nfe = '" + (dataAutorizacao??DateTime.Now).ToString("yyyyMMdd HH:mm:ss") + @"',
                  --  emissao = '" + (dataAutorizacao ?? DateTime.Now).ToString("yyyyMMdd") + @"',
                    data_saida = '" + (dataAutorizacao ?? DateTime.Now).ToString("yyyyMMdd HH:mm:ss") + @"',
                    utc_emissao = 3,
                    utc_data_saida = 3,
                    obs = coalesce(convert(varchar(max), obs), '')  + char(13) + char(10) + '{7}'
                    {8}
                    {10}
                    where codigo_filial = '{0}'
                        and nf_numero = '{1}'
                        and serie_nf = '{2}'";

            // The store code always comes from _manager.Config.CodLoja. notas is escaped by an
            // inline Replace rather than EscapeSqlValue.
            var dml = string.Format(sql, _manager.Config.CodLoja, nf_numero, serie_nf, (int)tipoEmissao,
                (int)status, chaveNFE, EscapeSqlValue(protocoloAutorizacaoNFE), notas.Replace("'", "''"), valorUrl, notaimpressa, addErroEnvioNFe);

            _manager.SqlExecute(dml);

            // Joins payments to sales on store, terminal and LANCAMENTO_CAIXA. Every sale linked
            // to this nota number and series gets statusintegracao 0.
            dml = @"update a set a.statusintegracao = 0  from loja_venda a (nolock)
                        join loja_venda_pgto b (nolock) on
                        a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA
                        and a.CODIGO_FILIAL = b.CODIGO_FILIAL
                        and a.TERMINAL = b.TERMINAL
                        where b.NUMERO_FISCAL_VENDA = '" + nf_numero + @"'
                        and b.SERIE_NF_SAIDA = '" + serie_nf + @"'";

            _manager.SqlExecute(dml);
        }

        /// <summary>
        /// Same update as the overload above, with three differences. It also stores the signed XML
        /// in xml_nota. It always uses the server time for data_autorizacao_nfe and leaves
        /// data_saida alone. For SCAN emission, it records when contingency started.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, entities.TipoEmissaoNFENotaFiscal tipoEmissao, entities.StatusNFE status, string chaveNFE, string protocoloAutorizacaoNFE, string notas, string urlnota, string xmlAssinado, int notaimpressa = 1)
        {
            // The declaration is removed and apostrophes are doubled once here. The second Replace
            // in the Format arguments then finds no declaration left to remove.
            xmlAssinado = xmlAssinado.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");
            nf_numero = EscapeSqlValue(nf_numero);
            serie_nf = EscapeSqlValue(serie_nf);
            var valorUrl = string.Empty;
            var addErroEnvioNFe = string.Empty;
            if (!string.IsNullOrEmpty(urlnota) && urlnota != "errotroca")
                valorUrl = string.Format(", urlnota = '{0}' ", EscapeSqlValue(urlnota));

            // Substituida, like Contingencia, is not counted as a send error in this overload.
            if (status != entities.StatusNFE.Contingencia && status != entities.StatusNFE.Substituida)
                addErroEnvioNFe = ", Erros_Envio_SAT = isnull(Erros_Envio_SAT, 0) + 1 ";
            if (!string.IsNullOrWhiteSpace(chaveNFE))
                chaveNFE = " chave_nfe = left('" + EscapeSqlValue(chaveNFE) + "', 44), ";
            else
                chaveNFE = "";
            // {5}, {8} and {10} are optional fragments that carry their own commas, as in the
            // other overload. obs is appended to after a CR LF.
            var sql = string.Format(@"
                update loja_nota_fiscal set 
                    nota_impressa = {9},
                    tipo_emissao_nfe = '{3}',
                    status_nfe = '{4}',
                    {5}
                    protocolo_autorizacao_nfe = '{6}',
                    data_autorizacao_nfe = getdate(),
                    utc_emissao = 3,
                    utc_data_saida = 3,
                    xml_nota = '{11}',
                    obs = coalesce(convert(varchar(max), obs), '')  + char(13) + char(10) + '{7}'
                    {8}
                    {10}
                    where codigo_filial = '{0}'
                        and nf_numero = '{1}'
                        and serie_nf = '{2}'", _manager.Config.CodLoja, nf_numero, serie_nf, (int)tipoEmissao,
                (int)status, chaveNFE, EscapeSqlValue(protocoloAutorizacaoNFE), notas.Replace("'", "''"), valorUrl, notaimpressa, addErroEnvioNFe, xmlAssinado.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", ""));

            _manager.SqlExecute(sql);

            // Sets statusintegracao to 0 on the sales linked to this nota's payments, as the other
            // overload does.
            sql = @"update a set a.statusintegracao = 0  from loja_venda a (nolock)
                        join loja_venda_pgto b (nolock) on
                        a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA
                        and a.CODIGO_FILIAL = b.CODIGO_FILIAL
                        and a.TERMINAL = b.TERMINAL
                        where b.NUMERO_FISCAL_VENDA = '" + nf_numero + @"'
                        and b.SERIE_NF_SAIDA = '" + serie_nf + @"'";

            _manager.SqlExecute(sql);



            // Only SCAN emission records contingency data.
            if (tipoEmissao == entities.TipoEmissaoNFENotaFiscal.SCAN)
            {
                // The date and justification are written only while both are still null. A later
                // call leaves the first contingency time and reason in place.
                sql = @"
						UPDATE LOJA_NOTA_FISCAL SET
						Data_Contingencia = '" + DateTime.Now.ToSqlString() + @"', 
						Justificativa_contingencia = 'Falha de Comunicacao'
						WHERE NF_NUMERO ='" + nf_numero + @"' AND SERIE_NF = '" + serie_nf + @"'
						 and   Justificativa_contingencia is null 
                        and   Data_Contingencia is null";

                _manager.SqlExecute(sql);
            }
        }

        /// <summary>
        /// Stores the inutilização or cancellation XML, the status and the reason, which is
        /// appended to obs. The whole change runs as one batch.
        /// </summary>
        public void SetStatusNFeSaidaInutilizacao(string nf_numero, string serie_nf, entities.StatusNFE status, string xml, string motivo, string protocolo)
        {
            // The XML is stripped of its declaration and escaped here, so it goes into {3} as it
            // is.
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");
            nf_numero = EscapeSqlValue(nf_numero);
            serie_nf = EscapeSqlValue(serie_nf);
            var atualizaValores = string.Empty;
            var atualizaItemLoja = string.Empty;
            // Cancellation also moves the totals into the cancelled columns and zeroes every
            // amount on the header, items and tax rows.
            if (status == entities.StatusNFE.Cancelada)
            {
                // SQL Server evaluates SET expressions against the row's values from before the
                // update. So valor_cancelado and qtde_cancelada receive the old totals even though
                // valor_total and qtde_total are set to 0 in the same statement. The fragment ends
                // with a comma because it is placed in front of XML_NOTA_INUTILIZACAO. The
                // cancellation date is written as yyyyMMdd from the local clock.
                atualizaValores += @"
                    NOTA_CANCELADA = 1,
                    valor_cancelado = valor_total, 
                   PROTOCOLO_CANCELAMENTO_NFE = '" + EscapeSqlValue(protocolo) + @"' ,
                    qtde_cancelada =  qtde_total,
                    valor_total = 0,
                    qtde_total = 0,
                    valor_total_itens = 0,
                    DATA_CANCELAMENTO = '" + DateTime.Now.ToString("yyyyMMdd") + @"',";

                // Item and tax amounts are zeroed with separate statements. They are added to the
                // end of the header update, after its WHERE, so they run in the same batch.
                atualizaItemLoja += string.Format(@"update loja_nota_fiscal_item set QTDE_ITEM = 0, VALOR_ITEM = 0, PRECO_UNITARIO = 0, DESCONTO_ITEM = 0,valor_descontos = 0,valor_encargos = 0,
                                VALOR_RATEIO_FRETE = 0, VALOR_RATEIO_SEGURO = 0
                                    WHERE CODIGO_FILIAL = '{0}'
                                                            AND NF_NUMERO = '{1}'
                                                            AND SERIE_NF = '{2}'
                    update LOJA_NOTA_FISCAL_IMPOSTO set TAXA_IMPOSTO = 0, VALOR_IMPOSTO = 0, BASE_IMPOSTO = 0 
                        WHERE CODIGO_FILIAL = '{0}'
                                            AND NF_NUMERO = '{1}'
                                            AND SERIE_NF = '{2}'", _manager.Config.CodLoja, nf_numero, serie_nf);
            }


            // {6} is empty unless the status is Cancelada, and {7} holds the extra item and tax
            // statements in that case.
            string sql = string.Format(@"
                update loja_nota_fiscal set 
                    {6}
                    XML_NOTA_INUTILIZACAO = '{3}',
                    status_nfe = '{4}',
                    obs = coalesce(convert(varchar(max), obs), '')  + char(13) + char(10) + '{5}'
                    where codigo_filial = '{0}'
                        and nf_numero = '{1}'
                        and serie_nf = '{2}'
                           {7}", _manager.Config.CodLoja, nf_numero, serie_nf, xml,
               (int)status, EscapeSqlValue(motivo), atualizaValores, atualizaItemLoja);

            _manager.SqlExecute(sql);
        }
        /// <summary>
        /// Same as SetStatusNFeSaidaInutilizacao, except that the cancellation branch does not
        /// write PROTOCOLO_CANCELAMENTO_NFE.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, entities.StatusNFE status, string xml, string motivo)
        {
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");
            nf_numero = EscapeSqlValue(nf_numero);
            serie_nf = EscapeSqlValue(serie_nf);

            var atualizaValores = string.Empty;
            var atualizaItemLoja = string.Empty;
            if (status == entities.StatusNFE.Cancelada)
            {
                // As in the other method, the old totals move into the cancelled columns before
                // being zeroed. The trailing comma joins this fragment to XML_NOTA_INUTILIZACAO.
                atualizaValores += @"
                    NOTA_CANCELADA = 1,
                    valor_cancelado = valor_total, 
                    qtde_cancelada =  qtde_total,
                    valor_total = 0,
                    qtde_total = 0,
                    valor_total_itens = 0,
                    DATA_CANCELAMENTO = '" + DateTime.Now.ToString("yyyyMMdd") + @"',";

                // These statements are added after the header's WHERE clause, so the item and tax
                // zeroing runs in the same call.
                atualizaItemLoja += string.Format(@"update loja_nota_fiscal_item set QTDE_ITEM = 0, VALOR_ITEM = 0, PRECO_UNITARIO = 0, DESCONTO_ITEM = 0,valor_descontos = 0,valor_encargos = 0,
                                VALOR_RATEIO_FRETE = 0, VALOR_RATEIO_SEGURO = 0
                                    WHERE CODIGO_FILIAL = '{0}'
                                                            AND NF_NUMERO = '{1}'
                                                            AND SERIE_NF = '{2}'
                    update LOJA_NOTA_FISCAL_IMPOSTO set TAXA_IMPOSTO = 0, VALOR_IMPOSTO = 0, BASE_IMPOSTO = 0 
                        WHERE CODIGO_FILIAL = '{0}'
                                            AND NF_NUMERO = '{1}'
                                            AND SERIE_NF = '{2}'", _manager.Config.CodLoja, nf_numero, serie_nf);
            }


            // The store key is taken from _manager.Config.CodLoja, so only notas of the current
            // store are changed.
            string sql = string.Format(@"
                update loja_nota_fiscal set 
                    {6}
                    XML_NOTA_INUTILIZACAO = '{3}',
                    status_nfe = '{4}',
                    obs = coalesce(convert(varchar(max), obs), '')  + char(13) + char(10) + '{5}'
                    where codigo_filial = '{0}'
                        and nf_numero = '{1}'
                        and serie_nf = '{2}'
                           {7}", _manager.Config.CodLoja, nf_numero, serie_nf, xml,
               (int)status, EscapeSqlValue(motivo), atualizaValores, atualizaItemLoja);

            _manager.SqlExecute(sql);
        }

    }
}
