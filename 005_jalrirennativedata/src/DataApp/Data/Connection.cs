/*
 * Wraps a DataConnection created with each instance and passes SQL text to it, returning query
 * results as TableControl objects; the paged overload wraps the caller's SQL in a row_number
 * window before delegating.
 */
using jalriren.data.Data;

namespace jalriren.nativedata.DataApp.Data
{
	public class Connection
    {
        public DataConnection DataConnection;
        
        public Connection()
        {
            this.DataConnection = new DataConnection();
        }

        public TableControl SqlQuery(string pQuery)
        {
            return new TableControl(this.DataConnection.SqlQuery(pQuery));
        }

        public TableControl SqlQuery(string commandtext, string sortexpression, int skip, int take)
        {
            // A sort expression is required because row_number() needs an order; blank or
            // whitespace input throws before any query runs.
            if (string.IsNullOrWhiteSpace(sortexpression))
                throw new System.ApplicationException("A ordem para pesquisa paginada é obrigatória");

            // Numbers rows from 1 by the sort and keeps skip+1 through skip+take, so skip 20, take
            // 10 returns rows 21 to 30.
            commandtext = $@"select *
                    from (
                        select row_number() over (order by {sortexpression}) as [row_number], *
                        from ({commandtext}) as innercur
                        ) as cur
                    where [row_number] between {skip} + 1 and {skip} + {take}
                        order by [row_number]";

            var result = new TableControl(this.DataConnection.SqlQuery(commandtext));

            return result;
        }

        public string SqlQueryUniq(string pQuery)
        {
            return this.DataConnection.SqlQueryUniq(pQuery);
        }

        public int SqlExecute(string pQuery)
        {
            try
            {
                return this.DataConnection.SqlExecute(pQuery);
            }
            catch (System.Exception e)
            {
                // Failures are rethrown as DataAccessLayerException carrying the original message.
                throw new System.DataAccessLayerException(e.Message);
            }
        }
    }
}
