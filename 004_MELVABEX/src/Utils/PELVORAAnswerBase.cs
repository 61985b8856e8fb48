/*
 * Checks the application's licence certificate and caches the outcome in static fields shared by
 * every instance: _ok, _licenseMessage, _flage and PRKEY. The static entry points Ok,
 * GetLicenseState and GetCurFlage build an offline instance, which loads or creates the single
 * stored ClientFlage row. It then DES-decrypts the RSA private key kept in that row, RSA-decrypts
 * each certificate element into the row's fields, and validates required fields, verify code,
 * edition, machine bindings, expiry and version. Every failure goes through throwError, which
 * records the state and message before throwing LicenseException. ResetOk clears the cache so the
 * next call checks again. Derived classes implement the abstract operations and use the protected
 * helpers to build fingerprint XML, rotate RSA keys and save the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using MELVABEX.Utility.Cryptography;
using System.Web;
using Spring.Data.NHibernate;
using NHibernate;
using MELVABEX.Utility;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Base of the online and offline licence handlers; all cached licence data lives in static
    /// fields, so every instance sees and changes the same state.
    /// </summary>
    public abstract class PELVORAAnswerBase
    {
        /// <summary>
        /// Host name that IsOnline pings to decide between the online and offline handlers.
        /// </summary>
        protected const string VCBHOST = "www.crm-vendor.example";
        protected const string VCBSITE = "http://www.crm-vendor.example";

        /// <summary>
        /// Required certificate version: ValidateLicenseCert rejects version 1 and 2 certificates
        /// early, and rejects any other value different from 3 at its end, both with code 601.1.
        /// </summary>
        public const int CertVersion = 3;

        /// <summary>
        /// RSA private key XML used by getCertFlag to decrypt certificate elements; empty until
        /// setPRKEY, updateRsaKey or CreateFingerprint sets it, and ResetOk leaves it untouched.
        /// </summary>
        protected static string PRKEY;

        /// <summary>
        /// Passed together with its reversed string as the two extra DES arguments wherever Key or
        /// PKey is encrypted or decrypted, and also mixed into the GetVerifyCode hash.
        /// </summary>
        protected static string IV;
        /// <summary>
        /// Cached licence result; null means no check has run yet, so checkOk runs the full
        /// validation.
        /// </summary>
        protected static LicenseState? _ok;
        protected static string _licenseMessage;
        /// <summary>
        /// Cached decoded ClientFlage returned by GetCurFlage; ResetOk clears it.
        /// </summary>
        protected static ClientFlage _flage;

        static PELVORAAnswerBase()
        {
            PRKEY = "";
            IV = "GzLt&3#1";
            _flage = null;
            _ok = null;
            _licenseMessage = "";
        }
        /// <summary>
        /// Serialises the first licence evaluation in checkOk.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Implemented by the online and offline subclasses that Create returns.
        /// </summary>
        public abstract byte[] Do(Stream sn);
        public abstract byte[] Update(Stream sn = null);

        public abstract string BindAppUser(string phone, string fullName, string deviceSN);

        public abstract string UnBindAppUser(string phone);

        public abstract PELVORAMessage ActiveByUser(string userName, string passWord);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsOnline()
        {
            // Any exception here, such as a failed name lookup or missing ping permission, is
            // logged and the machine counts as offline.
            try
            {
                Ping myPing = new Ping();
                return myPing.Send(VCBHOST + "").Status == IPStatus.Success;
            }
            catch (Exception e)
            {
                MELVABEXAppContext.log.Error(e);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PELVORAAnswerBase Create(bool? isOnline = null)
        {
            // Null means probe the network; checkOk and GetCurFlage pass false so that licence
            // checks never wait on a ping.
            if (isOnline == null)
            {
                isOnline = IsOnline();
            }

            if (isOnline == true)
            {
                return new PELVORAAnswerOnline();
            }
            else
            {
                return new PELVORAAnswerOffline();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseState Ok()
        {
            // Can throw LicenseException on the first evaluation; after a failure, the state that
            // throwError set is cached in _ok.
            return checkOk();
        }
        public static string LicenseMessage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return PELVORAAnswerBase._licenseMessage; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LicenseState GetLicenseState()
        {
            // A first call that fails through throwError leaves _ok set, so the retry below
            // returns that cached failure state instead of throwing. A failure that never reached
            // throwError, such as a database error in BindFlage, leaves _ok null, so the retry
            // runs the check again and may throw.
            try
            {
                return Ok();
            }
            catch
            {
            }
            return Ok();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static LicenseState checkOk()
        {
            // Reaching the assignment after IsEnable means every check passed, because IsEnable
            // throws on any licence problem and checkOk does not catch it.
            if (_ok == null)
            {
                lock (_lock)
                {
                    PELVORAAnswerBase answerBase = PELVORAAnswerBase.Create(false); //本地是否授权检测
                    answerBase.IsEnable();
                    _ok = LicenseState.Ok;
                    _licenseMessage = "";
                    return _ok.Value;
                }
            }
            return _ok.Value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResetOk()
        {
            // PRKEY is deliberately kept, so a later check reuses the key already loaded instead
            // of decrypting ClientFlage.Key again.
            _ok = null;
            _flage = null;
            _licenseMessage = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ClientFlage GetCurFlage()
        {
            // Decodes the certificate into the stored row once per cache lifetime; unlike
            // IsEnable, it runs no validity checks beyond Check and decryption.
            if (_flage == null)
            {
                PELVORAAnswerBase vsBase = PELVORAAnswerBase.Create(false);
                _flage = vsBase.getCurFlage();

            }
            return _flage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientFlage getCurFlage()
        {
            // Check must run before getCertFlag because it loads PRKEY, which every element
            // decryption needs; a missing certificate throws with state None.
            ClientFlage flage = null;
            if (_flage == null)
            {
                flage = this.BindFlage();
                Check(flage);
                this.getCertFlag(flage.LicenseCert, flage);

                _flage = flage;
            }
            return _flage;
        }
        /// <summary>
        /// Captures this machine's identity (request host, computer name, addresses, hardware hash)
        /// without touching the database; validation compares certificates against this live value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientFlage GetClientFlage()
        {
            string cmyName = "", cmpName;
            try
            {
                // Outside a web request HttpContext.Current is null, so the fallback host is taken
                // from the configured base URL; if that also fails the host stays an empty string.
                cmyName = HttpContext.Current.Request.Url.Host.ToLower();
            }
            catch
            {
                try
                {
                    cmyName = new Uri(MELVABEXAppContext.BaseUrl).Host.ToLower();
                }
                catch (Exception e)
                {
                    MELVABEXAppContext.log.Error(string.Format("获取机构名称错误，url:{0}, errorMessage:{1}",
                        MELVABEXAppContext.BaseUrl, e.Message), e);
                }
            }
            cmpName = System.Net.Dns.GetHostName();              //获取本机名称  

            IPAddress[] addressList;
            ClientFlage model;
            // Exceptions from the DNS lookup are not caught here and propagate to the caller.
            addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;//会返回所有地址，包括IPv4和IPv6  
            // ClientIP is the last listed address, while the version-0 branch of
            // ValidateLicenseCert compares against the first one; this code assumes at least one
            // address, since a null ipAddress would make the ToString call below throw.
            IPAddress ipAddress = addressList.LastOrDefault();
            List<string> ips = new List<string>();
            foreach (IPAddress item in addressList)               //逐个检查地址  
            {
                ips.Add(item.ToString());
            }
            model = new ClientFlage();
            model.IpList = ips.ToArray();
            model.ClientIP = ipAddress.ToString();
            model.Host = cmyName;
            model.CMPName = cmpName;
            model.MachineCode = getMachineCode();

            return model;
        }
        /// <summary>
        /// Builds a hash from the first disk model and the first processor name, each followed by
        /// "_", plus the description of an IDE controller. For example, disk "DiskA" and CPU "CpuB"
        /// with no controller part give "DiskA_CpuB_", which is then hashed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string getMachineCode()
        {
            string machineCode = "";
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_DiskDrive"))
                {
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        machineCode += mo.Properties["Model"].Value.ToString() + "_";
                        break;
                    }
                }

            }
            catch
            {
                // A failed query still adds the separator, so the position of later parts stays
                // the same.
                machineCode += "_";
            }
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_Processor"))
                {
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        machineCode += mo.Properties["Name"].Value.ToString().Trim() + "_";
                        break;
                    }
                }
            }
            catch
            {
                machineCode += "_";
            }
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_IDEController"))
                {
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        // Any exception in this loop is swallowed and adds nothing, so the code
                        // then ends with just the first two parts.
                        if ((bool)mo.Properties["ConfigManagerErrorCode"].Value)
                        {
                            machineCode += mo.Properties["Description"].Value.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            // A lone "_" arises only when one query added just its separator and the other added
            // nothing, for example the disk query threw and the processor class returned no
            // instances; it is reduced to empty before hashing.
            if (machineCode == "_")
            {
                machineCode = "";
            }
            return MD5.Compute(machineCode);
        }

        /// <summary>
        /// Returns the first ClientFlage row. On the first run no row exists, so the current
        /// machine identity is saved as a new row with no certificate, and later calls return that
        /// row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientFlage BindFlage()
        {
            MELVABEXAppContext.Open();

            ICBCRMQueryFactory qf = MELVABEXAppContext.GetQueryFactory();
            ClientFlage flage;

            flage = qf.Query<ClientFlage>().FirstOrDefault();
            if (flage == null)
            {
                flage = this.GetClientFlage();

                qf.Repository.Save(flage);
                qf.Repository.SubmitChange();
            }
            return flage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientFlage IsEnable()
        {
            ClientFlage flage = null;

            flage = this.BindFlage();
            Check(flage);
            this.ValidateLicenseCert(flage.LicenseCert, flage);
            return flage;//获取授权信息，并检测是否授权
        }

        /// <summary>
        /// Decrypts each child of the certificate root with PRKEY and copies the known elements
        /// into clientFlag, returning every decrypted name/value pair for the required-field
        /// checks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, string> getCertFlag(string liceseCert, ClientFlage clientFlag)
        {
            try
            {
                XElement certFlag = XElement.Parse(liceseCert);

                IEnumerable<XElement> arrFlag = certFlag.Elements();
                RSACrypto rSACrypto = new RSACrypto();
                Dictionary<string, string> allValues = new Dictionary<string, string>();
                foreach (XElement item in arrFlag)
                {
                    string key = item.Name.LocalName;
                    // Empty elements are kept as empty strings without decryption; nullEmpty later
                    // treats them like deleted elements.
                    item.Value = string.IsNullOrEmpty(item.Value) ? item.Value : rSACrypto.RSADecrypt(PRKEY, item.Value);
                    // A repeated element name makes Dictionary.Add throw, so that certificate
                    // fails through the catch below.
                    allValues.Add(key, item.Value);
                    int certVersion = 0;
                    bool value = false;
                    switch (key)
                    {
                        case "CertVersion"://证书版本
                            // Numeric and date fields are assigned only when parsing succeeds, so
                            // an unparsable value leaves whatever clientFlag already held.
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.CertVersion = certVersion;
                            }
                            break;
                        case "CertType"://授权类型
                            clientFlag.CertType = item.Value;
                            break;
                        case "SN"://序列号
                            clientFlag.SN = item.Value;
                            break;
                        case "ExpireOfDay":
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.ExpireOfDay = certVersion;           //过期日期
                            }
                            break;
                        case "NumOfUser":   //WEB并发
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.NumOfUser = certVersion;
                            }
                            break;
                        case "MachineCode":
                            clientFlag.MachineCode = item.Value;            //机器码
                            break;
                        case "EnableMobileApp":         //是否启动APP
                            if (bool.TryParse(item.Value, out value))
                            {
                                clientFlag.EnableMobileApp = value;
                            }
                            break;
                        case "NumOfAppUser":
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.NumOfAppUser = certVersion;
                            }
                            break;
                        case "IssueTime":     //签发日期
                            if (DateTime.TryParse(item.Value, out DateTime date))
                            {
                                clientFlag.IssueTime = date;
                            }
                            break;
                        case "CMYName":     //所属公司名称
                            clientFlag.CMYName = item.Value;
                            break;
                        case "CmyCode":
                            clientFlag.CmyCode = item.Value;        //所属公司代码
                            break;
                        case "CMPName":
                            clientFlag.CMPName = item.Value;        //计算机名称
                            break;
                        case "Host":      //绑定域名
                            clientFlag.Host = item.Value;
                            break;
                        case "ClientIP":
                            clientFlag.ClientIP = item.Value;       //授权IP
                            break;
                        case "IsMachineCode":   //授权启动或者禁用机器码
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.IsMachineCode = certVersion;
                            }
                            break;
                        case "IsHost":      //授权启动或者禁用域名
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.IsHost = certVersion;
                            }
                            break;
                        case "IsClientIP":      //授权启动或者禁用IP
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.IsClientIP = certVersion;
                            }
                            break;
                        case "DisableNet":
                            if (int.TryParse(item.Value, out certVersion))
                            {
                                clientFlag.DisableNet = certVersion;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // A negative version is treated as 0, which sends the certificate down the legacy
                // branch of ValidateLicenseCert.
                if (clientFlag.CertVersion < 0)
                {
                    clientFlag.CertVersion = 0;
                }
                return allValues;
            }
            catch (Exception e)
            {
                // Any parse or decryption failure becomes a code 600 LicenseException with state
                // Error; throwError always throws, so the null return is not reached.
                MELVABEXAppContext.log.Error(e);
                this.throwError("软件授权书解密验证失败，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。");
            }
            return null;
        }

        /// <summary>
        /// 验证授权证书是否有效
        /// </summary>
        /// <param name="liceseCert"></param>
        /// <param name="noVcode">是否检测验证码作假</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateLicenseCert(string liceseCert, ClientFlage clientFlag, bool noVcode = false)
        {
            // Check order matters: decode, version gate, verify code, required fields, edition,
            // bindings, expiry, then exact version. The first failure throws, and its code decides
            // the cached LicenseState.
            try
            {
                Dictionary<string, string> allValues = this.getCertFlag(liceseCert, clientFlag);

                List<string> arr;
                ClientFlage dbFlag = null;
                string verifyCode;
                // Version 0 certificates are always rejected with code 601.1 at the end of this
                // branch; the earlier checks only pick a more specific message, such as a changed
                // IP or host.
                if (clientFlag.CertVersion == 0)
                {
                    //检测是否删除基本授权节点
                    arr = new List<string>
                    {
                        "SN",
                        "ExpireOfDay",
                        "NumOfUser"
                    };

                    if (this.nullEmpty(arr, allValues))
                    {
                        throwError("非法的软件授权许可证书，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。");
                    }
                    if (!clientFlag.ExpireOfDay.HasValue || !clientFlag.NumOfUser.HasValue)
                    {
                        throwError("授权书格式错误，请获取正确的授权书");
                    }
                    dbFlag = this.GetClientFlage();
                    // The legacy comparison uses the first local address rather than the last one
                    // that GetClientFlage puts in ClientIP.
                    dbFlag.ClientIP = dbFlag.IpList.FirstOrDefault();
                    if (clientFlag.Host != null)
                    {
                        clientFlag.Host = clientFlag.Host.ToLower();
                    }
                    if (dbFlag.ClientIP != clientFlag.ClientIP || dbFlag.Host != clientFlag.Host)
                    {
                        string cert = "本地授权ClientIP（" + dbFlag.ClientIP + "）或计算机（" + dbFlag.Host + "）已经修改，请获取正确的授权书后继续使用";
                        this.throwError(cert);
                    }
                    throwError("非法的软件授权许可证书，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。", "601.1");
                }
                else if (clientFlag.CertVersion < 3)
                {
                    throwError("非法的软件授权许可证书，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。", "601.1");
                }
                // BindLicenseCert passes true because the stored VerifyCode is recomputed only
                // after validation succeeds.
                if (!noVcode)
                {
                    if (string.IsNullOrEmpty(clientFlag.VerifyCode))
                    {
                        this.throwError("证书中验证码为空");
                    }
                    // The code hashes LicenseCert, IV and Lock, so editing the certificate or the
                    // Lock flag in the database without recomputing VerifyCode fails here.
                    verifyCode = GetVerifyCode(clientFlag);

                    if (verifyCode != clientFlag.VerifyCode)
                    {
                        this.throwError("证书已被复制重用或者修改");
                    }
                }

                arr = new List<string>
                {
                    "CertVersion",
                        "CertType",
                        "SN",
                        "ExpireOfDay",
                        "NumOfUser",
                        "MachineCode",
                        "EnableMobileApp",
                        "NumOfAppUser",
                        "IssueTime",
                        "CMYName",
                        "CmyCode",
                        "ClientIP",
                        "Host",
                        "IsMachineCode",
                        "IsClientIP",
                        "IsHost",
                        "DisableNet",
                };

                // Every listed element must be present and non-empty after decryption; nullEmpty
                // logs the first offending name.
                if (this.nullEmpty(arr, allValues))
                {
                    this.throwError("授权书部分属性被删除");
                }
                //检测授权种类
                string certType = clientFlag.CertType;
                VersionType verType = MELVABEXAppContext.VersionType;
                // A certificate type containing the trial marker is accepted only when the running
                // edition is Community or Enterprise.
                if (certType.Contains("体验版") && verType != VersionType.Community && verType != VersionType.Enterprise)
                {
                    this.throwError("授权类型不符");        //其他版本不能执行体验版授权
                }
                //检测是否同一台机器
                dbFlag = this.GetClientFlage();
                if (clientFlag.IsMachineCodeB && dbFlag.MachineCode != clientFlag.MachineCode)
                {
                    this.throwError($@"非法的软件授权许可证书，{clientFlag.MachineCode} 授权书只能在绑定机器使用。请联系软件商或登录http://www.crm-vendor.example 获得更新帮助。");
                }
                if (clientFlag.IsHostB && dbFlag.Host.ToLower().Replace("", "") != clientFlag.Host.ToLower().Replace("", ""))
                {
                    this.throwError($"非法的软件授权许可证书，{clientFlag.Host} 授权书只能绑定域名使用。请联系软件商或登录http://www.crm-vendor.example 获得更新帮助。");
                }
                if (clientFlag.IsClientIPB && dbFlag.ClientIP != clientFlag.ClientIP)
                {
                    this.throwError($"非法的软件授权许可证书，{dbFlag.ClientIP} 授权书只能绑定授权IP地址使用。请联系软件商或登录http://www.crm-vendor.example 获得更新帮助。");
                }
                //验证签发日期
                if (clientFlag.ExpireOfDay != 0 || clientFlag.ExpireOfDay == null)
                {
                    double days = (DateTime.Now - clientFlag.IssueTime.Value).TotalDays;
                    if (days > clientFlag.ExpireOfDay && clientFlag.ExpireOfDay != null)
                    {
                        this.throwError("授权已过期", "601");
                    }
                }


                if (clientFlag.CertVersion != CertVersion) //授权版本不符
                {
                    this.throwError("授权版本不符", "601.1");
                }
            }
            catch (LicenseException ex)
            {
                // Licence errors already carry their state and message, so they are logged and
                // rethrown unchanged.
                if (ex != null)
                {
                    MELVABEXAppContext.log.Error(ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                // Any other exception becomes a code 600 licence error with state Error, using the
                // exception's message.
                MELVABEXAppContext.log.Error(e);
                this.throwError(e.Message);
            }
        }
        /// <summary>
        /// Always throws. Before that it caches the state: "601" gives Expire, "601.1" gives
        /// VersionError, any other code gives Error. An explicit licenseState overrides the code
        /// mapping, and msg becomes LicenseMessage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void throwError(string msg = "非法的软件授权许可证书，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。",
            string code = "600", LicenseState? licenseState = null)
        {
            switch (code)
            {
                case "601":
                    _ok = LicenseState.Expire;
                    break;
                case "601.1":
                    _ok = LicenseState.VersionError;
                    break;
                default:
                    _ok = LicenseState.Error;
                    break;
            }
            if (licenseState != null)
            {
                _ok = licenseState.Value;
            }
            _licenseMessage = msg;

            throw new LicenseException(msg, code);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool nullEmpty(List<string> arr, Dictionary<string, string> allValues)
        {
            foreach (string key in arr)
            {
                if (!allValues.ContainsKey(key))
                {
                    MELVABEXAppContext.log.Error(string.Format("授权书属性[{0}]被删除", key));
                    return true;
                }
                if (string.IsNullOrEmpty(allValues[key]))
                {
                    MELVABEXAppContext.log.Error(string.Format("检测到授权书属性[{0}]被修改添加", key));

                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Check(ClientFlage flage)
        {
            // No certificate at all yields state None, which tells callers no licence is installed
            // rather than that it is invalid.
            if (string.IsNullOrEmpty(flage.LicenseCert))
            {
                this.throwError("非法的软件授权许可证书，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。", licenseState: LicenseState.None);
            }
            this.setPRKEY(flage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void setPRKEY(ClientFlage flage)
        {
            if (!string.IsNullOrEmpty(PRKEY))
            {
                return;
            }
            if (!string.IsNullOrEmpty(flage.Key))
            {
                PRKEY = DESCrypto.DESDecrypt(flage.Key, IV, string.Join("", IV.Reverse()));
            }
            // An absent or undecryptable Key leaves PRKEY empty and throws with state None.
            if (string.IsNullOrEmpty(PRKEY))
            {
                this.throwError("非法的软件授权许可证书，请联系软件销售商或登录 http://www.crm-vendor.example 获取更多信息。", licenseState: LicenseState.None);
                return;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string Decrypt(string str)
        {
            return DESCrypto.DESDecrypt(str, IV, string.Join("", IV.Reverse()));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected XElement ReadSN(Stream sn)
        {
            using (StreamReader reader = new StreamReader(sn))
            {
                var str = reader.ReadToEnd();
                return XElement.Parse(str);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetVerifyCode(ClientFlage flage)
        {
            string str = "";

            if (flage.LicenseCert != null)
            {
                str = flage.LicenseCert;
            }
            return MD5.Compute(str + IV + flage.Lock);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string updateRsaKey(ClientFlage flage, string sPuKey)
        {
            string xmlstr = "";
            RSACrypto rSACrypto = new RSACrypto();
            System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = rSACrypto.GetRSAProvider();
            try
            {
                string sPriKey = rsaProvider.ToXmlString(true);
                string sPuKeyTmp = rsaProvider.ToXmlString(false);
                string fingerprint = "";
                // Version 0 rows get only the three legacy fields, matching the required set
                // checked in the version-0 branch.
                if (flage.CertVersion == 0)
                {
                    xmlstr = "<root>{0}{1}{2}</root>";
                    fingerprint = string.Format(xmlstr,
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.SN),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.ExpireOfDay.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.NumOfUser.ToString()));
                }
                else
                {
                    xmlstr = "<root>{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}{12}{13}{14}{15}{16}{17}</root>";
                    fingerprint = string.Format(xmlstr,
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.CertVersion.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.CertType),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.IssueTime.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.CMYName),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.CMPName),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.SN),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.ExpireOfDay.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.NumOfAppUser.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.EnableMobileApp.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.NumOfAppUser.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.CmyCode),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.IsMachineCode.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.MachineCode),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.IsClientIP.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.ClientIP),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.IsHost.ToString()),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.Host),
                        rSACrypto.RSAEncrypt(rsaProvider, sPuKeyTmp, flage.DisableNet.ToString()));
                }
                flage.LicenseCert = fingerprint;
                flage.Key = DESCrypto.DESEncrypt(sPriKey, IV, string.Join("", IV.Reverse()));
                // VerifyCode must be computed after LicenseCert is replaced, because the hash
                // covers the certificate text.
                flage.VerifyCode = GetVerifyCode(flage);
                if (!string.IsNullOrEmpty(sPuKey))
                {
                    flage.PKey = DESCrypto.DESEncrypt(sPuKey, IV, string.Join("", IV.Reverse()));
                }
                // PRKEY switches to the new key before the save, so this process decrypts with it
                // even if the update below throws.
                PRKEY = sPriKey;

                ICBCRMQueryFactory qf = MELVABEXAppContext.GetQueryFactory();
                qf.Repository.Update(flage, "", null);
                qf.Repository.SubmitChange();

                return sPuKeyTmp;
            }
            finally
            {
                // The provider is disposed whether or not building or saving the certificate
                // succeeded.
                if (rsaProvider != null)
                {
                    ((IDisposable)rsaProvider).Dispose();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void updatesPuKey(ClientFlage flage, string sPuKey)
        {
            flage.PKey = DESCrypto.DESEncrypt(sPuKey, IV, string.Join("", IV.Reverse()));

            ICBCRMQueryFactory qf = MELVABEXAppContext.GetQueryFactory();
            qf.Repository.Update(flage, "", null);
            qf.Repository.SubmitChange();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string CreateFingerprint(ClientFlage flage, XElement root)
        {
            string certVersion = "CertVersion";

            string deecHz = "DEEncHz";

            if (root.Elements(certVersion).Count() < 0)
            {
                throw new LicenseException("xmlstr", "600");
            }
            if (root.Elements(deecHz).Count() < 0)
            {
                throw new LicenseException("xmlstr", "600");
            }

            ClientFlage curFlage = this.GetClientFlage();

            flage.ClientIP = curFlage.ClientIP;
            flage.Host = curFlage.Host;
            flage.CMPName = curFlage.CMPName;
            flage.MachineCode = curFlage.MachineCode;

            // A root without CertVersion makes Element return null and this line throws; with no
            // DEEncHz element, Last() throws InvalidOperationException.
            string certVersionValue = root.Element("CertVersion").Value;
            string pkey = root.Elements("DEEncHz").Last().Value;
            // The last DEEncHz value is base64 text holding UTF-8 RSA key XML, which encrypts the
            // identity fields below and is also stored DES-encrypted in PKey.
            string clientCertXmlStr = Encoding.UTF8.GetString(Convert.FromBase64String(pkey));

            string fingerprint = "";
            RSACrypto rSACrypto = new RSACrypto();
            string serverKey = "";
            string sPuKeyTmp = "";
            string machineCode = flage.MachineCode;
            System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = rSACrypto.GetRSAProvider();
            try
            {
                serverKey = rsaProvider.ToXmlString(true);
                // PRKEY is replaced before the row is saved, so if the save throws this process
                // still holds the new key.
                PRKEY = serverKey;
                sPuKeyTmp = rsaProvider.ToXmlString(false);
                fingerprint = string.Format(@"<root>{0}{1}{2}<DEEncHz>{3}</DEEncHz><DeleteTestFlag></DeleteTestFlag><PKey>{4}</PKey>{5}{6}{7}{8}</root>",
                    rSACrypto.RSAEncrypt(rsaProvider, clientCertXmlStr, flage.CMPName),
                    rSACrypto.RSAEncrypt(rsaProvider, clientCertXmlStr, flage.ClientIP),
                    rSACrypto.RSAEncrypt(rsaProvider, clientCertXmlStr, flage.Host),
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(sPuKeyTmp)),
                    pkey,
                    certVersionValue,
                    rSACrypto.RSAEncrypt(rsaProvider, clientCertXmlStr, machineCode),
                    MELVABEXAppContext.VersionNameCh,
                    MELVABEXAppContext.Version.ToString());

                flage.Key = DESCrypto.DESEncrypt(serverKey, IV, string.Join("", IV.Reverse()));
                flage.PKey = DESCrypto.DESEncrypt(pkey, IV, string.Join("", IV.Reverse()));

                ICBCRMQueryFactory qf = MELVABEXAppContext.GetQueryFactory();
                qf.Repository.Update(flage, "", null);
                qf.Repository.SubmitChange();

                return fingerprint;
            }
            finally
            {
                if (rsaProvider != null)
                {
                    ((IDisposable)rsaProvider).Dispose();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string CreateUpdateFingerprint(ClientFlage flage, string oldKey, string clientPukey)
        {
            ClientFlage curFlage = this.GetClientFlage();

            flage.ClientIP = curFlage.ClientIP;
            flage.Host = curFlage.Host;
            flage.CMPName = curFlage.CMPName;
            flage.MachineCode = curFlage.MachineCode;

            string sn = flage.SN;
            string fingerprint;
            string xmlstr = @"<root>{0}{1}{2}<DEEncHz>{3}</DEEncHz><DeleteTestFlag></DeleteTestFlag><PKey>{4}</PKey>{5}{6}{7}{8}</root>";
            // oldKey must be base64 of UTF-8 key XML; invalid base64 makes
            // Convert.FromBase64String throw FormatException.
            string oldKeyXml = Encoding.UTF8.GetString(System.Convert.FromBase64String(oldKey));
            RSACrypto rSACrypto = new RSACrypto();
            string machineCode = flage.MachineCode;
            fingerprint = string.Format(xmlstr,
                rSACrypto.RSAEncrypt(oldKeyXml, flage.CMPName),
                rSACrypto.RSAEncrypt(oldKeyXml, flage.ClientIP),
                rSACrypto.RSAEncrypt(oldKeyXml, flage.Host),
                System.Convert.ToBase64String(Encoding.UTF8.GetBytes(clientPukey)),
                oldKey,
                rSACrypto.RSAEncrypt(oldKeyXml, sn),
                rSACrypto.RSAEncrypt(oldKeyXml, machineCode),
                MELVABEXAppContext.VersionNameCh,
                MELVABEXAppContext.Version.ToString());
            return fingerprint;
        }

        /// <summary>
        /// 转换授权格式
        /// </summary>
        /// <param name="stream">授权文件</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BindLicenseCert(ClientFlage flage, Stream stream)
        {
            // Disposing the reader also disposes the caller's stream after its whole content is
            // read.
            using (StreamReader reader = new StreamReader(stream))
            {
                string xml = reader.ReadToEnd();
                return BindLicenseCert(flage, xml);
            }
        }

        /// <summary>
        /// 转换授权格式
        /// </summary>
        /// <param name="result">授权内容</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BindLicenseCert(ClientFlage flage, string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return "授权书内容为空" + result;
            }

            string[] arr = result.Split('#');
            string server, client;
            // Text without '#' cannot be split into status and payload; any segments after the
            // second are ignored.
            if (arr.Length < 2)
            {
                MELVABEXAppContext.log.Error("授权密钥错误，无法读取解密必要信息：" + result);
                return "授权密钥错误，无法读取解密必要信息。" + result;
            }
            server = arr[0];
            client = arr[1];
            // For a non-OK status the payload is returned as the error text, and nothing is
            // stored.
            if (server != "OK")
            {
                MELVABEXAppContext.log.Error("授权失败：" + result);
                return client;
            }

            flage.LicenseCert = client;
            // If PRKEY is already loaded it is kept, so the new certificate must decrypt with the
            // key already in memory.
            this.setPRKEY(flage);
            this.ValidateLicenseCert(client, flage, true); //检测授权程序

            // Lock is reset before VerifyCode is computed, because the hash includes Lock.
            flage.Lock = false;
            flage.VerifyCode = GetVerifyCode(flage);

            ICBCRMQueryFactory qf = MELVABEXAppContext.GetQueryFactory();
            qf.Repository.Update(flage, "", null);
            qf.Repository.SubmitChange();

            // Clears the cached state so the next Ok call validates the new certificate, this time
            // including the verify code.
            ResetOk();
            return server;
        }
    }
}
