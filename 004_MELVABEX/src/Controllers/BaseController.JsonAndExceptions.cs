/*
 * Provides shared controller plumbing for building result objects, turning exceptions into
 * responses and timing requests. OnActionExecuting starts a Stopwatch and stores it in ViewBag.
 * OnResultExecuted stops that Stopwatch and, for requests taking 1.5 seconds or more, logs a
 * warning on a background task. OnException hands off to ExceptionHandler, which picks a result
 * from system availability, exception type, ajax versus page request, license state and error
 * code. The ViewBag entry is state shared between these hooks, so OnResultExecuted depends on
 * OnActionExecuting having run for the same request.
 */
using MELVABEX.Utils;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Exceptions;
using Spring.Data;
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Spring.Context.Support;
using System.Threading.Tasks;
using System.IO;
namespace MELVABEX.Controllers {
    public partial class BaseController : Controller {
        /// <summary>
        /// Returns true only when HClientModel is Android or IOS; every other model, BS included,
        /// gives false.
        /// </summary>
        private bool IsAppRequest(HttpContextBase context) {
            switch(HClientModel) {
                case ClientModelType.Android:
                case ClientModelType.IOS:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Callers can set extra properties through the optional callback before the result is
        /// returned. With every default the result has Result false, an empty message, code "200"
        /// and null data.
        /// </summary>
        protected virtual ActionResult ToJson(bool result = false, string message = "", string code = "200", object data = null, Action<SysActionResult> created = null) {
            SysActionResult r = new SysActionResult {
                Result = result,
                    Message = message,
                        Code = code,
                            Data = data
            };
            if (created != null)
                created(r);
            return r;
        }
        /// <summary>
        /// Follows the same pattern as ToJson but builds a SysActionResult2.
        /// </summary>
        protected virtual ActionResult ToJson2(bool result = false, string message = "", string code = "200", object data = null, Action<SysActionResult2> created = null) {
            SysActionResult2 r = new SysActionResult2 {
                Result = result,
                    Message = message,
                        Code = code,
                            Data = data
            };
            if (created != null)
                created(r);
            return r;
        }
        protected override void OnException(ExceptionContext filterContext) {
            // Runs before the base call, so the Result and ExceptionHandled flag it sets are
            // already in place when base handling runs.
            ExceptionHandler(filterContext);
            base.OnException(filterContext);
        }
        private void ExceptionHandler(ExceptionContext filterContext) {
            bool isAjax = IsAjaxRequest(filterContext.HttpContext);
            // This check comes before the null-exception check, so it applies even when no
            // exception is present. BS clients get an empty HTML body and all other clients get
            // code "099".
            if (!IsSystemAvailable()) {
                filterContext.ExceptionHandled = true;
                if (HClientModel == ClientModelType.BS) {
                    filterContext.Result = Content(String.Empty, "text/html");
                    return;
                }
                SysActionResult unavailable = new SysActionResult();
                unavailable.Code = "099";
                unavailable.Message = "系统未就绪，请稍后再试";
                unavailable.Result = false;
                filterContext.Result = unavailable;
                return;
            }
            // Returns before the final /Home/Error fallback and leaves the context untouched.
            if (filterContext.Exception == null)
                return;
            MELVABEXException baseExp = null;
            // LicenseException is tested first and stored in baseExp, which shows it is assignable
            // to MELVABEXException.
            LicenseException licExp = filterContext.Exception as LicenseException;
            LicenseState? licState = null;
            if (licExp != null) {
                baseExp = licExp;
                // The state is read from PELVORAAnswerBase when the error is handled, not from the
                // exception, so the redirect follows the current license state.
                licState = PELVORAAnswerBase.GetLicenseState();
            } else {
                baseExp = filterContext.Exception as MELVABEXException;
            }
            if (baseExp != null) {
                string exceptionMessage = baseExp.Message;
                filterContext.ExceptionHandled = true;
                if (baseExp.InnerException != null) {
                    log.Warn(baseExp.Message, baseExp.InnerException);
                    UncategorizedAdoException ado = baseExp.InnerException as UncategorizedAdoException;
                    // Only an UncategorizedAdoException inner error with ErrorCode "ADO_EXC" swaps
                    // the displayed message for generic unavailable text. The log at the end of
                    // this branch still records the original message.
                    if (ado != null && ado.ErrorCode != null && ado.ErrorCode == "ADO_EXC") { //数据库离线handler
                        exceptionMessage = "系统暂时不可用，请稍后尝试";
                    }
                }
                // An ajax request takes precedence over license redirects and error codes, and a
                // null ErrorCode becomes "098".
                if (isAjax) {
                    SysActionResult r = new SysActionResult();
                    r.Code = baseExp.ErrorCode ?? "098";
                    r.Message = exceptionMessage;
                    r.Result = false;
                    filterContext.Result = r;
                } else if (licState.HasValue) {
                    switch(licState.Value) {
                        case LicenseState.None:
                            filterContext.Result = new RedirectResult("/Home/NoLicense");
                            break;
                        case LicenseState.VersionError:
                        case LicenseState.Error:
                        case LicenseState.Expire:
                            filterContext.Result = new RedirectResult("/Home/LicenseError");
                            break;
                        default:
                            filterContext.Result = View("Warning", "_DialogLayout", new { Message = baseExp.Message });
                            break;
                    }
                } else if (baseExp.ErrorCode == "101") {
                    filterContext.Result = new RedirectResult("/Home/LicenseError");
                } else if (baseExp.ErrorCode == "102" || baseExp.ErrorCode == "103") {
                    filterContext.Result = View("Warning", "_DialogLayout", new { Message = baseExp.Message });
                } else {
                    filterContext.Result = View("Error", "_Layout", new { Title = "提示", Message = baseExp.Message, ShowBack = true });
                }
                // Runs after the result is chosen, for every MELVABEXException branch, with the
                // request URL prepended.
                log.Error(filterContext.HttpContext.Request.Url + baseExp.Message + Environment.NewLine + " ErrorCode:" + baseExp.ErrorCode, baseExp);
            } else {
                // Handles exceptions of any other type. It logs the inner and outer exceptions,
                // then builds the message from fixed hint lines with the exception message
                // inserted first. An ajax request yields four newline-joined lines, the first
                // being the title plus the message. A page request joins the lines with <br/> and
                // carries the title separately.
                string innerTitle = "InnerException:";
                if (filterContext.Exception.InnerException != null)
                    log.Error(innerTitle + filterContext.Exception.InnerException.Message, filterContext.Exception.InnerException);
                log.Error(HClientModel.ToString() + "|" + HClientVersion, filterContext.Exception);
                string errorTitle = "系统错误：";
                List < string > actionInfos = new List<string>();
                actionInfos.Add("请检查输入后重试");
                actionInfos.Add("如问题持续存在，请联系系统管理员");
                actionInfos.Add("错误信息已记录");
                if (isAjax) {
                    actionInfos.Insert(0, errorTitle + filterContext.Exception.Message);
                    SysActionResult r2 = new SysActionResult();
                    r2.Code = "098";
                    r2.Message = String.Join("\n", actionInfos);
                    r2.Result = false;
                    filterContext.Result = r2;
                } else {
                    actionInfos.Insert(0, filterContext.Exception.Message);
                    filterContext.Result = View("Error", "_Layout", new { Title = errorTitle, Message = String.Join("<br/>", actionInfos) });
                }
                filterContext.ExceptionHandled = true;
            }
            if (!filterContext.ExceptionHandled)
                filterContext.Result = new RedirectResult("/Home/Error");
        }
        protected override void OnResultExecuted(ResultExecutedContext filterContext) {
            base.OnResultExecuted(filterContext);
            // Depends on OnActionExecuting having stored a Stopwatch under this exact ViewBag key.
            Stopwatch startTime = ViewBag.throw_exec_time as Stopwatch; //获取OnActionExecuting中开始的计时
            startTime.Stop();
            TimeSpan ts2 = startTime.Elapsed;
            // For example, an Elapsed of 1 second 600 milliseconds gives 1 + 0.6 = 1.6, which
            // passes the 1.5 threshold.
            double elapsedSeconds = ts2.Seconds + ts2.Milliseconds / 1000.00; //返回请求消耗的时间
            if (elapsedSeconds >= 1.5) {
                TaskFactory task = Task.Factory; //获取task

                // The URL string and elapsed time are computed on the request thread and passed in
                // as an anonymous object, then read back through dynamic inside the task.
                task.StartNew((x) => {
                    dynamic args = x;
                    string url = ((object)args.Url).ToString(); //获取请求参数
                    Stream stream = args.Stream; //获取请求对象

                    double reportedSeconds = Convert.ToDouble(args.Time); //获取请求消耗的时间
                    log.Warn(string.Format("慢请求 {0} 秒：{1}", reportedSeconds, url));
                }, new { Url = filterContext.HttpContext.Request.Url.ToString(), Stream = filterContext.HttpContext.Request.InputStream, Time = elapsedSeconds }).ContinueWith((y) => {
                    // Faults from the background report are only logged, so a
                    // slow-request report that fails never reaches the user or the response.
                    if (y.IsFaulted) {
                        // y.Exception is an AggregateException, and only its first inner exception
                        // is logged.
                        Exception e = y.Exception.InnerException;
                        log.Error(e.Message, e);
                    }
                }); //日志优化-慢查询记录日志优化 异步执行
            }
        }
        protected override void OnResultExecuting(ResultExecutingContext filterContext) {
            // Adds nothing beyond the base behavior.
            base.OnResultExecuting(filterContext);
        }
        protected override void OnActionExecuting(ActionExecutingContext filterContext) {
            // The Stopwatch is stored before the two handlers run, so their time counts toward the
            // slow-request measurement. The base call runs last.
            var startTime = new Stopwatch();
            startTime.Start(); //返回应用程序日志模块中ActionExecuting开始时间
            ViewBag.throw_exec_time = startTime;
            SubmittedToCheckHandler();
            ActionExecutingHandler(filterContext);
            base.OnActionExecuting(filterContext);
        }
    }
}
