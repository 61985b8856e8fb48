/*
 * Serves JSON endpoints for book categories and book records: listing, counting, adding, editing
 * and soft-deleting. Each write action first checks a numeric permission through HasAuthorize. It
 * then passes the bound entity to InitCreate or InitUpdate, which take a query factory from
 * MELVABEXAppContext and submit the change at once. Deletes set InRecycleBin and save through
 * InitUpdate, and the category list filters those rows out. Every action answers through ToJson
 * with a flag, a message key, a status string and a payload.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using System.Collections.Generic;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models;

namespace MELVABEX.Controllers
{
    public partial class OfficeController : BaseController
    {
        /// <summary>
        /// Maps dictionary keys to the ids that getDicts takes; BooksGetDict looks up BOOKTYPE2,
        /// and a missing key would throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, long> booksDids = new Dictionary<string, long>() {
            {"BOOKTYPE",1286},
            {"BOOKUNIT",1287},
            {"BOOKPOSITION",1288},
            {"BOOKTYPE2",1289},
            {"GONGWENLEIXING",2183},
            {"GONGWENMANJI",2184},
            {"GONGWENBANLITIANXIANXIANG",2185}
            
        };
        public ActionResult BooksType(ICBCRMQueryFactory factory, MemberShip user, long id = 0)
        {
            // The query is deferred until ToList, it excludes recycled categories, eagerly fetches
            // ParentId and sorts by Sort.
            IQueryable<BookType> model = factory.Create<BookType>().Where(n => n.InRecycleBin == false).Fetch(n => n.ParentId).OrderBy(n => n.Sort);
            List<BookType> list;
            // An id of zero or less returns all categories; a positive id narrows the result to
            // matching rows but keeps the list shape, so an unknown id gives an empty list with a
            // true flag.
            if (id <= 0)
            {
                 list = model.ToList();
            }
            else
            {
                model = model.Where(n => n.Id == id);
                list = model.ToList<BookType>();
            }
            return ToJson(true, "", "success", list);
        }

        [HttpPost]
        [SysLogFilter("新增书籍分类")]
        public ActionResult BooksTypeAdd(BookType model, MemberShip memberShip)
        {
            // A failed permission check returns a false flag but still reports the status
            // "success".
            if (!memberShip.HasAuthorize(4053005, 0))
            {
                return ToJson(false, "tip_noAuth", "success", model.Id);
            }
            var _ret = validInput(model);
            // validInput returns either an error message or the success text, and success is
            // detected by substring, so error messages must never contain that text.
            if (!_ret.Contains("成功"))
            {
                return ToJson(false, _ret, "success",null);
            }
            InitCreate(model, memberShip);
            return ToJson(true, "tip_addSuccess", "success", model.Id);
        }

        [SysLogFilter("编辑书籍分类")]
        [HttpPost]
        public ActionResult BooksTypeUpdate(BookType model, long id, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(4053005, 0))
            {
                return ToJson(false, "tip_noAuth", "success", model.Id);
            }
            var _ret = validInput(model);
            if (!_ret.Contains("成功"))
            {
                return ToJson(false, _ret, "success",null);
            }
            InitUpdate(model);
            return ToJson(true, "tip_modifySuccess", "success", model.Id);
        }

        private string validInput(BookType model)
        {
            // Whitespace-only names are rejected as empty.
            if (model.BookName == null || model.BookName.Trim() == "")
            {
                return "分类名称不能为空";
            }
            // Only the presence of Sort is checked here; its value is not compared.
            if (!model.Sort.HasValue)
            {
                return "序号必须大于0";
            }
            return "成功";
        }

        [SysLogFilter("删除书籍分类")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult BooksTypeDelete(BookType model, long id, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(4053005, 0))
            {
                return ToJson(false, "tip_noAuth", "success",null);
            }
            // Soft delete: the flag is saved through InitUpdate, and BooksType then stops listing
            // the category.
            model.InRecycleBin = true;
            InitUpdate(model);
            return ToJson(true, "tip_delSuccess", "success", null);
        }

        public ActionResult BooksGetCountByType(ICBCRMQueryFactory factory, long id)
        {
            var sum = 0;
            // An id of zero or less returns SUM 0 without querying; the count has no InRecycleBin
            // filter.
            if (id > 0)
            {
                var model = factory.Create<Books>().Where(n => n.TypeId == id);
                sum = model.Count();
            }
            return ToJson(true, "", "success", new { SUM = sum });
        }

        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult BooksGetDict(ICBCRMQueryFactory factory)
        {
            // The dictionary rows are wrapped under RECORDS.
            var model = new { RECORDS = getDicts(factory, booksDids["BOOKTYPE2"]) };
            return ToJson(true, "", "success",model);
        }

        [HttpPost]
        [SysLogFilter("新增书籍")]
        public ActionResult BooksAdd(MemberShip user, Books model)
        {
            if (!user.HasAuthorize(4053002, 0))
            {
                return ToJson(false, "tip_noAuth", "success",null);
            }
            // Any client values for these fields are overwritten: BuyCount 5 gives
            // InventoryQuantity 5 and BorrowCount 0.
            model.InventoryQuantity = model.BuyCount;
            model.BorrowCount = 0;
            InitCreate(model, user);
            // Id and AddTime are read after InitCreate, so the reply carries the values the entity
            // holds after saving.
            return ToJson(true, "tip_addSuccess", "success", new { ID = model.Id, ADDTIME = model.AddTime });
        }

        [SysLogFilter("编辑书籍")]
        [HttpPost]
        public ActionResult BooksUpdate(MemberShip user, ICBCRMQueryFactory factory, Books model, long id)
        {
            // Each book operation has its own code: 4053002 for add, 4053003 for edit and 4053004
            // for delete.
            if (!user.HasAuthorize(4053003, 0))
            {
                return ToJson(false, "tip_noAuth", "success",null);
            }
            // Unlike add, this path does not recalculate the inventory fields before writing.
            InitUpdate(model);
            return ToJson(true, "tip_modifySuccess", "success", null);
        }

        [SysLogFilter("删除书籍")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult BooksDel(MemberShip user, Books model, long id)
        {
            if (!user.HasAuthorize(4053004, 0))
            {
                return ToJson(false, "tip_noAuth", "success",null);
            }
            // Books are soft-deleted the same way as categories.
            model.InRecycleBin = true;
            InitUpdate(model);
            return ToJson(true, "tip_delSuccess", "success", null);
        }

        /// <summary>
        /// 保存新记录：记下新增人与时间
        /// </summary>
        private void InitCreate(Basic<long> model, MemberShip memberShip)
        {
            // Each helper takes its own factory from the app context instead of the one passed to
            // the actions, so every call submits separately.
            var factory = MELVABEXAppContext.GetQueryFactory();
            // AddTime uses the server's local clock.
            model.AddBy = memberShip.Current;
            model.AddTime = DateTime.Now;
            factory.Repository.Save(model);
            factory.Repository.SubmitChange();
        }

        /// <summary>
        /// No audit fields are set on update.
        /// </summary>
        private void InitUpdate(Basic<long> model)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Update(model);
            factory.Repository.SubmitChange();
        }

        /// <summary>
        /// This removes the row through the repository, unlike the soft deletes above.
        /// </summary>
        private void Delete(Basic<long> model)
        {
            var factory = MELVABEXAppContext.GetQueryFactory();
            factory.Repository.Delete(model);
            factory.Repository.SubmitChange();
        }
    }
}
