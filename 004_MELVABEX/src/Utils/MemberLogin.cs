/*
 * Checks a user name and password and, if every check passes, signs the user in through
 * MELVABEXSessionManager. DoLogin runs its checks in a fixed order: account lookup, then the IP,
 * site-off and login-time rules for non-inner or trial accounts, then the device check, the
 * failed-attempt lock, availability, password and roles. Failed password attempts are counted per
 * user id in the ASP.NET application cache, which all requests in the process share, and a
 * separate lock flag there blocks further tries. Each rejection returns false and puts the reason
 * in message.
 */
using System;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using System.Collections.Generic;
using MELVABEX.Models;
using System.Linq;

namespace MELVABEX.Utils
{
    public class MemberLogin
    {
        /// <summary>
        /// On success, message holds what SignIn returns; expiresDay, when given, becomes the
        /// passport lifetime in days, otherwise a null span is passed.
        /// </summary>
        public static bool DoLogin(ICBCRMQueryFactory factory, string userName, string passWord, string userip, out string message, string deviceSn = null, int? expiresDay = null)
        {
            var golbalConfig = Golbal.GConfig;
            var backIpContent = Golbal.BlackIpList;

            // Built from the trimmed inputs and compared with the stored Password only after the
            // lock checks below.
            var encryptPassword = CommonMethod.CombinePassword(userName.Trim(), passWord.Trim());

            var user = factory.Create<User>().Where(a => a.UserName == userName && a.InRecycleBin == false).FirstOrDefault();

            if (null == user)
            {
                message = "用户名或密码错误，请重新输入";
                return false;
            }
            if (!user.IsInnerUser || user.IsTryAccount)
            {
                if (golbalConfig.IfBlackIp && backIpContent.IndexOf(userip) != -1)
                {
                    message = "❶" + userip + "该ip不被允许登录";
                    return false;
                }
                if (golbalConfig.SiteOff)
                {
                    message = string.IsNullOrEmpty(golbalConfig.SiteOffMsg) ? "当前系统暂时不允许登录，请稍后尝试" : golbalConfig.SiteOffMsg;
                    return false;
                }
                // ValidLoginTime returns "OK" to allow the login; any other string is passed back
                // as the reason it is refused.
                message = golbalConfig.ValidLoginTime();
                if (message != "OK")
                {
                    return false;
                }
            }


            #region 设备验证
            if(!string.IsNullOrEmpty(deviceSn))
            {
                var flage = PELVORAAnswerBase.GetCurFlage();
                // A device serial the user does not hold is refused unless the current flag's host
                // equals the one fixed host name.
                if (!user.DeviceSnList.ContainsKey(deviceSn) && !flage.Host.Equals("live.crm-service.example"))
                {
                    message = "请提供上机权限";
                    return false; 
                }
               
            }

            #endregion


            int plusOneTime = 0;
            string trueKeyBlackUser = string.Concat("LYM_TrueBLackUser_", user.Id);
            string keyBlackUser = string.Concat("LYM_BLackUser_", user.Id);
            TimeSpan tsBlackUser = TimeSpan.FromMinutes(5);

            System.Web.Caching.Cache appCache = System.Web.HttpRuntime.Cache;//如果缓存有值 取出来

            bool isLock = golbalConfig.IfLock;
            if (isLock && appCache[keyBlackUser] != null)
                plusOneTime = (int)appCache[keyBlackUser];
            if (isLock && !user.IsInnerUser)
            {
                #region

                int lockNum = golbalConfig.LockNum;
                // Example with LockNum 3: three wrong passwords leave the counter at 3, so the
                // next attempt swaps the counter for the lock flag and is refused even with the
                // right password while that five-minute sliding entry remains.
                if (lockNum > 0 && plusOneTime >= lockNum)//如果密码错误次数达到上限
                {
                    if (appCache[keyBlackUser] != null)
                    {
                        appCache.Remove(keyBlackUser);//去掉普通缓存
                    }
                    appCache.Insert(trueKeyBlackUser, true, null, DateTime.MaxValue, tsBlackUser);


                }

                if (appCache[trueKeyBlackUser] != null)
                {
                    message = "连续输错" + lockNum + "次密码已被禁止登录" + tsBlackUser.TotalMinutes + "分钟";
                    return false;
                }

                #endregion
            }
            if (!user.IsAvailable)
            {
                message = "此帐户当前已停用，无法登录，请联系管理员或服务商";
                return false;
            }
            if (user.Password != encryptPassword)
            {
                if (isLock)
                {
                    // Also counted for inner users, although only non-inner users are checked
                    // against the lock above; the counter entry has a 24-hour sliding expiration.
                    plusOneTime++;//次数增加
                    appCache.Insert(keyBlackUser, plusOneTime, null, DateTime.MaxValue, TimeSpan.FromHours(24));

                }
                message = "用户名或密码错误，请重新输入";
                return false;
            }

            if (!user.IsInnerUser)
            {
                if (user.Roles == null || user.Roles.Count(r => r.IsAvailable) == 0)
                {
                    message = "用户未分配角色，请联系管理员或服务商";
                    return false;
                }
            }

            // A successful login clears the counter, so the lock only reacts to failures in a row.
            appCache.Remove(keyBlackUser);
            TimeSpan? tsPassport = null;
            if(expiresDay.HasValue)
                tsPassport = TimeSpan.FromDays(expiresDay.Value);
            message = MELVABEXSessionManager.SignIn(user, tsPassport);
            return true;
        }
    }
}
