/*
 * Reads and writes config values for the JGZ dashboard, namely the page-switch interval and the
 * number of employees shown for 日清日结, and loads and saves the display order held in JGZ大屏幕顺序设置.
 * Values are returned as raw text, and integers are written back as quoted strings.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Pub;

using Pub.DataAccess;

namespace DorleNix.DataAccess.BELNEREN.DPMCX_OLD
{
    public class da初始 : daBase
    {
        /// <summary>
        /// 查询参数config表
        /// （大屏幕页面切换间隔时间）
        /// </summary>
        /// <returns></returns>
        public string fn页面切换时间()
        {
            try
            {                
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                sbSQL.Append("select 参数值 from config  WITH(NOLOCK)  WHERE 参数='JGZ大屏幕页面切换间隔时间'");
                // The value is returned as text, with no conversion to a number or scaling, unlike
                // the AQA version that multiplies by 1000.
                return ConvertEx.ToString(this.DataBase.GetScalarBySql(sbSQL.ToString()));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 更新参数config表
        /// （大屏幕页面切换间隔时间）
        /// </summary>
        /// <param name="v_值"></param>
        public void fn更新参数(int v_值)
        {
            try
            {
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                // The integer is formatted into a quoted literal, so 30 is stored as '30'. Every
                // row with this 参数 name is updated. If no row matches, nothing changes and the
                // shown code reports no error.
                sbSQL.Append("update config set 参数值='" + v_值 + "'  WHERE 参数='JGZ大屏幕页面切换间隔时间'");
                this.DataBase.ExecuteSql(sbSQL.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询大屏幕显示顺序
        /// </summary>
        /// <param name="v_dsSource"></param>
        public void fn查询大屏幕显示顺序(DataSet v_dsSource)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            try
            {
                sbSQL.Append("SELECT * FROM JGZ大屏幕顺序设置 ORDER BY 序号");
                // Rows are added to the JGZ大屏幕顺序设置 table of the caller's DataSet in 序号 order.
                this.DataBase.FillDataSetBySql(v_dsSource, "JGZ大屏幕顺序设置", sbSQL.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 保存大屏幕显示顺序
        /// </summary>
        /// <param name="v_dsTable"></param>
        public void fn保存大屏幕显示顺序(DataTable v_dsTable)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            try
            {
                sbSQL.Append("SELECT * FROM JGZ大屏幕顺序设置");
                // Pairs with fn查询大屏幕显示顺序: the table loaded there can be edited and passed back
                // here. The SELECT gives UpdateTable the table and columns it works against.
                this.DataBase.UpdateTable(sbSQL.ToString(), v_dsTable);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询参数config表
        /// （大屏幕日清日结记录显示职工个数）
        /// </summary>
        /// <returns></returns>
        public string fn日清日结记录条数()
        {
            try
            {
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                sbSQL.Append("select 参数值 from config  WITH(NOLOCK)  WHERE 参数='JGZ大屏幕日清日结显示职工个数'");
                // Returned as text, for the caller to convert; if no row exists, the result
                // depends on how ConvertEx.ToString handles the missing scalar.
                return ConvertEx.ToString(this.DataBase.GetScalarBySql(sbSQL.ToString()));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 更新参数config表
        /// </summary>
        /// <param name="v_值"></param>
        /// <param name="v_参数"></param>
        public void fn更新参数(int v_值, String v_参数)
        {
            try
            {
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                // The general form of the updater. The parameter name has its single quotes
                // doubled so it can sit inside the literal, and a null name becomes empty.
                sbSQL.Append("update config set 参数值='" + v_值 + "'  WHERE 参数='" + (v_参数 ?? "").Replace("'", "''") + "'");
                this.DataBase.ExecuteSql(sbSQL.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
