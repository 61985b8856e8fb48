/*
 * Serves the customer screens: it lists and deletes customers, assigns customers or contacts to
 * users, edits a customer's phone records, and builds a per-customer activity timeline. Search
 * objects bound from the request go to the data-access objects, and the results are wrapped by
 * TableJson or TableList. Customer and contact ids travel between actions as one comma-separated
 * string: AssignCustomerView puts the joined ids in ViewBag, and the assign and quantity actions
 * split them back into lists. Actions that change data run their calls inside ajaxExecute and
 * report the resulting msg through AlertJson.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Validators;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户控制器
    /// </summary>
    public partial class CustomerController : BaseController
    {
        #region 客户

        /// <summary>
        /// 客户列表
        /// </summary>
        /// <returns></returns>
        public ActionResult List(CustomerSearch search)
        {
            // The bound search goes to Search unchanged; TableJson receives both the page of rows
            // and the total count, so the client table can page without another query.
            var ss = dalCustomer.Search(search);
            return TableJson(ss.Data, ss.Total);
        }

        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult Delete(long? id)
        {
            // The lambda below and the out argument both use this one captured local, so the
            // message returned is whatever was written to it last during ajaxExecute.
            string msg;
            ajaxExecute(null, req =>
            {
                // The checks run in order: a customer that is in a task is refused before the
                // private check is made, and Delete runs only when neither check matches, passing
                // the current user's id along with the nullable id as received.
                if (dalCustomer.IsInTask(id))
                    msg = "客户正在任务中，无法删除";
                else if (dalCustomer.IsInPrivate(id))
                    msg = "客户已经加入小金库，无法删除";
                else
                    dalCustomer.Delete(id, CurrentUser.Id);
            }, out msg);
            return AlertJson(msg);
        }

        /// <summary>
        /// 分配客户视图
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public ActionResult AssignCustomerView(List<long> ids)
        {
            // The ids are stored as one comma-separated string, for example [3,8] becomes "3,8",
            // which is the form AssignCustomer later splits. A null list makes string.Join throw.
            var key = string.Join(",", ids);
            ViewBag.KeyList = key;
            return View();
        }

        /// <summary>
        /// 分配联系人视图
        /// </summary>
        /// <returns></returns>
        public ActionResult AssignListView()
        {
            return View();
        }

        /// <summary>
        /// 获取分配联系人列表
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public ActionResult GetAssignContactsList(AssignContactsSearch search)
        {
            var list = dalContacts.AssignSearch(search);
            return TableJson(list.Data, list.Total);
        }

        /// <summary>
        /// 获取分配客户列表
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        public ActionResult GetAssignCustomerList(CustomerSearch search)
        {
            // Any AssignCondition sent by the client is overwritten with 1, so this is the List
            // query with that one flag forced.
            search.AssignCondition = 1;
            var list = dalCustomer.Search(search);
            return TableJson(list.Data, list.Total);
        }

        /// <summary>
        /// 分配客户到用户
        /// </summary>
        /// <param name="uids"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public JsonResult AssignCustomer(List<long> uids, string ids)
        {
            string msg;
            // long.Parse runs before ajaxExecute, so an empty string, a trailing comma or a
            // non-numeric entry throws a FormatException that ajaxExecute does not wrap.
            var idss = ids.Split(',').Select(long.Parse).ToList();
            // When ajaxExecute returns true, msg is replaced with the fixed success text.
            // Otherwise, the message it produced is returned.
            if (ajaxExecute(null, req =>
            {
                // Each user receives the whole customer list. For uids [7,9] and ids "1,2,3",
                // AddByCustomer runs twice, each time with [1,2,3]. An empty uids list makes no
                // calls and still reports success if ajaxExecute returns true.
                foreach (var id in uids)
                {
                    dalTask.AddByCustomer(idss, id);
                }
            }, out msg))
                msg = "执行成功";
            return AlertJson(msg);
        }

        /// <summary>
        /// 分配联系人到用户
        /// </summary>
        /// <param name="uids"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public JsonResult AssignContact(List<long> uids, string ids)
        {
            // This uses the same comma-separated parsing as AssignCustomer, with the same
            // exception on an empty or malformed entry, here before msg is declared.
            var idss = ids.Split(',').Select(long.Parse).ToList();
            string msg;
            // Each user id in uids gets one AddByContact call with the full contact id list.
            if (ajaxExecute(null, req =>
            {
                foreach (var id in uids)
                {
                    dalTask.AddByContact(idss, id);
                }
            }, out msg))
                msg = "执行成功";
            return AlertJson(msg);
        }

        /// <summary>
        /// 批量分配时获取未重复的数量
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="idss"></param>
        /// <returns></returns>
        public JsonResult GetAssignCustomerQty(long uid, string idss)
        {
            // Only one user id is checked here, unlike the assign actions, which take a list of
            // users.
            var ids = idss.Split(',').Select(long.Parse).ToList();
            int qty = dalTask.GetAssignCustomerQty(ids, uid);
            // The quantity is compared with the number of parsed ids, counting duplicates. For
            // "4,5,6" and qty 3, the reply is success false with the all-taken message. For qty 1,
            // it is success true with qty 1.
            if (qty == ids.Count)
                return new JsonResult { Data = new { success = false, msg = "当前客户已全部被用户领用，无需分配" }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            // AllowGet lets a GET request receive this JSON. Without it, MVC refuses to return
            // JSON to GET requests.
            return new JsonResult { Data = new { success = true, qty = qty }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        /// <summary>
        /// 批量分配时获取未重复的数量
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="idss"></param>
        /// <returns></returns>
        public JsonResult GetAssignContactQty(long uid, string idss)
        {
            var ids = idss.Split(',').Select(long.Parse).ToList();
            int qty = dalTask.GetAssignContactQty(ids, uid);
            if (qty == ids.Count)
                return new JsonResult { Data = new { success = false, msg = "当前联系人已全部被用户领用，无需分配" }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            return new JsonResult { Data = new { success = true, qty= qty }, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }

        #endregion

        #region 客户电话
        
        /// <summary>
        /// 客户电话列表
        /// </summary>
        /// <returns></returns>
        public JsonResult PhoneList(long cid, SearchRequest req)
        {
            var phones = dalCustomer.GetPhoneList(cid);

            // Phones are sorted oldest first by AddTime in memory before being wrapped for the
            // table.
            return TableJson(phones.OrderBy(m => m.AddTime).ToList());
        }

        /// <summary>
        /// 更新电话
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public JsonResult UpdatePhone(CustomerPhone model)
        {
            // The posted model is validated before anything is loaded. Validator errors are
            // converted and sent back as the alert text, and no save is attempted.
            var pv = new CustomerPhoneValidator();
            ValidationResult result = pv.Validate(model);
            if (!result.IsValid)
            {
                return AlertJson(result.Errors.ConverToModelStateErr());
            }
            // The stored record is loaded so that the posted values are applied onto it, and this
            // loaded record, not the posted model, is what is saved.
            var m = dalCustomer.GetPhoneById(model.Id);
            // The quoted names are passed to EntityCopy together with the source and target, so
            // the set of copied properties depends on that comma-separated list.
            MELVABEX.Utility.Utils.EntityCopy(model, m, "Id,Number,ParentId,AddBy,AddTime");

            // A false result from UpdatePhone becomes a failure alert. Otherwise, a plain success
            // reply is sent.
            if (!dalCustomer.UpdatePhone(m))
                return AlertJson("操作失败");
            return SuccessJson();
        }

        /// <summary>
        /// 设置为主电话
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public JsonResult SetMainPhone(long id)
        {
            return SuccessJson();
        }

        /// <summary>
        /// 删除客户电话
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult DeletePhone(long id)
        {
            // DeletePhone's outcome is not checked, so the reply is success whenever the call
            // returns without throwing.
            dalCustomer.DeletePhone(id);
            return SuccessJson();
        }

        #endregion

        #region 客户动态

        /// <summary>
        /// 客户动态列表
        /// </summary>
        /// <returns></returns>
        public JsonResult DynamicList(long cid, SearchRequest req)
        {
            // Every entry from each source is flattened into this list of one shape, with a type
            // label, a timestamp, its date part, a title, a detail link and the adding user,
            // before it is grouped by day.
            List<DynamicList> dlist = new List<DynamicList>();

            // The customer record supplies the name shown on every entry and the first entry, its
            // own creation. A missing customer or a null AddTime throws here, and the same applies
            // to each .Value below.
            var model = dalCustomer.GetById(cid);
            dlist.Add(new DynamicList
            {
                Type = "新增",
                CustomerId = cid,
                Customer = model.Name,
                DateTime = model.AddTime.Value,
                Date = model.AddTime.Value.Date,
                TimeStr = model.AddTime.Value.ToString(DateFormat.Time),
                Title = model.Name,
                Url = "/Customer/Details" + "?id=" + model.Id,
                UserId = model.AddBy.Id,
                UserName = model.AddBy.FullName

            });

            // Each related source below repeats the same mapping: AddTime gives the timestamp, the
            // entity's own id builds the Details link, and AddBy gives the user.
            var cons= dalContacts.GetListByCustomerId(cid);
            cons.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "联系人",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.AddTime.Value,
                    Date = m.AddTime.Value.Date,
                    TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                    Title = m.Name,
                    Url = "/Contacts/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });
            var oppor = dalSalesOpportunities.GetListByCustomerId(cid);
            oppor.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "机会",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.AddTime.Value,
                    Date = m.AddTime.Value.Date,
                    TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                    Title = m.Title,
                    Url = "/SalesOpportunities/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            var docu=dalDocumentaryOffer.GetListByCustomerId(cid);
            docu.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "报价",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.AddTime.Value,
                    Date = m.AddTime.Value.Date,
                    TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                    Title = m.Title,
                    Url = "/DocumentaryOffer/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            var contract = dalContract.GetListByCustomerId(cid);
            contract.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "合同",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.AddTime.Value,
                    Date = m.AddTime.Value.Date,
                    TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                    Title = m.ContractName,
                    Url = "/Contract/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            // The account entry title joins Category, Subject and FeeType directly, with no
            // separator between them.
            var accountList = dalAccountBook.GetListByCustomerId(cid);
            accountList.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "记账",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.AddTime.Value,
                    Date = m.AddTime.Value.Date,
                    TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                    Title = m.Category + m.Subject + m.FeeType,
                    Url = "/AccountBook/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            // Calendar entries link to the Calendars controller path, with the entity id as the
            // query value.
            var calList = dalCalender.GetListByCustomerId(cid);
            calList.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "日程",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.AddTime.Value,
                    Date = m.AddTime.Value.Date,
                    TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                    Title = m.Subject,
                    Url = "/Calendars/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            // Calls are placed on the timeline by CallsTime rather than AddTime, and their title
            // joins the name with the dialled mobile number.
            var calsList = dalCalls.GetListByCustomerId(cid);
            calsList.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "呼出",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.CallsTime.Value,
                    Date = m.CallsTime.Value.Date,
                    TimeStr = m.CallsTime.Value.ToString(DateFormat.Time),
                    Title = m.Name + m.CallsMobile,
                    Url = "/Calls/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            // Follow-ups are dated by ReturnTime, so they appear on the day of the return visit.
            var follow = dalFollowUp.GetListByCustomerId(cid);
            follow.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "回访",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.ReturnTime.Value,
                    Date = m.ReturnTime.Value.Date,
                    TimeStr = m.ReturnTime.Value.ToString(DateFormat.Time),
                    Title = m.Theme,
                    Url = "/FollowUp/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            // Services are dated by ByTime, not by when the record was added.
            var cusSer = dalCusServices.GetListByCustomerId(cid);
            cusSer.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "服务",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.ByTime.Value,
                    Date = m.ByTime.Value.Date,
                    TimeStr = m.ByTime.Value.ToString(DateFormat.Time),
                    Title = m.Title,
                    Url = "/CusServices/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

            // Complaints are dated by BeginTime, and their title comes from the Ttirle property.
            var compla = dalComplaints.GetListByCustomerId(cid);
            compla.ForEach(m =>
            {
                dlist.Add(new DynamicList
                {
                    Type = "投诉",
                    CustomerId = cid,
                    Customer = model.Name,
                    DateTime = m.BeginTime.Value,
                    Date = m.BeginTime.Value.Date,
                    TimeStr = m.BeginTime.Value.ToString(DateFormat.Time),
                    Title = m.Ttirle,
                    Url = "/Complaints/Details" + "?id=" + m.Id,
                    UserId = m.AddBy.Id,
                    UserName = m.AddBy.FullName
                });
            });

           // Credentials are fetched by source type and customer id. Their link uses cid rather
           // than the credential's own id, and IsHref is set only on these entries.
           var cre= dalCredentials.GetListBySource(CredentialsTarget.CustomerTo, cid);
           cre.ForEach(m =>
           {
               dlist.Add(new DynamicList
               {
                   Type = "证件",
                   CustomerId = cid,
                   Customer = model.Name,
                   DateTime = m.AddTime.Value,
                   Date = m.AddTime.Value.Date,
                   TimeStr = m.AddTime.Value.ToString(DateFormat.Time),
                   Title = m.Name,
                   Url = "/Credentials/Details" + "?id=" + cid,
                   IsHref=true,
                   UserId = m.AddBy.Id,
                   UserName = m.AddBy.FullName
               });
           });

            List<CustomerDynamic> list = new List<CustomerDynamic>();

            // GroupBy keeps keys in order of first appearance, so the day groups follow the order
            // in which sources were added, starting with the creation day, and are not sorted by
            // date.
            var dateGroup = dlist.GroupBy(m => m.Date).Select(m => m.Key);

            foreach (var d in dateGroup)
            {
                // Inside a day, entries are ordered newest first. For example, a contact added at
                // 15:00 comes before the creation entry at 09:00 on the same day. Each day rescans
                // the whole list.
                CustomerDynamic cd = new CustomerDynamic
                {
                    GroupDate = d,
                    Week = d.ChWeek(),
                    List = dlist.Where(m => m.Date == d).OrderByDescending(m => m.DateTime).ToList()
                };

                list.Add(cd);
            }
            
            // The groups are returned through TableList, one element per distinct day.
            return TableList(list);
        }

        #endregion
    }
}
