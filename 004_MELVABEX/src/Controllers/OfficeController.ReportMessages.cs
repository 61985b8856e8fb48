/*
 * Records who triggered three entity operations: adding a daily report, sending a daily report and
 * sending a calendar entry. For each, it stores the acting user's name and id as a JSON object in
 * the event's shared OPContext under the operation key, then marks the event cancelled. OPContext
 * must be a JObject or the cast throws.
 */
using MELVABEX.Utils;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.POIFS.FileSystem;
using NPOI.HSSF.Util;
using System.Web;
namespace MELVABEX.Controllers
{
    public partial class OfficeController: BaseController
    {
        /// <summary>
        /// 记录消息数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        static void SendMsgDaily(object sender, EntityChangedEventArgs args)
        {
            #region 日志信息
            // Each operation key is checked in its own if, and each block builds its own entry.
            if (args.CurProperty == Models.Entity.DailyReport.OP_ADD)
            {
                User sendUser = args.Entity as User;
                // A non-User entity adds no entry, but the event is still cancelled below.
                if (sendUser != null)
                {
                    var json = new JObject();
                    json.Add("fromName", sendUser.Name);
                    json.Add("username", sendUser.Id);
                    ((JObject)args.OPContext).Add(args.CurProperty, json);
                }
                // Cancelled whether or not a User was found.
                args.Cancled = true;
            }
            if (args.CurProperty == Models.Entity.DailyReport.OP_SEND)
            {
                User user = args.Entity as User;
                if (user != null)
                {
                    var json = new JObject();
                    json.Add("fromName", user.Name);
                    json.Add("username", user.Id);
                    ((JObject)args.OPContext).Add(args.CurProperty, json);
                }
                args.Cancled = true;
            }
            // Same handling, keyed by the calendar send operation rather than a daily report one.
            if (args.CurProperty == Models.Entity.Calendars.OP_SEND)
            {
                User user = args.Entity as User;
                if (user != null)
                {
                    var json = new JObject();
                    json.Add("fromName", user.Name);
                    json.Add("username", user.Id);
                    ((JObject)args.OPContext).Add(args.CurProperty, json);
                }
                args.Cancled = true;
            }
            #endregion
        }
    }
}
