/*
 * Two HR actions: one adjusts an employee's points balance and saves it, the other builds a SQL
 * query over shift check-in records and returns the rows as JSON. Each first checks a permission
 * code through memberShip.HasAuthorize with AuthCheckBehavior.Return and, on refusal, replies
 * through ToJson with a denial message. The attendance query is built as text in a StringBuilder
 * next to a parameter dictionary, then run through factory.NRepository.Find.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utility.QueryModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using MELVABEX.Utils;
using Common.Logging;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 积分管理
        [SysLogFilter("新增积分记录")]
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult IntegralAdd(ICBCRMQueryFactory factory, Integral model, MemberShip memberShip)
        {
            var message = "新增积分成功";
            var actionCode = 6060202;
            // With AuthCheckBehavior.Return the check yields a bool; when false nothing is read or
            // written.
            var checkResult = memberShip.HasAuthorize(actionCode, 0, AuthCheckBehavior.Return);
            if (checkResult)
            {
                var IntegralNumber = model.IntegralNumber;
                if (IntegralNumber != null)
                {
                    // The employee is looked up through a data-authorization adapter, so only
                    // employees visible under scope 6060101 can be found.
                    var integralEmp = factory.Create<EmployeeArchive>(true, new DataAuthAdapterMetaData(6060101, "部门HR", ""))
                        .FirstOrDefault(i => i.Id == model.EmployeeId);
                    int integralChange = 0;
                    // Going through ToString accepts any amount whose text parses as an int; if
                    // parsing fails the balance stays as it was, but the update and submit below
                    // still run.
                    if (int.TryParse(IntegralNumber.ToString(), out integralChange))
                    {
                        if (model.Type == "加分")
                        {
                            // A null balance counts as zero: null plus 5 gives 5, 10 plus 5 gives
                            // 15. A Type other than 加分 or 扣分 changes nothing.
                            integralEmp.Integral = integralEmp.Integral == null ? integralChange : integralEmp.Integral + integralChange;
                        }
                        else if (model.Type == "扣分")
                        {
                            // A deduction may take the balance below zero, e.g. null minus 3 gives
                            // -3.
                            integralEmp.Integral = integralEmp.Integral == null ? -integralChange : integralEmp.Integral - integralChange;
                        }
                    }
                    // Update stages the changed employee; SubmitChange then commits it.
                    factory.Repository.Update(integralEmp, "", null);
                    factory.Repository.SubmitChange();
                }
            }
            return ToJson(checkResult, checkResult ? message : "您没有权限进行操作", "recordset", null, null);
        }
        #endregion

        #region 考勤分析
        /// <summary>
        /// 考勤分析
        /// </summary>
        [SysLogFilter("查看考勤分析")]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult CheckInAnalysis(ICBCRMQueryFactory factory, MemberShip memberShip, string key, string checkInState, string timeScope, DateTime? startTime, DateTime? endTime, string ids)
        {
            if (!memberShip.HasAuthorize(6060321, 0, AuthCheckBehavior.Return))
                return ToJson(false, "您没有权限进行操作", "recordset", null, null);
            var sb = new StringBuilder();
            var parameters = new Dictionary<string, object>();
            // State is 未考勤 when there is no StartTime, otherwise 迟到 when the seconds from
            // LaunchTime to StartTime reach Late minutes times 60 (Late 5 means 300 seconds or
            // more). The inner joins keep only employees who have shift records, and only those
            // with LeaveOffice = 0.
            sb.Append(@"
select
	EmployeeNumber = e.number,
    EmployeeName = e.name,
	Department = org.Name,
    Position = store.Name,
	ClassesName = c.Name,
	LaunchTime = c.LaunchTime,
	EndTime = c.EndTime,
	CreateTime = 
		case 
			when st.StartTime is null then '未考勤'
			else Convert(nvarchar(20), st.StartTime, 108) 
		end,
	State = 
		case
			when st.StartTime is null then '未考勤'
			when SecondDiff(c.LaunchTime, st.StartTime) >= c.Late * 60 then '迟到'
			else '正常'
		end,
	CheckInTime = convert(date, st.StartTime)
from EmployeeArchive e 
	inner join ScheduleShiftsRecord st on e.Id = st.EmployeeId
    inner join ScheduleShifts c on st.ScheduleShiftsId = c.Id
    left join Organize org on e.OrganizeId = org.Id
    left join Store store on e.StoreId = store.Id
    left join Upset u on u.id=e.UpsetId
    left join SysUser s on u.GeneratorId =s.id 
where e.LeaveOffice = 0
");
            // A non-null TimeScope replaces the raw startTime and endTime; each bound is added on
            // its own, so one side can stay open.
            var timeSc = TimeScope.Parse(timeScope, startTime, endTime);
            if (timeSc != null)
            {
                startTime = timeSc.StartTime;
                endTime = timeSc.EndTime;
                if (startTime.HasValue)
                {
                    sb.Append(" and st.StartTime >= @StartTime ");
                    parameters.Add("StartTime", startTime.Value);
                }
                if (endTime.HasValue)
                {
                    sb.Append(" and st.StartTime <= @EndTime ");
                    parameters.Add("EndTime", endTime.Value);
                }
            }

            sb.AppendLine(") res limit 2000");
            if (!string.IsNullOrEmpty(key))
            {
                // Wrapping in % makes it a substring match on name, number, department or store.
                key = "%" + key + "%";
                sb.AppendLine(" and (e.Name like @Key or e.Number like @Key or org.Name like @Key or store.Name like @Key) ");
                parameters.Add("key", key);
            }
            // The comma-separated ids become longs, and those numbers are written straight into
            // the IN list rather than passed as parameters.
            var idList = CommonMethod.GetLongs(ids, ",");
            if (idList != null && idList.Count > 0)
            {
                sb.AppendFormat(" and e.Id in ({0}) ", string.Join(",", idList));
            }

            // Only the first result table is read and turned into a list for the JSON reply.
            var checkInDataTable = factory.NRepository.Find<object>(parameters, sb.ToString()).Tables[0];
            var data = checkInDataTable.ToList<object>();
            return ToJson(true, "", "recordset", data, null);
        }
        #endregion

    }
}
