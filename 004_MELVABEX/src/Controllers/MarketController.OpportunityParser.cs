/*
 * Enriches the JSON built for entities by handling a parse event keyed on the property name. For
 * "marketExt" it adds permission flags and the NOPAGE setting. When asked, it also adds the sales
 * opportunity linked to the customer's latest offer. For "SalesOpportunities" it adds permission
 * flags, a completion flag taken from the preloaded offers, and previous and next neighbours for
 * the record identified by id. The handler only reads the scope's fields, so they must be set
 * before it is subscribed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Mvc;
using MELVABEX.Utils;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;

using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    public partial class MarketController : BaseController
    {
        private sealed partial class ParseEntityScope
        {
            public ICBCRMQueryFactory factory;
            public MemberShip curr;
            public long id;
            public long customerid;
            /// <summary>
            /// Preloaded once and only filtered in memory, so the completion check costs no query
            /// per record.
            /// </summary>
            public List<DocumentaryOffer> offers;
            public bool needFirst;
            public bool NOPAGE;

            public void OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                if (args.PropName == "marketExt")
                {
                    args.JObject["CheckMarketActivityAddAuth"] = curr.HasAuthorize(2020402L, 0L, AuthCheckBehavior.Return);
                    args.JObject["CheckMarketActivityAuth"] = curr.HasAuthorize(2020404L, 0L, AuthCheckBehavior.Return);
                    args.JObject["NOPAGE"] = NOPAGE;
                    // A customerid of 0 skips the lookup, and the "major" key is then absent.
                    if (needFirst && customerid != 0L)
                    {
                        // Takes the customer's newest offer by AddTime, leaving out recycled ones.
                        // FirstOrDefault yields null when the customer has none.
                        DocumentaryOffer lastmarket = factory.Create<DocumentaryOffer>(true,
                            new DataAuthAdapterMetaData(2020500L, DataAuthAdapterMetaData.NodeData_All, ""))
                            .Where(t => t.Customer.Id == customerid && t.InRecycleBin == false).OrderByDescending(t => t.AddTime).FirstOrDefault();
                        if (lastmarket != null && lastmarket.SalesOpportunities.HasValue)
                        {
                            long? sid = lastmarket.SalesOpportunities;
                            // Unlike the other queries, this one is created with false and null
                            // rather than a DataAuthAdapterMetaData.
                            SalesOpportunities offer = factory.Create<SalesOpportunities>(false, null)
                                .Where(t => t.Id == sid).FirstOrDefault();
                            if (offer != null)
                            {
                                JObject major = new JObject();
                                major["Id"] = offer.Id;
                                major["Guid"] = offer.ShortGuid();
                                args.JObject["major"] = major;
                            }
                        }
                    }
                }

                // This branch is separate from the one above, and any one PropName matches at most
                // one of them.
                if (args.PropName == "SalesOpportunities")
                {
                    SalesOpportunities obj = args.Entity as SalesOpportunities;
                    if (obj == null)
                        return;

                    // Each check is passed the record creator's id, or 0 when AddBy is null.
                    args.JObject["CheckMarketActivityLedgerAuth"] = curr.HasAuthorize(2020403L, obj.AddBy != null ? obj.AddBy.Id : 0L, AuthCheckBehavior.Return);
                    args.JObject["CheckMarketActivityAuth"] = curr.HasAuthorize(2020404L, obj.AddBy != null ? obj.AddBy.Id : 0L, AuthCheckBehavior.Return);

                    // True if at least one preloaded offer points at this record with
                    // DiscoverStatus 1. For example, two linked offers with statuses 0 and 1 give
                    // true.
                    bool complete = offers.Where(t => t.SalesOpportunities == obj.Id && t.DiscoverStatus == 1).Count() > 0;
                    args.JObject["IsMarketCustomerCompelete"] = complete;

                    // Neighbour lookup needs a positive current id; otherwise only the flags above
                    // are written.
                    if (id <= 0L)
                        return;

                    DateTime? curdate = obj.DiscoverDate;

                    // Neighbours are ordered by DiscoverDate and then Id, so records sharing the
                    // current date keep a stable order; excluding id keeps the current
                    // record out.
                    SalesOpportunities next = factory.Create<SalesOpportunities>(true,
                        new DataAuthAdapterMetaData(2020400L, DataAuthAdapterMetaData.NodeData_All, ""))
                        .Where(t => t.InRecycleBin == false && (t.DiscoverDate > curdate || (t.DiscoverDate == curdate && t.Id > id)) && t.Id != id)
                        .OrderBy(t => t.DiscoverDate).ThenBy(t => t.Id).Take(1).FirstOrDefault();

                    // Mirrors the next query with descending order. For a current record with Id 5
                    // on date D, a record with Id 3 on D comes before any record from an earlier
                    // date.
                    SalesOpportunities prev = factory.Create<SalesOpportunities>(true,
                        new DataAuthAdapterMetaData(2020400L, DataAuthAdapterMetaData.NodeData_All, ""))
                        .Where(t => t.InRecycleBin == false && (t.DiscoverDate < curdate || (t.DiscoverDate == curdate && t.Id < id)) && t.Id != id)
                        .OrderByDescending(t => t.DiscoverDate).ThenByDescending(t => t.Id).Take(1).FirstOrDefault();

                    if (next != null)
                    {
                        args.JObject["HasNext"] = true;
                        args.JObject["NextGuid"] = next.ShortGuid();
                        args.JObject["NextId"] = next.Id;
                    }
                    else
                    {
                        // A missing neighbour still writes every key, but the Id becomes an empty
                        // string instead of a number.
                        args.JObject["HasNext"] = false;
                        args.JObject["NextGuid"] = "";
                        args.JObject["NextId"] = "";
                    }

                    if (prev != null)
                    {
                        args.JObject["HasPrev"] = true;
                        args.JObject["PrevGuid"] = prev.ShortGuid();
                        args.JObject["PrevId"] = prev.Id;
                    }
                    else
                    {
                        // Same defaults as for a missing next record.
                        args.JObject["HasPrev"] = false;
                        args.JObject["PrevGuid"] = "";
                        args.JObject["PrevId"] = "";
                    }
                }
            }
        }
    }
}
