namespace MELVABEX.Utils
{
    /// <summary>
    /// 提供解析属性需要使用的参数
    /// </summary>
    public class ParsePropEventArgs : ParseEntityEventArgs
    {
        /// <summary>
        /// 属性值
        /// </summary>
        public object Val { get; set; }

        public ParsePropEventArgs(object entity, Newtonsoft.Json.Linq.JObject jobject, object val, string propName, System.Reflection.PropertyInfo propInfo)
            : base(entity, jobject, propName, propInfo)
        {
            Val = val;
        }

    }
}
