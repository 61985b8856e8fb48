/*
 * Validates mobile request headers against the logged-in session, optionally compresses responses,
 * and starts application-wide tasks once. MobileActionExecuting reads the client model, version
 * and device serial headers, checks that the device is bound to the current user, and stores them
 * in controller fields. For Android or iOS requests that are not anonymous, it also requires the
 * session's client flag values, and it rejects every request while the site is marked closed.
 * Initialize runs the shared start-up on every controller creation, but locking and flags keep
 * handler registration to once per application.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using System.IO.Compression;
using MELVABEX.Models.Exceptions;
using System.Threading.Tasks;
using MELVABEX.Utils;
using System.Data.SqlClient;
using Ionic.Zip;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class BaseController : Controller
    {
        /// <summary>
        /// 移动端变量的初始化
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void MobileActionExecuting(ActionExecutingContext filterContext, bool allowAnonymous)
        {
            var headers = filterContext.HttpContext.Request.Headers;

            var clientModel = headers[CLIENMODELEKEY];

            var clientVersionCode = headers[CLIENTVERSIONCODEKEY];

            var deviceSn = headers[DEVICESNKEY];

            // The headers are checked in order (model, version, serial), so a request missing
            // several reports only the first; a missing serial uses the device-not-bound code
            // instead.
            if (string.IsNullOrEmpty(clientModel))
            {
                throw new MELVABEXException("请求客户端的类型不明确", SERVERVALIDATEFAILCODE);
            }

            if (string.IsNullOrEmpty(clientVersionCode))
            {
                throw new MELVABEXException("请求客户端的版本号不明确", SERVERVALIDATEFAILCODE);
            }

            if (string.IsNullOrEmpty(deviceSn))
            {
                throw new MELVABEXException("请求客户端的设备序列号不明确", DEVICESNNOTBINDCODE);
            }

            // 验证登陆用户所拥有的序列号列表中是否包含本次请求的序列号
            var ship = MELVABEXSessionManager.Identity();
            var user = ship == null ? null : ship.Current;
            // DeviceSnList is looked up by key, so the serial must match a key exactly.
            // allowAnonymous does not skip this check; a request with no session identity fails
            // here whichever way that flag is set.
            if (user == null || !user.DeviceSnList.ContainsKey(deviceSn))
            {
                throw new MELVABEXException("请登录系统后再操作！", DEVICESNNOTBINDCODE);
            }

            // Only clients whose version code is 24 or above take their client model from the
            // logged-in user; older clients are treated as PC and so skip the Android/iOS session
            // checks below. A non-numeric version header throws a format exception here rather
            // than a MELVABEXException.
            if (Convert.ToInt32(clientVersionCode) >= 24)
            {
                this.HClientModel = (ClientModelType)user.ClientModel;
            }
            else
            {
                this.HClientModel = ClientModelType.Windows;
            }

            // These fields are set only after every header and binding check has passed, so later
            // code can read them as validated. The version text is parsed a second time here and
            // gives the same value.
            this.HClientVersionCode = Convert.ToInt32(clientVersionCode);

            this.HDeviceSn = deviceSn;

            // 登陆除外的接口都只能登陆后访问
            if (
                !allowAnonymous
                && (
                    ClientModelType.Android == this.HClientModel 
                    || ClientModelType.IOS == this.HClientModel
                )
            )
            {
                var clientFlage = (ClientFlage)MELVABEXSessionManager.Get("ClientFlage");                
                var epochTimestamp = clientFlage.EpochTimestamp;
                var nonce = clientFlage.Nonce;

                // Check epochTimestamp
                if (string.IsNullOrEmpty(epochTimestamp))
                {
                    throw new MELVABEXException("登录已过期，请重新登录", SERVERLOGINEXPIRECODE);
                }

                // Check nonce
                if (string.IsNullOrEmpty(nonce))
                {
                    throw new MELVABEXException("登录已过期，请重新登录", "");
                }
            }

            // The site-closed check runs last and applies to anonymous calls too. A request that
            // passes all other checks still fails while SiteOff is set.
            SiteGolbal siteGolbal = Golbal.GConfig;

            // Check is site close
            if (siteGolbal.SiteOff) {
                string strText;

                if (string.IsNullOrEmpty(siteGolbal.SiteOffMsg))
                {
                    strText = "系统正在升级，请稍后再试！";
                }
                else
                {
                    // A configured close message is resolved through the message table; an empty
                    // one falls back to the default mobile message.
                    strText = GetText(siteGolbal.SiteOffMsg);
                }
                
                throw new MELVABEXException(strText, "");
            }
        }

        /// <summary>
        /// Gzip/Deflate压缩响应的内容
        /// </summary>        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Compression(ActionExecutingContext context) {
            string acceptEncoding = context.HttpContext.Request.Headers["Accept-Encoding"];

            if (String.IsNullOrEmpty(acceptEncoding))
            {
                return;
            }

            // Lowercasing makes the match case-insensitive. Contains is a substring test, so any
            // header value containing "gzip" selects gzip.
            acceptEncoding = acceptEncoding.ToLower();

            var response = context.HttpContext.Response;

            // Gzip is tested first, so it wins when the client lists both encodings.
            if (acceptEncoding.Contains("gzip"))
            {
                // gzip
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
                // The new stream wraps the existing Filter rather than replacing it. The header
                // tells the client which decoder to apply to the body.
                response.AppendHeader("Content-Encoding", "gzip");                
            }
            else if (acceptEncoding.Contains("deflate"))
            {
                // deflate
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
                response.AppendHeader("Content-Encoding", "deflate");
            }
        }

        /// <summary>
        /// Executes custom tasks for base controller
        /// </summary>
        /// <param name="requestContext">The context within which the controller processes requests</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Initialize(System.Web.Routing.RequestContext requestContext)
        {
            // The base call runs first so the controller's request context is in place before the
            // shared start-up code is invoked.
            base.Initialize(requestContext);
            InitializeHandler(requestContext);
        }

        /// <summary>
        /// Registers and starts the init tasks and background services once per application
        /// </summary>
        /// <param name="requestContext">The context of the current request</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void InitializeHandler(object requestContext)
        {
            // This unlocked fast path lets each request after a full start-up return without
            // taking the lock.
            if (MELVABEXAppContext.Inited && MELVABEXAppContext.InitTaskStarted && MELVABEXAppContext.BackgroundServicesStarted)
            {
                return;
            }

            // When the application is not installed, nothing is registered or started. Each later
            // request checks the flag again, so start-up happens on the first request after
            // installation.
            if (!MELVABEXAppContext.Installed)
            {
                return;
            }

            // Each flag is checked again inside the lock, so concurrent first requests cannot run
            // Init twice or attach the same handlers twice.
            lock (MELVABEXAppContext.PuLock)
            {
                if (!MELVABEXAppContext.Inited)
                {
                    // The parameter is typed object, so it is cast back to the routing context
                    // that Initialize passed in.
                    MELVABEXAppContext.Init((System.Web.Routing.RequestContext)requestContext);
                }

                if (!MELVABEXAppContext.InitTaskStarted)
                {
                    // Handlers are added to multicast events, so they run in the order they are
                    // attached here. The flag check above stops them being attached again on later
                    // requests.
                    MELVABEXAppContext.OnInitTaskStart += AutoBackup;
                    MELVABEXAppContext.OnInitTaskStart += CrmDataInit;
                    MELVABEXAppContext.OnInitTaskStart += CustomerAndContactsUpdate;
                    MELVABEXAppContext.OnInitTaskStart += MarketCampaignUpdate;
                    MELVABEXAppContext.OnInitTaskStart += SmsInterfaceUpdate;
                    MELVABEXAppContext.OnInitTaskStart += ArticleTypeInit;
                    MELVABEXAppContext.StartInitTask(60000);
                }

                if (!MELVABEXAppContext.BackgroundServicesStarted)
                {
                    MELVABEXAppContext.OnBackgroundServicesStart += LicenseCertCheck;
                    MELVABEXAppContext.OnBackgroundServicesStart += UpdateCustomerServiceInfo;
                    MELVABEXAppContext.OnBackgroundServicesStart += InternationalBackgroundServices;
                    MELVABEXAppContext.OnBackgroundServicesStart += CenterExpertBackgroundServices;
                    MELVABEXAppContext.OnBackgroundServicesStart += UpdateInernationalBackgroundServices;
                    MELVABEXAppContext.OnBackgroundServicesStart += TemporaryStorageCustomer;
                    MELVABEXAppContext.OnBackgroundServicesStart += ContactsUpdate;
                    MELVABEXAppContext.OnBackgroundServicesStart += RemoveSysLog;
                    MELVABEXAppContext.OnBackgroundServicesStart += RemoveUserTrack;
                    MELVABEXAppContext.OnBackgroundServicesStart += AutoCheckExpireSales;
                    MELVABEXAppContext.OnBackgroundServicesStart += AutoCheckDoneContract;
                    MELVABEXAppContext.OnBackgroundServicesStart += RemoveExportFile;
                    MELVABEXAppContext.StartUpBackgroundTask(1800000, 180000);

                    // The task is started without being awaited, so the request does not wait for
                    // it. The continuation receives the finished task whether it succeeded or
                    // faulted.
                    Task.Factory.StartNew(BackgroundStartupAction).ContinueWith(LogFaultedTask);
                }
            }
        }

        #region BackgroundService Handlers
        /// <summary>
        /// 自动备份数据
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AutoBackup(object sender,object e)
        {
            // The (object, object) signature lets this method be attached to OnInitTaskStart; it
            // only hands the work to the backup class.
            MELVABEXDataBaseBackup.startAutoBackup();
        }
        #endregion
    }
}
