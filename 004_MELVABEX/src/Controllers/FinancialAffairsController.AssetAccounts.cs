/*
 * Serves JSON endpoints for income/expense projects, asset accounts and bookkeeping entries in the
 * ledger controller. Each action except the detail and dropdown reads first checks a numeric
 * permission code with MemberShip.HasAuthorize. It then reads or writes entities and answers
 * through ToJson with a success flag and a message. Deletes are soft: they set InRecycleBin and
 * save, and the list and dropdown queries filter those rows out. Most writes save the entity
 * passed in as a parameter, but AssetsHide loads the account by id and writes an operation log
 * before changing its Hide flag.
 */
#region

using System;
using System.Linq;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Brivenex.QDF.Core.Collections;
using Brivenex.QDF.LinqToHqlProvider;
using Newtonsoft.Json.Serialization;

#endregion

namespace MELVABEX.Controllers
{
    /// <summary>
    ///     财政账本控制器
    /// </summary>
    public partial class FinancialAffairsController : BaseController
    {
        #region 收支项目管理

        /// <summary>
        ///     删除收支项目
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SysLogFilter("删除收支项目")]
        public ActionResult ProjectDelete(ICBCRMQueryFactory factory, Project model, MemberShip memberShip, long id)
        {
            // Only an authorized user reaches the usage check, which counts non-recycled
            // AccountBook rows pointing at this project. One such row is enough to refuse the
            // delete.
            if (memberShip.HasAuthorize(7040104))
            {
                var hasTrans =
                    factory.Query<AccountBook>().Count(a => a.ProjectId == id && a.InRecycleBin == false);
                if (hasTrans > 0)
                {
                    return ToJson(false, "收支项目删除失败，已经有收支记账记录属于收支项目，不能删除。", "");
                }
            }
            else
            {
                return ToJson(false, "您没有删除收支项目的权限", "");
            }
            // The project is only flagged as recycled and saved, not removed, so its rows stay in
            // storage.
            model.InRecycleBin = true;
            model.SaveOrUpdate();

            return ToJson(true, "收支项目删除成功", "");
        }

        #endregion

        #region 资产账户管理

        /// <summary>
        ///     资产账户列表接口
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SysLogFilter("查看资产账户列表")]
        public ActionResult AssetsList(ICBCRMQueryFactory factory, MemberShip memberShip, int? type, string keyword,
            int pageIndex = 1, int pageSize = 20)
        {
            // The list starts from every non-recycled account and, unlike the dropdown, also
            // includes hidden ones. The type and keyword filters are added only when supplied. The
            // keyword is a substring match on AccountName.
            var query = factory.Create<Assets>()
                .Where(a => a.InRecycleBin == false);
            if (type.HasValue)
                query = query.Where(a => (a.AccountTypeId == type));
            if (!string.IsNullOrEmpty(keyword))
                query = query.Where(a => a.AccountName.Contains(keyword));
            // Higher Sort values come first, and the ordering is applied before paging so each
            // page is a consistent slice.
            var pages = query.OrderByDescending(a => a.Sort).ToPagers(pageIndex, pageSize);
            return ToJson(true, string.Empty, null, pages, dw =>
            {
            });
        }

        /// <summary>
        ///     新增资产账户
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增资产账户")]
        public ActionResult AssetsAdd(Assets model, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(7040302))
                return ToJson(false, "您没有添加资产账户的权限", "");
            try
            {
                // BeginData is stamped with server time on creation, replacing whatever the
                // request carried. AssetsEdit does not touch it.
                model.BeginData = DateTime.Now;

                model.SaveOrUpdate();

                return ToJson(true, "资产账户新增成功", "");
            }
            catch (Exception e)
            {
                // The exception text is sent back as the failure message instead of propagating.
                return ToJson(false, e.Message, "");
            }
        }

        /// <summary>
        ///     编辑资产账户
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("编辑资产账户")]
        public ActionResult AssetsEdit(Assets model, long id, MemberShip memberShip)
        {
            // Editing shares permission code 7040303 with hiding and showing accounts.
            if (!memberShip.HasAuthorize(7040303))
                return ToJson(false, "您没有编辑资产账户的权限", "");
            try
            {
                model.SaveOrUpdate();

                return ToJson(true, "资产账户修改成功", "");
            }
            catch (Exception e)
            {
                return ToJson(false, e.Message, "");
            }
        }

        /// <summary>
        ///     隐藏资产账户
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("隐藏/显示资产账户")]
        public ActionResult AssetsHide(ICBCRMQueryFactory factory, MemberShip memberShip, long id, bool hide)
        {
            if (!memberShip.HasAuthorize(7040303))
                return ToJson(false, "您没有隐藏/显示资产账户的权限", "");
            // The account is looked up by id here rather than trusted from the request, so a
            // missing id yields a not-found reply.
            var entity = factory.Create<Assets>()
                .FirstOrDefault(a => a.Id.Equals(id));
            if (entity == null)
                return ToJson(false, "没有找到相应资产账户", "");
            // The log is written before the flag changes, with the text chosen from the requested
            // state, for example "隐藏了资产账户" plus the account name when hide is true.
            SaveLogs(factory, entity, hide? "隐藏了资产账户":"显示了资产账户");//保存日志
            entity.Hide = hide;
            entity.SaveOrUpdate();

            return ToJson(true, hide ? "隐藏账户成功" : "显示成功", "");
        }

        /// <summary>
        ///     资产账户详情
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SysLogFilter("查看资产账户详情")]
        public ActionResult AssetsDetail(Assets model, long id)
        {
            // The bound model is returned as-is. There is no permission check, and a recycled
            // account is not filtered out.
            return ToJson(true, "", "", model, dw =>
            {
            });
        }

        /// <summary>
        ///     删除资产账户
        /// </summary>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        [SysLogFilter("删除资产账户")]
        public ActionResult AssetsDel(Assets model, long id, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(7040304))
                return ToJson(false, "您没有删除资产账户的权限", "");
            // Unlike ProjectDelete, no check is made for entries that still reference this account
            // before it is flagged as recycled.
            model.InRecycleBin = true;
            model.SaveOrUpdate();

            return ToJson(true, "资产账户删除成功", "");
        }

        /// <summary>
        /// 资产账户下拉框数据
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult AssetsDrodown(ICBCRMQueryFactory factory)
        {
            // The dropdown shows only non-recycled, visible accounts, and a null Hide counts as
            // visible. It is unpaged and has no permission check.
            var query =
                factory.Create<Assets>()
                    .Where(a=>a.InRecycleBin == false)
                    .Where(a => a.Hide == false || a.Hide == null).OrderByDescending(a => a.Sort);
            return ToJson(true, string.Empty, null, query);
        }
        #endregion

        #region 收支记账管理

        /// <summary>
        ///     新增收支记账
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [SysLogFilter("新增收支记账")]
        public ActionResult AccountAdd(ICBCRMQueryFactory factory, AccountBook model, MemberShip memberShip)
        {
            if (!memberShip.HasAuthorize(7020002))
                return ToJson(false, MELVABEX.Models.Exceptions.MELVABEXErrorCode.NotAuthoriseMsg, "");
            try
            {
                // The current user's id is attached to the entry before it is saved.
                model.currUserId = memberShip.Current.Id;
                model.SaveOrUpdate();

                return ToJson(true, "收支记账新增成功", "");
            }
            catch (Exception e)
            {
                return ToJson(false, e.Message, "");
            }
        }

        #endregion

        /// <summary>Records what was done to the asset account in the operation log.</summary>
        private void SaveLogs(ICBCRMQueryFactory factory, Assets entity, string description)
        {
            // The log still saves when no user or request is available: UserId becomes 0 and
            // UserName and IP become null. Each log gets a fresh id from a new sequential
            // generator, converted to long.
            var user = factory.MemberShip != null ? factory.MemberShip.Current : null;
            factory.NRepository.Save(new Logs
            {
                Id = Convert.ToInt64(new NumericSequentialIdentityGenerator().Next),
                LogDate = DateTime.Now,
                IP = Request != null ? Request.UserHostAddress : null,
                ActionDescription = description + ":" + entity.AccountName,
                UserId = user != null ? user.Id : 0,
                UserName = user != null ? user.UserName : null
            });
        }
    }
}
