/*
 * Wraps Easemob REST calls for tokens and user management in static methods. Each method formats a
 * request URI from the app root URL, org name and app name, sends it through a client from
 * getClient, and blocks on the result. It logs any non-success status with the response body, then
 * returns either the status code or a success flag. Authenticated clients read TokenStr, which
 * goes through Token. Token refreshes the cached token under a lock when it is missing, expired or
 * has an empty access string.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace MELVABEX.Utils
{
    public partial class EasemobApi
    {
        /// <summary>
        /// 获取一个http客户端，客户端已配置好auth验证信息
        /// </summary>
        /// <param name="needAuth"></param>
        /// <returns></returns>
        static HttpClient getClient(bool needAuth = true)
        {
            // A new client is built per call, and every caller disposes it with a using block.
            HttpClient client = new HttpClient(); ;
            client.BaseAddress = new Uri(EasemobBaseUri);
            if (needAuth)
            {
                // Reading TokenStr here can trigger a blocking token request, so building an
                // authenticated client may itself hit the token endpoint. RequestToken passes
                // false to break the chain getClient, TokenStr, Token, RequestToken, getClient.
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + TokenStr);
            }
            return client;
        }

        #region token
        /// <summary>
        /// 临时环信token，如果过期请求更新
        /// </summary>
        private static EasemobToken _token;

        /// <summary>
        /// Serialises the check-and-refresh in the Token getter, so concurrent readers wait for one
        /// refresh instead of each requesting a token.
        /// </summary>
        private static readonly object _tokenLock = new object();

        public static EasemobToken Token
        {
            get
            {
                lock (_tokenLock)
                {
                    // A placeholder left by a failed request has expires_time equal to its
                    // creation time. It is already due on the next read, so every access retries
                    // until a request succeeds.
                    if (_token == null || _token.expires_time <= DateTime.Now || string.IsNullOrEmpty(_token.access_token))
                    {
                        RequestToken();
                    }
                    // Returns the field, not RequestToken's return value. After a failed refresh
                    // this is the placeholder rather than null.
                    return _token;
                }
            }
        }

        public static string TokenStr
        {
            get
            {
                // After a failed refresh this yields whatever access_token the placeholder holds,
                // which then goes into the Authorization header.
                return Token.access_token;
            }
        }

        /// <summary>
        /// 环信请求获取临时token的方法
        /// </summary>
        public static EasemobToken RequestToken()
        {
            MELVABEXAppContext.log.Error(String.Format("请求环信服务器获取token：{0}", DateTime.Now));
            // Clearing first means a failed request leaves the placeholder below, not the previous
            // token.
            _token = null;
            string requestUri = String.Format("{0}/{1}/{2}/token", EasemobAppRootUrl, EasemobAppOrgName, EasemobAppName);
            using (HttpClient client = getClient(false))
            {
                // Result blocks the calling thread. Any exception from the send propagates to the
                // caller, including callers that only read Token or TokenStr.
                var response= client.PostAsJsonAsync(requestUri, new { grant_type= "client_credentials", client_id= EasemobAppClientID, client_secret= EasemobAppClientSecret }).Result;
                
                string json = response.Content.ReadAsStringAsync().Result;
                EasemobToken token = null;
                if (response.IsSuccessStatusCode)//申请token成功，将json转成token实体，并设置生成时间和过期时间
                {
                    token = Newtonsoft.Json.JsonConvert.DeserializeObject<EasemobToken>(json);
                    token.create_time = DateTime.Now;
                    // expires_in is taken as seconds: a response at 10:00:00 with expires_in 3600
                    // gives expires_time 11:00:00.
                    token.expires_time = DateTime.Now.AddSeconds(token.expires_in);
                    _token = token;
                }
                else 
                {
                    MELVABEXAppContext.log.Error(String.Format("response content:{0}", string.Format("{0}:{1}", getStatusDsc(response.StatusCode), json)));
                }
                // Only reached with a null field when the status was not a success, because the
                // success branch assigns the field.
                if (_token == null)
                {
                    EasemobToken emptyToken = new EasemobToken();
                    emptyToken.create_time = DateTime.Now;
                    emptyToken.expires_time = DateTime.Now;
                    emptyToken.expires_in = 0;
                    _token = emptyToken;
                }
                // Returns the local variable, so a caller of RequestToken gets null on failure,
                // while Token gets the placeholder.
                return token;
            }
        }
        #endregion

        #region 管理用户
        /// <summary>
        /// 注册用户
        /// </summary>
        /// <returns></returns>
        public static HttpStatusCode CreateUser(string username,string password,string nickname)
        {
            // An empty or null nickname falls back to the username.
            if (string.IsNullOrEmpty(nickname))
            {
                nickname = username;
            }
            string requestUri = String.Format("{0}/{1}/{2}/users" , EasemobAppRootUrl, EasemobAppOrgName, EasemobAppName);
            using (HttpClient client = getClient())
            {
                var response = client.PostAsJsonAsync(requestUri, new { username = username, password = password, nickname = nickname }).Result;
                string json = response.Content.ReadAsStringAsync().Result;

                if (!response.IsSuccessStatusCode)
                {
                    MELVABEXAppContext.log.Error(String.Format("statuscode:{0},response content:{1}", getStatusDsc(response.StatusCode), json));
                }
                // Returns the raw status so the caller can tell different failures apart. There is
                // no try/catch here, so network exceptions reach the caller.
                return response.StatusCode;

            }
        }

        /// <summary>
        /// 修改昵称
        /// </summary>
        /// <param name="username"></param>
        /// <param name="nickname"></param>
        /// <returns></returns>
        public static bool UpdateUser(string username, string nickname)
        {
            string requestUri = String.Format("{0}/{1}/{2}/users/{3}", EasemobAppRootUrl, EasemobAppOrgName, EasemobAppName, username);
            // Same fallback as CreateUser: an empty nickname becomes the username.
            if (string.IsNullOrEmpty(nickname))
            {
                nickname = username;
            }
            // Unlike CreateUser, any exception here, including a failed token request inside
            // getClient, is logged and turned into false.
            try
            {
                using (HttpClient client = getClient())
                {
                    var response = client.PutAsJsonAsync(requestUri, new { nickname = nickname }).Result;
                    string json = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        MELVABEXAppContext.log.Error(String.Format("response content:{0}，username={1}", string.Format("{0}:{1}", getStatusDsc(response.StatusCode), json), username));
                    }
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error("环信编辑用户" + username + "时发生错误：" + ex.Message, ex);
                return false;
            }

        }

        /// <summary>
        /// 判断用户是否存在
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public static bool ExistUser(string username)
        {
            // The username goes into the path as given, without escaping.
            string requestUri = String.Format("{0}/{1}/{2}/users/{3}", EasemobAppRootUrl, EasemobAppOrgName, EasemobAppName, username);
            using (HttpClient client = getClient())
            {
                var response = client.GetAsync(requestUri).Result;
                string json = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    MELVABEXAppContext.log.Error(String.Format("response content:{0}", string.Format("{0}:{1}", getStatusDsc(response.StatusCode), json)));
                }
                // Every non-success status counts as false, so a server error and a missing user
                // both read as "does not exist".
                return response.IsSuccessStatusCode;

            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static HttpStatusCode UpdatePassword(string username, string password)
        {
            string requestUri = String.Format("{0}/{1}/{2}/users/{3}/password", EasemobAppRootUrl, EasemobAppOrgName, EasemobAppName, username);
            using (HttpClient client = getClient())
            {
                var response = client.PostAsJsonAsync(requestUri, new { password = password }).Result;
                string json = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    MELVABEXAppContext.log.Error(String.Format("response content:{0}", string.Format("{0}:{1}", getStatusDsc(response.StatusCode), json)));
                }
                // Like CreateUser, returns the raw status, and exceptions propagate.
                return response.StatusCode;
            }
        }

        /// <summary>
        /// 删除Im用户
        /// </summary>
        /// <param name="username">用户名</param>
        /// <returns></returns>
        public static bool DeleteUser(string username)
        {
            string requestUri = String.Format("{0}/{1}/{2}/users/{3}", EasemobAppRootUrl, EasemobAppOrgName, EasemobAppName, username);

            // Exceptions from the token request, the send or reading the body are caught, logged
            // with the username and returned as false.
            try
            {
                using (HttpClient client = getClient())
                {
                    var response = client.DeleteAsync(requestUri).Result;
                    string json = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        MELVABEXAppContext.log.Error(String.Format("response content:{0}", string.Format("{0}:{1}", getStatusDsc(response.StatusCode), json)));
                    }
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error("环信删除用户" + username + "时发生错误：" + ex.Message, ex);
                return false;
            }
           
        }
        #endregion

        private static string getStatusDsc(HttpStatusCode status)
        {
            // Formats the enum name with its numeric code, for example NotFound becomes
            // "NotFound(404)".
            return string.Format("{0}({1})", status, (int)status);
        }


    }
}
