/*
 * Builds callbacks that change how a SysActionResult is turned into JSON by hooking its
 * OnParseProp event. Each method returns an Action<object> that closes over the given result
 * object and ignores the argument it is called with. The handler is subscribed only when that
 * action runs, so the action must be invoked before the result is parsed for the handler to have
 * any effect. Every handler reacts only to the property named "user" and leaves all other
 * properties unhandled.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ServicesController : BaseController
    {
        /// <summary>
        /// 转换用户Action成JsonResult
        /// </summary>
        /// <param name="ret">result</param>
        /// <returns>Action</returns>
        private Action<object> ret2jsonResult(Object ret)
        {
            // The captured ret, not o, supplies the result. ret must be a SysActionResult, or the
            // subscription below throws when the action runs.
            Action<object> act = (o) =>
            {
                var result = ret as SysActionResult;
                result.OnParseProp += (sender, args) =>
                {
                    if (args.PropName == "user")
                    {
                        User user = args.Val as User;
                        if (user != null)
                        {
                            // Only three user fields are written, as a nested object under the
                            // "user" key, for example {"user":{"UserName":…,"Email":…,"ID":…}}. No
                            // other User members are copied.
                            JObject userObj = new JObject();
                            userObj.Add("UserName", user.UserName);
                            userObj.Add("Email", user.Email);
                            userObj.Add("ID", user.Id);

                            args.JObject.Add(args.PropName, userObj);
                        }
                        // Handled is set even when the value is null or not a User, and in that
                        // case no "user" key is written at all.
                        args.Handled = true;
                    }
                };
            };
            return act;
        }
        /// <summary>
        /// 转换登录Action成JsonResult
        /// </summary>
        /// <param name="act">登录成功后Action</param>
        /// <returns>Action</returns>
        private Action<object> login2jsonResult(Object act)
        {
            // Same pattern as ret2jsonResult, but the serialized form of the user is reduced.
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    if (args.PropName == "user")
                    {
                        User user = args.Val as User;
                        if (user != null)
                        {
                            // After login, the "user" key holds only the email string instead of
                            // an object.
                            args.JObject.Add(args.PropName, user.Email);
                        }
                        // A null or non-User value is still marked handled, so no "user" key
                        // appears.
                        args.Handled = true;
                    }
                };
            };
            return ret;
        }
        /// <summary>
        /// 转换更新Action成JsonResult
        /// </summary>
        /// <param name="act">更新后Action</param>
        /// <returns>Action</returns>
        private Action<object> update2jsonResult(Object act)
        {
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    // Marking "user" handled without adding anything to args.JObject keeps the
                    // user out of the JSON. The methods below use the same one-line handler.
                    args.Handled = args.PropName == "user";
                };
            };
            return ret;
        }
        /// <summary>
        /// 转换修改密码Action成JsonResult
        /// </summary>
        /// <param name="act">修改密码Action</param>
        /// <returns>Action</returns>
        private Action<object> ChangePassword2jsonResult(Object act)
        {
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    // As in update2jsonResult, "user" is suppressed and other properties are left
                    // unhandled.
                    args.Handled = args.PropName == "user";
                };
            };
            return ret;
        }
        /// <summary>
        /// 转换添加联系人Action成JsonResult
        /// </summary>
        /// <param name="act">添加联系人Action</param>
        /// <returns>Action</returns>
        private Action<object> AddPeople2jsonResult(Object act)
        {
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    // "user" is suppressed here too, and other properties are left unhandled.
                    args.Handled = args.PropName == "user";
                };
            };
            return ret;
        }
        /// <summary>
        /// 客户电话拉活Action
        /// </summary>
        /// <param name="act">客户电话拉活Action</param>
        /// <returns>Action</returns>
        private Action<object> CusomterCallList2jsonResult(Object act)
        {
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    // Same suppression of the "user" property as the preceding handlers.
                    args.Handled = args.PropName == "user";
                };
            };
            return ret;
        }
        /// <summary>
        /// 备忘录Action转换
        /// </summary>
        /// <param name="act">备忘录Action</param>
        /// <returns>Action</returns>
        private Action<object> MemoList2jsonResult(Object act)
        {
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    // The "user" property is dropped from the memo list output.
                    args.Handled = args.PropName == "user";
                };
            };
            return ret;
        }
        /// <summary>
        /// 我的客户Action转换
        /// </summary>
        /// <param name="act">我的客户Action</param>
        /// <returns>Action</returns>
        private Action<object> CusomterList2jsonResult(Object act)
        {
            Action<object> ret = (o) =>
            {
                var action = act as SysActionResult;
                action.OnParseProp += (sender, args) =>
                {
                    // The "user" property is dropped from the customer list output as well.
                    args.Handled = args.PropName == "user";
                };
            };
            return ret;
        }
    }
}
