/*
 * Turns LINQ expression trees into HQL text and runs them on an NHibernate session. GetQueryText
 * builds a new QueryTranslate from the entity name, alias, query fragment and seed parameters set
 * through the write-only properties. It then keeps the translated HQL, its parameters and the Skip
 * and Take the translation found. Execute calls GetQueryText first, so every translator field it
 * reads afterwards comes from that translation. When Skip or Take is positive, it pairs the page
 * query with a COUNT query in one IMultiQuery. Results go to result readers, which receive this
 * provider so the paged reader can write Total back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NHibernate;
using Brivenex.QDF.Core;
using Brivenex.QDF.Core.TypeExtensions;
using Brivenex.QDF.LinqQueryProviderBase;
using Brivenex.QDF.LinqToHqlProvider.ExpressionVisit;
using NHibernate.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.Provider
{
    public sealed class HqlProvider : QueryProviderBase
    {
        /// <summary>
        /// Prefix for the total-count query. Execute fills {0} with the translator's alias and
        /// places it before the translator's WHERE fragment, so alias p gives "SELECT COUNT(p) "
        /// followed by that fragment.
        /// </summary>
        private const string SELECTCOUNTFORMAT = "SELECT COUNT({0}) ";

        public ISession Session { get; set; }
        /// <summary>
        /// Replaced on every Execute; when paging, it is the page half of the multi-query.
        /// </summary>
        public IQuery Query { get; private set; }

        #region 分页

        /// <summary>
        /// 跳过数量
        /// </summary>
        public int Skip { get; private set; }

        /// <summary>
        /// 提取数量
        /// </summary>
        public int Take { get; private set; }

        /// <summary>
        /// 总数量
        /// </summary>
        public int Total { get; set; }
        #endregion

        #region 查询Hql

        /// <summary>
        /// Last translated HQL, read back by QueryHqlContext.QueryText.
        /// </summary>
        internal string _hql = default(string);

        /// <summary>
        /// 实体名称
        /// </summary>
        public string EntityName { set { _entityName = value; } }
        /// <summary>
        /// hql别名
        /// </summary>
        public string AliasName { set { _aliasName = value; } }

        /// <summary>
        /// 片断查询
        /// </summary>
        public string QueryFragment { set { _queryFragment = value; } }

        /// <summary>
        /// 参数
        /// </summary>
        public Dictionary<string, object> Parms { get { return _parameters; } set { _queryParms = value; } }

        /// <summary>
        /// The Parms getter returns this field, which holds the translator's parameters after the
        /// last GetQueryText. The Parms setter instead stores _queryParms, which only seeds the
        /// next translation, so the two are separate dictionaries.
        /// </summary>
        internal Dictionary<string, object> _parameters = default(Dictionary<string, object>);

        private string _entityName = "", _aliasName = "", _queryFragment;
        private Dictionary<string, object> _queryParms;

        #endregion


        QueryTranslate _hqlTranslate;

        /// <summary>
        /// Leaves Session and the translator unset, so Session must be assigned before Execute.
        /// </summary>
        public HqlProvider()
            : base()
        {

        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="session">
        /// <see cref="ISession"/>
        /// </param>
        public HqlProvider(ISession session)
        {
            this.Session = session;
            if (this.Session == null)
            {
                throw new ArgumentNullException("session");
            }
            _hqlTranslate = new QueryTranslate();
        }

        public override string GetQueryText(Expression expression)
        {
            // Each translation starts from a new translator, so a query can be run more than once.
            _hqlTranslate = new QueryTranslate(_entityName, _aliasName) { QueryFragment = _queryFragment, Parameters = _queryParms };
            _hql = _hqlTranslate.Translate(expression);
            _parameters = _hqlTranslate.Parameters;
            Skip = _hqlTranslate.Skip;
            Take = _hqlTranslate.Take;
            return _hql;
        }

        private void SetQueryParameter()
        {
            foreach (KeyValuePair<string, object> pair in _parameters)
            {
                // Collections go to SetParameterList so one named parameter can carry a list of
                // values. The null test comes first because GetType on null would throw, and null
                // values are bound through SetParameter.
                if (pair.Value != null && pair.Value.GetType().IsExtensionInsterfaces(typeof(System.Collections.ICollection)))
                {
                    Query.SetParameterList(pair.Key, (System.Collections.ICollection)pair.Value);
                }
                else
                {
                    Query.SetParameter(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Same binding as SetQueryParameter but on the multi-query, so the page query and the
        /// count query both receive every parameter.
        /// </summary>
        private void SetMultiQueryParameter(IMultiQuery query)
        {
            foreach (KeyValuePair<string, object> pair in _parameters)
            {
                if (pair.Value != null && pair.Value.GetType().IsExtensionInsterfaces(typeof(System.Collections.ICollection)))
                {
                    query.SetParameterList(pair.Key, (System.Collections.ICollection)pair.Value);
                }
                else
                {
                    query.SetParameter(pair.Key, pair.Value);
                }
            }
        }

        public override object Execute(Expression expression)
        {
            string hql = GetQueryText(expression);

            Query = Session.CreateQuery(hql);
            foreach (IResultTransformer resultTransformer in _hqlTranslate.ResultTransformers)
            {
                Query.SetResultTransformer(resultTransformer);
            }

            //分页
            bool postQuery = false;
            // Zero or less means no paging on that side; either value being positive alone
            // switches on the count query.
            if (Skip > 0)
            {
                Query.SetFirstResult(Skip);
                postQuery = true;
            }
            if (Take > 0)
            {
                postQuery = true;
                Query.SetMaxResults(Take);
            }

            var returnType = expression.Type.FindElementType();
            IMultiQuery multiQuery = null;
            if (postQuery)
            {
                multiQuery = Session.CreateMultiQuery();
                // The count query reuses the filter part of the translation but not its select, so
                // it counts the rows the page is cut from.
                var countQuery = Session.CreateQuery(_hqlTranslate.WhereFragment.Insert(0, string.Format(SELECTCOUNTFORMAT, _hqlTranslate._ailasName)).ToString());
                // Order matters: QueryResultReader takes result 0 as the rows and result 1 as the
                // count.
                multiQuery.Add(Query).Add(countQuery);
                SetMultiQueryParameter(multiQuery);
            }
            else
            {
                // Without paging, multiQuery stays null, which tells the reader to list Query
                // directly.
                SetQueryParameter();
            }

            //  If QueryTranslator did not specify any result readers, default to the one based on the element type
            if (_hqlTranslate.ResultReaders.Count == 0)
            {
                return new DefaultResultReader().Read(Query, multiQuery, this, returnType);
            }

            object result = null;
            // Allow any/all query result readers to read the results, which allows for the query to specify
            // multiple result readers as well as the final result being an object that is not an enumerable.
            foreach (IResultReader resultReader in _hqlTranslate.ResultReaders)
            {
                // Each reader gets the same inputs; only the last reader's return value is
                // returned.
                result = resultReader.Read(Query, multiQuery, this, returnType);
            }
            return result;
        }

        private class DefaultResultReader : IResultReader
        {
            public object Read(IQuery query, IMultiQuery multiQuery, IQueryProvider queryProvider, Type returnType)
            {
                // The element type is known only at run time, so the generic reader is built by
                // reflection; it runs no query until it is enumerated.
                Type queryResultReaderType = typeof(QueryResultReader<>).MakeGenericType(returnType);
                return Activator.CreateInstance(queryResultReaderType, query, multiQuery, queryProvider);
            }
        }

    }
}
