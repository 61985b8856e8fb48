using System;

namespace MELVABEX.Models.Entity
{
    public class CheckInArea : Basic<long>
    {
        public virtual bool AdapterConfig { get; set; }
        public virtual string ConfigIds { get; set; }
        public virtual string Longitude { get; set; }
        public virtual string Latitude { get; set; }
        public virtual int Radius { get; set; }
        public virtual string Postion { get; set; }
        public virtual string Province { get; set; }
        public virtual string City { get; set; }
        public virtual string POI { get; set; }
        public virtual bool? IsEnable { get; set; }
    }
}
