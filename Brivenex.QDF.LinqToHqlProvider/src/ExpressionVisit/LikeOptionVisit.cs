/*
 * Translates a string match call on an entity member into an HQL LIKE test with a named parameter.
 * MethodHandler writes the member, appends " LIKE ", and visits the argument down to a constant.
 * It then stores the constant, wrapped in the pattern for MethodName, under a parameter name
 * derived from the member, and appends ":name". The patterns live in a static map shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Text;
using Brivenex.QDF.LinqToHqlProvider.ExpressionVisit;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// like方法基类
    /// </summary>
    public abstract class LikeOptionVisit : QueryVisitBase, IExtensionMethodCallVisit
    {
        private const string LIKE = " LIKE ";
        private const string PARAMETERFORMAT = ":{0}";

        private static readonly Dictionary<string, string> _queryParmsTmp = new Dictionary<string, string>();


        protected LikeOptionVisit()
        {
           
        }

        static LikeOptionVisit()
        {
            // With "ab", Contains binds "%ab%", StartsWith binds "ab%" and EndsWith binds "%ab".
            _queryParmsTmp.Add("Contains", "%{0}%");
            _queryParmsTmp.Add("StartsWith", "{0}%");
            _queryParmsTmp.Add("EndsWith", "%{0}");

        }

        public abstract string MethodName
        {
            get;
        }

        public abstract Type DeclaringType
        {
            get;
        }

        private string ReplaceParameterTmp(object value)
        {
            if (_queryParmsTmp.ContainsKey(MethodName))
            {
              // A null value formats as empty, so Contains(null) binds "%%".
              return string.Format(_queryParmsTmp[this.MethodName], value);
            }
            // A name missing from the map binds an empty string.
            return "";
           
        }

        public Expression MethodHandler(string ailasName, MethodCallExpression call, System.Text.StringBuilder cmdText, Dictionary<string, object> parameter)
        {
            this.HqlContext = cmdText;
            this.Parameters = parameter;
            _ailasName = ailasName;
            //检查访问成员
            MemberAccessHelper((MemberExpression)call.Object, this.HqlContext, false);
            this.HqlContext.Append(LIKE);
            // The argument must reduce to a ConstantExpression after visiting, or the cast fails.
            ConstantExpression exp = (ConstantExpression)base.Visit(call.Arguments[0]);
            // The name starts from the member name and is made unique against the existing
            // parameters by Utils.SameParameterNameHelper.
            string parameterName = Utils.SameParameterNameHelper(((MemberExpression)call.Object).Member.Name, Parameters);

            Parameters[parameterName] = ReplaceParameterTmp(exp.Value);
            HqlContext.AppendFormat(PARAMETERFORMAT,parameterName);
            return call;
        }
    }
}
