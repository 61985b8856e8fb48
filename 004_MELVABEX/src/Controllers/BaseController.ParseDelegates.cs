/*
 * Supplies the shared controller helpers that decide whether a member may see a customer and that
 * shape entities into JSON. Most helpers build handlers for the ParsePropEventArgs event, or
 * actions that attach such handlers to a SysActionResult's OnParseProp. Each handler reads the
 * property name and value from its args. It then either sets Handled, replaces Val, or writes its
 * own JSON into args.JObject. Split lists are captured when a handler is built, not when it runs,
 * so one handler can be attached to many results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Collections;
using Common.Logging;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;


namespace MELVABEX.Controllers
{
    public partial class BaseController : Controller
    {
        #region  检查用户是否有客户权限
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool checkCustomerAuth(ICBCRMQueryFactory factory, MemberShip memberShip, long customerid, out string msg)
        {
            // Recycled customers are filtered out in the query, so a missing or recycled id
            // reaches the overload below as null and gets the not-found message.
            var customer = factory.Query<Customer>().FirstOrDefault(a => a.Id == customerid && a.InRecycleBin == false);
            return checkCustomerAuth(factory, memberShip, customer, out msg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool checkCustomerAuth(ICBCRMQueryFactory factory, MemberShip memberShip, Customer cu, out string msg)
        {

            var back = "客户不存在";
            msg = "";

            // The checks run in a fixed order: existence, super admin, explicit sharing, then
            // owner authorization. A shared customer is allowed even when HasAuthorize would
            // refuse it.
            if (cu == null || cu.InRecycleBin == true)
            {
                msg = back;
                return false;
            }
            if (memberShip.IsSuperAdmin)
            {
                return true;
            }
            if (cu.ShareTo != null)
            {
                // Passes as soon as ShareTo contains the current member's Id, so the owner check
                // below is skipped.
                if (cu.ShareTo.Contains(memberShip.Current.Id))
                {
                    return true;
                }
            }
            // A customer with no Owner is checked as owner 0 in both arguments.
            if (!memberShip.HasAuthorize(cu.Owner ?? 0, cu.Owner.HasValue ? cu.Owner.Value : 0))
            {
                msg = "您没有权否访问请求的客户";
                return false;
            }

            return true;

        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Post getParentPost(List<Post> postList, long? pid)
        {
            // A null pid returns null without scanning. Otherwise the first post in list order
            // with a matching Id is returned, or null when none matches.
            if (!pid.HasValue) return null;
            foreach (var post in postList)
            {
                if (post.Id == pid && pid != null)
                    return post;
            }

            return null;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnParseGroupEntity(object sendern, ParseEntityEventArgs args)
        {
            // For the "Groups" property, IsAdmin is blanked and Roles is set to the boolean true
            // rather than to a role list.
            if (args.PropName == "Groups")
            {
                args.JObject["IsAdmin"] = new JValue("");
                args.JObject["Roles"] = true;
            }

            if (args.Entity is Post)
            {
                args.JObject["IsAdmin"] = new JValue("");
                Post pp = args.Entity as Post;
                if (pp != null)
                {
                    // Sets Parent to null on the Post object itself, not on a copy, so later code
                    // reading this instance also sees null.
                    pp.Parent = null;
                }
            }

            if (args.Entity is User)
            {
                User user = args.Entity as User;
                if (user != null)
                {
                    // Clears the User's Posts, Roles, Parent and Groups on the entity instance
                    // itself before it is written out.
                    user.Posts = null;
                    user.Roles = null;
                    user.Parent = null;
                    user.Groups = null;
                    args.JObject["IsAdmin"] = new JValue("");
                }
            }
        }

        /// <summary>
        /// 解析工作组列表时提出用户信息
        /// </summary>
        /// <param name="args"></param>
        /// <param name="sender"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnParseGroupProp(object sender, ParsePropEventArgs args)
        {
            if (args.Val == null)
            {
                return;
            }
            if (args.PropName == "Group")
            {
                Group group = args.Val as Group;
                if (group != null)
                {
                    // Reduces a Group value to an object holding only Name and Id, and marks the
                    // property handled.
                    JObject groupobj = new JObject();
                    groupobj["Name"] = group.Name;
                    groupobj["Id"] = group.Id;
                    args.JObject["Group"] = groupobj;
                    args.Handled = true;
                }
                return;
            }
            if (args.PropName == "Posts")
            {
                IEnumerable<Post> posts = args.Val as IEnumerable<Post>;
                JArray pa = new JArray();
                // The array is attached and Handled is set before the null check, so a null or
                // non-Post collection still serializes as an empty array.
                args.JObject[args.PropName] = pa;
                args.Handled = true;
                if (posts == null)
                {
                    return;
                }

                foreach (var p in posts)
                {
                    // Recycled posts are skipped, and recycled users inside each post are skipped
                    // further down.
                    if (p.InRecycleBin)
                    {
                        continue;
                    }
                    JObject temp = new JObject();
                    pa.Add(temp);
                    temp["Id"] = p.Id;
                    temp["Name"] = p.Name;
                    temp["Sort"] = p.Sort;
                    temp["IsAdmin"] = new JValue("");
                    IList<User> users = p.Users;
                    JArray ua = new JArray();
                    temp["Users"] = ua;
                    if (users != null)
                    {
                        foreach (var u in users)
                        {
                            if (u.InRecycleBin)
                            {
                                continue;
                            }
                            JObject t = new JObject();
                            ua.Add(t);
                            t["Id"] = u.Id;
                            t["Name"] = u.Name;
                            // PName repeats the user's Name. PostName comes from the enclosing
                            // post, so a user listed under two posts appears twice with different
                            // PostName values.
                            t["PName"] = u.Name;
                            t["Account"] = u.Account;
                            t["Sort"] = u.Sort;
                            t["PostName"] = p.Name;
                            t["Mobile"] = u.Mobile;
                            t["IsAdmin"] = "";
                            // Users without a group get GroupId 0 and an empty GroupName.
                            t["GroupId"] = u.Group != null ? u.Group.Id : 0L;
                            t["GroupName"] = u.Group != null ? u.Group.Name : "";
                        }
                    }

                }
            }
        }

        #region  解析到创建人属性的委托
        /// <summary>
        /// 解析到创建人属性的委托(不直接解析到User,6个创建人属性,不让信息全部显示)
        /// </summary>
        /// <param name="PropName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual EventHandler<ParsePropEventArgs> OnParseNoUser(string PropName = "AddBy")
        {
            // A comma-separated list such as "AddBy,EditBy" turns each listed property into a
            // reduced user object.
            List<string> plist = PropName.Split(',').ToList();
            return (sender, args) =>
            {

                // When the entity's first generic type argument is named "User", every property is
                // marked handled and nothing is rewritten.
                if (args.Entity.GetType().GenericTypeArguments[0].Name == "User")
                {
                    args.Handled = true;
                    return;
                }
                Newtonsoft.Json.Linq.JObject j = new Newtonsoft.Json.Linq.JObject();
                if (plist.Contains(args.PropName))
                {

                    // Only User values are rewritten: Val becomes an object holding Id as a string
                    // plus Name. Other values of listed properties are left untouched.
                    User u = args.Val as User;
                    if (u != null)
                    {
                        args.Handled = true;
                        j.Add("Id", u.Id.ToString());
                        j.Add("Name", u.Name);
                        args.Val = j;
                    }


                }



            };
        }
        #endregion

        #region  解析到源字典的委托
        /// <summary>
        /// 解析到源字典的委托
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="PropNames">字典属性名，如"State"</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual EventHandler<ParsePropEventArgs> OnParseDict(ICBCRMQueryFactory factory, string PropNames, List<long> dids = null)
        {
            // Splits the comma-separated names, for example "State" or "State,Type", and hands the
            // list with dids to the list-based overload.
            List<string> plist = PropNames.Split(',').ToList();
            return OnParseDict(factory, plist, dids);
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Action<SysActionResult> IgnoreParseProp(string propsStr, string otherPropsStr)
        {
            // The returned action attaches a fresh ignore-handler each time it is applied to a
            // result.
            return ret =>
            {
                ret.OnParseProp += OnParseIgnoreProp(propsStr, otherPropsStr);
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual EventHandler<ParsePropEventArgs> OnParseIgnoreProp(string propsStr, string otherPropsStr)
        {
            List<string> props;

            #region  只能访问指定属性

            // With no explicit list, only the four default names are allowed through. Extra names
            // from otherPropsStr are appended in either case.
            if (string.IsNullOrEmpty(propsStr))
            {
                props = new List<string> { "AddBy", "组内人员", "已选人员", "AuthRoles" };
            }
            else
            {
                props = propsStr.Split(',').ToList();
            }
            #endregion
            if (!string.IsNullOrEmpty(otherPropsStr))
            {
                props.AddRange(otherPropsStr.Split(','));
            }
            return (sender, args) =>
            {
                // Any property whose name is not in the list is marked handled. For example, with
                // propsStr empty and otherPropsStr "Name", "Name" and "AddBy" pass while "Mobile"
                // is handled.
                if (!props.Contains(args.PropName))
                {
                    args.Handled = true;
                }
            };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual EventHandler<ParsePropEventArgs> OnParseFilterProp(string baseProp, string PropsStr)
        {

            // An empty baseProp falls back to "Post,Role". Names in PropsStr are appended after
            // it.
            if (string.IsNullOrEmpty(baseProp))
            {
                baseProp = "Post,Role";
            }

            List<string> props = baseProp.Split(',').ToList(); ;

            if (!string.IsNullOrEmpty(PropsStr))
            {
                props.AddRange(PropsStr.Split(','));
            }
            return (sender, args) =>
            {

                if (args.Val is IEnumerable)
                {

                    // Names are tried in order. If the element type of the collection lacks a
                    // name, the property is handled and the loop stops. If the name matches the
                    // current property, the loop stops and the property is left alone. Otherwise
                    // the next name is tried.
                    foreach (var p in props)
                    {
                        // The element type is read from the value's generic arguments, whereas
                        // FilterParseProp reads it from the entity's type.
                        if (args.Val.GetType().GenericTypeArguments[0].GetProperty(p) == null)
                        {
                            args.Handled = true;
                            break;
                        }
                        else if (args.PropName == p)
                        {
                            break;
                        }
                    }
                }

            };


        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Action<SysActionResult> FilterParseProp(string PropsStr)
        {
            var props = PropsStr.Split(',');
            return ret =>
            {
                ret.OnParseProp += (sender, args) =>
                    {
                        // Only collection values on a non-null entity are checked, and the element
                        // type comes from the entity's first generic type argument.
                        if (args.Val is IEnumerable && args.Entity != null)
                        {
                            foreach (var p in props)
                            {
                                // Handled stays false only if every listed name exists on that
                                // type and equals the current property name. The first name that
                                // is missing or different marks the property handled.
                                if (args.Entity.GetType().GenericTypeArguments[0].GetProperty(p) == null)
                                {
                                    args.Handled = true;
                                    break;
                                }
                                else if (p != args.PropName)
                                {
                                    args.Handled = true;
                                    break;
                                }
                            }
                        }
                    };

            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ParseAddByAction(SysActionResult ret)
        {
            ret.OnParseProp += this.OnParseUser("AddBy");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void ParseNoAddByAction(SysActionResult ret)
        {
            // Every property whose value is a User is marked handled, whatever its name, not only
            // AddBy.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.Val is User)
                {
                    args.Handled = true;
                }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsAjaxRequest(HttpContextBase context)
        {
            // A missing header yields null, and the comparison is exact and case-sensitive, so
            // only the literal "XMLHttpRequest" counts as an Ajax request.
            String header = context.Request.Headers["x-requested-with"];
            if (header != "XMLHttpRequest")
                return false;
            return true;
        }
    }
}
