/*
 * Page-navigation actions of the market controller: each action looks up a customer, sales
 * opportunity, activity or appointment by the string id from the URL, copies readable fields into
 * ViewBag and renders a view. The lookups run LINQ over shared collections (customers, users,
 * userEmps, dicts, gradeList, sales, contracts, activitys, campaigns, ac), which this partial
 * class reads but never fills. Codes are turned into display text by matching DictionaryData.Code
 * and taking Data, and user ids by matching User.Id and taking FullName. The nested
 * ParsePropHandler applies the same lookups while entities are serialized, adding readable names
 * to a JObject under fixed keys.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using System.Web.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELVABEX.Utils;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.HSSF.Util;
using NPOI.POIFS.FileSystem;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场部
    /// </summary>
    public partial class MarketController : BaseController
    {
        #region 页面跳转方法

        /// <summary>
        /// 跳转首页
        /// </summary>
        /// <returns>首页</returns>
        
        /// <summary>
        /// 跳转市场管理页面
        /// </summary>
        /// <param name="id">客户ID</param>
        /// <returns>客户页面</returns>
        public ActionResult CustomerMarket(string id)
        {
            // Convert.ToInt64 runs inside the predicate, so the id string is parsed once per
            // element; "42" matches the customer whose Id is 42, and a null id parses to 0.
            Customer customer = customers.Where(c => c.Id==Convert.ToInt64(id)).FirstOrDefault();
            ViewBag.customerId = id;
            ViewBag.customerName = customer.Name;
            ViewBag.customerContactTel = customer.ContactTel;
            ViewBag.customerAcceptor = customer.Acceptor;
            // A code with no dictionary entry gives null here, because Select then FirstOrDefault
            // returns the default for a missing match.
            ViewBag.customerSource = dicts.Where(d => d.Code == customer.CustomerSource).Select(d => d.Data).FirstOrDefault();
            // A missing owner or user simply leaves customerOwner unset in the ViewBag.
            User user = users.Where(u => u.Id == customer.Owner).FirstOrDefault();
            if (user != null)
            {
                ViewBag.customerOwner = user.FullName;
            }
            // A missing accept time shows as an empty string.
            ViewBag.customerDate = customer.AcceptTime.HasValue ? ((DateTime)customer.AcceptTime).ToString("yyyy-MM-dd HH:mm") : "";
            // The spec comes from the same dictionary, but the specialist below is looked up in
            // userEmps, not users, and uses CustomerOwner rather than Owner.
            ViewBag.customerSpec = dicts.Where(d => d.Code == customer.CustomerSpec).Select(d => d.Data).FirstOrDefault();
            User owner = userEmps.Where(u => u.Id == customer.CustomerOwner).FirstOrDefault();
            if (owner != null)
            {
                ViewBag.customerSpecmajor = owner.FullName;
            }
            // Grade and customerGrade are set together, and only when MemberGrade has a value and
            // gradeList holds that id; List.Find returns null otherwise.
            if (customer.MemberGrade != null)
            {
                MemberGrade member = gradeList.Find(m => m.Id ==(Int64)customer.MemberGrade);
                if (member != null)
                {
                    ViewBag.Grade = member.Id;
                    ViewBag.customerGrade = member.Name;
                }
                    
            }
            // Unlike the accept time, the birthday keeps only the date part; a missing birthday
            // shows as an empty string.
            ViewBag.customerBirthday = customer.Birthday.HasValue?Convert.ToDateTime(customer.Birthday).ToString("yyyy-MM-dd"):"";           
            return View("CustomerMarketManage");
        }

        /// <summary>
        /// 跳转营销计划页面
        /// </summary>
        /// <returns>营销计划页面</returns>
        public ActionResult Plan() { return View(); }

        /// <summary>
        /// 跳转活动管理页面
        /// </summary>
        /// <returns>活动管理页面</returns>
        public ActionResult ActivityManage()
        {
            return View();
        }

        /// <summary>
        /// 跳转市场问卷管理页面
        /// </summary>
        /// <returns>市场问卷管理页面</returns>
        public ActionResult MarketTopicManage()
        {
            return View();
        }

        /// <summary>
        /// 跳转市场问卷列表页
        /// </summary>
        /// <returns>市场问卷列表页</returns>
        public ActionResult MarketTopicList() { return View("MarketTopicList"); }

        /// <summary>
        /// 跳转市场问卷调查统计页
        /// </summary>
        /// <returns>市场问卷调查统计页</returns>
        public ActionResult MarketStatistics(string id)
        {
            ViewBag.Id = id;
            return View();
        }

        /// <summary>
        /// 会员审核页面
        /// </summary>
        /// <returns></returns>
        public ActionResult MemberAudit()
        {
            return View();
        }

        /// <summary>
        /// 跳转销售机会管理页面
        /// </summary>
        /// <param name="id">销售机会ID</param>
        /// <returns>销售机会管理页面</returns>
        public ActionResult SalesOpportunityManage(string id)
        {
            // The opportunity is found by id, and its Customer value is cast to long to find the
            // customer whose grade, contact data and owner fill the page.
            SalesOpportunities so = sales.Where(s => s.Id == Convert.ToInt64(id)).FirstOrDefault();
            Customer customer = customers.Where(c => c.Id == (long)so.Customer).FirstOrDefault();
            if (customer != null)
            {
                if (customer.MemberGrade != null)
                {
                    MemberGrade member = gradeList.Find(m => m.Id == (Int64)customer.MemberGrade);
                    if (member != null)
                    {
                        ViewBag.customerGrade = member.Name;
                    }

                }
            }
            // CustomerId and SaleOppCode both receive the opportunity's own Id.
            ViewBag.CustomerId = so.Id;
            ViewBag.CustomerName = customers.Where(c => c.Id == so.Customer).Select(c => c.Name).FirstOrDefault();
            // Counts the contracts whose Customer compares equal to the customer object found
            // above, giving 0 when none match.
            ViewBag.AsOwner = contracts.Where(u => u.Customer == customer).Count();
            // With no owner the view gets the string "0" in place of an id.
            ViewBag.AsOwnerId = customer.Owner != null ? ((long)customer.Owner).ToString() : "0";
            // Gives 1 when the customer's Acceptor equals the Id of the user who added the
            // opportunity, otherwise 0.
            ViewBag.AsAcceptor = customers.Where(c => c.Id == so.Customer && c.Acceptor == so.AddBy.Id).Count();
            ViewBag.SaleOppName = so.Title;
            ViewBag.CustomerSource = dicts.Where(d => d.Code == so.Source).Select(d => d.Data).FirstOrDefault();
            ViewBag.SaleOppCode = so.Id;
            ViewBag.SaleOppOwner = users.Where(u => u.Id == so.SaleOwner).Select(u => u.FullName).FirstOrDefault();
            // The status code is looked up in the dictionary, and its Data is passed through the
            // NameRegex replacement before the name is compared below.
            DictionaryData dict = dicts.Where(d => d.Code == so.Status).FirstOrDefault();
            string name = (string)dict.Data.RegReplaceMatch(new NameRegex());
            // Each recognized status name maps to one English keyword for the view; any other name
            // gives an empty string.
            ViewBag.SaleOppStatus = name == "无效" ? "Invalid" : name == "关闭" ? "Closed" : name == "成功" ? "Success" : name == "失败" ? "Failed" : name == "执行中" ? "Executing" : name == "未确认" ? "New" : "";
            ViewBag.ContactTel = customer.ContactTel;
            ViewBag.Acceptor = customer.Acceptor;
            // Convert.ToDateTime turns a null AcceptTime into DateTime.MinValue, so a missing time
            // shows as 0001-01-01, not as an empty string.
            ViewBag.AcceptTime = Convert.ToDateTime(customer.AcceptTime).ToString("yyyy-MM-dd");
            // The name is taken from users here, and a missing CustomerOwner leaves the value
            // null.
            ViewBag.CustomerOwner = customer.CustomerOwner != null ? users.Where(u => u.Id == (Int64)customer.CustomerOwner).Select(u => u.FullName).FirstOrDefault() : null;

            return View("SalesOpportunityManage");
        }

        /// <summary>
        /// 跳转预约活动页面
        /// </summary>
        /// <param name="id">活动ID</param>
        /// <returns>预约活动页面</returns>
        public ActionResult ActivityCustomers(string id)
        {
            ViewBag.Id = id;
            // The activity id is parsed per element like the other lookups; Title, name, theme and
            // campaign all come from this one activity.
            MarketActivity activit = activitys.Where(a => a.Id==Convert.ToInt64(id)).FirstOrDefault();
            ViewBag.Title = activit.Title;
            // The Name property is read through TryGetProperty, turned to text and passed through
            // the NameRegex replacement.
            ViewBag.ActivityName=(string)activit.TryGetProperty("Name").ToString().RegReplaceMatch(new NameRegex());
            ViewBag.Theme=activit.ActivityTheme;
            // The campaign is matched on the activity's MarketingCampaignId cast to long, and its
            // CampaignTheme is shown as the campaign name.
            ViewBag.CampaignName=campaigns.Where(c => c.Id==(long)activit.MarketingCampaignId).Select(c => c.CampaignTheme).FirstOrDefault();
            return View("ActivityCustomers");
        }

        /// <summary>
        /// 跳转回执登记页面
        /// </summary>
        /// <param name="id">预约客户ID</param>
        /// <returns>回执登记页面</returns>
        public ActionResult RegisterReceipt(string id)
        {
            ViewBag.Id = id;
            // The appointment supplies its customer and activity, from which the customer name,
            // campaign, owner, acceptor and activity theme are resolved.
            AppointmentCustomer appoint = ac.Where(a => a.Id==Convert.ToInt64(id)).FirstOrDefault();
            ViewBag.CustomerName = appoint.Customer.Name;
            ViewBag.CampaignName = campaigns.Where(c => c.Id==(long)appoint.MarketActivity.MarketingCampaignId).Select(c => c.CampaignTheme).FirstOrDefault(); ;
            // The customer is looked up again in customers by id, and Owner and Acceptor are read
            // from that record rather than from appoint.Customer.
            var customer=customers.Where(c => c.Id == appoint.Customer.Id).FirstOrDefault();
            // Owner is cast to long before the match, and the owner's FullName is shown.
            ViewBag.Owner = users.Where(u => u.Id == (long)customer.Owner).Select(u => u.FullName).FirstOrDefault();
            ViewBag.Acceptor = customer.Acceptor;
            // The activity is matched by the appointment's activity Id, and its ActivityTheme is
            // shown as the activity name.
            ViewBag.ActivityName = activitys.Where(a => a.Id==appoint.MarketActivity.Id).Select(a => a.ActivityTheme).FirstOrDefault();
            return View();
        }

        /// <summary>
        /// 跳转更多活动页面
        /// </summary>
        /// <returns>更多活动页面</returns>
        public ActionResult MoreActivity()
        {
            return View();
        }

        /// <summary>
        /// 活动投票统计
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityVote()
        {
            return View();
        }

        /// <summary>
        /// 活动统计
        /// </summary>
        /// <returns></returns>
        public ActionResult ActivityStatistics()
        {
            return View();
        }
        /// <summary>
        /// 销售机会过程管理
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ActionResult SaleOppProcessManage(string id)
        {
            // The process page gets only the opportunity id, unchanged.
            ViewBag.Id = id;

            return View();
        }
        /// <summary>
        /// 销售机会过程详情
        /// </summary>
        /// <param name="id">过程Id</param>
        /// <returns></returns>
        public ActionResult SaleOppNoteDetail(string id)
        {
            ViewBag.Id = id;
            return View();
        }

        public ActionResult ContractManage(string id)
        {
            ViewBag.Id = id;
            return View();
        }

        #endregion

        /// <summary>
        /// 属性解析：将编码、ID转换为可读名称写入JSON
        /// </summary>
        private sealed partial class ParsePropHandler
        {
            /// <summary>
            /// 属性值是否非空
            /// </summary>
            private static bool HasValue(ParsePropEventArgs args)
            {
                // Only null and the empty string count as no value; a whitespace string passes and
                // then reaches the lookups below.
                return args.Val != null && args.Val.ToString() != "";
            }

            /// <summary>
            /// Called for each property being written; for a known name it adds readable text to
            /// args.JObject. A null name returns at once, and names outside the switch pass through
            /// with nothing added.
            /// </summary>
            public void OnParseProp(object sender, ParsePropEventArgs args)
            {
                string propName = args.PropName;
                if (propName == null)
                {
                    return;
                }
                switch (propName)
                {
                    // A User value is written as a nested object with user name, full name and Id
                    // under the property's own name. Handled is set even when the value is not a
                    // User and nothing is added; no other case sets Handled.
                    case "PROP_01":
                        {
                            User user = args.Val as User;
                            if (user != null)
                            {
                                JObject userJson = new JObject();
                                userJson.Add("KEY_01", user.UserName);
                                userJson.Add("KEY_02", user.FullName);
                                userJson.Add("KEY_03", user.Id);
                                args.JObject.Add(args.PropName, userJson);
                            }
                            args.Handled = true;
                            break;
                        }
                    // This and the next four cases are identical apart from the output key: the
                    // value is a dictionary code, its Data is written, and an empty string is
                    // written when the value is empty or the code is unknown.
                    case "PROP_02":
                        {
                            string dictName = "";
                            if (HasValue(args))
                            {
                                DictionaryData dict = dicts.Where(d => d.Code == args.Val.ToString()).FirstOrDefault();
                                if (dict != null)
                                {
                                    dictName = dict.Data;
                                }
                            }
                            // JObject.Add throws if the key already exists, so each key can be
                            // added only once to a given object.
                            args.JObject.Add("KEY_04", dictName);
                            break;
                        }
                    case "PROP_03":
                        {
                            string dictName = "";
                            if (HasValue(args))
                            {
                                DictionaryData dict = dicts.Where(d => d.Code == args.Val.ToString()).FirstOrDefault();
                                if (dict != null)
                                {
                                    dictName = dict.Data;
                                }
                            }
                            args.JObject.Add("KEY_05", dictName);
                            break;
                        }
                    case "PROP_04":
                        {
                            string dictName = "";
                            if (HasValue(args))
                            {
                                DictionaryData dict = dicts.Where(d => d.Code == args.Val.ToString()).FirstOrDefault();
                                if (dict != null)
                                {
                                    dictName = dict.Data;
                                }
                            }
                            args.JObject.Add("KEY_06", dictName);
                            break;
                        }
                    case "PROP_05":
                        {
                            string dictName = "";
                            if (HasValue(args))
                            {
                                DictionaryData dict = dicts.Where(d => d.Code == args.Val.ToString()).FirstOrDefault();
                                if (dict != null)
                                {
                                    dictName = dict.Data;
                                }
                            }
                            args.JObject.Add("KEY_07", dictName);
                            break;
                        }
                    case "PROP_06":
                        {
                            string dictName = "";
                            if (HasValue(args))
                            {
                                DictionaryData dict = dicts.Where(d => d.Code == args.Val.ToString()).FirstOrDefault();
                                if (dict != null)
                                {
                                    dictName = dict.Data;
                                }
                            }
                            args.JObject.Add("KEY_08", dictName);
                            break;
                        }
                    // Ids from here on are parsed with Convert.ToInt64, so a non-empty value that
                    // is not numeric throws instead of giving an empty name.
                    case "PROP_07":
                        {
                            string saleOppName = "";
                            if (HasValue(args))
                            {
                                SalesOpportunities so = sales.Where(s => s.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (so != null)
                                {
                                    saleOppName = so.Title;
                                }
                            }
                            args.JObject.Add("KEY_09", saleOppName);
                            break;
                        }
                    case "PROP_08":
                        {
                            string customerName = "";
                            if (HasValue(args))
                            {
                                // Besides the name, a customer with a grade found in gradeList
                                // adds the grade Id and name; those two keys are added before the
                                // name key and are left out when no grade matches.
                                Customer customer = customers.Where(c => c.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (customer != null)
                                {
                                    customerName = customer.Name;
                                    if (customer.MemberGrade.HasValue)
                                    {
                                        MemberGrade member = gradeList.Find(m => m.Id == (Int64)customer.MemberGrade);
                                        if (member != null)
                                        {
                                            args.JObject.Add("KEY_10", member.Id);
                                            args.JObject.Add("KEY_11", member.Name);
                                        }
                                    }
                                }
                            }
                            // The name key is always written, empty when the customer is missing.
                            args.JObject.Add("KEY_12", customerName);
                            break;
                        }
                    case "PROP_09":
                        {
                            string userName = "";
                            if (HasValue(args))
                            {
                                // Full names for this case come from users, while the next case
                                // reads userEmps.
                                User user = users.Where(u => u.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (user != null)
                                {
                                    userName = user.FullName;
                                }
                            }
                            args.JObject.Add("KEY_13", userName);
                            break;
                        }
                    case "PROP_10":
                        {
                            string empName = "";
                            if (HasValue(args))
                            {
                                // An id found only in users gives an empty name here, because the
                                // lookup searches userEmps.
                                User emp = userEmps.Where(u => u.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (emp != null)
                                {
                                    empName = emp.FullName;
                                }
                            }
                            args.JObject.Add("KEY_14", empName);
                            break;
                        }
                    case "PROP_11":
                        {
                            string activityTheme = "";
                            if (HasValue(args))
                            {
                                // The output is the activity's ActivityTheme; Title and Name are
                                // not used here.
                                MarketActivity activity = activitys.Where(a => a.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (activity != null)
                                {
                                    activityTheme = activity.ActivityTheme;
                                }
                            }
                            args.JObject.Add("KEY_15", activityTheme);
                            break;
                        }
                    case "PROP_12":
                        {
                            string campaignName = "";
                            if (HasValue(args))
                            {
                                // The campaign's CampaignTheme is written, matching how the
                                // navigation actions show campaign names.
                                MarketingCampaign campaign = campaigns.Where(c => c.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (campaign != null)
                                {
                                    campaignName = campaign.CampaignTheme;
                                }
                            }
                            args.JObject.Add("KEY_16", campaignName);
                            break;
                        }
                    case "PROP_13":
                        {
                            string contractName = "";
                            if (HasValue(args))
                            {
                                // The contract's ContractName is written, or an empty string when
                                // the value is empty or no contract has that id.
                                Contract contract = contracts.Where(c => c.Id == Convert.ToInt64(args.Val)).FirstOrDefault();
                                if (contract != null)
                                {
                                    contractName = contract.ContractName;
                                }
                            }
                            args.JObject.Add("KEY_17", contractName);
                            break;
                        }
                }
            }
        }
    }
}
