/*
 * Presents the results of an NHibernate query as a typed sequence; nothing runs until it is
 * enumerated, and each enumeration runs the query again. When a multi-query is given, its first
 * list holds the page rows. The first value of its second list is the total count, which is
 * written into HqlProvider.Total when the provider is one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider.Provider;

namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// 查询结果集读取
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class QueryResultReader<T> : IEnumerable<T>, IEnumerable
    {
        private readonly IQuery _query;
        private IMultiQuery _multiQuery;
        private IQueryProvider _provider;

        public QueryResultReader(IQuery query, IMultiQuery multiQuery, IQueryProvider provider)
        {
            this._query = query;
            this._multiQuery = multiQuery;
            this._provider = provider;
        }

        private IEnumerable GetQueryResult()
        {
            if (_multiQuery != null)
            {
                IList result = _multiQuery.List();
                var hqlProvider = _provider as Provider.HqlProvider;
                if (hqlProvider != null)
                {
                    int total = 0;
                    // The count is parsed from its text, so a count of 42 of any numeric type
                    // becomes 42; if parsing fails, Total keeps its earlier value.
                    if (int.TryParse((result[1] as IList)[0].ToString(), out total))
                    {
                        hqlProvider.Total = total;
                    }
                }
                return (IEnumerable)result[0];
            }
            return _query.List();
        }

        public IEnumerator<T> GetEnumerator()
        {
            var result = GetQueryResult();
            foreach (var item in result)
            {
                yield return (T)item;
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetQueryResult().GetEnumerator();
        }
    }
}
