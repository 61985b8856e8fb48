    /*
     * Mobile API actions that return notice articles and staff location tracks as JSON. Notice
     * pages the articles of one named category, and NoticeDetail returns the article model as
     * bound. UserTrackLast and UserTrackCurrent both check authorization code 6060331 and then
     * share getTrackList, which builds a raw SQL query for the latest location row per user.
     * UserTrackCurrent limits that query to rows from the last five minutes. UserTrackLine loads
     * one user's points within a time scope, removes duplicates and caps the count.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Web.Mvc;
    using System.Web.UI;
    using MELVABEX.Models;
    using Spring.Context;
    using Spring.Context.Support;
    using Brivenex.QDF.Core;
    using Brivenex.QDF.Core.Collections;
    using Brivenex.QDF.LinqToHqlProvider;
    using Common.Logging;
    using NHibernate;
    using NHibernate.Criterion;
    using MELVABEX.Models.Entity;
    using MELVABEX.Utils;
    using MELVABEX.Utility;
    using MELVABEX.Utility.QueryModel;
    using NHibernate.SqlCommand;
    using Newtonsoft.Json;
    using System.Net.Sockets;
    using System.Security.Principal;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 移动端对接API
    /// </summary>
    public partial class MobileController : BaseController
    {
        /// <summary>
        /// 查看通知公告列表
        /// </summary>
        [SysLogFilter("用移动端查看通知公告列表")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ActionResult Notice(ICBCRMQueryFactory factory, int pageIndex = 1, int pageSize = 20)
        {
            IPagers<MELVABEX.Models.Entity.Articles> pagers = null;

            // The category is looked up by its exact name, and every query in this action depends
            // on its Id.
            var cate = factory.Create<ArticlesType>().FirstOrDefault(q=>q.Name.Equals("dw.eey"));

            // A missing category is reported as success with no data rather than as an error.
            if (cate == null)
            {
                return ToJson(true, "", "ok", null);
            }

            // Recycled articles are excluded, and newest first means page 1 holds the most recent
            // notices.
            var result = factory.Create<Articles>(true)
              .Where(q => q.InRecycleBin == false && q.TypeId.Value == cate.Id)
              .OrderByDescending(q => q.AddTime).ToPagers(pageIndex, pageSize);

            pagers = result;

            // The delegate is created on the first call and reused from the field on later calls.
            if (simplifyUserPropAction == null)
            {
                simplifyUserPropAction = new Action<SysActionResult>(SimplifyUserProp);
            }

            return ToJson(true, "", "ok", pagers, simplifyUserPropAction);
        }

        /// <summary>
        /// 读取通知公告详情
        /// </summary>
        [SysLogFilter("用移动端查看通知公告详情")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ActionResult NoticeDetail(ICBCRMQueryFactory factory, MELVABEX.Models.Entity.Articles model, long id)
        {
            // Same lazy caching as in Notice, but with SimplifyUserPropForQuery for a single
            // model.
            if (simplifyUserPropForQueryAction == null)
            {
                simplifyUserPropForQueryAction = new Action<SysActionResult>(SimplifyUserPropForQuery);
            }

            return ToJson(true, "", "ok", model, simplifyUserPropForQueryAction);
        }

        /// <summary>
        /// 查看全部用户最后位置
        /// 查看每个职员的最后位置
        /// </summary>
        /// 根据当前登录用户，查看部署下管理的权限人员的最后位置
        [SysLogFilter("APP端查看全部用户最后位置")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult UserTrackLast(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // User id 0 is passed, so this is a general permission check, not one tied to a
            // particular user.
            if (!memberShip.HasAuthorize(6060331,0,AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没有权限", "ok", null);
            }

            var result = getTrackList(factory, memberShip);

            return ToJson(true, "", "ok", result);
        }

        [SysLogFilter("APP端查看用户当前位置图")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult UserTrackCurrent(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(6060331, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没有权限", "ok", null);
            }

            // 5*60 gives 300 seconds, so only users who reported within the last five minutes are
            // returned.
            var result = getTrackList(factory, memberShip, 5*60);

            return ToJson(true, "", "ok", result);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<object> getTrackList(ICBCRMQueryFactory factory, MemberShip memberShip, int? lastSecond = null)
        {
            StringBuilder sb = new StringBuilder();
            // The inner query takes the highest Id per uid. Joining on aa.id = bb.id then keeps
            // exactly that one row for each user.
            sb.Append("select aa.Id,aa.uid,aa.DeptID,aa.Longitude,aa.Latitude,aa.AddTime,b.TrueName, b.EmployeeNumber " +
                      "from UserTrack aa inner join(SELECT DISTINCT max(id) AS id, uid from UserTrack ");
            // The permission fragment comes before the time condition, which joins onto it with
            // "and".
            sb.Append(GetSqlIn(memberShip, 6060331, "AddBy", "", false));
            if (lastSecond.HasValue)
            {
                // For example, with lastSecond 300 and a current time of 10:00:00, rows with
                // AddTime from 09:55:00 onward are kept.
                var timeMin = DateTime.Now.AddSeconds(-lastSecond.Value);
                sb.AppendFormat(" and AddTime>='{0}'", timeMin);
            }
            sb.Append(" GROUP BY uid) bb on aa.id = bb.id ");
            // A left join keeps track rows even when no tb_User row matches, in which case
            // TrueName and EmployeeNumber are null.
            sb.Append("left join(select Id, TrueName,EmployeeNumber from tb_User) b on aa.uid=b.Id");
            
            var result = factory.NRepository.Find(sb.ToString()).Tables[0].ToList<object>();

            return result;

        }

        /// <summary>
        /// 用户当前实时图
        /// 用户的轨迹图
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="uid">指定用户</param>
        /// <param name="startTime">起始时间 默认一天</param>
        /// <returns></returns>
        [SysLogFilter("APP端查看用户轨迹图")]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult UserTrackLine(ICBCRMQueryFactory factory, MemberShip memberShip, long uid, string timeScope, DateTime? startTime, DateTime? endTime)
        {
            // Unlike the list actions, permission is checked against the requested uid.
            if (!memberShip.HasAuthorize(6060331, uid, AuthCheckBehavior.Return))
            {
                return ToJson(false, "你没有权限", "ok", null);
            }

            var query = factory.Query<UserTrack>()
                .Where(q => q.AddBy.Id == uid);

            // With no scope given, the query defaults to today's points.
            if (string.IsNullOrEmpty(timeScope))
            {
                timeScope = "Today";
            }

            // The parsed scope overwrites startTime and endTime, so the range actually used is
            // whatever TimeScope.Parse returns.
            var ts = TimeScope.Parse(timeScope, startTime, endTime);

            startTime = ts.StartTime;
            endTime = ts.EndTime;

            // A null bound leaves that side of the range open.
            if (startTime != null)
            {
                query = query.Where(q => q.AddTime >= startTime);
            }

            if (endTime != null)
            {
                query = query.Where(q => q.AddTime <= endTime);
            }

            // Descending order puts the newest points first, which decides which points survive
            // the cap below.
            var result = query.OrderByDescending(q => q.AddTime).ToList();
            // UserTrackComparer decides which points count as duplicates.
            var rlist = result.Distinct(new UserTrackComparer());

            var maxCount = 10000;

            // Count() enumerates the distinct sequence once, and Take enumerates it again. For
            // example, 12000 distinct points are cut to the 10000 newest.
            if (rlist.Count() > maxCount)
            {
                rlist = rlist.Take(maxCount);

            }

            return ToJson(true, "", "ok", rlist.ToList(), IgnoreParseProp(null, null));
        }


    }
}
