/*
 * Writes ORDER BY entries into the shared command text for OrderBy, ThenBy and their descending
 * forms, plus a random order on newid(). Each visitor checks whether " ORDER BY " is already
 * present. The first one to run appends the keyword, and every later entry gets a comma prefix, so
 * separate visitors build one comma-joined list. Direction comes from a static map from name to
 * ASC or DESC, keyed by MethodName. The random subclasses keep their own map and override
 * CreateQueryFragment, ignoring the selectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections;
using Brivenex.QDF.LinqToHqlProvider.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{

    /// <summary>
    /// 表示处理 排序的类
    /// </summary>
    public abstract class OrderByVisitBase : QueryVisitBase, IQueryMethodCallVisit
    {
        protected const string ORDERBY = " ORDER BY ";
        protected const string ORDERBYFORMAT = "{0} {1}";
        protected const string SEPARATOR = ",";
        /// <summary>
        /// Case is ignored, and the surrounding spaces are part of the pattern, so the keyword
        /// counts as present only in the form ORDERBY writes it.
        /// </summary>
        protected static readonly Regex _orderReg = new Regex(ORDERBY, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Maps each supported MethodName to its direction. A subclass whose name is missing here
        /// gets nothing from the base CreateQueryFragment.
        /// </summary>
        private static readonly Dictionary<string, string> _orderOptionDic;
        public abstract string MethodName { get; }
        static OrderByVisitBase()
        {
            _orderOptionDic = new Dictionary<string, string>(4);
            _orderOptionDic.Add("OrderByDescending", "DESC");
            _orderOptionDic.Add("ThenByDescending", "DESC");
            _orderOptionDic.Add("OrderBy", "ASC");
            _orderOptionDic.Add("ThenBy", "ASC");
        }
        public OrderByVisitBase(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) :
            base(hqlContext, parameters, aliasName)
        {

        }
        /// <summary> 对应方法的结果返回读取器 </summary>
        public IResultReader ResultReader { get { return null; } }
        /// <summary> 对应结果集的构造器 </summary>
        public NHibernate.Transform.IResultTransformer ResultTransformer { get { return null; } }
        /// <summary>
        /// Example: OrderBy(u =&gt; u.Name).ThenByDescending(u =&gt; u.Age) on "FROM User u WHERE
        /// 1=1 " adds " ORDER BY ", the formatted Name and ASC, then a comma, the formatted Age and
        /// DESC. Two OrderBy calls share one stack and come out as two comma-separated ASC entries,
        /// earliest call first.
        /// </summary>
        public virtual void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            if (!_orderOptionDic.ContainsKey(MethodName))
            {
                return;
            }
            var sqlContext = HqlContext.ToString();
            // hasAppend means an entry already comes before the next one. It starts true only when
            // an earlier visitor has written the keyword.
            bool hasAppend = _orderReg.IsMatch(sqlContext);
            if (!hasAppend)
            {
                HqlContext.Append(ORDERBY);
            }
            foreach (var quote in quotes)
            {

                if (hasAppend)
                {
                    HqlContext.Append(SEPARATOR);
                }
                Expression e = StripQuotes(quote);
                var lambda = e as LambdaExpression;
                var constant = e as ConstantExpression;
                if (lambda != null)
                {
                    // The body text of a lambda, such as u.Name, goes through MemberNameFormat
                    // before the direction is added.
                    HqlContext.AppendFormat(ORDERBYFORMAT, MemberNameFormat(lambda.Body.ToString()), _orderOptionDic[MethodName]);
                }
                else if (constant != null)
                {
                    // A constant is taken as a bare member name and prefixed with the alias, so
                    // alias u and value Name give "u.Name ASC" for OrderBy.
                    HqlContext.AppendFormat(ORDERBYFORMAT, _ailasName + "." + constant.Value.ToString(), _orderOptionDic[MethodName]);
                }
                else
                {
                    // Any other argument shape cannot become an order entry, so translation stops
                    // with TranslateException.
                    throw new Exceptions.TranslateException(quote);
                }
                hasAppend = true;
            }
        }

        public virtual Type DeclaringType
        {
            get { return typeof(Queryable); }
        }
    }
    /// <summary>
    /// 表示按某个字段升序排序
    /// </summary>
    internal sealed class OrderByMethodVisit : OrderByVisitBase
    {
        public OrderByMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        public override string MethodName
        {
            get
            {
                return "OrderBy";
            }
        }
    }
    /// <summary>
    /// 表示按某个字段升序排序
    /// </summary>
    internal sealed class ThenByMethodVisit : OrderByVisitBase
    {
        public ThenByMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        public override string MethodName
        {
            get
            {
                return "ThenBy";
            }
        }
    }
    /// <summary>
    /// 表示按某个字段降序排序
    /// </summary>
    internal sealed class OrderByDescendingMethodVisit : OrderByVisitBase
    {
        public OrderByDescendingMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        public override string MethodName
        {
            get
            {
                return "OrderByDescending";
            }
        }
    }
    /// <summary>
    /// 表示按某个字段降序排序
    /// </summary>
    internal sealed class ThenByDescendingMethodVisit : OrderByVisitBase
    {
        public ThenByDescendingMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        public override string MethodName
        {
            get
            {
                return "ThenByDescending";
            }
        }
    }

    /// <summary>
    /// 表示处理 随机排序 的类
    /// </summary>
    internal abstract class OrderByRandomMethodVisitBase : OrderByVisitBase
    {
        /// <summary>
        /// This map is separate from the private base map, which lacks the random method names.
        /// </summary>
        private static readonly Dictionary<string, string> _orderOptionDic;
        public OrderByRandomMethodVisitBase(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        static OrderByRandomMethodVisitBase()
        {
            _orderOptionDic = new Dictionary<string, string>(4);
            _orderOptionDic.Add("OrderByRandomDescending", "DESC");
            _orderOptionDic.Add("OrderByRandom", "ASC");
        }

        /// <summary>
        /// The quotes are never read, so the null stack that MergeSameMethod stores for a call with
        /// only its source works here. One " newid() " entry with its direction is added, after a
        /// comma when a list exists. If OrderBy(u =&gt; u.Name) ran first, the text ends "... ASC,
        /// newid() ASC".
        /// </summary>
        public override void CreateQueryFragment(MethodInfo methodInfo, Stack<Expression> quotes)
        {
            if (!_orderOptionDic.ContainsKey(MethodName))
            {
                return;
            }
            var hqlContext = HqlContext.ToString();
            bool hasAppend = _orderReg.IsMatch(hqlContext);
            if (!hasAppend)
            {
                HqlContext.Append(ORDERBY);
            }
            else
            {
                HqlContext.Append(SEPARATOR);
            }
            HqlContext.Append(" newid() " + _orderOptionDic[MethodName]);
        }
    }
    /// <summary>
    /// 表示按随机值升序排序
    /// </summary>
    internal sealed class OrderByRandomMethodVisit : OrderByRandomMethodVisitBase
    {
        public OrderByRandomMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        public override string MethodName
        {
            get
            {
                return "OrderByRandom";
            }
        }
    }
    /// <summary>
    /// 表示按随机值降序排序
    /// </summary>
    internal sealed class OrderByRandomDescendingMethodVisit : OrderByRandomMethodVisitBase
    {
        public OrderByRandomDescendingMethodVisit(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName) : base(hqlContext, parameters, aliasName) { }
        public override string MethodName
        {
            get
            {
                return "OrderByRandomDescending";
            }
        }
    }
}
