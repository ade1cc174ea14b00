/*
 * Builds SQL text for the configured store's exchange slips, runs it through the shared Manager,
 * and maps the result rows into TicketTroca headers with their ItemTicketTroca lines.
 * GetTicketsTroca picks the data source from Config.SlipTrocaPrevenda: rows of LOJA_VENDA_TROCA,
 * or negative-quantity pre-sale lines of LOJA_PEDIDO_PRODUTO. For each header it runs a second
 * query for the items, attaches them, and then calls AtualizarTroca to set Impresso to 1. The
 * header and item queries select only rows with Impresso = 0, so once a header is marked it is not
 * returned again. Text values pass through Escapar before they are placed inside quoted SQL
 * literals.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;
using System.Linq;
using System.Data;
using jalriren.data;

namespace jalriren.libvloja
{
    public class FilaTicketsTroca : data.IFilaTicketsTroca
    {
        /// <summary>
        /// Supplies Config (CodLoja, SlipTrocaPrevenda, Terminal) and runs every query and update
        /// in this class.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Chains to the other constructor with a fresh Manager.
        /// </summary>
        public FilaTicketsTroca():this(new Manager())
        {
            
        }
        public FilaTicketsTroca(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil. A null input comes back as null, and string.Format writes it as nothing
        /// between the quotes.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Plain select of the whole exchange table, with no store or Impresso filter.
        /// </summary>
        public string GetQuery()
        {
            var query = @"select * from LOJA_VENDA_TROCA";
            return query;
        }

        /// <summary>
        /// Header query for pre-sale mode. Only lines with a negative qtde that are not yet printed
        /// and that come from the configured store qualify. The store name and CGC_CPF come through
        /// lojas_varejo to filiais. DISTINCT merges lines of one order that share every selected
        /// value into one header row.
        /// </summary>
        public string GetQueryPrevenda()
        {
            var query = string.Format(@"select distinct  
		                                lpp.PEDIDO,
		                                lpp.DATA_INCLUSAO, 
		                                cv.CLIENTE_VAREJO, 
		                                cv.CPF_CGC as CPF_CLIENTE, 
		                                f.CGC_CPF, lvj.FILIAL 
	                                from LOJA_PEDIDO_PRODUTO lpp
		                                inner join LOJA_PEDIDO lp on lp.PEDIDO = lpp.PEDIDO
		                                inner join CLIENTES_VAREJO cv on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
		                                --inner join FILIAIS f on f.COD_FILIAL = lp.CODIGO_FILIAL_ORIGEM
                                        inner join lojas_varejo lvj on lvj.codigo_filial = lp.codigo_filial_origem
										inner join filiais f on f.filial = lvj.filial
	                                where  qtde < 0 and lpp.impresso = 0 and lpp.codigo_filial_origem = '{0}'", Escapar(_manager.Config.CodLoja));
            return query;
        }

        /// <summary>
        /// Item query for one pre-sale order. It repeats the header's qtde &lt; 0, Impresso = 0 and
        /// store filters so the items match the header. PRODUTOS and PRODUTO_CORES supply the
        /// DESC_PRODUTO and DESC_COR_PRODUTO columns that ConvertDataItensLojaPedidoProduto reads.
        /// </summary>
        public string GetQueryItensPrevenda(string pedido)
        {
            var query = string.Format(@"select * from LOJA_PEDIDO_PRODUTO lpp
                                            JOIN FILIAIS f
                                                on lpp.CODIGO_FILIAL_ORIGEM = f.COD_FILIAL
                                            inner join PRODUTOS p
                                                on p.PRODUTO = lpp.PRODUTO
                                            inner join PRODUTO_CORES pc 
											on pc.COR = lpp.COR_PRODUTO and pc.PRODUTO = lpp.PRODUTO
                                        where lpp.QTDE < 0 and lpp.Impresso = 0 and lpp.pedido = '{0}' and lpp.CODIGO_FILIAL_ORIGEM = '{1}'", Escapar(pedido), Escapar(_manager.Config.CodLoja));
            return query;
        }

        /// <summary>
        /// Header query for sale-exchange mode. loja_venda supplies the client and terminal.
        /// loja_terminals supplies the printer columns, and lojas_varejo and filiais supply the
        /// store name and CGC_CPF. The column aliases must match the names read by
        /// ConvertDataTicketTroca.
        /// </summary>
        public string GetQueryTicket(string terminais)
        {
            var query = string.Format(@"select distinct 
		                                lvt.ticket,
		                                lvt.data_venda, 
		                                cv.cliente_varejo, 
		                                cv.cpf_cgc as cpf_cliente, 
		                                f.cgc_cpf, lvj.filial,
                                        lt.Impressora,
                                        lt.Codigo_Impressora,
                                        lv.data_digitacao
	                                from loja_venda_troca lvt
		                                inner join loja_venda lv on lv.ticket = lvt.ticket and lv.codigo_filial = lvt.codigo_filial
		                                inner join clientes_varejo cv on cv.codigo_cliente = lv.codigo_cliente
		                                --inner join filiais f on f.cod_filial = lv.codigo_filial
                                        inner join loja_terminais lt on lt.terminal = lv.terminal and lt.codigo_filial = lv.codigo_filial
                                        inner join lojas_varejo lvj on lvj.codigo_filial = lvt.codigo_filial
                                        inner join filiais f on f.filial = lvj.filial
	                                where  lvt.impresso = 0 and lvt.codigo_filial = '{0}'", Escapar(_manager.Config.CodLoja));
            return query;
        }
        
        /// <summary>
        /// Item query for one sale ticket. The date is written as yyyyMMdd: eight digits with no
        /// separators, a form SQL Server reads the same under any language setting. Any time of day
        /// in the header's date is dropped.
        /// </summary>
        public string GetQueryTicketItens(string pedido, DateTime data)
        {
            var query = string.Format(@"
                    select
                        lvt.data_venda,
                        lvt.ticket,
                        lvt.cor_produto,
                        lvt.qtde,
                        lvt.produto,
                        p.desc_produto,
                        lvt.codigo_filial,
                        lvt.preco_liquido,
                        lvj.filial,
                        pc.desc_cor_produto,
                        lvt.tamanho
                    from loja_venda_troca lvt
                    --join filiais f on lvt.codigo_filial = f.cod_filial
                    join produto_cores pc on pc.cor = lvt.cor_produto and pc.produto = lvt.produto
                    join produtos p on p.produto = lvt.produto
                    join lojas_varejo lvj on lvj.codigo_filial = lvt.codigo_filial
                    where impresso = 0 and ticket = '{0}' and lvt.codigo_filial = '{1}' and data_venda = '{2}'", Escapar(pedido), Escapar(_manager.Config.CodLoja), data.ToString("yyyyMMdd"));
            return query;
        }
        
        /// <summary>
        /// Looks up unprinted exchange rows for the ticket's number and date in the configured
        /// store, then maps them with ConvertDataTicketTroca.
        /// </summary>
        public TicketTroca Get(TicketTroca ticket)
        {
            var query = string.Format(@"select   lvt.data_venda, 
                                                    lvt.ticket, 
                                                    lvt.cor_produto, 
                                                    lvt.codigo_filial, 
                                                    lvt.preco_liquido,
                                                    lt.Impressora,
                                                    lt.Codigo_Impressora  
                                                from loja_venda_troca lvt
                                                    inner join loja_venda lv on lv.codigo_filial = lvt.codigo_filial and lvt.ticket = lv.ticket 
                                                    inner join loja_terminais lt on lt.terminal = lv.terminal and lt.codigo_filial = lv.codigo_filial
                                                where lvt.impresso = 0 and lvt.ticket = '{0}' and lvt.codigo_filial = '{1}' and lvt.data_venda = '{2} 'and lvt.item = '{3}'", Escapar(ticket.Ticket), Escapar(_manager.Config.CodLoja), ticket.Datapedido);
            // FirstOrDefault gives null when the query returns no row.
            return ConvertDataTicketTroca(_manager.SqlQuery(query).DataTable).FirstOrDefault();
        }

        /// <summary>
        /// Same flow as the parameterless overload. It needs 1 header query, then one item query
        /// and one update for each header. With 3 headers that is 7 database calls.
        /// </summary>
        public List<TicketTroca> GetTicketsTroca(string terminais)
        {
            var query = string.Empty;
            var queryItem = string.Empty;

            List<TicketTroca> listaTickets = new List<TicketTroca>();

            // The same flag decides the table again inside AtualizarTroca, so both must read the
            // same Config.
            if (!_manager.Config.SlipTrocaPrevenda)
            {
                query = GetQueryTicket(terminais);
                listaTickets = ConvertDataTicketTroca(_manager.SqlQuery(query).DataTable);

                foreach (var item in listaTickets)
                {
                    queryItem = GetQueryTicketItens(item.Ticket, item.Datapedido);
                    var itensTicket = ConvertDataItensTicketTroca(_manager.SqlQuery(queryItem).DataTable);
                    item.ItensTicket.AddRange(itensTicket);

                    // The header is marked only after its items are attached. If a later call
                    // throws, headers already marked stay marked, but no list is returned.
                    AtualizarTroca(item.Ticket, 1);
                }
            }
            else
            {
                query = GetQueryPrevenda();
                listaTickets = ConvertDataLojaPedidoProduto(_manager.SqlQuery(query).DataTable);

                foreach (var item in listaTickets)
                {
                    queryItem = GetQueryItensPrevenda(item.Pedido);
                    var itensTicket = ConvertDataItensLojaPedidoProduto(_manager.SqlQuery(queryItem).DataTable);
                    item.ItensTicket.AddRange(itensTicket);

                    // Pre-sale headers carry Pedido rather than Ticket, so the order number is the
                    // key that gets marked.
                    AtualizarTroca(item.Pedido, 1);
                }
            }

            return listaTickets;
        }


        /// <summary>
        /// Maps header rows from GetQueryTicket. Every named column must exist in the result, or
        /// the DataRow indexer throws. Database nulls arrive as DBNull, whose ToString is empty, so
        /// those text fields become "". TrimEnd removes trailing spaces.
        /// </summary>
        public List<TicketTroca> ConvertDataTicketTroca(DataTable dt)
        {
            var list = dt.Select().ToList().Select(item => new TicketTroca
            {
                Datapedido = Convert.ToDateTime(item["DATA_VENDA"]),
                DataDigitacao = Convert.ToDateTime(item["DATA_DIGITACAO"]),
                Ticket = item["TICKET"]?.ToString()?.TrimEnd(),
                NomeEmpresa = item["FILIAL"]?.ToString()?.TrimEnd(),
                CNPJEmpresa = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                Cliente = new entities.Cliente { Nome = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(), CPF = item["CPF_CLIENTE"]?.ToString()?.TrimEnd() },
                Terminal = new entities.Terminal { Impressora = item["Impressora"]?.ToString(), CodigoImpressora = item["Codigo_Impressora"].ToString() }
                
            }).ToList();
            return list;
        }

        /// <summary>
        /// The item's Pedido holds the sale ticket number. Cor keeps the color code, and the single
        /// CorProduto entry holds the color description.
        /// </summary>
        public List<ItemTicketTroca> ConvertDataItensTicketTroca(DataTable dt)
        {
            var list = dt.Select().ToList().Select(item => new ItemTicketTroca
            {
                Datapedido = Convert.ToDateTime(item["DATA_VENDA"]),
                Pedido = item["TICKET"]?.ToString()?.TrimEnd(),
                Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                Quantidade = item["QTDE"].ToInt32(),
                Produto = new entities.Produto {Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(), CoresProdutos = new List<entities.CorProduto> { new entities.CorProduto { Nome = item["DESC_COR_PRODUTO"].ToString() } } },
                Filial = new entities.Filial { Codigo = item["FILIAL"]?.ToString()?.TrimEnd() },
                Tamanho = item["TAMANHO"]?.ToString()?.TrimEnd(),
                Valor = item["PRECO_LIQUIDO"].ToDecimal()
            }).ToList();
            return list;
        }

        /// <summary>
        /// Pre-sale headers fill Pedido instead of Ticket and leave Terminal and DataDigitacao
        /// unset. The pre-sale header query selects no printer or typing-date columns.
        /// </summary>
        public List<TicketTroca> ConvertDataLojaPedidoProduto(DataTable dt)
        {
            var list = dt.Select().ToList().Select(item => new TicketTroca
            {
                Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                Pedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
                NomeEmpresa = item["FILIAL"]?.ToString()?.TrimEnd(),
                CNPJEmpresa = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                Cliente = new entities.Cliente { Nome = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(), CPF = item["CPF_CLIENTE"]?.ToString()?.TrimEnd() }

            }).ToList();
            return list;
        }

        /// <summary>
        /// Pre-sale item mapping. The quantity is negated because the query admits only negative
        /// QTDE, so a line stored as -2 is reported as 2. The "Tamanho" lookup finds the column
        /// regardless of case, as DataTable column names are matched without case by default.
        /// </summary>
        public List<ItemTicketTroca> ConvertDataItensLojaPedidoProduto(DataTable dt)
        {
            var list = dt.Select().ToList().Select(item => new ItemTicketTroca
            {
                Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                Pedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
                Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                Quantidade = item["QTDE"].ToInt32() * -1,
                Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(), CoresProdutos = new List<entities.CorProduto> { new entities.CorProduto { Nome = item["DESC_COR_PRODUTO"].ToString() } } },
                Filial = new entities.Filial { Codigo = item["FILIAL"]?.ToString()?.TrimEnd() },
                Tamanho = item["Tamanho"]?.ToString()?.TrimEnd(),
                Valor = item["PRECO_LIQUIDO"].ToDecimal()
            }).ToList();
            return list;
        }

        /// <summary>
        /// Same as the overload that takes terminais, but it passes Config.Terminal to
        /// GetQueryTicket.
        /// </summary>
        public List<TicketTroca> GetTicketsTroca()
        {
            var query = string.Empty;
            var queryItem = string.Empty;

            List<TicketTroca> listaTickets = new List<TicketTroca>();

            if (!_manager.Config.SlipTrocaPrevenda)
            {
                query = GetQueryTicket(_manager.Config.Terminal);
                listaTickets = ConvertDataTicketTroca(_manager.SqlQuery(query).DataTable);

                foreach (var item in listaTickets)
                {
                    queryItem = GetQueryTicketItens(item.Ticket, item.Datapedido);
                    var itensTicket = ConvertDataItensTicketTroca(_manager.SqlQuery(queryItem).DataTable);
                    item.ItensTicket.AddRange(itensTicket);

                    AtualizarTroca(item.Ticket, 1);
                }
            }
            else
            {
                query = GetQueryPrevenda();
                listaTickets = ConvertDataLojaPedidoProduto(_manager.SqlQuery(query).DataTable);

                foreach (var item in listaTickets)
                {
                    queryItem = GetQueryItensPrevenda(item.Pedido);
                    var itensTicket = ConvertDataItensLojaPedidoProduto(_manager.SqlQuery(queryItem).DataTable);
                    item.ItensTicket.AddRange(itensTicket);

                    AtualizarTroca(item.Pedido, 1);
                }
            }

            return listaTickets;
        }

        /// <summary>
        /// Sets Impresso to valor, which is written as a quoted literal. In pre-sale mode the match
        /// is the order number plus QTDE &lt; 0. Otherwise it is store plus ticket.
        /// </summary>
        public void AtualizarTroca(string codigo, int valor)
        {
            var query = string.Empty;
            var filial = _manager.Config.CodLoja;
            if (_manager.Config.SlipTrocaPrevenda)
            {
                query = string.Format(@"update LOJA_PEDIDO_PRODUTO set Impresso = '{0}'
                        where pedido = '{1}' And QTDE < 0", valor, Escapar(codigo));
            }
            else
            {
                query = string.Format(@"update LOJA_VENDA_TROCA set Impresso = '{0}'
                        where codigo_filial = '{1}' and ticket = '{2}'  ", valor, Escapar(filial), Escapar(codigo));
            }
            // The affected-row count from SqlExecute is not checked.
            _manager.SqlExecute(query);
        }
    }
}
