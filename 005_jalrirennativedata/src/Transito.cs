/*
 * Reads and writes transit records (TransitStore rows, their items and their per-size quantities)
 * for the store whose code is in _manager.Config.CodLoja, by building SQL text and running it
 * through Manager. The Query property is the base select. GetQuery, Get, GetAll, Count,
 * GetAllPendente and GetByCodigoEntrada wrap it as a derived table and add filters, sorting or
 * paging, and ConvertData turns the rows into entities.Transito objects. GetItens runs one query
 * for the items, then one more per item for its sizes. Save and SaveItemTransito send
 * update-or-insert batches, and Close and Reopen set the status column. String inputs placed in
 * the SQL pass through SqlEscape or ToSqlSearchKey.
 */
namespace jalriren.nativedata
{

using System;
using System.Collections.Generic;
using System.Linq;

using jalriren.entities;
using jalriren.data.Data;
using jalriren.data;

/// <summary>
/// Implements ITransito over a single Manager, which every query and command in the class goes
/// through.
/// </summary>
public class Transito : ITransito
{

    /// <summary>
    /// Chains to the Manager overload with a newly created Manager, so both constructors end with
    /// _manager set.
    /// </summary>
    public Transito()
        : this(new Manager())
    {
    }

    /// <summary>
    /// The given Manager supplies the connection calls and the Config.CodLoja store code used by
    /// most queries.
    /// </summary>
    public Transito(Manager pManager)
    {
        _manager = pManager;
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
    /// becomes O''Neil. A null input stays null, and string.Format writes a null argument as an
    /// empty string.
    /// </summary>
    static string SqlEscape(string value)
    {
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// Maps each row of the result table to an entities.Transito with nested Terceiro, TabelaPreco,
    /// Filial, TipoMovimentacao, NotaFiscal and Saida objects. It reads the ID and CodigoEntrada
    /// columns of Query nowhere.
    /// </summary>
    List<entities.Transito> ConvertData(TableControl source)
    {
        // Column names are upper case here while Query's aliases are lower case; DataRow name
        // lookup falls back to a case-insensitive match, so they still resolve. A database NULL
        // comes back as DBNull.Value, whose ToString() is an empty string, so text fields get ""
        // rather than null.
        var rows = (from item in source.DataTable.Select().ToList()
                    select new entities.Transito {
                        // Text values are trimmed only at the end, except the supplier name, which
                        // is trimmed on both sides. Numeric columns fall back to 0 through
                        // ToInt32(0) and ToDecimal(decimal.Zero).
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Terceiro = new entities.Terceiro {
                            Nome = item["FORNECEDOR"]?.ToString()?.Trim(),
                            CNPJ = item["CGC_FORNECEDOR"]?.ToString()?.TrimEnd()
                        },
                        TabelaPreco = new entities.TabelaPreco {
                            Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd(),
                            Nome = item["TABELA"]?.ToString()?.TrimEnd()
                        },
                        Filial = new entities.Filial {
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                            Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd()
                        },
                        FilialOrigem = new entities.Filial {
                            Nome = item["FILIAL_ORIGEM"]?.ToString()?.TrimEnd(),
                            Codigo = item["CODIGO_FILIAL_ORIGEM"]?.ToString()?.TrimEnd()
                        },
                        TipoMovimentacao = new entities.TipoMovimentacao {
                            Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                        },
                        Emissao = item["EMISSAO"].ToDateTime(),
                        Notas = item["OBS"]?.ToString()?.TrimEnd(),
                        Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
                        Transferencia = new entities.NotaFiscal {
                            Numero = item["NUMERO_NF_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                            Serie = new SerieNF {
                                Codigo = item["SERIE_NF_ENTRADA"]?.ToString()?.TrimEnd(),
                                Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                                Especie = new entities.EspecieSerie {
                                    Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                    Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                                }
                            },
                            NFE = new entities.NotaFiscal.NFENotaFiscal {
                                Chave = item["CHAVE_NFE"]?.ToString()?.TrimEnd()
                            }
                        },
                        Saida = new entities.Saida {
                            Codigo = item["ROMANEIO_NF_SAIDA"]?.ToString()?.TrimEnd()
                        },
                        Quantidade = item["QTDE_TOTAL"].ToInt32(0),
                        Valor = item["VALOR_TOTAL"].ToDecimal(decimal.Zero),
                        FatorPreco = item["FATOR_PRECO"].ToDecimal(decimal.Zero),
                        IndicaLancamentoLoja = item["LANCADO_LOJA"].ToBoolean()                        
                    }).ToList();

        return rows;
    }

    /// <summary>
    /// Set once in the constructor and shared by every method for SQL execution and for the store
    /// code.
    /// </summary>
    readonly Manager _manager;

    /// <summary>
    /// Base select, one row per transit store record of the current store, with columns aliased to
    /// the names ConvertData and the filters in GetQuery expect. Callers never append a WHERE to it
    /// directly; they wrap it as a subquery, so the aliases become plain column names.
    /// </summary>
    public string Query
    {
        get
        {
            // The inner joins on businessunit d and on the creating [user] f keep only records
            // that have both. lancado_loja is 0 when statusmovimentacao is 0 and 1 for any other
            // value. Series object h1 is restricted to one object class by a fixed ClassID, and
            // CodigoEntrada comes from a purchase invoice whose invoicecode equals the transfer
            // invoice code and whose statusmovimentacao is 2.
            return string.Format(
                @"select 
                            a.ID ,
	                        a1.code as romaneio_produto,
	                        b1.name as fornecedor,
	                        b.federalidentity as cgc_fornecedor,
	                        c1.code as codigo_tab_preco,
	                        c1.name as tabela,
	                        d1.name as filial,
	                        d1.code as codigo_filial,
	                        e1.name as filial_origem,
	                        e1.code as codigo_filial_origem,
	                        a.movementtypecode as tipo_entrada_saida,
	                        '' as desc_tipo_entrada_saida,
	                        a.date as emissao,
	                        a.notes as obs,
	                        f1.name as responsavel,
	                        g1.code as numero_nf_transferencia,
	                        '' as serie_nf_entrada,
	                        '' as desc_serie_nf,
	                        i1.code as especie_serie,
	                        i1.name as desc_especie_serie,
	                        i.modelnumber as numero_modelo_fiscal,
	                        g.edockey as chave_nfe,
	                        A.SaleInvoiceCode as romaneio_nf_saida,
	                        a.totalqtty as qtde_total,
	                        a.totalamount as valor_total,
	                        a.pricefactor as fator_preco,
	                        case when a.statusmovimentacao = 0 then 0 else 1 end as lancado_loja,
                            k1.code as CodigoEntrada 
                        from TransitStore a
                        join object a1 on a1.id = a.id
                        left join businesspartner b on b.id = a.partnerid
                        left join object b1 on b1.id = b.id
                        left join pricetable c on c.id = a.pricetableid
                        left join object c1 on c1.id = c.id
                        join businessunit d on d.id = a.businessunitid
                        left join object d1 on d1.id = d.id
                        left join businessunit e on e.id = a.originbusinessunitid
                        join object e1 on e1.id = e.id
                        join [user] f on f.id = a1.createdbyid
                        join object f1 on f1.id = f.id
                        left join invoice g on g.id = a.invoiceid
                        left join object g1 on g1.id = g.id
                        left join object h1 on h1.code = g.invoiceseriecode and h1.ClassID = 'F2CC2E88-8100-41BD-8A2B-8153B2BF615D'  
                        left join invoiceserie h on h.id = h1.id
                        left join kindserie i on i.id = h.kindserieid
                        left join object i1 on i1.id = i.id
                        left join purchaseinvoice k on k.invoicecode = g1.code and k.statusmovimentacao = 2
						left join object k1 on k1.id = k.id
                        where d1.code = '{0}'", SqlEscape(_manager.Config.CodLoja));
        }
    }

    /// <summary>
    /// Builds Query plus optional filters; any null, empty or whitespace text argument and any null
    /// date or amount adds no condition. The result is returned unsorted so GetAll, Count and the
    /// paged GetAll can wrap it further.
    /// </summary>
    public string GetQuery(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
    {
        var query = Query;
        // Each filter appends its own leading " and ", so the conditions can be added in any
        // combination without tracking which one comes first.
        var where = string.Empty;

        // The free-text key is matched against the concatenation of code, supplier, tax id, origin
        // branch and movement description. coalesce turns NULL parts into '' so one missing column
        // does not make the whole concatenation NULL.
        if (!string.IsNullOrWhiteSpace(chaves))
        {
            where += string.Format(" and romaneio_produto + coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') + coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') + coalesce(desc_tipo_entrada_saida, '') like '{0}'", chaves.ToSqlSearchKey());
        }

        // Code is a prefix match: codigo "123" becomes like '123%'.
        if (!string.IsNullOrWhiteSpace(codigo))
        {
            where += string.Format(" and romaneio_produto like '{0}%'", SqlEscape(codigo));
        }

        // Matches against the origin branch name and code joined together, using the pattern
        // produced by ToSqlSearchKey.
        if (!string.IsNullOrWhiteSpace(filialOrigem))
        {
            where += string.Format(" and coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') like '{0}'", filialOrigem.ToSqlSearchKey());
        }

        // Supplier name plus tax id joined together, with a trailing % appended after the
        // ToSqlSearchKey result.
        if (!string.IsNullOrWhiteSpace(terceiro))
        {
            where += string.Format(" and coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') like '{0}%'", terceiro.ToSqlSearchKey());
        }

        // Both date bounds are inclusive and use the ToSqlString form of the date.
        if (emissaoDe != null)
        {
            where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());
        }

        if (emissaoAte != null)
        {
            where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());
        }

        // Both amount bounds are inclusive; the decimal is written as a quoted literal.
        if (valorTotalDe != null)
        {
            where += string.Format(" and valor_total >= '{0}'", valorTotalDe);
        }

        if (valorTotalAte != null)
        {
            where += string.Format(" and valor_total <= '{0}'", valorTotalAte);
        }

        // Only wraps the query when at least one filter was added; otherwise Query is returned
        // unchanged.
        if (!string.IsNullOrWhiteSpace(where))
        {
            // Substring(5) drops the first " and " (space, a, n, d, space), e.g. " and emissao >=
            // 'x'" becomes "emissao >= 'x'". Wrapping Query as derived table sw lets the
            // conditions use the column aliases.
            query = string.Format("select * from ({0}) as sw where {1}", query, where.Substring(5));
        }

        return query;
    }

    /// <summary>
    /// Returns the record with this exact code, with Itens loaded, or null when none exists for the
    /// current store.
    /// </summary>
    public entities.Transito Get(string codigo)
    {
        string query = string.Format(
            @"select * from ({0}) as sw where ROMANEIO_PRODUTO = '{1}'", Query, SqlEscape(codigo));

        // Only the first row is kept if several rows come back for the code.
        entities.Transito transito = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

        // The item query runs only when the header was found, so an unknown code costs a single
        // query.
        if (transito != null)
            transito.Itens = GetItens(codigo);

        return transito;
    }

    /// <summary>
    /// Loads every record of the store and filters in memory, comparing both invoice numbers with
    /// ==, so a null argument only matches a null number. Returns the first match or null.
    /// </summary>
    public entities.Transito GetByNF(string nfSaida, string nfTransfer)
    {
        List<entities.Transito> lstTransitos = GetAll().Where(a => a.Saida?.NotaFiscal?.Numero == nfSaida && a.Transferencia?.Numero == nfTransfer).ToList();

        return lstTransitos.FirstOrDefault();
    }

    /// <summary>
    /// All records of the store, newest emission first; no filter and no paging.
    /// </summary>
    public List<entities.Transito> GetAll()
    {
        string query = string.Format(
            @"select * from ({0}) as sub order by EMISSAO desc", Query);

        List<entities.Transito> lstTransitos = ConvertData(_manager.SqlQuery(query));

        return lstTransitos;
    }

    /// <summary>
    /// Same filters as GetQuery, with the ordering by EMISSAO descending applied outside them.
    /// </summary>
    public List<entities.Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
    {
        string query = string.Format(
            @"select * from ({0}) as sub order by EMISSAO desc", GetQuery(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte));

        List<entities.Transito> lstTransitos = ConvertData(_manager.SqlQuery(query));

        return lstTransitos;
    }

    /// <summary>
    /// Paged variant: sorting, skip and take are handed to the Manager.SqlQuery overload instead of
    /// being written into the SQL here.
    /// </summary>
    public List<entities.Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
    {
        string query = GetQuery(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

        // sortExpression goes through ToDefault with "emissao desc", which names a column of the
        // wrapped query.
        List<entities.Transito> lstTransitos = ConvertData(_manager.SqlQuery(query, sortExpression.ToDefault("emissao desc"), skip, take));

        return lstTransitos;
    }

    /// <summary>
    /// Counts rows for the same filters as the list methods, so a paged list and its total stay
    /// consistent.
    /// </summary>
    public int Count(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
    {
        string query = string.Format(
            @"select count(0) from ({0}) as sc", GetQuery(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte));

        // The single value returned is converted with ToInt32(0), giving 0 when it cannot be read
        // as a number.
        int total = _manager.SqlQueryUniq(query).ToInt32(0);

        return total;
    }

    /// <summary>
    /// Records whose lancado_loja is 0 (status column 0 in Query) and whose total quantity is above
    /// zero.
    /// </summary>
    public List<entities.Transito> GetAllPendente()
    {
        // Everything after -- is a SQL comment, so only the two conditions before it apply.
        string query = string.Format(
            @"select * from ({0}) as sub where LANCADO_LOJA = 0 and QTDE_TOTAL > 0 --and ENTRADA_POR != 2", Query);

        List<entities.Transito> lstTransitos = ConvertData(_manager.SqlQuery(query));

        return lstTransitos;
    }

    /// <summary>
    /// Loads the items of one transit for the current store, each with its size breakdown. It
    /// issues one query for the items plus one per item, so a transit with 20 items costs 21 round
    /// trips.
    /// </summary>
    public List<entities.ItemTransito> GetItens(string codigo)
    {
        // The product and variant joins are inner, so items without a matching productvariant or
        // product are not returned. The four price columns all read the same c.price value.
        string query = string.Format(
                @"select 
	                    a1.code as romaneio_produto,
	                    b1.name as filial,
	                    h1.code as produto, 
	                    g.code as cor_produto, 
	                    c.quantity as qtde_saida, 
	                    c.price as preco1, 
	                    c.price as preco2, 
	                    c.price as preco3, 
	                    c.price as preco4, 
	                    c.amount as valor, 
	                    e1.code as pedido_compra, 
	                    e.date as entrega_pedido
                    from transitstore a
                    join object a1 on a1.id = a.id
                    join businessunit b on b.id = a.businessunitid
                    left join object b1 on b1.id = b.id
                    join transitstoreitem c on c.transitstoreid = a.id
                    left join purchaseinvoiceitem d on d.id = c.purchaseinvoiceitemid
                    left join purchaseinvoice e on e.id = d.purchaseinvoiceid
                    left join object e1 on e1.id = e.id
                    join productvariant g on g.id = c.productvariantid
                    join product h on h.id = c.productid
                    join object h1 on h1.id = h.id
                    where b1.code = '{0}'
                    and a1.code = '{1}'", SqlEscape(_manager.Config.CodLoja), SqlEscape(codigo));

        TableControl dt = _manager.SqlQuery(query);

        List<entities.ItemTransito> itens = new List<entities.ItemTransito>();

        // Each item row becomes one ItemTransito, and its sizes are loaded before it is added to
        // the list.
        foreach (System.Data.DataRow item in dt.DataTable.Select().ToList())
        {
            // Only the transit code and branch name are filled on the nested Transito; the other
            // header fields stay unset.
            entities.ItemTransito orc = new entities.ItemTransito
            {
                Transito = new entities.Transito {
                    Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                    Filial = new entities.Filial { Nome = item["FILIAL"]?.ToString()?.TrimEnd() }
                },
                Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd() },
                CorProduto = new entities.CorProduto { Codigo = item["COR_PRODUTO"].ToString().TrimEnd() },
                EntregaPedido = item["ENTREGA_PEDIDO"].ToDateTimeNullable(),
                NumeroPedidoCompra = item["PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
                Preco1 = item["PRECO1"].ToDecimal(decimal.Zero),
                Preco2 = item["PRECO2"].ToDecimal(decimal.Zero),
                Preco3 = item["PRECO3"].ToDecimal(decimal.Zero),
                Preco4 = item["PRECO4"].ToDecimal(decimal.Zero),
                Quantidade = item["QTDE_SAIDA"].ToInt32(0),
                Valor = item["VALOR"].ToDecimal(decimal.Zero),
                Tamanhos = new List<entities.TamanhoTransito>()
            };

            // Finds the size quantities for this item by store, transit code, product code and
            // colour code, using values just read back from the item row. The verbatim string
            // keeps its line breaks; they are required because each condition line ends with a --
            // comment that would otherwise swallow the next condition.
            var queryTam = @"
                                    select h.Name as nome, h.Code as posicao, d.qtty as quantidade
                                        from transitstore a
                                        join object a1 on a1.id = a.id
                                        join businessunit b on b.id = a.businessunitid
                                        left join object b1 on b1.id = b.id
                                        join transitstoreitem c on c.transitstoreid = a.id
                                        join transitstoresku d on c.id = d.transitstoreitemid
                                        join sku e on e.id = d.skuid
                                        join productvariant f on f.id = e.productvariantid
                                        join product g on g.id = e.productid
                                        join object g1 on g1.id = g.id
                                        join gridofproductitem h on h.id = e.gridofproductitemid
                                    where b1.code = '" + SqlEscape(_manager.Config.CodLoja) + @"'	-- filial
                                    and a1.Code = '" + SqlEscape(orc.Transito.Codigo) + @"'		-- codigo
                                    and g1.code = '" + SqlEscape(orc.Produto.Codigo) + @"'	-- produto
                                    and f.Code = '" + SqlEscape(orc.CorProduto.Codigo) + "'	-- cor";

            TableControl dtTam = _manager.SqlQuery(queryTam);
            List<entities.TamanhoTransito> tamanhos = new List<entities.TamanhoTransito>();

            // Each size row gives a name, a numeric position parsed with ToInt32(0) and a
            // quantity.
            foreach (System.Data.DataRow itemTam in dtTam.DataTable.Select().ToList())
            {
                tamanhos.Add(new entities.TamanhoTransito {
                    Tamanho = new Tamanho { Nome = itemTam["nome"].ToString(), Posicao = itemTam["posicao"].ToInt32(0)},
                    Quantidade = itemTam["quantidade"].ToInt32(0)
                });
            }
            // Replaces the empty list set in the initializer with the loaded sizes.
            orc.Tamanhos = tamanhos;
            itens.Add(orc);
        }

        return itens;
    }

    /// <summary>
    /// Upserts a transit header in one SQL batch. Filial, TabelaPreco, FilialOrigem,
    /// TipoMovimentacao, Terceiro and Transferencia must be non-null, or reading their codes throws
    /// NullReferenceException before any SQL is sent.
    /// </summary>
    public void Save(entities.Transito item)
    {
        // The UPDATE matches the record by its code and by the current store code in Config, not
        // by item.Filial. If it touches no row, @@rowcount is 0 and the batch inserts an object
        // row with a new id, followed by a TransitStore row with the same id. Every foreign key is
        // resolved from its code through an object join, so an unknown code leaves that column
        // NULL.
        string query = string.Format(@"
                update a 
                set
					businessunitid = (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{0}'),
                    pricetableid = (select a.id from pricetable a join object a1 on a1.id = a.id where a1.code = '{1}'),
                    OriginBusinessUnitID = (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{2}'),
                    MovementTypeCode= '{3}',
                    date = '{4}',
                    StockIOid = (select a.id from stockio a join object a1 on a1.id = a.id where a1.code = ''),
					Notes = '{5}',
					totalqtty = '{6}',
                    Totalamount = '{7}',
					pricefactor = '{8}',
                    FromStore = '0',
					partnerid = (select a.id from businesspartner a join object a1 on a1.id = a.id where a1.code = '{9}'),
                    Invoiceid = (select a.id from invoice a join object a1 on a1.id = a.id where a1.code = '{10}')
                from TransitStore a
                join object a1 on a1.id = a.id
                join businessunit b on b.id = a.businessunitid
                join object b1 on b1.id = b.id
                where a1.code = '{11}'
                    and b1.code = '{12}'

                if(@@rowcount = 0)
                begin
	                declare @id uniqueidentifier, @code varchar(36)
	                select @id = newid()

	                insert into object (id, classid, code, name, description, lastfollowupid, pictureid, processmodelid, rate, createdbyid, createdon, modifiedbyid, modifiedon)
	                values (@id, '7aecd592-409e-48e0-ac34-428353219fca', '{13}', 'Transito {14}', '', null, 'c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1', null, null, '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate(), '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate())

	                insert into TransitStore 
		                (ID,BusinessUnitID,PriceTableID,OriginBusinessUnitID,MovementTypeCode,Date,StockIOID,
						Notes,TotalQtty,TotalAmount,PriceFactor,FromStore,PartnerID,InvoiceID)
	                select @id, 
							(select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{15}'),
                    (select a.id from pricetable a join object a1 on a1.id = a.id where a1.code = '{16}'),
                    (select a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{17}'),
                    '{18}',
                    '{19}',
                    (select a.id from stockio a join object a1 on a1.id = a.id where a1.code = ''),
					'{20}',
					'{21}',
                    '{22}',
					'{23}',
                    '0',
					(select a.id from businesspartner a join object a1 on a1.id = a.id where a1.code = '{24}'),
                    (select a.id from invoice a join object a1 on a1.id = a.id where a1.code = '{25}')
                end",
                SqlEscape(item.Filial.Codigo),SqlEscape(item.TabelaPreco.Codigo),SqlEscape(item.FilialOrigem.Codigo),SqlEscape(item.TipoMovimentacao.Codigo),item.Emissao,SqlEscape(item.Notas)
                ,item.Quantidade,item.Valor,item.FatorPreco,SqlEscape(item.Terceiro.Codigo),SqlEscape(item.Transferencia.Numero),SqlEscape(item.Codigo),SqlEscape(_manager.Config.CodLoja)
                ,SqlEscape(item.Codigo),SqlEscape(item.Codigo),
                SqlEscape(item.Filial.Codigo),SqlEscape(item.TabelaPreco.Codigo),SqlEscape(item.FilialOrigem.Codigo),SqlEscape(item.TipoMovimentacao.Codigo),item.Emissao,SqlEscape(item.Notas)
                ,item.Quantidade,item.Valor,item.FatorPreco,SqlEscape(item.Terceiro.Codigo),SqlEscape(item.Transferencia.Numero));

        // Placeholders 0 to 12 feed the UPDATE, 13 and 14 the object insert, and 15 to 25 repeat
        // the header values for the TransitStore insert; the argument list must keep this order.
        _manager.SqlExecute(query);
    }

    /// <summary>
    /// Writes one SQL batch per size of the item. An empty Tamanhos list sends nothing, and a null
    /// one throws on the foreach.
    /// </summary>
    public void SaveItemTransito(entities.ItemTransito item)
    {
        foreach (var t in item.Tamanhos)
        {
            // Updates the item row whose SKU matches transit code, product code, colour code and
            // size position (compared against the grid item code). Price is item.Valor and Amount
            // is item.Valor times the size quantity, e.g. 10.50 and 3 give 31.50. When no row
            // matched, the batch inserts a row with newid() and ids resolved from the codes and
            // the purchase order number.
            string query = string.Format(@"
                        update s
                        set 
                        SKUID = a.id,
                        Quantity = '{0}',
                        Price = '{1}',
                        Amount = '{2}'
                        from TransitStoreItem s
                        join sku a on a.ID = s.SKUID
                        join object a1 on a1.id = a.id 
                        join ProductVariant b on b.ID = a.ProductVariantID
                        join Product c on c.ID = a.ProductID
                        join object c1 on c1.id = c.id 
                        join GridOfProductItem d on d.ID = a.GridOfProductItemID
                        join TransitStore e on e.id = s.TransitStoreID
                        join object e1 on e1.id = e.id
                        where e1.code = '{3}' and c1.Code = '{4}' and b.code = '{5}' and d.Code = '{6}'

                        if(@@rowcount = 0)
                        begin
                            insert into StockIOItem 
                                (ID, TransitStoreID, SKUID, Quantity, Price, Amount, PurchaseInvoiceItemID)
                            select newid(), 
		                        (select a.id from TransitStore a join object a1 on a1.id = a.id where a1.code = '{7}'),
		                        (select a.id from sku a 
                                    join productvariant b on b.id = a.productvariantid
                                    join product c on c.id = a.productid
                                    join object c1 on c1.id = c.id 
                                    join gridofproductitem d on d.id = a.gridofproductitemid
                                    where c1.code = '{8}' and b.code = '{9}' and d.code = '{10}'),
		                        '{11}',
		                        '{12}',
		                        '{13}',
		                        (select a.id from PurchaseInvoice a join object a1 on a1.id = a.id where a1.code = '{14}')
                        end",
                        t.Quantidade, item.Valor, item.Valor * t.Quantidade, SqlEscape(item.Transito.Codigo), SqlEscape(item.Produto.Codigo), SqlEscape(item.CorProduto.Codigo), t.Tamanho.Posicao,
                        SqlEscape(item.Transito.Codigo), SqlEscape(item.Produto.Codigo), SqlEscape(item.CorProduto.Codigo), t.Tamanho.Posicao, t.Quantidade, item.Valor, item.Valor * t.Quantidade, SqlEscape(item.NumeroPedidoCompra));

            // Each size is sent as its own execution, one call per entry of Tamanhos.
            _manager.SqlExecute(query);
        }
    }

    /// <summary>
    /// Sets the status of every record with this code to Encerrado. The match is by code only, with
    /// no store filter.
    /// </summary>
    public void Close(string codigo)
    {
        string query = string.Format(@"
                update a
                set StatusMovimentacao = '{0}'
                from TransitStore a
                join object a1 on a1.id = a.id
                where a1.Code = '{1}' ", (int)TStatusMovimentacao.Encerrado, SqlEscape(codigo));

        _manager.SqlExecute(query);
    }

    /// <summary>
    /// Sets the status back to Criado, matched by code only, like Close.
    /// </summary>
    public void Reopen(string codigo)
    {
        string query = string.Format(@"
                update a
                set StatusMovimentacao = '{0}'
                from TransitStore a
                join object a1 on a1.id = a.id
                where a1.Code = '{1}' ", (int)TStatusMovimentacao.Criado, SqlEscape(codigo));

        _manager.SqlExecute(query);
    }

    /// <summary>
    /// Delegates to Get, which returns null for an unknown code, so this call then throws
    /// NullReferenceException.
    /// </summary>
    public List<entities.ItemTransito> GetItensProduto(string codigo) {
        return this.Get(codigo).Itens;
    }

    /// <summary>
    /// Null-safe version: an unknown code returns null. Every item from GetItens carries the branch
    /// name of the same transit, so the filter keeps either all items or none.
    /// </summary>
    public List<entities.ItemTransito> GetItensProdutoByFilial(string codigo, string filial) {

        return this.Get(codigo)?.Itens?.Where(a => a.Transito.Filial.Nome == filial)?.ToList();
    }

    /// <summary>
    /// Two steps: find the transit id through its transfer invoice and the purchase invoice
    /// carrying this entry code, then load that id through Query. Because Query filters by the
    /// current store, a record of another store also yields null.
    /// </summary>
    public entities.Transito GetByCodigoEntrada(string codigoEntrada)
    {
        // Only one value is read, so if several transits match the code, which id comes back
        // depends on Manager.SqlQueryUniq.
        string id = _manager.SqlQueryUniq($@"select a.id
                            from TransitStore a
                                left join object a1 on a.id = a1.id
                                left join invoice g on g.id = a.invoiceid
                                left join object g1 on g1.id = g.id
                                left join purchaseinvoice k on k.invoicecode = g1.code 
                                left join object k1 on k1.id = k.id
                            where k1.code = '{SqlEscape(codigoEntrada)}'");

        // A null id means no transit links to the entry code, and the method skips the second
        // query.
        if (id != null)
        {
            // The id is filtered outside Query, using the ID column that Query selects only for
            // this lookup.
            string query = string.Format(
                            @"select * from ({0}) as sub where ID = '{1}'"
                            , Query, SqlEscape(id));

            List<entities.Transito> lstTransitos = ConvertData(_manager.SqlQuery(query));

            return lstTransitos.FirstOrDefault();
        }

        // Reached when the lookup found no transit id.
        return null;
    }

}
}
