/*
 * Builds a print queue of suspended pre-sale orders for the configured store. GetTicketsSuspenso
 * runs the header query from GetQueryPrevenda, optionally narrowed to a list of terminals, and
 * maps each row to a ticket. For each ticket it then runs the item query from
 * GetQueryItensPrevenda, attaches the mapped items and sets the Impresso flag of the order's item
 * rows to 1. Both queries return only item rows whose Impresso is 0 or null, so flagging an order
 * removes it from later runs. The shared Manager runs every query and update and supplies the
 * store code from its Config.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace jalriren.libvloja
{
    public class FilaSlipPreVenda : IFilaSlipPreVenda
    {
        /// <summary>
        /// Runs all SQL and provides Config.CodLoja, which every query in this class uses to limit
        /// rows to the current store.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Returns header rows for suspended orders (SUSPENSO = '1') of the configured store that
        /// still have an unprinted item row. DISTINCT collapses the one-row-per-item join down to
        /// the header columns, but an order can still yield several rows if its terminal matches
        /// more than one loja_terminais row through the origin or the pickup store. The customer
        /// join is a left join, so orders without a registered customer are kept with a null name
        /// and CPF.
        /// </summary>
        public string GetQueryPrevenda()
        {
            var query = string.Format(@"select distinct  
	                                    lpp.PEDIDO,
	                                    lpp.DATA_INCLUSAO, 
	                                    cv.CLIENTE_VAREJO, 
	                                    cv.CPF_CGC as CPF_CLIENTE, 
	                                    g.CGC_CPF, 
	                                    f.FILIAL,
                                        lp.sequencial_pre_venda,
                                        lt.Impressora,
                                        lp.Terminal,
                                        lt.Codigo_Impressora,
										lp.Vendedor
                                    from LOJA_PEDIDO_PRODUTO lpp
	                                    inner join LOJA_PEDIDO lp on lp.PEDIDO = lpp.PEDIDO
                                        inner join loja_terminais lt on lt.terminal = lp.terminal and (lt.codigo_filial = lp.codigo_filial_origem or lt.codigo_filial = lp.codigo_filial_retirada)
	                                    left join CLIENTES_VAREJO cv on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
	                                    inner join LOJAS_VAREJO f on f.CODIGO_FILIAL = lp.CODIGO_FILIAL_ORIGEM
	                                    inner join FILIAIS g on f.FILIAL = g.FILIAL
                                    where  (lpp.impresso = 0 or lpp.impresso is null) and lp.SUSPENSO = '1' and lpp.codigo_filial_origem = '{0}'", this._manager.Config.CodLoja);
            return query;
        }

        /// <summary>
        /// Returns the unprinted item rows of one order in the configured store, with product,
        /// color and size names. Single quotes in pedido are doubled before it goes into the
        /// literal, so O'1 becomes O''1. The TAMANHOS subquery unpivots the 48 size columns of each
        /// product's grid into rows and strips the TAMANHO_ prefix to get a position, so TAMANHO_3
        /// gives POSICAO 3, which must equal the item's TAMANHO. Its NOME must also equal the
        /// barcode GRADE. Blank names and names containing a dot are dropped before the match.
        /// </summary>
        public string GetQueryItensPrevenda(string pedido)
        {
            var query = string.Format(@"select distinct
	                                    pb.GRADE,
	                                    lpp.DATA_INCLUSAO,
	                                    lpp.PEDIDO,
	                                    lpp.COR_PRODUTO,
	                                    lpp.QTDE,
	                                    lp.sequencial_pre_venda,
	                                    p.PRODUTO,
	                                    p.DESC_PRODUTO,
	                                    pc.DESC_COR_PRODUTO,
	                                    f.FILIAL,
	                                    lpp.PRECO_LIQUIDO
                                    from LOJA_PEDIDO_PRODUTO lpp
                                    join loja_pedido lp on lp.pedido = lpp.pedido and lp.codigo_filial_origem = lpp.codigo_filial_origem
                                    --JOIN FILIAIS f on lpp.CODIGO_FILIAL_ORIGEM = f.COD_FILIAL
                                    JOIN LOJAS_VAREJO f on lpp.CODIGO_FILIAL_ORIGEM = f.CODIGO_FILIAL
                                    inner join PRODUTOS p on p.PRODUTO = lpp.PRODUTO
                                    inner join PRODUTO_CORES pc on pc.COR_PRODUTO = lpp.COR_PRODUTO and pc.PRODUTO = lpp.PRODUTO
                                    inner join PRODUTOS_BARRA pb on pb.COR_PRODUTO = lpp.COR_PRODUTO and pb.TAMANHO = lpp.TAMANHO and pb.PRODUTO = p.PRODUTO
                                    inner join (
	                                    select PRODUTO, REPLACE(TAMANHO, 'TAMANHO_', '') as POSICAO, NOME from (
		                                    SELECT 
			                                    PRODUTO, PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  
			                                    PT.TAMANHO_10, PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, 
			                                    PT.TAMANHO_19, PT.TAMANHO_20, PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, 
			                                    PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, 
			                                    PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, 
			                                    PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48
		                                    FROM PRODUTOS P
		                                    INNER JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
	                                    ) C
	                                    UNPIVOT (
		                                    NOME FOR TAMANHO IN (
			                                    TAMANHO_1,  TAMANHO_2,  TAMANHO_3,  TAMANHO_4,  TAMANHO_5,  TAMANHO_6,  TAMANHO_7,  TAMANHO_8,  TAMANHO_9,  TAMANHO_10, 
			                                    TAMANHO_11, TAMANHO_12, TAMANHO_13, TAMANHO_14, TAMANHO_15, TAMANHO_16, TAMANHO_17, TAMANHO_18, TAMANHO_19, TAMANHO_20, 
			                                    TAMANHO_21, TAMANHO_22, TAMANHO_23, TAMANHO_24, TAMANHO_25, TAMANHO_26, TAMANHO_27, TAMANHO_28, TAMANHO_29, TAMANHO_30, 
			                                    TAMANHO_31, TAMANHO_32, TAMANHO_33, TAMANHO_34, TAMANHO_35, TAMANHO_36, TAMANHO_37, TAMANHO_38, TAMANHO_39, TAMANHO_40, 
			                                    TAMANHO_41, TAMANHO_42, TAMANHO_43, TAMANHO_44, TAMANHO_45, TAMANHO_46, TAMANHO_47, TAMANHO_48
		                                    )
	                                    ) AS X
	                                    WHERE NOME <> '' AND NOME NOT LIKE '%.%'
                                    ) TAMANHOS on TAMANHOS.PRODUTO = p.PRODUTO and lpp.TAMANHO = TAMANHOS.POSICAO and TAMANHOS.NOME = pb.grade
                                    where (lpp.Impresso = 0 or lpp.Impresso is null) and lpp.pedido = '{0}' and lpp.CODIGO_FILIAL_ORIGEM = '{1}'", pedido?.Replace("'", "''"), this._manager.Config.CodLoja);
            return query;
        }

        /// <summary>
        /// Uses a newly created Manager when none is supplied.
        /// </summary>
        public FilaSlipPreVenda()
            :this(new Manager())
        {
        }

        public FilaSlipPreVenda(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Writes valor to the Impresso column, not SUSPENSO, of every item row with this order
        /// number. The WHERE clause matches on pedido alone, without the store code.
        /// </summary>
        public void AtualizarSuspenso(string pedido, int valor)
        {
            var query = string.Format(@"update LOJA_PEDIDO_PRODUTO set Impresso = '{0}'
                        where pedido = '{1}'", valor, pedido?.Replace("'", "''"));
            this._manager.SqlExecute(query);
        }

        /// <summary>
        /// terminal is a comma-separated list, and an empty string means no terminal filter. Each
        /// returned order is marked as printed as a side effect, so a second call does not return
        /// the same order again.
        /// </summary>
        public List<TicketSuspenso> GetTicketsSuspenso(string terminal)
        {
            var query = GetQueryPrevenda();

            if(terminal != "") query += string.Format(" and lp.terminal in ({0})", FormatarListaTerminais(terminal));

            var listaPreVenda = ConvertDataLojaPedidoProduto(this._manager.SqlQuery(query).DataTable);
            foreach (var item in listaPreVenda)
            {
                var queryItemPrevenda = GetQueryItensPrevenda(item.Pedido);
                var itensPrevenda = ConvertDataItensLojaPedidoProduto(this._manager.SqlQuery(queryItemPrevenda).DataTable);
                item.ItensTicket.AddRange(itensPrevenda);
                // This must stay after the item query, because that query also requires Impresso
                // to be 0 or null; flagging first would attach no items.
                AtualizarSuspenso(item.Pedido, 1);
            }
            return listaPreVenda;
        }

        /// <summary>
        /// Turns the terminal list into elements of an SQL IN list. Each comma-separated part is
        /// trimmed, then kept as it is if it is all digits. It is also kept as it is if it is a
        /// quoted literal whose only inner quote is the closing one. Otherwise it is wrapped in
        /// quotes with any inner quotes doubled. For example, " 12, A1,'B2', O'K" becomes
        /// 12,'A1','B2','O''K'. An empty part becomes '' and a null list returns null.
        /// </summary>
        private static string FormatarListaTerminais(string terminal)
        {
            if (terminal == null) return null;
            return string.Join(",", terminal.Split(',').Select(parte =>
            {
                var valor = parte.Trim();
                if (valor.Length > 0 && valor.All(c => c >= '0' && c <= '9')) return valor;
                if (valor.Length >= 2 && valor[0] == '\'' && valor.IndexOf('\'', 1) == valor.Length - 1) return valor;
                return "'" + valor.Replace("'", "''") + "'";
            }));
        }

        /// <summary>
        /// Maps each header row to a ticket with its client, terminal and printer, trimming
        /// trailing spaces from text columns except sequencial_pre_venda and the terminal code.
        /// Items are not filled here; GetTicketsSuspenso adds them afterwards. The lookup
        /// "terminal" finds the selected Terminal column because DataRow name lookup falls back to
        /// a case-insensitive match.
        /// </summary>
        public List<TicketSuspenso> ConvertDataLojaPedidoProduto(DataTable dt)
        {
            var listaTicket = dt
            .Select().ToList()
            .Select(item => new TicketSuspenso
            {
                Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                Pedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
                NomeEmpresa = item["FILIAL"]?.ToString()?.TrimEnd(),
                SequencialPreVenda = item["sequencial_pre_venda"]?.ToString(),
                CNPJEmpresa = item["CGC_CPF"]?.ToString()?.TrimEnd(),
                Cliente = new entities.Cliente
                {
                    Nome = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                    CPF = item["CPF_CLIENTE"]?.ToString()?.TrimEnd()
                },
                Terminal = new entities.Terminal
                {
                    Codigo = item["terminal"].ToString(),
                    Impressora = item["Impressora"]?.ToString()?.TrimEnd(),
                    CodigoImpressora = item["Codigo_Impressora"]?.ToString()?.TrimEnd()
                },
                Vendedor = item["Vendedor"]?.ToString()?.TrimEnd(),
            }).ToList();
            return listaTicket;
        }

        /// <summary>
        /// Maps each item row to a ticket item. Quantidade flips the sign of QTDE, so a stored -2
        /// becomes 2. The product gets a single color entry named from DESC_COR_PRODUTO. Tamanho
        /// holds the matched barcode grade name, and Filial.Codigo holds the FILIAL name column
        /// rather than a code.
        /// </summary>
        public List<ItemTicketSuspenso> ConvertDataItensLojaPedidoProduto(DataTable dt)
        {
            var listaItemTicket = dt
            .Select().ToList()
            .Select(item => new ItemTicketSuspenso
            {
                Datapedido = Convert.ToDateTime(item["DATA_INCLUSAO"]),
                Pedido = item["PEDIDO"]?.ToString()?.TrimEnd(),
                Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(), CoresProdutos = new List<CorProduto>{ new CorProduto{ Nome = item["DESC_COR_PRODUTO"].ToString() } }.ToList() },
                Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                Quantidade = item["QTDE"].ToInt32(0)*-1,
                Filial = new entities.Filial { Codigo = item["FILIAL"]?.ToString()?.TrimEnd() },
                SequencialPreVenda = item["sequencial_pre_venda"]?.ToString(),
                Tamanho = item["GRADE"]?.ToString()?.TrimEnd(),
                Valor = item["PRECO_LIQUIDO"].ToDecimal(0)
            }).ToList();
            return listaItemTicket;
        }
    }
}
