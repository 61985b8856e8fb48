namespace MELVABEX.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Web.Mvc;
    using MELVABEX.Controllers.Helper;
    using MELVABEX.Models;
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using Spring.Data.NHibernate.Generic;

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
        public ActionResult GetFollowUpDictionary([Inject]ICBCRMQueryFactory factory)
        {
            IQueryable<DictionaryData> firstView = factory.Create<DictionaryData>().Where(a => a.DictionaryId == 100084 && a.Enable == true);
            IQueryable<DictionaryData> singleView = factory.Create<DictionaryData>().Where(a => a.DictionaryId == 100085 && a.Enable == true);
            return ToJson(true, string.Empty, Resource.SearchSuccess, new { firstView, singleView });
        }

        /// <summary>
        /// 新增回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <param name="factory">IQuery接口</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("新增回访关怀", EnumLogType.LogType.INSERT)]
        public ActionResult FollowUpAdd(FollowUp model, [ModelBinder(typeof(MemberShipModelBinder))]MemberShip memberShip, [Inject]ICBCRMQueryFactory factory)
        {
            bool isSuccess;
            string nextReturnContent;
            FollowUp followup;
            isSuccess = memberShip.HasAuthorize(3030002, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                nextReturnContent = model.NextReturnContent;
                model.AddTime = DateTime.Now;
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
                    followup.Status = 1;
                    followup.ChangeVal = 0;
                    followup.AddMan = model.AddMan;
                    followup.AddTime = model.AddTime;
                    factory.Dao.Save(followup, null, string.Empty);
                    factory.Dao.Flush();
                    model.ParentId = followup.Id;
                    model.UpdateAll();
                }
                else
                {
                    model.NextReturnTime = null;
                    model.NextReturnContent = null;
                }

                model.FillBasicInfo(model, memberShip.UserInfo.Id);
                model.SaveOrUpdate();
            }

            return ToJson(isSuccess, isSuccess ? SuccessTip.Resource("AddSuccess", base.Resource) : Resource.AddFail, Resource.AddSuccess, null, null);
        }

        /// <summary>
        /// 编辑回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <returns>JSON</returns>
        [HttpPost]
        [SysLogFilter("编辑回访关怀", EnumLogType.LogType.UPDATE)]
        public ActionResult FollowUpEdit(FollowUp model, [ModelBinder(typeof(MemberShipModelBinder))]MemberShip memberShip)
        {
            var isSuccess = memberShip.HasAuthorize(3030003, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                model.UpdateAll();
                model.SaveOrUpdate();
            }

            return ToJson(isSuccess, isSuccess ? SuccessTip.Resource("EditSuccess", base.Resource) : Resource.EditFail, Resource.AddSuccess);
        }

        /// <summary>
        /// 回访关怀详细
        /// </summary>
        /// <param name="factory">IQuery接口</param>
        /// <param name="id">回访关怀ID</param>
        /// <returns>JSON</returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看回访关怀详情", EnumLogType.LogType.SELECT)]
        public ActionResult FollowUpDetail([Inject]ICBCRMQueryFactory factory, long id)
        {
            var model = factory.Create<FollowUp>().Where(a => a.Id == id).FirstOrDefault();
            if (model != null && model.ParentId.HasValue)
            {
                var parent = factory.Create<FollowUp>().Where(a => a.Id == model.ParentId.Value).FirstOrDefault();
                if (parent != null)
                {
                    model.ServiceResult = parent.ServiceResult;
                }
            }

            if (model != null && model.CustomerId > 0)
            {
                var visit = factory.Create<Customer>().Where(a => a.Id == model.CustomerId).FirstOrDefault();
                model.children = visit.Contacts.ToList();
                for (var i = 0; i < model.children.Count(); i++)
                {
                    model.children[i].FileToken = null;
                    model.children[i].AddMan = null;
                    model.children[i].ShareTo = null;
                }
            }

            return ToJson(true, string.Empty, Resource.SearchSuccess, model, a => a.ForEach(b => b.DataSource = null));
        }

        /// <summary>
        /// 删除回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <param name="id">回访关怀ID</param>
        /// <returns>JSON</returns>
        [IgnoreValidateFilter]
        [SysLogFilter("删除回访关怀", EnumLogType.LogType.DELETE)]
        [HttpPost]
        public ActionResult FollowUpDel(FollowUp model, [ModelBinder(typeof(MemberShipModelBinder))]MemberShip memberShip, long id)
        {
            var isSuccess = memberShip.HasAuthorize(3030004, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                model.Enable = true;
                model.UpdateAll();
                model.CustomerVisitUpdateBySql(null);
            }

            return ToJson(isSuccess, isSuccess ? SuccessTip.Resource("DeleteSuccess", base.Resource) : Resource.DeleteFail, Resource.AddSuccess);
        }

        /// <summary>
        /// 批量删除回访关怀
        /// </summary>
        /// <param name="model">回访关怀实体</param>
        /// <param name="memberShip">用户权限</param>
        /// <param name="deleteIds">需删除的回访关怀ID集</param>
        /// <returns>JSON</returns>
        [IgnoreValidateFilter]
        [SysLogFilter("删除回访关怀", EnumLogType.LogType.DELETE)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult FollowUpDelAll(FollowUp model, [ModelBinder(typeof(MemberShipModelBinder))]MemberShip memberShip, List<long> deleteIds)
        {
            var isSuccess = memberShip.HasAuthorize(3030004, 0, AuthCheckBehavior.Return);
            if (isSuccess)
            {
                if(deleteIds == null || deleteIds.Count == 0)
                {
                    return ToJson(false, Resource.NoSelection, Resource.AddSuccess);
                }
                model.DeleteAll(deleteIds);
            }

            return ToJson(isSuccess, isSuccess ? SuccessTip.Resource("DeleteSuccess", base.Resource) : Resource.DeleteFail, Resource.AddSuccess);
        }
    }
}
