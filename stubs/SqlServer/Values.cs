// Stand-in for Microsoft SQL Server: value conversions between .NET, SQLite storage and SQL Server types, and the
// SQL Server functions that SQLite lacks (registered on every connection under a tsql_ prefix).
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class Values
    {
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly string[] s_dateFormats =
        {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm",
            "yyyy/MM/dd", "yyyy/M/d", "yyyy-M-d", "yyyy/M/d H:mm:ss", "yyyy-M-d H:mm:ss", "yyyyMMdd",
            "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy",
        };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>A text that is a date (ISO forms, or month/day/year as a us_english server reads it; never the client's culture).</summary>
        internal static bool TryDate(string s, out DateTime d)
        {
            return DateTime.TryParseExact(s.Trim(), s_dateFormats, Inv, DateTimeStyles.None, out d);
        }

        /// <summary>A .NET value as SQLite stores it.</summary>
        internal static object ToStorage(object v)
        {
            switch (v)
            {
                case null: case DBNull: return null;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(DateFormat, Inv);
                // Decimals are stored as double here, so they keep only about 15 significant
                // digits. SQL Server's decimal and money stay exact.
                case decimal m: return (double)m;
                case float f: return (double)f;
                case double x: return x;
                case byte or sbyte or short or ushort or int or uint or long: return Convert.ToInt64(v);
                case string or byte[]: return v;
                default: return Convert.ToString(v, Inv);
            }
        }

        static string TypeName(string type, out int? len, out int? scale)
        {
            len = scale = null;
            type = type.Trim().Trim('[', ']').ToLowerInvariant();
            int p = type.IndexOf('(');
            if (p < 0) return type;
            var args = type.Substring(p + 1).TrimEnd(')').Split(',');
            if (int.TryParse(args[0].Trim(), out var l)) len = l;
            if (args.Length > 1 && int.TryParse(args[1].Trim(), out var s)) scale = s;
            return type.Substring(0, p).Trim().TrimEnd(']').Trim('[');
        }

        internal static double? ToDouble(object v)
        {
            switch (v)
            {
                case null: case DBNull: return null;
                case long l: return l;
                case double d: return d;
                case string s:
                    s = s.Trim();
                    if (double.TryParse(s, NumberStyles.Float, Inv, out var x)) return x;
                    throw new StandInException("Error converting data type varchar to numeric: '" + s + "'.");
                default: return Convert.ToDouble(v, Inv);
            }
        }

        static string ToText(object v)
        {
            switch (v)
            {
                case double d: return ((decimal)d).ToString(Inv);
                case byte[] b: return Convert.ToBase64String(b);
                default: return Convert.ToString(v, Inv);
            }
        }

        /// <summary>Converts a stored value to a SQL Server type (CONVERT/CAST, typed variables and parameters).</summary>
        internal static object Coerce(object v, string type, int style = -1)
        {
            if (v is DBNull) v = null;
            if (v == null || type == null) return v;
            var name = TypeName(type, out var len, out var scale);
            switch (name)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                    if (v is string si && long.TryParse(si.Trim(), NumberStyles.Integer, Inv, out var li)) return li;
                    // A numeric text such as '1.5' is truncated to 1 here, and nothing checks the
                    // range of int, smallint or tinyint. SQL Server rejects '1.5' as an int and
                    // raises an arithmetic overflow for values out of range.
                    return (long)Math.Truncate(ToDouble(v).Value);
                case "bit":
                    if (v is string sb)
                    {
                        sb = sb.Trim();
                        if (sb.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                        if (sb.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                    }
                    return ToDouble(v).Value != 0 ? 1L : 0L;
                case "decimal": case "numeric": case "money": case "smallmoney": case "float": case "real":
                    var d = ToDouble(v).Value;
                    int sc = scale ?? (name == "decimal" || name == "numeric" ? 0 : name.EndsWith("money") ? 4 : -1);
                    return sc >= 0 ? Math.Round(d, sc, MidpointRounding.AwayFromZero) : d;
                case "datetime": case "date": case "smalldatetime": case "datetime2":
                    return ToDateText(v);
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    string t;
                    if (v is string vs && style >= 0 && TryDate(vs, out var dd)) t = DateStyle(dd, style);
                    else t = ToText(v);
                    // With no length given, the text is left untruncated here, while SQL Server's
                    // CAST and CONVERT to varchar default to 30 characters.
                    if (len != null && t.Length > len.Value) t = t.Substring(0, len.Value);
                    return t;
                case "varbinary": case "binary": case "image":
                    // Text becomes UTF-8 bytes here. SQL Server uses the column's code page for
                    // varchar and UTF-16 for nvarchar, so non-ASCII text gives different bytes.
                    return v is string bs ? System.Text.Encoding.UTF8.GetBytes(bs) : v;
                default:
                    return v;
            }
        }

        static string DateStyle(DateTime d, int style)
        {
            switch (style)
            {
                // Styles 21 and 121 print no milliseconds here, unlike SQL Server's yyyy-mm-dd
                // hh:mi:ss.mmm. Any style not listed falls back to DateFormat instead of SQL
                // Server's own format for that style.
                case 23: case 21: case 120: case 121: case 20: return d.ToString(style == 23 ? "yyyy-MM-dd" : DateFormat, Inv);
                case 112: return d.ToString("yyyyMMdd", Inv);
                case 102: return d.ToString("yyyy.MM.dd", Inv);
                case 111: return d.ToString("yyyy/MM/dd", Inv);
                case 108: return d.ToString("HH:mm:ss", Inv);
                default: return d.ToString(DateFormat, Inv);
            }
        }

        internal static string ToDateText(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is string s)
            {
                if (TryDate(s, out var d)) return d.ToString(DateFormat, Inv);
                throw new StandInException("Conversion failed when converting date and/or time from character string: '" + s + "'.");
            }
            var x = ToDouble(v).Value;
            return new DateTime(1900, 1, 1).AddDays(x).ToString(DateFormat, Inv);
        }

        static DateTime? AsDate(object v)
        {
            var t = ToDateText(v);
            return t == null ? null : DateTime.ParseExact(t, DateFormat, Inv);
        }

        /// <summary>The .NET type of a SQL Server declared type; null when the name is a SQLite storage class.</summary>
        internal static Type ClrType(string declared)
        {
            if (string.IsNullOrEmpty(declared) || declared is "TEXT" or "INTEGER" or "REAL" or "BLOB") return null;
            var name = TypeName(declared.Split(' ')[0], out _, out _);
            switch (name)
            {
                case "bit": return typeof(bool);
                case "int": case "smallint": case "tinyint": return typeof(int);
                case "bigint": return typeof(long);
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                case "float": return typeof(double);
                case "datetime": case "date": case "smalldatetime": case "datetime2": return typeof(DateTime);
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname": return typeof(string);
                case "varbinary": case "binary": case "image": return typeof(byte[]);
                default: return null;
            }
        }

        /// <summary>A stored value as the .NET type of its column.</summary>
        internal static object FromStorage(object v, Type t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (t == null || t == typeof(object)) return v;
            if (t == typeof(bool)) return v is string s ? Coerce(s, "bit").Equals(1L) : ToDouble(v) != 0;
            if (t == typeof(int)) return (int)(long)Coerce(v, "bigint");
            if (t == typeof(long)) return (long)Coerce(v, "bigint");
            if (t == typeof(decimal)) return (decimal)ToDouble(v).Value;
            if (t == typeof(double)) return ToDouble(v).Value;
            if (t == typeof(DateTime)) return AsDate(v).Value;
            if (t == typeof(string)) return ToText(v);
            return v;
        }

        /// <summary>SQL Server's '+': concatenation when a side is text, date plus days, else addition.</summary>
        static object Add(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is string sa && b is string sb) return sa + sb;
            if (a is string da && TryIsoDate(da, out var d1) && !(b is string)) return d1.AddDays(ToDouble(b).Value).ToString(DateFormat, Inv);
            // Text plus a number is concatenated here. SQL Server converts the text to the
            // number's type, so '1' + 1 gives 2 there, and 'a' + 1 raises an error.
            if (a is string || b is string) return ToText(a) + ToText(b);
            if (a is long la && b is long lb) return la + lb;
            return ToDouble(a).Value + ToDouble(b).Value;
        }

        static bool TryIsoDate(string s, out DateTime d) =>
            DateTime.TryParseExact(s, DateFormat, Inv, DateTimeStyles.None, out d);

        static long DatePart(string part, DateTime d)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return d.Year;
                case "month": case "mm": case "m": return d.Month;
                case "day": case "dd": case "d": return d.Day;
                case "quarter": case "qq": case "q": return (d.Month - 1) / 3 + 1;
                case "dayofyear": case "dy": return d.DayOfYear;
                case "weekday": case "dw": return (long)d.DayOfWeek + 1;
                case "hour": case "hh": return d.Hour;
                case "minute": case "mi": case "n": return d.Minute;
                case "second": case "ss": case "s": return d.Second;
                default: throw new StandInException("Unknown date part " + part);
            }
        }

        static DateTime DateAdd(string part, long n, DateTime d)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return d.AddYears((int)n);
                case "quarter": case "qq": case "q": return d.AddMonths(3 * (int)n);
                case "month": case "mm": case "m": return d.AddMonths((int)n);
                case "day": case "dd": case "d": case "dayofyear": case "dy": case "weekday": case "dw": return d.AddDays(n);
                case "week": case "wk": case "ww": return d.AddDays(7 * n);
                case "hour": case "hh": return d.AddHours(n);
                case "minute": case "mi": case "n": return d.AddMinutes(n);
                case "second": case "ss": case "s": return d.AddSeconds(n);
                default: throw new StandInException("Unknown date part " + part);
            }
        }

        static long DateDiff(string part, DateTime a, DateTime b)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return b.Year - a.Year;
                case "quarter": case "qq": case "q": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
                case "month": case "mm": case "m": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
                case "day": case "dd": case "d": return (long)(b.Date - a.Date).TotalDays;
                // Hours, minutes and the default seconds case count whole elapsed units here,
                // while SQL Server counts boundaries crossed. From 10:59 to 11:01 this gives 0
                // hours, but SQL Server gives 1. Unknown parts such as week fall to seconds
                // instead of raising an error.
                case "hour": case "hh": return (long)(b - a).TotalHours;
                case "minute": case "mi": case "n": return (long)(b - a).TotalMinutes;
                default: return (long)(b - a).TotalSeconds;
            }
        }

        static object Arg(object[] a, int i) => i < a.Length && !(a[i] is DBNull) ? a[i] : null;

        static readonly System.Text.Encoding s_gb = GetGb();

        static System.Text.Encoding GetGb()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            return System.Text.Encoding.GetEncoding(936);
        }

        /// <summary>SQL Server's Chinese_PRC_CI collation: case-insensitive, trailing spaces ignored, Chinese in GB2312 (pinyin) order.</summary>
        internal static int Collate(string a, string b)
        {
            a = a.TrimEnd(' ').ToUpperInvariant();
            b = b.TrimEnd(' ').ToUpperInvariant();
            var x = s_gb.GetBytes(a);
            var y = s_gb.GetBytes(b);
            for (int i = 0; i < x.Length && i < y.Length; i++)
                if (x[i] != y[i]) return x[i] < y[i] ? -1 : 1;
            return x.Length != y.Length ? x.Length.CompareTo(y.Length) : string.CompareOrdinal(a, b);
        }

        /// <summary>Registers the SQL Server functions and collation on a SQLite connection.</summary>
        internal static void Register(SqliteConnection c)
        {
            c.CreateCollation("TSQL", Collate);
            c.CreateFunction("tsql_add", (object[] a) => Add(Arg(a, 0), Arg(a, 1)), true);
            c.CreateFunction("tsql_getdate", (object[] a) => (object)DateTime.Now.ToString(DateFormat, Inv), false);
            c.CreateFunction("tsql_year", (object[] a) => (object)AsDate(Arg(a, 0))?.Year, true);
            c.CreateFunction("tsql_month", (object[] a) => (object)AsDate(Arg(a, 0))?.Month, true);
            c.CreateFunction("tsql_day", (object[] a) => (object)AsDate(Arg(a, 0))?.Day, true);
            c.CreateFunction("tsql_datepart", (object[] a) => Arg(a, 1) == null ? null : (object)DatePart((string)a[0], AsDate(a[1]).Value), true);
            c.CreateFunction("tsql_dateadd", (object[] a) => Arg(a, 1) == null || Arg(a, 2) == null ? null
                : DateAdd((string)a[0], (long)Coerce(a[1], "bigint"), AsDate(a[2]).Value).ToString(DateFormat, Inv), true);
            c.CreateFunction("tsql_datediff", (object[] a) => Arg(a, 1) == null || Arg(a, 2) == null ? null
                : (object)DateDiff((string)a[0], AsDate(a[1]).Value, AsDate(a[2]).Value), true);
            c.CreateFunction("tsql_left", (object[] a) =>
            {
                var s = Arg(a, 0) == null ? null : ToText(a[0]);
                if (s == null || Arg(a, 1) == null) return null;
                var n = (int)(long)Coerce(a[1], "int");
                // A negative length is clamped to an empty result here, while SQL Server's LEFT
                // raises an invalid length error.
                return (object)s.Substring(0, Math.Max(0, Math.Min(n, s.Length)));
            }, true);
            c.CreateFunction("tsql_right", (object[] a) =>
            {
                var s = Arg(a, 0) == null ? null : ToText(a[0]);
                if (s == null || Arg(a, 1) == null) return null;
                var n = Math.Max(0, Math.Min((int)(long)Coerce(a[1], "int"), s.Length));
                return (object)s.Substring(s.Length - n);
            }, true);
            c.CreateFunction("tsql_len", (object[] a) => Arg(a, 0) == null ? null : (object)(long)ToText(a[0]).TrimEnd(' ').Length, true);
            c.CreateFunction("tsql_charindex", (object[] a) =>
            {
                if (Arg(a, 0) == null || Arg(a, 1) == null) return null;
                int start = Arg(a, 2) == null ? 0 : Math.Max(0, (int)(long)Coerce(a[2], "int") - 1);
                var s = ToText(a[1]);
                if (start > s.Length) return (object)0L;
                return (object)(long)(s.IndexOf(ToText(a[0]), start, StringComparison.OrdinalIgnoreCase) + 1);
            }, true);
            c.CreateFunction("tsql_convert", (object[] a) => Coerce(Arg(a, 1), (string)a[0], Arg(a, 2) == null ? -1 : (int)(long)Coerce(a[2], "int")), true);
        }
    }

    /// <summary>An error raised by the T-SQL (RAISERROR, THROW) or by a conversion, as SQL Server reports it.</summary>
    public sealed class StandInException : System.Data.Common.DbException
    {
        public StandInException(string message) : base(message) { }
    }
}
