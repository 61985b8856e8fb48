/*
 * Serves the operator-permission part of the settings screens and also builds a product pricing
 * callback. BuildProductStrategy loads every member grade once and returns a callback that saves
 * one SpecialPrice per grade for each product it is given. QueryAuth and QueryUserAuth read an
 * operator Id from args and join permission rows to action rows. They return two deduplicated
 * views of the same rows, and their OnParseProp handlers turn OperatorName into a URL-encoded
 * response header. QueryUserList returns user rows, with OperatorName replaced by a nested
 * Operator object.
 */
using MELVABEX.Models;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using NHibernate.Criterion;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELVABEX.Controllers
{
    public partial class SettingsController : BaseController
    {
        /// <summary>
        /// 构建产品价格策略
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        public Action<Product> BuildProductStrategy(ICBCRMQueryFactory factory)
        {
            // The grades are read when the strategy is built, not each time it runs, so every
            // product handled by the returned callback uses this same list.
            var gradelist = factory.Query<MemberGrade>().ToList();
            return m =>
            {
                // A product with no general price gets no special prices at all.
                if (m.GeneralCustomerPrice != null)
                {
                    //会员价配置
                    gradelist.ForEach(g =>
                    {
                        //SpecialPrice类型为1，特别价=通用价*会员折扣/100
                        var sp = new SpecialPrice()
                        {
                            Type = 1,
                            MemberGrade = g.Id,
                            Prints = m.GeneralCustomerPrice * g.Discount / 100,
                            ProductId = m.Id,
                        };
                        // Each grade gets its own saved row. For example, a general price of 200
                        // and a grade discount of 85 give Prints = 200 * 85 / 100 = 170.
                        factory.Repository.Save(sp, null, "");
                    });
                }
            };
        }
        /// <summary>
        /// 查询指定操作员权限
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ActionResult QueryAuth(string args)
        {
            var ret = GetActionResult();
            // The handler acts only on properties named OperatorName. It looks up Val in users,
            // uses an empty name when nothing matches, and marks the property handled.
            ret.OnParseProp += (sender, args2) =>
            {
                string name;
                if (args2.PropName.Equals("OperatorName"))
                {
                    var user = users.Where(u => u.Id.Equals(args2.Val)).FirstOrDefault();
                    name = user == null ? "" : user.FullName;
                    args2.Handled = true;
                    // The name is URL-encoded before it goes into the header, so names with
                    // non-ASCII characters can be sent.
                    Response.AddHeader("OperatorName", Server.UrlEncode(name));
                }
            };
            return ret.Exec(() =>
            {
                var param = FormModelHelper.GetParam(args);
                var uId = param["Id"];
                // The right join runs from t_action to the permission table. Rows are filtered on
                // Operator equal to the Id parameter and ordered by action id.
                var entities = QueryFactory.QuerySql<dynamic>(e => e.From("[MELVABEX].[dbo].[t_actionpermission] tp").RightJoin("[MELVABEX].[dbo].[t_action] tt").On("tt.AutoID", "tp.ActionId")
                .FilterByInt("Operator", uId, FilterOp.Eq).OrderBy("tt.AutoID").Select("tt.AutoID", "tt.ActionName", "tp.Id"));
                // Both lists come from the same rows. DistinctBy keeps the first row for each
                // action id in ActionList and for each permission Id in OperatorList.
                return new
                {
                    ActionList = entities.DistinctBy(t => t.AutoID),
                    OperatorList = entities.DistinctBy(t => t.Id)
                };
            }).AsResult();
        }

        /// <summary>
        /// 查询系统动作权限
        /// </summary>
        /// <remarks>value1=ID，value2=ActionName</remarks>
        /// <returns></returns>
        public ActionResult QueryAction()
        {
            return SimpleQuery<Base_Action, int>(QueryFactory)
                .Exec()
                .AsResult();
        }
        /// <summary>
        /// 修改操作员权限
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public ActionResult QueryUserAuth(string args)
        {
            var ret = GetActionResult();
            ret.OnParseProp += (sender, args2) =>
            {
                Object name;
                if (args2.PropName.Equals("OperatorName"))
                {
                    // Same lookup as in QueryAuth, but the name is held as an object and turned
                    // into text for the header.
                    var user = users.Where(u => u.Id.Equals(args2.Val)).FirstOrDefault();
                    name = user == null ? "" : user.FullName;
                    args2.Handled = true;
                    Response.AddHeader("OperatorName", Server.UrlEncode(name.ToString()));
                }
            };
            return ret.Exec(() =>
            {
                var param = FormModelHelper.GetParam(args);
                var uId = param["Id"];
                // Unlike QueryAuth, this uses an inner join, so only actions that have a
                // permission row appear. It orders by tp.ActionId and also returns tp.Operator.
                var entities = QueryFactory.QuerySql<dynamic>(e => e.From("[MELVABEX].[dbo].[t_actionpermission] tp").InnerJoin("[MELVABEX].[dbo].[t_action] tt").On("tt.AutoID", "tp.ActionId")
                .FilterByInt("Operator", uId, FilterOp.Eq).OrderBy("tp.ActionId").Select("tt.AutoID", "tt.ActionName", "tp.Id","tp.Operator"));
                return new
                {
                    ActionList = entities.DistinctBy(t => t.AutoID),
                    OperatorList = entities.DistinctBy(t => t.Id)
                };
            }).AsResult();
        }
        /// <summary>
        /// 查询员工信息
        /// </summary>
        /// <returns></returns>
        public ActionResult QueryUserList()
        {
            List<long> uIds = new List<long>();
            var ret = GetActionResult();
            ret.OnParseProp += (sender, args) =>
            {
                User user;
                if (args.PropName.Equals("OperatorName"))
                {
                    // When no user matches, the Operator object gets FullName "Unknown" and Id 0,
                    // so the client always receives both keys.
                    user = users.Where(u => u.Id.Equals(args.Val)).FirstOrDefault();
                    var operatorInfo = new JObject();
                    if (user != null)
                    {
                        operatorInfo.Add("FullName", user.FullName);
                        operatorInfo.Add("Id", user.Id);
                    }
                    else
                    {
                        operatorInfo.Add("FullName", "Unknown");
                        operatorInfo.Add("Id", 0);
                    }
                    args.JObject.Add("Operator", operatorInfo);
                    args.Handled = true;
                }
            };

            return ret.Exec(
                () =>
                {
                    // Every column of every t_user row is selected, with no filter or paging.
                    var ue = QueryFactory.QuerySql<User>(e => e.Select("*").From("[MELVABEX].[dbo].[t_user] u"));
                 
                    return ue;
                }
                ).AsResult();
        }

    }
}
