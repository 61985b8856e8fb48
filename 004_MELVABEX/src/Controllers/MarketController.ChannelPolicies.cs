/*
 * Serves the market controller's channel pages. One action returns the channel policy list and a
 * month-over-month count of new customers in one category. The others add, edit or delete channel
 * policies and channel development records. Each write action first checks its own permission code
 * on the current member, persists the bound model only if that passes, and answers in the same
 * JSON shape either way.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 渠道管理
    /// </summary>
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// 渠道转化率
        /// </summary>
        /// <returns></returns>
        public ActionResult ChannelLoadData(ICBCRMQueryFactory factory)
        {
            //所有渠道政策
            var q1 = factory.Create<ChannelPolicy>(true, new DataAuthAdapterMetaData(2030100L))
                .Where(x => !x.InRecycleBin)
                .Select(x => new { x.Id, x.Title, x.StartDate })
                .ToList();

            // Both months count only customers whose SuperiorCategoryId equals this fixed value.
            long did = 10132;

            DateTime date = DateTime.Now.Date;
            // dt1 is midnight on the first day of the current month; dt2 is midnight on the first
            // day of the next month, so the range includes dt1 and excludes dt2.
            DateTime dt1 = new DateTime(date.Year, date.Month, 1);
            DateTime dt2 = dt1.AddMonths(1);
            // dt3 is the first day of the previous month and dt4 lands back on dt1, so the
            // previous-month window ends exactly where the current one starts and no customer
            // falls in both.
            DateTime dt3 = dt1.AddMonths(-1);
            DateTime dt4 = dt3.AddMonths(1);

            // 渠道转化率
            var q2 = factory.Create<Customer>(true, new DataAuthAdapterMetaData(2030200L))
                .Where(x => !x.InRecycleBin && x.SuperiorCategoryId == did);
            // q3 repeats q2's base query so that each can take its own date window.
            var q3 = factory.Create<Customer>(true, new DataAuthAdapterMetaData(2030200L))
                .Where(x => !x.InRecycleBin && x.SuperiorCategoryId == did);

            q2 = q2.Where(x => x.AddTime >= dt1 && x.AddTime < dt2);
            q3 = q3.Where(x => x.AddTime >= dt3 && x.AddTime < dt4); // 上月开发总数
            int c1 = q2.Count();
            int c2 = q3.Count();

            // Percent change from last month to this month. For example, 15 new this month against
            // 10 last month gives (15 - 10) / 10 * 100 = 50, and 5 against 10 gives -50. A zero
            // last-month count skips the division.
            float f = c2 == 0 ? 0 : ((float)(c1 - c2) / (float)c2) * 100;

            // The result field is the literal "0" when last month had no customers, and otherwise
            // f with at most two decimals.
            return ToJson(true, "", null, new { data1 = q1, data2 = new { new1 = c1, had = c2, result = c2 == 0 ? "0" : f.ToString("#.##") } });
        }
       
        /// <summary>
        /// 渠道政策管理
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增渠道政策")]
        public ActionResult ChannelPolicyAdd(MemberShip curr, ChannelPolicy model)
        {
            bool r = true;
            // With the Return behaviour the check hands back its result instead of stopping the
            // request, so one flag decides both whether the model is saved and which message is
            // returned.
            r = curr.HasAuthorize(2030102L, 0, AuthCheckBehavior.Return);
            if (r)
            {
                model.Save(null);
            }
            return ToJson(r, r ? "操作成功" : NOAUTHMESSAGE);
        }

        /// <summary>
        ///  修改渠道政策
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [SysLogFilter("编辑渠道政策")]
        [HttpPost]
        public ActionResult ChannelPolicyUpdate(MemberShip curr, ChannelPolicy model,long id)
        {
            bool r = true;
            r = curr.HasAuthorize(2030103L, 0, AuthCheckBehavior.Return);
            if (r)
            {
                model.Update();
            }
            return ToJson(r, r ? "操作成功" : NOAUTHMESSAGE);
        }

        /// <summary>
        ///  删除渠道政策
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [IgnoreValidateFilter]
        [SysLogFilter("删除渠道政策")]
        public ActionResult ChannelPolicyDel(MemberShip curr, ChannelPolicy model, long id)
        {
            bool r = true;
            r = curr.HasAuthorize(2030104L, 0, AuthCheckBehavior.Return);
            if (r)
            {
                // Without permission 2030104 the record is left as it is, and the response carries
                // a false flag with the no-auth message.
                model.Delete();
            }
            return ToJson(r, r ? "操作成功" : NOAUTHMESSAGE);
        }

        /// <summary>
        /// 渠道开发维护
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [SysLogFilter("新增渠道开发维护")]
        public ActionResult ChannelDevelopAdd(MemberShip curr, ChannelDevAndMaint model)
        {
            bool r = true;
            r = curr.HasAuthorize(2030202L, 0, AuthCheckBehavior.Return);
            if (r)
            {
                model.Save(null);
            }
            return ToJson(r, r ? "操作成功" : NOAUTHMESSAGE);
        }

        /// <summary>
        ///  修改渠道开发维护
        /// </summary>
        /// <returns></returns>
        [ValidateInput(false)]
        [SysLogFilter("编辑渠道开发维护")]
        [HttpPost]
        public ActionResult ChannelDevelopUpdate(MemberShip curr, ChannelDevAndMaint model, long id)
        {
            bool r = true;
            r = curr.HasAuthorize(2030203L, 0, AuthCheckBehavior.Return);
            if (r)
            {
                // Development records are checked against 2030202 for adding and 2030203 for
                // editing, codes separate from the policy ones.
                model.Update();
            }
            return ToJson(r, r ? "操作成功" : NOAUTHMESSAGE);
        }
    }
}
