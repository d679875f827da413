-- Tables that the SQL in src/ names, with the columns its statements use.
-- One CREATE TABLE per batch; batches are separated by GO lines.

-- Shared master data

CREATE TABLE 部门 (
    部门编码 varchar(20) NOT NULL PRIMARY KEY,
    部门名称 nvarchar(100) NULL,
    拼音 varchar(50) NULL,
    级别 int NULL,
    上级 varchar(20) NULL,
    末级 bit NULL,
    部门类别 nvarchar(50) NULL,
    备注 nvarchar(200) NULL,
    工资性质 nvarchar(50) NULL,
    主量科目 varchar(20) NULL,
    当前工程 varchar(20) NULL,
    核定工资 decimal(18,2) NULL,
    利润指标 decimal(18,2) NULL,
    工资限额 decimal(18,2) NULL,
    在册人数 int NULL,
    承包人数 int NULL,
    上交比率 decimal(18,4) NULL,
    储备比率 decimal(18,4) NULL,
    固定补贴 decimal(18,2) NULL,
    禁用 bit NULL,
    日结日期 datetime NULL,
    接口编码 varchar(50) NULL,
    是否核算 bit NULL,
    添加时间 datetime NULL,
    生成凭证类别 nvarchar(50) NULL,
    节加固定 nvarchar(50) NULL,
    分配单位 nvarchar(50) NULL,
    计件形式 nvarchar(50) NULL,
    新部门编码 varchar(20) NULL,
    是否库房 bit NULL,
    记资产租赁费 bit NULL,
    简称 nvarchar(50) NULL,
    矿厂 nvarchar(50) NULL,
    专业 nvarchar(50) NULL,
    工区 nvarchar(50) NULL,
    队 nvarchar(50) NULL,
    班 nvarchar(50) NULL,
    是否厂矿 bit NULL,
    是否机关 bit NULL,
    是否专业子公司 bit NULL,
    是否验证资金 bit NULL,
    是否有供应站 bit NULL,
    部门性质 nvarchar(50) NULL,
    税务号 varchar(50) NULL
)
GO

CREATE TABLE 职工 (
    职工编码 varchar(20) NOT NULL PRIMARY KEY,
    职工姓名 nvarchar(50) NULL,
    拼音 varchar(50) NULL,
    在册部门 varchar(20) NULL,
    劳保工种 varchar(20) NULL,
    性别 nvarchar(10) NULL,
    出生日期 datetime NULL,
    所属市县 nvarchar(50) NULL,
    身份证号 varchar(20) NULL,
    工作部门 nvarchar(50) NULL,
    职工身份 nvarchar(50) NULL,
    工作性质 nvarchar(50) NULL,
    工资性质 nvarchar(50) NULL,
    职务岗位 nvarchar(50) NULL,
    岗位级别 nvarchar(50) NULL,
    是否在岗 bit NULL,
    台账顺序 int NULL,
    工龄 int NULL,
    密码 varchar(50) NULL,
    备注 nvarchar(200) NULL,
    毕业学校 nvarchar(100) NULL,
    文化程度 nvarchar(50) NULL,
    劳保初始日期 datetime NULL,
    劳保工种变动初始日期 datetime NULL
)
GO

CREATE TABLE 物料 (
    材料编码 varchar(20) NOT NULL PRIMARY KEY,
    材料名称 nvarchar(100) NULL,
    拼音 varchar(50) NULL,
    规格 nvarchar(100) NULL,
    材料类别 varchar(20) NULL,
    采购单位 nvarchar(20) NULL,
    库存单位 nvarchar(20) NULL,
    转换比例 decimal(18,4) NULL,
    采购进价 decimal(18,2) NULL,
    零售进价 decimal(18,2) NULL,
    计划价格 decimal(18,2) NULL,
    进项税率 decimal(18,4) NULL,
    厂家 nvarchar(100) NULL,
    产地 nvarchar(100) NULL,
    大类 nvarchar(50) NULL,
    类别 nvarchar(50) NULL,
    状态 nvarchar(20) NULL,
    禁用 bit NULL,
    部门编码 varchar(20) NULL,
    仓库 varchar(20) NULL,
    库存上限 decimal(18,4) NULL,
    库存下限 decimal(18,4) NULL,
    创建日期 datetime NULL,
    备注 nvarchar(200) NULL,
    [--1--] varchar(10) NULL,
    OLDID int NULL,
    老编码 varchar(20) NULL,
    照片 varbinary(max) NULL,
    是否以旧换新 bit NULL,
    换新率 decimal(18,4) NULL,
    技术内容 nvarchar(500) NULL,
    允许0单价 bit NULL,
    原材料编码 varchar(20) NULL,
    图号 nvarchar(50) NULL,
    主机名称 nvarchar(100) NULL,
    主机型号 nvarchar(100) NULL,
    安装部位 nvarchar(100) NULL,
    材质 nvarchar(50) NULL,
    单机用量 decimal(18,4) NULL,
    单重 decimal(18,4) NULL,
    配件类别 nvarchar(50) NULL,
    账本号 varchar(20) NULL,
    厂家ID int NULL,
    商检类别 nvarchar(50) NULL,
    是否代储 bit NULL,
    是否重要物资 bit NULL,
    是否内保 bit NULL,
    是否审批结束 bit NULL,
    最新状态ID int NULL,
    最新状态名称 nvarchar(50) NULL,
    最新操作员 varchar(50) NULL,
    最新操作时间 datetime NULL,
    审批流水ID int NULL,
    最新操作员姓名 nvarchar(50) NULL,
    是否管理批次库存 bit NULL,
    发布日期 datetime NULL,
    自定义项01 nvarchar(100) NULL,
    自定义项02 nvarchar(100) NULL,
    自定义项03 nvarchar(100) NULL,
    自定义项04 nvarchar(100) NULL,
    自定义项05 nvarchar(100) NULL,
    采购类型 nvarchar(50) NULL,
    上次采购价 decimal(18,2) NULL,
    上次采购价产生时间 datetime NULL,
    管理类别 nvarchar(50) NULL,
    审批批注 nvarchar(500) NULL,
    是否主管审批 bit NULL,
    材料类别备注 nvarchar(200) NULL,
    无编码申请ID int NULL,
    批料主管 varchar(50) NULL,
    是否特殊材料 bit NULL
)
GO

CREATE TABLE 费用类别 (
    编码 varchar(20) NOT NULL PRIMARY KEY,
    名称 nvarchar(100) NULL,
    拼音 varchar(50) NULL,
    级别 int NULL,
    末级 bit NULL,
    上级 varchar(20) NULL,
    备注 nvarchar(200) NULL,
    科目 varchar(20) NULL,
    类别 nvarchar(50) NULL,
    商检类别 nvarchar(50) NULL
)
GO

CREATE TABLE config (
    参数 nvarchar(100) NOT NULL PRIMARY KEY,
    参数值 nvarchar(200) NULL
)
GO

CREATE TABLE 系统参数 (
    名称 nvarchar(100) NOT NULL PRIMARY KEY,
    值 nvarchar(200) NULL
)
GO

CREATE TABLE 系统口径 (
    口径类别 nvarchar(50) NOT NULL,
    口径编码 varchar(20) NOT NULL,
    口径名称 nvarchar(100) NULL,
    序号 int NULL,
    禁用 bit NULL,
    PRIMARY KEY (口径类别, 口径编码)
)
GO

CREATE TABLE Users (
    登录名 varchar(50) NOT NULL PRIMARY KEY,
    用户姓名 nvarchar(50) NULL
)
GO

CREATE TABLE 用户部门 (
    用户编码 varchar(50) NOT NULL,
    部门编码 varchar(20) NOT NULL,
    PRIMARY KEY (用户编码, 部门编码)
)
GO

CREATE TABLE PUB列表 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    列表名称 nvarchar(50) NULL
)
GO

CREATE TABLE 费用来源 (
    口径编码 varchar(20) NOT NULL PRIMARY KEY,
    口径名称 nvarchar(100) NULL
)
GO

CREATE TABLE 科目 (
    科目编码 varchar(20) NOT NULL PRIMARY KEY,
    科目名称 nvarchar(100) NULL,
    是否刷卡 bit NULL,
    是否直接刷卡 bit NULL,
    是否审批刷卡 bit NULL,
    刷卡对方科目 varchar(20) NULL
)
GO

CREATE TABLE 工程 (
    工程编码 varchar(20) NOT NULL PRIMARY KEY,
    工程名称 nvarchar(100) NULL
)
GO

-- Requisitions (料单状态: 1 being edited, 2 waiting for a swipe, 3 swiped, 4 issued)

CREATE TABLE 材料单据 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    单据ID int NULL,
    申请日期 datetime NULL,
    单据编号 varchar(50) NULL,
    部门编码 varchar(20) NULL,
    工程编码 varchar(20) NULL,
    仓库编码 varchar(20) NULL,
    对方部门 varchar(20) NULL,
    对方仓库 varchar(20) NULL,
    费用编码 varchar(20) NULL,
    费用名称 nvarchar(100) NULL,
    规格 nvarchar(100) NULL,
    厂家 nvarchar(100) NULL,
    单位 nvarchar(20) NULL,
    计划数量 decimal(18,4) NULL,
    审批数量 decimal(18,4) NULL,
    实际数量 decimal(18,4) NULL,
    计划单价 decimal(18,2) NULL,
    实际单价 decimal(18,2) NULL,
    计划金额 decimal(18,2) NULL,
    实际金额 decimal(18,2) NULL,
    级别 int NULL,
    录入人 varchar(50) NULL,
    录入时间 datetime NULL,
    申请人 varchar(50) NULL,
    申请时间 datetime NULL,
    审核人 varchar(50) NULL,
    审核时间 datetime NULL,
    打印 bit NULL,
    确认人 varchar(50) NULL,
    确认时间 datetime NULL,
    取消人 varchar(50) NULL,
    取消时间 datetime NULL,
    料单状态 int NULL,
    发放日期 datetime NULL,
    来源 nvarchar(50) NULL,
    仓库 varchar(20) NULL,
    备注 nvarchar(200) NULL,
    记帐数量 decimal(18,4) NULL,
    记帐单价 decimal(18,2) NULL,
    记帐金额 decimal(18,2) NULL,
    记帐模式 nvarchar(20) NULL,
    记帐时间 datetime NULL,
    记帐标志 bit NULL DEFAULT 0,
    冲记帐 bit NULL,
    费用来源 varchar(20) NULL,
    配送地点 nvarchar(100) NULL,
    原始单据 varchar(50) NULL,
    是否以旧换新 bit NULL,
    换新率 decimal(18,4) NULL,
    应回收数量 decimal(18,4) NULL,
    实回收数量 decimal(18,4) NULL,
    已回收 bit NULL,
    回收人 varchar(50) NULL,
    回收时间 datetime NULL,
    记帐年 int NULL,
    记帐期 int NULL,
    主管审批角色 nvarchar(50) NULL,
    主管审批操作员 varchar(50) NULL,
    主管已审批 bit NULL,
    主管审批时间 datetime NULL,
    安全投入分类 nvarchar(50) NULL,
    原材料编码 varchar(20) NULL,
    退回人 varchar(50) NULL,
    退回时间 datetime NULL,
    计划年 int NULL,
    计划月 int NULL,
    主管审批数量 decimal(18,4) NULL,
    主管审批金额 decimal(18,2) NULL,
    审批计算机 nvarchar(50) NULL,
    大类 nvarchar(50) NULL,
    是否已打印领料凭证 bit NULL,
    是否外部销售 bit NULL,
    刷卡时间 datetime NULL,
    用途 nvarchar(50) NULL,
    职工编码 varchar(20) NULL,
    数据来源 nvarchar(20) NULL,
    是否限量 bit NULL,
    已确认发放 bit NULL
)
GO

-- Labour protection (LBSK)

CREATE TABLE LBB劳保工种 (
    序号 int NULL,
    劳保工种编码 varchar(20) NOT NULL PRIMARY KEY,
    劳保工种名称 nvarchar(50) NULL,
    输入码 varchar(50) NULL,
    查询码 varchar(50) NULL,
    录入人 varchar(50) NULL,
    录入时间 datetime NULL,
    计算机 nvarchar(50) NULL,
    禁用 bit NULL,
    备注 nvarchar(200) NULL
)
GO

CREATE TABLE LBB劳保物资 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    材料编码 varchar(20) NULL,
    受限 bit NULL,
    禁用 bit NULL,
    备注 nvarchar(200) NULL
)
GO

CREATE TABLE LBB劳保工种金额充值周期 (
    劳保工种编码 varchar(20) NOT NULL,
    充值周期 int NOT NULL,
    充值金额 decimal(18,2) NULL,
    开始使用日期 datetime NULL,
    禁用 bit NULL,
    备注 nvarchar(200) NULL,
    PRIMARY KEY (劳保工种编码, 充值周期)
)
GO

CREATE TABLE LBB劳保工种物资充值周期 (
    劳保工种编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    是否限量 bit NULL,
    充值周期 int NULL,
    充值数量 decimal(18,4) NULL,
    数量 decimal(18,4) NULL,
    是否充值 bit NULL,
    开始使用日期 datetime NULL,
    禁用 bit NULL,
    备注 nvarchar(200) NULL,
    PRIMARY KEY (劳保工种编码, 材料编码)
)
GO

CREATE TABLE LBB劳保金额结存 (
    职工编码 varchar(20) NOT NULL PRIMARY KEY,
    结存金额 decimal(18,2) NULL
)
GO

CREATE TABLE LBB劳保物资结存 (
    职工编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    结存数量 decimal(18,4) NULL,
    PRIMARY KEY (职工编码, 材料编码)
)
GO

CREATE TABLE LBB劳保金额台账 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    类型 varchar(20) NULL,
    职工编码 varchar(20) NULL,
    劳保工种 varchar(20) NULL,
    充值周期 int NULL,
    充值周期所属日期 datetime NULL,
    金额 decimal(18,2) NULL,
    结存金额 decimal(18,2) NULL,
    出入类型 int NULL,
    操作员 varchar(50) NULL,
    操作时间 datetime NULL,
    操作计算机 nvarchar(50) NULL
)
GO

CREATE TABLE LBB劳保物资台账 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    类型 varchar(20) NULL,
    职工编码 varchar(20) NULL,
    劳保工种 varchar(20) NULL,
    充值周期 int NULL,
    充值周期所属日期 datetime NULL,
    材料编码 varchar(20) NULL,
    是否受限物资 bit NULL,
    数量 decimal(18,4) NULL,
    结存数量 decimal(18,4) NULL,
    出入类型 int NULL,
    操作员 varchar(50) NULL,
    操作时间 datetime NULL,
    操作计算机 nvarchar(50) NULL,
    材料单据_ID int NULL
)
GO

CREATE TABLE LBB劳保金额初始库存 (
    职工编码 varchar(20) NOT NULL PRIMARY KEY,
    金额 decimal(18,2) NULL,
    操作员 varchar(50) NULL,
    操作时间 datetime NULL
)
GO

CREATE TABLE LBB劳保物资初始库存 (
    职工编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    数量 decimal(18,4) NULL,
    操作员 varchar(50) NULL,
    操作时间 datetime NULL,
    PRIMARY KEY (职工编码, 材料编码)
)
GO

CREATE TABLE LBB劳保金额充值状态 (
    职工编码 varchar(20) NOT NULL,
    充值周期 int NOT NULL,
    最新充值日期 datetime NULL,
    PRIMARY KEY (职工编码, 充值周期)
)
GO

CREATE TABLE LBB劳保物资充值状态 (
    职工编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    最新充值日期 datetime NULL,
    PRIMARY KEY (职工编码, 材料编码)
)
GO

CREATE TABLE LBB劳保工种变动历史 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    职工编码 varchar(20) NULL,
    劳保工种编码 varchar(20) NULL,
    劳保初始日期 datetime NULL,
    劳保工种变动初始日期 datetime NULL,
    变动人 varchar(50) NULL,
    变动时间 datetime NULL,
    计算机 nvarchar(50) NULL,
    备注 nvarchar(200) NULL
)
GO

-- Staging tables the library fills through UpdateTable for one batch

CREATE TABLE LBBTP选择职工 (
    批次 int NOT NULL,
    职工编码 varchar(20) NOT NULL,
    操作员 varchar(50) NULL,
    类别 nvarchar(50) NULL,
    PRIMARY KEY (批次, 职工编码)
)
GO

CREATE TABLE LBBTP设置金额周期 (
    批次 int NOT NULL,
    职工编码 varchar(20) NOT NULL,
    劳保工种编码 varchar(20) NULL,
    充值周期 int NOT NULL,
    操作员 varchar(50) NULL,
    类别 nvarchar(50) NULL,
    PRIMARY KEY (批次, 职工编码, 充值周期)
)
GO

CREATE TABLE LBBTP设置物资周期 (
    批次 int NOT NULL,
    职工编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    劳保工种编码 varchar(20) NULL,
    充值周期 int NULL,
    操作员 varchar(50) NULL,
    类别 nvarchar(50) NULL,
    PRIMARY KEY (批次, 职工编码, 材料编码)
)
GO

CREATE TABLE LBBTP调整金额周期 (
    批次 int NOT NULL,
    职工编码 varchar(20) NOT NULL,
    劳保工种 varchar(20) NULL,
    调整金额 decimal(18,2) NULL,
    结存金额 decimal(18,2) NULL,
    操作员 varchar(50) NULL,
    类别 nvarchar(50) NULL,
    PRIMARY KEY (批次, 职工编码)
)
GO

CREATE TABLE LBBTP调整物资周期 (
    批次 int NOT NULL,
    职工编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    劳保工种 varchar(20) NULL,
    充值周期 int NULL,
    调整数量 decimal(18,4) NULL,
    结存数量 decimal(18,4) NULL,
    操作员 varchar(50) NULL,
    类别 nvarchar(50) NULL,
    PRIMARY KEY (批次, 职工编码, 材料编码)
)
GO

-- Direct issue (CLPSSK)

CREATE TABLE ZLA部门直领物资 (
    部门编码 varchar(20) NOT NULL,
    材料编码 varchar(20) NOT NULL,
    日限量 decimal(18,4) NULL,
    备注 nvarchar(200) NULL,
    操作人 varchar(50) NULL,
    操作时间 datetime NULL,
    计算机 nvarchar(50) NULL,
    PRIMARY KEY (部门编码, 材料编码)
)
GO

CREATE TABLE ZLA直领物资 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    材料编码 varchar(20) NULL,
    日限量 decimal(18,4) NULL,
    禁用 bit NULL,
    备注 nvarchar(200) NULL,
    操作人 varchar(50) NULL,
    操作时间 datetime NULL,
    计算机 nvarchar(50) NULL
)
GO

-- Market settlement (SCHCX, SCHCX_OLD, SCHSK)

CREATE TABLE 部门明细 (
    ID bigint NOT NULL PRIMARY KEY,
    年 int NULL,
    月 int NULL,
    日期 datetime NULL,
    部门编码 varchar(20) NULL,
    工程编码 varchar(20) NULL,
    单据ID bigint NULL,
    单据编号 varchar(50) NULL,
    科目编码 varchar(20) NULL,
    级别 int NULL,
    摘要 nvarchar(200) NULL,
    数量 decimal(18,4) NULL,
    单价 decimal(18,2) NULL,
    金额 decimal(18,2) NULL,
    对方部门 varchar(20) NULL,
    对方科目 varchar(20) NULL,
    计算机 nvarchar(50) NULL,
    操作员 varchar(50) NULL,
    时间 datetime NULL,
    来源 nvarchar(50) NULL,
    派生 bit NULL,
    开票人 varchar(50) NULL,
    收票人 varchar(50) NULL,
    输入设定 nvarchar(50) NULL,
    对方工程 varchar(20) NULL
)
GO

-- 状态 holds a 系统口径 '部门结算状态' code (10, 30).
CREATE TABLE 部门明细申请 (
    单据ID bigint NOT NULL PRIMARY KEY,
    ID int NULL,
    年 int NULL,
    月 int NULL,
    日期 datetime NULL,
    部门编码 varchar(20) NULL,
    工程编码 varchar(20) NULL,
    单据编号 varchar(50) NULL,
    科目编码 varchar(20) NULL,
    级别 int NULL,
    摘要 nvarchar(200) NULL,
    数量 decimal(18,4) NULL,
    单价 decimal(18,2) NULL,
    金额 decimal(18,2) NULL,
    对方部门 varchar(20) NULL,
    对方科目 varchar(20) NULL,
    计算机 nvarchar(50) NULL,
    操作员 varchar(50) NULL,
    时间 datetime NULL,
    来源 nvarchar(50) NULL,
    派生 bit NULL,
    开票人 varchar(50) NULL,
    收票人 varchar(50) NULL,
    输入设定 nvarchar(50) NULL,
    对方工程 varchar(20) NULL,
    状态 varchar(20) NULL,
    提交人 varchar(50) NULL,
    提交计算机 nvarchar(50) NULL,
    提交时间 datetime NULL,
    退回人 varchar(50) NULL,
    退回计算机 nvarchar(50) NULL,
    退回时间 datetime NULL,
    确认人 varchar(50) NULL,
    确认计算机 nvarchar(50) NULL,
    确认时间 datetime NULL
)
GO

CREATE TABLE 部门科目 (
    部门编码 varchar(20) NOT NULL,
    科目编码 varchar(20) NOT NULL,
    PRIMARY KEY (部门编码, 科目编码)
)
GO

CREATE TABLE 费用预警 (
    科目编码 varchar(20) NOT NULL,
    部门编码 varchar(20) NOT NULL,
    年 int NOT NULL,
    月 int NOT NULL,
    计划金额 decimal(18,2) NULL,
    预警比例 decimal(18,4) NULL,
    PRIMARY KEY (科目编码, 部门编码, 年, 月)
)
GO

CREATE TABLE 科目对方部门 (
    科目编码 varchar(20) NOT NULL,
    对方部门 varchar(20) NOT NULL,
    PRIMARY KEY (科目编码, 对方部门)
)
GO

CREATE TABLE YG市场化_结算申请单 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    年 int NULL,
    月 int NULL,
    单据日期 datetime NULL,
    单据编号 varchar(50) NULL,
    部门 varchar(20) NULL,
    科目 varchar(20) NULL,
    数量 decimal(18,4) NULL,
    单价 decimal(18,2) NULL,
    金额 decimal(18,2) NULL,
    摘要 nvarchar(200) NULL,
    核算级别 int NULL,
    是否已刷卡 bit NULL,
    是否已结算 bit NULL,
    审批状态名称 nvarchar(50) NULL,
    结算方式 nvarchar(50) NULL
)
GO

CREATE TABLE CMP触摸屏导航功能设置 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    类别 nvarchar(50) NULL,
    序号 int NULL,
    功能名称 nvarchar(50) NULL
)
GO

-- Wall displays and personal income (DPMCX, DPMCX_AQ, DPMCX_OLD, GRSKCX)

CREATE TABLE DPM大屏幕顺序设置 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    序号 int NULL,
    页面名称 nvarchar(50) NULL
)
GO

CREATE TABLE JGZ大屏幕顺序设置 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    序号 int NULL,
    页面名称 nvarchar(50) NULL
)
GO

CREATE TABLE 月结期间 (
    年 int NOT NULL,
    月 int NOT NULL,
    起始日期 datetime NULL,
    结束日期 datetime NULL,
    PRIMARY KEY (年, 月)
)
GO

CREATE TABLE AQA公共口径 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    编码 varchar(20) NULL,
    名称 nvarchar(100) NULL
)
GO

CREATE TABLE AQA隐患项目 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    编码 varchar(20) NULL,
    名称 nvarchar(100) NULL
)
GO

-- 检查类别 … 隐患类别 hold AQA公共口径.ID (隐患项目: AQA隐患项目.ID).
CREATE TABLE AQA安全隐患记录 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    检查类别 int NULL,
    被检部门 int NULL,
    隐患项目 int NULL,
    地理位置 int NULL,
    专业 int NULL,
    严重级别 int NULL,
    收入部门 int NULL,
    支出部门 int NULL,
    检查小组 int NULL,
    隐患类别 int NULL,
    隐患详细描述 nvarchar(500) NULL,
    量化指数总额 decimal(18,2) NULL,
    服务费总额 decimal(18,2) NULL,
    审批状态名称 nvarchar(50) NULL,
    是否作废 bit NULL,
    是否需要整改 bit NULL,
    是否已整改 bit NULL,
    限改时间 datetime NULL,
    复查时间 datetime NULL,
    录入人 varchar(50) NULL
)
GO

-- 父ID: AQA安全隐患记录.ID; 列表ID: PUB列表.ID ('AQA被检查人' fined, 'AQA检查人' rewarded).
CREATE TABLE AQA安全隐患记录_人员 (
    父ID int NULL,
    列表ID int NULL,
    编码 varchar(20) NULL,
    名称 nvarchar(50) NULL,
    职务级别 varchar(20) NULL,
    金额 decimal(18,2) NULL
)
GO

CREATE TABLE 职工日资 (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    日期 datetime NULL,
    部门编码 varchar(20) NULL,
    职工编码 varchar(20) NULL,
    出勤 varchar(20) NULL,
    地点 varchar(20) NULL,
    工资类别 varchar(20) NULL,
    收入 decimal(18,2) NULL,
    摘要 nvarchar(200) NULL,
    当日固定 decimal(18,2) NULL,
    当日浮动 decimal(18,2) NULL,
    SC得分 decimal(18,2) NULL,
    分配系数 decimal(18,4) NULL,
    班清班结 decimal(18,2) NULL,
    SC排名 int NULL,
    三工情况 nvarchar(50) NULL,
    备注 nvarchar(200) NULL,
    自定义项1 nvarchar(100) NULL,
    自定义项2 nvarchar(100) NULL,
    自定义项3 nvarchar(100) NULL,
    个人奖罚 decimal(18,2) NULL,
    台账顺序 int NULL,
    计算机 nvarchar(50) NULL,
    操作员 varchar(50) NULL,
    时间 datetime NULL
)
GO

CREATE TABLE 工资类别 (
    口径编码 varchar(20) NOT NULL PRIMARY KEY,
    口径名称 nvarchar(100) NULL
)
GO

CREATE TABLE 出勤类别 (
    出勤编码 varchar(20) NOT NULL PRIMARY KEY,
    出勤名称 nvarchar(50) NULL
)
GO

CREATE TABLE 出勤地点 (
    地点编码 varchar(20) NOT NULL PRIMARY KEY,
    地点名称 nvarchar(50) NULL
)
GO

CREATE TABLE 职工系数 (
    年 int NOT NULL,
    月 int NOT NULL,
    部门编码 varchar(20) NOT NULL,
    职工编码 varchar(20) NOT NULL,
    工资系数 decimal(18,4) NULL,
    PRIMARY KEY (年, 月, 部门编码, 职工编码)
)
GO

CREATE TABLE 工资项目 (
    项目名称 nvarchar(50) NULL,
    序号 int NULL,
    是否显示 bit NULL,
    禁用 bit NULL
)
GO
