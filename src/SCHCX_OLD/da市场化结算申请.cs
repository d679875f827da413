/*
 * Data access for settlement requests in table 部门明细申请 and the paired ledger rows they produce in
 * 部门明细. Confirming a batch writes two 部门明细 rows per request, one as given and one mirrored with
 * the two sides swapped, and then sets each request's 状态 to 30. Returning a batch resets the
 * request to 状态 10 instead. Querying builds a joined, optionally filtered SELECT, in which LIKE
 * filters become parameters through fnLIKE条件. Saving numbers newly added rows from MAX(单据ID)+1
 * before pushing the DataTable's changes. Every method that takes a transaction flag begins before
 * its first read and rolls back and rethrows on any exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;


using DorleNix.Common.BELNEREN.SCHCX_OLD;
using Pub.DataAccess;
using Pub.DataAccessBase;
using Pub;

namespace DorleNix.DataAccess.BELNEREN.SCHCX_OLD {

    public class da市场化结算申请 : Pub.DataAccess.daBase {
        /// <summary>
        /// Every statement is collected in sbSql and sent in a single ExecuteSql call, so nothing
        /// is written until all rows have been rendered. The table must carry every column named
        /// below. A missing column makes Rows[i][...] or Columns[...].DataType throw, which leads
        /// to the rollback path.
        /// </summary>
        public void fn确认结算申请单(DataTable v_tab申请单, string v_操作员, string v_计算机名, bool v_使用事务) {
            StringBuilder sbSql = new StringBuilder();
            try {
                if (v_使用事务) {
                    // The transaction opens before MAX(ID) is read, so that read and the inserts
                    // that use it run inside the same transaction.
                    this.DataBase.beginTran();
                }

                // Each request row consumes two IDs. With max(ID)=500 and two request rows, row 0
                // gets 501 and 502 and row 1 gets 503 and 504.
                long v_新部门明细ID = ConvertEx.ToInt64(DataBase.GetScalarBySql("select max(ID) from 部门明细")) + 1;

                for (int i_行索引 = 0; i_行索引 < v_tab申请单.Rows.Count; i_行索引++) {
                    // This is the first ledger row, with each column copied from the same-named
                    // request column. ToSQLValue renders the value as a SQL literal chosen by the
                    // column's DataType. An INSERT…SELECT without FROM inserts exactly one row.
                    sbSql.AppendLine(@"INSERT INTO 部门明细(
[ID]
,[年]
,[月]
,[日期]
,[部门编码]
,[工程编码]
,[单据ID]
,[单据编号]
,[科目编码]
,[级别]
,[摘要]
,[数量]
,[单价]
,[金额]
,[对方部门]
,[对方科目]
,[计算机]
,[操作员]
,[时间]
,[来源]
,[派生]
,[开票人]
,[收票人]
,[输入设定]
,[对方工程]
)
select 
 ID="+ConvertEx.ToString(v_新部门明细ID)+@"
,年=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["年"], v_tab申请单.Columns["年"].DataType)+@"
,月=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["月"], v_tab申请单.Columns["月"].DataType) + @"
,日期=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["日期"], v_tab申请单.Columns["日期"].DataType) + @"
,部门编码=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["部门编码"], v_tab申请单.Columns["部门编码"].DataType) + @"
,工程编码=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["工程编码"], v_tab申请单.Columns["工程编码"].DataType) + @"
,单据ID=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["单据ID"], v_tab申请单.Columns["单据ID"].DataType) + @"
,单据编号=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["单据编号"], v_tab申请单.Columns["单据编号"].DataType) + @"
,科目编码=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["科目编码"], v_tab申请单.Columns["科目编码"].DataType) + @"
,级别=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["级别"], v_tab申请单.Columns["级别"].DataType) + @"
,摘要=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["摘要"], v_tab申请单.Columns["摘要"].DataType) + @"
,数量=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["数量"], v_tab申请单.Columns["数量"].DataType) + @"
,单价=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["单价"], v_tab申请单.Columns["单价"].DataType) + @"
,金额=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["金额"], v_tab申请单.Columns["金额"].DataType) + @"
,对方部门=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["对方部门"], v_tab申请单.Columns["对方部门"].DataType) + @"
,对方科目=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["对方科目"], v_tab申请单.Columns["对方科目"].DataType) + @"
,计算机=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["计算机"], v_tab申请单.Columns["计算机"].DataType) + @"
,操作员=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["操作员"], v_tab申请单.Columns["操作员"].DataType) + @"
,时间=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["时间"], v_tab申请单.Columns["时间"].DataType) + @"
,来源=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["来源"], v_tab申请单.Columns["来源"].DataType) + @"
,派生=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["派生"], v_tab申请单.Columns["派生"].DataType) + @"
,开票人=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["开票人"], v_tab申请单.Columns["开票人"].DataType) + @"
,收票人=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["收票人"], v_tab申请单.Columns["收票人"].DataType) + @"
,输入设定=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["输入设定"], v_tab申请单.Columns["输入设定"].DataType) + @"
,对方工程=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["对方工程"], v_tab申请单.Columns["对方工程"].DataType)+@"
");

                    // Advancing the ID here gives the mirrored row the next ID.
                    v_新部门明细ID++;

                    // This is the mirrored row. 部门编码↔对方部门, 科目编码↔对方科目 and 工程编码↔对方工程 are swapped,
                    // and 派生 is the boolean negation of the request's 派生. 单据ID, 金额, 数量 and the
                    // other columns match the first row, so both rows share the request's 单据ID.
                    sbSql.AppendLine(@"INSERT INTO 部门明细(
[ID]
,[年]
,[月]
,[日期]
,[对方部门]
,[对方工程]
,[单据ID]
,[单据编号]
,[对方科目]
,[级别]
,[摘要]
,[数量]
,[单价]
,[金额]
,[部门编码]
,[科目编码]
,[计算机]
,[操作员]
,[时间]
,[来源]
,[派生]
,[开票人]
,[收票人]
,[输入设定]
,[工程编码]
)
select 
 ID=" + ConvertEx.ToString(v_新部门明细ID)+@"
,年=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["年"], v_tab申请单.Columns["年"].DataType) + @"
,月=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["月"], v_tab申请单.Columns["月"].DataType) + @"
,日期=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["日期"], v_tab申请单.Columns["日期"].DataType) + @"
,对方部门=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["部门编码"], v_tab申请单.Columns["部门编码"].DataType) + @"
,对方工程=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["工程编码"], v_tab申请单.Columns["工程编码"].DataType) + @"
,单据ID=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["单据ID"], v_tab申请单.Columns["单据ID"].DataType) + @"
,单据编号=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["单据编号"], v_tab申请单.Columns["单据编号"].DataType) + @"
,对方科目=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["科目编码"], v_tab申请单.Columns["科目编码"].DataType) + @"
,级别=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["级别"], v_tab申请单.Columns["级别"].DataType) + @"
,摘要=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["摘要"], v_tab申请单.Columns["摘要"].DataType) + @"
,数量=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["数量"], v_tab申请单.Columns["数量"].DataType) + @"
,单价=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["单价"], v_tab申请单.Columns["单价"].DataType) + @"
,金额=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["金额"], v_tab申请单.Columns["金额"].DataType) + @"
,部门编码=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["对方部门"], v_tab申请单.Columns["对方部门"].DataType) + @"
,科目编码=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["对方科目"], v_tab申请单.Columns["对方科目"].DataType) + @"
,计算机=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["计算机"], v_tab申请单.Columns["计算机"].DataType) + @"
,操作员=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["操作员"], v_tab申请单.Columns["操作员"].DataType) + @"
,时间=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["时间"], v_tab申请单.Columns["时间"].DataType) + @"
,来源=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["来源"], v_tab申请单.Columns["来源"].DataType) + @"
,派生=" + ConvertEx.ToSQLValue(!ConvertEx.ToBoolean(v_tab申请单.Rows[i_行索引]["派生"]), v_tab申请单.Columns["派生"].DataType) + @"
,开票人=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["开票人"], v_tab申请单.Columns["开票人"].DataType) + @"
,收票人=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["收票人"], v_tab申请单.Columns["收票人"].DataType) + @"
,输入设定=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["输入设定"], v_tab申请单.Columns["输入设定"].DataType) + @"
,工程编码=" + ConvertEx.ToSQLValue(v_tab申请单.Rows[i_行索引]["对方工程"], v_tab申请单.Columns["对方工程"].DataType)+@"
");

                    // Advancing the ID here leaves v_新部门明细ID at the first free ID for the next
                    // request row.
                    v_新部门明细ID++;
                }


                // The status updates are appended after all inserts in the same batch, one per
                // request row. 单据ID is passed as a bigint parameter of sp_executesql. A null
                // operator or computer name becomes an empty string.
                for (int i_行索引 = 0; i_行索引 < v_tab申请单.Rows.Count; i_行索引++) {
                    // Each quote is doubled twice because the name sits in a literal inside the
                    // statement string, and that string is itself an N'' literal. For a'b the text
                    // becomes a''''b, the inner statement sees a''b, and the stored value is a'b.
                    sbSql.AppendLine(string.Format(@"exec sp_executesql N'UPDATE 部门明细申请 SET 状态=30 ,确认人=''{0}'',确认计算机=''{1}'',确认时间 =getdate() where [单据ID]=@1',N'@1[bigint]',@1={2}",
                        (v_操作员 ?? "").Replace("'", "''''"),
                        (v_计算机名 ?? "").Replace("'", "''''"),
                        v_tab申请单.Rows[i_行索引]["单据ID"].ToString()));
                }

                // An empty request table still reaches this call with an empty SQL string, after
                // MAX(ID) has been read.
                DataBase.ExecuteSql(sbSql.ToString());


                if (v_使用事务) {
                    this.DataBase.commitTran();
                }

            }
            catch (Exception ex) {
                // Rollback happens only when the caller asked for a transaction. Without one, this
                // method does not undo anything.
                if (v_使用事务) {
                    this.DataBase.rollbackTran();
                }
                throw ex;
            }

        }
        /// <summary>
        /// This method only updates 部门明细申请 and never touches 部门明细. It sets 状态 to 10, clears the
        /// 提交人/提交计算机/提交时间 fields and stamps the 退回 fields, using the same nested-quote escaping and
        /// batching as confirmation.
        /// </summary>
        public void fn退回结算申请单(DataTable v_tab申请单, string v_操作员, string v_计算机名, bool v_使用事务) {
            StringBuilder sbSql = new StringBuilder();
            try {
                if (v_使用事务) {
                    this.DataBase.beginTran();
                }
                for (int i_行索引 = 0; i_行索引 < v_tab申请单.Rows.Count; i_行索引++) {
                    // There is one sp_executesql statement per request row, keyed by that row's
                    // 单据ID rendered as text.
                    sbSql.AppendLine(string.Format(@"exec sp_executesql N'UPDATE 部门明细申请 SET 状态=10 ,提交人=null,提交计算机=null,提交时间=null,退回人=''{0}'',退回计算机=''{1}'',退回时间 =getdate() where [单据ID]=@1',N'@1[bigint]',@1={2}",
                        (v_操作员 ?? "").Replace("'", "''''"),
                        (v_计算机名 ?? "").Replace("'", "''''"),
                        v_tab申请单.Rows[i_行索引]["单据ID"].ToString()));
                }

                DataBase.ExecuteSql(sbSql.ToString());

                if (v_使用事务) {
                    this.DataBase.commitTran();
                }

            }
            catch (Exception ex) {
                if (v_使用事务) {
                    this.DataBase.rollbackTran();
                }
                throw ex;
            }

        }
        /// <summary>
        /// Each bol flag switches on the filter that follows it, and the paired value is ignored
        /// when the flag is false. Results are loaded into dsSource under table name 部门明细申请, with
        /// the parameters that fnLIKE条件 collected in ps.
        /// </summary>
        public void fn查询部门明细申请(Data部门明细申请 dsSource,
    bool bol是否查询ID, int v_ID,
    bool bol是否查询年, int v_年,
    bool bol是否查询月, byte v_月,
    bool bol是否查询日期_起始日期, DateTime v_日期_起始日期,
    bool bol是否查询日期_结束日期, DateTime v_日期_结束日期,
    bool bol是否查询部门编码, string v_部门编码,
    bool bol是否查询工程编码, string v_工程编码,
    bool bol是否查询单据编号, string v_单据编号,
    bool bol是否查询科目编码, string v_科目编码,
    bool bol是否查询对方部门, string v_对方部门,
    bool bol是否查询对方科目, string v_对方科目,

    bool bol是否查询操作员, string v_操作员,

    bool bol是否查询来源, string v_来源,

    bool bol是否查询对方工程, string v_对方工程,

    bool bol是否查询状态, string v_状态,
    bool bol是否查询派生, int v_派生, 
    bool bol是否查询部门收支,string v_部门收支_部门编码,bool v_部门收支_是否查询收入,bool v_部门收支_是否查询支出) {
            StringBuilder sbSql = new StringBuilder();
            DbParameters ps = new DbParameters();
            try {
                // LEFT JOINs keep every request row even when a code has no match, and the
                // looked-up name is then NULL. Status names come only from 系统口径 entries of 口径类别
                // '部门结算状态'. Four joins on users resolve the operator, submitter, returner and
                // confirmer login names.
                sbSql.Append(@"
 SELECT 
 BMMXSQ.*
,KM.科目名称 AS 科目名称
,DFKM.科目名称 AS 对方科目名称
,BM.部门名称 AS 部门名称
,DFBM.部门名称 AS 对方部门名称
,GC.工程名称 AS 工程名称
,DFGC.工程名称 AS 对方工程名称
,ZT.口径名称 as 状态名称
,CZY.用户姓名 as 操作员姓名

,TJR.用户姓名 as 提交人姓名
,THR.用户姓名 as 退回人姓名
,QRR.用户姓名 as 确认人姓名

FROM 部门明细申请   BMMXSQ
LEFT JOIN 科目  KM   ON BMMXSQ.科目编码 = KM.科目编码 
LEFT JOIN 科目  DFKM ON BMMXSQ.对方科目 = DFKM.科目编码 
LEFT JOIN 部门  BM   ON BMMXSQ.部门编码 = BM.部门编码 
LEFT JOIN 部门  DFBM ON BMMXSQ.对方部门 = DFBM.部门编码 
LEFT JOIN 工程  GC   ON BMMXSQ.工程编码 = GC.工程编码 
LEFT JOIN 工程  DFGC ON BMMXSQ.对方工程 = DFGC.工程编码 
LEFT JOIN users CZY     ON BMMXSQ.操作员 =CZY.登录名 
LEFT JOIN users TJR     ON BMMXSQ.提交人 =TJR.登录名
LEFT JOIN users THR     ON BMMXSQ.退回人 =THR.登录名 
LEFT JOIN users QRR     ON BMMXSQ.确认人 =QRR.登录名
LEFT JOIN 系统口径 ZT   ON BMMXSQ.状态=ZT.口径编码 and ZT.口径类别='部门结算状态'
");

                // Starting with 1=1 lets every optional condition begin with AND, whichever ones
                // are enabled.
                sbSql.Append(" WHERE 1=1 ");
                if (bol是否查询ID) {
                    sbSql.Append(" AND BMMXSQ.ID=" + v_ID);
                }

                if (bol是否查询年) {
                    sbSql.Append(" AND BMMXSQ.年=" + v_年);
                }
                if (bol是否查询月) {
                    // The month is compared as a quoted literal.
                    sbSql.Append(" AND BMMXSQ.月='" + v_月 + "'");
                }
                if (bol是否查询日期_起始日期) {
                    // The start date is inclusive from midnight.
                    sbSql.Append(" AND BMMXSQ.日期>='" + v_日期_起始日期.ToString("yyyy-MM-dd") + "'");
                }
                if (bol是否查询日期_结束日期) {
                    // The end bound is exclusive at midnight of the following day. For end date D,
                    // a 日期 value late on D still matches and anything on D+1 does not.
                    sbSql.Append(" AND BMMXSQ.日期<'" + v_日期_结束日期.AddDays(1).ToString("yyyy-MM-dd") + "'");
                }
                if (bol是否查询部门编码) {
                    // Any value containing LIKE anywhere (case-insensitive), such as "like '01%'"
                    // or "not like '01%'", takes the parameterized LIKE path. Any other value is
                    // an exact match with its quotes doubled. A null value with the flag set
                    // throws at ToUpper.
                    if (v_部门编码.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.部门编码 " + fnLIKE条件(ps, "部门编码", v_部门编码) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.部门编码='" + v_部门编码.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询工程编码) {
                    if (v_工程编码.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.工程编码 " + fnLIKE条件(ps, "工程编码", v_工程编码) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.工程编码='" + v_工程编码.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询单据编号) {
                    if (v_单据编号.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.单据编号 " + fnLIKE条件(ps, "单据编号", v_单据编号) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.单据编号='" + v_单据编号.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询科目编码) {
                    if (v_科目编码.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.科目编码 " + fnLIKE条件(ps, "科目编码", v_科目编码) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.科目编码='" + v_科目编码.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询对方部门) {
                    if (v_对方部门.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.对方部门 " + fnLIKE条件(ps, "对方部门", v_对方部门) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.对方部门='" + v_对方部门.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询对方科目) {
                    if (v_对方科目.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.对方科目 " + fnLIKE条件(ps, "对方科目", v_对方科目) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.对方科目='" + v_对方科目.Replace("'", "''") + "'");
                    }

                }

                if (bol是否查询操作员) {
                    if (v_操作员.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.操作员 " + fnLIKE条件(ps, "操作员", v_操作员) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.操作员='" + v_操作员.Replace("'", "''") + "'");
                    }

                }

                if (bol是否查询来源) {
                    if (v_来源.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.来源 " + fnLIKE条件(ps, "来源", v_来源) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.来源='" + v_来源.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询对方工程) {
                    if (v_对方工程.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.对方工程 " + fnLIKE条件(ps, "对方工程", v_对方工程) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.对方工程='" + v_对方工程.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询状态) {
                    if (v_状态.ToUpper().IndexOf("LIKE") >= 0) {
                        sbSql.Append(" AND BMMXSQ.状态 " + fnLIKE条件(ps, "状态", v_状态) + " ");
                    } else {
                        sbSql.Append(" AND BMMXSQ.状态='" + v_状态.Replace("'", "''") + "'");
                    }

                }
                if (bol是否查询派生) {
                    // ISNULL makes a NULL 派生 count as 0.
                    sbSql.Append(" AND isnull(BMMXSQ.派生,0)=" + v_派生.ToString());
                }


                // This filter matches the department as a prefix on either side, so 01 also
                // matches 0101. It always excludes rows whose 派生 is nonzero. If neither 收入 nor 支出
                // is set, no condition is added.
                if (bol是否查询部门收支) {
                    v_部门收支_部门编码 = (v_部门收支_部门编码 ?? "").Replace("'", "''");

                    // "!=false" is the same as true, so this branch needs both flags and matches
                    // rows where either side's department starts with the code.
                    if (v_部门收支_是否查询收入 && v_部门收支_是否查询支出!=false) {
                        sbSql.Append(@" AND (BMMXSQ.部门编码 like '" + v_部门收支_部门编码 + @"%' or BMMXSQ.对方部门 like '" + v_部门收支_部门编码 + @"%'  ) AND ISNULL(BMMXSQ.派生,0)=0 ");
                    }else if(v_部门收支_是否查询收入) {
                        // Only income is requested here: the subject code on the matching side
                        // must start with 1.
                        sbSql.Append(@" AND ((BMMXSQ.部门编码 like '" + v_部门收支_部门编码 + @"%' AND BMMXSQ.科目编码 like '1%')  or (BMMXSQ.对方部门 like '" + v_部门收支_部门编码 + @"%' AND BMMXSQ.对方科目 like '1%')  ) AND ISNULL(BMMXSQ.派生,0)=0 ");

                    }else if (v_部门收支_是否查询支出) {
                        // Only expense is requested here: the subject code on the matching side
                        // must start with 2 or 42.
                        sbSql.Append(@" AND ((BMMXSQ.部门编码 like '" + v_部门收支_部门编码+ @"%' AND (BMMXSQ.科目编码 like '2%'   or BMMXSQ.科目编码 like '42%'  ))  or (BMMXSQ.对方部门 like '" + v_部门收支_部门编码 + @"%' AND (BMMXSQ.对方科目 like '2%'   or  BMMXSQ.对方科目 like '42%' )) ) AND ISNULL(BMMXSQ.派生,0)=0 ");

                    }
                    
                }



                DataBase.FillDataSetBySql(dsSource, "部门明细申请", sbSql.ToString(), ps);


            }
            catch (Exception ex) {
                throw ex;
            }

        }
        /// <summary>
        /// 查询条件中的 LIKE 表达式（如 like '01%'）：模式作为参数 @v_名称 加入 ps，返回 "LIKE @名称" 或 "NOT LIKE @名称"。
        /// </summary>
        private static string fnLIKE条件(DbParameters ps, string v_名称, string v_条件) {
            // Only the first LIKE in the text is used.
            int v_位置 = v_条件.ToUpper().IndexOf("LIKE");
            // Everything after LIKE is the pattern. With the input "not like '0''1%'", the pattern
            // is "'0''1%'".
            string v_模式 = v_条件.Substring(v_位置 + 4).Trim();
            // Surrounding quotes are stripped and doubled inner quotes undone, so the example
            // becomes 0'1%. An unquoted pattern such as 01% is passed unchanged.
            if (v_模式.Length >= 2 && v_模式.StartsWith("'") && v_模式.EndsWith("'")) {
                v_模式 = v_模式.Substring(1, v_模式.Length - 2).Replace("''", "'");
            }
            // The parameter is named after the column. Each column filter appears at most once per
            // query, so names in ps do not collide.
            ps.Add(new DbParameter(v_名称, "nvarchar", 0, ParameterDirection.Input, v_模式));
            // Only the exact word NOT before LIKE produces NOT LIKE. Any other prefix text is
            // ignored and plain LIKE is returned.
            return (v_条件.Substring(0, v_位置).Trim().ToUpper() == "NOT" ? "NOT LIKE @" : "LIKE @") + v_名称;
        }
        /// <summary>
        /// IDs are assigned before UpdateTable, so added rows already carry their 单据ID when
        /// written. UpdateTable receives the SELECT over 部门明细申请 together with the changed
        /// DataTable.
        /// </summary>
        public void fn更新部门明细申请(DorleNix.Common.BELNEREN.SCHCX_OLD.Data部门明细申请 source, bool useTransaction) {
            StringBuilder sbSql = new StringBuilder();
            try {
                if (useTransaction) {
                    this.DataBase.beginTran();
                }

                // When useTransaction is true, MAX(单据ID) is read inside the transaction that also
                // writes the rows.
                fn更新部门明细申请NewID(source);

                sbSql.Append(@"
				              SELECT 
				                BMMXSQ.*
				              FROM 部门明细申请   BMMXSQ
				              ");

                this.DataBase.UpdateTable(sbSql.ToString(), source.部门明细申请);

                if (useTransaction) {
                    this.DataBase.commitTran();
                }
            }
            catch (Exception ex) {
                if (useTransaction) {
                    this.DataBase.rollbackTran();
                }
                throw ex;
            }

        }
        /// <summary>
        /// An empty table (NULL, DBNull or empty text) yields 0, so numbering then starts at 1. A
        /// maximum outside the int range makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public int fn查询部门明细申请MaxID() {
            int maxID = 0;

            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT MAX(单据ID) FROM 部门明细申请");

            object result = DataBase.GetScalarBySql(sbSql.ToString());
            if (result == null || result == DBNull.Value || result.ToString() == "") {
                maxID = 0;
            }
            else {
                maxID = Convert.ToInt32(result.ToString());
            }

            return maxID;
        }
        /// <summary>
        /// Only rows in the Added state are numbered, consecutively in table order. Modified,
        /// unchanged and deleted rows keep their IDs. With max 120 and rows [Unchanged, Added,
        /// Added], the new rows get 121 and 122.
        /// </summary>
        public void fn更新部门明细申请NewID(DorleNix.Common.BELNEREN.SCHCX_OLD.Data部门明细申请 source) {
            int newID = this.fn查询部门明细申请MaxID() + 1;

            for (int i = 0; i < source.部门明细申请.Rows.Count; i++) {
                if (source.部门明细申请.Rows[i].RowState == DataRowState.Added) {
                    source.部门明细申请.Rows[i]["单据ID"] = newID;
                    newID++;

                }

            }

        }

        /// <summary>
        /// Deletes every request row with this 单据ID. A missing ID simply deletes nothing, and the
        /// same transaction flag rules apply as in the other methods.
        /// </summary>
        public void fn删除部门明细申请ByID(int id,bool useTransaction) {

            try {
                if (useTransaction) {
                    this.DataBase.beginTran();
                }

                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("DELETE  FROM 部门明细申请 WHERE 单据ID=" + id.ToString());

                DataBase.ExecuteSql(sbSql.ToString());

                if (useTransaction) {
                    this.DataBase.commitTran();
                }
            }
            catch (Exception ex) {
                if (useTransaction) {
                    this.DataBase.rollbackTran();
                }
                throw ex;
            }
        }

    }
}
