using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Brivenex.QDF.Core.TypeExtensions;
using NHibernate.Transform;

namespace Brivenex.QDF.LinqToHqlProvider.Transform
{
    /// <summary>
    /// 把投影的一行（Select(x => new {...}) 的各列）交给New表达式的构造函数，列值转换成参数类型
    /// </summary>
    public class TypeSafeConstructorMemberInitResultTransformer : IResultTransformer
    {
        private readonly NewExpression _nex;
        /// <summary> 每个构造参数对应的列序号，-1表示不取列 </summary>
        private readonly int[] _columnIndexes;

        public TypeSafeConstructorMemberInitResultTransformer(NewExpression nex)
        {
            _nex = nex;
            _columnIndexes = new int[nex.Arguments.Count];
            // 列与QueryVisitBase.VisitNew一致：按成员文本去重后的顺序
            var columns = new List<string>();
            for (int i = 0; i < nex.Arguments.Count; i++)
            {
                Expression arg = nex.Arguments[i];
                string member = arg is ConditionalExpression ? Utils.GetConditionalMemberName((ConditionalExpression)arg).ToString()
                    : arg is MemberExpression ? arg.ToString() : null;
                if (member != null && !columns.Contains(member))
                {
                    columns.Add(member);
                }
                _columnIndexes[i] = member == null ? -1 : columns.IndexOf(member);
            }
        }

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            ParameterInfo[] parameters = _nex.Constructor.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                int index = _columnIndexes[i];
                args[i] = ChangeType(index < 0 || index >= tuple.Length ? null : tuple[index], parameters[i].ParameterType);
            }
            return _nex.Constructor.Invoke(args);
        }

        public IList TransformList(IList collection)
        {
            return collection;
        }

        private static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value == null && type.IsValueType && !type.IsNullableType() ? Activator.CreateInstance(type) : value;
            }
            Type target = type.IsNullableType() ? Nullable.GetUnderlyingType(type) : type;
            return target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target);
        }
    }
}
