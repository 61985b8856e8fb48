using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using System.Runtime.CompilerServices;
using System.Web.Security;
using System.Web.Routing;
using Brivenex.QDF.IDAL;
using Newtonsoft.Json;

namespace MELVABEX.Controllers {
	/// <summary>
	///  控制器基础类
	/// </summary>
	public partial class BaseController : Controller {

		/// <summary>
		/// 自动检查过期销售机会
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AutoCheckExpireSales(object sender, object e) {
			List<SalesOpportunities> expireList = null;
			#region 为一下种变量赋值
			var o = new {
				now = DateTime.Now,				//取当前时间
				shelve = 10303L,		//丢弃状态
				success = 10302L		//销售成功的状态
			};
			#endregion
			#region 查找所有预计签约时间不为空，并且已经过期的销售机会
			// Rows already discarded or successful are excluded so reruns do not process them
			// again; a null signing date never matches the comparison.
			expireList = ((BackgroundServicesArgs)e).Repository.Queryable<SalesOpportunities>("", "", "").Where(x => x.ExpectSigningDate < o.now && x.State != o.shelve && x.State != o.success).ToList();
			#endregion
			//从数据库中删除销售机会
			#region 循环将销售机会的状态改为 丢弃
			foreach (var item in expireList) {
				// The state is set before Delete, but the row is removed at SubmitChange, so the new
				// state is never persisted.
				item.State = o.shelve;
				((BackgroundServicesArgs)e).Repository.Delete(item);
			}
			((BackgroundServicesArgs)e).Repository.SubmitChange();
			#endregion
			#region 输出日志
			// The count is the number selected, logged after SubmitChange succeeds.
			log.Debug("待删除销售机会: " + expireList.Count);
			#endregion
		}

		/// <summary>
		/// 自动检查过期合同
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AutoCheckDoneContract(object sender, object e) {
			long lastStage = 112013L;
			List<Contract> expireList = null;
			#region 为以下3种变量赋值
			var o = new {
				now = DateTime.Now,				//取当前时间
				done = 112002L,		//合同完成的状态
				stop = 112003L		//合同终止的状态
			};
			#endregion
			#region 查找所有结束时间早于当前时间，并且状态不为 已完成，不为 已终止 的合同
			expireList = ((BackgroundServicesArgs)e).Repository.Queryable<Contract>("", "", "").Where(x => x.EndDate < o.now && x.State != o.done && x.State != o.stop).ToList();
			#endregion
			#region 循环将合同的状态改为 完成
			foreach (var item in expireList) {
				item.State = o.done;
				item.CurrentStage = lastStage;
				((BackgroundServicesArgs)e).Repository.Update(item);
			}
			((BackgroundServicesArgs)e).Repository.SubmitChange();
			#endregion
			#region 输出日志
			log.Debug("待处理过期合同: " + expireList.Count);
			#endregion
		}
		/// <summary>
		/// 自动检查国际区客户
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void InternationalBackgroundServices(object sender, object args) {

			SettingCustomer setting = null;
			List<Customer> expireList = null;
			List<Exception> lastExceptions = null;
			Int32? lastDays = null;
			// Only the setting with the highest Version is used; if none exists, release is off,
			// or the protection days are unset, nothing is released.
			setting = ((BackgroundServicesArgs)args).QueryFactory.Query<SettingCustomer>(false, null).OrderByDescending(x => x.Version).FirstOrDefault();
			if (setting == null) {
				return;
			}
			///检测平台自动释放
			if (!setting.IsAutoRelease) {
				return;
			}
			lastDays = setting.CustomerProtectDays;
			if (lastDays == null) {
				return;
			}
			#region 为一下种变量赋值
			// Customers whose count time is at or before now minus the protection days are due;
			// with 30 days, anything counted 30 or more days ago qualifies.
			var o = new {
				expireDate = DateTime.Now.AddDays(-lastDays.Value)
			};
			#endregion
			#region 查找所有过期沉睡的客户
			expireList =
				((BackgroundServicesArgs)args).QueryFactory.Query<Customer>(false, null).Where(
							t => t.InRecycleBin == false && t.OwnerType == 0
							&& t.FirstSign == (DateTime?)null && t.IwCountTime <= o.expireDate).ToList();
			#endregion
			#region 将过期沉睡的客户释放到国际区
			lastExceptions = new List<Exception>();
			foreach (var item in expireList) {
				item.SetRepository(((BackgroundServicesArgs)args).Repository);
				try {
					// Each customer is attempted even if an earlier one throws; failures are only
					// collected so the rest of the batch still runs.
					item.MoveToInternational(lastDays.Value);//客户释放方法
				} catch (Exception ex) {
					lastExceptions.Add(ex);
				}
			}
			// If any customer failed, the method returns before SubmitChange, so none of the changes made
			// in this run are written and the count is not logged.
			if (lastExceptions.Count > 0) {
				MELVABEX.Utils.MELVABEXAppContext.log.Debug("自动释放国际区客户出现异常");
				foreach (var exObj in lastExceptions) {
					MELVABEX.Utils.MELVABEXAppContext.log.Debug(exObj);
				}
				return;
			}
			((BackgroundServicesArgs)args).Repository.SubmitChange();
			#endregion
			#region 输出日志
			log.Debug("待释放到国际区客户数量: " + expireList.Count);
			#endregion
		}
 
	}
}
