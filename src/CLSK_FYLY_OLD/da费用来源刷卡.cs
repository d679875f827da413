/*
 * Builds SQL text for stored procedures and batched updates that query and record card swipes
 * against cost sources for material documents, and runs it through the inherited DataBase helper.
 * The three query methods each send one EXEC call with positional arguments and return a DataSet.
 * The two update methods join one statement per row of the given table into a single batch. That
 * batch runs once, optionally inside a transaction.
 */
using System;

using System.Text;
using System.Data;
using Pub.DataAccess;

namespace DorleNix.DataAccess.BELNEREN.CLSK_FYLY_OLD
{
    public class da费用来源刷卡 : daBase
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. ab'c
        /// becomes ab''c; null becomes an empty string.
        /// </summary>
        private static string fn转义(string v_值)
        {
            return v_值 == null ? "" : v_值.Replace("'", "''");
        }

        public DataSet fn查询费用来源汇总(int v_年, int v_月, string v_部门编码, bool v_是否只显示待刷卡信息)
        {
            StringBuilder mySql = new StringBuilder();
            // Both branches send the same call and differ only in the last argument: 1 when all
            // rows are wanted, 2 when only pending-swipe rows are wanted. Year is padded to four
            // digits and month to two, e.g. 7 becomes 07.
            if (!v_是否只显示待刷卡信息)
            {
                mySql.Append("exec wl_刷卡_费用来源汇总_jgz " + v_年.ToString("0000") + "," + v_月.ToString("00")
                    + ",'" + fn转义(v_部门编码) + "',1");
            }
            else
            {
                mySql.Append("exec wl_刷卡_费用来源汇总_jgz " + v_年.ToString("0000") + "," + v_月.ToString("00")
                       + ",'" + fn转义(v_部门编码) + "',2");
            }
            return DataBase.GetDataSetBySql(mySql.ToString(), "费用来源汇总");
        }

        public DataSet fn查询待刷卡材料(string v_部门编码)
        {
            StringBuilder mySql = new StringBuilder();
            mySql.Append("exec wl_刷卡_费用来源待刷卡_jgz '" + fn转义(v_部门编码) + "'");
            DataSet v_Ds = DataBase.GetDataSetBySql(mySql.ToString(), "待刷卡材料");
            // Adds nullable decimal columns for the current swipe amount and the balance after it
            // when the procedure did not return them, so callers can fill them in.
            if (!v_Ds.Tables[0].Columns.Contains("本次刷卡金额"))
            {
                v_Ds.Tables[0].Columns.Add("本次刷卡金额", typeof(decimal)).AllowDBNull = true;
            }
            if (!v_Ds.Tables[0].Columns.Contains("刷卡后剩余金额"))
            {
                v_Ds.Tables[0].Columns.Add("刷卡后剩余金额", typeof(decimal)).AllowDBNull = true;
            }
            return v_Ds;
        }

        public DataSet fn查询消耗明细(string v_部门编码, bool v_是否查询费用来源, string v_费用来源编码, bool v_是否查询年月
            , int v_查询年, int v_查询月, bool v_是否查询开始日期, DateTime v_开始日期, bool v_是否查询结束日期, DateTime v_结束日期
            , bool v_是否查询材料查询码, string v_材料查询码
            , bool v_是否查询已占用未消耗, bool v_是否查询已消耗)
        {
            StringBuilder mySql = new StringBuilder();
            // Arguments are positional: year, month, five quoted text values, then eight 0/1
            // flags. Dates and codes are always sent, and each flag tells the procedure whether to
            // apply its filter.
            mySql.Append("exec wl_刷卡_费用来源明细_jgz ");
            mySql.Append(v_查询年.ToString());
            mySql.Append("," + v_查询月.ToString());
            mySql.Append(",'" + fn转义(v_部门编码) + "'");
            mySql.Append(",'" + fn转义(v_费用来源编码) + "'");
            mySql.Append(",'" + v_开始日期.ToString("yyyy-MM-dd") + "'");
            mySql.Append(",'" + v_结束日期.ToString("yyyy-MM-dd") + "'");
            mySql.Append(",'" + fn转义(v_材料查询码) + "'");

            mySql.Append("," + (v_是否查询年月 ? "1" : "0"));
            // This flag is always sent as 1.
            mySql.Append(",1");//v_是否只显示为来源明细
            mySql.Append("," + (v_是否查询费用来源 ? "1" : "0"));
            mySql.Append("," + (v_是否查询开始日期 ? "1" : "0"));
            mySql.Append("," + (v_是否查询结束日期 ? "1" : "0"));
            mySql.Append("," + (v_是否查询材料查询码 ? "1" : "0"));
            mySql.Append("," + (v_是否查询已占用未消耗 ? "1" : "0"));
            mySql.Append("," + (v_是否查询已消耗 ? "1" : "0"));

            return DataBase.GetDataSetBySql(mySql.ToString(), "待刷卡材料");
        }
        /// <summary>
        /// 退回料单刷卡
        /// </summary>
        public void fn退回料单刷卡(DataTable v_Row料单,bool v_使用事务)
        {
            StringBuilder v_sSql = new StringBuilder();
            // Each row adds one parameterized update keyed by its ID column. Only documents
            // currently in status 3 are moved to status 2, so a row in any other status is left
            // unchanged.
            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                v_sSql.AppendLine(string.Format(@"exec sp_executesql N'UPDATE 材料单据 SET 料单状态=2  where [ID]=@1 and 料单状态=3 ',N'@1[int]',@1={0}"
                    , v_Row料单.Rows[i]["ID"].ToString()));
            }
            try
            {
                // With the flag off, the batch runs without a transaction opened here. With it on,
                // any failure rolls back the whole batch before the exception is rethrown.
                if (v_使用事务) DataBase.beginTran();
                DataBase.ExecuteSql(v_sSql.ToString());
                if (v_使用事务) DataBase.commitTran();
            }
            catch (Exception ex)
            {
                if (v_使用事务) DataBase.rollbackTran();
                throw ex;
            }
        }
        /// <summary>
        /// 确认料单进行刷卡
        /// </summary>
        public void fn确认料单刷卡(DataTable v_Row料单, bool v_使用事务)
        {
            StringBuilder v_sSql = new StringBuilder();
            // Marks each document as having its pick voucher printed and stamps the swipe time
            // with the server clock, whatever its current status.
            for (int i = 0; i < v_Row料单.Rows.Count; i++)
            {
                v_sSql.AppendLine(string.Format(@"exec sp_executesql N'UPDATE 材料单据 SET 是否已打印领料凭证=1 ,刷卡时间=getdate() where [ID]=@1',N'@1[int]',@1={0}", v_Row料单.Rows[i]["ID"].ToString()));
            }
            try
            {
                if (v_使用事务) DataBase.beginTran();
                DataBase.ExecuteSql(v_sSql.ToString());
                if (v_使用事务) DataBase.commitTran();
            }
            catch (Exception ex)
            {
                if (v_使用事务) DataBase.rollbackTran();
                throw ex;
            }
        }


    }

}
