// Stand-in for Microsoft SQL Server: runs parsed T-SQL on one SQLite connection. Queries and data changes go to SQLite
// in rewritten form; variables, control flow, EXEC and the procedures and functions kept in the database file are
// carried out here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// Statements run one by one against a Frame that holds the variables, temp-table names and
    /// return value of one batch run or procedure call. Queries are compiled once per parse-tree
    /// node into SQLite text, with variables bound as numbered parameters.
    /// </summary>
    internal sealed class ResultSet
    {
        public string[] Names;
        public Type[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    internal sealed class Variable
    {
        public string Type;
        public object Value;
    }

    internal sealed class Frame
    {
        public readonly Dictionary<string, Variable> Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        public readonly List<string> TempTables = new List<string>();
        public object ReturnValue;
    }

    internal sealed class Session
    {
        const string ModuleTable = "__standin_modules";
        enum Flow { Next, Break, Continue, Return }

        static readonly ConditionalWeakTable<TSqlFragment, Compiled> s_compiled = new ConditionalWeakTable<TSqlFragment, Compiled>();
        readonly Dictionary<string, (string Text, TSqlStatement Statement)> _modules = new Dictionary<string, (string, TSqlStatement)>(StringComparer.OrdinalIgnoreCase);

        public readonly SqliteConnection Connection;
        public SqliteTransaction Transaction;
        public List<ResultSet> Results = new List<ResultSet>();
        public int RecordsAffected = -1;
        long _rowCount;

        public Session(SqliteConnection connection)
        {
            Connection = connection;
            Values.Register(connection);
            using (var c = connection.CreateCommand())
            {
                c.CommandText = "CREATE TABLE IF NOT EXISTS " + ModuleTable + " (name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, body TEXT)";
                c.ExecuteNonQuery();
                c.CommandText = "SELECT name FROM " + ModuleTable + " WHERE kind = 'FUNCTION'";
                var names = new List<string>();
                using (var r = c.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
                foreach (var n in names) RegisterFunction(n);
            }
        }

        public static TSqlScript Parse(string text)
        {
            var fragment = new TSql160Parser(true).Parse(new StringReader(text), out IList<ParseError> errors);
            if (errors.Count > 0)
                throw new StandInException(string.Join("; ", errors.Select(e => "Line " + e.Line + ": " + e.Message)));
            return (TSqlScript)fragment;
        }

        static string Text(TSqlFragment f)
        {
            var sb = new StringBuilder();
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++) sb.Append(f.ScriptTokenStream[i].Text);
            return sb.ToString();
        }

        /// <summary>Runs every statement of a command text.</summary>
        public void Run(string text, Frame frame)
        {
            // One Frame serves every batch of the text, so variables declared before a GO stay
            // visible after it, unlike SQL Server, where a variable lasts only for its batch.
            foreach (var batch in Parse(text).Batches)
                if (RunList(batch.Statements, frame) == Flow.Return) return;
        }

        Flow RunList(IEnumerable<TSqlStatement> list, Frame f)
        {
            foreach (var s in list)
            {
                var flow = Exec(s, f);
                if (flow != Flow.Next) return flow;
            }
            return Flow.Next;
        }

        Flow Exec(TSqlStatement s, Frame f)
        {
            switch (s)
            {
                case BeginEndBlockStatement b:
                    return RunList(b.StatementList.Statements, f);
                case IfStatement i:
                    if (Truth(i.Predicate, f)) return Exec(i.ThenStatement, f);
                    return i.ElseStatement != null ? Exec(i.ElseStatement, f) : Flow.Next;
                case WhileStatement w:
                    while (Truth(w.Predicate, f))
                    {
                        var flow = Exec(w.Statement, f);
                        if (flow == Flow.Break) break;
                        if (flow == Flow.Return) return flow;
                    }
                    return Flow.Next;
                case BreakStatement _: return Flow.Break;
                case ContinueStatement _: return Flow.Continue;
                case ReturnStatement r:
                    f.ReturnValue = r.Expression != null ? Eval(r.Expression, f) : null;
                    return Flow.Return;
                case DeclareVariableStatement d:
                    foreach (var e in d.Declarations)
                    {
                        var v = new Variable { Type = Text(e.DataType) };
                        // Declaring a name a second time overwrites it, whereas SQL Server rejects
                        // a repeated declaration in the same batch.
                        f.Vars[e.VariableName.Value] = v;
                        if (e.Value != null) v.Value = Values.Coerce(Eval(e.Value, f), v.Type);
                    }
                    return Flow.Next;
                case SetVariableStatement sv:
                    Assign(f, sv.Variable.Name, Eval(sv.Expression, f));
                    return Flow.Next;
                case SelectStatement sel:
                    Select(sel, f);
                    return Flow.Next;
                case InsertStatement _: case UpdateStatement _: case DeleteStatement _:
                    _rowCount = NonQuery(s, f);
                    RecordsAffected = Math.Max(RecordsAffected, 0) + (int)_rowCount;
                    return Flow.Next;
                case CreateTableStatement ct:
                    NonQuery(ct, f);
                    var name = Rewriter.BaseName(ct.SchemaObjectName);
                    if (name.StartsWith("#")) f.TempTables.Add(name);
                    return Flow.Next;
                case DropTableStatement dt:
                    // A table that does not exist is skipped silently, unlike SQL Server, where
                    // DROP TABLE without IF EXISTS raises an error.
                    foreach (var o in dt.Objects) Sqlite("DROP TABLE IF EXISTS [" + Rewriter.BaseName(o) + "]");
                    return Flow.Next;
                case ExecuteStatement ex:
                    Execute(ex.ExecuteSpecification, f);
                    return Flow.Next;
                case ProcedureStatementBody p:
                    // CREATE replaces an existing procedure of the same name, which SQL Server
                    // refuses, and the schema is dropped, so names in different schemas collide.
                    Store(p.ProcedureReference.Name, "PROCEDURE", s);
                    return Flow.Next;
                case FunctionStatementBody fn:
                    Store(fn.Name, "FUNCTION", s);
                    RegisterFunction(Rewriter.BaseName(fn.Name));
                    return Flow.Next;
                case DropObjectsStatement dp when dp is DropProcedureStatement || dp is DropFunctionStatement:
                    foreach (var o in dp.Objects)
                        using (var c = new SqliteCommand("DELETE FROM " + ModuleTable + " WHERE name = @n", Connection, Transaction))
                        {
                            c.Parameters.AddWithValue("@n", Rewriter.BaseName(o));
                            c.ExecuteNonQuery();
                        }
                    return Flow.Next;
                case RaiseErrorStatement re:
                    // Every RAISERROR throws whatever its severity, unlike SQL Server, where
                    // severity 10 or lower only sends a message; only %s, %d and %i are replaced,
                    // in order.
                    throw new StandInException(Format(Convert.ToString(Eval(re.FirstParameter, f)), re.OptionalParameters.Select(p => Eval(p, f)).ToArray()));
                case ThrowStatement th:
                    throw new StandInException(th.Message == null ? "THROW" : Convert.ToString(Eval(th.Message, f)));
                case PredicateSetStatement _: case PrintStatement _: case SetTransactionIsolationLevelStatement _:
                // Transaction statements are ignored, so BEGIN TRAN, COMMIT and ROLLBACK in
                // scripts or procedures neither start nor undo anything; only the transaction set
                // on Transaction from outside applies.
                case BeginTransactionStatement _: case CommitTransactionStatement _: case RollbackTransactionStatement _:
                    return Flow.Next;
                default:
                    NonQuery(s, f);
                    return Flow.Next;
            }
        }

        static string Format(string message, object[] args)
        {
            var sb = new StringBuilder();
            int k = 0;
            for (int i = 0; i < message.Length; i++)
            {
                if (message[i] == '%' && i + 1 < message.Length && k < args.Length && "sdi".IndexOf(message[i + 1]) >= 0)
                {
                    sb.Append(Convert.ToString(args[k++], System.Globalization.CultureInfo.InvariantCulture));
                    i++;
                }
                else sb.Append(message[i]);
            }
            return sb.ToString();
        }

        void Assign(Frame f, string name, object value)
        {
            if (!f.Vars.TryGetValue(name, out var v)) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
            v.Value = Values.Coerce(value, v.Type);
        }

        void Sqlite(string sql)
        {
            using (var c = new SqliteCommand(sql, Connection, Transaction)) c.ExecuteNonQuery();
        }

        static Compiled Compiled(TSqlFragment f, Func<TSqlFragment, Compiled> make) => s_compiled.GetValue(f, x => make(x));

        SqliteCommand Command(Compiled c, Frame f)
        {
            var cmd = new SqliteCommand(c.Sql, Connection, Transaction);
            for (int i = 0; i < c.Variables.Count; i++)
            {
                var name = c.Variables[i];
                object value;
                if (name.StartsWith("@@"))
                {
                    switch (name.ToUpperInvariant())
                    {
                        case "@@ROWCOUNT": value = _rowCount; break;
                        // @@TRANCOUNT reflects only whether Transaction is set, never a nesting
                        // depth, and every other @@ name reads 0, unlike SQL Server.
                        case "@@TRANCOUNT": value = Transaction != null ? 1L : 0L; break;
                        default: value = 0L; break;
                    }
                }
                else if (f.Vars.TryGetValue(name, out var v)) value = v.Value;
                else throw new StandInException("Must declare the scalar variable \"" + name + "\".");
                cmd.Parameters.AddWithValue("@v" + i, value ?? DBNull.Value);
            }
            return cmd;
        }

        int NonQuery(TSqlFragment s, Frame f)
        {
            using (var cmd = Command(Compiled(s, Rewriter.Compile), f)) return cmd.ExecuteNonQuery();
        }

        object Eval(ScalarExpression e, Frame f)
        {
            switch (e)
            {
                case NullLiteral _: return null;
                case IntegerLiteral i: return long.Parse(i.Value);
                case StringLiteral s: return s.Value;
                case VariableReference v:
                    if (!f.Vars.TryGetValue(v.Name, out var x)) throw new StandInException("Must declare the scalar variable \"" + v.Name + "\".");
                    return x.Value;
            }
            using (var cmd = Command(Compiled(e, x => Rewriter.CompileScalar((ScalarExpression)x)), f))
            {
                var r = cmd.ExecuteScalar();
                return r is DBNull ? null : r;
            }
        }

        bool Truth(BooleanExpression e, Frame f)
        {
            using (var cmd = Command(Compiled(e, x => Rewriter.CompilePredicate((BooleanExpression)x)), f))
                return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
        }

        void Select(SelectStatement sel, Frame f)
        {
            // SELECT ... INTO throws here, while SQL Server would create the new table.
            if (sel.Into != null) throw new StandInException("SELECT INTO is not supported by the stand-in.");
            var c = Compiled(sel, x =>
            {
                var r = Rewriter.Compile(x);
                r.ColumnTypes = Rewriter.ColumnHints((SelectStatement)x);
                return r;
            });
            using (var cmd = Command(c, f))
            using (var reader = cmd.ExecuteReader())
            {
                var spec = sel.QueryExpression as QuerySpecification;
                var sets = spec?.SelectElements.OfType<SelectSetVariable>().ToList();
                if (sets != null && sets.Count > 0)
                {
                    long n = 0;
                    while (reader.Read())
                    {
                        n++;
                        for (int i = 0; i < sets.Count; i++) Assign(f, sets[i].Variable.Name, reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }
                    _rowCount = n;
                    return;
                }
                var rs = Read(reader, c.ColumnTypes);
                _rowCount = rs.Rows.Count;
                Results.Add(rs);
            }
        }

        internal static ResultSet Read(SqliteDataReader reader, Type[] hints)
        {
            int n = reader.FieldCount;
            var rs = new ResultSet { Names = new string[n], Types = new Type[n] };
            var declared = new Type[n];
            for (int i = 0; i < n; i++)
            {
                rs.Names[i] = reader.GetName(i);
                try { declared[i] = Values.ClrType(reader.GetDataTypeName(i)); } catch (InvalidOperationException) { }
            }
            var raw = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    if (declared[i] == null && row[i] != null)
                        try { declared[i] = Values.ClrType(reader.GetDataTypeName(i)); } catch (InvalidOperationException) { }
                }
                raw.Add(row);
            }
            for (int i = 0; i < n; i++)
                rs.Types[i] = declared[i] ?? (hints != null && i < hints.Length ? hints[i] : null) ?? Infer(raw.Select(r => r[i]));
            foreach (var row in raw)
                rs.Rows.Add(row.Select((v, i) => Values.FromStorage(v, rs.Types[i])).ToArray());
            return rs;
        }

        static Type Infer(IEnumerable<object> values)
        {
            var list = values.Where(v => v != null).ToList();
            if (list.Count == 0) return typeof(string);
            if (list.All(v => v is long)) return list.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? typeof(int) : typeof(long);
            if (list.All(v => v is long || v is double)) return typeof(decimal);
            if (list.All(v => v is byte[])) return typeof(byte[]);
            if (list.All(v => v is string s && DateTime.TryParseExact(s, Values.DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out _)))
                return typeof(DateTime);
            return typeof(string);
        }

        // ---- procedures and functions kept in the database file ----

        void Store(SchemaObjectName name, string kind, TSqlStatement s)
        {
            var n = Rewriter.BaseName(name);
            using (var c = new SqliteCommand("INSERT OR REPLACE INTO " + ModuleTable + " (name, kind, body) VALUES (@n, @k, @b)", Connection, Transaction))
            {
                c.Parameters.AddWithValue("@n", n);
                c.Parameters.AddWithValue("@k", kind);
                c.Parameters.AddWithValue("@b", Text(s));
                c.ExecuteNonQuery();
            }
            _modules.Remove(n);
        }

        TSqlStatement Module(string name)
        {
            name = name.Split('.').Last().Trim('[', ']', ' ');
            string body;
            using (var c = new SqliteCommand("SELECT body FROM " + ModuleTable + " WHERE name = @n", Connection, Transaction))
            {
                c.Parameters.AddWithValue("@n", name);
                body = c.ExecuteScalar() as string;
            }
            if (body == null) throw new StandInException("Could not find stored procedure '" + name + "'.");
            if (!_modules.TryGetValue(name, out var m) || m.Text != body)
                _modules[name] = m = (body, Parse(body).Batches[0].Statements[0]);
            return m.Statement;
        }

        void RegisterFunction(string name)
        {
            Connection.CreateFunction(name, (object[] args) => CallFunction(name, args), false);
        }

        object CallFunction(string name, object[] args)
        {
            var fn = (FunctionStatementBody)Module(name);
            var f = new Frame();
            for (int i = 0; i < fn.Parameters.Count; i++)
            {
                var p = fn.Parameters[i];
                // Missing arguments become NULL and parameter defaults are not evaluated, whereas
                // SQL Server requires every argument of a scalar function.
                var v = i < args.Length && !(args[i] is DBNull) ? args[i] : null;
                f.Vars[p.VariableName.Value] = new Variable { Type = Text(p.DataType), Value = Values.Coerce(v, Text(p.DataType)) };
            }
            var saved = _rowCount;
            RunList(fn.StatementList.Statements, f);
            _rowCount = saved;
            var type = fn.ReturnType is ScalarFunctionReturnType st ? Text(st.DataType) : null;
            return Values.Coerce(f.ReturnValue, type);
        }

        /// <summary>Calls a procedure; bind gives each parameter's value (or none, for its default).</summary>
        public object Call(string name, Func<ProcedureParameter, int, (bool Has, object Value)> bind, out Frame frame, out ProcedureStatementBody proc)
        {
            proc = Module(name) as ProcedureStatementBody ?? throw new StandInException("'" + name + "' is not a procedure.");
            var f = frame = new Frame();
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                var p = proc.Parameters[i];
                var type = Text(p.DataType);
                var (has, value) = bind(p, i);
                if (!has && p.Value != null) value = Eval(p.Value, f);
                f.Vars[p.VariableName.Value] = new Variable { Type = type, Value = Values.Coerce(value, type) };
            }
            try
            {
                RunList(proc.StatementList.Statements, f);
            }
            finally
            {
                foreach (var t in f.TempTables) Sqlite("DROP TABLE IF EXISTS [" + t + "]");
            }
            return f.ReturnValue ?? 0L;
        }

        void Execute(ExecuteSpecification spec, Frame caller)
        {
            if (!(spec.ExecutableEntity is ExecutableProcedureReference e) || e.ProcedureReference.ProcedureReference == null)
                throw new StandInException("Only EXEC of a named procedure is supported by the stand-in.");
            var name = Rewriter.BaseName(e.ProcedureReference.ProcedureReference.Name);
            var args = e.Parameters;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var inner = new Frame();
                if (args.Count > 1 && Eval(args[1].ParameterValue, caller) is string defs && defs.Trim().Length > 0)
                    Exec(Parse("DECLARE " + defs).Batches[0].Statements[0], inner);
                foreach (var a in args.Skip(2)) Assign(inner, a.Variable.Name, Eval(a.ParameterValue, caller));
                // Parameters marked OUTPUT are not copied back to the caller after sp_executesql,
                // unlike SQL Server.
                Run(Convert.ToString(Eval(args[0].ParameterValue, caller)), inner);
                return;
            }
            var values = args.Select(a => a.ParameterValue is DefaultLiteral ? null : (object)Eval(a.ParameterValue, caller)).ToList();
            var list = args.ToList();
            var ret = Call(name, (p, i) =>
            {
                int k = list.FindIndex(a => a.Variable != null && a.Variable.Name.Equals(p.VariableName.Value, StringComparison.OrdinalIgnoreCase));
                if (k < 0 && i < args.Count && args[i].Variable == null) k = i;
                return k >= 0 && !(args[k].ParameterValue is DefaultLiteral) ? (true, values[k]) : (false, null);
            }, out var frame, out var proc);
            for (int i = 0; i < args.Count; i++)
            {
                if (!args[i].IsOutput || !(args[i].ParameterValue is VariableReference target)) continue;
                Assign(caller, target.Name, frame.Vars[args[i].Variable?.Name ?? proc.Parameters[i].VariableName.Value].Value);
            }
            if (spec.Variable != null) Assign(caller, spec.Variable.Name, ret);
        }
    }
}
