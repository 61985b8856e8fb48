/*
 * Supplies the shared groundwork for the application's controllers: reply codes and request-header
 * names, static caches for the organisation root and company, and per-request header fields. It
 * also holds compiled URL patterns, a static work queue and helper queries. GetSqlIn and
 * GetCurrMemberShipUsers both read memberShip.GetDataAuth(resourceId) and branch on its
 * DataAuthModal. One turns the result into a SQL condition fragment and the other into a list of
 * user ids. The group and dictionary helpers run NHibernate LINQ queries through the factory
 * passed in by the caller, and loadRootGroup caches its result in a static field.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using MELVABEX.Utils;
using Common.Logging;
using FluentValidation;
using Brivenex.QDF.IDAL;
using Ionic.Zip;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Group = MELVABEX.Models.Entity.Group;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.SessionState;
using System.Xml.Linq;


namespace MELVABEX.Controllers
{
    /// <summary>
    /// 基础控制器，方便公共的逻辑处理和父组件的互相访问
    /// </summary>
    public partial class BaseController : Controller
    {
        #region 返回代码定义
        /// <summary>
        /// 许可证验证失败
        /// </summary>
        protected const string LICENSECERTECODE = "600";
        /// <summary>
        /// 旧版本的许可证，防止客户端崩掉
        /// </summary>
        protected const string LICENSECERTVERSIONECODE = "600.1";
        /// <summary>
        /// 许可证过期
        /// </summary>
        protected const string LICENSECERTEXPIRECODE = "600.2";
        /// <summary>
        /// 许可证被锁
        /// </summary>
        protected const string LICENSECERTLOCKCODE = "600.3";
        /// <summary>
        /// 服务器端登入过期
        /// </summary>
        protected const string SERVERLOGINEXPIRECODE = "602";
        /// <summary>
        /// 设备号未绑定
        /// </summary>
        protected const string DEVICESNNOTBINDCODE = "602.1";
        /// <summary>
        /// 服务器验证失
        /// </summary>
        protected const string SERVERVALIDATEFAILCODE = "603";
        /// <summary>
        /// IP黑名单
        /// </summary>
        protected const string BLACKIPCODE = "604";
        /// <summary>
        /// 站点已经关闭，提供维护信息
        /// </summary>
        protected const string SITEOFFCODE = "605";
        /// <summary>
        /// 客户端版本不支持
        /// </summary>
        protected const string APPMINVERSIONERRORCODE = "606";
        /// <summary>
        /// 对象数据不存在代号
        /// </summary>
        protected const string DATANOTEXIST = "404";
        #endregion

        #region 请求头定义
        /// <summary>
        /// 请求方式请求头
        /// </summary>
        protected const string REQUESTWITHKEY = "X-Requested-Model";
        /// <summary>
        /// 客户端类型请求头
        /// </summary>
        protected const string CLIENMODELEKEY = "X-Client-Model";
        /// <summary>
        /// 客户端版本请求头
        /// </summary>
        protected const string CLIENTVERSIONKEY = "X-Client-Version";
        /// <summary>
        /// 客户端版本号
        /// </summary>
        protected const string CLIENTVERSIONCODEKEY = "X-Client-VersionCode";
        /// <summary>
        /// 设备序列号
        /// </summary>
        protected const string DEVICESNKEY = "X-Client-DeviceSn";
        /// <summary>
        /// token
        /// </summary>
        protected const string TOKENKEY = "token";
        #endregion

        #region 公共静态常量
        protected const string NOAUTHMESSAGE = "非常抱歉，您没有操作权限";
        /// <summary>
        /// Format template: string.Format puts the caller's value in place of {0}, in front of
        /// _default.png, to build a default picture path under the base theme images.
        /// </summary>
        protected const string USERPICTURE = "/Content/Themes/Base/Images/{0}_default.png";
        #endregion

        #region 组织静态变量
        /// <summary>
        /// 组织能根节点
        /// </summary>
        protected static Group rootGroup;
        /// <summary>
        /// 公司静态变量
        /// </summary>
        protected static CompanyInfo CmyInfo;
        #endregion

        #region Http Request Header
        /// <summary>
        /// 请求的方式
        /// </summary>
        protected string HRequestWith;
        /// <summary>
        /// 客户端类型
        /// </summary>
        protected ClientModelType HClientModel;
        /// <summary>
        /// 客户端的版本号
        /// </summary>
        protected int HClientVersionCode;
        /// <summary>
        /// 客户端版本
        /// </summary>
        protected string HClientVersion;
        /// <summary>
        /// token
        /// </summary>
        protected string HToken;

        /// <summary>
        /// 设备号
        /// </summary>
        protected string HDeviceSn;
        #endregion

        #region 第三方平台URL正则
        /// <summary>
        /// Each pattern is compiled once, because the fields are static readonly, and ignores case.
        /// Each is anchored only at the start, with no $ at the end, so any path beginning with the
        /// prefix matches. For example, "/Base/Attachment/UploadPicture" already matches through
        /// the "Upload" alternative.
        /// </summary>
        private static readonly Regex URLUPLOAD = new Regex(@"^/Base/Attachment/(Information|SaveFileFlow|OpenFileList|RangeAttach|NotClear|Upload|Upload2|UploadPicture|FileRelation|DeleteFile)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// A narrower subset of URLUPLOAD, so a path that matches it also matches URLUPLOAD.
        /// </summary>
        private static readonly Regex URLUPLOAD2 = new Regex(@"^/Base/Attachment/(Upload2)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex DOWNLOADFILE = new Regex(@"^/Base/Attachment/DownloadFile/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex URLLOGIN = new Regex(@"^/Base/User/(Login|QuickLogin)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex URLLOGOUT = new Regex(@"^/Base/User/Logout/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex TOOLINDEX = new Regex(@"^/Tools/DataManager/(BasicData|NotSet|DataReplace|DuplicateRemoval|ImexcelWeb)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex URLINDEX = new Regex(@"^/(|Home|Errors/(NotAuth))(/SetSkin)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex TOOLEXPORTEXCEL = new Regex(@"^/Tools/DataManager/(ExportExcel)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex STARTAUTOBACKUP = new Regex(@"^/Tools/DataManager/(StartAutoBackup)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static readonly Regex PRICELISTEXTPORT = new Regex(@"^/OA/ProductContract/(PriceListImport)/?", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        #endregion

        #region 3G副本自动备份的线程队列

        /// <summary>
        /// Because the field is static, one queue is shared by every controller instance and
        /// request. It starts null, so adding or taking items before it is created throws
        /// NullReferenceException.
        /// </summary>
        private static BlockingCollection<string> BlockingQueue = null;
        #endregion

        /// <summary>
        /// A single logger for the whole type, shared across instances.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(BaseController));

        #region protected method
        /// <summary>
        /// 根据权限模式获取相应的Sql (In (1,2,3,4,5))
        /// </summary>
        /// <param name="memberShip"></param>
        /// <param name="resourceId"></param>
        /// <param name="field">field只是单个字符串，但是要么是用''引用起来，要么是AddBy这种字串，返回形式如果tableName为空就是AddBy in(1,2,3) 否则tableName.AddBy in(1,2,3)</param>
        /// <param name="tableName"></param>
        /// <param name="isString"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected string GetSqlIn(MemberShip memberShip, long resourceId, string field = "AddBy", string tableName = "", bool isString = false)
        {
            // An empty string adds no condition for the caller. A super admin returns here without
            // GetDataAuth being called.
            var sqlIn = string.Empty;
            if (memberShip.IsSuperAdmin) return sqlIn;
            var usersAuth = memberShip.GetDataAuth(resourceId);
            // A resource with no data-auth entry gets the same empty string as the unrestricted
            // NoLimitAuth case.
            if (usersAuth == null)
            {
                sqlIn = "";
                return sqlIn;
            }
            switch (usersAuth.RoleDataAuth.DataAuthModal)
            {
                //个人数据权限就当前登录用户
                case DataAuthModal.MeAuth:
                    {
                        // With Id 42 and field "AddBy", this gives " AddBy = 42", or " c.AddBy =
                        // 42" when tableName is "c". With isString it gives " c.AddBy = '42'". The
                        // leading space lets the fragment be appended directly after "where" or
                        // "and".
                        string users = memberShip.Current.Id.ToString();
                        if (isString) users = "'" + users + "'";
                        sqlIn = tableName == "" ? string.Format(" {0} = {1}", field, users) : string.Format(" {0}.{1} = {2}", tableName, field, users);
                        break;
                    }

                //下属权限指定用户范围
                case DataAuthModal.CustomAth:
                    {
                        // When the role has no Users list, the range falls back to the current
                        // user alone and then follows the single-user branch below.
                        var userIds = usersAuth.RoleDataAuth.Users ?? new List<long> { memberShip.Current.Id };
                        // A single user becomes an equality test rather than an IN list. An empty
                        // Users list matches no rows.
                        if (userIds.Count == 1)
                        {
                            string userId = isString ? "'" + userIds[0] + "'" : userIds[0].ToString();
                            sqlIn = tableName == "" ? string.Format(" {0} = {1}", field, userId) : string.Format(" {0}.{1} = {2}", tableName, field, userId);
                        }
                        else if (userIds.Count > 1)
                        {
                            var idList = new List<string>();
                            foreach (var id in userIds)
                            {
                                // Ids [3, 5] with no table name give " AddBy in (3,5)", or " AddBy
                                // in ('3','5')" when isString is set.
                                idList.Add(isString ? "'" + id + "'" : id.ToString());
                            }
                            string ids = string.Join(",", idList);
                            sqlIn = tableName == "" ? string.Format(" {0} in ({1})", field, ids) : string.Format(" {0}.{1} in ({2})", tableName, field, ids);
                        }
                        else
                        {
                            // An empty list would otherwise produce "in ()", which is not valid
                            // SQL. An always-false test keeps the fragment usable while matching
                            // nothing.
                            sqlIn = " 1=0";
                        }
                        break;
                    }

                //全部数据权限
                case DataAuthModal.NoLimitAuth:
                    {
                        // Unrestricted access returns an empty fragment, so no filter is added.
                        sqlIn = "";
                        break;
                    }

                // Any other mode leaves sqlIn empty, which behaves like no restriction.
                default:
                    {
                        break;
                    }
            }
            return sqlIn;
        }

        /// <summary>
        /// Works like GetSqlIn but returns user ids instead of SQL. Null means no user filter: it
        /// is returned for a super admin and for any mode other than MeAuth and CustomAth,
        /// including NoLimitAuth through the default branch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual List<long> GetCurrMemberShipUsers(long resourceId, ICBCRMQueryFactory factory, MemberShip memberShip)
        {
            if (memberShip.IsSuperAdmin) return null;
            var usersAuth = memberShip.GetDataAuth(resourceId);
            //只能查看自己的
            switch (usersAuth.RoleDataAuth.DataAuthModal)
            {
                //个人数据，只能查询自己的
                case DataAuthModal.MeAuth:
                    {
                        var list = new List<long>();
                        list.Add(memberShip.Current.Id);
                        return list;
                    }

                //本级数据,限制范围时查看指定人员的,其他管理人员，只能查询自己和下属的
                case DataAuthModal.CustomAth:
                    {
                        var users = usersAuth.RoleDataAuth.Users;
                        //没限制只能查询自己的
                        if (users == null)
                        {
                            var list = new List<long>();
                            list.Add(memberShip.Current.Id);
                            return list;
                        }
                        //限制了范围，只能查询指定范围的，没有包括本级，理论上肯定可以查看自己的
                        return users.ToList();
                    }

                default:
                    {
                        break;
                    }
            }
            return null;
        }
        /// <summary>
        /// 初始化根节点
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Group loadRootGroup(ICBCRMQueryFactory factory)
        {
            // Lazy static cache: the first call builds the group and every later call returns the
            // same object whatever factory is passed. A company renamed after that first call is
            // not reflected.
            if (rootGroup == null)
            {
                rootGroup = new Group();
                // Only the first CompanyInfo row is used. With no row, the root falls back to the
                // fixed name below.
                CompanyInfo companyInfo = factory.Query<CompanyInfo>().FirstOrDefault();
                // The root always has Id 1 and ParentId 0, so child groups can hang beneath it.
                rootGroup.Id = 1;
                rootGroup.ParentId = 0;
                if (companyInfo == null)
                {
                    rootGroup.GroupName = "melbero";
                }
                else
                {
                    rootGroup.GroupName = companyInfo.Name;
                }
            }
            return rootGroup;
        }

        /// <summary>
        /// 获取组织结构上下级
        /// </summary>
        /// <param name="resourceIds"></param>
        /// <param name="q">搜索框关键字搜索</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual List<Group> getGroupPosts(ICBCRMQueryFactory factory, MemberShip memberShip, string resourceIds, bool? getPost, string q)
        {
            List<Group> groups = null;
            // If GetLongs yields [3, 7], groups for 3 are followed by groups for 7 in that order.
            // Groups that appear under both are not de-duplicated.
            List<long> resourceIdList = CommonMethod.GetLongs(resourceIds, ",");
            if (resourceIdList != null && resourceIdList.Count > 0)
            {
                if (resourceIdList.Count == 1)
                {
                    // With a single id, getGroupPost's list is returned as is, with no copy.
                    groups = getGroupPost(factory, memberShip, resourceIdList[0], getPost, q);
                }
                else
                {
                    groups = new List<Group>();
                    resourceIdList.ForEach(resourceId => groups.AddRange(getGroupPost(factory, memberShip, resourceId, getPost, q)));
                }
            }
            else
            {
                // A null or empty id list makes getGroupPost run with a null resource id.
                groups = getGroupPost(factory, memberShip, null, getPost, q);
            }
            return groups;
        }
        #endregion

        /// <summary>
        /// 获取字典列表(字典分组的绑定)
        /// </summary>
        /// <param name="dictionaryId">父级节点ID</param>
        /// <param name="filterEnable"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual List<DictionaryData> GetDictionaryList(long dictionaryId, ICBCRMQueryFactory factory, bool filterEnable = true)
        {
            // The query stays an IQueryable until ToList, so the Enable filter and the ordering by
            // Sort are translated by NHibernate LINQ and run in the database.
            IQueryable<DictionaryData> dictionaryDatas = factory.Query<DictionaryData>().Where(x => x.DictionaryId == dictionaryId);
            if (filterEnable)
            {
                dictionaryDatas = dictionaryDatas.Where(x => x.Enable == true);
            }
            var data = dictionaryDatas.OrderBy(x => x.Sort).ToList();
            return data;
        }

        /// <summary>Entries of several dictionaries, one dictionary after another (each as GetDictionaryList gives it).</summary>
        protected virtual List<DictionaryData> GetDictionaryList(List<long> dictionaryIds, ICBCRMQueryFactory factory, bool filterEnable = true)
        {
            // Runs one query per id and keeps the order of dictionaryIds. An empty id list gives
            // an empty result.
            return dictionaryIds.SelectMany(id => GetDictionaryList(id, factory, filterEnable)).ToList();
        }

        /// <summary>
        /// 获取字典下级(字典的级联绑定)
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="filterEnable"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual List<DictionaryData> GetDictionaryChild(long parentId, ICBCRMQueryFactory factory, bool filterEnable = true)
        {
            // Same filter and ordering as GetDictionaryList, but it selects entries by ParentId,
            // giving the children of one entry for cascading lists.
            IQueryable<DictionaryData> dictionaryDatas = factory.Query<DictionaryData>().Where(x => x.ParentId == parentId);
            if (filterEnable)
            {
                dictionaryDatas = dictionaryDatas.Where(x => x.Enable == true);
            }
            var data = dictionaryDatas.OrderBy(x => x.Sort).ToList();
            return data;
        }
    }
}
