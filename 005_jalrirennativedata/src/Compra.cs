/*
 * Reads purchase orders and their items for the store in the manager's configuration, maps result
 * rows into entity objects, and writes delivered quantities back. Query and QueryItem build base
 * SELECTs scoped to Config.CodLoja. The public readers wrap those SELECTs in outer queries with
 * filters, paging or counts, then pass the rows to ConvertData or ConvertDataItem. ConvertDataItem
 * runs one more query for each item row to load its per-size quantities. Calculate changes the
 * same tables in a fixed order: size rows, then the item row, then order totals rebuilt from all
 * of the order's items.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public class Compra : ICompra
    {
        /// <summary>
        /// Every query and update goes through this manager, and its Config.CodLoja limits the base
        /// queries to one store.
        /// </summary>
        readonly Manager _manager;

        /// <summary>
        /// Builds its own Manager, so the store code comes from that manager's configuration.
        /// </summary>
        public Compra()
            : this(new Manager())
        {
        }

        /// <summary>
        /// Lets the caller supply the Manager whose configuration and query methods every member
        /// then uses.
        /// </summary>
        public Compra(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien. A null stays null, and string.Format writes it as an empty
        /// string.
        /// </summary>
        static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps each row of an order-header result, such as one shaped by Query, to a Compra.
        /// DataRow lookup by column name is case-insensitive, so the uppercase keys match the
        /// lowercase aliases in the SQL.
        /// </summary>
        List<jalriren.entities.Compra> ConvertData(TableControl source)
        {
            // The supplier fields are read from the row, but Query selects them as empty strings,
            // so they are empty for header results.
            var lista = source.DataTable
                .Select().ToList()
                .Select(item => new jalriren.entities.Compra
                {
                    Numero = item["PEDIDO"]?.ToString()?.TrimEnd(),
                    Terceiro = new jalriren.entities.Terceiro
                    {
                        Nome = item["FORNECEDOR"]?.ToString()?.Trim(),
                        CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                        Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd()
                    },
                    Filial = new entities.Filial
                    {
                        Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                        Codigo = item["CODIGO_FILIAL_ENTREGA"]?.ToString()?.TrimEnd(),
                    },
                    Emissao = item["EMISSAO"].ToDateTime(),
                    Quantidade = item["QTDE_ORIGINAL"].ToInt32(0),
                    QuantidadeEntregar = item["QTDE_ENTREGAR"].ToInt32(0),
                    QuantidadeEntregue = item["QTDE_ENTREGUE"].ToInt32(0),
                    Valor = item["VALOR_ORIGINAL"].ToDecimal(0),
                    ValorEntregar = item["VALOR_ENTREGAR"].ToDecimal(0),
                    ValorEntregue = item["VALOR_ENTREGUE"].ToDecimal(0)
                }).ToList();

            return lista;
        }

        /// <summary>
        /// Maps item rows from QueryItem to ItemCompra objects and fills each item's Tamanhos with
        /// a separate query. A result of N rows therefore costs N extra round trips.
        /// </summary>
        List<ItemCompra> ConvertDataItem(TableControl source)
        {
            List<ItemCompra> itens = new List<ItemCompra>();

            var lista = source.DataTable
                .Select().ToList();

            foreach (var item in lista)
            {
                // The nested Compra carries only the order's header fields. The quantities and
                // values set below are this item's own.
                var inst = new ItemCompra
                    {
                        Compra = new jalriren.entities.Compra
                        {
                            Numero = item["PEDIDO"]?.ToString()?.TrimEnd(),
                            Terceiro = new jalriren.entities.Terceiro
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
                        Item = item["ITEM_PEDIDO"].ToInt32(0),
                        Produto = new entities.Produto
                        {
                            Codigo = item["PRODUTO"]?.ToString()?.TrimEnd()
                        },
                        CorProduto = new CorProduto
                        {
                            Codigo = item["COR_PRODUTO"].ToString().TrimEnd()
                        },
                        Entrega = item["ENTREGA"].ToDateTimeNullable(),
                        Custo1 = item["CUSTO1"].ToDecimal(0),
                        Custo2 = item["CUSTO2"].ToDecimal(0),
                        Custo3 = item["CUSTO3"].ToDecimal(0),
                        Custo4 = item["CUSTO4"].ToDecimal(0),
                        Quantidade = item["QTDE_ORIGINAL"].ToInt32(0),
                        QuantidadeEntregar = item["QTDE_ENTREGAR"].ToInt32(0),
                        QuantidadeEntregue = item["QTDE_ENTREGUE"].ToInt32(0),
                        Valor = item["VALOR_ORIGINAL"].ToDecimal(0),
                        ValorEntregar = item["VALOR_ENTREGAR"].ToDecimal(0),
                        ValorEntregue = item["VALOR_ENTREGUE"].ToDecimal(0),
                        Tamanhos = new List<TamanhoCompra>()
                    };

                // Returns one row per SKU of this order item, joined to its grid position, for the
                // store, order code, product code and colour code. QTDE_ENTREGAR is qtty minus
                // deliveredqtty, so qtty 10 with 4 delivered gives 6. Each -- marker is followed
                // by a line break inside the verbatim string, which ends the SQL comment before
                // the next condition starts.
                var sql = @"select h.Name as nome, h.Code as posicao, d.qtty as QTDE_ORIGINAL, 
                                        d.qtty -  d.deliveredqtty    QTDE_ENTREGAR, 
                                        d.deliveredqtty QTDE_ENTREGUE
                                        from PurchaseOrder a
                                        join object a1 on a1.id = a.id
                                        join businessunit b on b.id = a.businessUnitDestinationID
                                        left  join object b1 on b1.id = b.id
                                        join PurchaseOrderitem c on c.PurchaseOrderid = a.id
                                        join PurchaseOrdersku d on c.id = d.PurchaseOrderitemid
                                        join sku e on e.id = d.skuid
                                        join productvariant f on f.id = e.productvariantid
                                        join product g on g.id = e.productid
                                        join object g1 on g1.id = g.id
                                        join gridofproductitem h on h.id = e.gridofproductitemid
                                    where b1.code = '" + this._manager.Config.CodLoja + @"'-- filial
                                   and a1.Code = '" + Escape(inst.Compra.Numero) + @"'-- codigo
                            and g1.code = '" + Escape(inst.Produto.Codigo) + @"'-- produto
                        and f.Code = '" + Escape(inst.CorProduto.Codigo) + @"'-- cor"
                ;

                var itensTamanho = _manager.SqlQuery(sql);

                // Adds one TamanhoCompra per SKU row. An item with no matching SKU rows keeps an
                // empty Tamanhos list.
                foreach (var t in itensTamanho.DataTable
                    .Select().ToList())
                {
                    // Posicao is read from the grid item's Code. Calculate later matches g.code
                    // against this number, so the code must hold an integer value.
                    inst.Tamanhos.Add(new entities.TamanhoCompra
                    {
                        Tamanho = new Tamanho
                        {
                            Nome = t["Nome"].ToString(),
                            Posicao = t["Posicao"].ToInt32(0)
                        },
                        Quantidade = t["QTDE_ORIGINAL"].ToInt32(0),
                        QuantidadeEntregar = t["QTDE_ENTREGAR"].ToInt32(0),
                        QuantidadeEntregue = t["QTDE_ENTREGUE"].ToInt32(0)
                    });
                }


                // The item is added only after its sizes are loaded, so callers always receive a
                // complete Tamanhos list.
                itens.Add(inst);
            }

            return itens;
        }

        /// <summary>
        /// Header query with one row per purchase order whose destination business unit has the
        /// configured store code. Fornecedor, cod_clifor and cgc_cpf are empty literals. The
        /// derived table lets outer queries filter and sort by the aliases.
        /// </summary>
        public string Query
        {
            get
            {
                return string.Format(@"
				select * from (
					select 
						b.Code as pedido,
						d.Code as codigo_filial_entrega,
						d.Name as filial, 
						'' as fornecedor, 
						'' as cod_clifor, 
						'' as cgc_cpf,
						a.Date as emissao, 
						a.TotalQtty as qtde_original, 
						a.TotalQtty - a.DeliveredQuantity as qtde_entregar, 
						a.DeliveredQuantity as qtde_entregue, 
						a.Total as valor_original
						from PurchaseOrder a
						join [object] b on a.id = b.id
						join [BusinessUnit] c on c.id = a.BusinessUnitDestinationID
						join [object] d on d.id = c.id
					where d.code = '{0}') compras", this._manager.Config.CodLoja
                    );
            }
        }


        /// <summary>
        /// Item query with one row per purchase order item for the store. The supplier comes from
        /// the order's origin business partner. Custo1 to custo4 all hold unitcost, valor_entregar
        /// is the full Amount, valor_entregue is 0, and Tamanhos is an empty placeholder column.
        /// </summary>
        public string QueryItem
        {
            get
            {
                return string.Format(@"
					select * from (
					
					select distinct 
						a.ID as PurchaseOrderItemID,
						b1.Code as pedido, 
						a.Sequence as item_pedido, 
						a2.Code as codigo_filial_entrega, 
						a2.Name as filial, 
						b.Date as emissao, 
						[go].code as cod_clifor, 
						[go].name as fornecedor, 
						'' as cgc_cpf,
						a3.code as produto, 
						f.Code as cor_produto, 
						a.Qtty as qtde_original, 
						a.qtty - a.DeliveredQtty as qtde_entregar, 
						a.DeliveredQtty as qtde_entregue, 
						a.unitcost as custo1, 
						a.unitcost as custo2, 
						a.unitcost as custo3, 
						a.unitcost as custo4, 
						a.Amount as valor_original, 
						a.Amount as valor_entregar, 
						0 as valor_entregue,
						a.DeliveryDate as entrega,
						Tamanhos = ''
						from PurchaseOrderItem a
						join PurchaseOrder b on b.ID = a.PurchaseOrderID
                        join Object b1 on b1.id = b.id
						join BusinessUnit c on c.Id = b.BusinessUnitDestinationID
						join Object a2 on a2.id = c.id
						join Product e on E.ID = a.productid
						join Object a3 on a3.id = e.id
						join ProductVariant f on f.id = a.ProductVariantID
                        join businesspartner g on g.ID = b.BusinessPartnerOriginID
						join object [go] on [go].id = g.id
	                    where a2.Code = '{0}') as compras ", this._manager.Config.CodLoja
                       );
            }
        }

        /// <summary>
        /// Exact match on the order code. The result is null when no row matches.
        /// </summary>
        public entities.Compra Get(string pedido)
        {
            var sql = string.Format(@"select * from ({0}) as sw where PEDIDO = '{1}'", Query, Escape(pedido));

            return ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();
        }

        /// <summary>
        /// All orders for the store, newest emission date first.
        /// </summary>
        public List<entities.Compra> GetAll()
        {
            var sql = string.Format("select * from ({0}) as sub order by EMISSAO desc", Query);

            return ConvertData(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Same filters as Count, so a count and this list describe the same set of orders.
        /// </summary>
        public List<entities.Compra> GetAll(string chaves, string numero, string filial, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var sql = GetQuery(chaves, numero, filial, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            var compras = ConvertData(_manager.SqlQuery(sql));

            return compras;
        }

        /// <summary>
        /// The filtered SQL is handed to SqlQuery together with the sort, skip and take values.
        /// ToDefault is given "emissao desc" for the case where no sort expression is supplied.
        /// </summary>
        public List<entities.Compra> GetAll(string chaves, string numero, string filial, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var sql = GetQuery(chaves, numero, filial, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            var compras = ConvertData(_manager.SqlQuery(sql, sortExpression.ToDefault("emissao desc"), skip, take));

            return compras;
        }

        /// <summary>
        /// Wraps the filtered query in count(0), so the total agrees with the filtered GetAll
        /// overloads given the same arguments.
        /// </summary>
        public int Count(string chaves, string numero, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var sql = string.Format("select count(0) from ({0}) as sc",
                GetQuery(chaves, numero, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte)
            );
            return _manager.SqlQueryUniq(sql).ToInt32(0);
        }

        /// <summary>
        /// Items of one order, matched on the exact order code, each loaded with its sizes.
        /// </summary>
        public List<ItemCompra> GetItens(string numero)
        {
            var sql = string.Format(@"select * from ({0}) as sw where PEDIDO = '{1}'", QueryItem, Escape(numero));

            return ConvertDataItem(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Items that still have quantity to deliver, optionally limited to one supplier code and
        /// an order-number prefix.
        /// </summary>
        public List<ItemCompra> GetAllPendente(string codigoTerceiro, string numero)
        {
            var sql = QueryItem;

            // The base condition is always present, so every optional clause can begin with "
            // and".
            string w = " QTDE_ENTREGAR > 0";

            if(!String.IsNullOrWhiteSpace(codigoTerceiro))
                w += string.Format(" and COD_CLIFOR = '{0}'", Escape(codigoTerceiro));

            if(!String.IsNullOrWhiteSpace(numero))
                w += string.Format(" and PEDIDO like '{0}%'", Escape(numero));

            sql = string.Format(@"select * from ({0}) as sw where {1}", sql, w);

            return ConvertDataItem(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Suppliers that have at least one item still to deliver, each listed once by code, name
        /// and document.
        /// </summary>
        public List<entities.Terceiro> GetAllFornecedorPendente()
        {
            var sql = string.Format(@"select distinct COD_CLIFOR, FORNECEDOR, CGC_CPF from ({0}) as sd where  QTDE_ENTREGAR > 0", QueryItem);

            TableControl source = _manager.SqlQuery(sql);

            var lista = source.DataTable
                .Select().ToList();

            var data = lista
                .Select(item => new entities.Terceiro
                {
                    Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd(),
                    Nome = item["FORNECEDOR"]?.ToString()?.TrimEnd(),
                    CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd()
                }).ToList();

            return data;
        }

        /// <summary>
        /// Builds the header query with optional filters. Each filter is appended as " and ...",
        /// and when at least one is present the whole query is wrapped with a WHERE clause. With no
        /// filters, Query is returned unchanged.
        /// </summary>
        public string GetQuery(string chaves, string numero, string filial, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var sql = this.Query;
            var filter = string.Empty;

            // The free-text key is matched against the order code, supplier, supplier code, branch
            // name and branch code joined together. Coalesce turns nulls into empty strings so
            // that one null column does not make the whole concatenation null.
            if (!string.IsNullOrWhiteSpace(chaves))
                filter += string.Format(" and pedido + coalesce(fornecedor, '') + coalesce(cod_clifor, '') + coalesce(filial, '') + coalesce(codigo_filial_entrega, '') like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(numero))
                filter += string.Format(" and pedido like '{0}%'", Escape(numero));

            if (!string.IsNullOrWhiteSpace(filial))
                filter += string.Format(" and coalesce(filial, '') + coalesce(codigo_filial_entrega, '') like '{0}'", filial.ToSqlSearchKey());

            // Unlike the key and branch filters, the supplier pattern gets a trailing % and works
            // as a prefix match.
            if (!string.IsNullOrWhiteSpace(terceiro))
                filter += string.Format(" and coalesce(fornecedor, '') + coalesce(cod_clifor, '') like '{0}%'", terceiro.ToSqlSearchKey());

            // Both date bounds are inclusive and are written as quoted literals by ToSqlString.
            if (emissaoDe.HasValue)
                filter += string.Format(" and emissao >= '{0}'", emissaoDe.Value.ToSqlString());

            if (emissaoAte.HasValue)
                filter += string.Format(" and emissao <= '{0}'", emissaoAte.Value.ToSqlString());

            if (valorTotalDe.HasValue)
                filter += string.Format(" and valor_total >= '{0}'", valorTotalDe);

            if (valorTotalAte.HasValue)
                filter += string.Format(" and valor_total <= '{0}'", valorTotalAte);

            // Substring(5) removes the leading " and " of the first clause. For example, " and
            // pedido like '7%'" becomes "pedido like '7%'".
            if (!string.IsNullOrWhiteSpace(filter))
                sql = string.Format("select * from ({0}) as sw where {1}", sql, filter.Substring(5));

            return sql;
        }

        /// <summary>
        /// Posts a delivery for one item by moving QuantidadeEntregar from the delivering counters
        /// to the delivered counters. The order of steps matters: SKU rows for each size first,
        /// then the item row, then order totals summed from the already updated item rows.
        /// </summary>
        public void Calculate(ItemCompra item)
        {
            foreach (var tamanho in item.Tamanhos)
            {
                // Updates the SKU row of this order, product, colour and grid position, adding the
                // size's QuantidadeEntregar to DeliveredQtty and subtracting it from
                // DeliveringQtty. The quantities are inserted as quoted literals.
                string fsql = string.Format(@"Update a set 
                        DeliveredQtty = a.DeliveredQtty + '{0}',
                        DeliveringQtty = a.DeliveringQtty - '{1}'
                        from
                        purchaseordersku a join
                        purchaseorderitem b on a.purchaseorderitemid = b.id
                        join PurchaseOrder c on c.id = b.PurchaseOrderID
                        join Object c1 on c1.ID = c.id
                        join Product d on d.ID = b.ProductID
                        join Object d1 on d1.ID = d.id
                        join ProductVariant e on e.ID = b.ProductVariantID
                        join sku f on f.id = a.skuid
                        join gridofproductitem g on f.gridofproductitemID = g.id
                        where c1.code = '{2}' and d1.code = '{3}'
                            and e.code = '{4}'  and g.code = '{5}'"
                    , tamanho.QuantidadeEntregar
                    , tamanho.QuantidadeEntregar
                    , Escape(item.Compra.Numero)
                    , Escape(item.Produto.Codigo)
                    , Escape(item.CorProduto.Codigo)
                    , tamanho.Tamanho.Posicao
                    );

                _manager.SqlExecute(fsql);
            }

            // One batch with three statements. It updates the item row, sums delivered and
            // delivering quantities and amounts (unitcost times quantity, with a null cost counted
            // as 0) over every item of the order, then writes those sums to the order header.
            // Placeholders {3}, {6} and {7} all receive the same order number.
            string sql = string.Format(@"Update a set 
                        DeliveredQtty = a.DeliveredQtty + '{0}',
                        DeliveredAmount = a.DeliveredAmount + {1},
                        deliveringqtty = a.deliveringqtty  - '{2}'
                        from purchaseorderitem a 
                        join PurchaseOrder b on b.id = a.PurchaseOrderID
                        join Object b1 on b1.ID = b.id
                        join Product d on d.ID = a.ProductID
                        join Object d1 on d1.ID = d.id
                        join ProductVariant e on e.ID = a.ProductVariantID
                        where b1.code = '{3}' and d1.code = '{4}' 
                            and e.code = '{5}' 

                        declare @DeliveredQtty float, @DeliveredAmount money,
                        @DeliveringQtty float, @DeliveringAmount money
                            select @DeliveredQtty = sum(a.DeliveredQtty), @DeliveredAmount = sum(isnull(a.unitcost,0) * a.DeliveredQtty) , 
                             @DeliveringQtty = sum(a.DeliveringQtty), @DeliveringAmount = sum(isnull(a.unitcost,0) * a.DeliveringQtty) 
                            from  PurchaseOrderItem a
						       join PurchaseOrder b on b.id = a.PurchaseOrderID
								join Object b1 on b1.ID = b.id
								where b1.code = '{6}'
                        update b set 
									DeliveredQtty = @DeliveredQtty,
									DeliveredAmount = @DeliveredAmount,
									deliveringqtty = @DeliveringQtty,
									deliveringamount = @DeliveringAmount
                        from  PurchaseOrder b 
								join Object b1 on b1.ID = b.id
								where b1.code = '{7}'
                        ",
                item.QuantidadeEntregar,
                (item.Custo1 * (decimal)item.QuantidadeEntregar).ToString().Replace(",", "."),
                item.QuantidadeEntregar,
                Escape(item.Compra.Numero),
                Escape(item.Produto.Codigo),
                Escape(item.CorProduto.Codigo),
                Escape(item.Compra.Numero),
                Escape(item.Compra.Numero));

            // The three statements are sent together in one SqlExecute call.
            _manager.SqlExecute(sql);
        }
    }
}
