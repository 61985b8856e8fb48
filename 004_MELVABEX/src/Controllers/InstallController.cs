/*
 * Runs the first-time setup of the application from an install form. Create checks the form, opens
 * the target database or, if that fails with a database error, creates it through the Master
 * catalog, and saves the encrypted connection string to WebSrv/DbConfig.config. It then brings the
 * schema up to date through MELVABEXAppContext and adds or updates the administrator account. Once
 * MELVABEXAppContext.Installed is true, Index and Create turn requests away. If any step throws,
 * Create deletes the config file again and resets the installed flag, so the form can be submitted
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using Spring.Data.NHibernate.Support;
using MELVABEX.Utility.Cryptography;
using System.Data.Common;
using System.IO;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using System.Xml.Linq;
using Common.Logging;
using System.Threading;
using Spring.Context;
using MELVABEX.Utility;
using NHibernate;
using MELVABEX.Utils;
using System.Linq.Expressions;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    public class InstallController : Controller
    {
        private ILog log;
        public InstallController()
        {
            log = global::Common.Logging.LogManager.GetLogger("InstallController");
        }
        /// <summary>
        /// Sends the user to AlreadInstall once setup is done; otherwise it renders the Done view
        /// with the OEM object from the cache. ViewBag.SqlExpress carries the Installed flag.
        /// </summary>
        public ActionResult Index()
        {
            OEM oem;
            ViewBag.SqlExpress = MELVABEXAppContext.Installed;
            ViewBag.Info = "初始化已经完成,如果需要重新初始化,请删除DB文件夹和WebSrv\\DbConfig.config文件.";
            if (MELVABEXAppContext.Installed)
            {
                return RedirectToAction("AlreadInstall", "Install");
            }

            // A missing or wrongly typed cache entry gives null here, so the view gets a default
            // OEM instead.
            oem = HttpRuntime.Cache["OEM"] as OEM;
            ViewBag.OEM = oem ?? new OEM();
            return View("Done");
        }
        
        /// <summary>The answer to an installation that is already done (Index redirects here).</summary>
        public ActionResult AlreadInstall()
        {
            return View();
        }

        /// <summary>
        /// Renders the same Done view as Index, with its own message and the cached OEM, or a
        /// default OEM if none is cached.
        /// </summary>
        public ActionResult Done()
        {
            ViewBag.Info = "初始化已完成";
            OEM oem = HttpRuntime.Cache["OEM"] as OEM;
            ViewBag.OEM = oem ?? new OEM();
            return View("Done");
        }
        /// <summary>
        /// Handles the form post and answers with JSON of the form {IsSuccess, Message}. A valid
        /// anti-forgery token is required.
        /// </summary>
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult Create(Install install)
        {
            bool result;
            string errorMessage;
            // Once setup is done, this guard refuses a second run before anything touches the
            // database or the config file.
            if (MELVABEXAppContext.Installed)
            {
                return Json(new { IsSuccess = false, Message = "初始化已经完成,如果需要重新初始化,请删除DB文件夹和WebSrv\\DbConfig.config文件." });
            }
            try
            {
                // The steps must run in this order: the config file written by
                // CheckAndCreateServer comes before the schema update and the admin user. Any
                // exception stops the chain at that step.
                CheckInstall(install);
                CheckAndCreateServer(install);
                IApplicationContext appContext;
                appContext = MELVABEXAppContext.App;
                CreateTable(appContext);
                // Waits a fixed five seconds between the schema update and creating the
                // administrator.
                System.Threading.Thread.Sleep(5000);
                CreateAdmin(install, appContext);
                result = true;
                errorMessage = "";
            }
            catch (Exception exc)
            {
                // Whatever the failing step, the client gets only the exception's Message; the
                // full exception goes to the log.
                result = false;
                errorMessage = exc.Message;
                log.Error("初始化出错", exc);
                // Removes the config file that a failed run may have left behind and clears the
                // installed flag.
                DeleteDbConfig();
            }

            return Json(new { IsSuccess = result, Message = errorMessage });
        }

        /// <summary>
        /// Throws at the first empty required field, in the order shown, so only one message
        /// reaches the client at a time. Its last step normalises DbDir in place.
        /// </summary>
        private void CheckInstall(Install install)
        {
            if (string.IsNullOrEmpty(install.Server))
            {
                throw new Exception("服务器不能为空");
            }
            if (string.IsNullOrEmpty(install.DbName))
            {
                throw new Exception("数据库名称不能为空");
            }
            if (string.IsNullOrEmpty(install.DbUid))
            {
                throw new Exception("数据库登陆用户名不能为空");
            }
            if (string.IsNullOrEmpty(install.DbPwd))
            {
                throw new Exception("数据库登陆密码不能为空");
            }
            string email = install.Email;
            if (string.IsNullOrEmpty(email))
            {
                throw new Exception("Email不能为空");
            }
            if (string.IsNullOrEmpty(install.SysUid))
            {
                throw new Exception("系统管理员登陆用户名不能为空");
            }
            if (string.IsNullOrEmpty(install.SysPwd1))
            {
                throw new Exception("系统管理员登陆密码不能为空");
            }
            if (string.IsNullOrEmpty(install.SysPwd2))
            {
                throw new Exception("确认系统管理员登陆密码不能为空");
            }
            if (install.SysPwd1 != install.SysPwd2)
            {
                throw new Exception("系统管理员登陆密码和确认系统管理员登陆密码,两次输入不一致");
            }
            // A DbDir of only spaces trims to "", keeps no backslash, and still counts as empty in
            // GetCreateDBCmd. Example: "D:\Data " becomes "D:\Data\".
            if (string.IsNullOrEmpty(install.DbDir))
            {
                return;
            }
            install.DbDir = install.DbDir.Trim();
            if (install.DbDir.Length > 0 && install.DbDir[install.DbDir.Length - 1] != '\\')
            {
                install.DbDir = install.DbDir + "\\";
            }
        }
        private static void CreateTable(object appContext)
        {
            MELVABEXAppContext.UpdateDb();
        }
        /// <summary>
        /// Opens the named database first. A DbException from that attempt makes it reuse the same
        /// connection against the Master catalog and run CREATE DATABASE. Other exception types
        /// pass straight out.
        /// </summary>
        private void CheckAndCreateServer(Install install)
        {
            var factory = DbProviderFactories.GetFactory(install.ProviderName);
            var masterConn = BuildConn(install);
            DbConnection conn = factory.CreateConnection();
            try
            {
                try
                {
                    conn.ConnectionString = masterConn;
                    conn.Open();
                    DbCommand newCmd = factory.CreateCommand();
                    newCmd.Connection = conn;
                    // This is reached only after Open has succeeded, so the config file is written
                    // only for a connection that works.
                    WriteSettingToConfig(install);
                }
                catch (DbException exc1)
                {
                    // Both the creation attempt and the config write run inside this catch. Their
                    // errors are logged and rethrown so that Create can roll back.
                    log.Error("连接数据库出错,可能未创建该数据库,尝试连接Master数据库:" + install.DbName, exc1);
                    conn.ConnectionString = BuildConn(install, "Master");
                    DbCommand createCmd = factory.CreateCommand();
                    createCmd.Connection = conn;
                    try
                    {
                        conn.Open();
                        InitDB(install, createCmd);
                    }
                    catch (Exception exc)
                    {
                        log.Error(exc.Message, exc);
                        throw;
                    }
                    finally
                    {
                        if (createCmd != null)
                        {
                            createCmd.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // Closes the connection on every path, including a rethrow from the Master
                // attempt.
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// The config is written only after ExecuteNonQuery returns, so a failed CREATE DATABASE
        /// leaves no file behind.
        /// </summary>
        private void InitDB(Install install, DbCommand cmd)
        {
            cmd.CommandText = GetCreateDBCmd(install, install.ProviderName);
            cmd.ExecuteNonQuery();
            WriteSettingToConfig(install);
        }

        /// <summary>
        /// Encrypts the full connection string to the target database, never the Master one, with
        /// DESCrypto. It stores the result as the text of an sDES element whose providerName
        /// attribute holds the provider name.
        /// </summary>
        private void WriteSettingToConfig(Install install)
        {
            string pwd = "";
            pwd = DESCrypto.DESEncrypt(BuildConn(install), "<des-key>", "<des-iv>");

            string path = "~/WebSrv/DbConfig.config";
            string xmlString = string.Format(@"<sDES providerName=""{0}"">{1}</sDES>", install.ProviderName, pwd);
            XElement xml = XElement.Parse(xmlString);
            xml.Save(Server.MapPath(path));
        }
        /// <summary>
        /// 删除WebSrv/DbConfig.Config文件
        /// </summary>
        private void DeleteDbConfig()
        {
            // Does nothing when the file is absent, and in that case also leaves the installed
            // flag unchanged.
            string filePath = ((HttpServerUtilityBase)this.Server).MapPath("~/WebSrv/DbConfig.config");
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
                MELVABEXAppContext.ResetInstalled();
            }
        }

        /// <summary>
        /// When dbName is empty, the catalog is install.DbName. Example: BuildConn(install,
        /// "Master") gives the same server and credentials but an initial catalog of Master.
        /// </summary>
        private string BuildConn(Install install, string dbName = "")
        {
            var builder = new DbConnectionStringBuilder();
            builder.Add("data source", install.Server);
            builder.Add("initial catalog", string.IsNullOrEmpty(dbName) ? install.DbName : dbName);
            builder.Add("user id", install.DbUid);
            builder.Add("password", install.DbPwd);
            // Connect Timeout is set to 300 seconds.
            builder.Add("Connect Timeout", 300);

            return builder.ToString();
        }

        /// <summary>
        /// Builds T-SQL. The name is escaped once for the bracketed identifier and once for the
        /// N'...' literals.
        /// </summary>
        private string GetCreateDBCmd(Install install, string providerName = "System.Data.SqlClient")
        {
            // Doubling "]" keeps the bracketed name intact. For example, a]b becomes [a]]b].
            string quotedName = install.DbName.Replace("]", "]]");
            if (string.IsNullOrEmpty(install.DbDir))
            {
                return "CREATE DATABASE [" + quotedName + "]";
            }
            else
            {
                string literalName = install.DbName.Replace("'", "''");
                // With DbDir "D:\Data\" and DbName "Shop", the files become D:\Data\Shop.mdf and
                // D:\Data\Shop_log.ldf, with logical names Shop and Shop_log.
                string filePath = (install.DbDir + install.DbName).Replace("'", "''");
                return string.Format(@"CREATE DATABASE [{0}] ON (NAME = N'{1}', FILENAME = N'{2}.mdf') LOG ON (NAME = N'{1}_log',  FILENAME = N'{2}_log.ldf')", quotedName, literalName, filePath);
            }
        }
        /// <summary>
        /// Uses one session scope across all the repository calls. If the user name already exists,
        /// only the password is replaced; otherwise a new inner administrator user and role are
        /// created.
        /// </summary>
        private void CreateAdmin(Install install, IApplicationContext appContext)
        {

            ISessionFactory sf = appContext.GetObject("SessionFactory") as ISessionFactory;
            using (SessionScope ss = new SessionScope(sf, true))
            {
                ITranRepository tran = appContext.GetObject("TranRepository") as ITranRepository;
                // If no TranRepository is registered, the method returns without any change and
                // Create still reports success.
                if (tran == null)
                {
                    return;
                }
                IRepository repos = (IRepository)tran;
                User oUser;
                string uName = install.SysUid;
                // The stored value comes from CommonMethod.CombinePassword applied to the trimmed
                // user name and the trimmed first password.
                string pwd = CommonMethod.CombinePassword(uName.Trim(), install.SysPwd1.Trim());
                oUser = repos.Queryable<User>("", "", "").Where(u => u.UserName == uName).FirstOrDefault();
                // An existing user keeps its roles and other fields; only the password changes.
                if (oUser != null)
                {
                    oUser.Password = pwd;
                    repos.Update(oUser, "", null);
                }
                else
                {
                    #region AddAdminuser
                    oUser = new User();
                    oUser.UserName = uName;
                    oUser.FullName = uName;
                    oUser.Password = pwd;
                    oUser.IsAvailable = true;
                    oUser.IsInnerUser = true;
                    oUser.InRecycleBin = false;
                    oUser.IsJoin = true;
                    ((Basic<long>)oUser).AddTime = DateTime.Now;
                    oUser.Email = install.Email;
                    #endregion

                    #region Add Admin Role
                    Role adminRole;
                    adminRole = new Role();
                    adminRole.Name = "系统管理员";
                    adminRole.Description = "系统管理员角色";
                    ((Basic<long>)adminRole).AddTime = System.DateTime.Now;
                    adminRole.IsInnerRole = true;
                    adminRole.IsAvailable = true;
                    repos.Save(adminRole, null, "");
                    #endregion

                    repos.Save(oUser, null, "");
                    // The first commit saves the role and the user. The role's Id is read for
                    // MasterRole only after this commit.
                    tran.SubmitChange();
                    oUser.MasterRole = ((Basic<long>)adminRole).Id;
                    oUser.Role = adminRole;
                    oUser.Role.AddBy = oUser;
                    oUser.Roles = new List<Role> { adminRole };
                    repos.Update(oUser, "", null);
                }
                // Commits the password update or the role links; without this call neither change
                // is submitted.
                tran.SubmitChange();
            }
        }
    }
}
