/*
 * Returns one JSON page of customers that are not in the recycle bin and belong to one fixed
 * superior category, optionally narrowed by a name substring.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;  //Excel通用空间
using NPOI.HSSF.UserModel;//Excel2003空间
using NPOI.XSSF.UserModel;//excel2007空间
using NPOI.HPSF;//对文档摘要信息的支持
using System.IO;
using System.Web.Routing;
using MELVABEX.Utility;
using MELVABEX.Utils;
using System.Data.SqlClient;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 渠道
        #region 1.1 渠道客户管理
        #region 1：1.1.1 查询渠道客户

        /// <summary>
        /// 查询渠道客户
        /// </summary>
          [SysLogFilter("查询渠道客户",0)]
        public ActionResult ChannelSearchCustomer(ICBCRMQueryFactory factory, string name, int pageIndex = 1, int pageSize = 20)
        {
            // Every result is limited to this single hard-coded superior category id.
            long did = 10132;
            IQueryable<Customer> customers = factory.Create<Customer>();
            customers = customers.Where(o => !o.InRecycleBin && o.SuperiorCategoryId == did);
            // A null, empty or whitespace-only name skips the name filter, so the whole category
            // is listed.
            if (name != null && name.Trim() != "")
            {
                name = name.Trim();
                customers = customers.Where(o => o.Name.Contains(name));

            }
            // Only name, id and add time are projected before paging with the requested index and
            // size.
            var pagers = customers.Select(l => new { l.Name, l.Id, l.AddTime }).ToPagers(pageIndex, pageSize);
            return ToJson(true, "", "", pagers);
        }
        #endregion
        #endregion
        #endregion

    }
}
