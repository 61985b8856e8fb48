/*
 * Turns a controller's reply into a JSON envelope with Result, Code, Message and Data, and writes
 * it to the HTTP response. ExecuteResult builds the root object and hands Data to CreateObj, which
 * walks the value recursively. Atomic values become JSON values and dictionaries become objects.
 * Collections become arrays through the two ParseEnumerable overloads, types implementing an
 * interface named IPagers become an object holding a Source array, and other objects are read
 * property by property via reflection. At each step one of four events lets subscribers replace or
 * drop output by setting Handled, and ParseProp is subscribed at execution time to drop Repository
 * properties and strip User objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Mvc;
using System.Collections;
using Newtonsoft.Json;
using System.Reflection;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using MELVABEX.Models.Exceptions;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Action结果处理基类
    /// 继承此类
    /// 订阅解析事件处理实体类的Json返回类型
    /// </summary>
    public class SysActionResult2 : ActionResult
    {
        #region 静态字段
        //内容返回类型
        public readonly static string CONTENTTYPE = "application/json";
        //返回标志
        public readonly static string RESULT = "Result";
        //返回消息
        public readonly static string MESSAGE = "Message";
        //返回代码
        public readonly static string CODE = "Code";
        //附加数据
        public readonly static string DATA = "Data";
        //分页对象的数据源属性名
        private readonly static string SOURCE = "Source";
        //数据属性名
        private readonly static string DATAPROP = "Data";
        //优化用：PAGERS判断接口名
        private readonly static string IPAGERSINTERFACE = "IPagers";
        //不解析的属性名
        private readonly static string REPOSITORY = "Repository";
        //用于格式化Json时间的格式字符串
        public readonly static string DEFAULTDATEFORMAT = "yyyy-MM-dd HH:mm:ss";
        #endregion 静态字段

        #region 字段
        //解析实体事件
        private EventHandler<ParseEntityEventArgs> parseEntityEvent;
        //解析数组事件
        private EventHandler<ParseArrayEventArgs> parseArrayEvent;
        //解析数组实体事件
        private EventHandler<ParseArrayEntityEventArgs> parseArrayEntityEvent;
        //解析属性事件
        private EventHandler<ParsePropEventArgs> parsePropEvent;
        //返回结果（是否成功）
        private bool result;
        //返回消息
        private string message;
        //返回代码
        private string code;
        //附加数据 根据此数据得出RESULT DATA
        private object data;
        //Json序列化
        private JsonSerializer jsonSerializer;
        #endregion 字段

        #region 属性
        /// <summary>
        /// 返回结果（是否成功）
        /// </summary>
        public bool Result { get => result; set => result = value; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string Message { get => message; set => message = value; }
        /// <summary>
        /// 附加数据 根据此数据得出RESULT DATA
        /// </summary>
        public object Data { get => data; set => data = value; }
        /// <summary>
        /// 返回代码
        /// </summary>
        public string Code { get => code; set => code = value; }
        /// <summary>
        /// Json序列化
        /// </summary>
        [JsonIgnore]
        public JsonSerializer JsonSerializer { get => jsonSerializer; set => jsonSerializer = value; }
        /// <summary>
        /// 解析实体事件
        /// </summary>
        public event EventHandler<ParseEntityEventArgs> OnParseEntity
        {
            // Lock-free subscribe: read the current delegate, build a combined copy, and store it
            // only if the field still holds what was read. If another thread swapped it in
            // between, CompareExchange returns that newer value and the loop retries with it, so
            // no concurrent subscription is lost.
            add
            {
                EventHandler<ParseEntityEventArgs> custom = this.parseEntityEvent;
                EventHandler<ParseEntityEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParseEntityEventArgs> value2 = (EventHandler<ParseEntityEventArgs>)Delegate.Combine(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParseEntityEventArgs>>(ref this.parseEntityEvent, value2, handler);
                }
                while (custom != handler);
            }
            // Unsubscribe uses the same compare-and-retry loop with Delegate.Remove; removing a
            // handler that was never added leaves the list as it was.
            remove
            {
                EventHandler<ParseEntityEventArgs> custom = this.parseEntityEvent;
                EventHandler<ParseEntityEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParseEntityEventArgs> value2 = (EventHandler<ParseEntityEventArgs>)Delegate.Remove(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParseEntityEventArgs>>(ref this.parseEntityEvent, value2, handler);
                }
                while (custom != handler);
            }
        }
        /// <summary>
        /// 解析数组事件
        /// </summary>
        public event EventHandler<ParseArrayEventArgs> OnParseArray
        {
            // Same compare-and-retry loop as OnParseEntity, applied to the array event field.
            add
            {
                EventHandler<ParseArrayEventArgs> custom = this.parseArrayEvent;
                EventHandler<ParseArrayEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParseArrayEventArgs> value2 = (EventHandler<ParseArrayEventArgs>)Delegate.Combine(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParseArrayEventArgs>>(ref this.parseArrayEvent, value2, handler);
                }
                while (custom != handler);
            }
            remove
            {
                EventHandler<ParseArrayEventArgs> custom = this.parseArrayEvent;
                EventHandler<ParseArrayEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParseArrayEventArgs> value2 = (EventHandler<ParseArrayEventArgs>)Delegate.Remove(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParseArrayEventArgs>>(ref this.parseArrayEvent, value2, handler);
                }
                while (custom != handler);
            }
        }
        /// <summary>
        /// 解析数组实体事件
        /// </summary>
        public event EventHandler<ParseArrayEntityEventArgs> OnParseArrayEntity
        {
            // Same compare-and-retry loop, applied to the array-entity event field.
            add
            {
                EventHandler<ParseArrayEntityEventArgs> custom = this.parseArrayEntityEvent;
                EventHandler<ParseArrayEntityEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParseArrayEntityEventArgs> value2 = (EventHandler<ParseArrayEntityEventArgs>)Delegate.Combine(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParseArrayEntityEventArgs>>(ref this.parseArrayEntityEvent, value2, handler);
                }
                while (custom != handler);
            }
            remove
            {
                EventHandler<ParseArrayEntityEventArgs> custom = this.parseArrayEntityEvent;
                EventHandler<ParseArrayEntityEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParseArrayEntityEventArgs> value2 = (EventHandler<ParseArrayEntityEventArgs>)Delegate.Remove(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParseArrayEntityEventArgs>>(ref this.parseArrayEntityEvent, value2, handler);
                }
                while (custom != handler);
            }
        }
        /// <summary>
        /// 解析属性事件
        /// </summary>
        public event EventHandler<ParsePropEventArgs> OnParseProp
        {
            // Same compare-and-retry loop, applied to the property event field.
            add
            {
                EventHandler<ParsePropEventArgs> custom = this.parsePropEvent;
                EventHandler<ParsePropEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParsePropEventArgs> value2 = (EventHandler<ParsePropEventArgs>)Delegate.Combine(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParsePropEventArgs>>(ref this.parsePropEvent, value2, handler);
                }
                while (custom != handler);
            }
            remove
            {
                EventHandler<ParsePropEventArgs> custom = this.parsePropEvent;
                EventHandler<ParsePropEventArgs> handler;
                do
                {
                    handler = custom;
                    EventHandler<ParsePropEventArgs> value2 = (EventHandler<ParsePropEventArgs>)Delegate.Remove(handler, value);
                    custom = System.Threading.Interlocked.CompareExchange<EventHandler<ParsePropEventArgs>>(ref this.parsePropEvent, value2, handler);
                }
                while (custom != handler);
            }
        }
        #endregion 属性

        #region 构造器
        /// <summary>
        /// Each instance gets its own serializer with one IsoDateTimeConverter, which the GetValue
        /// methods use to turn dates into DEFAULTDATEFORMAT text; assigning a different
        /// JsonSerializer later changes which converters apply.
        /// </summary>
        public SysActionResult2() {
            JsonSerializer = new JsonSerializer();
            JsonSerializer.Converters.Add(new IsoDateTimeConverter() { DateTimeFormat = DEFAULTDATEFORMAT });
        }
        #endregion 构造器

        #region 触发事件方法
        /// <summary>
        /// The four Set methods raise their events during the parse steps below and are protected
        /// so a subclass can raise them too; with no subscribers they do nothing.
        /// </summary>
        protected void SetParseArray(ParseArrayEventArgs args)
        {
            if (parseArrayEvent != null) this.parseArrayEvent(this, args);
        }

        protected void SetParseArrayEntity(ParseArrayEntityEventArgs args)
        {
            if (parseArrayEntityEvent != null) this.parseArrayEntityEvent(this, args);
        }

        protected void SetParseEntity(ParseEntityEventArgs args)
        {
            if (parseEntityEvent != null) this.parseEntityEvent(this, args);
        }

        protected void SetParseProp(ParsePropEventArgs args)
        {
            if (parsePropEvent != null) this.parsePropEvent(this, args);
        }
        #endregion 触发事件方法

        #region 解析分发方法
        /// <summary>
        /// ExecuteResult subscribes this after any handlers the caller added, so those run first
        /// and a value they mark Handled is left alone here.
        /// </summary>
        private void ParseProp(Object sender, ParsePropEventArgs args)
        {
            //自定义值优先
            if (args.Handled) return;
            // Marking a property named Repository as handled makes CreateObj return false before
            // writing anything, so that property is left out of the JSON whatever its value.
            if (args.PropName.Equals(REPOSITORY)) {
                args.Handled = true;
                return;
            }
            // A User value under any property name, or a property named USER_PROPERTY, is altered. The User object itself is
            // changed in place, so the blanked password and cleared links stay cleared on that
            // instance after the reply is written.
            if (!args.PropName.Equals("USER_PROPERTY") && !(args.Val is User)) return;
            // A value under USER_PROPERTY that is null or not a User passes the name check but is
            // left untouched by this return and the next.
            if (args.Val == null) return;
            User o = args.Val as User;
            if (o == null) return;
            // Because this runs before CreateObj reads the object's properties, the walk sees the
            // cleared fields: Password is written as an empty string, and the nulled links are
            // also written as empty strings, since CreateObj turns null into "".
            o.Password = "";
            o.Role = null;
            o.Roles = null;
            o.Group = null;
            o.AddBy = null;
        }

        /// <summary>
        /// 解析分页接口
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private bool ParsePagers(IEnumerable source, JObject wrapper,
            String propName, JObject parentWrapper, Object parentData)
        {
            // Returning false sends the caller, ParseEnumerable, on to ordinary array handling.
            if (source == null) return false;
            Type type = source.GetType();
            // Detection is by interface name only, so a type implementing any interface called
            // IPagers counts as a pager.
            if (type.GetInterface(IPAGERSINTERFACE) == null) return false;
            // 是分页列表
            JObject obj = new JObject();
            ParseEntityEventArgs args = new ParseEntityEventArgs(source, obj, propName, null);
            SetParseEntity(args);
            // If a subscriber handles the pager as an entity, this returns false before anything
            // is added, and the caller then writes the same value as an ordinary array rather than
            // skipping it.
            if (args.Handled) return false;
            // The pager becomes an object under propName, not an array; its own enumeration is
            // never used, only its public properties.
            wrapper.Add(new JProperty(propName, obj));
            //分页类型——分页对象用对象包装 Source用数组包装
            foreach (PropertyInfo pi in type.GetProperties())
            {
                Object val = pi.GetValue(source, null);
                // Source is expanded as an array inside the pager object, so a pager with Source
                // and a Total property yields {propName: {Source: [...], Total: ...}}. A null
                // Source gives an empty array.
                if (pi.Name.Equals(SOURCE))
                {
                    ParseEnumerable(obj, val, SOURCE, wrapper, source);
                    continue;
                }
                // Other properties go through CreateObj with createChild set, so nested objects
                // become child objects under their property names.
                CreateObj(obj, val, (String)pi.Name, wrapper, source, true);
            }
            return true;
        }
        /// <summary>
        /// 解析-Array
        /// </summary>
        /// <param name="source">源数据</param>
        /// <param name="wrapper">JSON包装器</param>
        /// <param name="parentWrapper">父JSON包装器</param>
        /// <param name="propName">属性名</param>
        /// <returns></returns>
        private void ParseEnumerable(IEnumerable source, JArray wrapper,
            JObject parentWrapper, String propName)
        {
            // Handles arrays nested inside arrays. The caller has already attached wrapper to its
            // parent, so returning early on Handled leaves that array empty unless the handler
            // fills WrapperArr.
            ParseArrayEventArgs parseArrayArgs = new ParseArrayEventArgs("", null);
            parseArrayArgs.Source = source;
            parseArrayArgs.WrapperArr = wrapper;
            this.SetParseArray(parseArrayArgs);
            if (parseArrayArgs.Handled) return;
            if (source == null) return;
            foreach (Object o in source)
            {
                //区分不同类型
                Type type = o.GetType();
                // Atomic elements are stored as raw JValues here, without the converter pass
                // GetValue applies elsewhere, so a DateTime inside a nested array keeps its
                // DateTime value rather than the DEFAULTDATEFORMAT text.
                if (type.IsPrimitive || type.IsValueType || o is string || o is DBNull)
                {
                    wrapper.Add(new JValue(o));
                    continue;
                }
                // Dictionaries are enumerable too, so they are excluded here and reach CreateObj
                // as objects; any other collection becomes a further nested array, to any depth.
                if (isEnumerable(o) && !isIDictionary(o) && !isHash(o))
                {
                    JArray jArray = new JArray();
                    wrapper.Add(jArray);
                    ParseEnumerable((IEnumerable)o, jArray, parentWrapper, propName);
                    continue;
                }
                JObject jObject = new JObject();
                // With createChild false, CreateObj writes the element's properties straight into
                // jObject instead of nesting them under propName. A false return means a handler
                // consumed the element, so it is not added.
                if (!CreateObj(jObject, o, propName, parentWrapper, source, false))
                    continue;
                wrapper.Add(jObject);
            }
        }
        /// <summary>
        /// 解析成属性列表
        /// </summary>
        /// <param name="data">数组</param>
        /// <param name="wrapper">包装器</param>
        /// <param name="parentWrapper">父级包装器</param>
        /// <param name="propName">属性名</param>
        /// <returns>成功</returns>
        private bool ParseEnumerable(JObject wrapper, Object data,
            String propName, JObject parentWrapper, Object parentData)
        {
            // Writes an enumerable under propName as a property of wrapper. The pager check comes
            // first, because a pager is also IEnumerable and would otherwise be written as a plain
            // array.
            IEnumerable enumerable = data as IEnumerable;
            if (ParsePagers(enumerable, wrapper, propName, parentWrapper, parentData))
                return true;

            JArray jArray = new JArray();
            ParseArrayEventArgs parseArrayArgs = new ParseArrayEventArgs(propName, null);
            parseArrayArgs.Source = enumerable;
            parseArrayArgs.Wrapper = wrapper;
            parseArrayArgs.WrapperArr = jArray;
            this.SetParseArray(parseArrayArgs);
            // A handler that sets Handled takes over the whole array: true is returned and nothing
            // is added for propName unless the handler attached WrapperArr or wrote into Wrapper
            // itself.
            if (parseArrayArgs.Handled) return true;
            //解析动作 - 实体数组
            if (enumerable != null)
            {
                foreach (Object o in enumerable)
                {
                    JObject jObject = new JObject();
                    //数组实体自定义解析 可自己手动添加
                    ParseArrayEntityEventArgs parseArrayEntityArgs = new ParseArrayEntityEventArgs(propName, null);
                    parseArrayEntityArgs.JArray = jArray;
                    parseArrayEntityArgs.JObject = jObject;
                    parseArrayEntityArgs.Entity = o;
                    //区分不同类型
                    Type type = o == null ? null : o.GetType();
                    // Null, primitive, struct, string and DBNull elements first go to
                    // ParseArrayEntity. If not handled, they pass through GetValue, so null
                    // becomes "" and a DateTime becomes DEFAULTDATEFORMAT text; for example [1,
                    // null] becomes [1, ""].
                    if (o == null || type.IsPrimitive || type.IsValueType || o is String || o is DBNull)
                    {
                        this.SetParseArrayEntity(parseArrayEntityArgs);
                        if (parseArrayEntityArgs.Handled) continue;
                        jArray.Add(new JValue(GetValue(o)));
                        continue;
                    }
                    // Nested collections get a child array that is attached first and then filled
                    // by the other overload, which raises no ParseArrayEntity for them.
                    if (isEnumerable(o) && !isIDictionary(o) && !isHash(o))
                    {
                        JArray childArray = new JArray();
                        jArray.Add(childArray);
                        ParseEnumerable((IEnumerable)o, childArray, wrapper, propName);
                        continue;
                    }
                    // Object elements are offered to ParseArrayEntity, then written flat into
                    // their own JObject. Each one reaches ParseProp under the array's propName
                    // rather than a name of its own.
                    SetParseArrayEntity(parseArrayEntityArgs);
                    if (parseArrayEntityArgs.Handled) continue;
                    if (!CreateObj(jObject, o, propName, wrapper, data, false)) continue;
                    jArray.Add(jObject);
                }
            }
            // The array is attached only after the loop; JObject.Add throws if wrapper already
            // holds a property named propName.
            wrapper.Add(new JProperty(propName, jArray));
            return true;
        }

        /// <summary>
        /// 解析IDictionary
        /// </summary>
        /// <param name="wrapper"></param>
        /// <param name="data"></param>
        /// <param name="propName"></param>
        /// <param name="parentWrapper"></param>
        /// <param name="parentData"></param>
        /// <param name="createChild"></param>
        /// <returns></returns>
        private bool ParseIDictionary(JObject wrapper, Object data, 
            String propName, JObject parentWrapper, Object parentData, bool createChild = true)
        {

            // Only IDictionary<String, Object> qualifies. A Dictionary<String, String> does not,
            // because that generic interface is invariant, so it is handled by ParseHash instead.
            IDictionary<String, Object> hash = data as IDictionary<String, Object>;
            if (hash == null) return false;
            JObject obj = new JObject();
            // With createChild, each entry becomes a property of a new object attached under
            // propName, so {"a":1} given as Data yields Data: {a: 1}. Without it, as for an array
            // element, the entries go straight into wrapper and obj is discarded.
            foreach (String key in hash.Keys)
                CreateObj(createChild ? obj : wrapper, hash[key], key, wrapper, data);
            if (!createChild) return true;
            wrapper.Add(new JProperty(propName, obj));
            return true;
        }

        /// <summary>
        /// 解析Hash
        /// </summary>
        /// <param name="wrapper">包装器</param>
        /// <param name="data">数据源</param>
        /// <param name="propName">属性名</param>
        /// <param name="parentWrapper">父级包装器</param>
        /// <param name="parentData">父级数据</param>
        /// <param name="createChild">是否创建子对象</param>
        /// <returns>创建成功</returns>
        private bool ParseHash(JObject wrapper, Object data, 
            String propName, JObject parentWrapper, Object parentData, bool createChild = true)
        {
            // Reached for any other IDictionary, such as a Hashtable or a dictionary with
            // non-string keys. Keys become property names through ToString, so an integer key 1
            // yields the property "1".
            IDictionary hash = data as IDictionary;
            if (hash == null) return false;
            JObject obj = new JObject();
            foreach (Object key in hash.Keys)
                CreateObj(createChild ? obj : wrapper, hash[key], key.ToString(), obj, data);
            if (!createChild) return true;
            wrapper.Add(new JProperty(propName, obj));
            return true;
        }
        #endregion 解析分发方法

        #region 解析核心
        /// <summary>
        /// 创建原子对象
        /// </summary>
        /// <param name="wrapper">包装器</param>
        /// <param name="data">源数据</param>
        /// <param name="propName">属性名</param>
        /// <param name="parentWrapper">父级包装器</param>
        /// <param name="parentData">父级源</param>
        /// <param name="createChild">是否创建子</param>
        /// <returns></returns>
        private bool CreateObj(JObject wrapper, Object data, String propName, JObject parentWrapper, Object parentData, bool createChild = true)
        {
            // setter is never assigned, so every event raised from CreateObj receives a null
            // PropertyInfo.
            PropertyInfo setter = null;
            //属性自定义解析 可自己手动添加
            ParsePropEventArgs parsePropArgs = new ParsePropEventArgs(parentData, wrapper, data, propName, setter);
            // hasName decides between assigning by name and appending an unnamed value to wrapper.
            bool hasName = !String.IsNullOrEmpty(propName);

            // Null is written as an empty string, not JSON null, after ParseProp gets a chance to
            // drop it. Val is overwritten after the event, so a handler can substitute a value
            // only by marking it Handled and writing to wrapper itself.
            if (data == null) {
                SetParseProp(parsePropArgs);
                if (parsePropArgs.Handled) return false;
                parsePropArgs.Val = "";
                if (hasName) wrapper[propName] = new JValue(parsePropArgs.Val);
                else wrapper.Add(new JValue(parsePropArgs.Val));
                return true;
            }
            Type type = data.GetType();
            //元类型处理
            if (type.IsPrimitive || type.IsValueType || data is String || data is DBNull)
            {
                // Value types include DateTime and any struct, so these are written as single
                // values after GetValue's converter pass. The indexer assignment replaces an
                // existing property of the same name instead of throwing.
                SetParseProp(parsePropArgs);
                if (parsePropArgs.Handled) return false;
                parsePropArgs.Val = GetValue(data);
                if (hasName) wrapper[propName] = new JValue(parsePropArgs.Val);
                else wrapper.Add(new JValue(parsePropArgs.Val));
                return true;
            }

            // Collections, dictionaries included, never get their own child object here: jObject
            // is the wrapper itself, and the dispatch methods below decide whether to attach a
            // child under propName.
            bool enumerable = isEnumerable(data);
            bool newChild = createChild && !enumerable;
            JObject jObject = newChild ? new JObject() : wrapper;
            // ParseProp runs before the entity event and before any property is read, which is
            // what lets it alter or drop an object before its contents are written.
            SetParseProp(parsePropArgs);
            if (parsePropArgs.Handled) return false;
            // ParseEntity is raised only for non-collection objects, with the still-unattached
            // jObject. When it is handled, nothing is attached and false is returned.
            if (!enumerable)
            {
                //实体自定义解析
                ParseEntityEventArgs parseEntityArgs =
                    new ParseEntityEventArgs(data, jObject, propName, setter);
                SetParseEntity(parseEntityArgs);
                if (parseEntityArgs.Handled) return false;
            }
            // The child is attached only after both events have passed, so a handled value leaves
            // no empty object behind.
            if (newChild) wrapper.Add(new JProperty(propName, jObject));
            // The generic test comes first because Dictionary<String, Object> also implements
            // IDictionary and would otherwise take the hash path.
            if (isIDictionary(data))
            {   //IDictionary
                if (ParseIDictionary(jObject, data, propName, 
                    parentWrapper, parentData, createChild))
                {
                    return true;
                }
            }
            if (isHash(data))
            {   //Hash
                if (ParseHash(jObject, data, propName, parentWrapper, parentData, createChild))
                {
                    return true;
                }
            }
            // ParseEnumerable returns true on every path, and the dictionary branches above
            // succeed once their type test holds, so the reflection loop below is reached only by
            // non-collection objects.
            if (enumerable)
            {
                if (ParseEnumerable(jObject, data, propName, parentWrapper, parentData))
                {
                    return true;
                }
            }
            // Each public property is read through reflection and written with createChild at its
            // default of true, so nested objects become child objects named after their
            // properties.
            foreach (PropertyInfo pi in type.GetProperties())
            {
                CreateObj(jObject, pi.GetValue(data, null), (String)pi.Name, wrapper, data);
            }
            return true;
        }
        /// <summary>
        /// 是否IDictionary
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>是</returns>
        private bool isIDictionary(Object data)
        {
            // True only for IDictionary<String, Object>; other dictionaries reach ParseHash if
            // they implement the non-generic IDictionary.
            return (data is IDictionary<String, Object>);
        }
        /// <summary>
        /// 是否Hash
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        private bool isHash(Object data)
        {
            return (data is IDictionary);
        }
        /// <summary>
        /// 是否集合
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool isEnumerable(Object data)
        {
            // Strings are enumerable as characters, so they are excluded to keep them atomic.
            if (data is String) return false;
            return (data is IEnumerable);
        }
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="prop">属性信息</param>
        /// <param name="instance">实例对象</param>
        /// <returns></returns>
        private Object GetValue(PropertyInfo prop, Object instance)
        {
            // Chooses the converter by the declared property type rather than the runtime type,
            // and uses the first converter in the list that accepts it; null becomes "".
            Object val = prop.GetValue(instance, null);
            if (val == null) return "";
            if (jsonSerializer.Converters == null) return val;
            Type type = prop.PropertyType;
            foreach (JsonConverter converter in jsonSerializer.Converters)
            {
                if (converter.CanConvert(type))
                {
                    StringBuilder sb = new StringBuilder();
                    using (JsonTextWriter tempWriter = new JsonTextWriter(
                        new System.IO.StringWriter(sb)))
                    {
                        converter.WriteJson(tempWriter, val, jsonSerializer);
                        // WriteJson emits a JSON string literal including its quotes, and
                        // stripping every double quote leaves the bare text. Any quote inside the
                        // converted text is removed as well.
                        String returnStr = sb.ToString().Replace(@"""", "");
                        return returnStr;
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// 获取值（根据值类型）
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns></returns>
        private Object GetValue(Object obj)
        {
            // Works like the overload above but keys on the runtime type. Null becomes an empty
            // string, and a value no converter accepts is returned unchanged, so 5 stays the
            // number 5.
            Type type = null;
            if (obj == null) return "";
            if (jsonSerializer.Converters == null) return obj;
            type = obj.GetType();
            foreach (JsonConverter converter in jsonSerializer.Converters)
            {
                if (converter.CanConvert(type))
                {
                    StringBuilder sb = new StringBuilder();
                    using (JsonTextWriter tempWriter = new JsonTextWriter(
                        new System.IO.StringWriter(sb)))
                    {
                        converter.WriteJson(tempWriter, obj, jsonSerializer);
                        String returnStr = sb.ToString().Replace(@"""", "");
                        return returnStr;
                    }
                }
            }
            return obj;
        }
        #endregion 解析核心


        #region 执行结果
        public override void ExecuteResult(ControllerContext context)
        {
            JObject root;
            try {
                // A failure to set the content type, for example after headers have already been
                // sent, is rethrown as MELVABEXException carrying the current status code as its
                // code.
                context.HttpContext.Response.ContentType = CONTENTTYPE;
            } catch (HttpException hex) {
                String msg = "标准格式设置错误，设置ContextType失败";
                int status = context.HttpContext.Response.StatusCode;
                throw new MELVABEXException(msg, status.ToString(), hex);
            }

            // The three fixed fields are always written first and in this order; an unset Code or
            // Message appears as JSON null.
            Object[] parms = new Object[] {
                new JProperty(RESULT, this.Result),
                new JProperty(CODE, this.Code), 
                new JProperty(MESSAGE, this.Message) };
            root = new JObject(parms);
            //handle data
            this.OnParseProp += new EventHandler<ParsePropEventArgs>(ParseProp);
            if (Data != null) {
                // Root serves as both wrapper and parent wrapper, and Data is its own parent, so
                // the value lands as root's Data property: a collection becomes an array there and
                // an object becomes a child object.
                CreateObj(root, Data, DATA, root, Data);
            } else {
                // Without data the Data property is still present, as an empty string rather than
                // null.
                root.Add(new JProperty(DATA, string.Empty));
            }
            // JToken.ToString produces indented JSON, which is written as the whole response body
            // in one call.
            context.HttpContext.Response.Write(root.ToString());
        }
        #endregion 执行结果

    }
}
