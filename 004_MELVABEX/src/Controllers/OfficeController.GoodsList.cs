/*
 * Controller actions for a goods catalogue: a filtered, paged list, dictionary lookups, and adding
 * or editing goods. Each public action except GoodsGetDict first checks its own permission code
 * with user.HasAuthorize and returns a JSON failure when access is denied. Queries only consider
 * goods whose InRecycleBin is false. Add and update both run validGoods, then reject a GoodsNo
 * already held by another such item, before passing the model to InitCreate or InitUpdate.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Runtime.CompilerServices;

using Brivenex.QDF.Core.Collections;

using NHibernate;
using NHibernate.Linq;
using Brivenex.QDF.Core;

using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Dictionary keys and ids for getDicts: GoodsList passes the whole map, while GoodsGetDict
        /// passes only the id stored under "计算机".
        /// </summary>
        private Dictionary<string, long> goodsDids = new Dictionary<string, long>() { {"计算机", 1290}, {DictUtil.goodsPurchaseStatus, 1292} };

        /// <summary>
        /// 设置图书借阅状态
        /// </summary>
        /// <param name="bmodel"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void setBorrowState(BooksBorrow bmodel)
        {
            #region 根据在库以及借阅总量进行状态修改
            // The branches are checked in order, so any positive NotReturnCount gives 2. For
            // example, NotReturnCount 0 and BorrowTotalCount 3 gives 1, and both at 0 gives 0. If
            // NotReturnCount is 0 and BorrowTotalCount is negative, no branch matches and State
            // keeps its previous value.
            if (bmodel.NotReturnCount > 0)
            {
                bmodel.State = 2;
            }
            else if (bmodel.NotReturnCount < bmodel.BorrowTotalCount)
            {
                bmodel.State = 1;
            }
            else if (bmodel.NotReturnCount == bmodel.BorrowTotalCount)
            {
                bmodel.State = 0;
            }
            #endregion
        }

        /// <summary>
        /// 查看物品列表
        /// </summary>
        /// <param name="user">当前用户</param>
        /// <param name="factory">查询器工厂</param>
        /// <param name="page">当前页码</param>
        /// <param name="limit">分页大小</param>
        /// <param name="name">名称</param>
        /// <param name="goodsNo">商品编号</param>
        /// <param name="inventory">库存</param>
        /// <param name="typeId">类型ID</param>
        /// <returns>查看物品列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("查看物品维护列表", 0)]
        public ActionResult GoodsList(MemberShip user, ICBCRMQueryFactory factory, string name, string goodsNo, string inventory, long? typeId, int page = 1, int limit = 20)
        {
            // 检查权限
            if (!user.HasAuthorize(4051000L, 0L, AuthCheckBehavior.Return))
                return ToJson(false, "权限不足");

            // 查询
            var goodsQ = factory.Create<Goods>(true, new DataAuthAdapterMetaData(4051000L));

            // 范围查询
            var queryX = goodsQ.Where(x => x.InRecycleBin == false);

            #region 查询条件
            // 名称
            if (name != null && name != "")
            {
                // Name is matched as a substring, while goodsNo below must match exactly. A null
                // or empty argument adds no filter.
                queryX = queryX.Where(x => x.Name.Contains(name));
            }

            // 商品编号
            if (goodsNo != null && goodsNo != "")
            {
                queryX = queryX.Where(x => x.GoodsNo == goodsNo);
            }

            // 类型ID
            if (typeId != null)
            {
                // A null typeId leaves every type in the result.
                queryX = queryX.Where(x => x.TypeId == typeId);
            }

            // 库存
            if (inventory == "有库存")
            {
                // Only the exact strings "有库存" and "无库存" filter stock. Any other value, including
                // null, returns goods at every stock level.
                queryX = queryX.Where(x => x.InventoryQuantity > 0);
            }
            if (inventory == "无库存")
            {
                // The "无库存" filter uses <= 0, so negative quantities also count as out of stock.
                queryX = queryX.Where(x =>x.InventoryQuantity <= 0);
            }
            #endregion

            // Sorting by Id descending gives the pager a fixed order, so items do not shift
            // between pages.
            var queryy = queryX.OrderByDescending(x => x.Id);


            // The page and limit defaults are 1 and 20 when the request omits them.
            var pagers = queryy.ToPagers(page, limit);

            foreach(var model in pagers.Source)
            {
                // LastNumber is filled only for items on the returned page, copied from their
                // current stock.
                model.LastNumber = model.InventoryQuantity;
            }

            var ack = new
            {
                dicts = getDicts(factory, goodsDids)
            };
            return ToJson(true, "", "", new { pagers = pagers, dicts = ack.dicts });
        }

        
     
        /// <summary>
        /// 获取物品字典
        /// </summary>
        /// <param name="factory">查询器工厂</param>
        /// <returns>获取物品字典</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult GoodsGetDict(ICBCRMQueryFactory factory)
        {
            var ack = new
            {
                dicts = getDicts(factory, goodsDids["计算机"])
            };
            return ToJson(true, "", "", ack);
        }
        
        /// <summary>
        /// 增加物品
        /// </summary>
        /// <param name="user">当前用户</param>
        /// <param name="factory">查询器工厂</param>
        /// <param name="model">New 模型</param>
        /// <returns>增加物品</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("新增物品", 0)]
        [HttpPost]
        public ActionResult GoodsAdd(MemberShip user, ICBCRMQueryFactory factory, Goods model)
        {

            // 检查权限
            if (!user.HasAuthorize(4051001L, 0L, AuthCheckBehavior.Return))
                return ToJson(false, "权限不足");

            string error;
            // validGoods returns "ok" when the model passes. Any other value is sent back as the
            // error message.
            error = validGoods(model);
            if (error != "ok")
            {
                return ToJson(false, error);
            }


            var query = factory.Create<Goods>();
            // Goods in the recycle bin are excluded, so a code used only by a recycled item can be
            // taken by a new one.
            var total = query.Where(x => x.InRecycleBin == false && x.GoodsNo == model.GoodsNo).Count();
            if (total > 0)
            {
                return ToJson(false, "物品编码已存在");
            }

            // New goods always start with zero stock, whatever quantity was submitted.
            model.InventoryQuantity = 0;
            InitCreate(model, user);


            // Id and AddTime are read after InitCreate, which is expected to have set them on the
            // model.
            return ToJson(true, "添加成功", "", new
            {
                id = model.Id,
                addTime = model.AddTime
            });
        }

        /// <summary>
        /// 编辑物品
        /// </summary>
        /// <param name="user">当前用户</param>
        /// <param name="factory">查询器工厂</param>
        /// <param name="model">New 模型</param>
        /// <param name="id">编辑物品Id </param>
        /// <returns>编辑物品</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("编辑物品", 0)]
        [HttpPost]
        public ActionResult GoodsUpdate(MemberShip user, ICBCRMQueryFactory factory, Goods model, long id)
        {

            // 检查权限
            if (!user.HasAuthorize(4051002L, 0L, AuthCheckBehavior.Return))
                return ToJson(false, "权限不足");

            string error;
            error = validGoods(model);
            if (error != "ok")
            {
                return ToJson(false, error);
            }

            var query = factory.Create<Goods>();
            // Excluding the edited item's own id lets an update keep its existing code without
            // being flagged as a duplicate.
            var total = query.Where(x => x.InRecycleBin == false && x.Id != id && x.GoodsNo == model.GoodsNo).Count();
            if (total > 0)
            {
                return ToJson(false, "物品编码已存在");
            }

            // Here id only serves the duplicate check above, and InitUpdate receives only the
            // bound model.
            InitUpdate(model);


            return ToJson(true, "修改成功");
        }
    }
}
