/*
 * Reads sales documents that have negative-quantity item lines and maps them to TicketTroca
 * objects with their lines. The source is retail tickets with IsChanged = 1 or retail orders,
 * chosen by Config.SlipTrocaPrevenda. GetTicketsTroca first runs a header query filtered by the
 * store code in Config.CodLoja and maps each row. It then runs one item query per header and
 * appends the mapped lines to that header's ItensTicket. Queries are built with string.Format from
 * values passed through EscaparSql, and the Convert* mappers read columns back by alias, so
 * aliases and mapper keys must stay in step.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
 

namespace jalriren.nativedata
{
    public class FilaTicketsTroca : IFilaTicketsTroca
    {
        /// <summary>
        /// Supplies both the configuration (store code, terminal, mode flag) and SqlQuery, whose
        /// DataTable result every query in this class is read from.
        /// </summary>
        Manager _manager;
        /// <summary>
        /// Creates its own Manager; the other constructor takes one supplied by the caller.
        /// </summary>
        public FilaTicketsTroca() : this(new Manager())
        {
        }
        public FilaTicketsTroca(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside the quoted SQL literal it is
        /// formatted into, e.g. ab'c becomes ab''c. A null comes back as null, and string.Format
        /// then writes it as an empty string.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
 
        private string GetQuery()
        {
            var query = @"select * from RetailTicketItem where IsChanged = 1";
            return query;
        }
        private string GetQueryPrevenda()
        {
            // Order-mode header query: one row per retail order of this store that has at least
            // one negative-quantity item. Every selected column is header-level, so DISTINCT
            // collapses the rows the item join repeats; an order with three negative lines yields
            // one row. Inner joins to customer, contact and businesspartner drop orders lacking
            // any of those rows.
            var query = string.Format(@"select distinct  
                                        b1.code as pedido,
                                        b.startedon as data_inclusao, 
                                        c1.name as cliente_varejo, 
                                        c2.federalidentity as cpf_cliente, 
                                        d2.federalidentity as cgc_cpf, 
                                        d1.name as filial 
                                    from retailorderitem a
                                    join retailorder b on b.id = a.retailorderid
                                    join object b1 on b1.id = b.id
                                    join customer c on c.id = b.customerid
                                    join object c1 on c1.id = c.id
                                    join contact c2 on c2.id = c.id
                                    join businessunit d on d.id = b.businessunitid
                                    join object d1 on d1.id = d.id
                                    join businesspartner d2 on d2.id = d.id
                                    where a.qtty < 0 and d1.code = '{0}'", EscaparSql(_manager.Config.CodLoja));
            return query;
        }
        private string GetQueryItensPrevenda(string pedido)
        {
            // Lines of one order code within the store, restricted to negative quantities, so
            // positive lines of the same order are not returned. The aliases are the keys read by
            // ConvertDataItensLojaPedidoProduto.
            var query = string.Format(@"select 
                                            b.startedon as data_inclusao, 
                                            b1.code as pedido,
                                            d1.name as filial,
	                                        g1.code as produto, 
	                                        g1.name as desc_produto, 
	                                        f.code as cor_produto, 
	                                        f.name as desc_cor_produto, 
	                                        a.qtty as qtde, 
	                                        h.code as tamanho, 
	                                        a.unitprice as preco_liquido
                                        from retailorderitem a
                                        join retailorder b on b.id = a.retailorderid
                                        join object b1 on b1.id = b.id
                                        join businessunit d on d.id = b.businessunitid
                                        join object d1 on d1.id = d.id
                                        join sku e on e.id = a.skuid
                                        join productvariant f on f.id = e.productvariantid
                                        join product g on g.id = f.productid
                                        join object g1 on g1.id = g.id
                                        join gridofproductitem h on h.id = e.gridofproductitemid
                                        where a.qtty < 0 and b1.code = '{0}' and d1.code = '{1}'", EscaparSql(pedido), EscaparSql(_manager.Config.CodLoja));
            return query;
        }
        private string GetQueryTicket(string terminais)
        {
            // Ticket-mode header query: like the order query but over retail tickets, and it keeps
            // only items flagged IsChanged = 1. The two constant empty columns exist so
            // ConvertDataTicketTroca can read its printer fields from every row.
            var query = string.Format(@"select distinct  
                                        b1.code as ticket,
                                        b.startedon as data_venda, 
                                        c1.name as cliente_varejo, 
                                        c2.federalidentity as cpf_cliente, 
                                        d2.federalidentity as cgc_cpf, 
                                        d1.name as filial,
                                        '' as Impressora,
                                        '' as Codigo_Impressora
                                    from retailticketitem a
                                    join retailticket b on b.id = a.retailticketid
                                    join object b1 on b1.id = b.id
                                    join customer c on c.id = b.customerid
                                    join object c1 on c1.id = c.id
                                    join contact c2 on c2.id = c.id
                                    join businessunit d on d.id = b.businessunitid
                                    join object d1 on d1.id = d.id
                                    join businesspartner d2 on d2.id = d.id
                                    where a.IsChanged = 1 and a.qtty < 0 and d1.code = '{0}'", EscaparSql(_manager.Config.CodLoja));

            return query;
        }
        private string GetQueryTicketItens(string pedido, DateTime data)
        {
            // Lines of one ticket code in the store with negative quantity. There is no IsChanged
            // filter here, so every negative line of that ticket is returned, flagged or not.
            var query = string.Format(@"
						select 
							b.startedon as data_venda, 
							b1.code as ticket,
							d1.name as filial,
							g1.code as produto, 
							g1.name as desc_produto, 
							f.code as cor_produto, 
							f.name as desc_cor_produto, 
							a.qtty as qtde, 
							h.code as tamanho, 
							a.unitprice as preco_liquido,
							d1.Code as codigo_filial
						from retailticketitem a
						join retailticket b on b.id = a.retailticketid
						join object b1 on b1.id = b.id
						join businessunit d on d.id = b.businessunitid
						join object d1 on d1.id = d.id
						join sku e on e.id = a.skuid
						join productvariant f on f.id = e.productvariantid
						join product g on g.id = f.productid
						join object g1 on g1.id = g.id
						join gridofproductitem h on h.id = e.gridofproductitemid
						where a.qtty < 0 and b1.Code = '{0}' and d1.code = '{1}'", EscaparSql(pedido), EscaparSql(_manager.Config.CodLoja));


            return query;
        }
        private List<TicketTroca> ConvertDataTicketTroca(DataTable dt)
        {
            // Maps each header row to a TicketTroca. DataTable column lookup falls back to a
            // case-insensitive match, so "DATA_VENDA" finds the data_venda alias.
            // DBNull.ToString() gives "", and TrimEnd strips trailing blanks, e.g. "Loja 1   "
            // becomes "Loja 1".
            var retorno = (from item in dt.Select().ToList()


                           select new TicketTroca
                           {
                               // The ticket code goes to Ticket, which GetTicketsTroca later uses
                               // to fetch this ticket's lines.
                               Datapedido = Convert.ToDateTime(item["DATA_VENDA"]),
                               Ticket = item["TICKET"].ToString().TrimEnd(),
                               NomeEmpresa = item["FILIAL"].ToString().TrimEnd(),
                               CNPJEmpresa = item["CGC_CPF"].ToString().TrimEnd(),
                               Cliente = new entities.Cliente
                               {
                                   Nome = item["CLIENTE_VAREJO"].ToString().TrimEnd(),
                                   CPF = item["CPF_CLIENTE"].ToString().TrimEnd()
                               },
                               Terminal = new entities.Terminal
                               {
                                   Impressora = item["Impressora"]?.ToString(),
                                   CodigoImpressora = item["Codigo_Impressora"].ToString()
                               }
                           }).ToList();
            return retorno;
        }
        private List<ItemTicketTroca> ConvertDataItensTicketTroca(DataTable dt)
        {
            // Maps each ticket line row to an ItemTicketTroca; the ticket code is stored in
            // Pedido.
            var retorno = (from item in dt.Select().ToList()
                           select new ItemTicketTroca
                           {
                               Datapedido = Convert.ToDateTime(item["DATA_VENDA"]),
                               Pedido = item["TICKET"].ToString().TrimEnd(),
                               Cor = item["COR_PRODUTO"].ToString().TrimEnd(),
                               Quantidade = item["QTDE"].ToInt32(0),
                               Produto = new entities.Produto { 
                                    Codigo = item["PRODUTO"].ToString().TrimEnd(),
                                    Nome = item["DESC_PRODUTO"].ToString().TrimEnd(),
                                    CoresProdutos = new List<CorProduto>() {
                                        new CorProduto()
                                        {
                                           Nome  = item["DESC_COR_PRODUTO"].ToString()
                                        }
                                    }.ToList()
                               },
                                Filial = new entities.Filial
                                {
                                    Codigo = item["FILIAL"].ToString().TrimEnd()
                                },
                               Tamanho = item["TAMANHO"].ToString().TrimEnd(),
                               Valor = item["PRECO_LIQUIDO"].ToDecimal(Decimal.Zero)
                           }).ToList();
            return retorno;
        }

        private List<TicketTroca> ConvertDataLojaPedidoProduto(DataTable dt)
        {
            // Order-mode header mapping. The order code goes to Pedido, and Ticket and Terminal
            // are not assigned here. GetTicketsTroca uses Pedido for the item query in this mode.
            var retorno = (from item in dt.Select().ToList()


                           select new TicketTroca
                           {
                               Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                               Pedido = item["PEDIDO"].ToString().TrimEnd(),
                               NomeEmpresa = item["FILIAL"].ToString().TrimEnd(),
                               CNPJEmpresa = item["CGC_CPF"].ToString().TrimEnd(),
                               Cliente = new entities.Cliente
                               {
                                   Nome = item["CLIENTE_VAREJO"].ToString().TrimEnd(),
                                   CPF = item["CPF_CLIENTE"].ToString().TrimEnd()
                               },
                           }).ToList();
            return retorno;
        }
        private List<ItemTicketTroca> ConvertDataItensLojaPedidoProduto(DataTable dt)
        {
            var retorno = (from item in dt.Select().ToList()
                           select new ItemTicketTroca
                           {
                               Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                               Pedido = item["PEDIDO"].ToString().TrimEnd(),
                               Cor = item["COR_PRODUTO"].ToString().TrimEnd(),
                               Quantidade = item["QTDE"].ToInt32(0) * -1,
                               Produto = new entities.Produto
                               {
                                   Codigo = item["PRODUTO"].ToString().TrimEnd(),
                                   Nome = item["DESC_PRODUTO"].ToString().TrimEnd(),
                                   CoresProdutos = new List<CorProduto>() {
                                        new CorProduto()
                                        {
                                           Nome  = item["DESC_COR_PRODUTO"].ToString()
                                        }
                                    }.ToList()
                               },
                                Filial = new entities.Filial
                                {
                                    Codigo = item["FILIAL"].ToString().TrimEnd()
                                },
                               Tamanho = item["Tamanho"].ToString().TrimEnd(),
                               Valor = item["PRECO_LIQUIDO"].ToDecimal(Decimal.Zero)
                           }).ToList();
            return retorno;
        }
        public List<TicketTroca> GetTicketsTroca()
        {
            var query = string.Empty;
            var queryItens = string.Empty;
            var retorno = new List<TicketTroca>();
            // The flag picks the data source: false reads retail tickets, true reads retail
            // orders. Each branch pairs a header query and mapper with the matching item query and
            // mapper.
            if (!_manager.Config.SlipTrocaPrevenda)
            {
                query = GetQueryTicket(_manager.Config.Terminal);

                retorno = ConvertDataTicketTroca(_manager.SqlQuery(query).DataTable);
                // Runs one extra query per header (N headers mean N + 1 round trips). The item
                // query is keyed by the same code the header mapper filled in, Ticket in this
                // branch.
                foreach (var item in retorno)
                {
                    queryItens = GetQueryTicketItens(item.Ticket, item.Datapedido);
                    var itensTicket = ConvertDataItensTicketTroca(_manager.SqlQuery(queryItens).DataTable);
                    item.ItensTicket.AddRange(itensTicket);
                    AtualizarTroca(item.Ticket, 1);
                }
            }
            else
            {
                query = GetQueryPrevenda();

                // In this branch the header's code is in Pedido, so the item lookup below keys on
                // Pedido rather than Ticket.
                retorno = ConvertDataLojaPedidoProduto(_manager.SqlQuery(query).DataTable);
                foreach (var item in retorno)
                {
                    queryItens = GetQueryItensPrevenda(item.Pedido);
                    var itensTicket = ConvertDataItensLojaPedidoProduto(_manager.SqlQuery(queryItens).DataTable);
                    item.ItensTicket.AddRange(itensTicket);
                    AtualizarTroca(item.Pedido, 1);
                }
            }
            return retorno;
        }
        /// <summary>
        /// Same flow as the parameterless overload, except the ticket branch passes the caller's
        /// terminais to GetQueryTicket instead of Config.Terminal. The order branch does not use
        /// terminais.
        /// </summary>
        public List<TicketTroca> GetTicketsTroca(string terminais)
        {
            var query = string.Empty;
            var queryItens = string.Empty; 
            var retorno = new List<TicketTroca>();

            if (!_manager.Config.SlipTrocaPrevenda)
            {
                query = GetQueryTicket(terminais);

                retorno = ConvertDataTicketTroca(_manager.SqlQuery(query).DataTable);
                foreach (var item in retorno)
                {
                    queryItens = GetQueryTicketItens(item.Ticket, item.Datapedido);
                    var itensTicket = ConvertDataItensTicketTroca(_manager.SqlQuery(queryItens).DataTable);
                    item.ItensTicket.AddRange(itensTicket);
                    AtualizarTroca(item.Ticket, 1);
                }
            }
            else
            {
                query = GetQueryPrevenda();

                retorno = ConvertDataLojaPedidoProduto(_manager.SqlQuery(query).DataTable);
                foreach (var item in retorno)
                {
                    queryItens = GetQueryItensPrevenda(item.Pedido);
                    var itensTicket = ConvertDataItensLojaPedidoProduto(_manager.SqlQuery(queryItens).DataTable);
                    item.ItensTicket.AddRange(itensTicket);
                    AtualizarTroca(item.Pedido, 1);
                }
            }
            return retorno;
        }


        /// <summary>
        /// Looks up one ticket by ticket.Ticket in the current store, using only IsChanged = 1
        /// lines with negative quantity, and maps the rows with the header mapper.
        /// </summary>
        public TicketTroca Get(TicketTroca ticket)
        {
            var queryItens = string.Format(@"select 
													b.startedon as data_venda, 
													b1.code as ticket,
													d1.name as filial,
													d1.Code AS codigo_filial,
													g1.code as produto, 
													g1.name as desc_produto, 
													f.code as cor_produto, 
													f.name as desc_cor_produto, 
													a.qtty, 
													h.code as tamanho, 
													a.unitprice as preco_liquido,
													'' as impressora,
													'' as codigo_impressora
												from retailticketitem a
												join retailticket b on b.id = a.retailticketid
												join object b1 on b1.id = b.id
												join businessunit d on d.id = b.businessunitid
												join object d1 on d1.id = d.id
												join sku e on e.id = a.skuid
												join productvariant f on f.id = e.productvariantid
												join product g on g.id = f.productid
												join object g1 on g1.id = g.id
												join gridofproductitem h on h.id = e.gridofproductitemid
												where IsChanged = 1 and a.qtty < 0 and b1.code = '{0}' and d1.code = '{1}'", EscaparSql(ticket.Ticket), EscaparSql(_manager.Config.CodLoja));
            // Only the first mapped row is returned; when no line matches, FirstOrDefault yields
            // null.
            return ConvertDataTicketTroca(_manager.SqlQuery(queryItens).DataTable).FirstOrDefault();
        }
    
        public void AtualizarTroca(string codigo, int valor)
        {
        }

    }
}
