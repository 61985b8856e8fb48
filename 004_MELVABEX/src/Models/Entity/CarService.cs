using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class CarService : Basic<long>
    {
        public virtual Car Car { get; set; }

        public virtual bool IsRuning { get; set; }

        public virtual DateTime? ServerTime { get; set; }

        public virtual string ServerType { get; set; }

        public virtual string Type { get; set; }
    }
}
