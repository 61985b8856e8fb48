/*
 * Converts user, position and group data into the JSON that the settings pages consume, through
 * property-parse callbacks that each react to one property name. Each handler builds a JObject or
 * JArray from the incoming value or entity, attaches it to args.JObject (or, for the default page,
 * replaces args.Val), and sets Handled so the property is not serialized again by default.
 * List_Parse reads the current session to decide whether every requested user is shown or only the
 * caller's own row. CreateUserParser returns a closure over a preloaded position list so that
 * position names can be looked up per user without a query inside the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;

using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Spring.Context.Support;

namespace MELVABEX.Controllers {
    /// <summary>
    /// 页面设置控制器
    /// </summary>
    public partial class SettingsController : BaseController {

        /// <summary>
        /// 列表
        /// </summary>
        public void List_Parse(object sender, ParsePropEventArgs args) {
            // Only the Id property is converted here. Every other property is left unhandled.
            if (SysFieldMeta.Id.Equals(args.PropName)) {
                // Anything other than a list of long ids leaves jtemp empty. Data is still emitted
                // as {} and marked handled.
                var ids = args.Val as IList<long>;
                var jtemp = new JObject();

                if (ids != null) {
                    // All posts are loaded and then filtered in memory to the requested ids. This
                    // list supplies each row's position name.
                    var posts = QueryFactory.Query<Post>().ToList().Where(p => ids.Contains(p.Id)).ToList();
                    var user = MELVABEXSessionManager.Identity().Current;
                    // Super admins and users whose own post code is "head" see every requested
                    // user. Everyone else gets only their own row.
                    if (MELVABEXSessionManager.Identity().IsSuperAdmin ||QueryFactory.Query<Post>().ToList().Where(p => p.Id == user.PositionId).Select(p => p.Code).FirstOrDefault()=="head") {
                        names(ids).ForEach(u => {
                            var jobj = new JObject();

                            // A user without a position gets pid -1, which matches no post, so
                            // post stays null.
                            long pid = (u.PositionId != null ? u.PositionId.Value : -1);
                            var post = posts.Where(m => m.Id == pid).Select(m=>m.Name).FirstOrDefault();

                            jobj.Add("DT_RowId", u.Id);
                            jobj.Add(userMeta.RealName, u.FullName);

                            // If no post name is found, the value falls back to the current
                            // viewer's PositionName, not the row user's, and to "" when the viewer
                            // has no position.
                            jobj.Add(userMeta.Position, post != null ? post : (user.PositionId != null ? user.PositionName : ""));


                            jobj.Add(userMeta.Group, u.Group != null ? u.Group.Name : "");
                            jobj.Add(userMeta.UserName, u.UserName);

                            // Rows are keyed by the id as a string, so user 42 becomes "42":
                            // {DT_RowId: 42, ...}.
                            jtemp.Add(u.Id + "", jobj);
                        });
                    } else {
                        long id = user.Id;

                        // Find is limited to the caller's id. Requested ids belonging to other
                        // users produce no rows.
                        var u = names(ids).Find(m => m.Id == id);
                        var jobj = new JObject();

                        long pid = (u.PositionId != null ? u.PositionId.Value : -1);
                        var post = posts.Where(m => m.Id == pid).Select(m => m.Name).FirstOrDefault();

                        jobj.Add("DT_RowId", u.Id);
                        jobj.Add(userMeta.RealName, u.FullName);

                        jobj.Add(userMeta.Position, post != null ? post : (user.PositionId != null ? user.PositionName : ""));


                        jobj.Add(userMeta.Group, u.Group != null ? u.Group.Name : "");
                        jobj.Add(userMeta.UserName, u.UserName);

                        jtemp.Add(u.Id + "", jobj);
                    }
                }

                args.JObject.Add(SysFieldMeta.Data, jtemp);
                args.Handled = true;
            }
        }

        /// <summary>
        /// 详情
        /// </summary>
        public void View_Parse(object sender, ParsePropEventArgs args) {
            // The list view sends the user collection under DataCollection, and the single record
            // under Data. Each is handled in its own block.
            if (SysFieldMeta.DataCollection.Equals(args.PropName)) {
                var users = args.Val as IEnumerable<User>;
                if (users == null) {
                    return;
                }

                var jArray = new JArray();
                foreach (var u in users) {
                    var temp = new JObject();

                    // isnew and check start false. btn-tag, uid and id all carry the same user id.
                    temp.Add("isnew", false);
                    temp.Add("check", false);

                    temp.Add("btn-tag", u.Id);
                    temp.Add("uid", u.Id);
                    temp.Add("id", u.Id);
                    temp.Add(userMeta.UserName, u.UserName);
                    temp.Add(userMeta.RealName, u.FullName);

                    // pid is -1 when the user has no position, so the client can tell "none" apart
                    // from a real id.
                    temp.Add("pid", u.PositionId != null ? u.PositionId.Value : -1);
                    temp.Add(userMeta.Position, u.PositionId != null ? u.PositionName : "");

                    temp.Add(userMeta.Group, u.Group != null ? u.Group.Name : "");

                    jArray.Add(temp);
                }

                args.JObject.Add(SysFieldMeta.DataCollection, jArray);
                args.Handled = true;
            }

            if (SysFieldMeta.Data.Equals(args.PropName)) {
                // The single record is read from args.Entity through Toolkit.GetParameter, not
                // from args.Val as in the other handlers.
                var user = Toolkit.GetParameter(args.Entity, SysFieldMeta.Data, (object)null) as User;
                if (user == null) {
                    return;
                }
                


                var temp = new JObject();

                temp.Add(userMeta.UserName, user.UserName);
                temp.Add(userMeta.RealName, user.FullName);
                // Only GenderResult == 1 maps to 男. Every other value, including 0, maps to 女.
                temp.Add(userMeta.Gender, user.GenderResult == 1?"男":"女");
                temp.Add(userMeta.Position, user.PositionId != null ? user.PositionName : "");
                temp.Add("pid", user.PositionId != null ? user.PositionId.Value : -1);
                temp.Add(userMeta.Group, user.Group != null ? user.Group.Name : "");
                temp.Add("roles", user.Roles.ToJson());
                

                args.JObject.Add(SysFieldMeta.Data, temp);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Builds the edit form's data. Unlike the view, it also sends the group id and the status
        /// flag.
        /// </summary>
        public void Edit_Parse(object sender, ParsePropEventArgs args) {
            if (SysFieldMeta.Data.Equals(args.PropName)) {
                var user = args.Val as User;
                if (user == null) {
                    return;
                }

                var temp = new JObject();

                temp.Add(userMeta.UserName, user.UserName);
                temp.Add(userMeta.RealName, user.FullName);

                temp.Add(userMeta.Position, user.PositionId != null ? user.PositionName : "");
                temp.Add("pid", user.PositionId != null ? user.PositionId.Value : -1);
                temp.Add(userMeta.Group, user.Group != null ? user.Group.Name : "");
                // gid is -1 when there is no group, mirroring how pid handles a missing position.
                temp.Add("gid", user.Group != null ? user.Group.Id : -1);

                // status is true only when StateResult is exactly 1.
                temp.Add("status", user.StateResult == 1 ? true : false);

                temp.Add("roles", user.Roles.ToJson());

                args.JObject.Add(SysFieldMeta.Data, temp);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Prefills the add form with the given user's position, group and a combined label.
        /// </summary>
        public void Add_Parse(object sender, ParsePropEventArgs args) {
            if (SysFieldMeta.Data.Equals(args.PropName)) {
                var user = args.Val as User;
                if (user == null) {
                    return;
                }

                var temp = new JObject();

                temp.Add(userMeta.Position, user.PositionId != null ? user.PositionName : "");
                temp.Add(userMeta.Group, user.Group != null ? user.Group.Name : "");
                // With no position the label is "--" followed by the full name. Otherwise it is
                // position name, "--", full name.
                temp.Add("userInfo", (user.PositionId != null ? user.PositionName : "") +"--"+user.FullName);


                args.JObject.Add(SysFieldMeta.Data, temp);
                args.Handled = true;
            }
        }

        /// <summary>
        /// 可用用户列表及单个用户
        /// </summary>
        private EventHandler<ParsePropEventArgs> CreateUserParser(List<Post> posts) {
            // The returned handler captures posts, so the list passed in must already contain
            // every post that the users may reference.
            return (sender, args) => {
                // IsRole is marked handled but nothing is written, which keeps it out of the
                // output.
                if (args.PropName.Equals("IsRole")) {
                    args.Handled = true;
                    return;
                }

                if (args.PropName.Equals(SysFieldMeta.DataCollection)) {
                    var users = args.Val as IEnumerable<User>;
                    // When Val is not a user sequence, Handled stays false and the default
                    // handling applies.
                    if (users == null) {
                        return;
                    }

                    var jArray = new JArray();
                    foreach (var u in users) {
                        // Users in the recycle bin or not available are skipped, so the array can
                        // be shorter than the input.
                        if (u.InRecycleBin || !u.IsAvailable) {
                            continue;
                        }

                        var temp = new JObject();

                        temp.Add(userMeta.UserName, u.UserName);
                        temp.Add(userMeta.RealName, u.FullName);
                        temp.Add(userMeta.Group, u.Group != null ? u.Group.Name : "");
                        // A position id missing from posts gives a null name, which is written as
                        // a JSON null.
                        temp.Add(userMeta.Position, posts.Where(m => m.Id == u.PositionId).Select(m => m.Name).FirstOrDefault());
                        temp.Add("DT_RowId", u.Id);

                        jArray.Add(temp);
                    }

                    args.JObject.Add(args.PropName, jArray);
                    args.Handled = true;
                    return;
                }

                // The single-user form carries only the name fields and the row id.
                if (args.PropName.Equals(SysFieldMeta.Data)) {
                    var user = args.Val as User;
                    if (user == null) {
                        return;
                    }

                    var temp = new JObject();

                    temp.Add(userMeta.UserName, user.UserName);
                    temp.Add(userMeta.RealName, user.FullName);
                    temp.Add("DT_RowId", user.Id);

                    args.JObject.Add(SysFieldMeta.Data, temp);
                    args.Handled = true;
                }
            };
        }
        

        /// <summary>
        /// 默认首页
        /// </summary>
        public void DefaultPage_Parse(object sender, ParsePropEventArgs args) {
            // Only the "R" property is handled. The resulting object replaces args.Val instead of
            // being added to args.JObject.
            if("R".Equals(args.PropName)) {
                var jo = new JObject();
                var pw = MELVABEXSessionManager.Identity();
                // Starts true so that super admins take the admin-module block.
                var isSuperorNot = true;
                if (!pw.IsSuperAdmin)
                {
                    // Inner-role users also get the admin block, with SystemAdministrator and
                    // UserManager pre-set to 1. Any other role skips it entirely.
                    if (pw.CurrRole.IsInnerRole)
                    {
                        jo.Add("SystemAdministrator", 1);
                        jo.Add("UserManager", 1);
                    }
                    else
                    {
                        isSuperorNot = false;
                    }

                }
                // For a super admin, every admin key is 0. For an inner role, the two keys set
                // above stay 1 and the rest are added as 0.
                if (isSuperorNot)
                {
                    jo.Add("welcome", 0);

                    jo.Add("onlineUser", 0);
                    jo.Add("userOpertLog", 0);
                    jo.Add("systemLogger", 0);
                    jo.Add("recycleBin", 0);

                    // JObject.Add throws on an existing key. Checking first keeps the value 1 set
                    // for inner roles and avoids a duplicate-key exception.
                    if (jo["UserManager"] == null) jo.Add("UserManager", 0);
                    jo.Add("OrgManage", 0);
                    if (jo["SystemAdministrator"] == null) jo.Add("SystemAdministrator", 0);
                }

                // Every caller receives the business-module keys below, each set to 0.
                jo.Add("MELVABEX", 0);
                jo.Add("myCustomer", 0);
                jo.Add("myContact", 0);
                jo.Add("myCustomerPool", 0);

                jo.Add("VisitingRecord", 0);
                jo.Add("InceptRecord", 0);
                jo.Add("VisitingPlan", 0);

                jo.Add("SaleManage", 0);
                jo.Add("SaleChance", 0);
                jo.Add("SalesFunnel", 0);
                jo.Add("ContractManage", 0);
                jo.Add("Contract", 0);
                jo.Add("ReturnVisiting", 0);

                jo.Add("ClientManage", 0);

                jo.Add("Statistics", 0);
                jo.Add("GroupRanking", 0);
                jo.Add("SalesLevelCount", 0);
                jo.Add("SalesContractCount", 0);
                jo.Add("SaleChanceCount", 0);

                jo.Add("MarketManage", 0);
                jo.Add("Competitor", 0);
                jo.Add("Product", 0);
                jo.Add("Price", 0);
                jo.Add("BasicDataStatement", 0);
                jo.Add("PolicyStatement", 0);
                jo.Add("ComparisonStatement", 0);

                jo.Add("MarketMap", 0);
                jo.Add("Field", 0);

                jo.Add("QDL", 0);
                jo.Add("QDLStored", 0);
                jo.Add("QDLStatements", 0);

                jo.Add("GXRDB", 0);
                jo.Add("GXRDBStored", 0);
                jo.Add("GXRDBStatements", 0);

                jo.Add("生命之绿", 0);
                jo.Add("生命之绿Stored", 0);
                jo.Add("生命之绿Statements", 0);

                jo.Add("WSCW", 0);
                jo.Add("WSCWStored", 0);
                jo.Add("WSCWStatements", 0);

                jo.Add("BasicData", 0);
                jo.Add("initialdata", 0);
                jo.Add("AddressInfo", 0);
                jo.Add("Message", 0);
                jo.Add("CBDataCache", 0);
                jo.Add("UserLoginInfo", 0);

                //工作周计划
                jo.Add("My", 0);
                jo.Add("LastWeek", 0);
                jo.Add("ThisWeek", 0);
                jo.Add("Lastweekplanreport", 0);//上周周计划完成情况汇总
                jo.Add("Lastweekplansituation", 0);//上周周计划完成情况汇总
                jo.Add("will", 0);
                //工作计划
                jo.Add("WPlan", 0);


                // The caller reads the result from args.Val. Handled stops further processing of
                // R.
                args.Val = jo;
                args.Handled = true;
            }
        }
    }
}
