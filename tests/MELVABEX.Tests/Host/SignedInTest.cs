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
        protected const string Db = "Server=127.0.0.1;Database=melvabex;Uid=melvabex;Pwd=melvabex;CharSet=utf8mb4;SslMode=None";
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
