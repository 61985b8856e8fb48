/*
 * Returns a campaign's target customers with summary counts, and adds, edits, recycles and reads
 * campaigns along with their resource, material, training and mission lists. TargetCustoms builds
 * one SQL join-and-filter fragment from data permissions and request filters. It reuses that
 * fragment in three queries: the distinct customer rows, a count of customers with no completed
 * collaborate record, and a count of customers with a service whose ResultId is 3.
 * GetSqlCustomerAuths supplies the per-resource subselects that the permission filter unions
 * together. Each write action checks one authorization and changes the model only when it passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using Brivenex.QDF.IDAL;
using Spring.Context.Support;
using Brivenex.QDF.Core;
using Newtonsoft.Json;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 目标客户
        /// <summary>
        /// 目标客户列表
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="memberShip"></param>
        /// <param name="campaignId">营销战役Id</param>
        /// <param name="sdate">时间筛选开始时间</param>
        /// <param name="edate">时间筛选结束时间</param>
        /// <param name="key">搜索关键字</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult TargetCustoms(ICBCRMQueryFactory factory, MemberShip memberShip, long? campaignId, long? departId, long? employeeId, string sdate, string edate, string key, int pageIndex = 1, int pageSize = 20)
        {
            // Shared by both date parses; it holds a usable value only right after a successful
            // TryParse.
            DateTime temp;
            //权限筛选
            var strSql = new StringBuilder();
            // There is no where clause, so every later " and ..." piece extends this inner join's
            // on condition. A customer with no row in View_CustomerIds is never returned.
            strSql.Append("inner join DataAuthDb.View_CustomerIds TempIds on Base_Customer.Id=TempIds.CustomerId");

            // Super admins skip the permission filter and see every customer reachable through the
            // view.
            if (!memberShip.IsSuperAdmin)
            {
                // Each call returns a complete subselect of customer ids for one tab or resource.
                // A customer is visible if any one of the eight permissions grants it.
                string cusIds_Service = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_Service, (long)AuthRecourse.Market_Target_Customer_Service);
                string cusIds_TabDetail = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabDetail, (long)AuthRecourse.Market_Target_Customer_TabDetail);
                string cusIds_TabMaterialGear = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabMaterialGear, (long)AuthRecourse.Market_Target_Customer_TabMaterialGear);
                string cusIds_TabMatingTrain = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabMatingTrain, (long)AuthRecourse.Market_Target_Customer_TabMatingTrain);
                string cusIds_TabPipeline = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabPipeline, (long)AuthRecourse.Market_Target_Customer_TabPipeline);
                string cusIds_TabFollow = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabFollow, (long)AuthRecourse.Market_Target_Customer_TabFollow);
                string cusIds_TabTracked = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabTracked, (long)AuthRecourse.Market_Target_Customer_TabTracked);
                string cusIds_TabCollaborate = GetSqlCustomerAuths(memberShip, (long)Authorize.Market_Target_Customer_TabCollaborate, (long)AuthRecourse.Market_Target_Customer_TabCollaborate);
                // Because each piece is a full select, the unioned set is valid inside in(...),
                // and union drops duplicate ids.
                var auth = " Base_Customer.Id in (" + cusIds_Service + " union " + cusIds_TabDetail + " union "
                    + cusIds_TabMaterialGear + " union " + cusIds_TabMatingTrain + " union " + cusIds_TabPipeline + " union " + cusIds_TabFollow + " union "
                    + cusIds_TabTracked + " union " + cusIds_TabCollaborate + ")";
                strSql.Append(" and " + auth);
            }
            // Only a positive id narrows the result; null or 0 leaves every department. Formatting
            // a long inserts digits only.
            if (departId > 0 && departId != null)
            {
                strSql.Append(String.Format(" and TempIds.DepartId={0}", departId));
            }
            if (employeeId > 0 && employeeId != null)
            {
                strSql.Append(String.Format(" and TempIds.EmployeeId={0} ", employeeId));
            }
            // The parsed DateTime, not the raw string, is written into the SQL. An empty or
            // unparsable date drops that bound, and both bounds are inclusive.
            if (DateTime.TryParse(sdate, out temp))
            {
                strSql.Append(String.Format(" and Base_Customer.AddTime >='{0}'", temp));
            }
            if (DateTime.TryParse(edate, out temp))
            {
                strSql.Append(String.Format(" and Base_Customer.AddTime <='{0}'", temp));
            }
            // Single quotes are doubled so the keyword stays inside the literal. It matches
            // anywhere in Name, Tel or Code.
            if (!String.IsNullOrEmpty(key))//查找关键字
            {
                strSql.Append(String.Format(" and (Base_Customer.[Name]  like '%{0}%' or Base_Customer.[Tel]  like '%{0}%' or Base_Customer.[Code]  like '%{0}%') ", key.Replace("'", "''")));
            }
            // A customer counts for the campaign if it has a follow record, an outsource record or
            // a collaborate record carrying that campaign id. The surrounding parentheses keep the
            // three OR branches from binding with the earlier and clauses.
            if (campaignId > 0 && campaignId != null)//市场战役筛选
            {
                strSql.Append(" and ( ");

                strSql.Append(String.Format(" Base_Customer.Id in (select Base_Customer.Id from Base_Customer left join Base_FollowRecord on(Base_Customer.Id = Base_FollowRecord.CustomerId)where Base_FollowRecord.MarketingCampaignId = {0})", campaignId));

                strSql.Append(String.Format(" or Base_Customer.Id in (select Base_Customer.Id from Base_Customer left join Base_OutSource on(Base_Customer.Id = Base_OutSource.CustomerId)where Base_OutSource.MarketingCampaignId = {0})", campaignId));

                strSql.Append(String.Format(" or TempIds.CustomerId in (select Id from Base_Customer left join Base_Collaborate on(Base_Customer.Id=Base_Collaborate.CustomerId)where Base_Collaborate.MarketingCampaignId = {0})", campaignId));

                strSql.Append(" ) ");

            }
            // distinct keeps one row per Id, Name and AddTime even when the join matches several
            // view rows for the same customer.
            var DS = factory.Repository.Find(@"select distinct Base_Customer.Id,Base_Customer.Name,Base_Customer.AddTime from Base_Customer " + strSql.ToString());

            // The whole filtered set is loaded into memory and paged later. This makes allCount
            // the full filtered total, not the page size.
            var lstCustomers = new List<CustomerNameList>();
            if (DS != null && DS.Tables.Count > 0)
            {
                foreach (DataRow row in DS.Tables[0].Rows)
                {
                    var cus = new CustomerNameList();
                    cus.Id = long.Parse(row["Id"].ToString());
                    cus.Name = row["Name"].ToString();
                    // The direct cast assumes AddTime is never null in the result.
                    cus.AddTime = (DateTime)(row["AddTime"]);
                    lstCustomers.Add(cus);
                }

            }
            var allCount = lstCustomers.Count();
            var SucCount = 0;
            // Appended after the shared fragment, this counts filtered customers that have no
            // collaborate record marked IsComplete=1.
            var strSubSql = " and not exists(select customerId from Base_Collaborate where Base_Collaborate.CustomerId=Base_Customer.Id and Base_Collaborate.IsComplete=1)";//count of成功客户
            var DsSub = factory.Repository.Find(@" select count(Base_Customer.Id) as typeRow from Base_Customer " + strSql.ToString() + strSubSql);
            if (DsSub != null && DsSub.Tables.Count > 0)
            {
                // count(...) comes back as a SQL int, which is why the cell is unboxed straight to
                // int.
                SucCount = (int)DsSub.Tables[0].Rows[0][0];
            }

            // Counts filtered customers having at least one service record with ResultId equal to
            // 3.
            var strUSucSql = " and exists(select * from Base_Service where Base_Service.CustomerId=Base_Customer.Id and Base_Service.ResultId=3)";
            var DsSub1 = factory.Repository.Find(@" select count(Base_Customer.Id) as typeRow from Base_Customer " + strSql.ToString() + strUSucSql);
            var ResultCount = 0;
            if (DsSub1 != null && DsSub1.Tables.Count > 0)
            {
                ResultCount = (int)DsSub1.Tables[0].Rows[0][0];
            }

            // This is the remainder after that service count; for example, allCount 50 and
            // ResultCount 12 give 38.
            var UsucCount = allCount - ResultCount;
            var sucPro = 0F;
            // The guard avoids dividing by zero, so sucPro stays 0 for an empty result. For
            // example, SucCount 10 of allCount 40 gives 25.
            if (allCount > 0)
            {
                sucPro = (float)SucCount / (float)allCount * 100;
            }
            // The property named SucCount carries ResultCount, and UsucCount1 carries the
            // no-completed-collaborate count. pageIndex is 1-based: pageIndex 3 with pageSize 20
            // skips 40 rows.
            return ToJson(true, "", "获取数据成功", new { pageData = lstCustomers.Skip((pageIndex - 1) * pageSize).Take(pageSize), allCount = allCount, SucCount = ResultCount, UsucCount = UsucCount, UsucCount1 = SucCount, sucPro = sucPro });
        }

        /// <summary>
        /// 拼接拥有某个权限下ids sql语句 
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="typeId"></param>
        /// <param name="recourseId"></param>
        /// <returns></returns>
        private string GetSqlCustomerAuths(MemberShip memberShip, long typeId, long recourseId)
        {
            // Reads the data permission for the given resource id. The result is a select of
            // customer ids that TargetCustoms places inside a union.
            var roleAuths = memberShip.GetDataAuth(recourseId);
            var strSql = new StringBuilder();
            IList<long> Organs = new List<long>();
            if (roleAuths != null)
            {
                Organs = roleAuths.RoleDataAuth.Users;
            }
            // When there is no data permission, or it lists no users, the id 0 is added so the
            // in(...) list is never empty and the SQL still parses.
            if (Organs.Count <= 0)
            {//无权限
                Organs.Add(0);
                strSql.Append(@" select  TempIds.CustomerId from DataAuthDb.View_CustomerIds TempIds  where TempIds.EmployeeId in  (" +
                 string.Join(",", Organs)
                       + ") ");
            }
            else
            {

                // MeAuth limits visibility to customers of the listed employees.
                if (roleAuths.RoleDataAuth.DataAuthModal == DataAuthModal.MeAuth)
                {
                    strSql.Append(@" select TempIds.CustomerId from DataAuthDb.View_CustomerIds TempIds  where TempIds.EmployeeId in (" +
                string.Join(",", Organs)
                      + ")");
                }
                else if (roleAuths.RoleDataAuth.DataAuthModal == DataAuthModal.NoLimitAuth)
                {

                    // NoLimitAuth covers the current user's group and every department whose path
                    // contains it. For example, group 7 matches Id 7 and a path such as
                    // ",1,7,12,".
                    strSql.Append(@"select TempIds.CustomerId from DataAuthDb.View_CustomerIds TempIds  where TempIds.DepartId in( " +
                            string.Format(@"select Id from Base_Depart  where path like  '%,{0},%' or Id ='{0}'"
                        , memberShip.Current.Group.Id) + ")");
                }

            }

            return strSql.ToString();
        }

        #endregion

        #region CRUD
        /// <summary>
        /// 新增营销战役
        /// </summary>
        /// <param name="model"></param>
        /// <param name="curr"></param>
        /// <returns></returns>
        [SysLogFilter("新增营销战役")]
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult CampaignAdd(MarketingCampaign model, MemberShip curr,
            List<ResourcesAndEquipment> REList, List<MaterialGear> MGList, List<MatingTrain> MTList, List<CombatMmissions> CMList)
        {
            // Without the add permission nothing is saved, and the response reports failure.
            var flag = curr.HasAuthorize((long)Authorize.Market_Campaign_AddCampaign, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                model.ModifyBy = curr.Current;
                // The campaign is saved first; the four posted lists are then placed on the model
                // before RelevanceAdd runs.
                model.Save();
                model.resEquList = REList;
                model.matGearList = MGList;
                model.matTraList = MTList;
                model.comMmisList = CMList;
                model.RelevanceAdd();
            }
            return ToJson(flag, flag ? "添加成功" : "添加失败", "", null, null);
        }

        /// <summary>
        /// 编辑营销战役
        /// </summary>
        /// <param name="model"></param>
        /// <param name="curr"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("编辑营销战役")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult CampaignUpdate(MarketingCampaign model, MemberShip curr, long id,
            List<ResourcesAndEquipment> REList, List<MaterialGear> MGList, List<MatingTrain> MTList, List<CombatMmissions> CMList)
        {
            // Editing needs its own permission, separate from the one for adding.
            var flag = curr.HasAuthorize((long)Authorize.Market_Campaign_EditCampaign, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                model.ModifyBy = curr.Current;
                model.Update();
                model.resEquList = REList;
                model.matGearList = MGList;
                model.matTraList = MTList;
                model.comMmisList = CMList;
                // RelevanceDel for the campaign Id runs before RelevanceAdd, so the linked rows
                // are rebuilt from the posted lists.
                model.RelevanceDel(model.Id);
                model.RelevanceAdd();
            }
            return ToJson(flag, flag ? "修改成功" : "修改失败", "", null, null);
        }

        /// <summary>
        /// 删除营销战役
        /// </summary>
        /// <param name="model"></param>
        /// <param name="curr"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [IgnoreValidateFilter]
        [HttpPost]
        [SysLogFilter("删除营销战役")]
        public ActionResult CampaignDel(MarketingCampaign model, MemberShip curr, long id)
        {
            // Only the delete permission is checked; the bound model is what gets moved to the
            // recycle bin.
            var flag = curr.HasAuthorize((long)Authorize.Market_Campaign_DelCampaign, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                model.MoveToRecycleBin();
            }
            return ToJson(flag, flag ? "删除成功" : "删除失败", "", null, null);
        }

        /// <summary>
        /// 获取关联到营销战役
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult GetRelevance(ICBCRMQueryFactory factory, long Id)
        {
            // Four separate queries each filter on the linked campaign's Id.
            List<ResourcesAndEquipment> REList = factory.Create<ResourcesAndEquipment>().Where(x => x.MarketingCampaign.Id == Id).ToList();
            List<MaterialGear> MGList = factory.Create<MaterialGear>().Where(x => x.MarketingCampaign.Id == Id).ToList();
            List<MatingTrain> MTList = factory.Create<MatingTrain>().Where(x => x.MarketingCampaign.Id == Id).ToList();
            List<CombatMmissions> CMList = factory.Create<CombatMmissions>().Where(x => x.MarketingCampaign.Id == Id).ToList();
            // Sum over decimal? skips null CostMin values and yields 0 when the list is empty.
            decimal? CMListSum = CMList.Sum(h => h.CostMin);
            return ToJson(true, "", "", new { resEquList = REList, matGearList = MGList, matTraList = MTList, comMmisList = CMList, Sum = CMListSum });
        }
        #endregion
    }
}
