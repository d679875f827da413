/*
 * Builds SQL for protective-equipment money top-up status: each employee's top-up cycle, that
 * cycle's amount, start-of-use date and disabled flag, and the employee's latest top-up date. Each
 * method assembles one SELECT, doubles single quotes in caller strings via fnSql转义, and fills a
 * typed DataSet through FillDataSetBySql. Status rows join the cycle table on both the cycle and
 * the employee's job type, so a status row appears only when its cycle is defined for that
 * employee's job type. The filtered search adds optional AND clauses and widens date bounds to
 * whole months. Unlike the other filters, the disabled filter is always appended.
 */
using System;
using System.Text;
using Pub;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// 劳保金额充值状态
    /// </summary>
    public class da劳保金额充值状态 : daBase
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string fnSql转义(string v_str)
        {
            // Single quotes are doubled so that a value such as O'Neil stays one SQL literal. Null
            // is returned as null.
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        #region 查询劳保金额充值状态

        /// <summary>
        /// 查询劳保金额充值状态（按部门查询）
        /// </summary>
        public void fn根据部门查询(Data劳保金额充值状态 v_ds, string v_str部门编码)
        {
            StringBuilder v_sb = new StringBuilder();
            // The JEZQ join needs the cycle and the job-type code to match at the same time, so a
            // shared cycle value does not attach another job type's amount. The department filter
            // is a prefix LIKE.
            v_sb.Append(
                         @"SELECT JEZQ.开始使用日期 AS 开始使用日期,
                                    BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工姓名,
                                    JEZT.充值周期 AS 充值周期,
                                    JEZQ.充值金额 AS 充值金额,
                                    JEZT.最新充值日期 AS 最新充值日期,
                                    JEZQ.禁用 AS 禁用,
                                    JEZQ.备注 AS 备注
                             FROM dbo.LBB劳保金额充值状态 AS JEZT
                             INNER JOIN dbo.职工 AS ZG ON JEZT.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             INNER JOIN dbo.LBB劳保工种金额充值周期 AS JEZQ ON JEZT.充值周期 = JEZQ.充值周期 AND ZG.劳保工种 = JEZQ.劳保工种编码
                             WHERE BM.部门编码 LIKE '" + fnSql转义(v_str部门编码) + @"%' 
                             ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");
            // The rows fill the table named by v_ds.LBB劳保金额充值状态, with column names set by the AS
            // aliases.
            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保金额充值状态.TableName, v_sb.ToString());
        }

        /// <summary>
        /// 查询劳保金额充值状态（按劳保工种查询）
        /// </summary>
        public void fn根据劳保工种查询(Data劳保金额充值状态 v_ds, string v_str劳保工种编码)
        {
            StringBuilder v_sb = new StringBuilder();
            // This is the same query as the department lookup, except that the prefix match is on
            // the job-type code.
            v_sb.Append(
                   @"SELECT JEZQ.开始使用日期 AS 开始使用日期,
                                    BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工姓名,
                                    JEZT.充值周期 AS 充值周期,
                                    JEZQ.充值金额 AS 充值金额,
                                    JEZT.最新充值日期 AS 最新充值日期,
                                    JEZQ.禁用 AS 禁用,
                                    JEZQ.备注 AS 备注
                             FROM dbo.LBB劳保金额充值状态 AS JEZT
                             INNER JOIN dbo.职工 AS ZG ON JEZT.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             INNER JOIN dbo.LBB劳保工种金额充值周期 AS JEZQ ON JEZT.充值周期 = JEZQ.充值周期 AND ZG.劳保工种 = JEZQ.劳保工种编码
                             WHERE LBGZ.劳保工种编码 LIKE '" + fnSql转义(v_str劳保工种编码) + @"%' 
                             ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");

            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保金额充值状态.TableName, v_sb.ToString());
        }

        #endregion

        #region 查询部门
        /// <summary>
        /// 查询部门
        /// </summary>
        public void fn查询部门(Data部门 v_ds)
        {

            StringBuilder v_sb = new StringBuilder();

            // Without a filter, the whole department table is loaded with every listed column.
            v_sb.Append(@"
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

            this.DataBase.FillDataSetBySql(v_ds, v_ds.部门.TableName, v_sb.ToString());

        }
        #endregion

        #region 查询劳保工种
        /// <summary>
        /// 查询劳保工种
        /// </summary>
        public void fn查询劳保工种(Data劳保工种 v_ds)
        {

            StringBuilder v_sb = new StringBuilder();

            // All job types are loaded, including disabled ones, because 禁用 is selected but not
            // filtered.
            v_sb.Append(@"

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

            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, v_sb.ToString());

        }
        #endregion

        #region 高级查询职工

        /// <summary>
        /// 职工数据源
        /// </summary>
        /// <returns></returns>
        public string fn职工数据源()
        {
            StringBuilder v_sb = new StringBuilder();

            // The balance table is left-joined, so employees without a balance row still appear,
            // with 余额 0. The WHERE holds the literal token @1 inside a LIKE pattern. The text is
            // returned without being executed, so this method does not bind that token.
            v_sb.Append(@" 
                    SELECT 
	                     ZG.在册部门 AS 部门编码
	                    ,BM.部门名称 AS 部门名称
	                    ,ZG.职工编码
	                    ,ZG.职工姓名
	                    ,LBBGZ.劳保工种编码
	                    ,LBBGZ.劳保工种名称
	                    ,ISNULL(LBBJE.结存金额, 0) AS 余额
	                    ,ZG.拼音
                    FROM DBO.职工 AS ZG
	                    INNER JOIN 部门 AS BM ON BM.部门编码 = ZG.在册部门
	                    INNER JOIN LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
	                    LEFT JOIN LBB劳保金额结存 AS LBBJE ON LBBJE.职工编码 = ZG.职工编码
                    WHERE ZG.拼音 LIKE '%@1%'
            ");
            return v_sb.ToString();
        }

        /// <summary>
        /// 高级查询职工
        /// </summary>
        public void fn高级查询职工(Data劳保金额充值状态 v_ds,
            bool v_bol职工部门, string v_str职工部门,
            bool v_bol劳保工种, string v_str劳保工种,
            bool v_bol职工编号, string v_str职工编号,
            bool v_bol职工姓名, string v_str职工姓名,
            bool v_bol姓名拼音, string v_str姓名拼音,
            bool v_bol职工, string v_str职工,
            bool v_bol性别, string v_str性别,
            bool v_bol出生日期, DateTime v_Date出生日期,
            bool v_bol毕业学校, string v_str毕业学校,
            bool v_bol所属市县, string v_str所属市县,
            bool v_bol文化程度, string v_str文化程度,
            bool v_bol身份证号, string v_str身份证号,
            bool v_bol职务岗位, string v_str职务岗位,

            bool v_bol充值周期, string v_str充值周期,
            bool v_bol充值金额, string v_str充值金额,

            bool v_bol开始使用日期, DateTime v_dt开始使用日期,
            bool v_bol结束使用日期, DateTime v_dt结束使用日期,
            bool v_bol开始充值日期, DateTime v_dt开始充值日期,
            bool v_bol结束充值日期, DateTime v_dt结束充值日期,
            bool v_bol禁用
            )
        {


            StringBuilder v_sb = new StringBuilder();

            // The base query matches the simple status lookups. Filters are added after it,
            // starting from WHERE 1 = 1, so with no flags set only the disabled filter applies.
            v_sb.Append(@"SELECT   JEZQ.开始使用日期 AS 开始使用日期,
                                    BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工姓名,
                                    JEZT.充值周期 AS 充值周期,
                                    JEZQ.充值金额 AS 充值金额,
                                    JEZT.最新充值日期 AS 最新充值日期,
                                    JEZQ.禁用 AS 禁用,
                                    JEZQ.备注 AS 备注
                             FROM dbo.LBB劳保金额充值状态 AS JEZT
                             INNER JOIN dbo.职工 AS ZG ON JEZT.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             INNER JOIN dbo.LBB劳保工种金额充值周期 AS JEZQ ON JEZT.充值周期 = JEZQ.充值周期 AND ZG.劳保工种 = JEZQ.劳保工种编码 ");

            v_sb.Append(" WHERE 1 = 1 ");

            if (v_bol职工部门)
            {
                // This is a contains match on the department's pinyin, not on its code.
                v_sb.Append(" AND BM.拼音 LIKE '%" + fnSql转义(v_str职工部门) + "%'");
            }

            if (v_bol劳保工种)
            {
                // The job-type text is matched anywhere within the 查询码 column.
                v_sb.Append(" AND LBGZ.查询码 LIKE '%" + fnSql转义(v_str劳保工种) + "%'");
            }

            if (v_bol职工编号)
            {
                v_sb.Append(" AND ZG.职工编码 = '" + fnSql转义(v_str职工编号) + "'");
            }

            if (v_bol职工姓名)
            {
                v_sb.Append(" AND ZG.职工姓名 = '" + fnSql转义(v_str职工姓名) + "'");
            }

            if (v_bol姓名拼音)
            {
                // Here the name pinyin must match exactly, not by prefix.
                v_sb.Append(" AND ZG.拼音 = '" + fnSql转义(v_str姓名拼音) + "'");
            }

            if (v_bol职工)
            {
                // This repeats an exact employee-code condition. If it is set together with
                // v_bol职工编号, the two codes must be the same for any row to match.
                v_sb.Append(" AND ZG.职工编码 = '" + fnSql转义(v_str职工) + "'");
            }

            if (v_bol性别)
            {
                v_sb.Append(" AND ZG.性别 = '" + fnSql转义(v_str性别) + "'");
            }

            if (v_bol出生日期)
            {
                v_sb.Append(" AND ZG.出生日期 = '" + v_Date出生日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_bol毕业学校)
            {
                v_sb.Append(" AND ZG.毕业学校 = '" + fnSql转义(v_str毕业学校) + "'");
            }


            if (v_bol所属市县)
            {
                v_sb.Append(" AND ZG.所属市县 = '" + fnSql转义(v_str所属市县) + "'");
            }

            if (v_bol文化程度)
            {
                v_sb.Append(" AND ZG.文化程度 = '" + fnSql转义(v_str文化程度) + "'");
            }

            if (v_bol身份证号)
            {
                v_sb.Append(" AND ZG.身份证号 = '" + fnSql转义(v_str身份证号) + "'");
            }


            if (v_bol职务岗位)
            {
                v_sb.Append(" AND ZG.职务岗位 = '" + fnSql转义(v_str职务岗位) + "'");
            }

            if (v_bol充值周期)
            {
                // The cycle is a prefix LIKE, so "1" matches any cycle value starting with 1.
                v_sb.Append(" AND JEZQ.充值周期 LIKE '" + fnSql转义(v_str充值周期) + "%' ");
            }

            if (v_bol充值金额)
            {
                v_sb.Append(" AND JEZQ.充值金额 LIKE '" + fnSql转义(v_str充值金额) + "%' ");
            }

            if (v_bol开始使用日期)
            {
                // The lower bound moves to the first of its month, so any day in March filters
                // with >= the first of March.
                v_sb.Append(" AND JEZQ.开始使用日期 >= '" + new DateTime(v_dt开始使用日期.Year, v_dt开始使用日期.Month, 1).ToString("yyyy-MM-dd") + "' ");
            }

            if (v_bol结束使用日期)
            {
                // The upper bound becomes the last day of the month plus one day, used
                // exclusively. Any day in February gives DaysInMonth 28 or 29, then < the first of
                // March, so the whole end month is included. A December bound rolls into January
                // of the next year.
                v_sb.Append(" AND JEZQ.开始使用日期 < '" + new DateTime(v_dt结束使用日期.Year, v_dt结束使用日期.Month, DateTime.DaysInMonth(v_dt结束使用日期.Year, v_dt结束使用日期.Month)).AddDays(1).ToString("yyyy-MM-dd") + "' ");
            }

            if (v_bol开始充值日期)
            {
                // The latest top-up date gets the same first-of-month lower bound as the
                // start-of-use date.
                v_sb.Append(" AND JEZT.最新充值日期 >= '" + new DateTime(v_dt开始充值日期.Year, v_dt开始充值日期.Month, 1).ToString("yyyy-MM-dd") + "' ");
            }

            if (v_bol结束充值日期)
            {
                // The same month rounding applies to the latest top-up date.
                v_sb.Append(" AND JEZT.最新充值日期 < '" + new DateTime(v_dt结束充值日期.Year, v_dt结束充值日期.Month, DateTime.DaysInMonth(v_dt结束充值日期.Year, v_dt结束充值日期.Month)).AddDays(1).ToString("yyyy-MM-dd") + "' ");
            }

            // This clause is always added, so rows are split by the disabled flag. false keeps
            // cycles whose 禁用 is 0 or null, and true keeps only those with 禁用 1.
            v_sb.Append(" AND ISNULL(JEZQ.禁用, 0) = " + (v_bol禁用 == true ? 1 : 0));
            //按职工编码排序
            v_sb.Append(" ORDER BY ZG.职工编码 ");

            // Results are ordered by employee code only and fill the same status table as the
            // simple lookups.
            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保金额充值状态.TableName, v_sb.ToString());
        }

        #endregion
    }
}
