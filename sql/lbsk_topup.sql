-- Labour protection top-up, adjustment, initialisation

CREATE TABLE SYS流水号 (
    别名 varchar(100) NOT NULL PRIMARY KEY,
    流水号 int NOT NULL
)
GO

-- The serial number kept for an alias: 1 moves it on by one and returns the new one, 0 returns the current one.
CREATE PROCEDURE dbo.sp_GetNewID
    @别名 varchar(100),
    @写流水号 int,
    @输出流水号 varchar(100) OUTPUT
AS
BEGIN
    DECLARE @n int
    SET @n = 0
    SELECT @n = 流水号 FROM SYS流水号 WHERE 别名 = @别名
    IF @写流水号 = 1
    BEGIN
        SET @n = @n + 1
        UPDATE SYS流水号 SET 流水号 = @n WHERE 别名 = @别名
        IF @@ROWCOUNT = 0
            INSERT INTO SYS流水号 (别名, 流水号) VALUES (@别名, @n)
    END
    SET @输出流水号 = CONVERT(varchar(100), @n)
    RETURN 0
END
GO

-- Pinyin initials of a Chinese text: each character is placed between the first characters of the
-- initials in GB2312 pinyin order (啊 芭 擦 … 匝, up to 座); anything else passes through unchanged.
CREATE FUNCTION dbo.fn_GetPy (@文本 nvarchar(4000))
RETURNS nvarchar(4000)
AS
BEGIN
    DECLARE @结果 nvarchar(4000), @字 nvarchar(1), @i int
    SET @结果 = ''
    SET @i = 1
    WHILE @i <= LEN(@文本)
    BEGIN
        SET @字 = SUBSTRING(@文本, @i, 1)
        SET @结果 = @结果 + CASE
            WHEN @字 < N'啊' OR @字 > N'座' THEN @字
            WHEN @字 < N'芭' THEN 'A' WHEN @字 < N'擦' THEN 'B' WHEN @字 < N'搭' THEN 'C'
            WHEN @字 < N'蛾' THEN 'D' WHEN @字 < N'发' THEN 'E' WHEN @字 < N'噶' THEN 'F'
            WHEN @字 < N'哈' THEN 'G' WHEN @字 < N'击' THEN 'H' WHEN @字 < N'喀' THEN 'J'
            WHEN @字 < N'垃' THEN 'K' WHEN @字 < N'妈' THEN 'L' WHEN @字 < N'拿' THEN 'M'
            WHEN @字 < N'哦' THEN 'N' WHEN @字 < N'啪' THEN 'O' WHEN @字 < N'期' THEN 'P'
            WHEN @字 < N'然' THEN 'Q' WHEN @字 < N'撒' THEN 'R' WHEN @字 < N'塌' THEN 'S'
            WHEN @字 < N'挖' THEN 'T' WHEN @字 < N'昔' THEN 'W' WHEN @字 < N'压' THEN 'X'
            WHEN @字 < N'匝' THEN 'Y' ELSE 'Z' END
        SET @i = @i + 1
    END
    RETURN @结果
END
GO

-- Credits the chosen employees (whole mine / LBBTP选择职工 of @批次 / department-code prefix / job
-- type / one employee) with every money and goods cycle that falls due up to the month of
-- @充值到年月. A cycle is due first in the month of the later of its 开始使用日期 and the employee's
-- 劳保初始日期/劳保工种变动初始日期, then every 充值周期 months after the last credited month kept in
-- the 充值状态 tables, so no cycle is credited twice. Employees with neither date (not yet
-- initialised) get nothing. Goods cycles are the quantity-limited ones of
-- enabled materials. With 选择金额周期/选择物资周期 and a batch above 0, only the per-employee cycles
-- staged in LBBTP设置金额周期/LBBTP设置物资周期 of that batch count. @只预览 = 1 (used by
-- WL_刷卡_劳保充值_预览) returns the rows it would credit and writes nothing.
CREATE PROCEDURE dbo.WL_刷卡_劳保充值
    @充值到年月 datetime,
    @物资充值 bit,
    @金额充值 bit,
    @批次 int,
    @类别 nvarchar(50),
    @操作员 varchar(50),
    @选择金额周期 bit,
    @金额周期批次 int,
    @选择物资周期 bit,
    @物资周期批次 int,
    @全矿职工充值 bit,
    @选择职工充值 bit,
    @部门职工充值 bit,
    @部门编码 varchar(20),
    @工种职工充值 bit,
    @劳保工种编码 varchar(20),
    @单个职工充值 bit,
    @职工编码 varchar(20),
    @只预览 bit = 0
AS
BEGIN
    DECLARE @到 datetime
    SET @到 = CONVERT(datetime, LEFT(CONVERT(varchar(8), @充值到年月, 112), 6) + '01')

    CREATE TABLE #职工 (职工编码 varchar(20), 劳保工种 varchar(20), 起始日期 datetime)
    INSERT INTO #职工 (职工编码, 劳保工种, 起始日期)
    SELECT 职工编码, 劳保工种,
        CASE WHEN 劳保工种变动初始日期 IS NULL OR 劳保初始日期 > 劳保工种变动初始日期
             THEN 劳保初始日期 ELSE 劳保工种变动初始日期 END
    FROM 职工
    WHERE ISNULL(劳保工种, '') <> '' AND (劳保初始日期 IS NOT NULL OR 劳保工种变动初始日期 IS NOT NULL)
      AND (@全矿职工充值 = 1 OR @选择职工充值 = 1 OR @部门职工充值 = 1 OR @工种职工充值 = 1 OR @单个职工充值 = 1)
      AND (@全矿职工充值 = 1 OR (
               (@选择职工充值 = 0 OR 职工编码 IN (SELECT 职工编码 FROM LBBTP选择职工 WHERE 批次 = @批次))
           AND (@部门职工充值 = 0 OR 在册部门 LIKE @部门编码 + '%')
           AND (@工种职工充值 = 0 OR 劳保工种 = @劳保工种编码)
           AND (@单个职工充值 = 0 OR 职工编码 = @职工编码)))

    -- One row per employee and cycle; 物资 = 0 money (数量 = amount), 1 goods.
    CREATE TABLE #周期 (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, 物资 bit, 职工编码 varchar(20),
        劳保工种 varchar(20), 充值周期 int, 材料编码 varchar(20), 是否受限物资 bit, 数量 decimal(18,4),
        起始日期 datetime, 下次日期 datetime, 最后日期 datetime)
    IF @金额充值 = 1
        INSERT INTO #周期 (物资, 职工编码, 劳保工种, 充值周期, 材料编码, 是否受限物资, 数量, 起始日期, 下次日期)
        SELECT 0, zg.职工编码, zg.劳保工种, zq.充值周期, NULL, NULL, ISNULL(zq.充值金额, 0),
            CASE WHEN zq.开始使用日期 IS NULL OR zg.起始日期 > zq.开始使用日期 THEN zg.起始日期 ELSE zq.开始使用日期 END,
            DATEADD(month, zq.充值周期, zt.最新充值日期)
        FROM #职工 AS zg
            INNER JOIN LBB劳保工种金额充值周期 AS zq ON zq.劳保工种编码 = zg.劳保工种
            LEFT JOIN LBB劳保金额充值状态 AS zt ON zt.职工编码 = zg.职工编码 AND zt.充值周期 = zq.充值周期
        WHERE ISNULL(zq.禁用, 0) = 0 AND zq.充值周期 > 0
          AND (@选择金额周期 = 0 OR @金额周期批次 <= 0 OR EXISTS (SELECT 1 FROM LBBTP设置金额周期 AS sz
                WHERE sz.批次 = @金额周期批次 AND sz.职工编码 = zg.职工编码
                  AND sz.劳保工种编码 = zq.劳保工种编码 AND sz.充值周期 = zq.充值周期))
    IF @物资充值 = 1
        INSERT INTO #周期 (物资, 职工编码, 劳保工种, 充值周期, 材料编码, 是否受限物资, 数量, 起始日期, 下次日期)
        SELECT 1, zg.职工编码, zg.劳保工种, zq.充值周期, zq.材料编码, ISNULL(wz.受限, 0), ISNULL(zq.充值数量, 0),
            CASE WHEN zq.开始使用日期 IS NULL OR zg.起始日期 > zq.开始使用日期 THEN zg.起始日期 ELSE zq.开始使用日期 END,
            DATEADD(month, zq.充值周期, zt.最新充值日期)
        FROM #职工 AS zg
            INNER JOIN LBB劳保工种物资充值周期 AS zq ON zq.劳保工种编码 = zg.劳保工种
            INNER JOIN LBB劳保物资 AS wz ON wz.材料编码 = zq.材料编码
            LEFT JOIN LBB劳保物资充值状态 AS zt ON zt.职工编码 = zg.职工编码 AND zt.材料编码 = zq.材料编码
        WHERE ISNULL(zq.禁用, 0) = 0 AND ISNULL(wz.禁用, 0) = 0 AND ISNULL(zq.是否限量, 0) = 1 AND zq.充值周期 > 0
          AND (@选择物资周期 = 0 OR @物资周期批次 <= 0 OR EXISTS (SELECT 1 FROM LBBTP设置物资周期 AS sz
                WHERE sz.批次 = @物资周期批次 AND sz.职工编码 = zg.职工编码 AND sz.材料编码 = zq.材料编码))
    -- Never credited before: the first due month is the month of the start date.
    UPDATE #周期 SET 下次日期 = CONVERT(datetime, LEFT(CONVERT(varchar(8), 起始日期, 112), 6) + '01')
    WHERE 下次日期 IS NULL

    -- One row per due month, numbered in the order employee, month, cycle so the ledgers run by date.
    CREATE TABLE #到期 (周期ID int, 所属日期 datetime)
    WHILE EXISTS (SELECT 1 FROM #周期 WHERE 下次日期 <= @到)
    BEGIN
        INSERT INTO #到期 (周期ID, 所属日期) SELECT ID, 下次日期 FROM #周期 WHERE 下次日期 <= @到
        UPDATE #周期 SET 最后日期 = 下次日期, 下次日期 = DATEADD(month, 充值周期, 下次日期) WHERE 下次日期 <= @到
    END
    CREATE TABLE #明细 (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, 周期ID int, 所属日期 datetime)
    INSERT INTO #明细 (周期ID, 所属日期) SELECT d.周期ID, d.所属日期 FROM #到期 AS d INNER JOIN #周期 AS c ON c.ID = d.周期ID
    ORDER BY c.职工编码, d.所属日期, c.充值周期, d.周期ID

    IF @只预览 = 1
    BEGIN
        SELECT zg.在册部门 AS 部门编码, bm.部门名称, c.职工编码, zg.职工姓名, c.劳保工种, gz.劳保工种名称,
            CASE WHEN c.物资 = 1 THEN '物资' ELSE '金额' END AS 充值类型,
            c.充值周期, m.所属日期 AS 充值周期所属日期, c.材料编码, wl.材料名称, wl.规格, wl.库存单位 AS 单位,
            CASE WHEN c.物资 = 1 THEN c.数量 ELSE NULL END AS 数量,
            CASE WHEN c.物资 = 1 THEN NULL ELSE c.数量 END AS 金额
        FROM #明细 AS m
            INNER JOIN #周期 AS c ON c.ID = m.周期ID
            INNER JOIN 职工 AS zg ON zg.职工编码 = c.职工编码
            LEFT JOIN 部门 AS bm ON bm.部门编码 = zg.在册部门
            LEFT JOIN LBB劳保工种 AS gz ON gz.劳保工种编码 = c.劳保工种
            LEFT JOIN 物料 AS wl ON wl.材料编码 = c.材料编码
        ORDER BY c.职工编码, c.物资, c.材料编码, m.所属日期
        RETURN 0
    END

    DECLARE @i int, @n int, @物资 bit, @工号 varchar(20), @工种 varchar(20), @周期 int, @材料 varchar(20),
        @受限 bit, @数量 decimal(18,4), @日期 datetime, @结存 decimal(18,4)
    SELECT @n = COUNT(*) FROM #明细
    SET @i = 1
    WHILE @i <= @n
    BEGIN
        SELECT @物资 = c.物资, @工号 = c.职工编码, @工种 = c.劳保工种, @周期 = c.充值周期, @材料 = c.材料编码,
            @受限 = c.是否受限物资, @数量 = c.数量, @日期 = m.所属日期
        FROM #明细 AS m INNER JOIN #周期 AS c ON c.ID = m.周期ID
        WHERE m.ID = @i
        IF @物资 = 0
        BEGIN
            UPDATE LBB劳保金额结存 SET 结存金额 = ISNULL(结存金额, 0) + @数量 WHERE 职工编码 = @工号
            IF @@ROWCOUNT = 0
                INSERT INTO LBB劳保金额结存 (职工编码, 结存金额) VALUES (@工号, @数量)
            SELECT @结存 = 结存金额 FROM LBB劳保金额结存 WHERE 职工编码 = @工号
            INSERT INTO LBB劳保金额台账 (类型, 职工编码, 劳保工种, 充值周期, 充值周期所属日期, 金额, 结存金额,
                出入类型, 操作员, 操作时间)
            VALUES ('10', @工号, @工种, @周期, @日期, @数量, @结存, 1, @操作员, GETDATE())
        END
        ELSE
        BEGIN
            UPDATE LBB劳保物资结存 SET 结存数量 = ISNULL(结存数量, 0) + @数量 WHERE 职工编码 = @工号 AND 材料编码 = @材料
            IF @@ROWCOUNT = 0
                INSERT INTO LBB劳保物资结存 (职工编码, 材料编码, 结存数量) VALUES (@工号, @材料, @数量)
            SELECT @结存 = 结存数量 FROM LBB劳保物资结存 WHERE 职工编码 = @工号 AND 材料编码 = @材料
            INSERT INTO LBB劳保物资台账 (类型, 职工编码, 劳保工种, 充值周期, 充值周期所属日期, 材料编码, 是否受限物资,
                数量, 结存数量, 出入类型, 操作员, 操作时间)
            VALUES ('10', @工号, @工种, @周期, @日期, @材料, @受限, @数量, @结存, 1, @操作员, GETDATE())
        END
        SET @i = @i + 1
    END

    -- Remember the last credited month of each cycle.
    UPDATE LBB劳保金额充值状态 SET 最新充值日期 = c.最后日期
    FROM LBB劳保金额充值状态 AS zt
        INNER JOIN #周期 AS c ON c.职工编码 = zt.职工编码 AND c.充值周期 = zt.充值周期
    WHERE c.物资 = 0 AND c.最后日期 IS NOT NULL
    INSERT INTO LBB劳保金额充值状态 (职工编码, 充值周期, 最新充值日期)
    SELECT c.职工编码, c.充值周期, c.最后日期 FROM #周期 AS c
    WHERE c.物资 = 0 AND c.最后日期 IS NOT NULL
      AND NOT EXISTS (SELECT 1 FROM LBB劳保金额充值状态 AS zt WHERE zt.职工编码 = c.职工编码 AND zt.充值周期 = c.充值周期)
    UPDATE LBB劳保物资充值状态 SET 最新充值日期 = c.最后日期
    FROM LBB劳保物资充值状态 AS zt
        INNER JOIN #周期 AS c ON c.职工编码 = zt.职工编码 AND c.材料编码 = zt.材料编码
    WHERE c.物资 = 1 AND c.最后日期 IS NOT NULL
    INSERT INTO LBB劳保物资充值状态 (职工编码, 材料编码, 最新充值日期)
    SELECT c.职工编码, c.材料编码, c.最后日期 FROM #周期 AS c
    WHERE c.物资 = 1 AND c.最后日期 IS NOT NULL
      AND NOT EXISTS (SELECT 1 FROM LBB劳保物资充值状态 AS zt WHERE zt.职工编码 = c.职工编码 AND zt.材料编码 = c.材料编码)
    RETURN 0
END
GO

-- The rows WL_刷卡_劳保充值 would credit with the same arguments; writes nothing.
CREATE PROCEDURE dbo.WL_刷卡_劳保充值_预览
    @充值到年月 datetime,
    @物资充值 bit,
    @金额充值 bit,
    @批次 int,
    @类别 nvarchar(50),
    @操作员 varchar(50),
    @选择金额周期 bit,
    @金额周期批次 int,
    @选择物资周期 bit,
    @物资周期批次 int,
    @全矿职工充值 bit,
    @选择职工充值 bit,
    @部门职工充值 bit,
    @部门编码 varchar(20),
    @工种职工充值 bit,
    @劳保工种编码 varchar(20),
    @单个职工充值 bit,
    @职工编码 varchar(20)
AS
BEGIN
    EXEC dbo.WL_刷卡_劳保充值 @充值到年月, @物资充值, @金额充值, @批次, @类别, @操作员, @选择金额周期, @金额周期批次,
        @选择物资周期, @物资周期批次, @全矿职工充值, @选择职工充值, @部门职工充值, @部门编码, @工种职工充值,
        @劳保工种编码, @单个职工充值, @职工编码, 1
END
GO

-- Applies the adjustments fn劳保充值调整 staged for the batches: 调整金额 / 调整数量 is added to the
-- balance, with a 台账 row (类型 '20', 出入类型 1 for a rise, 2 for a cut). The applied staging rows are
-- removed, so the same batch is not applied twice.
CREATE PROCEDURE dbo.WL_刷卡_劳保充值_调整
    @类别 nvarchar(50),
    @操作员 varchar(50),
    @调整金额周期 bit,
    @金额周期批次 int,
    @调整物资周期 bit,
    @物资周期批次 int
AS
BEGIN
    CREATE TABLE #调整 (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, 物资 bit, 职工编码 varchar(20),
        劳保工种 varchar(20), 充值周期 int, 材料编码 varchar(20), 数量 decimal(18,4))
    IF @调整金额周期 = 1 AND @金额周期批次 > 0
    BEGIN
        INSERT INTO #调整 (物资, 职工编码, 劳保工种, 充值周期, 材料编码, 数量)
        SELECT 0, 职工编码, 劳保工种, NULL, NULL, 调整金额 FROM LBBTP调整金额周期
        WHERE 批次 = @金额周期批次 AND ISNULL(调整金额, 0) <> 0 ORDER BY 职工编码
        DELETE FROM LBBTP调整金额周期 WHERE 批次 = @金额周期批次
    END
    IF @调整物资周期 = 1 AND @物资周期批次 > 0
    BEGIN
        INSERT INTO #调整 (物资, 职工编码, 劳保工种, 充值周期, 材料编码, 数量)
        SELECT 1, 职工编码, 劳保工种, 充值周期, 材料编码, 调整数量 FROM LBBTP调整物资周期
        WHERE 批次 = @物资周期批次 AND ISNULL(调整数量, 0) <> 0 ORDER BY 职工编码, 材料编码
        DELETE FROM LBBTP调整物资周期 WHERE 批次 = @物资周期批次
    END

    DECLARE @i int, @n int, @物资 bit, @工号 varchar(20), @工种 varchar(20), @周期 int, @材料 varchar(20),
        @数量 decimal(18,4), @结存 decimal(18,4), @受限 bit
    SELECT @n = COUNT(*) FROM #调整
    SET @i = 1
    WHILE @i <= @n
    BEGIN
        SELECT @物资 = 物资, @工号 = 职工编码, @工种 = 劳保工种, @周期 = 充值周期, @材料 = 材料编码, @数量 = 数量
        FROM #调整 WHERE ID = @i
        IF @物资 = 0
        BEGIN
            UPDATE LBB劳保金额结存 SET 结存金额 = ISNULL(结存金额, 0) + @数量 WHERE 职工编码 = @工号
            IF @@ROWCOUNT = 0
                INSERT INTO LBB劳保金额结存 (职工编码, 结存金额) VALUES (@工号, @数量)
            SELECT @结存 = 结存金额 FROM LBB劳保金额结存 WHERE 职工编码 = @工号
            INSERT INTO LBB劳保金额台账 (类型, 职工编码, 劳保工种, 充值周期所属日期, 金额, 结存金额, 出入类型, 操作员, 操作时间)
            VALUES ('20', @工号, @工种, GETDATE(), ABS(@数量), @结存, CASE WHEN @数量 > 0 THEN 1 ELSE 2 END, @操作员, GETDATE())
        END
        ELSE
        BEGIN
            UPDATE LBB劳保物资结存 SET 结存数量 = ISNULL(结存数量, 0) + @数量 WHERE 职工编码 = @工号 AND 材料编码 = @材料
            IF @@ROWCOUNT = 0
                INSERT INTO LBB劳保物资结存 (职工编码, 材料编码, 结存数量) VALUES (@工号, @材料, @数量)
            SELECT @结存 = 结存数量 FROM LBB劳保物资结存 WHERE 职工编码 = @工号 AND 材料编码 = @材料
            SET @受限 = 0
            SELECT @受限 = ISNULL(受限, 0) FROM LBB劳保物资 WHERE 材料编码 = @材料
            INSERT INTO LBB劳保物资台账 (类型, 职工编码, 劳保工种, 充值周期, 充值周期所属日期, 材料编码, 是否受限物资,
                数量, 结存数量, 出入类型, 操作员, 操作时间)
            VALUES ('20', @工号, @工种, @周期, GETDATE(), @材料, @受限, ABS(@数量), @结存,
                CASE WHEN @数量 > 0 THEN 1 ELSE 2 END, @操作员, GETDATE())
        END
        SET @i = @i + 1
    END
    RETURN 0
END
GO

-- Opens the labour-protection accounts of the chosen employees that have none yet (no 初始库存,
-- 结存 or 台账 row, as da劳保初始化.fn查询职工 lists them): money, and goods for each quantity-limited
-- goods cycle of the job type, each with a zero opening in 初始库存, 结存 and a 台账 row (类型 '40');
-- an employee without 劳保初始日期 gets today.
CREATE PROCEDURE dbo.sp_LBB劳保初始化
    @批次 int,
    @是否金额初始化 bit,
    @是否物资初始化 bit,
    @是否全矿职工 bit,
    @是否选择部门职工 bit,
    @选择部门编码 varchar(20),
    @是否选择工种职工 bit,
    @选择劳保工种编码 varchar(20),
    @是否选择职工 bit,
    @是否单个职工 bit,
    @选择职工编码 varchar(20),
    @操作员 varchar(50)
AS
BEGIN
    DECLARE @今天 datetime
    SET @今天 = CONVERT(datetime, CONVERT(varchar(8), GETDATE(), 112))

    CREATE TABLE #职工 (职工编码 varchar(20), 劳保工种 varchar(20))
    INSERT INTO #职工 (职工编码, 劳保工种)
    SELECT 职工编码, 劳保工种 FROM 职工
    WHERE (@是否全矿职工 = 1 OR @是否选择部门职工 = 1 OR @是否选择工种职工 = 1 OR @是否选择职工 = 1 OR @是否单个职工 = 1)
      AND (@是否全矿职工 = 1 OR (
               (@是否选择职工 = 0 OR 职工编码 IN (SELECT 职工编码 FROM LBBTP选择职工 WHERE 批次 = @批次))
           AND (@是否选择部门职工 = 0 OR 在册部门 LIKE @选择部门编码 + '%')
           AND (@是否选择工种职工 = 0 OR 劳保工种 = @选择劳保工种编码)
           AND (@是否单个职工 = 0 OR 职工编码 = @选择职工编码)))

    CREATE TABLE #金额 (职工编码 varchar(20), 劳保工种 varchar(20))
    CREATE TABLE #物资 (职工编码 varchar(20), 劳保工种 varchar(20), 材料编码 varchar(20), 是否受限物资 bit)
    IF @是否金额初始化 = 1
    BEGIN
        INSERT INTO #金额 (职工编码, 劳保工种)
        SELECT 职工编码, 劳保工种 FROM #职工
        WHERE 职工编码 NOT IN (SELECT 职工编码 FROM LBB劳保金额初始库存)
          AND 职工编码 NOT IN (SELECT 职工编码 FROM LBB劳保金额结存)
          AND 职工编码 NOT IN (SELECT 职工编码 FROM LBB劳保金额台账 WHERE 职工编码 IS NOT NULL)
        INSERT INTO LBB劳保金额初始库存 (职工编码, 金额, 操作员, 操作时间)
        SELECT 职工编码, 0, @操作员, GETDATE() FROM #金额
        INSERT INTO LBB劳保金额结存 (职工编码, 结存金额) SELECT 职工编码, 0 FROM #金额
        INSERT INTO LBB劳保金额台账 (类型, 职工编码, 劳保工种, 充值周期所属日期, 金额, 结存金额, 出入类型, 操作员, 操作时间)
        SELECT '40', 职工编码, 劳保工种, @今天, 0, 0, 1, @操作员, GETDATE() FROM #金额
    END
    IF @是否物资初始化 = 1
    BEGIN
        INSERT INTO #物资 (职工编码, 劳保工种, 材料编码, 是否受限物资)
        SELECT zg.职工编码, zg.劳保工种, zq.材料编码, ISNULL(wz.受限, 0)
        FROM #职工 AS zg
            INNER JOIN LBB劳保工种物资充值周期 AS zq ON zq.劳保工种编码 = zg.劳保工种
            INNER JOIN LBB劳保物资 AS wz ON wz.材料编码 = zq.材料编码
        WHERE ISNULL(zq.禁用, 0) = 0 AND ISNULL(wz.禁用, 0) = 0 AND ISNULL(zq.是否限量, 0) = 1
          AND zg.职工编码 NOT IN (SELECT 职工编码 FROM LBB劳保物资初始库存)
          AND zg.职工编码 NOT IN (SELECT 职工编码 FROM LBB劳保物资结存)
          AND zg.职工编码 NOT IN (SELECT 职工编码 FROM LBB劳保物资台账 WHERE 职工编码 IS NOT NULL)
        INSERT INTO LBB劳保物资初始库存 (职工编码, 材料编码, 数量, 操作员, 操作时间)
        SELECT 职工编码, 材料编码, 0, @操作员, GETDATE() FROM #物资
        INSERT INTO LBB劳保物资结存 (职工编码, 材料编码, 结存数量) SELECT 职工编码, 材料编码, 0 FROM #物资
        INSERT INTO LBB劳保物资台账 (类型, 职工编码, 劳保工种, 充值周期所属日期, 材料编码, 是否受限物资, 数量, 结存数量,
            出入类型, 操作员, 操作时间)
        SELECT '40', 职工编码, 劳保工种, @今天, 材料编码, 是否受限物资, 0, 0, 1, @操作员, GETDATE() FROM #物资
    END

    UPDATE 职工 SET 劳保初始日期 = @今天
    WHERE 劳保初始日期 IS NULL
      AND (职工编码 IN (SELECT 职工编码 FROM #金额) OR 职工编码 IN (SELECT 职工编码 FROM #物资))
    RETURN 0
END
GO
