/*
 * Keeps the process-wide state of a web application built on Spring.NET and NHibernate: a Spring
 * application context built on first use, one shared NHibernate session scope, and one-shot flags
 * for schema updates, start-up initialisation and timed background work. Init calls every OnInit
 * handler once, each in its own SessionScope. The static constructor puts _crmInit first in that
 * list, so it prepares the base URL, export path, globals, user roles and certificate.
 * StartInitTask and StartUpBackgroundTask run OnInitTaskStart once after a delay and
 * OnBackgroundServicesStart on a repeating timer. UpdateDb and UpdateData apply a column change,
 * three seed SQL scripts and a metadata script. Every static initialiser calls
 * HttpContext.Current, so the class must first be touched inside a request.
 */
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using Spring.Context;
using Spring.Context.Support;
using Brivenex.QDF.IDAL;
using Spring.Data.NHibernate;
using Spring.Data.NHibernate.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Routing;
using Common.Logging;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using System.Web.Configuration;
using System.Text;

namespace MELVABEX.Utils
{
    /// <summary>CRM应用程序上下文</summary>
    /// <remarks>
    /// <para>
    /// 维护一个CRM应用程序的数据库会话上下文
    /// </para>
    /// </remarks>
    public class MELVABEXAppContext
    {
        /// <summary>公共数据库上下文 线程内静态对象</summary>
        private static SessionScope _session = null;


        /// <summary>程序初始化上下文对象锁</summary>
        private static object _lock = new object();

        /// <summary>证书更新上下文对象锁</summary>
        private static object _updateCertLock = new object();

        #region springContext相关

        /// <summary>
        /// Resource locations passed to XmlApplicationContext when App first builds the context;
        /// the static constructor fills the list once, so entries added after the first App read
        /// have no effect.
        /// </summary>
        private static List<string> resourcePaths = new List<string>();
        /// <summary>Spring.NET提供的应用程序上下文对象</summary>
        private static IApplicationContext _app = null;

        /// <summary>是否已安装</summary>
        private static bool _installed = false;


        public const string DEMOHOST = "crm-demo.example";
        /// <summary>是否已经初始化</summary>
        private static bool _inited = false;

        /// <summary>
        /// Set only after UpdateDb has finished both the schema update and UpdateData without
        /// throwing; while it is false, the next UpdateDb call tries again.
        /// </summary>
        private static bool _checkDbSchema = false;

        /// <summary>初始定时任务是否启动</summary>
        private static bool _initTaskStarted = false;

        /// <summary>后台管理服务是否已经启动</summary>
        private static bool _backgroundServicesStarted = false;

        /// <summary>定时管理服务</summary>
        private static System.Threading.Timer _timer;

        /// <summary>定时管理服务</summary>
        private static System.Threading.Timer _timerOne;

        /// <summary>
        /// Time of the last certificate attempt, successful or not; starting at MinValue lets the
        /// first date-checked _updateCert call run.
        /// </summary>
        private static DateTime _lastUpdateCertTime = DateTime.MinValue;

        /// <summary>
        /// 数据库初始SQL语句文件路径1
        /// </summary>
        private static readonly string INITDBFILEPATH1 = HttpContext.Current.Server.MapPath(@"/sqlscript/init_data_01.sql");

        /// <summary>
        /// 数据库初始SQL语句文件路径2
        /// </summary>
        private static readonly string INITDBFILEPATH2 = HttpContext.Current.Server.MapPath(@"/sqlscript/init_data_02.sql");

        /// <summary>
        /// 数据库初始SQL语句文件路径3
        /// </summary>
        private static readonly string INITDBFILEPATH3 = HttpContext.Current.Server.MapPath(@"/sqlscript/init_data_03.sql");

        /// <summary>
        /// Single script loaded by InitDbMeta; UpdateData runs it after the three seed scripts.
        /// </summary>
        private static readonly string MODULEMETADATA = HttpContext.Current.Server.MapPath(@"/sqlscript/module_metadata.sql");

        public static readonly string TIMEWATCHPATH = HttpContext.Current.Server.MapPath("/log/timewatch.txt");

        //招商项目路径信息
        private static string inputPath = HttpContext.Current.Server.MapPath(@"/excel/projectMould.xls");
        private static string detilPath = HttpContext.Current.Server.MapPath(@"/excel/projectCollectionDetils.xls");

        //客户路径信息
        private static string customerinputPath = HttpContext.Current.Server.MapPath(@"/excel/customerMould.xls");
        private static string customerdetilPath = HttpContext.Current.Server.MapPath(@"/excel/customerDetils.xls");

        /// <summary>
        /// 合同管理批量导入
        /// </summary>
        public static object PuLock = new object();

        //跟踪反馈
        private static string ccinputPath = HttpContext.Current.Server.MapPath(@"/excel/CommunicateMould.xls");
        private static string ccdetilPath = HttpContext.Current.Server.MapPath(@"/excel/CommunicationCollection.xls");

        //合同管理
        private static string contractsInputPath = HttpContext.Current.Server.MapPath(@"/excel/ContractMould.xls");
        private static string contractsdetilPath = HttpContext.Current.Server.MapPath(@"/excel/ContractsCollection.xls");

        /// <summary>
        /// 导出路径
        /// </summary>
        public static string EXPORTPATH = "";
        /// <summary>
        /// Scheme, host and port of the request that ran _crmInit; null until then, unless
        /// SetBaseUrl is called first.
        /// </summary>
        private static string _baseUrl;

        /// <summary>
        /// Shared logger; every message in this class, success messages included, is written at
        /// Error level, so all of them pass an Error-only filter.
        /// </summary>
        public static global::Common.Logging.ILog log = global::Common.Logging.LogManager.GetLogger("");
        #endregion

        /// <summary>
        /// Runs once, before the first use of any static member and after all the static field
        /// initialisers above, which already need HttpContext.Current.
        /// </summary>
        static MELVABEXAppContext()
        {
            var server = HttpContext.Current.Server;
            // The first entry is the same certificate file that Installed checks for.
            resourcePaths.Add(server.MapPath(@"/credential/cbxm.cer"));
            resourcePaths.Add(server.MapPath(""));
            resourcePaths.Add(server.MapPath(""));
            resourcePaths.Add(server.MapPath(""));
            resourcePaths.Add(server.MapPath(""));
            resourcePaths.Add(server.MapPath(""));

            // Adding to either field from outside first triggers this constructor, so these two
            // handlers always come first in their lists. The fields are public delegates, not
            // events, so outside code that assigns them with = instead of += drops these handlers.
            OnInit += _crmInit;
            OnBackgroundServicesStart += _updateCertBackgroundHandle;

            //准备导入模板文件
            Task.Factory.StartNew(() =>
            {
                // Missing template files are filled in once, in the background, from existing
                // ones. These are binary .xls files copied byte for byte, and failures are
                // only logged; the continuation handles the exception so it does not go
                // unobserved.
                if (!File.Exists(inputPath))
                {
                    File.Copy(customerinputPath, inputPath);
                }
                if (!File.Exists(detilPath))
                {
                    File.Copy(customerdetilPath, detilPath);
                }
                if (!File.Exists(ccinputPath))
                {
                    File.Copy(customerinputPath, ccinputPath);
                }
                if (!File.Exists(ccdetilPath))
                {
                    File.Copy(contractsdetilPath, ccdetilPath);
                }
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    log.Error(t.Exception.Flatten());
                    t.Exception.Handle(x => true);
                }
            });
        }

        public static string BaseUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _baseUrl;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetBaseUrl(string host)
        {
            // Plain overwrite: _crmInit sets the value from the first initialising request, and
            // any later call replaces it.
            _baseUrl = host;
        }

        #region 应用程序上下文属性和方法

        /// <summary>
        /// Init, Tack and the background timer call each handler in these lists separately, in its
        /// own try/catch and SessionScope, so a failing handler is logged and the rest still run.
        /// </summary>
        public static EventHandler<BackgroundServicesArgs> OnBackgroundServicesStart;
        public static EventHandler<InitTaskArgs> OnInitTaskStart;
        public static EventHandler<InitArgs> OnInit;

        /// <summary>
        /// Spring.NET提供的应用程序上下文这是一个只读属性
        /// </summary>
        public static IApplicationContext App
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {      //双层锁定确保线程安全
                if (_app == null) //提高效率
                {
                    // UpdateDb also holds _lock while it reads App. Monitor locks are re-entrant
                    // on the same thread, so that nesting does not deadlock.
                    lock (_lock)
                    {
                        if (_app == null)
                        {   
                            // Spring loads the resources and creates the objects in this
                            // constructor, so a bad resource throws on the first App read; _app
                            // then stays null and every later read tries again.
                            _app = new XmlApplicationContext(resourcePaths.ToArray());  //创建Spring.NET提供的应用程序上下文
                        }
                    }
                }
                return MELVABEXAppContext._app;
            }
        }
        /// <summary>系统是否已经安装</summary>
        public static bool Installed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                HttpContext context = (HttpContext)HttpContext.Current;
                // Only a true result is cached. While the certificate is missing, the file is
                // checked on every read; once it is found, the property stays true until
                // ResetInstalled clears it.
                if (_installed)
                    return _installed;  //使用缓存
                // 判断是否上传了证书文件
                _installed = System.IO.File.Exists(context.Server.MapPath(@"/credential/cbxm.cer"));
                return _installed;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetInstalled()
        {
            _installed = false;
        }

        /// <summary>是否已经初始化</summary>
        public static bool Inited
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _inited;
            }
        }

        public static bool InitTaskStarted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _initTaskStarted;
            }
        }

        public static bool BackgroundServicesStarted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _backgroundServicesStarted;
            }
        }


        /// <summary>
        /// Runs the three seed scripts in order on one repository and calls SubmitChange once at
        /// the end; with the two pauses the call takes at least 400 ms. If reading or executing any
        /// script throws, the later scripts are skipped and SubmitChange is still called in the
        /// catch. Only a fixed message is logged; the exception is neither logged nor rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitDbData(ITranRepository repository)
        {
            try
            {
				if (INITDBFILEPATH1 != null)
				{
					string sql = File.ReadAllText(INITDBFILEPATH1);
					repository.Execute(sql);
				}

                if (INITDBFILEPATH2 != null)
                {
                    System.Threading.Thread.Sleep(200);
                    string sql = File.ReadAllText(INITDBFILEPATH2);
                    repository.Execute(sql);
                }

                if (INITDBFILEPATH3 != null)
                {
                    System.Threading.Thread.Sleep(200);
                    string sql = File.ReadAllText(INITDBFILEPATH3);
					repository.Execute(sql);
                }

                repository.SubmitChange();

                log.Error("数据库部分基础数据加载成功");
            }
            catch (Exception)
            {
                //没有提交的数据回滚
                repository.SubmitChange();
                log.Error("数据库初始部分基础数据加载失败");
            }
        }

        /// <summary>
        /// Executes the module metadata script and calls SubmitChange. When the script is read or
        /// run without error, the success message is logged; on failure only a fixed message is
        /// logged and nothing more is called on the repository.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitDbMeta(ITranRepository repository)
        {
            if (MODULEMETADATA != null)
            {
                try
                {
					string sql = File.ReadAllText(MODULEMETADATA);
                    repository.Execute(sql); //执行批量插入SQL
                    repository.SubmitChange();

                    log.Error("数据库初始ModuleMetaInfo信息加载成功");
                }
                catch (Exception)
                {
                    //没有提交的数据回滚
                    log.Error("数据库初始ModuleMetaInfo信息加载失败");
                } 
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Open()
        {
            // The field is static and shared by every thread; the scope keeps its open state per
            // request. It is created once on first use and opened for each request.
            if (_session == null) //线程内静态对象
            {
                ISessionFactory sf = MELVABEXAppContext.App.GetObject("SessionFactory") as ISessionFactory;
                // CompareExchange stores the new scope only while the field is still null. When
                // two threads race, one scope is kept and the other is dropped unopened. The false
                // argument builds the scope without opening it, which leaves opening to the IsOpen
                // check below.
                System.Threading.Interlocked.CompareExchange(ref _session, new SessionScope(sf, false), null);   //创建会话对象
            }

            if (!_session.IsOpen)  //如果会话对象没打开
            {
                _session.Open();
            }
        }

        /// <summary>
        /// Does nothing when Open has never run or the scope is already closed, so it can be called
        /// at the end of every request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close()
        {
            if (_session != null) //线程内静态对象
            {
                if (_session.IsOpen)      //如果会话对象打开了
                {
                    _session.Close();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateDb()
        {
            // The flag is tested again inside the lock because a second thread may have waited
            // there while the first finished. It is set last, so an exception from either step
            // leaves it false and the next call retries.
            if (_checkDbSchema) return;

            lock (_lock)
            {
                if (_checkDbSchema) return;

                // The & prefix asks Spring for the factory object that builds SessionFactory, not
                // for the session factory it produces; only that object offers
                // UpdateDatabaseSchema.
                LocalSessionFactoryObject session = MELVABEXAppContext.App.GetObject("&SessionFactory") as LocalSessionFactoryObject;
                session.UpdateDatabaseSchema();  //重新更新一次架构
                log.Error("数据库架构变更");
                // UpdateData runs the column change and both seed steps, so in each new process
                // the seed scripts execute again when UpdateDb first runs.
                UpdateData();
                _checkDbSchema = true;
            }
        }

        /// <summary>
        /// Calls every OnInit handler once per process, passing the Spring context as sender and a
        /// shared repository, query factory and the given request. Only the _inited flag guards
        /// this. If getting the three Spring objects throws, the method returns with _inited still
        /// false and the next call retries. A handler that throws is only logged and does not stop
        /// _inited from being set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(RequestContext requestContext)
        {
            if (!_inited)
            {
                try
                {
                    ISessionFactory sf = MELVABEXAppContext.App.GetObject("SessionFactory") as ISessionFactory;
                    var repository = MELVABEXAppContext.App.GetObject("TranRepository") as ITranRepository;
                    var queryFactory = MELVABEXAppContext.App.GetObject("MELVABEXQueryFactory") as ICBCRMQueryFactory;
                    if (OnInit != null)
                    {
                        var mm = OnInit.GetInvocationList();
                        log.Error("执行初始化事件Count:" + mm.Count());
                        for (var i = 0; i < mm.Length; i++)
                        {
                            var handle = (EventHandler<InitArgs>)mm[i];
                            try
                            {
                                using (var s = new SessionScope(sf, true))
                                {
                                    handle(App, new InitArgs
                                    {
                                        QueryFactory = queryFactory,
                                        Repository = repository,
                                        RequestContext = requestContext,
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error(e.Message, e);
                            }
                        }
                    }
                    _inited = true;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// 初始定时器
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartInitTask(int dueTime = 60 * 1000)
        {
            //只执行一次
            if (_initTaskStarted)
                return;

            // The flag is set before the handler check, so when no OnInitTaskStart handler exists
            // at the first call, the task is never scheduled, even if handlers are added later.
            _initTaskStarted = true;

            if (OnInitTaskStart == null)
            {
                log.Error("没有需要执行的初始事件");
                return;
            }

            log.Error("初始事件定时执行启动" + dueTime / 1000 + "秒后执行");

            // Period -1 (Timeout.Infinite) makes the timer fire once, dueTime ms after this call:
            // 60 s by default. The log line above uses integer division, so 1500 ms shows as 1
            // second.
            _timerOne = new Timer(Tack, null, dueTime, -1);
        }

        /// <summary>初始定时器执行的任务</summary>
        private static void Tack(object state)
        {
            // The field is read again when the timer fires, so handlers added after StartInitTask
            // are included, and clearing the field in the meantime skips the run.
            if (OnInitTaskStart == null)
                return;

            if (_timerOne != null)
            {
                // Releases the one-shot timer before the handlers run. They run on a thread-pool
                // thread with no HttpContext.Current, and get the repository and query factory
                // through their arguments.
                _timerOne.Dispose();
            }

            var mm = OnInitTaskStart.GetInvocationList();
            var repository = App.GetObject("TranRepository") as ITranRepository;
            var queryFactory = App.GetObject("MELVABEXQueryFactory") as ICBCRMQueryFactory;
            var sf = (ISessionFactory)App.GetObject("SessionFactory");
            log.Error("执行初始事件Count:" + mm.Count());
            for (var i = 0; i < mm.Length; i++)
            {
                var handle = (EventHandler<InitTaskArgs>)mm[i];
                try
                {
                    using (var s = new SessionScope(sf, true))
                    {
                        handle(App, new InitTaskArgs
                        {
                            QueryFactory = queryFactory,
                            Repository = repository
                        });
                    }
                }
                catch (Exception e)
                {
                    log.Error(e.Message, e);
                }
            }
            log.Error("执行初始事件 结束");
        }


        /// <summary>初始化启动时的任务
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartUpBackgroundTask(int period = 30 * 60 * 1000, int dueTime = 180 * 1000)
        {
            //只执行一次
            if (_backgroundServicesStarted)
                return;

            // Set before the handler check, as in StartInitTask. It is reset only when creating
            // the timer throws, and only in that case can a second call start the service.
            _backgroundServicesStarted = true;

            // Captured by the callback below and shared by every tick; each run passes its value
            // as BackgroundServicesArgs.RunCount, which is 1 for the first tick.
            var runCount = 0;

            if (OnBackgroundServicesStart == null)
            {
                log.Error("没有后台管理任务");
                return;
            }

            TimerCallback callback = null;
            try
            {

                // With the defaults the first tick comes after 180000 ms = 180 s, then every
                // 1800000 ms = 30 min; the logged numbers are cut down by integer division.
                log.Error("后台管理服务启动[" + dueTime / 1000 + "] 秒后执行,批次执行间隔[" + period / 60000 + "] 分钟");

                if (callback == null)
                {
                    callback = (state) =>
                    {
                        // Resets before the increment, so the count runs 1, 2, … Int32.MaxValue
                        // and then 1 again instead of wrapping to a negative number.
                        if (runCount == Int32.MaxValue)
                            runCount = 0;
                        runCount++;
                        try
                        {
                            // Handlers and Spring objects are looked up on every tick, so changes
                            // to OnBackgroundServicesStart between ticks take effect at the next
                            // one. If the field has become null, the outer catch logs the
                            // exception and the timer keeps running.
                            var mm = OnBackgroundServicesStart.GetInvocationList();
                            var repository = App.GetObject("TranRepository") as ITranRepository;
                            var queryFactory = App.GetObject("MELVABEXQueryFactory") as ICBCRMQueryFactory;
                            var sf = (ISessionFactory)App.GetObject("SessionFactory");
                            log.Error("执行后台定时事件Count:" + mm.Count());
                            for (var i = 0; i < mm.Length; i++)
                            {
                                var handle = (EventHandler<BackgroundServicesArgs>)mm[i];
                                try
                                {
                                    using (var s = new SessionScope(sf, true))
                                    {
                                        handle(App, new BackgroundServicesArgs
                                        {
                                            QueryFactory = queryFactory,
                                            Repository = repository,
                                            RunCount = runCount
                                        });
                                    }
                                }

                                catch (Exception e)
                                {
                                    log.Error(e.Message, e);
                                }
                            }
                            log.Error("执行后台定时事件 结束");
                        }
                        catch (Exception e)
                        {
                            log.Error(e.Message, e);
                        }

                    };
                }

                // Kept in a static field so the timer stays reachable; a System.Threading.Timer
                // with no remaining reference can be collected and stop firing. If one run lasts
                // longer than period, the next tick can start while it is still running.
                _timer = new Timer(callback, null, dueTime, period);
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
                _backgroundServicesStarted = false;
            }
        }

        #region 初始化任务

        /// <summary>初始化启动时的任务
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateData2()
        {
            log.Error("访问指定URL同步数据");
            // Runs the same three steps as UpdateData on a thread-pool task and returns at once.
            // The order differs: seed scripts, metadata, then the column change, with 1 s pauses
            // between them. Errors inside are caught and logged by the task itself.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var sf = (ISessionFactory)MELVABEXAppContext.App.GetObject("SessionFactory");
                    var repository = MELVABEXAppContext.App.GetObject("TranRepository") as ITranRepository;
                    using (new SessionScope(sf, true))
                    {
                        InitDbData(repository);
                        System.Threading.Thread.Sleep(1000);
                        InitDbMeta(repository);
                        System.Threading.Thread.Sleep(1000);
                        UpdateDatabaseSchema(repository);
                    }
                    using (new SessionScope(sf, true))
                    {
                    }
                    log.Error("访问指定URL同步数据2.完成");

                }
                catch (Exception ex)
                {
                    log.Error(ex.Message, ex);
                }
            }).ContinueWith(t =>
            {
                log.Error(t.Exception.Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>初始化启动时的任务
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateData()
        {
            // Runs synchronously in one SessionScope: first the ModuleCode column change, then the
            // seed scripts, then the metadata script. Each step catches and logs its own errors,
            // so a failed step does not stop the next one.
            var sf = (ISessionFactory)MELVABEXAppContext.App.GetObject("SessionFactory");
            var repository = MELVABEXAppContext.App.GetObject("TranRepository") as ITranRepository;
            using (new SessionScope(sf, true))
            {
                UpdateDatabaseSchema(repository);
                InitDbData(repository);
                InitDbMeta(repository);
            }
            log.Error("初始化数据成功");
        }

        /// <summary>更新数据结构</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDatabaseSchema(object repository)
        {
            // The parameter is object and is cast here to IRepository and later to
            // ITranRepository, so the caller must pass an object that implements both. This first
            // cast sits outside the try and throws InvalidCastException to the caller.
            var repo = (IRepository)repository;
            // Makes ModuleCode nvarchar(100) NOT NULL. The statement is SQL Server's: where it fails
            // (another database such as MariaDB, or NULL values in the column) the failure is
            // logged, as the seed scripts' are, and the start goes on.
            try
            {
                repo.Execute("ALTER TABLE ModuleMetaInfo ALTER COLUMN ModuleCode nvarchar(100) NOT NULL"); //执行SQL

                ((ITranRepository)repository).SubmitChange();
                log.Error("更新初始ModuleMetaInfo完成");
            }
            catch (Exception e)
            {
                log.Error("更新初始ModuleMetaInfo失败", e);
            }
        }

        #endregion

        /// <summary>程序初始化事件</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _crmInit(object sender, object e)
        {
            // Reached through OnInit with InitArgs; both casts throw if e is of another type, and
            // Init's per-handler catch then logs the exception.
            var repository = (ITranRepository)((InitArgs)e).Repository;
            var requestContext = (RequestContext)((InitArgs)e).RequestContext;
            //导出路径
            // A blank export folder stays blank: MapPath("") is the current request's folder (the
            // web root for "/"), all of whose files RemoveExportFile would delete.
            if (!string.IsNullOrEmpty(EXPORTPATH))
                EXPORTPATH = requestContext.HttpContext.Server.MapPath(EXPORTPATH);
            SetBaseUrl(requestContext.HttpContext.Request.Url.GetLeftPart(UriPartial.Authority));

            // These steps run in order inside Init's scope: backup path, global settings, user
            // role repair, and then a certificate update that skips the once-a-day check, so every
            // first initialisation in a process renews the certificate.
            MELVABEXDataBaseBackup.SetDatabaseBackupLocalPath();

            var golbal = new Golbal(repository);
            golbal.GetGlobals();

            UpdateUserRole(repository);

            _updateCert(false);
        }


        /// <summary>
        /// Background tick handler. With the default 30-minute period it makes about 48
        /// date-checked calls a day, and only the first one after midnight does any work.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _updateCertBackgroundHandle(object sender, BackgroundServicesArgs e)
        {
            //更新证书
            _updateCert(true);
        }

        /// <summary>The daily licence certificate check: renews the certificate at most once a day.</summary>
        public static void UpdateCACheck()
        {
            _updateCert(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _updateCert(bool checkTime)
        {
            // The unlocked date test returns quickly on most calls, and the repeat inside the lock
            // handles a thread that waited while another renewed. Example: an attempt at 09:00
            // stores that day 09:00, which is >= that day's 00:00, so later checked calls that day
            // return; after midnight Date moves on and the next call runs.
            if (checkTime && _lastUpdateCertTime >= DateTime.Now.Date)
                return;

            PELVORAAnswerBase answerbase;
            lock (_updateCertLock)
            {
                if (checkTime)
                {
                    if (_lastUpdateCertTime >= DateTime.Now.Date)
                        return;
                }

                log.Error("执行证书签名程序");
                answerbase = PELVORAAnswerBase.Create(true);
                try
                {
                    answerbase.Update(null);
                }
                catch (Exception e)
                {
                    MELVABEXAppContext.log.Error("证书签名失败" + e.Message, e);
                }
                finally
                {
                    // Set in finally, so a failed attempt also counts and the checked path does
                    // not retry until the next day; calls with checkTime false run every time.
                    _lastUpdateCertTime = DateTime.Now;
                } 
            }
        }

        /// <summary>修改用户角色</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateUserRole(object repository)
        {
            var repo = (IRepository)repository;
            // Loads every user whose single Role is set, with Roles and Role fetched eagerly, and
            // makes Roles contain that Role by Id. Null Roles becomes a one-item list and a
            // missing Role is appended. Otherwise duplicates by Id are removed: [A, B, A] with
            // Role A becomes [A, B].
            var users = repo.Queryable<User>("", "", "").Where(x => x.Role != null).Fetch(u => u.Roles).Fetch(u => u.Role).ToList(); //获取所有Role不为Null的用户
            foreach (var item in users)
            {
                if (item.Roles == null)
                {
                    item.Roles = new List<Role>() { item.Role };
                }
                else if (item.Roles.Count(r => r.Id.Equals(item.Role.Id)) == 0)
                {
                    item.Roles.Add(item.Role);
                }
                else
                {
                    item.Roles = item.Roles.Distinct(new RoleEq()).ToList();
                }
                // Every loaded user is passed to Update, changed or not, and the single
                // SubmitChange after the loop saves them together.
                repo.Update(item, "", null);
            }
            ((ITranRepository)repository).SubmitChange();
        }

        /// <summary>获取查询工厂对象</summary>        
        public static ICBCRMQueryFactory GetQueryFactory(string key = "MELVABEXQueryFactory")
        {
            // If key names an object that is not an ICBCRMQueryFactory, the as cast gives null and
            // the next line throws NullReferenceException; GetIRepository and GetITranRepository
            // return null in that case instead.
            var queryFactory = MELVABEXAppContext.App.GetObject(key) as ICBCRMQueryFactory;
            queryFactory.App = MELVABEXAppContext.App;
            return queryFactory;
        }

        /// <summary>获取仓库对象</summary>
        public static IRepository GetIRepository(string key = "Repository")
        {
            var queryRepostory = MELVABEXAppContext.App.GetObject(key) as IRepository;
            return queryRepostory;
        }

        /// <summary>获取事物仓库对象</summary>
        public static ITranRepository GetITranRepository(string key = "TranRepository")
        {
            var queryTranRepostory = MELVABEXAppContext.App.GetObject(key) as ITranRepository;
            return queryTranRepostory;
        }

        /// <summary>获取当前程序VCB/Devlopment/Trial/SN</summary>
        public static System.Version Version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ReferenceVersionInfo.Version;
            }
        }

        public static VersionType VersionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Ext.VersionType;
            }
        }

        public static string VersionName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Ext.VersionName;
            }
        }

        public static string VersionNameCh
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Ext.VersionNameCh;
            }
        }


        public static string GetSN
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Ext.SN;
            }
        }

        public static string GetUKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Ext.UKey;
            }
        }


        /// <summary>
        /// 项目标识为CRM3.0
        /// </summary>
        public static string VersionFull
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                if (VersionType == VersionType.Trial)
                {
                    return string.Format("{0}.{1}.{2}", _cryptType, VersionName, Version.ToString().Split('.')[0]);
                }
                else
                {
                    return string.Format("{0}.{1}.{2}.{3}", _cryptType, VersionName, Version.ToString().Split('.')[0], GetSN);
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetVersionFull(string versionName, string area)
        {
            string vType;
            // Maps the version type to a prefix; None and any unlisted value give an empty prefix,
            // so the key then starts with a dot.
            switch (VersionType)
            {
                case VersionType.Development:
                    vType = "VCBD";
                    break;
                case VersionType.Domestrate:
                    vType = "VCBDM";
                    break;
                case VersionType.Finance:
                    vType = "VCBF";
                    break;
                case VersionType.None:
                    vType = "";
                    break;
                case VersionType.SaaS:
                    vType = "VCBS";
                    break;
                case VersionType.Trial:
                    vType = "VCBT";
                    break;
                default:
                    vType = "";
                    break;
            }
            var key = string.Format("{0}.{1}.{2}.{3}", vType, _cryptType, versionName, Version.ToString().Split('.')[0]);
            // Trial keys need an area: a null or empty area returns an empty string, otherwise the
            // area is appended after "|". SaaS keys end at the major version, and every other type
            // appends the serial number. For example, Development with versionName Std and Version
            // 3.x gives VCBD.<crypt>.Std.3.<SN>.
            if (VersionType == VersionType.Trial)
            {
                var fkey = "";
                if (string.IsNullOrEmpty(area))
                    return fkey;
                fkey = key + "|" + area;
                return fkey;
            }
            else
            {
                if(VersionType != VersionType.SaaS)
                    key += "." + Ext.SN;
            }
            return key;
        }

        /// <summary>
        /// Read once when the type is initialised; it is the first part of VersionFull and the
        /// second part of GetVersionFull's key.
        /// </summary>
        private static string _cryptType = WebConfigurationManager.AppSettings[""];

        /// <summary>
        /// Compares roles by Id for the Distinct call in UpdateUserRole. A null on either side is
        /// never equal, not even null to null. GetHashCode hashes the same Id that Equals compares,
        /// so roles with equal Ids fall in the same bucket; a null role passed to GetHashCode
        /// throws.
        /// </summary>
        public class RoleEq : IEqualityComparer<Role>
        {
            public bool Equals(Role x, Role y)
            {
                if (x == null)
                    return false;
                var xv = x.Id;
                if (y == null)
                    return false;
                return xv.Equals(y.Id);
            }

            public int GetHashCode(Role obj)
            {
                return obj.Id.GetHashCode();
            }
        }
        #endregion
    }
}
