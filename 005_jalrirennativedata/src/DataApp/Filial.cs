/*
 * Looks up the [migrate.chavecliente] column of the businessunit row whose storecode matches the
 * given store code, doubling single quotes before placing it in the SQL.
 */
using jalriren.nativedata.DataApp.Data;
using System;
using System.Linq;

namespace jalriren.nativedata.DataApp
{
    public class Filial
    {
        private Connection Connection;

        public Filial()
        {
            this.Connection = new Connection();
        }

        public string GetChaveCliente(string codFilial)
        {
            var sql = "select [migrate.chavecliente], * from businessunit where storecode = '" + codFilial?.Replace("'", "''") + "'";
            return Connection.SqlQueryUniq(sql);
        }
    }
}
