namespace MELVABEX.Models.Entity
{
    /// <summary>A customer's worker record with its red bell (MarketController.FormPages).</summary>
    public class CustomerWorker : Basic<long>
    {
        public virtual long Customer { get; set; }
        public virtual bool HasRedBell { get; set; }
    }
}
