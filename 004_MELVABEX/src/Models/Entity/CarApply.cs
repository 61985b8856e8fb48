using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CarApply : Basic<long>
    {
        public virtual User AppointPerson { get; set; }

        public virtual DateTime? AppointTime { get; set; }

        public virtual DateTime? BeginTime { get; set; }

        public virtual Car Car { get; set; }

        public virtual User Apply { get; set; }

        public virtual User backCarApply { get; set; }

        public virtual string Destination { get; set; }

        public virtual DateTime? EndTime { get; set; }

        public virtual int? State { get; set; }
    }
}
