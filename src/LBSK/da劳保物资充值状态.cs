/*
 * Reads employees' protective-supply recharge status from SQL Server and fills typed DataSets for
 * the calling layer. The three status queries share one select list and the same five inner joins,
 * differ only in their WHERE clause and ordering, and each writes into the LBB劳保物资充值状态 table of
 * the Data劳保物资充值状态 passed in. Every string filter value is spliced into the SQL text after passing
 * through fn转义, while dates are embedded as yyyy-MM-dd text. Other methods load the department and
 * job-type lookup lists, return an employee lookup query as text without running it, and fetch one
 * material's details into a fixed-size array.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Pub;
using Pub.DataAccess;
using Pub.DataAccessBase;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    ///  劳保物资充值状态 - 数据访问层
    /// </summary>
    public class da劳保物资充值状态 : daBase
    {
        /// <summary>
        ///  转义SQL字符串中的单引号
        /// </summary>
        /// <param name="v_str值"></param>
        /// <returns></returns>
        private static string fn转义(string v_str值)
        {
            // Doubling each single quote keeps a value inside its quoted SQL literal: O'Neil
            // becomes O''Neil, which SQL Server reads back as O'Neil. Null is checked first
            // because calling Replace on null would throw.
            return v_str值 == null ? string.Empty : v_str值.Replace("'", "''");
        }

        /// <summary>
        ///  根据部门查询
        /// </summary>
        /// <param name="v_ds"></param>
        /// <param name="v_str部门编码"></param>
        public void fn根据部门查询(Data劳保物资充值状态 v_ds, string v_str部门编码)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // Each inner join drops a status row that lacks a matching employee, department,
            // material or job type, or a recharge-cycle row for the pair of the employee's current
            // job type and the row's material. The department filter is a prefix match, so code 01
            // also returns rows for 0101 and 0102.
            v_sbSql.Append(
                    @"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工姓名,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    WZZT.材料编码 AS 材料编码,
                                    WL.材料名称 AS 材料名称,
                                    WL.拼音 AS 拼音码,
                                    WL.规格 AS 规格,
                                    WL.库存单位 AS 单位,
                                    WZZT.最新充值日期 AS 最新充值日期,
                                    WZZQ.开始使用日期 AS 开始使用日期,
                                    WZZQ.充值周期 AS 充值周期,
                                    WZZQ.充值数量 AS 充值数量,
                                    WZZQ.是否限量 AS 是否限量,
                                    WZZQ.禁用 AS 禁用,
                                    WZZQ.备注 AS 备注
                             FROM dbo.LBB劳保物资充值状态 AS WZZT
                             INNER JOIN dbo.职工 AS ZG ON WZZT.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.物料 AS WL ON WZZT.材料编码 = WL.材料编码
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             INNER JOIN dbo.LBB劳保工种物资充值周期 AS WZZQ ON ZG.劳保工种 = WZZQ.劳保工种编码 AND WZZT.材料编码 = WZZQ.材料编码
                             WHERE BM.部门编码 LIKE '" + fn转义(v_str部门编码) + @"%' "
                             + @"ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");

            // Results go into the table named by v_ds.LBB劳保物资充值状态, with rows sorted by department,
            // employee and job-type codes.
            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保物资充值状态.TableName, v_sbSql.ToString());
        }

        /// <summary>
        ///  根据劳保工种查询
        /// </summary>
        /// <param name="v_ds"></param>
        /// <param name="v_str劳保工种编码"></param>
        public void fn根据劳保工种查询(Data劳保物资充值状态 v_ds, string v_str劳保工种编码)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // Same joins and columns as fn根据部门查询; only the WHERE clause changes, keeping job-type
            // codes that start with the given value. A change to the select list belongs in all
            // three status queries, since they fill the same table.
            v_sbSql.Append(
                    @"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工姓名,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    WZZT.材料编码 AS 材料编码,
                                    WL.材料名称 AS 材料名称,
                                    WL.拼音 AS 拼音码,
                                    WL.规格 AS 规格,
                                    WL.库存单位 AS 单位,
                                    WZZT.最新充值日期 AS 最新充值日期,
                                    WZZQ.开始使用日期 AS 开始使用日期,
                                    WZZQ.充值周期 AS 充值周期,
                                    WZZQ.充值数量 AS 充值数量,
                                    WZZQ.是否限量 AS 是否限量,
                                    WZZQ.禁用 AS 禁用,
                                    WZZQ.备注 AS 备注
                             FROM dbo.LBB劳保物资充值状态 AS WZZT
                             INNER JOIN dbo.职工 AS ZG ON WZZT.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.物料 AS WL ON WZZT.材料编码 = WL.材料编码
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             INNER JOIN dbo.LBB劳保工种物资充值周期 AS WZZQ ON ZG.劳保工种 = WZZQ.劳保工种编码 AND WZZT.材料编码 = WZZQ.材料编码
                             WHERE LBGZ.劳保工种编码 LIKE '" + fn转义(v_str劳保工种编码) + @"%' "
                             + @"ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");

            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保物资充值状态.TableName, v_sbSql.ToString());
        }

        /// <summary>
        ///  查询部门
        /// </summary>
        /// <param name="v_ds"></param>
        public void fn查询部门(Data部门 v_ds)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // Loads the whole 部门 table with no WHERE clause, so disabled departments are included,
            // into the typed 部门 table of v_ds.
            v_sbSql.Append(@"
                    SELECT 
	                      部门编码
	                    , 部门名称
	                    , 拼音
	                    , 级别
	                    , 上级
	                    , 末级
	                    , 部门类别
	                    , 备注
	                    , 工资性质
	                    , 主量科目
	                    , 当前工程
	                    , 核定工资
	                    , 利润指标
	                    , 工资限额
	                    , 在册人数
	                    , 承包人数
	                    , 上交比率
	                    , 储备比率
	                    , 固定补贴
	                    , 禁用
	                    , 日结日期
	                    , 接口编码
	                    , 是否核算
	                    , 添加时间
	                    , 生成凭证类别
	                    , 节加固定
	                    , 分配单位
	                    , 计件形式
	                    , 新部门编码
	                    , 是否库房
	                    , 记资产租赁费
	                    , 简称
	                    , 矿厂
	                    , 专业
	                    , 工区
	                    , 队
	                    , 班
	                    , 是否厂矿
	                    , 是否机关
	                    , 是否专业子公司
	                    , 是否验证资金
	                    , 是否有供应站
	                    , 部门性质
	                    , 税务号
                     FROM dbo.部门
                ");

            this.DataBase.FillDataSetBySql(v_ds, v_ds.部门.TableName, v_sbSql.ToString());
        }
        /// <summary>
        ///  查询劳保工种
        /// </summary>
        /// <param name="v_ds"></param>
        public void fn查询劳保工种(Data劳保工种 v_ds)
        {
            StringBuilder v_sbSql = new StringBuilder();
            // Reads every job-type row, disabled ones included, in whatever order the server
            // returns since no ORDER BY is given.
            v_sbSql.Append(@"
                        SELECT 
	                          序号
	                        , 劳保工种编码
	                        , 劳保工种名称
	                        , 输入码
	                        , 查询码
	                        , 录入人
	                        , 录入时间
	                        , 计算机
	                        , 禁用
	                        , 备注 
                        FROM dbo.LBB劳保工种
            ");

            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, v_sbSql.ToString());
        }
        /// <summary>
        ///  读取职工拼音数据字典
        /// </summary>
        /// <returns></returns>
        public string fn职工数据源()
        {
            StringBuilder v_sbsql = new StringBuilder();

            // The query is only built and returned, never executed here. The @1 marker sits inside
            // the quoted LIKE pattern, so SQL Server would see it as literal characters rather
            // than a bound parameter unless the text is changed before it runs. Inner joins leave
            // out employees whose department or job type has no row.
            v_sbsql.Append(@" 
                    SELECT 
	                     ZG.在册部门 AS 部门编码
	                    ,BM.部门名称 AS 部门名称
	                    ,ZG.职工编码
	                    ,ZG.职工姓名
	                    ,LBBGZ.劳保工种编码
	                    ,LBBGZ.劳保工种名称
	                    ,ZG.拼音
                    FROM DBO.职工 AS ZG
	                    INNER JOIN 部门 AS BM ON BM.部门编码 = ZG.在册部门
	                    INNER JOIN LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
                    WHERE ZG.拼音 LIKE '%@1%' ");

            return v_sbsql.ToString();
        }
        /// <summary>
        /// Each bool flag switches on the filter for the value that follows it; a value whose flag
        /// is false is ignored. The 职工编号 and 职工 flags both compare ZG.职工编码 for equality, so setting
        /// both with different codes returns no rows.
        /// </summary>
        public void fn高级查询职工(
            Data劳保物资充值状态 v_ds,
            bool v_bol职工部门,
            string v_str职工部门,
            bool v_bol劳保工种,
            string v_str劳保工种,
            bool v_bol职工编号,
            string v_str职工编号,
            bool v_bol职工姓名,
            string v_str职工姓名,
            bool v_bol姓名拼音,
            string v_str姓名拼音,
            bool v_bol职工,
            string v_str职工,
            bool v_bol性别,
            string v_str性别,
            bool v_bol出生日期,
            DateTime v_Date出生日期,
            bool v_bol毕业学校,
            string v_str毕业学校,
            bool v_bol所属市县,
            string v_str所属市县,
            bool v_bol文化程度,
            string v_str文化程度,
            bool v_bol身份证号,
            string v_str身份证号,
            bool v_bol职务岗位,
            string v_str职务岗位,
            bool v_bol材料编码,
            string v_str材料编码,
            bool v_bol材料名称,
            string v_str材料名称,
            bool v_bol拼音,
            string v_str拼音,
            bool v_bol规格,
            string v_str规格,
            bool v_bol单位,
            string v_str单位,
            bool v_bol充值周期,
            string v_str充值周期,
            bool v_bol充值数量,
            string v_str充值数量,
            bool v_bol开始使用日期,
            DateTime v_dt开始使用日期,
            bool v_bol结束使用日期,
            DateTime v_dt结束使用日期,
            bool v_bol开始充值日期,
            DateTime v_dt开始充值日期,
            bool v_bol结束充值日期,
            DateTime v_dt结束充值日期,
            bool v_bol备注,
            string v_str备注,
            bool v_bol是否限量,
            bool v_bol禁用
            )
        {
            StringBuilder v_sbsql = new StringBuilder();
            // The select list and joins repeat those of fn根据部门查询, so the optional filters below
            // can only narrow that joined set.
            v_sbsql.Append(@"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工姓名,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    WZZT.材料编码 AS 材料编码,
                                    WL.材料名称 AS 材料名称,
                                    WL.拼音 AS 拼音码,
                                    WL.规格 AS 规格,
                                    WL.库存单位 AS 单位,
                                    WZZT.最新充值日期 AS 最新充值日期,
                                    WZZQ.开始使用日期 AS 开始使用日期,
                                    WZZQ.充值周期 AS 充值周期,
                                    WZZQ.充值数量 AS 充值数量,
                                    WZZQ.是否限量 AS 是否限量,
                                    WZZQ.禁用 AS 禁用,
                                    WZZQ.备注 AS 备注
                             FROM dbo.LBB劳保物资充值状态 AS WZZT
                             INNER JOIN dbo.职工 AS ZG ON WZZT.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.物料 AS WL ON WZZT.材料编码 = WL.材料编码
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             INNER JOIN dbo.LBB劳保工种物资充值周期 AS WZZQ ON ZG.劳保工种 = WZZQ.劳保工种编码 AND WZZT.材料编码 = WZZQ.材料编码");
            // The always-true 1 = 1 lets every optional filter below begin with AND, whatever
            // subset of flags is set.
            v_sbsql.Append(" WHERE 1 = 1 ");
            if (v_bol职工部门)
            {
                // Matches the department's pinyin anywhere in the text, not its code.
                v_sbsql.Append(" AND BM.拼音 LIKE '%" + fn转义(v_str职工部门) + "%'");
            }
            
            if (v_bol劳保工种)
            {
                // The job-type filter matches the job type's lookup code, not the job-type code.
                v_sbsql.Append(" AND LBGZ.查询码 LIKE '%" + fn转义(v_str劳保工种) + "%'");
            }
            
            if (v_bol职工编号)
            {
                // Employee fields are compared with exact equality; the name-pinyin filter is the
                // only prefix match among them.
                v_sbsql.Append(" AND ZG.职工编码 = '" + fn转义(v_str职工编号) + "'");
            }

            if (v_bol职工姓名)
            {
                v_sbsql.Append(" AND ZG.职工姓名 = '" + fn转义(v_str职工姓名) + "'");
            }

            if (v_bol姓名拼音)
            {
                v_sbsql.Append(" AND ZG.拼音 LIKE '" + fn转义(v_str姓名拼音) + "%'");
            }

            if (v_bol职工)
            {
                v_sbsql.Append(" AND ZG.职工编码 = '" + fn转义(v_str职工) + "'");
            }

            if (v_bol性别)
            {
                v_sbsql.Append(" AND ZG.性别 = '" + fn转义(v_str性别) + "'");
            }

            if (v_bol出生日期)
            {
                // Only the date part is compared, as yyyy-MM-dd text.
                v_sbsql.Append(" AND ZG.出生日期 = '" + v_Date出生日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_bol毕业学校)
            {
                v_sbsql.Append(" AND ZG.毕业学校 = '" + fn转义(v_str毕业学校) + "'");
            }

            if (v_bol所属市县)
            {
                v_sbsql.Append(" AND ZG.所属市县 = '" + fn转义(v_str所属市县) + "'");
            }

            if (v_bol文化程度)
            {
                v_sbsql.Append(" AND ZG.文化程度 = '" + fn转义(v_str文化程度) + "'");
            }

            if (v_bol身份证号)
            {
                v_sbsql.Append(" AND ZG.身份证号 = '" + fn转义(v_str身份证号) + "'");
            }

            if (v_bol职务岗位)
            {
                v_sbsql.Append(" AND ZG.职务岗位 = '" + fn转义(v_str职务岗位) + "'");
            }
            
            if (v_bol材料编码)
            {
                // Material code and name are exact matches; pinyin, specification, unit, cycle,
                // quantity and remark below keep values that start with the given text.
                v_sbsql.Append(" AND WL.材料编码 = '" + fn转义(v_str材料编码) + "' ");
            }

            if (v_bol材料名称)
            {
                v_sbsql.Append(" AND WL.材料名称 = '" + fn转义(v_str材料名称) + "' ");
            }

            if (v_bol拼音)
            {
                v_sbsql.Append(" AND WL.拼音 LIKE '" + fn转义(v_str拼音) + "%' ");
            }

            if (v_bol规格)
            {
                v_sbsql.Append(" AND WL.规格 LIKE '" + fn转义(v_str规格) + "%' ");
            }
            if (v_bol单位)
            {
                v_sbsql.Append(" AND WL.库存单位 LIKE '" + fn转义(v_str单位) + "%' ");
            }
            if (v_bol充值周期)
            {
                // Cycle and quantity are compared with LIKE on their text, so a filter of 3 also
                // matches 30 or 31.
                v_sbsql.Append(" AND WZZQ.充值周期 LIKE '" + fn转义(v_str充值周期) + "%' ");
            }
            if (v_bol充值数量)
            {
                v_sbsql.Append(" AND WZZQ.充值数量 LIKE '" + fn转义(v_str充值数量) + "%' ");
            }
            if (v_bol开始使用日期)
            {
                // The start bound is widened to the first day of its month: 2023-02-10 gives >=
                // '2023-02-01'.
                v_sbsql.Append(" AND WZZQ.开始使用日期 >= '" + new DateTime(v_dt开始使用日期.Year, v_dt开始使用日期.Month,1).ToString("yyyy-MM-dd") + "' ");
            }
            if (v_bol结束使用日期)
            {
                // The end bound becomes the first day of the following month, taken as exclusive,
                // so the whole end month is included: 2023-02-10 gives DaysInMonth = 28, then
                // 2023-02-28 plus one day, and < '2023-03-01'.
                v_sbsql.Append(" AND WZZQ.开始使用日期 < '" + new DateTime(v_dt结束使用日期.Year, v_dt结束使用日期.Month, DateTime.DaysInMonth(v_dt结束使用日期.Year, v_dt结束使用日期.Month)).AddDays(1).ToString("yyyy-MM-dd") + "' ");
            }
            if (v_bol开始充值日期)
            {
                // Recharge dates get the same whole-month range as the usage dates above, applied
                // to WZZT.最新充值日期.
                v_sbsql.Append(" AND WZZT.最新充值日期 >= '" + new DateTime(v_dt开始充值日期.Year, v_dt开始充值日期.Month, 1).ToString("yyyy-MM-dd") + "' ");
            }
            if (v_bol结束充值日期)
            {
                v_sbsql.Append(" AND WZZT.最新充值日期 < '" + new DateTime(v_dt结束充值日期.Year, v_dt结束充值日期.Month, DateTime.DaysInMonth(v_dt结束充值日期.Year, v_dt结束充值日期.Month)).AddDays(1).ToString("yyyy-MM-dd") + "' ");
            }
            if (v_bol备注)
            {
                v_sbsql.Append(" AND WZZQ.备注 LIKE '" + fn转义(v_str备注) + "%' ");
            }

            // These two conditions are applied on every call, not switched by a flag: false keeps
            // only rows whose value is 0 or null, true only rows whose value is 1, since ISNULL
            // maps null to 0.
            v_sbsql.Append(" AND ISNULL(WZZQ.是否限量, 0) = " + (v_bol是否限量 ? 1 : 0) +
                            " AND ISNULL(WZZQ.禁用, 0) = " + (v_bol禁用 ? 1 : 0));
            // Sorted by employee code alone, unlike the other two status queries.
            v_sbsql.Append(" ORDER BY ZG.职工编码 ");

            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保物资充值状态.TableName, v_sbsql.ToString());
        }
        /// <summary>
        ///  根据材料编码设置材料信息
        /// </summary>
        /// <param name="v_str材料编码"></param>
        /// <returns></returns>
        public string[] fn根据材料编码设置材料信息(string v_str材料编码)
        {
            // Elements stay null when no material row matches the code.
            string[] v_str材料信息 = new string[5];

            StringBuilder sbsql = new StringBuilder();
            sbsql.Append(@"SELECT   WL.材料编码 AS 材料编码
                                    , WL.材料名称 AS 材料名称
                                    , WL.拼音 AS 拼音码
                                    , WL.规格 AS 规格
                                    , WL.库存单位 AS 库存单位
                             FROM dbo.物料 AS WL
                             WHERE WL.材料编码 = '" + fn转义(v_str材料编码) + "' ");
            DataSet ds = new DataSet();
            // An untyped DataSet is used, so the result table is addressed by the name 材料信息 given
            // here.
            this.DataBase.FillDataSetBySql(ds, "材料信息", sbsql.ToString());
            // Only the first row is read; index 0 echoes the input code, and indexes 1 to 4 hold
            // name, pinyin, specification and stock unit.
            if (ds.Tables["材料信息"].Rows.Count > 0)
            {
                v_str材料信息[0] = v_str材料编码;
                v_str材料信息[1] = ConvertEx.ToString(ds.Tables["材料信息"].Rows[0]["材料名称"]);
                v_str材料信息[2] = ConvertEx.ToString(ds.Tables["材料信息"].Rows[0]["拼音码"]);
                v_str材料信息[3] = ConvertEx.ToString(ds.Tables["材料信息"].Rows[0]["规格"]);
                v_str材料信息[4] = ConvertEx.ToString(ds.Tables["材料信息"].Rows[0]["库存单位"]);
            }
            return v_str材料信息;
        }
    }
}
