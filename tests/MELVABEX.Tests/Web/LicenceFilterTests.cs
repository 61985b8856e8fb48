using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using MELVABEX.Controllers;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using Spring.Context;
using Spring.Context.Support;
using Spring.Data;
using Spring.Data.NHibernate;
using Spring.Objects.Factory;
using Xunit;

namespace MELVABEX.Tests
{
    /// <summary>Session factory of the web tests: the test database with only the entities they use mapped.</summary>
    public class WebSessionFactory : IFactoryObject
    {
        private static readonly Type[] Entities = { typeof(ClientFlage) };
        private ISessionFactory _factory;

        public string ConnectionString { get; set; }

        public object GetObject()
        {
            if (_factory != null)
                return _factory;
            var configuration = new Configuration()
                .SetProperty(NHibernate.Cfg.Environment.Dialect, typeof(MariaDbDialect).AssemblyQualifiedName)
                .SetProperty(NHibernate.Cfg.Environment.ConnectionDriver, "NHibernate.Driver.MySqlDataDriver")
                .SetProperty(NHibernate.Cfg.Environment.ConnectionString, ConnectionString)
                .SetProperty(NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "auto-quote")
                .SetProperty(NHibernate.Cfg.Environment.UseProxyValidator, "false")
                .SetProperty(NHibernate.Cfg.Environment.CurrentSessionContextClass, typeof(SpringSessionContext).AssemblyQualifiedName);
            var mapper = new ConventionModelMapper();
            mapper.IsEntity((type, declared) => Entities.Contains(type));
            mapper.IsRootEntity((type, declared) => Entities.Contains(type));
            mapper.IsPersistentProperty((member, declared) => member is PropertyInfo && ((PropertyInfo)member).CanWrite && member.Name != "AddBy");
            mapper.BeforeMapClass += (inspector, type, map) => map.Id(id => id.Generator(Generators.Native));
            configuration.AddMapping(mapper.CompileMappingFor(Entities));
            new SchemaUpdate(configuration).Execute(false, true);
            return _factory = configuration.BuildSessionFactory();
        }
    }

    public class LicenceFilterTests
    {
        /// <summary>A controller of the site with one anonymous action, as the login page is.</summary>
        public class PlainController : BaseController
        {
            public bool Ran;

            [AllowAnonymous]
            public ActionResult Ping()
            {
                Ran = true;
                return Content("pong");
            }

            internal ActionResult Answer(Exception exception)
            {
                var context = new ExceptionContext(ControllerContext, exception);
                OnException(context);
                Assert.True(context.ExceptionHandled);
                return context.Result;
            }
        }

        /// <summary>Runs the MVC pipeline (filters included) and keeps the result instead of writing it.</summary>
        class KeepingInvoker : ControllerActionInvoker
        {
            public ActionResult Result;

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }

        class Request : HttpRequestWrapper
        {
            private readonly NameValueCollection _headers = new NameValueCollection();

            public Request(HttpRequest request, bool ajax) : base(request)
            {
                if (ajax)
                    _headers["x-requested-with"] = "XMLHttpRequest";
            }

            public override NameValueCollection Headers { get { return _headers; } }
        }

        class Http : HttpContextWrapper
        {
            private readonly HttpRequestBase _request;

            public Http(HttpContext context, bool ajax) : base(context)
            {
                _request = new Request(context.Request, ajax);
            }

            public override HttpRequestBase Request { get { return _request; } }
        }

        static PlainController Controller(bool ajax)
        {
            var controller = new PlainController();
            var routeData = new RouteData();
            routeData.Values["controller"] = "Plain";
            routeData.Values["action"] = "Ping";
            controller.ControllerContext = new ControllerContext(new RequestContext(new Http(HttpContext.Current, ajax), routeData), controller);
            return controller;
        }

        static ActionResult Call(bool ajax, out bool ran)
        {
            var controller = Controller(ajax);
            var invoker = new KeepingInvoker();
            Assert.True(invoker.InvokeAction(controller.ControllerContext, "Ping"));
            ran = controller.Ran;
            return invoker.Result;
        }

        private static IApplicationContext _app;

        /// <summary>A request on the site: the first one hands the test's objects to MELVABEXAppContext.</summary>
        static void Start()
        {
            global::Common.Logging.LogManager.Adapter = new global::Common.Logging.Simple.NoOpLoggerFactoryAdapter();
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            if (_app != null)
                return;
            var connection = System.Environment.GetEnvironmentVariable("MELVABEX_TEST_DB")
                ?? "Server=127.0.0.1;Database=melvabex_test;Uid=melvabex;Pwd=melvabex;CharSet=utf8mb4;SslMode=None";
            var path = Path.GetTempFileName();
            File.WriteAllText(path, @"<objects xmlns='http://www.springframework.net'>
  <object id='SessionFactory' type='MELVABEX.Tests.WebSessionFactory, MELVABEX.Tests'>
    <property name='ConnectionString' value='" + SecurityElement.Escape(connection) + @"'/>
  </object>
  <object id='Repository' type='Brivenex.QDF.IDAL.Repository, Brivenex.QDF.IDAL'>
    <property name='SessionFactory' ref='SessionFactory'/>
  </object>
  <object id='TranRepository' type='Brivenex.QDF.IDAL.TranRepository, Brivenex.QDF.IDAL' singleton='false'>
    <property name='Repository' ref='Repository'/>
    <property name='SessionFactory' ref='SessionFactory'/>
  </object>
  <object id='MELVABEXQueryFactory' type='MELVABEX.Utils.MELVABEXQueryFactory, MELVABEX' singleton='false'>
    <property name='Repository' ref='TranRepository'/>
    <property name='NRepository' ref='Repository'/>
  </object>
</objects>");
            // The site reads these objects from its objects file; the test hands its context in.
            _app = new XmlApplicationContext(path);
            File.Delete(path);
            typeof(MELVABEXAppContext).GetField("_app", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _app);
        }

        /// <summary>Initialises the application context, as the first controller of the site does.</summary>
        static void Init()
        {
            MELVABEXAppContext.Init(new RequestContext(new HttpContextWrapper(HttpContext.Current), new RouteData()));
        }

        [Fact]
        public void WithoutALicenceEveryRequestIsRefusedBeforeTheAction()
        {
            Start();
            PELVORAAnswerBase.ResetOk();
            bool ran;

            if (!MELVABEXAppContext.Inited)
            {
                // Before the application context is initialised a refused page is left empty.
                var empty = Assert.IsType<ContentResult>(Call(false, out ran));
                Assert.Equal("", empty.Content);
                Assert.False(ran);
                Init();
            }

            Assert.Equal(LicenseState.None, PELVORAAnswerBase.GetLicenseState());
            var json = Assert.IsType<SysActionResult>(Call(true, out ran));
            Assert.False(ran);
            Assert.False(json.Result);
            Assert.Equal("LIC", json.Code);
            var redirect = Assert.IsType<RedirectResult>(Call(false, out ran));
            Assert.False(ran);
            Assert.Equal("/Home/NoLicense", redirect.Url);
            MELVABEXAppContext.Close();
        }

        [Fact]
        public void ErrorsAnswerAjaxWithTheirCodeAndPagesByKind()
        {
            Start();
            Init();

            var invalid = Assert.IsType<SysActionResult>(Controller(true).Answer(new MELVABEXException("名称不能为空", "300")));
            Assert.Equal(new object[] { false, "300", "名称不能为空" }, new object[] { invalid.Result, invalid.Code, invalid.Message });
            var offline = Assert.IsType<SysActionResult>(Controller(true).Answer(new MELVABEXException("保存失败", "500", new UncategorizedAdoException("Save", "ADO_EXC", new Exception("down")))));
            Assert.Equal(new object[] { "500", "系统暂时不可用，请稍后尝试" }, new object[] { offline.Code, offline.Message });
            var crash = Assert.IsType<SysActionResult>(Controller(true).Answer(new InvalidOperationException("boom")));
            Assert.Equal("098", crash.Code);
            Assert.StartsWith("系统错误：boom\n", crash.Message);

            Assert.Equal("/Home/LicenseError", Assert.IsType<RedirectResult>(Controller(false).Answer(new MELVABEXException("证书无效", "101"))).Url);
            var page = Assert.IsType<ViewResult>(Controller(false).Answer(new MELVABEXException("名称不能为空", "300")));
            Assert.Equal("Error", page.ViewName);
        }
    }
}
