/*
 * Two nested parsers attach to serialization events on a result and enrich each customer's JSON
 * with display values looked up in preloaded lists. CustomerListParser adds list-level fields once
 * per entity and rewrites customer properties with owner and category names. RelatedNameParser
 * turns stored user and customer ids into names. Callers must fill the public lists and references
 * before the handlers run, because the lookups dereference them directly.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        private sealed partial class CustomerListParser
        {
            /// <summary>
            /// May be null; then the protect-month entry is written as a blank string.
            /// </summary>
            public SettingCustomer settings;
            public bool NOPAGE;
            /// <summary>
            /// Dereferenced without a null check when the entity is parsed, so it must be set
            /// first.
            /// </summary>
            public MemberShip curr;
            /// <summary>
            /// Searched linearly once per customer, so cost grows with list size times customer
            /// count.
            /// </summary>
            public List<User> users;
            public List<DictionaryData> dicData;

            /// <summary>
            /// Uses JObject.Add, which throws if a key already exists, so this must run only once
            /// per JSON object.
            /// </summary>
            public void BeforeControllerParsedEntity(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == "")
                {
                    string months = "";
                    //custProtectmonth 客户保护期月份
                    if (settings != null && settings.CustomerProtectDays.HasValue)
                        months = settings.CustomerProtectDays.Value.ToString();
                    args.JObject.Add("custProtectmonth", months);
                    args.JObject.Add("", NOPAGE);
                    args.JObject.Add("transfer_authorize", curr.HasAuthorize(1020907L, 0L, AuthCheckBehavior.Return));
                }
            }

            public void BeforeControllerParsedProp(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals(""))
                    args.Handled = true;

                if (args.PropName.Equals(""))
                {
                    Customer customer = args.Val as Customer;
                    if (customer != null)
                    {
                        args.JObject[""] = ((Models.Entity.Basic<long>)customer).Id;
                        args.JObject[""] = customer.Name;
                        args.JObject["type"] = customer.Type;

                        // An unmatched owner still writes the owner id but leaves ownerName
                        // absent.
                        User owner = users.Where(u => u.Id.Equals(customer.Owner)).FirstOrDefault();
                        args.JObject["owner"] = customer.Owner;
                        if (owner != null)
                            args.JObject["ownerName"] = !string.IsNullOrEmpty(owner.FullName) ? owner.FullName : owner.UserName;

                        // Each lookup takes the first dictionary entry whose Id matches; a missing
                        // entry only skips the text field.
                        DictionaryData superiorCategory = dicData.Where(d => d.Id.Equals(customer.SuperiorCategoryId)).FirstOrDefault();
                        args.JObject["superiorCategoryId"] = customer.SuperiorCategoryId;
                        if (superiorCategory != null)
                            args.JObject["categoryText"] = superiorCategory.Data;

                        DictionaryData category = dicData.Where(d => d.Id.Equals(customer.CategoryId)).FirstOrDefault();
                        args.JObject["categoryId"] = customer.CategoryId;
                        if (category != null)
                            args.JObject["categoryText"] = category.Data;
                    }
                    // Marked handled even when Val is not a Customer, so nothing else is written
                    // for this property.
                    args.Handled = true;
                }
            }
        }

        private sealed partial class RelatedNameParser
        {
            public List<long> cIds;
            public List<long> uIds;
            public List<Customer> customers;
            public List<User> users;
            public long id;

            /// <summary>
            /// Each call adds another subscription, so attaching twice runs ParseNameProp twice per
            /// property.
            /// </summary>
            public void AttachParser(SysActionResult ret)
            {
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>(ParseNameProp);
            }

            public void ParseNameProp(object sender, ParsePropEventArgs args)
            {
                if (args.PropName.Equals(""))
                {
                    args.Handled = true;
                    return;
                }

                if ((args.PropName.Equals("") || args.PropName.Equals("") || args.PropName.Equals("")) && users != null)
                {
                    long uId;
                    // Values that do not parse as long write a blank name and stop.
                    if (!long.TryParse(args.Val.ToString(), out uId))
                    {
                        args.JObject[args.PropName + ""] = "";
                        return;
                    }
                    User user = users.Where(u => u.Id.Equals(uId)).FirstOrDefault();
                    // An unknown id writes nothing; a found user with a null FullName writes null.
                    if (user != null)
                        args.JObject[args.PropName + ""] = user.FullName;
                    return;
                }

                if (args.PropName.Equals(""))
                {
                    long cId;
                    // Unlike the user branch, customers is not null-checked, so it must be set
                    // before parsing.
                    if (long.TryParse(args.Val.ToString(), out cId))
                    {
                        Customer customer = customers.Where(c => c.Id.Equals(cId)).FirstOrDefault();
                        if (customer != null)
                            args.JObject[""] = customer.Name;
                    }
                }
            }
        }
    }
}
