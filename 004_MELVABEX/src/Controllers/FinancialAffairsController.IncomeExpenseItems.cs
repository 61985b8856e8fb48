/*
 * Serves income and expense projects as JSON for the list, dropdown, add, edit and detail actions.
 * Projects form a tree: each row holds a parent id and a Parents path, the comma-joined ids from
 * its top ancestor down to itself, which the add action builds and the dropdown sorts by. Ids 0
 * and 1 act as two synthetic roots, expense and income, that the list adds in memory and the add
 * action turns back into a null parent. Add and edit check a permission code first, and return any
 * exception message as a false result.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class FinancialAffairsController : BaseController
    {
        /// <summary>
        /// 查看收支项目列表
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">行数</param>
        /// <param name="type">0：支出，1：收入</param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看收支项目列表")]
        public ActionResult ProjectList(ICBCRMQueryFactory factory, MemberShip memberShip,int? type,string keyword, int pageIndex = 1, int pageSize = 20)
        {
            #region 取出符合条件的数据
            // The query is filtered by data permissions under code 7040101, in the same code
            // family as the add, edit and delete checks below.
            var query = factory.Query<Project>(true,new DataAuthAdapterMetaData(7040101L));
            query = query.Where(t => t.InRecycleBin == false);
            if (!string.IsNullOrEmpty(keyword))
            {
                query = query.Where(t => t.Name.Contains(keyword));
            }
            

            // The query runs here so the two synthetic roots can be added to an in-memory list;
            // they are not database rows.
            var list = query.ToList();
            // Each root's Type equals its id, so the type filter below keeps the root that matches
            // the requested type.
            Project b = new Project();
            b.Id = 0;
            b.Name = "支出";
            b.Type = 0;
            b.Parent = null;
            b.Parents = "";
            Project c = new Project();
            c.Id = 1;
            c.Name = "收入";
            c.Type = 1;
            c.Parent = null;
            c.Parents = "";


            list.Insert(0, b);
            list.Insert(1, c);
            #endregion

            // Filtering after the roots are added drops the other root too; for example, type=1
            // keeps the income root and the income projects only.
            if (type != null)
            {
                list = list.Where(t => t.Type == type).ToList();
            }
            #region 数据排序

            // The second OrderBy becomes the main key, and because LINQ ordering is stable the
            // earlier name order stays within each Type group.
            list = list.OrderBy(t => t.Name).OrderBy(t=>t.Type).ToList();
            #endregion 数据排序
            // HasAuthorize with AuthCheckBehavior.Return is used as a boolean here, so the client
            // gets a flag for each of the three actions alongside the rows.
            var result = new
            {
                ADD = memberShip.HasAuthorize(7040102L,0,AuthCheckBehavior.Return),
                EDIT = memberShip.HasAuthorize(7040103L,0,AuthCheckBehavior.Return),
                DELETE = memberShip.HasAuthorize(7040104L,0,AuthCheckBehavior.Return),
                rows = list
            };

            return ToJson(true, message: "", data: result);
        }


        /// <summary>
        /// 查看收支项目列表
        /// </summary>
        /// <param name="type">0：支出，1：收入</param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        public ActionResult PorjectDrodonwn(ICBCRMQueryFactory factory, int? type)
        {
            // A null Hide counts as visible.
            var list = factory.Create<Project>()
                .Where(t => t.InRecycleBin == false && (t.Hide == false || t.Hide == null));
                
            if (type != null)
            {
                list = list.Where(t => t.Type == type);
            }
            // Sorting by the Parents path puts each parent before its children, because a child's
            // path starts with its parent's path; the comparison is by string, so "10" sorts
            // before "2".
            var list1 = list.OrderBy(t => t.Parents).ToList();
            return ToJson(true, message: "", data: list1);
        }

        /// <summary>
        /// 新增收支项目
        /// </summary>
        /// <param name="model">收支项目信息</param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增收支项目")]
        public ActionResult ProjectAdd(ICBCRMQueryFactory factory, MemberShip memberShip, Project model)
        {
            if (!memberShip.HasAuthorize(7040102L, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, message: MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg);
            }
            try
            {

                // 0 and 1 are the synthetic roots from ProjectList, so choosing one stores the
                // project as top-level.
                if (model.Parent == 0 || model.Parent == 1)
                {
                    model.Parent = null;
                }
                if (model.Parent == null)
                {
                    // The first save gives the model its Id, which the path needs, so a second
                    // save is required; a new id 15 gets Parents "15".
                    model.SaveOrUpdate();
                    model.Parents = model.Id.ToString();
                    model.SaveOrUpdate();
                }
                else
                {
                    // A child with id 22 under a parent whose Parents is "15" gets "15,22"; if the
                    // parent is not found, Parents keeps the posted value.
                    var count = factory.Create<Project>().FirstOrDefault(t => t.Id == model.Parent);
                    model.SaveOrUpdate();
                    if (count != null)
                    {
                        model.Parents = count.Parents + "," + model.Id;
                    }
                    model.SaveOrUpdate();
                }

                return ToJson(true, message: "数据已成功保存");
            }
            catch (Exception e)
            {
                return ToJson(false, message: e.Message);
            }
        }

        /// <summary>
        /// 编辑收支项目
        /// </summary>
        /// <param name="model">收支项目信息</param>
        /// <returns></returns>
        [SysLogFilter("编辑收支项目")]
        [HttpPost]
        public ActionResult ProjectEdit(Project model, MemberShip memberShip, long id)
        {
            if (!memberShip.HasAuthorize(7040103L, 0, AuthCheckBehavior.Return))
            {
                return ToJson(false, message: MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg);
            }
            try
            {
                
                // Parents is not rebuilt on edit, so the path stays as it was posted.
                model.SaveOrUpdate();
                return ToJson(true, message: "收支项目保存成功");
            }
            catch (Exception e)
            {
                return ToJson(false, message: e.Message);
            }
        }


        /// <summary>
        /// 查看收支项目详情
        /// </summary>
        /// <param name="id">收支项目ID</param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get | HttpVerbs.Post)]
        [SysLogFilter("查看收支项目详情")]
        public ActionResult ProjectDetail(ICBCRMQueryFactory factory, long id)
        {

            #region 取出符合条件的数据

            // An unknown id still returns success, with null data.
            var model = factory.Create<Project>().FirstOrDefault(t => t.Id == id);
            #endregion


            //父项目
            if (model != null)
            {
                var p = model.Parent;
                if (p != 0)
                {
                    var par = factory.Create<Project>().FirstOrDefault(t => t.Id == model.Parent);
                    model.ParentProject = par;
                }
            }

            return ToJson(true, message: "", data: model);
        }
    }
}
