using System;

namespace MELVABEX.Models.Entity
{
    public class HRPlan : Basic<long>
    {
        public virtual string Title { get; set; }
        public virtual User AddUser { get; set; }
    }
}
