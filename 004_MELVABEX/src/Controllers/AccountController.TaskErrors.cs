/*
 * Writes a faulted task's flattened exception to the application log and then absorbs it, so
 * nothing is rethrown; a task that did not fault is left untouched.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using NHibernate;
using Spring.Context;
using Spring.Context.Support;
using System;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Net.Http.Headers;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 控制器类、用于处理客户端登陆
    /// </summary>
    public partial class AccountController : BaseController
    {
        #region 异常处理方法
        /// <summary>
        /// 异常处理方法
        /// </summary>
        /// <param name="t">异常任务</param>
        private static void HandleException(Task t)
        {
            // 进行异常处理，先记录日志
            if (t.IsFaulted)
            {
                // Flatten lifts exceptions nested in inner AggregateExceptions into one level, so
                // the log shows every underlying cause.
                MELVABEXAppContext.log.Error("Exception没有捕获:", t.Exception.Flatten());
                // The predicate returns true for each inner exception, so Handle treats all of
                // them as handled and throws nothing back to the caller.
                t.Exception.Handle(x => true);
            }
        }

        #endregion
    }
}
