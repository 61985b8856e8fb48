/*
 * Adds handlers to a SysActionResult so that the JSON it builds for market project and PR plan
 * records carries extra fields. OnParseEntity adds permission flags for the current user to two
 * kinds of entity. OnParseProp turns a User value into a small object and replaces dictionary ids
 * with their text from the dicts list. Both handlers keep references to user and dicts, so those
 * must stay usable while ret serializes. initProps has to run before ret builds its JSON, or the
 * handlers will not fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using Spring.Context;
using Spring.Context.Support;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {

        #region 处理json

        /// <summary>
        /// 初始化市场项目/公关计划表
        /// </summary>
        private void initProps(SysActionResult ret, MemberShip user, List<DictionaryData> dicts)
        {

            // For two entity property names, adds two boolean flags from user.HasAuthorize with
            // AuthCheckBehavior.Return. The flag for permission 2040204 goes under the same key in
            // both branches.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(20014), user.HasAuthorize(2040202, 0, AuthCheckBehavior.Return));
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), user.HasAuthorize(2040204, 0, AuthCheckBehavior.Return));
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638)))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), user.HasAuthorize(2040203, 0, AuthCheckBehavior.Return));
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), user.HasAuthorize(2040204, 0, AuthCheckBehavior.Return));
                }


            };
            // Only the User branch sets Handled. The dictionary branches leave it untouched and
            // add a separate resolved-text field.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854)))
                {
                    // When the value is null or not a User, no field is added, but Handled is
                    // still set to true.
                    var valUser = args.Val as User;
                    if (valUser != null)
                    {
                        var jo = new JObject();
                        jo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2708), valUser.UserName);
                        jo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), valUser.FullName);
                        jo.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), valUser.Id);
                        args.JObject.Add(args.PropName, jo);
                    }
                    args.Handled = true;
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301562)))
                {
                    string theme = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // c.Id.Equals(args.Val) is a boxed comparison, so only a value of the same
                        // numeric type as Id can match. When nothing matches, the ?? turns the
                        // result into an empty string.
                        theme = dicts.Where(c => c.Id.Equals(args.Val)).Select(c => c.Data).FirstOrDefault() ?? "";
                    }
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301592), theme);
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301630)))
                {
                    string mediaType = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        mediaType = dicts.Where(c => c.Id.Equals(args.Val)).Select(c => c.Data).FirstOrDefault() ?? "";
                    }
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301658), mediaType);
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301694)))
                {
                    string data = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        data = dicts.Where(c => c.Id.Equals(args.Val)).Select(c => c.Data).FirstOrDefault() ?? "";
                    }
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301714), data);
                }
                if (args.PropName.Equals(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301742)))
                {
                    string media = "";
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // Splits a comma-separated id list and drops any piece that does not parse
                        // as a long. For example, "3,x,5" gives ids 3 and 5.
                        var s = args.Val.ToString().Split(',');
                        List<long> cIds = new List<long>();
                        for (int i = 0; i < s.Length; i++)
                        {
                            var t = s[i];
                            long a;
                            if (long.TryParse(t, out a))
                            {
                                cIds.Add(a);
                            }


                        }
                        // Output follows the order of dicts, not the order of the ids. A repeated
                        // id still adds that entry only once.
                        foreach (var d in dicts)
                        {
                            if (cIds.IndexOf(d.Id) > -1)
                            {
                                // Puts the separator in front of every match, so the text starts
                                // with one extra leading separator.
                                media += e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2114) + d.Data;
                            }
                        }

                        // Removes the first character to cut off that leading separator. An empty
                        // result is left as it is.
                        if (media.Length > 0)
                            media = media.Substring(1);
                    }
                    // Always adds the joined text, which is an empty string when the value is
                    // empty or no ids match.
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(301764), media);

                }

            };
        }

        #endregion
    }
}
