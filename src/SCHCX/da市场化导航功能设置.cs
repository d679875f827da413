/*
 * Reads and saves the touch-screen navigation button settings stored in CMP触摸屏导航功能设置. Reading
 * returns only the rows of one fixed category, ordered by 序号, in a new DataSet. Saving hands the
 * caller's DataTable and a SELECT over the whole table to UpdateTable. Both methods rethrow any
 * exception.
 */
using Pub.DataAccess;
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace DorleNix.DataAccess.BELNEREN.SCHCX
{
    public class da市场化导航功能设置 : daBase 
    {
        #region 构造方法

        public da市场化导航功能设置()
        {

        }
        
        #endregion

        #region 公共方法

        /// <summary>
        /// 按钮设置
        /// </summary>
        public DataSet fn查询导航按钮设置()
        {
            StringBuilder sb = new StringBuilder();
            DataSet v_ds = new DataSet();

            try
            {
                sb.Append(@"SELECT * FROM CMP触摸屏导航功能设置 WHERE 类别 = '市场化查询_主功能导航' ORDER BY 序号");

                // The empty DataSet made above is replaced by the one returned here, which holds a
                // table named 导航功能设置.
                v_ds = base.DataBase.GetDataSetBySql(sb.ToString(), "导航功能设置");
            }
            catch(Exception e)
            {
                throw e;
            }

            return v_ds;
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void fn保存(DataTable v_dt)
        { 
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(@"SELECT * FROM CMP触摸屏导航功能设置");

                base.DataBase.UpdateTable(sb.ToString(), v_dt);

            }
            catch(Exception e)
            {
                throw e;
            }
        }
        #endregion

    }
}
