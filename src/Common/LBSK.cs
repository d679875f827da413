// 类型化数据集：表在构造时建立，列由填充时加入。
using System.Data;

namespace DorleNix.Common.BELNEREN.LBSK
{
    /// <summary>
    /// Each property finds its table by the literal name passed in the constructor, so the two
    /// strings must change together. Several table names differ from their dataset's name, and two
    /// pairs of datasets build tables with the same name, so code that works by table name cannot
    /// tell which dataset a table came from. Only Data劳保刷卡_申请凭证 uses its own table type.
    /// </summary>
    public class Data部门 : DataSet
    {
        public Data部门()
        {
            Tables.Add(new DataTable("部门"));
        }

        public DataTable 部门
        {
            get { return Tables["部门"]; }
        }
    }

    /// <summary>
    /// The example program fills this through da劳保工种 before adding rows, because a column such as
    /// 劳保工种编码 exists only after a fill, and setting a missing column on a row throws
    /// ArgumentException.
    /// </summary>
    public class Data劳保工种 : DataSet
    {
        public Data劳保工种()
        {
            Tables.Add(new DataTable("LBB劳保工种"));
        }

        public DataTable LBB劳保工种
        {
            get { return Tables["LBB劳保工种"]; }
        }
    }

    public class Data职工 : DataSet
    {
        public Data职工()
        {
            Tables.Add(new DataTable("职工"));
        }

        public DataTable 职工
        {
            get { return Tables["职工"]; }
        }
    }

    public class DataLBBTP选择职工 : DataSet
    {
        public DataLBBTP选择职工()
        {
            Tables.Add(new DataTable("LBBTP选择职工"));
        }

        public DataTable LBBTP选择职工
        {
            get { return Tables["LBBTP选择职工"]; }
        }
    }

    /// <summary>
    /// The dataset's name ends in 结余, but its table and property are named LBB劳保物资结存, so the table
    /// must be reached by that name.
    /// </summary>
    public class Data劳保物资结余 : DataSet
    {
        public Data劳保物资结余()
        {
            Tables.Add(new DataTable("LBB劳保物资结存"));
        }

        public DataTable LBB劳保物资结存
        {
            get { return Tables["LBB劳保物资结存"]; }
        }
    }

    /// <summary>
    /// Same pattern: the table and property are named LBB劳保金额结存, not after the dataset.
    /// </summary>
    public class Data劳保金额结余 : DataSet
    {
        public Data劳保金额结余()
        {
            Tables.Add(new DataTable("LBB劳保金额结存"));
        }

        public DataTable LBB劳保金额结存
        {
            get { return Tables["LBB劳保金额结存"]; }
        }
    }

    public class Data劳保金额充值状态 : DataSet
    {
        public Data劳保金额充值状态()
        {
            Tables.Add(new DataTable("LBB劳保金额充值状态"));
        }

        public DataTable LBB劳保金额充值状态
        {
            get { return Tables["LBB劳保金额充值状态"]; }
        }
    }

    public class Data劳保物资充值状态 : DataSet
    {
        public Data劳保物资充值状态()
        {
            Tables.Add(new DataTable("LBB劳保物资充值状态"));
        }

        public DataTable LBB劳保物资充值状态
        {
            get { return Tables["LBB劳保物资充值状态"]; }
        }
    }

    public class Data劳保工种金额充值周期 : DataSet
    {
        public Data劳保工种金额充值周期()
        {
            Tables.Add(new DataTable("LBB劳保工种金额充值周期"));
        }

        public DataTable LBB劳保工种金额充值周期
        {
            get { return Tables["LBB劳保工种金额充值周期"]; }
        }
    }

    public class Data劳保工种物资充值周期 : DataSet
    {
        public Data劳保工种物资充值周期()
        {
            Tables.Add(new DataTable("LBB劳保工种物资充值周期"));
        }

        public DataTable LBB劳保工种物资充值周期
        {
            get { return Tables["LBB劳保工种物资充值周期"]; }
        }
    }

    /// <summary>
    /// Builds the same table name as Data劳保工种金额充值周期, so merging both into one DataSet puts their
    /// rows into a single table.
    /// </summary>
    public class Data劳保充值_设置金额周期 : DataSet
    {
        public Data劳保充值_设置金额周期()
        {
            Tables.Add(new DataTable("LBB劳保工种金额充值周期"));
        }

        public DataTable LBB劳保工种金额充值周期
        {
            get { return Tables["LBB劳保工种金额充值周期"]; }
        }
    }

    /// <summary>
    /// Pairs with Data劳保工种物资充值周期 in the same way and uses the same table name.
    /// </summary>
    public class Data劳保充值_设置物资周期 : DataSet
    {
        public Data劳保充值_设置物资周期()
        {
            Tables.Add(new DataTable("LBB劳保工种物资充值周期"));
        }

        public DataTable LBB劳保工种物资充值周期
        {
            get { return Tables["LBB劳保工种物资充值周期"]; }
        }
    }

    public class Data劳保充值_金额调整 : DataSet
    {
        public Data劳保充值_金额调整()
        {
            Tables.Add(new DataTable("LBB劳保充值_金额调整"));
        }

        public DataTable LBB劳保充值_金额调整
        {
            get { return Tables["LBB劳保充值_金额调整"]; }
        }
    }

    public class Data劳保充值_物资调整 : DataSet
    {
        public Data劳保充值_物资调整()
        {
            Tables.Add(new DataTable("LBB劳保充值_物资调整"));
        }

        public DataTable LBB劳保充值_物资调整
        {
            get { return Tables["LBB劳保充值_物资调整"]; }
        }
    }

    public class Data劳保职工工种 : DataSet
    {
        public Data劳保职工工种()
        {
            Tables.Add(new DataTable("职工工种"));
        }

        public DataTable 职工工种
        {
            get { return Tables["职工工种"]; }
        }
    }

    /// <summary>
    /// The table name LBB劳保工种变动历史 leaves out the 职工 that appears in the dataset's name.
    /// </summary>
    public class Data劳保职工工种变动历史 : DataSet
    {
        public Data劳保职工工种变动历史()
        {
            Tables.Add(new DataTable("LBB劳保工种变动历史"));
        }

        public DataTable LBB劳保工种变动历史
        {
            get { return Tables["LBB劳保工种变动历史"]; }
        }
    }

    /// <summary>
    /// Uses the table name 物料, as Data选择材料 does; the example program fills it before adding rows
    /// with 材料编码, 受限 and 禁用.
    /// </summary>
    public class Data劳保物资 : DataSet
    {
        public Data劳保物资()
        {
            Tables.Add(new DataTable("物料"));
        }

        public DataTable 物料
        {
            get { return Tables["物料"]; }
        }
    }

    public class Data劳保刷卡_申请凭证 : DataSet
    {
        public Data劳保刷卡_申请凭证()
        {
            // Adds the derived table type, so the 申请凭证 property can cast to it.
            Tables.Add(new 申请凭证DataTable());
        }

        public 申请凭证DataTable 申请凭证
        {
            // The cast works only while Tables still holds the constructor's table under this
            // name; a plain DataTable put in its place makes this throw InvalidCastException.
            get { return (申请凭证DataTable)Tables["申请凭证"]; }
        }

        public class 申请凭证DataTable : DataTable
        {
            /// <summary>
            /// The base constructor sets TableName to 申请凭证, which is the name the dataset's
            /// property looks up.
            /// </summary>
            public 申请凭证DataTable() : base("申请凭证")
            {
            }

            /// <summary>
            /// Returns Rows[i]; an index outside 0 to Rows.Count - 1 throws
            /// IndexOutOfRangeException.
            /// </summary>
            public DataRow this[int i]
            {
                get { return Rows[i]; }
            }
        }
    }
}
