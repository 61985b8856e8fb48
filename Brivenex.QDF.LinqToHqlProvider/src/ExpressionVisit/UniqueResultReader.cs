/*
 * Reads a single query result, running an optional callback on the query first, and maps a missing
 * result to an empty value suited to the return type.
 */
using NHibernate;
using System;
using System.Linq;
using NHibernate.Hql.Ast;
using NHibernate.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    internal class UniqueResultReader : IResultReader
    {
        public UniqueResultReader()
        { 
        }

        public UniqueResultReader(Action<IQuery> readBefore)
        {
            ReadBefore = readBefore;
        }

        private Action<IQuery> ReadBefore;


        public object Read(NHibernate.IQuery query, NHibernate.IMultiQuery multiQuery, System.Linq.IQueryProvider queryProvider, Type returnType)
        {
            // The callback runs before UniqueResult, so any change it makes to the query applies
            // to this execution.
            if (ReadBefore != null)
                ReadBefore(query);
            object obj = query.UniqueResult();
            // A missing result becomes "" for string and the default value of a value type.
            if (obj == null)
            {
                if (returnType.Equals(typeof(string)))
                {
                    //string 返回空字符串
                    return string.Empty;
                }
                // For a nullable return type such as int?, CreateInstance gives an empty nullable,
                // which boxes to null.
                if (returnType.IsValueType)
                {
                    //int,float, double,byte 返回 0
                    return Activator.CreateInstance(returnType);
                }
                // Reference types other than string get null.
                return null;
            }
            return obj;
        }
    }

}
