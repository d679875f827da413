/*
 * Maintains the LBB劳保工种 table. The save method pushes a DataTable's changes through
 * DataBase.UpdateTable inside a transaction, using a SELECT that names the same ten columns the
 * queries return, so a table filled by fn查询 or fn查询所有劳保工种 can be passed back to it. The queries
 * fill the 劳保工种 table of the typed dataset the caller passes in, and the duplicate check counts
 * rows holding a given code.
 */
using System.Data;
using Pub.DataAccess;
using Pub.DataAccessBase;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{

    #region "da劳保工种 劳保工种-数据访问类"
    /// <summary>
	/// da劳保工种 劳保工种-数据访问类
	/// </summary>
	public class da劳保工种 : daBase
    {
        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string fnSQL转义(string v_值)
        {
            return v_值 == null ? "" : v_值.Replace("'", "''");
        }

        #region "保存"

        /// <summary>
        /// 保存劳保工种表数据集
        /// </summary>	
        public void fn保存劳保工种(DataTable v_dt)
        {
            // A failure inside the update rolls the transaction back and rethrows to the caller.
            try
            {
                System.Text.StringBuilder v_sbSQL = new System.Text.StringBuilder();
                v_sbSQL.Append(@"SELECT    [序号]
                                          ,[劳保工种编码]
                                          ,[劳保工种名称]
                                          ,[输入码]
                                          ,[查询码]
                                          ,[录入人]
                                          ,[录入时间]
                                          ,[计算机]
                                          ,[禁用]
                                          ,[备注]
                                      FROM [dbo].[LBB劳保工种]");
                DataBase.beginTran();
                // The column list here has to match the columns of the DataTable being saved.
                DataBase.UpdateTable(v_sbSQL.ToString(), v_dt);
                DataBase.commitTran();
            }
            catch (System.Exception v_e)
            {
                DataBase.rollbackTran();
                throw v_e;
            }
        }
        #endregion

        #region "查询劳保工种"

        /// <summary>
        /// 查询劳保工种表
        /// </summary>	
        public void fn查询(Data劳保工种 v_ds,
            bool v_bol序号, string v_str序号,
            bool v_bol劳保工种编码, string v_str劳保工种编码,
            bool v_bol劳保工种名称, string v_str劳保工种名称,
            bool v_bol启用, bool v_bol禁用,
            bool v_bol输入码, string v_str输入码,
            bool v_bol查询码, string v_str查询码,
            bool v_bol备注, string v_str备注)
        {
            System.Text.StringBuilder v_sbSQL = new System.Text.StringBuilder();
            v_sbSQL.Append(@"SELECT    [序号]
                                      ,[劳保工种编码]
                                      ,[劳保工种名称]
                                      ,[输入码]
                                      ,[查询码]
                                      ,[录入人]
                                      ,[录入时间]
                                      ,[计算机]
                                      ,[禁用]
                                      ,[备注]
                                  FROM [dbo].[LBB劳保工种] WHERE 1 = 1 ");
            if (v_bol序号)
            {
                // 序号 is compared as a quoted literal, so it must match exactly.
                v_sbSQL.Append(" AND 序号 = '" +fnSQL转义(v_str序号)+ "' ");
            }
            if (v_bol劳保工种编码)
            {
                // Code is a prefix match, e.g. A1 matches A1 and A10; name, input code, query code
                // and remark are contains matches.
                v_sbSQL.Append(" AND 劳保工种编码 LIKE '" + fnSQL转义(v_str劳保工种编码) + "%' ");
            }
            if (v_bol劳保工种名称)
            {
                v_sbSQL.Append(" AND 劳保工种名称 LIKE '%" + fnSQL转义(v_str劳保工种名称) + "%' ");
            }
            // The 启用 and 禁用 flags together pick the rows: both set adds no restriction, 启用 alone
            // keeps rows with 禁用 null or 0, 禁用 alone keeps 禁用 = 1, and neither set returns no
            // rows.
            if (v_bol启用)
            {
                if (v_bol禁用)
                {
                    v_sbSQL.Append(" AND 1 = 1 ");
                }
            }
            if (v_bol启用 && !v_bol禁用)
            {
                v_sbSQL.Append(" AND ISNULL(禁用, 0) = 0 ");
            }
            if (!v_bol启用)
            {
                if (v_bol禁用)
                {
                    v_sbSQL.Append(" AND 禁用 = 1 ");
                }
            }
            if (!v_bol启用 && !v_bol禁用)
            {
                v_sbSQL.Append(" AND 1 <> 1 ");
            }
            if (v_bol输入码)
            {
                v_sbSQL.Append(" AND 输入码 LIKE '%" + fnSQL转义(v_str输入码) + "%' ");
            }
            if (v_bol查询码)
            {
                v_sbSQL.Append(" AND 查询码 LIKE '%" + fnSQL转义(v_str查询码) + "%' ");
            }
            if (v_bol备注)
            {
                v_sbSQL.Append(" AND 备注 LIKE '%" + fnSQL转义(v_str备注) + "%' ");
            }
            v_sbSQL.Append(" ORDER BY 序号, 劳保工种编码 ");

            // Rows go into the table whose name the typed dataset defines, so the caller reads
            // them from v_ds.LBB劳保工种.
            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, v_sbSQL.ToString());
        }

        /// <summary>
        /// 查询劳保工种表
        /// </summary>	
        public void fn查询所有劳保工种(Data劳保工种 v_ds)
        {
            System.Text.StringBuilder v_sbSQL = new System.Text.StringBuilder();
            v_sbSQL.Append(@"SELECT    [序号]
                                      ,[劳保工种编码]
                                      ,[劳保工种名称]
                                      ,[输入码]
                                      ,[查询码]
                                      ,[录入人]
                                      ,[录入时间]
                                      ,[计算机]
                                      ,[禁用]
                                      ,[备注]
                                  FROM [dbo].[LBB劳保工种]
                            ORDER BY 序号, 劳保工种编码 ");
            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, v_sbSQL.ToString());
        }

        /// <summary>
        /// 判断劳保工种编码是否重复
        /// </summary>
        /// <param name="v_str劳保工种编码">需要判断的劳保工种编码</param>
        /// <returns></returns>
        public bool fn判断劳保工种编码是否重复(string v_str劳保工种编码)
        {
            System.Text.StringBuilder v_sbSQL = new System.Text.StringBuilder();
            v_sbSQL.Append(@"SELECT * 
                             FROM dbo.LBB劳保工种 WHERE 劳保工种编码 = '" + fnSQL转义(v_str劳保工种编码) + "' ");
            DataSet v_ds = new DataSet();
            this.DataBase.FillDataSetBySql(v_ds, "劳保工种编码", v_sbSQL.ToString());
            // Exact match on the code; any count of one or more returns true.
            return v_ds.Tables["劳保工种编码"].Rows.Count >= 1;
        }
        #endregion

        #region "构造函数"
        /// <summary>
        /// 构造函数
        /// </summary>
        public da劳保工种() { }
        #endregion
    }
    #endregion
}
