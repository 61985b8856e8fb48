// Stands in for Spring.NET's LogicalThreadContext (Spring.Core, Spring.Threading): named data for
// the current logical thread, kept in HttpContext.Current.Items during a web request and per
// thread elsewhere. Holds the bound NHibernate sessions and the open state of SessionScopes.
using System;
using System.Collections;
using System.Web;

namespace Spring.Threading
{
    internal static class LogicalThreadContext
    {
        [ThreadStatic]
        private static Hashtable _threadData;

        private static IDictionary Data
        {
            get
            {
                var http = HttpContext.Current;
                if (http == null)
                {
                    return _threadData ?? (_threadData = new Hashtable());
                }
                var data = (IDictionary)http.Items[typeof(LogicalThreadContext)];
                if (data == null)
                {
                    http.Items[typeof(LogicalThreadContext)] = data = new Hashtable();
                }
                return data;
            }
        }

        public static object GetData(string name)
        {
            return Data[name];
        }

        public static void SetData(string name, object value)
        {
            Data[name] = value;
        }

        public static void FreeNamedDataSlot(string name)
        {
            Data.Remove(name);
        }
    }
}
