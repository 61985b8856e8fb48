using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    // The customer activity log of MarketController.MarketUseInfo: a log line saved, the lines of records removed.
    public partial class MarketController
    {
        private void SaveCusLog(CustomerLog log)
        {
            log.AddTime = DateTime.Now;
            new EntityBiz<CustomerLog>().SaveOrUpdate(log);
        }

        private void DelelteCusLog(List<long> linkIds, int type)
        {
            var biz = new EntityBiz<CustomerLog>();
            biz.Deletes(biz.FindAll().Where(l => l.Type == type && linkIds.Contains(l.LinkId)).ToList());
        }
    }
}
