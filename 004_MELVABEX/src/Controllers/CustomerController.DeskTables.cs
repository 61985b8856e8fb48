/*
 * Builds a customer workbench summary. TopTables assembles one batch of seven SELECT statements,
 * each taking the newest rows of one record kind (plans, customers, approaches, opportunities,
 * contracts, work logs and contacts), and runs the batch in a single call. Each result table is
 * then turned into a list by DataTableToListForCustomerDesk. Every statement projects the same
 * four columns in the same order, and the converter reads them by position.
 */
using System.Data;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using NPOI.Util;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 基础信息管理
    /// </summary>
    public partial class CustomerController : BaseController
    {
        /// <summary>
        /// Reads columns by position, not by name: 0 is Name, 1 is Type, 2 is Date and 3 is Id. A
        /// DBNull cell leaves that property at its default. The casts unbox, so column 2 must hold
        /// a DateTime and column 3 a long (bigint); an int Id would throw InvalidCastException. An
        /// empty table gives an empty list.
        /// </summary>
        protected List<CustomerDeskData> DataTableToListForCustomerDesk(DataTable dt)
        {
            var list = new List<CustomerDeskData>();
            foreach (DataRow row in dt.Rows)
            {
                var Customer = new CustomerDeskData();
                if (row[0] != DBNull.Value)
                {
                    Customer.Name = row[0].ToString();
                }
                if (row[1] != DBNull.Value)
                {
                    Customer.Type = row[1].ToString();
                }
                if (row[2] != DBNull.Value)
                {
                    Customer.Date = (DateTime)row[2];
                }
                if (row[3] != DBNull.Value)
                {
                    Customer.Id = (long)row[3];
                }

                list.Add(Customer);
            }

            return list;
        }

        [HttpGet]
        [SysLogFilter("查看客户工作台统计数据")]
        public ActionResult TopTables(ICBCRMQueryFactory factory, MemberShip memberShip, int top = 5)
        {
            StringBuilder sql = new StringBuilder();
            GetSqlIn(memberShip, 6050100, "fsdg", "");
            var customerWhere = GetCustomerSqlWhere(memberShip);
            // Falls back to an always-true predicate so each "WHERE {0}" still forms valid SQL
            // when there is no customer filter.
            if (string.IsNullOrWhiteSpace(customerWhere)) customerWhere = "1=1";
            //计划
            sql.AppendFormat(" SELECT TOP {0} a.n as Name, '计划' as Type, a.Addtime DATETIME, a.Id FROM dbo.MELVABEX_Plan AS a ", top);
            sql.AppendFormat(" WHERE {0} ORDER BY DATETIME desc; ", customerWhere);
            //客户
            sql.AppendFormat(" SELECT TOP {0} c.Name as Name, '客户' as Type, c.Addtime DATETIME, c.Id FROM dbo.MELVABEX_Customer AS c ", top);
            sql.AppendFormat(" WHERE {0} ORDER BY DATETIME desc; ", customerWhere);
            //诉求
            sql.AppendFormat(" SELECT TOP {0} A.n as Name, '诉求' as Type, A.Addtime DATETIME, A.Id FROM dbo.MELVABEX_Approach AS A ", top);
            sql.AppendFormat(" WHERE {0} ORDER BY DATETIME desc; ", customerWhere);
            //商机
            sql.AppendFormat(" SELECT TOP {0} A.n as Name, '商机' as Type, A.Addtime DATETIME, A.Id FROM dbo.MELVABEX_SalesOpportunities AS A ", top);
            sql.AppendFormat(" WHERE {0} ORDER BY DATETIME desc; ", customerWhere);
            //合同
            sql.AppendFormat(" SELECT TOP {0} C.ContractName as Name, '合同' as Type, C.AddTime DATETIME, C.Id FROM dbo.MELVABEX_Contract AS C ", top);
            sql.AppendFormat(" WHERE {0} ORDER BY DATETIME desc; ", customerWhere);
            //工作日志
            sql.AppendFormat(" SELECT TOP {0} w.Content as Name, w.Subclass as Type, w.AddTime DATETIME, w.Id ", top);
            sql.Append(" FROM dbo.MELVABEX_worklog AS w ");
            // Work logs are also limited to entries dated no later than the current time, which is
            // written into the SQL as a literal. The permission expression is placed after "1="
            // instead of using customerWhere.
            sql.Append(" WHERE w.AddTime <= '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' AND 1=" + GetSqlIn(memberShip, 3030001, "gbfx", "") + " ORDER BY DATETIME desc; ");
            //联系人
            sql.AppendFormat(" SELECT TOP {0} ct.Name as Name, '联系人' as Type, ct.AddTime DATETIME, ct.Id FROM dbo.MELVABEX_Contacts AS ct ", top);
            // Contacts use their own permission expression instead of customerWhere.
            sql.AppendFormat(" WHERE 1={0} ORDER BY DATETIME desc; ", GetSqlIn(memberShip, 1020991, "CT", ""));

            DataSet ds = factory.NRepository.Find(sql.ToString());
            // Tables are picked by index, so they follow statement order: table 0 is plans, 5 is
            // work logs and 6 is contacts. Reordering the statements changes which list fills each
            // panel.
            return ToJson(true, "", "", new
            {
                TasksEventsPlanningPanel = DataTableToListForCustomerDesk(ds.Tables[0]),
                TasksCustomerMarketingPanel = DataTableToListForCustomerDesk(ds.Tables[1]),
                TasksCustomerDemandPanel = DataTableToListForCustomerDesk(ds.Tables[2]),
                SalesTrackingPricePanel = DataTableToListForCustomerDesk(ds.Tables[3]),
                TacticsTablePanel = DataTableToListForCustomerDesk(ds.Tables[4]),
                InformationDevelopmentPanel = DataTableToListForCustomerDesk(ds.Tables[5]),
                SalesProgressOpportunitiesPanel = DataTableToListForCustomerDesk(ds.Tables[6])

            });
        }

    }
}
