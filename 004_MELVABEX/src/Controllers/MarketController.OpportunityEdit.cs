/*
 * Handles sales-opportunity edits and deletes, returns the JSON dictionaries that opportunity
 * forms use, and adds comments to documentary offers. Every write action first checks the caller's
 * permission code and returns a JSON failure with a no-permission message if it fails. After an
 * opportunity is updated or deleted, updateSalesCount is called for the opportunity's market
 * activity. Writes go through factory.Repository, and SubmitChange is called at the end of a
 * successful path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using NHibernate.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场营销模块
    /// </summary>
    public partial class MarketController : BaseController
    {
        #region 销售机会
        /// <summary>
        /// 编辑销售机会
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("编辑销售机会")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SalesOpportunitiesUpdate(ICBCRMQueryFactory factory, SalesOpportunities model, MemberShip curr, long id)
        {
            // The action code differs per operation; on failure nothing is written.
            if (curr.HasAuthorize(2020403L, 0L, AuthCheckBehavior.Return))
            {
                model.Update();
                Customer so = null;
                // A customer is looked up only when the opportunity's State equals 10301;
                // customers in the recycle bin are excluded.
                if (model.State == 10301L)
                {
                    so = factory.Create<Customer>(false).Where(v => v.InRecycleBin == false && v.Id == model.Customer).FirstOrDefault();
                }
                // so stays null if the state differs or no live customer matches, and then the
                // customer's stage is left as it is.
                if (null != so)
                {
                    so.StageId = 10053L;
                    // SubmitChange is called right after this single customer update, before
                    // updateSalesCount runs.
                    factory.Repository.Update(so, "", null);
                    factory.Repository.SubmitChange();
                }
                // Runs after the opportunity update so that the activity's sales count is computed
                // for the activity the model now references.
                updateSalesCount(factory, model.MarketActivity, true);
                return ToJson(true, "", null);
            }
            else
            {
                return ToJson(false, "无权限");
            }
        }

        /// <summary>
        /// 删除销售机会
        /// </summary>
        [HttpPost]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("删除销售机会")]
        [IgnoreValidateFilter]
        public ActionResult SalesOpportunitiesDel(ICBCRMQueryFactory factory, SalesOpportunities model, MemberShip curr, long id)
        {
            if (curr.HasAuthorize(2020404L, 0L, AuthCheckBehavior.Return))
            {
                // Delete comes before the recount, the same order as in SalesOpportunitiesUpdate.
                model.Delete();
                updateSalesCount(factory, model.MarketActivity, true);
                return ToJson(true, "", null);
            }
            else
            {
                return ToJson(false, "无权限");
            }
        }
        #endregion
        
        /// <summary>
        /// 销售机会字典
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetSalesOpportunitiesDictionary(ICBCRMQueryFactory factory)
        {
            // Each list is fetched by its own dictionary code. For example, 100052 fills
            // PaymentWay.
            var eventProcess = GetDictionaryList(100012L, factory);
            var plannedStatus = GetDictionaryList(100051L, factory);
            var paymentWay = GetDictionaryList(100052L, factory);
            var planStatus = GetDictionaryList(100053L, factory);
            var Base = new
            {
                EventProcess = eventProcess,
                PlannedStatus = plannedStatus,
                PaymentWay=paymentWay,
                PlanStatus = planStatus
            };
            // The four lists are returned as the fourth argument of ToJson in one anonymous
            // object.
            return ToJson(true, "",null,Base);
        }

        #region 合同相关联的跟踪对象
        /// <summary>
        /// 新增跟单报价评论
        /// </summary>
        [SysLogFilter("新增跟单报价评论")]
        [ValidateInput(false)]
        [HttpPost]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult CommentAdd(ICBCRMQueryFactory factory, Comment model, MemberShip curr)
        {
            if (curr.HasAuthorize(2020503L, 0L, AuthCheckBehavior.Return))
            {
                DocumentaryOffer dmodel=null;
                long did = model.ObjectId;

                // An ObjectId of zero or less skips the query, so dmodel stays null and the
                // request is rejected below.
                if (did > 0)
                {
                    dmodel = factory.Query<DocumentaryOffer>(false).FirstOrDefault(v => v.Id == did);
                }
                if (dmodel == null)
                {
                    return ToJson(false, "评论对象错误");
                }
                // The offer's comment counter is incremented in memory and queued for update
                // before the comment itself is saved.
                dmodel.CommentCount += 1;
                factory.Repository.Update(dmodel, null, null);

                model.CommentCreator = curr.Current.Id;
                model.CommentCreatorName = curr.Current.FullName;
                model.CommentDate = DateTime.Now;
                // Comments created here are always top-level and never replies.
                model.ParentComment = null;

                long? duid = dmodel.DocumentaryEmployee;
                long userid = curr.Current.Id;
                User currUser;
                // The current user object is reused when it is the offer's documentary employee;
                // otherwise that employee is loaded by id.
                if (duid == userid)
                {
                    currUser = curr.Current;
                }
                else
                {
                    currUser = factory.Query<User>(false).FirstOrDefault(v => v.Id == duid);
                }
                Customer customer = null;
                if (dmodel.Customer != null)
                {
                    customer = factory.Query<Customer>(false).FirstOrDefault(v => v.Id == dmodel.Customer.Id);
                }
                // One message is built from the current user and the offer.
                var sendids = new List<MessageFlow> { MessageFlow.CreateModel(curr.Current, dmodel, "新增合同条款明细评论") };
                factory.Repository.Save(model);
                sendids.ForEach(m => factory.Repository.Save(m));
                // A single SubmitChange follows the offer update, the comment save and the message
                // saves.
                factory.Repository.SubmitChange();
                return ToJson(true, "", null);
            }
            else
            {
                return ToJson(false, "无权限");
            }
        }
        #endregion
    }
}
