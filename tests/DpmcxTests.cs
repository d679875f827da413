/*
 * Checks the wall-display, safety-display and personal-income data-access classes by inserting
 * rows directly, calling a query and comparing its rows flattened to text by 行. All tests of the
 * class share one database. So each test uses its own years and departments or deletes what it
 * adds, and the larger data sets from 安全隐患数据 and 日资数据 are inserted only on first use. Expected
 * strings join columns with commas and rows with ' | ' in the order the query returns them.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using AQ = DorleNix.DataAccess.BELNEREN.DPMCX_AQ;
using DPM = DorleNix.DataAccess.BELNEREN.DPMCX;
using GR = DorleNix.DataAccess.BELNEREN.GRSKCX;
using OLD = DorleNix.DataAccess.BELNEREN.DPMCX_OLD;

/// <summary>wall displays (DPMCX, DPMCX_OLD), safety display (DPMCX_AQ) and personal income (GRSKCX).</summary>
public class DpmcxTests : IClassFixture<DbFixture>
{
    private readonly DbFixture f;

    public DpmcxTests(DbFixture f)
    {
        this.f = f;
    }

    private void X(string v_sql) => f.Db.ExecuteSql(v_sql);

    /// <summary>
    /// Decimals print with '0.##', so 150.00 becomes '150' and 22.40 '22.4'. DBNull prints as an
    /// empty string, which is why some expected rows end in a comma.
    /// </summary>
    private static string 行(DataTable v_表, params string[] v_列) =>
        string.Join(" | ", v_表.Rows.Cast<DataRow>().Select(r => string.Join(",", v_列.Select(c => r[c] is decimal d ? d.ToString("0.##") : Convert.ToString(r[c])))));

    /// <summary>
    /// Every bill is written with 料单状态 4; 计划年, 计划月 and 大类 may be null.
    /// </summary>
    private void 单据(string 部门, DateTime 日期, string 材料, string 来源, decimal 实际, decimal 计划, int? 计划年, int? 计划月, string 大类) =>
        f.Sql("INSERT INTO 材料单据 (部门编码, 申请日期, 费用编码, 费用来源, 实际金额, 计划金额, 计划年, 计划月, 大类, 料单状态) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, 4)",
            部门, 日期, 材料, 来源, 实际, 计划, 计划年, 计划月, 大类);

    /// <summary>
    /// The assertions treat 派生 0 as a department's own entry and 1 as a counter-entry.
    /// </summary>
    private void 明细(int ID, int 年, int 月, string 部门, string 科目, decimal 金额, int 派生) =>
        f.Sql("INSERT INTO 部门明细 (ID, 年, 月, 部门编码, 科目编码, 金额, 派生) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", ID, 年, 月, 部门, 科目, 金额, 派生);

    /// <summary>
    /// 出勤 and 地点 are fixed at 'A' and 'D1', the codes 日资数据 inserts names for; a null 收入 stays NULL.
    /// </summary>
    private void 日资(DateTime 日期, string 部门, string 职工, string 类别, decimal? 收入) =>
        f.Sql("INSERT INTO 职工日资 (日期, 部门编码, 职工编码, 出勤, 地点, 工资类别, 收入) VALUES (@p0, @p1, @p2, 'A', 'D1', @p3, @p4)", 日期, 部门, 职工, 类别, 收入);

    private void 科目()
    {
        // Deletes first so any test can call it again on the shared database.
        X("DELETE FROM 科目 WHERE 科目编码 IN ('K1','K2')\nINSERT INTO 科目 (科目编码, 科目名称) VALUES ('K1','电费')\nINSERT INTO 科目 (科目编码, 科目名称) VALUES ('K2','运输费')");
    }

    [Fact]
    public void Dpm初始_参数两种写法_显示顺序按序号保存()
    {
        var da = new DPM.da初始();
        // Without a name the page-switch interval is updated; naming DPM大屏幕页面切换间隔时间 explicitly
        // does the same.
        da.fn更新参数(45);
        Assert.Equal("45", da.fn页面切换时间());
        da.fn更新参数(12, "DPM大屏幕页面切换间隔时间");
        Assert.Equal("12", da.fn页面切换时间());
        da.fn更新参数(7, "没有这个参数"); // no row, no error, nothing inserted
        Assert.Equal(0, Convert.ToInt32(f.Db.GetScalarBySql("SELECT COUNT(*) FROM config WHERE 参数='没有这个参数'")));

        X("INSERT INTO DPM大屏幕顺序设置 (序号, 页面名称) VALUES (1,'材料')\nINSERT INTO DPM大屏幕顺序设置 (序号, 页面名称) VALUES (2,'费用')");
        var ds = new DataSet();
        // Rows come back by 序号. After 材料 is renumbered to 3 and saved, 费用 (2) leads.
        da.fn查询大屏幕显示顺序(ds);
        DataTable t = ds.Tables["DPM大屏幕顺序设置"];
        Assert.Equal("材料 | 费用", 行(t, "页面名称"));
        t.Rows[0]["序号"] = 3;
        da.fn保存大屏幕显示顺序(t);
        var ds2 = new DataSet();
        da.fn查询大屏幕显示顺序(ds2);
        Assert.Equal("费用,2 | 材料,3", 行(ds2.Tables[0], "页面名称", "序号"));
    }

    [Fact]
    public void Dpm大屏幕_月结期间_领导按部门材料_分项费用_参数()
    {
        var da = new DPM.da大屏幕();
        X("UPDATE 系统参数 SET 值='2031-05' WHERE 名称='市场化月结月份'\nUPDATE config SET 参数值='15' WHERE 参数='DPM大屏幕页面切换间隔时间'");
        DataRow v_期 = da.fn查询月结期间();
        Assert.Equal(2031, Convert.ToInt32(v_期["年"]));
        Assert.Equal(5, Convert.ToInt32(v_期["月"]));
        // The stored 15 seconds come back as 15000 milliseconds.
        Assert.Equal(15000, da.fn页面切换时间());

        X("INSERT INTO 费用来源 (口径编码, 口径名称) VALUES ('DLY','大修费')");
        Assert.Equal("大修费", da.fn查询费用来源名称("DLY"));
        // A code containing an apostrophe returns an empty name rather than an error.
        Assert.Equal("", da.fn查询费用来源名称("O'X"));

        // the period 04-26..05-25 up to 05-20: the day's cost and the period's cost per department
        X("INSERT INTO 月结期间 (年, 月, 起始日期, 结束日期) VALUES (2031, 5, '2031-04-26', '2031-05-25')");
        单据("01", new DateTime(2031, 5, 20, 10, 0, 0), "M001", "A", 100, 0, null, null, null);
        单据("01", new DateTime(2031, 4, 26), "M002", "A", 50, 0, null, null, null);
        单据("02", new DateTime(2031, 5, 20), "M003", "B", 30, 0, null, null, null);
        单据("01", new DateTime(2031, 4, 25), "M001", "A", 999, 0, null, null, null);
        单据("02", new DateTime(2031, 5, 21), "M001", "A", 777, 0, null, null, null);
        // Query date 05-20 lies in the period 04-26..05-25. Department 01 has 100 on the day and
        // 100 + 50 = 150 in the period, with 04-25 before the period. 02 has 30 for both, and
        // 05-21 is after the query date. The third row has an empty code, the name 合计 and totals
        // 130 and 180.
        DataSet v_领导 = da.fn领导查询按部门材料查询(new DateTime(2031, 5, 20), 1);
        Assert.Equal("01,100,150 | 02,30,30 | ,130,180", 行(v_领导.Tables[0], "部门编码", "当日金额", "本期金额"));
        Assert.Equal("合计", v_领导.Tables[0].Rows[2]["部门名称"]);
        Assert.Equal(2, da.fn领导查询按部门材料查询(new DateTime(2031, 5, 20, 8, 0, 0), 0).Tables[0].Rows.Count);

        // the market month's own entries (派生=0) per department and 科目; counter-entries and other months left out
        科目();
        明细(3101, 2031, 5, "01", "K1", 100, 0); 明细(3102, 2031, 5, "01", "K1", 20, 0); 明细(3103, 2031, 5, "02", "K2", 120, 1);
        明细(3104, 2031, 5, "01", "K2", 5, 0); 明细(3105, 2031, 4, "01", "K1", 999, 0);
        // For May 2031 with 派生 0, 01/K1 is 100 + 20 = 120 and 01/K2 is 5. The 派生-1 120 of 02 and
        // April's 999 are dropped, and the names come from 科目.
        DataTable t = da.fn查询部门分项费用汇总表().Tables[0];
        Assert.Equal("01,K1,电费,120 | 01,K2,运输费,5", 行(t, "部门编码", "科目编码", "科目名称", "金额"));
    }

    [Fact]
    public void Old初始_参数_日清日结条数_显示顺序()
    {
        var da = new OLD.da初始();
        da.fn更新参数(25);
        Assert.Equal("25", da.fn页面切换时间());
        da.fn更新参数(8, "JGZ大屏幕日清日结显示职工个数");
        Assert.Equal("8", da.fn日清日结记录条数());

        // Inserted out of order; the query sorts by 序号, so 收入 (1) comes first.
        X("INSERT INTO JGZ大屏幕顺序设置 (序号, 页面名称) VALUES (2,'结算')\nINSERT INTO JGZ大屏幕顺序设置 (序号, 页面名称) VALUES (1,'收入')");
        var ds = new DataSet();
        da.fn查询大屏幕显示顺序(ds);
        DataTable t = ds.Tables["JGZ大屏幕顺序设置"];
        Assert.Equal("收入 | 结算", 行(t, "页面名称"));
        t.Rows[0]["序号"] = 5;
        da.fn保存大屏幕显示顺序(t);
        var ds2 = new DataSet();
        da.fn查询大屏幕显示顺序(ds2);
        Assert.Equal("结算,2 | 收入,5", 行(ds2.Tables[0], "页面名称", "序号"));
    }

    [Fact]
    public void Old大屏幕_月结月份_当前年月_材料费实时上月矿控_计划对比()
    {
        var da = new OLD.da大屏幕();
        X("UPDATE 系统参数 SET 值='2032-03' WHERE 名称='月结月份'\nUPDATE config SET 参数值='20' WHERE 参数='JGZ大屏幕页面切换间隔时间'\n"
            + "INSERT INTO 月结期间 (年, 月, 起始日期, 结束日期) VALUES (2032, 3, '2032-02-26', '2032-03-25')\n"
            + "INSERT INTO 月结期间 (年, 月, 起始日期, 结束日期) VALUES (2032, 2, '2032-01-26', '2032-02-25')\n"
            + "INSERT INTO 费用来源 (口径编码, 口径名称) VALUES ('LY1','材料费')");
        单据("01", new DateTime(2032, 3, 1), "M001", "LY1", 100, 120, 2032, 3, "劳保");
        单据("01", new DateTime(2032, 3, 25, 16, 0, 0), "M002", "LY2", 40, 30, 2032, 3, "材料");
        单据("02", new DateTime(2032, 2, 26), "M003", "LY1", 60, 50, 2032, 3, "劳保");
        单据("01", new DateTime(2032, 2, 10), "M001", "LY1", 25, 25, 2032, 2, "劳保");
        单据("02", new DateTime(2032, 3, 26), "M001", "LY1", 999, 999, 2032, 4, "劳保");
        DataRow v_期 = da.fn查询月结期间();
        Assert.Equal("2032,3", v_期["年"] + "," + v_期["月"]);
        // 2032-02-26 falls in the period 02-26..03-25, so it maps to 2032/3.
        DataRow v_当前 = da.fn查询当前年月(new DateTime(2032, 2, 26));
        Assert.Equal("2032,3", v_当前["年"] + "," + v_当前["月"]);
        Assert.Equal(20000, da.fn页面切换时间());
        Assert.Equal("材料费", da.fn查询费用来源名称("LY1"));

        // Realtime totals use the period 02-26..03-25. For LY1, 01 has 100 and 02 has the 60 from
        // 02-26; the 999 of 03-26 is outside. With no source, 01 adds the LY2 40 dated 03-25
        // 16:00, so the end date counts all day.
        Assert.Equal("01,100 | 02,60", 行(da.fn查询材料费实时汇总表("LY1").Tables[0], "部门编码", "材料费"));
        Assert.Equal("01,140 | 02,60", 行(da.fn查询材料费实时汇总表("").Tables[0], "部门编码", "材料费"));
        // Last month is the 2032/2 period 01-26..02-25, which holds only 01's 25.
        Assert.Equal("01,25", 行(da.fn查询材料费上月汇总表("LY1").Tables[0], "部门编码", "材料费"));
        // The three in-period bills, 100 + 40 + 60 = 200, all fall in category 01, which seed data
        // names 劳保用品.
        Assert.Equal("01,劳保用品,200", 行(da.fn查询矿控材料实时汇总表().Tables[0], "材料类别", "材料类别名称", "材料费"));
        // Plan versus actual selects by 计划年/计划月 2032/3 rather than bill date, and 差额 is plan minus
        // actual: 120 − 100 = 20 and 50 − 60 = −10. Without a 大类 filter, 01 becomes 150 − 140 =
        // 10.
        Assert.Equal("01,120,100,20 | 02,50,60,-10", 行(da.fn查询材料计划与实际对比("劳保").Tables[0], "部门编码", "计划金额", "实际金额", "差额"));
        Assert.Equal("01,150,140,10 | 02,50,60,-10", 行(da.fn查询材料计划与实际对比("").Tables[0], "部门编码", "计划金额", "实际金额", "差额"));
    }

    [Fact]
    public void Old上月汇总_一月的上月是上一年十二月()
    {
        // Month 2035-01 makes last month 2034-12 in the prior year; 12-31 09:00 counts, January 2
        // does not.
        X("UPDATE 系统参数 SET 值='2035-01' WHERE 名称='月结月份'\n"
            + "INSERT INTO 月结期间 (年, 月, 起始日期, 结束日期) VALUES (2034, 12, '2034-12-01', '2034-12-31')");
        单据("02", new DateTime(2034, 12, 31, 9, 0, 0), "M001", "LY9", 12, 0, null, null, null);
        单据("02", new DateTime(2035, 1, 2), "M001", "LY9", 99, 0, null, null, null);
        Assert.Equal("02,12", 行(new OLD.da大屏幕().fn查询材料费上月汇总表("LY9").Tables[0], "部门编码", "材料费"));
    }

    [Fact]
    public void Old大屏幕_结算汇总_分项费用_部门收支考核_日清日结()
    {
        var da = new OLD.da大屏幕();
        科目();
        X("UPDATE 系统参数 SET 值='2032-03' WHERE 名称='月结月份'");
        明细(3201, 2032, 3, "01", "K1", 100, 0); 明细(3202, 2032, 3, "02", "K2", 100, 1); 明细(3203, 2032, 3, "01", "K2", 30, 0);
        明细(3204, 2032, 3, "02", "K1", 15, 0); 明细(3205, 2032, 2, "01", "K1", 999, 0);
        日资(new DateTime(2032, 3, 2), "01", "Z001", "01", 50); 日资(new DateTime(2032, 3, 9), "01", "Z001", "01", 30);
        日资(new DateTime(2032, 3, 9), "01", "Z002", "01", 100); 日资(new DateTime(2032, 3, 31, 18, 0, 0), "02", "Z003", "01", 20);
        日资(new DateTime(2032, 4, 1), "01", "Z001", "01", 999);
        // Only 派生 0 entries of 2032-03 count: 01 has two (100 + 30 = 130) and 02 one of 15.
        Assert.Equal("01,2,130 | 02,1,15", 行(da.fn查询结算汇总表().Tables[0], "部门编码", "笔数", "结算金额"));
        Assert.Equal("01,K1,100 | 01,K2,30 | 02,K1,15", 行(da.fn查询分项费用汇总表().Tables[0], "部门编码", "科目编码", "金额"));
        // receipts are the counter-entries (派生=1), charges the department's own entries
        Assert.Equal("01,0,130,-130 | 02,100,15,85", 行(da.fn查询工资核算(2032, 3).Tables[0], "部门编码", "收入", "支出", "结余"));
        // 03-31 18:00 counts toward March while April's 999 does not. Z001 has 50 + 30 = 80, and
        // within 01 the larger income comes first.
        Assert.Equal("01,Z002,100 | 01,Z001,80 | 02,Z003,20", 行(da.fn查询日清日结(2032, 3).Tables[0], "部门编码", "职工编码", "收入"));
    }

    // ---- safety display: records R1..R4 on AQA公共口径 1 '01', 2 '02', 3..8 the other dimensions, AQA隐患项目 1 ----
    private void 安全隐患数据(bool v_允许作废)
    {
        f.Sql("UPDATE config SET 参数值=@p0 WHERE 参数='AQA安全隐患是否允许作废'", v_允许作废 ? "1" : "0");
        if (Convert.ToInt32(f.Db.GetScalarBySql("SELECT COUNT(*) FROM AQA公共口径")) > 0)
            return;
        foreach (var (编码, 名称) in new[] { ("01", "综采一队"), ("02", "机电二队"), ("LB1", "日常检查"), ("WZ1", "工作面"), ("ZY1", "采煤"), ("JB1", "一般"), ("XZ1", "一组"), ("YL1", "管理") })
            f.Sql("INSERT INTO AQA公共口径 (编码, 名称) VALUES (@p0, @p1)", 编码, 名称);
        X("INSERT INTO AQA隐患项目 (编码, 名称) VALUES ('XM1','顶板')");
        // 被检部门, 收入部门, 支出部门, 描述, 量化, 服务费, 状态, 作废, 需要整改, 已整改, 限改时间, 复查时间
        DateTime v_早 = new DateTime(2000, 1, 1);
        // R1 has no status and a 2000 rectification deadline, R3 is voided, and R4 was rectified
        // with a 2000 review date. R1–R3 charge department 1 and pay department 2, R4 the reverse.
        foreach (object[] v in new[] {
            new object[] { 1, 2, 1, "顶板离层", 10, 100, null, 0, 1, 0, v_早, null }, new object[] { 1, 2, 1, "顶板离层", 5, 50, "已审批", 0, 0, 0, null, null },
            new object[] { 1, 2, 1, "顶板离层", 7, 70, "已审批", 1, 0, 0, null, null }, new object[] { 2, 1, 2, "电缆破损", 1, 20, "已审批", 0, 1, 1, null, v_早 } })
            f.Sql("INSERT INTO AQA安全隐患记录 (被检部门, 收入部门, 支出部门, 隐患详细描述, 量化指数总额, 服务费总额, 审批状态名称, 是否作废, 是否需要整改, 是否已整改, 限改时间, 复查时间, "
                + "检查类别, 地理位置, 专业, 严重级别, 检查小组, 隐患类别, 隐患项目, 录入人) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, 3, 4, 5, 6, 7, 8, 1, 'admin')", v);
        // 父ID, 列表, 编码, 名称, 职务级别, 金额
        foreach (var (父ID, 列表, 编码, 名称, 级别, 金额) in new[] { (1, "AQA被检查人", "Z001", "张三", "04", 30), (1, "AQA被检查人", "Z002", "李四", "02", 10),
            (2, "AQA被检查人", "Z001", "张三", "04", 5), (3, "AQA被检查人", "Z002", "李四", "02", 100), (4, "AQA被检查人", "Z003", "王五", "04", 6),
            (1, "AQA检查人", "Z003", "王五", "03", 8), (4, "AQA检查人", "Z003", "王五", "03", 4) })
            f.Sql("INSERT INTO AQA安全隐患记录_人员 (父ID, 列表ID, 编码, 名称, 职务级别, 金额) SELECT @p0, ID, @p2, @p3, @p4, @p5 FROM PUB列表 WHERE 列表名称=@p1",
                父ID, 列表, 编码, 名称, 级别, 金额);
    }

    [Fact]
    public void Aq参数_月结期间_作废开关_职务级别列表()
    {
        var da = new AQ.da大屏幕();
        X("UPDATE 系统参数 SET 值='2030-07' WHERE 名称='市场化月结月份'\nUPDATE config SET 参数值='9' WHERE 参数='DPM大屏幕页面切换间隔时间'\n"
            + "INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('职务级别','00','停用级别',0,1)");
        DataRow v_期 = da.fn查询月结期间();
        Assert.Equal("2030,7", v_期["年"] + "," + v_期["月"]);
        Assert.Equal(9000, da.fn页面切换时间());
        安全隐患数据(false);
        Assert.False(da.fnGetAQA安全隐患是否允许作废());
        安全隐患数据(true);
        Assert.True(da.fnGetAQA安全隐患是否允许作废());
        // The disabled 职务级别 00 is left out.
        Assert.Equal("01 | 02 | 03 | 04", 行(da.fn查询职务级别列表().Tables[0], "口径编码"));
    }

    [Theory]
    [InlineData("状态", "已审批:3:140 | 新开单:1:100", "已审批:2:70 | 新开单:1:100")]
    [InlineData("被检部门", "机电二队:1:20 | 综采一队:3:220", "机电二队:1:20 | 综采一队:2:150")]
    [InlineData("隐患描述", "电缆破损:1:20 | 顶板离层:3:220", "电缆破损:1:20 | 顶板离层:2:150")]
    [InlineData("地理位置", "工作面:4:240", "工作面:3:170")]
    [InlineData("检查类别", "日常检查:4:240", "日常检查:3:170")]
    [InlineData("检查小组", "一组:4:240", "一组:3:170")]
    [InlineData("严重级别", "一般:4:240", "一般:3:170")]
    [InlineData("隐患项目", "顶板:4:240", "顶板:3:170")]
    [InlineData("专业", "采煤:4:240", "采煤:3:170")]
    [InlineData("隐患类别", "管理:4:240", "管理:3:170")]
    public void Aq统计安全隐患记录_各汇总方式_作废控制(string v_方式, string v_全部, string v_去除作废)
    {
        var da = new AQ.da大屏幕();
        安全隐患数据(true);
        // Groups are sorted ordinally here, so the query's row order is not tested.
        string fn(DataTable t) => string.Join(" | ", t.Rows.Cast<DataRow>().Select(r => r[v_方式] + ":" + r["条目"] + ":" + Convert.ToDecimal(r["服务费"]).ToString("0"))
            .OrderBy(x => x, StringComparer.Ordinal));
        // A record with no status counts under the given name 新开单. 已审批 covers R2–R4, 50 + 70 + 20
        // = 140; removing voided rows drops R3, leaving 2 and 70.
        Assert.Equal(v_全部, fn(da.fn统计AQA安全隐患记录(v_方式, "新开单", "", false).Tables["汇总统计"]));
        Assert.Equal(v_去除作废, fn(da.fn统计AQA安全隐患记录(v_方式, "新开单", "", true).Tables[0]));
        // the flag off in config: the void control is not applied
        安全隐患数据(false);
        Assert.Equal(v_全部, fn(da.fn统计AQA安全隐患记录(v_方式, "新开单", "", true).Tables[0]));
    }

    [Fact]
    public void Aq统计安全隐患记录_多于十组时取条目最多的十组()
    {
        var da = new AQ.da大屏幕();
        安全隐患数据(false);
        // 地理位置 99 的记录：描述 A0…A9 各 1 条，Z 有 3 条。
        foreach (string v_描述 in Enumerable.Range(0, 10).Select(i => "A" + i).Concat(Enumerable.Repeat("Z", 3)))
            f.Sql("INSERT INTO AQA安全隐患记录 (隐患详细描述, 地理位置, 量化指数总额, 服务费总额) VALUES (@p0, 99, 1, 1)", v_描述);
        try
        {
            // Eleven groups exist under 地理位置 99 (A0–A9 and Z), so one is cut, and Z with three
            // records leads.
            DataTable t = da.fn统计AQA安全隐患记录("隐患描述", "新开单", " AND _AQAYHJL.地理位置=99 ", false).Tables[0];
            Assert.Equal(10, t.Rows.Count);
            Assert.Equal(("Z", 3), ((string)t.Rows[0]["隐患描述"], Convert.ToInt32(t.Rows[0]["条目"])));
        }
        finally
        {
            // Removed in finally so other tests on the shared database do not see these rows.
            X("DELETE FROM AQA安全隐患记录 WHERE 地理位置=99");
        }
    }

    [Fact]
    public void Aq个人与部门罚款汇总_扣除与总额按同一条件()
    {
        var da = new AQ.da大屏幕();
        安全隐患数据(false);
        // Personal fines come from the 被检查人 list, grouped under the record's 被检部门: Z001 has 30 + 5
        // = 35 and Z002 10 + 100 = 110.
        Assert.Equal("01,Z001,2,35 | 01,Z002,2,110 | 02,Z003,1,6",
            行(da.fn查询个人罚款汇总("").Tables["职工奖罚汇总"], "部门编码", "职工编码", "罚款条目", "罚款金额"));
        Assert.Equal("01,Z001,1,30 | 01,Z002,1,10",
            行(da.fn查询个人罚款汇总(" AND _AQAYHJL.服务费总额>=100 ").Tables[0], "部门编码", "职工编码", "罚款条目", "罚款金额"));
        // Department fines sum 服务费总额 per 支出部门: 100 + 50 + 70 = 220 for 01 and 20 for 02.
        Assert.Equal("01,3,220 | 02,1,20", 行(da.fn查询部门罚款汇总("", false).Tables["部门奖罚汇总"], "部门编码", "罚款条目", "罚款总额"));
        // with the deduction the expression filters the people's fines too: the voided R3's 100 is not deducted
        string v_未作废 = " AND isnull(_AQAYHJL.是否作废,0)=0 ";
        // Over unvoided records with deduction, 01 has 150 − (30 + 10 + 5) = 105 and 02 has 20 − 6
        // = 14.
        Assert.Equal("01,2,105 | 02,1,14", 行(da.fn查询部门罚款汇总(v_未作废, true).Tables[0], "部门编码", "罚款条目", "罚款总额"));
        // With no filter the voided R3 stays in: 220 − 145 = 75.
        Assert.Equal("01,3,75 | 02,1,14", 行(da.fn查询部门罚款汇总("", true).Tables[0], "部门编码", "罚款条目", "罚款总额"));
    }

    [Fact]
    public void Aq个人与部门奖励汇总_扣除与总额按同一条件()
    {
        var da = new AQ.da大屏幕();
        安全隐患数据(false);
        // Rewards come from the 检查人 list: Z003's 8 on R1 under 01 and 4 on R4 under 02.
        Assert.Equal("01,Z003,1,8 | 02,Z003,1,4", 行(da.fn查询个人奖励汇总("").Tables[0], "部门编码", "职工编码", "奖励条目", "奖励金额"));
        Assert.Equal("02,Z003,1,4", 行(da.fn查询个人奖励汇总(" AND _AQAYHJL.ID=4 ").Tables[0], "部门编码", "职工编码", "奖励条目", "奖励金额"));
        // Department rewards sum 服务费总额 per 收入部门: R1–R3 give 02 220 and R4 gives 01 20.
        Assert.Equal("01,1,20 | 02,3,220", 行(da.fn查询部门奖励汇总("", false).Tables[0], "部门编码", "奖励条目", "奖励总额"));
        // With deduction over unvoided records, 02 has 150 − 8 = 142 and 01 has 20 − 4 = 16.
        Assert.Equal("01,1,16 | 02,2,142", 行(da.fn查询部门奖励汇总(" AND isnull(_AQAYHJL.是否作废,0)=0 ", true).Tables[0], "部门编码", "奖励条目", "奖励总额"));
        // only R1: R4's reward of 4 is not deducted from department 01, which then has no record at all
        Assert.Equal("02,1,92", 行(da.fn查询部门奖励汇总(" AND _AQAYHJL.ID=1 ", true).Tables[0], "部门编码", "奖励条目", "奖励总额"));
    }

    [Fact]
    public void Aq安全隐患明细_超期_部门权限_作废控制()
    {
        var da = new AQ.da大屏幕();
        安全隐患数据(true);
        // 超期未整改 finds R1, which needs rectification, is not done and had a 2000 deadline. Names
        // are joined from the code tables, with admin shown as 管理员.
        DataTable t = da.fn查询AQA安全隐患记录_明细(false, "", "超期未整改", false, "", false).Tables["AQA安全隐患记录"];
        Assert.Equal("1,综采一队,日常检查,顶板,管理员", 行(t, "ID", "被检部门名称", "检查类别名称", "隐患项目名称", "录入人名称"));
        // 超期未复查 finds R4, rectified with a review date in 2000.
        Assert.Equal("4", 行(da.fn查询AQA安全隐患记录_明细(false, "", "超期未复查", false, "", false).Tables[0], "ID"));
        // With the department check on, admin sees all four in descending ID; void control then
        // hides R3.
        Assert.Equal("4 | 3 | 2 | 1", 行(da.fn查询AQA安全隐患记录_明细(false, "", "", true, "admin", false).Tables[0], "ID"));
        Assert.Equal("4 | 2 | 1", 行(da.fn查询AQA安全隐患记录_明细(false, "", "", true, "admin", true).Tables[0], "ID"));
        X("INSERT INTO 用户部门 (用户编码, 部门编码) VALUES ('aq02','02')");
        // aq02 has department 02 alone, so only R4, whose 被检部门 is 02, remains.
        Assert.Equal("4", 行(da.fn查询AQA安全隐患记录_明细(false, "", "", true, "aq02", true).Tables[0], "ID"));
        // The custom condition on 被检部门 01 plus void control leaves R2 and R1.
        Assert.Equal("2 | 1", 行(da.fn查询AQA安全隐患记录_明细(true, " AND _BJBM.编码='01' ", "", false, "", true).Tables[0], "ID"));
    }

    // ---- personal income ----
    private void 日资数据()
    {
        // Inserted once per database; the guard is whether 工资类别 already has rows.
        if (Convert.ToInt32(f.Db.GetScalarBySql("SELECT COUNT(*) FROM 工资类别")) > 0)
            return;
        X("INSERT INTO 工资类别 (口径编码, 口径名称) VALUES ('01','计件')\nINSERT INTO 工资类别 (口径编码, 口径名称) VALUES ('10','奖金')\n"
            + "INSERT INTO 出勤类别 (出勤编码, 出勤名称) VALUES ('A','出勤')\nINSERT INTO 出勤地点 (地点编码, 地点名称) VALUES ('D1','井下')\n"
            + "INSERT INTO 职工系数 (年, 月, 部门编码, 职工编码, 工资系数) VALUES (2033, 1, '01', 'Z001', 1.5)");
        日资(new DateTime(2033, 1, 5), "01", "Z001", "01", 10.4m); 日资(new DateTime(2033, 1, 6), "01", "Z002", "01", 20);
        日资(new DateTime(2033, 1, 6), "01", "Z001", "10", 7); 日资(new DateTime(2033, 1, 7), "02", "Z003", "01", null);
        日资(new DateTime(2033, 1, 7, 17, 30, 0), "02", "Z001", "01", 4); 日资(new DateTime(2033, 1, 8), "01", "Z001", "01", 5);
        日资(new DateTime(2033, 2, 3), "01", "Z002", "10", 9);
    }

    [Fact]
    public void Gr个人台账_系数只乘0开头类别_结束日整天_两种排序()
    {
        var da = new GR.da个人刷卡();
        日资数据();
        var ds = new DataSet();
        // Department '0' covers 01 and 02. Z001's 01-category income on 01-05 in 01 is 10.4 × 1.5
        // = 15.6, given as 16. Category 10 and department 02 rows get no coefficient. The 17:30
        // row on the end date is included, 01-08 is not.
        da.fn查询个人台账(ds, true, "0", false, "", new DateTime(2033, 1, 5), new DateTime(2033, 1, 7));
        DataTable t = ds.Tables["个人台帐"];
        Assert.Equal("Z001,01,1.5,10.4,16 | Z001,10,,7,7 | Z002,01,,20,20 | Z003,01,,, | Z001,01,,4,4", 行(t, "职工编码", "工资类别", "工资系数", "原收入", "实收入"));
        Assert.Equal("计件,出勤,井下,张三,综采一队", 行(t, "工资类别名称", "出勤名称", "地点名称", "职工姓名", "部门名称").Split(" | ")[0]);
        var ds2 = new DataSet();
        da.fn查询个人台账(ds2, false, "", true, "Z001", new DateTime(2033, 1, 6), new DateTime(2033, 1, 8));
        // For Z001 from 01-06 to 01-08: 7, the 4 in 02, and 5 × 1.5 = 7.5 given as 8.
        Assert.Equal("01,10,7 | 02,01,4 | 01,01,8", 行(ds2.Tables[0], "部门编码", "工资类别", "实收入"));
    }

    [Fact]
    public void Gr工资项目_只取显示启用有名称的按序号()
    {
        X("INSERT INTO 工资项目 (项目名称, 序号, 是否显示, 禁用) VALUES ('基本工资', 2, 1, 0)\nINSERT INTO 工资项目 (项目名称, 序号, 是否显示, 禁用) VALUES ('奖金', 1, 1, NULL)\n"
            + "INSERT INTO 工资项目 (项目名称, 序号, 是否显示, 禁用) VALUES ('隐藏', 3, NULL, 0)\nINSERT INTO 工资项目 (项目名称, 序号, 是否显示, 禁用) VALUES ('停用', 4, 1, 1)\n"
            + "INSERT INTO 工资项目 (项目名称, 序号, 是否显示, 禁用) VALUES ('', 5, 1, 0)\nINSERT INTO 工资项目 (项目名称, 序号, 是否显示, 禁用) VALUES (NULL, 6, 1, 0)");
        var ds = new DataSet();
        new GR.da个人刷卡().fn查询工资项目(ds);
        // 奖金 counts with 禁用 NULL. The hidden, disabled, empty-name and NULL-name items are
        // dropped, and 序号 puts 奖金 (1) first.
        Assert.Equal("奖金 | 基本工资", 行(ds.Tables["工资项目"], "项目名称"));
    }

    [Fact]
    public void Gr部门收入_调动人员_收入类别_分配类别_类别组_两类别共存报错()
    {
        var da = new GR.da个人刷卡();
        日资数据();
        string fn(DataSet v) => 行(v.Tables["部门收入"], "部门编码", "职工编码", "收入");
        // Income here is raw, without the coefficient: Z001 has 10.4 + 7 + 5 = 22.4 in January,
        // and February's 9 is outside.
        Assert.Equal("01,Z001,22.4 | 01,Z002,20", fn(da.fn查询部门收入("01", 2033, 1, false, "", "", "")));
        // Z001 is registered in 01: counted in 02 only with the internally transferred staff
        Assert.Equal("02,Z003,", fn(da.fn查询部门收入("02", 2033, 1, false, "", "", "")));
        // With transferred staff, Z001's 4 earned in 02 joins Z003's NULL income.
        Assert.Equal("02,Z001,4 | 02,Z003,", fn(da.fn查询部门收入("02", 2033, 1, true, "", "", "")));
        Assert.Equal("01,Z001,7", fn(da.fn查询部门收入("01", 2033, 1, false, "10", "", "")));
        // 分配类别 01 leaves out Z001's category-10 7: 10.4 + 5 = 15.4.
        Assert.Equal("01,Z001,15.4 | 01,Z002,20", fn(da.fn查询部门收入("01", 2033, 1, false, "", "01", "")));
        // Department '0' with the group '10,20' returns category-10 rows, and in January only Z001
        // has one.
        Assert.Equal("01,Z001,7", fn(da.fn查询部门收入("0", 2033, 1, true, "", "", "10,20")));
        Exception e = Assert.Throws<Exception>(() => da.fn查询部门收入("01", 2033, 1, false, "01", "10", ""));
        Assert.Equal("参数收入类别与分配类别共存！", e.Message);
        // No rows exist for March 2033, so the table is empty.
        Assert.Empty(da.fn查询部门收入("01", 2033, 3, false, "", "", "").Tables[0].Rows);
    }
}
