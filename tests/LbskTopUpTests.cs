/*
 * Exercises labour-protection top-ups and their setup: picking employees and cycles into staging
 * tables, previewing and running money and goods top-ups, adjustments, serial numbers, job
 * changes, account initialisation and the per-job cycle settings. fn工种, fn金额周期 and fn物资周期 seed a
 * job type, its employees and its cycles. The da classes are then called, and balances, ledgers
 * and status rows are read back through fn数, fn计数 and fn串. Staging tables are built empty from the
 * real table's columns, filled in memory and saved before the step that uses them. Their batch
 * numbers tie that save to a later top-up or adjustment.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using DorleNix.Common.BELNEREN.LBSK;
using DorleNix.DataAccess.BELNEREN.LBSK;
using Xunit;

/// <summary>劳保充值 (选择职工、周期、预览、充值、调整、流水号、职工工种), 劳保初始化, 工种金额/物资充值周期.
/// Each test makes its own job type (T?) and employees, so tests of the class do not touch each other's rows.</summary>
public class LbskTopUpTests : IClassFixture<DbFixture>
{
    private readonly DbFixture f;

    public LbskTopUpTests(DbFixture f) => this.f = f;

    /// <summary>
    /// Convert.ToString turns DBNull into an empty string.
    /// </summary>
    private static string[] fn列(DataTable v_表, string v_列) => v_表.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[v_列])).ToArray();
    private DataTable fn查(string v_sql, params object[] v_值) => f.Sql(v_sql, v_值);
    /// <summary>
    /// Single throws unless exactly one row comes back.
    /// </summary>
    private DataRow fn行(string v_sql) => fn查(v_sql).Rows.Cast<DataRow>().Single();
    /// <summary>Rows of one of this file's tables (a literal name) matching a literal condition.</summary>
    private int fn计数(string v_表, string v_条件) => Convert.ToInt32(f.Scalar("SELECT COUNT(*) FROM " + v_表 + " WHERE " + v_条件));
    /// <summary>A row's values as "a|b|c", numbers (and bits) without trailing zeros.</summary>
    private static string fn串(DataRow r) => string.Join("|", r.ItemArray.Select(v => v is string || v is DBNull ? Convert.ToString(v)
        : Convert.ToDecimal(v).ToString("0.####", CultureInfo.InvariantCulture)));
    /// <summary>
    /// Reads the first column of the first row as a date.
    /// </summary>
    private DateTime fn日期(string v_sql) => Convert.ToDateTime(f.Scalar(v_sql));
    /// <summary>
    /// A missing row or a NULL reads as 0, so an employee without a balance row shows a balance of
    /// 0.
    /// </summary>
    private decimal fn数(string v_sql, params object[] v_值) => Convert.ToDecimal(f.Scalar(v_sql, v_值) is object v && v != DBNull.Value ? v : 0m);
    private decimal fn金额结存(string v_职工) => fn数("SELECT 结存金额 FROM LBB劳保金额结存 WHERE 职工编码 = @p0", v_职工);
    private decimal fn物资结存(string v_职工, string v_材料) => fn数("SELECT 结存数量 FROM LBB劳保物资结存 WHERE 职工编码 = @p0 AND 材料编码 = @p1", v_职工, v_材料);
    /// <summary>An empty table with the columns (and types) of a select, for the staging tables the UI fills.</summary>
    private DataTable fn空表(string v_select) => fn查(v_select + " WHERE 1 = 0");

    /// <summary>A job type with one employee per code (in department 01 unless given as "code/dept").</summary>
    private void fn工种(string v_工种, string v_名称, DateTime? v_劳保初始日期, params string[] v_职工)
    {
        // The query code is the job code itself (@p0 twice), so filtering by query code "TI" or
        // "TC" finds the job.
        f.Sql("INSERT INTO LBB劳保工种 (劳保工种编码, 劳保工种名称, 查询码, 禁用) VALUES (@p0, @p1, @p0, 0)", v_工种, v_名称);
        // Appending "/01" gives each code a department. Worked example: "TC01" becomes ["TC01",
        // "01"]; "TC02/02" becomes ["TC02", "02", "01"], and index 1 picks "02".
        foreach (string[] v_码 in v_职工.Select(c => (c + "/01").Split('/')))
            f.Sql("INSERT INTO 职工 (职工编码, 职工姓名, 拼音, 在册部门, 劳保工种, 是否在岗, 劳保初始日期) VALUES (@p0, @p1, @p2, @p3, @p4, 1, @p5)",
                v_码[0], "职工" + v_码[0], "PY" + v_码[0], v_码[1], v_工种, v_劳保初始日期);
    }

    /// <summary>
    /// Cycles are enabled unless v_禁用 is 1.
    /// </summary>
    private void fn金额周期(string v_工种, int v_周期, decimal v_金额, DateTime v_开始, int v_禁用 = 0)
        => f.Sql("INSERT INTO LBB劳保工种金额充值周期 (劳保工种编码, 充值周期, 充值金额, 开始使用日期, 禁用) VALUES (@p0, @p1, @p2, @p3, @p4)", v_工种, v_周期, v_金额, v_开始, v_禁用);

    /// <summary>
    /// v_计价数量 goes into column 数量 and v_是否充值 into 是否充值; the money-cycle refresh test relies on both
    /// columns.
    /// </summary>
    private void fn物资周期(string v_工种, string v_材料, int v_限量, int v_周期, decimal v_数量, DateTime v_开始, int v_是否充值 = 0, decimal v_计价数量 = 0)
        => f.Sql("INSERT INTO LBB劳保工种物资充值周期 (劳保工种编码, 材料编码, 是否限量, 充值周期, 充值数量, 数量, 是否充值, 开始使用日期, 禁用) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 0)",
            v_工种, v_材料, v_限量, v_周期, v_数量, v_计价数量, v_是否充值, v_开始);

    /// <summary>
    /// Tops up one employee up to the given month, with the money and goods flags on and the final
    /// employee filter enabled.
    /// </summary>
    private static void fn充值单个(string v_职工, DateTime v_到年月) => new da劳保充值().fn充值(v_到年月, true, true, false, 0, "单个职工充值", "admin",
        false, 0, false, 0, false, false, false, "", false, "", true, v_职工);

    [Fact]
    public void 选择职工_数据源_暂存与删除()
    {
        da劳保充值 da = new da劳保充值();
        Data部门 v_部门 = new Data部门();
        da.fn查询部门(v_部门);
        Assert.Contains("综采一队", fn列(v_部门.部门, "部门名称"));
        Data劳保工种 v_工种 = new Data劳保工种();
        da.fn查询劳保工种(v_工种);
        Assert.Contains("GZ02", fn列(v_工种.LBB劳保工种, "劳保工种编码"));

        // The source SQL aliases the employee table as zg, so a WHERE clause can be appended to
        // it.
        DataRow v_源 = fn行(da.fn职工数据源() + " WHERE zg.职工编码 = 'Z001'");
        Assert.Equal("井下工", v_源["劳保工种名称"]);
        Assert.Equal("综采一队", v_源["部门名称"]);
        Assert.Contains("李四", fn列(fn查(da.fn职工劳保数据源()), "职工姓名"));
        Assert.Contains("地面工", fn列(fn查(da.fn职工工种数据源()), "劳保工种名称"));

        // Batches 501 and 502 belong to different operators.
        DataTable v_选择 = fn空表("SELECT 批次, 职工编码, 操作员, 类别 FROM LBBTP选择职工");
        v_选择.Rows.Add(501, "Z001", "op1", "选择职工充值");
        v_选择.Rows.Add(501, "Z002", "op1", "选择职工充值");
        v_选择.Rows.Add(502, "Z003", "op2", "选择职工充值");
        da.fn更新LBBTP选择职工(v_选择);
        Assert.Equal(2, fn计数("LBBTP选择职工", "批次 = 501"));

        // Deletes by operator and category, so op2's row survives.
        da.fn删除LBBTP选择职工("op1", "选择职工充值");
        Assert.Equal(0, fn计数("LBBTP选择职工", "操作员 = 'op1'"));
        Assert.Equal(1, fn计数("LBBTP选择职工", "操作员 = 'op2'"));
    }

    [Fact]
    public void 职工周期_选择与暂存()
    {
        fn工种("TC", "采煤工", null, "TC01", "TC02/02");
        fn金额周期("TC", 1, 30m, new DateTime(2024, 1, 1));
        // The 3-month money cycle is disabled, and M001 below is not quantity-limited.
        fn金额周期("TC", 3, 90m, new DateTime(2024, 1, 1), 1);
        fn物资周期("TC", "M002", 1, 6, 1m, new DateTime(2024, 1, 1));
        fn物资周期("TC", "M001", 0, 6, 1m, new DateTime(2024, 1, 1));

        da劳保充值 da = new da劳保充值();
        Data劳保充值_设置金额周期 v_金额 = new Data劳保充值_设置金额周期();
        // By job TC, both employees come back, each only with the enabled 1-month cycle.
        da.fn选择金额周期(v_金额, 0, false, false, false, "", true, "TC", false, "");
        Assert.Equal(new[] { "TC01", "TC02" }, fn列(v_金额.LBB劳保工种金额充值周期, "职工编码"));
        Assert.All(fn列(v_金额.LBB劳保工种金额充值周期, "充值周期"), c => Assert.Equal("1", c));
        Data劳保充值_设置金额周期 v_部门 = new Data劳保充值_设置金额周期();
        // Adding department 02 leaves only TC02.
        da.fn选择金额周期(v_部门, 0, false, false, true, "02", true, "TC", false, "");
        Assert.Equal(new[] { "TC02" }, fn列(v_部门.LBB劳保工种金额充值周期, "职工编码"));

        Data劳保充值_设置物资周期 v_物资 = new Data劳保充值_设置物资周期();
        // For TC01, the only goods cycle returned is the limited M002.
        da.fn选择物资周期(v_物资, 0, false, false, false, "", false, "", true, "TC01");
        DataRow v_行 = v_物资.LBB劳保工种物资充值周期.Rows.Cast<DataRow>().Single();
        Assert.Equal("M002", v_行["材料编码"]);
        Assert.Equal("工作服", v_行["材料名称"]);

        DataTable v_金额暂存 = fn空表("SELECT 批次, 职工编码, 劳保工种编码, 充值周期, 操作员, 类别 FROM LBBTP设置金额周期");
        foreach (DataRow r in v_金额.LBB劳保工种金额充值周期.Rows)
            v_金额暂存.Rows.Add(601, r["职工编码"], r["劳保工种编码"], r["充值周期"], "admin", "工种职工充值");
        DataTable v_物资暂存 = fn空表("SELECT 批次, 职工编码, 材料编码, 劳保工种编码, 充值周期, 操作员, 类别 FROM LBBTP设置物资周期");
        v_物资暂存.Rows.Add(602, "TC01", v_行["材料编码"], "TC", v_行["充值周期"], "admin", "单个职工充值");
        // Both flags are true, so both staging tables are saved.
        Assert.True(da.fn更新周期(v_金额暂存, v_物资暂存, true, true));

        Assert.Equal(2, fn计数("LBBTP设置金额周期", "批次 = 601 AND 劳保工种编码 = 'TC' AND 充值周期 = 1"));
        // The stored cycle for M002 is 6.
        Assert.Equal(6m, fn数("SELECT 充值周期 FROM LBBTP设置物资周期 WHERE 批次 = 602 AND 职工编码 = 'TC01' AND 材料编码 = 'M002'"));
    }

    [Fact]
    public void 预览_合并标志_不写数据()
    {
        // Employee initialised in January; the 2-month cycle started the year before.
        fn工种("TP", "运输工", new DateTime(2024, 1, 10), "TP01");
        fn金额周期("TP", 2, 40m, new DateTime(2023, 1, 1));
        fn物资周期("TP", "M002", 1, 12, 2m, new DateTime(2024, 1, 1));

        DataSet v_ds = new DataSet();
        // only the combined money-and-goods flag is set, as the real top-up would get it
        new da劳保充值().fn预览(v_ds, new DateTime(2024, 5, 15), false, false, true, 0, "单个职工充值", "admin",
            false, 0, false, 0, false, false, false, "", false, "", true, "TP01");

        DataTable v_表 = v_ds.Tables["充值预览"];
        DataRow[] v_金额 = v_表.Rows.Cast<DataRow>().Where(r => (string)r["充值类型"] == "金额").ToArray();
        // Worked numbers: up to the target in May, the 2-month cycle is due in months 1, 3 and 5,
        // so 3 × 40 = 120.
        Assert.Equal(new[] { 1, 3, 5 }, v_金额.Select(r => Convert.ToDateTime(r["充值周期所属日期"]).Month).ToArray());
        Assert.Equal(120m, v_金额.Sum(r => Convert.ToDecimal(r["金额"])));
        DataRow v_物资 = v_表.Rows.Cast<DataRow>().Single(r => (string)r["充值类型"] == "物资");
        Assert.Equal("M002", v_物资["材料编码"]);
        // The 12-month goods cycle for M002 is due once, for 2 units.
        Assert.Equal(2m, Convert.ToDecimal(v_物资["数量"]));

        // A preview writes no balance, ledger or status rows.
        Assert.Equal(0, fn计数("LBB劳保金额结存", "职工编码 = 'TP01'") + fn计数("LBB劳保金额台账", "职工编码 = 'TP01'") + fn计数("LBB劳保物资充值状态", "职工编码 = 'TP01'"));
    }

    [Fact]
    public void 充值_到期入账_重复与未到期不入账()
    {
        // employee starts 2024-03-15, after the cycles' start: due months count from March
        fn工种("TA", "掘进工", new DateTime(2024, 3, 15), "TA01", "TA02");
        // TA02 has no initial date, so it counts as never initialised.
        f.Sql("UPDATE 职工 SET 劳保初始日期 = NULL WHERE 职工编码 = 'TA02'");
        fn金额周期("TA", 1, 50m, new DateTime(2024, 1, 1));
        fn金额周期("TA", 3, 100m, new DateTime(2024, 1, 1));
        fn物资周期("TA", "M002", 1, 3, 1m, new DateTime(2024, 1, 1));
        // M001 is not quantity-limited, so the goods top-up skips it.
        fn物资周期("TA", "M001", 0, 1, 5m, new DateTime(2024, 1, 1));

        fn充值单个("TA01", new DateTime(2024, 6, 20));
        // money: 1-month cycle Mar..Jun (4 x 50) + 3-month cycle Mar, Jun (2 x 100); goods: M002 Mar and Jun
        Assert.Equal(400m, fn金额结存("TA01"));
        Assert.Equal(2m, fn物资结存("TA01", "M002"));
        // No goods balance row at all for the unlimited M001.
        Assert.Equal(0, fn计数("LBB劳保物资结存", "职工编码 = 'TA01' AND 材料编码 = 'M001'"));
        // the ledger runs in date order, its balance with it
        Assert.Equal(new[] { "3|50|50", "3|100|150", "4|50|200", "5|50|250", "6|50|300", "6|100|400" }, fn查("SELECT MONTH(充值周期所属日期), 金额, 结存金额 FROM LBB劳保金额台账 WHERE 职工编码 = 'TA01' AND 类型 = '10' AND 出入类型 = 1 ORDER BY ID")
            .Rows.Cast<DataRow>().Select(fn串).ToArray());
        // Goods ledger: one unit in month 3 (balance 1) and one in month 6 (balance 2), both
        // marked restricted.
        Assert.Equal(new[] { "3|1|1|1", "6|1|2|1" }, fn查("SELECT MONTH(充值周期所属日期), 数量, 结存数量, 是否受限物资 FROM LBB劳保物资台账 WHERE 职工编码 = 'TA01' ORDER BY ID")
            .Rows.Cast<DataRow>().Select(fn串).ToArray());
        // last credited month per cycle
        Assert.Equal(new[] { "1|6", "3|6" }, fn查("SELECT 充值周期, MONTH(最新充值日期) FROM LBB劳保金额充值状态 WHERE 职工编码 = 'TA01' ORDER BY 充值周期").Rows.Cast<DataRow>().Select(fn串).ToArray());
        // The latest top-up date is stored as the first of the month.
        Assert.Equal(new DateTime(2024, 6, 1), fn日期("SELECT 最新充值日期 FROM LBB劳保物资充值状态 WHERE 职工编码 = 'TA01' AND 材料编码 = 'M002'"));

        fn充值单个("TA01", new DateTime(2024, 6, 20));
        Assert.Equal(400m, fn金额结存("TA01"));
        // Repeating the same target month adds no ledger rows: still 6.
        Assert.Equal(6, fn计数("LBB劳保金额台账", "职工编码 = 'TA01'"));
        // never initialised: nothing
        fn充值单个("TA02", new DateTime(2024, 6, 20));
        Assert.Equal(0, fn计数("LBB劳保金额台账", "职工编码 = 'TA02'") + fn计数("LBB劳保物资台账", "职工编码 = 'TA02'"));

        // August: only the monthly cycle is due (Jul, Aug); the 3-month (Sep) and goods (Sep) cycles are not
        fn充值单个("TA01", new DateTime(2024, 8, 1));
        // Worked numbers: July and August on the 1-month cycle, 2 × 50 = 100, take 400 to 500.
        Assert.Equal(500m, fn金额结存("TA01"));
        Assert.Equal(2m, fn物资结存("TA01", "M002"));
        // The goods ledger still has its two rows.
        Assert.Equal(2, fn计数("LBB劳保物资台账", "职工编码 = 'TA01'"));
    }

    [Fact]
    public void 充值_选择职工加部门_只充暂存周期()
    {
        fn工种("TB", "机修工", new DateTime(2024, 1, 1), "TB01", "TB02/02", "TB03");
        fn金额周期("TB", 1, 30m, new DateTime(2024, 1, 1));
        fn金额周期("TB", 3, 90m, new DateTime(2024, 1, 1));
        // The three statements run in one call. Batch 702 picks TB01 and TB02; batch 703 restricts
        // TB01 to the 3-month cycle.
        f.Db.ExecuteSql("INSERT INTO LBBTP选择职工 (批次, 职工编码, 操作员, 类别) VALUES (702, 'TB01', 'admin', '选择职工充值')\n"
            + "INSERT INTO LBBTP选择职工 (批次, 职工编码, 操作员, 类别) VALUES (702, 'TB02', 'admin', '选择职工充值')\n"
            + "INSERT INTO LBBTP设置金额周期 (批次, 职工编码, 劳保工种编码, 充值周期, 操作员, 类别) VALUES (703, 'TB01', 'TB', 3, 'admin', '选择职工充值')");

        // The department filter "01" drops TB02 (department 02), and TB03 was never picked; TB01
        // gets only its staged cycle.
        new da劳保充值().fn充值(new DateTime(2024, 1, 31), false, true, false, 702, "选择职工充值", "admin", true, 703, false, 0,
            false, true, true, "01", false, "", false, "");

        // Exactly one ledger row for the job: TB01, cycle 3, 90. The 1-month cycle was not
        // credited.
        Assert.Equal("TB01|3|90", fn串(fn行("SELECT 职工编码, 充值周期, 金额 FROM LBB劳保金额台账 WHERE 劳保工种 = 'TB'")));
        Assert.Equal(90m, fn金额结存("TB01"));
        Assert.Equal(0, fn计数("LBB劳保金额结存", "职工编码 IN ('TB02', 'TB03')"));
    }

    [Fact]
    public void 调整_结存与台账_批次只调一次()
    {
        fn工种("TD", "电工", null, "TD01");
        fn物资周期("TD", "M002", 1, 6, 1m, new DateTime(2024, 1, 1));
        // Money balance 100 and two units of M002 for TD01.
        f.Db.ExecuteSql("INSERT INTO LBB劳保金额结存 (职工编码, 结存金额) VALUES ('TD01', 100)\n"
            + "INSERT INTO LBB劳保物资结存 (职工编码, 材料编码, 结存数量) VALUES ('TD01', 'M002', 2)");

        da劳保充值 da = new da劳保充值();
        Data劳保充值_金额调整 v_金额 = new Data劳保充值_金额调整();
        da.fn查询金额调整(v_金额, false, 0, false, "", true, "TD", false, "");
        Assert.Equal(100m, Convert.ToDecimal(v_金额.LBB劳保充值_金额调整.Rows.Cast<DataRow>().Single()["库存金额"]));
        Data劳保充值_物资调整 v_物资 = new Data劳保充值_物资调整();
        da.fn查询物资调整(v_物资, false, 0, false, "", false, "", true, "TD01", false, "");
        Assert.Equal(2m, Convert.ToDecimal(v_物资.LBB劳保充值_物资调整.Select("材料编码 = 'M002'").Single()["库存数量"]));

        DataTable v_金额暂存 = fn空表("SELECT 批次, 职工编码, 劳保工种, 调整金额, 结存金额, 操作员, 类别 FROM LBBTP调整金额周期");
        // Money goes down by 30 from a balance of 100.
        v_金额暂存.Rows.Add(901, "TD01", "TD", -30m, 100m, "admin", "调整");
        DataTable v_物资暂存 = fn空表("SELECT 批次, 职工编码, 材料编码, 劳保工种, 充值周期, 调整数量, 结存数量, 操作员, 类别 FROM LBBTP调整物资周期");
        // M002 goes up by 3 from 2.
        v_物资暂存.Rows.Add(902, "TD01", "M002", "TD", 6, 3m, 2m, "admin", "调整");
        Assert.True(da.fn劳保充值调整(v_金额暂存, v_物资暂存, true, true));
        // Applies the staged batches 901 and 902.
        Assert.True(da.fn调整("调整", "admin", true, 901, true, 902));

        Assert.Equal(70m, fn金额结存("TD01"));
        // Worked numbers: 100 − 30 = 70 money and 2 + 3 = 5 units.
        Assert.Equal(5m, fn物资结存("TD01", "M002"));
        // a cut of 30 goes out (出入类型 2), a rise of 3 comes in (1); M002 is a restricted material
        Assert.Equal("20|30|70|2", fn串(fn行("SELECT 类型, 金额, 结存金额, 出入类型 FROM LBB劳保金额台账 WHERE 职工编码 = 'TD01'")));
        Assert.Equal("20|3|5|1|1", fn串(fn行("SELECT 类型, 数量, 结存数量, 出入类型, 是否受限物资 FROM LBB劳保物资台账 WHERE 职工编码 = 'TD01'")));

        // Running the same batches again changes neither the balance nor the ledger.
        da.fn调整("调整", "admin", true, 901, true, 902);
        Assert.Equal(70m, fn金额结存("TD01"));
        Assert.Equal(1, fn计数("LBB劳保金额台账", "职工编码 = 'TD01'"));
    }

    [Fact]
    public void 流水号_写加一_读不变()
    {
        da劳保充值 da = new da劳保充值();
        // Passing 0 reads the current number without raising it; passing 1 raises it by one and
        // returns the new value.
        Assert.Equal("0", da.fn流水号("测试流水", 0));
        Assert.Equal("1", da.fn流水号("测试流水", 1));
        Assert.Equal("2", da.fn流水号("测试流水", 1));
        Assert.Equal("2", da.fn流水号("测试流水", 0));
        // Each name keeps its own counter, so a new name starts at 1.
        Assert.Equal("1", da.fn流水号("另一别名", 1));
    }

    [Fact]
    public void 职工工种_保存写历史清状态()
    {
        fn工种("TG", "采样工", new DateTime(2024, 1, 1), "TG01", "TG02");
        // TG01 has money and goods status rows; the history row belongs to TG02.
        f.Db.ExecuteSql("INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期) VALUES ('TG01', 1, '2024-05-01')\n"
            + "INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期) VALUES ('TG01', 'M002', '2024-05-01')\n"
            + "INSERT INTO LBB劳保工种变动历史 (职工编码, 劳保工种编码, 变动人) VALUES ('TG02', 'TG', 'admin')");

        da劳保充值 da = new da劳保充值();
        Data劳保职工工种 v_ds = new Data劳保职工工种();
        da.fn查询劳保职工工种(v_ds, "TG01");
        DataRow v_行 = v_ds.职工工种.Rows.Cast<DataRow>().Single();
        Assert.Equal("采样工", v_行["劳保工种名称"]);
        Assert.Equal("TG", da.fn查询劳保工种("TG01"));

        // The job change and its start date are edited in memory and then saved.
        v_行["劳保工种"] = "GZ02";
        v_行["劳保工种变动初始日期"] = new DateTime(2024, 7, 1);
        DataTable v_历史 = fn空表("SELECT 职工编码, 劳保工种编码, 劳保初始日期, 劳保工种变动初始日期, 变动人, 变动时间, 计算机, 备注 FROM LBB劳保工种变动历史");
        v_历史.Rows.Add("TG01", "GZ02", new DateTime(2024, 1, 1), new DateTime(2024, 7, 1), "admin", new DateTime(2024, 7, 1), "PC1", "调岗");
        Assert.True(da.fn保存职工工种(v_ds.职工工种, v_历史));

        Assert.Equal("GZ02", da.fn查询劳保工种("TG01"));
        Assert.Equal(new DateTime(2024, 7, 1), fn日期("SELECT 劳保工种变动初始日期 FROM 职工 WHERE 职工编码 = 'TG01'"));
        // Saving the change removes TG01's money and goods status rows.
        Assert.Equal(0, fn计数("LBB劳保金额充值状态", "职工编码 = 'TG01'") + fn计数("LBB劳保物资充值状态", "职工编码 = 'TG01'"));

        Data劳保职工工种变动历史 v_查 = new Data劳保职工工种变动历史();
        da.fn查询劳保工种变动历史(v_查, "TG01");
        DataRow v_记录 = v_查.LBB劳保工种变动历史.Rows.Cast<DataRow>().Single();
        // The history query shows the name of the new job GZ02 (地面工) and the remark, and only
        // TG01's row.
        Assert.Equal("地面工", v_记录["劳保工种名称"]);
        Assert.Equal("调岗", v_记录["备注"]);
    }

    [Fact]
    public void 初始化_开户_不重复()
    {
        // None of the three employees has an initial date.
        fn工种("TI", "化验工", null, "TI01", "TI02/02", "TI03");
        fn物资周期("TI", "M002", 1, 6, 1m, new DateTime(2024, 1, 1));
        fn物资周期("TI", "M001", 0, 6, 1m, new DateTime(2024, 1, 1));

        da劳保初始化 da = new da劳保初始化();
        DataSet v_部门 = new DataSet();
        da.fn查询部门(v_部门);
        Assert.Contains("机电二队", fn列(v_部门.Tables["部门"], "部门名称"));
        Data劳保工种 v_工种 = new Data劳保工种();
        da.fn查询劳保工种(v_工种);
        Assert.Contains("化验工", fn列(v_工种.LBB劳保工种, "劳保工种名称"));
        // Employee pinyin is "PY" plus the code (from fn工种), so "PYTI02" finds TI02.
        Assert.Equal(new[] { "TI02" }, fn列(fn查(da.fn职工数据源().Replace("'%@1%'", "'%' + @p0 + '%'"), "PYTI02"), "职工编码"));

        Data职工 v_待 = new Data职工();
        // All three uninitialised employees of job TI are returned.
        da.fn查询职工(v_待, false, "", true, "TI", true, true, true);
        Assert.Equal(new[] { "TI01", "TI02", "TI03" }, fn列(v_待.职工, "职工编码").OrderBy(c => c).ToArray());

        DataLBBTP选择职工 v_选择 = new DataLBBTP选择职工();
        DataTable v_表 = v_选择.LBBTP选择职工;
        // Column names and types are copied from the staging table so the rows below fit it.
        foreach (DataColumn c in fn空表("SELECT 批次, 职工编码, 操作员, 类别 FROM LBBTP选择职工").Columns)
            v_表.Columns.Add(c.ColumnName, c.DataType);
        v_表.Rows.Add(801, "TI01", "admin", "初始化");
        v_表.Rows.Add(801, "TI02", "admin", "初始化");
        da.fn保存临时永久表(v_选择);

        da.fn职工初始化(801, true, true, false, false, "", false, "", true, false, "", "admin");
        // Run a second time over the same batch; the counts below show that nothing is added
        // twice.
        da.fn职工初始化(801, true, true, false, false, "", false, "", true, false, "", "admin");

        // TI01 and TI02 once each (run twice); goods only for the quantity-limited material M002
        foreach (string v_表名 in new[] { "LBB劳保金额初始库存", "LBB劳保金额结存", "LBB劳保金额台账", "LBB劳保物资初始库存", "LBB劳保物资结存", "LBB劳保物资台账" })
            Assert.Equal(2, fn计数(v_表名, "职工编码 LIKE 'TI%'"));
        // Each opening money ledger row of type '40' has amount 0 and balance 0.
        Assert.Equal(2, fn计数("LBB劳保金额台账", "职工编码 LIKE 'TI%' AND 类型 = '40' AND 金额 = 0 AND 结存金额 = 0"));
        Assert.Equal(2, fn计数("LBB劳保物资台账", "职工编码 LIKE 'TI%' AND 类型 = '40' AND 材料编码 = 'M002'"));
        // Initialisation sets the initial date to today.
        Assert.Equal(DateTime.Today, fn日期("SELECT 劳保初始日期 FROM 职工 WHERE 职工编码 = 'TI02'"));
        // TI03 was not in the batch and keeps a null initial date.
        Assert.Null(fn查("SELECT 劳保初始日期 FROM 职工 WHERE 职工编码 = 'TI03'").Rows[0]["劳保初始日期"] as DateTime?);

        Data职工 v_仍待 = new Data职工();
        da.fn高级查询职工(v_仍待, true, "TI", false, "", false, "", false, "", false, "", false, "", false, "",
            false, DateTime.MinValue, false, "", false, "", false, "", false, "", false, "", true, true, false);
        // Only TI03 is still waiting for initialisation.
        Assert.Equal(new[] { "TI03" }, fn列(v_仍待.职工, "职工编码"));
    }

    [Fact]
    public void 工种金额周期()
    {
        fn工种("TM", "通风工", null, "TM01");
        // TN has no employees and, until the save below, no money cycles.
        fn工种("TN", "瓦检工", null);
        fn金额周期("TM", 1, 10m, new DateTime(2024, 1, 1));
        // Cycle 6 is disabled and starts in February; it still counts in the totals below.
        fn金额周期("TM", 6, 10m, new DateTime(2024, 2, 1), 1);
        fn物资周期("TM", "M001", 1, 6, 1m, new DateTime(2024, 1, 1), 1, 2m);
        fn物资周期("TM", "M003", 0, 6, 1m, new DateTime(2024, 1, 1), 1, 1m);
        // M002 is on cycle 1 with 是否充值 0, so it is not priced into any money cycle.
        fn物资周期("TM", "M002", 1, 1, 1m, new DateTime(2024, 1, 1), 0, 3m);
        // TM01's status row gives TM a latest top-up date.
        f.Db.ExecuteSql("INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期) VALUES ('TM01', 1, '2024-04-01')");

        da劳保工种金额充值周期 da = new da劳保工种金额充值周期();
        Data劳保工种金额充值周期 v_全部 = new Data劳保工种金额充值周期();
        da.fn查询所有充值周期(v_全部);
        // Both of TM's cycles appear, the disabled one included.
        Assert.Equal(2, fn列(v_全部.LBB劳保工种金额充值周期, "劳保工种名称").Count(n => n == "通风工"));

        // the name filter matches the name itself or its pinyin initials (dbo.fn_GetPy)
        foreach (string v_名称 in new[] { "通风", "TFG" })
        {
            Data劳保工种金额充值周期 v_ds = new Data劳保工种金额充值周期();
            da.fn查询指定充值周期(v_ds, false, "", true, v_名称, false, "", false, "", false, DateTime.MinValue, false, DateTime.MinValue, false, true, false, "");
            Assert.Equal(new[] { "TM" }, fn列(v_ds.LBB劳保工种金额充值周期, "劳保工种编码"));
        }
        Assert.Equal("JXG", f.Db.GetScalarBySql("SELECT dbo.fn_GetPy('井下工')"));
        // Characters that are not Chinese, such as letters, digits and dashes, are kept as they
        // are.
        Assert.Equal("A-DMG1", f.Db.GetScalarBySql("SELECT dbo.fn_GetPy('A-地面工1')"));

        DataTable v_表 = v_全部.LBB劳保工种金额充值周期;
        // Values in column order: code, name, cycle, amount, start date, disabled flag, remark.
        v_表.Rows.Add("TN", "瓦检工", 12, 66m, new DateTime(2024, 1, 1), false, "新周期");
        da.fn保存(v_表);
        Assert.Equal(66m, fn数("SELECT 充值金额 FROM LBB劳保工种金额充值周期 WHERE 劳保工种编码 = 'TN' AND 充值周期 = 12"));

        // The date comes from the status row of TM's employee TM01.
        Assert.True(da.fn是否有最新充值日期("TM", out DateTime v_日期));
        Assert.Equal(new DateTime(2024, 4, 1), v_日期);
        Assert.False(da.fn是否有最新充值日期("TN", out v_日期));
        Assert.True(da.fn判断充值周期是否重复("TM", 6m));
        // Cycle 6 exists for TM; cycle 3 does not.
        Assert.False(da.fn判断充值周期是否重复("TM", 3m));

        // cycle 6: M001 2 x 25.00 + M003 1 x 45.50; cycle 1 has no counted goods (是否充值 = 0)
        da.fn刷新充值金额();
        // Worked numbers: 2 × 25.00 + 1 × 45.50 = 95.50.
        Assert.Equal(95.5m, fn数("SELECT 充值金额 FROM LBB劳保工种金额充值周期 WHERE 劳保工种编码 = 'TM' AND 充值周期 = 6"));
        // Cycle 1 had 10, and after the refresh its amount is NULL, because no goods on that cycle
        // are counted.
        Assert.Null(f.Db.GetScalarBySql("SELECT 充值金额 FROM LBB劳保工种金额充值周期 WHERE 劳保工种编码 = 'TM' AND 充值周期 = 1") as decimal?);
    }

    [Fact]
    public void 工种物资周期()
    {
        fn工种("TX", "支护工", null);
        fn工种("TY", "爆破工", null, "TY01");
        fn物资周期("TX", "M002", 1, 6, 1m, new DateTime(2024, 1, 1));
        // M002 is limited under TX but not under TY.
        fn物资周期("TY", "M002", 0, 6, 1m, new DateTime(2024, 1, 1));
        f.Db.ExecuteSql("INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期) VALUES ('TY01', 'M002', '2024-05-01')");

        da劳保工种物资充值周期 da = new da劳保工种物资充值周期();
        Data劳保工种物资充值周期 v_全部 = new Data劳保工种物资充值周期();
        da.fn查询所有周期(v_全部);
        Assert.Contains("支护工", fn列(v_全部.LBB劳保工种物资充值周期, "劳保工种名称"));

        Data劳保工种物资充值周期 v_限量 = new Data劳保工种物资充值周期();
        da.fn查询指定周期(v_限量, false, "", true, "M002", false, "", false, "", true, false, false, true, false, DateTime.MinValue, false, DateTime.MinValue, false, "");
        // The limited filter keeps TX's M002 cycle and drops TY's.
        Assert.Contains("TX", fn列(v_限量.LBB劳保工种物资充值周期, "劳保工种编码"));
        Assert.DoesNotContain("TY", fn列(v_限量.LBB劳保工种物资充值周期, "劳保工种编码"));

        DataTable v_表 = v_全部.LBB劳保工种物资充值周期;
        // Positional row with nulls for the columns the save does not need here.
        v_表.Rows.Add("TX", null, "M001", null, null, null, true, 12, 2m, null, null, null, new DateTime(2024, 1, 1), false, null);
        da.fn保存(v_表);
        Assert.Equal(12m, fn数("SELECT 充值周期 FROM LBB劳保工种物资充值周期 WHERE 劳保工种编码 = 'TX' AND 材料编码 = 'M001'"));

        // TY01's top-up of M002 belongs to TY, not to TX
        Assert.False(da.fn是否有最新充值日期("TX", "M002", out DateTime v_日期));
        Assert.True(da.fn是否有最新充值日期("TY", "M002", out v_日期));
        Assert.Equal(new DateTime(2024, 5, 1), v_日期);

        // M001 now has a cycle under TX after the save; M003 does not.
        Assert.True(da.fn判断充值周期是否重复("TX", "M001"));
        Assert.False(da.fn判断充值周期是否重复("TX", "M003"));

        da.fn获取材料信息("M002", out string[] v_信息);
        Assert.Equal("B型", v_信息[0]);
        Assert.Equal("套", v_信息[1]);
        // The third element is M002's price, 120, which matches the 240 paid for two units in the
        // swipe tests.
        Assert.Equal(120m, decimal.Parse(v_信息[2]));
        da.fn获取材料信息("M999", out v_信息);
        // An unknown material gives null entries.
        Assert.Null(v_信息[0]);

        // Only M002 is restricted; M001 and M003 are not.
        Assert.True(da.fn材料是否受限("M002"));
        Assert.False(da.fn材料是否受限("M001"));
        Assert.False(da.fn材料是否受限("M003"));
    }
}
