/*
 * Serves the office calendar actions as JSON: schedule entries are read, added, edited, moved by
 * drag and sent to the recycle bin; calendar categories are listed and maintained; and an article
 * comment can be deleted with its article's comment count adjusted. Entities arrive already bound
 * as parameters and persist themselves through Save, Update and Delete. Work on other entities
 * goes through the query factory's repository, which needs SubmitChange after Update or Save.
 * Every action answers through ToJson, and detail and category responses also pass a parser
 * delegate that is built once into a field and then reused.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 办公室
    /// </summary>
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Five delegates, each created on first use by its own action and reused afterwards; all
        /// wrap ParseAddByAction and are handed to ToJson together with that action's data.
        /// </summary>
        private Action<SysActionResult> calendarDetailParser, categoryListParser, categoryDetailParser, categoryAddParser, categoryEditParser;

        /// <summary>
        /// 删除信息评论
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("删除评论")]
        public ActionResult ArticlesCommentDel(ICBCRMQueryFactory factory, ArticlesComment model, MemberShip memberShip, long id)
        {
            Articles a = null;
            // The comment is deleted before ArticlesId is read, so the article id comes from the
            // bound model rather than from a reload.
            model.Delete();
            var aid = model.ArticlesId;
            long? ra = aid;
            // Only a positive article id triggers a lookup; a null, zero or negative id leaves the
            // article null and skips the count update.
            if (ra != null && ra > 0)
            {
                a = factory.Create<Articles>().FirstOrDefault(m => m.Id == aid);
            }
            //更新统计评论数量
            if (a != null)
            {
                // The count is clamped at zero: 3 becomes 2, while 0 or null is written as 0, so
                // repeated deletes never drive it negative.
                int? n = a.CommentCount;
                if (n != null && n > 0)
                {
                    a.CommentCount = a.CommentCount - 1;
                    factory.Repository.Update(a);
                    factory.Repository.SubmitChange();
                }
                else
                {
                    a.CommentCount = 0;
                    factory.Repository.Update(a);
                    factory.Repository.SubmitChange();
                }
            }
            // Success is reported whether or not an article was found or updated.
            return this.ToJson(true, "提交成功！", "alert", null, null);
        }

        /// <summary>
        /// 日程行程
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("查看日程行动")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Calendar(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // isSelf starts true, and only the NoLimitAuth data scope turns it false; having no
            // current member, CustomAth, MeAuth or any other modal leaves it true.
            var a = true;
            // The ThrowException behaviour is passed here, unlike the Return behaviour that the
            // write actions use and then branch on.
            if (memberShip.Current != null && memberShip.HasAuthorize(4030000, 0, AuthCheckBehavior.ThrowException))
            {
                var model = memberShip.GetDataAuth(4030000);
                switch (model.RoleDataAuth.DataAuthModal)
                {
                    case DataAuthModal.CustomAth:
                        a = true;
                        break;
                    case DataAuthModal.MeAuth:
                        a = true;
                        break;
                    case DataAuthModal.NoLimitAuth:
                        a = false;
                        break;
                }
            }
            return this.ToJson(true, "", "alert", new
            {
                isSelf = a
            }, null);
        }



        /// <summary>
        /// 转化
        /// </summary>
        /// <param name="rource"></param>
        /// <returns></returns>
        List<object[]> ConverToArray(List<Calendars> rource)
        {
            var list = new List<object[]>();
            if(rource != null && rource.Count >0)
            {
                // num is 8 minus the current time zone and is the same for every item, so with a
                // time zone of 0 each time is shifted by 8 hours.
                var ptime=8;
                int timezone = CommonMethod.GetTimeZone();//现在时区
                foreach (var item in rource)
                {
                    int num = (ptime - timezone);//偏移时差
                    // The shifted times feed only the cross-day flag below; the start and end
                    // strings sent out use the unshifted values. StartTime and EndTime must be
                    // set, or Value throws.
                    DateTime start = item.StartTime.Value.AddHours(num) ;
                    DateTime end = item.EndTime.Value.AddHours(num);
                  // Joins both attendee lists with a comma, and adds no comma when
                  // OtherAttendeeNames is empty.
                  string  atte = item.AttendeeNames + ((String.IsNullOrEmpty(item.OtherAttendeeNames)) ? "" : "," + item.OtherAttendeeNames);
                    // Builds a positional row: id, subject, start, end, all-day flag, cross-day
                    // flag, then fixed and item fields. With num 8, 14:00–18:00 becomes
                    // 22:00–02:00 the next day and gets cross-day 1, while 09:00–10:00 stays on
                    // one date and gets 0. An empty Color yields -1, and a non-numeric one makes
                    // Convert.ToInt32 throw.
                    list.Add(new object[] {
                    item.Id,item.Subject,
                    item.StartTime.Value.ToString("yyyy-MM-dd HH:mm"),
                    item.EndTime.Value.ToString("yyyy-MM-dd HH:mm"),
                    item.IsAllDayEvent ?1:0,
                    start.ToShortDateString() != end.ToShortDateString() ? 1:0,
                    0,string.IsNullOrEmpty(item.Color)?-1:Convert.ToInt32(item.Color),1,"",atte,0,item.Completion,item.CustomName});
                }
            }
             // A null or empty source gives an empty list.
             return list;
        }

        /// <summary>
        /// 日程行动详情
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看日程行动详情")]
        public ActionResult CalendarDetail(Calendars model, long id)
        {
            if (calendarDetailParser == null)
            {
                calendarDetailParser = new Action<SysActionResult>(ParseAddByAction);
            }
            return this.ToJson(true, "", "alert", model, calendarDetailParser);
        }

        /// <summary>
        /// 通过拖动修改的日程
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("通过拖动修改的日期")]
        public ActionResult CalendarChange(Calendars model,long id,int dayDelta,int minuteDelta)
        {
            // The day shift and then the minute shift are applied to both ends, so the duration is
            // kept. For example, dayDelta 1 and minuteDelta -30 move 09:00–10:00 to 08:30–09:30 on
            // the next day. Each non-zero delta calls Update, so two non-zero deltas mean two
            // writes and two zero deltas mean none.
            if (dayDelta != 0)
            {
                model.StartTime = model.StartTime.Value.AddDays(dayDelta);
                model.EndTime = model.EndTime.Value.AddDays(dayDelta);
                model.Update();
            }
            if (minuteDelta != 0)
            {
                model.StartTime = model.StartTime.Value.AddMinutes(minuteDelta);
                model.EndTime = model.EndTime.Value.AddMinutes(minuteDelta);
                model.Update();
                
            }
            return this.ToJson(true, "", "alert", null, null);
        }


        /// <summary>
        /// 新增日程行程
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [SysLogFilter("新增日程行动")]
        [HttpPost]
        public ActionResult CalendarAdd(ICBCRMQueryFactory factory, Calendars model, MemberShip memberShip)
        {
            // With the Return behaviour the result is branched on: without permission nothing is
            // saved and the response carries the 没有权限 message.
            bool hasAuth = memberShip.HasAuthorize(4030002, 0, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                // The entry is saved before the MessageFlow is built from it and its Id property;
                // the flow goes through the repository, so SubmitChange must follow.
                model.Save(null);
                MessageFlow flow = MessageFlow.CreateModel(memberShip.Current, model, "Id");
                factory.Repository.Save(flow);
                factory.Repository.SubmitChange();
            }
            // The id is returned in both cases; without permission it is whatever the bound model
            // held.
            return this.ToJson(hasAuth, hasAuth ? "" : "没有权限", "alert", new
            {
                id = model.Id
            }, null);
        }
        /// <summary>
        /// 编辑日程
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑日程行动")]
        public ActionResult CalendarEdit(ICBCRMQueryFactory factory, Calendars model, MemberShip memberShip, long id)
        {
            var hasAuth = memberShip.HasAuthorize(4030003, 0, AuthCheckBehavior.Return);
            if(hasAuth)
            {
                model.Update();
            }
            return this.ToJson(hasAuth, hasAuth ? "" : "没有权限", "alert", null, null);
        }

        /// <summary>
        /// 删除日程
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("删除日程行动")]
        public ActionResult CalendarDelete(Calendars model, MemberShip memberShip, long id)
        {
            // Uses the same permission code as CalendarEdit.
            var hasAuth = memberShip.HasAuthorize(4030003, 0, AuthCheckBehavior.Return);
            if (hasAuth)
            {
                // Deletion is soft: the entry is flagged InRecycleBin and updated, not removed. An
                // id of 0 skips the write.
                if (id!=0)
                {
                    model.InRecycleBin = true;
                    model.Update();
                }
            }
           
            return this.ToJson(hasAuth, hasAuth ? "删除成功" : "没有权限", "alert", null, null);
        }

        /// <summary>
        /// 删除日程行程分类
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [IgnoreValidateFilter]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("删除日程行动分类")]
        public ActionResult CategoryDelete(CalCategory model, long id)
        {
            // This one fixed category id is refused with a message calling it the system default;
            // any other id is deleted.
            if (id == 2326142257878887)
            {
                return this.ToJson(false, "该类为系统默认类，不允许删除！", "alert", null, null);
            }
            model.Delete();
            return this.ToJson(true, "删除成功", "alert", null, null);
        }

        /// <summary>
        /// 日程分类
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult Category(ICBCRMQueryFactory factory)
        {
            // The ordered query is not materialised here but handed to ToJson as is.
            var list = factory.Create<CalCategory>().OrderBy(m => m.Id);
            if (categoryListParser == null)
            {
                categoryListParser = new Action<SysActionResult>(ParseAddByAction);
            }
            return this.ToJson(true, "", "alert", list, categoryListParser);
        }

        /// <summary>
        /// 分类详情
        /// </summary>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查看日程行动分类详情")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult CategoryDetail(CalCategory model, long id)
        {
            if (categoryDetailParser == null)
            {
                categoryDetailParser = new Action<SysActionResult>(ParseAddByAction);
            }
            return this.ToJson(true, "", "alert", model, categoryDetailParser);
        }

        /// <summary>
        /// 添加日程行动分类
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增日程行动分类")]
        public ActionResult CategoryAdd(ICBCRMQueryFactory factory, CalCategory model)
        {
            // Saving first means the returned list, ordered by Id, already includes the new
            // category.
            model.Save(null);
            var list = factory.Create<CalCategory>().OrderBy(m => m.Id).ToList();
            if (categoryAddParser == null)
            {
                categoryAddParser = new Action<SysActionResult>(ParseAddByAction);
            }
            return this.ToJson(true, "添加成功", "alert", list, categoryAddParser);
        }

        /// <summary>
        /// 日程分类保存
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑日程行动分类")]
        public ActionResult CategoryEdit(ICBCRMQueryFactory factory, CalCategory model, long id)
        {
            // The update runs before the listing so the edit shows in the returned list.
            model.Update();
            var list = factory.Create<CalCategory>().OrderBy(m => m.Id);
            if (categoryEditParser == null)
            {
                categoryEditParser = new Action<SysActionResult>(ParseAddByAction);
            }
            return this.ToJson(true, "保存成功", "alert", list, categoryEditParser);
        }
    }
}
