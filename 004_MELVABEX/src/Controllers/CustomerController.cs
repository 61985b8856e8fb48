/*
 * Serves customer actions as MVC endpoints that each answer through ToJson. It lists a customer's
 * records matched by record name and customer id, and moves a set of customers into specialist
 * management. The move checks the current user's permission first, then the customer settings'
 * visit interval, and only then hands the ids, user id and display name to the Customer model's
 * MoveToCenterExpert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using Ionic.Zip;
using NHibernate.Linq;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        // GET: /Customer/
        [SysLogFilter("查看客户桌面")]
        public ActionResult Index()
        {
            // Replies at once without querying anything.
            return ToJson(true, string.Empty, "Operation failure");
        }

        /// <summary>
        /// 客户详细-记事-列表
        /// </summary>
        [SysLogFilter("查看客户记事")]
        public ActionResult RecordDetails(ICBCRMQueryFactory factory, long id, string cname)
        {

            // A record is returned only when both the record name and the customer id match
            // exactly.
            var records = factory.Create<CustomerRecord>(true).Where(cp =>
                 cp.RecordName == cname
                 && cp.CoustomId == id
                 );

            return ToJson(true, string.Empty, "Operation failure", records);
        }

        /// <summary>
        /// 客户详细-动态-列表
        /// </summary>
        [SysLogFilter("查看客户动态")]
        public ActionResult Dynamic(MemberShip curr, ICBCRMQueryFactory factory, int? page, int? limit)
        {
            // Ignores all its arguments and always replies with a false flag.
            return ToJson(false, string.Empty, "Operation failure");
        }


        /// <summary>
        /// 将客户转入到专管
        /// </summary>
        [IgnoreValidateFilter, SysLogFilter("将客户放入专管"), HttpPost]
        public ActionResult MoveToCenterExpert(Customer model, MemberShip curr, IList<long> ids, ICBCRMQueryFactory factory)
        {
            #region 判断是否有操作"移入专管"的权限
            // A failed permission check ends the request with an error code, before any settings
            // are read.
            if (!curr.HasAuthorize(1020997, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, "operation_lack_of_rights", "Operation failure");
            }
            #endregion
            #region 检查是否可以移入专管
            var setCustomer = factory.Create<SettingCustomer>().FirstOrDefault();
            // With no settings row the move goes ahead. A row whose interval is null, zero or
            // negative blocks it; for example, an interval of 0 returns the visit-interval error
            // code.
            if (setCustomer != null && (setCustomer.CustomerVisitInterval == null || setCustomer.CustomerVisitInterval <= 0))
            {
                return ToJson(false, "customer_visitintervalerror", "Operation failure");//获取联系间隔失败
            }

            #endregion

            // The full name is preferred, and the user name is used when the full name is null or
            // empty.
            string curUserName = string.IsNullOrEmpty(curr.Current.FullName) ? curr.Current.UserName : curr.Current.FullName;

            //执行动作
            model.MoveToCenterExpert(curr.Current.Id, curUserName, ids);
            // Success is reported whenever MoveToCenterExpert returns, and no exception from it is
            // caught here.
            return ToJson(true, "customer_moveToCenterExpert", "Operation failure");
        }
    }
}
