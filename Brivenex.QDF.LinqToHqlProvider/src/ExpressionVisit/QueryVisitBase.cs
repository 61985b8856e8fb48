/*
 * Translates a LINQ predicate or projection expression tree into HQL text and collects the values
 * it binds as named parameters. The first binary node visited writes its whole expression's
 * ToString form into the shared HqlContext builder, with AndAlso and OrElse turned into AND and
 * OR. Each leaf comparison, method call or negated member is then translated into a scratch
 * builder and swapped in for its own text by string replacement. Member accesses become
 * alias-qualified column names, and right-hand values are evaluated and stored in the shared
 * parameter dictionary under names from Utils.SameParameterNameHelper. Method calls go to a static
 * registry of IExtensionMethodCallVisit handlers matched by name and declaring type, and a
 * new-expression projection prepends a comma-separated column list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using Brivenex.QDF.Core.DynamicExecutors;
using Brivenex.QDF.LinqToHqlProvider.Exceptions;

namespace Brivenex.QDF.LinqToHqlProvider.ExpressionVisit
{
    public abstract class QueryVisitBase : ExpressionVisitor
    {
        /// <summary>
        /// Each projected column is written as its name plus a comma, and VisitNew trims the final
        /// comma.
        /// </summary>
        protected const string FIELDFORMAT = "{0},";
        /// <summary>
        /// Named-parameter placeholder: a key k appears in the HQL as :k, and its value is stored
        /// under k in Parameters.
        /// </summary>
        protected const string PARAMETERFORMAT = ":{0}";
        protected const string ISNULL = " IS NULL";
        protected const string ISNOTNULL = " IS NOT NULL";

        /// <summary>
        /// These are the ExpressionType names as they appear in Expression.ToString output, and
        /// swapping them for AND and OR makes the dumped tree read as HQL connectives.
        /// </summary>
        protected const string ANDALSO = "AndAlso";
        protected const string ORELSE = "OrElse";
        protected const string AND = "AND";
        protected const string OR = "OR";

        protected const string EQ = " = ";
        protected const string NOTEQ = " <> ";
        protected const string LESSTHAN = " < ";
        protected const string LESSTHANOREQ = " <= ";
        protected const string GREATERTHAN = " > ";
        protected const string GREATERTHANOREQ = " >= ";

        protected const string POINTER = ".";


        /// <summary>
        /// Matches .Value in any case, so a nullable member such as x.Birth.Value.Year is named as
        /// x.Birth.Year.
        /// </summary>
        private static readonly Regex _nullTypeReg = new Regex(@"(?:\.{1}Value{1})", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Shared by all instances, so MethodAccessHelper, VisitUnary and MethodCompareHelper see
        /// every visitor seeded below or registered later. HashSet enumeration order is not
        /// defined, so if two visitors match the same call, which one handles it is not fixed.
        /// </summary>
        private static HashSet<IExtensionMethodCallVisit> _extensionMethodCallVisits = new HashSet<IExtensionMethodCallVisit>();


        private StringBuilder _sb;
        /// <summary>
        /// Output buffer that all overrides write into and that BinaryAccessHelper rewrites by
        /// replacing substrings.
        /// </summary>
        protected StringBuilder HqlContext { get { return _sb; } set { _sb = value; } }

        private Dictionary<string, object> _parameters;
        /// <summary>
        /// Values bound by the translation, keyed by the placeholder names written into HqlContext;
        /// new keys are derived against this dictionary.
        /// </summary>
        protected Dictionary<string, object> Parameters { get { return _parameters; } set { _parameters = value; } }

        /// <summary>
        /// Set by the first VisitBinary once it has dumped the whole expression text; from then on,
        /// translations replace their own text inside HqlContext instead of appending.
        /// </summary>
        protected bool _binaryStart = false;


        /// <summary>
        /// Adds visitors to the shared registry; duplicates under the set's equality are dropped,
        /// and the additions affect every instance.
        /// </summary>
        public static void RegisterExtensionMethodCallVisit(params IExtensionMethodCallVisit[] extensionMethodCallVisits)
        {
            foreach (IExtensionMethodCallVisit visit in extensionMethodCallVisits)
            {
                _extensionMethodCallVisits.Add(visit);
            }
        }
        /// <summary>
        /// Seeds the method-call visitors and the table mapping .NET member names (string Length,
        /// date parts) to the HQL functions that MemberAccessHelper wraps around a column.
        /// </summary>
        static QueryVisitBase()
        {
            _extensionMethodCallVisits.Add(new InMethodVisit());
            _extensionMethodCallVisits.Add(new NotInMethodVisit());
            _extensionMethodCallVisits.Add(new EqMethodVisit());
            _extensionMethodCallVisits.Add(new NotEqMethodVisit());
            _extensionMethodCallVisits.Add(new GreaterThanMethodVisit());
            _extensionMethodCallVisits.Add(new GreaterThanOrEqualMethodVisit());
            _extensionMethodCallVisits.Add(new LessThanMethodVisit());
            _extensionMethodCallVisits.Add(new LessThanOrEqualMethodVisit());
            _extensionMethodCallVisits.Add(new StringContainsVisit());
            _extensionMethodCallVisits.Add(new StringStartsWithVisit());
            _extensionMethodCallVisits.Add(new StringEndsWithVisit());
            _extensionMethodCallVisits.Add(new StringIsNullOrEmptyVisit(false));
            _extensionMethodCallVisits.Add(new StringIsNullOrEmptyVisit(true));
            // A subquery's Any, and its FirstOrDefault/SingleOrDefault compared with null, read
            // "exists (...)"; their "Not" forms "not exists (...)".
            foreach (var name in new[] { "Any", "FirstOrDefault", "SingleOrDefault" })
            {
                _extensionMethodCallVisits.Add(new ExistsMethodVisit(name, false));
                _extensionMethodCallVisits.Add(new ExistsMethodVisit(name, true));
            }

            _supportProperty = new Dictionary<string, string>();
            _supportProperty["Length"] = "len";
            _supportProperty["Year"] = "year";
            _supportProperty["Month"] = "month";
            _supportProperty["Day"] = "day";
            _supportProperty["Hour"] = "Hour";
            _supportProperty["Minute"] = "minute";
            _supportProperty["Second"] = "second";


        }

        /// <summary>
        /// Prefixes column names in MemberNameFormat and is passed to each method visitor; when it
        /// is empty, columns are written unqualified.
        /// </summary>
        protected string _ailasName = string.Empty;

        /// <summary>
        /// This constructor leaves HqlContext and Parameters null, so both must be assigned through
        /// the protected properties before any Visit, because the overrides dereference them.
        /// </summary>
        public QueryVisitBase()
            : base()
        {

        }

        public QueryVisitBase(StringBuilder hqlContext, Dictionary<string, object> parameters, string aliasName)
            : base()
        {
            _sb = hqlContext;
            _parameters = parameters;
            _ailasName = aliasName;
        }


        /// <summary>
        /// Unwraps Quote nodes, such as a lambda passed as an argument to a Queryable method, to
        /// reach the inner expression.
        /// </summary>
        protected static Expression StripQuotes(Expression e)
        {
            while (e.NodeType == ExpressionType.Quote)
            {
                e = ((UnaryExpression)e).Operand;
            }
            return e;
        }


        /// <summary>
        /// 集合或实体类型
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        protected object GetObjVal(MemberExpression m)
        {
            // Evaluates a member access to its runtime value. A static member is compiled and run,
            // and a closure member goes through Visit. A property of another member or of a
            // new-expression first obtains its owning object and then reads the property through
            // DyPropertyExecutorHelper. A property whose owner hangs directly off the lambda
            // parameter (x.Dept.Name) is a column and yields null, as does a field reached through
            // a member chain.
            var property = m.Member as System.Reflection.PropertyInfo;
            object val = null;
            if (m.Expression != null)
            {
                if (m.Expression.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess && property != null)
                {
                    var expression = (MemberExpression) m.Expression;
                    // A static owner (Type.Member.Prop) is evaluated recursively, while an owner
                    // whose own expression is the lambda parameter leaves val null.
                    if (expression.Expression == null)
                    {
                        val = GetObjVal(expression);
                    }
                    else if (expression.Expression.NodeType != System.Linq.Expressions.ExpressionType.Parameter)
                    {
                        // Visiting the owner goes through VisitMember, and only a
                        // ConstantExpression result supplies the owning object.
                        var constantE = Visit(m.Expression) as ConstantExpression;
                        if (constantE != null)
                        {
                            val = constantE.Value;
                        }
                    }
                }
                else if (m.Expression.NodeType == System.Linq.Expressions.ExpressionType.New)
                {
                    // An owner built inline, as in new T(a, b).P: every argument value is
                    // collected, the constructor is invoked, and then P is read from the new
                    // object below.
                    var newE = m.Expression as NewExpression;
                    IList<object> args = new List<object>(newE.Arguments.Count);
                    newE.Arguments.Aggregate(args, (list, argsE) =>
                    {
                        var ce = argsE as ConstantExpression;
                        if (ce != null)
                        {
                            list.Add(ce.Value);
                        }
                        else
                        {
                            list.Add(Expression.Lambda(argsE).Compile().DynamicInvoke());
                        }
                        return list;
                    });

                    // Non-constant arguments are evaluated, so the constructor receives every
                    // argument.
                    val = newE.Constructor.Invoke(args.ToArray());
                }
                else if (m.Expression.NodeType == System.Linq.Expressions.ExpressionType.Constant)
                {
                    // The owner is a constant, typically a captured closure object, so VisitMember
                    // hands the member to ConstantVisit. The resulting constant's value is
                    // returned directly, skipping the property read below.
                    var cExp = Visit(m) as ConstantExpression;
                    if (cExp == null)
                    {
                        return null;
                    }
                    return cExp.Value;
                }
            }
            else
            {
                // Static member such as DateTime.Now: compiled and invoked on the spot.
                return Expression.Lambda(m).Compile().DynamicInvoke();
            }
            if (val != null)
            {
                return DyPropertyExecutorHelper.GetPropertyVal(val, property);
            }
            return null;
        }


        /// <summary>
        /// Appends the operator and right-hand side of one comparison to builder, after the caller
        /// has written the left column. A right-hand member rooted in a lambda parameter is written
        /// as a column. Otherwise the value is evaluated and bound as a parameter, or a null
        /// becomes IS NULL or IS NOT NULL.
        /// </summary>
        protected virtual void ConstantHelper(string operation, Expression leftExp, Expression rightExp, StringBuilder builder)
        {
            // A member of a query's parameter on the right is a column: of this query when the
            // left member has the same parameter, else of the outer query (renamed to its alias).
            var rightMember = (rightExp is UnaryExpression ? ((UnaryExpression)rightExp).Operand : rightExp) as MemberExpression;
            var rightParameter = RootParameter(rightMember);
            if (rightParameter != null)
            {
                builder.Append(operation).Append(rightParameter == RootParameter(leftExp) ? MemberNameFormat(rightMember.ToString()) : rightMember.ToString());
                return;
            }

            if (rightExp is MemberExpression || rightExp is ConstantExpression || rightExp is UnaryExpression)
            {
                object val = null;
                MemberExpression m = rightExp as MemberExpression;
                // A member with an owner is evaluated by GetObjVal; static members, constants and
                // conversions take the Visit path, where VisitMember turns a static member into a
                // constant.
                if (m != null && m.Expression != null && m.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
                {
                    val = GetObjVal(m);
                }
                else
                {
                    ConstantExpression con;
                    if (rightExp is UnaryExpression)
                    {
                        // For a conversion such as Convert(5) in a nullable comparison, the first
                        // Visit returns the operand and the second reduces it through
                        // VisitConstant.
                        con = Visit(Visit(rightExp)) as ConstantExpression;
                    }
                    else
                    {
                        con = Visit(rightExp) as ConstantExpression;
                    }
                    val = con.Value;
                }
                if (val == null)
                {
                    // A null value is never bound: x.Name == null gives "alias.Name IS NULL", !=
                    // gives IS NOT NULL, and any other operator adds nothing after the column.
                    if (operation == EQ)
                    {
                        builder.Append(ISNULL);
                    }
                    if (operation == NOTEQ)
                    {
                        builder.Append(ISNOTNULL);
                    }
                }
                else
                {
                    MemberExpression mem = leftExp as MemberExpression;
                    UnaryExpression expression = leftExp as UnaryExpression;
                    // Comparing an enum property compiles to Convert(x.Status) == 1, so the number
                    // is parsed back into the enum type: val 1 becomes the member whose value is
                    // 1.
                    if (expression != null)
                    {
                        mem = expression.Operand as MemberExpression;
                        Type pType = ((System.Reflection.PropertyInfo)mem.Member).PropertyType;
                        if (pType.IsEnum)
                        {
                            val = Enum.Parse(pType, val.ToString());
                        }
                    }
                    if (mem != null)
                    {
                        builder.Append(operation);
                        // With alias t, x.Age > 5 ends as "t.Age > :k" with Parameters[k] = 5,
                        // where k is derived from the property name and this dictionary.
                        string name = Utils.SameParameterNameHelper(mem.Member.Name, _parameters);
                        _parameters[name] = val;
                        builder.AppendFormat(PARAMETERFORMAT, name);
                    }
                    else
                    {
                        // When the left side is not a member, it is visited instead, and no
                        // operator or value is written to builder.
                        Visit(leftExp);
                        return;
                    }
                }
            }
            else
            {
                // Other right-hand shapes go through Visit, whose overrides write into HqlContext
                // rather than builder.
                Visit(rightExp);
            }
        }


        /// <summary>
        /// Writes the column text for a member into text, or returns a constant when the member can
        /// be evaluated; the returned expression is m itself whenever text was written. leftExp
        /// marks the column side of a comparison, which is never evaluated and gets nullable and
        /// function handling.
        /// </summary>
        protected Expression MemberAccessHelper(MemberExpression m, StringBuilder text, bool leftExp = false)
        {
            if (m.Expression == null) // a static member such as DateTime.Now is read as a constant
                return Expression.Constant(Expression.Lambda(m).Compile().DynamicInvoke());
            switch (m.Expression.NodeType)
            {
                case System.Linq.Expressions.ExpressionType.MemberAccess:
                    {
                        
                        string memberName;
                        object val;
                        if (leftExp)
                        {
                            // For x.Birth.Value.Year with alias t: removing .Value gives
                            // x.Birth.Year, MemberNameFormat gives t.Birth.Year, and because Year
                            // is in _supportProperty the output is year(t.Birth). For
                            // x.Birth.Value, the owner's text x.Birth is used, giving t.Birth.
                            memberName = MemberNameFormat(m.Member.Name.Equals("Value") ? _nullTypeReg.Replace(m.Expression.ToString(), string.Empty) : _nullTypeReg.Replace(m.ToString(), string.Empty));
                            if (_supportProperty.ContainsKey(m.Member.Name))
                            {
                                text.AppendFormat("{0}({1})", _supportProperty[m.Member.Name], memberName.Replace(string.Concat(POINTER, m.Member.Name), string.Empty));
                            }
                            else
                            {
                                text.Append(memberName);
                            }
                        }
                        else
                        {
                            // On the value side a member chain is first evaluated, and only when
                            // GetObjVal yields null is the member written as a column name.
                            val = GetObjVal(m);
                            if (val != null)
                            {
                                return Expression.Constant(val);
                            }
                            memberName = MemberNameFormat(m.ToString());
                            text.Append(memberName);
                        }
                    }
                    break;
                case System.Linq.Expressions.ExpressionType.Constant:
                    {
                        // A member of a constant, such as a captured variable, is resolved by
                        // ConstantVisit and its translated expression returned; nothing is written
                        // to text.
                        var cval = new ConstantVisit(m.Expression, m.Member.Name);
                        return cval.TranslateExpression();
                    }
                case System.Linq.Expressions.ExpressionType.Parameter:
                default:
                    {
                        // Direct members of the parameter (x.Name) and any other owner kind are
                        // written as alias-qualified columns; _supportProperty is not applied
                        // here.
                        string memberName = MemberNameFormat(m.ToString());
                        text.Append(memberName);
                    }
                    break;
            }

            return m;
        }

        /// <summary>
        /// Maps .NET member names to the HQL function wrapped around the owning column; filled in
        /// the static constructor.
        /// </summary>
        private static readonly IDictionary<string, string> _supportProperty;


        /// <summary>
        /// Hands a call to the first registered visitor with the same method name whose
        /// DeclaringType is object or the method's declaring type; that visitor writes into text
        /// and Parameters. A call that no visitor accepts throws NotSupportMethodException.
        /// </summary>
        protected Expression MethodAccessHelper(MethodCallExpression m, StringBuilder text)
        {
            bool isMatchCall = false;
            foreach (IExtensionMethodCallVisit visit in _extensionMethodCallVisits)
            {

                if (visit.MethodName == m.Method.Name)
                {


                    if (visit.DeclaringType.Equals(typeof(object)) || visit.DeclaringType == m.Method.DeclaringType)
                    {
                        isMatchCall = true;
                        visit.MethodHandler(_ailasName, m, text, _parameters);
                        break;
                    }
                }
            }

            if (!isMatchCall)
            {
                throw new NotSupportMethodException(m.Method);
            }

            return m;
        }

        /// <summary>
        /// Translates one operand of the dumped predicate and substitutes the result for that
        /// operand's text in HqlContext. It depends on VisitBinary having written the full
        /// expression text first, and expStr is built the same way so that Replace can find it.
        /// Connective nodes are split, and each side is handled through Visit or recursion.
        /// </summary>
        protected virtual Expression BinaryAccessHelper(Expression exp)
        {
            // As seeded: a nested lambda's AndAlso/OrElse (a subquery's predicate) reads AND/OR there too.
            string expStr = exp.ToString().Replace(ANDALSO, AND).Replace(ORELSE, OR);
            StringBuilder hqlContext = new StringBuilder(expStr.Length);

            BinaryExpression binaryExp = exp as BinaryExpression;
            if (binaryExp != null)
            {
                // A leaf comparison, not an And or Or.
                if (!HasSubBinaryExpression(binaryExp))
                {
                    var unary = binaryExp.Left as UnaryExpression;
                    MemberExpression mu = binaryExp.Left as MemberExpression;
                    if (unary != null)
                    {
                        // Visiting a Convert on the left unwraps it to the member, so nullable and
                        // enum columns are handled like plain ones, while ConstantHelper still
                        // receives the original Left.
                        mu = Visit(unary) as MemberExpression;
                    }
                    var call = binaryExp.Left as MethodCallExpression;
                    var right = binaryExp.Right as ConstantExpression;
                    // A call compared with a bool or null constant; positive holds when a true
                    // call result satisfies the comparison. Contains(s) == true and != false are
                    // positive, while == false, != true and == null take the negated visitor.
                    if (call != null && right != null && (right.Value == null || right.Value is bool))
                    {
                        MethodCompareHelper(call, Equals(right.Value, true) == (exp.NodeType == System.Linq.Expressions.ExpressionType.Equal), hqlContext);
                        // Replace swaps every occurrence, so two identical leaf texts are
                        // rewritten together by the first translation.
                        _sb.Replace(expStr, hqlContext.ToString());
                    }
                    else if (mu != null)
                    {
                        // The column text is written first, then ConstantHelper appends the
                        // operator and value; node types other than the six comparisons leave
                        // operation empty.
                        MemberAccessHelper(mu, hqlContext, true);
                        string operation = string.Empty;

                        switch (exp.NodeType)
                        {
                            case System.Linq.Expressions.ExpressionType.Equal:
                                operation = EQ;
                                break;
                            case System.Linq.Expressions.ExpressionType.NotEqual:
                                operation = NOTEQ;
                                break;
                            case System.Linq.Expressions.ExpressionType.LessThan:
                                operation = LESSTHAN;
                                break;
                            case System.Linq.Expressions.ExpressionType.LessThanOrEqual:
                                operation = LESSTHANOREQ;
                                break;
                            case System.Linq.Expressions.ExpressionType.GreaterThan:
                                operation = GREATERTHAN;
                                break;
                            case System.Linq.Expressions.ExpressionType.GreaterThanOrEqual:
                                operation = GREATERTHANOREQ;
                                break;

                        }
                        ConstantHelper(operation, binaryExp.Left, binaryExp.Right, hqlContext);
                        _sb.Replace(expStr, hqlContext.ToString());
                    }
                }
                else if (!HasSubBinaryExpression(binaryExp.Left) && !HasSubBinaryExpression(binaryExp.Right))
                {
                    // Both sides are leaves, so VisitBinary, already started, translates each
                    // side.
                    Visit(binaryExp);
                }
                else
                {
                    // At least one side is itself a connective: the left goes through Visit, which
                    // splits it again in VisitBinary, and the right recurses here.
                    Visit(binaryExp.Left);
                    BinaryAccessHelper(binaryExp.Right);
                }
            }
            else if (exp is MethodCallExpression)
            {
                // A call standing alone as an operand, such as the Contains in x.A > 1 &&
                // x.Name.Contains(s).
                MethodAccessHelper(exp as MethodCallExpression, hqlContext);
                _sb.Replace(expStr, hqlContext.ToString());

            }
            else if (exp is MemberExpression)
            {
                // A member standing alone as an operand is written as its column, or evaluated, in
                // place of its text.
                MemberAccessHelper(exp as MemberExpression, hqlContext);
                _sb.Replace(expStr, hqlContext.ToString());
            }
            else if (exp.NodeType == System.Linq.Expressions.ExpressionType.Not && ((UnaryExpression)exp).Operand is MemberExpression)
            {
                NotMemberHelper((UnaryExpression)exp, hqlContext);
                _sb.Replace(expStr, hqlContext.ToString());
            }
            else if (exp.NodeType == System.Linq.Expressions.ExpressionType.Not && ((UnaryExpression)exp).Operand is MethodCallExpression)
            {
                // A negated call is translated by the visitor named Not plus the method name.
                MethodCompareHelper((MethodCallExpression)((UnaryExpression)exp).Operand, false, hqlContext);
                _sb.Replace(expStr, hqlContext.ToString());
            }
            else
            {
                Visit(exp);
            }
            return exp;
        }

        //处理可空值类型以及bool类型
        protected override Expression VisitUnary(UnaryExpression node)
        {
            // Handles conversions and negation. Apart from a negated member, a conversion or
            // negation of anything other than a call returns its operand, so callers see the
            // member or constant inside. For a call, the visitor named Not plus the method name is
            // used: if the predicate has already been dumped and contains the node's text, the
            // translation replaces that text, and otherwise it is appended to HqlContext. Other
            // unary kinds, and calls with no such visitor, throw TranslateException.
            if (node != null && (node.NodeType == System.Linq.Expressions.ExpressionType.Convert || node.NodeType == System.Linq.Expressions.ExpressionType.ConvertChecked || node.NodeType == System.Linq.Expressions.ExpressionType.Not || node.NodeType == System.Linq.Expressions.ExpressionType.NotEqual))
            {
                if (node.NodeType == System.Linq.Expressions.ExpressionType.Not && node.Operand is MemberExpression)
                {
                    // "!x.Flag" reads "alias.Flag = false".
                    NotMemberHelper(node, _sb);
                    return node;
                }
                if (node.Operand.NodeType != System.Linq.Expressions.ExpressionType.Call)
                {
                    return node.Operand;
                }
                MethodCallExpression call = node.Operand as MethodCallExpression;

                const string NOT = "Not";

                IExtensionMethodCallVisit callVisit = _extensionMethodCallVisits
                    .Where(ecall => ecall.MethodName.Equals(NOT + call.Method.Name)).FirstOrDefault();

                if(callVisit!=null){
                    // Built the same way as the dumped text so that the Contains check and Replace
                    // can match it.
                    string nodeText = node.ToString().Replace(ANDALSO, AND).Replace(ORELSE, OR);
                    if (_binaryStart && _sb.ToString().Contains(nodeText))
                    {
                        StringBuilder text = new StringBuilder();
                        var result = callVisit.MethodHandler(_ailasName, call, text, _parameters);
                        _sb.Replace(nodeText, text.ToString());
                        return result;
                    }
                    return callVisit.MethodHandler(_ailasName, call, _sb, _parameters);
                }

            }
            throw new TranslateException(node);
        }

        /// <summary>
        /// Follows members and conversions down to the root and returns the lambda parameter found
        /// there, or null when the chain ends in a constant, call or anything else. For example,
        /// Convert(y.Order.Id) gives y.
        /// </summary>
        private static ParameterExpression RootParameter(Expression e)
        {
            while (e is MemberExpression || e is UnaryExpression)
            {
                e = e is MemberExpression ? ((MemberExpression)e).Expression : ((UnaryExpression)e).Operand;
            }
            return e as ParameterExpression;
        }

        /// <summary>
        /// A call compared with true/false/null (IsNullOrEmpty(x.A) == false, q.SingleOrDefault(...) == null)
        /// reads as the call or, through its "Not" visitor, as its negation.
        /// </summary>
        private void MethodCompareHelper(MethodCallExpression call, bool positive, StringBuilder text)
        {
            if (positive)
            {
                MethodAccessHelper(call, text);
                return;
            }
            IExtensionMethodCallVisit callVisit = _extensionMethodCallVisits.Where(ecall => ecall.MethodName.Equals("Not" + call.Method.Name)).FirstOrDefault();
            // Without a negated visitor there is no negated form, so the call is rejected rather
            // than translated positively.
            if (callVisit == null)
            {
                throw new NotSupportMethodException(call.Method);
            }
            callVisit.MethodHandler(_ailasName, call, text, _parameters);
        }

        /// <summary>
        /// Writes "column = :k" with Parameters[k] = false; false is bound as a parameter rather
        /// than inlined, and k is derived from the member name like other values.
        /// </summary>
        private void NotMemberHelper(UnaryExpression node, StringBuilder text)
        {
            var member = (MemberExpression)node.Operand;
            MemberAccessHelper(member, text, true);
            text.Append(EQ);
            string name = Utils.SameParameterNameHelper(member.Member.Name, _parameters);
            _parameters[name] = false;
            text.AppendFormat(PARAMETERFORMAT, name);
        }

        /// <summary>
        /// A call reached directly, such as a predicate that is only x.Name.StartsWith(s), is
        /// translated straight into HqlContext.
        /// </summary>
        protected override Expression VisitMethodCall(MethodCallExpression m)
        {

            MethodAccessHelper(m, _sb);
            return m;
        }

        /// <summary>
        /// The first binary node visited writes the whole expression text, for example ((x.Age &gt;
        /// 5) AND (x.Name == "a")), and every later step replaces pieces of it. So (x.Age &gt; 5)
        /// becomes t.Age &gt; :k1, and the result reads (t.Age &gt; :k1 AND t.Name = :k2). The
        /// connective words and outer parentheses stay from the dumped text.
        /// </summary>
        protected override Expression VisitBinary(BinaryExpression b)
        {

            if (!_binaryStart)
            {
                _sb.Append(b);
                _sb.Replace(ANDALSO, AND).Replace(ORELSE, OR);
                _binaryStart = true;
            }
            if (!HasSubBinaryExpression(b))
            {
                BinaryAccessHelper(b);
            }
            else
            {
                BinaryAccessHelper(b.Left);
                BinaryAccessHelper(b.Right);
            }
            return b;
        }

        protected override Expression VisitConstant(ConstantExpression c)
        {
            // Constants are handed to ConstantVisit, and its result replaces the node.
            return new ConstantVisit(c).TranslateExpression();
        }

        protected override Expression VisitMember(MemberExpression m)
        {
            // A member visited on its own is written to HqlContext as a value-side member.
            return MemberAccessHelper(m, _sb);
        }

        /// <summary>
        /// Builds a select list from a new-expression projection: distinct member and conditional
        /// arguments become alias-qualified names, joined by commas and inserted at the start of
        /// HqlContext. For example, new { x.Name, x.Age } with alias t yields "t.Name,t.Age " ahead
        /// of any existing text.
        /// </summary>
        protected override Expression VisitNew(NewExpression nex)
        {
            ReadOnlyCollection<Expression> args = nex.Arguments;
            StringBuilder sb = new StringBuilder(50);
            HashSet<string> cache = new HashSet<string>();
            string memberName = string.Empty;

            foreach (Expression exp in args)
            {
                if (exp is ConditionalExpression)
                {
                    // A conditional argument is reduced through VisitConditional to the expression
                    // from Utils.GetConditionalMemberName, whose text is used as the name.
                    memberName = Visit(exp).ToString();
                }
                else if (exp is MemberExpression)
                {
                    memberName = exp.ToString();
                }
                // Arguments of other kinds keep the previous name, which the set rejects as a
                // repeat, so they add nothing.
                if (!string.IsNullOrEmpty(memberName) && cache.Add(memberName))
                {

                    sb.AppendFormat(FIELDFORMAT, MemberNameFormat(memberName));
                }
            }
            if (sb.Length > 0)
            {
                cache.Clear();
                //去掉最后那个逗号
                _sb.Insert(0, sb.Remove(sb.Length - 1, 1).Append(" "));
            }
            return nex;
        }

        protected override Expression VisitConditional(ConditionalExpression c)
        {
            return Utils.GetConditionalMemberName(c);
        }

        private bool HasSubBinaryExpression(Expression expression)
        {
            // True only for the logical connectives And, AndAlso, Or and OrElse; comparisons and
            // calls are leaves, and null is not a connective.
            return expression != null && (expression.NodeType == System.Linq.Expressions.ExpressionType.Or || expression.NodeType == System.Linq.Expressions.ExpressionType.OrElse
                || expression.NodeType == System.Linq.Expressions.ExpressionType.And || expression.NodeType == System.Linq.Expressions.ExpressionType.AndAlso);
        }




        /// <summary>
        /// 获得成员名，格式：_aliasName + "." + memberName
        /// </summary>
        /// <param name="memberName"></param>
        /// <returns></returns>
        protected virtual string MemberNameFormat(string memberName)
        {
            // Splits on dots and drops the leading lambda parameter. With alias t: Name becomes
            // t.Name, x.Name becomes t.Name, and x.Dept.Name becomes t.Dept.Name, while longer
            // chains are returned unchanged. Without an alias, x.Name becomes just Name.
            string[] parms = memberName.Split(new[] { POINTER[0] });
            var length = parms.Length;
            if (length.Equals(1))
            {
                if (!string.IsNullOrEmpty(_ailasName))
                {
                    return _ailasName + POINTER + memberName;
                }
                return memberName;
            }
            length = parms.Length;
            if (length.Equals(2))
            {
                if (!string.IsNullOrEmpty(_ailasName))
                {
                    return _ailasName + POINTER + parms[1];
                }
                return parms[1];
            }
            if (parms.Length.Equals(3))
            {
                return string.Format("{0}{1}{2}{1}{3}", _ailasName, POINTER, parms[1], parms[2]);
            }
            return memberName;

        }
    }
}
