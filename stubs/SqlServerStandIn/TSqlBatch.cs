// Part of the SQL Server stand-in (see SqlServerStandInProvider.cs): runs one T-SQL batch.
// Control flow (IF/WHILE/BEGIN..END/TRY..CATCH/RETURN), variables, transactions, RAISERROR, cursors and
// EXEC (of system procedures, dynamic SQL and the procedures kept by CREATE PROCEDURE) are interpreted here;
// every other statement is rewritten by TSqlTranslator and run on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace jalriren.stubs.sqlserver
{
    /// <summary>
    /// Interprets a parsed T-SQL batch statement by statement, keeping variables, cursors, result
    /// tables and row counts in one TSqlBatch per call; procedures and functions run in child
    /// batches whose results and OUTPUT values fold back into the caller. Errors surface as
    /// StandInSqlException, a DbException with no SqlException error number, class or state, and
    /// most carry the SQLite message and the translated SQL.
    /// </summary>
    public class StandInSqlException : DbException
    {
        public StandInSqlException(string message, Exception inner = null) : base(message, inner) { }
    }

    sealed class TSqlBatch
    {
        sealed class ReturnSignal : Exception { }
        sealed class BreakSignal : Exception { }
        sealed class ContinueSignal : Exception { }
        sealed class Cursor { public SelectStatement Select; public TSqlTranslator Tr; public DataTable Rows; public int Next; }

        readonly StandInConnection cn;
        readonly Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> varTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Cursor> cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
        public readonly List<DataTable> Results = new List<DataTable>();
        public int RowsAffected;
        object returnValue;
        int functionCalls;
        TSqlTranslator tr;
        static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVERSTANDIN_TRACE") == "1";
        static readonly Regex ParamRef = new Regex(@"@[\w@#$]+");

        public TSqlBatch(StandInConnection cn, IEnumerable<DbParameter> parameters)
        {
            this.cn = cn;
            SqlFunctions.Current = cn;
            if (parameters != null)
                foreach (var p in parameters)
                    vars[(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName).ToLowerInvariant()] = p.Value;
            vars["@__rowcount"] = 0L; vars["@__fetch_status"] = -1L; vars["@__error"] = 0L; vars["@__trancount"] = 0L;
            vars["@__error_message"] = null; vars["@__error_severity"] = null; vars["@__error_state"] = null; vars["@__error_number"] = null;
        }

        public void Run(string tsql)
        {
            IList<ParseError> errors;
            var script = new TSql160Parser(true).Parse(new StringReader(tsql ?? ""), out errors) as TSqlScript;
            if (errors.Count > 0)
                throw new StandInSqlException(string.Format("Incorrect syntax near line {0}, column {1}: {2}", errors[0].Line, errors[0].Column, errors[0].Message));
            var saved = tr;
            tr = new TSqlTranslator(script.ScriptTokenStream, cn.GetColumnTypes());
            script.Accept(tr);
            try
            {
                foreach (var batch in script.Batches)
                    foreach (var s in batch.Statements) Exec(s);
            }
            catch (ReturnSignal) { }
            finally { tr = saved; }
        }

        void Exec(TSqlStatement s)
        {
            switch (s)
            {
                case BeginEndBlockStatement b:
                    foreach (var x in b.StatementList.Statements) Exec(x);
                    return;
                case DeclareVariableStatement d:
                    foreach (var e in d.Declarations)
                    {
                        var n = e.VariableName.Value.ToLowerInvariant();
                        varTypes[n] = TSqlTranslator.TypeText(e.DataType);
                        vars[n] = e.Value != null ? Coerce(n, Eval(e.Value)) : null;
                    }
                    return;
                case SetVariableStatement sv:
                    {
                        var n = sv.Variable.Name.ToLowerInvariant();
                        if (sv.Expression == null) throw Unsupported("SET @cursor variable");
                        object v;
                        switch (sv.AssignmentKind)
                        {
                            case AssignmentKind.Equals: v = Eval(sv.Expression); break;
                            case AssignmentKind.AddEquals: v = Scalar("SELECT tsql_add(" + n + ", " + tr.Emit(sv.Expression) + ")"); break;
                            case AssignmentKind.SubtractEquals: v = Scalar("SELECT tsql_sub(" + n + ", " + tr.Emit(sv.Expression) + ")"); break;
                            default: throw Unsupported("SET @v " + sv.AssignmentKind);
                        }
                        vars[n] = Coerce(n, v);
                        return;
                    }
                case IfStatement i:
                    if (EvalBool(i.Predicate)) Exec(i.ThenStatement);
                    else if (i.ElseStatement != null) Exec(i.ElseStatement);
                    return;
                case WhileStatement w:
                    for (int guard = 0; EvalBool(w.Predicate); guard++)
                    {
                        // SQL Server sets no such limit; here a loop past 1,000,000 passes fails.
                        if (guard > 1000000) throw new StandInSqlException("SqlServerStandIn: WHILE ran over 1,000,000 times");
                        try { Exec(w.Statement); }
                        catch (BreakSignal) { break; }
                        catch (ContinueSignal) { }
                    }
                    return;
                case BreakStatement _: throw new BreakSignal();
                case ContinueStatement _: throw new ContinueSignal();
                case ReturnStatement rs:
                    if (rs.Expression != null) returnValue = Eval(rs.Expression);
                    throw new ReturnSignal();
                case TryCatchStatement t:
                    try { foreach (var x in t.TryStatements.Statements) Exec(x); }
                    catch (Exception e) when (!(e is ReturnSignal || e is BreakSignal || e is ContinueSignal))
                    {
                        // ERROR_NUMBER, ERROR_SEVERITY and ERROR_STATE are always 50000, 16 and 1
                        // here, whatever failed, where SQL Server reports the real error's number,
                        // severity and state.
                        vars["@__error_message"] = Message(e); vars["@__error_severity"] = 16L;
                        vars["@__error_state"] = 1L; vars["@__error_number"] = 50000L; vars["@__error"] = 50000L;
                        foreach (var x in t.CatchStatements.Statements) Exec(x);
                    }
                    return;
                case BeginTransactionStatement _:
                    // @@TRANCOUNT starts at 0 even inside an ADO.NET transaction, where SQL Server
                    // reports 1 there; a BEGIN TRAN inside that transaction becomes a savepoint.
                    if (cn.TranDepth == 0) cn.Raw(cn.AdoTransaction != null ? "SAVEPOINT tsql_tran" : "BEGIN");
                    cn.TranDepth++;
                    vars["@__trancount"] = (long)cn.TranDepth;
                    return;
                case CommitTransactionStatement _:
                    // COMMIT with no open transaction is silently ignored, where SQL Server raises
                    // an error.
                    if (cn.TranDepth > 0 && --cn.TranDepth == 0) cn.Raw(cn.AdoTransaction != null ? "RELEASE tsql_tran" : "COMMIT");
                    vars["@__trancount"] = (long)cn.TranDepth;
                    return;
                case RollbackTransactionStatement _:
                    // Inside an ADO.NET transaction, ROLLBACK undoes only the work since this
                    // batch's BEGIN TRAN, where SQL Server rolls back the whole outer transaction;
                    // ROLLBACK with none open raises no error here.
                    if (cn.TranDepth > 0) cn.Raw(cn.AdoTransaction != null ? "ROLLBACK TO tsql_tran; RELEASE tsql_tran" : "ROLLBACK");
                    cn.TranDepth = 0;
                    vars["@__trancount"] = 0L;
                    return;
                case RaiseErrorStatement r:
                    {
                        // Width and precision are dropped: '%5d' with 7 gives "7", where SQL
                        // Server pads it to "    7".
                        var msg = Format(Convert.ToString(Eval(r.FirstParameter), CultureInfo.InvariantCulture), r.OptionalParameters.Select(Eval).ToList());
                        var sev = Convert.ToInt64(Eval(r.SecondParameter) ?? 16L, CultureInfo.InvariantCulture);
                        // Severity 10 or less is dropped, where SQL Server sends it as an
                        // informational message; the WITH options are not read.
                        if (sev > 10) throw new StandInSqlException(msg);
                        return;
                    }
                case ThrowStatement th:
                    if (th.Message == null) throw new StandInSqlException(Convert.ToString(vars["@__error_message"]));
                    // The error number and state given to THROW are not kept, and a bare THROW
                    // rethrows only the message.
                    throw new StandInSqlException(Convert.ToString(Eval(th.Message), CultureInfo.InvariantCulture));
                case PrintStatement _:
                    // PRINT does nothing, where SQL Server sends the text as an informational
                    // message.
                    return;
                case ExecuteStatement e:
                    ExecProc(e);
                    return;
                case SelectStatement sel:
                    Select(sel);
                    return;
                case UpdateStatement u:
                    Dml(UpdateText(u.UpdateSpecification, u));
                    return;
                case DeleteStatement del:
                    Dml(DeleteText(del.DeleteSpecification, del));
                    return;
                case InsertStatement _:
                    Dml(tr.Emit(s));
                    return;
                case DeclareCursorStatement dc:
                    // Declaring a name already in use replaces that cursor, where SQL Server
                    // raises an error.
                    cursors[dc.Name.Value] = new Cursor { Select = dc.CursorDefinition.Select, Tr = tr };
                    return;
                case OpenCursorStatement oc:
                    {
                        var c = GetCursor(oc.Cursor);
                        var saved = tr; tr = c.Tr;
                        try { c.Rows = Query(tr.Emit(c.Select)); } finally { tr = saved; }
                        c.Next = 0;
                        return;
                    }
                case FetchCursorStatement fc:
                    {
                        var c = GetCursor(fc.Cursor);
                        if (fc.FetchType != null && fc.FetchType.Orientation != FetchOrientation.Next && fc.FetchType.Orientation != FetchOrientation.None)
                            throw Unsupported("FETCH " + fc.FetchType.Orientation);
                        // Fetching from a closed cursor only sets @@FETCH_STATUS to -1, where SQL
                        // Server raises an error.
                        if (c.Rows != null && c.Next < c.Rows.Rows.Count)
                        {
                            var row = c.Rows.Rows[c.Next++];
                            for (int i = 0; i < fc.IntoVariables.Count; i++)
                            {
                                var n = fc.IntoVariables[i].Name.ToLowerInvariant();
                                vars[n] = Coerce(n, row[i] is DBNull ? null : row[i]);
                            }
                            vars["@__fetch_status"] = 0L;
                        }
                        else vars["@__fetch_status"] = -1L;
                        return;
                    }
                case CloseCursorStatement cc:
                    // Closing a cursor that is not open raises no error here, unlike SQL Server.
                    GetCursor(cc.Cursor).Rows = null;
                    return;
                case DeallocateCursorStatement dc2:
                    cursors.Remove(dc2.Cursor.Name.Value);
                    return;
                case ProcedureStatementBody proc:   // CREATE / ALTER / CREATE OR ALTER PROCEDURE: kept as text, run by EXEC
                    {
                        var text = string.Concat(Enumerable.Range(proc.FirstTokenIndex, proc.LastTokenIndex - proc.FirstTokenIndex + 1).Select(i => proc.ScriptTokenStream[i].Text));
                        var name = proc.ProcedureReference.Name.BaseIdentifier.Value;
                        if (proc is CreateProcedureStatement && ProcedureText(name) != null)
                            throw new StandInSqlException("There is already an object named '" + name + "' in the database.");
                        // ALTER PROCEDURE on a name not yet kept creates it, where SQL Server
                        // reports that the object does not exist.
                        Raw("DELETE FROM sys_procedures WHERE name = @n; INSERT INTO sys_procedures (name, definition) VALUES (@n, @v)", name, text);
                        return;
                    }
                case FunctionStatementBody fn:   // CREATE FUNCTION (scalar): kept as text, run by its calls (CallFunction)
                    {
                        var text = string.Concat(Enumerable.Range(fn.FirstTokenIndex, fn.LastTokenIndex - fn.FirstTokenIndex + 1).Select(i => fn.ScriptTokenStream[i].Text));
                        if (!(fn.ReturnType is ScalarFunctionReturnType)) throw Unsupported("table-valued function " + fn.Name.BaseIdentifier.Value);
                        // CREATE FUNCTION over an existing name replaces it, where SQL Server
                        // reports that the object already exists.
                        Raw("DELETE FROM sys_functions WHERE name = @n; INSERT INTO sys_functions (name, definition) VALUES (@n, @v)", fn.Name.BaseIdentifier.Value, text);
                        return;
                    }
                case CreateViewStatement cv:
                    Dml(tr.Emit(s));
                    cn.ColumnTypes = null;
                    InsertableView(cv);
                    return;
                case DropProcedureStatement dp:
                    foreach (var o in dp.Objects)
                    {
                        if (ProcedureText(o.BaseIdentifier.Value) == null && !dp.IsIfExists)
                            throw new StandInSqlException("Cannot drop the procedure '" + o.BaseIdentifier.Value + "', because it does not exist.");
                        Raw("DELETE FROM sys_procedures WHERE name = @n", o.BaseIdentifier.Value, null);
                    }
                    return;
            }
            var typeName = s.GetType().Name;
            // SET NOCOUNT/LANGUAGE/ANSI_*/DATEFORMAT/TRANSACTION ISOLATION ... and USE: nothing to do on SQLite
            if (typeName.StartsWith("Set") || s is PredicateSetStatement || s is UseStatement) return;
            Dml(tr.Emit(s));
            if (typeName.Contains("Table") || typeName.Contains("View") || typeName.StartsWith("Drop")) cn.ColumnTypes = null;
        }

        // A view of plain columns of one table takes INSERTs into that table, as on SQL Server (SQLite: an INSTEAD OF trigger)
        void InsertableView(CreateViewStatement cv)
        {
            var qs = cv.SelectStatement.QueryExpression as QuerySpecification;
            var table = qs?.FromClause?.TableReferences.Count == 1 ? qs.FromClause.TableReferences[0] as NamedTableReference : null;
            if (table == null || qs.WhereClause != null || qs.GroupByClause != null || qs.UniqueRowFilter == UniqueRowFilter.Distinct) return;
            var cols = qs.SelectElements.Select(e => e as SelectScalarExpression).ToList();
            if (cols.Any(c => !(c?.Expression is ColumnReferenceExpression))) return;
            var name = cv.SchemaObjectName.BaseIdentifier.Value;
            var baseCols = cols.Select(c => ((ColumnReferenceExpression)c.Expression).MultiPartIdentifier.Identifiers.Last().Value).ToList();
            var viewCols = cols.Select((c, i) => cv.Columns.Count > i ? cv.Columns[i].Value : c.ColumnName?.Value ?? baseCols[i]).ToList();
            // Only INSERT goes through the view; SQL Server would also take UPDATE and DELETE on
            // such a view.
            Dml("CREATE TRIGGER [" + name + "_insert] INSTEAD OF INSERT ON [" + name + "] BEGIN INSERT INTO [" + table.SchemaObject.BaseIdentifier.Value + "] ("
                + string.Join(", ", baseCols.Select(c => "[" + c + "]")) + ") VALUES (" + string.Join(", ", viewCols.Select(c => "NEW.[" + c + "]")) + "); END");
        }

        Cursor GetCursor(CursorId id)
        {
            Cursor c;
            if (!cursors.TryGetValue(id.Name.Value, out c)) throw new StandInSqlException("A cursor with the name '" + id.Name.Value + "' does not exist.");
            return c;
        }

        static string Message(Exception e)
        {
            var se = e as SqliteException;
            return se != null ? se.Message.Replace("\r", " ").Replace("\n", " ") : e.Message;
        }

        static string Format(string msg, List<object> args)
        {
            if (msg == null || args.Count == 0) return msg;
            int k = 0;
            return Regex.Replace(msg, @"%[-+ 0#]*\d*(\.\d+)?[sdiuxXo]", m => k < args.Count ? Convert.ToString(args[k++], CultureInfo.InvariantCulture) : m.Value);
        }

        static Exception Unsupported(string what)
        {
            return new NotSupportedException("SqlServerStandIn: T-SQL construct not supported: " + what);
        }

        // ---- SELECT / UPDATE / DELETE ---------------------------------------------------------------
        void Select(SelectStatement sel)
        {
            var qs = sel.QueryExpression as QuerySpecification;
            if (sel.Into != null)
            {
                int intoKw = tr.PrevToken(sel.Into.FirstTokenIndex, TSqlTokenType.Into);
                var name = tr.Emit(sel.Into).Trim();
                // Any target, not only a #name, becomes a temporary table and replaces one of the
                // same name, where SQL Server makes a permanent table for a plain name and fails
                // if that table exists.
                Dml("DROP TABLE IF EXISTS temp." + name + "; CREATE TEMP TABLE " + name + " AS " + tr.Emit(sel.FirstTokenIndex, intoKw - 1) + " " + tr.Emit(sel.Into.LastTokenIndex + 1, sel.LastTokenIndex));
                cn.ColumnTypes = null;
                return;
            }
            var setVars = qs != null ? qs.SelectElements.OfType<SelectSetVariable>().ToList() : new List<SelectSetVariable>();
            var sql = tr.Emit(sel);
            if (sel.QueryExpression is QueryParenthesisExpression) sql = "SELECT * FROM " + sql;
            var t = Query(sql);
            vars["@__rowcount"] = (long)t.Rows.Count;
            if (setVars.Count == 0) { Results.Add(t); return; }
            // SELECT @a = x, @b = y ...: the variables take the last row; no row leaves them unchanged
            if (t.Rows.Count == 0) return;
            var last = t.Rows[t.Rows.Count - 1];
            for (int i = 0; i < setVars.Count; i++)
            {
                var n = setVars[i].Variable.Name.ToLowerInvariant();
                var v = last[i] is DBNull ? null : last[i];
                if (setVars[i].AssignmentKind == AssignmentKind.AddEquals) v = SqlFunctions.Add(vars.TryGetValue(n, out var old) ? old : null, v);
                vars[n] = Coerce(n, v);
            }
        }

        // the FROM table (alias or name) that an UPDATE/DELETE target names
        NamedTableReference FindTarget(FromClause from, TableReference target)
        {
            var t = target as NamedTableReference;
            if (t == null || from == null) return null;
            var name = t.SchemaObject.BaseIdentifier.Value;
            var all = new List<NamedTableReference>();
            from.Accept(new Collector(all));
            return all.FirstOrDefault(x => x.Alias != null && string.Equals(x.Alias.Value, name, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(x => x.Alias == null && string.Equals(x.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(x => string.Equals(x.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase));
        }

        sealed class Collector : TSqlFragmentVisitor
        {
            readonly List<NamedTableReference> list;
            public Collector(List<NamedTableReference> list) { this.list = list; }
            public override void Visit(NamedTableReference node) { list.Add(node); }
            public override void ExplicitVisit(ScalarSubquery node) { }   // tables of sub-queries are not candidates
        }

        string FromText(FromClause from)
        {
            return tr.Emit(from.TableReferences[0].FirstTokenIndex, from.TableReferences[from.TableReferences.Count - 1].LastTokenIndex);
        }

        string WhereText(WhereClause w) { return w != null && w.SearchCondition != null ? tr.Emit(w.SearchCondition) : "1 = 1"; }

        string UpdateText(UpdateSpecification u, TSqlStatement s)
        {
            var found = FindTarget(u.FromClause, u.Target);
            if (found == null && u.TopRowFilter == null) return tr.Emit(s);
            var sets = u.SetClauses.OfType<AssignmentSetClause>().ToList();
            if (sets.Count != u.SetClauses.Count || sets.Any(x => x.Column == null)) throw Unsupported("UPDATE ... SET @variable / function set clause");
            if (found == null)
            {
                // UPDATE TOP (n) T SET ... WHERE ...
                var t = tr.Emit(u.Target);
                return "UPDATE " + t + " SET " + string.Join(", ", sets.Select(x => tr.Emit(x))) + " WHERE rowid IN (SELECT rowid FROM " + t
                    + " WHERE " + WhereText(u.WhereClause) + " LIMIT " + tr.Emit(u.TopRowFilter.Expression) + ")";
            }
            var real = tr.Emit(found.SchemaObject).Trim();
            var refName = found.Alias != null ? "[" + found.Alias.Value + "]" : real;
            var cols = sets.Select(x => "[" + x.Column.MultiPartIdentifier.Identifiers.Last().Value + "]").ToList();
            return "UPDATE " + real + " SET " + string.Join(", ", cols.Select((c, i) => c + " = __u.__v" + i))
                + " FROM (SELECT " + refName + ".rowid AS __rid, " + string.Join(", ", sets.Select((x, i) => tr.Emit(x.NewValue) + " AS __v" + i))
                + " FROM " + FromText(u.FromClause) + " WHERE " + WhereText(u.WhereClause)
                + (u.TopRowFilter != null ? " LIMIT " + tr.Emit(u.TopRowFilter.Expression) : "")
                + ") AS __u WHERE " + real + ".rowid = __u.__rid";
        }

        string DeleteText(DeleteSpecification d, TSqlStatement s)
        {
            var found = FindTarget(d.FromClause, d.Target);
            if (found != null)
            {
                var real = tr.Emit(found.SchemaObject).Trim();
                var refName = found.Alias != null ? "[" + found.Alias.Value + "]" : real;
                return "DELETE FROM " + real + " WHERE rowid IN (SELECT " + refName + ".rowid FROM " + FromText(d.FromClause) + " WHERE " + WhereText(d.WhereClause) + ")";
            }
            int next = tr.NextToken(s.FirstTokenIndex);
            if (tr.TokenType(next) != TSqlTokenType.From)   // DELETE T WHERE ...
                return tr.Emit(s.FirstTokenIndex, s.FirstTokenIndex) + " FROM " + tr.Emit(s.FirstTokenIndex + 1, s.LastTokenIndex);
            return tr.Emit(s);
        }

        // ---- EXEC -----------------------------------------------------------------------------------
        void ExecProc(ExecuteStatement e)
        {
            var entity = e.ExecuteSpecification.ExecutableEntity;
            var dyn = entity as ExecutableStringList;
            if (dyn != null)
            {
                // The dynamic batch sees and changes this batch's variables, where SQL Server runs
                // it in a scope of its own; sp_executesql below likewise leaves its parameters set
                // here.
                Run(string.Concat(dyn.Strings.Select(x => Convert.ToString(Eval(x), CultureInfo.InvariantCulture))));
                return;
            }
            var proc = (ExecutableProcedureReference)entity;
            var name = proc.ProcedureReference?.ProcedureReference?.Name?.BaseIdentifier?.Value
                ?? Convert.ToString(proc.ProcedureReference?.ProcedureVariable != null ? vars[proc.ProcedureReference.ProcedureVariable.Name.ToLowerInvariant()] : null);
            var args = proc.Parameters.Select((p, i) => new { Name = p.Variable?.Name?.TrimStart('@').ToLowerInvariant(), Index = i, Value = p.ParameterValue != null ? Eval(p.ParameterValue) : null }).ToList();
            Func<string, int, object> arg = (n, i) => (args.FirstOrDefault(a => a.Name == n) ?? args.FirstOrDefault(a => a.Name == null && a.Index == i))?.Value;
            switch ((name ?? "").ToLowerInvariant())
            {
                case "sp_addextendedproperty":
                case "sp_updateextendedproperty":
                    // Only name and value are kept, the level arguments are ignored, and adding an
                    // existing property replaces it, where SQL Server raises an error.
                    Raw("DELETE FROM sys_extended_properties WHERE class = 0 AND name = @n; INSERT INTO sys_extended_properties (class, name, value) VALUES (0, @n, @v)",
                        arg("name", 0), arg("value", 1));
                    return;
                case "sp_dropextendedproperty":
                    Raw("DELETE FROM sys_extended_properties WHERE class = 0 AND name = @n", arg("name", 0), null);
                    return;
                case "sp_bindefault":
                    return;   // defaults bound to columns: SQLite columns keep no bound defaults
                case "sp_executesql":
                    {
                        foreach (var a in args.Where(a => a.Name != null && a.Name != "stmt" && a.Name != "params")) vars["@" + a.Name] = a.Value;
                        Run(Convert.ToString(arg("stmt", 0), CultureInfo.InvariantCulture));
                        return;
                    }
            }
            var definition = ProcedureText(name);
            if (definition == null)
                throw new StandInSqlException("SqlServerStandIn: stored procedure '" + name + "' is not in the repository and is not emulated.");
            // EXEC @rc = proc is not served: the procedure's RETURN value is dropped and the
            // variable keeps its value.
            RunProcedure(name, definition, proc.Parameters);
        }

        string ProcedureText(string name)
        {
            using (var c = cn.Inner.CreateCommand())
            {
                c.CommandText = "SELECT definition FROM sys_procedures WHERE name = @n";
                c.Parameters.Add(new SqliteParameter("@n", name ?? ""));
                return c.ExecuteScalar() as string;
            }
        }

        // Runs a procedure kept by CREATE PROCEDURE: its parameters take the EXEC arguments (by name or by
        // position, else their defaults), its body runs as a batch of its own, its result sets and row
        // counts join this batch's, and OUTPUT arguments take the parameters' values back.
        void RunProcedure(string name, string definition, IList<ExecuteParameter> arguments)
        {
            IList<ParseError> errors;
            var script = new TSql160Parser(true).Parse(new StringReader(definition), out errors) as TSqlScript;
            if (errors.Count > 0)
                throw new StandInSqlException("SqlServerStandIn: procedure '" + name + "' does not parse: " + errors[0].Message);
            var body = script.Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>().First();
            var child = new TSqlBatch(cn, null);
            child.tr = new TSqlTranslator(script.ScriptTokenStream, cn.GetColumnTypes());
            script.Accept(child.tr);
            var declared = body.Parameters.ToList();
            if (arguments.Count(a => a.Variable == null) > declared.Count)
                throw new StandInSqlException("Procedure or function " + name + " has too many arguments specified.");
            var outputs = new List<Tuple<string, string>>();
            for (int i = 0; i < declared.Count; i++)
            {
                var n = declared[i].VariableName.Value.ToLowerInvariant();
                child.varTypes[n] = TSqlTranslator.TypeText(declared[i].DataType);
                var a = arguments.FirstOrDefault(x => x.Variable != null && string.Equals(x.Variable.Name, n, StringComparison.OrdinalIgnoreCase))
                    ?? (i < arguments.Count && arguments[i].Variable == null ? arguments[i] : null);
                object v;
                if (a != null && a.ParameterValue != null && !(a.ParameterValue is DefaultLiteral)) v = Eval(a.ParameterValue);
                else if (declared[i].Value != null) v = child.Eval(declared[i].Value);
                else throw new StandInSqlException("Procedure or function '" + name + "' expects parameter '" + declared[i].VariableName.Value + "', which was not supplied.");
                child.vars[n] = child.Coerce(n, v);
                var target = a?.ParameterValue as VariableReference;
                if (a != null && a.IsOutput && target != null) outputs.Add(Tuple.Create(n, target.Name.ToLowerInvariant()));
            }
            foreach (var a in arguments.Where(x => x.Variable != null))
                if (!declared.Any(d => string.Equals(d.VariableName.Value, a.Variable.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new StandInSqlException(a.Variable.Name + " is not a parameter for procedure " + name + ".");
            try
            {
                if (body.StatementList != null)
                    foreach (var x in body.StatementList.Statements) child.Exec(x);
            }
            catch (ReturnSignal) { }
            Results.AddRange(child.Results);
            RowsAffected += child.RowsAffected;
            vars["@__rowcount"] = child.vars["@__rowcount"];
            foreach (var o in outputs) vars[o.Item2] = Coerce(o.Item2, child.vars[o.Item1]);
        }

        // A call of a scalar function kept by CREATE FUNCTION (tsql_udf in SQLite): its parameters take the
        // arguments, its body runs as a batch of its own and RETURN gives the value, as the declared return type.
        internal static object CallFunction(StandInConnection cn, string name, object[] args)
        {
            string definition = null;
            if (cn != null && cn.Inner != null)
                using (var c = cn.Inner.CreateCommand())
                {
                    c.CommandText = "SELECT definition FROM sys_functions WHERE name = @n";
                    c.Parameters.Add(new SqliteParameter("@n", name ?? ""));
                    definition = c.ExecuteScalar() as string;
                }
            if (definition == null)
                throw new NotSupportedException("SqlServerStandIn: SQL function dbo." + name + " is not in the repository and is not emulated.");
            IList<ParseError> errors;
            var script = new TSql160Parser(true).Parse(new StringReader(definition), out errors) as TSqlScript;
            if (errors.Count > 0)
                throw new StandInSqlException("SqlServerStandIn: function '" + name + "' does not parse: " + errors[0].Message);
            var body = script.Batches.SelectMany(b => b.Statements).OfType<FunctionStatementBody>().First();
            var child = new TSqlBatch(cn, null);
            child.tr = new TSqlTranslator(script.ScriptTokenStream, cn.GetColumnTypes());
            script.Accept(child.tr);
            if (args.Length != body.Parameters.Count)
                throw new StandInSqlException("An insufficient number of arguments were supplied for the procedure or function dbo." + name + ".");
            for (int i = 0; i < args.Length; i++)
            {
                var n = body.Parameters[i].VariableName.Value.ToLowerInvariant();
                child.varTypes[n] = TSqlTranslator.TypeText(body.Parameters[i].DataType);
                var arg = args[i] is DBNull ? null : args[i];
                if (arg as string == SqlFunctions.DefaultArgument)
                {
                    if (body.Parameters[i].Value == null)
                        throw new StandInSqlException("Procedure or function '" + name + "' expects parameter '" + body.Parameters[i].VariableName.Value + "', which was not supplied.");
                    arg = child.Eval(body.Parameters[i].Value);
                }
                child.vars[n] = child.Coerce(n, arg);
            }
            try
            {
                foreach (var x in body.StatementList.Statements) child.Exec(x);
            }
            catch (ReturnSignal) { }
            finally { SqlFunctions.Current = cn; }
            var v = child.returnValue;
            return Bind(v == null ? null : SqlFunctions.ConvertTo(TSqlTranslator.TypeText(((ScalarFunctionReturnType)body.ReturnType).DataType), v, null));
        }

        void Raw(string sql, object n, object v)
        {
            using (var c = cn.Inner.CreateCommand())
            {
                c.CommandText = sql;
                c.Parameters.Add(new SqliteParameter("@n", Bind(n)));
                c.Parameters.Add(new SqliteParameter("@v", Bind(v)));
                c.ExecuteNonQuery();
            }
        }

        // ---- evaluation -----------------------------------------------------------------------------
        object Eval(ScalarExpression e) { return e == null ? null : Scalar("SELECT " + tr.Emit(e)); }

        bool EvalBool(BooleanExpression p)
        {
            var v = Scalar("SELECT CASE WHEN " + tr.Emit(p) + " THEN 1 ELSE 0 END");
            return Convert.ToInt64(v) == 1;
        }

        object Coerce(string name, object v)
        {
            string type;
            if (v == null || v is DBNull || !varTypes.TryGetValue(name, out type)) return v is DBNull ? null : v;
            // the variable keeps the value as its declared type would (ConvertTo leaves other types as they are)
            return SqlFunctions.ConvertTo(type, v, null);
        }

        internal static object Bind(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime) return SqlFunctions.FormatDate((DateTime)v);
            if (v is Guid) return v.ToString().ToUpperInvariant();
            if (v is bool) return (bool)v ? 1L : 0L;
            // Decimals are bound as double, so values past about 15 significant digits lose
            // precision, unlike SQL Server's exact decimal.
            if (v is decimal) return (double)(decimal)v;
            if (v is int || v is short || v is byte || v is long) return Convert.ToInt64(v);
            if (v is Enum) return Convert.ToInt64(v);
            return v;
        }

        SqliteCommand Cmd(string sql)
        {
            var c = cn.Inner.CreateCommand();
            c.CommandText = sql;
            if (Trace) Console.Error.WriteLine("[SqlServerStandIn] " + sql);
            foreach (var n in ParamRef.Matches(sql).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).Distinct())
            {
                object v;
                vars.TryGetValue(n, out v);
                c.Parameters.Add(new SqliteParameter(n, Bind(v)));
            }
            return c;
        }

        Exception Wrap(Exception e, string sql)
        {
            if (e is NotSupportedException || e is StandInSqlException) return e;
            return new StandInSqlException(Message(e) + " [SQLite: " + sql + "]", e);
        }

        object Scalar(string sql)
        {
            try
            {
                using (var c = Cmd(sql))
                using (var r = c.ExecuteReader())
                    return r.Read() && !r.IsDBNull(0) ? RawValue(r, 0) : null;
            }
            catch (Exception e) { throw Wrap(e, sql); }
        }

        void Dml(string sql)
        {
            try
            {
                using (var c = Cmd(sql))
                {
                    var n = c.ExecuteNonQuery();
                    if (n < 0) n = 0;
                    vars["@__rowcount"] = (long)n;
                    RowsAffected += n;
                }
            }
            catch (Exception e) { throw Wrap(e, sql); }
        }

        static object RawValue(SqliteDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (Exception) { return Convert.ToString(r.GetString(i), CultureInfo.InvariantCulture); }
        }

        // A result set as a DataTable typed the way SQL Server types it: declared column type first,
        // then the schema's type for a column of that name, then the values themselves.
        DataTable Query(string sql)
        {
            try
            {
                using (var c = Cmd(sql))
                using (var r = c.ExecuteReader())
                {
                    int n = r.FieldCount;
                    var names = new string[n];
                    var types = new Type[n];
                    var declared = new bool[n];
                    var map = cn.GetColumnTypes();
                    for (int i = 0; i < n; i++)
                    {
                        names[i] = r.GetName(i);
                        var decl = r.GetDataTypeName(i);
                        string byName;
                        if (!string.IsNullOrEmpty(decl)) { types[i] = SqlFunctions.ClrType(decl); declared[i] = true; }
                        else if (map.TryGetValue(names[i] ?? "", out byName) && SqlFunctions.ClrType(byName) != typeof(string)) types[i] = SqlFunctions.ClrType(byName);
                    }
                    // numeric(p,s)/money columns keep their scale, as SQL Server returns them (10.50, not 10.5)
                    var scales = new int[n];
                    for (int i = 0; i < n; i++)
                    {
                        var m = Regex.Match(declared[i] ? r.GetDataTypeName(i) : "", @"^\s*(numeric|decimal)\s*\(\s*\d+\s*,\s*(\d+)\s*\)|^\s*(money)\b", RegexOptions.IgnoreCase);
                        scales[i] = !m.Success ? -1 : m.Groups[3].Success ? 4 : int.Parse(m.Groups[2].Value);
                    }
                    var rows = new List<object[]>();
                    while (r.Read())
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++)
                        {
                            row[i] = r.IsDBNull(i) ? null : RawValue(r, i);
                            if (scales[i] >= 0 && row[i] is decimal) row[i] = decimal.Round((decimal)row[i], scales[i]) + new decimal(0, 0, 0, false, (byte)scales[i]);
                        }
                        rows.Add(row);
                    }
                    var dt = new DataTable();
                    for (int i = 0; i < n; i++)
                    {
                        var type = types[i];
                        if (type != null && !rows.All(row => row[i] == null || type.IsInstanceOfType(row[i]) || TryConvert(row, i, type))) type = null;
                        if (type == null) type = Infer(rows, i);
                        var name = string.IsNullOrEmpty(names[i]) ? "Column" + (i + 1) : names[i];
                        var unique = name;
                        // Duplicate column names get a number appended (Id, Id1), where
                        // SqlDataReader returns the names unchanged.
                        for (int k = 1; dt.Columns.Contains(unique); k++) unique = name + k;
                        dt.Columns.Add(unique, type);
                    }
                    dt.BeginLoadData();
                    foreach (var row in rows)
                        dt.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
                    dt.EndLoadData();
                    dt.AcceptChanges();
                    return dt;
                }
            }
            catch (Exception e) { throw Wrap(e, sql); }
        }

        static bool TryConvert(object[] row, int i, Type type)
        {
            var v = SqlFunctions.ToClr(row[i], type);
            if (v == null) return false;
            row[i] = v;
            return true;
        }

        static readonly Regex IsoDate = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d{1,7})?$");

        static Type Infer(List<object[]> rows, int i)
        {
            var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
            // A column with no declared or schema type and only NULLs is typed string, where SQL
            // Server keeps the type of the expression.
            if (values.Count == 0) return typeof(string);
            if (values.All(v => v is long))
            {
                // An undeclared integer column whose values all fit in int becomes int, so the
                // column type follows the values rather than the expression as on SQL Server.
                if (values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue))
                {
                    foreach (var r in rows) if (r[i] != null) r[i] = (int)(long)r[i];
                    return typeof(int);
                }
                return typeof(long);
            }
            if (values.All(v => v is long || v is double))
            {
                foreach (var r in rows) if (r[i] != null) r[i] = Convert.ToDecimal(r[i], CultureInfo.InvariantCulture);
                return typeof(decimal);
            }
            if (values.All(v => v is string && IsoDate.IsMatch((string)v)))
            {
                foreach (var r in rows) if (r[i] != null) r[i] = SqlFunctions.ParseDate(r[i]).Value;
                return typeof(DateTime);
            }
            if (values.All(v => v is string)) return typeof(string);
            var first = values[0].GetType();
            if (values.All(v => v.GetType() == first)) return first;
            foreach (var r in rows) if (r[i] != null && !(r[i] is byte[])) r[i] = Convert.ToString(r[i], CultureInfo.InvariantCulture);
            return typeof(string);
        }
    }
}
