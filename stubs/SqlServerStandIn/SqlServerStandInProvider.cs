// Stand-in for SQL Server (which can't be had here): an ADO.NET provider registered under the invariant
// name "Jalriren.SqlServerStandIn" that runs the T-SQL the data layers send on a SQLite file through
// Mono.Data.Sqlite. Each batch is parsed with ScriptDom and run by TSqlBatch (TSqlBatch.cs).
//
// Connection string: "Database File=<file>.db[;Schema=<schema.sql>]" ("Data Source=<file>.db" is read when
// Database File is absent). |DataDirectory| is expanded. SQL Server keys (Data Source when Database File is
// given, Initial Catalog, User ID, Password, Workstation ID, ...) are accepted and ignored.
// When the file does not exist yet and Schema names a T-SQL script, the script is run on the new file.
// Stored procedures that a script creates (CREATE PROCEDURE) are kept as text in the table sys_procedures and
// run by EXEC; OBJECT_ID(name[, 'P']) and sys.objects see them. Scalar functions (CREATE FUNCTION) are kept in
// sys_functions and run where a query calls them (dbo.name(...)).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace jalriren.stubs.sqlserver
{
    /// <summary>
    /// Hands out the connection, command, parameter and adapter types below: a connection opens a
    /// SQLite file, and each command text, stored-procedure calls included, runs through a
    /// TSqlBatch built on that connection, whose results the command reads back only after the
    /// whole batch has run. Unlike SqlClientFactory, CreateConnectionStringBuilder gives a plain
    /// DbConnectionStringBuilder, not a SqlConnectionStringBuilder.
    /// </summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public const string InvariantName = "Jalriren.SqlServerStandIn";
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }

        /// <summary>Creates an empty database file from a T-SQL schema script (the same one the layer ships).</summary>
        public static void CreateDatabase(string file, string schemaFile)
        {
            using (var cn = new StandInConnection("Database File=" + file))
            {
                cn.Open();
                cn.RunScript(File.ReadAllText(schemaFile));
            }
        }
    }

    public sealed class StandInConnection : DbConnection
    {
        string connectionString = "", file, schema;
        internal SqliteConnection Inner;
        internal int TranDepth;
        internal StandInTransaction AdoTransaction;
        internal Dictionary<string, string> ColumnTypes;   // column name -> declared type, over all tables

        public StandInConnection() { }
        public StandInConnection(string cs) { ConnectionString = cs; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
                file = Get(b, "Database File") ?? Get(b, "Data Source") ?? Get(b, "DataSource");
                schema = Get(b, "Schema");
            }
        }

        static string Get(DbConnectionStringBuilder b, string key)
        {
            object v;
            if (!b.TryGetValue(key, out v) || v == null) return null;
            var s = v.ToString();
            if (s.Contains("|DataDirectory|"))
            {
                var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                s = s.Replace("|DataDirectory|", dir.TrimEnd('/', '\\') + Path.DirectorySeparatorChar);
            }
            return s;
        }

        public override string Database { get { return Path.GetFileNameWithoutExtension(file ?? ""); } }
        public override string DataSource { get { return file; } }
        /// <summary>
        /// Reports the SQLite version, and gives "SQLite " on a closed connection, where
        /// SqlConnection.ServerVersion gives the SQL Server version and throws when the connection
        /// is closed.
        /// </summary>
        public override string ServerVersion { get { return "SQLite " + (Inner != null ? Inner.ServerVersion : ""); } }
        public override ConnectionState State { get { return Inner != null && Inner.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed; } }
        /// <summary>
        /// Does nothing, unlike SqlConnection.ChangeDatabase, which switches to the named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { }

        public override void Open()
        {
            if (State == ConnectionState.Open) return;
            if (string.IsNullOrEmpty(file)) throw new InvalidOperationException("SqlServerStandIn: the connection string names no Database File (SQLite file).");
            SqlFunctions.Register();
            bool novo = file != ":memory:" && !File.Exists(file);
            Inner = new SqliteConnection("Data Source=" + file + ";Version=3;BinaryGUID=False;DateTimeFormat=ISO8601");
            Inner.Open();
            Raw("PRAGMA busy_timeout = 30000; PRAGMA case_sensitive_like = 0;" +
                "CREATE TABLE IF NOT EXISTS sys_extended_properties (class int DEFAULT 0, major_id int DEFAULT 0, minor_id int DEFAULT 0, name varchar(128) COLLATE TSQL_CI, value varchar(7500));" +
                // stored procedures of the schema script (CREATE PROCEDURE): their T-SQL text, run by EXEC (TSqlBatch.RunProcedure)
                "CREATE TABLE IF NOT EXISTS sys_procedures (name varchar(128) COLLATE TSQL_CI PRIMARY KEY, definition text);" +
                // scalar SQL functions of the schema script (CREATE FUNCTION): their T-SQL text, run by their calls (TSqlBatch.CallFunction)
                "CREATE TABLE IF NOT EXISTS sys_functions (name varchar(128) COLLATE TSQL_CI PRIMARY KEY, definition text);" +
                "CREATE TEMP VIEW IF NOT EXISTS sys_tables AS SELECT name COLLATE TSQL_CI AS name, rowid AS object_id FROM main.sqlite_master WHERE type = 'table';" +
                "CREATE TEMP VIEW IF NOT EXISTS sys_views AS SELECT name COLLATE TSQL_CI AS name, rowid AS object_id FROM main.sqlite_master WHERE type = 'view';" +
                "CREATE TEMP VIEW IF NOT EXISTS sys_columns AS SELECT p.name COLLATE TSQL_CI AS name, m.rowid AS object_id FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view');" +
                "CREATE TEMP VIEW IF NOT EXISTS sys_objects AS SELECT name COLLATE TSQL_CI AS name, rowid AS object_id, rowid AS id, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END AS xtype, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END AS type FROM main.sqlite_master" +
                " UNION ALL SELECT name, -rowid, -rowid, 'P', 'P' FROM main.sys_procedures UNION ALL SELECT name, -1000000 - rowid, -1000000 - rowid, 'FN', 'FN' FROM main.sys_functions;" +
                "CREATE TEMP VIEW IF NOT EXISTS sysobjects AS SELECT * FROM sys_objects;");
            if (novo && !string.IsNullOrEmpty(schema)) RunScript(File.ReadAllText(schema));
        }

        internal void Raw(string sql)
        {
            using (var c = Inner.CreateCommand()) { c.CommandText = sql; c.ExecuteNonQuery(); }
        }

        internal void RunScript(string tsql)
        {
            new TSqlBatch(this, null).Run(tsql);
            ColumnTypes = null;
        }

        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<long, Dictionary<string, string>>> typeCache =
            new System.Collections.Concurrent.ConcurrentDictionary<string, Tuple<long, Dictionary<string, string>>>();

        internal Dictionary<string, string> GetColumnTypes()
        {
            if (ColumnTypes != null) return ColumnTypes;
            long version;
            using (var c = Inner.CreateCommand()) { c.CommandText = "PRAGMA main.schema_version"; version = Convert.ToInt64(c.ExecuteScalar()); }
            Tuple<long, Dictionary<string, string>> cached;
            if (typeCache.TryGetValue(file, out cached) && cached.Item1 == version) return ColumnTypes = cached.Item2;
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var c = Inner.CreateCommand())
            {
                c.CommandText = "SELECT p.name, p.type FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND p.type <> ''";
                using (var r = c.ExecuteReader())
                    while (r.Read()) if (!map.ContainsKey(r.GetString(0))) map[r.GetString(0)] = r.GetString(1);
            }
            typeCache[file] = Tuple.Create(version, map);
            return ColumnTypes = map;
        }

        public override void Close()
        {
            if (Inner != null) { Inner.Dispose(); Inner = null; }
            TranDepth = 0; AdoTransaction = null;
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // A closed connection is opened here, where SqlConnection.BeginTransaction throws
            // InvalidOperationException; the isolation level is only stored, never applied.
            if (State != ConnectionState.Open) Open();
            Raw("BEGIN");
            return AdoTransaction = new StandInTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }
        protected override DbProviderFactory DbProviderFactory { get { return SqlServerStandInFactory.Instance; } }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        StandInConnection cn; readonly IsolationLevel level; bool done;
        internal StandInTransaction(StandInConnection cn, IsolationLevel level) { this.cn = cn; this.level = level; }
        public override IsolationLevel IsolationLevel { get { return level; } }
        protected override DbConnection DbConnection { get { return cn; } }
        public override void Commit() { End("COMMIT"); }
        public override void Rollback() { End("ROLLBACK"); }
        void End(string sql)
        {
            // A second Commit or Rollback does nothing here, where SqlTransaction throws
            // InvalidOperationException once the transaction has completed.
            if (done) return;
            done = true;
            if (cn.Inner != null) try { cn.Raw(sql); } catch (SqliteException) { } // a T-SQL ROLLBACK may have ended it already
            cn.AdoTransaction = null; cn.TranDepth = 0;
        }
        protected override void Dispose(bool disposing) { if (disposing && !done) Rollback(); base.Dispose(disposing); }
    }

    public sealed class StandInCommand : DbCommand
    {
        readonly StandInParameterCollection parameters = new StandInParameterCollection();
        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never applied, unlike SqlCommand, where it limits how long a command may run.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        /// <summary>
        /// Empty, unlike SqlCommand.Cancel, which tries to stop a running command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        TSqlBatch Batch()
        {
            var cn = Connection as StandInConnection;
            if (cn == null) throw new InvalidOperationException("SqlServerStandIn: the command has no connection.");
            if (cn.State != ConnectionState.Open) throw new InvalidOperationException("SqlServerStandIn: the connection is not open.");
            return new TSqlBatch(cn, parameters.Items);
        }

        string Text()
        {
            if (CommandType == CommandType.StoredProcedure)
                return "EXEC " + CommandText + " " + string.Join(", ", parameters.Items.Select(p => Name(p) + " = " + Name(p)));
            return CommandText;
        }
        static string Name(DbParameter p) { return p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName; }

        public override int ExecuteNonQuery()
        {
            // Gives the sum of the row counts of the statements run through SQLite, so a batch of
            // only SELECTs gives 0 where SqlCommand.ExecuteNonQuery gives -1.
            var b = Batch(); b.Run(Text()); return b.RowsAffected;
        }

        public override object ExecuteScalar()
        {
            var b = Batch(); b.Run(Text());
            var t = b.Results.FirstOrDefault();
            return t != null && t.Rows.Count > 0 && t.Columns.Count > 0 ? t.Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var b = Batch(); b.Run(Text());
            var r = new DataTableReader(b.Results.Count > 0 ? b.Results.ToArray() : new[] { new DataTable() });
            return r;
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        /// <summary>
        /// DbType and Size are never read: values are bound by their CLR type, where SqlParameter
        /// converts the value by its declared type.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        internal readonly List<DbParameter> Items = new List<DbParameter>();
        public override int Count { get { return Items.Count; } }
        public override object SyncRoot { get { return Items; } }
        public override int Add(object value) { Items.Add((DbParameter)value); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { Items.Clear(); }
        public override bool Contains(object value) { return Items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
        public override int IndexOf(object value) { return Items.IndexOf((DbParameter)value); }
        public override int IndexOf(string name)
        {
            var n = (name ?? "").TrimStart('@');
            return Items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), n, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { Items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { Items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { Items.RemoveAt(index); }
        public override void RemoveAt(string name) { var i = IndexOf(name); if (i >= 0) Items.RemoveAt(i); }
        protected override DbParameter GetParameter(int index) { return Items[index]; }
        /// <summary>
        /// An unknown name gives null here, and the setter below adds the parameter, where
        /// SqlParameterCollection throws IndexOutOfRangeException in both cases.
        /// </summary>
        protected override DbParameter GetParameter(string name) { var i = IndexOf(name); return i >= 0 ? Items[i] : null; }
        protected override void SetParameter(int index, DbParameter value) { Items[index] = value; }
        protected override void SetParameter(string name, DbParameter value) { var i = IndexOf(name); if (i >= 0) Items[i] = value; else Items.Add(value); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
        public StandInDataAdapter() { }
        public StandInDataAdapter(DbCommand selectCommand) { SelectCommand = selectCommand; }
    }
}
