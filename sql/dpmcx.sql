-- Wall displays (src/DPMCX, src/DPMCX_OLD) and personal income (src/GRSKCX).
-- 部门明细: an entry with 派生=0 is the department's own charge (expense); its mirrored
-- counter-entry (派生=1) is the other department's receipt (income).
-- 材料单据: material cost is 实际金额, dated by 申请日期; a month is its 月结期间 row.
-- 职工日资: a month is the calendar month of 日期.
GO
CREATE PROCEDURE dbo.sp_DPM_材料查询_领导查询_按部门
    @当前日期 datetime,
    @是否生成合计 int = 0
AS
BEGIN
    -- Per department: the day's material cost and the cost of the period up to that day.
    DECLARE @日 datetime, @起始日期 datetime
    SET @日 = CONVERT(datetime, CONVERT(varchar(10), @当前日期, 23))
    SET @起始日期 = @日
    SELECT @起始日期 = 起始日期 FROM 月结期间 WHERE 起始日期 <= @日 AND 结束日期 >= @日
    SELECT T.部门编码, T.部门名称, T.当日金额, T.本期金额
    FROM (
        SELECT 0 AS 序, DJ.部门编码, BM.部门名称,
            SUM(CASE WHEN DJ.申请日期 >= @日 THEN ISNULL(DJ.实际金额, 0) ELSE 0 END) AS 当日金额,
            SUM(ISNULL(DJ.实际金额, 0)) AS 本期金额
        FROM 材料单据 DJ INNER JOIN 部门 BM ON BM.部门编码 = DJ.部门编码
        WHERE DJ.申请日期 >= @起始日期 AND DJ.申请日期 < DATEADD(day, 1, @日)
        GROUP BY DJ.部门编码, BM.部门名称
        UNION ALL
        SELECT 1, NULL, '合计',
            ISNULL(SUM(CASE WHEN DJ.申请日期 >= @日 THEN DJ.实际金额 ELSE 0 END), 0),
            ISNULL(SUM(DJ.实际金额), 0)
        FROM 材料单据 DJ INNER JOIN 部门 BM ON BM.部门编码 = DJ.部门编码
        WHERE DJ.申请日期 >= @起始日期 AND DJ.申请日期 < DATEADD(day, 1, @日)
        HAVING @是否生成合计 = 1
    ) T
    ORDER BY T.序, T.部门编码
END
GO
CREATE PROCEDURE dbo.sp_DPM_部门分项费用汇总表
AS
BEGIN
    -- Each department's charges per 科目 in the market-settlement month.
    EXEC dbo.sp_JGZ_分项费用汇总表 '市场化月结月份'
END
GO
CREATE PROCEDURE dbo.sp_JGZ_结算汇总表
AS
BEGIN
    -- Each department's settled charges in the month-end month.
    DECLARE @年 int, @月 int
    SELECT @年 = CAST(LEFT(值, 4) AS int), @月 = CAST(RIGHT(值, 2) AS int) FROM 系统参数 WHERE 名称 = '月结月份'
    SELECT MX.部门编码, BM.部门名称, COUNT(*) AS 笔数, SUM(MX.金额) AS 结算金额
    FROM 部门明细 MX INNER JOIN 部门 BM ON BM.部门编码 = MX.部门编码
    WHERE MX.年 = @年 AND MX.月 = @月 AND ISNULL(MX.派生, 0) = 0
    GROUP BY MX.部门编码, BM.部门名称
    ORDER BY MX.部门编码
END
GO
CREATE PROCEDURE dbo.sp_JGZ_分项费用汇总表
    @月份参数 varchar(50) = '月结月份'
AS
BEGIN
    -- Each department's charges per 科目 in the month that the 系统参数 row @月份参数 names (the month-end month).
    DECLARE @年 int, @月 int
    SELECT @年 = CAST(LEFT(值, 4) AS int), @月 = CAST(RIGHT(值, 2) AS int) FROM 系统参数 WHERE 名称 = @月份参数
    SELECT MX.部门编码, BM.部门名称, MX.科目编码, KM.科目名称, SUM(MX.金额) AS 金额
    FROM 部门明细 MX
        INNER JOIN 部门 BM ON BM.部门编码 = MX.部门编码
        LEFT JOIN 科目 KM ON KM.科目编码 = MX.科目编码
    WHERE MX.年 = @年 AND MX.月 = @月 AND ISNULL(MX.派生, 0) = 0
    GROUP BY MX.部门编码, BM.部门名称, MX.科目编码, KM.科目名称
    ORDER BY MX.部门编码, MX.科目编码
END
GO
CREATE PROCEDURE dbo.sp_JGZ_材料费实时汇总表
    @费用来源 varchar(50)
AS
BEGIN
    -- Each department's material cost of the month-end month's period so far, for one expense
    -- source (all sources when empty).
    DECLARE @年 int, @月 int, @起始日期 datetime, @结束日期 datetime
    SELECT @年 = CAST(LEFT(值, 4) AS int), @月 = CAST(RIGHT(值, 2) AS int) FROM 系统参数 WHERE 名称 = '月结月份'
    SELECT @起始日期 = 起始日期, @结束日期 = 结束日期 FROM 月结期间 WHERE 年 = @年 AND 月 = @月
    SELECT DJ.部门编码, BM.部门名称, SUM(DJ.实际金额) AS 材料费
    FROM 材料单据 DJ INNER JOIN 部门 BM ON BM.部门编码 = DJ.部门编码
    WHERE DJ.申请日期 >= @起始日期 AND DJ.申请日期 < DATEADD(day, 1, @结束日期)
        AND (ISNULL(@费用来源, '') = '' OR DJ.费用来源 = @费用来源)
    GROUP BY DJ.部门编码, BM.部门名称
    ORDER BY DJ.部门编码
END
GO
CREATE PROCEDURE dbo.sp_JGZ_材料费上月汇总表
    @费用来源 varchar(50)
AS
BEGIN
    -- As sp_JGZ_材料费实时汇总表, for the period before the month-end month.
    DECLARE @年 int, @月 int, @起始日期 datetime, @结束日期 datetime
    SELECT @年 = CAST(LEFT(值, 4) AS int), @月 = CAST(RIGHT(值, 2) AS int) FROM 系统参数 WHERE 名称 = '月结月份'
    SET @月 = @月 - 1
    IF @月 = 0
    BEGIN
        SET @月 = 12
        SET @年 = @年 - 1
    END
    SELECT @起始日期 = 起始日期, @结束日期 = 结束日期 FROM 月结期间 WHERE 年 = @年 AND 月 = @月
    SELECT DJ.部门编码, BM.部门名称, SUM(DJ.实际金额) AS 材料费
    FROM 材料单据 DJ INNER JOIN 部门 BM ON BM.部门编码 = DJ.部门编码
    WHERE DJ.申请日期 >= @起始日期 AND DJ.申请日期 < DATEADD(day, 1, @结束日期)
        AND (ISNULL(@费用来源, '') = '' OR DJ.费用来源 = @费用来源)
    GROUP BY DJ.部门编码, BM.部门名称
    ORDER BY DJ.部门编码
END
GO
CREATE PROCEDURE dbo.sp_JGZ_部门收支考核
    @部门编码 varchar(50),
    @年 int,
    @月 int
AS
BEGIN
    -- Each department's (or the given department's and its sub-departments') receipts and charges
    -- of the month, and the balance.
    SELECT MX.部门编码, BM.部门名称,
        SUM(CASE WHEN ISNULL(MX.派生, 0) = 1 THEN MX.金额 ELSE 0 END) AS 收入,
        SUM(CASE WHEN ISNULL(MX.派生, 0) = 0 THEN MX.金额 ELSE 0 END) AS 支出,
        SUM(CASE WHEN ISNULL(MX.派生, 0) = 1 THEN MX.金额 ELSE -MX.金额 END) AS 结余
    FROM 部门明细 MX INNER JOIN 部门 BM ON BM.部门编码 = MX.部门编码
    WHERE MX.年 = @年 AND MX.月 = @月 AND MX.部门编码 LIKE ISNULL(@部门编码, '') + '%'
    GROUP BY MX.部门编码, BM.部门名称
    ORDER BY MX.部门编码
END
GO
CREATE PROCEDURE dbo.sp_JGZ_部门收入查询
    @部门编码 varchar(50),
    @年 int,
    @月 int
AS
BEGIN
    -- Each employee's daily-pay income of the month, per department, highest first.
    SELECT RZ.部门编码, BM.部门名称, RZ.职工编码, ZG.职工姓名, SUM(RZ.收入) AS 收入
    FROM 职工日资 RZ
        INNER JOIN 部门 BM ON BM.部门编码 = RZ.部门编码
        INNER JOIN 职工 ZG ON ZG.职工编码 = RZ.职工编码
    WHERE YEAR(RZ.日期) = @年 AND MONTH(RZ.日期) = @月 AND RZ.部门编码 LIKE ISNULL(@部门编码, '') + '%'
    GROUP BY RZ.部门编码, BM.部门名称, RZ.职工编码, ZG.职工姓名
    ORDER BY RZ.部门编码, SUM(RZ.收入) DESC, RZ.职工编码
END
GO
CREATE PROCEDURE dbo.sp_JGZ_矿控材料实时汇总表
AS
BEGIN
    -- The material cost of the month-end month's period so far, per material category.
    DECLARE @年 int, @月 int, @起始日期 datetime, @结束日期 datetime
    SELECT @年 = CAST(LEFT(值, 4) AS int), @月 = CAST(RIGHT(值, 2) AS int) FROM 系统参数 WHERE 名称 = '月结月份'
    SELECT @起始日期 = 起始日期, @结束日期 = 结束日期 FROM 月结期间 WHERE 年 = @年 AND 月 = @月
    SELECT WL.材料类别, LB.名称 AS 材料类别名称, SUM(DJ.实际金额) AS 材料费
    FROM 材料单据 DJ
        INNER JOIN 物料 WL ON WL.材料编码 = DJ.费用编码
        LEFT JOIN 费用类别 LB ON LB.编码 = WL.材料类别
    WHERE DJ.申请日期 >= @起始日期 AND DJ.申请日期 < DATEADD(day, 1, @结束日期)
    GROUP BY WL.材料类别, LB.名称
    ORDER BY WL.材料类别
END
GO
CREATE PROCEDURE dbo.sp_JGZ_材料计划与实际对比
    @类型 varchar(50)
AS
BEGIN
    -- Each department's planned and actual material cost for the month-end month's plan, for
    -- one 大类 (all when empty).
    DECLARE @年 int, @月 int
    SELECT @年 = CAST(LEFT(值, 4) AS int), @月 = CAST(RIGHT(值, 2) AS int) FROM 系统参数 WHERE 名称 = '月结月份'
    SELECT DJ.部门编码, BM.部门名称, SUM(DJ.计划金额) AS 计划金额, SUM(DJ.实际金额) AS 实际金额,
        ISNULL(SUM(DJ.计划金额), 0) - ISNULL(SUM(DJ.实际金额), 0) AS 差额
    FROM 材料单据 DJ INNER JOIN 部门 BM ON BM.部门编码 = DJ.部门编码
    WHERE DJ.计划年 = @年 AND DJ.计划月 = @月 AND (ISNULL(@类型, '') = '' OR DJ.大类 = @类型)
    GROUP BY DJ.部门编码, BM.部门名称
    ORDER BY DJ.部门编码
END
GO
CREATE PROCEDURE dbo.sp_GRA_CX个人收入月报
    @部门编码 varchar(50),
    @年 int,
    @月 int,
    @内部调动人员 int,
    @统计方法 int,
    @收入类别 varchar(50),
    @分配类别 varchar(50),
    @收入类别组 varchar(8000)
AS
BEGIN
    -- Each employee's daily-pay income of the month in the department (and its sub-departments).
    -- Staff registered in another department count only when @内部调动人员 = 1. @统计方法 1 keeps
    -- the wage category @收入类别, 2 the category @分配类别, any other value every category; a
    -- non-empty @收入类别组 (comma-separated wage categories) keeps only those.
    SELECT RZ.部门编码, BM.部门名称, RZ.职工编码, ZG.职工姓名, SUM(RZ.收入) AS 收入
    FROM 职工日资 RZ
        INNER JOIN 部门 BM ON BM.部门编码 = RZ.部门编码
        INNER JOIN 职工 ZG ON ZG.职工编码 = RZ.职工编码
    WHERE YEAR(RZ.日期) = @年 AND MONTH(RZ.日期) = @月
        AND RZ.部门编码 LIKE ISNULL(@部门编码, '') + '%'
        AND (@内部调动人员 = 1 OR ZG.在册部门 LIKE ISNULL(@部门编码, '') + '%')
        AND (@统计方法 <> 1 OR RZ.工资类别 = @收入类别)
        AND (@统计方法 <> 2 OR RZ.工资类别 = @分配类别)
        AND (ISNULL(@收入类别组, '') = '' OR CHARINDEX(',' + RZ.工资类别 + ',', ',' + @收入类别组 + ',') > 0)
    GROUP BY RZ.部门编码, BM.部门名称, RZ.职工编码, ZG.职工姓名
    ORDER BY RZ.部门编码, RZ.职工编码
END
GO
