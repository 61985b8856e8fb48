/*
 * Holds the per-query state and predicates for user searches, plus a handler that reshapes
 * employee properties into JSON. The filter and matcher classes each store the values a lambda
 * would capture, and their methods serve as LINQ predicates over users, posts, archives and
 * groups. EmployeePropertyFormatter subscribes to a SysActionResult's OnParseProp event. For each
 * parsed property it writes custom JSON fields and marks the property handled.
 */
using MELVABEX.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Brivenex.QDF.Core;
using NHibernate.Type;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using MELVABEX.Models.Entity;
using FluentValidation.Results;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
namespace MELVABEX.Controllers
{
	/// <summary>
	/// 设置业务控制器类
	/// </summary>
	public partial class SettingsController : BaseController
	{

	private sealed partial class UserNameFilter
	{
		public string empName;
		/// <summary>
		/// True when either name contains empName as an ordinal, case-sensitive substring. A null
		/// UserName or FullName throws here.
		/// </summary>
		public bool Matches(MELVABEX.Models.Entity.User u)
		{
			return u.UserName.Contains(empName) || u.FullName.Contains(empName);
		}
	}
		/// <summary>
		/// Same name test as UserNameFilter; Matches never reads Owner.
		/// </summary>
		private sealed class OwnedUserNameFilter
		{
			public MELVABEX.Controllers.SettingsController Owner;
			public string empName;
			public bool Matches(MELVABEX.Models.Entity.User u)
			{
				return u.UserName.Contains(empName) || u.FullName.Contains(empName);
			}
		}
		private sealed class UserNameSearch
		{
			public MELVABEX.Controllers.SettingsController Owner;
			public string empName;
			public bool Matches(MELVABEX.Models.Entity.User u)
			{
				return u.UserName.Contains(empName) || u.FullName.Contains(empName);
			}
		}
		/// <summary>
		/// Bundles the values of one member query so that matcher objects can share them through a
		/// single reference.
		/// </summary>
		private sealed class MemberQueryState
		{
			public System.Collections.Generic.List<long> uids;
			public System.Collections.Generic.List<long> gidList;
			public long gid;
			public System.Collections.Generic.List<long> _uids;
			public System.Nullable<bool> isJoin;
			public string keyword;
			public string easemobAccount;
		}
		private sealed class QueryUserMatcher
		{
			public MELVABEX.Controllers.SettingsController.MemberQueryState Query;
			public MELVABEX.Models.Entity.User m;
			/// <summary>
			/// Matches the post whose Id equals the user's PositionId; a null PositionId equals no
			/// Id, so nothing matches.
			/// </summary>
			public bool IsUserPost(MELVABEX.Models.Entity.Post p)
			{
				return p.Id == m.PositionId;
			}
			/// <summary>
			/// Compares the archive's DepartmentId with this User's own Id, so the user record
			/// stands for a department here.
			/// </summary>
			public bool IsInDepartment(MELVABEX.Models.Entity.EmployeeArchive e)
			{
				return e.DepartmentId == m.Id;
			}
		}
		private sealed class UserReferenceCollector
		{
			public System.Collections.Generic.List<long> uidList;
			public System.Collections.Generic.List<long> pids;
			public System.Collections.Generic.List<long> eids;
			/// <summary>
			/// A null id compares false with 0, so null, zero and negative ids are all skipped.
			/// Duplicates are not removed, and uidList is left untouched.
			/// </summary>
			public void Collect(MELVABEX.Models.Entity.User m)
			{
				if (m.PositionId > 0)
				{
					pids.Add(m.PositionId.Value);

				}
				if (m.ArchiveId > 0)
				{
					eids.Add(m.ArchiveId.Value);
				}
			}
		}
		private sealed class CollectorUserMatcher
		{
			public MELVABEX.Controllers.SettingsController.UserReferenceCollector Collector;
			public MELVABEX.Models.Entity.User m;
			public bool IsUserPost(MELVABEX.Models.Entity.Post p)
			{
				return p.Id == m.PositionId;
			}
			public bool IsInDepartment(MELVABEX.Models.Entity.EmployeeArchive e)
			{
				return e.DepartmentId == m.Id;
			}
		}
		private sealed partial class EmployeePropertyFormatter
		{
			public System.Collections.Generic.List<MELVABEX.Models.Entity.Group> grouptemp;
			public System.Nullable<long> id;
			public System.Nullable<long> gid;
			/// <summary>
			/// Must be called before the result parses properties, or FormatProperty never runs.
			/// </summary>
			public void Attach(MELVABEX.Utils.SysActionResult act)
			{
				act.OnParseProp += new System.EventHandler<MELVABEX.Utils.ParsePropEventArgs>(FormatProperty);
			}
			public void FormatProperty(object sender, MELVABEX.Utils.ParsePropEventArgs args)
			{
				MELVABEX.Controllers.SettingsController.EmployeePropertyFormatter.GroupIdMatcher matcher = new MELVABEX.Controllers.SettingsController.EmployeePropertyFormatter.GroupIdMatcher();
				matcher.Owner = this;
				matcher.args = args;
				// A null value returns before any branch, so Handled stays unset.
				if (args.Val == null)
				{
					return;
				}
				// The input name ends in "ID" while the output keys use "Id". A value that is not
				// a Post returns without setting Handled.
				if (args.PropName.Equals("WorkPositionID"))
				{
					MELVABEX.Models.Entity.Post post = args.Val as MELVABEX.Models.Entity.Post;
					if (post == null)
					{
						return;
					}
					args.JObject.Add("WorkPositionId", post.Id);
					args.JObject.Add("WorkPositionName", post.Name);
					args.Handled = true;
				}
				else if (args.PropName.Equals("WorkCompanyId"))
				{
					string companyName = "";
					// grouptemp must be set first. For example, Val 12 picks the group with Id 12;
					// with no match the name stays "".
					if (args.Val != null && args.Val.ToString() != "")
					{
						MELVABEX.Models.Entity.Group group = grouptemp.Where(matcher.Matches).FirstOrDefault();
						if (group != null)
						{
							companyName = group.Name;
						}
					}
					args.JObject.Add("WorkCompanyName", companyName);
					args.Handled = true;
				}
				else if (args.PropName.Equals("WorkDepartmentId"))
				{
					// A value that is not a User adds nothing but is still marked handled.
					MELVABEX.Models.Entity.User department = args.Val as MELVABEX.Models.Entity.User;
					if (department != null)
					{
						Newtonsoft.Json.Linq.JObject departmentJson = new Newtonsoft.Json.Linq.JObject();
						departmentJson.Add("departmentName", department.UserName);
						departmentJson.Add("departmentFullName", department.FullName);
						departmentJson.Add("WorkDepartmentId", department.Id);
						args.JObject.Add(args.PropName, departmentJson);
					}
					args.Handled = true;
				}
				else if (args.PropName.Equals("WorkCompanyName"))
				{
					// Marked handled with no output, so only the WorkCompanyId branch writes this
					// key; JObject.Add throws on a duplicate name.
					args.Handled = true;
				}
			}

			internal sealed partial class GroupIdMatcher
			{
				public MELVABEX.Controllers.SettingsController.EmployeePropertyFormatter Owner;
				public MELVABEX.Utils.ParsePropEventArgs args;
				public bool Matches(MELVABEX.Models.Entity.Group g)
				{
					// Val is parsed again for every group tested; non-numeric text throws
					// FormatException.
					return g.Id == Convert.ToInt64(args.Val.ToString());
				}
			}
		}
	}
}
