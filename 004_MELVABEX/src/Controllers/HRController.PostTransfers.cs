/*
 * Handles HR actions: soft-deleting a labour contract, listing departments with their posts filled
 * from employee archives, and recording a post transfer that moves an employee's user account and
 * archive to a new department and post. The delete and transfer actions first check a permission,
 * change nothing when it fails, and reply with a JSON flag and message. GetGroupPostArchive gets
 * its groups from GetCurrMemberShipGroupPostUsers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using MELVABEX.Models.Entity;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using Brivenex.QDF.Core;
using System.Web.Hosting;
using System.Text.RegularExpressions;
using Group = MELVABEX.Models.Entity.Group;
using Spring.Data.NHibernate;
using MELVABEX.Utility;
using NHibernate;

namespace MELVABEX.Controllers
{
	public partial class HRController : BaseController
	{
		[IgnoreValidateFilter]
		[HttpPost]
		[SysLogFilter("删除劳动合同")]
		public ActionResult LabourContractDel(LabourContract model, MemberShip memberShip, long id)
		{
			bool pass = false;

			// The result of this check decides both whether anything is deleted and which message
			// is returned.
			pass = memberShip.HasAuthorize(6050204, 0L, AuthCheckBehavior.Return);

			if (pass)
			{
				// The contract goes to the recycle bin rather than being removed.
				model.MoveToRecycleBin();
			}

			return ToJson(pass, pass ? "删除成功！" : "您没有权限操作！");
		}

		[IgnoreValidateFilter]
		[HttpGet]
		public ActionResult GetGroupPostArchive(long? id, string empName, ICBCRMQueryFactory factory, MemberShip curr)
		{
			// A missing id becomes 0, which the helper treats as every group.
			var groups = GetCurrMemberShipGroupPostUsers(null, factory, id.HasValue ? id.Value : 0, curr);
			// Archives in the recycle bin are left out, and an empty or null empName keeps all the
			// rest.
			var q = factory.Query<EmployeeArchive>()
				 .Where(p => p.InRecycleBin == false);
			if (!string.IsNullOrEmpty(empName))
			{
				q = q.Where(p => p.Name.Contains(empName));
			}
			// The archives are loaded once, so each post below is filled by filtering in memory
			// rather than by a query per post.
			var eas = q.ToList();

			var list = new List<Group>();
			foreach (var group in groups)
			{
				// Groups whose Posts is null are dropped from the result.
				if (group.Posts != null)
				{
					var ps = new List<Post>();
					foreach (var p in group.Posts)
					{
						// Existing users are cleared, so each post lists only archives; for
						// example, an archive with PostionId 7 appears under post 7.
						p.Users.Clear();
						foreach (EmployeeArchive ea in eas.Where(val => val.PostionId == p.Id).ToList())
						{
							User user = new User();
							user.Id = ea.Id;
							user.UserName = ea.Name;
							user.FullName = ea.Name;
							user.Group = group;
							user.PositionId = p.Id;
							user.PositionName = p.Name;
							p.Users.Add(user);
						}
						ps.Add(p);
					}
					group.Posts = ps;
					list.Add(group);
				}
			}
			groups = list;
			return ToJson(true, "", "", new { data = groups });
		}

		/// <summary>The groups under groupId (the group itself and its children; every group for 0), with their posts.</summary>
		[NonAction]
		private List<Group> GetCurrMemberShipGroupPostUsers(object sender, ICBCRMQueryFactory factory, long groupId, MemberShip curr)
		{
			// For groupId 5 this returns group 5 and the groups whose ParentId is 5, but not their
			// children.
			return factory.Create<Group>().Where(g => g.InRecycleBin == false && (groupId == 0 || g.Id == groupId || g.ParentId == groupId)).ToList();
		}


		[HttpPost]
		[SysLogFilter("新增人员调动")]
		public ActionResult PostChangeAdd(ICBCRMQueryFactory factory, PostChange model, MemberShip memberShip)
		{
			bool pass = false;

			pass = memberShip.HasAuthorize(6050302, 0L, AuthCheckBehavior.Return);

			if (pass)
			{
				// The transfer record is saved first, so it stays even if the lookups below find
				// nothing.
				model.Save();

				var toUser = factory.Create<User>().FirstOrDefault(p => p.Id == model.EmployeeId);
				if (toUser != null)
				{
					var toGroup = factory.Create<Group>().FirstOrDefault(p => p.Id == model.NewDepartmentId);
					if (toGroup != null)
					{
						toUser.Group = toGroup;
						// A null NewPostId sets the position to 0.
						toUser.PositionId = model.NewPostId ?? 0;
						// Each change is written on its own, so the account update is
						// written even if the archive lookup finds nothing.
						factory.Repository.Update(toUser);
						factory.Repository.SubmitChange();
					}
				}

				var employeeArchive = factory.Create<EmployeeArchive>().FirstOrDefault(p => p.DepartmentId == model.EmployeeId);
				if (employeeArchive != null)
				{
					var archiveGroup = factory.Create<Group>().FirstOrDefault(p => p.Id == model.NewDepartmentId);
					if (archiveGroup != null)
					{
						employeeArchive.GroupId = archiveGroup.Id;
						employeeArchive.GroupName = archiveGroup.Name;
						employeeArchive.PostionId = model.NewPostId ?? 0;

						// If no post is found, PostName keeps its old value while PostionId still
						// changes.
						var newPost = factory.Create<Post>().FirstOrDefault(p => p.Id == model.NewPostId);
						if (newPost != null)
						{
							employeeArchive.PostName = newPost.Name;
						}
						factory.Repository.Update(employeeArchive);
						factory.Repository.SubmitChange();
					}
				}
			}
			// pass is true even when neither a user nor an archive was updated.
			return ToJson(pass, pass ? "操作成功！" : "您没有权限操作！");
		}

	}
}
