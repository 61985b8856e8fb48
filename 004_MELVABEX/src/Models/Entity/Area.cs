using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Area : Basic<long>
    {
        public virtual string Data { get; set; }
        public virtual string Letter { get; set; }
        public virtual string FirstLetter { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual int Sort { get; set; }
        public virtual int Number { get; set; }
        public virtual int ChildCount { get; set; }
        public virtual string SampleData { get; set; }
        /// <summary>The area's level (SettingsController.HotCities lists the areas of level 3 with the two levels below them).</summary>
        public virtual int Rank { get; set; }
        /// <summary>The sub-areas as the area lists show them (not stored).</summary>
        public List<Area> children;

        /// <summary>Counts the new sub-area among this area's children (SettingsController.SystemAdmin).</summary>
        public virtual void SetTotal(Area child)
        {
            ChildCount++;
        }
    }
}
