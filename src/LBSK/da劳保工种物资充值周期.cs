/*
 * Reads, filters and saves the rows of LBB劳保工种物资充值周期, each pairing a labour protection job type
 * code with a material code, and answers the small lookups that editing such a row needs. The two
 * query methods build SELECT text that joins the cycle table to LBB劳保工种 and 物料, then fill the
 * caller's typed data set through DataBase.FillDataSetBySql. fn保存 hands a changed DataTable to
 * DataBase.UpdateTable between beginTran and commitTran. The other methods run one query each: the
 * latest top-up date for a job type and material, whether that pair already exists, a material's
 * spec, unit and price, and its 受限 flag. Caller text enters every SQL literal only after fn转义
 * doubles its single quotes.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Pub;
using Pub.DataAccess;

using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// Holds no fields, so an instance keeps no state between calls; each method builds its SQL
    /// text afresh and runs it through DataBase.
    /// </summary>
    public class da劳保工种物资充值周期: daBase
    {
        #region 查询数据
        /// <summary>
        /// Loads every cycle row, unfiltered, with the job type name and the material's name, spec,
        /// unit and plan price joined in. Both joins are INNER, so a cycle whose job type code or
        /// material code has no match in LBB劳保工种 or 物料 is left out.
        /// </summary>
        public void fn查询所有周期(Data劳保工种物资充值周期 v_ds)
        {
            StringBuilder iv_sb = new StringBuilder();
            iv_sb.Append(@"SELECT    ZQ.[劳保工种编码]
                                      ,LBGZ.劳保工种名称
                                      ,ZQ.[材料编码]
                                      ,WL.材料名称
                                      ,WL.规格
                                      ,WL.库存单位 AS 单位
                                      ,ZQ.[是否限量]
                                      ,ZQ.[充值周期]
                                      ,ZQ.[充值数量]
                                      ,ZQ.数量
                                      ,ZQ.是否充值
                                      ,WL.计划价格 AS 价格
                                      ,ZQ.[开始使用日期]
                                      ,ZQ.[禁用]
                                      ,ZQ.[备注]
                                  FROM [dbo].[LBB劳保工种物资充值周期] AS ZQ
                                  INNER JOIN dbo.LBB劳保工种 AS LBGZ ON ZQ.劳保工种编码 = LBGZ.劳保工种编码
                                  INNER JOIN dbo.物料 AS WL ON ZQ.材料编码 = WL.材料编码
                                  ORDER BY ZQ.劳保工种编码, ZQ.材料编码 ");

            // The table name is taken from the typed table itself, so the rows are filled into
            // v_ds.LBB劳保工种物资充值周期.
            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种物资充值周期.TableName, iv_sb.ToString());

        }

        /// <summary>
        /// 查询指定充值周期
        /// </summary>
        /// <param name="v_ds">受控数据集对象</param>
        /// <param name="v_bol劳保工种编码">按劳保工种编码查询</param>
        /// <param name="v_str劳保工种编码">劳保工种编码</param>
        /// <param name="v_bol材料编码">按材料编码查询</param>
        /// <param name="v_str材料编码">材料编码</param>
        /// <param name="v_bol充值周期">按充值周期查询</param>
        /// <param name="v_str充值周期">充值周期</param>
        /// <param name="v_bol充值数量">按充值数量查询</param>
        /// <param name="v_str充值数量">充值数量</param>
        /// <param name="v_bol限量">某些记录是否限量</param>
        /// <param name="v_bol不限">不管是不是限量的都查出来</param>
        /// <param name="v_bol禁用">某些记录需禁用</param>
        /// <param name="v_bol启用">某些记录需启用</param>
        /// <param name="v_bol开始使用日期">是否查询某月开始使用的周期</param>
        /// <param name="v_dt开始使用日期">开始使用日期</param>
        /// <param name="v_bol结束使用日期">是否查询某月结束使用的周期</param>
        /// <param name="v_dt结束使用日期">结束使用日期</param>
        /// <param name="v_bol备注">按备注查询</param>
        /// <param name="v_str备注">备注</param>
        public void fn查询指定周期(Data劳保工种物资充值周期 v_ds,
                                                               bool v_bol劳保工种编码,
                                                               string v_str劳保工种编码,
                                                               bool v_bol材料编码,
                                                               string v_str材料编码,
                                                               bool v_bol充值周期,
                                                               string v_str充值周期,
                                                               bool v_bol充值数量,
                                                               string v_str充值数量,
                                                               bool v_bol限量,
                                                               bool v_bol不限,
                                                               bool v_bol禁用,
                                                               bool v_bol启用,
                                                               bool v_bol开始使用日期,
                                                               DateTime v_dt开始使用日期,
                                                               bool v_bol结束使用日期,
                                                               DateTime v_dt结束使用日期,
                                                               bool v_bol备注,
                                                               string v_str备注)
        {
            StringBuilder iv_sb = new StringBuilder();

            // Column list and joins match fn查询所有周期, so both methods fill the same table shape.
            // WHERE 1 = 1 lets each optional condition below be appended as " AND ..." without
            // tracking which one comes first.
            iv_sb.Append(@"SELECT    ZQ.[劳保工种编码]
                                      ,LBGZ.劳保工种名称
                                      ,ZQ.[材料编码]
                                      ,WL.材料名称
                                      ,WL.规格
                                      ,WL.库存单位 AS 单位
                                      ,ZQ.[是否限量]
                                      ,ZQ.[充值周期]
                                      ,ZQ.[充值数量]
                                      ,ZQ.数量
                                      ,ZQ.是否充值
                                      ,WL.计划价格 AS 价格
                                      ,ZQ.[开始使用日期]
                                      ,ZQ.[禁用]
                                      ,ZQ.[备注]
                                  FROM [dbo].[LBB劳保工种物资充值周期] AS ZQ
                                  INNER JOIN dbo.LBB劳保工种 AS LBGZ ON ZQ.劳保工种编码 = LBGZ.劳保工种编码
                                  INNER JOIN dbo.物料 AS WL ON ZQ.材料编码 = WL.材料编码
                                  WHERE 1 = 1 ");

            // The code, material, cycle, quantity and remark filters are substring matches, LIKE
            // '%value%'. For example, the code 01 also matches 0102 and 1015. A null value is
            // concatenated as empty text, giving LIKE '%%', which keeps every row whose column is
            // not NULL.
            if (v_bol劳保工种编码)
            {
                iv_sb.Append(" AND ZQ.劳保工种编码 LIKE '%" + fn转义(v_str劳保工种编码) + "%' ");
            }
            if (v_bol材料编码)
            {
                iv_sb.Append(" AND ZQ.材料编码 LIKE '%" + fn转义(v_str材料编码) + "%' ");
            }
            // Numbers are matched as text too, so a cycle of 1 also matches 10 or 21.
            if (v_bol充值周期)
            {
                iv_sb.Append(" AND 充值周期 LIKE '%" + fn转义(v_str充值周期) + "%' ");
            }
            if (v_bol充值数量)
            {
                iv_sb.Append(" AND ZQ.充值数量 LIKE '%" + fn转义(v_str充值数量) + "%' ");
            }
            // 限量 and 不限 act as two include switches. One covers rows whose 是否限量 is 1, the other
            // rows where it is 0 or NULL. Each of their four combinations adds exactly one
            // condition; with both set, " AND 1 = 1" adds no filter.
            if (v_bol限量)
            {
                if (v_bol不限)
                {
                    iv_sb.Append(" AND 1 = 1 ");
                }
            }
            // Only 不限 set: ISNULL makes a NULL flag count as not limited, so only unlimited rows
            // remain.
            if (!v_bol限量)
            {
                if (v_bol不限)
                {
                    iv_sb.Append(" AND ISNULL(ZQ.是否限量, 0) = 0 ");
                }
            }
            // Only 限量 set: rows with 是否限量 = 1; a NULL flag is excluded.
            if (v_bol限量 && !v_bol不限)
            {
                iv_sb.Append(" AND ZQ.是否限量 = 1 ");
            }
            // Neither set: 1 <> 1 is always false, so the query returns no rows rather than
            // ignoring the filter.
            if (!v_bol限量 && !v_bol不限)
            {
                iv_sb.Append(" AND 1 <> 1 ");

            }
            // 禁用 and 启用 follow the same pattern for the 禁用 column. 禁用 includes disabled rows, 启用
            // includes rows whose flag is 0 or NULL, and both together add no filter.
            if (v_bol禁用)
            {
                if (v_bol启用)
                {
                    iv_sb.Append(" AND 1 = 1 ");
                }
            }
            if (!v_bol禁用)
            {
                if (v_bol启用)
                {
                    iv_sb.Append(" AND ISNULL(ZQ.禁用, 0) = 0 ");
                }
            }
            if (v_bol禁用 && !v_bol启用)
            {
                iv_sb.Append(" AND ZQ.禁用 = 1 ");
            }
            // Neither switch set: no rows at all.
            if (!v_bol禁用 && !v_bol启用)
            {
                iv_sb.Append(" AND 1 <> 1 ");
            }
            // Both date bounds test 开始使用日期 by whole months. The lower bound becomes the first day
            // of its month, so any day in March turns into the 1st of March before the >=
            // comparison.
            if (v_bol开始使用日期)
            {
                v_dt开始使用日期 = new DateTime(v_dt开始使用日期.Year, v_dt开始使用日期.Month, 1);
                // The date goes into the SQL as a quoted yyyy-MM-dd literal, not as a parameter.
                iv_sb.Append(" AND ZQ.开始使用日期 >= '" + v_dt开始使用日期.ToString("yyyy-MM-dd") + "' ");
            }
            // The upper bound becomes the last day of its month. DaysInMonth handles month lengths
            // and leap years, so a February date yields the 28th, or the 29th in a leap year,
            // before the <= comparison.
            if (v_bol结束使用日期)
            {
                int v_year, v_month, v_days;
                v_year = v_dt结束使用日期.Year;
                v_month = v_dt结束使用日期.Month;
                v_days = -1;
                v_days = DateTime.DaysInMonth(v_year, v_month);
                v_dt结束使用日期 = new DateTime(v_year, v_month, v_days);
                iv_sb.Append(" AND ZQ.开始使用日期 <= '" + v_dt结束使用日期.ToString("yyyy-MM-dd") + "' ");

            }
            if (v_bol备注)
            {
                iv_sb.Append(" AND ZQ.备注 LIKE '%" + fn转义(v_str备注) + "%' ");
            }

            // Appended after every optional condition; rows come back sorted by job type code,
            // then material code.
            iv_sb.Append(" ORDER BY ZQ.劳保工种编码, ZQ.材料编码 ");

            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种物资充值周期.TableName, iv_sb.ToString());
        }
        #endregion

        #region 保存数据
        /// <summary>
        /// 保存充值周期
        /// </summary>
        /// <param name="v_dt">数据表</param>
        public void fn保存(DataTable v_dt)
        {
            //开始事务
            try
            {
                StringBuilder iv_sb = new StringBuilder();
                // Names only the cycle table's own columns. The joined name, spec, unit and price
                // columns returned by the query methods are not part of this text, which
                // UpdateTable receives together with v_dt.
                iv_sb.Append(@"SELECT    [劳保工种编码]
                                          ,[材料编码]
                                          ,[是否限量]
                                          ,[充值周期]
                                          ,[充值数量]
                                          ,数量
                                          ,是否充值
                                          ,[开始使用日期]
                                          ,[禁用]
                                          ,[备注]
                                      FROM [dbo].[LBB劳保工种物资充值周期]");

                // UpdateTable runs between beginTran and commitTran; if anything throws, the catch
                // block rolls back.
                DataBase.beginTran();
                DataBase.UpdateTable(iv_sb.ToString(), v_dt);

                //结束事务
                DataBase.commitTran();
            }
            catch (Exception ex)
            {
                // The rollback comes first, then the exception is rethrown, so the caller still
                // sees the failure.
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
        /// <param name="v_str材料编码">材料编码</param>
        /// <param name="v_dt最新充值日期">最新充值日期</param>
        /// <returns></returns>
        public Boolean fn是否有最新充值日期(string v_str劳保工种编码, string v_str材料编码, out DateTime v_dt最新充值日期)
        {
            // Starts as default(DateTime), DateTime.MinValue, and keeps that value on every false
            // return.
            v_dt最新充值日期 = new DateTime();
            StringBuilder sb = new StringBuilder();
            // MAX without GROUP BY always returns exactly one row. It is NULL when nothing
            // matches, so the empty-string check below decides the result, not the row count.
            // Status rows are joined to cycles on material code and on the employee's job type,
            // and the job type code filters the cycle side.
            sb.Append(@"SELECT MAX(ZT.最新充值日期) AS 最新充值日期
                             FROM dbo.LBB劳保物资充值状态 AS ZT
                                 INNER JOIN dbo.职工 AS ZG ON ZT.职工编码 = ZG.职工编码
                                 INNER JOIN dbo.LBB劳保工种物资充值周期 AS ZQ ON ZT.材料编码 = ZQ.材料编码 AND ZG.劳保工种 = ZQ.劳保工种编码
                             WHERE ZQ.劳保工种编码 = '" + fn转义(v_str劳保工种编码) + @"'
                                AND ZQ.材料编码 = '" + fn转义(v_str材料编码) + @"' ");

            DataSet ds充值日期 = new DataSet();
            DataBase.FillDataSetBySql(ds充值日期, "充值日期", sb.ToString());
            if (ds充值日期.Tables["充值日期"].Rows.Count == 0)
            {
                return false;
            }
            else
            {
                if (ds充值日期.Tables["充值日期"].Rows.Count > 0 && ConvertEx.ToString(ds充值日期.Tables["充值日期"].Rows[0][0]) != String.Empty)
                {
                    // On a true result the date is read by running the same SQL a second time
                    // through GetScalarBySql, not taken from the row already filled, so the status
                    // data is queried twice.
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
        /// 根据劳保工种编码和材料编码判断充值周期是否重复
        /// </summary>
        /// <param name="v_str劳保工种编码">劳保工种编码</param>
        /// <param name="v_str材料编码">材料编码</param>
        /// <returns></returns>
        public Boolean fn判断充值周期是否重复(string v_str劳保工种编码, string v_str材料编码)
        {
            // Exact equality on both codes, unlike the LIKE matching in fn查询指定周期. Any existing row
            // for the pair counts, whatever its 禁用 flag. All columns are fetched, but only the row
            // count is used.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT * FROM dbo.LBB劳保工种物资充值周期
                             WHERE 劳保工种编码 = '" + fn转义(v_str劳保工种编码) + @"'
                                AND 材料编码 = '" + fn转义(v_str材料编码) + @"' ");
            DataSet ds是否重复 = new DataSet();
            DataBase.FillDataSetBySql(ds是否重复, "是否重复", sb.ToString());

            //true 表示重复；false 表示不重复
            return ds是否重复.Tables["是否重复"].Rows.Count >= 1;
        }
        #endregion 判断充值周期是否重复

        #region 获取材料信息
        /// <summary>
        /// 根据材料编码获取其他信息
        /// </summary>
        /// <param name="v_str材料编码">材料编码</param>
        /// <param name="v_arr">材料信息数组（元素为规格、单位、价格）</param>
        public void fn获取材料信息(string v_str材料编码, out string[] v_arr)
        {
            // The three slots are allocated before the query, so an unknown material code leaves
            // the caller an array of three nulls rather than null.
            v_arr = new string[3];

            StringBuilder sb = new StringBuilder();

            sb.Append(@"SELECT WL.规格 AS 规格,
                                    WL.库存单位 AS 单位,
                                    WL.计划价格 AS 价格
                             FROM.dbo.物料 AS WL
                             WHERE WL.材料编码 = '" + fn转义(v_str材料编码) + @"' ");

            DataSet ds材料信息 = new DataSet();
            DataBase.FillDataSetBySql(ds材料信息, "材料信息", sb.ToString());
            // If several 物料 rows share the code, only the first is used.
            if (ds材料信息.Tables["材料信息"].Rows.Count > 0)
            {
                // Read by position, following the SELECT order 规格, 单位, 价格; reordering the columns
                // changes which slot each value lands in.
                v_arr[0] = ConvertEx.ToString(ds材料信息.Tables[0].Rows[0][0]);
                v_arr[1] = ConvertEx.ToString(ds材料信息.Tables[0].Rows[0][1]);
                v_arr[2] = ConvertEx.ToString(ds材料信息.Tables[0].Rows[0][2]);
            }

        }
        #endregion 获取材料信息

        #region 判断材料是否受限
        /// <summary>
        /// 根据材料编码判断材料是否受限
        /// </summary>
        /// <param name="v_str材料编码">材料编码</param>
        /// <returns>bool</returns>
        public Boolean fn材料是否受限(string v_str材料编码)
        {
            StringBuilder sb = new StringBuilder();
            // The flag comes from LBB劳保物资, not from 物料.
            sb.Append(@"SELECT LBWZ.受限
                             FROM dbo.LBB劳保物资 AS LBWZ
                             WHERE LBWZ.材料编码 = '" + fn转义(v_str材料编码) + @"' ");

            DataSet ds是否受限 = new DataSet();
            DataBase.FillDataSetBySql(ds是否受限, "是否受限", sb.ToString());
            // A material with no LBB劳保物资 row counts as not restricted.
            if (ds是否受限.Tables["是否受限"].Rows.Count == 0)
            {
                return false;
            }
            else
            {
                // The first row's 受限 value goes through ConvertEx.ToBoolean.
                return ConvertEx.ToBoolean(ds是否受限.Tables["是否受限"].Rows[0]["受限"]);
            }


        }
        #endregion 判断材料是否受限

        #region 转义
        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        /// <param name="v_str">字符串</param>
        /// <returns>转义后的字符串</returns>
        private static string fn转义(string v_str)
        {
            // Doubles each single quote so the value stays inside its surrounding '...' literal;
            // a'b becomes a''b. Null comes back as null, and concatenation then inserts nothing.
            // Only quotes change, so %, _ and [ keep their meaning when the result sits inside a
            // LIKE pattern.
            return v_str == null ? null : v_str.Replace("'", "''");
        }
        #endregion 转义

    }
}
