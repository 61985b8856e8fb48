/*
 * Handles customer pages and actions. These include list views, claiming, releasing, allocating
 * and blacklisting customers, create, edit and detail pages, appointments, merges, sharing,
 * privacy requests, Excel import with validation logs, permission checks and customer questions.
 * Many write actions run inside tran.TransactionExecute: they load entities through
 * customerQueryService or CCDAL, change fields, persist through customerService or
 * CCDAL.SaveOrUpdate, and reply with plain text. Ownership changes pair the Owner and DepartmentId
 * fields with customerService.ChangeLevel. Import resolves an .xls under the configured virtual
 * folder, runs ConfigValidaterInstance validators over the customer sheet, writes problem rows
 * into a log workbook, and calls Save on each plan only when the outcome is not error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Security;
using System.Data;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using NHibernate.Criterion;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.IDAL;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using System.Transactions;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using Newtonsoft.Json;


namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户
    /// </summary>
    public partial class CustomerController : BaseController
    {
        #region 列表

        /// <summary>
        /// Marked NonAction, so MVC routing never reaches it; the routed list pages are ListLeads
        /// and HiddenCustomer, which reuse the same List view.
        /// </summary>
        [NonAction]
        public ActionResult List()
        {
            this.ViewData["entityTypeName"] = EntityType.ENTITY_CUSTOMER;
            return View();
        }

        /// <summary>
        /// Renders the shared List view; the entity type name placed in ViewData is the only thing
        /// that makes the view show leads.
        /// </summary>
        public ActionResult ListLeads()
        {
            this.ViewData["entityTypeName"] = EntityType.ENTITY_LEADS;
            return View("List");
        }

        /// <summary>
        /// 隐私客户列表
        /// </summary>
        /// <returns></returns>
        public ActionResult HiddenCustomer()
        {
            // Same List view as ListLeads, switched to the hidden customer set by this entity type
            // name.
            this.ViewData["entityTypeName"] = EntityType.ENTITY_HIDDEN;
            return View("List");
        }

        /// <summary>
        /// Also NonAction. Returns jobj as extra data after attaching two serialization hooks to
        /// the SysActionResult.
        /// </summary>
        [NonAction]
        [HttpPost]
        public ActionResult List(JObject jobj)
        {

            var ret = new SysActionResult();
            // When the entity is parsed and expando is non-null, a 'fields' object is added to
            // jobj. It maps each expando field name to its default value. A field whose DefaultVal
            // equals the text options gets a one-element array holding that value. Any other field
            // gets DefaultVal itself, or an empty string when DefaultVal is null.
            ret.OnParseEntity += (s, e) =>
            {
                if (expando != null && e.PropName == "fields")
                {
                    JObject jex = new JObject();
                    foreach (var item in expando)
                    {
                        if (item.DefaultVal == "options")
                        {
                            JArray ja = new JArray();
                            if (!string.IsNullOrEmpty(item.DefaultVal))
                            {
                                ja.Add(item.DefaultVal);
                            }
                            jex.Add(item.Name, ja);
                        }
                        else
                        {
                            jex.Add(item.Name, item.DefaultVal ?? string.Empty);
                        }
                    }
                    // JObject.Add throws ArgumentException if jobj already has a 'fields'
                    // property, so the incoming object must not carry one.
                    jobj.Add(e.PropName, jex);
                }
            };
            // Marks the fieldno property as handled for ExpandoFields entities; the name
            // comparison is case-insensitive through ToLower.
            ret.OnParseProp += (s, e) => e.Handled = e.Entity is ExpandoFields && e.PropName.ToLower() == "fieldno";
            return ret.WithExtraData(jobj);
        }

        /// <summary>
        /// Expando field definitions read by the OnParseEntity handler above; while this is null no
        /// 'fields' property is added.
        /// </summary>
        List<ExpandoFields> expando;

        #endregion 列表


        #region 领取，释放，分配

        /// <summary>
        /// 释放客户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Release(long id)
        {
            var returnObj = new SysActionResult();

            // Inside one transaction: clears the owner, moves the customer to level 20 and saves.
            // The text success is returned whenever the transaction call returns normally.
            tran.TransactionExecute(() =>
            {

                Customer customer = customerQueryService.Customer(id);
                customer.Owner = null;
                customerService.ChangeLevel(customer, 20);
                customerService.UpdateCustomer(customer);

            });
            return Content("success");

        }

        /// <summary>
        /// 领取客户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult GetTo(long id)
        {
            var returnObj = new SysActionResult();

            tran.TransactionExecute(() =>
            {
                var cust = customerQueryService.Customer(id);

                // A locked customer aborts the claim by throwing, before any field is changed.
                if (customerService.IsLockToUpdate(cust))
                {
                    throw new MELVABEX.Models.Exceptions.MELVABEXException("客户已被其他业务员领取");
                }


                // Assigns the customer to the caller, and the caller's group becomes the
                // department.
                cust.Owner = CurrentUser.Id;
                cust.DepartmentId = CurrentUser.Group.Id;
                customerService.UpdateCustomer(cust);

            });
            return Content("success");
        }

        /// <summary>
        /// 领取或分配到指定员工
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ActionResult Allocate(long id, long userId)
        {
            var returnObj = new SysActionResult();
            // Projects only the target user's id, AutoFlag, group id and group AutoFlag, and
            // recycle-bin flag. This runs before the transaction opens; SingleOrDefault yields
            // null for an unknown userId.
            var u = userService.GetList().Where(r => r.Id == userId)
                .Select(r => new { r.Id, r.AutoFlag, Group = new { r.Group.Id, r.Group.AutoFlag }, r.InRecycleBin })
                .SingleOrDefault();
            tran.TransactionExecute(() =>
            {
                var cus = customerQueryService.Customer(id);
                if (customerService.IsLockToUpdate(cus))
                {
                    throw new MELVABEX.Models.Exceptions.MELVABEXException("客户已存在跟进人");
                }


                cus.Owner = u.Id;
                cus.DepartmentId = u.Group.Id;

                // If either the user or the user's group lacks AutoFlag 1, ChangeLevel(cus, 1)
                // runs; only when both are 1 is UpdateCustomer called. Example: user AutoFlag 1
                // and group AutoFlag 0 take the ChangeLevel branch.
                if (u.AutoFlag != 1 || u.Group.AutoFlag != 1)
                {
                    customerService.ChangeLevel(cus, 1);
                }
                else
                {
                    customerService.UpdateCustomer(cus);
                }
            });
            return Content("success");
        }

        /// <summary>
        /// 加入黑名单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Blacklist(long id)
        {
            var returnObj = new SysActionResult();

            tran.TransactionExecute(() =>
            {
                // Clears the owner and sets the blacklist flag and status text. StatusFieldId is
                // set to the customer.status dictionary entry whose value equals that same text,
                // which keeps the text and the id in step. The customer then drops to level 20 and
                // is saved.
                var customer = customerQueryService.Customer(id);
                customer.Owner = null;
                customer.IsBlackList = true;
                customer.StatusText = "黑名单";
                customer.StatusFieldId = dictionaryDataService.Search()
                    .Where(m => m.DictDataKey == "customer.status" && m.DictDataValue == "黑名单")
                    .SingleOrDefault().Id;
                customerService.ChangeLevel(customer, 20);
                customerService.UpdateCustomer(customer);
            });
            return Content("success");
        }

        #endregion



        #region 增删改查

        /// <summary>
        /// 新建
        /// </summary>
        /// <returns></returns>
        public ActionResult Add()
        {
            // Builds an unsaved customer with defaults from SyncDefaultFields and a data owner of
            // the 'belongs to all' constant, then renders the shared Edit view.
            var customer = new Customer();
            SyncDefaultFields(customer);
            customer.DataOwnerId = Brivenex.QDF.Common.Const.QConst.DataBelongsToAll;
            ViewData.Model = customer;
            return View("Edit");
        }

        [HttpPost]
        public ActionResult Add(Customer customer)
        {
            // POST Add and POST Edit both go through SaveCustomer.
            return SaveCustomer(customer);
        }

        /// <summary>
        /// 列表数据详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Detail(long id)
        {
            // Loads the customer before the permission check; if Validate<Customer>(id) fails,
            // SecurityException is thrown.
            var customer = customerQueryService.Customer(id);

            if (!this.Validate<Customer>(id))
            {
                throw new SecurityException("权限不足");
            }
            // The blacklist flag is derived from the status text for the view only; nothing here
            // saves it.
            if (customer.StatusText == "黑名单")
            {
                customer.IsBlackList = true;
            }
            ViewData.Model = customer;
            return View();
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult Edit(long id)
        {
            // Permission is checked before the customer is loaded, the reverse order of Detail.
            if (!this.Validate<Customer>(id))
            {
                throw new SecurityException("权限不足");
            }

            var customer = customerQueryService.Customer(id);
            this.ViewData.Model = customer;
            return View();
        }

        [HttpPost]
        public ActionResult Edit(Customer customer)
        {
            return SaveCustomer(customer);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [NonAction]
        public ActionResult Delete(long id)
        {
            var returnObj = new SysActionResult();

            // NonAction, so routing cannot reach it; when it is called, deletion runs through
            // customerService.DeleteCustomer inside a transaction.
            tran.TransactionExecute(() =>
            {
                var customer = customerQueryService.Customer(id);
                customerService.DeleteCustomer(customer);

            });
            return Content("success");
        }

        #endregion 增删改查

        #region 约见

        public ActionResult GetBespeakStatus()
        {
            // Returns every dictionary entry under the bespeak-status key as JSON, with GET
            // allowed.
            var result = CCDAL.Search<DictionaryData>().Where(m => m.DictDataKey == MELVABEX.Common.Const.BespeakStatus.DictionaryDataKey);
            return Json(new { success = true, data = result }, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 获取项目
        /// </summary>
        /// <returns></returns>
        public ActionResult GetProject()
        {
            // Returns the projects that projDAL.QueryAll yields for the current user's id, with
            // GET allowed.
            var result = projDAL.QueryAll(user.Id);
            return Json(new { success = true, data = result }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SaveBespeak(Bespeak p)
        {
            var returnObj = new SysActionResult();

            tran.TransactionExecute(() =>
            {
                // An Id of 0 means a new appointment. It starts in the dictionary state found
                // under bespeakStatus for the waiting value, and it is linked to the posted
                // project and customer ids. For an existing appointment only the times, the
                // project and ModifyTime change; the stored customer link is kept.
                if (p.Id == 0)
                {
                    var entity = new Bespeak();
                    entity.LifeCycleStateId = DictionaryData.TryGetDictionaryData("bespeakStatus", "等待实施").Id;
                    entity.BeginTime = p.BeginTime;
                    entity.EndTime = p.EndTime;
                    entity.Project = CCDAL.Get<Project>(p.Project.Id);
                    entity.Customer = CCDAL.Get<Customer>(p.Customer.Id);
                    entity.ModifyTime = DateTime.Now;

                    CCDAL.SaveOrUpdate(entity);
                }
                else
                {
                    var entity = CCDAL.Get<Bespeak>(p.Id);
                    entity.BeginTime = p.BeginTime;
                    entity.EndTime = p.EndTime;
                    entity.Project = CCDAL.Get<Project>(p.Project.Id);
                    entity.ModifyTime = DateTime.Now;

                    CCDAL.SaveOrUpdate(entity);
                }
            });
            return Content("success");
        }

        #endregion 约见

        #region 合并客户

        /// <summary>
        /// 查看具有相关性的客户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult GetMergeCandidates(long id)
        {
            var returnObj = new SysActionResult();

            tran.TransactionExecute(() =>
            {
                // Resolves the merge query service from CCContainer on each call and returns, as
                // JSON, the customers that GetRelativeCustomers relates to this one.
                var currCust = CCDAL.Get<Customer>(id);
                var mergeQueryService = CCContainer.Resolve<ICustomerMergeQueryService>();
                returnObj.Extra = mergeQueryService.GetRelativeCustomers(currCust);

            });
            return Json(returnObj.Extra);
        }

        /// <summary>
        /// 合并客户
        /// </summary>
        /// <param name="id"></param>
        /// <param name="redirectUri"></param>
        /// <returns></returns>
        public ActionResult Merge(long id, string redirectUri)
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            // The ids come from the request parameters id and customerScr, defaulting to 0, not
            // from the id argument. The first is passed to MergeCustomer as curr and the second as
            // dict.
            var currId = param["id", 0L];
            var dictId = param["customerScr", 0L];

            tran.TransactionExecute(() =>
            {
                var curr = CCDAL.Get<Customer>(currId);
                var dict = CCDAL.Get<Customer>(dictId);
                var mergeCommand = CCContainer.Resolve<ICustomerMergeCommand>();
                mergeCommand.MergeCustomer(curr, dict);

            });
            return Content("success");
        }

        /// <summary>
        /// 合并联系人
        /// </summary>
        /// <param name="id">要合并的客户id</param>
        /// <param name="redirectUri">返回Uri</param>
        /// <returns></returns>
        public ActionResult MergeContacts(long id, string redirectUri)
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            // checkIds holds comma-separated source_target pairs; for example, 12_34,56_78 merges
            // contact 12 with 34 and then 56 with 78. A pair without an underscore or with a
            // non-numeric part makes parsing throw inside the transaction.
            var contIdsStr = param["checkIds", ""];
            tran.TransactionExecute(() =>
            {
                var iContacts = new List<Contacts>();
                foreach (var str in contIdsStr.Split(','))
                {
                    var ids = str.Split('_');
                    var sourCont = CCDAL.Get<Contacts>(long.Parse(ids[0]));
                    var targCont = CCDAL.Get<Contacts>(long.Parse(ids[1]));
                    var mergeCommand = CCContainer.Resolve<ICustomerMergeCommand>();
                    var mergeCont = mergeCommand.MergeContact(sourCont, targCont);
                    iContacts.Add(mergeCont);
                }
                returnObj.Data = iContacts;

            });
            return Content("success");
        }

        #endregion 合并客户




        #region 分享客户

        /// <summary>
        /// 分享客户列表，查找对象为所有自动分配的启用用户
        /// </summary>
        /// <param name="id">共享客户的id</param>
        /// <returns></returns>
        public ActionResult ShareUserList(long id)
        {
            var custShared = CCDAL.Get<CustomerShared>(id);
            var qNames = new HqlBasicQueryNames(typeof(User));
            var query = new QDetachedHqlQuery(qNames);

            // Selects every User with AutoFlag 1 and InRecycleBin true, ordered by Code ascending,
            // and returns them as JSON.
            query.OpenWhere()
                .HqlAndCriteria(Restrictions.Where<User>(m => m.AutoFlag == 1))
                .HqlAndCriteria(Restrictions.Where<User>(m => m.InRecycleBin == true))
                .CloseWhere();
            query.HqlSelect.OrderBy(new OrderMarkEntity[] { OrderMark.Asc("Code") });
            var users = CCDAL.Query<User>(query);

            return Json(users);
        }

        /// <summary>
        /// 添加分享客户
        /// </summary>
        /// <returns></returns>
        public ActionResult ShareCustomer()
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            // currId is a comma-separated list of ids that may end with one comma, which is cut
            // before splitting. Example: '5,9,' becomes '5,9' and then [5, 9]. An empty value
            // splits into one empty entry, which long.Parse rejects with FormatException.
            var currIdStr = param["currId", ""];
            //截取最后的','
            if (currIdStr.Length > 0 && currIdStr[currIdStr.Length - 1] == ',')
            {
                currIdStr = currIdStr.Substring(0, currIdStr.Length - 1);
            }
            var currIds = currIdStr.Split(',');
            var custs = new List<long>();
            foreach (var cust in currIds)
            {
                custs.Add(long.Parse(cust));
            }
            // userIds is trimmed and parsed the same way as currId; uids keeps the raw split
            // strings, and their count is used as the number of requested shares.
            var useIdStr = param["userIds", ""];
            //截取最后的','
            if (useIdStr.Length > 0 && useIdStr[useIdStr.Length - 1] == ',')
            {
                useIdStr = useIdStr.Substring(0, useIdStr.Length - 1);
            }
            var uids = useIdStr.Split(',');
            var uids1 = new List<long>();
            foreach (var uid in uids)
            {
                uids1.Add(long.Parse(uid));
            }

            tran.TransactionExecute(() =>
            {
                foreach (var cust in custs)
                {
                    var currCust = CCDAL.Get<Customer>(cust);

                    #region 更新该客户该天分享次数

                    // Each customer has a daily counter, and ShareDayKey holds the day as a
                    // yyyyMMdd integer. The key is rewritten to today only when it differs and the
                    // stored count is zero; the count then grows by the number of requested users.
                    // Example: count 0, key from yesterday and three users give today's key and a
                    // count of 3.
                    var sharedCount = (currCust.ShareCountOnSameDay == null) ? 0 : currCust.ShareCountOnSameDay.Value;
                    var sharedDay = (currCust.ShareDayKey == null) ? "" : currCust.ShareDayKey.ToString();
                    var dayNow = DateTime.Now;
                    if ((dayNow.ToString("yyyyMMdd") != sharedDay) && (sharedCount == 0))
                    {
                        currCust.ShareDayKey = Convert.ToInt32(dayNow.ToString("yyyyMMdd"));
                    }
                    currCust.ShareCountOnSameDay = sharedCount + uids.Count();
                    // Going over SameDayShareCount appends a notice to Data, saves the customer
                    // with its raised count and sets Msg to Out Flow. The return leaves the whole
                    // transaction callback, so customers after this one in the list are not
                    // processed.
                    if (currCust.ShareCountOnSameDay > MELVABEX.Common.Helper.SystemConfig.Customer.SameDayShareCount)
                    {
                        var shareData = currCust.Data;
                        shareData += " 分享失败，该客户已于今天达到 " + MELVABEX.Common.Helper.SystemConfig.Customer.SameDayShareCount + "次分享数量";
                        currCust.Data = shareData;
                        CCDAL.SaveOrUpdate(currCust);
                        returnObj.Msg = "Out Flow";
                        return;
                    }

                    #endregion 更新该客户该天分享次数

                    //过滤掉与客户自己跟进人相同的，以及在客户共享表中已存在的user
                    var queryCust = new QDetachedHqlQuery(new HqlBasicQueryNames(typeof(CustomerShared)));
                    // One query fetches the existing share rows that link this customer to any of
                    // the requested users; membership is then tested in memory for each user.
                    queryCust.OpenWhere()
                        .HqlAndCriteria(Restrictions.Where<CustomerShared>(m => m.Customer.Id == cust && uids1.Contains(m.User.Id)))
                        .CloseWhere();
                    var sharedCus = CCDAL.Query<CustomerShared>(queryCust);

                    foreach (var uid in uids1)
                    {
                        // The owner and users who already have a share are skipped with Msg set to
                        // failed. If the loop completes, the successful assignment after it
                        // overwrites that value.
                        if (currCust.Owner == uid || sharedCus.Any(m => m.User.Id == uid))
                        {
                            returnObj.Msg = "failed";
                            continue;
                        }

                        //分享已通过权限检查
                        var custShared = new CustomerShared();
                        custShared.Customer = currCust;
                        custShared.User = CCDAL.Get<User>(uid);
                        custShared.ShareDate = DateTime.Now;
                        CCDAL.SaveOrUpdate(custShared);
                    }
                }
                returnObj.Msg = "successful";
            });

            // After the transaction, one lifecycle-history entry is written for the customer
            // parsed from currIdStr. Its text depends on whether the Out Flow branch was taken,
            // and it records the customer's current state and level.
            var cid = long.Parse(currIdStr);
            var entity = CCDAL.Get<Customer>(cid);
            var fullname = CurrentUser.FullName;
            var username = curr.Current.FullName;
            string dataStr = string.Empty;
            if (returnObj.Msg == "Out Flow")
            {
                dataStr = "在" + fullname + "的跟进下，被" + username + " 共享，原因：" + entity.Data + null;
            }
            else
            {
                dataStr = "被" + username + " 共享";
            }
            // Oper stores the customer's owner id and the current user's full name as a JSON
            // string.
            var customerLifeCycleHistory = new CustomerLifeCycleHistory
            {
                Customer = entity,
                Time = DateTime.Now,
                EventName = "客户共享",
                Data = dataStr,
                State = entity.LifeCycle.State,
                Level = entity.LifeCycle.Level,
                Oper = new { ID = entity.Owner, Name = fullname }.ToJsonString()
            };
            customerLifeCycleHistoryService.AddOperHistory(customerLifeCycleHistory);

            return Content("");
        }

        #endregion 分享客户

        #region 隐私客户

        /// <summary>
        /// 客户隐私化
        /// </summary>
        /// <param name="msg">原因</param>
        /// <returns></returns>
        public ActionResult ToSecret(string msg, long id)
        {
            var returnObj = new SysActionResult();
            tran.TransactionExecute(() =>
            {
                //获取当前客户的信息
                var customer = customerQueryService.Customer(id);
                // A missing customer throws DataException, which aborts the transaction before any
                // change.
                if (customer == null)
                {
                    throw new DataException("客户不存在");
                }
                customer.IsSecret = true;
                customer.SecretReason = msg;
                customerService.UpdateCustomer(customer);

                long log_id = customer.Id;
                var log_summary = "客户隐私请求";
                var log_detail = "客户端隐私化请求成功";
                var log_name = MELVABEX.Common.SystemConfig.Config.Admin.Name;
                // Doubled braces are literal braces in string.Format, so the result is a JSON
                // object with summary and detail keys.
                string operation_message = string.Format(@"{{""summary"":""{0}"",""detail"":""{1}""}}", log_summary, log_detail);
                // Writes the privacy request to the user log under the current user's id, with the
                // customer id and the configured admin name.
                BucUserLog.LoginSetAdd(user.Id.ToString(), log_id, log_name, BucUserLog.LoginSetSource.lq, BucUserLog.Operation.operation, System.DateTime.Now, operation_message);

                returnObj.Msg = "successful";
            });
            return Content("");
        }

        /// <summary>
        /// 批准将客户隐藏
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ToSecretConfirm(long id)
        {
            var returnObj = new SysActionResult();

            tran.TransactionExecute(() =>
            {
                // Approval clears the owner and moves the customer to level 20; IsSecret itself is
                // set earlier by ToSecret.
                var customer = customerQueryService.Customer(id);
                customer.Owner = null;
                customerService.ChangeLevel(customer, 20);
                customerService.UpdateCustomer(customer);

                returnObj.Msg = "客户已隐私";
            });
            return Content("success");
        }

        /// <summary>
        /// 否决客户隐私化
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult ToSecretReject(long id)
        {
            var returnObj = new SysActionResult();
            tran.TransactionExecute(() =>
            {

                // Rejection clears the secret flag and reason, leaving the owner and the level
                // untouched.
                var customer = customerQueryService.Customer(id);
                customer.IsSecret = false;
                customer.SecretReason = string.Empty;
                customerService.UpdateCustomer(customer);
                returnObj.Msg = "客户已解除隐私";
            });
            return Content("success");
        }

        #endregion

        #region 导入

        /// <summary>
        /// 下载客户校验文件
        /// </summary>
        /// <returns></returns>
        public ActionResult DownMessage()
        {
            // The import template sits under the configured virtual folder; if the file is
            // missing, the reply is a JSON object with suc false instead of a file.
            var ExcelMessagePath = MELVABEX.Common.SystemConfig.Config.Folder.VirFolder + "\\客户导入模板.xls";
            var ExcelPhysicsPath = Server.MapPath(ExcelMessagePath);
            if (!System.IO.File.Exists(ExcelPhysicsPath))
            {
                var msg = new
                {
                    suc = false,
                    msg = "对不起，" + ExcelMessagePath + "不存在！"
                };
                return Json(msg);
            }
            var fileName = Path.GetFileName(ExcelMessagePath);
            // The open stream is handed to the File result, which MVC writes to the response and
            // then disposes.
            var fileStream = new FileStream(ExcelPhysicsPath, FileMode.Open);
            return File(fileStream, "application/octet-stream", HttpUtility.UrlDecode(fileName));
        }

        /// <summary>
        /// 客户批量导入
        /// </summary>
        /// <returns></returns>
        [NonAction]
        public ActionResult ImportCustomer()
        {
            // NonAction. It builds a log workbook, resolves and checks the file, and runs a
            // message validator that records problem rows. It then reparses the file, enforces the
            // row limit, creates an import-history record and runs CustomerValidate. On failure it
            // annotates errors; otherwise it saves every plan in one transaction.
            System.GC.Collect(); //回收资源
            var returnObj = new SysActionResult();
            // Stays -1 until CCSCAL.AddCustomerInOutHistory returns a record id.
            long inOutHistoryId = -1;
            var param = GetRequestParams();
            var fileName = param["filePath"];
            var Owner_DEL = param["Owner_DEL"];
            //包含日志的Excel文件
            var wbLog = new HSSFWorkbook();
            #region 公共样式
            // Applies the same bold weight and font height to each font passed in; both fonts
            // below are set up through it.
            var IniFont = new Action<IFont>(x => 
            {
                x.Boldweight = MELVABEX.Common.HSSFClass.BOLDWEIGHT;
                x.FontHeightInPoints = MELVABEX.Common.HSSFClass.HEIGHT;
            });
            //红色文件
            var fontRW = wbLog.CreateFont();
            IniFont(fontRW);
            var styleRW = MELVABEX.Common.HSSFClass.CreateCellStyle(wbLog);
            styleRW.SetFont(fontRW);
            styleRW.Alignment = HorizontalAlignment.Center;
            //绿色文字
            var fontGW = wbLog.CreateFont();
            IniFont(fontGW);
            var styleGW = MELVABEX.Common.HSSFClass.CreateCellStyle(wbLog);
            styleGW.SetFont(fontGW);
            styleGW.Alignment = HorizontalAlignment.Center;
            // A newly created workbook has no sheets, so this block always runs and builds the
            // message sheet with its header row.
            if (wbLog.GetSheet(MELVABEX.Common.Const.ImportFile.Sheet_CustomerMsg_Name) == null)
            {
                var sheetMsg = wbLog.CreateSheet(MELVABEX.Common.Const.ImportFile.Sheet_CustomerMsg_Name);
                var row0Msg = sheetMsg.CreateRow(0);
                var row0MsgCell0 = row0Msg.CreateCell(0);
                row0MsgCell0.CellStyle = styleRW;
                row0MsgCell0.SetCellValue("导入提示");
                // The first header spans columns 0–1 of row 0 and the second spans columns 4–6;
                // SetMember is called with those column lists and texts.
                sheetMsg.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(0, 0, 0, 1));
                var setMemberArgs = new MELVABEX.Common.HSSFClass.SetMemberArgs()
                {
                    Sheet = sheetMsg,
                    RowOffset = 0,
                    Columns = new List<int>() { 0, 1 },
                    Member = "ErrMsg",
                    StrVal = "提示消息",
                    Handled = true
                };
                MELVABEX.Common.HSSFClass.SetMember(setMemberArgs);
                var row0MsgCell4 = row0Msg.CreateCell(4);
                row0MsgCell4.CellStyle = styleRW;
                row0MsgCell4.SetCellValue("导入结果");
                sheetMsg.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(0, 0, 4, 6));
                var setMemberArgs2 = new MELVABEX.Common.HSSFClass.SetMemberArgs()
                {
                    Sheet = sheetMsg,
                    RowOffset = 0,
                    Columns = new List<int>() { 4, 5, 6 },
                    Member = "ErrMsg",
                    StrVal = "导入结果",
                    Handled = true
                };
                MELVABEX.Common.HSSFClass.SetMember(setMemberArgs2);
            }
            #endregion 公共样式
            string ExcelMessagePath; //原文件
            string NewFileName; //日志文件
            var fullName = string.Empty;
            //包含客户信息的文件
            var wb1 = new HSSFWorkbook();
            ConfigValidaterInstance[] importPlans;
            HSSFWorkbook wb;
            HSSFWorkbook file;
            List<Importer> imports = new List<Importer>();
            #region 获取文件
            int msgInfoCount = 0;
            bool NoCheck = false;
            // Without a filePath parameter the fixed sample workbook is used and NoCheck is set.
            // NoCheck skips the folder-containment test and, later, the column-40 handling in the
            // annotation loop.
            if (fileName == "" || fileName == null)
            {
                NoCheck = true;
                ExcelMessagePath = "/customer/simple_customer.xls";
            }
            else
            {
                ExcelMessagePath = MELVABEX.Common.SystemConfig.Config.Folder.VirFolder + "\\" + fileName;
            }
            var ExcelPhysicsPath = Server.MapPath(ExcelMessagePath);
            // For a supplied name, the mapped path must resolve inside the virtual folder (see
            // IsPathInFolder), and in every case the file must exist. On failure the plain text
            // error is returned and the detail JSON is left in returnObj.Extra.
            if ((!NoCheck && !IsPathInFolder(MELVABEX.Common.SystemConfig.Config.Folder.VirFolder, ExcelPhysicsPath)) || !System.IO.File.Exists(ExcelPhysicsPath))
            {
                var msg = new
                {
                    suc = false,
                    msg = "对不起，" + ExcelMessagePath + "不存在！"
                };
                returnObj.Msg = "error";
                returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msg.ToJsonString());
                return Content(returnObj.Msg);
            }
            var CP = new CommonPathSet();
            // fullName keeps this generated name; it is later passed to HSSFWorkbookFactory.Create
            // as the workbook to annotate.
            NewFileName = CP.GetNewFileName(ExcelPhysicsPath);
            fullName = NewFileName;
            var fileStream = new FileStream(ExcelPhysicsPath, FileMode.Open);
            #region 生成日志
            wb1 = (HSSFWorkbook)HSSFWorkbookFactory.Create(fileStream);
            var sheet1 = wb1.GetSheet("客户信息");
            if (sheet1 == null)
            {
                var msg = new
                {
                    suc = false,
                    msg = "对不起，文件内容错误，请先下载模板编辑内容！"
                };
                returnObj.Msg = "error";
                returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msg.ToJsonString());
                return Json(returnObj, JsonRequestBehavior.AllowGet);
            }
            // LastRowNum is the zero-based index of the last row and is kept as the customer count
            // used to offset rows in the log sheet.
            msgInfoCount = sheet1.LastRowNum; //客户总量
            var rowDisplay = sheet1.GetRow(0);
            var count = rowDisplay.LastCellNum;
            // Auto-sizes each column counted by LastCellNum of header row 0.
            for (int i = 0; i < count; i++)
                sheet1.AutoSizeColumn(i);
            ConfigValidaterInstance[] importPlans1 = new ConfigValidaterInstance[]
            {
                new ConfigValidaterInstance(new CustomerMessageVal(), sheet1,MELVABEX.Common.Const.ImportFile.StartIndex)
            };
            // errCount, errLy and errorflag are not locals, so the counts and flags set here
            // outlive this call on the controller; a positive count builds the problem-row log.
            errCount = ValidateConfigPlanValidaters(wb1, importPlans1);
            if (errCount > 0)
            {
            errLy = wb1;
            //包含日志的Excel文件
            var sheetMsg = wbLog.GetSheet(MELVABEX.Common.Const.ImportFile.Sheet_CustomerMsg_Name);

            #region 标题
            // The title block starts at row 2. Rows 2–3 of column 0 are merged under the
            // customer-info label; name, first contact and result headers go in row 2, and
            // original area and nature headers in row 3.
            var errRow = 2;
            var row = sheetMsg.CreateRow(errRow);
            var cell3 = row.CreateCell(0);
            cell3.SetCellValue("客户信息");
            cell3.CellStyle = styleRW;
            sheetMsg.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(2, 3, 0, 0));

            var cell0 = row.CreateCell(1);
            cell0.SetCellValue("客户名称");
            cell0.CellStyle = styleRW;

            var cell1 = row.CreateCell(2);
            cell1.SetCellValue("第一联系人");
            cell1.CellStyle = styleRW;

            var cell2 = row.CreateCell(3);
            cell2.SetCellValue("验证结果");
            cell2.CellStyle = styleRW;

            var row3 = sheetMsg.CreateRow(errRow + 1);
            var cell4 = row3.CreateCell(1);
            cell4.SetCellValue("原区域");
            cell4.CellStyle = styleRW;

            var cell5 = row3.CreateCell(2);
            cell5.SetCellValue("原性质");
            cell5.CellStyle = styleRW;
            #endregion 标题

            // HSSFErrorFill receives each sheet index in turn, while the inner scan always reads
            // the customer-info sheet by name.
            for (int i = 0; i < wb1.NumberOfSheets; i++)
            {
                HSSFErrorFill(sheetMsg, cell0, cell1, cell2, styleGW, wb1, i);

                #region 问题客户名称
                var Excelsheet = wb1.GetSheet("客户信息");
                int lastRow = Convert.ToInt32(Excelsheet.LastRowNum);
                //错误客户集合
                for (int j = 2; j < lastRow + 1; j++)
                {
                    // Data rows start at index 2; a row counts as a problem row when its first
                    // cell has a solid yellow foreground fill.
                    var cell = Excelsheet.GetRow(j).GetCell(0);
                    if ((cell.CellStyle.FillPattern == FillPattern.SolidForeground) && (cell.CellStyle.FillForegroundColor == HSSFColor.Yellow.Index))
                    {
                        // Any exception while writing one problem row is caught and dropped, so
                        // the remaining rows are still scanned.
                        try
                        {
                            #region 区域和性质一栏
                            var rown = sheetMsg.CreateRow(errRow + 2);
                            var cellName = sheetMsg.GetRow(errRow + 2 + j - 2).CreateCell(1); //客户名称
                            var cellArea = sheetMsg.GetRow(errRow + 2 + j - 2).CreateCell(2); //原区域
                            var cellNature = sheetMsg.GetRow(errRow + 2 + j - 2).CreateCell(3); //原性质
                            // The name comes from column 0; when that is blank after
                            // HSSFffectiveString, the numeric value of column 1 is written
                            // instead.
                            cellName.SetCellValue(HSSFffectiveString(Excelsheet.GetRow(j).GetCell(0).ToString()));
                            if (HSSFffectiveString(cellName.StringCellValue) == "")
                            {
                                cellName.SetCellValue(Excelsheet.GetRow(j).GetCell(1).NumericCellValue.ToString());
                            }
                            cellName.CellStyle = styleGW;
                            // Column 38 is looked up in the company-area dictionary and column 15
                            // in the ownership dictionary. A miss writes a please-modify marker,
                            // and a hit writes the matched value after an arrow.
                            var cna = DictionaryDataService.Search()
                                .Where(m => m.DictDataKey == MELVABEX.Common.DictionaryDataKey.Company_Area)
                                .Where(m => m.DictDataValue == HSSFffectiveString(Excelsheet.GetRow(j).GetCell(38).ToString()))
                                .SingleOrDefault();
                            cellArea.SetCellValue(cna == null ? "空 --》请修改！" : "空-->" + cna.DictDataValue);
                            cellArea.CellStyle = styleRW;
                            cna = DictionaryDataService.Search()
                                .Where(m => m.DictDataKey == MELVABEX.Common.DictionaryDataKey.CustomerOwnership)
                                .Where(m => m.DictDataValue == HSSFffectiveString(Excelsheet.GetRow(j).GetCell(15).ToString()))
                                .SingleOrDefault();
                            cellNature.SetCellValue(cna == null ? "空 --》请修改！" : "空--》" + cna.DictDataValue);
                            cellNature.CellStyle = styleRW;
                            #endregion 区域和性质一栏

                            // errRow advances only for rows written without an exception.
                            errRow = errRow + 1;
                        }
                        catch ( Exception e)
                        {

                        }
                    }
                }

                #endregion 问题客户名称
            }
            errorflag = 1;
            }
            #endregion 生成日志

            try
            {
                // Second pass: the file is reopened read-only with ReadWrite sharing and parsed
                // again into wb. In memory, the title cell of its first sheet is replaced with the
                // 1000-customer hint.
                fileStream = new FileStream(ExcelPhysicsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                wb = (HSSFWorkbook)HSSFWorkbookFactory.Create(fileStream);
                wb.GetSheetAt(0).GetRow(0).GetCell(0).SetCellValue("(内容不为空者必须填写。单个文件可导入最多1000个客户。)");
                fileStream.Dispose();
                file = new HSSFWorkbook();
                fileStream = new FileStream(ExcelPhysicsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var sheet = wb.GetSheet("客户信息");
                if (sheet == null)
                {
                    var msg = new
                    {
                        suc = false,
                        msg = "对不起，文件内容错误，请先下载最新模板编辑内容！"
                    };
                    returnObj.Msg = "error";
                    returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msg.ToJsonString());
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }

                var lastRow = sheet.LastRowNum;
                var lastCell = sheet.GetRow(0).LastCellNum;
                // LastRowNum is zero-based, so sheets whose last row index is at most 1010 (1011
                // rows) pass; a last row index of 1011 or more is rejected.
                if (lastRow > 1010)
                {
                    var msg = new
                    {
                        suc = false,
                        msg = "对不起，单个文件导入客户最多1000个！"
                    };
                    returnObj.Msg = "error";
                    returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msg.ToJsonString());
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }

                count = 0;
                rowDisplay = wb.GetSheetAt(0).GetRow(0);
                count = rowDisplay.LastCellNum;
                for (int i = 0; i < count; i++)
                {
                    sheet.AutoSizeColumn(i);
                }

                importPlans = new ConfigValidaterInstance[]
                {
                    new ConfigValidaterInstance(new CustomerValidate(), sheet,MELVABEX.Common.Const.ImportFile.StartIndex)
                };
                // The Importer keeps the header column count and the last row index with the plan;
                // the error block reads row back from it.
                imports.Add(new Importer() { col = count, row = lastRow, instances = importPlans });

                // The history record is created before validation runs, and its id reaches the
                // plan through Args.
                inOutHistoryId = CCSCAL.AddCustomerInOutHistory(FileName: Path.GetFileName(ExcelMessagePath), Owner_DEL: Owner_DEL);
                importPlans[0].Args = inOutHistoryId;
            }
            catch (Exception ex)
            {
                // Rethrows the caught exception unchanged.
                throw;
            }
            #endregion 获取文件

            var rets = importPlans[0].Validate();
            returnObj.Msg = "warning";
            if (rets.Success)
            {
                returnObj.Msg = "ok";
            }
            else
            {
                #region 错误
                var sheetMsg = wbLog.GetSheet(MELVABEX.Common.Const.ImportFile.Sheet_CustomerMsg_Name);
                //01标题转换
                int lastCells = 39;
                if (NoCheck == false)
                {
                    lastCells = 40;
                }
                //02客户错误信息收集
                SaveCustomerValidMsgForHiddenSheet(sheetMsg, ExcelMessagePath, wbLog, imports);
                // lastRows is the last row index plus 1. The loop runs i from 2 to lastRows and
                // reads rows i-1 of wb; for example, lastRow 3 gives i = 2, 3, 4, which read rows
                // 1, 2, 3.
                int lastRows = imports[0].row + 1;
                //组合错误和区域
                for (int i = 2; i < lastRows + 1; i++)
                {
                    //错误
                    var cellError = sheetMsg.CreateRow(msgInfoCount + i).CreateCell(3);
                    // Column lastCells of each source row is read as that row's validation message
                    // and written in red.
                    cellError.SetCellValue(wb.GetSheetAt(0).GetRow(i - 1).GetCell(lastCells).StringCellValue);
                    cellError.CellStyle = styleRW;

                    //区域
                    string stringPro = wb.GetSheetAt(0).GetRow(i - 1).GetCell(13).StringCellValue + " ";
                    string stringCity = wb.GetSheetAt(0).GetRow(i - 1).GetCell(14).StringCellValue + " ";
                    string stringAre = wb.GetSheetAt(0).GetRow(i - 1).GetCell(15).StringCellValue + " ";
                    // Columns 13–15 each get a trailing space. A value that is only whitespace
                    // becomes empty, and one equal to a customer.address dictionary entry becomes
                    // the existing-area marker.
                    var search = DictionaryDataService.Search().Where(it => it.DictDataKey == "customer.address");
                    if (string.IsNullOrWhiteSpace(stringPro))
                    {
                        stringPro = "";
                    }
                    else
                    {
                        if (search.Where(it => it.DictDataValue == stringPro).Count() > 0)
                        {
                            stringPro = "已有区域 ";
                        }
                    }
                    if (string.IsNullOrWhiteSpace(stringCity))
                    {
                        stringCity = "";
                    }
                    else
                    {
                        if (search.Where(it => it.DictDataValue == stringCity).Count() > 0)
                        {
                            stringCity = "已有区域 ";
                        }
                    }
                    if (string.IsNullOrWhiteSpace(stringAre))
                    {
                        stringAre = "";
                    }
                    else
                    {
                        if (search.Where(it => it.DictDataValue == stringAre).Count() > 0)
                        {
                            stringAre = "已有区域 ";
                        }
                    }

                    // The three area parts are joined into column 1 of the log row at the same
                    // msgInfoCount offset.
                    var cell = sheetMsg.CreateRow(msgInfoCount + (i)).CreateCell(1);
                    cell.SetCellValue(stringPro + stringCity + stringAre + " ");
                    cell.CellStyle = styleGW;
                }
                //添加提示
                var rowIndex = 0;
                    styleGW.Alignment = HorizontalAlignment.Center;
                    sheetMsg.CreateRow(rowIndex).CreateCell(0).CellStyle = styleGW;
                //添加最后提示
                var resultTipCell = sheetMsg.CreateRow(msgInfoCount + lastRows + 0).CreateCell(0);
                // A closing label row follows the block, merged over columns 0–1, and msgInfoCount
                // then moves two rows past it.
                resultTipCell.SetCellValue("获取结果集");
                resultTipCell.CellStyle = styleGW;
                sheetMsg.AddMergedRegion(new NPOI.SS.Util.CellRangeAddress(msgInfoCount + lastRows + 0, msgInfoCount + lastRows + 0, 0, 1));
                msgInfoCount = msgInfoCount + lastRows + 2;

                // Loads the workbook at fullName and annotates its customer-info sheet from the
                // messages collected in sheetMsg.
                file = (HSSFWorkbook)HSSFWorkbookFactory.Create(fullName);
                var sheetExcel = file.GetSheet("客户信息");
                var rowExcel = 0;

                for (int i = 0; i < lastRows - 1; i++)
                {
                    //补充标题
                    sheetExcel.GetRow(0).CreateCell(lastCells).SetCellValue("验证结果：");
                    // Each pass puts the result title in row 0 and copies the message found at
                    // msgInfoCount + i in column 3 of sheetMsg into row 1.
                    sheetExcel.GetRow(1).CreateCell(lastCells).SetCellValue(sheetMsg.GetRow(msgInfoCount + i).GetCell(3).StringCellValue);
                    sheetExcel.GetRow(1).GetCell(lastCells).CellStyle.SetFont(fontRW);

                    //判定错误，若无错误填充为绿色
                    if (sheetExcel.GetRow(1).GetCell(lastCells).StringCellValue == "")
                    {
                        // An empty message is replaced by the no-error text and shown with the
                        // green font.
                        sheetExcel.GetRow(1).GetCell(lastCells).SetCellValue("无验证错误");
                        sheetExcel.GetRow(1).GetCell(lastCells).CellStyle.SetFont(fontGW);
                    }
                    sheetExcel.GetRow(1).GetCell(lastCells).CellStyle.WrapText = true;
                    //补充区域
                    if (wb.GetSheetAt(0).GetRow(i + 1).GetCell(lastCells).StringCellValue == "区域已存在")
                    {
                        // When the source row's result reads area exists, the two cells before the
                        // result column are rewritten to mark the existing area.
                        sheetExcel.GetRow(1).GetCell(lastCells - 2).SetCellValue("");
                        sheetExcel.GetRow(1).GetCell(lastCells - 1).SetCellValue("已有区域");
                    }
                    //添加网址信息
                    if (NoCheck == true) continue;
                    //如果可能填写了附件信息则只考虑附件的问题
                    if (sheetExcel.GetRow(1 + i + 1).GetCell(40) != null && HSSFffectiveString(sheetExcel.GetRow(1 + i + 1).GetCell(40).ToString()) != "")
                    {
                        // When column 40 of the next row has content, column 40 of row 1 decides
                        // the outcome. Without the title text, the result cell turns red. With it,
                        // column 38 gets the title and is coloured by whether column 39 reports no
                        // errors.
                        if (sheetExcel.GetRow(1).GetCell(40).StringCellValue != "验证结果：")
                        {
                            sheetExcel.GetRow(1).GetCell(lastCells).CellStyle.SetFont(fontRW);
                        }
                        else
                        {
                            sheetExcel.GetRow(1).GetCell(38).CellStyle = sheetExcel.GetRow(1).GetCell(37).CellStyle;
                            sheetExcel.GetRow(1).GetCell(38).SetCellValue("验证结果：");
                            if (sheetExcel.GetRow(1).GetCell(39).StringCellValue != "无验证错误")
                            {
                                sheetExcel.GetRow(1).GetCell(38).CellStyle.SetFont(fontRW);
                                sheetExcel.GetRow(1).GetCell(39).CellStyle = sheetExcel.GetRow(1).GetCell(38).CellStyle;
                            }
                            else
                            {
                                // No errors reported, so the marker cells get the green fill
                                // through LogGW.
                                LogGW(sheetExcel);
                            }
                        }
                        continue;
                    }

                    //客户校验情况
                    LogGW(sheetExcel);
                }

                // FileMode.CreateNew makes FileStream throw IOException if the generated name
                // already exists.
                NewFileName = CP.GetNewFileName(ExcelPhysicsPath);
                fileStream = new FileStream(NewFileName, FileMode.CreateNew, FileAccess.Write);
                file.Write(fileStream);
                fileStream.Dispose();

                // A second generated name receives an empty workbook, and file is then reloaded
                // from the original path.
                var file1 = new HSSFWorkbook();
                NewFileName = CP.GetNewFileName(ExcelPhysicsPath);
                fileStream = new FileStream(NewFileName, FileMode.Create, FileAccess.Write);
                file1.Write(fileStream);
                fileStream.Dispose();
                file = (HSSFWorkbook)HSSFWorkbookFactory.Create(ExcelPhysicsPath);
#endregion //错误
                var msgInfo = new
                {
                    suc = false,
                    msg = "客户信息中存在有误的数据，请修改后重新导入！"
                };
                returnObj.Msg = "error";
                returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msgInfo.ToJsonString());
            }
            // The failure branch always ends with Msg set to error, so saving happens only after
            // successful validation, and every plan is saved inside one transaction.
            if (!returnObj.Msg.Equals("error"))
            {
                tran.TransactionExecute(() =>
                {
                    foreach (var import in imports)
                    {
                        foreach (var plan in import.instances)
                        {
                            plan.Save();
                        }
                    }

                    returnObj.Msg = "ok";
                });
                // Extra carries a text built from the history id and the file name.
                returnObj.Extra = "往历史记录里保存" + inOutHistoryId + "导入文件" + fileName + "成功的当前登录客户";
                return Json(returnObj, JsonRequestBehavior.AllowGet);


            }
            else
            {
                return Json(returnObj, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// 更新限定类型为绿色表明无错误情况，不改变其他信息
        /// </summary>
        /// <param name="sheet"></param>
        private void LogGW(NPOI.SS.UserModel.ISheet sheet)
        {
            // Works on row 1 only and creates cells 37 and 38 when absent. Column 37 gets a lime
            // foreground only when it reads the has-errors text; column 38 gets lime unless it
            // reads the existing-area text. NPOI cell styles are workbook objects that cells may
            // share, so these edits affect every cell using the same style.
            var cellG = sheet.GetRow(1).GetCell(37);
            var cellN = sheet.GetRow(1).GetCell(38);
            if (cellG == null) cellG = sheet.GetRow(1).CreateCell(37);
            if (cellN == null) cellN = sheet.GetRow(1).CreateCell(38);

            cellG.CellStyle.FillPattern = FillPattern.NoFill;
            if (cellG.StringCellValue == "有验证错误") cellG.CellStyle.FillForegroundColor = HSSFColor.Lime.Index;
            cellG.CellStyle.FillPattern = FillPattern.SolidForeground;
            cellN.CellStyle.FillPattern = FillPattern.NoFill;
            if (cellN.StringCellValue != "已有区域") cellN.CellStyle.FillForegroundColor = HSSFColor.Lime.Index;
            cellN.CellStyle.FillPattern = FillPattern.SolidForeground;
        }

        /// <summary>
        /// 判断物理路径是否位于指定虚拟目录之下
        /// </summary>
        private bool IsPathInFolder(string virFolder, string physicalPath)
        {
            var basePath = Path.GetFullPath(Server.MapPath(virFolder + "\\"));
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(physicalPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 设置不可选的验证用户
        /// </summary>
        /// <returns></returns>
        public ActionResult ImportCustomerAppoint()
        {
            // A validation-only variant. It uses the same file resolution, sheet check and row
            // limit as ImportCustomer, but creates no history record (Args stays -1), builds no
            // log workbook and saves nothing. The reply wraps returnObj under data, with merged
            // validator data in Extra on failure.
            var returnObj = new SysActionResult();
            System.GC.Collect();    //回收资源
            long inOutHistoryId = -1;
            var param = GetRequestParams();
            var fileName = param["filePath"];
            var Owner_DEL = param["Owner_DEL"];
            string ExcelMessagePath;
            if (fileName == "" || fileName == null)
            {
                ExcelMessagePath = "/customer/simple_customer.xls";
            }
            else
            {
                ExcelMessagePath = MELVABEX.Common.SystemConfig.Config.Folder.VirFolder + "\\" + fileName;
            }
            var ExcelPhysicsPath = Server.MapPath(ExcelMessagePath);
            // The file's existence is not tested here; a missing file makes
            // HSSFWorkbookFactory.Create throw inside the try, which logs the exception and
            // returns an HTML message with its text HTML-encoded.
            if (ExcelPhysicsPath == "" || ExcelPhysicsPath == null
                || (!string.IsNullOrEmpty(fileName) && !IsPathInFolder(MELVABEX.Common.SystemConfig.Config.Folder.VirFolder, ExcelPhysicsPath)))
            {
                var msg = new
                {
                    suc = false,
                    msg = "对不进，Excel文件不存在！"
                };
                returnObj.Msg = "error";
                returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msg.ToJsonString());
                return Json(returnObj, JsonRequestBehavior.AllowGet);
            }

            var imports = new List<Importer>();
            ConfigValidaterInstance[] importPlans;

            try
            {
                var wb = (HSSFWorkbook)HSSFWorkbookFactory.Create(ExcelPhysicsPath);
                var sheet = wb.GetSheet("客户信息");
                if (sheet == null)
                {
                    var msgInfo = new
                    {
                        suc = false,
                        msg = "对不起，文件内容错误，请先下载模板编辑内容！"
                    };
                    returnObj.Msg = "error";
                    returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msgInfo.ToJsonString());
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }

                var lastRow = sheet.LastRowNum;
                var lastCell = sheet.GetRow(0).LastCellNum;
                if (lastRow > 1010)
                {
                    var msgInfo = new
                    {
                        suc = false,
                        msg = "对不起，单个文件导入客户最多1000个"
                    };
                    returnObj.Msg = "error";
                    returnObj.Extra = System.Text.Encoding.UTF8.GetBytes(msgInfo.ToJsonString());
                    return Json(returnObj, JsonRequestBehavior.AllowGet);
                }

                var count = 0;
                var rowDisplay = wb.GetSheetAt(0).GetRow(0);
                count = rowDisplay.LastCellNum;
                for (int i = 0; i < count; i++)
                {
                    sheet.AutoSizeColumn(i);
                }

                importPlans = new ConfigValidaterInstance[]
                {
                    new ConfigValidaterInstance(new CustomerValidate(), sheet,MELVABEX.Common.Const.ImportFile.StartIndex)
                };
                imports.Add(new Importer() { col = count, row = lastRow, instances = importPlans });

                importPlans[0].Args = inOutHistoryId;
            }
            catch (Exception ex)
            {
                MELVABEXAppContext.log.Error("客户批量导入异常", ex);
                return HTML(string.Format("客户批量导入异常！<br />msg={0}", HttpUtility.HtmlEncode(ex.Message)));
            }

            var rets = importPlans[0].Validate();
            returnObj.Msg = "warning";
            if (rets.Success)
            {
                returnObj.Msg = "ok";
            }
            else
            {
                returnObj.Extra = rets.Data.Merge();
            }

            var result = new { data = returnObj };
            return Json(result);
        }

        #endregion 导入

        #region 校验部分

        /// <summary>
        /// 检验基本信息页面权限
        /// 1存在-》路由为增加新客户且存在
        /// 2存在-》路由为删除客户且存在
        /// 3存在-》路由为编辑客户且不为黑名单客户且有权限
        /// 4存在-》路由为详细且有权限
        /// 5不存在-》路由为编辑客户不为增加新客户 且存在
        /// 6不存在-》路由为删除客户 且存在
        /// 7不存在-》路由为详细 且存在
        /// 8存在-〉路由为添加命令强制跳转
        /// 9不存在-〉路由为添加命令强制跳转
        /// </summary>
        /// <returns></returns>
        public ActionResult ChkRJurisdiction(long id)
        {
            // Reports in suc: Null for id 0, and GoAddCustomer or GoDeleteCustomer when the
            // customer is missing and the action target is Add or Delete. Any other missing case
            // gives an empty string. When the customer exists, the permission check gives true or
            // false.
            var returnObj = new SysActionResult();
            // cpa is a new BaseController instance, not this controller, and
            // CRMCustomerActionTarget is read from it.
            var cpa = new BaseController();
            returnObj.Msg = "Jurisdiction";
            if (id.ToString() == "0")
            {
                returnObj.Msg = "Null";
                return Json(new { suc = returnObj.Msg, msg = returnObj.Message });
            }
            var lst = customerQueryService.Customer(id);
            if (lst == null)
            {
                //判断session判断是添加还是删除还是编辑
                if (cpa.CRMCustomerActionTarget() == "Add" || cpa.CRMCustomerActionTarget() == "Delete")
                {
                    returnObj.Msg = cpa.CRMCustomerActionTarget() == "Add" ? "GoAddCustomer" : "GoDeleteCustomer";
                    return Json(new { suc = returnObj.Msg, msg = returnObj.Message });
                }
                else
                {
                    returnObj.Msg = cpa.CRMCustomerActionTarget() == "Add" ? "ErrAuth" : "";
                    return Json(new { suc = returnObj.Msg, msg = returnObj.Message });
                }
            }
            returnObj.Msg = this.Validate(lst.GetType(), lst.Id) == true ? "true" : "false";
            return Json(new { suc = returnObj.Msg, msg = returnObj.Message });
        }

        /// <summary>
        /// 验证客户是否含有联系人
        /// </summary>
        /// <returns></returns>
        public ActionResult ChkBackCustomerHasContacts(long id)
        {
            var returnObj = new SysActionResult();
            // Msg is true when the customer id has at least one contact.
            var list = this.customerQueryService.Contacts(id).ToList<Contacts>();
            returnObj.Msg = list.Count > 0 ? "true" : "false";
            return Json(new { suc = returnObj.Msg, msg = returnObj.Message });
        }

        /// <summary>
        /// 验证客户是否含有机会
        /// </summary>
        /// <returns></returns>
        public ActionResult ChkBackCustomerHasOpportunity(long id)
        {
            var returnObj = new SysActionResult();
            // Msg is true when the customer id has at least one sales opportunity.
            var list = this.opportunityService.Opportunitys(id).ToList<SalesOpportunities>();
            returnObj.Msg = list.Count > 0 ? "true" : "false";
            return Json(new { suc = returnObj.Msg, msg = returnObj.Message });
        }

        #endregion 校验部分

        #region CRM筛选

        public ActionResult ChkCRMFilter(int? count)
        {
            var returnObj = new SysActionResult();
            // CRMFilter.Instance is read as a keyed set of filter conditions; the lookup key is
            // count rendered as a string.
            var FilterModel = CRMFilter.Instance; //CRM客户筛选参数

            //判断是否存在该条件
            if (FilterModel.Keys.Contains(count.Value.ToString()))
            {
                // Exists when that key is present, NotExists when there are no conditions at all,
                // otherwise NullField with the number of conditions in msg. A null count makes
                // count.Value throw InvalidOperationException.
                return Json(new { suc = "Exists", msg = "1" }); //存在该客户
            }
            else
            {
                //判断是否存在筛选条件
                if (FilterModel.Count == 0)
                {
                    return Json(new { suc = "NotExists", msg = "0" }); //不存在该客户
                }
                else
                {
                    return Json(new { suc = "NullField", msg = FilterModel.Count });
                }
            }
        }

        #endregion CRM筛选

        #region 组装数据

        /// <summary>
        /// 保存添加客户基本信息
        /// 初次判断是否为黑名单客户
        /// </summary>
        /// <returns></returns>
        private ActionResult SaveCustomer(Customer customer)
        {
            // Looks up the single dictionary entry matching these key and value conditions. A
            // customer whose TypeFieldId equals that entry's id is flagged IsBlackList before add
            // persists it.
            tran.TransactionExecute(() =>
            {
                var dict = dictionaryDataService.Find(m => m.DictDataKey == MELVABEX.Common.DictionaryDataKey.BespeakStatus)
                    .Where(r => r.DictDataKey == MELVABEX.Common.DictionaryDataKey.Customer_Type_Bl && r.DictDataValue == MELVABEX.Common.SystemConfig.Config.Contacts.BlacklistFirstName)
                    .SingleOrDefault();

                if (dict != null && customer.TypeFieldId == dict.Id)
                {
                    customer.IsBlackList = true;
                }
            });

            // add runs after the transaction above has finished and renders with the Edit view
            // name.
            return add(customer, "Edit");
        }

        #endregion

        #region 客户出题

        public ActionResult QuestionListView()
        {
            return View();
        }

        /// <summary>
        /// 投诉咨询查询
        /// </summary>
        /// <returns></returns>
        public ActionResult QuestionList(int? pageSize)
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            // Defaults are no sort field, desc order, offset 0 and no customer filter. A sort
            // field builds an order clause that is descending only when order is desc; without a
            // sort field, rows sort by Id descending.
            var sortField = param["sort", ""];
            var sortOrder = param["order", "desc"];
            var pageIndex = param["offset", 0];
            var customerId = param["customerId", 0];
            //orderby
            string orderby = QString.OrderBy.Desc("Id");
            if (sortField != "" && sortField != null)
            {
                orderby = new QString(sortField).OrderByString();
                if (sortOrder == "desc")
                {
                    orderby = new QString(orderby).Desc();
                }
            }
            var cf = new QHqlQueryCriterion<CustomerQuestion>(customerQuestionService.QHqlQueryAll);
            if (customerId > 0)
            {
                cf.Where(m => m.Customer.Id == customerId);
            }
            if (pageSize == null)
                pageSize = DefultPageSize;
            // Converts the row offset to a 1-based page number: offset 40 with pageSize 20 gives
            // page 3. Integer division drops the remainder, so offset 45 also gives page 3.
            QPageInfo page = cf.QueryPage((pageIndex / pageSize.Value) + 1, pageSize.Value);
            var entitys = page.Items.CastToEntities<CustomerQuestion>();
            returnObj.Extra = new { rows = entitys, total = page.TotalRecords };
            // IgnoreCustomerLinks is attached to OnParseProp while rows and total are serialized.
            return ToJson(true, "", "", returnObj.Extra, j => j.OnParseProp += IgnoreCustomerLinks);
        }

        [HttpPost]
        public ActionResult AddQuestion()
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            long customerId = param["customerId", 0];
            tran.TransactionExecute(() =>
            {
                // Builds the question from the request through responseResult and stamps the
                // creator, updater and both dates with the current user and time.
                var entity = responseResult<CustomerQuestion>();
                entity.CreatedBy = user.FullName;
                entity.CreatedDate = DateTime.Now;
                entity.UpdatedBy = user.FullName;
                entity.UpdatedDate = DateTime.Now;
                entity.DataOwnerId = CurrentUser.Id; //和ABM数据隔离保持一致
                var customer = customerQueryService.Customer(customerId);
                // MyQuestionCount is incremented only when the customer exists; an unknown id or 0
                // leaves the question with a null customer.
                if (customer != null)
                {
                    customer.MyQuestionCount += 1;
                    customerQueryService.UpdateCustomer(customer);
                }
                entity.Customer = customer;
                customerQuestionService.AddOperHistory(entity);

            });
            return Content("success");
        }

        [HttpPost]
        public ActionResult UpdateQuestion()
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            // identity is the question id; face and closure times are parsed only when their text
            // is not empty.
            var consultationId = param["identity"].ToLong();
            var closureUser = param["closureUser"];
            var closureTime = param["closureTime"];
            var closureText = param["closureText"];
            var faceTime = param["faceTime"];
            var type = param["type"];
            var code = param["code"];
            tran.TransactionExecute(() =>
            {
                var cus = customerQuestionService.CustomerQuestion(consultationId);
                if (cus != null)
                {
                    cus.ClosureText = closureText;
                    if (faceTime != "")
                    {
                        cus.FaceTime = faceTime.ToDate();
                    }
                    cus.ClosureUser = closureUser;
                    if (closureTime != "")
                    {
                        cus.ClosureTime = closureTime.ToDate();
                    }
                    cus.UpdatedBy = user.FullName;
                    cus.UpdatedDate = DateTime.Now;
                    // Every update through this action closes the question.
                    cus.State = CustomerQuestion.CUS_STATE_CLOSE;
                    // A code of null or 0 leaves CloseCause unchanged; any other value selects the
                    // close-cause dictionary entry for that integer code.
                    if ((code != null) && (code != "0"))
                    {
                        cus.CloseCause = this.DictionaryDataService.DictionaryDatas(CustomerQuestion.CUS_DIC_CLOSECAUSE, int.Parse(code));
                    }

                    customerQuestionService.UpdateCustomerQuestion(cus);
                    // Consultation-type questions linked to a customer change that customer's
                    // level with the old-state process ids, and UpdateCustomerLevel then
                    // re-evaluates the level.
                    if ((type == CustomerQuestion.CUS_TYPE_CONSUL) && (cus.Customer != null) && (cus.Customer.Id != null))
                    {
                        this.customerService.ChangeLevel(cus.Customer, CustomerQuestion.CUS_LEVEL_QUETSION, StateIds: CustomerQuestion.CUS_PROCESS_OLDSTATE);
                    }

                    //会话结束后，自动判断所有的状态为接入、会话和暂停的咨询的客户的等级是否需要降级
                    if ((type == CustomerQuestion.CUS_TYPE_CONSUL) && (cus.Customer != null) && (cus.Customer.Id != null))
                    {
                        this.customerQuestionService.UpdateCustomerLevel((long)cus.Customer.Id);
                    }
                }
                returnObj.Msg = "success";

            });
            return Content("success");
        }

        /// <summary>
        /// 会话保持
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UpdateSessionState(long id)
        {
            var retObj = new SysActionResult();

            tran.TransactionExecute(() =>
            {
                var consultaionMsg = customerQuestionService.CustomerQuestion(id);
                if (consultaionMsg != null)
                {
                    // Toggles between paused and processing, so any state other than paused
                    // becomes paused. The text reply is success even when the question is not
                    // found.
                    if (consultaionMsg.State == CustomerQuestion.CUS_STATE_PAUSE)
                        consultaionMsg.State = CustomerQuestion.CUS_STATE_PROCESS;
                    else
                        consultaionMsg.State = CustomerQuestion.CUS_STATE_PAUSE;
                    customerQuestionService.UpdateCustomerQuestion(consultaionMsg);

                    retObj.Msg = "success";
                }
                else
                {
                    retObj.Msg = "error";
                }
            });
            return Content("success");
        }

        #endregion CustomerQuestion

        #region CustomerExt

        /// <summary>
        /// 联系结果更改为好的时候客户等级变为30
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UpdateCustomerEXT()
        {
            var returnObj = new SysActionResult();
            var param = GetRequestParams();
            var consultationId = param["identity"].ToLong();

            tran.TransactionExecute(() =>
            {
                // Loads the customer through the question and sets level 30, passing the
                // customer's current lifecycle state as StateIds.
                var cus = customerQuestionService.CustomerQuestion(consultationId);
                var customer = customerService.Customer(cus.Customer.Id);
                this.customerService.ChangeLevel(customer, 30, StateIds: customer.LifeCycle.State.ToString());
                returnObj.Msg = "success";

            });
            return Content("");
        }

        #endregion CustomerExt
    }
}
