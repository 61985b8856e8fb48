namespace MELVABEX.Models.Entity
{
    /// <summary>An execution recorded for a query form (MarketController.GiftQueryForms's Executes).</summary>
    public class QueryFormExecute : Basic<long>
    {
        public virtual string FormId { get; set; }
    }
}
