namespace MELVABEX.Models.Entity
{
    /// <summary>A member's post (the tools desk counts members by post).</summary>
    public class MemberJobInfo : Basic<long>
    {
        public virtual long MemberId { get; set; }
        public virtual long? JobId { get; set; }
        /// <summary>"0": not the chief post.</summary>
        public virtual string IsChief { get; set; }
        /// <summary>"0": current.</summary>
        public virtual string State { get; set; }
    }
}
