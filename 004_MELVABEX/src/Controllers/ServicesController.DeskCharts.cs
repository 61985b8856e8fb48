/*
 * Builds the JSON payload for the home-page charts by running raw SQL through
 * factory.NRepository.Find and returning everything in one ToJson call. TopCharts gathers a store
 * list and a service list, a one-row pair of counts with chart ceilings, and four monthly line
 * series. GetAuthSql turns the member's data-auth settings for a resource id into a SQL fragment
 * starting with " and ", which is appended after each "where dr=0". DataTableToListForSeriesDesk
 * maps rows of a five-column result into ServicesDestData objects by column position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using System.Text;

namespace MELVABEX.Controllers
{
    public partial class ServicesController : BaseController
    {
        #region ajax请求
        /// <summary>
        /// 获取首页图表数据
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult TopCharts(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            //获取权限
            string authSql = GetAuthSql(memberShip, 3020000L);
            // Each resource id gives its own filter: authSql goes to the store list, authSql4 to
            // the store count, authSql2 to both service queries and authSql3 to the comp_info
            // series.
            string authSql2 = GetAuthSql(memberShip, 3050000L);
            string authSql3 = GetAuthSql(memberShip, 3040000L);
            string authSql4 = GetAuthSql(memberShip, 3030000L);
            // One builder is reused for every query, so it must be cleared before each new
            // statement.
            StringBuilder sb = new StringBuilder();
            DataSet ds = null;
            List<object> list_1000 = null;
            object obj = null;

            //企业列表
            sb.Append(" select * from cqdt1_crm_t_store_info ");
            sb.Append(" where dr=0 ");
            // The fragment starts with " and ", so it relies on the preceding "where dr=0"; an
            // empty fragment leaves only the dr=0 filter.
            sb.AppendFormat(" {0} ", authSql);
            sb.Append(" order by id desc ");
            ds = factory.NRepository.Find(sb.ToString());
            list_1000 = MELVABEX.Utility.CommonMethod.SetList(ds);

            //头部数据
            sb.Clear();
            sb.Append(" select ");
            sb.Append(" (select count(1) from cqdt1_crm_t_store_info ");
            sb.Append(" where dr=0 ");
            // Both counts are scalar subqueries in one select, so the result is a single row with
            // the columns qdyh_count and qdshg_count.
            sb.AppendFormat(" and f_member_id = {0} {1} ", memberShip.Current.Id, authSql4);
            sb.Append(" ) as qdyh_count, ");
            sb.Append(" (select count(1) from cqdt1_crm_t_svc_info where dr=0 ");
            sb.AppendFormat(" and f_member_id = {0} {1} ", memberShip.Current.Id, authSql2);
            sb.Append(" ) as qdshg_count ");
            // obj starts as an empty object so the payload still carries a value when the dataset
            // is null or has no tables.
            obj = new object();
            ds = factory.NRepository.Find(sb.ToString());
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                int qibin = 100;
                int one = int.Parse(dt.Rows[0]["qdyh_count"].ToString());
                int two = int.Parse(dt.Rows[0]["qdshg_count"].ToString());
                // Counts under 100 get a ceiling of 100; otherwise the ceiling is 100 plus the
                // bitwise OR with 100, e.g. one = 150 gives 150 | 100 = 246, so three = 346.
                int three = one < qibin ? qibin : qibin + (one | qibin);
                int four = two < qibin ? qibin : qibin + (two | qibin);
                obj = new { qdyh_count = one, qdyh_max = three, qdshg_count = two, qdshg_max = four };
            }

            //服务列表
            List<object> list_1800 = null;
            sb.Clear();
            sb.Append(" select * from cqdt1_crm_t_svc_info ");
            sb.Append(" where dr=0 ");
            sb.AppendFormat(" {0} ", authSql2);
            sb.Append(" order by id ");
            sb.Append(" desc ");
            ds = factory.NRepository.Find(sb.ToString());
            list_1800 = MELVABEX.Utility.CommonMethod.SetList(ds);

            sb.Clear();
            // Series are added in a fixed order: 意向客户, 企业走势, 会议, 服务.
            List<SaleGrowUpLine> saleGrowUpLine = new List<SaleGrowUpLine>();

            //意向客户
            sb.Append(" select count(1), f_month from cqdt1_crm_t_comp_info ");
            sb.Append(" where dr=0 ");
            sb.AppendFormat(" and f_member_id = {0} {1} ", memberShip.Current.Id, authSql3);
            sb.Append(" group by f_month ");
            // Grouping by f_month yields one row per month, with the count in column 0 and the
            // month in column 1; SetValues turns this table into the series data, starting from
            // the series' existing data.
            ds = factory.NRepository.Find(sb.ToString());

            SaleGrowUpLine yxkh = new SaleGrowUpLine();
            yxkh.seriesname = "意向客户";
            yxkh.type = "line";
            yxkh.data = MELVABEX.Utility.CommonMethod.SetValues(yxkh.data, ds.Tables[0]);

            saleGrowUpLine.Add(yxkh);

            //企业走势
            sb.Clear();
            // This query and the two that follow filter only by the current member id and append
            // no data-auth fragment.
            ds = factory.NRepository.Find(string.Format(" select count(1), f_month from cqdt1_crm_t_store_info where dr=0 and f_member_id = {0} group by f_month ", memberShip.Current.Id));

            SaleGrowUpLine qydt = new SaleGrowUpLine();
            qydt.seriesname = "企业走势";
            qydt.type = "line";
            qydt.data = MELVABEX.Utility.CommonMethod.SetValues(qydt.data, ds.Tables[0]);

            saleGrowUpLine.Add(qydt);

            //会议
            ds = factory.NRepository.Find(string.Format(" select count(1), f_month from cqdt1_crm_t_event_info where dr=0 and f_member_id = {0} group by f_month ", memberShip.Current.Id));

            SaleGrowUpLine event_hy = new SaleGrowUpLine();
            event_hy.seriesname = "会议";
            event_hy.type = "line";
            event_hy.data = MELVABEX.Utility.CommonMethod.SetValues(event_hy.data, ds.Tables[0]);

            saleGrowUpLine.Add(event_hy);

            //服务
            ds = factory.NRepository.Find(string.Format(" select count(1), f_month from cqdt1_crm_t_svc_info where dr=0 and f_member_id = {0} group by f_month ", memberShip.Current.Id));

            SaleGrowUpLine svcinfo = new SaleGrowUpLine();
            svcinfo.seriesname = "服务";
            svcinfo.type = "line";
            svcinfo.data = MELVABEX.Utility.CommonMethod.SetValues(svcinfo.data, ds.Tables[0]);

            saleGrowUpLine.Add(svcinfo);

            // The anonymous object's property names come from the variable names, so renaming a
            // local changes the JSON keys.
            return ToJson(true, "", "抓出图表数据。", new { list_1000, obj, list_1800, saleGrowUpLine }, null);
        }


        /// <summary>
        /// 获取会议DataTable数据集
        /// </summary>
        /// <param name="dt">数据</param>
        /// <returns></returns>
        protected List<ServicesDestData> DataTableToListForSeriesDesk(DataTable dt)
        {
            // Columns are read by position: 0 Name, 1 Title, 2 Date, 3 Id, 4 CId; a DBNull column
            // leaves that property at its default.
            List<ServicesDestData> listData = new List<ServicesDestData>();
            foreach (DataRow row in dt.Rows)
            {
                var data = new ServicesDestData();
                if (row[0] != DBNull.Value)
                {
                    data.Name = row[0].ToString();
                }
                if (row[1] != DBNull.Value)
                {
                    data.Title = row[1].ToString();
                }
                if (row[2] != DBNull.Value)
                {
                    // These are unboxing casts, so column 2 must hold a DateTime and columns 3 and
                    // 4 an Int64; any other stored type throws InvalidCastException.
                    data.Date = (DateTime)row[2];
                }
                if (row[3] != DBNull.Value)
                {
                    data.Id = (long)row[3];
                }
                if (row[4] != DBNull.Value)
                {
                    data.CId = (long)row[4];
                }
                listData.Add(data);
            }
            return listData;
        }
        #endregion
        /// <summary>
        /// 获取数据权限
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        protected string GetAuthSql(MemberShip memberShip, long resourceId)
        {
            // An empty string means no extra restriction beyond what the caller's query already
            // has.
            string authSql = "";

            if (memberShip.IsSuperAdmin)
                return authSql;

            // A null result means no data auth is set for this resource, so no filter is added.
            var roleAuths = memberShip.GetDataAuth(resourceId);
            if (roleAuths == null)
                return authSql;

            // Modes other than Group and MeAuth fall through and return the empty fragment.
            switch (roleAuths.RoleDataAuth.DataAuthModal)
            {
                case DataAuthModal.Group:
                    // One user gives " and f_member_id = 5 "; users 5 and 9 give " and f_member_id
                    // in ( 5,9 ) "; an empty user list leaves the fragment empty.
                    if (roleAuths.RoleDataAuth.Users.Count() == 1)
                    {
                        string authUser = string.Join(",", roleAuths.RoleDataAuth.Users);
                        authSql = string.Format(" and {0} = {1} ", "f_member_id", authUser);
                    }
                    else if (roleAuths.RoleDataAuth.Users.Count() > 1)
                    {
                        string authUsers = string.Join(",", roleAuths.RoleDataAuth.Users);
                        authSql = string.Format(" and {0} in ( {1} ) ", "f_member_id", authUsers);
                    }
                    break;
                case DataAuthModal.MeAuth:
                    // MeAuth restricts rows to the current member's own id.
                    authSql = string.Format(" and {0} = {1} ", "f_member_id", memberShip.Current.Id);
                    break;
            }

            return authSql;
        }
    }
}
