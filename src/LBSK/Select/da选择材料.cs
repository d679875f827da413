/*
 * Supplies the data for choosing materials: one method loads the whole 费用类别 table as material
 * categories, and the other searches 物料 with optional filters. The search builds its SQL in
 * pieces. The flag v_bol是否关联LBB劳保物资 controls three places together: an extra 是否限量 column, an INNER
 * JOIN to LBB劳保物资, and the 受限 filter. They must move together because the LBWZ alias exists only
 * when the join is appended. Text inputs are quote-escaped by fn转义 before being embedded in
 * literals.
 */
using DorleNix.Common.BELNEREN.LBSK.Select;
using Pub.DataAccess;
using System;
using System.Linq;
using System.Text;

namespace DorleNix.DataAccess.BELNEREN.LBSK.Select
{
    /// <summary>
    /// 材料DATA
    /// </summary>
    public class da选择材料 : daBase 
    {
        #region 构造方法

        public da选择材料()
        {

        }
        
        #endregion

        #region 公共方法

        /// <summary>
        /// Fills a table named 材料类别 in the given DataSet with every row of 费用类别, without a filter
        /// or ORDER BY. The table name is passed as a literal, so the DataSet need not be the typed
        /// Data选择材料.
        /// </summary>
        public void fn构造树(System.Data.DataSet v_ds)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT    [编码]
                                      ,[名称]
                                      ,[拼音]
                                      ,[级别]
                                      ,[末级]
                                      ,[上级]
                                      ,[备注]
                                      ,[科目]
                                      ,[类别]
                                      ,[商检类别]
                                  FROM [dbo].[费用类别]");

            base.DataBase.FillDataSetBySql(v_ds, "材料类别", sb.ToString());
        }

        public void fn查询材料(Data选择材料 v_ds,Boolean v_bol材料类别编码, String v_str材料类别编码
                                                        ,Boolean v_bol编码, String v_str编码
                                                        ,Boolean v_bol名称, String v_str名称
                                                        ,Boolean v_bol查询码, String v_str查询码
                                                        ,Boolean v_bol禁用, Boolean v_bol受限
                                                        ,Boolean v_bol是否关联LBB劳保物资
                                                         )
        {
            StringBuilder sb = new StringBuilder();
            // The category name comes from 费用类别 through the INNER JOIN below, so a material whose
            // 材料类别 has no match there is not returned.
            sb.Append(@"SELECT    WL.[材料类别]
                                      ,FYLB.名称 AS 材料类别名称
                                      ,WL.[材料编码]
                                      ,WL.[材料名称]
                                      ,WL.[拼音]
                                      ,WL.[规格]
                                      ,WL.[采购单位]
                                      ,WL.[库存单位]
                                      ,WL.[转换比例]
                                      ,WL.[采购进价]
                                      ,WL.[零售进价]
                                      ,WL.[计划价格]
                                      ,WL.[进项税率]
                                      ,WL.[厂家]
                                      ,WL.[产地]
                                      ,WL.[大类]
                                      ,WL.[类别]
                                      ,WL.[状态] ");

            // Must stay paired with the join added further down, because 是否限量 refers to LBWZ,
            // which exists only when that join is appended.
            if (v_bol是否关联LBB劳保物资)
            { 
                sb.Append( @" ,LBWZ.受限 AS 是否限量 ");
            }

            sb.Append(@"
                                      ,WL.[禁用]
                                      ,WL.[部门编码]
                                      ,WL.[仓库]
                                      ,WL.[库存上限]
                                      ,WL.[库存下限]
                                      ,WL.[创建日期]
                                      ,WL.[备注]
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
                                  FROM [dbo].[物料] AS WL
                                  INNER JOIN dbo.费用类别 AS FYLB ON WL.材料类别 = FYLB.编码 ");

            // The INNER JOIN narrows results to materials that have a row in LBB劳保物资. A material
            // with several such rows appears once per row.
            if (v_bol是否关联LBB劳保物资)
            {
                sb.Append(@" INNER JOIN dbo.LBB劳保物资 AS LBWZ ON WL.材料编码 = LBWZ.材料编码 ");
            }

            // WHERE 1 = 1 lets every optional condition start with AND, whichever flags are set.
            sb.Append(" WHERE 1 = 1 ");

            if (v_bol材料类别编码)
            {
                // The category code is a prefix match with no leading %, so code 01 matches 01 and
                // 0102 but not 1001. The other text filters match anywhere in the column.
                sb.Append(" AND WL.材料类别 LIKE '" + fn转义(v_str材料类别编码) + @"%' ");
            }

            if (v_bol编码)
            {
                sb.Append(" AND WL.材料编码 LIKE '%" + fn转义(v_str编码) + @"%' ");
            }

            if (v_bol名称)
            {
                sb.Append(" AND WL.材料名称 LIKE '%" + fn转义(v_str名称) + @"%' ");
            }

            if (v_bol查询码)
            {
                sb.Append(" AND WL.拼音 LIKE '%" + fn转义(v_str查询码) + @"%' ");
            }

            // Unlike the work-type query, this compares 禁用 = 0 directly. When disabled rows are
            // excluded, a row whose 禁用 is NULL is excluded as well.
            if (v_bol禁用)
            {
                sb.Append(" AND 1 = 1 ");
            }
            if (!v_bol禁用)
            {
                sb.Append(" AND WL.禁用 = 0 ");
            }

            // The 受限 filter is possible only when LBWZ is joined, so without the join v_bol受限 has
            // no effect. False keeps only rows whose 受限 is 0.
            if (v_bol是否关联LBB劳保物资)
            {
                if (v_bol受限)
                {
                    sb.Append(" AND 1 = 1 ");
                }

                if (!v_bol受限)
                {
                    sb.Append(" AND LBWZ.受限 = 0 ");
                }
            }

            // Rows are sorted by category, then material code, and loaded into the 物料 table of the
            // typed DataSet.
            sb.Append(" ORDER BY WL.材料类别, WL.材料编码 ");

            base.DataBase.FillDataSetBySql(v_ds, v_ds.物料.TableName, sb.ToString());
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static String fn转义(String v_str)
        {
            // Doubles single quotes for embedding in a SQL literal. Null yields null, which
            // concatenates as empty text and turns a filter into LIKE '%%', or LIKE '%' for the
            // category prefix.
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        #endregion

    }
}
