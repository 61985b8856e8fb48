/*
 * Serves the GET requests that open the add and edit forms for each kind of partner record, and
 * returns JSON that the form uses to prefill itself. Every add action except the competitor one
 * builds an anonymous opts object of two permission flags and hands it to addCustomer. addCustomer
 * adds lookup dictionaries, default region ids from the first company record, and extension field
 * definitions. The edit actions build the same kind of flags and pass them, with the bound record,
 * to GetCustomer. The flags are computed per request from the current MemberShip, so no state is
 * shared between calls.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Mvc;
using System.IO;
using System.Transactions;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace MELVABEX.Controllers
{
    public partial class CustomerController
    {



        #region 新增合作伙伴
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("新增合作伙伴", 0)]
        public ActionResult AddCollaborate(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Each flag is true when the user is a super admin, which skips the permission lookup,
            // or holds the named code. For example, a non-super-admin holding 1020305 but not
            // 1020307 gets HiddenShare false and HiddenOpenStatus true.
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020307/* 新增合作伙伴:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020305/* 新增合作伙伴:开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        #region 新增渠道代理商
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("新增渠道代理商", 0)]
        [HttpGet]
        public ActionResult AddChannel(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020407/* 新增渠道代理商:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020405/* 新增渠道代理商:开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        #region 新增供应商
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("新增供应商", 0)]
        public ActionResult AddSupply(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020507/* 新增供应商:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020505/* 新增供应商:开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        #region 新增媒体资源
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("新增媒体资源", 0)]
        public ActionResult AddAdvertising(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020607/* 新增媒体资源:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020605/* 新增媒体资源:开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        #region 新增竞争对手
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("新增竞争对手", 0)]
        public ActionResult AddCompetitor(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Competitor forms get no permission flags, so opts is serialized as null in the
            // response.
            return addCustomer(factory, null);
        }
        #endregion

        #region 新增社会关系
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SysLogFilter("新增社会关系", 0)]
        [HttpGet]
        public ActionResult AddSociall(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020807/* 新增社会关系:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020805/* 新增社会关系:开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        #region 新增客户
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("新增终端客户", 0)]
        public ActionResult AddCustomer(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Terminal customers accept either of two codes per flag. HiddenShare is true with
            // 1020207 or 1020107, and HiddenOpenStatus with 1020205 or 1020105, so holding only
            // 1020105 is enough for the second flag.
            var opts = new {
                HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020207/* 新增终端客户:微邮联系权限*/) || curr.HasAuthorize(1020107/* 新增终端客户:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020205/* 新增终端客户:开放权限*/) || curr.HasAuthorize(1020105/* 新增终端客户:授权开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        /// <summary>
        /// Shared body of the add actions. opts is typed object, so each caller's anonymous flag
        /// object, or null, passes straight into the response.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ActionResult addCustomer(ICBCRMQueryFactory factory, object opts)
        {
            object r;
            CompanyInfo companyInfo;
            r = LoadDictData(factory, true, true);
            // Only the first CompanyInfo row is read. When there is none, all four region ids
            // below are sent as 0.
            companyInfo = factory.Create<CompanyInfo>().FirstOrDefault();
            // Extension fields are looked up by the full type name of Customer for every caller,
            // so the channel, supplier and other add forms all get the same set. ToList runs the
            // query here, before the callback uses the list.
            var expando = factory.FindExpandoField(typeof(Customer).FullName, true).ToList();
            return ToJson(true, "", "", new
            {
                dict = r,
                countryId = companyInfo != null ? companyInfo.CountryId : 0,
                proviceId = companyInfo != null ? companyInfo.ProvinceId : 0,
                cityId = companyInfo != null ? companyInfo.CityId : 0,
                areaId = companyInfo != null ? companyInfo.AreaId : 0,
                opts = opts
            },
            new System.Action<MELVABEX .Utils .SysActionResult >(j =>
            {
                // The callback attaches the extension field list to the result separately from the
                // data object built above.
                j.SetJsonExData(expando);
            }));
        }

        #region 编辑客户
        [MethodImpl(MethodImplOptions.NoInlining)]
        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditCustomer(Customer c, long id, ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Editing a customer checks the same permission codes as adding one, so both forms get
            // the same flags for a given user.
            var opts = new {
                HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020207/* 新增终端客户:微邮联系权限*/) || curr.HasAuthorize(1020107/* 新增终端客户:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020205/* 新增终端客户:开放权限*/) || curr.HasAuthorize(1020105/* 新增终端客户:授权开放权限*/)
            };

            return GetCustomer(c, factory, opts);
        }

        #endregion
        #region 编辑合作伙伴
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [IgnoreValidateFilter]
        public ActionResult EditCollaborate(Customer c, long id, ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Partner edits reuse the add-partner codes 1020307 and 1020305, and leave loading and
            // returning the bound record to GetCustomer.
            var opts = new
            {
                HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020307/* 新增合作伙伴:专属权限*/),
                HiddenOpenStatus = curr.IsSuperAdmin || curr.HasAuthorize(1020305/* 新增合作伙伴:开放权限*/)
            };

            return GetCustomer(c, factory, opts);
        }
        #endregion
        #region 编辑渠道代理商
        [MethodImpl(MethodImplOptions.NoInlining)]
        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditChannel(ChannelAgent c, long id, ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Channel agents bind as ChannelAgent rather than Customer, yet they go through the
            // same GetCustomer path with the channel add codes 1020407 and 1020405.
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020407/* 新增渠道代理商:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020405/* 新增渠道代理商:开放权限*/)
            };

            return GetCustomer(c, factory, opts);
        }
        #endregion
    }
}
