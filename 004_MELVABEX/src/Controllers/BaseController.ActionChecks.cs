/*
 * Checks each incoming action request in a fixed order before the action runs: licence and client
 * guard, login redirect, client-type detection from headers, IP blacklist, app licence state, rule
 * validation, then per-argument validators looked up in Spring. Values read from headers are
 * stored in the controller fields HRequestWith, HToken, HDeviceSn, HClientVersion,
 * HClientVersionCode and HClientModel before the later steps run. A failed check ends in one of
 * three ways: an exception with a code, a redirect set on filterContext.Result, or an ErrorMsg
 * entry in ViewData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using Newtonsoft.Json;
using System.Reflection;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using FluentValidation;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utility;
using Spring.Context;
using Spring.Context.Support;
using FluentValidation.Validators;
namespace MELVABEX.Controllers
{
    public partial class BaseController : System.Web.Mvc.Controller
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActionExecutingHandler(ActionExecutingContext filterContext)
        {
            // Runs before any other check, so a true ClientFlage stops the request with a licence
            // exception even for anonymous actions.
            if (this.ClientFlage())
            {
                throw new LicenseException("LICENSE_ILLEGAL_ACCESS", "LIC", null);
            }

            var identityStatus = MELVABEXSessionManager.Identity(null);
            var ip = filterContext.RequestContext.HttpContext.Request.UserHostAddress;

            //判断是否登录，如果没有登录而且该控制器存在Authorize标签或当前登陆无权限时跳转到首页
            if (identityStatus == null)
            {
                // A missing identity only matters when the action carries an AuthorizeAttribute;
                // without one, anonymous requests go on through the remaining checks.
                var hfilters = filterContext.ActionDescriptor.GetFilterAttributes(false);
                if (hfilters.Where(v => v is AuthorizeAttribute).Count() != 0)
                {
                    filterContext.Result = new RedirectResult("/advance/login");
                    return;
                }
            }

            //判断客户端类型
            HRequestWith = (string)Request.Headers["RequestWith"];
            //如果是后台请求的API则属于Web端请求，可以不通过验证场控制器跳转
            var isAppRequest = IsAppRequest(filterContext.HttpContext);

            if (GetAttributeFlage(filterContext, "IsAppOperation"))
            {
                // Actions flagged IsAppOperation need a non-empty Golbal.APPVersion, or the
                // request fails with LICENSE_NULL_VERSION.
                string version = MELVABEX.Models.Entity.Golbal.APPVersion;
                if (string.IsNullOrEmpty(version))
                {
                    throw new LicenseException("LICENSE_NULL_VERSION", "LIC", null);
                }

                // Forcing "android" here makes the next block read the client version headers for
                // app operations too.
                HRequestWith = "android";
                isAppRequest = true;

                HToken = (string)Request.Headers["Token"];
                HDeviceSn = (string)Request.Headers["DeviceSn"];
            }

            // The comparison is case-sensitive, so a header value such as "Android" does not count
            // as an app client here.
            if (HRequestWith == "android" || HRequestWith == "ios")
            {
                HClientVersionCode = 0;
                HClientVersion = (string)Request.Headers["ClientVersion"];
                // TryParse writes 0 on a missing or malformed header, so "abc" leaves
                // HClientVersionCode at 0.
                int.TryParse(Request.Headers["ClientVersionCode"], out HClientVersionCode);
                Enum.TryParse<ClientModelType>(Request.Headers["ClientModel"], out HClientModel);
                isAppRequest = true;
            }

            //验证参数是否为空
            var actionName = filterContext.ActionDescriptor.ActionName;
            var controllerName = filterContext.ActionDescriptor.ControllerDescriptor.ControllerName;
            // Called for every request that got past the login and app checks, before the
            // blacklist test.
            this.PostTracker(actionName);
            var errorMsg = "";

            //验证非法黑名单
            var lists = Golbal.BlackIpList;
            // The request is refused with code 400 when the client address is found in
            // Golbal.BlackIpList.
            if (lists.IndexOf(ip) != -1)
            {
                throw new MELVABEXException((string)GetText("IP_ILLEGAL_ACCESS"), "400", null);
            }
            var ajaxRequest = IsAjaxRequest(filterContext.RequestContext.HttpContext);

            #region 移动端客户端如果不一致则提示
            if (isAppRequest)
            {
                var licState = MELVABEX.Utils.MELVABEXSessionManager.LicenseState;
                if (licState != LicenseState.Ok)
                {
                    // Error and Expire redirect to the login page, and VersionError throws code
                    // 10. Any other non-Ok state leaves the request to continue with no mobile
                    // handling.
                    switch (licState)
                    {
                        case LicenseState.Error:
                            filterContext.Result = new RedirectResult("/advance/login");
                            return;
                        case LicenseState.Expire:
                            filterContext.Result = new RedirectResult("/advance/login");
                            MELVABEXAppContext.log.Debug("LicenseState is :" + licState.ToString());
                            return;
                        case LicenseState.VersionError:
                            // The header is added before the throw so that it goes out with the
                            // error response.
                            HttpContext.Response.AppendHeader("WWW-Authenticate", "Auth Type=\"Custom\"");
                            throw new MELVABEX.Models.Exceptions.MELVABEXException(((string)this.GetText("SEARCH_PAST")), "10", null);
                    }
                }
                else
                {
                    this.MobileActionExecuting(filterContext, ajaxRequest);
                }
            }
            #endregion

            // _fluentValidation chooses between the fluent rules and the integrated rules; only
            // one of the two runs.
            if (_fluentValidation)
            {
                if (IntergratedFluent(actionName, controllerName, out errorMsg))
                {
                    if (ajaxRequest)
                    {
                        throw new MELVABEXException(errorMsg, "300", null);
                    }
                    else
                    {
                        // filterContext.Result is not set here, so the action still runs and its
                        // view can show ErrorMsg.
                        ViewData["ErrorMsg"] = errorMsg;
                    }
                    return;
                }
            }
            else
            {
                if (IntergratedVali(actionName, controllerName, out errorMsg))
                {
                    ErrorHandler(ajaxRequest, errorMsg);
                }
            }

            var iCount = filterContext.ActionParameters;

            //注解模式，验证参数类型
            var unAttribute = filterContext.ActionDescriptor.GetFilterAttributes(true).Where(v => v is IgnoreTypeValidateAttribute).FirstOrDefault() as IgnoreTypeValidateAttribute;
            var valides = new List<string>();
            var errinfo = new List<string>();

            // A single Spring context serves every argument and nested property lookup in the loop
            // below.
            IApplicationContext context = ContextRegistry.GetContext();

            // Primitive values and strings are skipped. So are types listed in IgnoreTypeValidate.
            // Every other argument is checked by a Spring object named after its full type name
            // plus "Validator", for example "MELVABEX.Models.Entity.Order" gives
            // "MELVABEX.Models.Entity.OrderValidator".
            foreach (var item in iCount)
            {
                if (item.Value != null)
                {
                    var t = item.Value.GetType();
                    //不基础类型，或者不是字符串类型
                    if (!t.IsPrimitive)
                    {
                        if (t.Equals(typeof(string)))
                            continue;
                        // Props entries must match the full type name from ToString, for example
                        // "MELVABEX.Models.Entity.Order".
                        if (unAttribute != null && unAttribute.Props != null && unAttribute.Props.Contains(t.ToString()))
                            continue;
                    }
                    else
                    {
                        continue;
                    }

                    string tName = t.ToString() + "Validator";

                    if (TryValidate(context, valides, item.Value, tName, errinfo))
                    {
                        // Nested properties are checked only when TryValidate returns true for the
                        // argument itself. String properties are included here, so they are looked
                        // up as "System.StringValidator".
                        var pros = t.GetProperties().Where(v => !v.PropertyType.IsPrimitive);
                        foreach (var property in pros)
                        {
                            string tInfos = property.PropertyType.ToString();
                            if (unAttribute != null && unAttribute.Props != null && unAttribute.Props.Contains(tInfos))
                                continue;

                            string innerTName = property.PropertyType.ToString() + "Validator";

                            // A null property value is still passed to TryValidate under the
                            // validator name taken from its declared type.
                            TryValidate(context, valides, property.GetValue(item.Value, null), innerTName, errinfo);
                        }
                    }
                }
            }

            // Messages are joined with commas, so ["A","B"] becomes "A,B". Ajax requests get an
            // exception with code 400; other requests get the text in ViewData and the action
            // still runs.
            if (valides.Count > 0) //验证失败
            {
                if (ajaxRequest)
                {
                    throw new MELVABEXException(string.Join(",", valides), "400", null);
                }
                else
                {
                    ViewData["ErrorMsg"] = string.Join(",", valides);
                }
                return;
            }

        }
    }
}
