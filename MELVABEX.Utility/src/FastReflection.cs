using System;
using System.Linq.Expressions;
using System.Reflection;

namespace MELVABEX.Utility
{
    public interface IFastReflectionFactory<TKey, TValue>
    {
        TValue Create(TKey key);
    }

    public interface IFieldAccessor
    {
        object GetValue(object instance);
    }

    /// <summary>
    /// 字段访问器：编译好的取值委托
    /// </summary>
    public class FieldAccessor : IFieldAccessor
    {
        private readonly Func<object, object> getter;

        public FieldAccessor(FieldInfo fieldInfo)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var target = fieldInfo.IsStatic ? null : Expression.Convert(instance, fieldInfo.DeclaringType);
            var field = Expression.Field(target, fieldInfo);
            getter = Expression.Lambda<Func<object, object>>(Expression.Convert(field, typeof(object)), instance).Compile();
        }

        public object GetValue(object instance)
        {
            return getter(instance);
        }
    }

    /// <summary>
    /// 属性访问器：编译好的取值/赋值委托
    /// </summary>
    public class PropertyAccessor
    {
        private readonly Func<object, object> getter;
        private readonly Action<object, object> setter;

        public PropertyAccessor(PropertyInfo propertyInfo)
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var value = Expression.Parameter(typeof(object), "value");
            var target = Expression.Convert(instance, propertyInfo.DeclaringType);
            var property = Expression.Property(target, propertyInfo);
            if (propertyInfo.CanRead)
            {
                getter = Expression.Lambda<Func<object, object>>(Expression.Convert(property, typeof(object)), instance).Compile();
            }
            if (propertyInfo.CanWrite)
            {
                var assign = Expression.Assign(property, Expression.Convert(value, propertyInfo.PropertyType));
                setter = Expression.Lambda<Action<object, object>>(assign, instance, value).Compile();
            }
        }

        public object GetValue(object instance)
        {
            return getter(instance);
        }

        public void SetValue(object instance, object value)
        {
            setter(instance, value);
        }
    }

    public class PropertyAccessorCache : FastReflectionCache<PropertyInfo, PropertyAccessor>
    {
        protected override PropertyAccessor Create(PropertyInfo key)
        {
            return new PropertyAccessor(key);
        }
    }

    public static class FastReflectionFactories
    {
        public static readonly IFastReflectionFactory<FieldInfo, IFieldAccessor> FieldAccessorFactory = new FieldAccessorFactory();
    }

    public static class FastReflectionExtensions
    {
        private static readonly PropertyAccessorCache propertyAccessors = new PropertyAccessorCache();

        public static object FastGetValue(this PropertyInfo propertyInfo, object instance)
        {
            return propertyAccessors.Get(propertyInfo).GetValue(instance);
        }

        public static void FastSetValue(this PropertyInfo propertyInfo, object instance, object value)
        {
            propertyAccessors.Get(propertyInfo).SetValue(instance, value);
        }
    }
}
