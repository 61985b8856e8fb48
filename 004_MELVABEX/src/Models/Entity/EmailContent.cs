namespace MELVABEX.Models.Entity
{
    /// <summary>A bulk email: its subject, state and the names shown in its list (MarketController.FormPages).</summary>
    public class EmailContent : Basic<long>
    {
        public virtual string Subject { get; set; }
        public virtual int? Status { get; set; }
        public virtual string StatusName { get; set; }
        public virtual string TargetObjectTypeName { get; set; }
    }
}
