using System;
using System.Web;
using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>Writes an operation into the action log (the rows SysLogFilter writes, type 0: an operation).</summary>
    public static class LogHelper
    {
        /// <summary>Writes a message to the application's log (Common.Logging).</summary>
        public static void Info(string text)
        {
            global::Common.Logging.LogManager.GetLogger(typeof(LogHelper)).Info(text);
        }

        /// <summary>Logs what the module did, in the name of the given member, else the request's.</summary>
        public static void ActionInfo(string module, string text, User user = null)
        {
            if (user == null && HttpContext.Current != null)
            {
                var member = MELVABEXSessionManager.Identity();
                user = member == null ? null : member.Current;
            }
            var request = HttpContext.Current == null ? null : HttpContext.Current.Request;
            MELVABEXAppContext.GetQueryFactory().NRepository.Save(new Logs
            {
                LogDate = DateTime.Now,
                IP = request == null ? "" : request.UserHostAddress,
                Type = 0,
                ActionDescription = module,
                ClientInfo = text,
                UserId = user == null ? 0 : user.Id,
                UserName = user == null ? "" : user.UserName
            });
        }
    }
}
