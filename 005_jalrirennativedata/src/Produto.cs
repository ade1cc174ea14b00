/*
 * Reads product data from SQL tables through a shared Manager and maps the result rows into entity
 * objects for callers behind IProduto. Each lookup builds a SQL string, escapes text arguments by
 * doubling single quotes, and runs it with _manager.SqlQuery or SqlQueryUniq. The rows of the
 * returned DataTable are then turned into entities with LINQ, usually through one of the Convert
 * helpers. Filtered listings share query builders that collect optional ' and ...' clauses and
 * wrap the base select in an outer where, so the list and count methods filter the same way. Stock
 * totals, sales charts, sold-product totals and label rows follow the same build, run and map
 * path.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace jalriren.nativedata
{
    /// <summary>
    /// Apart from _manager it keeps no state between calls. Rows mapped through ConvertData or
    /// ConvertDataEstoque each cost one extra query, because GetUrlImagem runs once per row.
    /// </summary>
    public class Produto : IProduto
    {
        /// <summary>
        /// Runs every query in this class; it is only assigned in the constructors.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// The parameterless path creates its own Manager. Callers that need a particular Manager,
        /// for example one whose Config.CodLoja is set for GetProdutosVendido, use the other
        /// constructor.
        /// </summary>
        public Produto() : this(new Manager()) { }
        public Produto(Manager pManager)
        {
            _manager = pManager;
        }
        /// <summary>
        /// Doubles each single quote so that a text value stays one SQL string literal when it is
        /// spliced between quotes; for example, d'agua becomes d''agua. Null comes back as null,
        /// and both string concatenation and string.Format then insert nothing, so a null filter
        /// becomes the empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Maps each CTipoProduto row to a TipoProduto. Nome is also filled from the Descricao
        /// column, so Nome and Descricao always hold the same text. TrimEnd strips trailing blanks
        /// such as the padding of fixed-width char columns. A database NULL arrives as
        /// DBNull.Value, not null, so the ?. guards pass it on and DBNull's empty ToString yields
        /// an empty string.
        /// </summary>
        List<TipoProduto> ConvertTipoProdutoData(TableControl source)
        {
            var data = source.DataTable
                .Select().ToList()
                .Select(item => new TipoProduto()
                {
                    Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                    Id = item["Id"].ToGuid(),
                    Descricao = item["Descricao"]?.ToString()?.TrimEnd(),
                    Nome = item["Descricao"]?.ToString()?.TrimEnd()
                }).ToList();
            return data;
        }
        /// <summary>
        /// Same mapping as ConvertTipoProdutoData, but for CVarianteBasica rows; Descricao is again
        /// copied into both Descricao and Nome.
        /// </summary>
        List<Variacao> ConvertVariacao(TableControl source)
        {
            var data = source.DataTable
                .Select().ToList()
                .Select(item => new Variacao()
                {
                    Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                    Id = item["Id"].ToGuid(),
                    Descricao = item["Descricao"]?.ToString()?.TrimEnd(),
                    Nome = item["Descricao"]?.ToString()?.TrimEnd()
                }).ToList();
            return data;
        }
        public List<TipoProduto> GetAllTipoProduto()
        {
            // string.Format has no placeholders here, so the text goes through unchanged; the
            // whole table is read with no filter and no order.
            var query = string.Format(@"select * from CTipoProduto");

            var result = ConvertTipoProdutoData(_manager.SqlQuery(query));

            return result;
        }
        public List<Variacao> GetAllVariacao()
        {
            // Reads every basic variant row, unfiltered and unordered.
            var query = string.Format(@"select * from CVarianteBasica");

            var result = ConvertVariacao(_manager.SqlQuery(query));

            return result;
        }
        /// <summary>
        /// Central mapper for CProduto rows, used by Get, GetByLike, GetAll and the reference
        /// lookups. Besides copying columns it calls GetUrlImagem for every row, so a page of n
        /// products costs n + 1 queries.
        /// </summary>
        List<entities.Produto> ConvertData(TableControl source)
        {
            // VariacaoPreco codes that mark the price as varying by colour are 1 and 3; the next
            // array holds the size codes 2 and 3, so code 3 sets both flags. Example: a row with
            // VariacaoPreco 2 gives PrecoPorCor false and PrecoPorTamanho true. ToInt32 is given 0
            // as its default, and 0 sets neither flag.
            int[] variacaoPrecoPorCor = new int[] { 1, 3 };
            // Codes marking the price as varying by size: 2 and 3.
            int[] variacaoPrecoPorTamanho = new int[] { 2, 3 };
            // Select() with no filter returns every DataRow in table order, and each row becomes
            // one Produto. Dotted names such as Grupo.Nome are read as literal column names from
            // select *, and the DataRow indexer throws ArgumentException for a name the result
            // lacks.
            var data = source.DataTable
                .Select().ToList()
                .Select(item => new entities.Produto()
                {
                    ConsumivelSefaz = new entities.ConsumivelSefaz
                    {
                        ClassificacaoFiscal = item["Fisco.NCM.Codigo"]?.ToString()?.TrimEnd()
                    },
                    UrlFoto = GetUrlImagem(item["ID"].ToGuid()),
                    ID = item["ID"].ToGuid(),
                    Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Nome"]?.ToString()?.TrimEnd(),
                    Tipo = item["Tipo.Nome"]?.ToString()?.TrimEnd(),
                    ReferenciaFabricante = item["Fabricacao.ReferenciaFabricante"]?.ToString()?.TrimEnd(),
                    Grupo = item["Grupo.Nome"]?.ToString()?.TrimEnd(),
                    Subgrupo = item["Subgrupo.Nome"]?.ToString()?.TrimEnd(),
                    Colecao = new entities.Colecao()
                    {
                        Codigo = item["Colecao.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Colecao.Nome"].ToString()
                    },
                    Ponteiro = item["MapaPrecoPosicao"].ToString(),
                    Grade = new entities.Grade()
                    {
                        Codigo = item["Grade.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Grade.Nome"]?.ToString()?.TrimEnd()
                    },
                    Linha = item["Linha.Nome"]?.ToString()?.TrimEnd(),
                    Grife = item["Marca.Nome"]?.ToString()?.TrimEnd(),
                    Fabricante = item["Fabricacao.Fornecedor.Empresa.Nome"]?.ToString()?.TrimEnd(),
                    Revenda = item["IndicaRevenda"].ToBooleanNullable(),
                    PrecoPorCor = variacaoPrecoPorCor.Contains(item["VariacaoPreco"].ToInt32(0)),
                    PrecoPorTamanho = variacaoPrecoPorTamanho.Contains(item["VariacaoPreco"].ToInt32(0)),
                    Ativo = item["Ativo"].ToBoolean(),
                    Unidade = item["Unidade.Nome"].ToString(),
                })
                .ToList();
            return data;
        }
        /// <summary>
        /// Maps CEstoque rows, where product fields carry a Produto. prefix and branch data sit
        /// under Filial. TotalEstoque comes from the quantidade column, with 0 as the default. Each
        /// row also triggers one GetUrlImagem query keyed by Produto.ID.
        /// </summary>
        List<entities.Produto> ConvertDataEstoque(TableControl source)
        {
            var data = source.DataTable
                .Select().ToList()
                .Select(item => new entities.Produto()
                {
                    Filial = new entities.Filial()
                    {
                        Codigo = item["Filial.CodigoLoja"].ToString(),
                        CNPJ = item["Filial.Empresa.CNPJ"].ToString(),
                        Nome = item["Filial.Empresa.Nome"].ToString()
                    },
                    TotalEstoque = item["quantidade"].ToInt32(0),
                    UrlFoto = GetUrlImagem(item["Produto.ID"].ToGuid()),
                    ID = item["Produto.ID"].ToGuid(),
                    Codigo = item["Produto.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Produto.Nome"]?.ToString()?.TrimEnd(),
                    Tipo = item["Produto.Tipo.Nome"]?.ToString()?.TrimEnd(),
                    Grupo = item["Produto.Grupo.Nome"]?.ToString()?.TrimEnd(),
                    Subgrupo = item["Produto.Subgrupo.Nome"]?.ToString()?.TrimEnd(),
                    Colecao = new entities.Colecao()
                    {
                        Codigo = item["Produto.Colecao.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Produto.Colecao.Nome"].ToString()
                    },
                    Grade = new entities.Grade()
                    {
                        Codigo = item["Produto.Grade.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["Produto.Grade.Nome"]?.ToString()?.TrimEnd()
                    },
                    Linha = item["Produto.Linha.Nome"]?.ToString()?.TrimEnd(),
                    Grife = item["Produto.Marca.Nome"]?.ToString()?.TrimEnd()

                })
                .ToList();
            return data;
        }
        /// <summary>
        /// Maps the grouped rows built by GetProdutosVendido into ProdutoVendido, nesting the
        /// product fields in a Produto. Quantidade, PrecoLiquido and Total come from the aggregate
        /// aliases quantidade, valorUnitario and total, each with 0 as the default. Unlike
        /// ConvertData it sets no ID and issues no image query.
        /// </summary>
        List<ProdutoVendido> ConvertDataProdutoVendido(TableControl source)
        {
            var data = source.DataTable
                .Select().ToList().Select(item => new ProdutoVendido()
                {
                    Produto = new entities.Produto()
                    {
                        Codigo = item["SKU.Produto.Codigo"]?.ToString()?.TrimEnd(),
                        Nome = item["SKU.Produto.Nome"]?.ToString()?.TrimEnd(),
                        Tipo = item["SKU.Produto.Tipo.Nome"]?.ToString()?.TrimEnd(),
                        Grupo = item["SKU.Produto.Grupo.Nome"]?.ToString()?.TrimEnd(),
                        Subgrupo = item["SKU.Produto.SubGrupo.Nome"]?.ToString()?.TrimEnd(),
                        Colecao = new entities.Colecao()
                        {
                            Codigo = item["SKU.Produto.Colecao.Codigo"]?.ToString()?.TrimEnd(),
                            Nome = item["SKU.Produto.Colecao.Nome"].ToString()
                        },
                        Grade = new entities.Grade()
                        {
                            Codigo = item["SKU.Produto.Colecao.Nome"]?.ToString()?.TrimEnd(),
                            Nome = item["SKU.Produto.Colecao.Nome"]?.ToString()?.TrimEnd()
                        },
                        Linha = item["SKU.Produto.Linha.Nome"]?.ToString()?.TrimEnd(),
                        Grife = item["SKU.Produto.Marca.Nome"]?.ToString()?.TrimEnd()
                    },
                    Quantidade = item["quantidade"].ToInt32(0),
                    PrecoLiquido = item["valorUnitario"].ToDouble(0),
                    Total = item["total"].ToDouble(0)
                }).ToList();

            return data;
        }
        /// <summary>
        /// Base select for product listings; GetQueryAll wraps it as a derived table when filters
        /// are present. The nolock table hint reads without taking shared locks, so rows from
        /// uncommitted transactions can appear.
        /// </summary>
        string Query
        {
            get
            {
                return @"select *
                        from [CProduto] a (nolock)
                    ";
            }
        }
        /// <summary>
        /// Base select over CEstoque for GetQueryAllEstoque, read with the same nolock hint.
        /// </summary>
        string QueryEstoque
        {
            get
            {
                return @"select *
                        from [CEstoque] a (nolock)
                    ";
            }
        }
        /// <summary>
        /// Builds, without running it, the SQL for label printing: one row per product barcode
        /// joined to its price rows. Each row carries a constant quantidade of 1 and desconto of 0,
        /// and the price is 0 when Preco1 is NULL. Optional filters are appended as AND clauses
        /// after WHERE 1=1, which lets every one of them start with AND.
        /// </summary>
        public string QueryGetProdutoImpressaoEtiqueta(string romaneio, bool estoque, string tabelapreco, string nomeproduto, string codigobarra, string quantidade,
            DateTime? periodofimtroca, DateTime? periodoiniciotroca,
            string filial, string referencia, string tipoproduto, string variacao)
        {
            var sb = new StringBuilder();
            // The price-table filter is spliced into the join's ON clause, so it narrows which
            // CPrecoProduto rows join rather than filtering afterwards. Because both joins are
            // inner, a product with 2 matching price rows and 3 barcodes yields 6 rows, and a
            // product with no price or barcode row is left out. When estoque is true, the
            // barcode's SKU must also have a StockSKU row with Qtty > 0 in a Stock whose business
            // unit has StoreCode equal to filial.
            sb.Append($@"SELECT    
                            c.Nome NomeProduto,
	 	                    cb.Codigo CodigoBarra ,
	 	                    c.Codigo CodigoProduto,
	                        c.[Composicao.Nome] tecido,
							quantidade = 1,
							desconto = 0 , 
	                        c.[Fabricacao.ReferenciaFabricante]  ReferenciaFabricante,
		                    cb.[SKU.Variante.Nome] cor,
		                    cb.[SKU.Posicao.Nome] grade,
		                    coalesce(cpp.Preco1,0)  preco
 		                    FROM CProduto c
	                        join CPrecoProduto cpp on cpp.[Produto.ID] = c.ID
                            {(!string.IsNullOrEmpty(tabelapreco) ? "and cpp.[TabelaPreco.Codigo] = '" + EscapeSql(tabelapreco) + "'" : "")}
			                join  CCodigoBarra cb on c.ID  =  cb.[SKU.Produto.ID] 
                            {(estoque ? "join StockSKU sk on sk.SKUID = cb.[SKU.ID] and sk.Qtty > 0 join Stock s on s.ID = sk.StockID and s.BusinessUnitID = (select id from BusinessUnit where StoreCode = '" + EscapeSql(filial) + "')" : "")}
                           
	                    	WHERE 1=1 ");
            // Keeps barcodes whose SKU appears with a positive quantity in the entry positions of
            // the given romaneio. EXISTS tests for a match without multiplying rows when several
            // positions match.
            if (!string.IsNullOrWhiteSpace(romaneio))
                sb.Append($@" AND   exists(select null from citementrada ci join CPosicaoEntrada cp on cp.[Item.ID] =  ci.ID
							where [Entrada.Codigo] = '{EscapeSql(romaneio)}' and cp.Quantidade > 0 
							and  cb.[SKU.ID] =  cp.[SKU.ID]) ");
            // Exact barcode match.
            if (!string.IsNullOrWhiteSpace(codigobarra))
                sb.Append($@" AND cb.Codigo = '{EscapeSql(codigobarra)}'");
            // referencia is matched against the product code c.Codigo, not against the
            // manufacturer reference column.
            if (!string.IsNullOrWhiteSpace(referencia))
                sb.Append($@" AND  c.Codigo = '{EscapeSql(referencia)}'");
            // Substring match on the product name: both sides get a % wildcard, so 'cami' matches
            // any name that contains it.
            if (!string.IsNullOrWhiteSpace(nomeproduto))
                sb.Append($@" AND c.Nome  like '%{EscapeSql(nomeproduto)}%'");
            // Exact match on the product type code.
            if (!string.IsNullOrWhiteSpace(tipoproduto))
                sb.Append($@" and c.[Tipo.Codigo] = '{EscapeSql(tipoproduto)}'   ");
            // Keeps products that have at least one CVariante row whose basic variant code equals
            // variacao.
            if (!string.IsNullOrWhiteSpace(variacao))
                sb.Append($@" AND   exists(select null from CVariante as cv where  [VarianteBasica.Codigo] = '{EscapeSql(variacao)}' and c.Id = cv.[Produto.Id]) ");
            // Keeps barcodes whose SKU appears on a retail sale item flagged IndicaTroca = 1. With
            // both dates the range is inclusive at both ends; with only one date the other side is
            // open. ToSqlString is applied to the nullable value itself.
            if (periodoiniciotroca.HasValue && periodofimtroca.HasValue)
            {
                sb.Append($@" AND  cb.[SKU.ID]  in   (select [SKU.ID]  from CItemVendaVarejo where [VendaVarejo.Emissao] > = '{periodoiniciotroca.ToSqlString()}' and [VendaVarejo.Emissao] < = '{periodofimtroca.ToSqlString()}' and  [IndicaTroca] = 1 )");
            }
            else if (periodoiniciotroca.HasValue)
                sb.Append($@" AND  cb.[SKU.ID]  in (select [SKU.ID]  from CItemVendaVarejo where [VendaVarejo.Emissao] > = '{periodoiniciotroca.ToSqlString()}' and [IndicaTroca] = 1 )");
            else if (periodofimtroca.HasValue)
                sb.Append($@"   AND  cb.[SKU.ID]  in (select [SKU.ID]  from CItemVendaVarejo where [VendaVarejo.Emissao]  < =   '{periodofimtroca.ToSqlString()}' and [IndicaTroca] = 1)");
            // The caller passes this text to _manager.SqlQuery; nothing in this method touches the
            // database.
            return sb.ToString();
        }
        /// <summary>
        /// Returns Query unchanged when no filter is given. Otherwise each filter adds a clause
        /// that starts with ' and ', and the result is select * from (Query) as subwhere where ....
        /// Text filters are prefix matches, and revenda compares IndicaRevenda with 1 or 0.
        /// </summary>
        string GetQueryAll(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda)
        {
            var fixedquery = Query;
            var addwhere = string.Empty;

            // Free-text search: the listed columns are concatenated, with coalesce turning NULLs
            // into '' for all but Codigo and Nome. The whole string is then compared with LIKE
            // against chaves after ToSqlSearchKey.
            if (!string.IsNullOrWhiteSpace(chaves))
            {
                addwhere += string.Format(@" and 
                    (
	                    [Codigo] + 
	                    [Nome] + 
	                    coalesce([Tipo.Nome], '') + 
	                    coalesce([Grupo.Nome], '') + 
	                    coalesce([Subgrupo.Nome], '') + 
	                    coalesce([Colecao.Nome], '') + 
	                    coalesce([Linha.Nome], '') + 
	                    coalesce([Marca.Nome], '') + 
	                    coalesce([Fabricacao.Fornecedor.Empresa.Nome], '') + 
	                    coalesce([Fisco.Descricao], '') + 
	                    coalesce([Fisco.NCM.Codigo], '') + 
	                    coalesce([Grade.Nome], '') + 
	                    coalesce([Fabricacao.ReferenciaFabricante], '') 
                    ) like '{0}'
                    ", chaves.ToSqlSearchKey());
            }
            // Prefix match: codigo 'AB' adds " and [Codigo] like 'AB%'", so AB10 and ABC match but
            // XAB does not.
            if (!string.IsNullOrWhiteSpace(codigo))
                addwhere += string.Format(" and [Codigo] like '{0}%'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(nome))
                addwhere += string.Format(" and [Nome] like '{0}%'", EscapeSql(nome));

            if (!string.IsNullOrWhiteSpace(tipo))
                addwhere += string.Format(" and [Tipo.Nome] like '{0}%'", EscapeSql(tipo));

            if (!string.IsNullOrWhiteSpace(grupo))
                addwhere += string.Format(" and [Grupo.Nome] like '{0}%'", EscapeSql(grupo));

            if (!string.IsNullOrWhiteSpace(subgrupo))
                addwhere += string.Format(" and [Subgrupo.Nome] like '{0}%'", EscapeSql(subgrupo));

            if (!string.IsNullOrWhiteSpace(colecao))
                addwhere += string.Format(" and [Colecao.Nome] like '{0}%'", EscapeSql(colecao));

            if (!string.IsNullOrWhiteSpace(linha))
                addwhere += string.Format(" and [Linha.Nome] like '{0}%'", EscapeSql(linha));

            if (!string.IsNullOrWhiteSpace(grife))
                addwhere += string.Format(" and [Marca.Nome] like '{0}%'", EscapeSql(grife));

            if (!string.IsNullOrWhiteSpace(fabricante))
                addwhere += string.Format(" and [Fabricacao.Fornecedor.Empresa.Nome] like '{0}%'", EscapeSql(fabricante));

            // revenda true yields IndicaRevenda = '1', false yields '0', and null adds nothing.
            if (revenda.HasValue)
                addwhere += string.Format(" and [IndicaRevenda] = '{0}'", revenda.Value ? 1 : 0);

            // Every clause starts with the five characters ' and ', so Substring(5) drops only the
            // first one. Example: codigo 'AB' and nome 'Cam' give addwhere " and [Codigo] like
            // 'AB%' and [Nome] like 'Cam%'". The final text is then select * from (Query) as
            // subwhere where [Codigo] like 'AB%' and [Nome] like 'Cam%'.
            if (!string.IsNullOrWhiteSpace(addwhere))
                fixedquery = string.Format("select * from ({0}) as subwhere where {1}", fixedquery, addwhere.Substring(5));

            return fixedquery;
        }
        /// <summary>
        /// Builds the sales-by-date query for one product and year, used by GetVendasChart. The
        /// first branch takes items of retail orders that have no VendaVarejo.ID, and the second
        /// takes items of retail sales. UNION ALL keeps every row of both branches, even identical
        /// ones. year fills {0} and {2}, and the escaped product code fills {1} and {3}.
        /// </summary>
        private string GetQueryVendasChart(string produto, int year)
        {
            return string.Format(@"
                select 
	                b.[InicioEm] as data,
	                a.[SKU.Produto.Codigo] as produto,	
	                a.[Quantidade] as qtde
                    from [CItemPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                    where year(b.[InicioEm]) = '{0}'
                        and a.[SKU.Produto.Codigo] = '{1}'
                        and b.[VendaVarejo.ID] is null

                    union all

                    select 
	                    b.[InicioEm] as data,
	                    a.[SKU.Produto.Codigo] as produto,	
	                    a.[Quantidade] as qtde
                    from [CItemVendaVarejo] a (nolock)
                        join [CVendaVarejo] b (nolock) on a.[VendaVarejo.ID] = b.[ID]
                    where year(b.[InicioEm]) = '{2}'
                        and a.[SKU.Produto.Codigo] = '{3}'
                    ", year, EscapeSql(produto), year, EscapeSql(produto));
        }

        /// <summary>
        /// Stock counterpart of GetQueryAll, with the same prefix clauses and Substring(5)
        /// wrapping, but on the Produto.-prefixed columns of CEstoque. The chaves concatenation
        /// covers only product fields, and there is an extra prefix filter on the branch company
        /// code.
        /// </summary>
        string GetQueryAllEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string filial)
        {
            var fixedquery = QueryEstoque;
            var addwhere = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves))
            {
                addwhere += string.Format(@" and 
                    (
	                 [Produto.Codigo] + 
	                    [Produto.Nome] + 
	                    coalesce([Produto.Tipo.Nome], '') + 
	                    coalesce([Produto.Grupo.Nome], '') + 
	                    coalesce([Produto.Subgrupo.Nome], '') + 
	                    coalesce([Produto.Colecao.Nome], '') + 
	                    coalesce([Produto.Linha.Nome], '') + 
	                    coalesce([Produto.Marca.Nome], '') + 
	                    coalesce([Produto.Grade.Nome], '') 
                    ) like '{0}'
                    ", chaves.ToSqlSearchKey());
            }
            if (!string.IsNullOrWhiteSpace(codigo))
                addwhere += string.Format(" and [Produto.Codigo] like '{0}%'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(nome))
                addwhere += string.Format(" and [Produto.Nome] like '{0}%'", EscapeSql(nome));

            if (!string.IsNullOrWhiteSpace(tipo))
                addwhere += string.Format(" and [Produto.Tipo.Nome] like '{0}%'", EscapeSql(tipo));

            if (!string.IsNullOrWhiteSpace(grupo))
                addwhere += string.Format(" and [Produto.Grupo.Nome] like '{0}%'", EscapeSql(grupo));

            if (!string.IsNullOrWhiteSpace(subgrupo))
                addwhere += string.Format(" and [Produto.Subgrupo.Nome] like '{0}%'", EscapeSql(subgrupo));

            if (!string.IsNullOrWhiteSpace(colecao))
                addwhere += string.Format(" and [Produto.Colecao.Nome] like '{0}%'", EscapeSql(colecao));

            if (!string.IsNullOrWhiteSpace(linha))
                addwhere += string.Format(" and [Produto.Linha.Nome] like '{0}%'", EscapeSql(linha));

            if (!string.IsNullOrWhiteSpace(grife))
                addwhere += string.Format(" and [Produto.Marca.Nome] like '{0}%'", EscapeSql(grife));

            // filial is a prefix match on the branch company's code, so '01' also matches '012'.
            if (!string.IsNullOrWhiteSpace(filial))
                addwhere += string.Format(" and  [filial.empresa.codigo] like '{0}%'", EscapeSql(filial));

            if (!string.IsNullOrWhiteSpace(addwhere))
                fixedquery = string.Format("select * from ({0}) as subwhere where {1}", fixedquery, addwhere.Substring(5));

            return fixedquery;
        }
        /// <summary>
        /// Returns the first CProduto row whose code starts with codigo, or null when none does. No
        /// ORDER BY is given, so when several codes share the prefix the database decides which row
        /// comes first. A null codigo becomes an empty prefix, and like '%' then matches every
        /// non-NULL code.
        /// </summary>
        public entities.Produto GetByLike(string codigo)
        {
            // Same text as Query, wrapped in a derived table named subitem and filtered by prefix.
            var query = "select * from (select *\r\n                        from [CProduto] a (nolock)\r\n                    ) as subitem where [Codigo] LIke '" + EscapeSql(codigo) + "%'";

            var item = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return item;
        }

        /// <summary>
        /// Exact-code lookup through the same derived-table form. Returns null when no row matches,
        /// and the first row returned when several do; the result also goes through ConvertData's
        /// image query.
        /// </summary>
        public entities.Produto Get(string codigo)
        {
            var query = "select * from (select *\r\n                        from[CProduto] a(nolock)\r\n                    ) as subitem where[Codigo] = '" + EscapeSql(codigo) + "' ";

            var item = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return item;
        }
        /// <summary>
        /// Page of products matching the filters. Manager.SqlQuery receives the filter query
        /// together with the sort, skip and take, and ConvertData then maps the rows, adding one
        /// image query per returned row. sortexpression goes through ToDefault with [CadastradoEm]
        /// desc as its default.
        /// </summary>
        public List<entities.Produto> GetAll(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string sortexpression, int skip, int take)
        {
            var fixedquery = GetQueryAll(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda);
            var result = ConvertData(_manager.SqlQuery(fixedquery, sortexpression.ToDefault("[CadastradoEm] desc"), skip, take));

            return result;
        }
        /// <summary>
        /// Counts with the same filter text that GetAll uses, wrapped as select count(0) from (...)
        /// as subcount, so the count and the pages filter alike. The scalar is converted with 0 as
        /// the default.
        /// </summary>
        public int Count(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda)
        {
            var fixedquery = GetQueryAll(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda);
            var result = _manager.SqlQueryUniq(string.Format("select count(0) from ({0}) as subcount", fixedquery));
            return result.ToInt32(0);
        }
        /// <summary>
        /// Lists every CVariante row of the product code; Ativo is read from the Ativa column.
        /// These mappers call ToString directly, and on DBNull that returns an empty string, so
        /// NULLs end up as '' here too.
        /// </summary>
        public List<CorProduto> GetCores(string produto)
        {
            var query = @"
                select *
                    from [CVariante] a (nolock)
                    where a.[Produto.Codigo] = '" + EscapeSql(produto) + @"'
                    ";

            var datalistItens = _manager.SqlQuery(query);
            var itensCores = datalistItens.DataTable.Select().ToList()
                .Select(item => new CorProduto
                {
                    Codigo = item["Codigo"].ToString().TrimEnd(),
                    Nome = item["Nome"].ToString().TrimEnd(),
                    InicioVendas = item["PeriodoVendas.Inicio"].ToDateTimeNullable(),
                    FimVendas = item["PeriodoVendas.Termino"].ToDateTimeNullable(),
                    Ativo = item["Ativa"].ToBoolean()
                }).ToList();
            return itensCores;
        }
        /// <summary>
        /// Looks up a basic variant by exact name and maps it the way GetCores does. Returns null
        /// when no row has that name.
        /// </summary>
        public CorProduto GetCorByNome(string nomeCor)
        {
            var query = @"
                select Top(1) *
                    from [CVarianteBasica] a (nolock)
                    where a.[Nome] = '" + EscapeSql(nomeCor) + @"'
                    ";

            var dataCor = _manager.SqlQuery(query);
            // Top(1) in the query keeps the table to at most one row before FirstOrDefault takes
            // it.
            return dataCor.DataTable.Select().ToList()
                .Select(item => new CorProduto
                {
                    Codigo = item["Codigo"].ToString().TrimEnd(),
                    Nome = item["Nome"].ToString().TrimEnd(),
                    InicioVendas = item["PeriodoVendas.Inicio"].ToDateTimeNullable(),
                    FimVendas = item["PeriodoVendas.Termino"].ToDateTimeNullable(),
                    Ativo = item["Ativa"].ToBoolean()
                }).FirstOrDefault();
        }
        /// <summary>
        /// Finds one barcode for a product code, colour code and size code. top(1) with no ORDER BY
        /// leaves the choice to the database when several rows match, and null comes back when none
        /// do. Tamanho.Posicao is the position code converted to int.
        /// </summary>
        public CodigoBarra GetCodigosBarras(string tamanho, string cor, string produto)
        {
            var query = @"
                select top(1) *
                    from [CCodigoBarra] (nolock)
                    where [SKU.Produto.Codigo] = '" + EscapeSql(produto) + @"' 
                        and [SKU.Variante.Codigo] = '" + EscapeSql(cor) + @"' 
                        and [SKU.Posicao.Codigo] = '" + EscapeSql(tamanho) + @"'
                    ";

            var dataCodigosBarras = _manager.SqlQuery(query);
            return dataCodigosBarras.DataTable.Select().ToList()
                .Select(i => new CodigoBarra()
                {
                    Produto = new entities.Produto
                    {
                        Codigo = i["SKU.Produto.Codigo"].ToString(),
                        Nome = i["SKU.Produto.Nome"].ToString()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = i["SKU.Variante.Codigo"].ToString(),
                        Nome = i["SKU.Variante.Nome"].ToString()
                    },
                    Tamanho = new Tamanho { Posicao = i["SKU.Posicao.Codigo"].ToInt32(), Nome = i["SKU.Posicao.Nome"].ToString() },
                    Codigo = i["Codigo"].ToString(),
                    Ativo = i["Ativo"].ToBoolean()

                }).FirstOrDefault();
        }

        /// <summary>
        /// Every barcode row of the product, mapped the same way as the three-argument overload; an
        /// unknown product yields an empty list.
        /// </summary>
        public List<CodigoBarra> GetCodigosBarras(string produto)
        {
            var query = @"
                select *
                    from [CCodigoBarra] (nolock)
                    where [SKU.Produto.Codigo] = '" + EscapeSql(produto) + @"' 
                    ";

            var dataCodigosBarras = _manager.SqlQuery(query);
            return dataCodigosBarras.DataTable.Select().ToList()
                .Select(i => new CodigoBarra()
                {
                    Produto = new entities.Produto
                    {
                        Codigo = i["SKU.Produto.Codigo"].ToString(),
                        Nome = i["SKU.Produto.Nome"].ToString()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = i["SKU.Variante.Codigo"].ToString(),
                        Nome = i["SKU.Variante.Nome"].ToString()
                    },
                    Tamanho = new Tamanho { Posicao = i["SKU.Posicao.Codigo"].ToInt32(), Nome = i["SKU.Posicao.Nome"].ToString() },
                    Codigo = i["Codigo"].ToString(),
                    Ativo = i["Ativo"].ToBoolean()

                }).ToList();
        }
        /// <summary>
        /// Returns the URL of one file linked to the product through ProductMedia, or null when the
        /// product has no media. ConvertData and ConvertDataEstoque call it once per row. The Guid
        /// is formatted into the quoted literal in its default hyphenated form.
        /// </summary>
        public string GetUrlImagem(Guid idProduto)
        {
            var query = string.Format(@"
               select TOP(1) f.Url  as URL from CProduto p Join ProductMedia (nolock) pm on p.ID = pm.ProductID
               join [File] f on f.ID = pm.MediaID where p.ID = '{0}' 
                    ", idProduto);

            var lista = _manager.SqlQuery(query);
            // FirstOrDefault over the projected strings yields null for an empty table.
            var url = lista.DataTable.Select().ToList().Select(i => i["URL"].ToString()).FirstOrDefault();
            return url;
        }
        /// <summary>
        /// Exact barcode lookup. The variant code is trimmed at both ends with Trim, which the
        /// other barcode mappers do not do.
        /// </summary>
        public CodigoBarra GetCodigoBarra(string codigoBarra)
        {
            var query = @"
                select top(1) *
                    from [CCodigoBarra] (nolock)
                    where [Codigo] = '" + EscapeSql(codigoBarra) + @"' 
                    ";

            var dataCodigosBarras = _manager.SqlQuery(query);
            return dataCodigosBarras.DataTable.Select().ToList()
                .Select(i => new CodigoBarra()
                {
                    Produto = new entities.Produto
                    {
                        Codigo = i["SKU.Produto.Codigo"].ToString(),
                        Nome = i["SKU.Produto.Nome"].ToString()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = i["SKU.Variante.Codigo"].ToString().Trim(),
                        Nome = i["SKU.Variante.Nome"].ToString()
                    },
                    Tamanho = new Tamanho
                    {
                        Posicao = i["SKU.Posicao.Codigo"].ToInt32(),
                        Nome = i["SKU.Posicao.Nome"].ToString()
                    },
                    Codigo = i["Codigo"].ToString(),
                    Ativo = i["Ativo"].ToBoolean()

                }).FirstOrDefault();
        }
        /// <summary>
        /// Although it returns a CodigoBarra, it looks up by product code. It gives back whichever
        /// barcode row of that product the database returns first, or null.
        /// </summary>
        public CodigoBarra GetProduto(string produto)
        {
            var query = @"
                select top(1) *
                    from [CCodigoBarra] (nolock)
                    where [SKU.Produto.Codigo] = '" + EscapeSql(produto) + @"' 
                    ";

            var dataCodigosBarras = _manager.SqlQuery(query);
            return dataCodigosBarras.DataTable.Select().ToList()
                .Select(i => new CodigoBarra()
                {
                    Produto = new entities.Produto
                    {
                        Codigo = i["SKU.Produto.Codigo"].ToString(),
                        Nome = i["SKU.Produto.Nome"].ToString()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = i["SKU.Variante.Codigo"].ToString(),
                        Nome = i["SKU.Variante.Nome"].ToString()
                    },
                    Tamanho = new Tamanho
                    {
                        Posicao = i["SKU.Posicao.Codigo"].ToInt32(),
                        Nome = i["SKU.Posicao.Nome"].ToString()
                    },
                    Codigo = i["Codigo"].ToString(),
                    Ativo = i["Ativo"].ToBoolean()

                }).FirstOrDefault();
        }

        /// <summary>
        /// Accepts either a barcode or a product code: a row matches when either column equals the
        /// argument, and top(1) keeps one. The join to CProduto supplies the manufacturer
        /// reference, which is selected first and again through *. Ativo here reads the product's
        /// active flag, not the barcode's.
        /// </summary>
        public CodigoBarra GetCodigoBarraConsulta(string codigoBarra)
        {
            var query = @"
                
					select top(1) cp.[Fabricacao.ReferenciaFabricante],*
                    from [CCodigoBarra] cc (nolock)
					join CProduto cp on cp.ID =  cc.[SKU.Produto.ID]
                    where cc.[Codigo] = '" + EscapeSql(codigoBarra) + @"' 
                        or cc.[SKU.Produto.Codigo] = '" + EscapeSql(codigoBarra) + @"' 
                    ";

            var dataCodigosBarras = _manager.SqlQuery(query);
            return dataCodigosBarras.DataTable.Select().ToList()
                .Select(i => new CodigoBarra()
                {
                    Produto = new entities.Produto
                    {
                        ReferenciaFabricante = i["Fabricacao.ReferenciaFabricante"].ToString(),

                        Codigo = i["SKU.Produto.Codigo"].ToString(),
                        Nome = i["SKU.Produto.Nome"].ToString()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = i["SKU.Variante.Codigo"].ToString(),
                        Nome = i["SKU.Variante.Nome"].ToString()
                    },
                    Tamanho = new Tamanho
                    {
                        Posicao = i["SKU.Posicao.Codigo"].ToInt32(),
                        Nome = i["SKU.Posicao.Nome"].ToString()
                    },
                    Codigo = i["Codigo"].ToString(),
                    Ativo = i["SKU.Produto.Ativo"].ToBoolean()

                }).FirstOrDefault();
        }

        /// <summary>
        /// Monthly sales quantity of one product in one year, keyed by Portuguese month
        /// abbreviation. Rows from GetQueryVendasChart are grouped by the month of their data
        /// column, and qtde is summed per month. Months with no rows are absent rather than 0.
        /// Example: January rows with qtde 2 and 3 and a March row with 5 give { Jan: 5, Mar: 5 }.
        /// </summary>
        public Dictionary<object, object> GetVendasChart(string produto, int year)
        {
            // Index 0 is January; the month number, from 1 to 12, is reduced by 1 to pick the key.
            var mes = new object[] { "Jan", "Fev", "Mar", "Abr", "Mai", "Jun", "Jul", "Ago", "Set", "Out", "Nov", "Dez" };

            var queryvendachart = GetQueryVendasChart(produto, year);

            var datavendachart = _manager.SqlQuery(queryvendachart);

            // The query already restricts rows to one year, so grouping by month alone does not
            // mix years.
            var result = datavendachart.DataTable.Select().ToList()
                .GroupBy(a => a["data"].ToDateTime(DateTime.Now).Month)
                .Select(a => new
                {
                    k = a.Key, //MES
                    q = a.Sum(s => s["qtde"].ToInt32(0)), //QTDE
                })
                .ToDictionary(k => mes[k.k - 1], v => (object)v.q);

            return result;
        }

        /// <summary>
        /// Inner query for sold products: item rows of one store's retail orders that have a
        /// RetailTicketID, joined to the cash register so that callers can filter on its code.
        /// where is inserted raw and must be empty or start with ' and '.
        /// </summary>
        string GetQueryProdutoVendido(string filial, string where)
        {
            return string.Format(@"select a.* from [CItemPedidoVarejo] a
                                    join [RetailOrder] b on a.[PedidoVarejo.ID] = b.[ID]
                                    join [CashRegister] c on b.CashRegisterID = c.ID
	                                where 
		                                a.[PedidoVarejo.Filial.CodigoLoja] = '{0}' and
                                        b.[RetailTicketID] is not null
                                        {1} ", EscapeSql(filial), where);
        }
        /// <summary>
        /// Totals sold per product and size for the configured store. Optional filters are
        /// collected as ' and ...' clauses, and the store code is taken from
        /// _manager.Config.CodLoja. The outer query then groups the item rows, summing quantity and
        /// total and taking the highest unit price seen.
        /// </summary>
        public List<ProdutoVendido> GetProdutosVendido(DateTime inicio, DateTime fim, string filial, string grife, string colecao, string grupo, string produto, string codigoTerminal)
        {
            var where_dataEmissao = string.Empty;
            // DateTime.MinValue means no start bound. Only the date part of inicio is used,
            // written as yyyyMMdd with a midnight time.
            if (inicio != DateTime.MinValue)
                where_dataEmissao += string.Format(" and a.[PedidoVarejo.Emissao] >= '{0}' ", inicio.ToString("yyyyMMdd 00:00:00.000"));

            // Same formatting for fim: its time of day is dropped, and the upper limit is midnight
            // at the start of that day.
            if (fim != DateTime.MinValue)
                where_dataEmissao += string.Format(" and a.[PedidoVarejo.Emissao] <= '{0}' ", fim.ToString("yyyyMMdd 00:00:00.000"));

            // Brand, collection and group match anywhere in the name (% on both sides), while
            // produto below must equal the full name.
            if (!string.IsNullOrEmpty(grife))
                where_dataEmissao += string.Format(" and a.[SKU.Produto.Marca.Nome] like '%{0}%' ", EscapeSql(grife));

            if (!string.IsNullOrEmpty(colecao))
                where_dataEmissao += string.Format(" and a.[SKU.Produto.Colecao.Nome] like '%{0}%' ", EscapeSql(colecao));

            if (!string.IsNullOrEmpty(grupo))
                where_dataEmissao += string.Format(" and a.[SKU.Produto.Grupo.Nome] like '%{0}%' ", EscapeSql(grupo));

            if (!string.IsNullOrEmpty(produto))
                where_dataEmissao += string.Format(" and a.[SKU.Produto.Nome] = '{0}' ", EscapeSql(produto));

            // c is the CashRegister joined in GetQueryProdutoVendido.
            if (!string.IsNullOrEmpty(codigoTerminal))
                where_dataEmissao += string.Format(" and c.[Code] = '{0}' ", EscapeSql(codigoTerminal));
            // The filial argument is overwritten here, so the store always comes from the
            // Manager's configuration.
            filial = _manager.Config.CodLoja;
            var querypedido = GetQueryProdutoVendido(filial, where_dataEmissao);

            // One output row per distinct combination of the grouped product fields and size name.
            // valorUnitario is max(PrecoUnitario), so when a group holds different prices it
            // reports the highest.
            var query = string.Format(@"select [SKU.Produto.Codigo],
                                                [SKU.Produto.Nome], 
		                                        [SKU.Produto.Tipo.Nome], 
		                                        [SKU.Produto.Grupo.Nome], 
		                                        [SKU.Produto.SubGrupo.Nome], 
		                                        [SKU.Produto.Colecao.Codigo], 
		                                        [SKU.Produto.Colecao.Nome], 
		                                        [SKU.Posicao.Nome], 
		                                        [SKU.Produto.Linha.Nome], 
                                                [SKU.Produto.Marca.Nome],
		                                        sum(sub.Quantidade) as quantidade,
		                                        max(sub.PrecoUnitario) as valorUnitario,
		                                        sum(sub.ValorTotal) as total
                                                from ({0}) as sub
			                                           group by [SKU.Produto.Codigo], [SKU.Produto.Nome], [SKU.Produto.Tipo.Nome], [SKU.Produto.Grupo.Nome], [SKU.Produto.SubGrupo.Nome], [SKU.Produto.Colecao.Codigo], [SKU.Produto.Colecao.Nome], [SKU.Posicao.Nome], [SKU.Produto.Linha.Nome], [SKU.Produto.Marca.Nome]", querypedido);



            var result = ConvertDataProdutoVendido(_manager.SqlQuery(query)).ToList();

            return result;
        }

        /// <summary>
        /// NOTA: Este metodo foi repetido por causa do parametros produto e cor
        /// </summary>
        public List<entities.Produto> GetAll(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, string sortexpression, int skip, int take)
        {
            // Forwards to the overload without codigoBarra, cor and filial.
            var result = GetAll(chaves,
                codigo,
                nome,
                tipo,
                grupo,
                subgrupo,
                colecao,
                linha,
                grife,
                fabricante,
                revenda, sortexpression, skip, take);

            return result;
        }

        /// <summary>
        /// NOTA: Este metodo foi repetido por causa do parametros produto e cor
        /// </summary>
        public int Count(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial)
        {
            // Forwards to the eleven-argument Count, which uses GetQueryAll.
            return Count(chaves,
                codigo,
                nome,
                tipo,
                grupo,
                subgrupo,
                colecao,
                linha,
                grife,
                fabricante,
                revenda);
        }

        /// <summary>
        /// Page of stock rows for the filters, mapped by ConvertDataEstoque. sortexpression goes
        /// through ToDefault with branch name, product code and variant code as its default order.
        /// </summary>
        public List<entities.Produto> GetAllEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito, string sortexpression, int skip, int take)
        {
            var fixedquery = GetQueryAllEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, filial);
            var result = ConvertDataEstoque(_manager.SqlQuery(fixedquery, sortexpression.ToDefault("[Filial.Empresa.Nome], [Produto.Codigo], [Variante.Codigo]"), skip, take));

            return result;
        }

        public int CountEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            // Counts by loading the filtered stock rows with take 999999999 and counting them in
            // memory, so each row also costs its image query.
            var result = GetAllEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito, null, 0, 999999999).Count();
            return result;
        }

        /// <summary>
        /// Returns two totals. Estoque is the sum of TotalEstoque over the filtered CEstoque rows
        /// loaded through GetAllEstoque. Transito is the quantity in CItemTransito for products and
        /// destination stores that match the same text filters.
        /// </summary>
        public Dictionary<object, object> CountQtdPecasEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            var produtos = GetAllEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, revenda, codigoBarra, cor, filial, transito, null, 0, 999999999);

            // The inner select renames CProduto columns to the Produto. aliases the stock filters
            // use, so the same clause text works on both queries. The left join keeps transit
            // items that have no product row. The query ends in where 1=1, so each clause is
            // appended with its leading ' and ' intact and no Substring is needed; isnull turns an
            // empty sum into 0.
            var queryV3 = @"			select isnull(sum(isnull(Quantidade, 0)),0) from (select a.Quantidade,[Transito.Destinatario.CodigoLoja], codigo [Produto.Codigo], nome [Produto.Nome],[Tipo.Nome] [Produto.Tipo.Nome],
					[Grupo.Nome] [Produto.Grupo.Nome], [Subgrupo.Nome] [Produto.Subgrupo.Nome], [Colecao.Nome] [Produto.Colecao.Nome],
					[Linha.Nome] [Produto.Linha.Nome], [Marca.Nome] [Produto.Marca.Nome],
					[Grade.Nome] [Produto.Grade.Nome]
                        from CItemTransito a (nolock)
						left join CProduto b on a.[Produto.ID] = b.ID
                    ) as subwhere  where 1=1 ";
            string where = "";

            if (!string.IsNullOrWhiteSpace(chaves))
            {
                where += string.Format(@" and 
                    (
	                 [Produto.Codigo] + 
	                    [Produto.Nome] + 
	                    coalesce([Produto.Tipo.Nome], '') + 
	                    coalesce([Produto.Grupo.Nome], '') + 
	                    coalesce([Produto.Subgrupo.Nome], '') + 
	                    coalesce([Produto.Colecao.Nome], '') + 
	                    coalesce([Produto.Linha.Nome], '') + 
	                    coalesce([Produto.Marca.Nome], '') + 
	                    coalesce([Produto.Grade.Nome], '') 
                    ) like '{0}'
                    ", chaves.ToSqlSearchKey());
            }
            if (!string.IsNullOrWhiteSpace(codigo))
                where += string.Format(" and [Produto.Codigo] like '{0}%'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(nome))
                where += string.Format(" and [Produto.Nome] like '{0}%'", EscapeSql(nome));

            if (!string.IsNullOrWhiteSpace(tipo))
                where += string.Format(" and [Produto.Tipo.Nome] like '{0}%'", EscapeSql(tipo));

            if (!string.IsNullOrWhiteSpace(grupo))
                where += string.Format(" and [Produto.Grupo.Nome] like '{0}%'", EscapeSql(grupo));

            if (!string.IsNullOrWhiteSpace(subgrupo))
                where += string.Format(" and [Produto.Subgrupo.Nome] like '{0}%'", EscapeSql(subgrupo));

            if (!string.IsNullOrWhiteSpace(colecao))
                where += string.Format(" and [Produto.Colecao.Nome] like '{0}%'", EscapeSql(colecao));

            if (!string.IsNullOrWhiteSpace(linha))
                where += string.Format(" and [Produto.Linha.Nome] like '{0}%'", EscapeSql(linha));

            if (!string.IsNullOrWhiteSpace(grife))
                where += string.Format(" and [Produto.Marca.Nome] like '{0}%'", EscapeSql(grife));

            // For transit, filial is a prefix of the destination store code rather than of the
            // company code used in GetQueryAllEstoque.
            if (!string.IsNullOrWhiteSpace(filial))
                where += string.Format(" and [Transito.Destinatario.CodigoLoja] like '{0}%'", EscapeSql(filial));
            Dictionary<object, object> retorno = new Dictionary<object, object>();

            // SqlQueryUniq returns the single value as text.
            var qtdEstoqueV3 = _manager.SqlQueryUniq(queryV3 + where);

            // Estoque is an int sum of TotalEstoque, while Transito is a decimal, so the
            // dictionary holds values of different types.
            retorno.Add("Estoque", produtos.Sum(a => a.TotalEstoque));
            // decimal.Parse reads with the current culture and throws FormatException on text it
            // cannot parse.
            retorno.Add("Transito", decimal.Parse(qtdEstoqueV3));
            return retorno;
        }

        /// <summary>
        /// Returns the same as Get(codigo).
        /// </summary>
        public entities.Produto GetEstoque(string codigo, string filial, int transito)
        {
            return Get(codigo);
        }

        /// <summary>
        /// Delegates to a new EntidadeAuxiliar on each call rather than using _manager.
        /// </summary>
        public ConsumivelSefaz GetQueryConsumivelDados(string produto)
        {
            var enAux = new EntidadeAuxiliar();

            return enAux.GetConsumivelDados(produto);
        }

        /// <summary>
        /// Runs the query from QueryGetProdutoImpressaoEtiqueta and maps each row to an
        /// EtiquetaProduto. The dates are passed with periodofimtroca first, matching the builder's
        /// parameter order. DataEmissao is set to the current time during mapping, not read from
        /// the database.
        /// </summary>
        public List<EtiquetaProduto> GetProdutoImpressaoEtiqueta(string romaneio, bool estoque, string tabelapreco, string nomeproduto, string codigobarra, string quantidade, DateTime? periodoiniciotroca, DateTime? periodofimtroca, string filial, string referencia, string tipoproduto, string variacao)
        {
            string query = QueryGetProdutoImpressaoEtiqueta(romaneio, estoque, tabelapreco, nomeproduto, codigobarra, quantidade, periodofimtroca, periodoiniciotroca, filial, referencia, tipoproduto, variacao);


            // Names such as codigoBarra reach the aliases CodigoBarra and CodigoProduto because
            // DataRow column lookup falls back to a case-insensitive match.
            return _manager.SqlQuery(query).DataTable.Select().ToList()
                .Select(i => new EtiquetaProduto
                {
                    CodigoBarra = i["codigoBarra"].ToString(),
                    CodigoProduto = i["codigoProduto"].ToString(),
                    Cor = i["cor"].ToString(),
                    Grade = i["grade"].ToString(),
                    Desconto = i["Desconto"].ToDecimal(),
                    DataEmissao = DateTime.Now,
                    NomeProduto = i["NomeProduto"].ToString(),
                    Preco = i["Preco"].ToDecimal(),
                    Quantidade = i["Quantidade"].ToInt32(),
                    CodigoReferenciaFabricante = i["ReferenciaFabricante"].ToString(),
                    TipoTecido = i["tecido"].ToString()

                }).ToList();

        }

        /// <summary>
        /// Returns the Id of the CSKU row for the product, variant and position codes, or
        /// Guid.Empty when none matches. If several rows match, the first one the database returns
        /// is used.
        /// </summary>
        public Guid GetSku(string produto, string variante, string posicao)
        {
            var query = "select Id from CSKU where [Produto.Codigo] = '" + EscapeSql(produto) + "' and [Variante.Codigo] = '" + EscapeSql(variante) + "' and [Posicao.Codigo] = '" + EscapeSql(posicao) + "'";
            var sku = _manager.SqlQuery(query).DataTable.Select().ToList()
                .Select(i => i["Id"]).FirstOrDefault();
            // A NULL Id cell arrives as DBNull, not null, so it reaches ToGuid; only an empty
            // result produces Guid.Empty here.
            return sku != null ? sku.ToGuid() : Guid.Empty;
        }

        /// <summary>
        /// Contains match on the manufacturer reference, at most 10 rows in no set order, each
        /// mapped by ConvertData.
        /// </summary>
        public List<entities.Produto> GetByReferencia(string codigo)
        {
            var query = string.Format(@"select top(10) * from CProduto where [Fabricacao.ReferenciaFabricante] Like '%"+ EscapeSql(codigo) + "%' ");

            var result = ConvertData(_manager.SqlQuery(query)).ToList();

            return result;

        }

        /// <summary>
        /// Exact match on the manufacturer reference, also capped at 10 rows.
        /// </summary>
        public List<entities.Produto> GetByReferenciaFabricante(string codigo)
        {
            var query = string.Format(@"select top(10) * from CProduto where [Fabricacao.ReferenciaFabricante] = '" + EscapeSql(codigo) + "' ");

            var result = ConvertData(_manager.SqlQuery(query)).ToList();

            return result;

        }
    }
}
