/*
 * Serves the follow-up care screens as JSON endpoints: two filtered dictionary lists, plus adding,
 * editing, viewing and deleting FollowUp records. Each write action first calls HasAuthorize with
 * AuthCheckBehavior.Return and touches data only when that returns true. Before any persistence
 * call, it attaches the factory's repository to the bound model. Adding with IsNextReturn set
 * first saves a separate planned FollowUp and links the new record to it through ParentId. The
 * detail action follows that link back to copy the parent's ServiceResult.
 */
namespace MELVABEX.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Web.Mvc;
    using MELVABEX.Models;
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;

    /// <summary>
    /// 回访关怀控制器
    /// </summary>
    public partial class ServicesController : BaseController
    {
        /// <summary>
        /// 加载分类字典
        /// </summary>
        /// <param name="factory">IQuery接口</param>
        /// <returns>JSON</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetFollowUpDictionary(ICBCRMQueryFactory factory)
        {
            // Both queries stay IQueryable and are not enumerated here, so the DictionaryId and
            // Enable filters run only when ToJson serializes the anonymous object.
            IQueryable<DictionaryData> firstView = factory.Create<DictionaryData>().Where(a => a.DictionaryId == 100084 && a.Enable == true);
            IQueryable<DictionaryData> singleView = factory.Create<DictionaryData>().Where(a => a.DictionaryId == 100085 && a.Enable == true);
            return ToJson(true, string.Empty, "", new { firstView, singleView });
        }

        /// <summary>
        /// 新增回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <param name="factory">IQuery接口</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("新增回访关怀")]
        public ActionResult FollowUpAdd(FollowUp model, [ModelBinder(typeof(MELVABEXMemberShipBinder))]MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            bool isSuccess;
            string nextReturnContent;
            FollowUp followup;
            // With AuthCheckBehavior.Return the check yields a bool; false skips every write below
            // and only the failure message is returned.
            isSuccess = memberShip.HasAuthorize(3030002, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                // The repository has to be attached before Save, UpdateAll or SaveOrUpdate is used
                // on this model.
                model.Repository = factory.Repository;
                // The text is captured before the model's copy is cleared below, so it moves into
                // the planned record's ContactBak instead of staying on this one.
                nextReturnContent = model.NextReturnContent;
                model.AddTime = DateTime.Now;
                // NextReturnTime must hold a value on this path, since reading .Value on an empty
                // nullable throws.
                if (model.IsNextReturn)
                {
                    model.NextReturnContent = null;
                    followup = new FollowUp();
                    followup.ContactBak = nextReturnContent;
                    followup.ServiceResult = string.Empty;
                    followup.ServiceTime = model.NextReturnTime.Value;
                    followup.NextReturnTime = null;
                    followup.CustomerId = model.CustomerId;
                    followup.CustomerType = model.CustomerType;
                    followup.PolicyId = model.PolicyId;
                    followup.PolicyCode = model.PolicyCode;
                    followup.ServiceType = model.ServiceType;
                    followup.ServiceWay = model.ServiceWay;
                    followup.Dealer = model.Dealer;
                    // The planned record gets fixed values: Status 1, Plan true and ChangeVal 0,
                    // with no result and no further next-return time.
                    followup.Status = 1;
                    followup.Plan = true;
                    followup.ChangeVal = 0;
                    followup.AddBy = model.AddBy;
                    followup.AddTime = model.AddTime;
                    factory.Repository.Save(followup, null, string.Empty);
                    // Changes are submitted before followup.Id is read, so the planned record's Id
                    // can be stored as this record's ParentId.
                    factory.Repository.SubmitChange();
                    model.ParentId = followup.Id;
                    model.UpdateAll();
                }
                else
                {
                    // Without a next return, both schedule fields are cleared so nothing the
                    // client posted for them is stored.
                    model.NextReturnTime = null;
                    model.NextReturnContent = null;
                }

                // The current user's Id goes to FillBasicInfo before the record is saved.
                model.FillBasicInfo(model, memberShip.Current.Id);
                model.SaveOrUpdate();
            }

            return ToJson(isSuccess, isSuccess ? "添加成功" : "添加失败", "", null, null);
        }

        /// <summary>
        /// 编辑回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("编辑回访关怀")]
        public ActionResult FollowUpEdit(FollowUp model, [ModelBinder(typeof(MELVABEXMemberShipBinder))]MemberShip memberShip, ICBCRMQueryFactory factory)
        {
            var isSuccess = memberShip.HasAuthorize(3030003, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                model.Repository = factory.Repository;
                // Same order as in add: UpdateAll runs first, then SaveOrUpdate.
                model.UpdateAll();
                model.SaveOrUpdate();
            }

            return ToJson(isSuccess, isSuccess ? "修改成功" : "修改失败", "");
        }

        /// <summary>
        /// 回访关怀详细
        /// </summary>
        /// <param name="factory">IQuery接口</param>
        /// <param name="id">回访关怀ID</param>
        /// <returns>JSON</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看回访关怀详情")]
        public ActionResult FollowUpDetail(ICBCRMQueryFactory factory, long id)
        {
            var model = factory.Create<FollowUp>().Where(a => a.Id == id).FirstOrDefault();
            // The parent's ServiceResult is copied onto the returned object only; nothing is
            // written back to storage here.
            if (model != null && model.ParentId.HasValue)
            {
                var parent = factory.Create<FollowUp>().Where(a => a.Id == model.ParentId.Value).FirstOrDefault();
                if (parent != null)
                {
                    model.ServiceResult = parent.ServiceResult;
                }
            }

            // For a positive CustomerId, the customer's Contacts are appended to children. Each
            // child then has AddBy, Customer and ShareTo set to null, so the JSON carries none of
            // those values.
            if (model != null && model.CustomerId > 0)
            {
                var visit = factory.Create<Customer>().Where(a => a.Id == model.CustomerId).FirstOrDefault();
                model.children.AddRange(visit.Contacts);
                for (var i = 0; i < model.children.Count(); i++)
                {
                    model.children[i].AddBy = null;
                    model.children[i].Customer = null;
                    model.children[i].ShareTo = null;
                }
            }

            // When no record matches id, model is null and the response still reports success with
            // no data.
            return ToJson(true, string.Empty, "", model, AttachAddByParser);
        }

        /// <summary>
        /// 删除回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <param name="id">回访关怀ID</param>
        /// <returns>JSON</returns>
        [IgnoreValidateFilter]
        [SysLogFilter("删除回访关怀")]
        [HttpPost]
        public ActionResult FollowUpDel(FollowUp model, [ModelBinder(typeof(MELVABEXMemberShipBinder))]MemberShip memberShip, long id, ICBCRMQueryFactory factory)
        {
            // Uses the same permission code as the batch delete below.
            var isSuccess = memberShip.HasAuthorize(3030004, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                model.Repository = factory.Repository;
                // Enable is set to true before UpdateAll, and then CustomerVisitUpdateBySql is
                // called with null.
                model.Enable = true;
                model.UpdateAll();
                model.CustomerVisitUpdateBySql(null);
            }

            return ToJson(isSuccess, isSuccess ? "删除成功" : "删除失败", "");
        }

        /// <summary>
        /// 批量删除回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <param name="deleteIds">需删除的回访关怀ID集</param>
        /// <returns>JSON</returns>
        [IgnoreValidateFilter]
        [SysLogFilter("删除回访关怀")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult FollowUpDelAll(FollowUp model, [ModelBinder(typeof(MELVABEXMemberShipBinder))]MemberShip memberShip, List<long> deleteIds, ICBCRMQueryFactory factory)
        {
            var isSuccess = memberShip.HasAuthorize(3030004, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                // This is checked only after the permission check passes. A missing or empty list
                // returns its own message before the repository is touched.
                if(deleteIds == null || deleteIds.Count == 0)
                {
                    return ToJson(false, "请选择要删除的记录", "");
                }
                model.Repository = factory.Repository;
                // The whole id list goes to DeleteAll in a single call.
                model.DeleteAll(deleteIds);
            }

            return ToJson(isSuccess, isSuccess ? "删除成功" : "删除失败", "");
        }
    }
}
