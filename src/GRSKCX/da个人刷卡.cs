/*
 * Reads per-employee income data for a card-swipe query screen. fn查询个人台账 builds one SELECT over
 * daily pay records, joined to department, employee, category, attendance, location and that
 * month's coefficient rows. It adds optional department and employee filters and an ordering
 * chosen from those two flags, then fills the caller's DataSet table 个人台帐. fn查询工资项目 fills 工资项目
 * with visible, enabled items, and fn查询部门收入 checks that at most one of income category and
 * allocation category is given before running the monthly income procedure. No state is kept
 * between calls.
 */
using System;
using System.Linq;
using System.Text;
using DorleNix.Common.BELNEREN;
using Pub.DataAccess;
using System.Data;

namespace DorleNix.DataAccess.BELNEREN.GRSKCX
{
    public class da个人刷卡 : daBase
    {
        /// <summary>
        /// Same quote doubling as the other string arguments in this file's SQL get; null stays
        /// null and ends up as the empty literal ''.
        /// </summary>
        private static string fn转义SQL(string v_值)
        {
            return v_值 == null ? null : v_值.Replace("'", "''");
        }

        #region 个人查询台账
        /// <summary>
        /// 个人收入查询台账
        /// </summary>
        /// <param name="v_dsSource"></param>
        /// <param name="v_是否查询部门编码"></param>
        /// <param name="v_部门编码"></param>
        /// <param name="v_是否查询职工编码"></param>
        /// <param name="v_职工编码"></param>
        /// <param name="v_开始日期"></param>
        /// <param name="v_结束日期"></param>
        public void fn查询个人台账(DataSet v_dsSource, bool v_是否查询部门编码, string v_部门编码, bool v_是否查询职工编码, string v_职工编码, DateTime v_开始日期, DateTime v_结束日期)
        {
            try
            {
                // The end date moves one day forward and is compared with <, so every record on
                // the original end day is included whatever its time; with start and end on the
                // same day, that whole day is covered.
                v_结束日期 = v_结束日期.AddDays(1);

                // Year and month come from the start date alone, so when the range spans several
                // months every row is joined to the start month's coefficients.
                int v_年=v_开始日期.Year;
                int v_月=v_开始日期.Month;

                StringBuilder v_strSql = new StringBuilder();
                // For wage categories starting with '0', the coefficient is shown and 实收入 is 收入
                // times the coefficient (1 when none is found) rounded to a whole number, e.g. 103
                // × 1.15 = 118.45 gives 118. A null 收入 stays null, and other categories keep 收入
                // unchanged. The INNER JOINs drop rows whose department or employee is absent from
                // those tables.
                v_strSql.Append(@"SELECT
                                    RZ.日期, 
                                    RZ.出勤, 
                                    CQ.出勤名称, 
                                    RZ.地点, 
                                    DD.地点名称,
		                            CASE 	WHEN RZ.工资类别 LIKE '0%' THEN XS.工资系数 
			                            ELSE NULL END AS 工资系数,
		                            RZ.收入 AS 原收入, 				--原始得分
		                            CASE WHEN RZ.工资类别 LIKE '0%'  THEN
			                            CASE 
					                            WHEN RZ.收入 IS NULL THEN NULL
					                            ELSE ROUND(ISNULL(RZ.收入,0) * ISNULL(XS.工资系数, 1),0) 
				                            END 
			                            ELSE RZ.收入 END AS 实收入,  
		                            RZ.工资类别, 
		                            LB.口径名称 AS 工资类别名称, 
		                            RZ.摘要,   
		                            RZ.当日固定, 
		                            RZ.当日浮动, 
		                            RZ.SC得分, 
		                            RZ.分配系数, 
		                            RZ.班清班结, 
		                            RZ.SC排名, 
		                            RZ.三工情况, 
		                            RZ.备注, 
		                            RZ.自定义项1, 
		                            RZ.自定义项2, 
		                            RZ.自定义项3, 
		                            RZ.个人奖罚,
                                    ZG.职工姓名,
		                            RZ.部门编码,
		                            BM.部门名称, 
		                            RZ.ID,  
		                            RZ.职工编码,
		                            RZ.台账顺序,
		                            RZ.计算机, 
		                            RZ.操作员, 
		                            RZ.时间 

	                            FROM dbo.职工日资 RZ WITH (NOLOCK)
		                            INNER JOIN 部门 BM WITH (NOLOCK) ON RZ.部门编码 = BM.部门编码
                                    INNER JOIN 职工 ZG ON ZG.职工编码=RZ.职工编码 
		                            LEFT JOIN 工资类别 LB WITH (NOLOCK) ON RZ.工资类别 = LB.口径编码
		                            LEFT JOIN 出勤类别 as CQ ON RZ.出勤 = CQ.出勤编码
		                            LEFT JOIN 出勤地点 as DD ON RZ.地点 = DD.地点编码
		                            LEFT JOIN 
				                            (	SELECT * 
					                            FROM 职工系数 
					                            WHERE 年 = '" + v_年 + @"'
						                            AND 月 = '" + v_月 + @"'
				                            ) XS 
			                            ON RZ.部门编码 = XS.部门编码 AND RZ.职工编码 = XS.职工编码
	                            WHERE 1=1 
                            --		AND RZ.收入 IS NOT NULL			--只要有记录，就显示，便于删除不应存在的记录
		                            AND RZ.日期 >= '" + v_开始日期.ToString("yyyy-MM-dd") + @"'
		                            AND RZ.日期 < '" + v_结束日期.ToString("yyyy-MM-dd") + @"'");



                if (v_是否查询部门编码)
                {
                    // Matches every department code that starts with the given text via LIKE
                    // 'code%'; an empty or null code matches all departments.
                    v_strSql.Append(" AND RZ.部门编码 like '" + fn转义SQL(v_部门编码) + "%'");
                }

                if (v_是否查询职工编码)
                {
                    // The employee code must match exactly.
                    v_strSql.Append(" AND RZ.职工编码='" + fn转义SQL(v_职工编码) + "'");
                }

                // With both filters, rows sort by date, department and category. With department
                // only or no filter, they sort by date, department, employee and category. With
                // employee only, they sort by employee first, then date and category.
                if (v_是否查询部门编码)
                {
                    if (v_是否查询职工编码)
                    {
                        v_strSql.Append(" ORDER BY RZ.日期, RZ.部门编码, RZ.工资类别");
                    }
                    else
                    {
                        v_strSql.Append(" ORDER BY RZ.日期, RZ.部门编码,RZ.职工编码, RZ.工资类别");
                    }
                }
                else
                {
                    if (v_是否查询职工编码)
                    {
                        v_strSql.Append(" ORDER BY RZ.职工编码, RZ.日期, RZ.工资类别");
                    }
                    else
                    {
                        v_strSql.Append(" ORDER BY RZ.日期, RZ.部门编码,RZ.职工编码, RZ.工资类别");
                    }
                }
                
                // Results go into the table 个人台帐 of the DataSet the caller passed in.
                DataBase.FillDataSetBySql(v_dsSource, "个人台帐", v_strSql.ToString());
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public void fn查询工资项目(DataSet dsSource)
        {
            StringBuilder v_strSql = new StringBuilder();
            // ISNULL makes a null 是否显示 count as hidden and a null 禁用 count as enabled. Rows with a
            // null or empty 项目名称 are left out, and the rest are ordered by 序号.
            v_strSql.Append(" SELECT * FROM 工资项目 WHERE 1=1 ");
            v_strSql.Append(" AND ISNULL(是否显示,0) = 1 ");
            v_strSql.Append(" AND ISNULL(禁用,0) = 0 ");
            v_strSql.Append(" AND ISNULL(项目名称,'')<>'' ");
            v_strSql.Append(" ORDER BY 序号 ");

            DataBase.FillDataSetBySql(dsSource, "工资项目", v_strSql.ToString());
        }

        #region  从公示后台 查询部门年月的 收入分配方案中的 收收入类别和分配类别，界面调用
        /// <summary>
        /// 从公示后台 查询部门年月的 收入分配方案中的 收收入类别和分配类别，界面调用
        /// </summary>
        /// <param name="部门编码"></param>
        /// <param name="年"></param>
        /// <param name="月"></param>
        /// <param name="内部调动人员"></param>
        /// <param name="v_收入类别"></param>
        /// <param name="v_分配类别"></param>
        /// <param name="v_收入类别组"></param>
        /// <returns></returns>
        public DataSet fn查询部门收入(string 部门编码
            , int 年, int 月
            , bool 内部调动人员, string v_收入类别
            , string v_分配类别, string v_收入类别组)
        {
            StringBuilder v_strSql = new StringBuilder();
            try
            {

                // int.MaxValue marks that neither category was given and is sent as '2147483647';
                // 1 means by income category and 2 by allocation category. Only string.Empty
                // counts as not given, so a null argument is treated as given.
                int v_统计方法 = int.MaxValue;
                if (v_收入类别 != string.Empty)
                {
                    if (v_分配类别 != string.Empty)
                    {
                        // Giving both categories throws here, before any SQL is built.
                        throw new Exception("参数收入类别与分配类别共存！");
                    }
                    else
                    {
                        v_统计方法 = 1;
                    }
                }
                if (v_分配类别 != string.Empty)
                {
                    if (v_收入类别 != string.Empty)
                    {
                        throw new Exception("参数收入类别与分配类别共享！");
                    }
                    else
                    {
                        v_统计方法 = 2;
                    }
                }

                // The two branches differ only in the fourth argument: 1 when 内部调动人员 is true, 0
                // otherwise. Year and month go in unquoted, while the other arguments are quoted
                // strings.
                if (内部调动人员)
                {
                    v_strSql.Append(" exec sp_GRA_CX个人收入月报 '"
                    + fn转义SQL(部门编码) + "',"
                    + 年.ToString () + ","
                    + 月.ToString() + ", 1 ,'"
                    + v_统计方法 + "','"
                    + fn转义SQL(v_收入类别) + "','"
                    + fn转义SQL(v_分配类别) + "','"
                    + fn转义SQL(v_收入类别组) + "'");
                }
                else
                {
                    v_strSql.Append(" exec sp_GRA_CX个人收入月报 '"
                    + fn转义SQL(部门编码) + "',"
                    + 年.ToString() + ","
                    + 月.ToString() + ", 0 ,'"
                    + v_统计方法 + "','"
                    + fn转义SQL(v_收入类别) + "','"
                    + fn转义SQL(v_分配类别) + "','"
                    + fn转义SQL(v_收入类别组) + "'");
                }


                // The result table is named 部门收入; errors from the procedure reach the caller
                // through the rethrow below.
                return DataBase.GetDataSetBySql(v_strSql.ToString(), "部门收入");
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        #endregion

        #endregion
    }
}
