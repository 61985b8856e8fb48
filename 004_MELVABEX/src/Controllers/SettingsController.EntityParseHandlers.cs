/*
 * Turns settings entities into JSON through handlers on a SysActionResult: each handler fills the
 * result's JObject for an entity or one of its properties and sets Handled when it has taken over
 * that entry. The user and post handlers sit in static fields that are created on first use and
 * then reused for every result. The collector helpers take a list and one item and return the same
 * list, the accumulator shape that Enumerable.Aggregate expects, so ids from many backups,
 * customers or roles pile up in one list.
 */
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

        // The cached delegates of the helpers below (as the decompiled code keeps them).
        private static EventHandler<ParseEntityEventArgs> groupOrRoleEntityHandler, userListEntityHandler;
        /// <summary>
        /// These are set by AttachUserHandlers and AttachUserListHandlers on first call and reused
        /// afterwards, so every result gets the same delegate instances.
        /// </summary>
        private static EventHandler<ParsePropEventArgs> userPropHandler, postPropHandler;
        /// <summary>
        /// Created on first use in CollectRoleUserIds.
        /// </summary>
        private static Func<User, long> userIdSelector;

        /// <summary>
        /// Acts on one property name and returns early for every other one. When the value is a
        /// User it writes a small object with the user's name and Id in place of the property; a
        /// null or non-User value writes nothing but is still marked handled.
        /// </summary>
        private static void OnParseUserLinkProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName != "") return;

            var user = args.Val as User;
            if (user != null)
            {
                var userObj = new JObject();
                userObj[""] = user.Name;
                userObj["Id"] = user.Id;
                args.JObject[args.PropName] = userObj;
            }
            args.Handled = true;
        }

        /// <summary>
        /// Attaches the group-or-role entity handler and the user property handler. Calling this
        /// twice on the same result subscribes each handler twice, because += on an event appends
        /// and does not check for duplicates.
        /// </summary>
        private static void AttachUserHandlers(SysActionResult ret)
        {
            if (groupOrRoleEntityHandler == null)
            {
                groupOrRoleEntityHandler = new EventHandler<ParseEntityEventArgs>(OnParseGroupOrRoleEntity);
            }
            ret.OnParseEntity += groupOrRoleEntityHandler;
            if (userPropHandler == null)
            {
                userPropHandler = new EventHandler<ParsePropEventArgs>(OnParseUserProp);
            }
            ret.OnParseProp += userPropHandler;
        }

        /// <summary>
        /// The Group and Role checks are separate and both run. An entity that is neither leaves
        /// Handled unchanged, so the default parsing stays in effect.
        /// </summary>
        private static void OnParseGroupOrRoleEntity(object sender, ParseEntityEventArgs args)
        {
            var group = args.Entity as Group;
            if (group != null)
            {
                args.JObject["Name"] = group.Name;
                args.JObject["Id"] = group.Id;
                args.Handled = true;
            }

            var role = args.Entity as Role;
            if (role == null) return;
            args.JObject["Name"] = role.Name;
            args.JObject[""] = role.Id;
            args.Handled = true;
        }

        /// <summary>
        /// The checks run in order and each match returns. Password is marked handled but nothing
        /// is written for it, so no password value is added. Roles is handled only for User
        /// entities, while Group is handled on any entity. Any other name falls through with
        /// Handled unchanged.
        /// </summary>
        private static void OnParseUserProp(object sender, ParsePropEventArgs args)
        {
            if (args.PropName == "Password")
            {
                args.Handled = true;
                return;
            }
            if (args.PropName == "Roles" && args.Entity is User)
            {
                // A null value, or one whose ToString is empty, leaves the property unhandled. Any
                // other value is cast to Role, and that cast throws InvalidCastException if the
                // value is of another type.
                if (args.Val == null || string.IsNullOrEmpty(args.Val.ToString())) return;
                var role = (Role)args.Val;
                var roleObj = new JObject();
                roleObj["Id"] = role.Id;
                roleObj["Name"] = role.Name;
                args.JObject["Roles"] = roleObj;
                args.Handled = true;
                return;
            }
            if (args.PropName == "Group")
            {
                var group = args.Val as Group;
                if (group == null) return;
                var groupObj = new JObject();
                groupObj["Name"] = group.Name;
                groupObj["Id"] = group.Id;
                args.JObject["Group"] = groupObj;
                args.Handled = true;
                return;
            }
            if (args.PropName == "")
            {
                var user = args.Val as User;
                if (user != null)
                {
                    var userObj = new JObject();
                    userObj[""] = user.Name;
                    userObj["Id"] = user.Id;
                    args.JObject[""] = userObj;
                }
                args.Handled = true;
            }
        }

        /// <summary>
        /// Attaches the user-list entity handler together with the post property handler, using the
        /// same create-once caching as AttachUserHandlers.
        /// </summary>
        private static void AttachUserListHandlers(SysActionResult act)
        {
            if (userListEntityHandler == null)
            {
                userListEntityHandler = new EventHandler<ParseEntityEventArgs>(OnParseUserListEntity);
            }
            act.OnParseEntity += userListEntityHandler;
            if (postPropHandler == null)
            {
                postPropHandler = new EventHandler<ParsePropEventArgs>(OnParsePostProp);
            }
            act.OnParseProp += postPropHandler;
        }

        /// <summary>
        /// Neither branch sets Handled. A Group gets one extra entry. A User has its related
        /// collections and Password cleared on the instance it holds.
        /// </summary>
        private static void OnParseUserListEntity(object sender, ParseEntityEventArgs args)
        {
            if (args.Entity is Group)
            {
                args.JObject[""] = new JValue("");
                return;
            }
            if (!(args.Entity is User)) return;

            var user = args.Entity as User;
            if (user == null) return;
            // These assignments change the User instance itself, not a copy, so any later code
            // holding this same object sees the cleared Password, Roles, Groups and Posts.
            user.Password = null;
            user.Roles = null;
            user.Groups = null;
            user.Posts = null;
        }

        #endregion

        #region 岗位 Post

        private static string SelectPostName(Post p)
        {
            return p.Name;
        }

        /// <summary>
        /// JObject.Add throws if the JObject already has a property with the same name, unlike
        /// indexer assignment, which overwrites. The first branch applies only to Post entities,
        /// and a value that is not a Post is left unhandled.
        /// </summary>
        private static void OnParsePostProp(object sender, ParsePropEventArgs args)
        {
            if (args.Entity is Post && args.PropName == "")
            {
                var post = args.Val as Post;
                if (post == null) return;
                var postObj = new JObject();
                postObj.Add(new JProperty("Id", post.Id));
                postObj.Add(new JProperty("Name", post.Name));
                args.JObject.Add(new JProperty("", postObj));
                args.Handled = true;
                return;
            }
            if (args.PropName == ""
                || args.PropName == ""
                || args.PropName == "")
            {
                args.Handled = true;
            }
        }

        #endregion

        #region 编号收集

        /// <summary>
        /// The same list is mutated and returned, so this works as an accumulator across many
        /// backups. A backup with no ActionBy (0, the automatic one) adds nothing.
        /// </summary>
        private static List<long> CollectActionByIds(List<long> collectedIds, DatabaseBackup item)
        {
            if (item.ActionBy != 0)
            {
                collectedIds.Add(item.ActionBy);
            }
            return collectedIds;
        }

        /// <summary>
        /// Duplicates are kept. For example, two customers both owned by 7 add 7 twice. A customer
        /// with no Owner adds nothing.
        /// </summary>
        private static List<long> CollectOwnerIds(List<long> collectedIds, Customer item)
        {
            if (item.Owner.HasValue)
            {
                collectedIds.Add(item.Owner.Value);
            }
            return collectedIds;
        }

        private static List<long> CollectRoleUserIds(List<long> collectedIds, Role item)
        {
            // The role's users are those whose User.Role it is; a role without users adds nothing.
            long roleId = item.Id;
            // This runs one query for each role passed in, so aggregating over N roles issues N
            // queries.
            var users = MELVABEXAppContext.GetQueryFactory().Query<User>().Where(u => u.Role.Id == roleId).ToList();
            if (users.Count > 0)
            {
                if (userIdSelector == null)
                {
                    userIdSelector = new Func<User, long>(SelectUserId);
                }
                // For example, role 3 with users 10 and 12 appends 10 and then 12 to the list.
                collectedIds.AddRange(users.Select(userIdSelector).ToList());
            }
            return collectedIds;
        }

        private static long SelectUserId(User m)
        {
            return m.Id;
        }

        private static long SelectMemberId(User m)
        {
            return m.Id;
        }

        /// <summary>
        /// Because these take Basic&lt;long&gt;, Func contravariance lets them project the Id of
        /// any entity type derived from that base.
        /// </summary>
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

        /// <summary>
        /// Unlike the user helpers, these three methods register the same two handlers with new
        /// delegate instances on each call. Calling more than one of them on the same result
        /// subscribes the pair again each time.
        /// </summary>
        private void AttachGroupHandlers1(SysActionResult ret)
        {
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
