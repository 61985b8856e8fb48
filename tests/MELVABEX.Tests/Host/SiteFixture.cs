using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELVABEX.Tests.Host
{
    /// <summary>
    /// The built site (004_MELVABEX) hosted in-process as installed (credential/cbxm.cer present,
    /// naming the test database), the same site from a web root without
    /// credential/cbxm.cer (not installed), and the outside servers' stand-ins on the ports the
    /// site's settings name (each started here unless it already runs).
    /// </summary>
    public class SiteFixture : IDisposable
    {
        private readonly string _notInstalledRoot;
        private readonly System.Collections.Generic.List<Process> _servers = new System.Collections.Generic.List<Process>();

        public SiteFixture()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "004_MELVABEX", "Web.config")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            RepoRoot = root;
            var webRoot = Path.Combine(root, "004_MELVABEX");
            // The installed site runs from a copy of the built web root whose objects file names the test
            // database (TestDb), so the tests leave the site's own database alone.
            WebRoot = Copy(webRoot, "installed", relative => !relative.StartsWith("src" + Path.DirectorySeparatorChar) && !relative.StartsWith("obj" + Path.DirectorySeparatorChar));
            var objects = Path.Combine(WebRoot, "credential", "cbxm.cer");
            File.WriteAllText(objects, Regex.Replace(File.ReadAllText(objects), "(name=\"ConnectionString\" value=\")[^\"]*",
                m => m.Groups[1].Value + MELVABEX.Utility.Cryptography.DESCrypto.DESEncrypt(TestDb, "promise", "promise")));
            Installed = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", WebRoot);

            _notInstalledRoot = Copy(webRoot, "notinstalled", relative => relative.StartsWith("bin") || relative.StartsWith("Views") || relative.StartsWith("sqlscript") || !relative.Contains(Path.DirectorySeparatorChar));
            NotInstalled = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", _notInstalledRoot);

            foreach (var stub in Stubs)
            {
                using (var probe = new TcpClient())
                {
                    try
                    {
                        probe.Connect("127.0.0.1", stub.Item2);
                    }
                    catch (SocketException)
                    {
                        // Its output goes to .run/<folder>.log, so it keeps answering if this process ends first.
                        Directory.CreateDirectory(Path.Combine(root, ".run"));
                        _servers.Add(Process.Start(new ProcessStartInfo("sh", "-c 'exec python3 \"" + Path.Combine(root, "stubs", stub.Item1, "server.py") + "\" 127.0.0.1 " + stub.Item2
                            + " >>\"" + Path.Combine(root, ".run", stub.Item1 + ".log") + "\" 2>&1'") { UseShellExecute = false }));
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
        }

        /// <summary>A new temporary folder holding the files of the web root whose relative path is kept.</summary>
        private static string Copy(string webRoot, string name, Func<string, bool> keep)
        {
            var copy = Path.Combine(Path.GetTempPath(), "melvabex-" + name + "-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(webRoot, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(webRoot.Length + 1);
                if (!keep(relative)) continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, relative)));
                File.Copy(file, Path.Combine(copy, relative));
            }
            return copy;
        }

        /// <summary>The outside servers' stand-ins (stubs/&lt;folder&gt;/server.py) and the ports the site's settings name.</summary>
        static readonly Tuple<string, int>[] Stubs =
        {
            Tuple.Create("LicenseServer", 8091),
            Tuple.Create("Push", 8092),
            Tuple.Create("Sms", 8100),
            Tuple.Create("Mail", 8110),
            Tuple.Create("Easemob", 8094),
            Tuple.Create("UpdateServer", 8093),
        };

        /// <summary>The test database (MELVABEX_TEST_DB), which .ci/run makes afresh.</summary>
        public static readonly string TestDb = Environment.GetEnvironmentVariable("MELVABEX_TEST_DB")
            ?? "Server=127.0.0.1;Database=melvabex_test;Uid=melvabex;Pwd=melvabex;CharSet=utf8mb4;SslMode=None";

        public string RepoRoot { get; private set; }
        public string WebRoot { get; private set; }
        public Host Installed { get; private set; }
        public Host NotInstalled { get; private set; }

        public void Dispose()
        {
            foreach (var server in _servers.Where(s => !s.HasExited))
            {
                server.Kill();
            }
            Directory.Delete(_notInstalledRoot, true);
            Directory.Delete(WebRoot, true);
        }
    }

    /// <summary>One answer of the hosted site.</summary>
    public class Answer
    {
        public Answer(string[] answer)
        {
            Status = int.Parse(answer[0]);
            Headers = answer[1].Split('\n');
            Body = answer[2];
        }

        public int Status { get; private set; }
        public string[] Headers { get; private set; }
        public string Body { get; private set; }

        public string Header(string name)
        {
            return Headers.Where(h => h.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase)).Select(h => h.Substring(name.Length + 2)).FirstOrDefault();
        }

        /// <summary>The value the response's Set-Cookie headers give the cookie (null if none).</summary>
        public string Cookie(string name)
        {
            return Headers.Where(h => h.StartsWith("Set-Cookie: " + name + "=", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.Substring(("Set-Cookie: " + name + "=").Length).Split(';')[0]).LastOrDefault();
        }

        /// <summary>Where a redirect leads: the path and query of its Location.</summary>
        public string Location
        {
            get
            {
                var location = Header("Location");
                return location == null ? null : new Uri(new Uri("http://localhost/"), location).PathAndQuery;
            }
        }

        /// <summary>A member of the JSON answer, named as written or as the last part of a dotted name.</summary>
        public JToken Json(string name)
        {
            return JObject.Parse(Body).Properties().First(p => p.Name == name || p.Name.EndsWith("." + name)).Value;
        }
    }

    public static class HostExtensions
    {
        public static Answer Get(this Host host, string path, string query = "", bool behindLicence = false, params string[] headers)
        {
            return new Answer(host.Request("GET", path, query, "", headers, behindLicence));
        }

        /// <summary>Posts a form of the page at formPath (its anti-forgery token included) to path.</summary>
        public static Answer PostForm(this Host host, string formPath, string path, string form, bool behindLicence = false, params string[] headers)
        {
            var page = host.Get(formPath, "", behindLicence, headers);
            var field = Regex.Match(page.Body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            var cookie = "__RequestVerificationToken=" + page.Cookie("__RequestVerificationToken");
            var others = headers.Where(h => h.StartsWith("Cookie:")).Select(h => h.Substring(7).Trim());
            var body = form + "&__RequestVerificationToken=" + HttpUtility.UrlEncode(field);
            return new Answer(host.Request("POST", path, "", body,
                headers.Where(h => !h.StartsWith("Cookie:")).Concat(new[] { "Cookie: " + string.Join("; ", others.Concat(new[] { cookie })) }).ToArray(), behindLicence));
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
