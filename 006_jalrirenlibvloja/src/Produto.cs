/*
 * Reads product data from a SQL Server back office and turns it into entity objects: catalogue
 * items, stock and in-transit lists and totals, barcodes, colours, sold items, monthly sales
 * counts and label data. Private members build the T-SQL, mostly by formatting values into the
 * text after doubling their single quotes, while the label, prefix-lookup and colour queries use
 * named parameters. Public methods send that text to the Manager's SqlQuery or SqlQueryUniq and
 * map the returned DataTable rows with one of the ConvertData helpers or an inline projection. The
 * only state is the Manager given at construction, whose Config also supplies the store code, the
 * default price table and the manufacturer-reference switch. Each list method shares its query
 * builder with its Count method, so a count matches the same filters as the list.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace jalriren.libvloja
{
    /// <summary>
    /// Holds no cached results, so every public call that reads data issues at least one new query
    /// through _manager.
    /// </summary>
    public class Produto : IProduto
    {
        /// <summary>
        /// Assigned once by the constructor and never replaced; every query and every Config read
        /// goes through this instance.
        /// </summary>
        private Manager _manager;
        /// <summary>
        /// Creates a Manager of its own, so two instances built this way share nothing.
        /// </summary>
        public Produto() : this(new Manager()) { }
        /// <summary>
        /// Lets the caller share or substitute a Manager; with null, the first member that reads
        /// data fails with NullReferenceException.
        /// </summary>
        public Produto(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value stays one literal inside '...', for example
        /// O'Neil becomes O''Neil. Null comes back as null, which string.Format writes as nothing.
        /// The LIKE wildcards % and _ are left as they are, so inside LIKE filters they still act
        /// as patterns.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns the empty string for every id. The photo that callers see comes from the
        /// path_foto column that the queries compute.
        /// </summary>
        public string GetUrlImagem(Guid idProduto)
        {
            return string.Empty;
        }

        /// <summary>
        /// Maps rows that have the shape of Query (every produtos column plus desc_colecao and
        /// path_foto). TrimEnd removes trailing padding from the text columns, and Ativo is the
        /// negation of INATIVO. Grade gets the same grade value as both code and name.
        /// ConsumivelSefaz runs GetQueryConsumivelDados once per row, so a page of 20 products
        /// costs 21 queries. path_foto and INATIVO are read without ?., and the DataRow indexer
        /// throws if the result has no such column.
        /// </summary>
        private List<entities.Produto> ConvertData(TableControl source)
        {
            // DataTable.Select() with no filter returns all rows in table order, and ToList takes
            // them before they are projected.
            var retorno = source.DataTable.Select().ToList().Select(item => new entities.Produto
            {
                Codigo = item["produto"]?.ToString()?.TrimEnd(),
                Nome = item["desc_produto"]?.ToString()?.TrimEnd(),
                Tipo = item["tipo_produto"]?.ToString()?.TrimEnd(),
                Grupo = item["grupo_produto"]?.ToString()?.TrimEnd(),
                Subgrupo = item["subgrupo_produto"]?.ToString()?.TrimEnd(),
                Colecao = new Colecao
                {
                    Codigo = item["colecao"]?.ToString()?.TrimEnd(),
                    Nome = item["desc_colecao"]?.ToString()
                },
                Grade = new entities.Grade
                {
                    Codigo = item["grade"]?.ToString()?.TrimEnd(),
                    Nome = item["grade"]?.ToString()?.TrimEnd()
                },
                Ponteiro = item["ponteiro_preco_tam"]?.ToString(),
                Linha = item["linha"]?.ToString()?.TrimEnd(),
                Grife = item["griffe"]?.ToString()?.TrimEnd(),
                Fabricante = item["fabricante"]?.ToString()?.TrimEnd(),
                ReferenciaFabricante = item["refer_fabricante"]?.ToString()?.TrimEnd(),
                Revenda = item["revenda"]?.ToBooleanNullable(),
                UrlFoto = item["path_foto"].ToString(),
                Ativo = !item["INATIVO"].ToBoolean(),
                PrecoPorCor = item["varia_preco_cor"].ToBoolean(),
                PrecoPorTamanho = item["varia_preco_tam"].ToBoolean(),
                ConsumivelSefaz = GetQueryConsumivelDados(item["produto"]?.ToString()?.TrimEnd())
            }).ToList();
            // The list is fully built, so no database work is deferred to the caller.
            return retorno;
        }


        /// <summary>
        /// Maps the single-item stock row that GetEstoque produces. It adds Filial (name and
        /// cod_filial), Aliquota from the tax-function column and Unidade. Ponteiro, Revenda,
        /// ReferenciaFabricante, the price-variation flags and ConsumivelSefaz stay at their
        /// defaults. DataRow looks up column names without regard to case, so ALIQUOTA matches the
        /// aliquota alias and INATIVO matches p.inativo.
        /// </summary>
        private List<entities.Produto> ConvertDataEstoque(TableControl source)
        {
            var retorno = source.DataTable.Select().ToList().Select(item => new entities.Produto
            {
                Codigo = item["produto"]?.ToString()?.TrimEnd(),
                Nome = item["desc_produto"]?.ToString()?.TrimEnd(),
                Tipo = item["tipo_produto"]?.ToString()?.TrimEnd(),
                Grupo = item["grupo_produto"]?.ToString()?.TrimEnd(),
                Subgrupo = item["subgrupo_produto"]?.ToString()?.TrimEnd(),
                Colecao = new Colecao
                {
                    Codigo = item["colecao"]?.ToString()?.TrimEnd(),
                    Nome = item["desc_colecao"]?.ToString()
                },
                Grade = new entities.Grade
                {
                    Codigo = item["grade"]?.ToString()?.TrimEnd(),
                    Nome = item["grade"]?.ToString()?.TrimEnd()
                },
                Filial = new entities.Filial()
                {
                    Nome = item["filial"]?.ToString()?.TrimEnd(),
                    Codigo = item["cod_filial"]?.ToString()?.TrimEnd()
                },
                Linha = item["linha"]?.ToString()?.TrimEnd(),
                Grife = item["griffe"]?.ToString()?.TrimEnd(),
                Fabricante = item["fabricante"]?.ToString()?.TrimEnd(),
                UrlFoto = item["path_foto"].ToString(),
                Ativo = !item["INATIVO"].ToBoolean(),
                Aliquota = item["ALIQUOTA"].ToDouble(0),
                Unidade = item["UNIDADE"].ToString()

            }).ToList();
            // Returns every mapped row, although GetEstoque uses only the first.
            return retorno;
        }

        /// <summary>
        /// Maps rows of QueryEstoque, which has no collection description and no grade. For that
        /// reason Colecao gets only its code and Grade is not set, while Filial comes from the
        /// filial and COD_FILIAL columns.
        /// </summary>
        private List<entities.Produto> ConvertDataListaEstoque(TableControl source)
        {
            var retorno = source.DataTable.Select().ToList().Select(item => new entities.Produto
            {
                Codigo = item["produto"]?.ToString()?.TrimEnd(),
                Nome = item["desc_produto"]?.ToString()?.TrimEnd(),
                Tipo = item["tipo_produto"]?.ToString()?.TrimEnd(),
                Grupo = item["grupo_produto"]?.ToString()?.TrimEnd(),
                Subgrupo = item["subgrupo_produto"]?.ToString()?.TrimEnd(),
                Colecao = new Colecao
                {
                    Codigo = item["colecao"]?.ToString()?.TrimEnd(),
                },
                Filial = new entities.Filial()
                {
                    Nome = item["filial"]?.ToString()?.TrimEnd(),
                    Codigo = item["cod_filial"]?.ToString()?.TrimEnd()
                },
                Linha = item["linha"]?.ToString()?.TrimEnd(),
                Grife = item["griffe"]?.ToString()?.TrimEnd(),
                Fabricante = item["fabricante"]?.ToString()?.TrimEnd(), 
                UrlFoto = item["path_foto"].ToString()
            }).ToList();
            // Yields one entity per product/colour/branch row, so a product can appear several
            // times.
            return retorno;
        }

        private List<ProdutoVendido> ConvertDataProdutoVendido(TableControl source)
        {
            var retorno = source.DataTable.Select().ToList().Select(item => new ProdutoVendido
            {
                Produto = new entities.Produto
                {
                    Codigo = item["produto"]?.ToString()?.TrimEnd(),
                    Nome = item["desc_produto"]?.ToString()?.TrimEnd(),
                    Tipo = item["tipo_produto"]?.ToString()?.TrimEnd(),
                    Grupo = item["grupo_produto"]?.ToString()?.TrimEnd(),
                    Subgrupo = item["subgrupo_produto"]?.ToString()?.TrimEnd(),
                    Colecao = new Colecao
                    {
                        Codigo = item["colecao"]?.ToString()?.TrimEnd(),
                        Nome = item["desc_colecao"].ToString()
                    },
                    Grade = new entities.Grade
                    {
                        Codigo = item["grade"]?.ToString()?.TrimEnd(),
                        Nome = item["grade"]?.ToString()?.TrimEnd()
                    },
                    Linha = item["linha"]?.ToString()?.TrimEnd(),
                    Grife = item["griffe"]?.ToString()?.TrimEnd(),
                    Fabricante = item["fabricante"]?.ToString()?.TrimEnd(),
                    Revenda = item["revenda"]?.ToBooleanNullable(),
                    UrlFoto = item["path_foto"].ToString(),
                },
                Quantidade = item["quantidade"].ToInt32(0),
                PrecoLiquido = item["valorUnitario"].ToDouble(0),
                Total =  item["total"].ToDouble(0),
            }).ToList();
            // Each entry pairs a product stub with its aggregated figures.
            return retorno;
        }

        /// <summary>
        /// Base product select. The left join to colecoes keeps products that have no collection,
        /// with desc_colecao null. Only photo number 1 is joined. path_foto is the stored path
        /// unless binary CONTENT exists, in which case it becomes a data:image/png;base64 URI made
        /// by casting the content to nvarchar(MAX).
        /// </summary>
        private string Query
        {
            get
            {
                // The template has no placeholders, so string.Format returns the text unchanged. A
                // literal brace added to it would make Format throw.
                return
                    string.Format(
                    @"select 
                    a.*,
                    b.desc_colecao,
                    path_foto = CASE
		                WHEN c.CONTEUDO_FOTO IS NULL THEN
			                c.path_foto
		                ELSE
			                'data:image/png;base64,' + Cast(c.CONTEUDO_FOTO as nvarchar(MAX))
		                END
                    from produtos a
                        left join colecoes b on a.colecao = b.colecao
                        left join produtos_foto c on a.produto = c.produto and c.numero_foto = 1
                    ");
            }
        }

        /// <summary>
        /// Stock listing made of two blocks joined by UNION: pending transit and on-hand stock.
        /// Each inner select groups by product, colour description and branch, so each combination
        /// gives one row per block. UNION then merges a row that is identical in both blocks. The
        /// colour join matches on product only, so every colour registered for the product is
        /// listed for a branch. The inner joins keep only branches that have a LOJAS_VAREJO row,
        /// whose CODIGO_FILIAL becomes COD_FILIAL.
        /// </summary>
        private string QueryEstoque
        {
            get
            {
                // Both blocks must keep the same column list and order, because UNION lines
                // columns up by position.
                return @"
                        --TRANSITO
                        select
	                        sub.*,
	                        path_foto =
	                        CASE
		                        WHEN pf.CONTEUDO_FOTO IS NULL THEN pf.path_foto
		                        ELSE 'data:image/png;base64,' + Cast(pf.CONTEUDO_FOTO as nvarchar(MAX))
	                        END 
                        from (
	                        select
		                        p.PRODUTO,
                                PC.DESC_COR_PRODUTO,
		                        p.desc_produto,
		                        p.TIPO_PRODUTO,
		                        p.GRUPO_PRODUTO,
		                        p.SUBGRUPO_PRODUTO,
		                        p.LINHA,
		                        p.griffe,
		                        p.fabricante,
		                        p.REVENDA,
		                        p.COLECAO,
		                        f.FILIAL,
		                        COD_FILIAL = lv.CODIGO_FILIAL
	                        from W_LJ_TRANSITO_PRODUTO_PENDENTE ep
	                        inner join produtos p on p.produto = ep.produto
	                        inner join FILIAIS f on f.FILIAL = ep.FILIAL
		                    inner join LOJAS_VAREJO lv on lv.FILIAL = f.FILIAL
	                        inner join PRODUTO_CORES pc on PC.PRODUTO = P.PRODUTO
	                        group by p.PRODUTO, PC.DESC_COR_PRODUTO, p.desc_produto, p.TIPO_PRODUTO, p.GRUPO_PRODUTO, p.SUBGRUPO_PRODUTO, p.LINHA, p.griffe, p.fabricante, p.REVENDA, p.COLECAO, f.FILIAL, lv.CODIGO_FILIAL
                        ) as sub
                        left join produtos_foto pf on sub.produto = pf.produto and pf.numero_foto = 1

                        UNION

                        --ESTOQUE
                        select	
	                        sub.*,
	                        path_foto = 
	                        CASE
		                        WHEN pf.CONTEUDO_FOTO IS NULL THEN pf.path_foto
		                        ELSE 'data:image/png;base64,' + Cast(pf.CONTEUDO_FOTO as nvarchar(MAX))
	                        END
                        from (
	                        select
		                        p.PRODUTO,
                                PC.DESC_COR_PRODUTO,
		                        p.desc_produto,
		                        p.TIPO_PRODUTO,
		                        p.GRUPO_PRODUTO,
		                        p.SUBGRUPO_PRODUTO,
		                        p.LINHA,
		                        p.griffe,
		                        p.fabricante,
		                        p.REVENDA,
		                        p.COLECAO,
		                        f.FILIAL,
		                        COD_FILIAL = lv.CODIGO_FILIAL
	                        from ESTOQUE_PRODUTOS ep
	                        inner join produtos p on p.produto = ep.produto
	                        inner join FILIAIS f on f.FILIAL = ep.FILIAL 
		                    inner join LOJAS_VAREJO lv on lv.FILIAL = f.FILIAL
	                        inner join PRODUTO_CORES pc on PC.PRODUTO = P.PRODUTO
	                        group by p.PRODUTO, PC.DESC_COR_PRODUTO, p.desc_produto, p.TIPO_PRODUTO, p.GRUPO_PRODUTO, p.SUBGRUPO_PRODUTO, p.LINHA, p.griffe, p.fabricante, p.REVENDA, p.COLECAO, f.FILIAL, lv.CODIGO_FILIAL
                        ) as sub
                        left join produtos_foto pf on sub.produto = pf.produto and pf.numero_foto = 1";
            }
        }

        /// <summary>
        /// Builds a two-row total: 'Estoque' is the sum of ESTOQUE_PRODUTOS.ESTOQUE and 'Transito'
        /// is the sum of LOJA_TRANSITO_PRODUTO.QTDE_SAIDA. Both halves get the same filters. Here
        /// the colour join also matches COR_PRODUTO, so each stock row meets only its own colour
        /// and is not counted once per colour. An aggregate without GROUP BY always returns one
        /// row, and ISNULL turns an empty sum into 0.
        /// </summary>
        private string QueryEstoqueQtdPeca(
                                        string chaves,
                                        string codigo,
                                        string nome,
                                        string tipo,
                                        string grupo,
                                        string subgrupo,
                                        string colecao,
                                        string linha,
                                        string grife,
                                        string fabricante,
                                        bool? revenda,
                                        string codigoBarra,
                                        string cor,
                                        string filial,
                                        int transito)
        {

            string sql = @"  SELECT DISTINCT
	                         'Estoque' AS 'Tipo'
	                        ,ISNULL(SUM(ep.ESTOQUE),0) AS QTD
                        FROM ESTOQUE_PRODUTOS ep
                        INNER JOIN produtos p on p.produto = ep.produto
                        INNER JOIN FILIAIS f on f.FILIAL = ep.FILIAL 
                        INNER JOIN PRODUTO_CORES pc on PC.PRODUTO = P.PRODUTO and ep.COR_PRODUTO = pc.COR_PRODUTO";
            // Built once and appended to both halves, so the two totals always use identical
            // criteria.
            string parameters = "";

            // The always-true condition lets every filter start with " and ".
            sql += " WHERE 1=1 ";

            // chaves is a product-code prefix here: "AB" matches codes that start with AB.
            if (!string.IsNullOrWhiteSpace(chaves))
                parameters += string.Format(" and p.produto like '{0}%'", EscapeSql(chaves));

            if (!string.IsNullOrWhiteSpace(cor))
                parameters += string.Format(" and DESC_COR_PRODUTO like '{0}%'", EscapeSql(cor));

            if (!string.IsNullOrWhiteSpace(nome))
                parameters += string.Format(" and desc_produto like '{0}%'", EscapeSql(nome));

            if (!string.IsNullOrWhiteSpace(tipo))
                parameters += string.Format(" and tipo_produto like '{0}%'", EscapeSql(tipo));

            if (!string.IsNullOrWhiteSpace(grupo))
                parameters += string.Format(" and grupo_produto like '{0}%'", EscapeSql(grupo));

            if (!string.IsNullOrWhiteSpace(subgrupo))
                parameters += string.Format(" and subgrupo_produto like '{0}%'", EscapeSql(subgrupo));

            if (!string.IsNullOrWhiteSpace(colecao))
                parameters += string.Format(" and colecao like '{0}%'", EscapeSql(colecao));

            if (!string.IsNullOrWhiteSpace(linha))
                parameters += string.Format(" and linha like '{0}%'", EscapeSql(linha));

            if (!string.IsNullOrWhiteSpace(grife))
                parameters += string.Format(" and griffe like '{0}%'", EscapeSql(grife));

            if (!string.IsNullOrWhiteSpace(fabricante))
                parameters += string.Format(" and fabricante like '{0}%'", EscapeSql(fabricante));

            // The branch is an exact match on FILIAIS.cod_filial, while the text filters above
            // match by prefix.
            if (!string.IsNullOrWhiteSpace(filial))
                parameters += string.Format(" and cod_filial = '{0}'", EscapeSql(filial));

            // Null leaves resale status unfiltered. true writes '1' and false writes '0', which
            // SQL Server converts for the comparison.
            if (revenda.HasValue)
                parameters += string.Format(" and revenda = '{0}'", revenda.Value ? 1 : 0);


            // The first half's WHERE is complete only once this string is added.
            sql += parameters;

            // UNION ALL skips duplicate removal. The two rows differ in Tipo anyway, so both
            // always come back.
            sql += " UNION ALL ";

            sql += @" SELECT DISTINCT
	                    'Transito' AS 'Tipo'
	                    ,ISNULL(SUM(ep.QTDE_SAIDA),0) AS QTD
                    FROM LOJA_TRANSITO_PRODUTO ep
                    INNER JOIN produtos p on p.produto = ep.produto
                    INNER JOIN FILIAIS f on f.FILIAL = ep.FILIAL
                    INNER JOIN PRODUTO_CORES pc on PC.PRODUTO = P.PRODUTO and ep.COR_PRODUTO = pc.COR_PRODUTO ";

            // Needed again because the second SELECT has its own WHERE and parameters begins with
            // " and ".
            sql += " WHERE 1=1 ";
            sql += parameters;



            return sql;

        }




        /// <summary>
        /// Format template for one product at one branch. {0} is the source table, {1} the product
        /// code, {2} the branch cod_filial and {3} the quantity column, which is used both in the
        /// sum and in the positive-quantity filter. The aliquota comes from DBO.FN_TAXEXCEPTION,
        /// called with the fiscal class and the branch's CLIFOR. If no row has a quantity above
        /// zero, the query returns nothing.
        /// </summary>
        private string QueryEstoqueItem
        {
            get
            {
                return @"select	ep.PRODUTO,
                                p.desc_produto,
                                p.TIPO_PRODUTO,
                                p.GRUPO_PRODUTO,
                                p.SUBGRUPO_PRODUTO,
                                p.LINHA,
                                p.griffe,
                                p.fabricante,
                                p.REVENDA,
                                p.COLECAO,
                                c.DESC_COLECAO,
                                p.GRADE,
                                f.FILIAL,
                                f.cod_filial,
                                p.inativo,
                                p.unidade,
                                sum(ep.{3}) as estoque,
                                DBO.FN_TAXEXCEPTION(p.CLASSIF_FISCAL, ccf.CLIFOR, f.FILIAL, 1, null) as aliquota
                            from  {0}  ep
                                inner join produtos p on p.produto = ep.produto
                                inner join FILIAIS f on f.FILIAL = ep.FILIAL
                                inner join CADASTRO_CLI_FOR ccf on ccf.clifor = f.clifor
                                left join COLECOES c on c.COLECAO = p.COLECAO
                            where ep.{3} > 0  and p.PRODUTO = '{1}' and f.cod_filial = '{2}'
                            group by ep.PRODUTO, p.desc_produto, p.TIPO_PRODUTO, p.GRUPO_PRODUTO, p.SUBGRUPO_PRODUTO, p.LINHA, p.griffe, p.fabricante, p.REVENDA, p.COLECAO, f.FILIAL, f.COD_FILIAL, p.COLECAO, f.FILIAL, c.DESC_COLECAO, p.GRADE, p.inativo, p.unidade, p.CLASSIF_FISCAL, ccf.CLIFOR";
            }
        }
        /// <summary>
        /// Wraps Query in a derived table so the filter can use its output columns by plain name.
        /// The match on produto is exact.
        /// </summary>
        private string GetQueryItem(string codigo)
        {
            var sql = string.Format("select * from ({0}) as subitem where produto = '{1}'", Query, EscapeSql(codigo));
            return sql;
        }

        /// <summary>
        /// transito 1 or 3 selects ESTOQUE_PRODUTOS summed on ESTOQUE, and any other value, for
        /// example 2, selects W_LJ_TRANSITO_PRODUTO_PENDENTE summed on QTDE_SAIDA. With transito 3
        /// the text reads "from ESTOQUE_PRODUTOS ep" and "sum(ep.ESTOQUE)". The spaces around the
        /// table name do no harm in the FROM clause.
        /// </summary>
        private string GetQueryItemEstoque(string codigo, string filial, int transito)
        {
            var tabela = transito == 1 || transito == 3 ? " ESTOQUE_PRODUTOS " : " W_LJ_TRANSITO_PRODUTO_PENDENTE ";
            var campo =  transito == 1 || transito == 3 ? "ESTOQUE" : "QTDE_SAIDA";
            var sql = string.Format(QueryEstoqueItem, tabela, EscapeSql(codigo), EscapeSql(filial), campo);
            return sql;
        }

        /// <summary>
        /// Adds filters to Query. Without any filter it returns Query unchanged, so GetAll and
        /// Count then cover the whole product table. When filters exist, Query is wrapped once and
        /// every condition is applied to its output columns.
        /// </summary>
        private string GetQueryAll(
                                    string chaves, 
                                    string codigo, 
                                    string nome, 
                                    string tipo, 
                                    string grupo, 
                                    string subgrupo,
                                    string colecao, 
                                    string linha, 
                                    string grife, 
                                    string fabricante,
                                    bool? revenda, string codigoBarra, string cor,
                                    string filial)
        {
            string sql = Query;
            string where = string.Empty;

            // chaves is a free-text key. Thirteen columns are joined into one string and matched
            // against chaves.ToSqlSearchKey(). coalesce turns each null into '', because one null
            // would otherwise make the whole concatenation null and the row would never match.
            if (!string.IsNullOrWhiteSpace(chaves))
            {
                where += string.Format(
                    @" and 
                    (
	                    coalesce(produto, '') + 
	                    coalesce(desc_produto, '') + 
	                    coalesce(tipo_produto, '') + 
	                    coalesce(grupo_produto, '') + 
	                    coalesce(subgrupo_produto, '') + 
	                    coalesce(desc_colecao, '') + 
	                    coalesce(linha, '') + 
	                    coalesce(griffe, '') + 
	                    coalesce(fabricante, '') + 
	                    coalesce(desc_prod_nf, '') + 
	                    coalesce(classif_fiscal, '') + 
	                    coalesce(grade, '') + 
	                    coalesce(refer_fabricante, '') 
                    ) like '{0}'
                    ", chaves.ToSqlSearchKey());
            }

            // Most text filters below are prefix matches on a column of Query's output.
            if (!string.IsNullOrWhiteSpace(codigo))
                where += string.Format(" and (produto like '{0}%'  )", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(nome))
                where += string.Format(" and desc_produto like '{0}%'", EscapeSql(nome));

            if (!string.IsNullOrWhiteSpace(tipo))
                where += string.Format(" and tipo_produto like '{0}%'", EscapeSql(tipo));

            if (!string.IsNullOrWhiteSpace(grupo))
                where += string.Format(" and grupo_produto like '{0}%'", EscapeSql(grupo));

            if (!string.IsNullOrWhiteSpace(subgrupo))
                where += string.Format(" and subgrupo_produto like '{0}%'", EscapeSql(subgrupo));

            // Matches the collection description, not its code. GetQueryAllEstoque uses the code
            // instead.
            if (!string.IsNullOrWhiteSpace(colecao))
                where += string.Format(" and desc_colecao like '{0}%'", EscapeSql(colecao));

            if (!string.IsNullOrWhiteSpace(linha))
                where += string.Format(" and linha like '{0}%'", EscapeSql(linha));

            if (!string.IsNullOrWhiteSpace(grife))
                where += string.Format(" and griffe like '{0}%'", EscapeSql(grife));

            if (!string.IsNullOrWhiteSpace(fabricante))
                where += string.Format(" and fabricante like '{0}%'", EscapeSql(fabricante));

            // Turns the branch code into a FILIAL through a scalar subquery. With no match the
            // comparison is with NULL and no row passes. If two FILIAIS rows share the code, SQL
            // Server raises a subquery-returned-more-than-one-value error.
            if (!string.IsNullOrWhiteSpace(filial))
                where += string.Format(" and FILIAL = (SELECT FILIAL FROM FILIAIS WHERE COD_FILIAL = '{0}') ", EscapeSql(filial));

            // The colour is a contains match (%x%), unlike the prefix filters.
            if (!string.IsNullOrWhiteSpace(cor))
                where += string.Format(" and cor_produto like '%{0}%'", EscapeSql(cor));

            if (!string.IsNullOrWhiteSpace(codigoBarra))
                where += string.Format(" and codigoBarra '{0}'", EscapeSql(codigoBarra));

            // Null leaves resale status unfiltered; true and false become '1' and '0'.
            if (revenda.HasValue)
                where += string.Format(" and revenda = '{0}'", revenda.Value ? 1 : 0);


            // Empty only when no filter applied, which keeps the unfiltered text free of a
            // needless wrapper.
            if (!string.IsNullOrWhiteSpace(where))
                sql = string.Format("select * from ({0}) as subwhere where 1 = 1 {1}", sql, where);

            return sql;
        }

        /// <summary>
        /// Adds filters to QueryEstoque through the same wrap-once pattern. Both union blocks are
        /// always present, so the list mixes transit and stock rows. Here chaves is a product-code
        /// prefix rather than a multi-column search, colour matches DESC_COR_PRODUTO by prefix and
        /// colecao matches the collection code.
        /// </summary>
        private string GetQueryAllEstoque(
                                        string chaves,
                                        string codigo,
                                        string nome,
                                        string tipo,
                                        string grupo,
                                        string subgrupo,
                                        string colecao,
                                        string linha,
                                        string grife,
                                        string fabricante,
                                        bool? revenda,
                                        string codigoBarra,
                                        string cor,
                                        string filial,
                                        int transito)
        {
            string sql = QueryEstoque;
            string where = string.Empty;

            // The same key is a prefix on produto here, not the concatenated search that
            // GetQueryAll does.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and produto like '{0}%'", EscapeSql(chaves));

            if (!string.IsNullOrWhiteSpace(cor))
                where += string.Format(" and DESC_COR_PRODUTO like '{0}%'", EscapeSql(cor));

            if (!string.IsNullOrWhiteSpace(nome))
                where += string.Format(" and desc_produto like '{0}%'", EscapeSql(nome));

            if (!string.IsNullOrWhiteSpace(tipo))
                where += string.Format(" and tipo_produto like '{0}%'", EscapeSql(tipo));

            if (!string.IsNullOrWhiteSpace(grupo))
                where += string.Format(" and grupo_produto like '{0}%'", EscapeSql(grupo));

            if (!string.IsNullOrWhiteSpace(subgrupo))
                where += string.Format(" and subgrupo_produto like '{0}%'", EscapeSql(subgrupo));

            if (!string.IsNullOrWhiteSpace(colecao))
                where += string.Format(" and colecao like '{0}%'", EscapeSql(colecao));

            if (!string.IsNullOrWhiteSpace(linha))
                where += string.Format(" and linha like '{0}%'", EscapeSql(linha));

            if (!string.IsNullOrWhiteSpace(grife))
                where += string.Format(" and griffe like '{0}%'", EscapeSql(grife));

            if (!string.IsNullOrWhiteSpace(fabricante))
                where += string.Format(" and fabricante like '{0}%'", EscapeSql(fabricante));

            // An exact match on the COD_FILIAL alias, which comes from LOJAS_VAREJO.CODIGO_FILIAL.
            if (!string.IsNullOrWhiteSpace(filial))
                where += string.Format(" and cod_filial = '{0}'", EscapeSql(filial));

            if (revenda.HasValue)
                where += string.Format(" and revenda = '{0}'", revenda.Value ? 1 : 0);

            if (!string.IsNullOrWhiteSpace(where))
                sql = string.Format("select * from ({0}) as subwhere where 1 = 1 {1}", sql, where);

            return sql;
        }


        /// <summary>
        /// Combines order lines and sale lines for one year with UNION ALL. Order lines count only
        /// when both the order and the line are not cancelled. Sale lines count their quantity
        /// minus the cancelled quantity, and tickets starting with 'p' are left out. The result
        /// takes its column names from the first select (data, produto, qtde), and GetVendasChart
        /// reads those names. produto goes through LIKE with no added wildcard, so it matches
        /// exactly unless the caller includes % or _.
        /// </summary>
        private string GetQueryVendasChart(string produto, int year)
        {
            var sql = string.Format(
                @"  
                select a.data, b.produto, b.qtde
	                from loja_pedido a 
		                join loja_pedido_produto b on a.pedido = b.pedido 
	                where year(a.data) = {0}
		                and b.produto like '{1}'
		                and a.cancelado = 0
		                and b.cancelado = 0
                union all
                select a.data_venda, b.produto, b.QTDE - b.QTDE_CANCELADA 
	                from loja_venda a 
		                join loja_venda_produto b on a.codigo_filial = b.codigo_filial and a.ticket = b.ticket and a.data_venda = b.data_venda
	                where year(a.data_venda) = {0}
		                and b.produto like '{1}'
		                and left(a.ticket, 1) != 'p'", year, EscapeSql(produto));

            return sql;
        }

        /// <summary>
        /// {0} is the origin store code and {1} a string of extra conditions, each starting with "
        /// and ". Because AND binds tighter than OR, an order counts when it is linked in
        /// loja_pedido_venda and not cancelled, or when it is not cancelled and its typing is
        /// closed. path_foto is a constant '' so it does not split the outer grouping.
        /// </summary>
        private string GetQueryProdutoVendido(string filial, string where)
        {
            return String.Format(@"select 
					                    P.PRODUTO, 
					                    DESC_PRODUTO, 
					                    TIPO_PRODUTO, 
					                    GRUPO_PRODUTO, 
					                    SUBGRUPO_PRODUTO, 
					                    p.COLECAO, 
					                    DESC_COLECAO, 
					                    p.GRADE, 
					                    LINHA, 
					                    GRIFFE, 
					                    FABRICANTE, 
					                    REVENDA, 
					                    lpp.QTDE,
					                    lpp.PRECO_LIQUIDO as valorUnitario,
					                    lpp.QTDE * lpp.PRECO_LIQUIDO as total,
					                    path_foto = ''
				                    from LOJA_PEDIDO lp
					                    inner join LOJA_PEDIDO_PRODUTO lpp on lp.PEDIDO = lpp.PEDIDO and lpp.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM
					                    inner join PRODUTOS_BARRA pb on pb.COR_PRODUTO = lpp.COR_PRODUTO and pb.TAMANHO = lpp.TAMANHO and pb.PRODUTO = lpp.PRODUTO
					                    inner join PRODUTOS p on p.PRODUTO = pb.PRODUTO
					                    left join COLECOES c on c.COLECAO = p.COLECAO
                                    where 
		                                lp.CODIGO_FILIAL_ORIGEM = '{0}' and
                                        (exists(select null from loja_pedido_venda lpv where lp.codigo_filial_origem = lpv.codigo_filial_origem and lp.pedido = lpv.pedido and lp.cancelado = 0) or lp.CANCELADO = 0 AND lp.DIGITACAO_ENCERRADA = 1)
                                        {1} " ,filial ,where);                   

        }

        /// <summary>
        /// Reads fiscal fields for one product by exact code. It returns the first row, or null
        /// when the product does not exist. ConvertData calls it for every row it maps.
        /// </summary>
        public entities.ConsumivelSefaz GetQueryConsumivelDados(string produto)
        {

            var sql = string.Format("select TRIBUT_ICMS, CLASSIF_FISCAL, UNIDADE, PESO, INDICADOR_CFOP from produtos where PRODUTO = '{0}'", EscapeSql(produto));
            TableControl table = _manager.SqlQuery(sql);
            // TRIBUT_ICMS is read without ?., but a database null reaches ToString as DBNull,
            // which gives the empty string.
            ConsumivelSefaz retorno = table.DataTable.Select().ToList().Select(item => new ConsumivelSefaz
            {
                TributIcms = item["TRIBUT_ICMS"].ToString().TrimEnd(),
                ClassificacaoFiscal = item["CLASSIF_FISCAL"]?.ToString()?.TrimEnd(),
                Unidade = item["UNIDADE"]?.ToString()?.TrimEnd(),
                CFOP = item["INDICADOR_CFOP"]?.ToString()?.TrimEnd(),
            }).ToList().FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Builds optional filters, wraps GetQueryProdutoVendido in a grouping select and maps the
        /// result. A DateTime.MinValue bound leaves that side of the range open. grife, colecao and
        /// grupo are contains matches, while product and terminal are exact. For example, lines of
        /// 2 units at 10.00 and 1 unit at 12.00 of the same product give quantidade 3,
        /// valorUnitario 12.00 and total 32.00.
        /// </summary>
        public List<ProdutoVendido> GetProdutosVendido(DateTime inicio, DateTime fim,string filial,
                                                       string grife, string colecao, string grupo, string produto, 
                                                       string codigoTerminal)
        {
            string where = string.Empty;

            // The yyyyMMdd form is read the same way by SQL Server whatever the session's
            // language. Both bounds are fixed at midnight.
            if (inicio != DateTime.MinValue)
                where += string.Format(" and Data >= '{0}' ", inicio.ToString("yyyyMMdd 00:00:00.000"));

            if (fim != DateTime.MinValue)
                where += string.Format(" and Data <= '{0}' ", fim.ToString("yyyyMMdd 00:00:00.000"));

            if (!String.IsNullOrEmpty(grife))
                where += string.Format(" and GRIFFE like '%{0}%' ", EscapeSql(grife));

            if (!String.IsNullOrEmpty(colecao))
                where += string.Format(" and p.COLECAO like '%{0}%' ", EscapeSql(colecao));

            if (!String.IsNullOrEmpty(grupo))
                where += string.Format(" and GRUPO_PRODUTO like '%{0}%' ", EscapeSql(grupo));

            if (!String.IsNullOrEmpty(produto))
                where += string.Format(" and p.PRODUTO = '{0}' ", EscapeSql(produto));

            if (!String.IsNullOrEmpty(codigoTerminal))
                where += string.Format(" and lp.TERMINAL = '{0}' ", EscapeSql(codigoTerminal));

            // The filial argument is replaced here by the configured store code, so results always
            // belong to the store in Config.
            filial = _manager.Config.CodLoja;

            var sqlProdutoVendido = GetQueryProdutoVendido(filial, where);

            // Groups by every descriptive column, so a product whose description columns differ
            // between rows would split into several groups.
            var sql = string.Format(@"select	PRODUTO,
		                                        DESC_PRODUTO, 
		                                        TIPO_PRODUTO, 
		                                        GRUPO_PRODUTO, 
		                                        SUBGRUPO_PRODUTO, 
		                                        COLECAO, 
		                                        DESC_COLECAO, 
		                                        GRADE, 
		                                        LINHA, 
		                                        GRIFFE, 
		                                        FABRICANTE, 
		                                        REVENDA, 
		                                        sum(QTDE) as quantidade,
		                                        max(valorUnitario) as valorUnitario,
		                                        sum(total) as total,
		                                        path_foto from ({0}) as sub
						            group by PRODUTO, DESC_PRODUTO, TIPO_PRODUTO, GRUPO_PRODUTO, SUBGRUPO_PRODUTO, COLECAO, DESC_COLECAO, GRADE, LINHA, GRIFFE, FABRICANTE, REVENDA, path_foto", sqlProdutoVendido);

            // ConvertDataProdutoVendido already returns a list; ToList makes another list of it.
            return ConvertDataProdutoVendido(_manager.SqlQuery(sql)).ToList();
        }

        /// <summary>
        /// Looks up one product by exact code and returns null when none exists. Mapping it also
        /// runs the per-row fiscal lookup.
        /// </summary>
        public entities.Produto Get(string codigo)
        {
            var sql = GetQueryItem(codigo);
            var retorno = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Takes the single-branch stock or transit row and joins photo number 1 to it. The result
        /// is null when the product has no positive quantity at that branch in the chosen source.
        /// </summary>
        public entities.Produto GetEstoque(string codigo, string filial, int transito)
        {
            var sql = GetQueryItemEstoque(codigo, filial, transito);
            sql = string.Format(@"select  sub.*,
                                        path_foto = CASE
                                        WHEN pf.CONTEUDO_FOTO IS NULL THEN
                                            pf.path_foto
                                        ELSE
                                            'data:image/png;base64,' + Cast(pf.CONTEUDO_FOTO as nvarchar(MAX))
                                        END 
                                    from 
                                    ({0}) as sub
                                    left join produtos_foto pf on sub.produto = pf.produto and pf.numero_foto = 1", sql);

            // ConvertDataEstoque expects cod_filial, unidade and aliquota, which the item query
            // selects.
            var retorno = ConvertDataEstoque(_manager.SqlQuery(sql)).FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Runs the GetQueryAll text through the paging overload of SqlQuery, passing
        /// sortexpression, or via ToDefault the fallback "data_cadastramento desc", along with skip
        /// and take. Count takes the same filter arguments, without the paging ones, and builds the
        /// same text, so the two stay consistent.
        /// </summary>
        public List<entities.Produto> GetAll(
                                                string chaves,
                                                string codigo, 
                                                string nome, 
                                                string tipo, 
                                                string grupo, 
                                                string subgrupo,
                                                string colecao, 
                                                string linha, 
                                                string grife, 
                                                string fabricante,
                                                bool? revenda, string codigoBarra, string cor, string filial,
                                                string sortexpression, int skip, int take)
        {
            // The order of the arguments must follow GetQueryAll's parameter list exactly, because
            // all of them are strings of the same type.
            var sql = GetQueryAll(chaves,
                                    codigo,
                                    nome,
                                    tipo,
                                    grupo,
                                    subgrupo,
                                    colecao,
                                    linha,
                                    grife,
                                    fabricante,
                                    revenda, 
                                    codigoBarra,
                                    cor,
                                    filial
                                    );

            var retorno = ConvertData(
                                _manager.SqlQuery(sql, 
                                                  sortexpression.ToDefault("data_cadastramento desc"), skip, take));
            return retorno;
        }

        /// <summary>
        /// Pages the mixed transit and stock list, falling back to "produto desc" for the sort. Any
        /// transito other than 1 is reduced to 2 before it is passed on.
        /// </summary>
        public List<entities.Produto> GetAllEstoque(
                                                    string chaves,
                                                    string codigo,
                                                    string nome,
                                                    string tipo,
                                                    string grupo,
                                                    string subgrupo,
                                                    string colecao,
                                                    string linha,
                                                    string grife,
                                                    string fabricante,
                                                    bool? revenda, string codigoBarra, string cor, string filial,
                                                    int transito,
                                                    string sortexpression, int skip, int take)
        {
            var var_transito = transito == 1 ? 1 : 2;
            var sql = GetQueryAllEstoque(chaves,
                                    codigo,
                                    nome,
                                    tipo,
                                    grupo,
                                    subgrupo,
                                    colecao,
                                    linha,
                                    grife,
                                    fabricante,
                                    revenda,
                                    codigoBarra,
                                    cor,
                                    filial,
                                    var_transito
                                    );

            // Uses ConvertDataListaEstoque, whose columns match QueryEstoque's output.
            var retorno = ConvertDataListaEstoque(
                                _manager.SqlQuery(sql,
                                                  sortexpression.ToDefault("produto desc"), skip, take));
            return retorno;
        }

        /// <summary>
        /// Counts the rows that GetAll would return across all pages, using the same builder and
        /// the same filters.
        /// </summary>
        public int Count(string chaves, 
                        string codigo, 
                        string nome, 
                        string tipo, 
                        string grupo, 
                        string subgrupo,
                        string colecao, 
                        string linha, 
                        string grife, 
                        string fabricante,
                        bool? revenda, string codigoBarra, string cor, string filial)
        {
            var sql = GetQueryAll(chaves,
                                    codigo,
                                    nome,
                                    tipo,
                                    grupo,
                                    subgrupo,
                                    colecao,
                                    linha,
                                    grife,
                                    fabricante,
                                    revenda, 
                                    codigoBarra,
                                    cor,
                                    filial);
            // Counting over a derived table covers every filtered row whatever the select list.
            var countSql = string.Format("select count(0) from ({0}) as subcount", sql);
            var result = _manager.SqlQueryUniq(countSql);
            return result.ToInt32(0);
        } 

        /// <summary>
        /// Lists a product's colours. ATIVO is computed on the server as whether GETDATE() falls
        /// between the start and end of sales. A missing start or end is replaced by a far bound,
        /// so a colour with neither date counts as active.
        /// </summary>
        public List<entities.CorProduto> GetCores(string produto)
        {
            var sql = string.Format(@"select COR_PRODUTO, DESC_COR_PRODUTO, INICIO_VENDAS, FIM_VENDAS,
                    ATIVO = CONVERT(BIT, CASE WHEN( GETDATE() BETWEEN ISNULL(INICIO_VENDAS,'1900-01-01') AND ISNULL(FIM_VENDAS,'2900-01-01')) THEN 1 ELSE 0 END) 
                    FROM PRODUTO_CORES
                    WHERE PRODUTO = '{0}'", EscapeSql(produto));
            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(item => new entities.CorProduto
            {
                Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd(),
                InicioVendas = item["INICIO_VENDAS"].ToDateTimeNullable(),
                FimVendas = item["FIM_VENDAS"].ToDateTimeNullable(),
                Ativo = item["ATIVO"].ToBoolean(),
            }).ToList();
            return retorno;
        }

        /// <summary>
        /// Returns the code of one barcode for an exact product, colour and size, or null when none
        /// matches. top(1) has no ORDER BY, so when several match, the server decides which comes
        /// back.
        /// </summary>
        public entities.CodigoBarra GetCodigosBarras(string tamanho, string cor, string produto)
        {
            var sql = string.Format("select top(1)CODIGO_BARRA from PRODUTOS_BARRA where produto = '{0}' and COR_PRODUTO = '{1}' and TAMANHO = '{2}'", EscapeSql(produto), EscapeSql(cor), EscapeSql(tamanho));
            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(item => new entities.CodigoBarra
            {
                Codigo = item["CODIGO_BARRA"].ToString(),
            }).FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Lists all barcodes of a product with product and colour names. The inner joins drop
        /// barcodes whose product or colour row is missing, and (nolock) reads without waiting for
        /// locks. Tamanho.Nome takes the grade and Posicao takes the numeric size position.
        /// </summary>
        public List<entities.CodigoBarra> GetCodigosBarras(string produto)
        {
            var sql = string.Format(@"select a.codigo_barra, a.produto, b.desc_produto, a.cor_produto, c.desc_cor_produto, a.grade, a.tamanho, a.inativo
                    from produtos_barra a (nolock)
                        join produtos b (nolock) on a.produto = b.produto
                        join produto_cores c (nolock) on a.cor_produto = c.cor_produto and a.produto = c.produto
                    where a.produto = '{0}'", EscapeSql(produto));

            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(item => new entities.CodigoBarra

            {
                Codigo = item["CODIGO_BARRA"].ToString().TrimEnd(),
                Produto = new entities.Produto
                {
                    Codigo = item["PRODUTO"].ToString().TrimEnd(),
                    Nome = item["DESC_PRODUTO"].ToString().TrimEnd()
                },
                CorProduto = new entities.CorProduto
                {
                    Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                    Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                },
                Tamanho = new entities.Tamanho
                {
                    Nome = item["GRADE"].ToString().TrimEnd(),
                    Posicao = item["TAMANHO"].ToInt32(0)
                },
                Ativo = !item["INATIVO"].ToBoolean(),
            }).ToList();
            return retorno;
        }

        /// <summary>
        /// Looks up one barcode by exact value. The extra &lt;&gt; '' condition means an empty
        /// input finds nothing and returns null, rather than matching a blank barcode.
        /// </summary>
        public entities.CodigoBarra GetCodigoBarra(string codigoBarra)
        {
            var sql = string.Format(@"select TOP(1) a.codigo_barra, a.produto, b.desc_produto, a.cor_produto, c.desc_cor_produto, a.grade, a.tamanho, a.inativo
						from produtos_barra a 
							join produtos b on a.produto = b.produto
							join produto_cores c on a.cor_produto = c.cor_produto and c.produto = b.produto
                    where a.codigo_barra = '{0}' and a.codigo_barra <> ''", EscapeSql(codigoBarra));

            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(_item => new entities.CodigoBarra
            {
                Codigo = _item["CODIGO_BARRA"].ToString().TrimEnd(),
                Produto = new entities.Produto
                {
                    Codigo = _item["PRODUTO"].ToString().TrimEnd(),
                    Nome = _item["DESC_PRODUTO"].ToString().TrimEnd()
                },
                CorProduto = new entities.CorProduto
                {
                    Codigo = _item["COR_PRODUTO"].ToString().TrimEnd(),
                    Nome = _item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                },
                Tamanho = new entities.Tamanho
                {
                    Nome = _item["GRADE"].ToString().TrimEnd(),
                    Posicao = _item["TAMANHO"].ToInt32(0)
                },
                Ativo = !_item["INATIVO"].ToBoolean(),
            }).FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Returns the first barcode row of a product with exact code, or null when the product has
        /// no barcode. The order is not fixed.
        /// </summary>
        public entities.CodigoBarra GetProduto(string produto)
        {

            var sql = string.Format(@"select top(1)a.codigo_barra, a.produto, b.desc_produto, a.cor_produto, c.desc_cor_produto, a.grade, a.tamanho, a.inativo
                    from produtos_barra a 
                        join produtos b on a.produto = b.produto
                        join produto_cores c on a.cor_produto = c.cor_produto and c.produto = a.produto
                    where (a.produto = '{0}')", EscapeSql(produto));

            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(_item => new entities.CodigoBarra
            {
                Codigo = _item["CODIGO_BARRA"].ToString().TrimEnd(),
                Produto = new entities.Produto
                {
                    Codigo = _item["PRODUTO"].ToString().TrimEnd(),
                    Nome = _item["DESC_PRODUTO"].ToString().TrimEnd()
                },
                CorProduto = new entities.CorProduto
                {
                    Codigo = _item["COR_PRODUTO"].ToString().TrimEnd(),
                    Nome = _item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                },
                Tamanho = new entities.Tamanho
                {
                    Nome = _item["GRADE"].ToString().TrimEnd(),
                    Posicao = _item["TAMANHO"].ToInt32(0)
                },
                Ativo = !_item["INATIVO"].ToBoolean(),
            }).FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Accepts either a barcode or a product code. When Config.UsaRefFabricante is set, a
        /// second top(1) matched on REFER_FABRICANTE is added through UNION, so up to two distinct
        /// rows can come back. FirstOrDefault then takes whichever the server lists first.
        /// </summary>
        public entities.CodigoBarra GetCodigoBarraConsulta(string codigoBarra)
        {
            var referFabricante = "";
            if (_manager.Config.UsaRefFabricante)
            {
                // Starts with "union" so it can sit directly after the first select in the final
                // text.
                referFabricante += string.Format(@"union
	                select top(1) a.codigo_barra, a.produto, b.desc_produto, a.cor_produto, c.desc_cor_produto, a.grade, a.tamanho, a.inativo
                        from produtos_barra a 
                            join produtos b on a.produto = b.produto
                            join produto_cores c on a.cor_produto = c.cor_produto and c.produto = a.produto
                    where (b.REFER_FABRICANTE = '{0}')", EscapeSql(codigoBarra));
            }

            // {0} appears twice, so the escaped input is matched against both codigo_barra and
            // produto.
            string sql = string.Format(@"select top(1) a.codigo_barra, a.produto, b.desc_produto, a.cor_produto, c.desc_cor_produto, a.grade, a.tamanho, a.inativo
                    from produtos_barra a 
                        join produtos b on a.produto = b.produto
                        join produto_cores c on a.cor_produto = c.cor_produto and c.produto = a.produto
                    where (a.codigo_barra = '{0}' or (a.produto = '{0}' ))
					{1}
            ", EscapeSql(codigoBarra), referFabricante);

            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(_item => new entities.CodigoBarra
            {
                Codigo = _item["CODIGO_BARRA"].ToString().TrimEnd(),
                Produto = new entities.Produto
                {
                    Codigo = _item["PRODUTO"].ToString().TrimEnd(),
                    Nome = _item["DESC_PRODUTO"].ToString().TrimEnd()
                },
                CorProduto = new entities.CorProduto
                {
                    Codigo = _item["COR_PRODUTO"].ToString().TrimEnd(),
                    Nome = _item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                },
                Tamanho = new entities.Tamanho
                {
                    Nome = _item["GRADE"].ToString().TrimEnd(),
                    Posicao = _item["TAMANHO"].ToInt32(0)
                },
                Ativo = !_item["INATIVO"].ToBoolean(),
            }).FirstOrDefault();
            return retorno;
        }

        /// <summary>
        /// Counts units sold per month of the given year, keyed by abbreviated month label. Months
        /// with no rows are absent from the dictionary, not zero. For example, March rows of qtde 2
        /// and 3 give a single entry "Mar" = 5.
        /// </summary>
        public Dictionary<object, object> GetVendasChart(string produto, int year)
        {
            object[] keys = new object[] { "Jan", "Fev", "Mar", "Abr", "Mai", "Jun", "Jul", "Ago", "Set", "Out", "Nov", "Dez" };
            var sql = this.GetQueryVendasChart(produto, year);
            TableControl table = _manager.SqlQuery(sql);
            // Month 1 maps to keys[0], "Jan", and so on through 12 and "Dez".
            var retorno = table.DataTable.Select().ToList()
                .GroupBy(a => a["data"].ToDateTime(DateTime.Now).Month)
                .Select(a => new { mes = a.Key, qtde = a.Sum(s => s["qtde"].ToInt32(0)) })
                .ToDictionary(k => keys[k.mes - 1], v => (object)v.qtde);
            return retorno;
        }

        /// <summary>
        /// Counts the rows of the transit and stock list for the same filters.
        /// </summary>
        public int CountEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            var var_transito = transito == 1 ? 1 : 2;
            var sql = GetQueryAllEstoque(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, 
                                                            revenda, codigoBarra, cor, filial, transito);

            // Counting over a derived table lets the UNION inside be counted as one result.
            var countSql = string.Format(@"
                    select count(0) as [count] from ({0}) as subcount
               ", sql);

            var result = _manager.SqlQueryUniq(countSql);
            return result.ToInt32(0).ToInt32(0);
        }


        /// <summary>
        /// Returns the totals from QueryEstoqueQtdPeca keyed by the Tipo value, 'Estoque' or
        /// 'Transito', with the raw QTD value as each value.
        /// </summary>
        public Dictionary<object, object> CountQtdPecasEstoque(string chaves, string codigo, string nome, string tipo, string grupo, string subgrupo, string colecao, string linha, string grife, string fabricante, bool? revenda, string codigoBarra, string cor, string filial, int transito)
        {
            var sql = QueryEstoqueQtdPeca(chaves, codigo, nome, tipo, grupo, subgrupo, colecao, linha, grife, fabricante, 
                                                            revenda, codigoBarra, cor, filial, transito);

            TableControl table = _manager.SqlQuery(sql);
            // ToDictionary throws on a repeated key. The query returns one row for each of its two
            // distinct Tipo values, so the keys do not clash.
            var retorno = table.DataTable.Select().ToList().Select(item => new { Tipo = item["Tipo"], Qtd = item["QTD"] }).ToDictionary(k => k.Tipo, v => v.Qtd);
            return retorno;
        }

        public List<EtiquetaProduto> GetProdutoImpressaoEtiqueta(string romaneio, bool estoque, string tabelapreco, string nomeproduto, string codigobarra, string quantidade, DateTime? periodoiniciotroca, DateTime? periodofimtroca, string filial, string referencia, string tipoproduto, string variacao)
        {
            var sb = new System.Text.StringBuilder($@"select
                        NomeProduto = p.DESC_PRODUTO,
                        CodigoBarra = pb.CODIGO_BARRA,
                        CodigoProduto = p.PRODUTO,
                        tecido = p.TECIDO,
                        quantidade = 1,
                        desconto = 0,
                        ReferenciaFabricante = p.REFER_FABRICANTE,
                        cor = pc.DESC_COR_PRODUTO,
                        grade = pb.GRADE,
                        preco = coalesce(pp.PRECO1, 0)
                    from PRODUTOS p (nolock)
                        join PRODUTOS_BARRA pb (nolock) on pb.PRODUTO = p.PRODUTO
                        join PRODUTO_CORES pc (nolock) on pc.PRODUTO = pb.PRODUTO and pc.COR_PRODUTO = pb.COR_PRODUTO
                        left join PRODUTOS_PRECOS pp (nolock) on pp.PRODUTO = p.PRODUTO and pp.CODIGO_TAB_PRECO = @CODIGO_TAB_PRECO
                    where 1 = 1");
            // Always added, because the select refers to @CODIGO_TAB_PRECO. An empty tabelapreco
            // falls back to the configured price table's code.
            var parametros = new List<PairColumnValue> { new PairColumnValue("CODIGO_TAB_PRECO", string.IsNullOrEmpty(tabelapreco) ? _manager.Config.TabPreco?.Codigo : tabelapreco) };
            // Keeps barcodes whose product and colour have positive stock at the store. The store
            // is the filial argument or, when that is empty, Config.CodLoja, matched through
            // LOJAS_VAREJO.CODIGO_FILIAL.
            if (estoque)
            {
                sb.Append(@" and exists (select 1 from ESTOQUE_PRODUTOS ep (nolock) join LOJAS_VAREJO lv (nolock) on lv.FILIAL = ep.FILIAL
                        where ep.PRODUTO = pb.PRODUTO and ep.COR_PRODUTO = pb.COR_PRODUTO and ep.ESTOQUE > 0
                            and lv.CODIGO_FILIAL = @CODIGO_FILIAL)");
                parametros.Add(new PairColumnValue("CODIGO_FILIAL", string.IsNullOrEmpty(filial) ? _manager.Config.CodLoja : filial));
            }
            // Keeps barcodes whose product and colour received a positive quantity in the given
            // romaneio.
            if (!string.IsNullOrWhiteSpace(romaneio))
            {
                sb.Append(@" and exists (select 1 from LOJA_ENTRADAS_PRODUTO le (nolock)
                        where le.ROMANEIO_PRODUTO = @ROMANEIO_PRODUTO and le.PRODUTO = pb.PRODUTO and le.COR_PRODUTO = pb.COR_PRODUTO and le.QTDE_ENTRADA > 0)");
                parametros.Add(new PairColumnValue("ROMANEIO_PRODUTO", romaneio));
            }
            if (!string.IsNullOrWhiteSpace(codigobarra))
            {
                sb.Append(" and pb.CODIGO_BARRA = @CODIGO_BARRA");
                parametros.Add(new PairColumnValue("CODIGO_BARRA", codigobarra));
            }
            if (!string.IsNullOrWhiteSpace(referencia))
            {
                sb.Append(" and p.PRODUTO = @PRODUTO");
                parametros.Add(new PairColumnValue("PRODUTO", referencia));
            }
            // The parameter is joined between % signs on the server, so % or _ typed by the user
            // still act as patterns.
            if (!string.IsNullOrWhiteSpace(nomeproduto))
            {
                sb.Append(" and p.DESC_PRODUTO like '%' + @DESC_PRODUTO + '%'");
                parametros.Add(new PairColumnValue("DESC_PRODUTO", nomeproduto));
            }
            if (!string.IsNullOrWhiteSpace(tipoproduto))
            {
                sb.Append(" and p.TIPO_PRODUTO = @TIPO_PRODUTO");
                parametros.Add(new PairColumnValue("TIPO_PRODUTO", tipoproduto));
            }
            // Matches PRODUTO_CORES.COR exactly. GetAllVariacao also reads a COR column, from
            // CORES_BASICAS, for its Codigo.
            if (!string.IsNullOrWhiteSpace(variacao))
            {
                sb.Append(" and pc.COR = @COR");
                parametros.Add(new PairColumnValue("COR", variacao));
            }
            // Both bounds are optional and the subquery is added only when at least one is given.
            // Each date condition and its parameter are added together, so the text never refers
            // to a parameter that was not supplied.
            if (periodoiniciotroca.HasValue || periodofimtroca.HasValue)
            {
                sb.Append($@" and pb.CODIGO_BARRA in (select t.CODIGO_BARRA from LOJA_VENDA_TROCA t (nolock) where 1 = 1
                        {(periodoiniciotroca.HasValue ? "and t.DATA_VENDA >= @DATA_VENDA_DE" : "")}
                        {(periodofimtroca.HasValue ? "and t.DATA_VENDA <= @DATA_VENDA_ATE" : "")})");
                if (periodoiniciotroca.HasValue)
                    parametros.Add(new PairColumnValue("DATA_VENDA_DE", periodoiniciotroca.Value));
                if (periodofimtroca.HasValue)
                    parametros.Add(new PairColumnValue("DATA_VENDA_ATE", periodofimtroca.Value));
            }

            // DataEmissao is the client's current time when each row is mapped, not a stored
            // value.
            return _manager.SqlQuery(sb.ToString(), parametros.ToArray()).DataTable.Select().ToList()
                .Select(i => new EtiquetaProduto
                {
                    CodigoBarra = i["CodigoBarra"]?.ToString()?.TrimEnd(),
                    CodigoProduto = i["CodigoProduto"]?.ToString()?.TrimEnd(),
                    Cor = i["cor"]?.ToString()?.TrimEnd(),
                    Grade = i["grade"]?.ToString()?.TrimEnd(),
                    Desconto = i["desconto"].ToDecimal(),
                    DataEmissao = DateTime.Now,
                    NomeProduto = i["NomeProduto"]?.ToString()?.TrimEnd(),
                    Preco = i["preco"].ToDecimal(),
                    Quantidade = i["quantidade"].ToInt32(),
                    CodigoReferenciaFabricante = i["ReferenciaFabricante"]?.ToString()?.TrimEnd(),
                    TipoTecido = i["tecido"]?.ToString()?.TrimEnd()
                }).ToList();
        }

        /// <summary>
        /// Contains search on the manufacturer reference, capped at 30 rows with no ORDER BY. Only
        /// code, name and type are mapped.
        /// </summary>
        public List<entities.Produto> GetByReferencia(string codigo)
        {
            var sql = "select top 30 produto, desc_produto, tipo_produto,grupo_produto from produtos " +
                " where REFER_FABRICANTE like '%" + EscapeSql(codigo) + "%'";
            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(item => new entities.Produto
            {
                Codigo = item["produto"]?.ToString()?.TrimEnd(),
                Nome = item["desc_produto"]?.ToString()?.TrimEnd(),
                Tipo = item["tipo_produto"]?.ToString()?.TrimEnd(),
            }).ToList();
            return retorno;
        }

        /// <summary>
        /// Exact match on the manufacturer reference with no row limit. It maps the same three
        /// fields as GetByReferencia.
        /// </summary>
        public List<entities.Produto> GetByReferenciaFabricante(string codigo)
        {
            var sql = "select produto, desc_produto, tipo_produto,grupo_produto from produtos " +
                " where REFER_FABRICANTE = '" + EscapeSql(codigo) + "'";
            TableControl table = _manager.SqlQuery(sql);
            var retorno = table.DataTable.Select().ToList().Select(item => new entities.Produto
            {
                Codigo = item["produto"]?.ToString()?.TrimEnd(),
                Nome = item["desc_produto"]?.ToString()?.TrimEnd(),
                Tipo = item["tipo_produto"]?.ToString()?.TrimEnd(),
            }).ToList();
            return retorno;
        }

        /// <summary>
        /// Prefix lookup on the product code through a parameter, returning the first match or
        /// null. ConvertData runs its fiscal lookup for every matching row before FirstOrDefault
        /// picks one, so a prefix matching 500 products costs 501 queries.
        /// </summary>
        public entities.Produto GetByLike(string codigo)
        {
            var sql = string.Format("select * from ({0}) as subitem where produto like @PRODUTO + '%'", Query);
            return ConvertData(_manager.SqlQuery(sql, new PairColumnValue("PRODUTO", codigo))).FirstOrDefault();
        }

        /// <summary>
        /// SKU com identificador próprio só existe no banco nativo; a retaguarda identifica o item por
        /// produto, cor e tamanho.
        /// </summary>
        public Guid GetSku(string produto, string variante, string posicao)
        {
            // Every call throws, before any query is made.
            throw new System.ApplicationException("Utilizado apenas no banco nativo");
        }

        /// <summary>
        /// Lists product types sorted by name. The single column fills Codigo, Nome and Descricao.
        /// </summary>
        public List<TipoProduto> GetAllTipoProduto()
        {
            return _manager.SqlQuery("select TIPO_PRODUTO from PRODUTOS_TIPOS (nolock) order by TIPO_PRODUTO").DataTable.Select().ToList()
                .Select(item => new TipoProduto
                {
                    Codigo = item["TIPO_PRODUTO"]?.ToString()?.TrimEnd(),
                    Nome = item["TIPO_PRODUTO"]?.ToString()?.TrimEnd(),
                    Descricao = item["TIPO_PRODUTO"]?.ToString()?.TrimEnd()
                }).ToList();
        }

        /// <summary>
        /// Lists basic colours sorted by description. COR becomes Codigo, and DESC_COR fills both
        /// Nome and Descricao.
        /// </summary>
        public List<Variacao> GetAllVariacao()
        {
            return _manager.SqlQuery("select COR, DESC_COR from CORES_BASICAS (nolock) order by DESC_COR").DataTable.Select().ToList()
                .Select(item => new Variacao
                {
                    Codigo = item["COR"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_COR"]?.ToString()?.TrimEnd(),
                    Descricao = item["DESC_COR"]?.ToString()?.TrimEnd()
                }).ToList();
        }
    }
}
