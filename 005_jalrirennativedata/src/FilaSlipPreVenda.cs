/*
 * Pulls suspended pre-sale orders of the configured store that still have unprinted items, for
 * printing as slips. GetTicketsSuspenso runs the header query, then for each order runs the item
 * query and attaches the mapped items. It then flags that order's items as printed through
 * AtualizarSuspenso. Both queries select only items with Impresso = 0, so a call returns an order
 * that the next call skips unless its flag is reset to 0.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    public class FilaSlipPreVenda : IFilaSlipPreVenda
    {
        private Manager _manager;
        /// <summary>
        /// Selects orders with SUSPENSO = '1', their creation date, the customer and the origin
        /// store's FILIAL and CGC_CPF. The customer comes from a left join, so its columns are null
        /// when the order has no registered customer. distinct collapses the one-row-per-item join
        /// to one row per distinct header combination.
        /// </summary>
        public string GetQueryPrevenda()
        {
            var query = $@"select distinct  
		                                lpp.PEDIDO,
		                                lpp.DATA_INCLUSAO, 
		                                cv.CLIENTE_VAREJO, 
		                                cv.CPF_CGC as CPF_CLIENTE, 
		                                f.CGC_CPF, f.FILIAL 
	                                from LOJA_PEDIDO_PRODUTO lpp
		                                inner join LOJA_PEDIDO lp on lp.PEDIDO = lpp.PEDIDO
		                                left join CLIENTES_VAREJO cv on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
		                                inner join FILIAIS f on f.COD_FILIAL = lp.CODIGO_FILIAL_ORIGEM
	                                where  lpp.impresso = 0 and lp.SUSPENSO = '1' and lpp.codigo_filial_origem = '{_manager.Config.CodLoja}'";
            return query;
        }

        /// <summary>
        /// Returns the still-unprinted items of one order, joined to product and product-color
        /// data. select * brings the columns that ConvertDataItensLojaPedidoProduto reads by name,
        /// such as DESC_PRODUTO and DESC_COR_PRODUTO.
        /// </summary>
        public string GetQueryItensPrevenda(string pedido)
        {
            var query = $@"select * from LOJA_PEDIDO_PRODUTO lpp
                                            JOIN FILIAIS f
                                                on lpp.CODIGO_FILIAL_ORIGEM = f.COD_FILIAL
                                            inner join PRODUTOS p
                                                on p.PRODUTO = lpp.PRODUTO
                                            inner join PRODUTO_CORES pc 
												on pc.COR = lpp.COR_PRODUTO and pc.PRODUTO = lpp.PRODUTO
                                        where lpp.Impresso = 0 and lpp.pedido = '{pedido?.Replace("'", "''")}' and lpp.CODIGO_FILIAL_ORIGEM = '{_manager.Config.CodLoja}'";
            return query;
        }

        public FilaSlipPreVenda() : this(new Manager())
        {
        }

        public FilaSlipPreVenda(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Sets Impresso on every item of the order in the configured store, passing values as
        /// parameters. A value of 1 hides the order from both queries, and 0 makes its items
        /// pending again.
        /// </summary>
        public void AtualizarSuspenso(string pedido, int valor)
        {
            _manager.SqlExecute("update LOJA_PEDIDO_PRODUTO set Impresso = @valor where pedido = @pedido and codigo_filial_origem = @codigoFilial",
                new data.Data.PairColumnValue("@valor", valor),
                new data.Data.PairColumnValue("@pedido", pedido),
                new data.Data.PairColumnValue("@codigoFilial", _manager.Config.CodLoja));
        }     

        /// <summary>
        /// Trailing spaces are trimmed from the text columns. Convert.ToDateTime throws on a DBNull
        /// DATA_INCLUSAO, which fails the whole list.
        /// </summary>
        public List<TicketSuspenso> ConvertDataLojaPedidoProduto(System.Data.DataTable dt)
        {
            var ret = dt.Select().ToList().Select(item => new jalriren.entities.TicketSuspenso()
            {
                Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                Pedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
                NomeEmpresa = item["FILIAL"]?.ToString()?.TrimEnd(),
                CNPJEmpresa = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                Cliente = new entities.Cliente()
                {
                    Nome = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                    CPF = item["CPF_CLIENTE"]?.ToString()?.TrimEnd()
                }
            }).ToList();
            return ret;
        }

        /// <summary>
        /// Each item gets a one-element color list holding the color description. Quantidade is
        /// QTDE with its sign flipped, so a stored -2 becomes 2.
        /// </summary>
        public List<ItemTicketSuspenso> ConvertDataItensLojaPedidoProduto(System.Data.DataTable dt)
        {
            var ret = dt.Select().ToList().Select(item => new jalriren.entities.ItemTicketSuspenso()
            {
                Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                Pedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
                Produto = new entities.Produto()
                {
                    Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(),
                    CoresProdutos = (new List<entities.CorProduto>() {
                        new entities.CorProduto()
                        {
                            Nome = item["DESC_COR_PRODUTO"].ToString()
                        }
                    }).ToList()
                },
                Filial = new entities.Filial()
                {
                    Codigo = item["FILIAL"]?.ToString()?.TrimEnd()
                },
                Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                Quantidade = item["QTDE"].ToInt32() * -1,
                Tamanho = item["Tamanho"]?.ToString()?.TrimEnd(),
                Valor = item["PRECO_LIQUIDO"].ToDecimal()
            }).ToList();
            return ret;
        }
        
        private List<TicketSuspenso> GetTicketsSuspenso()
        {
            var sql = GetQueryPrevenda();

            var r = ConvertDataLojaPedidoProduto(_manager.SqlQuery(sql).DataTable);

            // Items are read before the order is flagged. The item query filters on Impresso = 0,
            // so flagging first would return the ticket with no items. ItensTicket must already be
            // a list when the entity is built.
            foreach (var item in r)
            {
                var qry = GetQueryItensPrevenda(item.Pedido);
                var itensticket = ConvertDataItensLojaPedidoProduto(_manager.SqlQuery(qry).DataTable);
                item.ItensTicket.AddRange(itensticket);
                AtualizarSuspenso(item.Pedido, 1);
            }

            return r;
        }

        /// <summary>
        /// Filters by terminal code after the private overload has fetched and flagged every
        /// pending order of the store.
        /// </summary>
        public List<TicketSuspenso> GetTicketsSuspenso(string terminal)
        {
            return (GetTicketsSuspenso().Where(a => a.Terminal.Codigo == terminal).ToList());
        }

    }

}
