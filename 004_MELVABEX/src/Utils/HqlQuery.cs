// The typed query factory and criteria OfficeController.GoodsStockQuery reads goods through: named properties compared with values, a value not given leaving its condition out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Spring.Context;

namespace MELVABEX.Utils
{
    public interface IHqlJuncQ<TQuery>
    {
        LambdaExpression Predicate { get; }
    }

    public class HqlQuery<T, TQuery> where TQuery : HqlQuery<T, TQuery>
    {
        private class Junction : IHqlJuncQ<TQuery>
        {
            public LambdaExpression Predicate { get; set; }
        }

        private readonly ParameterExpression row = Expression.Parameter(typeof(T), "c");

        public IHqlJuncQ<TQuery> Where(params Expression[] conditions)
        {
            Expression all = Expression.Constant(true);
            foreach (var condition in conditions.Where(c => c != null))
                all = all is ConstantExpression ? condition : Expression.AndAlso(all, condition);
            return new Junction { Predicate = Expression.Lambda<Func<T, bool>>(all, row) };
        }

        public Expression Equal(string property, object value)
        {
            return Compare(property, value, Expression.Equal);
        }

        public Expression GTE(string property, object value)
        {
            return Compare(property, value, Expression.GreaterThanOrEqual);
        }

        public Expression LTE(string property, object value)
        {
            return Compare(property, value, Expression.LessThanOrEqual);
        }

        public Expression Like(string property, string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            return Expression.Call(Property(property), typeof(string).GetMethod("Contains", new[] { typeof(string) }), Expression.Constant(value));
        }

        private Expression Compare(string property, object value, Func<Expression, Expression, BinaryExpression> compare)
        {
            if (value == null || value as string == "") return null;
            var prop = Property(property);
            var type = Nullable.GetUnderlyingType(prop.Type) ?? prop.Type;
            return compare(prop, Expression.Constant(Convert.ChangeType(value, type), prop.Type));
        }

        private MemberExpression Property(string name)
        {
            return Expression.Property(row, typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase));
        }
    }

    public class MELVABEXQueryFactory<TQuery> : ICBCRMQueryFactory where TQuery : new()
    {
        private readonly ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();

        public IQueryable<T> Find<T>()
        {
            return factory.Query<T>();
        }

        public IQueryable<T> Find<T>(Func<TQuery, IHqlJuncQ<TQuery>> spec)
        {
            return factory.Query<T>().Where((Expression<Func<T, bool>>)spec(new TQuery()).Predicate);
        }

        public IQueryable<TEntity> Create<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null)
        {
            return factory.Create<TEntity>(enableDyQuery, authAdapterMetaData);
        }

        public IQueryable<TEntity> Query<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null)
        {
            return factory.Query<TEntity>(enableDyQuery, authAdapterMetaData);
        }

        public ControllerContext ControllerContext { get { return factory.ControllerContext; } set { factory.ControllerContext = value; } }

        public ITranRepository Repository { get { return factory.Repository; } set { factory.Repository = value; } }

        public IRepository NRepository { get { return factory.NRepository; } set { factory.NRepository = value; } }

        public MemberShip MemberShip { get { return factory.MemberShip; } set { factory.MemberShip = value; } }

        public IApplicationContext App { get { return factory.App; } set { factory.App = value; } }
    }
}
