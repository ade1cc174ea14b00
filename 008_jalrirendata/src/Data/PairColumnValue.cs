using System;
using System.Text;

namespace jalriren.data.Data
{
    /// <summary>
    /// A column and its value. In a DataQuery it is a column of the insert/update or an item of the
    /// where; given to DataConnection it is a command parameter (@Column).
    /// </summary>
    [Serializable]
    public class PairColumnValue
    {
        public PairColumnValue(string column, object value)
            : this(column, value, false)
        {
        }

        /// <param name="key">Key column: written by the insert, left out of the update's set.</param>
        public PairColumnValue(string column, object value, bool key)
        {
            Column = column?.Trim();
            Value = value;
            Key = key;
        }

        /// <summary>Column name, trimmed (callers pad the names with spaces to line them up).</summary>
        public string Column { get; private set; }

        public object Value { get; private set; }

        public bool Key { get; private set; }

        /// <summary>
        /// Command parameter name: @ and the column, with anything not a letter, digit or _ turned
        /// into _.
        /// </summary>
        public string ParameterName
        {
            get
            {
                var nome = new StringBuilder("@");
                foreach (char c in (Column ?? string.Empty).TrimStart('@'))
                    nome.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
                return nome.ToString();
            }
        }
    }
}
