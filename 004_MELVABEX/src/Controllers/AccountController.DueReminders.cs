/*
 * Builds in-app reminder mails for one staff member about records that fall due soon: calendar
 * entries they attend, follow-ups they must return, after-sales services they receive, and
 * complaints whose ComplainByEmployeeId matches them. SendDueReminders takes the user from a
 * MsgData state and derives a date window from the scope's now value. It then runs four sections
 * in order inside one session scope. Each section queries one entity type and saves a Mails record
 * per match through the query factory's repository. It calls the outer controller's SubmitData
 * after every 100 saves and once after its loop.
 */
using System;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using Spring.Context.Support;
using Spring.Data.NHibernate.Support;

namespace MELVABEX.Controllers
{
    public partial class AccountController : BaseController
    {
        private sealed partial class DueReminderScope
        {
            /// <summary>
            /// state must be a MsgData: its Id becomes the user id used by every query, and its
            /// Name is copied into each mail.
            /// </summary>
            public void SendDueReminders(object state)
            {
                // as yields null for any other type, and the next line dereferences msgData, so
                // callers must pass a MsgData.
                var msgData = state as MsgData;

                // The string form is kept because calendar Attendees is compared as text, while
                // the other three sections compare numeric id columns against uid.
                var uid = Convert.ToInt64(msgData.Id);
                var strUid = uid.ToString();

                // Both objects resolve from the same "OA_SessionFactory" name: the query factory
                // builds the queries and supplies the repository, while the raw session factory
                // opens the SessionScope those queries run in.
                ICBCRMQueryFactory iMelvabexQueryFactory = MELVABEXAppContext.GetQueryFactory("OA_SessionFactory");
                var sessionFactory = (ISessionFactory)ContextRegistry.GetContext().GetObject("OA_SessionFactory");

                // The date parts of now are captured into locals so each query compares a due
                // date's Year, Month and Day fields against fixed values.
                var year = now.Year;
                var month = now.Month;
                var day = now.Day;

                // tomorrow keeps now's time of day, but the queries only use its date parts.
                var tomorrow = now.AddDays(1);

                // On Thursday and Friday the reminders also cover the coming Monday-based week, so
                // the upcoming weekend does not hide items due early next week.
                bool isLunty = now.DayOfWeek == DayOfWeek.Thursday || now.DayOfWeek == DayOfWeek.Friday;

                DateTime? nextWeekStart = null;
                DateTime? nextWeekEnd = null;
                if (isLunty)
                {
                    // Steps forward a day at a time until Monday; from a Thursday this takes four
                    // steps, from a Friday three.
                    var monday = now;
                    while (monday.DayOfWeek != DayOfWeek.Monday)
                        monday = monday.AddDays(1);

                    nextWeekStart = new DateTime(monday.Year, monday.Month, monday.Day, 0, 0, 0);

                    // The range runs from Monday 00:00 to the following Saturday 00:00, and both
                    // ends are inclusive in the queries below.
                    nextWeekEnd = nextWeekStart.Value.AddDays(5);
                }

                // The scope stays open across all four sections, so every query and save below
                // shares one session.
                using (var ssn = new SessionScope(sessionFactory, true))
                {
                    #region 《习〉提醒
                    // Counts saves within the current section only; it is reset before each later
                    // section so batching restarts at zero.
                    int index = 0;
                    var studyQuery = from p in iMelvabexQueryFactory.Query<Calendars>(false, null) where p.Attendees == strUid select p;

                    if (isLunty)
                    {
                        // An item matches if it starts today and was added before now, or starts
                        // on any time tomorrow, or starts inside next week's range.
                        studyQuery = from p in studyQuery
                                     where (p.StartTime.Value.Year == year && p.StartTime.Value.Month == month && p.StartTime.Value.Day == day && p.AddTime < now)
                                           || (p.StartTime.Value.Year == tomorrow.Year && p.StartTime.Value.Month == tomorrow.Month && p.StartTime.Value.Day == tomorrow.Day)
                                           || (p.StartTime >= nextWeekStart && p.StartTime <= nextWeekEnd)
                                     select p;
                    }
                    else
                    {
                        // Outside Thursday and Friday only today and tomorrow are checked; the
                        // null week bounds are never used here.
                        studyQuery = from p in studyQuery
                                     where (p.StartTime.Value.Year == year && p.StartTime.Value.Month == month && p.StartTime.Value.Day == day && p.AddTime < now)
                                           || (p.StartTime.Value.Year == tomorrow.Year && p.StartTime.Value.Month == tomorrow.Month && p.StartTime.Value.Day == tomorrow.Day)
                                     select p;
                    }

                    // ToList runs the query once here, so the loop below works on a fixed list
                    // while new mails are saved.
                    var study = studyQuery.ToList();

                    foreach (var v in study)
                    {
                        var dao = iMelvabexQueryFactory.Repository;
                        var j = new Mails();
                        j.isAutoPush = true;
                        j.MailSubject = "《习》提醒";
                        j.PushContent = String.Format("您的《习》事项<objectTag id=\"{0}\" type=\"4991904\">“{1}”</objectTag>截止时间快到了，请速回复", v.Id, v.Subject);
                        // Both timestamps use DateTime.Now rather than now, so they record the
                        // moment each mail is built.
                        j.PushTime = DateTime.Now;
                        j.MailSendTime = DateTime.Now;
                        j.PushStaffId = uid;
                        j.PushStaffName = msgData.Name;
                        j.UserHeadPhoto = "";
                        j.AppType = 2;
                        // The repository and subject are shared by all four sections; only the
                        // subject, content and objectTag type change.
                        dao.Save(j, null, "");

                        // Submits after every 100th save; with 250 matches it submits at 100 and
                        // 200, and the call after the loop covers the last 50.
                        if (++index % 100 == 0)
                        {
                            controller.SubmitData(iMelvabexQueryFactory, "妈");
                        }
                    }
                    // Runs even when nothing matched, so each section ends with one submit.
                    controller.SubmitData(iMelvabexQueryFactory, "妈");
                    #endregion

                    index = 0;

                    #region “跟进”提醒
                    // Follow-ups are keyed on ReturnExecutor and use ReturnTime as the due date,
                    // with the same today, tomorrow and next-week rules.
                    var followUpQuery = from p in iMelvabexQueryFactory.Query<FollowUp>(false, null) where p.ReturnExecutor == uid select p;

                    if (isLunty)
                    {
                        followUpQuery = from p in followUpQuery
                                        where (p.ReturnTime.Value.Year == year && p.ReturnTime.Value.Month == month && p.ReturnTime.Value.Day == day && p.AddTime < now)
                                              || (p.ReturnTime.Value.Year == tomorrow.Year && p.ReturnTime.Value.Month == tomorrow.Month && p.ReturnTime.Value.Day == tomorrow.Day)
                                              || (p.ReturnTime >= nextWeekStart && p.ReturnTime <= nextWeekEnd)
                                        select p;
                    }
                    else
                    {
                        followUpQuery = from p in followUpQuery
                                        where (p.ReturnTime.Value.Year == year && p.ReturnTime.Value.Month == month && p.ReturnTime.Value.Day == day && p.AddTime < now)
                                              || (p.ReturnTime.Value.Year == tomorrow.Year && p.ReturnTime.Value.Month == tomorrow.Month && p.ReturnTime.Value.Day == tomorrow.Day)
                                        select p;
                    }

                    var followUps = followUpQuery.ToList();

                    foreach (var v in followUps)
                    {
                        var dao = iMelvabexQueryFactory.Repository;
                        var j = new Mails();
                        j.isAutoPush = true;
                        j.MailSubject = "提醒";
                        // A follow-up without a Customer formats an empty name, because
                        // String.Format writes null arguments as empty text.
                        j.PushContent = String.Format("您的跟进客户 <objectTag id=\"{0}\" type=\"10067000\">“{1}”</objectTag>到了预约时间了，记得进行回访哟！", v.Id, v.Customer?.Name);
                        j.PushTime = DateTime.Now;
                        j.MailSendTime = DateTime.Now;
                        j.PushStaffId = uid;
                        j.PushStaffName = msgData.Name;
                        j.UserHeadPhoto = "";
                        j.AppType = 2;
                        dao.Save(j, null, "");

                        if (++index % 100 == 0)
                        {
                            controller.SubmitData(iMelvabexQueryFactory, "时间");
                        }
                    }

                    controller.SubmitData(iMelvabexQueryFactory, "时间");
                    #endregion

                    index = 0;
                    #region "售后"提醒
                    // After-sales records come from Create rather than Query and are filtered on
                    // ReceiveUser and ByTime with the same window.
                    var cusServiceQuery = from p in iMelvabexQueryFactory.Create<CusServices>(false, null) where p.ReceiveUser == uid select p;

                    if (isLunty)
                    {
                        cusServiceQuery = from p in cusServiceQuery
                                          where (p.ByTime.Value.Year == year && p.ByTime.Value.Month == month && p.ByTime.Value.Day == day && p.AddTime < now)
                                                || (p.ByTime.Value.Year == tomorrow.Year && p.ByTime.Value.Month == tomorrow.Month && p.ByTime.Value.Day == tomorrow.Day)
                                                || (p.ByTime >= nextWeekStart && p.ByTime <= nextWeekEnd)
                                          select p;
                    }
                    else
                    {
                        cusServiceQuery = from p in cusServiceQuery
                                          where (p.ByTime.Value.Year == year && p.ByTime.Value.Month == month && p.ByTime.Value.Day == day && p.AddTime < now)
                                                || (p.ByTime.Value.Year == tomorrow.Year && p.ByTime.Value.Month == tomorrow.Month && p.ByTime.Value.Day == tomorrow.Day)
                                          select p;
                    }

                    var cusServices = cusServiceQuery.ToList();

                    foreach (var v in cusServices)
                    {
                        var dao = iMelvabexQueryFactory.Repository;
                        var j = new Mails();
                        j.isAutoPush = true;
                        j.MailSubject = "客户“售后”提醒";
                        // As with follow-ups, a missing Customer leaves the quoted name empty.
                        j.PushContent = String.Format("您的客户 <objectTag id=\"{0}\" type=\"10068000\">“{1}”</objectTag>下次“售后”时间到了，请您及时跟进哟！", v.Id, v.Customer?.Name);
                        j.PushTime = DateTime.Now;
                        j.MailSendTime = DateTime.Now;
                        j.PushStaffId = uid;
                        j.PushStaffName = msgData.Name;
                        j.UserHeadPhoto = "";
                        j.AppType = 2;
                        dao.Save(j, null, "");

                        if (++index % 100 == 0)
                        {
                            controller.SubmitData(iMelvabexQueryFactory, "客户");
                        }
                    }
                    controller.SubmitData(iMelvabexQueryFactory, "客户");
                    #endregion

                    index = 0;

                    #region “投诉”提醒
                    // Complaints are filtered on ComplainByEmployeeId, with BeginTime as the date
                    // compared against the window.
                    var complaintQuery = from p in iMelvabexQueryFactory.Create<Complaints>(false, null) where p.ComplainByEmployeeId == uid select p;

                    if (isLunty)
                    {
                        complaintQuery = from p in complaintQuery
                                         where (p.BeginTime.Value.Year == year && p.BeginTime.Value.Month == month && p.BeginTime.Value.Day == day && p.AddTime < now)
                                               || (p.BeginTime.Value.Year == tomorrow.Year && p.BeginTime.Value.Month == tomorrow.Month && p.BeginTime.Value.Day == tomorrow.Day)
                                               || (p.BeginTime >= nextWeekStart && p.BeginTime <= nextWeekEnd)
                                         select p;
                    }
                    else
                    {
                        complaintQuery = from p in complaintQuery
                                         where (p.BeginTime.Value.Year == year && p.BeginTime.Value.Month == month && p.BeginTime.Value.Day == day && p.AddTime < now)
                                               || (p.BeginTime.Value.Year == tomorrow.Year && p.BeginTime.Value.Month == tomorrow.Month && p.BeginTime.Value.Day == tomorrow.Day)
                                         select p;
                    }

                    var complaints = complaintQuery.ToList();

                    foreach (var v in complaints)
                    {
                        var dao = iMelvabexQueryFactory.Repository;
                        var j = new Mails();
                        j.isAutoPush = true;
                        j.MailSubject = "投诉提示";
                        j.PushContent = String.Format("您的投诉事项<objectTag id=\"{0}\" type=\"10039000\">“{1}”</objectTag>已超过该阶段设置的天数 请尽快处理！", v.Id, v.Ttirle);
                        j.PushTime = DateTime.Now;
                        j.MailSendTime = DateTime.Now;
                        j.PushStaffId = uid;
                        j.PushStaffName = msgData.Name;
                        j.UserHeadPhoto = "";
                        j.AppType = 2;
                        dao.Save(j, null, "");

                        if (++index % 100 == 0)
                        {
                            controller.SubmitData(iMelvabexQueryFactory, "22222");
                        }
                    }
                    // Submits the complaint section's remaining mails under its own label.
                    controller.SubmitData(iMelvabexQueryFactory, "22222");
                    // A final submit with an empty label follows all four sections, before the
                    // session scope closes.
                    controller.SubmitData(iMelvabexQueryFactory, "");
                    #endregion
                }
            }
        }
    }
}
