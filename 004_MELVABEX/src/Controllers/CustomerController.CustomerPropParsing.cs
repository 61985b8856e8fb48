/*
 * Turns one customer property value at a time into JSON fields on the event's JObject, using the
 * lookup lists it is handed. OnParseCustomer matches on the property name. Users, customers and
 * the dynamic dicts object turn stored ids and codes into display names. Some cases add a name
 * field and leave Handled as it was; others set Handled after writing or skipping the value.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Utility;
using MELVABEX.Models.Entity;
using Spring.Context;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// Called once per property with the shared lookups. It returns at once on a null value, so
        /// no case below sees a null Val.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnParseCustomer(object sender, ParsePropEventArgs args, dynamic dicts, List<User> users, List<Customer> customers)
        {
            if (args.Val == null)
                return;
            switch (args.PropName)
            {
                case "InvestCustoms":
                    {
                        // The value becomes an {Id, Name} object only when it is a User. Any other
                        // value writes nothing, but Handled is still set.
                        var user = args.Val as User;
                        if (user != null)
                        {
                            var json = new JObject();
                            json.Add("Id", user.Id);
                            json.Add("Name", user.FullName);
                            args.JObject.Add(args.PropName, json);
                        }
                        args.Handled = true;
                        break;
                    }
                case "Name":
                    {
                        // Marks the property handled without adding anything, so no Name field is
                        // written from this handler.
                        args.Handled = true;
                        break;
                    }
                case "SubjectName":
                    {
                        // The name lookup runs only when the entity is a Customer. A match is
                        // written under the key "Val", not under a name-specific key.
                        var customer = args.Entity as Customer;
                        if (customer != null && !String.IsNullOrEmpty(args.Val.ToString()))
                        {
                            foreach (var o in dicts.SubjectName)
                            {
                                if (Convert.ToInt64(args.Val) == o.Id)
                                    args.JObject.Add("Val", o.Name);
                            }
                        }
                        break;
                    }
                case "Source":
                    {
                        if (!String.IsNullOrEmpty(args.Val.ToString()))
                        {
                            // Val is converted to a long once per customer compared. For example,
                            // "42" gives the Name of customer 42 as SourceName.
                            var source = customers.Where(x => x.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                            if (source != null)
                            {
                                args.JObject.Add("SourceName", source.Name);
                            }
                        }
                        break;
                    }
                case "Sales":
                    {
                        // Only a List<long> yields names; any other value type gives an empty
                        // SalesNames array.
                        var ids = args.Val as List<long>;
                        if (ids != null)
                        {
                            // Names follow the order of the users list, not the id list, and a
                            // repeated id still yields one name.
                            var names = users.Where(x => ids.Contains(x.Id)).ToList();
                            var list = names.Aggregate(new List<string>(names.Count), (x, user) =>
                            {
                                x.Add(user.FullName);
                                return x;
                            });
                            args.JObject.Add("SalesNames", new JArray(list));
                        }
                        else
                            args.JObject.Add("SalesNames", new JArray());
                        break;
                    }
                case "BelongUserId":
                    {
                        var o = users.Where(x => x.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                        if (o != null)
                            args.JObject["BelongUserName"] = !string.IsNullOrEmpty(o.FullName) ? o.FullName : o.UserName;
                        break;
                    }
                case "HighSeasStatus":
                    {
                        // Every reason whose Value equals Val is added, with no break after the
                        // first match.
                        foreach (var o in ReturnReason.GetReasons())
                        {
                            if (o.Value == args.Val)
                            {
                                args.JObject.Add("HighSeasStatusName", o.Text);
                            }
                        }
                        break;
                    }
                case "RelationStatus":
                    {
                        if (!String.IsNullOrEmpty(args.Val.ToString()))
                        {
                            // int.Parse throws on a non-numeric string. The loop below stops at
                            // the first status whose Value equals the parsed number, e.g. "2".
                            int rs = int.Parse(args.Val.ToString());
                            foreach (var o in CustomerRelationStatus.GetCustomerRelationStatus())
                            {
                                if (o.Value == rs)
                                {
                                    args.JObject.Add("RelationStatusName", o.Text);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                case "ProductIds":
                    {
                        if (args.Val != null)
                        {
                            // The value is split on commas into longs. Names are then collected in
                            // the order of dicts.ProductIds, so "3,1" lists product 1's name
                            // before product 3's.
                            var ids = CommonMethod.GetLongs(args.Val.ToString(), ",");
                            var list = new List<string>();

                            if (ids != null)
                                foreach (var o in dicts.ProductIds)
                                {
                                    // The predicate captures the current dictionary entry, so each
                                    // ids.Exists call tests against that entry's Id.
                                    Predicate<long> predicate = delegate (long id)
                                    {
                                        return id == o.Id;
                                    };
                                    if (ids.Exists(predicate))
                                        list.Add(o.Name);
                                }
                            args.JObject.Add("ProductNames", string.Join(",", list));
                        }
                        else
                            args.JObject.Add("ProductNames", "");
                        break;
                    }
                case "IdentifyList":
                    {
                        var result = "";
                        if (args.Val != null)
                        {
                            foreach (var o in dicts.IdentifyList)
                            {
                                // The value is cast to string and compared with each Code; the
                                // first match wins.
                                if (o.Code == (string)args.Val)
                                {
                                    result = o.Name;
                                    break;
                                }
                            }
                        }
                        // IdentifyListName is always written, as an empty string when nothing
                        // matched.
                        args.JObject.Add("IdentifyListName", result);
                        break;
                    }
                default:
                    {
                        // Any other property is copied as its string form and marked handled.
                        args.JObject.Add(args.PropName, args.Val == null ? "" : args.Val.ToString());
                        args.Handled = true;
                        break;
                    }
            }
        }
    }
}
