/*
 * Serves the JSON endpoints of the market screens for channel managers, channel agents, channel
 * applications and sale targets. Most actions pass the current user and the posted ids to
 * _marketService and answer with a SysActionResult whose Result is true. List actions read one
 * page plus a total count from a service. They then swap the SysActionResult's default entity and
 * property handlers for the handlers here, which turn linked ids into names or {id, name} objects.
 * Imports run as DoLoading… for a preview and DoUpload… to write. Exports return a URL from
 * AggregationDelegate, and DownExportExcelFile streams a file from ~/Template/.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using System.IO;

namespace MELVABEX.Controllers
{
	public partial class MarketController:BaseController
	{
		/// <summary>
		/// Keeps one sale target per employee and date among the targets named by srcId and tarId,
		/// and deletes the rest. A null srcId makes AddRange throw, and a null tarId makes the
		/// foreach throw.
		/// </summary>
		public ActionResult UpdateTarget(long[] srcId, long[] tarId)
		{
			// The ids from both arrays are merged without repeats, so an id sent in both arrays is
			// loaded once.
			List<long> ids = new List<long>();
			ids.AddRange(srcId);
			foreach (long id in tarId)
			{
				if (!ids.Contains(id))
				{
					ids.Add(id);
				}
			}


			List<SaleTarget> targets = _saleTargetDao.GetTargets(ids);
			// Employee ids are taken in the order the targets came back, so that order decides
			// which target of an employee survives.
			List<long> eids = new List<long>();
			foreach (var t in targets)
			{
				if (!eids.Contains(t.Employee))
				{
					eids.Add(t.Employee);
				}
			}
			List<long> dup = new List<long>();
			List<SaleTarget> newTargets = new List<SaleTarget>();
			foreach (var id in eids)
			{
				// saleTarget is the first loaded target of this employee and is never null,
				// because id was taken from targets.
				SaleTarget saleTarget = targets.FirstOrDefault(e => { return e.Employee == id; });
				// This search returns saleTarget itself, since it is the first target with this
				// employee and it matches its own date, so newTargets gets one entry per employee.
				newTargets.Add(targets.FirstOrDefault(t =>
				{
					// Two dates match when both have a value and those values are equal, or when
					// both are null; one null and one set never match.
					DateTime? t1 = t.CompleteDate;
					DateTime? t2 = saleTarget.CompleteDate;
					if (t1 != null && t2 != null ? DateTime.Compare(t1.GetValueOrDefault(), t2.GetValueOrDefault()) != 0 :
							t1 != t2)
					{
						return false;
					}
					return t.Employee == saleTarget.Employee;
				}));
				// Example: A (employee 5, date X), B (employee 5, date X) and C (employee 5, date
				// Y) give newTargets [A] and dup [B]. C has another date, so it is neither kept in
				// newTargets nor removed.
				dup.AddRange(targets.Where(t =>
				{
					DateTime? t1 = t.CompleteDate;
					DateTime? t2 = saleTarget.CompleteDate;
					if (t1 != null && t2 != null ? DateTime.Compare(t1.GetValueOrDefault(), t2.GetValueOrDefault()) != 0 :
							t1 != t2)
					{
						return false;
					}
					return t.Employee == saleTarget.Employee && t.Id != saleTarget.Id;
				}).Select(t => t.Id).ToList());
			}

			// The removal, the update and the trigger are one change: a failure of any leaves the targets as they were.
			_saleTargetDao.Repository.Write(session =>
			{
				// The duplicates are removed before the kept targets are written back, and the
				// trigger runs last, inside the same write.
				_saleTargetDao.RemoveAllByIds(dup.ToArray());
				_saleTargetDao.Bulkupdate(newTargets);

				_marketService.Trigger(this);
				return null;
			});
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}
		
		/// <summary>
		/// Here and in the actions below, any exception from the service is not caught, so the
		/// caller only gets Result true once the service call has returned.
		/// </summary>
		public ActionResult AcceptChanel(long[]cuIds, long[] uIds)
		{
			_marketService.AcceptChanel(CurrUser, cuIds, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult RejectChanel(long id, string reason)
		{
			_marketService.RejectChanel(CurrUser, id, reason);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult RejectAgent(long id, string reason)
		{
			_marketService.RejectAgent(CurrUser, id, reason);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult PassChannelApply(long id)
		{
			_marketService.PassChannelApply(CurrUser, id);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult RejectChannelApply(long id)
		{
			_marketService.RejectChannelApply(CurrUser, id);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}
		public ActionResult BatchRevoke(long[] cuIds, long[] uIds)
		{
			_marketService.BatchRevoke(CurrUser, cuIds, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}
		public ActionResult Revoke(long id, long[] uIds)
		{
			_marketService.Revoke(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}


		public ActionResult BatchRestart(long[] cuIds, long[] uIds)
		{
			_marketService.BatchRestart(CurrUser, cuIds, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Restart(long id, long[] uIds)
		{
			_marketService.Restart(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Returns the id the service gives back for the restarted agent in Data. The default
		/// property handler is swapped for OnParsePropEvent, which only acts on a property named
		/// Val.
		/// </summary>
		public ActionResult RestartAgent(long caId, long auId, string reason)
		{
			long nId = _marketService.RestartAgent(CurrUser, caId, auId, reason);
			SysActionResult ret = new SysActionResult { Result = true };
			ret.OnParseProp -= ret.DefaultParsePropEvent;
			ret.OnParseProp += OnParsePropEvent;
			ret.Data = nId;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		public ActionResult RemoveAgent(long id, long[] uIds)
		{
			_marketService.RemoveAgent(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// The current user is not passed to the service here, unlike the actions around it.
		/// </summary>
		public ActionResult DeleteChannelRecord(long[] ids,Entity entity)
		{
			_marketService.DeleteChannelRecord(ids,entity);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult BatchRemoveAgent(long[] cuIds, long[] uIds)
		{
			_marketService.BatchRemoveAgent(CurrUser, cuIds, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult BatchConfirm(long[] cuIds, long[] uIds)
		{
			_marketService.BatchConfirm(CurrUser, cuIds, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Confirm(long id, long[] uIds)
		{
			_marketService.Confirm(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult BatchRefuse(long[] cuIds, long[] uIds, string reason)
		{
			_marketService.BatchRefuse(CurrUser, cuIds, uIds, reason);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult BatchRefuseSend(long[] cuIds, long[] uIds, string reason)
		{
			_marketService.BatchRefuseSend(CurrUser, cuIds, uIds, reason);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Accept(long id, long[] uIds)
		{
			_marketService.Accept(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Remove(long id, long[] uIds)
		{
			_marketService.Remove(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}


		public ActionResult Restore(long id, long[] uIds)
		{
			_marketService.Restore(CurrUser, id, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult BatchRestore(long[] cuIds, long[] uIds)
		{
			_marketService.BatchRestore(CurrUser, cuIds, uIds);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Pages users by group. An admin sees every group that GetAreaGroupsCBChild returns for
		/// the current limit. Any other user sees only the group of their current membership, and
		/// only if that group is among those groups. Otherwise the list of group ids stays empty.
		/// </summary>
		public ActionResult ChannelMemberLi(int page, int start, int limit, string orderBy, int isAsc, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			List<long> grpIds = new List<long>();
			List<Group> groups = _userService.GetAreaGroupsCBChild(limitInfo);
			Group grp = null;
			if (!CurrIsAdmin)
			{
				MemberShip curr = FindCurrUsertMemberShip(CurrUser.Id);
				if (curr != null)
				{
					grp = groups.FirstOrDefault(g => g.Id.Equals(curr.Current.OrganizationId));
				}
				if (grp != null)
				{
					grpIds.Add(grp.Id);
				}
			}
			else
			{
				grpIds.AddRange(groups.Select(g => g.Id));
			}

			int c;
			// isAsc is an int flag, and only the value 1 sorts ascending.
			List<User> items = _userService.getMelvabexUserPage(grpIds, start, limit, out c, orderBy, isAsc == 1, search);
			SysActionResult ret = new SysActionResult { Result = true, Data = items, Count = c };
			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseManagerListEntityEvent;
			ret.OnParseProp -= ret.DefaultParsePropEvent;
			ret.OnParseProp += OnParseManagerListPropEvent;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Lists agents. An admin asking for status OK gets the agent relations from
		/// QueryAgentPage. Everyone else gets the channel users of their own channel, or of channel
		/// id 0 when they have none.
		/// </summary>
		public ActionResult AgentList(int page, int start, int limit, string area, string orderBy, int isAsc, string search,EntireAgentStatus caStatus)
		{
			LimitInfo limitInfo = CurrLimit;

			Channel channelAgent = _userService.GetUserChannel(CurrUser.Id);
			long channelAgentId = channelAgent == null ? 0 : channelAgent.Id;

			// did is the id of the dictionary entry found by the key market.channel.dict. Only the
			// admin query uses it.
			DictionaryData dict = _dictDao.GetDictByValue("market.channel.dict", DictionaryData.DIC_KEY);
			long did = dict.Id;
			// When the limit has areas and an area id is given, Areas is narrowed to areas whose
			// Name equals the Data of that dictionary entry. The LimitInfo returned by CurrLimit
			// is changed in place to do this.
			if (limitInfo.Areas != null && limitInfo.Areas.Count > 0)
			{
				if (!String.IsNullOrEmpty(area))
				{
					DictionaryData d = _dictDao.FindById(Convert.ToInt64(area));
					limitInfo.Areas = limitInfo.Areas.Where(a => a.Name.Equals(d.Data)).ToList();
				}
			}
			SysActionResult ret;
			if (CurrIsAdmin && caStatus==EntireAgentStatus.OK)
			{
				int c;
				List<EmployeeChannelRel> items = _channelService.QueryAgentPage(did,null,limitInfo, search, orderBy, isAsc == 1, start, limit, out c);
				ret = new SysActionResult { Result = true, Data = items, Count = c };
			}
			else
			{
				int c;
				List<ChannelUser> items = _channelService.GetChannelUserChannelPage(channelAgentId, limitInfo, search, orderBy,
						isAsc == 1, start, limit, out c);
				ret = new SysActionResult { Result = true, Data = items, Count = c };
			}


			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			// Users and Creater values are written as an object holding only the id of the User
			// entity.
			ret.OnParseEntity += (sender, args) =>
			{
				User user = args.Entity as User;
				JObject jObject = new JObject();
				if (args.PropName == "Users")
				{
					jObject.Add("id", user.Id);
					args.JObject.Add(args.PropName, jObject);
					args.Handled = true;
				}
				if (args.PropName == "Creater")
				{
					jObject.Add("id", user.Id);
					args.JObject.Add(args.PropName, jObject);
					args.Handled = true;
				}
			};
			ret.OnParseProp -= ret.DefaultParsePropEvent;
			ret.OnParseProp += (sender, args) =>
			{
				// Creater becomes an object with UserName, name and id. Handled is set even when
				// the value is null, and then nothing is written for it.
				if (args.PropName == "Creater")
				{
					User user = args.Val as User;
					if (user != null)
					{
						JObject jObject = new JObject();
						jObject.Add("UserName", user.UserName);
						jObject.Add("name", user.FullName);
						jObject.Add("id", user.Id);
						args.JObject.Add(args.PropName, jObject);
					}
					args.Handled = true;
				}
				else if (args.PropName == "Channel")
				{
					// Id matching uses long.Equals(object), which is true only when Val is a boxed
					// long. A Channel that matches no user adds nothing, and Handled is left
					// unset.
					if (args.Val != null && args.Val.ToString() != "" && users != null)
					{
						User c = users.FirstOrDefault(u => u.Id.Equals(args.Val));
						if (c != null)
						{
							args.JObject.Add("Channel", c.FullName);
						}
					}
				}
				else if (args.PropName == "DictId")
				{
					// DictId is replaced by the Data text of the matching entry in dicts. An empty
					// value or an unknown id gives an empty string.
					string data = "";
					if (args.Val != null && args.Val.ToString() != "")
					{
						long dictid = long.Parse(args.Val.ToString());
						DictionaryData found = dicts.FirstOrDefault(x => x.Id == dictid);
						if (found != null)
						{
							data = (string)found.Data;
						}
					}
					args.JObject.Add("DictId", data);
				}
				else if (args.PropName == "Contact")
				{
					// Contact is written as two flat fields, Contact and Customer, taken from the
					// contact found in contacts. Both are empty strings when the value is empty or
					// no contact matches.
					string contactName = "";
					string customerName = "";
					if (args.Val != null && args.Val.ToString() != "" && contacts != null)
					{
						Contacts contact = contacts.FirstOrDefault(x => x.Id.Equals(args.Val));
						if (contact != null)
						{
							contactName = contact.Name;
							customerName = contact.Customer.Name;
						}
					}
					args.JObject.Add("Contact", contactName);
					args.JObject.Add("Customer", customerName);
				}
			};
			return Json(ret, JsonRequestBehavior.AllowGet);
		}
		/// <summary>
		/// Lists the channel managers of the current user, with how many employees are linked to
		/// each manager's channel.
		/// </summary>
		public ActionResult ChannelAgentList(int page, int start, int limit, string orderBy, int isAsc, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			int c;
			//渠道商对应的员工
			List<EmployeeChannelRel> rels = _channelService.GetEmployeeChannelRel();
			// Maps each channel id to the employee ids of its relations. Repeats are kept, so an
			// employee related twice counts twice.
			Dictionary<Int64,List<long>> relsMap = new Dictionary<long, List<long>>();
			if (rels!=null)
			{
				foreach (var rel in rels)
				{
					if (relsMap.ContainsKey(rel.Channel))
					{
						relsMap[rel.Channel].Add(rel.Employee);
					}else
					{
						relsMap.Add(rel.Channel,new List<long>{rel.Employee});
					}
				}
			}
			
			//渠道经理
			List<ChannelUser> channelUsers = _channelService.GetChannelUserPage(CurrUser.Id, limitInfo, search, orderBy,
					isAsc == 1, start, limit, out c);
			//渠道经理对应渠道商
			Dictionary<long, Channel> userChannelMap = new Dictionary<long, Channel>();
			// Each distinct manager user is resolved to its channel only once, even when several
			// ChannelUser rows share that user.
			if (channelUsers != null)
			{
				foreach (ChannelUser cu in channelUsers)
				{
					if (!userChannelMap.ContainsKey(cu.User))
					{
						Channel channel = _userService.GetUserChannel(cu.User);
						userChannelMap.Add(cu.User, channel);
					}
				}
			}
			
			SysActionResult ret = new SysActionResult { Result = true, Data = channelUsers, Count = c };
			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseAgentListEntityEvent;
			ret.OnParseProp -= ret.DefaultParsePropEvent;
			ret.OnParseProp += (sender, args) =>
			{
				// The Channel value is used as a key into userChannelMap, so it is read as a
				// manager's user id. Example: relations (channel 7, employee 1) and (7, 2) give
				// relsMap[7] = [1, 2], and a user whose channel is 7 gets EmpCount 2.
				if (args.PropName == "Channel")
				{
					Channel channel;
					userChannelMap.TryGetValue(Convert.ToInt64(args.Val+""), out channel);
					if (channel!=null)
					{
						List<long> empids;
						relsMap.TryGetValue(channel.Id,out empids );
						if (empids!=null)
						{
							args.JObject.Add("EmpCount", empids.Count);
						}
					}
					// ChannelId is always added with the raw value. Handled stays false for
					// Channel.
					args.JObject.Add("ChannelId", new JValue(args.Val));
				}
				if (args.PropName == "Customer")
				{
					// A null customer is written as an empty object. Otherwise it is written as a
					// nested {id, name} and also as a flat CustomerName.
					if (args.Val == null)
					{
						JObject jObject = new JObject();
						args.JObject.Add(args.PropName, jObject);
						args.Handled = true;
					}
					else
					{
						Customer customer = args.Val as Customer;
						JObject jObject = new JObject();
						jObject.Add("id", args.Val + "");
						jObject.Add("name", customer.Name);
						args.JObject.Add("CustomerName", customer.Name);
						args.JObject.Add(args.PropName, jObject);
						args.Handled = true;
					}
				}
			};
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Only reports whether the current user is an admin.
		/// </summary>
		public ActionResult ContactTemplate()
		{
			SysActionResult ret = new SysActionResult { Result = true, Data = CurrIsAdmin };
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Creates ~/Template/ when it is missing, since DownExportExcelFile reads files from that
		/// folder. It then returns the URL the service builds from a new, empty ChannelArea.
		/// </summary>
		public ActionResult ChannelAreaTemplate()
		{
			ChannelArea ca = new ChannelArea();
			string path = Server.MapPath("~/Template/");
			bool exists = Directory.Exists(path);
			if (!exists)
			{
				Directory.CreateDirectory(path);
			}
			string url = _marketService.AggregationDelegate(new ChannelArea());
			SysActionResult ret = new SysActionResult { Result = true, Data = url };
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Builds the agent import template from a new, blank Employee for the current user.
		/// </summary>
		public ActionResult AgentTemplate()
		{
			Employee por = new Employee();
			SysActionResult ret = new SysActionResult
			{ Result = true,
				Data = _employeeService.GetExportEmployeeTemplate(CurrUser, por)
			};
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// The export actions pass every record of their kind to AggregationDelegate and return the
		/// URL it produces.
		/// </summary>
		public ActionResult ExportAllChannelAreas()
		{
			List<ChannelArea> cas = _channelService.GetAllChannelChilds();
			string url = _marketService.AggregationDelegate(cas);
			SysActionResult ret = new SysActionResult { Result = true, Data = url };
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		public ActionResult ExportAllAgents()
		{
			List<EmployeeChannelRel> rels = _channelService.GetAllEmployeeChannelRels();
			string url = _marketService.AggregationDelegate(rels);
			SysActionResult ret = new SysActionResult { Result = true, Data = url };
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Streams a file from ~/Template/. The format picks the extension, and any format that is
		/// not excel, xmls or text falls back to .xlsx. A null dataFormat throws at the first
		/// Equals.
		/// </summary>
		public ActionResult DownExportExcelFile(string dataFormat, string outputName)
		{
			string extendName = ".xlsx";
			if (dataFormat.Equals("excel"))
			{
				extendName = ".xlsx";
			}
			if (dataFormat.Equals("xmls"))
			{
				extendName = ".xml";
			}
			if (dataFormat.Equals("text"))
			{
				extendName = ".csv";
			}
			DirectoryInfo cacheDirectory = new DirectoryInfo(Server.MapPath("~/Template/") + outputName + extendName);
			string templateRoot = Path.GetFullPath(Server.MapPath("~/Template/"));
			// The root must end with a separator before the prefix test. Without it, a sibling
			// folder whose name starts with Template would pass the test.
			if (!templateRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				templateRoot += Path.DirectorySeparatorChar;
			}
			// GetFullPath resolves segments such as .., so an outputName like ../x lands outside
			// the root and is refused. A name inside the root that does not exist makes OpenRead
			// throw instead.
			string fullPath = Path.GetFullPath(templateRoot + outputName + extendName);
			if (!fullPath.StartsWith(templateRoot, StringComparison.OrdinalIgnoreCase))
			{
				throw new FileNotFoundException();
			}
			FileInfo file = new FileInfo(fullPath);
			// The content type is application/ plus the raw format name, for example
			// application/excel.
			return File(file.OpenRead(), "application/" + dataFormat, outputName + extendName);
		}

		/// <summary>
		/// Handles only the Val property, and always marks it handled. When Val holds a number that
		/// matches a user in users, that user's FullName is written as res. An empty Val writes
		/// nothing, and a Val that is not numeric makes Convert.ToInt64 throw inside the search.
		/// </summary>
		public void OnParsePropEvent(object sender, ParsePropEventArgs args)
		{
			if (args.PropName == "Val")
			{
				args.Handled = true;
				if (users != null && !(args.Val + "").Equals(""))
				{
					User c = users.FirstOrDefault(d => d.Id.Equals(Convert.ToInt64(args.Val + "")));
					if (c != null)
					{
						args.JObject.Add("res", (string)c.FullName);
					}
				}
			}
		}

		/// <summary>
		/// Pages the sale targets visible to the current user. Group, Employee and Listuser are
		/// written through the channel-list handlers.
		/// </summary>
		public ActionResult TargetList(int page, int start, int limit, string orderBy, int isAsc, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			int c;
			List<SaleTarget> items = _saleTargetService.GetSaleTargetPage(CurrUser.Id, limitInfo, search, orderBy,
					isAsc == 1, start, limit, out c);

			SysActionResult ret = new SysActionResult { Result = true, Data = items, Count = c };
			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseChannelListEntityEvent;
			ret.OnParseProp -= ret.DefaultParsePropEvent;
			ret.OnParseProp += OnParseChannelListPropEvent;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}



		public ActionResult ChannelApplyList(int page, int start, int limit, string orderBy, int isAsc, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			int c;
			List<ChannelApply> items = _marketService.QueryChannelApplyPage(limitInfo, search, orderBy,
					isAsc == 1, start, limit, out c);

			SysActionResult ret = new SysActionResult { Result = true, Data = items, Count = c };
			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseChannelApplyEntityEvent;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}



		/// <summary>
		/// Pages the relation history of the record with this id, filtered by status. Employees and
		/// approvers are written as flat id fields.
		/// </summary>
		public ActionResult QueryChannelRelAgentHis(int page, int start, int limit, string orderBy, int isAsc, long id, ChannelRelStatus status, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			int c;
			List<ChannelRelHis> items = _marketService.QueryChannelRelHisPage(id, status, limitInfo, search, orderBy,
					isAsc == 1, start, limit, out c);
			SysActionResult ret = new SysActionResult { Result = true, Data = items, Count = c };

			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseAgentRelRecordEntityEvent;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		public ActionResult QueryChannelRelAgentCur(int page, int start, int limit, string orderBy, int isAsc, long id, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			int c;
			List<EmployeeChannelRel> items = _marketService.QueryChannelRelCurPage(id, limitInfo, search, orderBy,
					isAsc == 1, start, limit, out c);
			SysActionResult ret = new SysActionResult { Result = true, Data = items, Count = c };
			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseAgentRelCurEntityEvent;
			ret.OnParseProp -= ret.DefaultParsePropEvent;
			ret.OnParseProp += OnParseAgentRelCurPropEvent;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// For EmployeeChannelRel only, the Channel value is read as a dictionary id and replaced
		/// by that entry's Data text. Handled is set even when the value is empty, so an empty
		/// Channel is left out.
		/// </summary>
		private void OnParseAgentRelCurPropEvent(object sender, ParsePropEventArgs args)
		{
			string type = args.EntityId;
			Object o = args.Val;
			if (type == typeof(EmployeeChannelRel).Name)
			{
				if (args.PropName == "Channel")
				{
					if (o != null && !(o + "").Equals(""))
					{
						long did = long.Parse(o + "");
						DictionaryData dict = dicts.FirstOrDefault(d => d.Id == did);
						args.JObject.Add("Channel", (string)dict.Data);
					}
					args.Handled = true;
				}
			}
		}

		/// <summary>
		/// The Hang, Apply and Cancel actions load the relations by id through _employeeDao first.
		/// The service then gets entities, not ids.
		/// </summary>
		public ActionResult BatchHang(long[] ids)
		{
			List<EmployeeChannelRel> rels = _employeeDao.FindByIds<EmployeeChannelRel>(ids);
			_marketService.BatchHang(CurrUser, rels);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Hang(long id)
		{
			EmployeeChannelRel rel = _employeeDao.FindById<EmployeeChannelRel>(id);
			_marketService.Hang(CurrUser, rel);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}
		public ActionResult BatchApply(long[] ids)
		{
			List<EmployeeChannelRel> rels = _employeeDao.FindByIds<EmployeeChannelRel>(ids);
			_marketService.BatchApply(CurrUser, rels);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Apply(long id)
		{
			EmployeeChannelRel rel = _employeeDao.FindById<EmployeeChannelRel>(id);
			_marketService.Apply(CurrUser, rel);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult BatchCancel(long[] ids)
		{
			List<EmployeeChannelRel> rels = _employeeDao.FindByIds<EmployeeChannelRel>(ids);
			_marketService.BatchCancel(CurrUser, rels);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		public ActionResult Cancel(long id)
		{
			EmployeeChannelRel rel = _employeeDao.FindById<EmployeeChannelRel>(id);
			_marketService.Cancel(CurrUser, rel);
			return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Lists the relation history for the current user's id, using the overload that takes no
		/// status.
		/// </summary>
		public ActionResult QueryCurRecords(int page, int start, int limit, string orderBy, int isAsc, string search)
		{
			LimitInfo limitInfo = CurrLimit;
			int c;
			Channel channel = _userService.GetUserChannel(CurrUser.Id);
			long channelid = channel == null ? 0 : channel.Id;

			List<ChannelRelHis> items = _marketService.QueryChannelRelHisPage(CurrUser.Id, limitInfo, search, orderBy,
					isAsc == 1, start, limit, out c); SysActionResult ret = new SysActionResult { Result = true, Data = items, Count = c };
			ret.OnParseEntity -= ret.DefaultParseEntiryEvent;
			ret.OnParseEntity += OnParseRecordsCurEntityEvent;
			return Json(ret, JsonRequestBehavior.AllowGet);
		}
		/// <summary>
		/// Emp is written as an object holding only the employee id, with the employee's name added
		/// as a flat Name. Handled is set only when an employee is found.
		/// </summary>
		public void OnParseRecordsCurEntityEvent(object sender, ParseEntityEventArgs args)
		{
			string type = args.EntityId;
			object obj = args.Entity;
			if (type == typeof(ChannelRelHis).Name)
			{
				ChannelRelHis his = obj as ChannelRelHis;
				JObject jObject = new JObject();
				if (args.PropName == "Emp")
				{
					Employee emp = _employeeService.GetEmpByChannelRelHis(his);

					if (emp != null)
					{

						jObject.Add("id", emp.Id);
						args.JObject.Add(args.PropName, jObject);
						args.Handled = true;
						args.JObject.Add("Name", emp.Name);
					}
				}



			}
		}
		/// <summary>
		/// Adds EmpId and Name for Emp, and ApproverId for Approver, as flat fields. Handled is
		/// never set.
		/// </summary>
		private void OnParseAgentRelRecordEntityEvent(object sender, ParseEntityEventArgs args)
		{
			string type = args.EntityId;
			object obj = args.Entity;
			if (type == typeof(ChannelRelHis).Name)
			{
				ChannelRelHis his = obj as ChannelRelHis;
				JObject jObject = new JObject();
				if (args.PropName == "Emp")
				{
					Employee emp = _employeeService.GetEmpByChannelRelHis(his);

					if (emp != null)
					{

						args.JObject.Add("EmpId", emp.Id);
						args.JObject.Add("Name", emp.Name);
					}
				}

				if (args.PropName == "Approver")
				{
					User approver = _userService.GetUserByChannelRelHis(his);

					if (approver != null)
					{

						args.JObject.Add("ApproverId", approver.Id);
					}
				}

			}
		}

		/// <summary>
		/// Same as the record handler for Emp, but it resolves the employee from a current
		/// EmployeeChannelRel.
		/// </summary>
		private void OnParseAgentRelCurEntityEvent(object sender, ParseEntityEventArgs args)
		{
			string type = args.EntityId;
			object obj = args.Entity;
			if (type == typeof(EmployeeChannelRel).Name)
			{
				EmployeeChannelRel his = obj as EmployeeChannelRel;
				JObject jObject = new JObject();
				if (args.PropName == "Emp")
				{
					Employee emp = _employeeService.GetEmpByEmployeeChannelRel(his);
					if (emp != null)
					{

						args.JObject.Add("EmpId", emp.Id);
						args.JObject.Add("Name", emp.Name);
					}
				}

			}
		}

		/// <summary>
		/// Each DoUpload… action writes the file through the service and answers Result true, even
		/// when file is null and nothing is done. Its JsonResult is built without AllowGet, so MVC
		/// refuses it on a GET request.
		/// </summary>
		public ActionResult DoUploadChannelTarget(string file)
		{
			if (file != null)
			{
				_marketService.DoUploadChannelTarget(file);
			}
			return Json(new SysActionResult { Result = true });
		}

		/// <summary>
		/// Each DoLoading… action returns the service's own result, adding OnParsePropEvent so that
		/// a Val property becomes a user's name. The default property handler stays attached here,
		/// unlike in RestartAgent.
		/// </summary>
		public ActionResult DoLoadingChanel(string file)
		{
			if (file != null)
			{
				SysActionResult ret = _marketService.DoLoadingChanel(file);
				ret.OnParseProp += this.OnParsePropEvent;
				return Json(ret, JsonRequestBehavior.AllowGet);
			}
			return Json(new SysActionResult { Result = true });
		}

		public ActionResult DoUploadChannelArea(string file)
		{
			if (file != null)
			{
				_marketService.DoUploadChannelArea(file);
			}
			return Json(new SysActionResult { Result = true });
		}

		public ActionResult DoLoadingChannelArea(string file)
		{
			if (file != null)
			{
				SysActionResult ret = _marketService.DoLoadingChannelArea(file);
				ret.OnParseProp += this.OnParsePropEvent;
				return Json(ret, JsonRequestBehavior.AllowGet);
			}
			return Json(new SysActionResult { Result = true });
		}

		public ActionResult DoUploadAgent(string file)
		{
			if (file != null)
			{
				_marketService.DoUploadAgent(file);
			}
			return Json(new SysActionResult { Result = true });
		}

		public ActionResult DoLoadingAgent(string file)
		{
			if (file != null)
			{
				SysActionResult ret = _marketService.DoLoadingAgent(file);
				ret.OnParseProp += this.OnParsePropEvent;
				return Json(ret, JsonRequestBehavior.AllowGet);
			}
			return Json(new SysActionResult { Result = true });
		}

		public ActionResult DoLoadingManage(string file)
		{
			if (file != null)
			{
				SysActionResult ret = _marketService.DoLoadingManage(file);
				ret.OnParseProp += this.OnParsePropEvent;
				return Json(ret, JsonRequestBehavior.AllowGet);
			}
			return Json(new SysActionResult { Result = true });
		}
		public ActionResult DoUploadManage(string file)
		{
			if (file != null)
			{
				_marketService.DoUploadManagers(file);
			}
			return Json(new SysActionResult { Result = true });
		}

		/// <summary>
		/// An exception from the Excel preview is returned as a SysActionResult built from its
		/// message, not thrown.
		/// </summary>
		public ActionResult DoLoadingExcel(string file)
		{
			if (file != null)
			{
				try
				{
					SysActionResult ret = _marketService.DoLoadingExcel(file);
					ret.OnParseProp += this.OnParsePropEvent;
					return Json(ret, JsonRequestBehavior.AllowGet);
				}
				catch (Exception e)
				{
					SysActionResult ret = new SysActionResult(e.Message);
					return Json(ret, JsonRequestBehavior.AllowGet);
				}
			}
			return Json(new SysActionResult { Result = true });
		}

		public ActionResult DoUploadExcel(string file)
		{
			if (file != null)
			{
				try
				{
					// The Excel upload gets the current user as well, and a failure is returned as
					// a SysActionResult built from its message.
					_marketService.DoUploadExcel(file, CurrUser);
				}
				catch (Exception e)
				{
					SysActionResult ret = new SysActionResult(e.Message);
					return Json(ret, JsonRequestBehavior.AllowGet);
				}
			}
			return Json(new SysActionResult { Result = true });
		}

		/// <summary>
		/// For SaleTarget only, writes the Employee user's FullName from users. Handled is set
		/// whenever the property is Employee. A value that is non-null but prints as empty is
		/// skipped without writing anything.
		/// </summary>
		public void OnParseChannelListPropEvent(object sender, ParsePropEventArgs args)
		{
			string type = args.EntityId;
			Object o = args.Val;
			if (type == typeof(SaleTarget).Name)
			{
				if (args.PropName == "Employee")
				{
					if (o != null && (o + "").Equals(""))
					{
						args.Handled = true;
						return;
					}
					if (users != null)
					{
						User cu = users.FirstOrDefault(d => d.Id.Equals(Convert.ToInt64(o + "")));
						args.JObject.Add("Employee", (string)cu.FullName);
					}
					args.Handled = true;
				}
			}
		}



		/// <summary>
		/// Result true means the channel manager is not in use, because no relation came back.
		/// Result false means it is in use.
		/// </summary>
		public ActionResult CheckChannelManagerInUse(long id)
		{
			ChannelUser channel = _userDao.FindById<ChannelUser>(id);
			EmployeeChannelRel rel = _channelService.CheckChannelManagerInUse(channel);

			if (rel == null)
			{
				return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
			}
			return Json(new SysActionResult { Result = false }, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Result true only when the service returns null or an empty list, so a single relation
		/// among the ids gives false.
		/// </summary>
		public ActionResult BatchCheckChannelManagerInUse(long[] ids)
		{
			List<ChannelUser> channels = _userDao.FindByIds<ChannelUser>(ids);
			List<EmployeeChannelRel> rel = _channelService.BatchCheckChannelManagerInUse(channels);

			if (rel == null || rel.Count == 0)
			{
				return Json(new SysActionResult { Result = true }, JsonRequestBehavior.AllowGet);
			}
			return Json(new SysActionResult { Result = false }, JsonRequestBehavior.AllowGet);
		}
		/// <summary>
		/// Status gets a StatusName label. Check gets one fixed label and every other status gets
		/// the other. Status is not marked handled.
		/// </summary>
		public void OnParseChannelApplyEntityEvent(object sender, ParseEntityEventArgs args)
		{
			string type = args.EntityId;
			Object o = args.Entity;
			if (type == typeof(ChannelApply).Name)
			{
				ChannelApply channel = o as ChannelApply;
				if (args.PropName == "Status")
				{
					if (channel.Status == ApplyStatus.Check)
					{
						args.JObject.Add("StatusName", "解冻");
					}
					else
					{
						args.JObject.Add("StatusName", "冻结");
					}
				}
				// Channel becomes {id, name} from the ChannelArea with the apply's ChannelId.
				// Handled is set only when that area exists.
				if (args.PropName == "Channel")
				{
					ChannelArea area = _userDao.GetChannelAreaById(channel.ChannelId);
					if (area != null)
					{
						JObject jObject = new JObject();
						jObject.Add("id", area.Id);
						jObject.Add("name", area.Name);
						args.JObject.Add(args.PropName, jObject);
						args.Handled = true;
					}
				}
			}
		}
		/// <summary>
		/// For SaleTarget, Group and Employee are loaded by id and written as {id, name}. Listuser
		/// uses the target's Listuser when it is set and falls back to the Employee user otherwise.
		/// </summary>
		public void OnParseChannelListEntityEvent(object sender, ParseEntityEventArgs args)
		{
			string type = args.EntityId;
			Object o = args.Entity;
			if (type == typeof(SaleTarget).Name)
			{
				SaleTarget target = o as SaleTarget;
				if (args.PropName == "Group")
				{
					Group group = _groupDao.GetById(target.Group);
					JObject jObject = new JObject();
					jObject.Add("id", group.Id);
					jObject.Add("name", group.Name);
					args.JObject.Add(args.PropName, jObject);
					args.Handled = true;
				}
				if (args.PropName == "Employee")
				{
					User user = _userDao.FindByIdLazyWithStatus<User>(target.Employee);
					JObject jObject = new JObject();
					jObject.Add("id", user.Id);
					jObject.Add("name", user.FullName);
					args.JObject.Add(args.PropName, jObject);
					args.Handled = true;
				}
				if (args.PropName == "Listuser")
				{
					if (target.Listuser != null)
					{
						User user = _userDao.FindById<User>(target.Listuser);
						JObject jObject = new JObject();
						jObject.Add("id", user.Id);
						jObject.Add("name", user.FullName);
						args.JObject.Add(args.PropName, jObject);
						args.Handled = true;
					}
					else
					{
						User user = _userDao.FindById<User>(target.Employee);
						JObject jObject = new JObject();
						jObject.Add("id", user.Id);
						jObject.Add("name", user.FullName);
						args.JObject.Add(args.PropName, jObject);
						args.Handled = true;
					}
				}
			}
		}
	}
}
