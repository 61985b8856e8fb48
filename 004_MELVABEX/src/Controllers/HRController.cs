/*
 * Builds data for an HR workspace page and a paged list of HR plans, and returns both as JSON.
 * Index reads the member's data-auth scope for one module id and uses it to decide whether to add
 * a message query and which user ids the headcount query covers. It then adds fixed plan,
 * onboarding and salary queries and sends all the SQL as one batch. The DataSet that comes back is
 * read by table position. Planning builds a filtered, ordered query over HRPlan and pages it.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using MELVABEX.Utils;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using System.Linq.Expressions;
using Brivenex.QDF.LinqToHqlProvider;
using System.Data;
using System.Runtime.CompilerServices;

namespace MELVABEX.Controllers
{
    public partial class HRController : BaseController    
    {
        /// <summary>
        /// 人事工作台
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="top">最新消息默认top 5</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看人事工作台")]
        public ActionResult Index(ICBCRMQueryFactory factory, MemberShip memberShip,int top=5)
        {
            
            // A null value means the headcount query gets no user filter. A non-null value is a
            // comma-separated id list that is placed inside an IN clause.
            string receiverId = null;
            
            // The null-conditional means a missing auth entry or RoleDataAuth leaves d null. The
            // else branch then adds the unrestricted message query.
            var d= memberShip.GetDataAuth(6050100L)?.RoleDataAuth;

            // Every statement is appended into one batch. The single Find call then returns one
            // result table per SELECT, in the order they were appended.
            var sql = new StringBuilder();


            if (d != null)
            {
                switch (d.DataAuthModal)
                {
                    case DataAuthModal.NoLimitAuth:
                        // The top argument fills {0}. The query unions unreceived Type 2 messages
                        // with messages that have no ReceiverId, leaves out recycled rows and
                        // sorts the newest first. UNION also drops duplicate rows.
                        sql.AppendFormat(@"select top {0} L.Id,L.Title,L.CreatedDate,L.Sender,L.ReceiverId,L.Type
                from(select * from InteralMessage  where Received =0 and Type=2 and (RecycleBin is null or RecycleBin=0) union 
                select * from dbo.InteralMessage  where (RecycleBin is null or RecycleBin=0) and ReceiverId is null)L order by L.CreatedDate desc", top);
                        break;
                    case DataAuthModal.CustomAth:
                        // Under Db with an empty user list, no message query is added and the
                        // headcount query counts no users.
                        if (d.Users.Count == 1)
                        {
                            sql.AppendFormat(@"select top {0} L.Id,L.Title,L.CreatedDate,L.Sender,L.ReceiverId,L.Type
                from(select * from InteralMessage  where Received =0 and Type=2 and (RecycleBin is null or RecycleBin=0) union 
                select * from dbo.InteralMessage  where (RecycleBin is null or RecycleBin=0) and ReceiverId is null)L order by L.CreatedDate desc", top);
                            // With a single user, for example Users {12}, this gives "12". The
                            // headcount filter then becomes "and r.UserId in (12)".
                            receiverId = string.Join(",", d.Users);
                        }
                        else if (d.Users.Count > 1)
                        {
                            sql.AppendFormat(@"select top {0} L.Id,L.Title,L.CreatedDate,L.Sender,L.ReceiverId,L.Type
                from(select * from InteralMessage  where Received =0 and Type=2 and (RecycleBin is null or RecycleBin=0) union 
                select * from dbo.InteralMessage  where (RecycleBin is null or RecycleBin=0) and ReceiverId is null)L order by L.CreatedDate desc", top);
                            // For example, Users {12, 40} gives "12,40", so the filter becomes
                            // "r.UserId in (12,40)".
                            receiverId = string.Join(",", d.Users);
                        }
                        else
                        {
                            // A non-null value keeps the user filter in the headcount query. If
                            // receiverId stayed null, the filter would be left out completely.
                            receiverId = "0";
                        }
                        break;
                    default:
                        // Any other restricted scope counts the member alone.
                        receiverId = memberShip.Current.Id.ToString();
                        break;
                }
            }
            else
            {
                sql.AppendFormat(@"select top {0} L.Id,L.Title,L.CreatedDate,L.Sender,L.ReceiverId,L.Type
                from(select * from InteralMessage  where Received =0 and Type=2 and (RecycleBin is null or RecycleBin=0) union 
                select * from dbo.InteralMessage  where (RecycleBin is null or RecycleBin=0) and ReceiverId is null)L order by L.CreatedDate desc", top);
                
            }
            // The plan, onboarding and salary lists are appended in every auth branch and take no
            // receiverId filter. Each one only leaves out recycled rows.
            sql.Append("select top 6 *from dbo.HRPlan where (RecycleBin is null or RecycleBin=0) order by CreatedDate desc");

            sql.Append("select top 15 * from dbo.HROnBoarding where (type=69101 or type=69102) and (RecycleBin is null or RecycleBin=0) order by CreatedDate desc;");
            sql.Append("select top 10 * from dbo.HRSalary where (RecycleBin is null or RecycleBin=0) order by CreatedDate desc");
           
            // The headcount query takes users whose roles hold module 100125 with DataAuth 0,
            // joins them to the org tree on the org id and left-joins resumes with Status 2001602.
            // COUNT(ogId) counts the joined rows per org. Groups with a null ogId sort first.
            sql.AppendFormat(@"

			

			select ogId,OrgName, COUNT(ogId) Amout,OrgLevel from(

					select Org.ParentOnGuard Pogid,
					Org.DisplayOnGuard ogId,

					Org.DisplayOnGuardName OrgName,

					dbo.Org.DisplayOnGuardOrgTypeId OrgLevel from(

			select * from dbo.vw_ResourceRolesView where roleid in (
			select  distinct RoleId  from dbo.RoleAuth where ModuleId=100125 and DataAuth in(0)
			) ) r join vw_OrgTree Org on r.orgid=Org.DisplayOnGuard where 1=1 " + (receiverId == null ? null : "and  r.UserId in (" + receiverId + ")") + @" )discp

			left join(SELECT Duty,Code,
case when Sex='0' 
then '女' 
when Sex='1' 
then '男'
end as Sex, IDNumber,

case when datediff(year,Birthday,getdate())<25
then '25岁以下'
when datediff(year,Birthday,getdate())>=25 and datediff(year,Birthday,getdate())<=34
then '25-34岁'
when datediff(year,Birthday,getdate())>=35 and datediff(year,Birthday,getdate())<=44
then '35-44岁'
when datediff(year,Birthday,getdate())>=45 and datediff(year,Birthday,getdate())<=55
then '45-55岁'
when datediff(year,Birthday,getdate())>56
then '56岁以上'
end as	Age,

ActualMajor,

duty.Name MajorName,HRResume.Id,HRResume.RecycleBin,HRResume.Status,

case when (
select COUNT(Id)  from HREmployee where Name in(select Name from HRResume where RecycleBin =0 or RecycleBin is null)
)>0

then '已注册'
  end as Email,
  case when Status=2001602
  then '在职'
when Status=2001604
then '离职'
when Status=2001603

then '复职' 
when Status is null then '在职'
when Status=2001601 then '在职'
else '在职'

    end as Namerz

from HRResume left join Duty on HRResume.Duty=Duty.Id  where (RecycleBin is null  or RecycleBin=0) and  Status in(2001602)) z on  discp.Pogid=z.OrgName 
    group by ogId,OrgName ,OrgLevel order by case when ogId is null  then 0 else 1 end asc;");

            // Find runs the whole batch and returns a DataSet. The code below reads its tables by
            // index, so their order must match the order of the appended statements.
            var ds = factory.NRepository.Find(sql.ToString());

            // The first result tables are passed on as raw DataTables. The later ones go through
            // DataTableToListForHRDesk before ToJson sends the success flag and the payload.
            return ToJson(true, "", "", new
            {
                infoData = ds.Tables[0],
                hrmData = ds.Tables[1],
                hrojoData = ds.Tables[2],
                hrSalaryData = ds.Tables[3],
                hREmployeeData = ds.Tables[4],
                hRResumeData = ds.Tables[5],
                hRContractData = ds.Tables[6],
                hRTrainData = ds.Tables[7],
                hROEvaluationData = ds.Tables[8],
                hRStaffData = ds.Tables[9],
                HRDestData = DataTableToListForHRDesk(ds.Tables[10]),
               HRDestDataForHo = DataTableToListForHRDesk(ds.Tables[11]),
               HRDestDataForCta = DataTableToListForHRDesk(ds.Tables[12]),
               HRDestDataForVare = DataTableToListForHRDesk(ds.Tables[13]),
                 HRDestDataForPf = DataTableToListForHRDesk(ds.Tables[14]),
                 HRDestDataForRd = DataTableToListForHRDesk(ds.Tables[15]),
                 HRDestDataForDc = DataTableToListForHRDesk(ds.Tables[16]),
                 HRDestDataForCrs = DataTableToListForHRDesk(ds.Tables[17])
            }, null);
        }

        /// <summary>
        ///人资规划查询列表
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("查看人资规划")]
        public ActionResult Planning(ICBCRMQueryFactory factory, MemberShip memberShip,
            string keyword, int pageIndex = 1, int pageSize = 20)
        {
            IQueryable<HRPlan> contracts = null;
            var dicts = factory.Create<DictionaryData>().Where(m => m.DictionaryId == 100032L).ToList();
            // The true flag and the DataAuthAdapterMetaData for module 6020100 go to the factory
            // with the HRPlan query. Rows are then limited to those where InRecycleBin is false.
            contracts = factory.Create<HRPlan>(true, new DataAuthAdapterMetaData(6020100L,"协管ID","")).Where(m => m.InRecycleBin == false);
            if (!string.IsNullOrEmpty(keyword))
            {
                // Contains gives a substring match on Title. A null or empty keyword skips this
                // filter and returns every plan the auth scope allows.
                contracts = contracts.Where(q => q.Title.Contains(keyword));
            }
            // The query is sorted by descending Id before paging, so each page is cut from a fixed
            // order and the newest plans come first.
            var data = contracts.OrderByDescending(m => m.Id).ToPagers(pageIndex, pageSize);
            // ToJson gets a callback that does nothing, so the pager result is sent as it is.
            return ToJson(true, "", "", data, result => { });
        }
    }
}
