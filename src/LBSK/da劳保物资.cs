/*
 * Reads and saves LBB劳保物资, the list of materials held for labour protection, each with 受限 and 禁用
 * flags and a remark, and answers two lookups used when such a row is edited. Both query methods
 * join each row to 物料 on 材料编码, return the full set of material columns beside the flags, and fill
 * the 物料 table of the caller's typed data set. fn保存 hands a changed DataTable to UpdateTable
 * inside a transaction. fn获取材料信息 fetches the spec and unit for a code, and fn判断劳保物资是否重复 reports
 * whether a code is already listed. Caller text enters the SQL only after fn转义 doubles its single
 * quotes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Pub;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// Holds no fields, so nothing is kept between calls; each method builds its SQL afresh and
    /// runs it through DataBase.
    /// </summary>
    public class da劳保物资 : daBase
    {
        #region 劳保物资
        #region 查询数据
        /// <summary>
        /// Loads every listed material, sorted by material code. The INNER JOIN drops rows whose
        /// code has no 物料 entry.
        /// </summary>
        public void fn查询所有劳保物资(Data劳保物资 v_ds)
        {
            StringBuilder v_sb = new StringBuilder();
            // The LBB劳保物资 columns come first, then the 物料 columns. The brackets must stay:
            // unbracketed, [--1--] would begin a SQL line comment and cut off the rest of that
            // line.
            v_sb.Append(@"SELECT    LB.[ID]
                                      ,LB.[材料编码]
                                      ,WL.材料名称
                                      ,WL.规格
                                      ,WL.库存单位
                                      ,LB.[受限]
                                      ,LB.[禁用]
                                      ,LB.[备注]
                                      ,WL.[材料类别]
                                      ,WL.[拼音]
                                      ,WL.[采购单位]
                                      ,WL.[转换比例]
                                      ,WL.[采购进价]
                                      ,WL.[零售进价]
                                      ,WL.[计划价格]
                                      ,WL.[进项税率]
                                      ,WL.[厂家]
                                      ,WL.[产地]
                                      ,WL.[大类]
                                      ,WL.[类别]
                                      ,WL.[状态]
                                      ,WL.[部门编码]
                                      ,WL.[仓库]
                                      ,WL.[库存上限]
                                      ,WL.[库存下限]
                                      ,WL.[创建日期]
                                      ,WL.[--1--]
                                      ,WL.[OLDID]
                                      ,WL.[老编码]
                                      ,WL.[照片]
                                      ,WL.[是否以旧换新]
                                      ,WL.[换新率]
                                      ,WL.[技术内容]
                                      ,WL.[允许0单价]
                                      ,WL.[原材料编码]
                                      ,WL.[图号]
                                      ,WL.[主机名称]
                                      ,WL.[主机型号]
                                      ,WL.[安装部位]
                                      ,WL.[材质]
                                      ,WL.[单机用量]
                                      ,WL.[单重]
                                      ,WL.[配件类别]
                                      ,WL.[账本号]
                                      ,WL.[厂家ID]
                                      ,WL.[商检类别]
                                      ,WL.[是否代储]
                                      ,WL.[是否重要物资]
                                      ,WL.[是否内保]
                                      ,WL.[是否审批结束]
                                      ,WL.[最新状态ID]
                                      ,WL.[最新状态名称]
                                      ,WL.[最新操作员]
                                      ,WL.[最新操作时间]
                                      ,WL.[审批流水ID]
                                      ,WL.[最新操作员姓名]
                                      ,WL.[是否管理批次库存]
                                      ,WL.[发布日期]
                                      ,WL.[自定义项01]
                                      ,WL.[自定义项02]
                                      ,WL.[自定义项03]
                                      ,WL.[自定义项04]
                                      ,WL.[自定义项05]
                                      ,WL.[采购类型]
                                      ,WL.[上次采购价]
                                      ,WL.[上次采购价产生时间]
                                      ,WL.[管理类别]
                                      ,WL.[审批批注]
                                      ,WL.[是否主管审批]
                                      ,WL.[材料类别备注]
                                      ,WL.[无编码申请ID]
                                      ,WL.[批料主管]
                                      ,WL.[是否特殊材料]
                                  FROM [dbo].[LBB劳保物资] AS LB
                                  INNER JOIN dbo.物料 AS WL ON LB.材料编码 = WL.材料编码
                                  ORDER BY LB.材料编码 ");

            // The rows go into v_ds.物料, not into a table named after LBB劳保物资.
            DataBase.FillDataSetBySql(v_ds, v_ds.物料.TableName, v_sb.ToString());

        }

        /// <summary>
        /// 查询指定劳保物资
        /// </summary>
        /// <param name="v_ds">受控数据集对象</param>
        /// <param name="v_bol材料编码">按材料编码查询</param>
        /// <param name="v_str材料编码">材料编码</param>
        /// <param name="v_bol材料名称">按材料名称查询</param>
        /// <param name="v_str材料名称">材料名称</param>
        /// <param name="v_bol规格">按规格查询</param>
        /// <param name="v_str规格">规格</param>
        /// <param name="v_bol库存单位">按库存单位查询</param>
        /// <param name="v_str库存单位">库存单位</param>
        /// <param name="v_bol受限">某些记录是否受限</param>
        /// <param name="v_bol不限">不管是不是受限的都查出来</param>
        /// <param name="v_bol禁用">某些记录需禁用</param>
        /// <param name="v_bol启用">某些记录需启用</param>
        /// <param name="v_bol备注">按备注查询</param>
        /// <param name="v_str备注">备注</param>
        public void fn查询指定劳保物资(Data劳保物资 v_ds,
                                        bool v_bol材料编码,
                                        string v_str材料编码,
                                        bool v_bol材料名称,
                                        string v_str材料名称,
                                        bool v_bol规格,
                                        string v_str规格,
                                        bool v_bol库存单位,
                                        string v_str库存单位,
                                        bool v_bol受限,
                                        bool v_bol不限,
                                        bool v_bol禁用,
                                        bool v_bol启用,
                                        bool v_bol备注,
                                        string v_str备注)
        {
            StringBuilder v_sb = new StringBuilder();
            // Same column list and join as fn查询所有劳保物资, so both fill the same table shape; WHERE 1
            // = 1 lets each optional condition below start with AND.
            v_sb.Append(@"SELECT    LB.[ID]
                                      ,LB.[材料编码]
                                      ,WL.材料名称
                                      ,WL.规格
                                      ,WL.库存单位
                                      ,LB.[受限]
                                      ,LB.[禁用]
                                      ,LB.[备注]
                                      ,WL.[材料类别]
                                      ,WL.[拼音]
                                      ,WL.[采购单位]
                                      ,WL.[转换比例]
                                      ,WL.[采购进价]
                                      ,WL.[零售进价]
                                      ,WL.[计划价格]
                                      ,WL.[进项税率]
                                      ,WL.[厂家]
                                      ,WL.[产地]
                                      ,WL.[大类]
                                      ,WL.[类别]
                                      ,WL.[状态]
                                      ,WL.[部门编码]
                                      ,WL.[仓库]
                                      ,WL.[库存上限]
                                      ,WL.[库存下限]
                                      ,WL.[创建日期]
                                      ,WL.[--1--]
                                      ,WL.[OLDID]
                                      ,WL.[老编码]
                                      ,WL.[照片]
                                      ,WL.[是否以旧换新]
                                      ,WL.[换新率]
                                      ,WL.[技术内容]
                                      ,WL.[允许0单价]
                                      ,WL.[原材料编码]
                                      ,WL.[图号]
                                      ,WL.[主机名称]
                                      ,WL.[主机型号]
                                      ,WL.[安装部位]
                                      ,WL.[材质]
                                      ,WL.[单机用量]
                                      ,WL.[单重]
                                      ,WL.[配件类别]
                                      ,WL.[账本号]
                                      ,WL.[厂家ID]
                                      ,WL.[商检类别]
                                      ,WL.[是否代储]
                                      ,WL.[是否重要物资]
                                      ,WL.[是否内保]
                                      ,WL.[是否审批结束]
                                      ,WL.[最新状态ID]
                                      ,WL.[最新状态名称]
                                      ,WL.[最新操作员]
                                      ,WL.[最新操作时间]
                                      ,WL.[审批流水ID]
                                      ,WL.[最新操作员姓名]
                                      ,WL.[是否管理批次库存]
                                      ,WL.[发布日期]
                                      ,WL.[自定义项01]
                                      ,WL.[自定义项02]
                                      ,WL.[自定义项03]
                                      ,WL.[自定义项04]
                                      ,WL.[自定义项05]
                                      ,WL.[采购类型]
                                      ,WL.[上次采购价]
                                      ,WL.[上次采购价产生时间]
                                      ,WL.[管理类别]
                                      ,WL.[审批批注]
                                      ,WL.[是否主管审批]
                                      ,WL.[材料类别备注]
                                      ,WL.[无编码申请ID]
                                      ,WL.[批料主管]
                                      ,WL.[是否特殊材料]
                              FROM [dbo].[LBB劳保物资] AS LB
                              INNER JOIN dbo.物料 AS WL ON LB.材料编码 = WL.材料编码
                              WHERE 1 = 1 ");

            // Code, name, spec, unit and remark are substring matches, LIKE '%value%'. For
            // example, a spec filter of 10 also matches 100 and 2x10. A null value becomes LIKE
            // '%%', which keeps every row whose column is not NULL.
            if (v_bol材料编码)
            {
                v_sb.Append(" AND LB.材料编码 LIKE '%" + fn转义(v_str材料编码) + "%' ");
            }
            if (v_bol材料名称)
            {
                v_sb.Append(" AND WL.材料名称 LIKE '%" + fn转义(v_str材料名称) + "%' ");
            }
            if (v_bol规格)
            {
                v_sb.Append(" AND WL.规格 LIKE '%" + fn转义(v_str规格) + "%' ");
            }
            if (v_bol库存单位)
            {
                v_sb.Append(" AND WL.库存单位 LIKE '%" + fn转义(v_str库存单位) + "%' ");
            }
            // 受限 and 不限 are two include switches. 受限 covers rows with 受限 = 1, 不限 covers rows where
            // it is 0 or NULL, and with both set the filter is a no-op.
            if (v_bol受限)
            {
                if (v_bol不限)
                {
                    v_sb.Append(" AND 1 = 1 ");
                }
            }
            // Only 不限 set: ISNULL makes a NULL 受限 count as unrestricted, so only those rows
            // remain.
            if (!v_bol受限)
            {
                if (v_bol不限)
                {
                    v_sb.Append(" AND ISNULL(LB.受限, 0) = 0 ");
                }
            }
            // Only 受限 set: rows with 受限 = 1; NULL is excluded.
            if (v_bol受限 && !v_bol不限)
            {
                v_sb.Append(" AND LB.受限 = 1 ");
            }
            // Neither set: 1 <> 1 is always false, so no rows come back.
            if (!v_bol受限 && !v_bol不限)
            {
                v_sb.Append(" AND 1 <> 1 ");

            }
            // 禁用 and 启用 follow the same pattern for the 禁用 column: both set means no filter, and
            // 启用 alone treats NULL as enabled.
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
                    v_sb.Append(" AND ISNULL(LB.禁用, 0) = 0 ");
                }
            }
            // Only 禁用 set: rows explicitly marked 禁用 = 1.
            if (v_bol禁用 && !v_bol启用)
            {
                v_sb.Append(" AND LB.禁用 = 1 ");
            }
            // Neither set: an empty result rather than no filter.
            if (!v_bol禁用 && !v_bol启用)
            {
                v_sb.Append(" AND 1 <> 1 ");
            }
            if (v_bol备注)
            {
                v_sb.Append(" AND LB.备注 LIKE '%" + fn转义(v_str备注) + "%' ");
            }

            // Appended after every optional condition; rows are sorted by material code.
            v_sb.Append(" ORDER BY LB.材料编码 ");

            // Fills the same v_ds.物料 table as the unfiltered query.
            DataBase.FillDataSetBySql(v_ds, v_ds.物料.TableName, v_sb.ToString());
        }
        #endregion

        #region 保存数据
        /// <summary>
        /// 保存劳保物资
        /// </summary>
        /// <param name="v_dt">数据表</param>
        public void fn保存(DataTable v_dt)
        {
            //开始事务
            try
            {
                StringBuilder v_sb = new StringBuilder();
                // Includes ID alongside 材料编码 and the flags. The 物料 columns that the queries join
                // in are left out of the text given to UpdateTable.
                v_sb.Append(@"SELECT    [ID]
                                          ,[材料编码]
                                          ,[受限]
                                          ,[禁用]
                                          ,[备注]
                                      FROM [dbo].[LBB劳保物资]");

                // UpdateTable runs between beginTran and commitTran, so a failure reaches the
                // catch block with the transaction still open.
                DataBase.beginTran();
                DataBase.UpdateTable(v_sb.ToString(), v_dt);

                //结束事务
                DataBase.commitTran();
            }
            catch (Exception ex)
            {
                // Rolls back first, then rethrows, so the caller still sees the exception.
                DataBase.rollbackTran();
                throw ex;
            }
        }
        #endregion 保存数据

        #endregion 劳保物资

        #region 查询

        #region 获取材料信息
        /// <summary>
        /// 根据材料编码获取其他信息
        /// </summary>
        /// <param name="v_str材料编码">材料编码</param>
        /// <param name="v_arr">材料信息数组（元素为规格、单位）</param>
        public void fn获取材料信息(string v_str材料编码, out string[] v_arr)
        {
            // Both slots are allocated up front; an unknown code leaves two nulls, spec at 0 and
            // unit at 1.
            v_arr = new string[2];

            StringBuilder sb = new StringBuilder();

            sb.Append(@"SELECT WL.规格 AS 规格,
                                    WL.库存单位 AS 单位
                             FROM.dbo.物料 AS WL
                             WHERE WL.材料编码 = '" + fn转义(v_str材料编码) + @"' ");

            DataSet ds材料信息 = new DataSet();
            DataBase.FillDataSetBySql(ds材料信息, "材料信息", sb.ToString());
            // If several 物料 rows share the code, only the first is read.
            if (ds材料信息.Tables["材料信息"].Rows.Count > 0)
            {
                // Read by position in SELECT order; reordering the columns swaps the slots.
                v_arr[0] = ConvertEx.ToString(ds材料信息.Tables[0].Rows[0][0]);
                v_arr[1] = ConvertEx.ToString(ds材料信息.Tables[0].Rows[0][1]);

            }



        }
        #endregion 获取材料信息

        #region 劳保物资唯一性判断
        /// <summary>
        /// 劳保物资记录唯一性判断
        /// </summary>
        /// <param name="v_str材料编码">材料编码</param>
        /// <returns>是否重复</returns>
        public Boolean fn判断劳保物资是否重复(string v_str材料编码)
        {
            StringBuilder sb = new StringBuilder();
            // Exact match on 材料编码, unlike the LIKE in fn查询指定劳保物资. Any existing row counts,
            // whatever its 禁用 or 受限 flag.
            sb.Append(@"SELECT * FROM dbo.LBB劳保物资
                             WHERE 材料编码 = '" + fn转义(v_str材料编码) + @"' ");

            DataSet ds是否重复 = new DataSet();
            DataBase.FillDataSetBySql(ds是否重复, "是否重复", sb.ToString());

            //true 表示重复；false 表示不重复
            return ds是否重复.Tables["是否重复"].Rows.Count >= 1;
        }
        #endregion 判断劳保物资是否重复

        #region 转义
        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        /// <param name="v_str">字符串</param>
        /// <returns>转义后的字符串</returns>
        private static string fn转义(string v_str)
        {
            // Doubles each single quote so the value stays inside its '...' literal, for example
            // a'b becomes a''b, and returns null for null. %, _ and [ are not changed, so they
            // keep their wildcard meaning in the LIKE patterns above.
            return v_str == null ? null : v_str.Replace("'", "''");
        }
        #endregion 转义

        #endregion 查询



    }
}
