// Stand-in for Microsoft SQL Server (which cannot run on these machines): an ADO.NET provider that parses T-SQL with
// ScriptDom and hands the work to SQLite (Microsoft.Data.Sqlite). The connection string names the SQLite database
// file ("Data Source=path"). Not part of the library; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();
        public override DbConnection CreateConnection() => new StandInConnection();
        public override DbCommand CreateCommand() => new StandInCommand();
        public override DbParameter CreateParameter() => new StandInParameter();
        public override DbDataAdapter CreateDataAdapter() => new StandInDataAdapter();
        public override DbCommandBuilder CreateCommandBuilder() => new StandInCommandBuilder();
    }

    public sealed class StandInConnection : DbConnection
    {
        SqliteConnection _sqlite;
        internal Session Session;
        public override string ConnectionString { get; set; }
        public override string Database => "main";
        public override string DataSource => _sqlite?.DataSource;
        /// <summary>
        /// Database and ServerVersion are fixed values, and ChangeDatabase ignores its argument,
        /// whereas SqlConnection reports and switches the real database.
        /// </summary>
        public override string ServerVersion => "16.0 (stand-in)";
        public override ConnectionState State => Session != null ? ConnectionState.Open : ConnectionState.Closed;
        public override void ChangeDatabase(string databaseName) { }

        public override void Open()
        {
            // Opening an already open connection returns silently here, whereas SqlConnection.Open
            // throws InvalidOperationException.
            if (Session != null) return;
            var b = new SqliteConnectionStringBuilder(ConnectionString) { Pooling = false };
            _sqlite = new SqliteConnection(b.ToString());
            _sqlite.Open();
            Session = new Session(_sqlite);
        }

        public override void Close()
        {
            Session?.Transaction?.Dispose();
            Session = null;
            _sqlite?.Dispose();
            _sqlite = null;
        }

        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (Session == null) throw new InvalidOperationException("The connection is closed.");
            // The requested isolation level is ignored, and the transaction always reports
            // Serializable, whereas SqlTransaction reports the level that was asked for.
            Session.Transaction = _sqlite.BeginTransaction();
            return new StandInTransaction(this);
        }

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };
    }

    public sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection _connection;
        internal StandInTransaction(StandInConnection c) { _connection = c; }
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => IsolationLevel.Serializable;
        public override void Commit() => End(t => t.Commit());
        public override void Rollback() => End(t => t.Rollback());

        void End(Action<SqliteTransaction> a)
        {
            var s = _connection.Session;
            // Committing or rolling back a finished transaction does nothing here, whereas
            // SqlTransaction throws InvalidOperationException.
            if (s?.Transaction == null) return;
            a(s.Transaction);
            s.Transaction.Dispose();
            s.Transaction = null;
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        DbType? _dbType;

        /// <summary>The type set, or else the one the value implies, as SqlClient infers it.</summary>
        public override DbType DbType
        {
            get
            {
                if (_dbType != null) return _dbType.Value;
                // Unlike SqlClient, short and byte give Int32 here, float gives Double, and a Guid
                // falls through to String.
                switch (Value)
                {
                    case bool _: return DbType.Boolean;
                    case int _: case short _: case byte _: return DbType.Int32;
                    case long _: return DbType.Int64;
                    case decimal _: return DbType.Decimal;
                    case double _: case float _: return DbType.Double;
                    case DateTime _: return DbType.DateTime;
                    case byte[] _: return DbType.Binary;
                    default: return DbType.String;
                }
            }
            set => _dbType = value;
        }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() => _dbType = null;
        internal string Bare => ParameterName.TrimStart('@');
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        readonly List<StandInParameter> _items = new List<StandInParameter>();
        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((StandInParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((StandInParameter)value);
        public override int IndexOf(string name) => _items.FindIndex(p => p.Bare.Equals(name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, (StandInParameter)value);
        public override void Remove(object value) => _items.Remove((StandInParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string name) => _items.RemoveAt(IndexOf(name));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string name) => _items[IndexOf(name)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (StandInParameter)value;
        protected override void SetParameter(string name, DbParameter value) => _items[IndexOf(name)] = (StandInParameter)value;
    }

    public sealed class StandInCommand : DbCommand
    {
        readonly StandInParameterCollection _parameters = new StandInParameterCollection();
        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        /// <summary>
        /// The command's Transaction is ignored, and statements run in the connection's open
        /// transaction. A missing or mismatched Transaction is therefore not rejected as SqlCommand
        /// rejects it.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }
        /// <summary>
        /// Cancel and Prepare do nothing here, and CommandTimeout is stored but never enforced.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new StandInParameter();

        Session Session => (DbConnection as StandInConnection)?.Session ?? throw new InvalidOperationException("The connection is not open.");

        static string TypeOf(DbType t)
        {
            switch (t)
            {
                case DbType.Boolean: return "bit";
                case DbType.Int16: case DbType.Int32: case DbType.Byte: return "int";
                case DbType.Int64: return "bigint";
                case DbType.Decimal: case DbType.Currency: case DbType.Double: case DbType.Single: return "float";
                case DbType.Date: case DbType.DateTime: case DbType.DateTime2: return "datetime";
                case DbType.Binary: return "varbinary";
                default: return "nvarchar";
            }
        }

        /// <summary>Runs the command; every result set is read at once.</summary>
        List<ResultSet> Run(out int affected)
        {
            var s = Session;
            s.Results = new List<ResultSet>();
            s.RecordsAffected = -1;
            if (CommandType == CommandType.StoredProcedure)
            {
                var ret = s.Call(CommandText, (p, i) =>
                {
                    var k = _parameters.IndexOf(p.VariableName.Value);
                    var par = k >= 0 ? (StandInParameter)_parameters[k] : null;
                    if (par == null || par.Direction == ParameterDirection.ReturnValue) return (false, null);
                    return (true, par.Direction == ParameterDirection.Output ? null : Values.ToStorage(par.Value));
                }, out var frame, out _);
                foreach (StandInParameter p in _parameters)
                {
                    if (p.Direction == ParameterDirection.ReturnValue) p.Value = Values.FromStorage(ret, typeof(int));
                    else if (p.Direction != ParameterDirection.Input && frame.Vars.TryGetValue("@" + p.Bare, out var v))
                        p.Value = Values.FromStorage(v.Value, Values.ClrType(v.Type));
                }
            }
            else
            {
                var frame = new Frame();
                foreach (StandInParameter p in _parameters)
                    frame.Vars["@" + p.Bare] = new Variable { Type = TypeOf(p.DbType), Value = Values.ToStorage(p.Value) };
                s.Run(CommandText, frame);
            }
            affected = s.RecordsAffected;
            return s.Results;
        }

        public override int ExecuteNonQuery()
        {
            Run(out var n);
            return n;
        }

        public override object ExecuteScalar()
        {
            var r = Run(out _).FirstOrDefault();
            return r == null || r.Rows.Count == 0 ? null : r.Rows[0][0];
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            if ((behavior & CommandBehavior.SchemaOnly) != 0) return new StandInDataReader(new List<ResultSet>(), -1, Schema());
            var results = Run(out var n);
            return new StandInDataReader(results, n, null);
        }

        /// <summary>The key information of a single-table SELECT, for the command builder.</summary>
        DataTable Schema()
        {
            var select = (Microsoft.SqlServer.TransactSql.ScriptDom.SelectStatement)Session.Parse(CommandText).Batches[0].Statements[0];
            var sql = Rewriter.Compile(select).Sql;
            using (var c = new SqliteCommand(sql, Session.Connection, Session.Transaction))
            using (var r = c.ExecuteReader(CommandBehavior.KeyInfo))
            {
                var t = r.GetSchemaTable();
                foreach (DataRow row in t.Rows)
                {
                    row["BaseCatalogName"] = DBNull.Value;
                    row["BaseSchemaName"] = DBNull.Value;
                    var clr = Values.ClrType(row["DataTypeName"] as string);
                    if (clr != null) row["DataType"] = clr;
                }
                return t;
            }
        }
    }

    public sealed class StandInDataReader : DbDataReader
    {
        readonly List<ResultSet> _sets;
        readonly DataTable _schema;
        int _set, _row = -1;
        bool _closed;

        internal StandInDataReader(List<ResultSet> sets, int affected, DataTable schema)
        {
            _sets = sets;
            RecordsAffected = affected;
            _schema = schema;
        }

        ResultSet Set => _set < _sets.Count ? _sets[_set] : null;
        object[] Row => Set.Rows[_row];
        public override int RecordsAffected { get; }
        public override int Depth => 0;
        public override bool IsClosed => _closed;
        public override int FieldCount => Set?.Names.Length ?? (_schema?.Rows.Count ?? 0);
        public override bool HasRows => Set != null && Set.Rows.Count > 0;
        public override object this[int i] => GetValue(i);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override void Close() => _closed = true;
        /// <summary>
        /// Outside a SchemaOnly call this returns null, whereas SqlDataReader describes the columns
        /// of the current result.
        /// </summary>
        public override DataTable GetSchemaTable() => _schema;
        public override bool NextResult() { _set++; _row = -1; return Set != null; }
        public override bool Read() => Set != null && ++_row < Set.Rows.Count;
        public override string GetName(int i) => Set?.Names[i] ?? (string)_schema.Rows[i]["ColumnName"];
        public override Type GetFieldType(int i) => Set?.Types[i] ?? (Type)_schema.Rows[i]["DataType"];
        /// <summary>
        /// Gives the CLR type's name, such as Int32, where SqlDataReader gives the SQL Server type
        /// name, such as int.
        /// </summary>
        public override string GetDataTypeName(int i) => GetFieldType(i).Name;
        /// <summary>
        /// An unknown name gives -1 here instead of the IndexOutOfRangeException that SqlDataReader
        /// throws.
        /// </summary>
        public override int GetOrdinal(string name) => Array.FindIndex(Set.Names, n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
        public override object GetValue(int i) => Row[i];
        public override int GetValues(object[] values) { int n = Math.Min(values.Length, FieldCount); Array.Copy(Row, values, n); return n; }
        public override bool IsDBNull(int i) => Row[i] is DBNull;
        public override bool GetBoolean(int i) => Convert.ToBoolean(Row[i]);
        public override byte GetByte(int i) => Convert.ToByte(Row[i]);
        public override char GetChar(int i) => Convert.ToChar(Row[i]);
        public override DateTime GetDateTime(int i) => Convert.ToDateTime(Row[i]);
        public override decimal GetDecimal(int i) => Convert.ToDecimal(Row[i]);
        public override double GetDouble(int i) => Convert.ToDouble(Row[i]);
        public override float GetFloat(int i) => Convert.ToSingle(Row[i]);
        public override Guid GetGuid(int i) => Guid.Parse(Convert.ToString(Row[i]));
        public override short GetInt16(int i) => Convert.ToInt16(Row[i]);
        public override int GetInt32(int i) => Convert.ToInt32(Row[i]);
        public override long GetInt64(int i) => Convert.ToInt64(Row[i]);
        public override string GetString(int i) => Convert.ToString(Row[i]);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length)
        {
            var b = (byte[])Row[i];
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - offset));
            Array.Copy(b, offset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length)
        {
            var s = GetString(i);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - offset));
            s.CopyTo((int)offset, buffer, bufferOffset, n);
            return n;
        }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
        internal event EventHandler<RowUpdatingEventArgs> RowUpdating;
        protected override void OnRowUpdating(RowUpdatingEventArgs value) => RowUpdating?.Invoke(this, value);
    }

    /// <summary>Derives INSERT, UPDATE and DELETE from a single-table SELECT, by the table's primary key.</summary>
    public sealed class StandInCommandBuilder : DbCommandBuilder
    {
        public StandInCommandBuilder()
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            // OverwriteChanges makes the generated UPDATE and DELETE match rows by key only,
            // whereas SqlCommandBuilder's default compares all searchable original values.
            ConflictOption = ConflictOption.OverwriteChanges;
        }

        /// <summary>
        /// Parameter types are not set from the schema as SqlCommandBuilder sets them, so they come
        /// from each value's inferred DbType.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => "@p" + parameterOrdinal;

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            var a = (StandInDataAdapter)adapter;
            if (adapter == DataAdapter) a.RowUpdating -= Handler;
            else a.RowUpdating += Handler;
        }

        void Handler(object sender, RowUpdatingEventArgs e) => RowUpdatingHandler(e);
    }
}
