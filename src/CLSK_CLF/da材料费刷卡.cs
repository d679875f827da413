/*
 * Handles material-cost card swiping. It reads one config switch, runs stored procedures that
 * return summaries and lists of material documents, and changes document states. Read methods
 * build an exec string, with text arguments passed through fn转义, and return a DataSet from
 * DataBase.GetDataSetBySql. The three write methods collect one statement per row of the caller's
 * table into a single batch. Each sends that batch to DataBase.ExecuteSql once, optionally between
 * beginTran and commitTran, and rolls back and rethrows on failure. The config switch is cached in
 * static fields shared by every instance.
 */
using System;
using System.Linq;
using System.Text;
using Pub;
using Pub.DataAccess;
using System.Data;
using DorleNix.Common.BELNEREN;

namespace DorleNix.DataAccess.BELNEREN.CLSK_CLF
{
	public class da材料费刷卡: daBase
	{
        /// <summary>
        /// Static, so the first read of the switch serves all instances until the process ends.
        /// Later changes to config are not picked up.
        /// </summary>
        private static bool _触摸屏费用来源材料刷卡是否打印凭证_Cached;
        private static bool _触摸屏费用来源材料刷卡是否打印凭证_Value;

        private static string fn转义(string v_str)
        {
            return v_str == null ? v_str : v_str.Replace("'", "''");
        }

        public bool fn查询参数_触摸屏费用来源材料刷卡是否打印凭证() 
        {
            // After the first successful read, the database is not queried again.
            if (_触摸屏费用来源材料刷卡是否打印凭证_Cached)
            {
                return _触摸屏费用来源材料刷卡是否打印凭证_Value;
            }

            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append(" select 参数值 from config where 参数='触摸屏费用来源材料刷卡是否打印凭证' ");
            _触摸屏费用来源材料刷卡是否打印凭证_Value = Pub.ConvertEx.ToBoolean(DataBase.GetScalarBySql(strBufferSql.ToString()));
            // The flag is only set after the value has been stored, so a failed read leaves the
            // cache empty and the next call queries again.
            _触摸屏费用来源材料刷卡是否打印凭证_Cached = true;
            return _触摸屏费用来源材料刷卡是否打印凭证_Value;
        }
        public DataSet fn查询材料费汇总(Int32 v_年,Int32 v_月,string v_部门编码)
        {
            StringBuilder strBufferSql = new StringBuilder();
            // Year and month go in as zero-padded numbers. For example, month 3 becomes 03, so the
            // text reads exec wl_刷卡_材料费汇总 <year>,03,'<dept>'.
            strBufferSql.Append("exec wl_刷卡_材料费汇总 "+v_年.ToString("0000")+","+v_月.ToString("00")+",'" + fn转义(v_部门编码) + "'");
            return DataBase.GetDataSetBySql(strBufferSql.ToString(), "材料费汇总");
        }

        public DataSet fn查询待刷卡材料(string v_部门编码)
        {
            
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append("exec wl_刷卡_材料费待刷卡 '" + fn转义(v_部门编码) + "'");
            DataSet dataSetResult = DataBase.GetDataSetBySql(strBufferSql.ToString(), "待刷卡材料");
            // The procedure's first result set must exist, since Tables[0] is read directly. The
            // two decimal columns are added only if the procedure did not return them, and they
            // start as DBNull for every row.
            if (!dataSetResult.Tables[0].Columns.Contains("本次刷卡金额"))
            {
                dataSetResult.Tables[0].Columns.Add("本次刷卡金额", typeof(decimal)).AllowDBNull = true;
            }

            if (!dataSetResult.Tables[0].Columns.Contains("刷卡后剩余金额"))
            {
                dataSetResult.Tables[0].Columns.Add("刷卡后剩余金额", typeof(decimal)).AllowDBNull = true;
            }
            return dataSetResult;
        }

        /// <summary>
        /// 退回料单刷卡
        /// </summary>
        public void fn退回料单刷卡(DataTable v_Row料单, string v_操作员, bool v_使用事务)
        {
            // All rows share one batch, so with the transaction flag set, every update in it
            // commits or rolls back together.
            StringBuilder strBufferSql = new StringBuilder();

            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                // Each row's ID becomes the @1 value of a parameterized UPDATE. Only documents
                // currently in state 3 are moved to 2, so rows in other states are left alone and
                // repeating the call changes nothing. Convert.ToInt32 throws on a null ID before
                // any SQL is sent.
                strBufferSql.AppendLine(string.Format("exec sp_executesql N'UPDATE 材料单据 SET 料单状态=2  where [ID]=@1 and 料单状态=3 ',N'@1[int]',@1={0}",  Convert.ToInt32(v_Row料单.Rows[i]["ID"])));
            }
            try
            {
                if (v_使用事务)
                {
                    DataBase.beginTran();
                }
                DataBase.ExecuteSql(strBufferSql.ToString());

                if (v_使用事务)
                {
                    DataBase.commitTran();
                }
            }
            catch (Exception objException)
            {
                if (v_使用事务)
                {
                    DataBase.rollbackTran();
                }

                throw objException;
            }
        }


        /// <summary>
        /// 退回料单刷卡
        /// </summary>
        public void fn退回料单刷卡_维护状态(DataTable v_Row料单, string v_操作员, bool v_使用事务)
        {
            // Same batch pattern as fn退回料单刷卡, but the target state differs.
            StringBuilder strBufferSql = new StringBuilder();

            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                // Moves documents from state 3 to state 1 instead of 2. Other states are left
                // unchanged.
                strBufferSql.AppendLine(string.Format("exec sp_executesql N'UPDATE 材料单据 SET 料单状态=1  where [ID]=@1 and 料单状态=3 ',N'@1[int]',@1={0}", Convert.ToInt32(v_Row料单.Rows[i]["ID"])));
            }
            try
            {
                if (v_使用事务)
                {
                    DataBase.beginTran();
                }
                DataBase.ExecuteSql(strBufferSql.ToString());

                if (v_使用事务)
                {
                    DataBase.commitTran();
                }
            }
            catch (Exception objException)
            {
                if (v_使用事务)
                {
                    DataBase.rollbackTran();
                }

                throw objException;
            }
        }

        /// <summary>
        /// 费用来源刷卡
        /// </summary>
        public void fn确认料单刷卡(DataTable v_Row料单, string v_操作员, bool v_使用事务)
        {
            
            StringBuilder strBufferSql = new StringBuilder();

            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                // One procedure call per row, each passing the row's integer ID and the escaped
                // operator name.
                strBufferSql.AppendLine(string.Format("exec wl_刷卡_费用来源确认 {0},'{1}'", Convert.ToInt32(v_Row料单.Rows[i]["ID"]), fn转义(v_操作员)));

            }

            try
            {
                if (v_使用事务)
                {
                    DataBase.beginTran();
                }
                DataBase.ExecuteSql(strBufferSql.ToString());

                if (v_使用事务)
                {
                    DataBase.commitTran();
                }
            }
            catch (Exception objException)
            {
                if (v_使用事务)
                {
                    DataBase.rollbackTran();
                }

                throw objException;
            }
        }

        /// <summary>
        /// The procedure takes its arguments by position. The order is year, month, department,
        /// use, cost source, start date, end date, material code, and then the flag values. Every
        /// value is sent whether or not its flag is set, so a maintainer must keep this order in
        /// step with the procedure.
        /// </summary>
        public DataSet fn查询消耗明细(string v_部门编码, bool v_是否查询费用来源, string v_费用来源编码, bool v_是否查询用途, string v_用途编码, bool v_是否查询年月, Int32 v_查询年, Int32 v_查询月, bool v_是否查询开始日期, DateTime v_开始日期, bool v_是否查询结束日期, DateTime v_结束日期, bool v_是否查询材料查询码, string v_材料查询码, bool v_是否查询已占用未消耗, bool v_是否查询已消耗)
        {
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append("exec wl_刷卡_费用来源明细 ");
            strBufferSql.Append(v_查询年.ToString());
            strBufferSql.Append("," + v_查询月.ToString());
            strBufferSql.Append(",'" + fn转义(v_部门编码) + "'");
            strBufferSql.Append(",'" + fn转义(v_用途编码) + "'");
            strBufferSql.Append(",'" + fn转义(v_费用来源编码) + "'");
            // Dates are sent as yyyy-MM-dd text even when their flag is 0.
            strBufferSql.Append(",'" + v_开始日期.ToString("yyyy-MM-dd") + "'");
            strBufferSql.Append(",'" + v_结束日期.ToString("yyyy-MM-dd") + "'");
            strBufferSql.Append(",'" + fn转义(v_材料查询码) + "'");
            strBufferSql.Append("," + (v_是否查询年月 ? "1" : "0"));
            // The second flag is always 1, whatever the caller passes.
            strBufferSql.Append(",1");
            strBufferSql.Append("," + (v_是否查询用途 ? "1" : "0"));
            strBufferSql.Append("," + (v_是否查询费用来源 ? "1" : "0"));
            strBufferSql.Append("," + (v_是否查询开始日期 ? "1" : "0"));
            strBufferSql.Append("," + (v_是否查询结束日期 ? "1" : "0"));
            strBufferSql.Append("," + (v_是否查询材料查询码 ? "1" : "0"));
            strBufferSql.Append("," + (v_是否查询已占用未消耗 ? "1" : "0"));
            strBufferSql.Append("," + (v_是否查询已消耗 ? "1" : "0"));
            // The final argument is a fixed 0 that no caller can change.
            strBufferSql.Append(","+0);
            // The returned table is named 待刷卡材料, the same name fn查询待刷卡材料 uses.
            return DataBase.GetDataSetBySql(strBufferSql.ToString(), "待刷卡材料");
        }
	}

}
