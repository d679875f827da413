/*
 * Reads and saves two tables: the per-department direct-issue rows in ZLA部门直领物资 and the
 * direct-issue material list in ZLA直领物资. Query methods build SQL text and fill the caller's typed
 * DataSet through DataBase.FillDataSetBySql. String arguments pass through fn转义 before they are
 * placed in quoted literals. Existence and permission checks send a COUNT to
 * DataBase.GetScalarBySql and return true when the count is above zero. The two save methods hand
 * the caller's edited DataTable to DataBase.UpdateTable together with a select over the target
 * table, optionally inside a transaction they begin and end themselves.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Pub;
using Pub.DataAccess;
using DorleNix.Common.BELNEREN.CLPSSK;

namespace DorleNix.DataAccess.BELNEREN.CLPSSK
{
    public class daZLA直领物资:daBase
    {
        /// <summary>
        /// Doubles every single quote, so a'b becomes a''b and the value stays inside the
        /// surrounding '...' literal. Null is returned unchanged, and string.Format then writes it
        /// as empty text.
        /// </summary>
        private static string fn转义(string v_str)
        {
            return v_str == null ? v_str : v_str.Replace("'", "''");
        }

        #region "ZLA部门直领物资数据库操作"
        /// <summary>
        /// Returns every direct-issue row for one department, with the department and material
        /// names joined in. The inner joins drop any row whose material code has no match in 物料 or
        /// whose department code has no match in 部门.
        /// </summary>
        public void fn查询部门直领物资(DataZLA部门直领物资 v_dataZLA部门直领物资,string v_str部门编码)
        {
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append(string.Format(
                                @"select 
                                                BMZLWZ.部门编码
                                               ,BM.部门名称
                                               ,BMZLWZ.材料编码
                                               ,WL.材料名称
                                               ,BMZLWZ.日限量
                                               ,BMZLWZ.备注
                                               ,BMZLWZ.操作人
                                               ,BMZLWZ.操作时间
                                               ,BMZLWZ.计算机  
                                           from  ZLA部门直领物资 as BMZLWZ
                                               inner join 物料 as WL on BMZLWZ.材料编码=WL.材料编码
                                               inner join 部门 as BM on BMZLWZ.部门编码=BM.部门编码           
                                           where BMZLWZ.部门编码='{0}' ",fn转义(v_str部门编码)));
            // Rows go into the table named by the typed DataSet's own ZLA部门直领物资 table, so they
            // land where callers bind to them.
            DataBase.FillDataSetBySql(v_dataZLA部门直领物资, v_dataZLA部门直领物资.ZLA部门直领物资.TableName,strBufferSql.ToString());
        }

        /// <summary>
        /// An empty string turns its filter off. 拼音 is matched as a substring, while 材料名称 and 规格
        /// must match exactly. Every appended clause starts with " and", which is why the base
        /// query ends in where 1=1.
        /// </summary>
        public void fn查询直领物资(DataZLA直领物资 v_dataZLA直领物资,string v_str物资,string v_str材料名称,string v_str规格,bool v_bol是否显示禁用)
        {
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append(
                                    @"select 
                                    ZLWZ.ID
                                   ,ZLWZ.材料编码
                                   ,WL.材料名称
                                   ,WL.规格
                                   ,ZLWZ.日限量
                                   ,ZLWZ.禁用
                                   ,ZLWZ.备注
                                   ,ZLWZ.操作人
                                   ,ZLWZ.操作时间
                                   ,ZLWZ.计算机 
                             from  ZLA直领物资 as ZLWZ 
                                inner join 物料 as WL on WL.材料编码=ZLWZ.材料编码
                             where 1=1");
            // Null is not equal to string.Empty, so a null argument still adds its clause. Because
            // fn转义 returns null, the pattern becomes '%%', which matches any non-null 拼音.
            if (v_str物资!=string.Empty)
            {
                strBufferSql.Append(string.Format(" and WL.拼音 like '%{0}%' ",fn转义(v_str物资)));
            }

            if (v_str材料名称!=string.Empty)
            {
                strBufferSql.Append(string.Format(" and WL.材料名称='{0}' ",fn转义(v_str材料名称)));
            }

            if (v_str规格!=string.Empty)
            {
                strBufferSql.Append(string.Format(" and WL.规格='{0}' ",fn转义(v_str规格)));
            }

            // With the flag true, rows with 禁用 of 0, 1 or null pass. With it false, only rows
            // whose 禁用 is 0 or null pass, because isnull maps null to 0.
            if (v_bol是否显示禁用)
            {
                strBufferSql.Append(" and (isnull(ZLWZ.禁用,0) =0 or isnull(ZLWZ.禁用,0) =1) ");
            }
            else
            {
                strBufferSql.Append(" and isnull(ZLWZ.禁用,0) =0 ");
            }

            DataBase.FillDataSetBySql(v_dataZLA直领物资, v_dataZLA直领物资.ZLA直领物资.TableName, strBufferSql.ToString());
        }

        /// <summary>
        /// Same select as fn查询直领物资 plus WL.拼音, but the flag works differently here: see the branch
        /// below.
        /// </summary>
        public void fn直领物资查询(DataZLA直领物资 v_dataZLA直领物资,string v_str物资,string v_str材料名称,string v_str规格,bool v_bol是否显示禁用)
        {
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append(
                                    @"select 
                                    ZLWZ.ID
                                   ,ZLWZ.材料编码
                                   ,WL.材料名称
                                   ,WL.拼音
                                   ,WL.规格
                                   ,ZLWZ.日限量
                                   ,ZLWZ.禁用
                                   ,ZLWZ.备注
                                   ,ZLWZ.操作人
                                   ,ZLWZ.操作时间
                                   ,ZLWZ.计算机 
                             from  ZLA直领物资 as ZLWZ 
                                inner join 物料 as WL on WL.材料编码=ZLWZ.材料编码
                             where 1=1");
            if (v_str物资!=string.Empty)
            {
                strBufferSql.Append(string.Format(" and WL.拼音 like '%{0}%' ",fn转义(v_str物资)));
            }

            if (v_str材料名称!=string.Empty)
            {
                strBufferSql.Append(string.Format(" and WL.材料名称='{0}' ",fn转义(v_str材料名称)));
            }

            if (v_str规格!=string.Empty)
            {
                strBufferSql.Append(string.Format(" and WL.规格='{0}' ",fn转义(v_str规格)));
            }

            // Flag true keeps only rows with 禁用 = 1. Flag false keeps 0, 1 or null, which is the
            // set fn查询直领物资 returns for true.
            if (v_bol是否显示禁用)
            {
                strBufferSql.Append(" and isnull(ZLWZ.禁用,0) =1 ");
            }
            else 
            {
                strBufferSql.Append(" and (isnull(ZLWZ.禁用,0) =0 or isnull(ZLWZ.禁用,0) =1) ");
            }

            DataBase.FillDataSetBySql(v_dataZLA直领物资, v_dataZLA直领物资.ZLA直领物资.TableName, strBufferSql.ToString());
        }

        /// <summary>
        /// The bool flags decide which filters apply, not whether the strings are empty. With both
        /// flags false, the count covers the whole table, so the result is true whenever ZLA部门直领物资
        /// has any row.
        /// </summary>
        public bool fn查询部门直领物资是否已存在(bool v_bol是否查询部门编码, string v_str部门编码, bool v_bol是否查询材料编码, string v_str材料编码)
        {
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append(
                                    @"select Count(BMZLWZ.部门编码)
                                           from  ZLA部门直领物资 as BMZLWZ
                                           where 1=1
                            ");
            if (v_bol是否查询部门编码)
            {
                strBufferSql.Append(string.Format(" and BMZLWZ.部门编码='{0}' ", fn转义(v_str部门编码)));
            }

            if (v_bol是否查询材料编码)
            {
                strBufferSql.Append(string.Format(" and BMZLWZ.材料编码='{0}' ", fn转义(v_str材料编码)));
            }

            // A count of 0 gives false. Any positive count, for example 2 duplicate pairs, gives
            // true.
            if (ConvertEx.ToInt32(DataBase.GetScalarBySql(strBufferSql.ToString())) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The select names the table and columns that DataBase.UpdateTable writes the DataTable's
        /// changes against. These are the stored columns only, without the joined 部门名称 and 材料名称.
        /// The method either returns true or throws, because the catch rethrows after setting
        /// bolResult.
        /// </summary>
        public bool fn保存部门直领物资(DataTable v_dataTable,bool v_bUseTransaction)
        {
            bool bolResult = true;
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append(
                                        @"select 
                                       BMZLWZ.部门编码
                                      ,BMZLWZ.材料编码
                                      ,BMZLWZ.日限量
                                      ,BMZLWZ.备注
                                      ,BMZLWZ.操作人
                                      ,BMZLWZ.操作时间
                                      ,BMZLWZ.计算机
                                 from ZLA部门直领物资 as BMZLWZ
                                 
                                ");
                // With the flag false, no transaction is begun, committed or rolled back here. The
                // update then runs in whatever transaction state DataBase already holds.
                if (v_bUseTransaction == true)
                {
                    DataBase.beginTran();
                }
                DataBase.UpdateTable(strBufferSql.ToString(), v_dataTable);
                if (v_bUseTransaction == true)
                {
                    DataBase.commitTran();
                }
            }
            catch (Exception objException)
            {
                bolResult = false;

                // The rollback only happens when this method began the transaction itself. The
                // original exception is then thrown on to the caller.
                if (v_bUseTransaction == true)
                {
                    DataBase.rollbackTran();
                }
                throw objException;
            }
            return bolResult;
        }
        /// <summary>
        /// True when 用户部门 holds at least one row pairing this department code with this user code.
        /// </summary>
        public bool fn用户是否有部门权限(string v_str部门编码,string v_str用户编码)
        {
            StringBuilder strBufferSql = new StringBuilder();
            strBufferSql.Append(string.Format(
                                    @"select COUNT(YHBM.用户编码) 
                                           from 用户部门 as YHBM
                                           where YHBM.部门编码='{0}'
                                                 and YHBM.用户编码='{1}'
                                          ",fn转义(v_str部门编码),
                                          fn转义(v_str用户编码)));
            if (ConvertEx.ToInt32(DataBase.GetScalarBySql(strBufferSql.ToString())) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region "ZLA直领物资数据库操作"
        /// <summary>
        /// Same save pattern as fn保存部门直领物资, but for ZLA直领物资. The select includes ID and 禁用, so
        /// changes to those columns in the DataTable are written back too.
        /// </summary>
        public bool fn保存直领物资(DataTable v_dataTable,bool v_bUseTransaction)
        {
            bool bolResult = true;
            try
            {
                StringBuilder strBufferSql = new StringBuilder();
                strBufferSql.Append(
                                        @"select 
                                       ZLWZ.ID
                                      ,ZLWZ.材料编码
                                      ,ZLWZ.日限量
                                      ,ZLWZ.禁用  
                                      ,ZLWZ.备注
                                      ,ZLWZ.操作人
                                      ,ZLWZ.操作时间
                                      ,ZLWZ.计算机
                                 from ZLA直领物资 as ZLWZ
                                ");
                if (v_bUseTransaction == true)
                {
                    DataBase.beginTran();
                }
                DataBase.UpdateTable(strBufferSql.ToString(), v_dataTable);
                if (v_bUseTransaction == true)
                {
                    DataBase.commitTran();
                }
            }
            catch (Exception objException)
            {
                bolResult = false;

                if (v_bUseTransaction == true)
                {
                    DataBase.rollbackTran();
                }
                throw objException;
            }
            return bolResult;
        }
        #endregion
    }    
}
