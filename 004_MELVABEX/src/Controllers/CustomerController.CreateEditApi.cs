/*
 * Handles the HTTP POST actions that create and edit customers, partners, channel agents,
 * suppliers, media resources and competitors. Each create action chooses a numeric storage type id
 * and passes it, with the bound model, to DoSetCustomer. Each edit action does the same through
 * DoUpdateCustomer. The two customer actions derive the id from SuperiorCategoryId through a
 * switch and reject unknown categories, while the other actions pass a fixed id. After the helper
 * returns, some actions call NHibernateLib.NotifyPropertyChanged, and every action answers with a
 * JSON result whose message comes from EncryptedStrings.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Ionic.Zip;
using NHibernate;
using Spring.Data.NHibernate.Support;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Web.Mvc;
using System.Collections;
using System.Runtime.CompilerServices;
namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        #region [API#04]【新增客户】

        /// <summary>
        /// 添加基本信息
        /// </summary>
        /// <param name="model"></param>

        [HttpPost]
        [SysLogFilter("新增客户")]
        [ValidateInput(false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SetCustomer(Customer model, ICBCRMQueryFactory factory, MemberShip curr, ISeqGenerator noSeqGenerator)
        {
            // Starts at 0 but is always overwritten, because every path through the switch either
            // assigns a case value or throws.
            long storageTypeId = 0;
            // Rejects a missing category before the switch, so a null id gets the generic
            // parameter error rather than the unsupported-category message.
            if (model.SuperiorCategoryId == null)
            {
                throw new MELVABEXException("参数错误！");
            }
            // Maps the category to the storage type id used for creation. For example, 10131
            // yields 1020302, and both 10103 and 10107 yield 1020102. Every id in this switch ends
            // in 02, while the edit switch below uses ids ending in 03.
            switch (model.SuperiorCategoryId)
            {
                case 10103:
                    storageTypeId = 1020102;
                    break;
                case 10107:
                    storageTypeId = 1020102;
                    break;
                case 10131:
                    storageTypeId = 1020302;
                    break;
                case 10132:
                    storageTypeId = 1020402;
                    break;
                case 10133:
                    storageTypeId = 1020502;
                    break;
                case 10134:
                    storageTypeId = 1020602;
                    break;
                case 10135:
                    storageTypeId = 1020702;
                    break;
                case 11170:
                    storageTypeId = 1020802;
                    break;
                default:
                    // Any category outside the eight cases stops the request here, so
                    // DoSetCustomer is never reached for it.
                    throw new MELVABEXException("［" + model.SuperiorCategoryId.ToString() + "］	系统级别不支持添加此客户");
            }
            // The storage type id chosen above is the only per-category input the helper receives;
            // the model, current member and sequence generator are passed on as bound.
            DoSetCustomer(model, curr, noSeqGenerator, storageTypeId);
            // Only categories 10103 and 10107 map to 1020102 and reach this call. It passes null
            // as the type name and -999 as the id, whereas the edit path passes the model's type
            // name and the request id.
            if (storageTypeId == 1020102)
            {
                NHibernateLib.NotifyPropertyChanged(null, -999, this.GetType(), null, null);
            }
            // model.Id is read after DoSetCustomer returns, so the response carries whatever id
            // the model holds at that point.
            return ToJson2(true, EncryptedStrings.Get(36262), "", model.Id);
        }

        /// <summary>
        /// 添加基本信息
        /// </summary>
        /// <param name="model"></param>

        [HttpPost]
        [SysLogFilter("新增合作伙伴")]
        [ValidateInput(false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SetCollaborate(Customer model, MemberShip curr, ISeqGenerator noSeqGenerator, IList<ExpandoFieldValue> expandoFieldValue)
        {
            // Uses the fixed id 1020302, the value SetCustomer picks for category 10131, so no
            // category check runs here.
            DoSetCustomer(model, curr, noSeqGenerator, 1020302);
            return ToJson2(true, EncryptedStrings.Get(36278), "", model.Id);
        }

        /// <summary>
        /// 添加基本信息
        /// </summary>
        /// <param name="model"></param>
        [HttpPost]
        [SysLogFilter("新增渠道代理商")]
        [ValidateInput(false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SetChannel(ChannelAgent model, MemberShip curr, ISeqGenerator noSeqGenerator, IList<ExpandoFieldValue> expandoFieldValue)
        {
            // Fixed id 1020402 matches what SetCustomer derives for category 10132.
            DoSetCustomer(model, curr, noSeqGenerator, 1020402);
            return ToJson2(true, EncryptedStrings.Get(36298), "", model.Id);
        }

        /// <summary>
        /// 添加基本信息
        /// </summary>
        /// <param name="model"></param>
        [HttpPost]
        [SysLogFilter("新增供应商")]
        [ValidateInput(false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SetSupply(Supply model, MemberShip curr, ISeqGenerator noSeqGenerator, IList<ExpandoFieldValue> expandoFieldValue)
        {
            // Fixed id 1020502 matches SetCustomer's value for category 10133.
            DoSetCustomer(model, curr, noSeqGenerator, 1020502);
            return ToJson2(true, EncryptedStrings.Get(36320), "", model.Id);
        }

        /// <summary>
        /// 添加基本信息
        /// </summary>
        /// <param name="model"></param>
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增媒体资源")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SetAdvertising(MediaResources model, MemberShip curr, ISeqGenerator noSeqGenerator, IList<ExpandoFieldValue> expandoFieldValue)
        {
            // Passes 1020502, the same id as SetSupply, so the two actions differ only in model
            // type and response message.
            DoSetCustomer(model, curr, noSeqGenerator, 1020502);
            return ToJson2(true, EncryptedStrings.Get(36338), "", model.Id);
        }

        /// <summary>
        /// 添加基本信息
        /// </summary>
        /// <param name="model"></param>
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增竞争对手")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SetCompetitor(Competitor model, MemberShip curr, ISeqGenerator noSeqGenerator, IList<ExpandoFieldValue> expandoFieldValue)
        {
            // Fixed id 1020702 matches SetCustomer's value for category 10135.
            DoSetCustomer(model, curr, noSeqGenerator, 1020702);
            return ToJson2(true, EncryptedStrings.Get(36358), "", model.Id);
        }
        #endregion

        #region [API#03]【编辑客户】
        /// <summary>
        /// 编辑客户
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [IgnoreTypeValidate("Contacts")]
        [ValidateInput(false)]
        [SysLogFilter("编辑客户信息")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UpdateCustomer(Customer model, MemberShip memberShip, long id)
        {
            // As in SetCustomer, every path through the switch either assigns this value or
            // throws.
            long storageTypeId = 0;
            if (model.SuperiorCategoryId == null)
            {
                throw new MELVABEXException("参数错误！");
            }
            // Edit-side mapping. Here 10103 and 10107 give different ids, 1020203 and 1020103, and
            // the other categories follow the create switch with 03 in place of 02; for example,
            // 10132 yields 1020403.
            switch (model.SuperiorCategoryId)
            {
                case 10103:
                    storageTypeId = 1020203;
                    break;
                case 10107:
                    storageTypeId = 1020103;
                    break;
                case 10131:
                    storageTypeId = 1020303;
                    break;
                case 10132:
                    storageTypeId = 1020403;
                    break;
                case 10133:
                    storageTypeId = 1020503;
                    break;
                case 10134:
                    storageTypeId = 1020603;
                    break;
                case 10135:
                    storageTypeId = 1020703;
                    break;
                case 11170:
                    storageTypeId = 1020803;
                    break;
                default:
                    // Uses the same wording as SetCustomer, so an unsupported category reports the
                    // same message on edit as on creation.
                    throw new MELVABEXException("［" + model.SuperiorCategoryId.ToString() + "］	系统级别不支持添加此客户");
            }
            DoUpdateCustomer(model, storageTypeId, memberShip);
            // Runs for every supported category once DoUpdateCustomer returns. It passes the
            // runtime type name of the bound model and the id argument from the request, not
            // model.Id.
            NHibernateLib.NotifyPropertyChanged(model.GetType().Name, id, this.GetType(), null, null);
            // Responds with null as the data value, so the caller gets no id back from this edit.
            return ToJson(true, EncryptedStrings.Get(36378), "", null);
        }
        /// <summary>
        /// 编辑合作伙伴
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [IgnoreTypeValidate("Contacts")]
        [SysLogFilter("编辑合作伙伴")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UpdateCollaborate(Customer model, MemberShip memberShip)
        {
            // Fixed id 1020303 is the edit counterpart of SetCollaborate's 1020302, and unlike
            // UpdateCustomer no notification follows this update.
            DoUpdateCustomer(model, 1020303, memberShip);
            return ToJson(true, EncryptedStrings.Get(36394), "", null);
        }

        /// <summary>
        /// 编辑渠道代理商
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [IgnoreTypeValidate("Contacts")]
        [ValidateInput(false)]
        [SysLogFilter("编辑渠道代理商")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UpdateChannel(ChannelAgent model, MemberShip memberShip)
        {
            // 1020403 matches UpdateCustomer's value for category 10132.
            DoUpdateCustomer(model, 1020403, memberShip);
            return ToJson(true, EncryptedStrings.Get(36414), "", null);
        }

        /// <summary>
        /// 编辑供应商
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑供应商")]
        [ValidateInput(false)]
        [IgnoreTypeValidate("Contacts")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UpdateSupply(Supply model, MemberShip memberShip)
        {
            // 1020503 matches UpdateCustomer's value for category 10133 and is also used by
            // UpdateAdvertising.
            DoUpdateCustomer(model, 1020503, memberShip);
            return ToJson(true, EncryptedStrings.Get(36436), "", null);
        }

        /// <summary>
        /// 编辑媒体资源
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [IgnoreTypeValidate("Contacts")]
        [SysLogFilter("编辑媒体资源")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UpdateAdvertising(MediaResources model, MemberShip memberShip)
        {
            // Same storage type id as UpdateSupply; only the model type and message differ.
            DoUpdateCustomer(model, 1020503, memberShip);
            return ToJson(true, EncryptedStrings.Get(36454), "", null);
        }

        /// <summary>
        /// 编辑竞争对手
        /// </summary>
        /// <param name="model"></param>
        /// <param name="curr"></param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [IgnoreTypeValidate("Contacts")]
        [SysLogFilter("编辑竞争对手")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult UpdateCompetitor(Competitor model, MemberShip curr, ISeqGenerator noSeqGenerator)
        {
            // 1020703 matches UpdateCustomer's value for category 10135; only the model, this id
            // and the current member are passed on.
            DoUpdateCustomer(model, 1020703, curr);
            // Unlike the other edit actions, this one returns model.Id as the data value, read
            // after DoUpdateCustomer returns.
            return ToJson(true, EncryptedStrings.Get(36474), "", model.Id);
        }
        #endregion
    }
}
