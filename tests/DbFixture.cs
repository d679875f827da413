using System;
using System.Data;
using System.Data.Common;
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
        // ProviderFactory and ConnectionString are set on the type, so each new fixture repoints
        // DataBase to its own file before any instance is made.
        DataBase.ProviderFactory = SqlServerStandIn.StandInFactory.Instance;
        DataBase.ConnectionString = "Data Source=" + m_文件;
        Db = new DataBase();
        string v_根 = fn仓库根目录();
        // Ordinal order compares characters, so '10_a.sql' runs before '2_a.sql'.
        foreach (string v_脚本 in Directory.GetFiles(Path.Combine(v_根, "sql"), "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            Db.ExecuteBatchSql(File.ReadAllText(v_脚本));
        Db.ExecuteBatchSql(File.ReadAllText(Path.Combine(v_根, "tests", "seed.sql")));
    }

    /// <summary>从 AppContext.BaseDirectory 向上找含 BELNEREN.sln 的目录；输出在仓库外时从编译时记下的仓库目录找。</summary>
    private static string fn仓库根目录()
    {
        // First throws if the assembly carries no RepoDir metadata.
        string v_编译目录 = typeof(DbFixture).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
            .Cast<AssemblyMetadataAttribute>().First(a => a.Key == "RepoDir").Value;
        foreach (string v_起点 in new[] { AppContext.BaseDirectory, v_编译目录 })
        {
            // Climbs parent directories until BELNEREN.sln appears; the output directory is tried
            // before the recorded one.
            for (DirectoryInfo v_目录 = new DirectoryInfo(v_起点); v_目录 != null; v_目录 = v_目录.Parent)
                if (File.Exists(Path.Combine(v_目录.FullName, "BELNEREN.sln")))
                    return v_目录.FullName;
        }
        throw new DirectoryNotFoundException("BELNEREN.sln not found above " + AppContext.BaseDirectory);
    }

    /// <summary>带参数执行一段 SQL（准备数据、读回结果）：values 依次作为 @p0、@p1 … 传入；返回第一个结果集。</summary>
    public DataTable Sql(string sql, params object[] values)
    {
        using (DbConnection v_连接 = DataBase.ProviderFactory.CreateConnection())
        {
            v_连接.ConnectionString = DataBase.ConnectionString;
            v_连接.Open();
            DbCommand v_命令 = v_连接.CreateCommand();
            v_命令.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                System.Data.Common.DbParameter v_参数 = v_命令.CreateParameter();
                v_参数.ParameterName = "@p" + i;
                // A null value is sent as DBNull so it arrives as SQL NULL.
                v_参数.Value = values[i] ?? DBNull.Value;
                v_命令.Parameters.Add(v_参数);
            }
            DbDataAdapter v_适配器 = DataBase.ProviderFactory.CreateDataAdapter();
            v_适配器.SelectCommand = v_命令;
            DataTable v_表 = new DataTable();
            // Fill loads the first result set; statements without one, such as INSERT, give an
            // empty table.
            v_适配器.Fill(v_表);
            return v_表;
        }
    }

    /// <summary>带参数的查询的第一行第一列；没有行时为 null。</summary>
    public object Scalar(string sql, params object[] values)
    {
        DataTable v_表 = Sql(sql, values);
        return v_表.Rows.Count == 0 ? null : v_表.Rows[0][0];
    }

    public void Dispose()
    {
        File.Delete(m_文件);
    }
}
