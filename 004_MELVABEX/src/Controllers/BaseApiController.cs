using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Web.Mvc;
using System.Web;
using System.Web.Routing;
using MELVABEX.Models.Exceptions;
using Common.Logging;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;



namespace MELVABEX.Controllers
{
    public partial class BaseApiController : Controller
    {
       
        protected const string NOAUTHMESSAGE = "抱歉，您没有该权限！";

        protected const string REQUESTWITHKEY = "X-Requested-Model";
        /// <summary>
        /// 特殊客户端的标记
        /// </summary>
        protected const string CLIENMODELEKEY = "X-Client-Model";
        /// <summary>
        /// 客户端版本标记
        /// </summary>
        protected const string CLIENTVERSIONKEY = "X-Client-Version";
        /// <summary>
        /// 客户端版本标识
        /// </summary>
        protected const string CLIENTVERSIONCODEKEY = "X-Client-VersionCode";
        /// <summary>
        /// 客户端设备序列号标识
        /// </summary>
        protected const string DEVICESNKEY = "X-Client-DeviceSn";
        /// <summary>
        /// 客户端Token 标识
        /// </summary>
        protected const string TOKENKEY = "token";

        /// <summary>
        ///授权码异常
        /// </summary>
        protected const string LICENSECERTECODE = "600";

        /// <summary>
        /// 授权码异常
        /// </summary>
        protected const string LICENSECERTVERSIONECODE = "600.1";
        /// <summary>
        /// 授权码异常
        /// </summary>
        protected const string LICENSECERTEXPIRECODE = "600.2";
        /// <summary>
        /// 授权码异常
        /// </summary>
        protected const string LICENSECERTLOCKCODE = "600.3";
        /// <summary>
        /// 服务器端用户登录失效
        /// </summary>
        protected const string SERVERLOGINEXPIRECODE = "602";
        /// <summary>
        /// 设备未绑定
        /// </summary>
        protected const string DEVICESNNOTBINDCODE = "602.1";
        /// <summary>
        /// 服务器端校验异常
        /// </summary>
        protected const string SERVERVALIDATEFAILCODE = "603";
        /// <summary>
        /// 访问IP非法
        /// </summary>
        protected const string BLACKIPCODE = "604";
        /// <summary>
        /// 系统正在升级
        /// </summary>
        protected const string SITEOFFCODE = "605";
        /// <summary>
        /// 手机客户端版本太低
        /// </summary>
        protected const string APPMINVERSIONERRORCODE = "606";
        /// <summary>
        /// 请求的数据不存在
        /// </summary>
        protected const string DATANOTEXIST = "404";

        /// <summary>
        /// The H* fields are overwritten from request headers in OnActionExecuting before the
        /// action runs, so actions can read them. A missing header yields null from
        /// Request.Headers, not the empty initializer.
        /// </summary>
        protected string HRequestWith = "";
        /// <summary>
        /// Enum.TryParse sets the default enum value when parsing fails, so a missing or unknown
        /// header leaves the default model.
        /// </summary>
        protected ClientModelType HClientModel;
        /// <summary>
        /// Stays 0 when the header is missing or not an integer, and 0 counts as below the Android
        /// minimum version checked in OnActionExecuting.
        /// </summary>
        protected int HClientVersionCode;
        protected string HClientVersion = "";
        protected string HToken = "";
        protected string HDeviceSn = "";

        #region 基本通讯
        /// <summary>
        /// Defaults give a failed result with code "200". The created callback runs on the finished
        /// object before it is returned, so a caller can attach parse handlers, e.g. ToJson(true,
        /// data: list, created: ParseAddByAction).
        /// </summary>
        protected virtual ActionResult ToJson(bool result = false, string message = "", string code = "200",object data = null,Action<SysActionResult> created = null)
        {
            SysActionResult ret = new SysActionResult()
            {
                Result = result,
                Message = message,
                Code = code,
                Data = data
            };
            if (created != null)
                created(ret);

            return ret;
        }

        /// <summary>
        /// Same as ToJson but builds a SysActionResult2, so the callback must accept that type.
        /// </summary>
        protected virtual ActionResult ToJson2(bool result = false, string message = "", string code = "200", object data = null, Action<SysActionResult2> created = null)
        {
            SysActionResult2 ret = new SysActionResult2()
            {
                Result = result,
                Message = message,
                Code = code,
                Data = data
            };
            if (created != null)
                created(ret);

            return ret;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnException(ExceptionContext filterContext)
        {
            //异常错误信息返回格式为JSON
            string msg;
            string ErrorCode;
            MELVABEXException cbResultError;
            SysActionResult ret;

            // Leaves the result alone when there is no exception or an earlier filter already
            // handled it.
            if (filterContext.Exception == null || filterContext.ExceptionHandled)
            {
                return;
            }

            msg = filterContext.Exception.Message;
            ErrorCode = "500";
            // Only MELVABEXException carries a response code. Any other exception is reported as
            // "500" with its raw message.
            cbResultError = filterContext.Exception as MELVABEXException;

            // A MELVABEXException with an empty code, such as the site-off and opening-hours
            // errors, is still reported as "500".
            if (cbResultError != null)
            {
                if (!string.IsNullOrEmpty(cbResultError.Code))
                {
                    ErrorCode = cbResultError.Code;
                }
                MELVABEXAppContext.log.Error(msg, cbResultError);
            }
            else
            {
                MELVABEXAppContext.log.Error(msg, filterContext.Exception);
            }

            ret = new SysActionResult();
            ret.Code = ErrorCode;
            ret.Message = msg;
            ret.Result = false;

            // Setting ExceptionHandled stops MVC from running its own error handling, so the
            // client receives ret instead.
            filterContext.Result = ret;
            filterContext.ExceptionHandled = true;
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            string ClientModel;
            ClientFlage flag;
            string ClientVersionCode;
            bool Ok;
            SiteGolbal sg;
            string WarnMessege;

            DateTime today, now, endtime, StarTime;
            bool requestwith;
            User UserInfo;
            bool AllowAnonymous;
            LicenseState cs;


            // The license is checked first, before any header is read. Each non-Ok state listed
            // maps to its own 600.x code, and any other state falls through.
            cs = PELVORAAnswerBase.GetLicenseState();
            switch (cs)
            {
                case LicenseState.VersionError:
                    throw new MELVABEXException("非法呼叫中心！", LICENSECERTVERSIONECODE);
                case LicenseState.Error:
                    throw new MELVABEXException("非法授权码！", LICENSECERTECODE);
                case LicenseState.Expire:
                    throw new MELVABEXException("授权码已过期，请续费授权！", LICENSECERTEXPIRECODE);
                case LicenseState.Lock:
                    throw new MELVABEXException("系统由于违规操作授权码已被锁定！", LICENSECERTLOCKCODE);
            }

            flag = PELVORAAnswerBase.GetCurFlage();

            if (!flag.EnableMobileApp)
            {
                throw new MELVABEXException("程序异常(客户端接口未打开)！", "");
            }

            // When the request URL fails the host check, ResetOk is called only if the license
            // state was Ok, and the request is then rejected with code 600.
            if (!flag.ValidHost(Request.Url))
            {
                if (cs == LicenseState.Ok)
                {
                    PELVORAAnswerBase.ResetOk();
                }
                throw new MELVABEXException("非法请求！", LICENSECERTECODE);
            }

            HRequestWith = Request.Headers[REQUESTWITHKEY];
            ClientModel = Request.Headers[CLIENMODELEKEY];
            if (!string.IsNullOrEmpty(ClientModel))
            {
                // TryParse's return value is ignored, so a bad value silently leaves the default
                // model.
                Enum.TryParse(ClientModel, out HClientModel);
            }

            HClientVersion = Request.Headers[CLIENTVERSIONKEY];
            ClientVersionCode = Request.Headers[CLIENTVERSIONCODEKEY];
            if (!string.IsNullOrEmpty(ClientVersionCode))
            {
                int.TryParse(ClientVersionCode, out HClientVersionCode);
            }

            HToken = Request.Headers[TOKENKEY];
            HDeviceSn = Request.Headers[DEVICESNKEY];

            // This check comes before the AllowAnonymous check, so anonymous actions also need the
            // device serial header.
            if (string.IsNullOrEmpty(HDeviceSn))
            {
                throw new MELVABEXException("请求客户端的设备序列号不明确", DEVICESNNOTBINDCODE);
            }

            // Actions marked IgnoreMinVersion skip the version check. Only the Android model is
            // checked. A missing or non-numeric version code reads as 0 and is rejected with 606,
            // as is 23.
            requestwith = filterContext.ActionDescriptor.IsDefined(typeof(IgnoreMinVersionAttribute), true);
            if (!requestwith)
            {
                if (ClientModelType.Android == HClientModel)
                {
                    if (HClientVersionCode < 24)
                    {
                        throw new MELVABEXException("套打客户端最低版本号为24！", APPMINVERSIONERRORCODE);
                    }
                }
            }

            // With AppOff set, the configured message is used, or a default when it is empty. The
            // empty code makes OnException report it as "500".
            sg = (SiteGolbal)Golbal.GConfig;
            if (sg.AppOff)
            {
                WarnMessege = string.IsNullOrEmpty(sg.AppOffMsg) ? "系统正在升级，请稍后再试！" : sg.AppOffMsg;
                throw new MELVABEXException(WarnMessege, "");
            }

            // Both bounds are built on today's date, and the ends are inclusive. For example,
            // start 8:30 and end 17:00 let 17:00 through but reject 17:05 with a message showing
            // "08:30" and "17:00".
            if (sg.AppOpenTime)
            {
                today = DateTime.Now.Date;
                now = DateTime.Now;
                StarTime = today.AddHours((double)sg.AppStartHour).AddMinutes((double)sg.AppStartMinute);
                endtime = today.AddHours((double)sg.AppEndhour).AddMinutes((double)sg.AppEndMinute);
                if (now < StarTime || now > endtime)
                {
                    WarnMessege = string.Format("系统开放时间为{0}至{1}。", StarTime.ToString("HH:mm"), endtime.ToString("HH:mm"));
                    throw new MELVABEXException(WarnMessege, "");
                }
            }

            // Anonymous actions stop here, after the license, header, version and hours checks but
            // before login and device binding.
            AllowAnonymous = filterContext.ActionDescriptor.IsDefined(typeof(AllowAnonymousAttribute), true);
            if (AllowAnonymous)
            {
                return;
            }

            if (!MELVABEXSessionManager.IsAuthenticated())
            {
                throw new MELVABEXException("用户未登录无法进行相关操作！", "403");
            }

            // Reaching this line means the session is authenticated, so the current identity is
            // cast straight to User.
            UserInfo = (User)MELVABEXSessionManager.Identity(null).Current;

            // Actions marked IgnoreDeviceSn need a login but no bound device.
            Ok = filterContext.ActionDescriptor.IsDefined(typeof(IgnoreDeviceSnAttribute), true);
            if (Ok)
            {
                return;
            }

            // The device passes if its serial is a key in the user's DeviceSnList, or if the
            // flag's host equals the fixed demo host. Otherwise it is rejected with 602.1.
            if (UserInfo.DeviceSnList.ContainsKey(HDeviceSn))
            {
                return;
            }

            if (flag.Host.Equals("demo.example"))
            {
                return;
            }

            throw new MELVABEXException("请登录系统后再操作！", DEVICESNNOTBINDCODE);
        }

















        protected override void Initialize(RequestContext requestContext)
        {
            // The base call runs first so the controller's request context is set before the app
            // is initialised.
            base.Initialize(requestContext);
            InitializeHandler(requestContext);
        }

        private static void InitializeHandler(object requestContext)
        {

            // Installed and Inited are read under the shared lock, so concurrent requests cannot
            // run this check-and-Init together. Nothing is initialised while the app is not
            // installed.
            lock (MELVABEXAppContext.PuLock)
            {
                if (!MELVABEXAppContext.Installed)
                    return;
                //初始化App
                if (!MELVABEXAppContext.Inited)
                {
                    MELVABEXAppContext.Init((RequestContext)requestContext);
                }
            }
        }

        /// <summary>
        /// Returns a SQL WHERE fragment limiting rows to what the member may see for a resource.
        /// The empty string means no restriction and only happens for a super admin; a UserDefined
        /// rule with an empty user list matches no rows. Callers must handle an empty result before
        /// joining it with AND.
        /// </summary>
        protected string GetSqlIn(MemberShip memberShip, long resourceId, String field = "AddBy", String tableName = "",bool isString = false) {


            string strSql = string.Empty;
            RoleAuths auth;
            RoleDataAuth dataauth;
            List<string> l;
            String idsText;
            long UserId;
            String userIdText;
            if (memberShip.IsSuperAdmin)//持有超级管理员权限
            {
                return strSql;
            }
            // A member with no authority record for the resource gets " 1=2 ", which matches no
            // rows.
            auth = memberShip.GetDataAuth(resourceId);
            if (auth != null)
            {
                dataauth = auth.RoleDataAuth;
                switch (dataauth.DataAuthModal)
                {
                    // A non-empty always-true condition on the id column, so callers can AND it
                    // like any other fragment.
                    case DataAuthModal.NoLimitAuth:
                        strSql = "id > 0";
                        break;
                    // Matches rows whose field is a user sharing a dictionary group with the
                    // current member. With tableName "c", field "AddBy" and member id 7, it gives
                    // "c.AddBy in (select id from QDS_USER u where u.did in(select t.did from
                    // QDS_USER_DICT_RELATE t where t.uid =7))". isString quotes the id as '7'.
                    case DataAuthModal.Group:
                        idsText = string.Format("{0}", memberShip.Current.Id);
                        if (isString)
                            idsText = string.Format("'{0}'", idsText);
                        strSql = !"".Equals(tableName) ? String.Format(@"{0}.{1} in (select id from QDS_USER u where u.did in(select t.did from QDS_USER_DICT_RELATE t where t.uid ={2}))", tableName, field, idsText)
                        : String.Format(@" {0} in (select id from QDS_USER u where u.did in(select t.did from QDS_USER_DICT_RELATE t where t.uid ={1}))", field, idsText);
                        break;
                    case DataAuthModal.CustomAth:
                        // A single user gives an equality test. For example, field "AddBy", user
                        // 12 and isString true give "AddBy='12'".
                        if (dataauth.Users.Count == 1)
                        {
                            UserId = dataauth.Users[0];
                            userIdText = UserId.ToString();
                            if (isString)
                                userIdText = string.Format("'{0}'", userIdText);
                            strSql = !"".Equals(tableName) ? String.Format(@"{0}.{1}={2}", tableName, field, userIdText)
                            : String.Format(@"{0}={1}", field, userIdText);
                        }
                        else if (dataauth.Users.Count > 1)
                        {
                            // Several users become an IN list. For example, users 3 and 5 give
                            // "AddBy in (3,5)", or "c.AddBy in (3,5)" with tableName "c".
                            l = new List<string>();
                            foreach (var uid in dataauth.Users)
                            {
                                l.Add(isString ? string.Format("'{0}'", uid) : uid.ToString());
                            }
                            idsText = string.Join(",", l);

                            strSql = !"".Equals(tableName) ? string.Format(@"{0}.{1} in ({2})", tableName, field, idsText)
                            : String.Format(@"{0} in ({1})", field, idsText);
                        }
                        else
                        {
                            strSql = " 1=2 ";
                        }
                        // A DataAuthModal value not listed in this switch leaves strSql as the
                        // empty string.
                        break;
                    
                }

            }
            else
            {
                strSql = " 1=2 ";//没有该资源权限
            }

            return strSql;

        }

        #region Json解析

        protected virtual EventHandler<ParsePropEventArgs> OnParseNoUser(string PropName = "AddBy")
        {
            // Names are split on commas without trimming and matched exactly, so in "AddBy,
            // UpdateBy" the second name is " UpdateBy".
            var plist = PropName.Split(',').ToList();

            return (sender, args) =>
            {
                if (plist.IndexOf(args.PropName) != -1)
                {
                    args.Handled = true;
                }
            };
        }

        protected virtual EventHandler<ParsePropEventArgs>
            OnParseDict(ICBCRMQueryFactory factory, string PropNames, List<long> dids = null)
        {
            var plist = PropNames.Split(',').ToList();

            // Splits the comma-separated names and delegates to the list overload.
            return OnParseDict(factory, plist, dids);
        }

        /// <summary>
        /// For each listed property holding a dictionary id, adds a sibling key "Name," holding the
        /// dictionary text (empty when the id is unknown); dids limits the dictionaries read.
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseDict(ICBCRMQueryFactory factory, List<string> PropNames, List<long> dids = null)
        {
            var query = factory.Query<DictionaryData>();
            if (dids != null && dids.Count > 0)
                query = query.Where(d => d.DictionaryId.In(dids));
            // The query runs once, when the handler is built, and the loaded dictionaries are
            // reused for every property the handler sees.
            var dicts = query.ToList();
            return (sender, args) =>
            {
                if (PropNames.IndexOf(args.PropName) == -1)
                    return;
                long id;
                // The id comes from the value's string form. For example, Val 15 with an entry
                // whose Id is 15 and Data is "Open" adds "Status," = "Open" for a property named
                // Status. A null or non-numeric value adds "".
                var dict = args.Val != null && long.TryParse(args.Val.ToString(), out id) ? dicts.Find(d => d.Id == id) : null;
                // Handled is not set here, so the original property is still processed alongside
                // the added key.
                args.JObject[args.PropName + ","] = dict == null ? "" : dict.Data;
            };
        }

        /// <summary>
        /// Writes each listed property holding a user as {Id, Name} (the keys can be renamed).
        /// </summary>
        protected virtual EventHandler<ParsePropEventArgs> OnParseUser(string PropNames, string idKey = null, string nameKey = null)
        {
            var plist = PropNames.Split(',').ToList();
            return (sender, args) =>
            {
                var user = args.Val as User;
                // Skips a property already handled by an earlier handler, a value that is not a
                // User, or a name not in the list.
                if (args.Handled || user == null || plist.IndexOf(args.PropName) == -1)
                    return;
                args.Handled = true;
                // For example, AddBy holding a user with Id 3 becomes {"Id":3,"Name":<FullName>},
                // and idKey or nameKey replace the key names.
                args.JObject[args.PropName] = new JObject(new JProperty(idKey ?? "Id", user.Id), new JProperty(nameKey ?? "Name", user.FullName));
            };
        }
        

        protected virtual Action<SysActionResult> IgnoreParseProp(string PropsStr)
        {
            // A null or empty argument marks the four audit properties AddBy, AssetBy, UpdateBy
            // and DeleteBy.
            var props = string.IsNullOrEmpty(PropsStr) ?
                new string[] { "AddBy", "AssetBy", "UpdateBy", "DeleteBy" } : PropsStr.Split(',');
            // The returned action has the created-callback signature of ToJson, so it can be
            // passed straight to it, and it subscribes one handler on the result.
            return (ret) =>
            {
                ret.OnParseProp += (sender, args) =>
                {
                    if (props.Contains(args.PropName))
                        args.Handled = true;
                };
            };
        }

        protected virtual void ParseAddByAction(SysActionResult ret)
        {
            // Matches ToJson's created signature, so it can be passed as ToJson(..., created:
            // ParseAddByAction) to write AddBy as {Id, Name}.
            ret.OnParseProp += OnParseUser("AddBy", null, null);
        }

        protected virtual void ParseNoAddByAction(SysActionResult ret)
        {
            // Has the same effect as IgnoreParseProp("AddBy") but handles only that one name.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "AddBy")
                    args.Handled = true;
            };
        }
        #endregion
        #endregion
    }
}
