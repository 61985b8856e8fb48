using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using MELVABEX.Utility;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Spring.Context;
using Spring.Context.Support;
using Spring.Data.NHibernate;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Net.Http;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        /// <summary>
        /// Turns an HQL string into an IQuery and binds every dictionary entry by name, so each key
        /// must match a :name placeholder in hql; an empty dictionary binds nothing. The query
        /// builders below put user text into this dictionary instead of pasting it into the HQL.
        /// The caller applies paging limits such as SetMaxResults to the returned query.
        /// </summary>
        private static IQuery CreateParameterizedQuery(ISession session, string hql, Dictionary<string, object> parameters)
        {
            IQuery query = session.CreateQuery(hql);
            // SetParameter receives the value as an object, so NHibernate guesses the parameter
            // type from its runtime CLR type; this is why the builders cast each value to decimal,
            // bool, int or string before storing it.
            foreach (var parameter in parameters)
            {
                query.SetParameter(parameter.Key, parameter.Value);
            }
            return query;
        }

        //客户管理，添加记录，填写订单
        /// <summary>
        /// 客户管理，添加记录，填写订单
        /// </summary>
        /// <param name="args"></param>
        public void AddContact(dynamic args)
        {
            // The entity is filled only after the lookups below. It reaches Save only if all
            // eleven field checks pass in order.
            Contacts con = new Contacts();

            // Each handler asks the Spring context for the object named session rather than
            // reading a field, so every call here looks the session up by name before using it.
            ISession session = (ISession)LoadSpring().GetObject("session");
            //客户ID
            Customer one = session.Get<Customer>((long)args.CustomerId);

            // Resolved by primary key; the result is attached to the contact only after the
            // SellerOpportunitiesId check below passes.
            SalesOpportunities two = session.Get<SalesOpportunities>((long)args.SellerOpportunitiesId);

            // Takes the first User whose Account equals Seller; indexing [0] throws when no
            // account matches, so an unknown seller ends the call with an exception instead of a
            // log entry.
            User three = session.CreateQuery("from User where Account=?").SetString(0, (string)args.Seller).SetMaxResults(1).List<User>()[0];

            //联系时间
            DateTime dateTime = Convert.ToDateTime(args.ContactsTime);

            // Required fields are checked one by one in a fixed order. The first null or empty one
            // logs a message and returns, so nothing is saved and the caller gets no error. For
            // example, args with every field filled except CallStatus passes ten checks, logs at
            // the CallStatus check and exits without Save.
            if (args.CustomerId != null && args.CustomerId.ToString() != "")
                con.Customer = one;
            else
            {
                LogHelper.Info("参数客户编号为空");
                return;
            }


            if (args.SellerOpportunitiesId != null && args.SellerOpportunitiesId.ToString() != "")
                con.SalesOpportunities = two;
            else
            {
                LogHelper.Info("参数销售机会编号为空");
                return;
            }


            if (args.Seller != null && args.Seller.ToString() != "")
                con.Seller = three;
            else
            {
                LogHelper.Info("參数销售人员为空");
                return;
            }

            if (args.ContactsTime != null && args.ContactsTime.ToString() != "")
                con.ContactsTime = dateTime;
            else
            {
                LogHelper.Info("參数联系时间为空");
                return;
            }

            // From here on, the raw dynamic values are assigned directly, so each runtime type
            // must convert to the matching Contacts property type or the runtime binder throws at
            // the assignment.
            if (args.ContactMode != null && args.ContactMode.ToString() != "")
                con.ContactMode = args.ContactMode;
            else
            {
                LogHelper.Info("參数联系方式为空");
                return;
            }

            if (args.ContactsResults != null && args.ContactsResults.ToString() != "")
                con.ContactsResults = args.ContactsResults;
            else
            {
                LogHelper.Info("參数联系结果为空");
                return;
            }


            if (args.NextContactPurpose != null && args.NextContactPurpose.ToString() != "")
                con.NextContactPurpose = args.NextContactPurpose;
            else
            {
                LogHelper.Info("參数下次联系目标为空");
                return;
            }


            if (args.NextContactTime != null && args.NextContactTime.ToString() != "")
                con.NextContactTime = args.NextContactTime;
            else
            {
                LogHelper.Info("參数下次联系为空");
                return;
            }


            if (args.ContactsPurpose != null && args.ContactsPurpose.ToString() != "")
                con.ContactsPurpose = args.ContactsPurpose;
            else
            {
                LogHelper.Info("參数联系目标为空");
                return;
            }

            if (args.CallStatus != null && args.CallStatus.ToString() != "")
                con.CallStatus = args.CallStatus;
            else
            {
                LogHelper.Info("參数通话状态为空");
                return;
            }


            if (args.FollowStatus != null && args.FollowStatus.ToString() != "")
                con.FollowStatus = args.FollowStatus;
            else
            {
                LogHelper.Info("參数 跟进状态为空");
                return;
            }

            // Save schedules the insert and Flush sends it to the database before the method
            // returns; both run only after every check above has passed.
            session.Save(con);
            session.Flush();
        }

        /// <summary>
        /// 客户管理，修改记录，填写订单
        /// </summary>
        /// <param name="args"></param>
        public void UpdateContact(dynamic args)
        {
            // Declared outside the try so the variable is in scope for the whole method; it is
            // assigned on the first line inside the try.
            ISession session = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");
                // An empty ContactId logs and stops the update. A ContactId missing entirely
                // raises an exception at ToString, and that exception leaves through the catch
                // below.
                if (args.ContactId.ToString() == "")
                {
                    LogHelper.Info("粉丝编号为空");

                    return;
                }

                // Loads the stored contact. Every later block patches only fields that arrive
                // non-null and non-empty, so omitted fields keep their stored values.
                var one = session.Get<Contacts>((long)args.ContactId);

                if (args.CustomerId != null && args.CustomerId.ToString() != "")
                {
                    // The customer is resolved through an HQL query and element [0], which throws
                    // when no Customer has that Id.
                    var o = session.CreateQuery("from Customer where Id=?").SetInt64(0, (long)args.CustomerId).SetMaxResults(1).List<Customer>()[0];
                    one.Customer = o;
                    // If the assigned relation is null, the method logs and returns before Update
                    // and Flush.
                    if (one.Customer == null)
                    {
                        LogHelper.Info("不存在当前客户");
                        return;
                    }
                }

                if (args.SellerOpportunitiesId != null && args.SellerOpportunitiesId.ToString() != "")
                {
                    // Unlike the customer, the sales opportunity uses session.Get, which yields
                    // null for an unknown id, so this branch can reach the logged early return.
                    var three = session.Get<SalesOpportunities>((long)args.SellerOpportunitiesId);
                    one.SalesOpportunities = three;
                    if (one.SalesOpportunities == null)
                    {
                        LogHelper.Info("不存在当前销售机会");
                        return;
                    }
                }

                if (args.Seller != null && args.Seller.ToString() != "")
                {
                    // FirstOrDefault yields null when no User has that Account, and the check
                    // below turns that into a logged early return before anything is flushed.
                    var two = session.CreateQuery("from User where Account=?").SetString(0, (string)args.Seller).SetMaxResults(1).List<User>().FirstOrDefault();
                    one.Seller = two;
                    if (one.Seller == null)
                    {
                        LogHelper.Info("不存在当前销售人员");
                        return;
                    }
                }
                // The scalar fields are copied straight from args with no conversion step, so a
                // value such as ContactsTime must already bind to the property type.
                if (args.ContactsTime != null && args.ContactsTime.ToString() != "")
                {
                    one.ContactsTime = args.ContactsTime;
                }
                if (args.ContactMode != null && args.ContactMode.ToString() != "")
                {
                    one.ContactMode = args.ContactMode;
                }
                if (args.ContactsResults != null && args.ContactsResults.ToString() != "")
                {
                    one.ContactsResults = args.ContactsResults;
                }
                if (args.NextContactTime != null && args.NextContactTime.ToString() != "")
                {
                    one.NextContactTime = args.NextContactTime;
                }
                if (args.NextContactPurpose != null && args.NextContactPurpose.ToString() != "")
                {
                    one.NextContactPurpose = args.NextContactPurpose;
                }
                if (args.ContactsPurpose != null && args.ContactsPurpose.ToString() != "")
                {
                    one.ContactsPurpose = args.ContactsPurpose;
                }
                if (args.CallStatus != null && args.CallStatus.ToString() != "")
                {
                    one.CallStatus = args.CallStatus;
                }

                if (args.FollowStatus != null && args.FollowStatus.ToString() != "")
                {
                    one.FollowStatus = args.FollowStatus;
                }

                // Update together with Flush writes the patched contact. The catch below rethrows,
                // so any lookup, cast or binding exception reaches the caller.
                session.Update(one);

                session.Flush();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// 客户管理,删除记录，填写订单
        /// </summary>
        /// <param name="args"></param>
        public void DeleteContact(dynamic args)
        {
            // Builds a key of the form Entity(id) and passes it to ReduceSpringDataEntity with a
            // null first argument; for example, ContactId 42 becomes Contacts(42). ContactId must
            // convert to long, or the cast throws before any call is made.
            var url = "Contacts(" + (long)args.ContactId + ")";
            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 客户管理,查询记录,填写订单
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryContact(dynamic args)
        {
            // Positional HQL with two placeholders, bound below to the begin and end times in that
            // order; between includes both bounds.
            var query = "from Contacts where ContactsTime between ? and ? ";
            // BeginTime is mandatory, and a missing one throws to the caller, whereas the add and
            // update handlers only log.
            if (args.BeginTime == null || args.BeginTime.ToString() == "")
            {
                throw new System.Exception("起始时间不能为空");
            }

            // With no EndTime, the upper bound is derived from BeginTime through
            // HelpTools.GetUpTime; with one, it goes through HelpTools.GetNextTime. Either way the
            // result is written back into args.EndTime, so the caller's args object is changed by
            // this query.
            if (args.EndTime == null || args.EndTime.ToString() == "")
            {
                DateTime second = HelpTools.GetUpTime((DateTime)args.BeginTime);
                args.EndTime = second;
            }
            else
            {
                DateTime endtime = HelpTools.GetNextTime((DateTime)args.EndTime);
                args.EndTime = endtime;
            }

            // The session is fetched only after both bounds are settled, so a missing BeginTime
            // throws before any database access.
            ISession session = (ISession)LoadSpring().GetObject("session");

            // Both bounds are cast to DateTime for SetDateTime. At most eight contacts come back,
            // and with no order by the database decides which eight.
            var queryOne = session.CreateQuery(query).SetDateTime(0, (DateTime)args.BeginTime).SetDateTime(1, (DateTime)args.EndTime).SetMaxResults(8).List();

            JObject resquery1 = new JObject();
            // Any exception while building the JSON is swallowed here, so the object can be
            // returned holding only the keys set before the failure.
            try
            {
                // Response envelope shared by the query handlers: a timestamp from
                // HelpTools.GetTime, a fixed message, code 1, and the result list turned into a
                // JArray by MapperHelper.GetJArrayFromList.
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "客户联系信息查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception ex)
            {
            }
            return resquery1;
        }


        //营销活动，添加活动
        /// <summary>
        /// 营销活动，添加活动
        /// </summary>
        /// <param name="args"></param>
        public void AddMarketActivity(dynamic args)
        {
            // The activity is saved only when MarketingCampaignName is supplied and resolves to a
            // campaign; every other path returns or throws first.
            MarketActivity mar = new MarketActivity();

            ISession session = (ISession)LoadSpring().GetObject("session");

            // The manager is looked up by Account with element [0], which throws when no user
            // matches; on success user1 is assigned to ActivityManager here and again inside the
            // main block.
            User user1 = session.CreateQuery("from User where Account=?").SetString(0, (string)args.ActivityManager).SetMaxResults(1).List<User>()[0];
            if (user1 == null)
            {
                LogHelper.Info("ActivityManager error" + "\r\n");
            }

            mar.ActivityManager = user1;

            // The name is cast to string before the emptiness test and later reused as the
            // campaign lookup parameter.
            string query = (string)args.MarketingCampaignName;


            // MarketingCampaignName gates the whole body: without it the method throws, so no
            // activity is saved.
            if (args.MarketingCampaignName != null && args.MarketingCampaignName.ToString() != "")
            {
                // ActivityTime goes through Convert.ToDateTime, while the remaining fields are
                // assigned as raw dynamic values and must bind to their property types.
                mar.ActivityTime = Convert.ToDateTime(args.ActivityTime);
                mar.ActivityName = args.ActivityName;

                mar.ActivityManager = user1;
                mar.ActivityresultsDesc = args.ActivityresultsDesc;
                mar.ActivityObjective = args.ActivityObjective;
                mar.Venue = args.Venue;
                mar.ActivityStatus = args.ActivityStatus;

                if (args.MarketingCampaignName != null && args.MarketingCampaignName.ToString() != "")
                {
                    // Finds the first MarketingCampaign whose Name matches exactly. An empty
                    // result is logged, and the following queryOne[0] then throws, so an unknown
                    // campaign ends the call with an exception.
                    var queryOne = session.CreateQuery("from MarketingCampaign where Name=?").SetString(0, query).SetMaxResults(1).List<MarketingCampaign>();
                    if (queryOne.Count == 0)
                    {
                        LogHelper.Info("不存在当前营销计划");
                    }
                    mar.MarketingCampaign = queryOne[0];
                }
                else
                {
                    LogHelper.Info("参数营销计划为空，请输入");
                    return;
                }

            }
            else
            {
                throw new System.Exception("参数结果评价为空，请输入");
            }

            // Save and Flush run only after a campaign has been attached to the activity.
            session.Save(mar);

            session.Flush();
        }

        /// <summary>
        /// 营销活动，修改活动
        /// </summary>
        /// <param name="args"></param>
        [NonAction]
        public void UpdateMarketActivity(dynamic args)
        {
            // NonAction keeps MVC from exposing this method as an action, so it runs only when
            // other code calls it.
            ISession session = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // An empty Id is only logged, and the method carries on to the Get below with that
                // value.
                if (args.Id.ToString() == "")
                {
                    LogHelper.Info("参数id为空");
                }

                // Loads the activity to patch; later blocks overwrite only fields that arrive
                // non-null and non-empty.
                var one = session.Get<MarketActivity>((long)args.Id);

                // The manager is resolved by Account before anything checks whether
                // ActivityManager was sent, and element [0] throws when no user matches; the
                // result is assigned only in the ActivityManager block further down.
                User user1 = session.CreateQuery("from User where Account=?").SetString(0, (string)args.ActivityManager).SetMaxResults(1).List<User>()[0];
                if (user1 == null)
                {
                    LogHelper.Info("ActivityManager error" + "\r\n");
                }

                // The campaign changes only when a name is given; an unmatched name is logged and
                // then throws at queryOne[0], which the catch absorbs.
                if (args.MarketingCampaignName != null && args.MarketingCampaignName.ToString() != "")
                {
                    string query = (string)args.MarketingCampaignName;
                    var queryOne = session.CreateQuery("from MarketingCampaign where Name=?").SetString(0, query).SetMaxResults(1).List<MarketingCampaign>();
                    if (queryOne.Count == 0)
                    {
                        LogHelper.Info("不存在当前营销计划");
                    }
                    one.MarketingCampaign = queryOne[0];
                }

                if (args.ActivityName != null && args.ActivityName.ToString() != "")
                {
                    one.ActivityName = args.ActivityName;
                }
                // ActivityTime is assigned as received here, whereas the add handler runs it
                // through Convert.ToDateTime.
                if (args.ActivityTime != null && args.ActivityTime.ToString() != "")
                {
                    one.ActivityTime = args.ActivityTime;
                }
                if (args.ActivityManager != null && args.ActivityManager.ToString() != "")
                {
                    one.ActivityManager = user1;
                }
                if (args.ActivityresultsDesc != null && args.ActivityresultsDesc.ToString() != "")
                {
                    one.ActivityresultsDesc = args.ActivityresultsDesc;
                }
                if (args.ActivityObjective != null && args.ActivityObjective.ToString() != "")
                {
                    one.ActivityObjective = args.ActivityObjective;
                }
                if (args.Venue != null && args.Venue.ToString() != "")
                {
                    one.Venue = args.Venue;
                }
                if (args.ActivityStatus != null && args.ActivityStatus.ToString() != "")
                {
                    one.ActivityStatus = args.ActivityStatus;
                }

                // Update and Flush write the patched activity. The catch below discards every
                // exception without logging, so the method returns normally whether or not the
                // update was written.
                session.Update(one);

                session.Flush();
            }
            catch (System.Exception)
            {

            }

        }

        /// <summary>
        /// 营销活动，删除活动
        /// </summary>
        /// <param name="args"></param>
        [NonAction]
        public void DeleteMarketActivity(dynamic args)
        {
            // Same key format as the other deletes; for example, Id 7 gives MarketActivity(7).
            var url = "MarketActivity(" + (long)args.Id + ")";

            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 营销活动，查询活动
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryMarketActivity(dynamic args)
        {

            // The session is fetched before the filters are assembled; the query runs only once
            // all filters have been added.
            ISession session = (ISession)LoadSpring().GetObject("session");

            // The prefix is 26 characters long. Each later block tests Length > 30 to tell whether
            // a condition has been appended yet, because any appended condition pushes the string
            // past 30. The first condition present is added bare, and each later one gets a
            // connector.
            String sql = "from MarketActivity where ";
            var parameters = new Dictionary<string, object>();
            // Campaign filter: matches activities whose campaign Id is in the set of
            // MarketingCampaign ids with exactly this Name.
            if(args.MarketingCampaignName != null && args.MarketingCampaignName.ToString() != "")
            {
                sql += "MarketingCampaign  in (select Id from MarketingCampaign where Name=:marketingCampaignName)";
                parameters["marketingCampaignName"] = (string)args.MarketingCampaignName;
            }

            // ActivityTime joins with AND, while every later filter joins with OR. Since AND binds
            // tighter, campaign and time pair up, and each OR adds an alternative. For example,
            // name C, time T and venue V give campaign C AND time like %T%, OR venue like %V%.
            if (args.ActivityTime.ToString() != "" && args.ActivityTime != null)
            {
                if(!(sql.ToString().Length>30))
                {
                    sql = sql + "ActivityTime LIKE :activityTime";
                }
                else
                {
                    sql += " AND ActivityTime LIKE :activityTime";
                }
                // Text filters are wrapped in % so LIKE matches the value anywhere in the column.
                // The value travels as a bound parameter, not as part of the HQL text.
                parameters["activityTime"] = "%" + (string)args.ActivityTime + "%";
            }

            if(args.ActivityName.ToString() != "" && args.ActivityName != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActivityName LIKE :activityName";
                }
                else
                {
                    sql += " OR ActivityName LIKE :activityName";
                }
                parameters["activityName"] = "%" + (string)args.ActivityName + "%";
            }

            // The manager filter matches ActivityManager against User.Name through a subquery,
            // whereas the add and update handlers resolve the manager by Account.
            if (args.ActivityManager.ToString() != "" && args.ActivityManager != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActivityManager in (SELECT Id from User where Name=:activityManager)";
                }
                else
                {
                    sql += " OR ActivityManager in (SELECT Id from User where Name=:activityManager)";
                }
                parameters["activityManager"] = (string)args.ActivityManager;
            }

            if (args.ActivityresultsDesc.ToString() != "" && args.ActivityresultsDesc != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActivityresultsDesc LIKE :activityresultsDesc";
                }
                else
                {
                    sql += " OR ActivityresultsDesc LIKE :activityresultsDesc";
                }
                parameters["activityresultsDesc"] = "%" + (string)args.ActivityresultsDesc + "%";
            }

            if (args.ActivityObjective.ToString() != "" && args.ActivityObjective != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActivityObjective LIKE :activityObjective";
                }
                else
                {
                    sql += " OR ActivityObjective LIKE :activityObjective";
                }
                parameters["activityObjective"] = "%" + (string)args.ActivityObjective + "%";
            }

            if(args.Venue.ToString() != "" && args.Venue != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Venue LIKE :venue";
                }
                else
                {
                    sql += " OR Venue LIKE :venue";
                }
                parameters["venue"] = "%" + (string)args.Venue + "%";
            }



            // Runs the assembled HQL with its named parameters and keeps at most eight rows.
            var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();
            JObject resquery1 = new JObject();
            // This catch only rethrows, so a mapping failure reaches the caller instead of
            // yielding a partial object.
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "营销活动查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }


        //营销活动，添加活动范围
        /// <summary>
        /// 营销活动，添加活动范围
        /// </summary>
        /// <param name="args"></param>
        public void AddActivityRang(dynamic args)
        {
            // A range is saved only if its MarketActivity resolves. A missing sales user or
            // EmployeeNumber is only logged.
            ActivityRang act = new ActivityRang();

            ISession session = (ISession)LoadSpring().GetObject("session");

            // MarketActivity is required and matched on exact ActivityName. A missing or unknown
            // name logs and returns without saving.
            if (args.MarketActivity != null && args.MarketActivity.ToString() != "")
            {
                string actname = (string)args.MarketActivity;
                var query = session.CreateQuery("from MarketActivity where ActivityName=?").SetString(0, actname).SetMaxResults(1).List<MarketActivity>();
                if (query.Count == 0)
                {
                    LogHelper.Info("不存在当前营销活动");
                    return;
                }
                act.MarketActivity = query[0];
            }
            else
            {
                LogHelper.Info("参数活动范围为空，请输入");
                return;
            }

            // MarketSales is matched on User.Name. An unknown name returns early, but an omitted
            // one is only logged, and the range is then saved without a sales user.
            if (args.MarketSales != null && args.MarketSales.ToString() != "")
            {
                string msales = (string)args.MarketSales;
                var query1 = session.CreateQuery("from User where Name=?").SetString(0, msales).SetMaxResults(1).List<User>();
                if (query1.Count == 0)
                {
                    LogHelper.Info("不存在当前用户");
                    return;
                }
                act.MarketSales = query1[0];
            }
            else
            {
                LogHelper.Info("参数活动范围为空，请输入");
            }

            // Absence of EmployeeNumber is logged, but the save below still happens.
            if (args.EmployeeNumber != null && args.EmployeeNumber.ToString() != "")
            {
                act.EmployeeNumber = args.EmployeeNumber;
            }
            else
            {
                LogHelper.Info("参数活动范围为空，请输入");
            }


            // Save and Flush run whenever the activity lookup succeeded and the sales user was
            // either found or not supplied.
            session.Save(act);

            session.Flush();
        }

        /// <summary>
        /// 营销活动，修改活动范围
        /// </summary>
        /// <param name="args"></param>
        public void UpdateActivityRang(dynamic args)
        {
            ISession session = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // This handler reads a lowercase id. An empty id is logged without stopping; a
                // missing id raises at ToString, and the catch logs that.
                if (args.id.ToString() == "" || args.id == null)
                {
                    LogHelper.Info("参数id为空");
                }

                // id must convert to long. Later blocks overwrite only the relations and fields
                // supplied.
                var one = session.Get<ActivityRang>((long)args.id);

                // Without MarketActivity the relation is left as stored and a message is logged.
                // An unknown name logs and then throws at query[0], which the catch handles.
                if (args.MarketActivity != null && args.MarketActivity.ToString() != "")
                {
                    string actname = (string)args.MarketActivity;
                    var query = session.CreateQuery("from MarketActivity where ActivityName=?").SetString(0, actname).SetMaxResults(1).List<MarketActivity>();
                    if (query.Count == 0)
                    {
                        LogHelper.Info("不存在当前营销活动");
                    }
                    one.MarketActivity = query[0];
                }
                else
                {
                    LogHelper.Info("参数活动范围为空，请输入");
                }

                // An unknown sales user returns before Update, so this call writes nothing.
                if (args.MarketSales != null && args.MarketSales.ToString() != "")
                {
                    string msales = (string)args.MarketSales;
                    var query1 = session.CreateQuery("from User where Name=?").SetString(0, msales).SetMaxResults(1).List<User>();
                    if (query1.Count == 0)
                    {
                        LogHelper.Info("不存在当前用户");
                        return;
                    }
                    one.MarketSales = query1[0];
                }
                else
                {
                    LogHelper.Info("参数活动范围为空，请输入");
                }

                if (args.EmployeeNumber != null && args.EmployeeNumber.ToString() != "")
                {
                    one.EmployeeNumber = args.EmployeeNumber;
                }
                else
                {
                    LogHelper.Info("参数活动范围为空，请输入");
                }

                // Reached only when every supplied lookup succeeded; Flush writes the patched
                // range at once.
                session.Update(one);

                session.Flush();
            }
            catch (System.Exception ex)
            {
                // Only ex.Data goes to the log, not the message or stack trace. The method returns
                // normally either way.
                LogHelper.Info(ex.Data+ "\r\n");
            }
        }

        /// <summary>
        /// 营销活动，删除活动范围
        /// </summary>
        /// <param name="args"></param>
        public void DeleteActivityRang(dynamic args)
        {
            // Uses the lowercase id like the range update; for example, id 5 gives
            // ActivityRang(5).
            var url = "ActivityRang(" + (long)args.id+ ")";

            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 营销活动，查询活动范围
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryActivityRang(dynamic args)
        {

            ISession session = (ISession)LoadSpring().GetObject("session");

            String sql = "from ActivityRang where ";
            var parameters = new Dictionary<string, object>();
            if(args.MarketActivity != null && args.MarketActivity.ToString() != "")
            {
                sql += "MarketActivity in (select Id from MarketActivity where ActivityName like :marketActivity)";
                parameters["marketActivity"] = "%" + (string)args.MarketActivity + "%";
            }

            if (args.MarketSales.ToString() != "" && args.MarketSales != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "MarketSales in (SELECT Id from User where Name LIKE :marketSales)";
                }
                else
                {
                    sql += " OR MarketSales in (SELECT Id from User where Name LIKE :marketSales)";
                }
                parameters["marketSales"] = "%" + (string)args.MarketSales + "%";
            }

            if (args.EmployeeNumber.ToString() != "" && args.EmployeeNumber != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "EmployeeNumber LIKE :employeeNumber";
                }
                else
                {
                    sql += " OR EmployeeNumber LIKE :employeeNumber";
                }
                parameters["employeeNumber"] = "%" + (string)args.EmployeeNumber + "%";
            }



            var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();
            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "营销活动范围结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }


        //营销活动，添加活动明细
        /// <summary>
        /// 营销活动，添加活动明细
        /// </summary>
        /// <param name="args"></param>
        public void AddActivityDetail(dynamic args)
        {
            // Copies the four money fields from args with no emptiness checks and saves at once.
            ActivityDetail ract = new ActivityDetail();

            ISession session = (ISession)LoadSpring().GetObject("session");

            // Each assignment binds a dynamic value to a typed property. A value that cannot
            // convert throws here, before Save, and nothing is written.
            ract.ExpectedRevenue = args.ExpectedRevenue;
            ract.AchieveRevenue = args.AchieveRevenue;
            ract.ExpenseEstimation = args.ExpenseEstimation;
            ract.Cost = args.Cost;

            session.Save(ract);

            session.Flush();
        }
        /// <summary>
        /// 营销活动，修改活动明细
        /// </summary>
        /// <param name="args"></param>
        public void UpdateActivityDetail(dynamic args)
        {
            ISession session = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // args.id is passed to Get as received, without the long cast that most other
                // handlers apply before loading.
                var one = session.Get<ActivityDetail>(args.id);

                // Partial update: only values that arrive non-null and non-empty replace the
                // stored ones.
                if (args.ExpectedRevenue != null && args.ExpectedRevenue.ToString() != "")
                {
                    one.ExpectedRevenue = args.ExpectedRevenue;
                }

                if (args.AchieveRevenue != null && args.AchieveRevenue.ToString() != "")
                {
                    one.AchieveRevenue = args.AchieveRevenue;
                }

                if (args.ExpenseEstimation != null && args.ExpenseEstimation.ToString() != "")
                {
                    one.ExpenseEstimation = args.ExpenseEstimation;
                }

                if (args.Cost != null && args.Cost.ToString() != "")
                {
                    one.Cost = args.Cost;
                }


                // Update and Flush write the changed amounts. Failures go to the catch, which logs
                // ex.Data and returns.
                session.Update(one);

                session.Flush();
            }
            catch (System.Exception ex)
            {
                LogHelper.Info(ex.Data + "\r\n");
            }
        }
        /// <summary>
        /// 营销活动，删除活动明细
        /// </summary>
        /// <param name="args"></param>
        public void DeleteActivityDetail(dynamic args)
        {
            // For example, id 3 gives ActivityDetail(3).
            var url = "ActivityDetail(" + (long)args.id + ")";

            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 营销活动，查询活动明细
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryActivityDetail(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");

            // The prefix is 26 characters long. ExpectedRevenue, when present, is the first
            // possible condition, so it is appended bare with no length test.
            String sql = "from ActivityDetail where ";
            var parameters = new Dictionary<string, object>();

            if (args.ExpectedRevenue.ToString() != "" && args.ExpectedRevenue != null)
            {
               
                    sql = sql + "ExpectedRevenue=:expectedRevenue";
                    // Amounts are cast to decimal so the guessed parameter type is decimal. The
                    // filters are exact equalities joined by OR; for example, ExpectedRevenue 100
                    // and Cost 20 give ExpectedRevenue=:expectedRevenue OR Cost=:cost.
                    parameters["expectedRevenue"] = (decimal)args.ExpectedRevenue;
               
            }

            if (args.AchieveRevenue.ToString() != "" && args.AchieveRevenue != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "AchieveRevenue=:achieveRevenue";
                }
                else
                {
                    sql += " OR AchieveRevenue=:achieveRevenue";
                }
                parameters["achieveRevenue"] = (decimal)args.AchieveRevenue;
            }

            if (args.ExpenseEstimation.ToString() != "" && args.ExpenseEstimation != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ExpenseEstimation=:expenseEstimation";
                }
                else
                {
                    sql += " OR ExpenseEstimation=:expenseEstimation";
                }
                parameters["expenseEstimation"] = (decimal)args.ExpenseEstimation;
            }

            if (args.Cost.ToString() != "" && args.Cost != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Cost=:cost";
                }
                else
                {
                    sql += " OR Cost=:cost";
                }
                parameters["cost"] = (decimal)args.Cost;
            }



            // Same eight-row cap as the other query handlers.
            var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();
            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "营销活动明细查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }


        //营销活动，添加活动素材
        /// <summary>
        /// 营销活动，添加活动素材
        /// </summary>
        /// <param name="args"></param>
        public void AddActivityMaterial(dynamic args)
        {

            // All four fields are copied from args without checks, so an absent value is stored as
            // received.
            ActivityMaterial am = new ActivityMaterial();

            ISession session = (ISession)LoadSpring().GetObject("session");

            am.Name = args.Name;
            am.Campaign = args.Campaign;
            am.ActivityFrom = args.ActivityFrom;
            am.Description = args.Description;

            // Save and Flush insert the material immediately.
            session.Save(am);

            session.Flush();
        }

        /// <summary>
        /// 营销活动，修改活动素材
        /// </summary>
        /// <param name="args"></param>
        public void UpdateActivityMaterial(dynamic args)
        {
            ISession session = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // An empty id is logged but does not stop the Get below. A missing id raises at
                // ToString, and the catch logs ex.Data.
                if (args.id.ToString() == "" || args.id == null)
                {
                    LogHelper.Info("参数id为空");
                }

                // The id is passed as received, as in the detail update.
                var one = session.Get<ActivityMaterial>(args.id);

                // Only non-empty values overwrite stored ones, so omitted fields keep their
                // current content.
                if (args.Name != null && args.Name.ToString() != "")
                {
                    one.Name = args.Name;
                }

                if (args.Campaign != null && args.Campaign.ToString() != "")
                {
                    one.Campaign = args.Campaign;
                }

                if (args.ActivityFrom != null && args.ActivityFrom.ToString() != "")
                {
                    one.ActivityFrom = args.ActivityFrom;
                }

                if (args.Description != null && args.Description.ToString() != "")
                {
                    one.Description = args.Description;
                }


                session.Update(one);

                session.Flush();
            }
            catch (System.Exception ex)
            {
                LogHelper.Info(ex.Data + "\r\n");
            }
        }

        /// <summary>
        /// 营销活动，删除活动素材
        /// </summary>
        /// <param name="args"></param>
        public void DeleteActivityMaterial(dynamic args)
        {
            // For example, id 9 gives ActivityMaterial(9).
            var url = "ActivityMaterial(" + (long)args.id + ")";

            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 营销活动，查询活动素材
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryActivityMaterial(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");

            // The prefix is 28 characters long, and Name LIKE is the first condition when Name is
            // supplied.
            String sql = "from ActivityMaterial where ";
            var parameters = new Dictionary<string, object>();
            if(args.Name != null && args.Name.ToString() != "")
            {
                sql = sql + "Name LIKE :name";
                parameters["name"] = "%" + (string)args.Name + "%";
            }

            // Campaign and ActivityFrom are exact matches on the string value, while Name and
            // Description use %value% LIKE; all are joined by OR.
            if (args.Campaign.ToString() != "" && args.Campaign != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Campaign=:campaign";
                }
                else
                {
                    sql += " OR Campaign=:campaign";
                }
                parameters["campaign"] = (string)args.Campaign;
            }

            if (args.ActivityFrom.ToString() != "" && args.ActivityFrom != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActivityFrom=:activityFrom";
                }
                else
                {
                    sql += " OR ActivityFrom=:activityFrom";
                }
                parameters["activityFrom"] = (string)args.ActivityFrom;
            }

            if (args.Description.ToString() != "" && args.Description != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Description LIKE :description";
                }
                else
                {
                    sql += " OR Description LIKE :description";
                }
                parameters["description"] = "%" + (string)args.Description + "%";
            }

            

            // Runs the material filter with at most eight rows.
            var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();

            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "营销活动素材查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }


        //营销计划，添加计划
        /// <summary>
        /// 营销计划，添加计划
        /// </summary>
        /// <param name="args"></param>
        public void AddMarketingCampaign(dynamic args)
        {
            // Every field of a new campaign is optional. Each non-empty value is copied over, and
            // an absent one leaves the new entity's default.
            MarketingCampaign mp = new MarketingCampaign();

            ISession session = (ISession)LoadSpring().GetObject("session");

            if (args.Name != null && args.Name.ToString() != "")
            {
                mp.Name = args.Name;
            }

            if (args.Start != null && args.Start.ToString() != "")
            {
                mp.Start = args.Start;
            }

            if (args.End != null && args.End.ToString() != "")
            {
                mp.End =args.End;
            }

            // The manager is matched on User.Name. An empty result is logged, and then element [0]
            // throws, so the campaign is not saved.
            if (args.MarketCampaignManager != null && args.MarketCampaignManager.ToString() != "")
            {
                string users = (string)args.MarketCampaignManager;
                var marketQuery = session.CreateQuery("from User where Name=?").SetString(0, users).SetMaxResults(1).List<User>();
                if (marketQuery.Count==0)
                {
                    LogHelper.Info("不存在当前营销经理");
                }
                mp.MarketCampaignManager = marketQuery[0];
            }

            if (args.MarketCampaignType != null && args.MarketCampaignType.ToString() != "")
            {
                mp.MarketCampaignType = args.MarketCampaignType;
            }

            if (args.ActivityType != null && args.ActivityType.ToString() != "")
            {
                mp.ActivityType = args.ActivityType;
            }


            if (args.Budget != null && args.Budget.ToString() != "")
            {
                mp.Budget = args.Budget;
            }

            if (args.EstimatedCost != null && args.EstimatedCost.ToString() != "")
            {
                mp.EstimatedCost = args.EstimatedCost;
            }

            if (args.ActualCost != null && args.ActualCost.ToString() != "")
            {
                mp.ActualCost = args.ActualCost;
            }

            if (args.ExpectedRevenue != null && args.ExpectedRevenue.ToString() != "")
            {
                mp.ExpectedRevenue = args.ExpectedRevenue;
            }

            if (args.ActualIncomeequest != null && args.ActualIncomeequest.ToString() != "")
            {
                mp.ActualIncomeequest = args.ActualIncomeequest;
            }

            if (args.ClientsNumberequest != null && args.ClientsNumberequest.ToString() != "")
            {
                mp.ClientsNumberequest = args.ClientsNumberequest;
            }

            if (args.SearchMarketing != null && args.SearchMarketing.ToString() != "")
            {
                mp.SearchMarketing = args.SearchMarketing;
            }

            if (args.DirectControl != null && args.DirectControl.ToString() != "")
            {
                mp.DirectControl = args.DirectControl;
            }

            if (args.Methodology != null && args.Methodology.ToString() != "")
            {
                mp.Methodology = args.Methodology;
            }

            if (args.ActualDuration != null && args.ActualDuration.ToString() != "")
            {
                mp.ActualDuration = args.ActualDuration;
            }

            // Both arrays arrive as JSON strings parsed by HelpTools.GetJArray, and each element
            // is read through its type property.
            var campaignTypes = HelpTools.GetJArray((string)args.MarketingCampagainTypeArray);

            var marketMethods = HelpTools.GetJArray((string)args.MarketMethodArray);

            if (campaignTypes != null && campaignTypes.Count>0)
            {
                int xl = campaignTypes.Count;
                for (int i = 0; i < xl; i++)
                {
                    var r1 = campaignTypes[i];
                    string Type = (string)r1["type"];

                    // Checks each code against DictionaryData rows with DataType 1. A missing code
                    // is only logged, and the save below proceeds.
                    var query3 = session.CreateQuery("select Value from DictionaryData where Code=:Type and DataType=1").SetString("Type", Type).SetMaxResults(8).List<object>();
                    IList<object> q = query3;
                    if (q.Count==0)
                    {
                        LogHelper.Info("不存在当前营销类型");
                    }
                }
            }

            if (marketMethods != null && marketMethods.Count > 0)
            {
                int xl = marketMethods.Count;
                for (int i = 0; i < xl; i++)
                {
                    var r1 = marketMethods[i];
                    string Type = (string)r1["type"];

                    // Same check for the method array against DataType 2, with the same log-only
                    // handling.
                    var query3 = session.CreateQuery("select Value from DictionaryData where Code=:Type and DataType=2").SetString("Type", Type).SetMaxResults(8).List<object>();
                    IList<object> q = query3;
                    if (q.Count == 0)
                    {
                        LogHelper.Info("不存在当前营销方法");
                    }
                }
            }

            // Save and Flush run once both arrays have been walked, regardless of how many codes
            // were missing.
            session.Save(mp);

            session.Flush();
        }

        /// <summary>
        /// 营销计划，修改计划
        /// </summary>
        /// <param name="args"></param>
        [NonAction]
        public void UpdateMarketingCampaign(dynamic args)
        {
            // NonAction keeps this method out of MVC action selection, like the activity update
            // and delete.
            ISession session = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // Unlike the other update handlers, an empty Id here returns at once without
                // loading anything.
                if (args.Id.ToString() == "" || args.Id == null)
                {
                    LogHelper.Info("参数id为空");
                    return;
                }

                // Loads the campaign by long Id; later blocks overwrite only the values supplied.
                var one = session.Get<MarketingCampaign>((long)args.Id);

                if (args.Name != null && args.Name.ToString() != "")
                {
                    one.Name = args.Name;
                }

                if (args.Start != null && args.Start.ToString() != "")
                {
                    one.Start = args.Start;
                }

                if (args.End != null && args.End.ToString() != "")
                {
                    one.End = args.End;
                }

                if (args.MarketCampaignManager != null && args.MarketCampaignManager.ToString() != "")
                {
                    string users = (string)args.MarketCampaignManager;
                    // The manager is matched on User.Name through a named parameter. An unmatched
                    // name logs and then throws at element [0] into the catch, so nothing is
                    // updated.
                    var marketQuery = session.CreateQuery("from User where Name=:user").SetString("user", users).SetMaxResults(1).List<User>();
                    if (marketQuery.Count == 0)
                    {
                        LogHelper.Info("不存在当前营销经理");
                    }
                    one.MarketCampaignManager = marketQuery[0];
                }

                if (args.MarketCampaignType != null && args.MarketCampaignType.ToString() != "")
                {
                    one.MarketCampaignType = args.MarketCampaignType;
                }

                if (args.ActivityType != null && args.ActivityType.ToString() != "")
                {
                    one.ActivityType = args.ActivityType;
                }


                if (args.Budget != null && args.Budget.ToString() != "")
                {
                    one.Budget = args.Budget;
                }

                if (args.EstimatedCost != null && args.EstimatedCost.ToString() != "")
                {
                    one.EstimatedCost = args.EstimatedCost;
                }

                if (args.ActualCost != null && args.ActualCost.ToString() != "")
                {
                    one.ActualCost = args.ActualCost;
                }

                if (args.ExpectedRevenue != null && args.ExpectedRevenue.ToString() != "")
                {
                    one.ExpectedRevenue = args.ExpectedRevenue;
                }

                if (args.ActualIncomeequest != null && args.ActualIncomeequest.ToString() != "")
                {
                    one.ActualIncomeequest = args.ActualIncomeequest;
                }

                if (args.ClientsNumberequest != null && args.ClientsNumberequest.ToString() != "")
                {
                    one.ClientsNumberequest = args.ClientsNumberequest;
                }

                if (args.SearchMarketing != null && args.SearchMarketing.ToString() != "")
                {
                    one.SearchMarketing = args.SearchMarketing;
                }

                if (args.DirectControl != null && args.DirectControl.ToString() != "")
                {
                    one.DirectControl = args.DirectControl;
                }

                if (args.Methodology != null && args.Methodology.ToString() != "")
                {
                    one.Methodology = args.Methodology;
                }

                if (args.ActualDuration != null && args.ActualDuration.ToString() != "")
                {
                    one.ActualDuration = args.ActualDuration;
                }

                // The same two JSON arrays are parsed as in the add handler.
                var campaignTypes = HelpTools.GetJArray((string)args.MarketingCampagainTypeArray);

                var marketMethods = HelpTools.GetJArray((string)args.MarketMethodArray);

                if (campaignTypes != null && campaignTypes.Count > 0)
                {
                    int xl = campaignTypes.Count;
                    for (int i = 0; i < xl; i++)
                    {
                        var r1 = campaignTypes[i];
                        string Type = (string)r1["type"];
                        // Entries are matched on DictionaryData.Value with no DataType filter,
                        // whereas the add handler matches Code within DataType 1 or 2; here too a
                        // miss is only logged.
                        string query = "from DictionaryData where Value = :value";
                        var query1 = session.CreateQuery(query).SetString("value", Type).SetMaxResults(8).List<DictionaryData>();
                        if (query1.Count == 0)
                        {
                            LogHelper.Info("不存在当前营销类型");
                        }
                    }
                }

                if (marketMethods != null && marketMethods.Count > 0)
                {
                    int xl = marketMethods.Count;
                    for (int i = 0; i < xl; i++)
                    {
                        var r1 = marketMethods[i];
                        string Type = (string)r1["type"];
                        string query = "from DictionaryData where Value = :value";
                        var query1 = session.CreateQuery(query).SetString("value", Type).SetMaxResults(8).List<DictionaryData>();
                        if (query1.Count == 0)
                        {
                            LogHelper.Info("不存在当前营销方法");
                        }
                    }
                }

                // Update and Flush write the patched campaign once all lookups are done.
                session.Update(one);

                session.Flush();
            }
            catch (System.Exception ex)
            {
                // Only ex.Data reaches the log, and the method returns normally.
                LogHelper.Info(ex.Data + "\r\n");
            }
        }

        /// <summary>
        /// 营销计划，删除计划
        /// </summary>
        /// <param name="args"></param>
        [NonAction]
        public void DeleteMarketingCampaign(dynamic args)
        {
            // For example, Id 11 gives MarketingCampaign(11).
            var url = "MarketingCampaign(" + (long)args.Id + ")";

            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 营销计划，查询计划
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryMarketingCampaign(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");

            // The prefix is 29 characters long. Budget, when given, is the first condition and is
            // appended bare.
            String sql = "from MarketingCampaign where ";
            var parameters = new Dictionary<string, object>();

            if (args.Budget.ToString() != "" && args.Budget != null)
            {
                sql = sql + "Budget=:budget";
                // Money fields are cast to decimal, SearchMarketing and DirectControl to bool, and
                // ClientsNumberequest and ActualDuration to string. Each incoming value must
                // convert, or the cast throws before the query is built.
                parameters["budget"] = (decimal)args.Budget;
            
            }

            if (args.EstimatedCost.ToString() != "" && args.EstimatedCost != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "EstimatedCost=:estimatedCost";
                }
                else
                {
                    sql += " OR EstimatedCost=:estimatedCost";
                }
                parameters["estimatedCost"] = (decimal)args.EstimatedCost;
            }

            if (args.ActualCost.ToString() != "" && args.ActualCost != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActualCost=:actualCost";
                }
                else
                {
                    sql += " OR ActualCost=:actualCost";
                }
                parameters["actualCost"] = (decimal)args.ActualCost;
            }

            if (args.ExpectedRevenue.ToString() != "" && args.ExpectedRevenue != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ExpectedRevenue=:expectedRevenue";
                }
                else
                {
                    sql += " OR ExpectedRevenue=:expectedRevenue";
                }
                parameters["expectedRevenue"] = (decimal)args.ExpectedRevenue;
            }

            if (args.ActualIncomeequest.ToString() != "" && args.ActualIncomeequest != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActualIncomeequest=:actualIncomeequest";
                }
                else
                {
                    sql += " OR ActualIncomeequest=:actualIncomeequest";
                }
                parameters["actualIncomeequest"] = (decimal)args.ActualIncomeequest;
            }

            if (args.ClientsNumberequest.ToString() != "" && args.ClientsNumberequest != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ClientsNumberequest=:clientsNumberequest";
                }
                else
                {
                    sql += " OR ClientsNumberequest=:clientsNumberequest";
                }
                parameters["clientsNumberequest"] = (string)args.ClientsNumberequest;
            }

            if (args.SearchMarketing.ToString() != "" && args.SearchMarketing != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "SearchMarketing=:searchMarketing";
                }
                else
                {
                    sql += " OR SearchMarketing=:searchMarketing";
                }
                parameters["searchMarketing"] = (bool)args.SearchMarketing;
            }

            if (args.DirectControl.ToString() != "" && args.DirectControl != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "DirectControl=:directControl";
                }
                else
                {
                    sql += " OR DirectControl=:directControl";
                }
                parameters["directControl"] = (bool)args.DirectControl;
            }

            if (args.Name.ToString() != "" && args.Name != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Name LIKE :name";
                }
                else
                {
                    sql += " OR Name LIKE :name";
                }
                // Name, Start, End, MarketCampaignType, ActivityType and Methodology use %value%
                // LIKE; Start and End are cast to string for this.
                parameters["name"] = "%" + (string)args.Name + "%";
            }

            if (args.Start.ToString() != "" && args.Start != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Start LIKE :startTime";
                }
                else
                {
                    sql += " OR Start LIKE :startTime";
                }
                parameters["startTime"] = "%" + (string)args.Start + "%";
            }

            if (args.End.ToString() != "" && args.End != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "End LIKE :endTime";
                }
                else
                {
                    sql += " OR End LIKE :endTime";
                }
                parameters["endTime"] = "%" + (string)args.End + "%";
            }

            if (args.MarketCampaignManager.ToString() != "" && args.MarketCampaignManager != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    // The manager filter keeps campaigns whose manager Id belongs to a User whose
                    // Name contains the text.
                    sql = sql + "MarketCampaignManager IN (select Id from User where Name LIKE :marketCampaignManager)";
                }
                else
                {
                    sql += " OR  MarketCampaignManager IN (select Id from User where Name LIKE :marketCampaignManager)";
                }
                parameters["marketCampaignManager"] = "%" + (string)args.MarketCampaignManager + "%";
            }

            if (args.MarketCampaignType.ToString() != "" && args.MarketCampaignType != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "MarketCampaignType LIKE :marketCampaignType";
                }
                else
                {
                    sql += " OR MarketCampaignType LIKE :marketCampaignType";
                }
                parameters["marketCampaignType"] = "%" + (string)args.MarketCampaignType + "%";
            }

            if (args.ActivityType.ToString() != "" && args.ActivityType != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActivityType LIKE :activityType";
                }
                else
                {
                    sql += " OR  ActivityType LIKE :activityType";
                }
                parameters["activityType"] = "%" + (string)args.ActivityType + "%";
            }

            if (args.Methodology.ToString() != "" && args.Methodology != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Methodology LIKE :methodology";
                }
                else
                {
                    sql += " OR Methodology LIKE :methodology";
                }
                parameters["methodology"] = "%" + (string)args.Methodology + "%";
            }

            if (args.ActualDuration.ToString() != "" && args.ActualDuration != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "ActualDuration=:actualDuration";
                }
                else
                {
                    sql += " OR ActualDuration=:actualDuration";
                }
                parameters["actualDuration"] = (string)args.ActualDuration;
            }

            // All collected conditions run joined by OR, capped at eight rows.
            var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();

            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "营销计划查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }


        //销售机会，添加销售机会
        /// <summary>
        /// 销售机会，添加销售机会
        /// </summary>
        /// <param name="args"></param>
        public void AddSalesOpportunities(dynamic args)
        {
            // A sales opportunity is saved only if Name and the five trailing fields are all
            // present and every supplied lookup finds a row.
            ISession session = (ISession)LoadSpring().GetObject("session");
            SalesOpportunities sales = new SalesOpportunities();

            // Name is required, and without it nothing is saved.
            if(args.Name != null && args.Name.ToString() != "")
            {
                sales.Name = args.Name;
            }
            else
            {
                LogHelper.Info("参数机会名称不存在");
                return;
            }

            if(args.CommodityId != null && args.CommodityId.ToString() != "")
            {
                long commondIt = (long)args.CommodityId;
                // The commodity is looked up by Id through element [0] of the result, which throws
                // when no row matches.
                var Commondit = session.CreateQuery("from Commodity where Id=?").SetInt64(0, commondIt).SetMaxResults(1).List<Commodity>()[0];
                if(Commondit == null)
                {
                    LogHelper.Info("当前商品不存在");
                    return;
                }
                sales.Commodity = Commondit;
            }

            if(args.PersonCharge != null && args.PersonCharge.ToString() != "")
            {
                string PChis = (string)args.PersonCharge;
                // The person in charge is the first User whose Name matches exactly.
                var PChisIt = session.CreateQuery("from User where Name=?").SetString(0, PChis).SetMaxResults(1).List<User>()[0];
                if(PChisIt == null)
                {
                    LogHelper.Info("当前负责人不存在");
                    return;
                }
                sales.PersonCharge = PChisIt;
            }

            if (args.MemberId != null && args.MemberId.ToString() != "")
            {
                // MemberId goes through Convert.ToInt32, and a Customer with that Id must exist
                // for the method to continue.
                int mId = Convert.ToInt32(args.MemberId);
                var mIdIt = session.CreateQuery("from Customer where Id=?").SetInt32(0, mId).SetMaxResults(1).List<Customer>()[0];
                if(mIdIt == null)
                {
                    LogHelper.Info("当前客户不存在");
                    return;
                }
            }

            if (args.Phone != null && args.Phone.ToString() != "")
            {
                sales.Phone = args.Phone;
            }

            if (args.LifeTime != null && args.LifeTime.ToString() != "")
            {
                // LifeTime must also match an existing Customer Id before its raw value is stored.
                int id = Convert.ToInt32((int)args.LifeTime);
                var idIt = session.CreateQuery("from Customer where Id=?").SetInt32(0, id).SetMaxResults(1).List<Customer>()[0];
                if(idIt == null)
                {
                    LogHelper.Info("当前的商品信息不存在");
                    return;
                }
                sales.LifeTime = args.LifeTime;
            }

            if (args.NumberOfPurchaseCurrent != null && args.NumberOfPurchaseCurrent.ToString() != "")
            {
                sales.NumberOfPurchaseCurrent = args.NumberOfPurchaseCurrent;
            }

            if(args.LatestBuyDate != null && args.LatestBuyDate.ToString() != "")
            {
                sales.LatestBuyDate = args.LatestBuyDate;
            }

            if(args.AmountOfcurrentpurchase != null && args.AmountOfcurrentpurchase.ToString() != "")
            {
                sales.AmountOfcurrentpurchase = args.AmountOfcurrentpurchase;
            }

            // The last five fields are mandatory: AvgPersOnsellingPriceOfPastYear,
            // CommonSalesChannelsInPastYear, Weighting, Probability and Status. The first missing
            // one logs and returns, so nothing is saved.
            if(args.AvgPersOnsellingPriceOfPastYear != null && args.AvgPersOnsellingPriceOfPastYear.ToString() != "")
            {
                sales.AvgPersOnsellingPriceOfPastYear = args.AvgPersOnsellingPriceOfPastYear;
            }
            else
            {
                LogHelper.Info("当前的年销售价格不存在");
                return;
            }

            if(args.CommonSalesChannelsInPastYear != null && args.CommonSalesChannelsInPastYear.ToString() != "")
            {
                sales.CommonSalesChannelsInPastYear = args.CommonSalesChannelsInPastYear;
            }
            else
            {
                LogHelper.Info("当前的销售渠道不存在");
                return;
            }

            if(args.Weighting != null && args.Weighting.ToString() != "")
            {
                sales.Weighting = args.Weighting;
            }
            else
            {
                LogHelper.Info("当前的权重不存在");
                return;
            }

            if (args.Probability != null && args.Probability.ToString() != "")
            {
                sales.Probability = args.Probability;
            }
            else
            {
                LogHelper.Info("概率不存在");
                return;
            }

            if (args.Status != null && args.Status.ToString() != "")
            {
                sales.Status = args.Status;
            }
            else
            {
                LogHelper.Info("参数状态不存在");
                return;
            }
            // Save and Flush insert the opportunity once every mandatory field is set.
            session.Save(sales);
            session.Flush();

        }

        /// <summary>
        /// 销售机会，修改销售机会
        /// </summary>
        /// <param name="args"></param>
        public void UpdateSalesOpportunities(dynamic args)
        {
            // There is no try here, so lookup and cast failures propagate to the caller.
            ISession session = (ISession)LoadSpring().GetObject("session");

            // An empty Id is logged but not acted on, and the load below still runs.
            if (args.Id.ToString() == "" || args.Id == null)
            {
                LogHelper.Info("参数id为空");
            }

            // Loads by HQL and element [0], which throws when no row has that Id.
            var one = session.CreateQuery("from SalesOpportunities where Id=?").SetInt64(0,(long)args.Id).SetMaxResults(1).List<SalesOpportunities>()[0];

                if (args.Name != null && args.Name.ToString() != "")
                {
                    one.Name = args.Name;
                }

                if (args.CommodityId != null && args.CommodityId.ToString() != "")
                {
                    long commondIt = (long)args.CommodityId;
                    var Commondit = session.CreateQuery("from Commodity where Id=?").SetInt64(0, commondIt).SetMaxResults(1).List<Commodity>()[0];
                    if (Commondit == null)
                    {
                        LogHelper.Info("当前商品不存在");
                        return;
                    }
                    one.Commodity = Commondit;
                }

                if (args.PersonCharge != null && args.PersonCharge.ToString() != "")
                {
                    string PChis = (string)args.PersonCharge;
                    // Same exact-name lookup as in the add handler, with a named parameter instead
                    // of a positional one.
                    var PChisIt = session.CreateQuery("from User where Name=:name").SetString("name", PChis).SetMaxResults(1).List<User>()[0];
                    if (PChisIt == null)
                    {
                        LogHelper.Info("当前负责人不存在");
                        return;
                    }
                    one.PersonCharge = PChisIt;
                }

                if (args.MemberId != null && args.MemberId.ToString() != "")
                {
                    int mId = Convert.ToInt32(args.MemberId);
                    // As in the add handler, MemberId only has to match an existing Customer for
                    // the update to continue.
                    var mIdIt = session.CreateQuery("from Customer where Id=?").SetInt32(0, mId).SetMaxResults(1).List<Customer>()[0];
                    if (mIdIt == null)
                    {
                        LogHelper.Info("当前客户不存在");
                        return;
                    }
                }

                if (args.Phone != null && args.Phone.ToString() != "")
                {
                    one.Phone = args.Phone;
                }

                if (args.LifeTime != null && args.LifeTime.ToString() != "")
                {
                    int id = Convert.ToInt32((int)args.LifeTime);
                    var idIt = session.CreateQuery("from Customer where id =:id").SetInt32("id", id).SetMaxResults(1).List<Customer>()[0];
                    if (idIt == null)
                    {
                        LogHelper.Info("当前商品信息不存在");
                        return;
                    }
                    one.LifeTime = args.LifeTime;
                }

                if (args.NumberOfPurchaseCurrent != null && args.NumberOfPurchaseCurrent.ToString() != "")
                {
                    one.NumberOfPurchaseCurrent = args.NumberOfPurchaseCurrent;
                }

                if (args.LatestBuyDate != null && args.LatestBuyDate.ToString() != "")
                {
                    one.LatestBuyDate = args.LatestBuyDate;
                }

                if (args.AmountOfcurrentpurchase != null && args.AmountOfcurrentpurchase.ToString() != "")
                {
                    one.AmountOfcurrentpurchase = args.AmountOfcurrentpurchase;
                }

                // As in the add handler, these five fields must be sent on every update. The first
                // missing one returns before Update and Flush, so a call that omits any of them is
                // not written by this method.
                if (args.AvgPersOnsellingPriceOfPastYear != null && args.AvgPersOnsellingPriceOfPastYear.ToString() != "")
                {
                    one.AvgPersOnsellingPriceOfPastYear = args.AvgPersOnsellingPriceOfPastYear;
                }
                else
                {
                    LogHelper.Info("当前的年销售价格不存在，请输入");
                    return;
                }

                if (args.CommonSalesChannelsInPastYear != null && args.CommonSalesChannelsInPastYear.ToString() != "")
                {
                    one.CommonSalesChannelsInPastYear = args.CommonSalesChannelsInPastYear;
                }
                else
                {
                    LogHelper.Info("当前的销售渠道不存在，请输入");
                    return;
                }

                if (args.Weighting != null && args.Weighting.ToString() != "")
                {
                    one.Weighting = args.Weighting;
                }
                else
                {
                    LogHelper.Info("当前的权重不存在,请输入");
                    return;
                }

                if (args.Probability != null && args.Probability.ToString() != "")
                {
                    one.Probability = args.Probability;
                }
                else
                {
                    LogHelper.Info("概率不存在,请输入");
                    return;
                }

                if (args.Status != null && args.Status.ToString() != "")
                {
                    one.Status = args.Status;
                }
                else
                {
                    LogHelper.Info("参数状态不存在,请输入");
                    return;
                }

            
            // Reached only when all five trailing fields were supplied.
            session.Update(one);
            session.Flush();
        }


        /// <summary>
        /// 销售机会，删除销售机会
        /// </summary>
        /// <param name="args"></param>
        public void DeleteSalesOpportunities(dynamic args)
        {
            // For example, Id 21 gives SalesOpportunities(21).
            var url = "SalesOpportunities(" + (long)args.Id + ")";

            ReduceSpringDataEntity(null, url);

        }


        /// <summary>
        /// 销售机会，查询销售机会
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QuerySalesOpportunities(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");


            // The prefix is exactly 30 characters, which the Length > 30 test still treats as
            // having no condition yet. Name, when present, comes first and is appended bare.
            String sql = "from SalesOpportunities where ";
            var parameters = new Dictionary<string, object>();

            if (args.Name.ToString() != "" && args.Name != null)
            {
                sql = sql + "Name LIKE :name";
                parameters["name"] = "%" + (string)args.Name + "%";

            }

            if (args.CommodityId.ToString() != "" && args.CommodityId != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    // CommodityId is used as a property path with .Name, and the incoming value is
                    // bound as the name string.
                    sql = sql + "CommodityId.Name=:commodityName";
                }
                else
                {
                    sql += " OR CommodityId.Name=:commodityName";
                }
                parameters["commodityName"] = (string)args.CommodityId;
            }

            if (args.PersonCharge.ToString() != "" && args.PersonCharge != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "PersonCharge=:personCharge";
                }
                else
                {
                    sql += " OR PersonCharge=:personCharge";
                }
                parameters["personCharge"] = (string)args.PersonCharge;
            }

            if (args.LifeTime.ToString() != "" && args.LifeTime != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "LifeTime=:lifeTime";
                }
                else
                {
                    sql += " OR LifeTime=:lifeTime";
                }
                // LifeTime and NumberOfPurchaseCurrent are bound as int, and the purchase amount
                // and average price as decimal. The channel, phone, weighting, probability and
                // status are bound as strings, all with exact equality.
                parameters["lifeTime"] = (int)args.LifeTime;
            }

            if (args.NumberOfPurchaseCurrent.ToString() != "" && args.NumberOfPurchaseCurrent != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "NumberOfPurchaseCurrent=:numberOfPurchaseCurrent";
                }
                else
                {
                    sql += " OR NumberOfPurchaseCurrent=:numberOfPurchaseCurrent";
                }
                parameters["numberOfPurchaseCurrent"] = (int)args.NumberOfPurchaseCurrent;
            }

            if (args.LatestBuyDate.ToString() != "" && args.LatestBuyDate != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "LatestBuyDate LIKE :latestBuyDate";
                }
                else
                {
                    sql += " OR  LatestBuyDate LIKE :latestBuyDate";
                }
                // LatestBuyDate and MemberId match with %value% LIKE rather than equality.
                parameters["latestBuyDate"] = "%" + (string)args.LatestBuyDate + "%";
            }

            if (args.AmountOfcurrentpurchase.ToString() != "" && args.AmountOfcurrentpurchase != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "AmountOfcurrentpurchase=:amountOfcurrentpurchase";
                }
                else
                {
                    sql += " OR AmountOfcurrentpurchase=:amountOfcurrentpurchase";
                }
                parameters["amountOfcurrentpurchase"] = (decimal)args.AmountOfcurrentpurchase;
            }

            if (args.AvgPersOnsellingPriceOfPastYear.ToString() != "" && args.AvgPersOnsellingPriceOfPastYear != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "AvgPersOnsellingPriceOfPastYear=:avgPersOnsellingPriceOfPastYear";
                }
                else
                {
                    sql += " OR AvgPersOnsellingPriceOfPastYear=:avgPersOnsellingPriceOfPastYear";
                }
                parameters["avgPersOnsellingPriceOfPastYear"] = (decimal)args.AvgPersOnsellingPriceOfPastYear;
            }

            if (args.CommonSalesChannelsInPastYear.ToString() != "" && args.CommonSalesChannelsInPastYear != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "CommonSalesChannelsInPastYear=:commonSalesChannelsInPastYear";
                }
                else
                {
                    sql += " OR CommonSalesChannelsInPastYear=:commonSalesChannelsInPastYear";
                }
                parameters["commonSalesChannelsInPastYear"] = (string)args.CommonSalesChannelsInPastYear;
            }

            if (args.Phone.ToString() != "" && args.Phone != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Phone=:phone";
                }
                else
                {
                    sql += " OR Phone=:phone";
                }
                parameters["phone"] = (string)args.Phone;
            }

            if (args.Weighting.ToString() != "" && args.Weighting != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Weighting=:weighting";
                }
                else
                {
                    sql += " OR Weighting=:weighting";
                }
                parameters["weighting"] = (string)args.Weighting;
            }


            if (args.Probability.ToString() != "" && args.Probability != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Probability=:probability";
                }
                else
                {
                    sql += " OR Probability=:probability";
                }
                parameters["probability"] = (string)args.Probability;
            }

            if (args.Status.ToString() != "" && args.Status != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "Status=:status";
                }
                else
                {
                    sql += " OR Status=:status";
                }
                parameters["status"] = (string)args.Status;
            }

            if (args.MemberId.ToString() != "" && args.MemberId != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "MemberId LIKE :memberId";
                }
                else
                {
                    sql += " OR MemberId LIKE :memberId";
                }
                parameters["memberId"] = "%" + (string)args.MemberId + "%";
            }


                // All collected conditions run joined by OR, with the usual eight-row cap.
                var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();
           
            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "销售机会查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
          
        }

        //文案素材库，添加文案素材
        /// <summary>
        /// 文案素材库，添加文案素材
        /// </summary>
        /// <param name="args"></param>
        public void AddDocum(dynamic args)
        {
            DocumentaryOffer of = new DocumentaryOffer();
            ISession session = (ISession)LoadSpring().GetObject("session");

            // The identifier is built by joining the two strings and parsing the result as a long;
            // NumberSquence 12 and Time 0930 give 120930. Convert.ToInt64 throws on non-digits or
            // on values past the long range. If either part is missing, only a message is logged
            // and Id is not set here.
            if (args.NumberSquence != null && args.NumberSquence.ToString() != "" && args.Time != null && args.Time.ToString() != "")
                of.Id = Convert.ToInt64((string)args.NumberSquence + (string)args.Time);
            else
            {
                LogHelper.Info("参数序号和时间不能为空");
            }

            if (args.Type != null && args.Type.ToString() != "")
            {

                // Type selection: a non-empty NubS sets Type from args.Type, and then a non-empty
                // Value overwrites it, so Value wins when both are present. When args.Type is
                // empty, neither NubS nor Value is considered.
                string NubS = (string)args.NubS;

                if (NubS != null && NubS != "")
                {
                    of.Type = args.Type;
                }

                if (args.Value != null && args.Value.ToString() != "")
                {
                    of.Type = args.Value;
                }
                else
                {
                    LogHelper.Info("参数文案类型缺失");
                }
            }


            // A missing theme or body is logged, but the save below still happens.
            if (args.TheTheme != null && args.TheTheme.ToString() != "")
            {
                of.TheTheme = args.TheTheme;
            }
            else
            {
                LogHelper.Info("参数文案主题缺失");
            }

            if (args.BodyFilling != null && args.BodyFilling.ToString() != "")
            {
                of.BodyFilling = args.BodyFilling;
            }
            else
            {
                LogHelper.Info("参数主体内容缺失");
            }


            // Save and Flush run on every path through this method.
            session.Save(of);
            session.Flush();
        }



   
        /// <summary>
        /// 文案素材库，修改文案素材
        /// </summary>
        /// <param name="args"></param>
        public void UpdateDocum(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");

            // Loads by NumberSquence passed as a string, before the Id is reassigned below.
            var one = session.Get<DocumentaryOffer>((string)args.NumberSquence);

                // Id may be set twice: first to NumberSquence alone, then to NumberSquence
                // followed by Time. For example, 12 and 0930 leave Id at 12 after this block and
                // 120930 after the next.
                if (args.NumberSquence != null && args.NumberSquence.ToString() != "")
                {
                    one.Id = Convert.ToInt64((string)args.NumberSquence);
                }

            if (args.Time != null && args.Time.ToString() != "")
            {
                string New = (string)args.NumberSquence + (string)args.Time;
                one.Id = Convert.ToInt64(New);
            }

            // Type is overwritten directly here, without the NubS and Value handling of the add
            // path.
            if (args.Type != null && args.Type.ToString() != "")
            {
                one.Type = args.Type;
            }


                // A missing theme or body is logged but does not stop the update.
                if (args.TheTheme != null && args.TheTheme.ToString() != "")
                {
                    one.TheTheme = args.TheTheme;
                }
                else
                {
                    LogHelper.Info("参数文案主题缺失");
                }

                if (args.BodyFilling != null && args.BodyFilling.ToString() != "")
                {
                    one.BodyFilling = args.BodyFilling;
                }
                else
                {
                    LogHelper.Info("参数主体内容缺失");
                }

            
            
            // Update and Flush write the entity with whatever Id the blocks above left on it.
            session.Update(one);

            session.Flush();
        }

        /// <summary>
        /// 文案素材库，删除文案素材
        /// </summary>
        /// <param name="args"></param>
        public void DeleteDocum(dynamic args)
        {
            // The key is NumberSquence followed by Time, with no cast to long. With the strings 12
            // and 0930 it becomes DocumentaryOffer(120930), the same number AddDocum builds.
            var url = "DocumentaryOffer(" + args.NumberSquence + args.Time + ")";

            ReduceSpringDataEntity(null, url);
        }

        /// <summary>
        /// 文案素材库，查询文案素材
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object QueryDocum(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");

            // The prefix is 28 characters long. Type, when present, is the first condition, and
            // all three filters use %value% LIKE joined by OR.
            String sql = "from DocumentaryOffer where ";
            var parameters = new Dictionary<string, object>();
            if (args.Type != null && args.Type.ToString() != "")
            {
                sql = sql + "Type like :type";
                parameters["type"] = "%" + (string)args.Type + "%";
            }

            if (args.TheTheme.ToString() != "" && args.TheTheme != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "TheTheme LIKE :theTheme";
                }
                else
                {
                    sql += " OR TheTheme LIKE :theTheme";
                }
                parameters["theTheme"] = "%" + (string)args.TheTheme + "%";
            }

            if (args.BodyFilling.ToString() != "" && args.BodyFilling != null)
            {
                if (!(sql.ToString().Length > 30))
                {
                    sql = sql + "BodyFilling LIKE :bodyFilling";
                }
                else
                {
                    sql += " OR BodyFilling LIKE :bodyFilling";
                }
                parameters["bodyFilling"] = "%" + (string)args.BodyFilling + "%";
            }

           
                // Same eight-row cap as the other query handlers.
                var queryOne = CreateParameterizedQuery(session, sql, parameters).SetMaxResults(8).List();

            

            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "文案素材查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }


        /*获取销售机会列表*/
        /// <summary>
        /// 获取销售机会列表
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object GetSalesList(dynamic args)
        {
            ISession session = null;
            // Stays null if the query throws, and that null is then passed to MapperHelper below.
            IList<SalesOpportunities> queryOne = null;

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // start is a page index, not a row offset. A missing start or pageSize defaults to
                // 0 or 8, and the rows skipped are start times pageSize; for example, start 2 with
                // pageSize 8 skips 16 rows and returns rows 17 to 24.
                int start = (int)(args.start ?? 0);
                int pageSize = (int)(args.pageSize ?? 8);

                // There is no order by, so which rows fall on a given page depends on the
                // database.
                queryOne = session.CreateQuery("from SalesOpportunities").SetFirstResult((start) * pageSize).SetMaxResults(pageSize).List<SalesOpportunities>();
                
            }
            catch (Exception ex)
            {
            }

            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "销售机会查询结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne);
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }

        /*分页获取会员等级*/
        /// <summary>
        /// 分页获取会员等级
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object GetGradeList(dynamic args)
        {
            ISession session = null;
            // Starts as an empty list, so a failed query yields empty content rather than null.
            var queryOne = new List<DictionaryData>();

            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                int start = (int)(args.start ?? 0);
                // Same paging defaults and arithmetic as GetSalesList.
                int pageSize = (int)(args.pageSize ?? 8);

                // Selects DictionaryData rows with DataType 12, sorted by Code ascending before
                // the page window is applied.
                queryOne = session.CreateQuery("from DictionaryData where DataType=12 order by Code asc").SetFirstResult((start) * pageSize).SetMaxResults(pageSize).List<DictionaryData>().ToList();
            }
            catch (Exception ex)
            {
            }

            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "会员等级查询结果如下";
                resquery1["code"] = 1;
                // The list is converted again with ToList before mapping, so MapperHelper receives
                // a List of DictionaryData.
                resquery1["content"] = MapperHelper.GetJArrayFromList(queryOne.ToList());
            }
            catch (Exception)
            {
                throw;
            }
            return resquery1;
        }

        /// <summary>
        /// HttpGet limits this action to GET. It returns the loaded entity itself rather than the
        /// JObject envelope, and session.Get yields null for an unknown Id.
        /// </summary>
        [HttpGet]
        public object GetSaleDetailById(dynamic args)
        {
            ISession session = (ISession)LoadSpring().GetObject("session");
            var one = session.Get<SalesOpportunities>((long)args.Id);
            return one;
        }

        /// <summary>
        /// HttpPost limits this action to POST. It sets the Scale value of one sales opportunity
        /// from args.scale.
        /// </summary>
        [HttpPost]
        public object UpdateSaleScale(dynamic args)
        {
            ISession session = null;
            try
            {
                session = (ISession)LoadSpring().GetObject("session");

                // An empty id throws, but the catch below turns that into a log entry.
                if (args.id.ToString() == "")
                    throw new System.Exception("客户编号为空，请输入");

                // An unknown id gives null from Get, so the assignment that follows raises inside
                // the try, and the catch logs it.
                var one = session.Get<SalesOpportunities>((long)args.id);
                one.Scale = args.scale;

                session.Update(one);

                session.Flush();
            }
            catch (Exception ex)
            {

                LogHelper.Info(ex.Data + "\r\n");
            }

            // The reply is built after the try, so it carries code 1 and null content whether or
            // not the scale was written.
            JObject resquery1 = new JObject();
            try
            {
                resquery1["time"] = HelpTools.GetTime();
                resquery1["msg"] = "设置等级结果如下";
                resquery1["code"] = 1;
                resquery1["content"] = null;
            }
            catch (Exception)
            {
                throw;
            }

            return resquery1;
        }
    }

   
}
