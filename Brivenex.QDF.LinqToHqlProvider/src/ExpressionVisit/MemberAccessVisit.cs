/*
 * Turns a member access over captured values into a constant expression. TranslateExpression
 * starts the walk only for a MemberExpression. VisitMember recurses from the outer property down
 * to the field at the root of the chain. Along the way the value reached is kept in _instance,
 * which the field step fills and each property step then replaces. The steps must therefore run
 * innermost first.
 */
using System.Web.Script.Serialization;
using Brivenex.QDF.Core.DynamicExecutors;
using System.Linq.Expressions;
using System.Reflection;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    /// <summary>
    /// Evaluates a captured property chain such as closure.obj.Prop into a constant by reading the
    /// field first and then calling the property getter.
    /// </summary>
    internal class MemberAccessVisit : ExpressionVisitor, IExpressionVisit
    {

        /// <summary>
        /// Carries the current value up the chain. For closure.obj.Prop, the field step sets it to
        /// obj, and the Prop step replaces it with obj.Prop.
        /// </summary>
        private object _instance;
        private Expression _exp;
        private MethodInfo _methodInfo;
        private string _memberName;
        public MemberAccessVisit(Expression exp)
        {
            _exp = exp;
        }

        protected override Expression VisitMember(MemberExpression m)
        {
            MemberTypes types = m.Member.MemberType;
            switch (types)
            {
                case MemberTypes.Field:
                    {
                        FieldInfo fieldInfo = (FieldInfo)m.Member;
                        _memberName = fieldInfo.Name;
                        // ConstantVisit is given the owner expression and the field name; if it
                        // yields no ConstantExpression, _instance keeps whatever value it already
                        // held.
                        ConstantExpression exp = new ConstantVisit(m.Expression, _memberName).TranslateExpression() as ConstantExpression;
                        if(exp != null)
                        {
                            _instance = exp.Value;
                        }
                    }
                    // A field node itself is returned unchanged; its value reaches the enclosing
                    // property step only through _instance.
                    break;
                case MemberTypes.Property:
                    {
                        PropertyInfo info = (PropertyInfo)m.Member;
                        MethodInfo getter = info.GetGetMethod();
                        _methodInfo = null;
                        // The owner is visited first to obtain its value; the property getter is
                        // then called on that value.
                        Expression owner = Visit(m.Expression);
                        if (_instance == null)
                        {
                            return owner;
                        }
                        // The getter is invoked with no arguments. For a.B.C, the B step has
                        // already run, so _instance holds a.B when C's getter is called.
                        _instance = new DynamicMethodExecutor(_instance, getter).Execute(null);
                        return System.Linq.Expressions.Expression.Constant(_instance);
                    }
                default:
                    {
                        break;
                    }
            }
            if(_methodInfo !=null && _instance !=null)
            {
                return System.Linq.Expressions.Expression.Constant(new DynamicMethodExecutor(_instance, _methodInfo).Execute(null));
            }
            return m;
        }

        public Expression TranslateExpression()
        {
            // Any other node, such as a bare constant or a parameter, is returned untouched
            // without visiting.
            if (!(_exp is MemberExpression))
            {
                return _exp;
            }
            return Visit(_exp);
        }
    }
}
