using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    /// <summary>A market survey (市场调研) of a campaign: its person in charge, date, state and members (MarketController.MarketManagement).</summary>
    public class MarketProbe : Basic<long>
    {
        public virtual MarketingCampaign Campaign { get; set; }
        public virtual User Master { get; set; }
        public virtual DateTime? PerformTime { get; set; }
        public virtual int? Status { get; set; }
        public virtual IList<User> Users { get; set; }

        // Not stored: the survey's parent, sub-surveys, departments and feedback as posted or read.
        public MarketProbe Parent;
        public IList<MarketProbe> Children;
        public IList<Group> Departments;
        public IList<MarketProbeFeedback> Feedback;
    }
}
