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
        public ActionResult LegalEntityBillType(dynamic args)
        {
            // Val is parsed with long.Parse, so a missing Val throws a null reference error, and
            // text that is not a whole number in the Int64 range throws before any lookup runs.
            var num = long.Parse(args.Val.ToString());
            var res = DictionaryDataStore.Store.Where(w => w.Id == num).FirstOrDefault();
            // FirstOrDefault gives null when no entry has this Id, and res.Data then throws; an Id
            // that is not present therefore does not produce an empty result.
            return sendResult(res.Data);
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
            var ret = new SysActionResult("Success") {};
            // This first handler sets Handled to false. The OnParseUser handler is added after it
            // and runs next on the same event arguments.
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(delegate(object o, ParsePropEventArgs a)
            {
                a.Handled = false;
            });
            // The selector returns the incoming args unchanged, so the request arguments reach the
            // user parsing step as they arrived.
            ret.OnParseProp += OnParseUser(Val => { return args; }, null, null);
            //解析实体类型对象属性
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(ema);

            return sendResult(ret);
        }

        /// <summary>
        /// 检索客户信息
        /// </summary>
        /// <returns></returns>
        public ActionResult FindCustomer(dynamic args)
        {
            // The Id is parsed again for every customer the Where clause tests; with no match the
            // client receives Customer as null instead of an error.
            return sendResult(new { Customer =  CustomerStore.Store.Where(c=>c.Id == long.Parse(args.Val.ToString()) ).FirstOrDefault()});
        }
        
        /// <summary>
        /// 检索联系人信息
        /// </summary>
        /// <returns></returns>
        public ActionResult FindPersonInfo(dynamic args)
        {
            // The lookup matches FindCustomer: with no match Contacts is sent as null, and a Val
            // that is not numeric throws from long.Parse.
            return sendResult(new { Contacts = ContactsStore.Store.Where(c => c.Id == long.Parse(args.Val.ToString())).FirstOrDefault() });
        }

        #region 检索会计信息
        /// <summary>
        /// 检索会计信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetAccountantDropDownList()
        {
            ExpandoObject obj = new ExpandoObject();
            // Distinct compares the anonymous Id/Name pairs by value, so only rows that repeat
            // both fields are merged; two users who share a name but have different Ids both stay
            // in the list.
            obj.Add("Data", (
                    from m in UserStore.Store
                    select new
                    {
                        Id = m.Id,
                        Name = m.UserName,

                    }).Distinct()
                );

            return sendResult(obj);
        }
        #endregion
        #region 检索跟单人信息

        /// <summary>
        /// 检索跟单人信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetFollowerDropDownList()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from m in UserStore.Store
                    select new
                    {
                        Id = m.Id,
                        Name = m.UserName,
                    }).Distinct()
                );

            return sendResult(obj);
        }
        
        //检索部门信息
        public ActionResult GetDepartMentDropDownList()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from d in DepartMentStore.Store
                    select new
                    {
                        Id = d.Id,
                        Name = d.Name,
                    }).Distinct()
                );

            return sendResult(obj);
        }
        #endregion
        //根据部门ID加载用户名
        public ActionResult GetUserNameByDepartMentIDs(dynamic args)
        {
            // A Val that is not numeric throws here, before the filtered list is built.
            var DepartMentID = long.Parse(args.Val.ToString());
            ExpandoObject obj = new ExpandoObject();
            // Users with no department are filtered out before the department Id is read, which
            // keeps d.DepartMent.Id from being read on a null department.
            obj.Add("Data", (
                    from d in UserStore.Store
                    where d.DepartMent != null && d.DepartMent.Id == DepartMentID
                    select new
                    {
                        Id = d.Id,
                        Name = d.UserName,
                    }).Distinct()
                );
            return sendResult(obj);
        }


     
        //检索会员等级信息
        public ActionResult GetMemberGradeDropDownList()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from m in MemberGradeStore.Store
                    select new
                    {
                        Id = m.Id,
                        Name = m.Name,
                    }).Distinct()
                );
            return sendResult(obj);
        }

        //检索所有营销计划
        public ActionResult GetAllMarkeActivities()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from c in MarketActivityStore.Store
                    select new
                    {
                        Id = c.Id,
                        Name = c.ActivityTheme,
                    }).Distinct()
                );
            return sendResult(obj);
        }


        //检索所有营销活动
        public ActionResult GetAllMarketingCampaigns()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from c in MarketingCampaignStore.Store
                    select new
                    {
                        Id = c.Id,
                        Name = c.CampaignTheme,
                    }).Distinct()
                );
            return sendResult(obj);
        }
        

        //检索所有销售机会
        public ActionResult GetAllSalesOpportunities()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from s in SalesOpportunitiesStore.Store
                    select new
                    {
                        Id = s.Id,
                        Name = s.Title,
                    }).Distinct()
                );
            return sendResult(obj);
        }

        //检索所有营销文案
        public ActionResult GetAllMarketingCopyWriting()
        {
            ExpandoObject obj = new ExpandoObject();
            obj.Add("Data", (
                    from m in DocumentaryOfferStore.Store
                    select new
                    {
                        Id = m.Id,
                        Name = m.Title,
                    }).Distinct()
                );
            return sendResult(obj);
        }

        #endregion

       #region 本月生日顾客
        /// <summary>
        /// 本月生日顾客
        /// </summary>
        /// <returns></returns>
        public ActionResult BirthdayCustomer()
        {
            var ret = new SysActionResult("Success") { };
            ret.OnParseProp += new EventHandler<ParsePropEventArgs>(delegate(object o, ParsePropEventArgs a)
            {
                a.Handled = false;
            });
            // Unlike Basic, the selector here returns null, so no request arguments reach the user
            // parsing step.
            ret.OnParseProp += OnParseUser(Val => { return null; }, null, null);
            ret.OnParseEntity += new EventHandler<ParseEntityEventArgs>(ema);
            return sendResult(ret);
        }
        #endregion

 
        #region 加载渠道列表
        public ActionResult GetMarketChannelsList(dynamic args)
        {
            // Returning null gives MVC no result to execute, so the client receives an empty
            // response body.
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
            return null;
        }
        #endregion


        //获得菜单栏的数量
        public ActionResult NuFind(dynamic args)
        {
            ExpandoObject obj = new ExpandoObject();
            // Every matching row is projected to an object wrapping Data, and at most one is kept;
            // when no Id matches, the Data key holds null.
            obj.Add("Data", (
                    from d in DictionaryDataStore.Store
                    where d.Id == long.Parse(args.Val.ToString())
                    select new
                    {
                        Data = d.Data,
                    }).FirstOrDefault()
                );
            return sendResult(obj);
        }
    }
}
