/*
 * Reads and writes a trade-in print queue. Save turns a ticket into a new row in
 * TradeInPrintingQueue. Each Get method reads through the CFilaImpressaoTroca view, filtered to
 * rows with no ImpressoEm, so only pending jobs come back. The Get methods wrap that base query as
 * a derived table named sw, add filters on ticket, store, terminal and the pre-sale flag, and hand
 * the resulting DataTable to ConvertData. SetImpresso stamps PrintedOn on the queue table by
 * joining it to the view on ID, after which those rows drop out of the reads.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    public class FilaImpressaoTroca : IFilaImpressaoTroca
    {
        private Manager _manager;

        public FilaImpressaoTroca() : this(new Manager())
        {
        }

        public FilaImpressaoTroca(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Base select of pending jobs (ImpressoEm null). Every Get method wraps it in parentheses
        /// as derived table sw and filters the outer select, so the column names used there must
        /// exist in the view.
        /// </summary>
        private string Query
        {
            get
            {
                var query = @"
                    select a.*
                        from [CFilaImpressaoTroca] a (nolock)
                        where a.ImpressoEm is null";
                return query;
            }
        }

        public void Save(jalriren.entities.FilaImpressaoTroca Item)
        {
            var query = string.Empty;

            // The two branches differ only in how the order ID is found and in JustPrintOrder. An
            // order-only print looks the order up by ticket and writes 1. A sale print finds the
            // sale by ticket plus sale date, then writes its order's ID with 0. In both, PrintType
            // is 1 when several items are printed, else 0.
            if (Item.ImpressaoPedido)
            {
                var pedido = new jalriren.nativedata.Pedido().Get(Item.Ticket);

                query = $@"
                insert into TradeInPrintingQueue (ID, RetailOrderID, SentOn, PrintType, JustPrintOrder)
                    values (newid(), '{pedido.ID}', getdate(), '{(Item.ImpressaoMultiplosItens ? 1 : 0)}', 1)
                ";


            }
            else
            {
                var venda = new Venda().Get(Item.Ticket, Item.DataVenda);

                query = $@"
                insert into TradeInPrintingQueue (ID, RetailOrderID, SentOn, PrintType, JustPrintOrder)
                    values (newid(), '{venda.Pedido.ID}', getdate(), '{(Item.ImpressaoMultiplosItens ? 1 : 0)}', 0)
                ";

            }

            _manager.SqlExecute(query);
        }

        public List<jalriren.entities.FilaImpressaoTroca> GetByTicket(string ticket, string codigofilial)
        {
            var sql = Query;
            var filtro = string.Empty;

            // This filter is set on every call, so the check below always wraps the query.
            // Substring(5) drops the leading " and " (five characters) so the outer where starts
            // with a condition. Example: ticket A1 gives where [IndicaSomentePreVenda] = 0 and
            // [PedidoVarejo.VendaVarejo.Codigo] = 'A1'.
            filtro = " and [IndicaSomentePreVenda] = 0";

            // Single quotes are doubled so the value stays inside its SQL string literal. A blank
            // argument adds no filter.
            if (!string.IsNullOrWhiteSpace(ticket))
                filtro += " and [PedidoVarejo.VendaVarejo.Codigo] = '" + ticket.Replace("'", "''") + "'";

            if (!string.IsNullOrWhiteSpace(codigofilial))
                filtro += " and [PedidoVarejo.VendaVarejo.Filial.CodigoLoja] = '" + codigofilial.Replace("'", "''") + "'";

            if (!string.IsNullOrWhiteSpace(filtro))
                sql = "select * from (" + sql + ") sw where " + filtro.Substring(5);

            var pedidos = _manager.SqlQuery(sql).DataTable;
            return ConvertData(pedidos);
        }

        /// <summary>
        /// Turns a terminal list into the body of a SQL in (...). If the input has no apostrophe,
        /// it becomes one literal, so 01 gives '01'. Otherwise it is split on commas and each part
        /// is trimmed. One enclosing quote pair is removed and doubled quotes are undone, then the
        /// part is re-escaped and re-quoted. Example: 'A', 'O''B' gives 'A','O''B'.
        /// </summary>
        private static string MontarListaTerminais(string listaTerminais)
        {
            if (!(listaTerminais ?? string.Empty).Contains("'"))
                return "'" + listaTerminais + "'";

            return string.Join(",", listaTerminais.Split(',').Select(t =>
            {
                var codigo = t.Trim();
                if (codigo.Length >= 2 && codigo.StartsWith("'") && codigo.EndsWith("'"))
                    codigo = codigo.Substring(1, codigo.Length - 2).Replace("''", "'");
                return "'" + codigo.Replace("'", "''") + "'";
            }));
        }

        /// <summary>
        /// Pending jobs flagged as pre-sale only (IndicaSomentePreVenda = 1) for the listed
        /// terminals.
        /// </summary>
        public List<jalriren.entities.FilaImpressaoTroca> GetAllImpressaoPedido(string listaTerminais)
        {
            listaTerminais = MontarListaTerminais(listaTerminais);

            var query = @"select * from (" + Query + @") sw where [IndicaSomentePreVenda] = 1 and [PedidoVarejo.Terminal.Codigo] in (" + listaTerminais + ")";
            var pedidos = _manager.SqlQuery(query).DataTable;
            return ConvertData(pedidos);
        }

        /// <summary>
        /// Same as GetAllImpressaoPedido but for jobs with IndicaSomentePreVenda = 0.
        /// </summary>
        public List<jalriren.entities.FilaImpressaoTroca> GetAllImpressaoVenda(string listaTerminais, DateTime emissao)
        {
            listaTerminais = MontarListaTerminais(listaTerminais);

            var query = @"select * from (" + Query + @") sw where [IndicaSomentePreVenda] = 0 and [PedidoVarejo.Terminal.Codigo] in (" + listaTerminais + ")";
            var pedidos = _manager.SqlQuery(query).DataTable;
            return ConvertData(pedidos);
        }

        /// <summary>
        /// Rows are matched through the view by sale ticket and the sale's terminal code. The
        /// update targets alias a, the queue table, so PrintedOn is written there and the view only
        /// supplies the match.
        /// </summary>
        public void SetImpresso(string ticket, string codigofilial, string terminal)
        {
            var query = @"
                update a set 
                    PrintedOn = getdate() 
                    from TradeInPrintingQueue a
                        join CFilaImpressaoTroca b (nolock) on a.ID = b.ID
                    where b.[PedidoVarejo.VendaVarejo.Codigo] = '"+ ticket?.Replace("'", "''") +@"' 
                        and b.[PedidoVarejo.VendaVarejo.Terminal.Codigo] = '"+ terminal?.Replace("'", "''") +@"'
                ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Maps view rows to entities. Tipo 0 sets ImpressaoPedido and Tipo 1 sets
        /// ImpressaoMultiplosItens, so at most one of them is true. DataVenda takes the sale's
        /// emission date when present and otherwise the order's emission date. TerminalParaTroca
        /// carries only the printer name and code.
        /// </summary>
        public List<jalriren.entities.FilaImpressaoTroca> ConvertData(System.Data.DataTable dt)
        {
            var ret = dt.Select().ToList().Select(item => new jalriren.entities.FilaImpressaoTroca()
            {
                CodigoFilial = item["PedidoVarejo.Filial.CodigoLoja"].ToString(),
                Ticket = item["PedidoVarejo.VendaVarejo.Codigo"].ToString(),
                ImpressaoPedido = item["Tipo"].ToInt32() == 0,
                ImpressaoMultiplosItens = item["Tipo"].ToInt32() == 1,
                Impresso = item["ImpressoEm"].ToDateTimeNullable().HasValue,
                Terminal = item["PedidoVarejo.Terminal.Codigo"]?.ToString(),
                TerminalParaTroca = new jalriren.entities.Terminal()
                {
                    Impressora = item["PedidoVarejo.Terminal.Impressora.Nome"]?.ToString(),
                    CodigoImpressora = item["PedidoVarejo.Terminal.Impressora.Codigo"]?.ToString()
                },
                DataVenda = item["PedidoVarejo.VendaVarejo.Emissao"].ToDateTimeNullable().HasValue ?
                    item["PedidoVarejo.VendaVarejo.Emissao"].ToDateTimeNullable().GetValueOrDefault() :
                    item["PedidoVarejo.Emissao"].ToDateTime()
            }).ToList();
            return ret;
        }
    }
}
