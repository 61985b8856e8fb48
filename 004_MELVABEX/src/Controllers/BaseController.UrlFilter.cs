/*
 * Extends the authorized base controller with URL matching, request-header access and small static
 * callbacks. IsIgnoreUrl checks a URL against six regex fields and reports whether any one of them
 * matches. The AttachToRootGroup and AppendId variants take untyped objects and cast them to Group
 * or Basic<long>. They either give a parentless group the root group's Id or add an item's Id to a
 * list that is handed back. LogTaskFault logs and handles the faults of a task. The group helpers
 * read the static rootGroup field, which must be non-null whenever a group without a ParentId is
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Security;

using MELVABEX.Models.Entity;
using Brivenex.QDF.Core;
using MELVABEX.Utils;
using NHibernate.Criterion;
using MELVABEX.Utility;

using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Common.Logging;
using Newtonsoft.Json.Linq;

using System.Threading.Tasks;

namespace MELVABEX.Controllers
{
    [Authorize]
    public partial class BaseController : System.Web.Mvc.Controller
    {
        #region 匹配url正则

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsIgnoreUrl(string xmlUrl)
        {
            // Starting at false means a URL that matches none of the filters returns false.
            bool result = false;

            //忽略文件上传 导入 导出 auth controller
            List<Regex> filters = new List<Regex>();
            // The order only affects how soon the loop stops; the result is the same OR over all
            // six patterns.
            filters.Add(URLUPLOAD);
            filters.Add(URLUPLOAD2);
            filters.Add(DOWNLOADFILE);
            filters.Add(URLINDEX);
            filters.Add(TOOLEXPORTEXCEL);
            filters.Add(STARTAUTOBACKUP);

            foreach (var reg in filters)
            {

                // This check runs before the next match, so the loop stops on the pass after a
                // hit; for example, a match on URLINDEX (fourth) skips TOOLEXPORTEXCEL and
                // STARTAUTOBACKUP.
                if (result)
                {
                    break;
                }
                // A null xmlUrl makes Regex.IsMatch throw ArgumentNullException instead of
                // returning false.
                result = reg.IsMatch(xmlUrl);
            }
            return result;
        }
        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // Only forwards to the base implementation and adds no behaviour of its own.
            base.OnActionExecuted(filterContext);
        }

        /// <summary>
        /// Returns the current request's headers, so reading it needs a live HttpContext.
        /// </summary>
        protected NameValueCollection ClientData { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return HttpContext.Request.Headers; } }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BaseController()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AttachToRootGroup(object g)
        {
            // A group that already has a parent keeps it, and an object that is not a Group throws
            // InvalidCastException.
            if (!((MELVABEX.Models.Entity.Group)g).ParentId.HasValue)
            {
                ((MELVABEX.Models.Entity.Group)g).ParentId = new System.Nullable<long>(((MELVABEX.Models.Entity.Basic<long>)rootGroup).Id);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<long> AppendId(System.Collections.Generic.List<long> ids, object item)
        {
            // The same list instance is changed and returned, so it can act as the accumulator of
            // a fold; duplicate Ids are added again.
            ids.Add(((MELVABEX.Models.Entity.Basic<long>)item).Id);
            return ids;
        }
        /// <summary>
        /// Same behaviour as AppendId.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<long> AppendId2(System.Collections.Generic.List<long> ids, object item)
        {
            ids.Add(((MELVABEX.Models.Entity.Basic<long>)item).Id);
            return ids;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AttachToRootGroup2(object g)
        {
            // Same rule as AttachToRootGroup: only a missing ParentId is replaced with the root group's Id.
            if (!((MELVABEX.Models.Entity.Group)g).ParentId.HasValue)
            {
                ((MELVABEX.Models.Entity.Group)g).ParentId = new System.Nullable<long>(((MELVABEX.Models.Entity.Basic<long>)rootGroup).Id);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<long> AppendId3(System.Collections.Generic.List<long> ids, object item)
        {
            ids.Add(((MELVABEX.Models.Entity.Basic<long>)item).Id);
            return ids;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<long> AppendId4(System.Collections.Generic.List<long> ids, object item)
        {
            ids.Add(((MELVABEX.Models.Entity.Basic<long>)item).Id);
            return ids;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AttachToRootGroup3(object g)
        {
            // Same rule as AttachToRootGroup: only a missing ParentId is replaced with the root group's Id.
            if (!((MELVABEX.Models.Entity.Group)g).ParentId.HasValue)
            {
                ((MELVABEX.Models.Entity.Group)g).ParentId = new System.Nullable<long>(((MELVABEX.Models.Entity.Basic<long>)rootGroup).Id);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void LogTaskFault(object t)
        {
            Task task = (Task)t;
            // Tasks that are not faulted, including canceled ones, are ignored.
            if (task.IsFaulted)
            {
                // Only the AggregateException's own message is logged, not each inner exception's
                // message.
                MELVABEXAppContext.log.Error(task.Exception.Message);
                // Handle calls HandleException for each inner exception; any for which it returns
                // false are rethrown together in a new AggregateException.
                task.Exception.Handle(HandleException);
            }
        }
    }
}
