/*
 * Integration tests that run the settlement and card data-access classes against the database
 * shared through DbFixture, then check results by reading tables back with SQL. The constructor
 * seeds a department tree (03 over 0301 and 0302, and 0301 over 030101), expense and income
 * subjects, their counterpart departments and department-subject links. Helpers wrap the long
 * positional application query, create an application through the update path, read 部门明细 rows
 * ordered by ID, and assert that a call throws with a given message fragment. Each test works in
 * its own year and month or with its own document numbers, which keeps its assertions on shared
 * tables apart from other tests' rows.
 */
using System;
using System.Data;
using System.Linq;
using DorleNix.Common.BELNEREN.SCHCX_OLD;
using DorleNix.DataAccess.BELNEREN.SCHCX;
using DorleNix.DataAccess.BELNEREN.SCHCX_OLD;
using DorleNix.DataAccess.BELNEREN.SCHSK;
using Xunit;

/// <summary>市场化结算：导航按钮、部门明细申请、确认/退回、市场化刷卡查询与确认结算、链式对方部门。</summary>
public class SchskTests : IClassFixture<DbFixture>
{
    private readonly DbFixture f;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. The IF NOT EXISTS
    /// guard tests only department 03, so the whole seed batch is inserted once per database and
    /// skipped as a unit afterwards.
    /// </summary>
    public SchskTests(DbFixture f)
    {
        this.f = f;
        // 部门 03 下有 0301、0302，0301 下有 030101（0301 设科目 2101、2102）；科目 2101 直接刷卡（唯一对方部门 02），2102 审批刷卡，
        // 2103 直接刷卡（对方部门 02 与 0302 两个）；1101、1102 为刷卡对方科目。
        f.Db.ExecuteSql(@"IF NOT EXISTS (SELECT 1 FROM 部门 WHERE 部门编码 = '03')
BEGIN
INSERT INTO 部门 (部门编码, 部门名称, 级别, 上级, 末级, 禁用, 是否核算) VALUES ('03', '运输区', 1, NULL, 0, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 上级, 末级, 禁用, 是否核算) VALUES ('0301', '运输一队', 2, '03', 0, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 上级, 末级, 禁用, 是否核算) VALUES ('0302', '运输二队', 2, '03', 1, 0, 1)
INSERT INTO 部门 (部门编码, 部门名称, 级别, 上级, 末级, 禁用, 是否核算) VALUES ('030101', '运输一队一班', 3, '0301', 1, 0, 1)
INSERT INTO 科目 (科目编码, 科目名称, 是否刷卡, 是否直接刷卡, 是否审批刷卡, 刷卡对方科目) VALUES ('2101', '维修费', 1, 1, 0, '1101')
INSERT INTO 科目 (科目编码, 科目名称, 是否刷卡, 是否直接刷卡, 是否审批刷卡, 刷卡对方科目) VALUES ('2102', '运输费', 1, 0, 1, '1102')
INSERT INTO 科目 (科目编码, 科目名称, 是否刷卡, 是否直接刷卡, 是否审批刷卡, 刷卡对方科目) VALUES ('2103', '服务费', 1, 1, 0, '1101')
INSERT INTO 科目 (科目编码, 科目名称, 是否刷卡, 是否直接刷卡, 是否审批刷卡, 刷卡对方科目) VALUES ('1101', '维修收入', 0, 0, 0, NULL)
INSERT INTO 科目 (科目编码, 科目名称, 是否刷卡, 是否直接刷卡, 是否审批刷卡, 刷卡对方科目) VALUES ('1102', '运输收入', 0, 0, 0, NULL)
INSERT INTO 科目对方部门 (科目编码, 对方部门) VALUES ('2101', '02')
INSERT INTO 科目对方部门 (科目编码, 对方部门) VALUES ('2102', '02')
INSERT INTO 科目对方部门 (科目编码, 对方部门) VALUES ('2103', '02')
INSERT INTO 科目对方部门 (科目编码, 对方部门) VALUES ('2103', '0302')
INSERT INTO 部门科目 (部门编码, 科目编码) VALUES ('0301', '2101')
INSERT INTO 部门科目 (部门编码, 科目编码) VALUES ('0301', '2102')
END");
    }

    /// <summary>
    /// Each filter of fn查询部门明细申请 is a pair of an enable flag and a value. Here only department,
    /// document number and income/expense department are switched on, each exactly when its
    /// argument is non-null. v_收入 and v_支出 pass straight through.
    /// </summary>
    private DataTable fn查询(string v_部门编码 = null, string v_单据编号 = null, string v_收支部门 = null, bool v_收入 = false, bool v_支出 = false)
    {
        var ds = new Data部门明细申请();
        new da市场化结算申请().fn查询部门明细申请(ds, false, 0, false, 0, false, 0, false, DateTime.MinValue, false, DateTime.MinValue,
            v_部门编码 != null, v_部门编码, false, null, v_单据编号 != null, v_单据编号, false, null, false, null, false, null,
            false, null, false, null, false, null, false, null, false, 0, v_收支部门 != null, v_收支部门, v_收入, v_支出);
        return ds.部门明细申请;
    }

    /// <summary>经 fn更新部门明细申请 新增一张申请（0301 维修费，对方 0302 维修收入），返回它的单据ID。</summary>
    private long fn新申请(string v_单据编号, decimal v_金额)
    {
        // The first query runs with its first filter enabled for -1 and fills ds with the
        // application table's columns, so NewRow below gets every field the update expects.
        var ds = new Data部门明细申请();
        new da市场化结算申请().fn查询部门明细申请(ds, true, -1, false, 0, false, 0, false, DateTime.MinValue, false, DateTime.MinValue,
            false, null, false, null, false, null, false, null, false, null, false, null, false, null, false, null, false, null,
            false, null, false, 0, false, null, false, false);
        DataRow r = ds.部门明细申请.NewRow();
        r["年"] = 2030; r["月"] = 4; r["日期"] = new DateTime(2030, 4, 12); r["部门编码"] = "0301"; r["单据编号"] = v_单据编号;
        // With 数量 fixed at 2, 单价 is half the amount: 100 gives 50, 60 gives 30.
        r["科目编码"] = "2101"; r["级别"] = 1; r["摘要"] = "设备维修"; r["数量"] = 2m; r["单价"] = v_金额 / 2; r["金额"] = v_金额;
        // 状态 "10" is the state the query later reports as 未确认. Counterpart 0302 and income subject
        // 1101 mirror the 2101 expense.
        r["对方部门"] = "0302"; r["对方科目"] = "1101"; r["操作员"] = "admin"; r["来源"] = "结算申请"; r["派生"] = false; r["状态"] = "10";
        ds.部门明细申请.Rows.Add(r);
        // The update is expected to assign the new 单据ID into the row itself; the next line reads
        // it back, and the tests check that it equals the previous MaxID plus one.
        new da市场化结算申请().fn更新部门明细申请(ds, true);
        return Convert.ToInt64(r["单据ID"]);
    }

    /// <summary>部门明细中满足条件的行（按 ID）；v_条件 是本文件里的常量文本，值经 @p0、@p1… 传入。</summary>
    private DataRow[] fn部门明细(string v_条件, params object[] v_值)
    {
        // Only the condition text is concatenated; every value goes through the @p parameters.
        // Ordering by ID lets tests compare entries in the order they were written.
        return f.Sql("SELECT * FROM 部门明细 WHERE " + v_条件 + " ORDER BY ID", v_值).Rows.Cast<DataRow>().ToArray();
    }

    private static void fn拒绝(Action v_调用, string v_原因)
    {
        // ThrowsAny accepts any exception type, so only the message fragment tells one rejection
        // from another.
        Assert.Contains(v_原因, Assert.ThrowsAny<Exception>(v_调用).Message);
    }

    /// <summary>
    /// Null and DBNull both become 0m, so a subject with no budget compares equal to 0m whether its
    /// 余额 comes back empty or as zero.
    /// </summary>
    private static decimal D(object v) => v == null || v == DBNull.Value ? 0m : Convert.ToDecimal(v);

    [Fact]
    public void 导航按钮_保存后按类别与序号查回()
    {
        var da = new da市场化导航功能设置();
        DataTable t = da.fn查询导航按钮设置().Tables[0];
        // Asserting an empty table first requires that no other test has stored buttons in this
        // database.
        Assert.Empty(t.Rows);
        // Two buttons go to 市场化查询_主功能导航 out of order, and one goes to another category.
        foreach (var (类别, 序号, 名称) in new[] { ("市场化查询_主功能导航", 2, "刷卡汇总"), ("市场化查询_主功能导航", 1, "消耗明细"), ("其他导航", 0, "别类") })
        {
            DataRow r = t.NewRow();
            r["类别"] = 类别; r["序号"] = 序号; r["功能名称"] = 名称;
            t.Rows.Add(r);
        }
        da.fn保存(t);

        t = da.fn查询导航按钮设置().Tables[0];
        // Read-back lists only the 市场化查询_主功能导航 category, sorted by 序号, so 消耗明细 (1) comes before
        // 刷卡汇总 (2).
        Assert.Equal(new[] { "消耗明细", "刷卡汇总" }, t.Rows.Cast<DataRow>().Select(r => (string)r["功能名称"]));
        t.Rows[0]["功能名称"] = "消耗查询";
        t.Rows[1].Delete();
        // One save applies both the edit and the deletion.
        da.fn保存(t);
        t = da.fn查询导航按钮设置().Tables[0];
        Assert.Equal(new[] { "消耗查询" }, t.Rows.Cast<DataRow>().Select(r => (string)r["功能名称"]));
        // The 其他导航 row was stored even though the query never returns it.
        Assert.Equal(1L, Convert.ToInt64(f.Db.GetScalarBySql("SELECT COUNT(*) FROM CMP触摸屏导航功能设置 WHERE 类别 = '其他导航'")));
    }

    [Fact]
    public void 结算申请_新增取下一单据ID_查询_删除()
    {
        var da = new da市场化结算申请();
        int v_原最大 = da.fn查询部门明细申请MaxID();
        long v_甲 = fn新申请("SQ-A1", 100m);
        long v_乙 = fn新申请("SQ-A2", 60m);
        // New IDs are consecutive: the first application takes the old MaxID plus one, the second
        // the next number.
        Assert.Equal(v_原最大 + 1, v_甲);
        Assert.Equal(v_甲 + 1, v_乙);
        Assert.Equal(v_乙, da.fn查询部门明细申请MaxID());

        DataRow r = fn查询(v_单据编号: "SQ-A1").Rows.Cast<DataRow>().Single();
        Assert.Equal("未确认", r["状态名称"]);
        Assert.Equal("运输一队", r["部门名称"]);
        Assert.Equal("运输二队", r["对方部门名称"]);
        Assert.Equal("维修费", r["科目名称"]);
        Assert.Equal("管理员", r["操作员姓名"]);
        Assert.Equal(100m, D(r["金额"]));
        // A document number that starts with "like" is used as a LIKE pattern rather than as an
        // exact value.
        Assert.Equal(2, fn查询(v_单据编号: "like 'SQ-A%'").Rows.Count);
        // LIKE 的模式作为值传入：模式里的撇号只是字符。
        fn新申请("SQ-O'1", 30m);
        Assert.Equal("SQ-O'1", fn查询(v_单据编号: "like 'SQ-O'1%'").Rows.Cast<DataRow>().Single()["单据编号"]);

        // The ID is cast to int because the delete method takes an int, while fn新申请 returns a
        // long.
        da.fn删除部门明细申请ByID((int)v_甲, true);
        Assert.Equal(new[] { "SQ-A2" }, fn查询(v_单据编号: "like 'SQ-A%'").Rows.Cast<DataRow>().Select(x => (string)x["单据编号"]));
    }

    [Fact]
    public void 结算申请_部门收支_收入看对方收入科目_支出看本方支出科目()
    {
        // SQ-B1 is 0301's expense on 2101, with 0302 as counterpart on income subject 1101.
        fn新申请("SQ-B1", 90m);
        Func<string, bool, bool, int> 数 = (部门, 收入, 支出) =>
            fn查询(v_单据编号: "SQ-B1", v_收支部门: 部门, v_收入: 收入, v_支出: 支出).Rows.Count;
        // 0302 matches only as income, since it is the counterpart; 0301 matches only as expense,
        // since it is the own side.
        Assert.Equal(1, 数("0302", true, false));
        Assert.Equal(0, 数("0302", false, true));
        Assert.Equal(1, 数("0301", false, true));
        Assert.Equal(0, 数("0301", true, false));
        // Parent 03 with both flags covers both subordinates, and the application still appears
        // once.
        Assert.Equal(1, 数("03", true, true));
    }

    [Fact]
    public void 确认结算申请单_记本方与对方分录_状态30()
    {
        long v_单据 = fn新申请("SQ-C1", 180m);
        // The highest entry ID before confirming fixes which IDs the two new entries must take.
        long v_前最大 = Convert.ToInt64(f.Db.GetScalarBySql("SELECT ISNULL(MAX(ID), 0) FROM 部门明细"));
        DataTable t = fn查询(v_单据编号: "SQ-C1");
        new da市场化结算申请().fn确认结算申请单(t, "admin", "PC-1", true);

        DataRow[] rows = fn部门明细("单据ID = @p0 AND 单据编号 = @p1", v_单据, "SQ-C1");
        Assert.Equal(2, rows.Length);
        Assert.Equal(new[] { v_前最大 + 1, v_前最大 + 2 }, rows.Select(x => Convert.ToInt64(x["ID"])));
        // The first entry is the own side as entered, with 派生 false.
        Assert.Equal(("0301", "2101", "0302", "1101", false), ((string)rows[0]["部门编码"], (string)rows[0]["科目编码"], (string)rows[0]["对方部门"], (string)rows[0]["对方科目"], Convert.ToBoolean(rows[0]["派生"])));
        // The second is its mirror: departments and subjects are swapped and 派生 is true.
        Assert.Equal(("0302", "1101", "0301", "2101", true), ((string)rows[1]["部门编码"], (string)rows[1]["科目编码"], (string)rows[1]["对方部门"], (string)rows[1]["对方科目"], Convert.ToBoolean(rows[1]["派生"])));
        // Amount, 级别 and date are copied from the application into both entries.
        Assert.All(rows, x => { Assert.Equal(180m, D(x["金额"])); Assert.Equal(1, Convert.ToInt32(x["级别"])); Assert.Equal(new DateTime(2030, 4, 12), Convert.ToDateTime(x["日期"])); });

        DataRow r = fn查询(v_单据编号: "SQ-C1").Rows[0];
        Assert.Equal("30", r["状态"].ToString());
        Assert.Equal("已确认", r["状态名称"]);
        Assert.Equal("admin", r["确认人"]);
        Assert.Equal("PC-1", r["确认计算机"]);
        Assert.NotEqual(DBNull.Value, r["确认时间"]);
    }

    [Fact]
    public void 退回结算申请单_状态10_清提交人()
    {
        long v_单据 = fn新申请("SQ-D1", 40m);
        // The submitted state 20 and its submitter fields are set directly, so the return has
        // something to clear.
        f.Sql("UPDATE 部门明细申请 SET 状态 = '20', 提交人 = 'admin', 提交计算机 = 'PC-2', 提交时间 = GETDATE() WHERE 单据ID = @p0", v_单据);
        new da市场化结算申请().fn退回结算申请单(fn查询(v_单据编号: "SQ-D1"), "admin", "PC-3", false);

        DataRow r = fn查询(v_单据编号: "SQ-D1").Rows[0];
        Assert.Equal("10", r["状态"].ToString());
        Assert.Equal(DBNull.Value, r["提交人"]);
        Assert.Equal(DBNull.Value, r["提交时间"]);
        Assert.Equal(("admin", "PC-3"), ((string)r["退回人"], (string)r["退回计算机"]));
        // Returning an application writes no 部门明细 entries.
        Assert.Empty(fn部门明细("单据编号 = 'SQ-D1'"));
    }

    [Fact]
    public void 市场化消耗明细与刷卡汇总_只计本部门以外核算级别的分录()
    {
        // 0301（级别 2）2031-03：跨出本部门的分录（级别 1、0）计入；0301 内部的分录（级别 2，含下级 030101 的）不计。
        f.Db.ExecuteSql(@"INSERT INTO 费用预警 (科目编码, 部门编码, 年, 月, 计划金额, 预警比例) VALUES ('2101', '0301', 2031, 3, 1000, 0.8)
INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 单据编号, 科目编码, 级别, 摘要, 金额, 来源, 派生) VALUES (9001, 2031, 3, '2031-03-05', '0301', 'XH-1', '2101', 1, '修车', 300, '市场化刷卡', 0)
INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 单据编号, 科目编码, 级别, 摘要, 金额, 来源, 派生) VALUES (9002, 2031, 3, '2031-03-20', '030101', 'XH-2', '2101', 0, '修泵', 50, '市场化刷卡', 0)
INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 单据编号, 科目编码, 级别, 摘要, 金额, 来源, 派生) VALUES (9003, 2031, 3, '2031-03-21', '0301', 'XH-3', '2101', 2, '内部', 70, '市场化刷卡', 0)
INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 单据编号, 科目编码, 级别, 摘要, 金额, 来源, 派生) VALUES (9005, 2031, 3, '2031-03-22', '030101', 'XH-5', '2101', 2, '0301 内部', 40, '市场化刷卡', 0)
INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 单据编号, 科目编码, 级别, 摘要, 金额, 来源, 派生) VALUES (9004, 2031, 4, '2031-04-01', '0301', 'XH-4', '2101', 1, '下月', 20, '市场化刷卡', 0)");
        var da = new da市场化刷卡();
        // Without a parameter row, voucher printing reads as off.
        Assert.False(da.fn查询参数_触摸屏市场化刷卡是否打印凭证());

        DataTable t = da.fn查询市场化消耗明细("0301", true, "2101", true, 2031, 3, false, DateTime.MinValue, false, DateTime.MinValue, false, "").Tables[0];
        // XH-1 (级别 1) and XH-2 (级别 0) are counted; XH-3 and XH-5 are 级别 2, and XH-4 falls in
        // April.
        Assert.Equal(new[] { "XH-1", "XH-2" }, t.Rows.Cast<DataRow>().Select(r => (string)r["单据编号"]));
        Assert.Equal("维修费", t.Rows[0]["科目名称"]);
        // The date range runs from 3-10 to 4-1 and includes its end day: XH-1 (3-05) falls before
        // it, and the 级别 2 rows are still left out even across both months.
        t = da.fn查询市场化消耗明细("0301", false, "", false, 0, 0, true, new DateTime(2031, 3, 10), true, new DateTime(2031, 4, 1), true, "XH").Tables[0];
        Assert.Equal(new[] { "XH-2", "XH-4" }, t.Rows.Cast<DataRow>().Select(r => (string)r["单据编号"]));

        t = da.fn查询市场化刷卡汇总("0301", 2031, 3, "").Tables[0];
        // The summary lists the subjects linked to 0301 in 部门科目 (2101 and 2102), not 2103.
        Assert.Equal(new[] { "2101", "2102" }, t.Rows.Cast<DataRow>().Select(r => (string)r["科目编码"]));
        DataRow a = t.Rows[0];
        // 已报销 350 = 300 + 50; 余额 650 = 1000 − 350; 预警金额 800 = 1000 × 0.8.
        Assert.Equal((1000m, 350m, 650m, 800m), (D(a["月预算"]), D(a["已报销"]), D(a["余额"]), D(a["预警金额"])));
        Assert.True(Convert.ToBoolean(a["是否直接刷卡"]));
        Assert.True(Convert.ToBoolean(t.Rows[1]["是否审批刷卡"]));
        Assert.Equal(0m, D(t.Rows[1]["余额"]));
        Assert.Single(da.fn查询市场化刷卡汇总("0301", 2031, 3, "2102").Tables[0].Rows);
    }

    [Fact]
    public void 市场化刷卡明细与审批占用金额()
    {
        f.Db.ExecuteSql(@"INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称, 结算方式) VALUES (2031, 5, '2031-05-02', 'YG-1', '0301', '2102', 1, 100, 100, '拉煤', 0, 0, 0, '待刷卡', '刷卡')
INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称, 结算方式) VALUES (2031, 5, '2031-05-03', 'YG-2', '0301', '2102', 1, 40, 40, '内部', 2, 0, 0, '待刷卡', '刷卡')
INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称, 结算方式) VALUES (2031, 5, '2031-05-04', 'YG-3', '0301', '2102', 1, 70, 70, '拉料', 1, 1, 0, '已刷卡', '刷卡')
INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称, 结算方式) VALUES (2031, 5, '2031-05-05', 'YG-4', '0301', '2101', 1, 30, 30, '修理', 1, 1, 1, '已结算', '刷卡')");
        var da = new da市场化刷卡();
        // Only YG-1 qualifies: YG-2 is 级别 2 (internal), YG-3 is already carded, and YG-4 is
        // settled and on 2101.
        DataTable t = da.fn查询市场化刷卡明细("0301", 2031, 5, "").Tables[0];
        DataRow r = t.Rows.Cast<DataRow>().Single();
        Assert.Equal(("YG-1", "运输费", 100m, false), ((string)r["单据编号"], (string)r["科目名称"], D(r["金额"]), Convert.ToBoolean(r["选择"])));
        Assert.Empty(da.fn查询市场化刷卡明细("0301", 2031, 5, "2101").Tables[0].Rows);

        // The amount held by approvals is 70 from YG-3, carded but not settled; YG-4 is settled,
        // so the 2101 filter gives 0.
        Assert.Equal(70m, da.fn查询市场化刷卡审批占用金额("0301", 2031, 5, ""));
        Assert.Equal(0m, da.fn查询市场化刷卡审批占用金额("0301", 2031, 5, "2101"));
    }

    [Fact]
    public void 市场化确认结算_记入唯一对方部门_汇总读回()
    {
        var da = new da市场化刷卡();
        // Mode 0 with empty department arguments takes 2101's only counterpart department, 02.
        DataTable t = da.fn市场化确认结算(2032, 5, "0301", "2101", 250m, 0, "", "", "admin").Tables[0];
        Assert.Equal(2, t.Rows.Count);
        DataRow a = t.Rows[0], b = t.Rows[1];
        Assert.Equal(("0301", "2101", "02", "1101", false), ((string)a["部门编码"], (string)a["科目编码"], (string)a["对方部门"], (string)a["对方科目"], Convert.ToBoolean(a["派生"])));
        Assert.Equal(("02", "1101", "0301", "2101", true), ((string)b["部门编码"], (string)b["科目编码"], (string)b["对方部门"], (string)b["对方科目"], Convert.ToBoolean(b["派生"])));
        // The mirror entry takes the next ID and shares the document number, so the pair can be
        // matched.
        Assert.Equal(Convert.ToInt64(a["ID"]) + 1, Convert.ToInt64(b["ID"]));
        Assert.Equal(a["单据编号"], b["单据编号"]);
        Assert.Equal("机电二队", a["对方部门名称"]);
        Assert.All(new[] { a, b }, x =>
        {
            Assert.Equal(250m, D(x["金额"]));
            Assert.Equal(0, Convert.ToInt32(x["级别"]));
            // The entry date is the last day of the settlement month, 2032-05-31, and 级别 is 0.
            Assert.Equal(new DateTime(2032, 5, 31), Convert.ToDateTime(x["日期"]));
            Assert.Equal("admin", x["操作员"]);
        });
        Assert.Equal(2, fn部门明细("年 = 2032 AND 月 = 5").Length);

        DataRow s = da.fn查询市场化刷卡汇总("0301", 2032, 5, "2101").Tables[0].Rows[0];
        Assert.Equal(250m, D(s["已报销"]));
        // Consumption detail for 0301 shows one row, the own-side entry; the mirror is booked
        // under 02.
        Assert.Single(da.fn查询市场化消耗明细("0301", false, "", true, 2032, 5, false, DateTime.MinValue, false, DateTime.MinValue, false, "").Tables[0].Rows);
    }

    [Fact]
    public void 市场化确认结算_链式确认记入选定对方部门_核算级别取共同上级()
    {
        // Mode 1 names 0302 as the counterpart. 030101 and 0302 meet at 03, at level 1, so both
        // entries take 级别 1.
        DataTable t = new da市场化刷卡().fn市场化确认结算(2032, 7, "030101", "2103", 80m, 1, "0302", "", "admin").Tables[0];
        Assert.Equal(new[] { "030101", "0302" }, t.Rows.Cast<DataRow>().Select(r => (string)r["部门编码"]));
        Assert.Equal("1101", t.Rows[0]["对方科目"]);
        Assert.All(t.Rows.Cast<DataRow>(), r => Assert.Equal(1, Convert.ToInt32(r["级别"])));
    }

    [Fact]
    public void 市场化确认结算_拒绝_不写分录()
    {
        var da = new da市场化刷卡();
        // 2103 has two counterparts (02 and 0302), so mode 0 cannot pick one.
        fn拒绝(() => da.fn市场化确认结算(2032, 8, "0301", "2103", 10m, 0, "", "", "admin"), "没有唯一的对方部门");
        // Mode 1 needs a chosen department; an empty one is rejected.
        fn拒绝(() => da.fn市场化确认结算(2032, 8, "0301", "2101", 10m, 1, "", "", "admin"), "须选定对方部门");
        fn拒绝(() => da.fn市场化确认结算(2032, 8, "0301", "2101", 10m, 1, "0301", "", "admin"), "没有核算关系");  // 同一部门
        // 2102 is approval-only, with 是否直接刷卡 0.
        fn拒绝(() => da.fn市场化确认结算(2032, 8, "0301", "2102", 10m, 0, "", "", "admin"), "不允许直接刷卡");
        fn拒绝(() => da.fn市场化确认结算(2032, 8, "0301", "2101", 0m, 0, "", "", "admin"), "必须大于0");
        // No entries for 2032-08 exist, so none of the rejected calls left partial entries.
        Assert.Empty(fn部门明细("年 = 2032 AND 月 = 8"));
    }

    [Fact]
    public void 市场化确认单据_审批刷卡逐张记账_单据置已结算()
    {
        f.Db.ExecuteSql(@"INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称) VALUES (2032, 6, '2032-06-02', 'YG-E1', '0302', '2102', 3, 40, 120, '拉煤', 0, 0, 0, '待刷卡')
INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称) VALUES (2032, 6, '2032-06-03', 'YG-E2', '0302', '2102', 1, 60, 60, '拉料', 0, 0, 0, '待刷卡')
INSERT INTO YG市场化_结算申请单 (年, 月, 单据日期, 单据编号, 部门, 科目, 数量, 单价, 金额, 摘要, 核算级别, 是否已刷卡, 是否已结算, 审批状态名称) VALUES (2032, 6, '2032-06-04', 'YG-E3', '0301', '2102', 1, 10, 10, '他部门', 0, 0, 0, '待刷卡')");
        // Returns the form's database ID as text; IDs are joined with commas to form the batch
        // argument.
        Func<string, string> 号 = 编号 => f.Scalar("SELECT ID FROM YG市场化_结算申请单 WHERE 单据编号 = @p0", 编号).ToString();
        string v_组 = 号("YG-E1") + "," + 号("YG-E2");
        var da = new da市场化刷卡();

        // One form of another department (YG-E3 belongs to 0301) rejects the whole batch before
        // any entry is written.
        fn拒绝(() => da.fn市场化确认单据(v_组 + "," + 号("YG-E3"), 2032, 6, "0302", "2102", "admin"), "不属于该部门");
        Assert.Empty(fn部门明细("年 = 2032 AND 月 = 6"));

        DataTable t = da.fn市场化确认单据(v_组, 2032, 6, "0302", "2102", "admin").Tables[0];
        // Each form yields an own-side entry under 0302 followed by its mirror under 02, 2102's
        // only counterpart.
        Assert.Equal(new[] { "0302", "02", "0302", "02" }, t.Rows.Cast<DataRow>().Select(r => (string)r["部门编码"]));
        Assert.Equal(new[] { "YG-E1", "YG-E1", "YG-E2", "YG-E2" }, t.Rows.Cast<DataRow>().Select(r => (string)r["单据编号"]));
        Assert.Equal(new[] { 120m, 120m, 60m, 60m }, t.Rows.Cast<DataRow>().Select(r => D(r["金额"])));
        // The mirror books 1102, the card counterpart subject of 2102, and points back to 2102.
        Assert.Equal(("1102", "2102", "02"), ((string)t.Rows[1]["科目编码"], (string)t.Rows[1]["对方科目"], (string)t.Rows[0]["对方部门"]));
        // Entries carry the form's ID as 单据ID.
        Assert.Equal(Convert.ToInt64(号("YG-E1")), Convert.ToInt64(t.Rows[1]["单据ID"]));
        Assert.Equal(4, fn部门明细("年 = 2032 AND 月 = 6 AND 来源 = '市场化审批刷卡'").Length);

        DataTable yg = f.Db.GetDataSetBySql("SELECT 单据编号, 是否已刷卡, 是否已结算, 审批状态名称 FROM YG市场化_结算申请单 WHERE 年 = 2032 AND 月 = 6 ORDER BY 单据编号", "yg").Tables[0];
        // Both confirmed forms become 已结算, and YG-E3 stays 待刷卡.
        Assert.Equal(new[] { "已结算", "已结算", "待刷卡" }, yg.Rows.Cast<DataRow>().Select(r => (string)r["审批状态名称"]));
        Assert.True(Convert.ToBoolean(yg.Rows[0]["是否已刷卡"]) && Convert.ToBoolean(yg.Rows[1]["是否已结算"]));
        Assert.Empty(da.fn查询市场化刷卡明细("0302", 2032, 6, "2102").Tables[0].Rows);

        // A second confirmation of a settled form is rejected, and the entry count stays at 4.
        fn拒绝(() => da.fn市场化确认单据(号("YG-E1"), 2032, 6, "0302", "2102", "admin"), "已经结算");
        Assert.Equal(4, fn部门明细("年 = 2032 AND 月 = 6").Length);
    }

    [Fact]
    public void 链式对方部门_科目对照与核算级别()
    {
        var da = new da市场化刷卡();
        DataTable t = da.fn市场化科目对照部门("2103").Tables["对照科目"];
        // Both counterparts of 2103 are listed, sorted 02 then 0302, with names taken from their
        // department records.
        Assert.Equal(new[] { "02", "0302" }, t.Rows.Cast<DataRow>().Select(r => (string)r["对方部门"]));
        Assert.Equal(new[] { "机电二队", "运输二队" }, t.Rows.Cast<DataRow>().Select(r => (string)r["对方部门名称"]));
        Assert.All(t.Rows.Cast<DataRow>(), r => { Assert.Equal("1101", r["对方科目"]); Assert.Equal("维修收入", r["对方科目名称"]); Assert.False(Convert.ToBoolean(r["选择"])); });

        // The result is the level of the closest common parent: 0301 and 0302 meet at 03 (level
        // 1); 030101 and 0301 meet at 0301 (level 2).
        Assert.Equal(1, da.fn验证链式刷卡部门关系("0301", "0302"));
        Assert.Equal(1, da.fn验证链式刷卡部门关系("030101", "0302"));
        Assert.Equal(2, da.fn验证链式刷卡部门关系("030101", "0301"));
        // Departments in different top-level branches give 0.
        Assert.Equal(0, da.fn验证链式刷卡部门关系("0301", "02"));
        // -100 is returned for this pair and for a department paired with itself.
        Assert.Equal(-100, da.fn验证链式刷卡部门关系("01", "99"));
        Assert.Equal(-100, da.fn验证链式刷卡部门关系("01", "01"));
    }
}
