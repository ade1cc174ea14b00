/*
 * Handles the exchange-receipt print queue in FilaImpressaoTroca. Save inserts a queue row. Three
 * readers return unprinted rows (Impresso 0) joined to loja_terminais on store and terminal:
 * GetByTicket reads non-order rows of a store, optionally for one ticket. GetAllImpressaoVenda
 * reads non-order rows whose sale in loja_venda falls on a given date. GetAllImpressaoPedido reads
 * order rows (ImpressaoPedido 1). SetImpresso flags rows by ticket, store and terminal.
 * ConvertData builds the entities, including printer data from the joined terminal.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Data;
using System.Linq;

namespace jalriren.libvloja
{
    public class FilaImpressaoTroca : IFilaImpressaoTroca
    {
        private Manager _manager;

        public FilaImpressaoTroca()
            : this(new Manager())
        {
        }

        public FilaImpressaoTroca(Manager pManager)
        {
            _manager = pManager;
        }

        public void Save(entities.FilaImpressaoTroca Item)
        {
            var sql = @"insert into FilaImpressaoTroca (Ticket,CodigoFilial,Impresso,ImpressaoMultiplosItens,ImpressaoPedido,Terminal)
                                          values('{0}', '{1}', '{2}', '{3}', '{4}', '{5}')";

            // The bool fields are formatted as 'True' or 'False', and SQL Server converts these
            // strings to bit 1 or 0 on insert.
            sql = string.Format(sql, Escape(Item.Ticket), Escape(Item.CodigoFilial), Item.Impresso, Item.ImpressaoMultiplosItens, Item.ImpressaoPedido, Escape(Item.Terminal));

            _manager.SqlExecute(sql);
        }

        public System.Collections.Generic.List<entities.FilaImpressaoTroca> GetByTicket(string ticket, string codigofilial)
        {
            if (!string.IsNullOrWhiteSpace(codigofilial))
                codigofilial = _manager.Config.CodLoja;

            // A blank ticket leaves out the ticket condition, so all pending non-order rows of the
            // store are returned. The join drops rows whose terminal is not registered for that
            // store.
            var sql = @"
                select * 
                    from FilaImpressaoTroca fit (nolock)
                        inner join LOJA_TERMINAIS (nolock) lt on lt.Terminal = fit.Terminal and lt.CODIGO_FILIAL = fit.CodigoFilial
                    where CodigoFilial = '" + Escape(codigofilial) + @"' 
                        and ImpressaoPedido = '0' 
                        and Impresso = '0'
                        " + (!string.IsNullOrWhiteSpace(ticket) ? "and Ticket = '" + Escape(ticket) + "'" : string.Empty) + @"
                    ";

            var dt = _manager.SqlQuery(sql).DataTable;

            return this.ConvertData(dt);
        }

        public System.Collections.Generic.List<entities.FilaImpressaoTroca> GetAllImpressaoVenda(string terminal, DateTime emissao)
        {
            // emissao.Date removes the time, so the match is on the sale date of the joined
            // loja_venda row with the same Ticket.
            var sql = @"
                select * 
                    from FilaImpressaoTroca fit (nolock)
                        inner join loja_terminais lt (nolock) on lt.Codigo_Filial = fit.CodigoFilial and lt.Terminal = fit.Terminal
                        join loja_venda lv on lv.Ticket = fit.Ticket 
                    where ImpressaoPedido = 0 
                        and Impresso = 0 and lv.Data_venda = '" + emissao.Date.ToSqlString() + @"'
                        " + (!string.IsNullOrWhiteSpace(terminal) ? "and lt.terminal in (" + ListaTerminais(terminal) + ")" : string.Empty) + @"
                    ";

            var dt = _manager.SqlQuery(sql).DataTable;

            return this.ConvertData(dt);
        }

        public System.Collections.Generic.List<entities.FilaImpressaoTroca> GetAllImpressaoPedido(string terminal)
        {
            // ImpressaoPedido = 1 selects order prints, the opposite set from the two other
            // readers.
            var sql = @"
                select * 
                    from FilaImpressaoTroca fit (nolock)
                        inner join loja_terminais lt (nolock) on lt.Codigo_Filial = fit.CodigoFilial and lt.Terminal = fit.Terminal
                    where ImpressaoPedido = 1 
                        and Impresso = 0
                        " + (!string.IsNullOrWhiteSpace(terminal) ? "and lt.terminal in (" + ListaTerminais(terminal) + ")" : string.Empty) + @"
                    ";

            var dt = _manager.SqlQuery(sql).DataTable;

            return this.ConvertData(dt);
        }

        public void SetImpresso(string ticket, string codigofilial, string terminal)
        {
            // Every row sharing this ticket, store and terminal is flagged, not just one.
            var sql = string.Format(@"update FilaImpressaoTroca set Impresso = 1 where Ticket = '{0}' and CodigoFilial = '{1}' and terminal = '{2}'", Escape(ticket), Escape(codigofilial), Escape(terminal));
            _manager.SqlExecute(sql);
        }

        public System.Collections.Generic.List<entities.FilaImpressaoTroca> ConvertData(DataTable dt)
        {
            // bool.Parse receives the text of a bit column, "True" or "False". A DBNull gives "",
            // which makes it throw FormatException. Store and ticket lose trailing spaces.
            var itens = dt.Select().ToList().Select(item =>
            {
                return new entities.FilaImpressaoTroca
                {
                    CodigoFilial = item["CodigoFilial"]?.ToString()?.TrimEnd(),
                    Ticket = item["ticket"]?.ToString()?.TrimEnd(),
                    ImpressaoMultiplosItens = bool.Parse(item["ImpressaoMultiplosItens"]?.ToString()),
                    ImpressaoPedido = bool.Parse(item["ImpressaoPedido"]?.ToString()),
                    Impresso = bool.Parse(item["Impresso"]?.ToString()),
                    Terminal = item["Terminal"]?.ToString(),
                    TerminalParaTroca = new entities.Terminal
                    {
                        Impressora = item["Impressora"]?.ToString(),
                        CodigoImpressora = item["Codigo_Impressora"]?.ToString()
                    }
                };
            }).ToList();

            return itens;
        }

        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        private static string ListaTerminais(string terminais)
        {
            // Example: "01, '02'" becomes "'01','02'" for the IN clause.
            return string.Join(",", terminais.Split(',').Select(t => "'" + Escape(t.Trim().Trim('\'')) + "'"));
        }
    }
}
