/*
 * Carries procedure parameters in a provider-independent form for DataBase, which turns each into
 * a provider parameter and afterwards writes output values back into the same objects. The caller
 * keeps its DbParameters and reads the results through the name indexer.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Pub.DataAccessBase
{
    /// <summary>存储过程参数：名称（带不带 @ 均可）、SQL Server 类型名、长度、方向、值；调用后输出值写回 Value。</summary>
    public class DbParameter
    {
        public DbParameter(string name, string typeName, int size, ParameterDirection direction, object value)
        {
            Name = name;
            TypeName = typeName;
            Size = size;
            Direction = direction;
            Value = value;
        }

        public string Name { get; set; }
        public string TypeName { get; set; }
        public int Size { get; set; }
        public ParameterDirection Direction { get; set; }
        public object Value { get; set; }
    }

    /// <summary>参数集合，按名称（带不带 @ 均可，不分大小写）取参数。</summary>
    public class DbParameters
    {
        /// <summary>
        /// Kept in insertion order; duplicate names are kept, and the indexer returns the first
        /// match.
        /// </summary>
        internal readonly List<DbParameter> Items = new List<DbParameter>();

        public void Add(DbParameter p)
        {
            Items.Add(p);
        }

        public DbParameter this[string name]
        {
            get
            {
                string v_名 = fn名(name);
                foreach (DbParameter p in Items)
                    if (string.Equals(fn名(p.Name), v_名, StringComparison.OrdinalIgnoreCase))
                        return p;
                return null;
            }
        }

        private static string fn名(string v_名称)
        {
            // Strips surrounding spaces and every leading @, so " @@x" and "x" match.
            return (v_名称 ?? "").Trim().TrimStart('@');
        }
    }
}
