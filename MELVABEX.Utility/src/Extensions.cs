/*
 * Extension helpers for lenient string-to-number parsing, MD5 hashing through FormsAuthentication,
 * JSON round-tripping with Json.NET, reflection-based property reads and writes, and copying data
 * from DataRows, DataTables, dictionaries or other objects into typed instances, plus weekday
 * names. ToList hands each row to Parse<T>(DataRow), which in turn calls SetPropertyValue once per
 * column. A column is copied only when its name matches a public property name exactly. ChWeek
 * reads the static chWeek array by DayOfWeek index.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Reflection;
using Newtonsoft.Json;
using System.Linq.Expressions;
using System.Web.Security;

namespace MELVABEX.Utility
{
    public static class Extensions
    {
        #region 基础扩展

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static int ToInt(this string val)
        {
            int returnNum = 0;

            // TryParse leaves returnNum at 0 on failure, so null, empty, non-numeric or
            // out-of-range input such as "2147483648" all yield 0, which cannot be told apart from
            // a real "0".
            int.TryParse(val, out returnNum);

            return returnNum;
        }
        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static long ToLong(this string val)
        {
            long returnNum = 0;

            // Same rule as ToInt: "9223372036854775808" overflows long and comes back as 0.
            long.TryParse(val, out returnNum);

            return returnNum;
        }
        /// <summary>
        /// Md5 32加密
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToMD5(this string val)
        {
            // The result is the 32-character uppercase hexadecimal digest, so compare it to
            // lowercase hashes without regard to case.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(val, "MD5");
        }
        /// <summary>
        /// 对象转换JSON字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToJson(this object value)
        {
            // Uses Json.NET's default settings; a null value serializes to the text null.
            return JsonConvert.SerializeObject(value);
        }
        /// <summary>
        /// Json转换为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        public static T JsonToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        #endregion
        #region 类型转换扩展 

        /// <summary>
        /// 获得对象属性值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obje"></param>
        /// <param name="t"></param>
        /// <param name="propertyName">属性名称</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetPropertyValue<T>(this object obje, T t, string propertyName)
        {
            // The value is always read from t, never from the extended object; a null t gives
            // null.
            if (t == null)
                return null;

            #region 建立类型
            // The runtime type is used rather than T, so properties declared on a derived type are
            // still found when T is a base type or object.
            var type = t.GetType();

            // Lookup is case-sensitive and covers public properties only; an unknown name returns
            // null.
            var propertyInfo = type.GetProperty(propertyName);

            if (propertyInfo == null)
                return null;

            // Value types are read by plain reflection and skip the compiled-expression path
            // below.
            if (type.IsValueType)
                return propertyInfo.GetValue(t, null);

            #endregion

            var orin = Expression.Parameter(typeof(T), "orin"); //参数类型

            // The parameter is cast from T to the runtime type first, because the property may
            // exist only on that more derived type.
            var member = Expression.Property(Expression.Convert(orin, type), propertyInfo);
            // Boxing to object lets value-typed properties fit the Func<T, dynamic> signature.
            var convert = Expression.Convert(member, typeof(object));

            var func = Expression.Lambda<Func<T, dynamic>>(convert, orin).Compile();

            return func.Invoke(t);
        }
        /// <summary>
        /// 给对象属性赋值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="t"></param>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPropertyValue<T>(this object obj, T t, string propertyName, object value)
        {
            if (t == null)
                return;

            var type = t.GetType();

            var propertyInfo = type.GetProperty(propertyName);

            if (propertyInfo == null)
                return;

            // Database nulls arrive as DBNull and are written as null.
            if (value == System.DBNull.Value)
            {
                propertyInfo.SetValue(t, null, null);
                return;
            }

            // Nullable wrappers are unwrapped so conversion targets the underlying type; for
            // example, a long 5 bound for an int? property gives targetType int, and ChangeType
            // turns it into 5.
            var targetType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
            if (value != null && !targetType.IsInstanceOfType(value))
                value = targetType.IsEnum ? Enum.ToObject(targetType, value) : Convert.ChangeType(value, targetType);

            propertyInfo.SetValue(t, value, null);
        }
        /// <summary>
        /// datatable转list
        /// 通过泛型和反射的方式给类动态添加属性并赋值，     
        /// 其中包括了私有属性。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<T> ToList<T>(this DataTable dt) where T : new()
        {
            // Produces one T per row in row order; an empty table yields an empty list.
            var returnList = new List<T>();

            foreach (DataRow dr in dt.Rows)
            {
                returnList.Add(dr.Parse<T>());
            }

            return returnList;
        }
        /// <summary>
        /// dbdatarow转换为指定类型的实例
        /// 通过泛型和反射的方式给类动态添加属性并赋值，     
        /// 其中包括了私有属性。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Parse<T>(this DataRow dr) where T : new()
        {
            #region 建立类型

            var type = typeof(T);

            var dt = dr.Table;

            #endregion

            // A reference type with no public properties is filled as an ExpandoObject with one
            // entry per column; the cast to T succeeds only when T can hold that object, such as
            // object or ExpandoObject.
            if (!type.IsValueType && type.GetProperties().Length == 0)
            {
                dynamic t = new ExpandoObject();

                var expendoDict = t as IDictionary<string, dynamic>;

                foreach (DataColumn column in dt.Columns)
                {
                    // Column values are stored unconverted, so nulls remain DBNull here.
                    expendoDict.Add(column.ColumnName, (dynamic)dr[column.ColumnName]);
                }

                return (T)t;
            }
            else
            {
                // Otherwise each column is offered to SetPropertyValue, which silently skips
                // columns that have no matching property.
                T t = new T();

                foreach (DataColumn column in dt.Columns)
                {
                    t.SetPropertyValue<T>(t, column.ColumnName, dr[column.ColumnName]);
                }

                return t;
            }
        }
        /// <summary>
        /// 字典转换为实体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T Parse<T>(this Dictionary<string, object> dc) where T : new()
        {
            var model = new T();
            // Only the public properties of the new instance are considered, matched by exact,
            // case-sensitive name.
            var ms = model.GetType().GetProperties();
            foreach (var node in dc)
            {
                // Null entries are skipped, so the property keeps its default.
                if (node.Value == null) continue;
                var mi = ms.FirstOrDefault(m => m.Name == node.Key);
                // Read-only properties are ignored.
                if (mi != null && mi.CanWrite)
                {
                    try
                    {
                        // An exact type match is assigned directly; otherwise ChangeType converts,
                        // for example "12" into 12 for an int property. A failure, such as a
                        // nullable or enum target, is swallowed by the catch and leaves the
                        // default, so one bad entry does not stop the rest.
                        if (mi.PropertyType == node.Value.GetType())
                            mi.SetValue(model, node.Value, null);
                        else
                            mi.SetValue(model, Convert.ChangeType(node.Value, mi.PropertyType), null);
                    }
                    catch { }
                }
            }

            return model;
        }
        /// <summary>
        /// 给对象赋值
        /// </summary>
        /// <param name="obj">目标对象</param>
        /// <param name="from">数据来源对象</param>
        /// <param name="ignoreNull">是否应忽略数据来源对象字段值为null的字段</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtendValue(this object obj, object from, bool ignoreNull = false)
        {
            // Both obj and from must be non-null, since GetType is called on each.
            var objType = obj.GetType();
            var fromType = from.GetType();

            var objProperties = objType.GetProperties();

            // Walks the target's public properties and looks up a same-named property on the
            // source, whatever its type.
            for (var i = 0; i < objProperties.Length; i++)
            {
                var objProperty = objProperties[i];

                var fromProperty = fromType.GetProperty(objProperty.Name);

                if (fromProperty != null)
                {
                    try
                    {
                        var value = fromProperty.GetValue(from, null);

                        // With ignoreNull set, a null source value leaves the target's current
                        // value in place.
                        if (value == null && ignoreNull)
                            continue;


                        // No conversion is done; a type mismatch or read-only target throws, and
                        // the catch skips just that property.
                        objProperty.SetValue(obj, value, null);
                    }
                    catch
                    { }
                }
            }
        }

        #endregion

        /// <summary>
        /// 获得今天是星期几
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ChWeek(this DateTime dt)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6, matching the array order; a
            // Wednesday gives index 3.
            var dayIndex = (int)dt.DayOfWeek;

            return chWeek[dayIndex];
        }
        /// <summary>
        /// 日期名称
        /// </summary>
        private static string[] chWeek = new[] {
            "周日",
            "周一",
            "周二",
            "周三",
            "周四",
            "周五",
            "周六"
        };
    }
}
