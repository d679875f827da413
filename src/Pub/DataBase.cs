/*
 * Wraps whatever ADO.NET provider the static ProviderFactory names, using the static
 * ConnectionString, both of which a program sets before first use. Every query, statement,
 * procedure call and table update passes through fn执行. Outside a transaction, fn执行 opens a
 * connection for the single call and disposes it afterwards. While a transaction is open, m_连接 and
 * m_事务 are reused by every call on the same instance. Parameters arrive as Pub DbParameter objects
 * whose SQL Server type names are mapped to DbType, and output values are copied back into those
 * objects after the call.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace Pub.DataAccessBase
{
    /// <summary>
    /// 数据库访问：基于 ADO.NET 的通用类（DbProviderFactory），程序启动时设置 ProviderFactory 与 ConnectionString。
    /// beginTran 之后到 commitTran/rollbackTran 之前的每个调用都在同一连接、同一事务中执行。
    /// </summary>
    public class DataBase
    {
        /// <summary>数据提供程序，默认 SQL Server（System.Data.SqlClient）。</summary>
        public static DbProviderFactory ProviderFactory = System.Data.SqlClient.SqlClientFactory.Instance;

        /// <summary>连接字符串。</summary>
        public static string ConnectionString;

        /// <summary>
        /// Non-null only from a successful beginTran until commitTran or rollbackTran; fn执行 checks
        /// it to decide whether to reuse a connection or open one of its own.
        /// </summary>
        private DbConnection m_连接;
        private DbTransaction m_事务;

        public void beginTran()
        {
            // Transactions cannot nest: a second beginTran before commit or rollback throws,
            // because the instance has only one connection slot.
            if (m_事务 != null)
                throw new InvalidOperationException("事务已经开始。");
            DbConnection v_连接 = fn打开连接();
            try
            {
                m_事务 = v_连接.BeginTransaction();
            }
            catch
            {
                // If BeginTransaction fails, the connection just opened is disposed so it is not
                // leaked, and both fields stay null.
                v_连接.Dispose();
                throw;
            }
            // Assigned only once the transaction exists, so a failed beginTran leaves the instance
            // working outside a transaction.
            m_连接 = v_连接;
        }

        public void commitTran()
        {
            if (m_事务 == null)
                throw new InvalidOperationException("没有已开始的事务。");
            try
            {
                m_事务.Commit();
            }
            finally
            {
                // Releases the connection even when Commit throws, so after a failed commit a
                // later rollbackTran finds no transaction and does nothing.
                fn结束事务();
            }
        }

        /// <summary>回滚当前事务；没有事务时什么也不做（调用方在 catch 中调用）。</summary>
        public void rollbackTran()
        {
            if (m_事务 == null)
                return;
            try
            {
                m_事务.Rollback();
            }
            finally
            {
                fn结束事务();
            }
        }

        public void FillDataSetBySql(DataSet ds, string tableName, string sql)
        {
            FillDataSetBySql(ds, tableName, sql, null);
        }

        /// <summary>带参数的查询：ps 中的值按名称（带不带 @ 均可）传入 sql。</summary>
        public void FillDataSetBySql(DataSet ds, string tableName, string sql, DbParameters ps)
        {
            // Rows are added to ds under tableName, and the empty tables of the typed datasets
            // gain their columns here; filling the same table again appends rows, since no key is
            // loaded.
            fn执行(sql, CommandType.Text, ps, v_命令 =>
            {
                DbDataAdapter v_适配器 = fn适配器(v_命令);
                v_适配器.Fill(ds, tableName);
            });
        }

        public DataSet GetDataSetBySql(string sql, string tableName)
        {
            DataSet v_ds = new DataSet();
            fn执行(sql, CommandType.Text, null, v_命令 =>
            {
                DbDataAdapter v_适配器 = fn适配器(v_命令);
                if (string.IsNullOrEmpty(tableName))
                    v_适配器.Fill(v_ds);
                else
                    v_适配器.Fill(v_ds, tableName);
            });
            return v_ds;
        }

        /// <summary>第一行第一列；没有行时为 null。</summary>
        public object GetScalarBySql(string sql)
        {
            object v_值 = null;
            // A NULL in the first cell comes back as DBNull.Value, not null, so callers must
            // handle both.
            fn执行(sql, CommandType.Text, null, v_命令 => v_值 = v_命令.ExecuteScalar());
            return v_值;
        }

        /// <summary>整段文本作为一个批执行；空文本什么也不做。</summary>
        public void ExecuteSql(string sql)
        {
            // Also skips the empty batches that ExecuteBatchSql produces, for example between two
            // consecutive GO lines.
            if (string.IsNullOrWhiteSpace(sql))
                return;
            fn执行(sql, CommandType.Text, null, v_命令 => v_命令.ExecuteNonQuery());
        }

        /// <summary>按只含 GO 的行分批，依次执行每个非空的批。</summary>
        public void ExecuteBatchSql(string sql)
        {
            if (sql == null)
                return;
            StringBuilder sb = new StringBuilder();
            // Windows line endings are normalised, so each batch is rebuilt with \n only; a lone
            // \r does not start a new line.
            foreach (string v_行 in sql.Replace("\r\n", "\n").Split('\n'))
            {
                // A line is a separator only when it holds GO alone after trimming, in any case;
                // "GO 5" or GO followed by a comment stays in the batch as text.
                if (string.Equals(v_行.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                {
                    ExecuteSql(sb.ToString());
                    sb.Clear();
                }
                else
                {
                    sb.Append(v_行).Append('\n');
                }
            }
            // Runs the text after the last GO, or the whole text when there is no GO, so a script
            // with two GO lines makes three ExecuteSql calls.
            ExecuteSql(sb.ToString());
        }

        public void FillDataSetBySQLProcedure(DataSet ds, string procName, DbParameters ps, string tableName)
        {
            fn执行(procName, CommandType.StoredProcedure, ps, v_命令 =>
            {
                DbDataAdapter v_适配器 = fn适配器(v_命令);
                v_适配器.Fill(ds, tableName);
            });
        }

        public void RunSQLProcedure(string procName, DbParameters ps)
        {
            fn执行(procName, CommandType.StoredProcedure, ps, v_命令 => v_命令.ExecuteNonQuery());
        }

        /// <summary>把表中新增、修改、删除的行写回数据库；命令由 DbCommandBuilder 从 selectSql 生成。</summary>
        public void UpdateTable(string selectSql, DataTable table)
        {
            fn执行(selectSql, CommandType.Text, null, v_命令 =>
            {
                DbDataAdapter v_适配器 = fn适配器(v_命令);
                // The builder derives INSERT, UPDATE and DELETE from the schema that selectSql
                // returns; UPDATE and DELETE need that query to read one table with a key. Rows
                // are written according to their RowState.
                DbCommandBuilder v_生成器 = ProviderFactory.CreateCommandBuilder();
                v_生成器.DataAdapter = v_适配器;
                v_适配器.Update(table);
            });
        }

        private DbConnection fn打开连接()
        {
            // Reads the static fields on every call, so changing them affects later calls but not
            // a connection a transaction already holds.
            DbConnection v_连接 = ProviderFactory.CreateConnection();
            v_连接.ConnectionString = ConnectionString;
            try
            {
                v_连接.Open();
            }
            catch
            {
                // An open that fails still disposes the connection object before the exception is
                // rethrown.
                v_连接.Dispose();
                throw;
            }
            return v_连接;
        }

        private void fn结束事务()
        {
            // Clearing the fields is what sends fn执行 back to opening a connection per call.
            m_事务.Dispose();
            m_连接.Dispose();
            m_事务 = null;
            m_连接 = null;
        }

        private static DbDataAdapter fn适配器(DbCommand v_命令)
        {
            DbDataAdapter v_适配器 = ProviderFactory.CreateDataAdapter();
            v_适配器.SelectCommand = v_命令;
            v_适配器.MissingSchemaAction = MissingSchemaAction.Add;
            return v_适配器;
        }

        /// <summary>在事务连接上（或新开的连接上）执行一个命令，然后把输出参数的值写回 ps。</summary>
        private void fn执行(string v_文本, CommandType v_类型, DbParameters ps, Action<DbCommand> v_动作)
        {
            // Inside a transaction the held connection is reused; otherwise a new one is opened
            // here and disposed in the finally block, so it never outlives the call.
            DbConnection v_连接 = m_连接 ?? fn打开连接();
            try
            {
                using (DbCommand v_命令 = v_连接.CreateCommand())
                {
                    v_命令.CommandText = v_文本;
                    v_命令.CommandType = v_类型;
                    // Null when no transaction is open; SqlClient rejects a command on a
                    // connection with a pending transaction unless the command carries that
                    // transaction.
                    v_命令.Transaction = m_事务;
                    if (ps != null)
                        foreach (DbParameter p in ps.Items)
                            v_命令.Parameters.Add(fn参数(v_命令, p));
                    v_动作(v_命令);
                    // Output, InputOutput and ReturnValue values are read only after v_动作 has
                    // finished, by the same @-prefixed name that fn参数 gave them.
                    if (ps != null)
                        foreach (DbParameter p in ps.Items)
                            if (p.Direction != ParameterDirection.Input)
                                p.Value = v_命令.Parameters[fn参数名(p.Name)].Value;
                }
            }
            finally
            {
                // Disposes only a connection this call opened; a transaction's connection stays
                // open for the next call.
                if (m_连接 == null)
                    v_连接.Dispose();
            }
        }

        private static string fn参数名(string v_名称)
        {
            string v_名 = v_名称 ?? "";
            // Adds a leading @ when it is missing, so "code" and "@code" both give "@code", and
            // null gives "@".
            return v_名.StartsWith("@") ? v_名 : "@" + v_名;
        }

        private static System.Data.Common.DbParameter fn参数(DbCommand v_命令, DbParameter p)
        {
            System.Data.Common.DbParameter v_参数 = v_命令.CreateParameter();
            v_参数.ParameterName = fn参数名(p.Name);
            v_参数.Direction = p.Direction;
            DbType? v_类型 = fn类型(p.TypeName);
            if (v_类型.HasValue)
                v_参数.DbType = v_类型.Value;
            // Size is applied only to string and binary types, where it caps the length; a size of
            // 0 or less leaves the provider to size the value.
            if (p.Size > 0 && (v_参数.DbType == DbType.AnsiString || v_参数.DbType == DbType.String || v_参数.DbType == DbType.Binary))
                v_参数.Size = p.Size;
            object v_值 = p.Value;
            // Text bound to a non-string type is converted here with the invariant culture, so
            // "12" for int gives 12 and blank text becomes DBNull; text that does not convert
            // makes Convert.ChangeType throw.
            if (v_值 is string v_文本 && v_类型.HasValue && v_类型.Value != DbType.AnsiString && v_类型.Value != DbType.String)
                v_值 = string.IsNullOrWhiteSpace(v_文本) ? null : Convert.ChangeType(v_文本, fn类型CLR(v_类型.Value), CultureInfo.InvariantCulture);
            v_参数.Value = v_值 ?? DBNull.Value;
            return v_参数;
        }

        private static DbType? fn类型(string v_类型名)
        {
            // Names are matched after trimming and lower-casing, so "NVarChar " works; a name with
            // a length, such as "nvarchar(50)", matches no case and leaves DbType to the provider.
            switch ((v_类型名 ?? "").Trim().ToLowerInvariant())
            {
                case "int": return DbType.Int32;
                case "bigint": return DbType.Int64;
                case "smallint": return DbType.Int16;
                case "tinyint": return DbType.Byte;
                case "varchar":
                case "char":
                case "text": return DbType.AnsiString;
                case "nvarchar":
                case "nchar":
                case "ntext": return DbType.String;
                case "decimal":
                case "numeric":
                case "money": return DbType.Decimal;
                case "float": return DbType.Double;
                case "datetime":
                case "smalldatetime":
                case "date": return DbType.DateTime;
                case "bit": return DbType.Boolean;
                case "varbinary":
                case "image": return DbType.Binary;
                default: return null;
            }
        }

        private static Type fn类型CLR(DbType v_类型)
        {
            // fn参数 calls this only for non-string types, so string types never reach it, and
            // Binary falls through to object.
            switch (v_类型)
            {
                case DbType.Int32: return typeof(int);
                case DbType.Int64: return typeof(long);
                case DbType.Int16: return typeof(short);
                case DbType.Byte: return typeof(byte);
                case DbType.Decimal: return typeof(decimal);
                case DbType.Double: return typeof(double);
                case DbType.DateTime: return typeof(DateTime);
                case DbType.Boolean: return typeof(bool);
                default: return typeof(object);
            }
        }
    }
}
