/*
 * Keeps a points entry and an employee's running points total in step with an edited
 * reward/penalty record. RewardUpdate first checks a permission. It then finds the points entry
 * tied to the record (source "n", SourceId equal to the record id) and either rewrites it, deletes
 * it or creates one, moving the employee's total by the signed difference. countIntegral turns a
 * value and its "y" flag into a signed number and returns new minus old. The record itself is
 * saved last, and the JSON result reports whether the permission check passed.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using NHibernate.Linq;
using System.Web.Mvc;
using System.Data;
using System.Data.OleDb;
using System.Web;
using NHibernate.Criterion;
using Brivenex.QDF.Core;
using Brivenex.QDF.LinqToHqlProvider;
using System.Runtime.CompilerServices;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人力资源主管控制器（人力资源模块(HR)/人力资源模块管理员(HRAdmin)/奖惩入库）
    /// </summary>
    public partial class HRController : BaseController
    {



        #region 奖惩记录
        
        #region 奖惩记录更新

        /// <summary>
        /// 奖惩记录更新，同步积分记录和员工积分
        /// </summary>
        /// <param name="model">编辑的数据模型字段</param>
        /// <param name="factory">ORM工厂类</param>
        /// <param name="id">唯一标识的记录的key</param>
        /// <param name="memberShip">权限管理类的对象</param>
        /// <returns>更新结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [ValidateInput(false)]
        [IgnoreValidateFilter]
        [SysLogFilter("编辑奖惩记录")]
        public ActionResult RewardUpdate(ICBCRMQueryFactory factory, Reward model, MemberShip memberShip, long id)
        {
            // Without this permission nothing is read or written, and the method still returns a
            // JSON result carrying false and a refusal message.
            bool a = memberShip.HasAuthorize(6060103, 0, AuthCheckBehavior.Return);
            string source = "n";
            if (a)
            {
            // FirstOrDefault takes the first matching entry. A null result sends control to the
            // create branch below, but only when RewardNumber is set.
            Integral integral = factory.Create<Integral>(true, new DataAuthAdapterMetaData(6060101, "DataAuth", "")).Where(p => p.SourceId == model.Id && p.IntegralSource == source).FirstOrDefault();
            if (integral != null)
            {
                int i = 0;
                if (model.RewardNumber != null)
                {
                    // The delta is computed before the entry is overwritten, because it needs the
                    // old value and old flag. Example: old 5 flagged "y" (-5) and new 3 with an
                    // empty flag (+3) give 8.
                    i = countIntegral(integral.IntegralNumber, model.RewardNumber, integral.InRewardName, model.InRewardName);
                    integral.IntegralNumber = model.RewardNumber;
                    // Remark becomes "n|name|flag|content", where flag is "y" when InRewardName is
                    // empty and "n" otherwise.
                    string e = (model.InRewardName == "" ? "y" : "n");
                    integral.Remark = string.Concat(new string[] { source, "|", model.EmployeeName, "|", e, "|", model.RewardContent });
                    integral.InRewardName = model.InRewardName;
                    integral.SourceId = model.Id;
                    factory.Repository.Update(integral);
                }
                else
                {
                    // Clearing RewardNumber removes the points entry, so the delta is zero minus
                    // the old signed value. The stored old flag gives the old value its sign.
                    i = countIntegral(integral.IntegralNumber, 0, integral.InRewardName, model.InRewardName);
                    // This is the same query as above, so it fetches the entry already held in
                    // integral.
                    Integral oldIntegral = factory.Create<Integral>(true, new DataAuthAdapterMetaData(6060101, "DataAuth", "")).Where(p => p.SourceId == model.Id && p.IntegralSource == "n").FirstOrDefault();
                    factory.Repository.Delete(oldIntegral);
                    factory.Repository.SubmitChange();
                }
                EmployeeArchive employee = factory.Create<EmployeeArchive>(true, new DataAuthAdapterMetaData(6060101, "DataAuth", "")).Where(p => p.Id == model.EmployeeId).FirstOrDefault();
                if (employee != null)
                {
                    // A null total counts as 0. This update is committed only by the SubmitChange
                    // at the end of the method.
                    employee.Integral = (employee.Integral ?? 0) + i;
                    factory.Repository.Update(employee);
                }
            }
            else if (model.RewardNumber != null)
            {
                Integral newIntegral = new Integral();
                newIntegral.EmployeeCode = model.EmployeeCode;
                newIntegral.AddTime = model.AddTime;
                newIntegral.EmployeeName = model.EmployeeName;
                newIntegral.EmployeeId = model.EmployeeId;
                newIntegral.GroupId = model.GroupId;
                newIntegral.DepartmentId = model.DepartmentId;
                newIntegral.IntegralNumber = model.RewardNumber;
                string e = (model.InRewardName == "" ? "y" : "n");
                newIntegral.Remark = string.Concat(new string[] { source, "|", model.EmployeeName, "|", e, "|", model.RewardContent });
                newIntegral.InRewardName = model.InRewardName;
                newIntegral.SourceId = model.Id;
                newIntegral.IntegralSource = "n";
                factory.Repository.Save(newIntegral);
                // Committed before the employee lookup, so the new entry is stored even if no
                // employee matches.
                factory.Repository.SubmitChange();
                EmployeeArchive employee = factory.Create<EmployeeArchive>(true, new DataAuthAdapterMetaData(6060101, "DataAuth", "")).Where(p => p.Id == model.EmployeeId).FirstOrDefault();
                if (employee != null)
                {
                    int n = 0;
                    // Only an empty flag adds and only "y" subtracts, so any other flag leaves the
                    // total unchanged. countIntegral, by contrast, treats every non-"y" flag as
                    // positive.
                    if (int.TryParse(model.RewardNumber.ToString(), out n))
                    {
                        if (model.InRewardName == "")
                        {
                            employee.Integral = (employee.Integral ?? 0) + n;
                        }
                        else if (model.InRewardName == "y")
                        {
                            employee.Integral = (employee.Integral ?? 0) - n;
                        }
                    }
                    factory.Repository.Update(employee);
                }
                factory.Repository.SubmitChange();
            }
            // The edited record is saved in every permitted path, after the points changes.
            factory.Repository.Update(model);
            factory.Repository.SubmitChange();
            }
            return ToJson(a, a ? "更新成功" : "您没有权限进行操作", "");
        }
       
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ValidateInput(false)]
        [SysLogFilter("计算积分")]
        [HttpPost]
        public int countIntegral (int? oldNumder, int? newNumder, string oldInRewardName, string newInRewardName)
        {
            // Example: old 4 with "y" becomes -4, and new 4 with an empty flag stays 4, so the
            // result is 8.
            if (oldInRewardName=="y")
            {
                oldNumder = -oldNumder;
            }
            newNumder = (newInRewardName == "y") ? -newNumder : newNumder;
            // If either number is null here, .Value throws InvalidOperationException. RewardUpdate
            // passes 0 as the new value when the entry is removed.
            int f = (newNumder - oldNumder).Value;
            return f;
        }

        /// <summary>
        /// Returns the default view with no model.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Integral()
        {
            return View();
        }
        #endregion
        #endregion
    }

}
