/*
 * Reads and writes purchase-invoice entries for the configured store code: the PurchaseInvoice
 * header, its PurchaseInvoiceItem lines and the PurchaseInvoiceSKU per-size quantities, all as SQL
 * text run through one shared Manager. Reads start from the Query and QueryItem selects. The
 * filter methods wrap these in an outer select on their output column names, and ConvertData and
 * ConvertDataItem map the rows onto entity objects, fetching sizes with a further GetTamanhos
 * query per item. Writes are update-then-insert scripts that use @@rowcount to choose between
 * changing an existing row and creating it. A header must be saved before its items and an item
 * before its sizes, because each insert looks up its parent by code. Status setters write the
 * numbers that the header select turns back into the ENTRADA_CANCELADA, ENTRADA_ENCERRADA and
 * ENTRADA_CONFERIDA flags, and SetCancelada and SetEncerrada also drive a Romaneio.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using jalriren.data;
using jalriren.entities;

namespace jalriren.nativedata
{
    /// <summary>
    /// Implements IEntrada on top of a Manager; the entry, item and size selects it builds are all
    /// scoped by the Manager's Config.CodLoja.
    /// </summary>
    public class Entrada : jalriren.data.IEntrada
    {
        /// <summary>
        /// Runs every statement and supplies Config.CodLoja; assigned once in the constructor and
        /// never replaced.
        /// </summary>
        private readonly Manager _manager;
        /// <summary>
        /// Builds its own Manager, so an instance made this way does not share one with other
        /// objects.
        /// </summary>
        public Entrada()
            : this(new Manager())
        { }

        /// <summary>
        /// Uses the given Manager for every query; a null is stored as is and fails at the first
        /// use of _manager.
        /// </summary>
        public Entrada(Manager pManager)
        {
            _manager = pManager;
        }

        public string Query
        {
            get
            {
                // Header select over CEntrada for the configured store. When IndicaTransferencia
                // is 0, the emitter fills FORNECEDOR and COD_CLIFOR, the origin-branch columns are
                // null and ENTRADA_POR is 2. When it is 1, the reverse holds and ENTRADA_POR is 1.
                // Status values '1', '2' and '3' set ENTRADA_CANCELADA, ENTRADA_ENCERRADA and
                // ENTRADA_CONFERIDA, the same numbers SetCancelada, SetEncerrada and SetConferida
                // store in StatusMovimentacao. Invoice fields prefer NotaFiscal values and fall
                // back to SugestaoNotaFiscal. The last condition drops rows that have no
                // Romaneio.ID and a NotaFiscal.Sefaz.Status of 5.
                var consulta = @"
                    select 
                        ROMANEIO_PRODUTO =          a.[Codigo], 
                        CODIGO_FILIAL =             case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Codigo] end,
                        FILIAL =                    case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Nome] end,  
                        CODIGO_FILIAL_origem =      case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Codigo] end,
                        FILIAL_origem =             case when a.[IndicaTransferencia] = 0 then null else a.[Emitente.Nome] end,    
                        INDICA_DEVOLUCAO =          a.[IndicaDevolucao],
                        CODIGO_FILIAL_DESTINO =     a.[Destinatario.Empresa.Codigo],
                        FILIAL_DESTINO =            a.[Destinatario.Empresa.Nome], 
                        TIPO_ENTRADA_SAIDA =        a.[TipoEntradaSaida.Codigo], 
                        NUMERO_NF_TRANSFERENCIA =   coalesce(a.[NotaFiscal.Codigo], a.[SugestaoNotaFiscal.Codigo]), 
                        CODIGO_TAB_PRECO =          a.[tabelapreco.codigo], 
                        ROMANEIO_NF_SAIDA =         a.[SaidaReferenciada.Codigo], 
                        FORNECEDOR =                case when a.[IndicaTransferencia] = 1 then null else a.[Emitente.Nome] end, 
                        RESPONSAVEL =               a.[Responsavel], 
                        EMISSAO =                   a.[emissao], 
                        DATA_SAIDA =                a.[modificadoem], 
                        DESC_TIPO_ENTRADA_SAIDA =   a.[TipoEntradaSaida.Nome], 
                        --OBS =                     a.[descricao], 
                        ENTRADA_CONFERIDA =         CASE WHEN a.[Status] = '3' THEN 1 ELSE 0 END, 
                        ENTRADA_SEM_PRODUTOS =      0, 
                        QTDE_TOTAL =                a.[Quantidade], 
                        VALOR_TOTAL =               a.[valortotal], 
                        FATOR_PRECO =               0, 
                        STATUS_TRANSITO =           null, 
                        QTDE_NAO_CONFERIDA =        0, 
                        VALOR_NAO_CONFERIDO =       0, 
                        ENTRADA_POR =               case when a.[IndicaTransferencia] = 0 then 2 else 1 end , 
                        CGC_FORNECEDOR =            '', 
                        PEDIDO_STATUS_LOJA =        0, 
                        DATA_BAIXA_PEDIDO =         a.[modificadoem], 
                        Entrada_ENCERRADA =         CASE WHEN a.[Status] = '2' THEN 1 ELSE 0 END, 
                        Entrada_CANCELADA =         CASE WHEN a.[Status] = '1' THEN 1 ELSE 0 END,
                        DATA_PARA_TRANSFERENCIA =   a.[modificadoem],
                        SUGESTAO_TRANSFERENCIA =    a.[modificadoem],
                        SERIE_NF_Entrada =          coalesce(a.[NotaFiscal.Serie.Codigo], a.[SugestaoNotaFiscal.CodigoSerie]), 
                        TABELA =                    a.[tabelapreco.codigo], 
                        DESC_SERIE_NF =             '', 
                        ESPECIE_SERIE =             '', 
                        --DESC_ESPECIE_SERIE =      a.[NotaFiscal.Serie.Especie.Nome], 
                        NUMERO_MODELO_FISCAL =      coalesce(a.[NotaFiscal.Serie.Especie.NumeroModeloFiscal], a.[SugestaoNotaFiscal.NumeroModeloFiscal]),
                        CHAVE_NFE =                 coalesce(a.[NotaFiscal.Sefaz.Chave], a.[SugestaoNotaFiscal.ChaveAcesso]),
                        COD_CLIFOR =                case when a.[IndicaTransferencia] = 1 then null else a.[Emitente.Codigo] end, 
                        Notas =                     a.[Notas],
                        RAZAO_SOCIAL =              '', 
                        STATUS
                        from [CEntrada] a (nolock)
		                    where [Destinatario.Empresa.Codigo] = '" + _manager.Config.CodLoja + @"' and  (case when [Romaneio.ID] is  null and [NotaFiscal.Sefaz.Status] = 5 then 0 else 1 end) = 1
                    ";
                    
                // Returned as text so callers can wrap it as a subquery and filter, sort or count
                // on the aliased names such as ROMANEIO_PRODUTO and EMISSAO.
                return consulta;
            }
        }

        public string QueryItem
        {
            get
            {
                // Item select over CItemEntrada, inner-joined to CProduto for VARIACAO_PRECO and
                // MAPA_PRECO_POSICAO, so items whose product has no CProduto row are left out. The
                // store filter goes through Entrada.Destinatario.CodigoLoja. Several columns are
                // constant empty strings, so fields mapped from PEDIDO, LJ_PEDIDO_COMPRA or
                // ENTREGA_PEDIDO never carry data. VALOR and TOTAL both hold ValorTotal.
                var consulta = @"
                    select  
                        [ROMANEIO_PRODUTO]		= a.[Entrada.Codigo], 
                        [FILIAL]				= a.[Entrada.Destinatario.Empresa.Nome], 
                        [CODIGO_FILIAL]			= a.[Entrada.Destinatario.CodigoLoja],
                        [STATUS]				= a.[Entrada.Status],
                        [PRODUTO]				= a.[Produto.Codigo], 
                        [DESC_PRODUTO]			= a.[Produto.Nome], 
	                    [VARIACAO_PRECO]		= b.[VariacaoPreco],
	                    [MAPA_PRECO_POSICAO]	= b.[MapaPrecoPosicao],
                        [COR_PRODUTO]			= a.[Variante.Codigo], 
                        [COR]			        = a.[Variante.Nome], 
                        [QTDE_ENTRADA]			= a.[Quantidade], 
                        [PRECO1]				= a.[PrecoLiquido1], 
                        [PRECO2]				= a.[PrecoLiquido2], 
                        [PRECO3]				= a.[PrecoLiquido3], 
                        [PRECO4]				= a.[PrecoLiquido4], 
                        [VALOR]					= a.[ValorTotal],
                        [COD_FORNECEDOR]		= a.[Entrada.Emitente.Empresa.Codigo],
                        [FORNECEDOR]			= a.[Entrada.Emitente.Empresa.Nome],
                        [PEDIDO_COMPRA]			= a.[ItemPedidoCompra.PedidoCompra.Codigo], 
                        [TOTAL]					= a.[ValorTotal],
                        [COR_SORTIDA_TROCADA]	= '', 
                        [PEDIDO]				= '', 
	                    [LJ_PEDIDO_COMPRA]		= '', 
                        [LJ_ITEM_PEDIDO]		= '', 
                        [ENTREGA_PEDIDO]		= ''
	                    from [CItemEntrada] a (nolock)
	                    join CProduto b (nolock) on a.[Produto.ID] = b.ID
	                where a.[Entrada.Destinatario.CodigoLoja] = '" + _manager.Config.CodLoja +@"'
                    ";
                return consulta;
            }
        }

        public string QueryItemBarra
        {
            get
            {
                // Same SQL text as QueryItem; the bar-code path differs only in the filters and
                // row mapping applied afterwards.
                return QueryItem;
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, so d'agua
        /// becomes d''agua. Non-string values go through ToString first.
        /// </summary>
        private static string Escape(object value)
        {
            // A null value stays null, which string concatenation and string.Format render as
            // nothing, leaving an empty literal ''.
            return value?.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Turns each header row from Query into an Entrada with its Terceiro, TabelaPreco, Filial,
        /// FilialOrigem, TipoMovimentacao, NotaFiscal and Saida sub-objects.
        /// </summary>
        private List<entities.Entrada> ConvertData(data.Data.TableControl source)
        {
            // Some lookups differ in case from the select's aliases, such as FILIAL_destino, notas
            // and SERIE_NF_ENTRADA. DataTable column lookup falls back to a case-insensitive
            // match, so they still resolve. SQL nulls arrive as DBNull, whose ToString is empty,
            // so the string fields get "" rather than null. Filial comes from the destination
            // columns, while FilialOrigem comes from FILIAL/CODIGO_FILIAL, which are only filled
            // for transfers.
            var retorno = source.DataTable.Select().ToList().Select(item => new entities.Entrada
            {
                Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                Terceiro = new entities.Terceiro
                {
                    Codigo = item["COD_CLIFOR"]?.ToString()?.Trim(),
                    Nome = item["FORNECEDOR"]?.ToString()?.Trim(),
                    RazaoSocial = item["RAZAO_SOCIAL"]?.ToString()?.Trim(),
                    CNPJ = item["CGC_FORNECEDOR"]?.ToString()?.TrimEnd(),
                },
                TabelaPreco = new entities.TabelaPreco
                {
                    Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd(),                    
                    Nome = item["TABELA"]?.ToString()?.TrimEnd()
                },
                Filial = new entities.Filial
                {
                    Nome = item["FILIAL_destino"]?.ToString()?.TrimEnd(),
                    Codigo = item["CODIGO_FILIAL_destino"]?.ToString()?.TrimEnd()
                },
                FilialOrigem = new entities.Filial
                {
                    Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                    Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd()
                },
                TipoMovimentacao = new entities.TipoMovimentacao
                {
                    Codigo = item["TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_TIPO_ENTRADA_SAIDA"]?.ToString()?.TrimEnd()
                },
                DataBaixaPedido = item["DATA_BAIXA_PEDIDO"].ToDateTimeNullable(),
                DataMovimentacao = item["DATA_SAIDA"].ToDateTimeNullable(),
                Emissao = item["EMISSAO"].ToDateTime(),
                IndicaCancelada = item["ENTRADA_CANCELADA"].ToBoolean(),
                IndicaConferida = item["ENTRADA_CONFERIDA"].ToBoolean(),
                IndicaEncerrada = item["ENTRADA_ENCERRADA"].ToBoolean(),
                Por = item["ENTRADA_POR"].ToInt32(),
                Notas = item["notas"]?.ToString()?.TrimEnd(),
                SemProdutos = item["ENTRADA_SEM_PRODUTOS"].ToBoolean(),
                Responsavel = item["RESPONSAVEL"]?.ToString()?.TrimEnd(),
                NotaFiscal = new entities.NotaFiscal(){
                    Numero = item["NUMERO_NF_TRANSFERENCIA"]?.ToString()?.TrimEnd(),
                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"].ToString(),
                    Serie = new entities.SerieNF
                            {
                                Codigo = item["SERIE_NF_ENTRADA"]?.ToString()?.TrimEnd(),
                                Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                                Especie = new entities.EspecieSerie
                                {
                                    Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                                }
                            },
                    NFE = new entities.NotaFiscal.NFENotaFiscal
                    {
                        Chave = item["CHAVE_NFE"]?.ToString()?.TrimEnd(),
                    }
                },
                Saida = new entities.Saida
                {
                    Codigo = item["ROMANEIO_NF_SAIDA"]?.ToString()?.TrimEnd()
                },
                Quantidade = item["QTDE_TOTAL"].ToInt32(),
                Valor = item["VALOR_TOTAL"].ToDecimal(),
                FatorPreco = item["FATOR_PRECO"].ToInt32(),
                QuantidadeNaoConferida = item["QTDE_NAO_CONFERIDA"].ToInt32(),
                ValorNaoConferido = item["VALOR_NAO_CONFERIDO"].ToInt32(),
                PedidoStatusLoja = item["PEDIDO_STATUS_LOJA"].ToInt32(),
                Status = item["STATUS"].ToEnum<StatusMovimentacao>(),
            }).ToList();
            return retorno;
        }

        

        /// <summary>
        /// Maps item rows from QueryItem onto ItemEntrada objects and loads each one's sizes, so a
        /// result of N rows costs N further GetTamanhos queries.
        /// </summary>
        private List<entities.ItemEntrada> ConvertDataItem(data.Data.TableControl source)
        {
            var itens = new List<entities.ItemEntrada>();

            foreach(var item in source.DataTable.Select().ToList())
            {
                // NotaFiscal.Numero is set from ROMANEIO_PRODUTO, the entry code, because the item
                // select carries no separate invoice number column.
                var itemEntrada = new entities.ItemEntrada
                {
                    Entrada = new entities.Entrada
                    {
                        NotaFiscal = new entities.NotaFiscal {
                            Numero = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        },
                        Codigo = item["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),
                        Filial = new entities.Filial
                        {
                            Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                        },
                        Terceiro = new entities.Terceiro
                        {
                            Codigo = item["COD_FORNECEDOR"]?.ToString()?.TrimEnd(),
                            Nome = item["FORNECEDOR"]?.ToString()?.TrimEnd(),
                        }
                    },
                    Produto = new entities.Produto
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(),
                    },
                    CorProduto = new entities.CorProduto
                    {
                        Codigo = item["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = item["COR"].ToString().TrimEnd(),
                    },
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
                };

                // Sizes are fetched after the object is built because the lookup keys are the
                // trimmed entry, product and variant codes mapped above.
                itemEntrada.Tamanhos = GetTamanhos(itemEntrada.Entrada.Codigo, itemEntrada.Produto.Codigo, itemEntrada.CorProduto.Codigo);

                itens.Add(itemEntrada);
            }
            return itens;
        }

        /// <summary>
        /// Bar-code variant of ConvertDataItem. It also fills Grade and takes NotaFiscal.Numero
        /// from an NfNumero column, and it replaces the row quantity with the size total.
        /// </summary>
        private List<entities.ItemEntrada> ConvertDataItemBarra(data.Data.TableControl source, CodigoBarra codigoBarra)
        {            
            var itens = source.DataTable.Select().ToList().Select(i =>
            {
                // Tamanhos starts empty here and is replaced by the GetTamanhos result below.
                var item = new entities.ItemEntrada
                {
                    Entrada = new entities.Entrada
                    {
                        Codigo = i["ROMANEIO_PRODUTO"]?.ToString()?.TrimEnd(),                        
                        Filial = new entities.Filial
                        {
                            Codigo = i["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                            Nome = i["FILIAL"]?.ToString()?.TrimEnd(),
                        },
                        Terceiro = new entities.Terceiro
                        {
                            Codigo = i["COD_FORNECEDOR"]?.ToString()?.TrimEnd(),
                            Nome = i["FORNECEDOR"]?.ToString()?.TrimEnd(),
                        },
                        NotaFiscal = new entities.NotaFiscal
                        {
                            Numero = i["NfNumero"]?.ToString()?.TrimEnd()
                        }
                    },
                    Produto = new entities.Produto
                    {
                        Codigo = i["PRODUTO"]?.ToString()?.TrimEnd(),
                        Nome = i["DESC_PRODUTO"]?.ToString()?.TrimEnd(),
                    },
                    CorProduto = new entities.CorProduto
                    {
                        Codigo = i["COR_PRODUTO"].ToString().TrimEnd(),
                        Nome = i["DESC_COR_PRODUTO"].ToString().TrimEnd(),
                    },
                    CorSortidaTrocada = i["COR_SORTIDA_TROCADA"]?.ToString()?.TrimEnd(),
                    EntregaPedido = i["ENTREGA_PEDIDO"].ToDateTimeNullable(),
                    ItemPedidoCompraLoja = i["COR_PRODUTO"].ToInt32(),
                    NumeroPedidoCompraLoja = i["LJ_PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
                    NumeroPedido = i["PEDIDO"]?.ToString()?.TrimEnd(),
                    NumeroPedidoCompra = i["PEDIDO_COMPRA"]?.ToString()?.TrimEnd(),
                    Preco1 = i["PRECO1"].ToDecimal(),
                    Preco2 = i["PRECO2"].ToDecimal(),
                    Preco3 = i["PRECO3"].ToDecimal(),
                    Preco4 = i["PRECO4"].ToDecimal(),
                    Quantidade = i["QTDE_ENTRADA"].ToInt32(),
                    Valor = i["VALOR"].ToDecimal(),
                    Tamanhos = new List<entities.TamanhoEntrada>(),
                    Grade = i["GRADE"]?.ToString()?.TrimEnd()
                };

                item.Tamanhos = GetTamanhos(item.Entrada.Codigo, item.Produto.Codigo, item.CorProduto.Codigo);

                // The stored QTDE_ENTRADA is overwritten with the sum of size quantities: sizes
                // holding 2, 3 and 0 give 5, and an item with no size rows gets 0.
                item.Quantidade = item.Tamanhos.Sum(a => a.Quantidade);

                return item;

            }).ToList();
            return itens;
        }

        /// <summary>
        /// Loads per-size quantities for one entry, product and variant within the configured
        /// store, going through CPosicaoEntrada joined to CFilial on the destination company.
        /// </summary>
        public List<TamanhoEntrada> GetTamanhos(string codigo, string produto, string cor_produto)
        {
            // coalesce turns a null quantity into 0. The size position code becomes
            // Tamanho.Posicao, and the size name becomes Tamanho.Nome.
            var consulta = @"
                    select 
	                    [Codigo] = a.[SKU.Posicao.Codigo],
	                    [Nome] = a.[SKU.Posicao.Nome],
	                    [Quantidade] = coalesce(a.Quantidade, 0)
	                    from [CPosicaoEntrada] a (nolock)
		                    join [CFilial] b (nolock) on a.[Item.Entrada.Destinatario.Empresa.ID] = b.[Empresa.ID]
	                    where b.CodigoLoja = '" + _manager.Config.CodLoja + @"'
		                    and a.[Item.Entrada.Codigo] = '" + Escape(codigo) + @"'
		                    and a.[SKU.Produto.Codigo] = '"+ Escape(produto) +@"'
		                    and a.[SKU.Variante.Codigo] = '" + Escape(cor_produto) + @"'
                    ";
            var data = _manager.SqlQuery(consulta);

            var itens = new List<TamanhoEntrada>();

            foreach(var item in data.DataTable.Select().ToList())
            {
                // Lowercase column names resolve case-insensitively. Limite and Quantidade both
                // receive the same stored quantity. Posicao is the position code converted with
                // ToInt32.
                itens.Add(new TamanhoEntrada
                {
                    Tamanho = new Tamanho
                    {
                        Nome = item["nome"].ToString(),
                        Posicao = item["codigo"].ToInt32(),
                    },
                    Limite = item["quantidade"].ToInt32(),
                    Quantidade = item["quantidade"].ToInt32()
                });
            }

            // Empty list when the entry, product and variant have no size rows.
            return itens;
        }

        /// <summary>
        /// Builds the filtered header query. Each non-empty filter appends " and
        /// &lt;condition&gt;". If none is given, the bare Query text is returned unchanged. For
        /// example, only codigo "AB" yields "select * from (Query) as sw where romaneio_produto
        /// like 'AB%'".
        /// </summary>
        public string GetQuery(string chaves, string codigo, string romaneioSaida, string filialOrigem, string terceiro, 
            DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var query = Query;
            var where = string.Empty;

            // Free-text key: the concatenation of entry code, supplier, cgc_fornecedor, origin
            // branch name and code, and movement type name is matched with LIKE. coalesce stops
            // one null part from making the whole concatenation null.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and romaneio_produto + coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') + coalesce(filial_origem, '') + coalesce(codigo_filial_origem, '') + coalesce(desc_tipo_entrada_saida, '') like '{0}'", chaves.ToSqlSearchKey());

            // Prefix match on the entry code, with quotes escaped.
            if (!string.IsNullOrWhiteSpace(codigo))
                where += string.Format(" and romaneio_produto like '{0}%'", Escape(codigo));

            // Prefix match on the linked outgoing code ROMANEIO_NF_SAIDA.
            if (!string.IsNullOrWhiteSpace(romaneioSaida))
                where += string.Format(" and romaneio_nf_saida like '{0}%'", Escape(romaneioSaida));

            // Origin branch: name and code concatenated and matched against the search key.
            if (!string.IsNullOrWhiteSpace(filialOrigem))
                where += string.Format(" and coalesce(filial, '') + coalesce(codigo_filial, '') like '{0}'", filialOrigem.ToSqlSearchKey());

            // Supplier name plus cgc_fornecedor, matched as a prefix of the search key pattern.
            if (!string.IsNullOrWhiteSpace(terceiro))
                where += string.Format(" and coalesce(fornecedor, '') + coalesce(cgc_fornecedor, '') like '{0}%'", terceiro.ToSqlSearchKey());

            // Emission bounds are inclusive on both ends and formatted by ToSqlString.
            if (emissaoDe.HasValue)
                where += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                where += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            // Value bounds are inclusive; the nullable decimal is placed inside quotes.
            if (valorTotalDe.HasValue)
                where += string.Format(" and valor_total >= '{0}'", valorTotalDe);

            if (valorTotalAte.HasValue)
                where += string.Format(" and valor_total <= '{0}'", valorTotalAte);


            // Substring(5) removes the first " and " (five characters), so the where clause starts
            // at the first condition.
            if(!string.IsNullOrWhiteSpace(where))
                query = string.Format("select * from ({0}) as sw where {1}", query, where.Substring(5));

            return query;
        }

        /// <summary>
        /// Builds the filtered item query using the same rule as GetQuery: conditions are gathered
        /// with " and ", then Query is wrapped and the first " and " is cut. Supplier and entry
        /// code are exact matches. status compares STATUS with the enum's integer value, so a
        /// status of value 2 adds " and STATUS = '2'".
        /// </summary>
        public string GetQueryItem(string chaves, string codigoTerceiro, string codigoEntrada, StatusMovimentacao? status)
        {
            var query = QueryItem;
            var where = string.Empty;

            // The key searches entry code, product, variant and purchase-order number together.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and coalesce(ROMANEIO_PRODUTO, '') + coalesce(PRODUTO, '') + coalesce(COR_PRODUTO, '') + coalesce(PEDIDO_COMPRA, '') + coalesce(COR_PRODUTO, '') like '{0}'",
                    chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(codigoTerceiro))
                where += string.Format(" and COD_FORNECEDOR = '{0}'", Escape(codigoTerceiro));

            if (!string.IsNullOrWhiteSpace(codigoEntrada))
                where += string.Format(" and ROMANEIO_PRODUTO = '{0}'", Escape(codigoEntrada));
            
            if (status.HasValue)
                where += string.Format(" and STATUS = '{0}'", (int)status.Value);

            if (!string.IsNullOrWhiteSpace(where))
                query = string.Format("select * from ({0}) as sw where {1}", query, where.Substring(5));

            return query;
        }

        /// <summary>
        /// Same filters as GetQueryItem, except that the key search also covers CODIGO_BARRA and
        /// NfNumero.
        /// </summary>
        public string GetQueryItemBarra(string chaves, string codigoTerceiro, string codigoEntrada, StatusMovimentacao? status, CodigoBarra codigoBarra)
        {
            var query = string.Format(QueryItemBarra, _manager.Config.CodLoja, codigoBarra.Codigo, codigoBarra.Tamanho.Nome);
            var where = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and coalesce(ROMANEIO_PRODUTO, '') + coalesce(PRODUTO, '') + coalesce(COR_PRODUTO, '') + coalesce(PEDIDO_COMPRA, '') + coalesce(CODIGO_BARRA, '') + coalesce(COR_PRODUTO, '') + coalesce(NfNumero, '') like '{0}'",
                    chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(codigoTerceiro))
                where += string.Format(" and COD_FORNECEDOR = '{0}'", Escape(codigoTerceiro));

            if (!string.IsNullOrWhiteSpace(codigoEntrada))
                where += string.Format(" and ROMANEIO_PRODUTO = '{0}'", Escape(codigoEntrada));

            if (status.HasValue)
                where += string.Format(" and STATUS = '{0}'", (int)status.Value);

            if (!string.IsNullOrWhiteSpace(where))
                query = string.Format("select * from ({0}) as sw where {1}", query, where.Substring(5));

            return query;
        }

        /// <summary>
        /// Builds a DELETE of the PurchaseInvoiceSKU rows for one size of one entry item. Rows are
        /// matched by entry code, product code, variant code and the GridOfProductItem Name. Here
        /// sizes are matched by name, whereas SaveItemEntrada matches them by GridOfProductItem
        /// Code from Tamanho.Posicao.
        /// </summary>
        public string GetQueryDeleteItens(string romaneioEntrada,string produto,string cor, string tamanhoNome)
        {
            string sql = @"
                            DELETE A
                            FROM PurchaseInvoiceSKU A
	                            INNER JOIN PurchaseInvoiceItem B on A.PurchaseInvoiceItemID = B.ID
	                            INNER JOIN PurchaseInvoice C on C.ID = B.PurchaseInvoiceID
	                            INNER JOIN [Object] C1 on C.ID = C1.ID
	                            INNER JOIN SKU D on D.ID = A.SKUID
	                            INNER JOIN ProductVariant E on E.ID = B.ProductVariantID
	                            INNER JOIN product F on F.ID = B.ProductID
	                            INNER JOIN [Object] F1 on F.ID = F1.ID
	                            INNER JOIN GridOfProductItem G on G.ID = D.GridOfProductItemID
                            WHERE C1.Code = '" + Escape(romaneioEntrada) + "' AND F1.Code = '" + Escape(produto) + "' AND E.Code = '" + Escape(cor) + "' and G.Name = '"+Escape(tamanhoNome)+"'";

            return sql;
        }

        /// <summary>
        /// Returns the header whose ROMANEIO_PRODUTO equals codigo exactly within the store, or
        /// null when none matches.
        /// </summary>
        public entities.Entrada Get(string codigo)
        {
            var query = "select * from (" + Query + ") as sw where ROMANEIO_PRODUTO = '" + Escape(codigo) + "'";
            var data = _manager.SqlQuery(query);
            var item = ConvertData(data).FirstOrDefault();
            return item;
        }

        public List<entities.Entrada> GetAll()
        {
            // All store headers, newest emission first.
            var query = "select * from (" + Query + ") as sub order by EMISSAO desc";
            var data = _manager.SqlQuery(query);
            var item = ConvertData(data);
            return item;
        }

        public List<entities.Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem,
            string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var query = GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
            var data = _manager.SqlQuery(query);
            var item = ConvertData(data);
            return item;
        }

        /// <summary>
        /// Paged form of the filtered list: ordering, skip and take are handled by the Manager's
        /// SqlQuery overload.
        /// </summary>
        public List<entities.Entrada> GetAll(string chaves, string codigo, string romaneioSaida, string filialOrigem,
            string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var query = GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
            // sortExpression goes through ToDefault with "emissao desc, romaneio_produto" before
            // the query is run.
            var data = _manager.SqlQuery(query, sortExpression.ToDefault("emissao desc, romaneio_produto"), skip, take);
            var item = ConvertData(data);
            return item;
        }

        public List<entities.Entrada> GetAllPendente()
        {
            // Headers with both ENTRADA_ENCERRADA and ENTRADA_CANCELADA at 0, newest first;
            // entries with ENTRADA_CONFERIDA at 1 are still included.
            var query = "select * from (" + Query + ") as sub where ENTRADA_ENCERRADA = 0 and ENTRADA_CANCELADA = 0 order by EMISSAO desc";
            var data = _manager.SqlQuery(query);
            var item = ConvertData(data);
            return item;
        }

        public int Count(string chaves, string codigo, string romaneioSaida, string filialOrigem,
            string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            // Counts the rows of the same text GetQuery builds, so it matches what the GetAll
            // overloads return for the same filters.
            var query = "select count(0) from (" + GetQuery(chaves, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte) + ") as sc";
            var item = _manager.SqlQueryUniq(query).ToInt32();
            return item;
        }

        public List<entities.ItemEntrada> GetItens(string codigo)
        {
            // All items of one entry: an exact code match with no key, supplier or status filter.
            var query = GetQueryItem(null, null, codigo, null);
            var data = _manager.SqlQuery(query);
            var data2 = ConvertDataItem(data);
            return data2;
        }

        public List<entities.ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada)
        {
            // Only items whose entry STATUS equals StatusMovimentacao.Encerrada are returned.
            StatusMovimentacao? status = StatusMovimentacao.Encerrada;

            var query = GetQueryItem(chaves, codigoTerceiro, codigoEntrada, status);
            var data = _manager.SqlQuery(query);
            
            var data2 = ConvertDataItem(data);

            return data2;
        }
        
        public List<entities.ItemEntrada> GetItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, string sortExpression, int skip, int take)
        {
            StatusMovimentacao? status = StatusMovimentacao.Encerrada;

            var query = GetQueryItem(chaves, codigoTerceiro, codigoEntrada, status);
            // Paged version; sortExpression goes through ToDefault with "ROMANEIO_PRODUTO,
            // PRODUTO, COR_PRODUTO".
            var data = _manager.SqlQuery(query, sortExpression.ToDefault("ROMANEIO_PRODUTO, PRODUTO, COR_PRODUTO"), skip, take);
            var data2 = ConvertDataItem(data);
            return data2;
        }

        public int CountItensParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada)
        {
            StatusMovimentacao? status = StatusMovimentacao.Encerrada;

            // Counts over the same Encerrada-filtered text that the paged overload pages through.
            var query = "select count(0) from (" + GetQueryItem(chaves, codigoTerceiro, codigoEntrada, status) + ") as sc";
            return _manager.SqlQueryUniq(query).ToInt32();
        }

        /// <summary>
        /// Bar-code version of the paged item list; the same Encerrada restriction and default
        /// ordering apply.
        /// </summary>
        public List<entities.ItemEntrada> GetItensBarraParaDevolucao(string chaves, string codigoTerceiro, string codigoEntrada, string sortExpression, int skip, int take, CodigoBarra codigoBarra)
        {            
            StatusMovimentacao? status = StatusMovimentacao.Encerrada;

            var query = GetQueryItemBarra(chaves, codigoTerceiro, codigoEntrada, status, codigoBarra);
            var data = _manager.SqlQuery(query, sortExpression.ToDefault("ROMANEIO_PRODUTO, PRODUTO, COR_PRODUTO"), skip, take);
            var data2 = ConvertDataItemBarra(data, codigoBarra);
            return data2;
        }        

        public List<entities.SerieNF> GetAllSeriesEntrada()
        {
            // Lists the registered CSerieNF codes with their names, plus each
            // SugestaoNotaFiscal.CodigoSerie from CEntrada with a null name. DISTINCT applies to
            // code and name together, so a code present in both sources appears twice, once named
            // and once with null, and a null suggestion code also yields a row.
            var consulta = @"
                select distinct 
                    [SERIE_NF]      = Codigo, 
                    [DESCRICAO]     = Nome
                    from (
                        select Codigo, Nome 
                            from [CSerieNF] (nolock)
                        union all select distinct [SugestaoNotaFiscal.CodigoSerie], null
                            from [CEntrada] a (nolock)
                    ) a
                ";
            var data = _manager.SqlQuery(consulta);
            return data.DataTable.Select().ToList().Select(item => new entities.SerieNF
            {
                Nome = item["DESCRICAO"]?.ToString()?.TrimEnd(),
                Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        public entities.TipoMovimentacao GetTransferencia(string nome)
        {
            // First CTipoEntradaSaida whose Indicador is '0' and whose Nome contains nome.
            var consulta = string.Format(@"
                select top 1 *
                    from [CTipoEntradaSaida] a (nolock)
                    where a.[Indicador] = '{0}'
                        and a.[Nome] like '%{1}%'
                ", 0, Escape(nome));
            var data = _manager.SqlQuery(consulta);

            // With no name match, falls back to any row whose Indicador is '0', whatever its name.
            if(!data.HasRows)
            {
                consulta = string.Format(@"
                    select top 1 *
                        from [CTipoEntradaSaida] a (nolock)
                        where a.[Indicador] = '{0}'
                ", 0);
                data = _manager.SqlQuery(consulta);
            }

            var item = new TipoMovimentacao();
            // The TipoMovimentacao instance is used only for its ConvertData. The result is null
            // when neither query returns a row.
            return item.ConvertData(data).FirstOrDefault();
        }

        /// <summary>
        /// Saves the header as an upsert: it fills in a code and defaults, then runs one script
        /// that updates PurchaseInvoice by code and store. When nothing matched, the script inserts
        /// an Object row with a fresh id and a PurchaseInvoice row with the same id. Itens and
        /// NotaFiscal must be non-null, because Itens is enumerated and NotaFiscal.ValorFrete and
        /// Desconto are read without null checks.
        /// </summary>
        public void Save(entities.Entrada item)
        {
            if (string.IsNullOrWhiteSpace(item.Codigo))
            {
                // New entries get Por 1 when there is no Terceiro code and 2 otherwise; Por 1 is
                // later written as IndicaTransferencia.
                item.Por = string.IsNullOrWhiteSpace(item.Terceiro?.Codigo) ? 1 : 2;

                var date = DateTime.Now;
                // Seconds since the start of the current hour, from 0 to 3599, so 25 minutes 30
                // seconds gives 1530.
                var segundos = (int)(date - new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0)).TotalSeconds;

                // Builds the code from these parts: 'F' for Por 2, else 'L'; the year minus 2000
                // as a letter from 'A'; the month with 1 as 'A'; days 1 to 9 as a digit and 10 on
                // as a letter from 'A'; the hour as a letter from 'A'; then the seconds in hex.
                // Example: Por 2, year offset 5, month 3, day 12, hour 14 and 1530 s give
                // "FFCCO5FA".
                item.Codigo = string.Format("{0}{1}{2}{3}{4}{5}", 
                    item.Por == 2 ? 'F' : 'L', 
                    (char)('A' + (DateTime.Today.Year - 2000)),
                    (char)('@' + DateTime.Today.Month),
                    (char)((DateTime.Today.Day >= 10 ? 'A' - 10 : '0') + DateTime.Today.Day),
                    (char)('A' + DateTime.Now.Hour),
                    segundos.ToString("X").ToUpper());
            }

            if (item.TipoMovimentacao == null)
                item.TipoMovimentacao = new entities.TipoMovimentacao();

            // First non-blank purchase-order number among the items, used only to copy
            // TaxOperationID from that PurchaseOrder; with none it becomes an empty literal.
            var pedido = item.Itens.Where(a => !string.IsNullOrWhiteSpace(a.NumeroPedidoCompra)).Select(a => a.NumeroPedidoCompra).FirstOrDefault();            

            // An Emissao left at the DateTime default is replaced by today.
            if (item.Emissao == new DateTime())
                item.Emissao = DateTime.Today;

            // A missing Filial is loaded from the configured store code.
            if (item.Filial == null)
                item.Filial = new Filial().Get(_manager.Config.CodLoja);

            // Placeholders {0} to {17} feed the UPDATE, which matches the invoice code in {16} and
            // the store in {17}. Placeholders {18} to {38} feed the insert branch. The script runs
            // as one batch, so @@rowcount reflects the UPDATE just before it. Total and Subtotal
            // both receive Valor.
            var sql = @"
                    UPDATE A SET 
                        BusinessPartnerOriginID = (select top(1) a.id from businesspartner a (nolock) join object a1 on a1.id = a.id where a1.code = '{0}'),
                        BusinessUnitDestinationID = (select top(1) a.id from businessUnit a (nolock) where a.StoreCode = '{1}'),
                        [Date] = '{2}',
                        SaleInvoiceCode = '{3}',
                        MovementTypeID = (select top(1) a.id from MovementType a join object b on a.id = b.id  and b.code = '{4}'),
                        TotalQtty = '{5}',
                        PriceTableID = (select top(1) a.id from pricetable a join object a1 on a1.id = a.id where a1.code = '{6}'),
                        Total = '{7}',
                        Subtotal = '{8}',
                        TotalDiscount = '0',
                        TotalCharges = 0,
                        InvoiceeDocKey = '{9}',
                        invoiceseriecode = '{10}',
                        InvoiceSerieModelNumber = '{11}',
                        invoicecode = '{12}',
                        NOTES= '{13}',
                        Responsavel = '{14}',
                        TaxOperationID = (select top 1 taxoperationid from purchaseorder a join object b on a.id = b.id where b.code = '{15}')
                        FROM PurchaseInvoice a
	                        INNER JOIN [Object] a1 on a1.id = a.id
	                        INNER JOIN [BusinessUnit] b on b.id = a.BusinessUnitDestinationID
	                        INNER JOIN [Object] b1 on b1.id = b.id
                        WHERE a1.code = '{16}'
                            and b.StoreCode = '{17}'

                    if(@@rowcount = 0)
                    begin
	                    declare @id uniqueidentifier, @code varchar(36)
	                    select @id = newid()

	                    insert into [Object] (id, classid, code, name, description, lastfollowupid, pictureid, 
                            processmodelid, rate, createdbyid, createdon, modifiedbyid, modifiedon)
	                        values (@id, '24E8D07C-5311-48C4-A442-000954A6216A', '{18}', 
                                'Entradas {19}', '', null, 'c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1', 
                                null, null, '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate(), 
                                '0f2c465d-f1da-44f5-a468-8778b8cf5c5a', getdate())

	                    insert into PurchaseInvoice (
	                    	ID,BusinessPartnerOriginID,BusinessUnitDestinationID, [Date],MovementTypeID,TotalQtty,
	                    	PriceTableID,Total,Subtotal,TotalDiscount,TotalCharges,InvoiceSerieModelNumber,
                            InvoiceeDocKey, invoiceseriecode, invoicecode,NOTES, Responsavel, SaleInvoiceCode, 
                            TaxOperationID, FreightAmount, DiscountRate, IndicaTransferencia)
	                        select 
                                @id, 
                                BusinessPartnerOriginID = (select top(1) a.id from businesspartner a join object a1 on a1.id = a.id where a1.code = '{20}'),
                                BusinessUnitDestinationID = (select top(1) a.id from businessUnit a join object a1 on a1.id = a.id where a.StoreCode = '{21}'),
                                [Date] = '{22}',
                                MovementTypeID = (select top(1) a.id from MovementType a join object b on a.id = b.id  and b.code = '{23}'),
                                TotalQtty = '{24}',
                                PriceTableID = (select top(1) a.id from pricetable a join object a1 on a1.id = a.id where a1.code = '{25}'),
                                Total = '{26}',
                                Subtotal = '{27}',
                                TotalDiscount = 0,
                                TotalCharges = 0,
                                InvoiceSerieModelNumber = '{28}',
                                InvoiceeDocKey = '{29}',
                                invoiceseriecode = '{30}',
                                invoicecode = '{31}',
                                NOTES = '{32}',
                                Responsavel = '{33}',
                                SaleInvoiceCode = '{34}',
                                TaxOperationID = (select top 1 taxoperationid from purchaseorder a join object b on a.id = b.id where b.code = '{35}'),
                                FreightAmount = {36},
                                DiscountRate = {37},
                                IndicaTransferencia = '{38}'
                    end
                    ";

            // The argument order must follow the placeholder numbers exactly. The origin partner
            // is the Terceiro code, falling back to the FilialOrigem code. The last argument, Por
            // == 1, is formatted as True or False for IndicaTransferencia. FreightAmount and
            // DiscountRate are placed without quotes.
            var sql2 = string.Format(sql, Escape(item.Terceiro?.Codigo ?? item.FilialOrigem?.Codigo), Escape(item.Filial?.Codigo ?? _manager.Config.CodLoja),
                item.Emissao.ToSqlString(), Escape(item.Saida?.Codigo ?? ""), Escape(item.TipoMovimentacao?.Codigo), item.Quantidade, Escape(item.TabelaPreco?.Codigo),
                item.Valor.ToSqlString(), item.Valor.ToSqlString(), Escape(item.NotaFiscal?.NFE?.Chave), Escape(item.NotaFiscal?.Serie?.Codigo),
                Escape(item.NotaFiscal?.Serie?.Especie?.NumeroModeloFiscal),
                Escape(item.NotaFiscal?.Numero), Escape(item.Notas), Escape(item.Responsavel), Escape(pedido), Escape(item.Codigo),
                _manager.Config.CodLoja,
                Escape(item.Codigo), Escape(item.Codigo), Escape(item.Terceiro?.Codigo ?? item.FilialOrigem?.Codigo), Escape(item.Filial?.Codigo), item.Emissao.ToSqlString(),
                Escape(item.TipoMovimentacao?.Codigo), item.Quantidade, Escape(item.TabelaPreco?.Codigo), item.Valor.ToSqlString(),
                item.Valor.ToSqlString(), Escape(item.NotaFiscal?.Serie?.Especie?.NumeroModeloFiscal), Escape(item.NotaFiscal?.NFE?.Chave), Escape(item.NotaFiscal?.Serie?.Codigo), Escape(item.NotaFiscal?.Numero), Escape(item.Notas), Escape(item.Responsavel), Escape(item.Saida?.Codigo ?? ""),
                Escape(pedido), item.NotaFiscal.ValorFrete, item.NotaFiscal.Desconto, item.Por == 1
            );

            _manager.SqlExecute(sql2);
        }

        /// <summary>
        /// Upserts one item and then its sizes. The insert looks up PurchaseInvoiceID in CEntrada
        /// by the entry code, so the header must already be saved. Net prices are written equal to
        /// unit prices, and every discount is 0.
        /// </summary>
        public void SaveItemEntrada(entities.ItemEntrada item)
        {   
            // {0} to {12} feed the update, which matches entry code, product code and variant
            // code. {13} to {26} feed the insert, which always uses Sequence '0'.
            var sql2 = string.Format(@"
                update s set 
                    ProductID = c.ID,
                    ProductVariantID = b.ID,
                    Qtty = '{0}',
                    UnitPrice1 = '{1}',
                    UnitPrice2 = '{2}',
                    UnitPrice3 = '{3}',
                    UnitPrice4 = '{4}',
                    UnitDiscount1 = '0',
                    UnitDiscount2 = '0',
                    UnitDiscount3 = '0',
                    UnitDiscount4 = '0',
                    NetPrice1 = '{5}',
                    NetPrice2 = '{6}',
                    NetPrice3 = '{7}',
                    NetPrice4 = '{8}',
                    DiscountRate = 0,
                    Amount = {9}
                    from purchaseinvoiceitem s
                        join ProductVariant b on b.ID = s.ProductVariantID
                        join Product c on c.ID = s.ProductID
                        join object c1 on c1.id = c.id 
                        join purchaseinvoice e on e.id = s.purchaseinvoiceID
                        join object e1 on e1.id = e.id
                    where e1.code = '{10}' 
                        and c1.Code = '{11}' 
                        and b.code = '{12}'

                    if(@@rowcount = 0)
                    begin
	                    insert into purchaseinvoiceitem 
		                    (ID,PurchaseInvoiceID,Sequence,ProductID,ProductVariantID,Qtty,
                            UnitPrice1,UnitPrice2,UnitPrice3,UnitPrice4,
                            UnitDiscount1,UnitDiscount2,UnitDiscount3,UnitDiscount4,
                            NetPrice1,NetPrice2,NetPrice3,NetPrice4,
                            DiscountRate, Amount)
	                        select 
                                ID = newid(), 
		                    	PurchaseInvoiceID = (select ID from CEntrada (nolock) where Codigo = '{13}'),
		                    	Sequence = '0',
		                    	ProductID = (select id from CProduto (nolock) where Codigo = '{14}'),
                                ProductVariantID = (select ID from CVariante a (nolock) where [Produto.Codigo] = '{15}' and Codigo = '{16}'),
		                    	Qtty = '{17}',
		                    	UnitPrice1 = '{18}',
                                UnitPrice2 = '{19}',
                                UnitPrice3 = '{20}',
                                UnitPrice4 = '{21}',
                                UnitDiscount1 = 0,
                                UnitDiscount2 = 0,
                                UnitDiscount3 = 0,
                                UnitDiscount4 = 0,
		                    	NetPrice1 = '{22}',
                                NetPrice2 = '{23}',
                                NetPrice3 = '{24}',
                                NetPrice4 = '{25}',
                                DiscountRate = 0,
                                Amount = '{26}'
                    end
                ", item.Quantidade, item.Preco1.ToSqlString(), item.Preco2.ToSqlString(), item.Preco3.ToSqlString(), item.Preco4.ToSqlString(),
                    item.Preco1.ToSqlString(), item.Preco2.ToSqlString(), item.Preco3.ToSqlString(), item.Preco4.ToSqlString(), item.Valor.ToSqlString(),
                    Escape(item.Entrada.Codigo), Escape(item.Produto.Codigo), Escape(item.CorProduto.Codigo),
                     Escape(item.Entrada.Codigo), Escape(item.Produto.Codigo), Escape(item.Produto.Codigo), Escape(item.CorProduto.Codigo), item.Quantidade, item.Preco1.ToSqlString(), item.Preco2.ToSqlString(), item.Preco3.ToSqlString(), item.Preco4.ToSqlString(),
                    item.Preco1.ToSqlString(), item.Preco2.ToSqlString(), item.Preco3.ToSqlString(), item.Preco4.ToSqlString(), item.Valor.ToSqlString()
                );

            _manager.SqlExecute(sql2);

            // Sets every existing size row of this item to 0 before the loop, so sizes missing
            // from item.Tamanhos end at 0 and keep their rows instead of holding old quantities.
            var sql3 = "update   s  set   Qtty = '0'  from    PurchaseInvoiceSKU s  \r\n                                         \r\n                                        join sku a on a.ID = s.SKUID\r\n\r\n                                        join ProductVariant b on b.ID = a.ProductVariantID\r\n\r\n                                        join Product c on c.ID = a.ProductID\r\n\r\n                                        join[Object] c1 on c1.id = c.id\r\n\r\n                                        join GridOfProductItem d on d.ID = a.GridOfProductItemID\r\n\r\n                                        join PurchaseInvoiceItem e on e.ID = s.PurchaseInvoiceItemID\r\n\r\n                                        join PurchaseInvoice f on f.ID = e.PurchaseInvoiceID\r\n\r\n                                        join[Object] f1 on f.ID = f1.ID\r\n                                    where f1.Code =  '" + Escape(item.Entrada.Codigo) + "' and c1.Code = '" + Escape(item.Produto.Codigo) + "' and b.code = '" + Escape(item.CorProduto.Codigo) + "'";

            _manager.SqlExecute(sql3);

            // Each size is updated by GridOfProductItem Code equal to Tamanho.Posicao or, when
            // absent, inserted with PurchaseInvoiceItemID and SKUID looked up by codes; the item
            // row written above has to exist for that lookup.
            foreach(var tamanho in item.Tamanhos)
            {
                var sql = string.Format(@"  

                                update s
                                    set 
                                        SKUID = a.id,
                                        Qtty = '{0}',
	                                    ModifiedOn = GETDATE()
                                    from PurchaseInvoiceSKU s
	                                    join sku a on a.ID = s.SKUID 
	                                    join ProductVariant b on b.ID = a.ProductVariantID
	                                    join Product c on c.ID = a.ProductID
	                                    join [Object] c1 on c1.id = c.id 
	                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
	                                    join PurchaseInvoiceItem e on e.ID = s.PurchaseInvoiceItemID
	                                    join PurchaseInvoice f on f.ID = e.PurchaseInvoiceID
	                                    join [Object] f1 on f.ID = f1.ID
                                    where f1.Code = '{1}' and c1.Code = '{2}' and b.code = '{3}' and d.Code = '{4}'

                                    if(@@rowcount = 0)
                                    begin
	                                    insert into PurchaseInvoiceSKU 
		                                    (ID, PurchaseInvoiceItemID, SKUID, Qtty, CreatedOn, ModifiedOn)
	                                    select 
		                                    newid(), 
		                                    PurchaseInvoiceItemID = (select a.id from PurchaseInvoiceItem a
			                                                                    join PurchaseInvoice b on b.ID = a.PurchaseInvoiceID
			                                                                    join [Object] b1 on b1.ID = b.ID
			                                                                    join ProductVariant c on c.ID = a.ProductVariantID
			                                                                    join Product d on d.ID = a.ProductID
			                                                                    join object d1 on d1.id = d.id
			                                                                    where b1.Code = '{5}' and d1.Code = '{6}' and c.code = '{7}'),
		                                    SKUID = (select top 1 a.id from sku a 
					                                    join ProductVariant b on b.ID = a.ProductVariantID
					                                    join Product c on c.ID = a.ProductID
					                                    join object c1 on c1.id = c.id 
					                                    join GridOfProductItem d on d.ID = a.GridOfProductItemID
					                                    where c1.Code = '{8}' and b.code = '{9}' and d.Code = '{10}'),
		                                    Qtty = '{11}',
		                                    CreatedOn = GETDATE(),
		                                    ModifiedOn = GETDATE()                   
                                    end", tamanho.Quantidade,
                                    Escape(item.Entrada.Codigo), Escape(item.Produto.Codigo), Escape(item.CorProduto.Codigo), tamanho.Tamanho.Posicao,
                                    Escape(item.Entrada.Codigo), Escape(item.Produto.Codigo), Escape(item.CorProduto.Codigo),
                                    Escape(item.Produto.Codigo), Escape(item.CorProduto.Codigo), tamanho.Tamanho.Posicao,
                                    tamanho.Quantidade
                                    );
                
                _manager.SqlExecute(sql);
            }
        }

        /// <summary>
        /// Stores StatusMovimentacao 1, which Query reports as ENTRADA_CANCELADA, and then cancels
        /// the linked Romaneio when there is one.
        /// </summary>
        public void SetCancelada(string codigo)
        {
            var sql = @"
                UPDATE a
                SET 
	                StatusMovimentacao = 1
                FROM PurchaseInvoice a
	                inner join [Object] a1 on a1.id = a.id
                WHERE a1.Code = '" + Escape(codigo) + "'";

            _manager.SqlExecute(sql);

            sql = "SELECT A.StockIOID FROM PurchaseInvoice A INNER JOIN [Object] A1 on A1.ID = A.ID WHERE A1.Code = '" + Escape(codigo) + "'";

            // StockIOID is read as text; IsNullOrEmpty treats both null and empty as no linked
            // Romaneio, so nothing further happens.
            var romaneioId = _manager.SqlQueryUniq(sql);

            if (!string.IsNullOrEmpty(romaneioId))
            {
                var romaneio = new Romaneio();

                // The text id is converted with ToGuid before Romaneio.CancelRomaneio is called.
                romaneio.CancelRomaneio(romaneioId.ToGuid());
            }
        }

        public void SetConferida(string codigo)
        {
            // Stores StatusMovimentacao 3, which Query reports as ENTRADA_CONFERIDA; nothing else
            // is touched.
            var sql = @"
                UPDATE a
                SET 
	                StatusMovimentacao = 3
                FROM PurchaseInvoice a
	                inner join [Object] a1 on a1.id = a.id
                WHERE a1.Code = '" + Escape(codigo) + "'";

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Stores StatusMovimentacao 2, which Query reports as ENTRADA_ENCERRADA, then reloads the
        /// header and its items and passes them to Romaneio.GenerateRomaneio.
        /// </summary>
        public void SetEncerrada(string codigo)
        {
            var sql = @"
                UPDATE a
                SET 
	                StatusMovimentacao = 2
                FROM PurchaseInvoice a
	                inner join [Object] a1 on a1.id = a.id
                WHERE a1.Code = '" + Escape(codigo) + "'";

            _manager.SqlExecute(sql);

            // Get reads through Query, so the entry must belong to the configured store and pass
            // its filter; otherwise item is null and the next line throws.
            var item = Get(codigo);

            item.Itens = GetItens(codigo);

            var romaneio = new Romaneio();
            romaneio.GenerateRomaneio(item);
            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Removes one item from an entry: first each of its size rows, by size name, then the
        /// PurchaseInvoiceItem row itself.
        /// </summary>
        public void DeleteItens(entities.Entrada item, ItemEntrada itemEntrada)
        {
            // Works over a copied list of the item's sizes.
            var tamanhosExcluir = itemEntrada.Tamanhos.ToList();

            foreach(var tamanhos in tamanhosExcluir)
            {
                // Size rows go first, because their DELETE joins through the item row and would
                // match nothing once that row is gone.
                var query3 = GetQueryDeleteItens(item.Codigo, itemEntrada.Produto.Codigo, itemEntrada.CorProduto.Codigo, tamanhos.Tamanho.Nome);

                _manager.SqlExecute(query3);
            }

            var query = @"
                                DELETE A
                                FROM PurchaseInvoiceItem A
	                                INNER JOIN PurchaseInvoice B on A.PurchaseInvoiceID = B.ID
	                                INNER JOIN [Object] B1 on B.ID = B1.ID
	                                INNER JOIN Product C ON A.ProductID = C.ID
	                                INNER JOIN [Object] C1 ON C1.ID = C.ID
	                                INNER JOIN ProductVariant D ON A.ProductVariantID = D.ID
                                WHERE B1.Code = '" + Escape(item.Codigo) + "' AND C1.Code = '" + Escape(itemEntrada.Produto.Codigo) + "' AND D.Code = '" + Escape(itemEntrada.CorProduto.Codigo) + "'";        

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Applies an edited entry item to its purchase order and saves the item. It returns a text
        /// log of sizes whose change differs from the order's QuantidadeEntregar, or an empty
        /// string when none differ.
        /// </summary>
        public string SaveItemEntradaCompras(ItemEntrada item, ItemEntrada entradaOriginal)
        {
            // Loads the order's items by the edited item's NumeroPedidoCompra.
            var itens = new Compra().GetItens(item.NumeroPedidoCompra);

            // QuantidadeEntregar holds the change, not the total: an item raised from 6 to 10
            // pieces gives 4, and one lowered to 4 gives -2.
            var itemCompra = new ItemCompra
            {
                Produto = item.Produto,
                CorProduto = item.CorProduto,
                Compra = new entities.Compra
                {
                    Numero = item.NumeroPedidoCompra
                },
                QuantidadeEntregar = item.Quantidade - entradaOriginal.Quantidade
            };

            //Preenche a grade e o item default da compra.

            var itemOriginal = itens.FirstOrDefault(a => 
                            a.Produto.Codigo == item.Produto.Codigo && 
                            a.CorProduto.Codigo == item.CorProduto.Codigo);
            
            // The order must contain the same product and variant, since itemOriginal is used here
            // without a null check.
            itemCompra.Custo1 = itemOriginal.Custo1;
            itemCompra.Tamanhos = new List<TamanhoCompra>();
            
            var log = new StringBuilder();
            itemCompra.Item = itemOriginal.Item;

            var printHeader = false;
            // Only sizes present in the original entry are visited, so a size added only in the
            // edited item gets no TamanhoCompra.
            foreach (var tamanho in entradaOriginal.Tamanhos)
            {
                // A size removed from the edited item counts as 0 pieces.
                var qtd = item.Tamanhos.Any(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao) ?
                    item.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao).Quantidade : 0;

                itemCompra.Tamanhos.Add(new TamanhoCompra
                {
                    QuantidadeEntregar = qtd - tamanho.Quantidade,
                    Tamanho = tamanho.Tamanho
                });
                
                if (itemOriginal.Tamanhos.Any(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao))
                {
                    var qntOriginal = itemOriginal.Tamanhos.FirstOrDefault(a => a.Tamanho.Posicao == tamanho.Tamanho.Posicao).QuantidadeEntregar;

                    // Example: the order has 5 to deliver for a size whose entry went from 4 to 7,
                    // a change of 3, so 5 - 3 = 2 is logged as the difference; an exact match logs
                    // nothing.
                    if (qntOriginal - (qtd - tamanho.Quantidade) != 0)
                    {
                        // The product and variant header line is written once, before the first
                        // differing size.
                        if (!printHeader)
                        {
                            log.AppendFormat("Produto: {0}\t\t\tCor: {1}", itemCompra.Produto.Codigo, itemCompra.CorProduto.Codigo).AppendLine();
                            printHeader = true;
                        }                        

                        log.AppendFormat("\tTamanho: {0}\t{1}\tpeça(s) de diferença", tamanho.Tamanho.Nome, qntOriginal - (qtd - tamanho.Quantidade)).AppendLine();
                    }
                }
            }

            // Compra.Calculate receives the built ItemCompra before the entry item itself is
            // saved.
            new Compra().Calculate(itemCompra);

            // Saves the edited item and its sizes through the usual upsert.
            SaveItemEntrada(item);

            var result = log.ToString();
            return result;
        }
    }

}
