/*
 * Two read-only JSON endpoints for finance pages: one gathers dropdown options from distinct
 * non-null values of five AccountBook fields, and the other returns one non-recycled receipts bill
 * with its linked AccountBook rows as detail lines, after a permission check.
 */
using System;
using Brivenex.QDF.LinqToHqlProvider;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Web;
using System.Web.Security;
using System.Data;
using Brivenex.QDF.Core;
using Brivenex.QDF.IDAL;
using NHibernate;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.IO;
using MELVABEX.Models.Entity;
using MELVABEX.Models;
using Newtonsoft.Json;
using MELVABEX.Utils;
using FluentValidation.Results;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 财务
    /// </summary>.
    public partial class FinancialAffairsController : BaseController
    {
        #region 基础方法（页面赋值）
        #region 获取账单会计、流水账记账人查询下拉
        /// <summary>
        /// 获取账单会计、流水账记账人查询下拉
        /// </summary>.
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult AccountGetMans(ICBCRMQueryFactory factory)
        {
            // Each of the five lists follows the same pattern: filter out nulls, project one
            // field, then Distinct. Take(5) runs after ToList, so the whole distinct set is
            // fetched and trimmed to five in memory.
            var data = new
            {
                //变更经办人下拉
                accountCheckers = factory.Create<AccountBook>().OrderByDescending(x => x.Id).Where(x =>x.Accounting != null).Select(x => x.Accounting).Distinct().ToList().Take(5),             
                //变更复核人下拉
                tellerCheckers = factory.Create<AccountBook>().OrderByDescending(x => x.Id).Where(x => x.Examiner != null).Select(x => x.Examiner).Distinct().ToList().Take(5),
                //变更出纳下拉
                accountCashiers = factory.Create<AccountBook>().OrderByDescending(x => x.Id).Where(x => x.Teller != null).Select(x => x.Teller).Distinct().ToList().Take(5),
                //账单会计查询下拉
                billingAccounts = factory.Create<AccountBook>().OrderByDescending(x => x.Id).Where(x => x.Checker !=null).Select(x => x.Checker).Distinct().ToList().Take(5),
                //账单出纳查询下拉
                billingCashiers = factory.Create<AccountBook>().OrderByDescending(x => x.Id).Where(x => x.Broker != null).Select(x => x.Broker).Distinct().ToList().Take(5)
            };
                // The success flag is always true here; an empty table just yields empty lists.
                return ToJson(true, "", "获取成功", data);
        }
        #endregion

        #region 查询支出单

        /// <summary>
        ///  查询支出单
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("查询支出单")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult ReceiptsBillById(ICBCRMQueryFactory factory, MemberShip memberShip, long? id)
        {
            // The permission result decides whether the lookup runs, and it is also sent back as
            // the success flag.
            var isAuth = memberShip.HasAuthorize(7020002L, 0L, AuthCheckBehavior.Return);
            // Unauthorized callers get this empty ReceiptsBill rather than null.
            var model = new ReceiptsBill();
            if (isAuth)
            {
                // If no bill matches the id, or the bill is in the recycle bin, model becomes null
                // and is serialized as null.
                model = factory.Create<ReceiptsBill>().Where(it => it.InRecycleBin == false && it.Id == id).FirstOrDefault();
                if (model != null)
                {
                    // Detail rows are AccountBook entries whose ReceiptBill equals the bill's Id,
                    // again excluding recycled rows.
                    var list = factory.Create<AccountBook>().Where(x => x.ReceiptBill == model.Id && x.InRecycleBin == false).ToList();
                    if (list.Count > 0)
                    {
                        model.ReceiptsDetail.AddRange(list);
                    }
                }
            }
            // For example, with permission and no matching id, the response has true as its flag
            // and a null model.
            return ToJson(isAuth, "", "", model, null);
        }

        #endregion
        #endregion
    }
}
