/*
 * Reads and writes store goods-receipt records for the store set in the shared Manager: headers in
 * LOJA_ENTRADAS and lines in LOJA_ENTRADAS_PRODUTO. It builds SQL text and maps the result rows to
 * entity objects. The query properties hold base SELECTs already limited to the configured store
 * code. The GetQuery methods wrap those in a derived table and append optional filters, and the
 * public readers run the text through the Manager and pass the table to one of three row
 * converters. Each line's 48 size slots become a list of size entries keyed by position, which
 * SaveItemEntrada writes back to the matching EN columns. Writes update first and insert only when
 * no row changed.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
	/// <summary>
	/// Data-access class for entries. Inside it, the entity type with the same simple name is
	/// written as entities.Entrada, because the bare name Entrada resolves to this class.
	/// </summary>
	public class Entrada : IEntrada
	{
		/// <summary>
		/// Shared gateway for every query and command here. Its Config supplies the store code
		/// (CodLoja) that filters every base query and the store name (NomeLoja) that the Set
		/// methods use as the branch key.
		/// </summary>
		private readonly Manager _manager;

		/// <summary>
		/// Builds its own Manager, so the configuration is whatever a default Manager carries.
		/// </summary>
		public Entrada() : this(new Manager())
		{ }

		/// <summary>
		/// Lets one Manager, with its configuration, be shared across data classes. The argument is
		/// stored without a null check, so a null only fails at the first query.
		/// </summary>
		public Entrada(Manager pManager)
		{
			this._manager = pManager;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Hara
		/// becomes O''Hara. A null input returns null, which interpolates as an empty string.
		/// </summary>
		private static string EscapeSql(string value) => value?.Replace("'", "''");

		/// <summary>
		/// Maps each row of the header query to an entity. The DataRow indexer throws on an unknown
		/// column name, so any text passed here must select every column that Query selects.
		/// </summary>
		private List<entities.Entrada> ConvertData(Data.TableControl source)
		{
			// Nested objects are built from the flat columns of the joined query: supplier, price
			// table, branch, origin branch, movement type, invoice with series and species, and
			// outgoing record. STATUS arrives as the integer from the CASE in Query and is turned
			// into the enum by ToEnum.
			var itens =
				(from item in source.DataTable.Select().ToList()
				 select new entities.Entrada
				 {
					 // TrimEnd strips trailing padding only. The supplier code, name and company
					 // name below use Trim and lose leading spaces as well, while the tax id is
					 // only right-trimmed.
					 Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
					 Terceiro = new entities.Terceiro
					 {
						 Codigo = item["COD_CLIFOR"]?.ToString()?.Trim(),
						 Nome = item["FORNECEDOR"]?.ToString()?.Trim(),
						 RazaoSocial = item["RAZAO_SOCIAL"]?.ToString()?.Trim(),
						 CNPJ = item["CGC_FORNECEDOR"]?.ToString()?.TrimEnd()
					 },
					 TabelaPreco = new entities.TabelaPreco { Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd(), Nome = item["TABELA"]?.ToString()?.TrimEnd() },
					 Filial = new entities.Filial { Nome = item["FILIAL"]?.ToString()?.TrimEnd(), Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd() },
					 FilialOrigem = new entities.Filial { Nome = item["FILIAL_ORIGEM"]?.ToString()?.TrimEnd(), Codigo = item["CODIGO_FILIAL_ORIGEM"]?.ToString()?.TrimEnd() },
					 TipoMovimentacao = new entities.TipoMovimentacao { Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(), Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd() },
					 DataBaixaPedido = item["DATA_BAIXA_PEDIDO"].ToDateTimeNullable(),
					 DataMovimentacao = item["DATA_SAIDA"].ToDateTimeNullable(),
					 Emissao = item["EMISSAO"].ToDateTime(),
					 IndicaCancelada = item["ENTRADA_CANCELADA"].ToBoolean(),
					 IndicaConferida = item["ENTRADA_CONFERIDA"].ToBoolean(),
					 IndicaEncerrada = item["ENTRADA_ENCERRADA"].ToBoolean(),
					 Por = item["ENTRADA_POR"].ToInt32(),
					 Notas = item["OBS"]?.ToString()?.TrimEnd(),
					 SemProdutos = item["ENTRADA_SEM_PRODUTOS"].ToBoolean(),
					 Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
					 NotaFiscal = new entities.NotaFiscal
					 {
						 Numero = item["NUMERO_NF_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
						 Serie = new SerieNF
						 {
							 Codigo = item["SERIE_NF_ENTRADA"]?.ToString()?.TrimEnd(),
							 Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
							 Especie = new entities.EspecieSerie
							 {
								 Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
								 Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
								 NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd(),
							 }
						 },
						 NFE = new entities.NotaFiscal.NFENotaFiscal { Chave = item["CHAVE_NFE"]?.ToString()?.TrimEnd() }
					 },
					 Saida = new entities.Saida { Codigo = item["ROMANEIO_NF_SAIDA"]?.ToString()?.TrimEnd() },
					 Quantidade = item["QTDE_TOTAL"].ToInt32(),
					 Valor = item["VALOR_TOTAL"].ToDecimal(),
					 FatorPreco = item["FATOR_PRECO"].ToInt32(),
					 QuantidadeNaoConferida = item["QTDE_NAO_CONFERIDA"].ToInt32(),
					 ValorNaoConferido = item["VALOR_NAO_CONFERIDO"].ToInt32(),
					 PedidoStatusLoja = item["PEDIDO_STATUS_LOJA"].ToInt32(),
					 Status = item["STATUS"].ToEnum<StatusMovimentacao>()
				 }).ToList();
			// The list is empty when the table has no rows. Get takes FirstOrDefault on it and so
			// returns null.
			return itens;
		}

		/// <summary>
		/// Maps line rows from QueryItem or QueryItemDevolucao into line items. Each item gets a
		/// skeletal parent entry (code, branch, supplier, invoice number) rather than a full
		/// header.
		/// </summary>
		private List<ItemEntrada> ConvertDataItem(Data.TableControl source)
		{
			var itens = new List<ItemEntrada>();

			foreach (var item in source.DataTable.Select().ToList())
			{
				// COR_PRODUTO, DESC_COR_PRODUTO and PONTEIRO_PRECO_TAM are read without
				// null-conditional operators. A DBNull there becomes an empty string, but a column
				// absent from the result throws.
				var itemEntrada = new ItemEntrada
				{
					Entrada = new entities.Entrada()
					{
						Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
						Filial = new entities.Filial()
						{
							Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
							Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
						},
						Terceiro = new entities.Terceiro()
						{
							Codigo = item["COD_FORNECEDOR"]?.ToString()?.TrimEnd(),
							Nome = item["FORNECEDOR"]?.ToString()?.TrimEnd(),
						},
						NotaFiscal = new entities.NotaFiscal
						{
							Numero = item["NfNumero"]?.ToString()?.TrimEnd()
						}
					},
					Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(), PrecoPorTamanho = item["VARIA_PRECO_TAM"].ToBoolean(), Ponteiro = item["PONTEIRO_PRECO_TAM"].ToString().TrimEnd() },
					CorProduto = new CorProduto { Codigo = item["COR_PRODUTO"].ToString().TrimEnd(), Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd() },
					CorSortidaTrocada = item["COR_SORTIDA_TROCADA"]?.ToString()?.TrimEnd(),
					EntregaPedido = item["ENTREGA_PEDIDO"].ToDateTimeNullable(),
					NumeroPedidoCompraLoja = item["LJ_PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
					NumeroPedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
					NumeroPedidoCompra = item["PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
					Preco1 = item["PRECO1"].ToDecimal(),
					Preco2 = item["PRECO2"].ToDecimal(),
					Preco3 = item["PRECO3"].ToDecimal(),
					Preco4 = item["PRECO4"].ToDecimal(),
					Quantidade = item["QTDE_ENTRADA"].ToInt32(),
					Valor = item["VALOR"].ToDecimal(),
					Tamanhos = new List<TamanhoEntrada>(),
					Grade = item["GRADE"]?.ToString()?.TrimEnd()
				};

				// Walks the 48 fixed size slots of the product's grade. Slot i pairs the name in
				// TAMANHO_i with the quantity in ENi, and i is kept as Posicao so SaveItemEntrada
				// can write the quantity back to the same ENi column.
				for (int i = 1; i <= 48; i++)
				{
					// A DBNull name yields an empty string here, which the next check treats as an
					// unused slot.
					var nomeTamanho = item[$"TAMANHO_{i}"]?.ToString();

					// Blank slots and names containing a period are skipped, so Tamanhos holds
					// only used sizes and its positions can have gaps. For example, names A, blank
					// and C in slots 1 to 3 give positions 1 and 3.
					if (string.IsNullOrWhiteSpace(nomeTamanho) || nomeTamanho.Contains('.'))
						continue;

					// Quantidade and Limite both start at the stored quantity. For example,
					// TAMANHO_3 = M with EN3 = 4 gives size M at position 3 with quantity 4 and
					// limit 4.
					itemEntrada.Tamanhos.Add(new TamanhoEntrada
					{
						Tamanho = new entities.Tamanho() { Nome = nomeTamanho, Posicao = i },
						Quantidade = item[$"EN{i}"].ToInt32(),
						Limite = item[$"EN{i}"].ToInt32(),
					});
				}

				// One item per row, in row order. Any grouping has already been done in SQL.
				itens.Add(itemEntrada);
			}

			return itens;
		}

		/// <summary>
		/// Works like ConvertDataItem, but for QueryItemBarra rows, where only the size the scanned
		/// barcode points at keeps its quantity. codigoBarra and its Tamanho must be non-null,
		/// because Posicao is read for every used slot.
		/// </summary>
		private List<ItemEntrada> ConvertDataItemBarra(Data.TableControl source, CodigoBarra codigoBarra)
		{
			var itens = new List<ItemEntrada>();

			foreach (var item in source.DataTable.Select().ToList())
			{
				// Unlike ConvertDataItem, this does not set the size-price flag or the pointer on
				// the product, since the barcode query does not select those columns.
				var itemEntrada = new ItemEntrada()
				{
					Entrada = new entities.Entrada()
					{
						Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
						Filial = new entities.Filial()
						{
							Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
							Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
						},
						Terceiro = new entities.Terceiro()
						{
							Codigo = item["COD_FORNECEDOR"]?.ToString()?.TrimEnd(),
							Nome = item["FORNECEDOR"]?.ToString()?.TrimEnd(),
						},
						NotaFiscal = new entities.NotaFiscal
						{
							Numero = item["NfNumero"]?.ToString()?.TrimEnd()
						}
					},
					Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd() },
					CorProduto = new CorProduto { Codigo = item["COR_PRODUTO"].ToString().TrimEnd(), Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd() },
					CorSortidaTrocada = item["COR_SORTIDA_TROCADA"]?.ToString()?.TrimEnd(),
					EntregaPedido = item["ENTREGA_PEDIDO"].ToDateTimeNullable(),
					ItemPedidoCompraLoja = item["COR_PRODUTO"].ToInt32(),
					NumeroPedidoCompraLoja = item["LJ_PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
					NumeroPedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
					NumeroPedidoCompra = item["PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
					Preco1 = item["PRECO1"].ToDecimal(),
					Preco2 = item["PRECO2"].ToDecimal(),
					Preco3 = item["PRECO3"].ToDecimal(),
					Preco4 = item["PRECO4"].ToDecimal(),
					Quantidade = item["QTDE_ENTRADA"].ToInt32(),
					Valor = item["VALOR"].ToDecimal(),
					Tamanhos = new List<TamanhoEntrada>(),
					Grade = item["GRADE"]?.ToString()?.TrimEnd(),
				};

				// Same 48-slot walk as ConvertDataItem, with the same skip rule for blank or
				// dotted names.
				for (int i = 1; i <= 48; i++)
				{
					var nomeTamanho = item[$"TAMANHO_{i}"]?.ToString();

					if (string.IsNullOrWhiteSpace(nomeTamanho) || nomeTamanho.Contains('.'))
						continue;

					// Every other used size is still listed, with quantity 0 and the default
					// limit, so the grade keeps its shape while only the barcode's size counts.
					// For example, a barcode at position 2 with EN1 = 3 and EN2 = 5 gives
					// quantities 0 and 5.
					if (codigoBarra.Tamanho.Posicao != i)
					{
						itemEntrada.Tamanhos.Add(new TamanhoEntrada
						{
							Tamanho = new entities.Tamanho() { Nome = nomeTamanho, Posicao = i },
							Quantidade = 0,
						});
						// Skips the full-quantity entry below for sizes that do not match.
						continue;
					}

					// Only the slot at the barcode's position gets its stored quantity and an
					// equal limit.
					itemEntrada.Tamanhos.Add(new TamanhoEntrada
					{
						Tamanho = new entities.Tamanho() { Nome = nomeTamanho, Posicao = i },
						Quantidade = item[$"EN{i}"].ToInt32(),
						Limite = item[$"EN{i}"].ToInt32(),
					});
				}

				// QueryItemBarra groups by CODIGO_BARRA, so one product color can produce several
				// items here, one per barcode.
				itens.Add(itemEntrada);
			}

			return itens;
		}

		/// <summary>
		/// One row per LOJA_ENTRADAS record of the configured store. The inner join on LOJAS_VAREJO
		/// supplies CODIGO_FILIAL for the store filter and drops entries whose branch has no store
		/// row. Lookups use left joins, so a missing lookup leaves nulls instead of dropping the
		/// entry. DESC_TIPO_ENTRADA_SAIDA prefers the value stored on the entry and falls back to
		/// the type table. The second LOJAS_VAREJO alias gives the origin branch code. STATUS is
		/// tested in order, so an entry that is both cancelled and closed reads 1. The store code
		/// is read each time this property is evaluated.
		/// </summary>
		public string Query => $@"SELECT 
					    LE.ROMANEIO_PRODUTO, LE.FILIAL, LV.CODIGO_FILIAL, LE.CODIGO_TAB_PRECO, LE.TIPO_ENTRADA_SAIDA, LE.FILIAL_ORIGEM, 
					    LE.NUMERO_NF_TRANSFERENCIA, LE.ROMANEIO_NF_SAIDA, LE.FORNECEDOR, LE.RESPONSAVEL, LE.EMISSAO, LE.DATA_SAIDA, 
                        DESC_TIPO_ENTRADA_SAIDA = COALESCE(LE.DESC_TIPO_ENTRADA_SAIDA, C.DESC_TIPO_ENTRADA_SAIDA), 
                        LE.OBS, LE.ENTRADA_CONFERIDA, LE.ENTRADA_SEM_PRODUTOS, 
					    LE.QTDE_TOTAL, LE.VALOR_TOTAL, LE.FATOR_PRECO, LE.STATUS_TRANSITO, LE.QTDE_NAO_CONFERIDA, 
					    LE.VALOR_NAO_CONFERIDO, LE.ENTRADA_POR, LE.CGC_FORNECEDOR, LE.PEDIDO_STATUS_LOJA, LE.DATA_BAIXA_PEDIDO, 
					    LE.ENTRADA_ENCERRADA, LE.DATA_PARA_TRANSFERENCIA, LE.SERIE_NF_ENTRADA, LE.ENTRADA_CANCELADA,
                        D.TABELA, CODIGO_FILIAL_ORIGEM = E.CODIGO_FILIAL,
                        DESC_SERIE_NF = F.DESCRICAO, F.ESPECIE_SERIE, G.DESC_ESPECIE_SERIE, G.NUMERO_MODELO_FISCAL,
                        H.COD_CLIFOR, H.RAZAO_SOCIAL, LE.CHAVE_NFE,
                        STATUS = CASE 
                                    WHEN LE.ENTRADA_CANCELADA = 1 THEN 1 --CANCELADA
                                    WHEN LE.ENTRADA_ENCERRADA = 1 THEN 2 --ENCERRADA
                                    WHEN LE.ENTRADA_CONFERIDA = 1 THEN 3 --CONFERIDA
                                    ELSE 0                               --PENDENTE
                                 END
				        FROM LOJA_ENTRADAS LE
					        JOIN LOJAS_VAREJO LV ON LV.FILIAL = LE.FILIAL
                            LEFT JOIN LOJA_TIPOS_ENTRADA_SAIDA C ON LE.TIPO_ENTRADA_SAIDA = C.TIPO_ENTRADA_SAIDA
                            LEFT JOIN TABELAS_PRECO D ON LE.CODIGO_TAB_PRECO = D.CODIGO_TAB_PRECO
                            LEFT JOIN LOJAS_VAREJO E ON LE.FILIAL_ORIGEM = E.FILIAL
                            LEFT JOIN SERIES_NF F ON LE.SERIE_NF_ENTRADA = F.SERIE_NF
                            LEFT JOIN CTB_ESPECIE_SERIE G ON LE.ESPECIE_SERIE = G.ESPECIE_SERIE
                            LEFT JOIN CADASTRO_CLI_FOR H ON LE.FORNECEDOR = H.NOME_CLIFOR
					        WHERE LV.CODIGO_FILIAL = '{this._manager.Config.CodLoja}'";

		/// <summary>
		/// One row per LOJA_ENTRADAS_PRODUTO record of the configured store. Every join except the
		/// supplier lookup is inner, so a line whose product, color, grade or parent entry is
		/// missing is left out. The color join accepts COR_PRODUTO or, when that is null, COR from
		/// PRODUTO_CORES. PRODUTOS_TAMANHOS supplies the 48 size names of the product's grade that
		/// the converters pair with EN1 to EN48. STATUS repeats the header CASE for the parent
		/// entry, and NfNumero turns a null invoice number into an empty string.
		/// </summary>
		public string QueryItem => $@"SELECT 
	                P.DESC_PRODUTO, LEP.ROMANEIO_PRODUTO, LEP.FILIAL, LV.CODIGO_FILIAL, LEP.PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, QTDE_ENTRADA, 
	                PRECO1, PRECO2, PRECO3, PRECO4, VALOR, LE.FORNECEDOR, COD_FORNECEDOR = CC.COD_CLIFOR, P.GRADE, P.VARIA_PRECO_TAM, P.PONTEIRO_PRECO_TAM,
	                EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, 
	                EN13, EN14, EN15, EN16, EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, 
	                EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, EN33, EN34, EN35, EN36, 
	                EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48, 
	                COR_SORTIDA_TROCADA, PEDIDO_COMPRA, PEDIDO, LEP.DATA_PARA_TRANSFERENCIA, 
	                LJ_PEDIDO_COMPRA, LJ_ITEM_PEDIDO, ENTREGA_PEDIDO,
	                PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48,
                    STATUS = CASE 
                                WHEN LE.ENTRADA_CANCELADA = 1 THEN 1 --CANCELADA
                                WHEN LE.ENTRADA_ENCERRADA = 1 THEN 2 --ENCERRADA
                                WHEN LE.ENTRADA_CONFERIDA = 1 THEN 3 --CONFERIDA
                                ELSE 0                               --PENDENTE
                                END,
                    NfNumero = isnull( le.numero_nf_transferencia, '')
	                FROM LOJA_ENTRADAS_PRODUTO LEP 
		                JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
		                JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
                        JOIN PRODUTO_CORES PC  ON P.PRODUTO = PC.PRODUTO AND LEP.COR_PRODUTO = isnull(PC.COR_PRODUTO,  PC.COR )
		                JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                        JOIN LOJA_ENTRADAS LE ON LEP.ROMANEIO_PRODUTO = LE.ROMANEIO_PRODUTO AND LEP.FILIAL = LE.FILIAL
                        LEFT JOIN CADASTRO_CLI_FOR CC ON LE.FORNECEDOR = CC.NOME_CLIFOR
	                WHERE LV.CODIGO_FILIAL = '{this._manager.Config.CodLoja}'";


		/// <summary>
		/// Used through string.Format, with {0} as the store code in both branches. The first
		/// branch takes entry lines whose entry has STATUS 2. The second takes LOJA_SAIDAS_ORIGEM
		/// lines tied back to an entry through ROMANEIO_PRODUTO_ENTRADA, with quantities negated
		/// and prices zeroed. The outer GROUP BY sums both, so EN1 = 10 on the entry and 3 on
		/// linked outgoing lines gives 7. EMISSAO and NfNumero are grouped, and order columns are
		/// blank constants. Because of string.Format, any literal brace in this text must be
		/// doubled.
		/// </summary>
		public string QueryItemDevolucao => @"select DESC_PRODUTO,ROMANEIO_PRODUTO, FILIAL,CODIGO_FILIAL,PRODUTO,COR_PRODUTO, DESC_COR_PRODUTO, QTDE_ENTRADA = SUM(ISNULL(QTDE_ENTRADA, 0)), PRECO1 = SUM(PRECO1), PRECO2 = SUM(PRECO2), PRECO3 = SUM(PRECO3), PRECO4 = SUM(PRECO4), VALOR = SUM(VALOR),
	                                               FORNECEDOR, COD_FORNECEDOR, GRADE, VARIA_PRECO_TAM, PONTEIRO_PRECO_TAM,
                                                        COR_SORTIDA_TROCADA = '', PEDIDO_COMPRA = '', PEDIDO = '', DATA_PARA_TRANSFERENCIA = '', LJ_PEDIDO_COMPRA = '', LJ_ITEM_PEDIDO = '', ENTREGA_PEDIDO = '',
	                                               EN1 = SUM(EN1), EN2 = SUM(EN2), EN3 = SUM(EN3), EN4 = SUM(EN4), EN5 = SUM(EN5), EN6 = SUM(EN6), EN7 = SUM(EN7), EN8 = SUM(EN8), EN9 = SUM(EN9), EN10 = SUM(EN10), EN11 = SUM(EN11), EN12 = SUM(EN12), 
	                                               EN13 = SUM(EN13), EN14 = SUM(EN14), EN15 = SUM(EN15), EN16 = SUM(EN16), EN17 = SUM(EN17), EN18 = SUM(EN18), EN19 = SUM(EN19), EN20 = SUM(EN20), EN21 = SUM(EN21), EN22 = SUM(EN22), EN23 = SUM(EN23), EN24 = SUM(EN24), 
	                                               EN25 = SUM(EN25), EN26 = SUM(EN26), EN27 = SUM(EN27), EN28 = SUM(EN28), EN29 = SUM(EN29), EN30 = SUM(EN30), EN31 = SUM(EN31), EN32 = SUM(EN32), EN33 = SUM(EN33), EN34 = SUM(EN34), EN35 = SUM(EN35), EN36 = SUM(EN36), 
	                                               EN37 = SUM(EN37), EN38 = SUM(EN38), EN39 = SUM(EN39), EN40 = SUM(EN40), EN41 = SUM(EN41), EN42 = SUM(EN42), EN43 = SUM(EN43), EN44 = SUM(EN44), EN45 = SUM(EN45), EN46 = SUM(EN46), EN47 = SUM(EN47), EN48 = SUM(EN48),
	                                               TAMANHO_1,  TAMANHO_2,  TAMANHO_3,  TAMANHO_4,  TAMANHO_5,  TAMANHO_6,  TAMANHO_7,  TAMANHO_8,  TAMANHO_9,  TAMANHO_10, 
		                                            TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, 
		                                            TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, 
		                                            TAMANHO_31, TAMANHO_32, TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, 
		                                            TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48, STATUS, NfNumero, EMISSAO
	                                                      from (
                                            select 
	                                            *
                                             from (SELECT 
	                                                            P.DESC_PRODUTO, LEP.ROMANEIO_PRODUTO, LEP.FILIAL, LV.CODIGO_FILIAL, LEP.PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, (ISNULL(QTDE_ENTRADA, 0)) AS QTDE_ENTRADA, 
	                                                            PRECO1, PRECO2, PRECO3, PRECO4, ISNULL(VALOR, 0) AS Valor, LE.FORNECEDOR, COD_FORNECEDOR = CC.COD_CLIFOR, P.GRADE,P.VARIA_PRECO_TAM, P.PONTEIRO_PRECO_TAM,
	                                                            EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, 
	                                                            EN13, EN14, EN15, EN16, EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, 
	                                                            EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, EN33, EN34, EN35, EN36, 
	                                                            EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48, 
	                                                            --COR_SORTIDA_TROCADA, PEDIDO_COMPRA, PEDIDO, LEP.DATA_PARA_TRANSFERENCIA, 
	                                                            --LJ_PEDIDO_COMPRA, LJ_ITEM_PEDIDO, ENTREGA_PEDIDO,
	                                                            PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                                                            PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                                                            PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                                                            PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                                                            PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48,
                                                                STATUS = CASE 
                                                                            WHEN LE.ENTRADA_CANCELADA = 1 THEN 1 --CANCELADA
                                                                            WHEN LE.ENTRADA_ENCERRADA = 1 THEN 2 --ENCERRADA
                                                                            WHEN LE.ENTRADA_CONFERIDA = 1 THEN 3 --CONFERIDA
                                                                            ELSE 0                               --PENDENTE
                                                                            END,
                                                                NfNumero = isnull( le.numero_nf_transferencia, ''),
                                                                LE.EMISSAO
	                                                            FROM LOJA_ENTRADAS_PRODUTO LEP 
		                                                            JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
		                                                            JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
                                                                    JOIN PRODUTO_CORES PC  ON P.PRODUTO = PC.PRODUTO AND LEP.COR_PRODUTO = isnull(PC.COR_PRODUTO,  PC.COR )
		                                                            JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                                                    JOIN LOJA_ENTRADAS LE ON LEP.ROMANEIO_PRODUTO = LE.ROMANEIO_PRODUTO AND LEP.FILIAL = LE.FILIAL
                                                                    LEFT JOIN CADASTRO_CLI_FOR CC ON LTRIM(RTRIM(LE.FORNECEDOR)) = LTRIM(RTRIM(CC.NOME_CLIFOR))
	                                                            WHERE LV.CODIGO_FILIAL = '{0}') as sw where STATUS = '2'
                                            union all
                                            select * from (SELECT 
	                                                           P.DESC_PRODUTO, ROMANEIO_PRODUTO = LEP.ROMANEIO_PRODUTO_ENTRADA, LEP.FILIAL, LV.CODIGO_FILIAL, LEP.PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, (ISNULL(QTDE_ENTRADA, 0) * -1) AS QTDE_ENTRADA, 
																PRECO1 = 0, PRECO2= 0, PRECO3= 0, PRECO4= 0, VALOR = 0, LE.FORNECEDOR, COD_FORNECEDOR = CC.COD_CLIFOR, P.GRADE, P.VARIA_PRECO_TAM, P.PONTEIRO_PRECO_TAM,
                                                                 EN1 = (ISNULL(EN1,0) * -1), EN2 = (ISNULL(EN2,0) * -1), EN3 = (ISNULL(EN3,0) * -1), EN4 = (ISNULL(EN4,0) * -1), EN5 = (ISNULL(EN5,0) * -1), EN6 = (ISNULL(EN6,0) * -1), EN7 = (ISNULL(EN7,0) * -1), EN8 = (ISNULL(EN8,0) * -1), EN9 = (ISNULL(EN9,0) * -1), EN10 = (ISNULL(EN10,0) * -1), EN11 = (ISNULL(EN11,0) * -1), EN12 = (ISNULL(EN12,0) * -1), 
						                                         EN13 = (ISNULL(EN13,0) * -1), EN14 = (ISNULL(EN14,0) * -1),  EN15 = (ISNULL(EN15,0) * -1), EN16 = (ISNULL(EN16,0) * -1), EN17 = (ISNULL(EN17,0) * -1), EN18 = (ISNULL(EN18,0) * -1), EN19 = (ISNULL(EN19,0) * -1), EN20 = (ISNULL(EN20,0) * -1), EN21 = (ISNULL(EN21,0) * -1), EN22 = (ISNULL(EN22,0) * -1), EN23 = (ISNULL(EN23,0) * -1), EN24 = (ISNULL(EN24,0) * -1), 
						                                         EN25 = (ISNULL(EN25,0) * -1), EN26 = (ISNULL(EN26,0) * -1), EN27 = (ISNULL(EN27,0) * -1), EN28 = (ISNULL(EN28,0) * -1), EN29 = (ISNULL(EN29,0) * -1), EN30 = (ISNULL(EN30,0) * -1), EN31 = (ISNULL(EN31,0) * -1), EN32 = (ISNULL(EN32,0) * -1), EN33 = (ISNULL(EN33,0) * -1), EN34 = (ISNULL(EN34,0) * -1), EN35 = (ISNULL(EN35,0) * -1), EN36 = (ISNULL(EN36,0) * -1), 
						                                         EN37 = (ISNULL(EN37,0) * -1), EN38 = (ISNULL(EN38,0) * -1), EN39 = (ISNULL(EN39,0) * -1), EN40 = (ISNULL(EN40,0) * -1), EN41 = (ISNULL(EN41,0) * -1), EN42 = (ISNULL(EN42,0) * -1), EN43 = (ISNULL(EN43,0) * -1), EN44 = (ISNULL(EN44,0) * -1), EN45 = (ISNULL(EN45,0) * -1), EN46 = (ISNULL(EN46,0) * -1), EN47 = (ISNULL(EN47,0) * -1), EN48 = (ISNULL(EN48,0) * -1), 
																--COR_SORTIDA_TROCADA = '', PEDIDO_COMPRA = '', PEDIDO= '', LEP.DATA_PARA_TRANSFERENCIA, 
																--LJ_PEDIDO_COMPRA= '', LJ_ITEM_PEDIDO = '', ENTREGA_PEDIDO = '',
																PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
																PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
																PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
																PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
																PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48,
																STATUS = 2,
																NfNumero = isnull( le.numero_nf_transferencia, ''),
                                                                LE.EMISSAO
																FROM LOJA_SAIDAS_ORIGEM LEP 
																	JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
																	JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
																	JOIN PRODUTO_CORES PC  ON P.PRODUTO = PC.PRODUTO AND LEP.COR_PRODUTO = isnull(PC.COR_PRODUTO,  PC.COR )
																	JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
																	JOIN LOJA_ENTRADAS LE ON LEP.ROMANEIO_PRODUTO_ENTRADA = LE.ROMANEIO_PRODUTO AND LEP.FILIAL = LE.FILIAL
																	LEFT JOIN CADASTRO_CLI_FOR CC ON LE.FORNECEDOR = CC.NOME_CLIFOR
	                                                            WHERE LV.CODIGO_FILIAL = '{0}') as sw where STATUS = '2') as subTot
	                                                            group by 
	                                            DESC_PRODUTO,ROMANEIO_PRODUTO, FILIAL,CODIGO_FILIAL,PRODUTO,COR_PRODUTO,DESC_COR_PRODUTO, --PRECO1, PRECO2, PRECO3, PRECO4,
	                                            FORNECEDOR, COD_FORNECEDOR, GRADE, VARIA_PRECO_TAM, PONTEIRO_PRECO_TAM,
	                                            --COR_SORTIDA_TROCADA, PEDIDO_COMPRA, PEDIDO, DATA_PARA_TRANSFERENCIA, 
	                                                            --LJ_PEDIDO_COMPRA, LJ_ITEM_PEDIDO, ENTREGA_PEDIDO,
	                                                            TAMANHO_1,  TAMANHO_2,  TAMANHO_3,  TAMANHO_4,  TAMANHO_5,  TAMANHO_6,  TAMANHO_7,  TAMANHO_8,  TAMANHO_9,  TAMANHO_10, 
			                                            TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, 
			                                            TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, 
			                                            TAMANHO_31, TAMANHO_32, TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, 
		                                                TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48, COD_FORNECEDOR, STATUS, NfNumero, EMISSAO";

		/// <summary>
		/// Barcode variant of the return query, with {0} as the store code. Entry lines of any
		/// status and negated outgoing lines tied to an entry are both joined to PRODUTOS_BARRA on
		/// product and color, then grouped per barcode with sizes summed slot by slot. Outgoing
		/// rows carry STATUS 2 and null order fields. Rows merge only when every grouped column
		/// matches, order fields and status included. The caller's status filter is applied outside
		/// this text.
		/// </summary>
		public string QueryItemBarra => @"SELECT DESC_PRODUTO, ROMANEIO_PRODUTO, FILIAL, CODIGO_FILIAL, PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO, LJ_PEDIDO_COMPRA,
                                        PRECO1 = SUM(PRECO1),  PRECO2 = SUM(PRECO2), PRECO3 = SUM(PRECO3), PRECO4 = SUM(PRECO4), VALOR = SUM(VALOR),QTDE_ENTRADA = SUM(QTDE_ENTRADA),
                                        FORNECEDOR, COD_FORNECEDOR, GRADE,
                                        EN1 = SUM(EN1), EN2 = SUM(EN2), EN3 = SUM(EN3), EN4 = SUM(EN4), EN5 = SUM(EN5), EN6 = SUM(EN6), EN7 = SUM(EN7), EN8 = SUM(EN8), EN9 = SUM(EN9), EN10 = SUM(EN10), EN11 = SUM(EN11), EN12 = SUM(EN12), 
                                        EN13 = SUM(EN13), EN14 = SUM(EN14), EN15 = SUM(EN15), EN16 = SUM(EN16), EN17 = SUM(EN17), EN18 = SUM(EN18), EN19 = SUM(EN19), EN20 = SUM(EN20), EN21 = SUM(EN21), EN22 = SUM(EN22), EN23 = SUM(EN23), EN24 = SUM(EN24), 
                                        EN25 = SUM(EN25), EN26 = SUM(EN26), EN27 = SUM(EN27), EN28 = SUM(EN28), EN29 = SUM(EN29), EN30 = SUM(EN30), EN31 = SUM(EN31), EN32 = SUM(EN32), EN33 = SUM(EN33), EN34 = SUM(EN34), EN35 = SUM(EN35), EN36 = SUM(EN36), 
                                        EN37 = SUM(EN37), EN38 = SUM(EN38), EN39 = SUM(EN39), EN40 = SUM(EN40), EN41 = SUM(EN41), EN42 = SUM(EN42), EN43 = SUM(EN43), EN44 = SUM(EN44), EN45 = SUM(EN45), EN46 = SUM(EN46), EN47 = SUM(EN47), EN48 = SUM(EN48), 
                                        COR_SORTIDA_TROCADA, PEDIDO_COMPRA, PEDIDO, CODIGO_BARRA,
                                        LJ_ITEM_PEDIDO, ENTREGA_PEDIDO, 
                                        TAMANHO_1,  TAMANHO_2,  TAMANHO_3,  TAMANHO_4,  TAMANHO_5,  TAMANHO_6,  TAMANHO_7,  TAMANHO_8,  TAMANHO_9,  TAMANHO_10, 
                                        TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, 
                                        TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, 
                                        TAMANHO_31, TAMANHO_32, TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, 
                                        TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48, STATUS, nfnumero FROM (
                            select * from (SELECT 
										P.DESC_PRODUTO, LEP.ROMANEIO_PRODUTO, LEP.FILIAL, LV.CODIGO_FILIAL, LEP.PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, QTDE_ENTRADA, 
										PRECO1, PRECO2, PRECO3, PRECO4, VALOR, 
										LE.FORNECEDOR, COD_FORNECEDOR = CC.COD_CLIFOR, P.GRADE,
										EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, 
										EN13, EN14, EN15, EN16, EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, 
										EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, EN33, EN34, EN35, EN36, 
										EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48, 
										COR_SORTIDA_TROCADA, PEDIDO_COMPRA, PEDIDO, 
										LJ_PEDIDO_COMPRA, LJ_ITEM_PEDIDO = null, ENTREGA_PEDIDO,
										PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
										PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
										PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
										PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
										PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48,
										STATUS = CASE 
													WHEN LE.ENTRADA_CANCELADA = 1 THEN 1 --CANCELADA
													WHEN LE.ENTRADA_ENCERRADA = 1 THEN 2 --ENCERRADA
													WHEN LE.ENTRADA_CONFERIDA = 1 THEN 3 --CONFERIDA
													ELSE 0                               --PENDENTE
													END,
										NfNumero = LE.NUMERO_NF_TRANSFERENCIA,
										Codigo_Barra
										FROM LOJA_ENTRADAS_PRODUTO LEP 
											JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
											JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
											JOIN PRODUTO_CORES PC  ON P.PRODUTO = PC.PRODUTO AND LEP.COR_PRODUTO = isnull(PC.COR_PRODUTO,  PC.COR )
											JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
											JOIN PRODUTOS_BARRA PB ON PB.PRODUTO = P.PRODUTO AND  PB.COR_PRODUTO = PC.COR_PRODUTO -- AND PB.GRADE = '{2}'
											JOIN LOJA_ENTRADAS LE ON LEP.ROMANEIO_PRODUTO = LE.ROMANEIO_PRODUTO AND LEP.FILIAL = LE.FILIAL
											LEFT JOIN CADASTRO_CLI_FOR CC ON LE.FORNECEDOR = CC.NOME_CLIFOR
										WHERE LV.CODIGO_FILIAL = '{0}') as sw 
                    union all
                    select * from (SELECT 
										P.DESC_PRODUTO, ROMANEIO_PRODUTO = LEP.ROMANEIO_PRODUTO_ENTRADA, LEP.FILIAL, LV.CODIGO_FILIAL, LEP.PRODUTO, LEP.COR_PRODUTO, PC.DESC_COR_PRODUTO, QTDE_ENTRADA, 
                                        PRECO1 = 0, PRECO2 = 0, PRECO3 = 0, PRECO4 = 0, VALOR = 0, 
                                        LE.FORNECEDOR, COD_FORNECEDOR = CC.COD_CLIFOR, P.GRADE,
                                        EN1 = (ISNULL(EN1,0) * -1), EN2 = (ISNULL(EN2,0) * -1), EN3 = (ISNULL(EN3,0) * -1), EN4 = (ISNULL(EN4,0) * -1), EN5 = (ISNULL(EN5,0) * -1), EN6 = (ISNULL(EN6,0) * -1), EN7 = (ISNULL(EN7,0) * -1), EN8 = (ISNULL(EN8,0) * -1), EN9 = (ISNULL(EN9,0) * -1), EN10 = (ISNULL(EN10,0) * -1), EN11 = (ISNULL(EN11,0) * -1), EN12 = (ISNULL(EN12,0) * -1), 
						                                EN13 = (ISNULL(EN13,0) * -1), EN14 = (ISNULL(EN14,0) * -1),  EN15 = (ISNULL(EN15,0) * -1), EN16 = (ISNULL(EN16,0) * -1), EN17 = (ISNULL(EN17,0) * -1), EN18 = (ISNULL(EN18,0) * -1), EN19 = (ISNULL(EN19,0) * -1), EN20 = (ISNULL(EN20,0) * -1), EN21 = (ISNULL(EN21,0) * -1), EN22 = (ISNULL(EN22,0) * -1), EN23 = (ISNULL(EN23,0) * -1), EN24 = (ISNULL(EN24,0) * -1), 
						                                EN25 = (ISNULL(EN25,0) * -1), EN26 = (ISNULL(EN26,0) * -1), EN27 = (ISNULL(EN27,0) * -1), EN28 = (ISNULL(EN28,0) * -1), EN29 = (ISNULL(EN29,0) * -1), EN30 = (ISNULL(EN30,0) * -1), EN31 = (ISNULL(EN31,0) * -1), EN32 = (ISNULL(EN32,0) * -1), EN33 = (ISNULL(EN33,0) * -1), EN34 = (ISNULL(EN34,0) * -1), EN35 = (ISNULL(EN35,0) * -1), EN36 = (ISNULL(EN36,0) * -1), 
						                                EN37 = (ISNULL(EN37,0) * -1), EN38 = (ISNULL(EN38,0) * -1), EN39 = (ISNULL(EN39,0) * -1), EN40 = (ISNULL(EN40,0) * -1), EN41 = (ISNULL(EN41,0) * -1), EN42 = (ISNULL(EN42,0) * -1), EN43 = (ISNULL(EN43,0) * -1), EN44 = (ISNULL(EN44,0) * -1), EN45 = (ISNULL(EN45,0) * -1), EN46 = (ISNULL(EN46,0) * -1), EN47 = (ISNULL(EN47,0) * -1), EN48 = (ISNULL(EN48,0) * -1), 
                                        COR_SORTIDA_TROCADA = null, 
                                        PEDIDO_COMPRA = null, 
                                        PEDIDO = null,
                                        LJ_PEDIDO_COMPRA = null, LJ_ITEM_PEDIDO = null, ENTREGA_PEDIDO = null,
                                        PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
                                        PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
                                        PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
                                        PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
                                        PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48,
                                        STATUS = 2,
                                        NfNumero = LE.NUMERO_NF_TRANSFERENCIA,
                                        CODIGO_BARRA
                                        FROM LOJA_SAIDAS_ORIGEM LEP 
                                            JOIN LOJAS_VAREJO LV ON LV.FILIAL = LEP.FILIAL
                                            JOIN PRODUTOS P ON LEP.PRODUTO = P.PRODUTO
                                            JOIN PRODUTO_CORES PC  ON P.PRODUTO = PC.PRODUTO AND LEP.COR_PRODUTO = isnull(PC.COR_PRODUTO,  PC.COR )
                                            JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                            JOIN PRODUTOS_BARRA PB ON PB.PRODUTO = P.PRODUTO AND  PB.COR_PRODUTO = PC.COR_PRODUTO -- AND PB.GRADE = '{2}'
                                            JOIN LOJA_ENTRADAS LE ON LEP.ROMANEIO_PRODUTO_ENTRADA = LE.ROMANEIO_PRODUTO AND LEP.FILIAL = LE.FILIAL
                                            LEFT JOIN CADASTRO_CLI_FOR CC ON LE.FORNECEDOR = CC.NOME_CLIFOR
                                        WHERE LV.CODIGO_FILIAL = '{0}') as sw) AS SUB
                    group by	DESC_PRODUTO, ROMANEIO_PRODUTO, 
								FILIAL, CODIGO_FILIAL, PRODUTO, COR_PRODUTO, DESC_COR_PRODUTO, LJ_PEDIDO_COMPRA,
								FORNECEDOR, GRADE, COR_SORTIDA_TROCADA, PEDIDO_COMPRA, PEDIDO,LJ_ITEM_PEDIDO, ENTREGA_PEDIDO, COD_FORNECEDOR,
                                TAMANHO_1,  TAMANHO_2,  TAMANHO_3,  TAMANHO_4,  TAMANHO_5,  TAMANHO_6,  TAMANHO_7,  TAMANHO_8,  TAMANHO_9,  TAMANHO_10, 
                                TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, 
                                TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, 
                                TAMANHO_31, TAMANHO_32, TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, 
                                TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48,
                                CODIGO_BARRA, status, nfnumero";

		/// <summary>
		/// Builds the header SELECT for the filtered list and the count. Each supplied filter
		/// appends " and &lt;condition&gt;". If any was added, the base query is wrapped as a
		/// derived table so the WHERE can use its computed columns, such as CODIGO_FILIAL_ORIGEM,
		/// DESC_TIPO_ENTRADA_SAIDA and STATUS. Null or blank strings and null bounds add nothing,
		/// so with no filters Query comes back unchanged.
		/// </summary>
		public string GetQuery(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? valorTotalDe, Decimal? valorTotalAte)
		{
			var sql = Query;

			var filterString = string.Empty;

			// The keyword search matches one concatenated string of code, supplier, tax id, origin
			// branch, origin code and movement description. COALESCE keeps a null column from
			// making the whole concatenation null and so hiding the row.
			if (!string.IsNullOrWhiteSpace(chaves))
				filterString += $" and romaneio_produto + coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') + coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') + coalesce(desc_tipo_entrada_saida, '') like '{chaves.ToSqlSearchKey()}'";

			// Code and outgoing-record filters are prefix matches: codigo AB matches AB1 and AB22,
			// but not XAB.
			if (!string.IsNullOrWhiteSpace(codigo))
				filterString += $" and romaneio_produto like '{EscapeSql(codigo)}%'";

			if (!string.IsNullOrWhiteSpace(romaneioSaida))
				filterString += $" and romaneio_nf_saida like '{EscapeSql(romaneioSaida)}%'";

			// The origin filter uses the search key as the whole pattern with no trailing %,
			// unlike the supplier filter below, which appends one.
			if (!string.IsNullOrWhiteSpace(filialOrigem))
				filterString += $" and coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') like '{filialOrigem.ToSqlSearchKey()}'";

			if (!string.IsNullOrWhiteSpace(terceiro))
				filterString += $" and coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') like '{terceiro.ToSqlSearchKey()}%'";

			// Both emission bounds are inclusive.
			if (emissaoDe.HasValue)
				filterString += $" and emissao >= '{emissaoDe.Value.ToSqlString()}'";

			if (emissaoAte.HasValue)
				filterString += $" and emissao <= '{emissaoAte.Value.ToSqlString()}'";

			// Both total-value bounds are inclusive.
			if (valorTotalDe.HasValue)
				filterString += $" and valor_total >= '{valorTotalDe}'";

			if (valorTotalAte.HasValue)
				filterString += $" and valor_total <= '{valorTotalAte}'";

			// Substring(5) drops the leading " and " (five characters) of the first condition. For
			// example, only codigo = AB leaves romaneio_produto like 'AB%' after the WHERE.
			if (!string.IsNullOrWhiteSpace(filterString))
				sql = $"select * from ({sql}) as sw where {filterString.Substring(5)}";

			return sql;
		}

		/// <summary>
		/// Line-query counterpart of GetQuery over QueryItem. It takes optional keyword, supplier
		/// code, entry code and status filters; all are exact matches except the keyword, and they
		/// are combined the same way.
		/// </summary>
		public string GetQueryItem(string chaves, string codigoTerceiro, string codigoEntrada, StatusMovimentacao? status)
		{
			var sql = QueryItem;

			var filterString = string.Empty;

			if (!string.IsNullOrWhiteSpace(chaves))
				filterString += $" and coalesce(ROMANEIO_PRODUTO, '') + coalesce(PRODUTO, '') + coalesce(COR_PRODUTO, '') + coalesce(PEDIDO_COMPRA, '') + coalesce(COR_PRODUTO, '') + coalesce(NfNumero, '') like '{chaves.ToSqlSearchKey()}'";

			if (!string.IsNullOrWhiteSpace(codigoTerceiro))
				filterString += $" and COD_FORNECEDOR = '{EscapeSql(codigoTerceiro)}'";

			if (!string.IsNullOrWhiteSpace(codigoEntrada))
				filterString += $" and ROMANEIO_PRODUTO = '{EscapeSql(codigoEntrada)}'";

			// The status enum is compared by its integer value against the STATUS code from the
			// CASE in the query.
			if (status.HasValue)
				filterString += $" and STATUS = '{(int)status}'";

			// The derived-table wrap is what lets the aliased columns COD_FORNECEDOR, NfNumero and
			// STATUS be filtered.
			if (!string.IsNullOrWhiteSpace(filterString))
				sql = $"select * from ({sql}) as sw where {filterString.Substring(5)}";

			return sql;
		}

		/// <summary>
		/// Applies the same filters as GetQueryItem over QueryItemDevolucao after the store code is
		/// formatted in. The rows are already netted and grouped, so the filters act on the summed
		/// rows.
		/// </summary>
		public string GetQueryItemDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, StatusMovimentacao? status)
		{
			// CodLoja fills {0} in both branches of the union.
			var sql = string.Format(QueryItemDevolucao, this._manager.Config.CodLoja, codigoTerceiro);

			var filterString = string.Empty;

			// The concatenation includes PEDIDO_COMPRA, which this query sets to an empty string,
			// so the keyword matches on entry code, product, color and invoice number.
			if (!string.IsNullOrWhiteSpace(chaves))
				filterString += $" and coalesce(ROMANEIO_PRODUTO, '') + coalesce(PRODUTO, '') + coalesce(COR_PRODUTO, '') + coalesce(PEDIDO_COMPRA, '') + coalesce(COR_PRODUTO, '') + coalesce(NfNumero, '') like '{chaves.ToSqlSearchKey()}'";

			if (!string.IsNullOrWhiteSpace(codigoTerceiro))
				filterString += $" and COD_FORNECEDOR = '{EscapeSql(codigoTerceiro)}'";

			if (!string.IsNullOrWhiteSpace(codigoEntrada))
				filterString += $" and ROMANEIO_PRODUTO = '{EscapeSql(codigoEntrada)}'";

			// Rows of this query are limited to STATUS 2 inside it, so any other status value here
			// yields no rows.
			if (status.HasValue)
				filterString += $" and STATUS = '{(int)status}'";

			// Same stripping of the leading " and ", wrapped with the alias sub.
			if (!string.IsNullOrWhiteSpace(filterString))
				sql = $"select * from ({sql}) as sub where {filterString.Substring(5)}";

			return sql;
		}

		/// <summary>
		/// Barcode counterpart of GetQueryItem: it formats QueryItemBarra and filters it the same
		/// way, with CODIGO_BARRA added to the keyword concatenation. codigoBarra and its Tamanho
		/// must be non-null, since both are read while formatting.
		/// </summary>
		public string GetQueryItemBarra(string chaves, string codigoTerceiro, string codigoEntrada, StatusMovimentacao? status, CodigoBarra codigoBarra)
		{
			// The store code fills {0} in both branches.
			var sql = string.Format(QueryItemBarra, this._manager.Config.CodLoja, codigoBarra.Codigo, codigoBarra.Tamanho.Nome);

			var filterString = string.Empty;

			if (!string.IsNullOrWhiteSpace(chaves))
				filterString += $" and coalesce(ROMANEIO_PRODUTO, '') + coalesce(PRODUTO, '') + coalesce(COR_PRODUTO, '') + coalesce(PEDIDO_COMPRA, '') + coalesce(CODIGO_BARRA, '') + coalesce(COR_PRODUTO, '') + coalesce(NfNumero, '') like '{chaves.ToSqlSearchKey()}'";

			if (!string.IsNullOrWhiteSpace(codigoTerceiro))
				filterString += $" and COD_FORNECEDOR = '{EscapeSql(codigoTerceiro)}'";

			if (!string.IsNullOrWhiteSpace(codigoEntrada))
				filterString += $" and ROMANEIO_PRODUTO = '{EscapeSql(codigoEntrada)}'";

			// In the barcode query, STATUS is the per-entry CASE for entry rows and a constant 2
			// for outgoing rows, so this filter decides which entry rows take part.
			if (status.HasValue)
				filterString += $" and STATUS = '{(int)status}'";

			if (!string.IsNullOrWhiteSpace(filterString))
				sql = $"select * from ({sql}) as sw where {filterString.Substring(5)}";

			return sql;
		}

		/// <summary>
		/// Looks up an incoming movement type (INDICADOR_ENTRADA_SAIDA = 'E') whose description
		/// contains nome. It returns null only when the table has no incoming type at all.
		/// </summary>
		public entities.TipoMovimentacao GetTransferencia(string nome)
		{
			// nome is wrapped in % on both sides, so it matches anywhere in the description. TOP 1
			// without ORDER BY leaves the choice among several matches to the server.
			var sql = $@"SELECT 
	                                    TOP 1 TIPO_ENTRADA_SAIDA, DESC_TIPO_ENTRADA_SAIDA 
                                    FROM 
	                                    LOJA_TIPOS_ENTRADA_SAIDA 
                                    WHERE 
	                                    DESC_TIPO_ENTRADA_SAIDA like '%{EscapeSql(nome)}%' and INDICADOR_ENTRADA_SAIDA = 'E'";

			var dt = this._manager.SqlQuery(sql).DataTable;

			// When nothing matches, falls back to any incoming type, so the caller gets some type
			// whenever at least one exists.
			if (dt.Rows.Count == 0)
			{
				sql = @"SELECT 
                        TOP 1 TIPO_ENTRADA_SAIDA, DESC_TIPO_ENTRADA_SAIDA
                    FROM
                        LOJA_TIPOS_ENTRADA_SAIDA
                    WHERE
                        INDICADOR_ENTRADA_SAIDA = 'E'";

				dt = this._manager.SqlQuery(sql).DataTable;
			}

			// At most one row comes back. It is mapped to a TipoMovimentacao, and FirstOrDefault
			// gives null for an empty table.
			return
				(from item in dt.Select().ToList()
				 select new entities.TipoMovimentacao
				 {
					 Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
					 Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd()
				 }).ToList().FirstOrDefault();
		}

		/// <summary>
		/// Fetches one header by code through the full Query, so the entry must belong to the
		/// configured store. Returns null when not found.
		/// </summary>
		public entities.Entrada Get(string codigo)
		{
			var sql = $"select * from ({this.Query}) as sw where ROMANEIO_PRODUTO = '{EscapeSql(codigo)}'";

			var entrada = ConvertData(this._manager.SqlQuery(sql)).FirstOrDefault();

			return entrada;
		}

		/// <summary>
		/// Every header of the configured store, newest emission first.
		/// </summary>
		public List<entities.Entrada> GetAll()
		{
			var sql = $"select * from ({this.Query}) as sub order by EMISSAO desc";

			var itens = ConvertData(this._manager.SqlQuery(sql));

			return itens;
		}

		/// <summary>
		/// Unpaged filtered list, built from the same text that Count uses, so the two agree.
		/// </summary>
		public List<entities.Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? valorTotalDe, Decimal? valorTotalAte)
		{
			var sql = this.GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

			var itens = ConvertData(this._manager.SqlQuery(sql));

			return itens;
		}

		/// <summary>
		/// Paged filtered list. Sorting, skip and take are applied by Manager.SqlQuery on top of
		/// the GetQuery text. sortExpression goes through ToDefault with "data_para_transferencia
		/// desc, romaneio_produto" as the default, and sort names must be columns of the header
		/// query.
		/// </summary>
		public List<entities.Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? valorTotalDe, Decimal? valorTotalAte, string sortExpression, int skip, int take)
		{
			var sql = this.GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

			var itens = ConvertData(this._manager.SqlQuery(sql, sortExpression.ToDefault("data_para_transferencia desc, romaneio_produto"), skip, take));

			return itens;
		}

		/// <summary>
		/// Lists invoice series flagged for entry use (UTILIZA_NA_ENTRADA = '1') as code and
		/// description only. The list is not restricted by store.
		/// </summary>
		public List<SerieNF> GetAllSeriesEntrada()
		{
			var sql = "select SERIE_NF, DESCRICAO from SERIES_NF where UTILIZA_NA_ENTRADA = '1'";

			var dt = this._manager.SqlQuery(sql);

			return
				(from item in dt.DataTable.Select().ToList()
				 select new SerieNF
				 {
					 Nome = item["DESCRICAO"]?.ToString()?.TrimEnd(),
					 Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd()
				 }).ToList();
		}

		/// <summary>
		/// Counts the rows of exactly the text GetQuery builds, so the result matches what the
		/// filtered GetAll overloads return before paging.
		/// </summary>
		public int Count(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? valorTotalDe, Decimal? valorTotalAte)
		{
			var sql = $"select count(0) from ({this.GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte)}) as sc";

			// SqlQueryUniq yields a single value, converted with ToInt32.
			var result = this._manager.SqlQueryUniq(sql).ToInt32();

			return result;
		}

		/// <summary>
		/// Pending means not closed and not cancelled. Checked entries still appear, because only
		/// the two raw flags are tested, not STATUS.
		/// </summary>
		public List<entities.Entrada> GetAllPendente()
		{
			var sql = $"select * from ({this.Query}) as sub where ENTRADA_ENCERRADA = 0 and ENTRADA_CANCELADA = 0 order by EMISSAO desc";

			var itens = ConvertData(this._manager.SqlQuery(sql));

			return itens;
		}

		/// <summary>
		/// All lines of one entry, of any status. A null or blank code adds no filter and returns
		/// every line of the store.
		/// </summary>
		public List<ItemEntrada> GetItens(string codigo)
		{
			var sql = this.GetQueryItem(null, null, codigo, null);

			var itens = this.ConvertDataItem(this._manager.SqlQuery(sql));

			return itens;
		}

		/// <summary>
		/// The unpaged return candidates use QueryItem, not the netted return query, so quantities
		/// are the raw entered ones, filtered to closed status.
		/// </summary>
		public List<ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada)
		{
			var sql = this.GetQueryItem(chaves, codigoTerceiro, codigoEntrada, StatusMovimentacao.Encerrada);

			var itens = this.ConvertDataItem(this._manager.SqlQuery(sql));

			return itens;
		}

		/// <summary>
		/// The paged return candidates use the netted, grouped QueryItemDevolucao, so each size
		/// quantity is the entered amount minus what linked outgoing lines took. The default sort
		/// is entry, product, color, then newest emission.
		/// </summary>
		public List<ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, string sortExpression, int skip, int take)
		{
			var sql = this.GetQueryItemDevolucao(chaves, codigoTerceiro, codigoEntrada, StatusMovimentacao.Encerrada);

			var itens = this.ConvertDataItem(this._manager.SqlQuery(sql, sortExpression.ToDefault("ROMANEIO_PRODUTO, PRODUTO, COR_PRODUTO, EMISSAO DESC"), skip, take));

			return itens;
		}

		/// <summary>
		/// Barcode-driven return lookup. Each item keeps only the scanned size's quantity (see
		/// ConvertDataItemBarra), and its total is then recomputed from its sizes.
		/// </summary>
		public List<ItemEntrada> GetItensBarraParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, string sortExpression, int skip, int take, CodigoBarra codigoBarra)
		{
			var sql = this.GetQueryItemBarra(chaves, codigoTerceiro, codigoEntrada, StatusMovimentacao.Encerrada, codigoBarra);

			var itens = this.ConvertDataItemBarra(this._manager.SqlQuery(sql, sortExpression.ToDefault("ROMANEIO_PRODUTO, PRODUTO, COR_PRODUTO"), skip, take), codigoBarra);

			// The SQL Quantidade is replaced by the sum over Tamanhos. That sum equals the barcode
			// size's quantity, e.g. sizes 0, 5, 0 give 5, or 0 when no used slot sits at that
			// position.
			foreach (var item in itens)
			{
				item.Quantidade = item.Tamanhos.Sum(a => a.Quantidade);
			}

			return itens;
		}

		/// <summary>
		/// Counts rows of the plain QueryItem filtered to closed status, the same text the unpaged
		/// GetItensParaDevolucao reads.
		/// </summary>
		public int CountItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada)
		{
			var sql = this.GetQueryItem(chaves, codigoTerceiro, codigoEntrada, StatusMovimentacao.Encerrada);

			sql = $"select count(0) from ({sql}) as sc";

			return this._manager.SqlQueryUniq(sql).ToInt32();
		}


		/// <summary>
		/// Upserts an entry header. A blank Codigo marks a new entry: Por and a generated code are
		/// set on the passed object before writing, so the caller sees them afterwards. item.Filial
		/// must be non-null, because its name is read without a null check for the WHERE.
		/// </summary>
		public void Save(entities.Entrada item)
		{
			if (string.IsNullOrWhiteSpace(item.Codigo))
			{
				// Por is 1 without a supplier tax id and 2 with one, and it picks the first letter
				// of the code below.
				item.Por = (string.IsNullOrEmpty(item.Terceiro?.CNPJ) ? 1 : 2);

				var dtPre = DateTime.Now;

				// Seconds since the start of the current hour, from 0 to 3599. For example, 25
				// minutes 30 seconds gives 1530.
				var TotalSegundos = (int)((dtPre - new DateTime(dtPre.Year, dtPre.Month, dtPre.Day, dtPre.Hour, 0, 0)).TotalSeconds);

				// The code starts with F for Por 2, else L. Next comes a year letter, 65 plus
				// years since 2000, so an offset of 5 gives F. The month follows as A for 1 up to
				// L for 12. Days 1 to 9 become a digit, and later days become '7' plus the day, so
				// day 12 gives C. The hour is A plus the hour, so 9 gives J. The seconds end the
				// code in hex, 1530 giving 5FA.
				item.Codigo = $"{(item.Por == 2 ? 'F' : 'L')}{(char)(65 + (DateTime.Today.Year - 2000))}{(char)('A' - 1 + DateTime.Today.Month)}{(char)((DateTime.Today.Day < 10 ? '0' : '7') + DateTime.Today.Day)}{(char)('A' + DateTime.Now.Hour)}{TotalSegundos.ToString("X").ToUpper()}";
			}

			// One DataQuery holds the column list from which both the UPDATE and the INSERT text
			// are built.
			var dq = new Data.DataQuery("LOJA_ENTRADAS");

			dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_PRODUTO       ", item.Codigo, true));
			dq.AddColumnItem(new Data.PairColumnValue("FILIAL                 ", item.Filial?.Nome, true));
			dq.AddColumnItem(new Data.PairColumnValue("FILIAL_ORIGEM          ", item.FilialOrigem?.Nome, true));
			dq.AddColumnItem(new Data.PairColumnValue("CODIGO_TAB_PRECO       ", item.TabelaPreco?.Codigo));
			dq.AddColumnItem(new Data.PairColumnValue("TIPO_ENTRADA_SAIDA     ", item.TipoMovimentacao?.Codigo));
			dq.AddColumnItem(new Data.PairColumnValue("DESC_TIPO_ENTRADA_SAIDA", item.TipoMovimentacao?.Nome));
			// Invoice number and series become empty strings rather than null when missing. The
			// other optional values pass as they come, null included.
			dq.AddColumnItem(new Data.PairColumnValue("NUMERO_NF_TRANSFERENCIA", item.NotaFiscal?.Numero ?? string.Empty));
			dq.AddColumnItem(new Data.PairColumnValue("SERIE_NF_ENTRADA       ", item.NotaFiscal?.Serie?.Codigo ?? string.Empty));
			dq.AddColumnItem(new Data.PairColumnValue("ESPECIE_SERIE          ", item.NotaFiscal?.Serie?.Especie?.Codigo));
			dq.AddColumnItem(new Data.PairColumnValue("CHAVE_NFE              ", item.NotaFiscal?.NFE?.Chave));
			dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_NF_SAIDA      ", item.Saida?.Codigo));
			dq.AddColumnItem(new Data.PairColumnValue("FORNECEDOR             ", item.Terceiro?.Nome));
			dq.AddColumnItem(new Data.PairColumnValue("CGC_FORNECEDOR         ", item.Terceiro?.CNPJ));
			dq.AddColumnItem(new Data.PairColumnValue("RESPONSAVEL            ", item.Responsavel));
			dq.AddColumnItem(new Data.PairColumnValue("EMISSAO                ", item.Emissao));
			// DATA_SAIDA falls back to the emission date when no movement date is set.
			dq.AddColumnItem(new Data.PairColumnValue("DATA_SAIDA             ", item.DataMovimentacao.HasValue ? item.DataMovimentacao : item.Emissao));
			dq.AddColumnItem(new Data.PairColumnValue("OBS                    ", item.Notas));
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_CONFERIDA      ", item.IndicaConferida));
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_SEM_PRODUTOS   ", item.SemProdutos));
			dq.AddColumnItem(new Data.PairColumnValue("QTDE_TOTAL             ", item.Quantidade));
			dq.AddColumnItem(new Data.PairColumnValue("VALOR_TOTAL            ", item.Valor));
			dq.AddColumnItem(new Data.PairColumnValue("FATOR_PRECO            ", item.FatorPreco));
			dq.AddColumnItem(new Data.PairColumnValue("QTDE_NAO_CONFERIDA     ", item.QuantidadeNaoConferida));
			dq.AddColumnItem(new Data.PairColumnValue("VALOR_NAO_CONFERIDO    ", item.ValorNaoConferido));
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_POR            ", item.Por));
			dq.AddColumnItem(new Data.PairColumnValue("PEDIDO_STATUS_LOJA     ", item.PedidoStatusLoja));
			dq.AddColumnItem(new Data.PairColumnValue("DATA_BAIXA_PEDIDO      ", item.DataBaixaPedido));
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_ENCERRADA      ", item.IndicaEncerrada));
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_CANCELADA      ", item.IndicaCancelada));

			// The WHERE matches both code and branch name, so the same code under another branch
			// is a separate row.
			dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", item.Codigo), Data.Conditional.Equal, Data.Logical.And);
			dq.AddWhereItem(new Data.PairColumnValue("FILIAL", item.Filial.Nome), Data.Conditional.Equal);

			// The result is treated as a row count: zero or less means no row was updated, and the
			// INSERT runs.
			var result = this._manager.SqlExecute(dq.UpdateString());

			if (result <= 0)
				this._manager.SqlExecute(dq.InsertString());
		}

		/// <summary>
		/// Upserts one entry line keyed by entry code, branch, product and color, updating first
		/// and inserting when nothing changed, as Save does.
		/// </summary>
		public void SaveItemEntrada(ItemEntrada item)
		{
			var dq = new Data.DataQuery("LOJA_ENTRADAS_PRODUTO");

			dq.AddColumnItem(new Data.PairColumnValue("ROMANEIO_PRODUTO      ", item.Entrada?.Codigo, true));
			dq.AddColumnItem(new Data.PairColumnValue("FILIAL                ", item.Entrada?.Filial?.Nome, true));
			dq.AddColumnItem(new Data.PairColumnValue("PRODUTO               ", item.Produto?.Codigo, true));
			dq.AddColumnItem(new Data.PairColumnValue("COR_PRODUTO           ", item.CorProduto?.Codigo, true));
			dq.AddColumnItem(new Data.PairColumnValue("PRECO1                ", item.Preco1));
			dq.AddColumnItem(new Data.PairColumnValue("PRECO2                ", item.Preco2));
			dq.AddColumnItem(new Data.PairColumnValue("PRECO3                ", item.Preco3));
			dq.AddColumnItem(new Data.PairColumnValue("PRECO4                ", item.Preco4));
			dq.AddColumnItem(new Data.PairColumnValue("VALOR                 ", item.Valor));
			dq.AddColumnItem(new Data.PairColumnValue("QTDE_ENTRADA          ", item.Quantidade));
			dq.AddColumnItem(new Data.PairColumnValue("COR_SORTIDA_TROCADA   ", item.CorSortidaTrocada));
			dq.AddColumnItem(new Data.PairColumnValue("PEDIDO_COMPRA         ", item.NumeroPedidoCompra));
			dq.AddColumnItem(new Data.PairColumnValue("PEDIDO                ", item.NumeroPedido));
			dq.AddColumnItem(new Data.PairColumnValue("LJ_PEDIDO_COMPRA      ", item.NumeroPedidoCompraLoja));
			dq.AddColumnItem(new Data.PairColumnValue("LJ_ITEM_PEDIDO        ", item.ItemPedidoCompraLoja));
			dq.AddColumnItem(new Data.PairColumnValue("ENTREGA_PEDIDO        ", item.EntregaPedido));

			// Only sizes present in Tamanhos are written, each to EN plus its position, e.g.
			// position 3 to EN3. On update, slots absent from the list keep their stored value.
			foreach (var tamanho in item.Tamanhos)
			{
				dq.AddColumnItem(new Data.PairColumnValue($"EN{tamanho.Tamanho?.Posicao}", tamanho.Quantidade));
			}

			// All four key columns must match for the UPDATE to hit.
			dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO       ", item.Entrada?.Codigo), Data.Conditional.Equal, Data.Logical.And);
			dq.AddWhereItem(new Data.PairColumnValue("FILIAL                 ", item.Entrada?.Filial?.Nome), Data.Conditional.Equal, Data.Logical.And);
			dq.AddWhereItem(new Data.PairColumnValue("PRODUTO                ", item.Produto?.Codigo), Data.Conditional.Equal, Data.Logical.And);
			dq.AddWhereItem(new Data.PairColumnValue("COR_PRODUTO            ", item.CorProduto?.Codigo), Data.Conditional.Equal);

			var result = this._manager.SqlExecute(dq.UpdateString());

			if (result <= 0)
				this._manager.SqlExecute(dq.InsertString());
		}

		/// <summary>
		/// Marks an entry of the configured store as cancelled and zeroes its totals, leaving its
		/// lines in LOJA_ENTRADAS_PRODUTO untouched. The STATUS CASE tests cancelled first, so the
		/// entry reads 1 from then on, whatever its other flags.
		/// </summary>
		public void SetCancelada(string codigo)
		{
			var dq = new Data.DataQuery("LOJA_ENTRADAS");
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_CANCELADA      ", true));
			dq.AddColumnItem(new Data.PairColumnValue("QTDE_TOTAL             ", 0));
			dq.AddColumnItem(new Data.PairColumnValue("VALOR_TOTAL            ", 0));
			dq.AddColumnItem(new Data.PairColumnValue("FATOR_PRECO            ", 0));
			dq.AddColumnItem(new Data.PairColumnValue("QTDE_NAO_CONFERIDA     ", 0));
			dq.AddColumnItem(new Data.PairColumnValue("VALOR_NAO_CONFERIDO    ", 0));

			dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo), Data.Conditional.Equal, Data.Logical.And);
			// The branch comes from Config.NomeLoja rather than from an entity, so only an entry
			// of the configured store changes. An unknown code updates nothing and raises nothing.
			dq.AddWhereItem(new Data.PairColumnValue("FILIAL", this._manager.Config.NomeLoja), Data.Conditional.Equal);

			this._manager.SqlExecute(dq.UpdateString());
		}

		/// <summary>
		/// Sets only the checked flag, so STATUS becomes 3 unless the entry is already cancelled or
		/// closed.
		/// </summary>
		public void SetConferida(string codigo)
		{
			var dq = new Data.DataQuery("LOJA_ENTRADAS");
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_CONFERIDA      ", true));

			dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo), Data.Conditional.Equal, Data.Logical.And);
			dq.AddWhereItem(new Data.PairColumnValue("FILIAL", this._manager.Config.NomeLoja), Data.Conditional.Equal);

			this._manager.SqlExecute(dq.UpdateString());
		}

		/// <summary>
		/// Closing also sets the checked flag. STATUS becomes 2 unless the entry is cancelled.
		/// </summary>
		public void SetEncerrada(string codigo)
		{
			var dq = new Data.DataQuery("LOJA_ENTRADAS");
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_CONFERIDA      ", true));
			dq.AddColumnItem(new Data.PairColumnValue("ENTRADA_ENCERRADA      ", true));

			dq.AddWhereItem(new Data.PairColumnValue("ROMANEIO_PRODUTO", codigo), Data.Conditional.Equal, Data.Logical.And);
			dq.AddWhereItem(new Data.PairColumnValue("FILIAL", this._manager.Config.NomeLoja), Data.Conditional.Equal);

			this._manager.SqlExecute(dq.UpdateString());
		}

		/// <summary>
		/// Executes the text that GetQueryDeleteItens returns; callers can also fetch that text on
		/// its own.
		/// </summary>
		public void DeleteItens(entities.Entrada item, ItemEntrada itemEntrada)
		{
			var sql = this.GetQueryDeleteItens(item, itemEntrada);

			this._manager.SqlExecute(sql);
		}

		/// <summary>
		/// Deletes lines by product, entry code and color. The branch is not part of the condition,
		/// so lines with those three values under any branch match. Produto and CorProduto of
		/// itemEntrada must be non-null.
		/// </summary>
		public string GetQueryDeleteItens(entities.Entrada item, ItemEntrada itemEntrada)
		{
			return $"DELETE FROM LOJA_ENTRADAS_PRODUTO WHERE PRODUTO='{EscapeSql(itemEntrada.Produto.Codigo)}' AND ROMANEIO_PRODUTO = '{EscapeSql(item.Codigo)}' AND COR_PRODUTO = '{EscapeSql(itemEntrada.CorProduto.Codigo)}'";
		}

		/// <summary>
		/// Applies a change in an entry line's quantities to its purchase order, saves the line,
		/// and returns text listing sizes where the order's pending quantity differs from the
		/// change. item is the edited line and entradaOriginal the line as it was, so deltas are
		/// edited minus original. The order must contain the product and color, since the matched
		/// order line is used without a null check. Calculate runs before the save, so a throw
		/// there leaves the line unsaved.
		/// </summary>
		public string SaveItemEntradaCompras(ItemEntrada item, ItemEntrada entradaOriginal)
		{
			// Loads every line of the purchase order named by item.NumeroPedidoCompra through a
			// new Compra instance.
			var itensCompra = new Compra().GetItens(item.NumeroPedidoCompra);

			// The overall delta: original 10 and edited 12 gives 2 to deliver.
			var itemCompra = new ItemCompra
			{
				Produto = item.Produto,
				CorProduto = item.CorProduto,
				Compra = new entities.Compra { Numero = item.NumeroPedidoCompra },
				QuantidadeEntregar = item.Quantidade - entradaOriginal.Quantidade
			};

			// The order line for the same product and color; the first match is taken.
			var itemCompraBanco = itensCompra.FirstOrDefault(a => a.Produto.Codigo == item.Produto.Codigo && a.CorProduto.Codigo == item.CorProduto.Codigo);


			itemCompra.Custo1 = itemCompraBanco.Custo1;
			itemCompra.Tamanhos = new List<TamanhoCompra>();

			var sTmp = new StringBuilder();

			itemCompra.Item = itemCompraBanco.Item;

			var passouPrimeiro = false;

			// Only the original sizes are iterated, so a size present only in the edited item is
			// not sent to the order.
			foreach (var tamanho in entradaOriginal.Tamanhos)
			{
				// The edited quantity at this position, or 0 when the edited item lacks the size.
				var quantidadeBanco = (item.Tamanhos.Any(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao) ? item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao).Quantidade : 0);

				// Per-size delta: original 3 and edited 5 gives 2.
				itemCompra.Tamanhos.Add(new TamanhoCompra
				{
					QuantidadeEntregar = quantidadeBanco - tamanho.Quantidade,
					Tamanho = tamanho.Tamanho
				});

				// Sizes absent from the order line are still added to itemCompra but never
				// reported.
				if (itemCompraBanco.Tamanhos.Any(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao))
				{
					var qtd = itemCompraBanco.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao).QuantidadeEntregar;

					// Reports a size when the order's QuantidadeEntregar differs from the delta.
					// For example, an order value of 6 against a delta of 2 reports 4 pieces.
					if (qtd - (quantidadeBanco - tamanho.Quantidade) != 0)
					{
						// The product and color header line is written once, before the first
						// reported size.
						if (!passouPrimeiro)
						{
							sTmp.AppendFormat("Produto: {0}\t\t\tCor: {1}", itemCompra.Produto.Codigo, itemCompra.CorProduto.Codigo).AppendLine();
							passouPrimeiro = true;
						}

						sTmp.AppendFormat("\tTamanho: {0}\t{1}\tpeça(s) de diferença", tamanho.Tamanho.Nome, qtd - (quantidadeBanco - tamanho.Quantidade)).AppendLine();
					}
				}
			}

			// Calculate receives the order item with the overall and per-size deltas, plus the
			// unit cost and item number copied from the stored order line.
			new Compra().Calculate(itemCompra);

			// The entry line is saved after the order update, through the same upsert as any other
			// line.
			this.SaveItemEntrada(item);

			// The message is an empty string when no size differed.
			var msg = sTmp.ToString();

			return msg;
		}
	}
}
