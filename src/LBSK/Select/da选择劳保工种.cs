/*
 * Loads labor-protection work types from LBB劳保工种 into the caller's typed DataSet for a selection
 * list. The one query method builds SQL text from a fixed SELECT plus one optional clause per
 * flag. Each text input passes through fn转义 before it is placed inside quotes, and the result then
 * fills the LBB劳保工种 table of the DataSet passed in.
 */
using DorleNix.Common.BELNEREN.LBSK.Select;
using Pub.DataAccess;
using System;
using System.Linq;
using System.Text;

namespace DorleNix.DataAccess.BELNEREN.LBSK.Select
{
    public class da选择劳保工种 : daBase 
    {
        #region 构造方法

        public da选择劳保工种()
        {

        }
        
        #endregion

        #region 公共方法

        /// <summary>
        /// 查询指定劳保工种
        /// </summary>
        public void fn查询指定劳保工种(Data选择劳保工种 v_ds, 
                                                        Boolean v_bol劳保工种编码, String v_str劳保工种编码,
                                                        Boolean v_bol劳保工种名称, String v_str劳保工种名称,
                                                        Boolean v_bol查询码, String v_str查询码,
                                                        Boolean v_bol禁用
                                                         )
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT    [序号]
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
                            WHERE 1 = 1 ");

            // Each filter applies only when its flag is true, and a text value is matched anywhere
            // in the column (LIKE '%x%'). A null value escapes to null and concatenates as empty
            // text, giving LIKE '%%', which matches every non-null code.
            if (v_bol劳保工种编码)
            {
                sb.Append(" AND 劳保工种编码 LIKE '%" + fn转义(v_str劳保工种编码) + @"%' ");
            }

            if (v_bol劳保工种名称)
            {
                sb.Append(" AND 劳保工种名称 LIKE '%" + fn转义(v_str劳保工种名称) + @"%' ");
            }

            if (v_bol查询码)
            {
                sb.Append(" AND 查询码 LIKE '%" + fn转义(v_str查询码) + @"%' ");
            }

            // True keeps disabled rows. False treats a NULL 禁用 as not disabled, so rows with 0 or
            // NULL are returned.
            if (v_bol禁用)
            {
                sb.Append(" AND 1 = 1 ");
            }
            else
            {
                sb.Append(" AND ISNULL(禁用, 0) = 0 ");
            }

            sb.Append(" ORDER BY 劳保工种编码 ");


            base.DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, sb.ToString());
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static String fn转义(String v_str)
        {
            // Doubles each single quote so the value stays inside the SQL string literal, e.g. O'K
            // becomes O''K.
            return v_str == null ? null : v_str.Replace("'", "''");
        }

        #endregion
    }
}
