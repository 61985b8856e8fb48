using System;
using System.Linq;
using System.Web.Mvc;
using System.IO;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utils.Sms;
using Brivenex.QDF.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.IDAL;
using MELVABEX.Utils.Extensions;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace MELVABEX.Controllers
{
	public partial class SettingsController : BaseController
	{
		private const string AccessDeniedMessage = "<unreadable-access-denied>";
		private const string ResultTag = "<unreadable-result-tag>";
		private const string DemoVersion = "<unreadable-demo-version>";
		private const string DemoDownloadUrl = "<unreadable-demo-url>";
		private const string UpdateFailedPrefix = "<unreadable-update-failed>";
		private const string UpdateSucceededMessage = "<unreadable-update-succeeded>";
		private const string CheckFailedPrefix = "<unreadable-check-failed>";
		private const string NoUpdateMessage = "<unreadable-no-update>";

		/// <summary>
		/// Shared by every request and user: set by CheckSysUpdate and reused by ExecUpdateSys, so
		/// an install applies whatever state the last check fetched. Access is unsynchronized.
		/// </summary>
		private static PelvoraUpdateState pelvoraUpdateState;
		
		[SysLogFilter("升级超博CRM系统", 0)]
		public ActionResult ExecUpdateSys(ICBCRMQueryFactory factory, MemberShip memberShip)
		{
			if (!memberShip.IsAdmin || SysUpdateHelper.IsDemoUser(memberShip.UserName))
			{
				return ToJson(false, AccessDeniedMessage, ResultTag, null, null);
			}
			// Only fetched here when no check has run since startup or since the last successful
			// install cleared it.
			if (pelvoraUpdateState == null)
			{
				if (SysUpdateHelper.GetCurrentVersion() == DemoVersion)
				{
					pelvoraUpdateState = getDemoUpdateState();
				}
				else
				{
					try
					{
						pelvoraUpdateState = SysUpdateHelper.GetUpdateState();
					}
					catch (Exception ex)
					{
						return ToJson(false, string.Concat(UpdateFailedPrefix, ex.Message), ResultTag, null, null);
					}
				}
			}
			// A failed state stays cached, so repeated install attempts keep failing until a new
			// check replaces it.
			if (!pelvoraUpdateState.IsSuccess)
			{
				return ToJson(false, string.Concat(UpdateFailedPrefix, pelvoraUpdateState.Message), ResultTag, null, null);
			}
			try
			{
				string packagePath = SysUpdateHelper.DownloadPackage(pelvoraUpdateState.DownloadUrl, pelvoraUpdateState.Token);
				string extractPath = SysUpdateHelper.ExtractPackage(packagePath);
				SysUpdateHelper.ApplyUpdate(extractPath);
				// Runs after the new files are applied and before the restart, so it sees the
				// updated code path.
				AutoCreateCustomerTmpl(factory);
				SysUpdateHelper.RestartApplication();
				// Cleared only after every step succeeded; on an exception the old state is kept
				// for a retry.
				pelvoraUpdateState = null;
				return ToJson(true, UpdateSucceededMessage, ResultTag, null, null);
			}
			catch (Exception ex)
			{
				return ToJson(false, string.Concat(UpdateFailedPrefix, ex.Message), ResultTag, null, null);
			}
		}
		
		[SysLogFilter("检测超博CRM系统是否有升级版本", 0)]
		public ActionResult CheckSysUpdate(ICBCRMQueryFactory factory, MemberShip memberShip)
		{
			if (!memberShip.IsAdmin || SysUpdateHelper.IsDemoUser(memberShip.UserName))
			{
				return ToJson(false, AccessDeniedMessage, ResultTag, null, null);
			}
			// The demo edition never contacts the update service and never touches ClientFlage.
			if (SysUpdateHelper.GetCurrentVersion() == DemoVersion)
			{
				pelvoraUpdateState = getDemoUpdateState();
			}
			else
			{
				try
				{
					pelvoraUpdateState = SysUpdateHelper.GetUpdateState();
					ClientFlage clientFlage = factory.Create<ClientFlage>(false, null).FirstOrDefault();
					// Only the first ClientFlage row is kept in step; with no row the day is not
					// recorded.
					if ((object)clientFlage != null && clientFlage.UpdateOfDay != pelvoraUpdateState.UpdateOfDay)
					{
						clientFlage.UpdateOfDay = pelvoraUpdateState.UpdateOfDay;
						factory.Dao.Update(clientFlage, "", null);
						factory.Dao.Flush();
						// The cache is cleared only when the stored day actually changed.
						SysUpdateHelper.ClearCache();
					}
				}
				catch (Exception ex)
				{
					return ToJson(false, string.Concat(CheckFailedPrefix, ex.Message), ResultTag, null, null);
				}
			}
			if (!pelvoraUpdateState.IsSuccess)
			{
				return ToJson(false, string.Concat(CheckFailedPrefix, pelvoraUpdateState.Message), ResultTag, null, null);
			}
			CheckUpdateableResult result = SysUpdateHelper.CheckUpdateable(pelvoraUpdateState.DownloadUrl, pelvoraUpdateState.Token);
			if (result == null || !result.Updateable)
			{
				return ToJson(false, NoUpdateMessage, ResultTag, null, null);
			}
			// Updateable is always true here; the update info travels as a JSON string in the
			// message field.
			return ToJson(result.Updateable, JsonConvert.SerializeObject(result.UpdateInfo), ResultTag, null, null);
		}
		
		private PelvoraUpdateState getDemoUpdateState()
		{
			PelvoraUpdateState state = new PelvoraUpdateState();
			state.IsSuccess = true;
			state.Message = "";
			state.Token = Guid.NewGuid().ToString();
			state.Version = SysUpdateHelper.GetCurrentVersion();
			state.UpdateOfDay = 0;
			state.DownloadUrl = DemoDownloadUrl;
			return state;
		}
	}
}
