using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Pub.DataAccessBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 每个测试类一个新的替身数据库：建新的 SQLite 文件，安装 sql/*.sql（按文件名顺序），再执行 tests/seed.sql。
/// </summary>
public class DbFixture : IDisposable
{
    public DataBase Db { get; }

    private readonly string m_文件;

    public DbFixture()
    {
        m_文件 = Path.Combine(Path.GetTempPath(), "belneren-test-" + Guid.NewGuid().ToString("N") + ".db");
        DataBase.ProviderFactory = SqlServerStandIn.StandInFactory.Instance;
        DataBase.ConnectionString = "Data Source=" + m_文件;
        Db = new DataBase();
        string v_根 = fn仓库根目录();
        foreach (string v_脚本 in Directory.GetFiles(Path.Combine(v_根, "sql"), "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            Db.ExecuteBatchSql(File.ReadAllText(v_脚本));
        Db.ExecuteBatchSql(File.ReadAllText(Path.Combine(v_根, "tests", "seed.sql")));
    }

    /// <summary>从 AppContext.BaseDirectory 向上找含 BELNEREN.sln 的目录；输出在仓库外时从编译时记下的仓库目录找。</summary>
    private static string fn仓库根目录()
    {
        string v_编译目录 = typeof(DbFixture).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
            .Cast<AssemblyMetadataAttribute>().First(a => a.Key == "RepoDir").Value;
        foreach (string v_起点 in new[] { AppContext.BaseDirectory, v_编译目录 })
        {
            for (DirectoryInfo v_目录 = new DirectoryInfo(v_起点); v_目录 != null; v_目录 = v_目录.Parent)
                if (File.Exists(Path.Combine(v_目录.FullName, "BELNEREN.sln")))
                    return v_目录.FullName;
        }
        throw new DirectoryNotFoundException("BELNEREN.sln not found above " + AppContext.BaseDirectory);
    }

    public void Dispose()
    {
        File.Delete(m_文件);
    }
}
