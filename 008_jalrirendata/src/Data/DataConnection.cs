using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace jalriren.data.Data
{
    /// <summary>
    /// The session's database connection. Each command opens a connection through DbProviderFactories
    /// with the providerName and connection string of "DefaultConnection" in the config; the server,
    /// database, user, password and workstation given in the properties (Session.Start) are written
    /// over that string.
    /// </summary>
    [Serializable]
    public class DataConnection
    {
        public const string ConnectionName = "DefaultConnection";
        private const string DefaultProvider = "System.Data.SqlClient";

        public string WorkStationId { get; set; }
        public string DataSource { get; set; }
        public string InitialCatalog { get; set; }
        public string UserId { get; set; }
        public string UserPassword { get; set; }

        private static ConnectionStringSettings Settings
        {
            get
            {
                var settings = ConfigurationManager.ConnectionStrings[ConnectionName];
                if (settings == null)
                    throw new DataAccessLayerException("Não foi possível encontrar a string de conexão para " + ConnectionName + ".");
                return settings;
            }
        }

        private static DbProviderFactory Factory
        {
            get
            {
                var provider = Settings.ProviderName;
                return DbProviderFactories.GetFactory(string.IsNullOrWhiteSpace(provider) ? DefaultProvider : provider);
            }
        }

        /// <summary>The configured string with the properties given written over it.</summary>
        public string ConnectionString
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = Settings.ConnectionString };
                Set(builder, "Data Source", DataSource);
                Set(builder, "Initial Catalog", InitialCatalog);
                Set(builder, "User ID", UserId);
                Set(builder, "Password", UserPassword);
                Set(builder, "Workstation ID", WorkStationId);
                return builder.ConnectionString;
            }
        }

        private static void Set(DbConnectionStringBuilder builder, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                builder[key] = value;
        }

        private DbConnection Open()
        {
            var connection = Factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>Whether a connection opens with the data given.</summary>
        public bool IsValid()
        {
            try
            {
                using (Open())
                    return true;
            }
            catch
            {
                return false;
            }
        }

        #region query methods

        public DataTable SqlQuery(string commandtext)
        {
            return SqlQuery(commandtext, null, 0, 0, null, 0, 0, null);
        }

        /// <summary>
        /// Paged query: skips skip rows and returns at most take, in sortexpression order. With take 0
        /// it returns all rows (in sortexpression order when given).
        /// </summary>
        public DataTable SqlQuery(string commandtext, string sortexpression, int skip, int take)
        {
            return SqlQuery(commandtext, sortexpression, skip, take, null, 0, 0, null);
        }

        /// <summary>Query with parameters: each PairColumnValue becomes @Column.</summary>
        public DataTable SqlQuery(string commandtext, params PairColumnValue[] parameters)
        {
            return SqlQuery(commandtext, null, 0, 0, parameters, 0, 0, null);
        }

        /// <summary>The query's first take rows.</summary>
        public DataTable SqlQuery(string commandtext, int take)
        {
            using (var connection = Open())
            using (var command = CreateCommand(connection, null, commandtext, null, 0, 0))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                new DataReaderLoader().Load(table, reader, take);
                return table;
            }
        }

        /// <summary>
        /// Query with parameters (each PairColumnValue becomes @Column), command timeout (0: the
        /// provider's), command type (0: text) and transaction (null: a connection of its own).
        /// </summary>
        public DataTable SqlQuery(string commandtext, string sortexpression, int skip, int take,
            IEnumerable<PairColumnValue> parameters, int commandTimeout, CommandType commandType, DbTransaction transaction)
        {
            if (take > 0 || skip > 0)
            {
                if (string.IsNullOrWhiteSpace(sortexpression))
                    throw new ApplicationException("A ordem para pesquisa paginada é obrigatória");

                commandtext = string.Format(@"select *
                    from (
                        select row_number() over (order by {0}) as [row_number], *
                        from ({1}) as innercur
                        ) as cur
                    where [row_number] between {2} + 1 and {2} + {3}
                        order by [row_number]", sortexpression, commandtext, skip, take > 0 ? take : int.MaxValue - skip);
            }
            else if (!string.IsNullOrWhiteSpace(sortexpression))
            {
                commandtext = string.Format("select * from ({0}) as cur order by {1}", commandtext, sortexpression);
            }

            return Run(transaction, connection =>
            {
                using (var command = CreateCommand(connection, transaction, commandtext, parameters, commandTimeout, commandType))
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    new DataReaderLoader().Load(table, reader, 0);
                    return table;
                }
            });
        }

        /// <summary>First column of the first row as text; null when there is no row or no value.</summary>
        public string SqlQueryUniq(string commandtext)
        {
            return SqlQueryUniq(commandtext, null);
        }

        public string SqlQueryUniq(string commandtext, params PairColumnValue[] parameters)
        {
            return SqlQueryUniq(commandtext, (IEnumerable<PairColumnValue>)parameters);
        }

        public string SqlQueryUniq(string commandtext, IEnumerable<PairColumnValue> parameters)
        {
            return Run(null, connection =>
            {
                using (var command = CreateCommand(connection, null, commandtext, parameters, 0, 0))
                {
                    var value = command.ExecuteScalar();
                    return value == null || value is DBNull ? null : Convert.ToString(value);
                }
            });
        }

        /// <summary>Runs the command and returns the number of rows affected.</summary>
        public int SqlExecute(string commandtext)
        {
            return SqlExecute(commandtext, null, 0, null, 0, 0);
        }

        public int SqlExecute(string commandtext, params PairColumnValue[] parameters)
        {
            return SqlExecute(commandtext, parameters, 0, null, 0, 0);
        }

        /// <summary>
        /// Runs a command with parameters (each PairColumnValue becomes @Column), command timeout (0: the
        /// provider's), transaction (null: a connection of its own) and command type (0: text); when the
        /// database refuses it (DbException) it runs it again, up to retries times.
        /// </summary>
        public int SqlExecute(string commandtext, IEnumerable<PairColumnValue> parameters, int commandTimeout,
            DbTransaction transaction, CommandType commandType, int retries)
        {
            for (int tentativa = 0; ; tentativa++)
            {
                try
                {
                    return Run(transaction, connection =>
                    {
                        using (var command = CreateCommand(connection, transaction, commandtext, parameters, commandTimeout, commandType))
                            return command.ExecuteNonQuery();
                    });
                }
                catch (DbException) when (tentativa < retries)
                {
                }
            }
        }

        #endregion query methods

        private T Run<T>(DbTransaction transaction, Func<DbConnection, T> work)
        {
            if (transaction != null)
                return work(transaction.Connection);
            using (var connection = Open())
                return work(connection);
        }

        private static DbCommand CreateCommand(DbConnection connection, DbTransaction transaction, string commandtext,
            IEnumerable<PairColumnValue> parameters, int commandTimeout, CommandType commandType)
        {
            var command = connection.CreateCommand();
            command.CommandText = commandtext;
            command.CommandType = commandType == 0 ? CommandType.Text : commandType;
            if (transaction != null)
                command.Transaction = transaction;
            if (commandTimeout > 0)
                command.CommandTimeout = commandTimeout;
            if (parameters != null)
            {
                foreach (var pair in parameters)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = pair.ParameterName;
                    parameter.Value = pair.Value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        /// <summary>
        /// Loads a reader's rows into a DataTable (at most maxRows; 0: all), as DataAdapter.Fill does:
        /// the columns only, no keys or constraints taken from the schema.
        /// </summary>
        private sealed class DataReaderLoader : DataAdapter
        {
            public int Load(DataTable table, IDataReader reader, int maxRows)
            {
                return Fill(new[] { table }, reader, 0, maxRows);
            }
        }
    }
}
