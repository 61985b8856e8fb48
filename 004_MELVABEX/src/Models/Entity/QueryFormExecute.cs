namespace MELVABEX.Models.Entity
{
    /// <summary>An execution recorded for a query form (MarketController.32's Executes).</summary>
    public class QueryFormExecute : Basic<long>
    {
        public virtual string FormId { get; set; }
    }
}
