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
        /// Does no work; it only answers so a scheduler can confirm the call ran.
        /// </summary>
        public ActionResult intervalcontract()
        {
            return Content("更新成功");
        }
        #endregion

        #region 禁用合同处理
        // 当前系统时间大于合同结束时间的合同，其下产品置为禁用
        public ActionResult disablecontract()
        {
            var disablecontractlist = new List<long>();
            // Compares against today's date, so a contract whose EndAt falls today is not yet
            // disabled; the test runs in memory after ToList.
            Factory.ContractRepository.FindAll().Where(a => a.EndAt != null).ToList<Contract>().ForEach(
                m => { if (DateTime.Now.Date > m.EndAt) disablecontractlist.Add(m.Id); });
            // All is used only to visit each row; the lambda returns true so iteration never stops
            // early. Changes are queued by Update and written only at SubmitChange.
            Factory.ContractProductRepository.FindAll().Where(a => disablecontractlist.Contains(a.ContractId)).All(m => { Update(m, "Status", CashFlowStatus.Disable); return true; });
            SubmitChange();
            return Content("OK");
        }
        #endregion

        #region 监测合同是否过期，更改合同下未使用产品的过期时间
        public ActionResult checkcontract()
        {
            var pList = new List<long>();
            //获得过期合同
            Factory.ContractRepository.FindAll().Where(a => a.Expire == true).ToList<Contract>().ForEach(m => pList.Add(m.Id));

            Factory.ContractProductRepository.FindAll().Where(a => pList.Contains(a.ContractId)).ToList<ContractProduct>().ForEach(
                m =>
                {
                    //产品的过期时间比合同的过期时间早
                    if (m.ExpireAt < m.Contract.ExpireAt)
                    {
                        Update(m, "ExpireAt", m.Contract.ExpireAt);
                    }
                    // Only products never started (no FirstAt) with nothing left get their full
                    // Total back; a product with FirstAt set keeps a zero Remainder.
                    if(m.Remainder == 0 && m.FirstAt == null)
                    {
                        Update(m, "Remainder", m.Total);
                    }
                    
                }
            );
            SubmitChange();
            return Content("OK");
        }
        #endregion
    }
}
