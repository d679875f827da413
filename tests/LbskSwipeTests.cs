using System;
using System.Data;
using System.Linq;
using DorleNix.Common.BELNEREN.LBSK;
using DorleNix.Common.BELNEREN.LBSK.Select;
using DorleNix.DataAccess.BELNEREN.LBSK;
using DorleNix.DataAccess.BELNEREN.LBSK.Select;
using Xunit;

/// <summary>
/// 劳保刷卡、台账、结余、充值状态、劳保物资与选择窗体（issue 5）。每个测试用自己的职工、部门与工种编码。
/// </summary>
public class LbskSwipeTests : IClassFixture<DbFixture>
{
    private readonly DbFixture f;
    public LbskSwipeTests(DbFixture f) { this.f = f; }

    private void X(string sql) { f.Db.ExecuteSql(sql); }
    private DataTable Q(string sql) { return f.Db.GetDataSetBySql(sql, "t").Tables[0]; }
    private static decimal D(object v) { return Convert.ToDecimal(v); }

    /// <summary>职工（及可选的部门、工种）。</summary>
    private void fn职工(string v_编码, string v_拼音, string v_部门, string v_工种)
    {
        X("INSERT INTO 职工 (职工编码, 职工姓名, 拼音, 在册部门, 劳保工种, 是否在岗) VALUES ('" + v_编码 + "', '职工" + v_编码 + "', '" + v_拼音 + "', '" + v_部门 + "', '" + v_工种 + "', 1)");
    }
    private void fn部门(string v_编码, string v_名称, string v_拼音, int v_级别, string v_上级, int v_是否核算)
    {
        X("INSERT INTO 部门 (部门编码, 部门名称, 拼音, 级别, 上级, 末级, 禁用, 是否核算) VALUES ('" + v_编码 + "', '" + v_名称 + "', '" + v_拼音 + "', " + v_级别 + ", '" + v_上级 + "', 1, 0, " + v_是否核算 + ")");
    }
    private void fn工种(string v_编码, string v_查询码)
    {
        X("INSERT INTO LBB劳保工种 (序号, 劳保工种编码, 劳保工种名称, 查询码, 禁用) VALUES (9, '" + v_编码 + "', '工种" + v_编码 + "', '" + v_查询码 + "', 0)");
    }

    private void fn结存(string v_职工, decimal v_金额) { X("INSERT INTO LBB劳保金额结存 (职工编码, 结存金额) VALUES ('" + v_职工 + "', " + v_金额 + ")"); }
    private void fn结存(string v_职工, string v_材料, decimal v_数量) { X("INSERT INTO LBB劳保物资结存 (职工编码, 材料编码, 结存数量) VALUES ('" + v_职工 + "', '" + v_材料 + "', " + v_数量 + ")"); }
    /// <summary>台账行：出入类型 1 为充值（类型 10），2 为消耗（类型 20）；充值周期所属日期取操作时间。材料为 null 时写金额台账。</summary>
    private void fn台账(string v_职工, string v_材料, int v_出入, decimal v_数, string v_时间, object v_单据ID = null)
    {
        string v_类型 = v_出入 == 1 ? "'10'" : "'20'";
        if (v_材料 == null)
            X("INSERT INTO LBB劳保金额台账 (类型, 职工编码, 劳保工种, 充值周期所属日期, 金额, 出入类型, 操作员, 操作时间) VALUES (" + v_类型 + ", '" + v_职工 + "', 'GZ01', '" + v_时间 + "', " + v_数 + ", " + v_出入 + ", 'admin', '" + v_时间 + "')");
        else
            X("INSERT INTO LBB劳保物资台账 (类型, 职工编码, 劳保工种, 材料编码, 是否受限物资, 充值周期所属日期, 数量, 出入类型, 操作员, 操作时间, 材料单据_ID) VALUES (" + v_类型 + ", '" + v_职工 + "', 'GZ01', '" + v_材料 + "', 1, '" + v_时间 + "', " + v_数 + ", " + v_出入 + ", 'admin', '" + v_时间 + "', " + (v_单据ID ?? "NULL") + ")");
    }
    /// <summary>劳保刷卡单据（实际数量、金额同计划），返回 ID。</summary>
    private object fn单据(string v_编号, string v_部门, string v_职工, string v_材料, decimal v_数量, decimal v_金额, int v_状态, string v_时间)
    {
        string v_日期 = v_时间 == null ? "NULL" : "'" + v_时间 + "'";
        string v_实际 = v_状态 == 4 ? v_数量 + ", " + v_金额 : "NULL, NULL";
        X("INSERT INTO 材料单据 (单据编号, 部门编码, 职工编码, 费用编码, 计划数量, 计划金额, 实际数量, 实际金额, 料单状态, 记帐标志, 数据来源, 是否限量, 录入人, 录入时间, 发放日期) VALUES ('"
            + v_编号 + "', '" + v_部门 + "', '" + v_职工 + "', '" + v_材料 + "', " + v_数量 + ", " + v_金额 + ", " + v_实际 + ", " + v_状态 + ", " + (v_状态 == 4 ? 1 : 0) + ", '劳保刷卡', 1, 'admin', " + v_日期 + ", " + (v_状态 == 4 ? v_日期 : "NULL") + ")");
        return f.Db.GetScalarBySql("SELECT ID FROM 材料单据 WHERE 单据编号 = '" + v_编号 + "'");
    }

    [Fact]
    public void 刷卡打印参数_读取config()
    {
        X("DELETE FROM config WHERE 参数 = '触摸屏劳保刷卡是否打印凭证'");
        X("INSERT INTO config (参数, 参数值) VALUES ('触摸屏劳保刷卡是否打印凭证', '1')");
        Assert.True(new da劳保刷卡().fn查询参数_触摸屏劳保刷卡是否打印凭证());
    }

    [Fact]
    public void 劳保刷卡_列表确认撤销()
    {
        fn职工("SW01", "SWA", "02", "GZ01");
        fn结存("SW01", 210m);
        fn结存("SW01", "M002", 3m);
        da劳保刷卡 da = new da劳保刷卡();
        Data劳保刷卡_申请凭证 ds = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds, "SW01", out decimal v_占用, out decimal v_账户);
        Assert.Equal(210m, v_账户);
        Assert.Equal(0m, v_占用);
        DataTable t = ds.申请凭证;
        Assert.Equal(2, t.Rows.Count);
        // 限量物资按物资结存领取，不限量物资按账户金额购买（210 / 25 取整 8）。
        Assert.Equal(new object[] { "M002", true, 3m, 3m, "K01" }, new object[] { t.Rows[0]["材料编码"], Pub.ConvertEx.ToBoolean(t.Rows[0]["是否限量"]), D(t.Rows[0]["结存数量"]), D(t.Rows[0]["可领数量"]), t.Rows[0]["仓库编码"] });
        Assert.Equal(new object[] { "M001", false, 8m }, new object[] { t.Rows[1]["材料编码"], Pub.ConvertEx.ToBoolean(t.Rows[1]["是否限量"]), D(t.Rows[1]["可领数量"]) });

        t.Rows[0]["申请数量"] = 2m; t.Rows[0]["申请金额"] = 240m;
        t.Rows[1]["申请数量"] = 3m; t.Rows[1]["申请金额"] = 75m;
        da.fn确认劳保刷卡(ds, 210m, 0m, "SW01", "02", "admin", out string v_核算部门, out string v_核算部门名称);
        Assert.Equal("02", v_核算部门);
        Assert.Equal("机电二队", v_核算部门名称);
        Assert.StartsWith("LBSK", t.Rows[0]["单据编号"].ToString());
        Assert.NotEqual(t.Rows[0]["单据编号"], t.Rows[1]["单据编号"]);
        DataTable dj = Q("SELECT 费用编码, 计划数量, 计划金额, 料单状态, 记帐标志, 部门编码, 单据编号 FROM 材料单据 WHERE 职工编码 = 'SW01' AND 数据来源 = '劳保刷卡' ORDER BY 费用编码");
        Assert.Equal(2, dj.Rows.Count);
        Assert.Equal(new object[] { "M001", 3m, 75m, 3, 0, "02" }, new object[] { dj.Rows[0][0], D(dj.Rows[0][1]), D(dj.Rows[0][2]), Convert.ToInt32(dj.Rows[0][3]), Convert.ToInt32(dj.Rows[0][4]), dj.Rows[0][5] });
        Assert.Equal(t.Rows[0]["单据编号"], dj.Rows[1]["单据编号"]);

        // 已刷卡未发放的单据占用数量和金额。
        Data劳保刷卡_申请凭证 ds2 = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds2, "SW01", out v_占用, out v_账户);
        Assert.Equal(75m, v_占用);
        Assert.Equal(new[] { 2m, 1m }, new[] { D(ds2.申请凭证.Rows[0]["占用数量"]), D(ds2.申请凭证.Rows[0]["可领数量"]) });
        Assert.Equal(5m, D(ds2.申请凭证.Rows[1]["可领数量"]));

        // 显示后已变化的列表被拒绝，不写任何单据。
        Exception ex = Assert.ThrowsAny<Exception>(() => da.fn确认劳保刷卡(ds, 210m, 0m, "SW01", "02", "admin", out v_核算部门, out v_核算部门名称));
        Assert.Contains("数据已在其他地方修改", ex.Message);
        Assert.Equal(2, Q("SELECT ID FROM 材料单据 WHERE 职工编码 = 'SW01'").Rows.Count);

        // 撤销只删除未记帐的刷卡单据。
        X("UPDATE 材料单据 SET 记帐标志 = 1 WHERE 职工编码 = 'SW01' AND 费用编码 = 'M001'");
        da.fn撤销劳保刷卡(ds);
        DataTable rest = Q("SELECT 费用编码 FROM 材料单据 WHERE 职工编码 = 'SW01'");
        Assert.Single(rest.Rows);
        Assert.Equal("M001", rest.Rows[0][0]);
    }

    [Fact]
    public void 劳保刷卡_超出结存或余额时整单回滚()
    {
        fn职工("SW02", "SWB", "01", "GZ01");
        fn结存("SW02", 50m);
        fn结存("SW02", "M002", 1m);
        da劳保刷卡 da = new da劳保刷卡();
        Data劳保刷卡_申请凭证 ds = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds, "SW02", out decimal v_占用, out decimal v_账户);
        DataTable t = ds.申请凭证;

        t.Rows[0]["申请数量"] = 1m; t.Rows[0]["申请金额"] = 120m;
        t.Rows[1]["申请数量"] = 3m; t.Rows[1]["申请金额"] = 75m;
        Exception ex = Assert.ThrowsAny<Exception>(() => da.fn确认劳保刷卡(ds, v_账户, v_占用, "SW02", "01", "admin", out _, out _));
        Assert.Contains("余额不足", ex.Message);

        t.Rows[0]["申请数量"] = 2m; t.Rows[1]["申请数量"] = 0m;
        ex = Assert.ThrowsAny<Exception>(() => da.fn确认劳保刷卡(ds, v_账户, v_占用, "SW02", "01", "admin", out _, out _));
        Assert.Contains("可领数量不足", ex.Message);
        Assert.Empty(Q("SELECT ID FROM 材料单据 WHERE 职工编码 = 'SW02'").Rows);
    }

    [Fact]
    public void 劳保刷卡_费用记到上级核算部门()
    {
        fn部门("0201", "机电二队一班", "JDEDYB", 2, "02", 0);
        fn职工("SW03", "SWC", "0201", "GZ01");
        fn结存("SW03", 100m);
        da劳保刷卡 da = new da劳保刷卡();
        Data劳保刷卡_申请凭证 ds = new Data劳保刷卡_申请凭证();
        da.fn查询劳保待领物资列表(ds, "SW03", out decimal v_占用, out decimal v_账户);
        Assert.Single(ds.申请凭证.Rows);
        ds.申请凭证.Rows[0]["申请数量"] = 1m; ds.申请凭证.Rows[0]["申请金额"] = 25m;
        da.fn确认劳保刷卡(ds, v_账户, v_占用, "SW03", "0201", "admin", out string v_部门, out string v_名称);
        Assert.Equal(new[] { "02", "机电二队" }, new[] { v_部门, v_名称 });
        Assert.Equal("02", Q("SELECT 部门编码 FROM 材料单据 WHERE 职工编码 = 'SW03'").Rows[0][0]);
    }

    [Fact]
    public void 劳保刷卡_台账与结存查询()
    {
        fn部门("S4", "台账测试部", "TZCSB", 1, "", 1);
        fn职工("SW04", "SWD", "S4", "GZ01");
        fn台账("SW04", null, 1, 100, "2024-03-05 10:00:00");
        fn台账("SW04", null, 2, 30, "2024-04-10 15:00:00");
        object v_单据ID = fn单据("T4-1", "S4", "SW04", "M002", 2, 240, 4, "2024-04-10 15:00:00");
        fn单据("T4-2", "S4", "SW04", "M002", 1, 120, 3, "2024-04-12 09:00:00");
        fn台账("SW04", "M002", 1, 5, "2024-03-05 10:00:00");
        fn台账("SW04", "M002", 2, 2, "2024-04-10 15:00:00", v_单据ID);
        fn结存("SW04", "M002", 3m);
        fn结存("SW04", 70m);
        da劳保刷卡 da = new da劳保刷卡();
        DateTime d0 = DateTime.MinValue;

        DataTable je = da.fn查询金额台账(false, "", true, "S4", true, 2024, 3, false, d0, false, d0).Tables[0];
        Assert.Single(je.Rows);
        Assert.Equal(new object[] { 100m, 0m, "2024年3月" }, new object[] { D(je.Rows[0]["充值"]), D(je.Rows[0]["消耗"]), je.Rows[0]["充值周期年月"] });
        je = da.fn查询金额台账(true, "SW04", false, "", false, 0, 0, true, new DateTime(2024, 4, 10), true, new DateTime(2024, 4, 10)).Tables[0];
        Assert.Equal(30m, D(je.Rows.Cast<DataRow>().Single()["消耗"]));

        DataTable wz = da.fn查询物资台账(true, "SW04", false, "", true, false, false, true, "M002", false, "", false, 0, 0, false, d0, false, d0).Tables[0];
        Assert.Equal(3, wz.Rows.Count);
        Assert.Equal(new[] { "已刷卡未发放", "", "已发放" }, wz.Rows.Cast<DataRow>().Select(r => r["单据状态"].ToString()).ToArray());
        Assert.Equal(new[] { 1m, 0m, 2m }, wz.Rows.Cast<DataRow>().Select(r => D(r["消耗"])).ToArray());
        wz = da.fn查询物资台账(false, "", true, "S4", false, true, false, false, "", false, "", false, 0, 0, false, d0, false, d0).Tables[0];
        Assert.Equal("T4-2", wz.Rows.Cast<DataRow>().Single()["单据编号"]);
        wz = da.fn查询物资台账(true, "SW04", false, "", false, false, true, false, "", false, "", false, 0, 0, false, d0, false, d0).Tables[0];
        Assert.Equal("T4-1", wz.Rows.Cast<DataRow>().Single()["单据编号"]);

        DataRow jc = da.fn查询物资结存(false, "", true, "S4", false, "", false, "").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal(new object[] { "SW04", 3m, 360m }, new object[] { jc["职工编码"], D(jc["结存数量"]), D(jc["计划金额"]) });
        Assert.Empty(da.fn查询物资结存(true, "SW04", false, "", false, "", true, "XYZ").Tables[0].Rows);
        DataRow je结存 = da.fn查询金额结存(true, "SW04", true, "S4").Tables[0].Rows.Cast<DataRow>().Single();
        Assert.Equal(70m, D(je结存["结存金额"]));
    }

    [Fact]
    public void 劳保物资_查询保存判重()
    {
        da劳保物资 da = new da劳保物资();
        Data劳保物资 ds = new Data劳保物资();
        da.fn查询所有劳保物资(ds);
        Assert.Equal(new[] { "M001", "M002" }, ds.物料.Rows.Cast<DataRow>().Select(r => r["材料编码"].ToString()).ToArray());

        Data劳保物资 ds受限 = new Data劳保物资();
        da.fn查询指定劳保物资(ds受限, false, "", true, "工作", false, "", false, "", true, false, false, true, false, "");
        Assert.Equal("M002", ds受限.物料.Rows.Cast<DataRow>().Single()["材料编码"]);
        Data劳保物资 ds无 = new Data劳保物资();
        da.fn查询指定劳保物资(ds无, false, "", false, "", false, "", false, "", false, false, true, true, false, "");
        Assert.Empty(ds无.物料.Rows);

        Assert.False(da.fn判断劳保物资是否重复("M003"));
        DataRow r新 = ds.物料.NewRow();
        r新["材料编码"] = "M003"; r新["受限"] = true; r新["禁用"] = false; r新["备注"] = "新增";
        ds.物料.Rows.Add(r新);
        da.fn保存(ds.物料);
        Assert.True(da.fn判断劳保物资是否重复("M003"));
        Assert.Equal("新增", Q("SELECT 备注 FROM LBB劳保物资 WHERE 材料编码 = 'M003'").Rows[0][0]);

        da.fn获取材料信息("M003", out string[] v_信息);
        Assert.Equal(new[] { "C型", "双" }, v_信息);
        da.fn获取材料信息("NONE", out v_信息);
        Assert.Equal(new string[2], v_信息);
    }

    [Fact]
    public void 劳保物资结余_查询()
    {
        fn部门("S6", "结余测试部", "JYCSB", 1, "", 1);
        fn工种("GZ06", "W6GZ");
        fn职工("SW06", "SWF", "S6", "GZ06");
        fn结存("SW06", "M001", 2m);
        fn结存("SW06", "M003", 4.5m);
        da劳保物资结余 da = new da劳保物资结余();
        Data劳保物资结余 ds = new Data劳保物资结余();
        da.fn根据部门查询(ds, "S6");
        Assert.Equal(new[] { 2m, 4.5m }, ds.LBB劳保物资结存.Rows.Cast<DataRow>().OrderBy(r => r["材料编码"]).Select(r => D(r["结存数量"])).ToArray());
        ds = new Data劳保物资结余();
        da.fn根据劳保工种查询(ds, "GZ06");
        Assert.Equal(2, ds.LBB劳保物资结存.Rows.Count);

        ds = new Data劳保物资结余();
        DateTime d0 = DateTime.MinValue;
        da.fn高级查询职工(ds, true, "JYCS", true, "W6", false, "", false, "", true, "SW", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", true, "4");
        DataRow r = ds.LBB劳保物资结存.Rows.Cast<DataRow>().Single();
        Assert.Equal(new object[] { "SW06", "M003", "胶靴", 4.5m }, new object[] { r["职工编码"], r["材料编码"], r["材料名称"], D(r["结存数量"]) });

        Data部门 bm = new Data部门();
        da.fn查询部门(bm);
        Assert.Contains(bm.部门.Rows.Cast<DataRow>(), x => x["部门编码"].ToString() == "S6");
        Data劳保工种 gz = new Data劳保工种();
        da.fn查询劳保工种(gz);
        Assert.Contains(gz.LBB劳保工种.Rows.Cast<DataRow>(), x => x["查询码"].ToString() == "W6GZ");
        Assert.Contains(Q(da.fn职工数据源()).Rows.Cast<DataRow>(), x => x["职工编码"].ToString() == "SW06" && x["劳保工种名称"].ToString() == "工种GZ06");
        Assert.Equal(new[] { "M003", "胶靴", "C型", "双" }, da.fn根据材料编码设置材料信息("M003").Where((s, i) => i != 2).ToArray());
        Assert.Equal(new string[5], da.fn根据材料编码设置材料信息("NONE"));
    }

    [Fact]
    public void 劳保金额结余_查询()
    {
        fn部门("S7", "金额结余部", "JEJYB", 1, "", 1);
        fn工种("GZ07", "W7GZ");
        fn职工("SW07", "SWG", "S7", "GZ07");
        fn职工("SW71", "SWGB", "S7", "GZ07");
        fn结存("SW07", 88.45m);
        da劳保金额结余 da = new da劳保金额结余();
        Data劳保金额结余 ds = new Data劳保金额结余();
        da.fn根据部门查询(ds, "S7");
        Assert.Equal("SW07", ds.LBB劳保金额结存.Rows.Cast<DataRow>().Single()["职工编码"]);
        ds = new Data劳保金额结余();
        da.fn根据劳保工种查询(ds, "GZ07");
        Assert.Single(ds.LBB劳保金额结存.Rows);

        ds = new Data劳保金额结余();
        da.fn高级查询职工(ds, true, "JEJY", true, "W7", false, "", false, "", true, "SWG", false, "", false, "", false, DateTime.MinValue,
            false, "", false, "", false, "", false, "", false, "");
        Assert.Equal(88.45m, D(ds.LBB劳保金额结存.Rows.Cast<DataRow>().Single()["结存金额"]));

        Data部门 bm = new Data部门();
        da.fn查询部门(bm);
        Assert.Contains(bm.部门.Rows.Cast<DataRow>(), x => x["部门编码"].ToString() == "S7");
        Data劳保工种 gz = new Data劳保工种();
        da.fn查询劳保工种(gz);
        Assert.Contains(gz.LBB劳保工种.Rows.Cast<DataRow>(), x => x["劳保工种编码"].ToString() == "GZ07");
        // 没有结存行的职工余额为 0。
        DataRow[] v_源 = Q(da.fn职工数据源()).Select("部门编码 = 'S7'", "职工编码");
        Assert.Equal(new[] { 88.45m, 0m }, v_源.Select(x => D(x["余额"])).ToArray());
    }

    [Fact]
    public void 劳保金额充值状态_查询()
    {
        fn部门("S8", "金额状态部", "JEZTB", 1, "", 1);
        fn工种("GZ08", "W8GZ");
        fn职工("SW08", "SWH", "S8", "GZ08");
        X("INSERT INTO LBB劳保工种金额充值周期 (劳保工种编码, 充值周期, 充值金额, 开始使用日期, 禁用, 备注) VALUES ('GZ08', '1', 60, '2024-01-01', 0, '月度')");
        X("INSERT INTO LBB劳保工种金额充值周期 (劳保工种编码, 充值周期, 充值金额, 开始使用日期, 禁用, 备注) VALUES ('GZ08', '12', 300, '2024-01-01', 1, '年度')");
        X("INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期) VALUES ('SW08', '1', '2024-05-01')");
        X("INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期) VALUES ('SW08', '12', '2024-01-01')");
        da劳保金额充值状态 da = new da劳保金额充值状态();
        Data劳保金额充值状态 ds = new Data劳保金额充值状态();
        da.fn根据部门查询(ds, "S8");
        Assert.Equal(new[] { 60m, 300m }, ds.LBB劳保金额充值状态.Rows.Cast<DataRow>().Select(r => D(r["充值金额"])).OrderBy(x => x).ToArray());
        ds = new Data劳保金额充值状态();
        da.fn根据劳保工种查询(ds, "GZ08");
        Assert.Equal(2, ds.LBB劳保金额充值状态.Rows.Count);

        DateTime d0 = DateTime.MinValue;
        ds = new Data劳保金额充值状态();
        da.fn高级查询职工(ds, true, "JEZT", true, "W8", false, "", false, "", true, "SWH", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", true, "6", false, d0, false, d0, false, d0, false, d0, false);
        DataRow r = ds.LBB劳保金额充值状态.Rows.Cast<DataRow>().Single();
        Assert.Equal(new object[] { "1", new DateTime(2024, 5, 1) }, new object[] { r["充值周期"].ToString(), Convert.ToDateTime(r["最新充值日期"]) });
        // 禁用的周期只在要求禁用时出现。
        ds = new Data劳保金额充值状态();
        da.fn高级查询职工(ds, false, "", false, "", true, "SW08", false, "", false, "", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, d0, false, d0, false, d0, false, d0, true);
        Assert.Equal(300m, D(ds.LBB劳保金额充值状态.Rows.Cast<DataRow>().Single()["充值金额"]));

        Data部门 bm = new Data部门();
        da.fn查询部门(bm);
        Assert.Contains(bm.部门.Rows.Cast<DataRow>(), x => x["部门编码"].ToString() == "S8");
        Data劳保工种 gz = new Data劳保工种();
        da.fn查询劳保工种(gz);
        Assert.Contains(gz.LBB劳保工种.Rows.Cast<DataRow>(), x => x["劳保工种编码"].ToString() == "GZ08");
        Assert.Equal("SW08", Q(da.fn职工数据源().Replace("@1", "SWH")).Rows.Cast<DataRow>().Single()["职工编码"]);
    }

    [Fact]
    public void 劳保物资充值状态_查询()
    {
        fn部门("S9", "物资状态部", "WZZTB", 1, "", 1);
        fn工种("GZ09", "W9GZ");
        fn职工("SW09", "SWI", "S9", "GZ09");
        X("INSERT INTO LBB劳保工种物资充值周期 (劳保工种编码, 材料编码, 是否限量, 充值周期, 充值数量, 开始使用日期, 禁用, 备注) VALUES ('GZ09', 'M002', 1, '6', 2, '2024-01-01', 0, '半年')");
        X("INSERT INTO LBB劳保工种物资充值周期 (劳保工种编码, 材料编码, 是否限量, 充值周期, 充值数量, 开始使用日期, 禁用, 备注) VALUES ('GZ09', 'M001', 0, '12', 1, '2024-01-01', 0, '一年')");
        X("INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期) VALUES ('SW09', 'M002', '2024-07-01')");
        X("INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期) VALUES ('SW09', 'M001', '2024-01-01')");
        da劳保物资充值状态 da = new da劳保物资充值状态();
        Data劳保物资充值状态 ds = new Data劳保物资充值状态();
        da.fn根据部门查询(ds, "S9");
        Assert.Equal(2, ds.LBB劳保物资充值状态.Rows.Count);
        ds = new Data劳保物资充值状态();
        da.fn根据劳保工种查询(ds, "GZ09");
        Assert.Equal(new[] { "M001", "M002" }, ds.LBB劳保物资充值状态.Rows.Cast<DataRow>().Select(r => r["材料编码"].ToString()).OrderBy(x => x).ToArray());

        // 劳保工种按工种的查询码过滤；是否限量总是参与过滤。
        DateTime d0 = DateTime.MinValue;
        ds = new Data劳保物资充值状态();
        da.fn高级查询职工(ds, true, "WZZT", true, "W9G", false, "", false, "", true, "SWI", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "",
            true, "2", false, d0, false, d0, false, d0, false, d0, true, "半", true, false);
        DataRow r = ds.LBB劳保物资充值状态.Rows.Cast<DataRow>().Single();
        Assert.Equal(new object[] { "M002", "工作服", 2m }, new object[] { r["材料编码"], r["材料名称"], D(r["充值数量"]) });
        ds = new Data劳保物资充值状态();
        da.fn高级查询职工(ds, false, "", true, "W9G", false, "", false, "", false, "", false, "", false, "", false, d0,
            false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "", false, "",
            false, "", false, d0, false, d0, false, d0, false, d0, false, "", false, false);
        Assert.Equal("M001", ds.LBB劳保物资充值状态.Rows.Cast<DataRow>().Single()["材料编码"]);

        Data部门 bm = new Data部门();
        da.fn查询部门(bm);
        Assert.Contains(bm.部门.Rows.Cast<DataRow>(), x => x["部门编码"].ToString() == "S9");
        Data劳保工种 gz = new Data劳保工种();
        da.fn查询劳保工种(gz);
        Assert.Contains(gz.LBB劳保工种.Rows.Cast<DataRow>(), x => x["劳保工种编码"].ToString() == "GZ09");
        Assert.Equal("SW09", Q(da.fn职工数据源().Replace("@1", "SWI")).Rows.Cast<DataRow>().Single()["职工编码"]);
        Assert.Equal(new[] { "M002", "工作服", "B型", "套" }, da.fn根据材料编码设置材料信息("M002").Where((s, i) => i != 2).ToArray());
    }

    [Fact]
    public void 劳保金额台账_期初明细合计()
    {
        fn职工("SW10", "SWJ", "01", "GZ01");
        fn结存("SW10", 130m);
        fn台账("SW10", null, 1, 100, "2024-01-02");
        fn台账("SW10", null, 1, 100, "2024-02-02");
        fn台账("SW10", null, 2, 70, "2024-02-29 18:00:00");
        fn台账("SW10", null, 2, 5, "2024-03-01");
        da劳保金额台账 da = new da劳保金额台账();
        DataSet ds = new DataSet();
        da.fn查询劳保金额台账(ds, "SW10", new DateTime(2024, 2, 1), new DateTime(2024, 2, 29));
        DataRow[] rows = ds.Tables["LBB劳保金额台账"].Rows.Cast<DataRow>().ToArray();
        // 期初 100，本期充值 100、消耗 70（结束日当天计入），期末 130。
        Assert.Equal(new[] { "期初结存", "本期合计" }, new[] { rows[0]["摘要"], rows[3]["摘要"] });
        Assert.Equal(new[] { 100m, 200m, 130m, 130m }, rows.Select(r => D(r["结存金额"])).ToArray());
        Assert.Equal(new[] { 100m, 70m }, new[] { D(rows[3]["收入"]), D(rows[3]["支出"]) });
        Assert.Equal("2024年2月", rows[1]["充值周期年月"]);

        Assert.Equal("SW10", Q(da.fn职工数据源().Replace("@1", "SWJ")).Rows.Cast<DataRow>().Single()["职工编码"]);
        Assert.Equal(130m, D(Q(da.fn职工数据源().Replace("@1", "SWJ")).Rows[0]["余额"]));
        Assert.Equal("职工SW10", da.fn根据职工编码查询职工姓名("SW10"));
    }

    [Fact]
    public void 劳保物资台账_期初明细合计()
    {
        fn职工("SW11", "SWK", "01", "GZ01");
        object v_单据ID = fn单据("T11-1", "02", "SW11", "M001", 1, 25, 4, "2024-08-01");
        fn台账("SW11", "M001", 1, 2, "2024-01-02");
        fn台账("SW11", "M001", 1, 2, "2024-07-02");
        fn台账("SW11", "M001", 2, 1, "2024-08-01", v_单据ID);
        fn台账("SW11", "M002", 1, 9, "2024-07-02");
        da劳保物资台账 da = new da劳保物资台账();
        DataSet ds = new DataSet();
        da.fnLBB劳保物资台账(ds, "SW11", "M001", new DateTime(2024, 7, 1), new DateTime(2024, 12, 31));
        DataRow[] rows = ds.Tables["LBB劳保物资台账"].Rows.Cast<DataRow>().ToArray();
        Assert.Equal(new[] { 2m, 4m, 3m, 3m }, rows.Select(r => D(r["结存数量"])).ToArray());
        Assert.Equal("T11-1", rows[2]["单据编号"]);
        Assert.Equal(new[] { 2m, 1m }, new[] { D(rows[3]["收入"]), D(rows[3]["支出"]) });

        Assert.Equal("SW11", Q(da.fn职工数据源().Replace("@1", "SWK")).Rows.Cast<DataRow>().Single()["职工编码"]);
        Assert.Equal(new[] { "职工SW11", "安全帽" }, da.fn获取职工与材料信息("SW11", "M001"));
    }

    [Fact]
    public void 劳保物资消耗综合查询()
    {
        X("DELETE FROM config WHERE 参数 = '矿级核算部门级别'");
        X("INSERT INTO config (参数, 参数值) VALUES ('矿级核算部门级别', '1')");
        fn职工("SW12", "SWL", "01", "GZ01");
        fn职工("SW13", "SWM", "02", "GZ01");
        fn单据("T12-1", "01", "SW12", "M001", 2, 50, 4, "2024-05-03");
        fn单据("T12-2", "01", "SW12", "M001", 1, 25, 4, "2024-05-31 16:00:00");
        fn单据("T12-3", "01", "SW12", "M002", 1, 120, 4, "2024-05-10");
        fn单据("T12-4", "02", "SW13", "M001", 4, 100, 4, "2024-05-10");
        fn单据("T12-5", "01", "SW12", "M001", 9, 225, 3, "2024-05-10");
        fn单据("T12-6", "01", "SW12", "M001", 5, 125, 4, "2024-06-01");
        da劳保物资消耗综合查询 da = new da劳保物资消耗综合查询();

        DataSet ds = new DataSet();
        da.fn查询所有部门(ds, "admin");
        Assert.Equal(new[] { "01", "02" }, ds.Tables["部门"].Rows.Cast<DataRow>().Select(r => r["部门编码"].ToString()).ToArray());
        da.fn查询劳保物资(ds);
        Assert.Contains(ds.Tables["劳保物资"].Rows.Cast<DataRow>(), r => r["材料编码"].ToString() == "M002" && r["单位"].ToString() == "套");

        string v_标题 = "";
        da.fn综合查询(ds, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "01", "M001,M002", "admin", ref v_标题);
        Assert.Contains("2024-05-01", v_标题);
        Assert.Contains("2024-05-31", v_标题);
        DataRow[] rows = ds.Tables["综合查询"].Rows.Cast<DataRow>().ToArray();
        Assert.Equal(new[] { "M001", "M002" }, rows.Select(r => r["材料编码"].ToString()).ToArray());
        Assert.Equal(new[] { 3m, 75m }, new[] { D(rows[0]["数量"]), D(rows[0]["金额"]) });
        // 用户无权的部门不计入。
        DataSet ds2 = new DataSet();
        da.fn综合查询(ds2, new DateTime(2024, 5, 1), new DateTime(2024, 5, 31), "01,02", "M001", "nobody", ref v_标题);
        Assert.Empty(ds2.Tables["综合查询"].Rows);

        DataSet mx = new DataSet();
        da.fn查看明细(mx, Pub.DateTimeEx.NullDateTime, Pub.DateTimeEx.NullDateTime, "01", "M001");
        Assert.Equal(new[] { "T12-1", "T12-2", "T12-6" }, mx.Tables["查询明细"].Rows.Cast<DataRow>().Select(r => r["单据编号"].ToString()).ToArray());
    }

    [Fact]
    public void 选择材料与劳保工种()
    {
        DataSet tree = new DataSet();
        new da选择材料().fn构造树(tree);
        Assert.Contains(tree.Tables["材料类别"].Rows.Cast<DataRow>(), r => r["编码"].ToString() == "01");

        Data选择材料 ds = new Data选择材料();
        new da选择材料().fn查询材料(ds, true, "01", false, "", false, "", false, "", false, false, true);
        DataRow r = ds.物料.Rows.Cast<DataRow>().Single(x => x["材料编码"].ToString() == "M001");
        Assert.False(Pub.ConvertEx.ToBoolean(r["是否限量"]));
        Assert.DoesNotContain(ds.物料.Rows.Cast<DataRow>(), x => x["材料编码"].ToString() == "M002");
        ds = new Data选择材料();
        new da选择材料().fn查询材料(ds, false, "", false, "", true, "胶", false, "", false, false, false);
        Assert.Equal("M003", ds.物料.Rows.Cast<DataRow>().Single()["材料编码"]);

        Data选择劳保工种 gz = new Data选择劳保工种();
        new da选择劳保工种().fn查询指定劳保工种(gz, false, "", false, "", true, "JX", false);
        Assert.Equal("GZ01", gz.LBB劳保工种.Rows.Cast<DataRow>().Single()["劳保工种编码"]);
    }
}
