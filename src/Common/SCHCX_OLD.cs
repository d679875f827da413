// 类型化数据集：表在构造时建立，列由填充时加入。
using System.Data;

namespace DorleNix.Common.BELNEREN.SCHCX_OLD
{
    /// <summary>
    /// One dataset holding a single table named 部门明细申请, found again by that name.
    /// </summary>
    public class Data部门明细申请 : DataSet
    {
        public Data部门明细申请()
        {
            Tables.Add(new DataTable("部门明细申请"));
        }

        public DataTable 部门明细申请
        {
            get { return Tables["部门明细申请"]; }
        }
    }
}
