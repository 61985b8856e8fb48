/*
 * Serves receivable and payable records for the finance controller: a filtered, paged list of
 * entries of one type that are not in the recycle bin, a soft delete that first recomputes the
 * linked contract's receivable total, a list of a contract's planned payment installments, and a
 * generator of date-prefixed codes counted per category. Deletion calls
 * RefreshContractManageARMoney before flagging the record, and both updates are submitted by the
 * single SubmitChange call in delARAP.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using Nh = NHibernate.Criterion;
using NHibernate.Linq;

namespace MELVABEX.Controllers {
	public partial class FinancialAffairsController : BaseController {
		/// <summary>
		/// 获取应收应付详情
		/// </summary>
		[SysLogFilter("获取应收应付详情")]
		[AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
		public ActionResult GetARAPList(ICBCRMQueryFactory factory, MemberShip curr, long? contractId, string accountingNo,int type,string category,string key,bool? isSettled,int pageIndex = 1, int pageSize = 20) {
			var the_pagers= factory.Query<ARAP>(true, new DataAuthAdapterMetaData(7051003))
				.Where(a => a.InRecycleBin == false && a.Type==type);
			if (contractId != null)
				the_pagers = the_pagers.Where(a => a.Contract.Id == contractId);
			// A null isSettled applies no filter; true keeps rows with nothing left unsettled, and
			// false keeps rows with money still outstanding.
			if (isSettled != null) the_pagers = isSettled.Value ? the_pagers.Where(a => a.NotSettleMoney == 0) : the_pagers.Where(a => a.NotSettleMoney > 0);
			// The search applies only when both category and key are non-empty; an unrecognised
			// category label adds no filter.
			if (!string.IsNullOrEmpty(category) && !string.IsNullOrEmpty(key)) {
				if (category == "合同名称") {
					the_pagers = the_pagers.Where(a => a.Contract.ContractName.Contains(key));
				}else if (category == "合同编号") {
					// If the key is not numeric, TryParse leaves id at 0, so the filter compares
					// against contract Id 0.
					long id; long.TryParse(key, out id);
					the_pagers = the_pagers.Where(a => a.Contract.Id == id);
				}else if (category == "客户名称") {
					the_pagers = the_pagers.Where(a => a.CustomerName.Contains(key));
				}
			}
			// Sorting by AddTime descending puts the newest rows first before the page is cut.
			var pagers = the_pagers
				.OrderByDescending(a => a.AddTime)
				.ToPagers(pageIndex, pageSize);
			return ToJson(true, "", "200",pagers);
		}
        /// <summary>
        /// ARAP删除
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("删除应收应付")]
        public ActionResult ARAPDelete(ICBCRMQueryFactory factory,  MemberShip curr,ARAP model, long id) {
            // Without permission 7051004 nothing is deleted, but the response still carries true
            // and code 200, with only the message showing the failure.
            var ret = curr.HasAuthorize(7051004, 0, AuthCheckBehavior.Return);
            if (ret) {
                delARAP(factory, model);
            }
            return ToJson(true, ret?"删除成功" : "删除失败" , "200");
        }
        private void delARAP(ICBCRMQueryFactory factory, ARAP model) {
            // The refreshed sum excludes this record by its Id, so it does not depend on the
            // recycle flag being set first.
            RefreshContractManageARMoney(model, factory);
            model.InRecycleBin = true;
            factory.Repository.Update(model);
            factory.Repository.SubmitChange();
        }
        /// <summary>
        /// Sets the contract's receivable money to what its other live receivables still leave unsettled.
        /// </summary>
        private void RefreshContractManageARMoney(ARAP model, ICBCRMQueryFactory factory) {
            if (model.Contract == null) return;
            var contract = factory.Create<Contract>().FirstOrDefault(c => c.Id == model.Contract.Id);
            if (contract == null) return;
            // The sum runs in memory over every live entry of the contract, whatever its Type; for
            // example, remaining entries with 300 and 200 unsettled give 500, and no remaining
            // entries give 0.
            contract.ARMoney = factory.Create<ARAP>()
                .Where(a => a.Contract.Id == contract.Id && a.InRecycleBin == false && a.Id != model.Id)
                .ToList().Sum(a => a.NotSettleMoney);
            factory.Repository.Update(contract);
        }
        /// <summary>
        /// 获取合同计划付款期次
        /// </summary>
        [SysLogFilter("获取合同计划付款期次")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetPlanOfPays(ICBCRMQueryFactory factory, MemberShip curr, long contractId) {
            var pagers = factory.Query<PlanOfPay>()
                .Where(a => a.Contract == contractId)
                .OrderBy(a => a.Num).ToList();           
            return ToJson(true, "", "200", new { pagers });
        }

        /// <summary>
        /// 获取发票统一编号
        /// </summary>
        public string GetARAPAutoCode(ICBCRMQueryFactory factory, MemberShip memberShip, string prdfix) {
            var db = factory.Query<AutoCode>().FirstOrDefault(a =>a.Category==prdfix);
            var now = DateTime.Now.ToString("yyyyMMdd");
            if (db == null) {
                db = new AutoCode();
                db.Category = prdfix;
                db.MemberId = memberShip.Current.Id;
                // A new category's first call returns the suffix 001, because the stored 2 is
                // decremented before formatting.
                db.Code = 2;
                db.AddTime = DateTime.Now;
                factory.Repository.SaveOrUpdate(db);
                db.Code--;
            } else {
                db.Code++;
                db.AddTime = DateTime.Now;
                db.MemberId = memberShip.Current.Id;
                factory.Repository.SaveOrUpdate(db);
            }
            factory.Repository.SubmitChange();
            // Codes are padded to three digits, so counter 7 yields the date followed by 007;
            // values above 999 print in full and make the code longer.
            var autoCode = db.Code.ToString("000");
            var ret = String.Concat(now, autoCode); 
            return ret;
        }
    }
}
