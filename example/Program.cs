// How a program starts and calls the library: point Pub's DataBase at a database, then call the da* classes.
// Here the database is the SQL Server stand-in (stubs/SqlServer) on a new file in the temp folder; a program at the
// mine sets DataBase.ConnectionString (and keeps the default SqlClientFactory) instead.
using System;
using System.Data;
using System.IO;
using System.Linq;
using DorleNix.Common.BELNEREN.LBSK;
using DorleNix.DataAccess.BELNEREN.LBSK;
using Pub.DataAccessBase;

class Program
{
    static void Main()
    {
        string v_文件 = Path.Combine(Path.GetTempPath(), "belneren-example-" + Guid.NewGuid().ToString("N") + ".db");
        DataBase.ProviderFactory = SqlServerStandIn.StandInFactory.Instance;
        DataBase.ConnectionString = "Data Source=" + v_文件;

        // 1. tables, settings rows and procedures: every sql/*.sql in file-name order
        DataBase db = new DataBase();
        foreach (string v_脚本 in Directory.GetFiles(Path.Combine(fn仓库根目录(), "sql"), "*.sql").OrderBy(Path.GetFileName, StringComparer.Ordinal))
            db.ExecuteBatchSql(File.ReadAllText(v_脚本));

        // 2. master data; departments and materials have no save call in the library, so a fixed script enters them
        db.ExecuteBatchSql(@"
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('01', '综采一队', 1, 1, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('02', '机电二队', 1, 1, 0, 1)
INSERT INTO 费用类别 (编码, 名称, 级别, 末级) VALUES ('01', '劳保用品', 1, 1)
INSERT INTO 物料 (材料编码, 材料名称, 规格, 库存单位, 计划价格, 材料类别, 仓库, 禁用) VALUES ('M001', '安全帽', 'A型', '顶', 25.00, '01', 'K01', 0)
INSERT INTO 物料 (材料编码, 材料名称, 规格, 库存单位, 计划价格, 材料类别, 仓库, 禁用) VALUES ('M002', '工作服', 'B型', '套', 120.00, '01', 'K01', 0)
INSERT INTO 物料 (材料编码, 材料名称, 规格, 库存单位, 计划价格, 材料类别, 仓库, 禁用) VALUES ('M003', '胶靴', 'C型', '双', 45.50, '01', 'K01', 0)");

        // job types through the library's save call
        da劳保工种 da工种 = new da劳保工种();
        Data劳保工种 v_工种 = new Data劳保工种();
        da工种.fn查询所有劳保工种(v_工种);
        fn加行(v_工种.LBB劳保工种, 1, "GZ01", "井下工", "JXG");
        fn加行(v_工种.LBB劳保工种, 2, "GZ02", "地面工", "DMG");
        da工种.fn保存劳保工种(v_工种.LBB劳保工种);

        db.ExecuteBatchSql(@"
INSERT INTO 职工 (职工编码, 职工姓名, 在册部门, 劳保工种, 是否在岗) VALUES ('Z001', '张三', '01', 'GZ01', 1)
INSERT INTO 职工 (职工编码, 职工姓名, 在册部门, 劳保工种, 是否在岗) VALUES ('Z002', '李四', '01', 'GZ02', 1)
INSERT INTO 职工 (职工编码, 职工姓名, 在册部门, 劳保工种, 是否在岗) VALUES ('Z003', '王五', '02', 'GZ01', 1)");

        // the three materials become labour-protection goods through da劳保物资.fn保存
        da劳保物资 da物资 = new da劳保物资();
        Data劳保物资 v_物资 = new Data劳保物资();
        da物资.fn查询所有劳保物资(v_物资);
        foreach (string v_编码 in new[] { "M001", "M002", "M003" })
        {
            DataRow r = v_物资.物料.NewRow();
            r["材料编码"] = v_编码;
            r["受限"] = v_编码 == "M002";
            r["禁用"] = false;
            v_物资.物料.Rows.Add(r);
        }
        da物资.fn保存(v_物资.物料);

        // 3. read back through the library
        Data职工 v_职工 = new Data职工();
        new da劳保充值().fn查询职工(v_职工, false, "", false, "");
        Console.WriteLine("职工:");
        foreach (DataRow r in v_职工.职工.Rows)
            Console.WriteLine("  {0} {1}  {2}  {3}  余额 {4}", r["职工编码"], r["职工姓名"], r["在册部门名称"], r["劳保工种名称"], r["余额"]);

        Data劳保工种 v_读回 = new Data劳保工种();
        da工种.fn查询所有劳保工种(v_读回);
        Console.WriteLine("劳保工种:");
        foreach (DataRow r in v_读回.LBB劳保工种.Rows)
            Console.WriteLine("  {0} {1}  查询码 {2}", r["劳保工种编码"], r["劳保工种名称"], r["查询码"]);

        Data劳保物资 v_物资读回 = new Data劳保物资();
        da物资.fn查询所有劳保物资(v_物资读回);
        Console.WriteLine("劳保物资:");
        foreach (DataRow r in v_物资读回.物料.Rows)
            Console.WriteLine("  {0} {1} {2}  受限 {3}", r["材料编码"], r["材料名称"], r["规格"], r["受限"]);

        File.Delete(v_文件);
    }

    static void fn加行(DataTable v_表, int v_序号, string v_编码, string v_名称, string v_查询码)
    {
        DataRow r = v_表.NewRow();
        r["序号"] = v_序号;
        r["劳保工种编码"] = v_编码;
        r["劳保工种名称"] = v_名称;
        r["查询码"] = v_查询码;
        r["禁用"] = false;
        r["录入人"] = "example";
        r["录入时间"] = DateTime.Now;
        v_表.Rows.Add(r);
    }

    // the repository's folder: the one above the working folder (or this program's folder) that holds BELNEREN.sln
    static string fn仓库根目录()
    {
        foreach (string v_起点 in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo v_目录 = new DirectoryInfo(v_起点); v_目录 != null; v_目录 = v_目录.Parent)
                if (File.Exists(Path.Combine(v_目录.FullName, "BELNEREN.sln")))
                    return v_目录.FullName;
        throw new DirectoryNotFoundException("BELNEREN.sln not found");
    }
}
