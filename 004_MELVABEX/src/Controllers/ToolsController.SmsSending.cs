/*
 * Controller actions for SMS work: they send one text to a comma-separated list of numbers, send a
 * different text to each recipient, read the gateway balance, and look up contacts to use as
 * recipients. Every send goes through an SmsTool built from the request's query factory. Each
 * successful send is saved as an SMShistory row through factory.Repository and committed with
 * SubmitChange. The two lookup actions share getSelectData, which fills a parameters dictionary
 * and returns a query builder that each action turns into its own query text. SmsSendMulti hands
 * off to SmsSend when every recipient gets the same content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Web.Security;
using Newtonsoft.Json;


using MELVABEX.Utility;
using System.Web;
using System.Net.Http;
using System.Runtime.Caching;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Management;
using Common.Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using MELVABEX.Models;
using System.Net.Mail;
using System.Web.UI;
using Brivenex.QDF.IDAL;
namespace MELVABEX.Controllers
{
    public partial class ToolsController : BaseController
    {
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="ids">联系人ID</param>
        [SysLogFilter("发送短信", 0)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SmsSend(ICBCRMQueryFactory factory, MemberShip memberShip, string numbers, string context, string preview,string ids)
        {
            // Both guards return the same message. The text actually sent is preview, so an empty
            // preview is rejected just like an empty number list.
            if (string.IsNullOrWhiteSpace(numbers)) return ToJson(false, "请至少指定一个有效的手机号码", "");
            if (string.IsNullOrWhiteSpace(preview)) return ToJson(false, "请至少指定一个有效的手机号码", "");

            //声明临时对象
            SmsTool smsTool = new SmsTool(factory);
            // The whole comma-separated numbers string goes to the gateway in one Send call. On
            // failure the method returns before anything is saved, so failed sends leave no
            // history.
            var isSendSuccade = smsTool.Send(numbers, preview);
            if (!isSendSuccade)
            {
                return ToJson(false, "短信发送失败：" + smsTool.Message, "");
            }

            // memberShip.Current is read directly here, so this action needs a logged-in member.
            long uid = memberShip.Current.Id;
            // A single history row covers every number in this send: SMMobile holds the full
            // joined string and SMName holds the ids argument as passed.
            SMShistory smShistory = new SMShistory();
            smShistory.Channel = smsTool.Channel;
            smShistory.SMName = ids;
            smShistory.SMMobile = numbers;
            smShistory.SMContent = preview;
            smShistory.EmployeeId = uid;
            smShistory.SMTime = DateTime.Now;
            smShistory.Status = "发送成功";
            var rep = factory.Repository;
            rep.Save(smShistory);
            // The save must be committed before the query below runs so that the new row can
            // appear in the returned page.
            factory.Repository.SubmitChange();

            // Reads the current employee's successful history so the caller can refresh its list
            // after sending.
            var findSmsgroup = from sh in factory.Create<SMShistory>(false, null)
                               where sh.EmployeeId == uid && sh.Status == "发送成功"
                               select sh;
            // Only page 1 with 20 rows is returned, whatever the total count.
            Brivenex.QDF.Core.Collections.IPagers<SMShistory> pagers = findSmsgroup.ToPagers(1, 20);

            return ToJson(true, smsTool.Message, "", pagers);
        }

        [SysLogFilter("群发短信", 0)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult SmsSendMulti(ICBCRMQueryFactory factory, MemberShip memberShip, Dictionary<string, string> listData ,bool? sameData)
        {
            // listData maps each mobile number (key) to the text for that number (value).
            if (listData == null || listData.Count == 0)
                return ToJson(false, "请至少指定一条短信和接收人的数据", "");
            // Same-content mode: for keys A and B this sends "A,B" with the first entry's value.
            // That value is passed to SmsSend as both context and preview, and ids is empty.
            if (sameData == true)
            {
                //如果短信内容一致
                //短信内容
                
                //发送号码列表（用,分割）
                var sameNumbers = string.Join(",", listData.Keys);
                //发送内容
                var sameContext=  listData.FirstOrDefault().Value;
                return SmsSend(factory,memberShip, sameNumbers, sameContext, sameContext, "");
            }

            //声明临时对象
            SmsTool smsTool = new SmsTool(factory);
            //如果不可用，则返回提示
            if(!smsTool.IsReady) return ToJson(false, smsTool.Message, "");
            //执行者的id
            long uid = memberShip == null ? 0 : memberShip.Current.Id;
            //序号
            int i = 0;
            //发送成功的条数
            int succedNumbers = 0;
            //结果集
            List<string> result = new List<string>();

            // 短信内容
            string numbers, context;
            // The SmsTool instance is reused for every send below. Its Message is read after each
            // call, so it reflects the most recent send.
            bool isSendSucceed;
            //移动单词，特殊处理
            if (smsTool.Channel == 5)
            {
                // nums and conts are filled in the same key order, so the Nth number pairs with
                // the Nth encoded text after joining.
                var nums = new List<string>();
                var conts = new List<string>();
                foreach (var mob in listData.Keys)
                {
                    nums.Add(mob);
                    // The text is URL-encoded as UTF-8. Any comma in the content becomes %2C, so
                    // the comma joining the contents cannot be confused with commas inside a
                    // message.
                    conts.Add(System.Web.HttpUtility.UrlEncode(listData[mob], Encoding.UTF8));
                }
                numbers = string.Join(",", nums);
                context = string.Join(",", conts);
                // Encoded tells the tool that the content is already encoded. The channel-5 batch
                // is one gateway call, so it either succeeds or fails as a whole.
                smsTool.Encoded = true;
                isSendSucceed = smsTool.Send(numbers, context);
                if (!isSendSucceed)
                {
                    // On a batch failure the method returns without saving any history.
                    return ToJson(false, smsTool.Message, "");
                }
                else 
                {
                    foreach (var d in listData)
                    {
                        var smShistory = new SMShistory();
                        smShistory.Channel = smsTool.Channel;
                        smShistory.SMName = "";
                        smShistory.SMMobile = d.Key;
                        // History keeps the raw text, not the URL-encoded form that was sent.
                        smShistory.SMContent = d.Value;
                        smShistory.EmployeeId = uid;
                        smShistory.SMTime = DateTime.Now;
                        smShistory.Status = "发送成功";
                        var rep = factory.Repository;
                        rep.Save(smShistory);
                    }
                    // All per-recipient rows are committed together, and the method returns here,
                    // so the per-entry loop below runs only for other channels.
                    factory.Repository.SubmitChange();
                    return ToJson(true, smsTool.Message, "");
                }
            }
            // Each entry is sent on its own, so one failure does not stop the rest.
            foreach(var sms in listData)
            {
                // i counts every attempt, successful or not.
                i++;
                 numbers = sms.Key;
                 context = sms.Value;
                // 发送影响
                 isSendSucceed = smsTool.Send(numbers, context);
                if (isSendSucceed)
                {
                    var smShistory = new SMShistory();
                    smShistory.Channel = smsTool.Channel;
                    smShistory.SMName = "";
                    smShistory.SMMobile = numbers;
                    smShistory.SMContent = context;
                    smShistory.EmployeeId = uid;
                    smShistory.SMTime = DateTime.Now;
                    smShistory.Status = "发送成功";
                    var rep = factory.Repository;
                    // Rows are only saved here. The single SubmitChange after the loop commits
                    // them all.
                    rep.Save(smShistory);
                    // 记录成功的数量
                    succedNumbers++;
                }
                else
                {
                    // 对失败原因记录
                    result.Add(string.Format("{0}：{1}", numbers, smsTool.Message));
                }
            }
            // 统一提交
            factory.Repository.SubmitChange();
            
            // 生成摘要
            var message = string.Format("共发送短信{0}条，成功{1}条", i, succedNumbers);
            // For example, with 3 entries and one failure, the message reports 3 sent and 2
            // succeeded, then appends "number: reason" for the failure. The response still has
            // success true even if every send failed.
            if (result.Count > 0)
                message += "，以下发送失败：" + string.Join("；", result);
            
            // 反馈结果
            return ToJson(true, message, "");
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult SMSBalance(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // log starts unassigned and is set on both branches inside the try block.
            string log, message = string.Empty;
            SmsTool t = new SmsTool(factory);
            if (!t.IsReady)
                return ToJson(false, t.Message, "");
            try
            {
                // Query() decides whether the balance is read at all. Code and Message are taken
                // from the gateway object after these calls.
                ISMS sms = t.Sms;
                // The balance is read only when the gateway's account query succeeds. Otherwise a
                // fixed notice is shown.
                bool enabled = sms.Query();
                message = enabled ? sms.QueryBalance() : "账户未启用";
                log = enabled ? "" : t.Message;
                var ret = new
                {
                    success = enabled,
                    message = message,
                    result = sms.Code,
                    msg = sms.Message,
                    log = t.Message
                };
                // The outer success flag is true whenever no exception occurs, and the gateway
                // result is carried in ret.success. The log field of ret always holds t.Message,
                // whereas the top-level message is empty when the account is enabled.
                return ToJson(true, log, "", ret);
            }
            catch (Exception ex)
            {
                // Any exception from the gateway calls becomes a failed response carrying the
                // exception message.
                return ToJson(false, ex.Message, "");
            }
        }
        /// <summary>
        /// 查询快捷选项的数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        public ActionResult GetSelectData(ICBCRMQueryFactory factory, MemberShip curr, string type, string key, long? categoryId, long? subCategoryId, int? cState, long? businessType, long? serviceLabel, long? memberGrade, DateTime? addTime1, DateTime? addTime2, int pageIndex = 1, int pageSize = 10)
        {
            // getSelectData writes the query's named parameters into this dictionary, and both
            // queries below reuse it.
            Dictionary<string, object> parameters;
            string queryString, queryFromString, countString;
            parameters = new Dictionary<string, object>();
            queryString = getSelectData(factory, curr, parameters, type, key, categoryId, subCategoryId, cState,
                businessType, serviceLabel, memberGrade, addTime1, addTime2).ToString();

            // This is the text run as the paged contact query. pageIndex and pageSize default to 1
            // and 10.
            queryFromString = queryString + " select count(*) ";
            // Replace removes every occurrence of the substring "from" in the text, not just the
            // first keyword.
            countString = "select " + (queryString.Replace("from", ""));
            var contactlist = factory.Repository.Find<Contacts>(queryFromString, parameters, pageIndex, pageSize);
            // This second query runs without paging, and its rows are returned as b next to the
            // contact page a.
            var recordCount = factory.Repository.Find<dynamic>(countString, parameters);
            var result = new { a = contactlist, b = recordCount };
            return ToJson(true, "", "", result, t =>
            {
               
            }
             );
        }

        /// <summary>
        /// 获取手机号码
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult GetContactsMobile(ICBCRMQueryFactory factory, MemberShip curr, string type, string key, long? categoryId, long? subCategoryId, int? cState, long? businessType, long? serviceLabel, long? memberGrade, DateTime? addTime1, DateTime? addTime2)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            StringBuilder queryString = getSelectData(factory, curr, parameters, type, key, categoryId, subCategoryId, cState,
                businessType, serviceLabel, memberGrade, addTime1, addTime2);

            // StringBuilder.Replace removes every "from" in the builder in place. Appending a
            // column and prefixing a select then turns the filter text into a three-column query.
            queryString.Replace("from", "");
            queryString.Append(" , 联系人扩展信息.手机号码 ");

            string queryFromString = "select 联系人扩展信息.手机号码,联系人扩展信息.首选手机号码 " + queryString.ToString();

            //获取数据集.排除联系人空记录
            var data = factory.Repository.Find<dynamic>(queryFromString, parameters);
            List<dynamic> dataresult = new List<dynamic>();
            foreach (var dynamicdata in data)
            {
                // Row columns follow the select order: 0 is the first selected column, 1 the
                // second, and 2 the column appended above.
                string mobilephone = dynamicdata[1];
              
                string chashbackway = dynamicdata[0];
                if (string.IsNullOrEmpty(mobilephone))
                {
                    // Fallback: when column 1 is empty, column 2 is used instead.
                    mobilephone = dynamicdata[2];
                }
                if (!string.IsNullOrEmpty(mobilephone))
                {
                    // Only numbers matching RegexHelper.MobileReg are kept. Rows with no usable
                    // number are dropped, not returned as blanks.
                    if (RegexHelper.MobileReg.IsMatch(mobilephone))
                    {
                        dataresult.Add(new { Mobile = mobilephone, ChashbackWay = chashbackway });
                    }
                }
            }
            // Each item pairs the chosen number with column 0 of the same row.
            return ToJson(true, "", "", dataresult);
        }
    }
}
