/*
 * Reports per-user mail counts and pulls messages from every configured mail account into the
 * Mails store. GetEmailCount runs three counts over Mails, each filtered by MailState, the current
 * user's id and the unread flag. GetEmailFromNet checks a permission, then walks every
 * EmailInterface row, using IMAP when an IMAP host is set and POP3 otherwise. For each account it
 * fetches messages newest-first and saves only those whose MessageID is not yet stored, committing
 * once per account. Per-account failures are gathered and reported together after the loop, but an
 * account with neither host set ends the whole action at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using System.IO;


using System.Net.Sockets;
using ActiveUp.Net.Mail;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NHibernate.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 工具类控制器
    /// </summary>
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// 获取邮件数量
        /// </summary>
        /// <param name="factory">工厂方法</param>
        /// <param name="user">登录用户信息</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetEmailCount(ICBCRMQueryFactory factory, MemberShip user)
        {
            // The current user's id is the only user filter in all three queries below.
            var uid = user.Current.Id;
            string email = user.Current.Email;

            int unRead, total, download;
            // The three queries differ in state and owner: state 2 addressed to the user through
            // MailToUid, and states 1 and 0 created by the user; all three require IsRead to be
            // false.
            IQueryable<Mails> base_unread = factory.Create<Mails>().Where(m => m.MailState == 2 && m.MailToUid == uid && m.IsRead == false);
            IQueryable<Mails> base_total = factory.Create<Mails>().Where(m => m.MailState == 1 && m.MailCreate == uid && m.IsRead == false);
            IQueryable<Mails> base_download = factory.Create<Mails>().Where(m => m.MailState == 0 && m.MailCreate == uid && m.IsRead == false);

            // The unread count is forced to 0 only when Email is exactly the empty string; a null
            // Email still runs the query, and each query reaches the store only when Count is
            // called.
            unRead = email == "" ? 0 : base_unread.Count();
            total = base_total.Count();
            download = base_download.Count();
            // The JSON payload carries the three counts as properties named unRead, total and
            // download.
            return ToJson(true, "", "", new { unRead, total, download });
        }

        /// <summary>
        /// The body is empty, so attaching this handler to a completion event has no effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSendCompleted(object sender, AsyncCompletedEventArgs e)
        {
           
        }


        /// <summary>
        /// 工作台·收取邮件
        /// </summary>
        /// <param name="factory">CBCRM工厂类</param>
        /// <returns>Json格式的处理结果</returns>
        [SysLogFilter("收取电子邮件", 0)]
        [HttpGet]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetEmailFromNet(MemberShip user,ICBCRMQueryFactory factory)
        {
            // Permission 925 is checked with the Return behaviour, so a missing right yields false
            // here and the action answers with a JSON failure.
            if (!user.HasAuthorize(925L, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有权限可执行邮箱设置。", "");
            }

            // Holds one message per failing account, so an exception in one account does not stop
            // the accounts after it.
            List<string> strListExceptionMsg = new List<string>();

            // Every configured account is loaded, whichever user triggered the fetch.
            var adList = factory.Create<EmailInterface>().ToList();
            if (adList.Count != 0)
            {
                foreach (var item in adList)
                {
                    #region IMAP方式收取邮件
                    // IMAP takes priority: the POP3 settings are consulted only when IMAPIP is
                    // null or empty.
                    if (item.IMAPIP != null && item.IMAPIP != "")
                    {

                        Imap4Client imap = new Imap4Client();
                        try
                        {
                            // A null port falls back to 143 whether or not IsEncrypt is set, so an
                            // SSL account needs its port stored explicitly.
                            int port = item.IMAPPort == null ? 143 : (int)(item.IMAPPort);
                            //ssl 加密方式
                            if (item.IsEncrypt)
                            {
                                imap.ConnectSsl(item.IMAPIP, port);
                            }
                            else
                            {
                                imap.Connect(item.IMAPIP, port);
                            }
                            // AccountSend serves as the login name for receiving.
                            imap.Login(item.AccountSend, item.AccountPassword);

                            // Only INBOX is read; other folders are never fetched.
                            var mailbox = imap.SelectMailbox("INBOX");
                            int totalMailCount = mailbox.MessageCount;
                            string str = "";
                            // Sequence numbers run from the highest down to 1, so the newest
                            // message comes first; an empty mailbox gives a count of 0 and the
                            // loop body never runs.
                            for (int i = totalMailCount; i > 0; i--)
                            {
                                var email = mailbox.Fetch.MessageObject(i);
                                // Duplicates are detected by MessageID across all stored mails,
                                // not just those of this account.
                                var count = factory.Create<Mails>().Where(m => m.MessageID == email.Header.MessageId).Count();
                                if (count == 0)
                                {
                                    // Recipients are joined with a trailing separator, e.g. a@x
                                    // and b@y give "a@x;b@y;".
                                    String mailTo = "";
                                    email.To.ForEach(address =>
                                    {
                                        mailTo = mailTo + address.Email + ";";
                                    });
                                    // Imported mail gets fixed values: MailState 0, MailCreate 0,
                                    // MailAccept 2, no attachment; the body prefers non-empty HTML
                                    // and otherwise takes the plain text part.
                                    Mails mails = new Mails()
                                     {
                                         MailTo = mailTo,
                                         MessageID = email.Header.MessageId.ToString(),
                                         MailReplyId = 0,
                                         MailCreate = 0,
                                         MailState = 0,
                                         IsSubMail = 0,
                                         IsRead = email.IsSeen,
                                         MailSubject = email.Subject,
                                         BodyPlainText = (email.BodyHtml == null || email.BodyHtml.Text == "") ? email.BodyText.Text : email.BodyHtml.Text,
                                         MailSign = str,
                                         MailAccept = 2,
                                         IsRecDel = false,
                                         IsDeleted = false,
                                         UploadId = 0,
                                         IsHasAttachment = false
                                     };

                                    // DateTime.MinValue is treated as a missing date, leaving
                                    // MailSendTime at its default.
                                    if (email.Date != DateTime.MinValue)
                                    {
                                        mails.MailSendTime = email.Date;
                                    }
                                    factory.Repository.Save(mails); //保存邮件内容表 会给 mail.MSId赋值
                                }
                            }

                            // Reached only after every message of the account is processed; an
                            // exception earlier jumps to the catch and skips this commit.
                            factory.Repository.SubmitChange();
                        }

                        catch (Exception ex)
                        {
                            // The account password is masked in the exception text before it is
                            // logged and returned, and AccountCollect names the failing account.
                            string message = "设备：" + item.AccountCollect + "邮件收取失败!原因：" + ex.Message.Replace(item.AccountPassword, "******");
                            strListExceptionMsg.Add(message);
                            MELVABEXAppContext.log.Error(message, ex);
                        }
                        finally
                        {
                            // Runs after success or failure alike, so the connection is closed
                            // even when connecting or logging in threw.
                            if (imap != null)
                                imap.Disconnect();
                        }
                    }
                    #endregion
                    #region POP 3方式收取邮件
                    else if (item.POP3IP != null && item.POP3IP != "")
                    {

                        // POP3 path, used only when no IMAP host is set.
                        Pop3Client pop3 = new Pop3Client();
                        try
                        {
                            // A null POP3 port falls back to 110, again regardless of IsEncrypt.
                            int port = item.POP3Port == null ? 110 : (int)(item.POP3Port);
                            if (item.IsEncrypt)
                            {
                                // Unlike the IMAP client, the POP3 client takes the credentials in
                                // the connect call itself.
                                pop3.ConnectSsl(item.POP3IP, port, item.AccountSend, item.AccountPassword);
                            }
                            else
                            {
                                pop3.Connect(item.POP3IP, port, item.AccountSend, item.AccountPassword);
                            }
                            int totalMailCount = pop3.GetMessageCount();
                            // Same newest-first order as the IMAP loop; zero messages skips the
                            // loop.
                            for (int i = totalMailCount; i > 0; i--)
                            {
                                // Retrieves the whole message by its sequence number before the
                                // duplicate check.
                                var email = pop3.RetrMessageObject(i);
                                // The same global MessageID check keeps a message fetched by both
                                // IMAP and POP3 accounts from being stored twice.
                                var count = factory.Create<Mails>().Where(m => m.MessageID == email.Header.MessageId).Count();
                                if (count == 0)
                                {
                                    String mailTo = "";
                                    email.To.ForEach(address =>
                                    {
                                        mailTo = mailTo + address.Email + ";";
                                    });
                                    string str = "";
                                    // Field mapping matches the IMAP branch, so rows from either
                                    // protocol look the same.
                                    Mails mails = new Mails()
                                    {
                                        MailTo = mailTo,
                                        MessageID = email.Header.MessageId.ToString(),
                                        MailReplyId = 0,
                                        MailCreate = 0,
                                        MailState = 0,
                                        IsSubMail = 0,
                                        IsRead = email.IsSeen,
                                        MailSubject = email.Subject,
                                        BodyPlainText = (email.BodyHtml == null || email.BodyHtml.Text == "") ? email.BodyText.Text : email.BodyHtml.Text,
                                        MailSign = str,
                                        MailAccept = 2,
                                        IsRecDel = false,
                                        IsDeleted = false,
                                        UploadId = 0,
                                        IsHasAttachment = false
                                    };
                                    if (email.Date != DateTime.MinValue)
                                    {
                                        mails.MailSendTime = email.Date;
                                    }
                                    factory.Repository.Save(mails);
                                }
                            }
                            // One commit per account, skipped if any message of this account
                            // threw.
                            factory.Repository.SubmitChange();
                        }

                        catch (Exception ex)
                        {
                            // As in the IMAP branch, the account password is masked in the
                            // exception text before it is logged and returned.
                            string message = "设备：" + item.AccountCollect + "邮件收取失败!原因：" + (string.IsNullOrEmpty(item.AccountPassword) ? ex.Message : ex.Message.Replace(item.AccountPassword, "******"));
                            strListExceptionMsg.Add(message);
                            MELVABEXAppContext.log.Error(message, ex);
                        }
                        finally
                        {
                            // Closes the POP3 session whether the fetch succeeded or failed.
                            if (pop3 != null)
                                pop3.Disconnect();
                        }
                    }
                    #endregion
                    else
                    {
                        // Returning here skips every remaining account and drops any errors
                        // already collected.
                        return ToJson(false, string.Format("{0}的IMAP或POP3服务器设置不完整，邮箱收取失败", item.AccountCollect), "");
                    }
                }
                // Collected messages are joined with a full-width semicolon into a single failure
                // response.
                if (strListExceptionMsg.Count > 0)
                {
                    return ToJson(false, "邮箱收取失败，具体错误信息：" + string.Join("；", strListExceptionMsg), "");
                }
                // Success is reported only when no account added an error message.
                return ToJson(true, "邮箱收取成功。", "");
            }
            else
            {
                // An empty account list is reported as a failure rather than as zero mails
                // fetched.
                return ToJson(false, "请先添加邮箱设备。", "");
            }
        }

    }
}
