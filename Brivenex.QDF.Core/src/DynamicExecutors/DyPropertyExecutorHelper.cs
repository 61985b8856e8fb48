/*
 * Extension methods that read and write a property through a DynamicMethodExecutor built on the
 * property's getter or setter, converting incoming values with ConversionHelper.ChangeType first.
 */
using System;
using System.Reflection;
using Brivenex.QDF.Core.Conversion;

namespace Brivenex.QDF.Core.DynamicExecutors
{
    /// <summary>
    /// 提供对某对象的属性进行动态获取和赋值操作的功能。
    /// </summary>
    public static class DyPropertyExecutorHelper
    {
         const string INVALIDCASTEXCEPTION="无法正确的将属性: {0}转换成: {1}";
         /// <summary>
        /// 创建一个可以执行指定属性的动态方法
        /// 属性将会执行获取属性的方法还是设置属性方法，依赖于methodInfo参数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="methodInfo"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static DynamicMethodExecutor Get<T>(MethodInfo methodInfo, T entity)
        {

            // The executor is bound to the instance, so a null target is rejected here before any
            // method is built.
            if (entity == null) { throw new ArgumentNullException("entity"); }
            return new DynamicMethodExecutor(entity, methodInfo);
        }

        /// <summary>
        /// 动态获取属性的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="pInfo"></param>
        /// <returns></returns>
        public static Object GetPropertyVal(this Object obj, PropertyInfo pInfo)
        {
            // Passes null as the argument because a getter takes none; a property without a public
            // getter gives a null MethodInfo here.
            return Get(pInfo.GetGetMethod(), obj).Execute(null);
        }
        /// <summary>
        /// 动态设置属性的值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="pInfo"></param>
        /// <param name="value"></param>
        public static void SetPropertyVal(this Object obj, PropertyInfo pInfo, object value)
        {
            DynamicMethodExecutor dmethod = null;
            try
            {
                dmethod = Get(pInfo.GetSetMethod(), obj);
                // The value is converted to the property type before the setter runs, so for
                // example the string "5" can be assigned to an int property.
                dmethod.Execute(ConversionHelper.ChangeType(value, pInfo.PropertyType));
            }
            catch (InvalidCastException)
            {
                // The rethrown message names the property and the value that failed, replacing the
                // inner exception details.
                throw new InvalidCastException(String.Format(INVALIDCASTEXCEPTION,pInfo.Name,value));
            }
            catch (NullReferenceException) when (value == null && pInfo.PropertyType.IsValueType) { }
        }
    }
}
