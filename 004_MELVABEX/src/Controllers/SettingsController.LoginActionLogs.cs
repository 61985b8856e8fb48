/*
 * Serves the settings log pages: it lists login records (Type 1) and action records (Type 0), each
 * filtered, sorted newest first and paged, and it deletes all login records. Each action first
 * checks the same setting permission and returns a JSON failure message without touching the data
 * when the check fails. The filters are added one by one to a LINQ query before the query is paged
 * or deleted.
 */
using Brivenex.QDF.IDAL;
using Brivenex.QDF.LinqToHqlProvider;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        [SysLogFilter("查看登录日志")]
        [HttpGet]
        public ActionResult LoginLogs(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? state, int pageIndex = 1, int pageSize = 20)
        {
            if (!checkSettingAuth(memberShip, 9080101L)) return ToJson(false, "无权进行此操作", "");

            var list_log = factory.Create<Logs>().Where(r => r.Type == 1);

            if (!string.IsNullOrEmpty(keyword))
            {
                list_log = list_log.Where(r => r.UserName.Contains(keyword) || r.IP.Contains(keyword) || r.ClientInfo.Contains(keyword));
            }
            if (state != null)
            {
                // A state of -1 keeps records whose UserId is 0. Any other non-null value keeps
                // records whose UserId is above 0. A null state adds no filter.
                if (state == -1)
                    list_log = list_log.Where(r => r.UserId == 0);
                else
                    list_log = list_log.Where(r => r.UserId > 0);
            }

            // Sorting by LogDate before paging keeps each page's slice stable and newest first.
            var pagers = list_log.OrderByDescending(r => r.LogDate).ToPagers(pageIndex, pageSize);

            return ToJson(true, "", "", pagers);
        }

        [SysLogFilter("清空登录日志")]
        [HttpPost]
        public ActionResult ClearLoginLogs(ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (!checkSettingAuth(memberShip, 9080101L)) return ToJson(false, "无权进行此操作", "");

            var list_log = factory.Create<Logs>().Where(r => r.Type == 1);

            // The query passed to Delete is limited to Type 1, so action logs are kept. Nothing is
            // saved until SubmitChange runs.
            factory.Repository.Delete(list_log);
            factory.Repository.SubmitChange();

            return ToJson(true, "操作成功", "");
        }

        [SysLogFilter("查看操作日志")]
        [HttpGet]
        public ActionResult ActionLogs(ICBCRMQueryFactory factory, MemberShip memberShip, string keyword, int? state, long? uid, int pageIndex = 1, int pageSize = 20)
        {
            if (!checkSettingAuth(memberShip, 9080101L)) return ToJson(false, "无权进行此操作", "");

            var list_log = factory.Create<Logs>().Where(r => r.Type == 0);

            if (!string.IsNullOrEmpty(keyword))
            {
                list_log = list_log.Where(r => r.UserName.Contains(keyword) || r.IP.Contains(keyword) || r.ActionDescription.Contains(keyword));
            }

            if (state != null)
            {
                if (state == -1)
                    list_log = list_log.Where(r => r.UserId == 0);
                else
                    list_log = list_log.Where(r => r.UserId > 0);
            }

            // This filter stacks on the state filter. For example, state -1 with uid 5 needs
            // UserId to be both 0 and 5, so no rows come back.
            if (uid.HasValue)
            {
                list_log = list_log.Where(r => r.UserId == uid);
            }

            var pagers = list_log.OrderByDescending(r => r.LogDate).ToPagers(pageIndex, pageSize);

            return ToJson(true, "", "", pagers);
        }

    }
}
