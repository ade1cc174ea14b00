/*
 * Reads and writes store inventories and their per-product counts by building SQL text and running
 * it through a single Manager. Inventory headers come from the base select in Query, optionally
 * filtered by GetQuery, and are mapped to entities by ConvertData. Item rows and movement rows
 * carry 48 size slots: ENn holds a quantity and TAMANHO_n the size name for slot n. Every save
 * first tries an UPDATE and runs an INSERT only when no row was updated. GetMovimentacoes unions
 * exits, entries, sales and exchanges since the inventory's issue date into one table and maps it
 * to Movimentacao objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using jalriren.data;
using jalriren.entities;
using jalriren.data.Data;
using Filial = jalriren.entities.Filial;

namespace jalriren.libvloja
{
    /// <summary>
    /// Every query and command goes through _manager, so all reads and writes use whatever
    /// connection and configuration that Manager holds.
    /// </summary>
    public class Inventario : IInventario
    {
        /// <summary>
        /// Set once in the constructor and never replaced; it is used for queries, commands and, in
        /// DeleteItemByInventario, the configured store name.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Chains to the other constructor with a freshly created Manager, so this instance does
        /// not share a Manager with any other caller.
        /// </summary>
        public Inventario()
            : this(new Manager())
        {
        }

        public Inventario(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// D'AGUA becomes D''AGUA; null stays null, and string.Format renders it as an empty
        /// string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one UNION ALL of four blocks labelled Saida, Entrada, Venda and Troca for a
        /// single inventory, limited to rows dated from the inventory's EMISSAO onward. Every block
        /// must return the same column list for the union to work: TIPO, PRODUTO, DESC_PRODUTO,
        /// DESC_COR_PRODUTO, qnt, then EN1..EN48, then TAMANHO_1..TAMANHO_48.
        /// </summary>
        private string CreateQueryMovimentacoes(string nomeFilial, string codigoInventario)
        {
            // Placeholders: {0} and {4} are the 48 summed EN columns for exits and entries, {1} is
            // the 48 size-name columns (also used in GROUP BY), {2} is the branch name matched
            // with LIKE '%...%', so a partial name matches, {3} is the inventory code, and {5} and
            // {6} are correlated subqueries. Those subqueries end in a comma, which is why {5} and
            // {6} are not followed by one. Venda keeps only LPP.QTDE > 0 and Troca only LPP.QTDE <
            // 0, so a pedido line falls into at most one of them.
            return string.Format(@"select	TIPO = 'Saida',
		                                    IP.PRODUTO, 
		                                    P.DESC_PRODUTO, 
		                                    PC.DESC_COR_PRODUTO,
                                            sum(LSP.QTDE_SAIDA) as qnt, 
		                                    {0}, 
	                                        {1} 
			                             from INVENTARIO I
			                                    inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
			                                    inner join LOJA_SAIDAS LS on LS.FILIAL = IP.FILIAL and LS.EMISSAO >= I.EMISSAO
			                                    inner join LOJA_SAIDAS_PRODUTO LSP on LSP.ROMANEIO_PRODUTO = ls.ROMANEIO_PRODUTO and LSP.FILIAL = IP.FILIAL and LSP.COR_PRODUTO = ip.COR_PRODUTO and LSP.PRODUTO = IP.PRODUTO
			                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
			                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
			                                    inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
		                                  where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}'
                                                group by I.EMISSAO, IP.PRODUTO, PC.COR, DESC_PRODUTO, PC.DESC_COR_PRODUTO, {1} 
                                    union all
                                     select 
		                                TIPO = 'Entrada',
		                                        IP.PRODUTO, 
		                                        P.DESC_PRODUTO, 
		                                        PC.DESC_COR_PRODUTO, 
		                                        sum(LE.QTDE_TOTAL) as qnt,
                                                {4}, 
	                                            {1} 
	                                    from LOJA_ENTRADAS le
			                                    inner join INVENTARIO i on le.EMISSAO>= i.emissao
			                                    inner join INVENTARIO_PRODUTO ip on i.CODIGO_INVENTARIO = ip.CODIGO_INVENTARIO and i.FILIAL = ip.FILIAL
			                                    inner join LOJA_ENTRADAS_PRODUTO lep on le.ROMANEIO_PRODUTO = lep.ROMANEIO_PRODUTO and le.FILIAL = lep.FILIAL and lep.PRODUTO = ip.PRODUTO
			                                    inner join FILIAIS f on f.FILIAL = i.FILIAL
			                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
			                                    inner join PRODUTOS_TAMANHOS PT ON p.GRADE = PT.GRADE
			                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
			                                    where i.CODIGO_INVENTARIO = '{3}' and i.FILIAL like '%{2}%'
			                                    group by I.EMISSAO, IP.PRODUTO, PC.COR, DESC_PRODUTO, PC.DESC_COR_PRODUTO, {1}
                                    union all
                                    select	TIPO = 'Venda',
                                            IP.PRODUTO, 
                                            P.DESC_PRODUTO, 
                                            PC.DESC_COR_PRODUTO,
                                            sum(LPP.QTDE) as qnt, 
                                            {5}
                                            {1}
                                         from INVENTARIO I
			                                    inner join FILIAIS F on F.FILIAL = I.FILIAL
                                                inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
                                                inner join LOJA_PEDIDO LP on LP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LP.DATA >= I.EMISSAO
                                                inner join LOJA_PEDIDO_PRODUTO LPP on LPP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LPP.COR_PRODUTO = ip.COR_PRODUTO and LPP.PRODUTO = IP.PRODUTO
                                                inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
                                                inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
                                                inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                          where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}' and LP.DATA > I.EMISSAO and LPP.QTDE > 0
                                                group by I.EMISSAO, IP.PRODUTO, DESC_PRODUTO, PC.COR, PC.DESC_COR_PRODUTO, {1} 
                                        union all
                                        select	TIPO = 'Troca',
                                                IP.PRODUTO, 
                                                P.DESC_PRODUTO, 
                                                PC.DESC_COR_PRODUTO,
                                                sum(LPP.QTDE) as qnt, 
                                                {6}
                                                {1}
                                             from INVENTARIO I
			                                        inner join FILIAIS F on F.FILIAL = I.FILIAL
                                                    inner join INVENTARIO_PRODUTO IP on IP.FILIAL = I.FILIAL and IP.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO
                                                    inner join LOJA_PEDIDO LP on LP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LP.DATA >= I.EMISSAO
                                                    inner join LOJA_PEDIDO_PRODUTO LPP on LPP.CODIGO_FILIAL_ORIGEM = F.COD_FILIAL and LPP.COR_PRODUTO = ip.COR_PRODUTO and LPP.PRODUTO = IP.PRODUTO
                                                    inner join PRODUTOS P on IP.PRODUTO = p.PRODUTO 
                                                    inner join PRODUTO_CORES PC on PC.COR = IP.COR_PRODUTO and pc.PRODUTO = P.PRODUTO
                                                    inner join PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                              where IP.FILIAL like '%{2}%' and IP.CODIGO_INVENTARIO = '{3}' and LP.DATA > I.EMISSAO and LPP.QTDE < 0
                                                    group by I.EMISSAO, IP.PRODUTO, DESC_PRODUTO, PC.COR, PC.DESC_COR_PRODUTO, {1}",
                                            CreateSizeFields("sum(LSP.EN{0}) AS EN{0}"),
                                            CreateSizeFields("PT.TAMANHO_{0}"),
                                            EscapeSql(nomeFilial), EscapeSql(codigoInventario), CreateSizeFields("sum(LEP.EN{0}) AS EN{0}"),
                                            getSubQueryVenda(),
                                            getSubQueryTroca()
                                       );
        }

        /// <summary>
        /// Turns each result row into a Movimentacao and reads size slots 1 to 48 from the matching
        /// TAMANHO_n and ENn columns. This requires the query to return all 96 of those columns.
        /// </summary>
        public List<Movimentacao> ConvertDataMovimentacao(TableControl source)
        {
            List<Movimentacao> list = new List<Movimentacao>();
            // Select() with no filter returns every row of the table in its stored order, so the
            // list follows the order of the SQL result.
            foreach (var item in source.DataTable.Select().ToList())
            {
                // Textual columns are right-trimmed, which removes padding from fixed-width CHAR
                // values.
                var movimentacao = new Movimentacao(
                        item["TIPO"]?.ToString().TrimEnd(),
                        item["PRODUTO"]?.ToString().TrimEnd(),
                        item["DESC_PRODUTO"]?.ToString().TrimEnd(),
                        item["DESC_COR_PRODUTO"]?.ToString().TrimEnd());

                // The bound i < 49 gives slots 1..48, matching the 48 columns produced by
                // CreateSizeFields and ConvertLineToColumnSize.
                for (int i = 1; i < 49; i++)
                {
                    // The nested initializer Tamanho = { Nome = ... } sets Nome on the Tamanho
                    // object that TamanhoInventario already holds and does not create a new one,
                    // so that property must be non-null after construction. Posicao is not set
                    // here, unlike in GetItens.
                    var tamanhoInventario = new TamanhoInventario
                        {
                            Tamanho =
                                {
                                    Nome =
                                        item["TAMANHO_" + i]?.ToString().TrimEnd()
                                }
                        };
                    // ENn carries the quantity for the size in slot n. In the Venda and Troca
                    // blocks it comes from a subquery, so it can be NULL when no pedido line
                    // matches that size.
                    tamanhoInventario.Quantidade = item["EN" + i]?.ToInt32(0);
                    // Slots whose quantity equals zero are left out, so a movement lists only the
                    // sizes that actually moved.
                    if (tamanhoInventario.Quantidade != 0)
                    movimentacao.TamanhoInventario.Add(tamanhoInventario);
                }

                list.Add(movimentacao);
            }

            return list;
        }
        /// <summary>
        /// Uses the inventory's branch name and code as the only inputs. inventario.Filial must not
        /// be null because its Nome is read.
        /// </summary>
        public List<Movimentacao> GetMovimentacoes(entities.Inventario inventario)
        {
            var query = CreateQueryMovimentacoes(inventario.Filial.Nome, inventario.Codigo);

            return ConvertDataMovimentacao(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Repeats the given format for slots 1 to 48 and joins the results with ", ", with no
        /// trailing comma. For example, "PT.TAMANHO_{0}" becomes "PT.TAMANHO_1, PT.TAMANHO_2, ...,
        /// PT.TAMANHO_48". Every {0} in the pattern takes the slot number, so "sum(LSP.EN{0}) AS
        /// EN{0}" yields "sum(LSP.EN1) AS EN1, ...".
        /// </summary>
        private string CreateSizeFields(string baseStringField)
        {
            var fields = new StringBuilder();
            // The separator is appended to the pattern itself, so slots 1..47 carry it and slot 48
            // is written separately without it.
            string stringField = baseStringField + ", ";
            for (int i = 1; i < 48; i++)
            {

                fields.AppendFormat(stringField, i);
            }

            // Without this last call the list would stop at slot 47 and end in a dangling comma.
            fields.AppendFormat(baseStringField, 48);

            return fields.ToString();
        }

        /// <summary>
        /// Returns 48 scalar subqueries, one per size slot, each summing positive QTDE for the
        /// row's product and color included after the inventory's EMISSAO. The result ends with a
        /// comma because the {1} size-name list follows directly in the SELECT.
        /// </summary>
        public string  getSubQueryVenda()

        {

            // The subquery refers to i, ip and PC, the aliases of the outer Venda block, so it
            // only works inside that block of CreateQueryMovimentacoes.
            var subLPPVenda = "(select sum(QTDE) from LOJA_PEDIDO_PRODUTO subLPP WHERE subLPP.DATA_INCLUSAO > i.EMISSAO and PRODUTO = ip.PRODUTO and QTDE > 0 and TAMANHO = {0}  and COR = PC.COR)  AS EN{0},";
            var subLPPVendaLoop = ConvertLineToColumnSize(subLPPVenda);
            return subLPPVendaLoop;
        }

        /// <summary>
        /// Same construction as getSubQueryVenda, but it sums negative QTDE. Returns and exchanges
        /// therefore give negative ENn totals.
        /// </summary>
        public string getSubQueryTroca()

        {

            var subLPPTroca = "(select sum(QTDE) from LOJA_PEDIDO_PRODUTO subLPP WHERE subLPP.DATA_INCLUSAO > i.EMISSAO and PRODUTO = ip.PRODUTO and QTDE < 0 and TAMANHO = {0}  and COR = PC.COR)  AS EN{0},";
            var subLPPTrocaLoop = ConvertLineToColumnSize(subLPPTroca);
            return subLPPTrocaLoop;
        }
        /// <summary>
        /// Unlike CreateSizeFields, it appends the pattern unchanged for slots 1..48 with no
        /// separator. The pattern must carry its own trailing comma, which means the output always
        /// ends with a comma.
        /// </summary>
        private string ConvertLineToColumnSize(string internalQuery)
        {

            var fields = new StringBuilder();
            // The bound i < 49 yields exactly 48 subqueries, which keeps the Venda and Troca
            // blocks at the same column count as the other union blocks.
            for (int i = 1; i < 49; i++)
            {

                fields.AppendFormat(internalQuery, i);
            }

            return fields.ToString();
        }

        /// <summary>
        /// Maps rows shaped like the Query property (one inventory joined to its configuration and
        /// retail store) into Inventario entities. COD_FILIAL goes to Filial.Codigo, and NOME_SETOR
        /// and LOCAL go to Setor.
        /// </summary>
        private static List<entities.Inventario> ConvertData(TableControl source)
        {
            return (from item in source.DataTable.Select().ToList()
                    select new entities.Inventario
                    {
                        // Text columns are null-propagated and trimmed. Dates, booleans and the
                        // total go through the conversion helpers, with QTDE_TOTAL falling back to
                        // 0.
                        Codigo = item["CODIGO_INVENTARIO"]?.ToString().TrimEnd(),
                        Filial = new entities.Filial
                                     {
                                         Nome = item["FILIAL"]?.ToString().TrimEnd(),
                                         Codigo = item["COD_FILIAL"]?.ToString().TrimEnd()
                                     },
                        Descricao = item["DESC_INVENTARIO"]?.ToString().TrimEnd(),
                        Emissao = item["EMISSAO"].ToDateTime(),
                        DataAjuste = item["DATA_AJUSTE"].ToDateTimeNullable(),
                        ArquivoContagem = item["ARQUIVO_CONTAGEM"]?.ToString().TrimEnd(),
                        EstoqueAjustado = item["ESTOQUE_AJUSTADO"].ToBoolean(),
                        Notas = item["OBS"]?.ToString().TrimEnd(),
                        Quantidade = item["QTDE_TOTAL"].ToInt32(0),
                        Responsavel = item["RESPONSAVEL"]?.ToString().TrimEnd(),
                        ResponsavelAjuste = item["RESPONSAVEL_AJUSTE"]?.ToString().TrimEnd(),
                        TodosProdutos = item["TODOS_PRODUTOS"].ToBoolean(),
                        ValidoFinalizado = item["VALIDO_E_FINALIZADO"].ToBoolean(),
                        DataFinalizacao = item["DATA_FINALIZACAO"].ToDateTimeNullable(),
                        DataSaldo = item["DATA_SALDO"].ToDateTimeNullable(),
                        Setor =
                            new Setor
                                {
                                    Nome = item["NOME_SETOR"]?.ToString().TrimEnd(),
                                    Codigo = item["LOCAL"]?.ToString().TrimEnd()
                                }
                    }).ToList();
        }

        /// <summary>
        /// The base select for inventory headers. Because it uses inner joins, an inventory is
        /// listed only if it has an INVENTARIO_CONFIGURACAO row, a LOJAS_VAREJO row and a FILIAIS
        /// row for its branch.
        /// </summary>
        private string Query
        {
            get
            {
                return string.Format(@"SELECT 
					I.CODIGO_INVENTARIO, I.FILIAL, LV.CODIGO_FILIAL COD_FILIAL, DESC_INVENTARIO, RESPONSAVEL, EMISSAO, ARQUIVO_CONTAGEM, QTDE_TOTAL, 
					TODOS_PRODUTOS, VALIDO_E_FINALIZADO, OBS, ESTOQUE_AJUSTADO, DATA_AJUSTE, RESPONSAVEL_AJUSTE, 
                    DATA_FINALIZACAO, DATA_SALDO, IC.NOME_SETOR, IC.LOCAL
				    FROM INVENTARIO I
                        JOIN INVENTARIO_CONFIGURACAO IC ON IC.CODIGO_INVENTARIO = I.CODIGO_INVENTARIO AND IC.FILIAL = I.FILIAL
				        JOIN LOJAS_VAREJO LV ON LV.FILIAL = I.FILIAL
                        JOIN FILIAIS F ON F.FILIAL = I.FILIAL");
            }
        }

        /// <summary>
        /// Builds the filter list as a series of " and ..." fragments. When at least one exists, it
        /// wraps Query in a derived table and drops the first five characters, the leading " and ".
        /// Example: only codigo "A1" gives "select * from (Query) as sw where codigo_inventario =
        /// 'A1'". The wrapping lets the filters use bare column names, which inside Query would be
        /// ambiguous because FILIAL exists in four joined tables.
        /// </summary>
        private string GetQuery(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var query = Query;
            string conditionals = string.Empty;

            // The free-text key is matched against the concatenation of code, branch, description
            // and both responsible names. coalesce turns NULL parts into '' so that one NULL
            // column does not make the whole concatenation NULL.
            if (!string.IsNullOrWhiteSpace(chaves))
                conditionals += string.Format(" and codigo_inventario + coalesce(filial, '') + coalesce(desc_inventario, '') + coalesce(responsavel, '') + coalesce(responsavel_ajuste, '') like '{0}'", chaves.ToSqlSearchKey());

            // Code, description and branch are exact-equality filters, unlike the LIKE match on
            // the combined key.
            if (!string.IsNullOrWhiteSpace(codigo))
                conditionals += string.Format(" and codigo_inventario = '{0}'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(descricao))
                conditionals += string.Format(" and desc_inventario = '{0}'", EscapeSql(descricao));

            if (!string.IsNullOrWhiteSpace(filial))
                conditionals += string.Format(" and filial = '{0}'", EscapeSql(filial));

            // Both date bounds are inclusive and are rendered as quoted literals through
            // ToSqlString.
            if (emissaoDe.HasValue)
                conditionals += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                conditionals += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            // With no filters, Query is returned unwrapped, so every inventory matches.
            if (!string.IsNullOrWhiteSpace(conditionals))
                query = string.Format("select * from ({0}) as sw where {1}", query, conditionals.Substring(5));

            return query;
        }

        /// <summary>
        /// Filters the base select on both code and branch name. Returns null when no row matches
        /// and the first mapped row otherwise.
        /// </summary>
        public entities.Inventario Get(string codigo, string filial)
        {
            var sql = string.Format("select * from ({0}) as si where codigo_inventario = '{1}' and filial = '{2}'", Query,
                                    EscapeSql(codigo), EscapeSql(filial));
            // An inventory without a configuration row is not found here, because Query
            // inner-joins INVENTARIO_CONFIGURACAO.
            var result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Deletes one product/color line of one inventory, keyed by inventory code, branch name,
        /// product code and color code. Inventario, Filial, Produto and CorProduto must all be
        /// non-null.
        /// </summary>
        public void DeleteItem(ItemInventario itemInventario)
        {
            string query =
                string.Format(
                    "DELETE FROM INVENTARIO_PRODUTO WHERE CODIGO_INVENTARIO = '{0}' AND FILIAL = '{1}' AND PRODUTO = '{2}' and COR_PRODUTO = '{3}'",
                    EscapeSql(itemInventario.Inventario.Codigo),
                    EscapeSql(itemInventario.Inventario.Filial.Nome),
                    EscapeSql(itemInventario.Produto.Codigo),
                    EscapeSql(itemInventario.CorProduto.Codigo));
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Returns every inventory visible through Query, newest EMISSAO first.
        /// </summary>
        public List<entities.Inventario> GetAll()
        {
            var sql = string.Format("select * from ({0}) so order by EMISSAO desc", Query);
            var result = ConvertData(_manager.SqlQuery(sql));
            return result;
        }

        /// <summary>
        /// Same filters as Count and the paged overload, with no ordering added.
        /// </summary>
        public List<entities.Inventario> GetAll(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var sql = GetQuery(chaves, codigo, descricao, filial, emissaoDe, emissaoAte);
            var result = ConvertData(_manager.SqlQuery(sql));

            return result;
        }

        /// <summary>
        /// Applies the same filters, then asks the manager for one page, ordered by emissao
        /// descending, skipping skip rows and returning up to take rows.
        /// </summary>
        public List<entities.Inventario> GetAll(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte, string sortExpression, int skip, int take)
        {
            var sql = GetQuery(chaves, codigo, descricao, filial, emissaoDe, emissaoAte);
            var result = ConvertData(_manager.SqlQuery(sql, "emissao desc", skip, take));

            return result;
        }

        /// <summary>
        /// Counts the rows the filtered query would return. Because it uses the same GetQuery, it
        /// matches what the paged GetAll pages through.
        /// </summary>
        public int Count(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var sql = GetQuery(chaves, codigo, descricao, filial, emissaoDe, emissaoAte);
            // The filtered query is nested once more as a derived table. ToInt32(0) falls back to
            // 0 when the scalar cannot be converted.
            var result = _manager.SqlQueryUniq(string.Format("select count(0) from ({0}) as sc", sql)).ToInt32(0);

            return result;
        }

        /// <summary>
        /// Loads every product line of one inventory together with its 48 quantities and the size
        /// names of the product's grade.
        /// </summary>
        public List<ItemInventario> GetItens(string codigo, string filial)
        {
            // Stores are matched by CODIGO_FILIAL, looked up from the given branch name. The
            // scalar subquery must return at most one row, or the query fails.
            var query =
                string.Format(@"SELECT 
					CODIGO_INVENTARIO, IP.FILIAL, IP.PRODUTO, COR_PRODUTO, QTDE, 
					EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, 
					EN13, EN14, EN15, EN16, EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, 
					EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, EN33, EN34, EN35, EN36, 
					EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48,
	                PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48 
					FROM INVENTARIO_PRODUTO IP
					    JOIN LOJAS_VAREJO LV ON LV.FILIAL = IP.FILIAL
		                JOIN PRODUTOS P ON IP.PRODUTO = P.PRODUTO
		                JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
					WHERE LV.CODIGO_FILIAL = (SELECT CODIGO_FILIAL FROM lojas_varejo where FILIAL= '{0}') AND IP.CODIGO_INVENTARIO = '{1}'
                    ", EscapeSql(filial), EscapeSql(codigo));

            var tableControl = _manager.SqlQuery(query);
            var result = new List<ItemInventario>();

            foreach (var item in tableControl.DataTable.Select().ToList())
            {
                ItemInventario itemInventario = new ItemInventario
                {
                    Inventario = new entities.Inventario
                    {
                        Codigo = item["CODIGO_INVENTARIO"]?.ToString().TrimEnd(),
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString().TrimEnd()
                        }
                    },
                    Produto = new entities.Produto
                    {
                        Codigo = item["PRODUTO"]?.ToString().TrimEnd()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = item["COR_PRODUTO"]?.ToString().TrimEnd()
                    },
                    Quantidade = item["QTDE"].ToInt32(0),
                    Tamanhos = new List<TamanhoInventario>()
                };

                // Slots run from 1 to 48 inclusive, matching the EN1..EN48 and TAMANHO_1..48
                // columns selected above.
                for (int i = 1; i <= 48; i++)
                {
                    // ToString on a DBNull value gives an empty string, so a NULL size name falls
                    // into the skip below.
                    var tamanhoNome = item[("TAMANHO_" + i)].ToString();
                    // Empty size names, and names containing '.', are not turned into sizes, so
                    // Tamanhos holds only the usable slots of the grade.
                    if (string.IsNullOrWhiteSpace(tamanhoNome) || tamanhoNome.Contains('.'))
                        continue;

                    // Posicao records the slot number. SaveItemInventario later writes the
                    // quantity back to column "EN" + Posicao, so the two methods agree on which
                    // slot holds which size.
                    itemInventario.Tamanhos.Add(
                        new TamanhoInventario
                        {
                            Tamanho = new Tamanho
                            {
                                Nome = tamanhoNome,
                                Posicao = i
                            },
                            Quantidade = item["EN" + i].ToInt32(0)
                        });
                }

                result.Add(itemInventario);
            }


            return result;
        }

        /// <summary>
        /// Upserts the INVENTARIO header keyed by code and branch name, then upserts its
        /// configuration row. item.Filial must not be null, and SaveInventarioConfiguracao also
        /// needs item.Setor.
        /// </summary>
        public void Save(entities.Inventario item)
        {
            var query = new DataQuery("INVENTARIO");

            query.AddColumnItem(new PairColumnValue("CODIGO_INVENTARIO", item.Codigo, true));
            query.AddColumnItem(new PairColumnValue("FILIAL", item.Filial.Nome, true));
            query.AddColumnItem(new PairColumnValue("DESC_INVENTARIO", item.Descricao));
            query.AddColumnItem(new PairColumnValue("RESPONSAVEL", item.Responsavel));
            query.AddColumnItem(new PairColumnValue("EMISSAO", item.Emissao));
            query.AddColumnItem(new PairColumnValue("ARQUIVO_CONTAGEM", item.ArquivoContagem));
            query.AddColumnItem(new PairColumnValue("QTDE_TOTAL", item.Quantidade));
            query.AddColumnItem(new PairColumnValue("VALIDO_E_FINALIZADO", item.ValidoFinalizado));
            // A finalization time is stamped only when the inventory is finished or being
            // cancelled and has no date yet. Otherwise no DATA_FINALIZACAO column is added, and
            // item.DataFinalizacao itself is never written.
            if ((item.ValidoFinalizado || item.Cancelar) && !item.DataFinalizacao.HasValue)
                query.AddColumnItem(new PairColumnValue("DATA_FINALIZACAO", DateTime.Now));
            query.AddColumnItem(new PairColumnValue("OBS", item.Notas));
            query.AddColumnItem(new PairColumnValue("ESTOQUE_AJUSTADO", item.EstoqueAjustado));
            query.AddColumnItem(new PairColumnValue("DATA_AJUSTE", item.DataAjuste));
            query.AddColumnItem(new PairColumnValue("RESPONSAVEL_AJUSTE", item.ResponsavelAjuste));
            query.AddColumnItem(new PairColumnValue("DATA_SALDO", item.DataSaldo));
            query.AddColumnItem(new PairColumnValue("TODOS_PRODUTOS", item.TodosProdutos));
            // The WHERE clause uses the same two keys as the key columns: code AND branch.
            query.AddWhereItem(new PairColumnValue("CODIGO_INVENTARIO", item.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("FILIAL", item.Filial.Nome), Conditional.Equal);

            // Tries the update first. An affected-row count of zero or less means no existing row,
            // so the same column set is inserted instead.
            var uptadeRows = _manager.SqlExecute(query.UpdateString());

            if (uptadeRows <= 0)
            {
                _manager.SqlExecute(query.InsertString());
            }

            // Run after the header is saved. The configuration row is required for the inventory
            // to appear in Query, Get and GetAll, which inner-join INVENTARIO_CONFIGURACAO.
            SaveInventarioConfiguracao(item);
        }

        /// <summary>
        /// Upserts the sector code (LOCAL) and name (NOME_SETOR) for the inventory, using the same
        /// update-then-insert pattern as Save.
        /// </summary>
        private void SaveInventarioConfiguracao(entities.Inventario item)
        {
            var query = new DataQuery("INVENTARIO_CONFIGURACAO");

            query.AddColumnItem(new PairColumnValue("CODIGO_INVENTARIO", item.Codigo, true));
            query.AddColumnItem(new PairColumnValue("FILIAL", item.Filial.Nome, true));
            query.AddColumnItem(new PairColumnValue("LOCAL", item.Setor.Codigo));
            query.AddColumnItem(new PairColumnValue("NOME_SETOR", item.Setor.Nome));
            query.AddWhereItem(new PairColumnValue("CODIGO_INVENTARIO", item.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("FILIAL", item.Filial.Nome), Conditional.Equal);

            var uptadeRows = _manager.SqlExecute(query.UpdateString());

            if (uptadeRows <= 0)
                _manager.SqlExecute(query.InsertString());
        }

        /// <summary>
        /// Upserts one product/color line keyed by inventory code, branch, product and color,
        /// writing QTDE and one ENn column per size.
        /// </summary>
        public void SaveItemInventario(ItemInventario item)
        {
            var query = new DataQuery("INVENTARIO_PRODUTO");
            query.AddColumnItem(new PairColumnValue("CODIGO_INVENTARIO", item.Inventario.Codigo, true));
            query.AddColumnItem(new PairColumnValue("FILIAL", item.Inventario.Filial.Nome, true));
            query.AddColumnItem(new PairColumnValue("PRODUTO", item.Produto.Codigo, true));
            query.AddColumnItem(new PairColumnValue("COR_PRODUTO", item.CorProduto.Codigo, true));
            query.AddColumnItem(new PairColumnValue("QTDE", item.Quantidade));
      
            // Only sizes present in Tamanhos are written, each to "EN" + its Posicao. Slots
            // skipped by GetItens are not part of the statement.
            foreach (var tamanho in item.Tamanhos)
                query.AddColumnItem(new PairColumnValue("EN" + tamanho.Tamanho.Posicao, tamanho.Quantidade));

            query.AddWhereItem(new PairColumnValue("CODIGO_INVENTARIO", item.Inventario.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("FILIAL", item.Inventario.Filial.Nome), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("PRODUTO", item.Produto.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("COR_PRODUTO", item.CorProduto.Codigo), Conditional.Equal);

            // When the update affects no row, the line is inserted with the same columns.
            var updateRows = _manager.SqlExecute(query.UpdateString());

            if (updateRows <= 0)
            {
                _manager.SqlExecute(query.InsertString());
            }
        }

        public List<ItemInventario> GetItensByInventario(Guid id)
        {
            return new List<ItemInventario>();
        }

        /// <summary>
        /// Deletes all product lines of an inventory using SQL parameters. When the inventory has
        /// no Filial, the store name from the manager's configuration is used as the branch.
        /// </summary>
        public void DeleteItemByInventario(entities.Inventario inventario)
        {
            _manager.SqlExecute("DELETE FROM INVENTARIO_PRODUTO WHERE CODIGO_INVENTARIO = @CODIGO_INVENTARIO AND FILIAL = @FILIAL",
                new PairColumnValue("CODIGO_INVENTARIO", inventario.Codigo), new PairColumnValue("FILIAL", inventario.Filial?.Nome ?? _manager.Config.NomeLoja));
        }
    }
}
