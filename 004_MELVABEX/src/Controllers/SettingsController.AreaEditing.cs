/*
 * Serves JSON endpoints for reading, adding and updating area records, plus listing and adding
 * member grades. Reads go through the query factory, either as raw SQL on the repository or as
 * LINQ over `Create<Area>`, and results are wrapped by `ToJson`. Child-area counts come either
 * from a grouped totals list held for 20 seconds in the application-wide `HttpRuntime.Cache`, or
 * from one count query per row. Writes call `Save` or `Update` and then `SubmitChange`, which
 * commits them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Brivenex.QDF.IDAL;


namespace MELVABEX.Controllers
{
	public partial class SettingsController : BaseController
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ActionResult GetHotCitys(ICBCRMQueryFactory factory)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Returns at most six names of top-level areas (`AMParentId` 0) that are not in the
			// recycle bin.
			stringBuilder.Append("  select top " + 6 + " a.AMAreaNAME as Name");
			stringBuilder.Append("   from t_Area as a ");
			stringBuilder.Append(" where a.InRecycleBin=0 and a.AMParentId=0 ");
			List<object> obj = ((IRepository)factory.Repository).Find(stringBuilder.ToString()).Tables[0].ToList<object>();
			return ToJson(true, "", "操作成功！", obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<object> getAreaCTotals(ICBCRMQueryFactory factory)
		{
			string text = "_so_area_ctotals_";
			Cache cache = HttpRuntime.Cache;
			// `HttpRuntime.Cache` is shared by every request, so all callers get the same list
			// until the entry expires.
			if (cache[text] != null)
			{
				return (List<object>)cache[text];
			}
			StringBuilder stringBuilder = new StringBuilder();
			// Produces one row per parent id with the number of its live children. For example,
			// parent 5 with three non-recycled children gives `AreaPid` 5 and `TOTALS` 3.
			stringBuilder.Append("select a.AMParentId as AreaPid,");
			stringBuilder.Append("count(a.AMAreaNAME) as TOTALS ");
			stringBuilder.Append("from t_Area as a ");
			stringBuilder.Append("where a.InRecycleBin=0 ");
			stringBuilder.Append("group by a.AMParentId");
			List<object> list = ((IRepository)factory.Repository).Find(stringBuilder.ToString()).Tables[0].ToList<object>();
			// The expiry is absolute, 20 seconds after insert, with no sliding renewal. Totals can
			// therefore lag edits by up to 20 seconds.
			DateTime dateTime = DateTime.Now.AddSeconds(20.0);
			cache.Insert(text, list, (CacheDependency)null, dateTime, System.Web.Caching.Cache.NoSlidingExpiration);
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<Area> parseAreaTree(List<Area> alllist, long pid, Dictionary<long, int> areaCTotals)
		{
			// Keeps only direct, non-recycled children of `pid`. Each child's `ChildCount` is
			// looked up by its own id. An id absent from the dictionary gets 0, so a child with id
			// 12 and no entry for 12 is treated as having no children.
			List<Area> list = alllist.Where((Area row) => row.ParentId == pid && row.InRecycleBin == false).ToList();
			list.ForEach(delegate(Area row)
			{
				row.ChildCount = (areaCTotals.ContainsKey(row.Id) ? areaCTotals[row.Id] : 0);
			});
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ActionResult GetChildAreas(ICBCRMQueryFactory factory, long parentId)
		{
			List<object> areaCTotalList = getAreaCTotals(factory);
			// Only children with a non-null `FirstLetter` are listed.
			List<Area> list = factory.Create<Area>(false).Where((Area p) => p.ParentId == parentId && p.InRecycleBin == false && p.FirstLetter != null).ToList();
			list.ForEach(delegate(Area row)
			{
				// Runs one count query per listed child. This count does not filter on
				// `FirstLetter`, so it can exceed what a later `GetChildAreas` call for that child
				// returns.
				row.ChildCount = factory.Create<Area>(false).Where((Area obj) => obj.ParentId == row.Id && obj.InRecycleBin == false).Count();
			});
			return ToJson(true, "", "操作成功！", list, ParseAddByAction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[HttpGet]
		[SysLogFilter("查看地区详情", 0)]
		public ActionResult AreaModel(ICBCRMQueryFactory factory, long id)
		{
			// `FirstOrDefault` yields null when no area has this id, and that null is what gets
			// serialized.
			Area model = factory.Create<Area>(false).FirstOrDefault((Area row) => row.Id == id);
			return ToJson(true, "", "操作成功！", model, ParseAddByAction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SysLogFilter("查看地区详情", 0)]
		[HttpGet]
		public ActionResult AreaModelByName(ICBCRMQueryFactory factory, string name)
		{
			// Matches `Data` exactly. With duplicate names, whichever row the query returns first
			// is used.
			Area model = factory.Create<Area>(false).FirstOrDefault((Area row) => row.Data == name);
			return ToJson(true, "", "操作成功！", model, ParseAddByAction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[HttpGet]
		[SysLogFilter("查看地区详情", 0)]
		public ActionResult AreaModelById(ICBCRMQueryFactory factory, long id)
		{
			Area model = factory.Create<Area>(false).FirstOrDefault((Area row) => row.Id == id);
			return ToJson(true, "", "操作成功！", model, ParseAddByAction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[HttpPost]
		[SysLogFilter("新增地区", 0)]
		public ActionResult AreaAdd(ICBCRMQueryFactory factory, Area area)
		{
			// Both derived fields come from `Data` and must be set before `Save` so they are
			// persisted with the record.
			area.FirstLetter = GetFirstChineseSpell.Get(area.Data);
			area.SampleData = area.Data.ToTraditional();
			factory.Repository.Save(area, null, "");
			factory.Repository.SubmitChange();
			// Area.Id is read after SubmitChange, so the returned id is whatever the repository has set
			// on the entity by then.
			return ToJson(true, area.Id.ToString(), "操作成功！");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[HttpPost]
		[SysLogFilter("编辑地区", 0)]
		public ActionResult AreaUpdate(ICBCRMQueryFactory factory, Area area, long id)
		{
			// `FirstLetter` and `SampleData` are not recomputed here, unlike in `AreaAdd`; they
			// are saved as posted.
			factory.Repository.Update(area, "", null);
			factory.Repository.SubmitChange();
			return ToJson(true, area.Id.ToString(), "操作成功！");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[HttpGet]
		[SysLogFilter("查看会员级别列表", 0)]
		public ActionResult MemberGradeList(ICBCRMQueryFactory factory)
		{
			List<MemberGrade> list = getMemberGradeList(factory);
			return ToJson(true, "", "操作成功！", list, ParseAddByAction);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SysLogFilter("新增会员级别", 0)]
		[HttpPost]
		public ActionResult MemberGradeAdd(MemberGrade model)
		{
			// A null id is passed to `Save` for a new record.
			CreateBasic(model, null);
			return ToJson(true, "语音上传", "操作成功！");
		}

		/// <summary>
		/// Saves a new record with its creator and creation time set from the signed-in member.
		/// </summary>
		private void CreateBasic<T>(T model, object id) where T : Basic<long>
		{
			// Takes its own factory from the app context rather than one supplied by the action.
			ICBCRMQueryFactory factory = MELVABEXAppContext.GetQueryFactory();
			MemberShip memberShip = MELVABEXSessionManager.Identity(null);
			// With no session identity, the record is saved with a null creator.
			model.AddBy = memberShip == null ? null : memberShip.Current;
			model.AddTime = DateTime.Now;
			factory.Repository.Save(model, id, "");
			// Nothing is persisted until `SubmitChange` runs.
			factory.Repository.SubmitChange();
		}
	}
}
