/*
 * Supplies data for the big-screen views. It reads the month-end period and config values, and
 * runs display stored procedures that return DataSets. Each method builds one statement, passes it
 * to DataBase, and rethrows any exception unchanged.
 */
using System;
using System.Linq;
using System.Text;
using Pub;
using Pub.DataAccess;
using System.Data;

namespace DorleNix.DataAccess.BELNEREN.DPMCX
{
    public class da大屏幕 : daBase
    {
        private static string fn转义(string v_str)
        {
            return v_str == null ? v_str : v_str.Replace("'", "''");
        }

        /// <summary>
        /// The first four characters of 值 are cast to 年 and the last two to 月. For a six-digit
        /// value, that splits the text into a year part and a two-digit month. Rows[0] throws if
        /// 系统参数 has no row named 市场化月结月份.
        /// </summary>
        public DataRow fn查询月结期间()
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append("select cast(left(值,4) as int) as 年,cast(right(值,2) as int)  as 月 from 系统参数  WITH(NOLOCK)  WHERE 名称='市场化月结月份'");
                return DataBase.GetDataSetBySql(strBufferSql.ToString(), "参数").Tables[0].Rows[0];
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        public DataSet fn领导查询按部门材料查询(DateTime v_当前日期,Int32  v_是否生成合计)
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                // The date goes in as ISO 8601 text (yyyy-MM-ddTHH:mm:ss), which the server reads
                // the same under any language. The int flag is sent as a quoted string.
                strBufferSql.Append(" EXEC sp_DPM_材料查询_领导查询_按部门 '" + v_当前日期.ToString("s") + "','"+v_是否生成合计+"'");
                return DataBase.GetDataSetBySql(strBufferSql.ToString(), "材料查询_领导查询_按部门");
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        public DataSet fn查询部门分项费用汇总表()
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append("exec sp_DPM_部门分项费用汇总表");
                return DataBase.GetDataSetBySql(strBufferSql.ToString(), "部门分项费用汇总表");
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        /// <summary>
        /// The stored value is scaled by 1000. For example, a stored 15 returns 15000, whereas
        /// da初始.fn页面切换时间 returns the same row unscaled as text.
        /// </summary>
        public Int32 fn页面切换时间()
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append("select 参数值 from config  WITH(NOLOCK)  WHERE 参数='DPM大屏幕页面切换间隔时间'");
                return ConvertEx.ToInt32(DataBase.GetScalarBySql(strBufferSql.ToString())) * 1000;
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        public String fn查询费用来源名称(string v_费用来源)
        {
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                // Looks up 口径名称 by 口径编码 in 费用来源 and returns it through ConvertEx.ToString.
                strBufferSql.Append("select 口径名称 from 费用来源 where 口径编码='" + fn转义(v_费用来源)+"'");
                return ConvertEx.ToString(DataBase.GetScalarBySql(strBufferSql.ToString()));
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }
    }
}
