/*
 * Adds readable names next to entity properties while a larger serializer walks an entity. The
 * serializer raises a ParsePropEventArgs for each property, carrying the property name, its value,
 * the entity and the JObject being built. For each known property, the handler looks the value up
 * in the shared dictionary object or in the preloaded user and customer lists, then writes a name
 * key beside it. All lookup data is passed in already loaded, so no data access happens here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using Spring.Context.Support;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;
using MELVABEX.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Web;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        #region Private Methods

        /// <summary>
        /// dicts is dynamic, so a collection it lacks, such as Uses or Levels, fails only at run
        /// time when that property is met.
        /// </summary>
        private void OnParseCustomer(object sender, MELVABEX.Utils.ParsePropEventArgs args, dynamic dicts, List<User> users, List<Customer> customers)
        {
            // With null values skipped here, the cases below can call ToString or Convert on Val
            // without a null check.
            if (args.Val == null) return;

            // Property names not listed fall through untouched, and Handled keeps whatever value
            // the caller set.
            switch (args.PropName)
            {
                case "Sender":
                    // Sender alone replaces the property with a small Id and user-name object
                    // under the same key. It is marked handled even when Val is not a User, so
                    // such a value is not written here.
                    var senderUser = args.Val as User;
                    if (senderUser != null)
                    {
                        var senderJo = new JObject();
                        senderJo.Add("Id", senderUser.Id);
                        senderJo.Add("Name", senderUser.UserName);
                        args.JObject.Add(args.PropName, senderJo);
                    }
                    args.Handled = true;
                    break;
                case "Relation":
                    args.Handled = true; break;

                case "CustomerId":
                    var entity = args.Entity as Customer;
                    // Only Customer entities get a name. Each dictionary entry whose Id equals the
                    // value as a long adds CustomerName. JObject.Add throws if the key already
                    // exists, so two matching entries would raise an exception.
                    if (entity != null && !string.IsNullOrEmpty(args.Val.ToString()))
                    {
                        foreach (var dict in dicts.CustomerId)
                        {
                            if (dict.Id == Convert.ToInt64(args.Val))
                            {
                                args.JObject.Add("CustomerName", dict.Name);
                            }
                        }
                    }
                    break;
                case "BnCustomerId":
                    if (!string.IsNullOrEmpty(args.Val.ToString()))
                    {
                        // An id missing from the customers list adds no BnCustomerName.
                        var name = customers.Where(a => a.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                        if (name != null)
                        {
                            args.JObject.Add("BnCustomerName", name.Name);
                        }
                    }
                    break;
                case "MaintanceIds": //日常维护客户
                    // Only a List<long> is read, so any other non-null type, such as an array,
                    // yields an empty array. For example, ids [2, 5] with users 1, 2 and 5 give
                    // the names of users 2 and 5 in users-list order, and unknown ids are dropped.
                    var ids = args.Val as List<long>;
                    if (ids != null)
                    {
                        var userNames = users.Where(a => ids.Contains(a.Id)).ToList();
                        var names = userNames.Aggregate(new List<string>(userNames.Count), (a, b) => { a.Add(b.UserName); return a; });
                        args.JObject.Add("MaintanceNames", new JArray(names));
                    }
                    else args.JObject.Add("MaintanceNames", new JArray());
                    break;
                case "BelongId":
                    var user = users.Where(a => a.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                    // The indexer overwrites any existing BelongName instead of throwing. FullName
                    // is used when it is non-empty, otherwise UserName. Unlike the two cases
                    // above, there is no empty-string check before Convert.ToInt64.
                    if (user != null) args.JObject["BelongName"] = string.IsNullOrEmpty(user.FullName) ? user.UserName : user.FullName;
                    break;
                case "UseIds":
                    foreach (var dict in dicts.Uses)
                    {
                        // Equals on a boxed value also compares runtime type, so a long 3 does not
                        // equal an int 3. The dictionary Id type must match the property's type.
                        if (dict.Id.Equals(args.Val))
                        {
                            args.JObject.Add("UseName", dict.Name);
                        }
                    }
                    break;
                case "Model": // supply
                    // Supply entities resolve Model against dicts.Models and all others against
                    // dicts.Orgs, with both writing ModelName.
                    dynamic dictModel = args.Entity is Supply ? dicts.Models : dicts.Orgs;
                    foreach (var dict in dictModel)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("ModelName", dict.Name);
                    }
                    break;
                case "ClassType":
                    foreach (var dict in dicts.Types)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("TypeName", dict.Name);
                    }
                    break;
                case "Maker":
                    foreach (var dict in dicts.Makers)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("MakerName", dict.Name);
                    }
                    break;
                case "Source":
                    foreach (var dict in dicts.Sources)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("SourceName", dict.Name);
                    }
                    break;
                // Status and State read separate collections, dicts.Status and dicts.States.
                case "Status":
                    foreach (var dict in dicts.Status)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("StatusName", dict.Name);
                    }
                    break;
                case "State":
                    foreach (var dict in dicts.States)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("StateName", dict.Name);
                    }
                    break;
                case "Level":
                    foreach (var dict in dicts.Levels)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("LevelName", dict.Name);
                    }
                    break;
                case "Industry":
                    foreach (var dict in dicts.Industries)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("IndustryName", dict.Name);
                    }
                    break;
                case "XL":
                    foreach (var dict in dicts.XL)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("XLName", dict.Name);
                    }
                    break;
                case "OrgSource":
                    foreach (var dict in dicts.OrgSource)
                    {
                        if (dict.Id.Equals(args.Val)) args.JObject.Add("OrgSourceName", dict.Name);
                    }
                    break;
            }
        }

        #endregion Private Methods
    }
}
