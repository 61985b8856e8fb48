using System.Collections.Generic;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class MarketController
    {
        /// <summary>The captured lists of MarketController.TermBadgeParser's parse scope and the match rules of its closures.</summary>
        private sealed partial class TermBadgeParseScope
        {
            public List<DictionaryData> dicts;
            public List<SalesOpportunities> sales;
            public List<Customer> customers;
            public List<MemberGrade> gradeList;
            public List<User> users;
            public List<User> userEmps;
            public List<MarketActivity> activitys;
            public List<MarketingCampaign> campaigns;
            public List<Contract> contracts;
        }

        /// <summary>The parsed property's scope: each rule finds the record whose id the property's value holds
        /// (compared as text, as MarketController.ProbeNameParser's handler does).</summary>
        private sealed class TermBadgePropScope
        {
            public TermBadgeParseScope parseScope;
            public ParsePropEventArgs args;

            private bool IsValue(long id) { return id.ToString() == args.Val.ToString(); }

            public bool IsCategory(DictionaryData d) { return IsValue(d.Id); }
            public bool IsPriority(DictionaryData d) { return IsValue(d.Id); }
            public bool IsSource(DictionaryData d) { return IsValue(d.Id); }
            public bool IsOpportunityStage(DictionaryData d) { return IsValue(d.Id); }
            public bool IsCustomerKind(DictionaryData d) { return IsValue(d.Id); }
            public bool IsOpportunity(SalesOpportunities s) { return IsValue(s.Id); }
            public bool IsCustomer(Customer c) { return IsValue(c.Id); }
            public bool IsOwner(User u) { return IsValue(u.Id); }
            public bool IsEmployee(User u) { return IsValue(u.Id); }
            public bool IsActivity(MarketActivity a) { return IsValue(a.Id); }
            public bool IsCampaign(MarketingCampaign c) { return IsValue(c.Id); }
            public bool IsContract(Contract c) { return IsValue(c.Id); }
        }

        /// <summary>The found customer's scope: its grade is the member grade of the customer's MemberGrade.</summary>
        private sealed class TermBadgeCustomerScope
        {
            public TermBadgePropScope propScope;
            public TermBadgeParseScope parseScope;
            public Customer customer;

            public bool IsCustomerGrade(MemberGrade g) { return g.Id == customer.MemberGrade; }
        }
    }
}
