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
        /// <summary>
        /// Narrows q1 to one module's data-auth source, then to the records the user's role may see
        /// in that module. q1 must be an IQueryable&lt;Customer&gt; and curr a MemberShip; the role
        /// lookup also casts curr to MELVABEXMemberShip. Every path in this method returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CreateCustomerQueryWithModule(long module, long dictId, object curr, object q1)
        {
            long currId;
            MELVABEX.Models.Entity.RoleAuths roles;
            IList<long> subUser;
            DataAuthModal macth;
            IQueryable<Customer> query = (IQueryable<Customer>)q1;
            //销售线索模块
            switch (module)
            {
                // The sales-lead module matches its own source id and also 10103, so leads and end
                // customers are both listed there.
                case 1020100:
                    query.QF_In(t => t.DataAuthSourceId, dictId.ToString(), "10103");
                    break;
                default:
                    // Source 10107 adds no source filter in other modules, so their role filter
                    // covers every source.
                    if (dictId != 10107) query.QF_Equal(t => t.DataAuthSourceId, dictId);
                    break;
            }
            // A super admin keeps only the source filter added above.
            if (((MemberShip)curr).IsSuperAdmin)
            {
                return true;
            }
            else
            {
                //当前用户ID
                currId = ((MemberShip)curr).Current.Id;

                //根据当前用户的查找其角色权限
                roles = (MELVABEX.Models.Entity.RoleAuths)((MELVABEXMemberShip)curr).Roles.Where(t => t.ModuleId == module).SingleOrDefault();
                // SingleOrDefault throws if the user has two role entries for the same module.
                // With no entry, or null Users, control falls through to the right 10129 check
                // below.
                if (roles is MELVABEX.Models.Entity.RoleAuths && ((MELVABEX.Models.Entity.RoleDataAuth)(((MELVABEX.Models.Entity.RoleAuths)roles)).Roles).Users != null)
                {
                    //获取权限对于的用户
                    subUser = ((MELVABEX.Models.Entity.RoleDataAuth)((MELVABEX.Models.Entity.RoleAuths)((MELVABEX.Models.Entity.RoleAuths)roles)).Roles).Users;

                    //获取模块的操作权限
                    macth = ((MELVABEX.Models.Entity.RoleDataAuth)((MELVABEX.Models.Entity.RoleAuths)roles).Roles).Match;

                    switch (macth)
                    {
                        // Superior sees the configured users plus themself. Distinct drops
                        // repeats, e.g. users 5, 7 with current user 7 give "5,7". The Add writes
                        // currId into the role's own Users list.
                        case DataAuthModal.Superior:
                            //角色权限中配置的用户当前用户的权限
                            if (subUser.Count > 0)
                            {
                                //添加自己
                                subUser.Add(currId);
                                query.QF_InArray<long>(t => t.UserId, string.Join(",", subUser.Distinct()));
                                return true;
                            }
                            //否则只查询自己的数据
                            else
                            {
                                // An empty user list limits the query to the current user's own
                                // records.
                                query.QF_Equal(t => t.UserId, currId);
                                return true;
                            }
                        // Subordinate filters by branch: a branch user is matched on their own
                        // organisation, any other user also on the configured company
                        // organisation.
                        case DataAuthModal.Subordinate:
                            //直接查找子公司
                            if (((MELVABEXMemberShip)curr).IsBranchUser())
                            {
                                //如果（模块是销售线索 && 是前端候选人时）
                                if (module == 1020100
                                    || (module == 1020600 && dictId == (int)EleOption.厂商人员))
                                {
                                    //修改成按录入人查询
                                    query.QF_CallMethod("InputUser.OwnerId/property", jsonParam => SearchHelper.SearchBySubBranchId((IList <MELVABEX.Models.Entity.BaseEntity>)jsonParam, null, (long)((MELVABEX.Utils.MemberShip)curr).OrgnazitionId, t => t.InputUser.OwnerId));
                                }
                                else
                                {
                                    // Other modules match on the owner of the assigned user rather
                                    // than of the input user.
                                    query.QF_CallMethod("UserId/property", jsonParam => SearchHelper.SearchBySubBranchId((IList < MELVABEX.Models.Entity.BaseEntity>)jsonParam, null, (long)((MELVABEX.Utils.MemberShip)curr).OrgnazitionId, t => t.User.OwnerId));
                                }
                            }
                            else
                            {
                                //按配置的子公司进行查找
                                query.QF_CallMethod("UserId/property", jsonParam => SearchHelper.SearchBySubBranchId((IList<MELVABEX.Models.Entity.BaseEntity>)(jsonParam), ((MELVABEX.Utils.MELVABEXMemberShip)curr).CurrentCompanyOrganize, (long)((MELVABEX.Utils.MemberShip)curr).OrgnazitionId, t => t.User.OwnerId));
                            }
                            return true;
                        // Alone limits the query to the current user's own records.
                        case DataAuthModal.Alone:
                            query.QF_Equal(t => t.UserId, currId);
                            return true;
                    }
                }

                // Reached when the module has no role entry, Users is null or Match has another
                // value. Right 10129 lifts the per-user limit.
                if (((MemberShip)curr).HasAuthorize(10129, 0))//客户管理:查看全部业务员客户
                {
                    return true;
                }
                else
                {
                    query.QF_Equal(t => t.UserId, currId);
                    return true;
                }
            }
        }


        #region
        /// <summary>
        /// Applies every module's filter, in turn, to the same query. Non-super-admins without
        /// usesql always get the filter Id equal to -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateAllCustomerDataAuthQuery(object curr, object query,bool usesql=false)
        {
            long currId;
            string currIdStr;
            bool hasModule;
            Dictionary<long, long> tables;
            IQueryable<Customer> customerQuery = (IQueryable<Customer>)query;
            currId = ((MemberShip)curr).Current.Id;
            currIdStr = currId.ToString();

            hasModule = false;
            if (((MemberShip)curr).IsSuperAdmin)
            {
                return;
            }

            // Maps module id to data-auth source id. The other overload holds the same map, so
            // change both together.
            tables = new Dictionary<long, long>();
            tables.Add(1020100, 10107);
            tables.Add(1020200, 10103);
            tables.Add(1020300, 10131);
            tables.Add(1020400, 10132);
            tables.Add(1020500, 10133);
            tables.Add(1020600, 10134);
            tables.Add(1020800, 11170);

            foreach (var tb in tables)
            {
                // hasModule only turns true here, and the call above always returns true, so any
                // map entry sets it.
                if (CreateCustomerQueryWithModule(tb.Key, tb.Value, curr, query))
                {
                    hasModule = true;
                }
            }

            if (!hasModule)
            {
                customerQuery.QF_Equal(t => t.Id, -1);
                return;
            }
            else if (usesql)
            {
                // Adds customers shared with the current user or open, and source-10107 customers
                // that have a shared, undeleted linker of the same source.
                customerQuery.QF_Sql("customer.Id in ( select c.Id from Customer c where TextLike(c.Share,'"+currId+"') = 1 or c.IsOpen = 1 union all select c.Id from Customer c where(c.DataAuthSourceId = 10107 and  TextLike(c.Share, '" + currId + "') = 1 or     c.IsOpen = 1) and exists(select 1 from CustomerLinker cl where cl.IsDelete=0 and cl.DataAuthSourceId=10107 and cl.CustomerId = c.Id and TextLike(Share, '"+currId+"') = 1))");
                return;
            }

            customerQuery.QF_Equal(t => t.Id, -1);
            return;
        }
        #endregion

        #region 全部客户数据视图
        //Query AllCustomerView
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IQueryable<Customer> CreateAllCustomerDataAuthQuery(object factory, object curr, IQueryable<Customer> query)
        {
            bool hasModule;
            long currId;
            Dictionary<long, long> tables;
            IQueryable<Customer> q1;

            hasModule = false;
            if (((MemberShip)curr).IsSuperAdmin)
            {
                hasModule = true;
                return query;
            }

            //当前用户ID
            currId = (((MemberShip)curr).Current).Id;
            string currIdStr = currId.ToString();

            //读取用户可浏览的客户库模块
            tables = new Dictionary<long, long>();
            tables.Add(1020100, 10107);
            tables.Add(1020200, 10103);
            tables.Add(1020300, 10131);
            tables.Add(1020400, 10132);
            tables.Add(1020500, 10133);
            tables.Add(1020600, 10134);
            tables.Add(1020800, 11170);

            foreach (var tb in tables)
            {
                // A fresh query per module, so each module's filters start from an unfiltered
                // customer set.
                q1 = ((ICBCRMQueryFactory)factory).Query<Customer>(false);

                if (CreateCustomerQueryWithModule(tb.Key, tb.Value, curr, q1, false))
                {
                    query = query.Concat(q1);
                    hasModule = true;
                    // Stops at the first module that returns true. Map order decides which
                    // module's rules apply.
                    break;
                }
            }

            if (hasModule)
            {
                // Shared or open customers are added on top of the role-filtered set.
                query = query.Concat(((ICBCRMQueryFactory)factory).Query<Customer>(false).Where(t => t.Share.Contains(currIdStr) || t.IsOpen));
            }
            else
            {
                // Id equal to -1 is the filter used when no module grants access.
                query = query.Where(t => t.Id == -1);
            }
            return query;
        }
        #endregion



        #region 新增合作伙伴
        /// <summary>
        /// For each add form, HiddenShare and HiddenOpenStatus are true for a super admin or a
        /// holder of the named right. They are passed to the form unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpGet]
        [SysLogFilter("新增合作伙伴", 0)]
        public ActionResult AddCollaborate(ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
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
            // Competitors send null opts, so the form gets no share or open-status flags.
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
            // End customers accept either of two rights for each flag, one from module 1020200 and
            // one from 1020100.
            var opts = new {
                HiddenShare = curr.IsSuperAdmin || curr.HasAuthorize(1020207/* 新增终端客户:微邮联系权限*/) || curr.HasAuthorize(1020107/* 新增终端客户:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020205/* 新增终端客户:开放权限*/) || curr.HasAuthorize(1020105/* 新增终端客户:授权开放权限*/)
            };

            return addCustomer(factory, opts);
        }
        #endregion

        /// <summary>
        /// Shared by all add forms: dictionary data, default location and the Customer extension
        /// fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ActionResult addCustomer(ICBCRMQueryFactory factory, object opts)
        {
            object r;
            CompanyInfo companyInfo;
            r = LoadDictData(factory, true, true);
            // The first CompanyInfo row supplies the default country, province, city and area;
            // each is 0 when there is none.
            companyInfo = factory.Create<CompanyInfo>().FirstOrDefault();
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
                // The extension-field list goes in the extra JSON data, not the main payload.
                j.SetJsonExData(expando);
            }));
        }

        #region 编辑客户
        [MethodImpl(MethodImplOptions.NoInlining)]
        [IgnoreValidateFilter]
        [HttpGet]
        public ActionResult EditCustomer(Customer c, long id, ICBCRMQueryFactory factory, MELVABEX.Utils.MemberShip curr)
        {
            // Editing uses the same rights as the matching add form, so the flags agree between
            // add and edit.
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
            var opts = new {
                HiddenShare = curr.IsSuperAdmin ||  curr.HasAuthorize(1020407/* 新增渠道代理商:专属权限*/) ,
                HiddenOpenStatus = curr.IsSuperAdmin ||  curr.HasAuthorize(1020405/* 新增渠道代理商:开放权限*/)
            };

            return GetCustomer(c, factory, opts);
        }
        #endregion
    }
}
