/*
 * Handles HR actions for personnel transfers and staff communication records. Each POST action
 * checks a numeric permission code with memberShip.HasAuthorize, and only when it passes does it
 * call the bound model's own Update, Save or MoveToRecycleBin. Every POST action answers through
 * ToJson with the same success flag and fixed message. Editing a transfer also copies the new
 * department and post onto the matching User and EmployeeArchive records through the query
 * factory, committing each one separately. Reward only renders its view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Spring.Data.NHibernate;
using NHibernate.Criterion;
using NHibernate;
using System.Linq.Expressions;
using System.IO;
using Common.Logging;
using MELVABEX.Models;
using System.Data.SqlClient;
using System.Transactions;
using System.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Web.UI.WebControls;
using Brivenex.QDF.LinqToHqlProvider;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 人事管理
    /// </summary>
    public partial class HRController : BaseController
    {
        #region 人员调动
        /// <summary>
        /// 编辑人员调动
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter("编辑人员调动")]
        [HttpPost]
        public ActionResult PostChangeUpdate(ICBCRMQueryFactory factory, PostChange model, MemberShip memberShip, Int64 id)
        {
            // Permission code 6050303 gates the edit. A denied caller still gets a JSON reply,
            // with success false and nothing written.
            bool success = memberShip.HasAuthorize(6050303L, 0L, AuthCheckBehavior.Return);

            if (success)
            {
                // The transfer record is saved first, so it stays changed even when no user or
                // archive record is found below.
                model.Update();

                //修改休假管理组,因为现在一个人只有一个组，直接修改新组和职位就可以了
                User user = factory.Create<User>().Where(p => p.Id == model.EmployeeId).FirstOrDefault();
                // If no user matches model.EmployeeId, or the new department id finds no group,
                // this step is skipped and the reply still reports success.
                if (user != null)
                {
                    //所属组名
                    Group userGroup = factory.Create<Group>().Where(p => p.Id == model.NewDepartmentId).FirstOrDefault();
                    if (userGroup != null)
                    {
                        user.Group = userGroup;
                        // NewPostId is nullable; GetValueOrDefault stores 0 when no new post was
                        // given.
                        user.PositionId = model.NewPostId.GetValueOrDefault();
                        factory.Repository.Update(user);
                        // Commits the user change on its own, before the archive step runs, so a
                        // failure in that step leaves this change in place.
                        factory.Repository.SubmitChange();
                    }
                }

                //人事档案
                EmployeeArchive archive = factory.Create<EmployeeArchive>().Where(p => p.DepartmentId == model.EmployeeId).FirstOrDefault();

                // The archive is updated only when both the archive and the new group are found.
                if (archive != null)
                {
                    //所属组名
                    Group group = factory.Create<Group>().Where(p => p.Id == model.NewDepartmentId).FirstOrDefault();
                    if (group != null)
                    {
                        archive.GroupId = group.Id;
                        archive.GroupName = group.Name;
                        // Gets 0 when NewPostId is null, as for the user above.
                        archive.PostionId = model.NewPostId.GetValueOrDefault();

                        //所属职位
                        Post post = factory.Create<Post>().Where(p => p.Id == model.NewPostId).FirstOrDefault();
                        // When the post id finds no post, PostName keeps its old value while
                        // PostionId already holds the new id.
                        if (post != null)
                        {
                            archive.PostName = post.Name;
                        }

                        factory.Repository.Update(archive);
                        factory.Repository.SubmitChange();
                    }
                }
            }

            // All actions reply in this shape: the permission result, a fixed message chosen from
            // it, and an empty third argument.
            return ToJson(success, success ? "操作成功" : "操作失败", "");
        }

        /// <summary>
        /// 删除人员调动
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [SysLogFilter("删除人员调动")]
        [IgnoreValidateFilter]
        [HttpPost]
        public ActionResult PostChangeDel(PostChange model, MemberShip memberShip, Int64 id)
        {
            // Code 6050304 gates removal; the record is only moved to the recycle bin when the
            // check passes.
            bool success = memberShip.HasAuthorize(6050304L, 0L, AuthCheckBehavior.Return);

            if (success)
            {
                model.MoveToRecycleBin();
            }

            return ToJson(success, success ? "操作成功" : "操作失败", "");
        }

        #endregion

        #region 员工沟通
        /// <summary>
        /// 新增员工沟通
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增员工沟通")]
        [ValidateInput(false)]
        public ActionResult CommunicationAdd(Communication model, MemberShip memberShip)
        {
            // ValidateInput(false) lets form fields containing markup reach the model. Code
            // 6050402 gates the save.
            bool success = memberShip.HasAuthorize(6050402L, 0L, AuthCheckBehavior.Return);

            if (success)
            {
                model.Save();
            }

            return ToJson(success, success ? "操作成功" : "操作失败", "");
        }

        /// <summary>
        /// 编辑员工沟通
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("编辑员工沟通")]
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult CommunicationUpdate(Communication model, MemberShip memberShip, Int64 id)
        {
            // Code 6050403 gates editing a communication record.
            bool success = memberShip.HasAuthorize(6050403L, 0L, AuthCheckBehavior.Return);

            if (success)
            {
                model.Update();
            }

            return ToJson(success, success ? "操作成功" : "操作失败", "");
        }

        /// <summary>
        /// 删除员工沟通
        /// </summary>
        /// <param name="model"></param>
        /// <param name="memberShip"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [SysLogFilter("删除员工沟通")]
        [HttpPost]
        [IgnoreValidateFilter]
        public ActionResult CommunicationDel(Communication model, MemberShip memberShip, Int64 id)
        {
            // Code 6050404 gates removal, again through MoveToRecycleBin.
            bool success = memberShip.HasAuthorize(6050404L, 0L, AuthCheckBehavior.Return);

            if (success)
            {
                model.MoveToRecycleBin();
            }

            return ToJson(success, success ? "操作成功" : "操作失败", "");
        }
        #endregion

        /// <summary>
        /// Unlike the actions above, this one has no permission check or attributes and just
        /// returns the default view.
        /// </summary>
        public ActionResult Reward()
        {
            return View();
        }
    }
}
