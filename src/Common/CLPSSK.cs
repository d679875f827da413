// 类型化数据集：表在构造时建立，列由填充时加入。
using System.Data;

namespace DorleNix.Common.BELNEREN.CLPSSK
{
    /// <summary>
    /// Each dataset adds one table in its constructor and a property finds it by the same literal
    /// name, so the two strings must change together.
    /// </summary>
    public class DataZLA部门直领物资 : DataSet
    {
        public DataZLA部门直领物资()
        {
            Tables.Add(new DataTable("ZLA部门直领物资"));
        }

        public DataTable ZLA部门直领物资
        {
            get { return Tables["ZLA部门直领物资"]; }
        }
    }

    public class DataZLA直领物资 : DataSet
    {
        public DataZLA直领物资()
        {
            Tables.Add(new DataTable("ZLA直领物资"));
        }

        public DataTable ZLA直领物资
        {
            get { return Tables["ZLA直领物资"]; }
        }
    }
}
