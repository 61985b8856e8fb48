using System.Collections.Generic;
using NHibernate;
using Brivenex.QDF.LinqToHqlProvider.Entity;
using Brivenex.QDF.LinqToHqlProvider.Provider;
using Brivenex.QDF.LinqQueryProviderBase;

namespace Brivenex.QDF.LinqToHqlProvider
{
    /// <summary>
    /// The context owns the session it is given and closes it in Dispose.
    /// </summary>
    public class QueryHqlContext : System.IDisposable
    {
        internal ISession _session;
        internal HqlProvider _lingToHqlProvider;

        public QueryHqlContext(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// 创建查询
        /// </summary>
        /// <typeparam name="TSource">实体类型</typeparam>
        /// <returns></returns>
        public Query<TSource> CreateQuery<TSource>()
        {
            // Each call replaces the stored provider, so QueryText and Parameters always reflect
            // the most recently created query.
            _lingToHqlProvider = new HqlProvider(_session);
            return new Query<TSource>(_lingToHqlProvider);
        }

        /// <summary>
        /// 创建查询
        /// </summary>
        /// <typeparam name="TSource">实体类型</typeparam>
        /// <param name="entityName">实体名称</param>
        /// <param name="aliasName">hql别名</param>
        /// <param name="input">查询筛选</param>
        /// <returns></returns>
        /// <remarks>
        /// <code>
        /// using (QueryHqlContext ctx = new QueryHqlContext(session)) 
        /// {   
        ///     string input = "I_age_2_#@_GT+I_age_10_#@_and+or+F_name_3_#@_eq"; 
        ///     var query = ctx.CreateQuery<HttpErrorLog>("HttpErrorLog", "p", input); 
        ///     var query2 = query.Where(p => p.name=="a"); 
        ///     query2.Execute();
        /// }
        /// </code>
        /// </remarks>
        public Query<TSource> CreateQuery<TSource>(string entityName ="", string aliasName="", string input = "")
        {
            // "Group" and "Order" (the entity names the callers give as alias) are HQL's GROUP BY and
            // ORDER BY: right after "(" they open a subquery ("FROM expected"), so the alias gets an underscore.
            if (string.Equals(aliasName, "Group", System.StringComparison.OrdinalIgnoreCase) || string.Equals(aliasName, "Order", System.StringComparison.OrdinalIgnoreCase))
            {
                aliasName += "_";
            }
            _lingToHqlProvider = new HqlProvider(_session);
            _lingToHqlProvider.EntityName = entityName;
            _lingToHqlProvider.AliasName = aliasName;

            // The text filter is only built when both an alias and input are given, because the
            // fragment is written against that alias.
            if (!string.IsNullOrEmpty(aliasName) && !string.IsNullOrEmpty(input))
            {
                QueryHelper helper = new QueryHelper();
                _lingToHqlProvider.QueryFragment = helper.BuildQuery(aliasName, input);
                _lingToHqlProvider.Parms = helper.Parms;
            }

            return new Query<TSource>(_lingToHqlProvider);
        }
        /// <summary>
        /// 获取Hql语句
        /// </summary>
        public string QueryText
        {
            // This is only filled once the query has been translated, so it is empty before the
            // first execution.
            get { return _lingToHqlProvider._hql; }
        }

        /// <summary>
        /// 获取Hql参数
        /// </summary>
        public Dictionary<string, object> Parameters
        {
            get { return _lingToHqlProvider._parameters; }
        }

        public void Dispose()
        {
            if (_session != null && _session.IsOpen)
            {
                // Closing the session ends every query made from this context, and the reference
                // is cleared so a second Dispose does nothing.
                _session.Close();
                _session = null;
            }
        }
    }
}
