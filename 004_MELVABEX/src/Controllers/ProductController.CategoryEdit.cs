/*
 * Serves product categories to the client as JSON. The sublist action reads categories that are
 * not in the recycle bin through a data-authorized query and returns them with the caller's
 * delete, update and read permission flags. The add and update actions check a permission first,
 * turn any parent id of 1 or below into no parent, then persist the model. Descendant-id lookups
 * are handed to a new Category instance that works on the factory's repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 产品管理控制器，负责产品分类的增删改查。
    /// 建立时间：2013-02-26
    /// </summary>
    public partial class ProductController : BaseController
    {
        #region 分类，返回JSON格式数据
        
        /// <summary>
        /// 读取下一级分类信息列表
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="curr"></param>
        /// <param name="id">分类ID（大于等于0）</param>
        /// <returns></returns>
        [SysLogFilter("查看产品分类子列表")]
        [HttpGet]
        public ActionResult CategorySublist(ICBCRMQueryFactory factory, MemberShip curr, long id = 0)
        {
            // The query carries data-authorization metadata keyed on the CreateUser field, so rows
            // are limited by that filter before the conditions below are added.
            var q = factory.Query<Category>(true, new DataAuthAdapterMetaData(5030000, "CreateUser", ""));
            q = q.Where(a => a.InRecycleBin == false);
            List<Category> plist;
            if (id > 0)
            {
                // A positive id returns the category itself together with its direct children, not
                // deeper descendants, ordered by parent id and then by Sort.
                q = q.Where(p => p.Id == id || p.Parent.Id == id);
                plist = q.OrderBy(f => f.Parent.Id).ThenBy(f => f.Sort).ToList();
            }
            else
            {
                // With no id, top-level rows are those with no parent, a parent id of 0, or a
                // parent pointing back to themselves.
                q = q.Where(p => p.Parent == null || p.Parent.Id == 0 || p.Parent.Id == p.Id);
                plist = q.OrderBy(f => f.Sort).ToList();
            }
            // The three permission results are sent back as flags beside the list so the client
            // can decide which actions to offer.
            var ishasauthpd = curr.HasAuthorize(5020002, 0, AuthCheckBehavior.Return);
            var ishasauthpu = curr.HasAuthorize(5020003, 0, AuthCheckBehavior.Return);
            var ishasauthpr = curr.HasAuthorize(5020004, 0, AuthCheckBehavior.Return);
            var auth = new { IsDelAuth = ishasauthpd, IsUpdateAuth = ishasauthpu, IsReadAuth = ishasauthpr };
            var dataList = new { Auth = auth, DataList = plist };
            // The callback gives ToJson a step that calls SetDataAuth on the controller while the
            // response is built.
            return ToJson(true, "", "", dataList, controllerName =>
                {
                    controllerName.SetDataAuth(5010000, 5020004, -1);
                });
        }

        #endregion

        #region 增删改查操作--增，返回MVC JSON格式数据

        /// <summary>
        /// 增操作
        /// </summary>
        /// <param name="model">实体</param>
        /// <param name="memberShip"></param>
        [HttpPost]
        [SysLogFilter("新增产品分类")]
        public ActionResult CategoryAdd(Category model,MemberShip memberShip)
        {
            // Without permission the action returns a failed result and the model is never saved.
            if (!memberShip.HasAuthorize(5030002, 0, AuthCheckBehavior.Return))
                return ToJson(false, "权限不允许，请确退后再试", "", model.Id, null);
            // A parent id of 1, 0 or below becomes a root category, so 1 becomes null while 2 is
            // kept. Both ParentId and Parent are cleared so that neither one still points at the
            // old parent.
            if (model.ParentId != null && model.ParentId <= 1)
            {
                model.ParentId = null;
                model.Parent = null;
            }
            model.Save(null);
            return ToJson(true, "", "", model.Id, null);
        }

        #endregion

        #region 增删改查操作--改，返回MVC JSON格式数据

        /// <summary>
        /// 改操作
        /// </summary>
        /// <param name="model">实体</param>
        /// <param name="id">id</param>
        /// <param name="memberShip"></param>
        [SysLogFilter("编辑产品分类")]
        [HttpPost]
        public ActionResult CategoryUpdate(Category model, long id, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(5030003, 0, AuthCheckBehavior.Return))
                return ToJson(false, "权限不允许，请确退后再试", "", model.Id, null);
            // Uses the same rule as the add action, so an update can also move a category to the
            // root.
            if (model.ParentId != null && model.ParentId <= 1)
            {
                model.ParentId = null;
                model.Parent = null;
            }
            model.Update();
            return ToJson(true, "", "", model.Id, null);
        }

        #endregion

        /// <summary>
        /// 获取某分类的所有子孙分类的ID（不包含自身）
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        private List<long> GetCategorySubIds(ICBCRMQueryFactory factory, long categoryId)
        {
            // The new Category is created only to call its lookup method, and the factory's
            // repository does the actual lookup.
            var cat = new Category();
            return cat.GetCategorySubIds(factory.NRepository, categoryId);
        }

        /// <summary>
        /// 获取某分类的所有子孙分类的ID（不包含自身）
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult GetSubIds(ICBCRMQueryFactory factory, long categoryId)
        {
            var cat = new Category();
            var list = cat.GetCategorySubIds(factory.NRepository, categoryId);
            // The id list is sent back as the data, and SetInfoAuth is applied through the
            // callback.
            return ToJson(true, "", "", list, controllerName =>
                {
                    controllerName.SetInfoAuth(5020000, 5020001);
                });
        }
    }
}
