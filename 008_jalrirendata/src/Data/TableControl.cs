using System;
using System.Data;

namespace jalriren.data.Data
{
    /// <summary>
    /// A query's result: the DataTable read, and GetColumn on the first row, which is how callers
    /// read single-row queries.
    /// </summary>
    [Serializable]
    public class TableControl
    {
        public TableControl()
            : this(null)
        {
        }

        public TableControl(DataTable dataTable)
        {
            DataTable = dataTable ?? new DataTable();
        }

        public DataTable DataTable { get; private set; }

        public int RecCount
        {
            get { return DataTable.Rows.Count; }
        }

        public bool HasRows
        {
            get { return RecCount > 0; }
        }

        /// <summary>
        /// The column's value on the first row as text (a null value gives ""); null when there are no
        /// rows.
        /// </summary>
        public string GetColumn(string column)
        {
            if (!HasRows)
                return null;
            return Convert.ToString(DataTable.Rows[0][column]);
        }
    }
}
