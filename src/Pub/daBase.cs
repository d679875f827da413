using Pub.DataAccessBase;

namespace Pub.DataAccess
{
    /// <summary>所有 da 类的基类：每个 da 对象一个 DataBase。</summary>
    public class daBase
    {
        public daBase()
        {
            DataBase = new DataBase();
        }

        public DataBase DataBase { get; private set; }
    }
}
