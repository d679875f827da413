// Stand-in for Microsoft SQL Server: turns one parsed T-SQL statement or expression into SQLite's SQL by copying its
// tokens and replacing, at the parsed fragments' places, the forms that SQLite writes differently.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>SQLite text for a fragment, and the variables it reads as parameters @v0, @v1, …</summary>
    internal sealed class Compiled
    {
        public string Sql;
        public List<string> Variables = new List<string>();
        public Type[] ColumnTypes;
    }

    internal sealed class Rewriter
    {
        static readonly ConcurrentDictionary<Type, PropertyInfo[]> s_props = new ConcurrentDictionary<Type, PropertyInfo[]>();
        static readonly HashSet<string> s_tsqlFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "getdate", "year", "month", "day", "len", "charindex" };
        static readonly HashSet<string> s_dateParts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "datepart", "dateadd", "datediff" };

        readonly IList<TSqlParserToken> _tokens;
        readonly Compiled _result = new Compiled();
        int _alias;

        Rewriter(TSqlFragment f) { _tokens = f.ScriptTokenStream; }

        public static Compiled Compile(TSqlFragment f)
        {
            var r = new Rewriter(f);
            r._result.Sql = r.Sql(f);
            return r._result;
        }

        public static Compiled CompileScalar(ScalarExpression e)
        {
            var r = new Rewriter(e);
            r._result.Sql = "SELECT " + r.Sql(e);
            return r._result;
        }

        public static Compiled CompilePredicate(BooleanExpression e)
        {
            var r = new Rewriter(e);
            r._result.Sql = "SELECT CASE WHEN " + r.Sql(e) + " THEN 1 ELSE 0 END";
            return r._result;
        }

        public static string BaseName(SchemaObjectName n) => n.BaseIdentifier.Value;

        string Param(string variable)
        {
            int i = _result.Variables.FindIndex(v => string.Equals(v, variable, StringComparison.OrdinalIgnoreCase));
            if (i < 0) { _result.Variables.Add(variable); i = _result.Variables.Count - 1; }
            return "@v" + i;
        }

        static string Quote(string name) => "[" + name + "]";

        string Text(TSqlFragment f) => Range(f.FirstTokenIndex, f.LastTokenIndex);

        string Range(int from, int to)
        {
            var sb = new StringBuilder();
            for (int i = from; i <= to; i++) sb.Append(_tokens[i].Text);
            return sb.ToString();
        }

        static IEnumerable<TSqlFragment> Children(TSqlFragment f)
        {
            var props = s_props.GetOrAdd(f.GetType(), t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.Name != "ScriptTokenStream"
                    && (typeof(TSqlFragment).IsAssignableFrom(p.PropertyType) || (typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))))
                .ToArray());
            var list = new List<TSqlFragment>();
            foreach (var p in props)
            {
                var v = p.GetValue(f);
                if (v is TSqlFragment c) list.Add(c);
                else if (v is IEnumerable e && !(v is string)) list.AddRange(e.OfType<TSqlFragment>());
            }
            return list.Where(c => c.FirstTokenIndex >= 0).OrderBy(c => c.FirstTokenIndex);
        }

        /// <summary>The tokens from..to of f, its children inside that range rewritten.</summary>
        string Emit(TSqlFragment f, int from, int to, Func<TSqlFragment, string> replace = null)
        {
            var sb = new StringBuilder();
            int pos = from;
            foreach (var c in Children(f))
            {
                if (c.FirstTokenIndex < pos || c.LastTokenIndex > to) continue;
                sb.Append(Range(pos, c.FirstTokenIndex - 1));
                sb.Append(replace?.Invoke(c) ?? Sql(c));
                pos = c.LastTokenIndex + 1;
            }
            sb.Append(Range(pos, to));
            return sb.ToString();
        }

        string Emit(TSqlFragment f) => Emit(f, f.FirstTokenIndex, f.LastTokenIndex);

        string Join(IEnumerable<TSqlFragment> items) => string.Join(", ", items.Select(Sql));

        public string Sql(TSqlFragment f)
        {
            switch (f)
            {
                case VariableReference v:
                    return Param(v.Name);
                case GlobalVariableExpression g:
                    if (g.Name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) return "last_insert_rowid()";
                    return Param(g.Name);
                case StringLiteral s:
                    var text = s.Value;
                    if (Values.TryDate(text, out var d)) text = d.ToString(Values.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
                    return "('" + text.Replace("'", "''") + "' COLLATE TSQL)";
                case SchemaObjectName n:
                    var b = n.BaseIdentifier;
                    // Only the base name is kept, so dbo.T and another schema's T name the same
                    // table here, whereas SQL Server keeps schemas apart.
                    return " " + (b.Value.StartsWith("#") ? Quote(b.Value) : Text(b));
                case NamedTableReference t:
                    return Sql(t.SchemaObject) + (t.Alias != null ? " AS " + Text(t.Alias) : "");
                case BinaryExpression be when be.BinaryExpressionType == BinaryExpressionType.Add:
                    return "tsql_add(" + Sql(be.FirstExpression) + ", " + Sql(be.SecondExpression) + ")";
                case ConvertCall cv:
                    return "tsql_convert('" + Text(cv.DataType) + "', " + Sql(cv.Parameter) + (cv.Style != null ? ", " + Sql(cv.Style) : "") + ")";
                case CastCall cc:
                    return "tsql_convert('" + Text(cc.DataType) + "', " + Sql(cc.Parameter) + ")";
                case LeftFunctionCall lf:
                    return "tsql_left(" + Join(lf.Parameters) + ")";
                case RightFunctionCall rf:
                    return "tsql_right(" + Join(rf.Parameters) + ")";
                case FunctionCall fc:
                    return Function(fc);
                case BinaryQueryExpression bq when bq.OrderByClause != null:
                    return Emit(bq, bq.FirstTokenIndex, bq.LastTokenIndex, c => c == bq.OrderByClause ? UnionOrderBy(bq) : null);
                case SelectScalarExpression se when se.ColumnName != null && se.ColumnName.FirstTokenIndex < se.Expression.FirstTokenIndex:
                    return Sql(se.Expression) + " AS " + Text(se.ColumnName);
                case SelectSetVariable sv:
                    return Sql(sv.Expression);
                case QuerySpecification q when q.TopRowFilter != null:
                    // Only the TOP expression reaches LIMIT, and PERCENT and WITH TIES are
                    // dropped. So TOP 10 PERCENT returns 10 rows here, unlike SQL Server, which
                    // returns a tenth of the rows.
                    return Emit(q, q.FirstTokenIndex, q.LastTokenIndex, c => c == q.TopRowFilter ? "" : null)
                        + " LIMIT " + Sql(q.TopRowFilter.Expression);
                case AssignmentSetClause a when a.Column != null:
                    return Text(a.Column.MultiPartIdentifier.Identifiers.Last()) + " = " + Sql(a.NewValue);
                case InsertSpecification ins:
                    return "INSERT INTO " + Emit(ins, ins.Target.FirstTokenIndex, ins.LastTokenIndex);
                case UpdateSpecification up:
                    return Update(up);
                case DeleteSpecification del:
                    return Delete(del);
                case CreateTableStatement ct:
                    return CreateTable(ct);
                default:
                    return Emit(f);
            }
        }

        /// <summary>ORDER BY of a UNION: a column named as in the first SELECT is ordered by its position, as SQL Server does.</summary>
        string UnionOrderBy(BinaryQueryExpression bq)
        {
            QueryExpression first = bq;
            while (first is BinaryQueryExpression b) first = b.FirstQueryExpression;
            while (first is QueryParenthesisExpression p) first = p.QueryExpression;
            var names = ((QuerySpecification)first).SelectElements.Select(e => e is SelectScalarExpression se
                ? se.ColumnName?.Value ?? (se.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value : null).ToList();
            return "ORDER BY " + string.Join(", ", bq.OrderByClause.OrderByElements.Select(o =>
            {
                int i = o.Expression is ColumnReferenceExpression c
                    ? names.FindIndex(n => n != null && n.Equals(c.MultiPartIdentifier.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase)) : -1;
                return (i >= 0 ? (i + 1).ToString() : Sql(o.Expression)) + (o.SortOrder == SortOrder.Descending ? " DESC" : "");
            }));
        }

        string Function(FunctionCall fc)
        {
            var name = fc.FunctionName.Value;
            var args = fc.Parameters;
            if (fc.CallTarget == null)
            {
                if (name.Equals("isnull", StringComparison.OrdinalIgnoreCase)) return "ifnull(" + Join(args) + ")";
                if (name.Equals("scope_identity", StringComparison.OrdinalIgnoreCase)) return "last_insert_rowid()";
                if (s_dateParts.Contains(name))
                    return "tsql_" + name.ToLowerInvariant() + "('" + Text(args[0]) + "'" + string.Concat(args.Skip(1).Select(a => ", " + Sql(a))) + ")";
                if (s_tsqlFunctions.Contains(name)) return "tsql_" + name.ToLowerInvariant() + "(" + Join(args) + ")";
                return Emit(fc);
            }
            // A user function (dbo.fn): SQLite knows it by its bare name.
            return Emit(fc, fc.FunctionName.FirstTokenIndex, fc.LastTokenIndex);
        }

        /// <summary>The table reference in FROM that stands for the target of UPDATE/DELETE … FROM, and its exposed name.</summary>
        static NamedTableReference FindTarget(FromClause from, string target, out string exposed)
        {
            exposed = null;
            foreach (var t in Flatten(from.TableReferences))
                if (t is NamedTableReference n)
                {
                    if (n.Alias != null && n.Alias.Value.Equals(target, StringComparison.OrdinalIgnoreCase)) { exposed = n.Alias.Value; return n; }
                    if (BaseName(n.SchemaObject).Equals(target, StringComparison.OrdinalIgnoreCase)) { exposed = n.Alias?.Value ?? target; return n; }
                }
            return null;
        }

        static IEnumerable<TableReference> Flatten(IEnumerable<TableReference> refs)
        {
            foreach (var r in refs)
            {
                if (r is JoinTableReference j)
                {
                    foreach (var x in Flatten(new[] { j.FirstTableReference, j.SecondTableReference })) yield return x;
                }
                else if (r is JoinParenthesisTableReference p)
                {
                    foreach (var x in Flatten(new[] { p.Join })) yield return x;
                }
                else yield return r;
            }
        }

        string TargetName(TableReference target) =>
            target is NamedTableReference n ? Sql(n.SchemaObject) : throw new StandInException("Unsupported UPDATE/DELETE target");

        string Update(UpdateSpecification up)
        {
            var target = (NamedTableReference)up.Target;
            string exposed = null;
            var inFrom = up.FromClause == null ? null : FindTarget(up.FromClause, BaseName(target.SchemaObject), out exposed);
            if (inFrom == null) return Emit(up);
            // The target is one of the FROM tables (SQL Server's UPDATE … FROM T AS a …): each SET value is read from the
            // FROM rows that belong to the target row, so rows without a match (outer join) are updated too.
            var u = "__u" + _alias++;
            var from = Sql(up.FromClause);
            var where = up.WhereClause != null ? " AND (" + Sql(up.WhereClause.SearchCondition) + ")" : "";
            var rowid = Quote(exposed) + ".rowid";
            var sets = up.SetClauses.Cast<AssignmentSetClause>().Select(a =>
                Text(a.Column.MultiPartIdentifier.Identifiers.Last()) + " = (SELECT " + Sql(a.NewValue) + " " + from + " WHERE " + rowid + " = " + u + ".rowid" + where + " LIMIT 1)");
            return "UPDATE " + TargetName(inFrom) + " AS " + u + " SET " + string.Join(", ", sets)
                + " WHERE " + u + ".rowid IN (SELECT " + rowid + " " + from + (up.WhereClause != null ? " WHERE " + Sql(up.WhereClause.SearchCondition) : "") + ")";
        }

        string Delete(DeleteSpecification del)
        {
            var target = (NamedTableReference)del.Target;
            var where = del.WhereClause != null ? " WHERE " + Sql(del.WhereClause.SearchCondition) : "";
            if (del.FromClause == null) return "DELETE FROM " + Sql(target) + where;
            var inFrom = FindTarget(del.FromClause, BaseName(target.SchemaObject), out var exposed) ?? target;
            exposed = exposed ?? BaseName(target.SchemaObject);
            return "DELETE FROM " + TargetName(inFrom) + " WHERE rowid IN (SELECT " + Quote(exposed) + ".rowid " + Sql(del.FromClause) + where + ")";
        }

        string CreateTable(CreateTableStatement ct)
        {
            var name = BaseName(ct.SchemaObjectName);
            var parts = new List<string>();
            foreach (var c in ct.Definition.ColumnDefinitions)
            {
                var type = c.DataType is SqlDataTypeReference st && st.Parameters.Any(x => x is MaxLiteral) ? Text(st.Name) : Text(c.DataType);
                var clr = Values.ClrType(type);
                var sb = new StringBuilder(Text(c.ColumnIdentifier) + " ");
                // IDENTITY loses its seed and increment, and the column becomes the primary key.
                // SQL Server honours both and does not make an identity column a key.
                if (c.IdentityOptions != null) { parts.Add(sb + "INTEGER PRIMARY KEY AUTOINCREMENT"); continue; }
                // decimal columns get REAL affinity, so sums of them stay decimal; the declared name still says decimal.
                sb.Append(clr == typeof(decimal) ? type.Replace("(", " REAL(") + (type.Contains("(") ? "" : " REAL") : type);
                // Only NOT NULL, PRIMARY KEY and UNIQUE column constraints are carried over. CHECK
                // and FOREIGN KEY constraints are dropped, so rows that SQL Server would reject
                // are accepted here.
                foreach (var k in c.Constraints)
                {
                    if (k is NullableConstraintDefinition nc && !nc.Nullable) sb.Append(" NOT NULL");
                    if (k is UniqueConstraintDefinition uc) sb.Append(uc.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE");
                }
                var def = c.DefaultConstraint ?? c.Constraints.OfType<DefaultConstraintDefinition>().FirstOrDefault();
                if (def != null) sb.Append(" DEFAULT (" + Sql(def.Expression) + ")");
                if (clr == typeof(string)) sb.Append(" COLLATE TSQL");
                parts.Add(sb.ToString());
            }
            // Table-level constraints other than PRIMARY KEY and UNIQUE, such as CHECK and FOREIGN
            // KEY, are likewise dropped.
            foreach (var k in ct.Definition.TableConstraints.OfType<UniqueConstraintDefinition>())
                parts.Add((k.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", k.Columns.Select(x => Text(x.Column))) + ")");
            var temp = name.StartsWith("#");
            return "CREATE " + (temp ? "TEMP " : "") + "TABLE " + Quote(name) + " (" + string.Join(", ", parts) + ")";
        }

        /// <summary>The SQL Server type of each select item, where the item says it (CAST, CONVERT, a literal).</summary>
        public static Type[] ColumnHints(SelectStatement s)
        {
            var q = s.QueryExpression;
            while (q is BinaryQueryExpression bq) q = bq.FirstQueryExpression;
            while (q is QueryParenthesisExpression pq) q = pq.QueryExpression;
            if (!(q is QuerySpecification spec) || spec.SelectElements.Any(e => !(e is SelectScalarExpression))) return null;
            return spec.SelectElements.Cast<SelectScalarExpression>().Select(e =>
            {
                var x = e.Expression;
                while (x is ParenthesisExpression p) x = p.Expression;
                switch (x)
                {
                    case CastCall c: return Values.ClrType(c.DataType is SqlDataTypeReference r ? r.SqlDataTypeOption.ToString() : null);
                    case ConvertCall c: return Values.ClrType(c.DataType is SqlDataTypeReference r2 ? r2.SqlDataTypeOption.ToString() : null);
                    case StringLiteral _: return typeof(string);
                    default: return null;
                }
            }).ToArray();
        }
    }
}
