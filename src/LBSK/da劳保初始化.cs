/*
 * Builds SQL text for the 劳保 tables and runs it through the inherited DataBase object. It fills
 * DataSets with 部门, 劳保工种 and 职工 rows, returns one query as unexecuted text, saves LBBTP选择职工 rows
 * inside a transaction, and calls the stored procedure sp_LBB劳保初始化. Caller-supplied strings are
 * inlined as quoted literals after passing through fnSql文本. The 批次 number passed to fn职工初始化 is
 * also a column of the LBBTP选择职工 rows that fn保存临时永久表 writes.
 */
using System;
using System.Data;
using Pub;
using Pub.DataAccess;
using Pub.DataAccessBase;
using DorleNix.Common.BELNEREN;
using DorleNix.Common.BELNEREN.LBSK;
using System.Text;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    public class da劳保初始化 : daBase
    {
        /// <summary>
        /// Doubles every apostrophe so the text cannot close the surrounding single-quoted literal,
        /// e.g. O'Neil becomes O''Neil. Null stays null, and when callers concatenate that null the
        /// result is an empty literal ''.
        /// </summary>
        private static string fnSql文本(string v_str)
        {
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        /// <summary>
        /// Reads every row of dbo.部门 with no filter, into a table named by the literal 部门 rather
        /// than by a typed TableName.
        /// </summary>
        public void fn查询部门(DataSet v_ds)
        {
            StringBuilder sb = new StringBuilder();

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

            this.DataBase.FillDataSetBySql(v_ds, "部门", sb.ToString());
        }

        /// <summary>
        /// Targets the typed set's own LBB劳保工种.TableName, so the rows land wherever the typed
        /// definition names that table.
        /// </summary>
        public void fn查询劳保工种(Data劳保工种 v_ds)
        {
            StringBuilder sb = new StringBuilder();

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

            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, sb.ToString());

        }

        /// <summary>
        /// Returns SQL text without running it. The joins match fn查询职工, but it selects fewer
        /// columns and aliases them as 部门编码 and 余额.
        /// </summary>
        public string fn职工数据源() 
        {
            StringBuilder sb = new StringBuilder();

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
                    WHERE ZG.拼音 LIKE '%@1%'");

            return sb.ToString();
        }

        /// <summary>
        /// Each Boolean turns on the filter for the string that follows it; a string is ignored
        /// while its flag is false.
        /// </summary>
        public void fn查询职工(Data职工 v_ds, Boolean v_bol部门编码, String v_str部门编码, Boolean v_bol劳保工种编码, String v_str劳保工种编码, Boolean v_bol是否只查询待初始化职工, Boolean v_bol是否金额初始化, Boolean v_bol是否物资初始化)
        {
            StringBuilder sb = new StringBuilder();

            // The INNER JOINs drop any 职工 whose 在册部门 or 劳保工种 has no matching row. The LEFT JOIN
            // keeps staff with no 结存 row, and ISNULL reports their 余额 as 0.
            sb.Append(@" 
                    SELECT 
	                      ZG.在册部门
	                    , BM.部门名称 AS 在册部门名称
	                    , ZG.职工编码
	                    , ZG.职工姓名
	                    , ZG.劳保工种
	                    , LBBGZ.劳保工种名称
	                    , ISNULL(LBBJE.结存金额, 0) AS 余额
	                    , ZG.拼音
	                    , ZG.性别
	                    , ZG.出生日期
	                    , ZG.所属市县
	                    , ZG.身份证号
	                    , ZG.工作部门
	                    , ZG.职工身份
	                    , ZG.工作性质
	                    , ZG.工资性质
	                    , ZG.职务岗位
	                    , ZG.岗位级别
	                    , ZG.是否在岗
	                    , ZG.台账顺序
	                    , ZG.工龄
	                    , ZG.密码
	                    , ZG.备注
	                    , ZG.劳保初始日期
	                    , ZG.劳保工种变动初始日期 
                    FROM DBO.职工 AS ZG
	                    INNER JOIN 部门 AS BM ON BM.部门编码 = ZG.在册部门
	                    INNER JOIN LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
	                    LEFT JOIN LBB劳保金额结存 AS LBBJE ON LBBJE.职工编码 = ZG.职工编码
            ");

            // The always-true 1 = 1 lets every optional condition below start with AND, whichever
            // of them are added.
            sb.Append(" WHERE 1 = 1 ");

            // The 金额 and 物资 flags act only when this flag is true. With both set, six NOT IN
            // conditions apply, so a 职工 must be absent from all six tables. With both cleared, no
            // rows are excluded.
            if (v_bol是否只查询待初始化职工)
            {
                if(v_bol是否金额初始化) 
                {
                    sb.Append(@" AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保金额初始库存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保金额结存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保金额台账) ");
                }

                if(v_bol是否物资初始化) 
                {
                    sb.Append(@" AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保物资初始库存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保物资结存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保物资台账) ");
                }
            }

            if (v_bol部门编码)
            {
                // This is a prefix match: 01 matches 01 and 0105 but not 101. An empty or null
                // code matches every 在册部门.
                sb.Append(" AND ZG.在册部门 LIKE '"+ fnSql文本(v_str部门编码) + "%'");
            }

            if (v_bol劳保工种编码)
            {
                // This is an exact match on the 劳保工种 code, with no wildcard.
                sb.Append(" AND ZG.劳保工种 = '"+ fnSql文本(v_str劳保工种编码) + "'");
            }

            this.DataBase.FillDataSetBySql(v_ds, v_ds.职工.TableName, sb.ToString());
        }

        /// <summary>
        /// Returns the same column set as fn查询职工 but offers more filters. Here the balance is
        /// rounded to two decimals before ISNULL replaces a missing value with 0.
        /// </summary>
        public void fn高级查询职工(Data职工 v_ds, 
            Boolean v_bol选择职工, String v_str选择职工, 
            Boolean v_bol职工部门, String v_str职工部门, 
            Boolean v_bol劳保工种, String v_str劳保工种, 
            Boolean v_bol职工姓名, String v_str职工姓名, 
            Boolean v_bol姓名拼音, String v_str姓名拼音, 
            Boolean v_bol职工编码, String v_str职工编码,
            Boolean v_bol性别, String v_str性别, 
            Boolean v_bol出生日期, DateTime v_Date出生日期, 
            Boolean v_bol毕业学校, String v_str毕业学校, 
            Boolean v_bol所属市县, String v_str所属市县, 
            Boolean v_bol文化程度, String v_str文化程度, 
            Boolean v_bol身份证号, String v_str身份证号, 
            Boolean v_bol职务岗位, String v_str职务岗位, 
            Boolean v_bol是否只查询待初始化职工,Boolean v_bol是否金额初始化, Boolean v_bol是否物资初始化) 
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@" 
                    SELECT 
	                     zg.在册部门
	                    ,bm.部门名称 as 在册部门名称
	                    ,zg.职工编码
	                    , zg.职工姓名
	                    , zg.劳保工种
	                    ,lbbgz.劳保工种名称
	                    ,isnull(Round(lbbje.结存金额,2),0) as 余额
	                    , zg.拼音
	                    , zg.性别
	                    , zg.出生日期
	                    , zg.所属市县
	                    , zg.身份证号
	                    , zg.工作部门
	                    , zg.职工身份
	                    , zg.工作性质
	                    , zg.工资性质
	                    , zg.职务岗位
	                    , zg.岗位级别
	                    , zg.是否在岗
	                    , zg.台账顺序
	                    , zg.工龄
	                    , zg.密码
	                    , zg.备注
	                    ,zg. 劳保初始日期
	                    , zg.劳保工种变动初始日期 
                    FROM dbo.职工 as zg
	                    inner join 部门 as bm on bm.部门编码= zg.在册部门
	                    inner join lbb劳保工种 as lbbgz on lbbgz.劳保工种编码 = zg.劳保工种
	                    left join lbb劳保金额结存 as lbbje on lbbje.职工编码 = zg.职工编码
            ");
            sb.Append(" where 1=1 ");

            // This applies the same pending-initialisation exclusions as fn查询职工, with the same
            // dependence on the outer flag.
            if (v_bol是否只查询待初始化职工)
            {
                if (v_bol是否金额初始化)
                {
                    sb.Append(@" AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保金额初始库存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保金额结存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保金额台账) ");
                }

                if (v_bol是否物资初始化)
                {
                    sb.Append(@" AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保物资初始库存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保物资结存)
                                    AND ZG.职工编码 NOT IN (SELECT 职工编码 FROM dbo.LBB劳保物资台账) ");
                }
            }

            // This is a contains match: 12 matches both 0123 and 1200. The 职工编码 flag adds a
            // condition of the same form, and when both are on, both must hold.
            if (v_bol选择职工)
            {
                sb.Append(" AND zg.职工编码 LIKE '%" + fnSql文本(v_str选择职工) + "%' ");

            }

            if (v_bol职工部门)
            {
                // The department is matched against the 部门 拼音 column rather than its code, and the
                // 劳保工种 below against 查询码. Both are contains matches.
                sb.Append(" and bm.拼音 like '%" + fnSql文本(v_str职工部门) + "%'");

            }

            if (v_bol劳保工种)
            {
                sb.Append(" and lbbgz.查询码 like '%" + fnSql文本(v_str劳保工种) + "%'");
            }

            // From here on, each string filter is an exact equality with no wildcards, so partial
            // names or codes match nothing.
            if (v_bol职工姓名)
            {
                sb.Append(" and zg.职工姓名 ='" + fnSql文本(v_str职工姓名) + "'");
            }

            if (v_bol姓名拼音)
            {
                sb.Append(" and zg.拼音 = '" + fnSql文本(v_str姓名拼音) + "'");
            }

            if (v_bol职工编码)
            {
                sb.Append(" and zg.职工编码 LIKE '%" + fnSql文本(v_str职工编码) + "%' ");
            }

            if (v_bol性别)
            {
                sb.Append(" and zg.性别 ='" + fnSql文本(v_str性别) + "'");
            }

            if (v_bol出生日期)
            {
                // Only the date part is used, formatted as yyyy-MM-dd (e.g. 1980-05-03), so any
                // time of day in the argument is ignored.
                sb.Append(" and zg.出生日期 ='" + v_Date出生日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_bol毕业学校)
            {
                sb.Append(" and zg.毕业学校 ='" + fnSql文本(v_str毕业学校) + "'");
            }

            if (v_bol所属市县)
            {
                sb.Append(" and zg.所属市县 ='" + fnSql文本(v_str所属市县) + "'");
            }

            if (v_bol文化程度)
            {
                sb.Append(" and zg.文化程度 ='" + fnSql文本(v_str文化程度) + "'");
            }

            if (v_bol身份证号)
            {
                sb.Append(" and zg.身份证号 ='" + fnSql文本(v_str身份证号) + "'");
            }

            if (v_bol职务岗位)
            {
                sb.Append(" and zg.职务岗位 ='" + fnSql文本(v_str职务岗位) + "'");
            }

            this.DataBase.FillDataSetBySql(v_ds, v_ds.职工.TableName, sb.ToString());
        }

        /// <summary>
        /// Pushes the pending changes of the typed LBBTP选择职工 table to the database. The SELECT
        /// gives UpdateTable the target table and its four columns.
        /// </summary>
        public void fn保存临时永久表(DataLBBTP选择职工 v_dtLBBTP选择职工)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                //保存临时表
                sb.Append(@"SELECT [批次]
                                       ,[职工编码]
                                       ,[操作员]
                                       ,[类别]
                                  FROM [dbo].[LBBTP选择职工]");

                // The update runs inside an explicit transaction, so a failure part-way through
                // leaves none of the rows committed.
                this.DataBase.beginTran();
                this.DataBase.UpdateTable(sb.ToString(), v_dtLBBTP选择职工.LBBTP选择职工);
                this.DataBase.commitTran();
            }
            catch (Exception ex)
            {
                // Rolls back before rethrowing, so the caller still receives the failure and
                // nothing stays pending on the connection.
                this.DataBase.rollbackTran();
                throw ex;
            }
        }

        public void fn职工初始化(int v_int批次,
            Boolean v_bol是否金额初始化, Boolean v_bol是否物资初始化,
            Boolean v_bol是否全矿职工,
            Boolean v_bol是否选择部门职工, String v_str选择部门编码,
            Boolean v_bol是否选择工种职工, String v_str选择劳保工种编码,
            Boolean v_bol是否选择职工, Boolean v_bol是否单个职工, String v_str选择职工编码, String v_str操作员) 
        {
            // The arguments are positional, so their order must match the procedure's parameter
            // list. The batch number is inlined as a bare number, each Boolean as 1 or 0, and each
            // string quoted and escaped. For batch 5 with only 金额 and 全矿 set and empty strings,
            // the text is EXECUTE dbo.sp_LBB劳保初始化 5, 1, 0, 1, 0, '', 0, '', 0, 0, '', ''.
            this.DataBase.ExecuteSql(
                "EXECUTE dbo.sp_LBB劳保初始化 " + v_int批次 + ", " +
                (v_bol是否金额初始化 ? 1 : 0) + ", " +
                (v_bol是否物资初始化 ? 1 : 0) + ", " +
	            (v_bol是否全矿职工 ? 1 : 0) + ", " +
	            (v_bol是否选择部门职工 ? 1 : 0) + ", " +
                "'" + fnSql文本(v_str选择部门编码) + "', " +
	            (v_bol是否选择工种职工 ? 1 : 0) + ", " +
                "'" + fnSql文本(v_str选择劳保工种编码) + "', " +
	            (v_bol是否选择职工 ? 1 : 0) + ", " +
	            (v_bol是否单个职工 ? 1 : 0) + ", " +
	            "'" + fnSql文本(v_str选择职工编码) + "', " +
                "'" + fnSql文本(v_str操作员) + "' ");
        }
    }
}
