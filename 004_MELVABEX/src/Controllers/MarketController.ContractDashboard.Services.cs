using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    // The services MarketController.ContractDashboard looks up by name: each is the application's records of the entity the call names.
    public partial class MarketController
    {
        private readonly MarketServicer redisService = new MarketServicer(null);
        private readonly MarketServicer service = new MarketServicer(null);
        private EventHandler<ParsePropEventArgs> parserHandl;
        private EventHandler<ParseEntityEventArgs> parserEntityHandl;

        /// <summary>The posted JSON body, handed to build.</summary>
        private JToken getPostJson(Func<JToken, JToken> build)
        {
            return build(JToken.Parse(PostedText()));
        }

        private object GetData(string serviceName, string funName, long? id, Func<Func<JToken, JToken>, JToken> postJson, Action init)
        {
            throw new NotSupportedException();
        }

        private T GetWCFService<T>() where T : new()
        {
            return new T();
        }
    }

    public class MarketServicer
    {
        private readonly string name;

        public MarketServicer(string name) { this.name = name; }

        public MarketServicer GetServicerByName(string serviceName) { return new MarketServicer(serviceName); }

        public List<T> BaseService<T>() where T : Basic<long> { return new EntityBiz<T>().FindAll(); }

        /// <summary>The records the filter keeps, evaluated in memory; a missing link matches nothing, as in the database.</summary>
        public IQueryable<T> Query<T>(Func<IQueryable<T>, IQueryable<T>> filter = null) where T : Basic<long>
        {
            var all = new EntityBiz<T>().FindAll().AsQueryable();
            if (filter == null) return all;
            return all.Provider.CreateQuery<T>(new NullSafe().Visit(filter(all).Expression)).ToList().AsQueryable();
        }

        /// <summary>The dictionary entry of that id (null when there is none).</summary>
        public DictionaryData WCFBasicSelect(string id, bool cache)
        {
            if (name != "dictionaryDataService") throw new NotSupportedException();
            long key;
            return long.TryParse(id, out key) ? new EntityBiz<DictionaryData>().FindById(key) : null;
        }

        public object AjaxPost(string funName, string json, Type type)
        {
            throw new NotSupportedException();
        }

        /// <summary>The contracts of those ids go to the recycle bin.</summary>
        public object PostByServiceNameAndFunName(string serviceName, string funName, object arg, Type type)
        {
            if (serviceName != "contractService" || funName != "DropBatchContract") throw new NotSupportedException();
            var biz = new EntityBiz<Contract>();
            var ids = (List<long>)arg;
            biz.Deletes(biz.FindAll().Where(c => ids.Contains(c.Id)).ToList());
            return true;
        }

        private class NullSafe : ExpressionVisitor
        {
            protected override Expression VisitMember(MemberExpression node)
            {
                var inner = Visit(node.Expression);
                return Guard(inner, node.Update(inner));
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                var inner = Visit(node.Object);
                return Guard(inner, node.Update(inner, Visit(node.Arguments)));
            }

            private static Expression Guard(Expression inner, Expression access)
            {
                if (inner == null || inner.Type.IsValueType || inner is ParameterExpression || inner is ConstantExpression) return access;
                return Expression.Condition(Expression.Equal(inner, Expression.Constant(null, inner.Type)), Expression.Default(access.Type), access);
            }
        }
    }

    public class WcfMarkertServiceClient
    {
        public object GetConsumerContactInfo(int userId) { throw new NotSupportedException(); }

        public object GetNonConsumerContactInfo(int userId) { throw new NotSupportedException(); }
    }
}
