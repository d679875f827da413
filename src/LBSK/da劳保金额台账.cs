/*
 * Supports a money ledger report. A stored procedure returns an employee's ledger for a date
 * range, a scalar query resolves an employee code to a name, and a returned SQL text lists
 * employees with their money balance for searching.
 */
using System;
using System.Text;
using System.Data;
using Pub;
using Pub.DataAccess;
using Pub.DataAccessBase;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    public class da劳保金额台账 : daBase
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string fnSql转义(string v_str)
        {
            // Single quotes are doubled so that a quote in a value stays inside its SQL literal.
            // Null is returned unchanged.
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        #region "高级查询"

        /// <summary>
        /// 职工数据源
        /// </summary>
        /// <returns></returns>
        public string fn职工数据源()
        {
            StringBuilder v_sb = new StringBuilder();

            // The text is returned without being executed. The left join shows employees who have
            // no balance row with 余额 0. The @1 inside the LIKE pattern is literal text.
            v_sb.Append(@" 
                    SELECT 
	                     ZG.在册部门 AS 部门编码
	                    ,BM.部门名称 AS 部门名称
	                    ,ZG.职工编码
	                    ,ZG.职工姓名
	                    ,LBBGZ.劳保工种编码
	                    ,LBBGZ.劳保工种名称
	                    ,ISNULL(LBBJE.结存金额,0) AS 余额
	                    ,ZG.拼音
                    FROM DBO.职工 AS ZG
	                    INNER JOIN 部门 AS BM ON BM.部门编码= ZG.在册部门
	                    INNER JOIN LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
	                    LEFT JOIN LBB劳保金额结存 AS LBBJE ON LBBJE.职工编码 = ZG.职工编码
                    WHERE ZG.拼音 LIKE '%@1%'");

            return v_sb.ToString();
        }

        #endregion

        #region "报表计算"

        /// <summary>
        /// 查询劳保金额台账
        /// </summary>
        /// <param name="v_ds">查询结果集</param>
        /// <param name="v_str职工编码">职工编码字符串</param>
        /// <param name="v_dt开始日期">查询开始日期</param>
        /// <param name="v_dt结束日期">查询结束日期</param>
        public void fn查询劳保金额台账(DataSet v_ds, string v_str职工编码, DateTime v_dt开始日期, DateTime v_dt结束日期)
        {
            // The values go to dbo.sp_LBB劳保金额台账 as typed parameters instead of being pasted into
            // SQL text, so fnSql转义 is not used here. The code parameter is declared as VARCHAR of
            // length 20.
            DbParameters v_ps = new DbParameters();
            DbParameter v_p职工编码 = new DbParameter("@职工编码", "VARCHAR", 20, ParameterDirection.Input, v_str职工编码);
            DbParameter v_p开始日期 = new DbParameter("@开始日期", "DATETIME", 8, ParameterDirection.Input, v_dt开始日期);
            DbParameter v_p结束日期 = new DbParameter("@结束日期", "DATETIME", 8, ParameterDirection.Input, v_dt结束日期);
 
            v_ps.Add(v_p职工编码);
            v_ps.Add(v_p开始日期);
            v_ps.Add(v_p结束日期);

            // The procedure's rows go into a table named LBB劳保金额台账 inside the caller's DataSet.
            DataBase.FillDataSetBySQLProcedure(v_ds, "dbo.sp_LBB劳保金额台账", v_ps, "LBB劳保金额台账");
        }

        /// <summary>
        /// 根据职工编码查询职工姓名
        /// </summary>
        /// <param name="v_str职工编码">职工编码（设置显示职工姓名）</param>
        /// <returns></returns>
        public string fn根据职工编码查询职工姓名(string v_str职工编码)
        {
            StringBuilder v_sb = new StringBuilder();
            v_sb.Append(@"SELECT ZG.职工姓名
                             FROM dbo.职工 AS ZG
                             WHERE ZG.职工编码 = '" + fnSql转义(v_str职工编码) + @"' ");
            // The name comes from a single-value query on an exact code match, and
            // ConvertEx.ToString converts it to a string.
            return ConvertEx.ToString(DataBase.GetScalarBySql(v_sb.ToString()));

        }

        #endregion
    }
}
