/*
 * Defines the handlers for Queryable.First, FirstOrDefault, Single and SingleOrDefault. None of
 * them writes any HQL; they differ only in how the single result is read. All four leave the
 * result transformer null and read through UniqueResultReader. The First pair also give that
 * reader an action that changes the query just before it runs, so they read differently from the
 * Single pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using NHibernate.Transform;
using NHibernate;
using Brivenex.QDF.Core.DynamicExecutors;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 单个执行者的方法的基类
    /// </summary>
    internal abstract class SingleExcutorExcutorBaseMethodVisit : IQueryMethodCallVisit
    {

        /// <summary>
        /// Each concrete handler returns its LINQ method name from a private constant.
        /// </summary>
        public abstract string MethodName
        {
            get;
        }

        /// <summary>
        /// None of these methods supplies a result transformer, and no subclass overrides this.
        /// </summary>
        public IResultTransformer ResultTransformer
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Left empty: these methods change only how results are read; a predicate given to them is
        /// translated as a Where by QueryTranslate.
        /// </summary>
        public void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            
        }

        /// <summary>
        /// Single and SingleOrDefault keep this plain reader, so UniqueResult runs on the query
        /// with no row limit.
        /// </summary>
        public virtual IResultReader ResultReader
        {
            get { return new UniqueResultReader(); }
        }


        /// <summary>
        /// Together with MethodName, this names the Queryable method the handler stands for.
        /// </summary>
        public System.Type DeclaringType
        {
            get
            {
                return typeof(System.Linq.Queryable);
            }
        }
    }

    /// <summary>
    /// "First"函数解析器
    /// </summary>
    internal abstract class FirstBaseMethodVisit : SingleExcutorExcutorBaseMethodVisit
    {
        /// <summary>
        /// Passed to UniqueResultReader as its readBefore action, so it runs on the query
        /// immediately before UniqueResult is called.
        /// </summary>
        private void ReadBeforeImpl(IQuery query)
        {
            // Capping the query at one row keeps UniqueResult from throwing when several rows
            // match.
            query.SetMaxResults(1);
        }
        /// <summary>
        /// A new reader is created on each access, each bound to this instance's ReadBeforeImpl.
        /// </summary>
        public override IResultReader ResultReader
        {
            get
            {
                return new UniqueResultReader(ReadBeforeImpl); ;
            }
        }
        
    }

    /// <summary>
    /// "First"函数解析器
    /// </summary>
    internal class FirstMethodVisit : FirstBaseMethodVisit
    {
        private const string METHODNAME = "First";
        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }

    }

    /// <summary>
    /// "FirstOrDefault"函数解析器
    /// </summary>
    internal class FirstOrDefaultMethodVisit : FirstBaseMethodVisit
    {
        /// <summary>
        /// FirstOrDefault differs from First only in this name; both share the reader from
        /// FirstBaseMethodVisit.
        /// </summary>
        private const string METHODNAME = "FirstOrDefault";
        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }

    }

    /// <summary>
    /// "Single"函数解析器
    /// </summary>
    internal class SingleMethodVisit : SingleExcutorExcutorBaseMethodVisit
    {
        private const string METHODNAME = "Single";
        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

    /// <summary>
    /// "SingleOrDefault"函数解析器
    /// </summary>
    internal class SingleOrDefaultMethodVisit : SingleExcutorExcutorBaseMethodVisit
    {
        private const string METHODNAME = "SingleOrDefault";
        public override string MethodName
        {
            get
            {
                return METHODNAME;
            }
        }
    }

}
