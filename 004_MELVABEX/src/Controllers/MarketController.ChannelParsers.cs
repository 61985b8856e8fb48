/*
 * Adds extra JSON fields while entities are serialized for the channel policy and channel
 * development/maintenance lists. Each scope class holds lookup lists and the current member, which
 * must be filled before its handlers run, since the handlers only read them. Entity handlers add
 * permission flags when the property name is "Act" or "Dealer". Property handlers turn stored ids
 * or id lists into display names, added next to the original value. AttachParsers subscribes the
 * development/maintenance handlers to a SysActionResult's parse events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Runtime.CompilerServices;


using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NHibernate.Transform;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {

        #region 划分渠道片区及分配方法，规则，等

        private sealed partial class ChannelPolicyParseScope
        {
            /// <summary>
            /// Current member used for every permission flag; it must be set before "Act" or
            /// "Dealer" is parsed.
            /// </summary>
            public MemberShip curr;
            /// <summary>
            /// Lookup for PolicyOnParseProp's "Area" names.
            /// </summary>
            public List<ChannelArea> areas;
            /// <summary>
            /// Lookup for PolicyOnParseProp's "Director" names.
            /// </summary>
            public List<Group> groups;

            /// <summary>
            /// 增加经销商解析
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            [MethodImpl(MethodImplOptions.NoInlining)]

            public void channelArea_OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                #region 操作权限
                // Row-level flags: the policy's creator id (CP.AddBy.Id) is passed as the owner
                // for the delete and view checks, so the entity must be a ChannelPolicy with AddBy
                // set.
                if ("Act" == args.PropName)
                {
                    var CP = args.Entity as MELVABEX.Models.Entity.ChannelPolicy;
                    // HasAuthorize is called with AuthCheckBehavior.Return, and its result becomes
                    // the flag value.
                    args.JObject.Add("Delete", curr.HasAuthorize(2050103, CP.AddBy.Id, MELVABEX.Utils.AuthCheckBehavior.Return));
                    args.JObject.Add("Index", curr.HasAuthorize(2050104, CP.AddBy.Id, MELVABEX.Utils.AuthCheckBehavior.Return));
                }
                else if ("Dealer" == args.PropName)
                {
                    // List-level flags pass 0 as the owner id because they are not tied to one
                    // row.
                    args.JObject.Add("Add", curr.HasAuthorize(2050102, 0, MELVABEX.Utils.AuthCheckBehavior.Return));
                    args.JObject.Add("Index", curr.HasAuthorize(2050104, 0, MELVABEX.Utils.AuthCheckBehavior.Return));
                }
                #endregion
            }

            /// <summary>
            /// 增加经销商解析
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void PolicyOnParseProp(object sender, ParsePropEventArgs args)
            {
                // Stays empty when nothing matches, so AreaName and DirectorName are still added,
                // as "", for their properties.
                string value = "";

                #region 销售小区片区

                if ("Area" == args.PropName)
                {
                    // A null or empty Area gives AreaName "".
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        // The literal "all" is shown as the all-areas text, not looked up.
                        if (args.Val.ToString() != "all")
                        {
                            //片区
                            var areaids = args.Val.ToString().Split(',').Select(s => s.Trim()).ToList();
                            // Matching is by whole id within the comma-separated list. With the
                            // value "3,12" and areas 1, 2, 3 and 12, the names of 3 and 12 are returned.
                            var names = (from c in areas
                                         where areaids.Contains(c.Id.ToString())
                                         select c.Name).ToList();
                            // ToList never returns null, so only the count matters; ids absent
                            // from areas leave value empty.
                            if (names != null && names.Count > 0)
                            {
                                value = string.Join(",", names);
                            }
                        }
                        else
                        {
                            value = "全部";
                        }
                    }
                    // Handled is not set here, unlike for Peoples; AreaName is added beside the
                    // Area property.
                    args.JObject.Add("AreaName", value);
                }

                #endregion

                #region 人员
                // Replaces the user with a nested object of UserName, FullName and Id. Handled is
                // set even when Val is not a User, and then this handler adds no Peoples field.
                if ("Peoples" == args.PropName)
                {
                    //人员
                    var user = args.Val as MELVABEX.Models.Entity.User;
                    if (user != null)
                    {
                        var jo = new JObject();
                        jo.Add("UserName", user.UserName);
                        jo.Add("FullName", user.FullName);
                        jo.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, jo);
                    }
                    args.Handled = true;
                }


                // Val holds a group id. For example, "7" gives the name of group 7 from groups.
                // Non-numeric text makes long.Parse throw.
                if ("Director" == args.PropName)
                {
                    //渠道总监
                    if (args.Val != null && args.Val.ToString() != "")
                    {
                        var groupId = long.Parse(args.Val.ToString());
                        var dList = (from o in groups
                                     where o.Id == groupId
                                     select o).FirstOrDefault();
                        if (dList != null)
                        {
                            value = dList.Name;
                        }
                    }
                    args.JObject.Add("DirectorName", value);
                }
                #endregion
            }
        }

        private sealed class ChannelDeleteScope
        {
            /// <summary>
            /// Ids collected for deletion.
            /// </summary>
            public List<long> deleteIds;
        }

        private sealed partial class ChannelDevAndMaintParseScope
        {
            public List<long> cusIds;
            public List<long> conIds;
            public List<long> usIds;
            public List<long> grpIds;
            public List<DictionaryData> dicts;
            /// <summary>
            /// This list and the next three are lookups for ChannelDevAndMaint_OnParseProp; an id
            /// not found in them yields "".
            /// </summary>
            public List<Customer> customes;
            public List<Contacts> contacts;
            public List<MELVABEX.Models.Entity.User> users;
            public List<MELVABEX.Models.Entity.Group> groups;
            public MemberShip curr;
            public string key;
            public long? behavior;

            /// <summary>
            /// Each call adds one more subscription, and JObject.Add throws on a duplicate key, so
            /// call this once per result.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AttachParsers(SysActionResult ret)
            {
                ret.OnParseEntity += ChannelDevAndMaint_OnParseEntity;
                ret.OnParseProp += ChannelDevAndMaint_OnParseProp;
            }

            /// <summary>
            /// 渠道开发与维护：把客户、联系人、人员、部门的 id 换成名称
            /// </summary>
            public void ChannelDevAndMaint_OnParseProp(object sender, ParsePropEventArgs args)
            {
                long id;
                // Null or non-numeric values are skipped, so "abc" adds nothing.
                if (args.Val == null || !long.TryParse(args.Val.ToString(), out id)) return;
                // An unmatched id gives "" through ??. For "User", the FullName is used, not
                // UserName.
                if ("Customer" == args.PropName) args.JObject.Add("CustomerName", customes.Where(c => c.Id == id).Select(c => c.Name).FirstOrDefault() ?? "");
                else if ("Contacts" == args.PropName) args.JObject.Add("ContactsName", contacts.Where(c => c.Id == id).Select(c => c.Name).FirstOrDefault() ?? "");
                else if ("User" == args.PropName) args.JObject.Add("UserName", users.Where(u => u.Id == id).Select(u => u.FullName).FirstOrDefault() ?? "");
                else if ("Group" == args.PropName) args.JObject.Add("GroupName", groups.Where(g => g.Id == id).Select(g => g.Name).FirstOrDefault() ?? "");
            }

            /// <summary>
            /// 渠道开发与维护操作权限
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ChannelDevAndMaint_OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                #region 操作权限
                // Uses the same permission codes as the policy handler, with the record creator
                // dm.AddBy.Id as the owner.
                if ("Act" == args.PropName)
                {
                    var dm = args.Entity as MELVABEX.Models.Entity.ChannelDevAndMaint;
                    args.JObject.Add("Delete", curr.HasAuthorize(2050103, dm.AddBy.Id, MELVABEX.Utils.AuthCheckBehavior.Return));
                    args.JObject.Add("Index", curr.HasAuthorize(2050104, dm.AddBy.Id, MELVABEX.Utils.AuthCheckBehavior.Return));
                }
                else if ("Dealer" == args.PropName)
                {
                    args.JObject.Add("Add", curr.HasAuthorize(2050102, 0, MELVABEX.Utils.AuthCheckBehavior.Return));
                    args.JObject.Add("Index", curr.HasAuthorize(2050104, 0, MELVABEX.Utils.AuthCheckBehavior.Return));
                }
                #endregion
            }
        }

        #endregion
    }
}
