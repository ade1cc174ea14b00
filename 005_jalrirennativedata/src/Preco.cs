/*
 * Reads product prices from the database through a Manager and turns the rows into Preco entities.
 * Every price query starts from the base select in GetQuery. Where a filter is needed, that select
 * is wrapped as a derived table named subwhere, so the WHERE clause can use its column aliases
 * codigo and produto. Each fetch method hands the query text to Manager.SqlQuery and passes the
 * returned TableControl to ConvertData, which reads the columns by those same aliases. A separate
 * query lists a product's variant codes for GetCoresComPreco.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    public class Preco : IPreco
    {
        /// <summary>
        /// Set once by the constructor and used by every fetch method to run its SQL.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Chains to the other constructor with a new Manager, so callers can also supply their
        /// own.
        /// </summary>
        public Preco()
            : this(new Manager())
        {
        }

        public Preco(Manager pManager) {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal, e.g. O'Neil
        /// becomes O''Neil. Null stays null, which string.Format writes as empty text, so the
        /// filter becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Builds one Preco per row. The uppercase column names match GetQuery's lowercase aliases
        /// because DataTable falls back to a case-insensitive lookup. Text fields are trimmed of
        /// trailing spaces, so "A1  " becomes "A1".
        /// </summary>
        private List<jalriren.entities.Preco> ConvertData(TableControl source)
        {
            List<jalriren.entities.Preco> result = source.DataTable
                                            .Select()
                                            .ToList()
                                            .ToList()
                                            .Select(item => new jalriren.entities.Preco()
                                            {
                                                Produto = item["PRODUTO"].ToString().TrimEnd()
                                                , TabelaPreco = new entities.TabelaPreco()
                                                {
                                                    Codigo = item["CODIGO"].ToString().TrimEnd()
                                                    , Nome= item["TABELA"].ToString().TrimEnd()
                                                }
                                                , CorProduto = item["corProduto"].ToString().TrimEnd()
                                                , Preco1 = (item["PRECO1"].ToDecimal())
                                                , Preco2 = (item["PRECO2"].ToDecimal())
                                                , Preco3 = (item["PRECO3"].ToDecimal())
                                                , Preco4 = (item["PRECO4"].ToDecimal())
                                                , Ponteiro = item["PONTEIRO_PRECO_TAM"].ToString().TrimEnd()
                                                , LimiteDesconto = item["LIMITE_DESCONTO"].ToDouble()
                                                , PromocaoDesconto = item["PROMOCAO_DESCONTO"].ToDouble()
                                            }
                            )
                            .ToList();
            return result;
        }

        public string GetQuery() {
            // Code and name come from the object rows joined to the product and the price table.
            // The colour is a left join, so a price without a variant still appears, and its null
            // corProduto becomes an empty string in ConvertData. Only prices with price1 above
            // zero are returned.
            string query = @"select 
	                    c1.code as codigo,
	                    c1.name as tabela,
	                    b1.code as produto,
                        d.code as corProduto,
	                    a.price1 as preco1,
	                    a.price2 as preco2,
	                    a.price3 as preco3,
	                    a.price4 as preco4,
	                    a.limitdiscount as limite_desconto,
	                    a.discount as promocao_desconto,
	                    b.PricePositionMap as ponteiro_preco_tam
                    from productprice a
                    join product b on b.id = a.productid
                    join object b1 on b1.id = b.id
                    join pricetable c on c.id = a.pricetableid
                    join object c1 on c1.id = c.id
                    left join productvariant d on d.id = a.productvariantid and d.ProductID = b.ID
                    left join gridofproductitem e on e.id = a.griditemid
                    where a.price1 > 0"
            ;

            return query;
        }

        public string GetQueryCoresValidas(string codigoTabelaPreco, string produto)
        {
            // The {0} placeholder is filled with the escaped product code, and one row comes back
            // for each variant of the matching product.
            string query = @"
                        select B.Code as COR_PRODUTO from Product A
                        inner join [Object] A1 on A.ID = A1.ID
                        inner join ProductVariant B on A.ID = B.ProductID
                        --inner join ProductPrice C on A.ID = C.ProductID and B.ID = C.ProductVariantID
                        --inner join PriceTable D on D.ID = C.PriceTableID
                        --inner join [Object] D1 on D.ID = D1.ID
                        where A1.Code = '{0}'";

            query = string.Format(query, EscapeSql(produto));

            return query;
        }

        public string GetQueryByTabela(string codigoTabelaPreco) {
            string query = GetQuery();
            string subWhere = string.Empty;

            // If the code is empty or whitespace, subWhere stays empty and the plain base query,
            // covering all tables, is returned.
            if (!string.IsNullOrWhiteSpace(codigoTabelaPreco))
                subWhere += string.Format("codigo = '{0}' ", EscapeSql(codigoTabelaPreco));

            // The wrapper is needed because an alias such as codigo cannot be referenced in the
            // WHERE clause of the select that defines it.
            if (!string.IsNullOrWhiteSpace(subWhere))
                query = string.Format("select * from ({0}) subwhere where {1}", query, subWhere);

            return query;
        }

        public string GetQueryByProduto(string produto)
        {
            string query = GetQuery();
            string subWhere = string.Empty;

            if (!string.IsNullOrWhiteSpace(produto))
                subWhere += string.Format("produto = '{0}'", EscapeSql(produto));

            if (!string.IsNullOrWhiteSpace(subWhere))
                query = string.Format("select * from ({0}) subwhere where {1}", query, subWhere);

            return query;
        }

        /// <summary>
        /// Unlike the other builders, it applies both filters with no emptiness check, so a null
        /// argument compares against ''.
        /// </summary>
        public string GetQueryItem(string codigoTabelaPreco, string produto) {
            string subQuery = GetQuery();
            string query = string.Format(
                "select * from ({0}) subwhere where codigo = '{1}' and produto = '{2}'"
                , subQuery
                , EscapeSql(codigoTabelaPreco)
                , EscapeSql(produto)
                );

            return query;
        }

        public jalriren.entities.Preco Get(string codigoTabelaPreco, string produto) {
            string query = GetQueryItem(codigoTabelaPreco, produto);
            var d = _manager.SqlQuery(query);
            // A table and product pair can have one row per colour. FirstOrDefault takes whichever
            // row comes first, or returns null when there are none.
            jalriren.entities.Preco result = ConvertData(d).FirstOrDefault();

            return result;
        }

        public List<jalriren.entities.Preco> GetAll() {
            string query = GetQuery();
            var d = _manager.SqlQuery(query);
            List<jalriren.entities.Preco> result = ConvertData(d);

            return result;
        }

        public List<jalriren.entities.Preco> GetAllByTabela(string codigoTabelaPreco)
        {
            string query = GetQueryByTabela(codigoTabelaPreco);
            var d = _manager.SqlQuery(query);
            List<jalriren.entities.Preco> result = ConvertData(d);

            return result;
        }

        public List<jalriren.entities.Preco> GetAllByProduto(string produto)
        {
            string query = GetQueryByProduto(produto);
            var d = _manager.SqlQuery(query);
            List<jalriren.entities.Preco> result = ConvertData(d);

            return result;
        }

        /// <summary>
        /// Loads every price for the product and filters in memory with exact, case-sensitive
        /// matches against the trimmed values. Passing "" as the colour matches a price that has no
        /// variant.
        /// </summary>
        public entities.Preco Get(string codigoTabelaPreco, string produto, string corProduto) {
            var item = GetAllByProduto(produto).Where(a => a.TabelaPreco.Codigo == codigoTabelaPreco && a.CorProduto == corProduto).FirstOrDefault();
            return item;
        }

        public List<string> GetCoresComPreco(string codigoTabelaPreco, string produto)
        {
            string query = GetQueryCoresValidas(codigoTabelaPreco, produto);
            TableControl d = _manager.SqlQuery(query);
            // Trims each variant code and keeps one entry per returned row, in the order the
            // database returns them.
            List<string> result = d.DataTable.Select().ToList().ToList().Select(x => x["COR_PRODUTO"].ToString().TrimEnd()).ToList();

            return result;
        }
    }
}
