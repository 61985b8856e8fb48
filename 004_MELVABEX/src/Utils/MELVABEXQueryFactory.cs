/*
 * Builds the filter string for repository queries by combining an optional request-supplied
 * dynamic query with data-authorization limits. Create and Query each call getDynamicQuery and
 * differ only in the repository they query. Authorization resolves an adapter from the Spring
 * context, collects the caller's data rights per resource, and lets the adapter turn the allowed
 * user ids into a JSON filter. MemberShip and App must be set before any call that carries
 * authorization metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Exceptions;
using MELVABEX.Models;
using Brivenex.QDF.IDAL;
using Spring.Context;
using System.Web;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using System.Web.Mvc;


namespace MELVABEX.Utils
{
    public class MELVABEXQueryFactory: ICBCRMQueryFactory
    {
        public System.Web.Mvc.ControllerContext ControllerContext{get;set;}
        public ITranRepository Repository { get; set; }
        public Brivenex.QDF.IDAL.IRepository NRepository { get; set; }

        public MemberShip MemberShip { get; set; }

        public Spring.Context.IApplicationContext App { get; set; }

        /// <summary>
        /// Returns the raw DYNAMIC_QUERY value when no authorization applies, a deny filter, or the
        /// adapter's JSON, which replaces the dynamic query.
        /// </summary>
        private string getDynamicQuery(Type type,bool enableDyQuery,DataAuthAdapterMetaData authAdapterMetaData)
        {
            var where = "";

            if (enableDyQuery)
            {
                where = HttpContext.Current.Request["DYNAMIC_QUERY"];
            }

            // Super admins, anonymous calls and calls without a membership get no data limit.
            if (this.MemberShip == null || this.MemberShip.Current == null || this.MemberShip.IsSuperAdmin)
                return where;

            if (authAdapterMetaData == null)
                return where;

            string dataAuthAdapterId = authAdapterMetaData.DataAuthAdapterId;
            if (String.IsNullOrEmpty(dataAuthAdapterId))
            {
                // For an entity type Order with no adapter id, this looks up
                // "OrderDATA_AUTH_ADAPTER".
                dataAuthAdapterId = type.Name + "DATA_AUTH_ADAPTER";
            }

            IQueryableDataAuthAdapter dataAuthAdapter = null;
            if (App.ContainsObject(dataAuthAdapterId))
            {
                dataAuthAdapter = App.GetObject(dataAuthAdapterId) as IQueryableDataAuthAdapter;
            }
            else
            {
                // Used when the context has no object with that id.
                dataAuthAdapter = new AddByQueryableDataAuthAdapter();
            }

            // A zero ResourceId with null ResourceIds means no resource was configured, so the
            // call fails.
            if (authAdapterMetaData.ResourceId == 0 && authAdapterMetaData.ResourceIds == null)
            {
                //添加的用户没有此权限项
                throw new MELVABEXException("该角色的权限项配置有误",
                                "", new ArgumentNullException("缺少id为:ResourceIds属性为空或为全空或该配置缺省，请查看配置文档"));
            }

            var roleAuthList = new List<MELVABEX.Models.Entity.RoleAuths>();
            var userIds = new List<long>();

            if (authAdapterMetaData.ResourceId > 0)
            {
                roleAuthList.Add(this.MemberShip.GetDataAuth(authAdapterMetaData.ResourceId));
            }

            if (authAdapterMetaData.ResourceIds != null && authAdapterMetaData.ResourceIds.Count() > 0)
            {
                foreach (var resourceId in authAdapterMetaData.ResourceIds)
                {
                    roleAuthList.Add(this.MemberShip.GetDataAuth(resourceId));
                }
            }

            // For example, resource 5 with CustomAth users {3,4} and resource 6 with MeAuth for
            // current user 4 give {3,4,4}, which Distinct later reduces to {3,4}.
            foreach (var roleAuth in roleAuthList)
            {
                if (roleAuth != null && roleAuth.RoleDataAuth != null)
                {
                    switch (roleAuth.RoleDataAuth.DataAuthModal)
                    {
                        case DataAuthModal.CustomAth:
                            userIds.AddRange(((RoleDataAuth)roleAuth.RoleDataAuth).Users);
                            break;
                        case DataAuthModal.MeAuth:
                            userIds.Add(this.MemberShip.Current.Id);
                            break;
                    }
                }
            }

            // Happens when no id passed the checks above, for example ResourceId 0 with an empty,
            // non-null ResourceIds.
            if (roleAuthList.Count == 0)
                return where;

            // Several resources limit the rows to the users any of their data rights allows.
            if (roleAuthList.All(a => a == null))
            {
                where = "DENY_PREFIX" + authAdapterMetaData.Field + "DENY_SUFFIX";
                // Every resource returned no rights, so the dynamic query is discarded and the
                // field is wrapped in the fixed deny text.
                return where;
            }

            // One unrestricted right lifts the limit from all other resources.
            if (roleAuthList.Any(a => a != null && a.RoleDataAuth.DataAuthModal == DataAuthModal.NoLimitAuth))
                return where;

            // The last argument is true here, because an empty list returned earlier.
            var json = dataAuthAdapter.Build(userIds.Distinct().ToList(), authAdapterMetaData, where, MemberShip, roleAuthList.Count() > 0);
            // An empty JSON result keeps the dynamic query unchanged.
            if (json.HasValues)
            {
                where = json.ToString();
            }

            return where;
        }




        #region IQueryFactory 成员

        public IQueryable<TEntity> Create<TEntity>(bool enableDyQuery = false,DataAuthAdapterMetaData authAdapterMetaData = null)
        {
            
            var type = typeof(TEntity);
            var where = getDynamicQuery(type, enableDyQuery, authAdapterMetaData);
            // The entity type name serves as both names passed to Queryable; the cast throws if
            // Repository does not implement IRepository.
            IQueryable<TEntity> result = ((Brivenex.QDF.IDAL.IRepository)this.Repository).Queryable<TEntity>(type.Name,type.Name, where);
            return result;
        }

        public IQueryable<TEntity> Query<TEntity>(bool enableDyQuery = false, DataAuthAdapterMetaData authAdapterMetaData = null)
        {

            var type = typeof(TEntity);
            var where = getDynamicQuery(type, enableDyQuery, authAdapterMetaData);
            IQueryable<TEntity> result = this.NRepository.Queryable<TEntity>(type.Name, type.Name,where);
            return result;
        }
        #endregion
    }
}
