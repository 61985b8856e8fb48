/*
 * Translates a comparison-style extension call on an entity member into HQL of the form
 * "alias.member OP(value)" and records the bound values. MethodHandler keeps the caller's buffer
 * and parameter map, visits the call's target when the method is not generic, then visits each
 * argument. A member rooted in the lambda parameter writes the left part and opens the
 * parenthesis. A literal, captured field, evaluated member chain or list initializer then binds a
 * parameter and closes it, while an IQueryable value is spliced in as a subquery. _memberName is
 * shared between these visits: each member visit sets it, and the next value written is bound
 * under it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider.Provider;
using NHibernate.Linq;
using Brivenex.QDF.Core.DynamicExecutors;
using System.Collections.ObjectModel;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// QueryOption操作符方法返回
    /// </summary>
    public abstract class QueryOptionVisit :  ExpressionVisitor, IExtensionMethodCallVisit
    {
        private const string POINTER = ".";
        /// <summary>
        /// With alias "p.", member "Age" and operator "&gt;", this writes "p.Age &gt;(".
        /// </summary>
        private const string LEFTPARAMETERFORMAT = "{0}{1} {2}(";
        private const string PARAMETERPOINTER = ":";
        private const string RIGHTPARAMETERFORMAT = "{0})";
        private StringBuilder _cmd;
        private Dictionary<string, object> _parms;
        /// <summary>
        /// Maps method names to HQL operators; names not in the map are written as they are.
        /// </summary>
        protected static Dictionary<string, string> _replaceMethodDic;
        /// <summary>
        /// Takes a method name and returns the operator text written into HQL.
        /// </summary>
        protected Func<string, string> CreateQueryOptionIng;

        private string _memberName = string.Empty;
        private string _aliasName = string.Empty;

        #region 构造函数

        public QueryOptionVisit():this((Func<string,string>)null)
        {
        }

        public QueryOptionVisit(Func<string,string> queryOptionCallback)
        {
            CreateQueryOptionIng = GetQueryOption;
            // Invoking a multicast Func returns the last delegate's result, so a supplied callback
            // overrides GetQueryOption, and adding null leaves GetQueryOption alone.
            this.CreateQueryOptionIng += queryOptionCallback;
        }

        /// <summary>
        ///替换方法名
        /// </summary>
        static QueryOptionVisit()
        {
            _replaceMethodDic = new Dictionary<string, string>(6);
            _replaceMethodDic.Add("Equals", "=");
            _replaceMethodDic.Add("NotEquals", "<>");
            _replaceMethodDic.Add("LessThan", "<");
            _replaceMethodDic.Add("LessThanOrEqual", "<=");
            _replaceMethodDic.Add("GreaterThan", ">");
            _replaceMethodDic.Add("GreaterThanOrEqual", ">=");
            _replaceMethodDic.Add("NotIn", "Not In");
        }

        #endregion

        #region ExpressionProcessKey

        public abstract string MethodName
        {
            get;
        }


        public virtual Type DeclaringType
        {
            get { return typeof(QueryOptionExtension); }
        }

        #endregion


        #region 解析Expression


        public virtual Expression MethodHandler(string ailasName, MethodCallExpression  call, StringBuilder cmdText, Dictionary<string, object> parameter)
        {
            if (string.IsNullOrEmpty(this.MethodName))
            {
                throw new Exception("MethodName不能为空");
            }
            if (this.DeclaringType == null)
            {
                throw new Exception("声明方法的DeclaringType类型对象不能为空");
            }
            // The dot is added here so the left part can be written as the alias followed directly
            // by the member path.
            _aliasName = ailasName + ".";
            this._cmd = cmdText;
            this._parms = parameter;

            ReadOnlyCollection<Expression> expressions = call.Arguments;

            // Generic calls are taken to carry their target among the arguments, so only
            // non-generic calls visit call.Object. That visit comes first so the left side
            // precedes the value.
            if (!call.Method.IsGenericMethod)
            {
                Visit(call.Object);
            }
            foreach (var expression in expressions)
            {
                Visit(expression);
            }
            return call;
        }

        #endregion


        #region MemberExpression解析


        /// <summary>
        /// 解析属性
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression VisitMember(MemberExpression m)
        {
            if (m.Expression != null)
            {
                // This runs for every member with a target, so a captured local also renames the
                // parameter. In x.Age.GreaterThan(minAge) the left visit sets "Age" and the
                // argument then sets "minAge", giving "p.Age >(:minAge)".
                _memberName = Utils.SameParameterNameHelper(m.Member.Name, this._parms);       
                if (m.Expression.NodeType == ExpressionType.Parameter || (m.Expression.NodeType == ExpressionType.MemberAccess && IsParameterRooted(m.Expression)))
                {
                    string fullMemberName = m.ToString();
                    // Drops the lambda parameter's name, so "x.Address.City" becomes
                    // "Address.City", written after the alias as "p.Address.City".
                    string shortName = fullMemberName.Substring(fullMemberName.IndexOf(".") + 1);
                    _cmd.AppendFormat(LEFTPARAMETERFORMAT, this._aliasName, shortName, this.CreateQueryOptionIng(MethodName));
                }
                else if (m.Expression.NodeType == ExpressionType.Constant)
                {
                    FieldInfo fieldInfo = m.Member as FieldInfo;
                    if (fieldInfo != null)
                    {
                        // Reads the field from the constant's object, which is how captured locals
                        // appear; property members on a constant write nothing.
                        object obj = fieldInfo.GetValue((((ConstantExpression)m.Expression)).Value);
                        ConstantAccessHelper(obj);
                    }
                }
                else if (m.Expression.NodeType == ExpressionType.MemberAccess)
                {
                    // A member chain not rooted in the parameter is compiled and run to get its
                    // current value.
                    ConstantAccessHelper(Expression.Lambda(m).Compile().DynamicInvoke());
                }
            }
            return m;
        }

        /// <summary>
        /// Walks down the member chain; a chain ending at a static member has a null root and
        /// returns false.
        /// </summary>
        private static bool IsParameterRooted(Expression e)
        {
            while (e is MemberExpression)
            {
                e = ((MemberExpression)e).Expression;
            }
            return e != null && e.NodeType == ExpressionType.Parameter;
        }

        /// <summary>
        /// 解析节点
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected override Expression VisitConstant(ConstantExpression node)
        {
            // A literal is bound under the last member name, so x.Age.GreaterThan(18) gives "p.Age
            // >(:Age)" with Age = 18.
            ConstantAccessHelper(node.Value);
            return node;
        }




        private void ConstantAccessHelper(object value)
        {
            if (value == null)
            {
                // A null value still gets a named parameter, bound to null.
                this._cmd.AppendFormat(":{0})", _memberName);
                this._parms[_memberName] = value;
                return;
            }
            IQueryable le = value as IQueryable;
            if (le != null)
            {
                // Works on copies so the outer text and the parameters are rebuilt together once
                // the subquery is merged.
                StringBuilder sb = new StringBuilder(this._cmd.ToString());
                var parms = new Dictionary<string, object>(this._parms.Count);
                foreach (var _parm in this._parms)
                {
                    parms[_parm.Key] = _parm.Value;
                }
                // The queryable's provider must be HqlProvider; any other provider fails the cast.
                Brivenex.QDF.LinqToHqlProvider.Provider.HqlProvider queryProvider = (Brivenex.QDF.LinqToHqlProvider.Provider.HqlProvider)le.Provider;
                StringBuilder queryText = new StringBuilder(queryProvider.GetQueryText(le.Expression));

                foreach (var parm in queryProvider.Parms)
                {
                    var newKey = parm.Key;

                    // A subquery parameter whose name is already taken is renamed, and every
                    // ":old" in the subquery text is rewritten, so outer and inner values don't
                    // overwrite each other.
                    if(parms.ContainsKey(newKey))
                    {
                        string oldKey = newKey;
                        newKey = Utils.SameParameterNameHelper(oldKey,parms);
                        queryText.Replace(":" + oldKey, ":" + newKey);
                    }
                    parms[newKey] = parm.Value;

                }
                // The text already ends with the opening parenthesis, so appending the subquery
                // text and ")" closes it.
                sb.AppendFormat(RIGHTPARAMETERFORMAT, queryText);
                // The buffer and map are cleared and refilled rather than replaced because they
                // are the caller's instances passed into MethodHandler.
                this._cmd.Clear();
                this._cmd.Append(sb.ToString());
                this._parms.Clear();
                foreach(var item in parms)
                {
                    this._parms[item.Key] = item.Value;
                }
                queryText.Clear();
                sb.Clear();
                return;
            }
            this._cmd.AppendFormat(":{0})", _memberName);
            this._parms[_memberName] = value;
        }

        #region ListInitExpression

        protected override Expression VisitListInit(ListInitExpression node)
        {
            // Every initializer argument must be a ConstantExpression; all values across all
            // initializers go into one list, bound as a single parameter.
            ReadOnlyCollection<ElementInit> elemInits = node.Initializers;
            IList<object> list = new List<object>();
            foreach (var elemInit in elemInits)
            {
                var arguments = elemInit.Arguments;
                foreach (var item in arguments)
                {
                    // new List<int> { 1, 2 } binds [1, 2] under the current member name.
                    list.Add(((ConstantExpression)item).Value);
                }
            }
            this.ConstantAccessHelper(list);
            return node;
        }

        #endregion

        #region QueryOption

        #region 替换QueryOption

        /// <summary>
        /// Default operator lookup: "GreaterThanOrEqual" gives "&gt;=", "NotIn" gives "Not In", and
        /// any other name comes back unchanged.
        /// </summary>
        private string GetQueryOption(string methodName)
        {
            if (_replaceMethodDic.ContainsKey(methodName))
            {
                return _replaceMethodDic[methodName];
            }
            return methodName;
        }

        #endregion

        #endregion



        #endregion
    }
}
