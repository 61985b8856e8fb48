using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utility.Cryptography;
using MELVABEX.Utils;
using MELVABEX.Validators;
using Newtonsoft.Json.Linq;
using NHibernate;
using Spring.Context;
using Xunit;

namespace MELVABEX.Tests
{
    public class MemberShipTests
    {
        const long Resource = 1020101, OtherResource = 1020201;

        static MemberShip Ship(DataAuthModal modal, params long[] users)
        {
            var role = new Role { Id = 3, IsAvailable = true };
            var auth = new RoleAuths { Role = 3, Module = 10201, Auth = Resource, RoleDataAuth = new RoleDataAuth { DataAuthModal = modal, Users = users.ToList() } };
            return new MemberShip { Current = new User { Id = 7, Roles = new List<Role> { role } }, CurrRole = role, Auths = new[] { auth } };
        }

        [Fact]
        public void WithTheResourceTheRoleIsGrantedAndDataFollowsTheDataAuthority()
        {
            Assert.True(Ship(DataAuthModal.MeAuth).HasAuthorize(Resource));
            Assert.True(Ship(DataAuthModal.MeAuth).HasAuthorize(Resource, 7));
            Assert.False(Ship(DataAuthModal.MeAuth).HasAuthorize(Resource, 8));
            Assert.True(Ship(DataAuthModal.CustomAth, 8, 9).HasAuthorize(Resource, 9));
            Assert.True(Ship(DataAuthModal.NoLimitAuth).HasAuthorize(Resource, 99));
        }

        [Fact]
        public void WithoutTheResourceTheRoleIsRefusedAndMayThrow()
        {
            var ship = Ship(DataAuthModal.NoLimitAuth);
            Assert.False(ship.HasAuthorize(OtherResource));
            var ex = Assert.Throws<MELVABEXException>(() => ship.HasAuthorize(OtherResource, 0, AuthCheckBehavior.ThrowException));
            Assert.Equal(MELVABEXErrorCode.NotAuthoriseMsg, ex.Message);
            ship.IsSuperAdmin = true;
            Assert.True(ship.HasAuthorize(OtherResource));
        }
    }

    public class SessionTokenTests
    {
        [Fact]
        public void SignedInTokenIsReadBackAndATamperedOneIsNot()
        {
            global::Common.Logging.LogManager.Adapter = new global::Common.Logging.Simple.NoOpLoggerFactoryAdapter();
            // Mono reads the web configuration inside a request (cookies, cache): give this
            // domain an application path and virtual path as a host would.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            var request = new HttpRequest("", "http://localhost/", "");
            HttpContext.Current = new HttpContext(request, new HttpResponse(new StringWriter()));
            var user = new User { Id = 4711, UserName = "alice", IsInnerUser = true, IsAvailable = true };

            string token = MELVABEXSessionManager.SignIn(user);

            Assert.Equal(token, HttpContext.Current.Response.Cookies["_MELVABEX_TK"].Value);
            // The token is made with the site's key and IV; with no settings (as here) they are made at the start, not written in the code.
            Func<string, string> secret = name => (string)typeof(MELVABEXSessionManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.NotEqual("12345678", secret("key"));
            Assert.StartsWith("alice|", DESCrypto.DESDecrypt(token, secret("key"), secret("iv")));
            var ship = MELVABEXSessionManager.Identity(token);
            Assert.Same(user, ship.Current);
            Assert.True(ship.IsSuperAdmin && ship.IsPwdLogin);
            Assert.Null(MELVABEXSessionManager.Identity("x" + token.Substring(1, token.Length - 2) + "x"));
        }
    }

    public class DataAuthAdapterTests
    {
        [Fact]
        public void OwnDataRoleGetsAFilterOnItsOwnIdAndAMissingAuthorityIsDenied()
        {
            var repo = new CapturingRepository();
            var role = new Role { Id = 3 };
            var own = new RoleAuths { Role = 3, Module = 10201, Auth = 1020101, RoleDataAuth = new RoleDataAuth { DataAuthModal = DataAuthModal.MeAuth } };
            var factory = new MELVABEXQueryFactory
            {
                NRepository = repo,
                App = new NoObjects(),
                MemberShip = new MemberShip { Current = new User { Id = 42 }, CurrRole = role, Auths = new[] { own } }
            };

            factory.Query<Customer>(false, new DataAuthAdapterMetaData(1020101));
            var filter = (JObject)JArray.Parse(repo.Input).Single();
            Assert.Equal("AddBy.Id", (string)filter["name"]);
            Assert.Equal(new[] { 42L }, filter["value"].Select(v => (long)v));

            factory.Query<Customer>(false, new DataAuthAdapterMetaData(1020999));
            Assert.Equal("DENY_PREFIXAddBy.IdDENY_SUFFIX", repo.Input);
        }

        class NoObjects : IApplicationContext
        {
            public object GetObject(string name) { throw new KeyNotFoundException(name); }
            public bool ContainsObject(string name) { return false; }
        }

        class CapturingRepository : IRepository
        {
            public string Input;
            public IQueryable<T> Queryable<T>(string entityName = "", string alias = "", string input = "") { Input = input; return new List<T>().AsQueryable(); }
            public object Save(object obj, object id = null, string entityName = "") { throw new NotSupportedException(); }
            public void Update(object obj, string entityName = "", LockMode mode = null) { throw new NotSupportedException(); }
            public void Update<TEntity>(Expression<Func<TEntity, TEntity>> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet) { throw new NotSupportedException(); }
            public void Update<TEntity>(IDictionary<string, object> props, Expression<Func<TEntity, bool>> predicate = null, string entityName = "", Executor executor = Executor.AdoNet) { throw new NotSupportedException(); }
            public void Insert<TEntity>(Expression<Func<TEntity, TEntity>> props, string entityName = "") { throw new NotSupportedException(); }
            public void Insert<TEntity>(IDictionary<string, object> props, string entityName = "") { throw new NotSupportedException(); }
            public void Delete<T>(IQueryable<T> queryable) { throw new NotSupportedException(); }
            public void Delete(object obj, string entityName = "", LockMode mode = null) { throw new NotSupportedException(); }
            public void Delete(ICollection removeObjs) { throw new NotSupportedException(); }
            public void SaveOrUpdate(object obj) { throw new NotSupportedException(); }
            public void Execute<TParameter>(IDictionary<string, TParameter> parameters, params string[] commands) { throw new NotSupportedException(); }
            public void Execute(params string[] commands) { throw new NotSupportedException(); }
            public void ImportTo(DataTable dt, string targetTableName = "") { throw new NotSupportedException(); }
            public DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, bool autoMathPrefix, params string[] commands) { throw new NotSupportedException(); }
            public DataSet Find<TPValue>(IDictionary<string, TPValue> parameters, params string[] commands) { throw new NotSupportedException(); }
            public DataSet Find(params string[] commands) { throw new NotSupportedException(); }
            public IEnumerable<TEntity> Find<TEntity>(string hql, IDictionary<string, object> parameters, int? page = null, int? limit = null) { throw new NotSupportedException(); }
            public object FindById(Type type, object id, LockMode mode = null) { throw new NotSupportedException(); }
        }
    }

    public class SysActionResultTests
    {
        static JObject Render(object data, EventHandler<ParsePropEventArgs> handler)
        {
            var output = new StringWriter();
            var http = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(output)));
            var result = new SysActionResult { Result = true, Data = data };
            result.OnParseProp += handler;
            result.ExecuteResult(new ControllerContext { HttpContext = http });
            return (JObject)JObject.Parse(output.ToString())[SysActionResult.DATA];
        }

        [Fact]
        public void IgnoredPropertiesAreLeftOutAndKeptOnesWritten()
        {
            var user = new User { Id = 5, UserName = "bob", Password = "secret", AddBy = new User { Id = 1, UserName = "root" } };
            var ignore = new[] { "Password", "Roles" };
            var data = Render(user, (s, a) => a.Handled = a.Handled || ignore.Contains(a.PropName));
            Assert.Equal("bob", (string)data["UserName"]);
            Assert.Null(data["Password"]);
            Assert.Equal("root", (string)data["AddBy"]["UserName"]);

            var keep = new[] { "Id", "UserName" };
            data = Render(user, (s, a) => a.Handled = a.Handled || !keep.Contains(a.PropName));
            Assert.Equal(new[] { "Id", "UserName" }, data.Properties().Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void DictionaryKeysBecomePropertyNames()
        {
            var data = Render(new Dictionary<string, object> { { "状态", 2 }, { "Name", "x" }, { "Hidden", 1 } }, (s, a) => a.Handled = a.PropName == "Hidden");
            Assert.Equal(2, (int)data["状态"]);
            Assert.Equal("x", (string)data["Name"]);
            Assert.Null(data["Hidden"]);
        }
    }

    public class ValidatorTests
    {
        [Fact]
        public void EmptyRequiredFieldIsRejected()
        {
            var result = new CustomerValidator().Validate(new Customer { Name = " " });
            Assert.False(result.IsValid);
            Assert.Equal("Name", result.Errors.Single().PropertyName);
            Assert.True(new CustomerValidator().Validate(new Customer { Name = "ACME" }).IsValid);
        }
    }
}
