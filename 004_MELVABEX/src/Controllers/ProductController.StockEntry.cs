/*
 * Controller actions for warehouse stock entry. They count live storages of a type, build a JSON
 * tree of storage types with their storages, and create or delete opening-stock bills and create
 * or update purchase-receipt bills. Each write action checks permission and input, stamps every
 * posted line with the bill's type and storage id, then saves or updates the bill header before
 * adding the lines through AddList. The string that the page-init actions return also marks
 * success from AddList and Del, and any other string is passed back as the error. Responses go
 * through ToJson under the "calResult" key, or "datas" for the tree.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class ProductController : BaseController
    {
        /// <summary>
        /// 验证库存仓库是否存在
        /// </summary>
        /// <returns></returns>    
        public ActionResult ProductStorageCheckType(ICBCRMQueryFactory factory,long typeId)
        {
            // Only storages not in the recycle bin count, so a type holding only recycled storages
            // takes the false branch with a payload of 0.
            var m = factory.Create<Storage>().Where(f => f.TypeId == typeId && f.InRecycleBin == false).Count();
            if (m > 0)
            {
                return ToJson(true, "", "calResult", m);
            }
            else
            {
                return ToJson(false, "仓库下暂无产品", "calResult", 0);
            }
        }

        /// <summary>
        /// 查看仓库树形菜单json
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("查看仓库树形菜单")]
        public ActionResult ProductStorageGetTree(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            // A fixed dictionary id selects the storage-type entries, and ordering by Id fixes the
            // order of the top-level tree nodes.
            var type = factory.Create<DictionaryData>().Where(f => f.DictionaryId == 100112).OrderBy(f => f.Id).ToList();
            // All live storages are loaded in one query and then grouped per type in memory with
            // FindAll, instead of querying once per type.
            var models = factory.Create<Storage>().Where(f => f.InRecycleBin == false).ToList();

            var list = new List<object>();
            foreach (DictionaryData dd in type)
            {
                var dds = models.FindAll(f => f.TypeId == dd.Id);
                var data = new List<object>();
                // s collects the ids of only the storages the user is authorized for, each
                // followed by a comma, while every storage is still added to the children
                // regardless of authorization.
                string s = "";
                foreach (Storage model in dds)
                {
                    //新增子功能权限过滤
                    if (memberShip.HasAuthorize(0, model.Id))
                    {
                        s += model.Id + ",";
                    }
                    data.Add(new
                    {
                        id = model.Id,
                        text = model.Name,
                        state = "open",
                        iconCls = "icon-house"
                    });
                }
                // authorizeStorageIds drops the trailing comma: authorized ids 3 and 7 build
                // "3,7," and become "3,7", and with no authorized storage it is an empty string.
                list.Add(new
                {
                    id = dd.Id,
                    text = dd.Data,
                    memo = dd.Sort,
                    typeId = dd.DictionaryId,
                    state = "open",
                    iconCls = "icon-chart",
                    parentId = dd.ParentId,
                    type = dd.Type,
                    authorizeStorageIds = s.Length > 1 ? s.Substring(0, s.Length - 1) : "",
                    forPutStorage = true,
                    children = data
                });
            }
            return ToJson(true, "", "datas", list);
        }
        /// <summary>
        /// 初始化期初库存页
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("期初库存录入")]
        public ActionResult ProductStorageInit()
        {
            return ToJson(true, "正在初始化...", "calResult");
        }

        /// <summary>
        /// 新增期初库存
        /// </summary>
        /// <returns></returns>        
        [SysLogFilter("新增期初库存")]
        public ActionResult ProductStorageInitAdd(ICBCRMQueryFactory factory, MemberShip memberShip, StorageOutAndInBill model, List<StorageOutAndIn> list)
        {
            //验证
            if (!memberShip.HasAuthorize(5062000L))
            {
                // The checks run in order: permission, then storage, then date, and the first
                // failing one returns its message.
                return ToJson(false, "你没有相关操作权限", "calResult");
            }
            if (model.StorageId <= 0)
            {
                return ToJson(false, "请选择入库仓库", "calResult");
            }
            // A DateTime left unset has the default value DateTime.MinValue, so this catches a
            // missing entry date.
            if (model.ActionTime.Equals(DateTime.MinValue))
            {
                return ToJson(false, "请填入库日期", "calResult");
            }
            // Every line gets the opening-stock type and the bill's storage id, and the loop below
            // assigns the same values again.
            list.ForEach(
                delegate(StorageOutAndIn m) { m.Type = "期初库存";m.StorageId=model.StorageId; }
            );
            string type = "期初库存";
            foreach (StorageOutAndIn ss in list)
            {
                ss.Type = type;
                ss.StorageId = model.StorageId;
            }
            var currentUser = memberShip.Current;//当前登录用户
            model.Type = type;
            model.Direction = 0;//0放1出
            // The bill number is generated with its prefix before Save, so the stored header
            // carries it.
            model.BillNo = model.GetBillNo("KCKJ");
            // The header is saved before the lines so that AddList can attach them to an existing
            // bill.
            model.Save();
            var msg = model.AddList(list);
            // AddList signals success by returning the same string as the init actions, and any
            // other string is an error message for the user.
            if (msg != "正在初始化...")
            {
                model.Del();//不成功则删除刚插入的数据 
                return ToJson(false, msg, "calResult");
            }
            return ToJson(true, "操作成功", "calResult");
        }

        /// <summary>
        /// 删除期初库存
        /// </summary>
        /// <returns></returns>        
        public ActionResult ProductStorageInitDel(ICBCRMQueryFactory factory, MemberShip memberShip, long id)
        {
            // Only live opening-stock bills match, so a wrong id, a bill of another type and a
            // recycled bill all get the same permission message.
            StorageOutAndInBill model = factory.Create<StorageOutAndInBill>().Where(f => f.Id == id && f.Type == "期初库存" && f.InRecycleBin == false).FirstOrDefault();
            if (model == null)
            {
                return ToJson(false, "你没有相关操作权限", "calResult");
            }
            if (!memberShip.HasAuthorize(5062004L))
            {
                return ToJson(false, "你没有相关操作权限", "calResult");
            }
            // The repository is set from the factory before Del on this loaded bill, while the add
            // actions call Del on the posted model without setting it.
            model.SetRepository(factory.NRepository);
            var msg = (string)model.Del();
            // Success is the same marker string, and on success a fixed delete message replaces it
            // in the response.
            var s = msg.Equals("正在初始化...");
            return ToJson(s, s ? "删除成功" : msg, "calResult");
        }
        /// <summary>
        /// 查看库存状况
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("查看库存状况")]
        public ActionResult ProductStorageList()
        {
            return ToJson(true, "正在初始化...", "calResult");
        }

        /// <summary>
        /// 初始化采购入库页
        /// </summary>
        /// <returns></returns>
        [SysLogFilter("采购入库录入")]
        public ActionResult PurchasePutStorageInit()
        {
            return ToJson(true, "正在初始化...", "calResult");
        }

        /// <summary>
        /// 新增采购入库
        /// </summary>
        /// <returns></returns>        
        [SysLogFilter("新增采购入库")]
        public ActionResult PurchasePutStorageAdd(ICBCRMQueryFactory factory, MemberShip memberShip, StorageOutAndInBill model, List<StorageOutAndIn> list)
        {
            string type = "采购入库";
            //验证
            if (!memberShip.HasAuthorize(5054002L))
            {
                return ToJson(false, "你没有相关操作权限", "calResult");
            }
            if (model.ActionTime.Equals(DateTime.MinValue))
            {
                return ToJson(false, "请填入库日期", "calResult");
            }
            list.ForEach(
                delegate(StorageOutAndIn m) { m.Type = "采购入库"; m.StorageId = model.StorageId; }
            );
            // Of the actions here, only this one sets ActionBy from the logged-in user.
            var currentUser = memberShip.Current;//当前登录用户
            model.Type = type;
            model.Direction = 0;//0放1出
            model.ActionBy = currentUser;
            model.Save();
            var msg = model.AddList(list);
            if (msg != "正在初始化...")
            {
                model.Del();//不成功则删除刚插入的数据 
                return ToJson(false, msg, "calResult");
            }

            return ToJson(true, "操作成功", "calResult");
        }

        /// <summary>
        /// 修改采购入库
        /// </summary>
        /// <returns></returns>        
        [SysLogFilter("更新采购入库")]
        public ActionResult PurchasePutStorageUpdate(ICBCRMQueryFactory factory, MemberShip memberShip, StorageOutAndInBill model, List<StorageOutAndIn> list)
        {
            //验证
            if (!memberShip.HasAuthorize(5054002L))
            {
                return ToJson(false, "你没有相关操作权限", "calResult");
            }
            string type = "采购入库";
            var billId = model.Id;
            // The posted Id must belong to a live purchase-receipt bill, which keeps this action
            // from updating bills of another type, and a mismatch returns the permission message.
            var exists = factory.Create<StorageOutAndInBill>().Where(f => f.Id == billId && f.Type == type && f.InRecycleBin == false).Count();
            if (exists <= 0)
            {
                return ToJson(false, "你没有相关操作权限", "calResult");
            }
            if (model.ActionTime.Equals(DateTime.MinValue))
            {
                return ToJson(false, "请填入库日期", "calResult");
            }
            // Unlike the add actions, the update requires at least one line, because the old lines
            // are deleted before the posted ones are added.
            if (list == null || list.Count == 0)
            {
                return ToJson(false, "请选择产品", "calResult");
            }
            list.ForEach(
                delegate(StorageOutAndIn m) { m.Type = "采购入库"; m.StorageId = model.StorageId; }
            );
            model.Type = type;
            model.Direction = 0;//0放1出
            // The header is updated before the old lines are removed and the new ones added.
            model.Update();
            // The existing lines are dropped and replaced by the posted list.
            model.DelBill();//删除之前的产品明细
            var msg = model.AddList(list);
            // This failure branch returns the message without calling Del, so the updated header
            // stays in place.
            if (msg != "正在初始化...")
            {
                return ToJson(false, msg, "calResult");
            }

            return ToJson(true, "操作成功", "calResult");
        }


    }
}
