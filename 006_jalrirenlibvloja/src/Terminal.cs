/*
 * Reads and writes store terminals in LOJA_TERMINAIS for the store code in
 * _manager.Config.CodLoja, together with their descriptions and identifiers in ConfigTerminal,
 * their access-type links in LOJA_ACESSO_TERMINAL and their per-application printers in
 * Loja_Terminais_Impressoras. Every statement is built as SQL text, with caller values passed
 * through EscapeSql, and is run by the shared Manager. Filtered reads wrap Query in a subselect
 * built by GetQueryAll. ConvertData maps rows to entities and runs one extra query per row to load
 * that terminal's access types. Save upserts the terminal row, rewrites its access-type links
 * through SaveRelationship, and then rereads the terminal from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using jalriren.entities;
using jalriren.data;
using Data = jalriren.data.Data;

namespace jalriren.libvloja
{
    public class Terminal : ITerminal
    {
        /// <summary>
        /// Runs every statement of this class and supplies the store code that scopes most queries.
        /// </summary>
        Manager _manager;
        public Terminal()
        {
            // Builds its Manager from the current HTTP request, so this constructor needs a live
            // request context.
            _manager = new Manager(HttpContext.Current);
        }

        public Terminal(Manager pManager)
        {
            _manager = pManager;
        }

        public void SaveConfigTerminal(string terminal, string descricao, string identificador)
        {            
            // Update-then-insert upsert: @@ROWCOUNT is 0 after the update when no ConfigTerminal
            // row has this terminal, and only then is the row inserted. A blank identificador is
            // stored as SQL null, not as empty text.
            string Sql =
                @"update ConfigTerminal set Descricao = '" + EscapeSql(descricao) + "', Identificador = " + (string.IsNullOrWhiteSpace(identificador) ? "null" : "'" + EscapeSql(identificador) + "' ") + " where Terminal = '" + EscapeSql(terminal) + @"' 
                        IF @@ROWCOUNT = 0
                        begin 
	                        insert into ConfigTerminal (Descricao, Terminal,Identificador)
	                        select '" + EscapeSql(descricao) + "', '" + EscapeSql(terminal) + "',  " + (string.IsNullOrWhiteSpace(identificador) ? "null" : "'" + EscapeSql(identificador) + "' ") + @" 
                        end";

            _manager.SqlExecute(Sql);
        }

        /// <summary>
        /// Runs GetAllByTerminal once per row, so reading 20 terminals costs 21 queries. A DataRow
        /// holds DBNull rather than null, so the ?. operators do not trigger and a null column
        /// becomes empty text. Descricao and Identificador are not trimmed, unlike the other text
        /// fields.
        /// </summary>
        private List<jalriren.entities.Terminal> ConvertData(Data.TableControl data)
        {
            List<jalriren.entities.Terminal> ret = data.DataTable.Select().ToList().Select(item => new jalriren.entities.Terminal()
            {
                Codigo = item["TERMINAL"]?.ToString()?.TrimEnd(),
                IP = item["IP"]?.ToString()?.TrimEnd(),
                Impressora = item["Impressora"]?.ToString()?.TrimEnd(),
                CodigoImpressora = item["Codigo_Impressora"]?.ToString()?.TrimEnd(),
                TiposTerminal = GetAllByTerminal(item["TERMINAL"].ToString().Trim(), item["CODIGO_FILIAL"].ToString().Trim()),
                TipoAcessoTerminal = item["TIPO_ACESSO_TERMINAL"].ToString().ToGuid(),
                Descricao = item["Descricao"].ToString(),
                Identificador = item["Identificador"].ToString()
            }).ToList();

            return ret;
        }

        /// <summary>
        /// A left join keeps terminals that have no ConfigTerminal row; their description and
        /// identifier come back null. Callers rely on its CODIGO_FILIAL filter to stay within the
        /// current store.
        /// </summary>
        public string Query
        {
            get
            {
                return string.Format(@"
                        SELECT 
	                        a.*, b.descricao, b.Identificador
	                    FROM LOJA_TERMINAIS a  (nolock) 
						left join ConfigTerminal b  (nolock) on a.TERMINAL = b.Terminal
                        WHERE CODIGO_FILIAL = '{0}'", _manager.Config.CodLoja);
            }
        }

        /// <summary>
        /// Has no WHERE clause, so callers append one that starts with " WHERE". A terminal's
        /// TIPO_ACESSO_TERMINAL is a group key that matches ID_LOJA_ACESSO_TERMINAL on every link
        /// row of that terminal.
        /// </summary>
        public static string QueryTerminal
        {
            get
            {
                return string.Format(@"SELECT * FROM ACESSO_TERMINAL at (nolock) 
                        INNER JOIN LOJA_ACESSO_TERMINAL lat (nolock)  ON
                            lat.ID_ACESSO_TERMINAL = at.ID
                        INNER JOIN LOJA_TERMINAIS lt (nolock)  ON
                            lt.TIPO_ACESSO_TERMINAL = lat.ID_LOJA_ACESSO_TERMINAL");
            }
        }

        /// <summary>
        /// Each filter starts with " and ", and Substring(5) cuts that first five-character prefix.
        /// Example: codigo "3" with a blank ip gives " and terminal = '3'", which becomes "select *
        /// from (Query) as a where terminal = '3'". With no filters, Query comes back unchanged.
        /// </summary>
        public string GetQueryAll(string codigo, string ip)
        {
            string ret = Query;
            string additionalWheres = string.Empty;

            if (!String.IsNullOrWhiteSpace(codigo))
                additionalWheres += string.Format(" and terminal = '{0}'", EscapeSql(codigo));
            if (!String.IsNullOrWhiteSpace(ip))
                additionalWheres += string.Format(" and ip = '{0}'", EscapeSql(ip));

            if (!String.IsNullOrWhiteSpace(additionalWheres))
                ret = string.Format("select * from ({0}) as a where {1}", ret, additionalWheres.Substring(5));

            return ret;
        }

        /// <summary>
        /// Returns null when the current store has no terminal with this code.
        /// </summary>
        public jalriren.entities.Terminal Get(string codigo)
        {
            string stmt = string.Format(@"select * from ({0}) as sub where terminal = '{1}'  ", Query, EscapeSql(codigo));
            jalriren.entities.Terminal terminal = ConvertData(_manager.SqlQuery(stmt)).FirstOrDefault();
            return terminal;
        }

        /// <summary>
        /// Finds the terminal that recorded the sale with the exchange's ticket and store. Only
        /// Codigo is filled, and the result is null when no sale matches.
        /// </summary>
        public jalriren.entities.Terminal Get(entities.NFeDevolucao troca)
        {
            string Sql = string.Format("select TERMINAL from loja_venda (nolock) " +
            " where TICKET = '{0}' and CODIGO_FILIAL = '{1}'", EscapeSql(troca.Ticket), EscapeSql(troca.CodigoFilial));
            jalriren.entities.Terminal terminal = _manager.SqlQuery(Sql).DataTable.Select().ToList().Select(item => new jalriren.entities.Terminal()
            {
                Codigo = item["TERMINAL"]?.ToString()?.TrimEnd(),
            }).ToList().FirstOrDefault();
            return terminal;
        }

        /// <summary>
        /// The cast orders codes numerically, so "9" comes before "10". Every terminal code of the
        /// store must convert to int, or SQL Server raises a conversion error.
        /// </summary>
        public List<jalriren.entities.Terminal> GetAll()
        {
            string Sql = string.Format(@"SELECT * , b.descricao, b.Identificador
	                    FROM LOJA_TERMINAIS a  (nolock) 
						left join ConfigTerminal b  (nolock) on a.TERMINAL = b.Terminal WHERE Codigo_Filial = '{0}' Order by cast(a.terminal as int)", _manager.Config.CodLoja);
            List<jalriren.entities.Terminal> terminais = ConvertData(_manager.SqlQuery(Sql));
            return terminais;
        }

        /// <summary>
        /// Same statement as GetAll restricted to one terminal; returns null when it is not found.
        /// </summary>
        public jalriren.entities.Terminal GetCurrent(string codigoTerminal)
        {
            string Sql = string.Format(@"SELECT * , b.descricao, b.Identificador
	                    FROM LOJA_TERMINAIS a  (nolock) 
						left join ConfigTerminal b  (nolock) on a.TERMINAL = b.Terminal  WHERE Codigo_Filial = '{0}' and a.terminal = '{1}' Order by cast(a.terminal as int)", _manager.Config.CodLoja, EscapeSql(codigoTerminal));
            return ConvertData(_manager.SqlQuery(Sql)).FirstOrDefault();
        }

        /// <summary>
        /// Orders by the terminal column as stored, without the int cast that GetAll uses.
        /// </summary>
        public List<jalriren.entities.Terminal> GetAll(string codigo, string ip)
        {
            string sql = GetQueryAll(codigo, ip);
            sql = string.Format(@"select * from ({0}) as sub order by terminal", sql);
            List<jalriren.entities.Terminal> terminais = ConvertData(_manager.SqlQuery(sql));
            return terminais;
        }

        /// <summary>
        /// Sorting, skip and take are applied by Manager.SqlQuery. The filters match Count's, so a
        /// page and its total agree.
        /// </summary>
        public List<jalriren.entities.Terminal> GetAll(string codigo, string ip, string sortExpression, int skip, int take)
        {
            string sql = GetQueryAll(codigo, ip);
            List<jalriren.entities.Terminal> terminais = ConvertData(_manager.SqlQuery(sql, sortExpression.ToDefault("terminal"), skip, take));
            return terminais;
        }

        /// <summary>
        /// Counts the rows of the same filtered statement that the paged GetAll reads.
        /// </summary>
        public int Count(string codigo, string ip)
        {
            string sql = GetQueryAll(codigo, ip);
            int ret = _manager.SqlQueryUniq(string.Format(@"select count(0) from ({0}) subcount", sql)).ToInt32(0);
            return ret;
        }

        /// <summary>
        /// Runs one statement per terminal. A row is inserted only when this store, terminal and
        /// application have none yet, and it starts with empty printer name and code. Existing rows
        /// are left as they are.
        /// </summary>
        public void SaveTerminalImpressora(List<jalriren.entities.Terminal> terminais, string aplicacao)
        {         
            foreach (jalriren.entities.Terminal item in terminais)
            {
                string Sql = @"
                                if not exists(select * from Loja_Terminais_Impressoras (nolock)  where CODIGO_FILIAL = '" + _manager.Config.CodLoja + @"' and TERMINAL = '" + EscapeSql(item.Codigo) +
                                @"' and APLICACAO = '" + EscapeSql(aplicacao) + @"')
                                insert into Loja_Terminais_Impressoras(ID, TERMINAL, IMPRESSORA, CODIGO_IMPRESSORA, APLICACAO,CODIGO_FILIAL)
                                values(NEWID(), '" + EscapeSql(item.Codigo) + "', '', '', '" + EscapeSql(aplicacao) + "', '" + _manager.Config.CodLoja + @"')";
                _manager.SqlExecute(Sql);
            }
        }

        /// <summary>
        /// The SET list takes only the fields that are not blank. The comma is added only when the
        /// IMPRESSORA assignment is already present. Example: Impressora "X" with CodigoImpressora
        /// "" gives "set IMPRESSORA = 'X'". When the update matches no row, the insert stores code
        /// '0'. A null Impressora is inserted as empty text, because EscapeSql returns null and
        /// concatenation writes null as nothing.
        /// </summary>
        public void SaveTerminalImpressora(TerminalImpressora terminalImpressora)
        {         
            string Sql = @"update Loja_Terminais_Impressoras set";

            if (!string.IsNullOrWhiteSpace(terminalImpressora.Impressora))
                Sql += " IMPRESSORA = '" + EscapeSql(terminalImpressora.Impressora) + "' ";

            if (!string.IsNullOrWhiteSpace(terminalImpressora.CodigoImpressora))
            {
                if (Sql.Contains("IMPRESSORA"))
                    Sql += ", ";
                Sql += " CODIGO_IMPRESSORA = '" + EscapeSql(terminalImpressora.CodigoImpressora) + "' ";
            }

            Sql += @" where TERMINAL = '" + EscapeSql(terminalImpressora.Terminal.Codigo) + "' and APLICACAO = '" + EscapeSql(terminalImpressora.Aplicacao) + @"'
                            if (@@ROWCOUNT <= 0)
                                insert into Loja_Terminais_Impressoras(ID, TERMINAL, IMPRESSORA, CODIGO_IMPRESSORA, APLICACAO,CODIGO_FILIAL)
                                values(NEWID(), '" + EscapeSql(terminalImpressora.Terminal.Codigo) + "', '" + EscapeSql(terminalImpressora.Impressora) + "', '" +
                                   (string.IsNullOrEmpty(terminalImpressora.CodigoImpressora) ? "0" : EscapeSql(terminalImpressora.CodigoImpressora)) + "', '" + EscapeSql(terminalImpressora.Aplicacao) + "', '" + _manager.Config.CodLoja + "')";
            _manager.SqlExecute(Sql);
        }

        /// <summary>
        /// Returns the first row for this terminal and application, or null if there is none.
        /// Terminal carries only Codigo, and CodigoImpressora is not trimmed.
        /// </summary>
        public TerminalImpressora GetTerminalImpressora(string terminal, string aplicacao)
        {
            string Sql = @"select * from  Loja_Terminais_Impressoras (nolock) where TERMINAL = '" + EscapeSql(terminal) + "' and APLICACAO = '" + EscapeSql(aplicacao) + "'";
            TerminalImpressora terminalImpressora = _manager.SqlQuery(Sql).DataTable.Select().ToList().Select(item => new TerminalImpressora()
            {
                CodigoImpressora = item["CODIGO_IMPRESSORA"].ToString(),
                Aplicacao = item["APLICACAO"]?.ToString()?.TrimEnd(),
                Impressora = item["IMPRESSORA"]?.ToString()?.TrimEnd(),
                Terminal = new jalriren.entities.Terminal { Codigo = item["TERMINAL"].ToString() },

            }).ToList().FirstOrDefault();

            return terminalImpressora;
        }

        /// <summary>
        /// Placeholders {0} to {4} are store, code, IP, printer name and printer code, shared by
        /// the update and insert branches. The method returns the terminal as reread from the
        /// database, not the object passed in.
        /// </summary>
        public jalriren.entities.Terminal Save(jalriren.entities.Terminal terminal)
        {
            string sql = string.Format(@"
                if exists(select null from loja_terminais (nolock)  where codigo_filial = '{0}' and terminal = '{1}')
                    update loja_terminais set ip = '{2}', impressora = '{3}', codigo_impressora = '{4}' where codigo_filial = '{0}' and terminal = '{1}'
                else
                    insert into loja_terminais (codigo_filial, terminal, ip, impressora, codigo_impressora) values ('{0}', '{1}', '{2}', '{3}', '{4}')
                ", _manager.Config.CodLoja, EscapeSql(terminal.Codigo), EscapeSql(terminal.IP), EscapeSql(terminal.Impressora), EscapeSql(terminal.CodigoImpressora));
            _manager.SqlExecute(sql);
            SaveRelationship(terminal);
            return this.Get(terminal.Codigo);
        }

        /// <summary>
        /// Maps ID to a Guid plus the trimmed NOME and COD, the same mapping that TipoTerminal
        /// uses.
        /// </summary>
        private List<jalriren.entities.TipoTerminal> ConvertDataTipoTerminal(Data.TableControl data)
        {
            List<jalriren.entities.TipoTerminal> ret = data.DataTable.Select().ToList().Select(item => new jalriren.entities.TipoTerminal()
            {
                Codigo = item["ID"].ToString().TrimEnd().ToGuid(),
                Nome = item["NOME"]?.ToString()?.TrimEnd(),
                Cod = item["COD"]?.ToString()?.TrimEnd()
            }).ToList();
            return ret;
        }

        /// <summary>
        /// Reads the access types linked to one terminal. The store filter is added only when
        /// filial is not blank.
        /// </summary>
        private List<jalriren.entities.TipoTerminal> GetAllByTerminal(string terminal, string filial)
        {
            string tipoAcessoTerminalQuery = QueryTerminal;
            string Where = string.Empty;

            Where += string.Format(" WHERE lt.TERMINAL = '{0}'", EscapeSql(terminal));

            if (!String.IsNullOrWhiteSpace(filial))
                Where += string.Format(" and lt.CODIGO_FILIAL = '{0}'", EscapeSql(filial));
            tipoAcessoTerminalQuery += Where;
            return ConvertDataTipoTerminal(_manager.SqlQuery(tipoAcessoTerminalQuery));
        }

        /// <summary>
        /// With an empty TipoAcessoTerminal, a new group Guid is written to the terminal row and to
        /// the entity, and there are no links to delete. Otherwise the group's existing links are
        /// deleted first. Either way, one link per TiposTerminal entry is then inserted, so the
        /// stored set ends up equal to the entity's list. An empty list leaves no links.
        /// </summary>
        public jalriren.entities.Terminal SaveRelationship(jalriren.entities.Terminal terminal) 
        {
            Guid id = Guid.NewGuid();
            if (terminal.TipoAcessoTerminal == Guid.Empty)
            {
                string query = string.Format("update LOJA_TERMINAIS set TIPO_ACESSO_TERMINAL = '{0}' where TERMINAL = '{1}' and CODIGO_FILIAL = '{2}'", id, EscapeSql(terminal.Codigo), _manager.Config.CodLoja);
                _manager.SqlExecute(query);
                terminal.TipoAcessoTerminal = id;
            }
            else 
            {
                DeletarRelacionamento(terminal);
            }
            InserirRelacionamento(terminal);
            return Get(terminal.Codigo);
        }

        /// <summary>
        /// Each link gets a new ID and joins access type item.Codigo to the terminal's group.
        /// TiposTerminal must not be null.
        /// </summary>
        private void InserirRelacionamento(jalriren.entities.Terminal terminal)
        {
            foreach (jalriren.entities.TipoTerminal item in terminal.TiposTerminal)
            {
                var query = string.Format(@"insert into LOJA_ACESSO_TERMINAL (ID, ID_ACESSO_TERMINAL, ID_LOJA_ACESSO_TERMINAL) values ('{0}', '{1}', '{2}')", Guid.NewGuid(), item.Codigo, terminal.TipoAcessoTerminal);
                _manager.SqlExecute(query);
            }
        }

        /// <summary>
        /// Removes every link in the terminal's group, whatever the access type.
        /// </summary>
        private void DeletarRelacionamento(jalriren.entities.Terminal terminal)
        {
            var query = string.Format(@"delete from LOJA_ACESSO_TERMINAL where ID_LOJA_ACESSO_TERMINAL = '{0}'", terminal.TipoAcessoTerminal);
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Returns the single value that SqlQueryUniq reads from the first matching terminal row.
        /// </summary>
        public string GetNomeImpressora(string codigoTerminal)
        {
            var query = string.Format(@"select top(1) impressora from loja_terminais where terminal = '{0}' and filial = '1'", EscapeSql(codigoTerminal), _manager.Config.Terminal);
            return _manager.SqlQueryUniq(query);
        }

        /// <summary>
        /// Same lookup as GetNomeImpressora, reading the printer code instead of the name.
        /// </summary>
        public string GetCodigoImpressora(string codigoTerminal)
        {
            var query = string.Format(@"select top(1) codigo_impressora from loja_terminais where terminal = '{0}' and filial = '1'", EscapeSql(codigoTerminal), _manager.Config.Terminal);
            return _manager.SqlQueryUniq(query);
        }

        /// <summary>
        /// Doubles each single quote, so "d'agua" becomes "d''agua". Null stays null, and both
        /// concatenation and string.Format write it as empty text.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

    }
}
