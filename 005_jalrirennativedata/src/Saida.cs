/*
 * Reads and writes outbound stock movements ("Saida" records) for the configured store by building
 * SQL text and running it through one shared Manager. Every header read starts from the Query text
 * over the CSaida view: lookups, filters, counts and pages wrap it as a subquery, and ConvertData
 * turns the resulting rows into entity graphs. Item reads add one size query per item row. Writes
 * are upserts that try an UPDATE matched by codes and insert only when @@rowcount is 0, so Save
 * must run before the item saves that look the invoice up by its code. Cancelling and closing
 * change the status and then hand the record to Romaneio.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    using entities;

    /// <summary>
    /// Implements data.ISaida over SaleInvoice and its related tables, identifying every record by
    /// the Code held in its [Object] row rather than by its ID.
    /// </summary>
    public class Saida : data.ISaida
    {
        /// <summary>
        /// Every query and command goes through this instance, and its Config.CodLoja limits the
        /// header reads, the item reads and several writes and deletes to one store.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Builds a fresh Manager for this instance; use the other constructor to pass in an
        /// existing one.
        /// </summary>
        public Saida() : this(new Manager())
        {

        }

        /// <summary>
        /// Stores the given Manager as it is, with no null check.
        /// </summary>
        public Saida(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal; for example,
        /// D'Agua becomes D''Agua. A null value comes back as null, which string.Format and
        /// interpolation both render as an empty string.
        /// </summary>
        private static string Sql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Maps each row of a Query result to a Saida with nested Filial, TabelaPreco,
        /// TipoMovimentacao, NotaFiscal and Terceiro objects. The column names must match the
        /// aliases Query produces, because the DataRow string indexer throws ArgumentException for
        /// a missing column. Database NULLs arrive as DBNull, which the ?. operators don't catch.
        /// DBNull.ToString() yields an empty string, so on a return record the NULL
        /// CODIGO_FILIAL_DESTINO becomes an empty Codigo rather than null.
        /// </summary>
        private List<entities.Saida> ConvertData(data.Data.TableControl source)
        {
            // The movement indicator is set to Saida whatever the row holds, and Status goes
            // through ToEnum with StatusMovimentacao.Pendente passed as its argument. Query fills
            // DESC_SERIE_NF, ESPECIE_SERIE, DESC_ESPECIE_SERIE and NUMERO_MODELO_FISCAL with ''
            // and FATOR_PRECO with 0, so those properties always come out empty or zero here.
            var result = source.DataTable.Select().ToList().Select(item => new entities.Saida
            {
                Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                Filial = new entities.Filial()
                {
                    Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                    Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                },
                Emissao = item["EMISSAO"].ToDateTime(),
                TabelaPreco = new entities.TabelaPreco()
                {
                    Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd(),
                    Nome = item["TABELA_PRECO"]?.ToString()?.TrimEnd(),
                },
                TipoMovimentacao = new entities.TipoMovimentacao()
                {
                    Indicador = IndicaTipoMovimentacao.Saida,
                    Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                },
                FilialDestino = new entities.Filial()
                {
                    Codigo = item["CODIGO_FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                    Nome = item["FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                },
                IndicaEncerrada = item["SAIDA_ENCERRADA"].ToBoolean(),
                IndicaCancelada = item["SAIDA_CANCELADA"].ToBoolean(),
                Notas = item["OBS"]?.ToString()?.TrimEnd(),
                Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
                NotaFiscal = new entities.NotaFiscal()
                {
                    Numero = item["NUMERO_NF_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                    Serie = new SerieNF()
                    {
                        Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                        Especie = new entities.EspecieSerie()
                        {
                            Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                            NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                        },
                    }
                },
                SugestaoTransferencia = item["SUGESTAO_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                Quantidade = item["QTDE_TOTAL"].ToInt32(),
                Valor = item["VALOR_TOTAL"].ToDecimal(),
                FatorPreco = item["FATOR_PRECO"].ToInt32(),
                TerceiroDevolucao = new entities.Terceiro()
                {
                    Codigo = item["COD_FORNECEDOR_DEVOLUCAO"]?.ToString()?.TrimEnd(),
                    Nome = item["FORNECEDOR_DEVOLUCAO"]?.ToString()?.TrimEnd(),
                },
                IndicaDevolucao = item["INDICA_DEVOLUCAO"].ToBoolean(),
                Status = item["STATUS"].ToEnum<StatusMovimentacao>(StatusMovimentacao.Pendente),
            }).ToList();
            return result;
        }

        /// <summary>
        /// Maps each row of QueryItem to an ItemSaida and then fills its size grid with a separate
        /// query per row. Reading a romaneio with 20 items therefore costs 21 round trips: one from
        /// GetItens plus 20 here. On the nested Saida only Codigo and Filial.Nome are filled.
        /// </summary>
        private List<ItemSaida> ConvertDataItem(data.Data.TableControl source)
        {
            var result = new List<ItemSaida>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                ItemSaida v_ItemSaida = new ItemSaida()
                {
                    Saida = new entities.Saida
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd()
                        }
                    },
                    Produto = new entities.Produto()
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(),
                    },
                    CorProduto = new CorProduto()
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                    },
                    Preco1 = item["PRECO1"].ToDecimal(),
                    Preco2 = item["PRECO2"].ToDecimal(),
                    Preco3 = item["PRECO3"].ToDecimal(),
                    Preco4 = item["PRECO4"].ToDecimal(),
                    Quantidade = item["QTDE_SAIDA"].ToInt32(),
                    Valor = item["VALOR"].ToDecimal(),
                    Tamanhos = new List<TamanhoSaida>()
                };

                // Lists every SKU of the item's product and colour with its grid name and code,
                // and left-joins the quantity recorded in SaleInvoiceSKU for this invoice code.
                // Sizes with nothing recorded come back with Quantidade 0 through ISNULL, so a
                // colour with four sizes, two of them recorded, returns four rows, two of them
                // zero. The three codes pass through Sql because they sit inside quoted literals.
                string queryTamanho = string.Format(@"
                        select 
	                        A1.Code AS Produto, 
	                        B.Code  AS Cor,
	                        D.Name  AS Nome, 
	                        D.Code  AS Posicao,
	                        Quantidade = ISNULL(X.Qtty, 0)
                        from Product A
	                        inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                        inner join ProductVariant B (NOLOCK) on A.ID = B.ProductID
	                        inner join SKU C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                        inner join GridOfProductItem D (NOLOCK) on D.ID = C.GridOfProductItemID
	                        left join (
                                    select 
	                                    E.SKUID, E.Qtty
                                    from Product A
	                                    inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                                    inner join [ProductVariant] B (NOLOCK) on A.ID = B.ProductID
	                                    inner join [SKU] C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                                    inner join [GridOfProductItem] D (NOLOCK) on D.ID = C.GridOfProductItemID
	                                    left join  [SaleInvoiceSKU] E (NOLOCK) on E.SKUID = C.ID
	                                    left join  [SaleInvoiceitem] F (NOLOCK) on E.SaleInvoiceItemID = F.ID
	                                    left join  [SaleInvoice] G (NOLOCK) on F.SaleInvoiceID = G.ID
	                                    left join  [Object] G1 (NOLOCK) on G1.id = G.ID
                                    where G1.Code = '{0}' and A1.Code = '{1}' and B.Code = '{2}'
	                        ) X on C.ID = X.SKUID
                        where A1.Code = '{1}' and B.Code = '{2}'", Sql(v_ItemSaida.Saida.Codigo), Sql(v_ItemSaida.Produto.Codigo), Sql(v_ItemSaida.CorProduto.Codigo));


                var tamanhos = _manager.SqlQuery(queryTamanho);
                var listaTamanhos = new List<TamanhoSaida>();
                foreach (var tam in tamanhos.DataTable.Select().ToList())
                {
                    // Limite and Quantidade both take the recorded quantity, so each size of a
                    // freshly loaded item has its current count as its limit. Posicao is the grid
                    // item Code converted to an integer, the same value SaveItemSaida later
                    // matches against d.Code.
                    listaTamanhos.Add(new TamanhoSaida()
                    {
                        Limite = tam["Quantidade"].ToInt32(),
                        Tamanho = new Tamanho()
                        {
                            Nome = tam["Nome"].ToString(),
                            Posicao = tam["Posicao"].ToInt32(),
                        },
                        Quantidade = tam["Quantidade"].ToInt32()
                    });
                }
                // The size query has no ORDER BY, so the list is sorted here by numeric position
                // to put the sizes in grid order.
                v_ItemSaida.Tamanhos = listaTamanhos.OrderBy(x => x.Tamanho.Posicao).ToList();
                result.Add(v_ItemSaida);
            }
            return result;
        }

        /// <summary>
        /// Same flow as ConvertDataItem, for items that point back to an inbound movement through
        /// ItemEntrada. ROMANEIO_PRODUTO_ENTRADA becomes the entry code, and the Saida and the
        /// Entrada both receive the same FILIAL name. The sizes are stored as TamanhoEntrada on the
        /// nested ItemEntrada.
        /// </summary>
        private List<ItemSaidaOrigem> ConvertDataItemOrigem(data.Data.TableControl source)
        {
            var result = new List<ItemSaidaOrigem>();
            foreach (var item in source.DataTable.Select().ToList())
            {
                ItemSaidaOrigem v_ItemSaida = new ItemSaidaOrigem()
                {
                    Saida = new entities.Saida
                    {
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd()
                        }
                    },
                    ItemEntrada = new ItemEntrada
                    {
                        Entrada = new entities.Entrada()
                        {
                            Codigo = item["ROMANEIO_PRODUTO_ENTRADA"]?.ToString()?.TrimEnd(),
                            Filial = new entities.Filial
                            {
                                Nome = item["FILIAL"]?.ToString()?.TrimEnd()
                            }
                        },
                        Produto = new entities.Produto()
                        {
                            Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(),
                        },
                        CorProduto = new CorProduto()
                        {
                            Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        },
                        Quantidade = item["QTDE_ENTRADA"].ToInt32(),
                        Tamanhos = new List<TamanhoEntrada>()
                    }
                };

                // Same size query as in ConvertDataItem, but the quantities come from
                // SaleInvoiceSKUOrigin through SaleInvoiceItemOrigin, which links to the invoice
                // by InvoiceID rather than SaleInvoiceID.
                string queryTamanho = string.Format(@"
                        select 
	                        A1.Code AS Produto, 
	                        B.Code  AS Cor,
	                        D.Name  AS Nome, 
	                        D.Code  AS Posicao,
	                        Quantidade = ISNULL(X.Qtty, 0)
                        from Product A
	                        inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                        inner join ProductVariant B (NOLOCK) on A.ID = B.ProductID
	                        inner join SKU C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                        inner join GridOfProductItem D (NOLOCK) on D.ID = C.GridOfProductItemID
	                        left join (
                                    select 
	                                    E.SKUID, E.Qtty
                                    from Product A
	                                    inner join [Object] A1 (NOLOCK) on A1.ID = A.ID
	                                    inner join ProductVariant B (NOLOCK) on A.ID = B.ProductID
	                                    inner join SKU C (NOLOCK) on A.ID = C.ProductID and B.ID = C.ProductVariantID
	                                    inner join GridOfProductItem D (NOLOCK) on D.ID = C.GridOfProductItemID
	                                    left join SaleInvoiceSKUOrigin E (NOLOCK) on E.SKUID = C.ID
	                                    left join SaleInvoiceitemOrigin F (NOLOCK) on E.SaleInvoiceItemOriginID = F.ID
	                                    left join SaleInvoice G (NOLOCK) on F.InvoiceID = G.ID
	                                    left join [Object] G1 (NOLOCK) on G1.id = G.ID
                                    where G1.Code = '{0}' and A1.Code = '{1}' and B.Code = '{2}'
	                        ) X on C.ID = X.SKUID
                        where A1.Code = '{1}' and B.Code = '{2}'", Sql(v_ItemSaida.Saida.Codigo), Sql(v_ItemSaida.ItemEntrada.Produto.Codigo), Sql(v_ItemSaida.ItemEntrada.CorProduto.Codigo));


                var tamanhos = _manager.SqlQuery(queryTamanho);
                var listaTamanhos = new List<TamanhoEntrada>();
                foreach (var tam in tamanhos.DataTable.Select().ToList())
                {
                    listaTamanhos.Add(new TamanhoEntrada()
                    {
                        Limite = tam["Quantidade"].ToInt32(),
                        Tamanho = new Tamanho()
                        {
                            Nome = tam["Nome"].ToString(),
                            Posicao = tam["Posicao"].ToInt32(),
                        },
                        Quantidade = tam["Quantidade"].ToInt32()
                    });
                }
                // Sorted by position, as for outbound items, and stored on ItemEntrada rather than
                // on the ItemSaidaOrigem itself.
                v_ItemSaida.ItemEntrada.Tamanhos = listaTamanhos.OrderBy(x => x.Tamanho.Posicao).ToList();
                result.Add(v_ItemSaida);
            }
            return result;
        }

        /// <summary>
        /// Base SELECT over the CSaida view that every header read builds on. It renames the view's
        /// dotted columns to the flat upper-case aliases that ConvertData and GetQuery expect, and
        /// fills columns the view lacks with constants such as '' or 0. Rows are limited to the
        /// configured store as emitter. A row is dropped only when it has no Romaneio.ID and its
        /// NotaFiscal.Sefaz.Status is 5.
        /// </summary>
        public string Query
        {
            get
            {
                // The destination is split by IndicaDevolucao. With 0 it fills
                // CODIGO_FILIAL_DESTINO and FILIAL_DESTINO, with 1 it fills
                // COD_FORNECEDOR_DEVOLUCAO and FORNECEDOR_DEVOLUCAO, and the other pair is NULL.
                // STATUS '1' sets SAIDA_CANCELADA, '2' sets SAIDA_ENCERRADA and '3' sets
                // ENTRADA_CONFERIDA, so at most one of these flags is 1 on any row.
                return string.Format(@"
                    select 
			            ROMANEIO_PRODUTO = codigo, 
                        CODIGO_FILIAL = [Emitente.empresa.codigo],
                        FILIAL = [Emitente.empresa.nome],  
                        INDICA_DEVOLUCAO = [IndicaDevolucao],
                        CODIGO_FILIAL_DESTINO = CASE WHEN [IndicaDevolucao] = 0 THEN [Destinatario.Codigo] ELSE NULL END,
                        FILIAL_DESTINO = CASE WHEN [IndicaDevolucao] = 0 THEN [Destinatario.Nome] ELSE NULL END, 
		                COD_FORNECEDOR_DEVOLUCAO = CASE WHEN [IndicaDevolucao] = 1 THEN [Destinatario.Codigo] ELSE NULL END,
		                FORNECEDOR_DEVOLUCAO = CASE WHEN [IndicaDevolucao] = 1 THEN [Destinatario.Nome] ELSE NULL END,
                        CODIGO_TAB_PRECO = [TabelaPreco.Codigo], 
                        TABELA_PRECO = [TabelaPreco.Nome],
                        TIPO_ENTRADA_SAIDA = [TipoEntradaSaida.Codigo], 
                        DESC_TIPO_ENTRADA_SAIDA = [TipoEntradaSaida.Descricao],
                        NUMERO_NF_TRANSFERENCIA = [NotaFiscal.Codigo], 
                        ROMANEIO_NF_SAIDA = [Romaneio.Codigo],  
                        FORNECEDOR = '', 
                        RESPONSAVEL = [Responsavel], 
                        EMISSAO = [emissao], 
                        DATA_SAIDA = [modificadoem],  
                        OBS = [descricao], 
                        ENTRADA_CONFERIDA = CASE WHEN [Status] = '3' THEN 1 ELSE 0 END, 
                        ENTRADA_SEM_PRODUTOS = 0, 
                        QTDE_TOTAL = [quantidade], 
                        VALOR_TOTAL = [valortotal], 
                        FATOR_PRECO = 0, 
                        STATUS_TRANSITO = null, 
                        QTDE_NAO_CONFERIDA = 0, 
                        VALOR_NAO_CONFERIDO = 0, 
                        ENTRADA_POR = 0, 
                        CGC_FORNECEDOR = '', 
                        PEDIDO_STATUS_LOJA = 0, 
                        DATA_BAIXA_PEDIDO = [modificadoem], 
                        SAIDA_ENCERRADA = CASE WHEN STATUS = '2' THEN 1 ELSE 0 END, 
                        SAIDA_CANCELADA = CASE WHEN STATUS = '1' THEN 1 ELSE 0 END,
                        DATA_PARA_TRANSFERENCIA = [modificadoem],
                        SUGESTAO_TRANSFERENCIA = [modificadoem],
                        SERIE_NF = [NotaFiscal.Serie.Codigo], 
                        TABELA = [tabelapreco.codigo], 
                        DESC_SERIE_NF = '', 
                        ESPECIE_SERIE = '', 
                        DESC_ESPECIE_SERIE = '', 
                        NUMERO_MODELO_FISCAL = '',
                        CHAVE_NFE = [NotaFiscal.Sefaz.Chave],
                        COD_CLIFOR = '', 
                        RAZAO_SOCIAL = '', 
                        STATUS
                        --when a.Cancelled = 1	then 1 --cancelada
                        --when a.Closed = 1		then 2 --encerrada
                        --when a.Checked = 1		then 3 --conferida
                        --else 0                         --pendente
                        --end
                    from [CSaida]
		            where [Emitente.Empresa.Codigo] = '{0}' and  (case when [Romaneio.ID] is  null and [NotaFiscal.Sefaz.Status] = 5 then 0 else 1 end) = 1", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Lists the items of one outbound invoice, matched by its code and by an origin business
        /// unit whose code is the configured store. VALOR is UnitPrice1 × Qtty, so 3 pieces at
        /// 10.50 give 31.50. The aliases are the ones ConvertDataItem reads.
        /// </summary>
        public string QueryItem(string saidaCodigo)
        {
            return string.Format(@"SELECT 
	                A1.Code AS ROMANEIO_PRODUTO, 
                    B1.Name AS FILIAL, 
                    F1.Code AS PRODUTO, 
                    F1.Name AS DESC_PRODUTO,
                    E.Code AS COR_PRODUTO, 
                    C.Qtty AS QTDE_SAIDA, 
                    C.UnitPrice1 AS PRECO1, 
                    C.UnitPrice2 AS PRECO2, 
                    C.UnitPrice3 AS PRECO3, 
                    C.UnitPrice4 AS PRECO4, 
                    C.UnitPrice1 * C.Qtty AS VALOR
                FROM SaleInvoice A (NOLOCK)
	                INNER JOIN [Object] A1 (NOLOCK) ON A1.ID = A.ID
	                INNER JOIN BusinessUnit B (NOLOCK) ON B.ID = A.BusinessUnitOriginID
                    INNER JOIN [Object] B1 (NOLOCK) ON B1.ID = B.ID
	                INNER JOIN SaleInvoiceItem C (NOLOCK) ON A.ID = C.SaleInvoiceID
	                INNER JOIN ProductVariant E (NOLOCK) ON E.ID = C.ProductVariantID
                    INNER JOIN Product F (NOLOCK) ON F.ID = C.ProductID
	                INNER JOIN [Object] F1 (NOLOCK) ON F1.ID = F.ID
                WHERE B1.Code = '{0}' AND A1.Code = '{1}'", _manager.Config.CodLoja, Sql(saidaCodigo));
        }

        /// <summary>
        /// Lists the origin items of one invoice from SaleInvoiceItemOrigin, with the code of the
        /// linked PurchaseInvoice as ROMANEIO_PRODUTO_ENTRADA. Because that join is inner, an item
        /// without a matching PurchaseInvoice is not listed. The single UnitPrice column fills all
        /// four PRECO aliases, and VALOR is UnitPrice × Qtty.
        /// </summary>
        public string QueryItemOrigem(string saidaCodigo)
        {
            return string.Format(@"SELECT 
	                A1.Code AS ROMANEIO_PRODUTO, 
	                PI1.Code AS ROMANEIO_PRODUTO_ENTRADA,
                    B1.Name AS FILIAL, 
                    F1.Code AS PRODUTO,
                    F1.Name AS DESC_PRODUTO,
                    E.Code AS COR_PRODUTO, 
                    C.Qtty AS QTDE_ENTRADA, 
                    C.UnitPrice AS PRECO1, 
                    C.UnitPrice AS PRECO2, 
                    C.UnitPrice AS PRECO3, 
                    C.UnitPrice AS PRECO4, 
                    C.UnitPrice * C.Qtty AS VALOR
                FROM SaleInvoice A
	                INNER JOIN [Object] A1 ON A1.ID = A.ID
	                INNER JOIN BusinessUnit B ON B.ID = A.BusinessUnitOriginID
                    INNER JOIN [Object] B1 ON B1.ID = B.ID
	                INNER JOIN SaleInvoiceItemOrigin C ON A.ID = C.InvoiceID
	                INNER JOIN PurchaseInvoice [PI] ON [PI].ID = C.PurchaseInvoiceID
	                INNER JOIN [Object] PI1 ON PI1.ID = [PI].ID
	                INNER JOIN ProductVariant E ON E.ID = C.ProductVariantID
                    INNER JOIN Product F ON F.ID = C.ProductID
	                INNER JOIN [Object] F1 ON F1.ID = F.ID
                WHERE B1.Code = '{0}' AND A1.Code = '{1}'", _manager.Config.CodLoja, Sql(saidaCodigo));
        }

        /// <summary>
        /// Adds optional filters to Query. Each filter appends a clause that starts with " and ".
        /// When any clause was added, the first one loses that prefix and the whole string becomes
        /// the WHERE of an outer select. The wrap is needed because SQL can't use aliases such as
        /// romaneio_produto in the WHERE of the select that defines them. With only codigo "X1",
        /// the result is select * from (Query) as sw where romaneio_produto = 'X1'. With no
        /// filters, Query comes back unchanged.
        /// </summary>
        public string GetQuery(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var vQuery = Query; var vWhere = string.Empty;
            // The free-text key is matched against one concatenation of code, store, destination,
            // return supplier, responsible and movement description. Without the coalesce calls, a
            // NULL column would make the whole concatenation NULL and the row would never match.
            if (!string.IsNullOrWhiteSpace(chaves))
                vWhere += string.Format(" and romaneio_produto + filial + coalesce(filial_destino, '') + coalesce(codigo_filial_destino, '') + coalesce(fornecedor_devolucao, '') + coalesce(responsavel, '') + coalesce(desc_tipo_entrada_saida, '') like '{0}'", chaves.ToSqlSearchKey());
            // Exact match on the code, unlike the LIKE filters around it.
            if (!string.IsNullOrWhiteSpace(codigo))
                vWhere += string.Format(" and romaneio_produto = '{0}'", Sql(codigo));
            // Matches destination branch name followed by its code, so either part can be
            // searched; return records contribute only empty strings here.
            if (!string.IsNullOrWhiteSpace(filialDestino))
                vWhere += string.Format(" and coalesce(filial_destino, '') + coalesce(codigo_filial_destino, '') LIKE '{0}'", filialDestino.ToSqlSearchKey());
            // Matches destination branch name followed by return supplier name, so one term finds
            // either kind of destination by name.
            if (!string.IsNullOrWhiteSpace(terceiro))
                vWhere += string.Format(" and coalesce(filial_destino, '') + coalesce(fornecedor_devolucao, '') LIKE '{0}'", terceiro.ToSqlSearchKey());
            // The lower and upper emission bounds are both inclusive.
            if (emissaoDe.HasValue)
                vWhere += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());
            if (emissaoAte.HasValue)
                vWhere += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());
            // The lower and upper value bounds are both inclusive.
            if (valorTotalDe.HasValue)
                vWhere += string.Format(" and valor_total >= '{0}'", valorTotalDe);
            if (valorTotalAte.HasValue)
                vWhere += string.Format(" and valor_total <= '{0}'", valorTotalAte);
            // Substring(5) strips the five characters " and " from the first clause. It runs only
            // when vWhere is non-empty, since Substring(5) on a shorter string would throw.
            if (!string.IsNullOrWhiteSpace(vWhere))
                vQuery = string.Format("select * from ({0}) as sw where {1}", vQuery, vWhere.Substring(5));
            return vQuery;
        }

        /// <summary>
        /// Builds, but does not run, a DELETE of the SaleInvoiceSKU rows of one invoice, product
        /// and colour whose grid item Name equals tamanhoNome. This matches sizes by name, whereas
        /// the save methods match them by grid Code. DeleteItens executes it.
        /// </summary>
        public string GetQueryDeleteItens(string romaneioSaida, string produto, string cor, string tamanhoNome)
        {
            #region DELETE

            return  $@"
                            DELETE A
                            FROM SaleInvoiceSKU A
	                            INNER JOIN SaleInvoiceItem B on A.SaleInvoiceItemID = B.ID
	                            INNER JOIN SaleInvoice C on C.ID = B.SaleInvoiceID
	                            INNER JOIN [Object] C1 on C.ID = C1.ID
	                            INNER JOIN SKU D on D.ID = A.SKUID
	                            INNER JOIN ProductVariant E on E.ID = B.ProductVariantID
	                            INNER JOIN product F on F.ID = B.ProductID
	                            INNER JOIN [Object] F1 on F.ID = F1.ID
	                            INNER JOIN GridOfProductItem G on G.ID = D.GridOfProductItemID
                            WHERE C1.Code = '{Sql(romaneioSaida)}' AND F1.Code = '{Sql(produto)}' AND E.Code = '{Sql(cor)}' and G.Name = '{Sql(tamanhoNome)}'";
            #endregion
        }

        /// <summary>
        /// Filters Query by code and returns the first mapped row, or null when no record with that
        /// code is visible for the configured store.
        /// </summary>
        public entities.Saida Get(string codigo)
        {
            var sql = string.Format(@"select * from ({0}) as sw where ROMANEIO_PRODUTO = '{1}'", Query, Sql(codigo));

            var result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Finds a record by invoice number and series together, using the same outer-select wrap
        /// as Get; returns null when none matches.
        /// </summary>
        public entities.Saida GetByNF(string numero, string serie)
        {
            var sql = "select * from (" + Query + ") as sw where [NUMERO_NF_TRANSFERENCIA] = '" + Sql(numero) + "' and [SERIE_NF] = '" + Sql(serie) + "'";
            var result = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns every record of the store, newest emission first, with no paging, so the whole
        /// result is loaded at once.
        /// </summary>
        public List<entities.Saida> GetAll()
        {
            var sql = string.Format(@"select * from ({0}) as sub order by EMISSAO desc", Query);
            return ConvertData(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Same filters as GetQuery, with no sort and no paging.
        /// </summary>
        public List<entities.Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var vQuery = GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
            var vRetorno = ConvertData(_manager.SqlQuery(vQuery));
            return vRetorno;
        }

        /// <summary>
        /// Pages the filtered result. GetQuery is wrapped in one more subquery so the Manager's
        /// paging overload receives a single source. sortexpression goes through ToDefault with
        /// "EMISSAO desc" as its argument, and skip and take are passed on as given.
        /// </summary>
        public List<entities.Saida> GetAll(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortexpression, int skip, int take)
        {            
            var vQuery = GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
            vQuery = string.Format("select * from ({0}) as so", vQuery);
            var vRetorno = ConvertData(_manager.SqlQuery(vQuery, sortexpression.ToDefault("EMISSAO desc"), skip, take));
            return vRetorno;
        }

        /// <summary>
        /// Counts rows under the same filters the paged GetAll uses, so the total and the pages
        /// come from identical criteria. The single value from SqlQueryUniq goes through ToInt32
        /// with 0 as its argument.
        /// </summary>
        public int Count(string chaves, string codigo, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            string vQuery = string.Format("select count(0) from ({0}) as sc", GetQuery(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte));
            int vRetorno = _manager.SqlQueryUniq(vQuery).ToInt32(0);
            return vRetorno;
        }

        /// <summary>
        /// Returns records whose SAIDA_ENCERRADA and SAIDA_CANCELADA are both 0, which under
        /// Query's mapping means STATUS is neither '1' nor '2'.
        /// </summary>
        public List<entities.Saida> GetAllPendente()
        {
            var sql = string.Format(@"select * from ({0}) as sw where SAIDA_ENCERRADA = 0 and SAIDA_CANCELADA = 0", Query);

            var result = ConvertData(_manager.SqlQuery(sql));
            return result;
        }

        /// <summary>
        /// Runs QueryItem once; ConvertDataItem then issues one more size query per item on the
        /// same Manager.
        /// </summary>
        public List<entities.ItemSaida> GetItens(string codigo)
        {
            var sql = QueryItem(codigo);
            var tableItens = _manager.SqlQuery(sql);
            var result = ConvertDataItem(tableItens);
            return result;
        }

        /// <summary>
        /// Origin counterpart of GetItens: QueryItemOrigem once, then one size query per row in
        /// ConvertDataItemOrigem.
        /// </summary>
        public List<entities.ItemSaidaOrigem> GetItensOrigem(string codigo)
        {
            var sql = QueryItemOrigem(codigo);
            var tableItens = _manager.SqlQuery(sql);
            var result = ConvertDataItemOrigem(tableItens);
            return result;
        }

        /// <summary>
        /// Upserts the header. When Codigo is blank, a code is generated first and written back to
        /// item, so the item saves that follow must use the same object. One batch then updates the
        /// SaleInvoice matched by code with the configured store as origin unit. Only when that
        /// touches no row does it insert an [Object] row and a SaleInvoice row sharing a fresh ID.
        /// Filial, TabelaPreco, TipoMovimentacao and NotaFiscal must be non-null, as must
        /// TerceiroDevolucao or FilialDestino, depending on IndicaDevolucao.
        /// </summary>
        public void Save(entities.Saida item)
        {
            if (string.IsNullOrWhiteSpace(item.Codigo))
            {
                var now = DateTime.Now;
                // Whole seconds since the start of the current hour, 0 to 3599. In hex that is at
                // most three digits; for example, 754 gives "2F2".
                var seconds = (int)(now - new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0)).TotalSeconds;
                // The code is F for a return or L otherwise, then one character each for the year
                // offset from 2000, the month, the day and the hour, then the hex seconds. Year
                // offset 3 gives 'D' (65+3) and month 3 gives 'C' (64+3). Day 5 gives '5' (48+5),
                // while day 12 gives 'C' (55+12). Hour 14 gives 'O' (65+14). On day 5, with 754
                // seconds, a non-return record gets LDC5O2F2.
                item.Codigo = string.Format("{0}{1}{2}{3}{4}{5}",
                item.IndicaDevolucao ? "F" : "L",
                    (char)(65 + (DateTime.Today.Year - 2000)),
                    (char)(64 + DateTime.Today.Month),
                    (char)(DateTime.Today.Day < 10 ? 48 + DateTime.Today.Day : 55 + DateTime.Today.Day),
                    (char)(65 + DateTime.Now.Hour),
                    seconds.ToString("X").ToUpper());
            }
            // charcode '0' = 48
            // charcode 'A' = 65

            var sql = string.Format(@"UPDATE A 
                            SET 
                                IndicaTransferencia = '{0: 1 ? 0}',
                                MovementTypeID = (select top(1) a.id from [MovementType] a join object a1 on a1.id = a.id where a1.code = '{1}'),
                                BusinessUnitOriginID = (select top(1) a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{2}'),
                                BusinessPartnerDestinationID = (select top(1) a.id from BusinessPartner a join object a1 on a1.id = a.id where a1.code = '{3}'),
                                Responsavel = '{4}',
                                [Date] = '{5}',
                                TotalQtty = '{6}',
                                PriceTableID = (select top(1) a.id from pricetable a join object a1 on a1.id = a.id where a1.code = '{7}'),
                                IndicaDevolucao = '{8}',
                                Total = '{9}',
                                Subtotal = '{10}',
                                CommissionRate = 0,
                                ManagerRate = 0,
                                ManagerID = null,
                                PaymentTermID = null, 
                                SellerID = null,
								TaxOperationID = null,
								TotalCharges = 0,
								TotalDiscount = 0,
								VolumeQuantity = 0
                            FROM SaleInvoice a
	                            INNER JOIN [Object] a1 on a1.id = a.id
	                            INNER JOIN [BusinessUnit] b on b.id = a.BusinessUnitOriginID
	                            INNER JOIN [Object] b1 on b1.id = b.id
                            WHERE a1.code = '{11}'
                                and b1.code = '{12}'

                            if(@@rowcount = 0)
                            begin
	                            declare @id uniqueidentifier, @code varchar(36)
	                            select @id = newid()

	                            insert into [Object] (id, classid, code, name, description, lastfollowupid, pictureid, processmodelid, rate, createdbyid, createdon, modifiedbyid, modifiedon)
	                            values (@id, '6D237800-9C14-4D5D-846C-206921C59A7F', '{13}', 'Saida {14}', '', null, 'c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1', null, null, '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate(), '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate())

	                            insert into SaleInvoice 
		                            (ID, IndicaTransferencia, MovementTypeID, BusinessUnitOriginID, TotalQtty, [Date], IndicaDevolucao,
		                             PriceTableID, BusinessPartnerDestinationID, Responsavel, Total, Subtotal,CommissionRate, ManagerRate, 
                                        ManagerID, PaymentTermID, SellerID,TaxOperationID,TotalCharges,TotalDiscount,VolumeQuantity,FreightAmount)
	                            select @id, 
			                            IndicaTransferencia = '{15: 1 ? 0}',
                                        MovementTypeID = (select top(1) a.id from [MovementType] a join object a1 on a1.id = a.id where a1.code = '{16}'),         
			                            BusinessUnitOriginID = (select top(1) a.id from businessunit a join object a1 on a1.id = a.id where a1.code = '{17}'),
			                            TotalQtty = '{18}',
			                            [Date] = '{19}',
                                        IndicaDevolucao = '{20}',
			                            PriceTableID = (select top(1) a.id from pricetable a join object a1 on a1.id = a.id where a1.code = '{21}'),
			                            BusinessPartnerDestinationID = (select top(1) a.id from BusinessPartner a join object a1 on a1.id = a.id where a1.code = '{22}'),
                                        Responsavel = '{23}',			                            
                                        Total = '{24}',
                                        Subtotal = '{25}',
                                        CommissionRate = 0,
                                        ManagerRate = 0,
                                        ManagerID = null,
                                        PaymentTermID = null,
                                        SellerID = null,
                                        TaxOperationID = null,
								        TotalCharges = 0,
								        TotalDiscount = 0,
								        VolumeQuantity = 0,
                                        FreightAmount = {26}
                            end",
                            item.TipoMovimentacao.Nome == "Transferencia de Mercadoria", Sql(item.TipoMovimentacao?.Codigo),
                            Sql(item.Filial.Codigo),
                            Sql(item.IndicaDevolucao ? item.TerceiroDevolucao.Codigo : item.FilialDestino.Codigo),
                            Sql(item.Responsavel), item.Emissao.ToSqlString(), item.Quantidade, Sql(item.TabelaPreco.Codigo),
                            item.IndicaDevolucao, item.Valor.ToSqlString(), item.Valor.ToSqlString(), Sql(item.Codigo), _manager.Config.CodLoja,
                            Sql(item.Codigo), Sql(item.Codigo),
                            item.TipoMovimentacao.Nome == "Transferencia de Mercadoria", Sql(item.TipoMovimentacao?.Codigo),
                            Sql(item.Filial.Codigo), item.Quantidade, item.Emissao.ToSqlString(), item.IndicaDevolucao,
                            Sql(item.TabelaPreco.Codigo), Sql(item.IndicaDevolucao ? item.TerceiroDevolucao.Codigo : item.FilialDestino.Codigo), Sql(item.Responsavel), item.Valor.ToSqlString(), item.Valor.ToSqlString(), item.NotaFiscal.ValorFrete);

                // The UPDATE and the conditional insert run as one command, so @@rowcount from
                // that same UPDATE picks the branch. Placeholders 0 and 15 apply a format to a
                // bool, but bool isn't IFormattable, so the format is ignored and True or False is
                // written, as for IndicaDevolucao in 8 and 20. IndicaTransferencia is True only
                // when TipoMovimentacao.Nome equals the fixed text exactly. Total and Subtotal
                // both receive Valor.
                _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Upserts one item row keyed by invoice, product and colour codes, then one SaleInvoiceSKU
        /// row per size. Amount is Quantidade × Preco1; for example, 3 × 19.90 = 59.70. The insert
        /// writes Preco1 to UnitPrice1 and NetPrice1 and sets the other prices, net prices and
        /// discounts to 0. The invoice must already exist under Saida.Codigo, as Save leaves it,
        /// because the insert looks up its ID by that code.
        /// </summary>
        public void SaveItemSaida(entities.ItemSaida item)
        {
            var sql = string.Format(@"
                        UPDATE s
                        SET
                            ProductID = c.ID,
	                        ProductVariantID = b.ID,
	                        Qtty = '{0}',
	                        UnitPrice1 = '{1}',
	                        Amount = '{2}'
                        FROM SaleInvoiceItem s
	                        INNER JOIN ProductVariant b ON b.ID = s.ProductVariantID
	                        INNER JOIN Product c ON c.ID = s.ProductID
	                        INNER JOIN [Object] c1 ON c1.id = c.id 
	                        INNER JOIN SaleInvoice e ON e.id = s.SaleInvoiceID
	                        INNER JOIN [Object] e1 ON e1.id = e.id
                        WHERE e1.code = '{3}' AND c1.Code = '{4}' AND b.code = '{5}'

                        IF(@@ROWCOUNT = 0)
                        BEGIN
	                        INSERT INTO SaleInvoiceItem
		                        (ID, SaleInvoiceID, ProductID, ProductVariantID, Sequence, Qtty, 
                                UnitPrice1, UnitPrice2, UnitPrice3, UnitPrice4, NetPrice1, NetPrice2, NetPrice3 ,NetPrice4, Amount,
                                UnitDiscount1,UnitDiscount2,UnitDiscount3,UnitDiscount4, DiscountRate)
	                        SELECT 
		                        NEWID(), 
		                        InvoiceID = (SELECT a.id FROM SaleInvoice a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{6}'),
                                ProductID = (SELECT a.id FROM Product a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{7}'),
                                ProductVariantID = (SELECT a.id FROM ProductVariant a 
								                        INNER JOIN Product b on b.ID = a.ProductID 
								                        INNER JOIN [Object] b1 on b.ID = b1.ID
							                        WHERE b1.code = '{8}' and a.Code = '{9}'),
                               
                                Sequence = '0',
		                        Qtty = '{10}',
		                        UnitPrice1 = '{11}',
                                UnitPrice2 = '0',
								UnitPrice3 = '0',
								UnitPrice4 = '0',
                                NetPrice1 = '{12}',
                                NetPrice2 = '0',
								NetPrice3 = '0',
								NetPrice4 = '0',
                                Amount = '{13}', 
                                UnitDiscount1 = '0',
                                UnitDiscount2 = '0',
								UnitDiscount3 = '0',
								UnitDiscount4 = '0',
                                DiscountRate = 0
		                        
                        END",
                        item.Quantidade, item.Preco1.ToSqlString(), ((decimal)item.Quantidade * item.Preco1).ToSqlString(),
                        Sql(item.Saida.Codigo), Sql(item.Produto.Codigo), Sql(item.CorProduto.Codigo),
                        Sql(item.Saida.Codigo), Sql(item.Produto.Codigo), Sql(item.Produto.Codigo), Sql(item.CorProduto.Codigo),
                        item.Quantidade, item.Preco1.ToSqlString(), item.Preco1.ToSqlString(),
                        ((decimal)item.Quantidade * item.Preco1).ToSqlString());

            // The item row is written before its sizes because each size insert looks up the item
            // through the invoice, product and colour codes.
            _manager.SqlExecute(sql);

            // Every size is written, including those with Quantidade 0, which become or stay rows
            // with Qtty 0.
            var tamanhos = (item.Tamanhos);
            foreach (var i in tamanhos)
            {
                // Size rows are matched by grid item Code against Tamanho.Posicao, the same value
                // ConvertDataItem reads into Posicao, so saving a loaded item updates the rows it
                // came from.
                var sqlTamanho = string.Format(
                                    @"update s
                                    set 
                                        SKUID = a.id,
                                        Qtty = '{0}',
	                                    ModifiedOn = GETDATE()
                                    from SaleInvoiceSKU s
	                                    join sku a on a.ID = s.SKUID 
	                                    join ProductVariant b on b.ID = a.ProductVariantID
	                                    join Product c on c.ID = a.ProductID
	                                    join [Object] c1 on c1.id = c.id 
	                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
	                                    join SaleInvoiceItem e on e.ID = s.SaleInvoiceItemID
	                                    join SaleInvoice f on f.ID = e.SaleInvoiceID
	                                    join [Object] f1 on f.ID = f1.ID
                                    where f1.Code = '{1}' and c1.Code = '{2}' and b.code = '{3}' and d.Code = '{4}'

                                    if(@@rowcount = 0)
                                    begin
	                                    insert into SaleInvoiceSKU 
		                                    (ID, SaleInvoiceItemID, SKUID, Qtty, CreatedOn, ModifiedOn)
	                                    select 
		                                    newid(), 
		                                    SaleInvoiceItemID = (select a.id from SaleInvoiceItem a
								                                    join SaleInvoice b on b.ID = a.SaleInvoiceID
								                                    join [Object] b1 on b1.ID = b.ID
								                                    join ProductVariant c on c.ID = a.ProductVariantID
								                                    join Product d on d.ID = a.ProductID
								                                    join object d1 on d1.id = d.id
								                                    where b1.Code = '{5}' and d1.Code = '{6}' and c.code = '{7}'),
		                                    SKUID = (select a.id from sku a 
					                                    join ProductVariant b on b.ID = a.ProductVariantID
					                                    join Product c on c.ID = a.ProductID
					                                    join object c1 on c1.id = c.id 
					                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
					                                    where c1.Code = '{8}' and b.code = '{9}' and d.Code = '{10}'),
		                                    Qtty = '{11}',
		                                    CreatedOn = GETDATE(),
		                                    ModifiedOn = GETDATE()                   
                                    end",
                                    i.Quantidade, Sql(item.Saida.Codigo),
                                    Sql(item.Produto.Codigo), Sql(item.CorProduto.Codigo),
						            i.Tamanho.Posicao,
                                    Sql(item.Saida.Codigo), Sql(item.Produto.Codigo), Sql(item.CorProduto.Codigo),
                                    Sql(item.Produto.Codigo), Sql(item.CorProduto.Codigo), i.Tamanho.Posicao, i.Quantidade);

                _manager.SqlExecute(sqlTamanho);
            }
        }

        /// <summary>
        /// Upserts one origin item in SaleInvoiceItemOrigin, keyed like SaveItemSaida, and on
        /// insert links the PurchaseInvoice found by ItemEntrada.Entrada.Codigo. UnitCost and
        /// UnitPrice both take ItemEntrada.Preco1, and Amount is Quantidade × Preco1. The sizes
        /// then go to SaleInvoiceSKUOrigin.
        /// </summary>
        public void SaveItemSaidaOrigem(entities.ItemSaidaOrigem item)
        {
            var sql = string.Format(@"UPDATE s
                            SET
                                ProductID = c.ID,
	                            ProductVariantID = b.ID,
	                            Qtty = '{0}',
	                            UnitCost = '{1}',
	                            UnitPrice = '{2}',
	                            Amount = '{3}'
                            FROM SaleInvoiceItemOrigin s
	                            INNER JOIN ProductVariant b ON b.ID = s.ProductVariantID
	                            INNER JOIN Product c ON c.ID = s.ProductID
	                            INNER JOIN [Object] c1 ON c1.id = c.id 
	                            INNER JOIN SaleInvoice e ON e.id = s.InvoiceID
	                            INNER JOIN [Object] e1 ON e1.id = e.id
                            WHERE e1.code = '{4}' AND c1.Code = '{5}' AND b.code = '{6}'

                            IF(@@ROWCOUNT = 0)
                            BEGIN
	                            INSERT INTO SaleInvoiceItemOrigin
		                             (ID, InvoiceID, PurchaseInvoiceID, ProductID, ProductVariantID, Sequence, Qtty, UnitCost, UnitPrice, Amount)
	                            SELECT 
		                            NEWID(), 
		                            InvoiceID = (SELECT a.id FROM SaleInvoice a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{7}'),
		                            PurchaseInvoiceID = (SELECT a.id FROM PurchaseInvoice a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{8}'),
                                    ProductID = (SELECT a.id FROM Product a INNER JOIN [Object] a1 ON a1.id = a.id WHERE a1.code = '{9}'),
                                    ProductVariantID = (SELECT a.id FROM ProductVariant a 
								                            INNER JOIN Product b on b.ID = a.ProductID 
								                            INNER JOIN [Object] b1 on b.ID = b1.ID
							                            WHERE b1.code = '{10}' and a.Code = '{11}'),
                                    Sequence = '0',
		                            Qtty = '{12}',
		                            UnitCost = '{13}',
		                            UnitPrice = '{14}',
                                    Amount = '{15}'
                            END",
                            item.ItemEntrada.Quantidade, item.ItemEntrada.Preco1.ToSqlString(), item.ItemEntrada.Preco1.ToSqlString(),
                            ((decimal)item.ItemEntrada.Quantidade * item.ItemEntrada.Preco1).ToSqlString(),
                            Sql(item.Saida.Codigo), Sql(item.ItemEntrada.Produto.Codigo), Sql(item.ItemEntrada.CorProduto.Codigo),
                            Sql(item.Saida.Codigo), Sql(item.ItemEntrada.Entrada.Codigo),
                            Sql(item.ItemEntrada.Produto.Codigo), Sql(item.ItemEntrada.Produto.Codigo), Sql(item.ItemEntrada.CorProduto.Codigo),
                            item.ItemEntrada.Quantidade, item.ItemEntrada.Preco1.ToSqlString(), item.ItemEntrada.Preco1.ToSqlString(),
                            ((decimal)item.ItemEntrada.Quantidade * item.ItemEntrada.Preco1).ToSqlString());

            // The origin item is written before its sizes because each size insert looks up the
            // item through the invoice, product and colour codes.
            _manager.SqlExecute(sql);

            // Only sizes with Quantidade above 0 are written, so a size changed to 0 after loading
            // keeps its existing SKU-origin row and old quantity.
            foreach (var i in item.ItemEntrada.Tamanhos.Where(s => s.Quantidade > 0))
            {
                // Same upsert as in SaveItemSaida, applied to SaleInvoiceSKUOrigin and linked by
                // SaleInvoiceItemOriginID; sizes are matched by grid Code against Posicao.
                var sqlTamanho = string.Format(
                                    @"update s
                                    set 
                                        SKUID = a.id,
                                        Qtty = '{0}',
	                                    ModifiedOn = GETDATE()
                                    from SaleInvoiceSKUOrigin s
	                                    join sku a on a.ID = s.SKUID 
	                                    join ProductVariant b on b.ID = a.ProductVariantID
	                                    join Product c on c.ID = a.ProductID
	                                    join [Object] c1 on c1.id = c.id 
	                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
	                                    join SaleInvoiceItemOrigin e on e.ID = s.SaleInvoiceItemOriginID
	                                    join SaleInvoice f on f.ID = e.InvoiceID
	                                    join [Object] f1 on f.ID = f1.ID
                                    where f1.Code = '{1}' and c1.Code = '{2}' and b.code = '{3}' and d.Code = '{4}'

                                    if(@@rowcount = 0)
                                    begin
	                                    insert into SaleInvoiceSKUOrigin 
		                                    (ID, SaleInvoiceItemOriginID, SKUID, Qtty, CreatedOn, ModifiedOn)
	                                    select 
		                                    newid(), 
		                                    SaleInvoiceItemOriginID = (select a.id from SaleInvoiceItemOrigin a
								                                    join SaleInvoice b on b.ID = a.InvoiceID
								                                    join [Object] b1 on b1.ID = b.ID
								                                    join ProductVariant c on c.ID = a.ProductVariantID
								                                    join Product d on d.ID = a.ProductID
								                                    join object d1 on d1.id = d.id
								                                    where b1.Code = '{5}' and d1.Code = '{6}' and c.code = '{7}'),
		                                    SKUID = (select a.id from sku a 
					                                    join ProductVariant b on b.ID = a.ProductVariantID
					                                    join Product c on c.ID = a.ProductID
					                                    join object c1 on c1.id = c.id 
					                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
					                                    where c1.Code = '{8}' and b.code = '{9}' and d.Code = '{10}'),
		                                    Qtty = '{11}',
		                                    CreatedOn = GETDATE(),
		                                    ModifiedOn = GETDATE()                   
                                    end",
                                    i.Quantidade, Sql(item.Saida.Codigo),
                                    Sql(item.ItemEntrada.Produto.Codigo), Sql(item.ItemEntrada.CorProduto.Codigo),
						            i.Tamanho.Posicao,
                                    Sql(item.Saida.Codigo), Sql(item.ItemEntrada.Produto.Codigo), Sql(item.ItemEntrada.CorProduto.Codigo),
                                    Sql(item.ItemEntrada.Produto.Codigo), Sql(item.ItemEntrada.CorProduto.Codigo), i.Tamanho.Posicao, i.Quantidade);
                _manager.SqlExecute(sqlTamanho);
            }

        }

        /// <summary>
        /// Removes one item of a record: first its SKU rows size by size, then the item row itself.
        /// The order matters because GetQueryDeleteItens reaches the SKU rows by joining through
        /// SaleInvoiceItem, so once the item row is gone those deletes would find nothing.
        /// </summary>
        public void DeleteItens(entities.Saida item, ItemSaida itemSaida)
        {
            // Sizes with a negative Quantidade are skipped and keep their SKU rows; every other
            // size, zero included, is deleted by name.
            var tamanhos = itemSaida.Tamanhos.Where(a => a.Quantidade >= 0).ToList();

            foreach (var i in tamanhos)
            {
                var sqlTamanho = GetQueryDeleteItens(item.Codigo, itemSaida.Produto.Codigo, itemSaida.CorProduto.Codigo, i.Tamanho.Nome);
                _manager.SqlExecute(sqlTamanho);
            }

            // Deletes the item rows matched by invoice, product and colour codes; unlike
            // DeleteItensOrigem, this is not limited to the configured store.
            string sql = $@"
                                DELETE A
                                FROM SaleInvoiceItem A
	                                INNER JOIN SaleInvoice B on A.SaleInvoiceID = B.ID
	                                INNER JOIN [Object] B1 on B.ID = B1.ID
	                                INNER JOIN Product C ON A.ProductID = C.ID
	                                INNER JOIN [Object] C1 ON C1.ID = C.ID
	                                INNER JOIN ProductVariant D ON A.ProductVariantID = D.ID
                                WHERE B1.Code = '{Sql(item.Codigo)}' AND C1.Code = '{Sql(itemSaida.Produto.Codigo)}' AND D.Code = '{Sql(itemSaida.CorProduto.Codigo)}'";
            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Deletes every origin item of the invoice with this code, and its SKU-origin rows, when
        /// the invoice's origin unit is the configured store.
        /// </summary>
        public void DeleteItensOrigem(string codigo)
        {
            var sql = string.Format(@"delete A
                                          from SaleInvoiceItemOrigin A
	                                          inner join SaleInvoice B on A.InvoiceID = B.ID
	                                          inner join [Object] B1 on B1.ID = B.ID
	                                          inner join BusinessUnit D on D.ID = B.BusinessUnitOriginID
	                                          inner join [Object] D1 on D1.ID = D.ID
                                          where B1.Code = '{0}' and D1.Code = '{1}'", Sql(codigo), _manager.Config.CodLoja);

            var sql2 = string.Format(
                @"delete C
                                             from SaleInvoiceItemOrigin A
	                                             inner join SaleInvoice B on A.InvoiceID = B.ID
	                                             inner join [Object] B1 on B1.ID = B.ID
	                                             inner join SaleInvoiceSKUOrigin C on C.SaleInvoiceItemOriginID = A.ID
	                                             inner join BusinessUnit D on D.ID = B.BusinessUnitOriginID
	                                             inner join [Object] D1 on D1.ID = D.ID
                                             where B1.Code = '{0}' and D1.Code = '{1}'", Sql(codigo), _manager.Config.CodLoja);

            // sql2 runs first because it finds the SKU-origin rows by joining through
            // SaleInvoiceItemOrigin; once sql has removed those items, that join would match
            // nothing.
            _manager.SqlExecute(sql2);
            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Cancels a record: sets status 1, the code that Query's SAIDA_CANCELADA test looks for,
        /// zeroes quantity and total, and removes the origin items. If the invoice has a StockIOID,
        /// that value goes to Romaneio.CancelRomaneio as a Guid. Outbound items in SaleInvoiceItem
        /// are left in place.
        /// </summary>
        public void SetCancelada(string codigo)
        {
            var sql = @"
                UPDATE a
                SET 
	                StatusMovimentacao = 1,
                    TotalQtty = 0,
                    Total = 0
                FROM SaleInvoice a
	                inner join [Object] a1 on a1.id = a.id
                WHERE a1.Code = '" + Sql(codigo) + "'";

            _manager.SqlExecute(sql);

            DeleteItensOrigem(codigo);

            sql = "SELECT A.StockIOID FROM SaleInvoice A INNER JOIN [Object] A1 on A1.ID = A.ID WHERE A1.Code = '" + Sql(codigo) + "'";
            // SqlQueryUniq returns text; a null or empty result means no stock record is linked,
            // and CancelRomaneio is not called.
            var v_RomaneioUUID = _manager.SqlQueryUniq(sql);

            if(!string.IsNullOrEmpty(v_RomaneioUUID))
            {
                var v_Romaneio = new Romaneio();
                v_Romaneio.CancelRomaneio(v_RomaneioUUID.ToGuid());
            }
        }

        /// <summary>
        /// Closes a record: sets status 2, then reloads the record with its items, and origin items
        /// for returns, so the reload reflects the new status. The record then goes to
        /// GenerateRomaneio. Get returns null when the code isn't visible through Query for the
        /// configured store, and item.Itens then throws NullReferenceException.
        /// </summary>
        public void SetEncerrada(string codigo)
        {
            var sql = @"
                UPDATE a
                SET 
	                StatusMovimentacao = 2
                FROM SaleInvoice a
	                inner join [Object] a1 on a1.id = a.id
                WHERE a1.Code = '" + Sql(codigo) + "'";

            _manager.SqlExecute(sql);

            var item = Get(codigo);
            item.Itens = GetItens(codigo);

            if (item.IndicaDevolucao)
                item.ItensOrigem = GetItensOrigem(codigo);

            var v_Romaneio = new nativedata.Romaneio();
            v_Romaneio.GenerateRomaneio(item);

            // Running the same update again leaves StatusMovimentacao at 2 once GenerateRomaneio
            // returns, whatever it wrote in the meantime.
            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Calls the GenerateNotaFiscalTransferencia stored procedure for the CSaida row with the
        /// given code and returns whatever SqlExecute returns. transportadora itself must be
        /// non-null, because its Codigo is read.
        /// </summary>
        public int GerarNotaSaida(string filial, string romaneio, string serie, string natureza, string informacaoAdicional, Transportadora transportadora, decimal? peso, string tipofrete, string volume, decimal frete)
        {
            var sqlSaida = $@"select ID from CSaida where Codigo = '{Sql(romaneio)}'";
            var saidaID = _manager.SqlQueryUniq(sqlSaida);
            string transportadoraUUID = "";
            
            var ret = 0;

            // With a carrier code, the carrier's company ID from CTransportadora is passed as the
            // fourth argument; without one, the SQL null literal is passed instead.
            if (transportadora.Codigo != null)
            {
                var queryTransportadora = $@"select [Empresa.ID] from CTransportadora where [Empresa.Codigo] = '{Sql(transportadora.Codigo)}'";
                transportadoraUUID = _manager.SqlQueryUniq(queryTransportadora);

                // The weight fills two parameters, and a missing weight becomes 0 through
                // GetValueOrDefault. Commas are replaced with dots, so a culture that writes 12,5
                // sends 12.5; the freight value gets the same treatment.
                var sql = string.Format(@"exec [dbo].[GenerateNotaFiscalTransferencia] '{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}','{9}'", saidaID, Sql(serie), Sql(natureza), transportadoraUUID, peso.GetValueOrDefault().ToString().Replace(",", "."), peso.GetValueOrDefault().ToString().Replace(",", "."), Sql(tipofrete), Sql(volume), Sql(informacaoAdicional), frete.ToString().Replace(',', '.'));
                ret = _manager.SqlExecute(sql);
            }
            else
            {
                // Format item {3} is absent here, so transportadoraUUID is not used.
                // peso.ToString() on an empty Nullable gives "", so both weight parameters receive
                // '' rather than '0'.
                var sql = string.Format(@"exec [dbo].[GenerateNotaFiscalTransferencia] '{0}', '{1}', '{2}', null, '{4}', '{5}', '{6}', '{7}', '{8}','{9}'", saidaID, Sql(serie), Sql(natureza), transportadoraUUID, peso.ToString().Replace(",", "."), peso.ToString().Replace(",", "."), Sql(tipofrete), Sql(volume), Sql(informacaoAdicional), frete.ToString().Replace(',', '.'));
                ret = _manager.SqlExecute(sql);
            }
            return ret;
        }

        [Obsolete("Primeira versão", false)]
        public data.Data.TableControl SaveSaida(string romaneioProduto, string filial, string codigoTabPreco, string tipoEntradaSaida, string filialDestino, string numeroNfTransferencia, string serieNf, string responsavel, bool indicaDevolucao, string fornecedorDevolucao, DateTime? emissao, string obs, int qtdeTotal, decimal valorTotal, decimal fatorPreco, string statusTransito, bool saidaEncerrada, bool saidaCancelada, string sugestaoTransferencia, int lxStatusSaida)
        {
            return null;
        }

        [Obsolete("Primeira versão", false)]
        public data.Data.TableControl SaveSaidaProduto(string romaneioProduto, string filial, string produto, string corProduto, decimal preco1, decimal preco2, decimal preco3, decimal preco4, decimal valor, int qtdeSaida, string corSortidaTrocada, string pedidoCompra, string pedido, string ljPedidoCompra, int ljItemPedido, DateTime? entregaPedido, List<int> listTamanhos)
        {
            return null;
        }

        /// <summary>
        /// Attaches a PDF to the record's invoice. Returns 0 without calling NotaFiscal when the
        /// record isn't found or has no invoice number. Otherwise it delegates with filial, or the
        /// configured store when filial is null, plus the invoice number and series code.
        /// </summary>
        public int UpdatePDF(string pdfFile, string romaneio, string filial)
        {
            var saida = Get(romaneio);
            if (string.IsNullOrWhiteSpace(saida?.NotaFiscal?.Numero))
                return 0;

            return new NotaFiscal(_manager).UpdatePDF(filial ?? _manager.Config.CodLoja, saida.NotaFiscal.Numero, saida.NotaFiscal.Serie?.Codigo, pdfFile);
        }

        [Obsolete("A query é obtida a partir de uma versão sobrecarregada deste método.", false)]
        public string GetQueryDeleteItens(entities.Saida item, ItemSaida itemSaida)
        {
            return "";
        }
    }
}
