namespace MELVABEX.Models.Entity
{
    /// <summary>The defaults saved for a query form (MarketController.GiftQueryForms): its condition, selected index and page.</summary>
    public class QueryFormSubmitDefault : Basic<long>
    {
        public virtual string FormId { get; set; }
        public virtual string WhereSql { get; set; }
        public virtual int? SelectIndex { get; set; }
        public virtual int? PageNumber { get; set; }
    }
}
