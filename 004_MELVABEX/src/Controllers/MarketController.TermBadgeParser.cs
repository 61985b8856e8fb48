/*
 * Adds readable fields to a JSON object as it is built one property at a time. ParseProp receives
 * each property name and value, and for the names it recognises it looks the value up in
 * collections held by the enclosing scope object, then writes the found name under a companion
 * key. On each call it creates a TermBadgePropScope that carries the args into the lookup
 * predicates. The contracttype case chains a second scope that also carries the found customer, so
 * a grade can be matched against that customer. A blank value and a failed lookup both yield an
 * empty string, so the companion key is written whenever a listed case other than reason runs.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MELVABEX.Utility;

namespace MELVABEX.Controllers
{
    /// <summary>
    /// 市场维护控制器
    /// </summary>
    public partial class MarketController : BaseController
    {
        private sealed partial class TermBadgeParseScope
        {
            /// <summary>
            /// 术语徽章渲染字段处理方法
            /// </summary>
            /// <param name="sender">发起对象</param>
            /// <param name="args">事件参数</param>
            public void ParseProp(object sender, ParsePropEventArgs args)
            {
                // The lookup predicates (IsCategory through IsContract) are members of this scope object, so
                // they read the current args through it; it must be filled before any case runs.
                var argsScope = new TermBadgePropScope();
                argsScope.parseScope = this;
                argsScope.args = args;
                // Property names not listed below match no case, so nothing is added to
                // args.JObject and args.Handled is left as it came in.
                switch (args.PropName)
                {
                    case "reason":
                        // The as cast gives null both for a null value and for a value that is not
                        // a User; in that case nothing is written, but the property is still
                        // marked handled.
                        var reason = args.Val as User;
                        if (reason != null)
                        {
                            var user = new JObject();
                            user["account"] = reason.UserName;
                            user["name"] = reason.FullName;
                            user["id"] = reason.Id;
                            // Replaces the property's own value with an object of three keys; for
                            // example, a User with UserName u1, FullName Name1 and Id 7 becomes
                            // {account: u1, name: Name1, id: 7}.
                            args.JObject[args.PropName] = user;
                        }
                        // This is the only case that sets Handled; every other case adds a
                        // companion key and leaves Handled unchanged.
                        args.Handled = true;
                        break;
                    case "category":
                        var categoryName = string.Empty;
                        // A null value and a value whose ToString is empty both skip the lookup,
                        // so the companion key gets an empty string rather than being omitted;
                        // every case below opens with the same guard.
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // FirstOrDefault takes the first match in the collection's order, so
                            // if several entries satisfy the predicate, the earlier one supplies
                            // the name; no match leaves the empty default.
                            var category = dicts.Where(argsScope.IsCategory).FirstOrDefault();
                            if (category != null)
                            {
                                categoryName = category.Data;
                            }
                        }
                        // Written outside the guard so the key exists even when the value was
                        // blank or matched nothing.
                        args.JObject["categoryName"] = categoryName;
                        break;
                    case "priority":
                        var priorityName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var priority = dicts.Where(argsScope.IsPriority).FirstOrDefault();
                            if (priority != null)
                            {
                                priorityName = priority.Data;
                            }
                        }
                        args.JObject["priorityName"] = priorityName;
                        break;
                    case "source":
                        var sourceName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var source = dicts.Where(argsScope.IsSource).FirstOrDefault();
                            if (source != null)
                            {
                                sourceName = source.Data;
                            }
                        }
                        args.JObject["sourceName"] = sourceName;
                        break;
                    case "opportunitystage":
                        var stageName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var opportunityStage = dicts.Where(argsScope.IsOpportunityStage).FirstOrDefault();
                            if (opportunityStage != null)
                            {
                                stageName = opportunityStage.Data;
                            }
                        }
                        args.JObject["stageName"] = stageName;
                        break;
                    case "customerkind":
                        var kindName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var customerKind = dicts.Where(argsScope.IsCustomerKind).FirstOrDefault();
                            if (customerKind != null)
                            {
                                kindName = customerKind.Data;
                            }
                        }
                        args.JObject["kindName"] = kindName;
                        break;
                    case "customergrade":
                        var opportunityName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Unlike the dictionary-backed cases above, this one searches sales
                            // and takes the Title of the match, storing it under opportunityName.
                            var opportunity = sales.Where(argsScope.IsOpportunity).FirstOrDefault();
                            if (opportunity != null)
                            {
                                opportunityName = opportunity.Title;
                            }
                        }
                        args.JObject["opportunityName"] = opportunityName;
                        break;
                    case "contracttype":
                        var customerName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // A second scope object is needed because the grade predicate must see
                            // the found customer as well as the current args; it keeps references
                            // to both the property scope and this parse scope.
                            var customerScope = new TermBadgeCustomerScope();
                            customerScope.propScope = argsScope;
                            customerScope.parseScope = this;
                            // The customer must be assigned before the Find call below, because
                            // that predicate reads it through customerScope.
                            customerScope.customer = customers.Where(argsScope.IsCustomer).FirstOrDefault();
                            if (customerScope.customer != null)
                            {
                                customerName = customerScope.customer.Name;
                                // Grade matching runs only when the customer's MemberGrade has a
                                // value; a customer without one still gets customerName but no
                                // grade keys.
                                if (customerScope.customer.MemberGrade.HasValue)
                                {
                                    var grade = gradeList.Find(customerScope.IsCustomerGrade);
                                    if (grade != null)
                                    {
                                        // gradeId and gradeName are written only on a match, so
                                        // unlike customerName they are absent, not empty, when no
                                        // grade is found.
                                        args.JObject["gradeId"] = grade.Id;
                                        args.JObject["gradeName"] = grade.Name;
                                    }
                                }
                            }
                        }
                        args.JObject["customerName"] = customerName;
                        break;
                    case "paymentperiod":
                        var userName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // Searches users and stores the owner's FullName; the paymentmethod
                            // case below does the same against userEmps and writes under
                            // employeeName.
                            var owner = users.Where(argsScope.IsOwner).FirstOrDefault();
                            if (owner != null)
                            {
                                userName = owner.FullName;
                            }
                        }
                        args.JObject["userName"] = userName;
                        break;
                    case "paymentmethod":
                        var employeeName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var employee = userEmps.Where(argsScope.IsEmployee).FirstOrDefault();
                            if (employee != null)
                            {
                                employeeName = employee.FullName;
                            }
                        }
                        args.JObject["employeeName"] = employeeName;
                        break;
                    case "targettype":
                        var activityName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The activity and campaign cases supply their theme text,
                            // ActivityTheme and CampaignTheme, as the readable name.
                            var marketingActivity = activitys.Where(argsScope.IsActivity).FirstOrDefault();
                            if (marketingActivity != null)
                            {
                                activityName = marketingActivity.ActivityTheme;
                            }
                        }
                        args.JObject["activityName"] = activityName;
                        break;
                    case "goaltype":
                        var campaignName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            var campaign = campaigns.Where(argsScope.IsCampaign).FirstOrDefault();
                            if (campaign != null)
                            {
                                campaignName = campaign.CampaignTheme;
                            }
                        }
                        args.JObject["campaignName"] = campaignName;
                        break;
                    case "customerverified":
                        var contractName = string.Empty;
                        if (args.Val != null && args.Val.ToString() != "")
                        {
                            // The last case resolves against contracts and writes ContractName
                            // under contractName, following the same blank-check and first-match
                            // rules as the cases above.
                            var contract = contracts.Where(argsScope.IsContract).FirstOrDefault();
                            if (contract != null)
                            {
                                contractName = contract.ContractName;
                            }
                        }
                        args.JObject["contractName"] = contractName;
                        break;
                }
            }
        }
    }
}
