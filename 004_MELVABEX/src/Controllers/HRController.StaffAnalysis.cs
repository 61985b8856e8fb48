/*
 * Serves HR chart data and labour-contract actions. ArchiveAnalysis resolves an employee archive
 * to its user, picks SQL templates by time granularity, and formats them into one batch of
 * statements. The batch holds entry and leave counts, plus optional comparison series, and runs as
 * a single DataSet that fills a chart model. The model's header list must follow the same order as
 * the statements. The other members build SQL fragments, generate a contract number from a monthly
 * count, and save or update a labour contract only when the caller holds the needed authorization.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController
    {
        #region 人员分析

        [SysLogFilter("查看员工分析")]
        public System.Web.Mvc.ActionResult ArchiveAnalysis(ICBCRMQueryFactory factory, MemberShip memberShip,
            long userOneId, long userTwoId, int dateType, String bTime, String eTime,
            int dateType2, String sTime, String dTime, Boolean compare, int showNumder)
        {
            // DateTime.Parse throws on text it cannot read. Appending 23:59:59 to the end dates
            // makes the BETWEEN filters below cover the whole last day.
            DateTime dt_begin = DateTime.Parse(bTime + " 00:00:00");
            DateTime dt_end = DateTime.Parse(eTime + " 23:59:59");//英文符号之间有空格
            DateTime sameDt_begin = DateTime.Parse(sTime + " 00:00:00");
            DateTime sameDt_end = DateTime.Parse(dTime + " 23:59:59");

            // The incoming userOneId is an archive Id, not a user Id. A missing archive returns a
            // failure result before any SQL is built.
            EmployeeArchive entity = factory.Create<EmployeeArchive>().Where(p => p.Id == userOneId).FirstOrDefault<EmployeeArchive>();
            if (entity == null)
            {
                return ToJson(false, "无此记录、无权限", "", null, null);
            }
            // From here userOneId holds the archive's UserId, which is what the queries filter on.
            // userTwoId goes into the queries as received, without this lookup.
            userOneId = Convert.ToInt64(entity.UserId);

            //用来存放查询的schema
            StringBuilder sbSameQuery = new StringBuilder();
            MELVABEX.Utility.ChartDataModel dataModel = new MELVABEX.Utility.ChartDataModel();
            dataModel.chart.caption = "人员分析";

            // The series order here is entry, compare entry, leave, compare leave (the compare
            // entries only when compare is true). The loop below appends statements in the same
            // order, so compare true gives four result tables and false gives two.
            List<String> lstHead = null;
            List<String> lstQuery = new List<string>();
            lstQuery.Add("入职人数");
            if (compare)
            {
                lstQuery.Add("对比入职人数");
            }
            lstQuery.Add("离职人数");
            if (compare)
            {
                lstQuery.Add("对比离职人数");
            }
            lstHead = lstQuery;

            // This suffix goes to initTime for axis labels. It stays empty for the year and
            // quarter types.
            String lastdTime = "";
            String entryQuery;
            String leaveQuery;
            int dType = dateType;
            //值等于0时,时间是以年为单位
            //值等于1时,时间是以月为单位
            //值等于2时,时间是以季度为单位
            //值等于3时,时间是以周为单位
            //值等于4时,时间是以天为单位
            MELVABEX.Utility.ChartTimeInterval base_dateType = MELVABEX.Utility.ChartTimeInterval.d;
            // Each case sets the chart interval and the grouping key. Type 0 groups by month
            // number, type 1 by day of month (up to 31 points), type 2 by month. Types 3 and 4
            // group by the first 10 characters of style-120 conversion, a yyyy-mm-dd string. Any
            // other value returns an error before querying.
            switch (dType)
            {
                case 0:
                    base_dateType = MELVABEX.Utility.ChartTimeInterval.y;
                    entryQuery = "SELECT MONTH(a.EntryDate) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.EntryDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY MONTH(a.EntryDate);";
                    leaveQuery = "SELECT MONTH(a.LeaveDate) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.LeaveDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY MONTH(a.LeaveDate);";
                    break;
                case 1:
                    base_dateType = MELVABEX.Utility.ChartTimeInterval.m;
                    lastdTime = "日";
                    entryQuery = "SELECT DAY(a.EntryDate) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.EntryDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY DAY(a.EntryDate);";
                    leaveQuery = "SELECT DAY(a.LeaveDate) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.LeaveDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY DAY(a.LeaveDate);";
                    break;
                case 2:
                    base_dateType = MELVABEX.Utility.ChartTimeInterval.q;
                    entryQuery = "SELECT MONTH(a.EntryDate) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.EntryDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY MONTH(a.EntryDate);";
                    leaveQuery = "SELECT DATEPART(MONTH,a.LeaveDate) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.LeaveDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY DATEPART(MONTH,a.LeaveDate);";
                    break;
                case 3:
                case 4:
                    base_dateType = MELVABEX.Utility.ChartTimeInterval.d;
                    lastdTime = "时";
                    entryQuery = "SELECT CONVERT(VARCHAR(10),a.EntryDate,120) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.EntryDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY CONVERT(VARCHAR(10),a.EntryDate,120);";
                    leaveQuery = "SELECT CONVERT(VARCHAR(10),a.LeaveDate,120) AS [Time],COUNT(a.Id) AS Total FROM EmployeeArchive a WHERE a.IsRemove=0 AND a.UserId={0} AND a.LeaveDate BETWEEN '{1:yyyy-MM-dd HH:mm:ss}' AND '{2:yyyy-MM-dd HH:mm:ss}' GROUP BY CONVERT(VARCHAR(10),a.LeaveDate,120);";
                    break;
                default:
                    return ToJson(false, "时间类型错误", "", null, null);
            }

            // Placeholder {0} takes the user id, and {1} and {2} take the range bounds in
            // yyyy-MM-dd HH:mm:ss form. Each template ends with a semicolon, so appending them
            // back to back forms one multi-statement batch.
            foreach (String query in new String[] { entryQuery, leaveQuery })
            {
                sbSameQuery.AppendFormat(query, userOneId, dt_begin, dt_end);
                if (compare)
                {
                    // When showNumder is 0, the comparison uses the sTime–dTime range for the same
                    // user. Any other value compares userTwoId over the main range.
                    if (showNumder == 0)
                    {
                        //与同期对比
                        sbSameQuery.AppendFormat(query, userOneId, sameDt_begin, sameDt_end);
                    }
                    else
                    {
                        //与第二个人员对比
                        sbSameQuery.AppendFormat(query, userTwoId, dt_begin, dt_end);
                    }
                }
            }

            // The time axis is initialized from the main range before setData receives the
            // DataSet. The comparison range does not shape the axis.
            dataModel.initTime(base_dateType, dt_begin, dt_end, lstHead, "日期", lastdTime);
            DataSet ds = factory.NRepository.Find(sbSameQuery.ToString());
            dataModel.setData(lstHead, ds);

            return ToJson(true, "", "", new
            {
                data = dataModel,
            });
        }

        #region 查询员工入职、离职对比信息
        ///<summary>
        ///按类型构造人数统计列
        ///</summary>
        ///<param name="user">当前用户</param>
        ///<param name="type">类型</param>
        ///<returns></returns>
        protected String getArchive(MemberShip user, String type)
        {
            StringBuilder typeQuery = new StringBuilder();
            // Single quotes in type are doubled so the value stays inside the SQL literal, and
            // null becomes an empty string. The result is a column expression that counts only
            // rows whose Type equals the value.
            typeQuery.Append("count(case when a.Type='" + (type ?? "").Replace("'", "''") + "' then a.Id end)");
            typeQuery.Append(" as '人数'");

            return typeQuery.ToString();
        }

        ///<summary>
        ///构造人数合计列
        ///</summary>
        ///<param name="user">当前用户</param>
        ///<returns></returns>
        protected String getArchiveCount(MemberShip user)
        {
            //构造查询
            StringBuilder sbQuery = new StringBuilder();
            // Returns a bare column expression, meant to be placed inside a caller's SELECT list.
            sbQuery.Append("count(a.Id) as total");
            return sbQuery.ToString();
        }
        #endregion
        #region 查询采集记录信息
        ///<summary>
        ///获取采集信息
        ///</summary>
        ///<param name="user">当前用户</param>
        ///<param name="userId">用户Id</param>
        ///<returns></returns>
        protected String getContractOne(MemberShip user, Int64? userId)
        {
            StringBuilder sbQuery = new StringBuilder();

            // Joins collection rows to their shop and drops rows flagged IsRemove on either side.
            sbQuery.Append("SELECT a.Id AS CollectId,s.Id AS ShopId,s.ShopId AS ShopNo,s.Name AS Shop,a.Year AS [Year],a.Month AS [Month],a.Day AS [Day],a.Hour AS [Hour],a.Amount AS Amount,a.FlowIn AS FlowIn,a.FlowOut AS FlowOut,a.Refund AS Refund FROM ShopFlowCollect a INNER JOIN Shop s ON a.ShopId=s.Id WHERE a.IsRemove=0 AND s.IsRemove=0");
            // Limits shops to those the Shops function returns for the StoreId linked to userId in
            // StoreUser.
            sbQuery.Append(" AND s.Id IN (SELECT Id FROM Shops((SELECT StoreId FROM StoreUser WHERE UserId=" + userId + ")))");
            return sbQuery.ToString();
        }
        #endregion

        #endregion
		#region 生成劳动合同合同编码/GetContractAutoCode
        [HttpGet]
        public ActionResult GetContractAutoCode(ICBCRMQueryFactory factory, String prdfix)
        {
            //合同编码规则:前缀+日期+自动生成4位长度数字(流水号)，位数不够用0补齐
            int count;
            // The yyyyMM stamp, taken from the server clock, defines the current period for
            // numbering.
            var strDate = DateTime.Now.ToString("yyyyMM");
            // Counts contracts whose number contains the stamp anywhere, not only right after the
            // prefix.
            count = factory.Create<LabourContract>().Where(p => p.No.Contains(strDate)).Count();//获取当期合同数
            // The sequence is count plus one, left-padded to four digits. With 12 matches, prefix
            // "LC" gives "LC" + yyyyMM + "0013". Past 9999, PadLeft does not truncate, so the
            // number grows to five digits.
            string cod = prdfix + strDate + (count + 1).ToString().PadLeft(4, '0');//生成合同编码

            return ToJson(true, "", "", new
            {
                data = cod
            });
        }
		#endregion

		#region 劳动合同
        /// <summary>
        /// 新增劳动合同
        /// </summary>
        /// <param name="model">劳动合同信息</param>
        /// <param name="memberShip">当前成员信息</param>
        /// <returns></returns>

        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("新增劳动合同")]
        public ActionResult LabourContractAdd(LabourContract model, MemberShip memberShip)
        {
            // With AuthCheckBehavior.Return, the check yields a bool rather than stopping the
            // request, so the response can report the outcome.
            bool isAuth = memberShip.HasAuthorize(6050202L, 0L, AuthCheckBehavior.Return);
            if (isAuth)
            {
                // The save runs only when authorized. The success flag in the response equals
                // isAuth.
                model.Save();
            }
            return ToJson(isAuth, isAuth ? "新增成功" : NOAUTHMESSAGE, "");
        }

        /// <summary>
        /// 编辑劳动合同
        /// </summary>
        /// <param name="model">劳动合同信息</param>
        /// <param name="memberShip">当前成员信息</param>
        /// <param name="id">主键</param>
        /// <returns></returns>
        [ValidateInput(false)]
        [HttpPost]
        [SysLogFilter("编辑劳动合同")]
        public ActionResult LabourContractUpdate(LabourContract model, MemberShip memberShip,
            Int64 id)
        {
            // Uses a different permission code from add, so rights to add and edit are granted
            // separately.
            bool isAuth = memberShip.HasAuthorize(6050203L, 0L, AuthCheckBehavior.Return);
            if (isAuth)
            {

                // Update persists the posted model as bound, and the success flag mirrors the
                // authorization result.
                model.Update();
            }
            return ToJson(isAuth, isAuth ? "编辑成功" : NOAUTHMESSAGE,
                "");
        }
        #endregion
	}
}
