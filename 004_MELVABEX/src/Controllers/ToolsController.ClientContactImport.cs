/*
 * Imports customer rows with their contacts through two handlers attached to setParams, then
 * returns the imported ids, any row errors and a count message as JSON. The fill handler gives
 * each customer a single new first contact and marks the customer as manually added and
 * person-owned by the current member, with current timestamps. The check handler trims names,
 * collects row errors and marks rows without a customer name as ignored. Both handlers write into
 * local lists that the final JSON result reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MELVABEX.Models;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Utility;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 导入客户联系人
    /// </summary>
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// 导入联系人
        /// </summary>
        [Description("导入联系人")]
        public ActionResult ImportClientAndContacts(SetParams setParams, MemberShip memberShip)
        {
            int total;

            // Replaces any existing Contacts list with one new contact, which is the contact the
            // check handler later reads through First().
            setParams.SetCustomColumnValue += delegate(object sender, SetArgs arg)
            {
                //第一个联系人 要同步到基础表里面去
                Customer customer = (Customer)sender;
                Contacts contact = new Contacts();
                contact.IsFirst = true;
                customer.OwnerFrom = CustomerOwnerFrom.MANUAL;
                contact.AddBy = memberShip.Current;
                customer.AddBy = memberShip.Current;
                customer.AddTime = DateTime.Now;
                customer.OwnerType = Customer.PERSONOWNERTYPE;
                customer.OwnerTime = DateTime.Now;
                customer.IwCountTime = DateTime.Now;
                customer.Contacts = new List<Contacts>() { contact };
                //Customer为人员类型(私海)
                contact.Belong = memberShip.Current.Id;
                // Keeps an already assigned FirstContacts and only falls back to the new contact
                // when none is set.
                if (customer.FirstContacts == null)
                {
                    customer.FirstContacts = contact;
                }
            };
            //客户信息导入验证
            HashSet<string> keys = new HashSet<string>();
            List<string> errors = new List<string>();
            setParams.CheckValidity += delegate(object sender, SetArgs args)
            {
                Customer customer = (Customer)sender;
                Contacts contact = customer.Contacts.First();
                if (contact.Name != null)
                {
                    contact.Name = contact.Name.Trim();
                }
                // Ignore starts true so the early return below leaves the row skipped; a missing
                // contact name or role only adds an error and does not skip the row.
                args.Ignore = true;
                if (string.IsNullOrEmpty(contact.Name))
                {
                    // RowIndex is zero-based, so index 0 is reported as row 1.
                    errors.Add(string.Format(Resources.Manage.Client.Client.Batchsetterr, args.RowIndex + 1));
                }
                if (contact.ContactRoleId == null)
                {
                    errors.Add(string.Format(Resources.Manage.Client.Client.Batchsnerr, args.RowIndex + 1));
                }
                if (string.IsNullOrWhiteSpace(customer.Name))
                {
                    errors.Add(string.Format(Resources.Manage.Client.Client.Batchset, args.RowIndex + 1));
                    return;
                }
                args.Ignore = false;
                customer.Name = customer.Name.Trim();
                //拼音简称
                customer.FirstName = customer.Name[0].ToString();
                customer.FirstNameLetter = MELVABEX.Utility.GetFirstChineseSpell.getSpell2(customer.FirstName);
                //记录客户的姓名
                keys.Add(customer.Name);
            };

            // Arguments run left to right, so CompanyImports fills total before message formats
            // it.
            return ToJson(data: new {
                    ids = memberShip.Current.CompanyImports<Customer>(setParams.Get(),out total),
                    errors = errors
                },
                message: string.Format(Resources.Manage.Tools.Client.tip, total), result: true
            );
        }
    }
}
