using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Linq.Expressions;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Transform;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 办公
    /// </summary>
    public partial class OfficeController : BaseController
    {
        #region 物品领用

        /// <summary>
        /// 查看领用历史列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="billNo"></param>
        /// <param name="name"></param>
        /// <param name="addBy"></param>
        /// <param name="type"></param>
        /// <param name="usesTime1"></param>
        /// <param name="usesTime2"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("查看领用历史列表")]
        public ActionResult GoodsUses(MemberShip user, ICBCRMQueryFactory factory, string billNo, string name, string addBy, string type, DateTime? usesTime1, DateTime? usesTime2, int page = 1, int limit = 20)
        {
            // An unauthorised user gets a JSON failure rather than an HTTP error, so the client
            // must check the success flag.
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "", null, null);
            }

            // The base query is created with data-auth metadata for the goods client, so every
            // filter below narrows rows the user is already allowed to see.
            IQueryable<GoodsUses> list = factory.Create<GoodsUses>(true, new DataAuthAdapterMetaData(0, "AddBy.Id", ""));
            // An empty or null filter string means no filter. Only non-empty values add a Where
            // clause.
            if (billNo != null && billNo != "")
            { list = list.Where(m => m.BillNo == billNo); }

            if (name != null && name != "")
            { list = list.Where(m => m.Name.Contains(name)); }

            if (type != null && type != "")
            { int t = int.Parse(type); list = list.Where(m => m.Type == t); }

            if (addBy != null && addBy != "")
            { list = list.Where(m => m.AddBy.FullName.Contains(addBy)); }

            // The date bounds are inclusive on both ends. A usesTime2 given without a time part
            // excludes later times on that day.
            if (usesTime1 != null)
            { list = list.Where(m => m.UsesTime.Value >= usesTime1.Value); }

            if (usesTime2 != null)
            { list = list.Where(m => m.UsesTime.Value <= usesTime2.Value); }

            

            // Newest records come first by Id, and the order is fixed before paging so that page
            // boundaries stay stable.
            var pager = list.OrderByDescending(m => m.Id).ToPagers(page, limit);
            return ToJson(true, "", "", pager, ret => ParseAddByAction(ret));
        }

        /// <summary>
        /// 查看我的领用
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="addTime1"></param>
        /// <param name="addTime2"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("查看我的领用")]
        public ActionResult GoodsMyUses(MemberShip user, ICBCRMQueryFactory factory, string name, string type, DateTime? addTime1, DateTime? addTime2, int page = 1, int limit = 20)
        {
            // The own view filters on the current user's full name through a Contains match, so it
            // also returns slips from users whose names contain this one.
            return GoodsUses(user, factory, "", name, user.Current.FullName, type, addTime1, addTime2, page, limit);
        }

        

        /// <summary>
        /// 查看领用单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="billNo"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("查看领用单")]
        public ActionResult GoodsUsesView(MemberShip user, ICBCRMQueryFactory factory, string billNo, int limit = 500)
        {
            // A single slip is fetched through the list query with one page of up to 500 rows. A
            // bill number with more lines than limit is cut off.
            return GoodsUses(user, factory, billNo, null, null, null, null, null, 1, limit);
        }

      

       

        private string validGoodsUses(ICBCRMQueryFactory factory, List<GoodsUses> list)
        {
            // Success is reported by returning the text "null", as validFixedAssets does.
            string result = "null";
            //1、是否有选择物品
            if (list.Count == 0)
            {
                return "请选择您要领用的物品";
            }

            return result;
        }

        #endregion


        #region 固定资产

        /// <summary>
        /// 查看我的资产
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="assetsNo"></param>
        /// <param name="name"></param>
        /// <param name="selectType"></param>
        /// <param name="precise"></param>
        /// <param name="bigtypeId"></param>
        /// <param name="typeId"></param>
        /// <param name="state"></param>
        /// <param name="billDate1"></param>
        /// <param name="billDate2"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("查看我的资产")]
        public ActionResult FixedAssetsMy(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, string selectType, bool? precise, long? bigtypeId, long? typeId, int? state, DateTime? billDate1, DateTime? billDate2, int page = 1, int limit = 20)
        {
            // The own-asset view passes the current user's Id as the owner filter. The init and
            // select views pass null so that no owner filter applies.
            return FixedAssets(user, factory, assetsNo, name, selectType, precise, bigtypeId, typeId, state, user.Current.Id, billDate1, billDate2, page, limit);
        }

        /// <summary>
        /// 查看固定资产初始化
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="assetsNo"></param>
        /// <param name="name"></param>
        /// <param name="selectType"></param>
        /// <param name="precise"></param>
        /// <param name="bigtypeId"></param>
        /// <param name="typeId"></param>
        /// <param name="state"></param>
        /// <param name="billDate1"></param>
        /// <param name="billDate2"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("查看固定资产初始化")]
        public ActionResult FixedAssetsInit(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, string selectType, bool? precise, long? bigtypeId, long? typeId, int? state, DateTime? billDate1, DateTime? billDate2, int page = 1, int limit = 20)
        {
            return FixedAssets(user, factory, assetsNo, name, selectType, precise, bigtypeId, typeId, state, null, billDate1, billDate2, page, limit);
        }

        /// <summary>
        /// 固定资产选择操作
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="assetsNo"></param>
        /// <param name="name"></param>
        /// <param name="selectType"></param>
        /// <param name="precise"></param>
        /// <param name="bigtypeId"></param>
        /// <param name="typeId"></param>
        /// <param name="state"></param>
        /// <param name="billDate1"></param>
        /// <param name="billDate2"></param>
        /// <param name="page"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        [SysLogFilter("固定资产选择操作")]
        public ActionResult FixedAssetsSelect(MemberShip user, ICBCRMQueryFactory factory, string assetsNo, string name, string selectType, bool? precise, long? bigtypeId, long? typeId, int? state, DateTime? billDate1, DateTime? billDate2, int page = 1, int limit = 20)
        {
            return FixedAssets(user, factory, assetsNo, name, selectType, precise, bigtypeId, typeId, state, null, billDate1, billDate2, page, limit);
        }

        /// <summary>
        /// 新增固定资产
        /// </summary>
        /// <param name="user"></param>
        /// <param name="factory"></param>
        /// <param name="model"></param>
        /// <param name="clist"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增固定资产")]
        public ActionResult FixedAssetsAdd(MemberShip user, ICBCRMQueryFactory factory, FixedAssets model, List<FixedAssetsConfig> clist)
        {
            if (!user.HasAuthorize(0, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "", null, null);
            }

            string valid = validFixedAssets(factory, model);
            // validFixedAssets signals success by returning the text "null". Any other string is an
            // error message and goes back to the caller as it stands.
            if (valid != "null")
            {
                return ToJson(false, valid, "", null, null);
            }

            // The duplicate check uses a query created with false and no data-auth metadata, so an
            // asset number already held under any scope blocks the add. Two requests with the same
            // number arriving together can both pass this count before either saves.
            int count = factory.Create<FixedAssets>(false, null).Where(m => m.AssetsNo == model.AssetsNo).Count();
            if (count > 0)
            {
                return ToJson(false, "资产编号已存在，不可重新添加", "", null, null);
            }

            //新增固定资产信息
            model.NetWorth = model.BillMoney;
            // Residual value is the purchase amount times a percentage rate, so a rate of 5 on a
            // BillMoney of 20000 gives 1000. The division by 100 runs after the multiplication, so
            // the rate is taken as a whole percentage, not a fraction.
            model.ResidualValue = (model.BillMoney * model.ResidualValueRate) / 100;
            // The asset must be saved before its config lines, because SaveConfig runs after Save
            // and reads the saved model.
            model.Save();

            model.SaveConfig(clist, user.Current);

            return ToJson(true, "", "", new { id = model.Id, AddTime = model.AddTime }, null);
        }

        #endregion

    }
}
