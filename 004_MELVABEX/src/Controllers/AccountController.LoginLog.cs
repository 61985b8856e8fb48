/*
 * Records login and browser-type log entries for the account controller, and provides a helper
 * that logs a faulted task's exception. loginLog turns the type flag and user id into a label and
 * default message, then appends the request URL, client IP, user, source path and device type. It
 * saves a Logs entity through the passed factory's repository, and if the save throws it retries
 * once with a fresh id.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using NPOI.HSSF.Util;
using System;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace MELVABEX.Controllers {
    public partial class AccountController : BaseController {

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="type">日志类型：0为登录日志、其他为查看浏览器类型日志</param>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        /// <param name="message"></param>
        /// <param name="fromUrl"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loginLog(ICBCRMQueryFactory factory, int type, long userId, string userName, string message, string fromUrl = "") {
            string logType;
            // Type 0 maps to the login label; any other value, including negatives, maps to the
            // browser-type label.
            if (type == 0) {
                logType = "登录日志";
            } else {
                logType = "查看浏览器类型";
            }

            // A non-empty message replaces the default text; otherwise userId decides the outcome,
            // so type 0 with userId 0 gives the login label followed by the failure word.
            string msg = "";
            if (!string.IsNullOrEmpty(message)) msg = message;
            else msg = logType + (userId > 0 ? "成功" : "失败") + "！";

            if (string.IsNullOrEmpty(fromUrl)) fromUrl = "";
            HttpBrowserCapabilitiesBase bc = Request.Browser;
            // Request.Browser can be null, and then the device type stays empty.
            var deviceType = bc == null ? "" : bc.Type;

            msg += string.Format("接口路径：{0} | IP：{1} | 当前用户：{2} | 来源路径：{3} | 设备类型：{4} | 错误信息：{5}", Request.Url.ToString(), Request.UserHostAddress, userName, fromUrl, deviceType, message);

            // The retry takes another value from this same generator, so it does not reuse the id
            // whose save failed.
            var generator = new NumericSequentialIdentityGenerator();
            var logEntity = new Models.Entity.Logs() { Id = generator.Next, LogDate = DateTime.Now, IP = Request.UserHostAddress, Type = 1, ActionDescription = logType, ClientInfo = msg, UserId = userId, UserName = userName };

            try {
                factory.Repository.Save(logEntity, null, "");
                factory.Repository.SubmitChange();
            } catch {
                // Only a second failure is logged as an error, and neither failure escapes the
                // method.
                try {
                    Utils.MELVABEXAppContext.log.Info("保存日志失败，重新生成主键后重试");
                    logEntity.Id = generator.Next;
                    factory.Repository.Save(logEntity, null, "");
                    factory.Repository.SubmitChange();
                    Utils.MELVABEXAppContext.log.Info("重试保存日志成功");
                } catch (Exception ex) {
                    Utils.MELVABEXAppContext.log.Error("重试保存日志失败", ex);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AccountController() {

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void box(object t)
        {
            // A null argument is ignored; otherwise the base exception is logged, and Handle
            // returning true marks every inner exception as handled.
            if (t != null)
            {
                Utils.MELVABEXAppContext.log.Error("Unbox by 搴?", ((Task)t).Exception.GetBaseException());
                ((Task)t).Exception.Handle(exp => { return true; });
            }
        }
    }
}
