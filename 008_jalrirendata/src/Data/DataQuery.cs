using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace jalriren.data.Data
{
    /// <summary>
    /// Builds the insert and the update of one table from column/value pairs. Key columns
    /// (PairColumnValue.Key) go into the insert and stay out of the update's set; the where comes
    /// from the AddWhereItem items.
    /// The texts go to SqlExecute as they are, and callers join several of them into one batch
    /// (string.Format), often with the same columns, so the values are written as SQL literals
    /// (quotes doubled) rather than as parameters.
    /// </summary>
    [Serializable]
    public class DataQuery
    {
        [Serializable]
        private class WhereItem
        {
            public PairColumnValue Pair;
            public Conditional Conditional;
            public Logical Logical;
        }

        private readonly List<PairColumnValue> _columns = new List<PairColumnValue>();
        private readonly List<WhereItem> _where = new List<WhereItem>();

        public DataQuery(string table)
        {
            Table = table?.Trim();
        }

        public string Table { get; private set; }

        public void AddColumnItem(PairColumnValue item)
        {
            _columns.Add(item);
        }

        public void AddWhereItem(PairColumnValue item)
        {
            AddWhereItem(item, Conditional.Equal, Logical.And);
        }

        public void AddWhereItem(PairColumnValue item, Conditional conditional)
        {
            AddWhereItem(item, conditional, Logical.And);
        }

        /// <param name="logical">How this item joins the next item of the where.</param>
        public void AddWhereItem(PairColumnValue item, Conditional conditional, Logical logical)
        {
            _where.Add(new WhereItem { Pair = item, Conditional = conditional, Logical = logical });
        }

        public string InsertString()
        {
            return string.Format("insert into {0} ({1}) values ({2})",
                QuoteName(Table),
                string.Join(", ", _columns.Select(c => QuoteName(c.Column))),
                string.Join(", ", _columns.Select(c => ToSqlLiteral(c.Value))));
        }

        public string UpdateString()
        {
            var set = _columns.Where(c => !c.Key).ToList();
            // Keys only: the update keeps them, and the rows affected still tell whether the row exists.
            var sets = set.Count > 0
                ? set.Select(c => QuoteName(c.Column) + " = " + ToSqlLiteral(c.Value))
                : _columns.Select(c => QuoteName(c.Column) + " = " + QuoteName(c.Column));
            return string.Format("update {0} set {1}{2}", QuoteName(Table), string.Join(", ", sets), WhereString());
        }

        private string WhereString()
        {
            if (_where.Count == 0)
                return string.Empty;

            var where = new StringBuilder(" where ");
            for (int i = 0; i < _where.Count; i++)
            {
                if (i > 0)
                    where.Append(_where[i - 1].Logical == Logical.Or ? " or " : " and ");
                where.Append(Condition(_where[i]));
            }
            return where.ToString();
        }

        private static string Condition(WhereItem item)
        {
            var column = QuoteName(item.Pair.Column);
            var value = item.Pair.Value;
            bool isNull = value == null || value is DBNull;

            switch (item.Conditional)
            {
                case Conditional.Null:
                    return column + " is null";
                case Conditional.NotNull:
                    return column + " is not null";
                case Conditional.NotEqual:
                    return isNull ? column + " is not null" : column + " <> " + ToSqlLiteral(value);
                case Conditional.Bigger:
                    return column + " > " + ToSqlLiteral(value);
                case Conditional.BiggerEqual:
                    return column + " >= " + ToSqlLiteral(value);
                case Conditional.Smaller:
                    return column + " < " + ToSqlLiteral(value);
                case Conditional.SmallerEQual:
                    return column + " <= " + ToSqlLiteral(value);
                default:
                    return isNull ? column + " is null" : column + " = " + ToSqlLiteral(value);
            }
        }

        private static string QuoteName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.StartsWith("["))
                return name;
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Writes a value as an SQL literal: text in quotes (quotes doubled), numbers with a point,
        /// dates in ISO 8601, bool as 1/0, null as null.
        /// </summary>
        public static string ToSqlLiteral(object value)
        {
            if (value == null || value is DBNull)
                return "null";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is DateTime)
                return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (value is DateTimeOffset)
                return "'" + ((DateTimeOffset)value).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture) + "'";
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            if (value is byte[])
                return "0x" + BitConverter.ToString((byte[])value).Replace("-", string.Empty);
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
}
