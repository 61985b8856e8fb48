/*
 * Resolves a query parameter value from a constant expression. When it is built with a field name
 * and the constant holds an object rather than a string, number or other simple type, the constant
 * is replaced by a new constant holding that field's value. Anything else comes back as it was.
 */
using Brivenex.QDF.Core.DynamicExecutors;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// 对hql参数查询节点表达式解析
    /// </summary>
    internal class ConstantVisit : ExpressionVisitor, IExpressionVisit
    {
        private Expression _exp;

        public ConstantVisit(Expression exp) : this(exp,"")
        { 

        }

        private string _fieldName = "";

        public ConstantVisit(Expression exp,string fieldName)
        {
            this._exp = exp;
            _fieldName = fieldName;
        }

        public Expression TranslateExpression()
        {
            // Non-constant expressions are returned unvisited.
            if(!(_exp is ConstantExpression))
            {
                return _exp;
            }
            return Visit(_exp);
        }

        protected override Expression VisitConstant(ConstantExpression c)
        {
            object obj = c.Value;
            if (obj != null)
            {
                TypeCode typeCode = Type.GetTypeCode(obj.GetType());
                switch (typeCode)
                {
                    // TypeCode.Object covers every type without its own type code, so strings,
                    // numbers, DateTime and decimal skip the field lookup.
                    case TypeCode.Object:
                        if (!string.IsNullOrEmpty(_fieldName))
                        {
                            // GetField with only a name finds public fields only.
                            FieldInfo fieldObj = c.Type.GetField(_fieldName);
                            return Expression.Constant(fieldObj.GetValue(obj));
                        }
                        break;
                    default:
                        {
                            break;
                        }
                }
            }
            return c;
        }
    }
}
