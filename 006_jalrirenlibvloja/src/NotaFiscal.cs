/*
 * Builds SQL for the store database, runs it through a shared Manager to get electronic fiscal
 * note (NF-e) XML from stored procedures, and maps result rows into NotaFiscal entities. The emit
 * methods first collect the access keys (CHAVE_NFE) of the notes being referenced. They turn those
 * keys into one quoted string, or into SQL null when none are found. That value goes to
 * GERAR_NFE_SEFAZ, or to Reenviar_Nota for a reissue, together with the note number, series and,
 * for GERAR_NFE_SEFAZ, the branch. Each emit method returns a tuple of the procedure's single
 * result and a success flag, and turns any exception into a false tuple with a message. The
 * private converters map TableControl rows to entity lists and check optional columns before
 * reading them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.entities;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Every query made by this instance goes through this Manager. EmitirNota hands the same
        /// Manager to the nested NotaFiscal it creates, so its lookup uses the same connection
        /// setup.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Creates a Manager bound to the HttpContext of the current request, so this constructor
        /// is meant to run inside a web request.
        /// </summary>
        public NotaFiscal() : this(new Manager(HttpContext.Current))
        {
        }

        public NotaFiscal(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Each read builds a new dictionary that maps the movement code "E" to Entrada and "S" to
        /// Saida. Keys are case-sensitive, and the indexer throws KeyNotFoundException for any
        /// other code.
        /// </summary>
        private Dictionary<string, IndicaTipoMovimentacao> TipoMovimentacaoConverter
        {
            get
            {
                return new Dictionary<string, IndicaTipoMovimentacao>
                {
                    {"E", IndicaTipoMovimentacao.Entrada},
                    {"S", IndicaTipoMovimentacao.Saida}
                };
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, and string concatenation then renders it as
        /// an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Maps each row of the adjustment table to an ItemLogSat holding the note number, series
        /// and response text.
        /// </summary>
        public List<ItemLogSat> GetItensLog()
        {
            // The query has no filter, so every row in ItensAjusteSAT is returned.
            var sqlTransferencias = @"select * from ItensAjusteSAT";
            var transferencias = _manager.SqlQuery(sqlTransferencias);

            // Calling ToString on a DBNull cell yields an empty string, so null columns become ""
            // rather than null.
            var logItens = transferencias.DataTable.Select().ToList().Select(item => new ItemLogSat
            {
                Numero = item["nf_numero"].ToString(),
                Serie = item["Serie_NF"].ToString(),
                Retorno = item["resposta"].ToString()
            }).ToList();

            return logItens;
        }
        /// <summary>
        /// Emits a return note by finding the entry-note keys linked to the outgoing transfer note
        /// (matched on series and transfer number) through LOJA_SAIDAS_ORIGEM, then passing them to
        /// GERAR_NFE_SEFAZ.
        /// </summary>
        public Tuple<string, bool> EmitirNotaDevolucao(string nfnumero, string serie, string filial)
        {
            try
            {
                var sqlReferencia = $@" select distinct c.CHAVE_NFE from LOJA_SAIDAS a join 
                      LOJA_SAIDAS_ORIGEM b on a.ROMANEIO_PRODUTO = b.ROMANEIO_PRODUTO and a.FILIAL = b.FILIAL
                      join LOJA_ENTRADAS c on c.FILIAL = b.FILIAL and c.ROMANEIO_PRODUTO = b.ROMANEIO_PRODUTO_ENTRADA
                       where a.SERIE_NF = '{EscapeSql(serie)}' and a.NUMERO_NF_TRANSFERENCIA = '{EscapeSql(nfnumero)}'";
                var nfReferencia = _manager.SqlQuery(sqlReferencia);

                var sReferencias = string.Empty;
                for (int i = 0; i < nfReferencia.RecCount; i++)
                {
                    // Keys are appended directly, with no separator and no trimming, so rows "K1"
                    // and "K2" give "K1K2". The comma-separated form is built only in EmitirNota
                    // and ReemitirNota.
                    sReferencias += nfReferencia.DataTable.Rows[i][0]?.ToString();
                }

                // The procedure receives the number, series, branch, the literal 1 and the
                // reference string. When no keys were found, the reference is sent as SQL null
                // instead of an empty literal.
                var reference = "exec  dbo.[GERAR_NFE_SEFAZ] '"
                        + EscapeSql(nfnumero) + "', "
                        + "'" + EscapeSql(serie) + "', "
                        + "'" + EscapeSql(filial) + "', "
                        + "1, " +
                        (string.IsNullOrWhiteSpace(sReferencias) ? "null" : "'" + EscapeSql(sReferencias) + "'");

                // A null, empty or whitespace result from the procedure counts as failure and
                // produces the "XML não foi gerado corretamente." tuple.
                var strNFE = _manager.SqlQueryUniq(reference);

                if (!string.IsNullOrWhiteSpace(strNFE))
                {
                    return new Tuple<string, bool>(strNFE, true);
                }
                else
                {
                    return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
                }

            }
            catch (Exception ex)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Resolves the reference keys from three sources, where each later source overrides the
        /// earlier ones. First come the transfer keys, limited to operation type 'D'. If that finds
        /// no rows, keys come from the note's Consumivel. Finally, the key of a reservation note
        /// for which this note is the return replaces both when it is non-empty.
        /// </summary>
        public Tuple<string, bool> EmitirNota(string nfnumero, string serie, string filial)
        {
            try
            {
                var sqlReferencia = $@"select distinct 
                                        c.CHAVE_NFE 
                                    from LOJA_SAIDAS a 
                                        join LOJA_NOTA_FISCAL x on a.NUMERO_NF_TRANSFERENCIA = x.NF_NUMERO and x.SERIE_NF  = a.SERIE_NF
                                        join LOJAS_NATUREZA_OPERACAO y on x.NATUREZA_OPERACAO_CODIGO = y.NATUREZA_OPERACAO_CODIGO
                                        join CTB_LX_TIPO_OPERACAO z on y.CTB_TIPO_OPERACAO = z.CTB_TIPO_OPERACAO and z.TIPO_OPERACAO = 'D'
                                        join LOJA_SAIDAS_ORIGEM b on a.ROMANEIO_PRODUTO = b.ROMANEIO_PRODUTO and a.FILIAL = b.FILIAL
                                        join LOJA_ENTRADAS c on c.FILIAL = b.FILIAL and c.ROMANEIO_PRODUTO = b.ROMANEIO_PRODUTO_ENTRADA
                                    where a.SERIE_NF = '{EscapeSql(serie)}' and a.NUMERO_NF_TRANSFERENCIA = '{EscapeSql(nfnumero)}' ";

                var nfReferencia = _manager.SqlQuery(sqlReferencia);

                string sReferencias = string.Empty;
                for (int i = 0; i < nfReferencia.RecCount; i++)
                {
                    // Keys are trimmed and joined with commas, with no comma after the last row.
                    // For example, rows "K1 " and "K2" become "K1,K2".
                    sReferencias += nfReferencia.DataTable.Rows[i][0] == null? "" : nfReferencia.DataTable.Rows[i][0].ToString().Trim() + (i == nfReferencia.RecCount - 1 ? "" : ",");
                }

                // The lookup goes through a new instance that shares this Manager. It uses the
                // full nfnumero, including any '|' suffix.
                var notafiscal = new NotaFiscal(_manager).Get(nfnumero, serie);

                // The Consumivel fallback runs only when the transfer query returned no rows, the
                // note was found, and its ConsumivelID has a value other than Guid.Empty.
                if (!nfReferencia.HasRows && notafiscal != null &&
                    notafiscal.ConsumivelID != null &&
                    !notafiscal.ConsumivelID.Equals(Guid.Empty))
                {
                    var consumivel = new Consumivel();
                    var chavesReferencia = consumivel.GetNotaFiscalReferenciada(notafiscal.ConsumivelID.Value.ToString());

                    // The second item of each returned tuple is taken as a key. An empty result
                    // joins to "", which is then sent as SQL null.
                    var chavesTroca = chavesReferencia.Select(x => x.Item2);
                    sReferencias = string.Join(",", chavesTroca);
                }

                // Looks for a reservation whose return note is this number and series, and takes
                // the key of the reservation's own note. The LEFT JOIN lets a reservation without
                // a matching note still return a row, with a null key.
                sqlReferencia = @"select LNF.CHAVE_NFE from LOJA_RESERVA LR
	                            LEFT JOIN LOJA_NOTA_FISCAL LNF ON LR.NUMERO_NF = LNF.NF_NUMERO AND LR.SERIE_NF = LNF.SERIE_NF
                            where NUMERO_NF_RETORNO = '" + EscapeSql(nfnumero) + "' and SERIE_NF_RETORNO = '" + EscapeSql(serie) + "'";

                var nfReferenciaB = _manager.SqlQueryUniq(sqlReferencia);
                if (!string.IsNullOrEmpty(nfReferenciaB))
                {
                    sReferencias = nfReferenciaB;
                }

                var reference = "exec  dbo.[GERAR_NFE_SEFAZ] '"
                        + EscapeSql(nfnumero.Split('|')[0]) + "', "
                        + "'" + EscapeSql(serie) + "', "
                        + "'" + EscapeSql(filial) + "', "
                        + "1, " +
                        (string.IsNullOrWhiteSpace(sReferencias) ? "null" : "'" + EscapeSql(sReferencias) + "'");

                var strNFE = _manager.SqlQueryUniq(reference);

                if (!string.IsNullOrWhiteSpace(strNFE))
                {
                    return new Tuple<string, bool>(strNFE, true);
                }
                else
                {
                    return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
                }

            }
            catch (Exception ex)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Reissues a note. It gathers references the same way as EmitirNota, transfer keys first
        /// and then the Consumivel fallback, but it has no reservation-return step. It looks the
        /// note up with this instance's Get.
        /// </summary>
        public Tuple<string, bool> ReemitirNota(string nfnumero, string serie, string filial)
        {
            try
            {
                var sqlReferencia = @" 
                                select distinct 
                                    c.CHAVE_NFE 
                                from LOJA_SAIDAS a 
                                    join LOJA_NOTA_FISCAL x on a.NUMERO_NF_TRANSFERENCIA = x.NF_NUMERO and x.SERIE_NF  = a.SERIE_NF
                                    join LOJAS_NATUREZA_OPERACAO y on x.NATUREZA_OPERACAO_CODIGO = y.NATUREZA_OPERACAO_CODIGO
                                    join CTB_LX_TIPO_OPERACAO z on y.CTB_TIPO_OPERACAO = z.CTB_TIPO_OPERACAO and z.TIPO_OPERACAO = 'D'
                                    join LOJA_SAIDAS_ORIGEM b on a.ROMANEIO_PRODUTO = b.ROMANEIO_PRODUTO and a.FILIAL = b.FILIAL
                                    join LOJA_ENTRADAS c on c.FILIAL = b.FILIAL and c.ROMANEIO_PRODUTO = b.ROMANEIO_PRODUTO_ENTRADA
                                 where a.SERIE_NF = '" + EscapeSql(serie) + "' and a.NUMERO_NF_TRANSFERENCIA = '" + EscapeSql(nfnumero) + "' ";

                var nfReferencia = _manager.SqlQuery(sqlReferencia);
                string sReferencias = string.Empty;
                for (int i = 0; i < nfReferencia.RecCount; i++)
                {
                    sReferencias += nfReferencia.DataTable.Rows[i][0] == null ? "" : nfReferencia.DataTable.Rows[i][0].ToString().Trim() + (i == nfReferencia.RecCount - 1 ? "" : ",");
                }

                var notafiscal = Get(nfnumero, serie);

                if (!nfReferencia.HasRows && notafiscal != null &&
                    notafiscal.ConsumivelID != null &&
                    !notafiscal.ConsumivelID.Equals(Guid.Empty))
                {
                    var consumivel = new Consumivel();
                    var chavesReferencia = consumivel.GetNotaFiscalReferenciada(notafiscal.ConsumivelID.Value.ToString());

                    var chavesTroca = chavesReferencia.Select(x => x.Item2);
                    sReferencias = string.Join(",", chavesTroca);
                }

                string command = "";

                // Reenviar_Nota receives the unsplit number, the series, and the reference string
                // or SQL null. The branch argument is not part of this command.
                command = "exec Reenviar_Nota '"
                        + EscapeSql(nfnumero) + "',"
                        + "'" + EscapeSql(serie) + "', " +
                        (string.IsNullOrWhiteSpace(sReferencias) ? "null" : "'" + EscapeSql(sReferencias) + "'");

                var strNFE = _manager.SqlQueryUniq(command);

                if (!string.IsNullOrWhiteSpace(strNFE))
                {
                    return new Tuple<string, bool>(strNFE, true);
                }
                else
                {
                    return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
                }

            }
            catch (Exception ex)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Overload for callers that already know the references. No lookup is done, and a null or
        /// whitespace referencia is sent as SQL null.
        /// </summary>
        public Tuple<string, bool> EmitirNota(string nfnumero, string serie, string filial, string referencia)
        {
            try
            {

                var sReferencias = string.Empty;

                sReferencias = referencia;

                // Like the other GERAR_NFE_SEFAZ calls, only the number part before any '|' is
                // passed.
                var reference = "exec  dbo.[GERAR_NFE_SEFAZ] '"
                        + EscapeSql(nfnumero.Split('|')[0]) + "', "
                        + "'" + EscapeSql(serie) + "', "
                        + "'" + EscapeSql(filial) + "', "
                        + "1, " +
                        (string.IsNullOrWhiteSpace(sReferencias) ? "null" : "'" + EscapeSql(sReferencias) + "'");

                var strNFE = _manager.SqlQueryUniq(reference);

                if (!string.IsNullOrWhiteSpace(strNFE))
                {
                    return new Tuple<string, bool>(strNFE, true);
                }
                else
                {
                    return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
                }

            }
            catch (Exception ex)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Emits a complementary note using the reference key stored on the note itself. The note
        /// is found by number, series and the branch name, joined to FILIAIS through the branch
        /// code.
        /// </summary>
        public Tuple<string, bool> EmitirNotaComplementar(string nfnumero, string serie, string filial)
        {
            try
            {
                string strChave = $@"
                    SELECT 
	                    LNF.CHAVE_NFE_REF
                    FROM LOJA_NOTA_FISCAL LNF
	                INNER JOIN FILIAIS F
		                ON LNF.CODIGO_FILIAL = F.COD_FILIAL
                    WHERE F.FILIAL = '{EscapeSql(filial)}'
                    AND LNF.NF_NUMERO = '{EscapeSql(nfnumero)}'
                    AND LNF.SERIE_NF = '{EscapeSql(serie)}'
                ";
                
                // The scalar result is converted with ToString. Any exception raised while reading
                // it falls through to the catch below and returns a false tuple.
                string chaveReferencia = _manager.SqlQueryUniq(strChave).ToString();

                // The reference is always wrapped in quotes here. Unlike the other emitters, an
                // empty key is sent as '' and not as SQL null.
                string localizarkey = $"EXEC dbo.[GERAR_NFE_SEFAZ] '{EscapeSql(nfnumero.Split('|')[0])}', '{EscapeSql(serie)}', '{EscapeSql(filial)}', 1, '{EscapeSql(chaveReferencia)}'";

                var strNFE = _manager.SqlQueryUniq(localizarkey);

                if (!string.IsNullOrWhiteSpace(strNFE))
                {
                    return new Tuple<string, bool>(strNFE, true);
                }
                else
                {
                    return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
                }

            }
            catch (Exception ex)
            {
                return new Tuple<string, bool>("Ocorreu um erro ao gerar XML da nota de devolução. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Delegates each row to ConverterNotaFiscal and keeps the row order of the DataTable.
        /// </summary>
        private List<jalriren.entities.NotaFiscal> ConvertData(Data.TableControl source)
        {
            var result =
                source.DataTable.Select().ToList().Select(
                    item => ConverterNotaFiscal(item)).ToList();
            return result;
        }

        /// <summary>
        /// Maps rows to the list-view shape of a note, with nested Terminal, Filial, SerieNF,
        /// EspecieSerie, NaturezaOperacao and NFE objects. Text fields are right-trimmed, and Ativo
        /// is set to true for every row.
        /// </summary>
        private List<jalriren.entities.NotaFiscal> ConvertDataList(Data.TableControl source)
        {
            // Only Terminal, Data_Contingencia, Justificativa_contingencia, TIPO_EMISSAO_NFE and
            // chave_nfe are checked for presence first. A missing TIPO_EMISSAO_NFE yields NORMAL,
            // and the other optional ones yield an empty string or a null date. Every other column
            // is indexed directly, so the query must return it or the indexer throws.
            // NUMERO_MODELO_FISCAL fills both the note and its EspecieSerie.
            var lista = source.DataTable.Select().ToList()
                .Select(item => new jalriren.entities.NotaFiscal
                {
                    Numero = item["NF_NUMERO"]?.ToString()?.TrimEnd(),
                    Terminal = new entities.Terminal(){Codigo = item.Table.Columns["Terminal"] == null? string.Empty : item["Terminal"]?.ToString()},
                    Filial = new entities.Filial(){ Nome = item["FILIAL"]?.ToString()?.TrimEnd() },
                    ConsumivelID = item["ConsumivelID"]?.ToGuidNullable(),
                    Serie = new SerieNF
                    {
                        Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                        CodigoSerieSintegra = item["SERIE_SINTEGRA"]?.ToString()?.TrimEnd(),
                        Especie = new entities.EspecieSerie
                        {
                            Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                            NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd()
                        }
                    },
                    NaturezaOperacao = new NaturezaOperacao
                    {
                        Nome = item["NATUREZA_DESCRICAO"]?.ToString()?.TrimEnd()
                    },
                    NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal
                    {
                        Status = item["STATUS_NFE"]?.ToString()?.TrimEnd(),
                        DataContingencia = item.Table.Columns["Data_Contingencia"] != null ? item["Data_Contingencia"].ToDateTimeNullable() : (DateTime?)null,
                        JustificativaContingencia = item.Table.Columns["Justificativa_contingencia"] == null? string.Empty : item["Justificativa_contingencia"]?.ToString(),
                        TipoEmissao = (item.Table.Columns["TIPO_EMISSAO_NFE"] == null ? TipoEmissaoNFENotaFiscal.NORMAL : item["TIPO_EMISSAO_NFE"].ToEnum<TipoEmissaoNFENotaFiscal>()),
                        Chave = item.Table.Columns["chave_nfe"] == null ? string.Empty : item["chave_nfe"]?.ToString()
                    },
                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd(),
                    IndicaConsumidor = item["INDICA_CONSUMIDOR_FINAL"].ToBoolean(),
                    Emissao = item["EMISSAO"].ToDateTime(DateTime.Today),
                    DataMovimentacao = item["DATA_SAIDA"].ToDateTime(DateTime.Today),
                    Quantidade = item["QTDE_TOTAL"].ToInt32(),
                    Valor = item["VALOR_TOTAL"].ToDecimal(),
                    Notas = item["OBS"]?.ToString(),
                    Ativo = true
                })
                .ToList();

            return lista;
        }

        /// <summary>
        /// Maps rows to the reduced shape used when reading stored XML: number, model, issue date,
        /// total, the authorization and cancellation XML, series code and NF-e status.
        /// </summary>
        private List<jalriren.entities.NotaFiscal> ConvertDataXml(Data.TableControl source)
        {
            var lista = source.DataTable.Select().ToList()
                .Select(item => new jalriren.entities.NotaFiscal
                {
                    Numero = item["NF_NUMERO"]?.ToString()?.TrimEnd(),
                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd(),
                    Emissao = item["EMISSAO"].ToDateTime(DateTime.Today),
                    Valor = item["VALOR_TOTAL"].ToDecimal(),
                    Xml = item["XML_NOTA"]?.ToString(),
                    XmlCancelamento = item["XML_NOTA_CANCELAMENTO"].ToString(),
                    Serie = new SerieNF
                    {
                        Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                        Especie = new entities.EspecieSerie
                        {
                            NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                        }
                    },
                    NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal
                    {
                        Status = item["STATUS_NFE"]?.ToString()?.TrimEnd()
                    }
                })
                .ToList();

            return lista;
        }

    }
}
