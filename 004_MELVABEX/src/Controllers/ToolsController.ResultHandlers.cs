/*
 * Attaches handlers to a result object's parse events so that, while entities and properties are
 * turned into JSON, chosen navigation references are cleared, Password values are marked handled
 * or replaced by a small user object, and Detail objects get Expanded set to false. Each attach
 * method adds its handlers with +=, so attaching twice to one result runs them twice. Two helpers
 * gather numeric ids from the recipient and sender fields of Mails items into a list that they
 * both fill and return.
 */
namespace MELVABEX.Controllers
{
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 工具类Controller
    /// </summary>
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolsController"/> class.
        /// </summary>
        public ToolsController()
        {
        }

        /// <summary>
        /// 预备菜单
        /// </summary>
        /// <param name="ret">返回值</param>
        private void BackUpPrepareMenus(SysActionResult2 ret)
        {
            // The delegate built by OnParseUser is added to this result's OnParseProp event; what
            // it does with Password is decided inside OnParseUser.
            ret.OnParseProp += this.OnParseUser("Password", null, null);
        }

        /// <summary>
        /// On parse user.
        /// </summary>
        /// <param name="act">系统结果.</param>
        private static void OnParseSysActionResult1(object act)
        {
            ((SysActionResult)act).OnParseProp += (s, e) =>
            {
                // Password is flagged as handled without any value being written to the JObject,
                // and every other property name passes through untouched.
                if (e.PropName == "Password")
                {
                    // 解析详情
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// 处理返回内容
        /// </summary>
        /// <param name="ret">返回值</param>
        private static void OnParseDictionary(object ret)
        {
            ((SysActionResult)ret).OnParseProp += (sender, args) =>
            {
                // The caller must pass a SysActionResult, or the cast above throws
                // InvalidCastException before any handler is attached.
                if (args.PropName == "Password")
                {
                    args.Handled = true;
                }
            };
        }

        /// <summary>
        /// 处理客户、联系人及用户实体的返回内容
        /// </summary>
        /// <param name="ret">返回值</param>
        private static void OnParseCustomer(object ret)
        {
            ((SysActionResult)ret).OnParseEntity += (sender, args) =>
            {
                // The as-casts are tried in the order Contacts, Customer, User, so the first type
                // that matches picks the branch. The nulls are written to the entity object
                // itself, so the same instance keeps them cleared after this result is parsed.
                var contacts = args.Entity as Contacts;
                if (contacts != null)
                {
                    contacts.AddBy = null;
                }
                else
                {
                    var customer = args.Entity as Customer;
                    if (customer != null)
                    {
                        customer.Contacts = null;
                        customer.Owner = null;
                        customer.AddBy = null;
                    }
                    else
                    {
                        var user = args.Entity as User;
                        if (user != null)
                        {
                            user.Group = null;
                            user.Roles = null;
                            user.AddBy = null;
                            user.Parent = null;
                        }
                    }
                }

                // This check runs for every parsed entity, whatever its type, and sets Expanded to
                // false on the JObject being built.
                if (args.PropName == "Detail")
                {
                    args.JObject["Expanded"] = false;
                }
            };
        }

        /// <summary>
        /// 处理返回内容
        /// </summary>
        /// <param name="ret">返回值</param>
        private static void BackUpOnParseStoreHouse(object ret)
        {
            ((SysActionResult)ret).OnParseEntity += (sender, args) =>
            {
                // Users keep AddBy here, unlike in OnParseCustomer; only Group, Roles and Parent
                // are cleared.
                var c = args.Entity as User;
                if (c != null)
                {
                    c.Group = null;
                    c.Roles = null;
                    c.Parent = null;
                }
                else
                {
                    // Roles lose their adder for the same reason; a role holds no users or rights of its
                    // own to clear (they are queried where read).
                    var r = args.Entity as Role;
                    if (r != null)
                    {
                        r.AddBy = null;
                    }
                }

                if (args.PropName == "Detail")
                {
                    args.JObject["Expanded"] = false;
                }
            };

            ((SysActionResult)ret).OnParseProp += (sender, args) =>
            {
                if (args.PropName == "Password")
                {
                    // The "Password" property is replaced by a small object of Id, LoginName and
                    // RealName only when its value is a User; any other value gets Handled set
                    // by no branch here.
                    var u = args.Val as User;
                    if (u != null)
                    {
                        var user = new JObject();
                        user["Id"] = u.Id;
                        user["LoginName"] = u.UserName;
                        user["RealName"] = u.FullName;
                        args.JObject["Password"] = user;
                        args.Handled = true;
                    }
                }

                // A Roles value that is a Group becomes just Id and Name, e.g. a Group with Id 3
                // and Name Sales is written as {"Id":3,"Name":"Sales"}. A value of any other type
                // is left unhandled.
                if (args.PropName == "Roles")
                {
                    var group = args.Val as Group;
                    if (group != null)
                    {
                        var role = new JObject();
                        role["Id"] = group.Id;
                        role["Name"] = group.Name;
                        args.JObject[args.PropName] = role;
                        args.Handled = true;
                    }
                }
            };
        }

        /// <summary>
        /// 收集邮件收发人的编号
        /// </summary>
        /// <param name="ag">编号集合</param>
        /// <param name="item">内容</param>
        /// <returns>编号集合</returns>
        private static List<long> Filter(List<long> collectedIds, object item)
        {
            // Every item must be a Mails instance, or these casts throw. Recipients are read only
            // for local mail, where MailTo holds ids separated by ';'.
            if (((Mails)item).IsLocal)
            {
                var ChatRoom = ((Mails)item).MailTo.Split(';');
                long id;
                foreach (var value in ChatRoom)
                {
                    // Parts that fail to parse are skipped, e.g. MailTo "12;abc;34" adds 12 and
                    // 34. Duplicates are kept.
                    if (long.TryParse(value, out id))
                    {
                        collectedIds.Add(id);
                    }
                }
            }

            long id2;

            // A sender that contains "@" is taken as an address rather than an id and adds
            // nothing.
            if (((Mails)item).MailFrom != null && ((Mails)item).MailFrom != string.Empty && ((Mails)item).MailFrom.IndexOf("@") == -1)
            {
                if (long.TryParse(((Mails)item).MailFrom, out id2))
                {
                    collectedIds.Add(id2);
                }
            }

            // The list passed in is changed in place and then returned, so the call fits an
            // accumulator such as Enumerable.Aggregate.
            return collectedIds;
        }

        /// <summary>
        /// 收集邮件收件人与发件人的编号
        /// </summary>
        /// <param name="ag">编号集合</param>
        /// <param name="item">内容</param>
        /// <returns>编号集合</returns>
        private static List<long> FilterIds(List<long> collectedIds, object item)
        {
            long id;
            // The whole of MailTo must parse as one number: "12;34" adds nothing here, and a null
            // MailTo just makes TryParse return false.
            if (long.TryParse(((Mails)item).MailTo, out id))
            {
                collectedIds.Add(id);
            }

            // The id variable from the MailTo check is reused, since TryParse overwrites it.
            if (long.TryParse(((Mails)item).MailFrom, out id))
            {
                collectedIds.Add(id);
            }

            return collectedIds;
        }

        /// <summary>
        /// 预备菜单
        /// </summary>
        /// <param name="ret">返回值</param>
        private static void PrepareMenus(object ret)
        {
            ((SysActionResult)ret).OnParseProp += OnParseMenuProp;
        }
    }
}
