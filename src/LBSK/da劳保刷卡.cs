/*
 * Reads and records card-swipe issue of protective supplies against each employee's allowance. A
 * config flag is read once and kept in static fields. The pending list comes from a stored
 * procedure that also returns account and occupied totals through output parameters. Confirmation
 * re-runs that procedure inside a transaction and compares its result with the caller's list
 * before calling the confirmation procedure for every row with a positive quantity. Cancellation
 * deletes the documents those calls created, and the ledger and balance queries append optional
 * filters after WHERE 1=1, passing string values through fnSQL转义.
 */
using System;
using System.Data;
using Pub;
using Pub.DataAccess;
using Pub.DataAccessBase;
using DorleNix.Common.BELNEREN.LBSK;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// 劳保刷卡
    /// </summary>
    public  class da劳保刷卡 : daBase
    {
        /// <summary>
        /// The two statics are shared by all instances and nothing in this class clears them, so
        /// once the flag has been loaded a later change in config is not seen until the process
        /// restarts.
        /// </summary>
        private static bool _触摸屏劳保刷卡是否打印凭证_Cached = false;
        private static bool _触摸屏劳保刷卡是否打印凭证_Value = false;

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string fnSQL转义(string v_值)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b
            // becomes a''b; null becomes an empty string, so a null filter value matches empty
            // text.
            return v_值 == null ? "" : v_值.Replace("'", "''");
        }

        /// <summary>
        /// 查询触摸屏劳保刷卡是否打印凭证
        /// </summary>
        /// <returns></returns>
        public bool fn查询参数_触摸屏劳保刷卡是否打印凭证()
        {
            // Cache hit: once loaded, no query runs again.
            if (_触摸屏劳保刷卡是否打印凭证_Cached) return _触摸屏劳保刷卡是否打印凭证_Value;

            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            sbSQL.Append(" select 参数值 from config where 参数='触摸屏劳保刷卡是否打印凭证' ");

           // The cached flag is set only after the query returns, so a query that throws leaves
           // nothing cached and the next call tries again.
           _触摸屏劳保刷卡是否打印凭证_Value= ConvertEx.ToBoolean(DataBase.GetScalarBySql(sbSQL.ToString()));
            _触摸屏劳保刷卡是否打印凭证_Cached = true;
           return _触摸屏劳保刷卡是否打印凭证_Value;
        }

        /// <summary>
        ///  查询劳保待领物资列表
        /// </summary>
        /// <param name="source"></param>
        /// <param name="v_职工编码"></param>
        /// <param name="v_占用总额"></param>
        /// <param name="v_账户总额"></param>
        public void fn查询劳保待领物资列表(Data劳保刷卡_申请凭证 source, string v_职工编码, out decimal v_占用总额, out decimal v_账户总额)
        {
            // The procedure fills the rows and sets both totals through output parameters; the
            // parameter names must match the procedure's own.
            DbParameters par = new DbParameters();
            par.Add(new DbParameter("职工编码", "VARCHAR", 20, ParameterDirection.Input, v_职工编码));
            par.Add(new DbParameter("账户总额", "DECIMAL", 0, ParameterDirection.Output, 0.00M));
            par.Add(new DbParameter("占用总额", "DECIMAL", 0, ParameterDirection.Output, 0.00M));
            // Rows go into the 申请凭证 table of the dataset passed in, which is how fn确认劳保刷卡 gets a
            // fresh copy to compare against.
            DataBase.FillDataSetBySQLProcedure(source, "WL_刷卡_劳保待刷卡数据", par, "申请凭证");

            // Output values can be read only after the procedure has run; note the out arguments
            // come in the order occupied total first, account total second.
            v_占用总额 = ConvertEx.ToDecimal(par["占用总额"].Value);
            v_账户总额 = ConvertEx.ToDecimal(par["账户总额"].Value);
        }

        /// <summary>
        /// 确认劳保刷卡
        /// </summary>
        /// <param name="source">申请凭证</param>
        /// <param name="v_原账户总额">原账户金额</param>
        /// <param name="v_原占用金额">原占用金额</param>
        /// <param name="v_职工编码">职工编码</param>
        /// <param name="v_部门编码">部门编码</param>
        /// <param name="v_操作员">操作员</param>
        public void fn确认劳保刷卡(Data劳保刷卡_申请凭证 source, decimal v_原账户总额,
            decimal v_原占用金额, string v_职工编码, string v_部门编码, string v_操作员, out string v_最终核算部门编码, out string v_最终核算部门名称)
        {
            // Both outputs start empty, so they stay empty when no row has a positive quantity;
            // otherwise they end up holding the values returned for the last confirmed row.
            v_最终核算部门编码 = "";
            v_最终核算部门名称 = "";

            // Checked before the transaction opens: any row with an empty 仓库编码 aborts with the
            // material name in the message and nothing is written.
            for (int i = 0; i < source.申请凭证.Rows.Count; i++)
            {
                if (source.申请凭证[i]["仓库编码"].ToString() == "")
                {
                    throw new Exception("物资[" + source.申请凭证[i]["材料名称"].ToString() + "]没有设置材料类别仓库,不能确认，请联系管理员！");

                }
            }
            // Everything from the recheck to the last confirmation call runs in one transaction,
            // so a failure at any step, including the recheck, rolls back every document written
            // so far.
            try
            {
                //声明事务
                DataBase.beginTran();

                //查询账户余额
                Data劳保刷卡_申请凭证 v_最新凭证 = null;
                try
                {
                    // A fresh dataset is loaded with the same procedure as the caller's list, so
                    // the two can be compared field by field.
                    v_最新凭证 = new Data劳保刷卡_申请凭证();
                    decimal v_账户总额 =0.00M, v_占用总额= 0.00M;

                    this.fn查询劳保待领物资列表(v_最新凭证,v_职工编码, out v_占用总额, out v_账户总额);

                    bool v_未修改 = true;
                    //核对账户余额
                    if (v_原账户总额!= v_账户总额 || v_原占用金额 != v_占用总额 || source.申请凭证.Rows.Count != v_最新凭证.申请凭证.Rows.Count)
                    {
                        v_未修改 = false;
                    }

                    //核对列表
                    if (v_未修改)
                    {
                        // Rows are compared by position, so the procedure must return them in a
                        // stable order; the row counts are already equal, so the index is valid
                        // for both tables.
                        for (int i = 0; i < source.申请凭证.Rows.Count; i++)
                        {
                            if (source.申请凭证[i]["材料编码"].ToString() != v_最新凭证.申请凭证.Rows[i]["材料编码"].ToString())
                            {
                                v_未修改 = false; break;
                            }
                            // 单价 is compared by its text form, whereas the three quantities below
                            // are converted to decimal before comparing.
                            if (source.申请凭证[i]["单价"].ToString() != v_最新凭证.申请凭证.Rows[i]["单价"].ToString())
                            {
                                v_未修改 = false; break;
                            }
                            if (source.申请凭证[i]["类型"].ToString() != v_最新凭证.申请凭证.Rows[i]["类型"].ToString())
                            {
                                v_未修改 = false; break;
                            }
                            if (ConvertEx.ToDecimal(source.申请凭证[i]["结存数量"]) != ConvertEx.ToDecimal(v_最新凭证.申请凭证.Rows[i]["结存数量"]))
                            {
                                v_未修改 = false; break;
                            }
                            if (ConvertEx.ToDecimal(source.申请凭证[i]["占用数量"]) != ConvertEx.ToDecimal(v_最新凭证.申请凭证.Rows[i]["占用数量"]))
                            {
                                v_未修改 = false; break;
                            }
                            if (ConvertEx.ToDecimal(source.申请凭证[i]["可领数量"]) != ConvertEx.ToDecimal(v_最新凭证.申请凭证.Rows[i]["可领数量"]))
                            {
                                v_未修改 = false; break;
                            }
                            // 申请数量 and 申请金额 are not compared, since they hold what the caller has
                            // entered for this swipe.
                            if (source.申请凭证[i]["仓库编码"].ToString() != v_最新凭证.申请凭证.Rows[i]["仓库编码"].ToString())
                            {
                                v_未修改 = false; break;
                            }
                        }
                    }

                    if (v_未修改 == false)
                    {
                        // Thrown inside the transaction, so the outer catch rolls it back before
                        // the message reaches the caller.
                        throw new Exception("数据已在其他地方修改，请在系统自动刷新后再试！");
                    }
                }
                finally
                {
                    // v_最新凭证 is assigned on the first line of the try, so it is set here unless its
                    // constructor itself threw.
                    v_最新凭证.Clear();
                    v_最新凭证.Dispose();
                }

                //执行确认
                DateTime v_申请日期 = ConvertEx.ToDateTime(DateTimeEx.ServerTime.ToString("yyyy-MM-dd"));

                // Each row is confirmed in its own procedure call.
                for (int i = 0; i < source.申请凭证.Rows.Count; i++)
                {
                    string v_仓库编码 = source.申请凭证[i]["仓库编码"].ToString();
                    string v_材料编码 = source.申请凭证[i]["材料编码"].ToString();
                    string v_材料名称 = source.申请凭证[i]["材料名称"].ToString();
                    string v_规格 = source.申请凭证[i]["规格"].ToString();
                    string v_单位 = source.申请凭证[i]["单位"].ToString();
                    string v_申请数量 = source.申请凭证[i]["申请数量"].ToString();
                    string v_单价 = source.申请凭证[i]["单价"].ToString();
                    string v_申请金额 = source.申请凭证[i]["申请金额"].ToString();
                    bool   v_是否限量 = ConvertEx.ToBoolean(source.申请凭证[i]["是否限量"]);

                    // Rows with a zero or negative quantity get no document, and their 单据编号 is
                    // left as it was.
                    if (ConvertEx.ToDecimal(v_申请数量) > 0)
                    {
                        DbParameters par = new DbParameters();
                        par.Add(new DbParameter("操作员", "varchar", 50, ParameterDirection.Input, v_操作员));
                        par.Add(new DbParameter("部门编码", "varchar", 50, ParameterDirection.Input, v_部门编码));
                        par.Add(new DbParameter("职工编码", "varchar", 50, ParameterDirection.Input, v_职工编码));
                        // 申请日期 is the server date at midnight, made above by formatting the server
                        // time as yyyy-MM-dd and parsing it back, so the time of day is dropped.
                        par.Add(new DbParameter("申请日期", "datetime", 8, ParameterDirection.Input, v_申请日期));
                        par.Add(new DbParameter("仓库编码", "varchar", 50, ParameterDirection.Input, v_仓库编码));
                        par.Add(new DbParameter("材料编码", "varchar", 50, ParameterDirection.Input, v_材料编码));
                        par.Add(new DbParameter("材料名称", "varchar", 100, ParameterDirection.Input, v_材料名称));
                        par.Add(new DbParameter("规格", "varchar", 200, ParameterDirection.Input, v_规格));
                        par.Add(new DbParameter("单位", "varchar", 50, ParameterDirection.Input, v_单位));
                        par.Add(new DbParameter("数量", "decimal", 50, ParameterDirection.Input, v_申请数量));
                        par.Add(new DbParameter("单价", "decimal", 50, ParameterDirection.Input, v_单价));
                        par.Add(new DbParameter("申请金额", "decimal", 50, ParameterDirection.Input, v_申请金额));
                        par.Add(new DbParameter("是否限量", "bit", 50, ParameterDirection.Input, v_是否限量));
                        par.Add(new DbParameter("单据编号", "varchar", 50, ParameterDirection.Output, ""));
                        par.Add(new DbParameter("最终核算部门编码", "varchar", 50, ParameterDirection.Output, ""));
                        par.Add(new DbParameter("最终核算部门名称", "varchar", 50, ParameterDirection.Output, ""));

                        DataBase.RunSQLProcedure("WL_刷卡_劳保刷卡确认", par);

                        // The document number is written back to the row so that fn撤销劳保刷卡 can
                        // later find and delete it.
                        source.申请凭证[i]["单据编号"] = ConvertEx.ToString(par["单据编号"].Value);

                        // Overwritten on every confirmed row, so the caller gets the accounting
                        // department of the last one.
                        v_最终核算部门编码 = ConvertEx.ToString(par["最终核算部门编码"].Value);
                        v_最终核算部门名称 = ConvertEx.ToString(par["最终核算部门名称"].Value);
                    }

                }

                DataBase.commitTran();  //提交
                // Runs only after a successful commit, marking the written 单据编号 values as
                // unchanged in the caller's dataset.
                source.申请凭证.AcceptChanges();
            }
            catch (Exception ex)
            {
                // Rolls back on any failure, including the recheck and procedure errors, then
                // rethrows to the caller.
                DataBase.rollbackTran(); //回滚
                throw ex;
            }
        }

        /// <summary>
        /// 撤销劳保刷卡
        /// </summary>
        /// <param name="source"></param>
        public void fn撤销劳保刷卡(Data劳保刷卡_申请凭证 source)
        {

            try
            {
                // All deletes share one transaction, so either every eligible document goes or
                // none does.
                DataBase.beginTran();
                for (int i = 0; i < source.申请凭证.Rows.Count; i++)
                {
                    string v_单据编号 = source.申请凭证[i]["单据编号"].ToString();
                    string v_申请数量 = source.申请凭证[i]["申请数量"].ToString();

                    // Only rows that got a document number in confirmation and have a positive
                    // quantity are touched.
                    if (v_单据编号 != "" && ConvertEx.ToDecimal(v_申请数量) > 0)
                    {
                        // The filter limits deletion to swipe-created documents with 记帐标志=0; a
                        // document with any other 记帐标志 is not deleted by this statement.
                        DataBase.ExecuteSql(" delete  from  材料单据 where 数据来源='劳保刷卡'and 记帐标志=0  and  单据编号='" + fnSQL转义(v_单据编号) + "'");
                    }
                }
                DataBase.commitTran();  //提交
            }
            catch (Exception ex)
            {
                DataBase.rollbackTran(); //回滚
                throw ex;
            }
        }

        /// <summary>
        /// 查询金额台账
        /// </summary>
        /// <param name="v_是否查询职工"></param>
        /// <param name="v_职工编码"></param>
        /// <param name="v_是否查询部门"></param>
        /// <param name="v_部门编码"></param>
        /// <param name="v_是否查询年月"></param>
        /// <param name="v_查询年"></param>
        /// <param name="v_查询月"></param>
        /// <param name="v_是否查询开始日期"></param>
        /// <param name="v_开始日期"></param>
        /// <param name="v_是否查询结束日期"></param>
        /// <param name="v_结束日期"></param>
        /// <returns></returns>
        public DataSet fn查询金额台账(
            bool v_是否查询职工,    string v_职工编码,
            bool v_是否查询部门,    string v_部门编码,
            bool v_是否查询年月,    int v_查询年,   int v_查询月,
            bool v_是否查询开始日期,DateTime v_开始日期,
            bool v_是否查询结束日期,DateTime v_结束日期
            )
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            // 金额 is split into two columns by 出入类型: 1 shows as 充值 and 2 as 消耗, e.g. a row with
            // type 2 and 金额 30 shows 充值 0 and 消耗 30. 充值周期年月 joins year, 年, month and 月 as text.
            sbSQL.AppendLine(@"
select  
 ZG.职工姓名
,GZ.劳保工种名称
,LX.口径名称 as 类型名称 
,BM.部门编码
,BM.部门名称
, CASE WHEN 出入类型=1 THEN 金额 ELSE 0 END AS 充值
, CASE WHEN 出入类型=2 THEN 金额 ELSE 0 END AS 消耗
,convert(varchar(10),year(充值周期所属日期))+'年'+convert(varchar(6),month(充值周期所属日期))+'月' as 充值周期年月
,USR.用户姓名  as 操作员姓名
,TZ.* from .LBB劳保金额台账 TZ
LEFT JOIN 职工 ZG ON TZ.职工编码=ZG.职工编码
LEFT JOIN LBB劳保工种 GZ ON GZ.劳保工种编码=TZ.劳保工种
LEFT JOIN 系统口径    LX ON LX.口径类别 = 'LBB劳保台账类型' AND LX.口径编码=TZ.类型
LEFT JOIN USERS  USR ON USR.登录名=TZ.操作员
LEFT JOIN 部门   BM ON ZG.在册部门=BM.部门编码
WHERE 1=1
"); 

            // Every chosen filter is ANDed, so year and month can be combined with a start and an
            // end date.
            if (v_是否查询职工)
            {
                sbSQL.AppendLine(" AND TZ.职工编码='"+fnSQL转义(v_职工编码)+"' ");
            }

            if (v_是否查询部门)
            {
                // The department comes from the employee's current 在册部门, not from a column of the
                // ledger row.
                sbSQL.AppendLine(" AND BM.部门编码='" + fnSQL转义(v_部门编码) + "' ");
            }

            if (v_是否查询年月)
            {
                sbSQL.AppendLine("  AND year(TZ.操作时间)=" + v_查询年.ToString() + " AND month(TZ.操作时间)=" + v_查询月.ToString() + " ");
            }

            if (v_是否查询开始日期)
            {
                sbSQL.AppendLine("  AND TZ.操作时间>='" + v_开始日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_是否查询结束日期)
            {
                // The end date is made exclusive of the next day, so a bound of day D keeps every
                // entry up to the end of D whatever its time.
                sbSQL.AppendLine("  AND TZ.操作时间<'" + v_结束日期.AddDays(1).ToString("yyyy-MM-dd") + "'");
            }

            sbSQL.AppendLine("ORDER BY TZ.ID ");
            return DataBase.GetDataSetBySql(sbSQL.ToString(), "劳保金额台账");
        }

        /// <summary>
        /// 查询物资台账
        /// </summary>
        /// <param name="v_是否查询职工"></param>
        /// <param name="v_职工编码"></param>
        /// <param name="v_是否查询部门"></param>
        /// <param name="v_部门编码"></param>
        /// <param name="v_是否查询材料编码"></param>
        /// <param name="v_材料编码"></param>
        /// <param name="v_是否查询材料查询码"></param>
        /// <param name="v_材料查询码"></param>
        /// <param name="v_是否查询年月"></param>
        /// <param name="v_查询年"></param>
        /// <param name="v_查询月"></param>
        /// <param name="v_是否查询开始日期"></param>
        /// <param name="v_开始日期"></param>
        /// <param name="v_是否查询结束日期"></param>
        /// <param name="v_结束日期"></param>
        /// <returns></returns>
        public DataSet fn查询物资台账(
            bool v_是否查询职工, string v_职工编码,
            bool v_是否查询部门, string v_部门编码,
            bool v_是否查询全部, bool v_是否查询已刷卡未发放, bool v_是否查询已发放,
            bool v_是否查询材料编码, string v_材料编码,
            bool v_是否查询材料查询码, string v_材料查询码,
            bool v_是否查询年月, int v_查询年, int v_查询月,
            bool v_是否查询开始日期, DateTime v_开始日期,
            bool v_是否查询结束日期, DateTime v_结束日期
            )
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            DataSet myds = new DataSet();
            // This first query runs when 已刷卡未发放 or 全部 is set, adding swipe documents in 料单状态 3
            // shaped like ledger rows: 充值 0, 消耗 and 数量 equal to 计划数量, ID 0, 类型 03, 出入类型 2.
            if (v_是否查询已刷卡未发放 == true || v_是否查询全部 )
            {
                sbSQL.AppendLine(@"
select 
 ZG.职工姓名
,GZ. 劳保工种名称
,LX.口径名称 as 类型名称 
,BM.部门编码
,BM.部门名称
,CONVERT(DECIMAL(18,4),0) as 充值
,DJ.计划数量 AS 消耗
,CONVERT(VARCHAR(50),NULL) as 充值周期年月
,USR.用户姓名  as 操作员姓名
,WZ.材料名称
,WZ.规格
,WZ.库存单位 as 单位
,DJ.计划单价 as 计划价格
,DJ.计划金额
,DJ.单据编号
,'已刷卡未发放' as 单据状态
/*--*/
,ID=0
,类型 =03
,DJ.职工编码
,ZG.劳保工种
,DJ.费用编码 as 材料编码
,DJ.是否限量 as 是否受限物资
,DJ.计划数量 as 数量
,CONVERT(DECIMAL(18,4),NULL) as 结存数量
,2 as 出入类型
,DJ.录入人 as 操作员
,DJ.录入时间 as 操作时间
,DJ.ID AS 材料单据_ID
FROM 材料单据 DJ
LEFT JOIN 职工 ZG ON DJ.职工编码=ZG.职工编码 
LEFT JOIN LBB劳保工种 GZ ON GZ.劳保工种编码=ZG.劳保工种
LEFT JOIN 系统口径    LX ON LX.口径类别 = 'LBB劳保台账类型' AND LX.口径编码='30'
LEFT JOIN 部门   BM ON ZG.在册部门=BM.部门编码
LEFT JOIN USERS  USR ON USR.登录名=DJ.录入人
LEFT JOIN 物料   WZ ON WZ.材料编码=DJ.费用编码
WHERE DJ.料单状态=3 and  数据来源='劳保刷卡'

");

                // The filters mirror those of the ledger query but use the document's columns:
                // 录入时间 for dates and 费用编码 for material.
                if (v_是否查询职工)
                {
                    sbSQL.AppendLine(" AND ZG.职工编码='" + fnSQL转义(v_职工编码) + "' ");
                }

                if (v_是否查询部门)
                {
                    sbSQL.AppendLine(" AND BM.部门编码='" + fnSQL转义(v_部门编码) + "' ");
                }

                if (v_是否查询年月)
                {
                    sbSQL.AppendLine("  AND year(DJ.录入时间)=" + v_查询年.ToString() + " AND month(DJ.录入时间)=" + v_查询月.ToString() + " ");
                }

                if (v_是否查询材料编码)
                {
                    sbSQL.AppendLine("  AND DJ.费用编码='" + fnSQL转义(v_材料编码) + "'");
                }

                if (v_是否查询材料查询码)
                {
                    sbSQL.AppendLine("  AND WZ.拼音 LIKE '%" + fnSQL转义(v_材料查询码) + "%'");
                }

                if (v_是否查询开始日期)
                {
                    sbSQL.AppendLine("  AND DJ.录入时间>='" + v_开始日期.ToString("yyyy-MM-dd") + "'");
                }

                if (v_是否查询结束日期)
                {
                    sbSQL.AppendLine("  AND DJ.录入时间<'" + v_结束日期.AddDays(1).ToString("yyyy-MM-dd") + "'");
                }

                sbSQL.AppendLine("ORDER BY DJ.录入时间 ");
                // Fills a table named 劳保物资台账; the ledger query below fills the same table name in
                // the same DataSet.
                DataBase.FillDataSetBySql(myds, "劳保物资台账", sbSQL.ToString());
            }

            // The builder is cleared so the ledger query starts from empty text.
            sbSQL.Remove(0, sbSQL.Length);
            sbSQL.AppendLine(@"
select  
 ZG.职工姓名
,GZ. 劳保工种名称
,LX.口径名称 as 类型名称 
,BM.部门编码
,BM.部门名称
, CASE WHEN 出入类型=1 THEN 数量 ELSE 0 END AS 充值
, CASE WHEN 出入类型=2 THEN 数量 ELSE 0 END AS 消耗
,convert(varchar(10),year(充值周期所属日期))+'年'+convert(varchar(6),month(充值周期所属日期))+'月' as 充值周期年月
,USR.用户姓名  as 操作员姓名
,WZ.材料名称
,WZ.规格
,WZ.库存单位 as 单位
,WZ.计划价格
,WZ.计划价格 *TZ.数量  AS 计划金额
,DJ.单据编号
,CASE WHEN (DJ.料单状态 IS NULL ) THEN  
        (NULL)   
    ELSE   
        (CASE WHEN DJ.料单状态=3 THEN '已刷卡未发放' ELSE '已发放' END)  
    END as 单据状态
,TZ.* from LBB劳保物资台账 TZ
LEFT JOIN 职工 ZG ON TZ.职工编码=ZG.职工编码
LEFT JOIN LBB劳保工种 GZ ON GZ.劳保工种编码=TZ.劳保工种
LEFT JOIN 系统口径    LX ON LX.口径类别 = 'LBB劳保台账类型' AND LX.口径编码=TZ.类型
LEFT JOIN USERS  USR ON USR.登录名=TZ.操作员
LEFT JOIN 部门   BM ON ZG.在册部门=BM.部门编码
LEFT JOIN 物料   WZ ON WZ.材料编码=TZ.材料编码
LEFT JOIN 材料单据 DJ ON DJ.ID=TZ.材料单据_ID
WHERE 1=1


");

            if (v_是否查询职工)
            {
                sbSQL.AppendLine(" AND TZ.职工编码='" + fnSQL转义(v_职工编码) + "' ");
            }

            if (v_是否查询部门)
            {
                sbSQL.AppendLine(" AND BM.部门编码='" + fnSQL转义(v_部门编码) + "' ");
            }

            if (v_是否查询年月)
            {
                sbSQL.AppendLine("  AND year(TZ.操作时间)=" + v_查询年.ToString() + " AND month(TZ.操作时间)=" + v_查询月.ToString() + " ");
            }
            if (v_是否查询已发放)
            {
                // Keeps only ledger rows whose document is in 料单状态 4; rows with no linked document
                // have a null status and drop out.
                sbSQL.AppendLine(" AND DJ.料单状态=4");
            }
            if (v_是否查询已刷卡未发放)
            {
                // With 已刷卡未发放 set, the ledger query returns no rows, so only the document rows
                // from the first query remain.
                sbSQL.AppendLine(" AND 1=0");
            }

            if (v_是否查询材料编码)
            {
                sbSQL.AppendLine("  AND TZ.材料编码='" + fnSQL转义(v_材料编码) + "'");
            }

            if (v_是否查询材料查询码)
            {
                sbSQL.AppendLine("  AND WZ.拼音 LIKE '%" + fnSQL转义(v_材料查询码) + "%'");
            }

            if (v_是否查询开始日期)
            {
                sbSQL.AppendLine("  AND TZ.操作时间>='" + v_开始日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_是否查询结束日期)
            {
                sbSQL.AppendLine("  AND TZ.操作时间<'" + v_结束日期.AddDays(1).ToString("yyyy-MM-dd") + "'");
            }

            // If none of the three status flags is set, neither status filter applies and the
            // first query is skipped, so every ledger row matching the other filters is returned.
            sbSQL.AppendLine("ORDER BY TZ.ID ");
            DataBase.FillDataSetBySql(myds, "劳保物资台账", sbSQL.ToString());


            return myds;
        }

        /// <summary>
        /// 查询物资结存
        /// </summary>
        /// <param name="v_是否查询职工"></param>
        /// <param name="v_职工编码"></param>
        /// <param name="v_是否查询部门"></param>
        /// <param name="v_部门编码"></param>
        /// <param name="v_是否查询材料编码"></param>
        /// <param name="v_材料编码"></param>
        /// <param name="v_是否查询材料查询码"></param>
        /// <param name="v_材料查询码"></param>
        /// <returns></returns>
        public DataSet fn查询物资结存(
            bool v_是否查询职工, string v_职工编码,
            bool v_是否查询部门, string v_部门编码,
            bool v_是否查询材料编码, string v_材料编码,
            bool v_是否查询材料查询码, string v_材料查询码
            )
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            // 计划金额 is the plan price times the balance, e.g. 12.5 × 4 = 50.
            sbSQL.AppendLine(@"
SELECT
 BM.部门编码
,BM.部门名称
,ZG.职工姓名
,WZ.材料名称
,WZ.规格
,WZ.库存单位 as 单位
,WZ.计划价格   
,WZ.计划价格*JC.结存数量 as 计划金额

,JC.* FROM LBB劳保物资结存 JC 
 LEFT JOIN 职工 ZG ON JC.职工编码=ZG.职工编码
 LEFT JOIN 部门 BM ON ZG.在册部门=BM.部门编码
 LEFT JOIN 物料 WZ ON WZ.材料编码=JC.材料编码
"); 
            // WHERE 1=1 lets every optional filter below start with AND.
            sbSQL.AppendLine(" where 1=1 ");

            if (v_是否查询职工)
            {
                sbSQL.AppendLine(" AND JC.职工编码='" + fnSQL转义(v_职工编码) + "' ");
            }

            if (v_是否查询部门)
            {
                // As in the ledgers, the department filter goes through the employee's 在册部门.
                sbSQL.AppendLine(" AND BM.部门编码='" + fnSQL转义(v_部门编码) + "' ");
            }

            if (v_是否查询材料编码)
            {
                sbSQL.AppendLine("  AND JC.材料编码='" + fnSQL转义(v_材料编码) + "'");
            }

            if (v_是否查询材料查询码)
            {
                sbSQL.AppendLine("  AND WZ.拼音 LIKE '%" + fnSQL转义(v_材料查询码) + "%'");
            }

            sbSQL.AppendLine("ORDER BY BM.部门编码,JC.职工编码 ");
            return DataBase.GetDataSetBySql(sbSQL.ToString(), "物资结存");
        }

        /// <summary>
        /// 查询金额结存
        /// </summary>
        /// <param name="v_是否查询职工"></param>
        /// <param name="v_职工编码"></param>
        /// <param name="v_是否查询部门"></param>
        /// <param name="v_部门编码"></param>
        /// <returns></returns>
        public DataSet fn查询金额结存(
            bool v_是否查询职工, string v_职工编码,
            bool v_是否查询部门, string v_部门编码
            )
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            sbSQL.AppendLine(@"
select 
 ZG.职工姓名
,BM.部门编码
,BM.部门名称
,JC.* 
from LBB劳保金额结存 JC
LEFT JOIN 职工 ZG ON JC.职工编码=ZG.职工编码
LEFT JOIN 部门 BM ON ZG.在册部门=BM.部门编码

"); 
            sbSQL.AppendLine(" where 1=1 ");

            if (v_是否查询职工)
            {
                sbSQL.AppendLine(" AND JC.职工编码='" + fnSQL转义(v_职工编码) + "' ");
            }

            if (v_是否查询部门)
            {
                sbSQL.AppendLine(" AND BM.部门编码='" + fnSQL转义(v_部门编码) + "' ");
            }

            // Ordered by department and then by employee, the same order as the material balance
            // query.
            sbSQL.AppendLine("ORDER BY BM.部门编码,JC.职工编码 ");
            return DataBase.GetDataSetBySql(sbSQL.ToString(), "金额结存");
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public da劳保刷卡() { }
    }
}
