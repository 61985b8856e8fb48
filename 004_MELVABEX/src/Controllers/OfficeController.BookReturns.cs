/*
 * Lists book-return records and validates edits to them. The list action checks permission
 * 4055000, builds a query scoped by data authority that leaves out recycle-bin rows, narrows it
 * with optional filters, then pages the result newest-first as JSON. The update action checks
 * permission 4055003 and runs validBooksReturn, which collects error messages and marks each
 * accepted detail line; any message rejects the request, otherwise a success message is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Common;
using NHibernate.Dialect;
using NHibernate.Criterion;
using NHibernate.Context;
using Brivenex.QDF.IDAL;
namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        //书籍归还列表
        [SysLogFilter("查看书籍归还列表", 0)]
        public ActionResult BooksReturn(MemberShip user, ICBCRMQueryFactory factory, string name, string borrowBillNo, string returnCount, string returnMoney, string outOfDay, long? id, int page = 1, int limit = 20)
        {
            #region 校验
            // A failed permission check is answered with an error JSON response rather than an
            // exception, so the caller always gets a normal reply.
            if (!user.HasAuthorize(4055000, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            }
            #endregion
            var query = factory.Create<BooksReturn>(true, new DataAuthAdapterMetaData(4055000, "m"));
            query = query.Where(r => r.InRecycleBin == false);
            if (id != null && id > 0)
            {
                query = query.Where(r => r.Id == id);
            }
            if (name != null && name != "")
            {
                // Free-text search matches a substring of the bill number, the borrow bill number
                // or the returner's full name, while borrowBillNo below must match exactly.
                query = query.Where(r => r.BillNo.Contains(name) || r.BorrowBillNo.Contains(name)||r.ReturnBy.FullName.Contains(name));
            }
            if (borrowBillNo != null && borrowBillNo != "")
            {
                query = query.Where(r => r.BorrowBillNo == borrowBillNo);
            }
            int count1 = 0;
            int count2 = 0;
            // Range filters take "min,max": "2,5" keeps ReturnCount from 2 to 5 inclusive, "2"
            // sets only a lower bound, and ",5" fails to parse its empty first part so only the
            // upper bound applies; unparseable parts are skipped without error.
            if (returnCount != null && returnCount != "")
            {
                string[] returnCounts = returnCount.Split(',');
                if (int.TryParse(returnCounts[0], out count1))
                {
                    query = query.Where(r => r.ReturnCount >= count1);
                }
                if (returnCounts.Length > 1)
                {
                    if (int.TryParse(returnCounts[1], out count2))
                    {
                        query = query.Where(r => r.ReturnCount <= count2);
                    }
                }
            }
            decimal money1 = 0;
            decimal money2 = 0;
            // Same "min,max" scheme with decimals, e.g. "10.5," keeps rows with ReturnMoney of at
            // least 10.5 and sets no upper bound.
            if (returnMoney != null && returnMoney != "")
            {
                string[] returnMoneys = returnMoney.Split(',');
                if (decimal.TryParse(returnMoneys[0], out money1))
                {
                    query = query.Where(r => r.ReturnMoney >= money1);
                }
                if (returnMoneys.Length > 1)
                {
                    if (decimal.TryParse(returnMoneys[1], out money2))
                    {
                        query = query.Where(r => r.ReturnMoney <= money2);
                    }
                }
            }
            int day1 = 0;
            int day2 = 0;
            // Same "min,max" scheme applied to overdue days.
            if (outOfDay != null && outOfDay != "")
            {
                string[] outOfDays = outOfDay.Split(',');
                
                if (int.TryParse(outOfDays[0], out day1))
                {
                    query = query.Where(r => r.OutOfDay>=day1);
                }
                if (outOfDays.Length > 1)
                {
                    if (int.TryParse(outOfDays[1], out day2))
                    {
                        query = query.Where(r => r.OutOfDay <= day2);
                    }
                }
            }
            // Descending Id order shows the newest records first before paging; page and limit
            // default to 1 and 20.
            var pagers = query.OrderByDescending(r => r.Id).ToPagers(page, limit);
             return ToJson(true, "", "", pagers, r =>
            {

            });
        }

        /// <summary>
        /// Returns an empty string when the model is valid, otherwise all messages joined with "
        /// &lt;br/&gt; " for HTML display.
        /// </summary>
        private string validBooksReturn(BooksReturn model)
        {
            var errMsg = "";
            List<string> errorTxt = new List<string>();
            if (model.ReturnBy == null || model.ReturnBy.Id == 0)
            {
                errorTxt.Add("数据异常");
            }
            if (model.BorrowBillNo == null || model.BorrowBillNo == "")
            {
                errorTxt.Add("详情信息不能为空");
            }
            if (model.ReturnTime == null)
            {
                errorTxt.Add("还书时间不能为空");
            }
            var list = model.Bookslist;
            // The loop stops at the first bad detail line, so at most one detail-line error is
            // reported, and lines before it have already been changed.
            foreach (var item in list)
            {
                var aa = item.BooksId;
                if (!aa.HasValue)
                {
                    errorTxt.Add("明细行书籍Id不能为空");
                    break;
                }
                if (item.InNum <= 0)
                {
                    errorTxt.Add("还书详情入库数量至少为1");
                    break;
                }
                // Direction is set to 0 only on lines that passed both checks, changing the model
                // that the caller holds.
                item.Direction = 0;
            }
            if (errorTxt.Count > 0)
            {
                return string.Join(" <br/> ", errorTxt);
            }
            return errMsg;
        }
        //编辑书籍归还信息
        [HttpPost]
        [SysLogFilter("编辑书籍归还", 0)]
        public ActionResult BooksReturnUpdate(MemberShip user, ICBCRMQueryFactory factory, BooksReturn model, long id)
        {
            #region 校验
            if (!user.HasAuthorize(4055003, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            }
            #endregion
            // Validation runs only after the permission check, and any non-empty message ends the
            // request with that text.
            var errMsg = validBooksReturn(model);
            if (errMsg != "")
            {
                return ToJson(false, errMsg, "");
            }
            
            return ToJson(true, "操作成功", "", null, null);
        }
    }
}
