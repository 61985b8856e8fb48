/*
 * Checks a phone number and code against a remote HTTP endpoint under the ISmsVerify contract.
 * Verify builds a form-encoded POST from configured keys, picks the token from Device, and maps
 * the JSON return code to a bool plus a message. getClient makes a new client for each call and
 * installs one static certificate callback, shared by all instances. SendCode sends no request.
 */
using MELVABEX.Models;
using Brivenex.QDF.IDAL;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System;

namespace MELVABEX.Utils.SmsVerify
{
    /// <summary>
    /// 短信验证
    /// </summary>
    class SmsVerifyMob : ISmsVerify
    {

        public SmsVerifyChannel Channel => SmsVerifyChannel.Pelvora;

        SmsDevice _smsDevice;
        public SmsDevice Device { get => _smsDevice; set => _smsDevice = value; }
        ICBCRMQueryFactory _qfFactory;
        public ICBCRMQueryFactory QFfactory { get => _qfFactory; set => _qfFactory = value; }

        /// <summary>
        /// Returns true with an empty sendMsg and makes no request.
        /// </summary>
        public bool SendCode(string phone, out string sendMsg)
        {
            sendMsg = "";
            return true;
        }

        public bool Verify(string phone,string code, out string verifyMsg)
        {
            bool result = false;
            // Any Device value other than IOS, including the default, selects the Android token.
            string vtoken = Device== SmsDevice.IOS ? WebConfigHelper.mobapi_SmsVerify_VTOKEN_Value_ios : WebConfigHelper.mobapi_SmsVerify_VTOKEN_Value_android;
            HttpClient httpClient = null;
            verifyMsg = "";
            // With no catch, an exception from the request, from JSON parsing or from a missing
            // return-code key reaches the caller once finally has disposed the client.
            try
            {
                httpClient = getClient();
                //参数集合
                Dictionary<string, string> requestContent = new Dictionary<string, string>();
                requestContent.Add(WebConfigHelper.mobapi_SmsVerify_VTOKEN_Key, vtoken);
                requestContent.Add(WebConfigHelper.mobapi_SmsVerify_ContentType_Key, WebConfigHelper.mobapi_SmsVerify_ContentType_Value);
                requestContent.Add(WebConfigHelper.mobapi_SmsVerify_PHONE_Key, phone);
                requestContent.Add(WebConfigHelper.mobapi_SmsVerify_VERIFICATIONCODE_Key, code);

                string url = WebConfigHelper.mobapi_SmsVerify_StuRegist_Address;

                /*发送POST请求*/
                HttpResponseMessage response = httpClient.PostAsync(url, new FormUrlEncodedContent(requestContent)).Result;
                string responseContent = response.Content.ReadAsStringAsync().Result;
                // Only a 2xx response is parsed as JSON.
                if (response.IsSuccessStatusCode == true)
                {
                    JObject jo = JObject.Parse(responseContent);
                    // The return code is compared as a string: the success value gives true with
                    // an empty verifyMsg, the code-error value gives its configured message, and
                    // any other code is appended to the failure message.
                    string rtnCode = jo[WebConfigHelper.mobapi_SmsVerify_RETURNCODE_Key].ToString();
                    if (rtnCode == WebConfigHelper.mobapi_SmsVerify_RETURNCODE_SuccessValue)
                    {
                        result = true;
                    }
                    else if (rtnCode == WebConfigHelper.mobapi_SmsVerify_RETURNCODE_CodeErrorValue)
                    {
                        verifyMsg = WebConfigHelper.mobapi_SmsVerify_ReturnMsg_CodeError;
                    }
                    else
                    {
                        verifyMsg = WebConfigHelper.mobapi_SmsVerify_ReturnMsg_Failure + rtnCode;
                    }
                }
                else
                {

                    // For example, a 503 response gives the exception message followed by "503".
                    verifyMsg = WebConfigHelper.mobapi_SmsVerify_ReturnMsg_Exception + (int)response.StatusCode;
                }

            }
            finally
            {
                httpClient?.Dispose();
            }
            return result;
        }

        private HttpClient getClient()
        {
            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(WebConfigHelper.mobapi_base_address);
            // Created once and stored in a static field, so every instance reuses the same
            // delegate.
            if (cb == null)
            {
                cb = new System.Net.Security.RemoteCertificateValidationCallback(validateHttps);
            }
            // ServicePointManager is process-wide, so this callback applies to all outgoing HTTPS
            // requests in the process, not only to this client.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = cb;
            return httpClient;
        }

        static System.Net.Security.RemoteCertificateValidationCallback cb = null;
        private static bool validateHttps(object s, object cert, object chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the TLS stack reported no policy errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
