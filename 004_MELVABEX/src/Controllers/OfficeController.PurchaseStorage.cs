/*
 * Handles the purchasing side of office goods management: it creates purchase requests, reads and
 * saves the purchase configuration, and lists stock-in records. GoodsPurchaseAdd checks access and
 * the request rows, then builds a per-day bill number from the latest stored bill for that date.
 * It stamps every row with that number and with initial statuses, then saves the rows and the
 * purchase module's BillNum record in one SubmitChange. GoodsPurchaseConfigGet creates and saves a
 * default configuration when none exists, so a read returns a record. GoodsStorageView is
 * GoodsStorage narrowed to one bill number on one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Web.Mvc;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Brivenex.QDF.Core;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;

using NPOI.SS.UserModel;
using Newtonsoft.Json.Linq;


namespace MELVABEX.Controllers
{
    /// <summary>
    /// 行政管理 - 物品管理 - 采购
    /// </summary>
    public partial class OfficeController : BaseController
    {
        /**************  申请单操作相关 点击这里开始  ******************/
        /// <summary>
        /// 新增采购申请
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="list"></param>
        /// <param name="AddTime"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        [SysLogFilter("新增采购申请", 0)]
        public ActionResult GoodsPurchaseAdd(MemberShip user, ICBCRMQueryFactory factory, List<GoodsPurchase> list, DateTime AddTime, string ReMark)
        {
            // HasAuthorize returns false rather than throwing, and the action then replies with a
            // failure JSON carrying NOAUTHMESSAGE.
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }

            //验证
            string result = validGoodsPurchase(factory, list);
            // An empty string means the rows passed; any other value is the message sent back, and
            // nothing is saved.
            if (result != "")
                return ToJson(false, result, "", null, null);

            // A missing AddTime arrives as DateTime.MinValue, so the request falls back to the
            // current time.
            if (AddTime== DateTime.MinValue)
                AddTime = DateTime.Now;

            DateTime d = AddTime;

            // Year, month and day are taken out separately so the query below can compare stored
            // times by calendar day, ignoring the time of day.
            int y = d.Year;
            int m = d.Month;
            int day = d.Day;

            //规则： YYYYMMDD+001/002 
            string BillNo = y + m.ToString("00") + day.ToString("00");
            var query = factory.Create<GoodsPurchase>(false, null);
            // Finds the purchase row with the highest bill number among rows added on the same
            // day; ordering is by the BillNo string, so numbers of equal length compare
            // numerically.
            var parent1 = query.Where(res => res.AddTime.Value.Year == y && res.AddTime.Value.Month == m && res.AddTime.Value.Day == day)
                .OrderByDescending(res => res.BillNo)
                .FirstOrDefault();
            int x;
            if (parent1 == null)
            {
                BillNo += "001";
            }
            else
            {
                // Removing the date prefix leaves the sequence part: a stored number ending in 007
                // yields 7, which becomes 8 and is written back as 008; a null number becomes
                // empty and fails to parse.
                string r = parent1.BillNo ?? "";
                r = r.Replace(BillNo, "");
                if (!int.TryParse(r, out x))
                {
                    // When the stored number has an unexpected shape, the request stops here
                    // rather than guess the next number.
                    return ToJson(false, "编号不合法，" + parent1.BillNo, "", null, null);
                }
                else
                {
                    x++;
                    // The format pads to at least three digits; past 999 the suffix simply has
                    // four.
                    BillNo = BillNo + x.ToString("000");
                }
            }

            getDicts(factory, goodsDids[DictUtil.goodsPurchaseStatus]);


            // All rows of one request share one bill number and one operator, and each starts as a
            // generated request that is not stocked in and not approved.
            list.ForEach(res => {
                res.BillNo = BillNo;//编号

                res.OperatorUserid = user.Current.Id;//交办人
                res.Operator = user.Current.UserName;

                res.Status1 = "0";
                res.StatusText1 = "生成采购申请";
                res.Status2 = "0";
                res.StatusText2 = "未入库";

                res.Status = "0";
                res.StatusText = "未审批";
 
            });
            // The bill's rows are stored under the bill's date, which the next number is taken from.
            list.ForEach(res => { res.AddTime = AddTime; factory.Repository.Save(res); });
            // The number is the purchase module's (1) current bill, the one SaveGoodsPurchase puts its rows under.
            var billNum = factory.Create<BillNum>(false, null).Where(b => b.ModuleID == 1).FirstOrDefault() ?? new BillNum { ModuleID = 1 };
            // Whether found or newly created, the record now holds the new number; SubmitChange
            // then commits it together with the rows saved above.
            billNum.Value = BillNo;
            factory.Repository.SaveOrUpdate(billNum);
            factory.Repository.SubmitChange();

            return ToJson(true, "采购申请成功！", "", null, null);
        }
        /**************  申请单操作相关 点击这里结束  ******************/



        /**************  采购相关表格的操作 点击这里开始  ******************/

        /// <summary>
        /// 保存采购配置
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("保存采购配置", 0)]
        public ActionResult GoodsPurchaseConfigSave(MemberShip user, ICBCRMQueryFactory factory, GoodsPurchaseConfig model, long id)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }
            model.AddBy = user.Current;
            model.AddTime = DateTime.Now;
            // The id argument, not the model, decides the path: zero or below inserts a new
            // configuration, and anything else updates the bound model.
            if (id <= 0)
            {
                model.Save(null);
            }
            else
            {
                model.Update();
            }

            return ToJson(true, "操作成功", "", null, null);
        }

        /// <summary>
        /// 查询采购配置
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GoodsPurchaseConfigGet(MemberShip user, ICBCRMQueryFactory factory)
        {
            GoodsPurchaseConfig model=null;

            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }
            // Only the first configuration row is read, so the configuration is treated as a
            // single record.
            model = factory.Create<GoodsPurchaseConfig>(false, null)
                .FirstOrDefault();

            if (model == null)
            {
                model = new GoodsPurchaseConfig();
                model.InRecycleBin = false;
                model.IsLocked = false;
                model.AddBy = user.Current;
                model.AddTime = DateTime.Now;
                // The new entity gets a repository before Save persists it; saving it here means
                // later reads find this default instead of creating another.
                model.Repository = factory.NRepository;
                model.Save(null);
            }
            return ToJson(true, "", "", new { model }, n => { });
        }
        /**************  采购相关表格的操作 点击这里结束  ******************/




        /// <summary>
        /// 查询采购入库单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="billNo"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="addTime1"></param>
        /// <param name="addTime2"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看采购入库列表", 0)]
        public ActionResult GoodsStorage(MemberShip user, ICBCRMQueryFactory factory, string billNo,
            string name, string type, DateTime? addTime1, DateTime? addTime2,
            int page = 1, int limit = 20)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, NOAUTHMESSAGE, "", null, null);
            }
            // The query is built with a data-authorization adapter on the creator column before
            // any of the optional filters below are added.
            var query = factory.Create<GoodsStorage>(true, new DataAuthAdapterMetaData(0, "创建人", ""));

            // Each filter is added only when its argument is given; the bill number must match
            // exactly, while name matches as a substring.
            if (billNo != null && billNo != "")
            {
                query = query.Where(res => res.BillNo == billNo);
            }
            if (name != null && name != "")
            {
                query = query.Where(res => res.Name.Contains(name));
            }
            if (type != null && type != "")
            {
                // int.Parse throws on a non-numeric type value instead of skipping the filter.
                int typeValue = int.Parse(type); query = query.Where(res => res.Type == typeValue);
            }
            if (addTime1 != null)
            {
                // Both date bounds are inclusive and may be used alone or together.
                query = query.Where(res => res.AddTime.Value >= addTime1.Value);
            }
            if (addTime2 != null)
            {
                query = query.Where(res => res.AddTime.Value <= addTime2.Value);
            }
            // Newest rows come first by Id, and then page and limit pick the slice that is
            // returned.
            IPagers<GoodsStorage> li = query.OrderByDescending(res => res.Id)
                                    .ToPagers(page, limit);

            return ToJson(true, "", "", li, result => { });
        }

        /// <summary>
        /// 查看采购入库单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="billNo"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看采购入库单", 0)]
        [HttpPost]
        public ActionResult GoodsStorageView(MemberShip user, ICBCRMQueryFactory factory, string billNo, int limit = 500)
        {
            // Only the bill number is passed on, so up to limit rows of that bill come back on
            // page 1.
            return GoodsStorage(user, factory, billNo, null, null, null, null, 1, limit);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private string validGoodsPurchase(ICBCRMQueryFactory factory, List<GoodsPurchase> list)
        {
            // A null list and an empty list get the same message; an empty string means the list
            // is valid.
            if (list == null || list.Count == 0)
                return "没有添加采购申请明细";
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string validGoodsStorage(ICBCRMQueryFactory factory, List<GoodsStorage> list)
        {
            // Returns an empty string when the list has rows, which is the value its callers test
            // against.
            string result = "";
            if (list.Count == 0)
                return "没有添加采购入库明细";
            return result;
        }
    }

}
