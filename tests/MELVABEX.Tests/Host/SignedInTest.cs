using MySql.Data.MySqlClient;
using Xunit;

namespace MELVABEX.Tests.Host
{
    /// <summary>
    /// An area's tests through the hosted site, signed in as the seeded administrator, with direct
    /// SQL on the site's database for seeding and checking.
    /// </summary>
    public abstract class SignedInTest
    {
        protected static readonly string Db = SiteFixture.TestDb;
        protected readonly SiteFixture _site;
        protected readonly string _session;

        protected SignedInTest(SiteFixture site)
        {
            _site = site;
            var signIn = _site.Installed.SignIn("admin", "admin");
            Assert.Equal("True", signIn[0]);
            _session = "Cookie: _MELVABEX_TK=" + signIn[1];
        }

        /// <summary>A form posted behind the licence in the signed-in session.</summary>
        protected Answer Post(string path, string form)
        {
            return new Answer(_site.Installed.Request("POST", path, "", form, new[] { _session }, true));
        }

        /// <summary>A GET behind the licence in the signed-in session.</summary>
        protected Answer Get(string path, string query = "")
        {
            return _site.Installed.Get(path, query, true, _session);
        }

        /// <summary>
        /// Signs in a new non-administrator user whose one role holds the given resource ids
        /// (modules or actions) with unlimited data authority; gives that session's cookie header.
        /// </summary>
        protected string SignInPlainUser(params long[] auths)
        {
            var name = "plain" + System.Guid.NewGuid().ToString("N").Substring(0, 10);
            var role = System.Convert.ToInt64(Sql("INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, AddTime, InRecycleBin) VALUES (@p0, '', 1, 0, NOW(), 0); SELECT LAST_INSERT_ID();", name));
            var data = System.Convert.ToInt64(Sql("INSERT INTO RoleDataAuth (DataAuthModal, AddTime, InRecycleBin) VALUES (3, NOW(), 0); SELECT LAST_INSERT_ID();"));
            foreach (var auth in auths)
            {
                Sql("INSERT INTO RoleAuths (Role, Module, Auth, RoleDataAuth, AddTime, InRecycleBin) VALUES (@p0, @p1, @p1, @p2, NOW(), 0)", role, auth, data);
            }
            var user = System.Convert.ToInt64(Sql("INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, AddTime, InRecycleBin) " +
                "VALUES (@p0, @p0, UPPER(MD5(CONCAT('SALT_PLACEHOLDER', @p0, 'pw'))), '', 1, 0, 0, 1, 0, 0, @p1, @p1, NOW(), 0); SELECT LAST_INSERT_ID();", name, role));
            Sql("INSERT INTO RoleUser (UserId, RoleId) VALUES (@p0, @p1)", user, role);
            PlainUserId = user;
            var signIn = _site.Installed.SignIn(name, "pw");
            Assert.Equal("True", signIn[0]);
            return "Cookie: _MELVABEX_TK=" + signIn[1];
        }

        /// <summary>Id of the member the last SignInPlainUser made.</summary>
        protected long PlainUserId { get; private set; }

        /// <summary>A form posted behind the licence in another session (see SignInPlainUser).</summary>
        protected Answer PostAs(string session, string path, string form)
        {
            return new Answer(_site.Installed.Request("POST", path, "", form, new[] { session }, true));
        }

        protected static object Sql(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(Db))
            {
                connection.Open();
                var command = new MySqlCommand(sql, connection);
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return command.ExecuteScalar();
            }
        }
    }
}
