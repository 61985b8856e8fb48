/*
 * Controller actions for the customer pools: moving customers out of expert management, picking
 * and resetting public-pool customers, and handling requests to extend a customer's signing
 * deadline. It also lists expert-managed customers, builds the group/post/user tree and runs
 * customer map searches. Guarded actions check a numeric permission code on the current membership
 * first and answer with a JSON failure message if it fails. Map builds a query string and a count
 * query that share the same filter tail. MapGroupProvince runs raw SQL and flattens the first
 * result table.
 */
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System;
using System.Text;
using System.Collections.Generic;
using MELVABEX.Models.Exceptions;
using System.Linq;
using System.Web.Mvc;
using FluentValidation;
using System.Data;

namespace MELVABEX.Controllers
{
    public partial class CustomerController : BaseController
    {
        [SysLogFilter("将客户移出专管，恢复原归属")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult MoveOutCenterExpert(MELVABEX.Models.Entity.Customer model, MemberShip curr, IList<long> ids, ICBCRMQueryFactory factory)
        {
            // Failing this permission check ends the action with the no-authorization message
            // before any customer is changed.
            if (!curr.HasAuthorize(1020997L, 0L, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }

            var se = factory.Create<SettingCustomer>().FirstOrDefault();
            // A customer settings row whose visit interval is null or not positive blocks the
            // move. When no settings row exists at all, the move goes ahead.
            if (se != null && (se.CustomerVisitInterval == null || se.CustomerVisitInterval <= 0))
            {
                return ToJson(false, "获取联系间隔失败", "", null, null);
            }

            // The operator name recorded with the move falls back to UserName when FullName is
            // empty.
            string ceo = string.IsNullOrEmpty(curr.Current.FullName) ? curr.Current.UserName : curr.Current.FullName;
            model.MoveOutCenterExpert(curr.Current.Id, ceo, ids);
            return ToJson(true, "已恢复原归属", "", null, null);
        }

        [SysLogFilter("领取公海客户")]
        [HttpPost]
        public ActionResult SetPick(ICBCRMQueryFactory factory, InternationalWaters international, MemberShip curr, IList<long> ids)
        {
            //检查是否允许在当前时间下执行“领取”的功能
            var settingCustomer = factory.Create<SettingCustomer>().FirstOrDefault();
            // The time-window limit applies only when a settings row exists and IfTimeSpan is
            // true. Otherwise picking is allowed at any time.
            if(settingCustomer!=null&&settingCustomer.IfTimeSpan == true)
            {
                var dtNow = DateTime.Now;
                var dt = dtNow.Date;
                var dtNowTime = DateTime.Now;
                // Each bound is today's midnight plus the configured hours and minutes, with null
                // parts treated as 0. For example, hours 9 and minutes 30 give 09:30 today.
                var dt1Start = dt.AddHours(settingCustomer.TimeSpan1H1 ?? 0).AddMinutes(settingCustomer.TimeSpan1M1 ?? 0);
                var dt1End = dt.AddHours(settingCustomer.TimeSpan1H2 ?? 0).AddMinutes(settingCustomer.TimeSpan1M2 ?? 0);
                var dt2Start = dt.AddHours(settingCustomer.TimeSpan2H1 ?? 0).AddMinutes(settingCustomer.TimeSpan2M1 ?? 0);
                var dt2End = dt.AddHours(settingCustomer.TimeSpan2H2 ?? 0).AddMinutes(settingCustomer.TimeSpan2M2 ?? 0);
                string allow = string.Format("只有在 {0} 到 {1} 和 {2} 到 {3} 才允许点击“领取”操作。", dt1Start.ToString("HH:mm"), dt1End.ToString("HH:mm"), dt2Start.ToString("HH:mm"), dt2End.ToString("HH:mm"));
                // Both bounds are inclusive, and being inside either window is enough. A window
                // whose end is earlier than its start can never match, because both bounds fall on
                // the same day.
                bool isAllowRang1 = dtNowTime >= dt1Start && dtNowTime <= dt1End;
                if (!isAllowRang1)
                {
                    isAllowRang1 = dtNowTime >= dt2Start && dtNowTime <= dt2End;
                }
                if(!isAllowRang1)
                {
                    return ToJson(false, allow, "", null, null);
                }
            }


            var currCustomerId = curr.Current.Id;
            var state = "公海领取";
            // The current user's id is passed as both of the first two arguments to Pick.
            international.Pick(currCustomerId, currCustomerId, state, ids);
            return ToJson(true, "领取成功", "", null, null);
        }

        [SysLogFilter("恢复公海客户到原归属")]
        [HttpPost]
        public ActionResult ResetIwCustomer(InternationalWaters international, MemberShip curr, IList<long> ids, int? protectDays, bool resetAll = false)
        {
            if (!curr.HasAuthorize(1020907L, 0L, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }

            var currUserId = curr.Current.Id;
            var state = "恢复原归属";
            international.Reset(currUserId, protectDays, state, ids, null, resetAll);
            return ToJson(true, "已恢复原归属", "", null, null);
        }

        [SysLogFilter("审批延长客户签单期限申请")]
        [HttpPost]
        public ActionResult ResetApplyIwCustomer(InternationalWaters international, MemberShip curr, IList<long> ids, int? protectDays, int state)
        {
            if (!curr.HasAuthorize(1020907L, 0L, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }

            // Any value other than 3 is treated as a rejection and normalised to 2, so only 3
            // counts as approval.
            if (state != 3)
            {
                state = 2;
            }

            long currUserId = curr.Current.Id;

            string dealComment = state == 3 ? "审批通过" : "审批不通过";

            // Only an approval resets the customers' ownership with the given protection days.
            // Both outcomes then record the new state and comment through SetState.
            if (state == 3)
            {
                international.Reset(currUserId, protectDays, dealComment, ids, null, false);
            }
            international.SetState(state, currUserId, dealComment, ids);
            return ToJson(true, dealComment + "申请", "", null, null);
        }

        [SysLogFilter("申请延长客户签单期限")]
        [HttpPost]
        public ActionResult ApplyResetIwCustomer(InternationalWaters international, MemberShip curr, IList<long> ids)
        {
            long currUserId = curr.Current.Id;

            string state = "提交延长客户签单期限申请";
            // State 1 records a submitted extension request. ResetApplyIwCustomer later moves
            // these to 3 or 2.
            international.SetState(1, currUserId, state, ids);
            return ToJson(true, state + "申请", "", null, null);
        }

        [SysLogFilter("查看专管客户列表")]
        public ActionResult CenterExpert(string name, string areaId, int? followUp, int? documentary, ShareType? share, int? centerExpertTime, bool? onlyMy, IList<long> groups, IList<long> posts, IList<long> users, int? nature
            , ICBCRMQueryFactory factory, MemberShip curr, int page = 1, int limit = 20, int? orderDate = 0, string orderName = "", int? orderValue = null, bool init = false)
        {
            // A null sent explicitly by the client overrides the default of 0, so it is coerced
            // back to 0 here.
            if (orderDate == null)
            {
                orderDate = 0;
            }

            // Permission code 1020990 and mode value 2 are passed to the shared customer query
            // along with the filters.
            return ExecCustomerQuery(name, followUp, documentary, share, onlyMy, groups, posts, users, factory, curr, page, limit, orderDate, orderName, orderValue, init,
            1020990L, null, 2, centerExpertTime, areaId, nature);
        }

        public ActionResult GetGroupPostUser(string empName, ICBCRMQueryFactory factory, MemberShip curr)
        {
            // Groups are gathered once for each of these permission codes, and the results are
            // merged.
            var ids = new List<long>()
            {
                1020100L,
                1020200L,
                1020300L,
                1020400L,
                1020500L,
                1020600L,
                1020700L,
                1020800L
            };

            var groups = new List<MELVABEX.Models.Entity.Group>();
            var result = new List<MELVABEX.Models.Entity.Group>();
            foreach (var item in ids)
            {
                // An exception for one code is ignored, so the groups from the other codes are
                // still collected.
                try
                {
                    groups.AddRange(GetCurrMemberShipGroupPostUsers(null, factory, item, curr));
                }
                catch (MELVABEXException)
                {

                }
            }

            // Groups returned for more than one code are reduced to one entry using the
            // GroupDistinct comparer.
            groups = groups.Distinct(new GroupDistinct()).ToList();

            // When a name is given, a post is kept if any of its users' FullName contains that
            // name. All users of a kept post stay in it.
            if (!string.IsNullOrWhiteSpace(empName))
            {
                foreach (var group in groups)
                {
                    if (group.Posts != null)
                    {
                        List<MELVABEX.Models.Entity.Post> posts = new List<MELVABEX.Models.Entity.Post>();
                        foreach (var post in group.Posts)
                        {
                            var hasUser = post.Users.Count(u => u.FullName.IndexOf(empName) >= 0) > 0;
                            if (!hasUser)
                            {
                                continue;
                            }
                            posts.Add(post);
                        }
                        if (posts.Count() > 0)
                        {
                            // The group's Posts list is replaced in place with only the matching
                            // posts. Groups with no matching post, or with null Posts, are left
                            // out of the result.
                            group.Posts = posts;
                            result.Add(group);
                        }
                    }
                }
                groups = result;
            }

            return ToJson(true, "", "", new { groups = groups }, GroupPostUserJsonSetting);
        }

        /// <summary>
        /// 地图搜索
        /// </summary>
        [SysLogFilter("查看客户分布图")]
        public ActionResult Map(ICBCRMQueryFactory factory, MemberShip curr, int cpage = 1, int climit = 20, string customerName = "", string pointStart = "", string pointEnd = "", long provinceId = 0, long cityId = 0, long areaId = 0, long? superCategory = null, long? subCategory = null, long? memberGrade = null, int? cState = null, long? stage=null)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append(@" select _customer data from Customer _customer");
            // This length marks where the select clause ends, so the filter text added after it
            // can be copied onto the count query.
            int selectLength = sb.Length;
            StringBuilder sbCount = new StringBuilder();
            sbCount.Append(@"select Count(*) data from Customer _customer");
            var cParameters = new Dictionary<string, object>();

            // This appends the data-permission restriction. Every filter below begins with "and",
            // so that text must end in a condition.
            CreateAllCustomerDataAuthQuery(curr, sb, false);

            if (!string.IsNullOrEmpty(customerName))
            {
                sb.Append(@" and _customer.FullName like :P_name");
                // The name is wrapped in % so it matches anywhere in FullName.
                cParameters["P_name"] = "%" + customerName + "%";
            }
            if (superCategory != null)
            {
                sb.AppendFormat(@" and _customer.Customertype.SuperCategory.Id={0}", superCategory);
            }
            if (subCategory != null)
            {
                sb.AppendFormat(" and _customer.Customertype.Id = {0}", subCategory);
            }
            if (memberGrade != null)
            {
                sb.AppendFormat(@" and _customer.MemberGrade.Id = {0}",memberGrade);
            }
            if (cState != null)
            {
                sb.AppendFormat(" and _customer.State = {0}", cState);
            }
            if (stage != null)
            {
                sb.AppendFormat(@" and _customer.Stage.Id = {0}", stage);
            }

            if (provinceId > 0)
            {
                sb.Append(" and _customer.Province.Id = :P_provinceId");
                cParameters["P_provinceId"] = provinceId;
            }
            if (cityId > 0)
            {
                sb.Append(" and _customer.City.Id = :P_cityId");
                cParameters["P_cityId"] = cityId;
            }

            if (areaId > 0)
            {
                sb.Append(@" and _customer.Area.Id = :P_areaId");
                cParameters["P_areaId"] = areaId;
            }
            // A bounding box is used only when both corner strings are present.
            bool hasPoints = !string.IsNullOrEmpty(pointStart) && !string.IsNullOrEmpty(pointEnd);
            if (hasPoints)
            {
                string[] pointS = pointStart.Split(',');
                string[] pointE = pointEnd.Split(',');
                // Each corner must split into exactly two parts. If not, no box condition is
                // added, but hasPoints stays true and the paged branch is still used.
                if (pointS.Length == 2 && pointE.Length == 2)
                {
                    // With start "40,120" and end "30,110", a customer matches when its latitude
                    // range lies within 30..40 and its longitude range within 110..120. The parts
                    // are bound as strings.
                    sb.Append(" and _customer.MaxLat <= :P_pointStartX and _customer.MaxLng <= :P_pointStartY and _customer.MinLat >= :P_pointEndX and _customer.MinLng >= :P_pointEndY ");
                    cParameters["P_pointStartX"] = pointS[0];
                    cParameters["P_pointStartY"] = pointS[1];
                    cParameters["P_pointEndX"] = pointE[0];
                    cParameters["P_pointEndY"] = pointE[1];
                }
            }


            // Appending the shared filter tail gives the count query the same conditions as the
            // row query.
            sbCount.Append(sb.ToString(selectLength, sb.Length - selectLength));

            // A user who is not a super admin but holds permission 1020112 is forced to page 1
            // with 20 rows. This only affects the paged branch.
            var userComplicatedView = !curr.IsSuperAdmin && curr.HasAuthorize(1020112L, 0L, AuthCheckBehavior.Return);
            if (userComplicatedView)
            {
                cpage = 1;
                climit = 20;
            }

            IEnumerable<Customer> customers;
            object total;
            // With a box, one page is fetched and the total comes from the separate count query.
            // Without a box, all matching customers are loaded, cpage and climit are not used, and
            // the total is counted in memory.
            if (hasPoints)
            {
                customers = factory.NRepository.Find<Customer>(sb.ToString(), cParameters, cpage, climit);
                total = factory.NRepository.Find<object>(sbCount.ToString(), cParameters, null, null).FirstOrDefault();
            }
            else
            {
                customers = factory.NRepository.Find<Customer>(sb.ToString(), cParameters, null, null);
                total = customers.Count();
            }

            // Every Area is returned alongside the customers, with no filtering.
            var areas = factory.Query<Area>().ToList();

            var result = new
            {
                data = new { rows = customers, total = total },
                complicatedView = userComplicatedView
            };

            return ToJson(true, "", "", new { result.data, result.complicatedView, areas }, (toJsonData) =>
                            {
                                // IgnoreCustomerLinks is attached to property parsing during
                                // serialisation of this response.
                                toJsonData.OnParseProp += IgnoreCustomerLinks;
                            });
        }

        public ActionResult MapGroupProvince(ICBCRMQueryFactory factory, MemberShip curr)
        {
            var sql = new StringBuilder();

            sql.Append(@"select g.Id groupId, g.FullName groupName from [tb_MELVABEX_bsn_Group] g where "); 
            sql.Append(@" g.id in (
select t.GroupId gid from [tb_MELVABEX_ouc_Data]
LEFT JOIN [tb_MELVABEX_ouc_Organization] t on t.Id = OrganizationId
WHERE tb_MELVABEX_ouc_Data.IsDisabled=0 and t.Id is not null
{0})");
            CreateAllCustomerDataAuthQuery(curr, sql, true);
            sql.Append(" ) order by g.[Order] desc");

            // The raw SQL returns a DataSet, and only its first table is read.
            DataSet ds = factory.NRepository.Find(sql.ToString());

            var result = new List<object>();

            foreach(DataRow row in ds.Tables[0].Rows)
            {
                // groupName is sent twice, once as groupName and once as fullName.
                result.Add(new { groupId = row["groupId"], groupName = row["groupName"], fullName = row["groupName"] });
            }

            return ToJson(true, "", "", result);
        }
    }
}
