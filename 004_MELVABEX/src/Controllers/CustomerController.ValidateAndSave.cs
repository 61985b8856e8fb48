/*
 * Validates and prepares customer records before they are saved, for both the update path and the
 * create path. DoUpdateCustomer and DoSetCustomer each check permissions, normalise the model,
 * call ExpandoValidate and fill in derived contact name fields. Any MELVABEXException thrown along
 * the way stops the save. The update path hands the prepared model to CustomerUpdateHandler. The
 * create path assigns a sequence code, builds a default contact when none was given, and commits a
 * message flow for the customer and each contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json.Linq;
using NHibernate.Criterion;
using NHibernate.Impl;
using Spring.Context.Support;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Models.Exceptions;
using NHibernate;

using ActiveUp.Net.Mail;
using System.Data;

namespace MELVABEX.Controllers
{
    using System.IO;

    using Brivenex.QDF.IDAL;

    public partial class CustomerController : BaseController
    {
        #region     自定义扩展字段方法

        /// <summary>
        /// 客户资料及扩展字段必填项校验
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExpandoValidate(Customer model)
        {
            // These three core checks run regardless of configuration. The extra-field checks
            // below are skipped when the Customer/ExpandoValidate setting is missing or equals
            // "0".
            if (string.IsNullOrEmpty(model.ContactorName.Trim()))
                throw new MELVABEXException("联系人姓名不能为空！");
            if (!(model.SuperiorCategoryId > 0))
                throw new MELVABEXException("客户大类不能为空！");
            if (!(model.CategoryId > 0))
                throw new MELVABEXException("客户类别不能为空！");

            ICBCRMQueryFactory queryFactory;
            queryFactory = MELVABEXAppContext.GetQueryFactory("commonQueryTemplate");
            SettingConfigs config = new SettingConfigs().GetConfig("Customer", "ExpandoValidate");
            if (config == null)
                return;
            if (config.Value == "0")
                return;
            List<ExpandoFields> list = queryFactory.FindExpandoField("Customer", true).ToList();
            // cachedPhoneFieldPredicate is filled on first use, so later calls reuse the same
            // delegate to isPhoneField.
            if (cachedPhoneFieldPredicate == null)
                cachedPhoneFieldPredicate = isPhoneField;
            ExpandoFields phoneField = list.FirstOrDefault(cachedPhoneFieldPredicate);
            // When Expandos is null the method returns here, so neither the phone format check nor
            // the required extra-field checks run.
            if (model.Expandos == null)
                return;
            // The phone field is checked by format against model.CompanyTel1, not by its extra-field
            // value. It is then removed from the list so the loop below does not check it again as
            // empty.
            if (phoneField != null)
            {
                if (phoneField.IsRequire && !ValidateHelper.IsTelephone(model.CompanyTel1) && !ValidateHelper.IsMobile(model.CompanyTel1))
                    throw new MELVABEXException("联系电话格式不正确！");
                list.Remove(phoneField);
            }
            // These four names are skipped in the loop when the field is marked inner, so they are
            // never reported as missing even if required.
            string[] fields= new string[4];
            fields[0] = "createdOn";//开发评估日期
            fields[1] = "expandoCustomerName";//姓名
            fields[2] = "post";//职务
            fields[3] = "email";//邮箱
            // Only keys present in Expandos are checked, so a required field whose key is absent
            // from the dictionary passes. A key with no matching field definition is ignored.
            foreach (var kv in model.Expandos)
            {
                ExpandoFields item = list.Where(a => a.Name == kv.Key).FirstOrDefault();
                if (item == null)
                    continue;
                else if (item.IsInner && fields.Contains(item.Name))
                    continue;
                else if (item.IsRequire && string.IsNullOrEmpty(kv.Value))
                    throw new MELVABEXException(item.Name + "不能为空！");
            }
        }
        #endregion

        /// <summary>
        /// Checks that the user may edit this customer, normalises placeholder selections,
        /// validates, fills contact defaults, then passes the model to CustomerUpdateHandler. Every
        /// check throws before the handler runs, so a failed check saves nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoUpdateCustomer(Customer model,                              
                             long resourceId,
                              MemberShip memberShip)
        {
            bool authResult = authCustomerEntity (model, memberShip);

            if (authResult == false)
            {
                throw new MELVABEXException("没有操作客户的权限。");
            }

            // A list holding a single 0 is treated as nothing selected and emptied. For example,
            // ServerLabel [0] becomes [], while [0, 5] is left as it is.
            if (model.ServerLabel.Count == 1)
            {
                long serverLabel = model.ServerLabel[0];
                if (serverLabel.Equals(0))
                {
                    model.ServerLabel.Clear();
                }
            }

            // Same single-zero rule as ServerLabel above.
            if (model.ShareTo.Count == 1)
            {
                long shareToChange = model.ShareTo[0];
                if (shareToChange.Equals(0))
                {
                    model.ShareTo.Clear();
                }
            }

            // The owner-level authorization is required only when IsOwnerChanged reports no
            // change, and Owner must have a value on that path.
            if (!IsOwnerChanged(model))
            {
                memberShip.HasAuthorize(resourceId, model.Owner.Value, AuthCheckBehavior.ThrowException);
            }

            if (!model.LastEditer.HasValue)
            {
                model.LastEditer = memberShip.Current.Id;
            }
            ExpandoValidate(model);

            if (model.Contacts != null && model.Contacts.Count > 0)
                foreach (Contacts item in model.Contacts)
                {
                    if (!item.Belong.HasValue)
                    {
                        item.Belong = model.Owner;
                    }

                    // For a contact without FirstName but with a Name, the first character of Name
                    // becomes FirstName and its spelling letter becomes FirstNameLetter. For
                    // example, Name "ABC" gives FirstName "A".
                    if (!string.IsNullOrEmpty(item.FirstName) || string.IsNullOrEmpty(item.Name))
                        continue;

                    item.FirstName = item.Name.Substring(0, 1);
                    item.FirstNameLetter = MELVABEX.Utility.GetFirstChineseSpell.Get(item.FirstName);
                }

            CustomerUpdateHandler(model);
        }

        /// <summary>
        /// Create path: authorizes against owner 0, takes the department from the current user's
        /// group, validates, draws a new code from noSeqGenerator, then sets up contacts and queues
        /// messages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoSetCustomer(Customer model,                              
                             MemberShip curr,                             
                             ISeqGenerator noSeqGenerator,
                             long resourceId)
        {
            curr.HasAuthorize(resourceId, 0, AuthCheckBehavior.ThrowException);
            if (curr.Current.Group != null)
            {
                model.DepartmentId = curr.Current.Group.Id;
            }
            ExpandoValidate(model);

            var noSeq = noSeqGenerator.Generator((uint)1).ToString();
            model.Code = noSeq;

            var typeValue = model.Type;
            // A default contact is built whenever Contacts is null or empty, whatever Type is.
            if ((typeValue != 1 && model.Contacts == null) || model.Contacts == null || model.Contacts.Count == 0)
            {
                // ExpandoValidate has already rejected an empty trimmed ContactorName, so the name
                // has at least one character for Substring(0, 1). Longer names are cut to six
                // characters, e.g. "ABCDEFGH" becomes "ABCDEF".
                var contactName = model.ContactorName.Trim();
                if (contactName.Length > 6)
                    contactName = contactName.Substring(0, 6);
                model.Contacts = new List<Contacts>();
                var nc = new Contacts();
                nc.Id = 0;
                nc.Name = contactName;
                nc.FirstName = contactName.Substring(0, 1);
                nc.FirstNameLetter = MELVABEX.Utility.GetFirstChineseSpell.Get(contactName);
                nc.IsFirst = true;
                nc.Belong = model.Owner;
                nc.OfficeTel = model.CompanyTel1;
                nc.IsDecisionMaker = model.IsDecisionMaker;
                nc.ContactRoleId = model.ContactRole_cus;
                nc.Sex = 0;
                nc.AppellationId = 10040;
                nc.Email = model.Email;
                nc.IdCardType = 10049;
                nc.AddTime = DateTime.Now;
                nc.AddBy = curr.Current;
                model.Contacts.Add(nc);
            }

            foreach (Contacts item in model.Contacts)
            {
                if (!item.Belong.HasValue)
                    item.Belong = model.Owner;
                // New first contacts get role 10046 here. This replaces the ContactRole_cus value
                // copied into a generated default contact, since that contact has Id 0 and IsFirst
                // set.
                if (item.Id < 1 && item.IsFirst)
                    item.ContactRoleId = 10046;
                if (!string.IsNullOrEmpty(item.FirstName) || string.IsNullOrEmpty(item.Name))
                    continue;
                item.FirstName = item.Name.Substring(0, 1);
                item.FirstNameLetter = MELVABEX.Utility.GetFirstChineseSpell.Get(item.FirstName);
            }

            // OwnerFrom and Parent are reset whatever the request sent, so a new customer starts
            // with the default owner source and no parent.
            model.OwnerFrom = default(CustomerOwnerFrom);
            model.Parent = null;

            // Messages are queued only after the contact list is final, customer first and then
            // each contact, and nothing is sent until Commit.
            MessageFlow customerFlow = MessageFlow.CreateModel(curr.Current, model, "新建客户");
            model.FlowQueue.Add(customerFlow, null, "");
            foreach (Contacts item in model.Contacts)
            {
                MessageFlow contactFlow = MessageFlow.CreateModel(curr.Current, item, "新建客户");
                model.FlowQueue.Add(contactFlow, null, "");
            }
            model.FlowQueue.Commit();
        }

    }
}
