using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A meeting or customer visit (the service's meeting list).</summary>
    public class Meet : Basic<long>
    {
        public virtual Customer Customer { get; set; }
        public virtual string Location { get; set; }
        public virtual string Street { get; set; }
        public virtual string Address { get; set; }
        public virtual DateTime? BeginTime { get; set; }
        public virtual DateTime? FinishTime { get; set; }
        public virtual string Content { get; set; }
        public virtual User ChargeBy { get; set; }
        public virtual bool? IsMeet { get; set; }
    }
}
