-- Card swipe of requisitions: summaries, pending lists, detail and confirmation over 材料单据.
-- 料单状态: 1 being edited, 2 waiting for a swipe, 3 swiped (占用, not yet issued), 4 issued (消耗).
-- Summaries and pending lists leave out requisitions still being edited; amounts are 计划金额.
CREATE PROCEDURE wl_刷卡_材料费汇总
    @年 int,
    @月 int,
    @部门编码 varchar(50)
AS
BEGIN
    SELECT 材料类别 = ISNULL(WL.材料类别, ''),
           类别名称 = MAX(LB.名称),
           单据数 = COUNT(*),
           待刷卡金额 = SUM(CASE WHEN DJ.料单状态 = 2 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           已刷卡金额 = SUM(CASE WHEN DJ.料单状态 = 3 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           已消耗金额 = SUM(CASE WHEN DJ.料单状态 = 4 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           合计金额 = SUM(ISNULL(DJ.计划金额, 0))
    FROM 材料单据 AS DJ
        LEFT JOIN 物料 AS WL ON WL.材料编码 = DJ.费用编码
        LEFT JOIN 费用类别 AS LB ON LB.编码 = WL.材料类别
    WHERE DJ.部门编码 = @部门编码
      AND YEAR(DJ.申请日期) = @年 AND MONTH(DJ.申请日期) = @月
      AND DJ.料单状态 IN (2, 3, 4)
    GROUP BY ISNULL(WL.材料类别, '')
    ORDER BY ISNULL(WL.材料类别, '')
END
GO
-- @显示方式: 1 every expense source of the month, 2 only sources with a requisition waiting for a swipe.
CREATE PROCEDURE wl_刷卡_费用来源汇总
    @年 int,
    @月 int,
    @部门编码 varchar(50),
    @显示方式 int = 1
AS
BEGIN
    SELECT 费用来源编码 = ISNULL(DJ.费用来源, ''),
           费用来源名称 = MAX(LY.口径名称),
           单据数 = COUNT(*),
           待刷卡金额 = SUM(CASE WHEN DJ.料单状态 = 2 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           已刷卡金额 = SUM(CASE WHEN DJ.料单状态 = 3 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           已消耗金额 = SUM(CASE WHEN DJ.料单状态 = 4 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           合计金额 = SUM(ISNULL(DJ.计划金额, 0))
    FROM 材料单据 AS DJ
        LEFT JOIN 费用来源 AS LY ON LY.口径编码 = DJ.费用来源
    WHERE DJ.部门编码 = @部门编码
      AND YEAR(DJ.申请日期) = @年 AND MONTH(DJ.申请日期) = @月
      AND DJ.料单状态 IN (2, 3, 4)
    GROUP BY ISNULL(DJ.费用来源, '')
    HAVING @显示方式 <> 2 OR SUM(CASE WHEN DJ.料单状态 = 2 THEN 1 ELSE 0 END) > 0
    ORDER BY ISNULL(DJ.费用来源, '')
END
GO
CREATE PROCEDURE wl_刷卡_费用来源汇总_jgz
    @年 int,
    @月 int,
    @部门编码 varchar(50),
    @显示方式 int = 1
AS
BEGIN
    EXEC wl_刷卡_费用来源汇总 @年, @月, @部门编码, @显示方式
END
GO
CREATE PROCEDURE wl_刷卡_材料消耗用途汇总
    @年 int,
    @月 int,
    @部门编码 varchar(50)
AS
BEGIN
    SELECT 用途 = ISNULL(DJ.用途, ''),
           单据数 = COUNT(*),
           待刷卡金额 = SUM(CASE WHEN DJ.料单状态 = 2 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           已刷卡金额 = SUM(CASE WHEN DJ.料单状态 = 3 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           已消耗金额 = SUM(CASE WHEN DJ.料单状态 = 4 THEN ISNULL(DJ.计划金额, 0) ELSE 0 END),
           合计金额 = SUM(ISNULL(DJ.计划金额, 0))
    FROM 材料单据 AS DJ
    WHERE DJ.部门编码 = @部门编码
      AND YEAR(DJ.申请日期) = @年 AND MONTH(DJ.申请日期) = @月
      AND DJ.料单状态 IN (2, 3, 4)
    GROUP BY ISNULL(DJ.用途, '')
    ORDER BY ISNULL(DJ.用途, '')
END
GO
-- The department's requisitions waiting for a swipe, oldest first.
CREATE PROCEDURE wl_刷卡_材料费待刷卡
    @部门编码 varchar(50)
AS
BEGIN
    SELECT DJ.ID, DJ.单据编号, DJ.申请日期, DJ.部门编码, BM.部门名称,
           DJ.费用来源, DJ.用途,
           材料编码 = DJ.费用编码, WL.材料名称, WL.规格, 单位 = WL.库存单位, WL.材料类别,
           DJ.计划数量, DJ.计划单价, DJ.计划金额, DJ.录入人, DJ.录入时间
    FROM 材料单据 AS DJ
        LEFT JOIN 部门 AS BM ON BM.部门编码 = DJ.部门编码
        LEFT JOIN 物料 AS WL ON WL.材料编码 = DJ.费用编码
    WHERE DJ.部门编码 = @部门编码 AND DJ.料单状态 = 2
    ORDER BY DJ.申请日期, DJ.ID
END
GO
-- As wl_刷卡_材料费待刷卡, with the expense source's name, in expense-source order.
CREATE PROCEDURE wl_刷卡_费用来源待刷卡
    @部门编码 varchar(50)
AS
BEGIN
    SELECT DJ.ID, DJ.单据编号, DJ.申请日期, DJ.部门编码, BM.部门名称,
           DJ.费用来源, 费用来源名称 = LY.口径名称, DJ.用途,
           材料编码 = DJ.费用编码, WL.材料名称, WL.规格, 单位 = WL.库存单位,
           DJ.计划数量, DJ.计划单价, DJ.计划金额, DJ.录入人, DJ.录入时间
    FROM 材料单据 AS DJ
        LEFT JOIN 部门 AS BM ON BM.部门编码 = DJ.部门编码
        LEFT JOIN 物料 AS WL ON WL.材料编码 = DJ.费用编码
        LEFT JOIN 费用来源 AS LY ON LY.口径编码 = DJ.费用来源
    WHERE DJ.部门编码 = @部门编码 AND DJ.料单状态 = 2
    ORDER BY DJ.费用来源, DJ.申请日期, DJ.ID
END
GO
CREATE PROCEDURE wl_刷卡_费用来源待刷卡_jgz
    @部门编码 varchar(50)
AS
BEGIN
    EXEC wl_刷卡_费用来源待刷卡 @部门编码
END
GO
-- Requisition detail, newest first. Each filter applies only when its flag is 1; 是否只显示为来源明细
-- keeps only requisitions that name an expense source; with neither state flag set every state from 2 on
-- is shown; @显示前多少条 0 shows all rows.
CREATE PROCEDURE wl_刷卡_费用来源明细
    @年 int,
    @月 int,
    @部门编码 varchar(50),
    @用途编码 varchar(50),
    @费用来源编码 varchar(50),
    @开始日期 datetime,
    @结束日期 datetime,
    @材料查询码 varchar(50),
    @是否查询材料年月 bit,
    @是否只显示为来源明细 bit,
    @是否查询用途编码 bit,
    @是否查询费用来源编码 bit,
    @是否查询开始日期 bit,
    @是否查询结束日期 bit,
    @是否查询材料查询码 bit,
    @是否查询已占用但未消耗 bit,
    @是否查询已消耗 bit,
    @显示前多少条 int = 0
AS
BEGIN
    DECLARE @条数 int = @显示前多少条
    IF ISNULL(@条数, 0) <= 0
        SET @条数 = 2147483647

    SELECT TOP (@条数)
           DJ.ID, DJ.单据编号, DJ.申请日期, DJ.部门编码, BM.部门名称,
           DJ.费用来源, 费用来源名称 = LY.口径名称, DJ.用途,
           材料编码 = DJ.费用编码, WL.材料名称, WL.规格, 单位 = WL.库存单位,
           DJ.计划数量, DJ.计划单价, DJ.计划金额, DJ.实际数量, DJ.实际金额,
           DJ.料单状态,
           单据状态 = CASE DJ.料单状态 WHEN 2 THEN '待刷卡' WHEN 3 THEN '已刷卡未发放' WHEN 4 THEN '已发放' END,
           DJ.刷卡时间, DJ.发放日期, DJ.录入人
    FROM 材料单据 AS DJ
        LEFT JOIN 部门 AS BM ON BM.部门编码 = DJ.部门编码
        LEFT JOIN 物料 AS WL ON WL.材料编码 = DJ.费用编码
        LEFT JOIN 费用来源 AS LY ON LY.口径编码 = DJ.费用来源
    WHERE DJ.部门编码 = @部门编码
      AND DJ.料单状态 IN (2, 3, 4)
      AND (@是否查询材料年月 = 0 OR (YEAR(DJ.申请日期) = @年 AND MONTH(DJ.申请日期) = @月))
      AND (@是否只显示为来源明细 = 0 OR ISNULL(DJ.费用来源, '') <> '')
      AND (@是否查询用途编码 = 0 OR DJ.用途 = @用途编码)
      AND (@是否查询费用来源编码 = 0 OR DJ.费用来源 = @费用来源编码)
      AND (@是否查询开始日期 = 0 OR DJ.申请日期 >= @开始日期)
      AND (@是否查询结束日期 = 0 OR DJ.申请日期 < DATEADD(day, 1, @结束日期))
      AND (@是否查询材料查询码 = 0 OR CHARINDEX(@材料查询码, ISNULL(WL.拼音, '')) > 0)
      AND ((@是否查询已占用但未消耗 = 0 AND @是否查询已消耗 = 0)
           OR (@是否查询已占用但未消耗 = 1 AND DJ.料单状态 = 3)
           OR (@是否查询已消耗 = 1 AND DJ.料单状态 = 4))
    ORDER BY DJ.申请日期 DESC, DJ.ID DESC
END
GO
-- The older form: the same without 用途 and the row limit.
CREATE PROCEDURE wl_刷卡_费用来源明细_jgz
    @年 int,
    @月 int,
    @部门编码 varchar(50),
    @费用来源编码 varchar(50),
    @开始日期 datetime,
    @结束日期 datetime,
    @材料查询码 varchar(50),
    @是否查询材料年月 bit,
    @是否只显示为来源明细 bit,
    @是否查询费用来源编码 bit,
    @是否查询开始日期 bit,
    @是否查询结束日期 bit,
    @是否查询材料查询码 bit,
    @是否查询已占用但未消耗 bit,
    @是否查询已消耗 bit
AS
BEGIN
    EXEC wl_刷卡_费用来源明细 @年, @月, @部门编码, '', @费用来源编码, @开始日期, @结束日期, @材料查询码,
        @是否查询材料年月, @是否只显示为来源明细, 0, @是否查询费用来源编码, @是否查询开始日期, @是否查询结束日期,
        @是否查询材料查询码, @是否查询已占用但未消耗, @是否查询已消耗, 0
END
GO
-- Confirms one requisition's swipe: waiting (2) → swiped (3), with the swipe time and the operator.
CREATE PROCEDURE wl_刷卡_费用来源确认
    @ID int,
    @操作员 varchar(50)
AS
BEGIN
    UPDATE 材料单据
    SET 料单状态 = 3, 刷卡时间 = GETDATE(), 确认人 = @操作员, 确认时间 = GETDATE()
    WHERE ID = @ID AND 料单状态 = 2
    IF @@ROWCOUNT = 0
    BEGIN
        RAISERROR('料单不存在或不在待刷卡状态', 16, 1)
        RETURN 1
    END
END
GO
