/*
 * Runs read-only queries for a large-screen display. Most methods execute a stored procedure, or a
 * short SELECT, through the inherited DataBase helper. They return the resulting DataSet, one
 * DataRow, or a scalar converted to int or string. The methods share no state, can be called in
 * any order, and each builds its own SQL text. String arguments go between single quotes after
 * fn转义SQL doubles their quotes, while int and DateTime arguments are formatted straight into the
 * text, and every catch block rethrows what it caught.
 */
using System;
using System.Data;
using System.Text;
using Pub;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN;

namespace DorleNix.DataAccess.BELNEREN.DPMCX_OLD
{
    public class da大屏幕 : daBase
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, and concatenating it then yields the empty literal ''.
        /// </summary>
        private static string fn转义SQL(string v_值)
        {
            return v_值 == null ? null : v_值.Replace("'", "''");
        }

        /// <summary>
        /// 查询结算汇总表
        /// </summary>
        /// <returns></returns>
        public DataSet fn查询结算汇总表()
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
                // Runs the procedure with no arguments; the returned DataSet names its table
                // 结算汇总表, as the other methods name theirs after the query.
                v_strSql.Append("exec sp_JGZ_结算汇总表");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "结算汇总表");

            }
            catch (Exception err)
            {
                throw err;
            }

        }

        public DataSet fn查询分项费用汇总表()
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();

                v_strSql.Append("exec sp_JGZ_分项费用汇总表");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "分项费用汇总表");
            }
            catch (Exception err)
            {
                throw err;
            }

        }

        public DataSet fn查询材料费实时汇总表(string v_费用来源)
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
                // The cost-source code is the procedure's only argument, sent as a quoted string,
                // so a null code arrives as ''.
                v_strSql.Append("exec sp_JGZ_材料费实时汇总表 '" + fn转义SQL(v_费用来源) + "'");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "材料费实时汇总表");
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public DataSet fn查询材料费上月汇总表(string v_费用来源)
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
               
                v_strSql.Append("exec sp_JGZ_材料费上月汇总表 '" + fn转义SQL(v_费用来源) + "'");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "材料费上月汇总表");
            }
            catch (Exception err)
            {
                throw err;
            }

        }

        public DataSet fn查询工资核算(int v_年, int v_月)
        {
            StringBuilder v_strSql = new StringBuilder();
            try
            {
                // NULL goes in as the first argument, then year and month as quoted text with no
                // padding, so month 7 is sent as '7'.
                v_strSql.Append(""
                + " EXEC sp_JGZ_部门收支考核   NULL,'" + v_年 + "','"
                + v_月 + "'");
            }
            catch (Exception err)
            {
                throw err;
            }
            // The query runs after the try block, so an error while executing it reaches the
            // caller directly rather than through the catch.
            return DataBase.GetDataSetBySql(v_strSql.ToString(), "工资核算");
        }

        public DataSet fn查询日清日结(int v_年, int v_月)
        {
            StringBuilder v_strSql = new StringBuilder();
            try
            {
                // Same argument layout as fn查询工资核算; only the procedure name and result table
                // differ.
                v_strSql.Append(""
                + " EXEC sp_JGZ_部门收入查询   NULL,'" + v_年 + "','"
                + v_月 + "'");
            }
            catch (Exception err)
            {
                throw err;
            }
            return DataBase.GetDataSetBySql(v_strSql.ToString(), "日清日结");
        }

        public DataSet fn查询矿控材料实时汇总表()
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
             
                v_strSql.Append("exec sp_JGZ_矿控材料实时汇总表");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "矿控材料实时汇总表");
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public DataSet fn查询材料计划与实际对比(string v_类型)
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
             
                v_strSql.Append("exec sp_JGZ_材料计划与实际对比 '" + fn转义SQL(v_类型) + "'");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "材料计划与实际对比");
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public DataRow fn查询月结期间()
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
             
                // 值 is read as text whose first four characters are the year and last two the
                // month, each cast to int; text that does not cast makes the query fail. Only the
                // first row is returned, and if no 月结月份 row exists, Rows[0] throws.
                v_strSql.Append("select cast(left(值,4) as int) as 年,cast(right(值,2) as int)  as 月 from 系统参数  WITH(NOLOCK)  WHERE 名称='月结月份'");
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "参数").Tables[0].Rows[0];
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public DataRow fn查询当前年月(DateTime v_当前日期)
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();
           
                // The date is written as ISO 8601 text (yyyy-MM-ddTHH:mm:ss), which SQL Server
                // reads the same under any language.
                v_strSql.Append("select 年,月 from 月结期间  WITH(NOLOCK)  WHERE 起始日期<='" + v_当前日期.ToString("s") + "' and 结束日期>='" + v_当前日期.ToString("s") + "'");
                // Both bounds are inclusive; if no period covers the date, Rows[0] throws, and if
                // periods overlap, only the first row returned is used.
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "参数").Tables[0].Rows[0];
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public int fn页面切换时间()
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();           
                v_strSql.Append("select 参数值 from config  WITH(NOLOCK)  WHERE 参数='JGZ大屏幕页面切换间隔时间'");
                // The stored number is multiplied by 1000, so a configured 15 becomes 15000; a
                // missing or non-numeric value gives whatever ConvertEx.ToInt32 returns, times
                // 1000.
                return ConvertEx.ToInt32(DataBase.GetScalarBySql(v_strSql.ToString()))*1000;
            }
            catch (Exception err)
            {

                throw err;
            }
        }

        /// <summary>
        ///  查询数据库费用来源参数表
        /// </summary>
        /// <param name="v_费用来源"></param>
        /// <returns></returns>
        public string fn查询费用来源名称(string v_费用来源)
        {
            try
            {
                StringBuilder v_strSql = new StringBuilder();            
                // Returns the first column of the first matching row, converted with
                // ConvertEx.ToString.
                v_strSql.Append("select 口径名称 from 费用来源 where 口径编码='" + fn转义SQL(v_费用来源)+ "'");
                return ConvertEx.ToString(DataBase.GetScalarBySql(v_strSql.ToString()));
            }
            catch (Exception err)
            {
                throw err;
            }

        }

    }
}
