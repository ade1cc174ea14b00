/*
 * Reads and writes store terminals and their per-application printer assignments through the
 * shared Manager. Reads start from Query, which limits CTerminal to the store code in
 * Manager.Config. They wrap it in outer selects for filtering, counting, ordering or paging before
 * ConvertData maps the rows into Terminal entities. SaveTerminalImpressora and Save both update or
 * insert: the first decides with a count query beforehand, the second with @@ROWCOUNT inside one
 * SQL batch. String values are embedded as quoted literals after their single quotes are doubled.
 */
namespace jalriren.nativedata
{
    using jalriren.data;
    using jalriren.data.Data;
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;

    public partial class Terminal : ITerminal
    {
        /// <summary>
        /// Shared database access for every method; it also supplies Config.CodLoja, which scopes
        /// the queries to one store.
        /// </summary>
        private Manager _manager;

        public Terminal()
        {
            this._manager = new Manager(HttpContext.Current);
        }

        public Terminal(Manager pManager)
        {
            this._manager = pManager;
        }

        private static string EscapeSql(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Reads the dotted columns Impressora.Codigo and Impressora.Nome from CTerminal; only
        /// Codigo and IP are trimmed.
        /// </summary>
        private static List<jalriren.entities.Terminal> ConvertData(TableControl data) => 
            data.DataTable.Select().ToList<DataRow>().Select<DataRow, jalriren.entities.Terminal>(delegate (DataRow item) {
                return new jalriren.entities.Terminal { 
                    ID = item["ID"].ToGuid(), 
                    CodigoImpressora = item["Impressora.Codigo"].ToString(), 
                    Impressora = item["Impressora.Nome"].ToString(), 
                    Codigo = item["Codigo"]?.ToString()?.TrimEnd(new char[0]), 
                    IP = item["IP"]?.ToString()?.TrimEnd(new char[0]) 
                };
            }).ToList<jalriren.entities.Terminal>();

        /// <summary>
        /// Wraps the filtered query as a derived table and counts all of its rows; the scalar
        /// result goes through ToInt32 with 0 as the default.
        /// </summary>
        public int Count(string codigo, string ip)
        {
            string qry = this.GetQueryAll(codigo, ip);
            return this._manager.SqlQueryUniq(string.Format("select count(0) from ({0}) subcount", qry)).ToInt32(0);
        }

        public jalriren.entities.Terminal Get(string codigo)
        {
            // Because Query is already store-scoped, a code matches only terminals of the current
            // store; the first row or null is returned.
            string qry = string.Format("select * from ({0}) as sub where [Codigo] = '{1}'", this.Query, EscapeSql(codigo));
            return ConvertData(this._manager.SqlQuery(qry, null, 0, 0, null, 0, 0, null)).FirstOrDefault<jalriren.entities.Terminal>();
        }

        /// <summary>
        /// Finds the sale that the return refers to by ticket and sale date and takes its terminal
        /// code. It returns null when the sale or the code is missing. The result carries only
        /// Codigo, not the stored terminal record.
        /// </summary>
        public jalriren.entities.Terminal Get(jalriren.entities.NFeDevolucao troca)
        {
            string codigoTerminal = new Venda().Get(troca.Ticket, troca.DataVenda)?.Terminal?.Codigo;
            if (string.IsNullOrWhiteSpace(codigoTerminal))
            {
                return null;
            }
            return new jalriren.entities.Terminal { Codigo = codigoTerminal };
        }

        public List<jalriren.entities.Terminal> GetAll()
        {
            return this.GetAll(null, null);
        }

        public List<jalriren.entities.Terminal> GetAll(string codigo, string ip)
        {
            string qry = this.GetQueryAll(codigo, ip);
            // Ordering is applied in an outer select, so the string from GetQueryAll stays usable
            // as a plain derived table elsewhere, as Count does.
            qry = string.Format("select * from ({0}) as sub order by [Codigo]", qry);
            return ConvertData(this._manager.SqlQuery(qry, null, 0, 0, null, 0, 0, null));
        }

        public List<jalriren.entities.Terminal> GetAll(string codigo, string ip, string sortExpression, int skip, int take)
        {
            string qry = this.GetQueryAll(codigo, ip);
            // Passes sortExpression through ToDefault with Codigo as the fallback, then hands
            // sorting and paging to Manager.
            return ConvertData(this._manager.SqlQuery(qry, sortExpression.ToDefault<string>("Codigo"), skip, take, null, 0, 0, null));
        }

        /// <summary>
        /// These three helpers each run a full Get query, so reading both the printer code and the
        /// printer name costs two queries.
        /// </summary>
        public string GetCodigoImpressora(string codigoTerminal) => 
            this.Get(codigoTerminal)?.CodigoImpressora;

        public jalriren.entities.Terminal GetCurrent(string codigoTerminal) => 
            this.Get(codigoTerminal);

        public string GetNomeImpressora(string codigoTerminal) => 
            this.Get(codigoTerminal)?.Impressora;

        public string GetQueryAll(string codigo, string ip)
        {
            string whereClause = string.Empty;
            string str2 = this.Query;
            if (!string.IsNullOrWhiteSpace(codigo))
            {
                whereClause = whereClause + $" and [Codigo] = '{EscapeSql(codigo)}'";
            }
            if (!string.IsNullOrWhiteSpace(ip))
            {
                whereClause = whereClause + $" and [IP] = '{EscapeSql(ip)}'";
            }
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                str2 = string.Format("select * from ({0}) as a where {1}", str2, whereClause.Substring(5));
            }
            return str2;
        }

        public jalriren.entities.TerminalImpressora GetTerminalImpressora(string terminal, string aplicacao)
        {
            // Looks up the printer assignment for one application on one terminal, scoped by the
            // store code from config, the terminal code and the application name.
            string qry = "\r\n                select * \r\n                    from CTerminalAplicativoImpressao a (nolock)\r\n                    where [Terminal.Filial.CodigoLoja] = '" + this._manager.Config.CodLoja + "' \r\n                        and [Terminal.Codigo] = '" + EscapeSql(terminal) + "' \r\n                        and Aplicativo = '" + EscapeSql(aplicacao) + "'\r\n                ";
            TableControl source = this._manager.SqlQuery(qry, null, 0, 0, null, 0, 0, null);
            // Returns null when Manager returns no table; otherwise it returns the first mapped
            // row, or null when nothing matched.
            if (source == null)
            {
                return null;
            }
            return source.DataTable.Select().ToList<DataRow>().Select<DataRow, jalriren.entities.TerminalImpressora>(delegate (DataRow item) {
                return new jalriren.entities.TerminalImpressora { 
                    Terminal = new jalriren.entities.Terminal { 
                        ID = item["Terminal.ID"].ToGuid(), 
                        Codigo = item["Terminal.Codigo"].ToString(), 
                        IP = item["Terminal.IP"].ToString() 
                    }, 
                    CodigoImpressora = item["Impressora"].ToString(), 
                    Impressora = item["NomeImpressora"]?.ToString()?.TrimEnd(new char[0]), 
                    Aplicacao = item["Aplicativo"]?.ToString()?.TrimEnd(new char[0]) 
                };
            }).ToList<jalriren.entities.TerminalImpressora>().FirstOrDefault<jalriren.entities.TerminalImpressora>();
        }

        public void SaveTerminalImpressora(jalriren.entities.TerminalImpressora terminalImpressora)
        {
            // Counts the existing rows for the same store, terminal code and application to choose
            // between update and insert.
            bool flag = this._manager.SqlQueryUniq("\r\n                select count(0) \r\n                    from CTerminalAplicativoImpressao a (nolock)\r\n                    where a.[Terminal.Filial.CodigoLoja] = '" + this._manager.Config.CodLoja + "'\r\n                        and a.[Terminal.Codigo] = '" + EscapeSql(terminalImpressora.Terminal.Codigo) + "'\r\n                        and a.[Aplicativo] = '" + EscapeSql(terminalImpressora.Aplicacao) + "'").ToInt32(0) > 0;
            if (flag)
            {
                object[] objArray1 = new object[11];
                objArray1[0] = "\r\n                    update a set\r\n                        Impressora = ";
                // When ToInt32Nullable gives null for the printer code, the column is assigned to
                // itself and keeps its value. A blank printer name does the same for
                // NomeImpressora.
                objArray1[1] = (terminalImpressora.CodigoImpressora.ToInt32Nullable() != null) ? ("'" + EscapeSql(terminalImpressora.CodigoImpressora) + "'") : "a.Impressora";
                objArray1[2] = ",\r\n                        NomeImpressora = ";
                objArray1[3] = !string.IsNullOrWhiteSpace(terminalImpressora.Impressora) ? ("'" + EscapeSql(terminalImpressora.Impressora) + "'") : "a.NomeImpressora";
                // The update joins the base table to CTerminalAplicativoImpressao by ID so it can
                // filter on the store and terminal code columns exposed there.
                objArray1[4] = " \r\n                        from [TerminalAplicativoImpressao] a\r\n                            join [CTerminalAplicativoImpressao] b (nolock) on a.ID = b.ID\r\n                        where b.[Terminal.Filial.CodigoLoja] = '";
                objArray1[5] = this._manager.Config.CodLoja;
                objArray1[6] = "'\r\n                            and b.[Terminal.Codigo] = '";
                objArray1[7] = EscapeSql(terminalImpressora.Terminal.Codigo);
                objArray1[8] = "' \r\n                            and b.[Aplicativo] = '";
                objArray1[9] = EscapeSql(terminalImpressora.Aplicacao);
                objArray1[10] = "'\r\n                    ";
                string str = string.Concat(objArray1);
                this._manager.SqlExecute(str, null, 0, null, 0, 0);
            }
            else
            {
                // Insert path: the row is linked by Terminal.ID, so the caller must have set the
                // terminal's ID, not only its Codigo. A null printer code or a null Terminal
                // formats as an empty string inside the quotes.
                object[] values = new object[] { terminalImpressora.Terminal?.ID, terminalImpressora.CodigoImpressora?.ToInt32(0), EscapeSql(terminalImpressora.Impressora), EscapeSql(terminalImpressora.Aplicacao) };
                string str2 = string.Format("\r\n                    insert into TerminalAplicativoImpressao(ID, [Terminal.ID], Impressora, NomeImpressora, Aplicativo)\r\n                        select\r\n                            [ID] = newid(), \r\n                            [Terminal.ID] = '{0}',\r\n                            [Impressora] = '{1}',\r\n                            [NomeImpressora] = '{2}',\r\n                            [Aplicativo] = '{3}'\r\n                    ", values);
                this._manager.SqlExecute(str2, null, 0, null, 0, 0);
            }
        }

        /// <summary>
        /// An empty ID gets a new Guid before the SQL is built, so the insert branch always has an
        /// ID to write.
        /// </summary>
        public jalriren.entities.Terminal Save(jalriren.entities.Terminal terminal)
        {
            if (terminal.ID == Guid.Empty)
            {
                terminal.ID = Guid.NewGuid();
            }
            // The type codes are compared after lowering both sides: CadCliente sets
            // IsCustomerTerminal, PreVenda sets IsPresaleTerminal and Consulta sets
            // IsProductTerminal.
            bool flag = terminal.TiposTerminal.Any<jalriren.entities.TipoTerminal>(a => (a.Cod.ToLower() == "CadCliente".ToLower()));
            bool flag2 = terminal.TiposTerminal.Any<jalriren.entities.TipoTerminal>(a => (a.Cod.ToLower() == "PreVenda".ToLower()));
            bool flag3 = terminal.TiposTerminal.Any<jalriren.entities.TipoTerminal>(a => (a.Cod.ToLower() == "Consulta".ToLower()));
            // Positional arguments: indexes 0–7 feed the update and 8–13 the insert, which is why
            // IP, Codigo, the store code and the printer fields appear twice. Reordering either
            // list breaks the placeholders.
            object[] values = new object[] { EscapeSql(terminal.IP), flag, flag2, flag3, EscapeSql(terminal.CodigoImpressora), EscapeSql(terminal.Impressora), this._manager.Config.CodLoja, EscapeSql(terminal.Codigo), terminal.ID, EscapeSql(terminal.IP), EscapeSql(terminal.Codigo), this._manager.Config.CodLoja, EscapeSql(terminal.CodigoImpressora), EscapeSql(terminal.Impressora) };
            // Updates the CashRegister row whose CTerminal entry matches store and code. If no row
            // changed, @@ROWCOUNT is 0 and a new CashRegister is inserted, linked to the
            // BusinessUnit whose object code equals the store code. The flags are written as the
            // text True or False, and only the update writes them.
            string sqlCmd = string.Format("\r\n                update a set \r\n                    IP = '{0}',\r\n                    IsCustomerTerminal = '{1}',\r\n                    IsPresaleTerminal = '{2}',\r\n                    IsProductTerminal = '{3}',\r\n                    PrinterCode = '{4}',\r\n\t\t\t\t\tPrinterName = '{5}'\r\n                    from [CashRegister] a\r\n                        join [CTerminal] b (nolock) on a.[ID] = b.[ID]\r\n                    where b.[Filial.CodigoLoja] = '{6}' \r\n                        and b.[Codigo] = '{7}'\r\n\r\n                if @@ROWCOUNT = 0\r\n                begin\r\n\t                insert into CashRegister \r\n\t\t                (ID, IP, Code, BusinessUnitID, PrinterCode, PrinterName)\r\n\t                values \r\n\t\t                ('{8}', '{9}', '{10}', (select a.id from Businessunit a join object a1 on a1.id = a.id where a1.code = '{11}'),'{12}', '{13}')\r\n                end", values);
            this._manager.SqlExecute(sqlCmd, null, 0, null, 0, 0);
            // Rereads the terminal by code so the caller gets the stored state. The result is null
            // if the code is not visible in the store-scoped Query.
            return this.Get(terminal.Codigo);
        }

        /// <summary>
        /// Every read in this class starts from this query, so all results are limited to the store
        /// in Manager.Config.CodLoja.
        /// </summary>
        public string Query =>
            string.Format("select *\r\n                        from [CTerminal] a\r\n                        where [Filial.CodigoLoja] = '{0}'", this._manager.Config.CodLoja);
    }
}
