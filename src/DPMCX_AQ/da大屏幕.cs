/*
 * Builds T-SQL text for a dashboard over the AQA安全隐患记录 table and its lookup tables, runs it
 * through the inherited DataBase helper, and returns a DataRow, a DataSet or a value read from
 * config. Small readers cover the month-end period, the page-switch interval and whether records
 * may be voided. The summary and detail methods call the voiding reader to decide whether to add a
 * not-voided filter. Caller-supplied condition fragments are appended as text after a fixed WHERE
 * clause, so each fragment must begin with AND or another connective. The department penalty
 * summaries key departments by 支出部门, and the department reward summaries key them by 收入部门.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Pub;

using Pub.DataAccess;

namespace DorleNix.DataAccess.BELNEREN.DPMCX_AQ
{
    //AQ大屏幕专用查询

    public class da大屏幕 : daBase
    {
        /// <summary>
        /// 查询月结期间
        /// </summary>
        /// <returns></returns>
        public DataRow fn查询月结期间()
        {
            try
            {
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                
                // 值 is split as text: the first four characters become 年 and the last two become
                // 月, so a stored value of "202403" gives 年=2024 and 月=3.
                sbSQL.Append("select cast(left(值,4) as int) as 年,cast(right(值,2) as int)  as 月 from 系统参数  WITH(NOLOCK)  WHERE 名称='市场化月结月份'");

                // WITH(NOLOCK) lets the read go ahead without waiting on locks, so it can see
                // values from uncommitted writes.
                DataSet oDs = this.DataBase.GetDataSetBySql(sbSQL.ToString(), "参数");

                // If no 系统参数 row is named 市场化月结月份, Rows[0] throws IndexOutOfRangeException, and
                // the catch passes it on to the caller.
                return oDs.Tables[0].Rows[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 查询系统参数值
        /// </summary>
        /// <returns></returns>
        public int fn页面切换时间()
        {
            try
            {                
                System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
                sbSQL.Append("select 参数值 from config  WITH(NOLOCK)  WHERE 参数='DPM大屏幕页面切换间隔时间'");
                // The stored interval is multiplied by 1000, so a 参数值 of 15 is returned as 15000.
                return ConvertEx.ToInt32(this.DataBase.GetScalarBySql(sbSQL.ToString()))*1000;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// AQA安全隐患是否允许作废参数控制
        /// </summary>
        /// <returns></returns>
        public bool fnGetAQA安全隐患是否允许作废()
        {
            // There is no ORDER BY, so if several rows share this name, any one of them may be
            // read. ConvertEx.ToBoolean decides how the stored text maps to true or false.
            return ConvertEx.ToBoolean(this.DataBase.GetScalarBySql("select top 1 参数值 from config where 参数='AQA安全隐患是否允许作废'"));
        }

        /// <summary>
        /// 统计AQA安全隐患记录(量化指数、服务费)
        /// </summary>
        /// <returns></returns>
        public DataSet fn统计AQA安全隐患记录(string v_汇总方式, string v_新开单状态名称, string v查询SQL, bool v_是否检查作废控制)
        {
            // The second condition only runs when the caller asks for the check, because &&
            // short-circuits. The not-voided filter is added only when the config flag is also
            // true; otherwise voided records are counted too.
            if (v_是否检查作废控制 && fnGetAQA安全隐患是否允许作废())
            {
                v查询SQL += " AND isnull(_AQAYHJL.是否作废,0)=0 ";
            }
            // A null status name becomes empty. Single quotes are doubled so the name can sit
            // inside the SQL string literal below, for example O'K becomes O''K.
            string v新开单状态名称 = (v_新开单状态名称 ?? "").Replace("'", "''");
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            // top 10 works with the ORDER BY COUNT(1) DESC at the end, so only the ten groups with
            // the most records are returned.
            sbSQL.AppendLine("select top 10");
            string vGroupByString = "";
            string vSelectString = "";
            // v_汇总方式 must match one of the case labels. For any other value both strings stay
            // empty, the select list starts with a comma and GROUP BY has nothing after it, so the
            // statement cannot run.
            switch(v_汇总方式)
            {
                case "状态":
                    // Records whose 审批状态名称 is null are counted under the supplied new-order status
                    // name. The select expression and the GROUP BY expression must be identical
                    // text for SQL Server to accept the query.
                    vSelectString = "isnull(_AQAYHJL.审批状态名称,'" + v新开单状态名称 + "')  as 状态";
                    vGroupByString = "isnull(_AQAYHJL.审批状态名称,'" + v新开单状态名称 + "')";
                    break;
                case "被检部门":
                    // ID and 编码 are grouped together with 名称, so two lookup rows that share a name
                    // still form separate groups. Every grouped column must also appear here in
                    // the select list.
                    vSelectString = "_BJBM.ID,_BJBM.编码,_BJBM.名称  as 被检部门";
                    vGroupByString = "_BJBM.ID,_BJBM.编码,_BJBM.名称";
                    break;
                case "地理位置":
                    vSelectString = "_DLWZ.ID,_DLWZ.编码,_DLWZ.名称  as 地理位置";
                    vGroupByString = "_DLWZ.ID,_DLWZ.编码,_DLWZ.名称";
                    break;
                case "检查类别":
                    vSelectString = "_ZCLB.ID,_ZCLB.编码,_ZCLB.名称  as 检查类别";
                    vGroupByString = "_ZCLB.ID,_ZCLB.编码,_ZCLB.名称";
                    break;
                case "检查小组":
                    vSelectString = "_JCXZ.ID,_JCXZ.编码,_JCXZ.名称  as 检查小组";
                    vGroupByString = "_JCXZ.ID,_JCXZ.编码,_JCXZ.名称";
                    break;
                case "严重级别":
                    vSelectString = "_ZZJB.ID,_ZZJB.编码,_ZZJB.名称  as 严重级别";
                    vGroupByString = "_ZZJB.ID,_ZZJB.编码,_ZZJB.名称";
                    break;
                case "隐患项目":
                    vSelectString = "_YHXM.ID,_YHXM.编码,_YHXM.名称  as 隐患项目";
                    vGroupByString = "_YHXM.ID,_YHXM.编码,_YHXM.名称";
                    break;
                case "隐患描述":
                    // The group key is the free-text description itself, so records merge only
                    // when their text is exactly identical.
                    vSelectString = "_AQAYHJL.隐患详细描述  as 隐患描述";
                    vGroupByString = "_AQAYHJL.隐患详细描述";
                    break;
                case "专业":
                    vSelectString = "_ZY.ID,_ZY.编码,_ZY.名称  as 专业";
                    vGroupByString = "_ZY.ID,_ZY.编码,_ZY.名称";
                    break;
                case "隐患类别":
                    vSelectString = "_YHXMLB.ID,_YHXMLB.编码,_YHXMLB.名称  as 隐患类别";
                    vGroupByString = "_YHXMLB.ID,_YHXMLB.编码,_YHXMLB.名称";
                    break;
            }
            // The chosen select list sits between "top 10" and the aggregate columns, and the
            // aggregate columns start with a comma.
            sbSQL.AppendLine(vSelectString);
            // Every lookup is LEFT JOINed whatever the grouping, so conditions in v查询SQL can refer
            // to any alias. Records with missing references still count and fall under a null
            // group key.
            sbSQL.AppendLine(@"
                    ,sum(_AQAYHJL.量化指数总额) AS 量化指数,sum(_AQAYHJL.服务费总额) AS 服务费 ,COUNT(1) as 条目
                    FROM  dbo.AQA安全隐患记录 _AQAYHJL
                    LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                    LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                    LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                    LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                    LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                    LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                    LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                    LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                    LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                    LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                    LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID

                    WHERE
                     1=1 " + v查询SQL + @"
                    GROUP BY 
                    ");
            // This must be the same list as vSelectString without its aliases, or SQL Server
            // rejects the query.
            sbSQL.AppendLine(vGroupByString);
            sbSQL.AppendLine("ORDER BY COUNT(1) DESC");

            return this.DataBase.GetDataSetBySql(sbSQL.ToString(), "汇总统计");

        }

        /// <summary>
        /// Totals positive personal penalty amounts per employee. Each record's person rows are
        /// joined and limited to the list named AQA被检查人, and employees are grouped under the 部门
        /// matched through 支出部门. The inner joins drop person rows whose code has no 职工 entry and
        /// records whose 支出部门 code has no 部门 entry. 罚款条目 counts person rows, not records.
        /// </summary>
        public DataSet fn查询个人罚款汇总( string v_自定义查询表达式)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();

            sbSQL.AppendLine(@"select bm.部门编码,bm.部门名称,fkry.编码  as 职工编码,fkry.名称 as 职工姓名,fkry.职务级别 as 职务级别,count(1) as 罚款条目,sum(fkry.金额) as  罚款金额 
                        from dbo.AQA安全隐患记录 _AQAYHJL
                        LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                        LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                        LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                        LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                        LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                        LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                        LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                        LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                        LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                        LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                        LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID

                        inner join AQA安全隐患记录_人员 fkry on fkry.父ID=_AQAYHJL.ID
                        inner join 职工 zg on zg.职工编码=fkry.编码
                        inner join 部门 bm on bm.部门编码=_ZCBM.编码
                        where 
                            isnull(fkry.金额,0)>0  
                        AND fkry.列表ID=(select TOP 1 LB.ID FROM PUB列表 LB WHERE LB.列表名称='AQA被检查人')

                        ");
            // v_自定义查询表达式 must not be null, because .Length would throw NullReferenceException. A
            // non-empty fragment follows the fixed amount and list conditions, so it has to begin
            // with AND.
            if (v_自定义查询表达式.Length > 0)
            {
                sbSQL.AppendLine(v_自定义查询表达式);
            }
            // 职务级别 is part of the key, so one employee appears once for each distinct level found
            // in their rows.
            sbSQL.AppendLine("group by bm.部门编码,bm.部门名称,fkry.编码,fkry.名称,fkry.职务级别");

            return this.DataBase.GetDataSetBySql(sbSQL.ToString(), "职工奖罚汇总");
        }

        /// <summary>
        /// Department penalty totals. When v_去除未选职务级别工资 is false, 服务费总额 is summed per 支出部门
        /// department. When it is true, that sum has the positive personal amounts for AQA被检查人
        /// subtracted: a department with 500 in total and 200 in personal amounts returns 300.
        /// </summary>
        public DataSet fn查询部门罚款汇总(string v_自定义查询表达式,bool v_去除未选职务级别工资)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            if (!v_去除未选职务级别工资)
            {
                sbSQL.AppendLine(@"select bm.部门编码,bm.部门名称,count(1) as 罚款条目,sum(_AQAYHJL.服务费总额) as  罚款总额
                        from dbo.AQA安全隐患记录 _AQAYHJL
                        LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                        LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                        LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                        LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                        LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                        LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                        LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                        LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                        LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                        LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                        LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID
                        inner join 部门         bm on bm.部门编码=_ZCBM.编码
                        where 1=1 
                        ");
                // In this branch the fragment is appended once. In the other branch it is repeated
                // in both subqueries, so it should refer only to aliases that exist in both.
                if (v_自定义查询表达式.Length > 0)
                {
                    sbSQL.AppendLine(v_自定义查询表达式);
                }
                sbSQL.AppendLine("group by bm.部门编码,bm.部门名称");
            }
            else
            {
                // The outer LEFT JOIN keeps departments that have no personal amounts, and isnull
                // turns the missing side into 0, so such a department keeps its full total. 罚款条目
                // comes only from the record count in BMJF.
                sbSQL.AppendLine(@"SELECT BMJF.部门编码,BMJF.部门名称,BMJF.罚款条目 ,isnull(BMJF.罚款总额,0)-isnull(KJJF.罚款总额,0) as  罚款总额
                        from 
                        (
                        select bm.部门编码,bm.部门名称,count(1) as 罚款条目,sum(_AQAYHJL.服务费总额) as  罚款总额
                        from dbo.AQA安全隐患记录 _AQAYHJL
                        LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                        LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                        LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                        LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                        LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                        LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                        LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                        LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                        LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                        LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                        LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID
                        inner join 部门 bm on bm.部门编码=_ZCBM.编码

                        where 1=1
                        ");
                if (v_自定义查询表达式.Length > 0)
                {
                    sbSQL.AppendLine(v_自定义查询表达式);
                }
                // Inside KJJF, 部门 is LEFT JOINed. Personal amounts with no matching department are
                // grouped under a null 部门编码, match no BMJF row, and are not subtracted anywhere.
                sbSQL.AppendLine(@"
                        group by bm.部门编码,bm.部门名称
                        )BMJF

                        LEFT JOIN 
                        (
                            select bm.部门编码,bm.部门名称,sum(fkry.金额) as  罚款总额 
                            from dbo.AQA安全隐患记录 _AQAYHJL
                                LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                                LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                                LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                                LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                                LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                                LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                                LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                                LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                                LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                                LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                                LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID
                                inner join AQA安全隐患记录_人员 fkry on fkry.父ID=_AQAYHJL.ID
                                inner join 职工 zg on zg.职工编码=fkry.编码
                                left join 部门 bm on bm.部门编码=_ZCBM.编码


                        where isnull(fkry.金额,0)>0 

                        AND  fkry.列表ID=(select TOP 1 LB.ID FROM PUB列表 LB WHERE LB.列表名称='AQA被检查人')
                        ");
                // The same fragment is applied to the personal-amount subquery, so both sides are
                // filtered alike before they are joined on 部门编码.
                if (v_自定义查询表达式.Length > 0)
                {
                    sbSQL.AppendLine(v_自定义查询表达式);
                }
                sbSQL.AppendLine(@"
                        group by  bm.部门编码,bm.部门名称
                                            ) KJJF ON KJJF.部门编码=BMJF.部门编码
                        ");
            }

            return this.DataBase.GetDataSetBySql(sbSQL.ToString(), "部门奖罚汇总");
        }

        /// <summary>
        /// Totals positive personal reward amounts per employee, using the person list named
        /// AQA检查人. Departments here are matched through 支出部门, the same as in the penalty version.
        /// </summary>
        public DataSet fn查询个人奖励汇总(string v_自定义查询表达式)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();

            sbSQL.AppendLine(@"select bm.部门编码,bm.部门名称,fkry.编码  as 职工编码,fkry.名称 as 职工姓名,fkry.职务级别 as 职务级别,count(1) as 奖励条目,sum(fkry.金额) as  奖励金额 
                    from dbo.AQA安全隐患记录 _AQAYHJL
                    LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                    LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                    LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                    LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                    LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                    LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                    LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                    LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                    LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                    LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                    LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID

                    inner join AQA安全隐患记录_人员 fkry on fkry.父ID=_AQAYHJL.ID
                    inner join 职工 zg on zg.职工编码=fkry.编码
                    inner join 部门 bm on bm.部门编码=_ZCBM.编码
                    where 
                        isnull(fkry.金额,0)>0  
                    AND fkry.列表ID=(select TOP 1 LB.ID FROM PUB列表 LB WHERE LB.列表名称='AQA检查人')

                    ");
            // Same precondition as the penalty version: the argument must not be null, and a
            // non-empty fragment must begin with AND.
            if (v_自定义查询表达式.Length > 0)
            {
                sbSQL.AppendLine(v_自定义查询表达式);
            }
            sbSQL.AppendLine("group by bm.部门编码,bm.部门名称,fkry.编码,fkry.名称,fkry.职务级别");
            // The result table has the same name as the penalty summary, 职工奖罚汇总, so callers tell
            // the two apart by the method they call, not by the table name.
            return this.DataBase.GetDataSetBySql(sbSQL.ToString(), "职工奖罚汇总");
        }

        /// <summary>
        /// Department reward totals, built like fn查询部门罚款汇总 but keyed by 收入部门 and subtracting the
        /// personal amounts listed under AQA检查人. For example, a 收入部门 total of 800 with 300 in
        /// personal rewards returns 500.
        /// </summary>
        public DataSet fn查询部门奖励汇总(string v_自定义查询表达式, bool v_去除未选职务级别工资)
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            if (!v_去除未选职务级别工资)
            {
                sbSQL.AppendLine(@"select bm.部门编码,bm.部门名称,count(1) as 奖励条目,sum(_AQAYHJL.服务费总额) as  奖励总额
                    from dbo.AQA安全隐患记录 _AQAYHJL
                    LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                    LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                    LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                    LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                    LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                    LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                    LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                    LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                    LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                    LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                    LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID
                    inner join 部门         bm on bm.部门编码=_SRBM.编码
                    where 1=1 
                    ");
                // The fragment follows "where 1=1", so it must start with AND; it must not be
                // null.
                if (v_自定义查询表达式.Length > 0)
                {
                    sbSQL.AppendLine(v_自定义查询表达式);
                }
                sbSQL.AppendLine("group by bm.部门编码,bm.部门名称");
            }
            else
            {
                // The LEFT JOIN with isnull means a department with no personal reward rows keeps
                // its whole 服务费总额 sum.
                sbSQL.AppendLine(@"SELECT BMJF.部门编码,BMJF.部门名称,BMJF.奖励条目 ,isnull(BMJF.奖励总额,0)-isnull(KJJF.奖励总额,0) as 奖励总额
                    from 
                    (
                    select bm.部门编码,bm.部门名称,count(1) as 奖励条目,sum(_AQAYHJL.服务费总额) as  奖励总额
                    from dbo.AQA安全隐患记录 _AQAYHJL
                    LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                    LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                    LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                    LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                    LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                    LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                    LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                    LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                    LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                    LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                    LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID
                    inner join 部门 bm on bm.部门编码=_SRBM.编码

                    where 1=1
                    ");
                if (v_自定义查询表达式.Length > 0)
                {
                    sbSQL.AppendLine(v_自定义查询表达式);
                }
                // The KJJF subquery joins 部门 through 收入部门 with a LEFT JOIN. Rows without a
                // department end up under a null code and match nothing in BMJF.
                sbSQL.AppendLine(@"
                    group by bm.部门编码,bm.部门名称
                    )BMJF

                    LEFT JOIN 
                    (
                        select bm.部门编码,bm.部门名称,sum(fkry.金额) as  奖励总额 
                        from dbo.AQA安全隐患记录 _AQAYHJL
                        LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                        LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                        LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                        LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                        LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                        LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                        LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                        LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                        LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                        LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                        LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID

                            inner join AQA安全隐患记录_人员 fkry on fkry.父ID=_AQAYHJL.ID
                            inner join 职工 zg on zg.职工编码=fkry.编码
                            left join 部门 bm on bm.部门编码=_SRBM.编码


                    where isnull(fkry.金额,0)>0 

                    AND  fkry.列表ID=(select TOP 1 LB.ID FROM PUB列表 LB WHERE LB.列表名称='AQA检查人')
                    ");
                // The fragment is repeated here so the subtracted personal amounts are filtered
                // the same way as the department totals.
                if (v_自定义查询表达式.Length > 0)
                {
                    sbSQL.AppendLine(v_自定义查询表达式);
                }
                sbSQL.AppendLine(@"
                        group by  bm.部门编码,bm.部门名称
                        ) KJJF ON KJJF.部门编码=BMJF.部门编码
                    ");
            }
            

            return this.DataBase.GetDataSetBySql(sbSQL.ToString(), "部门奖罚汇总");
        }

        /// <summary>
        /// 查询职务级别列表
        /// </summary>
        /// <returns></returns>
        public DataSet fn查询职务级别列表()
        {
            // Disabled entries are left out; a null 禁用 counts as enabled. Rows come back in 序号
            // order.
            return this.DataBase.GetDataSetBySql("select * from 系统口径 where 口径类别='职务级别' and isnull(禁用,0)=0  order by 序号", "职务级别列表");
        }

        /// <summary>
        /// 查询AQA安全隐患记录
        /// </summary>
        /// <param name="v_是否查询自定义条件"></param>
        /// <param name="v_自定义条件"></param>
        /// <param name="v_查询类别"></param>
        /// <param name="v_是否控制部门权限"></param>
        /// <param name="v_登录名"></param>
        /// <param name="v_是否检查作废控制"></param>
        /// <returns></returns>
        public DataSet fn查询AQA安全隐患记录_明细(bool v_是否查询自定义条件, string v_自定义条件, string v_查询类别, bool v_是否控制部门权限, string v_登录名, bool v_是否检查作废控制)
        {
            // Builds one detail query: every record column plus the display names from the
            // lookups, an optional department-permission join, an optional overdue filter, the
            // caller's fragment and an optional not-voided filter, sorted with the newest ID
            // first.
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            DataSet dsResult = new DataSet();
            try
            {

                
                sbSQL.Append(@"
				              SELECT 
                    _AQAYHJL.*

                    ,_ZCLB.名称 as 检查类别名称
                    ,_BJBM.名称 as 被检部门名称
                    ,_YHXM.名称 as 隐患项目名称
                    ,_DLWZ.名称 as 地理位置名称
                    ,_ZY.名称   as 专业名称
                    ,_ZZJB.名称 as 严重级别名称
                    ,_SRBM.名称 as 收入部门名称
                    ,_ZCBM.名称 as 支出部门名称
                    ,_LRR.用户姓名 as 录入人名称
                    ,_YHXMLB.名称 as 隐患类别名称
                    ,_JCXZ.名称  as 检查小组名称
                    FROM AQA安全隐患记录   _AQAYHJL
                    LEFT JOIN AQA公共口径  _ZCLB ON _ZCLB.ID=_AQAYHJL.检查类别
                    LEFT JOIN AQA公共口径  _BJBM ON _BJBM.ID=_AQAYHJL.被检部门
                    LEFT JOIN AQA隐患项目  _YHXM ON _YHXM.ID=_AQAYHJL.隐患项目
                    LEFT JOIN AQA公共口径  _DLWZ ON _DLWZ.ID=_AQAYHJL.地理位置
                    LEFT JOIN AQA公共口径  _ZY   ON _ZY.ID=_AQAYHJL.专业
                    LEFT JOIN AQA公共口径  _ZZJB ON _ZZJB.ID=_AQAYHJL.严重级别
                    LEFT JOIN AQA公共口径  _SRBM ON _SRBM.ID=_AQAYHJL.收入部门
                    LEFT JOIN AQA公共口径  _ZCBM ON _ZCBM.ID=_AQAYHJL.支出部门
                    LEFT JOIN AQA公共口径  _JCXZ ON _JCXZ.ID=_AQAYHJL.检查小组
                    LEFT JOIN Users        _LRR  ON _LRR.登录名=_AQAYHJL.录入人
                    LEFT JOIN AQA公共口径  _YHXMLB ON _AQAYHJL.隐患类别=_YHXMLB.ID
				    ");
                // The inner join keeps only records whose 被检部门 code is assigned to the given user
                // in 用户部门. A user with no assignments gets an empty result. A null login name
                // becomes empty, and its quotes are doubled before it is placed in the literal.
                if (v_是否控制部门权限)
                {
                    sbSQL.AppendLine(" INNER JOIN 用户部门  _YHBM ON _YHBM.部门编码=_BJBM.编码 AND _YHBM.用户编码='" + (v_登录名 ?? "").Replace("'", "''") + "'");
                }
                sbSQL.Append(" WHERE 1=1 ");
                // Any value other than the two cases adds no status filter. getdate() is the
                // database server's clock. Rows whose 限改时间 or 复查时间 is null compare as unknown and
                // are left out.
                switch (v_查询类别)
                {
                    case "超期未整改":
                        sbSQL.Append(" AND _AQAYHJL.是否需要整改=1  AND ISNULL(_AQAYHJL.是否已整改,0)=0 AND getdate() >_AQAYHJL.限改时间 ");
                        break;
                    case "超期未复查":
                        // "Overdue for review" means rectification is both required and already
                        // done, and the review time has passed.
                        sbSQL.Append(" AND _AQAYHJL.是否需要整改=1  AND ISNULL(_AQAYHJL.是否已整改,0)=1 AND getdate() >_AQAYHJL.复查时间 ");
                        break;
                }

                // The fragment is appended after the category filter. It must start with AND, and
                // it is ignored when the flag is false even if it is non-empty.
                if (v_是否查询自定义条件)
                {
                    sbSQL.Append(v_自定义条件);
                }
                // Same rule as in the summary method: the not-voided filter is added only when the
                // caller asks for it and the config flag is true.
                if (v_是否检查作废控制 && fnGetAQA安全隐患是否允许作废())
                {
                    sbSQL.Append(" AND isnull(_AQAYHJL.是否作废,0)=0 ");
                }
                sbSQL.Append(@" ORDER BY _AQAYHJL.ID DESC");


                // The rows land in the table named AQA安全隐患记录 inside the new DataSet, and that
                // DataSet is returned.
                this.DataBase.FillDataSetBySql(dsResult, "AQA安全隐患记录", sbSQL.ToString());

            
                return dsResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
