/*
 * Builds SQL Server query text for product stock by store, color and size, runs it through a
 * Manager, and maps the result rows to EstoqueProduto objects that hold one EstoqueTamanho per
 * named size position. Store codes, product codes and colors are written into quoted string
 * literals after EscapeSql doubles their single quotes. Most builders take the store code from the
 * Manager's Config.CodLoja, while the ByFilial and transit variants take a store as an argument.
 * The "available" variants add physical stock rows to negated quantities of open, uncancelled
 * type-3 order lines that have no sale record, so pending orders lower the reported stock. The
 * methods that return lists pair one query builder with ConvertData, and the two GetDisponivel
 * overloads read a single summed number through SqlQueryUniq instead.
 */
namespace jalriren.libvloja
{
	using jalriren.data;
	using jalriren.entities;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using Data = jalriren.data.Data;

	/// <summary>
	/// The Manager is the only state. The builders read Config.CodLoja each time they build a
	/// query, so changing that value between calls changes later results without creating a new
	/// Estoque.
	/// </summary>
	public class Estoque : IEstoque
	{
		/// <summary>
		/// Serves two purposes: Config.CodLoja supplies the store code that most queries filter on,
		/// and SqlQuery and SqlQueryUniq execute the generated text. It is assigned once by the
		/// constructor.
		/// </summary>
		private readonly Manager _manager;

		/// <summary>
		/// Creates its own Manager. Use the other constructor to share an existing Manager or to
		/// supply one with a different configuration.
		/// </summary>
		public Estoque() : this(new Manager()) { }

		/// <summary>
		/// Stores the given Manager with no null check. A null argument therefore fails only later,
		/// with a NullReferenceException at the first query that reads Config or runs SQL.
		/// </summary>
		public Estoque(Manager pManager)
		{
			this._manager = pManager;
		}

		/// <summary>
		/// Escapa aspas simples de um valor usado em literal SQL
		/// </summary>
		private static string EscapeSql(string value)
		{
			// Every text value placed inside '...' literals in this class goes through here first.
			// Doubling quotes keeps the literal closed: O'NEIL becomes O''NEIL, which SQL Server
			// reads back as O'NEIL. Null stays null, and string.Format and string concatenation
			// both write a null value as nothing.
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Turns each row of the result table into one EstoqueProduto and keeps the rows in the
		/// order the table returns them. Columns are read by name (PRODUTO, COR_PRODUTO, ESTOQUE,
		/// ES1..ES48, TAMANHO_1..TAMANHO_48). Any query passed here must project all of them,
		/// because the DataRow name indexer throws ArgumentException for a missing column.
		/// DESC_COR_PRODUTO is the only column checked for presence first.
		/// </summary>
		private List<EstoqueProduto> ConvertData(Data.TableControl source)
		{
			var estoques = new List<EstoqueProduto>();

			// Select() with no filter expression returns every row in the table. ToList turns them
			// into a list before the loop walks it.
			foreach (DataRow dr in source.DataTable.Select().ToList())
			{
				// TrimEnd with an empty array removes trailing white space, such as padding in
				// fixed-width char columns; PRODUTO is trimmed at both ends. The column-collection
				// lookup for desc_cor_produto returns null when the column is absent and ignores
				// case. Cor is therefore "" for queries that do not select the description, such
				// as the Disponivel ones.
				var estoque = new EstoqueProduto()
				{
					CorProduto = dr["COR_PRODUTO"].ToString().TrimEnd(new char[] { }),
					Cor = (dr.Table.Columns["desc_cor_produto"] == null ? "" : dr["desc_cor_produto"].ToString().TrimEnd(new char[] { })),
					Quantidade = dr["ESTOQUE"].ToInt32(0),
					Produto = dr["PRODUTO"].ToString().Trim()
				};


				//EstoqueTamanho 
				var EstoqueTamanhos = new List<EstoqueTamanho>();
				// Position i pairs the quantity column ESi with the label column TAMANHO_i. The
				// limit of 48 matches the ES1..ES48 and TAMANHO_1..TAMANHO_48 columns projected by
				// the queries fed to this method, so changing it means changing those queries as
				// well.
				for (int i = 1; i <= 48; i++)
				{
					EstoqueTamanho tam = null;
					// Each position becomes an EstoqueTamanho whose Tamanho.Posicao is the column
					// index i. A database null label arrives as DBNull, whose ToString is an empty
					// string, so the check below drops that position.
					tam = new EstoqueTamanho()
					{
						Quantidade = Convert.ToInt32(dr["ES" + i.ToString()] == null ? null : dr["ES" + i.ToString()].ToString()),
						Tamanho = new Tamanho()
						{
							Posicao = i,
							Nome = dr["TAMANHO_" + i.ToString()] == null ? null : dr["TAMANHO_" + i.ToString()].ToString()
						}
					};

					// A position is kept only if its label is not blank and contains no '.'. The
					// list length is therefore the number of usable sizes in the product's grade,
					// not 48. Posicao keeps the column index, so gaps survive: labels only at
					// positions 2 and 5 give two entries, with Posicao 2 and 5. The quantity of a
					// dropped position is discarded along with it.
					if (!string.IsNullOrWhiteSpace(tam.Tamanho.Nome) && !tam.Tamanho.Nome.Contains("."))
						EstoqueTamanhos.Add(tam);
				}
				estoque.EstoqueTamanhos = EstoqueTamanhos;
				estoques.Add(estoque);
			}
			// When the query returns no rows the loop does not run, and an empty list is returned
			// rather than null.
			return estoques;
		}

		/// <summary>
		/// Retorna a query base de busca dos estoques
		/// </summary>
		public string GetQuery()
		{
			// Returns one row per stock record of the configured store, joined to its product, the
			// product's size grade and its color description. Because all joins are inner, a stock
			// record is left out if its product has no PRODUTOS_TAMANHOS row or its product/color
			// pair has no PRODUTO_CORES row. LV.FILIAL is projected because GetQuery(produto) uses
			// it to join back to ESTOQUE_PRODUTOS. The column order must stay aligned with the
			// order-line branch that GetQuery(produto) unions with this result.
			string query = string.Format(@"
				    SELECT 
					    EP.PRODUTO,
                        PC.DESC_COR_PRODUTO,
					    EP.COR_PRODUTO, 
                        LV.FILIAL,
					    EP.ESTOQUE,
					    ES1, ES2, ES3, ES4, ES5, ES6, ES7, ES8, ES9, ES10, ES11, ES12, ES13, ES14, ES15, ES16, 
					    ES17, ES18, ES19, ES20, ES21, ES22, ES23, ES24, ES25, ES26, ES27, ES28, ES29, ES30, ES31, ES32, 
					    ES33, ES34, ES35, ES36, ES37, ES38, ES39, ES40, ES41, ES42, ES43, ES44, ES45, ES46, ES47, ES48,
					    TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
					    TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
					    TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48
				        FROM ESTOQUE_PRODUTOS EP
					        JOIN LOJAS_VAREJO LV ON LV.FILIAL = EP.FILIAL
							JOIN PRODUTOS P ON EP.PRODUTO = P.PRODUTO
							JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                            JOIN PRODUTO_CORES PC ON EP.PRODUTO = PC.PRODUTO AND EP.COR_PRODUTO = PC.COR_PRODUTO
				        WHERE LV.CODIGO_FILIAL = '{0}'", EscapeSql(_manager.Config.CodLoja));

			return query;
		}

		/// <summary>
		/// Uses the same joins as GetQuery(), but the store comes from the argument. It projects
		/// ULTIMA_SAIDA and ULTIMA_ENTRADA instead of FILIAL, so its columns differ in number and
		/// order from GetQuery()'s.
		/// </summary>
		public string GetQueryByFilial(string filial)
		{
			string _filter = string.Empty;
			// A null or empty filial leaves the WHERE clause out, so the query spans every store
			// and returns one row per stock record per store, with no summing across stores. A
			// whitespace-only filial is not treated as empty, because IsNullOrEmpty is used, and
			// it becomes a literal filter.
			_filter = string.IsNullOrEmpty(filial) ? "" : string.Format(@"WHERE LV.CODIGO_FILIAL = '{0}'", EscapeSql(filial));

			// _filter is either a complete WHERE clause or nothing, and string.Format is applied
			// once. The SQL text must therefore keep {0} as its only brace.
			string query = string.Format(@"
				    SELECT 
					    EP.PRODUTO,
                        PC.DESC_COR_PRODUTO,
					    EP.COR_PRODUTO, 
					    EP.ULTIMA_SAIDA, 
					    EP.ULTIMA_ENTRADA, 
					    EP.ESTOQUE,
					    ES1, ES2, ES3, ES4, ES5, ES6, ES7, ES8, ES9, ES10, ES11, ES12, ES13, ES14, ES15, ES16, 
					    ES17, ES18, ES19, ES20, ES21, ES22, ES23, ES24, ES25, ES26, ES27, ES28, ES29, ES30, ES31, ES32, 
					    ES33, ES34, ES35, ES36, ES37, ES38, ES39, ES40, ES41, ES42, ES43, ES44, ES45, ES46, ES47, ES48,
					    TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
					    TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
					    TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48
				        FROM ESTOQUE_PRODUTOS EP
					        JOIN LOJAS_VAREJO LV ON LV.FILIAL = EP.FILIAL
							JOIN PRODUTOS P ON EP.PRODUTO = P.PRODUTO
							JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                            JOIN PRODUTO_CORES PC ON EP.PRODUTO = PC.PRODUTO AND EP.COR_PRODUTO = PC.COR_PRODUTO
				        {0}", _filter);

			return query;
		}

		/// <summary>
		/// Retorna a query base de busca de estoques disponíveis (esta apenas removendo as vendas não baixadas no wms)
		/// </summary>
		public string GetQueryDisponivel(string produto)
		{
			// Computes available stock per color of one product in the configured store. Derived
			// table C stacks two sources with UNION ALL. The first is physical stock rows. The
			// second is order lines of type-3 orders where neither the line nor the header is
			// cancelled and no LOJA_PEDIDO_VENDA row exists (the LEFT JOIN with B.PEDIDO IS NULL
			// keeps only unmatched orders), with quantities negated. The second branch's columns
			// take their names from the first by position, so the k-th CASE must sit under ESk.
			// Example: ES2 = 5 and an open line of 2 in size '2' give ES2 = 3.
			string query = string.Format(@"SELECT A.*,
				    TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
				    TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
				    TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48
				    FROM (
                    SELECT 
                        ESTOQUE = ISNULL(SUM(ESTOQUE),0), produto, cor_produto,
				        ES1  = ISNULL(SUM(ES1 ), 0), ES2  = ISNULL(SUM(ES2 ), 0), ES3  = ISNULL(SUM(ES3 ), 0), ES4  = ISNULL(SUM(ES4 ), 0), ES5  = ISNULL(SUM(ES5 ), 0), ES6  = ISNULL(SUM(ES6 ), 0), ES7  = ISNULL(SUM(ES7 ), 0), ES8  = ISNULL(SUM(ES8 ), 0), ES9  = ISNULL(SUM(ES9 ), 0),
				        ES10 = ISNULL(SUM(ES10), 0), ES11 = ISNULL(SUM(ES11), 0), ES12 = ISNULL(SUM(ES12), 0), ES13 = ISNULL(SUM(ES13), 0), ES14 = ISNULL(SUM(ES14), 0), ES15 = ISNULL(SUM(ES15), 0), ES16 = ISNULL(SUM(ES16), 0), ES17 = ISNULL(SUM(ES17), 0), ES18 = ISNULL(SUM(ES18), 0), ES19 = ISNULL(SUM(ES19), 0),
				        ES20 = ISNULL(SUM(ES20), 0), ES21 = ISNULL(SUM(ES21), 0), ES22 = ISNULL(SUM(ES22), 0), ES23 = ISNULL(SUM(ES23), 0), ES24 = ISNULL(SUM(ES24), 0), ES25 = ISNULL(SUM(ES25), 0), ES26 = ISNULL(SUM(ES26), 0), ES27 = ISNULL(SUM(ES27), 0), ES28 = ISNULL(SUM(ES28), 0), ES29 = ISNULL(SUM(ES29), 0),
				        ES30 = ISNULL(SUM(ES30), 0), ES31 = ISNULL(SUM(ES31), 0), ES32 = ISNULL(SUM(ES32), 0), ES33 = ISNULL(SUM(ES33), 0), ES34 = ISNULL(SUM(ES34), 0), ES35 = ISNULL(SUM(ES35), 0), ES36 = ISNULL(SUM(ES36), 0), ES37 = ISNULL(SUM(ES37), 0), ES38 = ISNULL(SUM(ES38), 0), ES39 = ISNULL(SUM(ES39), 0),
				        ES40 = ISNULL(SUM(ES40), 0), ES41 = ISNULL(SUM(ES41), 0), ES42 = ISNULL(SUM(ES42), 0), ES43 = ISNULL(SUM(ES43), 0), ES44 = ISNULL(SUM(ES44), 0), ES45 = ISNULL(SUM(ES45), 0), ES46 = ISNULL(SUM(ES46), 0), ES47 = ISNULL(SUM(ES47), 0), ES48 = ISNULL(SUM(ES48), 0)
			            FROM
			            (
				            -- ESTOQUE FISICO
				            SELECT
                                ESTOQUE, PRODUTO, COR_PRODUTO,
                                ES1, ES2, ES3, ES4, ES5, ES6, ES7, ES8, ES9, ES10, ES11, ES12, 
					            ES13, ES14, ES15, ES16, ES17, ES18, ES19, ES20, ES21, ES22, ES23, ES24, 
					            ES25, ES26, ES27, ES28, ES29, ES30, ES31, ES32, ES33, ES34, ES35, ES36, 
					            ES37, ES38, ES39, ES40, ES41, ES42, ES43, ES44, ES45, ES46, ES47, ES48
					            FROM ESTOQUE_PRODUTOS EP
						            JOIN LOJAS_VAREJO F ON EP.FILIAL = F.FILIAL
						            
					            WHERE
						            1 = 1
						            AND EP.PRODUTO = '{1}'
						            AND F.CODIGO_FILIAL = '{0}'
							
				            UNION ALL
				            -- PEDIDOS NAO VENDA
				            SELECT
					            SUM(LPP.QTDE * -1) as estoque , produto, cor_produto,
					            SUM(CASE WHEN LPP.TAMANHO = '1' THEN LPP.QTDE * -1 ELSE 0 END),  
					            SUM(CASE WHEN LPP.TAMANHO = '2' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '3' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '4' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '5' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '6' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '7' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '8' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '9' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '10' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '11' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '12' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '13' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '14' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '15' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '16' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '17' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '18' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '19' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '20' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '21' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '22' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '23' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '24' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '25' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '26' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '27' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '28' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '29' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '30' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '31' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '32' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '33' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '34' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '35' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '36' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '37' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '38' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '39' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '40' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '41' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '42' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '43' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '44' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '45' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '46' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '47' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '48' THEN LPP.QTDE * -1 ELSE 0 END)
					            FROM LOJA_PEDIDO_PRODUTO LPP
						            JOIN LOJAS_VAREJO F		    	ON F.CODIGO_FILIAL = LPP.CODIGO_FILIAL_ORIGEM
						            LEFT JOIN LOJA_PEDIDO_VENDA B	ON B.PEDIDO = LPP.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
						            JOIN LOJA_PEDIDO C		    	ON C.PEDIDO = LPP.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
						            
					            WHERE
						            B.PEDIDO IS NULL
						            AND LPP.CANCELADO = 0 
						            AND C.CANCELADO = 0
						            AND C.TIPO_PEDIDO = 3
						            AND LPP.PRODUTO = '{1}'
						            AND F.CODIGO_FILIAL = '{0}'
						            group by lpp.produto, lpp.cor_produto
			            ) C 
			            group by c.produto, c.cor_produto
					    ) A
                    JOIN PRODUTOS P ON P.PRODUTO = '{1}'
                    JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE", EscapeSql(_manager.Config.CodLoja), EscapeSql(produto));

			// Both branches filter on the same product, so joining PRODUTOS on the literal product
			// gives each color row that product's grade. The rows carry PRODUTO and COR_PRODUTO
			// from A but no DESC_COR_PRODUTO, so ConvertData leaves Cor empty. ISNULL(SUM(...),0)
			// turns sizes that appear in neither branch into 0.
			return query;
		}

		/// <summary>
		/// Retorna a query base de busca de estoques disponíveis (esta apenas removendo as vendas não baixadas no wms)
		/// </summary>
		public string GetQueryDisponivel(string produto, DateTime? data)
		{
			// Performs the same computation as the single-argument overload, but builds the text
			// by concatenation so that filters can be left out. A null or empty produto drops the
			// product filter from both branches, covering every product of the store, and the
			// final join uses a.produto so each product gets its own grade. With a date, the
			// physical branch compares the stock row's DATA_PARA_TRANSFERENCIA and the order
			// branch compares the order header's. Only the order branch also skips the date when
			// it equals DateTime.MinValue. The date text comes from ToSqlString. No string.Format
			// is involved, so braces in this text would be literal.
			string query = "SELECT A.*,\r\n" +
				"\t\t\t\t    TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, \r\n" +
				"\t\t\t\t    TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, \r\n" +
				"\t\t\t\t    TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48\r\n" +
				"\t\t\t\t    FROM (\r\n" +
				"\t\t\t\t\tSELECT \r\n" +
				"\t\t\t\t\t\tESTOQUE = ISNULL(SUM(ESTOQUE),0), produto, cor_produto,\r\n" +
				"\t\t\t\t        ES1  = ISNULL(SUM(ES1 ), 0), ES2  = ISNULL(SUM(ES2 ), 0), ES3  = ISNULL(SUM(ES3 ), 0), ES4  = ISNULL(SUM(ES4 ), 0), ES5  = ISNULL(SUM(ES5 ), 0), ES6  = ISNULL(SUM(ES6 ), 0), ES7  = ISNULL(SUM(ES7 ), 0), ES8  = ISNULL(SUM(ES8 ), 0), ES9  = ISNULL(SUM(ES9 ), 0),\r\n" +
				"\t\t\t\t        ES10 = ISNULL(SUM(ES10), 0), ES11 = ISNULL(SUM(ES11), 0), ES12 = ISNULL(SUM(ES12), 0), ES13 = ISNULL(SUM(ES13), 0), ES14 = ISNULL(SUM(ES14), 0), ES15 = ISNULL(SUM(ES15), 0), ES16 = ISNULL(SUM(ES16), 0), ES17 = ISNULL(SUM(ES17), 0), ES18 = ISNULL(SUM(ES18), 0), ES19 = ISNULL(SUM(ES19), 0),\r\n" +
				"\t\t\t\t        ES20 = ISNULL(SUM(ES20), 0), ES21 = ISNULL(SUM(ES21), 0), ES22 = ISNULL(SUM(ES22), 0), ES23 = ISNULL(SUM(ES23), 0), ES24 = ISNULL(SUM(ES24), 0), ES25 = ISNULL(SUM(ES25), 0), ES26 = ISNULL(SUM(ES26), 0), ES27 = ISNULL(SUM(ES27), 0), ES28 = ISNULL(SUM(ES28), 0), ES29 = ISNULL(SUM(ES29), 0),\r\n" +
				"\t\t\t\t        ES30 = ISNULL(SUM(ES30), 0), ES31 = ISNULL(SUM(ES31), 0), ES32 = ISNULL(SUM(ES32), 0), ES33 = ISNULL(SUM(ES33), 0), ES34 = ISNULL(SUM(ES34), 0), ES35 = ISNULL(SUM(ES35), 0), ES36 = ISNULL(SUM(ES36), 0), ES37 = ISNULL(SUM(ES37), 0), ES38 = ISNULL(SUM(ES38), 0), ES39 = ISNULL(SUM(ES39), 0),\r\n" +
				"\t\t\t\t        ES40 = ISNULL(SUM(ES40), 0), ES41 = ISNULL(SUM(ES41), 0), ES42 = ISNULL(SUM(ES42), 0), ES43 = ISNULL(SUM(ES43), 0), ES44 = ISNULL(SUM(ES44), 0), ES45 = ISNULL(SUM(ES45), 0), ES46 = ISNULL(SUM(ES46), 0), ES47 = ISNULL(SUM(ES47), 0), ES48 = ISNULL(SUM(ES48), 0)\r\n" +
				"\t\t\t            FROM\r\n" +
				"\t\t\t            (\r\n" +
				"\t\t\t\t            -- ESTOQUE FISICO\r\n" +
				"\t\t\t\t            SELECT\r\n" +
				"                                ESTOQUE, PRODUTO, COR_PRODUTO,\r\n" +
				"                                ES1, ES2, ES3, ES4, ES5, ES6, ES7, ES8, ES9, ES10, ES11, ES12, \r\n" +
				"\t\t\t\t\t            ES13, ES14, ES15, ES16, ES17, ES18, ES19, ES20, ES21, ES22, ES23, ES24, \r\n" +
				"\t\t\t\t\t            ES25, ES26, ES27, ES28, ES29, ES30, ES31, ES32, ES33, ES34, ES35, ES36, \r\n" +
				"\t\t\t\t\t            ES37, ES38, ES39, ES40, ES41, ES42, ES43, ES44, ES45, ES46, ES47, ES48\r\n" +
				"\t\t\t\t\t            FROM ESTOQUE_PRODUTOS EP\r\n" +
				"\t\t\t\t\t\t            JOIN LOJAS_VAREJO F ON EP.FILIAL = F.FILIAL\r\n" +
				"\t\t\t\t\t            \r\n" +
				"\t\t\t\t\t            WHERE\r\n" +
				"\t\t\t\t\t\t            1 = 1\r\n" +
				"\t\t\t\t\t\t            " + (!string.IsNullOrEmpty(produto) ? " AND EP.PRODUTO = '" + EscapeSql(produto) + "' " : "") + "\r\n" +
				"\t\t\t\t\t\t\t\t\t" + (data.HasValue ? " AND EP.DATA_PARA_TRANSFERENCIA >= '" + data.ToSqlString() + "' " : "") + "\r\n" +
				"\t\t\t\t\t\t            AND F.CODIGO_FILIAL = '" + EscapeSql(_manager.Config.CodLoja) + "'\r\n" +
				"\t\t\t\t\t\t\t\r\n" +
				"\t\t\t\t            UNION ALL\r\n" +
				"\t\t\t\t            -- PEDIDOS NAO VENDA\r\n" +
				"\t\t\t\t            SELECT\r\n" +
				"\t\t\t\t\t            SUM(LPP.QTDE * -1) as estoque , produto, cor_produto,\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '1' THEN LPP.QTDE * -1 ELSE 0 END),  \r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '2' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '3' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '4' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '5' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '6' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '7' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '8' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '9' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '10' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '11' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '12' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '13' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '14' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '15' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '16' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '17' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '18' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '19' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '20' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '21' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '22' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '23' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '24' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '25' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '26' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '27' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '28' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '29' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '30' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '31' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '32' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '33' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '34' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '35' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '36' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '37' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '38' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '39' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '40' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '41' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '42' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '43' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '44' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '45' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '46' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '47' THEN LPP.QTDE * -1 ELSE 0 END),\r\n" +
				"\t\t\t\t\t            SUM(CASE WHEN LPP.TAMANHO = '48' THEN LPP.QTDE * -1 ELSE 0 END)\r\n" +
				"\t\t\t\t\t            FROM LOJA_PEDIDO_PRODUTO LPP\r\n" +
				"\t\t\t\t\t\t            JOIN LOJAS_VAREJO F\t\t\t\tON F.CODIGO_FILIAL = LPP.CODIGO_FILIAL_ORIGEM\r\n" +
				"\t\t\t\t\t\t            LEFT JOIN LOJA_PEDIDO_VENDA B\tON B.PEDIDO = LPP.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM\r\n" +
				"\t\t\t\t\t\t            JOIN LOJA_PEDIDO C\t\t\t\tON C.PEDIDO = LPP.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM\r\n" +
				"\t\t\t\t\t\t            \r\n" +
				"\t\t\t\t\t            WHERE\r\n" +
				"\t\t\t\t\t\t            B.PEDIDO IS NULL\r\n" +
				"\t\t\t\t\t\t            AND LPP.CANCELADO = 0 \r\n" +
				"\t\t\t\t\t\t            AND C.CANCELADO = 0\r\n" +
				"\t\t\t\t\t\t            AND C.TIPO_PEDIDO = 3 \r\n" +
				"\t\t\t\t\t\t\t\t\t" + (!string.IsNullOrEmpty(produto) ? " AND LPP.PRODUTO = '" + EscapeSql(produto) + "' " : "") + "\r\n" +
				"\t\t\t\t\t\t\t\t\t" + (data.HasValue && data.Value != DateTime.MinValue ? " AND c.DATA_PARA_TRANSFERENCIA >= '" + data.ToSqlString() + "' " : "") + "\r\n" +
				"\t\t\t\t\t\t            AND F.CODIGO_FILIAL = '" + EscapeSql(_manager.Config.CodLoja) + "'\r\n" +
				"\t\t\t\t\t\t            group by lpp.produto, lpp.cor_produto\r\n" +
				"\t\t\t            ) C \r\n" +
				"\t\t\t            group by c.produto, c.cor_produto\r\n" +
				"\t\t\t\t    ) A\r\n" +
				"                    JOIN PRODUTOS P ON P.PRODUTO = a.produto\r\n" +
				"                    JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE";

			return query;
		}

		/// <summary>
		/// Retorna a query de busca dos estoques somados ao estoque em trânsito
		/// </summary>
		public string GetQueryTransitoEstoque(string produto, string filial)
		{
			// The CTE TRANSITO sums LOJA_TRANSITO_PRODUTO quantities per store, product and color:
			// QTDE_SAIDA as the total and EN1..EN48 per size. Its LEFT JOINs keep every
			// product/color pair that has a grade, with zero sums and a null FILIAL when nothing
			// is in transit. The main query adds those sums to stock records matched on product,
			// color and store, so result size k is ESk plus ENk and ESTOQUE is ESTOQUE plus
			// QTDE_SAIDA. The store is not among the GROUP BY columns, so without a store filter
			// the totals add up all stores for each product and color.
			string query = @"BEGIN
	                        WITH TRANSITO AS (
		                        SELECT 
			                        LV.FILIAL, P.PRODUTO, PC.COR_PRODUTO, PC.DESC_COR_PRODUTO, QTDE_SAIDA = SUM(ISNULL(QTDE_SAIDA, 0)), 
			                        EN1  = SUM(ISNULL(EN1, 0)), EN2 = SUM(ISNULL(EN2, 0)), EN3 = SUM(ISNULL(EN3, 0)), EN4 = SUM(ISNULL(EN4, 0)), EN5 = SUM(ISNULL(EN5, 0)),
			                        EN6  = SUM(ISNULL(EN6, 0)), EN7 = SUM(ISNULL(EN7, 0)), EN8 = SUM(ISNULL(EN8, 0)), EN9 = SUM(ISNULL(EN9, 0)), EN10 = SUM(ISNULL(EN10, 0)),
			                        EN11 = SUM(ISNULL(EN11, 0)), EN12 = SUM(ISNULL(EN12, 0)), EN13 = SUM(ISNULL(EN13, 0)), EN14 = SUM(ISNULL(EN14, 0)), EN15 = SUM(ISNULL(EN15, 0)),
			                        EN16 = SUM(ISNULL(EN16, 0)), EN17 = SUM(ISNULL(EN17, 0)), EN18 = SUM(ISNULL(EN18, 0)), EN19 = SUM(ISNULL(EN19, 0)), EN20 = SUM(ISNULL(EN20, 0)),
			                        EN21 = SUM(ISNULL(EN21, 0)), EN22 = SUM(ISNULL(EN22, 0)), EN23 = SUM(ISNULL(EN23, 0)), EN24 = SUM(ISNULL(EN24, 0)), EN25 = SUM(ISNULL(EN25, 0)),
			                        EN26 = SUM(ISNULL(EN26, 0)), EN27 = SUM(ISNULL(EN27, 0)), EN28 = SUM(ISNULL(EN28, 0)), EN29 = SUM(ISNULL(EN29, 0)), EN30 = SUM(ISNULL(EN30, 0)),
			                        EN31 = SUM(ISNULL(EN31, 0)), EN32 = SUM(ISNULL(EN32, 0)), EN33 = SUM(ISNULL(EN33, 0)), EN34 = SUM(ISNULL(EN34, 0)), EN35 = SUM(ISNULL(EN35, 0)),
			                        EN36 = SUM(ISNULL(EN36, 0)), EN37 = SUM(ISNULL(EN37, 0)), EN38 = SUM(ISNULL(EN38, 0)), EN39 = SUM(ISNULL(EN39, 0)), EN40 = SUM(ISNULL(EN40, 0)),
			                        EN41 = SUM(ISNULL(EN41, 0)), EN42 = SUM(ISNULL(EN42, 0)), EN43 = SUM(ISNULL(EN43, 0)), EN44 = SUM(ISNULL(EN44, 0)), EN45 = SUM(ISNULL(EN45, 0)),
			                        EN46 = SUM(ISNULL(EN46, 0)), EN47 = SUM(ISNULL(EN47, 0)), EN48 = SUM(ISNULL(EN48, 0)),
			                        PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
			                        PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
			                        PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
			                        PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
			                        PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48 
		                        FROM PRODUTOS P
		                        JOIN PRODUTO_CORES PC on P.PRODUTO = PC.PRODUTO
		                        JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
		                        LEFT JOIN LOJA_TRANSITO_PRODUTO LEP ON P.PRODUTO = LEP.PRODUTO AND PC.COR_PRODUTO = LEP.COR_PRODUTO
		                        LEFT JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
		                        GROUP BY LV.FILIAL, P.PRODUTO, PC.COR_PRODUTO, PC.DESC_COR_PRODUTO, PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,
		                        PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, 
		                        PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26,
		                        PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, 
		                        PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, 
		                        PT.TAMANHO_47, PT.TAMANHO_48 
	                        )

	                        SELECT DISTINCT
		                        EP.PRODUTO,
		                        PC.DESC_COR_PRODUTO,
		                        EP.COR_PRODUTO, 
		                        EP.ULTIMA_SAIDA, 
		                        EP.ULTIMA_ENTRADA, 
		                        ESTOQUE = SUM(ISNULL(EP.ESTOQUE, 0)) + SUM(ISNULL(WT.QTDE_SAIDA, 0)),
		                        ES1 = SUM(ISNULL(EP.ES1, 0)) + SUM(ISNULL(WT.EN1, 0)), ES2 = SUM(ISNULL(EP.ES2, 0)) + SUM(ISNULL(WT.EN2, 0)),
		                        ES3 = SUM(ISNULL(EP.ES3, 0)) + SUM(ISNULL(WT.EN3, 0)), ES4 = SUM(ISNULL(EP.ES4, 0)) + SUM(ISNULL(WT.EN4, 0)), 
		                        ES5 = SUM(ISNULL(EP.ES5, 0)) + SUM(ISNULL(WT.EN5, 0)), ES6 = SUM(ISNULL(EP.ES6, 0)) + SUM(ISNULL(WT.EN6, 0)), 
		                        ES7 = SUM(ISNULL(EP.ES7, 0)) + SUM(ISNULL(WT.EN7, 0)), ES8 = SUM(ISNULL(EP.ES8, 0)) + SUM(ISNULL(WT.EN8, 0)), 
		                        ES9 = SUM(ISNULL(EP.ES9, 0)) + SUM(ISNULL(WT.EN9, 0)), ES10 = SUM(ISNULL(EP.ES10, 0)) + SUM(ISNULL(WT.EN10, 0)), 
		                        ES11 = SUM(ISNULL(EP.ES11, 0)) + SUM(ISNULL(WT.EN11, 0)), ES12 = SUM(ISNULL(EP.ES12, 0)) + SUM(ISNULL(WT.EN12, 0)), 
		                        ES13 = SUM(ISNULL(EP.ES13, 0)) + SUM(ISNULL(WT.EN13, 0)), ES14 = SUM(ISNULL(EP.ES14, 0)) + SUM(ISNULL(WT.EN14, 0)), 
		                        ES15 = SUM(ISNULL(EP.ES15, 0)) + SUM(ISNULL(WT.EN15, 0)), ES16 = SUM(ISNULL(EP.ES16, 0)) + SUM(ISNULL(WT.EN16, 0)), 
		                        ES17 = SUM(ISNULL(EP.ES17, 0)) + SUM(ISNULL(WT.EN17, 0)), ES18 = SUM(ISNULL(EP.ES18, 0)) + SUM(ISNULL(WT.EN18, 0)), 
		                        ES19 = SUM(ISNULL(EP.ES19, 0)) + SUM(ISNULL(WT.EN19, 0)), ES20 = SUM(ISNULL(EP.ES20, 0)) + SUM(ISNULL(WT.EN20, 0)),
		                        ES21 = SUM(ISNULL(EP.ES21, 0)) + SUM(ISNULL(WT.EN21, 0)), ES22 = SUM(ISNULL(EP.ES22, 0)) + SUM(ISNULL(WT.EN22, 0)),
		                        ES23 = SUM(ISNULL(EP.ES23, 0)) + SUM(ISNULL(WT.EN23, 0)), ES24 = SUM(ISNULL(EP.ES24, 0)) + SUM(ISNULL(WT.EN24, 0)),
		                        ES25 = SUM(ISNULL(EP.ES25, 0)) + SUM(ISNULL(WT.EN25, 0)), ES26 = SUM(ISNULL(EP.ES26, 0)) + SUM(ISNULL(WT.EN26, 0)), 
		                        ES27 = SUM(ISNULL(EP.ES27, 0)) + SUM(ISNULL(WT.EN27, 0)), ES28 = SUM(ISNULL(EP.ES28, 0)) + SUM(ISNULL(WT.EN28, 0)), 
		                        ES29 = SUM(ISNULL(EP.ES29, 0)) + SUM(ISNULL(WT.EN29, 0)), ES30 = SUM(ISNULL(EP.ES30, 0)) + SUM(ISNULL(WT.EN30, 0)),
		                        ES31 = SUM(ISNULL(EP.ES31, 0)) + SUM(ISNULL(WT.EN31, 0)), ES32 = SUM(ISNULL(EP.ES32, 0)) + SUM(ISNULL(WT.EN32, 0)), 
		                        ES33 = SUM(ISNULL(EP.ES33, 0)) + SUM(ISNULL(WT.EN33, 0)), ES34 = SUM(ISNULL(EP.ES34, 0)) + SUM(ISNULL(WT.EN34, 0)),
		                        ES35 = SUM(ISNULL(EP.ES35, 0)) + SUM(ISNULL(WT.EN35, 0)), ES36 = SUM(ISNULL(EP.ES36, 0)) + SUM(ISNULL(WT.EN36, 0)), 
		                        ES37 = SUM(ISNULL(EP.ES37, 0)) + SUM(ISNULL(WT.EN37, 0)), ES38 = SUM(ISNULL(EP.ES38, 0)) + SUM(ISNULL(WT.EN38, 0)), 
		                        ES39 = SUM(ISNULL(EP.ES39, 0)) + SUM(ISNULL(WT.EN39, 0)), ES40 = SUM(ISNULL(EP.ES40, 0)) + SUM(ISNULL(WT.EN40, 0)),
		                        ES41 = SUM(ISNULL(EP.ES41, 0)) + SUM(ISNULL(WT.EN41, 0)), ES42 = SUM(ISNULL(EP.ES42, 0)) + SUM(ISNULL(WT.EN42, 0)), 
		                        ES43 = SUM(ISNULL(EP.ES43, 0)) + SUM(ISNULL(WT.EN43, 0)), ES44 = SUM(ISNULL(EP.ES44, 0)) + SUM(ISNULL(WT.EN44, 0)), 
		                        ES45 = SUM(ISNULL(EP.ES45, 0)) + SUM(ISNULL(WT.EN45, 0)), ES46 = SUM(ISNULL(EP.ES46, 0)) + SUM(ISNULL(WT.EN46, 0)), 
		                        ES47 = SUM(ISNULL(EP.ES47, 0)) + SUM(ISNULL(WT.EN47, 0)), ES48 = SUM(ISNULL(EP.ES48, 0)) + SUM(ISNULL(WT.EN48, 0)),
		                        PT.TAMANHO_1, PT.TAMANHO_2, PT.TAMANHO_3, PT.TAMANHO_4, PT.TAMANHO_5, PT.TAMANHO_6, PT.TAMANHO_7, PT.TAMANHO_8, PT.TAMANHO_9, PT.TAMANHO_10,
		                        PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
		                        PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
		                        PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
		                        PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48
	                        FROM PRODUTOS P
	                        JOIN PRODUTO_CORES PC ON P.PRODUTO = PC.PRODUTO
	                        JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
	                        LEFT JOIN ESTOQUE_PRODUTOS EP on EP.PRODUTO = P.PRODUTO AND PC.COR_PRODUTO = EP.COR_PRODUTO
	                        LEFT JOIN TRANSITO WT on WT.PRODUTO = P.PRODUTO AND EP.COR_PRODUTO = WT.COR_PRODUTO AND EP.FILIAL = WT.FILIAL
	                        JOIN LOJAS_VAREJO LV ON LV.FILIAL = EP.FILIAL	
	                        WHERE {0} AND {1}
	                        GROUP BY EP.PRODUTO, PC.DESC_COR_PRODUTO, EP.COR_PRODUTO, EP.ULTIMA_SAIDA, EP.ULTIMA_ENTRADA, PT.TAMANHO_1, PT.TAMANHO_2, PT.TAMANHO_3, PT.TAMANHO_4, PT.TAMANHO_5, PT.TAMANHO_6, PT.TAMANHO_7, PT.TAMANHO_8, PT.TAMANHO_9, PT.TAMANHO_10,
		                        PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
		                        PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
		                        PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
		                        PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48
                        END";

			// A null or empty argument becomes the always-true 1 = 1, so both slots of WHERE {0}
			// AND {1} remain valid SQL. The store filter applies to the store of each stock record
			// (LV joined on EP.FILIAL), not to Config.CodLoja.
			string _filter = string.IsNullOrEmpty(filial) ? "1 = 1" : string.Format(@"LV.CODIGO_FILIAL = '{0}'", EscapeSql(filial));
			// The inner join to LOJAS_VAREJO on EP.FILIAL removes product/color pairs without a
			// stock record, because EP.FILIAL is null for them. With both filters at 1 = 1, the
			// result therefore covers every product/color pair that has stock rows.
			string _filterP = string.IsNullOrEmpty(produto) ? "1 = 1" : string.Format(@"P.PRODUTO = '{0}'", EscapeSql(produto));
			// This is the only string.Format call applied to the long literal. Besides {0} and
			// {1}, any brace added to the SQL must be doubled ({{ or }}), or Format throws
			// FormatException.
			query = string.Format(query, _filter, _filterP);

			return query;
		}

		/// <summary>
		/// Passes null for both arguments, so both filters become 1 = 1 and the query spans all
		/// stores and products.
		/// </summary>
		public string GetQueryTransitoEstoque()
		{
			// Both filters become 1 = 1 through the null checks in the two-argument overload.
			string query = GetQueryTransitoEstoque(null, null);

			return query;
		}

		/// <summary>
		/// Retorna a query base de busca dos estoques
		/// </summary>
		public string GetQuery(string produto)
		{
			// Starts from GetQuery() for the configured store and, when given a product, narrows
			// it to that product. It then always wraps the result as derived table A, combines it
			// with negated open order lines, and joins back to ESTOQUE_PRODUTOS for ULTIMA_SAIDA
			// and ULTIMA_ENTRADA before summing per product, color and grade.
			string query = GetQuery();

			string filter = string.Empty;

			// A null, empty or whitespace-only produto adds no filter. The unqualified name
			// produto refers to the PRODUTO column of the wrapped query.
			if (!string.IsNullOrWhiteSpace(produto)) filter += string.Format("produto = '{0}' ", EscapeSql(produto));

			// Wrapping the query as subwhere lets the filter refer to its output columns by name
			// without editing the base WHERE clause.
			if (!string.IsNullOrWhiteSpace(filter))
				query = string.Format(@"select * from ({0}) subwhere where {1}", query, filter);

			// Placeholders: {0} is the inner query, {1} is the product for PB.PRODUTO, and {2} is
			// the configured store. The order branch must list columns in GetQuery()'s order
			// (PRODUTO, DESC_COR_PRODUTO, COR_PRODUTO, FILIAL, ESTOQUE, ES1..ES48,
			// TAMANHO_1..TAMANHO_48) because UNION matches columns by position. That branch takes
			// only lines with LPP.PEDIDO < 0 and a PRODUTOS_BARRA row for the product, color and
			// size. Its size columns compare LPP.TAMANHO with the numbers 1..48. The final inner
			// join to ESTOQUE_PRODUTOS drops rows whose store has no stock record for that product
			// and color.
			query = string.Format(@"
                    SELECT 
		                a.PRODUTO,
		                a.DESC_COR_PRODUTO,
		                a.COR_PRODUTO, 
		                ULTIMA_SAIDA, 
		                ULTIMA_ENTRADA,
		                ESTOQUE = SUM(A.ESTOQUE),
		                ES1 = SUM(A.ES1), ES2= SUM(A.ES2), ES3 = SUM(A.ES3), ES4 = SUM(A.ES4), ES5 = SUM(A.ES5), ES6 = SUM(A.ES6), ES7 = SUM(A.ES7), ES8 = SUM(A.ES8), ES9 = SUM(A.ES9), ES10 = SUM(A.ES10), ES11 = SUM(A.ES11), ES12 = SUM(A.ES12), ES13 = SUM(A.ES13), ES14 = SUM(A.ES14), ES15 = SUM(A.ES15), ES16 = SUM(A.ES16), 
		                ES17 = SUM(A.ES17), ES18 = SUM(A.ES18), ES19 = SUM(A.ES19), ES20 = SUM(A.ES20), ES21 = SUM(A.ES21), ES22 = SUM(A.ES22), ES23 = SUM(A.ES23), ES24 = SUM(A.ES24), ES25 = SUM(A.ES25), ES26 = SUM(A.ES26), ES27 = SUM(A.ES27), ES28 = SUM(A.ES28), ES29 = SUM(A.ES29), ES30 = SUM(A.ES30), ES31 = SUM(A.ES31), ES32 = SUM(A.ES32), 
		                ES33 = SUM(A.ES33), ES34 = SUM(A.ES34), ES35 = SUM(A.ES35), ES36 = SUM(A.ES36), ES37 = SUM(A.ES37), ES38 = SUM(A.ES38), ES39 = SUM(A.ES39), ES40 = SUM(A.ES40), ES41 = SUM(A.ES41), ES42 = SUM(A.ES42), ES43 = SUM(A.ES43), ES44 = SUM(A.ES44), ES45 = SUM(A.ES45), ES46 = SUM(A.ES46), ES47 = SUM(A.ES47), ES48 = SUM(A.ES48),
		                TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
		                TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
		                TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48 
		                FROM ({0}

                        UNION

						-- PEDIDOS NAO VENDA
						SELECT
							LPP.PRODUTO,
							PC.DESC_COR_PRODUTO,
							LPP.COR_PRODUTO,
							F.FILIAL,
							ESTOQUE = SUM(LPP.QTDE * -1),
							ES1 =  ISNULL(CASE LPP.TAMANHO WHEN 1 THEN LPP.QTDE * -1 END, 0),  ES2 = ISNULL(CASE LPP.TAMANHO WHEN 2 THEN LPP.QTDE * -1 END, 0), 
							ES3 =  ISNULL(CASE LPP.TAMANHO WHEN 3 THEN LPP.QTDE * -1 END, 0),  ES4 = ISNULL(CASE LPP.TAMANHO WHEN 4 THEN LPP.QTDE * -1 END, 0), 
							ES5 =  ISNULL(CASE LPP.TAMANHO WHEN 5 THEN LPP.QTDE * -1 END, 0),  ES6 = ISNULL(CASE LPP.TAMANHO WHEN 6 THEN LPP.QTDE * -1 END, 0), 
							ES7 =  ISNULL(CASE LPP.TAMANHO WHEN 7 THEN LPP.QTDE * -1 END, 0),  ES8 = ISNULL(CASE LPP.TAMANHO WHEN 8 THEN LPP.QTDE * -1 END, 0), 
							ES9 =  ISNULL(CASE LPP.TAMANHO WHEN 9 THEN LPP.QTDE * -1 END, 0),  ES10 = ISNULL(CASE LPP.TAMANHO WHEN 10 THEN LPP.QTDE * -1 END, 0), 
							ES11 = ISNULL(CASE LPP.TAMANHO WHEN 11 THEN LPP.QTDE * -1 END, 0), ES12 = ISNULL(CASE LPP.TAMANHO WHEN 12 THEN LPP.QTDE * -1 END, 0), 
							ES13 = ISNULL(CASE LPP.TAMANHO WHEN 13 THEN LPP.QTDE * -1 END, 0), ES14 = ISNULL(CASE LPP.TAMANHO WHEN 14 THEN LPP.QTDE * -1 END, 0), 
							ES15 = ISNULL(CASE LPP.TAMANHO WHEN 15 THEN LPP.QTDE * -1 END, 0), ES16 = ISNULL(CASE LPP.TAMANHO WHEN 16 THEN LPP.QTDE * -1 END, 0), 
							ES17 = ISNULL(CASE LPP.TAMANHO WHEN 17 THEN LPP.QTDE * -1 END, 0), ES18 = ISNULL(CASE LPP.TAMANHO WHEN 18 THEN LPP.QTDE * -1 END, 0), 
							ES19 = ISNULL(CASE LPP.TAMANHO WHEN 19 THEN LPP.QTDE * -1 END, 0), ES20 = ISNULL(CASE LPP.TAMANHO WHEN 20 THEN LPP.QTDE * -1 END, 0), 
							ES21 = ISNULL(CASE LPP.TAMANHO WHEN 21 THEN LPP.QTDE * -1 END, 0), ES22 = ISNULL(CASE LPP.TAMANHO WHEN 22 THEN LPP.QTDE * -1 END, 0), 
							ES23 = ISNULL(CASE LPP.TAMANHO WHEN 23 THEN LPP.QTDE * -1 END, 0), ES24 = ISNULL(CASE LPP.TAMANHO WHEN 24 THEN LPP.QTDE * -1 END, 0), 
							ES25 = ISNULL(CASE LPP.TAMANHO WHEN 25 THEN LPP.QTDE * -1 END, 0), ES26 = ISNULL(CASE LPP.TAMANHO WHEN 26 THEN LPP.QTDE * -1 END, 0), 
							ES27 = ISNULL(CASE LPP.TAMANHO WHEN 27 THEN LPP.QTDE * -1 END, 0), ES28 = ISNULL(CASE LPP.TAMANHO WHEN 28 THEN LPP.QTDE * -1 END, 0), 
							ES29 = ISNULL(CASE LPP.TAMANHO WHEN 29 THEN LPP.QTDE * -1 END, 0), ES30 = ISNULL(CASE LPP.TAMANHO WHEN 30 THEN LPP.QTDE * -1 END, 0), 
							ES31 = ISNULL(CASE LPP.TAMANHO WHEN 31 THEN LPP.QTDE * -1 END, 0), ES32 = ISNULL(CASE LPP.TAMANHO WHEN 32 THEN LPP.QTDE * -1 END, 0), 
							ES33 = ISNULL(CASE LPP.TAMANHO WHEN 33 THEN LPP.QTDE * -1 END, 0), ES34 = ISNULL(CASE LPP.TAMANHO WHEN 34 THEN LPP.QTDE * -1 END, 0), 
							ES35 = ISNULL(CASE LPP.TAMANHO WHEN 35 THEN LPP.QTDE * -1 END, 0), ES36 = ISNULL(CASE LPP.TAMANHO WHEN 36 THEN LPP.QTDE * -1 END, 0), 
							ES37 = ISNULL(CASE LPP.TAMANHO WHEN 37 THEN LPP.QTDE * -1 END, 0), ES38 = ISNULL(CASE LPP.TAMANHO WHEN 38 THEN LPP.QTDE * -1 END, 0), 
							ES39 = ISNULL(CASE LPP.TAMANHO WHEN 39 THEN LPP.QTDE * -1 END, 0), ES40 = ISNULL(CASE LPP.TAMANHO WHEN 40 THEN LPP.QTDE * -1 END, 0), 
							ES41 = ISNULL(CASE LPP.TAMANHO WHEN 41 THEN LPP.QTDE * -1 END, 0), ES42 = ISNULL(CASE LPP.TAMANHO WHEN 42 THEN LPP.QTDE * -1 END, 0), 
							ES43 = ISNULL(CASE LPP.TAMANHO WHEN 43 THEN LPP.QTDE * -1 END, 0), ES44 = ISNULL(CASE LPP.TAMANHO WHEN 44 THEN LPP.QTDE * -1 END, 0), 
							ES45 = ISNULL(CASE LPP.TAMANHO WHEN 45 THEN LPP.QTDE * -1 END, 0), ES46 = ISNULL(CASE LPP.TAMANHO WHEN 46 THEN LPP.QTDE * -1 END, 0), 
							ES47 = ISNULL(CASE LPP.TAMANHO WHEN 47 THEN LPP.QTDE * -1 END, 0), ES48 = ISNULL(CASE LPP.TAMANHO WHEN 48 THEN LPP.QTDE * -1 END, 0),
							TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
							TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
							TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48
						FROM 
							LOJA_PEDIDO_PRODUTO LPP 
							JOIN LOJAS_VAREJO F ON F.CODIGO_FILIAL = LPP.CODIGO_FILIAL_ORIGEM
							LEFT JOIN LOJA_PEDIDO_VENDA B ON B.PEDIDO = LPP.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
							JOIN LOJA_PEDIDO C ON C.PEDIDO = LPP.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
                            JOIN PRODUTOS_BARRA PB ON LPP.PRODUTO = PB.PRODUTO AND LPP.COR_PRODUTO = PB.COR_PRODUTO AND LPP.TAMANHO = PB.TAMANHO
							LEFT JOIN ESTOQUE_PRODUTOS EP on LPP.PRODUTO = EP.produto and LPP.COR_PRODUTO = EP.COR_PRODUTO and LPP.CODIGO_FILIAL_ORIGEM = EP.FILIAL
							JOIN PRODUTOS P ON LPP.PRODUTO = P.PRODUTO
							JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
							JOIN PRODUTO_CORES PC ON LPP.PRODUTO = PC.PRODUTO AND LPP.COR_PRODUTO = PC.COR_PRODUTO
						WHERE (PB.PRODUTO = '{1}')
							AND B.PEDIDO IS NULL
							AND (LPP.CANCELADO = 0 AND C.CANCELADO = 0)
							AND LPP.PEDIDO< 0
							AND C.TIPO_PEDIDO = 3
							AND F.CODIGO_FILIAL = '{2}' 
						GROUP BY 
							LPP.TAMANHO, LPP.QTDE, TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
							TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
							TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48,
							LPP.PRODUTO,PC.DESC_COR_PRODUTO,LPP.COR_PRODUTO,EP.ULTIMA_SAIDA,EP.ULTIMA_ENTRADA,F.FILIAL
                        ) A 
                        JOIN ESTOQUE_PRODUTOS EP ON A.PRODUTO = EP.PRODUTO AND A.COR_PRODUTO = EP.COR_PRODUTO AND A.FILIAL = EP.FILIAL
                        GROUP BY 
                            A.PRODUTO, A.DESC_COR_PRODUTO, A.COR_PRODUTO, A.TAMANHO_1, A.TAMANHO_2, A.TAMANHO_3, A.TAMANHO_4, A.TAMANHO_5, A.TAMANHO_6, A.TAMANHO_7, A.TAMANHO_8, A.TAMANHO_9, A.TAMANHO_10, A.TAMANHO_11, A.TAMANHO_12, A.TAMANHO_13, A.TAMANHO_14, A.TAMANHO_15, A.TAMANHO_16, 
		                     A.TAMANHO_17, A.TAMANHO_18, A.TAMANHO_19, A.TAMANHO_20, A.TAMANHO_21, A.TAMANHO_22, A.TAMANHO_23, A.TAMANHO_24, A.TAMANHO_25, A.TAMANHO_26, A.TAMANHO_27, A.TAMANHO_28, A.TAMANHO_29, A.TAMANHO_30, A.TAMANHO_31, A.TAMANHO_32, 
		                     A.TAMANHO_33, A.TAMANHO_34, A.TAMANHO_35, A.TAMANHO_36, A.TAMANHO_37, A.TAMANHO_38, A.TAMANHO_39, A.TAMANHO_40, A.TAMANHO_41, A.TAMANHO_42, A.TAMANHO_43, A.TAMANHO_44, A.TAMANHO_45, A.TAMANHO_46, A.TAMANHO_47, A.TAMANHO_48,
		                     ULTIMA_SAIDA, ULTIMA_ENTRADA", query, EscapeSql(produto), EscapeSql(_manager.Config.CodLoja));


			return query;
		}

		/// <summary>
		/// Retorna a query base de busca dos estoques
		/// </summary>
		public string GetQueryByFilial(string produto, string filial)
		{
			// Narrows GetQueryByFilial(filial) by product using the same wrapper as
			// GetQuery(produto). No order lines are subtracted here, so the quantities are
			// physical stock only, one row per stock record per store.
			string query = GetQueryByFilial(filial);

			string filter = string.Empty;

			// A whitespace-only produto counts as absent, so only the store filter, if any,
			// applies.
			if (!string.IsNullOrWhiteSpace(produto)) filter += string.Format("produto = '{0}' ", EscapeSql(produto));

			if (!string.IsNullOrWhiteSpace(filter))
				query = string.Format(@"select * from ({0}) subwhere where {1}", query, filter);

			return query;
		}

		/// <summary>
		/// Retorna a query base de busca dos estoques
		/// </summary>
		public string GetQuery(string produto, string cor)
		{
			// Filters the base GetQuery() result for the configured store by product, color or
			// both. Unlike GetQuery(produto), it does not subtract open order lines.
			string query = GetQuery();

			string filter = string.Empty;

			// Each condition starts with "and " so that either one or both can be appended; the
			// leading "and " is removed below.
			if (!string.IsNullOrWhiteSpace(produto)) filter += string.Format("and produto = '{0}' ", EscapeSql(produto));
			if (!string.IsNullOrWhiteSpace(cor)) filter += string.Format("and cor_produto = '{0}' ", EscapeSql(cor));

			if (!string.IsNullOrWhiteSpace(filter))
			{
				// Substring(4) removes the four characters "and " from whichever condition came
				// first. Example: produto A1 and cor 02 give "and produto = 'A1' and cor_produto =
				// '02' ", which becomes "produto = 'A1' and cor_produto = '02' ". With only the
				// color, the result is "cor_produto = '02' ".
				filter = filter.Substring(4);
				query = string.Format(@"select * from ({0}) subwhere where {1}", query, filter);
			}

			return query;
		}

		/// <summary>
		/// Retorna todos os estoques da loja
		/// </summary>
		public List<EstoqueProduto> GetAll()
		{
			// Returns physical stock records of the configured store for all products, one
			// EstoqueProduto per stock row.
			string query = GetQuery();

			// The table from SqlQuery goes straight to ConvertData, which requires every ES and
			// TAMANHO column projected by GetQuery().
			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques da loja
		/// </summary>
		public List<EstoqueProduto> GetAll(string produto)
		{
			// Returns stock for the configured store, optionally for one product, with open type-3
			// order lines subtracted through GetQuery(produto).
			string query = GetQuery(produto);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques da filial
		/// </summary>
		public List<EstoqueProduto> GetAllByFilial(string produto, string filial)
		{
			// Returns physical stock only. With an empty filial it covers every store, with one
			// entry per store record.
			string query = GetQueryByFilial(produto, filial);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques somados ao estoque em trânsito
		/// </summary>
		public List<EstoqueProduto> GetTransitoEstoque(string produto)
		{
			// Returns stock plus transit quantities for one product, or for all products when
			// produto is null or empty, summed across all stores because no store filter is
			// passed.
			string query = GetQueryTransitoEstoque(produto, null);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques da filial somados ao estoque em trânsito
		/// </summary>
		public List<EstoqueProduto> GetTransitoEstoqueByFilial(string produto, string filial)
		{
			// Returns the same stock-plus-transit sums, limited to stock records of the given
			// store when filial is not empty.
			string query = GetQueryTransitoEstoque(produto, filial);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques da loja
		/// </summary>
		public List<EstoqueProduto> GetAll(string produto, string cor)
		{
			// Returns physical stock of the configured store filtered by product and/or color;
			// open orders are not subtracted.
			string query = GetQuery(produto, cor);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques disponíveis da loja
		/// </summary>
		public List<EstoqueProduto> GetAll(string produto, DateTime? data)
		{
			// Returns available stock, meaning physical stock minus open type-3 orders, for the
			// configured store. Both the product and the date filter are optional.
			string query = GetQueryDisponivel(produto, data);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna os estoques disponíveis da loja
		/// </summary>
		public List<EstoqueProduto> GetAllDisponivel(string produto)
		{
			// Returns available stock per color for one product in the configured store; rows have
			// an empty Cor because no color description is selected.
			string query = GetQueryDisponivel(produto);

			List<EstoqueProduto> estoques = ConvertData(_manager.SqlQuery(query));

			return estoques;
		}

		/// <summary>
		/// Retorna o estoque disponível do produto e cor na loja
		/// </summary>
		public EstoqueProduto GetAllDisponivel(string produto, string cor)
		{
			// Works like GetQueryDisponivel(produto) restricted to one color. The middle SELECT
			// aggregates without GROUP BY, so it yields exactly one row of totals, all zero when
			// nothing matches. That row reaches the result only if the product exists in PRODUTOS
			// with a grade row. Placeholders: {0} is the configured store, {1} is the product and
			// {2} is the color.
			string query = string.Format(@"SELECT A.*,
				    TAMANHO_1, TAMANHO_2, TAMANHO_3, TAMANHO_4, TAMANHO_5, TAMANHO_6, TAMANHO_7, TAMANHO_8, TAMANHO_9, TAMANHO_10, TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, 
				    TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, TAMANHO_31, TAMANHO_32, 
				    TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48
				    FROM (
                    SELECT 
                        ESTOQUE = ISNULL(SUM(ESTOQUE),0), 
				        ES1  = ISNULL(SUM(ES1 ), 0), ES2  = ISNULL(SUM(ES2 ), 0), ES3  = ISNULL(SUM(ES3 ), 0), ES4  = ISNULL(SUM(ES4 ), 0), ES5  = ISNULL(SUM(ES5 ), 0), ES6  = ISNULL(SUM(ES6 ), 0), ES7  = ISNULL(SUM(ES7 ), 0), ES8  = ISNULL(SUM(ES8 ), 0), ES9  = ISNULL(SUM(ES9 ), 0),
				        ES10 = ISNULL(SUM(ES10), 0), ES11 = ISNULL(SUM(ES11), 0), ES12 = ISNULL(SUM(ES12), 0), ES13 = ISNULL(SUM(ES13), 0), ES14 = ISNULL(SUM(ES14), 0), ES15 = ISNULL(SUM(ES15), 0), ES16 = ISNULL(SUM(ES16), 0), ES17 = ISNULL(SUM(ES17), 0), ES18 = ISNULL(SUM(ES18), 0), ES19 = ISNULL(SUM(ES19), 0),
				        ES20 = ISNULL(SUM(ES20), 0), ES21 = ISNULL(SUM(ES21), 0), ES22 = ISNULL(SUM(ES22), 0), ES23 = ISNULL(SUM(ES23), 0), ES24 = ISNULL(SUM(ES24), 0), ES25 = ISNULL(SUM(ES25), 0), ES26 = ISNULL(SUM(ES26), 0), ES27 = ISNULL(SUM(ES27), 0), ES28 = ISNULL(SUM(ES28), 0), ES29 = ISNULL(SUM(ES29), 0),
				        ES30 = ISNULL(SUM(ES30), 0), ES31 = ISNULL(SUM(ES31), 0), ES32 = ISNULL(SUM(ES32), 0), ES33 = ISNULL(SUM(ES33), 0), ES34 = ISNULL(SUM(ES34), 0), ES35 = ISNULL(SUM(ES35), 0), ES36 = ISNULL(SUM(ES36), 0), ES37 = ISNULL(SUM(ES37), 0), ES38 = ISNULL(SUM(ES38), 0), ES39 = ISNULL(SUM(ES39), 0),
				        ES40 = ISNULL(SUM(ES40), 0), ES41 = ISNULL(SUM(ES41), 0), ES42 = ISNULL(SUM(ES42), 0), ES43 = ISNULL(SUM(ES43), 0), ES44 = ISNULL(SUM(ES44), 0), ES45 = ISNULL(SUM(ES45), 0), ES46 = ISNULL(SUM(ES46), 0), ES47 = ISNULL(SUM(ES47), 0), ES48 = ISNULL(SUM(ES48), 0)
			            FROM
			            (
				            -- ESTOQUE FISICO
				            SELECT
                                ESTOQUE, 
                                ES1, ES2, ES3, ES4, ES5, ES6, ES7, ES8, ES9, ES10, ES11, ES12, 
					            ES13, ES14, ES15, ES16, ES17, ES18, ES19, ES20, ES21, ES22, ES23, ES24, 
					            ES25, ES26, ES27, ES28, ES29, ES30, ES31, ES32, ES33, ES34, ES35, ES36, 
					            ES37, ES38, ES39, ES40, ES41, ES42, ES43, ES44, ES45, ES46, ES47, ES48
					            FROM ESTOQUE_PRODUTOS EP
						            JOIN LOJAS_VAREJO F ON EP.FILIAL = F.FILIAL
					            WHERE
						            1 = 1
						            AND EP.PRODUTO = '{1}'
						            AND EP.COR_PRODUTO = '{2}'
						            AND F.CODIGO_FILIAL = '{0}'

			            UNION ALL

				            -- PEDIDOS NAO VENDA
				            SELECT
					            SUM(LPP.QTDE * -1),
					            SUM(CASE WHEN LPP.TAMANHO = '1' THEN LPP.QTDE * -1 ELSE 0 END),  
					            SUM(CASE WHEN LPP.TAMANHO = '2' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '3' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '4' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '5' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '6' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '7' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '8' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '9' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '10' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '11' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '12' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '13' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '14' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '15' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '16' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '17' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '18' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '19' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '20' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '21' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '22' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '23' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '24' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '25' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '26' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '27' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '28' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '29' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '30' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '31' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '32' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '33' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '34' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '35' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '36' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '37' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '38' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '39' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '40' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '41' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '42' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '43' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '44' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '45' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '46' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '47' THEN LPP.QTDE * -1 ELSE 0 END),
					            SUM(CASE WHEN LPP.TAMANHO = '48' THEN LPP.QTDE * -1 ELSE 0 END)
					            FROM LOJA_PEDIDO_PRODUTO LPP
						            JOIN LOJAS_VAREJO F		    	ON F.CODIGO_FILIAL = LPP.CODIGO_FILIAL_ORIGEM
						            LEFT JOIN LOJA_PEDIDO_VENDA B	ON B.PEDIDO = LPP.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
						            JOIN LOJA_PEDIDO C		    	ON C.PEDIDO = LPP.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
					            WHERE
						            B.PEDIDO IS NULL
						            AND LPP.CANCELADO = 0 
						            AND C.CANCELADO = 0
						            AND C.TIPO_PEDIDO = 3
						            AND LPP.PRODUTO = '{1}'
						            AND LPP.COR_PRODUTO = '{2}'
						            AND F.CODIGO_FILIAL = '{0}'
			            ) C 
							    ) A
                    JOIN PRODUTOS P ON P.PRODUTO = '{1}'
                    JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE", EscapeSql(this._manager.Config.CodLoja), EscapeSql(produto), EscapeSql(cor));

			// FirstOrDefault returns null when the query yields no row, for example when the
			// product code has no PRODUTOS row or no grade. Callers have to handle a null result.
			EstoqueProduto estoque = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

			return estoque;
		}

		/// <summary>
		/// Retorna o estoque disponível do produto, cor e tamanho na loja
		/// </summary>
		public int GetDisponivel(string produto, string cor, int posicao)
		{
			// posicao is written into the SQL twice: as the column suffix in ES{3} (5 gives ES5)
			// and as the quoted text compared with LPP.TAMANHO ('5'). It is an int, so it is
			// formatted without quoting or escaping, and it should lie in 1..48 like the ES
			// columns. The result is ESk summed over the matching stock rows, plus the negated
			// quantity of open type-3 lines with PEDIDO < 0 in that size. Example: ES5 = 4 and an
			// open line of 1 give 3; the result is negative when orders exceed stock.
			string query = string.Format(@"SELECT ISNULL(SUM(ESTOQUE),0) 
                    FROM
					(
						-- ESTOQUE FISICO
						SELECT
							ESTOQUE = ES{3}
							FROM ESTOQUE_PRODUTOS EP
								JOIN LOJAS_VAREJO F ON EP.FILIAL = F.FILIAL
							WHERE EP.PRODUTO = '{1}'
								AND EP.COR_PRODUTO = '{2}'
								AND F.CODIGO_FILIAL = '{0}'
						UNION ALL
						-- PEDIDOS NAO VENDA
						SELECT
							ABATE_ESTOQUE = SUM(LPP.QTDE * -1)
							FROM LOJA_PEDIDO_PRODUTO LPP
								JOIN LOJAS_VAREJO F ON F.CODIGO_FILIAL = LPP.CODIGO_FILIAL_ORIGEM
								LEFT JOIN LOJA_PEDIDO_VENDA B ON B.PEDIDO = LPP.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
								JOIN LOJA_PEDIDO C ON C.PEDIDO = LPP.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
							WHERE
								B.PEDIDO IS NULL
								AND LPP.TAMANHO = '{3}'
								AND (LPP.CANCELADO = 0 AND C.CANCELADO = 0)
								AND LPP.PEDIDO< 0
								AND C.TIPO_PEDIDO = 3
								AND LPP.PRODUTO = '{1}'
								AND LPP.COR_PRODUTO = '{2}'
								AND F.CODIGO_FILIAL = '{0}'
					) C 
					", EscapeSql(this._manager.Config.CodLoja), EscapeSql(produto), EscapeSql(cor), posicao);

			// The outer ISNULL(SUM(...),0) aggregates without GROUP BY, so the query always
			// returns one number, 0 when nothing matches. Convert.ToInt32 converts that scalar.
			int estoque = Convert.ToInt32(_manager.SqlQueryUniq(query));

			return estoque;
		}

		/// <summary>
		/// Retorna o estoque disponível do código de barras ou produto na loja
		/// </summary>
		public int GetDisponivel(string codigoBarra)
		{
			// The argument is matched against both PRODUTOS_BARRA.CODIGO_BARRA and
			// PRODUTOS_BARRA.PRODUTO. The physical branch joins barcode rows on product and color
			// only, then picks the ES column named by the barcode's size. A product-code match
			// therefore adds each barcode's size column: barcodes for sizes 1 and 2 with ES1 = 3
			// and ES2 = 4 give 7, while the size-1 barcode alone gives 3. A barcode size outside
			// 1..48 makes the CASE null, which SUM ignores. The order branch also joins on size,
			// so each open line meets only barcodes of its own size.
			string query = string.Format(@"SELECT ISNULL(SUM(ESTOQUE),0) 
                    FROM
					(
						-- ESTOQUE FISICO
						SELECT
	                        ESTOQUE = 
		                        case pb.tamanho 
			                        when 1 then es1 when 2 then es2 when 3 then es3 when 4 then es4 when 5 then es5 when 6 then es6 when 7 then es7 when 8 then es8 when 9 then es9 when 10 then es10 
			                        when 11 then es11 when 12 then es12 when 13 then es13 when 14 then es14 when 15 then es15 when 16 then es16 when 17 then es17 when 18 then es18 when 19 then es19 when 20 then es20 
			                        when 21 then es21 when 22 then es22 when 23 then es23 when 24 then es24 when 25 then es25 when 26 then es26 when 27 then es27 when 28 then es28 when 29 then es29 when 30 then es30 
			                        when 31 then es31 when 32 then es32 when 33 then es33 when 34 then es34 when 35 then es35 when 36 then es36 when 37 then es37 when 38 then es38 when 39 then es39 when 40 then es40 
			                        when 41 then es41 when 42 then es42 when 43 then es43 when 44 then es44 when 45 then es45 when 46 then es46 when 47 then es47 when 48 then es48 
		                        end
							FROM ESTOQUE_PRODUTOS EP
								JOIN LOJAS_VAREJO F ON EP.FILIAL = F.FILIAL
                                JOIN PRODUTOS_BARRA PB ON EP.PRODUTO = PB.PRODUTO AND EP.COR_PRODUTO = PB.COR_PRODUTO
							WHERE (PB.CODIGO_BARRA = '{1}' OR PB.PRODUTO = '{1}')
								AND F.CODIGO_FILIAL = '{0}'
						UNION ALL
						-- PEDIDOS NAO VENDA
						SELECT
							ABATE_ESTOQUE = SUM(LPP.QTDE * -1)
							FROM LOJA_PEDIDO_PRODUTO LPP
								JOIN LOJAS_VAREJO F ON F.CODIGO_FILIAL = LPP.CODIGO_FILIAL_ORIGEM
								LEFT JOIN LOJA_PEDIDO_VENDA B ON B.PEDIDO = LPP.PEDIDO AND B.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
								JOIN LOJA_PEDIDO C ON C.PEDIDO = LPP.PEDIDO AND C.CODIGO_FILIAL_ORIGEM = LPP.CODIGO_FILIAL_ORIGEM
                                JOIN PRODUTOS_BARRA PB ON LPP.PRODUTO = PB.PRODUTO AND LPP.COR_PRODUTO = PB.COR_PRODUTO AND LPP.TAMANHO = PB.TAMANHO
							WHERE (PB.CODIGO_BARRA = '{1}' OR PB.PRODUTO = '{1}')
								AND B.PEDIDO IS NULL
								AND (LPP.CANCELADO = 0 AND C.CANCELADO = 0)
								AND LPP.PEDIDO< 0
								AND C.TIPO_PEDIDO = 3
								AND F.CODIGO_FILIAL = '{0}'
					) C 
					", EscapeSql(this._manager.Config.CodLoja), EscapeSql(codigoBarra));

			// One row is guaranteed by the outer aggregate, so SqlQueryUniq always has a value, 0
			// when neither branch matches.
			int estoque = Convert.ToInt32(_manager.SqlQueryUniq(query));

			return estoque;
		}

	}
}
