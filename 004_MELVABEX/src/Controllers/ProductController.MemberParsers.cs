using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using Newtonsoft.Json;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 将会员OpenId属性输出为会员信息
        /// </summary>
        /// <param name="ret">返回结果</param>
        private static void AddUserParser(SysActionResult ret)
        {
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "UserOpenId")
                {
                    // The handler expects Val to carry the resolved User for this key; anything
                    // else, including null, falls through to the Handled below.
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var jObj = new Newtonsoft.Json.Linq.JObject();
                        jObj.Add("UserName", (user.Name));
                        jObj.Add("UserMobile", (user.Mobile));
                        jObj.Add("UserId", user.Id);
                        // The record goes under the same key, replacing the OpenId value in the
                        // parent object rather than adding a second field.
                        args.JObject.Add(args.PropName, jObj);
                    }
                    // Handled is set even when Arg is not a User, so the raw OpenId is never
                    // written for this key; the field is then either the member record or absent.
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// 按指定属性输出会员信息
        /// </summary>
        /// <param name="ret">返回结果</param>
        private void AddUserOptionParser(SysActionResult ret)
        {
            // Unlike the other helpers, this one delegates to OnParseUser with the key "User" and
            // both other options left null.
            ret.OnParseProp += OnParseUser("User", null, null);
        }

        /// <summary>
        /// 将会员OpenId属性输出为会员信息（含会员等级）
        /// </summary>
        /// <param name="ret">返回结果</param>
        private static void AddUserLevelParser(SysActionResult ret)
        {
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "UserOpenId")
                {
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var jObj = new Newtonsoft.Json.Linq.JObject();
                        jObj.Add("UserName", (user.Name));
                        jObj.Add("UserMobile", (user.Mobile));
                        jObj.Add("UserId", user.Id);
                        // Unlike the optional variant below, this reads Level.Name directly, so it
                        // expects every member passed in to have a level.
                        jObj.Add("UserLevel", (user.Level.Name));
                        args.JObject.Add(args.PropName, jObj);
                    }
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// 将会员OpenId属性输出为会员信息（含会员等级，无等级时为空）
        /// </summary>
        /// <param name="ret">返回结果</param>
        private static void AddUserOptionalLevelParser(SysActionResult ret)
        {
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName == "UserOpenId")
                {
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var jObj = new Newtonsoft.Json.Linq.JObject();
                        jObj.Add("UserName", (user.Name));
                        jObj.Add("UserMobile", (user.Mobile));
                        jObj.Add("UserId", user.Id);
                        // A member without a level gets an empty UserLevel string here, so the
                        // record always carries all four fields.
                        jObj.Add("UserLevel", (user.Level == null ? "" : user.Level.Name));
                        args.JObject.Add(args.PropName, jObj);
                    }
                    args.Handled = true;
                }
            };
        }
    }
}
