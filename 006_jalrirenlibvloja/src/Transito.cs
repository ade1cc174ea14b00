/*
 * Reads and writes store transit records (LOJA_TRANSITO) and their product lines
 * (LOJA_TRANSITO_PRODUTO) by building SQL text and running it through one Manager, scoped to the
 * store whose code is Config.CodLoja. The Query property is the base header select. GetQuery wraps
 * it with optional filters, and Get, GetByNF, GetAll, Count and GetAllPendente wrap that again
 * before ConvertData maps each row to a Transito object graph. The three item readers build their
 * own selects and expand the 48 size columns into Tamanhos lists. Save and SaveItemTransito try an
 * UPDATE and INSERT only when no row changed, and Close and Reopen flip the launched flag that
 * GetAllPendente filters on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;
using jalriren.data;

namespace jalriren.libvloja
{
    /// <summary>
    /// Implements ITransito on top of a single Manager. Store scoping comes from _manager.Config
    /// when each call runs, so the same instance follows any change to that configuration.
    /// </summary>
    public class Transito : ITransito
    {
        /// <summary>
        /// Used by every method, both to run SQL and to read the store code and options from
        /// Config. It is set only in a constructor and never replaced.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Delegates to the other constructor with a new Manager, for callers that have no Manager
        /// of their own.
        /// </summary>
        public Transito()
            : this(new Manager())
        {
        }

        /// <summary>
        /// Stores the given Manager as is, with no null check, so a null argument fails only at the
        /// first query that uses it.
        /// </summary>
        public Transito(Manager pManager)
        {
            // Keeps the caller's Manager, so all SQL from this instance runs through that Manager
            // and its Config.
            _manager = pManager;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. Null input returns null, and string.Format writes a null
        /// argument as an empty string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value?.Replace("'", "''");
        }

		/// <summary>
		/// Maps each row of a header result set to a Transito, with nested Terceiro, TabelaPreco,
		/// Filial, FilialOrigem, TipoMovimentacao, NotaFiscal (with series, kind and NFe key) and
		/// Saida objects. Every column named here must exist in the result set, because the DataRow
		/// indexer throws on an unknown column name; GetByCodigoEntrada selects placeholder columns
		/// for exactly this reason. The ?. guards only a null reference; a database NULL arrives as
		/// DBNull, whose ToString gives an empty string.
		/// </summary>
		private List<entities.Transito> ConvertData(TableControl source)
		{
		    // Select() returns every row of the DataTable in table order, so an empty result gives
		    // an empty list, never null.
		    List<entities.Transito> list = source.DataTable.Select().ToList().Select((item) => new entities.Transito()
		    {
                Codigo = item["ROMANEIO_PRODUTO"]?.ToString().TrimEnd(),
		        Terceiro = new entities.Terceiro()
		        {
                    Nome = item["FORNECEDOR"]?.ToString().Trim(),
		            CNPJ = item["CGC_FORNECEDOR"]?.ToString().TrimEnd()
		        },
		        TabelaPreco = new entities.TabelaPreco()
                {
                    Codigo = item["CODIGO_TAB_PRECO"]?.ToString().TrimEnd(),
                    Nome = item["TABELA"]?.ToString().TrimEnd()
                },
		        Filial = new entities.Filial()
		        {
		            Nome = item["FILIAL"]?.ToString().TrimEnd(),
		            Codigo = item["CODIGO_FILIAL"]?.ToString().TrimEnd()
		        },
                FilialOrigem = new entities.Filial()
                {
                    Nome = item["FILIAL_ORIGEM"]?.ToString().TrimEnd(),
                    Codigo = item["CODIGO_FILIAL_ORIGEM"]?.ToString().TrimEnd()
                },
		        TipoMovimentacao = new entities.TipoMovimentacao()
		        {
		            Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString().TrimEnd(),
		            Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString().TrimEnd()
		        },
                Emissao = item["EMISSAO"].ToDateTime(),
                Notas = item["OBS"]?.ToString().TrimEnd(),
                Responsavel = item["RESPONSAVEL"]?.ToString().TrimEnd(),
                Transferencia = new entities.NotaFiscal()
                {
                    Numero = item["NUMERO_NF_TRANSFERENCIA"]?.ToString().TrimEnd(),
                    Serie = new SerieNF()
                    {
                        Codigo = item["SERIE_NF_ENTRADA"]?.ToString().TrimEnd(),
                        Nome = item["DESC_SERIE_NF"]?.ToString().TrimEnd(),
                        Especie = new entities.EspecieSerie()
                        {
                            Codigo = item["ESPECIE_SERIE"]?.ToString().TrimEnd(),
                            Nome = item["DESC_ESPECIE_SERIE"]?.ToString().TrimEnd(),
                            NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString().TrimEnd()
                        }
                    },
                    NFE = new entities.NotaFiscal.NFENotaFiscal()
                    {
                        Chave =  item["CHAVE_NFE"]?.ToString().TrimEnd()
                    }
                },
		        Saida = new entities.Saida()
                {
                    Codigo = item["ROMANEIO_NF_SAIDA"]?.ToString().TrimEnd(),
                },
		        Quantidade = item["QTDE_TOTAL"].ToInt32(),
		        Valor = item["VALOR_TOTAL"].ToInt32(),
                FatorPreco = item["FATOR_PRECO"].ToInt32(),
		        IndicaLancamentoLoja = item["LANCADO_LOJA"].ToBoolean()
		    }).ToList();
            
		    return list;
		}

        /// <summary>
        /// Base SELECT for transit headers whose receiving store has CODIGO_FILIAL equal to
        /// Config.CodLoja. It is joined to lookup tables for movement type, price table, origin
        /// store, invoice series and series kind. Those lookups are LEFT JOINs, so a header still
        /// appears when a code has no match, with the looked-up columns null. The text is rebuilt
        /// on each read. Callers wrap it as a derived table, which lets their filters use aliased
        /// columns such as CODIGO_FILIAL_ORIGEM by name.
        /// </summary>
        public string Query
        {
            get
            {
                // When TransferenciaPorRedeLoja is on, rows are also limited to stores that share
                // the matriz of the store named Config.NomeLoja. Otherwise placeholder {1}
                // receives an empty string and only the CodLoja condition applies.
                var transferenciaRede = _manager.Config.TransferenciaPorRedeLoja ?
                    " and matriz = (select matriz from filiais where filial = '" + _manager.Config.NomeLoja + "') " : "";

                // LT.* supplies the header columns that ConvertData reads. E is a second alias of
                // LOJAS_VAREJO, joined on the origin store, so CODIGO_FILIAL_ORIGEM holds the
                // origin store's code while LV.CODIGO_FILIAL holds the receiving store's code.
                return string.Format(@"SELECT 
					    LT.*, LV.CODIGO_FILIAL,
                        C.DESC_TIPO_ENTRADA_SAIDA, 
					    D.TABELA, CODIGO_FILIAL_ORIGEM = E.CODIGO_FILIAL,
                        DESC_SERIE_NF = F.DESCRICAO, F.ESPECIE_SERIE, G.DESC_ESPECIE_SERIE, G.NUMERO_MODELO_FISCAL
					        FROM LOJA_TRANSITO LT
					            JOIN LOJAS_VAREJO LV ON LV.FILIAL = LT.FILIAL
                                JOIN Filiais FI ON FI.FILIAL = LV.FILIAL
                                LEFT JOIN LOJA_TIPOS_ENTRADA_SAIDA C ON LT.TIPO_ENTRADA_SAIDA = C.TIPO_ENTRADA_SAIDA
                                LEFT JOIN TABELAS_PRECO D ON LT.CODIGO_TAB_PRECO = D.CODIGO_TAB_PRECO
                                LEFT JOIN LOJAS_VAREJO E ON LT.FILIAL_ORIGEM = E.FILIAL
                                LEFT JOIN SERIES_NF F ON LT.SERIE_NF_ENTRADA = F.SERIE_NF
                                LEFT JOIN CTB_ESPECIE_SERIE G ON F.ESPECIE_SERIE = G.ESPECIE_SERIE
					        WHERE LV.CODIGO_FILIAL = '{0}' {1}",

					_manager.Config.CodLoja, transferenciaRede);
            }
        }

        /// <summary>
        /// Adds optional filters to Query. Each present filter appends a fragment that starts with
        /// " and "; a null or blank string, or a null date or amount, adds nothing. Parameters
        /// combine with AND, so every given filter must hold.
        /// </summary>
        public string GetQuery(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe,
			DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
		{
			// Starts from the store-scoped base query, so every filter below narrows an already
			// store-limited set.
			string query = Query;
			string where = string.Empty;

			// The free-text key is matched against one concatenation of code, supplier, tax id,
			// origin store name and code, and movement description. Coalesce keeps a NULL column
			// from turning the whole concatenation NULL. The pattern comes from ToSqlSearchKey
			// unchanged, with no % added here.
			if (!string.IsNullOrWhiteSpace(chaves))
				where += string.Format(" and romaneio_produto + coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') + coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') + coalesce(desc_tipo_entrada_saida, '') like '{0}'", chaves.ToSqlSearchKey());

			// Prefix match on the transit code after quotes are doubled: "12" matches "12", "120"
			// and "12A".
			if (!string.IsNullOrWhiteSpace(codigo))
				where += string.Format(" and romaneio_produto like '{0}%'", SqlEscape(codigo));

            // Matches the origin store's name and code, joined into one string, against the
            // search-key pattern as it comes back from ToSqlSearchKey.
            if (!string.IsNullOrWhiteSpace(filialOrigem))
                where += string.Format(" and coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') like '{0}'", filialOrigem.ToSqlSearchKey());

			// Matches supplier name followed by tax id, with a trailing % appended to the
			// search-key pattern, so the value only has to match the start of that string.
			if (!string.IsNullOrWhiteSpace(terceiro))
				where += string.Format(" and coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') like '{0}%'", terceiro.ToSqlSearchKey());

			// Lower date bound, inclusive. ToSqlString renders the date for the quoted literal.
			if (emissaoDe.HasValue)
				where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

			// Upper date bound, also inclusive.
			if (emissaoAte.HasValue)
				where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

			// Amount bounds are inclusive and are written into quoted literals by string.Format.
			if (valorTotalDe.HasValue)
				where += string.Format(" and valor_total >= '{0}'", valorTotalDe);

			if (valorTotalAte.HasValue)
				where += string.Format(" and valor_total <= '{0}'", valorTotalAte);

			// Wraps the base query as derived table sw only when there is at least one filter.
			// Substring(5) removes the leading " and " (five characters), so " and emissao >= 'x'"
			// becomes "emissao >= 'x'". With no filters the base query is returned unchanged.
			if (!string.IsNullOrWhiteSpace(where))
				query = string.Format("select * from ({0}) as sw where {1}", query, where.Substring(5));

			return query;
		}

        /// <summary>
        /// Looks up one header by exact transit code inside the store-scoped Query. It returns the
        /// first mapped row, or null when nothing matches, including when the code belongs to
        /// another store.
        /// </summary>
        public entities.Transito Get(string codigo)
        {
             // The code is quote-escaped and matched exactly, with no LIKE.
             string sql = string.Format(@"select * from ({0}) as sw where ROMANEIO_PRODUTO = '{1}'", Query, SqlEscape(codigo));
			 entities.Transito result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

			return result;   
        }

        /// <summary>
        /// Finds a header by exact outgoing document code and exact transfer invoice number, both
        /// quote-escaped. Both must match, and the first mapped row is returned, or null when none
        /// matches.
        /// </summary>
        public entities.Transito GetByNF(string nfSaida, string nfTransfer)
        {
            string sql = string.Format(@"select * from ({0}) as sw where ROMANEIO_NF_SAIDA = '{1}' and NUMERO_NF_TRANSFERENCIA = '{2}'", Query, SqlEscape(nfSaida), SqlEscape(nfTransfer));
            entities.Transito result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Returns every header the base query yields for the configured store, newest EMISSAO
        /// first.
        /// </summary>
        public List<entities.Transito> GetAll()
        {
			string sql = string.Format(@"select * from ({0}) as sub order by EMISSAO desc", Query);
            List<entities.Transito> result = ConvertData(_manager.SqlQuery(sql));

            return result;
        }

		/// <summary>
		/// Applies the same filters as GetQuery and sorts the whole result newest first by wrapping
		/// it as sub. With filters present this nests two derived tables, and every matching row is
		/// returned with no paging.
		/// </summary>
		public List<entities.Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte,
			decimal? valorTotalDe, decimal? valorTotalAte)
		{
			string sql = string.Format(@"select * from ({0}) as sub order by EMISSAO desc", GetQuery(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe,
                valorTotalAte));
			
            List<entities.Transito> result = ConvertData(_manager.SqlQuery(sql));

			return result;
		}

		/// <summary>
		/// Paged version: the filtered query is passed unsorted, and the ordering, skip and take
		/// are left to this SqlQuery overload.
		/// </summary>
		public List<entities.Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte,
			decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
		{
			string sql = GetQuery(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
            // ToDefault is given "emissao desc" for sortExpression, so the list is still ordered
            // when the caller sends no sort.
            List<entities.Transito> result = ConvertData(_manager.SqlQuery(sql, sortExpression.ToDefault("emissao desc"), skip, take));

			return result;
		}

		/// <summary>
		/// Counts the rows that GetAll with the same filters would return, so a paged list can show
		/// its total. The single scalar from SqlQueryUniq is converted with ToInt32.
		/// </summary>
		public int Count(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte,
			decimal? valorTotalDe, decimal? valorTotalAte)
		{
			string sql = string.Format(@"select count(0) from ({0}) as sc", GetQuery(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte));
			int result = _manager.SqlQueryUniq(sql).ToInt32();  

			return result;
		}

        /// <summary>
        /// Returns headers still waiting for entry. No non-cancelled LOJA_ENTRADAS row may have the
        /// same outgoing document code and origin store, LANCADO_LOJA must be 0, QTDE_TOTAL must be
        /// above zero, and ENTRADA_POR must not be 2. These columns come through LT.* in Query.
        /// Close sets LANCADO_LOJA to 1, which drops a transit from this list; Reopen sets it back
        /// to 0, so the transit returns if the other conditions still hold.
        /// </summary>
        public List<entities.Transito> GetAllPendente()
        {
			string sql = string.Format(
				@"select * from ({0}) as sub 
                WHERE NOT EXISTS( 
                    SELECT * FROM LOJA_ENTRADAS WHERE sub.ROMANEIO_NF_SAIDA = ROMANEIO_NF_SAIDA and sub.filial_origem = filial_origem and ENTRADA_CANCELADA = 0 ) 
                AND LANCADO_LOJA = 0 
                AND QTDE_TOTAL > 0 
                and ENTRADA_POR != 2", Query);

		    // Rows are mapped in the order the database returns them, because this query has no
		    // ORDER BY.
		    List<entities.Transito> result = ConvertData(_manager.SqlQuery(sql));

            return result;
        }

        /// <summary>
        /// Reads every product line of one transit for the configured store. Each line carries
        /// product and colour descriptions, four prices, value, purchase order data, quantities
        /// EN1..EN48 and the 48 size labels of the product's grid. Colour is a LEFT JOIN, so a line
        /// without a colour row is still returned, with an empty colour name. An unknown code gives
        /// an empty list.
        /// </summary>
        public List<ItemTransito> GetItens(string codigo)
        {
            string sql = string.Format(@"SELECT 
	                ROMANEIO_PRODUTO, LEP.FILIAL, LEP.PRODUTO, P.DESC_PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, QTDE_SAIDA, 
	                PRECO1, PRECO2, PRECO3, PRECO4, VALOR, 
	                EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, 
	                EN13, EN14, EN15, EN16, EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, 
	                EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, EN33, EN34, EN35, EN36, 
	                EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48, 
	                PEDIDO_COMPRA, ENTREGA_PEDIDO,
	                PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48 
	                FROM LOJA_TRANSITO_PRODUTO LEP
		                JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
		                JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
		                JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
						LEFT JOIN PRODUTO_CORES PC ON PC.COR_PRODUTO = LEP.COR_PRODUTO AND P.PRODUTO = PC.PRODUTO
	                WHERE LV.CODIGO_FILIAL = '{0}' AND ROMANEIO_PRODUTO = '{1}'", _manager.Config.CodLoja, SqlEscape(codigo));
            // Runs the query through the shared Manager; the lines of this one transit arrive as
            // the rows of a single result table.
            TableControl source = _manager.SqlQuery(sql);
            List<entities.ItemTransito> lista = new List<entities.ItemTransito>();
            // Builds one ItemTransito per result row, in the row order of the table.
            foreach (var item in source.DataTable.Select().ToList())
            {
                // The Transito inside each item carries only its code and store name, not the full
                // header; GetItens does not load the header.
                entities.ItemTransito itemTransito = new entities.ItemTransito
                {
                    Transito = new entities.Transito
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString().TrimEnd(),
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString().TrimEnd()
                        }
                    },
                    Produto = new entities.Produto
                    {
                        Codigo = item["PRODUTO"]?.ToString().TrimEnd(),
                        Nome = item["DESC_PRODUTO"]?.ToString().TrimEnd()
                    },
                    CorProduto = new CorProduto
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                    },
                    EntregaPedido = item["ENTREGA_PEDIDO"].ToDateTimeNullable(),
                    NumeroPedidoCompra = item["PEDIDO_COMPRA"]?.ToString().TrimEnd(),
                    Preco1 = item["PRECO1"].ToDecimal(),
                    Preco2 = item["PRECO2"].ToDecimal(),
                    Preco3 = item["PRECO3"].ToDecimal(),
                    Preco4 = item["PRECO4"].ToDecimal(),
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Valor = item["VALOR"].ToDecimal(),
                    Tamanhos = new List<TamanhoTransito>()
                };

                // Position i pairs label TAMANHO_i with quantity EN_i. Blank labels and labels
                // containing a dot are skipped, so only used positions are kept. For example, a
                // grid with P, M and G in positions 1 to 3 and blanks elsewhere yields three
                // entries with Posicao 1, 2 and 3. Posicao keeps the column index, and
                // SaveItemTransito writes each quantity back to EN plus Posicao.
                for (int i = 1; i <= 48; i++)
                {
                    string tamanhoName = item["TAMANHO_" + i]?.ToString();
                    if (string.IsNullOrWhiteSpace(tamanhoName) || tamanhoName.Contains('.'))
                        continue;

                    itemTransito.Tamanhos.Add(new TamanhoTransito()
                    {
                        Tamanho = new Tamanho() { Nome = tamanhoName, Posicao = i },
                        Quantidade = item["EN" + i].ToInt32()
                    });
                }

                // Each item is added only after its Tamanhos list is complete.
                lista.Add(itemTransito);
            }

            return lista;
        }

        /// <summary>
        /// Totals one product across all transit lines of the configured store. Rows are grouped by
        /// store, product, colour and the 48 size labels, so each store and colour pair gives one
        /// row. ISNULL inside SUM counts missing quantities as zero. Unlike GetItens, colour is an
        /// inner join on PC.COR, so lines with no matching colour row are left out. Prices, value
        /// and order data are not selected.
        /// </summary>
        public List<ItemTransito> GetItensProduto(string codigo)
        {
            string sql = string.Format(@"SELECT 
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
                    FROM LOJA_TRANSITO_PRODUTO LEP
	                    JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
	                    JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
	                    JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
	                    JOIN PRODUTO_CORES PC on PC.PRODUTO = LEP.PRODUTO AND PC.COR = LEP.COR_PRODUTO
                    WHERE LV.CODIGO_FILIAL = '{0}' AND P.PRODUTO = '{1}'
                    GROUP BY LV.FILIAL, P.PRODUTO, PC.COR_PRODUTO, PC.DESC_COR_PRODUTO, PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,
                    PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, 
                    PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26,
                    PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, 
                    PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, 
                    PT.TAMANHO_47, PT.TAMANHO_48 ", _manager.Config.CodLoja, SqlEscape(codigo));
            // Each grouped row becomes one item below, with no transit code on its Transito.
            TableControl source = _manager.SqlQuery(sql);
            List<entities.ItemTransito> lista = new List<entities.ItemTransito>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                // Only store name, product code, colour and summed quantity are mapped, matching
                // the columns this grouped query returns.
                entities.ItemTransito itemTransito = new entities.ItemTransito
                {
                    Transito = new entities.Transito
                    {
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
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                    },
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Tamanhos = new List<TamanhoTransito>()
                };

                // Same size expansion as in GetItens, here over the summed EN columns.
                for (int i = 1; i <= 48; i++)
                {
                    string tamanhoName = item["TAMANHO_" + i]?.ToString();
                    if (string.IsNullOrWhiteSpace(tamanhoName) || tamanhoName.Contains('.'))
                        continue;

                    itemTransito.Tamanhos.Add(new TamanhoTransito()
                    {
                        Tamanho = new Tamanho() { Nome = tamanhoName, Posicao = i },
                        Quantidade = item["EN" + i].ToInt32()
                    });
                }

                // One item per grouped row, in the row order the database returns.
                lista.Add(itemTransito);
            }

            return lista;
        }

        /// <summary>
        /// Starts from the product, its colours and its grid rather than from transit lines.
        /// Transit lines and stores are LEFT JOINed, and lines already recorded in
        /// LOJA_ENTRADAS_PRODUTO for the same transit, product and colour are excluded. A colour
        /// with no transit line passes the NOT EXISTS test, because its NULL LEP columns match
        /// nothing, and comes back with a NULL store and zero quantities.
        /// </summary>
        public List<ItemTransito> GetItensProdutoByFilial(string codigo, string filial)
        {
            // A null or empty store gives "1 = 1", so rows from all stores are returned. A given
            // store code adds LV.CODIGO_FILIAL = code, which also drops colours with no transit
            // line, since their LV columns are NULL.
            string where = string.IsNullOrEmpty(filial) ? "1 = 1" : string.Format("LV.CODIGO_FILIAL = '{0}'", SqlEscape(filial));
            string sql = string.Format(@"SELECT 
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
                WHERE NOT EXISTS (SELECT * FROM LOJA_ENTRADAS_PRODUTO LEPROD where LEPROD.PRODUTO = LEP.PRODUTO AND LEPROD.COR_PRODUTO = LEP.COR_PRODUTO AND LEPROD.ROMANEIO_PRODUTO = LEP.ROMANEIO_PRODUTO)
				AND {0} AND P.PRODUTO = '{1}'
                GROUP BY LV.FILIAL, P.PRODUTO, PC.COR_PRODUTO, PC.DESC_COR_PRODUTO, PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,
                PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, 
                PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26,
                PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, 
                PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, 
                PT.TAMANHO_47, PT.TAMANHO_48", where, SqlEscape(codigo));
            // Runs the grouped query; each result row is one store and colour pair of the
            // requested product.
            TableControl source = _manager.SqlQuery(sql);
            List<entities.ItemTransito> lista = new List<entities.ItemTransito>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                // Mapping mirrors GetItensProduto, so FILIAL may be empty for colours that have no
                // transit line.
                entities.ItemTransito itemTransito = new entities.ItemTransito
                {
                    Transito = new entities.Transito
                    {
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
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd()
                    },
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Tamanhos = new List<TamanhoTransito>()
                };

                // Same size expansion, so a colour with no transit line still lists every used
                // size, each with quantity 0 from the ISNULL sums.
                for (int i = 1; i <= 48; i++)
                {
                    string tamanhoName = item["TAMANHO_" + i]?.ToString();
                    if (string.IsNullOrWhiteSpace(tamanhoName) || tamanhoName.Contains('.'))
                        continue;

                    itemTransito.Tamanhos.Add(new TamanhoTransito()
                    {
                        Tamanho = new Tamanho() { Nome = tamanhoName, Posicao = i },
                        Quantidade = item["EN" + i].ToInt32()
                    });
                }

                // Items are returned in row order, with no sorting in the query or here.
                lista.Add(itemTransito);
            }

            return lista;
        }

        /// <summary>
        /// Writes a header as an upsert. Column names are space-padded for alignment. Every nested
        /// object read here (Filial, TabelaPreco, TipoMovimentacao, FilialOrigem, Transferencia,
        /// Saida, Terceiro) must be non-null, because its members are read without checks.
        /// </summary>
        public void Save(entities.Transito item)
        {
            // The DataQuery holds one column set, which builds both the UPDATE and the INSERT text
            // below, so both statements write the same values.
            DataQuery query = new DataQuery("LOJA_TRANSITO");

            query.AddColumnItem(new PairColumnValue("ROMANEIO_PRODUTO       ", item.Codigo, true));
            query.AddColumnItem(new PairColumnValue("FILIAL                 ", item.Filial.Nome, true));
            query.AddColumnItem(new PairColumnValue("CODIGO_TAB_PRECO       ", item.TabelaPreco.Codigo));
            query.AddColumnItem(new PairColumnValue("TIPO_ENTRADA_SAIDA     ", item.TipoMovimentacao.Codigo));
            query.AddColumnItem(new PairColumnValue("DESC_TIPO_ENTRADA_SAIDA", item.TipoMovimentacao.Nome));
            query.AddColumnItem(new PairColumnValue("FILIAL_ORIGEM          ", item.FilialOrigem.Nome));
            query.AddColumnItem(new PairColumnValue("NUMERO_NF_TRANSFERENCIA", item.Transferencia.Numero));
            query.AddColumnItem(new PairColumnValue("SERIE_NF_ENTRADA       ", item.Transferencia.Serie));
            query.AddColumnItem(new PairColumnValue("ROMANEIO_NF_SAIDA      ", item.Saida.Codigo));
            query.AddColumnItem(new PairColumnValue("FORNECEDOR             ", item.Terceiro.Nome));
            query.AddColumnItem(new PairColumnValue("CGC_FORNECEDOR         ", item.Terceiro.CNPJ));
            query.AddColumnItem(new PairColumnValue("RESPONSAVEL            ", item.Responsavel));
            query.AddColumnItem(new PairColumnValue("EMISSAO                ", item.Emissao));
            query.AddColumnItem(new PairColumnValue("OBS                    ", item.Notas));
            query.AddColumnItem(new PairColumnValue("QTDE_TOTAL             ", item.Quantidade));
            query.AddColumnItem(new PairColumnValue("VALOR_TOTAL            ", item.Valor));
            query.AddColumnItem(new PairColumnValue("FATOR_PRECO            ", item.FatorPreco));

            // The UPDATE matches on the transit code together with FilialOrigem.Nome in the FILIAL
            // column. The And on the first item joins it to the second.
            query.AddWhereItem(new PairColumnValue("ROMANEIO_PRODUTO", item.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("FILIAL", item.FilialOrigem.Nome), Conditional.Equal);
            
            // The UPDATE runs first. The INSERT runs only when the affected count is zero or less,
            // so an existing matching row is updated in place and never duplicated.
            int result = _manager.SqlExecute(query.UpdateString());

            if (result <= 0)
                _manager.SqlExecute(query.InsertString());
        }

        /// <summary>
        /// Upsert of one product line, keyed by transit code, store name, product and colour.
        /// Transito, Transito.Filial, Produto and CorProduto must be non-null. The same column set
        /// feeds both statements, so an insert writes the same values an update would.
        /// </summary>
        public void SaveItemTransito(entities.ItemTransito item)
        {
            DataQuery query = new DataQuery("LOJA_TRANSITO_PRODUTO");

            query.AddColumnItem(new PairColumnValue("ROMANEIO_PRODUTO      ", item.Transito.Codigo, true));
            query.AddColumnItem(new PairColumnValue("FILIAL                ", item.Transito.Filial.Nome, true));
            query.AddColumnItem(new PairColumnValue("PRODUTO               ", item.Produto.Codigo, true));
            query.AddColumnItem(new PairColumnValue("COR_PRODUTO           ", item.CorProduto.Codigo, true));
            query.AddColumnItem(new PairColumnValue("PRECO1                ", item.Preco1));
            query.AddColumnItem(new PairColumnValue("PRECO2                ", item.Preco2));
            query.AddColumnItem(new PairColumnValue("PRECO3                ", item.Preco3));
            query.AddColumnItem(new PairColumnValue("PRECO4                ", item.Preco4));
            query.AddColumnItem(new PairColumnValue("VALOR                 ", item.Valor));
            query.AddColumnItem(new PairColumnValue("QTDE_SAIDA            ", item.Quantidade));
            query.AddColumnItem(new PairColumnValue("PEDIDO_COMPRA         ", item.NumeroPedidoCompra));
            query.AddColumnItem(new PairColumnValue("ENTREGA_PEDIDO        ", item.EntregaPedido));

            // Only the sizes present in Tamanhos are written, each to EN plus its Posicao; Posicao
            // 3 writes EN3. Positions missing from the list are left out of the statement, so an
            // update keeps their stored values.
            foreach (var t in item.Tamanhos)
                query.AddColumnItem(new PairColumnValue("EN" + t.Tamanho.Posicao, t.Quantidade));

            // All four key parts are joined with And; the last item takes no logical operator.
            query.AddWhereItem(new PairColumnValue("ROMANEIO_PRODUTO       ", item.Transito.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("FILIAL                 ", item.Transito.Filial.Nome), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("PRODUTO                ", item.Produto.Codigo), Conditional.Equal, Logical.And);
            query.AddWhereItem(new PairColumnValue("COR_PRODUTO            ", item.CorProduto.Codigo), Conditional.Equal);

            // As in Save, the INSERT runs only when the UPDATE touched no row.
            int result = _manager.SqlExecute(query.UpdateString());

            if (result <= 0)
                _manager.SqlExecute(query.InsertString());
        }

        /// <summary>
        /// Sets lancado_loja to 1 for the given transit. The join to lojas_varejo limits the update
        /// to rows of the store whose code is Config.CodLoja. No result is returned, and an unknown
        /// code changes nothing without an error. After this the transit no longer appears in
        /// GetAllPendente.
        /// </summary>
        public void Close(string codigo)
        {
            string sql = string.Format(@"update a set 
                    lancado_loja = 1 
                    from loja_transito a
                        join lojas_varejo b on a.filial = b.filial
                    where b.codigo_filial = '{0}' 
                        and a.romaneio_produto = '{1}'", _manager.Config.CodLoja, SqlEscape(codigo));

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Inverse of Close: sets lancado_loja back to 0 for the configured store's row, so the
        /// transit can appear in GetAllPendente again.
        /// </summary>
        public void Reopen(string codigo)
        {
            string sql = string.Format(@"update a set 
                    lancado_loja = 0 
                    from loja_transito a
                        join lojas_varejo b on a.filial = b.filial
                    where b.codigo_filial = '{0}' 
                        and a.romaneio_produto = '{1}'", _manager.Config.CodLoja, SqlEscape(codigo));

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Finds the transit linked to an entry, joining the LOJA_ENTRADAS row with the given
        /// ROMANEIO_PRODUTO to LOJA_TRANSITO on NUMERO_NF_TRANSFERENCIA. Only the transit code is
        /// real. Every other column is an empty-string placeholder so that ConvertData finds each
        /// column it reads. This query is not limited to the configured store. Callers that need
        /// the full header can pass the returned Codigo to Get.
        /// </summary>
        public entities.Transito GetByCodigoEntrada(string codigoEntrada)
        {
            string query = string.Format(@"
                SELECT
                     b.ROMANEIO_PRODUTO AS 'ROMANEIO_PRODUTO'
                    ,'' AS 'FORNECEDOR'
                    ,'' AS 'CGC_FORNECEDOR'
                    ,'' AS 'CODIGO_TAB_PRECO'
                    ,'' AS 'TABELA'
                    ,'' AS 'FILIAL'
                    ,'' AS 'CODIGO_FILIAL'
                    ,'' AS 'FILIAL_ORIGEM'
                    ,'' AS 'CODIGO_FILIAL_ORIGEM'
                    ,'' AS 'TIPO_ENTRADA_SAIDA'
                    ,'' AS 'DESC_TIPO_ENTRADA_SAIDA'
                    ,'' AS 'EMISSAO'
                    ,'' AS 'OBS'
                    ,'' AS 'RESPONSAVEL'
                    ,'' AS 'NUMERO_NF_TRANSFERENCIA'
                    ,'' AS 'SERIE_NF_ENTRADA'
                    ,'' AS 'DESC_SERIE_NF'
                    ,'' AS 'ESPECIE_SERIE'
                    ,'' AS 'DESC_ESPECIE_SERIE'
                    ,'' AS 'NUMERO_MODELO_FISCAL'
                    ,'' AS 'CHAVE_NFE'
                    ,'' AS 'ROMANEIO_NF_SAIDA'
                    ,'' AS 'QTDE_TOTAL'
                    ,'' AS 'VALOR_TOTAL'
                    ,'' AS 'FATOR_PRECO'
                    ,'' AS 'LANCADO_LOJA'
                FROM LOJA_ENTRADAS a 
                INNER JOIN LOJA_TRANSITO b 
	                ON A.NUMERO_NF_TRANSFERENCIA = B.NUMERO_NF_TRANSFERENCIA
                WHERE a.ROMANEIO_PRODUTO = '{0}'", SqlEscape(codigoEntrada));

            // The first mapped row is returned, or null when no entry matches or its transfer
            // number matches no transit.
            entities.Transito retorno = this.ConvertData(this._manager.SqlQuery(query)).FirstOrDefault();
            return retorno;
        }
    }
}
