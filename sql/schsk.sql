-- 市场化刷卡（src/SCHSK）：核算级别函数与两个确认结算过程。
-- 结算记入部门明细的方式与 da市场化结算申请.fn确认结算申请单 相同：ID 取 max(ID)+1 依次递增，
-- 一条本方分录，一条对方分录（部门/科目与对方部门/对方科目互换，派生取反），两条同级别、同金额。
GO

-- 两个部门的核算级别：沿上级找到两者最近的共同部门，返回它的级别；共同部门只是全矿时为 0。
-- 部门不存在、为空或两者是同一部门时返回 -100（无关系）。
CREATE FUNCTION dbo.核算级别 (@部门编码 varchar(20), @对方部门编码 varchar(20))
RETURNS int
AS
BEGIN
    DECLARE @甲 varchar(20)
    DECLARE @乙 varchar(20)
    DECLARE @甲级别 int
    DECLARE @乙级别 int
    DECLARE @上级 varchar(20)
    DECLARE @次数 int

    SELECT @甲 = 部门编码, @甲级别 = ISNULL(级别, 0) FROM 部门 WHERE 部门编码 = @部门编码
    SELECT @乙 = 部门编码, @乙级别 = ISNULL(级别, 0) FROM 部门 WHERE 部门编码 = @对方部门编码
    IF @甲 IS NULL OR @乙 IS NULL OR @甲 = @乙
        RETURN -100

    SET @次数 = 0
    WHILE @甲 <> @乙 AND @次数 < 100
    BEGIN
        SET @次数 = @次数 + 1
        SET @上级 = NULL
        IF @甲级别 >= @乙级别
        BEGIN
            SELECT @上级 = NULLIF(LTRIM(RTRIM(上级)), '') FROM 部门 WHERE 部门编码 = @甲
            SET @甲级别 = NULL
            SELECT @甲级别 = ISNULL(级别, 0) FROM 部门 WHERE 部门编码 = @上级
            IF @甲级别 IS NULL
                RETURN 0
            SET @甲 = @上级
        END
        ELSE
        BEGIN
            SELECT @上级 = NULLIF(LTRIM(RTRIM(上级)), '') FROM 部门 WHERE 部门编码 = @乙
            SET @乙级别 = NULL
            SELECT @乙级别 = ISNULL(级别, 0) FROM 部门 WHERE 部门编码 = @上级
            IF @乙级别 IS NULL
                RETURN 0
            SET @乙 = @上级
        END
    END

    IF @甲 = @乙
        RETURN @甲级别
    RETURN -100
END
GO

-- 直接刷卡确认结算：部门按科目刷卡 @结算金额，记入该月的部门明细（本方 + 对方两条），返回记入的分录。
-- 链式确认（@是否链式确认=1）时对方部门由调用方选定，必须给出；否则取科目唯一的对方部门（科目对方部门），
-- 给出了则用给出的。对方科目未给出时取科目的刷卡对方科目。
CREATE PROCEDURE wl_刷卡_市场化确认结算
    @年 int,
    @月 int,
    @部门编码 varchar(20),
    @科目编码 varchar(50),
    @结算金额 decimal(19, 4),
    @是否链式确认 bit,
    @对方部门 varchar(20),
    @对方科目 varchar(50),
    @操作员 varchar(100)
AS
BEGIN
    DECLARE @级别 int
    DECLARE @ID bigint
    DECLARE @日期 datetime
    DECLARE @对方个数 int
    DECLARE @单据编号 varchar(50)

    IF @月 IS NULL OR @月 < 1 OR @月 > 12 OR @年 IS NULL
    BEGIN
        RAISERROR('结算年月不正确', 16, 1)
        RETURN
    END
    IF ISNULL(@结算金额, 0) <= 0
    BEGIN
        RAISERROR('结算金额必须大于0', 16, 1)
        RETURN
    END
    IF NOT EXISTS (SELECT 1 FROM 部门 WHERE 部门编码 = @部门编码)
    BEGIN
        RAISERROR('部门不存在', 16, 1)
        RETURN
    END
    IF NOT EXISTS (SELECT 1 FROM 科目 WHERE 科目编码 = @科目编码 AND 是否刷卡 = 1 AND 是否直接刷卡 = 1)
    BEGIN
        RAISERROR('科目不存在或不允许直接刷卡', 16, 1)
        RETURN
    END

    SET @对方部门 = NULLIF(LTRIM(RTRIM(@对方部门)), '')
    SET @对方科目 = NULLIF(LTRIM(RTRIM(@对方科目)), '')

    IF ISNULL(@是否链式确认, 0) = 1 AND @对方部门 IS NULL
    BEGIN
        RAISERROR('链式确认须选定对方部门', 16, 1)
        RETURN
    END
    IF @对方部门 IS NULL
    BEGIN
        SELECT @对方个数 = COUNT(*), @对方部门 = MIN(对方部门) FROM 科目对方部门 WHERE 科目编码 = @科目编码
        IF @对方个数 <> 1
        BEGIN
            RAISERROR('科目没有唯一的对方部门，须链式确认选定对方部门', 16, 1)
            RETURN
        END
    END
    IF @对方科目 IS NULL
        SELECT @对方科目 = NULLIF(LTRIM(RTRIM(刷卡对方科目)), '') FROM 科目 WHERE 科目编码 = @科目编码
    IF @对方科目 IS NULL
    BEGIN
        RAISERROR('科目没有设置刷卡对方科目', 16, 1)
        RETURN
    END

    SET @级别 = dbo.核算级别(@部门编码, @对方部门)
    IF @级别 = -100
    BEGIN
        RAISERROR('部门与对方部门没有核算关系', 16, 1)
        RETURN
    END

    -- 记账日期：结算月是本月时为今天，否则为结算月的最后一天（部门明细按日期归月）。
    IF YEAR(GETDATE()) = @年 AND MONTH(GETDATE()) = @月
        SET @日期 = CONVERT(datetime, CONVERT(varchar(10), GETDATE(), 23), 23)
    ELSE
        SET @日期 = DATEADD(day, -1, DATEADD(month, @月, DATEADD(year, @年 - 1900, CONVERT(datetime, '1900-01-01', 23))))

    SELECT @ID = ISNULL(MAX(ID), 0) + 1 FROM 部门明细
    SET @单据编号 = 'SCHSK' + CONVERT(varchar(8), GETDATE(), 112) + '-' + CONVERT(varchar(20), @ID)

    INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 工程编码, 单据ID, 单据编号, 科目编码, 级别, 摘要, 数量, 单价, 金额,
        对方部门, 对方科目, 计算机, 操作员, 时间, 来源, 派生, 开票人, 收票人, 输入设定, 对方工程)
    VALUES (@ID, @年, @月, @日期, @部门编码, NULL, NULL, @单据编号, @科目编码, @级别, '市场化刷卡结算', 1, @结算金额, @结算金额,
        @对方部门, @对方科目, NULL, @操作员, GETDATE(), '市场化刷卡', 0, NULL, NULL, NULL, NULL)

    INSERT INTO 部门明细 (ID, 年, 月, 日期, 对方部门, 对方工程, 单据ID, 单据编号, 对方科目, 级别, 摘要, 数量, 单价, 金额,
        部门编码, 科目编码, 计算机, 操作员, 时间, 来源, 派生, 开票人, 收票人, 输入设定, 工程编码)
    VALUES (@ID + 1, @年, @月, @日期, @部门编码, NULL, NULL, @单据编号, @科目编码, @级别, '市场化刷卡结算', 1, @结算金额, @结算金额,
        @对方部门, @对方科目, NULL, @操作员, GETDATE(), '市场化刷卡', 1, NULL, NULL, NULL, NULL)

    SELECT a.*, bm.部门名称, km.科目名称, dfbm.部门名称 AS 对方部门名称, dfkm.科目名称 AS 对方科目名称
    FROM 部门明细 AS a
        LEFT JOIN 部门 AS bm ON bm.部门编码 = a.部门编码
        LEFT JOIN 科目 AS km ON km.科目编码 = a.科目编码
        LEFT JOIN 部门 AS dfbm ON dfbm.部门编码 = a.对方部门
        LEFT JOIN 科目 AS dfkm ON dfkm.科目编码 = a.对方科目
    WHERE a.ID = @ID OR a.ID = @ID + 1
    ORDER BY a.ID
END
GO

-- 审批刷卡确认结算：@单据ID组（逗号分隔的 YG市场化_结算申请单.ID）中的待刷卡单据，逐张记入部门明细
-- （本方 + 对方两条，对方部门取科目唯一的对方部门，对方科目取刷卡对方科目，级别取单据的核算级别），
-- 单据置为已刷卡、已结算（审批状态名称 '已结算'），返回记入的分录。任何一张不合要求则一张也不记。
CREATE PROCEDURE wl_刷卡_市场化确认结算_审批刷卡
    @单据ID组 varchar(8000),
    @年 int,
    @月 int,
    @部门编码 varchar(20),
    @科目编码 varchar(50),
    @操作员 varchar(100)
AS
BEGIN
    DECLARE @单据 int
    DECLARE @上一单据 int
    DECLARE @首ID bigint
    DECLARE @ID bigint
    DECLARE @日期 datetime
    DECLARE @科目 varchar(50)
    DECLARE @对方部门 varchar(20)
    DECLARE @对方科目 varchar(50)
    DECLARE @级别 int

    SET @单据ID组 = REPLACE(ISNULL(@单据ID组, ''), ' ', '')
    SET @科目编码 = ISNULL(@科目编码, '')

    CREATE TABLE #单据 (ID int NOT NULL PRIMARY KEY)
    INSERT INTO #单据 (ID)
    SELECT ID FROM YG市场化_结算申请单
    WHERE CHARINDEX(',' + CONVERT(varchar(20), ID) + ',', ',' + @单据ID组 + ',') > 0

    IF NOT EXISTS (SELECT 1 FROM #单据)
    BEGIN
        RAISERROR('没有选择要结算的单据', 16, 1)
        RETURN
    END
    IF EXISTS (SELECT 1 FROM YG市场化_结算申请单 AS a INNER JOIN #单据 AS t ON t.ID = a.ID
               WHERE a.部门 <> @部门编码 OR a.年 <> @年 OR a.月 <> @月 OR (@科目编码 <> '' AND a.科目 <> @科目编码))
    BEGIN
        RAISERROR('单据不属于该部门、月份或科目', 16, 1)
        RETURN
    END
    IF EXISTS (SELECT 1 FROM YG市场化_结算申请单 AS a INNER JOIN #单据 AS t ON t.ID = a.ID
               WHERE ISNULL(a.是否已结算, 0) = 1 OR ISNULL(a.审批状态名称, '') <> '待刷卡')
    BEGIN
        RAISERROR('单据不是待刷卡状态或已经结算', 16, 1)
        RETURN
    END
    IF EXISTS (SELECT 1 FROM YG市场化_结算申请单 AS a INNER JOIN #单据 AS t ON t.ID = a.ID
               WHERE (SELECT COUNT(*) FROM 科目对方部门 AS p WHERE p.科目编码 = a.科目) <> 1
                  OR NOT EXISTS (SELECT 1 FROM 科目 AS k WHERE k.科目编码 = a.科目 AND ISNULL(k.刷卡对方科目, '') <> ''))
    BEGIN
        RAISERROR('单据的科目没有唯一的对方部门或刷卡对方科目', 16, 1)
        RETURN
    END

    IF YEAR(GETDATE()) = @年 AND MONTH(GETDATE()) = @月
        SET @日期 = CONVERT(datetime, CONVERT(varchar(10), GETDATE(), 23), 23)
    ELSE
        SET @日期 = DATEADD(day, -1, DATEADD(month, @月, DATEADD(year, @年 - 1900, CONVERT(datetime, '1900-01-01', 23))))

    SET @上一单据 = 0
    WHILE 1 = 1
    BEGIN
        SET @单据 = NULL
        SELECT @单据 = MIN(ID) FROM #单据 WHERE ID > @上一单据
        IF @单据 IS NULL
            BREAK
        SET @上一单据 = @单据

        SELECT @科目 = 科目 FROM YG市场化_结算申请单 WHERE ID = @单据
        SELECT @对方部门 = 对方部门 FROM 科目对方部门 WHERE 科目编码 = @科目
        SELECT @对方科目 = 刷卡对方科目 FROM 科目 WHERE 科目编码 = @科目
        SET @级别 = NULL
        SELECT @级别 = 核算级别 FROM YG市场化_结算申请单 WHERE ID = @单据
        IF @级别 IS NULL
            SET @级别 = dbo.核算级别(@部门编码, @对方部门)

        SELECT @ID = ISNULL(MAX(ID), 0) + 1 FROM 部门明细
        IF @首ID IS NULL
            SET @首ID = @ID

        INSERT INTO 部门明细 (ID, 年, 月, 日期, 部门编码, 工程编码, 单据ID, 单据编号, 科目编码, 级别, 摘要, 数量, 单价, 金额,
            对方部门, 对方科目, 计算机, 操作员, 时间, 来源, 派生, 开票人, 收票人, 输入设定, 对方工程)
        SELECT @ID, @年, @月, @日期, a.部门, NULL, a.ID, a.单据编号, a.科目, @级别, a.摘要, a.数量, a.单价, a.金额,
            @对方部门, @对方科目, NULL, @操作员, GETDATE(), '市场化审批刷卡', 0, NULL, NULL, NULL, NULL
        FROM YG市场化_结算申请单 AS a WHERE a.ID = @单据

        INSERT INTO 部门明细 (ID, 年, 月, 日期, 对方部门, 对方工程, 单据ID, 单据编号, 对方科目, 级别, 摘要, 数量, 单价, 金额,
            部门编码, 科目编码, 计算机, 操作员, 时间, 来源, 派生, 开票人, 收票人, 输入设定, 工程编码)
        SELECT @ID + 1, @年, @月, @日期, a.部门, NULL, a.ID, a.单据编号, a.科目, @级别, a.摘要, a.数量, a.单价, a.金额,
            @对方部门, @对方科目, NULL, @操作员, GETDATE(), '市场化审批刷卡', 1, NULL, NULL, NULL, NULL
        FROM YG市场化_结算申请单 AS a WHERE a.ID = @单据
        SET @ID = @ID + 1
    END

    UPDATE YG市场化_结算申请单 SET 是否已刷卡 = 1, 是否已结算 = 1, 审批状态名称 = '已结算'
    WHERE ID IN (SELECT ID FROM #单据)

    SELECT a.*, bm.部门名称, km.科目名称, dfbm.部门名称 AS 对方部门名称, dfkm.科目名称 AS 对方科目名称
    FROM 部门明细 AS a
        LEFT JOIN 部门 AS bm ON bm.部门编码 = a.部门编码
        LEFT JOIN 科目 AS km ON km.科目编码 = a.科目编码
        LEFT JOIN 部门 AS dfbm ON dfbm.部门编码 = a.对方部门
        LEFT JOIN 科目 AS dfkm ON dfkm.科目编码 = a.对方科目
    WHERE a.ID >= @首ID AND a.ID <= @ID
    ORDER BY a.ID

    DROP TABLE #单据
END
GO
