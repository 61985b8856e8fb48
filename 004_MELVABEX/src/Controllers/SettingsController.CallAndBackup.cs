/*
 * Serves the settings screen's JSON endpoints for the incoming-call pop-up and for database
 * backups, and switches a user's default role. The guarded actions check the caller's rights
 * first. Each action then reads or writes through a query factory and answers via ToJson with a
 * success flag and message. Pop-up settings and backup list rows go through two private helpers,
 * which pick update or delete versus save by whether the model's id is positive and then submit
 * the change. Backup files and the auto-backup schedule belong to MELVABEXDataBaseBackup, whose
 * lastAutoBackupTime is reset when the schedule is saved and read by StartAutoBackup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers {
	public partial class SettingsController : BaseController {
		[SysLogFilter("获取来电弹屏设置",0)]
		[HttpGet]
		public ActionResult Call(ICBCRMQueryFactory factory, MemberShip memberShip) {
			// The pop-up settings are kept as a single row; when none is stored yet, an empty
			// object is returned, so the client still gets a setting.
			var telPicUp = factory.Create<TelPopupWindow>().FirstOrDefault() ?? new TelPopupWindow();//初始来电弹屏设置
			var currId = memberShip.Current.Id;
            // Looks up the logged-in employee's extension; localNum stays an empty string when
            // that employee has no number row.
            var exits = factory.Create<TelNumSet>().FirstOrDefault(n => n.EmployeeId==currId);
            var localNum = "";
            if (exits != null) {
                localNum = exits.Ext;
            }
            // The callback replaces the payload passed in, so the client receives the setting and
            // the extension together in one object.
            return ToJson(true, "", "", telPicUp, result => {
				result.Data = new { setting = telPicUp, localNum = localNum };
			});
		}

		[SysLogFilter("获取来电弹屏指定坐席设置")]
		[HttpGet]
		public ActionResult TellNumber(ICBCRMQueryFactory factory) {
            // Extension assignments are ordered by id so they come back in a stable order, and
            // every user is sent alongside them.
            var setting = factory.Create<TelNumSet>().OrderBy(n => n.Id).ToList();
            var users = factory.Create<User>().ToList();
            return ToJson(true, "", "", setting, result => {
                result.Data = new { setting = setting, users = users };
            });
		}


		[SysLogFilter("保存来电弹屏设置",0)]
		[HttpPost]
		public ActionResult CallPost(MemberShip memberShip,TelPopupWindow model) {
            if (!checkSettingAuth(memberShip, 9070303L)) {
                return ToJson(false, "你没有权限进行此操作", "", null, null);
            }
            //更新来电弹屏设置
            _TelAlertWindowSetting(MELVABEXAppContext.GetQueryFactory(), model);
            return ToJson(true, "保存成功", "", null, null);
		}

		[SysLogFilter("查看数据库备份",0)]
		[HttpGet]
		public ActionResult DatabaseBackup(ICBCRMQueryFactory factory, MemberShip memberShip) {
            if (memberShip.IsSuperAdmin || !memberShip.HasAuthorize(9090000L, 0, AuthCheckBehavior.Return)) {
				return ToJson(false, "你没有权限进行此操作", "", null, null);
			}
			return ToJson(true, "", "", null, null);
		}

		[SysLogFilter("删除数据库备份",0)]
		[HttpPost]
		public ActionResult DatabaseBackupDelete(MemberShip memberShip,DatabaseBackup model, long id) {
            if (memberShip.IsSuperAdmin || !memberShip.HasAuthorize(9090000L, 0, AuthCheckBehavior.Return)) {
				return ToJson(false, "你没有权限进行此操作", "", null, null);
			}
            try {
                // The folder is made absolute and given a trailing separator, so the prefix test
                // below cannot be passed by a sibling folder whose name only starts the same way,
                // such as backup2.
                string folder = Path.GetFullPath(Server.MapPath("/backup/"));
                if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    folder += Path.DirectorySeparatorChar;
                }
                string path = Path.GetFullPath(folder + model.FileName);
                if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase)) {
                    return ToJson(false, "备份文件名无效", "", null, null);
                }
                // The list row is removed before the file; if no file exists at that path, the row
                // is still removed and success is reported.
                _databaseBackup(MELVABEXAppContext.GetQueryFactory(), model);
                if (System.IO.File.Exists(path) && path != "") {
					System.IO.File.Delete(path);
                }
				return ToJson(true, "删除成功", "", null, null);
			} catch (Exception e) {
				// Any exception from resolving the path, the repository or the deletion becomes
				// the reply message, with the success flag false.
				return ToJson(false, e.Message,"", null, null);
			}
		}

		[SysLogFilter("手动数据库备份",0)]
		[HttpPost]
        public ActionResult DatabaseBackupByUser(ICBCRMQueryFactory factory,MemberShip memberShip, DatabaseBackup model) {
			var currentUser = memberShip.Current;
            if (memberShip.IsSuperAdmin || !memberShip.HasAuthorize(9090010L, 0, AuthCheckBehavior.Return)) {
				return ToJson(false, "你没有权限进行此操作", "", null, null);
			}
			string fileName = "";
			// When BackupNow returns false, the else branch sends whatever fileName then holds as
			// the message.
			if (MELVABEXDataBaseBackup.BackupNow(out fileName)) {//备份数据库
				model.ActionBy = currentUser.Id;//备份人
				model.LastTime = DateTime.Now;
				model.FileName = fileName;
				// With no positive id set, the helper saves this as a new list row carrying the
				// author, time and file name.
				_databaseBackup(factory, model);
                return ToJson(true, "数据库备份成功", "", new { file = fileName }, null);
			} else {
				return ToJson(false, fileName, "", null, null);
			}
		}

		[HttpGet]
		public ActionResult DatabaseBackupGetConfig(MemberShip memberShip) {
			Dictionary<string, string> config = null;
			DateTime lastTime =DateTime.Now;
			config = MELVABEXDataBaseBackup.getBackupConfig();
			lastTime = MELVABEXDataBaseBackup.lastAutoBackupTime;
			return ToJson(true, "", "", new { config = config, lastTime = lastTime}, null);
		}

		[SysLogFilter("编辑数据库自动备份设置",0)]
		[HttpPost]
		public ActionResult DatabaseBackupSaveConfig(MemberShip memberShip, string type, int hour, int minute,
			int week, bool auto) {
                Dictionary<string, string>	config = null;
			// The schedule is stored as strings, with auto written as True or False. The saved
			// config is read back, so the reply shows what was persisted.
			if (!memberShip.IsSuperAdmin && memberShip.HasAuthorize(9090010L, 0, AuthCheckBehavior.Return)) {
                config = new Dictionary<string, string>();
                config.Add("type", type);
				config.Add("hour", hour.ToString());
				config.Add("minute", minute.ToString());
				config.Add("week", week.ToString());
				config.Add("auto", auto + "");
				MELVABEXDataBaseBackup.saveBackupConfig(config);
				config = MELVABEXDataBaseBackup.getBackupConfig();
				// Resetting to DateTime.MinValue makes StartAutoBackup report that no automatic
				// backup is running until lastAutoBackupTime is set again.
				MELVABEXDataBaseBackup.lastAutoBackupTime = DateTime.MinValue;
			} else {
				return ToJson(false, "你没有权限进行此操作", "", null, null);
			}
			var lastTime = DateTime.Now;
			return ToJson(true, "设置成功", "", new { config = config, lastTime = lastTime}, null);
		}

		[HttpGet]
        [AllowAnonymous]
		public ActionResult StartAutoBackup() {
            // Needs no login; the answer rests only on whether lastAutoBackupTime still holds
            // DateTime.MinValue.
            DateTime back = MELVABEXDataBaseBackup.lastAutoBackupTime;
            if (back != DateTime.MinValue) {        //说明已经自动启动过定时器
				return ToJson(true, "正在进行自动备份服务", "", null, null);
			}
			return ToJson(false, "没有进行自动备份服务", "", null, null);
		}

        [SysLogFilter("设置默认角色", 0)]
        [HttpPost]
        public ActionResult SetCurrRole(long id,MemberShip memberShip) {
            // The flag returned by SetCurrRole sets both the success value and which message is
            // sent.
            var result = memberShip.SetCurrRole(id);
            return ToJson(result, result ? "默认角色设置成功" : "默认角色设置失败", "", null, null);
        }

        /// <summary>
        /// Stores the call pop-up settings: the one stored row is updated, or the first one saved.
        /// </summary>
        private void _TelAlertWindowSetting(ICBCRMQueryFactory factory, TelPopupWindow model) {
            // An id of 0 leads to Save, which adds the row; any positive id updates that existing
            // row.
            if (model.Id > 0) {
                factory.Repository.Update(model, "", null);
            } else {
                factory.Repository.Save(model, null, "");
            }
            factory.Repository.SubmitChange();
        }

        /// <summary>
        /// Keeps the backup list in step with the files: a new backup (no id yet) is recorded, a
        /// listed one (with its id) is removed.
        /// </summary>
        private void _databaseBackup(ICBCRMQueryFactory factory, DatabaseBackup model) {
            if (model.Id > 0) {
                factory.Repository.Delete(model, "", null);
            } else {
                factory.Repository.Save(model, null, "");
            }
            factory.Repository.SubmitChange();
        }


	}
}
