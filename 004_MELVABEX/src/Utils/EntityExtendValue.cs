using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Brivenex.QDF.IDAL;

namespace MELVABEX.Models.Entity
{
    /// <summary>
    /// 按属性名给实体设值（记下设过的属性），把设过的值更新到另一条记录；用户的扩展档案（默认的一条）取值、设值
    /// </summary>
    public static class EntityExtendValue
    {
        private static readonly ConditionalWeakTable<object, HashSet<string>> setNames = new ConditionalWeakTable<object, HashSet<string>>();

        public static T ExtendValue<T>(this T obj, string name, object value)
        {
            PropertyInfo prop = obj.GetType().GetProperty(name);
            prop.SetValue(obj, ChangeType(value, prop.PropertyType));
            setNames.GetOrCreateValue(obj).Add(name);
            return obj;
        }

        /// <summary>只把 changes 上设过的属性写到 target 并保存；changes 是请求绑定的实体（没有设过的属性）时写它的非空值</summary>
        public static void Update<T>(this IRepository repository, T changes, T target)
        {
            HashSet<string> names;
            if (setNames.TryGetValue(changes, out names))
                foreach (var name in names)
                    target.ExtendValue(name, changes.GetType().GetProperty(name).GetValue(changes));
            else
                MELVABEX.Utility.Extensions.ExtendValue(target, changes, true);
            repository.Update(target);
        }

        public static void ExtendValue<TExt>(this User user, Expression<Func<TExt, object>> prop, object value)
        {
            TExt ext = DefaultExtension<TExt>(user);
            ext.ExtendValue(MemberName(prop.Body), value);
            ((Basic<long>)(object)ext).Update();
        }

        public static TValue ExtendValue<TExt, TValue>(this User user, Expression<Func<TExt, TValue>> prop)
        {
            TExt ext = DefaultExtension<TExt>(user);
            return ext == null ? default(TValue) : prop.Compile()(ext);
        }

        /// <summary>用户名下 TExt 列表里 IsDefault 的一条（没有就第一条）</summary>
        private static TExt DefaultExtension<TExt>(User user)
        {
            var list = typeof(User).GetProperties().Where(p => typeof(IEnumerable<TExt>).IsAssignableFrom(p.PropertyType))
                .Select(p => (IEnumerable<TExt>)p.GetValue(user)).FirstOrDefault(l => l != null) ?? new TExt[0];
            PropertyInfo isDefault = typeof(TExt).GetProperty("IsDefault");
            return list.OrderByDescending(e => isDefault != null && (bool)isDefault.GetValue(e)).FirstOrDefault();
        }

        private static string MemberName(Expression body)
        {
            var unary = body as UnaryExpression;
            return ((MemberExpression)(unary != null ? unary.Operand : body)).Member.Name;
        }

        private static object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value)) return value;
            if (value is string && (string)value == "" && target != typeof(string)) return null;
            return Convert.ChangeType(value, target);
        }
    }

    public static class StringDotExtension
    {
        /// <summary>最后一个点之后的部分（附件的类型）</summary>
        public static string SubstringByDot(this string text)
        {
            return text.Substring(text.LastIndexOf('.') + 1);
        }
    }
}
