/*
 * Reads purchase orders and their item lines for one store from SQL and maps the rows to entity
 * objects, and posts deliveries against an item line. Every read starts from one of two base
 * SELECTs, Query for order headers and QueryItem for item lines. Each base SELECT is limited to
 * the branch in the manager's Config.CodLoja and wrapped in an outer "select * from (...)" that
 * adds filters, counting or sorting. ConvertData and ConvertDataItem turn the returned rows into
 * Compra and ItemCompra objects. Calculate writes back one item line and then recomputes that
 * order's header totals from all of its lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.entities;

namespace jalriren.libvloja
{
    /// <summary>
    /// Every query and update goes through the single Manager held in _manager, so all reads and
    /// writes share its connection settings and its store code.
    /// </summary>
    public class Compra : ICompra
    {
        /// <summary>
        /// Set once in a constructor. Query, QueryItem and every data method read it, both for SQL
        /// execution and for Config.CodLoja.
        /// </summary>
        private readonly Manager _manager = null;

        /// <summary>
        /// Builds its own Manager. Use the other constructor to share or substitute one.
        /// </summary>
        public Compra()
            : this(new Manager())
        {

        }

        /// <summary>
        /// The instance stores pManager as given. A null argument is accepted here and only fails
        /// later, when a query property or data method touches _manager.
        /// </summary>
        public Compra(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien. A null input stays null because of the ?. operator.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Whitelist of column names accepted in a sort expression. These are the columns that
        /// Query returns and ConvertData reads.
        /// </summary>
        private static readonly string[] ColunasOrdenacao =
        {
            "PEDIDO", "CODIGO_FILIAL_ENTREGA", "FILIAL", "FORNECEDOR", "COD_CLIFOR", "CGC_CPF",
            "EMISSAO", "QTDE_ORIGINAL", "QTDE_ENTREGAR", "QTDE_ENTREGUE",
            "VALOR_ORIGINAL", "VALOR_ENTREGAR", "VALOR_ENTREGUE"
        };

        /// <summary>
        /// Returns the input unchanged when every comma-separated part is a whitelisted column,
        /// optionally followed by asc or desc, compared case-insensitively. Otherwise it throws
        /// ArgumentException. For example, "emissao desc, PEDIDO" passes, while "emissao desc
        /// nulls" (three tokens) and "valor_total" (not listed) both throw.
        /// </summary>
        private static string ValidateSortExpression(string sortExpression)
        {
            // A trailing comma produces an empty part with zero tokens, which fails the length
            // check, so "pedido," is rejected.
            foreach (var parte in sortExpression.Split(','))
            {
                // Any run of spaces, tabs or line breaks separates tokens, so "pedido   \t desc"
                // splits into exactly two tokens.
                var tokens = parte.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Only one or two tokens are allowed. The first must be in ColunasOrdenacao and
                // the optional second must be asc or desc.
                var valido = tokens.Length >= 1 && tokens.Length <= 2
                    && ColunasOrdenacao.Contains(tokens[0], StringComparer.OrdinalIgnoreCase)
                    && (tokens.Length == 1
                        || tokens[1].Equals("asc", StringComparison.OrdinalIgnoreCase)
                        || tokens[1].Equals("desc", StringComparison.OrdinalIgnoreCase));

                // The whole expression is rejected as soon as one part fails. No part is dropped
                // or repaired.
                if (!valido)
                    throw new ArgumentException("Ordenação inválida.", nameof(sortExpression));
            }

            // The original string is returned, including its whitespace and casing, so the caller
            // passes on exactly what was checked.
            return sortExpression;
        }

        /// <summary>
        /// Maps each row of a header result (Query's columns) to a Compra with nested Terceiro and
        /// Filial. An empty table yields an empty list.
        /// </summary>
        private List<entities.Compra> ConvertData(data.Data.TableControl source)
        {
            // DataTable.Select() with no filter returns every row in table order. Text columns are
            // trimmed of trailing padding, and the supplier name is also trimmed at the start.
            // Numeric and date columns go through the ToDateTime, ToInt32 and ToDecimal
            // extensions.
            var list = source.DataTable.Select().ToList().Select(item =>
                    new entities.Compra
                    {
                        Numero = item["PEDIDO"]?.ToString()?.TrimEnd(),
                        Terceiro = new entities.Terceiro
                        {
                            Nome = item["FORNECEDOR"]?.ToString()?.Trim(),
                            CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                            Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd()
                        },
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                            Codigo = item["CODIGO_FILIAL_ENTREGA"]?.ToString()?.TrimEnd()
                        },
                        Emissao = item["EMISSAO"].ToDateTime(),
                        Quantidade = item["QTDE_ORIGINAL"].ToInt32(),
                        QuantidadeEntregar = item["QTDE_ENTREGAR"].ToInt32(),
                        QuantidadeEntregue = item["QTDE_ENTREGUE"].ToInt32(),
                        Valor = item["VALOR_ORIGINAL"].ToDecimal(),
                        ValorEntregar = item["VALOR_ENTREGAR"].ToDecimal(),
                        ValorEntregue = item["VALOR_ENTREGUE"].ToDecimal()
                    }).ToList();
            return list;
        }

        /// <summary>
        /// Maps each row of QueryItem's result to an ItemCompra. Each item carries a minimal Compra
        /// header (number, supplier, branch, issue date, no totals) and a per-size breakdown built
        /// from the 48 numbered size columns.
        /// </summary>
        private List<entities.ItemCompra> ConvertDataItem(data.Data.TableControl source)
        {
            var lista = new List<ItemCompra>();

            // One ItemCompra is produced per row, so an order with N lines yields N items, each
            // with its own Compra instance.
            foreach (var item in source.DataTable.Select().ToList())
            {
                // Costs, quantities and values come from the line columns selected by QueryItem,
                // not from the order header.
                var itemCompra = new entities.ItemCompra
                {
                    Compra = new entities.Compra
                    {
                        Numero = item["PEDIDO"]?.ToString()?.TrimEnd(),
                        Terceiro = new entities.Terceiro
                        {
                            Nome = item["FORNECEDOR"]?.ToString()?.TrimEnd(),
                            Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd(),
                            CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd()
                        },
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                            Codigo = item["CODIGO_FILIAL_ENTREGA"]?.ToString()?.TrimEnd()
                        },
                        Emissao = item["EMISSAO"].ToDateTime()
                    },
                    Item = item["ITEM_PEDIDO"].ToInt32(),
                    Produto = new entities.Produto
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd()
                    },
                    CorProduto = new entities.CorProduto
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                    },
                    Entrega = item["ENTREGA"].ToDateTimeNullable(),
                    Custo1 = item["CUSTO1"].ToDecimal(),
                    Custo2 = item["CUSTO2"].ToDecimal(),
                    Custo3 = item["CUSTO3"].ToDecimal(),
                    Custo4 = item["CUSTO4"].ToDecimal(),
                    Quantidade = item["QTDE_ORIGINAL"].ToInt32(),
                    QuantidadeEntregar = item["QTDE_ENTREGAR"].ToInt32(),
                    QuantidadeEntregue = item["QTDE_ENTREGUE"].ToInt32(),
                    Valor = item["VALOR_ORIGINAL"].ToDecimal(),
                    ValorEntregar = item["VALOR_ENTREGAR"].ToDecimal(),
                    ValorEntregue = item["VALOR_ENTREGUE"].ToDecimal(),
                    Tamanhos = new List<entities.TamanhoCompra>()
                };

                // Positions 1 to 48 match the TAMANHO_n, COn and CEn column sets in QueryItem and
                // the CE1 to CE48 placeholders in Calculate.
                for (var i = 1; i <= 48; i++)
                {
                    // TAMANHO_n holds the size name for that position in the product's grade,
                    // joined from PRODUTOS_TAMANHOS.
                    var nome = item["TAMANHO_" + i]?.ToString();

                    // Positions with a blank name, or a name containing a period, get no
                    // TamanhoCompra entry, so Tamanhos can have fewer than 48 entries and gaps in
                    // Posicao.
                    if (string.IsNullOrWhiteSpace(nome) || nome.Contains('.'))
                        continue;

                    // Posicao keeps the column index i, which Calculate later uses to pick the
                    // matching CE column. The delivered quantity is derived as ordered minus still
                    // to deliver. For example, CO3 = 10 and CE3 = 4 give Quantidade 10,
                    // QuantidadeEntregar 4 and QuantidadeEntregue 6.
                    itemCompra.Tamanhos.Add(new TamanhoCompra
                    {
                        Tamanho = new entities.Tamanho()
                        {
                            Nome = nome,
                            Posicao = i
                        },
                        Quantidade = item["CO" + i].ToInt32(),
                        QuantidadeEntregar = item["CE" + i].ToInt32(),
                        QuantidadeEntregue = item["CO" + i].ToInt32() - item["CE" + i].ToInt32()
                    });
                }

                // The item is added after its sizes are filled, so each result has its complete
                // Tamanhos list.
                lista.Add(itemCompra);
            }
            return lista;
        }

        /// <summary>
        /// Base header SELECT for the configured store, with the column names that ConvertData and
        /// ColunasOrdenacao use.
        /// </summary>
        public string Query
        {
            get
            {
                // The inner join to LOJAS_VAREJO drops orders whose delivery branch has no row
                // there. The left join to CADASTRO_CLI_FOR keeps orders without a supplier record,
                // leaving FORNECEDOR and CGC_CPF null, which is why GetQuery wraps those columns
                // in coalesce.
                return string.Format(@"SELECT 
					    LC.PEDIDO, 
						LC.CODIGO_FILIAL_ENTREGA, LV.FILIAL,
						FORNECEDOR = C.NOME_CLIFOR, LC.COD_CLIFOR, C.CGC_CPF,
						LC.EMISSAO, LC.QTDE_ORIGINAL, LC.QTDE_ENTREGAR, LC.QTDE_ENTREGUE,
						LC.VALOR_ORIGINAL, LC.VALOR_ENTREGAR, LC.VALOR_ENTREGUE
				        FROM LOJA_COMPRA LC
				            JOIN LOJAS_VAREJO LV ON LV.CODIGO_FILIAL = LC.CODIGO_FILIAL_ENTREGA
                            LEFT JOIN CADASTRO_CLI_FOR C ON LC.COD_CLIFOR = C.COD_CLIFOR
				        WHERE LC.CODIGO_FILIAL_ENTREGA = '{0}'", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Builds the filtered header SELECT shared by the filtered GetAll overloads and Count, so
        /// a count and its page always use the same conditions. Every argument is optional: null or
        /// blank arguments add no condition, and with none set the plain Query is returned.
        /// </summary>
        public string GetQuery(string chaves, string numero, string filial, string terceiro, System.DateTime? emissaoDe,
            System.DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            // Conditions are appended to queryWhere, each beginning with " and ".
            string querySelect = Query;
            string queryWhere = string.Empty;

            // Free-text search over the concatenation of order number, supplier name, supplier
            // code, branch name and branch code, matched with LIKE against the ToSqlSearchKey form
            // of the text.
            if (!string.IsNullOrWhiteSpace(chaves))
                queryWhere += string.Format(@" and pedido + coalesce(fornecedor, '') + coalesce(cod_clifor, '') + coalesce(filial, '') + coalesce(codigo_filial_entrega, '') like '{0}'",
                   chaves.ToSqlSearchKey());

            // Prefix match on the order number. For example, numero "12" matches 12, 120 and 1234.
            if (!string.IsNullOrWhiteSpace(numero))
                queryWhere += string.Format(" and pedido like '{0}%'", Escape(numero));

            // Matches the branch name concatenated with the branch code.
            if (!string.IsNullOrWhiteSpace(filial))
                queryWhere += string.Format(@" and coalesce(filial, '') + coalesce(codigo_filial_entrega, '') like '{0}'", filial.ToSqlSearchKey());

            // Matches the supplier name concatenated with the supplier code, with a trailing %
            // added after the search key.
            if (!string.IsNullOrWhiteSpace(terceiro))
                queryWhere += string.Format(@" and coalesce(fornecedor, '') + coalesce(cod_clifor, '') like '{0}%'", terceiro.ToSqlSearchKey());

            // Both date bounds are inclusive and use the ToSqlString text form of the DateTime.
            if (emissaoDe != null)
                queryWhere += string.Format(@" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte != null)
                queryWhere += string.Format(@" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            // Value bounds are inclusive and are written through string.Format's default decimal
            // formatting inside quotes.
            if (valorTotalDe != null)
                queryWhere += string.Format(@" and valor_total >= '{0}'", valorTotalDe);

            if (valorTotalAte != null)
                queryWhere += string.Format(@" and valor_total <= '{0}'", valorTotalAte);

            // Substring(5) removes the first " and " (five characters), so " and pedido like
            // '12%'" becomes "pedido like '12%'" after WHERE. The base query is wrapped as a
            // derived table so its column aliases, such as fornecedor, can be filtered.
            if (!string.IsNullOrWhiteSpace(queryWhere))
                querySelect = string.Format("select * from ({0}) as sw where {1}", querySelect, queryWhere.Substring(5));

            return querySelect;
        }

        public string QueryItem
        {
            get
            {
                return string.Format(@"SELECT 
	                    LEP.PEDIDO, LEP.ITEM_PEDIDO, PED.CODIGO_FILIAL_ENTREGA, LV.FILIAL, 
					    PED.EMISSAO, PED.COD_CLIFOR, FORNECEDOR = CAD.NOME_CLIFOR, CAD.CGC_CPF,
					    LEP.PRODUTO, P.DESC_PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, LEP.QTDE_ORIGINAL, LEP.QTDE_ENTREGAR, LEP.QTDE_ENTREGUE, 
	                    CUSTO1, CUSTO2, CUSTO3, CUSTO4, LEP.VALOR_ORIGINAL, LEP.VALOR_ENTREGAR, LEP.VALOR_ENTREGUE,
	                    CO1, CO2, CO3, CO4, CO5, CO6, CO7, CO8, CO9, CO10, CO11, CO12, 
	                    CO13, CO14, CO15, CO16, CO17, CO18, CO19, CO20, CO21, CO22, CO23, CO24, 
	                    CO25, CO26, CO27, CO28, CO29, CO30, CO31, CO32, CO33, CO34, CO35, CO36, 
	                    CO37, CO38, CO39, CO40, CO41, CO42, CO43, CO44, CO45, CO46, CO47, CO48, 
	                    CE1, CE2, CE3, CE4, CE5, CE6, CE7, CE8, CE9, CE10, CE11, CE12, 
	                    CE13, CE14, CE15, CE16, CE17, CE18, CE19, CE20, CE21, CE22, CE23, CE24, 
	                    CE25, CE26, CE27, CE28, CE29, CE30, CE31, CE32, CE33, CE34, CE35, CE36, 
	                    CE37, CE38, CE39, CE40, CE41, CE42, CE43, CE44, CE45, CE46, CE47, CE48, 
	                    ENTREGA,
	                    PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                    PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                    PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                    PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                    PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48 
	                    FROM LOJA_COMPRA_PRODUTO LEP
						    JOIN LOJA_COMPRA PED ON LEP.PEDIDO = PED.PEDIDO
		                    JOIN LOJAS_VAREJO LV ON LV.CODIGO_FILIAL = PED.CODIGO_FILIAL_ENTREGA
		                    JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
		                    JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                            JOIN PRODUTO_CORES PC ON PC.PRODUTO = LEP.PRODUTO AND PC.COR_PRODUTO = LEP.COR_PRODUTO
						    LEFT JOIN CADASTRO_CLI_FOR CAD ON PED.COD_CLIFOR = CAD.COD_CLIFOR
	                    WHERE PED.CODIGO_FILIAL_ENTREGA = '{0}'",
                  _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Returns the header for one order number within the configured store, or null when no row
        /// matches.
        /// </summary>
        public entities.Compra Get(string pedido)
        {
            // The number is escaped and compared for equality, not with LIKE.
            var query = string.Format("select * from ({0}) as sw where PEDIDO = '{1}'", Query, Escape(pedido));

            // If several rows were returned, only the first mapped one is kept.
            var lista = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return lista;
        }

        /// <summary>
        /// All headers for the store, newest issue date first.
        /// </summary>
        public List<entities.Compra> GetAll()
        {
            // The derived table is needed so ORDER BY can apply to the aliased outer result.
            var query = string.Format("select * from ({0}) as sub order by EMISSAO desc", Query);

            return ConvertData(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Unpaged filtered list. Row order is whatever the database returns, since no ORDER BY is
        /// added.
        /// </summary>
        public List<entities.Compra> GetAll(string chaves, string numero, string filial, string terceiro, System.DateTime? emissaoDe,
            System.DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var select = GetQuery(chaves, numero, filial, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            var lista = ConvertData(_manager.SqlQuery(select));

            return lista;
        }

        /// <summary>
        /// Paged filtered list. Sorting, skip and take are handed to the manager's SqlQuery
        /// overload together with the filtered SELECT.
        /// </summary>
        public List<entities.Compra> GetAll(string chaves, string numero, string filial, string terceiro, System.DateTime? emissaoDe,
            System.DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var select = GetQuery(chaves, numero, filial, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            // The sort text is first passed through ToDefault with "emissao desc" and then checked
            // by ValidateSortExpression. An unlisted column or direction throws ArgumentException
            // before any SQL runs.
            var lista = ConvertData(_manager.SqlQuery(select, ValidateSortExpression(sortExpression.ToDefault("emissao desc")), skip, take));

            return lista;
        }

        /// <summary>
        /// Counts the rows the filtered GetAll overloads would return for the same arguments. The
        /// branch argument here is filialOrigem, but it feeds the same branch filter.
        /// </summary>
        public int Count(string chaves, string numero, string filialOrigem, string terceiro, System.DateTime? emissaoDe,
            System.DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            // Wraps the complete GetQuery result in count(0), so an empty filter counts every
            // header of the store.
            string query = string.Format("select count(0) from ({0}) as sc",
                GetQuery(chaves, numero, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte));

            var count = _manager.SqlQueryUniq(query).ToInt32();

            return count;
        }

        /// <summary>
        /// Records a delivery on one item line and refreshes the order header totals.
        /// item.QuantidadeEntregar and each size's QuantidadeEntregar are the amounts being
        /// delivered now: they move from the to-deliver columns to the delivered ones.
        /// item.Tamanhos, Compra, Produto and CorProduto must be non-null, since they are
        /// dereferenced while building the SQL.
        /// </summary>
        public void Calculate(ItemCompra item)
        {
            // Placeholders: {0} is the quantity, {1} the value, {2} to {49} the per-size
            // quantities for CE1 to CE48, and {50} to {53} the order, line, product and color
            // keys. The line is updated first, then the four sums over all of the order's lines
            // are written to LOJA_COMPRA, so the header reflects this delivery. The value is
            // QuantidadeEntregar times Custo1, with any comma turned into a period so a
            // comma-decimal culture still sends SQL a period. For example, 3 × 12.5 = 37.5. A size
            // position absent from Tamanhos contributes 0 and leaves its CE column unchanged.
            var sql = string.Format(@"UPDATE LOJA_COMPRA_PRODUTO set 
                            QTDE_ENTREGUE = QTDE_ENTREGUE + '{0}', 
	                        QTDE_ENTREGAR =  QTDE_ENTREGAR - '{0}' ,
	                        VALOR_ENTREGAR =   VALOR_ENTREGAR - '{1}' ,
	                        VALOR_ENTREGUE = VALOR_ENTREGUE + '{1}',
                            CE1 =  CE1 - '{2}' ,
                            CE2 =  CE2 - '{3}' ,
                            CE3 =  CE3 - '{4}' ,
                            CE4 =  CE4 - '{5}' ,
                            CE5 =  CE5 - '{6}' ,
                            CE6 =  CE6 - '{7}' ,
                            CE7 =  CE7 - '{8}' ,
                            CE8 =  CE8 - '{9}' ,
                            CE9 =  CE9 - '{10}',
                            CE10 = CE10 - '{11}' ,
                            CE11 = CE11 - '{12}' ,
                            CE12 = CE12 - '{13}' ,
                            CE13 = CE13 - '{14}' ,
                            CE14 = CE14 - '{15}' ,
                            CE15 = CE15 - '{16}' ,
                            CE16 = CE16 - '{17}' ,
                            CE17 = CE17 - '{18}' ,
                            CE18 = CE18 - '{19}' ,
                            CE19 = CE19 - '{20}' ,
                            CE20 = CE20 - '{21}' ,
                            CE21 = CE21 - '{22}' ,
                            CE22 = CE22 - '{23}' ,
                            CE23 = CE23 - '{24}' ,
                            CE24 = CE24 - '{25}' ,
                            CE25 = CE25 - '{26}' ,
                            CE26 = CE26 - '{27}' ,
                            CE27 = CE27 - '{28}' ,
                            CE28 = CE28 - '{29}' ,
                            CE29 = CE29 - '{30}' ,
                            CE30 = CE30 - '{31}' ,
                            CE31 = CE31 - '{32}' ,
                            CE32 = CE32 - '{33}' ,
                            CE33 = CE33 - '{34}' ,
                            CE34 = CE34 - '{35}' ,
                            CE35 = CE35 - '{36}' ,
                            CE36 = CE36 - '{37}' ,
                            CE37 = CE37 - '{38}' ,
                            CE38 = CE38 - '{39}' ,
                            CE39 = CE39 - '{40}' ,
                            CE40 = CE40 - '{41}' ,
                            CE41 = CE41 - '{42}' ,
                            CE42 = CE42 - '{43}' ,
                            CE43 = CE43 - '{44}' ,
                            CE44 = CE44 - '{45}' ,
                            CE45 = CE45 - '{46}' ,
                            CE46 = CE46 - '{47}' ,
                            CE47 = CE47 - '{48}' ,
                            CE48 = CE48 - '{49}' 
                            where PEDIDO = '{50}' and ITEM_PEDIDO = '{51}' and PRODUTO = '{52}' and COR_PRODUTO = '{53}' 
                            declare @qtdeEntregar int, @qtdeentregue int, @valorentregar decimal, @valorentregue decimal
	
	                        select 
		                        @qtdeEntregar = SUM (QTDE_ENTREGAR), 
		                        @qtdeentregue = SUM (QTDE_ENTREGUE),
		                        @valorentregar = SUM(VALOR_ENTREGAR),
		                        @valorentregue = SUM(VALOR_ENTREGUE)
			                        from LOJA_COMPRA_PRODUTO where PEDIDO = '{50}' 
	 
	                        update LOJA_COMPRA set 
		                        QTDE_ENTREGAR = @qtdeEntregar,
		                        QTDE_ENTREGUE = @qtdeentregue,
		                        VALOR_ENTREGAR = @valorentregar,
		                        VALOR_ENTREGUE = @valorentregue
		                        where PEDIDO = '{50}'", item.QuantidadeEntregar, (item.QuantidadeEntregar * item.Custo1).ToString().Replace(',', '.'),
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 1)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 1).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 2)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 2).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 3)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 3).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 4)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 4).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 5)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 5).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 6)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 6).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 7)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 7).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 8)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 8).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 9)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 9).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 10)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 10).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 11)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 11).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 12)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 12).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 13)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 13).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 14)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 14).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 15)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 15).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 16)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 16).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 17)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 17).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 18)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 18).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 19)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 19).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 20)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 20).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 21)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 21).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 22)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 22).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 23)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 23).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 24)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 24).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 25)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 25).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 26)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 26).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 27)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 27).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 28)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 28).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 29)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 29).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 30)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 30).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 31)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 31).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 32)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 32).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 33)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 33).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 34)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 34).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 35)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 35).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 36)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 36).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 37)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 37).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 38)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 38).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 39)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 39).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 40)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 40).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 41)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 41).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 42)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 42).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 43)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 43).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 44)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 44).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 45)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 45).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 46)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 46).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 47)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 47).QuantidadeEntregar
                            : 0,
                        item.Tamanhos.Any(a => a.Tamanho.Posicao == 48)
                            ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == 48).QuantidadeEntregar
                            : 0, Escape(item.Compra.Numero), item.Item, Escape(item.Produto.Codigo), Escape(item.CorProduto.Codigo));

            // The whole text, both UPDATE statements plus the declarations and the SELECT, is sent
            // in one call to the manager.
            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Returns all item lines of one order in the configured store, matched by exact order
        /// number, each with its size breakdown.
        /// </summary>
        public List<ItemCompra> GetItens(string numero)
        {
            var query = string.Format("select * from ({0}) as sw where PEDIDO = '{1}'", QueryItem, Escape(numero));
            var lista = ConvertDataItem(_manager.SqlQuery(query));

            return lista;
        }

        /// <summary>
        /// Lists item lines that still have quantity to deliver, optionally narrowed to one
        /// supplier code and to order numbers starting with numero.
        /// </summary>
        public List<entities.ItemCompra> GetAllPendente(string codigoTerceiro, string numero)
        {
            string querySelect = QueryItem;
            // Starting with the pending condition means the WHERE clause is never empty, so no
            // leading " and " has to be stripped as in GetQuery. QTDE_ENTREGAR here is the
            // line-level column selected by QueryItem.
            string queryWhere = " QTDE_ENTREGAR > 0";

            if (!string.IsNullOrWhiteSpace(codigoTerceiro))
                queryWhere += string.Format(" and COD_CLIFOR = '{0}'", Escape(codigoTerceiro));

            if (!string.IsNullOrWhiteSpace(numero))
                queryWhere += string.Format(" and PEDIDO like '{0}%'", Escape(numero));

            // The derived table lets the outer WHERE use QueryItem's output column names directly.
            querySelect = string.Format("select * from ({0}) as sw where {1}", querySelect, queryWhere);

            return ConvertDataItem(_manager.SqlQuery(querySelect));
        }

        /// <summary>
        /// Returns each supplier that has at least one line still to deliver in this store, ordered
        /// by supplier name.
        /// </summary>
        public List<entities.Terceiro> GetAllFornecedorPendente()
        {
            // DISTINCT on code, name and tax ID collapses the many pending lines of a supplier
            // into one row. Because of the left join, suppliers without a registry row appear with
            // null name and tax ID.
            string query = string.Format(@"select distinct COD_CLIFOR, FORNECEDOR, CGC_CPF from ({0}) as sd where QTDE_ENTREGAR > 0 ORDER BY FORNECEDOR",
                QueryItem);

            var source = _manager.SqlQuery(query);

            // Rows are mapped in the order returned by the ORDER BY, with text trimmed of trailing
            // padding.
            var arrFornecedores = source.DataTable.Select().ToList().Select(item =>
                    new entities.Terceiro
                    {
                        Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd(),
                        Nome = item["FORNECEDOR"]?.ToString()?.TrimEnd(),
                        CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd()
                    }).ToList();
            return arrFornecedores;
        }
    }
}
