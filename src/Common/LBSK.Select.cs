// 类型化数据集：表在构造时建立，列由填充时加入。
using System.Data;

namespace DorleNix.Common.BELNEREN.LBSK.Select
{
    /// <summary>
    /// Each constructor adds one table that the property then finds by the same name; the names 物料
    /// and LBB劳保工种 are also used by datasets in the LBSK namespace.
    /// </summary>
    public class Data选择材料 : DataSet
    {
        public Data选择材料()
        {
            Tables.Add(new DataTable("物料"));
        }

        public DataTable 物料
        {
            get { return Tables["物料"]; }
        }
    }

    public class Data选择劳保工种 : DataSet
    {
        public Data选择劳保工种()
        {
            Tables.Add(new DataTable("LBB劳保工种"));
        }

        public DataTable LBB劳保工种
        {
            get { return Tables["LBB劳保工种"]; }
        }
    }
}
