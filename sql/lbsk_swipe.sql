-- Labour protection card swipe, ledgers and consumption report.
-- Goods a job type is given (LBB劳保物资结存) are taken as 是否限量 = 1 rows against that quantity;
-- unrestricted goods (LBB劳保物资.受限 = 0) are bought from the money balance (LBB劳保金额结存) as
-- 是否限量 = 0 rows. A swipe writes a 材料单据 in state 3 (swiped, not issued) that holds ("占用")
-- the quantity or money until it is issued (state 4) or undone; balances are not changed here.
GO

CREATE PROCEDURE WL_刷卡_劳保待刷卡数据
    @职工编码 varchar(20),
    @账户总额 decimal(18,2) OUTPUT,
    @占用总额 decimal(18,2) OUTPUT
AS
BEGIN
    DECLARE @可用金额 decimal(18,2)
    SET @账户总额 = 0
    SELECT @账户总额 = ISNULL(结存金额, 0) FROM LBB劳保金额结存 WHERE 职工编码 = @职工编码
    SELECT @占用总额 = ISNULL(SUM(计划金额), 0) FROM 材料单据
     WHERE 职工编码 = @职工编码 AND 数据来源 = '劳保刷卡' AND 料单状态 = 3 AND ISNULL(是否限量, 0) = 0
    SET @可用金额 = @账户总额 - @占用总额

    CREATE TABLE #占用 (材料编码 varchar(50), 是否限量 bit, 数量 decimal(18,4))
    INSERT INTO #占用 (材料编码, 是否限量, 数量)
    SELECT 费用编码, ISNULL(是否限量, 0), SUM(计划数量) FROM 材料单据
     WHERE 职工编码 = @职工编码 AND 数据来源 = '劳保刷卡' AND 料单状态 = 3
     GROUP BY 费用编码, ISNULL(是否限量, 0)

    SELECT 仓库编码 = ISNULL(WL.仓库, ''), WL.材料编码, WL.材料名称, WL.规格, 单位 = WL.库存单位,
           单价 = CONVERT(decimal(18,2), ISNULL(WL.计划价格, 0)), 类型 = '限量', 是否限量 = CONVERT(bit, 1),
           结存数量 = CONVERT(decimal(18,4), JC.结存数量),
           占用数量 = CONVERT(decimal(18,4), ISNULL(ZY.数量, 0)),
           可领数量 = CONVERT(decimal(18,4), JC.结存数量 - ISNULL(ZY.数量, 0)),
           申请数量 = CONVERT(decimal(18,4), 0), 申请金额 = CONVERT(decimal(18,2), 0),
           单据编号 = CONVERT(varchar(50), ''), 排序 = 1
      FROM LBB劳保物资结存 JC
      INNER JOIN 物料 WL ON WL.材料编码 = JC.材料编码
      INNER JOIN LBB劳保物资 LB ON LB.材料编码 = JC.材料编码 AND ISNULL(LB.禁用, 0) = 0
      LEFT JOIN #占用 ZY ON ZY.材料编码 = JC.材料编码 AND ZY.是否限量 = 1
     WHERE JC.职工编码 = @职工编码 AND (JC.结存数量 > 0 OR ZY.数量 > 0)
    UNION ALL
    SELECT ISNULL(WL.仓库, ''), WL.材料编码, WL.材料名称, WL.规格, WL.库存单位,
           CONVERT(decimal(18,2), ISNULL(WL.计划价格, 0)), '金额', CONVERT(bit, 0),
           CONVERT(decimal(18,4), 0),
           CONVERT(decimal(18,4), ISNULL(ZY.数量, 0)),
           CONVERT(decimal(18,4), CASE WHEN ISNULL(WL.计划价格, 0) > 0 AND @可用金额 > 0
                THEN CAST(@可用金额 / WL.计划价格 AS int) ELSE 0 END),
           CONVERT(decimal(18,4), 0), CONVERT(decimal(18,2), 0), CONVERT(varchar(50), ''), 2
      FROM LBB劳保物资 LB
      INNER JOIN 物料 WL ON WL.材料编码 = LB.材料编码
      LEFT JOIN #占用 ZY ON ZY.材料编码 = LB.材料编码 AND ZY.是否限量 = 0
     WHERE ISNULL(LB.受限, 0) = 0 AND ISNULL(LB.禁用, 0) = 0
    ORDER BY 排序, 材料编码
END
GO

CREATE PROCEDURE WL_刷卡_劳保刷卡确认
    @操作员 varchar(50),
    @部门编码 varchar(50),
    @职工编码 varchar(50),
    @申请日期 datetime,
    @仓库编码 varchar(50),
    @材料编码 varchar(50),
    @材料名称 varchar(100),
    @规格 varchar(200),
    @单位 varchar(50),
    @数量 decimal(18,4),
    @单价 decimal(18,4),
    @申请金额 decimal(18,2),
    @是否限量 bit,
    @单据编号 varchar(50) OUTPUT,
    @最终核算部门编码 varchar(50) OUTPUT,
    @最终核算部门名称 varchar(50) OUTPUT
AS
BEGIN
    DECLARE @受限 bit, @结存 decimal(18,4), @占用 decimal(18,4), @账户 decimal(18,2), @占用金额 decimal(18,2)
    DECLARE @部门 varchar(50), @上级 varchar(50), @是否核算 bit, @名称 varchar(50), @层 int, @流水号 varchar(100)

    IF ISNULL(@数量, 0) <= 0
    BEGIN
        RAISERROR('申请数量必须大于0！', 16, 1)
        RETURN 1
    END
    SET @受限 = NULL
    SELECT @受限 = ISNULL(受限, 0) FROM LBB劳保物资 WHERE 材料编码 = @材料编码 AND ISNULL(禁用, 0) = 0
    IF @受限 IS NULL
    BEGIN
        RAISERROR('该物资不是可用的劳保物资！', 16, 1)
        RETURN 1
    END

    IF @是否限量 = 1
    BEGIN
        SELECT @结存 = ISNULL(SUM(结存数量), 0) FROM LBB劳保物资结存 WHERE 职工编码 = @职工编码 AND 材料编码 = @材料编码
        SELECT @占用 = ISNULL(SUM(计划数量), 0) FROM 材料单据
         WHERE 职工编码 = @职工编码 AND 费用编码 = @材料编码 AND 数据来源 = '劳保刷卡' AND 料单状态 = 3 AND 是否限量 = 1
        IF @数量 > @结存 - @占用
        BEGIN
            RAISERROR('劳保物资可领数量不足！', 16, 1)
            RETURN 1
        END
    END
    ELSE
    BEGIN
        IF @受限 = 1
        BEGIN
            RAISERROR('受限劳保物资只能按结存数量领取！', 16, 1)
            RETURN 1
        END
        SELECT @账户 = ISNULL(SUM(结存金额), 0) FROM LBB劳保金额结存 WHERE 职工编码 = @职工编码
        SELECT @占用金额 = ISNULL(SUM(计划金额), 0) FROM 材料单据
         WHERE 职工编码 = @职工编码 AND 数据来源 = '劳保刷卡' AND 料单状态 = 3 AND ISNULL(是否限量, 0) = 0
        IF @申请金额 > @账户 - @占用金额
        BEGIN
            RAISERROR('劳保账户余额不足！', 16, 1)
            RETURN 1
        END
    END

    -- The cost is booked to the nearest department up the tree that keeps its own accounts.
    SET @部门 = @部门编码
    SET @层 = 0
    WHILE @层 < 20
    BEGIN
        SET @名称 = NULL
        SELECT @名称 = 部门名称, @上级 = ISNULL(上级, ''), @是否核算 = ISNULL(是否核算, 0) FROM 部门 WHERE 部门编码 = @部门
        IF @名称 IS NULL
        BEGIN
            RAISERROR('部门不存在，不能确认！', 16, 1)
            RETURN 1
        END
        IF @是否核算 = 1 OR @上级 = ''
            BREAK
        SET @部门 = @上级
        SET @层 = @层 + 1
    END
    SET @最终核算部门编码 = @部门
    SET @最终核算部门名称 = @名称

    EXEC dbo.sp_GetNewID '劳保刷卡', 1, @流水号 OUTPUT
    SET @单据编号 = 'LBSK' + RIGHT('000000' + @流水号, 6)

    INSERT INTO 材料单据 (单据编号, 申请日期, 部门编码, 仓库编码, 费用编码, 费用名称, 规格, 单位,
        计划数量, 计划单价, 计划金额, 录入人, 录入时间, 申请人, 申请时间, 料单状态, 记帐标志,
        是否已打印领料凭证, 刷卡时间, 职工编码, 数据来源, 是否限量)
    VALUES (@单据编号, @申请日期, @部门, @仓库编码, @材料编码, @材料名称, @规格, @单位,
        @数量, @单价, @申请金额, @操作员, GETDATE(), @职工编码, GETDATE(), 3, 0,
        0, GETDATE(), @职工编码, '劳保刷卡', @是否限量)
    RETURN 0
END
GO

CREATE PROCEDURE dbo.sp_LBB劳保金额台账
    @职工编码 varchar(20),
    @开始日期 datetime,
    @结束日期 datetime
AS
BEGIN
    DECLARE @截止 datetime, @期初 decimal(18,2), @收入 decimal(18,2), @支出 decimal(18,2)
    SET @截止 = DATEADD(day, 1, @结束日期)
    SELECT @期初 = ISNULL(SUM(CASE WHEN 出入类型 = 1 THEN 金额 ELSE -金额 END), 0)
      FROM LBB劳保金额台账 WHERE 职工编码 = @职工编码 AND 操作时间 < @开始日期
    SELECT @收入 = ISNULL(SUM(CASE WHEN 出入类型 = 1 THEN 金额 ELSE 0 END), 0),
           @支出 = ISNULL(SUM(CASE WHEN 出入类型 = 2 THEN 金额 ELSE 0 END), 0)
      FROM LBB劳保金额台账 WHERE 职工编码 = @职工编码 AND 操作时间 >= @开始日期 AND 操作时间 < @截止

    SELECT 排序 = 0, ID = 0, 日期 = CONVERT(datetime, @开始日期), 摘要 = CONVERT(varchar(50), '期初结存'),
           类型 = CONVERT(varchar(20), NULL), 充值周期年月 = CONVERT(varchar(20), NULL),
           收入 = CONVERT(decimal(18,2), 0), 支出 = CONVERT(decimal(18,2), 0), 结存金额 = @期初,
           操作员姓名 = CONVERT(varchar(50), NULL)
    UNION ALL
    SELECT 1, TZ.ID, TZ.操作时间, ISNULL(LX.口径名称, ''), TZ.类型,
           CONVERT(varchar(10), YEAR(TZ.充值周期所属日期)) + '年' + CONVERT(varchar(6), MONTH(TZ.充值周期所属日期)) + '月',
           CASE WHEN TZ.出入类型 = 1 THEN TZ.金额 ELSE 0 END,
           CASE WHEN TZ.出入类型 = 2 THEN TZ.金额 ELSE 0 END,
           @期初 + (SELECT SUM(CASE WHEN T2.出入类型 = 1 THEN T2.金额 ELSE -T2.金额 END) FROM LBB劳保金额台账 T2
                    WHERE T2.职工编码 = @职工编码 AND T2.操作时间 >= @开始日期 AND T2.操作时间 < @截止 AND T2.ID <= TZ.ID),
           USR.用户姓名
      FROM LBB劳保金额台账 TZ
      LEFT JOIN 系统口径 LX ON LX.口径类别 = 'LBB劳保台账类型' AND LX.口径编码 = TZ.类型
      LEFT JOIN Users USR ON USR.登录名 = TZ.操作员
     WHERE TZ.职工编码 = @职工编码 AND TZ.操作时间 >= @开始日期 AND TZ.操作时间 < @截止
    UNION ALL
    SELECT 2, 0, @结束日期, '本期合计', NULL, NULL, @收入, @支出, @期初 + @收入 - @支出, NULL
    ORDER BY 排序, ID
END
GO

CREATE PROCEDURE sp_LBB劳保物资台账
    @职工编码 varchar(20),
    @材料编码 varchar(20),
    @开始日期 datetime,
    @结束日期 datetime
AS
BEGIN
    DECLARE @截止 datetime, @期初 decimal(18,4), @收入 decimal(18,4), @支出 decimal(18,4)
    SET @截止 = DATEADD(day, 1, @结束日期)
    SELECT @期初 = ISNULL(SUM(CASE WHEN 出入类型 = 1 THEN 数量 ELSE -数量 END), 0)
      FROM LBB劳保物资台账 WHERE 职工编码 = @职工编码 AND 材料编码 = @材料编码 AND 操作时间 < @开始日期
    SELECT @收入 = ISNULL(SUM(CASE WHEN 出入类型 = 1 THEN 数量 ELSE 0 END), 0),
           @支出 = ISNULL(SUM(CASE WHEN 出入类型 = 2 THEN 数量 ELSE 0 END), 0)
      FROM LBB劳保物资台账
     WHERE 职工编码 = @职工编码 AND 材料编码 = @材料编码 AND 操作时间 >= @开始日期 AND 操作时间 < @截止

    SELECT 排序 = 0, ID = 0, 日期 = CONVERT(datetime, @开始日期), 摘要 = CONVERT(varchar(50), '期初结存'),
           类型 = CONVERT(varchar(20), NULL), 充值周期年月 = CONVERT(varchar(20), NULL),
           单据编号 = CONVERT(varchar(50), NULL),
           收入 = CONVERT(decimal(18,4), 0), 支出 = CONVERT(decimal(18,4), 0), 结存数量 = @期初,
           操作员姓名 = CONVERT(varchar(50), NULL)
    UNION ALL
    SELECT 1, TZ.ID, TZ.操作时间, ISNULL(LX.口径名称, ''), TZ.类型,
           CONVERT(varchar(10), YEAR(TZ.充值周期所属日期)) + '年' + CONVERT(varchar(6), MONTH(TZ.充值周期所属日期)) + '月',
           DJ.单据编号,
           CASE WHEN TZ.出入类型 = 1 THEN TZ.数量 ELSE 0 END,
           CASE WHEN TZ.出入类型 = 2 THEN TZ.数量 ELSE 0 END,
           @期初 + (SELECT SUM(CASE WHEN T2.出入类型 = 1 THEN T2.数量 ELSE -T2.数量 END) FROM LBB劳保物资台账 T2
                    WHERE T2.职工编码 = @职工编码 AND T2.材料编码 = @材料编码
                      AND T2.操作时间 >= @开始日期 AND T2.操作时间 < @截止 AND T2.ID <= TZ.ID),
           USR.用户姓名
      FROM LBB劳保物资台账 TZ
      LEFT JOIN 系统口径 LX ON LX.口径类别 = 'LBB劳保台账类型' AND LX.口径编码 = TZ.类型
      LEFT JOIN Users USR ON USR.登录名 = TZ.操作员
      LEFT JOIN 材料单据 DJ ON DJ.ID = TZ.材料单据_ID
     WHERE TZ.职工编码 = @职工编码 AND TZ.材料编码 = @材料编码 AND TZ.操作时间 >= @开始日期 AND TZ.操作时间 < @截止
    UNION ALL
    SELECT 2, 0, @结束日期, '本期合计', NULL, NULL, NULL, @收入, @支出, @期初 + @收入 - @支出, NULL
    ORDER BY 排序, ID
END
GO

CREATE PROCEDURE dbo.sp_LBB劳保物资消耗综合查询
    @开始日期 datetime,
    @结束日期 datetime,
    @选择部门 varchar(8000),
    @选择劳保物资 varchar(8000),
    @登录名 varchar(50),
    @输出标题 varchar(8000) OUTPUT
AS
BEGIN
    DECLARE @截止 datetime
    SET @截止 = DATEADD(day, 1, @结束日期)
    SET @输出标题 = '劳保物资消耗综合查询（' + CONVERT(varchar(10), @开始日期, 23) + ' 至 ' + CONVERT(varchar(10), @结束日期, 23) + '）'

    -- Issued (state 4) swipe requisitions of the listed departments the user may see, per material.
    SELECT DJ.部门编码, BM.部门名称, 材料编码 = DJ.费用编码, WL.材料名称, WL.规格, 单位 = WL.库存单位,
           数量 = SUM(ISNULL(DJ.实际数量, DJ.计划数量)), 金额 = SUM(ISNULL(DJ.实际金额, DJ.计划金额)),
           单据数 = COUNT(*)
      FROM 材料单据 DJ
      INNER JOIN 部门 BM ON BM.部门编码 = DJ.部门编码
      LEFT JOIN 物料 WL ON WL.材料编码 = DJ.费用编码
     WHERE DJ.数据来源 = '劳保刷卡' AND DJ.料单状态 = 4
       AND DJ.发放日期 >= @开始日期 AND DJ.发放日期 < @截止
       AND CHARINDEX(',' + DJ.部门编码 + ',', ',' + @选择部门 + ',') > 0
       AND CHARINDEX(',' + DJ.费用编码 + ',', ',' + @选择劳保物资 + ',') > 0
       AND EXISTS (SELECT 1 FROM 用户部门 YHBM WHERE YHBM.用户编码 = @登录名 AND YHBM.部门编码 = DJ.部门编码)
     GROUP BY DJ.部门编码, BM.部门名称, DJ.费用编码, WL.材料名称, WL.规格, WL.库存单位
     ORDER BY DJ.部门编码, DJ.费用编码
END
GO
