using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class MarketActivity : Basic<long>
    {
        public virtual string ActivityTheme { get; set; }
        public virtual string Title { get; set; }
        public virtual string Name { get; set; }
        public virtual long? MarketingCampaignId { get; set; }
        /// <summary>The activity's record as MarketController.DynamicRecords keeps it.</summary>
        public virtual MarketingCampaign MarketingCampaign { get; set; }
        public virtual User ActivityManager { get; set; }
        public virtual string ActivityName { get; set; }
        public virtual DateTime? ActivityTime { get; set; }
        public virtual string ActivityObjective { get; set; }
        public virtual string ActivityresultsDesc { get; set; }
        public virtual string Venue { get; set; }
        public virtual string ActivityStatus { get; set; }
        public virtual long? State { get; set; }
        public virtual long? Type { get; set; }
        public virtual int? SalesOpportunitiesCount { get; set; }
        public virtual int? ContractCount { get; set; }
        public virtual decimal? ContractAmount { get; set; }
        public virtual User Master { get; set; }
        public virtual DateTime? PerformTime { get; set; }
        public virtual IList<User> Users { get; set; }
        /// <summary>The undertaker, the customer with its type and contact position, the sales type, the plan dates and the opportunity of an activity (MarketController.MarketActivities).</summary>
        public virtual long UserId { get; set; }
        public virtual long? Customer { get; set; }
        public virtual long? CustomerType { get; set; }
        /// <summary>The event the activity is linked to (its id; MarketController.FormPages).</summary>
        public virtual long? Event { get; set; }
        public virtual long? Position { get; set; }
        public virtual long? SalesType { get; set; }
        public virtual DateTime? PlanStartDate { get; set; }
        public virtual DateTime? PlanEndDate { get; set; }
        public virtual long? SaleChance { get; set; }

        // Not stored: the posted campaign (kept as MarketingCampaignId), parent, sub-activities, departments and feedback.
        public MarketingCampaign Campaign;
        public MarketActivity Parent;
        public IList<MarketActivity> Children;
        public IList<Group> Departments;
        public IList<MarketProbeFeedback> ProbeFeedbacks;
    }
}
