/*
 * Reads and writes transfer suggestions and their items for the store whose code comes from
 * _manager.Config.CodLoja, building SQL text and running it through the shared Manager. Query and
 * QueryItem are the base selects, one at header level and one at item level. Every read wraps one
 * of them in an outer select with its own filters. GetAll and Count share GetQuery, so a page and
 * its count see the same filter, and item reads issue one extra query per item row to load the
 * size breakdown. Save writes the header and SaveItemSugestaoTransferencia writes the items, while
 * Close and Reopen flip the FromStore flag that GetAllPendente filters on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using System.Data;
using jalriren.entities;

namespace  jalriren.nativedata
{
    public class SugestaoTransferencia : jalriren.data.ISugestaoTransferencia
    {
        /// <summary>
        /// Holds the connection, configuration and query helpers; every method reads CodLoja from
        /// it and runs its SQL through this instance.
        /// </summary>
        private readonly Manager _manager;
        /// <summary>
        /// Creates its own Manager, for callers that don't inject one.
        /// </summary>
        public SugestaoTransferencia()
            : this(new Manager())
        {
        }
        /// <summary>
        /// Uses the given Manager as is; it isn't checked for null here, so a null only fails at
        /// the first query.
        /// </summary>
        public SugestaoTransferencia(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. x'y
        /// becomes x''y. Null stays null, and string.Format renders that as an empty string, so a
        /// null code compares against ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps every row of the result to a header entity. A NULL column arrives as DBNull, whose
        /// ToString is empty, so text fields become "" rather than null, and TrimEnd strips
        /// trailing spaces. DataRow column lookup falls back to a case-insensitive match, which
        /// lets the uppercase names here reach the lowercase aliases of Query.
        /// </summary>
        static List<jalriren.entities.SugestaoTransferencia> ConvertData(TableControl source)
        {
            var aux = source.DataTable.Select().ToList().Select(item => new jalriren.entities.SugestaoTransferencia
            {
                Codigo = item["SUGESTAO_TRANSFERENCIA"]?.ToString().TrimEnd(),
                Nome = item["DESC_SUGESTAO"]?.ToString().TrimEnd(),
                Emissao = item["EMISSAO"].ToDateTime(),
                Notas = item["OBS"]?.ToString().TrimEnd(),
                Responsavel = item["RESPONSAVEL"]?.ToString().TrimEnd(),
                DataLimite = item["DATA_LIMITE_EFETIVACAO"].ToDateTimeNullable()       
            }).ToList();
            return aux;
        }

        /// <summary>
        /// Header-level select, limited to suggestions that have at least one item whose origin
        /// unit has the configured store code. Because it joins the items, a suggestion with
        /// several such items yields one row per item.
        /// </summary>
        public string Query
        {
            get
            {
                var query = @"select 
	                        a1.code as sugestao_transferencia,
	                        a.date as emissao, 
	                        a1.name as desc_sugestao,
	                        a2.name as responsavel,
	                        a.limit as data_limite_efetivacao,
	                        a.notes as obs,
	                        '' as status_sugestao
                        from suggestiontransfer a
                        join object a1 on a1.id = a.id
                        left join object a2 on a1.id = a1.createdbyid
                        join SuggestionTransferItem b on b.SuggestionTransferID = a.ID 
                        join businessunit c on c.id = b.BusinessUnitID 
                        join Object c1 on c1.ID = c.id
                        where c1.Code = '{0}'";

                return string.Format(query, _manager.Config.CodLoja);
            }
        }
        /// <summary>
        /// Item-level select with one row per suggestion item whose origin unit is the configured
        /// store. It returns the origin and destination units, the product, the variant code as the
        /// color, the quantity, the FromStore flag exposed as LANCADO_LOJA, and the optional stock
        /// movement code. The left joins keep items that have no stock movement and leave
        /// ROMANEIO_PRODUTO null for them.
        /// </summary>
        public string QueryItem
        {
            get
            {
                var query = @"
                    select 
	                    a1.code as sugestao_transferencia,
	                    a1.name as desc_sugestao,
	                    a.date as emissao, 
	                    a2.name as responsavel,
	                    a.limit as data_limite_efetivacao,
	                    c1.name as filial,
	                    c1.code as codigo_filial,
	                    d1.name as filial_destino,
	                    d1.code as codigo_filial_destino,
	                    g1.code as produto,
						g1.name as desc_produto,
	                    f.Code as cor_produto,
	                    b.Quantity as qtde,
	                    0 as status_sugestao,
	                    b.FromStore as lancado_loja,
	                    h1.code as romaneio_produto,
	                    a.Date as data_emissao_saida
                    from suggestiontransfer a
                    join object a1 on a1.id = a.id
                    left join object a2 on a1.id = a1.createdbyid
                    join suggestiontransferitem b on b.suggestiontransferid = a.id 
                    join businessunit c on c.id = b.businessunitid 
                    join object c1 on c1.id = c.id
                    join businessunit d on d.id = b.DestinationBusinessUnitID
                    join object d1 on d1.id = d.id
                    join sku e on e.id = b.skuid
                    join productvariant f on f.id = e.productvariantid
                    join product g on g.id = e.productid
                    join object g1 on g1.id = g.id
                    left join StockIO h on h.ID = b.StockIOID
                    left join object h1 on h1.id = h.id
                    where c1.code = '{0}'";

                return string.Format(query, _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Builds the filtered header SQL. Each supplied argument appends a clause that starts with
        /// " and ", while blank strings and null dates add nothing. chaves and filialDestino go
        /// through ToSqlSearchKey, codigo becomes a prefix match, and dates are formatted with
        /// ToSqlString.
        /// </summary>
        public string GetQuery(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            // Starts from the unfiltered header query; the filters go on an outer select so they
            // can refer to the column aliases.
            var filter = Query;
            var where = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and SUGESTAO_TRANSFERENCIA + coalesce(DESC_SUGESTAO, '') like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(codigo))
                where += string.Format(" and SUGESTAO_TRANSFERENCIA like '{0}%'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(filialDestino))
                where += string.Format(" and filial_destino + codigo_filial_destino like '{0}')", filialDestino.ToSqlSearchKey());

            if (emissaoDe != null)
                where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte != null)
                where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            // Substring(5) drops the leading " and " of the first clause. Example: with only
            // codigo = "AB", where is " and SUGESTAO_TRANSFERENCIA like 'AB%'", so the result is
            // select * from (Query) as sw where SUGESTAO_TRANSFERENCIA like 'AB%'. With no
            // arguments, Query is returned unwrapped.
            if (!string.IsNullOrWhiteSpace(where))
                filter = string.Format("select * from ({0}) as sw where {1}", filter, where.Substring(5));

            return filter;
        }

        /// <summary>
        /// Exact match on the suggestion code. FirstOrDefault takes the first of the possibly
        /// repeated rows, or returns null when the code has no item for this store.
        /// </summary>
        public jalriren.entities.SugestaoTransferencia Get(string codigo)
        {
            var sql = string.Format("select * from ({0}) as sw where SUGESTAO_TRANSFERENCIA = '{1}'", Query, EscapeSql(codigo));
            var result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns all headers for the store, newest emission first, without paging.
        /// </summary>
        public List<jalriren.entities.SugestaoTransferencia> GetAll()
        {
            string sql = string.Format("select * from ({0}) as sub order by EMISSAO desc", Query);
            var aux = ConvertData(_manager.SqlQuery(sql));
            return aux;
        }

        /// <summary>
        /// Uses the same filters as Count, with no ordering or paging.
        /// </summary>
        public List<jalriren.entities.SugestaoTransferencia> GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var sql = GetQuery(chaves, codigo, filialDestino, emissaoDe, emissaoAte);
            var aux = ConvertData(_manager.SqlQuery(sql));
            return aux;
        }

        /// <summary>
        /// Filtering comes from GetQuery, while ordering and the skip/take window go to the
        /// Manager.SqlQuery overload; ToDefault supplies "emissao desc" when no sort expression is
        /// given.
        /// </summary>
        public List<jalriren.entities.SugestaoTransferencia> GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte, string sortExpression, int skip, int take)
        {
            var sql = GetQuery(chaves, codigo, filialDestino, emissaoDe, emissaoAte);
            var aux = ConvertData(_manager.SqlQuery(sql, sortExpression.ToDefault("emissao desc"), skip, take));
            return aux;
        }

        /// <summary>
        /// Counts the rows of the same filtered SQL that the GetAll overloads read, so a pager's
        /// total matches its pages; the repeated per-item rows are counted too.
        /// </summary>
        public int Count(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {            
            var sql = string.Format("select count(0) from ({0}) as sc", GetQuery(chaves, codigo, filialDestino, emissaoDe, emissaoAte));
            int count = _manager.SqlQueryUniq(sql).ToInt32();
            return count;
        }

        /// <summary>
        /// Returns this store's items still waiting to be launched: LANCADO_LOJA = 0, a positive
        /// quantity and a limit date of today or later. A null limit is replaced by a fixed far-off
        /// date, so items without a limit pass the date test. Close sets the flag that removes
        /// items from this list, and Reopen clears it.
        /// </summary>
        public List<jalriren.entities.ItemSugestaoTransferencia> GetAllPendente()
        {
            var sql = string.Format("select * from ({0}) as sub where LANCADO_LOJA = 0 and QTDE > 0 and coalesce(DATA_LIMITE_EFETIVACAO, '2079-01-01') >= '{1}'", QueryItem, DateTime.Today.ToSqlString());
            var data = _manager.SqlQuery(sql);
            var result = new List<ItemSugestaoTransferencia>();

            // Each row becomes one item whose sizes are loaded by a separate query inside the
            // loop, so the number of round trips is one plus the number of item rows.
            foreach (DataRow row in data.DataTable.Select().ToList())
            {
                // Fills the same header fields as ConvertData except Notas. The outgoing movement
                // date is read with today passed as the fallback value for ToDateTime.
                var aux = new ItemSugestaoTransferencia
                {
                    SugestaoTransferencia = new jalriren.entities.SugestaoTransferencia()
                    {
                        Codigo = row["SUGESTAO_TRANSFERENCIA"]?.ToString().TrimEnd(),
                        Nome = row["DESC_SUGESTAO"]?.ToString().TrimEnd(),
                        Emissao = row["EMISSAO"].ToDateTime(),
                        Responsavel = row["RESPONSAVEL"]?.ToString().TrimEnd(),
                        DataLimite = row["DATA_LIMITE_EFETIVACAO"].ToDateTimeNullable()
                    },
                    Produto = new entities.Produto()
                    {
                        Codigo = row["PRODUTO"]?.ToString().TrimEnd(),
                        Nome = row["DESC_PRODUTO"]?.ToString().TrimEnd()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = row["COR_PRODUTO"].ToString().TrimEnd()
                    },
                    Quantidade = row["QTDE"].ToInt32(),
                    Filial = new entities.Filial
                    {
                        Codigo = row["CODIGO_FILIAL"]?.ToString().TrimEnd(),
                        Nome = row["FILIAL"]?.ToString().TrimEnd()
                    },
                    FilialDestino = new entities.Filial
                    {
                        Codigo = row["CODIGO_FILIAL_DESTINO"]?.ToString().TrimEnd(),
                        Nome = row["FILIAL_DESTINO"]?.ToString().TrimEnd()
                    },
                    IndicaLancamentoLoja = row["LANCADO_LOJA"].ToBoolean(),
                    Saida = new entities.Saida
                    {
                        Codigo = row["ROMANEIO_PRODUTO"]?.ToString().TrimEnd(),
                        Emissao = row["DATA_EMISSAO_SAIDA"].ToDateTime(DateTime.Today)
                    },
                    Tamanhos = new List<TamanhoSugestaoTransferencia>()
                };

                // Loads the size breakdown for this item by joining the per-SKU rows of
                // SuggestionTransferSKU to each SKU's grid item. Rows are matched by store code,
                // suggestion code, product code and color code. The codes read back from the row
                // are escaped again because they go back into a literal.
                var query = @"
                            select 
	                            i.name AS nome, i.Code as posicao, j.Qtty as quantidade
                            from suggestiontransfer a
	                            join object a1 on a1.id = a.id
	                            left join object a2 on a1.id = a1.createdbyid
	                            join suggestiontransferitem b on b.suggestiontransferid = a.id 
	                            join businessunit c on c.id = b.businessunitid 
	                            join object c1 on c1.id = c.id
	                            join businessunit d on d.id = b.DestinationBusinessUnitID
	                            join object d1 on d1.id = d.id
	                            join SuggestionTransferSKU j on j.suggestiontransferitemID = b.ID
	                            join sku e on e.id = j.skuid
	                            join productvariant f on f.id = e.productvariantid
	                            join product g on g.id = e.productid
	                            join object g1 on g1.id = g.id
	                            left join StockIO h on h.ID = b.StockIOID
	                            left join object h1 on h1.id = h.id
	                            join GridOfProductItem i on i.ID = e.GridOfProductItemID
                            where c1.code = '" + _manager.Config.CodLoja + @"'
                            and a1.Code = '" + EscapeSql(aux.SugestaoTransferencia.Codigo) + @"'
                            and g1.code = '" + EscapeSql(aux.Produto.Codigo) + @"'
                            and f.Code = '" + EscapeSql(aux.CorProduto.Codigo) + "'";
                
                var tabTam = _manager.SqlQuery(query);                
                var tams = new List<TamanhoSugestaoTransferencia>();

                // Each row gives a size name, its grid code read as the integer position, and the
                // quantity for that size; an item with no SKU rows keeps an empty list.
                foreach (DataRow items in tabTam.DataTable.Select().ToList())
                {
                    tams.Add(new TamanhoSugestaoTransferencia
                    {
                        Tamanho = new Tamanho
                        {
                            Nome = items["nome"].ToString(),
                            Posicao = items["posicao"].ToInt32()
                        },
                        Quantidade = items["quantidade"].ToInt32()
                    });
                }
                aux.Tamanhos = tams;

                result.Add(aux);
            }

            return result;
        }

        /// <summary>
        /// Uses the same item mapping and per-item size query as GetAllPendente, but for a single
        /// suggestion code and with no pending, quantity or date filter. It also fills fewer
        /// fields: no emission, responsible, limit or product name.
        /// </summary>
        public List<jalriren.entities.ItemSugestaoTransferencia> GetItens(string codigo)
        {
            // Matches the code exactly on the item-level query, which QueryItem already scopes to
            // the configured store.
            var sql = string.Format("select * from ({0}) as sw where SUGESTAO_TRANSFERENCIA = '{1}'", QueryItem, EscapeSql(codigo));
            var data = _manager.SqlQuery(sql);
            var result = new List<ItemSugestaoTransferencia>();

            foreach (DataRow row in data.DataTable.Select().ToList())
            {
                var aux = new ItemSugestaoTransferencia
                {
                    SugestaoTransferencia = new jalriren.entities.SugestaoTransferencia()
                    {
                        Codigo = row["SUGESTAO_TRANSFERENCIA"]?.ToString().TrimEnd(),
                        Nome = row["DESC_SUGESTAO"]?.ToString().TrimEnd()
                    },
                    Produto = new entities.Produto()
                    {
                        Codigo = row["PRODUTO"]?.ToString().TrimEnd()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = row["COR_PRODUTO"].ToString().TrimEnd()
                    },
                    Quantidade = row["QTDE"].ToInt32(),
                    Filial = new entities.Filial
                    {
                        Codigo = row["CODIGO_FILIAL"]?.ToString().TrimEnd(),
                        Nome = row["FILIAL"]?.ToString().TrimEnd()
                    },
                    FilialDestino = new entities.Filial
                    {
                        Codigo = row["CODIGO_FILIAL_DESTINO"]?.ToString().TrimEnd(),
                        Nome = row["FILIAL_DESTINO"]?.ToString().TrimEnd()
                    },
                    IndicaLancamentoLoja = row["LANCADO_LOJA"].ToBoolean(),
                    Saida = new entities.Saida
                    {
                        Codigo = row["ROMANEIO_PRODUTO"]?.ToString().TrimEnd(),
                        Emissao = row["DATA_EMISSAO_SAIDA"].ToDateTime(DateTime.Today)
                    },
                    Tamanhos = new List<TamanhoSugestaoTransferencia>()
                };

                // Identical size query to the one in GetAllPendente; keep both in step when
                // changing either.
                var query = @"
                            select 
	                            i.name AS nome, i.Code as posicao, j.Qtty as quantidade
                            from suggestiontransfer a
	                            join object a1 on a1.id = a.id
	                            left join object a2 on a1.id = a1.createdbyid
	                            join suggestiontransferitem b on b.suggestiontransferid = a.id 
	                            join businessunit c on c.id = b.businessunitid 
	                            join object c1 on c1.id = c.id
	                            join businessunit d on d.id = b.DestinationBusinessUnitID
	                            join object d1 on d1.id = d.id
	                            join SuggestionTransferSKU j on j.suggestiontransferitemID = b.ID
	                            join sku e on e.id = j.skuid
	                            join productvariant f on f.id = e.productvariantid
	                            join product g on g.id = e.productid
	                            join object g1 on g1.id = g.id
	                            left join StockIO h on h.ID = b.StockIOID
	                            left join object h1 on h1.id = h.id
	                            join GridOfProductItem i on i.ID = e.GridOfProductItemID
                            where c1.code = '" + _manager.Config.CodLoja + @"'
                            and a1.Code = '" + EscapeSql(aux.SugestaoTransferencia.Codigo) + @"'
                            and g1.code = '" + EscapeSql(aux.Produto.Codigo) + @"'
                            and f.Code = '" + EscapeSql(aux.CorProduto.Codigo) + "'";

                var tabTam = _manager.SqlQuery(query);
                var tams = new List<TamanhoSugestaoTransferencia>();

                foreach (DataRow items in tabTam.DataTable.Select().ToList())
                {
                    tams.Add(new TamanhoSugestaoTransferencia
                    {
                        Tamanho = new Tamanho
                        {
                            Nome = items["nome"].ToString(),
                            Posicao = items["posicao"].ToInt32()
                        },
                        Quantidade = items["quantidade"].ToInt32()
                    });
                }
                aux.Tamanhos = tams;

                result.Add(aux);                
            }
                       
            return result;
        }


        public void Save(jalriren.entities.SugestaoTransferencia item)
        {
            var sql = string.Format(@"
                    update a 
                    set 
	                    Date = '{0}',
	                    Limit = '{1}',
	                    Notes = '{2}'
                    from SuggestionTransfer a
                    join Object a1 on a1.ID = a.ID
                    where a1.Code = '{3}'

                    if(@@rowcount = 0)
                    begin
	                    declare @id uniqueidentifier, @code varchar(36)
	                    select @id = newid()

	                    insert into object (id, classid, code, name, description, lastfollowupid, pictureid, processmodelid, rate, createdbyid, createdon, modifiedbyid, modifiedon)
	                    values (@id, '7aecd592-409e-48e0-ac34-428353219fca', '{4}', 'Sugestao de Transferência {5}', '', null, 'c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1', null, null, '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate(), '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate())

	                    insert into SuggestionTransfer 
		                    (ID, Date, Limit, Notes)
	                    values 
		                    (@id, '{6}', '{7}', '{8}')
                    end", item.Emissao, item.DataLimite, EscapeSql(item.Notas), EscapeSql(item.Codigo), EscapeSql(item.Codigo), EscapeSql(item.Codigo), item.Emissao, item.DataLimite, EscapeSql(item.Notas));
            
            // Both statements go out in one batch, so @@rowcount refers to the update just before
            // it. The dates are formatted by string.Format's default DateTime conversion, which
            // follows the current culture.
            _manager.SqlExecute(sql);            
        }

        /// <summary>
        /// Writes one statement per entry in item.Tamanhos, so an empty list writes nothing. Each
        /// statement resolves every foreign key by code through subqueries: the origin and
        /// destination units, the suggestion, and the SKU found by product code, variant code and a
        /// grid item code equal to the size position. When a code matches nothing, the subquery
        /// yields NULL for that column.
        /// </summary>
        public void SaveItemSugestaoTransferencia(ItemSugestaoTransferencia item)
        {
            foreach (TamanhoSugestaoTransferencia tam in item.Tamanhos)
            {
                // The update targets item rows whose own object code equals the suggestion code;
                // when none changes, a new item is inserted under newid(). IndicaLancamentoLoja is
                // formatted as True or False, text that SQL Server converts to bit. Placeholders 9
                // to 16 repeat 0 to 7 for the insert.
                var sql = string.Format(@"
                    update a 
                    set 
	                    BusinessUnitID = (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{0}'),
	                    DestinationBusinessUnitID = (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{1}'),
	                    SuggestionTransferID = (select a.id from SuggestionTransfer a join object a1 on a1.id = a.id where a1.code = '{2}'),
	                    SKUID = (select a.id from sku a 
                                join ProductVariant b on b.ID = a.ProductVariantID
                                join Product c on c.ID = a.ProductID
                                join object c1 on c1.id = c.id 
                                join GridOfProductItem d on d.ID = a.GridOfProductItemID
                                where c1.Code = '{3}' and b.code = '{4}' and d.Code = '{5}'),
	                    StockIOID = (select a.id from stockio a join object a1 on a1.id = a.id where a1.code = ''),
	                    FromStore = '{6}',
	                    Quantity = '{7}'	
                    from SuggestionTransferItem a
                    join Object a1 on a1.ID = a.ID
                    where a1.Code = '{8}'

                    if(@@rowcount = 0)
                    begin
	                    insert into SuggestionTransferItem
		                    (ID, BusinessUnitID, DestinationBusinessUnitID, SuggestionTransferID, SKUID, StockIOID, FromStore, Quantity)
	                    values 
		                    (
			                    newid(), 
			                    (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{9}'),
			                    (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{10}'),
			                    (select a.id from SuggestionTransfer a join object a1 on a1.id = a.id where a1.code = '{11}'),
			                    (select a.id from sku a 
					                    join ProductVariant b on b.ID = a.ProductVariantID
					                    join Product c on c.ID = a.ProductID
					                    join object c1 on c1.id = c.id 
					                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
					                    where c1.Code = '{12}' and b.code = '{13}' and d.Code = '{14}'),
			                    (select a.id from stockio a join object a1 on a1.id = a.id where a1.code = ''),
			                    '{15}',
			                    '{16}'	
		                    )
                    end	",
                    EscapeSql(item.Filial.Codigo),
                    EscapeSql(item.FilialDestino.Codigo),
                    EscapeSql(item.SugestaoTransferencia.Codigo),
                    EscapeSql(item.Produto.Codigo),
                    EscapeSql(item.CorProduto.Codigo),
                    tam.Tamanho.Posicao,
                    item.IndicaLancamentoLoja,
                    item.Quantidade,
                    EscapeSql(item.SugestaoTransferencia.Codigo),
                    EscapeSql(item.Filial.Codigo),
                    EscapeSql(item.FilialDestino.Codigo),
                    EscapeSql(item.SugestaoTransferencia.Codigo),
                    EscapeSql(item.Produto.Codigo),
                    EscapeSql(item.CorProduto.Codigo),
                    tam.Tamanho.Posicao,
                    item.IndicaLancamentoLoja,
                    item.Quantidade);

                // Runs once per size inside the loop, so each size is sent as its own batch.
                _manager.SqlExecute(sql);               
            }
        }

        /// <summary>
        /// Marks as launched (FromStore = 1) every item of the given suggestion whose origin is the
        /// configured store and whose destination unit has the given code, which drops them from
        /// GetAllPendente. Nothing changes when no item matches.
        /// </summary>
        public void Close(string codigo, string codigoFilialDestino)
        {
            var sql = string.Format(@"
                update a 
                set FromStore = 1
                from SuggestionTransferItem a
	                join SuggestionTransfer d on d.ID = a.SuggestionTransferID
	                join [Object] d1 on d1.ID = d.ID
	                join BusinessUnit b on b.ID = a.BusinessUnitID
	                join Object b1 on b1.ID = b.ID
	                join BusinessUnit c on c.ID = a.DestinationBusinessUnitID
	                join Object c1 on c1.ID = c.ID
                where b1.Code = '{0}'   -- filial
                    and d1.Code = '{1}' -- codigo
                    and c1.Code = '{2}' -- destino", _manager.Config.CodLoja, EscapeSql(codigo), EscapeSql(codigoFilialDestino));

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Inverse of Close: sets FromStore back to 0 for the same selection of items, so they show
        /// as pending again if their quantity and limit date still qualify.
        /// </summary>
        public void Reopen(string codigo, string codigoFilialDestino)
        {
            var sql = string.Format(@"
                update a 
                set FromStore = 0
                from SuggestionTransferItem a
	                join SuggestionTransfer d on d.ID = a.SuggestionTransferID
	                join [Object] d1 on d1.ID = d.ID
	                join BusinessUnit b on b.ID = a.BusinessUnitID
	                join Object b1 on b1.ID = b.ID
	                join BusinessUnit c on c.ID = a.DestinationBusinessUnitID
	                join Object c1 on c1.ID = c.ID
                where b1.Code = '{0}'   -- filial
                    and d1.Code = '{1}' -- codigo
                    and c1.Code = '{2}' -- destino", _manager.Config.CodLoja, EscapeSql(codigo), EscapeSql(codigoFilialDestino));

            _manager.SqlExecute(sql);
            
        }
    }
}
