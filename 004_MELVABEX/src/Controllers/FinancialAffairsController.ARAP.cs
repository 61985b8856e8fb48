using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        /// <summary>
        /// The AR/AP review list behind ARAPPay and ARAPCollect: the records the member's data
        /// authority for the given resource lets them see, narrowed by the filters given, newest
        /// first, one page. settleStatus 0 lists the unsettled, 1 the settled; employees and
        /// appointUser are user ids (comma-separated) whose records are listed.
        /// </summary>
        private ActionResult ARAP(ICBCRMQueryFactory factory, MemberShip curr,
            string datespan, DateTime? begindate, DateTime? enddate, long? id, int? type,
            int? settleStatus, string appointUser, string employees, string key, long? contractId, long resourceId, int pageIndex, int pageSize)
        {
            var query = factory.Query<ARAP>(true, new DataAuthAdapterMetaData(resourceId)).Where(a => a.InRecycleBin == false);
            if (id != null) query = query.Where(a => a.Id == id);
            if (type != null) query = query.Where(a => a.Type == type);
            if (contractId != null) query = query.Where(a => a.Contract.Id == contractId);
            if (settleStatus == 0) query = query.Where(a => a.NotSettleMoney > 0);
            else if (settleStatus == 1) query = query.Where(a => a.NotSettleMoney == 0);
            if (begindate != null) query = query.Where(a => a.AddTime >= begindate);
            if (enddate != null)
            {
                var end = enddate.Value.Date.AddDays(1);
                query = query.Where(a => a.AddTime < end);
            }
            if (!string.IsNullOrEmpty(key)) query = query.Where(a => a.CustomerName.Contains(key));
            long user;
            var users = ((employees ?? "") + "," + (appointUser ?? "")).Split(',').Where(u => long.TryParse(u, out user)).Select(long.Parse).ToList();
            if (users.Count > 0) query = query.Where(a => a.AddBy.Id.In(users));
            return ToJson(true, "", "200", query.OrderByDescending(a => a.AddTime).ToPagers(pageIndex, pageSize));
        }
    }
}
