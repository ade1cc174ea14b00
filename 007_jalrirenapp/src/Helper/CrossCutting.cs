/*
 * Helpers of the dashboard (DashboardController): the JSON answer, the register operators with
 * their terminals (biz.Caixa), the connection string of the terminal panel read from the file
 * that web.config names (ConnectionStringFile), and the stored-procedure call (PainelTerminal)
 * with the mapping of its rows. SQL Server can't be had here, so the terminal panel does not run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using jalriren.app.App_Start;

namespace jalriren.comm.CrossCutting
{
    public static class Json
    {
        public static ActionResult Result(object data)
        {
            return new JsonResult { Data = data, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }

    /// <summary>An operator of a register and the terminal it is open on.</summary>
    public class OperadorVenda
    {
        public int CodigoUsuario { get; set; }
        public int CodigoTerminal { get; set; }
        public string NomeUsuario { get; set; }
    }

    public static class List
    {
        /// <summary>Operator's code and terminal code of each register of the store.</summary>
        public static List<Tuple<string, string>> VendedorOp()
        {
            return jalriren.biz.Caixa.GetCaixas().Where(c => c.Responsavel != null && c.Terminal != null)
                .Select(c => Tuple.Create(c.Responsavel.Codigo, c.Terminal.Codigo)).ToList();
        }

        public static List<OperadorVenda> OperadorVenda()
        {
            return jalriren.biz.Caixa.GetCaixas().Where(c => c.Responsavel != null && c.Terminal != null)
                .Select(c => new OperadorVenda { CodigoUsuario = c.Responsavel.Codigo.ToInt32(), CodigoTerminal = c.Terminal.Codigo.ToInt32(), NomeUsuario = c.Responsavel.Nome }).ToList();
        }
    }

    public static class ConnectionString
    {
        /// <summary>The connection string kept as ASCII text in the file that web.config names (ConnectionStringFile).</summary>
        public static string GetStringFileWithAscii()
        {
            return File.ReadAllText(Path.Combine(ConfigurationManager.P, ConfigurationManager.Get("ConnectionStringFile")), Encoding.ASCII).Trim();
        }
    }
}

namespace jalriren.app
{
    public static class StoredProceduresConstants
    {
        public const string PainelTerminal = "PainelTerminal";
    }

    /// <summary>Period of the terminal panel (procedure PainelTerminal, parameter periodicidadeId).</summary>
    public enum Periodicidade
    {
        Personalizado,
        DiaAnterior,
        Ultimos7Dias,
        Ultimos30Dias,
        YTD
    }

    public static class ConvertStringPeriodoToDatetime
    {
        public static Periodicidade GetPeriodo(string periodo)
        {
            switch ((periodo ?? "").ToUpperInvariant())
            {
                case "DIA ANTERIOR": return Periodicidade.DiaAnterior;
                case "ÚLTIMOS 7 DIAS": return Periodicidade.Ultimos7Dias;
                case "ÚLTIMOS 30 DIAS": return Periodicidade.Ultimos30Dias;
                case "YTD": return Periodicidade.YTD;
                default: return Periodicidade.Personalizado;
            }
        }
    }

    /// <summary>Runs a stored procedure on its own connection with the parameters added.</summary>
    public class StoredProcedureHelper
    {
        readonly SqlConnection _conn;
        readonly List<SqlParameter> _parametros = new List<SqlParameter>();

        public StoredProcedureHelper(SqlConnection conn)
        {
            _conn = conn;
        }

        public StoredProcedureHelper AddParameter(string nome, object valor)
        {
            _parametros.Add(new SqlParameter("@" + nome, valor ?? DBNull.Value));
            return this;
        }

        public DataTable ExecuteDataTable(string procedure)
        {
            if (_conn.State != ConnectionState.Open)
                _conn.Open();
            using (var cmd = new SqlCommand(procedure, _conn) { CommandType = CommandType.StoredProcedure })
            using (var adapter = new SqlDataAdapter(cmd))
            {
                cmd.Parameters.AddRange(_parametros.ToArray());
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }
    }

    public static class DataTableExtensions
    {
        /// <summary>One T per row, each property filled from the column of its name.</summary>
        public static List<T> MyToList<T>(this DataTable table) where T : new()
        {
            var propriedades = typeof(T).GetProperties().Where(p => p.CanWrite && table.Columns.Contains(p.Name)).ToList();
            return table.Rows.Cast<DataRow>().Select(row =>
            {
                var item = new T();
                foreach (var p in propriedades)
                    if (row[p.Name] != DBNull.Value)
                        p.SetValue(item, Convert.ChangeType(row[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                return item;
            }).ToList();
        }
    }
}
