/*
 * Adds customer-specific handling to the conversion of result entities into JSON.
 * ExpandoParseScope carries the dictionary, field metadata, owner, areas, parent customer and
 * controller, and BindParseHandlers subscribes its two handlers to a SysActionResult's entity and
 * property events, so these fields should be set before the result raises them. The entity handler
 * adds area names for agents and strips contact references from customers. The property handler
 * runs expando parsing and then adds owner, parent, add-by and dictionary-name fields to the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Models;
using Newtonsoft.Json;
using System.Net.Http.Formatting;
using Brivenex.QDF.IDAL;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Transactions;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户信息完整的管理
    ///     第一步：创建客户的时候填写客户的相关信息
    ///     第二步：对已经存在的客户创建客户的联系人
    ///     第三步：创建客户联系人的感觉之后，创建客户联系人的镜片处方
    ///     第四步：创建完客户联系人，镜片处方后，安排理单（创建理单：理单类型，商品编码）
    /// </summary>
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// 先解析ExpandoField中的字段
        /// </summary>
        protected virtual void p_OnParsePropExpando(object sender,MELVABEX.Utils.ParsePropEventArgs args,List<ExpandoFields> metaData)
        {
            // Forwards straight to ParseExpando with the supplied field metadata.
            ParseExpando(sender, args, metaData);
        }

        private sealed partial class ExpandoParseScope
        {
            public dynamic dicts;
            public List<ExpandoFields> metaData;
            public User belong;
            public List<ChannelArea> areas;
            public Customer parent;
            public CustomerController controller;
            public Customer c;

            public void BindParseHandlers(SysActionResult ret)
            {
                ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(ParseEntityHandler);
                ret.OnParseProp += new EventHandler<ParsePropEventArgs>(ParsePropHandler);
            }

            public void ParseEntityHandler(object sender, ParseEntityEventArgs args)
            {
                var agent = args.Entity as ChannelAgent;
                if (agent != null && areas != null)
                {
                    var areaNames = new List<string>();
                    foreach (var area in areas)
                    {
                        areaNames.Add(area.Name);
                    }
                    // For an agent with areas named North and South this adds AreaNames
                    // "North,South"; an empty area list gives an empty string.
                    args.JObject.Add("AreaNames", string.Join(",", areaNames));
                }

                var customer = args.Entity as Customer;
                if (customer == null)
                    return;
                // Clears the customer's contact list and the first contact's links to its customer
                // and its adder before the entity is written out.
                customer.Contacts = null;
                if (customer.FirstContacts == null)
                    return;
                customer.FirstContacts.Customer = null;
                customer.FirstContacts.AddBy = null;
            }

            public void ParsePropHandler(object sender, ParsePropEventArgs args)
            {
                var customer = args.Entity as Customer;
                if (customer == null)
                    return;
                // Contacts and FirstContacts return here, so they get no expando parsing and none
                // of the extra fields below.
                if (args.PropName.Equals("Contacts"))
                    return;
                if (args.PropName.Equals("FirstContacts"))
                    return;

                controller.ParseExpando(sender, args, metaData);

                if (args.PropName.Equals("Belong"))
                {
                    args.JObject["BelongName"] = belong.FullName;
                }
                // Runs on every property call, so ParentId and ParentName are written again with
                // the same values each time.
                if (parent != null)
                {
                    args.JObject["ParentId"] = parent.Id;
                    args.JObject["ParentName"] = parent.Name;
                }

                if (args.PropName.Equals("AddBy"))
                {
                    var user = args.Val as User;
                    if (user != null)
                    {
                        // Replaces the full user with an object holding only Id, UserName and
                        // FullName, also copies UserName to the top level, and marks the property
                        // as handled.
                        var userObj = new JObject();
                        userObj.Add("Id", user.Id);
                        userObj.Add("UserName", user.UserName);
                        userObj.Add("FullName", user.FullName);
                        args.JObject.Add(args.PropName, userObj);
                        args.JObject["UserName"] = user.UserName;
                        args.Handled = true;
                    }
                }

                if (!args.PropName.Equals("DictIds"))
                    return;
                if (args.Val == null)
                {
                    args.JObject.Add("DictNames", "");
                    return;
                }

                // DictIds is a comma-separated id list, so "3,7" yields ids 3 and 7.
                var ids = MELVABEX.Utility.CommonMethod.GetLongs(args.Val.ToString(), ",");
                var names = new List<string>();
                // Names follow the order of dicts.Items, not the id list, so a match on items
                // named Red (7) and Blue (3) gives "Red,Blue".
                foreach (var item in dicts.Items)
                {
                    // A fresh scope per item lets HasId test that item against each parsed id
                    // through ids.Exists.
                    var scope = new DictItemScope();
                    scope.outerScope = this;
                    scope.s = item;
                    if (ids.Exists(scope.HasId))
                    {
                        names.Add(((dynamic)scope.s).Name);
                    }
                }
                args.JObject.Add("DictNames", string.Join(",", names));
            }
        }
    }
}
