/*
 * Builds a callback that fills a JSON object with readable values for a market activity's
 * properties, using lists of dictionary entries, customers, contacts, users and groups that the
 * caller loads beforehand. The callback is called once per property. For AddBy it writes a nested
 * object taken straight from the value. For five id-valued properties it parses the id, looks it
 * up in the matching list, and writes the found name or data, or an empty string. Other property
 * names are ignored and write nothing.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 转换模块

        /// <summary>
        /// 绑定市场活动
        /// </summary>
        private EventHandler<ParsePropEventArgs> BindActivityEntity(List<DictionaryData> dicts, List<Customer> customes, List<Contacts> contacts, List<User> users, List<Group> groups)
        {
            // The lambda captures the five lists, so the caller must fill them before any property
            // is parsed; each call handles only the property named in args.
            return (sender, args) =>
            {
                string json = "";
                switch (args.PropName)
                {
                    case "AddBy":
                        {
                            // The as-cast yields null when the value is not a User, and in that
                            // case no AddBy key is written.
                            var user = args.Val as User;
                            if (user != null)
                            {
                                JObject props = new JObject();
                                props.Add("UserName", user.UserName);
                                props.Add("FullName", user.FullName);
                                props.Add("Id", user.Id);
                                // The user is written as a nested object holding the user name,
                                // full name and id, not as a plain string.
                                args.JObject.Add(args.PropName, props);
                            }
                            // Only the AddBy case sets Handled; the lookup cases below leave it
                            // unchanged.
                            args.Handled = true;
                            break;
                        }
                    case "CreateBy":
                        {
                            json = "";
                            // A null or empty value skips the lookup, but the key is still written
                            // with an empty string.
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // The value must be numeric text, because long.Parse throws on
                                // anything else instead of falling back to an empty string.
                                var uid = long.Parse(args.Val.ToString());
                                // FirstOrDefault takes the first user with that id, so duplicate
                                // ids resolve to the earliest entry, and an unknown id leaves the
                                // value empty.
                                var user = users.Where(d => d.Id == uid).FirstOrDefault();
                                if (user != null)
                                {
                                    json = user.FullName;
                                }
                            }
                            args.JObject.Add("CreateBy", json);
                            break;
                        }
                    case "Status":
                        {
                            json = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                // For example, a Status value of 42 with a dictionary entry whose
                                // Id is 42 writes that entry's Data; if no entry has that Id, an
                                // empty string is written.
                                var dictid = long.Parse(args.Val.ToString());
                                var dict = dicts.Where(d => d.Id == dictid).FirstOrDefault();

                                if (dict != null)
                                {
                                    json = dict.Data;
                                }
                            }
                            args.JObject.Add("Status", json);
                            break;
                        }
                    case "Supliers":
                        {
                            json = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var supliersid = long.Parse(args.Val.ToString());
                                var customer = customes.Where(c => c.Id == supliersid).FirstOrDefault();
                                if (customer != null)
                                {
                                    json = customer.Name;
                                }
                            }
                            args.JObject.Add("Supliers", json);
                            break;
                        }
                    case "MainContractor":
                        {
                            json = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var contractid = long.Parse(args.Val.ToString());
                                // The MainContractor id is looked up in the contacts list, and the
                                // contact's Name is written.
                                var contract = contacts.Where(c => c.Id == contractid).FirstOrDefault();
                                if (contract != null)
                                {
                                    json = contract.Name;
                                }
                            }
                            args.JObject.Add("MainContractor", json);
                            break;
                        }
                    case "PectorOrganization":
                        {
                            json = "";
                            if (args.Val != null && args.Val.ToString() != "")
                            {
                                var pectorid = long.Parse(args.Val.ToString());
                                // The PectorOrganization id is matched against the groups list,
                                // and the group's Name is written.
                                var group = groups.Where(c => c.Id == pectorid).FirstOrDefault();
                                if (group != null)
                                {
                                    json = group.Name;
                                }
                            }
                            args.JObject.Add("PectorOrganization", json);
                            break;
                        }
                }
            };
        }


        #endregion


    }
}
