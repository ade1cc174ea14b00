/*
 * Checks the libvloja sources against the database schema shipped with them, and checks the saving
 * of card operators. The first test builds a new database from schema.sql, scans every .cs file of
 * the layer for string literals, unescapes those that start with SELECT or WITH, puts a value in
 * each placeholder and runs them. Only errors about unknown tables or columns or ambiguous names
 * count as faults; literals joined with + and statements that fail for other reasons are only
 * counted and reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using jalriren.stubs.sqlserver;
using Xunit;
using Xunit.Abstractions;

namespace jalriren.tests
{
    /// <summary>
    /// Every SELECT written in the libvloja layer's source runs on a new database of its shipped schema
    /// without meeting an unknown table or column or an ambiguous name.
    /// </summary>
    public class LibvlojaSchemaTests
    {
        readonly ITestOutputHelper output;
        public LibvlojaSchemaTests(ITestOutputHelper output) { this.output = output; }

        // C# string literals: verbatim/interpolated @"..", $@"..", and regular ".."
        static readonly Regex Literal = new Regex(@"(\$@|@\$|@)""((?:[^""]|"""")*)""|\$?""((?:[^""\\\n]|\\.)*)""");
        /// <summary>
        /// Tested after unescaping, so leading spaces or newlines inside the literal are allowed.
        /// </summary>
        static readonly Regex StartsSelect = new Regex(@"^\s*(select|with)\s", RegexOptions.IgnoreCase);
        static readonly Regex Hole = new Regex(@"\{[^{}]*\}");   // string.Format {0} and $"{expr}": a value
        /// <summary>
        /// The messages the database raises for a schema mismatch; any other failure does not count
        /// as a fault.
        /// </summary>
        static readonly Regex SchemaError = new Regex("no such column|no such table|ambiguous column name", RegexOptions.IgnoreCase);

        [Fact]
        public void EverySelectOfTheLayer_FindsItsTablesAndColumns()
        {
            // Walks up from the test binaries to the folder that holds jalriren.slnx; if no such
            // folder exists up to the root, GetDirectoryName returns null and Path.Combine throws.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "jalriren.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            // A new file name on each run, so runs never share a database.
            var file = Path.Combine(Path.GetTempPath(), "jalriren-schema-" + Guid.NewGuid().ToString("N") + ".db");
            SqlServerStandInFactory.CreateDatabase(file, Path.Combine(root, "006_jalrirenlibvloja", "sql", "schema.sql"));

            int run = 0, concatenated = 0, notRunnable = 0;
            var faults = new List<string>();
            using (var cn = new StandInConnection("Database File=" + file))
            {
                cn.Open();
                foreach (var source in Directory.GetFiles(Path.Combine(root, "006_jalrirenlibvloja", "src"), "*.cs", SearchOption.AllDirectories))
                {
                    var text = File.ReadAllText(source);
                    foreach (Match m in Literal.Matches(text))
                    {
                        // Group 2 is a verbatim literal, where "" stands for one quote; group 3 is
                        // a regular one, whose backslash escapes Regex.Unescape turns into
                        // characters.
                        var sql = m.Groups[2].Success ? m.Groups[2].Value.Replace("\"\"", "\"") : Regex.Unescape(m.Groups[3].Value);
                        if (!StartsSelect.IsMatch(sql)) continue;
                        // The text around the literal, used to tell whether it is part of a +
                        // chain.
                        var before = text.Substring(0, m.Index).TrimEnd();
                        var after = text.Substring(m.Index + m.Length).TrimStart();
                        // A literal joined with + is only part of a statement and cannot run on
                        // its own.
                        if (before.EndsWith("+") || before.EndsWith("+=") || after.StartsWith("+")) { concatenated++; continue; }
                        try
                        {
                            using (var cmd = cn.CreateCommand())
                            {
                                // Every {..} becomes 1, so where ID = {0} runs as where ID = 1.
                                cmd.CommandText = Hole.Replace(sql, "1");
                                // Run only for its errors; no rows are read.
                                cmd.ExecuteNonQuery();
                            }
                            run++;
                        }
                        catch (Exception e) when (SchemaError.IsMatch(e.Message))
                        {
                            // Reports the file, the line (newlines before the literal plus one)
                            // and the message up to its first '['.
                            faults.Add(Path.GetFileName(source) + ":" + (text.Take(m.Index).Count(c => c == '\n') + 1) + ": " + e.Message.Split('[')[0].Trim());
                        }
                        catch (Exception) { notRunnable++; }   // a fragment, or a placeholder that stands for more than a value   // a fragment, or a placeholder that stands for more than a value
                    }
                }
            }
            // Deleted once the using block has closed the connection.
            File.Delete(file);
            output.WriteLine("{0} run, {1} faults; skipped: {2} built by concatenation, {3} not runnable as they are", run, faults.Count, concatenated, notRunnable);
            // The failure message lists every fault found, one per line.
            Assert.True(faults.Count == 0, string.Join(Environment.NewLine, faults));
        }

        // The card operator screen writes Administradoras and reads and clears ADMINISTRADORAS_CARTAO: one store.
        [Fact]
        public void OperadorasCartao_SavedAreListed_AndASaveReplacesThem()
        {
            StoreContext.Open(false);
            var visa = new entities.OperadoraCartao { Id = Guid.NewGuid(), CodigoOperadora = "CIELO", CodigoRede = "5", CodigoBandeira = "VISA", TipoCartao = 1, AceitaParcelamento = true };
            // Saving the same operator twice must leave one row, not two.
            jalriren.biz.Administradora.SaveOperadoraCartao(new List<entities.OperadoraCartao> { visa });
            jalriren.biz.Administradora.SaveOperadoraCartao(new List<entities.OperadoraCartao> { visa });

            // Single fails if the second save added a row instead of replacing the first.
            var salva = jalriren.biz.Administradora.GetAllOperadoraCartao().Single();
            Assert.Equal(visa.Id, salva.Id);
            Assert.Equal("VISA", salva.CodigoBandeira);
            Assert.Equal(1, salva.TipoCartao);
            Assert.True(salva.AceitaParcelamento);
        }
    }
}
