/*
 * Controller actions that add or delete reward/penalty records and keep each employee's point
 * balance in step with them. RewardAdd saves the record, writes a matching Integral row tagged
 * with source "n" whose SourceId is the reward's Id, then moves EmployeeArchive.Integral up or
 * down by RewardNumber. RewardDelete follows that same SourceId and "n" link to remove the
 * Integral row and undo the balance change. Each action first checks a permission code and returns
 * JSON holding the result flag and a message.
 */
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Data;
using System.Data.OleDb;
using Spring.Data.NHibernate;
using System.Data.OleDb;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人事主控制器
    /// </summary>
    public partial class HRController : BaseController
    {
        // The stored values of a reward's point effect (正向 adds, 负向 deducts): the code names them, no script holds them.
        private const int IntegralAffect正向 = 1, IntegralAffect负向 = -1;
#region 奖惩管理

        /// <summary>
        /// 删除奖惩记录
        /// </summary>
        /// <param name="model">要删除的奖惩记录</param>
        /// <returns>删除成功标记</returns>
        [HttpPost]
        [SysLogFilter("删除奖惩记录")]
        [IgnoreValidateFilter]
        public ActionResult RewardDelete(ICBCRMQueryFactory factory,Reward model, MemberShip memberShip,long id)
        {
            // With AuthCheckBehavior.Return the check yields false instead of stopping the action,
            // so the same flag picks the reply message.
            bool flag = memberShip.HasAuthorize(6060104L, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                // The record is looked up by model.Id; the id parameter is not used.
                var record = factory.Create<Reward>().Where(r => r.Id == model.Id).FirstOrDefault();
                int? rewardNumber = 0;
                // Null when the record is missing or carries no RewardNumber, and then only the
                // recycle-bin move below takes place.
                rewardNumber = record != null ? record.RewardNumber : null;
                // The move to the recycle bin happens whether or not any points need undoing.
                model.MoveToRecycleBin();
                if (rewardNumber.HasValue)
                {
                    var integralQuery = factory.Create<Models.Entity.Integral>(true, new DataAuthAdapterMetaData(6060101L));
                    //更新积分
                    var integral = integralQuery.Where(t => t.SourceId == record.Id
                        && (t.IntegralSource == "n")).FirstOrDefault();
                    if (null != integral)
                    {
                        factory.Repository.Delete(integral);
                    }
                    var ea = factory.Create<EmployeeArchive>().Where(t => t.Id == record.EmployeeId).FirstOrDefault();
                    if (ea != null)
                    {
                        if (ea.Integral == null)
                        {
                            ea.Integral = 0;
                        }
                        // Reverses the amount added: with effect 1, RewardNumber 5 and a balance
                        // of 20 the result is 15; with any other effect 5 is added back, giving
                        // 25.
                        ea.Integral = ea.Integral - (record.IntegralAffect == IntegralAffect正向 ?
                            record.RewardNumber :
                            -record.RewardNumber);

                        factory.Repository.Update(ea);
                    }
                    // Nothing is submitted on this path unless the record had a RewardNumber.
                    factory.Repository.SubmitChange();
                }
            }

            return ToJson(flag, flag ? "删除奖惩记录成功" : "您没有删除权限");
        }

        /// <summary>
        /// 添加奖惩记录
        /// </summary>
        /// <param name="model">新增的奖惩记录</param>
        /// <returns>添加成功的标志</returns>
        [HttpPost]
        [SysLogFilter("新增奖惩记录")]
        [ValidateInput(false)]
        public ActionResult RewardAdd(ICBCRMQueryFactory factory, Reward model, MemberShip memberShip)
        {
            string source = "n";
            bool flag = memberShip.HasAuthorize(6060102L, 0, AuthCheckBehavior.Return);
            if (flag)
            {
                model.FurhterPoints = null;
                model.Save();
                if (model.RewardNumber != null)
                {
                    #region 积分处理
                    /*根据积分影响（正负影响，如果添加的影响是负积分，就要变为减去）去添加或者修改 保存数据到integral表*/
                    int t;

                    Models.Entity.Integral integral = new Models.Entity.Integral();
                    integral.Name = model.Name;
                    integral.AddTime = model.AddTime;
                    integral.SourceType = model.SourceType;
                    integral.EmployeeId = model.EmployeeId;
                    integral.GroupId = model.GroupId;
                    integral.Comment = model.Comment;
                    integral.IntegralNumber = model.RewardNumber;
                    // Only an effect of exactly 1 is labelled as an increase; every other value is
                    // labelled a decrease.
                    string doIntegral = (model.IntegralAffect == IntegralAffect正向) ? "积分增加" : "积分减少";

                    // Joins the parts with full-width commas, giving source, source type,
                    // direction and reward type in that order.
                    integral.Evidence = new String[] { source, "，", model.SourceType, "，", doIntegral, "，", model.RewardType }.Aggregate(string.Concat);
                    integral.IntegralAffect = model.IntegralAffect;
                    integral.SourceId = model.Id;
                    integral.IntegralSource = source;//积分来源--奖惩
                    // The Integral row is submitted on its own, before the balance update, which
                    // has a separate SubmitChange.
                    factory.Repository.Save(integral);
                    factory.Repository.SubmitChange();

                    // This lookup goes through data-authorization code 6060101, unlike the plain
                    // archive lookup in RewardDelete.
                    var ea = factory.Create<EmployeeArchive>(true, new DataAuthAdapterMetaData(6060101L)).Where(e => e.Id == model.EmployeeId).FirstOrDefault();
                    t = 0;
                    // Parses the nullable number through its text form; RewardNumber 5 with effect
                    // -1 turns a null balance into -5.
                    if (int.TryParse(model.RewardNumber.ToString(), out t))
                    {
                        if (model.IntegralAffect == IntegralAffect正向)
                        {
                            // A null balance counts as 0 before the amount is applied.
                            ea.Integral = (ea.Integral ?? 0) + t;
                        }
                        else if (model.IntegralAffect == IntegralAffect负向)
                        {
                            ea.Integral = (ea.Integral ?? 0) - t;
                        }
                    }
                    factory.Repository.Update(ea);
                    factory.Repository.SubmitChange();
                    #endregion end 积分处理
                }
            }
            return ToJson(flag, flag ? "添加项目记录成功" : "您没有添加奖惩权限");
        }
#endregion


    }
}
