using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text;
using System.Data;

using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    public partial class MobileController : BaseController
    {
        // The numbers these answers carry are ids of the program's hidden string table; its
        // stand-in answers each with the id as text.
        ActionResult ToJson(bool result, int message, int code = 200, object data = null, Action<SysActionResult> created = null)
        {
            return ToJson(result, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(message), code, data, created);
        }

        ActionResult ToJson(bool result, string message, int code, object data = null, Action<SysActionResult> created = null)
        {
            return ToJson(result, message, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(code), data, created);
        }

        ActionResult ToJson2(bool result, string message, int code, object data = null, Action<SysActionResult2> created = null)
        {
            return ToJson2(result, message, e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(code), data, created);
        }

        #region 位置上传
        /// <summary>
        /// 接收手机端位置上传
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UserTrackAdd(ICBCRMQueryFactory factory, MemberShip memberShip, UserTrack model)
        {

            // A zero latitude or longitude is treated as the device being offline, so nothing is
            // stored and the caller gets a failure result.
            if (model.Lat == 0 || model.Lng == 0) return ToJson(false, "进入离线状态", 15648, null, null);

            #region  +20米才上传


            //取最后一条数据
            var uid = memberShip.Current.Id;
            // Only the newest point of the current user matters. It is the reference both for the
            // movement check and for the refresh below.
            var ut = factory.Query<UserTrack>().Where(e => e.AddBy.Id == uid).OrderByDescending(e => e.AddTime).Take(1).FirstOrDefault();
            // Starting at 20 makes the first upload, when there is no earlier point, fall into the
            // save branch, because the test below is strictly less than 20.
            var dis = 20;
            if (ut != null)
            {
                // The distance comes back as whole metres, truncated by the int cast, so 19.9
                // counts as 19 and is treated as not moved.
                dis = getDistance(model.Lat, model.Lng, ut.Lat, ut.Lng);
            }

            // ut is non-null here. dis can only drop below 20 after the earlier point was found,
            // so the refresh branch never sees a missing row.
            if (dis < 20)
            {
                //未移动则刷新最后一条数据
                ut.AddTime = DateTime.Now;
                ut.IP = Request.UserHostAddress;
                // The existing row is rewritten in place, so a stationary user keeps a single
                // point whose time and IP follow the latest upload.
                factory.Repository.Update(ut, "", null);
                // The update is flushed at once so the new AddTime is written before the response
                // goes out.
                factory.Repository.SubmitChange();
            }
            else
            {
                // Time, owner and IP are set on the server; any values the client sent for them
                // are overwritten before saving.
                model.AddTime = DateTime.Now;
                model.AddBy = memberShip.Current;
                model.IP = Request.UserHostAddress;
                model.Save(null);
            }

            #endregion

            // Both the refresh and the new-point paths report success the same way, so the client
            // cannot tell which one happened.
            return ToJson(true, "", 15648, null, null);
        }
        #endregion
        #region  实时位置应答
        /// <summary>
        /// 实时位置应答
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult UserTrackNow(ICBCRMQueryFactory factory, MemberShip memberShip, long? uid)
        {
            // A null or non-positive uid makes this comparison false, so an absent uid falls
            // through to the company-wide push.
            if (uid > 0)
            {
                // Users in the recycle bin are treated as not found, the same as a missing id.
                var u = factory.Query<User>().FirstOrDefault(e => e.Id == uid && e.InRecycleBin == false);
                if (u == null) return ToJson(false, 101644);
                if (!u.IsAvailable) return ToJson(false, 100024);
                // A push needs the device channel. A user who never registered one cannot be asked
                // for a position.
                if (string.IsNullOrEmpty(u.PushChannelId))
                    return ToJson(false, 101680);

                // With a null company code and a channel id, the track command goes to that single
                // device.
                BPushApi.PushTrackCommand(null, u.PushChannelId);

            }
            else
            {
                // With no uid, the request targets every device of the current company, identified
                // by its company code.
                var id = PELVORAAnswerBase.GetCurFlage().CmyCode;
                if (string.IsNullOrEmpty(id))
                    return ToJson(false, 101716);

                // With a company code and a null channel, the command goes to the whole company
                // rather than to one device.
                BPushApi.PushTrackCommand(id, null);
            }
            return ToJson(true, 101760, 15648, null, null);
        }
        #endregion
        #region 计算两坐标点距离
        /// <summary>
        /// 计算两坐标点距离
        /// </summary>
        /// <param name="lng1"></param>
        /// <param name="lat1"></param>
        /// <param name="lng2"></param>
        /// <param name="lat2"></param>
        /// <returns></returns>
        int getDistance(double lng1, double lat1, double lng2, double lat2)
        {
            // Earth radius in kilometres. The factor of 1000 below turns the result into metres.
            double EARTH_RADIUS = 6371.004;

            // Spherical law of cosines. This is the cosine of the central angle between the two
            // points, which must lie in [-1, 1] for Acos.
            double radLat1 = Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos((lng1 - lng2)) + Math.Sin((lat1)) * Math.Sin((lat2));

            // The arc is scaled by PI/180, the radius and 1000. For example, an Acos result of 0.5
            // gives 6371.004 × 0.5 × 0.0174533 × 1000 ≈ 55597 metres.
            int distance = (int)(EARTH_RADIUS * Math.Acos(radLat1) * Math.PI / 180d * 1000);
            return distance;
        }
        #endregion

        /// <summary>
        /// 个人统计
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [SysLogFilter("移动端查看个人统计概况", 0)]
        public ActionResult PersionReport(ICBCRMQueryFactory factory, MemberShip memberShip, int? year, int? month)
        {
            // The figures are always those of the signed-in user. No other user can be requested.
            var uid = memberShip.Current.Id;
            var date = DateTime.Now;
            // A missing year or month falls back to the current server date, each one on its own.
            if (!year.HasValue)
                year = date.Year;
            if (!month.HasValue)
                month = date.Month;

            // At most one target row is used for the month. If several match, whichever comes
            // first is taken.
            var target = factory.Query<SaleTarget>().FirstOrDefault(e => e.Employee == uid &&
                                                                        e.CompleteDate.Value.Year == year &&
                                                                        e.CompleteDate.Value.Month == month);
            // With no target, an empty SaleTarget still carries the completed figures filled in
            // below.
            if (target == null)
                target = new SaleTarget();

            // All statements run as one batch. Each select becomes its own DataTable in the order
            // written, and the indexes below rely on that order.
            var sqlTexts = new StringBuilder();
            //签约情况byid
            sqlTexts.AppendFormat(@"select count(1) as CompleteSignAContract,sum(contract.money) as CompleteSignAContractMoney from Customer customer inner join contract contract on customer.Id = contract.customer_id 
                                    where customer.IsEnable = 1 and YEAR(customer.progress_succeed) = {0} 
                                    and MONTH(customer.progress_succeed) = {1} and customer.progress = 2 and customer.AddBy_Id = {2};", year, month, uid);

            //总已回款
            sqlTexts.AppendFormat(@" select isnull(sum(razz), 0) as CompleteReturnedMoney from Customer customer 
                                    where customer.IsEnable = 1 and YEAR(customer.progress_succeed) = {0} 
                                    and MONTH(customer.progress_succeed)={1} and customer.progress = 2 and customer.AddBy_Id = {2};", year, month, uid);
            //已成交客户数                        
            sqlTexts.AppendFormat(@" select count(1) as CompleteCustomerNum from Customer 
                                    where IsEnable = 1 and YEAR(progress_succeed) = {0} 
                                    and MONTH(progress_succeed) = {1} and progress = 2 and AddBy_Id = {2} and OwnerType_Id = '{3}';", year, month, uid, MELVABEX.Models.Entity.Customer.PERSONOWNERTYPE);

            //结佣提成情况
            sqlTexts.AppendFormat(@" select isnull(count(1), 0) as royaltyCount from royalty royalty
                                    inner join Contract contract on royalty.Contract_id = contract.Id 
                                    where royalty.IsEnable = 1 and royalty.RoyaltyYear = {0} and royalty.RoyaltyMonth = {1} 
                                    and royalty.Employee_id = '{2}' and contract.CooperationStatus = 1;", year, month, uid);

            //业绩图表
            sqlTexts.AppendFormat(@"  select pMonth as month,CompleteSignAContractMoney,CompleteCustomerNum from ( 
                                    select DISTINCT MONTH(cus.progress_succeed) as pMonth,  sum(contract.money) CompleteSignAContractMoney from Customer cus inner join contract contract on cus.Id = contract.customer_id 
                                    where cus.IsEnable = 1 
                                    and YEAR(cus.progress_succeed) ={0}
                                    and cus.progress = 2 and cus.AddBy_Id = '{1}' group by cus.progress_succeed) a 
                                    PIVOT ( max(a.CompleteSignAContractMoney) 
                                    FOR a.pMonth in([1],[2],[3],[4],[5],[6],[7],[8],[9],[10],[11],[12])) AS b

                                    select pMonth as month,CompleteSignAContractMoney,CompleteCustomerNum from (
                                    Select DISTINCT MONTH(cus.progress_succeed) as pMonth, count( DISTINCT cus.Id) as CompleteCustomerNum from Customer cus inner join contract contract on cus.Id = contract.customer_id 
                                    where cus.IsEnable = 1 
                                    and YEAR(cus.progress_succeed) ={0}
                                    and cus.progress = 2 and cus.AddBy_Id = '{1}' group by cus.progress_succeed) a 
                                    PIVOT ( max(a.CompleteCustomerNum) 
                                    FOR a.pMonth in([1],[2],[3],[4],[5],[6],[7],[8],[9],[10],[11],[12])) AS b;", year, uid);
            // Tables 0 to 3 hold one row each, from the aggregate selects. Table 4 is the first
            // chart select.
            var list = factory.Repository.Find(sqlTexts.ToString()).Tables;
            #region 封装查询实体
            // This statement has no isnull, so Convert.ToDecimal on a month with no contracts
            // receives DBNull.
            target.CompleteSignAContract = Convert.ToInt32(list[0].Rows[0]["CompleteSignAContract"]);
            target.CompleteSignAContractMoney = Convert.ToDecimal(list[0].Rows[0]["CompleteSignAContractMoney"]);
            target.CompleteReturnedMoney = Convert.ToDecimal(list[1].Rows[0]["CompleteReturnedMoney"]);
            target.CompleteCustomerNum = Convert.ToInt32(list[2].Rows[0]["CompleteCustomerNum"]);
            // The royalty count only counts royalties whose contract has CooperationStatus 1.
            int royaltyCount = Convert.ToInt32(list[3].Rows[0]["royaltyCount"]);
            // The chart rows are read into RoyaltyModel. Months missing from the result are filled
            // in by the loop below.
            var mouthStat = list[4].ToList<RoyaltyModel>();

            //业绩图表处理
            var TotalMoney = mouthStat.Sum(e => e.royaltyMoney);
            // Covers months 1 to 12 inclusive, so the list ends with exactly one entry per month.
            for (var i = 1; i < 13; i++)
            {
                // Only months that already have a row get a percentage. Added months keep 0.
                RoyaltyModel model = mouthStat.Find(e => e.month == i);
                if (model == null)
                {
                    // The placeholder takes the requested year and zero money, so every month can
                    // be charted.
                    mouthStat.Add(new RoyaltyModel
                    {
                        year=(int) year,
                        month = i,
                        royaltyMoney = 0,
                        percent = 0
                    });
                }
                else
                {
                    // Share of the year total, in percent. For example, 300 out of a total of 1200
                    // gives 25. A zero total gives 0 and avoids dividing by zero.
                    model.percent = TotalMoney != 0 ? model.royaltyMoney / TotalMoney * 100 : 0;
                }
            }
            // Placeholders were appended at the end, so the list is re-sorted to run January to
            // December.
            mouthStat = mouthStat.OrderBy(e => e.month).ToList();
            // Can be null only if the requested month is outside 1 to 12.
            var curMouthStat = mouthStat.Find(e => e.month == month);
            #endregion
            // Year and month are echoed back so the client knows which period the defaults
            // resolved to.
            return ToJson2(true, "", 15648, new
            {
                year = year,
                month = month,
                target = target,
                royaltyCount = royaltyCount,
                mouthStat = mouthStat,
                curMouthStat = curMouthStat
            });
        }


        /// <summary>
        /// 我的业绩排名
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        [SysLogFilter("移动端查看业绩排名", 0)]
        public ActionResult SalesRank(ICBCRMQueryFactory factory, MemberShip memberShip, int? year, int? month)
        {
            var uid = memberShip.Current.Id;

            //参赛人所在集团
            var gname = memberShip.Current.Group != null ? memberShip.Current.Group.Name : "";

            // As in the personal report, each missing part of the date falls back to the current
            // date on its own.
            var date = DateTime.Now;
            if (!year.HasValue)
                year = date.Year;
            if (!month.HasValue)
                month = date.Month;

            // Six result sets, in pairs: signed amount, repayment total and royalty total. Each
            // pair is a top-10 list followed by the user's own position.
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.AppendFormat(@" --签约总额top10
                                   select top(10) row_number() over(order by isnull(SUM(money),0) desc) as num,
	                               cus.assign_user_id as EmployeeId,
	                               case when cus.Legal is null then company.Name
	                               else cus.Legal
	                               end as [Name],
	                               '' as GroupName,
	                               ug.Photo as PhotoSrc,
	                               isnull(SUM(money),0) as TotalMoney
	                               from Contract con inner join Customer cus on con.customer_id=cus.Id
	                               left join Company company on cus.assign_user_id=company.Id
	                               inner join [User] as u on cus.assign_user_id = u.Id
	                               left join [USerGroup] as ug on ug.Id=u.Group_Id
	                               where cus.IsEnable = 1 and YEAR(con.sign_at) = {0} and MONTH(con.sign_at) = {1}
	                               and con.CooperationStatus = 1
	                               and u.IsDismission=0
	                               group by cus.assign_user_id,cus.Legal,ug.Photo,company.Name
	                               order by TotalMoney desc
	                               --我的全市签约总额排名
	                               select pindex as MyNum from(
	                               select row_number() over(order by isnull(SUM(money), 0) desc) as pindex,
	                               cus.assign_user_id as EmployeeId,
	                               case when cus.Legal is null then company.Name
	                               else cus.Legal
	                               end as [Name],
	                               ug.Photo as PhotoSrc,
	                               isnull(SUM(money),0) as TotalMoney
	                               from Contract con inner join Customer cus on con.customer_id=cus.Id
	                               left join Company company on cus.assign_user_id=company.Id
	                               inner join [User] as u on u.Id = cus.assign_user_id
	                               left join [USerGroup] as ug on ug.Id=u.Group_Id
	                               where cus.IsEnable = 1 and YEAR(con.sign_at) = {0} and MONTH(con.sign_at) = {1}
	                               and con.CooperationStatus = 1
	                               and u.IsDismission=0
	                               group by cus.assign_user_id,cus.Legal,ug.Photo,company.Name
	                               ) b where b.EmployeeId ={2}
	                               --总回款额top10
	                               select top(10) row_number() over(order by isnull(SUM(case when ssr.DepositMoney is null then SignedMonry 
					                                + ContractCashBack + Charging + InvestmentMoney + FundMangeMoney 
					                                when ssr.ContractDuration is null then ssr.DepositMoney + ssr.ContractCashBack 
					                                + ssr.Charging + ssr.InvestmentMoney + ssr.FundMangeMoney + MonthHouseMoney else ssr.TotalMoney end),0) desc) as num,
					                            cus.assign_user_id as EmployeeId,
					                            case when cus.Legal is null then company.Name
	                                            else cus.Legal
	                                         end as [Name],
					                            '' as GroupName,
					                            ug.Photo as PhotoSrc,
					                            isnull(SUM(case when ssr.DepositMoney is null then SignedMonry 
					                                    + ContractCashBack + Charging + InvestmentMoney + FundMangeMoney 
					                                    when ssr.ContractDuration is null then ssr.DepositMoney + ssr.ContractCashBack 
					                                    + ssr.Charging + ssr.InvestmentMoney + ssr.FundMangeMoney + MonthHouseMoney else ssr.TotalMoney end),0) as TotalMoney
			                            from SS_Records ssr 
			                            inner join Customer cus on ssr.CustomerId=cus.Id 
			                            inner join [User] as u on cus.assign_user_id = u.Id
			                            left join Company company on cus.assign_user_id=company.Id
			                            left join [USerGroup] as ug on ug.Id=u.Group_Id
			                            where cus.IsEnable = 1 and YEAR(ssr.Date) = {0} and MONTH(ssr.Date) = {1} 
			                            and u.IsDismission=0
			                            group by cus.assign_user_id,cus.Legal,ug.Photo,company.Name
			                            order by TotalMoney desc
			                            select pindex as MyNum from(
			                            select row_number() over(order by isnull(SUM(case when ssr.DepositMoney is null then SignedMonry 
					                            + ContractCashBack + Charging + InvestmentMoney + FundMangeMoney 
					                            when ssr.ContractDuration is null then ssr.DepositMoney + ssr.ContractCashBack 
					                            + ssr.Charging + ssr.InvestmentMoney + ssr.FundMangeMoney + MonthHouseMoney else ssr.TotalMoney end), 0) desc) as pindex,
					                            cus.assign_user_id as EmployeeId,
					                            case when cus.Legal is null then company.Name
	                                        else cus.Legal
	                                        end as [Name],
					                            ug.Photo as PhotoSrc,
					                            isnull(SUM(case when ssr.DepositMoney is null then SignedMonry 
					                            + ContractCashBack + Charging + InvestmentMoney + FundMangeMoney 
					                            when ssr.ContractDuration is null then ssr.DepositMoney + ssr.ContractCashBack 
					                            + ssr.Charging + ssr.InvestmentMoney + ssr.FundMangeMoney + MonthHouseMoney else ssr.TotalMoney end),0) as TotalMoney
				                            from SS_Records ssr 
				                            inner join Customer cus on ssr.CustomerId = cus.Id 
				                            inner join [User] as u on u.Id = cus.assign_user_id
				                            left join Company company on cus.assign_user_id=company.Id
				                            left join [USerGroup] as ug on ug.Id=u.Group_Id
				                            where cus.IsEnable = 1 and YEAR(ssr.Date) = {0} and MONTH(ssr.Date) = {1}
				                            and u.IsDismission= 0
				                            group by cus.assign_user_id,cus.Legal,ug.Photo,company.Name
				                            ) b where b.EmployeeId ={2}

				                            --提成总额
				                            select E.Id as EmployeeId,E.EmployeeName as [Name],ug.Photo as PhotoSrc,isnull(SUM(R.RoyaltyMoney),0) as TotalMoney  from Royalty AS R
					                            LEFT JOIN Employee AS E ON R.Employee_id = E.Id 
					                            inner join [User] as u on E.Id = u.Id
					                            left join [USerGroup] as ug on ug.Id=u.Group_Id
					                            WHERE R.IsEnable=1 AND R.RoyaltyYear ={0} AND R.RoyaltyMonth={1} and u.IsDismission=0
					                            group by E.Id,E.EmployeeName,ug.Photo
					                            ORDER BY TotalMoney DESC

				                            select pindex as MyNum from (select row_number() over( order by isnull(SUM(R.RoyaltyMoney), 0) desc) as pindex,
					                            E.Id as EmployeeId,E.EmployeeName as [Name],ug.Photo as PhotoSrc,isnull(SUM(R.RoyaltyMoney),0) as TotalMoney
					                            from Royalty AS R
					                            LEFT JOIN Employee AS E ON R.Employee_id = E.Id 
					                            inner join [User] as u on E.Id = u.Id
					                            left join [USerGroup] as ug on ug.Id=u.Group_Id
					                            WHERE R.IsEnable=1 AND R.RoyaltyYear ={0} AND R.RoyaltyMonth={1} and u.IsDismission = 0
					                            group by E.Id,E.EmployeeName,ug.Photo) b where b.EmployeeId={2}", year, month, uid);

            // The table indexes below follow the order of the selects in the batch.
            var list = factory.Repository.Find(sqlstr.ToString()).Tables;
            #region 封装查询实体
            // The first list ranks by signed contract money. Only staff not marked as dismissed
            // are counted.
            List<RandModel<decimal>> mTop10 = list[0].ToList<RandModel<decimal>>();
            // Names are shortened before they are sent, so the rank lists carry display text
            // rather than full names.
            preRandList(mTop10);
            // There is no row when the user signed nothing that month, and mMyNum stays null.
            var mMyNum = list[1].ToList<RandModel<decimal>>().FirstOrDefault();
            if (mMyNum != null)
            {
                // GroupName comes back empty from SQL, so the user's own group name is filled in
                // here.
                mMyNum.groupName = gname;
            }

            // The repayment ranking is read with an int type argument, unlike the two decimal
            // rankings.
            List<RandModel<int>> cTop10 = list[2].ToList<RandModel<int>>();
            preRandList(cTop10);
            var cMyNum = list[3].ToList<RandModel<int>>().FirstOrDefault();
            if (cMyNum != null)
            {
                cMyNum.groupName = gname;
            }

            // The royalty list has no top(10) limit, so it holds every non-dismissed employee with
            // royalties that month.
            List<RandModel<decimal>> rTop10 = list[4].ToList<RandModel<decimal>>();
            preRandList(rTop10);
            var rMyNum = list[5].ToList<RandModel<decimal>>().FirstOrDefault();
            if (rMyNum != null)
            {
                rMyNum.groupName = gname;
            }

            #endregion
            return ToJson2(true, "", 15648, new
            {
                year = year,
                month = month,
                mTop10 = mTop10,
                mMyNum = mMyNum,
                cTop10 = cTop10,
                cMyNum = cMyNum,
                rTop10 = rTop10,
                rMyNum = rMyNum
            });
        }

        /// <summary>
        /// 预处理名称字体
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        void preRandList<T>(List<RandModel<T>> list)
        {
            // Changes the entries in place. The caller's list is the one that gets returned.
            list.ForEach(e =>
            {
                // Names of five or more characters are cut. A four-character name is kept whole.
                if (e.fullName.Length >= 5)
                {
                    // Keeps the first four characters plus "..". For example, a seven-character
                    // name becomes four characters and "..".
                    e.fullName = e.fullName.Substring(0, 4) + "..";
                }
            });
        }
    }
}
