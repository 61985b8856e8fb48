using System;
using System.Linq;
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
            /// <summary>
            /// Fills extra JSON fields while an entity is serialized; only the "marketExt" and
            /// "SalesOpportunities" properties are handled, and any other property passes through
            /// unchanged.
            /// </summary>
            public void OnParseEntity(object sender, ParseEntityEventArgs args)
            {
                if (args.PropertyName == "marketExt")
                {
                    args.Json["CheckMarketActivityAddAuth"] = curr.HasAuthorize(2020402L, 0L, AuthCheckBehavior.Return);
                    args.Json["CheckMarketActivityAuth"] = curr.HasAuthorize(2020404L, 0L, AuthCheckBehavior.Return);
                    args.Json["NOPAGE"] = NOPAGE;
                    // The latest negotiation is looked up only when requested and a customer is
                    // set; the newest non-recycled offer by AddTime decides which opportunity
                    // becomes "major".
                    if (needFirst && customerid != 0L)
                    {
                        DocumentaryOffer lastmarket = factory.Create<DocumentaryOffer>(true,
                            new DataAuthAdapterMetaData(2020500L, DataAuthAdapterMetaData.NodeData_All, ""))
                            .Where(t => t.Customer == customerid && t.InRecycleBin == false).OrderByDescending(t => t.AddTime).FirstOrDefault();
                        if (lastmarket != null && lastmarket.SalesOpportunities.HasValue)
                        {
                            long? sid = lastmarket.SalesOpportunities;
                            // This lookup is created with false and no metadata, unlike the
                            // data-authorized queries around it.
                            SalesOpportunities offer = factory.Create<SalesOpportunities>(false, null)
                                .Where(t => t.Id == sid).FirstOrDefault();
                            if (offer != null)
                            {
                                JObject major = new JObject();
                                major["Id"] = offer.Id;
                                major["Guid"] = offer.ShortGuid();
                                args.Json["major"] = major;
                            }
                        }
                    }
                }

                if (args.PropertyName == "SalesOpportunities")
                {
                    SalesOpportunities obj = args.Entity as SalesOpportunities;
                    if (obj == null)
                        return;

                    // Permission is checked against the opportunity owner's id, or 0 when it has
                    // no owner.
                    args.Json["CheckMarketActivityLedgerAuth"] = curr.HasAuthorize(2020403L, obj.Owner != null ? obj.Owner.Id : 0L, AuthCheckBehavior.Return);
                    args.Json["CheckMarketActivityAuth"] = curr.HasAuthorize(2020404L, obj.Owner != null ? obj.Owner.Id : 0L, AuthCheckBehavior.Return);

                    // Complete means at least one offer in the scope's offers is linked to this
                    // opportunity with DiscoverStatus 1; no such offers gives false.
                    bool complete = offers.Where(t => t.SalesOpportunities == obj.Id && t.DiscoverStatus == 1).Count() > 0;
                    args.Json["IsMarketCustomerCompelete"] = complete;

                    // Prev/next links are computed only when the scope has a positive id;
                    // otherwise the JSON carries no HasNext/HasPrev keys at all.
                    if (id <= 0L)
                        return;

                    DateTime? curdate = obj.DiscoverDate;

                    // Neighbours are ordered by DiscoverDate alone, so records sharing the current
                    // date can show up as both next and prev; excluding id keeps the current
                    // record out.
                    SalesOpportunities next = factory.Create<SalesOpportunities>(true,
                        new DataAuthAdapterMetaData(2020400L, DataAuthAdapterMetaData.NodeData_All, ""))
                        .Where(t => t.InRecycleBin == false && t.DiscoverDate >= curdate && t.Id != id)
                        .OrderBy(t => t.DiscoverDate).Take(1).FirstOrDefault();

                    SalesOpportunities prev = factory.Create<SalesOpportunities>(true,
                        new DataAuthAdapterMetaData(2020400L, DataAuthAdapterMetaData.NodeData_All, ""))
                        .Where(t => t.InRecycleBin == false && t.DiscoverDate <= curdate && t.Id != id)
                        .OrderByDescending(t => t.DiscoverDate).Take(1).FirstOrDefault();

                    if (next != null)
                    {
                        args.Json["HasNext"] = true;
                        args.Json["NextGuid"] = next.ShortGuid();
                        args.Json["NextId"] = next.Id;
                    }
                    else
                    {
                        // When there is no neighbour, the id is written as an empty string rather
                        // than a number, so readers must check HasNext/HasPrev first.
                        args.Json["HasNext"] = false;
                        args.Json["NextGuid"] = "";
                        args.Json["NextId"] = "";
                    }

                    if (prev != null)
                    {
                        args.Json["HasPrev"] = true;
                        args.Json["PrevGuid"] = prev.ShortGuid();
                        args.Json["PrevId"] = prev.Id;
                    }
                    else
                    {
                        args.Json["HasPrev"] = false;
                        args.Json["PrevGuid"] = "";
                        args.Json["PrevId"] = "";
                    }
                }
            }
        }
    }
}
