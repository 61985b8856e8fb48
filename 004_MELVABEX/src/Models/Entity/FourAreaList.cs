using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A fourth-level area list entry of the area statistics.</summary>
    public class FourAreaList : Basic<long>
    {
        public virtual string Data { get; set; }
        public virtual long ParentId { get; set; }
        public virtual string Letter { get; set; }
        public virtual string FirstLetter { get; set; }
        public virtual int Sort { get; set; }
        public virtual string Type { get; set; }
        public virtual int Total { get; set; }
        public virtual int CustomerNum { get; set; }
    }
}
