/*
 * Backs a consumption summary of protective supplies: it loads the departments a login may see and
 * the list of protective items, both with a 选择 column preset to true, runs the summary stored
 * procedure, and lists the issue documents behind one department and material. The summary rows
 * and their output title come from dbo.sp_LBB劳保物资消耗综合查询, which receives the selections as plain
 * strings from the caller. fn查看明细 reads 材料单据 directly, with optional date bounds, and every method
 * fills an untyped DataSet under a fixed table name.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN.LBSK;
using Pub.DataAccessBase;
using Pub;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    ///  劳保物资消耗综合查询 - 数据访问层
    /// </summary>
    public class da劳保物资消耗综合查询 : daBase
    {
        /// <summary>
        ///  转义SQL字符串中的单引号
        /// </summary>
        /// <param name="v_str值"></param>
        /// <returns></returns>
        private static string fn转义(string v_str值)
        {
            // Doubles single quotes so a value stays inside its SQL literal; null becomes empty
            // because Replace cannot be called on null.
            return v_str值 == null ? string.Empty : v_str值.Replace("'", "''");
        }

        /// <summary>
        ///  查询所有部门
        /// </summary>
        /// <param name="v_ds"></param>
        /// <param name="v_str登录名"></param>
        public void fn查询所有部门(DataSet v_ds, string v_str登录名)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // CONVERT(BIT, 1) adds a 选择 column that is true on every row, so all listed
            // departments start out selected. Departments are limited to those mapped to the login
            // in 用户部门 and to the level stored in Config under 矿级核算部门级别; that value is cast to INT,
            // and CAST raises an error if it is not numeric.
            v_sbSql.Append(@"SELECT    CONVERT(BIT, 1) AS 选择
                                      ,BM.[部门编码]
                                      ,[部门名称]
                                      ,[拼音]
                                      ,[级别]
                                      ,[上级]
                                      ,[末级]
                                      ,[部门类别]
                                      ,[备注]
                                      ,[工资性质]
                                      ,[主量科目]
                                      ,[当前工程]
                                      ,[核定工资]
                                      ,[利润指标]
                                      ,[工资限额]
                                      ,[在册人数]
                                      ,[承包人数]
                                      ,[上交比率]
                                      ,[储备比率]
                                      ,[固定补贴]
                                      ,[禁用]
                                      ,[日结日期]
                                      ,[接口编码]
                                      ,[是否核算]
                                      ,[添加时间]
                                      ,[生成凭证类别]
                                      ,[节加固定]
                                      ,[分配单位]
                                      ,[计件形式]
                                      ,[新部门编码]
                                      ,[是否库房]
                                      ,[记资产租赁费]
                                      ,[简称]
                                      ,[矿厂]
                                      ,[专业]
                                      ,[工区]
                                      ,[队]
                                      ,[班]
                                      ,[是否厂矿]
                                      ,[是否机关]
                                      ,[是否专业子公司]
                                      ,[是否验证资金]
                                      ,[是否有供应站]
                                      ,[部门性质]
                                      ,[税务号]
                                  FROM [dbo].[部门] AS BM
                                  INNER JOIN
                                  (
                                       SELECT YHBM.部门编码 AS 部门编码
                                       FROM dbo.用户部门 AS YHBM
                                       WHERE YHBM.用户编码 = '" + fn转义(v_str登录名) + @"' 
                                  ) AS YHBM ON BM.部门编码 = YHBM.部门编码
                                  WHERE BM.级别 = CAST((SELECT 参数值 FROM dbo.Config WHERE 参数 = '矿级核算部门级别') AS INT) 
                                  ORDER BY BM.部门编码 ");
            // The DataSet is untyped, so the result table is named 部门 here and callers read it by
            // that name.
            this.DataBase.FillDataSetBySql(v_ds, "部门", v_sbSql.ToString());
        }
        /// <summary>
        ///  查询劳保物资
        /// </summary>
        /// <param name="v_ds"></param>
        public void fn查询劳保物资(DataSet v_ds)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // Items whose code has no row in 物料 are dropped by the inner join; every other item is
            // listed, with 受限 and 禁用 passed through as columns, and 单位 taken from the material's
            // stock unit.
            v_sbSql.Append(@"SELECT    CONVERT(BIT, 1) AS 选择
                                      ,LBWZ.[ID]
                                      ,LBWZ.[材料编码]
                                      ,WL.材料名称
                                      ,WL.规格
                                      ,WL.库存单位 AS 单位
                                      ,LBWZ.[受限]
                                      ,LBWZ.[禁用]
                                      ,LBWZ.[备注]
                                  FROM [dbo].[LBB劳保物资] AS LBWZ
                                  INNER JOIN dbo.物料 AS WL ON LBWZ.材料编码 = WL.材料编码
                                  ORDER BY LBWZ.[材料编码] ");
            this.DataBase.FillDataSetBySql(v_ds, "劳保物资", v_sbSql.ToString());
        }
        /// <summary>
        ///  综合查询
        /// </summary>
        /// <param name="v_ds"></param>
        /// <param name="v_dt开始日期"></param>
        /// <param name="v_dt结束日期"></param>
        /// <param name="v_str选择部门"></param>
        /// <param name="v_str选择劳保物资"></param>
        /// <param name="v_str登录名"></param>
        /// <param name="v_str输出标题"></param>
        public void fn综合查询(DataSet v_ds,
            DateTime v_dt开始日期, DateTime v_dt结束日期,
            string v_str选择部门, string v_str选择劳保物资, string v_str登录名,
            ref string v_str输出标题)
        {
            // The output is cleared first, so the caller's ref variable holds an empty string if
            // the procedure call throws before the title is read.
            v_str输出标题 = string.Empty;
            DbParameters dbps = new DbParameters();
            // Dates are bound as DATETIME parameters here, unlike the detail query, which embeds
            // them as text.
            DbParameter pc开始日期 = new DbParameter("@开始日期", "DATETIME", 10, ParameterDirection.Input, v_dt开始日期);
            DbParameter pc结束日期 = new DbParameter("@结束日期", "DATETIME", 10, ParameterDirection.Input, v_dt结束日期);
            // Department and material selections are each sent as a single VARCHAR string declared
            // at 8000 characters.
            DbParameter pc选择部门 = new DbParameter("@选择部门", "VARCHAR", 8000, ParameterDirection.Input, v_str选择部门);
            DbParameter pc选择劳保物资 = new DbParameter("@选择劳保物资", "VARCHAR", 8000, ParameterDirection.Input, v_str选择劳保物资);
            DbParameter pc登录名 = new DbParameter("@登录名", "VARCHAR", 50, ParameterDirection.Input, v_str登录名);
            // The output parameter is also declared at 8000 characters, which bounds the title the
            // procedure can hand back; its initial value is the empty string set above.
            DbParameter pc输出标题 = new DbParameter("@输出标题", "VARCHAR", 8000, ParameterDirection.Output, v_str输出标题);
            dbps.Add(pc开始日期);
            dbps.Add(pc结束日期);
            dbps.Add(pc选择部门);
            dbps.Add(pc选择劳保物资);
            dbps.Add(pc登录名);
            dbps.Add(pc输出标题);

            // The result table is named 综合查询; its columns come from the procedure, so no schema is
            // defined here.
            this.DataBase.FillDataSetBySQLProcedure(v_ds, "dbo.sp_LBB劳保物资消耗综合查询", dbps, "综合查询");

            //出参
            v_str输出标题 = pc输出标题.Value.ToString();
        }
        /// <summary>
        /// 查看明细
        /// </summary>
        /// <param name="v_ds"></param>
        /// <param name="v_dt开始日期"></param>
        /// <param name="v_dt结束日期"></param>
        /// <param name="v_str部门编码"></param>
        /// <param name="v_str材料编码"></param>
        public void fn查看明细(DataSet v_ds, DateTime v_dt开始日期, DateTime v_dt结束日期, string v_str部门编码, string v_str材料编码)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // Keeps only rows whose 数据来源 is '劳保刷卡' and whose 料单状态 is '4', with the department
            // matched exactly and the material code compared against 费用编码.
            v_sbSql.Append(@"SELECT    [ID]
                                      ,[单据ID]
                                      ,[申请日期]
                                      ,[单据编号]
                                      ,[部门编码]
                                      ,[工程编码]
                                      ,[仓库编码]
                                      ,[对方部门]
                                      ,[对方仓库]
                                      ,[费用编码]
                                      ,[费用名称]
                                      ,[规格]
                                      ,[厂家]
                                      ,[单位]
                                      ,[计划数量]
                                      ,[审批数量]
                                      ,[实际数量]
                                      ,[计划单价]
                                      ,[实际单价]
                                      ,[计划金额]
                                      ,[实际金额]
                                      ,[级别]
                                      ,[录入人]
                                      ,[录入时间]
                                      ,[申请人]
                                      ,[申请时间]
                                      ,[审核人]
                                      ,[审核时间]
                                      ,[打印]
                                      ,[确认人]
                                      ,[确认时间]
                                      ,[取消人]
                                      ,[取消时间]
                                      ,[料单状态]
                                      ,[发放日期]
                                      ,[来源]
                                      ,[仓库]
                                      ,[备注]
                                      ,[记帐数量]
                                      ,[记帐单价]
                                      ,[记帐金额]
                                      ,[记帐模式]
                                      ,[记帐时间]
                                      ,[记帐标志]
                                      ,[冲记帐]
                                      ,[费用来源]
                                      ,[配送地点]
                                      ,[原始单据]
                                      ,[是否以旧换新]
                                      ,[换新率]
                                      ,[应回收数量]
                                      ,[实回收数量]
                                      ,[已回收]
                                      ,[回收人]
                                      ,[回收时间]
                                      ,[记帐年]
                                      ,[记帐期]
                                      ,[主管审批角色]
                                      ,[主管审批操作员]
                                      ,[主管已审批]
                                      ,[主管审批时间]
                                      ,[安全投入分类]
                                      ,[原材料编码]
                                      ,[退回人]
                                      ,[退回时间]
                                      ,[计划年]
                                      ,[计划月]
                                      ,[主管审批数量]
                                      ,[主管审批金额]
                                      ,[审批计算机]
                                      ,[大类]
                                      ,[是否已打印领料凭证]
                                      ,[是否外部销售]
                                      ,[刷卡时间]
                                      ,[用途]
                                      ,[职工编码]
                                      ,[数据来源]
                                      ,[是否限量]
                                      ,[已确认发放]
                                  FROM [dbo].[材料单据]
                                  WHERE 数据来源 = '劳保刷卡' 
                                    AND 料单状态 = '4' 
                                    AND 部门编码 = '" + fn转义(v_str部门编码) + @"' 
                                    AND 费用编码 = '" + fn转义(v_str材料编码) + @"' ");
            // DateTimeEx.NullDateTime marks an unset bound, so either end can be left open; the
            // start keeps only its date part, so any time of day on v_dt开始日期 is ignored.
            if (v_dt开始日期 != DateTimeEx.NullDateTime)
            {
                v_sbSql.Append(" AND 发放日期 >= '" + v_dt开始日期.ToString("yyyy-MM-dd") + @"' ");
            }
            if (v_dt结束日期 != DateTimeEx.NullDateTime)
            {
                // Adding a day makes the end date inclusive: an end of 2023-03-31 gives "<
                // 2023-04-01". Dates are embedded as yyyy-MM-dd text.
                v_sbSql.Append(" AND 发放日期 < '" + v_dt结束日期.AddDays(1).ToString("yyyy-MM-dd") + @"' ");
            }
            // Rows come out in issue-date order into the table named 查询明细.
            v_sbSql.Append(" ORDER BY 发放日期 ");

            this.DataBase.FillDataSetBySql(v_ds, "查询明细", v_sbSql.ToString());
        }
    }
}
