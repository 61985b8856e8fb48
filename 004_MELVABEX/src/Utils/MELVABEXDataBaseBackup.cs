/*
 * Takes full database backups with a parameterised BACKUP DATABASE statement, either on demand or
 * on a schedule kept in an XML file under the web application. getBackupConfig loads that file
 * into the static _config cache, normalising it through checkBackupConfig. saveBackupConfig writes
 * normalised values back and clears the cache. startAutoBackup asks getNextBackupTime for the next
 * slot and sets backupTimer to fire then; backupTimer_Elapsed backs up to one fixed file, records
 * the run in a DatabaseBackup row and calls startAutoBackup again to rearm. All state is static
 * and is shared by request threads and the timer thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.IO;
using System.Data;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using Spring.Data.NHibernate;
using NHibernate;
using Spring.Data.NHibernate.Support;


namespace MELVABEX.Utils
{
    public class MELVABEXDataBaseBackup
    {
        /// <summary>
        /// App-relative virtual paths that SetDatabaseBackupLocalPath maps to disk; BackupPath with
        /// "~" removed is also the URL form reported and stored for each backup.
        /// </summary>
        public static readonly string BackupPath = "~/structure/backups/";
        public static readonly string BackupConfigPath = "~/structure/backup-config.xml";

        /// <summary>
        /// Physical paths, null until the first SetDatabaseBackupLocalPath call; once set they are
        /// never recomputed.
        /// </summary>
        public static string LocalBackupPath=null;
        public static string LocalBackupConfigPath = null;

        /// <summary>
        /// Set after every scheduled attempt, whether it succeeded or failed; MinValue means no
        /// scheduled backup has run since the process started.
        /// </summary>
        public static DateTime lastAutoBackupTime = DateTime.MinValue;

        /// <summary>
        /// Null when stopped; startAutoBackup creates it lazily and attaches the Elapsed handler,
        /// and stopAutoBackup discards it so the next start builds a fresh one.
        /// </summary>
        private static System.Timers.Timer backupTimer = null;
        /// <summary>
        /// Null means the next getBackupConfig call rereads the XML file.
        /// </summary>
        private static Dictionary<string, string> _config = null;//backup configs in memory
        //Is Backup auto started
        public static bool IsStart
        {
            get
            {
                // Only true while a timer exists and is running; after stopAutoBackup the field is
                // null, so this is false.
                return backupTimer != null && backupTimer.Enabled;//started
            }
        }
        //auto backup enabled
        public static bool IsAuto
        {
            get
            {
                // Loading first guarantees the key exists, since checkBackupConfig always writes
                // it; the stored value is a bool's ToString ("True"/"False"), hence the ToLower.
                getBackupConfig();
                return _config[Constants.BACKUP_CONFIG_IsAutoBackup].ToString().ToLower() == "true";
            }
        }

        /// <summary>Whether the backups go to the default folder: the newest saved backup setting's, else true (SettingsController.SystemAdmin).</summary>
        public static bool IsDefaultPath
        {
            get
            {
                // Takes the row with the highest Id; with no rows at all the default folder is
                // assumed.
                var last = MELVABEXAppContext.GetQueryFactory().Query<DatabaseBackup>().OrderByDescending(b => b.Id).Take(1).ToList().FirstOrDefault();
                return last == null || last.IsDefaultPath;
            }
        }

        /// <summary>Where the last manual backup went (SettingsController.SystemAdmin).</summary>
        public static string backdirPath;

        /// <summary>Backs up now (SettingsController.SystemAdmin asks for a backup only): the folder it went to, else BackupNow's message.</summary>
        public static string ReductionDataBase(bool backup)
        {
            // Only backing up is supported; passing false throws.
            if (!backup) throw new NotSupportedException();
            string path;
            // On failure the out value is BackupNow's error message and is returned unchanged; on
            // success it is the URL-style path, which is kept in backdirPath.
            if (!BackupNow(out path)) return path;
            backdirPath = path;
            return "备份文件已备份至：" + path;
        }

        //update the backup paths
        public static void SetDatabaseBackupLocalPath()
        {
            // The null check covers both paths. HttpContext.Current is only touched here, so the
            // first call must come from a request thread; later calls from the timer thread skip
            // this block.
            if (LocalBackupPath == null)
            {
                LocalBackupPath = Path.Combine(HttpContext.Current.Server.MapPath(BackupPath));
                LocalBackupConfigPath = Path.Combine(HttpContext.Current.Server.MapPath(BackupConfigPath));
            }
        }

        //get backup configs and checking them
        public static Dictionary<string, string> getBackupConfig()
        {
            // Cache hit; the file is read only after a cold start or a saveBackupConfig.
            if (_config != null)
            {
                return _config; 
            }
            SetDatabaseBackupLocalPath();
            string path = LocalBackupConfigPath;
            //load the backup config from xml
            XmlDocument xmlDoc = new XmlDocument();
            // Load throws if the file is missing or malformed, and nothing here catches it.
            xmlDoc.Load(path);
            Dictionary<string, string> dcConfig = new Dictionary<string, string>();
            XmlElement root = xmlDoc.DocumentElement;
            //get the all config in root element
            foreach (XmlNode node in root.ChildNodes)
            {
                // With duplicate element names the first one wins.
                if (!dcConfig.ContainsKey(node.Name))
                {
                    dcConfig.Add(node.Name, node.InnerText);
                }
            }
            //check the config
            _config = checkBackupConfig(dcConfig);
            return _config;
        }


        //save config
        //@config:configs
        //#return: save is successful, return true;
        public static bool saveBackupConfig(Dictionary<string, string> config)
        {
            SetDatabaseBackupLocalPath();
            string path = LocalBackupConfigPath;

            //check the config entered 
            config = checkBackupConfig(config);
            //load the config xml
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(path);
            XmlElement root = xmlDoc.DocumentElement;
            //update all items
            foreach (var item in config)
            {
                // Only elements that already exist in the file are updated; a key with no element
                // is not added, so on reload it falls back to its default.
                var list = root.GetElementsByTagName(item.Key);
                if (list.Count != 0)
                {
                    list[0].InnerText = item.Value;
                }
            }
            //save and close the xml
            xmlDoc.Save(path);
            //set the _config to null
            _config = null;
            // Always true; failures surface as exceptions from Load or Save.
            return true;
        }

        //start auto backup
        //@return: next backup time
        public static DateTime startAutoBackup()
        {
            SetDatabaseBackupLocalPath();
            Dictionary<string, string> dcConfig = getBackupConfig();
            //auto backup is turned off
            if (dcConfig.ContainsKey(Constants.BACKUP_CONFIG_IsAutoBackup) && dcConfig[Constants.BACKUP_CONFIG_IsAutoBackup].ToString().ToLower() == "false")
            {
                stopAutoBackup();
                MELVABEXAppContext.log.Error("未设置备份，备份程序开启失败！");
                return DateTime.MinValue;
            }

            //Is the first backup
            if (backupTimer == null)
            {
                // The handler is attached only when the timer is created, so restarting after
                // stopAutoBackup never attaches it twice.
                backupTimer = new System.Timers.Timer();
                backupTimer.Enabled = false;
                backupTimer.Elapsed += new System.Timers.ElapsedEventHandler(backupTimer_Elapsed);
            }
            // Stopping before the interval is changed keeps a repeated call, or the rearm from the
            // Elapsed handler, from leaving the old schedule running.
            backupTimer.Stop();

            DateTime nextBackUpTime = getNextBackupTime();//get next backup times
            // getNextBackupTime returns MinValue only when auto backup is off.
            if (nextBackUpTime == DateTime.MinValue)// Is not next backup
            {
                stopAutoBackup();
                MELVABEXAppContext.log.Error("备份程序开启失败！");
                return DateTime.MinValue;
            }

            //set the backup time
            backupTimer.Interval = (nextBackUpTime - DateTime.Now).TotalMilliseconds;
            backupTimer.Start();
            // Logged at Error level, with the last scheduled backup time and the interval just
            // set.
            MELVABEXAppContext.log.Error(string.Format("备份程序开启成功！ {0} {1}", lastAutoBackupTime, backupTimer.Interval));
            //return next backup time
            return nextBackUpTime;
        }

        public static void stopAutoBackup()
        {
            if (backupTimer != null)
            {
                backupTimer.Stop();
            }
            // Setting the field to null makes IsStart false and forces a new timer on the next
            // start.
            backupTimer = null;
        }

        //start backup manual
        public static bool BackupNow(out string backupPath)
        {
            SetDatabaseBackupLocalPath();
            // The "&" prefix asks the Spring.NET context for the factory object itself rather than
            // the session factory it produces, so its DbProvider can be reached.
            Spring.Data.NHibernate.LocalSessionFactoryObject lsfo = MELVABEXAppContext.App.GetObject("&NHSessionFactory") as Spring.Data.NHibernate.LocalSessionFactoryObject;
            IDbConnection con = null;
            if (lsfo != null)
            {
                //get connection
                con = (IDbConnection)lsfo.DbProvider.CreateConnection();
                try
                {
                    string bacupPath = LocalBackupPath;
                    // URL form of the folder, e.g. "/structure/backups/", to which the file name
                    // is appended.
                    string backupUrl = BackupPath.Replace("~", "");
                    //Is not exist dir，create it
                    if (!Directory.Exists(bacupPath))
                    {
                        Directory.CreateDirectory(bacupPath);
                    }

                    string database = con.Database;
                    // Name is the database name plus "-yyyy-MM-dd-HH-mm-ss.bak", so each manual
                    // backup gets its own file unless two start within the same second.
                    string filename = database + DateTime.Now.ToString("-yyyy-MM-dd-HH-mm-ss") + ".bak";
                    bacupPath = bacupPath + filename;
                    backupUrl = backupUrl + filename;
                    // BACKUP DATABASE accepts variables for both the database name and the disk
                    // path, so neither is concatenated into the SQL; WITH INIT overwrites any
                    // backup sets already in the target file.
                    string sql = "BACKUP DATABASE @database TO DISK = @path WITH INIT";

                    try
                    {
                        con.Open();
                        //execute backup
                        IDbCommand cmd = con.CreateCommand();
                        cmd.CommandText = sql;
                        cmd.CommandType = System.Data.CommandType.Text;
                        AddParameter(cmd, "@database", database);
                        AddParameter(cmd, "@path", bacupPath);
                        cmd.ExecuteNonQuery();
                        // The caller receives the URL-style path, not the physical file path.
                        backupPath = backupUrl;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and also handed back through the out parameter as
                        // the message text.
                        MELVABEXAppContext.log.Error(MELVABEXStrLan.Language.DatabaseBackup.backup_fail + ex.Message, ex);
                        backupPath = MELVABEXStrLan.Language.DatabaseBackup.backup_fail + ex.Message;
                        return false;
                    }
                }
                finally
                {
                    //close the connection
                    if (con != null)
                    {
                        // Runs on success and on failure, so the connection is always released.
                        con.Dispose();
                    }
                }
            }
            //获取数据库对象失败
            backupPath = MELVABEXStrLan.Language.DatabaseBackup.can_not_get_database_object;
            return false;
        }

        //get next backup time
        public static DateTime getNextBackupTime()
        {
            Dictionary<string, string> dcConfig = getBackupConfig();
            // Plain indexing relies on checkBackupConfig having filled in every key.
            string type = dcConfig[Constants.BACKUP_CONFIG_Type].ToString();//get the backup type
            int DayOfWeek = 0;//weekday
            int LessHour = 0;//hour
            int LessMinute = 1;//minute
            //auto backup is turned off
            if (dcConfig[Constants.BACKUP_CONFIG_IsAutoBackup].ToString().ToLower() != "true")
            {
                return DateTime.MinValue;
            }
            // TryParse sets 0 on failure, so the defaults above do not survive a bad value; stored
            // values are already normalised, so parsing normally succeeds.
            int.TryParse(dcConfig[Constants.BACKUP_CONFIG_LessHour].ToString(), out LessHour);
            int.TryParse(dcConfig[Constants.BACKUP_CONFIG_LessMinute].ToString(), out LessMinute);
            int.TryParse(dcConfig[Constants.BACKUP_CONFIG_DayOfWeek].ToString(), out DayOfWeek);

            //minutes since the last auto backup
            double minutesSinceLast = (DateTime.Now - lastAutoBackupTime).TotalMinutes;
            DateTime now = DateTime.Now;//get current time
            //get the backup time
            DateTime backup = now.Date;
            //the time
            DateTime backup1 = backup.AddHours(LessHour);
            backup = backup1.AddMinutes(LessMinute);

            if (type == "day")
            {
                //day
                if (minutesSinceLast < 1 || backup < now)
                {
                    backup = backup.AddDays(1);
                }
            }
            else
            {//week
                // Sunday is 0 and Saturday 6, the same 0–6 range checkBackupConfig clamps
                // DayOfWeek to.
                int weekday = (int)now.DayOfWeek;
                if (DayOfWeek < weekday)
                {
                    // Target day has already passed this week, e.g. today Thursday (4) and target
                    // Monday (1): 7 - 4 + 1 = 4 days ahead.
                    backup = backup.AddDays(7 - weekday + DayOfWeek);
                }
                else
                {
                    // Target is today or later this week; if it is today and the time has passed,
                    // it moves a full week ahead. The weekly path does not consult
                    // minutesSinceLast.
                    backup = backup.AddDays(DayOfWeek - weekday);
                    if (backup < now)
                    {
                        backup = backup.AddDays(7);
                    }
                }
            }
            return backup;
        }

        //run the scheduled backup
        static void backupTimer_Elapsed(object source, Object e)
        {
            // Read directly because startAutoBackup has already mapped it before arming the timer,
            // and there is no HttpContext on this thread.
            string bacupPath = LocalBackupPath;
            string backupUrl = BackupPath;
            //path end isn't \, add the \
            if (bacupPath[bacupPath.Length - 1] != '\\')
            {
                bacupPath += "\\";
            }
            Spring.Data.NHibernate.LocalSessionFactoryObject lsfo = MELVABEXAppContext.App.GetObject("&NHSessionFactory") as Spring.Data.NHibernate.LocalSessionFactoryObject;
            ISessionFactory lsession;
            SessionScope session;
            if(lsfo!=null)
            {
                // A session scope is opened so the DatabaseBackup query, save and update below
                // have an NHibernate session on this timer thread.
                lsession = lsfo.GetObject() as ISessionFactory;
                session = new SessionScope(lsession, true);
                try
                {
                    IDbConnection conn = (IDbConnection)lsfo.DbProvider.CreateConnection();
                    try
                    {
                        if (!Directory.Exists(bacupPath))
                        {
                            Directory.CreateDirectory(bacupPath);
                        }
                        string database = conn.Database;
                        // Fixed name per database, so with WITH INIT each scheduled backup
                        // replaces the previous one, unlike the timestamped manual files.
                        bacupPath = bacupPath + database + ".bak";
                        backupUrl = backupUrl + database + ".bak";
                        string sql = "BACKUP DATABASE @database TO DISK = @path WITH INIT;";//back up
                        try
                        {
                            try
                            {
                                ICBCRMQueryFactory fac = MELVABEXAppContext.App.GetObject("iQueryFactory") as ICBCRMQueryFactory;
                                conn.Open();
                                IDbCommand cmd = conn.CreateCommand();
                                cmd.CommandText = sql;
                                cmd.CommandType = System.Data.CommandType.Text;
                                AddParameter(cmd, "@database", database);
                                AddParameter(cmd, "@path", bacupPath);
                                cmd.ExecuteNonQuery();
                                //update backup log
                                DatabaseBackup old = fac.Create<DatabaseBackup>(false, null).Where(x => x.ActionBy == 0).FirstOrDefault();
                                if (old == null || old.Id == 0)
                                {
                                    DatabaseBackup created = new DatabaseBackup();
                                    // The Id is generated here and passed to Save, rather than
                                    // assigned by the database.
                                    created.Id = (long)new MELVABEX.Models.MELVABEXIdentityGenerator().Generate(null, null);
                                    created.ActionBy = 0;
                                    created.LastTime = DateTime.Now;
                                    created.BackupPath = backupUrl.Replace("~", "");
                                    created.IsDefaultPath = true;
                                    created.Repository = fac.Repository;
                                    old = created;
                                    old.Save(old.Id);
                                }
                                else
                                {
                                    old.LastTime = DateTime.Now;
                                    old.BackupPath = backupUrl.Replace("~", "");
                                    old.Repository = fac.Repository;
                                    old.Update();
                                }
                                // Commits the insert or update queued on the repository.
                                fac.Repository.SubmitChange();
                                MELVABEXAppContext.log.Error(MELVABEXStrLan.Language.DatabaseBackup.auto_backup_success + backupUrl);
                            }
                            catch (Exception ex)
                            {
                                MELVABEXAppContext.log.Error(MELVABEXStrLan.Language.DatabaseBackup.auto_backup_fail + ex.Message, ex);
                                // Rethrown after logging; the finally blocks below still record
                                // the attempt and rearm the timer.
                                throw;
                            }
                        }
                        finally
                        {
                            //set last backup
                            lastAutoBackupTime = DateTime.Now;
                            //start next backup
                            startAutoBackup();
                        }
                    }
                    finally
                    {
                        // The connection is disposed before the session scope, on every path.
                        if (conn != null) { conn.Dispose(); }
                    }
                }
                finally
                {
                    if (session != null) { session.Dispose(); }
                }
            }
        }

        //add a parameter to the command
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            // Parameters are made through the command, so this works with whatever provider
            // DbProvider supplies.
            IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        //check the configs
        private static Dictionary<string, string> checkBackupConfig(Dictionary<string, string> config)
        {
            // Builds a new dictionary and leaves the input unchanged; defaults below apply when a
            // key is missing: daily, Sunday, 00:01, auto on.
            Dictionary<string, string> _nConfig = new Dictionary<string, string>();
            //save configs
            string Type = "day";//backup type:week,day
            int DayOfWeek = 0;//days of a week(0-6)
            int LessHour = 0;//hour(0-23)
            int LessMinute = 1;//minute(0-59)
            Boolean IsAuto = true;
            if (config.ContainsKey(Constants.BACKUP_CONFIG_IsAutoBackup))
            {
                // Only "true" in any case enables it; any other value present disables it, and a
                // missing key leaves it enabled.
                IsAuto = (config[Constants.BACKUP_CONFIG_IsAutoBackup].ToString().ToLower() == "true") ? true : false;
            }
            if (config.ContainsKey(Constants.BACKUP_CONFIG_Type))
            {
                Type = config[Constants.BACKUP_CONFIG_Type].ToString();
            }
            // Any type except exactly "week" (case-sensitive) becomes "day".
            if (Type != "week")
            {
                Type = "day";
            }
            if (config.ContainsKey(Constants.BACKUP_CONFIG_LessHour))
            {
                int.TryParse(config[Constants.BACKUP_CONFIG_LessHour].ToString(), out LessHour);
            }
            if (config.ContainsKey(Constants.BACKUP_CONFIG_LessMinute))
            {
                // A present but unparsable minute becomes 0, not the default 1, because TryParse
                // writes 0 on failure.
                int.TryParse(config[Constants.BACKUP_CONFIG_LessMinute].ToString(), out LessMinute);
            }
            //checking
            if (LessHour < 0)
            { LessHour = 0; }
            if (LessHour > 23)
            { LessHour = 23; }
            if (LessMinute < 0)
            { LessMinute = 0; }
            if (LessMinute > 59)
            { LessMinute = 59; }

            if (config.ContainsKey(Constants.BACKUP_CONFIG_DayOfWeek))
            {
                int.TryParse(config[Constants.BACKUP_CONFIG_DayOfWeek].ToString(), out DayOfWeek);
            }
            if (DayOfWeek < 0)
            { DayOfWeek = 0; }
            if (DayOfWeek > 6)
            { DayOfWeek = 6; }
            //save results
            _nConfig[Constants.BACKUP_CONFIG_IsAutoBackup] = IsAuto.ToString();
            _nConfig[Constants.BACKUP_CONFIG_Type] = Type;
            _nConfig[Constants.BACKUP_CONFIG_DayOfWeek] = DayOfWeek.ToString();
            // Two-digit form, e.g. 5 becomes "05".
            _nConfig[Constants.BACKUP_CONFIG_LessHour] = LessHour.ToString("00");
            _nConfig[Constants.BACKUP_CONFIG_LessMinute] = LessMinute.ToString("00");

            return _nConfig;
        }

    }
}
