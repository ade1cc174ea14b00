/*
 * Reads and writes transfer suggestions: header rows in ESTOQUE_SUGESTAO_TRANSFERENCIA and their
 * product lines in ESTOQUE_SUGESTAO_PRODUTO. Every read starts from Query (headers) or QueryItem
 * (lines with their per-size quantities). Each of these is limited to suggestions whose origin
 * store has the code in _manager.Config.CodLoja, and callers wrap it in an outer select to filter,
 * sort, page or count. Raw rows are mapped by hand into entity objects. Saves try an UPDATE first
 * and fall back to an INSERT when no row was affected. Close and Reopen flip the LANCADO_LOJA
 * flag, which decides whether lines show up in GetAllPendente.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using Newtonsoft.Json;

namespace jalriren.libvloja
{
    public class SugestaoTransferencia : ISugestaoTransferencia
    {
        /// <summary>
        /// Supplies the configured store code used in every query and runs all SQL; it is shared by
        /// every method, so a different Manager scopes the whole class to another store.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Without an argument the class builds its own Manager; the other constructor lets callers
        /// share or replace it.
        /// </summary>
        public SugestaoTransferencia()
            : this(new Manager())
        {
        }

        public SugestaoTransferencia(Manager pManager) { _manager = pManager; }

        /// <summary>
        /// Maps each header row to an entity, trimming trailing spaces from text columns; a
        /// database null reaches ToString as DBNull and becomes an empty string. An empty table
        /// yields an empty list.
        /// </summary>
        private static List<entities.SugestaoTransferencia> ConvertData(TableControl source)
        {
            var result =
                source.DataTable.Select().ToList()
                    .Select(item => new entities.SugestaoTransferencia()
                    {
                        Codigo = item["SUGESTAO_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_SUGESTAO"]?.ToString()?.TrimEnd(),
                        Emissao = item["EMISSAO"].ToDateTime(),
                        Notas = item["OBS"]?.ToString()?.TrimEnd(),
                        Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
                        DataLimite = item["DATA_LIMITE_EFETIVACAO"].ToDateTimeNullable(),
                    }
                    ).ToList();
            return result;
        }

        /// <summary>
        /// Header query: a header is listed only if at least one of its product lines has an origin
        /// branch whose CODIGO_FILIAL equals the configured store code, so headers with no lines
        /// never appear.
        /// </summary>
        public string Query
        {
            get
            {
                return $@"SELECT 
					    EST.*
				        FROM ESTOQUE_SUGESTAO_TRANSFERENCIA EST
				        WHERE exists(select null from ESTOQUE_SUGESTAO_PRODUTO A1 join LOJAS_VAREJO B1 on A1.FILIAL = B1.FILIAL WHERE A1.SUGESTAO_TRANSFERENCIA = EST.SUGESTAO_TRANSFERENCIA and B1.CODIGO_FILIAL = '{_manager.Config.CodLoja}')";
            }
        }

        /// <summary>
        /// Line query: joins each product line to its header, to the origin and destination stores,
        /// and to the product's size grid. This gives TAMANHO_1..48 (size names) beside SA_1..48
        /// (quantities), paired by position. Only lines whose origin store is the configured store
        /// are returned.
        /// </summary>
        public string QueryItem
        {
            get
            {
                return $@"SELECT 
	                LEP.SUGESTAO_TRANSFERENCIA, EST.DESC_SUGESTAO, EST.EMISSAO, EST.RESPONSAVEL, EST.DATA_LIMITE_EFETIVACAO, LEP.FILIAL, LV.CODIGO_FILIAL, LEP.FILIAL_DESTINO, CODIGO_FILIAL_DESTINO = LVD.CODIGO_FILIAL, LEP.PRODUTO, COR_PRODUTO, QTDE, 
	                SA_1,  SA_2,  SA_3,  SA_4,  SA_5,  SA_6,  SA_7,  SA_8,  SA_9,  SA_10, SA_11, SA_12, 
	                SA_13, SA_14, SA_15, SA_16, SA_17, SA_18, SA_19, SA_20, SA_21, SA_22, SA_23, SA_24, 
	                SA_25, SA_26, SA_27, SA_28, SA_29, SA_30, SA_31, SA_32, SA_33, SA_34, SA_35, SA_36, 
	                SA_37, SA_38, SA_39, SA_40, SA_41, SA_42, SA_43, SA_44, SA_45, SA_46, SA_47, SA_48, 
	                PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48,
                    LEP.STATUS_SUGESTAO, LEP.LANCADO_LOJA, LEP.ROMANEIO_PRODUTO, LEP.DATA_EMISSAO_SAIDA
	                FROM ESTOQUE_SUGESTAO_PRODUTO LEP
                        JOIN ESTOQUE_SUGESTAO_TRANSFERENCIA EST ON LEP.SUGESTAO_TRANSFERENCIA = EST.SUGESTAO_TRANSFERENCIA
		                JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
		                JOIN LOJAS_VAREJO LVD ON LVD.FILIAL = LEP.FILIAL_DESTINO
		                JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
		                JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
	                WHERE LV.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Builds the filtered header query used by the list, paged and Count methods. An argument
        /// that is null, blank, or has no value adds no condition.
        /// </summary>
        public string GetQuery(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var result = Query;
            var condition = string.Empty;

            // Free-text search matches the code concatenated with the description, with a null
            // description treated as empty, so a key can hit either field.
            if (!string.IsNullOrWhiteSpace(chaves))
                condition += $" and SUGESTAO_TRANSFERENCIA + coalesce(DESC_SUGESTAO, '') like '{chaves.ToSqlSearchKey()}'";
            // Code filter is a prefix match; quotes are doubled so the value stays inside the SQL
            // literal.
            if (!string.IsNullOrWhiteSpace(codigo))
                condition += $" and SUGESTAO_TRANSFERENCIA like '{codigo.Replace("'", "''")}%'";
            // Refers to the outer alias sw, so this condition is valid only inside the wrapper
            // built below.
            if (!string.IsNullOrWhiteSpace(filialDestino))
                condition += $" and exists(select null from ESTOQUE_SUGESTAO_PRODUTO A1 join LOJAS_VAREJO B1 on A1.FILIAL = B1.FILIAL WHERE A1.SUGESTAO_TRANSFERENCIA = sw.SUGESTAO_TRANSFERENCIA and A1.FILIAL + B1.CODIGO_FILIAL like '{filialDestino.ToSqlSearchKey()}')";
            if (emissaoDe.HasValue)
                condition += $" and emissao >= '{emissaoDe.Value.ToSqlString()}'";
            if (emissaoAte.HasValue)
                condition += $" and emissao <= '{emissaoAte.Value.ToSqlString()}'";

            // Every condition starts with " and " (5 characters); Substring(5) drops the first
            // one. For example, " and emissao >= 'x' and emissao <= 'y'" becomes "emissao >= 'x'
            // and emissao <= 'y'". With no filters the bare Query is returned unwrapped.
            if (!string.IsNullOrWhiteSpace(condition))
                result = $"select * from ({result}) as sw where {condition.Substring(5)}";

            return result;
        }

        /// <summary>
        /// Returns the single header with exactly this code, or null when no row matches. A null
        /// code produces an empty literal.
        /// </summary>
        public entities.SugestaoTransferencia Get(string codigo)
        {
            var query = $"select * from ({Query}) as sw where SUGESTAO_TRANSFERENCIA = '{codigo?.Replace("'", "''")}'";

            var data = _manager.SqlQuery(query);
            var result = ConvertData(data)?.FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Unfiltered header list, newest emission first.
        /// </summary>
        public List<entities.SugestaoTransferencia> GetAll()
        {
            var query = $"select * from ({Query}) as sub order by EMISSAO desc";
            var data = _manager.SqlQuery(query);
            var result = ConvertData(data);

            return result;
        }

        public List<entities.SugestaoTransferencia> GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var query = GetQuery(chaves, codigo, filialDestino, emissaoDe, emissaoAte);
            var data = _manager.SqlQuery(query);
            var result = ConvertData(data);

            return result;
        }

        /// <summary>
        /// Same filters as GetAll, with sorting and paging delegated to Manager.SqlQuery; ToDefault
        /// is given emissao desc as the fallback sort expression.
        /// </summary>
        public List<entities.SugestaoTransferencia> GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte,
            string sortExpression, int skip, int take)
        {
            var query = GetQuery(chaves, codigo, filialDestino, emissaoDe, emissaoAte);
            var data = _manager.SqlQuery(query, sortExpression.ToDefault("emissao desc"), skip, take);
            var result = ConvertData(data);

            return result;
        }

        /// <summary>
        /// Counts the rows of the same filtered query, so it matches the total that the paged
        /// GetAll would page through.
        /// </summary>
        public int Count(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var query = $"select count(0) from ({GetQuery(chaves, codigo, filialDestino, emissaoDe, emissaoAte)}) as sc";
            var result = _manager.SqlQueryUniq(query).ToInt32();

            return result;
        }

        /// <summary>
        /// Pending lines are those not yet marked as entered at the store, with a positive
        /// quantity, and whose limit date is today or later. A null limit is replaced by a fixed
        /// late date in the SQL so such lines always pass the date test.
        /// </summary>
        public List<entities.ItemSugestaoTransferencia> GetAllPendente()
        {
            var query = $"select * from ({QueryItem}) as sub where LANCADO_LOJA = 0 and QTDE > 0 and coalesce(DATA_LIMITE_EFETIVACAO, '2079-01-01') >= '{DateTime.Today.ToSqlString()}'";
            var source = _manager.SqlQuery(query);

            var result = new List<entities.ItemSugestaoTransferencia>();
            // Each row becomes one item carrying copies of its header, product, colour, both
            // stores and the exit document fields; Filial.Nome holds the FILIAL column and
            // Filial.Codigo the store code.
            foreach(var item in source.DataTable.Select().ToList())
            {
                var model = new entities.ItemSugestaoTransferencia()
                {
                    SugestaoTransferencia = new entities.SugestaoTransferencia()
                    {
                        Codigo = item["SUGESTAO_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_SUGESTAO"]?.ToString()?.TrimEnd(),
                        Emissao = item["EMISSAO"].ToDateTime(),
                        Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
                        DataLimite = item["DATA_LIMITE_EFETIVACAO"].ToDateTimeNullable(),
                    },
                    Produto = new entities.Produto()
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                    },
                    CorProduto = new entities.CorProduto()
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                    },
                    Quantidade = item["QTDE"].ToInt32(),
                    Filial = new entities.Filial()
                    {
                        Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                        Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                    },
                    FilialDestino = new entities.Filial()
                    {
                        Codigo = item["CODIGO_FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                        Nome = item["FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                    },
                    IndicaLancamentoLoja = item["LANCADO_LOJA"].ToBoolean(),
                    Saida = new entities.Saida()
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Emissao = item["DATA_EMISSAO_SAIDA"].ToDateTime(DateTime.Today),
                    },
                    Tamanhos = new List<entities.TamanhoSugestaoTransferencia>(),
                };

                // Walks the 48 size slots of the grid; slot p's name comes from TAMANHO_p and its
                // quantity from SA_p, and p is stored as Posicao so saving can write back to SA_p.
                for (var p = 1; p <= 48; p++)
                {
                    var tamanho = item[$"TAMANHO_{p}"]?.ToString();
                    // Slots with a blank name or a name containing a dot are left out, so Tamanhos
                    // may hold fewer than 48 entries and positions can have gaps.
                    if (string.IsNullOrWhiteSpace(tamanho) || tamanho.Contains('.'))
                        continue;

                    model.Tamanhos.Add(
                        new entities.TamanhoSugestaoTransferencia()
                        {
                            Tamanho = new entities.Tamanho() { Nome = tamanho, Posicao = p },
                            Quantidade = item[$"SA_{p}"].ToInt32()
                        });

                }

                result.Add(model);
            }

            return result;
        }

        /// <summary>
        /// All lines of one suggestion for the configured origin store, regardless of LANCADO_LOJA,
        /// quantity or limit date. Unlike GetAllPendente, the nested header carries only code and
        /// name.
        /// </summary>
        public List<entities.ItemSugestaoTransferencia> GetItens(string codigo)
        {
            var query = $"select * from ({QueryItem}) as sw where SUGESTAO_TRANSFERENCIA = '{codigo?.Replace("'", "''")}'";
            var source = _manager.SqlQuery(query);

            var result = new List<entities.ItemSugestaoTransferencia>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                var model = new entities.ItemSugestaoTransferencia()
                {
                    SugestaoTransferencia = new entities.SugestaoTransferencia()
                    {
                        Codigo = item["SUGESTAO_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_SUGESTAO"]?.ToString()?.TrimEnd(),
                    },
                    Produto = new entities.Produto()
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                    },
                    CorProduto = new entities.CorProduto()
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                    },
                    Quantidade = item["QTDE"].ToInt32(),
                    Filial = new entities.Filial()
                    {
                        Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                        Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                    },
                    FilialDestino = new entities.Filial()
                    {
                        Codigo = item["CODIGO_FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                        Nome = item["FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                    },
                    IndicaLancamentoLoja = item["LANCADO_LOJA"].ToBoolean(),
                    Saida = new entities.Saida()
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Emissao = item["DATA_EMISSAO_SAIDA"].ToDateTime(DateTime.Today),
                    },
                    Tamanhos = new List<entities.TamanhoSugestaoTransferencia>(),
                };

                // Same slot-to-size mapping as in GetAllPendente; both loops must stay in step
                // with the SA_/TAMANHO_ columns in QueryItem.
                for (var p = 1; p <= 48; p++)
                {
                    var tamanho = item[$"TAMANHO_{p}"]?.ToString();
                    if (string.IsNullOrWhiteSpace(tamanho) || tamanho.Contains('.'))
                        continue;

                    model.Tamanhos.Add(
                        new entities.TamanhoSugestaoTransferencia()
                        {
                            Tamanho = new entities.Tamanho() { Nome = tamanho, Posicao = p },
                            Quantidade = item[$"SA_{p}"].ToInt32()
                        });

                }

                result.Add(model);
            }

            return result;
        }

        /// <summary>
        /// Upsert of a header. The UPDATE runs first, and the INSERT is issued only when it reports
        /// zero or fewer affected rows. STATUS_SUGESTAO is reset to "0" on every save.
        /// </summary>
        public void Save(entities.SugestaoTransferencia item)
        {
            var data = new DataQuery("ESTOQUE_SUGESTAO_TRANSFERENCIA");
            data.AddColumnItem(new PairColumnValue("SUGESTAO_TRANSFERENCIA ", item.Codigo, true));

            data.AddColumnItem(new PairColumnValue("DESC_SUGESTAO          ", item.Nome));
            data.AddColumnItem(new PairColumnValue("RESPONSAVEL            ", item.Responsavel));
            data.AddColumnItem(new PairColumnValue("EMISSAO                ", item.Emissao));
            data.AddColumnItem(new PairColumnValue("OBS                    ", item.Notas));
            data.AddColumnItem(new PairColumnValue("DATA_LIMITE_EFETIVACAO ", item.DataLimite));
            data.AddColumnItem(new PairColumnValue("STATUS_SUGESTAO        ", "0"));

            data.AddWhereItem(new PairColumnValue("ROMANEIO_PRODUTO", item.Codigo), Conditional.Equal, Logical.And);

            // An exception from the UPDATE stops the method before the INSERT is tried.
            var result = _manager.SqlExecute(data.UpdateString());
            if (result <= 0)
                _manager.SqlExecute(data.InsertString());
        }

        /// <summary>
        /// Upsert of one product line. The WHERE clause matches on suggestion code, origin store,
        /// destination store, product and colour, so these five values together identify the row to
        /// update.
        /// </summary>
        public void SaveItemSugestaoTransferencia(entities.ItemSugestaoTransferencia item)
        {
            var data = new DataQuery("ESTOQUE_SUGESTAO_PRODUTO");
            data.AddColumnItem(new PairColumnValue("SUGESTAO_TRANSFERENCIA", item.SugestaoTransferencia.Codigo, true));
            // The store's Nome is written as FILIAL, the same column that GetItens and
            // GetAllPendente read into Nome, so the entity must carry the FILIAL value there, not
            // the store code.
            data.AddColumnItem(new PairColumnValue("FILIAL                ", item.Filial.Nome, true));
            data.AddColumnItem(new PairColumnValue("FILIAL_DESTINO        ", item.FilialDestino.Nome, true));
            data.AddColumnItem(new PairColumnValue("PRODUTO               ", item.Produto.Codigo, true));
            data.AddColumnItem(new PairColumnValue("COR_PRODUTO           ", item.CorProduto.Codigo, true));

            data.AddColumnItem(new PairColumnValue("QTDE                  ", item.Quantidade));
            data.AddColumnItem(new PairColumnValue("STATUS_SUGESTAO       ", "0"));
            // The stored flag is taken from the item, so saving a line can also close or reopen
            // it.
            data.AddColumnItem(new PairColumnValue("LANCADO_LOJA          ", item.IndicaLancamentoLoja));

            // A null Saida writes null for both exit-document columns.
            data.AddColumnItem(new PairColumnValue("ROMANEIO_PRODUTO      ", item.Saida?.Codigo));
            data.AddColumnItem(new PairColumnValue("DATA_EMISSAO_SAIDA    ", item.Saida?.Emissao));

            // Each size writes its quantity to SA_{Posicao}; Posicao must be 1–48 to name an
            // existing column, and slots absent from Tamanhos keep their previous value on update.
            foreach (var tam in item.Tamanhos)
                data.AddColumnItem(new PairColumnValue($"SA_{tam.Tamanho.Posicao}", tam.Quantidade));

            data.AddWhereItem(new PairColumnValue("SUGESTAO_TRANSFERENCIA ", item.SugestaoTransferencia.Codigo), Conditional.Equal, Logical.And);
            data.AddWhereItem(new PairColumnValue("FILIAL                 ", item.Filial.Nome), Conditional.Equal, Logical.And);
            data.AddWhereItem(new PairColumnValue("FILIAL_DESTINO         ", item.FilialDestino.Nome), Conditional.Equal, Logical.And);
            data.AddWhereItem(new PairColumnValue("PRODUTO                ", item.Produto.Codigo), Conditional.Equal, Logical.And);
            // The last condition is added without a logical operator after it, ending the WHERE
            // chain.
            data.AddWhereItem(new PairColumnValue("COR_PRODUTO            ", item.CorProduto.Codigo), Conditional.Equal);

            // Same update-then-insert sequence as Save; a failing UPDATE throws before any INSERT.
            var result = _manager.SqlExecute(data.UpdateString());
            if (result <= 0)
                _manager.SqlExecute(data.InsertString());
        }

        /// <summary>
        /// Marks as entered at the store (lancado_loja = 1) every line of the suggestion whose
        /// origin is the configured store and whose destination store has the given code. These
        /// lines then drop out of GetAllPendente.
        /// </summary>
        public void Close(string codigo, string codigoFilialDestino)
        {
            var sql = $@"update a set 
                    lancado_loja = 1 
                    from estoque_sugestao_produto a
                        join lojas_varejo b on a.filial = b.filial
                        join lojas_varejo c on a.filial_destino = c.filial
                    where b.codigo_filial = '{_manager.Config.CodLoja}' 
                        and a.sugestao_transferencia = '{codigo?.Replace("'", "''")}'
                        and c.codigo_filial = '{codigoFilialDestino?.Replace("'", "''")}'";

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Reverses Close for the same set of lines by setting lancado_loja back to 0, which makes
        /// them eligible for GetAllPendente again if quantity and limit date still qualify.
        /// </summary>
        public void Reopen(string codigo, string codigoFilialDestino)
        {
            var sql = $@"update a set 
                    lancado_loja = 0 
                    from estoque_sugestao_produto a
                        join lojas_varejo b on a.filial = b.filial
                        join lojas_varejo c on a.filial_destino = c.filial
                    where b.codigo_filial = '{_manager.Config.CodLoja}' 
                        and a.sugestao_transferencia = '{codigo?.Replace("'", "''")}'
                        and c.codigo_filial = '{codigoFilialDestino?.Replace("'", "''")}'";

            _manager.SqlExecute(sql);
        }

    }
}
