/*
 * Builds T-SQL text for 市场化 card-swipe screens and runs it through the inherited DataBase member:
 * detail and summary queries over 部门明细, queries on YG市场化_结算申请单, calls to two settlement
 * procedures, a 科目-to-department mapping query and a call to dbo.核算级别. Several methods compare a
 * row's level with the department's own 级别 minus one. String arguments pass through fn转义 and are
 * concatenated inside quotes. A year and month become a half-open date range when filtering 部门明细.
 * One config flag is cached in static fields shared by every instance.
 */
using System;
using System.Data;
using System.Text;
using Pub;
using Pub.DataAccess;

namespace DorleNix.DataAccess.BELNEREN.SCHSK
{
    public class da市场化刷卡 : daBase
    {
        /// <summary>
        /// Shared by all instances; once the first read succeeds, the config row is not queried
        /// again.
        /// </summary>
        private static bool _触摸屏市场化刷卡是否打印凭证_Cached;
        private static bool _触摸屏市场化刷卡是否打印凭证_Value;

        private static string fn转义(string v_值)
        {
            return v_值 == null ? null : v_值.Replace("'", "''");
        }

        public bool fn查询参数_触摸屏市场化刷卡是否打印凭证()
        {
            if (_触摸屏市场化刷卡是否打印凭证_Cached)
                return _触摸屏市场化刷卡是否打印凭证_Value;

            var sb = new StringBuilder();
            sb.Append(" select 参数值 from config where 参数='触摸屏市场化刷卡是否打印凭证' ");

            // The cached flag is set only after the read and conversion succeed, so a failed read
            // is retried on the next call.
            _触摸屏市场化刷卡是否打印凭证_Value = ConvertEx.ToBoolean(DataBase.GetScalarBySql(sb.ToString()));
            _触摸屏市场化刷卡是否打印凭证_Cached = true;

            return _触摸屏市场化刷卡是否打印凭证_Value;
        }

        public DataSet fn查询市场化消耗明细(string v_部门编码,
            bool v_是否查询科目编码, string v_科目编码,
            bool v_是否查询年月, int v_年, int v_月,
            bool v_是否查询开始日期, DateTime v_开始日期,
            bool v_是否查询结束日期, DateTime v_结束日期,
            bool v_是否查询单据编号, string v_单据编号)
        {
            v_部门编码 = fn转义(v_部门编码);
            v_科目编码 = fn转义(v_科目编码);
            v_单据编号 = fn转义(v_单据编号);

            var sb = new StringBuilder();
            // The 部门 join on the exact code supplies bm.级别, while 部门明细 rows match by code prefix,
            // so departments whose codes start with v_部门编码 are included; for a department at 级别 3
            // only rows with 级别 <= 2 remain. If the code matches no 部门 row, the inner join returns
            // nothing.
            sb.Append(@"
Select 
    a.日期,
	a.科目编码,
	b.科目名称,
	a.单据编号,
	a.金额,
	a.来源,
	a.摘要
From 部门明细 as a
	Inner join 科目 as b on a.科目编码=b.科目编码
    Inner join 部门 as bm on bm.部门编码='" + v_部门编码 + @"'
Where 
	a.部门编码 like '" + v_部门编码 + @"%'
	And a.级别<=(bm.级别-1)");
            if (v_是否查询科目编码)
                sb.Append("  AND  a.科目编码='" + v_科目编码 + "' ");
            if (v_是否查询年月)
            {
                // new DateTime throws for a month outside 1 to 12; AddMonths rolls the year, so
                // month 12 of year Y gives the range from Y-12-01 up to, but excluding, the first
                // day of year Y+1.
                var v_查询年月 = new DateTime(v_年, v_月, 1);
                var v_查询年月_下月 = v_查询年月.AddMonths(1);

                sb.Append("  AND  a.日期>='" + v_查询年月.ToString("yyyy-MM-dd") + "'  ");
                sb.Append("  AND  a.日期<'" + v_查询年月_下月.ToString("yyyy-MM-dd") + "'  ");
            }
            if (v_是否查询开始日期)
                sb.Append("  AND  a.日期>='" + v_开始日期.ToString("yyyy-MM-dd") + "'  ");
            // Adding a day and comparing with < makes the end date inclusive for any time on that
            // day, e.g. an end on the 15th becomes < the 16th. All enabled filters are ANDed, so a
            // year-month and a date range both apply.
            if (v_是否查询结束日期)
                sb.Append("  AND  a.日期<'" + v_结束日期.AddDays(1).ToString("yyyy-MM-dd") + "'  ");
            // The document number may match anywhere in 单据编号.
            if (v_是否查询单据编号)
                sb.Append("  AND  a.单据编号 like '%" + v_单据编号 + "%'  ");
            sb.Append(" Order by a.日期,a.单据编号 ");
            return DataBase.GetDataSetBySql(sb.ToString(), "");
        }

        public DataSet fn查询市场化刷卡汇总(string v_部门编码, int v_年, int v_月,string v_科目编码)
        {
            v_部门编码 = fn转义(v_部门编码);
            v_科目编码 = fn转义(v_科目编码);

            var v_查询年月 = new DateTime(v_年, v_月, 1);
            var v_查询年月_下月 = v_查询年月.AddMonths(1);

            StringBuilder sb = new StringBuilder();

            // The department's 级别; the query keeps 部门明细 rows whose 级别 is at most this value minus
            // one.
            Int32 v_部门级别 = ConvertEx.ToInt32(DataBase.GetScalarBySql(@"select 级别 from 部门 where 部门编码='" + v_部门编码 + @"'"));

            // The two SQL texts differ only in an extra B.科目编码 filter in both halves of the UNION.
            // A null v_科目编码 stays null after fn转义 and does not equal "", so it takes this branch
            // and filters on an empty code.
            if (v_科目编码 != "")
            {

                // The UNION ALL puts budget rows (summed 计划金额 and 预警比例 from 费用预警 for this year,
                // month and department) beside spent rows (summed 金额 of 部门明细 in the month), each
                // with NULL in the other's columns; the outer GROUP BY merges them per 科目, since
                // SUM ignores NULL. E.g. budget 1000, spent 300 and 预警比例 0.8 give 余额 700 and 预警金额
                // 800. The two NULL decimal columns are placeholders for callers.
                sb.Append(@"
                        SELECT 
                        T.*
                        ,(B.是否直接刷卡)
                        ,(B.是否审批刷卡)
                        FROM 
                        (
                                SELECT 
	                                T.科目编码,
	                                T.科目名称,
	                                SUM(月预算) AS 月预算,
	                                SUM(已报销) AS 已报销,
	                                ISNULL(SUM(月预算),0)-ISNULL(SUM(已报销),0) AS 余额,
	                                SUM(预警比例) AS 预警比例,
	                                ROUND(SUM(月预算) * SUM(预警比例),2) AS 预警金额
	                                ,CONVERT(DECIMAL(18,4),NULL)   AS 本次刷卡金额
	                                ,CONVERT(DECIMAL(18,4),NULL)   AS 刷卡后剩余金额
                                FROM 
	                                (

	                                SELECT 
		                                B.科目编码,
		                                B.科目名称,
		                                SUM(C.计划金额) AS 月预算,
		                                NULL AS 已报销,
		                                C.预警比例
	                                FROM 部门科目 AS A
		                                INNER JOIN 科目 AS B ON A.科目编码= B.科目编码
		                                LEFT JOIN 费用预警 AS C ON 
                                                        B.科目编码=C.科目编码 
                                                    AND A.部门编码=C.部门编码 
                                                    AND C.年=" + v_年 + @" 
                                                    AND C.月=" + v_月 + @" 	
                                                    AND C.部门编码='" + v_部门编码 + @"'

	                                WHERE   1=1
		                                AND B.是否刷卡=1
                                        AND B.科目编码='" + v_科目编码 + @"'
                                        AND A.部门编码='" + v_部门编码 + @"'
	                                GROUP BY B.科目编码, B.科目名称, C.预警比例
                                	
	                                UNION ALL
                                	
	                                SELECT
		                                A.科目编码,
		                                B.科目名称,
		                                NULL AS 月预算,
		                                SUM(A.金额) AS 已报销,
		                                NULL AS 预警比例
	                                FROM 部门明细 AS A
		                                INNER JOIN 科目 AS B ON A.科目编码=B.科目编码
	                                WHERE A.日期>='" + v_查询年月.ToString("yyyy-MM-dd") + @"'
		                                AND A.日期<'" + v_查询年月_下月.ToString("yyyy-MM-dd") + @"'
		                                AND A.部门编码 LIKE '" + v_部门编码 + @"%'
		                                AND A.级别<=" + ConvertEx.ToString(v_部门级别 - 1) + @"
                                        AND B.科目编码='" + v_科目编码 + @"'
                                        AND B.是否刷卡=1
	                                GROUP BY A.科目编码,B.科目名称


	                                ) AS T
                                GROUP BY T.科目编码,T.科目名称
                        ) AS T
                        LEFT JOIN 科目 AS B ON T.科目编码=B.科目编码
                        ORDER BY T.科目编码,T.科目名称
                                ");

            }
            else
            {

                // The same query without a 科目编码 filter, covering every 科目 with 是否刷卡=1.
                sb.Append(@"

                        SELECT 
                        T.*
                        ,(B.是否直接刷卡)
                        ,(B.是否审批刷卡)
                        FROM 
                        (
                                SELECT 
	                                T.科目编码,
	                                T.科目名称,
	                                SUM(月预算) AS 月预算,
	                                SUM(已报销) AS 已报销,
	                                ISNULL(SUM(月预算),0)-ISNULL(SUM(已报销),0) AS 余额,
	                                SUM(预警比例) AS 预警比例,
	                                ROUND(SUM(月预算) * SUM(预警比例),2) AS 预警金额
	                                ,CONVERT(DECIMAL(18,4),NULL)   AS 本次刷卡金额
	                                ,CONVERT(DECIMAL(18,4),NULL)   AS 刷卡后剩余金额
                                FROM 
	                                (

	                                SELECT 
		                                B.科目编码,
		                                B.科目名称,
		                                SUM(C.计划金额) AS 月预算,
		                                NULL AS 已报销,
		                                C.预警比例
	                                FROM 部门科目 AS A
		                                INNER JOIN 科目 AS B ON A.科目编码= B.科目编码
		                                LEFT JOIN 费用预警 AS C ON 
                                                        B.科目编码=C.科目编码
                                                    AND A.部门编码=C.部门编码 
                                                    AND C.年=" + v_年 + @" 
                                                    AND C.月=" + v_月 + @" 
                                                    AND C.部门编码='" + v_部门编码 + @"'
	                                WHERE 
                                            1=1		
		                                AND B.是否刷卡=1
                                        AND A.部门编码='" + v_部门编码 + @"'
	                                GROUP BY B.科目编码, B.科目名称, C.预警比例
                                	
	                                UNION ALL
                                	
	                                SELECT
		                                A.科目编码,
		                                B.科目名称,
		                                NULL AS 月预算,
		                                SUM(A.金额) AS 已报销,
		                                NULL AS 预警比例
	                                FROM 部门明细 AS A
		                                INNER JOIN 科目 AS B ON A.科目编码=B.科目编码
	                                WHERE A.日期>='" + v_查询年月.ToString("yyyy-MM-dd") + @"'
		                                AND A.日期<'" + v_查询年月_下月.ToString("yyyy-MM-dd") + @"'
		                                AND A.部门编码 LIKE '" + v_部门编码 + @"%'
		                                AND A.级别<=" + ConvertEx.ToString(v_部门级别 - 1) + @"
                                        AND B.是否刷卡=1
	                                GROUP BY A.科目编码,B.科目名称


	                                ) AS T
                                GROUP BY T.科目编码,T.科目名称
                        ) AS T
                        LEFT JOIN 科目 AS B ON T.科目编码=B.科目编码
                        ORDER BY T.科目编码,T.科目名称
                                ");
            }
            return DataBase.GetDataSetBySql(sb.ToString(), "");
        }

        public decimal fn查询市场化刷卡审批占用金额(string v_部门编码, int v_年, int v_月, string v_科目编码)
        {
            v_部门编码 = fn转义(v_部门编码);
            v_科目编码 = fn转义(v_科目编码);

            var v_查询年月 = new DateTime(v_年, v_月, 1);
            var v_查询年月_下月 = v_查询年月.AddMonths(1);

            StringBuilder sb = new StringBuilder();
            Int32 v_部门级别 = ConvertEx.ToInt32(DataBase.GetScalarBySql(@"select 级别 from 部门 where 部门编码='" + v_部门编码 + @"'"));

            // Sums 金额 for rows with 是否已刷卡=1 and a 是否已结算 of 0 or NULL. Unlike the 部门明细 queries, 部门
            // is matched exactly rather than by prefix, and year and month are compared with
            // quoted values rather than a date range.
            sb.Append(@" 
	                        SELECT                                
		                        sum(A.金额) as 占用金额		                       
	                        FROM YG市场化_结算申请单 AS A 
		                        INNER JOIN 科目 AS B ON A.科目=B.科目编码 
		                        INNER JOIN 部门 AS C ON A.部门=C.部门编码 
                            WHERE 1=1
                                AND A.年 = '" + v_年 + @"'
		                        AND A.月 = '" + v_月 + @"'
		                        AND A.部门 = '" + v_部门编码 + @"'
		                        AND A.核算级别<=" + ConvertEx.ToString(v_部门级别 - 1) + @"
                                AND A.是否已刷卡=1
                                and isnull(a.是否已结算,0)=0
                            ");

            // The filter is added only for a non-empty code; a null code still gets = '' because
            // null differs from string.Empty.
            if (v_科目编码 != string.Empty)
            {
                sb.Append(" AND B.科目编码 = '" + v_科目编码 + "'");
            }

            // SUM yields NULL when no rows match; the scalar goes through ConvertEx.ToDecimal.
            return ConvertEx.ToDecimal(DataBase.GetScalarBySql(sb.ToString()));
        }

        public DataSet fn查询市场化刷卡明细(string v_部门编码, int v_年, int v_月, string v_科目编码)
        {
            v_部门编码 = fn转义(v_部门编码);
            v_科目编码 = fn转义(v_科目编码);

            var v_查询年月 = new DateTime(v_年, v_月, 1);
            var v_查询年月_下月 = v_查询年月.AddMonths(1);

            StringBuilder sb = new StringBuilder();
            Int32 v_部门级别 = ConvertEx.ToInt32(DataBase.GetScalarBySql(@"select 级别 from 部门 where 部门编码='" + v_部门编码 + @"'"));

            // Lists only rows whose 审批状态名称 is '待刷卡', with the same department, level and 科目 rules
            // as fn查询市场化刷卡审批占用金额; 选择 is a constant false BIT column, and A.ID identifies each row.
            sb.Append(@" 
	                        SELECT
                                CAST(0 AS BIT) AS 选择
                                ,A.ID
		                        ,A.年
		                        ,A.月
		                        ,A.单据日期
		                        ,A.单据编号
		                        ,C.部门编码
		                        ,C.部门名称
		                        ,B.科目编码
		                        ,B.科目名称
		                        ,A.数量 
		                        ,A.单价
		                        ,(A.金额) 
		                        ,A.摘要 
                                ,B.是否直接刷卡
                                ,B.是否审批刷卡
                                ,A.审批状态名称
                                ,A.结算方式
	                        FROM YG市场化_结算申请单 AS A 
		                        INNER JOIN 科目 AS B ON A.科目=B.科目编码 
		                        INNER JOIN 部门 AS C ON A.部门=C.部门编码 
                            WHERE 1=1
                                AND A.年 = '" + v_年 + @"'
		                        AND A.月 = '" + v_月 + @"'
		                        AND A.部门 = '" + v_部门编码 + @"'
		                        AND A.核算级别<=" + ConvertEx.ToString(v_部门级别 - 1) + @"
                                AND A.审批状态名称 = '待刷卡'
                                AND B.是否刷卡=1
            
                            ");

            if (v_科目编码 != string.Empty)
            {
                sb.Append(" AND B.科目编码 = '" + v_科目编码 + "'");
            }

            return DataBase.GetDataSetBySql(sb.ToString(), "");
        }

        public DataSet fn市场化确认结算(int v_年, int v_月, string v_部门编码, string v_科目编码, decimal v_结算金额, int v_int是否链式确认, string v_str对方部门编码, string v_str对方科目编码, string v_str操作员)
        {
            v_部门编码 = fn转义(v_部门编码);
            v_科目编码 = fn转义(v_科目编码);
            v_str对方部门编码 = fn转义(v_str对方部门编码);
            v_str对方科目编码 = fn转义(v_str对方科目编码);
            v_str操作员 = fn转义(v_str操作员);

            StringBuilder sb = new StringBuilder();
            // The values are assigned to typed T-SQL variables, then passed to wl_刷卡_市场化确认结算 in
            // its parameter order. v_int是否链式确认 goes in quoted and is converted to BIT, e.g. 1
            // becomes '1' and then BIT 1. Strings longer than the declared varchar lengths (20 for
            // department codes, 50 for 科目 codes, 100 for the operator) are cut to that length on
            // assignment.
            sb.Append(@" 

                        DECLARE @年 int
                        DECLARE @月 int
                        DECLARE @部门编码 varchar(20)
                        DECLARE @科目编码 varchar(50)
                        DECLARE @结算金额 decimal(19,4)

                        DECLARE @是否链式确认 BIT
                        DECLARE @对方部门 varchar(20)
                        DECLARE @对方科目 varchar(50)
                        DECLARE @操作员 varchar(100)


                        set @年=" + v_年 + @"
                        set @月=" + v_月 + @"
                        set @部门编码='" + v_部门编码 + @"'
                        set @科目编码='" + v_科目编码 + @"'
                        set @结算金额=" + v_结算金额 + @"
                        set @是否链式确认 = '" + v_int是否链式确认 + @"'
                        set @对方部门 = '" + v_str对方部门编码 + @"'
                        set @对方科目 = '" + v_str对方科目编码 + @"'
                        set @操作员 = '" + v_str操作员 + @"'


                        EXEC [wl_刷卡_市场化确认结算] @年, @月, @部门编码, @科目编码, @结算金额, 
                                                        @是否链式确认, @对方部门, @对方科目, @操作员

                        ");

            return DataBase.GetDataSetBySql(sb.ToString(), "市场化刷卡结算");

        }

        public DataSet fn市场化确认单据(string v_str单据ID组, int v_年, int v_月, string v_部门编码, string v_科目编码, string v_str操作员)
        {
            v_str单据ID组 = fn转义(v_str单据ID组);
            v_部门编码 = fn转义(v_部门编码);
            v_科目编码 = fn转义(v_科目编码);
            v_str操作员 = fn转义(v_str操作员);

            StringBuilder sb = new StringBuilder();
            // All six values, year and month included, are passed as quoted strings in one
            // procedure call, with v_str单据ID组 as a single literal.
            sb.Append(@" 
                    
                    exec wl_刷卡_市场化确认结算_审批刷卡 '"
                + v_str单据ID组
                + @"','" + v_年
                + @"','" + v_月
                + @"','" + v_部门编码
                + @"','" + v_科目编码
                + @"','" + v_str操作员
                + @"'
                        ");

            return this.DataBase.GetDataSetBySql(sb.ToString(), "市场化刷卡结算");
        }

        public DataSet fn市场化科目对照部门(string v_str科目编码)
        {
            try
            {
                v_str科目编码 = fn转义(v_str科目编码);

                StringBuilder sb = new StringBuilder();
                DataSet ds = new DataSet();
                // The inner joins drop mapping rows whose 科目 lacks a matching 刷卡对方科目 row or whose
                // 对方部门 is missing from 部门; 选择 is a constant false BIT column.
                sb.Append(@" 
                               
                                SELECT
                                    CAST(0 AS BIT) as 选择 
	                                ,kmbm.* 	
	                                ,km.科目名称 
	                                ,km.刷卡对方科目 as 对方科目
	                                ,dfkm.科目名称 as 对方科目名称
	                                ,bm.部门名称 AS 对方部门名称
                                FROM 科目对方部门 as kmbm 
                                    INNER JOIN 科目 as km on kmbm.科目编码 = km.科目编码
                                    INNER JOIN 科目 as dfkm on km.刷卡对方科目 = dfkm.科目编码
                                    INNER JOIN 部门 as bm on bm.部门编码 = kmbm.对方部门
                                WHERE 1=1

                                ");
                sb.Append(" and kmbm.科目编码 = '" + v_str科目编码 + "'");
                sb.Append(" order by kmbm.对方部门");


                // Fills a table named 对照科目. A table with zero rows still counts, so null is
                // returned only when no table was added; exceptions are rethrown.
                this.DataBase.FillDataSetBySql(ds, "对照科目", sb.ToString());

                if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                {
                    return ds;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int fn验证链式刷卡部门关系(string v_str部门编码, string v_str对方部门编码)
        {
            // -100 is returned when the function yields no row; otherwise the first column of the
            // first row is returned.
            Int32 v_int结果 = -100;      // 返回结果 -100,无关系；

            StringBuilder sb;
            DataSet ds;

            try
            {
                v_str部门编码 = fn转义(v_str部门编码);
                v_str对方部门编码 = fn转义(v_str对方部门编码);

                sb = new StringBuilder();
                // Calls the scalar function dbo.核算级别 with v_str部门编码 first and v_str对方部门编码 second.
                sb.Append(@" SELECT DBO.核算级别('" + v_str部门编码 + @"','" + v_str对方部门编码 + @"')");
                ds = new DataSet();
                DataBase.FillDataSetBySql(ds, "核算级别", sb.ToString());

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    v_int结果 = ConvertEx.ToInt32(ds.Tables[0].Rows[0][0]);
                }

                return v_int结果;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
