using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class UserTrack : Basic<long>
    {
        public virtual float Lat { get; set; }
        public virtual float Lng { get; set; }
        public virtual string IP { get; set; }
    }
}
