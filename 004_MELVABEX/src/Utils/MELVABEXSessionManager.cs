/*
 * Issues and resolves user sessions for the web application. SignIn encrypts "user name|login
 * time|random number" into a token, writes it to a cookie, and caches it twice: the token maps to
 * a user id with a 20-minute sliding expiry, and "UID&#"+id maps to the MemberShip with a
 * 60-minute sliding expiry. Later requests find the token in a header, then the cookie, then the
 * request values. GetMembership tries the two caches first and only otherwise decrypts and
 * validates the token against the database, then refills the caches. SignOut expires the cookie
 * and drops the token entry, and the cache's removal callback logs some removal reasons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MELVABEX.Models.Entity;
using MELVABEX.Utility.Cryptography;
using System.Web.Caching;
using Common.Logging;
using System.Text;
using Brivenex.QDF.IDAL;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace MELVABEX.Utils
{
    public partial class MELVABEXSessionManager
    {
        /// <summary>
        /// One generator shared by every request, which is why NextRandom locks it.
        /// </summary>
        static RandomNumberGenerator rnd;

        static string cookieName;
        static string tokenName;
        static string key;
        static string iv;

        /// <summary>
        /// Cache lifetimes in minutes; tokenValidDay is in days and is checked against the login
        /// time inside the token, not against cache age.
        /// </summary>
        static int tokenCacheTime;
        static int memberShipCacheTime;
        static int tokenValidDay = 7;

        static ILog log;

        /// <summary>
        /// Runs once per application domain before first use, so key and iv stay fixed for the
        /// process; a token issued before a restart decrypts afterwards only when both come from
        /// settings.
        /// </summary>
        static MELVABEXSessionManager()
        {
            cookieName = "_MELVABEX_TK";
            // The token's key and IV are the site's settings; without them each start makes its own.
            key = WebConfigHelper.Get("SessionTokenKey") ?? NewSecret();
            iv = WebConfigHelper.Get("SessionTokenIV") ?? NewSecret();
            tokenName = "_NIICBCRM_TOKEN";
            tokenCacheTime = 20; //分钟
            memberShipCacheTime = 60; //60分钟
            rnd = RandomNumberGenerator.Create();
            log = LogManager.GetLogger("Error");
        }


        /// <summary>
        /// 创建会话Cookie
        /// </summary>
        private static HttpCookie CreateCookie()
        {
            HttpCookie cookie = new HttpCookie(cookieName);
            return cookie;
        }

        /// <summary>
        /// 获取会话
        /// </summary>
        /// <returns></returns>
        private static HttpCookie GetCookie()
        {
            return HttpContext.Current.Request.Cookies[cookieName];
        }

        /// <summary>
        /// 验证会话Cookie是否存在
        /// </summary>
        /// <returns>结果</returns>
        private static bool IsExist()
        {
            return GetCookie() != null;
        }

        /// <summary>
        /// 签发会话用户
        /// </summary>
        /// <param name="user"></param>
        /// <param name="expires"></param>
        public static string SignIn(User user, TimeSpan? expires = null)
        {
            DateTime now;
            string source, token = null;
            //为用户构建唯一的tk，构建规则为：用户名+登录时间+随机数(5位数字)
            now = DateTime.Now;
            // Example: "alice|<now>|42137", where now is formatted with the current culture;
            // GetMembership parses it back with DateTime.TryParse under the current culture. A '|'
            // inside the user name gives more than three parts, which GetMembership rejects.
            source = string.Format("{0}|{1}|{2}", user.UserName, now, NextRandom(10000, 99999));
            token = DESCrypto.DESEncrypt(source, key, iv);

            // Reusing the incoming cookie keeps the same name; its old value is overwritten by the
            // new token.
            HttpCookie cookie = IsExist() ? GetCookie() : CreateCookie();

            cookie.Value = token;
            // With no expiry the cookie has no Expires and lasts only for the browser session.
            if (expires.HasValue)
            {
                cookie.Expires = now.Add(expires.Value);
            }

            cookie.Path = "/";
            cookie.HttpOnly = false;
            HttpContext.Current.Response.Cookies.Add(cookie);

            MemberShip ship = CreateMemberShip(user);
            // addMemberShipCache keeps an existing entry for the same user id, so this flag
            // reaches the cache only when no membership for that user is cached yet.
            ship.IsPwdLogin = true;

            //将会话信息保存在服务器缓存中
            addServerCache(token, ship);
            return token;
        }

        /// <summary>Eight random characters (48 random bits, Base64).</summary>
        static string NewSecret()
        {
            var bytes = new byte[6];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// minValue is inclusive and maxValue exclusive: for (10000, 99999) the result is
        /// 10000..99998, e.g. 123456 % 89999 = 33457, giving 43457.
        /// </summary>
        static int NextRandom(int minValue, int maxValue)
        {
            var bytes = new byte[4];
            lock (rnd)
            {
                rnd.GetBytes(bytes);
            }
            return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(maxValue - minValue));
        }

        //服务器缓存过期回调函数
        static void RemoveMemberShipCallback(object token, object value, CacheItemRemovedReason reason)
        {
            string userName = "";
            if (!string.IsNullOrEmpty((string)token))
            {
                try
                {
                    string tokenStr = (string)DESCrypto.DESDecrypt((string)token, key, iv);
                    var strs = tokenStr.Split('|');
                    userName = strs[0];
                    if (strs.Length > 1)
                    {
                        userName += strs[1];
                    }
                }
                catch { }
            }
            string msg = "注销用户：" + userName + "，";
            bool skipLog = false;
            // Expired and Removed (Removed is what SignOut causes) are not logged; the other
            // reasons are logged at error level.
            switch (reason)
            {
                case CacheItemRemovedReason.DependencyChanged:
                    //文件被修改
                    msg += ",文件被修改";
                    break;
                case CacheItemRemovedReason.Expired:
                    //过期
                    msg += ",过期";
                    skipLog = true;
                    break;
                case CacheItemRemovedReason.Removed:
                    //用户移除(此处一定程度上可认为是用户退出)
                    msg += ",退出";
                    skipLog = true;
                    break;
                case CacheItemRemovedReason.Underused:
                    //被动移除
                    msg += ",被动移除";
                    break;
                default:
                    msg += reason.ToString();
                    break;
            }
            if (!skipLog)
                log.Error(msg);
        }

        public static void SetExpires()
        {

        }

        /// <summary>
        /// 注销当前登录用户
        /// </summary>
        public static void SignOut()
        {
            var token = GetRequestToken();
            // Without a token there is neither a cookie to expire nor a cache entry to remove.
            if (string.IsNullOrEmpty(token))
                return;

            //将会话cookie过期
            var cookie = GetCookie();
            if (cookie != null)
            {
                // A past expiry date makes the browser delete the cookie.
                cookie.Expires = DateTime.Now.AddDays(-1);
                HttpContext.Current.Response.Cookies.Add(cookie);
            }

            //移除服务器会话信息
            removeServerCache(token);
        }

        /// <summary>
        /// 判断用户是否登录
        /// </summary>
        /// <returns></returns>
        public static bool IsAuthenticated()
        {
            return Identity() != null;
        }

        public static bool IsAuthenticatedWithPostData()
        {
            // The HttpRequest indexer searches query string, form, cookies and server variables,
            // but not the token header that GetRequestToken checks.
            string token = HttpContext.Current.Request[cookieName];
            return !string.IsNullOrEmpty(token) && GetMembership(token) != null;
        }

        /// <summary>
        /// 获取请求中的token(从cookie或者从http headers中)
        /// </summary>
        /// <returns></returns>
        public static string GetRequestToken()
        {
            string token;
            //设置请求从HTTP头中获取token
            var headers = HttpContext.Current.Request.Headers;
            // Precedence is header, then cookie, then any request value under the cookie name.
            if (headers.AllKeys.Contains<string>(tokenName))
                return headers.Get(tokenName);
            var cookie = GetCookie();
            if (cookie != null)
                token = cookie.Value;
            else
                token = HttpContext.Current.Request[cookieName];
            return token;
        }

        public static MemberShip Identity(string token = null)
        {
            // An empty argument falls back to the current request's token.
            if (string.IsNullOrEmpty(token))
            {
                token = GetRequestToken();
            }
            if (string.IsNullOrEmpty(token))
                return null;
            return GetMembership(token);
        }

        /// <summary>
        /// 根据token获取会话信息
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        static MemberShip GetMembership(object token)
        {
            //token的生成规则为：userName+LoginTime，生成时用DES对称加密算法加密，获取时先解密再验证
            MemberShip ships = null;
            // A cache hit returns without rechecking token age or user status. The full checks
            // below run only once the token entry has left the cache, e.g. after 20 idle minutes.
            if (string.IsNullOrEmpty((string)token))
            {
                return null;
            }
            var ship = getMemberShipFromServerCache(token);
            if (ship != null)
            {
                return ship;
            }

            string tokenStr = null;
            string[] strArr = null;
            DateTime time;
            try
            {
                tokenStr = (string)DESCrypto.DESDecrypt((string)token, key, iv);
            }
            catch
            {
                log.Error(string.Format("用户token:{0}被恶意篡改", token));
                return null;
            }
            strArr = tokenStr.Split('|');
            // Exactly three parts are required: name, time and random number.
            if (strArr.Length != 3)
            {
                log.Error(string.Format("用户token:{0}格式不正确，解密内容为{1}", token, tokenStr));
                return null;
            }
            var userName = strArr[0];
            if (!DateTime.TryParse(strArr[1], out time))
            {
                log.Error(string.Format("用户#{0}的登录时间{2}无法解析,token是{1}", userName, token, strArr[1]));
                return null;
            }
            var timespan = DateTime.Now - time;
            // Fractional days are compared: 7.5 days is rejected, exactly 7 is still accepted.
            if (timespan.TotalDays > tokenValidDay)
            {
                log.Error(string.Format("用户{0}的登录时间{1}超过本系统允许的会话时间{3}天，token是{2}", userName, time, token, tokenValidDay));
                return null;
            }
            var repo = getIRepository();
            // Only users outside the recycle bin and marked available can resume a session from
            // the token.
            var us = repo.Queryable<User>().FirstOrDefault(u => u.UserName == userName && u.InRecycleBin == false && u.IsAvailable == true);
            if (us == null)
            {
                log.Error(string.Format("用户{0}不存在或已停用，登录时间{1}，token是{2}", userName, time, token));
                return null;
            }
            ships = CreateMemberShip(us);
            // Refilling both caches sends the next request for this token down the cache path.
            addServerCache(token, ships);
            return ships;
        }

        /// <summary>
        /// Only the membership entry is dropped; token entries still hold the id, so the next
        /// lookup reloads the user by id in getMemberShipFromServerCache.
        /// </summary>
        public static void RemoveMemberShipCache(long uid)
        {
            var key = "UID&#" + uid;
            HttpRuntime.Cache.Remove(key);
        }

        public static void RemoveMemberShipCache(List<long> uids)
        {
            uids.ForEach((uid) =>
            {
                RemoveMemberShipCache(uid);
            });
        }

        static void addServerCache(object token, object us)
        {
            long uid = 0;
            uid = ((Models.Entity.Basic<long>)((MemberShip)us).Current).Id;
            // Only the user id is stored under the token. NotRemovable keeps the entry from being
            // evicted under memory pressure, so it leaves through sliding expiry or explicit
            // removal. The cast requires Current to be a Basic<long>.
            HttpRuntime.Cache.Insert((string)token, uid, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(tokenCacheTime), CacheItemPriority.NotRemovable, new CacheItemRemovedCallback(RemoveMemberShipCallback));
            addMemberShipCache(us);
        }

        static object removeServerCache(object token)
        {
            // Returns the removed value (the user id) or null when the token was not cached.
            return HttpRuntime.Cache.Remove((string)token);
        }

        /// <summary>
        /// 从服务器缓存中获取会话信息，如果没有则从数据库中加载
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        static MemberShip getMemberShipFromServerCache(object token)
        {
            MemberShip ship;
            long uid;
            // Two-level lookup: token to id, then id to membership, rebuilding the membership from
            // the database when only the second level has expired.
            if (HttpRuntime.Cache[(string)token] == null)
                return null;

            uid = (long)HttpRuntime.Cache[(string)token];
            ship = getMemberShipCache(uid);

            if (ship == null)
            {
                var repo = getIRepository();
                // This reload matches by id alone, without the recycle-bin or availability filter
                // used in GetMembership.
                var user = repo.Queryable<User>().FirstOrDefault(u => u.Id == uid);
                if (user == null)
                {
                    log.Error(string.Format("用户token:{0}对应的用户#{1}不存在", token, uid));
                    return null;
                }
                ship = CreateMemberShip(user);
                addMemberShipCache(ship);
            }
            return ship;
        }

        /// <summary>
        /// 增加的系统会话缓存
        /// </summary>
        /// <param name="memberShip"></param>
        static void addMemberShipCache(object memberShip)
        {
            long uid = 0;
            string key;
            uid = ((Models.Entity.Basic<long>)((MemberShip)memberShip).Current).Id;

            key = "UID&#" + uid;
            // An existing entry is left in place and not replaced, so the first cached membership
            // for a user id wins until it expires.
            if (HttpRuntime.Cache[key] == null)
                HttpRuntime.Cache.Insert(key, memberShip, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(memberShipCacheTime));
        }

        /// <summary>
        /// 获取系统会话缓存
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        static MemberShip getMemberShipCache(long uid)
        {
            var key = "UID&#" + uid;
            return HttpRuntime.Cache[key] as MemberShip;
        }

        static IRepository getIRepository()
        {
            // The application context is opened before every repository fetch.
            MELVABEXAppContext.Open();
            return MELVABEXAppContext.GetIRepository();

        }
    }

}
