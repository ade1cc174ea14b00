// Part of the SQL Server stand-in (see SqlServerStandInProvider.cs): the T-SQL functions SQLite lacks,
// registered on every connection, and the value conversions shared with TSqlBatch.
// Dates are stored as text 'yyyy-MM-dd HH:mm:ss.fff' (what getdate() and bound DateTime values give).
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;

namespace jalriren.stubs.sqlserver
{
    static class SqlFunctions
    {
        static bool registered;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime Zero = new DateTime(1900, 1, 1);

        public static void Register()
        {
            lock (typeof(SqlFunctions))
            {
                if (registered) return;
                foreach (var t in typeof(SqlFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                    if (typeof(SqliteFunction).IsAssignableFrom(t)) SqliteFunction.RegisterFunction(t);
                registered = true;
            }
        }

        public static string FormatDate(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv); }

        static readonly string[] DateFormats = {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFF", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss",
            "yyyy-MM-dd HH:mm:ss.FFFFFFFK", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK" };

        public static DateTime? ParseDate(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime) return (DateTime)v;
            if (v is long || v is int)
            {
                var n = Convert.ToInt64(v);
                // An integer from 17530101 to 99991231 is read here as a yyyyMMdd date, while SQL
                // Server converts any integer to a datetime as a count of days from 1900-01-01, so
                // 20240101 would overflow there.
                if (n >= 17530101 && n <= 99991231) return DateTime.ParseExact(n.ToString(Inv), "yyyyMMdd", Inv);
                return Zero.AddDays(n);
            }
            if (v is double || v is decimal) return Zero.AddDays(Convert.ToDouble(v));
            DateTime d;
            var s = v.ToString().Trim();
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out d)) return d;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)) return d;
            return null;
        }

        static DateTime Date(object v)
        {
            var d = ParseDate(v);
            if (d == null) throw new FormatException("Conversion failed when converting date and/or time from character string: '" + v + "'.");
            return d.Value;
        }

        static bool IsDateText(object v)
        {
            var s = v as string;
            return s != null && s.Length >= 10 && s[4] == '-' && s[7] == '-' && char.IsDigit(s[0]) && ParseDate(s) != null;
        }

        static object Number(object v)
        {
            if (v is long || v is double) return v;
            if (v is int || v is short || v is byte || v is bool) return Convert.ToInt64(v);
            if (v is decimal || v is float) return Convert.ToDouble(v);
            var s = Convert.ToString(v, Inv).Trim();
            long l; double d;
            if (s.Length == 0) return 0L;
            if (long.TryParse(s, NumberStyles.Integer, Inv, out l)) return l;
            if (double.TryParse(s, NumberStyles.Float, Inv, out d)) return d;
            throw new FormatException("Conversion failed when converting the varchar value '" + s + "' to data type int.");
        }

        static object Arith(object a, object b, int sign)
        {
            a = Number(a); b = Number(b);
            if (a is long && b is long) return (long)a + sign * (long)b;
            return Convert.ToDouble(a) + sign * Convert.ToDouble(b);
        }

        // T-SQL '+': strings concatenate only when both sides are strings; a date plus a number adds days.
        public static object Add(object a, object b)
        {
            if (a == null || b == null || a is DBNull || b is DBNull) return null;
            if (a is string && b is string) return (string)a + (string)b;
            if (IsDateText(a) && !(b is string)) return FormatDate(Date(a).AddDays(Convert.ToDouble(b)));
            if (IsDateText(b) && !(a is string)) return FormatDate(Date(b).AddDays(Convert.ToDouble(a)));
            return Arith(a, b, 1);
        }

        public static object Sub(object a, object b)
        {
            if (a == null || b == null || a is DBNull || b is DBNull) return null;
            // Two date texts subtract to a day count as a double here, so a day and a half gives
            // 1.5, while SQL Server's datetime minus datetime gives a datetime counted from
            // 1900-01-01.
            if (IsDateText(a) && IsDateText(b)) return (Date(a) - Date(b)).TotalDays;
            if (IsDateText(a)) return FormatDate(Date(a).AddDays(-Convert.ToDouble(Number(b))));
            return Arith(a, b, -1);
        }

        static string Text(object x, int? style)
        {
            if (x is DateTime || (style != null && IsDateText(x)))
            {
                var d = Date(x);
                switch (style ?? 0)
                {
                    case 103: return d.ToString("dd/MM/yyyy", Inv);
                    case 3: return d.ToString("dd/MM/yy", Inv);
                    case 112: return d.ToString("yyyyMMdd", Inv);
                    case 12: return d.ToString("yyMMdd", Inv);
                    case 108: case 8: return d.ToString("HH:mm:ss", Inv);
                    case 120: case 20: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                    case 23: return d.ToString("yyyy-MM-dd", Inv);
                    case 104: return d.ToString("dd.MM.yyyy", Inv);
                    case 101: return d.ToString("MM/dd/yyyy", Inv);
                    case 126: return d.ToString("yyyy-MM-ddTHH:mm:ss.FFF", Inv);
                    // Any style not listed, and CAST without a style, gives yyyy-MM-dd
                    // HH:mm:ss.fff here, while SQL Server's style 0 for datetime gives the mon dd
                    // yyyy hh:miAM form.
                    default: return FormatDate(d);
                }
            }
            if (x is double) return ((double)x).ToString("0.############", Inv);
            if (x is byte[]) return Encoding.UTF8.GetString((byte[])x);
            return Convert.ToString(x, Inv);
        }

        // CONVERT(type, x, style) / CAST(x AS type); type text as "varchar(20)", "numeric(14,2)", "date"
        public static object ConvertTo(string type, object x, int? style)
        {
            if (x == null || x is DBNull) return null;
            var t = type.ToLowerInvariant();
            var paren = t.IndexOf('(');
            var baseType = paren < 0 ? t : t.Substring(0, paren);
            var args = paren < 0 ? new string[0] : t.Substring(paren + 1).TrimEnd(')').Split(',');
            switch (baseType)
            {
                case "date": return FormatDate(Date(x).Date);
                case "datetime": case "smalldatetime": case "datetime2": case "datetimeoffset":
                    return FormatDate(Date(x));
                case "time": return Date(x).ToString("HH:mm:ss.fff", Inv);
                case "int": case "bigint": case "smallint": case "tinyint":
                    {
                        // The day count is truncated here, so an afternoon time stays on its own
                        // day, while SQL Server rounds a datetime to the nearest day when casting
                        // it to int.
                        if (x is DateTime || IsDateText(x)) return (long)(Date(x) - Zero).TotalDays;
                        var n = Number(x);
                        // Text such as '1.5' is truncated to 1 here, where SQL Server fails to
                        // convert that varchar to int.
                        return n is long ? n : (long)Math.Truncate((double)n);
                    }
                case "bit": return Convert.ToDouble(Number(x is string && bool.TryParse((string)x, out var bb) ? (bb ? 1L : 0L) : x)) != 0 ? 1L : 0L;
                case "decimal": case "numeric":
                    {
                        var scale = args.Length > 1 ? int.Parse(args[1].Trim(), Inv) : 0;
                        return Math.Round(Convert.ToDouble(Number(x)), scale, MidpointRounding.AwayFromZero);
                    }
                // Math.Round without a mode sends midpoints to even here, while SQL Server rounds
                // them away from zero when converting to money.
                case "money": case "smallmoney": return Math.Round(Convert.ToDouble(Number(x)), 4);
                case "float": case "real": return Convert.ToDouble(Number(x));
                // Any text is accepted and only uppercased here, while SQL Server fails on text
                // that is not a GUID.
                case "uniqueidentifier": return Text(x, null).ToUpperInvariant();
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    {
                        var s = Text(x, style);
                        int len = 30;
                        if (args.Length > 0 && args[0].Trim() != "max") len = int.Parse(args[0].Trim(), Inv);
                        else if (args.Length > 0 || baseType.Contains("text")) len = int.MaxValue;
                        return s.Length > len ? s.Substring(0, len) : s;
                    }
                default: return x;
            }
        }

        // declared SQL Server type -> CLR type (the same map Mono.Data.Sqlite applies to declared columns)
        public static Type ClrType(string decl)
        {
            var t = decl.ToLowerInvariant();
            var p = t.IndexOf('(');
            if (p >= 0) t = t.Substring(0, p);
            switch (t.Trim())
            {
                case "int": return typeof(int);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bigint": case "integer": return typeof(long);
                case "bit": case "bool": case "boolean": return typeof(bool);
                case "decimal": case "numeric": case "num": case "money": case "smallmoney": return typeof(decimal);
                case "datetime": case "date": case "smalldatetime": case "datetime2": case "time": return typeof(DateTime);
                case "uniqueidentifier": case "guid": return typeof(Guid);
                case "float": case "double": return typeof(double);
                case "real": return typeof(float);
                case "image": case "varbinary": case "binary": case "blob": case "timestamp": return typeof(byte[]);
                default: return typeof(string);
            }
        }

        public static object ToClr(object v, Type type)
        {
            try
            {
                if (type == typeof(string)) return v is byte[] ? null : Text(v, null);
                if (type == typeof(DateTime)) return ParseDate(v);
                if (type == typeof(Guid)) { Guid g; return Guid.TryParse(Convert.ToString(v, Inv), out g) ? (object)g : null; }
                if (type == typeof(bool)) return Convert.ToDouble(Number(v)) != 0;
                if (type == typeof(byte[])) return v as byte[];
                return Convert.ChangeType(Number(v), type, Inv);
            }
            catch (Exception) { return null; }
        }

        public static bool ValidGtin(string code)
        {
            code = (code ?? "").Trim();
            if (!(code.Length == 8 || code.Length == 12 || code.Length == 13 || code.Length == 14) || !code.All(char.IsDigit)) return false;
            int sum = 0;
            for (int i = code.Length - 2, w = 3; i >= 0; i--, w = 4 - w) sum += (code[i] - '0') * w;
            return (10 - sum % 10) % 10 == code[code.Length - 1] - '0';
        }

        static string Hash(object clear)
        {
            using (var sha = SHA256.Create())
                return "0x" + string.Concat(sha.ComputeHash(Encoding.Unicode.GetBytes(Convert.ToString(clear, Inv) ?? "")).Select(b => b.ToString("X2")));
        }

        static int Int(object v) { return Convert.ToInt32(Number(v)); }
        static string Str(object v) { return v == null || v is DBNull ? null : Text(v, null); }

        // ---- SQLite functions ------------------------------------------------------------------------
        [ThreadStatic] internal static StandInConnection Current;   // the connection of the batch running, for tsql_udf

        [SqliteFunction(Name = "tsql_udf", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class Udf : SqliteFunction { public override object Invoke(object[] a) { return TSqlBatch.CallFunction(Current, Str(a[0]), a.Skip(1).ToArray()); } }

        // DEFAULT given as an argument of a user function: a mark that CallFunction replaces with the parameter's default
        internal const string DefaultArgument = "\u0001DEFAULT\u0001";

        [SqliteFunction(Name = "tsql_default", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class DefaultArg : SqliteFunction { public override object Invoke(object[] a) { return DefaultArgument; } }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetDate : SqliteFunction { public override object Invoke(object[] a) { return FormatDate(DateTime.Now); } }

        [SqliteFunction(Name = "getutcdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetUtcDate : SqliteFunction { public override object Invoke(object[] a) { return FormatDate(DateTime.UtcNow); } }

        [SqliteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class NewId : SqliteFunction { public override object Invoke(object[] a) { return Guid.NewGuid().ToString().ToUpperInvariant(); } }

        [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class TConvert : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                return ConvertTo(Str(a[0]), a[1], a.Length > 2 && a[2] != null && !(a[2] is DBNull) ? Int(a[2]) : (int?)null);
            }
        }

        [SqliteFunction(Name = "tsql_add", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class TAdd : SqliteFunction { public override object Invoke(object[] a) { return a.Skip(1).Aggregate(a[0], Add); } }

        [SqliteFunction(Name = "tsql_sub", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class TSub : SqliteFunction { public override object Invoke(object[] a) { return Sub(a[0], a[1]); } }

        // T-SQL '/': whole numbers divide as integers; with a decimal operand (decimal: the translator's reading of the
        // operand types) the quotient keeps 6 decimals, the scale SQL Server gives it once its precision passes 38
        [SqliteFunction(Name = "tsql_div", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class TDiv : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[0] == null || a[1] == null || a[0] is DBNull || a[1] is DBNull) return null;
                object x = Number(a[0]), y = Number(a[1]);
                // A zero divisor gives NULL here, where SQL Server with its default settings stops
                // with a divide by zero error.
                if (Convert.ToDouble(y) == 0) return null;
                if (Int(a[2]) == 0) return x is long && y is long ? (object)((long)x / (long)y) : Convert.ToDouble(x) / Convert.ToDouble(y);
                var q = Convert.ToDecimal(x, Inv) / Convert.ToDecimal(y, Inv);
                return (double)(Math.Truncate(q * 1000000m) / 1000000m);
            }
        }

        static DateTime Add(string part, double n, DateTime d)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return d.AddYears((int)n);
                case "quarter": case "qq": case "q": return d.AddMonths(3 * (int)n);
                case "month": case "mm": case "m": return d.AddMonths((int)n);
                case "week": case "wk": case "ww": return d.AddDays(7 * n);
                case "hour": case "hh": return d.AddHours(n);
                case "minute": case "mi": case "n": return d.AddMinutes(n);
                case "second": case "ss": case "s": return d.AddSeconds(n);
                case "millisecond": case "ms": return d.AddMilliseconds(n);
                default: return d.AddDays(n);   // day, dd, d, dayofyear, dy, y, weekday, dw
            }
        }

        [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[1] == null || a[2] == null || a[1] is DBNull || a[2] is DBNull) return null;
                return FormatDate(Add(Str(a[0]), Convert.ToDouble(Number(a[1])), Date(a[2])));
            }
        }

        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[1] == null || a[2] == null || a[1] is DBNull || a[2] is DBNull) return null;
                DateTime x = Date(a[1]), y = Date(a[2]);
                switch (Str(a[0]).ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy": return (long)(y.Year - x.Year);
                    case "month": case "mm": case "m": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    // Weeks, hours, minutes and seconds count whole elapsed units here, rounded
                    // down, while SQL Server counts the boundaries crossed: 10:59 to 11:01 gives 0
                    // hours here and 1 there.
                    case "week": case "wk": case "ww": return (long)Math.Floor((y.Date - x.Date).TotalDays / 7);
                    case "hour": case "hh": return (long)Math.Floor((y - x).TotalHours);
                    case "minute": case "mi": case "n": return (long)Math.Floor((y - x).TotalMinutes);
                    case "second": case "ss": case "s": return (long)Math.Floor((y - x).TotalSeconds);
                    case "millisecond": case "ms": return (long)(y - x).TotalMilliseconds;
                    default: return (long)(y.Date - x.Date).TotalDays;
                }
            }
        }

        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class DatePart : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[1] == null || a[1] is DBNull) return null;
                var d = Date(a[1]);
                switch (Str(a[0]).ToLowerInvariant())
                {
                    case "year": case "yy": case "yyyy": return (long)d.Year;
                    case "month": case "mm": case "m": return (long)d.Month;
                    case "hour": case "hh": return (long)d.Hour;
                    case "minute": case "mi": case "n": return (long)d.Minute;
                    case "second": case "ss": case "s": return (long)d.Second;
                    case "weekday": case "dw": return (long)d.DayOfWeek + 1;
                    case "dayofyear": case "dy": case "y": return (long)d.DayOfYear;
                    // Parts not listed, such as quarter, week or millisecond, give the day of the
                    // month here, where SQL Server gives the quarter, the week number or the
                    // milliseconds.
                    default: return (long)d.Day;
                }
            }
        }

        [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Year : SqliteFunction { public override object Invoke(object[] a) { return a[0] == null || a[0] is DBNull ? null : (object)(long)Date(a[0]).Year; } }
        [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Month : SqliteFunction { public override object Invoke(object[] a) { return a[0] == null || a[0] is DBNull ? null : (object)(long)Date(a[0]).Month; } }
        [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Day : SqliteFunction { public override object Invoke(object[] a) { return a[0] == null || a[0] is DBNull ? null : (object)(long)Date(a[0]).Day; } }

        [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Left : SqliteFunction
        {
            /// <summary>
            /// A negative length gives an empty string here and in tsql_right, where SQL Server
            /// raises an invalid length parameter error.
            /// </summary>
            public override object Invoke(object[] a) { var s = Str(a[0]); if (s == null) return null; var n = Math.Max(0, Int(a[1])); return n >= s.Length ? s : s.Substring(0, n); }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Right : SqliteFunction
        {
            public override object Invoke(object[] a) { var s = Str(a[0]); if (s == null) return null; var n = Math.Max(0, Int(a[1])); return n >= s.Length ? s : s.Substring(s.Length - n); }
        }

        [SqliteFunction(Name = "tsql_len", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Len : SqliteFunction { public override object Invoke(object[] a) { var s = Str(a[0]); return s == null ? null : (object)(long)s.TrimEnd(' ').Length; } }

        [SqliteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                string sub = Str(a[0]), s = Str(a[1]);
                if (sub == null || s == null) return null;
                int start = a.Length > 2 && a[2] != null && !(a[2] is DBNull) ? Math.Max(1, Int(a[2])) : 1;
                if (start > s.Length) return 0L;
                // An empty search text gives the start position here, 1 by default, where SQL
                // Server's CHARINDEX gives 0.
                return (long)(s.IndexOf(sub, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        [SqliteFunction(Name = "replicate", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Replicate : SqliteFunction
        {
            public override object Invoke(object[] a) { var s = Str(a[0]); if (s == null || a[1] == null || a[1] is DBNull) return null; var n = Int(a[1]); return n < 0 ? null : string.Concat(Enumerable.Repeat(s, n)); }
        }

        [SqliteFunction(Name = "space", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Space : SqliteFunction { public override object Invoke(object[] a) { return new string(' ', Math.Max(0, Int(a[0]))); } }

        [SqliteFunction(Name = "translate", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class Translate : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                string s = Str(a[0]), from = Str(a[1]) ?? "", to = Str(a[2]) ?? "";
                if (s == null) return null;
                if (from.Length != to.Length) throw new ArgumentException("The second and third arguments of the TRANSLATE built-in function must contain an equal number of characters.");
                return new string(s.Select(c => { var i = from.IndexOf(c); return i >= 0 ? to[i] : c; }).ToArray());
            }
        }

        [SqliteFunction(Name = "isnumeric", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class IsNumeric : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[0] == null || a[0] is DBNull) return 0L;
                if (a[0] is long || a[0] is double) return 1L;
                double d;
                return double.TryParse(Str(a[0]).Trim(), NumberStyles.Any, Inv, out d) ? 1L : 0L;
            }
        }

        [SqliteFunction(Name = "pwdencrypt", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class PwdEncrypt : SqliteFunction { public override object Invoke(object[] a) { return a[0] == null || a[0] is DBNull ? null : Hash(a[0]); } }

        [SqliteFunction(Name = "pwdcompare", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class PwdCompare : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[0] == null || a[1] == null || a[0] is DBNull || a[1] is DBNull) return null;
                var stored = a[1] is byte[] ? "0x" + string.Concat(((byte[])a[1]).Select(b => b.ToString("X2"))) : Str(a[1]);
                return string.Equals(stored, Hash(a[0]), StringComparison.OrdinalIgnoreCase) ? 1L : 0L;
            }
        }

        // dbo.validagtin (body not in the repository): 'S' when the code is a GTIN-8/12/13/14 with a right check digit, else 'N'
        [SqliteFunction(Name = "validagtin", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class ValidaGtin : SqliteFunction { public override object Invoke(object[] a) { return ValidGtin(Str(a[0])) ? "S" : "N"; } }

        [SqliteFunction(Name = "str", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class Str_ : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[0] == null || a[0] is DBNull) return null;
                int len = a.Length > 1 ? Int(a[1]) : 10, dec = a.Length > 2 ? Int(a[2]) : 0;
                // A number wider than the length is returned in full here, where SQL Server's STR
                // fills the length with asterisks, so STR(123456, 3) gives '***' there.
                return Convert.ToDouble(Number(a[0])).ToString("F" + dec, Inv).PadLeft(len);
            }
        }

        // Collation of text columns: case-insensitive (all letters), accent-sensitive, trailing blanks ignored, as SQL_Latin1_General_CP1_CI_AS
        [SqliteFunction(Name = "TSQL_CI", FuncType = FunctionType.Collation)]
        public class CaseInsensitive : SqliteFunction
        {
            public override int Compare(string x, string y)
            {
                return string.Compare((x ?? "").TrimEnd(' '), (y ?? "").TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
            }
        }

        [SqliteFunction(Name = "TSQL_CI_AI", FuncType = FunctionType.Collation)]
        public class CaseAccentInsensitive : SqliteFunction
        {
            public override int Compare(string x, string y)
            {
                return string.Compare((x ?? "").TrimEnd(' '), (y ?? "").TrimEnd(' '), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
            }
        }

        // LIKE as SQL Server's case-insensitive collations do it, for non-ASCII letters too: tsql_like(pattern, value[, escape])
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Text.RegularExpressions.Regex> likeCache =
            new System.Collections.Concurrent.ConcurrentDictionary<string, System.Text.RegularExpressions.Regex>();

        [SqliteFunction(Name = "tsql_like", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class Like : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                string pattern = Str(a[0]), value = Str(a[1]), esc = a.Length > 2 ? Str(a[2]) : null;
                if (pattern == null || value == null) return null;
                var rx = likeCache.GetOrAdd(pattern + "\u0001" + esc, _ =>
                {
                    var sb = new StringBuilder("^");
                    for (int i = 0; i < pattern.Length; i++)
                    {
                        char c = pattern[i];
                        if (esc != null && esc.Length == 1 && c == esc[0] && i + 1 < pattern.Length) sb.Append(System.Text.RegularExpressions.Regex.Escape(pattern[++i].ToString()));
                        else if (c == '%') sb.Append(".*");
                        else if (c == '_') sb.Append('.');
                        else if (c == '[')
                        {
                            int end = pattern.IndexOf(']', i + 1);
                            if (end < 0) { sb.Append("\\["); continue; }
                            var set = pattern.Substring(i + 1, end - i - 1);
                            sb.Append('[').Append(set.StartsWith("^") ? "^" + set.Substring(1).Replace("\\", "\\\\") : set.Replace("\\", "\\\\")).Append(']');
                            i = end;
                        }
                        else sb.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
                    }
                    return new System.Text.RegularExpressions.Regex(sb.Append("$").ToString(),
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                });
                return rx.IsMatch(value) ? 1L : 0L;
            }
        }
    }
}
