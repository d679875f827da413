/*
 * Reads, filters and saves the rows of LBB劳保工种金额充值周期, each giving a job type code a top-up cycle
 * and a top-up amount, and derives those amounts from the material cycle table. The query methods
 * join LBB劳保工种 for the job type name and fill the caller's typed data set. fn保存 hands a changed
 * DataTable to UpdateTable inside a transaction. fn是否有最新充值日期 and fn判断充值周期是否重复 run the lookups that
 * editing a cycle uses. fn刷新充值金额 recomputes every 充值金额 in one UPDATE from the quantities and plan
 * prices of the material cycle rows that share the job type and cycle.
 */
using System;
using System.Data;
using System.Text;
using Pub;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// Holds no fields; each method builds its SQL afresh and runs it through DataBase.
    /// </summary>
    public class da劳保工种金额充值周期 : daBase
    {
        #region 查询数据
        /// <summary>
        /// Loads all amount cycles sorted by job type code. Because the join is INNER, a cycle
        /// whose job type code is missing from LBB劳保工种 is not returned.
        /// </summary>
        public void fn查询所有充值周期(Data劳保工种金额充值周期 v_ds)
        {
            StringBuilder v_sb = new StringBuilder();
            v_sb.Append(@"SELECT    ZQ.[劳保工种编码]
                                      ,LBGZ.劳保工种名称
                                      ,ZQ.[充值周期]
                                      ,ZQ.[充值金额]
                                      ,ZQ.[开始使用日期]
                                      ,ZQ.[禁用]
                                      ,ZQ.[备注]
                                  FROM [dbo].[LBB劳保工种金额充值周期] AS ZQ
                                  INNER JOIN dbo.LBB劳保工种 AS LBGZ ON ZQ.劳保工种编码 = LBGZ.劳保工种编码
                                  ORDER BY ZQ.劳保工种编码 ");

            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种金额充值周期.TableName, v_sb.ToString());

        }

        /// <summary>
        /// 查询指定充值周期
        /// </summary>
        /// <param name="v_ds">受控数据集对象</param>
        /// <param name="v_bol劳保工种编码">按劳保工种编码查询</param>
        /// <param name="v_str劳保工种编码">劳保工种编码</param>
        /// <param name="v_bol劳保工种名称">按劳保工种名称</param>
        /// <param name="v_str劳保工种名称">劳保工种名称</param>
        /// <param name="v_bol充值周期">按充值周期查询</param>
        /// <param name="v_str充值周期">充值周期</param>
        /// <param name="v_bol充值金额">按充值金额查询</param>
        /// <param name="v_str充值金额">充值金额</param>
        /// <param name="v_bol开始使用日期">是否查询某月开始使用的周期</param>
        /// <param name="v_dt开始使用日期">开始使用日期</param>
        /// <param name="v_bol结束使用日期">是否查询某月结束使用的周期</param>
        /// <param name="v_dt结束使用日期">结束使用日期</param>
        /// <param name="v_bol禁用">某些记录需禁用</param>
        /// <param name="v_bol启用">某些记录需启用</param>
        /// <param name="v_bol备注">按备注查询</param>
        /// <param name="v_str备注">备注</param>
        public void fn查询指定充值周期(Data劳保工种金额充值周期 v_ds,
                                    bool v_bol劳保工种编码,
                                    string v_str劳保工种编码,
                                    bool v_bol劳保工种名称,
                                    string v_str劳保工种名称,
                                    bool v_bol充值周期,
                                    string v_str充值周期,
                                    bool v_bol充值金额,
                                    string v_str充值金额,
                                    bool v_bol开始使用日期,
                                    DateTime v_dt开始使用日期,
                                    bool v_bol结束使用日期,
                                    DateTime v_dt结束使用日期,
                                    bool v_bol禁用,
                                    bool v_bol启用,                               
                                    bool v_bol备注,
                                    string v_str备注)
        {
            StringBuilder v_sb = new StringBuilder();
            // WHERE 1 = 1 lets every optional condition below be appended uniformly as " AND ...".
            v_sb.Append(@"SELECT    ZQ.[劳保工种编码]
                                      ,LBGZ.劳保工种名称
                                      ,ZQ.[充值周期]
                                      ,ZQ.[充值金额]
                                      ,ZQ.[开始使用日期]
                                      ,ZQ.[禁用]
                                      ,ZQ.[备注]
                                  FROM [dbo].[LBB劳保工种金额充值周期] AS ZQ
                                  INNER JOIN dbo.LBB劳保工种 AS LBGZ ON ZQ.劳保工种编码 = LBGZ.劳保工种编码
                                  WHERE 1 = 1 ");

            // The job type code must match exactly here, whereas the material cycle query matches
            // it with LIKE.
            if (v_bol劳保工种编码)
            {
                v_sb.Append(" AND ZQ.劳保工种编码 = '" + fn转义(v_str劳保工种编码) + "' ");
            }
            if (v_bol劳保工种名称)
            {
                // The text is matched as a substring against the job type name and against
                // dbo.fn_GetPy of that name; a match on either keeps the row. The escaped value is
                // inserted twice, once per pattern.
                v_sb.Append(@" AND (LBGZ.劳保工种名称 LIKE '%" + fn转义(v_str劳保工种名称) + @"%' 
                                  OR dbo.fn_GetPy(LBGZ.劳保工种名称) LIKE '%" + fn转义(v_str劳保工种名称) + @"%') ");
            }
            if (v_bol充值周期)
            {
                // Cycle and amount are matched as text substrings, so a cycle of 3 also matches 13
                // or 30.
                v_sb.Append(" AND ZQ.充值周期 LIKE '%" + fn转义(v_str充值周期) + "%' ");
            }
            if (v_bol充值金额)
            {
                v_sb.Append(" AND ZQ.充值金额 LIKE '%" + fn转义(v_str充值金额) + "%' ");
            }
            // Whole months on 开始使用日期: any day given becomes the first of its month, and the
            // comparison is >=.
            if (v_bol开始使用日期)
            {
                v_dt开始使用日期 = new DateTime(v_dt开始使用日期.Year, v_dt开始使用日期.Month, 1);
                v_sb.Append(" AND ZQ.开始使用日期 >= '" + v_dt开始使用日期.ToString("yyyy-MM-dd") + "' ");
            }
            // The upper bound becomes the month's last day via DaysInMonth, so an April date gives
            // the 30th, and the comparison is <=.
            if (v_bol结束使用日期)
            {
                int v_year, v_month, v_days;
                v_year = v_dt结束使用日期.Year;
                v_month = v_dt结束使用日期.Month;
                v_days = -1;
                v_days = DateTime.DaysInMonth(v_year, v_month);
                v_dt结束使用日期 = new DateTime(v_year, v_month, v_days);
                v_sb.Append(" AND ZQ.开始使用日期 <= '" + v_dt结束使用日期.ToString("yyyy-MM-dd") + "' ");

            }
            // 禁用 includes disabled rows and 启用 includes rows whose flag is 0 or NULL. Both set
            // adds no filter, only 启用 keeps ISNULL(禁用, 0) = 0, only 禁用 keeps 禁用 = 1, and neither
            // gives 1 <> 1, which returns no rows.
            if (v_bol禁用)
            {
                if (v_bol启用)
                {
                    v_sb.Append(" AND 1 = 1 ");
                }
            }
            if (!v_bol禁用)
            {
                if (v_bol启用)
                {
                    v_sb.Append(" AND  ISNULL(ZQ.禁用, 0) = 0 ");
                }
            }
            if (v_bol禁用 && !v_bol启用)
            {
                v_sb.Append(" AND  ZQ.禁用 = 1 ");
            }
            if (!v_bol禁用 && !v_bol启用)
            {
                v_sb.Append(" AND 1 <> 1 ");
            }

            if (v_bol备注)
            {
                v_sb.Append(" AND  ZQ.备注 LIKE '%" + fn转义(v_str备注) + "%' ");
            }

            // No ORDER BY is appended here, unlike fn查询所有充值周期, so row order is left to the server.
            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种金额充值周期.TableName, v_sb.ToString());
        }
        #endregion

        #region 保存数据
        /// <summary>
        /// 保存充值周期
        /// </summary>
        /// <param name="v_dt">数据表</param>
        public void fn保存(DataTable v_dt)
        {
            try
            {
                
                StringBuilder v_sb = new StringBuilder();
                // Lists only the amount cycle table's own columns; the joined 劳保工种名称 is not part
                // of the text given to UpdateTable.
                v_sb.Append(@"SELECT    [劳保工种编码]
                                          ,[充值周期]
                                          ,[充值金额]
                                          ,[开始使用日期]
                                          ,[禁用]
                                          ,[备注]
                                      FROM [dbo].[LBB劳保工种金额充值周期]");

                //开始事务
                DataBase.beginTran();
                // UpdateTable runs between beginTran and commitTran; any exception is caught,
                // rolled back, then rethrown to the caller.
                DataBase.UpdateTable(v_sb.ToString(), v_dt);
                //结束事务
                DataBase.commitTran();
            }
            catch (Exception ex)
            {
                DataBase.rollbackTran();
                throw ex;
            }
        }

        #endregion 保存数据

        #region 是否有最新充值日期
        /// <summary>
        /// 是否有最新充值日期
        /// </summary>
        /// <param name="v_str劳保工种编码">劳保工种编码</param>
        /// <param name="v_dt最新充值日期">最新充值日期</param>
        /// <returns></returns>
        public Boolean fn是否有最新充值日期(string v_str劳保工种编码, out DateTime v_dt最新充值日期)
        {
            // DateTime.MinValue stays in the out parameter on every false return.
            v_dt最新充值日期 = new DateTime();
            StringBuilder sb = new StringBuilder();
            // MAX without GROUP BY yields exactly one row, NULL when nothing matches. Status rows
            // reach the cycle only through the employee's job type, so any status of an employee
            // in that job type counts, whatever its cycle. Several cycle rows for one job type
            // repeat each status row, which leaves the MAX unchanged.
            sb.Append(@"SELECT MAX(ZT.最新充值日期) AS 最新充值日期
                             FROM dbo.LBB劳保金额充值状态 AS ZT
                                 INNER JOIN dbo.职工 AS ZG ON ZT.职工编码 = ZG.职工编码
                                 INNER JOIN dbo.LBB劳保工种金额充值周期 AS ZQ ON ZG.劳保工种 = ZQ.劳保工种编码
                             WHERE ZQ.劳保工种编码 = '" + fn转义(v_str劳保工种编码) + @"' ");
            DataSet ds充值日期 = new DataSet();
            DataBase.FillDataSetBySql(ds充值日期, "充值日期", sb.ToString());
            if (ds充值日期.Tables["充值日期"].Rows.Count == 0)
            {
                return false;
            }
            else
            {
                // Because the one row is always present, this test on its value decides the
                // result.
                if (ds充值日期.Tables["充值日期"].Rows.Count > 0 && ConvertEx.ToString(ds充值日期.Tables["充值日期"].Rows[0][0]) != String.Empty)
                {
                    // The date comes from a second run of the same SQL through GetScalarBySql.
                    v_dt最新充值日期 = ConvertEx.ToDateTime(DataBase.GetScalarBySql(sb.ToString()));
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion 是否有最新充值日期

        #region 判断充值周期是否重复
        /// <summary>
        /// 根据劳保工种编码和充值周期判断充值周期是否重复
        /// </summary>
        /// <param name="v_str劳保工种编码">劳保工种编码</param>
        /// <param name="v_dec充值周期">充值周期</param>
        /// <returns></returns>
        public Boolean fn判断充值周期是否重复(string v_str劳保工种编码, decimal v_dec充值周期)
        {
            StringBuilder sb = new StringBuilder();
            // Here the key is the pair of job type code and cycle. The decimal is appended as an
            // unquoted number, and any existing row counts, whatever its 禁用 flag.
            sb.Append(@"SELECT * FROM dbo.LBB劳保工种金额充值周期
                             WHERE 劳保工种编码 = '" + fn转义(v_str劳保工种编码) + @"'
                                AND 充值周期 = " + v_dec充值周期);
            DataSet ds是否重复 = new DataSet();
            DataBase.FillDataSetBySql(ds是否重复, "是否重复", sb.ToString());

            //true 表示重复；false 表示不重复
            return ds是否重复.Tables["是否重复"].Rows.Count >= 1;
        }
        #endregion 判断充值周期是否重复

        #region 刷新充值周期的充值金额
        public void fn刷新充值金额()
        {
            StringBuilder sb = new StringBuilder();
            // Groups the material cycle rows with 是否充值 = 1 by job type and cycle, sums quantity
            // times plan price with NULL as 0, and rounds to 2 places. For example, 2 × 15.5 plus
            // 1 × 8 gives 39.00. The LEFT join sets 充值金额 to NULL for an amount cycle with no such
            // group.
            sb.Append(@"UPDATE dbo.LBB劳保工种金额充值周期
                            SET 充值金额 = WZZQ.充值金额
                            FROM dbo.LBB劳保工种金额充值周期 AS JEZQ
                            LEFT OUTER JOIN
                            (
                                SELECT  WZZQ.劳保工种编码,
                                        WZZQ.充值周期,
                                        ROUND(SUM(ISNULL(WZZQ.数量, 0) * ISNULL(WL.计划价格, 0)), 2) AS 充值金额
                                FROM dbo.LBB劳保工种物资充值周期 AS WZZQ
                                INNER JOIN dbo.物料 AS WL ON WZZQ.材料编码 = WL.材料编码
                                WHERE ISNULL(WZZQ.是否充值, 0) = 1
                                GROUP BY WZZQ.劳保工种编码, WZZQ.充值周期
                            ) AS WZZQ ON JEZQ.劳保工种编码 = WZZQ.劳保工种编码 AND JEZQ.充值周期 = WZZQ.充值周期");

            // Runs the single UPDATE once; no transaction is begun here.
            DataBase.ExecuteBatchSql(sb.ToString());

        }
        #endregion 刷新充值周期的充值金额

        #region 转义
        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        /// <param name="v_str">字符串</param>
        /// <returns>转义后的字符串</returns>
        private static string fn转义(string v_str)
        {
            // Doubles single quotes so the value stays inside its '...' literal, and returns null
            // for null. %, _ and [ are left as they are, so they keep their LIKE meaning inside
            // patterns.
            return v_str == null ? null : v_str.Replace("'", "''");
        }
        #endregion 转义


    }
}
