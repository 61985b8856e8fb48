/*
 * Serves lookup data for the market pages. Most actions load every row of one entity set through
 * the query factory, shape each row into an Id/Name pair, and return it as JSON through ToJson
 * under a "Data" key. Actions that take args read args.Val as a long id and filter in memory after
 * the full list is loaded. Basic and BirthdayCustomer instead return a SysActionResult with
 * property and entity parse handlers attached. Two actions return null. The actions share no
 * state; each call gets its factory as a parameter.
 */
#region 命名空间
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spring.Data.NHibernate;
using NHibernate.Criterion;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using System.Data;
using NHibernate;
using NHibernate.Engine;
using System.Dynamic;
using MELVABEX.Models;

#endregion

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        #region 加载枚举数据
        /// <summary>
        /// 加载枚举数据
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ActionResult LegalEntityBillType(ICBCRMQueryFactory factory, dynamic args)
        {
            // Val must render as an integer string such as "42", otherwise long.Parse throws
            // before any query runs.
            var num = long.Parse(args.Val.ToString());
            // ToList loads every DictionaryData row first, so the Id match happens in memory.
            // FirstOrDefault gives null when no row matches.
            var res = factory.Query<DictionaryData>().ToList().Where(w => w.Id == num).FirstOrDefault();
            // Only the Data value of the matched row is sent back, not the whole entity.
            return ToJson(true, "", "", res.Data);
        }
        #endregion


        #region 加载字典数据

        /// <summary>
        /// 公共方法-加载单一数据
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ActionResult Basic(dynamic args)
        {
            // The result is built here and its events are wired below: one resetter and one
            // OnParseUser handler on OnParseProp, and OnParseGroupEntity on OnParseEntity.
            var ret = new SysActionResult("Success") {};
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(delegate(object o, ParsePropEventArgs a)
            {
                // Event handlers run in subscription order, so this reset of Handled to false
                // happens before the OnParseUser handler added next sees the event.
                a.Handled = false;
            });
            // The lambda ignores its parameter and returns the request args, which captures them
            // into the handler.
            ret.OnParseProp += OnParseUser(Val => { return args; }, null, null);
            //解析实体类型对象属性
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(OnParseGroupEntity);

            return ret;
        }

        /// <summary>
        /// 检索客户信息
        /// </summary>
        /// <returns></returns>
        public ActionResult FindCustomer(ICBCRMQueryFactory factory, dynamic args)
        {
            // long.Parse sits inside the Where lambda, so the id is parsed again for each loaded
            // customer. When nothing matches, Customer is serialized as null.
            return ToJson(true, "", "", new { Customer =  factory.Query<Customer>().ToList().Where(c=>c.Id == long.Parse(args.Val.ToString()) ).FirstOrDefault()});
        }
        
        /// <summary>
        /// 检索联系人信息
        /// </summary>
        /// <returns></returns>
        public ActionResult FindPersonInfo(ICBCRMQueryFactory factory, dynamic args)
        {
            // Uses the same pattern as FindCustomer, over Contacts.
            return ToJson(true, "", "", new { Contacts = factory.Query<Contacts>().ToList().Where(c => c.Id == long.Parse(args.Val.ToString())).FirstOrDefault() });
        }

        #region 检索会计信息
        /// <summary>
        /// 检索会计信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetAccountantDropDownList(ICBCRMQueryFactory factory)
        {
            ExpandoObject obj = new ExpandoObject();
            // Distinct on anonymous objects compares all property values. Because Id is one of
            // them, two users collapse only when both Id and UserName repeat.
            obj.Add("Data", (
                    from m in factory.Query<User>().ToList()
                    select new
                    {
                        // UserName is exposed as Name so every dropdown list has the same Id/Name
                        // shape.
                        Id = m.Id,
                        Name = m.UserName,

                    }).Distinct()
                );

            return ToJson(true, "", "", obj);
        }
        #endregion
        #region 检索跟单人信息

        /// <summary>
        /// 检索跟单人信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetFollowerDropDownList(ICBCRMQueryFactory factory)
        {
            // Runs the same query as the accountant list: all users, with no filter by role.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from m in factory.Query<User>().ToList()
                    select new
                    {
                        Id = m.Id,
                        Name = m.UserName,
                    }).Distinct()
                );

            return ToJson(true, "", "", obj);
        }
        
        //检索部门信息
        public ActionResult GetDepartMentDropDownList(ICBCRMQueryFactory factory)
        {
            // Departments come from Group rows, the same type the department filter below matches
            // on.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from d in factory.Query<Group>().ToList()
                    select new
                    {
                        Id = d.Id,
                        Name = d.Name,
                    }).Distinct()
                );

            return ToJson(true, "", "", obj);
        }
        #endregion
        //根据部门ID加载用户名
        public ActionResult GetUserNameByDepartMentIDs(ICBCRMQueryFactory factory, dynamic args)
        {
            // Unlike FindCustomer, the id is parsed once, before the query.
            var DepartMentID = long.Parse(args.Val.ToString());
            ExpandoObject obj = new ExpandoObject();
            // Users with no Group are skipped by the null check. For example, DepartMentID 3 keeps
            // only users whose Group.Id is 3. With no match, Data holds an empty sequence, not
            // null.
            obj.Add("Data", (
                    from d in factory.Query<User>().ToList()
                    where d.Group != null && d.Group.Id == DepartMentID
                    select new
                    {
                        Id = d.Id,
                        Name = d.UserName,
                    }).Distinct()
                );
            return ToJson(true, "", "", obj);
        }


     
        //检索会员等级信息
        public ActionResult GetMemberGradeDropDownList(ICBCRMQueryFactory factory)
        {
            // Member grades are projected to Id/Name and de-duplicated like the other lists.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from m in factory.Query<MemberGrade>().ToList()
                    select new
                    {
                        Id = m.Id,
                        Name = m.Name,
                    }).Distinct()
                );
            return ToJson(true, "", "", obj);
        }

        //检索所有营销计划
        public ActionResult GetAllMarkeActivities(ICBCRMQueryFactory factory)
        {
            // ActivityTheme serves as the display name.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from c in factory.Query<MarketActivity>().ToList()
                    select new
                    {
                        Id = c.Id,
                        Name = c.ActivityTheme,
                    }).Distinct()
                );
            return ToJson(true, "", "", obj);
        }


        //检索所有营销活动
        public ActionResult GetAllMarketingCampaigns(ICBCRMQueryFactory factory)
        {
            // CampaignTheme serves as the display name.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from c in factory.Query<MarketingCampaign>().ToList()
                    select new
                    {
                        Id = c.Id,
                        Name = c.CampaignTheme,
                    }).Distinct()
                );
            return ToJson(true, "", "", obj);
        }
        

        //检索所有销售机会
        public ActionResult GetAllSalesOpportunities(ICBCRMQueryFactory factory)
        {
            // Title serves as the display name.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from s in factory.Query<SalesOpportunities>().ToList()
                    select new
                    {
                        Id = s.Id,
                        Name = s.Title,
                    }).Distinct()
                );
            return ToJson(true, "", "", obj);
        }

        //检索所有营销文案
        public ActionResult GetAllMarketingCopyWriting(ICBCRMQueryFactory factory)
        {
            // The copywriting list is read from DocumentaryOffer rows, and their Title is the
            // name.
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from m in factory.Query<DocumentaryOffer>().ToList()
                    select new
                    {
                        Id = m.Id,
                        Name = m.Title,
                    }).Distinct()
                );
            return ToJson(true, "", "", obj);
        }

        #endregion

       #region 本月生日顾客
        /// <summary>
        /// 本月生日顾客
        /// </summary>
        /// <returns></returns>
        public ActionResult BirthdayCustomer()
        {
            // The wiring matches Basic, except that the lambda given to OnParseUser returns null,
            // so no request args reach it.
            var ret = new SysActionResult("Success") { };
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(delegate(object o, ParsePropEventArgs a)
            {
                a.Handled = false;
            });
            ret.OnParseProp += OnParseUser(Val => { return null; }, null, null);
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(OnParseGroupEntity);
            return ret;
        }
        #endregion

 
        #region 加载渠道列表
        public ActionResult GetMarketChannelsList(dynamic args)
        {
            // ASP.NET MVC turns a null ActionResult into an empty response.
            return null;
        }
        #endregion
        #region 加载所选业务数据
        /// <summary>
        /// 加载客户、联系人、营销策划
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ActionResult GetDictionariesDataList(dynamic args)
        {
            // Like GetMarketChannelsList, this produces an empty response.
            return null;
        }
        #endregion


        //获得菜单栏的数量
        public ActionResult NuFind(ICBCRMQueryFactory factory, dynamic args)
        {
            ExpandoObject obj = new ExpandoObject();
            // Data holds a single object or null, not a list. FirstOrDefault takes the first row
            // whose Id matches, so id 7 yields {Data: ...}, and no match puts null under Data.
            obj.Add("Data", (
                    from d in factory.Query<DictionaryData>().ToList()
                    where d.Id == long.Parse(args.Val.ToString())
                    select new
                    {
                        // Only the row's Data field is copied into the result.
                        Data = d.Data,
                    }).FirstOrDefault()
                );
            return ToJson(true, "", "", obj);
        }
    }
}
