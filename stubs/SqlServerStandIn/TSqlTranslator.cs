// Part of the SQL Server stand-in (see SqlServerStandInProvider.cs): rewrites the T-SQL of one parsed
// script into SQLite text. Edits are kept per token of ScriptDom's token stream; Emit(range) renders
// a range with every edit inside it, so statement-level rewrites (TSqlBatch) can reuse sub-ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace jalriren.stubs.sqlserver
{
    sealed class TSqlTranslator : TSqlFragmentVisitor
    {
        readonly IList<TSqlParserToken> toks;
        readonly string[] text, post;
        readonly Dictionary<int, List<Tuple<int, Func<string>>>> repl = new Dictionary<int, List<Tuple<int, Func<string>>>>();
        readonly HashSet<Func<string>> active = new HashSet<Func<string>>();
        readonly Dictionary<string, string> columnTypes;

        // words T-SQL allows as plain names that SQLite reserves
        static readonly HashSet<string> SqliteKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "LIMIT", "OFFSET", "GLOB", "REGEXP", "NOTNULL", "INDEXED", "TEMP", "VACUUM", "PRAGMA", "RETURNING", "ATTACH", "DETACH", "ISNULL" };

        // SQL functions called dbo.name(...) that the stand-in itself gives (SqlFunctions); any other is a user function (tsql_udf)
        static readonly HashSet<string> BuiltInUserFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "validagtin" };

        static readonly Regex DateTimeLiteral = new Regex(@"^'\d{8} \d\d:\d\d(:\d\d(\.\d{1,3})?)?'$");
        static readonly Regex IsoTLiteral = new Regex(@"^'\d{4}-\d\d-\d\dT\d\d:\d\d(:\d\d(\.\d{1,7})?)?'$");
        static readonly Regex DateLiteral = new Regex(@"^'\d{8}'$");
        static readonly Regex IsoDateLiteral = new Regex(@"^'\d{4}-\d\d-\d\d( \d\d:\d\d(:\d\d(\.\d{1,7})?)?)?'$");

        // runs a call of a user scalar function and gives the SQL text of its value (set by TSqlBatch)
        public Func<FunctionCall, string> UserFunction;

        public TSqlTranslator(IList<TSqlParserToken> tokens, Dictionary<string, string> columnTypes)
        {
            toks = tokens;
            this.columnTypes = columnTypes;
            text = new string[toks.Count];
            post = new string[toks.Count];
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                var s = t.Text ?? "";
                switch (t.TokenType)
                {
                    case TSqlTokenType.UnicodeStringLiteral: s = s.Substring(1); break;
                    case TSqlTokenType.Variable:
                        s = s.StartsWith("@@") ? "@__" + s.Substring(2).ToLowerInvariant() : s.ToLowerInvariant();
                        break;
                    case TSqlTokenType.Identifier:
                        if (s.StartsWith("#") || SqliteKeywords.Contains(s)) s = "[" + s + "]";
                        break;
                    case TSqlTokenType.QuotedIdentifier:
                        if (s.StartsWith("\"")) s = "[" + s.Substring(1, s.Length - 2) + "]";
                        break;
                    case TSqlTokenType.AsciiStringLiteral:
                        // Strings of these shapes are rewritten wherever they appear, also when
                        // stored into or compared with text columns, where SQL Server keeps them
                        // exactly as written.
                        if (DateTimeLiteral.IsMatch(s)) s = IsoLiteral(s);
                        else if (IsoTLiteral.IsMatch(s)) s = s.Replace('T', ' ');   // 'yyyy-MM-ddTHH:mm:ss' stored as 'yyyy-MM-dd HH:mm:ss'
                        break;
                    case TSqlTokenType.HexLiteral:
                        s = "X'" + (s.Length % 2 == 1 ? "0" : "") + s.Substring(2) + "'";
                        break;
                }
                text[i] = s;
            }
            // "< =", "> =", "! =": T-SQL allows blanks inside the operator, SQLite does not
            for (int i = 0; i < toks.Count; i++)
                if (toks[i].TokenType == TSqlTokenType.LessThan || toks[i].TokenType == TSqlTokenType.GreaterThan || toks[i].TokenType == TSqlTokenType.Bang)
                {
                    int j = i + 1;
                    while (j < toks.Count && toks[j].TokenType == TSqlTokenType.WhiteSpace) j++;
                    if (j > i + 1 && j < toks.Count && toks[j].TokenType == TSqlTokenType.EqualsSign) Blank(i + 1, j - 1);
                }
            // COLLATE <any SQL Server collation> -> TSQL_CI, or TSQL_CI_AI for the accent-insensitive ones
            for (int i = 0; i < toks.Count; i++)
                if (toks[i].TokenType == TSqlTokenType.Collate)
                {
                    int j = i + 1;
                    while (j < toks.Count && toks[j].TokenType == TSqlTokenType.WhiteSpace) j++;
                    // Every collation name is mapped, case-sensitive and binary ones too, so a
                    // column or comparison that SQL Server treats case-sensitively compares
                    // case-insensitively here.
                    if (j < toks.Count) text[j] = (toks[j].Text ?? "").IndexOf("_AI", StringComparison.OrdinalIgnoreCase) >= 0 ? "TSQL_CI_AI" : "TSQL_CI";
                }
        }

        static string IsoLiteral(string lit)
        {
            var s = lit.Trim('\'');
            var d = DateTime.ParseExact(s.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
            var rest = s.Length > 8 ? s.Substring(9) : "00:00:00";
            var time = TimeSpan.Parse(rest, CultureInfo.InvariantCulture);
            return "'" + SqlFunctions.FormatDate(d + time) + "'";
        }

        // ---- emission -------------------------------------------------------------------------------
        public string Emit(TSqlFragment f) { return f == null ? "" : Emit(f.FirstTokenIndex, f.LastTokenIndex); }

        public string Emit(int a, int b)
        {
            var sb = new StringBuilder();
            for (int i = a; i <= b && i < text.Length;)
            {
                List<Tuple<int, Func<string>>> l;
                Tuple<int, Func<string>> best = null;
                if (repl.TryGetValue(i, out l))
                    foreach (var e in l)
                        if (e.Item1 <= b && !active.Contains(e.Item2) && (best == null || e.Item1 > best.Item1)) best = e;
                if (best != null)
                {
                    active.Add(best.Item2);
                    try { sb.Append(best.Item2()); }
                    finally { active.Remove(best.Item2); }
                    if (post[best.Item1] != null) sb.Append(post[best.Item1]);
                    i = best.Item1 + 1;
                }
                else
                {
                    sb.Append(text[i]);
                    if (post[i] != null) sb.Append(post[i]);
                    i++;
                }
            }
            return sb.ToString();
        }

        void Replace(TSqlFragment f, Func<string> fn) { Replace(f.FirstTokenIndex, f.LastTokenIndex, fn); }
        void Replace(int a, int b, Func<string> fn)
        {
            List<Tuple<int, Func<string>>> l;
            if (!repl.TryGetValue(a, out l)) repl[a] = l = new List<Tuple<int, Func<string>>>();
            l.Add(Tuple.Create(b, fn));
        }
        void Blank(int a, int b) { for (int i = a; i <= b; i++) text[i] = ""; }

        public int NextToken(int i)
        {
            i++;
            while (i < toks.Count && (toks[i].TokenType == TSqlTokenType.WhiteSpace || toks[i].TokenType == TSqlTokenType.SingleLineComment || toks[i].TokenType == TSqlTokenType.MultilineComment)) i++;
            return i;
        }
        public TSqlTokenType TokenType(int i) { return i < toks.Count ? toks[i].TokenType : TSqlTokenType.EndOfFile; }
        public int PrevToken(int i, TSqlTokenType type) { while (i >= 0 && toks[i].TokenType != type) i--; return i; }

        public static string TypeText(DataTypeReference dt)
        {
            if (dt == null) return "";
            var name = dt.Name.BaseIdentifier.Value.ToLowerInvariant();
            var p = dt as ParameterizedDataTypeReference;
            if (p != null && p.Parameters.Count > 0)
                name += "(" + string.Join(",", p.Parameters.Select(x => x.Value)) + ")";
            return name;
        }

        // ---- node rewrites --------------------------------------------------------------------------
        public override void Visit(SchemaObjectName node)
        {
            if (node.BaseIdentifier == null || node.SchemaIdentifier == null) return;
            int b = node.BaseIdentifier.FirstTokenIndex;
            if (string.Equals(node.SchemaIdentifier.Value, "sys", StringComparison.OrdinalIgnoreCase))
                text[b] = "sys_" + node.BaseIdentifier.Value;
            Blank(node.FirstTokenIndex, b - 1);
        }

        public override void Visit(NamedTableReference node)
        {
            if (node.TableHints.Count == 0) return;
            // Table hints such as NOLOCK or INDEX(...) are dropped entirely and have no effect
            // here, whereas SQL Server applies them.
            Replace(node, () => Emit(node.SchemaObject) + (node.Alias != null ? " AS [" + node.Alias.Value + "]" : ""));
        }

        public override void Visit(FunctionCall node)
        {
            if (node.CallTarget != null) Blank(node.CallTarget.FirstTokenIndex, node.FunctionName.FirstTokenIndex - 1);
            int n = node.FunctionName.FirstTokenIndex;
            var name = node.FunctionName.Value.ToUpperInvariant();
            if (node.CallTarget is MultiPartIdentifierCallTarget && !BuiltInUserFunctions.Contains(name))
            {
                // DEFAULT as an argument: the function's own default for that parameter (tsql_default, taken by CallFunction)
                Replace(node, () => "tsql_udf('" + node.FunctionName.Value + "'" + string.Concat(node.Parameters.Select(x => ", " + (x is DefaultLiteral ? "tsql_default()" : Emit(x)))) + ")");
                return;
            }
            switch (name)
            {
                case "ISNULL": text[n] = "ifnull"; break;
                case "SUBSTRING": text[n] = "substr"; break;
                case "LEN": text[n] = "tsql_len"; break;
                // For text SQLite's length counts characters, so an nvarchar value gives half the
                // byte count SQL Server's DATALENGTH returns.
                case "DATALENGTH": text[n] = "length"; break;
                case "ERROR_MESSAGE": case "ERROR_SEVERITY": case "ERROR_STATE": case "ERROR_NUMBER":
                    Replace(node, () => "@__" + name.ToLowerInvariant()); break;
                case "OBJECT_ID":
                    // tables and views are in sqlite_master; stored procedures in sys_procedures (negative ids). With a
                    // type, 'P' looks at procedures only and any other type at tables and views only.
                    Replace(node, () =>
                    {
                        // Ids are SQLite rowids, so they differ from SQL Server's object ids, and
                        // functions, triggers and other object kinds are never found, whatever
                        // type is given.
                        var table = "(SELECT rowid FROM sqlite_master WHERE name = " + Emit(node.Parameters[0]) + " COLLATE TSQL_CI)";
                        var proc = "(SELECT -rowid FROM sys_procedures WHERE name = " + Emit(node.Parameters[0]) + " COLLATE TSQL_CI)";
                        if (node.Parameters.Count < 2) return "coalesce(" + table + ", " + proc + ")";
                        return "(CASE WHEN upper(trim(" + Emit(node.Parameters[1]) + ")) IN ('P', 'PC') THEN " + proc + " ELSE " + table + " END)";
                    }); break;
                case "COL_LENGTH":
                    // Gives 1 when the column exists and NULL otherwise, not the column's defined
                    // length in bytes as SQL Server does, so only existence tests keep their
                    // meaning.
                    Replace(node, () => "(SELECT 1 FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.name = " + Emit(node.Parameters[0])
                        + " COLLATE TSQL_CI AND p.name = " + Emit(node.Parameters[1]) + " COLLATE TSQL_CI)"); break;
                case "DATEDIFF": case "DATEADD": case "DATEPART": case "DATENAME":
                    if (node.Parameters.Count > 0)
                    {
                        var part = node.Parameters[0];
                        Replace(part, () => "'" + string.Concat(Enumerable.Range(part.FirstTokenIndex, part.LastTokenIndex - part.FirstTokenIndex + 1).Select(i => toks[i].Text)).Trim('\'') + "'");
                    }
                    break;
            }
        }

        public override void Visit(LikePredicate node)
        {
            Replace(node, () => (node.NotDefined ? "NOT " : "") + "tsql_like(" + Emit(node.SecondExpression) + ", " + Emit(node.FirstExpression)
                + (node.EscapeExpression != null ? ", " + Emit(node.EscapeExpression) : "") + ")");
        }

        public override void Visit(LeftFunctionCall node) { text[node.FirstTokenIndex] = "tsql_left"; }
        public override void Visit(RightFunctionCall node) { text[node.FirstTokenIndex] = "tsql_right"; }

        public override void Visit(ParameterlessCall node)
        {
            // CURRENT_USER, SESSION_USER, SYSTEM_USER and USER all give the fixed 'dbo' here,
            // where SQL Server gives the actual user or login name.
            Replace(node, () => node.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "getdate()" : "'dbo'");
        }

        public override void Visit(CastCall node) { Convert(node, node.DataType, node.Parameter, null); }
        public override void Visit(TryCastCall node) { Convert(node, node.DataType, node.Parameter, null); }
        public override void Visit(ConvertCall node) { Convert(node, node.DataType, node.Parameter, node.Style); }
        public override void Visit(TryConvertCall node) { Convert(node, node.DataType, node.Parameter, node.Style); }

        void Convert(TSqlFragment node, DataTypeReference dt, ScalarExpression x, ScalarExpression style)
        {
            Replace(node, () => "tsql_convert('" + TypeText(dt) + "', " + Emit(x) + (style != null ? ", " + Emit(style) : "") + ")");
        }

        public override void Visit(BinaryExpression node)
        {
            if (node.BinaryExpressionType == BinaryExpressionType.Add)
                Replace(node, () => "tsql_add(" + string.Join(", ", AddOperands(node).Select(x => Emit(x))) + ")");
            else if (node.BinaryExpressionType == BinaryExpressionType.Subtract)
                Replace(node, () => "tsql_sub(" + Emit(node.FirstExpression) + ", " + Emit(node.SecondExpression) + ")");
            else if (node.BinaryExpressionType == BinaryExpressionType.Divide)
                Replace(node, () => "tsql_div(" + Emit(node.FirstExpression) + ", " + Emit(node.SecondExpression) + ", " + (IsDecimal(node.FirstExpression) || IsDecimal(node.SecondExpression) ? 1 : 0) + ")");
        }

        // a + b + c ...: one call with every operand, added from left to right; nested calls of a long text put together
        // overflow SQLite's parser
        static IEnumerable<ScalarExpression> AddOperands(ScalarExpression e)
        {
            var b = e as BinaryExpression;
            if (b == null || b.BinaryExpressionType != BinaryExpressionType.Add) return new[] { e };
            return AddOperands(b.FirstExpression).Concat(new[] { b.SecondExpression });
        }

        // whether SQL Server types the expression decimal/money/float: SQLite keeps 200.00 of a decimal column as the integer 200
        bool IsDecimal(ScalarExpression e)
        {
            switch (e)
            {
                case NumericLiteral _: case RealLiteral _: case MoneyLiteral _: return true;
                case ParenthesisExpression p: return IsDecimal(p.Expression);
                case UnaryExpression u: return IsDecimal(u.Expression);
                case BinaryExpression b: return IsDecimal(b.FirstExpression) || IsDecimal(b.SecondExpression);
                case CastCall c: return DecimalType(TypeText(c.DataType));
                case ConvertCall c: return DecimalType(TypeText(c.DataType));
                case NullIfExpression n: return IsDecimal(n.FirstExpression);
                case CoalesceExpression c: return c.Expressions.Any(IsDecimal);
                case FunctionCall f: return f.Parameters.Count > 0 && !string.Equals(f.FunctionName.Value, "COUNT", StringComparison.OrdinalIgnoreCase) && IsDecimal(f.Parameters[0]);
                case ColumnReferenceExpression c:
                    string type;
                    return c.MultiPartIdentifier != null && columnTypes != null && columnTypes.TryGetValue(c.MultiPartIdentifier.Identifiers.Last().Value, out type) && DecimalType(type);
                default: return false;
            }
        }

        static bool DecimalType(string type)
        {
            type = type.ToLowerInvariant();
            return type.StartsWith("decimal") || type.StartsWith("numeric") || type.Contains("money") || type.StartsWith("float") || type.StartsWith("real");
        }

        // ~ on a bit column gives 0 / 1 on SQL Server (SQLite's ~ is the integer complement: -1 / -2)
        public override void Visit(UnaryExpression node)
        {
            var col = node.Expression as ColumnReferenceExpression;
            string type;
            if (node.UnaryExpressionType == UnaryExpressionType.BitwiseNot && col?.MultiPartIdentifier != null && columnTypes != null
                && columnTypes.TryGetValue(col.MultiPartIdentifier.Identifiers.Last().Value, out type) && string.Equals(type, "bit", StringComparison.OrdinalIgnoreCase))
                Replace(node, () => "(1 - (" + Emit(node.Expression) + "))");
        }

        public override void Visit(SelectScalarExpression node)
        {
            if (node.ColumnName == null || node.ColumnName.FirstTokenIndex > node.Expression.FirstTokenIndex) return;
            var alias = node.ColumnName.Identifier != null ? "[" + node.ColumnName.Identifier.Value + "]" : Emit(node.ColumnName);
            Replace(node, () => Emit(node.Expression) + " AS " + alias);
        }

        public override void Visit(SelectSetVariable node) { Replace(node, () => Emit(node.Expression)); }

        void TopToLimit(QuerySpecification node)
        {
            var top = node.TopRowFilter;
            if (top == null) return;
            // TOP with PERCENT or WITH TIES, which SQL Server accepts, raises
            // NotSupportedException here when the query is emitted.
            if (top.Percent || top.WithTies) Fail(node, "TOP ... PERCENT / WITH TIES");
            Replace(node, () => Emit(node.FirstTokenIndex, top.FirstTokenIndex - 1) + Emit(top.LastTokenIndex + 1, node.LastTokenIndex) + " LIMIT " + Emit(top.Expression));
        }

        public override void Visit(ColumnDefinition node)
        {
            var dt = node.DataType as SqlDataTypeReference;
            if (dt != null)
            {
                // SQLite does not enforce the declared length, so a value longer than varchar(n)
                // is kept whole where SQL Server would refuse it as truncated.
                Replace(dt, () => TypeText(dt).Replace("(max)", ""));   // SQLite type names take numbers only: varchar(max) is varchar
                switch (dt.SqlDataTypeOption)
                {
                    case SqlDataTypeOption.Char: case SqlDataTypeOption.VarChar: case SqlDataTypeOption.NChar:
                    case SqlDataTypeOption.NVarChar: case SqlDataTypeOption.Text: case SqlDataTypeOption.NText:
                    case SqlDataTypeOption.UniqueIdentifier:
                        if (node.Collation == null) post[dt.LastTokenIndex] = " COLLATE TSQL_CI";
                        break;
                }
            }
            // The whole column definition is replaced: the declared type, IDENTITY's seed and
            // increment and any other constraint on the column are dropped, and the column is made
            // the primary key, numbered by SQLite from 1 up by 1.
            if (node.IdentityOptions != null)
                Replace(node, () => Emit(node.ColumnIdentifier) + " INTEGER PRIMARY KEY AUTOINCREMENT");
        }

        // OUTER/CROSS APPLY of an aggregate-only derived table (always one row): each alias.column becomes
        // a correlated scalar sub-query and the APPLY leaves the FROM clause.
        readonly HashSet<UnqualifiedJoin> applied = new HashSet<UnqualifiedJoin>();
        static readonly HashSet<string> Aggregates = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "SUM", "COUNT", "MAX", "MIN", "AVG", "COUNT_BIG" };

        public override void Visit(QuerySpecification node) { Apply(node.FromClause, node); TopToLimit(node); OrderByOutputNames(node); }

        // ORDER BY name: SQL Server takes the select-list column of that name (t.name without an alias too)
        // before the FROM tables' columns; SQLite looks at AS aliases only, and finds t.name ambiguous
        void OrderByOutputNames(QuerySpecification node)
        {
            if (node.OrderByClause == null) return;
            foreach (var o in node.OrderByClause.OrderByElements)
            {
                var ids = (o.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers;
                if (ids == null || ids.Count != 1) continue;
                var col = node.SelectElements.OfType<SelectScalarExpression>().FirstOrDefault(e => e.ColumnName == null
                    && (e.Expression as ColumnReferenceExpression)?.MultiPartIdentifier?.Identifiers.Count > 1
                    && string.Equals(((ColumnReferenceExpression)e.Expression).MultiPartIdentifier.Identifiers.Last().Value, ids[0].Value, StringComparison.OrdinalIgnoreCase));
                if (col != null) Replace(o.Expression, () => Emit(col.Expression));
            }
        }
        public override void Visit(UpdateSpecification node) { Apply(node.FromClause, node); }
        public override void Visit(DeleteSpecification node) { Apply(node.FromClause, node); }

        sealed class Finder<T> : TSqlFragmentVisitor where T : TSqlFragment
        {
            public readonly List<T> Found = new List<T>();
            public override void Visit(TSqlFragment node) { if (node is T) Found.Add((T)node); }
        }

        static List<T> Find<T>(TSqlFragment f) where T : TSqlFragment
        {
            var v = new Finder<T>();
            if (f != null) f.Accept(v);
            return v.Found;
        }

        void Apply(FromClause from, TSqlFragment scope)
        {
            if (from == null) return;
            foreach (var join in Find<UnqualifiedJoin>(from))
            {
                var dt = join.SecondTableReference as QueryDerivedTable;
                var qs = dt?.QueryExpression as QuerySpecification;
                if (dt?.Alias == null || qs == null || qs.FromClause == null || qs.GroupByClause != null
                    || (join.UnqualifiedJoinType != UnqualifiedJoinType.OuterApply && join.UnqualifiedJoinType != UnqualifiedJoinType.CrossApply)) continue;
                var cols = new Dictionary<string, ScalarExpression>(StringComparer.OrdinalIgnoreCase);
                foreach (var e in qs.SelectElements)
                {
                    var sse = e as SelectScalarExpression;
                    if (sse == null || !Find<FunctionCall>(sse.Expression).Any(f => Aggregates.Contains(f.FunctionName.Value))) { cols = null; break; }
                    var name = sse.ColumnName != null ? sse.ColumnName.Value : (sse.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value;
                    if (name != null) cols[name] = sse.Expression;
                }
                if (cols == null) continue;
                applied.Add(join);
                var j = join;
                Replace(j, () => Emit(j.FirstTableReference));
                int fromStart = qs.FromClause.FirstTokenIndex;
                if (TokenType(fromStart) != TSqlTokenType.From) fromStart = PrevToken(fromStart, TSqlTokenType.From);
                foreach (var r in Find<ColumnReferenceExpression>(scope))
                {
                    var ids = r.MultiPartIdentifier?.Identifiers;
                    ScalarExpression expr;
                    if (ids == null || ids.Count != 2 || !string.Equals(ids[0].Value, dt.Alias.Value, StringComparison.OrdinalIgnoreCase) || !cols.TryGetValue(ids[1].Value, out expr)) continue;
                    Replace(r, () => "(SELECT " + Emit(expr) + " " + Emit(fromStart, qs.LastTokenIndex) + ")");
                }
            }
        }

        public override void Visit(UnqualifiedJoin node)
        {
            if (applied.Contains(node)) return;
            // Any APPLY that Apply did not rewrite, such as one over a derived table with GROUP BY
            // or with non-aggregate columns, or over a table function, throws when emitted, though
            // SQL Server runs it.
            if (node.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply || node.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply)
                Fail(node, node.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply ? "OUTER APPLY" : "CROSS APPLY");
        }
        // t UNPIVOT (v FOR k IN (c1, c2 ...)) AS x -> one SELECT per column, joined by UNION ALL
        public override void Visit(UnpivotedTableReference node)
        {
            Replace(node, () =>
            {
                var parts = node.InColumns.Select(c =>
                {
                    var col = c.MultiPartIdentifier.Identifiers.Last().Value;
                    return "SELECT __src.*, '" + col.Replace("'", "''") + "' AS [" + node.PivotColumn.Value + "], __src.[" + col + "] AS [" + node.ValueColumn.Value
                        + "] FROM __src WHERE __src.[" + col + "] IS NOT NULL";
                });
                return "(WITH __src AS (SELECT * FROM " + Emit(node.TableReference) + ") " + string.Join(" UNION ALL ", parts) + ")"
                    + (node.Alias != null ? " AS [" + node.Alias.Value + "]" : "");
            });
        }
        /// <summary>
        /// PIVOT always throws here when emitted, while SQL Server supports it.
        /// </summary>
        public override void Visit(PivotedTableReference node) { Fail(node, "PIVOT"); }

        void Fail(TSqlFragment node, string what)
        {
            Replace(node, () => { throw new NotSupportedException("SqlServerStandIn: T-SQL construct not supported on SQLite: " + what); });
        }

        // 'yyyyMMdd' compared with or assigned to a datetime column -> ISO text, as stored; 'True'/'False' for a bit column -> 1/0
        public override void Visit(BooleanComparisonExpression node) { DateOperands(node.FirstExpression, node.SecondExpression); }
        public override void Visit(BooleanTernaryExpression node)
        {
            DateOperands(node.FirstExpression, node.SecondExpression);
            DateOperands(node.FirstExpression, node.ThirdExpression);
        }
        public override void Visit(AssignmentSetClause node) { if (node.Column != null) DateOperands(node.Column, node.NewValue); }
        public override void Visit(InsertSpecification node)
        {
            var values = node.InsertSource as ValuesInsertSource;
            if (values == null || node.Columns.Count == 0) return;
            foreach (var row in values.RowValues)
                for (int i = 0; i < row.ColumnValues.Count && i < node.Columns.Count; i++)
                    DateOperands(node.Columns[i], row.ColumnValues[i]);
        }

        void DateOperands(ScalarExpression a, ScalarExpression b)
        {
            var col = a as ColumnReferenceExpression;
            var lit = b as StringLiteral;
            if (col == null) { col = b as ColumnReferenceExpression; lit = a as StringLiteral; }
            if (col == null || lit == null || col.MultiPartIdentifier == null || columnTypes == null) return;
            int i = lit.FirstTokenIndex;
            string type;
            if (!columnTypes.TryGetValue(col.MultiPartIdentifier.Identifiers.Last().Value, out type)) return;
            type = type.ToLowerInvariant();
            // Only a literal set directly against a column found in columnTypes is converted; the
            // same literal inside an expression or a function argument stays as written, unlike
            // SQL Server's implicit conversion in any datetime context.
            if (type.Contains("date") && DateLiteral.IsMatch(text[i]))
            {
                try { text[i] = IsoLiteral(text[i]); } catch (FormatException) { }
            }
            else if (type.Contains("date") && IsoDateLiteral.IsMatch(text[i]))   // 'yyyy-MM-dd[ HH:mm[:ss]]': the datetime, as stored
            {
                var d = SqlFunctions.ParseDate(text[i].Trim('\''));
                if (d != null) text[i] = "'" + SqlFunctions.FormatDate(d.Value) + "'";
            }
            else if (type == "bit" && (string.Equals(lit.Value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(lit.Value, "false", StringComparison.OrdinalIgnoreCase)))
                text[i] = string.Equals(lit.Value, "true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
        }
    }
}
