/*
 * Adds per-customer permission flags and visit reminders to the mobile JSON output, and handles
 * single properties while an entity is parsed. OnParseProp gets each property event, turns an
 * ActivityList contact into name and phone fields, marks names in parentNameList as handled, and
 * then hands every event to an OnParseCustomer overload. OnParseCustomer checks the current
 * member's authorization against the customer's owner to set view and edit flags. It then compares
 * the last visit with a reference date and the customer settings to build a no-visit flag and
 * reminder text. Both methods write into the event's JObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using Newtonsoft.Json;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 移动端控制器
    /// </summary>
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// 获取客户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="us"></param>
        /// <param name="parents"></param>
        /// <param name="dicts"></param>
        /// <param name="customerSettings"></param>
        /// <param name="visitInterval"></param>
        /// <param name="curr"></param>
        private void OnParseCustomer(object sender, ParseEntityEventArgs args, List<User> us, List<Customer> parents, dynamic dicts, SettingCustomer customerSettings, DateTime? visitInterval, MemberShip curr)
        {
            // Events that carry any other entity type are ignored.
            Customer c = args.Entity as Customer;
            if (c == null)
                return;

            //清空联系人
            c.Contacts = null;
            bool canView = false;
            bool hasViewedit = false;

            //按客户分类判断查看与编辑权限
            switch (c.SuperiorCategoryId)
            {
                // Each listed superior category has its own pair of permission codes, one for
                // viewing and one for editing, and both are checked against the customer's owner.
                case 10103:
                    // An open customer can be viewed without the permission, but editing still
                    // needs it.
                    canView = curr.HasAuthorize(1020203L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020204L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10107:
                    canView = curr.HasAuthorize(1020103L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020104L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10131:
                    canView = curr.HasAuthorize(1020303L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020304L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10132:
                    canView = curr.HasAuthorize(1020403L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020404L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10133:
                    canView = curr.HasAuthorize(1020503L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020504L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10134:
                    canView = curr.HasAuthorize(1020603L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020604L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10135:
                    canView = curr.HasAuthorize(1020703L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020704L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 11170:
                    canView = curr.HasAuthorize(1020803L, c.Owner.Value, AuthCheckBehavior.Return) || c.IsOpen;
                    hasViewedit = curr.HasAuthorize(1020804L, c.Owner.Value, AuthCheckBehavior.Return);
                    break;
                // For any category not listed, only a super admin may edit, and others may view
                // only open customers.
                default:
                    canView = curr.IsSuperAdmin || c.IsOpen;
                    hasViewedit = curr.IsSuperAdmin;
                    break;
            }

            // JObject.Add throws if the property already exists, so these names must not have been
            // written earlier in the parse.
            args.JObject.Add(MobileConstant.PROP_CANVIEWOWNER, (JToken)canView);
            args.JObject.Add(MobileConstant.PROP_HASVIEWEDIT, (JToken)hasViewedit);

            bool noVisit = false;
            List<string> l = new List<string>(50);

            // visitInterval is used as the reference date here. If LastVisit exists but FirstSign
            // or the reference date is missing, neither branch runs: noVisit stays false and no
            // reminder is added.
            if (c.FirstSign.HasValue && c.LastVisit.HasValue && visitInterval.HasValue)
            {
                TimeSpan ts = visitInterval.Value - c.LastVisit.Value;
                // TimeSpan.Days counts whole days only. For example, with an interval setting of
                // 30 and a last visit 10.5 days before the reference date, days is 10, noVisit is
                // false and the message asks for a visit within 20 days.
                int days = ts.Days;
                noVisit = days >= customerSettings.CustomerVisitInterval.Value;

                l.Add(string.Format("请于 {0} 天内进行一次拜访.", customerSettings.CustomerVisitInterval.Value - days));

                //挽回天数设置
                if (customerSettings.NoVisitRecoveryDays.HasValue && customerSettings.NoVisitRecoveryDays > 0)
                {
                    //最近一次访问时间
                    DateTime lastvisit;

                    // With no OwnerTime the last visit is the base.
                    if (!c.OwnerTime.HasValue || c.LastVisit > c.OwnerTime)
                        lastvisit = c.LastVisit.Value;
                    else     //如果最近一次拜访时间不晚于负责时间，按负责时间计算
                        lastvisit = c.OwnerTime.Value;

                    // The date is the base date plus the recovery days plus the visit interval.
                    // For example, base day D with 7 recovery days and a 30-day interval gives
                    // D+37.
                    lastvisit = lastvisit.AddDays(customerSettings.NoVisitRecoveryDays.Value + customerSettings.CustomerVisitInterval.Value);

                    l.Add(string.Format("最近一次沟通时间: {0}{1}", lastvisit.ToString("yyyy-MM-dd"), Environment.NewLine));
                }
            }
            else if (!c.LastVisit.HasValue)
            {
                // A customer who has never been visited is always flagged as not visited.
                l.Add("尚未进行拜访");
                noVisit = true;
            }

            // Indexer assignment overwrites any existing value, unlike the Add calls above.
            args.JObject[MobileConstant.PROP_NOVISIT] = (JToken)noVisit;
            // The messages are joined with no separator, and only the recovery-date message ends
            // in a newline.
            args.JObject["UnHandleList"] = (JToken)string.Join("", l);
        }

        /// <summary>
        /// 获取联系人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="us"></param>
        /// <param name="parents"></param>
        /// <param name="dicts"></param>
        /// <param name="parentNameList"></param>
        private void OnParseProp(object sender, ParsePropEventArgs args, List<User> us, List<Customer> parents, dynamic dicts, List<string> parentNameList)
        {
            // Handled is set for ActivityList even when the value is not a Contacts, and in that
            // case nothing is written.
            if (args.PropName.Equals("ActivityList"))
            {
                Contacts c = args.Val as Contacts;
                if (c != null)
                {
                    JObject o = new JObject();
                    o.Add("ObjName", (JToken)c.Name);
                    // A null or empty phone number becomes an empty string, so both phone fields
                    // are always present.
                    o.Add("objTelPhone", (JToken)(!string.IsNullOrEmpty(c.MobileNumber1) ? c.MobileNumber1 : ""));
                    o.Add("objOfficeTel", (JToken)(!string.IsNullOrEmpty(c.OfficeTel) ? c.OfficeTel : ""));
                    args.JObject.Add(args.PropName, (JToken)o);
                }
                args.Handled = true;
            }

            // Names in parentNameList are marked handled without any output being written here.
            if (parentNameList.Contains(args.PropName))
            {
                args.Handled = true;
            }

            // This runs for every property, including those already marked handled above.
            OnParseCustomer(sender, args, dicts, us, parents);
        }
    }
}
