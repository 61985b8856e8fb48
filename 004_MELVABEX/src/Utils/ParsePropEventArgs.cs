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
        /// <summary>The property's name, value and the object it is written to, as ProductController.AppProducts names them.</summary>
        public string CurrKey { get { return PropName; } }
        public object Value { get { return Val; } set { Val = value; } }
        public Newtonsoft.Json.Linq.JObject TargetObject { get { return JObject; } }

        /// <summary>Takes the condition a query handler builds for this value (HqlMk.BuildByParams).</summary>
        public System.Action<object> Action { get; set; }

        public ParsePropEventArgs(object entity, Newtonsoft.Json.Linq.JObject jobject, object val, string propName, System.Reflection.PropertyInfo propInfo)
            : base(entity, jobject, propName, propInfo)
        {
            Val = val;
        }

    }
}
