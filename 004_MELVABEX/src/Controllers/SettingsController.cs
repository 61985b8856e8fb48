/*
 * Checks for and applies a system upgrade, only for super administrators who are not on a trial
 * account. CheckSysUpdate refreshes the update state, syncs a stored day counter and returns the
 * package info. ExecUpdateSys reuses the cached state, or fetches it if none is cached, then
 * downloads, extracts, installs, creates templates and restarts. Both actions share one static
 * state field, so an earlier check lets the upgrade skip the remote lookup. On the demo version, a
 * locally built state replaces the remote check.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.IO;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Brivenex.QDF.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Brivenex.QDF.IDAL;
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
		/// Static, so it is shared by every request and controller instance; null means no state is
		/// cached.
		/// </summary>
		private static PelvoraUpdateState pelvoraUpdateState;
		
		[SysLogFilter("升级超博CRM系统", 0)]
		public ActionResult ExecUpdateSys(ICBCRMQueryFactory factory, MemberShip memberShip)
		{
			if (!memberShip.IsSuperAdmin || memberShip.Current.IsTryAccount)
			{
				return ToJson(false, AccessDeniedMessage, ResultTag, null, null);
			}
			// Fetches only when nothing is cached, so a cached state is reused as is until a
			// successful upgrade clears it.
			if (pelvoraUpdateState == null)
			{
				if (MELVABEXAppContext.Version.ToString() == DemoVersion)
				{
					pelvoraUpdateState = getDemoUpdateState();
				}
				else
				{
					try
					{
						pelvoraUpdateState = MELVABEXUpdateManager.CheckPelvoraUpdate();
					}
					catch (Exception ex)
					{
						return ToJson(false, string.Concat(UpdateFailedPrefix, ex.Message), ResultTag, null, null);
					}
				}
			}
			if (!pelvoraUpdateState.IsUpdateEbale)
			{
				return ToJson(false, string.Concat(UpdateFailedPrefix, pelvoraUpdateState.Message), ResultTag, null, null);
			}
			try
			{
				// Each step feeds the next: the download returns the package path, extraction
				// returns the folder, and the install runs from that folder. If any step throws,
				// the catch returns failure and the cached state stays for a retry.
				string packagePath = MELVABEXUpdateManager.DownloadUpdatePack(pelvoraUpdateState.VersionName, pelvoraUpdateState.UpdateArea);
				string extractPath = MELVABEXUpdateManager.DecompressionPackage(packagePath);
				MELVABEXUpdateManager.UpdateTheCRMNow(extractPath);
				AutoCreateCustomerTmpl(factory);
				MELVABEXUpdateManager.RestartApp();
				// Cleared only after success, so the next upgrade checks again.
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
			if (!memberShip.IsSuperAdmin || memberShip.Current.IsTryAccount)
			{
				return ToJson(false, AccessDeniedMessage, ResultTag, null, null);
			}
			// Unlike ExecUpdateSys, this always replaces the cached state.
			if (MELVABEXAppContext.Version.ToString() == DemoVersion)
			{
				pelvoraUpdateState = getDemoUpdateState();
			}
			else
			{
				try
				{
					pelvoraUpdateState = MELVABEXUpdateManager.CheckPelvoraUpdate();
					ClientFlage clientFlage = factory.Create<ClientFlage>(false, null).FirstOrDefault();
					// Saves only when the day value differs: stored 3 and remote 5 sets the row to
					// 5, submits it and calls ResetOk. With no row, nothing is saved.
					if ((object)clientFlage != null && clientFlage.UpdateOfDay != pelvoraUpdateState.UpdateOfDay)
					{
						clientFlage.UpdateOfDay = pelvoraUpdateState.UpdateOfDay;
						factory.Repository.Update(clientFlage, "", null);
						factory.Repository.SubmitChange();
						PELVORAAnswerBase.ResetOk();
					}
				}
				catch (Exception ex)
				{
					return ToJson(false, string.Concat(CheckFailedPrefix, ex.Message), ResultTag, null, null);
				}
			}
			if (!pelvoraUpdateState.IsUpdateEbale)
			{
				return ToJson(false, string.Concat(CheckFailedPrefix, pelvoraUpdateState.Message), ResultTag, null, null);
			}
			CheckUpdateableResult result = MELVABEXUpdateManager.CheckUpdateable(pelvoraUpdateState.VersionName, pelvoraUpdateState.UpdateArea);
			// A null result counts as no update available.
			if (result == null || !result.IsUpdateEbale)
			{
				return ToJson(false, NoUpdateMessage, ResultTag, null, null);
			}
			// IsUpdateEbale is always true here; the update info travels as a JSON string in the
			// message field.
			return ToJson(result.IsUpdateEbale, JsonConvert.SerializeObject(result.UpdatePackageInfo), ResultTag, null, null);
		}
		
		/// <summary>
		/// Builds an enabled state with a random area GUID and day 0; VersionName ends as
		/// DemoDownloadUrl because the later assignment wins.
		/// </summary>
		private PelvoraUpdateState getDemoUpdateState()
		{
			PelvoraUpdateState state = new PelvoraUpdateState();
			state.IsUpdateEbale = true;
			state.Message = "";
			state.UpdateArea = Guid.NewGuid().ToString();
			state.VersionName = MELVABEXAppContext.Version.ToString();
			state.UpdateOfDay = 0;
			state.VersionName = DemoDownloadUrl;
			return state;
		}
	}
}
