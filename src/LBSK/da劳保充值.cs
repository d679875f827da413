/*
 * Builds SQL text for labour-protection top-ups and runs it through DataBase. Employee, department
 * and job-category lookups fill typed DataSets, and the top-up, preview and adjustment steps call
 * stored procedures. Several queries join 职工 to 部门 and LBB劳保工种, left-join the money balance table,
 * and then add optional filters after " where 1=1 ". Write paths pass DataBase.UpdateTable a
 * SELECT naming a table and its columns together with a caller's DataTable. They sit between
 * beginTran and commitTran, with rollbackTran and a rethrow on any exception. Every string
 * parameter spliced into SQL text first goes through fn转义, and the selection, cycle and adjustment
 * queries all share LBBTP选择职工, keyed by 批次.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace DorleNix.DataAccess.BELNEREN.LBSK
{
    /// <summary>
    /// Holds no fields, so no state carries over between calls: each method builds its SQL in a
    /// local StringBuilder and hands it to the DataBase member. Methods that open a transaction
    /// pair beginTran with either commitTran or rollbackTran.
    /// </summary>
    public class da劳保充值 : Pub.DataAccess.daBase
    {
        #region 从物理数据库获取数据

        /// <summary>
        /// Reads every row of dbo.部门 with no filter and fills the DataSet table whose name comes
        /// from v_ds.部门.TableName, so the SELECT's column names must match that typed table's
        /// columns.
        /// </summary>
        public void fn查询部门
            (
                DorleNix.Common.BELNEREN.LBSK.Data部门 v_ds
            )
        {

            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.Append
            (@"
                    SELECT 
	                    部门编码
	                    , 部门名称
	                    , 拼音
	                    , 级别
	                    , 上级
	                    , 末级
	                    , 部门类别
	                    , 备注
	                    , 工资性质
	                    , 主量科目
	                    , 当前工程
	                    , 核定工资
	                    , 利润指标
	                    , 工资限额
	                    , 在册人数
	                    , 承包人数
	                    , 上交比率
	                    , 储备比率
	                    , 固定补贴
	                    , 禁用
	                    , 日结日期
	                    , 接口编码
	                    , 是否核算
	                    , 添加时间
	                    , 生成凭证类别
	                    , 节加固定
	                    , 分配单位
	                    , 计件形式
	                    , 新部门编码
	                    , 是否库房
	                    , 记资产租赁费
	                    , 简称
	                    , 矿厂
	                    , 专业
	                    , 工区
	                    , 队
	                    , 班
	                    , 是否厂矿
	                    , 是否机关
	                    , 是否专业子公司
	                    , 是否验证资金
	                    , 是否有供应站
	                    , 部门性质
	                    , 税务号
                     FROM dbo.部门
                ");

            DataBase.FillDataSetBySql(v_ds, v_ds.部门.TableName, v_strBulider.ToString());
        }
        /// <summary>
        /// Fills v_ds.LBB劳保工种 with every job category, disabled ones included, because no WHERE
        /// clause is added.
        /// </summary>
        public void fn查询劳保工种
            (
                DorleNix.Common.BELNEREN.LBSK.Data劳保工种 v_ds
            )
        {

            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.Append
            (@"

                        SELECT 
	                        序号
	                        , 劳保工种编码
	                        , 劳保工种名称
	                        , 输入码
	                        , 查询码
	                        , 录入人
	                        , 录入时间
	                        , 计算机
	                        , 禁用
	                        , 备注 
                        FROM dbo.LBB劳保工种
            ");

            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种.TableName, v_strBulider.ToString());
        }

        /// <summary>
        /// Lists employees with their department name, job-category name and money balance for the
        /// top-up screens. Either flag may be set alone, both, or neither; with neither, every
        /// joined employee is returned.
        /// </summary>
        public void fn查询职工
            (
                DorleNix.Common.BELNEREN.LBSK.Data职工 v_ds
                    ,bool   v_bol部门编码
                    ,string v_str部门编码
                    , bool v_bol劳保工种编码
                    , string v_str劳保工种编码
            )
        {
            // The inner joins drop an employee whose 在册部门 has no 部门 row or whose 劳保工种 has no
            // LBB劳保工种 row. The left join keeps employees with no balance row, and isnull turns
            // their 余额 into 0.
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.Append
            (@" 
                    SELECT 
	                     zg.在册部门
	                    ,bm.部门名称 as 在册部门名称
	                    ,zg.职工编码
	                    , zg.职工姓名
	                    , zg.劳保工种
	                    ,lbbgz.劳保工种名称
	                    ,isnull(lbbje.结存金额,0) as 余额
	                    , zg.拼音
	                    , zg.性别
	                    , zg.出生日期
	                    , zg.所属市县
	                    , zg.身份证号
	                    , zg.工作部门
	                    , zg.职工身份
	                    , zg.工作性质
	                    , zg.工资性质
	                    , zg.职务岗位
	                    , zg.岗位级别
	                    , zg.是否在岗
	                    , zg.台账顺序
	                    , zg.工龄
	                    , zg.密码
	                    , zg.备注
	                    ,zg. 劳保初始日期
	                    , zg.劳保工种变动初始日期 
                    FROM dbo.职工 as zg
	                    inner join 部门 as bm on bm.部门编码= zg.在册部门
	                    inner join lbb劳保工种 as lbbgz on lbbgz.劳保工种编码 = zg.劳保工种
	                    left join lbb劳保金额结存 as lbbje on lbbje.职工编码 = zg.职工编码
            ");
            // "1=1" lets each optional filter below begin with " and" whether or not an earlier
            // filter was added.
            v_strBulider.Append(" where 1=1 ");

            //按部门筛选职工
            if (v_bol部门编码)
            {
                // Department codes are matched as a prefix. For example, "01" becomes like '01%'
                // and matches 01, 0101 and 0102, so sub-departments come along with the parent.
                v_strBulider.Append(" and zg.在册部门 like '" + fn转义(v_str部门编码) + "%'");
            }

            //选择工种职工进行劳保充值
            if (v_bol劳保工种编码)
            {
                // Exact match on the category code; a null code becomes '' through fn转义 and
                // matches only empty codes.
                v_strBulider.Append(" and zg.劳保工种 = '" + fn转义(v_str劳保工种编码) + "'");
            }

            DataBase.FillDataSetBySql(v_ds, v_ds.职工.TableName, v_strBulider.ToString());
        }

        /// <summary>
        /// Returns the SQL text only and runs nothing; the columns are renamed to 部门编码 and 部门名称
        /// here, unlike in fn查询职工. Balance rows missing from the left join show 0.
        /// </summary>
        public string fn职工数据源()
        {
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.Append
            (@" 
                    SELECT 
	                     zg.在册部门 as 部门编码
	                    ,bm.部门名称 as 部门名称
	                    ,zg.职工编码
	                    , zg.职工姓名
	                    ,lbbgz.劳保工种编码
	                    ,lbbgz.劳保工种名称
	                    ,isnull(lbbje.结存金额,0) as 余额
	                    , zg.拼音
                    FROM dbo.职工 as zg
	                    inner join 部门 as bm on bm.部门编码= zg.在册部门
	                    inner join lbb劳保工种 as lbbgz on lbbgz.劳保工种编码 = zg.劳保工种
	                    left join lbb劳保金额结存 as lbbje on lbbje.职工编码 = zg.职工编码
            ");
            return v_strBulider.ToString();
        }

        /// <summary>
        /// Returns unfiltered SQL text listing code, name and pinyin for every employee row;
        /// nothing is executed.
        /// </summary>
        public string fn职工劳保数据源()
        {
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.Append
            (@" 
                    SELECT 
	                    zg.职工编码
	                    , zg.职工姓名
	                    , zg.拼音
                    FROM dbo.职工 as zg
	                    
            ");

            return v_strBulider.ToString();
        }

        /// <summary>
        /// Returns SQL text for all job categories with their 输入码, disabled ones included; nothing
        /// is executed.
        /// </summary>
        public string fn职工工种数据源()
        {
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.Append
            (@" 
                    SELECT 
	                    
	                    lbbgz.劳保工种编码
	                    ,lbbgz.劳保工种名称
	                    ,lbbgz.输入码
                    FROM LBB劳保工种 as LBBGZ
	                    
	                    
            ");

            return v_strBulider.ToString();
        }

        //高级查询职工
        public void fn高级查询职工
            (
                DorleNix.Common.BELNEREN.LBSK.Data职工 v_ds
                , bool    v_bol职工部门
                , string  v_str职工部门
                , bool    v_bol劳保工种
                , string  v_str劳保工种
                , bool    v_bol职工编号
                , string  v_str职工编号
                , bool    v_bol职工姓名
                , string  v_str职工姓名
                , bool    v_bol姓名拼音
                , string  v_str姓名拼音
                , bool    v_bol职工
                , string  v_str职工
                , bool    v_bol性别
                , string  v_str性别
                , bool    v_bol出生日期
                , System.DateTime     v_Date出生日期
                , bool    v_bol毕业学校
                , string  v_str毕业学校
                , bool    v_bol所属市县
                , string  v_str所属市县
                , bool    v_bol文化程度
                , string  v_str文化程度
                , bool    v_bol身份证号
                , string  v_str身份证号
                , bool    v_bol职务岗位
                , string  v_str职务岗位
            )
        {
            // Advanced employee search: the same joins as fn查询职工, but the balance is rounded to 2
            // places before the null check, so a stored 12.345 shows as 12.35 under SQL Server's
            // ROUND and a missing balance shows 0.
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.Append
            (@" 
                    SELECT 
	                     zg.在册部门
	                    ,bm.部门名称 as 在册部门名称
	                    ,zg.职工编码
	                    , zg.职工姓名
	                    , zg.劳保工种
	                    ,lbbgz.劳保工种名称
	                    ,isnull(Round(lbbje.结存金额,2),0) as 余额
	                    , zg.拼音
	                    , zg.性别
	                    , zg.出生日期
	                    , zg.所属市县
	                    , zg.身份证号
	                    , zg.工作部门
	                    , zg.职工身份
	                    , zg.工作性质
	                    , zg.工资性质
	                    , zg.职务岗位
	                    , zg.岗位级别
	                    , zg.是否在岗
	                    , zg.台账顺序
	                    , zg.工龄
	                    , zg.密码
	                    , zg.备注
	                    ,zg. 劳保初始日期
	                    , zg.劳保工种变动初始日期 
                    FROM dbo.职工 as zg
	                    inner join 部门 as bm on bm.部门编码= zg.在册部门
	                    inner join lbb劳保工种 as lbbgz on lbbgz.劳保工种编码 = zg.劳保工种
	                    left join lbb劳保金额结存 as lbbje on lbbje.职工编码 = zg.职工编码
            ");
            // Each enabled flag adds one AND condition, so all chosen criteria must hold together.
            v_strBulider.Append(" where 1=1 ");

            if (v_bol职工部门)
            {
                // The department is matched by a substring of the department's 拼音, not by its
                // code. For example, "ab" becomes like '%ab%' and matches any department pinyin
                // containing ab.
                v_strBulider.Append(" and bm.拼音 like '%" + fn转义(v_str职工部门) + "%'");
            }
            if (v_bol劳保工种)
            {
                // The job category is matched by a substring of its 查询码, not by its code or name.
                v_strBulider.Append(" and lbbgz.查询码 like '%" + fn转义(v_str劳保工种) + "%'");
            }
            if (v_bol职工编号)
            {
                // Exact match on the employee code; v_bol职工 below filters the same column, so
                // setting both with different values returns no rows.
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工编号) + "'");
            }
            if (v_bol职工姓名)
            {
                v_strBulider.Append(" and zg.职工姓名 ='" + fn转义(v_str职工姓名) + "'");
            }
            if (v_bol姓名拼音)
            {
                // Pinyin is compared exactly here, while department and category pinyin above use
                // substring matches.
                v_strBulider.Append(" and zg.拼音 = '" + fn转义(v_str姓名拼音) + "'");
            }
            if (v_bol职工)
            {
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工) + "'");
            }
            if (v_bol性别)
            {
                v_strBulider.Append(" and zg.性别 ='" + fn转义(v_str性别) + "'");
            }
            if (v_bol出生日期)
            {
                // Only the date part is compared, as yyyy-MM-dd text.
                v_strBulider.Append(" and zg.出生日期 ='" + v_Date出生日期.ToString("yyyy-MM-dd") + "'");
            }

            if (v_bol毕业学校)
            {
                // 毕业学校 and 文化程度 are filtered on 职工 even though the SELECT list does not return
                // them.
                v_strBulider.Append(" and zg.毕业学校 ='" + fn转义(v_str毕业学校) + "'");
            }

            if (v_bol所属市县)
            {
                v_strBulider.Append(" and zg.所属市县 ='" + fn转义(v_str所属市县) + "'");
            }

            if (v_bol文化程度)
            {
                v_strBulider.Append(" and zg.文化程度 ='" + fn转义(v_str文化程度) + "'");
            }
            if (v_bol身份证号)
            {
                v_strBulider.Append(" and zg.身份证号 ='" + fn转义(v_str身份证号) + "'");
            }
            if (v_bol职务岗位)
            {
                v_strBulider.Append(" and zg.职务岗位 ='" + fn转义(v_str职务岗位) + "'");
            }
            // Fills v_ds.职工, the same typed table fn查询职工 fills, so both queries must keep the same
            // column set.
            DataBase.FillDataSetBySql(v_ds, v_ds.职工.TableName, v_strBulider.ToString());
        }

        //更新选择职工
        public  void fn更新LBBTP选择职工
            ( System.Data.DataTable v_DataTable
            )
        {

            // Saves the caller's changed rows for employee selection. The SELECT names LBBTP选择职工
            // and the four columns 批次, 职工编码, 操作员 and 类别 that the DataTable is expected to carry.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.Append
            (@"
                    Select
                            批次
                            ,职工编码
                            ,操作员
                            ,类别
                    From dbo.LBBTP选择职工
            ");
            try
            {
                // The save runs between beginTran and commitTran; any exception triggers
                // rollbackTran and is then rethrown to the caller.
                DataBase.beginTran();
                DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
                DataBase.commitTran();

            }
            catch (Exception e)
            {
                DataBase.rollbackTran();
                throw e;
            }
        }


        //删除选择职工
        public void fn删除LBBTP选择职工
            ( string  v_str操作员
                , string v_str类别
            )
        {

            // Deletes every selection row for this operator and 类别 across all batches, because 批次
            // is not part of the condition. It runs without a transaction of its own.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine
            (@" delete LBBTP选择职工 where 类别 ='" + fn转义(v_str类别) + @"' and 操作员 ='" + fn转义(v_str操作员) + @"' ");
            DataBase.ExecuteSql(v_strBulider.ToString());
        }



        #region 充值
        //充值
        public  bool fn充值
        (   System.DateTime v_Date充值到年月
            , bool v_bol物资充值 // 充值物资(true:充值物资,false:不充值物资)
            , bool v_bol金额充值 // 充值金额(true:充值金钱,false:不充值金钱)
            , bool v_bol物资金额充值 //同时充值物资和金钱,优先选择同时充值物资和金钱  
            , int v_int批次 //批次编号
            , string v_str类别 //充值类别(选择职工充值 部门职工充值 工种职工充值)
            , string v_str操作员 //操作员
            , bool v_bol选择金额周期 //(true:使用充值周期,false:不使用充值周期)
            , int v_int金额周期批次 // （大于零使用金额周期,不大于零不使用金额周期）
            , bool v_bol选择物资周期 //(true:使用充值周期,false:不使用充值周期)
            , int v_int物资周期批次// （大于零使用物资周期,不大于零不使用物资周期）                                
            , bool v_bol全矿职工充值 //是否充值全矿职工
            , bool v_bol选择职工充值 //是否充值选择职工
            , bool v_bol部门职工充值 //是否充值指定部门职工
            , string v_str部门编码 //指定部门的编码
            , bool v_bol工种职工充值 //是否充值指定工种职工
            , string v_str劳保工种编码 //指定工种的编码
            , bool v_bol单个职工充值 // 是否是单个职工充值
            , string v_str职工编码// 指定职工的编码
        )
        {
            // Top-up entry point: when the combined flag is set, both the goods and money flags
            // are forced on whatever values were passed. For example, (false, false, true) is sent
            // as 1,1.
            if(v_bol物资金额充值)
            {
                v_bol物资充值 =true;
                v_bol金额充值 = true;
            }

            // The procedure takes 19 positional arguments in a fixed order, so the order of the
            // concatenated pieces below must match its parameter list. Booleans go in as 1 or 0,
            // integers as their decimal text, and strings are quoted after fn转义.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            // The year-month goes in as yyyy-MM-dd text; the procedure uses its year and month.
            v_strBulider.Append
            (@" exec dbo.WL_刷卡_劳保充值 '" + v_Date充值到年月.ToString("yyyy-MM-dd") + @"',
                            " + Pub.ConvertEx.ToString(v_bol物资充值 ? "1" : "0") + "," + Pub.ConvertEx.ToString(v_bol金额充值 ? "1" : "0") + "," + v_int批次 + ",'" + fn转义(v_str类别) + "','" + fn转义(v_str操作员) + "'," +
                              Pub.ConvertEx.ToString(v_bol选择金额周期 ? "1" : "0") + "," + v_int金额周期批次 + "," + Pub.ConvertEx.ToString(v_bol选择物资周期 ? "1" : "0") + "," + v_int物资周期批次 + "," +
                              Pub.ConvertEx.ToString(v_bol全矿职工充值 ? "1" : "0") + "," + Pub.ConvertEx.ToString(v_bol选择职工充值 ? "1" : "0") + "," + Pub.ConvertEx.ToString(v_bol部门职工充值 ? "1" : "0") + ",'" + fn转义(v_str部门编码) + "'," +
                              Pub.ConvertEx.ToString(v_bol工种职工充值 ? "1" : "0") + ",'" + fn转义(v_str劳保工种编码) + "'," + Pub.ConvertEx.ToString(v_bol单个职工充值 ? "1" : "0") + ",'" + fn转义(v_str职工编码) + @"'");

            try
            {
                // The procedure call sits inside its own transaction, so an exception rolls back
                // whatever the batch did and is rethrown.
                DataBase.beginTran();
                 DataBase.ExecuteSql(v_strBulider.ToString());
                DataBase.commitTran();
            }
            catch (Exception e)
            {
                DataBase.rollbackTran();
                throw e;
            }
            // Returns true whenever it returns; a failure reaches the caller only as an exception.
            return true;
        }
        #endregion

        #region 充值过程中调整
        //充值调整
        public bool fn调整
        (   
             string v_str类别 //充值类别(选择职工充值 部门职工充值 工种职工充值)
            , string v_str操作员 //操作员
            , bool v_bol调整金额周期 //(true:使用充值周期,false:不使用充值周期)
            , int v_int金额周期批次 // （大于零使用金额周期,不大于零不使用金额周期）
            , bool v_bol调整物资周期 //(true:使用充值周期,false:不使用充值周期)
            , int v_int物资周期批次// （大于零使用物资周期,不大于零不使用物资周期）                                
        )
        {
            // Runs dbo.WL_刷卡_劳保充值_调整 with 类别, operator and the two cycle flag and batch pairs, in
            // that order, inside a transaction. r_bol is set to false only just before a rethrow,
            // so a normal return is always true.
            bool r_bol = true;

            System.Text.StringBuilder v_strBulider = new StringBuilder();

            // Six positional arguments: two quoted strings, then flag, batch, flag, batch for
            // money and then goods.
            v_strBulider.Append
            (@" Exec dbo.WL_刷卡_劳保充值_调整 
                            '" + fn转义(v_str类别) + @"'
                            ,'" + fn转义(v_str操作员) + "'," +
                            Pub.ConvertEx.ToString(v_bol调整金额周期 ? "1" : "0") + "," + v_int金额周期批次 + "," + Pub.ConvertEx.ToString(v_bol调整物资周期 ? "1" : "0") + @"," + v_int物资周期批次);

            try
            {
                DataBase.beginTran();
                DataBase.ExecuteSql(v_strBulider.ToString());
                DataBase.commitTran();
            }
            catch (Exception e)
            {
                r_bol = false;
                DataBase.rollbackTran();
                throw e;
            }
            return r_bol;
        }
        #endregion

        //充值预览
        public bool fn预览
        (   System.Data.DataSet v_ds
            , System.DateTime v_Date充值到年月
            , bool v_bol物资充值 // 充值物资(true:充值物资,false:不充值物资)
            , bool v_bol金额充值 // 充值金额(true:充值金钱,false:不充值金钱)
            , bool v_bol物资金额充值 //同时充值物资和金钱,优先选择同时充值物资和金钱  
            , int v_int批次 //批次编号
            , string v_str类别 //充值类别(选择职工充值 部门职工充值 工种职工充值)
            , string v_str操作员 //操作员
            , bool v_bol选择金额周期 //(true:使用充值周期,false:不使用充值周期)
            , int v_int金额周期批次 // （大于零使用金额周期,不大于零不使用金额周期）
            , bool v_bol选择物资周期 //(true:使用充值周期,false:不使用充值周期)
            , int v_int物资周期批次// （大于零使用物资周期,不大于零不使用物资周期）                                
            , bool v_bol全矿职工充值 //是否充值全矿职工
            , bool v_bol选择职工充值 //是否充值选择职工
            , bool v_bol部门职工充值 //是否充值指定部门职工
            , string v_str部门编码 //指定部门的编码
            , bool v_bol工种职工充值 //是否充值指定工种职工
            , string v_str劳保工种编码 //指定工种的编码
            , bool v_bol单个职工充值 // 是否是单个职工充值
            , string v_str职工编码// 指定职工的编码
        )
        {
            // As in fn充值, the combined flag turns on both money and goods.
            if (v_bol物资金额充值)
            {
                v_bol物资充值 = true;
                v_bol金额充值 = true;
            }
            // Builds the same 19 arguments in the same order as fn充值 but calls the preview
            // procedure, so the two argument lists must change together.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.Append
            (@" exec dbo.WL_刷卡_劳保充值_预览 '" + v_Date充值到年月.ToString("yyyy-MM-dd") + @"',
                            " + Pub.ConvertEx.ToString(v_bol物资充值 ? "1" : "0") + "," + Pub.ConvertEx.ToString(v_bol金额充值 ? "1" : "0") + "," + v_int批次 + ",'" + fn转义(v_str类别) + "','" + fn转义(v_str操作员) + "'," +
                              Pub.ConvertEx.ToString(v_bol选择金额周期 ? "1" : "0") + "," + v_int金额周期批次 + "," + Pub.ConvertEx.ToString(v_bol选择物资周期 ? "1" : "0") + "," + v_int物资周期批次 + "," +
                              Pub.ConvertEx.ToString(v_bol全矿职工充值 ? "1" : "0") + "," + Pub.ConvertEx.ToString(v_bol选择职工充值 ? "1" : "0") + "," + Pub.ConvertEx.ToString(v_bol部门职工充值 ? "1" : "0") + ",'" + fn转义(v_str部门编码) + "'," +
                              Pub.ConvertEx.ToString(v_bol工种职工充值 ? "1" : "0") + ",'" + fn转义(v_str劳保工种编码) + "'," + Pub.ConvertEx.ToString(v_bol单个职工充值 ? "1" : "0") + ",'" + fn转义(v_str职工编码) + @"'");

            try
            {
                DataBase.beginTran();
                // The procedure's result set is loaded into a table named "充值预览" inside the
                // caller's untyped DataSet. The fill is wrapped in a transaction, so anything the
                // procedure writes is rolled back if the fill throws.
                DataBase.FillDataSetBySql(v_ds, "充值预览", v_strBulider.ToString());
                DataBase.commitTran();
            }
            catch (Exception e)
            {
                DataBase.rollbackTran();
                throw e;
            }
            // Always true on a normal return; failures are rethrown.
            return true;
        }

        /// <summary>
        /// 选择金额周期
        /// </summary>
        public void fn选择金额周期
            (
            DorleNix.Common.BELNEREN.LBSK.Data劳保充值_设置金额周期 v_ds
            , int v_int批次 //批次编号
            , bool v_bol全矿职工充值 //是否充值全矿职工
            , bool v_bol选择职工充值 //是否充值选择职工
            , bool v_bol部门职工充值 //是否充值指定部门职工
            , string v_str部门编码 //指定部门的编码
            , bool v_bol工种职工充值 //是否充值指定工种职工
            , string v_str劳保工种编码 //指定工种的编码
            , bool v_bol单个职工充值 // 是否是单个职工充值
            , string v_str职工编码// 指定职工的编码
            )
        {
            // Lists the money top-up cycles for each employee, one row per employee per cycle row
            // of that employee's job category. 选择 starts as 1 on every row, and only enabled
            // cycles are returned.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            // An employee whose category has no money cycle row gets no row at all, because the
            // query starts from LBB劳保工种金额充值周期 and inner-joins 职工. A missing balance leaves 库存金额
            // null, since no isnull is applied.
            v_strBulider.AppendLine
            (@"
                    Select
                        1 as 选择
                        ,zg.在册部门 as 部门编码
                        ,bm.部门名称
                        ,zg.职工编码
                        ,zg.职工姓名
                        ,lbb.劳保工种编码
                        ,gz.劳保工种名称 as 劳保工种
                        ,lbb.充值周期
                        ,lbb.充值金额
                        ,jc.结存金额 as 库存金额
                        ,lbb.开始使用日期
                        ,isnull(lbb.禁用,0) as 禁用
                        ,lbb.备注
                    From LBB劳保工种金额充值周期 as lbb with (NoLock)
                            Inner Join 职工 as zg with (NoLock) on zg.劳保工种 =lbb.劳保工种编码
                            Inner Join 部门 as bm with (NoLock) on bm.部门编码 = zg.在册部门
                            Inner Join LBB劳保工种 as gz with (NoLock) on gz.劳保工种编码 =lbb.劳保工种编码
                            Left Join LBB劳保金额结存 as jc with (NoLock) on jc.职工编码=zg.职工编码
                            
            ");
            //选择职工充值
            if (v_bol选择职工充值)
            {
                // This join must be appended before " where 1=1 ", because a JOIN cannot follow
                // WHERE. It keeps only employees chosen in batch v_int批次, and an employee listed
                // twice in that batch appears twice.
                v_strBulider.Append(" inner join (select xzzg.* from lbbTP选择职工 as xzzg with (noLock) where xzzg.批次  =" + v_int批次 + " ) as xzzg on xzzg.职工编码 = zg.职工编码 ");
            }
            v_strBulider.Append(" where 1=1 ");

            // A null 禁用 counts as enabled, so only rows explicitly marked 禁用 are left out.
            v_strBulider.AppendLine(" and isnull(lbb.禁用,0)  =0");

            //部门职工充值
            if (v_bol部门职工充值)
            {
                v_strBulider.Append(" and zg.在册部门 like '" + fn转义(v_str部门编码) + "%'");
            }

            //选择工种职工充值
            if (v_bol工种职工充值)
            {
                v_strBulider.Append(" and zg.劳保工种 ='" + fn转义(v_str劳保工种编码) + "'");
            }

            //选择单个职工充值
            if (v_bol单个职工充值)
            {
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工编码) + "'");
            }

            // Sorting by employee code and then cycle groups each employee's cycles together in
            // cycle order.
            v_strBulider.AppendLine(" order by zg.职工编码,lbb.充值周期 ");

            // Fills the typed LBB劳保工种金额充值周期 table; the 选择 column is included so the caller can
            // untick rows.
            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种金额充值周期.TableName, v_strBulider.ToString());
        }
        /// <summary>
        /// 选择物资周期
        /// </summary>
        public void fn选择物资周期
            (
            DorleNix.Common.BELNEREN.LBSK.Data劳保充值_设置物资周期 v_ds
            , int v_int批次 //批次编号
            , bool v_bol全矿职工充值 //是否充值全矿职工
            , bool v_bol选择职工充值 //是否充值选择职工
            , bool v_bol部门职工充值 //是否充值指定部门职工
            , string v_str部门编码 //指定部门的编码
            , bool v_bol工种职工充值 //是否充值指定工种职工
            , string v_str劳保工种编码 //指定工种的编码
            , bool v_bol单个职工充值 // 是否是单个职工充值
            , string v_str职工编码// 指定职工的编码
            )
        {
            // Goods counterpart of fn选择金额周期: one row per employee per goods cycle of that
            // employee's category, with material name, specification and unit taken from 物料.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            // 占用金额 sums 计划金额 from 材料单据 rows for this employee and material where 数据来源 is '劳保刷卡'
            // and 料单状态 is '3'. It is null, not 0, when no such rows exist, because SUM over no
            // rows is NULL.
            v_strBulider.AppendLine
            (@"
                    Select
                        1 as 选择
                        ,zg.在册部门 as 部门编码
                        ,bm.部门名称
                        ,zg.职工编码
                        ,zg.职工姓名
                        ,lbb.劳保工种编码
                        ,gz.劳保工种名称 as 劳保工种
                        ,lbb.材料编码
                        ,wl.材料名称
                        ,wl.规格
                        ,wl.库存单位 as 单位
                        ,isnull(lbb.是否限量,0) as 是否限量
                        ,lbb.充值周期
                        ,lbb.充值数量
                        ,jc.结存金额 as 库存余额
                        ,(select Round(sum(cldj.计划金额),2) from 材料单据 as cldj with (noLock) where cldj.职工编码 =zg.职工编码 and cldj.费用编码 =lbb.材料编码 and cldj.数据来源='劳保刷卡' and cldj.料单状态='3') as 占用金额
                        ,lbb.开始使用日期
                        ,isnull(lbb.禁用,0) as 禁用
                        ,lbb.备注
                    From LBB劳保工种物资充值周期 as lbb with (NoLock)
                            Inner Join 职工 as zg with (NoLock) on zg.劳保工种 =lbb.劳保工种编码
                            Inner Join 部门 as bm with (NoLock) on bm.部门编码 = zg.在册部门
                            Inner Join LBB劳保工种 as gz with (NoLock) on gz.劳保工种编码 =lbb.劳保工种编码
                            Left Join LBB劳保金额结存 as jc with (NoLock) on jc.职工编码=zg.职工编码
                            Inner Join 物料 as wl with (NoLock) on wl.材料编码 = lbb.材料编码
                            inner join lbb劳保物资  as lbwz with (noLock) on lbwz.材料编码 = lbb.材料编码
            ");
            //选择职工充值
            if (v_bol选择职工充值)
            {
                // Must precede the WHERE clause; it limits rows to employees in the selection
                // table for this batch.
                v_strBulider.Append(" inner join (select xzzg.* from lbbTP选择职工 as xzzg with (noLock) where xzzg.批次  =" + v_int批次 + " ) as xzzg on xzzg.职工编码 = zg.职工编码 ");
            }
            v_strBulider.Append(" where 1=1 ");

            // Three fixed filters: the cycle row is enabled, the material is enabled in lbb劳保物资,
            // and the cycle is marked 是否限量 = 1. Null flags count as 0, so unlimited goods never
            // appear here.
            v_strBulider.AppendLine(@" and isnull(lbb.禁用,0)  =0
			                    and isnull(lbwz.禁用,0) =0
			                    and isnull(lbb.是否限量,0) = 1 ");
            //部门职工充值
            if (v_bol部门职工充值)
            {
                v_strBulider.Append(" and zg.在册部门 like '" + fn转义(v_str部门编码) + "%'");
            }

            //选择工种职工充值
            if (v_bol工种职工充值)
            {
                v_strBulider.Append(" and zg.劳保工种 ='" + fn转义(v_str劳保工种编码) + "'");
            }

            //选择单个职工充值
            if (v_bol单个职工充值)
            {
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工编码) + "'");
            }

            // Orders rows by employee and then cycle, as in the money version.
            v_strBulider.AppendLine(" order by zg.职工编码,lbb.充值周期 ");

            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种物资充值周期.TableName, v_strBulider.ToString());
        }

        //查询金额调整
        public void fn查询金额调整
            (
                DorleNix.Common.BELNEREN.LBSK.Data劳保充值_金额调整 v_ds
                , bool v_bol选择职工调整//是否调整选择职工
                , int v_int批次 //批次编号
                , bool v_bol部门职工调整 //是否调整指定部门职工
                , string v_str部门编码 //指定部门的编码
                , bool v_bol工种职工调整 //是否调整指定工种职工
                , string v_str工种编码 //指定工种的编码
                , bool v_bol单个职工调整 // 是否是单个职工调整
                , string v_str职工编码// 指定职工的编码

            )
        {
            // Builds a money adjustment grid: one row per employee with the current balance. 调整金额
            // starts null and 调整后金额 starts equal to 库存金额, so the caller fills in the adjustment
            // and recalculates the result.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.Append
            (@" 
                            Select
                                zg.在册部门 as 部门编码
                                ,bm.部门名称
                                ,zg.职工编码
                                ,zg.职工姓名
                                ,lbbGz.劳保工种编码
                                ,lbbGz.劳保工种名称
                                ,lbbjejc.结存金额 as 库存金额
                                ,null as 调整金额
                                ,lbbjejc.结存金额 as 调整后金额
                            from 职工 as zg with (noLock)
                                inner join 部门 as bm with (noLock) on bm.部门编码 = zg.在册部门
                                inner join LBB劳保工种 as lbbGZ with (noLock) on lbbGZ.劳保工种编码 = zg.劳保工种
                                Left join LBB劳保金额结存 as lbbjejc with (noLock) on lbbjejc.职工编码 = zg.职工编码
                    ");
            //选择职工调整
            if (v_bol选择职工调整)
            {
                // Placed before WHERE so the batch filter acts as a join; with it, only employees
                // selected under v_int批次 remain.
                v_strBulider.Append(" inner join (select xzzg.* from lbbTP选择职工 as xzzg with (noLock) where xzzg.批次  =" + v_int批次 + " ) as xzzg on xzzg.职工编码 = zg.职工编码 ");
            }
            v_strBulider.Append(" where 1=1 ");

            //部门职工调整
            if (v_bol部门职工调整)
            {
                // Same prefix match on department code as fn查询职工, so sub-departments are included.
                v_strBulider.Append(" and zg.在册部门 like '" + fn转义(v_str部门编码) + "%'");
            }

            //选择工种职工调整
            if (v_bol工种职工调整)
            {
                v_strBulider.Append(" and zg.劳保工种 ='" + fn转义(v_str工种编码) + "'");
            }

            //选择单个职工调整
            if (v_bol单个职工调整)
            {
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工编码) + "'");
            }

            // Unlike the cycle queries, no 禁用 filter is applied, so every joined employee is
            // listed.
            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保充值_金额调整.TableName, v_strBulider.ToString());
        }
        //查询物资调整
        public void fn查询物资调整
            (
                DorleNix.Common.BELNEREN.LBSK.Data劳保充值_物资调整 v_ds
                , bool v_bol选择职工调整//是否调整选择职工
                , int v_int批次 //批次编号
                , bool v_bol部门职工调整 //是否调整指定部门职工
                , string v_str部门编码 //指定部门的编码
                , bool v_bol工种职工调整 //是否调整指定工种职工
                , string v_str工种编码 //指定工种的编码
                , bool v_bol单个职工调整 // 是否是单个职工调整
                , string v_str职工编码// 指定职工的编码
                ,bool v_bol按职工查询
                ,string v_str职工编码_按职工查询
            )
        {
            // Builds a goods adjustment grid: one row per employee per goods cycle material of
            // their category. Stock quantity comes from LBB劳保物资结存, matched on both employee and
            // material.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            // 调整数量 starts null and 调整后数量 starts equal to the current 结存数量, which is itself null
            // when no stock row exists for that employee and material.
            v_strBulider.Append
            (@" 
                            Select
                                zg.在册部门 as 部门编码
                                ,bm.部门名称
                                ,zg.职工编码
                                ,zg.职工姓名
                                ,lbbGz.劳保工种编码
                                ,lbbGz.劳保工种名称
                                ,lbbjejc.结存金额 as 库存金额
                                ,WzCzZq.材料编码
                                ,wl.材料名称
                                ,wl.规格
                                ,wl.库存单位 as 单位
                                ,lbbwzjc.结存数量 as 库存数量
                                ,null as 调整数量
                                ,lbbwzjc.结存数量 as 调整后数量
                                ,WzCzZq.充值周期
                            from 职工 as zg with (noLock)
                                inner join LBB劳保工种物资充值周期 as WzCzZq with (noLock) on WzCzZq.劳保工种编码 = zg.劳保工种
                                inner join 物料 as wl with (noLock) on wl.材料编码 = WzCzZq.材料编码
                                inner join 部门 as bm with (noLock) on bm.部门编码 = zg.在册部门
                                inner join LBB劳保工种 as lbbGZ with (noLock) on lbbGZ.劳保工种编码 = zg.劳保工种
                                Left join LBB劳保物资结存 as lbbwzjc with (noLock) on lbbwzjc.职工编码 = zg.职工编码 and lbbwzjc.材料编码= WzCzZq.材料编码
                                Left join LBB劳保金额结存 as lbbjejc with (noLock) on lbbjejc.职工编码 = zg.职工编码
                    ");
            //选择职工调整
            if (v_bol选择职工调整)
            {
                // Appended ahead of WHERE for the same reason as the other batch joins.
                v_strBulider.Append(" inner join (select xzzg.* from lbbTP选择职工 as xzzg with (noLock) where xzzg.批次  =" + v_int批次 + " ) as xzzg on xzzg.职工编码 = zg.职工编码 ");
            }
            v_strBulider.Append(" where 1=1 ");
            // Only cycles with 是否限量 = 1 are adjustable here; null counts as 0 and is excluded.
            v_strBulider.Append(@"     and isnull(WzCzZq.是否限量,0) = 1 ");

            //部门职工调整
            if (v_bol部门职工调整)
            {
                v_strBulider.Append(" and zg.在册部门 like '" + fn转义(v_str部门编码) + "%'");
            }

            //选择工种职工调整
            if (v_bol工种职工调整)
            {
                v_strBulider.Append(" and zg.劳保工种 ='" + fn转义(v_str工种编码) + "'");
            }

            //选择单个职工调整
            if (v_bol单个职工调整)
            {
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工编码) + "'");
            }

            //按职工查询
            if (v_bol按职工查询)
            {
                // Adds a second exact filter on 职工编码; if it and v_bol单个职工调整 are both set with
                // different codes, no rows come back.
                v_strBulider.Append(" and zg.职工编码 ='" + fn转义(v_str职工编码_按职工查询) + "'");
            }

            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保充值_物资调整.TableName, v_strBulider.ToString());
        }
        #region 获取新的流水号
        //获取新的流水号
        public  string fn流水号(string v_别名
            , int v_写流水号  //传1 为写流水号 获取新的流水号值(即加一) ; 传0不写流水号 只获取流水号
        )
        {

            // Gets a serial number from dbo.sp_GetNewID through parameters rather than spliced
            // text. v_写流水号 = 1 asks the procedure to advance and return the new value, and 0 only
            // reads it, as the parameter comment says.
            try
            {
                string v_流水号 = "";
                Pub.DataAccessBase.DbParameters v_param = new Pub.DataAccessBase.DbParameters();
                // A return-value parameter is registered but its value is never read; only the
                // output parameter feeds the result.
                Pub.DataAccessBase.DbParameter v_return = new Pub.DataAccessBase.DbParameter("Ret", "int", 4, System.Data.ParameterDirection.ReturnValue, 0);
                v_param.Add(v_return);
                v_param.Add(new Pub.DataAccessBase.DbParameter("@别名", "varchar", 100, System.Data.ParameterDirection.Input, v_别名));
                v_param.Add(new Pub.DataAccessBase.DbParameter("@写流水号", "int", 1, System.Data.ParameterDirection.Input, v_写流水号));
                // The output parameter is declared as varchar(100) and starts with an empty string
                // value.
                Pub.DataAccessBase.DbParameter v_输出流水号 = new Pub.DataAccessBase.DbParameter("@输出流水号", "varchar", 100, System.Data.ParameterDirection.Output, v_流水号);
                v_param.Add(v_输出流水号);
                DataBase.RunSQLProcedure("dbo.sp_GetNewID", v_param);
                // The serial is read from the output parameter after the procedure runs and
                // returned as a string.
                v_流水号 = v_输出流水号.Value.ToString();
                return v_流水号;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
#endregion

        #region 劳保充值调整
        /// <summary>
        /// Saves money and goods adjustments in one transaction: money rows go first when v_bol金额调整
        /// is set, then goods rows when v_bol物资调整 is set. A failure in either rolls both back; with
        /// both flags false, an empty transaction is begun and committed.
        /// </summary>
        public  bool fn劳保充值调整(System.Data.DataTable v_DataTable金额
            , System.Data.DataTable v_DataTable物资
            , bool v_bol金额调整
            , bool v_bol物资调整
            )
        {
            try
            {
                DataBase.beginTran();
                //调整金额
                if (v_bol金额调整)
                {
                    fn金额调整(v_DataTable金额);
                }
                //调整物资
                if (v_bol物资调整)
                {
                    fn物资调整(v_DataTable物资);
                }

                DataBase.commitTran();
            }
            catch (Exception e)
            {

                DataBase.rollbackTran();
                throw e;
            }
            return true;
        }
        /// <summary>
        /// 调整物资
        /// </summary>
        /// <param name="v_DataTable"></param>
        private void fn物资调整(System.Data.DataTable v_DataTable)
        {
            // Saves the caller's goods adjustment rows against LBBTP调整物资周期 with the nine listed
            // columns. Private and transaction-free, it relies on the transaction begun by
            // fn劳保充值调整.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine
            (@"
                    Select 
                        批次
                        ,职工编码
                        ,材料编码
                        ,劳保工种
                        ,充值周期
                        ,调整数量
                        ,结存数量
                        ,操作员
                        ,类别 
                    From LBBTP调整物资周期
                ");
            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
        }
        /// <summary>
        /// 调整金额
        /// </summary>
        /// <param name="v_DataTable"></param>
        private void fn金额调整(System.Data.DataTable v_DataTable)
        {
            // Saves money adjustment rows against LBBTP调整金额周期, which has no material or cycle
            // column. It also runs inside the caller's transaction.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine
            (@"
                    Select 
                        批次
                        ,职工编码
                        ,劳保工种
                        ,调整金额
                        ,结存金额
                        ,操作员
                        ,类别
                    From LBBTP调整金额周期
                ");
            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
        }
        /// <summary>
        /// 调整物资台账
        /// </summary>
        /// <param name="v_DataTable"></param>
        private void fn物资台账(System.Data.DataTable v_DataTable)
        {
            // Hands the SELECT for LBB劳保物资台账, including its ID column, together with the given
            // rows to UpdateTable. No method shown here calls it.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine
            (@"
                Select
                    ID
                    ,类型
                    ,职工编码
                    ,劳保工种
                    ,充值周期
                    ,充值周期所属日期
                    ,材料编码
                    ,是否受限物资
                    ,数量
                    ,结存数量
                    ,出入类型
                    ,操作员
                    ,操作时间
                    ,操作计算机
                From LBB劳保物资台账
            ");
            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
        }
        /// <summary>
        /// 调整金额台账
        /// </summary>
        /// <param name="v_DataTable"></param>
        private void fn金额台账(System.Data.DataTable v_DataTable)
        {
            // Money ledger counterpart of fn物资台账: same column layout with 金额 and 结存金额 in place of
            // material and quantity, saved through UpdateTable.
            System.Text.StringBuilder v_strBulider = new StringBuilder();


            v_strBulider.AppendLine
            (@"
                Select 
                    ID
                    ,类型
                    ,职工编码
                    ,劳保工种
                    ,充值周期
                    ,充值周期所属日期
                    ,金额
                    ,结存金额
                    ,出入类型
                    ,操作员
                    ,操作时间
                    ,操作计算机
                From LBB劳保金额台账
            ");

            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
        }

        #endregion

        #region   更新周期
        /// <summary>
        /// Saves edited top-up cycle settings for money, goods or both, each guarded by its flag
        /// and sharing one transaction. As in fn调整, r_bol becomes false only before a rethrow.
        /// </summary>
        public  bool fn更新周期
            (   System.Data.DataTable v_DataTable金额 
                , System.Data.DataTable v_DataTable物资 
                , bool v_bol金额周期
                , bool v_bol物资周期
            )
        {
            bool r_bol = true;
            try
            {
                DataBase.beginTran();
                if (v_bol金额周期)
                {
                    fn金额周期(v_DataTable金额);
                }
                if (v_bol物资周期)
                {
                    fn物资周期(v_DataTable物资);
                }
                DataBase.commitTran();
            }
            catch (Exception e)
            {
                r_bol = false;
                DataBase.rollbackTran();
                throw e;
            }
            return r_bol;
        }
            /// <summary>
        /// 金额周期
        /// </summary>
        /// <param name="v_DataTable"></param>
        private void fn金额周期(System.Data.DataTable v_DataTable)
        {
            // Saves money cycle rows to LBBTP设置金额周期 through the alias wzzq. It has no material
            // column, unlike the goods version.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine
            (@"
                Select
                    wzzq.批次
                    ,wzzq.职工编码
                    ,wzzq.劳保工种编码
                    ,wzzq.充值周期
                    ,wzzq.操作员
                    ,wzzq.类别
                From LBBTP设置金额周期 as wzzq 
            ");
            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
        }
        /// <summary>
        /// 物资周期
        /// </summary>
        /// <param name="v_DataTable"></param>
        private void fn物资周期(System.Data.DataTable v_DataTable)
        {
            // Saves goods cycle rows to LBBTP设置物资周期, including 材料编码. It runs inside fn更新周期's
            // transaction.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine
            (@"
                Select
                    wzzq.批次
                    ,wzzq.职工编码
                    ,wzzq.材料编码
                    ,wzzq.劳保工种编码
                    ,wzzq.充值周期
                    ,wzzq.操作员
                    ,wzzq.类别
                From LBBTP设置物资周期 as wzzq 
            ");
            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable);
        }
        #endregion

        #region 劳保工种
        //查询劳保职工工种
        public void fn查询劳保职工工种
           (   DorleNix.Common.BELNEREN.LBSK.Data劳保职工工种 v_ds
               , string v_str职工编码
           )
        {
            // Loads one employee's job category, its name and the two labour start dates. The left
            // join keeps the employee even when the category code has no LBB劳保工种 row, leaving
            // 劳保工种名称 null.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine(
         @" Select 
                                     zg.职工编码
                                    ,zg.劳保工种
                                    ,lbb.劳保工种名称
                                    ,zg.劳保初始日期
                                    ,zg.劳保工种变动初始日期
                                From 职工 as zg with (nolock)
                            ");

            v_strBulider.AppendLine(@"     Left Join LBB劳保工种 as lbb with (noLock) on lbb.劳保工种编码=zg.劳保工种 ");
            v_strBulider.AppendLine(@" Where 1=1 ");
            // An unknown code fills no rows; a null code becomes '' through fn转义.
            v_strBulider.AppendLine(@"     And zg.职工编码='" + fn转义(v_str职工编码) + @"'");

            DataBase.FillDataSetBySql(v_ds, v_ds.职工工种.TableName, v_strBulider.ToString());
        }
        //查询劳保工种
        public string fn查询劳保工种(string v_str职工编码)
        {
            // Returns only the employee's 劳保工种 code, using GetScalarBySql and then
            // Pub.ConvertEx.ToString on the result.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine(
         @" Select 
                                    zg.劳保工种
                                From 职工 as zg with (nolock)
                            ");

            v_strBulider.AppendLine(@" Where 1=1 ");
            v_strBulider.AppendLine(@"     And zg.职工编码='" + fn转义(v_str职工编码) + @"'");

           return  Pub.ConvertEx.ToString(  DataBase.GetScalarBySql(v_strBulider.ToString()));
        }

        //保存职工工种
        public  bool fn保存职工工种
            (
                System.Data.DataTable v_DataTable职工工种
                , System.Data.DataTable v_DataTable职工工种变动历史
            )
        {
            // Public two-table overload. The one-table call below resolves to the private overload
            // by argument count, so the names match but there is no recursion.
            bool r_bol = true;
            try
            {
                // Clearing the stored top-up status and saving the new job category and its history
                // share one transaction, so a failure in any leaves the tables as they were.
                DataBase.beginTran();

                // Only the first row's 职工编码 is used, so the status clearing covers one employee
                // even if more rows are passed. An empty table fails here, inside the try, so
                // rollbackTran runs before the rethrow.
                fn删除最新充值状态(v_DataTable职工工种.Rows[0]["职工编码"].ToString());

                // The category change is saved before its history rows, and both come after the
                // status rows are cleared.
                fn保存职工工种(v_DataTable职工工种);
                fn保存职工工种变动历史(v_DataTable职工工种变动历史);
                DataBase.commitTran();
            }
            catch (Exception e)
            {
                r_bol = false;
                DataBase.rollbackTran();
                throw e;
            }
            return r_bol;
        }

        //保存职工工种
        private void fn保存职工工种(
            System.Data.DataTable v_DataTable职工工种
            )
        {
            // Saves the employee's job category and its two start dates back to 职工 through
            // UpdateTable. Only these four columns are named, so other 职工 columns are outside this
            // save.
            System.Text.StringBuilder v_strBulider = new StringBuilder();

            v_strBulider.AppendLine(
         @" Select 
                                     职工编码
                                    ,劳保工种
                                    ,劳保初始日期
                                    ,劳保工种变动初始日期
                                From 职工 
                            ");
            DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable职工工种);
        }

        //保存职工工种历史
        private void fn保存职工工种变动历史
            (
                System.Data.DataTable v_DataTable职工工种变动历史
            )
        {
             // Saves the category change history rows. The SELECT omits the ID column that
             // fn查询劳保工种变动历史 reads from the same table.
             System.Text.StringBuilder v_strBulider = new StringBuilder();
             v_strBulider.AppendLine(
         @" Select 
                                     职工编码
                                    ,劳保工种编码
                                    ,劳保初始日期
                                    ,劳保工种变动初始日期
                                    ,变动人
                                    ,变动时间
                                    ,计算机
                                    ,备注
                                From LBB劳保工种变动历史
                            ");
             DataBase.UpdateTable(v_strBulider.ToString(), v_DataTable职工工种变动历史);
        }

        //删除职工最新充值状态
        private void fn删除最新充值状态(string v_str职工编码)
        {
            // Both deletes go in one text batch and run through a single ExecuteSql call, clearing
            // the employee's goods and money top-up status rows. It relies on the caller's
            // transaction.
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.AppendLine(@" Delete LBB劳保物资充值状态 where 职工编码 ='" + fn转义(v_str职工编码) + @"' ");
            v_strBulider.AppendLine(@" Delete LBB劳保金额充值状态 where 职工编码 ='" + fn转义(v_str职工编码) + @"' ");

            DataBase.ExecuteSql(v_strBulider.ToString());
        }


        /// <summary>
        /// Lists one employee's category change history with the employee name and category name.
        /// The inner join on 职工 drops history rows whose employee no longer exists, and the left
        /// join keeps rows whose category code has no match.
        /// </summary>
        public void fn查询劳保工种变动历史
            (
                DorleNix.Common.BELNEREN.LBSK.Data劳保职工工种变动历史 v_ds
                , string v_str职工编码
            )
        {
            System.Text.StringBuilder v_strBulider = new StringBuilder();
            v_strBulider.AppendLine(
         @" Select 
                                    ls.ID
                                    ,ls.职工编码
                                    ,zg.职工姓名
                                    ,ls.劳保工种编码
                                    ,lbb.劳保工种名称
                                    ,ls.劳保初始日期
                                    ,ls.劳保工种变动初始日期
                                    ,ls.变动人
                                    ,ls.变动时间
                                    ,ls.计算机
                                    ,ls.备注
                                From LBB劳保工种变动历史 as  ls with (noLock)
                            ");

            v_strBulider.AppendLine(@"     Inner join 职工 as zg with (noLock) on zg.职工编码 = ls.职工编码 ");
            v_strBulider.AppendLine(@"     Left Join LBB劳保工种 as lbb with (noLock) on lbb.劳保工种编码 = ls.劳保工种编码 ");
            v_strBulider.AppendLine(@" Where ls.职工编码='" + fn转义(v_str职工编码) + @"'");


            DataBase.FillDataSetBySql(v_ds, v_ds.LBB劳保工种变动历史.TableName, v_strBulider.ToString());
        }
        #endregion

        //SQL字符串值中的单引号转义
        private static string fn转义(string v_str)
        {
            // A null input yields an empty string, so spliced values become '' rather than the
            // text null.
            if (v_str == null)
            {
                return "";
            }
            // Doubles each single quote so the value stays inside its quoted SQL literal; for
            // example, O'Neil becomes O''Neil. No other character is changed.
            return v_str.Replace("'", "''");
        }
       
        #endregion
    }
}
