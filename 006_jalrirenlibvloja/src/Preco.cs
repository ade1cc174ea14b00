/*
 * Reads product prices per price table and maps them to entities.Preco. The query builders produce
 * SQL text: GetQuery is the base list of rows with a positive price. The filtered builders wrap it
 * as a subquery named subwhere and add conditions on its codigo and produto columns. The CRUD
 * methods run the text through the shared Manager and convert the rows with ConvertData. The
 * single-item lookups return the first mapped row or null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using jalriren.data;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    /// <summary>
    /// A concrete implementation of a data provider for Preco objects
    /// </summary>
    public class Preco : IPreco
    {
        private Manager _manager;

        public Preco() : this(new Manager()) { }
        public Preco(Manager pManager) { _manager = pManager; }

        /// <summary>
        /// Doubles single quotes for values placed inside '...' literals; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        #region Convert functions

        private List<jalriren.entities.Preco> ConvertData(Data.TableControl source)
        {
            var result = source.DataTable.Select().ToList().ToList().Select(item => new jalriren.entities.Preco()
            {
                Produto = item["PRODUTO"]?.ToString().TrimEnd(),

                TabelaPreco = new entities.TabelaPreco()
                {
                    Codigo = item["CODIGO"]?.ToString().TrimEnd(),
                    Nome = item["TABELA"]?.ToString().TrimEnd()
                },

                Preco1 = item["PRECO1"].ToDecimal(),

                Preco2 = item["PRECO2"].ToDecimal(),

                Preco3 = item["PRECO3"].ToDecimal(),

                Preco4 = item["PRECO4"].ToDecimal(),

                Ponteiro = item["PONTEIRO_PRECO_TAM"]?.ToString().TrimEnd(),

                LimiteDesconto = item["LIMITE_DESCONTO"].ToDouble(0),

                PromocaoDesconto = item["PROMOCAO_DESCONTO"].ToDouble(0)
            }).ToList();
            return result;
        }

        #endregion

        #region Query
        /// <summary>
        /// Retorna a query que traz os preços de todos produtos nas tabelas ativas
        /// </summary>
        public string GetQuery()
        {
            // Rows whose four prices sum to zero are excluded, with nulls counted as 0. For
            // example, PRECO1 null and the others 0 gives 0, so the row is dropped. CODIGO and
            // TABELA are aliased so outer filters can use codigo.
            var query = @"SELECT
	                CODIGO = PP.CODIGO_TAB_PRECO,
	                TABELA = TABELA,
	                P.PRODUTO,
	                PRECO1,
	                PRECO2, 
	                PRECO3,
	                PRECO4,
	                LIMITE_DESCONTO, 
	                PROMOCAO_DESCONTO,
	                P.PONTEIRO_PRECO_TAM
	                FROM PRODUTOS_PRECOS PP
		                JOIN TABELAS_PRECO TP ON TP.CODIGO_TAB_PRECO = PP.CODIGO_TAB_PRECO
		                JOIN PRODUTOS P ON PP.PRODUTO = P.PRODUTO
	                WHERE COALESCE(PRECO1, 0) + COALESCE(PRECO2, 0) + COALESCE(PRECO3, 0) + COALESCE(PRECO4, 0) > 0";

            return query;
        }
        /// <summary>
        /// Retorna a query que traz os preços de todos produtos com
        /// variação de cor nas tabelas ativas
        /// </summary>
        public string GetQueryProdutoCor()
        {
            // Each price and the promotion discount take the value from PPC first, then PP, then
            // 0. The same fallback sum must be positive for the row to appear. COR_PRODUTO is also
            // returned, which the color lookup filters on.
            var query = @"SELECT 
	                CODIGO = COALESCE(PPC.CODIGO_TAB_PRECO, PP.CODIGO_TAB_PRECO),
	                TABELA = TABELA,
	                P.PRODUTO,
                    PC.COR_PRODUTO,
	                COALESCE(PPC.PRECO1, PP.PRECO1, 0) AS PRECO1,
	                COALESCE(PPC.PRECO2, PP.PRECO2, 0) AS PRECO2,
	                COALESCE(PPC.PRECO3, PP.PRECO3, 0) AS PRECO3,
	                COALESCE(PPC.PRECO4, PP.PRECO4, 0) AS PRECO4,
	                LIMITE_DESCONTO, 
	                COALESCE(PPC.PROMOCAO_DESCONTO, PP.PROMOCAO_DESCONTO, 0) AS PROMOCAO_DESCONTO,
	                P.PONTEIRO_PRECO_TAM
                FROM PRODUTOS P
                JOIN PRODUTO_CORES PC ON P.PRODUTO = PC.PRODUTO
                JOIN PRODUTOS_PRECO_COR PP ON P.PRODUTO = PP.PRODUTO and pc.COR_PRODUTO = pp.COR_PRODUTO
				join produtos_precos ppre on ppre.produto = p.produto
                JOIN TABELAS_PRECO TP ON TP.CODIGO_TAB_PRECO = PP.CODIGO_TAB_PRECO
                LEFT JOIN PRODUTOS_PRECO_COR PPC ON P.PRODUTO = PPC.PRODUTO AND PC.COR_PRODUTO = PPC.COR_PRODUTO AND TP.CODIGO_TAB_PRECO = PPC.CODIGO_TAB_PRECO
                WHERE COALESCE(PPC.PRECO1, PP.PRECO1, 0) + COALESCE(PPC.PRECO2, PP.PRECO2, 0) + COALESCE(PPC.PRECO3, PP.PRECO3, 0) + COALESCE(PPC.PRECO4, PP.PRECO4, 0) > 0";

            return query;
        }

        /// <summary>
        /// Retorna a query que traz as cores onde existe preço
        /// </summary>
        public string GetQueryCoresValidas(string codigoTabelaPreco, string produto)
        {
            // Lists COR_PRODUTO rows for the product. The product is filled in as format argument
            // {1}.
            var query = @"
                SELECT COR_PRODUTO FROM PRODUTO_CORES 
                WHERE PRODUTO = '{1}'";

            // The table code is passed as argument {0}, and the product as {1}.
            query = string.Format(query, EscapeSql(codigoTabelaPreco), EscapeSql(produto));

            return query;
        }

        public string GetQueryByTabela(string codigoTabelaPreco)
        {
            var query = GetQuery();

            var where = string.Empty;

            // A blank or null table code adds no condition.
            if (!string.IsNullOrWhiteSpace(codigoTabelaPreco))       where += string.Format("and codigo = '{0}' ", EscapeSql(codigoTabelaPreco));

            // The query is wrapped only when a condition exists, so a blank argument returns the
            // unfiltered base query.
            if(!string.IsNullOrWhiteSpace(where))
                query = string.Format("select * from ({0}) subwhere where 1=1 {1}", query, where);

            return query;
        }

        public string GetQueryByProduto(string produto)
        {
            var query = GetQuery();

            var where = string.Empty;

            // A blank or null product adds no condition, and the base query is returned unchanged.
            if (!string.IsNullOrWhiteSpace(produto))                 where += string.Format("and produto = '{0}' ", EscapeSql(produto));

            if (!string.IsNullOrWhiteSpace(where))
                query = string.Format("select * from ({0}) subwhere where 1=1 {1}", query, where);

            return query;
        }

        public string GetQueryItem(string codigoTabelaPreco, string produto)
        {
            var query = GetQuery();

            // Both conditions are always added, so a blank argument matches the literal ''.
            var where = string.Format("select * from ({0}) subwhere where codigo = '{1}' and produto = '{2}'", query, EscapeSql(codigoTabelaPreco), EscapeSql(produto));

            return where;
        }
        #endregion

        #region CRUD

        /// <summary>
        /// Retorna o preço do produto na tabela informada
        /// </summary>
        public jalriren.entities.Preco Get(string codigoTabelaPreco, string produto)
        {
            // Returns the first matching row, or null when the product has no positive price in
            // that table.
            var query = string.Format("{0}", GetQueryItem(codigoTabelaPreco, produto));
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return result;
        }
        /// <summary>
        /// Retorna o preço do produto na tabela informada onde o produto é parametrizado por cor
        /// </summary>
        public jalriren.entities.Preco Get(string codigoTabelaPreco, string produto, string corProduto)
        {
            var sql = GetQueryProdutoCor();
            // Filters the color query on table, product and color. The result is the first row, or
            // null.
            var query = string.Format("select * from ({0}) subwhere where codigo = '{1}' and produto = '{2}' and cor_produto = '{3}'", 
                sql, EscapeSql(codigoTabelaPreco), EscapeSql(produto), EscapeSql(corProduto));

            var collection = _manager.SqlQuery(query);
            var result = ConvertData(collection).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Retorna todos os preços dos produtos a partir das tabelas
        /// </summary>
        public List<jalriren.entities.Preco> GetAll()
        {
            var query = GetQuery();
            // Returns every positive price row across all tables joined through TABELAS_PRECO.
            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }

        public List<jalriren.entities.Preco> GetAllByTabela(string codigoTabelaPreco)
        {
            var query = GetQueryByTabela(codigoTabelaPreco);
            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }

        public List<jalriren.entities.Preco> GetAllByProduto(string produto)
        {
            var query = GetQueryByProduto(produto);
            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }

        public List<string> GetCoresComPreco(string codigoTabelaPreco, string produto)
        {
            var query = GetQueryCoresValidas(codigoTabelaPreco, produto);
            var tableControl = _manager.SqlQuery(query);

            // Returns each color code with trailing spaces trimmed. A null COR_PRODUTO would throw
            // on ToString.
            var result = tableControl.DataTable.Select().ToList().ToList().Select(x => x["COR_PRODUTO"].ToString().TrimEnd()).ToList();

            return result;
        }
        #endregion
    }
}
