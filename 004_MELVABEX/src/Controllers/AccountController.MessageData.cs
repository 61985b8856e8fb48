using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class AccountController : BaseController
    {
        #region 最新消息提醒

        /// <summary>
        /// Nested in AccountController, so code elsewhere refers to it as
        /// AccountController.MsgData; one record serves follow-ups, services, complaints and mails
        /// alike.
        /// </summary>
        public class MsgData
        {
            public long Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Non-nullable, so an unset date stays DateTime.MinValue rather than null.
            /// </summary>
            public DateTime FindDate { get; set; }
            /// <summary>The reminders' member id as text, day start and mobile number (AccountController.ScheduleNotices).</summary>
            public string uid { get; set; }
            public DateTime time { get; set; }
            public string mobile { get; set; }
        }

        #endregion 最新消息提醒
    }
}
