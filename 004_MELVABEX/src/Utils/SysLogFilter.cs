/*
 * Builds an audit log entry after each decorated MVC action from the session user and the HTTP
 * request, and adds it to a queue shared by the whole process. Once the queue holds ten or more
 * entries, a background task takes a static lock. It then opens an NHibernate session scope,
 * dequeues and saves every waiting entry through the transaction repository, and submits them
 * together. The lock makes flush tasks run one after another.
 */
#region 系统日志记录
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Collections.Concurrent;
using MELVABEX.Models;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using Common.Logging;
namespace MELVABEX.Utils
{
   public class SysLogFilter: ActionFilterAttribute
    {
        /// <summary>
        /// Static, so entries from every decorated action and request are batched together.
        /// </summary>
        static ConcurrentQueue<Logs> _waitHandlers;
        private static object _syncLock;
        public string Message { get; set; }
       /// <summary>
       /// 0维护类型  1查询类型
       /// </summary>
        public int Type { get; set; }
         /// <summary>
         /// Runs once before any instance is used, so the queue and lock exist before the first
         /// enqueue.
         /// </summary>
         static SysLogFilter() { _waitHandlers = new ConcurrentQueue<Logs>(); _syncLock = new object(); }
        public SysLogFilter(string message, int type = 0)
        {
            this.Message = message;
            Type = type;
        }
        /// <summary>
        /// When ASP.NET reports Internet Explorer, "MSIE" or "rv:11.0" in the user agent wins, and
        /// only otherwise is "edge" tested; a null user agent is treated as empty.
        /// </summary>
        private string getBrowser(HttpRequestBase rq)
        {
            string browserName = rq.Browser.Browser;
            if (browserName.ToLower() == "internet explorer")
            {
                string userAgent = rq.UserAgent ?? "";
                if (userAgent.Contains("MSIE") || userAgent.Contains("rv:11.0"))
                    return "Internet Explorer 11";
                if (userAgent.Contains("edge"))
                    return "internet explorer(edge)";
            }
            return browserName;
        }
        /// <summary>
        /// 操作后
        /// </summary>
        /// <param name="filterContext"></param>
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            long ownId = 0;
            string ownName = "";
            string remark = "";
            // With no session user or no current record, the Id stays 0.
            MemberShip login = MELVABEXSessionManager.Identity(null);
            if (login != null && login.Current != null)
            {
                ownId = login.Current.Id;
                // Type 1 records the user name only for a positive Id; other types prefer the full
                // name and fall back to the user name when it is null or empty.
                if (Type == 1)
                {
                    if (ownId > 0)
                        ownName = login.Current.UserName;
                }
                else
                {
                    ownName = string.IsNullOrEmpty(login.Current.FullName) ? login.Current.UserName : login.Current.FullName;
                }
            }

            // A zero Id takes the name from the request's "Remark" value, or an empty string.
            if (ownId == 0)
                ownName = filterContext.HttpContext.Request["Remark"] ?? "";
            if (Type == 1)
            {
                // A query entry with message "Search" from a guest starts
                // "Search(guest);Browser:...".
                remark = this.Message + (ownId > 0 ? "(user)" : "(guest)") + ";";
            }
            remark += string.Format("Browser:{0},Url:{1},Method:{2},Refer:{3},UserAgent:{4}"
                , getBrowser(filterContext.HttpContext.Request)
                , filterContext.HttpContext.Request.RawUrl
                , filterContext.HttpContext.Request.HttpMethod
                , filterContext.HttpContext.Request.UrlReferrer != null ? filterContext.HttpContext.Request.UrlReferrer.ToString() : ""
                , filterContext.HttpContext.Request.UserAgent
);
                    
            _waitHandlers.Enqueue(new Logs() {
                Id = Convert.ToInt64(new NumericSequentialIdentityGenerator().Next)
                , LogDate = DateTime.Now
                , IP = filterContext.HttpContext.Request.UserHostAddress
                ,Type = Type
                , ActionDescription = this.Message
                , ClientInfo = remark
                , UserId = ownId
                , UserName = ownName
            });
            // Concurrent requests can push the count past ten and start several tasks; the lock
            // serialises them, and a later one may find the queue already empty.
            if (_waitHandlers.Count >= 10)
            {
                Task.Factory.StartNew(() =>
                {
                    bool lockTaken = false;
                    try
                    {
                       
                        // The ref flag lets the finally block release the lock only if it was
                        // actually taken.
                        Monitor.Enter(_syncLock, ref lockTaken);
                        ITranRepository rep = MELVABEXAppContext.App.GetObject("TranRepository") as ITranRepository;
                        var tssf = (NHibernate.ISessionFactory)MELVABEXAppContext.App.GetObject("SessionFactory");
                        var ss = new Spring.Data.NHibernate.Support.SessionScope(tssf,true);
                        using (ss)
                        {
                            Logs l;
                            while (_waitHandlers.TryDequeue(out l))
                            {

                                // Saves only stage entries in the scoped session; SubmitChange
                                // persists them.
                                rep.Save(l, null, "");
                            }
                            try
                            {
                                // A submit failure is logged and not rethrown, and the dequeued
                                // entries are not put back.
                                rep.SubmitChange();
                            }
                            catch (Exception ex)
                            {
                                MELVABEXAppContext.log.Error(ex);
                            }

                        }
                       
                    }
                    finally
                    {
                        if (lockTaken)
                            Monitor.Exit(_syncLock);
                    }
                }).ContinueWith((t) =>
                {
                    // Other exceptions from the task are logged and marked handled, so they are
                    // not rethrown later.
                    if (t.IsFaulted)
                    {
                        MELVABEXAppContext.log.Error(t.Exception.Flatten());
                        t.Exception.Handle(x => { return true; });
                    }
                }
                                           );
            }

            base.OnActionExecuted(filterContext);
        }
    }
}
#endregion
