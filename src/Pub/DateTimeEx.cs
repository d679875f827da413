/*
 * Holds the placeholder value used for a missing date and reads the database server's clock.
 */
using System;
using Pub.DataAccessBase;

namespace Pub
{
    public static class DateTimeEx
    {
        /// <summary>表示“没有日期”的固定值。</summary>
        public static readonly DateTime NullDateTime = new DateTime(1900, 1, 1);

        /// <summary>数据库服务器的当前时间（select getdate()）。</summary>
        public static DateTime ServerTime
        {
            // Each read opens its own connection, outside any transaction.
            get { return Convert.ToDateTime(new DataBase().GetScalarBySql("select getdate()")); }
        }
    }
}
