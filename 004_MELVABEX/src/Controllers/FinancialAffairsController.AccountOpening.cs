/*
 * Lists a customer's financial records as JSON for account-opening screens: contracts with their
 * payment plans, bills, account books, and one dictionary's entries. Each list action builds a
 * query from the injected factory, drops rows marked as in the recycle bin, narrows to one
 * customer only when customerId is given, then pages the result with ToPagers. The contract action
 * also fills each paged contract's PlanOfPayList with a separate query per contract. Every action
 * replies through ToJson with success true and code "200".
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 财务管理
    /// </summary>
    public partial class FinancialAffairsController : BaseController
    {
        #region 开户贷前

        /// <summary>
        /// 开户贷前
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="customerId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountOpenContacts(ICBCRMQueryFactory factory, long? customerId, int pageIndex = 1, int pageSize = 10)
        {
            var query = factory.Create<Contract>();
            query = query.Where(m => m.InRecycleBin == false);

            // When customerId is null, no customer filter is added, so contracts of all customers
            // are paged.
            if (customerId.HasValue)
            {
                query = query.Where(m => m.Customer.Id == customerId.Value);
            }

            // Paging runs before the payment plans are loaded, so plans are fetched only for the
            // contracts on the requested page.
            var data = query.ToPagers(pageIndex, pageSize);

            foreach (var item in data)
            {
                //查询合同对应的回款计划信息
                var query2 = factory.Create<PlanOfPay>();
                // PlanOfPay.Contract is compared with the contract's Id, not with an entity. With
                // the default pageSize of 10, this adds up to 10 more queries per request.
                item.PlanOfPayList.AddRange(query2.Where(m => m.Contract == item.Id).ToList());
            }

            // The callback passed to ToJson is empty, so the paged data is sent unchanged.
            return ToJson(true, "", "200", data, (result) =>
            {
            });
        }

        #endregion 开户贷前

        #region 开户贷后

        /// <summary>
        /// 账单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="customerId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountOpenBills(ICBCRMQueryFactory factory, long? customerId, int pageIndex = 1, int pageSize = 10)
        {
            var query = factory.Create<Bill>();
            query = query.Where(m => m.InRecycleBin == false);

            if (customerId.HasValue)
            {
                // Bills match on their CustomId value, unlike contracts, which match through the
                // Customer relation.
                query = query.Where(m => m.CustomId.Value == customerId.Value);
            }

            // Sorting by AddTime before paging puts the newest bills first and keeps the page
            // boundaries consistent between requests.
            var data = query.OrderByDescending(m => m.AddTime).ToPagers(pageIndex, pageSize);

            return ToJson(true, "", "200", data, (result) =>
            {
            });
        }

        /// <summary>
        /// 会计工作
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="customerId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountOpenAccounting(ICBCRMQueryFactory factory, long? customerId, int pageIndex = 1, int pageSize = 10)
        {
            var query = factory.Create<AccountBook>();
            query = query.Where(m => m.InRecycleBin == false);

            if (customerId.HasValue)
            {
                query = query.Where(m => m.CustomId.Value == customerId.Value);
            }

            // Account books follow the same rules as bills: newest AddTime first, and the sort
            // runs before paging.
            var data = query.OrderByDescending(m => m.AddTime).ToPagers(pageIndex, pageSize);

            return ToJson(true, "", "200", data, (result) =>
            {
            });
        }

        #endregion 开户贷后

        #region 开户字典

        /// <summary>
        /// 开户贷后 - 开户字典
        /// CustomRelationship  客户关系(出资人、董事会) 100057
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountGetDic(ICBCRMQueryFactory factory)
        {
            var query = factory.Create<DictionaryData>();
            // This query has no recycle-bin filter and no paging, so it returns every entry of the
            // dictionary in ascending Sort order.
            var dictionaryOpenData = query.Where(m => m.DictionaryId == 100057).OrderBy(n => n.Sort);

            return ToJson(true, "", "200", dictionaryOpenData);
        }

        #endregion 开户字典
    }
}
