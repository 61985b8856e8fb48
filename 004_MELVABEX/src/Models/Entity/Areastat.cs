using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>An area as listed with its label and type in the area statistics.</summary>
    public class Areastat : Basic<long>
    {
        public virtual long Uid { get; set; }
        public virtual string Label { get; set; }
        public virtual string Type { get; set; }
        public virtual int numder { get; set; }
    }
}
