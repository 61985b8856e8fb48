using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region 用户 User

        private static void OnParseUserLinkProp(object sender, ParsePropEventArgs args)
        {
            if (args.Prop != "") return;

            var user = args.Value as User;
            if (user != null)
            {
                var userObj = new JObject();
                userObj[""] = user.Name;
                userObj["Id"] = user.Id;
                args.Data[args.Prop] = userObj;
            }
            // Skip is set even when the value is not a User, so a null or foreign value for this
            // property produces no output at all.
            args.Skip = true;
        }

        private static void AttachUserHandlers(SysActionResult ret)
        {
            // The delegate is created once and cached in a static field. Each call still
            // subscribes it again, so calling this twice on the same result runs the handlers
            // twice.
            if (hbk == null)
            {
                hbk = new EventHandler<ParseEntityEventArgs>(OnParseGroupOrRoleEntity);
            }
            ret.OnParseEntity += hbk;
            if (hbl == null)
            {
                hbl = new EventHandler<ParsePropEventArgs>(OnParseUserProp);
            }
            ret.OnParseProp += hbl;
        }

        /// <summary>
        /// A value that is neither Group nor Role leaves Skip untouched, so default entity parsing
        /// continues.
        /// </summary>
        private static void OnParseGroupOrRoleEntity(object sender, ParseEntityEventArgs args)
        {
            var group = args.Value as Group;
            if (group != null)
            {
                args.Data["Name"] = group.Name;
                args.Data["Id"] = group.Id;
                args.Skip = true;
            }

            var role = args.Value as Role;
            if (role == null) return;
            args.Data["Name"] = role.Name;
            args.Data[""] = role.Id;
            args.Skip = true;
        }

        private static void OnParseUserProp(object sender, ParsePropEventArgs args)
        {
            // The password is never written into the output by this handler.
            if (args.Prop == "Password")
            {
                args.Skip = true;
                return;
            }
            if (args.Prop == "Roles" && args.Entity is User)
            {
                // This returns before the cast, leaving Skip unset so default parsing handles a
                // null or empty value. Any other non-Role value makes the cast throw
                // InvalidCastException.
                if (args.Value == null || string.IsNullOrEmpty(args.Value.ToString())) return;
                var role = (Role)args.Value;
                var roleObj = new JObject();
                roleObj["Id"] = role.Id;
                roleObj["Name"] = role.Name;
                args.Data["Roles"] = roleObj;
                args.Skip = true;
                return;
            }
            if (args.Prop == "Group")
            {
                var group = args.Value as Group;
                if (group == null) return;
                var groupObj = new JObject();
                groupObj["Name"] = group.Name;
                groupObj["Id"] = group.Id;
                args.Data["Group"] = groupObj;
                args.Skip = true;
                return;
            }
            if (args.Prop == "")
            {
                var user = args.Value as User;
                if (user != null)
                {
                    var userObj = new JObject();
                    userObj[""] = user.Name;
                    userObj["Id"] = user.Id;
                    args.Data[""] = userObj;
                }
                args.Skip = true;
            }
        }

        private static void AttachUserListHandlers(SysActionResult act)
        {
            // Same caching as the user handlers. Subscription is repeated on every call.
            if (hbt == null)
            {
                hbt = new EventHandler<ParseEntityEventArgs>(OnParseUserListEntity);
            }
            act.OnParseEntity += hbt;
            if (hbu == null)
            {
                hbu = new EventHandler<ParsePropEventArgs>(OnParsePostProp);
            }
            act.OnParseProp += hbu;
        }

        private static void OnParseUserListEntity(object sender, ParseEntityEventArgs args)
        {
            if (args.Value is Group)
            {
                args.Data[""] = new JValue("");
                return;
            }
            // Values that are neither Group nor User pass through unchanged.
            if (!(args.Value is User)) return;

            var user = args.Value as User;
            if (user == null) return;
            // These assignments change the User instance itself, not a copy, so any later code
            // holding this same object sees the cleared Password, Roles, Userwithgroup and Pick.
            user.Password = null;
            user.Roles = null;
            user.Userwithgroup = null;
            user.Pick = null;
        }

        #endregion

        #region 岗位 Post

        private static string SelectPostName(Post p)
        {
            return p.Name;
        }

        private static void OnParsePostProp(object sender, ParsePropEventArgs args)
        {
            // This applies only when the parsed entity is a Post. Other entities fall through to
            // the skip checks below.
            if (args.Entity is Post && args.Prop == "")
            {
                var post = args.Value as Post;
                if (post == null) return;
                var postObj = new JObject();
                postObj.Add(new JProperty("Id", post.Id));
                postObj.Add(new JProperty("Name", post.Name));
                // JObject.Add throws if Data already has a property of this name. The indexer
                // assignments used elsewhere overwrite instead.
                args.Data.Add(new JProperty("", postObj));
                args.Skip = true;
                return;
            }
            if (args.Prop == ""
                || args.Prop == ""
                || args.Prop == "")
            {
                args.Skip = true;
            }
        }

        #endregion

        #region 编号收集

        /// <summary>
        /// The same list is mutated and returned, so this works as an accumulator across many
        /// backups. A backup with no ActionBy adds nothing.
        /// </summary>
        private static List<long> CollectActionByIds(List<long> ag, DatabaseBackup item)
        {
            if (item.ActionBy.HasValue)
            {
                ag.Add(item.ActionBy.Value);
            }
            return ag;
        }

        /// <summary>
        /// Same accumulator rule: customers without an Owner contribute no id.
        /// </summary>
        private static List<long> CollectOwnerIds(List<long> ag, Customer item)
        {
            if (item.Owner.HasValue)
            {
                ag.Add(item.Owner.Value);
            }
            return ag;
        }

        private static List<long> CollectRoleUserIds(List<long> ag, Role item)
        {
            // A role with a null Users collection adds nothing.
            if (item.Users != null)
            {
                if (hbw == null)
                {
                    hbw = new Func<User, long>(SelectUserId);
                }
                // The id list is copied before appending. Ids from several roles are appended
                // without removing duplicates, so a user in two roles appears twice.
                ag.AddRange(item.Users.Select(hbw).ToList());
            }
            return ag;
        }

        private static long SelectUserId(User m)
        {
            return m.Id;
        }

        private static long SelectMemberId(User m)
        {
            return m.Id;
        }

        private static long SelectEntityId(Basic<long> m)
        {
            return m.Id;
        }

        private static long SelectRecordId(Basic<long> m)
        {
            return m.Id;
        }

        private static long SelectItemId(Basic<long> m)
        {
            return m.Id;
        }

        #endregion

        #region 分组 Group

        private void AttachGroupHandlers1(SysActionResult ret)
        {
            // A new delegate instance is subscribed on every call. The three Attach methods
            // subscribe the same pair of handlers.
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(OnParseGroupEntity);
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseGroupProp);
        }

        private void AttachGroupHandlers2(SysActionResult ret)
        {
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(OnParseGroupEntity);
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseGroupProp);
        }

        private void AttachGroupHandlers3(SysActionResult ret)
        {
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(OnParseGroupEntity);
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(OnParseGroupProp);
        }

        #endregion
    }
}
