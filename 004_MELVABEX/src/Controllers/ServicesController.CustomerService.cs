/*
 * Serves customer-service records as JSON. One GET builds SQL filters for a group lookup, and
 * another returns two dictionary lists. The POST actions add, edit and delete a record after a
 * permission check, and the last GET loads one record with its dispose details and the customer's
 * contacts. Writes set the model's Repository to the factory's repository and persist on
 * SubmitChange.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
	public partial class ServicesController: BaseController
	{
		[AcceptVerbs(HttpVerbs.Get)]
		public ActionResult CServicesGroup(ICBCRMQueryFactory factory, string eid, string key)
		{
			// Collects condition fragments, each starting with " and ", which go to
			// NRepository.Find as one string; with no eid and a null key it stays empty.
			StringBuilder stringBuilder = new StringBuilder();
			List<long> list = null;
			bool flag = !string.IsNullOrWhiteSpace(eid);
			if (flag)
			{
				// If GetLongs yields 5 and 9, the fragment becomes " and ( exists (select 1 from
				// CusServices where GroupId=a.Id and Id in (5,9)))", keeping groups holding any of
				// those services.
				list = CommonMethod.GetLongs(eid, ",");
				stringBuilder.Append(" and (");
				stringBuilder.Append(" exists (select 1 from CusServices  where GroupId=a.Id and Id in (");
				stringBuilder.Append(string.Join(",", list));
				stringBuilder.Append(")))");
			}
			// Only a null key is skipped, so an empty key still adds a filter; quotes are doubled
			// (O'Neil becomes O''Neil), and no wildcards are added, so any must come in key
			// itself.
			bool flag2 = key != null;
			if (flag2)
			{
				stringBuilder.Append(" and a.Name like '");
				stringBuilder.Append(key.Replace("'", "''"));
				stringBuilder.Append("'");
			}
			DataSet dataSet = factory.NRepository.Find(new string[]
			{
				stringBuilder.ToString()
			});
			List<object> list2 = new List<object>();
			// Columns are read by position: 0 as a string value, 1 as text, 2 as id; a missing or
			// empty result yields an empty list.
			bool flag3 = dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0;
			if (flag3)
			{
				DataTable dataTable = dataSet.Tables[0];
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					list2.Add(new
					{
						value = dataTable.Rows[i][0].ToString(),
						text = dataTable.Rows[i][1],
						id = dataTable.Rows[i][2]
					});
				}
			}
			return ToJson(true, "", "", list2, null);
		}

		[AcceptVerbs(HttpVerbs.Get)]
		public ActionResult GetCServicesDictionary(ICBCRMQueryFactory factory)
		{
			// Each query filters on a fixed dictionary id and Enable, and goes to ToJson without
			// being listed first.
			IQueryable<DictionaryData> seriousIllness = factory.Create<DictionaryData>(false, null).Where(j1 => j1.DictionaryId == 100087L && j1.Enable == true);
			IQueryable<DictionaryData> emergencyLevel = factory.Create<DictionaryData>(false, null).Where(j1 => j1.DictionaryId == 100088L && j1.Enable == true);
			return ToJson(true, "", "", new
			{
				SeriousIllness = seriousIllness,
				EmergencyLevel = emergencyLevel
			}, null);
		}

		[AcceptVerbs(HttpVerbs.Post), SysLogFilter("新增客户服务", 0)]
		public ActionResult CServicesAdd(ICBCRMQueryFactory factory, CusServices model, MemberShip memberShip, long? callid)
		{
			// The check's result becomes the response flag; when false, nothing is saved and the
			// failure message is returned.
			bool flag = memberShip.HasAuthorize(3040002L, 0L, AuthCheckBehavior.Return);
			if (flag)
			{
				model.AddBy = memberShip.Current;
				model.Repository = factory.Repository;
				// model.Id is read only after this first submit, as the detail's ServeId and as
				// the call's transform id.
				model.Save(null);
				factory.Repository.SubmitChange();
				bool flag4 = model.DisposeDetail != null && !string.IsNullOrEmpty(model.DisposeDetail.Process);
				if (flag4)
				{
					model.DisposeDetail.ServeId = model.Id;
					model.Repository.Save(model.DisposeDetail, null, "");
				}
				// callid may be null; a second SubmitChange persists the detail and the call
				// update together.
				Calls.UpdateTransformId(factory.Repository, callid, model.Id);
				factory.Repository.SubmitChange();
			}
			return ToJson(flag, flag ? "客户服务新增成功" : "客户服务新增失败", "", null, null);
		}

		[AcceptVerbs(HttpVerbs.Post), SysLogFilter("编辑客户服务", 0)]
		public ActionResult CServicesEdit(ICBCRMQueryFactory factory, CusServices model, MemberShip memberShip, long id)
		{
			bool flag = memberShip.HasAuthorize(3040003L, 0L, AuthCheckBehavior.Return);
			bool flag2 = flag;
			if (flag2)
			{
				model.Repository = factory.Repository;
				model.Update();
				factory.Repository.SubmitChange();
			}
			return ToJson(flag, flag ? "客户服务修改成功" : "客户服务修改失败", "", null, null);
		}

		[AcceptVerbs(HttpVerbs.Post), SysLogFilter("删除客户服务", 0), IgnoreValidateFilter]
		public ActionResult CServicesDel(ICBCRMQueryFactory factory, CusServices model, MemberShip memberShip, long id)
		{
			bool flag = memberShip.HasAuthorize(3040004L, 0L, AuthCheckBehavior.Return);
			bool flag2 = flag;
			if (flag2)
			{
				model.Repository = factory.Repository;
				model.Delete(true);
				model.Update();
				factory.Repository.SubmitChange();
			}
			return ToJson(flag, flag ? "客户服务删除成功" : "客户服务删除失败", "", null, null);
		}

		[AcceptVerbs(HttpVerbs.Get), SysLogFilter("查看客户服务详情", 0)]
		public ActionResult CServicesDetail(ICBCRMQueryFactory factory, long id)
		{
			CusServices model = factory.Create<CusServices>(false, null).FirstOrDefault((CusServices j1) => j1.Id == id);
			bool flag = model != null;
			if (flag)
			{
				// Attaches every dispose detail whose ServeId matches, then the owning customer's
				// contacts as children.
				List<DisposeDetail> list = factory.Create<DisposeDetail>(false, null).Where((DisposeDetail j2) => j2.ServeId == model.Id).ToList<DisposeDetail>();
				model.DetailList.AddRange(list);
				Customer customer = factory.Create<Customer>(false, null).FirstOrDefault((Customer j1) => j1.Id == model.CustomerId);
				model.children.AddRange(customer.Contacts);
				bool flag2 = model.CustomerLostTime.HasValue;
				if (flag2)
				{
					// Each date, including each contact's birthday below, is replaced by
					// DateTimeHelper.GetMonth of itself before serializing.
					model.CustomerLostTime = new DateTime?(DateTimeHelper.GetMonth(model.CustomerLostTime.Value));
				}
				bool flag3 = model.FirstVisitTime.HasValue;
				if (flag3)
				{
					model.FirstVisitTime = new DateTime?(DateTimeHelper.GetMonth(model.FirstVisitTime.Value));
				}
				int num = 0;
				while (num < model.children.Count<Contacts>())
				{
					bool flag4 = model.children[num].BirthDay.HasValue;
					if (flag4)
					{
						model.children[num].BirthDay = new DateTime?(DateTimeHelper.GetMonth(model.children[num].BirthDay.Value));
					}
					// Clearing ShareTo and Customer drops each contact's references before the
					// model is serialized.
					model.children[num].ShareTo = null;
					model.children[num].Customer = null;
					num++;
				}
			}
			// An unknown id returns false with the not-found message; otherwise ToJson serializes
			// the model with AttachAddByParser.
			return (model != null) ? ToJson(true, "", "", model, AttachAddByParser) : ToJson(false, "", "该客户服务不存在", null, null);
		}
	}
}
