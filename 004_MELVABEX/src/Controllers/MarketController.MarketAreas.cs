/*
 * Returns every channel area not in the recycle bin, reshaped into JSON by event handlers on
 * SysActionResult. Each ChannelArea entity gets an Id taken from its parent and three flags from
 * the current member's permission checks. Its Parent becomes an object with Id and Name, and its
 * CreateUser becomes an object with Name, FullName and Id. Two small classes carry funnel-stage
 * totals and customer name rows.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using NPOI.SS.UserModel;
using System;
using System.Linq;
using System.Management;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场管理模块
    /// </summary>
    public partial class MarketController : BaseController
    {
        /// <summary>
        ///  市场区域查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("市场区域查询")]
        public ActionResult SelectMarketArea(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            SysActionResult ret = new SysActionResult();
            MemberShip curr = memberShip;
            // Handlers are registered on ret before Data is set, so they are in place whenever ret
            // parses the returned entities.
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>((sender, args) =>
            {
                if (args.PropName == "ChannelArea")
                {
                    ChannelArea ChannelArea = args.Entity as ChannelArea;
                    if (ChannelArea != null)
                    {
                        // The Id written here is the parent area's Id, or an empty string for a
                        // top-level area with no parent.
                        args.JObject.Add("Id", ChannelArea.Parent != null ? ChannelArea.Parent.Id.ToString() : "");
                    }
                    // Each flag holds the current member's HasAuthorize result for one permission
                    // code, checked with AuthCheckBehavior.Return.
                    args.JObject.Add("MarketingRegion", curr.HasAuthorize(2030402L, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("SalesManage", curr.HasAuthorize(2030404L, 0, AuthCheckBehavior.Return));
                    args.JObject.Add("Delete", curr.HasAuthorize(2030403L, 0, AuthCheckBehavior.Return));
                }
            });
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>((sender, args) =>
            {
                JObject userAction = new JObject();
                // Parent always becomes an object with Id and Name, and a top-level area gets
                // empty strings for both, so the shape is the same for every row.
                if (args.PropName == "Parent")
                {
                    ChannelArea parent = args.Val as ChannelArea;
                    if (parent != null)
                    {
                        userAction.Add("Id", parent.Id);
                        userAction.Add("Name", parent.Name);
                    }
                    else
                    {
                        userAction.Add("Id", "");
                        userAction.Add("Name", "");
                    }
                    args.JObject.Add("Parent", userAction);
                    args.Handled = true;
                }

                else if (args.PropName == "CreateUser")
                {
                    User user = args.Val as User;
                    if (user != null)
                    {
                        userAction.Add("Name", user.UserName);
                        userAction.Add("FullName", user.FullName);
                        userAction.Add("Id", user.Id);
                        args.JObject.Add(args.PropName, userAction);
                    }
                    // Handled is set even when the user is null, and in that case nothing is added
                    // for CreateUser.
                    args.Handled = true;
                }

            });
            ret.Result = true;
            // ToList runs the query at this point, leaving out any area whose InRecycleBin is
            // true.
            ret.Data = factory.Create<ChannelArea>().Where(a => !a.InRecycleBin).ToList();
            return ret;
        }
    }

    #region      市场简报
    /// <summary>
    /// 销售员组
    /// </summary>
    public class SalasGroup
    {
        // 漏斗阶段
        public string FollowStageDisplay { get; set; }
        // 漏斗阶段
        public long FollowStage { get; set; }
        // 该阶段销售机会个数
        public int NumOfSells { get; set; }
        // 预计金额
        public decimal ExpectAmount { get; set; }
    }
    #endregion
    #region    客户管理—查看
    /// <summary>
    /// 客户管理—查看
    /// </summary>
    public class CustomerNameList
    {
        /// <summary>
        /// One customer row for the customer view, holding its Id, Name and AddTime.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; }
        public DateTime AddTime { get; set; }
    }
    #endregion
}
