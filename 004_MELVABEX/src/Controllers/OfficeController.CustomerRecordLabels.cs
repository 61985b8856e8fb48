/*
 * Event handlers for a JSON conversion of office records, kept in the controller's nested
 * ParseContext. OnParseEntity gets a property name and an entity. For certain names it nulls or
 * empties nested collections and references on the entity, then adds one label string to the
 * output object, looked up in the context's shared dicts or users lists. Service, follow-up,
 * opportunity and offer lookups go through scope objects that hold the entity and this context, so
 * each scope's Matches method can serve as the FirstOrDefault predicate. OnParseProp turns a User
 * value into a small three-field object.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using MELVABEX.Models.Entity;
using Spring.Context.Support;
using System.Transactions;
using MELVABEX.Utils;
using Brivenex.QDF.IDAL;
using MELVABEX.Models;
using Newtonsoft.Json.Linq;
namespace MELVABEX.Controllers
{
    /// <summary>
    /// 办公自动化
    /// </summary>
    public partial class OfficeController : BaseController
    {
        private sealed partial class ParseContext
        {
            /// <summary>
            /// Each property name is tested with its own if, not else-if, so a call runs every
            /// branch whose name matches. Each label branch resets data to an empty string, so a
            /// wrong entity type or a failed lookup still adds the key, with "" as its value.
            /// </summary>
            public void OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                string data = "";

                if (args.PropName.Equals("str_307278"))
                {
                    Customer customer = args.Entity as Customer;
                    data = "";
                    if (customer != null)
                    {
                        customer.FirstContacts = null;
                        customer.Contacts = null;
                        customer.ShareTo = null;
                        customer.ServiceLabel = null;
                        // FirstOrDefault takes the first dictionary entry whose Id equals StageId,
                        // so if ids repeat, the earliest entry in dicts wins.
                        DictionaryData stage = dicts.FirstOrDefault(m => m.Id == customer.StageId);
                        if (stage != null)
                        {
                            data = stage.Data;
                        }
                    }
                    // JObject.Add throws if the output already has a property named str_182092, so
                    // the same object must not get this key twice.
                    args.JObject.Add("str_182092", data);
                }

                if (args.PropName.Equals("str_307306"))
                {
                    // Owner and Entity are set before Matches is passed as the predicate, so the
                    // predicate runs on a scope that already holds this entity.
                    ServiceScope serviceScope = new ServiceScope();
                    serviceScope.Owner = this;
                    data = "";
                    serviceScope.Entity = args.Entity as CusServices;
                    if (serviceScope.Entity != null)
                    {
                        // The entity is changed before the lookup, so its shown details stay empty
                        // for anything that reads it afterwards.
                        serviceScope.Entity.DetailList.Clear();
                        DictionaryData serviceType = dicts.FirstOrDefault(serviceScope.Matches);
                        if (serviceType != null)
                        {
                            data = serviceType.Data;
                        }
                    }
                    args.JObject.Add("str_181136", data);
                }

                if (args.PropName.Equals("str_307332"))
                {
                    FollowUpScope followUpScope = new FollowUpScope();
                    followUpScope.Owner = this;
                    data = "";
                    followUpScope.Entity = args.Entity as FollowUp;
                    if (followUpScope.Entity != null)
                    {
                        DictionaryData returnMode = dicts.FirstOrDefault(followUpScope.Matches);
                        if (returnMode != null)
                        {
                            data = returnMode.Data;
                        }
                    }
                    args.JObject.Add("str_307360", data);
                }

                if (args.PropName.Equals("str_307392"))
                {
                    OpportunityScope opportunityScope = new OpportunityScope();
                    opportunityScope.Owner = this;
                    data = "";
                    opportunityScope.Entity = args.Entity as SalesOpportunities;
                    if (opportunityScope.Entity != null)
                    {
                        DictionaryData opportunityType = dicts.FirstOrDefault(opportunityScope.Matches);
                        if (opportunityType != null)
                        {
                            data = opportunityType.Data;
                        }
                    }
                    args.JObject.Add("str_295736", data);
                }

                if (args.PropName.Equals("str_307414"))
                {
                    OfferScope offerScope = new OfferScope();
                    offerScope.Owner = this;
                    data = "";
                    // The label added here is the matching user's FullName, not a dictionary
                    // entry, and the offer's product list is emptied first.
                    offerScope.Offer = args.Entity as DocumentaryOffer;
                    if (offerScope.Offer != null)
                    {
                        ((DocumentaryOffer)offerScope.Offer).DocumentaryOfferProductList.Clear();
                        User user = users.FirstOrDefault(offerScope.Matches);
                        if (user != null)
                        {
                            data = user.FullName;
                        }
                    }
                    args.JObject.Add("str_307448", data);
                }

                if (args.PropName.Equals("str_307498"))
                {
                    // The contract and complaint branches only trim the entity: details are set to
                    // null and payment plans or complaint details are cleared. No label key is
                    // added.
                    Contract contract = args.Entity as Contract;
                    if (contract != null)
                    {
                        contract.ContractDetailsList = null;
                        contract.PlanOfPayList.Clear();
                    }
                }

                if (args.PropName.Equals("str_307526"))
                {
                    Complaints complaints = args.Entity as Complaints;
                    if (complaints != null)
                    {
                        complaints.DetailList.Clear();
                    }
                }
            }

            private static void OnParseProp(object sender, ParsePropEventArgs args)
            {
                // Replaces a User value with an object holding its UserName, FullName and Id under
                // the keys shown.
                if (args.PropName.Equals("str_2854"))
                {
                    User user = args.Val as User;
                    if (user != null)
                    {
                        JObject userObject = new JObject();
                        userObject.Add("str_2708", user.UserName);
                        userObject.Add("str_2728", user.FullName);
                        userObject.Add("str_2658", user.Id);
                        args.JObject.Add(args.PropName, userObject);
                    }
                    // Handled is set even when Val is not a User, and in that case this handler
                    // adds no property.
                    args.Handled = true;
                }
            }

            internal sealed partial class ServiceScope
            {
                /// <summary>
                /// Context that created this scope, assigned right after construction in
                /// OnParseEntity.
                /// </summary>
                public ParseContext Owner;
                /// <summary>
                /// Service record being labelled; OnParseEntity clears its DetailList before the
                /// lookup.
                /// </summary>
                public CusServices Entity;
            }
        }
    }
}
