/*
 * Converts loosely typed values into strings, numbers, booleans and dates, and turns values into
 * T-SQL literals. All numeric conversions go through fn数值, which maps null, DBNull, unparsable
 * text and the three usual conversion failures to 0. The integer versions then round that decimal
 * and give 0 when it falls outside the target range. All text parsing uses the invariant culture.
 */
using System;
using System.Globalization;

namespace Pub
{
    /// <summary>值转换：null、DBNull 与不能解析的文本得到 ""、0、false、DateTimeEx.NullDateTime。</summary>
    public static class ConvertEx
    {
        public static string ToString(object value)
        {
            if (value == null || value == DBNull.Value)
                return "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int ToInt32(object value)
        {
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4; a value such as
            // 3000000000 is outside int range and gives 0 rather than overflowing.
            decimal d = Math.Round(fn数值(value));
            return d < int.MinValue || d > int.MaxValue ? 0 : (int)d;
        }

        public static long ToInt64(object value)
        {
            decimal d = Math.Round(fn数值(value));
            return d < long.MinValue || d > long.MaxValue ? 0 : (long)d;
        }

        public static decimal ToDecimal(object value)
        {
            return fn数值(value);
        }

        public static bool ToBoolean(object value)
        {
            if (value == null || value == DBNull.Value)
                return false;
            if (value is bool b)
                return b;
            string s = ToString(value).Trim();
            // Text "true" or "false" in any case is tried first; otherwise a number counts as true
            // when it is non-zero, so "1" and "2.5" give true, while "abc" and "" give false.
            if (bool.TryParse(s, out bool v_真假))
                return v_真假;
            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) && d != 0;
        }

        public static DateTime ToDateTime(object value)
        {
            if (value == null || value == DBNull.Value)
                return DateTimeEx.NullDateTime;
            if (value is DateTime dt)
                return dt;
            // With the invariant culture, slash-separated text reads the month before the day.
            if (DateTime.TryParse(ToString(value).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime v_日期))
                return v_日期;
            return DateTimeEx.NullDateTime;
        }

        /// <summary>值写成 T-SQL 字面量：NULL、'文本'（' 双写）、数字、1/0、'yyyy-MM-dd HH:mm:ss'。</summary>
        public static string ToSQLValue(object value, Type columnDataType)
        {
            if (value == null || value == DBNull.Value)
                return "NULL";
            // A bool, or any value bound for a bool column, goes through ToBoolean, so "true", "1"
            // and 1 all become 1.
            if (value is bool || columnDataType == typeof(bool))
                return ToBoolean(value) ? "1" : "0";
            // Only whole seconds are written; milliseconds are dropped from the literal.
            if (value is DateTime dt)
                return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (value is string s)
                return "'" + s.Replace("'", "''") + "'";
            // SByte through Decimal covers the built-in integer types, float, double and decimal,
            // which are written bare, so 45.5m gives 45.5; a char lies outside this range and is
            // quoted as text.
            if (value is IConvertible && Type.GetTypeCode(value.GetType()) >= TypeCode.SByte && Type.GetTypeCode(value.GetType()) <= TypeCode.Decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Any other value, such as a Guid, is quoted as its text with each ' doubled.
            return "'" + ToString(value).Replace("'", "''") + "'";
        }

        private static decimal fn数值(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;
            if (value is bool b)
                return b ? 1 : 0;
            if (value is string s)
                return decimal.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? d : 0;
            try
            {
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception v_异常) when (v_异常 is FormatException || v_异常 is InvalidCastException || v_异常 is OverflowException)
            {
                return 0;
            }
        }
    }
}
