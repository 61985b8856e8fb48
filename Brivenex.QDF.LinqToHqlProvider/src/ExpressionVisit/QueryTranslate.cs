/*
 * Translates a LINQ expression tree into an HQL string. Translate rewrites First or Single with a
 * predicate into a Where call and evaluates captured values. MergeSameMethod then walks the chain
 * from the outermost call inward, gathering each Queryable or QueryableExtension call's lambdas
 * and constants into one stack per method name and inferring the entity, alias and element type.
 * The "FROM entity alias WHERE 1=1 " header follows, then the Where and QueryGroupBy visitors,
 * then a copy into WhereFragment, and last the remaining visitors matched by MethodName. All
 * visitors share _commandText and _parameters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.Reflection;

using Brivenex.QDF.LinqToHqlProvider.Exceptions;
using Brivenex.QDF.Core.TypeExtensions;
using System.Text.RegularExpressions;
using Brivenex.QDF.LinqToHqlProvider.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 表示一个LINQ表达式树转换成Hql查询语句类
    /// </summary>
    internal sealed class QueryTranslate
    {
        private const string WHERE = "Where";
        private const string QUERYGROUPBY = "QueryGroupBy";
        private const string COMMANDTEXTFORMAT = "FROM {0} {1} WHERE 1=1 ";
        private const string SELECT = "SELECT ";
        private const string SKIP = "Skip";
        private const string TAKE = "Take";
        /// <summary>
        /// 存储类成员访问表达式对应的查询片断
        /// </summary>
        internal Dictionary<string, Stack<Expression>> _methodInvokerStack;
        /// <summary>
        /// Empty until it is given or inferred. MergeSameMethod sets it from the first lambda call
        /// whose source element type is not anonymous, and Translate falls back to
        /// ElementType.Name.
        /// </summary>
        internal string _entityName = "";
        /// <summary>
        /// Used as the HQL alias. When empty it becomes that lambda's parameter name, for example u
        /// for Where(u =&gt; u.Age &gt; 3), or else ElementType.Name.
        /// </summary>
        internal string _ailasName = "";
        /// <summary>
        /// Shared by reference with every visitor, and each visitor appends to it or inserts into
        /// it.
        /// </summary>
        private StringBuilder _commandText;
        /// <summary>
        /// The same dictionary instance is handed to every visitor.
        /// </summary>
        private Dictionary<string, object> _parameters;
        /// <summary> 表示需要跳过的记录数 </summary>
        internal int Skip { get; private set; }
        /// <summary> 表示需要获取的记录数 </summary>
        internal int Take { get; private set; }
        /// <summary> 表示Where条件触发的Hql片断 </summary>
        internal StringBuilder WhereFragment { get; private set; }
        /// <summary> 表示查询结果集转换实现 </summary>
        internal IList<NHibernate.Transform.IResultTransformer> ResultTransformers { get; private set; }
        /// <summary> 表示结果集读取器 </summary>
        internal IList<IResultReader> ResultReaders { get; private set; }
        /// <summary> 表示当前的元素类型  </summary>
        internal Type ElementType { get; private set; }
        /// <summary> 表示MethodCal表达式树的方法  </summary>
        internal HashSet<MethodInfo> InvokerMethods { get; private set; }
        /// <summary> 表示需要执行的Hql语句 </summary>
        internal string QueryFragment { get; set; }
        /// <summary>
        /// Visitors are matched to method stacks by MethodName.
        /// </summary>
        private HashSet<IQueryMethodCallVisit> _methodCallVisits = new HashSet<IQueryMethodCallVisit>();
        private HashSet<string> _methodHandled; //记录已经解析过的linq表达式树
        /// <summary> 设置对应的Sql语句的参数 </summary>
        public Dictionary<string, object> Parameters
        {
            get
            {
                return _parameters;
            }
            // Adds entries rather than replacing the dictionary, which keeps the instance the
            // visitors hold. A null value is ignored, and a key already present makes
            // Dictionary.Add throw ArgumentException.
            set
            {
                if(value != null)
                {
                    foreach(var item in value)
                    {
                        _parameters.Add(item.Key, item.Value);
                    }
                }

            }
        }

        /// <summary>
        /// Empty names make Translate infer the entity and alias from the expression.
        /// </summary>
        public QueryTranslate() : this("", "") { }
        /// <summary>
        /// 初始化<see cref="QueryTranslate"/> 的新实例。
        /// </summary>
        /// <param name="entityName">实体名</param>
        /// <param name="aliasName">实列化名</param>
        public QueryTranslate(string entityName, string aliasName)
        {
            this._entityName = entityName;
            this._ailasName = aliasName;
            _commandText = new StringBuilder(100);
            _parameters = new Dictionary<string, object>(10);
            _methodInvokerStack = new Dictionary<string, Stack<Expression>>(10);
            _methodHandled = new HashSet<string>();
            WhereFragment = new StringBuilder(50);
            ResultTransformers = new List<NHibernate.Transform.IResultTransformer>();
            ResultReaders = new List<IResultReader>();
            InvokerMethods = new HashSet<MethodInfo>();

        }
        /// <summary>
        /// Translate calls this after _ailasName is settled, because each visitor receives the
        /// alias string when it is constructed. It fills the set only while the set is empty, so it
        /// runs once per instance. Visitors added by RegisterMethodVisitors before the first
        /// Translate leave the set non-empty, and the built-in visitors are then not added.
        /// </summary>
        private void InitMethodCallList()
        {
            if (_methodCallVisits.Count == 0)
            {
                _methodCallVisits.Add(new SelectMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new OrderByMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new ThenByMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new OrderByDescendingMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new ThenByDescendingMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new FetchMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new OrderByRandomMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new OrderByRandomDescendingMethodVisit(_commandText, _parameters, _ailasName));
                _methodCallVisits.Add(new GroupByMethodVisit());
                _methodCallVisits.Add(new FirstMethodVisit());
                _methodCallVisits.Add(new FirstOrDefaultMethodVisit());
                _methodCallVisits.Add(new SingleMethodVisit());
                _methodCallVisits.Add(new SingleOrDefaultMethodVisit());
                _methodCallVisits.Add(new DistinctMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new CountMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new LongCountMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new SumMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new MaxMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new MinMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new AverageMethodVisit(_ailasName, _commandText, _parameters));
                _methodCallVisits.Add(new AverageMethodVisit(_ailasName, _commandText, _parameters));                
            }
        }
        private static readonly Regex _typeNameReg = new Regex("<>f__AnonymousType\\d*`\\d*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Walks one call and, through recursion, its source chain. A call with only its source
        /// argument is recorded with a null stack. Otherwise arguments are read last to first, so a
        /// call's lambda is pushed before its source is visited and the innermost call's lambda
        /// ends on top. Example: Where(a).OrderBy(x).Where(b) leaves the Where stack with a above b
        /// and the OrderBy stack holding x.
        /// </summary>
        private void MergeSameMethod(Expression e)
        {
            var methodExpress = e as MethodCallExpression;
            if (methodExpress != null)
            {
                var declairType = methodExpress.Method.DeclaringType;
                //非Queryable和QueryableExtensions的扩展方法
                if (!(declairType == typeof(Queryable) || declairType == typeof(QueryableExtension)))
                {
                    // A call from any other class ends the walk here, together with everything in
                    // its source.
                    return;
                }
                var methodName = methodExpress.Method.Name;
                Stack<Expression> stacks = null;
                if (_methodInvokerStack.ContainsKey(methodName))
                {
                    stacks = _methodInvokerStack[methodName];
                }
                // The MethodInfo is kept the first time a name is seen, and Translate later looks
                // it up by name for the visitor.
                if (stacks == null)
                {
                    stacks = new Stack<Expression>(1);
                    InvokerMethods.Add(methodExpress.Method);
                }
                int len = methodExpress.Arguments.Count;
                if (len == 1)
                {
                    //移除
                    _methodInvokerStack[methodName] = null;
                    //需要遍历下一个 
                    if (methodExpress.Arguments[0] is MethodCallExpression)
                    {
                        MergeSameMethod(methodExpress.Arguments[0]);
                        return;
                    }

                    else if (methodExpress.Arguments[0] is ConstantExpression) //表示结束
                    {
                        ElementType = methodExpress.Arguments[0].Type.FindElementType();
                        return;
                    }
                    return;
                }
                else if (string.IsNullOrEmpty(_ailasName) && string.IsNullOrEmpty(_entityName))
                {
                    // Runs for each lambda call until both names are set. The source element type
                    // found by FindElementType becomes the entity and the lambda parameter becomes
                    // the alias, unless the type name matches the anonymous-type pattern. In
                    // db.Users.Select(u => new { u.Name }).Where(x => x.Name != null), the outer
                    // Where has an anonymous source and is skipped, so Select supplies User and u.
                    var elemntType = methodExpress.Arguments[0].Type.FindElementType();
                    ElementType = elemntType;
                    var uni = methodExpress.Arguments[1] as UnaryExpression;
                    if (uni != null)
                    {
                        var lamda = (LambdaExpression)uni.Operand;                       
                        //排除是快速数据服务匿名类型
                        if (!_typeNameReg.IsMatch(elemntType.Name))
                        {
                            _entityName = elemntType.Name;
                            _ailasName = lamda.Parameters[0].Name;
                        }

                    }
                }

                // Quoted lambdas not yet stacked, and constants, are collected. Any other
                // argument, such as the source call, is walked recursively.
                while (--len > -1)
                {
                    var valArg = methodExpress.Arguments[len];
                    //如果是引入的参数且没有在栈则放进栈中
                    if ((valArg is UnaryExpression && valArg.NodeType == ExpressionType.Quote && !stacks.Contains(valArg))
                        || valArg.NodeType == ExpressionType.Constant)
                    {
                        //判断是不是启用分页查询 
                        if ((methodName == SKIP || methodName == TAKE) && valArg is ConstantExpression)
                        {
                            int pageValue;
                            if (!int.TryParse((valArg as ConstantExpression).Value.ToString(), out pageValue))
                            {
                                continue;
                            }
                            if (methodName == SKIP)
                            {
                                Skip = pageValue;
                                continue;
                            }
                            Take = pageValue;
                            continue;
                        }
                        //如果不是ConstantExpression 且是IQueryable
                        if(!(valArg is ConstantExpression && (valArg as ConstantExpression).Value is IQueryable))
                        {                            
                            stacks.Push(valArg);
                            _methodInvokerStack[methodName] = stacks;
                        }
                       
                    }

                    else
                    {
                        MergeSameMethod(valArg);
                    }
                }
            }
        }

        /// <summary>
        /// 将表达式转化成Hql查询语句表示
        /// </summary>
        /// <param name="expression">QueryExpression 表达式</param>
        /// <returns></returns>
        internal string Translate(Expression expression)
        {
            // First/Single (and their OrDefault forms) with a predicate run as Where(predicate).First().
            var single = expression as MethodCallExpression;
            if (single != null && single.Arguments.Count == 2 && single.Method.DeclaringType == typeof(Queryable) && (single.Method.Name.StartsWith("First") || single.Method.Name.StartsWith("Single")))
            {
                var types = single.Method.GetGenericArguments();
                // The generic arguments of the original call are reused for Where, which takes the
                // same single element type.
                expression = Expression.Call(typeof(Queryable), single.Method.Name, types, Expression.Call(typeof(Queryable), WHERE, types, single.Arguments.ToArray()));
            }
            // Captured values and calls on them are evaluated before anything is translated.
            expression = new PartialEvaluateVisit().Visit(expression);
            MergeSameMethod(expression);
            // The header is written only when the text does not already pass IsFromStart. "WHERE
            // 1=1 " lets every Where condition start with AND. With no names and a bare source
            // whose element type is User, the header is "FROM User User WHERE 1=1 ".
            if (!Utils.IsFromStart(_commandText.ToString()))
            {
                //如果没传入实体类名则查找
                if (ElementType == null)
                {
                    var constant = expression as ConstantExpression;
                    if (constant != null)
                    {
                        ElementType = (constant.Value as IQueryable).ElementType;
                    }
                }
                //如果没传入实体类名则查找
                if (string.IsNullOrEmpty(_entityName))
                {
                    _entityName = ElementType.Name;
                }
                if (string.IsNullOrEmpty(_ailasName))
                {
                    _ailasName = ElementType.Name;
                }
                _commandText.AppendFormat(COMMANDTEXTFORMAT, _entityName, _ailasName);
                // QueryFragment goes right after the header, before any Where condition.
                if (!string.IsNullOrEmpty(QueryFragment))
                {
                    _commandText.Append(QueryFragment);
                }
            }

            InitMethodCallList();
            // Where runs before every other visitor so its AND conditions follow "WHERE 1=1 "
            // directly. The entry is then removed so that the loop below skips it.
            if (_methodInvokerStack.ContainsKey(WHERE))
            {
                var whereVisit = new WhereMethodVisit(_commandText, _parameters, _ailasName);
                whereVisit.CreateQueryFragment(InvokerMethods.Where(m => m.Name.Equals(WHERE)).First(), _methodInvokerStack[WHERE]);
                _methodInvokerStack.Remove(WHERE);
            }
            // QueryGroupBy runs next, which places GROUP BY after the conditions and before any
            // ORDER BY text the loop adds.
            if (_methodInvokerStack.ContainsKey(QUERYGROUPBY))
            {
                var where = new QueryGroupByMethodVisit(_commandText, _parameters, _ailasName);
                where.CreateQueryFragment(InvokerMethods.Where(m => m.Name.Equals(QUERYGROUPBY)).First(), _methodInvokerStack[QUERYGROUPBY]);
                _methodInvokerStack.Remove(QUERYGROUPBY);
            }
            // WhereFragment keeps the FROM, condition and GROUP BY text before the Select, Fetch
            // or ORDER BY visitors change _commandText.
            WhereFragment.Append(_commandText);
            //逆向进行排序解析 最先的先出
            foreach (var item in _methodInvokerStack.Reverse())
            {
                if (!_methodHandled.Contains(item.Key))
                {
                    //先添加处部时，以免递归出现死循行
                    _methodHandled.Add(item.Key);
                    // The first visitor whose MethodName equals the key handles the stack. The
                    // MethodInfo passed is the first one recorded under that name, and one always
                    // exists because MergeSameMethod records it whenever it starts a stack.
                    foreach (var call in _methodCallVisits)
                    {
                        if (item.Key == call.MethodName)
                        {
                            call.CreateQueryFragment(InvokerMethods.Where(m => m.Name.Equals(call.MethodName)).First(), item.Value);
                            // Non-null transformers and readers are collected for running the
                            // query. A key with no matching visitor is passed over.
                            if (call.ResultTransformer != null)
                            {
                                ResultTransformers.Add(call.ResultTransformer);
                            }
                            if (call.ResultReader == null)
                            {
                                break;
                            }
                            ResultReaders.Add(call.ResultReader);
                            break;
                        }
                    }
                }
            }

            // _commandText is not cleared, so HqlProvider uses a new translator for each translation.
            _methodInvokerStack.Clear();
            _methodHandled.Clear();
            var hql = _commandText.ToString();
            // A "SELECT " prefix is added only when the final text fails IsFromStart. Text that
            // already passes it is returned as built.
            return ((!Utils.IsFromStart(hql)) ? SELECT : "") + hql;
        }

        /// <summary>
        /// Added visitors are matched by MethodName just like the built-in ones.
        /// </summary>
        public void RegisterMethodVisitors(params IQueryMethodCallVisit[] queryMethodCallVisit)
        {
            foreach (var item in queryMethodCallVisit)
            {
                _methodCallVisits.Add(item);
            }
        }
    }


}
