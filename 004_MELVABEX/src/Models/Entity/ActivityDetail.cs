namespace MELVABEX.Models.Entity
{
    /// <summary>An activity's revenue and cost figures (MarketController.DynamicRecords).</summary>
    public class ActivityDetail : Basic<long>
    {
        public virtual decimal? ExpectedRevenue { get; set; }
        public virtual decimal? AchieveRevenue { get; set; }
        public virtual decimal? ExpenseEstimation { get; set; }
        public virtual decimal? Cost { get; set; }
    }
}
