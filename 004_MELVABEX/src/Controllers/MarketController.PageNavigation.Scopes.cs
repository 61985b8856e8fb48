using System.Collections.Generic;
using System.Text.RegularExpressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;

namespace MELVABEX.Controllers
{
    /// <summary>The records MarketController.PageNavigation's pages and its property handler read, as lists outside the recycle bin, and its name clean-up.</summary>
    public partial class MarketController
    {
        private List<Customer> customers { get { return new EntityBiz<Customer>().FindAll(); } }
        private List<DictionaryData> dicts { get { return new EntityBiz<DictionaryData>().FindAll(); } }
        private List<User> users { get { return new EntityBiz<User>().FindAll(); } }
        private List<User> userEmps { get { return users; } }
        private List<MemberGrade> gradeList { get { return new EntityBiz<MemberGrade>().FindAll(); } }
        private List<SalesOpportunities> sales { get { return new EntityBiz<SalesOpportunities>().FindAll(); } }
        private List<Contract> contracts { get { return new EntityBiz<Contract>().FindAll(); } }
        private List<MarketActivity> activitys { get { return new EntityBiz<MarketActivity>().FindAll(); } }
        private List<MarketingCampaign> campaigns { get { return new EntityBiz<MarketingCampaign>().FindAll(); } }
        private List<AppointmentCustomer> ac { get { return new EntityBiz<AppointmentCustomer>().FindAll(); } }

        private sealed partial class ParsePropHandler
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

        private class NameRegex : Regex
        {
            public NameRegex() : base("(?!)") { }
        }
    }

    internal static class MarketNameExtensions
    {
        public static object RegReplaceMatch(this string text, Regex expression)
        {
            return text == null ? null : expression.Replace(text, "");
        }

        public static object TryGetProperty(this object record, string name)
        {
            var property = record.GetType().GetProperty(name);
            return property == null ? null : property.GetValue(record);
        }
    }
}
