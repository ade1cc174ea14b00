using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using jalriren.biz;
using Xunit;
using Xunit.Abstractions;

namespace jalriren.tests
{
    /// <summary>
    /// Every SELECT of the nativedata layer (queries/nativedata_selects.sql, taken from its source) run on a
    /// new database of the shipped schema: none may meet an unknown table or column or an ambiguous name.
    /// </summary>
    public class NativedataSchemaTests
    {
        readonly ITestOutputHelper output;
        public NativedataSchemaTests(ITestOutputHelper output) { this.output = output; }

        static readonly Regex Placeholder = new Regex(@"\{\?.*?\?\}|\{\d+(:[^}]*)?\}", RegexOptions.Singleline);
        static readonly Regex SchemaError = new Regex(@"no such (table|column)|ambiguous column name|does not belong to table", RegexOptions.IgnoreCase);

        [Fact]
        public void EverySelectOfTheLayerFindsItsTablesAndColumns()
        {
            var manager = Interface.CreateManager(StoreContext.Open(true));
            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "queries", "nativedata_selects.sql"));
            var parts = Regex.Split(text, @"^#### (.*)$", RegexOptions.Multiline);
            int run = 0, skipped = 0, other = 0;
            var failures = new List<string>();
            for (int i = 1; i + 1 < parts.Length; i += 2)
            {
                var sql = parts[i + 1];
                // a value put inside quotes runs as '20260101' (a number, a date, a text); SQL put together by the code (outside quotes) can't be run as it stands
                if (Placeholder.Matches(sql).Cast<Match>().Any(m => sql.Substring(0, m.Index).Count(c => c == '\'') % 2 == 0)) { skipped++; continue; }
                run++;
                try { manager.SqlQuery(Placeholder.Replace(sql, "20260101")); }
                catch (Exception e) when (SchemaError.IsMatch(e.Message)) { failures.Add(parts[i] + ": " + SchemaError.Match(e.Message).Value + " " + e.Message.Split('[')[0]); }
                catch (Exception e) { other++; output.WriteLine(parts[i] + ": " + e.Message.Split('[')[0]); }
            }
            output.WriteLine($"{run} run ({other} stopped by something else than the schema), {skipped} skipped (put together by the code)");
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }
    }
}
