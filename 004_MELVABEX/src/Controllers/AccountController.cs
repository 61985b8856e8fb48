using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Dynamic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MELVABEX.Models;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class AccountController : BaseController
    {
        //
        // GET: /Account/

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [AllowAnonymous]
        [AllowNotAjaxRequst]
        public ActionResult Login(string msg)
        {
            OEM oemEnum;
            LicenseState state;
            string em;
            ClientFlage ff = LicenseHelper.GetFlag();
            // A null flag and a flag whose name does not match are treated alike as unlicensed.
            // This check runs outside the try, so it is not covered by the exception logging.
            if (ff == null || ff.Name != LicenseHelper.UKey)
            {
                ViewBag.ClientName = "默认";

                // Without a message the bare login view renders with NoMsg set; any non-empty msg
                // is forwarded to the error page with an empty detail.
                if (string.IsNullOrEmpty(msg))
                {
                    ViewBag.NoMsg = true;
                    ViewBag.Detail = "购买许可授权证书后才可使用本系统！";
                    return View();
                }
                else
                {
                    return RedirectToAction("Error", "Home", new { msg = msg, detail = "" });
                }
            }
            try
            {

                ViewBag.ClientName = ff.Name;

                // The LogoKey cache entry holds the branding; when it is absent, a default OEM
                // value is used.
                oemEnum = HttpRuntime.Cache["LogoKey"] as OEM ?? new OEM();
                ViewBag.LogoKey = oemEnum;
                // OEM is the branding record here; no edition checks its licence on a USB key.
                state = LicenseHelper.GetLicenseState(out em);
                // True only when the request's "id" value is exactly "sp".
                ViewBag.SpacialLogin = Request["id"] == "sp";
                loginLog(MELVABEXAppContext.GetQueryFactory(), 1, 0, "", "入口页面");
                // Error and None end the request with a redirect. Expire and VersionError only set
                // ViewBag.Options, so the login page still renders with a warning. Any other state
                // passes through unchanged.
                switch (state)
                {
                    case LicenseState.Error:
                        return this.RedirectToAction("Error", "Home", new { msg = "系统错误:认证授权验证失败！" });
                    case LicenseState.Expire:
                        ViewBag.Options = ViewBag.Expire = "系统已过期，请购买使用许可授权书";
                        break;
                    case LicenseState.VersionError:
                        // For example, Tag values A and B become "A B".
                        ViewBag.Options = string.Format("系统仅授权给 “{0}” 开发使用！", (object)string.Join(" ", ff.Tag));
                        break;
                    case LicenseState.None:
                        return RedirectToAction("Error", "Home", new { msg = "系统错误:授权证书不存在，购买授权后才可使用本系统！" });
                }
                // This redirect happens after the entry log has already been written.
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    return this.RedirectToAction("Error", "Home", new { msg = msg, detail = "" });
                }
                if (this.RouteData.Values["msg"] != null)

                    ViewBag.msg = this.RouteData.Values["msg"].ToString();
                loginLog(MELVABEXAppContext.GetQueryFactory(), 1, 0, "", "入口页面");
                ViewBag.NoMsg = false;


                ViewBag.Copyright = oemEnum.SoftCompany1;
                ViewBag.Version = MELVABEXAppContext.Version;
                return View();
            }
            catch (Exception ex)
            {
                // Covers failures from the licence-state lookup, logging and view setup, all
                // reported with one generic message.
                loginLog(MELVABEXAppContext.GetQueryFactory(), 1, 0, "", "产生异常：" + ex.Message);
                return this.RedirectToAction("Error", "Home", new { msg = "系统错误:认证授权验证失败！" });
            }
        }
    }
}
