/*
 * Tests for the 劳保工种 queries, the save and the duplicate-code check, plus the 劳保充值 employee
 * search, all run through the real data-access classes against the seed data. xUnit creates one
 * DbFixture for the whole class, so every test here shares one database and its state. The save
 * test adds GZ91 and edits GZ02, so the other tests only assert on rows those changes cannot
 * reach.
 */
using System;
using System.Data;
using System.Linq;
using DorleNix.Common.BELNEREN.LBSK;
using DorleNix.DataAccess.BELNEREN.LBSK;
using Xunit;

/// <summary>劳保工种 (查询、保存、编码重复) and 劳保充值's employee search, on the shared seed data.</summary>
public class BasicTests : IClassFixture<DbFixture>
{
    private readonly DbFixture f;

    public BasicTests(DbFixture f)
    {
        this.f = f;
    }

    /// <summary>
    /// Turns one column into strings in row order, so results compare as plain arrays. DBNull
    /// becomes an empty string.
    /// </summary>
    private static string[] fn列(DataTable v_表, string v_列)
    {
        return v_表.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[v_列])).ToArray();
    }

    [Fact]
    public void 查询劳保工种_全部按序号_筛选按编码前缀与查询码_启用禁用标志()
    {
        da劳保工种 da = new da劳保工种();
        Data劳保工种 v_全部 = new Data劳保工种();
        da.fn查询所有劳保工种(v_全部);
        // The result is narrowed to GZ0 codes so that GZ91, which the save test may already have
        // added, does not change the expected list. The order checked is the order the query
        // returns.
        Assert.Equal(new[] { "GZ01", "GZ02" }, fn列(v_全部.LBB劳保工种, "劳保工种编码").Where(c => c.StartsWith("GZ0")).ToArray());

        Data劳保工种 v_查询 = new Data劳保工种();
        // Of the seed rows with the GZ0 code prefix, only GZ01 also matches the query code "JX",
        // so exactly one row is expected.
        da.fn查询(v_查询, false, "", true, "GZ0", false, "", true, false, false, "", true, "JX", false, "");
        Assert.Equal(new[] { "GZ01" }, fn列(v_查询.LBB劳保工种, "劳保工种编码"));

        // only 禁用 set: disabled rows only; neither flag: no rows at all
        Data劳保工种 v_禁用 = new Data劳保工种();
        da.fn查询(v_禁用, false, "", true, "GZ0", false, "", false, true, false, "", false, "", false, "");
        Assert.Empty(v_禁用.LBB劳保工种.Rows);
        Data劳保工种 v_无 = new Data劳保工种();
        da.fn查询(v_无, false, "", false, "", false, "", false, false, false, "", false, "", false, "");
        Assert.Empty(v_无.LBB劳保工种.Rows);
    }

    [Fact]
    public void 保存劳保工种_新增与修改的行读回()
    {
        da劳保工种 da = new da劳保工种();
        Data劳保工种 v_ds = new Data劳保工种();
        da.fn查询所有劳保工种(v_ds);
        DataTable v_表 = v_ds.LBB劳保工种;
        DataRow v_新 = v_表.NewRow();
        v_新["序号"] = 91;
        v_新["劳保工种编码"] = "GZ91";
        v_新["劳保工种名称"] = "检修工";
        v_新["查询码"] = "JXG2";
        v_新["禁用"] = true;
        v_表.Rows.Add(v_新);
        // The edit to GZ02 goes into the same table as the new row, so one save call has to write
        // both an insert and an update.
        v_表.Rows.Cast<DataRow>().Single(r => (string)r["劳保工种编码"] == "GZ02")["备注"] = "改过";
        da.fn保存劳保工种(v_表);

        Data劳保工种 v_读回 = new Data劳保工种();
        // The new row was saved with 禁用 = true, so it is read back with the GZ9 prefix and only
        // the disabled flag set. Single() then also checks that no other GZ9 row matches.
        da.fn查询(v_读回, false, "", true, "GZ9", false, "", false, true, false, "", false, "", false, "");
        DataRow r91 = v_读回.LBB劳保工种.Rows.Cast<DataRow>().Single();
        Assert.Equal("检修工", r91["劳保工种名称"]);
        Assert.Equal(91, Convert.ToInt32(r91["序号"]));
        // The edited note is read with raw SQL through the fixture's database, not through the
        // data-access class, so this check does not depend on the query code.
        Assert.Equal("改过", f.Db.GetScalarBySql("SELECT 备注 FROM LBB劳保工种 WHERE 劳保工种编码 = 'GZ02'"));
    }

    [Fact]
    public void 判断劳保工种编码是否重复()
    {
        da劳保工种 da = new da劳保工种();
        Assert.True(da.fn判断劳保工种编码是否重复("GZ01"));
        Assert.False(da.fn判断劳保工种编码是否重复("GZ99"));
    }

    [Fact]
    public void 查询职工_部门编码前缀_劳保工种精确_余额无结存为0()
    {
        da劳保充值 da = new da劳保充值();
        Data职工 v_部门 = new Data职工();
        da.fn查询职工(v_部门, true, "0", false, "");
        // The prefix "0" matches employees in every seed department whose code starts with 0. The
        // codes are sorted because the query's row order is not asserted.
        Assert.Equal(new[] { "Z001", "Z002", "Z003" }, fn列(v_部门.职工, "职工编码").OrderBy(c => c).ToArray());

        Data职工 v_ds = new Data职工();
        da.fn查询职工(v_ds, true, "01", true, "GZ01");
        DataRow r = v_ds.职工.Rows.Cast<DataRow>().Single();
        Assert.Equal("张三", r["职工姓名"]);
        Assert.Equal("综采一队", r["在册部门名称"]);
        Assert.Equal("井下工", r["劳保工种名称"]);
        // 张三 has no balance row, and 余额 must come back as 0 rather than DBNull. Convert.ToDecimal
        // would throw on DBNull.
        Assert.Equal(0m, Convert.ToDecimal(r["余额"]));
    }

    [Fact]
    public void 高级查询职工_劳保工种按查询码_职工编号精确()
    {
        da劳保充值 da = new da劳保充值();
        Data职工 v_ds = new Data职工();
        da.fn高级查询职工(v_ds, false, "", true, "JX", false, "", false, "", false, "", false, "", false, "",
            false, DateTime.MinValue, false, "", false, "", false, "", false, "", false, "");
        Assert.Equal(new[] { "Z001", "Z003" }, fn列(v_ds.职工, "职工编码").OrderBy(c => c).ToArray());

        Data职工 v_一个 = new Data职工();
        da.fn高级查询职工(v_一个, false, "", true, "JX", true, "Z003", false, "", false, "", false, "", false, "",
            false, DateTime.MinValue, false, "", false, "", false, "", false, "", false, "");
        Assert.Equal("王五", v_一个.职工.Rows.Cast<DataRow>().Single()["职工姓名"]);
    }
}
