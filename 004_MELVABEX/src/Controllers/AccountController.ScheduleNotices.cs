/*
 * Builds one day's reminders for one user as stored mail records. It reads a user id, a start time
 * and a mobile number from the state object and searches a window from that start up to one second
 * short of a day later. It searches four kinds of records: calendars, follow-ups, customer
 * services and complaints, skipping any in the recycle bin. For each match it saves a Mails row
 * pointing back at the record, committing every 100 rows and once after each kind. All the work
 * runs inside a session scope that is disposed when the method ends.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Controllers;
using System.Web;
using System.Web.Routing;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using NHibernate;
using Spring.Context.Support;
using Spring.Data.NHibernate;
using Spring.Data.NHibernate.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Common.Logging;
namespace MELVABEX.Controllers
{
    public partial class AccountController : BaseController
    {
        /// <summary>
        /// 发送日程通知
        /// </summary>
        private void SendScheduleNotices(object state)
        {
            AccountController.MsgData data = state as AccountController.MsgData;
            DateTime tStart;
            DateTime tEnd;
            long uid;
            string strUid;
            ICBCRMQueryFactory factory;
            ISessionFactory sf;
            SessionScope scope;
            int i = 0;
            // long.Parse throws on an id that is not a whole number in the range of long.
            // Round-tripping it also normalises the text, so "007" becomes "7" for the string
            // match on Attendees.
            uid = long.Parse(data.uid);
            strUid = uid.ToString();
            tStart = data.time;
            // Both bounds are inclusive, so the window is one day less one second. For a start of
            // 08:00:00 it runs to 07:59:59 the next day, and a record at exactly 08:00:00 the next
            // day falls outside.
            tEnd = tStart.AddDays(1).AddSeconds(-1);
            factory = MELVABEXAppContext.GetQueryFactory("melvabexContext");
            sf = (ISessionFactory)ContextRegistry.GetContext().GetObject("NHibernteSessionFactory");
            // The session scope is opened before the try block and released only by the finally
            // clause, so every query and save below runs inside it.
            scope = new SessionScope(sf, true);
            try
            {
                // Attendees must equal the id text exactly, so a calendar is matched only when the
                // id is the whole value of that field.
                var cld = factory.Query<Calendars>().Where(x => x.Attendees == strUid && x.StartTime >= tStart && x.StartTime <= tEnd && x.InRecycleBin == false).ToList();
                foreach (var c in cld)
                {
                    i = i + 1;
                    Mails m = new Mails();
                    m.TargetType = Mails.IN_TARGET_CALENDAR;
                    m.TargetId = c.Id;
                    m.BodyPlainText = c.Subject + ", 请按时处理，谢谢。" + " 系统邮件，请勿回复。";
                    m.PushTime = DateTime.Now;
                    m.MailSendTime = DateTime.Now;
                    m.Sender = uid;
                    // The receiver is the mobile number from the state object, not an address
                    // taken from the matched record.
                    m.MailReceiver = data.mobile;
                    m.MailSubject = "客户关怀管理系统系统通知";
                    m.MailSending = 2;//不发送邮件
                    // The source record is named by TargetType/TargetId.
                    factory.Repository.SaveOrUpdate(m);
                    if (i % 100 == 0)
                    {
                        factory.Repository.SubmitChange();
                    }
                }
                factory.Repository.SubmitChange();
                // The counter is reset so batching for follow-ups starts again from zero and does
                // not carry the calendar count.
                i = 0;
                //跟进计划
                var fup = factory.Query<FollowUp>().Where(x => x.ReturnExecutor == uid && x.ReturnTime >= tStart && x.ReturnTime <= tEnd && x.InRecycleBin == false).ToList();
                foreach (var f in fup)
                {
                    Mails m = new Mails();
                    m.TargetType = Mails.IN_TARGET_FOLLOWUP;
                    m.TargetId = f.Id;
                    m.BodyPlainText = f.Theme + ", 请按时处理，谢谢。" + " 系统邮件，请勿回复。";
                    m.PushTime = DateTime.Now;
                    m.MailSendTime = DateTime.Now;
                    m.Sender = uid;
                    m.MailReceiver = data.mobile;
                    m.MailSubject = "客户关怀管理系统系统通知";
                    m.MailSending = 2;//不发送邮件
                    factory.Repository.SaveOrUpdate(m);
                    i = i + 1;
                    if (i % 100 == 0)
                    {
                        factory.Repository.SubmitChange();
                    }
                }
                factory.Repository.SubmitChange();
                i = 0;
                //业务
                var services = factory.Query<CusServices>().Where(x => x.ReceiveUser == uid && x.ByTime >= tStart && x.ByTime <= tEnd && x.InRecycleBin == false).ToList();
                foreach (var s in services)
                {
                    Mails m = new Mails();
                    m.TargetType = Mails.IN_TARGET_CUSSERVICE;
                    m.TargetId = s.Id;
                    m.BodyPlainText = s.Title + ", 请按时处理，谢谢。" + " 系统邮件，请勿回复。";
                    m.PushTime = DateTime.Now;
                    m.MailSendTime = DateTime.Now;
                    m.Sender = uid;
                    m.MailReceiver = data.mobile;
                    m.MailSubject = "客户关怀管理系统系统通知";
                    m.MailSending = 2;//不发送邮件
                    factory.Repository.SaveOrUpdate(m);
                    i = i + 1;
                    if (i % 100 == 0)
                    {
                        factory.Repository.SubmitChange();
                    }
                }
                factory.Repository.SubmitChange();
                i = 0;
                //投诉
                var complains = factory.Query<Complaints>().Where(x => x.ComplainByEmployeeId == uid && x.BeginTime >= tStart && x.BeginTime <= tEnd && x.InRecycleBin == false).ToList();
                foreach (var p in complains)
                {
                    Mails m = new Mails();
                    m.TargetType = Mails.IN_TARGET_COMPLAIN;
                    m.TargetId = p.Id;
                    m.BodyPlainText = p.Ttirle + ", 请按时处理，谢谢。" + " 系统邮件，请勿回复。";
                    m.PushTime = DateTime.Now;
                    m.MailSendTime = DateTime.Now;
                    m.Sender = uid;
                    m.MailReceiver = data.mobile;
                    m.MailSubject = "客户关怀管理系统系统通知";
                    m.MailSending = 2;//不发送邮件
                    factory.Repository.SaveOrUpdate(m);
                    i = i + 1;
                    if (i % 100 == 0)
                    {
                        factory.Repository.SubmitChange();
                    }
                }
                factory.Repository.SubmitChange();
                factory.Repository.SubmitChange();
            }
            finally
            {
                // Disposal runs even when a query or save throws, but rows committed earlier stay
                // saved.
                if (scope != null)
                    scope.Dispose();
            }
        }

    }

}
