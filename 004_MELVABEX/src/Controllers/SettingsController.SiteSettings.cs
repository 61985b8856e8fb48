/*
 * Serves JSON endpoints for the settings screens: area lists, company info, global settings,
 * customer module settings and named configuration entries. Read actions query through the
 * injected ICBCRMQueryFactory or a bound entity and wrap the result with base.ToJson. Two of them,
 * SiteGolbal and CustomerSettings, pass ToJson a callback. When the result succeeded, that
 * callback calls AddUserActionFieldByDefault once per right id, adding one boolean per right to
 * the reply's data. Each write action first calls checkSettingAuth with a right id and answers
 * with a failure message when refused; otherwise it hands the bound entity to that entity's own
 * save method.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Spring.Context;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utility;
namespace MELVABEX.Controllers
{
	public partial class SettingsController : BaseController
	{
		/// <summary>
		/// Returns the enabled, non-recycled areas for the area picker. It runs two raw SQL queries
		/// through factory.NRepository.Find and turns each row into an Areastat with an empty Type.
		/// </summary>
		[HttpGet, SysLogFilter("查看全部城市列表", 1)]
		public ActionResult GetAreaLocationsAll(ICBCRMQueryFactory factory, long id, string type)
		{
			// Selects every area row that is out of the recycle bin and available, ordered by
			// sortnumber and then by id so ties keep a stable order.
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("WITH cte_select AS (SELECT ArEaID, AreaName, isocode, AreaNumber, upid, isenabled, ");
			stringBuilder.Append("sortnumber, a.id FROM area as a where inrecyclebin =0 and isavailable=1) SELECT * FROM cte_select ORDER BY sortnumber,id");
			DataSet dataSet = factory.NRepository.Find(new string[]
			{
				stringBuilder.ToString()
			});
			List<Areastat> list = new List<Areastat>();
			foreach (DataRow dataRow in dataSet.Tables[0].Rows)
			{
				Areastat areastat = new Areastat();
				// The id is read as a string and then parsed, so a null ArEaID would make the row
				// fail rather than give zero.
				areastat.Uid = Convert.ToInt64(dataRow["ArEaID"].ToString());
				areastat.Label = Convert.ToString(dataRow["AreaName"]);
				areastat.Type = "";
				list.Add(areastat);
			}
			StringBuilder stringBuilder2 = new StringBuilder();
			stringBuilder2.Append("SELECT AreaID,IsoCode,AreaNumber,AreaName,Description,SortNumber, IsLocation, isavailable,");
			// Keeps areas whose ancestorpath matches '_,1,%' or whose fatherid is 0. In the LIKE
			// pattern '_' matches exactly one character, so "5,1,9" matches but "12,1,9" does not.
			// The subquery counts live accounts whose cnoCode is '1' joined to the area's
			// AreaNumber; for AreaNumber "23" it counts cnoCode "123".
			stringBuilder2.Append(" (SELECT Count(1) FROM account where inrecyclebin =0 and IsAvailable=1 and a.cnoCode = '1'+a.AreaNumber) as accountCount from area as a where (ancestorpath like '_,1,%' or fatherid=0) and inrecyclebin =0 and isavailable=1 ORDER BY a.sortnumber,a.id");
			DataSet dataSet2 = factory.NRepository.Find(new string[]
			{
				stringBuilder2.ToString()
			});
			List<Areastat> list2 = new List<Areastat>();
			foreach (DataRow dataRow2 in dataSet2.Tables[0].Rows)
			{
				Areastat areastat2 = new Areastat();
				// The query selects AreaID while this reads "ArEaID". DataRow column lookup
				// ignores case, so both name the same column.
				areastat2.Uid = Convert.ToInt64(dataRow2["ArEaID"].ToString());
				areastat2.Label = Convert.ToString(dataRow2["AreaName"]);
				areastat2.Type = "";
				list2.Add(areastat2);
			}
			List<string> alist = new List<string>();
			// The reply always carries an empty FourAreaList and an empty Alist next to the areas
			// from the second query.
			var data = new
			{
				FourAreaList = new List<FourAreaList>(),
				Alist = alist,
				Areastats = list2
			};
			return base.ToJson(true, "", "", data, null);
		}

		/// <summary>
		/// Saves the company record. It needs right 9110003, which is the same right that gates
		/// UpdateCustomerSettings.
		/// </summary>
		[HttpPost, SysLogFilter("保存单位信息", 0)]
		public ActionResult UpdateCompanyInfo(MemberShip memberShip, CompanyInfo company, long id)
		{
			if (!this.checkSettingAuth(memberShip, 9110003L))
			{
				return base.ToJson(false, "没有操作权限 ", "", null, null);
			}
			// An id of 0 means a new record, so it goes through Save(null); any other id updates
			// the existing row.
			if (id == 0L)
			{
				company.Save(null);
			}
			else
			{
				company.Update();
			}
			// rootGroup is static on BaseController, so clearing it here affects every controller
			// instance in the process, not just this request.
			BaseController.rootGroup = null;
			return base.ToJson(true, "保存成功！", "", null, null);
		}

		[HttpGet, SysLogFilter("查看系统全局设置", 1)]
		public ActionResult SiteGolbal(ICBCRMQueryFactory factory)
		{
			// Loads every Golbal row without a filter; the client receives the full set of global
			// settings.
			List<Golbal> globals = factory.Query<Golbal>().ToList<Golbal>();
			// Counts only users that are out of the recycle bin and still available.
			int userCount = factory.Query<User>().Count((User d) => d.InRecycleBin == false && d.IsAvailable == true);
			var data = new
			{
				Globals = globals,
				UserCount = userCount
			};
			// The callback does nothing when d.Result is false. Otherwise it registers one handler
			// per right id, and each handler adds a boolean field named by that id to the reply
			// data.
			return base.ToJson(true, "", "", data, delegate(SysActionResult d)
			{
				if (!d.Result)
				{
					return;
				}
				// The order of these calls only sets the order in which handlers are added. Each
				// id maps to its own key, so the order does not change the values.
				AddUserActionFieldByDefault(d, 470006u);
				AddUserActionFieldByDefault(d, 470001u);
				AddUserActionFieldByDefault(d, 470008u);
				AddUserActionFieldByDefault(d, 470010u);
				AddUserActionFieldByDefault(d, 470009u);
				AddUserActionFieldByDefault(d, 470011u);
				AddUserActionFieldByDefault(d, 470012u);
				AddUserActionFieldByDefault(d, 470014u);
				AddUserActionFieldByDefault(d, 470015u);
				AddUserActionFieldByDefault(d, 470016u);
				AddUserActionFieldByDefault(d, 470017u);
				AddUserActionFieldByDefault(d, 470018u);
				AddUserActionFieldByDefault(d, 470019u);
				AddUserActionFieldByDefault(d, 470020u);
				AddUserActionFieldByDefault(d, 470021u);
				AddUserActionFieldByDefault(d, 470022u);
				AddUserActionFieldByDefault(d, 470035u);
				AddUserActionFieldByDefault(d, 470036u);
				AddUserActionFieldByDefault(d, 470037u);
				AddUserActionFieldByDefault(d, 470038u);
				AddUserActionFieldByDefault(d, 470050u);
				AddUserActionFieldByDefault(d, 470051u);
				AddUserActionFieldByDefault(d, 470052u);
				AddUserActionFieldByDefault(d, 470053u);
				AddUserActionFieldByDefault(d, 470054u);
				AddUserActionFieldByDefault(d, 470055u);
				AddUserActionFieldByDefault(d, 470056u);
				AddUserActionFieldByDefault(d, 470057u);
				AddUserActionFieldByDefault(d, 470058u);
				AddUserActionFieldByDefault(d, 470059u);
				AddUserActionFieldByDefault(d, 470060u);
				AddUserActionFieldByDefault(d, 470067u);
				AddUserActionFieldByDefault(d, 470068u);
				AddUserActionFieldByDefault(d, 470069u);
				AddUserActionFieldByDefault(d, 470070u);
				AddUserActionFieldByDefault(d, 470071u);
				AddUserActionFieldByDefault(d, 470072u);
				AddUserActionFieldByDefault(d, 470073u);
				AddUserActionFieldByDefault(d, 470074u);
				AddUserActionFieldByDefault(d, 470075u);
				AddUserActionFieldByDefault(d, 470076u);
				AddUserActionFieldByDefault(d, 470077u);
				AddUserActionFieldByDefault(d, 470078u);
				AddUserActionFieldByDefault(d, 470079u);
				AddUserActionFieldByDefault(d, 470080u);
				AddUserActionFieldByDefault(d, 470081u);
				AddUserActionFieldByDefault(d, 470082u);
				AddUserActionFieldByDefault(d, 470088u);
				AddUserActionFieldByDefault(d, 470089u);
				AddUserActionFieldByDefault(d, 470090u);
				AddUserActionFieldByDefault(d, 470091u);
				AddUserActionFieldByDefault(d, 470092u);
				AddUserActionFieldByDefault(d, 470093u);
				AddUserActionFieldByDefault(d, 470094u);
				AddUserActionFieldByDefault(d, 470095u);
				AddUserActionFieldByDefault(d, 470040u);
				AddUserActionFieldByDefault(d, 470041u);
				AddUserActionFieldByDefault(d, 470042u);
				AddUserActionFieldByDefault(d, 470061u);
				AddUserActionFieldByDefault(d, 470062u);
				AddUserActionFieldByDefault(d, 470063u);
				AddUserActionFieldByDefault(d, 470083u);
				AddUserActionFieldByDefault(d, 470084u);
				AddUserActionFieldByDefault(d, 4100347u);
				AddUserActionFieldByDefault(d, 4100348u);
				AddUserActionFieldByDefault(d, 4100349u);
				AddUserActionFieldByDefault(d, 4100350u);
				AddUserActionFieldByDefault(d, 4100351u);
				AddUserActionFieldByDefault(d, 4100352u);
				AddUserActionFieldByDefault(d, 4100353u);
				AddUserActionFieldByDefault(d, 4100354u);
				AddUserActionFieldByDefault(d, 4100355u);
				AddUserActionFieldByDefault(d, 4100356u);
				AddUserActionFieldByDefault(d, 4100357u);
				AddUserActionFieldByDefault(d, 4100358u);
				AddUserActionFieldByDefault(d, 4100359u);
				AddUserActionFieldByDefault(d, 4100360u);
				AddUserActionFieldByDefault(d, 4100361u);
				AddUserActionFieldByDefault(d, 4100362u);
				AddUserActionFieldByDefault(d, 4100437u);
				AddUserActionFieldByDefault(d, 4100438u);
				AddUserActionFieldByDefault(d, 4100439u);
				AddUserActionFieldByDefault(d, 4100440u);
				AddUserActionFieldByDefault(d, 4100441u);
				AddUserActionFieldByDefault(d, 4100442u);
				AddUserActionFieldByDefault(d, 4100443u);
				AddUserActionFieldByDefault(d, 4100444u);
				AddUserActionFieldByDefault(d, 4100445u);
				AddUserActionFieldByDefault(d, 4100446u);
				AddUserActionFieldByDefault(d, 102003u);
				AddUserActionFieldByDefault(d, 102016u);
				AddUserActionFieldByDefault(d, 102017u);
				AddUserActionFieldByDefault(d, 102010u);
				AddUserActionFieldByDefault(d, 102012u);
				AddUserActionFieldByDefault(d, 102011u);
				AddUserActionFieldByDefault(d, 102008u);
				AddUserActionFieldByDefault(d, 102015u);
				AddUserActionFieldByDefault(d, 102020u);
				AddUserActionFieldByDefault(d, 102019u);
				AddUserActionFieldByDefault(d, 102018u);
				// 103003 is registered here and again three lines below. Both handlers write the
				// same key with the same value, so the reply holds that field once.
				AddUserActionFieldByDefault(d, 103003u);
				AddUserActionFieldByDefault(d, 103001u);
				AddUserActionFieldByDefault(d, 103008u);
				AddUserActionFieldByDefault(d, 103003u);
				AddUserActionFieldByDefault(d, 103012u);
				AddUserActionFieldByDefault(d, 103011u);
				AddUserActionFieldByDefault(d, 103010u);
				AddUserActionFieldByDefault(d, 103009u);
				AddUserActionFieldByDefault(d, 103015u);
				AddUserActionFieldByDefault(d, 103014u);
				AddUserActionFieldByDefault(d, 103013u);
				AddUserActionFieldByDefault(d, 103020u);
				AddUserActionFieldByDefault(d, 103019u);
				AddUserActionFieldByDefault(d, 103018u);
				AddUserActionFieldByDefault(d, 103021u);
				AddUserActionFieldByDefault(d, 103026u);
				AddUserActionFieldByDefault(d, 103025u);
				AddUserActionFieldByDefault(d, 103024u);
				AddUserActionFieldByDefault(d, 103030u);
				AddUserActionFieldByDefault(d, 103032u);
				AddUserActionFieldByDefault(d, 103034u);
				AddUserActionFieldByDefault(d, 103036u);
				AddUserActionFieldByDefault(d, 103038u);
				AddUserActionFieldByDefault(d, 103040u);
				AddUserActionFieldByDefault(d, 103042u);
				AddUserActionFieldByDefault(d, 103044u);
				AddUserActionFieldByDefault(d, 103046u);
				AddUserActionFieldByDefault(d, 506004u);
				AddUserActionFieldByDefault(d, 506005u);
				AddUserActionFieldByDefault(d, 506006u);
				AddUserActionFieldByDefault(d, 506007u);
				AddUserActionFieldByDefault(d, 506008u);
				AddUserActionFieldByDefault(d, 506010u);
				AddUserActionFieldByDefault(d, 506011u);
				AddUserActionFieldByDefault(d, 506009u);
				AddUserActionFieldByDefault(d, 4200157u);
				AddUserActionFieldByDefault(d, 4200158u);
				AddUserActionFieldByDefault(d, 4200159u);
				AddUserActionFieldByDefault(d, 4200160u);
				AddUserActionFieldByDefault(d, 4200161u);
				AddUserActionFieldByDefault(d, 4200162u);
				AddUserActionFieldByDefault(d, 4200163u);
				AddUserActionFieldByDefault(d, 4200164u);
				AddUserActionFieldByDefault(d, 4200165u);
				AddUserActionFieldByDefault(d, 4200166u);
				AddUserActionFieldByDefault(d, 4200167u);
				AddUserActionFieldByDefault(d, 4200168u);
				AddUserActionFieldByDefault(d, 4200169u);
				AddUserActionFieldByDefault(d, 4200170u);
				AddUserActionFieldByDefault(d, 4200171u);
				AddUserActionFieldByDefault(d, 4200172u);
				AddUserActionFieldByDefault(d, 30006u);
				AddUserActionFieldByDefault(d, 30007u);
				AddUserActionFieldByDefault(d, 30008u);
				AddUserActionFieldByDefault(d, 30009u);
				AddUserActionFieldByDefault(d, 30010u);
				AddUserActionFieldByDefault(d, 30011u);
				AddUserActionFieldByDefault(d, 4200173u);
				AddUserActionFieldByDefault(d, 4200174u);
				AddUserActionFieldByDefault(d, 4200175u);
				AddUserActionFieldByDefault(d, 4200176u);
				AddUserActionFieldByDefault(d, 4200177u);
				AddUserActionFieldByDefault(d, 4200178u);
				AddUserActionFieldByDefault(d, 4200179u);
				AddUserActionFieldByDefault(d, 4200180u);
				AddUserActionFieldByDefault(d, 4200181u);
				AddUserActionFieldByDefault(d, 4200182u);
				AddUserActionFieldByDefault(d, 4200183u);
				AddUserActionFieldByDefault(d, 4200184u);
				AddUserActionFieldByDefault(d, 4200185u);
				AddUserActionFieldByDefault(d, 4200186u);
				AddUserActionFieldByDefault(d, 4200187u);
				AddUserActionFieldByDefault(d, 4200188u);
				AddUserActionFieldByDefault(d, 30012u);
				AddUserActionFieldByDefault(d, 30013u);
				AddUserActionFieldByDefault(d, 30014u);
				AddUserActionFieldByDefault(d, 30015u);
				AddUserActionFieldByDefault(d, 30016u);
				AddUserActionFieldByDefault(d, 30017u);
			});
		}

		[HttpPost, SysLogFilter("保存系统全局设置", 0)]
		public ActionResult SiteGolbal(MemberShip memberShip, ICBCRMQueryFactory factory, List<Golbal> globals)
		{
			// Saving global settings needs right 9120003. This is a different right from the
			// 9110003 that gates company and customer settings.
			if (!this.checkSettingAuth(memberShip, 9120003L))
			{
				return base.ToJson(false, "没有操作权限", "", null, null);
			}
			// An empty list, or none posted (the binder then gives null), is refused with a message saying the mailbox must be configured first.
			// SetGlobals is called through the first item but receives the whole list, so every
			// posted entry is saved in a single call.
			if (globals?.Count > 0)
			{
				globals[0].SetGlobals(globals);
				return base.ToJson(true, "保存成功", "", null, null);
			}
			return base.ToJson(false, "保存失败，修改系统全局设置前请先配置邮箱!", "", null, null);
		}

		[HttpGet, SysLogFilter("查看客户模块设置", 1)]
		public ActionResult CustomerSettings(ICBCRMQueryFactory factory)
		{
			// FirstOrDefault yields null when no SettingCustomer exists. The reply is then still a
			// success, with null data.
			SettingCustomer item = factory.Create<SettingCustomer>().FirstOrDefault<SettingCustomer>();
			return base.ToJson(true, "", "", item, delegate(SysActionResult d)
			{
				if (!d.Result)
				{
					return;
				}
				// Adds four right flags, 3111007 and 3111009 through 3111011, to the customer
				// settings reply.
				AddUserActionFieldByDefault(d, 3111007u);
				AddUserActionFieldByDefault(d, 3111009u);
				AddUserActionFieldByDefault(d, 3111010u);
				AddUserActionFieldByDefault(d, 3111011u);
			});
		}

		[HttpPost, SysLogFilter("编辑客户模块设置", 0)]
		public ActionResult UpdateCustomerSettings(MemberShip memberShip, SettingCustomer customer, long id)
		{
			if (!this.checkSettingAuth(memberShip, 9110003L))
			{
				return base.ToJson(false, "没有操作权限 ", "", null, null);
			}
			// The record is saved whatever id holds; choosing between insert and update is left to
			// SettingCustomer.Save.
			customer.Save();
			return base.ToJson(true, "保存成功！", "", null, null);
		}

		[HttpGet, SysLogFilter("查看办公模块设置", 1)]
		public ActionResult OfficeSettings()
		{
			// Replies success with no data and no right flags; only the SysLogFilter attribute
			// distinguishes this action from RecordSettings.
			return base.ToJson(true, "", "", null, null);
		}

		[HttpGet, SysLogFilter("查看客户记事模块设置", 1)]
		public ActionResult RecordSettings()
		{
			return base.ToJson(true, "", "", null, null);
		}

		[HttpGet]
		public ActionResult GetSettingConfigs(SettingConfigs config, string cname)
		{
			// Returns all entries for the group cname, as produced by SettingConfigs.Get; the
			// bound config object only serves as the receiver.
			List<SettingConfigs> item = config.Get(cname);
			return base.ToJson(true, "", "", item, null);
		}

		[HttpGet]
		public ActionResult GetSettingConfigNmae(SettingConfigs config, string cname, string name)
		{
			// Looks up one entry by group cname and key name, using the values passed as separate
			// query parameters.
			SettingConfigs item = config.GetConfig(cname, name);
			return base.ToJson(true, "", "", item, null);
		}

		[HttpPost, SysLogFilter("编辑设置信息", 0)]
		public ActionResult UpdateSettingConfigs(MemberShip memberShip, SettingConfigs config, List<SettingConfigs> configs)
		{
			// Both bulk and single configuration edits need right 9010000.
			if (!this.checkSettingAuth(memberShip, 9010000L))
			{
				return base.ToJson(false, "没有操作权限 ", "", null, null);
			}
			// The posted list is handed whole to Set on the bound object, so the entries are saved
			// in one call.
			config.Set(configs);
			return base.ToJson(true, "编辑设置信息成功 ", "", null, null);
		}

		[HttpGet]
		public ActionResult GetSettingConfigsOne(SettingConfigs config)
		{
			// The lookup keys come from the bound object's own Cname and Name. The reply wraps
			// the result as { item } rather than sending it bare.
			SettingConfigs item = config.GetConfig(config.Cname, config.Name);
			return base.ToJson(true, "", "", new
			{
				item
			}, null);
		}

		[HttpPost, SysLogFilter("编辑设置信息", 0)]
		public ActionResult UpdateSettingConfigsOne(MemberShip memberShip, SettingConfigs config)
		{
			if (!this.checkSettingAuth(memberShip, 9010000L))
			{
				return base.ToJson(false, "没有操作权限 ", "", null, null);
			}
			// Cname, Name and Value are all taken from the single posted object. Only that one
			// entry is changed, whereas UpdateSettingConfigs passes a whole list to Set.
			config.SetConfig(config.Cname, config.Name, config.Value);
			return base.ToJson(true, "编辑设置信息成功 ", "", null, null);
		}

		/// <summary>
		/// Grants access only when a MemberShip is present, its current user has a non-empty
		/// UserName, and HasAuthorize approves resourceId. The null test comes first so that
		/// memberShip.Current is never read on a null reference.
		/// </summary>
		private bool checkSettingAuth(MemberShip memberShip, long resourceId)
		{
			// AuthCheckBehavior.Return is passed so that a refusal comes back as false, which the
			// callers turn into a failure message.
			return memberShip != null && !string.IsNullOrEmpty(memberShip.Current.UserName) && memberShip.HasAuthorize(resourceId, 0L, AuthCheckBehavior.Return);
		}

		/// <summary>
		/// Adds to a reply, when its data is written, a field named by the right's id telling
		/// whether the signed-in member holds that right.
		/// </summary>
		private void AddUserActionFieldByDefault(SysActionResult d, uint resourceId)
		{
			// The identity comes from the session manager rather than from a bound parameter, so
			// this works inside ToJson callbacks that have no MemberShip argument.
			MemberShip memberShip = MELVABEXSessionManager.Identity(null);
			// The right is checked once, when the handler is registered, and the closure captures
			// the result. Every later parse event reuses that value instead of checking again.
			bool allowed = memberShip != null && memberShip.Current != null && memberShip.HasAuthorize(resourceId, 0L, AuthCheckBehavior.Return);
			// Each call subscribes one more handler to OnParseEntity. Calling this method n times
			// therefore makes every parse event run n handlers.
			d.OnParseEntity += delegate(object sender, ParseEntityEventArgs e)
			{
				// Only the top-level reply Data gets the flag; nested entities parsed into the
				// same reply are skipped. A null JObject is also skipped.
				if (e.Entity == d.Data && e.JObject != null)
				{
					// The key is the decimal id, so for 470006 the reply gains "470006": true or
					// false. The indexer overwrites an existing key instead of throwing.
					e.JObject[resourceId.ToString()] = allowed;
				}
			};
		}
	}
}
