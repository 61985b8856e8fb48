using System;
using System.Linq;

namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// 查询结果读取器
    /// </summary>
    public interface IResultReader
    {
        object Read(NHibernate.IQuery query, NHibernate.IMultiQuery multiQuery, IQueryProvider provider, Type returnType);
    }
}
