/*
 * Serves the customer-service screens: POST actions return JSON lists of follow-up visits, service
 * records, meetings, contacts and post-sale evaluations, and other actions accept uploaded
 * spreadsheets or export chosen customers. Each list action reads its parameters from Request,
 * puts optional filters into a search dictionary, and passes that with a lambda predicate to a
 * service's AccordingTimeSearch or Search method before projecting the entities into anonymous
 * objects. The time windows ("本月" current month, "上月" previous month, "昨日" yesterday, "全部" all)
 * are worked out from DateTime.Now on every call. The upload actions check the posted "xlsfile"
 * column headers through GetWorkSheetByInfo, then hand the rows to an import routine chosen by
 * isWeb and customerProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using LinqToExcel;
using NHibernate.Criterion;

using System.Data.OleDb;
using ActiveUp.Net.Mail;


namespace MELVABEX.Controllers
{

    public partial class ServicesController : BaseController
    {

        #region 客户回访
        /// <summary>
        /// 获取客户回访列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetFollowupList()
        {
            // A missing sKey becomes the empty string, so the key.Length checks below pick the
            // query without the customer-name condition.
            string key = Request["sKey"] == null ? "" : Request["sKey"];
            // All date anchors are taken once per request. AddMonths(-1) handles the year
            // rollover: in January, lastmonth falls in December of the previous year, so comparing
            // Year and Month together still matches the previous calendar month.
            DateTime now = DateTime.Now;
            DateTime yesterday = DateTime.Now.AddDays(-1);//昨日
            DateTime lastmonth = DateTime.Now.AddMonths(-1);//上个月
            // A missing or empty status gives 0, which adds no status entry to the search
            // dictionary, so every status is listed.
            int status = string.IsNullOrEmpty(Request["status"]) ? 0 : CommHelper.toInt(Request["status"]);
            // A missing type defaults to the current month. A value that matches none of the three
            // cases falls out of the switch and reaches the final return null.
            string tempType = Request["type"] == null ? "本月" : Request["type"];

            // Holds extra filters that go to AccordingTimeSearch next to the predicate. Only a
            // positive status is added here.
            IDictionary<string, object> search = new Dictionary<string, object>();
            if (status > 0)
            {
                search.Add("status", status);
            }
            // Each case runs the same two queries over a different window. The first gets non-plan
            // visits that are Done. The second gets plan visits that are Done or still in Process.
            switch (tempType)
            {
                case "本月":
                    {
                        //当月完成计划 
                        IList<FollowUp> monthlist = null;
                        // monthplanlist holds the plan visits; only its counts reach the response,
                        // never its rows.
                        IList<FollowUp> monthplanlist = null;
                        // With a key, both queries also require the customer name to contain the
                        // key text.
                        if (key.Length > 0)
                        {
                            // Year and Month are both compared, because a Month test alone would
                            // also match the same month of earlier years.
                            monthlist = followUpService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.Plan == false && y.Status == FollowUpStatus.Done && y.AddTime.Value.Year == now.Year && y.AddTime.Value.Month == now.Month, search);
                            // A plan visit counts whether it is finished or still in progress, so
                            // planCallNums can include visits that have not happened yet.
                            monthplanlist = followUpService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.Plan == true && (y.Status == FollowUpStatus.Done || y.Status == FollowUpStatus.Process) && y.AddTime.Value.Year == now.Year && y.AddTime.Value.Month == now.Month, search);
                        }
                        else
                        {
                            monthlist = followUpService.AccordingTimeSearch(y => y.Plan == false && y.Status == FollowUpStatus.Done && y.AddTime.Value.Year == now.Year && y.AddTime.Value.Month == now.Month, search);
                            monthplanlist = followUpService.AccordingTimeSearch(y => y.Plan == true && (y.Status == FollowUpStatus.Done || y.Status == FollowUpStatus.Process) && y.AddTime.Value.Year == now.Year && y.AddTime.Value.Month == now.Month, search);
                        }
                        int c_monthplanlist_planCallNums;
                        int c_monthplanlist_actualCallsNums;
                        int c_monthlist_CallsNums;
                        int c_monthlist_CallsNumsValid;
                        // planCallNums is every plan visit in the window.
                        c_monthplanlist_planCallNums = monthplanlist.Count;
                        // actualCallsNums counts only plan visits that have a LinkCall. For
                        // example, 5 plan visits with 3 linked give planCallNums 5 and
                        // actualCallsNums 3.
                        c_monthplanlist_actualCallsNums = monthplanlist.Where(y => y.LinkCall != null).Count();
                        // callsNums is every non-plan Done visit, and callsNumsValid counts only
                        // those without a LinkCall, the opposite test from the plan list.
                        c_monthlist_CallsNums = monthlist.Count;
                        c_monthlist_CallsNumsValid = monthlist.Where(y => y.LinkCall == null).Count();
                        // callsData drops rows whose DatefromPlan is true; a null DatefromPlan
                        // counts as false, so those rows stay. The counts above are computed
                        // before this filter, so callsNums can be larger than the number of rows
                        // sent.
                        return Json(new
                        {
                            callsNums = c_monthlist_CallsNums,
                            callsNumsValid = c_monthlist_CallsNumsValid,
                            planCallNums = c_monthplanlist_planCallNums,
                            actualCallsNums = c_monthplanlist_actualCallsNums,
                            callsData = from d in monthlist
                                        let isDateFromPlanlist = (bool)(d.DatefromPlan != null && (bool)d.DatefromPlan)
                                        where !isDateFromPlanlist
                                        select new
                                        {

                                            // type is "schema" when the runtime class name is
                                            // FollowUpSchema; otherwise it is "plan" or "temp"
                                            // according to Plan. linkcall is sent as 1 or 0. With
                                            // no CusFollowLevel, flevel is 0 and flevelname is
                                            // empty.
                                            addtime = d.AddTime,
                                            cname = d.Customer.Name,
                                            customer = d.Customer.Id,
                                            id = d.Id,
                                            linkcall = d.LinkCall == null ? 0 : 1,
                                            status = ((int)d.Status),
                                            type = d.GetType().Name.Equals("FollowUpSchema") ? "schema" : (d.Plan == true ? "plan" : "temp"),
                                            uid = d.AddBy.Id,
                                            uname = d.AddBy.FullName,
                                            flevel = d.CusFollowLevel == null ? 0 : d.CusFollowLevel.Id,
                                            flevelname = d.CusFollowLevel == null ? "" : d.CusFollowLevel.Data,
                                            TemplateVisitTimes = d.TemplateVisitTimes,
                                            VisitTimes = d.VisitTimes,
                                        }
                        }, JsonRequestBehavior.AllowGet);
                    }
                // Same as the current-month case, but each date test uses lastmonth.
                case "上月":
                    {
                        IList<FollowUp> lastlist;
                        IList<FollowUp> lastplanlist;
                        // A non-empty key adds the customer-name condition to both queries, as in
                        // the other cases.
                        if (key.Length > 0)
                        {
                            // Matches the previous calendar month by Year and Month of lastmonth,
                            // so a visit added on any day of that month qualifies.
                            lastlist = followUpService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.Plan == false && y.Status == FollowUpStatus.Done && y.AddTime.Value.Year == lastmonth.Year && y.AddTime.Value.Month == lastmonth.Month, search);
                            lastplanlist = followUpService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.Plan == true && (y.Status == FollowUpStatus.Done || y.Status == FollowUpStatus.Process) && y.AddTime.Value.Year == lastmonth.Year && y.AddTime.Value.Month == lastmonth.Month, search);
                        }
                        else
                        {
                            lastlist = followUpService.AccordingTimeSearch(y => y.Plan == false && y.Status == FollowUpStatus.Done && y.AddTime.Value.Year == lastmonth.Year && y.AddTime.Value.Month == lastmonth.Month, search);
                            lastplanlist = followUpService.AccordingTimeSearch(y => y.Plan == true && (y.Status == FollowUpStatus.Done || y.Status == FollowUpStatus.Process) && y.AddTime.Value.Year == lastmonth.Year && y.AddTime.Value.Month == lastmonth.Month, search);
                        }
                        // These four counts mean the same as in the current-month case, only under
                        // different local names.
                        int listCount = lastplanlist.Count;
                        int callsCount = lastplanlist.Where(y => y.LinkCall != null).Count();
                        int _lastlist_CallsNums = lastlist.Count;
                        int _lastlist_CallsNumsValid = lastlist.Where(y => y.LinkCall == null).Count();
                        // The previous-month response has the same keys and the same DatefromPlan
                        // exclusion as the current-month one.
                        return Json(new
                        {
                            callsNums = _lastlist_CallsNums,
                            callsNumsValid = _lastlist_CallsNumsValid,
                            planCallNums = listCount,
                            actualCallsNums = callsCount,
                            callsData = from d in lastlist
                                        let isDateFromPlanlist = (bool)(d.DatefromPlan != null && (bool)d.DatefromPlan)
                                        where !isDateFromPlanlist
                                        select new
                                        {
                                            // Same row projection as the current-month case. A
                                            // change to one copy must be repeated in all three.
                                            addtime = d.AddTime,
                                            cname = d.Customer.Name,
                                            customer = d.Customer.Id,
                                            id = d.Id,
                                            linkcall = d.LinkCall == null ? 0 : 1,
                                            status = ((int)d.Status),
                                            type = d.GetType().Name.Equals("FollowUpSchema") ? "schema" : (d.Plan == true ? "plan" : "temp"),
                                            uid = d.AddBy.Id,
                                            uname = d.AddBy.FullName,
                                            flevel = d.CusFollowLevel == null ? 0 : d.CusFollowLevel.Id,
                                            flevelname = d.CusFollowLevel == null ? "" : d.CusFollowLevel.Data,
                                            TemplateVisitTimes = d.TemplateVisitTimes,
                                            VisitTimes = d.VisitTimes,
                                        }
                        }, JsonRequestBehavior.AllowGet);

                    }
                // No date condition here; only the key, Plan and Status tests and the search
                // dictionary limit the rows.
                case "全部":
                    {

                        IList<FollowUp> alllist;
                        IList<FollowUp> allplanlist;
                        // Both the keyed and the keyless branch fill alllist and allplanlist, so
                        // the counts below never see an unassigned list.
                        if (key.Length > 0)
                        {
                            // Without a date bound, this can return the whole history of Done
                            // non-plan visits.
                            alllist = followUpService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.Plan == false && y.Status == FollowUpStatus.Done, search);
                            allplanlist = followUpService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.Plan == true && (y.Status == FollowUpStatus.Done || y.Status == FollowUpStatus.Process), search);
                        }
                        else
                        {
                            alllist = followUpService.AccordingTimeSearch(y => y.Plan == false && y.Status == FollowUpStatus.Done, search);
                            allplanlist = followUpService.AccordingTimeSearch(y => y.Plan == true && (y.Status == FollowUpStatus.Done || y.Status == FollowUpStatus.Process), search);
                        }
                        // Same count rules as the dated cases, applied to all records.
                        int _allplanList = allplanlist.Count;
                        int _allplanCallsNums = allplanlist.Where(y => y.LinkCall != null).Count();
                        int _alllist_CallsNums = alllist.Count;
                        int _alllist_CallsNumsValid = alllist.Where(y => y.LinkCall == null).Count();
                        // The all-time response has the same key set, so the client can render
                        // every window the same way.
                        return Json(new
                        {
                            callsNums = _alllist_CallsNums,
                            callsNumsValid = _alllist_CallsNumsValid,
                            planCallNums = _allplanList,
                            actualCallsNums = _allplanCallsNums,
                            callsData = from d in alllist
                                        let isDateFromPlanlist = (bool)(d.DatefromPlan != null && (bool)d.DatefromPlan)
                                        where !isDateFromPlanlist
                                        select new
                                        {
                                            // Third copy of the same row projection.
                                            addtime = d.AddTime,
                                            cname = d.Customer.Name,
                                            customer = d.Customer.Id,
                                            id = d.Id,
                                            linkcall = d.LinkCall == null ? 0 : 1,
                                            status = ((int)d.Status),
                                            type = d.GetType().Name.Equals("FollowUpSchema") ? "schema" : (d.Plan == true ? "plan" : "temp"),
                                            uid = d.AddBy.Id,
                                            uname = d.AddBy.FullName,
                                            flevel = d.CusFollowLevel == null ? 0 : d.CusFollowLevel.Id,
                                            flevelname = d.CusFollowLevel == null ? "" : d.CusFollowLevel.Data,
                                            TemplateVisitTimes = d.TemplateVisitTimes,
                                            VisitTimes = d.VisitTimes,
                                        }
                        }, JsonRequestBehavior.AllowGet);

                    }
            }
            // Reached only for an unknown type value. A null ActionResult in MVC produces an empty
            // response rather than JSON.
            return null;
        }

        /// <summary>
        /// 获取客户服务列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult GetCusServicesList()
        {
            // A missing or empty type gives 0, which adds no type filter.
            long typeId = string.IsNullOrEmpty(Request["type"]) ? 0 : CommHelper.toLong(Request["type"]);
            string key = Request["sKey"] == null ? "" : Request["sKey"];
            // finish and self default to 0 when absent, and 0 adds no filter for either.
            int finish = Request["finish"] == null ? 0 : CommHelper.toInt(Request["finish"]);
            int self = Request["self"] == null ? 0 : CommHelper.toInt(Request["self"]);

            // The same three date anchors as in the follow-up list. Here yesterday is used by the
            // "昨日" case.
            DateTime now = DateTime.Now;
            DateTime yesterday = DateTime.Now.AddDays(-1);//昨日
            DateTime lastmonth = DateTime.Now.AddMonths(-1);//上个月

            // Starts as an empty list, but every case replaces it before use.
            IList<CusServices> servicesList = new List<CusServices>();
            IDictionary<string, object> search = new Dictionary<string, object>();


            // A finish of 3 is sent as the text "2, 3", two codes in one entry. Any other positive
            // value goes in as the int itself.
            if (finish == 3)
            {
                // 处理中
                search.Add("finish", "2, 3");
            }
            else if (finish > 0)
            {
                // A single finish code is stored as an int, unlike the text entry used for value
                // 3.
                search.Add("finish", finish);
            }

            // Only a positive type id becomes a filter.
            if (typeId > 0)
            {
                // The type id is stored under "type" as a long, taken from the request value of
                // the same name.
                search.Add("type", typeId);
            }

            // self = 1 limits the results to customers added by the current user, through the
            // "customer.addby" search key.
            if (self == 1)
            {
                // getUserId is read per request, so the filter follows whoever is signed in.
                search.Add("customer.addby", getUserId());
            }

            // Unlike GetFollowupList, the time parameter has no default. A missing or unknown
            // value returns null.
            switch (Request["time"])
            {
                // Current calendar month, matched by Year and Month of now.
                case "本月":
                    {
                        // The name condition is added only when sKey was sent and is not empty.
                        if (key.Length > 0)
                        {
                            // The search dictionary (finish, type, owner) is applied with the date
                            // predicate.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.Customer.Name.Contains(key) && x.AddTime.Value.Year == now.Year && x.AddTime.Value.Month == now.Month, search);
                        }
                        else
                        {
                            // Without a key, only the month test and the dictionary filters apply.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.AddTime.Value.Year == now.Year && x.AddTime.Value.Month == now.Month, search);
                        }
                        // The data query runs while the result is serialized. Each row makes three
                        // more lookups: an HQL query for the customer's contacts, a
                        // wayService.getMany for Type 3 ways, and a user load. Cost therefore
                        // grows with the row count.
                        return Json(new
                        {
                            success = true,
                            data = from d in servicesList
                                   select new
                                   {
                                       // contact is the first CusContact entity with IsPrimary, or
                                       // null. otypename is the Data of the Type 3 way whose Id
                                       // equals OriginalWay, or null. With no Source, scres is
                                       // "未知" and scresId is 0. fid and fname read Finish without
                                       // a null check.
                                       addtime = d.AddTime,
                                       cname = d.Customer.Name,
                                       cus_id = d.Customer.Id,
                                       id = d.Id,
                                       fid = d.Finish.Id,

                                       type = (d.Type == null ? "" : d.Type.Data),
                                       typeId = (d.Type == null ? 0 : d.Type.Id),
                                       contact = ((from c in cusContactService.getManyByHql("from CusContact where Customer = " + d.Customer.Id)
                                                   where c.IsPrimary == true
                                                   select c).FirstOrDefault()),
                                       comment = d.Comment,
                                       fname = d.Finish.Data,
                                       fintime = d.Time,
                                       otype = d.OriginalWay,
                                       otypename = ((from w in (wayService.getMany(y => y.Type == 3))
                                                     where w.Id == d.OriginalWay
                                                     select w.Data).FirstOrDefault()),
                                       scres = d.Source == null ? "未知" : d.Source.Data,
                                       scresId = d.Source == null ? (long)0 : d.Source.Id,

                                       u_id = d.Customer.AddBy.Id,
                                       u_fullname = userService.GetSObjectById(d.Customer.AddBy.Id).FullName,


                                       repeatCus = d.RepeatCus,
                                   }
                        }, JsonRequestBehavior.AllowGet);
                    }
                // Yesterday is matched by Year, Month and Day. AddDays(-1) crosses month and year
                // boundaries, so on the 1st it selects the last day of the previous month.
                case "昨日":
                    {
                        // The key test is the same as in the monthly case; only the date predicate
                        // differs.
                        if (key.Length > 0)
                        {
                            // All three date parts must match, so only records added on that one
                            // calendar day qualify.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.Customer.Name.Contains(key) && x.AddTime.Value.Year == yesterday.Year && x.AddTime.Value.Month == yesterday.Month && x.AddTime.Value.Day == yesterday.Day, search);
                        }
                        else
                        {
                            // Day-only match without the name condition.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.AddTime.Value.Year == yesterday.Year && x.AddTime.Value.Month == yesterday.Month && x.AddTime.Value.Day == yesterday.Day, search);
                        }
                        // The response shape is the same as the current-month case, including the
                        // per-row lookups.
                        return Json(new
                        {
                            success = true,
                            data = from d in servicesList
                                   select new
                                   {
                                       // Same row projection as the current-month case.
                                       addtime = d.AddTime,
                                       cname = d.Customer.Name,
                                       cus_id = d.Customer.Id,
                                       id = d.Id,
                                       fid = d.Finish.Id,

                                       type = (d.Type == null ? "" : d.Type.Data),
                                       typeId = (d.Type == null ? 0 : d.Type.Id),
                                       contact = ((from c in cusContactService.getManyByHql("from CusContact where Customer = " + d.Customer.Id)
                                                   where c.IsPrimary == true
                                                   select c).FirstOrDefault()),
                                       comment = d.Comment,
                                       fname = d.Finish.Data,
                                       fintime = d.Time,
                                       otype = d.OriginalWay,
                                       otypename = ((from w in (wayService.getMany(y => y.Type == 3))
                                                     where w.Id == d.OriginalWay
                                                     select w.Data).FirstOrDefault()),
                                       scres = d.Source == null ? "未知" : d.Source.Data,
                                       scresId = d.Source == null ? (long)0 : d.Source.Id,
                                       u_id = d.Customer.AddBy.Id,
                                       u_fullname = userService.GetSObjectById(d.Customer.AddBy.Id).FullName,


                                       repeatCus = d.RepeatCus,
                                   }
                        }, JsonRequestBehavior.AllowGet);
                    }
                // Previous calendar month, using lastmonth.
                case "上月":
                    {
                        // A non-empty key again adds Customer.Name.Contains.
                        if (key.Length > 0)
                        {
                            // Year and Month of lastmonth are compared together, as in the
                            // follow-up list.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.Customer.Name.Contains(key) && x.AddTime.Value.Year == lastmonth.Year && x.AddTime.Value.Month == lastmonth.Month, search);
                        }
                        else
                        {
                            // Keyless previous-month query.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.AddTime.Value.Year == lastmonth.Year && x.AddTime.Value.Month == lastmonth.Month, search);
                        }
                        // Same response shape as the other windows.
                        return Json(new
                        {
                            success = true,
                            data = from d in servicesList
                                   select new
                                   {
                                       // Same row projection again. All four copies must be kept
                                       // in step.
                                       addtime = d.AddTime,
                                       cname = d.Customer.Name,
                                       cus_id = d.Customer.Id,
                                       id = d.Id,
                                       fid = d.Finish.Id,

                                       type = (d.Type == null ? "" : d.Type.Data),
                                       typeId = (d.Type == null ? 0 : d.Type.Id),
                                       contact = ((from c in cusContactService.getManyByHql("from CusContact where Customer = " + d.Customer.Id)
                                                   where c.IsPrimary == true
                                                   select c).FirstOrDefault()),
                                       comment = d.Comment,
                                       fname = d.Finish.Data,
                                       fintime = d.Time,
                                       otype = d.OriginalWay,
                                       otypename = ((from w in (wayService.getMany(y => y.Type == 3))
                                                     where w.Id == d.OriginalWay
                                                     select w.Data).FirstOrDefault()),
                                       scres = d.Source == null ? "未知" : d.Source.Data,
                                       scresId = d.Source == null ? (long)0 : d.Source.Id,
                                       u_id = d.Customer.AddBy.Id,
                                       u_fullname = userService.GetSObjectById(d.Customer.AddBy.Id).FullName,

                                       repeatCus = d.RepeatCus,
                                   }
                        }, JsonRequestBehavior.AllowGet);

                    }
                // All records, limited only by the search dictionary and the optional key.
                case "全部":
                    {

                        // With a key, the predicate holds only the name test.
                        if (key.Length > 0)
                        {
                            // With no date test, the key and the dictionary filters are the only
                            // limits.
                            servicesList = cusServicesService.AccordingTimeSearch(x => x.Customer.Name.Contains(key), search);
                        }
                        else
                        {
                            // A null predicate is passed when there is no key, so only the search
                            // dictionary narrows the result.
                            servicesList = cusServicesService.AccordingTimeSearch(null, search);
                        }

                        // Same response shape as the dated cases.
                        return Json(new
                        {
                            success = true,
                            data = from d in servicesList
                                   select new
                                   {
                                       // Fourth copy of the row projection.
                                       addtime = d.AddTime,
                                       cname = d.Customer.Name,
                                       cus_id = d.Customer.Id,
                                       id = d.Id,
                                       fid = d.Finish.Id,

                                       type = (d.Type == null ? "" : d.Type.Data),
                                       typeId = (d.Type == null ? 0 : d.Type.Id),
                                       contact = ((from c in cusContactService.getManyByHql("from CusContact where Customer = " + d.Customer.Id)
                                                   where c.IsPrimary == true
                                                   select c).FirstOrDefault()),
                                       comment = d.Comment,
                                       fname = d.Finish.Data,
                                       fintime = d.Time,
                                       otype = d.OriginalWay,
                                       otypename = ((from w in (wayService.getMany(y => y.Type == 3))
                                                     where w.Id == d.OriginalWay
                                                     select w.Data).FirstOrDefault()),
                                       scres = d.Source == null ? "未知" : d.Source.Data,
                                       scresId = d.Source == null ? (long)0 : d.Source.Id,

                                       u_id = d.Customer.AddBy.Id,
                                       u_fullname = userService.GetSObjectById(d.Customer.AddBy.Id).FullName,

                                       repeatCus = d.RepeatCus,
                                   }
                        }, JsonRequestBehavior.AllowGet);
                    }
            }
            // Reached when the time value matches no case. MVC then sends an empty response.
            return null;
        }

        #endregion

        #region 呼入呼出

        // <summary>
        // 获取电话呼入呼出列表 
        // </summary>
        // <returns></returns>
        [HttpPost]
        public ActionResult GetCalls(long empid)
        {
            // Checks permission code 3020002 for the current user. Without it, the empid argument
            // is replaced by the current user's id.
            bool auth = memberShip.HasAuthorize(3020002, getUserId());
            if (auth == false)
            {
                // The id comes from getUserId, so the value posted by the client is discarded.
                empid = getUserId();
            }
            // uid, paging values and the search key come from the request as separate parameters,
            // apart from the empid action argument.
            long uid = CommHelper.toLong(Request["uid"]);
            var pageIndex = CommHelper.toInt32(Request["pageIndex"]);
            var pageSize = CommHelper.toInt32(Request["pageSize"]);

            var searchString = Request["sKey"];

            // memberShip is copied to a local so the event handlers below close over it.
            MemberShip user = memberShip;
            // The result starts as a failure with empty data. The two handlers shape how
            // properties and entities are turned into JSON.
            SysActionResult ret = new SysActionResult(new { success = false, data = new { } }, Response);

            // For the "allst" property, a User value is replaced by a small object with username,
            // fullname and id. Handled is set even when the value is not a User, so in that case
            // nothing is added.
            ret.OnParseProp += (sender, args) =>
            {
                switch (args.PropName)
                {
                    case "allst":
                        {
                            // The as cast gives null for a value of another type, which skips the
                            // object build.
                            User propUser = args.Val as User;
                            if (propUser != null)
                            {
                                JObject userObj = new JObject();
                                userObj.Add("username", propUser.UserName);
                                userObj.Add("fullname", propUser.FullName);
                                userObj.Add("id", propUser.Id);
                                // The user object is added under the property's own name, so the
                                // client still finds it at "allst".
                                args.JObject.Add(args.PropName, userObj);
                            }
                            // Marks the property as handled for both the User and non-User value.
                            args.Handled = true;
                        }
                        break;
                }
            };

            // Adds permission flags during entity serialization. "callsAuth" checks two codes
            // against owner id 0. "staffroles" checks two codes against the AddBy id of the call
            // being written.
            ret.OnParseEntity += (sender, args) =>
            {
                switch (args.PropName)
                {
                    case "callsAuth":
                        // The "花名册" key carries the result of code 3020002 for owner id 0.
                        args.JObject.Add("花名册", user.HasAuthorize(3020002, 0, AuthCheckBehavior.Return));
                        // The "应用电话" key carries the result of code 3020004 for owner id 0.
                        args.JObject.Add("应用电话", user.HasAuthorize(3020004, 0, AuthCheckBehavior.Return));
                        break;
                    case "staffroles":
                        // The entity is read as Calls, and its AddBy id is the owner passed to
                        // both checks.
                        Calls call = args.Entity as Calls;
                        // Code 3020003 is checked against the call's creator, so the flag can
                        // differ from row to row.
                        args.JObject.Add("花名册本人", user.HasAuthorize(3020003, call.AddBy.Id, AuthCheckBehavior.Return));
                        // The "应用电话" key reuses code 3020004, here against the call's creator
                        // instead of 0.
                        args.JObject.Add("应用电话", user.HasAuthorize(3020004, call.AddBy.Id, AuthCheckBehavior.Return));
                        break;
                }
            };

            // The configured result is turned into the action response.
            return objResult(ret);
        }

        #endregion


        #region 员工业绩
        /// <summary>
        /// Region directives are only preprocessor markers, so this HttpPost attribute applies to
        /// GetAllStaffAchieve below, across the region boundary.
        /// </summary>
        [HttpPost]
        #endregion
        #region 员工产值详情


        public ActionResult GetAllStaffAchieve()
        {
            //获取所有员工信息
            var allstaff = userService.getAllUser();
            // Collects the id of each user that the loop visits.
            List<long> empids = new List<long>();
            //值
            var allcharge = _contractSaleService.GetAll();
            // Declared to hold pairs of employee id and charge value.
            var allstaffCharge = new List<KeyValuePair<long, double>>();
            // empid is declared outside the loop and reassigned for each user.
            long empid;
            // Runs once per user returned by getAllUser.
            foreach (User st in allstaff)
            {
                // The Id is read through a cast to Basic<long>.
                empid = ((Basic<long>)st).Id;
                empids.Add(empid);
                // Per-employee charge and rank charge, both computed from the shared allcharge
                // list.
                var empstaffCharge = _contractSaleService.GetEmpStaffCharge(allcharge, empid);
                // The rank variant receives the same inputs as the charge call.
                var empstaffRankCharge = _contractSaleService.GetEmpStaffRankCharge(allcharge, empid);
            }
            // The method returns null whatever the loop computed, so MVC sends an empty response.
            return null;
        }

        #endregion
        #region 会议和客户拜访
        [HttpPost]
        public ActionResult GetMeetList()
        {

            // Same parameter handling as GetFollowupList: an empty key, and the current month when
            // type is missing.
            string key = Request["sKey"] == null ? "" : Request["sKey"];
            // now and lastmonth are read by the cases below. yesterday is computed the same way as
            // in the other list actions.
            DateTime now = DateTime.Now;
            DateTime yesterday = DateTime.Now.AddDays(-1);//昨日
            DateTime lastmonth = DateTime.Now.AddMonths(-1);//上个月
            string tempType = Request["type"] == null ? "本月" : Request["type"];
            // Three windows. An unknown type falls through to return null.
            switch (tempType)
            {
                // Current calendar month, matched by Year and Month of now.
                case "本月":
                    {
                        // Filled by either the keyed or the keyless query before use.
                        IList<Meet> monthList;
                        if (key.Length > 0)
                        {
                            // meetService.AccordingTimeSearch takes only a predicate, with no
                            // search dictionary, so meetings cannot be narrowed by other request
                            // filters here.
                            monthList = meetService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.AddTime.Value.Year == now.Year && y.AddTime.Value.Month == now.Month);
                        }
                        else
                        {
                            // The keyless query keeps only the date test.
                            monthList = meetService.AccordingTimeSearch(y => y.AddTime.Value.Year == now.Year && y.AddTime.Value.Month == now.Month);
                        }
                        // Each meeting is sent with its customer, the people in charge, and the
                        // times.
                        return Json(new
                        {
                            success = true,
                            data = (from x in monthList
                                    select new
                                    {
                                        // location joins Location, Street and Address with no
                                        // separator, after each is converted with
                                        // CommHelper.toString. userFullName and meetUserId come
                                        // from ChargeBy, while stadd is the AddBy Name.
                                        id = x.Id,
                                        //客户
                                        customerName = x.Customer.Name,
                                        customerId = x.Customer.Id,
                                        location = CommHelper.toString(x.Location).ToString() + CommHelper.toString(x.Street).ToString() + CommHelper.toString(x.Address).ToString(),
                                        beginTime = x.BeginTime,
                                        finishTime = x.FinishTime,
                                        content = x.Content,
                                        meetAddTime = x.AddTime,
                                        userFullName = x.ChargeBy.FullName,
                                        isMeet = x.IsMeet,
                                        meetUserId = x.ChargeBy.Id,
                                        stadd = x.AddBy.Name


                                    })
                        }, JsonRequestBehavior.AllowGet);
                    }
                // Previous calendar month, using lastmonth.
                case "上月":
                    {

                        // Filled by one of the two branches below.
                        IList<Meet> lastList;
                        if (key.Length > 0)
                        {
                            // Year and Month of lastmonth, plus the name condition.
                            lastList = meetService.AccordingTimeSearch(y => y.Customer.Name.Contains(key) && y.AddTime.Value.Year == lastmonth.Year && y.AddTime.Value.Month == lastmonth.Month);
                        }
                        else
                        {
                            // Keyless previous-month query.
                            lastList = meetService.AccordingTimeSearch(y => y.AddTime.Value.Year == lastmonth.Year && y.AddTime.Value.Month == lastmonth.Month);
                        }
                        // Same response shape as the current-month case.
                        return Json(new
                        {
                            success = true,
                            data = (from x in lastList
                                    select new
                                    {
                                        // Same projection as the current-month case.
                                        id = x.Id,
                                        //客户
                                        customerName = x.Customer.Name,
                                        customerId = x.Customer.Id,
                                        location = CommHelper.toString(x.Location).ToString() + CommHelper.toString(x.Street).ToString() + CommHelper.toString(x.Address).ToString(),
                                        beginTime = x.BeginTime,
                                        finishTime = x.FinishTime,
                                        content = x.Content,
                                        meetAddTime = x.AddTime,
                                        userFullName = x.ChargeBy.FullName,
                                        isMeet = x.IsMeet,
                                        meetUserId = x.ChargeBy.Id,
                                        stadd = x.AddBy.Name
                                    })
                        }, JsonRequestBehavior.AllowGet);
                    }
                // Every meeting, with an optional name filter.
                case "全部":
                    {
                        // Filled by one of the two branches below.
                        IList<Meet> allList;
                        if (key.Length > 0)
                        {
                            // With a key, only the name test applies.
                            allList = meetService.AccordingTimeSearch(y => y.Customer.Name.Contains(key));
                        }
                        else
                        {
                            // A null predicate is passed when no key is given.
                            allList = meetService.AccordingTimeSearch(null);
                        }
                        // Same response shape again.
                        return Json(new
                        {
                            success = true,
                            data = (from x in allList
                                    select new
                                    {
                                        // Third copy of the meeting projection.
                                        id = x.Id,
                                        //客户
                                        customerName = x.Customer.Name,
                                        customerId = x.Customer.Id,
                                        location = CommHelper.toString(x.Location).ToString() + CommHelper.toString(x.Street).ToString() + CommHelper.toString(x.Address).ToString(),
                                        beginTime = x.BeginTime,
                                        finishTime = x.FinishTime,
                                        content = x.Content,
                                        meetAddTime = x.AddTime,
                                        userFullName = x.ChargeBy.FullName,
                                        isMeet = x.IsMeet,
                                        meetUserId = x.ChargeBy.Id,
                                        stadd = x.AddBy.Name
                                    })
                        }, JsonRequestBehavior.AllowGet);

                    }
            }
            // Reached only for an unknown type value.
            return null;
        }



        /// <summary>
        /// Exports the follow-up customers picked by id to an Excel file through SaveStandardExcel.
        /// </summary>
        public ActionResult exportSchemaCustomers()
        {
            // Holds the result built after the export.
            ActionResult ar;
            // ids is a comma-separated list of customer ids.
            string ids = Request["ids"];
            // An empty selection returns a failure object with capitalised Success and Msg keys.
            // The success object below uses lowercase success and msg.
            if (string.IsNullOrEmpty(ids))
            {
                return objResult(new SysActionResult(new
                {
                    Success = false,
                    Msg = "请选择数据"
                }));
            }
            // Each comma-separated piece goes through CommHelper.toLong to become an id.
            long[] idlist = ids.Split(',').Select(x => CommHelper.toLong(x)).ToArray();
            // The selected ids are resolved to customers in one call.
            var list = LogicTaskService.RetriveFollowUpCustomersByIds(idlist);
            // The fixed file name is passed through Server.UrlDecode before it reaches
            // SaveStandardExcel.
            SaveStandardExcel(list, Server.UrlDecode("拜访计划客户列表.xls"));
            // Success is reported after SaveStandardExcel returns.
            ar = objResult(new SysActionResult(new
            {
                success = true,
                msg = "客户已导出"
            }));
            // The stored success result is returned.
            return ar;

        }

        // 选择需转入公海的客户
        public ActionResult GetCustomersInList()
        {
            // The client's JSON param is kept, but addby, isAsc, sidx and isShare are overwritten.
            // Any values the client sent for these keys are replaced, so the list is the current
            // user's non-shared customers sorted by id ascending.
            var param = JObject.Parse(Request["param"]);
            // The user id is stored as text in the JSON object.
            param["addby"] = getUserId().ToString();
            param["isAsc"] = true;
            param["sidx"] = "id";
            param["isShare"] = false;
            // proList names the extra property addTime for GetCustomers.
            IList<string> proList = new List<string>();
            proList.Add("addTime");
            // The returned result is passed to objResult unchanged.
            var result = LogicTaskService.GetCustomers(param, proList);
            return objResult(result);
        }

        #endregion



        [HttpPost]
        public ActionResult UploadFileArgs()
        {
            // Reads the file posted under the form name "xlsfile".
            HttpPostedFileBase hpf = Request.Files["xlsfile"];
            // Tab is the default delimiter. A non-empty split parameter overrides it with its
            // first character only.
            char split = '\t';
            string splitstr = Request["split"];
            if (!string.IsNullOrEmpty(splitstr))
            {
                // Only the first character counts, so a split of ",;" gives ','.
                split = splitstr[0];
            }

            // An empty file name is treated as no upload.
            if (!string.IsNullOrEmpty(hpf.FileName))
            {
                try
                {
                    // The file is saved under a GUID name in the temp folder, keeping the original
                    // extension, so parallel uploads with the same name do not collide.
                    string savePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(hpf.FileName));
                    // Writes the upload to the temp path built above.
                    hpf.SaveAs(savePath);
                    // The LinqToExcel query over column B of "Sheet1" is deferred, so defining it
                    // does not read the sheet. The response is built from GetWorkSheetByInfo
                    // below.
                    var excel = new ExcelQueryFactory(savePath);
                    var queryex = from line in excel.WorksheetNoHeader("Sheet1")
                                  select line.B.Value;
                    // Parses the upload with the chosen delimiter. A non-empty Error becomes a
                    // failure message.
                    var sheetInfo = GetWorkSheetByInfo(hpf, split);
                    if (!string.IsNullOrEmpty(sheetInfo.Error))
                    {
                        // The parser's error text is appended to the fixed prefix.
                        return Json(new { success = false, msg = "文件读取错误:" + sheetInfo.Error });
                    }
                    // Returns the parsed column descriptions to the client.
                    return Json(new { success = true, info = sheetInfo.Columns });
                }
                catch (System.Exception ex)
                {
                    // If saving or opening the temp copy throws, the same parse is tried again, so
                    // column info can still be returned when only the LinqToExcel step failed.
                    var sheetInfo = GetWorkSheetByInfo(hpf, split);
                    if (!string.IsNullOrEmpty(sheetInfo.Error))
                    {
                        // The fallback reports parse errors the same way as the try block.
                        return Json(new { success = false, msg = "文件读取错误:" + sheetInfo.Error });
                    }

                    // Columns from the fallback parse.
                    IList<UploadFileColumn> columns = sheetInfo.Columns;
                    // The fallback success response has the same shape as the main path.
                    return Json(new { success = true, info = columns });
                }
            }
            else
            {
                // The response for an upload without a file name.
                return Json(new { success = false, msg = "请选择需要上传的文件" });
            }

            return Json(new { success = false, msg = "请选择需要上传的文件" });
        }

        [HttpPost]
        public ActionResult HttpPostFile()
        {
            // Same upload field as UploadFileArgs.
            HttpPostedFileBase hpf = Request.Files["xlsfile"] as HttpPostedFileBase;
            // feedSea defaults to false and is passed to the import routines as canSea.
            bool canSea = CommHelper.toBool(Request["feedSea"], false);
            char split = '\t';
            string splitstr = Request["split"];
            // EndsWith is case-sensitive, so only a lowercase ".xlsx" name takes this branch.
            // Either way the delimiter stays tab unless split was given.
            if (string.IsNullOrEmpty(splitstr) && hpf.FileName.EndsWith(".xlsx"))
            {
                splitstr = "";
            }
            else if (!string.IsNullOrEmpty(splitstr))
            {
                // First character of the split parameter becomes the delimiter.
                split = splitstr[0];
            }
            // An empty file name goes to the failure response at the end.
            if (!string.IsNullOrEmpty(hpf.FileName))
            {
                try
                {
                    // dynamic, because the import routines' result is only read through its data
                    // member.
                    dynamic objs = null;
                    // Parses the upload and its header columns.
                    var sheetInfo = GetWorkSheetByInfo(hpf, split);
                    var empties = from c in sheetInfo.Columns
                                  where string.IsNullOrEmpty(c.Name)
                                  select c;
                    // Every column must have a name. The message gives the 1-based position of the
                    // first empty one: an empty third column gives IndexOf 2 and shows 3.
                    if (empties.Count() > 0)
                    {
                        return Json(new
                        {
                            success = false,
                            msg = "无效的栏位数据:第" + (Array.IndexOf(sheetInfo.Columns, empties.ToList()[0]) + 1) + "栏"
                        });
                    }
                    // isWeb and customerProvider pick the importer. A provider other than "ccht"
                    // or "default" leaves objs null, so the response carries null data.
                    if (isWeb)
                    {
                        switch (customerProvider)
                        {
                            case "ccht":
                                // leadtel2sales defaults to false and is passed only to the "ccht"
                                // importer.
                                bool leadtel2sales = CommHelper.toBool(Request["leadtel2sales"], false);
                                // The "ccht" path imports through LogicTaskService with the
                                // current user as owner.
                                objs = LogicTaskService.CallsChtImportData(sheetInfo.WorkSheet, getUserId(), split, canSea, leadtel2sales);
                                break;

                            case "default":
                                // Names of columns whose Option is a StaticField of type "user"
                                // are sent to ImportCusData as the user columns.
                                IEnumerable<string> sftCols = from c in sheetInfo.Columns
                                                              where c.Option != null && ((StaticField)c.Option).type == "user"
                                                              select c.Name;
                                // ImportCusData gets true and 0 as its second and third arguments.
                                // istest defaults to true when it is not posted.
                                objs = ImportCusData(sheetInfo.WorkSheet, true, 0, split, canSea, sftCols, CommHelper.toBool(Request["istest"], true));
                                break;
                        }
                    }
                    else
                    {
                        // The non-web path imports through the "ccht" routine without canSea and
                        // keeps no result, so data is null.
                        LogicTaskService.CallsChtImportData(sheetInfo.WorkSheet, getUserId(), split);
                    }
                    // Path.GetFileName strips any client-side folder from the returned file name.
                    return Json(new
                    {
                        success = true,
                        data = objs == null ? null : objs.data,
                        info = sheetInfo.Columns,
                        file = Path.GetFileName(hpf.FileName)
                    });
                }
                catch (System.Exception ex)
                {
                    // Any exception becomes a generic read error, and its details are not
                    // returned.
                    return Json(new
                    {
                        success = false,
                        msg = "文件读取错误"
                    });
                }
            }
            else
            {
                // The response when the posted file has no name.
                return Json(new
                {
                    success = false,
                    msg = "请选择需要上传的文件"
                });
            }
        }

        [HttpPost]
        public ActionResult DoImportData()
        {
            // Same upload field as the other import actions.
            HttpPostedFileBase hpf = Request.Files["xlsfile"] as HttpPostedFileBase;
            // feedSea becomes canSea, default false.
            bool canSea = CommHelper.toBool(Request["feedSea"], false);
            // removeRepetitive defaults to 0 and is passed to both importers.
            long removeRepetitiveSettings = CommHelper.toInt(Request["removeRepetitive"], 0);

            // A missing file is answered before any other work.
            if (hpf == null)
            {
                return Json(new
                {
                    success = false,
                    msg = "文件上传失败，请重试！"
                });
            }

            // Delimiter rule: a lowercase ".xlsx" without split gives the character '1'; a given
            // split gives its first character; anything else keeps tab.
            char split = '\t';
            if (string.IsNullOrEmpty(Request["split"]) && hpf.FileName.EndsWith(".xlsx"))
            {
                split = '1';
            }
            else if (!string.IsNullOrEmpty(Request["split"]))
            {
                // Only the first character of split is used.
                split = Request["split"][0];
            }


            // The upload is saved to a uniquely named temp file that keeps its extension, and
            // LinqToExcel opens that copy.
            var savePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(hpf.FileName));
            hpf.SaveAs(savePath);
            // All later reads use the first worksheet of this file.
            var excel = new ExcelQueryFactory(savePath);

            // optionExists = 1 turns on the custom-field check below.
            int optionExists = CommHelper.toInt(Request["optionExists"], 0);
            IEnumerable<string> enumerable = null;
            IList<string> tmplist = new List<string>();
            // options is a comma-separated list of 1-based column numbers. For each one the header
            // cell of the first worksheet is read, and non-null values are collected. For example,
            // "1,3" reads cells 0 and 2.
            if (!string.IsNullOrEmpty(Request["options"]))
            {
                // Empty pieces, such as those from a trailing comma, are skipped by the next
                // check.
                string[] options = Request["options"].Split(',');

                foreach (string item in options)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        // The first row is read again for every option.
                        var line = (from row in excel.WorksheetNoHeader(excel.GetWorksheetNames().First())
                                    select row).First();
                        // Subtracting 1 turns the 1-based option into the row index.
                        var tmp = line[CommHelper.toInt(item) - 1].Value != null ? true : false;
                        if (tmp)
                            tmplist.Add(line[CommHelper.toInt(item) - 1].Value.ToString());
                    }
                }
                // enumerable becomes the collected header names. It stays null when options is
                // empty.
                enumerable = tmplist.AsEnumerable<string>();
            }


            //check exists custom fields
            if (optionExists == 1)
            {
                // Holds header names that do not start with "cus".
                IList<string> tempCusfullList = new List<string>();
                //自定义字段
                IList<string> tempCusList = new List<string>();
                // Names starting with "cus" are resolved through GetCusFieldName and
                // cusFieldService. Other names are kept as standard fields.
                foreach (var singlelist in tmplist)
                {
                    if (!singlelist.StartsWith("cus"))
                    {
                        tempCusfullList.Add(singlelist);
                    }
                    else
                    {
                        // Turns the header text into the name looked up in cusFieldService.
                        string cusname = GetCusFieldName(singlelist);
                        // Looks up the expando field whose Name equals the resolved name.
                        ExpandoFields fields = cusFieldService.Get(i => i.Name == cusname);
                        // The stored field's Name is kept for the availability check below.
                        tempCusList.Add(fields.Name);
                    }
                }
                // From here enumerable holds only the standard names. Custom field ids are
                // appended later.
                enumerable = tempCusfullList.AsEnumerable<string>();

                // Same condition as the enclosing block.
                if (optionExists == 1)
                {
                    // Groups every available custom field name under the single key true, so
                    // allCusFunFieldName[true] is the full name list.
                    ILookup<bool, string> allCusFunFieldName = CustomField.Where(i => i.IsAvailable == true).ToList().ToLookup(i => true, i => i.Name);
                    //gen list exceptList
                    IList<string> exceptList = new List<string>();
                    // Custom names not among the available fields are collected. If there are any,
                    // the import stops.
                    foreach (string retrunName in tempCusList)
                    {
                        // Contains runs over the list under key true.
                        bool flag = allCusFunFieldName[true].Contains(retrunName);
                        if (!flag)
                        {
                            exceptList.Add(retrunName);
                        }
                    }

                    // The error reply lists the rejected names in data.
                    if (exceptList != null && exceptList.Count() > 0)
                    {
                        // The error reply is written through SysActionResult together with
                        // Response.
                        return objResult(new SysActionResult(new
                        {
                            success = false,
                            msg = "自定义字段处理错误",
                            data = exceptList
                        }, Response));
                    }

                    //添加
                    foreach (var resultName in tempCusList)
                    {
                        // Each accepted custom name adds the ids of matching CustomField entries
                        // as strings. enumerable ends up as the standard names followed by those
                        // ids.
                        var info = CustomField.Where(w => w.Name == resultName);
                        // Concat keeps the standard names in front, in their original order.
                        enumerable = enumerable.Concat(info.ToList().Select(w => w.Id.ToString()));

                    }
                }
            }
            // dynamic, so the importer's result can be read through obj.data.
            dynamic obj;
            if (isWeb)
            {
                // "ccht" uses LogicTaskService. Every other provider value, "default" included,
                // uses ImportCusData.
                switch (customerProvider)
                {
                    case "ccht":
                        // leadtel2sales defaults to false.
                        bool leadtel2sales = CommHelper.toBool(Request["leadtel2sales"], false);
                        // The "ccht" import reads the first worksheet without headers and passes
                        // removeRepetitiveSettings.
                        obj = LogicTaskService.CallsChtImportData(excel.WorksheetNoHeader(excel.GetWorksheetNames().First()), getUserId(), split, canSea, leadtel2sales, removeRepetitiveSettings);
                        break;

                    case "default":
                    default:
                        // The "sfts" parameter must be present; a null value would throw on Split
                        // before the import runs.
                        var sftCols = Request["sfts"].Split(',');
                        // ImportCusData gets false, the optionExists flag, the field list, teltype
                        // as a float, the sfts columns and the duplicate setting.
                        obj = ImportCusData(excel.WorksheetNoHeader(excel.GetWorksheetNames().First()), false, optionExists, split, canSea, enumerable, CommHelper.toFloat(Request["teltype"]), sftCols, removeRepetitiveSettings);
                        break;
                }
            }
            else
            {
                // Non-web import. obj is set to null, so only success is returned.
                LogicTaskService.CallsChtImportData(excel.WorksheetNoHeader(excel.GetWorksheetNames().First()), getUserId(), split, removeRepetitiveSettings);
                obj = null;
            }

            // fieldData echoes the field list used for the import.
            if (obj != null)
            {
                return Json(new
                {
                    success = true,
                    fieldData = enumerable,
                    data = obj.data
                });
            }
            else
            {
                // The response when no importer result was kept.
                return Json(new
                {
                    success = true
                });
            }
        }

        #region 按手机排查导入数据

        #endregion

        [HttpPost]
        public ActionResult HttpPostFileByself()
        {

            // Mirrors HttpPostFile, but the web path calls the Byself importers and its default
            // case catches every provider other than "ccht".
            HttpPostedFileBase hpf = Request.Files["xlsfile"] as HttpPostedFileBase;
            // feedSea defaults to false.
            bool canSea = CommHelper.toBool(Request["feedSea"], false);
            char split = '\t';
            string splitstr = Request["split"];
            // Same delimiter rule as HttpPostFile: the split value is cleared, and tab kept, when
            // none is given for a lowercase ".xlsx".
            if (string.IsNullOrEmpty(splitstr) && hpf.FileName.EndsWith(".xlsx"))
            {
                splitstr = "";
            }
            else if (!string.IsNullOrEmpty(splitstr))
            {
                // First character of split becomes the delimiter.
                split = splitstr[0];
            }
            // An empty file name goes to the failure response.
            if (!string.IsNullOrEmpty(hpf.FileName))
            {
                try
                {
                    // Stays null on the non-web path.
                    dynamic objs = null;
                    // Parses the upload and its header columns.
                    var sheetInfo = GetWorkSheetByInfo(hpf, split);
                    var empties = from c in sheetInfo.Columns
                                  where string.IsNullOrEmpty(c.Name)
                                  select c;
                    // Rejects the upload when any column lacks a name, and reports the 1-based
                    // position.
                    if (empties.Count() > 0)
                    {
                        return Json(new
                        {
                            success = false,
                            msg = "无效的栏位数据:第" + (Array.IndexOf(sheetInfo.Columns, empties.ToList()[0]) + 1) + "栏"
                        });
                    }
                    // isWeb and customerProvider choose the importer.
                    if (isWeb)
                    {
                        switch (customerProvider)
                        {
                            case "ccht":
                                // leadtel2sales defaults to false.
                                bool leadtel2sales = CommHelper.toBool(Request["leadtel2sales"], false);
                                // "ccht" goes to LogicTaskService.ByselfImportData with the
                                // current user.
                                objs = LogicTaskService.ByselfImportData(sheetInfo.WorkSheet, getUserId(), split, canSea, leadtel2sales);
                                break;

                            default:
                                // Columns whose Option is a StaticField of type "user".
                                IEnumerable<string> sftCols = from c in sheetInfo.Columns
                                                              where c.Option != null && ((StaticField)c.Option).type == "user"
                                                              select c.Name;
                                // The local ByselfImportData gets true, 0 and a final 0 in place
                                // of the istest flag used by HttpPostFile.
                                objs = ByselfImportData(sheetInfo.WorkSheet, true, 0, split, canSea, sftCols, 0);
                                break;
                        }
                    }
                    else
                    {
                        // The non-web path uses CallsChtImportData, not a Byself routine, and
                        // keeps no result.
                        LogicTaskService.CallsChtImportData(sheetInfo.WorkSheet, getUserId(), split);
                    }
                    // data is null whenever objs was not set.
                    return Json(new
                    {
                        success = true,
                        data = objs == null ? null : objs.data,
                        info = sheetInfo.Columns,
                        file = Path.GetFileName(hpf.FileName)
                    });
                }
                catch (System.Exception ex)
                {
                    // Any exception becomes the generic read error.
                    return Json(new
                    {
                        success = false,
                        msg = "文件读取错误"
                    });
                }
            }
            else
            {
                // The response when the posted file has no name.
                return Json(new
                {
                    success = false,
                    msg = "请选择需要上传的文件"
                });
            }
        }
        #region importfile
        /// <summary>
        /// Renders the view that matches the action name.
        /// </summary>
        public ActionResult ImportFile()
        {
            // No model is passed to the view.
            return View();

        }
        #endregion

        #region exportsheet
        #endregion
        #region 导入

        //导入销售单
        public ActionResult Daoru()
        {
            // Renders the view that matches the action name, with no model.
            return View();

        }

        #endregion
        #region 联系人管理

        //联系人列表
        [HttpPost]
        public ActionResult GetContactList(int pageIndex, string sKey, int? isUse)
        {
            // The page size comes from the "row" request value.
            int pageSize = CommHelper.toInt(Request["row"]);

            // Sorting by Id ascending keeps the pages stable between requests.
            IList<Order> order = new List<Order>();
            order.Add(Order.Asc("Id"));
            // The offset is pageIndex times pageSize: page 2 with row 20 skips 40. pageIndex is
            // reused as the out parameter. Rows qualify when IsUse is not false (null passes), the
            // name or remark contains sKey, and the contact is not in the recycle bin.
            IList<Contacts> clist = contactService.BeforeSearch(pageIndex * pageSize, pageSize, out pageIndex, order, x => x.IsUse != false && (x.Name.Contains(sKey) || x.Remark.Contains(sKey)) && x.InRecycleBin == false);
            // Each contact is sent as id, display name and remark.
            var cslist = (from q in clist
                          select new
                          {
                              // The display name gets UserRealName in parentheses only when it is
                              // not the empty string.
                              id = q.Id,
                              name = q.Name + (q.UserRealName.Equals("") ? "" : ("(" + q.UserRealName + ")")),
                              remark = q.Remark
                          }).ToList();
            // The list is returned wrapped in a success object.
            return objResult(new SysActionResult(new
            {
                success = true,
                data = cslist
            }));

        }

        #endregion
        #region 导入客户联系人相联系的销售单
        [HttpPost]
        public ActionResult InputSaleState()
        {
            // Holds the success result built after the export.
            ActionResult ar;
            // ids is a comma-separated list of customer ids.
            string ids = Request["ids"];
            // An empty selection returns the capitalised Success and Msg failure object.
            if (string.IsNullOrEmpty(ids))
            {
                return objResult(new SysActionResult(new
                {
                    Success = false,
                    Msg = "请选择数据"
                }));
            }

            // num feeds the count figures in the final message.
            int num = 0;
            // The ids are converted with CommHelper.toLong.
            IList<long> idlist = ids.Split(',').Select(x => CommHelper.toLong(x)).ToList();

            // Id1 names the user whose FullName starts the export file name.
            long ChargeUserId = CommHelper.toLong(Request["Id1"]);


            // Collects the customers that pass every check.
            IList<Customer> excelDecItem = new List<Customer>();
            // A customer is skipped when it is not found, is in the recycle bin, has a type other
            // than NEW, OLD_FEED or OLD_CONFIG, or was added by someone other than the current
            // user.
            foreach (long id in idlist)
            {
                // Each id is loaded on its own.
                Customer customer = customerService.GetCusById(id);
                if (customer != null)
                {
                    // Customers in the recycle bin are left out.
                    if (customer.InRecycleBin)
                    {
                        continue;
                    }
                    // Only the three listed customer types continue.
                    if (customer.Type != (int)CustomerType.NEW && customer.Type != (int)CustomerType.OLD_FEED && customer.Type != (int)CustomerType.OLD_CONFIG)
                    {
                        continue;
                    }
                    // Only customers added by the current user continue.
                    if (customer.AddBy.Id != getUserId())
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }

                // An HQL query for the primary contact that has UseStatue 1 and a positive id.
                var contactList = customerService.getOneByHql("select Contact from CusContact where Customer=" + customer.Id + " and IsPrimary=1 and Contact.UseStatue = 1 and Contact.Id > 0");
                // Customers reaching this point go into the export.
                excelDecItem.Add(customer);

            }

            // The file name joins the Id1 user's full name, today's date as yyyy-MM-dd and the
            // client's address.
            SaveStandardExcel(excelDecItem, userService.Load(ChargeUserId).FullName + "-" + System.DateTime.Now.ToString("yyyy-MM-dd") + "导出Excel-" + Request.UserHostAddress + ".xls");
            // The message shows num and then the id count minus num.
            ar = objResult(new SysActionResult(new
            {
                success = true,
                msg = "转交客户成功" + num + "条已经转交" + (idlist.Count() - num) + "条无效"
            }));
            // Returns the stored result.
            return ar;
        }
        #endregion

        #region  潜客池
        #endregion

        #region 售后回访数据中心
        /// <summary>
        /// 取得回访明细列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult EvaluateDetail(int pageIndex, string sKey, int? isUse)
        {
            // The page size comes from the "row" request value.
            int pageSize = CommHelper.toInt(Request["row"]);
            // Collects the filters sent to saleService.Search.
            Dictionary<string, object> search = new Dictionary<string, object>();
            // Each filter is added only when its value is present, is not "全部", and is not the
            // literal text "undefined".
            if (Request["reservestatus"] != "全部" && Request["reservestatus"] != "undefined" && !string.IsNullOrEmpty(Request["reservestatus"]))
            {
                search.Add("reservestatus", Request["reservestatus"]);
            }
            if (Request["reservetime"] != "全部" && Request["reservetime"] != "undefined" && !string.IsNullOrEmpty(Request["reservetime"]))
            {
                // reservetime is passed through as the raw request string.
                search.Add("reservetime", Request["reservetime"]);
            }
            if (Request["reservebymonth"] != "全部" && Request["reservebymonth"] != "undefined" && !string.IsNullOrEmpty(Request["reservebymonth"]))
            {
                // The reservebymonth value is stored under the key "reservebytime".
                search.Add("reservebytime", Request["reservebymonth"]);
            }
            // When either flag is set, both entries are added. Without bylocation the location
            // stays empty and maps to "宣城". Without bychargeuser, reservebyid is 0.
            if (CommHelper.toBool(Request["bylocation"]) || CommHelper.toBool(Request["bychargeuser"]))
            {
                var location = "";
                long uid = 0;
                if (CommHelper.toBool(Request["bylocation"]))
                {
                    // The ?. operator gives a null location when the user has no group, which also
                    // maps to "宣城".
                    location = userService.Load(getUserId()).Group?.Name;
                }
                if (CommHelper.toBool(Request["bychargeuser"]))
                {
                    // The current user's id becomes reservebyid.
                    uid = getUserId();
                }
                // Only the exact group name "合肥公司" gives "合肥".
                search.Add("locationmark", location == "合肥公司" ? "合肥" : "宣城");
                // Added together with locationmark, so the two keys always come as a pair.
                search.Add("reservebyid", uid);
            }
            if (Request["eler"] != "全部" && Request["eler"] != "undefined" && !string.IsNullOrEmpty(Request["eler"]))
            {
                // eler is sent when it is present, not "全部" and not "undefined".
                search.Add("eler", Request["eler"]);
            }
            if (Request["elei"] != "全部" && Request["elei"] != "undefined" && !string.IsNullOrEmpty(Request["elei"]))
            {
                // elei follows the same rule as eler.
                search.Add("elei", Request["elei"]);
            }
            // Any certain value other than "undefined", even "false", adds true.
            if (Request["certain"] != "undefined" && !string.IsNullOrEmpty(Request["certain"]))
            {
                search.Add("certain", true);
            }

            // Sales qualify when their OriginalCustomer name contains sKey and Status is below
            // zero. Sales without an OriginalCustomer are excluded. The offset is pageIndex times
            // pageSize.
            var _salelist = saleService.Search(pageIndex * pageSize, pageSize, out pageIndex, search, x => (x.OriginalCustomer == null ? false : x.OriginalCustomer.Name.Contains(sKey)) && x.Status < 0);
            // Fills the evaluation fields of the fetched sales before the projection reads them.
            saleService.FillEvaluate(_salelist);
            // Projects each sale with its people, customer, times and evaluation data.
            var _list = from sale in _salelist
                        select new
                        {
                            // charges and prices become "" when null. chargestatus is the name of
                            // the OrderStatus member for Status, or the number when no member
                            // matches. ER and EI carry the evaluation values.
                            addtime = sale.AddTime,
                            adduserid = sale.AddBy.Id,
                            addusername = sale.AddBy.FullName,
                            chargeusername = sale.ChargeBy.FullName,
                            chargeuserid = sale.ChargeBy.Id,
                            charges = sale.Charges == null ? "" : CommHelper.toString(sale.Charges),
                            concactid = sale.Contact.Id,
                            concact = sale.Contact.Name,
                            customerid = sale.Customer.Id,
                            customer = sale.Customer.Name,
                            id = sale.Id,
                            name = sale.Name,
                            prices = sale.Result == null ? "" : CommHelper.toString(sale.Result),
                            reservestatus = sale.EvaluateStatus,
                            reservetime = sale.ReserveTime,
                            visittime = sale.VisitTime,
                            chargetime = sale.ApprovingTime,
                            chargestatus = ((OrderStatus)sale.Status).ToString(),
                            ER = sale.EvaluateR,
                            EI = sale.EvaluateI,
                        };
            // Wraps the projected sales in a success object.
            ActionResult ret = objResult(new SysActionResult(new
            {
                success = true,
                data = _list
            }));
            // Returns the wrapped list.
            return ret;
        }
        #endregion 售后数据回访数据中心
    }
}
