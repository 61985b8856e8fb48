/*
 * Serves the marketing department's pages and JSON endpoints. It returns plain views for coupons,
 * points and contracts, and builds a contract list whose properties are expanded with looked-up
 * names and whose entities get permission flags. Batch delete and workflow status changes turn
 * request data into calls on the contract service obtained from redisService. The dashboard runs
 * many customer, contract, task, notice, calendar and campaign queries and packs their counts into
 * a MarketDashboardView. Two endpoints return contact info from a WCF client, keyed by the current
 * user's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using NPOI.HSSF.UserModel;
using Common.Logging;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using Campaign = MELVABEX.Models.Entity.MarketingCampaign;
using CustomerCalendar = MELVABEX.Models.Entity.Calendars;
using Notice = MELVABEX.Models.Entity.Announcement;
using Task = MELVABEX.Models.Entity.AssignTask;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场部
    /// </summary>
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// Constant name that the cookieName property returns.
        /// </summary>
        const string _cookieName = "MarketCustomer";
        /// <summary>
        /// Read-only accessor for the constant, so code in this controller and in derived classes
        /// gets the same name.
        /// </summary>
        protected string cookieName
        {
            get
            {
                return _cookieName;
            }
        }

      

        #region 积分和优惠券
        /// <summary>
        /// 优惠券
        /// </summary>
        /// <returns></returns>

        public ActionResult Discount()
        {
            // Renders the view from the Marketing folder without a model.
            return View("Marketing/Discount");
        }
        /// <summary>
        /// 积分
        /// </summary>
        /// <returns></returns>
        public ActionResult Points()
        {
            return View("Marketing/Points");
        }
        #endregion

        #region 合同
        /// <summary>
        /// 合同View
        /// </summary>
        /// <returns></returns>
        [ActionName("Contract")]
        public ActionResult ContractPage()
        {
            // ActionName makes this action answer as "Contract", so the route name differs from
            // the method name; renders Contract/Contract without a model.
            return View("Contract/Contract");
        }
        /// <summary>
        /// 合同
        /// </summary>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public ActionResult GetContractList(long? contractId)
        {
            // GetData gets the service name, the function name, the optional contractId,
            // getPostJson and a setup lambda. The lambda loads lookup tables and then assigns
            // parserHandl and parserEntityHandl, whose args carry a property name, its value and
            // the JObject being built.
            var data = GetData("contractService", "GetContractListNoPager", contractId, getPostJson, () =>
            {
                // Each table is loaded in full into a list once per request, so each handler call
                // below is an in-memory linear search by Id rather than a service query.
                var users = service.BaseService<User>().ToList();
                var dicts = service.BaseService<DictionaryData>().ToList();
                var customes = service.BaseService<Customer>().ToList();
                var contacts = service.BaseService<Contacts>().ToList();
                // The current membership is captured once, so the entity handler's permission
                // checks all use the same user.
                var curr = CurrentMembership;
                parserHandl = (sender, args) =>
                {
                    // Each branch reads an id from args.Val, resolves it against a preloaded list
                    // and adds a display value to args.JObject. A null or empty value yields "",
                    // an unknown id also yields "", and a non-numeric value makes long.Parse throw
                    // FormatException.
                    if (args.PropName == "CreateUserName")
                    {
                        var value = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var uid = long.Parse(args.Val.ToString());
                            var user = users.Where(d => d.Id == uid).FirstOrDefault();
                            value = user == null ? "" : user.FullName;
                        }
                        // Example: Val "15" finds the user with Id 15 and adds that user's
                        // FullName; if no user has that Id, "" is added.
                        args.JObject.Add("CreateUserName", value);
                    }
                    else if (args.PropName == "SigningTypeName")
                    {
                        var value = "";
                        // SigningTypeName and StatusName both resolve the id through the
                        // dictionary table and output that entry's Data.
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var dictid = long.Parse(args.Val.ToString());
                            var dict = dicts.Where(d => d.Id == dictid).FirstOrDefault();
                            value = dict == null ? "" : dict.Data;
                        }
                        args.JObject.Add("SigningTypeName", value);
                    }
                    else if (args.PropName == "StatusName")
                    {
                        var value = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var dictid = long.Parse(args.Val.ToString());
                            var dict = dicts.Where(d => d.Id == dictid).FirstOrDefault();
                            value = dict == null ? "" : dict.Data;
                        }
                        args.JObject.Add("StatusName", value);
                    }
                    else if (args.PropName == "Suppliers")
                    {
                        // The output key is SuppliersName, not the incoming Suppliers, and the
                        // name comes from the customers table.
                        var value = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var supliersid = long.Parse(args.Val.ToString());
                            var c = customes.Where(item => item.Id == supliersid).FirstOrDefault();
                            value = c == null ? "" : c.Name;
                        }
                        args.JObject.Add("SuppliersName", value);
                    }
                    else if (args.PropName == "LinkMan")
                    {
                        // A LinkMan id is resolved against contacts, and its Name is written under
                        // the key ContractName.
                        var value = "";
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var contractid = long.Parse(args.Val.ToString());
                            var c = contacts.Where(item => item.Id == contractid).FirstOrDefault();
                            value = c == null ? "" : c.Name;
                        }
                        args.JObject.Add("ContractName", value);
                    }
                    else if (args.PropName == "Purchasequantity")
                    {
                        // Only sets Handled for this property; nothing is added to the JObject.
                        args.Handled = true;
                    }

                };
                // Runs per entity type name. The two ifs are independent checks, and each adds
                // booleans from HasAuthorize with AuthCheckBehavior.Return, using permission codes
                // passed as literal longs.
                parserEntityHandl = (sender, args) =>
                {
                    if (args.PropName == "Contract")
                    {
                        // Contract entities get edit and sign flags.
                        args.JObject.Add("OperationPermissionCanEidt", curr.HasAuthorize(2050302L, 0L, AuthCheckBehavior.Return));
                        args.JObject.Add("OperationPermissionIsSign", curr.HasAuthorize(2050304L, 0L, AuthCheckBehavior.Return));
                    }
                    if (args.PropName == "ContractApproval")
                    {
                        // ContractApproval entities get approval, sign and delete flags; the sign
                        // flag uses the same code as on Contract entities.
                        args.JObject.Add("OperationPermissionIsApproval", curr.HasAuthorize(2050303L, 0L, AuthCheckBehavior.Return));
                        args.JObject.Add("OperationPermissionIsSign", curr.HasAuthorize(2050304L, 0L, AuthCheckBehavior.Return));
                        args.JObject.Add("OperationPermissionCanDelete", curr.HasAuthorize(2050305L, 0L, AuthCheckBehavior.Return));
                    }

                };
            });
            // AllowGet is required because MVC refuses to return JSON to a GET request otherwise.
            return Json(data, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// 批量删除合同
        /// </summary>
        /// <returns></returns>
        public ActionResult DeleteBatch()
        {
            // Expects "ids" as comma-separated numbers. Example: "3,7" becomes [3, 7]. A missing
            // parameter throws NullReferenceException on Split; an empty string splits into one
            // empty item, and any non-numeric item makes long.Parse throw.
            var requestIds = Request.Params["ids"].Split(',');
            var ids = requestIds.Select(long.Parse).ToList();
            // Posts the id list to DropBatchContract, passing List<long> as the type for the
            // payload.
            var data = redisService.PostByServiceNameAndFunName("contractService", "DropBatchContract", ids, typeof(List<long>));
            // DenyGet makes the JSON answer available only to non-GET requests.
            return Json(data, JsonRequestBehavior.DenyGet);
        }
        /// <summary>
        /// 合同改变状态
        /// </summary>
        /// <returns></returns>
        public ActionResult UpdateStatusByWorkFlow()
        {
            //签收合同
            var obj = getPostJson(delegate(JToken items)
            {
                // Treats the first item of the posted JSON as the contract object; if that item is
                // not a JSON object, the cast throws InvalidCastException.
                JObject ls = (JObject)items[0];

                // Looks up the dictionary entry named by the WrokFlowStatusId field and adds its
                // Data under WrokFlowStatus. JObject.Add throws if the posted object already has
                // that property, and a null lookup result would throw on .Data.
                var dict = redisService.GetServicerByName("dictionaryDataService").WCFBasicSelect(ls["WrokFlowStatusId"].ToString(), false);
                ls.Add("WrokFlowStatus", dict.Data);

                return ls;
            });

            // The enriched JSON is sent as a string to UpdateStatusByWorkFlow, with Contract as
            // the type passed along.
            var service = redisService.GetServicerByName("contractService");
            var data = service.AjaxPost("UpdateStatusByWorkFlow", obj.ToString(), typeof(Contract));
            return Json(data, JsonRequestBehavior.DenyGet);
        }

        #endregion
        #region 市场部-主页
        /// <summary>
        /// Obsolete makes the compiler warn at every call site that references this action.
        /// </summary>
        [Obsolete("方法有问题应该迁移，并从新实现。不同的功能在服务器端进行组合处理")]
        public ActionResult DashboardView(String id)
        {
            // Customers whose market rep is the current user.
            var customers = redisService.GetServicerByName("customerService").Query<Customer>(delegate(IQueryable<Customer> querable)
            {
                return from a in querable
                       where a.MarketRepUser.Id == CurrentMembership.Current.Id
                       select a;

            });
            var customerCount = customers.Count();
            long customerCountLeads = 0;
            // Makes one dictionary service call per customer. Customers whose status entry is
            // missing are skipped; the rest are counted when the status Data contains "LEADS".
            foreach (var c in customers)
            {
                var status = redisService.GetServicerByName("dictionaryDataService").WCFBasicSelect(c.LeadStatus, false);
                if (status == null) continue;
                if (((String)status.Data).Contains("LEADS")) customerCountLeads++;
            }
            // Reassigns the variable so it holds the customers not counted as LEADS, which
            // includes those with no status entry. Example: 10 customers with 3 LEADS gives 7.
            customerCountLeads = customerCount - customerCountLeads;
            // Ratio of customerCount to customerCount plus the non-LEADS count, rounded through a
            // four-decimal string. Example: 10 and 7 give 10/17 ≈ 0.588235, which becomes "0.5882"
            // and then 0.5882m. When both are zero the result is 0m, so no division by zero
            // occurs.
            var customerCountPerc = customerCount + customerCountLeads == 0 ? 0m : decimal.Parse(((float)customerCount / (customerCount + customerCountLeads)).ToString("#0.0000"));




            // All contracts, unfiltered; the queries that follow pair the current user's contracts
            // (AddBy) with all contracts for Submitted status, Passed approval and Waiting
            // approval.
            var contract = redisService.GetServicerByName("contractService").Query<Contract>();
            var MyContract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from a in querable
                       where a.AddBy.Id == CurrentMembership.Current.Id
                       select a;
            });
            var MyCommittedContract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from a in querable
                       where a.AddBy.Id == CurrentMembership.Current.Id && a.Status == ContractStatus.Submitted
                       select a;
            });
            var allCommittedContract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from a in querable
                       where a.Status == ContractStatus.Submitted
                       select a;
            });
            var MyApprovedstatuscontract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from a in querable
                       where a.AddBy.Id == CurrentMembership.Current.Id && a.ApprovalStatus == ContractApprovalStatus.Passed
                       select a;
            });
            var allApprovedstatuscontract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from a in querable
                       where a.ApprovalStatus == ContractApprovalStatus.Passed
                       select a;
            });
            // The "Pendsign" counts select contracts whose ApprovalStatus is Waiting.
            var MyPendsigncontract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from item in querable
                       where item.AddBy.Id == CurrentMembership.Current.Id && item.ApprovalStatus == ContractApprovalStatus.Waiting
                       select item;
            });
            var allPendsigncontract = redisService.GetServicerByName("contractService").Query<Contract>(delegate(IQueryable<Contract> querable)
            {
                return from item in querable
                       where item.ApprovalStatus == ContractApprovalStatus.Waiting
                       select item;
            });

            // Counts the current user's unfinished customer tasks whose Name contains today's date
            // text. The "/" in the format is replaced by the current culture's date separator, so
            // the text matched depends on culture.
            var newCustomerTaskState = redisService.GetServicerByName("customerTaskService").Query<CustomerTask>(delegate(IQueryable<CustomerTask> querable)
            {
                return from a in querable
                       where a.MarketRepUser.Id == CurrentMembership.Current.Id && a.Status != MELVABEX.Utils.TaskStatus.Completed && a.Name.Contains(DateTime.Now.ToString("MM/dd/yyyy"))
                       select a;
            }).Count();
            // Counts the current user's unfinished customer tasks whose AddTime.TrimHMS() differs
            // from today's.
            var outDateCustomerTask = redisService.GetServicerByName("customerTaskService").Query<CustomerTask>(delegate(IQueryable<CustomerTask> querable)
            {
                return from a in querable
                       where a.MarketRepUser.Id == CurrentMembership.Current.Id && a.Status != MELVABEX.Utils.TaskStatus.Completed && a.AddTime.TrimHMS() != DateTime.Now.TrimHMS()
                       select a;
            }).Count();
            var notice = redisService.Query<Notice>(delegate(IQueryable<Notice> querable)
            {
                return from a in querable
                       where a.Type == NoticeType.CommonNotice
                       select a;
            });
            // Common notices whose AddTime.TrimHMS() equals today's.
            var newNotice = redisService.Query<Notice>(delegate(IQueryable<Notice> querable)
            {
                return from a in querable
                       where a.Type == NoticeType.CommonNotice && a.AddTime.TrimHMS() == DateTime.Now.TrimHMS()
                       select a;
            }).Count();
            var task = redisService.Query<Task>(delegate(IQueryable<Task> querable)
            {
                return from item in querable
                       where item.UserId == CurrentMembership.Current.Id
                       select item;
            });
            // The current user's assigned tasks whose AddTime.TrimHMS() equals today's.
            var newTask = redisService.Query<Task>(delegate(IQueryable<Task> querable)
            {
                return from item in querable
                       where item.UserId == CurrentMembership.Current.Id && item.AddTime.TrimHMS() == DateTime.Now.TrimHMS()
                       select item;
            }).Count();
            var outDateTask = redisService.Query<Task>(delegate(IQueryable<Task> querable)
            {
                return from item in querable
                       where item.UserId == CurrentMembership.Current.Id
                       select item;
            }).Count();
            var departMentNotice = redisService.Query<Notice>(delegate(IQueryable<Notice> querable)
            {
                return from item in querable
                       where item.Type == NoticeType.DepartmentNotice
                       select item;
            });
            var newDepartmentNotice = redisService.Query<Notice>(delegate(IQueryable<Notice> querable)
            {
                return from item in querable
                       where item.Type == NoticeType.DepartmentNotice && item.AddTime.TrimHMS() == DateTime.Now.TrimHMS()
                       select item;
            }).Count();
            var invalidDepartmentNotice = redisService.Query<Notice>(delegate(IQueryable<Notice> querable)
            {
                return from item in querable
                       where item.Type == NoticeType.DepartmentNotice
                       select item;
            }).Count();
            // Compares StartTime with DateTime.Now for exact equality, time included.
            var customerCalendar = redisService.GetServicerByName("customerCalendarService").Query<CustomerCalendar>(delegate(IQueryable<CustomerCalendar> querable)
            {
                return from a in querable
                       where a.Performer.Id == CurrentMembership.Current.Id && a.StartTime == DateTime.Now
                       select a;
            });
            // Campaigns led by the current user that are performed from midnight today onward.
            var singleDateRangeBeg = DateTime.Now.Date;
            var singleDateRange = redisService.Query<Campaign>(delegate(IQueryable<Campaign> querable)
            {
                return from a in querable
                       where a.Master.Id == CurrentMembership.Current.Id && a.PerformTime >= singleDateRangeBeg
                       select a;
            });
            DateTime now = DateTime.Now;
            // DayOfWeek.ToString("d") gives its number, with Sunday as 0, so 1 - d - 1 = -d steps
            // back to Sunday. Example: on Wednesday (3), firstDayOfWeek is the Sunday three days
            // back and secondDayOfWeek is four days ahead, the next Sunday. On Sunday the two
            // dates are today and today plus 7, so futureWeek is always a 7-day span.
            var firstDayOfWeek = now.AddDays(1 - Convert.ToInt32(now.DayOfWeek.ToString("d")) - 1).Date;
            var secondDayOfWeek = now.AddDays(7 - Convert.ToInt32(now.DayOfWeek.ToString("d"))).Date;
            var futureWeek = secondDayOfWeek - firstDayOfWeek;
            var whichDay = DateTime.Now.Date;
            var yesterday = DateTime.Now.AddDays(-1).Date;
            // Uses a strict ">" against today's midnight, so campaigns performed exactly at
            // midnight today are excluded.
            var futureWeekRange = redisService.GetServicerByName("campaignService").Query<Campaign>(delegate(IQueryable<Campaign> querable)
            {
                return from item in querable
                       where item.Master.Id == CurrentMembership.Current.Id && item.PerformTime > whichDay
                       select item;
            });
            // Campaigns performed after midnight one month before today.
            var futureMonthRange = redisService.GetServicerByName("campaignService").Query<Campaign>(delegate(IQueryable<Campaign> querable)
            {
                return from item in querable
                       where item.Master.Id == CurrentMembership.Current.Id && item.PerformTime > whichDay.AddMonths(-1)
                       select item;
            });
            // Campaigns performed before midnight at the start of yesterday.
            var historyDateRange = redisService.GetServicerByName("campaignService").Query<Campaign>(delegate(IQueryable<Campaign> querable)
            {
                return from item in querable
                       where item.Master.Id == CurrentMembership.Current.Id && item.PerformTime < yesterday
                       select item;
            });
            // Each query result is reduced to a number with Count(); the values already counted
            // above are copied in directly.
            var testData = new MarketDashboardView()
            {
                ContractCount = contract.Count(),
                MyContractCount = MyContract.Count(),
                MyCommittedContractCount = MyCommittedContract.Count(),
                AllCommittedContractCount = allCommittedContract.Count(),
                MyApprovedstatusContractCount = MyApprovedstatuscontract.Count(),
                AllApprovedstatusContractCount = allApprovedstatuscontract.Count(),
                MyPendsigncontractCount = MyPendsigncontract.Count(),
                AllPendsigncontractCount = allPendsigncontract.Count(),
                CustomerCount = customerCount,
                CustomerCountPerc = customerCountPerc,
                CustomerCountLeads = customerCountLeads,
                NewTaskCount = newCustomerTaskState,
                OutofTaskCount = outDateCustomerTask,
                NoticeCount = notice.Count(),
                NewNoticeCount = newNotice,
                TodoListCount = task.Count(),
                NewToDoListCount = newTask,
                OutofToDoListCount = outDateTask,
                DepartNoticeCount = departMentNotice.Count(),
                NewDepartNoticeCount = newDepartmentNotice,
                InvalidDepartNoticeCount = invalidDepartmentNotice,
                CalendarCount = customerCalendar.Count()
            };


            // Renders the dashboard view with the counts as its model.
            return View("Dashboard/DashboardView", testData);
        }

        public ActionResult UserContracts()
        {
            // The long user id is cast to int. In C#'s default unchecked context, ids above
            // Int32.MaxValue wrap around instead of throwing.
            var service = this.GetWCFService<WcfMarkertServiceClient>();
            var result = service.GetConsumerContactInfo((int)CurrentMembership.Current.Id);
            return Json(result, JsonRequestBehavior.AllowGet);
        }
        public ActionResult NonUserContracts()
        {
            var service = this.GetWCFService<WcfMarkertServiceClient>();
            // Same as the action above but calls GetNonConsumerContactInfo; the result is returned
            // as JSON, also allowed for GET.
            var result = service.GetNonConsumerContactInfo((int)CurrentMembership.Current.Id);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        #endregion
    }
}
