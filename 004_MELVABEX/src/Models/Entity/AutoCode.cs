namespace MELVABEX.Models.Entity
{
    /// <summary>The last number handed out for a numbering prefix (Category).</summary>
    public class AutoCode : Basic<long>
    {
        public virtual string Category { get; set; }
        public virtual long MemberId { get; set; }
        public virtual int Code { get; set; }
    }
}
