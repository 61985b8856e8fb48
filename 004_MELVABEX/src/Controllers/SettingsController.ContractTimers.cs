/*
 * Controller actions that sweep contracts and adjust their detail rows: one disables details of
 * contracts whose end date has passed, and one lifts expiry and refills unused details of
 * contracts flagged expired. Each sweep loads matching contracts, collects their ids, then loads
 * details by those ids. It queues repository updates and commits them with a single SubmitChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using Brivenex.QDF.Core;
using MELVABEX.Models.Entity;
using NHibernate.Criterion;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        #region 产品作废定时器接口
        /// <summary>
        /// Does no work and only returns a fixed success text.
        /// </summary>
        public ActionResult intervalcontract()
        {
            return Content("更新成功");
        }
        #endregion

        #region 禁用合同处理
        // 当前系统时间大于合同结束时间的合同，其下产品置为禁用
        public ActionResult disablecontract(ICBCRMQueryFactory factory)
        {
            var disablecontractlist = new List<long>();
            // Compares against today's date, so a contract whose EndDate falls today is not yet
            // disabled; the test runs in memory after ToList.
            factory.Create<Contract>().Where(a => a.EndDate != null).ToList<Contract>().ForEach(
                m => { if (DateTime.Now.Date > m.EndDate) disablecontractlist.Add(m.Id); });
            // All is used only for its side effect; the lambda returns true so every matching
            // detail is visited and queued for update.
            factory.Create<ContractDetails>().Where(a => a.Contract.Id.In(disablecontractlist)).ToList().All(m => { m.Status = CashFlowStatus.Disable; factory.Repository.Update(m); return true; });
            factory.Repository.SubmitChange();
            return Content("OK");
        }
        #endregion

        #region 监测合同是否过期，更改合同下未使用产品的过期时间
        public ActionResult checkcontract(ICBCRMQueryFactory factory)
        {
            var pList = new List<long>();
            //获得过期合同
            factory.Create<Contract>().Where(a => a.Expire == true).ToList<Contract>().ForEach(m => pList.Add(m.Id));

            factory.Create<ContractDetails>().Where(a => a.Contract.Id.In(pList)).ToList<ContractDetails>().ForEach(
                m =>
                {
                    //产品的过期时间比合同的过期时间早
                    if (m.ExpireAt < m.Contract.ExpireAt)
                    {
                        m.ExpireAt = m.Contract.ExpireAt; factory.Repository.Update(m);
                    }
                    // A detail never used (FirstAt null) with zero remainder is refilled to Total,
                    // e.g. Total 10 and Remainder 0 becomes 10.
                    if(m.Remainder == 0 && m.FirstAt == null)
                    {
                        m.Remainder = m.Total; factory.Repository.Update(m);
                    }
                    
                }
            );
            // Commits the queued updates from both conditions in one call after the loop.
            factory.Repository.SubmitChange();
            return Content("OK");
        }
        #endregion
    }
}
