using System.Collections.Generic;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    public partial class OfficeController
    {
        /// <summary>The captured lists of OfficeController.CustomerRecordLabels's parse context and the match rules of its scopes.</summary>
        private sealed partial class ParseContext
        {
            public List<DictionaryData> dicts = new List<DictionaryData>();
            public List<User> users = new List<User>();

            internal sealed partial class ServiceScope
            {
                /// <summary>The service's type entry.</summary>
                public bool Matches(DictionaryData m)
                {
                    return Entity.Type != null && m.Id == Entity.Type.Id;
                }
            }

            internal sealed class FollowUpScope
            {
                public ParseContext Owner;
                public FollowUp Entity;

                /// <summary>The follow-up's way of return (ServiceWay).</summary>
                public bool Matches(DictionaryData m)
                {
                    return m.Id == Entity.ServiceWay;
                }
            }

            internal sealed class OpportunityScope
            {
                public ParseContext Owner;
                public SalesOpportunities Entity;

                /// <summary>The opportunity's stage (State), as a customer's StageId is matched.</summary>
                public bool Matches(DictionaryData m)
                {
                    return m.Id == Entity.State;
                }
            }

            internal sealed class OfferScope
            {
                public ParseContext Owner;
                public object Offer;

                /// <summary>The offer's employee (DocumentaryEmployee).</summary>
                public bool Matches(User m)
                {
                    return m.Id == ((DocumentaryOffer)Offer).DocumentaryEmployee;
                }
            }
        }
    }
}
