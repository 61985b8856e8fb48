using System.Collections.Generic;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    public partial class MarketController
    {
        /// <summary>The captured lists of MarketController.TermBadgeParser's parse scope and the match rules of its closures.</summary>
        private sealed partial class ta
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
        private sealed class tb
        {
            public ta ehv;
            public ParsePropEventArgs args;

            private bool IsValue(long id) { return id.ToString() == args.Val.ToString(); }

            public bool ehw(DictionaryData d) { return IsValue(d.Id); }
            public bool ehx(DictionaryData d) { return IsValue(d.Id); }
            public bool ehy(DictionaryData d) { return IsValue(d.Id); }
            public bool ehz(DictionaryData d) { return IsValue(d.Id); }
            public bool eia(DictionaryData d) { return IsValue(d.Id); }
            public bool eib(SalesOpportunities s) { return IsValue(s.Id); }
            public bool eic(Customer c) { return IsValue(c.Id); }
            public bool eie(User u) { return IsValue(u.Id); }
            public bool eif(User u) { return IsValue(u.Id); }
            public bool eig(MarketActivity a) { return IsValue(a.Id); }
            public bool eih(MarketingCampaign c) { return IsValue(c.Id); }
            public bool eii(Contract c) { return IsValue(c.Id); }
        }

        /// <summary>The found customer's scope: its grade is the member grade of the customer's MemberGrade.</summary>
        private sealed class tc
        {
            public tb eij;
            public ta eik;
            public Customer customer;

            public bool eil(MemberGrade g) { return g.Id == customer.MemberGrade; }
        }
    }
}
