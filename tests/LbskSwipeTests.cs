/*
 * Exercises the labour-protection card-swipe data access: listing what an employee may draw,
 * confirming and cancelling swipes, the money and goods ledgers, balances, top-up status, the
 * goods list and the picker queries. Each test seeds its own rows through the helpers, which all
 * run parameterised SQL through the shared DbFixture. It then calls one da class and checks the
 * returned tables or the database afterwards. The fixture database is shared by every test in the
 * class, so tests use their own codes (SW04, S06, GZ08 and so on) and filter on them. Names such
 * as department 02's, and material names, units and prices, come from rows already in the
 * database.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using DorleNix.Common.BELNEREN.LBSK;
using DorleNix.Common.BELNEREN.LBSK.Select;
using DorleNix.DataAccess.BELNEREN.LBSK;
using DorleNix.DataAccess.BELNEREN.LBSK.Select;
using Xunit;

/// <summary>
/// 劳保刷卡、台账、结余、充值状态、劳保物资与选择窗体。每个测试用自己的职工、部门与工种编码。
/// </summary>
public class LbskSwipeTests : IClassFixture<DbFixture>
{
    /// <summary>
    /// Shared by every test in the class through IClassFixture; Sql and Scalar on it run against
    /// the one test database.
    /// </summary>
    private readonly DbFixture f;
    public LbskSwipeTests(DbFixture f) { this.f = f; }

    /// <summary>
    /// Passed for every date argument whose enabling flag is false.
    /// </summary>
    private static readonly DateTime d0 = DateTime.MinValue;
    /// <summary>
    /// Same call as Q; used where the returned table is not needed, such as inserts and updates.
    /// </summary>
    private void X(string sql, params object[] v) { f.Sql(sql, v); }
    private DataTable Q(string sql, params object[] v) { return f.Sql(sql, v); }
    /// <summary>fn职工数据源 的文本把拼音放在 '%@1%' 里；以参数 @p0 代入。</summary>
    private DataTable Q源(string sql, string v_拼音) { return Q(sql.Replace("'%@1%'", "'%' + @p0 + '%'"), v_拼音); }
    private static decimal D(object v) { return Convert.ToDecimal(v); }
    /// <summary>
    /// Values are read through ToString in row order, so a DBNull cell becomes an empty string; the
    /// ledger checks rely on this to match "" for rows without a slip.
    /// </summary>
    private static string[] C(DataTable t, string v_列) { return t.Rows.Cast<DataRow>().Select(r => r[v_列].ToString()).ToArray(); }
    private static decimal[] N(DataTable t, string v_列) { return t.Rows.Cast<DataRow>().Select(r => D(r[v_列])).ToArray(); }
    /// <summary>
    /// Single throws on zero or several rows, so One also asserts that exactly one row came back.
    /// </summary>
    private static DataRow One(DataTable t) { return t.Rows.Cast<DataRow>().Single(); }

    private void fn职工(string v_编码, string v_拼音, string v_部门, string v_工种)
    {
        // The name is always "职工" plus the code, which the name lookups later compare against;
        // every employee is inserted as on post.
        X("INSERT INTO 职工 (职工编码, 职工姓名, 拼音, 在册部门, 劳保工种, 是否在岗) VALUES (@p0, @p1, @p2, @p3, @p4, 1)", v_编码, "职工" + v_编码, v_拼音, v_部门, v_工种);
    }
    private void fn部门(string v_编码, string v_拼音, int v_级别, string v_上级, int v_是否核算)
    {
        // Always a leaf and not disabled; 级别 and 上级 let a test hang a child department under an
        // existing one, as the cost-department test does.
        X("INSERT INTO 部门 (部门编码, 部门名称, 拼音, 级别, 上级, 末级, 禁用, 是否核算) VALUES (@p0, @p1, @p2, @p3, @p4, 1, 0, @p5)", v_编码, "部门" + v_编码, v_拼音, v_级别, v_上级, v_是否核算);
    }
    /// <summary>部门 S{n}（拼音 BM{n}X）、工种 GZ{n}（查询码 CX{n}G）和职工 SW{n}（拼音 ZG{n}）。</summary>
    private void fn人员(string n)
    {
        // Top-level department (level 1, empty parent) marked for cost accounting, so its costs
        // stay with it.
        fn部门("S" + n, "BM" + n + "X", 1, "", 1);
        // 查询码 differs from the code on purpose, so fn部门与工种 can tell that the query code column was
        // read.
        X("INSERT INTO LBB劳保工种 (序号, 劳保工种编码, 劳保工种名称, 查询码, 禁用) VALUES (9, @p0, @p1, @p2, 0)", "GZ" + n, "工种" + n, "CX" + n + "G");
        fn职工("SW" + n, "ZG" + n, "S" + n, "GZ" + n);
    }
    /// <summary>
    /// The decimal-only overload writes the money balance; the three-argument one below writes a
    /// goods balance for one material.
    /// </summary>
    private void fn结存(string v_职工, decimal v_金额) { X("INSERT INTO LBB劳保金额结存 (职工编码, 结存金额) VALUES (@p0, @p1)", v_职工, v_金额); }
    private void fn结存(string v_职工, string v_材料, decimal v_数量) { X("INSERT INTO LBB劳保物资结存 (职工编码, 材料编码, 结存数量) VALUES (@p0, @p1, @p2)", v_职工, v_材料, v_数量); }
    /// <summary>台账行：出入类型 1 充值（类型 10）、2 消耗（类型 20）；所属日期取操作时间；材料为 null 时写金额台账。</summary>
    private void fn台账(string v_职工, string v_材料, int v_出入, decimal v_数, string v_时间, object v_单据ID = null)
    {
        // Any value other than 1 is written as consumption, type "20".
        string v_类型 = v_出入 == 1 ? "10" : "20";
        // The invariant culture keeps the literal test timestamps parsing the same way whatever
        // the machine's culture is.
        DateTime v_t = DateTime.Parse(v_时间, CultureInfo.InvariantCulture);
        // Both inserts hard-code labour type GZ01 and operator admin, and reuse the parsed time
        // for both the cycle date and the operation time.
        if (v_材料 == null)
            X("INSERT INTO LBB劳保金额台账 (类型, 职工编码, 劳保工种, 充值周期所属日期, 金额, 出入类型, 操作员, 操作时间) VALUES (@p0, @p1, 'GZ01', @p2, @p3, @p4, 'admin', @p2)", v_类型, v_职工, v_t, v_数, v_出入);
        else
            X("INSERT INTO LBB劳保物资台账 (类型, 职工编码, 劳保工种, 材料编码, 是否受限物资, 充值周期所属日期, 数量, 出入类型, 操作员, 操作时间, 材料单据_ID) VALUES (@p0, @p1, 'GZ01', @p2, 1, @p3, @p4, @p5, 'admin', @p3, @p6)", v_类型, v_职工, v_材料, v_t, v_数, v_出入, v_单据ID);
    }
    /// <summary>劳保刷卡单据；状态 4（已发放）时实际数量、金额同计划，发放日期取录入时间。返回 ID。</summary>
    private object fn单据(string v_编号, string v_部门, string v_职工, string v_材料, decimal v_数量, decimal v_金额, int v_状态, string v_时间)
    {
        // Only state 4 counts as issued; for any other state the actual quantity, actual amount
        // and issue date are null and 记帐标志 is 0.
        bool v_发放 = v_状态 == 4;
        DateTime v_t = DateTime.Parse(v_时间, CultureInfo.InvariantCulture);
        // 数据来源 is fixed to '劳保刷卡', the same source the swipe code writes, so the queries under
        // test pick these slips up.
        X("INSERT INTO 材料单据 (单据编号, 部门编码, 职工编码, 费用编码, 计划数量, 计划金额, 实际数量, 实际金额, 料单状态, 记帐标志, 数据来源, 是否限量, 录入人, 录入时间, 发放日期) "
            + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, '劳保刷卡', 1, 'admin', @p10, @p11)",
            v_编号, v_部门, v_职工, v_材料, v_数量, v_金额, v_发放 ? v_数量 : null, v_发放 ? v_金额 : null, v_状态, v_发放 ? 1 : 0, v_t, v_发放 ? v_t : null);
        // The ID is found by slip number, so each test gives its slips distinct numbers.
        return f.Scalar("SELECT ID FROM 材料单据 WHERE 单据编号 = @p0", v_编号);
    }
    /// <summary>各结余/状态类的 fn查询部门 与 fn查询劳保工种 读出 fn人员(n) 建的部门和工种。</summary>
    private static void fn部门与工种(Action<Data部门> v_部门, Action<Data劳保工种> v_工种, string n)
    {
        // Takes the query methods as delegates, so one check covers the four balance and status
        // classes. The department is checked by code and the labour type by the query code fn人员
        // gave it.
        Data部门 bm = new Data部门();
        v_部门(bm);
        Assert.Contains("S" + n, C(bm.部门, "部门编码"));
        Data劳保工种 gz = new Data劳保工种();
        v_工种(gz);
        Assert.Contains("CX" + n + "G", C(gz.LBB劳保工种, "查询码"));
    }

    [Fact]
    public void 刷卡打印参数_读取config()
    {
        // Changes the existing config row in place; the assertion expects '1' to read as true.
        X("UPDATE config SET 参数值 = '1' WHERE 参数 = '触摸屏劳保刷卡是否打印凭证'");
        Assert.True(new da劳保刷卡().fn查询参数_触摸屏劳保刷卡是否打印凭证());
    }

    [Fact]
    public void 劳保刷卡_列表确认撤销()
    {
        // Department 02 is not inserted here; it already exists in the database and is an
        // accounting department named 机电二队, as asserted below.
        fn职工("SW01", "ZG01", "02", "GZ01");
        fn结存("SW01", 210m);
        fn结存("SW01", "M002", 3m);
        da劳保刷卡 da = new da劳保刷卡();
        Data劳保刷卡_申请凭证 ds = new Data劳保刷卡_申请凭证();
        // With nothing swiped yet, 210 is all available and nothing is occupied.
        da.fn查询劳保待领物资列表(ds, "SW01", out decimal v_占用, out decimal v_账户);
        Assert.Equal(new[] { 210m, 0m }, new[] { v_账户, v_占用 });
        DataTable t = ds.申请凭证;
        // 受限物资按物资结存领取（限量），不受限物资用账户金额购买（210 / 25 取整 8）。
        Assert.Equal(new[] { "M002", "M001" }, C(t, "材料编码"));
        Assert.Equal(new[] { true, false }, t.Rows.Cast<DataRow>().Select(r => Pub.ConvertEx.ToBoolean(r["是否限量"])).ToArray());
        // Worked numbers: M002 can be drawn up to its goods balance of 3; M001 gets floor(210 /
        // 25) = 8.
        Assert.Equal(new[] { 3m, 8m }, N(t, "可领数量"));
        Assert.Equal(new[] { "K01", "K01" }, C(t, "仓库编码"));

        // Row 0 is restricted M002 (2 of 3 units, 240 at 120 each); row 1 is M001 (3 × 25 = 75),
        // paid from the 210 account.
        t.Rows[0]["申请数量"] = 2m; t.Rows[0]["申请金额"] = 240m;
        t.Rows[1]["申请数量"] = 3m; t.Rows[1]["申请金额"] = 75m;
        // The 210 and 0 passed are the account and occupied values shown when the list was read; a
        // later call passes the same values after they have gone stale.
        da.fn确认劳保刷卡(ds, 210m, 0m, "SW01", "02", "admin", out string v_核算部门, out string v_核算部门名称);
        Assert.Equal(new[] { "02", "机电二队" }, new[] { v_核算部门, v_核算部门名称 });
        // Sorted by material descending, so M002 comes first, the same order as the list rows.
        DataTable dj = Q("SELECT 单据编号, 计划数量, 计划金额, 料单状态, 记帐标志, 部门编码 FROM 材料单据 WHERE 职工编码 = 'SW01' AND 数据来源 = '劳保刷卡' ORDER BY 费用编码 DESC");
        // Confirming writes each new slip number back into its list row, in the same order.
        Assert.Equal(C(t, "单据编号"), C(dj, "单据编号"));
        Assert.StartsWith("LBSK", dj.Rows[0][0].ToString());
        // Each list row gets its own slip, so the two numbers differ.
        Assert.NotEqual(dj.Rows[0][0], dj.Rows[1][0]);
        Assert.Equal(new[] { 2m, 3m }, N(dj, "计划数量"));
        Assert.Equal(new[] { 240m, 75m }, N(dj, "计划金额"));
        // State 3 is what a swiped but not yet issued slip carries (the ledger test shows it as
        // 已刷卡未发放).
        Assert.Equal(new[] { "3", "3" }, C(dj, "料单状态"));
        Assert.Equal(new[] { "02", "02" }, C(dj, "部门编码"));

        // 已刷卡未发放的单据占用结存数量和账户金额。
        Data劳保刷卡_申请凭证 ds2 = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds2, "SW01", out v_占用, out v_账户);
        // Only the money-bought M001 slip holds account money: 75. The 240 on restricted M002
        // draws on goods, not money.
        Assert.Equal(75m, v_占用);
        Assert.Equal(new[] { 2m, 3m }, N(ds2.申请凭证, "占用数量"));
        // Worked numbers: M002 3 − 2 = 1; M001 floor((210 − 75) / 25) = floor(5.4) = 5.
        Assert.Equal(new[] { 1m, 5m }, N(ds2.申请凭证, "可领数量"));

        // 显示后已变化的列表被拒绝，不写单据。
        Exception ex = Assert.ThrowsAny<Exception>(() => da.fn确认劳保刷卡(ds, 210m, 0m, "SW01", "02", "admin", out _, out _));
        Assert.Contains("数据已在其他地方修改", ex.Message);
        // Still the two slips from the first confirm; the rejected call added none.
        Assert.Equal(2, Q("SELECT ID FROM 材料单据 WHERE 职工编码 = 'SW01'").Rows.Count);

        // 撤销时数据库出错（连不上）：错误报给调用方，单据都还在。
        string v_连接 = Pub.DataAccessBase.DataBase.ConnectionString;
        // The database path sits in a new GUID-named folder under the temp directory, which does
        // not exist, so the cancel call fails. The finally block restores the connection for the
        // rest of the tests.
        Pub.DataAccessBase.DataBase.ConnectionString = "Data Source=" + System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), "无.db");
        try { Assert.ThrowsAny<Exception>(() => da.fn撤销劳保刷卡(ds)); }
        finally { Pub.DataAccessBase.DataBase.ConnectionString = v_连接; }
        Assert.Equal(2, Q("SELECT ID FROM 材料单据 WHERE 职工编码 = 'SW01'").Rows.Count);

        // 撤销只删除未记帐的刷卡单据。
        X("UPDATE 材料单据 SET 记帐标志 = 1 WHERE 职工编码 = 'SW01' AND 费用编码 = 'M001'");
        da.fn撤销劳保刷卡(ds);
        // Only the unbooked M002 slip was deleted.
        Assert.Equal(new[] { "M001" }, C(Q("SELECT 费用编码 FROM 材料单据 WHERE 职工编码 = 'SW01'"), "费用编码"));
    }

    [Fact]
    public void 劳保刷卡_超出结存或余额时整单回滚()
    {
        fn职工("SW02", "ZG02", "01", "GZ01");
        // Money 50 and one unit of M002 are all this employee has.
        fn结存("SW02", 50m);
        fn结存("SW02", "M002", 1m);
        da劳保刷卡 da = new da劳保刷卡();
        Data劳保刷卡_申请凭证 ds = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds, "SW02", out decimal v_占用, out decimal v_账户);
        DataTable t = ds.申请凭证;

        // Row 0 fits (1 of 1 M002). Row 1 needs 3 × 25 = 75 of account money against 50, so the
        // whole confirm fails.
        t.Rows[0]["申请数量"] = 1m; t.Rows[0]["申请金额"] = 120m;
        t.Rows[1]["申请数量"] = 3m; t.Rows[1]["申请金额"] = 75m;
        Exception ex = Assert.ThrowsAny<Exception>(() => da.fn确认劳保刷卡(ds, v_账户, v_占用, "SW02", "01", "admin", out _, out _));
        Assert.Contains("余额不足", ex.Message);

        // Now M002 asks for 2 of 1. M001 asks for 0, so money is no longer the failing check.
        t.Rows[0]["申请数量"] = 2m; t.Rows[1]["申请数量"] = 0m;
        ex = Assert.ThrowsAny<Exception>(() => da.fn确认劳保刷卡(ds, v_账户, v_占用, "SW02", "01", "admin", out _, out _));
        Assert.Contains("可领数量不足", ex.Message);
        // 第一行已写的单据随整单回滚。
        Assert.Empty(Q("SELECT ID FROM 材料单据 WHERE 职工编码 = 'SW02'").Rows);
    }

    [Fact]
    public void 劳保刷卡_费用记到上级核算部门()
    {
        // Level-2 child of 02 with 是否核算 0, so it is not an accounting department itself.
        fn部门("0201", "JDEDYB", 2, "02", 0);
        fn职工("SW03", "ZG03", "0201", "GZ01");
        fn结存("SW03", 100m);
        da劳保刷卡 da = new da劳保刷卡();
        Data劳保刷卡_申请凭证 ds = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds, "SW03", out decimal v_占用, out decimal v_账户);
        // No goods balance rows for this employee, so no restricted material is offered; only
        // M001, bought with money, appears.
        Assert.Equal(new[] { "M001" }, C(ds.申请凭证, "材料编码"));
        ds.申请凭证.Rows[0]["申请数量"] = 1m; ds.申请凭证.Rows[0]["申请金额"] = 25m;
        da.fn确认劳保刷卡(ds, v_账户, v_占用, "SW03", "0201", "admin", out string v_部门, out string v_名称);
        // The cost goes up to the parent accounting department, 02, not the employee's own 0201.
        Assert.Equal(new[] { "02", "机电二队" }, new[] { v_部门, v_名称 });
        // The slip itself is stored under 02 as well.
        Assert.Equal("02", Q("SELECT 部门编码 FROM 材料单据 WHERE 职工编码 = 'SW03'").Rows[0][0]);
    }

    [Fact]
    public void 劳保刷卡_台账与结存查询()
    {
        fn人员("04");
        // Money ledger: a top-up of 100 in one month and a consumption of 30 in the next.
        fn台账("SW04", null, 1, 100, "2024-03-05 10:00:00");
        fn台账("SW04", null, 2, 30, "2024-04-10 15:00:00");
        // T4-1 is issued (state 4); T4-2 below stays swiped but not issued (state 3).
        object v_单据ID = fn单据("T4-1", "S04", "SW04", "M002", 2, 240, 4, "2024-04-10 15:00:00");
        fn单据("T4-2", "S04", "SW04", "M002", 1, 120, 3, "2024-04-12 09:00:00");
        fn台账("SW04", "M002", 1, 5.5m, "2024-03-05 10:00:00");
        // This consumption row is linked to T4-1, so the ledger can show that slip's number and
        // state.
        fn台账("SW04", "M002", 2, 2, "2024-04-10 15:00:00", v_单据ID);
        // Balances are written directly and are not worked out from the ledger rows above.
        fn结存("SW04", "M002", 3m);
        fn结存("SW04", 70m);
        da劳保刷卡 da = new da劳保刷卡();

        // Filtered by department and by the year and month of the top-up, so the one row holds the
        // 100 and no consumption.
        DataRow je = One(da.fn查询金额台账(false, "", true, "S04", true, 2024, 3, false, d0, false, d0).Tables[0]);
        Assert.Equal(new object[] { 100m, 0m, "2024年3月" }, new object[] { D(je["充值"]), D(je["消耗"]), je["充值周期年月"] });
        DateTime v_日 = new DateTime(2024, 4, 10);
        // Start and end are the same day, and the 30 consumption at 15:00 on that day is still
        // included.
        Assert.Equal(30m, D(One(da.fn查询金额台账(true, "SW04", false, "", false, 0, 0, true, v_日, true, v_日).Tables[0])["消耗"]));

        // 全部：先列已刷卡未发放的单据，再列台账行。
        DataTable wz = da.fn查询物资台账(true, "SW04", false, "", true, false, false, true, "M002", false, "", false, 0, 0, false, d0, false, d0).Tables[0];
        // The top-up row has no slip, so its state is empty; the consumption row takes 已发放 from
        // its linked slip T4-1.
        Assert.Equal(new[] { "已刷卡未发放", "", "已发放" }, C(wz, "单据状态"));
        // 1 is T4-2's planned quantity; 2 is the consumption linked to T4-1.
        Assert.Equal(new[] { 1m, 0m, 2m }, N(wz, "消耗"));
        Assert.Equal(new[] { 0m, 5.5m, 0m }, N(wz, "充值"));
        // The flag after the all-states one limits the result to unissued slips, leaving T4-2.
        wz = da.fn查询物资台账(false, "", true, "S04", false, true, false, false, "", false, "", false, 0, 0, false, d0, false, d0).Tables[0];
        Assert.Equal(new[] { "T4-2" }, C(wz, "单据编号"));
        // The next flag limits it to issued slips, leaving T4-1.
        wz = da.fn查询物资台账(true, "SW04", false, "", false, false, true, false, "", false, "", false, 0, 0, false, d0, false, d0).Tables[0];
        Assert.Equal(new[] { "T4-1" }, C(wz, "单据编号"));

        DataRow jc = One(da.fn查询物资结存(false, "", true, "S04", false, "", false, "").Tables[0]);
        // Worked number: 3 units left × 120 per unit of M002 = 360.
        Assert.Equal(new object[] { "SW04", 3m, 360m }, new object[] { jc["职工编码"], D(jc["结存数量"]), D(jc["计划金额"]) });
        // An unknown material code in the enabled material filter leaves no rows.
        Assert.Empty(da.fn查询物资结存(true, "SW04", false, "", false, "", true, "XYZ").Tables[0].Rows);
        Assert.Equal(70m, D(One(da.fn查询金额结存(true, "SW04", true, "S04").Tables[0])["结存金额"]));
    }

    [Fact]
    public void 劳保物资_查询保存判重()
    {
        da劳保物资 da = new da劳保物资();
        Data劳保物资 ds = new Data劳保物资();
        da.fn查询所有劳保物资(ds);
        // M001 and M002 are the labour goods already in the database.
        Assert.Equal(new[] { "M001", "M002" }, C(ds.物料, "材料编码"));
        Data劳保物资 ds受限 = new Data劳保物资();
        // The text "工作" together with the restricted-only flag matches just M002.
        da.fn查询指定劳保物资(ds受限, false, "", true, "工作", false, "", false, "", true, false, false, true, false, "");
        Assert.Equal(new[] { "M002" }, C(ds受限.物料, "材料编码"));
        Data劳保物资 ds无 = new Data劳保物资();
        // This flag combination matches no labour goods.
        da.fn查询指定劳保物资(ds无, false, "", false, "", false, "", false, "", false, false, true, true, false, "");
        Assert.Empty(ds无.物料.Rows);

        // M003 is a material that is not yet a labour good.
        Assert.False(da.fn判断劳保物资是否重复("M003"));
        DataRow r新 = ds.物料.NewRow();
        r新["材料编码"] = "M003"; r新["受限"] = true; r新["禁用"] = false; r新["备注"] = "新增";
        ds.物料.Rows.Add(r新);
        // The row is in the Added state, so saving inserts it, with its remark.
        da.fn保存(ds.物料);
        Assert.True(da.fn判断劳保物资是否重复("M003"));
        Assert.Equal("新增", Q("SELECT 备注 FROM LBB劳保物资 WHERE 材料编码 = 'M003'").Rows[0][0]);

        da.fn获取材料信息("M003", out string[] v_信息);
        // Spec and unit of M003, in that order.
        Assert.Equal(new[] { "C型", "双" }, v_信息);
        da.fn获取材料信息("NONE", out v_信息);
        // An unknown code gives an array of two nulls.
        Assert.Equal(new string[2], v_信息);
    }

    [Fact]
    public void 劳保物资结余_查询()
    {
        fn人员("06");
        fn结存("SW06", "M001", 2m);
        fn结存("SW06", "M003", 4.5m);
        da劳保物资结余 da = new da劳保物资结余();
        Data劳保物资结余 ds = new Data劳保物资结余();
        da.fn根据部门查询(ds, "S06");
        // Sorted before comparing, because the query's row order is not being tested.
        Assert.Equal(new[] { 2m, 4.5m }, N(ds.LBB劳保物资结存, "结存数量").OrderBy(x => x).ToArray());
        ds = new Data劳保物资结余();
        da.fn根据劳保工种查询(ds, "GZ06");
        Assert.Equal(2, ds.LBB劳保物资结存.Rows.Count);

        ds = new Data劳保物资结余();
        // The enabled filters match department pinyin BM06, query code CX06 and part of the
        // employee pinyin ("ZG0"). The last one, with "4", keeps the 4.5 row and drops the 2.
        da.fn高级查询职工(ds, true, "BM06", true, "CX06", false, "", false, "", true, "ZG0", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", true, "4");
        DataRow r = One(ds.LBB劳保物资结存);
        Assert.Equal(new object[] { "SW06", "M003", "胶靴", 4.5m }, new object[] { r["职工编码"], r["材料编码"], r["材料名称"], D(r["结存数量"]) });

        fn部门与工种(da.fn查询部门, da.fn查询劳保工种, "06");
        Assert.Contains("SW06", C(Q(da.fn职工数据源()), "职工编码"));
        // Element 2 of the five-item array is skipped and not checked.
        Assert.Equal(new[] { "M003", "胶靴", "C型", "双" }, da.fn根据材料编码设置材料信息("M003").Where((s, i) => i != 2).ToArray());
        // An unknown code gives five nulls.
        Assert.Equal(new string[5], da.fn根据材料编码设置材料信息("NONE"));
    }

    [Fact]
    public void 劳保金额结余_查询()
    {
        fn人员("07");
        // A second employee in the same department and job, with no money balance row.
        fn职工("SW71", "ZG071", "S07", "GZ07");
        fn结存("SW07", 88.45m);
        da劳保金额结余 da = new da劳保金额结余();
        Data劳保金额结余 ds = new Data劳保金额结余();
        da.fn根据部门查询(ds, "S07");
        // Only employees with a balance row appear here, so SW71 is left out.
        Assert.Equal(new[] { "SW07" }, C(ds.LBB劳保金额结存, "职工编码"));
        ds = new Data劳保金额结余();
        da.fn根据劳保工种查询(ds, "GZ07");
        Assert.Equal(new[] { 88.45m }, N(ds.LBB劳保金额结存, "结存金额"));

        ds = new Data劳保金额结余();
        da.fn高级查询职工(ds, true, "BM07", true, "CX07", false, "", false, "", true, "ZG07", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "");
        Assert.Equal(new[] { "SW07" }, C(ds.LBB劳保金额结存, "职工编码"));

        fn部门与工种(da.fn查询部门, da.fn查询劳保工种, "07");
        // 没有结存行的职工余额为 0。
        DataRow[] v_源 = Q(da.fn职工数据源()).Select("部门编码 = 'S07'", "职工编码");
        // Sorted by code: SW07 has 88.45; SW71 has no balance row and shows 0.
        Assert.Equal(new[] { 88.45m, 0m }, v_源.Select(x => D(x["余额"])).ToArray());
    }

    [Fact]
    public void 劳保金额充值状态_查询()
    {
        fn人员("08");
        // Cycle 1 (60) is enabled; cycle 12 (300) below is disabled, and both have status rows for
        // SW08.
        X("INSERT INTO LBB劳保工种金额充值周期 (劳保工种编码, 充值周期, 充值金额, 开始使用日期, 禁用) VALUES ('GZ08', 1, 60, '2024-01-01', 0)");
        X("INSERT INTO LBB劳保工种金额充值周期 (劳保工种编码, 充值周期, 充值金额, 开始使用日期, 禁用) VALUES ('GZ08', 12, 300, '2024-01-01', 1)");
        X("INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期) VALUES ('SW08', 1, '2024-05-01')");
        X("INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期) VALUES ('SW08', 12, '2024-01-01')");
        da劳保金额充值状态 da = new da劳保金额充值状态();
        Data劳保金额充值状态 ds = new Data劳保金额充值状态();
        da.fn根据部门查询(ds, "S08");
        // By department, both cycles appear whether or not they are disabled.
        Assert.Equal(new[] { 60m, 300m }, N(ds.LBB劳保金额充值状态, "充值金额").OrderBy(x => x).ToArray());
        ds = new Data劳保金额充值状态();
        da.fn根据劳保工种查询(ds, "GZ08");
        Assert.Equal(2, ds.LBB劳保金额充值状态.Rows.Count);

        ds = new Data劳保金额充值状态();
        // With the final disabled flag false, the filters leave the one enabled cycle-1 row and
        // its latest top-up date.
        da.fn高级查询职工(ds, true, "BM08", true, "CX08", false, "", false, "", true, "ZG08", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", true, "6", false, d0, false, d0, false, d0, false, d0, false);
        DataRow r = One(ds.LBB劳保金额充值状态);
        Assert.Equal(new object[] { "1", new DateTime(2024, 5, 1) }, new object[] { r["充值周期"].ToString(), Convert.ToDateTime(r["最新充值日期"]) });
        // 禁用的周期只在要求禁用时出现。
        ds = new Data劳保金额充值状态();
        da.fn高级查询职工(ds, false, "", false, "", true, "SW08", false, "", false, "", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, d0, false, d0, false, d0, false, d0, true);
        Assert.Equal(new[] { 300m }, N(ds.LBB劳保金额充值状态, "充值金额"));

        fn部门与工种(da.fn查询部门, da.fn查询劳保工种, "08");
        // The employee source is run through Q源 with the pinyin bound as a parameter.
        Assert.Equal(new[] { "SW08" }, C(Q源(da.fn职工数据源(), "ZG08"), "职工编码"));
    }

    [Fact]
    public void 劳保物资充值状态_查询()
    {
        fn人员("09");
        // M002 is quantity-limited on a 6-month cycle with remark 半年; M001 is not limited and runs
        // on a 12-month cycle.
        X("INSERT INTO LBB劳保工种物资充值周期 (劳保工种编码, 材料编码, 是否限量, 充值周期, 充值数量, 开始使用日期, 禁用, 备注) VALUES ('GZ09', 'M002', 1, 6, 2, '2024-01-01', 0, '半年')");
        X("INSERT INTO LBB劳保工种物资充值周期 (劳保工种编码, 材料编码, 是否限量, 充值周期, 充值数量, 开始使用日期, 禁用, 备注) VALUES ('GZ09', 'M001', 0, 12, 1, '2024-01-01', 0, '一年')");
        X("INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期) VALUES ('SW09', 'M002', '2024-07-01')");
        X("INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期) VALUES ('SW09', 'M001', '2024-01-01')");
        da劳保物资充值状态 da = new da劳保物资充值状态();
        Data劳保物资充值状态 ds = new Data劳保物资充值状态();
        da.fn根据部门查询(ds, "S09");
        Assert.Equal(2, ds.LBB劳保物资充值状态.Rows.Count);
        ds = new Data劳保物资充值状态();
        da.fn根据劳保工种查询(ds, "GZ09");
        Assert.Equal(new[] { "M001", "M002" }, C(ds.LBB劳保物资充值状态, "材料编码").OrderBy(x => x).ToArray());

        // 劳保工种按工种（LBB劳保工种）的查询码过滤；是否限量与禁用总是参与过滤。
        ds = new Data劳保物资充值状态();
        da.fn高级查询职工(ds, true, "BM09", true, "CX09", false, "", false, "", true, "ZG09", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "",
            true, "2", false, d0, false, d0, false, d0, false, d0, true, "半", true, false);
        DataRow r = One(ds.LBB劳保物资充值状态);
        // The remark filter "半" together with the limited flag leaves only M002.
        Assert.Equal(new object[] { "M002", "工作服", 2m }, new object[] { r["材料编码"], r["材料名称"], D(r["充值数量"]) });
        ds = new Data劳保物资充值状态();
        da.fn高级查询职工(ds, false, "", true, "CX09", false, "", false, "", false, "", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "",
            false, "", false, d0, false, d0, false, d0, false, d0, false, "", false, false);
        // With 是否限量 false, the unlimited M001 row is the only one left for the job.
        Assert.Equal(new[] { "M001" }, C(ds.LBB劳保物资充值状态, "材料编码"));

        fn部门与工种(da.fn查询部门, da.fn查询劳保工种, "09");
        Assert.Equal(new[] { "SW09" }, C(Q源(da.fn职工数据源(), "ZG09"), "职工编码"));
        Assert.Equal(new[] { "M002", "工作服", "B型", "套" }, da.fn根据材料编码设置材料信息("M002").Where((s, i) => i != 2).ToArray());
    }

    [Fact]
    public void 劳保金额台账_期初明细合计()
    {
        fn职工("SW10", "ZG10", "01", "GZ01");
        // The balance row matches the ledger below: 100 + 100 − 70 − 5 = 125 would be the total,
        // but only rows up to the period end count toward the 130 closing figure (200 − 70).
        fn结存("SW10", 130m);
        fn台账("SW10", null, 1, 100, "2024-01-02");
        fn台账("SW10", null, 1, 100, "2024-02-02");
        // Consumption late on the last day of the period; the 5 below falls after the period and
        // is left out.
        fn台账("SW10", null, 2, 70, "2024-02-29 18:00:00");
        fn台账("SW10", null, 2, 5, "2024-03-01");
        da劳保金额台账 da = new da劳保金额台账();
        DataSet ds = new DataSet();
        da.fn查询劳保金额台账(ds, "SW10", new DateTime(2024, 2, 1), new DateTime(2024, 2, 29));
        DataTable t = ds.Tables["LBB劳保金额台账"];
        // 期初 100；本期充值 100、消耗 70（结束日当天计入），期末 130。
        Assert.Equal(new[] { "期初结存", "充值", "调整", "本期合计" }, C(t, "摘要"));
        // Worked numbers: opening 100, then 100 + 100 = 200, then 200 − 70 = 130; the total row
        // repeats the closing 130.
        Assert.Equal(new[] { 100m, 200m, 130m, 130m }, N(t, "结存金额"));
        Assert.Equal(new[] { 0m, 100m, 0m, 100m }, N(t, "收入"));
        // Type "20" consumption rows are labelled 调整 in this ledger.
        Assert.Equal(new[] { 0m, 0m, 70m, 70m }, N(t, "支出"));
        Assert.Equal("2024年2月", t.Rows[1]["充值周期年月"]);

        DataRow r = One(Q源(da.fn职工数据源(), "ZG10"));
        // 余额 comes from the money balance table, 130.
        Assert.Equal(new object[] { "SW10", 130m }, new object[] { r["职工编码"], D(r["余额"]) });
        Assert.Equal("职工SW10", da.fn根据职工编码查询职工姓名("SW10"));
    }

    [Fact]
    public void 劳保物资台账_期初明细合计()
    {
        fn职工("SW11", "ZG11", "01", "GZ01");
        // Issued slip for M001, which the consumption ledger row below links to.
        object v_单据ID = fn单据("T11-1", "02", "SW11", "M001", 1, 25, 4, "2024-08-01");
        fn台账("SW11", "M001", 1, 2, "2024-01-02");
        fn台账("SW11", "M001", 1, 2, "2024-07-02");
        fn台账("SW11", "M001", 2, 1, "2024-08-01", v_单据ID);
        // M002 rows are outside the material filter and do not affect the M001 figures.
        fn台账("SW11", "M002", 1, 9, "2024-07-02");
        da劳保物资台账 da = new da劳保物资台账();
        DataSet ds = new DataSet();
        da.fnLBB劳保物资台账(ds, "SW11", "M001", new DateTime(2024, 7, 1), new DateTime(2024, 12, 31));
        DataTable t = ds.Tables["LBB劳保物资台账"];
        // Worked numbers: opening 2 (top-up before the period), +2 = 4, −1 = 3, and the total row
        // ends at 3.
        Assert.Equal(new[] { 2m, 4m, 3m, 3m }, N(t, "结存数量"));
        // Only the consumption row has a slip number; the opening, top-up and total rows show "".
        Assert.Equal(new[] { "", "", "T11-1", "" }, C(t, "单据编号"));
        // Period totals leave out the opening: 2 in, 1 out.
        Assert.Equal(new[] { 2m, 1m }, new[] { D(t.Rows[3]["收入"]), D(t.Rows[3]["支出"]) });

        Assert.Equal(new[] { "SW11" }, C(Q源(da.fn职工数据源(), "ZG11"), "职工编码"));
        Assert.Equal(new[] { "职工SW11", "安全帽" }, da.fn获取职工与材料信息("SW11", "M001"));
    }

    [Fact]
    public void 劳保物资消耗综合查询()
    {
        fn职工("SW12", "ZG12", "01", "GZ01");
        fn职工("SW13", "ZG13", "02", "GZ01");
        fn单据("T12-1", "01", "SW12", "M001", 2, 50, 4, "2024-05-03");
        // Late on the last day of the range; it still counts toward the totals.
        fn单据("T12-2", "01", "SW12", "M001", 1, 25, 4, "2024-05-31 16:00:00");
        fn单据("T12-3", "01", "SW12", "M002", 1, 120, 4, "2024-05-10");
        fn单据("T12-4", "02", "SW13", "M001", 4, 100, 4, "2024-05-10");
        // T12-5 is not issued (state 3) and is left out of every result below; T12-6 falls after
        // the range.
        fn单据("T12-5", "01", "SW12", "M001", 9, 225, 3, "2024-05-10");
        fn单据("T12-6", "01", "SW12", "M001", 5, 125, 4, "2024-06-01");
        da劳保物资消耗综合查询 da = new da劳保物资消耗综合查询();

        DataSet ds = new DataSet();
        da.fn查询所有部门(ds, "admin");
        // Departments this user may see, in code order.
        Assert.Equal(new[] { "01", "02" }, C(ds.Tables["部门"], "部门编码"));
        da.fn查询劳保物资(ds);
        Assert.Equal(new[] { "顶", "套" }, C(ds.Tables["劳保物资"], "单位").Take(2).ToArray());

        string v_标题 = "";
        da.fn综合查询(ds, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "01", "M001,M002", "admin", ref v_标题);
        Assert.Contains("2024-05-01 至 2024-05-31", v_标题);
        DataTable t = ds.Tables["综合查询"];
        Assert.Equal(new[] { "M001", "M002" }, C(t, "材料编码"));
        // Worked numbers: M001 = T12-1 (2) + T12-2 (1) = 3 for 50 + 25 = 75. T12-4 is in
        // department 02, which was not asked for. M002 = T12-3, 1 for 120.
        Assert.Equal(new[] { 3m, 1m }, N(t, "数量"));
        Assert.Equal(new[] { 75m, 120m }, N(t, "金额"));
        // 用户无权的部门不计入。
        DataSet ds2 = new DataSet();
        da.fn综合查询(ds2, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "01,02", "M001", "nobody", ref v_标题);
        // The user "nobody" has rights to neither department, so nothing is summed.
        Assert.Empty(ds2.Tables["综合查询"].Rows);

        DataSet mx = new DataSet();
        // NullDateTime for both ends applies no date limit, but the unissued T12-5 is still left
        // out.
        da.fn查看明细(mx, Pub.DateTimeEx.NullDateTime, Pub.DateTimeEx.NullDateTime, "01", "M001");
        Assert.Equal(new[] { "T12-1", "T12-2", "T12-6" }, C(mx.Tables["查询明细"], "单据编号"));
        // 客户端的日期格式（日/月/年）与服务器不同：仍按所选的起止日期筛选，含结束日当天。
        CultureInfo v_文化 = CultureInfo.CurrentCulture;
        // en-GB formats dates day/month/year; the culture is restored in finally so later tests
        // are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        DataSet mx2 = new DataSet();
        try { da.fn查看明细(mx2, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "01", "M001"); }
        finally { CultureInfo.CurrentCulture = v_文化; }
        // The June slip T12-6 drops out, while T12-2, at 16:00 on the end day, stays in.
        Assert.Equal(new[] { "T12-1", "T12-2" }, C(mx2.Tables["查询明细"], "单据编号"));
    }

    [Fact]
    public void 选择材料与劳保工种()
    {
        DataSet tree = new DataSet();
        new da选择材料().fn构造树(tree);
        // The material category tree contains category 01.
        Assert.Contains("01", C(tree.Tables["材料类别"], "编码"));

        // 关联劳保物资且不含受限时只剩不受限的劳保物资。
        Data选择材料 ds = new Data选择材料();
        // Category 01, linked to labour goods, with the restricted flag off.
        new da选择材料().fn查询材料(ds, true, "01", false, "", false, "", false, "", false, false, true);
        Assert.Equal(new[] { "M001" }, C(ds.物料, "材料编码"));
        Assert.False(Pub.ConvertEx.ToBoolean(ds.物料.Rows[0]["是否限量"]));
        ds = new Data选择材料();
        // The text "胶" matches only M003.
        new da选择材料().fn查询材料(ds, false, "", false, "", true, "胶", false, "", false, false, false);
        Assert.Equal(new[] { "M003" }, C(ds.物料, "材料编码"));

        Data选择劳保工种 gz = new Data选择劳保工种();
        // The pinyin search text "JX" matches only GZ01 among the labour types.
        new da选择劳保工种().fn查询指定劳保工种(gz, false, "", false, "", true, "JX", false);
        Assert.Equal(new[] { "GZ01" }, C(gz.LBB劳保工种, "劳保工种编码"));
    }
}
