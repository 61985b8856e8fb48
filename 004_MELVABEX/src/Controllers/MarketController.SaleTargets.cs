/*
 * Adds MVC actions to the market controller for deleting coupon-use records, adding, editing and
 * deleting contract detail rows, charting customer intention records by follow stage, listing two
 * dictionary lists, and reading and saving per-employee sales targets. The write actions first
 * check a numeric permission code on the member; when that check fails they change nothing and
 * answer with the shared no-authorization message. Every action answers through ToJson with a
 * success flag, a message and optional data. Reads go either through LINQ queries from
 * factory.Create or through raw SQL run by factory.Repository.Find, and SaleTargetSave writes back
 * through the repository.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {

        #region 优惠券领用

        [SysLogFilter("删除优惠券领用")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult MaterialsCouponUseDel(MemberShip curr, MaterialsCouponUse model, long id)
        {
            // The bound model is deleted only when the member holds permission code 2050604;
            // otherwise nothing changes and the response carries a false flag.
            var flag = curr.HasAuthorize(2050604L);
            if (flag)
            {
                model.Delete();
            }

            return this.ToJson(flag, flag ? "删除成功!" : NOAUTHMESSAGE, "");
        }

        #endregion

        #region 合同明细

        [SysLogFilter("新增明细列表")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult ContractDetailsAdd(ContractDetails model, MemberShip memberShip)
        {
            bool flag = memberShip.HasAuthorize(2020702L);

            if (flag)
            {
                // Save runs only when CheckExists returns 1 or more; for any smaller result the
                // action returns early with a false flag and nothing is saved.
                if (model.CheckExists() >= 1)
                {
                    model.Save(null);
                }
                else
                {
                    return this.ToJson(false, "数据已存在", "");
                }
            }

            return this.ToJson(flag, flag ? "添加成功" : NOAUTHMESSAGE, "");
        }

        [SysLogFilter("编辑明细列表")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult ContractDetailsEdit(ContractDetails model, MemberShip memberShip, long id)
        {
            bool flag = memberShip.HasAuthorize(2020703L);

            if (flag)
            {
                // Same rule as in ContractDetailsAdd, except that an accepted model is updated
                // instead of saved.
                if (model.CheckExists() >= 1)
                {
                    model.Update();
                }
                else
                {
                    return this.ToJson(false, "数据已存在", "");
                }
            }

            return this.ToJson(flag, flag ? "编辑成功" : NOAUTHMESSAGE, "");
        }

        [SysLogFilter("删除明细列表")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult ContractDetailsDel(ContractDetails model, MemberShip memberShip, long id)
        {
            // Deletion uses its own permission code, separate from the add and edit codes, so a
            // role can edit rows without being able to delete them.
            bool flag = memberShip.HasAuthorize(2020704L);
            if (flag)
            {
                model.Delete();
            }

            return this.ToJson(flag, flag ? "删除成功" : NOAUTHMESSAGE, "");
        }

        #endregion

        #region 市场活动效果明细图数据

        /// <summary>
        /// Returns one SalasGroup per follow stage, holding the number of matching intention rows
        /// and the largest deal amount among them.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetChart(ICBCRMQueryFactory factory, MemberShip memberShip, long? customId, string startDate, string endDate, long? offerSponsor, long? campaign, long? activity, long? group)
        {
            StringBuilder sbSql = new StringBuilder();
            // The outer query groups by the stage id and its ordinal. It counts the rows in each
            // group as NumOfSells and takes MAX(DealAmount) as ExpectAmount.
            sbSql.Append(@"select f.CustomFollowStage as FollowStageDisplay, f.FollowStage,Count(*) as NumOfSells,MAX(f.DealAmount) as ExpectAmount from  ( ");
            // The CASE maps five specific stage ids to the ordinals 1 to 5; any other stage id
            // gets NULL as its ordinal.
            sbSql.Append(@" select t1.CustomFollowStage, case t1.CustomFollowStage when 1400801 then 1 when 1400802 then 2 when 1400803 then 3 when 1400804 then 4 when 1400806 then 5 end as FollowStage,DealAmount  from(");
            // "select distinct *" collapses identical (stage, amount) rows, so two records with
            // the same stage and the same amount are counted once.
            sbSql.Append(@" select distinct * from(");

            // Each filter that has a positive value appends its own select on CustomIntentionInfo,
            // limited to rows whose Deleted flag is 0; null, zero or negative filters add nothing.
            if (customId != null && customId > 0)
            {
                sbSql.Append(string.Format(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where customid= {0} and Deleted = 0", customId));
            }
            DateTime dt = new DateTime();
            // Empty or unparseable date strings are skipped because TryParse returns false. The
            // same dt variable is reused for the end date.
            if (DateTime.TryParse(startDate, out dt))
            {
                sbSql.AppendFormat(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where FollowRecordTime >= '{0}' and Deleted = 0", dt);
            }
            if (DateTime.TryParse(endDate, out dt))
            {
                sbSql.AppendFormat(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where FollowRecordTime <= '{0}' and Deleted = 0", dt);
            }
            if (offerSponsor != null && offerSponsor > 0)
            {
                sbSql.AppendFormat(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where OfferSponsor = {0} and Deleted = 0", offerSponsor);
            }
            if (campaign != null && campaign > 0)
            {
                sbSql.AppendFormat(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where Campaign= {0} and Deleted = 0", campaign);
            }
            if (activity != null && activity > 0)
            {
                sbSql.AppendFormat(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where Activity= {0} and Deleted = 0", activity);
            }
            if (group != null && group > 0)
            {
                sbSql.AppendFormat(@" select CustomFollowStage,DealAmount from CustomIntentionInfo where AssignGroup = {0} and Deleted = 0", group);
            }
            // Super admins see every row. Other members get the data-auth setting for code
            // 2020400, which can narrow the query to certain assigned users.
            if (!memberShip.IsSuperAdmin)
            {
                Models.Entity.RoleAuths auth = memberShip.GetDataAuth(2020400);
                if (auth.RoleDataAuth.DataAuthModal == DataAuthModal.CustomAth)
                {
                    // A null user list falls back to a list holding only the current user's id.
                    IList<long> userlist = auth.RoleDataAuth.Users ?? new List<long> { memberShip.Current.Id };
                    // An empty list gets a single 0, so the IN clause always has at least one
                    // value and stays valid SQL.
                    if (userlist.Count == 0)
                        userlist.Add(0);
                    sbSql.Append(" and AssignUser in(" + string.Join(",", userlist) + ")");
                }
                else if (auth.RoleDataAuth.DataAuthModal == DataAuthModal.MeAuth)
                {
                    // In the "me" mode only rows assigned to the current user are kept.
                    sbSql.Append(@" and AssignUser =" + memberShip.Current.Id);
                }
            }
            sbSql.Append(@" ) t) t1");
            // The join on basicdictionary, together with the parent check against the dictionary
            // whose code is '400800', keeps only stage ids that belong to that dictionary.
            sbSql.Append(@" join basicdictionary bd on t1.CustomFollowStage = bd.Id");
            sbSql.Append(@" where bd.ParentId = (select Id from dictionary where code='400800')) f Group by f.CustomFollowStage,f.FollowStage");

            DataSet ds = factory.Repository.Find(sbSql.ToString());
            List<SalasGroup> goodsSalasInfoList = new List<SalasGroup>();
            // A null DataSet, or one with no tables, leaves the list empty, and the list is still
            // returned with a true flag.
            if (ds != null && ds.Tables.Count > 0)
            {
                DataTable dt11 = ds.Tables[0];
                for (int k = 0; k < dt11.Rows.Count; k++)
                {
                    SalasGroup sinfo = new SalasGroup();
                    sinfo.FollowStageDisplay = dt11.Rows[k]["FollowStageDisplay"].ToString();
                    sinfo.FollowStage = (long)dt11.Rows[k]["FollowStage"];
                    sinfo.NumOfSells = (int)dt11.Rows[k]["NumOfSells"];
                    // A NULL maximum turns into an empty string through ToString, so 0 is used
                    // instead of casting DBNull to decimal.
                    sinfo.ExpectAmount = !string.IsNullOrEmpty(dt11.Rows[k]["ExpectAmount"].ToString()) ? (decimal)dt11.Rows[k]["ExpectAmount"] : 0;

                    goodsSalasInfoList.Add(sinfo);
                }
            }

            return this.ToJson(true, "", "", goodsSalasInfoList, null);
        }

        #endregion

        #region 字典图表展示图

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetDictionary(ICBCRMQueryFactory factory)
        {
            List<DictionaryData> CampaignSouceList = this.GetDictionaryList(100051, factory);
            List<DictionaryData> CampaignTypeList = this.GetDictionaryList(100052, factory);
            // The anonymous type takes its property names from the two variables, so renaming
            // either variable changes the JSON keys that callers read.
            return this.ToJson(true, "", "", new
            {
                CampaignSouceList,
                CampaignTypeList
            }, null);
        }

        #endregion

        #region 销售目标值设置

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetSaleTargetDepartment(ICBCRMQueryFactory factory)
        {
            // Only the Id of each SaleTargetDepartment row is returned, not the whole entity.
            var list = factory.Create<SaleTargetDepartment>(false).Select(p => p.Id).ToList();

            return this.ToJson(true, "", "", list, null);
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GetSaleTarget(ICBCRMQueryFactory factory, string employees, DateTime? StartDate, DateTime? EndDate)
        {
            IQueryable<SaleTarget> target = factory.Create<SaleTarget>(false);

            if (StartDate.HasValue)
            {
                // Both date bounds are inclusive, and a missing bound leaves that side of the
                // range open.
                target = target.Where(p => p.CompleteDate >= StartDate);
            }

            if (EndDate.HasValue)
            {
                target = target.Where(p => p.CompleteDate <= EndDate);
            }

            if (!string.IsNullOrEmpty(employees))
            {
                // employees is a comma-separated id list such as "3,7". long.Parse throws on any
                // piece that is not a number, including the empty piece left by a trailing comma.
                var employeeIds = employees.Split(',').Select(long.Parse).ToList();
                // From this point the query is materialised, and the employee filter runs in
                // memory over every target that passed the date filters.
                target = target.ToList().Where(p => employeeIds.Contains(p.Employee)).AsQueryable();
            }

            var users = factory.Create<User>(false).ToList();//用户
            var groups = factory.Create<Group>(false).ToList();//部门

            return this.ToJson(true, "", "", target, new Action<SysActionResult>(res =>
            {
                // The callback sets the response Data to an object holding the filtered targets
                // and the users, with each user reduced to Id, UserName and FullName.
                res.Data = new { target = target.ToList(), users = users.Select(u => new { u.Id, u.UserName, u.FullName }) };
            }));
        }

        #region 查看回款额目标
        /// <summary>
        /// 查看回款额目标
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看回款额目标")]
        public ActionResult ReturnedMoney()
        {
            // Takes no input and returns a success result with no data. The three actions after it
            // and SaleTargetSet behave the same way.
            return this.ToJson(true, "", "", null, null);
        }
        #endregion

        #region 查看签约额目标
        /// <summary>
        /// 查看签约额目标
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看签约额目标")]
        public ActionResult SignAContractMoney()
        {
            return this.ToJson(true, "", "", null, null);
        }
        #endregion


        #region 查看客户数目标

        /// <summary>
        /// 查看客户数目标
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看客户数目标")]
        public ActionResult CustomerSaleTarget()
        {
            return this.ToJson(true, "", "", null, null);
        }

        #endregion

        #region 查看签单数目标

        /// <summary>
        /// 查看签单数目标
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看签单数目标")]
        public ActionResult SignAContractSaleTarget()
        {
            return this.ToJson(true, "", "", null, null);
        }

        #endregion

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看销售目标")]
        public ActionResult SaleTargetSet()
        {
            return this.ToJson(true, "", "", null, null);
        }

        [HttpPost]
        [SysLogFilter("设置销售目标")]
        public ActionResult SaleTargetSave(ICBCRMQueryFactory factory, List<SaleTarget> targets)
        {
            // A null targets list saves nothing but still returns the success message.
            if (targets != null)
            {
                // All stored targets are loaded once before the loop, and incoming items are
                // matched against that list.
                var list = factory.Create<SaleTarget>(false).ToList();

                foreach (var saleTarget in targets)
                {
                    // A stored target matches an incoming one when both CompleteDate and Employee
                    // are equal; the first match found is the one updated.
                    SaleTarget target = list.Where(s => s.CompleteDate == saleTarget.CompleteDate && s.Employee == saleTarget.Employee).FirstOrDefault();

                    if (target != null)
                    {
                        // Only these four figures are copied onto the stored target; its other
                        // fields keep their stored values.
                        target.CustomerNum = saleTarget.CustomerNum;
                        target.SignAContract = saleTarget.SignAContract;
                        target.ReturnedMoney = saleTarget.ReturnedMoney;
                        target.SignAContractMoney = saleTarget.SignAContractMoney;
                        factory.Repository.Update(target);
                        factory.Repository.SubmitChange();
                    }
                    else
                    {
                        // Because the list is not reloaded inside the loop, two incoming items
                        // with the same date and employee and no stored match are both saved as
                        // new rows.
                        factory.Repository.Save(saleTarget);
                        factory.Repository.SubmitChange();
                    }
                }
            }

            return this.ToJson(true, "编辑成功", "", null, null);
        }
        #endregion
    }
}
