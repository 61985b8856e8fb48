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
        /// <summary>The area's name and its parent's id as the area-location lists give them.</summary>
        public virtual string Name { get; set; }
        public virtual string PId { get; set; }
        /// <summary>The node's sub-nodes in SettingsController.SystemAdmin's trees (not stored).</summary>
        public Areastat[] children;
    }
}
