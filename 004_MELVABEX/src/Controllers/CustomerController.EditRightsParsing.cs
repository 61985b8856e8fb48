/*
 * Enriches the JSON for each parsed Customer entity with edit rights and visit-reminder data.
 * Entities that are not customers are ignored. For a customer, the contact list is reduced to the
 * first contact, and two permission flags are chosen from the customer's superior category and the
 * current user's authorizations on the owner. An overdue flag and tip text are then derived from
 * the last visit, a caller-supplied base time and the customer settings. All results are written
 * into args.JObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户相关
    /// </summary>
    public partial class CustomerController : BaseController
    {
        #region 消息编辑处理
        /// <summary>
        /// 编辑客户.
        /// </summary>
        /// <param name="sender">消息发送者.</param>
        /// <param name="args">消息内容参数.</param>
        /// <param name="customerSettings">客户设置.</param>
        /// <param name="visitInterval">回访计算基准时间.</param>
        /// <param name="curr">当前用户.</param>
        private void onParseEntity(object sender, ParseEntityEventArgs args, SettingCustomer customerSettings, DateTime? visitInterval, MemberShip curr)
        {
            // A failed cast gives null, so any non-customer entity returns with its JSON left
            // unchanged.
            var customer = args.Entity as Customer;
            if (customer == null)
            {
                return;
            }

            if (customer.Contacts != null)
            {
                // FirstOrDefault yields null when no contact is flagged IsFirst; the full list is
                // then cleared.
                customer.FirstContacts = customer.Contacts.FirstOrDefault(cc => cc.IsFirst);
                customer.Contacts = null;
            }

            bool editable;
            bool privileged;
            // Each listed category checks its own pair of authorization codes against the owner.
            // The first code grants editing, which an open customer also gets. The second code
            // sets the privileged flag.
            switch (customer.SuperiorCategoryId)
            {
                case 10103L:
                    editable = curr.HasAuthorize(1020203L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020204L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10107L:
                    editable = curr.HasAuthorize(1020103L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020104L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10131L:
                    editable = curr.HasAuthorize(1020303L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020304L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10132L:
                    editable = curr.HasAuthorize(1020403L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020404L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10133L:
                    editable = curr.HasAuthorize(1020503L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020504L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10134L:
                    editable = curr.HasAuthorize(1020603L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020604L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 10135L:
                    editable = curr.HasAuthorize(1020703L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020704L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                case 11170L:
                    //竞争分析
                    editable = curr.HasAuthorize(1020803L, customer.Owner.Value, AuthCheckBehavior.Return) || customer.IsOpen;
                    privileged = curr.HasAuthorize(1020804L, customer.Owner.Value, AuthCheckBehavior.Return);
                    break;
                default:
                    // Any unlisted category falls back to the super-admin flag for both results.
                    editable = curr.IsSuperAdmin || customer.IsOpen;
                    privileged = curr.IsSuperAdmin;
                    break;
            }

            // JObject.Add throws if the property already exists, unlike the indexer assignments
            // below, which overwrite.
            args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), editable);
            args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), privileged);

            // Stays false with no tips when LastVisit is set but FirstSign or visitInterval is
            // missing.
            bool overdue = false;
            var tips = new List<string>(50);
            if (customer.FirstSign.HasValue && customer.LastVisit.HasValue && visitInterval.HasValue)
            {
                // TimeSpan.Days truncates partial days: 10 days 18 hours gives 10, which is
                // overdue with an interval of 10 but not with 11. A last visit later than the base
                // gives a negative count.
                int days = (visitInterval.Value - customer.LastVisit.Value).Days;
                overdue = days >= customerSettings.CustomerVisitInterval.Value;
                tips.Add(string.Format(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(284862), days));

                // A null NoVisitRecoveryDays compares as false, so the recovery tip is skipped.
                if (customerSettings.NoVisitRecoveryDays > 0)
                {
                    // When OwnerTime has no value the last visit is used alone. The later of the
                    // last visit and the owner
                    // assignment time is the base.
                    DateTime recoveryDate = !customer.OwnerTime.HasValue || customer.LastVisit > customer.OwnerTime ? customer.LastVisit.Value : customer.OwnerTime.Value;
                    // With 30 recovery days and an interval of 15, the date falls 45 days after
                    // the chosen base.
                    recoveryDate = recoveryDate.AddDays(customerSettings.NoVisitRecoveryDays.Value + customerSettings.CustomerVisitInterval.Value);
                    // Environment.NewLine is passed as the second format argument after the
                    // formatted date.
                    tips.Add(string.Format(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(284914), recoveryDate.ToString(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(51744)), Environment.NewLine));
                }
            }
            else if (!customer.LastVisit.HasValue)
            {
                // A customer that has never been visited counts as overdue, whether or not
                // FirstSign is set.
                tips.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(285014));
                overdue = true;
            }

            args.JObject[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(285042)] = overdue;
            // Tips are joined with no separator, so any spacing comes from the format strings
            // themselves.
            args.JObject[e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(285064)] = string.Join("", tips);
        }
        #endregion
    }
}
