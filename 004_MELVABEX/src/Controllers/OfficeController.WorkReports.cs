/*
 * Serves the work-report screens: choosing a receiver, listing users, sending, saving, reassigning
 * or cancelling a report, and reading report lists and details. Each action takes the signed-in
 * user's id from MELVABEXSessionManager, reads form fields and usually a JSON array in
 * Request["data"], hands the work to threeManageService, and returns JSON with GET allowed. The
 * three write actions share one loop: for each array item they look up the WorkAndFinance record
 * keyed by system code 2 and the item's DailReportId, delete it, refill it, add it to a growing
 * list, and call SendDaily or SaveDaily according to the btnflag member. The read actions build
 * JObjects and pass them through the OnParse hooks before serializing.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web.Mvc;
using Common.Logging;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Spring.Context;
using Spring.Context.Support;

using Brivenex.QDF.IDAL;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;

using Newtonsoft.Json.Linq;

#endregion

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {



        /// <summary>
        /// 工作汇报-获取接收人
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult CommonUserLst()
        {

            // The receiver lookup is keyed only on the signed-in user's id; nothing from the
            // request is read.
            var id = MELVABEXSessionManager.Identity().Current.Id;
            // The "1=1" node is an always-true condition, so the only input that narrows the query
            // is the user id.
            var list = threeManageService.GetCommonUser(new Brivenex.QDF.Core.QueryAction.NowhereNode("1=1"),id);

            var args = new ParseEntityEventArgs();
            args.JObject = new JObject();
            // Despite its name, list is a single object, and only its Name is copied, under the
            // key "UserName".
            args.JObject.Add("UserName", list.Name);
            args.Entity = list;

            // The hook receives both the entity and the prepared JObject, and whatever it leaves
            // in args.JObject is what gets returned as Data.
            OnParseCommonUser(args, null);
            return Json(new SysActionResult
            {
                Data = args.JObject,
                Success = true
            }, JsonRequestBehavior.AllowGet);

        }



        /// <summary>
        /// 工作汇报-用户列表
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult GetDailReportUserLst()
        {
            var id = MELVABEXSessionManager.Identity().Current.Id;
          

            // The result carries a Users collection; the loop below maps each entry to one JSON
            // object.
            var list = threeManageService.GetUserWorkData(new Brivenex.QDF.Core.QueryAction.NowhereNode("1=1"),id);

            var result = new List<JObject>();
            foreach (var daily in list.Users)
            {
                // Keys come from the DailReportUser.E member names. OnParseUser gets a BasicList
                // holding only Total (the user count), and the JObject it hands back is what gets
                // collected. An empty Users collection yields an empty JSON array.
                result.Add(
                    new ParseEntityEventArgs
                    {
                        JObject = new JObject
                        {
                            {DailReportUser.E.UserId.ToString(), daily.UserId},
                            {DailReportUser.E.UserName.ToString(), daily.UserName},
                            {DailReportUser.E.UserPost.ToString(), daily.UserPost},
                            {DailReportUser.E.WorkTarget.ToString(), daily.WorkTarget}
                        },
                        Entity = daily
                    }
                        .OnParseUser(new BasicList<ParseEntityEventArgs> {Total = list.Users.Count}, null)
                        .JObject);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 添加审批人
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult DailyReportAddAllot()
        {
            var id = MELVABEXSessionManager.Identity().Current.Id;
            // The value comes from the daily.TodayWorkPlan field, gets a label prefix, and is
            // later joined with todayWorkDone into PurchaseContent.
            var tomorrowWorkPlan = "记工作日报："+Request["daily.TodayWorkPlan"]; ;
            var todayWorkDone = "今日完成工作：" + Request["daily.TodayWorkDone"];
            var items = Request["data"];
            // data must be a JSON array string; a missing field or a JSON object instead of an
            // array makes this line throw.
            var JSONObj = (JArray)JsonConvert.DeserializeObject(items);
            bool bol = false;
            List<Object> entitys = new List<object>();
            var daily = new SysActionResult();
            // detail is never filled in this action, so SendDaily or SaveDaily always receives an
            // empty DailReportDetail.
            DailReportDetail detail = new DailReportDetail();
          
            foreach (var item in JSONObj)
            {
                var user = userBLL.GetUserById(id);
                var work = new WorkAndFinance();
                work.SystemName = 2;
                // A record is keyed by the pair (2, DailReportId), and the same key is written
                // back onto the refilled record below.
                work.SystemPk = Convert.ToInt64(item["DailReportId"]);
                var wo = new WorkAndFinance();
                try
                {
                    // If nothing is stored under that key, the object created just above is kept,
                    // so wo is non-null from here on.
                    wo = workService.Get(work.SystemName, work.SystemPk) ?? wo;
                    if (wo != null)
                    {
                        // The delete runs inside a TranScopeWrapper created with AlwaysCreateNew,
                        // apart from whatever scope the later save uses.
                        using (var txt = new TranScopeWrapper(TranStrategy.AlwaysCreateNew))
                        {
                            workService.Delete(wo);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure in the lookup or the delete is swallowed and replaced by a new
                    // record, so the loop still goes on to save this item.
                    wo = new WorkAndFinance();
                }
                // Auditind must convert to a boolean; a value that does not convert throws and
                // ends the request.
                bol = Convert.ToBoolean(item["Auditind"]);
                // The session value is overwritten on each pass, so after the loop it holds the
                // last item's DailReportId.
                Session["DailReportId"] = item["DailReportId"];
                wo.SystemPk = Convert.ToInt64(item["DailReportId"]);

                wo.Code = "UserDaily";
                wo.ApplyUser = userBLL.GetUserById(id).UserName;
                wo.Adept = userBLL.GetUserById(id).Group.Name;
                wo.ApplyDate = todayWorkDone;
                wo.Formulator = userBLL.GetUserById(id).FullName;
                wo.FormulatorTime = DateTime.Now;
                wo.SystemName = work.SystemName;
                wo.MsgType = 1;
                wo.FormNumber = "";
                wo.EngineeringType = 0;
                wo.EngineeringName = userBLL.GetUserById(id).UserName + "今日工作";
                // CP is the full name of the user whose id is in the item's UserId, while the
                // applicant fields above come from the signed-in user.
                wo.CP = userBLL.GetUserById(Convert.ToInt64(item["UserId"])).FullName;
                wo.CreateBy = userBLL.GetUserById(id);
                wo.CreateTime = DateTime.Now;
                wo.State = 1;
                wo.StateData = "工作汇报审批";
                wo.PurchaseContent = todayWorkDone + ";" + tomorrowWorkPlan;
                var args2 = new ParseEntityEventArgs();
                // entitys is not cleared between items, so each service call gets every record
                // built so far. With two items, the first call gets [wo1] and the second gets
                // [wo1, wo2].
                entitys.Add(wo);
                // btnflag is a controller member that this action does not set. Only the exact
                // string "1" selects SendDaily; any other value, null included, selects SaveDaily.
                if (btnflag == "1")
                {
                    daily = this.threeManageService.SendDaily(id, detail, bol, entitys);
                }
                else
                {

                    daily = this.threeManageService.SaveDaily(id, detail, bol, entitys);

                }
                // CommonSelect post-processes each result with an empty args2. Only the result of
                // the last item is returned, and an empty array returns the blank SysActionResult
                // created above.
                daily = CommonSelect(daily, args2, id);

            }

            return Json(daily, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 修改工作审批人
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult DailyReportAllot()
        {
            var id = MELVABEXSessionManager.Identity().Current.Id;
            // Unlike DailyReportAddAllot, these fields are used raw, with no label prefixes, and
            // the plan comes from daily.TomorrowWorkPlan.
            var tomorrowWorkPlan = Request["daily.TomorrowWorkPlan"]; ;
            var todayWorkDone = Request["daily.TodayWorkDone"];
            var items = Request["data"];
            var JSONObj = (JArray)JsonConvert.DeserializeObject(items);
            DailReportDetail detail = new DailReportDetail();
            // Only the first array element supplies the detail id and text, so an empty array
            // throws here.
            detail.Id = Convert.ToInt64(JSONObj[0]["DailReportDetailId"]);
            detail.TodayWorkDone = Convert.ToString(JSONObj[0]["DailReportTodayWorkDone"]);

            var ioll = default(bool);
            // Auditind picks one of three branches. "true" or "false" parses as a boolean and
            // takes the first branch. A non-boolean value such as "1" goes to the numeric checks:
            // nonzero takes the second branch and 0 takes the third. Text that is neither boolean
            // nor an integer throws in Convert.ToInt64.
            var IsOk = bool.TryParse(Convert.ToString(JSONObj[0]["Auditind"]), out ioll);
            var daily = new SysActionResult();
            if (IsOk)
            {
                //公共模块结束工作任务
                var publicYes = workService.Get(2, detail.Id);
                // Here the public-module record is looked up by the detail id, not by
                // DailReportId. Any task found is stopped before the report is modified.
                if (publicYes != null)
                {
                    workService.stopWork(publicYes.Id);
                }
                // The parsed boolean and true are passed as the two flags of ModifyDaily.
                daily = this.threeManageService.ModifyDaily(id, detail, ioll, true);
            }
            else if (Convert.ToInt64(JSONObj[0]["Auditind"]) != 0)

            {
                //公共模块结束工作任务
                var publicYes = workService.Get(2, detail.Id);
                if (publicYes != null)
                {
                    workService.stopWork(publicYes.Id);
                }
                bool bol = false;
                List<Object> entitys = new List<object>();
                // This is the same per-item rebuild as in DailyReportAddAllot, except that
                // ApplyDate and PurchaseContent use the unlabelled field values.
                foreach (var item in JSONObj)
                {
                    var user = userBLL.GetUserById(id);
                    var work = new WorkAndFinance();
                    work.SystemName = 2;
                    work.SystemPk = Convert.ToInt64(item["DailReportId"]);
                    var wo = new WorkAndFinance();
                    try
                    {
                        wo = workService.Get(work.SystemName, work.SystemPk) ?? wo;
                        if (wo != null)
                        {
                            using (var txt = new TranScopeWrapper(TranStrategy.AlwaysCreateNew))
                            {
                                workService.Delete(wo);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        wo = new WorkAndFinance();
                    }
                    bol = Convert.ToBoolean(item["Auditind"]);
                    Session["DailReportId"] = item["DailReportId"];
                    wo.SystemPk = Convert.ToInt64(item["DailReportId"]);

                    wo.Code = "UserDaily";
                    wo.ApplyUser = userBLL.GetUserById(id).UserName;
                    wo.Adept = userBLL.GetUserById(id).Group.Name;
                    wo.ApplyDate = todayWorkDone;
                    wo.Formulator = userBLL.GetUserById(id).FullName;
                    wo.FormulatorTime = DateTime.Now;
                    wo.SystemName = work.SystemName;
                    wo.MsgType = 1;
                    wo.FormNumber = "";
                    wo.EngineeringType = 0;
                    wo.EngineeringName = userBLL.GetUserById(id).UserName + "今日工作";
                    wo.CP = userBLL.GetUserById(Convert.ToInt64(item["UserId"])).FullName;
                    wo.CreateBy = userBLL.GetUserById(id);
                    wo.CreateTime = DateTime.Now;
                    wo.State = 1;
                    wo.StateData = "工作汇报审批";
                    wo.PurchaseContent = todayWorkDone + ";" + tomorrowWorkPlan;
                    var args2 = new ParseEntityEventArgs();
                    entitys.Add(wo);
                    if (btnflag == "1")
                    {
                        daily = this.threeManageService.SendDaily(id, detail, bol, entitys);
                    }
                    else
                    {

                        daily = this.threeManageService.SaveDaily(id, detail, bol, entitys);

                    }
                    daily = CommonSelect(daily, args2, id);

                }



                // This branch returns from inside itself, so the final return below serves only
                // the boolean and zero branches.
                return Json(daily, JsonRequestBehavior.AllowGet);

            }


            else if (Convert.ToInt64(JSONObj[0]["Auditind"]) == 0)

            {
                //公共模块结束工作任务
                var publicYes = workService.Get(2, detail.Id);
                if (publicYes != null)
                {
                    workService.stopWork(publicYes.Id);
                }
                // The zero case calls the five-argument overload with false, false, true. If no
                // branch matches, the blank SysActionResult is returned.
                daily = this.threeManageService.ModifyDaily(id, detail, false, false, true);
            }

            return Json(daily, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 发送工作汇报
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult DailyReport()
        {

            // Missing fields become empty strings, so the blank checks and the concatenation below
            // never see null.
            var todayWorkPlan = Request["daily.TodayWorkPlan"]??"";
            var tomorrowWorkPlan = Request["daily.TomorrowWorkPlan"]??"";
            var todayWorkDone = Request["daily.TodayWorkDone"]??"";
            if (!string.IsNullOrWhiteSpace(todayWorkPlan))
            {
                // Each non-blank section is HTML-encoded, its newlines are replaced by a <br/>
                // plus indentation, and the result is wrapped in a heading row and a content row.
                // For example, "a\nb" becomes "a<br/>&nbsp;…b" inside the second row.
                todayWorkPlan =@"<tr><td height=\""34\""><font color=\""#6598c2\"" face=\""黑体\"" style=\""background-color: rgb(249, 253,255); font-weight: bold;\"">工作进度计划：</font></td></tr><tr>
<td height=\""66\""  align=\""left\""  >&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + System.Web.HttpUtility.HtmlEncode(todayWorkPlan).Replace("\n", "<br/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;")+ "</td></tr>";
            }
            if (!string.IsNullOrWhiteSpace(tomorrowWorkPlan))
            {
                tomorrowWorkPlan = @"<tr><td height=\""34\""><font color=\""#6598c2\"" face=\""黑体\"" style=\""background-color: rgb(249, 253,255); font-weight: bold;\"">&nbsp;明天工作计划：</font></td></tr><tr>
<td height=\""66\""  align=\""left\""  >&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + System.Web.HttpUtility.HtmlEncode(tomorrowWorkPlan).Replace("\n", "<br/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;") + "</td></tr>";
            }
            if (!string.IsNullOrWhiteSpace(todayWorkDone))
            {
                todayWorkDone = @"<tr><td height=\""34\""><font color=\""#6598c2\"" face=\""黑体\"" style=\""background-color: rgb(249, 253,255); font-weight: bold;\"">&nbsp;今日完成工作：</font></td></tr><tr>
<td height=\""66\""  align=\""left\""  >&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + System.Web.HttpUtility.HtmlEncode(todayWorkDone).Replace("\n", "<br/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;") + "</td></tr>";
            }

            // The sections are joined as plan, done, then tomorrow. A blank section adds nothing,
            // so all three blank gives an empty content.
            var content = todayWorkPlan + todayWorkDone+ tomorrowWorkPlan;

            var id = MELVABEXSessionManager.Identity().Current.Id;

            var items = Request["data"];
            var JSONObj = (JArray)JsonConvert.DeserializeObject(items);
            bool bol = false;
            List<Object> entitys = new List<object>();
            var daily = new SysActionResult();
            DailReportDetail detail = new DailReportDetail();
            foreach (var item in JSONObj)
            {
                var user = userBLL.GetUserById(id);
                var work = new WorkAndFinance();
                work.SystemName = 2;
                work.SystemPk = Convert.ToInt64(item["DailReportId"]);
                var wo = new WorkAndFinance();
                // This action has no try/catch around the lookup and delete, so a failure there
                // ends the request.
                wo = workService.Get(work.SystemName, work.SystemPk) ?? wo;
                if (wo != null)
                {
                    using (var txt = new TranScopeWrapper(TranStrategy.AlwaysCreateNew))
                    {
                        workService.Delete(wo);
                    }
                }
                bol = Convert.ToBoolean(item["Auditind"]);
                Session["DailReportId"] = item["DailReportId"];
                wo.SystemPk = Convert.ToInt64(item["DailReportId"]);

                wo.Code = "UserDaily";
                wo.ApplyUser = userBLL.GetUserById(id).UserName;
                wo.Adept = userBLL.GetUserById(id).Group.Name;
                // ApplyDate receives the HTML fragment built for todayWorkDone, not the raw text.
                wo.ApplyDate = todayWorkDone;
                wo.Formulator = userBLL.GetUserById(id).FullName;
                wo.FormulatorTime = DateTime.Now;
                wo.SystemName = work.SystemName;
                wo.MsgType = 1;
                wo.FormNumber = "";
                wo.EngineeringType = 0;
                // The project name here ends in a different suffix than in the two actions above.
                wo.EngineeringName = userBLL.GetUserById(id).UserName + "工作汇报";
                wo.CP = userBLL.GetUserById(Convert.ToInt64(item["UserId"])).FullName;
                wo.CreateBy = userBLL.GetUserById(id);
                wo.CreateTime = DateTime.Now;
                wo.State = 1;
                wo.StateData = "工作汇报审批";
                // PurchaseContent holds the combined HTML table rows.
                wo.PurchaseContent = content;
                var args2 = new ParseEntityEventArgs();
                entitys.Add(wo);
                if (btnflag == "1")
                {
                    daily = this.threeManageService.SendDaily(id, detail, bol, entitys);
                }
                else
                {

                    daily = this.threeManageService.SaveDaily(id, detail, bol, entitys);

                }
                daily = CommonSelect(daily, args2, id);

            }

            return Json(daily, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 作废工作汇报
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult DailyReportCancel()
        {
            var id = MELVABEXSessionManager.Identity().Current.Id;

            var items = Request["data"];
            var JSONObj = (JArray)JsonConvert.DeserializeObject(items);
            DailReportDetail detail = new DailReportDetail();
            // Only the first array element's DailReportDetailId is used to cancel.
            detail.Id = Convert.ToInt64(JSONObj[0]["DailReportDetailId"]);
            // The flags false, true distinguish this call from the modify and read calls elsewhere
            // in this controller.
            var daily = threeManageService.ModifyDaily(id, detail, false, true);




            return Json(daily, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 返回工作日常明细
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult GetMyDailReport()
        {
            var id = MELVABEXSessionManager.Identity().Current.Id;

            var items = Request["data"];
            var JSONObj = (JArray)JsonConvert.DeserializeObject(items);
            DailReportDetail detail = new DailReportDetail();
            // As in the cancel action, the detail id comes only from the first array element.
            detail.Id = Convert.ToInt64(JSONObj[0]["DailReportDetailId"]);
            // This call passes no flags, just the user and detail id, and its result is returned
            // unchanged.
            var daily = threeManageService.ModifyDaily(id, detail);
            return Json(daily, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 下级工作日报-userID
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult GetSubordinateDailReport()
        {
            
            // Convert.ToBoolean turns a missing flag into false, which selects the filtered path
            // below.
            var flag = Convert.ToBoolean(Request["flag"]);
            var userId = (long?)null;
            var startTime = (DateTime?)null;
            var endTime = (DateTime?)null;
            // When flag is false, all three filters are read. A missing userId converts to 0 and a
            // missing date to DateTime.MinValue. When flag is true, all three stay null.
            if (!flag)
            {
                userId = Convert.ToInt64(Request["userId"]);
                startTime = Convert.ToDateTime(Request["startTime"]);
                endTime = Convert.ToDateTime(Request["endTime"]);
            }
            var id = MELVABEXSessionManager.Identity().Current.Id;
            
            // Here a specific subordinate id can be passed, whereas GetMySubordinate always passes
            // null for it.
            var list = threeManageService.GetMyReportList(new Brivenex.QDF.Core.QueryAction.NowhereNode("1=1"),id,userId,startTime,endTime);

            var result = new List<JObject>();
            foreach (var daily in list)
            {
                // A State of 0 maps to one label and any other value to the other. Time is
                // formatted as a year-month-day string, and ReadMark is included only in this
                // list.
                result.Add(
                    new ParseEntityEventArgs
                    {
                        JObject = new JObject
                    {
                        {DailReportDetail.E.Id.ToString(), daily.Id},
                        {DailReportDetail.E.UserName.ToString(), daily.UserName},
                        {DailReportDetail.E.Time.ToString(), daily.Time.ToString("yyyy年MM月dd日") },
                        {DailReportDetail.E.TodayWorkAmount.ToString(), daily.TodayWorkAmount},
                        {DailReportDetail.E.TomorrowWorkPlan.ToString(), daily.TomorrowWorkPlan},
                        {DailReportDetail.E.State.ToString(), daily.State==0?"已提交":"已批阅"},
                        {DailReportDetail.E.ReadMark.ToString(), daily.ReadMark}
                    },
                        Entity = daily
                    }
                        .OnParseDailReportDetail(new BasicList<ParseEntityEventArgs> {Total = list.Count}, null)
                        .JObject);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }



        /// <summary>
        /// 工作汇报-点详细id
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult GetSubDailReport()
        {
            // data here is a plain numeric id, not a JSON array. A missing value converts to 0.
            var id = Convert.ToInt64(Request["data"]);
          
            // The returned detail is dereferenced right away, so a lookup that returns null throws
            // below.
            var list = threeManageService.GetDetailInfo(id);

            var userName = list.UserName;
            var time = list.Time.ToString("yyyy年MM月dd日");
            // Every text field goes through GetPlan. The keys TodayWorkPiana and TodayWorkPian
            // come from the TodayWorkPlan and TodayWorkPian properties respectively.
            var TodayWorkPiana = GetPlan(list.TodayWorkPlan);
            var TodayWorkPian = GetPlan(list.TodayWorkPian);
            var workWaring = GetPlan(list.WorkWaring);
            var TomorrowWorkPlan = GetPlan(list.TomorrowWorkPlan);
            // UpdateTime is turned into a string with the server's current culture.
            var UpdateTime = list.UpdateTime.ToString();
            var ReadMark = GetPlan(list.ReadMark);
            var args = new ParseEntityEventArgs();
            args.JObject = new JObject();
            args.JObject.Add("UserName", userName);
            args.JObject.Add("Time", time);
            args.JObject.Add("TodayWorkPiana", TodayWorkPiana);
            args.JObject.Add("TodayWorkPian", TodayWorkPian);
            args.JObject.Add("workWaring", workWaring);
            args.JObject.Add("TomorrowWorkPlan", TomorrowWorkPlan);
            args.JObject.Add("UpdateTime", UpdateTime);
            args.JObject.Add("ReadMark", ReadMark);
            args.Entity = list;

            // The hook can still change args.JObject before it is wrapped as Data.
            OnParseDailReportDetail(args, null);
            return Json(new SysActionResult
            {
                Data = args.JObject,
                Success = true
            }, JsonRequestBehavior.AllowGet);

        }





        /// <summary>
        /// 工作汇报-列表
        /// </summary>
        /// <returns></returns>
        public virtual ActionResult GetMySubordinate()
        {

            // The date range is applied only when flag is false; a missing flag counts as false.
            var flag = Convert.ToBoolean(Request["flag"]);
            var startTime = (DateTime?)null;
            var endTime = (DateTime?)null;
            if (!flag)
            {
                startTime = Convert.ToDateTime(Request["startTime"]);
                endTime = Convert.ToDateTime(Request["endTime"]);
            }
            var id = MELVABEXSessionManager.Identity().Current.Id;

            // A null userId leaves the subordinate unfiltered; only the current user and the
            // optional date range restrict the list.
            var list = threeManageService.GetMyReportList(new Brivenex.QDF.Core.QueryAction.NowhereNode("1=1"),id,null,startTime,endTime);

            var result = new List<JObject>();
            foreach (var daily in list)
            {
                // The same mapping as GetSubordinateDailReport, but without the ReadMark field.
                result.Add(
                    new ParseEntityEventArgs
                    {
                        JObject = new JObject
                        {
                            {DailReportDetail.E.Id.ToString(), daily.Id},
                            {DailReportDetail.E.UserName.ToString(), daily.UserName},
                            {DailReportDetail.E.Time.ToString(), daily.Time.ToString("yyyy年MM月dd日")},
                            {DailReportDetail.E.TodayWorkAmount.ToString(), daily.TodayWorkAmount},
                            {DailReportDetail.E.TomorrowWorkPlan.ToString(), daily.TomorrowWorkPlan},
                            {DailReportDetail.E.State.ToString(), daily.State==0?"已提交":"已批阅"}
                        },
                        Entity = daily
                    }
                        .OnParseDailReportDetail(new BasicList<ParseEntityEventArgs> {Total = list.Count}, null)
                        .JObject);
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the same JSON shape as GetSubDailReport from a detail id in Request["data"]:
        /// UserName, Time, the GetPlan-processed text fields, UpdateTime and ReadMark, passed
        /// through OnParseDailReportDetail and wrapped in a successful SysActionResult.
        /// </summary>
        public virtual ActionResult GetdetailId()
        {
            var id = Convert.ToInt64(Request["data"]);
          

            // As in GetSubDailReport, a missing data value becomes id 0, and a null detail throws
            // on the next line.
            var list = threeManageService.GetDetailInfo(id);

            var userName = list.UserName;
            var time = list.Time.ToString("yyyy年MM月dd日");
            var TodayWorkPiana = GetPlan(list.TodayWorkPlan);
            var TodayWorkPian = GetPlan(list.TodayWorkPian);
            var workWaring = GetPlan(list.WorkWaring);
            var TomorrowWorkPlan = GetPlan(list.TomorrowWorkPlan);
            var UpdateTime = list.UpdateTime.ToString();
            var ReadMark = GetPlan(list.ReadMark);
            var args = new ParseEntityEventArgs();
            args.JObject = new JObject();
            args.JObject.Add("UserName", userName);
            args.JObject.Add("Time", time);
            args.JObject.Add("TodayWorkPiana", TodayWorkPiana);
            args.JObject.Add("TodayWorkPian", TodayWorkPian);
            args.JObject.Add("workWaring", workWaring);
            args.JObject.Add("TomorrowWorkPlan", TomorrowWorkPlan);
            args.JObject.Add("UpdateTime", UpdateTime);
            args.JObject.Add("ReadMark", ReadMark);
            args.Entity = list;

            // The hook runs after every key has been added, so it sees the complete object.
            OnParseDailReportDetail(args, null);

            return Json(new SysActionResult
            {
                Data = args.JObject,
                Success = true
            }, JsonRequestBehavior.AllowGet);



        }


    }



}
