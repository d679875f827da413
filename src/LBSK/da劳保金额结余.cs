/*
 * Reads labor-protection balances per employee, plus the lookup lists used to search them. Two
 * simple queries filter by a department-code prefix or a work-type-code prefix, and the advanced
 * search combines optional conditions. All three return the same seven column names into the
 * LBB劳保金额结存 table of Data劳保金额结余, so the table has the same shape whichever one fills it. fn查询部门
 * and fn查询劳保工种 load full unfiltered lists, while fn职工数据源 only returns SQL text for the caller to
 * run. Text values are quote-escaped by fn转义 before being placed in literals.
 */
using DorleNix.Common.BELNEREN.LBSK;
using Pub.DataAccess;
using System;
using System.Linq;
using System.Text;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    public class da劳保金额结余 : daBase
    {
        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public da劳保金额结余()
        {

        }

        #endregion

        #region 查询方法

        /// <summary>
        /// 根据部门查询
        /// </summary>
        public void fn根据部门查询(Data劳保金额结余 v_ds, String v_str部门编码)
        {
            StringBuilder sb = new StringBuilder();
            // Because of the three INNER JOINs, a balance row is returned only if its employee
            // exists, that employee's 在册部门 matches a 部门 row, and the employee's 劳保工种 matches a
            // work type. The code is a prefix match: 01 returns departments 01, 0101 and 0102, and
            // an empty or null code returns every department.
            sb.Append(@"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    JEJC.结存金额 AS 结存金额
                             FROM dbo.LBB劳保金额结存 AS JEJC
                             INNER JOIN dbo.职工 AS ZG ON JEJC.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             WHERE BM.部门编码 LIKE '" + fn转义(v_str部门编码) + @"%' 
                             ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");

            base.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保金额结存.TableName, sb.ToString());
        }

        /// <summary>
        /// 根据劳保工种查询
        /// </summary>
        public void fn根据劳保工种查询(Data劳保金额结余 v_ds, String v_str劳保工种编码)
        {
            StringBuilder sb = new StringBuilder();
            // Same joins and columns as the department query. Only the WHERE differs: a prefix
            // match on the work-type code, so an empty or null code returns all rows.
            sb.Append(@"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    JEJC.结存金额 AS 结存金额
                             FROM dbo.LBB劳保金额结存 AS JEJC
                             INNER JOIN dbo.职工 AS ZG ON JEJC.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             WHERE LBGZ.劳保工种编码 LIKE '" + fn转义(v_str劳保工种编码) + @"%' 
                             ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");

            base.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保金额结存.TableName, sb.ToString());
        }

        /// <summary>
        /// 查询部门
        /// </summary>
        public void fn查询部门(Data部门 v_ds)
        {
            StringBuilder sb = new StringBuilder();
            // Loads every 部门 row, disabled ones included, with no ORDER BY, into the 部门 table of
            // Data部门.
            sb.Append(@"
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

            base.DataBase.FillDataSetBySql(v_ds, v_ds.部门.TableName, sb.ToString());
        }

        /// <summary>
        /// 查询劳保工种
        /// </summary>
        public void fn查询劳保工种(Data劳保工种 v_ds)
        {
            StringBuilder sb = new StringBuilder();
            // Loads every work type, disabled ones included, unsorted, into the LBB劳保工种 table of
            // Data劳保工种.
            sb.Append(@"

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

            base.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, sb.ToString());
        }

        /// <summary>
        /// 职工数据源
        /// </summary>
        public string fn职工数据源()
        {
            StringBuilder sb = new StringBuilder();
            // Only builds and returns the SQL; nothing is executed here. The LEFT JOIN keeps
            // employees who have no balance row and reports their 余额 as 0, but an employee still
            // needs a department and a work type to appear. The text ends without a WHERE or ORDER
            // BY.
            sb.Append(@" 
                    SELECT 
	                     ZG.在册部门 AS 部门编码
	                    ,BM.部门名称 AS 部门名称
	                    ,ZG.职工编码
	                    ,ZG.职工姓名
	                    ,LBBGZ.劳保工种编码
	                    ,LBBGZ.劳保工种名称
	                    ,ISNULL(LBBJE.结存金额,0) AS 余额
	                    ,ZG.拼音
                    FROM DBO.职工 AS ZG
	                    INNER JOIN 部门 AS BM ON BM.部门编码= ZG.在册部门
	                    INNER JOIN LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
	                    LEFT JOIN LBB劳保金额结存 AS LBBJE ON LBBJE.职工编码 = ZG.职工编码
            ");

            return sb.ToString();
        }

        /// <summary>
        /// 职工高级查询
        /// </summary>
        public void fn高级查询职工(Data劳保金额结余 v_ds
                                       , Boolean v_bol职工部门, String v_str职工部门
                                       , Boolean v_bol劳保工种, String v_str劳保工种
                                       , Boolean v_bol职工编号, String v_str职工编号
                                       , Boolean v_bol职工姓名, String v_str职工姓名
                                       , Boolean v_bol姓名拼音, String v_str姓名拼音
                                       , Boolean v_bol职工, String v_str职工
                                       , Boolean v_bol性别, String v_str性别
                                       , Boolean v_bol出生日期, DateTime v_Date出生日期
                                       , Boolean v_bol毕业学校, String v_str毕业学校
                                       , Boolean v_bol所属市县, String v_str所属市县
                                       , Boolean v_bol文化程度, String v_str文化程度
                                       , Boolean v_bol身份证号, String v_str身份证号
                                       , Boolean v_bol职务岗位, String v_str职务岗位
                                    )
        {
            StringBuilder sb = new StringBuilder();
            // Here the balance join is INNER, so employees without a balance row are left out,
            // unlike in fn职工数据源. The balance is rounded to 2 decimals before NULL becomes 0, e.g.
            // 12.346 shows as 12.35.
            sb.Append(@" 
                    SELECT 
	                      ZG.在册部门 AS 部门编码
	                    , BM.部门名称 AS 部门名称
	                    , ZG.职工编码 AS 职工编码
	                    , ZG.职工姓名 AS 职工名称
	                    , ZG.劳保工种 AS 劳保工种编码
	                    , LBBGZ.劳保工种名称 AS 劳保工种名称
	                    , ISNULL(ROUND(LBBJE.结存金额,2),0) AS 结存金额
                    FROM DBO.职工 AS ZG
	                    INNER JOIN 部门 AS BM ON BM.部门编码 = ZG.在册部门
	                    INNER JOIN LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
	                    INNER JOIN LBB劳保金额结存 AS LBBJE ON LBBJE.职工编码 = ZG.职工编码
            ");

            sb.Append(" WHERE 1 = 1 ");

            if (v_bol职工部门)
            {
                // Department and work type are matched anywhere in their pinyin or query code, not
                // by their codes. The remaining conditions are exact equality on the employee row.
                sb.Append(" AND BM.拼音 LIKE '%" + fn转义(v_str职工部门) + "%'");
            }

            if (v_bol劳保工种)
            {
                sb.Append(" AND LBBGZ.查询码 LIKE '%" + fn转义(v_str劳保工种) + "%'");
            }

            if (v_bol职工编号)
            {
                // This condition and the v_bol职工 condition both compare ZG.职工编码, so if both flags
                // are set with different values, no row can match.
                sb.Append(" AND ZG.职工编码 = '" + fn转义(v_str职工编号) + "'");
            }

            if (v_bol职工姓名)
            {
                sb.Append(" AND ZG.职工姓名 = '" + fn转义(v_str职工姓名) + "'");
            }

            if (v_bol姓名拼音)
            {
                sb.Append(" AND ZG.拼音 = '" + fn转义(v_str姓名拼音) + "'");
            }

            if (v_bol职工)
            {
                sb.Append(" AND ZG.职工编码 = '" + fn转义(v_str职工) + "'");
            }

            if (v_bol性别)
            {
                sb.Append(" AND ZG.性别 = '" + fn转义(v_str性别) + "'");
            }

            if (v_bol出生日期)
            {
                // Only the date part is compared, as yyyy-MM-dd text; it is an exact match, so a
                // stored time part other than midnight will not match.
                sb.Append(" AND ZG.出生日期 = '" + v_Date出生日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_bol毕业学校)
            {
                sb.Append(" AND ZG.毕业学校 = '" + fn转义(v_str毕业学校) + "'");
            }

            if (v_bol所属市县)
            {
                sb.Append(" AND ZG.所属市县 = '" + fn转义(v_str所属市县) + "'");
            }

            if (v_bol文化程度)
            {
                sb.Append(" AND ZG.文化程度 = '" + fn转义(v_str文化程度) + "'");
            }

            if (v_bol身份证号)
            {
                sb.Append(" AND ZG.身份证号 = '" + fn转义(v_str身份证号) + "'");
            }

            if (v_bol职务岗位)
            {
                sb.Append(" AND ZG.职务岗位 = '" + fn转义(v_str职务岗位) + "'");
            }

            // Sorted by employee code only, unlike the two prefix queries, which sort by
            // department first.
            sb.Append(" ORDER BY ZG.职工编码 ");

            base.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保金额结存.TableName, sb.ToString());

        }

        #endregion

        #region 私有方法

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static String fn转义(String v_str)
        {
            // Doubles each single quote, e.g. O'K becomes O''K. A null input stays null and
            // concatenates as empty text, so an equality filter then compares against ''.
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        #endregion

    }
}
