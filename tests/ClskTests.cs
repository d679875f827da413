/*
 * Exercises the card-swipe data-access classes against the shared fixture database. Bills are
 * written straight into 材料单据 with fn料单. Then da材料费刷卡 and both da费用来源刷卡 classes are asked for
 * summaries, pending lists and detail lists, and their confirm and return calls are checked by
 * reading 料单状态 back. The assertions treat status 2 as pending, 3 as swiped and 4 as consumed:
 * confirming moves 2 to 3 and returning moves 3 back. xUnit shares one DbFixture across all tests
 * of the class, so each test works in its own department and rows left by other tests never enter
 * its totals.
 */
using System;
using System.Data;
using System.Linq;
using DorleNix.Common.BELNEREN.CLPSSK;
using DorleNix.DataAccess.BELNEREN.CLPSSK;
using DorleNix.DataAccess.BELNEREN.CLSK_CLF;
using Xunit;
using FYLY = DorleNix.DataAccess.BELNEREN.CLSK_FYLY;
using FYLY_OLD = DorleNix.DataAccess.BELNEREN.CLSK_FYLY_OLD;

/// <summary>料单刷卡与直领物资：参数、材料费/费用来源汇总、待刷卡、明细、确认与退回，直领物资的保存与查询。</summary>
public class ClskTests : IClassFixture<DbFixture>
{
    private readonly DbFixture f;

    /// <summary>
    /// Runs before every test. The IF NOT EXISTS guard on department 61 lets the whole seed block
    /// run once per fixture database, so later tests do not insert the same rows again.
    /// </summary>
    public ClskTests(DbFixture f)
    {
        this.f = f;
        // 每个测试用自己的部门（61…66）；材料 M601 属类别 61 五金，拼音 ST；费用来源 L1 生产、L2 安全。
        f.Db.ExecuteSql(@"IF NOT EXISTS (SELECT 1 FROM 部门 WHERE 部门编码 = '61')
BEGIN
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('61', '刷卡一队', 1, 1, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('62', '刷卡二队', 1, 1, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('63', '刷卡三队', 1, 1, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('64', '刷卡四队', 1, 1, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('65', '刷卡五队', 1, 1, 0, 1)
INSERT INTO 费用类别 (编码, 名称, 级别, 末级) VALUES ('61', '五金', 1, 1)
INSERT INTO 物料 (材料编码, 材料名称, 规格, 拼音, 库存单位, 计划价格, 材料类别, 仓库, 禁用) VALUES ('M601', '手套', 'D型', 'ST', '副', 5.00, '61', 'K01', 0)
INSERT INTO 费用来源 (口径编码, 口径名称) VALUES ('L1', '生产')
INSERT INTO 费用来源 (口径编码, 口径名称) VALUES ('L2', '安全')
END");
    }

    /// <summary>写一张料单并返回 ID。</summary>
    private int fn料单(string v_部门, string v_来源, string v_用途, string v_材料, decimal v_金额, int v_状态, DateTime? v_日期 = null)
    {
        // The bill number is 'D' plus the department code, and 录入时间 equals 申请日期. Quantity is fixed
        // at 1, so 计划单价 and 计划金额 both take v_金额. v_材料 goes into 费用编码, and the category grouping
        // follows it (M601 lands under 61). A null v_来源 leaves 费用来源 NULL.
        f.Sql(@"INSERT INTO 材料单据 (单据编号, 申请日期, 部门编码, 费用编码, 费用来源, 用途, 计划数量, 计划单价, 计划金额, 料单状态, 记帐标志, 录入人, 录入时间)
VALUES ('D' + @p0, @p1, @p0, @p2, @p3, @p4, 1, @p5, @p5, @p6, 0, 'admin', @p1)",
            v_部门, v_日期 ?? new DateTime(2031, 5, 10), v_材料, v_来源, v_用途, v_金额, v_状态);
        // MAX(ID) is taken as the row just written; DbFixture turns off parallel test runs, so no
        // other insert happens in between.
        return Convert.ToInt32(f.Db.GetScalarBySql("SELECT MAX(ID) FROM 材料单据"));
    }

    private int fn状态(int v_ID) => Convert.ToInt32(f.Scalar("SELECT 料单状态 FROM 材料单据 WHERE ID = @p0", v_ID));

    /// <summary>
    /// Builds the one-column ID table that the confirm and return methods take; rows keep argument
    /// order.
    /// </summary>
    private static DataTable fn料单表(params int[] v_ID)
    {
        var t = new DataTable();
        t.Columns.Add("ID", typeof(int));
        foreach (int v in v_ID) t.Rows.Add(v);
        return t;
    }

    /// <summary>
    /// IDs come in the order the first table returns them, so array comparisons also check the sort
    /// order.
    /// </summary>
    private static int[] fnID(DataSet ds) => ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])).ToArray();

    /// <summary>
    /// Single throws when no row or more than one row matches. Values are compared as strings, so
    /// integer IDs are passed as d.ToString().
    /// </summary>
    private static DataRow fn行(DataSet ds, string v_列, string v_值) =>
        ds.Tables[0].Rows.Cast<DataRow>().Single(r => Convert.ToString(r[v_列]) == v_值);

    [Fact]
    public void 参数_是否打印凭证按config读取()
    {
        f.Db.ExecuteSql("UPDATE config SET 参数值 = '1' WHERE 参数 = '触摸屏费用来源材料刷卡是否打印凭证'");
        Assert.True(new da材料费刷卡().fn查询参数_触摸屏费用来源材料刷卡是否打印凭证());
        Assert.True(new FYLY.da费用来源刷卡().fn查询参数_触摸屏费用来源材料刷卡是否打印凭证());
    }

    [Fact]
    public void 材料费_汇总待刷卡与明细()
    {
        int a = fn料单("61", "L1", "YT1", "M001", 100m, 2);
        int b = fn料单("61", "L1", "YT1", "M002", 200m, 3);
        int c = fn料单("61", "L2", "YT2", "M003", 50m, 4);
        int d = fn料单("61", "L2", "YT2", "M601", 30m, 2);
        fn料单("61", "L1", "YT1", "M001", 999m, 1);                 // 编辑中：不计
        int e = fn料单("61", "L1", "YT1", "M001", 77m, 2, new DateTime(2031, 4, 2)); // 上月
        var da = new da材料费刷卡();

        // For May 2031, category 01 gets a (100, pending), b (200, swiped) and c (50, consumed),
        // so 单据数 is 3 and 合计 is 100 + 200 + 50 = 350. The status-1 bill of 999 and April's e are
        // left out, and d alone forms category 61.
        DataSet 汇总 = da.fn查询材料费汇总(2031, 5, "61");
        Assert.Equal(2, 汇总.Tables[0].Rows.Count);
        DataRow r01 = fn行(汇总, "材料类别", "01");
        Assert.Equal(3, Convert.ToInt32(r01["单据数"]));
        Assert.Equal(100m, Convert.ToDecimal(r01["待刷卡金额"]));
        Assert.Equal(200m, Convert.ToDecimal(r01["已刷卡金额"]));
        Assert.Equal(50m, Convert.ToDecimal(r01["已消耗金额"]));
        Assert.Equal(350m, Convert.ToDecimal(r01["合计金额"]));
        Assert.Equal("五金", fn行(汇总, "材料类别", "61")["类别名称"]);
        Assert.Equal(30m, Convert.ToDecimal(fn行(汇总, "材料类别", "61")["合计金额"]));

        // The pending list ignores the month: April's e comes first, then a and d from May 10 in
        // insertion order. b, c and the status-1 bill are not pending.
        DataSet 待刷卡 = da.fn查询待刷卡材料("61");
        Assert.Equal(new[] { e, a, d }, fnID(待刷卡));
        Assert.True(待刷卡.Tables[0].Columns.Contains("本次刷卡金额"));
        Assert.Equal("手套", fn行(待刷卡, "ID", d.ToString())["材料名称"]);

        // 明细显示全部行（末参数 0），不只一张
        DataSet 明细 = da.fn查询消耗明细("61", false, "", false, "", true, 2031, 5, false, DateTime.Today, false, DateTime.Today, false, "", false, false);
        // The May detail list runs in descending ID and holds statuses 2 to 4, without the
        // status-1 bill or April's e.
        Assert.Equal(new[] { d, c, b, a }, fnID(明细));
        Assert.Equal("已刷卡未发放", fn行(明细, "ID", b.ToString())["单据状态"]);
    }

    [Fact]
    public void 材料费_确认退回与退回维护状态()
    {
        int a = fn料单("62", "L1", "YT1", "M001", 10m, 2);
        int b = fn料单("62", "L1", "YT1", "M002", 20m, 2);
        var da = new da材料费刷卡();

        // Confirming both pending bills moves them to 3, stamps 刷卡时间 and records the user as 确认人.
        // The swiped total is then 10 + 20 = 30 and nothing is pending.
        da.fn确认料单刷卡(fn料单表(a, b), "admin", true);
        Assert.Equal(3, fn状态(a));
        DataTable t = f.Sql("SELECT 刷卡时间, 确认人 FROM 材料单据 WHERE ID = @p0", a);
        Assert.NotEqual(DBNull.Value, t.Rows[0]["刷卡时间"]);
        Assert.Equal("admin", t.Rows[0]["确认人"]);
        Assert.Empty(fnID(da.fn查询待刷卡材料("62")));
        Assert.Equal(30m, Convert.ToDecimal(fn行(da.fn查询材料费汇总(2031, 5, "62"), "材料类别", "01")["已刷卡金额"]));

        // fn退回料单刷卡 puts a back to pending (2), while the _维护状态 variant sets b to 1, so only a
        // reappears in the pending list.
        da.fn退回料单刷卡(fn料单表(a), "admin", true);
        da.fn退回料单刷卡_维护状态(fn料单表(b), "admin", false);
        Assert.Equal(2, fn状态(a));
        Assert.Equal(1, fn状态(b));
        Assert.Equal(new[] { a }, fnID(da.fn查询待刷卡材料("62")));
    }

    [Fact]
    public void 确认_非待刷卡料单报错且事务内全部回滚()
    {
        int a = fn料单("63", "L1", "YT1", "M001", 10m, 2);
        int b = fn料单("63", "L1", "YT1", "M001", 10m, 4);
        var da = new FYLY.da费用来源刷卡();

        // b is already consumed (4), so the batch throws; a still reading 2 shows nothing from the
        // failed batch was kept.
        Assert.ThrowsAny<Exception>(() => da.fn确认料单刷卡(fn料单表(a, b), "admin", true));
        Assert.Equal(2, fn状态(a));
        Assert.Equal(4, fn状态(b));
    }

    [Fact]
    public void 费用来源_汇总用途汇总待刷卡()
    {
        int a = fn料单("64", "L1", "YT1", "M001", 100m, 2);
        fn料单("64", "L1", "YT2", "M002", 40m, 3);
        fn料单("64", "L2", "YT2", "M003", 60m, 4);
        int d = fn料单("64", "L2", "YT1", "M601", 5m, 2, new DateTime(2031, 6, 1));
        var da = new FYLY.da费用来源刷卡();

        // May 2031 only: L1 has a pending 100 and a swiped 40, total 140, and L2 has the consumed
        // 60, while d falls in June. With the flag true, just the source with a pending amount in
        // the month, L1, remains.
        DataSet 全部 = da.fn查询费用来源汇总(2031, 5, "64", false);
        Assert.Equal(2, 全部.Tables[0].Rows.Count);
        DataRow l1 = fn行(全部, "费用来源编码", "L1");
        Assert.Equal("生产", l1["费用来源名称"]);
        Assert.Equal(100m, Convert.ToDecimal(l1["待刷卡金额"]));
        Assert.Equal(140m, Convert.ToDecimal(l1["合计金额"]));
        Assert.Equal(60m, Convert.ToDecimal(fn行(全部, "费用来源编码", "L2")["已消耗金额"]));
        DataSet 待 = da.fn查询费用来源汇总(2031, 5, "64", true);
        Assert.Equal("L1", Assert.Single(待.Tables[0].Rows.Cast<DataRow>())["费用来源编码"]);

        // By use, YT1 is a's 100 (d is June), and YT2 is 40 + 60 = 100, of which 40 is swiped.
        DataSet 用途 = da.fn查询用途汇总(2031, 5, "64");
        Assert.Equal(100m, Convert.ToDecimal(fn行(用途, "用途", "YT1")["合计金额"]));
        Assert.Equal(100m, Convert.ToDecimal(fn行(用途, "用途", "YT2")["合计金额"]));
        Assert.Equal(40m, Convert.ToDecimal(fn行(用途, "用途", "YT2")["已刷卡金额"]));

        // The pending list spans months here too, so June's d appears beside a with its source
        // name joined in.
        DataSet 待刷卡 = da.fn查询待刷卡材料("64");
        Assert.Equal(new[] { a, d }, fnID(待刷卡));
        Assert.Equal("安全", fn行(待刷卡, "ID", d.ToString())["费用来源名称"]);
        Assert.True(待刷卡.Tables[0].Columns.Contains("刷卡后剩余金额"));
    }

    [Fact]
    public void 费用来源_明细筛选确认与退回()
    {
        int a = fn料单("65", "L1", "YT1", "M601", 8m, 2, new DateTime(2031, 5, 3));
        int b = fn料单("65", "L1", "YT2", "M001", 25m, 3, new DateTime(2031, 5, 20));
        int c = fn料单("65", "L2", "YT1", "M002", 120m, 4, new DateTime(2031, 7, 1));
        int n = fn料单("65", null, "YT1", "M003", 45m, 4, new DateTime(2031, 5, 5));   // 无费用来源：不在来源明细
        var da = new FYLY.da费用来源刷卡();
        var 日 = new DateTime(2031, 5, 1);
        // Wraps the detail query for department 65 and May 2031. The single flag 查开始 switches on
        // both date bounds, with the end 30 days after the start.
        Func<bool, string, bool, string, bool, bool, DateTime, bool, string, bool, bool, int[]> 查 =
            (查来源, 来源, 查用途, 用途, 查年月, 查开始, 开始, 查码, 码, 占用, 消耗) => fnID(da.fn查询消耗明细("65", 查来源, 来源, 查用途, 用途,
                查年月, 2031, 5, 查开始, 开始, 查开始, 开始.AddDays(30), 查码, 码, 占用, 消耗));

        // With no filter the list is c, b, a; n is absent because it has no 费用来源.
        Assert.Equal(new[] { c, b, a }, 查(false, "", false, "", false, false, 日, false, "", false, false));
        // Filtering by source L1 keeps a and b, by use YT1 keeps a and c, and by year and month
        // drops July's c.
        Assert.Equal(new[] { b, a }, 查(true, "L1", false, "", false, false, 日, false, "", false, false));
        Assert.Equal(new[] { c, a }, 查(false, "", true, "YT1", false, false, 日, false, "", false, false));
        Assert.Equal(new[] { b, a }, 查(false, "", false, "", true, false, 日, false, "", false, false));
        // From 2031-05-04 to 06-03 b (May 20) qualifies; a is on May 3 and c in July.
        Assert.Equal(new[] { b }, 查(false, "", false, "", false, true, new DateTime(2031, 5, 4), false, "", false, false));
        // The lowercase 'st' matches M601's 拼音 ST.
        Assert.Equal(new[] { a }, 查(false, "", false, "", false, false, 日, true, "st", false, false));
        // The 占用 flag alone keeps the swiped b; adding 消耗 also keeps the consumed c.
        Assert.Equal(new[] { b }, 查(false, "", false, "", false, false, 日, false, "", true, false));
        Assert.Equal(new[] { c, b }, 查(false, "", false, "", false, false, 日, false, "", true, true));
        // 显示前多少条
        Assert.Single(f.Db.GetDataSetBySql("exec wl_刷卡_费用来源明细 2031,5,'65','','','2031-05-01','2031-05-31','',0,1,0,0,0,0,0,0,0,1", "t").Tables[0].Rows);

        da.fn确认料单刷卡(fn料单表(a), "admin", false);
        Assert.Equal(3, fn状态(a));
        Assert.Equal(new[] { b, a }, 查(false, "", false, "", false, false, 日, false, "", true, false));
        // Unlike the failed confirm, a batch that includes the consumed c does not throw here; a
        // goes back to 2.
        da.fn退回料单刷卡(fn料单表(a, c), "admin", true);
        Assert.Equal(2, fn状态(a));
        Assert.Equal(4, fn状态(c));   // 只退回已刷卡的
        Assert.Equal(4, fn状态(n));
    }

    [Fact]
    public void 旧版费用来源_汇总待刷卡明细确认与退回()
    {
        // The constructor's block does not create department 66, so it is added here, guarded the
        // same way.
        f.Db.ExecuteSql("IF NOT EXISTS (SELECT 1 FROM 部门 WHERE 部门编码 = '66') INSERT INTO 部门 (部门编码, 部门名称, 级别, 末级, 禁用, 是否核算) VALUES ('66', '刷卡六队', 1, 1, 0, 1)");
        int a = fn料单("66", "L1", "YT1", "M001", 15m, 2);
        int b = fn料单("66", "L2", "YT1", "M002", 35m, 3);
        var da = new FYLY_OLD.da费用来源刷卡();

        Assert.Equal(2, da.fn查询费用来源汇总(2031, 5, "66", false).Tables[0].Rows.Count);
        DataRow r = Assert.Single(da.fn查询费用来源汇总(2031, 5, "66", true).Tables[0].Rows.Cast<DataRow>());
        Assert.Equal(15m, Convert.ToDecimal(r["待刷卡金额"]));
        Assert.Equal(new[] { a }, fnID(da.fn查询待刷卡材料("66")));
        // This detail query has no use filter; the arguments select source L2 and May 2031, giving
        // the swiped b.
        Assert.Equal(new[] { b }, fnID(da.fn查询消耗明细("66", true, "L2", true, 2031, 5, false, DateTime.Today, false, DateTime.Today, false, "", false, false)));

        // The old confirm takes no user. Passing true sets 是否已打印领料凭证 along with 刷卡时间.
        da.fn确认料单刷卡(fn料单表(a), true);
        DataTable t = f.Sql("SELECT 是否已打印领料凭证, 刷卡时间 FROM 材料单据 WHERE ID = @p0", a);
        Assert.True(Convert.ToBoolean(t.Rows[0]["是否已打印领料凭证"]));
        Assert.NotEqual(DBNull.Value, t.Rows[0]["刷卡时间"]);
        da.fn退回料单刷卡(fn料单表(b), false);
        Assert.Equal(2, fn状态(b));
    }

    [Fact]
    public void 直领物资_部门直领物资保存查询与权限()
    {
        // The re-query below joins in names, so seed data must give M001 the name 安全帽 and
        // department 02 the name 机电二队.
        var da = new daZLA直领物资();
        var ds = new DataZLA部门直领物资();
        da.fn查询部门直领物资(ds, "02");
        Assert.Empty(ds.ZLA部门直领物资.Rows);
        Assert.False(da.fn查询部门直领物资是否已存在(true, "02", true, "M001"));
        DataRow r = ds.ZLA部门直领物资.NewRow();
        r["部门编码"] = "02"; r["材料编码"] = "M001"; r["日限量"] = 2m; r["操作人"] = "admin"; r["操作时间"] = DateTime.Now;
        ds.ZLA部门直领物资.Rows.Add(r);
        Assert.True(da.fn保存部门直领物资(ds.ZLA部门直领物资, true));

        var ds2 = new DataZLA部门直领物资();
        da.fn查询部门直领物资(ds2, "02");
        DataRow q = Assert.Single(ds2.ZLA部门直领物资.Rows.Cast<DataRow>());
        Assert.Equal("安全帽", q["材料名称"]);
        Assert.Equal("机电二队", q["部门名称"]);
        Assert.True(da.fn查询部门直领物资是否已存在(true, "02", true, "M001"));
        Assert.False(da.fn查询部门直领物资是否已存在(true, "02", true, "M002"));
        // A false first flag skips the department filter, so M001 is found with a null department.
        Assert.True(da.fn查询部门直领物资是否已存在(false, null, true, "M001"));

        q["日限量"] = 5m;
        da.fn保存部门直领物资(ds2.ZLA部门直领物资, false);
        Assert.Equal(5m, Convert.ToDecimal(f.Db.GetScalarBySql("SELECT 日限量 FROM ZLA部门直领物资 WHERE 部门编码 = '02' AND 材料编码 = 'M001'")));
        // A deleted row is removed on save, so the check on department 02 alone then finds
        // nothing.
        ds2.ZLA部门直领物资.Rows[0].Delete();
        da.fn保存部门直领物资(ds2.ZLA部门直领物资, true);
        Assert.False(da.fn查询部门直领物资是否已存在(true, "02", false, null));

        // Depends on the seed's 用户部门 rows: admin has department 02 but not 61.
        Assert.True(da.fn用户是否有部门权限("02", "admin"));
        Assert.False(da.fn用户是否有部门权限("61", "admin"));
    }

    [Fact]
    public void 直领物资_保存与按禁用查询()
    {
        var da = new daZLA直领物资();
        var ds = new DataZLA直领物资();
        da.fn查询直领物资(ds, "", "", "", true);
        Assert.Empty(ds.ZLA直领物资.Rows);
        DataTable t = ds.ZLA直领物资;
        foreach (var (材料, 禁用) in new[] { ("M601", false), ("M003", true) })
        {
            DataRow r = t.NewRow();
            r["材料编码"] = 材料; r["日限量"] = 3m; r["禁用"] = 禁用; r["操作人"] = "admin";
            t.Rows.Add(r);
        }
        // M601 is saved enabled and M003 disabled so the two query methods can be told apart.
        Assert.True(da.fn保存直领物资(t, true));

        // Fills a fresh dataset through the given call and returns the material codes sorted, so
        // the query's own order is not tested.
        Func<Action<DataZLA直领物资>, string[]> 查 = a =>
        {
            var d = new DataZLA直领物资();
            a(d);
            return d.ZLA直领物资.Rows.Cast<DataRow>().Select(x => Convert.ToString(x["材料编码"])).OrderBy(x => x).ToArray();
        };
        // The last flag means different things in the two methods. In fn查询直领物资, true returns both
        // rows and false only enabled ones. In fn直领物资查询, true returns only disabled rows and false
        // both.
        Assert.Equal(new[] { "M003", "M601" }, 查(d => da.fn查询直领物资(d, "", "", "", true)));
        Assert.Equal(new[] { "M601" }, 查(d => da.fn查询直领物资(d, "", "", "", false)));
        Assert.Equal(new[] { "M003" }, 查(d => da.fn直领物资查询(d, "", "", "", true)));
        Assert.Equal(new[] { "M003", "M601" }, 查(d => da.fn直领物资查询(d, "", "", "", false)));
        Assert.Equal(new[] { "M601" }, 查(d => da.fn查询直领物资(d, "S", "手套", "D型", true)));
        Assert.Empty(查(d => da.fn查询直领物资(d, "", "手套", "A型", true)));

        var ds2 = new DataZLA直领物资();
        // Querying enabled rows by name returns just M601, so Rows[0] is the row disabled next.
        da.fn查询直领物资(ds2, "", "手套", "", false);
        ds2.ZLA直领物资.Rows[0]["禁用"] = true;
        da.fn保存直领物资(ds2.ZLA直领物资, false);
        // With M601 disabled no enabled row is left, and the disabled-only query returns both.
        Assert.Empty(查(d => da.fn查询直领物资(d, "", "", "", false)));
        Assert.Equal(new[] { "M003", "M601" }, 查(d => da.fn直领物资查询(d, "", "", "", true)));
    }
}
