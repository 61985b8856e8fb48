/*
 * An HTTP module that ties each request to the application context. While
 * MELVABEXAppContext.Installed is true, a request's start updates the database and opens the
 * context, and its end closes it. Init also removes a response header just before headers are
 * sent. Until one attempt succeeds, Init calls a non-public runtime method through reflection and
 * then sets DisableFCNs.
 */
using Brivenex.QDF.IDAL;
using Spring.Context.Support;
using Spring.Data.NHibernate;
using System;
using System.Reflection;
using System.Web;

namespace MELVABEX.Utils
{
    /// <summary>
    /// 防止第三方库HTTP异常
    /// </summary>
    public class MELVABEXOpenSessionInView : IHttpModule
    {
        ////Spring的OpenSessionInViewModule与WebUsage的FCN模块协同工作的时候会有同步问题，自相矛盾
        ////但这个类对于Spring的事务代理还是很有效的
        ////因为这个类不会对Http状态代码进行修改，所以并没有FCN的一些功能，这正好只能使用这个模块
        public void Dispose()
        {
        }
        /// <summary>
        /// Static, so one successful reflection call covers every module instance in the
        /// application domain. It is checked after the events are subscribed, so the handlers are
        /// attached either way.
        /// </summary>
        private static bool DisableFCNs = false;
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
            context.EndRequest += new EventHandler(context_EndRequest);
            context.PreSendRequestHeaders += RemoveServerHeader;
            if (DisableFCNs)
            {
                return;
            }
            // Reaches non-public runtime members by reflection. If any step throws (a runtime
            // without these members, such as Mono), the failure is passed over: the flag stays
            // false and the next Init tries again.
            try
            {
                PropertyInfo property = typeof(HttpRuntime).GetProperty("", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                object value = property.GetValue(null, null);
                FieldInfo field = value.GetType().GetField("", BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Instance);
                object value2 = field.GetValue(value);
                MethodInfo method = value2.GetType().GetMethod("", BindingFlags.NonPublic | BindingFlags.Instance);
                method.Invoke(value2, new object[0]);
                DisableFCNs = true;
            }
            catch (Exception)
            {
            }
        }
        private static void RemoveServerHeader(object sender, EventArgs e)
        {
            HttpContext httpContext = HttpContext.Current;
            // HttpContext.Current can be null outside a request, and then the header is left
            // alone.
            if (httpContext != null)
            {
                httpContext.Response.Headers.Remove("");
            }
        }
        private void context_BeginRequest(object sender, EventArgs e)
        {
            if (MELVABEXAppContext.Installed)
            {
                // UpdateDb runs before Open, so the context opens against the updated database.
                MELVABEXAppContext.UpdateDb();
                MELVABEXAppContext.Open();
            }
        }
        private void context_EndRequest(object sender, EventArgs e)
        {
            // Checked again here, so Close is skipped whenever the context is not installed.
            if (MELVABEXAppContext.Installed)
            {
                MELVABEXAppContext.Close();
            }
        }
    }
}
