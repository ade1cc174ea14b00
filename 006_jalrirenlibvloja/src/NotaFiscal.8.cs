/*
 * Persists fiscal-note state for the current store by building T-SQL text and running it through
 * `_manager`, covering status changes, cancellation, attached files, correction letters, number
 * voiding and reissue of rejected notes. Every method formats a single command batch, with
 * literals quoted by `EscapeSqlLiteral` or by inline quote doubling, and sends it in one
 * `SqlExecute`, `SqlQuery` or `SqlQueryUniq` call. Most methods scope rows by
 * `_manager.Config.CodLoja` plus note number and series. A few take an explicit store code or name
 * instead. XML payloads have their utf-8 declaration removed before they are stored. Nothing is
 * cached between calls, so each method works on its own.
 */
using jalriren.data;
using jalriren.entities;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml;
using System.Data;




namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Sets `status_nfe` to the enum's integer value. Any status other than Autorizado also
        /// adds one to `Erros_Envio_SAT` in the same statement.
        /// </summary>
        public void SetStatusNFe(string nf_numero, string serie_nf, StatusNFE status)
        {
            string Erros_Envio_SAT = string.Empty;
            // The clause starts with a comma so it can sit straight after the `status_nfe`
            // assignment. `isnull(..., 0)` lets a NULL counter go to 1 instead of staying NULL.
            if (status != StatusNFE.Autorizado)
                Erros_Envio_SAT = ", Erros_Envio_SAT = isnull(Erros_Envio_SAT, 0) + 1 ";

            string query = string.Format(@"
                update loja_nota_fiscal set 
                    status_nfe = '{3}'
                    {4}
                    where codigo_filial = '{0}'
                        and nf_numero = '{1}'
                        and serie_nf = '{2}'", _manager.Config.CodLoja, EscapeSqlLiteral(nf_numero), EscapeSqlLiteral(serie_nf), (int)status, Erros_Envio_SAT);
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Here `status` is not cast to int, so `string.Format` writes the enum member's name into
        /// `status_cfe`, unlike `SetStatusNFe`, which writes the number.
        /// </summary>
        public void SetStatusCFe(string idcfsat, StatusNFE status)
        {
            string query = string.Format(@"
                update loja_cf_sat set 
                    status_cfe = '{0}'
                    where ID_LOJA_CF_SAT = '{1}'", status, EscapeSqlLiteral(idcfsat));
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Asks the database function `dbo.validagtin` about the code and returns true only when it
        /// answers exactly "S". Any exception gives false.
        /// </summary>
        public bool ValidaGTIN(string EAN)
        {
            try
            {
                // A null EAN becomes an empty string inside the quotes, so the function is still
                // called, with ''.
                return _manager.SqlQueryUniq("select dbo.validagtin('" + EAN?.Replace("'", "''") + "')") == "S";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Marks a note cancelled. The note's totals move into the cancelled columns and are
        /// zeroed, and its item and tax rows are zeroed too, all in one batch. `xml` and
        /// `protocoloCancelamento` must be non-null, because `Replace` and `Trim` are called on
        /// them.
        /// </summary>
        public void Cancel(string nf_numero, string serie_nf, string xml, string chave, string cfNumero, string protocoloCancelamento)
        {

            Console.WriteLine("Replace");

            // Both casings of the declaration are removed so the stored cancellation XML begins at
            // its root element.
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
            xml = xml.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
            Console.WriteLine("Serie");

            // The series record supplies `Especie.NumeroModeloFiscal`, which picks the status code
            // and whether the SAT table is updated.
            SerieNF serie = new Serie().Get(serie_nf);

            Console.WriteLine("Serie" + serie.Codigo);

            // In one SQL Server UPDATE, every right-hand side reads the pre-update row. So
            // `valor_cancelado = valor_total` copies the old total even though `valor_total = 0`
            // is set in the same SET list. STATUS_NFE becomes '49' when a protocol is supplied or
            // the trimmed model number is "59", and '3' otherwise.
            string query = $@"
                UPDATE LOJA_NOTA_FISCAL 
                SET NOTA_IMPRESSA = 0,
                    NOTA_CANCELADA = 1,
                    valor_cancelado = valor_total, 
                    PROTOCOLO_CANCELAMENTO_NFE = '{EscapeSqlLiteral(protocoloCancelamento.Trim())}' ,
                    qtde_cancelada =  qtde_total,
                    valor_total = 0,
                    qtde_total = 0,
                    valor_total_itens = 0,
                    DATA_CANCELAMENTO = '{DateTime.Now.ToString("yyyyMMdd")}',
                    STATUS_NFE = '{(!string.IsNullOrWhiteSpace(protocoloCancelamento) || serie.Especie.NumeroModeloFiscal.Trim() == "59" ? "49" : "3")}',
                    OBS = '{DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " | Nota Cancelada pelo Emitente"}'
                    {(!string.IsNullOrWhiteSpace(xml) ? ", XML_NOTA_CANCELAMENTO = '" + xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''") + "' " : " ")}
                WHERE CODIGO_FILIAL = '{_manager.Config.CodLoja}'
                        AND NF_NUMERO = '{EscapeSqlLiteral(nf_numero)}'
                        AND SERIE_NF = '{EscapeSqlLiteral(serie_nf)}'

                update loja_nota_fiscal_item set QTDE_ITEM = 0, VALOR_ITEM = 0, PRECO_UNITARIO = 0, DESCONTO_ITEM = 0,valor_descontos = 0,valor_encargos = 0,
                VALOR_RATEIO_FRETE = 0, VALOR_RATEIO_SEGURO = 0
                WHERE CODIGO_FILIAL = '{_manager.Config.CodLoja}'
                                        AND NF_NUMERO = '{EscapeSqlLiteral(nf_numero)}'
                                        AND SERIE_NF = '{EscapeSqlLiteral(serie_nf)}'

                update LOJA_NOTA_FISCAL_IMPOSTO set TAXA_IMPOSTO = 0, VALOR_IMPOSTO = 0, BASE_IMPOSTO = 0 
                   WHERE CODIGO_FILIAL = '{_manager.Config.CodLoja}'
                                        AND NF_NUMERO = '{EscapeSqlLiteral(nf_numero)}'
                                        AND SERIE_NF = '{EscapeSqlLiteral(serie_nf)}'";
            Console.WriteLine("Update nfce");

            // When this holds, `query` is replaced rather than extended. The executed batch then
            // updates only LOJA_CF_SAT, and the LOJA_NOTA_FISCAL, item and tax updates above are
            // not run. Unlike the STATUS_NFE choice, this comparison does not trim the model
            // number.
            if (serie.Especie.NumeroModeloFiscal == "59" && _manager.Config.TabelaSat)
            {
                Console.WriteLine("Update SAT");
                // `nf_numero` is matched against ID_LOJA_CF_SAT. A series of "59", or "CFE" in any
                // case and with surrounding spaces, drops the series filter by putting the
                // always-true `1 = 1` in place {2}. `NEWID()` stores a freshly generated GUID as
                // the cancellation protocol.
                query = string.Format(@"
                    UPDATE LOJA_CF_SAT 
                    SET NOTA_IMPRESSA = 0,
                        NOTA_CANCELADA = 1,
                        STATUS_CFE = '49',
                        PROTOCOLO_CANCELAMENTO_CFE = NEWID(),
                        DATA_CANCELAMENTO = getdate(),
                        CF_NUMERO_CANCELAMENTO = '{3}',
                        CHAVE_CFE_CANCELAMENTO = '{4}',
                        OBS = '{5}'
                        {6}
                    WHERE CODIGO_FILIAL = '{0}'
                        and ID_LOJA_CF_SAT = '{1}'
                        and {2}", _manager.Config.CodLoja, EscapeSqlLiteral(nf_numero), (serie_nf == "59" || serie_nf.ToUpper().Trim() == "CFE") ? " 1 = 1 " : "serie_nf = '" + EscapeSqlLiteral(serie_nf) + "'", EscapeSqlLiteral(cfNumero), EscapeSqlLiteral(chave),
                        DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " | Nota Cancelada pelo Emitente",
                        !string.IsNullOrWhiteSpace(xml) ? ", XML_NOTA_CANCELAMENTO = '" + xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''") + "' " : " ");
            }

            Console.WriteLine("Executa");


            _manager.SqlExecute(query);

        }
 


        /// <summary>
        /// Lists NF-e notes still awaiting authorization, newest first. They are printed, have a
        /// status of 1, 4 or 5, are final-consumer, are not cancelled, and have a key but no
        /// authorization protocol. Both dates are optional bounds, and `skip` and `take` are not
        /// applied.
        /// </summary>
        public List<NotaFiscalExportacao> GetAllNotaExportacaoContingencia(DateTime? emissaoDe, DateTime? emissaoAte, int skip, int take)
        {
            var where = string.Empty;
            var query = GetQuery();

            if (emissaoDe != null)
                where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte != null)
                where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            // The fixed filter is always appended, so `where` is never empty past this point and
            // the query is always wrapped.
            string whereAdicional = @" and nota_impressa = 1
                        and status_nfe in (1, 4, 5) 
                        and indica_consumidor_final = 1
                        and nota_cancelada = 0
                        and chave_nfe is not null
                        and protocolo_autorizacao_nfe is null";

           where += whereAdicional;



            // Every fragment starts with " and ", so `Substring(5)` strips the first one. " and
            // emissao >= '…' and nota_impressa = 1 …" becomes "emissao >= '…' and nota_impressa =
            // 1 …".
            if (!string.IsNullOrWhiteSpace(where))
            {
                where = where.Substring(5);
                // The base query from `GetQuery` is wrapped as a derived table, so the filters can
                // refer to its output column names.
                query = string.Format("select * from ({0}) as sub where {1} order by emissao desc, DATA_PARA_TRANSFERENCIA desc", query, where);
            }

            var rows = _manager.SqlQuery(query);

            // Text columns are right-trimmed to drop CHAR padding. Amounts stay as strings, and
            // only EMISSAO is converted, through `ToDateTime`.
            List<NotaFiscalExportacao> parcial = rows.DataTable.Select().ToList()
                .Select(item => new NotaFiscalExportacao()
                {
                    Numero = item["NF_NUMERO"]?.ToString()?.TrimEnd(),
                    Filial = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                    NomeFilial = item["FILIAL"]?.ToString()?.TrimEnd(),
                    Serie = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                    Emissao = item["EMISSAO"].ToDateTime(),
                    ChaveNFE = item["CHAVE_NFE"]?.ToString()?.TrimEnd(),
                    NomeLoja = item["RAZAO_SOCIAL_LOJA"]?.ToString()?.TrimEnd(),
                    NomeCliente = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                    CnpjCliente = item["CPF_CGC"]?.ToString()?.TrimEnd(),
                    Troca = item["VALOR_TROCA"]?.ToString()?.TrimEnd(),
                    Xml = item["XML_NOTA"]?.ToString()?.TrimEnd(),
                    Total = item["VALOR_TOTAL"]?.ToString()?.TrimEnd()
                }).ToList();

            return parcial;
        }

        /// <summary>
        /// Returns the row count from `SqlExecute`, so 0 means no note matched that store, number
        /// and series.
        /// </summary>
        public int UpdatePDF(string codigoFilial, string numero, string serie, string pdf)
        {
            string query = $@"update LOJA_NOTA_FISCAL set PDF_File = '{EscapeSqlLiteral(pdf)}' where CODIGO_FILIAL = '{EscapeSqlLiteral(codigoFilial)}' and NF_NUMERO = '{EscapeSqlLiteral(numero)}' and SERIE_NF = '{EscapeSqlLiteral(serie)}'";
            return _manager.SqlExecute(query);
        }

        /// <summary>
        /// Records authorization for a note. It stores the PDF, sets status 5 with protocol and
        /// authorization time, and replaces the XML and URL only when they are non-empty. A null
        /// `Xml` is not equal to `string.Empty`, so it reaches `Replace`, which would throw.
        /// </summary>
        public void UpdateArquivosNota(jalriren.entities.NotaFiscal notaFiscal, string filial)
        {
            string xml = string.Empty;
            string urlNota = string.Empty;

            // Each optional fragment begins with a comma because it follows `DATA_AUTORIZACAO_NFE`
            // in the SET list. When empty, it leaves that list unchanged.
            if (notaFiscal.Xml != string.Empty)
                xml = string.Format(@", XML_NOTA = '{0}' ", notaFiscal.Xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''"));

            if (notaFiscal.URLNota != string.Empty)
                urlNota = string.Format(@", URLNOTA = '{0}' ", EscapeSqlLiteral(notaFiscal.URLNota));
            

            // Placeholders {0} and {5} are filled with empty strings, so the SET list effectively
            // starts at `pdf_file`.
            string updateChaveNFE = "";

            // `filial` may be either the store code or the store name. The OR resolves a name
            // through LOJAS_VAREJO. A missing `DataAutorizacao` falls back to the current time,
            // formatted "yyyyMMdd HH:mm:ss".
            var query = string.Format(
                @"UPDATE loja_nota_fiscal SET  {0}
                                                                        pdf_file = '{1}',
                                                                            {5}
                                                                             status_nfe = 5 ,
                                                                            PROTOCOLO_AUTORIZACAO_NFE = '{6}',
                                                                            DATA_AUTORIZACAO_NFE = '{7}'
                                                                            {8}
                                                                            {9}
    
                                                        WHERE   (codigo_filial = '{2}' or codigo_filial = (select CODIGO_FILIAL from LOJAS_VAREJO where filial = '{2}')) and 
                                                                nf_numero = '{3}' and serie_nf = '{4}'", "", EscapeSqlLiteral(notaFiscal.PDFFile), EscapeSqlLiteral(filial), EscapeSqlLiteral(notaFiscal.Numero), EscapeSqlLiteral(notaFiscal.Serie.Codigo), updateChaveNFE, EscapeSqlLiteral(notaFiscal.NFE.ProtocoloAutorizacao), (notaFiscal.DataAutorizacao ?? DateTime.Now).ToString("yyyyMMdd HH:mm:ss"), xml, urlNota);

            var result = _manager.SqlExecute(query);
        }

        /// <summary>
        /// Stores the NF-e access key. Like `UpdateArquivosNota`, it accepts a store code or name,
        /// but it resolves the name through FILIAIS.COD_FILIAL instead of LOJAS_VAREJO.
        /// </summary>
        public void UpdateChaveNota(jalriren.entities.NotaFiscal notaFiscal, string filial)
        {
            string query = string.Format(@"UPDATE loja_nota_fiscal SET CHAVE_NFE = '{0}'
                                                        WHERE   (codigo_filial = '{1}' or codigo_filial = (select COD_FILIAL from FILIAIS where filial = '{1}')) and 
                                                                nf_numero = '{2}' and serie_nf = '{3}'", EscapeSqlLiteral(notaFiscal.NFE.Chave), EscapeSqlLiteral(filial), EscapeSqlLiteral(notaFiscal.Numero), EscapeSqlLiteral(notaFiscal.Serie.Codigo));
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// The SAT counterpart of `UpdateArquivosNota`. It finds the coupon by store code, SAT
        /// equipment id and coupon number, writes the series and PDF, resets `cfeenviado` to 0, and
        /// optionally writes the XML and URL.
        /// </summary>
        public void UpdateArquivosNotaSAT(jalriren.entities.NotaFiscal notaFiscal, string filial)
        {
            string xml = string.Empty;
            string urlNota = string.Empty;

            if (notaFiscal.Xml != string.Empty)
                xml = string.Format(@", XML_NOTA = '{0}' ", notaFiscal.Xml.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''"));

            if (notaFiscal.URLNota != string.Empty)
                urlNota = string.Format(@", URLNOTA = '{0}' ", EscapeSqlLiteral(notaFiscal.URLNota));

            string query = $@"UPDATE LOJA_CF_SAT SET  serie_nf = '{EscapeSqlLiteral(notaFiscal.Serie.Codigo)}',  cfeenviado = 0,
                                                        pdf_file = '{EscapeSqlLiteral(notaFiscal.PDFFile)}'
                                                        {xml}
                                                        {urlNota}
                                                        WHERE   codigo_filial = '{EscapeSqlLiteral(filial)}' and ID_EQUIPAMENTO  = '{EscapeSqlLiteral(notaFiscal.IDEquipamentoSAT)}' and
                                                                cf_numero = '{EscapeSqlLiteral(notaFiscal.Numero)}'                         ";

            var result = _manager.SqlExecute(query);
        }

        /// <summary>
        /// Reads `FIN_EMISSAO_NFE` for a note whose store is given by name, joined through FILIAIS.
        /// When no row comes back, it returns "1".
        /// </summary>
        public string GetFinalidadeNota(string numero, string serie, string filial)
        {
            string query = $@"        SELECT 
	                                                LNF.FIN_EMISSAO_NFE
                                                FROM LOJA_NOTA_FISCAL LNF (nolock)
	                                            INNER JOIN FILIAIS F (nolock)
		                                            ON LNF.CODIGO_FILIAL = F.COD_FILIAL
                                                WHERE F.FILIAL = '{EscapeSqlLiteral(filial)}'
                                                AND LNF.NF_NUMERO = '{EscapeSqlLiteral(numero)}'
                                                AND LNF.SERIE_NF = '{EscapeSqlLiteral(serie)}' ";
            var finNota = _manager.SqlQueryUniq(query);
            if (finNota == null)
                finNota = "1";
            else
                finNota = finNota.ToString();

            // retorna apenas o código da finalidade atual
            return finNota;
        }

        /// <summary>
        /// Puts one rejected note back to Pendente so it is sent again. Only an unprinted,
        /// uncancelled, final-consumer note whose status is currently Rejeitado changes, and any
        /// other status leaves the row untouched.
        /// </summary>
        public void ResendNotaRejeitada(string numero, string serieCodigo)
        {
            var query = string.Format(@"
                update LOJA_NOTA_FISCAL set
	                STATUS_NFE = '{0}'
	                where CODIGO_FILIAL = '{1}'
		                and NF_NUMERO = '{2}'
		                and SERIE_NF = '{3}'
		                and STATUS_NFE = '{4}'
		                and NOTA_IMPRESSA = 0
		                and NOTA_CANCELADA = 0
		                and INDICA_CONSUMIDOR_FINAL = 1
                ", (int)StatusNFE.Pendente, _manager.Config.CodLoja, EscapeSqlLiteral(numero), EscapeSqlLiteral(serieCodigo), (int)StatusNFE.Rejeitado);

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Same reset as `ResendNotaRejeitada`, but for every matching note of the store with
        /// DATA_SAIDA in the recent window.
        /// </summary>
        public void ResendAllNotaRejeitada()
        {
            // `datediff(d, 0, getdate())` counts whole days since SQL Server's base date, dropping
            // the time. Subtracting 3 and converting back gives midnight three days ago, so a run
            // at any hour of day D includes notes from day D-3 onward.
            var query = string.Format(@"
                update LOJA_NOTA_FISCAL set
	                STATUS_NFE = '{0}'
	                where CODIGO_FILIAL = '{1}'
		                and STATUS_NFE = '{2}'
		                and NOTA_IMPRESSA = 0
		                and NOTA_CANCELADA = 0
		                and INDICA_CONSUMIDOR_FINAL = 1
                        and DATA_SAIDA >= convert(datetime, datediff(d, 0, getdate()) - 3)
                ", (int)StatusNFE.Pendente, _manager.Config.CodLoja, (int)StatusNFE.Rejeitado);

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Maps each correction's sequential number to its text for one note. Keys compare
        /// case-insensitively, and two rows with the same sequential would make `ToDictionary`
        /// throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetListaCorrecoesGeradas(jalriren.entities.NotaFiscal notaFiscal)
        {
            string query = @"SELECT 
                                             SEQUENCIAL_CORRECAO,
	                                         TEXTO_CORRECAO
                                         FROM NOTA_FISCAL_CORRECAO
                                         WHERE CODIGO_FILIAL = '" + EscapeSqlLiteral(notaFiscal.Filial.Codigo) + @"'
                                             AND NF_NUMERO = '" + EscapeSqlLiteral(notaFiscal.Numero) + @"'
                                             AND SERIE_NF = '" + EscapeSqlLiteral(notaFiscal.Serie.Codigo) + "'";

            var dictCorrecoes = _manager
                .SqlQuery(query)
                .DataTable
                .Select()
                .ToList()
                .Select(item => new { SequencialCorrecao = item["SEQUENCIAL_CORRECAO"].ToString(), TextoCorrecao = item["TEXTO_CORRECAO"].ToString() })
                .ToDictionary(mc => mc.SequencialCorrecao, mc => mc.TextoCorrecao, StringComparer.OrdinalIgnoreCase);

            return dictCorrecoes;
        }

        /// <summary>
        /// Returns the highest correction sequential for the note, or that value plus one when
        /// `obterProximoSequencial` is true. With no corrections, it returns "1" in both modes.
        /// </summary>
        public string GetUltimoNotaFiscalCorrecaoSequencial(jalriren.entities.NotaFiscal notaFiscal, bool obterProximoSequencial)
        {
            string query = @"SELECT 
                                               CAST(MAX(SEQUENCIAL_CORRECAO) AS VARCHAR(128))
                                           FROM NOTA_FISCAL_CORRECAO
                                           WHERE CODIGO_FILIAL = '" + EscapeSqlLiteral(notaFiscal.Filial.Codigo) + @"'
                                               AND NF_NUMERO = '" + EscapeSqlLiteral(notaFiscal.Numero) + @"'
                                               AND SERIE_NF = '" + EscapeSqlLiteral(notaFiscal.Serie.Codigo) + "'";

            string ultimoCodigoSequencialCorrecao = _manager.SqlQueryUniq(query);
            // MAX over no rows yields NULL, which reaches here as null or empty and is treated as
            // "no correction yet".
            if (string.IsNullOrWhiteSpace(ultimoCodigoSequencialCorrecao))
            {
                return "1";
            }
            else if (obterProximoSequencial)
            {
                // The value is parsed as Int16, so a non-numeric or out-of-range MAX throws here.
                // For example, "3" becomes 4 and is returned as "4".
                Int16 intSequencialCorrecao = Convert.ToInt16(ultimoCodigoSequencialCorrecao);
                intSequencialCorrecao += 1;
                return intSequencialCorrecao.ToString();
            }

            return ultimoCodigoSequencialCorrecao;
        }

        /// <summary>
        /// Inserts the next correction for the note. The sequential comes from
        /// `GetUltimoNotaFiscalCorrecaoSequencial(..., true)`, so the first insert gets "1" and
        /// later ones MAX + 1. Returns true when at least one row was inserted, and `xmlCorrecao`
        /// must be non-null.
        /// </summary>
        public bool InsertNotaFiscalCorrecao(jalriren.entities.NotaFiscal notaFiscal, string correcao, string xmlCorrecao, string pdfBase64)
        {
            xmlCorrecao = xmlCorrecao.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");

            string ultimoNotaFiscalCorrecaoSequencial = GetUltimoNotaFiscalCorrecaoSequencial(notaFiscal, true);
            string insertQuery = @"
                INSERT INTO NOTA_FISCAL_CORRECAO (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, SEQUENCIAL_CORRECAO, EMISSAO_CORRECAO, TEXTO_CORRECAO, XML_CORRECAO, PDF_BASE64)
                VALUES (
                    '" + EscapeSqlLiteral(notaFiscal.Filial.Codigo) + @"', 
                    '" + EscapeSqlLiteral(notaFiscal.Numero) + @"', 
                    '" + EscapeSqlLiteral(notaFiscal.Serie.Codigo) + @"',
                    '" + ultimoNotaFiscalCorrecaoSequencial + @"',
                    GETDATE(),
                    '" + correcao?.Replace("'", "''") + @"',
                    '" + xmlCorrecao + @"',
                    '" + EscapeSqlLiteral(pdfBase64) + @"'
                )";

            var rowsAffected = _manager.SqlExecute(insertQuery);
            return rowsAffected > 0;
        }

        /// <summary>
        /// Overwrites XML_CORRECAO on every correction row of the note, since the WHERE clause has
        /// no sequential filter. Returns true if any row changed.
        /// </summary>
        public bool SetNotaFiscalCorrecaoXML(jalriren.entities.NotaFiscal notaFiscal, string xmlCorrecao)
        {
            xmlCorrecao = xmlCorrecao.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");

            string query = @"UPDATE A
                                                  SET A.XML_CORRECAO = '" + xmlCorrecao + @"'
                                              FROM NOTA_FISCAL_CORRECAO A
                                              WHERE CODIGO_FILIAL = '" + EscapeSqlLiteral(notaFiscal.Filial.Codigo) + @"'
                                                  AND NF_NUMERO = '" + EscapeSqlLiteral(notaFiscal.Numero) + @"'
                                                  AND SERIE_NF = '" + EscapeSqlLiteral(notaFiscal.Serie.Codigo) + @"'";

            var rowsAffected = _manager.SqlExecute(query);
            return rowsAffected > 0;
        }

        /// <summary>
        /// Returns the first value produced by the stored procedure `sp_GetNextFiscalNumber`,
        /// called with the configured store name and the series.
        /// </summary>
        public string GetNextNumeroNota(string serie)
        {
            string query = "exec sp_GetNextFiscalNumber '" + _manager.Config.NomeLoja + "', '" + EscapeSqlLiteral(serie) + "'  ";

            return _manager.SqlQueryUniq(query);
        }

        /// <summary>
        /// Ordering by SEQUENCIAL_CORRECAO descending with TOP 1 picks the PDF of the most recent
        /// correction. `SqlQueryUniq` yields the single value.
        /// </summary>
        public string GetUltimoPdfCorrecaoNfe(jalriren.entities.NotaFiscal notaFiscal)
        {
            string query = @"SELECT TOP 1 PDF_BASE64 FROM NOTA_FISCAL_CORRECAO
                                        WHERE CODIGO_FILIAL = '" + EscapeSqlLiteral(notaFiscal.Filial.Codigo) + @"' 
	                                        AND NF_NUMERO = '" + EscapeSqlLiteral(notaFiscal.Numero) + @"'
	                                        AND SERIE_NF = '" + EscapeSqlLiteral(notaFiscal.Serie.Codigo) + @"'
                                        ORDER BY SEQUENCIAL_CORRECAO DESC";

            var pdfBase64 = _manager.SqlQueryUniq(query);
            return pdfBase64;
        }

        /// <summary>
        /// Records a voided number with model, reason, XML and PDF. The note number is passed
        /// through `ToInt32(0)` before insertion, and `xmlInutilizacao` must be non-null.
        /// </summary>
        public bool InsertNotaFiscalInutilizacao(jalriren.entities.NotaFiscal notaFiscal, string motivoInutilizacao, string xmlInutilizacao, string pdfBase64)
        {
            xmlInutilizacao = xmlInutilizacao.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace("'", "''");

            string insertQuery = string.Format(@"
                INSERT INTO NOTA_FISCAL_INUTILIZACAO (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, MODELO_NF, EMISSAO_INUTILIZACAO, MOTIVO, XML_INUTILIZACAO, PDF_BASE64)
                VALUES (
                    '{0}', 
                    '{1}', 
                    '{2}',
                    '{3}',
                    GETDATE(),
                    '{4}',
                    '{5}',
                    '{6}'
                )", EscapeSqlLiteral(notaFiscal.Filial.Codigo), notaFiscal.Numero.ToInt32(0), EscapeSqlLiteral(notaFiscal.Serie.Codigo), EscapeSqlLiteral(notaFiscal.NumeroModeloFiscal), motivoInutilizacao?.Replace("'", "''"), xmlInutilizacao, EscapeSqlLiteral(pdfBase64));

            var rowsAffected = _manager.SqlExecute(insertQuery);
            return rowsAffected > 0;
        }

        /// <summary>
        /// Always throws ApplicationException, so this lookup by id cannot be used through this
        /// implementation.
        /// </summary>
        public jalriren.entities.NotaFiscal Get(Guid id)
        {
            throw new System.ApplicationException("Utilizado apenas no banco nativo da SELROZO Sistemas.");
        }
        
        /// <summary>
        /// Always throws ApplicationException, whatever the arguments.
        /// </summary>
        public Guid ConvertNotaFiscalEmissaoNFCe(string codigofilial, string nf_numero, string serie_nf, string serieNova)
        {
            throw new System.ApplicationException("Utilizado apenas no banco nativo da SELROZO Sistemas.");
        }

        /// <summary>
        /// Always throws ApplicationException, as does the other overload.
        /// </summary>
        public Guid ConvertNotaFiscalEmissaoNFCe(Guid notaFiscalID, string serieNova)
        {
            throw new System.ApplicationException("Utilizado apenas no banco nativo da SELROZO Sistemas.");
        }
 
        /// <summary>
        /// Runs the stored procedure `LX_GERAR_NFE_VENDA` for a sale ticket. It returns an empty
        /// string on success and a message with the exception text on any failure, so callers test
        /// for "" and not for an exception.
        /// </summary>
        public string EmitirNotaReferencia(string Ticket, string DataVenda, string filial, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, string nforigem)
        {
            try
            {               
                // Positional arguments follow a fixed order with the literal 2 in fourth place.
                // `peso.ToString()` uses the current culture, so a comma separator is turned into
                // a dot, for example "1,5" becomes "1.5". `@nfNumero` is added as a named argument
                // only when `nforigem` is non-empty.
                string query = "exec  dbo.[LX_GERAR_NFE_VENDA] " + "'"+EscapeSqlLiteral(filial)+"', '" + EscapeSqlLiteral(Ticket) + "', '"+EscapeSqlLiteral(DataVenda)+"'" + string.Format(@",2,'{0}','{1}', '{2}', '{3}', '{4}' {5}", EscapeSqlLiteral(transportadora), volumes, peso.ToString().Replace(',','.'), tipoFrete, InformacaoAdicional?.Replace("'", "''"), (string.IsNullOrEmpty(nforigem) ? "" : ", @nfNumero = '" + EscapeSqlLiteral(nforigem) + "'"));
                _manager.SqlExecute(query);
                return "";
            }
            catch(Exception ex)
            {
                return "Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message;
            }            
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' literal. For example, O'Neil
        /// becomes O''Neil. A null value returns null, which `string.Format` and interpolation
        /// render as nothing.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
    }



}
