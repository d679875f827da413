/*
 * Builds SQL text for protective-equipment stock balance lookups and runs it through the inherited
 * DataBase helper to fill typed DataSets. Each query method assembles one SELECT in a
 * StringBuilder and embeds caller strings after fnSql转义 doubles their single quotes. It then
 * passes the text to FillDataSetBySql, with the target table name read from the typed DataSet.
 * Balance rows are inner-joined to employee, department, material and job-type tables, so a stock
 * row lacking any match is dropped. The filtered search appends one AND clause per enabled flag to
 * a WHERE 1 = 1 base, and the material lookup returns a five-slot string array instead of filling
 * a DataSet.
 */
using System;
using System.Text;
using System.Data;
using Pub;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// 劳保物资结余
    /// </summary>
    public class da劳保物资结余 : daBase
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string fnSql转义(string v_str)
        {
            // Doubling each single quote keeps a value such as O'Neil inside its quoted SQL
            // literal as O''Neil. Null passes through unchanged, and C# string concatenation adds
            // nothing for null, so the literal becomes empty.
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        #region 查询劳保物资结余

        /// <summary>
        /// 查询劳保物资结余（按部门查询）
        /// </summary>
        public void fn根据部门查询(Data劳保物资结余 v_ds, string v_str部门编码)
        {
            StringBuilder v_sb = new StringBuilder();
            // The department filter is a prefix LIKE, so code "01" returns rows for "01", "0101",
            // "0102" and so on. Rows sort by department, then employee, then job type.
            v_sb.Append(
                         @"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    WZJC.材料编码 AS 材料编码,
                                    WL.材料名称 AS 材料名称,
                                    WL.拼音 AS 拼音码,
                                    WL.规格 AS 规格,
                                    WL.库存单位 AS 单位,
                                    WZJC.结存数量 AS 结存数量
                             FROM dbo.LBB劳保物资结存 AS WZJC
                             INNER JOIN dbo.职工 AS ZG ON WZJC.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.物料 AS WL ON WZJC.材料编码 = WL.材料编码
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             WHERE BM.部门编码 LIKE '" + fnSql转义(v_str部门编码) + @"%' 
                             ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");
            // The AS aliases in the SELECT set the column names of the returned rows, which land
            // in the table named by v_ds.LBB劳保物资结存.
            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保物资结存.TableName, v_sb.ToString());

        }

        /// <summary>
        /// 查询劳保物资结余（按劳保工种查询）
        /// </summary>
        public void fn根据劳保工种查询(Data劳保物资结余 v_ds, string v_str劳保工种编码)
        {
            StringBuilder v_sb = new StringBuilder();
            // The joins and columns are the same as in the department query, but the prefix match
            // is on the job-type code, so "A" matches "A", "A1", "A02".
            v_sb.Append(
                        @"SELECT BM.部门编码 AS 部门编码,
                                    BM.部门名称 AS 部门名称,
                                    ZG.职工编码 AS 职工编码,
                                    ZG.职工姓名 AS 职工名称,
                                    LBGZ.劳保工种编码 AS 劳保工种编码,
                                    LBGZ.劳保工种名称 AS 劳保工种名称,
                                    WZJC.材料编码 AS 材料编码,
                                    WL.材料名称 AS 材料名称,
                                    WL.拼音 AS 拼音码,
                                    WL.规格 AS 规格,
                                    WL.库存单位 AS 单位,
                                    WZJC.结存数量 AS 结存数量
                             FROM dbo.LBB劳保物资结存 AS WZJC
                             INNER JOIN dbo.职工 AS ZG ON WZJC.职工编码 = ZG.职工编码
                             INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
                             INNER JOIN dbo.物料 AS WL ON WZJC.材料编码 = WL.材料编码
                             INNER JOIN dbo.LBB劳保工种 AS LBGZ ON LBGZ.劳保工种编码 = ZG.劳保工种
                             WHERE LBGZ.劳保工种编码 LIKE '" + fnSql转义(v_str劳保工种编码) + @"%' 
                             ORDER BY BM.部门编码, ZG.职工编码, LBGZ.劳保工种编码 ");

            // This fills the same table as the department query, so either lookup yields rows of
            // the same shape.
            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保物资结存.TableName, v_sb.ToString());
        }

        #endregion

        #region 查询部门
         /// <summary>
        /// 查询部门
        /// </summary>
        public void fn查询部门(Data部门 v_ds)
        {

            StringBuilder v_sb = new StringBuilder();

            // There is no WHERE or ORDER BY, so every department row is loaded with all listed
            // columns.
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

            // The rows go into the 部门 table of the typed Data部门 set.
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

            // 禁用 is selected but not filtered, so disabled job types are loaded alongside active
            // ones.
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

            // The SQL text is returned without being run. The inner joins leave out employees
            // whose department or job type has no matching row, and there is no WHERE clause.
            v_sb.Append(@" 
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
            ");
            return v_sb.ToString();
        }

        /// <summary>
        /// 高级查询职工
        /// </summary>
        /// <param name="v_ds">查询结果</param>
        public void fn高级查询职工(Data劳保物资结余 v_ds,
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

            bool v_bol材料编码, string v_str材料编码,
            bool v_bol材料名称, string v_str材料名称,
            bool v_bol拼音, string v_str拼音,
            bool v_bol规格, string v_str规格,
            bool v_bol单位, string v_str单位,
            bool v_bol数量, string v_str数量
            )
        {


            StringBuilder v_sb = new StringBuilder();

            // The stock table is inner-joined here, so only employees who have at least one
            // balance row appear. The balance is rounded to four decimals (2.123456 becomes
            // 2.1235), and a null balance is shown as 0.
            v_sb.Append(@" 
                    SELECT 
	                      ZG.在册部门 AS 部门编码
	                    , BM.部门名称 AS 部门名称
	                    , ZG.职工编码 AS 职工编码
	                    , ZG.职工姓名 AS 职工名称
	                    , ZG.劳保工种 AS 劳保工种编码
	                    , LBBGZ.劳保工种名称 AS 劳保工种名称
                        , WL.材料编码 AS 材料编码
	                    , WL.材料名称 AS 材料名称
	                    , WL.拼音 AS 拼音码
	                    , WL.规格 AS 规格
	                    , WL.库存单位 AS 单位
	                    , ISNULL(ROUND(LBBWZ.结存数量, 4),0) AS 结存数量
                    FROM DBO.职工 AS ZG
	                    INNER JOIN dbo.部门 AS BM ON BM.部门编码 = ZG.在册部门
	                    INNER JOIN dbo.LBB劳保工种 AS LBBGZ ON LBBGZ.劳保工种编码 = ZG.劳保工种
	                    INNER JOIN dbo.LBB劳保物资结存 AS LBBWZ ON LBBWZ.职工编码 = ZG.职工编码
                        INNER JOIN dbo.物料 AS WL ON LBBWZ.材料编码 = WL.材料编码
       ");

            // Because of WHERE 1 = 1, every optional filter below can begin with AND whichever
            // flags are set. With no flags set, all joined rows are returned.
            v_sb.Append(" WHERE 1 = 1 ");

            if (v_bol职工部门)
            {
                // This matches the department's pinyin column, not its code, and the % on both
                // sides makes it a contains match.
                v_sb.Append(" AND BM.拼音 LIKE '%" + fnSql转义(v_str职工部门) + "%'");
            }

            if (v_bol劳保工种)
            {
                // The job-type text is searched within the 查询码 column as a contains match.
                v_sb.Append(" AND LBBGZ.查询码 LIKE '%" + fnSql转义(v_str劳保工种) + "%'");
            }

            if (v_bol职工编号)
            {
                // This is an exact match on employee code.
                v_sb.Append(" AND ZG.职工编码 = '" + fnSql转义(v_str职工编号) + "'");
            }

            if (v_bol职工姓名)
            {
                v_sb.Append(" AND ZG.职工姓名 = '" + fnSql转义(v_str职工姓名) + "'");
            }

            if (v_bol姓名拼音)
            {
                // Name pinyin is a prefix match, so "zh" matches any pinyin starting with zh.
                v_sb.Append(" AND ZG.拼音 LIKE '" + fnSql转义(v_str姓名拼音) + "%'");
            }

            if (v_bol职工)
            {
                // This is a second exact condition on the same employee-code column. If both this
                // flag and v_bol职工编号 are set with different codes, no row can satisfy both.
                v_sb.Append(" AND ZG.职工编码 = '" + fnSql转义(v_str职工) + "'");
            }

            if (v_bol性别)
            {
                v_sb.Append(" AND ZG.性别 = '" + fnSql转义(v_str性别) + "'");
            }

            if (v_bol出生日期)
            {
                // Only the date part is compared, as yyyy-MM-dd text.
                v_sb.Append(" AND ZG.出生日期 = '" + v_Date出生日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_bol毕业学校)
            {
                // This filter and the personal-detail filters below are all exact equality matches
                // on employee columns.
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


            if (v_bol材料编码)
            {
                // Material code and material name compare exactly, while pinyin, spec and unit
                // below use prefix LIKE.
                v_sb.Append(" AND WL.材料编码 = '" + fnSql转义(v_str材料编码) + "' ");
            }

            if (v_bol材料名称)
            {
                v_sb.Append(" AND WL.材料名称 = '" + fnSql转义(v_str材料名称) + "' ");
            }

            if (v_bol拼音)
            {
                // Material pinyin is a prefix match on the material table, not the employee table.
                v_sb.Append(" AND WL.拼音 LIKE '" + fnSql转义(v_str拼音) + "%' ");
            }

            if (v_bol规格)
            {
                v_sb.Append(" AND WL.规格 LIKE '" + fnSql转义(v_str规格) + "%' ");
            }

            if (v_bol单位)
            {
                v_sb.Append(" AND WL.库存单位 LIKE '" + fnSql转义(v_str单位) + "%' ");
            }

            if (v_bol数量)
            {
                v_sb.Append(" AND LBBWZ.结存数量 LIKE '" + fnSql转义(v_str数量) + "%' ");
            }

            //按职工编码排序
            v_sb.Append(" ORDER BY ZG.职工编码 ");

            // The filtered rows fill the same balance table as the two simple queries, ordered by
            // employee code only.
            this.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保物资结存.TableName, v_sb.ToString());
        }

        #endregion

        /// <summary>
        /// Looks up one material by exact code and returns [code, name, pinyin, spec, unit]. When
        /// no row matches, all five slots stay null; when several match, only the first row is
        /// read.
        /// </summary>
        public string[] fn根据材料编码设置材料信息(string v_str材料编码)
        {
            string[] v_str材料信息 = new string[5];

            StringBuilder v_sb = new StringBuilder();
            v_sb.Append(@"SELECT   WL.材料编码 AS 材料编码
                                    , WL.材料名称 AS 材料名称
                                    , WL.拼音 AS 拼音
                                    , WL.规格 AS 规格
                                    , WL.库存单位 AS 库存单位
                             FROM dbo.物料 AS WL
                             WHERE WL.材料编码 = '" + fnSql转义(v_str材料编码) + @"' ");
            // A plain untyped DataSet is used here, so the result table is addressed by the
            // literal name "材料信息" in both the fill and the reads.
            DataSet v_ds = new DataSet();
            this.DataBase.FillDataSetBySql(v_ds, "材料信息", v_sb.ToString());

            if (v_ds.Tables["材料信息"].Rows.Count > 0)
            {
                // Slot 0 echoes the caller's code rather than the value read back from the
                // database.
                v_str材料信息[0] = v_str材料编码;
                v_str材料信息[1] = ConvertEx.ToString(v_ds.Tables["材料信息"].Rows[0]["材料名称"]);
                v_str材料信息[2] = ConvertEx.ToString(v_ds.Tables["材料信息"].Rows[0]["拼音"]);
                v_str材料信息[3] = ConvertEx.ToString(v_ds.Tables["材料信息"].Rows[0]["规格"]);
                v_str材料信息[4] = ConvertEx.ToString(v_ds.Tables["材料信息"].Rows[0]["库存单位"]);
            }

            return v_str材料信息;
        }




    }
}
