/*
 * Serves the office asset screens: filtered, paged lists of fixed assets and of their use, return,
 * repair and scrap slips, plus monthly depreciation, asset editing with net-worth recalculation,
 * validation and per-asset detail lists. Every public action, directly or through SlipList, checks
 * the user's authorization first and returns a failure JSON when it is denied. List queries start
 * from rows not in the recycle bin, add one condition for each supplied parameter, order by
 * descending Id, page with ToPagers and serialize through ToJson with parser callbacks.
 * FixedAssetsUpdate relies on validFixedAssets returning the literal string "null" on success
 * before it recomputes values and replaces the asset's config rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Dynamic;
using MELVABEX.Models.Entity;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using NHibernate;
using System.Runtime.Remoting.Messaging;
using Brivenex.QDF.Core;
using MELVABEX.Utils;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Management;
using Ionic.Zip;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Handed to ToJson as the result parser in FixedAssetsViewList; being static, one value is
        /// shared by every controller instance.
        /// </summary>
        private static Action<SysActionResult> fixedAssetsViewListParser;

        /// <summary>
        /// 固定资产列表：台账、财务、我的资产等视图共用的查询
        /// </summary>
        [SysLogFilter("查看固定资产列表", 0)]
        public ActionResult FixedAssets(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, string selectType, bool? precise, long? bigtypeId, long? typeId, int? state, long? usesById, DateTime? billDate1, DateTime? billDate2, int page = 1, int limit = 20)
        {
            // A denied user gets the failure JSON and no query is built.
            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有该操作权限！", "");
            }
            // Recycle-bin assets are left out of every view built on this query.
            var query = factory.Create<FixedAssets>().Where(a => a.InRecycleBin == false);
            // precise asks for the exact number or name; otherwise both match by part.
            if (!string.IsNullOrEmpty(assetsNo))
                query = precise == true ? query.Where(a => a.AssetsNo == assetsNo) : query.Where(a => a.AssetsNo.Contains(assetsNo));
            if (!string.IsNullOrEmpty(name))
                query = precise == true ? query.Where(a => a.Name == name) : query.Where(a => a.Name.Contains(name));
            // typeId matches the asset's own type and bigtypeId its parent type; when both are
            // given, both conditions must hold.
            if (typeId.HasValue)
                query = query.Where(a => a.Type.Id == typeId);
            if (bigtypeId.HasValue)
                query = query.Where(a => a.Type.Parent.Id == bigtypeId);
            if (state.HasValue)
                query = query.Where(a => a.State == state);
            if (usesById.HasValue)
                query = query.Where(a => a.UsesBy.Id == usesById);
            // Both date bounds are inclusive, and either can be left out for an open-ended range.
            if (billDate1.HasValue)
                query = query.Where(a => a.EntryTime >= billDate1);
            if (billDate2.HasValue)
                query = query.Where(a => a.EntryTime <= billDate2);
            // Newest Id first, so a new asset appears at the top of page 1; page and limit default
            // to 1 and 20.
            var pagers = query.OrderByDescending(a => a.Id).ToPagers(page, limit);
            // The callback attaches the asset parsers for this user to shape the serialized page.
            return ToJson(true, "", "", pagers, ret => AttachAssetsParsers(ret, user));
        }

        /// <summary>
        /// 资产领用单列表：单号精确，资产名称、编号、领用人及其部门按部分匹配
        /// </summary>
        [SysLogFilter("查看资产领用单列表", 0)]
        public ActionResult FixedAssetsUses(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name, string assetsNo, string addBy, string addByGroup, long? typeId, long? bigtypeId, int? state, DateTime? addTime1, DateTime? addTime2, int page = 1, int limit = 20)
        {
            return SlipList<FixedAssetsUses>(user, factory, billNo, name, assetsNo, addBy, addByGroup, typeId, bigtypeId, state, addTime1, addTime2, page, limit);
        }

        /// <summary>A slip list of uses, returns or repairs, by the same conditions.</summary>
        private ActionResult SlipList<T>(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name, string assetsNo, string addBy, string addByGroup, long? typeId, long? bigtypeId, int? state, DateTime? addTime1, DateTime? addTime2, int page, int limit) where T : FixedAssetsSlip
        {
            // Shared by the use, return and repair lists, so the authorization rule and every
            // filter below apply to all three slip types at once.
            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
                return ToJson(false, "没有该操作权限！", "");
            var query = factory.Create<T>().Where(a => a.InRecycleBin == false);
            // The bill number has to match exactly, while the name, number and person filters
            // below match any substring.
            if (!string.IsNullOrEmpty(billNo)) query = query.Where(a => a.BillNo == billNo);
            if (!string.IsNullOrEmpty(name)) query = query.Where(a => a.Assets.Name.Contains(name));
            if (!string.IsNullOrEmpty(assetsNo)) query = query.Where(a => a.Assets.AssetsNo.Contains(assetsNo));
            if (!string.IsNullOrEmpty(addBy)) query = query.Where(a => a.AddBy.Name.Contains(addBy));
            // addByGroup filters on the name of the creator's group, not on an id.
            if (!string.IsNullOrEmpty(addByGroup)) query = query.Where(a => a.AddBy.Group.Name.Contains(addByGroup));
            if (typeId.HasValue) query = query.Where(a => a.Assets.Type.Id == typeId);
            if (bigtypeId.HasValue) query = query.Where(a => a.Assets.Type.Parent.Id == bigtypeId);
            if (state.HasValue) query = query.Where(a => a.State == state);
            if (addTime1.HasValue) query = query.Where(a => a.AddTime >= addTime1);
            if (addTime2.HasValue) query = query.Where(a => a.AddTime <= addTime2);
            // ParseNoAddByAction is applied before the asset parsers on each returned page.
            return ToJson(true, "", "", query.OrderByDescending(a => a.Id).ToPagers(page, limit), ret => { ParseNoAddByAction(ret); AttachAssetsParsers(ret, user); });
        }

        /// <summary>
        /// 资产归还单列表：与领用单同样的条件
        /// </summary>
        [SysLogFilter("查看资产归还单列表", 0)]
        public ActionResult FixedAssetsReturn(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name, string assetsNo, string addBy, string addByGroup, long? typeId, long? bigtypeId, int? state, DateTime? addTime1, DateTime? addTime2, int page = 1, int limit = 20)
        {
            return SlipList<FixedAssetsReturn>(user, factory, billNo, name, assetsNo, addBy, addByGroup, typeId, bigtypeId, state, addTime1, addTime2, page, limit);
        }

        /// <summary>
        /// 资产报修单列表：与领用单同样的条件
        /// </summary>
        [SysLogFilter("查看资产报修单列表", 0)]
        public ActionResult FixedAssetsRepairs(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name, string assetsNo, string addBy, string addByGroup, long? typeId, long? bigtypeId, int? state, DateTime? addTime1, DateTime? addTime2, int page = 1, int limit = 20)
        {
            return SlipList<FixedAssetsRepairs>(user, factory, billNo, name, assetsNo, addBy, addByGroup, typeId, bigtypeId, state, addTime1, addTime2, page, limit);
        }

        /// <summary>
        /// 资产报废单列表：单号精确，资产名称、编号按部分匹配，可按部门、状态、添加时间过滤
        /// </summary>
        [SysLogFilter("查看资产报废单列表", 0)]
        public ActionResult FixedAssetsScrap(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name, string assetsNo, long? deptId, int? state, DateTime? addTime1, DateTime? addTime2, int page = 1, int limit = 20)
        {
            // Scrap slips filter by a department id instead of the creator name and group used by
            // SlipList.
            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
                return ToJson(false, "没有该操作权限！", "");
            var query = factory.Create<FixedAssetsScrap>().Where(a => a.InRecycleBin == false);
            if (!string.IsNullOrEmpty(billNo)) query = query.Where(a => a.BillNo == billNo);
            if (!string.IsNullOrEmpty(name)) query = query.Where(a => a.Assets.Name.Contains(name));
            if (!string.IsNullOrEmpty(assetsNo)) query = query.Where(a => a.Assets.AssetsNo.Contains(assetsNo));
            if (deptId.HasValue) query = query.Where(a => a.Dept.Id == deptId);
            if (state.HasValue) query = query.Where(a => a.State == state);
            if (addTime1.HasValue) query = query.Where(a => a.AddTime >= addTime1);
            if (addTime2.HasValue) query = query.Where(a => a.AddTime <= addTime2);
            // Besides the two slip parsers, only Id and Name of Group objects are made visible,
            // which covers the slip's department.
            return ToJson(true, "", "", query.OrderByDescending(a => a.Id).ToPagers(page, limit), ret => { ParseNoAddByAction(ret); AttachAssetsParsers(ret, user); ret.Visible<Group>(p => p.Id, p => p.Name); });
        }

        /// <summary>
        /// 按月折旧所选资产：每月折旧额 = 原值 * (1 - 残值率%) / 折旧年限 / 12；该月已折旧或未到折旧起始月的资产跳过
        /// </summary>
        private void fixedAssetsDepreciationAdd(User addBy, ICBCRMQueryFactory factory, List<long> ids, int year, int month)
        {
            // A null or empty id list returns before any query is run.
            if (ids == null || ids.Count == 0) return;
            // Depreciation is keyed by the first day of the month; month must be 1 to 12 or the
            // DateTime constructor throws.
            var curMonth = new DateTime(year, month, 1);
            // Assets that already have a record for this month are collected so that a repeated
            // call adds no second charge or net-worth reduction.
            var done = factory.Create<FixedAssetsDepreciation>().Where(d => d.Assets.Id.In(ids) && d.CurMonth == curMonth).ToList().Select(d => d.Assets.Id).ToList();
            foreach (var m in factory.Create<FixedAssets>().Where(a => a.Id.In(ids)).ToList())
            {
                if (done.Contains(m.Id)) continue;
                // Each asset must have BillMoney, ResidualValueRate and DepreciationPeriod set,
                // since .Value throws on null. Example: bill 12000, rate 5, period 5 gives 12000 *
                // 0.95 / 5 / 12 = 190.
                decimal dpvalue = m.BillMoney.Value * (1 - m.ResidualValueRate.Value / 100) / m.DepreciationPeriod.Value / 12;
                // Calendar months from the depreciation start to the target month, days ignored.
                // Example: start 2023-03, target 2023-05 gives 2; a target before the start gives
                // a negative number and is skipped.
                int n = (year - m.DepreciationStart.Value.Year) * 12 + (month - m.DepreciationStart.Value.Month);
                if (n < 0) continue;
                // The month the depreciation starts counts as the first month.
                n = n + 1;
                // Totals come from the month count. Example: n = 3 at 190 a month gives TotalValue
                // 570 and CurNetWorth 12000 - 570 = 11430.
                var model = new FixedAssetsDepreciation { Assets = m, AddBy = addBy, AddTime = DateTime.Now, TotalMonth = n, StartMonth = new DateTime(m.DepreciationStart.Value.Year, m.DepreciationStart.Value.Month, 1), CurMonth = curMonth, DepreciationValue = dpvalue, TotalValue = n * dpvalue, CurNetWorth = m.BillMoney - n * dpvalue };
                model.Save();
                // The stored net worth drops by one month's charge per call; the check against
                // done is what keeps this to once per month.
                m.NetWorth = m.NetWorth - dpvalue;
                m.Update();
            }
        }

        /// <summary>
        /// Post only; the edited asset is bound from the form, and clist carries its replacement
        /// config rows.
        /// </summary>
        [HttpPost, SysLogFilter("编辑固定资产", 0)]
        public ActionResult FixedAssetsUpdate(MemberShip user, ICBCRMQueryFactory factory, FixedAssets model, long id, List<FixedAssetsConfig> clist)
        {
            decimal dayMonery, depMonery;
            int systemMonth;
            List<FixedAssetsConfig> cloist;

            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有该操作权限！", "");
            }

            // The validator reports every missing field together as one comma-joined message, or
            // "null" when nothing is missing.
            string msg = validFixedAssets(factory, model);

            if (msg != "null")
            {
                return ToJson(false, msg, "");
            }
            else
            {
                // The asset number must be unique among other assets; this count skips only the
                // asset being edited, so recycle-bin assets still claim their numbers.
                int cout = factory.Create<FixedAssets>().Count(a => a.Id != id && a.AssetsNo == model.AssetsNo);
                if (cout > 0)
                {
                    return ToJson(false, "该资产编号已存在,请重新设置资产编号", "");
                }
                // BillMoney is not covered by the validator, so it is checked here before the
                // arithmetic below uses .Value.
                if (!model.BillMoney.HasValue)
                {
                    return ToJson(false, "账面金额不能为空", "");
                }
                // The validator has already rejected a null period, so .Value is safe here; zero
                // is rejected to avoid dividing by it.
                if (model.DepreciationPeriod.Value == 0)
                {
                    return ToJson(false, "折旧期间不能为0", "");
                }
                // ResidualValueRate is a percentage. Example: bill 12000 at rate 5 gives 600.
                model.ResidualValue = model.BillMoney * model.ResidualValueRate / 100;
                // Whole calendar months between the depreciation start and now, ignoring days.
                // Example: start 2020-11, now 2023-02 gives 3*12 + (2 - 11) = 27. A start in the
                // future gives a negative count, which is floored at zero below.
                systemMonth = DateTime.Now.Year - model.DepreciationStart.Value.Year;
                systemMonth *= 12;
                systemMonth += DateTime.Now.Month - model.DepreciationStart.Value.Month;
                // Monthly charge is (bill money - residual value) / DepreciationPeriod / 12, so
                // the period is taken in years even though the validator's note says months.
                // Example: bill 12000, residual 600, period 5 gives 11400 / 5 / 12 = 190 per
                // month. A period of zero is rejected above.
                dayMonery = (model.BillMoney.Value - model.ResidualValue.Value) / model.DepreciationPeriod.Value / 12;//每月折旧费用
                // The months are kept between zero and the depreciation period, so net worth stays
                // between the residual value and the bill money.
                depMonery = dayMonery * Math.Max(0m, Math.Min((decimal)systemMonth, (decimal)model.DepreciationPeriod.Value * 12));
                // Continuing the examples above: 27 months at 190 gives 5130, so net worth is
                // 12000 - 5130 = 6870.
                model.NetWorth = model.BillMoney - depMonery;
                // The asset is saved before its config rows are replaced, so a failure while
                // replacing them leaves the asset already updated.
                model.Update();
            }

            // Old config rows are found by the id parameter and deleted one at a time before
            // SaveConfig writes clist with the current user.
            cloist = factory.Create<FixedAssetsConfig>().Where(a => a.AssetsId == id).ToList();
            cloist.ForEach(fs =>
            {
                fs.Delete();
            });
            model.SaveConfig(clist, user.Current);
            return ToJson(true, "保存成功", "");
        }
        /// <summary>
        /// 固定资产效验
        /// </summary>
        /// <returns></returns>
        private string validFixedAssets(ICBCRMQueryFactory factory, FixedAssets model)
        {
            // The literal text "null" is the success sentinel that FixedAssetsUpdate compares
            // against.
            var msg = "null";
            List<string> msgList = new List<string>();
            var depreciationStart = model.DepreciationStart;//折旧开始期限
            var residualValueRate = model.ResidualValueRate;//折残值率
            var depreciationPeriod = model.DepreciationPeriod;//折旧期间（月）
            // All checks run without returning early, so the user sees every missing field at
            // once.
            if (model.Type == null)
            {
                msgList.Add("资产类型不能为空");
            }
            if (model.AssetsNo == null || model.AssetsNo == "")
            {
                msgList.Add("资产编号不能为空");
            }
            if (model.Name == null || model.Name == "")
            {
                msgList.Add("名称不能为空");
            }
            if (!depreciationStart.HasValue)
            {
                msgList.Add("折旧起始期限是不能为空");
            }
            if (!residualValueRate.HasValue)
            {
                msgList.Add("折残值率不能为空");
            }
            if (!depreciationPeriod.HasValue)
            {
                msgList.Add("折旧期间不能为空");
            }
            // Messages are joined with commas in the order the checks ran, e.g. "资产编号不能为空,名称不能为空".
            if (msgList.Count > 0)
            {
                msg = string.Join(",", msgList);
                return msg;

            }
            return msg;
        }
        /// <summary>
        /// 查询固定资产单条数据（首先要做的事情）
        /// </summary>
        /// <param name="assetsId"></param>
        /// <returns></returns>
        public ActionResult FixedAssetsViewList(MemberShip user, ICBCRMQueryFactory factory, long assetsId)
        {

            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有该操作权限！", "");
            }

            IQueryable<FixedAssetsConfig> cl = null;
            IQueryable<FixedAssetsFlow> fs = null;
            IQueryable<FixedAssetsDepreciation> dd = null;

            // Config rows are matched on the scalar AssetsId, while flows and depreciation records
            // are matched through their Assets reference.
            cl = factory.Create<FixedAssetsConfig>().Where(a => a.AssetsId == assetsId);

            fs = factory.Create<FixedAssetsFlow>().Where(a => a.Assets.Id == assetsId);

            dd = factory.Create<FixedAssetsDepreciation>().Where(a => a.Assets.Id == assetsId);

            // All three lists go out in one object under fixed property names, and "null" is sent
            // as the message text.
            return ToJson(true, "null", "", new
            {
                FixedAssetsConfigList = cl,
                FixedAssetsFlowList = fs,
                FixedAssetsDepreciationList = dd
            }, fixedAssetsViewListParser);

        }
        /// <summary>
        /// 查询固定资产类型名称
        /// </summary>
        /// <param name="assetsId"></param>
        /// <returns></returns>
        public ActionResult FixedAssetsConfigList(MemberShip user, ICBCRMQueryFactory factory, long assetsId)
        {

            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有该操作权限！", "");
            }
            IQueryable<FixedAssetsConfig> q = factory.Create<FixedAssetsConfig>().Where(a => a.AssetsId == assetsId);
            // Unlike FixedAssetsViewList, no parser is passed, so the config rows are serialized
            // as ToJson does by default.
            return ToJson(true, "null", "", new { FixedAssetsConfigList = q });

        }
        /// <summary>
        /// 固定资产报表
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        [SysLogFilter("查看固定资产报表", 0)]
        public ActionResult FixedAssetsReport(MemberShip user)
        {
            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
            {

                return ToJson(false, "没有该操作权限！", "");
            }
            // The report action only checks authorization and returns an empty success result.
            return ToJson(true, "", "");
        }
        /// <summary>
        /// 固定资产台账
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("查看固定资产台账", 0)]
        public ActionResult FixedAssetsAccount(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, bool? precise, long? bigtypeId, long? typeId, int? state, DateTime? billDate1, DateTime? billDate2, int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize(behavior: AuthCheckBehavior.Return))
            {
                return ToJson(false, "没有该操作权限！", "");
            }
            // The ledger reuses the asset list with selectType and usesById set to null;
            // FixedAssets repeats the authorization check.
            return FixedAssets(user, factory, assetsNo, name, null, precise, bigtypeId, typeId, state, null, billDate1, billDate2, page, limit);
        }
    }
}
