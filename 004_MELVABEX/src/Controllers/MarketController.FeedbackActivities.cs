/*
 * Handles posted add, edit and delete requests for market feedback and market activities, plus a
 * helper that recounts an activity's sales opportunities. Each action passes its own permission
 * code to the current member's HasAuthorize. It runs the model's Save, Update or Delete only when
 * that check passes. It then answers with ToJson, carrying the check result and either a success
 * message or NOAUTHMESSAGE. The helper works through a query factory and can leave committing to
 * its caller.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Models;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using Spring.Context.Support;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场部
    /// </summary>
    public partial class MarketController : BaseController
    {
        [SysLogFilter("新增市场反馈")]
        [HttpPost]
        [ValidateInput(false)] 
        public ActionResult ProbeFeedbackAdd(MarketProbeFeedback model, MemberShip curr)
        {
            // Every action below follows this shape: a failed check skips persistence entirely but
            // still returns a JSON reply with the flag false.
            bool hasAuth = curr.HasAuthorize(2020202L, 0L, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                // Save is passed null here, while Update and Delete in the other actions take no
                // arguments.
                model.Save(null);
            }

            return ToJson(hasAuth, hasAuth ? "操作成功" : NOAUTHMESSAGE,
                "", null, null);
        }

        [SysLogFilter("编辑市场反馈")]
        [HttpPost] [ValidateInput(false)]
        public ActionResult ProbeFeedbackUpdate(MarketProbeFeedback model, MemberShip curr, long id)
        {
            bool hasAuth = curr.HasAuthorize(2020203L, 0L, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                model.Update();
            }


            return ToJson(hasAuth, hasAuth ? "操作成功" : NOAUTHMESSAGE,
                "", null, null);
        }

        [SysLogFilter("删除市场反馈")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult ProbeFeedbackDel(MarketProbeFeedback model, MemberShip curr, long id)
        {
            bool hasAuth = curr.HasAuthorize(2020204L, 0L, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                model.Delete();
            }

            return ToJson(hasAuth, hasAuth ? "操作成功" : NOAUTHMESSAGE,
                "", null, null);
        }

        [SysLogFilter("新增市场活动")]
        [HttpPost] [ValidateInput(false)]
        public ActionResult ActivityAdd(MarketActivity model, MemberShip curr)
        {
            bool hasAuth = curr.HasAuthorize(2020302L, 0L, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                model.Save(null);
            }

            return ToJson(hasAuth, hasAuth ? "操作成功" : NOAUTHMESSAGE,
                "", null, null);
        }

        [SysLogFilter("编辑市场活动")]
        [HttpPost] [ValidateInput(false)]
        public ActionResult ActivityUpdate(MarketActivity model, MemberShip curr, long id)
        {
            bool hasAuth = curr.HasAuthorize(2020303L, 0L, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                model.Update();
            }


            return ToJson(hasAuth, hasAuth ? "操作成功" : NOAUTHMESSAGE,
                "", null, null);
        }

        [SysLogFilter("删除市场活动")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult ActivityDel(MarketActivity model, MemberShip curr, long id)
        {
            // Deleting an activity is checked against the activity-delete permission code.
            bool hasAuth = curr.HasAuthorize(2020304L, 0L, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                model.Delete();
            }

            return ToJson(hasAuth, hasAuth ? "操作成功" : NOAUTHMESSAGE,
                "", null, null);
        }

        /// <summary>
        /// Recomputes SalesOpportunitiesCount for the activity with the given id. A null id, or an
        /// id with no matching activity, returns without touching anything.
        /// </summary>
        private void updateSalesCount(ICBCRMQueryFactory factory, long? id, bool isSubmit = true)
        {
            if (id == null)
                return;
            var mk = factory.Create<MarketActivity>().Where(m => m.Id == id.Value).FirstOrDefault();
            if (mk == null)
                return;
            // Submitting first lets the count below see opportunity changes still pending in the
            // repository.
            if (isSubmit)
                factory.Repository.SubmitChange();
            // Only linked opportunities outside the recycle bin are counted; for example, three
            // linked rows with one in the bin give 2.
            int cnt = factory.Create<SalesOpportunities>()
             .Where(m => m.MarketActivity == id.Value && m.InRecycleBin == false)
             .Count();
                mk.SalesOpportunitiesCount = cnt;
                factory.Repository.Update(mk);
            // With isSubmit false, the updated count stays pending until the caller submits.
            if (isSubmit)
                factory.Repository.SubmitChange();
        }
    }
}
