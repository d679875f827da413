/*
 * Reads and writes the big-screen settings. The page-switch interval is kept as a row in config,
 * and the page order is kept in DPM大屏幕顺序设置. Each method builds one SQL statement and passes it to
 * DataBase, and any exception is rethrown to the caller.
 */
using System;
using System.Linq;
using System.Text;
using Pub;
using Pub.DataAccess;
using System.Data;

namespace DorleNix.DataAccess.BELNEREN.DPMCX
{
    public class da初始 : daBase
    {
        private static string fn转义(string v_str)
        {
            return v_str == null ? v_str : v_str.Replace("'", "''");
        }

        /// <summary>
        /// Returns the stored interval as raw text. da大屏幕.fn页面切换时间 reads the same row but returns
        /// it as an int multiplied by 1000.
        /// </summary>
        public string fn页面切换时间()
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append("select 参数值 from config  WITH(NOLOCK)  WHERE 参数='DPM大屏幕页面切换间隔时间'");
                return ConvertEx.ToString(DataBase.GetScalarBySql(strBufferSql.ToString()));
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        public void fn更新参数(Int32 v_值)
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                // The int is written as a quoted string into 参数值. If no row has this 参数, nothing
                // is updated and no row is added.
                strBufferSql.Append("update config set 参数值='" + v_值 + "'  WHERE 参数='DPM大屏幕页面切换间隔时间'");
                DataBase.ExecuteSql(strBufferSql.ToString());
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        public void fn查询大屏幕显示顺序(DataSet v_dsSource)
        {
            StringBuilder strBufferSql = new StringBuilder();
            try
            {
                // Rows come back ordered by 序号, so the caller receives them in display order.
                strBufferSql.Append("SELECT * FROM DPM大屏幕顺序设置 ORDER BY 序号");
                DataBase.FillDataSetBySql(v_dsSource, "DPM大屏幕顺序设置",strBufferSql.ToString());
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        public void fn保存大屏幕显示顺序(DataTable v_dsTable)
        {
            StringBuilder strBufferSql = new StringBuilder();
            try
            {
                // The select names the table and columns DataBase.UpdateTable uses to write the
                // DataTable's pending changes back to DPM大屏幕顺序设置.
                strBufferSql.Append("SELECT * FROM DPM大屏幕顺序设置");
                DataBase.UpdateTable(strBufferSql.ToString(), v_dsTable);
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }
        
        /// <summary>
        /// Same as the one-argument overload, but the config key is supplied by the caller and
        /// escaped with fn转义.
        /// </summary>
        public void fn更新参数(Int32 v_值, string v_参数)
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append("update config set 参数值='" + v_值 + "'  WHERE 参数='"+fn转义(v_参数)+"'");
                DataBase.ExecuteSql(strBufferSql.ToString());
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }
    }
}
