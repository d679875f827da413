-- Settings rows the library reads, with plain default values.

-- config: print flags off, page-switch intervals in seconds, display and accounting settings.
INSERT INTO config (参数, 参数值) VALUES ('触摸屏劳保刷卡是否打印凭证', '0')
INSERT INTO config (参数, 参数值) VALUES ('触摸屏费用来源材料刷卡是否打印凭证', '0')
INSERT INTO config (参数, 参数值) VALUES ('触摸屏市场化刷卡是否打印凭证', '0')
INSERT INTO config (参数, 参数值) VALUES ('DPM大屏幕页面切换间隔时间', '30')
INSERT INTO config (参数, 参数值) VALUES ('JGZ大屏幕页面切换间隔时间', '30')
INSERT INTO config (参数, 参数值) VALUES ('JGZ大屏幕日清日结显示职工个数', '10')
INSERT INTO config (参数, 参数值) VALUES ('AQA安全隐患是否允许作废', '0')
INSERT INTO config (参数, 参数值) VALUES ('矿级核算部门级别', '1')
GO

-- 系统参数: the month last closed, read as LEFT(值,4) = year and RIGHT(值,2) = month.
INSERT INTO 系统参数 (名称, 值) VALUES ('市场化月结月份', '2026-11')
INSERT INTO 系统参数 (名称, 值) VALUES ('月结月份', '2026-11')
GO

-- 系统口径: ledger entry types, job levels, settlement application states.
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('LBB劳保台账类型', '10', '充值', 1, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('LBB劳保台账类型', '20', '调整', 2, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('LBB劳保台账类型', '30', '刷卡未发放', 3, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('LBB劳保台账类型', '40', '初始化', 4, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('职务级别', '01', '矿级领导', 1, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('职务级别', '02', '科级干部', 2, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('职务级别', '03', '区队干部', 3, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('职务级别', '04', '一般职工', 4, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('部门结算状态', '10', '未确认', 1, 0)
INSERT INTO 系统口径 (口径类别, 口径编码, 口径名称, 序号, 禁用) VALUES ('部门结算状态', '30', '已确认', 2, 0)
GO

-- PUB列表: the person lists of a safety record (AQA安全隐患记录_人员.列表ID).
INSERT INTO PUB列表 (列表名称) VALUES ('AQA被检查人')
INSERT INTO PUB列表 (列表名称) VALUES ('AQA检查人')
GO
