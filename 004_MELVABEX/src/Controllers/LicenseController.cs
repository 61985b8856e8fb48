/*
 * Serves the license activation and certificate update pages. ActiveSN answers an AJAX post with a
 * JSON object built by toJson. Activation either redirects to login when the license is Ok or
 * renders the activation view. UpdateCert tries an update and always ends by redirecting to
 * Update, passing a msg (and done=true on success) as route values. Update then fills ViewBag from
 * that msg, or from the license state when no msg came.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public class LicenseController : Controller
    {
        [HttpPost, ValidateAntiForgeryToken]
        //ajax激活
        public ActionResult ActiveSN(string cbUserName,string cbPassword)
        {
            bool ret = true;
            MELVABEXAppContext.log.Error("Start ActiveSN");
            PELVORAAnswerBase.GetLicenseState();
            PELVORAAnswerBase ansBase = PELVORAAnswerBase.Create(ret);
            PELVORAAnswerBase.ResetOk();
            try
            {
                // IsEnable serves as a check here: returning normally means already activated
                // (result false, code "1"), while a LicenseException means activation should be
                // attempted.
                ansBase.IsEnable();
                return toJson(false, "Already activated", code: "1");
            }
            catch (LicenseException)
            {
                try
                {
                    // The result is cast to PELVORAMessage, so any other return type throws
                    // InvalidCastException, which neither catch block handles.
                    PELVORAMessage ms = (PELVORAMessage)ansBase.ActiveByUser(cbUserName, cbPassword);

                    // The message's Result, Message and ErrorCode pass straight into the JSON, so
                    // the client reads the activation outcome from these fields.
                    return toJson(ms.Result, ms.Message, code: ms.ErrorCode);
                }
                catch (LicenseException lex)
                {
                    // A LicenseException raised while activating returns an empty code, which
                    // keeps it apart from the "1" code used for an existing activation.
                    return toJson(false, lex.Message, code: "");
                }
            }
        }

        //自动激活
        public ActionResult Activation(string msg)
        {
            bool canSN = false;
            LicenseState ls;
            OEM oem;
            //优先考虑传入信息
            if (!string.IsNullOrEmpty(msg))
            {
                this.ViewBag.msg = msg;
            }
            this.ViewBag.Enable = false;
            canSN = true;
            this.ViewBag.matchOEM = canSN;
            PELVORAAnswerBase.ResetOk();
            this.ViewBag.Source = "Activation";
            try
            {
                // If Ok throws, the catch calls it again; an exception from that second call is
                // not caught in this action.
                ls = PELVORAAnswerBase.Ok();
                if (ls == LicenseState.Ok)
                {
                    return RedirectToAction("Login", "Account");
                }
            }
            catch (LicenseException)
            {
                ls = PELVORAAnswerBase.Ok();
                this.ViewBag.Source = "Activation";
                this.ViewBag.Enable = false;
            }
            // Apart from the redirect above, ls can hold any state except Ok.
            this.ViewBag.LicenseState = ls;
            oem = System.Web.HttpRuntime.Cache["oemmodel"] as OEM;
            // The OEM entry is read from the runtime cache under "oemmodel"; a new OEM stands in
            // when the entry is missing or of another type, so the view never receives null.
            this.ViewBag.oemmodel = oem ?? new OEM();
            return View("ActivationMELVABEX");
        }

        public ActionResult UpdateCert(HttpPostedFileBase sn)
        {
            bool ret = false;
            try
            {
                // An Ok license, or any failure while reading the state, sends the user back to
                // Activation instead of updating.
                var ls = PELVORAAnswerBase.GetLicenseState();
                if (ls == LicenseState.Ok)
                {
                    return RedirectToAction("Activation");
                }

            }
            catch (Exception)
            {
                return RedirectToAction("Activation");
            }
            ret = true;
            ViewBag.matchOEM = ret;
            PELVORAAnswerBase ansBase = PELVORAAnswerBase.Create(ret);
            try
            {
                ansBase.Update(null);
                ViewBag.Entend = true;
                // The route values msg="update" and done=true arrive in Update, which copies done
                // into ViewBag.Entend.
                return RedirectToAction("Update", new { msg = "update", done = true });
            }
            catch (LicenseException lex)
            {
                return RedirectToAction("Update", new { msg = lex.Message });
            }
            catch (Exception e)
            {
                string ms;
                // Picks the text for the error. Example: if the inner exception says "Unable to
                // connect to the remote server", it becomes "License server unreachable".
                // Otherwise the message comes from the inner-inner exception when there is one, or
                // from the inner exception itself.
                Exception inner = e.InnerException;
                if (inner != null)
                {
                    if (inner.Message.Equals("Unable to connect to the remote server"))
                    {
                        ms = "License server unreachable";
                    }
                    else
                    {
                        ms = inner.InnerException == null ? inner.Message : inner.InnerException.Message;
                    }
                }
                else
                {
                    ms = e.Message;
                }
                return RedirectToAction("Update", new { msg = ms });
            }
        }

        public ActionResult Update(string msg,bool done=false)
        {
            string certPath = Server.MapPath("~/App_Data/cert.lic");
            bool canSN = false;
            LicenseState ls;
            // HasCert only checks that cert.lic exists under App_Data; its content is not read
            // here.
            this.ViewBag.HasCert = System.IO.File.Exists(certPath);
            canSN = true;
            this.ViewBag.matchOEM = canSN;
            this.ViewBag.Entend = done;
            this.ViewBag.Error = false;
            // A msg passed in takes priority, and the license state is only consulted when msg is
            // null or empty.
            if (!string.IsNullOrEmpty(msg))
            {
                ViewBag.msg = msg;
            }
            else
            {
                ls = PELVORAAnswerBase.GetLicenseState();
                switch (ls)
                {
                    case LicenseState.Expire:
                        //证书过期
                        ViewBag.msg = "expire";
                        break;
                    case LicenseState.VersionError:
                        //证书版本错误
                        ViewBag.msg = "version";
                        ViewBag.Error = true;
                        break;
                    // Error and any other state leave ViewBag.msg unset.
                    case LicenseState.Error:
                        //不明原因证书错误
                        break;
                    default:
                        break;
                }
            }
            try
            {
                MELVABEX.Models.Entity.ClientFlage cf = PELVORAAnswerBase.GetCurFlage();
                this.ViewBag.NowVer = cf.CertVersion;
                this.ViewBag.Create = cf.CertType;
            }
            catch 
            {
                this.ViewBag.NowVer = 0;
                this.ViewBag.Create = "";
            }
            return View();

        }
        /// <summary>
        /// Wraps the values in an anonymous object with result, code, message and data. The default
        /// AllowGet lets the JSON be returned to GET requests as well.
        /// </summary>
        private JsonResult toJson(bool result, string message = "", dynamic data = null, string code="", JsonRequestBehavior behavior = JsonRequestBehavior.AllowGet)
        {
            var json = new { result, code, message, data };
            return Json(json, behavior);
        }
    }
}
