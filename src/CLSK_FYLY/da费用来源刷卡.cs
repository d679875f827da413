/*
 * Builds T-SQL command text for several stored procedures and one config lookup, and runs it
 * through the DataBase member inherited from daBase. The query methods return the procedures'
 * DataSets, and fn查询待刷卡材料 adds two empty amount columns for callers to fill. fn退回料单刷卡 and fn确认料单刷卡
 * turn each row of a 料单 table into one statement, join them into a single script and run it in one
 * ExecuteSql call, inside a transaction when asked. String values placed in the SQL go through
 * fn转义 first.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Pub;
using Pub.DataAccess;

namespace DorleNix.DataAccess.BELNEREN.CLSK_FYLY
{
    public class da费用来源刷卡 : daBase
    {
        /// <summary>
        /// Static, so once any instance has read the flag, every instance in the process returns
        /// the cached value; nothing here resets it.
        /// </summary>
        private static bool _触摸屏费用来源材料刷卡是否打印凭证_Cached;
        private static bool _触摸屏费用来源材料刷卡是否打印凭证_Value;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. a'b
        /// becomes a''b; null stays null, and concatenating null leaves nothing between the quotes.
        /// </summary>
        private static string fn转义(string v_值)
        {
            return v_值 == null ? null : v_值.Replace("'", "''");
        }

        public DataSet fn查询费用来源汇总(int v_年, int v_月, string v_部门编码, bool v_是否只显示待刷卡信息)
        {
            v_部门编码 = fn转义(v_部门编码);

            StringBuilder sb = new StringBuilder();

            // The last procedure argument is 1 when v_是否只显示待刷卡信息 is false and 2 when it is true.
            // Year and month are zero-padded, so year 987 and month 3 give "0987,03".
            if (v_是否只显示待刷卡信息 == false)
            {
                sb.Append("exec wl_刷卡_费用来源汇总 " + v_年.ToString("0000") + "," + v_月.ToString("00")
                    + ",'" + v_部门编码 + "',1");
            }
            else
            {
                sb.Append("exec wl_刷卡_费用来源汇总 " + v_年.ToString("0000") + "," + v_月.ToString("00")
                    + ",'" + v_部门编码 + "',2");
            }

            return this.DataBase.GetDataSetBySql(sb.ToString(), "费用来源汇总");

        }

        public DataSet fn查询用途汇总(int v_年, int v_月, string v_部门编码)
        {
            v_部门编码 = fn转义(v_部门编码);

            StringBuilder sb = new StringBuilder();

            sb.Append("exec wl_刷卡_材料消耗用途汇总 " + v_年.ToString("0000") + "," + v_月.ToString("00")
                + ",'" + v_部门编码 + "'");

            return this.DataBase.GetDataSetBySql(sb.ToString(), "用途汇总");
        }

        public DataSet fn查询待刷卡材料(string v_部门编码)
        {
            v_部门编码 = fn转义(v_部门编码);

            StringBuilder sb = new StringBuilder();
            sb.Append("exec wl_刷卡_费用来源待刷卡 '" + v_部门编码 + "'");

            DataSet ds = this.DataBase.GetDataSetBySql(sb.ToString(), "待刷卡材料");

            // Each column is added only when the procedure's result lacks it, as a nullable
            // Decimal, so callers always have both columns to write into; Tables[0] assumes at
            // least one result set came back.
            if (!ds.Tables[0].Columns.Contains("本次刷卡金额"))
            {
                ds.Tables[0].Columns.Add("本次刷卡金额", typeof(Decimal)).AllowDBNull = true;
            }

            if (!ds.Tables[0].Columns.Contains("刷卡后剩余金额"))
            {
                ds.Tables[0].Columns.Add("刷卡后剩余金额", typeof(Decimal)).AllowDBNull = true;
            }

            return ds;
        }



        public bool fn查询参数_触摸屏费用来源材料刷卡是否打印凭证()
        {
            if (_触摸屏费用来源材料刷卡是否打印凭证_Cached)
                return _触摸屏费用来源材料刷卡是否打印凭证_Value;

            var sb = new StringBuilder();
            sb.Append(" select 参数值 from config where 参数='触摸屏费用来源材料刷卡是否打印凭证' ");

            // The cached flag is set only after the read and conversion succeed, so an exception
            // here leaves the next call to query again.
            _触摸屏费用来源材料刷卡是否打印凭证_Value = ConvertEx.ToBoolean(DataBase.GetScalarBySql(sb.ToString()));
            _触摸屏费用来源材料刷卡是否打印凭证_Cached = true;

            return _触摸屏费用来源材料刷卡是否打印凭证_Value;
        }


        public DataSet fn查询消耗明细(string v_部门编码
            ,bool v_是否查询费用来源
            , string v_费用来源编码
            , bool v_是否查询用途
            , string v_用途编码
            , bool v_是否查询年月, int v_查询年, int v_查询月
            , bool v_是否查询开始日期, DateTime v_开始日期
            , bool v_是否查询结束日期, DateTime v_结束日期
            , bool v_是否查询材料查询码, string v_材料查询码
            , bool v_是否查询已占用未消耗, bool v_是否查询已消耗)
        {
            v_部门编码 = fn转义(v_部门编码);
            v_用途编码 = fn转义(v_用途编码);
            v_费用来源编码 = fn转义(v_费用来源编码);
            v_材料查询码 = fn转义(v_材料查询码);

            var sb = new StringBuilder();

            // Arguments are positional and must follow the procedure's parameter order. Year and
            // month go unpadded here, and both dates are always sent as yyyy-MM-dd even when their
            // switch is 0, so callers still pass some DateTime.
            sb.Append("exec wl_刷卡_费用来源明细 ");

            sb.Append(v_查询年.ToString());
            sb.Append("," + v_查询月.ToString());
            sb.Append(",'" + v_部门编码 + "'");
            sb.Append(",'" + v_用途编码 + "'");
            sb.Append(",'" + v_费用来源编码 + "'");
            sb.Append(",'" + v_开始日期.ToString("yyyy-MM-dd") + "'");
            sb.Append(",'" + v_结束日期.ToString("yyyy-MM-dd") + "'");
            sb.Append(",'" + v_材料查询码 + "'");
            sb.Append("," + (v_是否查询年月 == true ? "1" : "0")); //[是否查询材料年月] --1表示查询，0表示不查询
            sb.Append(",1");
            sb.Append("," + (v_是否查询用途 == true ? "1" : "0"));  //[是否查询用途编码]  --1表示查询，0表示不查询
            sb.Append("," + (v_是否查询费用来源 == true ? "1" : "0"));  //	[是否查询费用来源编码]  --1表示查询，0表示不查询
            sb.Append("," + (v_是否查询开始日期 == true ? "1" : "0")); //	[是否查询开始日期]  --1表示查询，0表示不查询
            sb.Append("," + (v_是否查询结束日期 == true ? "1" : "0")); //	[是否查询结束日期]  --1表示查询，0表示不查询
            sb.Append("," + (v_是否查询材料查询码 == true ? "1" : "0")); //	[是否查询材料查询码]  --1表示查询，0表示不查询
            sb.Append("," + (v_是否查询已占用未消耗 == true ? "1" : "0")); //	[是否查询已占用但未消耗]  --1表示查询，0表示不查询
            sb.Append("," + (v_是否查询已消耗 == true ? "1" : "0")); //	[是否查询已消耗]  --1表示查询，0表示不查询
            sb.Append("," + 0); //	[显示前多少条]  --0表示显示所有信息

            return this.DataBase.GetDataSetBySql(sb.ToString(), "待刷卡材料");
        }

        public void fn退回料单刷卡(DataTable v_Row料单, string v_操作员, bool v_使用事务)
        {
            StringBuilder sb = new StringBuilder();
            // Each ID is converted to Int64 with the invariant culture and written as a plain
            // number, one UPDATE line per row. Only rows whose 料单状态 is 3 change, to 2; rows in any
            // other state are left as they are without an error, and an empty table gives an empty
            // script.
            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                sb.AppendLine(string.Format("exec sp_executesql N'UPDATE 材料单据 " +
                    "SET 料单状态=2  where [ID]=@1 and 料单状态=3 ',N'@1[int]',@1={0}"
                    , Convert.ToInt64(v_Row料单.Rows[i]["ID"], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
            }

            // With v_使用事务 true, the whole script commits or rolls back together; with false, this
            // method opens, commits and rolls back nothing, and any failure is still rethrown.
            try
            {
                if (v_使用事务)
                    this.DataBase.beginTran();

                this.DataBase.ExecuteSql(sb.ToString());
                if (v_使用事务)
                    this.DataBase.commitTran();
            }
            catch (Exception ex)
            {
                if (v_使用事务)
                    this.DataBase.rollbackTran();
                throw ex;
            }

        }

        public void fn确认料单刷卡(DataTable v_Row料单, string v_操作员, bool v_使用事务)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                // One procedure call per row, with the row ID as a number and the escaped operator
                // as a quoted string, run in table order within the single script.
                sb.AppendLine(string.Format("exec wl_刷卡_费用来源确认 {0},'{1}'"
                    , Convert.ToInt64(v_Row料单.Rows[i]["ID"], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture), fn转义(v_操作员)));
            }

            try
            {
                if (v_使用事务)
                    this.DataBase.beginTran();

                this.DataBase.ExecuteSql(sb.ToString());
                if (v_使用事务)
                    this.DataBase.commitTran();
            }
            catch (Exception ex)
            {
                if (v_使用事务)
                    this.DataBase.rollbackTran();
                throw ex;
            }

        }
    }
}
