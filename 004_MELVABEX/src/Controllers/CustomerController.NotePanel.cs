/*
 * Serves customer notes (CustomerRecord): it lists them by customer id and name or by record id,
 * and it deletes, adds and updates them. It also has a private helper that filters a date list and
 * cuts it to one page. Each action queries or changes entities through the factory passed in and
 * returns its result through ToJson. Writes call Save or Delete and then SubmitChange. A new
 * record's Id is read only after SubmitChange.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using System.IO;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 客户控制器
    /// </summary>
    public partial class CustomerController : BaseController
    {
        #region 客户标记
        /// <summary>
        /// 根据客户Id和名称加载客户记事
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [SysLogFilter("查看客户记事")]
        [HttpGet]
        public ActionResult GetCustomerRecordRightList(ICBCRMQueryFactory factory, MemberShip memberShip, long? id, string name, int pageIndex = 1, int pageSize = 100)
        {
            // Both conditions must match, so a note counts only when its customer id and its
            // RecordName both equal the arguments.
            var query = from c in factory.Create<CustomerRecord>()
                        where c.CoustomId == id && c.RecordName == name
                        select c;
            // Sorting by Id descending before paging puts the highest Ids first. With the default
            // arguments the page is pageIndex 1 with at most 100 records.
            var result4 = query.OrderByDescending(p => p.Id).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "", result4);
        }

        /// <summary>
        /// 根据Id加载客户记事
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [SysLogFilter("查看客户记事详情")]
        [HttpGet]
        public ActionResult GetCustomerRecordRightListById(ICBCRMQueryFactory factory, MemberShip memberShip,long? id, int pageIndex = 1, int pageSize = 100)
        {
            var check = new { id };

            // Filtering on Id gives at most one match. Paging still runs, so the response has the
            // same paged shape as the list action.
            var query = from c in factory.Create<CustomerRecord>()
                        where c.Id == check.id
                        select c;

            var result4 = query.OrderByDescending(p => p.Id).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "", result4);
        }

        /// <summary>
        /// 删除客户记事
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("删除客户记事")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult CustomerRecordDelete(ICBCRMQueryFactory factory, MemberShip memberShip,long id) {
            var check = new { id };
            var record = factory.Create<CustomerRecord>().FirstOrDefault(c=>c.Id == check.id);
            // A missing record, for example one already deleted by an earlier request, gives a
            // failure response instead of an exception.
            if (record == null)
            {
                return ToJson(false, "已经删除", "");
            }
            else {
                // Delete only queues the removal, and SubmitChange then commits it. Without the
                // second call nothing is removed.
                factory.Repository.Delete(record);
                factory.Repository.SubmitChange();
            }
            return ToJson(true);
        }
        #endregion

        #region 新增客户标记

        /// <summary>
        /// 新增客户记事
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter("新增客户记事")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult CustomerRecordAdd(ICBCRMQueryFactory factory, CustomerRecord model, MemberShip memberShip)
        {
            // The model comes from the posted form. ValidateInput(false) lets markup in the note
            // content reach this point.
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
            var id = model.Id;

            return ToJson(true);
        }

        /// <summary>
        /// 新增标签客户记事
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter("新增标签客户记事")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult CustomerRecordTagAdd(ICBCRMQueryFactory factory, CustomerRecord model, MemberShip memberShip)
        {
            var Name = "";
            factory.Repository.Save(model, null, "");
            factory.Repository.SubmitChange();
            // The new Id is available only after SubmitChange. It goes back as a string in the
            // second ToJson argument, so the caller can refer to the tag note it just created.
            var sid = model.Id;
            Name = sid.ToString();
            return ToJson(true, Name);
        }
        #endregion

        #region 更新客户标记
        /// <summary>
        /// 编辑客户记事
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("编辑客户记事")]
        [HttpPost]
        [IgnoreValidateFilter]
        [ValidateInput(false)]
        public ActionResult CustomerRecordUpdate(ICBCRMQueryFactory factory, CustomerRecord model, MemberShip memberShip, long id)
        {
            // The record to update is found by the Id inside the posted model.
            var query = from c in factory.Create<CustomerRecord>()
                        where c.Id == model.Id
                        select c;

            var oldCustomerRecord = query.FirstOrDefault();
            // When no record matches, nothing is saved but the response still reports success.
            if (oldCustomerRecord != null)
            {
                oldCustomerRecord.CoustomId = model.CoustomId;

                oldCustomerRecord.RecordDate = model.RecordDate;

                oldCustomerRecord.RecordItem = model.RecordItem;

                oldCustomerRecord.RecordContent = model.RecordContent;

                // UpdateId comes from the signed-in member and UpdateDate from the server's local
                // clock. CreateDate and CreateId are copied from the posted model, so the client
                // must send back the original values or they are overwritten.
                oldCustomerRecord.UpdateId = memberShip.Current.Id;

                oldCustomerRecord.UpdateDate = DateTime.Now;

                oldCustomerRecord.CreateDate = model.CreateDate;

                oldCustomerRecord.CreateId = model.CreateId;

                oldCustomerRecord.RecordName = model.RecordName;

                factory.Repository.Save(oldCustomerRecord, null, "");
                factory.Repository.SubmitChange();
            }

            return ToJson(true);
        }

        #endregion

        #region 获取时间范围数组

        /// <summary>
        /// 根据日期区块排序 时间顺序排序
        /// <param name="tlist">时间数组</param>
        /// <param name="sminDate">开始时间</param>
        /// <param name="smaxDate">结束时间</param>
        /// </summary>
        private List<DateTime> ordertlist(List<DateTime> tlist, DateTime? sminDate, DateTime? smaxDate, int pageSize)
        {

            // When sminDate is given, smaxDate is ignored. The code keeps the pageSize earliest
            // dates on or after sminDate and then reverses them to newest first. Example: dates
            // 1,2,3,4, sminDate 2, pageSize 2 give [2,3], returned as [3,2].
            if (sminDate != null)
            {
                tlist = tlist.Where(o => o.CompareTo(sminDate) >= 0).OrderBy(x => x).Take(pageSize).OrderByDescending(x => x).ToList();
            }
            else
            {

                if (smaxDate != null)
                {
                    // With only smaxDate, the code keeps the pageSize newest dates on or before
                    // it. Example: dates 1,2,3,4, smaxDate 3, pageSize 2 give [3,2].
                    tlist = tlist.Where(o => o.CompareTo(smaxDate) <= 0).OrderByDescending(x => x).Take(pageSize).ToList();
                }
                else
                {
                    // With no bounds, the code returns the pageSize newest dates. A pageSize of 0
                    // gives an empty list.
                    tlist = tlist.OrderByDescending(x => x).Take(pageSize).ToList();
                }
            }
            return tlist;
        }


        #endregion
    }
}
