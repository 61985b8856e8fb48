/*
 * Serves contacts to mobile clients as SysActionResult objects. It returns either a page of
 * contacts not in the recycle bin, ordered by descending Id, or a single contact found by id. Each
 * action builds a result, attaches two handlers, and only then sets Data and Result. OnParseEntity
 * clears links on the entities being converted. OnParseProp decides, by property name, whether to
 * write a reduced JSON object, to mark the property handled, or to leave it alone. The name list
 * and both lambdas are created fresh on every call.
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
        /// 获取联系人列表
        /// page_count = 每页记录数
        /// page_index = 当前页码
        /// </summary>
        /// <param name="page_count"></param>
        /// <param name="page_index"></param>
        /// <returns></returns>
        [HttpGet]
        public object ContactList(int page_count, int page_index)
        {
            var ret = new SysActionResult();
            // OnParseProp marks these property names handled and adds nothing to args.JObject for
            // them. AddBy and Customer are not in the list, so no name reaches more than one
            // branch of that handler.
            var fild = new List<string>() {
                "AddTime","RelationNo","UpdateTime","LastCallTime","CreateTime","State",
                "CompanySize","Industry","Area","Id","RealName",
                "Post","MobilePhone","OtherPhone","QQ",
                "VisitInterval","LastVisitTime","Address","MainChance","Birthday","Dept","Fax","City","CustomerId","Nationality","Email","Description"};
            // A User always loses Roles and Groups, and a Contacts always loses ShareTo, whatever
            // property name comes with the event.
            ret.OnParseEntity += (sender, args) =>
            {
                var user = args.Entity as User;
                var contact = args.Entity as Contacts;
                if (user != null)
                {
                    user.Roles = null;
                    user.Groups = null;
                }

                if (contact!=null)
                {

                    contact.ShareTo = null;
                }

                // With PropName AddBy the entity is used as a User, and its Group and Role are
                // cleared as well.
                if (args.PropName == "AddBy")
                {
                    user.Group = null;
                    user.Role = null;
                }

                // With PropName Customer, the entity's own Customer link is cleared, so it carries
                // no further customer link.
                if (args.PropName == "Customer")
                {
                    contact.Customer = null;
                }
            };

            // This handler has no early returns, so every check below runs for each property. A
            // non-null AddBy value becomes an object holding only RealName (taken from FullName)
            // and Id. A null AddBy is marked handled and nothing is added.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("AddBy"))
                {
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var json = new JObject();
                        json.Add("RealName", user.FullName);
                        json.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, json);
                    }
                    args.Handled = true;
                }

                if (fild.Contains((string)args.PropName))
                {
                    args.Handled = true;
                }

                // The Customer value is read as Contacts. When that cast succeeds, its Name,
                // MobileNumber1 and OfficeTel are written as RealName, MobilePhone and OtherPhone;
                // otherwise the property is only marked handled.
                if (args.PropName.Equals("Customer")) {
                    var contact = args.Val as Contacts;
                    if (contact != null)
                    {
                        var json = new JObject();
                        json.Add("RealName", contact.Name);
                        json.Add("MobilePhone", contact.MobileNumber1);
                        json.Add("OtherPhone", contact.OfficeTel);

                        args.JObject.Add(args.PropName, json);
                    }
                    args.Handled = true;
                }
            };
            // Recycled contacts are filtered out in the query. ToPagers takes the page index first
            // and the page size second, which is the reverse of this action's parameter order.
            ret.Data = MELVABEXAppContext.GetQueryFactory().Create<Contacts>().Where(c => c.InRecycleBin == false).OrderByDescending(c => c.Id).ToPagers(page_index, page_count);
            ret.Result = true;
            return ret;
        }

        /// <summary>
        /// 获取联系人详情
        /// </summary>
        /// <param name="contact_id">联系人编号</param>
        /// <returns></returns>
        [HttpGet]
        public object ContactInfo(long contact_id)
        {
            var ret = new SysActionResult();
            var fild = new List<string>() {
                "MobilePhone","OtherPhone"};
            // Here the AddBy branch checks only PropName, so the User reached through AddBy also
            // loses its own AddBy. The Customer branch clears Customer, AddBy and ShareTo on a
            // Contacts entity.
            ret.OnParseEntity += (sender, args) =>
            {
                if (args.PropName.Equals("AddBy"))
                {
                    var user = args.Entity as User;
                    user.AddBy = null;
                    user.Group = null;
                    user.Role = null;
                    user.Roles = null;
                }

                if (args.PropName.Equals("Customer"))
                {
                    var contact = args.Entity as Contacts;
                    if (contact != null)
                    {
                        contact.Customer = null;
                        contact.AddBy = null;
                        contact.ShareTo = null;
                    }
                }
            };

            // Each branch returns as soon as it handles a property, so names are checked in order:
            // AddBy, then the two phone names, then Customer. Any other property is left
            // unhandled.
            ret.OnParseProp += (sender, args) =>
            {
                if (args.PropName.Equals("AddBy"))
                {
                    var user = args.Val as User;
                    if (user != null)
                    {
                        var json = new JObject();
                        json.Add("RealName", user.FullName);
                        json.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, json);
                    }
                    args.Handled = true;
                    return;
                }

                if (fild.Contains((string)args.PropName))
                {
                    args.Handled = true;
                    return;
                }

                if (args.PropName.Equals("Customer"))
                {
                    var contact = args.Val as Contacts;
                    if (contact != null)
                    {
                        var json = new JObject();
                        json.Add("RealName", contact.Name);
                        json.Add("MobilePhone", contact.MobileNumber1);
                        json.Add("OtherPhone", contact.OfficeTel);

                        args.JObject.Add(args.PropName, json);
                    }
                    args.Handled = true;
                }
            };

            // The contact is loaded by id through the repository rather than through the filtered
            // query, so no InRecycleBin condition is given here.
            ret.Data = MELVABEXAppContext.GetQueryFactory().NRepository.FindById(typeof(Contacts), contact_id);
            ret.Result = true;
            return ret;
        }
    }
}
