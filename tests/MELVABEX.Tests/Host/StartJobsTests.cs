using System;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Host
{
    /// <summary>The jobs of the site's start, through the hosted site.</summary>
    [Collection("Site")]
    public class StartJobsTests
    {
        const string Ajax = "X-Requested-With: XMLHttpRequest";
        private readonly SiteFixture _site;

        public StartJobsTests(SiteFixture site)
        {
            _site = site;
        }

        private string SignedIn()
        {
            var signIn = _site.Installed.SignIn("admin", "admin");
            Assert.Equal("True", signIn[0]);
            return "Cookie: _MELVABEX_TK=" + signIn[1];
        }

        [Fact]
        public void TheStartPageGivesTheLicenceAnswer()
        {
            Assert.Equal("/Home/NoLicense", _site.Installed.Get("/").Location);
            var ajax = _site.Installed.Get("/Home/Index", "", false, Ajax);
            Assert.Equal(200, ajax.Status);
            Assert.Equal("LIC", (string)ajax.Json("Code"));
            Assert.Equal(false, (bool)ajax.Json("Result"));
        }

        [Fact]
        public void TheLicencePagesShowNoLicenceAndActivationReportsTheServersRefusal()
        {
            var page = _site.Installed.Get("/Home/NoLicense");
            Assert.Equal(200, page.Status);
            Assert.Contains("None", page.Body);

            var activation = _site.Installed.PostForm("/License/Activation", "/License/ActiveSN", "cbUserName=admin&cbPassword=admin");
            Assert.Equal(false, (bool)activation.Json("result"));
            Assert.Equal("600", (string)activation.Json("code"));
            Assert.Contains("activation refused", (string)activation.Json("message"));
        }

        [Fact]
        public void InstallIsRefusedOnceInstalledAndValidatesItsFormBefore()
        {
            Assert.EndsWith("/Install/AlreadInstall", _site.Installed.Get("/Install/Index").Location);
            Assert.Equal(200, _site.Installed.Get("/Install/AlreadInstall").Status);

            var form = _site.NotInstalled.Get("/Install/Index");
            Assert.Equal(200, form.Status);
            Assert.Contains("name=\"SysPwd2\"", form.Body);
            var create = _site.NotInstalled.PostForm("/Install/Index", "/Install/Create", "ProviderName=MySql.Data.MySqlClient&Server=&DbName=melvabex");
            Assert.Equal(false, (bool)create.Json("IsSuccess"));
            Assert.Equal("服务器不能为空", (string)create.Json("Message"));

            var installed = _site.Installed.PostForm("/License/Activation", "/Install/Create", "Server=");
            Assert.StartsWith("初始化已经完成", (string)installed.Json("Message"));
        }

        [Fact]
        public void TheAdministratorSignsInHisTokenIdentifiesHimAndLogoutEndsTheSession()
        {
            var page = _site.Installed.Get("/Account/Login", "", true);
            Assert.Contains("购买许可授权证书后才可使用本系统！", page.Body);
            // Account/Login's own licence check answers before the credentials are read.
            Assert.EndsWith("/Account/Install", _site.Installed.PostForm("/Account/Login", "/Account/Login", "userName=admin&passWord=admin", true).Location);
            // The fast login checks the form's anti-forgery field as the login does.
            Assert.EndsWith("/Account/Install", _site.Installed.PostForm("/Account/Login", "/Account/FastLogin", "userName=admin&passWord=admin", true).Location);
            Assert.Contains("__RequestVerificationToken", new Answer(_site.Installed.Request("POST", "/Account/FastLogin", "", "userName=admin&passWord=admin", new string[0], true)).Body);

            var wrong = _site.Installed.SignIn("admin", "wrong");
            Assert.Equal(new[] { "False", "用户名或密码错误，请重新输入" }, wrong);

            var session = SignedIn();
            Assert.Contains("admin (admin)", _site.Installed.Get("/Home/Index", "", true, session).Body);
            // The running site keeps answering with the licence, a session or not.
            Assert.Equal("/Home/NoLicense", _site.Installed.Get("/Account/Logout", "", false, session).Location);

            var logout = _site.Installed.Get("/Account/Logout", "", true, session);
            Assert.Equal("/advance/login", logout.Location);
            var expires = logout.Headers.Single(h => h.StartsWith("Set-Cookie: _MELVABEX_TK=")).Split(';').Single(p => p.Trim().StartsWith("expires="));
            Assert.True(DateTime.Parse(expires.Trim().Substring(8)) < DateTime.Now);
        }

        [Fact]
        public void TheSeedScriptsAreSafeToRunAgain()
        {
            _site.Installed.Get("/License/Activation");
            using (var connection = new MySqlConnection(SiteFixture.TestDb))
            {
                connection.Open();
                Func<string, long> count = sql => Convert.ToInt64(new MySqlCommand(sql, connection).ExecuteScalar());
                var before = new[] { count("SELECT COUNT(*) FROM `User` WHERE UserName = 'admin'"), count("SELECT COUNT(*) FROM ModuleMetaInfo") };
                foreach (var script in new[] { "init_data_01.sql", "init_data_02.sql", "init_data_03.sql", "module_metadata.sql" })
                {
                    new MySqlCommand(File.ReadAllText(Path.Combine(_site.WebRoot, "sqlscript", script)), connection).ExecuteNonQuery();
                }
                Assert.Equal(new long[] { 1, 11 }, before);
                Assert.Equal(before, new[] { count("SELECT COUNT(*) FROM `User` WHERE UserName = 'admin'"), count("SELECT COUNT(*) FROM ModuleMetaInfo") });
                Assert.Equal(1, count("SELECT COUNT(*) FROM Role WHERE Name = '系统管理员' AND IsInnerRole = 1"));
                Assert.Equal(2, count("SELECT COUNT(*) FROM DictionaryData WHERE Id IN (100120, 100121) AND ParentId = 0"));
            }
        }

        [Fact]
        public void TheDeskAnswersItsCountsChartsAndTables()
        {
            var session = SignedIn();
            var counts = _site.Installed.Get("/Home/MyCounts", "mids=none", true, session, Ajax);
            Assert.Equal(false, (bool)counts.Json("Result"));
            Assert.Equal("用户信息丢失！", (string)counts.Json("Message"));

            var charts = _site.Installed.Get("/Home/MyCharts", "leftId=0&rightId=9", true, session, Ajax);
            Assert.Equal(true, (bool)charts.Json("Result"));
            // Ids without a chart give empty panels.
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"left\": {}, \"right\": {}}"), charts.Json("Data")));

            // The desk's own SQL is blanked in the given code: a panel that needs it gets the
            // program's error answer.
            var tables = _site.Installed.Get("/Home/MyTables", "array=1001", true, session, Ajax);
            Assert.Equal("098", (string)tables.Json("Code"));
        }
    }
}
