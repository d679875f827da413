/*
 * Serves a protective-supply ledger: it returns an employee lookup query as text with each
 * employee's balance, runs the ledger stored procedure for one employee and material over a date
 * range, and fetches the employee and material names for display. The ledger rows are produced by
 * sp_LBB劳保物资台账; this class only binds its four inputs.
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
    ///  劳保物资台账 - 数据访问层
    /// </summary>
    public class da劳保物资台账 : daBase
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
        ///  读取职工拼音数据字典
        /// </summary>
        /// <returns></returns>
        public string fn职工数据源()
        {
            StringBuilder v_sbsql = new StringBuilder();

            // The LEFT JOIN keeps employees with no balance row, and ISNULL reports their 余额 as 0.
            // As in the status query, @1 is literal text inside the quoted pattern, and the text
            // is returned rather than run.
            v_sbsql.Append(@" 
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

            return v_sbsql.ToString();
        }
        public void fnLBB劳保物资台账(System.Data.DataSet v_ds,
            string v_str职工编码, string v_str材料编码, DateTime v_dt开始日期, DateTime v_dt结束日期)
        {
            DbParameters dbps = new DbParameters();
            DbParameter pc职工编码 = new DbParameter("@职工编码", "VARCHAR", 20, ParameterDirection.Input, v_str职工编码);
            DbParameter pc材料编码 = new DbParameter("@材料编码", "VARCHAR", 20, ParameterDirection.Input, v_str材料编码);
            DbParameter pc开始日期 = new DbParameter("@开始日期", "DATETIME", 10, ParameterDirection.Input, v_dt开始日期);
            DbParameter pc结束日期 = new DbParameter("@结束日期", "DATETIME", 10, ParameterDirection.Input, v_dt结束日期);
            dbps.Add(pc职工编码);
            dbps.Add(pc材料编码);
            dbps.Add(pc开始日期);
            dbps.Add(pc结束日期);
            // Results go into a table named LBB劳保物资台账 in the untyped DataSet passed in.
            this.DataBase.FillDataSetBySQLProcedure(v_ds, "sp_LBB劳保物资台账", dbps, "LBB劳保物资台账");
        }
        /// <summary>
        ///  获取职工与材料信息
        /// </summary>
        /// <param name="v_str职工编码"></param>
        /// <param name="v_str材料编码"></param>
        /// <returns></returns>
        public string[] fn获取职工与材料信息(string v_str职工编码, string v_str材料编码)
        {
            string[] v_str职工与材料信息 = new string[2];

            StringBuilder v_sbsql职工 = new StringBuilder();
            StringBuilder v_sbsql材料 = new StringBuilder();
            v_sbsql职工.Append(@"SELECT 职工姓名
                                     FROM dbo.职工
                                     WHERE 职工编码 = '" + fn转义(v_str职工编码) + "' ");
            v_sbsql材料.Append(@"SELECT 材料名称
                                     FROM dbo.物料
                                     WHERE 材料编码 = '" + fn转义(v_str材料编码) + "' ");

            // Index 0 holds the employee name and index 1 the material name, each from its own
            // scalar query on the given code.
            v_str职工与材料信息[0] = ConvertEx.ToString(this.DataBase.GetScalarBySql(v_sbsql职工.ToString()));
            v_str职工与材料信息[1] = ConvertEx.ToString(this.DataBase.GetScalarBySql(v_sbsql材料.ToString()));

            return v_str职工与材料信息;
        }
    }
}
