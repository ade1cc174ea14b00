/*
 * Reads product stock for the configured store, as totals per product and colour and as quantities
 * per size position. One group builds the stock query text (GetQuery and GetQueryByFilial), runs
 * it through the Manager and maps rows with ConvertData. ConvertData then issues a further size
 * query for each row. A second group computes available quantity: the stock position minus
 * concluded order items and concluded sale items. GetDisponivel returns that figure for a single
 * size. Store filters come from _manager.Config.CodLoja. Product and colour filters are quoted
 * with EscapeSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.data;

namespace jalriren.nativedata
{
    public partial class Estoque : jalriren.data.IEstoque
    {
        /// <summary>
        /// Every query runs through this Manager, which also supplies the store code used in the
        /// filters.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// The parameterless constructor creates its own Manager.
        /// </summary>
        public Estoque()
            : this(new Manager())
        {

        }
        public Estoque(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal; null comes
        /// back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private List<entities.EstoqueProduto> ConvertData(jalriren.data.Data.TableControl source)
        {
            // Reads the columns by their bracketed names, so any query mapped here must return
            // Variante.Codigo, Variante.Nome, Quantidade, Produto.Codigo, UltimaEntrada.Emissao
            // and UltimaSaida.Emissao. Each row triggers a GetTamanhos query, so N rows cost N+1
            // queries.
            List<entities.EstoqueProduto> items = source.DataTable.Select()
                                .ToList()
                                .Select(item => new entities.EstoqueProduto
                                {
                                    CorProduto = item["Variante.Codigo"].ToString().TrimEnd(),
							        Cor= item["Variante.Nome"].ToString().TrimEnd(),
							        Quantidade = item["Quantidade"].ToInt32(),
                                    Produto = item["Produto.Codigo"].ToString().TrimEnd(),
							        UltimaEntrada = item["UltimaEntrada.Emissao"].ToDateTimeNullable(),
                                    UltimaSaida = item["UltimaSaida.Emissao"].ToDateTimeNullable(),
                                    EstoqueTamanhos = GetTamanhos(item["Produto.Codigo"].ToString().TrimEnd(), item["Variante.Codigo"].ToString().TrimEnd())
                                })
                                .ToList();

            return items;
        }

        
        /// <summary>
        /// Returns per-size quantities for one product and colour in the configured store. Stock
        /// positions count as positive. Today's uncancelled order items that have no linked sale
        /// count as negative. Statuses 0, 1 and 4 are included. Both sets are then summed per size
        /// position. For example, 8 in stock at one position and 2 on such orders today gives 6.
        /// </summary>
        public List<EstoqueTamanho> GetTamanhos(string produto, string cor_produto)
        {
            // The union puts both sources in one column shape, so the outer group by can net them
            // per position. The date filter keeps only orders created on the server's current
            // date.
            var query = @"
             select sum(Quantidade) as Quantidade , [SKU.Posicao.Codigo],[SKU.Posicao.Nome] from(
                    select [SKU.Posicao.Codigo],[SKU.Posicao.Nome], a.Quantidade
                        from [CPosicaoEstoque] a
                        where a.[Estoque.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                            and a.[SKU.Produto.Codigo] = '" + EscapeSql(produto) + @"'
                            and a.[SKU.Variante.Codigo] = '" + EscapeSql(cor_produto) + @"'
                            	union all
                            select [SKU.Posicao.Codigo],[SKU.Posicao.Nome], -a1.Quantidade
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null /* sem movimentação física de estoque */
		                            and a1.[PedidoVarejo.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
		                            and a1.[SKU.Produto.Codigo] = '" + EscapeSql(produto) + @"'
		                            and a1.[SKU.Variante.Codigo] = '" + EscapeSql(cor_produto) + @"'
		                            and a1.[IndicaCancelado] = 0
                                    and cast(criadoem as date) = cast(getdate() as date)
		                            and (b1.Status = 1 or b1.Status = 0 or b1.Status = 4 ) /* Concluído */
									) as x group by [SKU.Posicao.Codigo],[SKU.Posicao.Nome]
";
            var source = _manager.SqlQuery(query);

            // Each grouped row becomes one size entry: the position code is read as an integer and
            // the summed quantity as the amount.
            List<entities.EstoqueTamanho> items = source.DataTable.Select()
                                .ToList()
                                .Select(item => new entities.EstoqueTamanho
                                {
                                    Tamanho = new entities.Tamanho()
                                    {
                                        Nome = item["SKU.Posicao.Nome"].ToString(),
                                        Posicao = item["SKU.Posicao.Codigo"].ToInt32()
                                    },
                                    Quantidade = item["Quantidade"].ToInt32()
                                })
                                .ToList();

            return items;
        }

        /// <summary>
        /// Builds the base stock query. It unions CEstoque rows with today's order items that have
        /// no linked sale, negated. It filters on the configured store and groups per product and
        /// colour. Quantities are summed and the latest entry and exit dates are kept with max. The
        /// order branch sets those dates to null, so max ignores them.
        /// </summary>
        public string GetQuery()
        {

			// The store filter sits outside the union, so it applies to both the stock rows and
			// the order rows.
			var query = @"
				select [Variante.Codigo],
					[Variante.Nome],
					[Produto.Codigo],
                    sum([Quantidade]) as Quantidade,
                 
                    max( [UltimaEntrada.Emissao]) as [UltimaEntrada.Emissao] ,
                    max([UltimaSaida.Emissao]) as [UltimaSaida.Emissao],
					[Filial.CodigoLoja]
					     from (
				select  [Variante.Codigo],
				 [Variante.Nome],
                    [Quantidade],
                    [Produto.Codigo],
                    [UltimaEntrada.Emissao],
                    [UltimaSaida.Emissao],
					a.[Filial.CodigoLoja] 
	                from [CEstoque] a (nolock)
				    union all
					select 
					 [Variante.Codigo] = [SKU.variante.Codigo],
					  [Variante.Nome] = [SKU.variante.Nome],
					 Quantidade = -a1.Quantidade,
					  [Produto.Codigo] = [sku.Produto.Codigo],
                    [UltimaEntrada.Emissao] = null,
                    [UltimaSaida.Emissao] = null,
					b1.[Filial.CodigoLoja]
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null
                                and cast(criadoem as date) = cast(getdate() as date)
                                and (b1.Status = 1 or b1.Status = 0 or b1.Status = 4)
					
					) x 
				    where [Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                    group by  [Variante.Codigo],[Variante.Nome],
                    [Produto.Codigo],		[Filial.CodigoLoja]";

            return query;
        }

        /// <summary>
        /// Filters by product only; the colour is passed as null.
        /// </summary>
        public string GetQuery(string produto)
        {
            return GetQuery(produto, null);
        }

        /// <summary>
        /// Wraps the base query in an outer select when a product or colour filter is given, and
        /// returns it unchanged otherwise.
        /// </summary>
        public string GetQuery(string produto, string cor)
        {
            var query =  GetQuery();

            // Each condition starts with " and ", so they can be appended in any combination.
            var where = string.Empty;
            if (!string.IsNullOrWhiteSpace(produto))
                where += " and [Produto.Codigo] = '" + EscapeSql(produto) + "' ";

            if (!string.IsNullOrWhiteSpace(cor))
                where += " and [Variante.Codigo] = '" + EscapeSql(cor) + "' ";

            // Substring(5) drops the leading " and ". For example, product "A1" alone gives
            // "[Produto.Codigo] = 'A1' ".
            if(!string.IsNullOrWhiteSpace(where))
                query = "select * from (" + query +") subwhere where " + where.Substring(5);

            return query;
        }

        /// <summary>
        /// Returns stock for all products and colours of the configured store.
        /// </summary>
        public List<EstoqueProduto> GetAll()
        {
            var query = GetQuery();

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }

        /// <summary>
        /// Returns stock for one product across all its colours.
        /// </summary>
        public List<EstoqueProduto> GetAll(string produto)
        {
            var query = GetQuery(produto);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }
        /// <summary>
        /// Returns stock for one product and colour; an empty or whitespace argument drops that
        /// filter.
        /// </summary>
        public List<EstoqueProduto> GetAll(string produto, string cor)
        {
            var query = GetQuery(produto, cor);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }


        //------------ ESTOQUE DIPONIVEL
        private List<EstoqueProduto> ConvertDataDisponivel(jalriren.data.Data.TableControl source)
        {
            // Maps availability rows, which carry Estoque.-prefixed product and colour codes.
            // Dates and colour name are left unset. Each row runs a GetTamanhosDisponivel query
            // for its sizes.
            List<entities.EstoqueProduto> items = source.DataTable.Select()
                                .ToList()
                                .Select(item => new entities.EstoqueProduto
                                {
                                    Produto = item["Estoque.Produto.Codigo"].ToString().TrimEnd(),
                                    CorProduto  = item["Estoque.Variante.Codigo"].ToString().TrimEnd(),
                                    Quantidade = item["Quantidade"].ToInt32(),
                                    EstoqueTamanhos = GetTamanhosDisponivel(item["Estoque.Produto.Codigo"].ToString().TrimEnd(), item["Estoque.Variante.Codigo"].ToString().TrimEnd())
                                })
                                .ToList();

            return items;
        }

        /// <summary>
        /// Returns available quantity per size position for one product and colour. Each position's
        /// stock is reduced by its concluded, uncancelled order items and sale items. Those are
        /// summed per store and SKU, and a missing sum counts as 0. For example, 10 in stock, 3 on
        /// orders and 2 on sales gives 5.
        /// </summary>
        public List<EstoqueTamanho> GetTamanhosDisponivel(string produto, string cor_produto)
        {
            // The left joins keep positions that have no orders or sales, and coalesce turns their
            // missing sums into 0. Unlike GetTamanhos, no date filter applies, and only status 1
            // counts.
            var query = @"
                    select 
                        a.[SKU.Posicao.Nome],
                        a.[SKU.Posicao.Codigo],
                        [Quantidade] = a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
			                    and a.[Estoque.Produto.Codigo] = '" + EscapeSql(produto) + @"'
			                    and a.[Estoque.Variante.Codigo] = '" + EscapeSql(cor_produto) + @"'
                            ";
            var source = _manager.SqlQuery(query);

            // Each row becomes one size entry with its available quantity.
            List<entities.EstoqueTamanho> items = source.DataTable.Select()
                                .ToList()
                                .Select(item => new entities.EstoqueTamanho
                                {
                                    Tamanho = new entities.Tamanho()
                                    {
                                        Nome = item["SKU.Posicao.Nome"].ToString(),
                                        Posicao = item["SKU.Posicao.Codigo"].ToInt32()
                                    },
                                    Quantidade = item["Quantidade"].ToInt32()
                                })
                                .ToList();

            return items;
        }
        /// <summary>
        /// Returns one availability row for each stock position row of the product in the
        /// configured store. Rows are not grouped, so a colour with several size positions appears
        /// once per position.
        /// </summary>
        public List<EstoqueProduto> GetAllDisponivel(string produto)
        {
            // The subtraction is the same as in GetTamanhosDisponivel, without the colour filter.
            var query = @"
                    select 
                        a.[Estoque.Produto.Codigo], 
                        a.[Estoque.Variante.Codigo], 
                        [Quantidade] = a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
			                    and a.[Estoque.Produto.Codigo] = '" + EscapeSql(produto) + @"'
                            ";
            // Each row also fetches its sizes, so the query count grows with the row count.
            var items = ConvertDataDisponivel(_manager.SqlQuery(query));

            return items;
        }
        /// <summary>
        /// Returns only the first availability row for the product and colour, or null when none
        /// exists.
        /// </summary>
        public EstoqueProduto GetAllDisponivel(string produto, string cor)
        {
            var query = @"
                    select 
                        a.[Estoque.Produto.Codigo], 
                        a.[Estoque.Variante.Codigo], 
                        [Quantidade] = a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
			                    and a.[Estoque.Produto.Codigo] = '" + EscapeSql(produto) + @"'
			                    and a.[Estoque.Variante.Codigo] = '" + EscapeSql(cor) + @"'
                            ";
            // Other rows of the same colour are dropped; the per-size list still comes from
            // GetTamanhosDisponivel.
            var item = ConvertDataDisponivel(_manager.SqlQuery(query)).FirstOrDefault();

            return item;
        }        
		/// <summary>
		/// Returns the available quantity for a single product, colour and size position.
		/// </summary>
		public int GetDisponivel(string produto, string cor, int posicao)
        {
            // The subtraction matches the other availability queries. The four format slots take
            // the store code, the escaped product and colour, and the position number written as a
            // quoted literal.
            var query = string.Format(@"
                    select 
                        a.Quantidade - coalesce(b.Quantidade, 0) - coalesce(c.Quantidade, 0)
                        from [CPosicaoEstoque] a (nolock)
                            left join (
			                    select 
				                    b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID], Quantidade = sum(b0.Quantidade)
				                    from [CItemPedidoVarejo] b0 (nolock)
					                    join [CPedidoVarejo] b1 (nolock) on b0.[PedidoVarejo.ID] = b1.ID
				                    where b0.[IndicaCancelado] = 0
					                    and b1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado,3:Faturado,4:Suspenso*/
				                    group by b0.[PedidoVarejo.Filial.CodigoLoja], b0.[SKU.ID]
				                    ) b on a.[Estoque.Filial.CodigoLoja] = b.[PedidoVarejo.Filial.CodigoLoja] and a.[SKU.ID] = b.[SKU.ID]
	                        left join (
			                    select 
				                    c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID], Quantidade = sum(c0.Quantidade)
				                    from [CItemVendaVarejo] c0 (nolock)
					                    join [CVendaVarejo] c1 (nolock) on c0.[VendaVarejo.ID] = c1.ID
				                    where c0.[IndicaCancelado] = 0
					                    and c1.[Status] = 1 /*0:Aberto,1:Concluído,2:Cancelado*/
				                    group by c0.[VendaVarejo.Filial.CodigoLoja], c0.[SKU.ID]
				                    ) c on a.[Estoque.Filial.CodigoLoja] = c.[VendaVarejo.Filial.CodigoLoja] and a.[SKU.ID] = c.[SKU.ID]
		                    where a.[Estoque.Filial.CodigoLoja] = '{0}'
			                    and a.[Estoque.Produto.Codigo] = '{1}'
			                    and a.[Estoque.Variante.Codigo] = '{2}'
			                    and a.[SKU.Posicao.Codigo] = '{3}'
                            ", _manager.Config.CodLoja, EscapeSql(produto), EscapeSql(cor), posicao);

            // SqlQueryUniq reads a single value, which is converted to int.
            var qtde = _manager.SqlQueryUniq(query).ToInt32();

            return qtde;
        }
        /// <summary>
        /// Resolves a barcode to product, colour and size position, then returns the available
        /// quantity for that size.
        /// </summary>
        public int GetDisponivel(string codigoBarra)
        {
            Produto controller = new Produto();
            var codigobarra = controller.GetCodigoBarra(codigoBarra);

            // A barcode that resolves to nothing yields 0, without running the availability query.
            if (codigobarra == null) return 0;

            var qtde = GetDisponivel(codigobarra.Produto.Codigo, codigobarra.CorProduto.Codigo, codigobarra.Tamanho.Posicao);

            return qtde;
        }
        //------------ ESTOQUE EM TRANSITO
        public List<entities.EstoqueProduto> GetTransitoEstoque(string produto)
        {
            // Passes a null store code, so the filter built by GetQueryByFilial uses the result of
            // EscapeSql(null).
            var query = GetQueryTransitoEstoque(produto, null);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }

        /// <summary>
        /// Delegates to GetQueryByFilial with the same arguments.
        /// </summary>
        public string GetQueryTransitoEstoque(string produto, string filial)
        {
            var query = GetQueryByFilial(produto, filial);

            return query;
        }

        /// <summary>
        /// Returns raw CEstoque rows for the given store, optionally narrowed to one product,
        /// mapped by ConvertData.
        /// </summary>
        public List<entities.EstoqueProduto> GetAllByFilial(string produto, string filial)
        {
            var query = GetQueryByFilial(produto, filial);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }

        /// <summary>
        /// Adds an optional product filter on top of the store query, in the same way as
        /// GetQuery(produto, cor).
        /// </summary>
        public string GetQueryByFilial(string produto, string filial)
        {
            var query = GetQueryByFilial(filial);

            var where = string.Empty;
            if (!string.IsNullOrWhiteSpace(produto))
                where += " and [Produto.Codigo] = '" + EscapeSql(produto) + "' ";
            
            // Substring(5) removes the leading " and " of the single condition.
            if (!string.IsNullOrWhiteSpace(where))
                query = "select * from (" + query + ") subwhere where " + where.Substring(5);

            return query;
        }

        /// <summary>
        /// Selects all CEstoque columns for one store. ConvertData relies on those columns carrying
        /// the names it reads. Unlike GetQuery, this query neither groups nor subtracts pending
        /// orders.
        /// </summary>
        public string GetQueryByFilial(string filial)
        {
            var query = @"
				select *
	                from [CEstoque] a (nolock)
				    where a.[Filial.CodigoLoja] = '" + EscapeSql(filial) + "'";

            return query;
        }


        /// <summary>
        /// Returns the same rows as GetAllByFilial, built through GetQueryTransitoEstoque.
        /// </summary>
        public List<entities.EstoqueProduto> GetTransitoEstoqueByFilial(string produto, string filial)
        {
            var query = GetQueryTransitoEstoque(produto, filial);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }
    }
}
