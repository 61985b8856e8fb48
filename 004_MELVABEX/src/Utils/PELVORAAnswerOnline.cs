/*
 * Drives the client side of licensing against a remote server over HTTP: online activation,
 * certificate upgrade, binding and unbinding a phone user, and activation by administrator
 * credentials. Every operation gets a fresh HttpClient from getPelvoraClient, blocks on each
 * request with .Result, and disposes the client before returning. License data travels in a flag
 * object filled by BindFlage or getCurFlage, and the private key is read from the static
 * PELVORAAnswerBase.PRKEY only after setPRKEY has loaded it. A certificate returned by the server
 * is written through BindLicenseCert, which yields a status string, and only the success text
 * counts as success.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utility.Cryptography;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Xml.Linq;

namespace MELVABEX.Utils
{
    /// <summary>
    /// Server-backed implementation of PELVORAAnswerBase; apart from getPelvoraClient, every member
    /// makes one or more blocking HTTP calls and either throws LicenseException or returns a status
    /// string or message.
    /// </summary>
    public class PELVORAAnswerOnline : PELVORAAnswerBase
    {
        /// <summary>
        /// Returns a new client on each call, rooted at GlobalConfig.PELVORAUpDownAddress. The caller
        /// owns it and must dispose it, which every method here does.
        /// </summary>
        protected HttpClient getPelvoraClient()
        {
            HttpClient client = HttpClientFactory.Create();
            client.BaseAddress = new Uri(GlobalConfig.PELVORAUpDownAddress);
            return client;
        }

        /// <summary>
        /// 执行在线证书请求。
        /// </summary>
        /// <param name="sn">SN标识输入流。</param>
        /// <returns>返回null。</returns>
        public override byte[] Do(Stream sn)
        {
            // ReadSN turns the SN stream into an XElement; the real work is in the XElement
            // overload below.
            var xelm = ReadSN(sn);
            return Do(xelm);
        }

        /// <summary>
        /// 执行在线证书请求。
        /// </summary>
        /// <param name="root">SN标识Xml文档对象。</param>
        /// <returns>返回null。</returns>
        public byte[] Do(XElement root)
        {
            // The same flag feeds the request fingerprint and the later BindLicenseCert call, so
            // the returned certificate is bound against the values that were sent.
            var flag = BindFlage();
            string content = CreateFingerprint(flag, root);

            var pelvora = getPelvoraClient();

            try
            {
                // .Result blocks until the post completes; a transport failure surfaces as an
                // AggregateException, and the finally block still disposes the client.
                var result = pelvora.PostAsync(GlobalConfig.ActiveUri, new StringContent(content)).Result;
                string outResult;
                // A non-success status raises nothing here, so the caller gets the same null as on
                // success.
                if (result.IsSuccessStatusCode)
                {
                    outResult = BindLicenseCert(flag, result.Content.ReadAsStreamAsync().Result);
                    // BindLicenseCert reports its outcome as text; any value other than the
                    // success string becomes the LicenseException message.
                    if (outResult != "成功")
                    {
                        throw new LicenseException(outResult, "证书");                        
                    }
                    else
                    {
                        // The update state is refreshed only after the new certificate has been
                        // bound successfully.
                        MELVABEXUpdateManager.UpdateUpdateState();
                    }
                }
            }
            finally
            {
                pelvora.Dispose();
            }
            // The result of activation is the bound certificate and the refreshed state, not the
            // return value, which is always null.
            return null;
        }

        /// <summary>
        /// 执行证书更新。
        /// </summary>
        /// <param name="sn">激活中输出的SN文件流。</param>
        /// <returns>返回null。</returns>
        public override byte[] Update(Stream sn = null)
        {
            // BindFlage builds the flag, setPRKEY loads the private key into the static PRKEY, and
            // getCertFlag fills the flag from the current license certificate; the form below
            // reads those filled-in values.
            var flag = BindFlage();
            setPRKEY(flag);
            getCertFlag(flag.LicenseCert, flag);
            // The stored public key is kept encrypted; an empty key stays empty here and later
            // selects the key-renewal branch.
            string content = flag.PKey;
            if (!string.IsNullOrEmpty(content))
            {
                content = Decrypt(content);
            }
            HttpClient pelvora = getPelvoraClient();

            using (pelvora)
            {
                // These fields describe the installed certificate so the server can decide whether
                // an upgrade is allowed.
                var values = new Dictionary<string, string>();
                values.Add("Version", MELVABEXAppContext.Version.ToString());
                values.Add("SN", flag.SN);
                values.Add("CertType", flag.CertType);
                values.Add("CertVersion", flag.CertVersion.ToString());
                values.Add("IsMachineCode", flag.IsMachineCode.ToString());
                values.Add("MachineCode", flag.MachineCode);
                values.Add("IsClientIP", flag.IsClientIP.ToString());
                values.Add("ClientIP", flag.ClientIP);
                values.Add("IsHost", flag.IsHost.ToString());
                values.Add("Host", flag.Host);
                values.Add("DisableNet", flag.DisableNet.ToString());
                MELVABEXAppContext.log.Error(string.Concat("开始验证证书状态，证书类型:", flag.CertType, "，证书版本:", flag.CertVersion));
                HttpResponseMessage result;
                string message;
                // The state check always runs first; each failure path in this block throws, so
                // key renewal and upgrade are reached only when the server answers IsUpdate =
                // true.
                result = pelvora.PostAsync(GlobalConfig.UpdateStateUri, new FormUrlEncodedContent(values)).Result;
                if (result.IsSuccessStatusCode)
                {
                    message = result.Content.ReadAsStringAsync().Result;
                    MELVABEXAppContext.log.Error("证书状态服务器已返回。");
                    if (string.IsNullOrEmpty(message))
                    {
                        MELVABEXAppContext.log.Error("证书状态服务器返回空数据。");
                        throw new LicenseException("服务器返回数据为空，请重试！", "证书");
                    }
                    // A body such as "null" deserializes to null and is handled as a server error
                    // below.
                    var json = JsonConvert.DeserializeObject<PELVORACertUpdateState>(message);

                    if (json == null)
                    {
                        throw new LicenseException("服务器出现错误，请重试！", "证书");
                    }
                    else if (json.IsUpdate)
                    {
                        MELVABEXAppContext.log.Error(string.Format("去新的证书。{0}", json.Message));
                    }
                    else
                    {
                        // When no upgrade is allowed, the server's own Message becomes the
                        // exception text shown to the user.
                        throw new LicenseException(json.Message, "证书", null);
                    }
                }
                else
                {
                    throw new LicenseException("连接证书与密钥服务器失败。", "证书");
                }
            }

            // Stays empty unless a new RSA key is generated, and is passed to
            // CreateUpdateFingerprint either way.
            string value = "";
            // Key renewal runs only when no stored public key exists and the certificate version
            // is 0; in every other case content must already hold a key.
            if (string.IsNullOrEmpty(content) && flag.CertVersion == 0)
            {
                // updateRsaKey produces the key text to register; it is sent as Base64 of its
                // UTF-8 bytes in the PuKey field.
                value = updateRsaKey(flag, "");
                MELVABEXAppContext.log.Error("开始更新密钥。");
                // The earlier client was disposed by its using block, so a new one is required for
                // this request.
                pelvora = getPelvoraClient();
                using (pelvora)
                {
                    var values = new Dictionary<string, string>();
                    values.Add("SN", flag.SN);
                    values.Add("Host", flag.Host);
                    values.Add("PuKey", Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
                    var result = pelvora.PostAsync(GlobalConfig.VerifyUri, new FormUrlEncodedContent(values)).Result;
                    if (result.IsSuccessStatusCode)
                    {
                        var s = result.Content.ReadAsStringAsync().Result;
                        MELVABEXAppContext.log.Error(string.Concat("密钥服务器返回:", s));
                        // The reply is split on '#': for "@ERR@#reason" the status compares equal
                        // after ToLower and the method throws with "reason"; for "ok#KEY" the key
                        // "KEY" becomes content and is saved with updatesPuKey; a reply without
                        // '#' has one part and is rejected.
                        var ss = s.Split('#');
                        if (ss.Length >= 2)
                        {
                            if (ss[0].ToLower() == "@err@")
                            {
                                throw new LicenseException(string.Concat("密钥更新失败:", ss[1]), "证书");
                            }
                            content = ss[1];
                            updatesPuKey(flag, content);
                        }
                        else
                        {
                            MELVABEXAppContext.log.Error(string.Concat("返回错误数据。SN:", flag.SN));
                            MELVABEXAppContext.log.Error(string.Concat("Host:", flag.Host));
                            throw new LicenseException("返回错误数据，请过一段时间再尝试。", "证书");
                        }
                    }
                    else
                    {
                        MELVABEXAppContext.log.Error(string.Concat("服务器出现错误。", result.StatusCode.ToString()));
                        throw new LicenseException("连接证书与密钥服务器失败。", "证书");
                    }
                }
            }

            // Reached with an empty key when no stored key exists and the version is not 0, so
            // renewal was skipped.
            if (string.IsNullOrEmpty(content))
            {
                throw new LicenseException("证书文件可能被损坏，请重新下载更新。如仍无法解决问题，请联系CBC公司技术支持。", "证书");
            }

            // The upgrade request combines the flag, the public key and any newly generated key
            // text.
            var updateContent = CreateUpdateFingerprint(flag, content, value);
            MELVABEXAppContext.log.Error("开始升级证书。");
            pelvora = getPelvoraClient();
            using (pelvora)
            {
                var result = pelvora.PostAsync(GlobalConfig.UpdateUri, new StringContent(updateContent)).Result;
                if (!result.IsSuccessStatusCode)
                {
                    MELVABEXAppContext.log.Error(string.Format("升级服务器访问失败。{0}", result.StatusCode.ToString()));
                    throw new LicenseException("访问服务器出现错误，请过一段时间再尝试。", "证书");
                }
                else
                {
                    // As in Do, the upgraded certificate is bound and anything other than the
                    // success string is thrown.
                    var outResult = BindLicenseCert(flag, result.Content.ReadAsStreamAsync().Result);
                    if (outResult != "成功")
                    {
                        throw new LicenseException(outResult, "证书");
                    }
                    MELVABEXAppContext.log.Error("证书升级成功。");
                }
            }
            return null;
        }

        /// <summary>
        /// 绑定客户端的手机号码和用户名称。
        /// </summary>
        /// <param name="phone">手机号码，</param>
        /// <param name="fullName">电话对应的用户名称。</param>
        /// <param name="deviceSN">手机号对应的 SN。</param>
        /// <returns></returns>
        public override string BindAppUser(string phone, string fullName, string deviceSN)
        {
            // Uses the current flag instead of rebuilding it with BindFlage.
            var flag = getCurFlage();
            string content = flag.PKey;
            // Unlike Update, the decrypted key is also Base64-decoded here before use, because it
            // serves as the RSA public key for the encrypted fields.
            if (!string.IsNullOrEmpty(content))
            {
                content = Decrypt(content);
                content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
            }
            using (var pelvora = getPelvoraClient())
            {
                var rsa = new RSACrypto();
                // The SN is only Base64-encoded, while phone, name and device SN are RSA-encrypted
                // with the public key.
                var msn = Convert.ToBase64String(Encoding.UTF8.GetBytes(flag.SN));
                var values = new Dictionary<string, string>();
                values.Add("SN", msn);
                values.Add("Phone", rsa.RSAEncrypt(content, phone));
                values.Add("FullName", rsa.RSAEncrypt(content, fullName));
                values.Add("DeviceSN", rsa.RSAEncrypt(content, deviceSN));
                FormUrlEncodedContent body = new FormUrlEncodedContent(values);
                MELVABEXAppContext.log.Error("bind app");
                HttpResponseMessage result;
                try
                {
                    result = pelvora.PostAsync(GlobalConfig.BindAppUri, body).Result;
                }
                catch(Exception ex)
                {
                    // .Result wraps failures in an AggregateException, so the inner exception is
                    // rethrown when there is one.
                    throw (ex.InnerException ?? ex);
                }
                if (result.IsSuccessStatusCode)
                {
                    var message = result.Content.ReadAsStringAsync().Result;
                    // An empty response body is treated as a successful binding.
                    if (string.IsNullOrEmpty(message))
                    {
                        return "成功";
                    }
                    else
                    {
                        var answer = JsonConvert.DeserializeObject<PELVORAMessage>(message);
                        if (answer == null)
                        {
                            MELVABEXAppContext.log.Error("服务器返回数据错误" + message);
                            return "访问服务器出现错误，请过一段时间再尝试。";
                        }
                        else
                        {
                            // On success the server echoes the phone in Data.Phone, encrypted;
                            // decrypting it with the local private key and comparing it with the
                            // input proves the round trip used this client's key pair.
                            if (answer.Result)
                            {
                                string privateKey = answer.Data.Phone;//解析msg
                                if (String.IsNullOrEmpty(privateKey))
                                {
                                    MELVABEXAppContext.log.Error("服务器返回数据错误" + message);
                                    return "访问服务器出现错误，请过一段时间再尝试。";
                                }
                                // Must run before PRKEY is read on the next line, so the static
                                // key matches this flag.
                                setPRKEY(flag);
                                try
                                {
                                    privateKey = rsa.RSADecrypt(PELVORAAnswerBase.PRKEY, privateKey);
                                    if (!phone.Equals(privateKey))
                                    {
                                        MELVABEXAppContext.log.Error("绑定错误。" + phone + ");" + privateKey + ";");
                                        return "绑定验证错误，请确保是您本人的手机，并且重新安装手机端后，请重新登录。";
                                    }
                                    else
                                    {
                                        return "成功";
                                    }
                                }
                                catch
                                {
                                    MELVABEXAppContext.log.Error("绑定错误。" + message);
                                    return "绑定验证错误，请确保是您本人的手机，并且重新安装手机端后，请重新登录。";
                                }
                            }
                            else
                            {
                                // When Result is false, the server's message is passed straight
                                // back to the caller.
                                return answer.Message;
                            }
                        }
                    }
                }
                else
                {
                    return "访问服务器出现错误，请过一段时间再尝试。";
                }
            }        
        }


        /// <summary>
        /// 解除客户端手机号码的绑定。
        /// </summary>
        /// <param name="phone">手机号码，</param>
        /// <returns></returns>
        public override string UnBindAppUser(string phone)
        {
            // Prepares the key the same way as BindAppUser: decrypt, then Base64-decode to the
            // public key text.
            var flag = getCurFlage();
            string content = flag.PKey;
            if (!string.IsNullOrEmpty(content))
            {
                content = Decrypt(content);
                content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
            }


            using (var pelvora = getPelvoraClient())
            {
                // Only the SN and the encrypted phone are sent; there are no name or device fields
                // for unbinding.
                var msn = Convert.ToBase64String(Encoding.UTF8.GetBytes(flag.SN));
                var rsa = new RSACrypto();
                var values = new Dictionary<string, string>();
                values.Add("SN", msn);
                values.Add("Phone", rsa.RSAEncrypt(content, phone));
                MELVABEXAppContext.log.Error("unbind app");
                FormUrlEncodedContent body = new FormUrlEncodedContent(values);
                HttpResponseMessage result;
                try
                {
                    result = pelvora.PostAsync(GlobalConfig.UnBindAppUri, body).Result;
                }
                catch(Exception ex)
                {
                    // Unlike BindAppUser, a transport failure here is wrapped in a
                    // MELVABEXException that carries a user-facing message.
                    throw new MELVABEXException("访问服务器出现错误，请过一段时间再尝试", "", ex);
                }
                if (result.IsSuccessStatusCode)
                {
                    var message = result.Content.ReadAsStringAsync().Result;
                    // As in BindAppUser, an empty body counts as success.
                    if (string.IsNullOrEmpty(message))
                    {
                        return "成功";
                    }
                    else
                    {
                        var answer = JsonConvert.DeserializeObject<PELVORAMessage>(message);
                        if (answer == null)
                        {
                            MELVABEXAppContext.log.Error("服务器返回数据错误" + message);
                            return "访问服务器出现错误，请过一段时间再尝试。";
                        }
                        else
                        {
                            if (answer.Result)
                            {
                                // The server must echo the phone encrypted with this client's
                                // public key, and it is checked against the input exactly as in
                                // binding.
                                string privateKey = answer.Data.Phone;//解析msg
                                if (String.IsNullOrEmpty(privateKey))
                                {
                                    MELVABEXAppContext.log.Error("服务器返回数据错误" + message);
                                    return "访问服务器出现错误，请过一段时间再尝试。";
                                }
                                try
                                {
                                    // Here setPRKEY sits inside the try, so a failure while
                                    // loading the key also ends in the verification message.
                                    setPRKEY(flag);
                                    privateKey = rsa.RSADecrypt(PELVORAAnswerBase.PRKEY, privateKey);
                                    if (!phone.Equals(privateKey))
                                    {
                                        MELVABEXAppContext.log.Error("绑定错误。"+phone+");"+privateKey+";");
                                        return "绑定验证错误，请确保是您本人的手机。";
                                    }
                                    else
                                    {
                                        return "成功";
                                    }
                                }
                                catch
                                {
                                    MELVABEXAppContext.log.Error("绑定错误。" + message);
                                    return "绑定验证错误，请确保是您本人的手机。";
                                }
                            }
                            else
                            {
                                // The server's message is returned unchanged when Result is false.
                                return answer.Message;
                            }
                        }
                    }
                }
                else
                {
                    return "访问服务器出现错误，请过一段时间再尝试。";
                }
            }
        }


        /// <summary>
        /// 通过一个令牌激活一个证书授权用户。验证成功，则输出该用户所属资源。
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        /// <returns></returns>
        public override PELVORAMessage ActiveByUser(string userName, string passWord)
        {
            
            // Holds the reply returned on every path; its defaults are used when the request fails
            // before any parsing.
            PELVORAMessage LoginMessage = new PELVORAMessage();
            PELVORAMessage outMessage;
            var pelvora = getPelvoraClient();
            try
            {
                var values = new Dictionary<string, string>();
                values.Add("admin", userName);
                values.Add("passWord",passWord);
                values.Add("VersionName", MELVABEXAppContext.VersionName);
                values.Add("Version", MELVABEXAppContext.Version.ToString());
                // A relative path, resolved against the base address set in getPelvoraClient.
                var uri = "Api/ValidateAdmin/";
                MELVABEXAppContext.log.Error(string.Concat("开始验证LicenseAdmin:",uri));
                var result = pelvora.PostAsync(uri, new FormUrlEncodedContent(values)).Result;
                if (!result.IsSuccessStatusCode)
                {
                    // Only the first format argument is used, so the message carries the status
                    // name, for example NotFound, but not the number.
                    LoginMessage.Message = string.Format("服务器访问失败。{0}", result.StatusCode, (int)result.StatusCode);
                    return LoginMessage;
                }
                var responce = result.Content.ReadAsStringAsync().Result;
                try
                {
                    // Malformed JSON throws and is caught below, where the raw response text goes
                    // into the returned message.
                    LoginMessage = JsonConvert.DeserializeObject<PELVORAMessage>(responce);
                    if (LoginMessage == null)
                    {
                        MELVABEXAppContext.log.Error(string.Format("服务器返回空数据:{0}", responce));
                        outMessage = new PELVORAMessage();
                        outMessage.Message = "服务器返回错误数据:";
                        LoginMessage = outMessage;
                        return outMessage;
                    }
                }
                catch (Exception ex)
                {
                    MELVABEXAppContext.log.Error(string.Concat("服务器返回错误数据:", ex.Message, responce));
                    LoginMessage.Result = false;
                    LoginMessage.Message = string.Concat("服务器返回了错误数据:", responce);
                    return LoginMessage;
                }
                if (LoginMessage.Result)
                {
                    // Data carries an SN XML document; it is parsed and passed to Do, which
                    // performs the same online activation as a file-based SN.
                    string ret = LoginMessage.Data;
                    //解析ret中的数据
                    try
                    {
                        var xelm = XElement.Parse(ret);
                        Do(xelm);
                        LoginMessage.Message = "其他应用程序验证成功。";
                    }
                    catch(Exception ex)
                    {
                        LoginMessage.Result = false;
                        LoginMessage.Message = ex.Message;
                        return LoginMessage;
                    }
                }
            }
            finally
            {
                pelvora.Dispose();
            }
            // Reaching here means either Result was false from the server or activation through Do
            // succeeded.
            return LoginMessage;
        }


    }
}
