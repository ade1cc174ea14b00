/*
 * Manages a queue table of fiscal-document cancellation requests for the configured store. Every
 * read wraps GetQuery's base select in an outer filter and maps the rows through ConvertData.
 * Insert, lookup and delete first read the series' fiscal model number: model 59 rows are also
 * matched on an equipment id taken from LOJA_CF_SAT, and other models are matched on number,
 * series and branch. A request is pending while its resultado is null: InserirCancelamento resets
 * it to null, and ConcluirCancelamento or SetErro write the outcome text.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;

namespace jalriren.libvloja
{
    public class FilaNotasCancelamento : IFilaNotasCancelamento
    {
        private Manager _manager;
        public FilaNotasCancelamento() : this(new Manager()){ }
        public FilaNotasCancelamento( Manager pManager )
        {
            _manager = pManager;
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; a null input
        /// returns null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Turns a comma-separated terminal list into quoted SQL literals. Items that already carry
        /// quotes are unwrapped and un-doubled before being re-escaped, so quoted and bare input
        /// give the same result: "'01', 02" becomes "'01'" and "02", then "'01','02'". The input
        /// must not be null.
        /// </summary>
        private static string ListaTerminais(string terminais)
        {
            return string.Join(",", terminais.Split(',')
                .Select(t => t.Trim())
                .Select(t => t.Length >= 2 && t.StartsWith("'") && t.EndsWith("'") ? t.Substring(1, t.Length - 2).Replace("''", "'") : t)
                .Select(t => "'" + Escape(t) + "'"));
        }
        public string GetQuery()
        {
            string result = @"select * from fila_notas_cancelamento (nolock)";

            return result;
        }
        /// <summary>
        /// Every column read here must exist in the table, because the DataRow indexer throws on an
        /// unknown name; queries without the series join therefore add an empty cod_serie_sintegra
        /// column. DataProcessamento is set to null whatever the row holds.
        /// </summary>
        public List<entities.FilaNotasCancelamento> ConvertData(DataTable dt)
        {
            var result = dt.Select().ToList().Select(item => new entities.FilaNotasCancelamento
            {
                ChaveNFE = item["CHAVE_NFE"]?.ToString()?.TrimEnd(),
                DataInclusao = item["DATAINCLUSAO"].ToDateTime(DateTime.Now),
                DataProcessamento = default(DateTime?),
                Filial = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                Justificativa = item["JUSTIFICATIVA"]?.ToString()?.TrimEnd(),
                NFNumero = item["NF_NUMERO"]?.ToString()?.TrimEnd(),
                ProtocoloAutorizacao = item["PROTOCOLO_AUTORIZACAO_NFE"]?.ToString()?.TrimEnd(),
                SerieNF = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                CodSerieSintegra = item["cod_serie_sintegra"]?.ToString()?.TrimEnd(),
                Terminal = item["TERMINAL"]?.ToString()?.TrimEnd(),
                Resultado = item["RESULTADO"]?.ToString()?.TrimEnd()
            }).ToList();

            return result;
        }

        /// <summary>
        /// Selects pending requests (null resultado) for the configured store, adding each row's
        /// sintegra series code through the join on series_nf.
        /// </summary>
        public List<entities.FilaNotasCancelamento> GetCancelamentoPendente(string terminais, bool todos)
        {
            var query = GetQuery();
            // A missing setting reads as null, so only the exact value "1" enables the extra join.
            var isServicoEmissaoSAT = ConfigurationManager.AppSettings["ServicoEmissaoSAT"] == "1";
            var whereVendaPgto = "";

            // This is an inner join, so while the setting is on, only requests whose fiscal note
            // exists with GERADO_PROCEDURE = 1 are returned.
            if (isServicoEmissaoSAT)
                whereVendaPgto = "join LOJA_NOTA_FISCAL b on sub.nf_numero = b.NF_NUMERO and sub.SERIE_NF = b.SERIE_NF and sub.CODIGO_FILIAL = b.CODIGO_FILIAL and GERADO_PROCEDURE = 1";
            string whereSAT = string.Empty;
            query = string.Format(@"select 
                                        sub.CHAVE_NFE, 
		                                sub.DATAINCLUSAO, 
		                                sub.CODIGO_FILIAL, 
		                                sub.JUSTIFICATIVA, 
		                                sub.NF_NUMERO, 
		                                sub.PROTOCOLO_AUTORIZACAO_NFE, 
		                                sub.TERMINAL, 
		                                sub.RESULTADO,
		                                serie_nf = sub.serie_nf,
                                        sf.cod_serie_sintegra
                                    from ({0}) as sub 
		                                inner join series_nf sf (nolock) on sf.serie_nf = sub.serie_nf
                                        {2}
									where resultado is null 
										and sub.codigo_filial = '{1}'", query, _manager.Config.CodLoja, whereVendaPgto);

            // With a null or empty list, pending requests from all terminals are returned.
            if (!string.IsNullOrEmpty(terminais))
                whereSAT += string.Format(@" and terminal in ({0})", ListaTerminais(terminais));

            query += whereSAT;

            var result = ConvertData(_manager.SqlQuery(query).DataTable);

            return result;
        }
        /// <summary>
        /// Single-terminal variant: it has no series_nf join, so every row gets an empty
        /// cod_serie_sintegra.
        /// </summary>
        public List<entities.FilaNotasCancelamento> GetCancelamentoPendente(string terminal)
        {
            var query = GetQuery();
            query = string.Format(@"select *, '' as cod_serie_sintegra from ({0}) as sub 
                                    where resultado is null 
                                        and Terminal = '{1}' 
										and codigo_filial = '{2}'", query, Escape(terminal), _manager.Config.CodLoja);

            var result = ConvertData(_manager.SqlQuery(query).DataTable);

            return result;
        }
        /// <summary>
        /// Returns the first request matching the note, or null when none matches.
        /// </summary>
        public entities.FilaNotasCancelamento GetCancelamento(string NFNumero, string SerieNF, string chave)
        {
            string queryModelo = @"select ctb.NUMERO_MODELO_FISCAL From SERIES_NF sn
	                                        inner join CTB_ESPECIE_SERIE ctb on sn.ESPECIE_SERIE = ctb.ESPECIE_SERIE
                                        where SERIE_NF = '" + Escape(SerieNF) + "'";
            // Resolves the fiscal model number from the series' specie. When no row is found, the
            // series is handled as model 59.
            var modelo = _manager.SqlQueryUniq(queryModelo);

            if (modelo == null) modelo = "59";

            var query = GetQuery();
            if (modelo.Trim() != "59")
            {
                query = string.Format(@"select *, '' as cod_serie_sintegra from ({0}) as sub 
                                    where nf_numero = '{1}' 
                                        and serie_nf = '{2}'
										and codigo_filial = '{3}'", query, Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja);
                var result = ConvertData(_manager.SqlQuery(query).DataTable);

                return result.FirstOrDefault();
            }
            else
            {
                // For model 59, the note number is looked up as id_loja_cf_sat to find its
                // equipment. If no LOJA_CF_SAT row exists, @idEquipamento stays null, and under
                // the default ANSI_NULLS setting the equality filter then matches nothing.
                query = string.Format(@"

                                        declare @idEquipamento numeric (9,0)

                            select @idEquipamento = id_equipamento from LOJA_CF_SAT 
                            where id_loja_cf_sat = '{1}' and serie_nf = '{2}'
								                                and codigo_filial = '{3}'
                                                                
                            
                            select *, '' as cod_serie_sintegra from ({0}) as sub 
                                    where nf_numero = '{1}' 
                                        and serie_nf = '{2}'
										and codigo_filial = '{3}'
                                         and idequipamento = @idEquipamento   ", query, Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja);
                var result = ConvertData(_manager.SqlQuery(query).DataTable);

                return result.FirstOrDefault();
            }
        }
        /// <summary>
        /// Upserts a request. An existing row for the same note gets its resultado cleared, a new
        /// justification and the current date, so it becomes pending again. Otherwise a row is
        /// copied from the source tables with top 1. If the source has no matching note, nothing is
        /// inserted and no error is raised.
        /// </summary>
        public void InserirCancelamento(string NFNumero, string SerieNF, string justificativa, string terminal, string equipamento = null)
        {

            string queryModelo = @"select ctb.NUMERO_MODELO_FISCAL From SERIES_NF sn
	                                        inner join CTB_ESPECIE_SERIE ctb on sn.ESPECIE_SERIE = ctb.ESPECIE_SERIE
                                        where SERIE_NF = '" + Escape(SerieNF) + "'";
            var modelo = _manager.SqlQueryUniq(queryModelo);

            if (modelo == null) modelo = "59";

            var query = "";
            // Model 65 takes key, protocol and terminal from loja_nota_fiscal joined to
            // loja_venda_pgto.
            if (modelo.Trim() == "65")
            {
                query = string.Format(@"
						if (exists(select top 1 0 from dbo.fila_notas_cancelamento where nf_numero = '{1}' and serie_nf = '{2}' and codigo_filial = '{3}'))
						begin
							update fila_notas_cancelamento 
								set resultado = null, justificativa = '{0}', datainclusao = getdate() 
								where nf_numero = '{1}' and serie_nf = '{2}' and codigo_filial = '{3}'                                
						end
						else
						begin
							insert into FILA_NOTAS_CANCELAMENTO 
							(
								codigo_filial, nf_numero, serie_nf, chave_nfe, protocolo_autorizacao_nfe, 
								justificativa, datainclusao, terminal  
							)
							select 
								top 1 a.codigo_filial, nf_numero, serie_nf, chave_nfe, protocolo_autorizacao_nfe, 
								'{0}', getdate(), d.terminal 
							from loja_nota_fiscal a
							join loja_venda_pgto d on a.codigo_filial = d.codigo_filial 
								and a.nf_numero = d.numero_fiscal_venda and a.serie_nf = d.serie_nf_saida
							where nf_numero = '{1}' and serie_nf = '{2}'
								and a.codigo_filial = '{3}'
						end", Escape(justificativa), Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja);
            }
            else if (modelo.Trim() == "59" && _manager.Config.TabelaSat)
            {
                // Model 59 with the SAT table enabled keys the request by terminal and equipment
                // as well. It copies chave_cfe into chave_nfe and leaves the protocol empty. Model
                // 59 without TabelaSat falls through to the generic branch.
                query = string.Format(@"                            
						    
                            declare @idEquipamento numeric (9,0)

                            select @idEquipamento = id_equipamento from LOJA_CF_SAT 
                            where id_loja_cf_sat = '{1}' and serie_nf = '{2}'
								                                and codigo_filial = '{3}'
                                                                and terminal = '{4}' 
                            if (exists(select top 1 0 from dbo.fila_notas_cancelamento where nf_numero = '{1}' and serie_nf = '{2}' and codigo_filial = '{3}' and terminal = '{4}' and idequipamento = @idEquipamento ))
						    begin
							    update fila_notas_cancelamento 
								    set resultado = null, justificativa = '{0}', datainclusao = getdate() 
								    where nf_numero = '{1}' and serie_nf = '{2}' and codigo_filial = '{3}' and terminal = '{4}' and idequipamento = @idEquipamento
						    end
						    else
						    begin
							    insert into fila_notas_cancelamento 
							    (
								    codigo_filial, nf_numero, serie_nf, chave_nfe, protocolo_autorizacao_nfe, 
								    justificativa, datainclusao, terminal , idequipamento 
							    )
							    select 
								    top 1 a.codigo_filial, id_loja_cf_sat, serie_nf, chave_cfe, '', 
								    '{0}', getdate(), d.terminal, @idEquipamento 
							    from LOJA_CF_SAT a
							    join loja_venda_pgto d on a.guid_venda_sat = d.guid_venda_sat
							    where id_loja_cf_sat = '{1}' and serie_nf = '{2}'
								    and a.codigo_filial = '{3}'
                                    and d.terminal = '{4}'
                                    and  a.ID_EQUIPAMENTO = @idEquipamento                            
						    end", Escape(justificativa), Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja, Escape(terminal));
            }
            else
            {
                // The generic branch reaches the terminal through an exchange and its sale, both
                // left-joined; when no sale is found, it uses the configured terminal.
                query = string.Format(@"
						    if (exists(select top 1 0 from dbo.fila_notas_cancelamento where nf_numero = '{1}' and serie_nf = '{2}' and codigo_filial = '{3}'))
						    begin
							    update fila_notas_cancelamento 
								    set resultado = null, justificativa = '{0}', datainclusao = getdate()
								    where nf_numero = '{1}' and serie_nf = '{2}' and codigo_filial = '{3}'
						    end
						    else
						    begin
							    insert into fila_notas_cancelamento 
							    (
								    codigo_filial, nf_numero, serie_nf, chave_nfe, protocolo_autorizacao_nfe, 
								    justificativa, datainclusao, terminal 
							    )
							    select 
								    top 1 a.codigo_filial, nf_numero, serie_nf, chave_nfe, protocolo_autorizacao_nfe, 
								    '{0}', getdate(), isnull(b.terminal, '{4}')
							    from loja_nota_fiscal a
							    left join loja_venda_troca d on a.nf_numero = NF_NUMERO_TROCA and a.serie_nf = SERIE_NF_TROCA
                                left join LOJA_VENDA b on d.TICKET = b.TICKET and d.DATA_VENDA = b.DATA_VENDA and d.CODIGO_FILIAL = b.CODIGO_FILIAL
							    where nf_numero = '{1}' and serie_nf = '{2}'
								    and a.codigo_filial = '{3}'
						    end", Escape(justificativa), Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja, _manager.Config.Terminal);

            }

            _manager.SqlExecute(query);
        }
        /// <summary>
        /// Records the outcome for a request. For series "59" or "CFE" (any case), nf is matched
        /// against chave_nfe and the series is ignored; the "1 =1" keeps the trailing "and" valid.
        /// Other series match nf_numero and serie_nf. The serie argument must not be null, since
        /// ToUpper is called on it. Returns true when SqlExecute reports a positive count.
        /// </summary>
        public bool ConcluirCancelamento(string nf, string serie, string filial, string resultado)
        {
            var query = string.Format(@"update fila_notas_cancelamento 
									set resultado = '{0}'
									where codigo_filial = '{1}' 
										and {2} 
										and   {3}", Escape(resultado), Escape(filial), (serie == "59" || serie.ToUpper() == "CFE") ? " chave_nfe = '" + Escape(nf) + "'" : " nf_numero = '" + Escape(nf) + "' ", (serie == "59" || serie.ToUpper() == "CFE") ? " 1 =1 " : " serie_nf = '" + Escape(serie) + "'");

            return _manager.SqlExecute(query) > 0;
        }
        /// <summary>
        /// Removes the request for a note. Model 59 deletes only the row whose idequipamento
        /// matches the LOJA_CF_SAT lookup; other models delete by number, series and branch.
        /// </summary>
        public void DeleteCancelamento(string NFNumero, string SerieNF)
        {
            string queryModelo = @"select ctb.NUMERO_MODELO_FISCAL From SERIES_NF sn
	                                        inner join CTB_ESPECIE_SERIE ctb on sn.ESPECIE_SERIE = ctb.ESPECIE_SERIE
                                        where SERIE_NF = '" + Escape(SerieNF) + "'";
            var modelo = _manager.SqlQueryUniq(queryModelo);

            if (modelo == null) modelo = "59";


            var query = GetQuery();
            if (modelo.Trim() != "59")
            {
                var queryDelete = string.Format(@"delete fila_notas_cancelamento 
                                        where nf_numero = '{0}' 
                                            and serie_nf = '{1}' 
											and codigo_filial = '{2}'", Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja);

                _manager.SqlExecute(queryDelete);
            }
            else
            {
                var queryDelete = string.Format(@"
                                        declare @idEquipamento numeric (9,0)
                                        select @idEquipamento = id_equipamento from LOJA_CF_SAT 
                                            where id_loja_cf_sat = '{0}' and serie_nf = '{1}'
								                                and codigo_filial = '{2}'
                                        delete fila_notas_cancelamento 
                                        where nf_numero = '{0}' 
                                            and serie_nf = '{1}' 
											and codigo_filial = '{2}'
											and idequipamento = @idEquipamento   ", Escape(NFNumero), Escape(SerieNF), _manager.Config.CodLoja);

                _manager.SqlExecute(queryDelete);
            }
        }
        /// <summary>
        /// Writes nota.Motivo as the resultado of the matching request and returns the same
        /// instance. nota.Filial and nota.Serie must be non-null.
        /// </summary>
        public entities.NotaFiscal SetErro(entities.NotaFiscal nota)
        {
            var query = string.Format(@"update fila_notas_cancelamento set Resultado = '{0}' where CODIGO_FILIAL = '{1}' and NF_NUMERO = '{2}' and SERIE_NF = '{3}'", Escape(nota.Motivo), nota.Filial.Codigo, nota.Numero, nota.Serie.Codigo);

            _manager.SqlExecute(query);

            return nota;
        }
        /// <summary>
        /// Applies the same filter as the four-argument overload. A call with exactly four
        /// arguments binds to that overload, because C# prefers the candidate that omits no
        /// optional parameter.
        /// </summary>
        public bool ConcluirCancelamento(string NF, string Serie, string Filial, string Resultado, string idEquipamento = null)
        {
            var query = string.Format(@"update fila_notas_cancelamento 
									set resultado = '{0}'
									where codigo_filial = '{1}' 
										and {2} 
										and   {3}", Escape(Resultado), Escape(Filial), (Serie == "59" || Serie.ToUpper() == "CFE") ? " chave_nfe = '" + Escape(NF) + "'" : " nf_numero = '" + Escape(NF) + "' ", (Serie == "59" || Serie.ToUpper() == "CFE") ? " 1 =1 " : " serie_nf = '" + Escape(Serie) + "'");

            return _manager.SqlExecute(query) > 0;
        }
    }
}
