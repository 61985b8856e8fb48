/*
 * Answers an anonymous GET with the system's licence details and, when the request's device serial
 * number belongs to a user, that user's id; the serial drives the user search and selects which of
 * two JSON shapes ToJson2 returns.
 */
#region 导入的类型

using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

#endregion 导入的类型

namespace MELVABEX.Controllers
{
	///<summary>
	///<para>类性说明:客户端API接口</para>
	///<para>功能说明:所有对外api都写在这个控制器里面</para>
	///</summary>
	public partial class MobileController : BaseController
	{
		#region 方法

		//<summary>
		//	<para>功能说明:获取设备API的设备SN</para>
		//</summary>
		[SysLogFilter("获取API接口信息", 0)]
		[HttpGet]
		[IgnoreMinVersion]
		[AllowAnonymous]
		public ActionResult GetApiInfo(ICBCRMQueryFactory factory)
		{
			User user;
			string deviceSn = HDeviceSn;

			// An empty serial skips the lookup, so the reply always takes the unsuccessful branch.
			if (string.IsNullOrEmpty(deviceSn))
			{
				user = null;
			}
			else
			{
				// Loads every user into memory first; users with a null serial list are skipped
				// and the first match wins.
				user = factory.Query<User>(false, null).ToList().Where(User => User.DeviceSnList != null && User.DeviceSnList.ContainsKey(deviceSn)).FirstOrDefault<User>();
			}

			ClientFlage clientFlage = PELVORAAnswerBase.GetCurFlage();
			var systemVersionConfig = new
			{
				CompanyName = clientFlage.CMYName,
				VersionType = MELVABEXAppContext.VersionType,
				ClientName = clientFlage.CMPName,
				Sign = clientFlage.VerifyCode,
				IssueTime = clientFlage.IssueTime,
				IsLimitDay = clientFlage.ExpireOfDay.HasValue,
				ExpireOfDay = clientFlage.ExpireOfDay,
				IsLimitUser = clientFlage.NumOfUser.HasValue,
				NumOfApporve = clientFlage.NumOfAppUser,
				NumOfUser = clientFlage.NumOfUser,
				Remark = clientFlage.Tag
			};

			if (user != null)
			{
				return (ActionResult)ToJson2(true, "", "<unreadable>", new { Success = true, SN = deviceSn, ID = user.Id, Time = DateTime.Now.ToString(), SystemVersionConfig = systemVersionConfig }, null);
			}
			// No SN or ID here, but the licence summary is still sent.
			return (ActionResult)ToJson2(true, "", "<unreadable>", new { Time = DateTime.Now.ToString(), Success = false, SystemVersionConfig = systemVersionConfig }, null);
		}

		#endregion 方法
	}
}
