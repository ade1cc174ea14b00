/*
 * Checks the shared conversion extensions and the DataQuery builder, which turn values into SQL
 * text and read row values back. The first test sets a culture with comma decimals and restores it
 * in finally, so no later test runs under it.
 */
using System;
using System.Globalization;
using System.Threading;
using jalriren.data.Data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The conversions every data layer builds its SQL and reads its rows with.
    /// </summary>
    public class ConversionRulesTests
    {
        [Fact]
        public void SqlLiterals_DoNotDependOnTheStoreCulture()
        {
            var before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                // Under pt-BR the comma is the decimal separator, so these expected strings hold
                // only if the literals are written with fixed invariant formatting.
                Assert.Equal("2026-03-01 14:05:09.000", new DateTime(2026, 3, 1, 14, 5, 9).ToSqlString());
                Assert.Equal("1234.5", 1234.5m.ToSqlString());
                // Parsing accepts both forms: "1.234,56" reads as 1234.56 with the dot as group
                // separator, and "12.5" below still reads as 12.5.
                Assert.Equal(1234.56m, "1.234,56".ToDecimal());
                Assert.Equal(12.5m, "12.5".ToDecimal());
            }
            finally { Thread.CurrentThread.CurrentCulture = before; }
        }

        [Fact]
        public void RowValues_FallBackToTheDefault()
        {
            // DBNull, an unparsable string and null each yield the default (0, the given 7, or
            // null), and ".T."/".F." are read as true/false even when the default says otherwise.
            Assert.Equal(0, DBNull.Value.ToInt32());
            Assert.Equal(7, "x".ToInt32(7));
            Assert.Null(((object)null).ToDateTimeNullable());
            Assert.True(".T.".ToBoolean());
            Assert.False(".F.".ToBoolean(true));
        }

        [Fact]
        public void SearchKeys_EscapeQuotes()
        {
            // The quote is doubled, the run of two spaces becomes one %, and the whole key is
            // wrapped in %.
            Assert.Equal("%d''avila%silva%", "d'avila  silva".ToSqlSearchKey());
            Assert.Equal("'a','o''b'", new[] { "a", "o'b" }.GetStringAsInClause());
        }

        [Fact]
        public void DataQuery_WritesKeysIntoInsertOnly()
        {
            var q = new DataQuery("CLIENTES");
            q.AddColumnItem(new PairColumnValue("ID", 5, true));
            q.AddColumnItem(new PairColumnValue("NOME", "O'Hara"));
            q.AddWhereItem(new PairColumnValue("ID", 5));
            // ID is flagged as a key (third argument true), so it appears in the insert but not in
            // the update's set list; the update takes ID only from the where item.
            Assert.Equal("insert into [CLIENTES] ([ID], [NOME]) values (5, 'O''Hara')", q.InsertString());
            Assert.Equal("update [CLIENTES] set [NOME] = 'O''Hara' where [ID] = 5", q.UpdateString());
        }
    }
}
