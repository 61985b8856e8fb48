/*
 * Serves customers to mobile clients: either a page of customers not in the recycle bin, newest Id
 * first, or one customer by id. As in the contact actions, a SysActionResult gets two handlers.
 * OnParseEntity clears the Roles, Groups, Group, Role and Parent links. OnParseProp works as a
 * whitelist: listed names are left for default writing, AddBy and Parent become small Id/name
 * objects, and every other property is marked handled with nothing added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Mvc;
using System.Linq;
using NHibernate;
using NPOI.SS.UserModel;
using System.Net.Http;
using System.Net.Http.Headers;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// 获取客户列表
        /// page_count = 每页记录数
        /// page_index = 当前页码
        /// </summary>
        /// <param name="page_count"></param>
        /// <param name="page_index"></param>
        /// <returns></returns>
        [HttpGet]
        public object CustomerList(int page_count, int page_index)
        {
            var ret = new SysActionResult();
            // These Customer properties are left for default writing. Any Customer property not
            // listed here, other than AddBy or Parent, is marked handled with nothing added. For
            // example, Name is written as loaded, while Parent gets the reduced form.
            var fild = new List<string>() {
                "TypeName","Manager","OwnerId","IsActive","NoDealDays","DealDays","IsOwner",
                "City","Address","Website","Linkman","LinkmanMobile",
            "LinkmanPhone","Email","QQ","Type","Industry","CreateTime","Id","Name",
        "TradingName","Phone","Status","ParentId","Area","UpdateDate","UpdateTime","CreateUserId","UpdateUserId",
    "DeleteTime","UpdateUserName","CreateUserName","DeleteUserId","DeleteUserName"};
            // Every User that passes through loses Roles and Groups; with PropName AddBy it also
            // loses Group and Role.
            ret.OnParseEntity += (sender, args) =>
            {
                var user = args.Entity as User;
                var customer = args.Entity as Customer;
                if (user != null)
                {
                    user.Roles = null;
                    user.Groups = null;
                }

                if (args.PropName == "AddBy")
                {
                    user.Group = null;
                    user.Role = null;
                }

                // With PropName Parent the entity's own Parent is cleared, so a parent customer
                // brings no grandparent link.
                if (args.PropName == "Parent")
                {
                    customer.Parent = null;
                }
            };

            ret.OnParseProp += (sender, args) =>
            {
                // The names listed are the customer's: the page's own members are written as they are.
                if (fild.Contains((string)args.PropName) || !(args.Entity is Customer))
                {
                    return;
                }

                // AddBy becomes an object with Id and RealName, taken from the user's Id and
                // FullName. A null AddBy is marked handled and nothing is added.
                if (args.PropName.Equals("AddBy"))
                {
                    var user = args.Val as User;
                    if (user == null)
                    {
                        args.Handled = true;
                    }
                    else
                    {
                        var json = new JObject();
                        json.Add("Id", user.Id);
                        json.Add("RealName", user.FullName);
                        args.JObject.Add(args.PropName, json);
                        args.Handled = true;
                    }
                    return;
                }

                // Parent is reduced to its Id and Name. Both outcomes set Handled, so the full
                // parent customer does not go through the default writing here.
                if (args.PropName.Equals("Parent"))
                {
                    var customer = args.Val as Customer;
                    if (customer == null)
                    {
                        args.Handled = true;
                    }
                    else
                    {
                        var json = new JObject();
                        json.Add("Id", customer.Id);
                        json.Add("Name", customer.Name);
                        args.JObject.Add(args.PropName, json);
                        args.Handled = true;
                    }
                    return;
                }

                // Fall-through: any remaining Customer property is marked handled, which keeps it
                // out of the default writing.
                args.Handled = true;
            };
            // The query has the same shape as the contact list: recycle-bin rows are filtered out,
            // the order is by descending Id, and ToPagers receives page_index before page_count.
            ret.Data = MELVABEXAppContext.GetQueryFactory().Create<Customer>().Where(c => c.InRecycleBin == false).OrderByDescending(c => c.Id).ToPagers(page_index, page_count);
            ret.Result = true;
            return ret;
        }

        /// <summary>
        /// 获取客户详情
        /// </summary>
        /// <param name="customer_id">客户编号</param>
        /// <returns></returns>
        [HttpGet]
        public object CustomerInfo(long customer_id)
        {
            var ret = new SysActionResult();

            // The detail view leaves only these two names for default writing. Unlike the list
            // action, there is no Entity type check, so this rule applies to the properties of
            // every entity parsed.
            var fild = new List<string>() {
                "Phone", "LinkmanPhone"
            };
            ret.OnParseEntity += (sender, args) =>
            {
                var user = args.Entity as User;
                var customer = args.Entity as Customer;
                if (user != null)
                {
                    user.Roles = null;
                    user.Groups = null;
                }

                if (args.PropName == "AddBy")
                {
                    user.Group = null;
                    user.Role = null;
                }

                if (args.PropName == "Parent")
                {
                    customer.Parent = null;
                }
            };

            ret.OnParseProp += (sender, args) =>
            {
                if (fild.Contains((string)args.PropName))
                {
                    return;
                }

                if (args.PropName.Equals("AddBy"))
                {
                    var user = args.Val as User;
                    if (user == null)
                    {
                        args.Handled = true;
                    }
                    else
                    {
                        var json = new JObject();
                        json.Add("Id", user.Id);
                        json.Add("RealName", user.FullName);
                        args.JObject.Add(args.PropName, json);
                        args.Handled = true;
                    }
                    return;
                }

                if (args.PropName.Equals("Parent"))
                {
                    var customer = args.Val as Customer;
                    if (customer == null)
                    {
                        args.Handled = true;
                    }
                    else
                    {
                        var json = new JObject();
                        json.Add("Id", customer.Id);
                        json.Add("Name", customer.Name);
                        args.JObject.Add(args.PropName, json);
                        args.Handled = true;
                    }
                    return;
                }

                // Everything else is marked handled here, including fields the list action writes,
                // such as Name and Email.
                args.Handled = true;
            };

            // The customer is loaded by id through the repository rather than through the filtered
            // query, so no InRecycleBin condition is given here.
            ret.Data = MELVABEXAppContext.GetQueryFactory().NRepository.FindById(typeof(Customer), customer_id);
            ret.Result = true;
            return ret;
        }
    }
}
